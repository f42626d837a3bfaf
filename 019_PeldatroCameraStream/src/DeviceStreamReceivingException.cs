/*
 * Reports a failure while receiving a device stream, with the device ip in the message. The inner
 * exception can optionally carry the cause.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;
using VideoSource;

namespace Peldatro.CameraStream {
	[Serializable]
	public class DeviceStreamReceivingException : BaseApplicationException {
		/// <summary>
		/// Precondition: connParams must not be null, because its ip is read without a check.
		/// </summary>
		public DeviceStreamReceivingException(ConString connParams)
			: base(String.Format(ErrorMessages.DeviceStreamReceivingException, connParams.ip)) {
				
		}

		public DeviceStreamReceivingException(ConString connParams, Exception inner)
			: base(String.Format(ErrorMessages.DeviceStreamReceivingException, connParams.ip), inner) {
				
		}

		protected DeviceStreamReceivingException(
		  SerializationInfo info,
		  StreamingContext context)
		  : base(info, context) { }
	}
}
