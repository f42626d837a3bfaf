/*
 * Exception for a failed ICMP echo request; its ErrorMessages text is formatted with the target
 * address, the seconds allowed and the IPStatus the send returned.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.UPnP
{
	[Serializable]
    public class ICMPRequestException : DifferentPublishException
    {
		public ICMPRequestException(string address, int seconds, IPStatus sendStatus)
			: base(string.Format(ErrorMessages.ICMPRequestException, address, seconds, sendStatus))
		{
            // Only this constructor sets publishVariant.
            publishVariant = PublishVariants.Peldatro;
        }

		protected ICMPRequestException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
    }
}
