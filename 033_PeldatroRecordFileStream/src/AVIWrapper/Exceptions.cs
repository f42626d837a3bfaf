/*
 * Declares the exceptions of the AVI writer. Each one builds its message by formatting an
 * ErrorMessages template with its arguments, then hands that text, and any inner exception, to
 * DifferentPublishException. The protected SerializationInfo constructors let the serialization
 * runtime rebuild these [Serializable] types after they have been serialized.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;
using Peldatro.RecordFileStream;

namespace Peldatro.AVIWrapper
{
    [Serializable]
    public class Avifil32InternalException : DifferentPublishException
    {
        /// <summary>
        /// exceptionType fills the first slot of the template and message the second.
        /// </summary>
        public Avifil32InternalException(string exceptionType, string message) : base(string.Format(ErrorMessages.Avifil32InternalException, exceptionType, message)) { }
        protected Avifil32InternalException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class UnsuppotedWrittingVideoFormatException : DifferentPublishException
    {
        public UnsuppotedWrittingVideoFormatException(string videoFormat, string containerFormat) : base(string.Format(ErrorMessages.UnsuppotedWrittingVideoFormatException, videoFormat, containerFormat)) { }
        protected UnsuppotedWrittingVideoFormatException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class VideoFileCloseException : DifferentPublishException
    {
        /// <summary>
        /// inner is kept as InnerException, so the failure that stopped the close stays reachable.
        /// </summary>
        public VideoFileCloseException(string fileName, Exception inner) : base(string.Format(ErrorMessages.VideoFileCloseException, fileName), inner) { }
        protected VideoFileCloseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class VideoStreamNotFoundException : DifferentPublishException
    {
        public VideoStreamNotFoundException(string fileName) : base(string.Format(ErrorMessages.VideoStreamNotFoundException, fileName)) { }
        public VideoStreamNotFoundException(string fileName, Exception inner) : base(string.Format(ErrorMessages.VideoStreamNotFoundException, fileName), inner) { }
        protected VideoStreamNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
