/*
 * Wraps failures in processing an individual frame, with the device address in the message. A null
 * connection object or a null ip becomes an empty string. Both public constructors set
 * high-frequency publishing, which fits an error that can repeat per frame.
 */
using System;
using VideoSource;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.CameraStream
{
    [Serializable]
    public class FrameProcessingException : DifferentPublishException
    {

        public FrameProcessingException(ConString connParams) : base(String.Format(Peldatro.CameraStream.ErrorMessages.FrameProcessingException, ((connParams != null) && (connParams.ip != null) ? connParams.ip : ""))) { this.publishVariant = PublishVariants.HighFrequency; }

        public FrameProcessingException(ConString connParams, Exception inner) : base(String.Format(Peldatro.CameraStream.ErrorMessages.FrameProcessingException, ((connParams != null) && (connParams.ip != null) ? connParams.ip : "")), inner) { this.publishVariant = PublishVariants.HighFrequency; }

        protected FrameProcessingException(
        SerializationInfo info,
        StreamingContext context)
        : base(info, context) { }
    }
}
