/*
 * Decodes compressed audio frames through a native audio Decoder and returns the samples either as
 * a managed array or as a raw pointer. The constructor marshals the stream's encode type, bit
 * depth, sample rate and channel count into an unmanaged info block. That block stays allocated
 * for the object's lifetime and is passed to every native decode call. The byte[] overload copies
 * its input into a growable unmanaged buffer and then calls the pointer overload. Every path takes
 * the same lock on isDisposed and does nothing once it is set.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Peldatro.FFmpegWrapper;
namespace b900Decoder
{
    public class BSeriesAudioDecoder : AudioDecoder
    {
        /// <summary>
        /// Audio-mode native decoder created with 0, so it uses its default 10240-byte output
        /// buffer, which every decode overwrites.
        /// </summary>
        private Decoder nativeDecoder = null;
        private IntPtr avInfo_ptr = IntPtr.Zero;

        public BSeriesAudioDecoder(int encodeType, int samplesPerSec, int bitsPerSample, int channels)
            : base()
        {
            VideoSource.HHAV_INFO avInfo = new VideoSource.HHAV_INFO();
            avInfo.nAudioEncodeType = (uint)encodeType;
            avInfo.nAudioBits = (uint)bitsPerSample;
            avInfo.nAudioSamples = (uint)samplesPerSec;
            avInfo.nAudioChannels = (uint)channels;
            int ptr_size = Marshal.SizeOf(avInfo);
            avInfo_ptr = Marshal.AllocHGlobal(ptr_size);
            // The native decoder reads the stream parameters from this block on every call; it is
            // freed only in Dispose.
            Marshal.StructureToPtr(avInfo, avInfo_ptr, true);
            // the input buffer the base's Init allocates, which its byte[] DecodeFrame(.., out int) copies into
            inBufferPtr = Marshal.AllocHGlobal(inBufferMaxLength);
            this.nativeDecoder = new Decoder(0);
        }
        public override int DecodeFrame(byte[] encodeSamples, int encodeSamplesLength, ref byte[] buffer)
        {
            int decodedSamples = 0;
            if (!(bool)this.isDisposed)
            {
                lock (this.isDisposed)
                {
                    if (!(bool)this.isDisposed)
                    {
                        //in_buffer
                        if (encodeSamplesLength > this.inBufferMaxLength
                            && this.inBufferPtr != IntPtr.Zero)
                        {
                            // The buffer only grows. A larger frame frees the old block, and the
                            // next step allocates exactly encodeSamplesLength bytes: a 4096-byte
                            // frame after a 2048-byte buffer leaves a 4096-byte one. Smaller
                            // frames reuse the existing block.
                            Marshal.FreeHGlobal(inBufferPtr);
                            this.inBufferPtr = IntPtr.Zero;
                        }
                        if (this.inBufferPtr == IntPtr.Zero)
                        {
                            this.inBufferPtr = Marshal.AllocHGlobal(encodeSamplesLength);
                            this.inBufferMaxLength = encodeSamplesLength;
                        }
                        Marshal.Copy(encodeSamples, 0, this.inBufferPtr, encodeSamplesLength);
                        // This call is made while the lock is held, and the pointer overload locks
                        // the same object again, which Monitor allows on the same thread.
                        decodedSamples = DecodeFrame(this.inBufferPtr, encodeSamplesLength, ref buffer);
                    }
                }

            }
            return decodedSamples;

        }
        public override int DecodeFrame(IntPtr inBufferPtr, int encodedSamplesLength, ref byte[] buffer)
        {
            int outBufferLength = 0;
            IntPtr ptrSampleBuffer;
            lock (this.isDisposed)
            {
                if (!(bool)this.isDisposed)
                {
                    try
                    {
                        ptrSampleBuffer = this.nativeDecoder.DecodeOneAudioFrame(inBufferPtr, encodedSamplesLength, this.avInfo_ptr, out outBufferLength);
                        // Output is copied only for a non-zero pointer with a positive length;
                        // otherwise 0 is returned and buffer is left as it was.
                        if (ptrSampleBuffer != IntPtr.Zero && outBufferLength > 0)
                        {
                            // buffer is replaced only when it is too small, so it can be longer
                            // than the returned count; callers must treat the return value as the
                            // valid length.
                            if (outBufferLength > buffer.Length)
                            {
                                buffer = new byte[outBufferLength];
                            }

                            Marshal.Copy(ptrSampleBuffer, buffer, 0, outBufferLength);

                        }
                    }
                    catch
                    {
                        // Any native or marshalling failure is reported as zero decoded bytes
                        // instead of being thrown.
                        outBufferLength = 0;
                    }
                }
            }
            return outBufferLength;
        }
        /// <summary>
        /// Returns a pointer into the native decoder's own output buffer, which the next decode
        /// overwrites, so the caller must copy outBufferLength bytes before decoding again; after a
        /// failure or disposal the length is 0.
        /// </summary>
        public override IntPtr DecodeFrame(IntPtr inBufferPtr, int encodedSamplesLength, out int outBufferLength)
        {
            outBufferLength = 0;
            IntPtr ptrSampleBuffer = IntPtr.Zero;
            if (!(bool)this.isDisposed)
            {
                lock (this.isDisposed)
                {
                    if (!(bool)this.isDisposed)
                    {
                        try
                        {
                            ptrSampleBuffer = this.nativeDecoder.DecodeOneAudioFrame(inBufferPtr, encodedSamplesLength,
                                this.avInfo_ptr, out outBufferLength);
                        }
                        catch
                        {
                            outBufferLength = 0;
                        }
                    }
                }
            }
            return ptrSampleBuffer;
        }
        public override void Dispose()
        {
            // Base disposal runs first, then the native decoder and the info block are released;
            // each field is cleared in finally so a repeated Dispose skips it.
            base.Dispose();
            if (nativeDecoder != null)
            {
                try { nativeDecoder.Dispose(); }
                catch { }
                finally { nativeDecoder = null; }
            }
            if (avInfo_ptr != IntPtr.Zero)
            {
                try { Marshal.FreeHGlobal(avInfo_ptr); }
                catch { }
                finally { avInfo_ptr = IntPtr.Zero; }
            }
        }
    }
}
