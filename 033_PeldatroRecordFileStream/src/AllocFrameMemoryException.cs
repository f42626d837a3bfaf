/*
 * Exception raised when memory for a frame cannot be allocated. Its message is the
 * AllocFrameMemoryException resource, with the frame type filling {0} and the requested size
 * filling {1}. Both public constructors set the inherited publishVariant to DoNotPost.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.RecordFileStream
{
    [Serializable]
    public class AllocFrameMemoryException : DifferentPublishException
    {
        public AllocFrameMemoryException(string frameType, int memorySize) :
            base(string.Format(ErrorMessages.AllocFrameMemoryException, frameType, memorySize)) 
        {
            publishVariant = PublishVariants.DoNotPost;
        }

        public AllocFrameMemoryException(string frameType, int memorySize, Exception inner) :
            base(string.Format(ErrorMessages.AllocFrameMemoryException, frameType, memorySize), inner)
        {
            publishVariant = PublishVariants.DoNotPost;
        }

        protected AllocFrameMemoryException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }
}
