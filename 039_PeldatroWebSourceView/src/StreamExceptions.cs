/*
 * Defines the serializable exceptions of the camera stream layer. Each one builds its message by
 * formatting a localized template from ErrorMessages with the camera IP taken from a ConString,
 * and most keep the causing exception as InnerException. Every type has a protected constructor
 * that takes SerializationInfo, so the exception survives serialization through
 * BaseApplicationException.
 */
using System;
using System.Runtime.Serialization;
using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.WebSourceView
{
    [Serializable()]
    public class OnCameraStreamStateChangedException : BaseApplicationException
    {
        /// <summary>
        /// The message includes both the camera IP and the message of the inner exception. A null
        /// connectionParams or a null inner exception throws before the base constructor runs.
        /// </summary>
        public OnCameraStreamStateChangedException(ConString connectionParams, Exception inner)
            : base(String.Format(ErrorMessages.OnCameraStreamStateChangedException, connectionParams.ip, inner.Message, ""), inner)
        { }

        /// <summary>
        /// This constructor restores the exception from serialized data. The other types' protected
        /// constructors work the same way.
        /// </summary>
        protected OnCameraStreamStateChangedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable()]
    public class RequestStreamTimeoutException : BaseApplicationException
    {
        /// <summary>
        /// The IP is passed as a plain string, and there is no inner exception.
        /// </summary>
        public RequestStreamTimeoutException(string ip)
            : base(String.Format(ErrorMessages.RequestStreamTimeoutException, ip, ""))
        { }

        protected RequestStreamTimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable()]
    public class RtspSourceCreateException : BaseApplicationException
    {
        /// <summary>
        /// There are two overloads: one when creation failed without an exception, and one that
        /// keeps the cause as InnerException.
        /// </summary>
        public RtspSourceCreateException(ConString connectionParams)
            : base(String.Format(ErrorMessages.RtspSourceCreateException, connectionParams.ip))
        { }

        public RtspSourceCreateException(ConString connectionParams, Exception inner)
            : base(String.Format(ErrorMessages.RtspSourceCreateException, connectionParams.ip), inner)
        { }

        protected RtspSourceCreateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable()]
    public class RtspSourceStartException : BaseApplicationException
    {
        /// <summary>
        /// Only the IP goes into the message. The cause is reachable through InnerException.
        /// </summary>
        public RtspSourceStartException(ConString connectionParams, Exception inner)
            : base(String.Format(ErrorMessages.RtspSourceStartException, connectionParams.ip), inner)
        { }

        protected RtspSourceStartException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable()]
    public class SetVideoFrameTypeException : BaseApplicationException
    {
        /// <summary>
        /// The message names only the camera. The cause is kept as InnerException.
        /// </summary>
        public SetVideoFrameTypeException(ConString connectionParams, Exception inner)
            : base(String.Format(ErrorMessages.SetVideoFrameTypeException, connectionParams.ip), inner)
        { }

        protected SetVideoFrameTypeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// paramName names the part of the codec data that could not be read (SPS, PPS).
    /// </summary>
    [Serializable()]
    public class VideoExtraDataGetException : BaseApplicationException
    {
        /// <summary>
        /// paramName is appended after the formatted message with a single space, for example the
        /// template text for the IP followed by " SPS".
        /// </summary>
        public VideoExtraDataGetException(string paramName, ConString connectionParams, Exception inner)
            : base(String.Format(ErrorMessages.VideoExtraDataGetException, connectionParams.ip) + " " + paramName, inner)
        { }

        protected VideoExtraDataGetException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable()]
    public class UnknownStreamParamException : BaseApplicationException
    {
        /// <summary>
        /// This is raised without an inner exception, so the message text is the only detail.
        /// </summary>
        public UnknownStreamParamException(ConString connectionParams)
            : base(String.Format(ErrorMessages.UnknownStreamParamException, connectionParams.ip))
        { }

        protected UnknownStreamParamException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable()]
    public class UnknownStreamVideoFormatException : BaseApplicationException
    {
        /// <summary>
        /// Like the audio variant below, it carries only the camera IP.
        /// </summary>
        public UnknownStreamVideoFormatException(ConString connectionParams)
            : base(String.Format(ErrorMessages.UnknownStreamVideoFormatException, connectionParams.ip))
        { }

        protected UnknownStreamVideoFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable()]
    public class UnknownStreamAudioFormatException : BaseApplicationException
    {
        public UnknownStreamAudioFormatException(ConString connectionParams)
            : base(String.Format(ErrorMessages.UnknownStreamAudioFormatException, connectionParams.ip))
        { }

        protected UnknownStreamAudioFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable()]
    public class MotionDetectionProcessingException : BaseApplicationException
    {
        /// <summary>
        /// This uses the template named MotionDetectionProcessingException1, and keeps the
        /// processing error as InnerException.
        /// </summary>
        public MotionDetectionProcessingException(ConString connectionParams, Exception inner)
            : base(String.Format(ErrorMessages.MotionDetectionProcessingException1, connectionParams.ip), inner)
        { }

        protected MotionDetectionProcessingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable()]
    public class SensorDataProcessingException : BaseApplicationException
    {
        /// <summary>
        /// The message names the camera, and the sensor processing error stays in InnerException.
        /// </summary>
        public SensorDataProcessingException(ConString connectionParams, Exception inner)
            : base(String.Format(ErrorMessages.SensorDataProcessingException, connectionParams.ip), inner)
        { }

        protected SensorDataProcessingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
