/*
 * Wraps a failure to deserialize in an exception with a fixed message, keeping the original as its
 * inner exception.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.DeviceStreamReceptionInterface
{
    [Serializable]
    public class DeserializationException : DifferentPublishException
    {
        public DeserializationException(Exception inner) : base(ErrorMessages.DeserializationException, inner) { }
        protected DeserializationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
