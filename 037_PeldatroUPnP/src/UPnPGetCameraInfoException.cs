/*
 * Exception for failing to get camera information from the device at a given IP address, which is
 * formatted into the ErrorMessages text, with an optional inner cause. None of its constructors
 * set publishVariant.
 */
using System;
using Peldatro.DifferentPublishExceptions;
using System.Runtime.Serialization;

namespace Peldatro.UPnP
{
	[Serializable]
    public class UPnPGetCameraInfoException : DifferentPublishException
    {
        public UPnPGetCameraInfoException(string ipAddress)
			: base(string.Format(ErrorMessages.UPnPGetCameraInfoException, ipAddress))
        {
        }

        public UPnPGetCameraInfoException(string ipAddress, Exception inner)
            : base(string.Format(ErrorMessages.UPnPGetCameraInfoException, ipAddress), inner)
        {
        }

		protected UPnPGetCameraInfoException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
    }
}
