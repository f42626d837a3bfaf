/*
 * Reports, with the fixed GetAvailableCamerasListException message, the exception that stopped the
 * camera search; the protected constructor rebuilds it from serialized data.
 */
using System;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// The search for BD-series cameras could not be started.
    /// </summary>
    [Serializable()]
    public class GetAvailableCamerasListException : DifferentPublishException
    {
        public GetAvailableCamerasListException(Exception inner)
            : base(Exceptions.ErrorMessages.GetAvailableCamerasListException, inner)
        {
            // The error is both written to the log and shown in a message box.
            base.publishVariant = PublishVariants.writeToLogAndShowMessageBox;
        }

        protected GetAvailableCamerasListException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
