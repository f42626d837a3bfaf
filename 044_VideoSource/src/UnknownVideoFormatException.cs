/*
 * Video counterpart of UnknownAudioFormatException: the format string fills
 * ErrorMessages.UnknownVideoFormatException, an optional inner exception keeps the cause, and the
 * protected constructor supports deserialization.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VideoSource
{
    [Serializable]
    public class UnknownVideoFormatException : BaseApplicationException
    {
        public UnknownVideoFormatException(string format)
            : base(string.Format(ErrorMessages.UnknownVideoFormatException, format))
        { }

        public UnknownVideoFormatException(string format, Exception inner)
            : base(string.Format(ErrorMessages.UnknownVideoFormatException, format), inner)
        {  }

        protected UnknownVideoFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {  }
    }
}
