/*
 * Encodes raw audio through an unmanaged ffmpeg codec context. It keeps a managed copy of that
 * context, reading it with PtrToStructure and writing it back with StructureToPtr. Each
 * constructor allocates the input and output buffers first, then fills a context, lets
 * CoInitCodecContext adjust it, and opens the codec under the shared CodecLock; any failure
 * disposes the object and rethrows as a creation error. The EncodeFrame overloads, Reset and
 * Dispose serialize on syncRoot and become no-ops once disposed. Dispose closes and frees only a
 * context this object allocated, and frees both unmanaged buffers.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using DirectShowLib;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.AudioVideoFormats;
using Peldatro.CameraStream;
using Peldatro.DirectShowFilterInterfaces;


namespace Peldatro.FFmpegWrapper
{
    /// <summary>Wraps ffmpeg audio encoder object.</summary>
    public class AudioEncoder : IDisposable
    {
        #region Static Fields

        /// <summary>
        /// Counts the number of AudioEncoder objects created within the application.
        /// </summary>
        public static long createdAudioEncoderCounter = 0;

        /// <summary>
        /// Counts the number of AudioEncoder objects disposed within the application.
        /// </summary>
        public static long disposedAudioEncoderCounter = 0;
        #endregion

        /// <summary>The initial size of audio samples buffer.</summary>
        protected Int32 sampleSize = 1000;
        /// <summary>Windows pointer to audio codec context AVCodecContext.</summary>
        protected IntPtr codecContextPtr = IntPtr.Zero;
        /// <summary>Definies that codec context is created outside and must not be disposed in destructor of the object.</summary>
        protected bool isCodecContextExternal = false;
        /// <summary>Definies that audio codec is open and must be closed in destructor of the object.</summary>
        protected bool isCodecOpen = false;
        /// <summary>Managed audio codec context AVCodecContext.</summary>
        protected FFmpeg52.AVCodecContext codecContext;
        /// <summary>Pinned/locked object to pass unmanaged code as callback.</summary>
        protected GCHandle gchRtpCallback;
        /// <summary>Audio samples buffer to be encoded.</summary>
        protected IntPtr samplesPtr = IntPtr.Zero;
        /// <summary>Buffer to store encoded audio frame.</summary>
        protected IntPtr outBufferPtr = IntPtr.Zero;
        /// <summary>The initial size of encoded frame buffer.</summary>
        protected Int32 outBufferLength = 192000;

        /// <summary>The object to store the last occured codec exception. When an exception occured the next call of encode method will generate the same one</summary>
        protected Exception lastException = null;
        /// <summary>The moment of the last occured codec exception.</summary>
        protected DateTime lastExceptionTime = DateTime.MinValue;
        /// <summary>Windows pointer to codec specific data AVCodecContext->extradata.</summary>
        protected IntPtr extradataPtr = IntPtr.Zero;
        /// <summary>Pinned/locked object to open and close codec extra data to avoid data lost in GC destructor due to programm destroyed while using extradataPtr data.</summary>
        protected GCHandle extradataGch;

        /// <summary>
        /// Is true if AudioEncoder object is disposed and cannot be used anymore.
        /// </summary>
        protected object isDisposed = false;

        /// <summary>Object used to serialize access to the encoder state.</summary>
        private readonly object syncRoot = new object();

        /// <summary>Gets codec id.</summary>
        public FFmpeg52.CodecID CodecID
        {
            get
            {
                // Like the other getters, this reads the managed copy. That copy is refreshed only
                // where the code calls PtrToStructure (after opening, in the RtpCallback setter
                // and in Dispose), so native changes made between those points are not seen here.
                return codecContext.codec_id;
            }
        }

        /// <summary>Gets number of samples per encoded frame.</summary>
        public Int32 FrameSize
        {
            get
            {
                return codecContext.frame_size;
            }
        }

        /// <summary>Gets number of channels.</summary>
        public Int32 Channels
        {
            get
            {
                return codecContext.channels;
            }
        }

        /// <summary>Gets number of samples per second.</summary>
        public Int32 SampleRate
        {
            get
            {
                return codecContext.sample_rate;
            }
        }

        /// <summary>Gets sample format.</summary>
        public FFmpeg52.AVSampleFormat SampleFormat
        {
            get
            {
                return codecContext.sample_fmt;
            }
        }

        /// <summary>Sets or gets RTP packet callback method.</summary>
        public FFmpeg52.RtpCallback RtpCallback
        {
            set
            {
                lock (syncRoot)
                {
                    if (!(Boolean)isDisposed)
                    {
                        // Re-reads the native context before changing one field, so the write-back
                        // below does not overwrite fields the codec set natively since the last
                        // read.
                        codecContext = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg52.AVCodecContext));
                        codecContext.rtp_callback = value;

                        if (value != null)
                        {
                            if (gchRtpCallback.IsAllocated) gchRtpCallback.Free();
                            // A Normal handle keeps the delegate reachable while native code holds
                            // its function pointer. The previous handle is freed first, so each
                            // assignment keeps only one; assigning null leaves any earlier handle
                            // allocated until Dispose.
                            gchRtpCallback = GCHandle.Alloc(codecContext.rtp_callback, GCHandleType.Normal);
                        }

                        // Writes the updated copy back without first releasing the existing native
                        // fields (fDeleteOld is false).
                        Marshal.StructureToPtr(codecContext, codecContextPtr, false);
                    }
                }
            }

            get
            {
                return codecContext.rtp_callback; 
            }
        }

        /// <summary>Sets or gets codec specific data in bytes as blob array.</summary>
        public Byte[] CodecExtraData
        {
            set
            {
                // Any buffer from a previous assignment is released first, so each value replaces
                // the data instead of adding to it. Dispose clears the data by assigning null.
                if (extradataPtr != IntPtr.Zero) // clear allocated buffer
                {
                    Marshal.FreeHGlobal(extradataPtr);
                    extradataPtr = IntPtr.Zero;
                    codecContext.extradata_size = 0;
                    if (extradataGch.IsAllocated) extradataGch.Free();
                }

                // Only a non-empty array allocates; for null or empty input extradataPtr stays
                // zero, so the assignment below stores a zero pointer.
                if (value != null && value.Length > 0)
                {
                    codecContext.extradata_size = value.Length;
                    // The bytes are copied into unmanaged memory owned by this object, so later
                    // changes to the caller's array do not reach the codec.
                    extradataPtr = Marshal.AllocHGlobal(codecContext.extradata_size);
                    extradataGch = GCHandle.Alloc(extradataPtr);
                    Marshal.Copy(value, 0, extradataPtr, codecContext.extradata_size);
                    codecContext.extradata = extradataPtr;
                }

                codecContext.extradata = extradataPtr;
                // Unlike the RtpCallback setter, this writes the cached copy without re-reading it
                // and passes fDeleteOld true. Any native field changed since the last read is
                // replaced by the cached value.
                Marshal.StructureToPtr(codecContext, codecContextPtr, true);
            }

            get
            {
                // Returns a fresh copy of the native bytes, or null when no extradata is recorded.
                if (codecContext.extradata_size > 0 && codecContext.extradata != IntPtr.Zero)
                {
                    Byte[] array = new Byte[codecContext.extradata_size];
                    Marshal.Copy(codecContext.extradata, array, 0, codecContext.extradata_size);
                    return array;
                }
                else
                    return null;
            }
        }

        /// <summary>Gets time base information.</summary>
        public FFmpeg52.AVRational CodecTimeBase
        {
            get
            {
                return codecContext.time_base;
            }
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the AudioEncoder class.
        /// </summary>
        public AudioEncoder()
        {
        }

        /// <summary>
        /// Initializes a new instance of the AudioEncoder class.
        /// </summary>
        /// <param name="codecId">Audio codec type id.</param>
        public AudioEncoder(FFmpeg52.CodecID codecId, Int32 bitRate, Int32 sampleRate, Int32 channels)
            : this()
        {
            try
            {
                // Init runs before the context exists, so the catch below can dispose whatever
                // buffers were already allocated when a later step throws.
                this.Init();

                this.codecContextPtr = FFmpeg52.avcodec_alloc_context();
                FFmpeg52.avcodec_get_context_defaults(this.codecContextPtr);

                // Fields are edited on a managed copy and written back in one StructureToPtr
                // before opening, because avcodec_open reads them from native memory.
                this.codecContext = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(this.codecContextPtr, typeof(FFmpeg52.AVCodecContext));

                this.codecContext.codec_id = codecId;
                this.codecContext.codec_type = FFmpeg52.AVMediaType.AVMEDIA_TYPE_AUDIO;                
                this.codecContext.sample_rate = sampleRate;
                this.codecContext.bit_rate = bitRate;
                this.codecContext.channels = channels;

                // May override the values just set; for example, an MP3 request at 8000 Hz stereo
                // becomes 22050 Hz mono at 64000 bit/s.
                AudioEncoder.CoInitCodecContext(ref this.codecContext);

                Marshal.StructureToPtr(this.codecContext, this.codecContextPtr, false);
                // Because codecContextPtr is already set, OpenCodec skips its own allocation and
                // opens this context.
                this.OpenCodec(codecId);
            }
            catch (Exception ex)
            {
                // Dispose frees whatever was allocated so far, and the original error is kept as
                // the inner exception.
                this.Dispose();
                throw new AudioEncoderCreationException(ex);
            }
        }

        public AudioEncoder(FFmpeg52.CodecID codecId, WaveFormatEx waveFormat, Int32 bitRate = 0)
            : this()
        {
            try
            {
                this.Init();

                this.codecContextPtr = FFmpeg52.avcodec_alloc_context();
                FFmpeg52.avcodec_get_context_defaults(this.codecContextPtr);

                this.codecContext = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(this.codecContextPtr, typeof(FFmpeg52.AVCodecContext));

                this.codecContext.codec_type = FFmpeg52.AVMediaType.AVMEDIA_TYPE_AUDIO;                
                this.codecContext.codec_id = codecId;
                this.codecContext.codec_tag = (uint)waveFormat.wFormatTag;
                this.codecContext.sample_rate = waveFormat.nSamplesPerSec;
                // Without an explicit bit rate, it is derived from the wave format, e.g. 8000 Hz ×
                // 16 bits × 1 channel = 128000 bit/s. For mu-law and A-law, CoInitCodecContext
                // recomputes it anyway.
                this.codecContext.bit_rate = bitRate > 0 ? bitRate : (this.codecContext.sample_rate * waveFormat.wBitsPerSample * waveFormat.nChannels);
                this.codecContext.channels = waveFormat.nChannels;
                this.codecContext.block_align = waveFormat.nBlockAlign;
                this.codecContext.bits_per_coded_sample = waveFormat.wBitsPerSample;
                // The sample format is fixed to signed 16-bit whatever wBitsPerSample says;
                // bits_per_coded_sample carries the wave format's depth separately.
                this.codecContext.sample_fmt = FFmpeg52.AVSampleFormat.AV_SAMPLE_FMT_S16;                

                AudioEncoder.CoInitCodecContext(ref this.codecContext);

                Marshal.StructureToPtr(this.codecContext, this.codecContextPtr, false);
                this.OpenCodec(codecId);
            }
            catch (Exception ex)
            {
                this.Dispose();
                throw new AudioEncoderCreationException(ex);
            }
        }

        /// <summary>
        /// Initializes a new instance of the AudioEncoder class.
        /// </summary>
        /// <param name="codecId">Codec id.</param>
        public AudioEncoder(FFmpeg52.CodecID codecId)
            : this()
        {
            try
            {
                this.Init();
                // No context exists yet, so OpenCodec allocates a default one for this codec id
                // with S16 samples, plus only what CoInitCodecContext fills in.
                this.OpenCodec(codecId);
            }
            catch (Exception ex)
            {
                this.Dispose();
                throw new AudioEncoderCreationException(ex);
            }
        }

        /// <summary>
        /// Initializes a new instance of the AudioEncoder class.
        /// </summary>
        /// <param name="codecContextPtr">Pointer to AVCodecContext external codec context object.</param>
        public AudioEncoder(IntPtr codecContextPtr)
            : this()
        {
            this.codecContextPtr = codecContextPtr;
            // Marks the context as caller-owned: Dispose will neither close nor free it, although
            // the codec is still opened on it here.
            this.isCodecContextExternal = true;

            try
            {
                this.Init();
                // The codec id is taken from the external context itself.
                this.codecContext = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg52.AVCodecContext));
                this.OpenCodec(this.codecContext.codec_id);
            }
            catch (Exception ex)
            {
                this.Dispose();
                throw new AudioEncoderCreationException(ex);
            }
        }
        #endregion

        /// <summary>Initializes FFPeg lib and alloc required memory.</summary>
        private void Init()
        {
            FFmpeg52.Init();
            // Initial sizes are 1000 bytes for input and 192000 for output; EncodeFrame and
            // EncodeInputSize grow them on demand.
            this.samplesPtr = Marshal.AllocHGlobal(this.sampleSize);
            this.outBufferPtr = Marshal.AllocHGlobal(this.outBufferLength);
        }

        #region Open Codec

        /// <summary>Open AVCodec with the specified codec context and codec type.</summary>
        protected void OpenCodec(FFmpeg52.CodecID codecId)
        {
            // Looked up outside the try, so an exception from this call is not wrapped as
            // CodecOpeningException by this method.
            IntPtr codecPtr = FFmpeg52.GetEncoder(codecId);

            try
            {
                // Among the constructors, only the codec-id-only one arrives here without a
                // context; the others allocate and fill one first.
                if (this.codecContextPtr == IntPtr.Zero)
                {
                    this.codecContextPtr = FFmpeg52.avcodec_alloc_context();
                    FFmpeg52.avcodec_get_context_defaults(this.codecContextPtr);

                    this.codecContext = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(this.codecContextPtr, typeof(FFmpeg52.AVCodecContext));

                    this.codecContext.codec_type = FFmpeg52.AVMediaType.AVMEDIA_TYPE_AUDIO;
                    this.codecContext.codec_id = codecId;
                    this.codecContext.sample_fmt = FFmpeg52.AVSampleFormat.AV_SAMPLE_FMT_S16;

                    AudioEncoder.CoInitCodecContext(ref this.codecContext);
                    Marshal.StructureToPtr(this.codecContext, this.codecContextPtr, false);
                }

                // CodecLock is a static wait handle shared by all instances and used as a lock
                // around avcodec_open and avcodec_close. It is taken with a timeout and released
                // with Set in the finally.
                if (FFmpeg52.CodecLock.WaitOne(FFmpeg52.CodecLockTimeout, false))
                {
                    try
                    {
                        Int32 ret = FFmpeg52.avcodec_open(this.codecContextPtr, codecPtr);

                        if (ret < 0)
                        {
                            throw new CodecOpeningException(codecId.ToString(), ret);
                        }
                        else
                        {
                            this.isCodecOpen = true;
                            // Re-read after a successful open, because the codec fills fields such
                            // as frame_size, which the FrameSize property reports.
                            this.codecContext = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(this.codecContextPtr, typeof(FFmpeg52.AVCodecContext));
                        }
                    }
                    finally
                    {
                        FFmpeg52.CodecLock.Set();
                    }
                }
                else
                {
                    // On timeout the pointer is cleared, so Dispose will not flush, close or free
                    // this context.
                    this.codecContextPtr = IntPtr.Zero;
                    throw new OpenCodecTimeoutException(codecId.ToString()); 
                }
            }
            catch (CodecOpeningException)
            {
                // Open failures keep their ffmpeg return code; every other exception is wrapped
                // with code 0.
                throw;
            }
            catch (Exception ex)
            {
                throw new CodecOpeningException(codecId.ToString(), 0, ex);
            }
        }
        #endregion

        /// <summary>Initialize missed or default parameters of AVCodecContext codec parameter context.</summary>
        public static void CoInitCodecContext(ref FFmpeg52.AVCodecContext codecContext)
        {
            // Every context gets a 1/90000 time base, overwriting any earlier value.
            codecContext.time_base.den = 90000;
            codecContext.time_base.num = 1;

            switch (codecContext.codec_id)
            {
                case FFmpeg52.CodecID.CODEC_ID_MP2:
                case FFmpeg52.CodecID.CODEC_ID_MP3:
                case FFmpeg52.CodecID.CODEC_ID_AAC:
                    // Rates under 22050 Hz, including an unset 0, become 22050 Hz mono at 64000
                    // bit/s. Rates of 22050 or more keep their channels and bit rate.
                    if (codecContext.sample_rate < 22050)
                    {
                        codecContext.bit_rate = 64000;
                        codecContext.channels = 1;
                        codecContext.sample_rate = 22050;
                    }
                    break;

                case FFmpeg52.CodecID.CODEC_ID_PCM_MULAW:
                case FFmpeg52.CodecID.CODEC_ID_PCM_ALAW:
                    // Each zero field gets a default, then bit_rate is always recomputed. With all
                    // defaults this gives 8000 × 8 × 1 = 64000 bit/s; a 16000 Hz stereo request
                    // gives 16000 × 8 × 2 = 256000.
                    codecContext.sample_rate = codecContext.sample_rate == 0 ? 8000 : codecContext.sample_rate;
                    codecContext.channels = codecContext.channels == 0 ? 1 : codecContext.channels;
                    codecContext.bits_per_coded_sample = codecContext.bits_per_coded_sample == 0 ? 8 : codecContext.bits_per_coded_sample;
                    codecContext.bit_rate = (codecContext.sample_rate * codecContext.bits_per_coded_sample * codecContext.channels);
                    codecContext.codec_tag = (uint)(codecContext.codec_id == FFmpeg52.CodecID.CODEC_ID_PCM_ALAW ? DirectShowConstants.AUDIO_ALAW_FORMATTAG : DirectShowConstants.AUDIO_ULAW_FORMATTAG);
                    codecContext.block_align = codecContext.block_align == 0 ? 1 : codecContext.block_align;
                    codecContext.sample_fmt = codecContext.sample_fmt == FFmpeg52.AVSampleFormat.AV_SAMPLE_FMT_NONE ? FFmpeg52.AVSampleFormat.AV_SAMPLE_FMT_S16 : codecContext.sample_fmt;
                    break;
            }
        }

        /// <summary>
        /// The size passed to the encoder for inBufferLength input bytes: the byte count for 16-bit
        /// PCM codecs and half the byte count otherwise, e.g. 2048 bytes gives 1024. The output
        /// buffer is grown to at least that size.
        /// </summary>
        private Int32 EncodeInputSize(Int32 inBufferLength)
        {
            Int32 size = codecContext.codec_id == FFmpeg52.CodecID.CODEC_ID_PCM_S16LE || codecContext.codec_id == FFmpeg52.CodecID.CODEC_ID_PCM_S16BE ? inBufferLength : inBufferLength / 2;
            if (size > this.outBufferLength)
            {
                // The old output buffer is freed and replaced, not copied, so no earlier encoded
                // bytes survive the growth; the buffer never shrinks.
                Marshal.FreeHGlobal(this.outBufferPtr);
                this.outBufferPtr = Marshal.AllocHGlobal(size);
                this.outBufferLength = size;
            }
            return size;
        }

        /// <summary>Reset ffmpeg audio encoder buffers.</summary>
        public virtual void Reset()
        {
            lock (syncRoot)
            {
                if ((Boolean)isDisposed)
                    return;

                // Discards samples ffmpeg holds internally between calls; does nothing when no
                // context exists.
                if (this.codecContextPtr != IntPtr.Zero)
                    FFmpeg52.avcodec_flush_buffers(this.codecContextPtr);
            }
        }

        /// <summary>Encode a frame of raw audio data.</summary>
        public Int32 EncodeFrame(Byte[] inBuffer, ref Byte[] outBuffer)
        {
             // Passes the whole array length; a null inBuffer throws here, outside the lock.
             return this.EncodeFrame(inBuffer, inBuffer.Length, ref outBuffer);
        }

        /// <summary>Encode a frame of raw audio data.</summary>
        [HandleProcessCorruptedStateExceptions]
        public virtual Int32 EncodeFrame(Byte[] inBuffer, Int32 inBufferLength, ref Byte[] outBuffer)
        {
            lock (syncRoot)
            {
                if ((Boolean)isDisposed)
                    return 0;

                // The input buffer only grows: a larger frame frees it and reallocates it to
                // exactly that size (e.g. 1000 to 4096 bytes), while smaller frames reuse it.
                if (inBufferLength > this.sampleSize) // realloc data (new size must be equal or larger then the old one, because we not release old one)
                {
                    if (this.samplesPtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(this.samplesPtr);
                        this.samplesPtr = IntPtr.Zero;
                    }

                    this.sampleSize = inBufferLength;
                    this.samplesPtr = Marshal.AllocHGlobal(this.sampleSize);
                }

                // Copies inBufferLength bytes from offset 0, so that length must not exceed
                // inBuffer.Length. This copy sits outside the try, so its exceptions propagate
                // unwrapped and unthrottled.
                Marshal.Copy(inBuffer, 0, samplesPtr, inBufferLength);
                Int32 outFrameLength = 0;

                try
                {
                    Int32 audioEncodeInput_Size = EncodeInputSize(inBufferLength);
                    // The result is the number of encoded bytes written to outBufferPtr; a zero or
                    // negative result leaves outBuffer untouched.
                    outFrameLength = FFmpeg52.avcodec_encode_audio(this.codecContextPtr, outBufferPtr, audioEncodeInput_Size, this.samplesPtr);

                    if (outFrameLength > 0)
                    {
                        // outBuffer is replaced only when too small, so the caller must use the
                        // returned length, not outBuffer.Length, to know how many bytes are valid.
                        if (outBuffer.Length < outFrameLength)
                            outBuffer = new Byte[outFrameLength];

                        Marshal.Copy(outBufferPtr, outBuffer, 0, outFrameLength);
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    // Access violations from native code can be caught here because of
                    // HandleProcessCorruptedStateExceptions; they are wrapped as an internal
                    // ffmpeg error.
                    Exception occuredException = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;

                    // Repeats are throttled. An exception is thrown only if none was recorded, its
                    // type differs from the last one, or more than a minute has passed; otherwise
                    // it is swallowed and 0 is returned. The time updates only when throwing, so
                    // two access violations 10 seconds apart throw once, and a steady stream of
                    // one error throws about once a minute.
                    if (this.lastException == null ||
                        this.lastException.GetType() != occuredException.GetType() ||
                        (DateTime.Now - this.lastExceptionTime).TotalMinutes > 1)
                    {
                        this.lastExceptionTime = DateTime.Now;
                        this.lastException = occuredException;

                        throw new AudioEncodingException(this.lastException);
                    }
                }

                return outFrameLength;
            }
        }

        /// <summary>
        /// Encode a frame of raw audio data.
        /// HandleProcessCorruptedStateExceptions attribute should be delared in .NET 4.0.
        /// </summary>
        /// <param name="inBufferPtr">audio frame poniter to be encoded</param>
        /// <param name="inBufferLength">audio frame length to be encoded</param>
        /// <param name="encodedFrameLength">encoded audio frame length</param>
        /// <returns>pointer to encoded audio frame</returns>
        [HandleProcessCorruptedStateExceptions]
        public virtual IntPtr EncodeFrame(IntPtr inBufferPtr, Int32 inBufferLength, out Int32 encodedFrameLength)
        {
            // Set first so the disposed path and the exception paths report 0. A non-positive
            // ffmpeg result is passed through as is, with a zero pointer.
            encodedFrameLength = 0;
            lock (syncRoot)
            {
                if ((Boolean)isDisposed)
                    return IntPtr.Zero;

                try
                {
                    Int32 audioEncodeInput_Size = EncodeInputSize(inBufferLength);
                    // inBufferPtr is handed to ffmpeg directly, with no copy into samplesPtr.
                    encodedFrameLength = FFmpeg52.avcodec_encode_audio(codecContextPtr, outBufferPtr, audioEncodeInput_Size, inBufferPtr);

                    // The returned pointer is the encoder's own output buffer. It is overwritten
                    // by the next call, may be replaced when EncodeInputSize grows it, and is
                    // freed by Dispose, so callers must copy the bytes first.
                    if (encodedFrameLength > 0)
                        return outBufferPtr;
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Exception occuredException = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;

                    // Same one-minute throttling as the array overload.
                    if (this.lastException == null ||
                        this.lastException.GetType() != occuredException.GetType() ||
                        (DateTime.Now - this.lastExceptionTime).TotalMinutes > 1)
                    {
                        this.lastExceptionTime = DateTime.Now;
                        this.lastException = occuredException;

                        throw new AudioEncodingException(this.lastException);
                    }
                }
            }

            return IntPtr.Zero;
        }
        #region Fill Dummy Frames

        /// <summary>Fills empty audio frame.</summary>
        public Int32 FillEmptyFrame(Byte[] buffer, Int32 length, Int32 offset = -1)
        {
            // Delegates to the shared filler, using the stream format mapped from this encoder's
            // codec id.
            return Peldatro.AudioVideoFormats.Audio.FillEmptyFrame(this.CodecID.ToStreamFormat(), buffer, length, offset);
        }
        #endregion


        #region IDisposable Members

        /// <summary>
        /// Disposes audio encoder resources.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public virtual void Dispose()
        {
            // An unlocked check handles the already-disposed case cheaply; it is repeated under
            // the lock so only one caller proceeds.
            if ((Boolean)isDisposed)
            {
                return;
            }

            lock (syncRoot)
            {
                if ((Boolean)isDisposed)
                {
                    return;
                }

                // Set before anything is released, so EncodeFrame and Reset, which check it under
                // the same lock, become no-ops.
                this.isDisposed = true;

                // free callback object 
                if (gchRtpCallback.IsAllocated) gchRtpCallback.Free(); 

                // An external context is left alone entirely; for it, only the buffers below are
                // freed.
                if (this.codecContextPtr != IntPtr.Zero && !this.isCodecContextExternal)
                {
                    try
                    {
                        // Uses the setter to free the extradata copy and write a zero pointer back
                        // before the context is closed and freed.
                        this.CodecExtraData = null; // free memory and GC
                        FFmpeg52.avcodec_flush_buffers(this.codecContextPtr);

                        // Re-read so coded_frame reflects what the codec allocated.
                        codecContext = (FFmpeg52.AVCodecContext)Marshal.PtrToStructure(codecContextPtr, typeof(FFmpeg52.AVCodecContext));
 
                        if (this.codecContext.coded_frame != IntPtr.Zero)
                        {
                            FFmpeg52.av_freep(this.codecContext.coded_frame);
                        }

                        if (this.isCodecOpen)
                        {
                            Int32 ret = 0;

                            // If CodecLock cannot be taken in time, avcodec_close is skipped, but
                            // the context is still freed below.
                            if (FFmpeg52.CodecLock.WaitOne(FFmpeg52.CodecLockTimeout, false))
                            {
                                try
                                {
                                    ret = FFmpeg52.avcodec_close(this.codecContextPtr);
                                }
                                finally
                                {
                                    FFmpeg52.CodecLock.Set();

                                    // A non-zero close result is published rather than thrown, so
                                    // disposal continues.
                                    if (ret != 0)
                                    {
                                        ExceptionManager.Publish(new AudioEncoderDisposeException("codecContextPtr", new CloseCodecException(codecContext.codec_id, ret)));
                                    }
                                }
                            }
                        }

                        FFmpeg52.av_free(this.codecContextPtr);
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception ex)
                    {
                        Exception occuredException = ex is AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                        // Errors are published, never thrown, and the finally clears the pointer
                        // whatever happens.
                        ExceptionManager.Publish(new AudioEncoderDisposeException("codecContextPtr", occuredException));
                    }
                    finally
                    {
                        this.codecContextPtr = IntPtr.Zero;
                    }
                }

                // release memory buffers

                if (this.samplesPtr != IntPtr.Zero)
                {
                    try
                    {
                        Marshal.FreeHGlobal(this.samplesPtr);
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new AudioEncoderDisposeException("samplesPtr", ex));
                    }
                    finally
                    {
                        this.samplesPtr = IntPtr.Zero;
                    }
                }

                if (this.outBufferPtr != IntPtr.Zero)
                {
                    try
                    {
                        Marshal.FreeHGlobal(this.outBufferPtr);
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new AudioEncoderDisposeException("outBufferPtr", ex));
                    }
                    finally
                    {
                        this.outBufferPtr = IntPtr.Zero;
                    }
                }
            }
        }
        #endregion
    }
}
