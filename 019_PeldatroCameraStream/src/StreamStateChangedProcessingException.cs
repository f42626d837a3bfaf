/*
 * Wraps failures in handling a stream state change, with the device address in the message. A
 * missing connection object or ip is shown as "---". Only the inner-exception constructor exists,
 * so a cause is always required.
 */
using System;
using VideoSource;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.CameraStream {
    [Serializable]
    public class StreamStateChangedProcessingException : DifferentPublishException {
        public StreamStateChangedProcessingException(ConString connParams, Exception inner) : base(String.Format(Peldatro.CameraStream.ErrorMessages.StreamStateChangedProcessingException, ((connParams != null) && (connParams.ip != null) ? connParams.ip : "---")), inner) { this.publishVariant = PublishVariants.HighFrequency; }

        protected StreamStateChangedProcessingException(
        SerializationInfo info,
        StreamingContext context)
        : base(info, context) { }
    }
}
