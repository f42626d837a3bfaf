/*
 * Defines the exception types the N-series camera code throws when talking to a device or reading
 * its replies. Each type builds its message when it is constructed, from a localized template in
 * Messages. Where the template has placeholders, they are filled with the camera address from a
 * ConString, plus any extra value such as a parameter name or version text. Most constructors also
 * take the underlying exception as inner, so the original cause travels with the error. Every type
 * is [Serializable] and has the protected constructor that rebuilds it from serialized data.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace Peldatro.NSeries
{
    /// <summary>
    /// The message fills placeholder {0} of the resource template with connParams.ip. connParams
    /// must not be null, because it is read before the base constructor runs.
    /// </summary>
    [Serializable]
    public class DeviceConnectTimeoutException : BaseApplicationException
    {
        public DeviceConnectTimeoutException(ConString connParams)
            : base(string.Format(Messages.DeviceConnectTimeoutException, connParams.ip))
        {
        }

        /// <summary>
        /// The runtime calls this constructor when it deserializes the exception, and it restores
        /// the message and inner exception. Without it, a [Serializable] exception cannot be
        /// rebuilt after crossing a serialization boundary.
        /// </summary>
        protected DeviceConnectTimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class DeviceResponseNotContainParamException : BaseApplicationException
    {
        /// <summary>
        /// The camera address goes to {0} and the name of the missing parameter to {1}, so the
        /// resource template must use the placeholders in that order.
        /// </summary>
        public DeviceResponseNotContainParamException(ConString connParams, string param)
            : base(string.Format(Messages.DeviceResponseNotContainParamException, connParams.ip, param))
        {
        }

        protected DeviceResponseNotContainParamException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class FillCamMACException : BaseApplicationException
    {
        /// <summary>
        /// The inner exception keeps the original failure, and the message itself carries only the
        /// camera address.
        /// </summary>
        public FillCamMACException(ConString connParams, Exception inner)
            : base(string.Format(Messages.FillCamMACException, connParams.ip), inner)
        {
        }

        protected FillCamMACException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class GetVideoConfigConnectException : BaseApplicationException
    {
        public GetVideoConfigConnectException(ConString connParams, Exception inner)
            : base(string.Format(Messages.GetVideoConfigConnectException, connParams.ip), inner)
        {
        }

        protected GetVideoConfigConnectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class NoFrameRateValuesException : BaseApplicationException
    {
        /// <summary>
        /// The only format argument is the values text. No connection data is passed, so this
        /// message has no address in it.
        /// </summary>
        public NoFrameRateValuesException(string values)
            : base(string.Format(Messages.NoFrameRateValuesException, values))
        {
        }

        protected NoFrameRateValuesException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class ParseFrameRateException : BaseApplicationException
    {
        /// <summary>
        /// The frame rate text that could not be parsed goes to {0}, and inner holds the parse
        /// error.
        /// </summary>
        public ParseFrameRateException(string frameRate, Exception inner)
            : base(string.Format(Messages.ParseFrameRateException, frameRate), inner)
        {
        }

        protected ParseFrameRateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class SetMotionDetectorEventsException : BaseApplicationException
    {
        public SetMotionDetectorEventsException(ConString connParams, Exception inner)
            : base(string.Format(Messages.SetMotionDetectorEventsException, connParams.ip), inner)
        {
        }

        protected SetMotionDetectorEventsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class SysVerParseException : BaseApplicationException
    {
        /// <summary>
        /// This takes two arguments: the camera address for {0} and the version text that failed to
        /// parse for {1}.
        /// </summary>
        public SysVerParseException(ConString connParams, string sysVer, Exception inner)
            : base(string.Format(Messages.SysVerParseException, connParams.ip, sysVer), inner)
        {
        }

        protected SysVerParseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class UnknownSettingsTypeException : BaseApplicationException
    {
        /// <summary>
        /// The resource text is used as it is, without string.Format, so any braces in it stay
        /// literal.
        /// </summary>
        public UnknownSettingsTypeException()
            : base(Messages.UnknownSettingsTypeException)
        {
        }

        protected UnknownSettingsTypeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class GetAvailableCamerasListException : BaseApplicationException
    {
        /// <summary>
        /// Like the one above, this uses no placeholders. Only the inner exception links it to the
        /// cause.
        /// </summary>
        public GetAvailableCamerasListException(Exception inner)
            : base(Messages.GetAvailableCamerasListException, inner)
        {
        }

        protected GetAvailableCamerasListException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class TalkHandlerInitException : BaseApplicationException
    {
        /// <summary>
        /// This is the only constructor here that accepts a null connParams. In that case an empty
        /// string replaces the address in the message.
        /// </summary>
        public TalkHandlerInitException(ConString connParams, Exception inner)
            : base(string.Format(Messages.TalkHandlerInitException, connParams != null ? connParams.ip : ""), inner)
        {
        }

        protected TalkHandlerInitException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class MotionDetectorOnException : BaseApplicationException
    {
        public MotionDetectorOnException(ConString connParams, Exception inner)
            : base(string.Format(Messages.MotionDetectorOnException, connParams.ip), inner)
        {
        }

        protected MotionDetectorOnException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
