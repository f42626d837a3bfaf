/*
 * Reports a failure while receiving a motion detector stream, with the device ip in the message.
 * It derives from the different-publish base but never sets publishVariant, so it keeps whatever
 * default that base class gives.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;
using VideoSource;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.CameraStream {
	[Serializable]
	public class MotionDetectorStreamReceivingException : DifferentPublishException {
		/// <summary>
		/// Precondition: conString must not be null, because its ip is read without a check.
		/// </summary>
		public MotionDetectorStreamReceivingException(ConString conString)
			: base(String.Format(ErrorMessages.MotionDetectorStreamReceivingException, conString.ip)) {
				
		}

		public MotionDetectorStreamReceivingException(ConString conString, Exception inner)
			: base(String.Format(ErrorMessages.MotionDetectorStreamReceivingException, conString.ip), inner) {
				
		}

		protected MotionDetectorStreamReceivingException(
		  SerializationInfo info,
		  StreamingContext context)
		  : base(info, context) { }
	}
}
