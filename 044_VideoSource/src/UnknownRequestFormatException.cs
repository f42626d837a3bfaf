/*
 * Exception with the fixed ErrorMessages.UnknownRequestFormatException text and an optional inner
 * exception. It takes no details about the request and derives from DifferentPublishException, not
 * BaseApplicationException.
 */
using System;
using System.Runtime.Serialization;

namespace VideoSource
{
    [Serializable]
    public class UnknownRequestFormatException : Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        public UnknownRequestFormatException()
            : base(ErrorMessages.UnknownRequestFormatException)
        { }

        public UnknownRequestFormatException(Exception inner)
            : base(ErrorMessages.UnknownRequestFormatException, inner)
        {  }

        protected UnknownRequestFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {  }
    }
}
