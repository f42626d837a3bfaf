/*
 * Raised when the alarm listener cannot be rebuilt; the message carries the port and the camera's
 * address, and the underlying failure is kept as the inner exception.
 */
using System;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// The alarm listener could not be made again for the new alarm port.
    /// </summary>
    [Serializable()]
    public class MotionDetectorRecreateException : DifferentPublishException
    {
        public MotionDetectorRecreateException(ushort port, VideoSource.ConString connParams, Exception inner)
            : base(String.Format(Exceptions.ErrorMessages.MotionDetectorRecreateException, port, connParams.ip), inner)
        {
            // Marks this error to be written to the log whenever it is published.
            base.publishVariant = PublishVariants.alwaysWriteToLog;
        }

        protected MotionDetectorRecreateException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
