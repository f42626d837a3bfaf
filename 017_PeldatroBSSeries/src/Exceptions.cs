/*
 * Defines the exceptions the camera module raises for bad data, device search, talk handling,
 * firmware update, audio format and frame reception failures. Each builds its message by
 * formatting a template from ErrorMessages with the failing context, such as the camera IP, a file
 * name or a network end point, and can wrap the inner exception. Types derived from
 * DifferentPublishException set publishVariant to ShowDialog in their public constructors; the
 * BaseApplicationException ones set no publish variant. Every type is marked serializable and has
 * the protected serialization constructor .NET needs to rebuild it.
 */
using System;
using System.Net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.DifferentPublishExceptions;
using VideoSource;

namespace Peldatro.BSSeries
{
    #region DataParse Exception

    /// <summary>
    /// Базовый класс для ошибок, связанных с правильностью данных. 
    /// </summary>
    [Serializable]
    public class DataParseException : BaseApplicationException
    {
        /// <summary>
        /// objectClass fills the template's placeholder; string.Format writes a null argument as an
        /// empty string, so null does not throw here.
        /// </summary>
        public DataParseException(string objectClass)
            : base(string.Format(ErrorMessages.DataParseException, objectClass))
        { }
        /// <summary>
        /// Same message as above, with the causing exception kept as InnerException.
        /// </summary>
        public DataParseException(string objectClass, Exception inner)
            : base(string.Format(ErrorMessages.DataParseException, objectClass), inner)
        { }
        /// <summary>
        /// Called by the serializer when the exception is restored; protected so only
        /// deserialization and subclasses reach it.
        /// </summary>
        protected DataParseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
    #endregion

    #region DeviceSearchException
    /// <summary>
    /// The exception that is thrown when there are errors on search devices.
    /// </summary>
    [Serializable]
    public class DeviceSearchException : BaseApplicationException
    {
        /// <summary>
        /// Only a wrapping form exists, so a search failure is always reported with its cause.
        /// </summary>
        public DeviceSearchException(Exception inner)
            : base(ErrorMessages.DeviceSearchException, inner)
        { }

        /// <summary>
        /// Serialization constructor; restores state through the base type.
        /// </summary>
        protected DeviceSearchException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
    #endregion

    #region TalkHandlerInitException
    /// <summary>
    /// The exception that is thrown when the TalkHandler initialization is failed.
    /// </summary>
    [Serializable]
    public class TalkHandlerInitException : BaseApplicationException
    {
        /// <summary>
        /// A null connParams yields an empty IP in the message instead of a NullReferenceException
        /// while the base constructor arguments are built.
        /// </summary>
        public TalkHandlerInitException(ConString connParams)
            : base(
                string.Format(ErrorMessages.TalkHandlerInitException,
                connParams == null ? "" : connParams.ip))
        { }

        /// <summary>
        /// Same IP handling as above, plus the inner exception.
        /// </summary>
        public TalkHandlerInitException(ConString connParams, Exception inner)
            : base(
               string.Format(ErrorMessages.TalkHandlerInitException,
               connParams == null ? "" : connParams.ip),
               inner)
        { }

        /// <summary>
        /// Serialization constructor; restores state through the base type.
        /// </summary>
        protected TalkHandlerInitException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
    #endregion

    #region TalkHandlerException
    /// <summary>
    /// The exception that is thrown when the exception occurend in TalkHandler.
    /// </summary>
    [Serializable]
    public class TalkHandlerException : DifferentPublishException
    {
        /// <summary>
        /// publishVariant is assigned after the base constructor runs, so ShowDialog overrides any
        /// value the base set; the serialization constructor below does not assign it.
        /// </summary>
        public TalkHandlerException(ConString connParams)
            : base(string.Format(ErrorMessages.TalkHandlerException,
                connParams == null ? "" : connParams.ip))
        { publishVariant = PublishVariants.ShowDialog; }

        /// <summary>
        /// Same as above with a cause; a null connParams still formats as an empty IP.
        /// </summary>
        public TalkHandlerException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.TalkHandlerException,
                                    connParams == null ? "" : connParams.ip),
                                    inner)
        { publishVariant = PublishVariants.ShowDialog; }

        /// <summary>
        /// Serialization constructor; publishVariant is not set here.
        /// </summary>
        protected TalkHandlerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
    #endregion

    #region TalkHandlerDisposeException
    /// <summary>
    /// The exception that is thrown when the exception occurend in TalkHandler while disposing.
    /// </summary>
    [Serializable]
    public class TalkHandlerDisposeException : DifferentPublishException
    {
        /// <summary>
        /// Raised for failures during disposal; null connParams gives an empty IP, and ShowDialog
        /// is chosen as publish variant.
        /// </summary>
        public TalkHandlerDisposeException(ConString connParams)
            : base(string.Format(ErrorMessages.TalkHandlerDisposeException,
            connParams == null ? "" : connParams.ip))
        { publishVariant = PublishVariants.ShowDialog; }

        /// <summary>
        /// Wrapping form with the same IP fallback and ShowDialog publish variant.
        /// </summary>
        public TalkHandlerDisposeException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.TalkHandlerDisposeException,
                                    connParams == null ? "" : connParams.ip),
                                    inner)
        { publishVariant = PublishVariants.ShowDialog; }

        /// <summary>
        /// Serialization constructor; publishVariant is not set here.
        /// </summary>
        protected TalkHandlerDisposeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
    #endregion

    #region GetAvailableCamerasListException
    /// <summary>
    /// The exception that is thrown when the exception occurend while getting available cameras list.
    /// </summary>
    [Serializable]
    public class GetAvailableCamerasListException : BaseApplicationException
    {
        /// <summary>
        /// No context is formatted in, so the template text is used as the message unchanged.
        /// </summary>
        public GetAvailableCamerasListException()
            : base(ErrorMessages.GetAvailableCamerasListException)
        { }

        /// <summary>
        /// Same fixed message, with the cause kept as InnerException.
        /// </summary>
        public GetAvailableCamerasListException(Exception inner)
            : base(ErrorMessages.GetAvailableCamerasListException, inner)
        { }

        /// <summary>
        /// Serialization constructor; restores state through the base type.
        /// </summary>
        protected GetAvailableCamerasListException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
    #endregion

    #region DeviceSearchOnNetworkInterfaceException
    /// <summary>
    /// The exception that is thrown when the exception occurend while searching for devices on network interface.
    /// </summary>
    [Serializable]
    public class DeviceSearchOnNetworkInterfaceException : DifferentPublishException
    {
        /// <summary>
        /// localIP identifies the interface being searched; it is written through its ToString, and
        /// a null address formats as empty.
        /// </summary>
        public DeviceSearchOnNetworkInterfaceException(IPAddress localIP, Exception inner)
            : base(string.Format(ErrorMessages.DeviceSearchOnNetworkInterfaceException,
                localIP),
                inner)
        { publishVariant = PublishVariants.ShowDialog; }

        /// <summary>
        /// Serialization constructor; publishVariant is not set here.
        /// </summary>
        protected DeviceSearchOnNetworkInterfaceException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
    #endregion

    #region SearchRequestSendingException
    /// <summary>
    /// The exception that is thrown when there are errors on search request sending.
    /// </summary>
    [Serializable]
    public class SearchRequestSendingException : DifferentPublishException
    {
        /// <summary>
        /// Argument order matters: remoteEndPoint fills the template's first placeholder and
        /// localIP the second.
        /// </summary>
        public SearchRequestSendingException(IPEndPoint remoteEndPoint, IPAddress localIP, Exception inner)
            : base(
               string.Format(ErrorMessages.SearchRequestSendingException, remoteEndPoint, localIP),
               inner)
        { publishVariant = PublishVariants.ShowDialog; }

        /// <summary>
        /// Serialization constructor; publishVariant is not set here.
        /// </summary>
        protected SearchRequestSendingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
    #endregion

    #region SearchRequestAnswerReceivingException
    /// <summary>
    /// The exception that is thrown when there are errors on search request answers reveiving.
    /// </summary>
    [Serializable]
    public class SearchRequestAnswerReceivingException : DifferentPublishException
    {
        /// <summary>
        /// endPoint fills the single placeholder; this form has no cause attached.
        /// </summary>
        public SearchRequestAnswerReceivingException(IPEndPoint endPoint)
            : base(
               string.Format(ErrorMessages.SearchRequestAnswerReceivingException, endPoint))
        { publishVariant = PublishVariants.ShowDialog; }

        /// <summary>
        /// Same message with the receiving error kept as InnerException.
        /// </summary>
        public SearchRequestAnswerReceivingException(IPEndPoint endPoint, Exception inner)
            : base(
               string.Format(ErrorMessages.SearchRequestAnswerReceivingException, endPoint),
               inner)
        { publishVariant = PublishVariants.ShowDialog; }

        /// <summary>
        /// Serialization constructor; publishVariant is not set here.
        /// </summary>
        protected SearchRequestAnswerReceivingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
    #endregion

    #region FirmwareUpdateResponseException
    /// <summary>
    /// The exception that is thrown when there are some errors on response to firmware update request.
    /// </summary>
    [Serializable]
    public class FirmwareUpdateResponseException : DifferentPublishException
    {
        /// <summary>
        /// file fills the first placeholder and the camera IP the second; a null connParams gives
        /// an empty IP.
        /// </summary>
        public FirmwareUpdateResponseException(string file, ConString connParams)
            : base(
               string.Format(ErrorMessages.FirmwareUpdateResponseException,
               file, connParams == null ? "" : connParams.ip))
        { publishVariant = PublishVariants.ShowDialog; }

        /// <summary>
        /// Same two-value message, with the cause kept as InnerException.
        /// </summary>
        public FirmwareUpdateResponseException(string file, ConString connParams, Exception inner)
            : base(
               string.Format(ErrorMessages.FirmwareUpdateResponseException,
               file, connParams == null ? "" : connParams.ip),
               inner)
        { publishVariant = PublishVariants.ShowDialog; }

        /// <summary>
        /// Serialization constructor; publishVariant is not set here.
        /// </summary>
        protected FirmwareUpdateResponseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
    #endregion

    #region UnknownEncodeAudioFormatException
    /// <summary>
    /// The exception that is thrown when encoded audio format is not PCM or G711.
    /// </summary>
    [Serializable]
    public class UnknownEncodeAudioFormatException : BaseApplicationException
    {
        /// <summary>
        /// format is the rejected audio format name, placed before the IP in the template; no
        /// publish variant is set because this derives from BaseApplicationException.
        /// </summary>
        public UnknownEncodeAudioFormatException(string format, ConString connParams)
            : base(string.Format(ErrorMessages.UnknownEncodeAudioFormatException,
                                  format, connParams == null ? "" : connParams.ip))
        { }

        /// <summary>
        /// Same message with the cause attached.
        /// </summary>
        public UnknownEncodeAudioFormatException(string format, ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.UnknownEncodeAudioFormatException,
                                  format, connParams == null ? "" : connParams.ip),
                                  inner)
        { }

        /// <summary>
        /// Serialization constructor; restores state through the base type.
        /// </summary>
        protected UnknownEncodeAudioFormatException(System.Runtime.Serialization.SerializationInfo info,
                                                     System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
    #endregion

    #region FrameReceivingException
    /// <summary>
    /// The exception that is thrown when there are some errors on frames reception.
    /// </summary>
    [Serializable]
    public class FrameReceivingException : DifferentPublishException
    {
        /// <summary>
        /// Both a null connParams and a null ip give an empty string; the other types pass ip
        /// directly and get the same result because string.Format prints null as empty.
        /// </summary>
        public FrameReceivingException(ConString connParams)
            : base(
               string.Format(ErrorMessages.FrameReceivingException,
               connParams != null ? connParams.ip != null ? connParams.ip : "" : ""))
        { publishVariant = PublishVariants.ShowDialog; }

        /// <summary>
        /// Same nested null checks, with the reception error kept as InnerException.
        /// </summary>
        public FrameReceivingException(ConString connParams, Exception inner)
            : base(
               string.Format(ErrorMessages.FrameReceivingException,
               connParams != null ? connParams.ip != null ? connParams.ip : "" : ""),
               inner)
        { publishVariant = PublishVariants.ShowDialog; }

        /// <summary>
        /// Serialization constructor; publishVariant is not set here.
        /// </summary>
        protected FrameReceivingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
    #endregion
}
