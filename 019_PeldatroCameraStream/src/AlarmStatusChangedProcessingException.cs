/*
 * Wraps failures in handling an alarm status change, with the device address placed in the
 * message. Both public constructors mark the exception for high-frequency publishing.
 */
using System;
using System.Runtime.Serialization;
using VideoSource;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.CameraStream {
    [Serializable]
    public class AlarmStatusChangedProcessingException : DifferentPublishException {
        /// <summary>
        /// If the connection object or its ip is null, an empty string is used instead, so building
        /// this exception never fails on missing connection data.
        /// </summary>
        public AlarmStatusChangedProcessingException(ConString connParams) : base(String.Format(ErrorMessages.AlarmStatusChangedProcessingException, (connParams != null && connParams.ip != null ? connParams.ip : ""))) {
            this.publishVariant = PublishVariants.HighFrequency;
        }

        public AlarmStatusChangedProcessingException(ConString connParams, Exception inner) : base(String.Format(ErrorMessages.AlarmStatusChangedProcessingException, (connParams != null && connParams.ip != null ? connParams.ip : "")), inner) {
            this.publishVariant = PublishVariants.HighFrequency;
        }

        protected AlarmStatusChangedProcessingException(
          SerializationInfo info,
          StreamingContext context)
          : base(info, context) { }
    }
}
