/*
 * Wraps an exception thrown by the callback run at the end of a device search and gives it a fixed
 * message and publish variant.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.CamSearch
{
    /// <summary>
    /// The callback run at the end of a search failed.
    /// </summary>
    [Serializable]
    public class CompletedDeviceSearchCallbackException : DifferentPublishException
    {
        public CompletedDeviceSearchCallbackException(Exception inner) :
            base(ErrorMessages.CompletedDeviceSearchCallbackException, inner)
        {
            // Every instance built from an inner exception is published as WriteLogAndDescription;
            // the deserialization constructor does not set this field.
            this.publishVariant = PublishVariants.WriteLogAndDescription;
        }

        protected CompletedDeviceSearchCallbackException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }
}
