/*
 * Reports that a named service at a given address and port refused a request, with all three
 * values placed in the message. The address is formatted through its string form. A null address
 * or name formats as empty text instead of throwing.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;
using System.Net;

namespace Peldatro.CameraStream
{
    [Serializable]
    public class RequestedServiceRefuseException : BaseApplicationException
    {
        public RequestedServiceRefuseException(string serviceName, IPAddress serviceIpAddress, int servicePort)
            : base(String.Format(ErrorMessages.RequestedServiceRefuseException, serviceName, serviceIpAddress, servicePort))
        {

        }

        public RequestedServiceRefuseException(string serviceName, IPAddress serviceIpAddress, int servicePort, Exception inner)
            : base(String.Format(ErrorMessages.RequestedServiceRefuseException, serviceName, serviceIpAddress, servicePort), inner)
        {

        }

        protected RequestedServiceRefuseException(
          SerializationInfo info,
          StreamingContext context)
          : base(info, context) { }
    }
}
