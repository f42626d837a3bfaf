/*
 * Wraps any serialization failure in DraviniaFrameIndex.ToByteArray, carrying the fixed resource
 * message and the original exception as InnerException; only the inner-exception constructor is
 * public.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.RecordFileStream
{
    [Serializable]
    public class DraviniaFrameIndexToByteArrayException : BaseApplicationException
    {
        public DraviniaFrameIndexToByteArrayException(Exception inner) :
            base(ErrorMessages.DraviniaFrameIndexToByteArrayException, inner) { }

        protected DraviniaFrameIndexToByteArrayException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }        
    }
}
