/*
 * Reports a failure to create a motion detector stream, with the device ip in the message. The
 * original cause can optionally be attached.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;
using VideoSource;

namespace Peldatro.CameraStream {
	[Serializable]
	public class MotionDetectorStreamCreatingException : BaseApplicationException {
		/// <summary>
		/// Precondition: connParams must not be null, because its ip is read without a check.
		/// </summary>
		public MotionDetectorStreamCreatingException(ConString connParams)
			: base(String.Format(ErrorMessages.MotionDetectorStreamCreatingException, connParams.ip)) {
				
		}

		public MotionDetectorStreamCreatingException(ConString connParams, Exception inner)
			: base(String.Format(ErrorMessages.MotionDetectorStreamCreatingException, connParams.ip), inner) {
				
		}

		protected MotionDetectorStreamCreatingException(
		  SerializationInfo info,
		  StreamingContext context)
		  : base(info, context) { }
	}
}
