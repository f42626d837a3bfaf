/*
 * Reports that a frame queue reached its limit, with a message built from the queue type, end
 * address and length through the ErrorMessages format string. Both public constructors mark the
 * exception WithoutPublish.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.DirectShow
{
    [Serializable]
    public class FrameQueueLimitException : DifferentPublishException
    {
        public FrameQueueLimitException(string queueType, string endAddress, int queueLength)
            : base(String.Format(ErrorMessages.FrameQueueLimitException, queueType, endAddress, queueLength))
        {
            // This is assigned after the base constructor runs, so the variant is set before the
            // exception can be thrown.
            publishVariant = PublishVariants.WithoutPublish;
        }

        public FrameQueueLimitException(string queueType, string endAddress, int queueLength, Exception inner)
            : base(String.Format(ErrorMessages.FrameQueueLimitException, queueType, endAddress, queueLength), inner)
        {
            publishVariant = PublishVariants.WithoutPublish;
        }

        /// <summary>
        /// Deserialization constructor; it assigns no publish variant itself.
        /// </summary>
        protected FrameQueueLimitException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            
        }
    }
}
