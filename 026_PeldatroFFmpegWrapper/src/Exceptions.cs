/*
 * Declares exception types for the FFmpeg wrapper, each taking its message from the ErrorMessages
 * resources. The creation exceptions derive from BaseApplicationException. The dispose and
 * decoding exceptions derive from DifferentPublishException and set publishVariant to
 * PublishOnlyIfNotMatchPrevious in every public constructor. Each type is [Serializable] and has
 * the protected (SerializationInfo, StreamingContext) constructor, which deserialization requires
 * to rebuild the exception.
 */
namespace Peldatro.FFmpegWrapper
{
    using System;
    using System.Runtime.Serialization;
    using Microsoft.ApplicationBlocks.ExceptionManagement;
    using VideoSource;
    using Peldatro.DifferentPublishExceptions;
    using DirectShowLib;
    using Peldatro.FFmpegWrapper;

    /// <summary>
    /// Wraps a failure to add streams to an output format; the inner exception, when given, keeps
    /// the original cause.
    /// </summary>
    [Serializable]
    public class AddStreamsToOutputFormatException : BaseApplicationException
    {
        public AddStreamsToOutputFormatException()
            : base(ErrorMessages.AddStreamsToOutputFormatException)
        {
        }

        public AddStreamsToOutputFormatException(Exception inner)
            : base(ErrorMessages.AddStreamsToOutputFormatException, inner)
        {
        }

        protected AddStreamsToOutputFormatException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }

    [Serializable]
    public class AudioDecoderCreationException : BaseApplicationException
    {
        public AudioDecoderCreationException()
            : base(ErrorMessages.AudioDecoderCreationException)
        {
        }

        public AudioDecoderCreationException(Exception inner)
            : base(ErrorMessages.AudioDecoderCreationException, inner)
        {
        }

        protected AudioDecoderCreationException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }

    /// <summary>
    /// The resource argument is formatted into the message text, so it identifies which decoder
    /// resource failed to release.
    /// </summary>
    [Serializable]
    public class AudioDecoderDisposeException : DifferentPublishException
    {
        public AudioDecoderDisposeException(string resource)
            : base(string.Format(ErrorMessages.AudioDecoderDisposeException, resource))
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }

        public AudioDecoderDisposeException(string resource, Exception inner)
            : base(string.Format(ErrorMessages.AudioDecoderDisposeException, resource), inner)
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }

        protected AudioDecoderDisposeException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }

    /// <summary>
    /// The message is formatted with the codec id and beforeSize, so occurrences with different
    /// values produce different texts.
    /// </summary>
    [Serializable]
    public class AudioDecodingException : DifferentPublishException
    {
        public AudioDecodingException(FFmpeg52.CodecID codecId, int beforeSize)
            : base(string.Format(ErrorMessages.AudioDecodingException, codecId, beforeSize))
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }

        public AudioDecodingException(FFmpeg52.CodecID codecId, int beforeSize, Exception inner)
            : base(string.Format(ErrorMessages.AudioDecodingException, codecId, beforeSize), inner)
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }

        protected AudioDecodingException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }

    [Serializable]
    public class AudioEncoderCreationException : BaseApplicationException
    {
        public AudioEncoderCreationException()
            : base(ErrorMessages.AudioEncoderCreationException)
        {
        }

        public AudioEncoderCreationException(Exception inner)
            : base(ErrorMessages.AudioEncoderCreationException, inner)
        {
        }

        protected AudioEncoderCreationException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
