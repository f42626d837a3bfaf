/*
 * Wraps failures in processing a motion detector packet, with the device address in the message. A
 * null connection object or a null ip becomes an empty string. Both public constructors select
 * high-frequency publishing, which fits an error that can repeat for each packet.
 */
using System;
using VideoSource;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.CameraStream {
    [Serializable]
    public class MDPacketProcessingException : DifferentPublishException {
        
        public MDPacketProcessingException(ConString connParams) : base(String.Format(ErrorMessages.MDPacketProcessingException, ((connParams != null) && (connParams.ip != null) ? connParams.ip : ""))) { this.publishVariant = PublishVariants.HighFrequency; }

        public MDPacketProcessingException(ConString connParams, Exception inner) : base(String.Format(Peldatro.CameraStream.ErrorMessages.MDPacketProcessingException, ((connParams != null) && (connParams.ip != null) ? connParams.ip : "")), inner) { this.publishVariant = PublishVariants.HighFrequency; }

        protected MDPacketProcessingException(
        SerializationInfo info,
        StreamingContext context)
        : base(info, context) { }
    }
}
