/*
 * Defines the exceptions for camera management failures, all based on CamManagerException and thus
 * on DifferentPublishException. Most of them take the camera's ConString or a database name, build
 * a fixed English message around it and wrap the inner exception that caused the failure. Every
 * class also has the protected SerializationInfo constructor, so it can be serialized and restored
 * like its base.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;
using VideoSource;

namespace Peldatro.CamManager
{
    [Serializable]
    public class CamManagerException : DifferentPublishException
    {
        /// <summary>
        /// inner defaults to null, so a message alone is enough.
        /// </summary>
        public CamManagerException(string message, Exception inner = null) : base(message, inner) { }
        /// <summary>
        /// Needed for deserialization; every subclass below has a matching constructor that
        /// forwards to this one.
        /// </summary>
        protected CamManagerException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Formats a ConString as ip:port (channel): ip "host", port 80 and channel 2 give "host:80
        /// (2)". A null ConString gives an empty string, which leaves a double space in the
        /// message.
        /// </summary>
        protected static string Device(ConString conString)
        {
            return conString == null ? "" : String.Format("{0}:{1} ({2})", conString.ip, conString.port, conString.channel);
        }
    }

    [Serializable]
    public class AlarmEventsRegistrationException : CamManagerException
    {
        /// <summary>
        /// The camera is named through Device, so conString may be null here.
        /// </summary>
        public AlarmEventsRegistrationException(ConString conString, Exception inner) : base("The alarm events of the camera " + Device(conString) + " could not be registered", inner) { }
        protected AlarmEventsRegistrationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class CamConnectionStatusChangedProcessingException : CamManagerException
    {
        public CamConnectionStatusChangedProcessingException(ConString conString, Exception inner) : base("A handler of the connection state of the camera " + Device(conString) + " failed", inner) { }
        protected CamConnectionStatusChangedProcessingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class CamConnectionLoadException : CamManagerException
    {
        /// <summary>
        /// Takes no arguments and no inner exception, so the message names no camera and carries no
        /// cause.
        /// </summary>
        public CamConnectionLoadException() : base("The camera connection could not be loaded from the camera list") { }
        protected CamConnectionLoadException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class CamOptionsSettingException : CamManagerException
    {
        /// <summary>
        /// Like the other ConString-based exceptions, it keeps the cause as the inner exception and
        /// names the camera only through Device.
        /// </summary>
        public CamOptionsSettingException(ConString conString, Exception inner) : base("The stored settings of the camera " + Device(conString) + " could not be applied", inner) { }
        protected CamOptionsSettingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class CamConnectionCreatingException : CamManagerException
    {
        public CamConnectionCreatingException(ConString conString, Exception inner) : base("The connection to the camera " + Device(conString) + " could not be created", inner) { }
        protected CamConnectionCreatingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ModelAndFirmwareLoadException : CamManagerException
    {
        public ModelAndFirmwareLoadException(ConString conString, Exception inner) : base("The model and firmware of the camera " + Device(conString) + " could not be read", inner) { }
        protected ModelAndFirmwareLoadException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ObjectSettingsLoadException : CamManagerException
    {
        /// <summary>
        /// The object name is concatenated as given; this exception has no inner exception.
        /// </summary>
        public ObjectSettingsLoadException(string objectName) : base("The settings of " + objectName + " could not be loaded") { }
        protected ObjectSettingsLoadException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class CamListInfoDataBaseUpdatingException : CamManagerException
    {
        /// <summary>
        /// Only the database name goes into the message; the cause travels as the inner exception.
        /// </summary>
        public CamListInfoDataBaseUpdatingException(string database, Exception inner) : base("The camera list could not be written to the database " + database, inner) { }
        protected CamListInfoDataBaseUpdatingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class CamListFromDatabaseLoadException : CamManagerException
    {
        public CamListFromDatabaseLoadException(string database, Exception inner) : base("The camera list could not be read from the database " + database, inner) { }
        protected CamListFromDatabaseLoadException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class CamInfoDataBaseUpdatingException : CamManagerException
    {
        /// <summary>
        /// Takes the camera's ip string directly instead of a ConString, so port and channel do not
        /// appear in the message.
        /// </summary>
        public CamInfoDataBaseUpdatingException(string database, string ip, Exception inner) : base("The camera " + ip + " could not be written to the database " + database, inner) { }
        protected CamInfoDataBaseUpdatingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class CamInfoDataBaseDeletingException : CamManagerException
    {
        /// <summary>
        /// Names only the database and no camera, so the message does not say which cameras were
        /// affected.
        /// </summary>
        public CamInfoDataBaseDeletingException(string database, Exception inner) : base("Cameras could not be deleted from the database " + database, inner) { }
        protected CamInfoDataBaseDeletingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class GetCameraIDException : CamManagerException
    {
        public GetCameraIDException(string database, Exception inner) : base("No new camera ID could be taken from the database " + database, inner) { }
        protected GetCameraIDException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
