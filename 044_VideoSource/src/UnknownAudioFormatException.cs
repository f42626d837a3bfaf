/*
 * Inserts the given format string into ErrorMessages.UnknownAudioFormatException and can keep an
 * inner exception as the cause. The protected constructor lets the exception be rebuilt when it is
 * deserialized.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VideoSource
{
    [Serializable]
    public class UnknownAudioFormatException : BaseApplicationException
    {
        public UnknownAudioFormatException(string format)
            : base(string.Format(ErrorMessages.UnknownAudioFormatException, format))
        {  }

        public UnknownAudioFormatException(string format, Exception inner)
            : base(string.Format(ErrorMessages.UnknownAudioFormatException, format), inner)
        {  }

        protected UnknownAudioFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
