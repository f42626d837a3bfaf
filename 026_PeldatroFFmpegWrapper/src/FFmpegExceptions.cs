/*
 * Defines the exception types the FFmpeg wrapper raises. Each message is built from an
 * ErrorMessages resource plus the codec, file, format or resource involved. Types deriving from
 * BaseApplicationException cover setup steps such as finding or opening codecs, creating streams
 * and opening files. Types deriving from DifferentPublishException cover disposal and repeated
 * work such as encoding, resampling and color conversion, and each of these sets publishVariant to
 * PublishOnlyIfNotMatchPrevious in its constructor. Messages come from string.Format or plain
 * concatenation, so every resource's placeholders must match the arguments supplied.
 */
namespace Peldatro.FFmpegWrapper
{
    using System;
    using System.Drawing;
    using Microsoft.ApplicationBlocks.ExceptionManagement;
    using Peldatro.DifferentPublishExceptions;
    using VideoSource;

    [Serializable]
    public class AudioEncoderDisposeException : DifferentPublishException
    {
        /// <summary>
        /// The resource is formatted with only one argument. A {1} in that text would make
        /// string.Format throw FormatException while this exception is being built.
        /// </summary>
        public AudioEncoderDisposeException(string resource, Exception inner)
            : base(string.Format(ErrorMessages.AudioEncoderDisposeException, resource), inner)
        {
            // Set once the base constructor has finished, so the value is already in place when
            // the exception is thrown.
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }
    }

    [Serializable]
    public class AudioEncodingException : DifferentPublishException
    {
        /// <summary>
        /// Both format arguments are empty strings, so any {0} and {1} in the resource come out
        /// blank. The detail is carried only by inner.
        /// </summary>
        public AudioEncodingException(Exception inner)
            : base(string.Format(ErrorMessages.AudioEncodingException, "", ""), inner)
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }
    }

    [Serializable]
    public class AudioResamplerDisposeException : DifferentPublishException
    {
        /// <summary>
        /// inner.Message is read here, so a null inner makes the constructor itself throw
        /// NullReferenceException.
        /// </summary>
        public AudioResamplerDisposeException(Exception inner)
            : base(string.Format(ErrorMessages.AudioResamplerDisposeException, inner.Message), inner)
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }
    }

    [Serializable]
    public class AudioResamplingException : DifferentPublishException
    {
        public AudioResamplingException(Exception inner)
            : base(string.Format(ErrorMessages.AudioResamplingException, "", ""), inner)
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }
    }

    [Serializable]
    public class CloseCodecException : BaseApplicationException
    {
        /// <summary>
        /// codecId is concatenated through ToString: a defined member appears by name, an undefined
        /// value as a number. A result of -22 gives text ending in ": -22".
        /// </summary>
        public CloseCodecException(FFmpeg52.CodecID codecId, int result)
            : base(ErrorMessages.CloseCodecException + ". " + codecId + ": " + result)
        {
        }
    }

    [Serializable]
    public class CloseCodecTimeoutException : BaseApplicationException
    {
        public CloseCodecTimeoutException(string codec)
            : base(string.Format(ErrorMessages.CloseCodecTimeoutException, codec))
        {
        }
    }

    [Serializable]
    public class CodecNotFoundException : BaseApplicationException
    {
        public CodecNotFoundException(string codec)
            : base(ErrorMessages.CodecNotFoundException + ". " + codec)
        {
        }
    }

    [Serializable]
    public class CodecOpeningException : BaseApplicationException
    {
        /// <summary>
        /// Built by concatenation as "&lt;resource&gt;. &lt;codec&gt;: &lt;result&gt;", so braces
        /// in the resource need no escaping.
        /// </summary>
        public CodecOpeningException(string codec, int result)
            : base(ErrorMessages.CodecOpeningException + ". " + codec + ": " + result)
        {
        }

        /// <summary>
        /// Same text as the constructor above, with the underlying failure kept as inner.
        /// </summary>
        public CodecOpeningException(string codec, int result, Exception inner)
            : base(ErrorMessages.CodecOpeningException + ". " + codec + ": " + result, inner)
        {
        }
    }

    [Serializable]
    public class ColorSpaceConverterDisposeException : DifferentPublishException
    {
        public ColorSpaceConverterDisposeException(Exception inner)
            : base(ErrorMessages.ColorSpaceConverterDisposeException, inner)
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }
    }

    [Serializable]
    public class ColorSpaceConvertingException : DifferentPublishException
    {
        /// <summary>
        /// The resource receives the source format as {0} and the destination format as {1}.
        /// </summary>
        public ColorSpaceConvertingException(FFmpeg52.PixelFormat srcPixelFormat, FFmpeg52.PixelFormat dstPixelFormat, Exception inner)
            : base(string.Format(ErrorMessages.ColorSpaceConvertingException, srcPixelFormat, dstPixelFormat), inner)
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }

        /// <summary>
        /// Only six values reach the text, in this order: source format, width, height, then
        /// destination format, width, height, as {0} to {5}. For example, scaling 1920x1080 down to
        /// 640x360 fills {1}=1920, {2}=1080, {4}=640 and {5}=360.
        /// </summary>
        public ColorSpaceConvertingException(FFmpeg52.PixelFormat srcPixelFormat, FFmpeg52.PixelFormat dstPixelFormat, int srcWidth, int srcHeight,
            Point displayedAreaLocation, Size displayedAreaSize, int dstWidth, int dstHeight, int[] srcStride, int[] dstStride, Exception inner)
            : base(string.Format(ErrorMessages.ColorSpaceConvertingExceptionEx, srcPixelFormat, srcWidth, srcHeight, dstPixelFormat, dstWidth, dstHeight), inner)
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }
    }

    [Serializable]
    public class DataSizeExceedsBufferSizeException : BaseApplicationException
    {
        /// <summary>
        /// {0} is the data size and {1} is the buffer size that it exceeds.
        /// </summary>
        public DataSizeExceedsBufferSizeException(int dataSize, int bufferSize)
            : base(string.Format(ErrorMessages.DataSizeExceedsBufferSizeException, dataSize, bufferSize))
        {
        }
    }

    [Serializable]
    public class EmptyFileNameException : BaseApplicationException
    {
        /// <summary>
        /// Passes an empty string as {0}, so the resource text must read sensibly on its own.
        /// </summary>
        public EmptyFileNameException()
            : base(string.Format(ErrorMessages.EmptyFileNameException, ""))
        {
        }
    }

    [Serializable]
    public class FFmpegInternalException : BaseApplicationException
    {
        public FFmpegInternalException(string name, string message)
            : base(string.Format(ErrorMessages.FFmpegInternalException, name, message))
        {
        }
    }

    [Serializable]
    public class FileExtensionGetException : BaseApplicationException
    {
        /// <summary>
        /// fileName fills {0}, and the failure from reading the extension is kept as inner.
        /// </summary>
        public FileExtensionGetException(string fileName, Exception inner)
            : base(string.Format(ErrorMessages.FileExtensionGetException, fileName), inner)
        {
        }
    }

    [Serializable]
    public class FileOutputFormatException : BaseApplicationException
    {
        /// <summary>
        /// Appends the file name after ". " instead of formatting it into the resource.
        /// </summary>
        public FileOutputFormatException(string fileName)
            : base(ErrorMessages.FileOutputFormatException + ". " + fileName)
        {
        }
    }

    [Serializable]
    public class FileWriterDisposeException : DifferentPublishException
    {
        /// <summary>
        /// fileName and resource are joined with ": " into the single argument {0}, giving for
        /// example "out.mp4: packet".
        /// </summary>
        public FileWriterDisposeException(string fileName, string resource, Exception inner)
            : base(string.Format(ErrorMessages.FileWriterDisposeException, fileName + ": " + resource), inner)
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }
    }

    [Serializable]
    public class FormatContextCloseException : DifferentPublishException
    {
        /// <summary>
        /// resource is appended after ". ", so the resource text needs no placeholder.
        /// </summary>
        public FormatContextCloseException(string resource, Exception inner)
            : base(ErrorMessages.FormatContextCloseException + ". " + resource, inner)
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }
    }

    [Serializable]
    public class FormatContextParameterSetException : BaseApplicationException
    {
        public FormatContextParameterSetException()
            : base(string.Format(ErrorMessages.FormatContextParameterSetException, ""))
        {
        }

        /// <summary>
        /// inner.Message fills {0}, so inner must not be null. The parameterless overload fills {0}
        /// with an empty string instead.
        /// </summary>
        public FormatContextParameterSetException(Exception inner)
            : base(string.Format(ErrorMessages.FormatContextParameterSetException, inner.Message), inner)
        {
        }
    }

    [Serializable]
    public class GuessFormatTimeoutException : BaseApplicationException
    {
        public GuessFormatTimeoutException(string format)
            : base(string.Format(ErrorMessages.GuessFormatTimeoutException, format))
        {
        }
    }

    [Serializable]
    public class InvalidDecoderParametersException : BaseApplicationException
    {
        public InvalidDecoderParametersException(string codec, string resolution)
            : base(ErrorMessages.InvalidDecoderParametersException + ". " + codec + ", " + resolution)
        {
        }
    }

    [Serializable]
    public class MemoryAllocationException : BaseApplicationException
    {
        /// <summary>
        /// This message is not drawn from ErrorMessages: it is a fixed English sentence followed by
        /// resource.
        /// </summary>
        public MemoryAllocationException(string resource)
            : base("Memory allocation exception. " + resource)
        {
        }
    }

    [Serializable]
    public class OpenCodecTimeoutException : BaseApplicationException
    {
        public OpenCodecTimeoutException(string codec)
            : base(string.Format(ErrorMessages.OpenCodecTimeoutException, codec))
        {
        }
    }

    [Serializable]
    public class PrepareAudioPipeDisposeException : DifferentPublishException
    {
        public PrepareAudioPipeDisposeException(string resource, Exception inner)
            : base(ErrorMessages.PrepareAudioPipeDisposeException + ". " + resource, inner)
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }
    }

    [Serializable]
    public class PrepareAudioPipeException : DifferentPublishException
    {
        public PrepareAudioPipeException(Exception inner)
            : base(ErrorMessages.PrepareAudioPipeException, inner)
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }
    }

    [Serializable]
    public class PrepareAudioPipeInitException : BaseApplicationException
    {
        /// <summary>
        /// inner.Message is formatted into the text, so a null inner throws while this exception is
        /// being constructed.
        /// </summary>
        public PrepareAudioPipeInitException(Exception inner)
            : base(string.Format(ErrorMessages.PrepareAudioPipeInitException, inner.Message), inner)
        {
        }
    }

    [Serializable]
    public class PrepareVideoPipeDisposeException : DifferentPublishException
    {
        public PrepareVideoPipeDisposeException(string resource, Exception inner)
            : base(ErrorMessages.PrepareVideoPipeDisposeException + ". " + resource, inner)
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }
    }

    [Serializable]
    public class PrepareVideoPipeException : DifferentPublishException
    {
        public PrepareVideoPipeException(Exception inner)
            : base(ErrorMessages.PrepareVideoPipeException, inner)
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }
    }

    [Serializable]
    public class PrepareVideoPipeInitException : BaseApplicationException
    {
        /// <summary>
        /// As with the audio variant, inner.Message is read here, so a null inner throws
        /// NullReferenceException.
        /// </summary>
        public PrepareVideoPipeInitException(Exception inner)
            : base(string.Format(ErrorMessages.PrepareVideoPipeInitException, inner.Message), inner)
        {
        }
    }

    [Serializable]
    public class SimulateAudioResamplingException : DifferentPublishException
    {
        /// <summary>
        /// Both format arguments are empty, so only inner describes what went wrong.
        /// </summary>
        public SimulateAudioResamplingException(Exception inner)
            : base(string.Format(ErrorMessages.SimulateAudioResamplingException, "", ""), inner)
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }
    }

    [Serializable]
    public class StreamCreatingException : BaseApplicationException
    {
        public StreamCreatingException(string stream)
            : base(string.Format(ErrorMessages.StreamCreatingException, stream))
        {
        }

        /// <summary>
        /// Same message as the overload above, with the underlying failure kept as inner.
        /// </summary>
        public StreamCreatingException(string stream, Exception inner)
            : base(string.Format(ErrorMessages.StreamCreatingException, stream), inner)
        {
        }
    }

    [Serializable]
    public class SwsScaleInitException : BaseApplicationException
    {
        /// <summary>
        /// Each resolution enters the message through its Representation. The fifth argument is
        /// empty here and inner.Message in the overload below, so {4} carries the inner error when
        /// there is one.
        /// </summary>
        public SwsScaleInitException(string srcPixelFormat, VideoResolution srcResolution, string dstPixelFormat, VideoResolution dstResolution)
            : base(string.Format(ErrorMessages.SwsScaleInitException, srcPixelFormat, srcResolution.Representation, dstPixelFormat, dstResolution.Representation, ""))
        {
        }

        public SwsScaleInitException(string srcPixelFormat, VideoResolution srcResolution, string dstPixelFormat, VideoResolution dstResolution, Exception inner)
            : base(string.Format(ErrorMessages.SwsScaleInitException, srcPixelFormat, srcResolution.Representation, dstPixelFormat, dstResolution.Representation, inner.Message), inner)
        {
        }
    }

    [Serializable]
    public class TargetFileCloseException : DifferentPublishException
    {
        /// <summary>
        /// Joined with a single space rather than ". ", giving "&lt;resource&gt; &lt;fileName&gt;:
        /// &lt;operation&gt;".
        /// </summary>
        public TargetFileCloseException(string fileName, string operation, Exception inner)
            : base(ErrorMessages.TargetFileCloseException + " " + fileName + ": " + operation, inner)
        {
            publishVariant = PublishVariants.PublishOnlyIfNotMatchPrevious;
        }
    }

    [Serializable]
    public class TargetFileOpenException : BaseApplicationException
    {
        /// <summary>
        /// fileName fills {0}. No inner is kept, so the text alone reports the failure.
        /// </summary>
        public TargetFileOpenException(string fileName)
            : base(string.Format(ErrorMessages.TargetFileOpenException, fileName))
        {
        }
    }
}
