/*
 * Exception types raised or published by the player, all derived from BaseApplicationException and
 * marked serializable. Each constructor builds a fixed English message and fills in a method,
 * operation, file name or player id where it takes one. Most of them keep the failure that caused
 * them as the inner exception.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace Peldatro.FilePlayerEx
{
    /// <summary>
    /// Wraps a failure of one subscriber of the all-players-in-position event, and the method
    /// argument names that subscriber in the message.
    /// </summary>
    [Serializable]
    public class AllPlayersInPositionSubscriberException : BaseApplicationException
    {
        public AllPlayersInPositionSubscriberException(string method, Exception inner) : base(string.Format("The subscriber {0} of the all-players-in-position event failed.", method), inner) { }
    }

    /// <summary>
    /// Same as the type above, but for subscribers of the all-players-switch-mode event.
    /// </summary>
    [Serializable]
    public class AllPlayersSwitchPlayerModeSubscriberException : BaseApplicationException
    {
        public AllPlayersSwitchPlayerModeSubscriberException(string method, Exception inner) : base(string.Format("The subscriber {0} of the all-players-switch-mode event failed.", method), inner) { }
    }

    /// <summary>
    /// Same again, for subscribers of the set-time-complete event.
    /// </summary>
    [Serializable]
    public class SetTimeCompleteSubscriberException : BaseApplicationException
    {
        public SetTimeCompleteSubscriberException(string method, Exception inner) : base(string.Format("The subscriber {0} of the set-time-complete event failed.", method), inner) { }
    }

    /// <summary>
    /// Carries no inner exception, and its message states that asynchronous operations belong only
    /// to players of a pool.
    /// </summary>
    [Serializable]
    public class AsynchronousOperationSupportingException : BaseApplicationException
    {
        public AsynchronousOperationSupportingException() : base("Asynchronous operations are supported only by players of a pool.") { }
    }

    /// <summary>
    /// Reports a call on a player that has already been released, and carries no inner exception.
    /// </summary>
    [Serializable]
    public class DisposedObjectOperationException : BaseApplicationException
    {
        public DisposedObjectOperationException() : base("The player is already released.") { }
    }

    /// <summary>
    /// Names the missing player by its numeric id.
    /// </summary>
    [Serializable]
    public class PlayerNotContainedInCollectionException : BaseApplicationException
    {
        public PlayerNotContainedInCollectionException(int playerId) : base(string.Format("The pool holds no player {0}.", playerId)) { }
    }

    /// <summary>
    /// A null conString leaves the target empty in the message. Otherwise the target reads as the
    /// address, then "channel", then the channel number.
    /// </summary>
    [Serializable]
    public class CreationPlayerException : BaseApplicationException
    {
        public CreationPlayerException(ConString conString, Exception inner) : base(string.Format("The player for {0} could not be created.", conString == null ? "" : conString.ip + " channel " + conString.channel), inner) { }
    }

    [Serializable]
    public class DeletingPlayerException : BaseApplicationException
    {
        public DeletingPlayerException(Exception inner) : base("The player could not be released.", inner) { }
    }

    /// <summary>
    /// Wraps the failure of one player during an operation run over the whole pool.
    /// OperationExecuteException is the single-player counterpart.
    /// </summary>
    [Serializable]
    public class GroupOperationExecuteException : BaseApplicationException
    {
        public GroupOperationExecuteException(string operation, Exception inner) : base(string.Format("The operation failed for a player of the pool: {0}.", operation), inner) { }
    }

    [Serializable]
    public class OperationExecuteException : BaseApplicationException
    {
        public OperationExecuteException(string operation, Exception inner) : base(string.Format("The player command {0} failed.", operation), inner) { }
    }

    /// <summary>
    /// Names the file whose frame could not be shown.
    /// </summary>
    [Serializable]
    public class FramePresentException : BaseApplicationException
    {
        public FramePresentException(string fileName, Exception inner) : base(string.Format("A frame of {0} could not be shown.", fileName), inner) { }
    }

    /// <summary>
    /// Wraps a failure in reporting a mode change. The next three types do the same for a shown
    /// frame, the end of the playback interval and a picture size change.
    /// </summary>
    [Serializable]
    public class OnSwitchPlayerModeException : BaseApplicationException
    {
        public OnSwitchPlayerModeException(Exception inner) : base("The player mode change could not be reported.", inner) { }
    }

    [Serializable]
    public class OnNextFramePresentException : BaseApplicationException
    {
        public OnNextFramePresentException(Exception inner) : base("The shown frame could not be reported.", inner) { }
    }

    [Serializable]
    public class OnHighBoundAutoPresentReachedException : BaseApplicationException
    {
        public OnHighBoundAutoPresentReachedException(Exception inner) : base("The end of the playback interval could not be handled.", inner) { }
    }

    [Serializable]
    public class OnOverlayResolutionChangedException : BaseApplicationException
    {
        public OnOverlayResolutionChangedException(Exception inner) : base("The picture size change could not be handled.", inner) { }
    }

    /// <summary>
    /// ExportException covers the export as a whole, and ExportDoWorkException covers the part that
    /// exports the records.
    /// </summary>
    [Serializable]
    public class ExportException : BaseApplicationException
    {
        public ExportException(Exception inner) : base("The export failed.", inner) { }
    }

    [Serializable]
    public class ExportDoWorkException : BaseApplicationException
    {
        public ExportDoWorkException(Exception inner) : base("The export of the records failed.", inner) { }
    }

    /// <summary>
    /// Names the file whose last export frame could not be shown.
    /// </summary>
    [Serializable]
    public class DrawEndExportFrameException : BaseApplicationException
    {
        public DrawEndExportFrameException(string fileName, Exception inner) : base(string.Format("The last export frame of {0} could not be shown.", fileName), inner) { }
    }

    /// <summary>
    /// Is built from the format tag and the file name only, with no inner exception.
    /// </summary>
    [Serializable]
    public class AudioFormatNotSupportedException : BaseApplicationException
    {
        public AudioFormatNotSupportedException(short formatTag, string fileName) : base(string.Format("The audio format {0} of {1} is not supported.", formatTag, fileName)) { }
    }

    [Serializable]
    public class DigitalZoomProcessingException : BaseApplicationException
    {
        public DigitalZoomProcessingException(Exception inner) : base("The digital zoom could not be applied.", inner) { }
    }

    /// <summary>
    /// A null resolution leaves its part of the message empty. Otherwise its Representation text
    /// follows the format.
    /// </summary>
    [Serializable]
    public class GetVideoDecoderException : BaseApplicationException
    {
        public GetVideoDecoderException(StreamFormat format, VideoResolution resolution, Exception inner) : base(string.Format("No video decoder for {0} {1}.", format, resolution != null ? resolution.Representation : ""), inner) { }
    }

    [Serializable]
    public class DrawTitleException : BaseApplicationException
    {
        public DrawTitleException(Exception inner) : base("The title could not be drawn on the frame.", inner) { }
    }

    /// <summary>
    /// LoadChildrenNodesException covers loading the archive list, and
    /// TimeIntervalListUpdateException covers updating the list of record intervals.
    /// </summary>
    [Serializable]
    public class LoadChildrenNodesException : BaseApplicationException
    {
        public LoadChildrenNodesException(Exception inner) : base("The archive list could not be loaded.", inner) { }
    }

    [Serializable]
    public class TimeIntervalListUpdateException : BaseApplicationException
    {
        public TimeIntervalListUpdateException(Exception inner) : base("The list of record intervals could not be updated.", inner) { }
    }

    /// <summary>
    /// Carries no inner exception, and reports a camera list view value that the code does not
    /// handle.
    /// </summary>
    [Serializable]
    public class DontSupportTypeVeiwException : BaseApplicationException
    {
        public DontSupportTypeVeiwException() : base("This camera list view is not supported.") { }
    }
}
