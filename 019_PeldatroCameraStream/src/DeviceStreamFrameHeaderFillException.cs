/*
 * Wraps failures in reading a frame header from a byte buffer. Both public constructors mark the
 * exception for high-frequency publishing, which fits a path that can fail on every frame.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.CameraStream {
    [Serializable]
	public class DeviceStreamFrameHeaderFillException : DifferentPublishException {
        public DeviceStreamFrameHeaderFillException() : base(ErrorMessages.DeviceStreamFrameHeaderFillException) {
            this.publishVariant = PublishVariants.HighFrequency;
        }

        public DeviceStreamFrameHeaderFillException(Exception inner) : base(ErrorMessages.DeviceStreamFrameHeaderFillException, inner) {
            this.publishVariant = PublishVariants.HighFrequency;
        }

		protected DeviceStreamFrameHeaderFillException(
		  SerializationInfo info,
		  StreamingContext context)
		  : base(info, context) { }
	}
}
