/*
 * Converts PCM audio between channel counts, sample rates and sample formats through an ffmpeg
 * resample context created once in the constructor. ResampleFrame turns the input byte length into
 * a per-channel sample count and resamples into a single 384000-byte unmanaged buffer owned by the
 * object. It then turns the returned sample count back into bytes. Errors from the native call are
 * published rather than thrown and yield a zero pointer. Dispose marks the object disposed, then
 * closes the context and frees the buffer.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using DirectShowLib;

namespace Peldatro.FFmpegWrapper
{
    /// <summary>
    /// Wraps ffmpeg audio resampler object.
    /// </summary>
    public class AudioResampler : IDisposable
    {
        #region Static fields

        /// <summary>
        /// Counts the number of AudioResampler objects created within the application.
        /// </summary>
        public static long createdAudioResamplerCounter = 0;

        /// <summary>
        /// Counts the number of AudioResampler objects disposed within the application.
        /// </summary>
        public static long disposedAudioResamplerCounter = 0;
        #endregion

        /// <summary>
        /// Audio input paramaters
        /// </summary>
        private int inChannels;
        private int outChannels;
        private Int32 inSamplesPerSec;
        private Int32 outSamplesPerSec;
        private Int32 inBitsPerSample;
        private Int32 outBitsPerSample;

        /// <summary>
        /// Save locals during resampling
        /// </summary>
        private IntPtr audioResampleContext = IntPtr.Zero;
        /// <summary>
        /// Output buffer reused by every ResampleFrame call; its address is what that method
        /// returns on success.
        /// </summary>
        private IntPtr bufferPtr = IntPtr.Zero;

        /// <summary>
        /// Is true if object is disposed and can not be used any more.
        /// </summary>
        protected object isDisposed = false;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the AudioResampler class.
        /// </summary>
        public AudioResampler(WaveFormatEx inWaveFormat, WaveFormatEx outWaveFormat)
            : this(inWaveFormat.nChannels, outWaveFormat.nChannels, inWaveFormat.nSamplesPerSec, outWaveFormat.nSamplesPerSec, FFmpeg52.AVSampleFormat.AV_SAMPLE_FMT_S16, FFmpeg52.AVSampleFormat.AV_SAMPLE_FMT_S16)
        {
        }

        /// <summary>
        /// Initializes a new instance of the AudioResampler class.
        /// </summary>
        public AudioResampler(int inChannels, int outChannels, Int32 inSamplesPerSec, Int32 outSamplesPerSec)
            : this(inChannels, outChannels, inSamplesPerSec, outSamplesPerSec, FFmpeg52.AVSampleFormat.AV_SAMPLE_FMT_S16, FFmpeg52.AVSampleFormat.AV_SAMPLE_FMT_S16)
        {
        }

        /// <summary>
        /// Initializes a new instance of the AudioResampler class.
        /// </summary>
        public AudioResampler(int inChannels, int outChannels, Int32 inSamplesPerSec, Int32 outSamplesPerSec, FFmpeg52.AVSampleFormat inSampleFormat, FFmpeg52.AVSampleFormat outSampleFormat)
        {
            this.inChannels = inChannels;
            this.outChannels = outChannels;
            this.inSamplesPerSec = inSamplesPerSec;
            this.outSamplesPerSec = outSamplesPerSec;

            // Each pair of arguments is given output first, then input, so the out values precede
            // the in values throughout.
            this.audioResampleContext = FFmpeg52.av_audio_resample_init(
                outChannels,
                inChannels,
                outSamplesPerSec,
                inSamplesPerSec,
                outSampleFormat,
                inSampleFormat,
                16,
                10,
                0,
                0.8
            );
            // With the channel counts, these convert between byte lengths and sample counts in
            // ResampleFrame; for S16 the value is 16.
            this.inBitsPerSample = FFmpeg52.av_get_bits_per_sample_format(inSampleFormat);
            this.outBitsPerSample = FFmpeg52.av_get_bits_per_sample_format(outSampleFormat);
            // The size is fixed here and never grown.
            this.bufferPtr = Marshal.AllocHGlobal(384000);
        }
        #endregion

        /// <summary>Resample frame.</summary>
        [HandleProcessCorruptedStateExceptions]
        public IntPtr ResampleFrame(IntPtr inFramePtr, Int32 inFrameLength, out Int32 outFrameLength)
        {
            IntPtr resampledFramePtr = IntPtr.Zero;
            outFrameLength = 0;

            lock (isDisposed)
            {
                if (!(Boolean)isDisposed)
                {
                    try
                    {
                        // Input bytes become samples per channel: 4096 bytes of 16-bit stereo give
                        // 4096 × 8 / 16 / 2 = 1024.
                        int resampledSamplesCount = FFmpeg52.audio_resample(this.audioResampleContext, this.bufferPtr, inFramePtr, inFrameLength * 8 / inBitsPerSample / inChannels);

                        if (resampledSamplesCount > 0)
                        {
                            resampledFramePtr = this.bufferPtr;
                            // The returned count is per channel, so bytes = samples × channels ×
                            // bits / 8. For example, 1024 mono samples resampled from 8000 to
                            // 16000 Hz give about 2048 samples, and 2048 × 1 × 16 / 8 = 4096
                            // bytes.
                            outFrameLength = resampledSamplesCount * outChannels * outBitsPerSample / 8;
                        }
                    }
                    catch (ThreadAbortException ex)
                    {
                        // Thread aborts propagate. Any other error is published, and the method
                        // returns a zero pointer with length 0.
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        Exception occuredException = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                        Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new AudioResamplingException(occuredException));
                    }
                }
            }

            // Non-zero only on success. It points into bufferPtr, so the data is overwritten by
            // the next call and invalid after Dispose.
            return resampledFramePtr;
        }

        #region IDisposable Members

        /// <summary>
        /// Cleans up resources.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void Dispose()
        {
            if ((Boolean)isDisposed)
            {
                return;
            }

            lock (isDisposed)
            {
                if ((Boolean)isDisposed)
                {
                    return;
                }
                // Only the flag is set under the lock; the native context and buffer are released
                // after it.
                this.isDisposed = true;
            }

            if (this.audioResampleContext != IntPtr.Zero)
            {
                try
                {
                    // Close errors, including access violations, are published, and the context
                    // pointer is cleared either way.
                    FFmpeg52.audio_resample_close(this.audioResampleContext);
                }
                catch (Exception ex)
                {
                    Exception occuredException = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                    Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new AudioResamplerDisposeException(occuredException));
                }
                finally
                {
                    this.audioResampleContext = IntPtr.Zero;
                }
            }

            try
            {
                // Freeing errors are published rather than thrown, and the pointer is cleared
                // afterwards.
                Marshal.FreeHGlobal(this.bufferPtr);
            }
            catch (Exception ex)
            {
                Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new AudioResamplerDisposeException(ex));
            }
            finally
            {
                this.bufferPtr = IntPtr.Zero;
            }
        }
        #endregion
    }
}
