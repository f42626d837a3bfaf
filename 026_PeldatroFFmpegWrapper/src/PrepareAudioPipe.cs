/*
 * Turns incoming audio frames into output frames in one of two ways: it copies them unchanged when
 * the input and output codec and sample rate match, and otherwise it decodes them, resamples them
 * if needed and re-encodes them. PrepareFrame does the work. It decodes one input chunk, resamples
 * it when the rates differ, appends the PCM to an unmanaged byte queue and encodes as many whole
 * encoder frames as the queue holds, keeping any remainder for the next call. Results go into one
 * of two EncodedFramesBuffer objects that alternate between calls, and EncodedFrames exposes the
 * one filled by the last successful call. ReInit rebuilds only the parts whose parameters changed,
 * and Dispose releases every resource, publishing release errors instead of throwing them.
 */
using System;
using System.Text;

namespace Peldatro.FFmpegWrapper
{
    /// <summary>
    /// <b>Audio stream's preparation pipeline</b>,
    /// include <see cref="AudioDecoder">Audio decoder (if needed)</see>, 
    /// <see cref="AudioResampler">Audio resampler (if needed)</see> and 
    /// <see cref="AudioEncoder">Encoder</see>
    /// </summary>
    public class PrepareAudioPipe : IDisposable
    {
        /// <summary>
        /// Preparation pipe parameters setted at initialization
        /// </summary>
        public PrepareAudioPipeParameters PipeParameters
        {
            get
            {
                return pipeParameters;
            }
        }

        /// <summary>
        /// Estimated duration of an encoded frame, in milliseconds
        /// </summary>
        public Int32 EncodedFrameDuration
        {
            // Set when the encoder is built, from integer frames per second; in pass-through it is
            // filled on the first frame by GetFrameDuration, and zero means not yet known.
            get
            {
                return this.encodedFrameDuration;
            }
        }

        /// <summary>
        /// Codec ID for input frames
        /// </summary>
        public FFmpeg52.CodecID InputCodecID
        {
            get
            {
                return pipeParameters.inCodecId;
            }
        }

        /// <summary>
        /// Codec ID for output frames
        /// </summary>
        public FFmpeg52.CodecID OutputCodecID
        {
            get
            {
                return pipeParameters.outCodecId;
            }
        }

        /// <summary>
        /// Returns a time stamp, otherwise returns <see cref="Int64.MinValue"/>
        /// </summary>
        public Int64 CurrentTimestamp
        {
            // Each read advances the stamp by one encoder frame on a 90 kHz clock, so reading it
            // has a side effect and the first read already returns one frame's worth, not zero. It
            // returns Int64.MinValue when there is no encoder (pass-through) or the frame size is
            // not yet known.
            get
            {
                Int64 ts = Int64.MinValue;
                if (encoder != null && this.EncoderSamplesPerFrame > 1)
                {
                    // A zero denominator means not yet started, or reset by ReInit; starting the
                    // remainder at half the denominator rounds each step to the nearest tick. Only
                    // num and den are reset here, so val carries on from its last value after a
                    // ReInit.
                    if (this.fractionalNumber.den == 0)
                    {
                        this.fractionalNumber.den = pipeParameters.outSamplesPerSec;
                        this.fractionalNumber.num = this.fractionalNumber.den / 2;
                    }
                    // Ticks for one frame are 90000 * samples / rate, kept as an integer part plus
                    // a remainder so no drift builds up. Example at 48000 Hz with 1024 samples:
                    // 24000 + 92,160,000 = 92,184,000, so val grows by 1920 and the remainder
                    // returns to 24000.
                    fractionalNumber.num += 90000 * this.EncoderSamplesPerFrame;
                    this.fractionalNumber.val += this.fractionalNumber.num / this.fractionalNumber.den;
                    this.fractionalNumber.num = this.fractionalNumber.num % this.fractionalNumber.den;
                    ts = this.fractionalNumber.val;
                }
                return ts;
            }
        }

        /// <summary>
        /// Frames encoded at the last successful call of <see cref="PrepareFrame"/>, else return <b>null</b>
        /// </summary>
        public EncodedFramesBuffer EncodedFrames
        {
            // The index is -1 after a failed or throwing PrepareFrame and after ReInit, so null
            // then means there is no valid result.
            get
            {
                return this.readyEncodedFramesBufferNumber != -1 ? this.encodedFramesBuffers[this.readyEncodedFramesBufferNumber] : null;
            }
        }

        /// <summary>
        /// Number of samples per encoder's frame
        /// </summary>
        public Int32 EncoderSamplesPerFrame { get; private set; }

        /// <summary>
        /// Required length of the encoded frame
        /// </summary>
        public Int32 RequiredFrameLength
        {
            get
            {
                return requiredFrameLength;
            }
            // The value is stored as well as pushed into any existing buffers, so buffers that
            // ReInit creates later can be given the same length.
            set
            {
                requiredFrameLength = value;

                if (this.encodedFramesBuffers != null)
                {
                    for (var i = 0; i < this.encodedFramesBuffers.Length; i++)
                    {
                        this.encodedFramesBuffers[i].RequiredFrameLength = requiredFrameLength;
                    }
                }
            }
        }

        /// <summary>
        /// Bits per sample of the output file
        /// </summary>
        public Int32 EncoderBitsPerSample { get; private set; }

        /// <summary>
        /// Counter of initialized pipelines
        /// </summary>
        public static Int64 createdPrepareAudioPipeCounter = 0;

        /// <summary>
        /// Counter of disposed pipelines
        /// </summary>
        public static Int64 disposedPrepareAudioPipeCounter = 0;

        /// <summary>
        /// AVCodecContext.extradata for the encoded frames
        /// </summary>
        public Byte[] EncoderExtraData
        {
            get
            {
                return this.encoder != null ? this.encoder.CodecExtraData : null;
            }
        }

        /// <summary>
        /// AVSampleFormat for the encoded frames
        /// </summary>
        public FFmpeg52.AVSampleFormat EncoderSampleFormat
        {
            get
            {
                return this.encoder != null ? this.encoder.SampleFormat : FFmpeg52.AVSampleFormat.AV_SAMPLE_FMT_NONE;
            }
        }

        /// <summary>
        /// Initialization of audio stream's preparation pipeline
        /// </summary>
        /// <param name="pipeParameters">Init parameters</param>
        public PrepareAudioPipe(PrepareAudioPipeParameters pipeParameters)
        {
            // Transcoding is chosen when either the codec or the sample rate differs. With the
            // same codec but different rates, the audio is still decoded, resampled and
            // re-encoded.
            this.pipeParameters = pipeParameters;
            if (pipeParameters.inCodecId != pipeParameters.outCodecId
                || pipeParameters.inSamplesPerSec != pipeParameters.outSamplesPerSec)
            {
                // Initialization of the decoder
                try
                {
                    decoder = new AudioDecoder(pipeParameters.inCodecId, pipeParameters.inStreamInfo.GetWaveFormat());
                    log.Debug(String.Format(Messages.Log_AudioDecoderCreated, pipeParameters.PipeName, Enum.GetName(typeof(FFmpeg52.CodecID), pipeParameters.inCodecId)));
                }
                catch (Exception ex)
                {
                    // Dispose releases whatever was already built before the wrapped exception
                    // leaves the constructor. The encoder and resampler steps below follow the
                    // same pattern.
                    this.Dispose();
                    throw new PrepareAudioPipeInitException(ex);
                }
                // Initialization of the encoder
                try
                {
                    encoder = new AudioEncoder(pipeParameters.outCodecId, (int)pipeParameters.outBitrate, pipeParameters.outSamplesPerSec, pipeParameters.outChannels);
                    log.Debug(String.Format(Messages.Log_AudioEncoderCreated, pipeParameters.PipeName, Enum.GetName(typeof(FFmpeg52.CodecID), pipeParameters.outCodecId)));

                    // Get bits per sample for encoder
                    this.EncoderBitsPerSample = FFmpeg52.av_get_bits_per_sample_fmt(encoder.SampleFormat != FFmpeg52.AVSampleFormat.AV_SAMPLE_FMT_NONE ? encoder.SampleFormat : FFmpeg52.AVSampleFormat.AV_SAMPLE_FMT_S16);

                    // Worked case: a FrameSize of 1024 at 48000 Hz gives 46 frames per second and
                    // 1000 / 46 = 21 ms. A FrameSize of 0 divides by 1, giving 48000 frames per
                    // second and a duration of 0, which PrepareFrame later handles by deriving the
                    // frame size from decoded data.
                    this.EncoderSamplesPerFrame = encoder.FrameSize;
                    Int32 framesInSecond = pipeParameters.outSamplesPerSec / (this.EncoderSamplesPerFrame > 0 ? this.EncoderSamplesPerFrame : 1);
                    this.encodedFrameDuration = framesInSecond > 0 ? 1000 / framesInSecond : 1;

                    //creates buffers to encoded frames
                    CreateEncodedFramesBuffers(encoder);
                }
                catch (Exception ex)
                {
                    this.Dispose();
                    throw new PrepareAudioPipeInitException(ex);
                }
                // Initialization of the resampler
                if (pipeParameters.inSamplesPerSec != pipeParameters.outSamplesPerSec)
                {
                    try
                    {
                        // The resampler exists only when the rates differ; with equal rates,
                        // decoded PCM goes straight to the encoder.
                        resampler = new AudioResampler(pipeParameters.inChannels, pipeParameters.outChannels, pipeParameters.inSamplesPerSec, pipeParameters.outSamplesPerSec);

                        log.Debug(String.Format(Messages.Log_AudioResamplerCreated, pipeParameters.PipeName, pipeParameters.inSamplesPerSec, pipeParameters.outSamplesPerSec));
                    }
                    catch (Exception ex)
                    {
                        this.Dispose();
                        throw new PrepareAudioPipeInitException(ex);
                    }
                }
                // Scratch buffer that receives one encoder frame's worth of bytes from the queue
                // on each encode step; it is only needed on the transcoding path.
                this.bufferPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(AUDIO_BUFFER_SIZE);
            }

            // In pass-through no encoder exists, so the buffers are built with a null encoder,
            // which turns off padding of short frames.
            if (this.encodedFramesBuffers == null)
            {
                CreateEncodedFramesBuffers(null);
            }
        }

        /// <summary>
        /// creates the encoded frames buffer
        /// </summary>
        private void CreateEncodedFramesBuffers(AudioEncoder encoder)
        {
            // Two buffers let the result of one call stay readable through EncodedFrames while the
            // next call fills the other.
            encodedFramesBuffers = new EncodedFramesBuffer[]{ new EncodedFramesBuffer(encoder),
                                                              new EncodedFramesBuffer(encoder) };
        }

        /// <summary>
        /// Processing input frame of the audio stream or buffer of frames <br />
        /// The result is available through <see cref="EncodedFrames"/> after each call
        /// </summary>
        /// <param name="inFramePtr">Pointer to the frame buffer</param>
        /// <param name="inFrameLength">Frame length</param>
        /// <returns>Success (true), failure (false)</returns>
        public Boolean PrepareFrame(IntPtr inFramePtr, Int32 inFrameLength)
        {
            // Holding the codec lock keeps PrepareFrame, ReInit and the codec part of Dispose from
            // running at the same time.
            lock (this.syncCodecObject)
            {
                // Picks buffer 1 only when buffer 0 holds the published result, otherwise buffer
                // 0. Successful calls therefore alternate 0, 1, 0, and the next call after a
                // failure starts again at 0.
                Int32 idx = readyEncodedFramesBufferNumber != -1 && readyEncodedFramesBufferNumber == 0 ? 1 : 0;

                var encFrBuff = this.encodedFramesBuffers[idx];
                encFrBuff.Clear();

                Boolean bRes = false;
                // A null pointer or non-positive length skips all work; the call returns false and
                // EncodedFrames becomes null.
                if (inFramePtr != IntPtr.Zero && inFrameLength > 0)
                {
                    lock (isDisposed)
                    {
                        // Once Dispose has started, no more work is done on codecs that may
                        // already be released.
                        if (((Boolean)isDisposed))
                            return false;
                        try
                        {
                            if (this.decoder != null)
                            {
                                // If a decoder exists but the encoder is missing, nothing is
                                // decoded and the call returns false.
                                if (this.encoder != null)
                                {
                                    Int32 decFrameLength = 0;
                                    Int32 retries = 0;
                                    IntPtr decBufferPtr = IntPtr.Zero;
                                    // Decode
                                    Exception ex = null;
                                    // At most two decode attempts per call. A failed first attempt
                                    // may recreate the decoder once for the whole life of the
                                    // pipe, because isDecoderErrorRecreated is never reset, even
                                    // by ReInit.
                                    for (; !bRes && retries < 2; retries++)
                                    {
                                        try
                                        {
                                            decBufferPtr = decoder.DecodeFrame(inFramePtr, inFrameLength, out decFrameLength);
                                            bRes = decBufferPtr != IntPtr.Zero && decFrameLength > 0;
                                        }
                                        catch (System.Threading.ThreadAbortException)
                                        {
                                            // Thread aborts are rethrown unchanged, not counted as
                                            // decode failures.
                                            throw;
                                        }
                                        catch (Exception exi)
                                        {
                                            ex = exi;
                                        }
                                        if (!bRes && !this.isDecoderErrorRecreated)
                                        {
                                            this.isDecoderErrorRecreated = true;
                                            if (log.IsDebugEnabled)
                                                log.Error(String.Format(Messages.Log_AudioDecoderRecreateByError, this.pipeParameters.PipeName));
                                            // Recreate decoder
                                            try
                                            {
                                                // Errors from releasing the broken decoder are
                                                // ignored, and the field is cleared even then, so a
                                                // failing Dispose cannot stop the replacement from
                                                // being built.
                                                this.decoder.Dispose();
                                            }
                                            catch (System.Threading.ThreadAbortException)
                                            {
                                                throw;
                                            }
                                            catch { }
                                            finally
                                            {
                                                this.decoder = null;
                                            }
                                            this.decoder = new AudioDecoder(this.pipeParameters.inCodecId, this.pipeParameters.inStreamInfo.GetWaveFormat());
                                            // The error from the first attempt is dropped because
                                            // the second attempt runs on the fresh decoder. Only
                                            // an exception from the last attempt made reaches the
                                            // throw below.
                                            ex = null;
                                        }
                                    }

                                    // This exception is caught by the outer handler, which clears
                                    // the published result and wraps it in
                                    // PrepareAudioPipeException.
                                    if (ex != null)
                                        throw ex;

                                    // Resample
                                    if (bRes)
                                    {
                                        if (resampler != null)
                                        {
                                            Int32 resFrameLength = 0;
                                            // On success the resampled buffer replaces the decoded
                                            // one for the encoding stage. On failure bRes turns
                                            // false and the encoding step is skipped for this
                                            // call.
                                            IntPtr pResFrame = resampler.ResampleFrame(decBufferPtr, decFrameLength, out resFrameLength);
                                            bRes = pResFrame != IntPtr.Zero && resFrameLength > 0;
                                            if (bRes)
                                            {
                                                decBufferPtr = pResFrame;
                                                decFrameLength = resFrameLength;
                                            }
                                        }

                                        if (bRes)
                                        {
                                            // Decoded chunks seldom match the encoder's frame
                                            // size, so bytes build up here and whatever is shorter
                                            // than one encoder frame waits for the next call.
                                            this.audioQueue.Write(decBufferPtr, decFrameLength);

                                            IntPtr encBufferPtr = IntPtr.Zero;
                                            Int32 encFrameLength = 0;
                                            Int32 read = 0;

                                            // When the encoder did not report a frame size, the
                                            // size of the first decoded chunk is used instead.
                                            // Example: 4096 bytes of 16-bit stereo gives 4096 * 8
                                            // / (16 * 2) = 1024 samples.
                                            if (this.EncoderSamplesPerFrame <= 1)
                                            {
                                                this.EncoderSamplesPerFrame = decFrameLength * 8 / (this.EncoderBitsPerSample * encoder.Channels);
                                            }

                                            // Bytes in one encoder frame: 1024 samples * 16 / 8 *
                                            // 2 channels = 4096 bytes.
                                            Int32 requiredInputFrameLength = this.EncoderSamplesPerFrame * this.EncoderBitsPerSample / 8 * encoder.Channels;

                                            // encode frame
                                            while (this.audioQueue.Length >= requiredInputFrameLength)
                                            {
                                                read = this.audioQueue.Read(this.bufferPtr, requiredInputFrameLength);

                                                encBufferPtr = encoder.EncodeFrame(this.bufferPtr, read, out encFrameLength);

                                                // An encode step with no output is skipped, so the
                                                // buffer may hold fewer frames than the number of
                                                // chunks read.
                                                if (encBufferPtr != IntPtr.Zero && encFrameLength > 0)
                                                {
                                                    encFrBuff.AddFrame(encBufferPtr, encFrameLength);
                                                }
                                            }
                                        }
                                        else if (log.IsDebugEnabled)
                                        {
                                            log.Error(String.Format(Messages.Log_EncodedAudioFrameMissing, this.pipeParameters.PipeName));
                                        }
                                    }
                                    else if (log.IsDebugEnabled)
                                    {
                                        log.Error(String.Format(Messages.Log_DecodedAudioFrameMissing, this.pipeParameters.PipeName));
                                    }
                                }
                            }
                            else
                            {
                                // Pass-through copies the input as one frame. Its duration is
                                // estimated from the input length only while no duration is known
                                // yet; after that the first value is kept.
                                encFrBuff.AddFrame(inFramePtr, inFrameLength);
                                encodedFrameDuration = GetFrameDuration(inFrameLength);
                                bRes = true;
                            }
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // Clearing the index first means EncodedFrames returns null and does
                            // not point at the half-filled buffer.
                            readyEncodedFramesBufferNumber = -1;
                            throw new PrepareAudioPipeException(ex);
                        }
                    }
                }

                lock (this.syncObject)
                {
                    // A false result also unpublishes the previous buffer, so EncodedFrames is
                    // null after any failed call.
                    readyEncodedFramesBufferNumber = bRes ? idx : -1;
                }
                return bRes;
            }
        }

        /// <summary>
        /// Reinitializes the pipe with new parameters
        /// </summary>
        /// <param name="prepareAudioPipeParameters">New parameters</param>
        public void ReInit(PrepareAudioPipeParameters prepareAudioPipeParameters)
        {
            lock (this.syncCodecObject)
            {
                log.Debug(Messages.Log_AudioPipeReinit);
                // Uses the same rule as the constructor for choosing between transcoding and
                // pass-through.
                if (prepareAudioPipeParameters.inCodecId != prepareAudioPipeParameters.outCodecId
                    || prepareAudioPipeParameters.inSamplesPerSec != prepareAudioPipeParameters.outSamplesPerSec)
                {
                    log.Debug(String.Format(Messages.Log_AudioFormatsNotMatch,Enum.GetName(typeof(FFmpeg52.CodecID), prepareAudioPipeParameters.inCodecId), Enum.GetName(typeof(FFmpeg52.CodecID), prepareAudioPipeParameters.outCodecId)));
                    // Codecs are rebuilt only when missing or when their own codec id differs from
                    // the current parameters; a change of other fields alone leaves them as they are.
                    if (prepareAudioPipeParameters.inCodecId != this.pipeParameters.inCodecId || this.decoder == null)
                    {
                        try
                        {
                            if (this.decoder != null)
                                decoder.Dispose();
                            // A decoder creation failure leaves the pipe without a decoder, but
                            // unlike the constructor it does not dispose the pipe.
                            decoder = new AudioDecoder(prepareAudioPipeParameters.inCodecId, prepareAudioPipeParameters.inStreamInfo.GetWaveFormat());
                        }
                        catch (Exception ex)
                        {
                            throw new PrepareAudioPipeInitException(ex);
                        }
                        log.Debug(Messages.Log_AudioDecoderRecreated);
                    }
                    else
                    {
                        log.Debug(Messages.Log_AudioDecoderNotRecreated);
                    }
                    if (prepareAudioPipeParameters.outCodecId != this.pipeParameters.outCodecId || this.encoder == null)
                    {
                        try
                        {
                            if (this.encoder != null)
                                this.encoder.Dispose();

                            // A new encoder also needs new bit depth, frame size and duration
                            // values, worked out the same way as in the constructor.
                            this.encoder = new AudioEncoder(prepareAudioPipeParameters.outCodecId, (Int32)prepareAudioPipeParameters.outBitrate, prepareAudioPipeParameters.outSamplesPerSec, prepareAudioPipeParameters.outChannels);

                            // Get bits per sample for encoder
                            this.EncoderBitsPerSample = FFmpeg52.av_get_bits_per_sample_fmt(encoder.SampleFormat != FFmpeg52.AVSampleFormat.AV_SAMPLE_FMT_NONE ? this.encoder.SampleFormat : FFmpeg52.AVSampleFormat.AV_SAMPLE_FMT_S16);

                            this.EncoderSamplesPerFrame = encoder.FrameSize;
                            Int32 framesInSecond = prepareAudioPipeParameters.outSamplesPerSec / (this.EncoderSamplesPerFrame > 0 ? this.EncoderSamplesPerFrame : 1);
                            this.encodedFrameDuration = framesInSecond > 0 ? 1000 / framesInSecond : 1;
                        }
                        catch (Exception ex)
                        {
                            throw new PrepareAudioPipeInitException(ex);
                        }
                        log.Debug(Messages.Log_AudioEncoderRecreated);
                    }
                    else
                    {
                        log.Debug(Messages.Log_AudioEncoderNotRecreated);
                    }
                }
                else
                {
                    log.Debug(String.Format(Messages.Log_AudioFormatsMatch, Enum.GetName(typeof(FFmpeg52.CodecID), prepareAudioPipeParameters.inCodecId)));
                    // Matching codecs and rates switch the pipe to pass-through, so both codecs are
                    // released.
                    if (this.decoder != null)
                    {
                        // The fields are cleared after disposal so that a later ReInit back to
                        // transcoding sees them as missing and rebuilds both.
                        this.decoder.Dispose();
                        this.decoder = null;
                    }
                    if (this.encoder != null)
                    {
                        this.encoder.Dispose();
                        this.encoder = null;
                    }
                }
                if (prepareAudioPipeParameters.inSamplesPerSec != prepareAudioPipeParameters.outSamplesPerSec)
                {
                    log.Debug(String.Format(Messages.Log_AudioSPSNotMatch, prepareAudioPipeParameters.inSamplesPerSec, prepareAudioPipeParameters.outSamplesPerSec));
                    // Compared against the previous parameters, so a change that affects only the
                    // channel counts keeps the existing resampler.
                    if (prepareAudioPipeParameters.inSamplesPerSec != this.pipeParameters.inSamplesPerSec
                        || prepareAudioPipeParameters.outSamplesPerSec != this.pipeParameters.outSamplesPerSec)
                    {
                        try
                        {
                            if (this.resampler != null)
                                this.resampler.Dispose();
                            this.resampler = new AudioResampler(prepareAudioPipeParameters.inChannels, prepareAudioPipeParameters.outChannels, prepareAudioPipeParameters.inSamplesPerSec, prepareAudioPipeParameters.outSamplesPerSec);
                        }
                        catch (Exception ex)
                        {
                            // A resampler failure disposes the whole pipe before throwing, unlike
                            // decoder and encoder failures in this method.
                            this.Dispose();
                            throw new PrepareAudioPipeInitException(ex);
                        }
                        log.Debug(Messages.Log_AudioResamplerRecreated);
                    }
                    else
                    {
                        log.Debug(Messages.Log_AudioResamplerNotRecreated);
                    }
                }
                else
                {
                    log.Debug(String.Format(Messages.Log_AudioSPSMatch, prepareAudioPipeParameters.inSamplesPerSec));
                    if (this.resampler != null)
                    {
                        this.resampler.Dispose();
                        this.resampler = null;
                    }
                }
                // Stored before the buffers are rebuilt, so later comparisons and GetFrameDuration
                // use the new values.
                this.pipeParameters = prepareAudioPipeParameters;
                // Allocates the scratch buffer when a pipe built for pass-through now transcodes.
                if (this.encoder != null && this.bufferPtr == IntPtr.Zero)
                    this.bufferPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(AUDIO_BUFFER_SIZE);
                // Fresh buffers are tied to the current encoder, which is null in pass-through.
                // Setting RequiredFrameLength to itself copies the stored length into the new
                // buffers.
                CreateEncodedFramesBuffers(this.encoder);
                this.RequiredFrameLength = this.requiredFrameLength;
                this.fractionalNumber.den = 0;
                // The timestamp denominator is reset for the new output rate, and no result stays
                // published across a reinitialization.
                this.readyEncodedFramesBufferNumber = -1;
            }
        }

        /// <summary>
        /// Returns <see cref="PrepareAudioPipe.EncodedFrameDuration"/> if it is possible, otherwise returns an estimated value
        /// </summary>
        /// <param name="inFrameLength"></param>
        /// <returns></returns>
        public Int32 GetFrameDuration(Int32 inFrameLength)
        {
            // Once a positive duration exists it is always returned, whatever the frame length.
            if (this.EncodedFrameDuration > 0)
                return this.EncodedFrameDuration;
            else if (this.pipeParameters != null && this.pipeParameters.inStreamInfo != null)
            {
                // Example: 44100 Hz, 16 bits, 2 channels gives 176400 bytes per second, so a
                // 4096-byte frame comes to 4096 * 1000 / 176400 = 23 ms. Missing or zero stream
                // values give 0.
                Int32 bytesPerSecond = pipeParameters.inStreamInfo.AudioSamplesPerSec * pipeParameters.inStreamInfo.AudioBitsPerSample * pipeParameters.inStreamInfo.AudioChannels / 8;
                return bytesPerSecond <= 0 ? 0 
                    : inFrameLength * 1000 / bytesPerSecond;
            }
            return 0;
        }

        /// <summary>
        /// Pipe disposal
        /// </summary>
        public void Dispose()
        {
            // A quick check without the lock, then a second check under it, so only one caller
            // goes on to release resources.
            if ((Boolean)this.isDisposed)
                return;

            lock (this.isDisposed)
            {
                if ((Boolean)this.isDisposed)
                    return;
                this.isDisposed = true;
            }
            // Codecs are released under the codec lock so that a PrepareFrame call in progress
            // finishes before its decoder or encoder goes away.
            lock (this.syncCodecObject)
            {
                if (this.decoder != null)
                {
                    try
                    {
                        this.decoder.Dispose();
                    }
                    catch (System.Threading.ThreadAbortException) { }
                    catch (Exception ex)
                    {
                        // Each release error is published instead of thrown, so later resources
                        // are still freed and the field is always cleared.
                        Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new PrepareAudioPipeDisposeException("decoder", ex));
                    }
                    finally
                    {
                        this.decoder = null;
                    }
                }
                if (this.encoder != null)
                {
                    try
                    {
                        this.encoder.Dispose();
                    }
                    catch (System.Threading.ThreadAbortException) { }
                    catch (Exception ex) 
                    {
                        Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new PrepareAudioPipeDisposeException("encoder", ex));
                    }
                    finally
                    {
                        this.encoder = null;
                    }
                }
            }
            if (this.resampler != null)
            {
                try
                {
                    this.resampler.Dispose();
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (Exception ex)
                {
                    Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new PrepareAudioPipeDisposeException("resampler", ex));
                }
                finally
                {
                    this.resampler = null;
                }
            }

            try
            {
                // This also runs in pass-through when no buffer was allocated; FreeHGlobal does
                // nothing with IntPtr.Zero.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(this.bufferPtr);
            }
            catch (Exception ex)
            {
                Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new PrepareAudioPipeDisposeException("bufferPtr", ex));
            }
            finally
            {
                this.bufferPtr = IntPtr.Zero;
            }

            if (this.audioQueue != null)
            {
                try
                {
                    this.audioQueue.Dispose();
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (Exception ex)
                {
                    Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new PrepareAudioPipeDisposeException("audioQueue", ex));
                }
                finally
                {
                    this.audioQueue = null;
                }
            }
            // Dropping the buffers means their Content arrays are no longer held by the pipe.
            this.encodedFramesBuffers = null;
        }

        /// <summary> Size of the unmanaged buffer for encoder input </summary>
        private const Int32 AUDIO_BUFFER_SIZE = 384000;

        /// <summary>
        /// Unmanaged FIFO of decoded PCM bytes waiting to be encoded; it lives across calls, and
        /// ReInit does not touch it.
        /// </summary>
        VideoSource.UnmanagedByteQueue audioQueue = new VideoSource.UnmanagedByteQueue(0);
        Int32 encodedFrameDuration = 0;
        IntPtr bufferPtr = IntPtr.Zero;

        /// <summary>
        /// Boxed Boolean that serves as both the disposed flag and the lock for that flag.
        /// </summary>
        Object isDisposed = false;

        /// <summary> PrepareAudioPipe logger </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(PrepareAudioPipe));

        /// <summary> Preparation pipe parameters setted at initialization </summary>
        private PrepareAudioPipeParameters pipeParameters;
        /// <summary> Decoder, <b>if needed</b>, <b>null</b> otherwise </summary>
        private AudioDecoder decoder;
        /// <summary> Resampler, <b>if needed</b>, <b>null</b> otherwise </summary>
        private AudioResampler resampler;
        /// <summary> Encoder </summary>
        private AudioEncoder encoder;
        /// <summary> Object lock object for critical sections </summary>
        private Object syncObject = new Object();
        /// <summary> Sync object for frame preparation critical sections </summary>
        private Object syncCodecObject = new Object();
        /// <summary> Output timestamp (90 kHz clock) </summary>
        private FFmpeg52.AVFrac fractionalNumber;
        /// <summary> Required length of the encoded frame</summary>
        private Int32 requiredFrameLength = 0;

        /// <summary>buffers for encoded frames</summary>
        private PrepareAudioPipe.EncodedFramesBuffer[] encodedFramesBuffers;

        /// <summary>number of frames buffer with frames encoded</summary>
        private Int32 readyEncodedFramesBufferNumber = -1;

        /// <summary>flag about recreated decoder due errors</summary>
        private Boolean isDecoderErrorRecreated = false;

        /// <summary>
        /// create and manage buffers to encoded frames
        /// </summary>
        public class EncodedFramesBuffer
        {
            // encoder
            private AudioEncoder encoder;

            /// <summary>
            /// Buffer with encoded frames
            /// </summary>
            public Byte[] Content { get; private set; }

            /// <summary>
            /// number of frames existing in buffer
            /// </summary>
            public Int32 FramesCount { get; private set; }

            /// <summary>
            /// array of offset's and frame's length properties
            /// [a, 0] = where begin
            /// [a, 1] = length
            /// </summary>
            public Int32[,] Frames { get; private set; }

            /// <summary>
            /// Required length of the encoded frame
            /// </summary>
            public Int32 RequiredFrameLength { get; set; }

            /// <summary>
            /// Initialization of EncodedFramesBuffer
            /// </summary>
            /// <param name="encoder">AudioEncoder used to encode this frames</param>
            public EncodedFramesBuffer(AudioEncoder encoder)
            {
                // The encoder is used only to pad frames shorter than RequiredFrameLength; with a
                // null encoder, short frames are left unpadded.
                this.encoder = encoder;
                this.FramesCount = 0;
                // sets 10 frames size in Frames
                this.Frames = new Int32[10, 2];
            }

            /// <summary>
            /// Includes new frame in buffer
            /// </summary>
            /// <param name="framePtr"> buffer with frame data </param>
            /// <param name="framelength"> length of frame </param>
            public void AddFrame(IntPtr framePtr, Int32 framelength)
            {
                // Frames longer than the required length are logged and cut to that length, so
                // each slot holds exactly RequiredFrameLength bytes when it is set.
                if (this.RequiredFrameLength > 0 && framelength > this.RequiredFrameLength)
                {
                    log.Error(String.Format(Messages.Log_InsufficientAudioFrameLength, framelength, this.RequiredFrameLength));
                    framelength = this.RequiredFrameLength;
                }
                // Creates content buffer
                Int32 begin = this.FramesCount > 0 ? this.Frames[(this.FramesCount - 1), 0] + this.Frames[(this.FramesCount - 1), 1] : 0;
                Int32 flen = this.RequiredFrameLength > 0 ? this.RequiredFrameLength : framelength;
                Int32 length = begin + flen;
                // Content only grows and is kept across Clear calls, so it may be longer than the
                // frames in use; readers should use the offsets in Frames.
                if (this.Content == null)
                {
                    this.Content = new Byte[length];
                }
                else if (this.Content.Length < length)
                {
                    Byte[] content = this.Content;
                    Array.Resize(ref content, length);
                    this.Content = content;
                }
                // Copies new frame in buffer
                System.Runtime.InteropServices.Marshal.Copy(framePtr, this.Content, begin, framelength);

                // Example: RequiredFrameLength 200 and a 150-byte frame at offset 0 leave 50 bytes
                // that the encoder fills, with the slot end at 200 and the last copied byte at
                // 149.
                if (framelength < flen && encoder != null)
                {
                    encoder.FillEmptyFrame(this.Content, length, begin + framelength - 1);
                }

                // Sets frame properties
                this.Frames[this.FramesCount, 0] = begin;
                // The recorded length is the slot length, which includes any padding, not the
                // number of bytes copied.
                this.Frames[this.FramesCount, 1] = flen;

                this.FramesCount++;
            }

            /// <summary>
            /// Clears frame buffer
            /// </summary>
            public void Clear()
            {
                // Only the count is reset; Content and the Frames table are reused, and the next
                // AddFrame writes from offset 0 again.
                this.FramesCount = 0;
            }
        }
    }
}
