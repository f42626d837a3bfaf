/*
 * Declares the camera layer's exception types. Each is a thin wrapper that builds its message by
 * filling an ErrorMessages template with string.Format, then passes the message and any inner
 * exception to BaseApplicationException or DifferentPublishException. Most templates receive
 * connParams.ip as placeholder {0}, so a null ConString throws NullReferenceException while the
 * message is built, before the base constructor runs. Every type is [Serializable] and has the
 * protected (SerializationInfo, StreamingContext) constructor, which the runtime calls to rebuild
 * the exception; without it deserialization fails.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.DifferentPublishExceptions;
using VideoSource;

namespace Peldatro.Camera
{
    /// <summary>
    /// The template gets connParams.ip as {0}. The caught exception is kept as InnerException, so
    /// its stack trace survives the wrap.
    /// </summary>
    [Serializable]
    public class MotionDetectorOnException : BaseApplicationException
    {
        public MotionDetectorOnException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.MotionDetectorOnException, connParams.ip), inner) { }

        /// <summary>
        /// Forwards to the base, which rebuilds the state from the serialized data. The ip is never
        /// stored on its own, only inside the message text.
        /// </summary>
        protected MotionDetectorOnException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Same shape as AlarmOnException, with only the template different, so callers can catch the
    /// off and on failures separately or together through the base type.
    /// </summary>
    [Serializable]
    public class AlarmOffException : BaseApplicationException
    {
        public AlarmOffException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.AlarmOffException, connParams.ip), inner) { }

        protected AlarmOffException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Placeholder {0} is connParams.ip. string.Format ignores extra arguments a template leaves
    /// unused, but a template that asks for {1} here throws FormatException.
    /// </summary>
    [Serializable]
    public class AlarmOnException : BaseApplicationException
    {
        public AlarmOnException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.AlarmOnException, connParams.ip), inner) { }

        protected AlarmOnException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Built like the other ip-only wrappers, and there is no overload without an inner exception.
    /// </summary>
    [Serializable]
    public class AlarmResetException : BaseApplicationException
    {
        public AlarmResetException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.AlarmResetException, connParams.ip), inner) { }

        protected AlarmResetException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Two public overloads: one for a failure this code detects itself, with no cause, and one
    /// that wraps a caught exception. Both produce the same message text.
    /// </summary>
    [Serializable]
    public class CameraAuthException : BaseApplicationException
    {
        public CameraAuthException(ConString connParams)
            : base(string.Format(ErrorMessages.CameraAuthException, connParams.ip)) { }

        public CameraAuthException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.CameraAuthException, connParams.ip), inner) { }

        protected CameraAuthException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The message names only the camera. Details of the cause stay reachable only through
    /// InnerException.
    /// </summary>
    [Serializable]
    public class CameraSettingsChangedException : BaseApplicationException
    {
        public CameraSettingsChangedException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.CameraSettingsChangedException, connParams.ip), inner) { }

        protected CameraSettingsChangedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// An ip-only template with a required inner exception, kept as its own type so a dropped
    /// stream can be caught apart from a failed receive.
    /// </summary>
    [Serializable]
    public class CameraStreamDisconnectionException : BaseApplicationException
    {
        public CameraStreamDisconnectionException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.CameraStreamDisconnectionException, connParams.ip), inner) { }

        protected CameraStreamDisconnectionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Three overloads: no cause, a wrapped cause, or a text detail.
    /// </summary>
    [Serializable]
    public class CameraStreamReceivingException : BaseApplicationException
    {
        public CameraStreamReceivingException(ConString connParams)
            : base(string.Format(ErrorMessages.CameraStreamReceivingException, connParams.ip)) { }

        public CameraStreamReceivingException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.CameraStreamReceivingException, connParams.ip), inner) { }

        /// <summary>
        /// Appends details after one space and sets no inner exception. A null details yields the
        /// message with a trailing space, since string concatenation treats null as empty.
        /// </summary>
        public CameraStreamReceivingException(ConString connParams, string details)
            : base(string.Format(ErrorMessages.CameraStreamReceivingException, connParams.ip) + " " + details) { }

        protected CameraStreamReceivingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The template takes the ip only, and the caught exception travels as InnerException.
    /// </summary>
    [Serializable]
    public class CameraTemplateGettingException : BaseApplicationException
    {
        public CameraTemplateGettingException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.CameraTemplateGettingException, connParams.ip), inner) { }

        protected CameraTemplateGettingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// {0} is the ip and {1} is numberContact, formatted by string.Format with the current culture.
    /// </summary>
    [Serializable]
    public class CloseOutputContactException : BaseApplicationException
    {
        public CloseOutputContactException(ConString connParams, int numberContact, Exception inner)
            : base(string.Format(ErrorMessages.CloseOutputContactException, connParams.ip, numberContact), inner) { }

        protected CloseOutputContactException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// An ip-only message that wraps the exception caught while creating the schedule element.
    /// </summary>
    [Serializable]
    public class CreateScheduleElementException : BaseApplicationException
    {
        public CreateScheduleElementException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.CreateScheduleElementException, connParams.ip), inner) { }

        protected CreateScheduleElementException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Takes a free-text context string instead of a ConString, so this is the one type here that
    /// can be built without camera parameters. Its public and serialization constructors are told
    /// apart by parameter types, not by name.
    /// </summary>
    [Serializable]
    public class DataGridViewDataError : BaseApplicationException
    {
        public DataGridViewDataError(string context, Exception inner)
            : base(string.Format(ErrorMessages.DataGridViewDataError, context), inner) { }

        protected DataGridViewDataError(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// An ip-only message with a required inner exception.
    /// </summary>
    [Serializable]
    public class DeviceModelIdentificationException : BaseApplicationException
    {
        public DeviceModelIdentificationException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.DeviceModelIdentificationException, connParams.ip), inner) { }

        protected DeviceModelIdentificationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// {0} is deviceSeries through its ToString and {1} is the host string; no connection
    /// parameters are involved.
    /// </summary>
    [Serializable]
    public class DevicesSeriesOnNetworkInterfacesFindException : BaseApplicationException
    {
        public DevicesSeriesOnNetworkInterfacesFindException(CamType deviceSeries, string host, Exception inner)
            : base(string.Format(ErrorMessages.DevicesSeriesOnNetworkInterfacesFindException, deviceSeries, host), inner) { }

        protected DevicesSeriesOnNetworkInterfacesFindException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The argument order differs from the parameter order: the template gets connParams.ip as {0}
    /// and eventName as {1}.
    /// </summary>
    [Serializable]
    public class EventProcessingException : BaseApplicationException
    {
        public EventProcessingException(string eventName, ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.EventProcessingException, connParams.ip, eventName), inner) { }

        protected EventProcessingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// An ip-only message, a separate type from EventProcessingException and without the event
    /// name.
    /// </summary>
    [Serializable]
    public class ExternalEventProcessingException : BaseApplicationException
    {
        public ExternalEventProcessingException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.ExternalEventProcessingException, connParams.ip), inner) { }

        protected ExternalEventProcessingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The template gets the raw version string as {0} and versionType.Name as {1}, so a null
    /// versionType throws NullReferenceException while the message is built. publishVariants is
    /// assigned in the body, after the base constructor has returned.
    /// </summary>
    [Serializable]
    public class FirmwareVersionParseException : DifferentPublishException
    {
        public FirmwareVersionParseException(string version, Type versionType, Exception inner, PublishVariants publishVariants)
            : base(string.Format(ErrorMessages.FirmwareVersionParseException, version, versionType.Name), inner) { publishVariant = publishVariants; }

        protected FirmwareVersionParseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Both versions are formatted through their ToString, and string.Format renders a null
    /// argument as an empty string. There is no inner exception and no default for publishVariants.
    /// </summary>
    [Serializable]
    public class FirmwareIsNotComparableException : DifferentPublishException
    {
        public FirmwareIsNotComparableException(FirmwareVersion version, FirmwareVersion other, PublishVariants publishVariants)
            : base(string.Format(ErrorMessages.FirmwareVersionIsNotComparableException, version, other)) { publishVariant = publishVariants; }

        protected FirmwareIsNotComparableException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// An ip-only message wrapping the exception caught during the update.
    /// </summary>
    [Serializable]
    public class FirwareUpdateException : BaseApplicationException
    {
        public FirwareUpdateException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.FirwareUpdateException, connParams.ip), inner) { }

        protected FirwareUpdateException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Keyed by file name rather than camera, so it can be thrown where no ConString is at hand.
    /// </summary>
    [Serializable]
    public class FlushPreBufferException : BaseApplicationException
    {
        public FlushPreBufferException(string fileName, Exception inner)
            : base(string.Format(ErrorMessages.FlushPreBufferException, fileName), inner) { }

        protected FlushPreBufferException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// A separate type from FrameBufferClearException with its own template, so a catch block must
    /// name the one it wants or catch their shared base.
    /// </summary>
    [Serializable]
    public class FrameBufferCleaningException : BaseApplicationException
    {
        public FrameBufferCleaningException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.FrameBufferCleaningException, connParams.ip), inner) { }

        protected FrameBufferCleaningException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// An ip-only message with a required inner exception.
    /// </summary>
    [Serializable]
    public class FrameBufferClearException : BaseApplicationException
    {
        public FrameBufferClearException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.FrameBufferClearException, connParams.ip), inner) { }

        protected FrameBufferClearException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// An ip-only message. The caught exception stays available as InnerException.
    /// </summary>
    [Serializable]
    public class FrameBufferDequeueException : BaseApplicationException
    {
        public FrameBufferDequeueException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.FrameBufferDequeueException, connParams.ip), inner) { }

        protected FrameBufferDequeueException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// An ip-only message with a required inner exception.
    /// </summary>
    [Serializable]
    public class FrameReceivingException : BaseApplicationException
    {
        public FrameReceivingException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.FrameReceivingException, connParams.ip), inner) { }

        protected FrameReceivingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The camera ip goes in the message and the cause goes in InnerException.
    /// </summary>
    [Serializable]
    public class GetPictureException : BaseApplicationException
    {
        public GetPictureException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.GetPictureException, connParams.ip), inner) { }

        protected GetPictureException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// An ip-only message with a required inner exception.
    /// </summary>
    [Serializable]
    public class GetProfileConfigException : BaseApplicationException
    {
        public GetProfileConfigException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.GetProfileConfigException, connParams.ip), inner) { }

        protected GetProfileConfigException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// An ip-only message with a required inner exception.
    /// </summary>
    [Serializable]
    public class GetUserSecurityLevelException : BaseApplicationException
    {
        public GetUserSecurityLevelException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.GetUserSecurityLevelException, connParams.ip), inner) { }

        protected GetUserSecurityLevelException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// There is no inner-exception overload, because it reports a state the caller found rather
    /// than wrapping a failure.
    /// </summary>
    [Serializable]
    public class GetVideoStreamFromUnconnectedDeviceException : BaseApplicationException
    {
        public GetVideoStreamFromUnconnectedDeviceException(ConString connParams)
            : base(string.Format(ErrorMessages.GetVideoStreamFromUnconnectedDeviceException, connParams.ip)) { }

        protected GetVideoStreamFromUnconnectedDeviceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The only input is the integer streamItem, placed as {0}; nothing in the message identifies
    /// the camera.
    /// </summary>
    [Serializable]
    public class IncorrectOptionalAudioStreamException : BaseApplicationException
    {
        public IncorrectOptionalAudioStreamException(int streamItem)
            : base(string.Format(ErrorMessages.IncorrectOptionalAudioStreamException, streamItem)) { }

        protected IncorrectOptionalAudioStreamException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// {0} is the definition text and {1} is the ip, the reverse of most types here. There is no
    /// inner exception.
    /// </summary>
    [Serializable]
    public class IncorrectRecordFileDefinitionException : BaseApplicationException
    {
        public IncorrectRecordFileDefinitionException(string definition, ConString connParams)
            : base(string.Format(ErrorMessages.IncorrectRecordFileDefinitionException, definition, connParams.ip)) { }

        protected IncorrectRecordFileDefinitionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// {0} is the ip and {1} is methodName, with no inner exception.
    /// </summary>
    [Serializable]
    public class MethodNotImplementationException : BaseApplicationException
    {
        public MethodNotImplementationException(ConString connParams, string methodName)
            : base(string.Format(ErrorMessages.MethodNotImplementationException, connParams.ip, methodName)) { }

        protected MethodNotImplementationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Two overloads let a bad configuration be reported either on its own or with the exception
    /// that exposed it.
    /// </summary>
    [Serializable]
    public class MotionDetectorConfigException : BaseApplicationException
    {
        public MotionDetectorConfigException(ConString connParams)
            : base(string.Format(ErrorMessages.MotionDetectorConfigException, connParams.ip)) { }

        public MotionDetectorConfigException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.MotionDetectorConfigException, connParams.ip), inner) { }

        protected MotionDetectorConfigException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// {0} is the ip and {1} is handlerName, alongside the wrapped exception.
    /// </summary>
    [Serializable]
    public class OnGetFrameStreamsInProgressException : BaseApplicationException
    {
        public OnGetFrameStreamsInProgressException(ConString connParams, string handlerName, Exception inner)
            : base(string.Format(ErrorMessages.OnGetFrameStreamsInProgressException, connParams.ip, handlerName), inner) { }

        protected OnGetFrameStreamsInProgressException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// publishVariants is required here with no default and is assigned after the base constructor
    /// has run.
    /// </summary>
    [Serializable]
    public class ProcessingVideoFrameException : DifferentPublishException
    {
        public ProcessingVideoFrameException(ConString connParams, Exception inner, PublishVariants publishVariants)
            : base(string.Format(ErrorMessages.ProcessingVideoFrameException, connParams.ip), inner) { publishVariant = publishVariants; }

        protected ProcessingVideoFrameException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// An ip-only message with a required inner exception.
    /// </summary>
    [Serializable]
    public class SensorOnException : BaseApplicationException
    {
        public SensorOnException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.SensorOnException, connParams.ip), inner) { }

        protected SensorOnException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The only type with a default for publishVariants. C# compiles the default
    /// PublishVariants.Default into each caller that leaves it out.
    /// </summary>
    [Serializable]
    public class ShowNetworkConfigException : DifferentPublishException
    {
        public ShowNetworkConfigException(ConString connParams, Exception inner, PublishVariants publishVariants = PublishVariants.Default)
            : base(string.Format(ErrorMessages.ShowNetworkConfigException, connParams.ip), inner) { publishVariant = publishVariants; }

        protected ShowNetworkConfigException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// An ip-only message with a required inner exception.
    /// </summary>
    [Serializable]
    public class TalkProcessException : BaseApplicationException
    {
        public TalkProcessException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.TalkProcessException, connParams.ip), inner) { }

        protected TalkProcessException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// {0} is the ip, {1} is statusCode as its enum name (such as NotFound, or a number for a code
    /// the enum does not name), and {2} is the response text exactly as given, placed whole into
    /// the message.
    /// </summary>
    [Serializable]
    public class UnexpectedDeviceResponse : BaseApplicationException
    {
        public UnexpectedDeviceResponse(ConString connParams, HttpStatusCode statusCode, string response)
            : base(string.Format(ErrorMessages.UnexpectedDeviceResponse, connParams.ip, statusCode, response)) { }

        public UnexpectedDeviceResponse(ConString connParams, HttpStatusCode statusCode, string response, Exception inner)
            : base(string.Format(ErrorMessages.UnexpectedDeviceResponse, connParams.ip, statusCode, response), inner) { }

        protected UnexpectedDeviceResponse(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Keyed by file name only, with the caught exception as InnerException.
    /// </summary>
    [Serializable]
    public class VideoFileDeleteException : BaseApplicationException
    {
        public VideoFileDeleteException(string fileName, Exception inner)
            : base(string.Format(ErrorMessages.VideoFileDeleteException, fileName), inner) { }

        protected VideoFileDeleteException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// {0} is fileName and {1} is dirPath, so the message shows both parts of the location.
    /// </summary>
    [Serializable]
    public class VideoFileOpenException : BaseApplicationException
    {
        public VideoFileOpenException(string fileName, string dirPath, Exception inner)
            : base(string.Format(ErrorMessages.VideoFileOpenException, fileName, dirPath), inner) { }

        protected VideoFileOpenException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Keyed by file name only, with a required inner exception.
    /// </summary>
    [Serializable]
    public class VideoFileWriteException : BaseApplicationException
    {
        public VideoFileWriteException(string fileName, Exception inner)
            : base(string.Format(ErrorMessages.VideoFileWriteException, fileName), inner) { }

        protected VideoFileWriteException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// ip only and no inner exception, because it reports a full buffer this code found rather than
    /// a caught failure.
    /// </summary>
    [Serializable]
    public class VideobufferSemaphoreFullException : BaseApplicationException
    {
        public VideobufferSemaphoreFullException(ConString connParams)
            : base(string.Format(ErrorMessages.VideobufferSemaphoreFullException, connParams.ip)) { }

        protected VideobufferSemaphoreFullException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// An ip-only message with a required inner exception.
    /// </summary>
    [Serializable]
    public class WriteTitleDataException : BaseApplicationException
    {
        public WriteTitleDataException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.WriteTitleDataException, connParams.ip), inner) { }

        protected WriteTitleDataException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

}
