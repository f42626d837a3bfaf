/*
 * Defines the exceptions the player raises. Each one builds its message from an ErrorMessages
 * format string, filled in with the camera's ip where a connection is given. Those derived from
 * PlayerFrameException are set, in that base constructor, to be published to the log, since a
 * fault in a frame or queue step recurs with every frame. The rest derive from
 * BaseApplicationException and do not get that setting. Every class is serializable and has the
 * protected deserialization constructor the runtime needs to rebuild it.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.DifferentPublishExceptions;
using VideoSource;

namespace Peldatro.Player
{
    /// <summary>
    /// Errors of a single frame or queue step: logged, since they repeat with every frame.
    /// </summary>
    [Serializable]
    public class PlayerFrameException : DifferentPublishException
    {
        /// <summary>
        /// Every subclass goes through this constructor, so setting publishVariant here is what
        /// routes all frame and queue errors to the log. A new frame error only has to derive from
        /// this class to get the same treatment.
        /// </summary>
        public PlayerFrameException(string message, Exception inner) : base(message, inner)
        {
            this.publishVariant = PublishVariants.ToLog;
        }
        /// <summary>
        /// Called by the serialization runtime when the exception is rebuilt from serialized data;
        /// it only passes the data on to the base.
        /// </summary>
        protected PlayerFrameException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class VideoFramePlayException : PlayerFrameException
    {
        /// <summary>
        /// Used when no connection is at hand; the ip slot of the message is filled with an empty
        /// string.
        /// </summary>
        public VideoFramePlayException(Exception inner) : base(string.Format(ErrorMessages.VideoFramePlayException, ""), inner) { }
        /// <summary>
        /// conParams must not be null. Its ip is read while the message is built, before any base
        /// constructor runs, so a null raises a NullReferenceException instead.
        /// </summary>
        public VideoFramePlayException(ConString conParams, Exception inner) : base(string.Format(ErrorMessages.VideoFramePlayException, conParams.ip), inner) { }
        protected VideoFramePlayException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class AudioFramePlayException : PlayerFrameException
    {
        public AudioFramePlayException(ConString conParams, Exception inner) : base(string.Format(ErrorMessages.AudioFramePlayException, conParams.ip), inner) { }
        protected AudioFramePlayException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class VideoFrameIncomingException : PlayerFrameException
    {
        public VideoFrameIncomingException(ConString conParams, Exception inner) : base(string.Format(ErrorMessages.VideoFrameIncomingException, conParams.ip), inner) { }
        protected VideoFrameIncomingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class AudioFrameIncomingException : PlayerFrameException
    {
        public AudioFrameIncomingException(ConString conParams, Exception inner) : base(string.Format(ErrorMessages.AudioFrameIncomingException, conParams.ip), inner) { }
        protected AudioFrameIncomingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class DeviceVideoFrameDecodingException : PlayerFrameException
    {
        public DeviceVideoFrameDecodingException(ConString conParams, Exception inner) : base(string.Format(ErrorMessages.DeviceVideoFrameDecodingException, conParams.ip), inner) { }
        protected DeviceVideoFrameDecodingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class InputVideoQueueClearException : PlayerFrameException
    {
        /// <summary>
        /// Queue-clearing, display and processing errors carry a fixed message with no connection
        /// details.
        /// </summary>
        public InputVideoQueueClearException(Exception inner) : base(ErrorMessages.InputVideoQueueClearException, inner) { }
        protected InputVideoQueueClearException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class InputAudioQueueClearException : PlayerFrameException
    {
        public InputAudioQueueClearException(Exception inner) : base(ErrorMessages.InputAudioQueueClearException, inner) { }
        protected InputAudioQueueClearException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class OSDShowException : PlayerFrameException
    {
        public OSDShowException(Exception inner) : base(ErrorMessages.OSDShowException, inner) { }
        protected OSDShowException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class CriticalErrorProcessingException : PlayerFrameException
    {
        public CriticalErrorProcessingException(Exception inner) : base(ErrorMessages.CriticalErrorProcessingException, inner) { }
        protected CriticalErrorProcessingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class PlayerEndDisposingProcessingException : PlayerFrameException
    {
        public PlayerEndDisposingProcessingException(Exception inner) : base(ErrorMessages.PlayerEndDisposingProcessingException, inner) { }
        protected PlayerEndDisposingProcessingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// From here on the classes derive from BaseApplicationException, not PlayerFrameException, so
    /// they are not set to go to the log.
    /// </summary>
    [Serializable]
    public class ParentControlInvokeException : BaseApplicationException
    {
        /// <summary>
        /// operation fills the message's placeholder with what was being invoked on the parent
        /// control.
        /// </summary>
        public ParentControlInvokeException(string operation, Exception inner) : base(string.Format(ErrorMessages.ParentControlInvokeException, operation), inner) { }
        protected ParentControlInvokeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class UnknownStreamVideoResolutionException : BaseApplicationException
    {
        /// <summary>
        /// Takes no inner exception; the message holds only the connection's ip.
        /// </summary>
        public UnknownStreamVideoResolutionException(ConString conParams) : base(string.Format(ErrorMessages.UnknownStreamVideoResolutionException, conParams.ip)) { }
        protected UnknownStreamVideoResolutionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class MainFormHandleMissingException : BaseApplicationException
    {
        /// <summary>
        /// Takes no arguments; the message is the fixed text from ErrorMessages.
        /// </summary>
        public MainFormHandleMissingException() : base(ErrorMessages.MainFormHandleMissingException) { }
        protected MainFormHandleMissingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class AudioPlayerInitException : BaseApplicationException
    {
        public AudioPlayerInitException(Exception inner) : base(ErrorMessages.AudioPlayerInitException, inner) { }
        protected AudioPlayerInitException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
