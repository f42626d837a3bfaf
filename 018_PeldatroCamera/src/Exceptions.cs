/*
 * Defines the camera module's serializable exception types. Each one builds its message by
 * formatting an ErrorMessages template with details of the failing device, most often the ip field
 * of a ConString. Types derived from DifferentPublishException also choose a publishing variant in
 * their constructors by assigning the inherited publishVariant field, usually Local. Types derived
 * from BaseApplicationException make no such choice. Most types pair a message constructor with an
 * overload that keeps the inner exception, plus a protected serialization constructor.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace Peldatro.Camera
{
    /// <summary>
    /// The [Serializable] attribute and the protected (SerializationInfo, StreamingContext)
    /// constructor together let the runtime rebuild this exception when it is deserialized.
    /// Removing either one breaks that path.
    /// </summary>
    [Serializable]
    public class AddCameraToFinderListException : DifferentPublishException
    {
        /// <summary>
        /// Takes the ip as a plain string rather than a ConString. It assigns Local to
        /// publishVariant only after the base constructor has built the message.
        /// </summary>
        public AddCameraToFinderListException(string ip) :
            base(string.Format(ErrorMessages.AddCameraToFinderListException, ip))
        {
            this.publishVariant = PublishVariants.Local;
        }

        public AddCameraToFinderListException(string ip, Exception inner) :
            base(string.Format(ErrorMessages.AddCameraToFinderListException, ip), inner)
        {
            this.publishVariant = PublishVariants.Local;
        }

        /// <summary>
        /// Only forwards to the base and does not set publishVariant, so after deserialization its
        /// value is whatever the base restores.
        /// </summary>
        protected AddCameraToFinderListException(SerializationInfo info, StreamingContext context) :
            base(info, context) {  }
    }

    [Serializable]
    public class AlarmPTZExecutingException : BaseApplicationException
    {
        /// <summary>
        /// Reads connParams.ip while the base call is being built, so a null connParams throws
        /// NullReferenceException before any exception object exists.
        /// </summary>
        public AlarmPTZExecutingException(ConString connParams) :
            base(string.Format(ErrorMessages.AlarmPTZExecutingException, connParams.ip))
        { }

        public AlarmPTZExecutingException(ConString connParams, Exception inner) :
            base(string.Format(ErrorMessages.AlarmPTZExecutingException, connParams.ip), inner)
        { }

        protected AlarmPTZExecutingException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class AlarmProgramDelayResetException : BaseApplicationException
    {
        public AlarmProgramDelayResetException(ConString connParams) :
            base(string.Format(ErrorMessages.AlarmProgramDelayResetException, connParams.ip))
        { }

        public AlarmProgramDelayResetException(ConString connParams, Exception inner) :
            base(string.Format(ErrorMessages.AlarmProgramDelayResetException, connParams.ip), inner)
        { }

        protected AlarmProgramDelayResetException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
     }

    [Serializable]
    public class AllDevicesSeriesFindException : DifferentPublishException
    {
        /// <summary>
        /// Has no overload without an inner exception. The series value is written into the
        /// template through its string form, and the caller's inner exception is forwarded.
        /// </summary>
        public AllDevicesSeriesFindException(CamType deviceSeries, Exception inner) :
            base(string.Format(ErrorMessages.AllDevicesSeriesFindException,
            deviceSeries), inner)
        {
            this.publishVariant = PublishVariants.Local;
        }

        protected AllDevicesSeriesFindException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class AsyncCallProcessingException : DifferentPublishException
    {
        /// <summary>
        /// Formats two values, the camera ip and then the asynchronous method name. The template
        /// may use only placeholders {0} and {1}; a higher index makes string.Format throw
        /// FormatException.
        /// </summary>
        public AsyncCallProcessingException(ConString connParams, string asyncMethodName) :
            base(string.Format(ErrorMessages.AsyncCallProcessingException, 
            connParams.ip,
            asyncMethodName))
        {
            // Both public constructors choose Local publishing after the base has built the
            // message.
            this.publishVariant = PublishVariants.Local;
        }

        public AsyncCallProcessingException(ConString connParams, string asyncMethodName, Exception inner) :
            base(string.Format(ErrorMessages.AsyncCallProcessingException, 
            connParams.ip,
            asyncMethodName), inner)
        {
            this.publishVariant = PublishVariants.Local;
        }

        protected AsyncCallProcessingException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class AudioDetectorStartException : DifferentPublishException
    {
        /// <summary>
        /// The start, stop and frame-processing detector types all follow one pattern: the message
        /// names the ip, and both public constructors set Local publishing.
        /// </summary>
        public AudioDetectorStartException(ConString connParams) :
            base(string.Format(ErrorMessages.AudioDetectorStartException,
            connParams.ip))
        {
            this.publishVariant = PublishVariants.Local;
        }

        public AudioDetectorStartException(ConString connParams, Exception inner) :
            base(string.Format(ErrorMessages.AudioDetectorStartException,
            connParams.ip), inner)
        {
            this.publishVariant = PublishVariants.Local;
        }

        protected AudioDetectorStartException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class AudioDetectorStopException : DifferentPublishException
    {
        public AudioDetectorStopException(ConString connParams) :
            base(string.Format(ErrorMessages.AudioDetectorStopException,
            connParams.ip))
        {
            this.publishVariant = PublishVariants.Local;
        }

        public AudioDetectorStopException(ConString connParams, Exception inner) :
            base(string.Format(ErrorMessages.AudioDetectorStopException,
            connParams.ip), inner)
        {
            this.publishVariant = PublishVariants.Local;
        }

        protected AudioDetectorStopException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class AudioDetectorFrameProcessingException : DifferentPublishException
    {
        /// <summary>
        /// This is the only type here that guards against a null connParams or a null ip. In either
        /// case it formats an empty string into the ip slot instead of throwing
        /// NullReferenceException.
        /// </summary>
        public AudioDetectorFrameProcessingException(ConString connParams) :
            base(string.Format(ErrorMessages.AudioDetectorFrameProcessingException,
            ((connParams!=null && connParams.ip!=null)?connParams.ip:"")))
        {
            this.publishVariant = PublishVariants.Local;
        }

        public AudioDetectorFrameProcessingException(ConString connParams, Exception inner) :
            base(string.Format(ErrorMessages.AudioDetectorFrameProcessingException,
            ((connParams != null && connParams.ip != null) ? connParams.ip : "")), inner)
        {
            this.publishVariant = PublishVariants.Local;
        }

        protected AudioDetectorFrameProcessingException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class AudioInitException : BaseApplicationException
    {
        /// <summary>
        /// Like the other BaseApplicationException types, this sets no publishing variant and only
        /// formats the ip into the message.
        /// </summary>
        public AudioInitException(ConString connParams) :
            base(string.Format(ErrorMessages.AudioInitException, connParams.ip))
        { }

        public AudioInitException(ConString connParams, Exception inner) :
            base(string.Format(ErrorMessages.AudioInitException, connParams.ip), inner)
        { }
            
        protected AudioInitException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class AudioStopException : BaseApplicationException
    {
        public AudioStopException(ConString connParams) :
            base(string.Format(ErrorMessages.AudioStopException, connParams.ip))
        { }

        public AudioStopException(ConString connParams, Exception inner) :
            base(string.Format(ErrorMessages.AudioStopException, connParams.ip), inner)
        { }

        protected AudioStopException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class AutorunTourStartException : BaseApplicationException
    {
        /// <summary>
        /// The parameter is named cStr but is the same ConString used elsewhere; only its ip goes
        /// into the message.
        /// </summary>
        public AutorunTourStartException(ConString cStr) :
            base(string.Format(ErrorMessages.AutorunTourStartException, cStr.ip))
        { }

        public AutorunTourStartException(ConString cStr, Exception inner) :
            base(string.Format(ErrorMessages.AutorunTourStartException, cStr.ip), inner)
        { }

        protected AutorunTourStartException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class AvaliblePresetButtonControllerGetDataException : BaseApplicationException
    {
        /// <summary>
        /// The message carries only the camera ip.
        /// </summary>
        public AvaliblePresetButtonControllerGetDataException(ConString connParams) :
            base(string.Format(ErrorMessages.AvaliblePresetButtonControllerGetDataException, connParams.ip))
        { }

        public AvaliblePresetButtonControllerGetDataException(ConString connParams, Exception inner) :
            base(string.Format(ErrorMessages.AvaliblePresetButtonControllerGetDataException, connParams.ip), inner)
        { }

        protected AvaliblePresetButtonControllerGetDataException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class BeingCurrentlyUpgradedException : BaseApplicationException
    {
        /// <summary>
        /// Follows the common shape: the message holds only the ip, and the second overload keeps
        /// the inner exception for diagnosis.
        /// </summary>
        public BeingCurrentlyUpgradedException(ConString connParams) :
            base(string.Format(ErrorMessages.BeingCurrentlyUpgradedException, connParams.ip))
        { }

        public BeingCurrentlyUpgradedException(ConString connParams, Exception inner) :
            base(string.Format(ErrorMessages.BeingCurrentlyUpgradedException, connParams.ip), inner)
        { }

        protected BeingCurrentlyUpgradedException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class CameraConnectionException : BaseApplicationException
    {
        /// <summary>
        /// Takes the ip address and the login as two separate strings instead of a ConString. In
        /// the template, {0} refers to the ip address and {1} to the login.
        /// </summary>
        public CameraConnectionException(string ipAddress, string login) :
            base(string.Format(ErrorMessages.CameraConnectionException, ipAddress, login))
        { }

        public CameraConnectionException(string ipAddress, string login, Exception inner) :
            base(string.Format(ErrorMessages.CameraConnectionException, ipAddress, login), inner)
        { }

        protected CameraConnectionException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class CamDisconnectException : BaseApplicationException
    {
        public CamDisconnectException(ConString connParams) :
            base(string.Format(ErrorMessages.CamDisconnectException, connParams.ip))
        { }

        public CamDisconnectException(ConString connParams, Exception inner) :
            base(string.Format(ErrorMessages.CamDisconnectException, connParams.ip), inner)
        { }

        protected CamDisconnectException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class CameraConnectParamsInvalidException : BaseApplicationException
    {
        /// <summary>
        /// Puts three values into the message: ip, port and channel, in that order. The template
        /// may therefore reference {0} through {2}.
        /// </summary>
        public CameraConnectParamsInvalidException(ConString connParams) :
            base(string.Format(ErrorMessages.CameraConnectParamsInvalidException, connParams.ip,
            connParams.port, connParams.channel))
        { }

        public CameraConnectParamsInvalidException(ConString connParams, Exception inner) :
            base(string.Format(ErrorMessages.CameraConnectParamsInvalidException, connParams.ip,
            connParams.port, connParams.channel), inner)
        { }

        protected CameraConnectParamsInvalidException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class CameraConnectWithTimeoutException : DifferentPublishException
    {
        /// <summary>
        /// The message-only constructor marks the exception for Local publishing.
        /// </summary>
        public CameraConnectWithTimeoutException(ConString connParams) :
            base(string.Format(ErrorMessages.CameraConnectWithTimeoutException, connParams.ip))
        {
            this.publishVariant = PublishVariants.Local;
        }

        public CameraConnectWithTimeoutException(ConString connParams, Exception inner) :
            base(string.Format(ErrorMessages.CameraConnectWithTimeoutException, connParams.ip), inner)
        {
            // Unlike the message-only overload, this constructor selects Remote publishing. The
            // same failure is therefore published differently depending on whether an inner
            // exception is supplied.
            this.publishVariant = PublishVariants.Remote;
        }

        protected CameraConnectWithTimeoutException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class CameraParamsDisplayException : BaseApplicationException 
    {
        /// <summary>
        /// In the format arguments, paramNames comes first and the ip second, the reverse of most
        /// types in this file.
        /// </summary>
        public CameraParamsDisplayException(ConString connParams, string paramNames) :
            base(string.Format(ErrorMessages.CameraParamsDisplayException, paramNames, connParams.ip))
        { }

        public CameraParamsDisplayException(ConString connParams, string paramNames, Exception inner) :
            base(string.Format(ErrorMessages.CameraParamsDisplayException, paramNames, connParams.ip), inner)
        { }

        protected CameraParamsDisplayException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class CameraParamsReceptionException : BaseApplicationException
    {
        /// <summary>
        /// uri defaults to an empty string, so the template's third placeholder is left empty when
        /// no address is given.
        /// </summary>
        public CameraParamsReceptionException(ConString connParams, string paramNames, string uri = "") :
            base(string.Format(ErrorMessages.CameraParamsReceptionException, paramNames, connParams.ip, uri))
        { }

        /// <summary>
        /// Here the optional uri comes after inner, because C# requires optional parameters to
        /// follow the required ones.
        /// </summary>
        public CameraParamsReceptionException(ConString connParams, string paramNames, Exception inner, string uri = "") :
            base(string.Format(ErrorMessages.CameraParamsReceptionException, paramNames, connParams.ip, uri), inner)
        { }

        protected CameraParamsReceptionException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }

    }

    [Serializable]
    public class CameraUploadFileException : BaseApplicationException
    {
        /// <summary>
        /// Uses connParams.HttpHost rather than ip, with the file name first in the format
        /// arguments.
        /// </summary>
        public CameraUploadFileException(string fileName, ConString connParams) :
            base(string.Format(ErrorMessages.CameraUploadFileException, fileName, connParams.HttpHost))
        { }

        public CameraUploadFileException(string fileName, ConString connParams, Exception inner) :
            base(string.Format(ErrorMessages.CameraUploadFileException, fileName, connParams.HttpHost), inner)
        { }

        protected CameraUploadFileException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class CameraParamsSetException: BaseApplicationException
    {
        /// <summary>
        /// As with the display exception, the parameter names come before the ip in the message.
        /// </summary>
        public CameraParamsSetException(ConString connParams, string paramNames) :
            base(string.Format(ErrorMessages.CameraParamsSetException, paramNames, connParams.ip))
        { }

        public CameraParamsSetException(ConString connParams, string paramNames, Exception inner) :
            base(string.Format(ErrorMessages.CameraParamsSetException, paramNames, connParams.ip), inner)
        { }

        protected CameraParamsSetException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class CameraRebootException : BaseApplicationException
    {
        /// <summary>
        /// A null connParams fails before construction here too, as in every type that reads
        /// connParams.ip without a check.
        /// </summary>
        public CameraRebootException(ConString connParams) :
            base(string.Format(ErrorMessages.CameraRebootException, connParams.ip))
        { }

        public CameraRebootException(ConString connParams, Exception inner) :
            base(string.Format(ErrorMessages.CameraRebootException, connParams.ip), inner)
        { }

        protected CameraRebootException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class CameraStatusChangedProcessingException: DifferentPublishException
    {
        /// <summary>
        /// Both public constructors choose Local publishing.
        /// </summary>
        public CameraStatusChangedProcessingException(ConString connParams) :
            base(string.Format(ErrorMessages.CameraStatusChangedProcessingException, connParams.ip))
        {
            this.publishVariant = PublishVariants.Local;
        }

        public CameraStatusChangedProcessingException(ConString connParams, Exception inner) :
            base(string.Format(ErrorMessages.CameraStatusChangedProcessingException, connParams.ip), inner)
        {
            this.publishVariant = PublishVariants.Local;
        }

        protected CameraStatusChangedProcessingException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }

    [Serializable]
    public class CameraTemplateLoadingException : BaseApplicationException
    {
        /// <summary>
        /// A plain BaseApplicationException: only the ip is formatted, and no publishing choice is
        /// made.
        /// </summary>
        public CameraTemplateLoadingException(ConString connParams) :
            base(string.Format(ErrorMessages.CameraTemplateLoadingException, connParams.ip))
        { }

        public CameraTemplateLoadingException(ConString connParams, Exception inner) :
            base(string.Format(ErrorMessages.CameraTemplateLoadingException, connParams.ip), inner)
        { }

        /// <summary>
        /// Like the other serialization constructors in this file, it adds no fields of its own, so
        /// the base handles the whole payload.
        /// </summary>
        protected CameraTemplateLoadingException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }
}
