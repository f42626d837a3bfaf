/*
 * Reports a failure to connect to a device stream, with the device ip and port in the message.
 * Constructors are available with and without an inner cause.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;
using VideoSource;

namespace Peldatro.CameraStream {
	[Serializable]
	public class DeviceStreamConnectionException : BaseApplicationException {
		/// <summary>
		/// Precondition: connParams must not be null. Its ip and port are read without a check to
		/// build the message.
		/// </summary>
		public DeviceStreamConnectionException(ConString connParams)
			: base(String.Format(ErrorMessages.DeviceStreamConnectionException, connParams.ip, connParams.port)) {
				
		}

		public DeviceStreamConnectionException(ConString connParams, Exception inner)
			: base(String.Format(ErrorMessages.DeviceStreamConnectionException, connParams.ip, connParams.port), inner) {
				
		}

		protected DeviceStreamConnectionException(
		  SerializationInfo info,
		  StreamingContext context)
		  : base(info, context) { }
	}
}
