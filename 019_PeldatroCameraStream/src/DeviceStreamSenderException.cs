/*
 * Reports a failure in the stream sender. The caller's message text is inserted into a fixed
 * message template, and the original cause can be attached.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;
using VideoSource;

namespace Peldatro.CameraStream {
	[Serializable]
	public class DeviceStreamSenderException : BaseApplicationException {
		public DeviceStreamSenderException(string message)
			: base(String.Format(ErrorMessages.DeviceStreamSenderException, message)) {
				
		}

		public DeviceStreamSenderException(string message, Exception inner)
			: base(String.Format(ErrorMessages.DeviceStreamSenderException, message), inner) {
				
		}

		protected DeviceStreamSenderException(
		  SerializationInfo info,
		  StreamingContext context)
		  : base(info, context) { }
	}
}
