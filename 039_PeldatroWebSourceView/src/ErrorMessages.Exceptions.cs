/*
 * Exception types for camera access and stream-receiving errors. Each one builds its message by
 * formatting an ErrorMessages resource string with the camera's IP from a ConString, or with
 * detail text or parameter names. Classes derive either from BaseApplicationException or from
 * DifferentPublishException. The three receiving-error types of the second kind also set the
 * inherited publishVariant to PublishVariants.Publish in their public constructors. Every class is
 * serializable and keeps a protected constructor taking SerializationInfo and StreamingContext,
 * which only hands the data to the base class so the exception can be deserialized.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

using Peldatro.DifferentPublishExceptions;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace Peldatro.WebSourceView
{
    #region Start и прием данных

    #region Проблемы с камерой

    /// <summary>
    /// Messages format ErrorMessages.CameraErrorResponseException with the IP as {0} and the detail
    /// as {1}. A non-empty detail is prefixed with ": ", so detail "timeout" gives {1} = ":
    /// timeout", while an empty detail adds nothing. Constructors that take no IP pass an empty
    /// string for {0}. detailText must not be null, since its Length is read.
    /// </summary>
    [Serializable()]
    public class CameraErrorResponseException : BaseApplicationException
    {
        public CameraErrorResponseException()
            : base(String.Format(ErrorMessages.CameraErrorResponseException, "", ""))
        { }

        public CameraErrorResponseException(string detailText)
            : base(String.Format(ErrorMessages.CameraErrorResponseException, "", (detailText.Length == 0) ? "" : ": " + detailText))
        { }

        public CameraErrorResponseException(Exception inner)
            : base(String.Format(ErrorMessages.CameraErrorResponseException, "", ""), inner)
        { }

        public CameraErrorResponseException(string detailText, Exception inner)
            : base(String.Format(ErrorMessages.CameraErrorResponseException, "", (detailText.Length == 0) ? "" : ": " + detailText), inner)
        { }

        /// <summary>
        /// Only the IP is taken from connectionParams, and no inner exception is attached.
        /// </summary>
        public CameraErrorResponseException(ConString connectionParams, string detailText)
            : this(connectionParams.ip, detailText, null)
        { }

        public CameraErrorResponseException(string ip, string detailText, Exception inner)
            : base(String.Format(ErrorMessages.CameraErrorResponseException, ip, (detailText.Length == 0) ? "" : ": " + detailText), inner)
        { }

        /// <summary>
        /// Needed for a serializable exception to be deserialized; it only passes the data on to
        /// the base class.
        /// </summary>
        protected CameraErrorResponseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// Исключение, если при обращении к камере возвращается ошибка "401 Unauthorized: You are not authorized. This might be due to incorrect username/password."
    /// </summary>
    [Serializable()]
    public class CameraUnauthorizedResponseException : CameraErrorResponseException
    {
        /// <summary>
        /// Reuses the base message unchanged, so handlers catching CameraErrorResponseException
        /// also receive this case; only the type tells the two apart.
        /// </summary>
        public CameraUnauthorizedResponseException(string ip, string detailText, Exception inner)
            : base(ip, detailText, inner)
        { }

        protected CameraUnauthorizedResponseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    #region Детектор

    /// <summary>
    /// The message is formatted with connectionParams.ip, and the exception is marked with
    /// PublishVariants.Publish through the inherited publishVariant field. The serialization
    /// constructor does not assign that field.
    /// </summary>
    [Serializable()]
    public class CameraMotionDetectionSignalReceivingException : DifferentPublishException
    {
        public CameraMotionDetectionSignalReceivingException(ConString connectionParams)
            : base(String.Format(ErrorMessages.CameraMotionDetectionSignalReceivingException, connectionParams.ip))
        {
            publishVariant = PublishVariants.Publish;
        }

        public CameraMotionDetectionSignalReceivingException(ConString connectionParams, Exception inner)
            : base(String.Format(ErrorMessages.CameraMotionDetectionSignalReceivingException, connectionParams.ip), inner)
        {
            publishVariant = PublishVariants.Publish;
        }

        protected CameraMotionDetectionSignalReceivingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    #endregion

    #region Датчики

    /// <summary>
    /// Same pattern as the motion-detection receiving exception, with the sensor resource text;
    /// both public constructors set PublishVariants.Publish.
    /// </summary>
    [Serializable()]
    public class CameraSensorSignalReceivingException : DifferentPublishException
    {
        public CameraSensorSignalReceivingException(ConString connectionParams)
            : base(String.Format(ErrorMessages.CameraSensorSignalReceivingException, connectionParams.ip))
        {
            publishVariant = PublishVariants.Publish;
        }

        public CameraSensorSignalReceivingException(ConString connectionParams, Exception inner)
            : base(String.Format(ErrorMessages.CameraSensorSignalReceivingException, connectionParams.ip), inner)
        {
            publishVariant = PublishVariants.Publish;
        }

        protected CameraSensorSignalReceivingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// Same pattern again for alarm-state signals: the IP fills {0} and publishVariant is set to
    /// Publish.
    /// </summary>
    [Serializable()]
    public class CameraAlarmStateSignalReceivingException : DifferentPublishException
    {
        public CameraAlarmStateSignalReceivingException(ConString connectionParams)
            : base(String.Format(ErrorMessages.CameraAlarmStateSignalReceivingException, connectionParams.ip))
        {
            publishVariant = PublishVariants.Publish;
        }

        public CameraAlarmStateSignalReceivingException(ConString connectionParams, Exception inner)
            : base(String.Format(ErrorMessages.CameraAlarmStateSignalReceivingException, connectionParams.ip), inner)
        {
            publishVariant = PublishVariants.Publish;
        }

        protected CameraAlarmStateSignalReceivingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    #endregion

    #endregion

    #region Запись в файл

    /// <summary>
    /// ErrMessage, not an IP, fills the {0} placeholder. Unlike the receiving exceptions above,
    /// this class leaves publishVariant unassigned.
    /// </summary>
    [Serializable()]
    public class CameraMotionDetectionSendErrorException : DifferentPublishException
    {
        public CameraMotionDetectionSendErrorException(string ErrMessage)
            : base(String.Format(ErrorMessages.CameraMotionDetectionSendErrorException, ErrMessage))
        { }

        protected CameraMotionDetectionSendErrorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    #endregion

    #endregion

    #region Создание экземпляров объектов

    /// <summary>
    /// The fatal-stream message is formatted with the camera IP only; any cause goes in as the
    /// inner exception.
    /// </summary>
    [Serializable()]
    public class CameraStreamFatalException : BaseApplicationException
    {
        public CameraStreamFatalException(ConString connectionParams)
            : base(String.Format(ErrorMessages.CameraStreamFatalException, connectionParams.ip))
        { }

        public CameraStreamFatalException(ConString connectionParams, Exception inner)
            : base(String.Format(ErrorMessages.CameraStreamFatalException, connectionParams.ip), inner)
        { }

        protected CameraStreamFatalException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    #endregion

    #region Остальное

    #region Получение ответа

    /// <summary>
    /// The resource string is passed without String.Format, so no camera details are added to the
    /// message.
    /// </summary>
    [Serializable()]
    public class CameraResponseException : BaseApplicationException
    {
        public CameraResponseException()
            : base(ErrorMessages.CameraResponseException)
        { }

        public CameraResponseException(Exception inner)
            : base(ErrorMessages.CameraResponseException, inner)
        { }

        protected CameraResponseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    #endregion

    #region Заголовки

    /// <summary>
    /// connectionParams.ip fills {0} and paramNames fills {1}. HttpSource.WorkerThread throws this
    /// with "Content-Type: multipart/x-mixed-replace" when its buffer fills before a multipart
    /// boundary has been found.
    /// </summary>
    [Serializable()]
    public class CameraResponseHeaderException : BaseApplicationException
    {
        public CameraResponseHeaderException(ConString connectionParams, string paramNames)
            : base(String.Format(ErrorMessages.CameraResponseHeaderException, connectionParams.ip, paramNames))
        { }

        public CameraResponseHeaderException(ConString connectionParams, string paramNames, Exception inner)
            : base(String.Format(ErrorMessages.CameraResponseHeaderException, connectionParams.ip, paramNames), inner)
        { }

        protected CameraResponseHeaderException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    #endregion

    #endregion
}
