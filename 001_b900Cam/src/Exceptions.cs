/*
 * Defines the driver's exceptions, each a DifferentPublishException. Most messages come from a
 * format string in ErrorMessages, filled with an address, a file name or other details. Every type
 * carries [Serializable] and a protected (SerializationInfo, StreamingContext) constructor, which
 * serialization calls to rebuild the object. Constructors that take inner keep the original
 * failure as the inner exception. Argument order in each String.Format call must match the
 * placeholders in its ErrorMessages entry; a placeholder index with no argument throws
 * FormatException while the exception is still being built.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;
using VideoSource;

namespace b900Cam
{
    /// <summary>
    /// SerializableAttribute is not inherited, so each exception type here carries its own copy.
    /// </summary>
    [Serializable]
    public class AudioFormatsDenotationException : DifferentPublishException
    {
        /// <summary>
        /// connParams.ip is read while the base arguments are evaluated, so a null connParams
        /// throws NullReferenceException before this exception exists. The same holds for every
        /// constructor here that takes a ConString.
        /// </summary>
        public AudioFormatsDenotationException(VideoSource.ConString connParams, Exception inner)
            : base(String.Format(ErrorMessages.AudioFormatsDenotationException, connParams.ip), inner)
        {
        }

        /// <summary>
        /// Passes info and context unchanged to the matching base constructor. It is protected, yet
        /// the serialization formatter reaches it by reflection.
        /// </summary>
        protected AudioFormatsDenotationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class AvailablePortException : DifferentPublishException
    {
        /// <summary>
        /// host is the only formatted value and there is no inner exception. A null host formats as
        /// empty text.
        /// </summary>
        public AvailablePortException(string host)
            : base(String.Format(ErrorMessages.AvailablePortException, host))
        {
        }

        protected AvailablePortException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class BedValueException : DifferentPublishException
    {
        /// <summary>
        /// The ErrorMessages text is passed without String.Format, so any braces in it stay literal
        /// and no details are added.
        /// </summary>
        public BedValueException()
            : base(ErrorMessages.BedValueException)
        {
        }

        protected BedValueException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class CamConnectException : DifferentPublishException
    {
        /// <summary>
        /// The address comes as a plain string, not a ConString, so a null ip gives empty text in
        /// the message instead of throwing.
        /// </summary>
        public CamConnectException(string ip, Exception inner)
            : base(String.Format(ErrorMessages.CamConnectException, ip), inner)
        {
        }

        protected CamConnectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class CloseChannelException : DifferentPublishException
    {
        /// <summary>
        /// Same pattern as AudioFormatsDenotationException: connParams.ip fills the message and
        /// inner is kept.
        /// </summary>
        public CloseChannelException(VideoSource.ConString connParams, Exception inner)
            : base(String.Format(ErrorMessages.CloseChannelException, connParams.ip), inner)
        {
        }

        protected CloseChannelException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class FileTimeParsingException : DifferentPublishException
    {
        /// <summary>
        /// Only the file name is formatted. The caught failure, such as a parse error on the name,
        /// travels as inner.
        /// </summary>
        public FileTimeParsingException(string fileName, Exception inner)
            : base(String.Format(ErrorMessages.FileTimeParsingException, fileName), inner)
        {
        }

        protected FileTimeParsingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class FrameMemCpyException : DifferentPublishException
    {
        /// <summary>
        /// Two placeholders: connParams.ip is index 0 and length is index 1. The int is formatted
        /// with the current culture.
        /// </summary>
        public FrameMemCpyException(VideoSource.ConString connParams, int length, Exception inner)
            : base(String.Format(ErrorMessages.FrameMemCpyException, connParams.ip, length), inner)
        {
        }

        protected FrameMemCpyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class FrameReceivingCallbackException : DifferentPublishException
    {
        /// <summary>
        /// Formats connParams.ip alone and keeps inner.
        /// </summary>
        public FrameReceivingCallbackException(VideoSource.ConString connParams, Exception inner)
            : base(String.Format(ErrorMessages.FrameReceivingCallbackException, connParams.ip), inner)
        {
        }

        protected FrameReceivingCallbackException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class FrameStreamToFileException : DifferentPublishException
    {
        /// <summary>
        /// Three arguments in order ip, fileName, destPath, which the ErrorMessages entry must
        /// reference as indices 0 to 2.
        /// </summary>
        public FrameStreamToFileException(string ip, string fileName, string destPath, Exception inner)
            : base(String.Format(ErrorMessages.FrameStreamToFileException, ip, fileName, destPath), inner)
        {
        }

        protected FrameStreamToFileException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class GetCamModelException : DifferentPublishException
    {
        /// <summary>
        /// This form has no inner exception. The overload below formats the same address and also
        /// keeps inner.
        /// </summary>
        public GetCamModelException(VideoSource.ConString connParams)
            : base(String.Format(ErrorMessages.GetCamModelException, connParams.ip))
        {
        }

        public GetCamModelException(VideoSource.ConString connParams, Exception inner)
            : base(String.Format(ErrorMessages.GetCamModelException, connParams.ip), inner)
        {
        }

        protected GetCamModelException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class GetFirmwareHttpException : DifferentPublishException
    {
        /// <summary>
        /// Formats connParams.ip and wraps inner.
        /// </summary>
        public GetFirmwareHttpException(VideoSource.ConString connParams, Exception inner)
            : base(String.Format(ErrorMessages.GetFirmwareHttpException, connParams.ip), inner)
        {
        }

        protected GetFirmwareHttpException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class ImageSettingsOutOfRangeException : DifferentPublishException
    {
        /// <summary>
        /// param names the offending setting in the message.
        /// </summary>
        public ImageSettingsOutOfRangeException(string param, Exception inner)
            : base(String.Format(ErrorMessages.ImageSettingsOutOfRangeException, param), inner)
        {
        }

        protected ImageSettingsOutOfRangeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class LocalFileReadException : DifferentPublishException
    {
        /// <summary>
        /// Takes a file name rather than connection data, so no device address appears in the text.
        /// </summary>
        public LocalFileReadException(string fileName, Exception inner)
            : base(String.Format(ErrorMessages.LocalFileReadException, fileName), inner)
        {
        }

        protected LocalFileReadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class LocalFileSeekException : DifferentPublishException
    {
        /// <summary>
        /// Same shape as LocalFileReadException, with its own ErrorMessages entry.
        /// </summary>
        public LocalFileSeekException(string fileName, Exception inner)
            : base(String.Format(ErrorMessages.LocalFileSeekException, fileName), inner)
        {
        }

        protected LocalFileSeekException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class LogoffException : DifferentPublishException
    {
        /// <summary>
        /// Formats connParams.ip and keeps inner.
        /// </summary>
        public LogoffException(VideoSource.ConString connParams, Exception inner)
            : base(String.Format(ErrorMessages.LogoffException, connParams.ip), inner)
        {
        }

        protected LogoffException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class NotEnoughSpaceOnDriveException : DifferentPublishException
    {
        /// <summary>
        /// Arguments go in order ip, fileName, freeBytes. The long is written as a plain number,
        /// and there is no inner exception.
        /// </summary>
        public NotEnoughSpaceOnDriveException(string ip, string fileName, long freeBytes)
            : base(String.Format(ErrorMessages.NotEnoughSpaceOnDriveException, ip, fileName, freeBytes))
        {
        }

        protected NotEnoughSpaceOnDriveException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class OpenFileSearchSessionException : DifferentPublishException
    {
        /// <summary>
        /// Uses a plain ip string, so a null address does not throw here.
        /// </summary>
        public OpenFileSearchSessionException(string ip, Exception inner)
            : base(String.Format(ErrorMessages.OpenFileSearchSessionException, ip), inner)
        {
        }

        protected OpenFileSearchSessionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class OutAudioDecodeException : DifferentPublishException
    {
        /// <summary>
        /// Formats connParams.ip and keeps the inner failure.
        /// </summary>
        public OutAudioDecodeException(VideoSource.ConString connParams, Exception inner)
            : base(String.Format(ErrorMessages.OutAudioDecodeException, connParams.ip), inner)
        {
        }

        protected OutAudioDecodeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class OutAudioDecoderCreateException : DifferentPublishException
    {
        /// <summary>
        /// Same shape as OutAudioDecodeException, with a separate ErrorMessages entry.
        /// </summary>
        public OutAudioDecoderCreateException(VideoSource.ConString connParams, Exception inner)
            : base(String.Format(ErrorMessages.OutAudioDecoderCreateException, connParams.ip), inner)
        {
        }

        protected OutAudioDecoderCreateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class PerformFileSearchException : DifferentPublishException
    {
        /// <summary>
        /// interval is typed object, so String.Format writes it through IFormattable with the
        /// current culture when supported, otherwise through ToString. A null interval shows as
        /// empty text.
        /// </summary>
        public PerformFileSearchException(string ip, object interval, Exception inner)
            : base(String.Format(ErrorMessages.PerformFileSearchException, ip, interval), inner)
        {
        }

        protected PerformFileSearchException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class PingException : DifferentPublishException
    {
        /// <summary>
        /// Formats only connParams.ip; there is no inner exception.
        /// </summary>
        public PingException(VideoSource.ConString connParams)
            : base(String.Format(ErrorMessages.PingException, connParams.ip))
        {
        }

        protected PingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class ReconnectException : DifferentPublishException
    {
        /// <summary>
        /// Formats connParams.ip and keeps inner.
        /// </summary>
        public ReconnectException(VideoSource.ConString connParams, Exception inner)
            : base(String.Format(ErrorMessages.ReconnectException, connParams.ip), inner)
        {
        }

        protected ReconnectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class ReconnectTimerAccessException : DifferentPublishException
    {
        /// <summary>
        /// attempt is index 1 after the address, so the message can tell the tries apart, for
        /// example attempt 3.
        /// </summary>
        public ReconnectTimerAccessException(VideoSource.ConString connParams, int attempt, Exception inner)
            : base(String.Format(ErrorMessages.ReconnectTimerAccessException, connParams.ip, attempt), inner)
        {
        }

        protected ReconnectTimerAccessException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class RemoteSnapshotSaveException : DifferentPublishException
    {
        /// <summary>
        /// error is typed object and formats through ToString or IFormattable, placed after ip and
        /// fileName.
        /// </summary>
        public RemoteSnapshotSaveException(string ip, string fileName, object error, Exception inner)
            : base(String.Format(ErrorMessages.RemoteSnapshotSaveException, ip, fileName, error), inner)
        {
        }

        protected RemoteSnapshotSaveException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class RemoteSnapshotSaveCriticalException : DifferentPublishException
    {
        /// <summary>
        /// Takes ip and fileName but no error value, unlike RemoteSnapshotSaveException.
        /// </summary>
        public RemoteSnapshotSaveCriticalException(string ip, string fileName, Exception inner)
            : base(String.Format(ErrorMessages.RemoteSnapshotSaveCriticalException, ip, fileName), inner)
        {
        }

        protected RemoteSnapshotSaveCriticalException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class RequestFailedException : DifferentPublishException
    {
        /// <summary>
        /// request is the only formatted value, and no inner exception is kept.
        /// </summary>
        public RequestFailedException(string request)
            : base(String.Format(ErrorMessages.RequestFailedException, request))
        {
        }

        protected RequestFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class SDKMessageProcessingException : DifferentPublishException
    {
        /// <summary>
        /// No details are formatted. The message is the fixed text with only inner attached.
        /// </summary>
        public SDKMessageProcessingException(Exception inner)
            : base(ErrorMessages.SDKMessageProcessingException, inner)
        {
        }

        protected SDKMessageProcessingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class SDKRequestExecutionException : DifferentPublishException
    {
        /// <summary>
        /// The order is requestName, then address, matching placeholders 0 and 1.
        /// </summary>
        public SDKRequestExecutionException(string requestName, string address, Exception inner)
            : base(String.Format(ErrorMessages.SDKRequestExecutionException, requestName, address), inner)
        {
        }

        protected SDKRequestExecutionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class SDKResponseInvalidException : DifferentPublishException
    {
        /// <summary>
        /// expected and received are objects. For example, expected 0 and received 5 both appear in
        /// the text, after the address.
        /// </summary>
        public SDKResponseInvalidException(string address, object expected, object received)
            : base(String.Format(ErrorMessages.SDKResponseInvalidException, address, expected, received))
        {
        }

        protected SDKResponseInvalidException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class SensorFormLoadException : DifferentPublishException
    {
        /// <summary>
        /// Takes no arguments, so the fixed ErrorMessages text is the whole message.
        /// </summary>
        public SensorFormLoadException()
            : base(ErrorMessages.SensorFormLoadException)
        {
        }

        protected SensorFormLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class StreamRecordingFileHeaderCreationException : DifferentPublishException
    {
        /// <summary>
        /// Formats connParams.ip and keeps inner.
        /// </summary>
        public StreamRecordingFileHeaderCreationException(VideoSource.ConString connParams, Exception inner)
            : base(String.Format(ErrorMessages.StreamRecordingFileHeaderCreationException, connParams.ip), inner)
        {
        }

        protected StreamRecordingFileHeaderCreationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class TalkHandlerSendException : DifferentPublishException
    {
        /// <summary>
        /// Built only from two ints, length then totalSentLength. No address or inner exception is
        /// included.
        /// </summary>
        public TalkHandlerSendException(int length, int totalSentLength)
            : base(String.Format(ErrorMessages.TalkHandlerSendException, length, totalSentLength))
        {
        }

        protected TalkHandlerSendException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class TmpFileStreamCloseException : DifferentPublishException
    {
        /// <summary>
        /// fileName comes first and streamType second.
        /// </summary>
        public TmpFileStreamCloseException(string fileName, string streamType, Exception inner)
            : base(String.Format(ErrorMessages.TmpFileStreamCloseException, fileName, streamType), inner)
        {
        }

        protected TmpFileStreamCloseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class WritedFileRegistrationException : DifferentPublishException
    {
        /// <summary>
        /// connParams.ip comes before filePath, and inner is kept.
        /// </summary>
        public WritedFileRegistrationException(VideoSource.ConString connParams, string filePath, Exception inner)
            : base(String.Format(ErrorMessages.WritedFileRegistrationException, connParams.ip, filePath), inner)
        {
        }

        protected WritedFileRegistrationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class SDKResponseCodeException : DifferentPublishException
    {
        /// <summary>
        /// port is a long. errorCode is an HHERR_CODE enum, which String.Format writes as its
        /// member name, or as a number when no member matches.
        /// </summary>
        public SDKResponseCodeException(string ip, long port, HHERR_CODE errorCode)
            : base(String.Format(ErrorMessages.SDKResponseCodeException, ip, port, errorCode))
        {
            // The code is stored so callers can branch on it without parsing the message text.
            ErrorCode = errorCode;
        }

        protected SDKResponseCodeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The private setter means only this class assigns the code.
        /// </summary>
        public HHERR_CODE ErrorCode { get; private set; }
    }
}
