/*
 * Counterpart of Byte2StructException for the Struct2Byte direction: a fixed
 * ErrorMessages.Struct2ByteException message with no arguments, optionally wrapping the cause,
 * plus the protected deserialization constructor.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VideoSource
{
    [Serializable]
    public class Struct2ByteException : BaseApplicationException
    {
        public Struct2ByteException()
            : base(ErrorMessages.Struct2ByteException)
        { }

        public Struct2ByteException(Exception inner)
            : base(ErrorMessages.Struct2ByteException, inner)
        { }

        protected Struct2ByteException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {  }
    }
}
