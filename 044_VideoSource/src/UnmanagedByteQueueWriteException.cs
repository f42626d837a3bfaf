/*
 * Write-side twin of UnmanagedByteQueueReadException: the only public constructor takes the cause,
 * and the template is formatted without arguments, so it must hold no placeholders.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VideoSource
{
    [Serializable]
	public class UnmanagedByteQueueWriteException : BaseApplicationException
	{
        public UnmanagedByteQueueWriteException(Exception inner)
            : base(string.Format(ErrorMessages.UnmanagedByteQueueWriteException), inner)
        {  }

        protected UnmanagedByteQueueWriteException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {  }
	}
}
