/*
 * Exception for a failure while stopping a UPnP search, with a fixed ErrorMessages text and
 * optionally the cause as inner. Both public constructors set publishVariant to Peldatro; the
 * serialization constructor does not.
 */
using System;
using Peldatro.DifferentPublishExceptions;
using System.Runtime.Serialization;

namespace Peldatro.UPnP
{
	[Serializable]
    public class UPnPStopSearchException : DifferentPublishException
    {
		public UPnPStopSearchException() 
            : base(ErrorMessages.UPnPStopSearchException)
		{
            publishVariant = PublishVariants.Peldatro;
        }

        public UPnPStopSearchException(Exception inner)
            : base(ErrorMessages.UPnPStopSearchException, inner)
		{
            publishVariant = PublishVariants.Peldatro;
		}

		protected UPnPStopSearchException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
    }
}
