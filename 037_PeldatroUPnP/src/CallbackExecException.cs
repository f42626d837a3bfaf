/*
 * Exception for a failure inside a handler run from a UPnP finder callback, with a fixed
 * ErrorMessages text and optionally the handler's exception as inner.
 */
using System;
using Peldatro.DifferentPublishExceptions;
using System.Runtime.Serialization;

namespace Peldatro.UPnP
{
	[Serializable]
	public class CallbackExecException : DifferentPublishException
	{
		public CallbackExecException() 
            : base(ErrorMessages.CallbackExecException)
		{
		}

        /// <summary>
        /// This constructor and the serialization one set publishVariant to Peldatro; the
        /// parameterless constructor leaves it unchanged.
        /// </summary>
        public CallbackExecException(Exception inner)
            : base(ErrorMessages.CallbackExecException, inner)
        {
            publishVariant = PublishVariants.Peldatro;
        }

		protected CallbackExecException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
            publishVariant = PublishVariants.Peldatro;
		}
	}
}
