/*
 * Reports a failure to get request content from a device, with its ip in the message.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;
using VideoSource;

namespace Peldatro.CameraStream {
    [Serializable]
    public class GetRequestContentException : BaseApplicationException {
        /// <summary>
        /// Precondition: connParams must not be null, because its ip is read without a check.
        /// </summary>
        public GetRequestContentException(ConString connParams) : base(String.Format(ErrorMessages.GetRequestContentException, connParams.ip)) {

        }

        public GetRequestContentException(ConString connParams, Exception inner) : base(String.Format(ErrorMessages.GetRequestContentException, connParams.ip), inner) {

        }

        protected GetRequestContentException(
          SerializationInfo info,
          StreamingContext context)
          : base(info, context) { }
    }
}
