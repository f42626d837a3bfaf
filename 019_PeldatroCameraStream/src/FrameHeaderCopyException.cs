/*
 * Wraps failures in writing a frame header into a byte array. Both public constructors mark the
 * exception for high-frequency publishing, because the failure can repeat on each frame.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.CameraStream {
    [Serializable]
	public class FrameHeaderCopyException : DifferentPublishException {
        public FrameHeaderCopyException() : base(ErrorMessages.FrameHeaderCopyException) {
            this.publishVariant = PublishVariants.HighFrequency;
        }

        public FrameHeaderCopyException(Exception inner) : base(ErrorMessages.FrameHeaderCopyException, inner) {
            this.publishVariant = PublishVariants.HighFrequency;
        }

		protected FrameHeaderCopyException(
		  SerializationInfo info,
		  StreamingContext context)
		  : base(info, context) { }
	}
}
