/*
 * The only public constructor takes the causing exception. The message template is formatted with
 * no arguments, so it must hold no placeholders.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VideoSource
{
    [Serializable]
	public class UnmanagedByteQueueReadException : BaseApplicationException
	{
        public UnmanagedByteQueueReadException(Exception inner)
            : base(string.Format(ErrorMessages.UnmanagedByteQueueReadException), inner)
        { }

        protected UnmanagedByteQueueReadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
	}
}
