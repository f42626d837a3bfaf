/*
 * Wraps any failure while deserializing a frame index in the DraviniaFrameIndex constructor,
 * giving it the fixed resource message and keeping the original error as InnerException.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace Peldatro.RecordFileStream
{
    [Serializable]
    public class DraviniaFrameIndexParseException : BaseApplicationException
    {
        public DraviniaFrameIndexParseException(Exception inner)
            : base(ErrorMessages.DraviniaFrameIndexParseException, inner) { }

        protected DraviniaFrameIndexParseException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }        
    }
}
