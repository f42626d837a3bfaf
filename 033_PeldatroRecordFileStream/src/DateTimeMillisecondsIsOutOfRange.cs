/*
 * Exception reporting a millisecond value outside 0..999, with the value formatted into the
 * resource message. It derives directly from BaseApplicationException and sets no publish variant.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.RecordFileStream
{
    [Serializable]
    public class DateTimeMillisecondsIsOutOfRange: BaseApplicationException
    {
        public DateTimeMillisecondsIsOutOfRange(int milliseconds) :
            base(string.Format(ErrorMessages.DateTimeMillisecondsIsOutOfRange, milliseconds)) 
        {
        }

        public DateTimeMillisecondsIsOutOfRange(int milliseconds, Exception inner) :
            base(string.Format(ErrorMessages.DateTimeMillisecondsIsOutOfRange, milliseconds), inner) 
        {
        }

        protected DateTimeMillisecondsIsOutOfRange(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }
}
