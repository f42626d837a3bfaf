/*
 * Defines the exceptions the file player throws while it builds a playback graph, starts, stops or
 * pauses playback, manages its playback list or captures frames. Each derives from
 * BaseApplicationException and carries a fixed English message. string.Format inserts the player,
 * file, device, operation or interface name, and most types keep the failing call's exception as
 * inner. string.Format writes a null argument as an empty string, so a missing name leaves a gap
 * in the text rather than throwing.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.FilePlayer
{
    [Serializable]
    public class PlaybackFileListNotFreeException : BaseApplicationException
    {
        /// <summary>
        /// playerName fills {0}. No inner exception is kept, since this reports a state rather than
        /// a failed call.
        /// </summary>
        public PlaybackFileListNotFreeException(string playerName) : base(string.Format("The playback list of player {0} is in use and cannot be replaced.", playerName)) { }
    }

    [Serializable]
    public class TimeoutPreviousDisposingWaitingException : BaseApplicationException
    {
        /// <summary>
        /// Carries only the player name, with no inner exception.
        /// </summary>
        public TimeoutPreviousDisposingWaitingException(string playerName) : base(string.Format("Player {0} is still being released.", playerName)) { }
    }

    [Serializable]
    public class TimeoutPreviousControllerPoolOperationWaitingException : BaseApplicationException
    {
        /// <summary>
        /// operation is placed after the colon, e.g. "... did not end in time: Stop.".
        /// </summary>
        public TimeoutPreviousControllerPoolOperationWaitingException(string operation) : base(string.Format("The previous player operation did not end in time: {0}.", operation)) { }
    }

    [Serializable]
    public class DirectShowGraphCreatingException : BaseApplicationException
    {
        /// <summary>
        /// fileName names the file, and inner holds the error from building the graph.
        /// </summary>
        public DirectShowGraphCreatingException(string fileName, Exception inner) : base(string.Format("The playback graph for {0} could not be built.", fileName), inner) { }
    }

    [Serializable]
    public class PlayerStartException : BaseApplicationException
    {
        public PlayerStartException(string fileName, Exception inner) : base(string.Format("Playback of {0} could not be started.", fileName), inner) { }
    }

    [Serializable]
    public class PlayerStopException : BaseApplicationException
    {
        public PlayerStopException(string fileName, Exception inner) : base(string.Format("Playback of {0} could not be stopped.", fileName), inner) { }
    }

    [Serializable]
    public class PlayerPauseException : BaseApplicationException
    {
        public PlayerPauseException(string fileName, Exception inner) : base(string.Format("Playback of {0} could not be paused.", fileName), inner) { }
    }

    [Serializable]
    public class FileStartProcessingException : BaseApplicationException
    {
        /// <summary>
        /// Wraps whatever failed while the player was handling a file's start, keeping it as inner.
        /// </summary>
        public FileStartProcessingException(string fileName, Exception inner) : base(string.Format("The start of playback of {0} could not be processed.", fileName), inner) { }
    }

    [Serializable]
    public class FilePlayException : BaseApplicationException
    {
        public FilePlayException(string fileName, Exception inner) : base(string.Format("The file {0} cannot be played.", fileName), inner) { }
    }

    [Serializable]
    public class FileTotalTimeException : BaseApplicationException
    {
        public FileTotalTimeException(string fileName, Exception inner) : base(string.Format("The length of {0} could not be read.", fileName), inner) { }
    }

    [Serializable]
    public class AttachDeviceToControllerException : BaseApplicationException
    {
        /// <summary>
        /// deviceName fills {0}, and inner keeps the failure from attaching the device.
        /// </summary>
        public AttachDeviceToControllerException(string deviceName, Exception inner) : base(string.Format("Camera {0} could not be given a player.", deviceName), inner) { }
    }

    [Serializable]
    public class FrameCaptureException : BaseApplicationException
    {
        /// <summary>
        /// Takes no argument and no inner, so the message alone cannot say which frame or source
        /// failed.
        /// </summary>
        public FrameCaptureException() : base("The frame could not be captured.") { }
    }

    [Serializable]
    public class FileNameMissingException : BaseApplicationException
    {
        public FileNameMissingException() : base("No file name is given.") { }
    }

    [Serializable]
    public class PlayingFileNotFoundException : BaseApplicationException
    {
        /// <summary>
        /// fileName fills {0}, so a null name produces "The file  is not found.".
        /// </summary>
        public PlayingFileNotFoundException(string fileName) : base(string.Format("The file {0} is not found.", fileName)) { }
    }

    [Serializable]
    public class SourceFilterCreateException : BaseApplicationException
    {
        public SourceFilterCreateException() : base("The file source filter could not be created.") { }
        /// <summary>
        /// Same text as the parameterless constructor, with the underlying failure kept as inner.
        /// </summary>
        public SourceFilterCreateException(Exception inner) : base("The file source filter could not be created.", inner) { }
    }

    [Serializable]
    public class GrabberOSDCreateException : BaseApplicationException
    {
        public GrabberOSDCreateException() : base("The frame grabber could not be created.") { }
        /// <summary>
        /// Same text as above, with the creation error kept as inner.
        /// </summary>
        public GrabberOSDCreateException(Exception inner) : base("The frame grabber could not be created.", inner) { }
    }

    [Serializable]
    public class GrabberOSDGetPinException : BaseApplicationException
    {
        /// <summary>
        /// Has no inner, so it reports only that a pin was missing, not which one.
        /// </summary>
        public GrabberOSDGetPinException() : base("The frame grabber has no input or output pin.") { }
    }

    [Serializable]
    public class OSDSupportEnabledException : BaseApplicationException
    {
        public OSDSupportEnabledException(Exception inner) : base("The frame grabber could not be added to the graph.", inner) { }
    }

    [Serializable]
    public class OSDConnectException : BaseApplicationException
    {
        public OSDConnectException(Exception inner) : base("The file source could not be connected to the frame grabber.", inner) { }
    }

    [Serializable]
    public class GraphBuildException : BaseApplicationException
    {
        public GraphBuildException(Exception inner) : base("The playback graph could not be built.", inner) { }
    }

    [Serializable]
    public class IncompleteDirectShowGraphException : BaseApplicationException
    {
        /// <summary>
        /// minFilterCount is the threshold shown in the text; a value of 3 gives "fewer than 3
        /// filters".
        /// </summary>
        public IncompleteDirectShowGraphException(int minFilterCount) : base(string.Format("The playback graph has fewer than {0} filters: the file's streams were not rendered.", minFilterCount)) { }
    }

    [Serializable]
    public class PlaybackFileListSetException : BaseApplicationException
    {
        public PlaybackFileListSetException(Exception inner) : base("The playback list could not be made.", inner) { }
    }

    [Serializable]
    public class PlaybackFileListToGraphSendException : BaseApplicationException
    {
        public PlaybackFileListToGraphSendException(Exception inner) : base("The playback list could not be passed to the graph.", inner) { }
    }

    [Serializable]
    public class SynchronizationClockingMarkToGraphSendException : BaseApplicationException
    {
        public SynchronizationClockingMarkToGraphSendException(Exception inner) : base("The clocking mark could not be passed to the graph.", inner) { }
    }

    [Serializable]
    public class InterfaceNotSupportedException : BaseApplicationException
    {
        /// <summary>
        /// interfaceName fills {0}, naming the interface the graph lacks.
        /// </summary>
        public InterfaceNotSupportedException(string interfaceName) : base(string.Format("The graph does not support {0}.", interfaceName)) { }
    }

    [Serializable]
    public class NextGraphStartException : BaseApplicationException
    {
        /// <summary>
        /// inner keeps the error that stopped the next file's graph from starting.
        /// </summary>
        public NextGraphStartException(Exception inner) : base("Playback of the next file could not be started.", inner) { }
    }

    [Serializable]
    public class CurrentTimeTrackBarSynchronizationException : BaseApplicationException
    {
        /// <summary>
        /// inner keeps the error raised while the position slider was being updated.
        /// </summary>
        public CurrentTimeTrackBarSynchronizationException(Exception inner) : base("The position slider could not follow playback.", inner) { }
    }
}
