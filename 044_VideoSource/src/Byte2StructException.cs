/*
 * Signals a failed Byte2Struct conversion with the fixed ErrorMessages.Byte2StructException text,
 * optionally wrapping the exception that caused it. The protected constructor lets this
 * serializable exception be rebuilt when it is deserialized.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VideoSource
{
    [Serializable]
    public class Byte2StructException : BaseApplicationException
    {
        public Byte2StructException()
            : base(ErrorMessages.Byte2StructException)
        {  }

        public Byte2StructException(Exception inner)
            : base(ErrorMessages.Byte2StructException, inner)
        {  }

        protected Byte2StructException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {  }
    }
}
