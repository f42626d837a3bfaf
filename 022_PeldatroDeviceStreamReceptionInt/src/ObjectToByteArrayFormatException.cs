/*
 * Wraps a failure to turn an object into a byte array, keeping the original exception as its inner
 * exception.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.DeviceStreamReceptionInterface
{
    [Serializable]
    public class ObjectToByteArrayFormatException : DifferentPublishException
    {
        public ObjectToByteArrayFormatException(Exception inner) : base(ErrorMessages.ObjectToByteArrayFormatException, inner) { }
        protected ObjectToByteArrayFormatException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
