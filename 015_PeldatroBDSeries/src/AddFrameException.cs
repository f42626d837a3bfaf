using System;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// A video frame could not be added to the AVI file being recorded.
    /// </summary>
    [Serializable()]
    public class AddFrameException : DifferentPublishException
    {
        public AddFrameException(int error, string frameType, int length, Exception inner)
            : base(String.Format(Exceptions.ErrorMessages.AddFrameException, frameType, length, error), inner)
        {
            base.publishVariant = PublishVariants.alwaysWriteToLog;
        }

        protected AddFrameException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
