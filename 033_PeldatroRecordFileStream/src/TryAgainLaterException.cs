/*
 * An exception whose message fills a format template with the request, frame source type and
 * error, and whose publish variant is set to Medium.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;
namespace Peldatro.RecordFileStream
{
	[Serializable]
	public class TryAgainLaterException : DifferentPublishException
	{
		public TryAgainLaterException(string request, string frameSourceType, string error) : base(string.Format(ErrorMessages.TryAgainLaterException, request, frameSourceType, error))
		{
			// Runs after the base constructor, so it replaces any variant the base assigned.
			this.publishVariant = PublishVariants.Medium;
		}

		protected TryAgainLaterException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
