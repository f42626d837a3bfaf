using System;

namespace Peldatro.FFmpegWrapper
{
    #region << UnrecognizedPixelFormatException >>
    /// <summary>
    /// Represents an exception occuring when unrecognized pixel format retrived from FFMPEG.
    /// </summary>
    [Serializable()]
    public class UnrecognizedPixelFormatException : global::Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnrecognizedPixelFormatException"/> class.
        /// </summary>
        /// <param name="pixelFormat">The unidentified pixel format retrieved from FFMPEG.</param>
        public UnrecognizedPixelFormatException(string pixelFormat)
            : base(string.Format(ErrorMessages.UnrecognizedPixelFormatException, pixelFormat))
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="UnrecognizedPixelFormatException"/> class
        /// with a special message and a reference to the inner exception that is the
        /// cause of this exception.
        /// </summary>
        /// <param name="pixelFormat">The unidentified pixel format retrieved from FFMPEG.</param>
        /// <param name="inner">The exception that is the cause of the current exception,
        /// or a null reference if no inner exception is specified.</param>
        public UnrecognizedPixelFormatException(string pixelFormat, Exception inner)
            : base(string.Format(ErrorMessages.UnrecognizedPixelFormatException, pixelFormat), inner)
        {
        }

        #region << Serialization >>
        /// <summary>
        /// Initializes a new instance of the <see cref="UnrecognizedPixelFormatException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/>
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/>
        /// that contains contextual information about the source or destination.</param>
        protected UnrecognizedPixelFormatException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
    #endregion

    #region << VideoDecoderCreationException >>
    /// <summary>
    /// Represents an exception occuring when decoder creation fails.
    /// </summary>
    [Serializable()]
    public class VideoDecoderCreationException : global::Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoDecoderCreationException"/> class.
        /// </summary>
        /// <param name="codec">The video codec, which encoder creation failed for.</param>
        /// <param name="resolution">The video resolution information.</param>
        public VideoDecoderCreationException(global::FFmpeg52.CodecID codec, VideoSource.VideoResolution resolution)
            : base(string.Format(ErrorMessages.VideoDecoderCreationException, codec, resolution.Representation))
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoDecoderCreationException"/> class
        /// with a special message and a reference to the inner exception that is the
        /// cause of this exception.
        /// </summary>
        /// <param name="codec">The video codec, which encoder creation failed for.</param>
        /// <param name="resolution">The video resolution information.</param>
        /// <param name="inner">The exception that is the cause of the current exception,
        /// or a null reference if no inner exception is specified.</param>
        public VideoDecoderCreationException(global::FFmpeg52.CodecID codec, VideoSource.VideoResolution resolution, Exception inner)
            : base(string.Format(ErrorMessages.VideoDecoderCreationException, codec, resolution.Representation), inner)
        {
        }

        #region << Serialization >>
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoDecoderCreationException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/>
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/>
        /// that contains contextual information about the source or destination.</param>
        protected VideoDecoderCreationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
    #endregion

    #region << VideoDecoderDisposeException >>
    /// <summary>
    /// Represents an exception occuring when decoder disposing fails.
    /// </summary>
    [Serializable()]
    public class VideoDecoderDisposeException : global::Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoDecoderDisposeException"/> class.
        /// </summary>
        /// <param name="resource">The FFMPEG resource name, which failed to dispose.</param>
        public VideoDecoderDisposeException(string resource)
            : base(string.Format(ErrorMessages.VideoDecoderDisposeException, resource))
        {
            // Dispose failures are published as information, not as errors, because they come from
            // releasing an FFMPEG resource rather than from the video path. The base message has
            // already been formatted by this point.
            publishVariant = DifferentPublishExceptions.PublishVariants.Information;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoDecoderDisposeException"/> class
        /// with a special message and a reference to the inner exception that is the
        /// cause of this exception.
        /// </summary>
        /// <param name="resource">The FFMPEG resource name, which failed to dispose.</param>
        /// <param name="inner">The exception that is the cause of the current exception,
        /// or a null reference if no inner exception is specified.</param>
        public VideoDecoderDisposeException(string resource, Exception inner)
            : base(string.Format(ErrorMessages.VideoDecoderDisposeException, resource), inner)
        {
            // Set the same publish variant as the constructor without an inner exception, so that
            // both constructors publish this exception in the same way.
            publishVariant = DifferentPublishExceptions.PublishVariants.Information;
        }

        #region << Serialization >>
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoDecoderDisposeException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/>
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/>
        /// that contains contextual information about the source or destination.</param>
        protected VideoDecoderDisposeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
    #endregion

    #region << VideoDecoderResetException >>
    /// <summary>
    /// Represents an exception occuring when decoder reset fails.
    /// </summary>
    [Serializable()]
    public class VideoDecoderResetException : global::Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoDecoderResetException"/> class.
        /// </summary>
        public VideoDecoderResetException()
            : base(ErrorMessages.VideoDecoderResetException)
        {
            // A failed decoder reset is published as information. The message is fixed and has no
            // placeholders, so it carries no codec or resolution details.
            publishVariant = DifferentPublishExceptions.PublishVariants.Information;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoDecoderResetException"/> class
        /// with a special message and a reference to the inner exception that is the
        /// cause of this exception.
        /// </summary>
        /// <param name="inner">The exception that is the cause of the current exception,
        /// or a null reference if no inner exception is specified.</param>
        public VideoDecoderResetException(Exception inner)
            : base(ErrorMessages.VideoDecoderResetException, inner)
        {
            // Keep the publish variant here in step with the parameterless constructor, so that
            // wrapping an inner exception does not change how the exception is published.
            publishVariant = DifferentPublishExceptions.PublishVariants.Information;
        }

        #region << Serialization >>
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoDecoderResetException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/>
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/>
        /// that contains contextual information about the source or destination.</param>
        protected VideoDecoderResetException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
    #endregion

    #region << VideoEncoderCreationException >>
    /// <summary>
    /// Represents an exception occuring when encoder creation fails.
    /// </summary>
    [Serializable()]
    public class VideoEncoderCreationException : global::Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoEncoderCreationException"/> class.
        /// </summary>
        /// <param name="codec">The video codec, which encoder creation failed for.</param>
        /// <param name="resolution">The video resolution information.</param>
        /// <param name="frameRate">The frame rate of video.</param>
        public VideoEncoderCreationException(global::FFmpeg52.CodecID codec, VideoSource.VideoResolution resolution, int frameRate)
            : base(string.Format(ErrorMessages.VideoEncoderCreationException, codec, resolution.Representation, frameRate))
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoEncoderCreationException"/> class
        /// with a special message and a reference to the inner exception that is the
        /// cause of this exception.
        /// </summary>
        /// <param name="codec">The video codec, which encoder creation failed for.</param>
        /// <param name="resolution">The video resolution information.</param>
        /// <param name="frameRate">The frame rate of video.</param>
        /// <param name="inner">The exception that is the cause of the current exception,
        /// or a null reference if no inner exception is specified.</param>
        public VideoEncoderCreationException(global::FFmpeg52.CodecID codec, VideoSource.VideoResolution resolution, int frameRate, Exception inner)
            : base(string.Format(ErrorMessages.VideoEncoderCreationException, codec, resolution.Representation, frameRate), inner)
        {
        }

        #region << Serialization >>
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoEncoderCreationException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/>
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/>
        /// that contains contextual information about the source or destination.</param>
        protected VideoEncoderCreationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
    #endregion

    #region << VideoEncoderDisposeException >>
    /// <summary>
    /// Represents an exception occuring when encoder disposing fails.
    /// </summary>
    [Serializable()]
    public class VideoEncoderDisposeException : global::Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoEncoderDisposeException"/> class.
        /// </summary>
        /// <param name="resource">The FFMPEG resource name, which failed to dispose.</param>
        public VideoEncoderDisposeException(string resource)
            : base(string.Format(ErrorMessages.VideoEncoderDisposeException, resource))
        {
            // Encoder dispose failures are published as information, the same as decoder dispose
            // failures. The message holds only the resource name that was passed in.
            publishVariant = DifferentPublishExceptions.PublishVariants.Information;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoEncoderDisposeException"/> class
        /// with a special message and a reference to the inner exception that is the
        /// cause of this exception.
        /// </summary>
        /// <param name="resource">The FFMPEG resource name, which failed to dispose.</param>
        /// <param name="inner">The exception that is the cause of the current exception,
        /// or a null reference if no inner exception is specified.</param>
        public VideoEncoderDisposeException(string resource, Exception inner)
            : base(string.Format(ErrorMessages.VideoEncoderDisposeException, resource), inner)
        {
            // The publish variant matches the constructor without an inner exception, so callers
            // get the same publishing whether or not they wrap a cause.
            publishVariant = DifferentPublishExceptions.PublishVariants.Information;
        }

        #region << Serialization >>
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoEncoderDisposeException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/>
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/>
        /// that contains contextual information about the source or destination.</param>
        protected VideoEncoderDisposeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
    #endregion

    #region << VideoEncoderResetException >>
    /// <summary>
    /// Represents an exception occuring when encoder reset fails.
    /// </summary>
    [Serializable()]
    public class VideoEncoderResetException : global::Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoEncoderResetException"/> class.
        /// </summary>
        /// <param name="codec">The video codec, which encoder creation failed for.</param>
        /// <param name="resolution">The video resolution information.</param>
        /// <param name="frameRate">The frame rate of video.</param>
        /// <param name="gopGroupSize">The distance between two consequetive I-frames within a stream.</param>
        public VideoEncoderResetException(global::FFmpeg52.CodecID codec, VideoSource.VideoResolution resolution, int frameRate, int gopGroupSize)
            : base(string.Format(ErrorMessages.VideoEncoderResetException, codec, resolution.Representation, frameRate, gopGroupSize))
        {
            // A failed encoder reset is published as information. The message fills four
            // placeholders in this order: codec, resolution representation, frame rate and GOP
            // size.
            publishVariant = DifferentPublishExceptions.PublishVariants.Information;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoEncoderResetException"/> class
        /// with a special message and a reference to the inner exception that is the
        /// cause of this exception.
        /// </summary>
        /// <param name="codec">The video codec, which encoder creation failed for.</param>
        /// <param name="resolution">The video resolution information.</param>
        /// <param name="frameRate">The frame rate of video.</param>
        /// <param name="gopGroupSize">The distance between two consequetive I-frames within a stream.</param>
        /// <param name="inner">The exception that is the cause of the current exception,
        /// or a null reference if no inner exception is specified.</param>
        public VideoEncoderResetException(global::FFmpeg52.CodecID codec, VideoSource.VideoResolution resolution, int frameRate, int gopGroupSize, Exception inner)
            : base(string.Format(ErrorMessages.VideoEncoderResetException, codec, resolution.Representation, frameRate, gopGroupSize), inner)
        {
            // Set the same publish variant as the four-argument constructor, so that adding the
            // inner exception changes only the message chain.
            publishVariant = DifferentPublishExceptions.PublishVariants.Information;
        }

        #region << Serialization >>
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoEncoderResetException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/>
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/>
        /// that contains contextual information about the source or destination.</param>
        protected VideoEncoderResetException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
    #endregion

    #region << VideoFrameDecodingException >>
    /// <summary>
    /// Represents an exception occuring when video frame [de-]compression fails.
    /// </summary>
    [Serializable()]
    public class VideoFrameDecodingException : global::Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoFrameDecodingException"/> class.
        /// </summary>
        /// <param name="beforeSize">The uncompressed frame buffer size.</param>
        /// <param name="afterSize">The compressed frame buffer size.</param>
        public VideoFrameDecodingException(int beforeSize, int afterSize)
            : base(string.Format(ErrorMessages.VideoFrameDecodingException, beforeSize.ToString(), afterSize.ToString()))
        {
            // Frame decoding failures are published as information. Both sizes were turned into
            // strings before formatting, in the order before-size then after-size.
            publishVariant = DifferentPublishExceptions.PublishVariants.Information;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoFrameDecodingException"/> class
        /// with a special message and a reference to the inner exception that is the
        /// cause of this exception.
        /// </summary>
        /// <param name="beforeSize">The uncompressed frame buffer size.</param>
        /// <param name="afterSize">The compressed frame buffer size.</param>
        /// <param name="inner">The exception that is the cause of the current exception,
        /// or a null reference if no inner exception is specified.</param>
        public VideoFrameDecodingException(int beforeSize, int afterSize, Exception inner)
            : base(string.Format(ErrorMessages.VideoFrameDecodingException, beforeSize.ToString(), afterSize.ToString()), inner)
        {
            // The publish variant matches the constructor without an inner exception, so both
            // overloads publish in the same way.
            publishVariant = DifferentPublishExceptions.PublishVariants.Information;
        }

        #region << Serialization >>
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoFrameDecodingException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/>
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/>
        /// that contains contextual information about the source or destination.</param>
        protected VideoFrameDecodingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
    #endregion

    #region << VideoFrameEncodingException >>
    /// <summary>
    /// Represents an exception occuring when video frame [de-]compression fails.
    /// </summary>
    [Serializable()]
    public class VideoFrameEncodingException : global::Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoFrameEncodingException"/> class.
        /// </summary>
        public VideoFrameEncodingException()
            : base(string.Format(ErrorMessages.VideoFrameEncodingException))
        {
            // Frame encoding failures are published as information. The message is passed through
            // string.Format with no arguments, so it must contain no placeholders, or the format
            // call throws.
            publishVariant = DifferentPublishExceptions.PublishVariants.Information;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoFrameEncodingException"/> class
        /// with a special message and a reference to the inner exception that is the
        /// cause of this exception.
        /// </summary>
        /// <param name="inner">The exception that is the cause of the current exception,
        /// or a null reference if no inner exception is specified.</param>
        public VideoFrameEncodingException(Exception inner)
            : base(string.Format(ErrorMessages.VideoFrameEncodingException), inner)
        {
            // Set the same publish variant as the parameterless constructor. The formatting rule
            // is the same: the message must contain no placeholders.
            publishVariant = DifferentPublishExceptions.PublishVariants.Information;
        }

        #region << Serialization >>
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoFrameEncodingException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/>
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/>
        /// that contains contextual information about the source or destination.</param>
        protected VideoFrameEncodingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
    #endregion

    #region << MediaFormatNotSupportedException >>
    /// <summary>
    /// Represents an exception occuring when media format is not supported.
    /// </summary>
    [Serializable()]
    public class MediaFormatNotSupportedException : global::Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MediaFormatNotSupportedException"/> class.
        /// </summary>
        /// <param name="mediaFormat">The unsupported media format (i.e. file extension or codec name).</param>
        public MediaFormatNotSupportedException(string mediaFormat)
            : base(string.Format(ErrorMessages.MediaFormatNotSupportedException, mediaFormat))
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="MediaFormatNotSupportedException"/> class
        /// with a special message and a reference to the inner exception that is the
        /// cause of this exception.
        /// </summary>
        /// <param name="mediaFormat">The unsupported media format (i.e. file extension or codec name).</param>
        /// <param name="inner">The exception that is the cause of the current exception,
        /// or a null reference if no inner exception is specified.</param>
        public MediaFormatNotSupportedException(string mediaFormat, Exception inner)
            : base(string.Format(ErrorMessages.MediaFormatNotSupportedException, mediaFormat), inner)
        {
        }

        #region << Serialization >>
        /// <summary>
        /// Initializes a new instance of the <see cref="MediaFormatNotSupportedException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/>
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/>
        /// that contains contextual information about the source or destination.</param>
        protected MediaFormatNotSupportedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
    #endregion
}
