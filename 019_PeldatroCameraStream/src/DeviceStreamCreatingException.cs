/*
 * Reports a failure to create a device stream, with the device ip in the message. The inner
 * exception can optionally carry the original cause.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;
using VideoSource;

namespace Peldatro.CameraStream {
	[Serializable]
	public class DeviceStreamCreatingException : BaseApplicationException {
		/// <summary>
		/// Precondition: connParams must not be null, because its ip is read without a check.
		/// </summary>
		public DeviceStreamCreatingException(ConString connParams)
			: base(String.Format(ErrorMessages.DeviceStreamCreatingException, connParams.ip)) {
				
		}

		public DeviceStreamCreatingException(ConString connParams, Exception inner)
			: base(String.Format(ErrorMessages.DeviceStreamCreatingException, connParams.ip), inner) {
				
		}

		protected DeviceStreamCreatingException(
		  SerializationInfo info,
		  StreamingContext context)
		  : base(info, context) { }
	}
}
