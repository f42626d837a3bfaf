/*
 * Exception for getting camera information timing out; the message is formatted with the address
 * and the seconds waited, and the triggering exception is kept as inner.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.UPnP
{
	[Serializable]
    public class UPnPGetCameraInfoTimeoutException : DifferentPublishException
    {
        public UPnPGetCameraInfoTimeoutException(string address, int seconds, Exception inner)
            : base(string.Format(ErrorMessages.UPnPGetCameraInfoTimeoutException, address, seconds), inner)
		{
            // The serialization constructor does not set this.
            publishVariant = PublishVariants.Peldatro;
        }

		protected UPnPGetCameraInfoTimeoutException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
    }
}
