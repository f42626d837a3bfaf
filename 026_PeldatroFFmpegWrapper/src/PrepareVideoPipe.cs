/*
 * Turns incoming compressed video frames into frames ready for output, either passing them through
 * unchanged or decoding and re-encoding them to another codec, resolution or bitrate. The
 * constructor and ReInit decide from the parameters whether a decoder and encoder are needed;
 * PrepareFrame then routes each frame through them, retries or rebuilds the encoder on errors,
 * stores the resulting pointer, length and keyframe flag, and advances a 90 kHz timestamp. Codec
 * work is serialized per instance by one lock and the published output by another, and optionally
 * across all instances by a shared event. Dispose releases the coders and the unmanaged input
 * buffer.
 */
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.DifferentPublishExceptions;

using Peldatro.CameraStream; 

namespace Peldatro.FFmpegWrapper
{
    /// <summary>
    /// A pipe with neither decoder nor encoder works in pass-through mode. When both exist, each
    /// frame is decoded, scaled if needed, and encoded again.
    /// </summary>
    public class PrepareVideoPipe : IDisposable
    {
        #region Constants
        public const int CLOCK_RATE_DEFAULT = 90000;        // H.264 clock frequency
        #endregion



        #region Statics

        /// <summary>
        /// One logger shared by all instances, named after this class.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Starts signalled, so the first waiter gets through. When IsEncodingBlockEnabled is set,
        /// it lets only one pipe in the process encode at a time. Auto-reset hands the signal to
        /// exactly one waiter per Set.
        /// </summary>
        private static System.Threading.AutoResetEvent encodingLock = new System.Threading.AutoResetEvent(true);
        #endregion


        #region Statistics

        public static long createdPrepareVideoPipeCounter = 0;
        public static long disposedPrepareVideoPipeCounter = 0;
        #endregion


        #region Fields

        /// <summary>
        /// Boxed bool read by Reset, PrepareFrame and Dispose. Once true, those calls do no more
        /// codec work.
        /// </summary>
        private object isDisposed = false;

        // Main properties
        private PrepareVideoPipeParameters pipeParameters;

        // Inner objects
        private VideoDecoder decoder;
        /// <summary>
        /// Can be null while a decoder exists, for example after a failed rebuild in
        /// RecreateCoderByError. PrepareFrame then produces no frame and returns false.
        /// </summary>
        private VideoEncoder encoder;

        // Transcoding support
        private IntPtr inFramePtr = IntPtr.Zero;    // Unmanaged buffer for input frame
        /// <summary>
        /// Only ever grows, so the buffer is reallocated only when a larger frame arrives.
        /// </summary>
        private int inFrameMaxLength = 0;           // Size of buffer for input frame
        /// <summary>
        /// Chooses between the scaled decode path, which yields one frame pointer, and the unscaled
        /// path, which yields plane pointers and line sizes.
        /// </summary>
        private bool isResolutionResized = false;   // Flag of needing of resolution resizing
        /// <summary>
        /// Latches true on the first successfully decoded keyframe and is cleared by Reset and by
        /// decoder recreation. In the code shown it only gates the decoded-frame-missing warning,
        /// so failures before the first keyframe are not logged.
        /// </summary>
        private bool isFirstKeyFrameProcessed = false; // Flag of start from first IDR-frame; keyframes that don't coincide with IDR-frame don't processed

        // Transcoding ready data
        private IntPtr outFramePtr = IntPtr.Zero;   // Unmanaged buffer for encoded output frame
        /// <summary>
        /// Together with outFramePtr and outFrameKey, written only under syncObject so readers
        /// always see one consistent frame.
        /// </summary>
        private int outFrameLength = 0;             // Current length of encode output frame
        private bool outFrameKey = false;           // Current frame keyframe flag

        // For thread safity
        private object syncObject = new object();
        /// <summary>
        /// Held for the whole of Reset, PrepareFrame, ReInit and Dispose, so decoder and encoder
        /// calls never overlap within one pipe.
        /// </summary>
        private object syncCodecObject = new object();

        // Encoder options
        private int coderRecreatingByErrorCounter = 0;  // Encoder recreate counter; eta necessary for excluding of recreation's recursion; must be null for real recreation

        // Timestamp generation
        private long timestamp = 0;                 // H.264 timestamp (ticks per second = 90,000)
        /// <summary>
        /// MinValue marks that no frame has been prepared yet, so the first frame does not advance
        /// the timestamp.
        /// </summary>
        private DateTime previousPrepareTime = DateTime.MinValue;
        private long previousTimestamp = long.MinValue;
        #endregion


        #region Properties

        /// <summary>
        /// Replaced by ReInit, and read without a lock.
        /// </summary>
        public PrepareVideoPipeParameters PipeParameters { get { return this.pipeParameters; } }

        public FFmpeg52.CodecID InputCodecID { get { return this.pipeParameters.inCodecId; } }

        public FFmpeg52.CodecID OutputCodecID { get { return this.pipeParameters.outCodecId; } }

        /// <summary>
        /// In pass-through mode this is the input pointer itself. After the byte-array PrepareFrame
        /// it is the pipe's own input buffer, which the next call overwrites.
        /// </summary>
        public IntPtr OutFramePtr { get { lock (syncObject) { return this.outFramePtr; } } }

        /// <summary>
        /// Copies the current output frame out of unmanaged memory into a new array. It returns
        /// null when no frame has been stored or the stored length is zero.
        /// </summary>
        public byte[] OutFrameContent
        {
            get
            {
                lock (syncObject)
                {
                    if (this.outFrameLength == 0 || this.outFramePtr == IntPtr.Zero)
                    {
                        return null;
                    }

                    byte[] frame = new byte[this.outFrameLength];
                    Marshal.Copy(this.outFramePtr, frame, 0, frame.Length);

                    return frame;
                }
            }
        }

        public int OutFrameLength { get { lock (syncObject) { return this.outFrameLength; } } }

        public bool OutFrameKey { get { lock (syncObject) { return this.outFrameKey; } } }

        /// <summary>
        /// Returns 0 whenever no encoder exists, for example in pass-through mode.
        /// </summary>
        public int GopSize 
        {
            get 
            {
                if (encoder == null)
                {
                    return 0; 
                }
                    
                return encoder.GopSize;
            }
        }

        /// <summary>
        /// Returns null whenever no encoder exists; otherwise it gives the encoder's codec extra
        /// data.
        /// </summary>
        public byte[] EncoderExtraData
        {
            get
            {
                if (this.encoder == null)
                {
                    return null;
                }

                return encoder.CodecExtraData;
            }
        }

        /// <summary>
        /// Turns on waiting on the static encodingLock around each encode attempt.
        /// </summary>
        public bool IsEncodingBlockEnabled { get; set; }

        /// <summary>
        /// Counts 90,000 ticks per second and is advanced only after a successful PrepareFrame.
        /// </summary>
        public long CurrentTimestamp { get { return timestamp; } }

        /// <summary>
        /// Length of one frame in 90 kHz ticks, set once in the constructor. It stays 0 when no
        /// frame rate is known, which turns off duration reduction.
        /// </summary>
        public int ReferenceFrameDuration { get; private set; }

        /// <summary>
        /// When set, the timestamp step between frames is snapped to whole multiples of
        /// ReferenceFrameDuration.
        /// </summary>
        public bool IsReducedToReferenceDurationEnabled { get; set; }

        /// <summary>
        /// When set, frames no longer than StreamStatistic.MinimumVideoFrameSizeLimit skip the
        /// decoder and pass through unchanged.
        /// </summary>
        public bool TransmitEmptyFrames { get; set; }
        #endregion



        #region Constructors

        /// <summary>
        /// Transcoding is set up only if the codecs differ, the resolutions differ, or both
        /// bitrates are known (greater than 0) and differ. Otherwise both coders stay null and
        /// every frame passes through. When the decoder is built, the encoder is built after it. A
        /// failure at either step disposes what was already created and throws
        /// PrepareVideoPipeInitException.
        /// </summary>
        public PrepareVideoPipe(PrepareVideoPipeParameters pipeParameters)
        {
            this.pipeParameters = pipeParameters;

            if (pipeParameters.inCodecId != pipeParameters.outCodecId
                    || pipeParameters.inResolution != pipeParameters.outResolution
                    || (pipeParameters.inStreamInfo.VideoBitrate > 0
                        && pipeParameters.outStreamInfo.VideoBitrate > 0
                        && pipeParameters.inStreamInfo.VideoBitrate != pipeParameters.outStreamInfo.VideoBitrate))
            {
                try 
                {
                    if (log.IsDebugEnabled) 
                    { 
                        log.Debug(string.Format(Messages.Log_VideoDecoderCreated, pipeParameters.PipeName, Environment.NewLine, Enum.GetName(typeof(FFmpeg52.CodecID), pipeParameters.inCodecId), pipeParameters.inResolution.Representation)); 
                    }
                 
                    // The scaler is set up only when the output resolution differs, so the decoder
                    // then delivers frames that are already resized for the encoder.
                    this.decoder = new VideoDecoder(pipeParameters.inCodecId, pipeParameters.inResolution.Width, pipeParameters.inResolution.Height);
                    this.isResolutionResized = pipeParameters.inResolution != pipeParameters.outResolution;
                    if (this.isResolutionResized) 
                    { 
                        decoder.InitSwsScale(pipeParameters.outResolution.Width, pipeParameters.outResolution.Height); 
                    }
                }
                catch (Exception exception)
                {
                    this.Dispose();
                    throw new PrepareVideoPipeInitException(exception);
                }

                try
                {
                    if (log.IsDebugEnabled) 
                    { 
                        log.Debug(string.Format(Messages.Log_VideoEncoderCreated, pipeParameters.PipeName, Environment.NewLine, Enum.GetName(typeof(FFmpeg52.CodecID), pipeParameters.outCodecId), pipeParameters.outResolution.Representation, pipeParameters.outFramerate, pipeParameters.gopGroupSize)); 
                    }

                    // The output stream's bitrate is passed on as an int.
                    this.encoder = new VideoEncoder(pipeParameters.outCodecId, pipeParameters.outResolution.Width, pipeParameters.outResolution.Height, pipeParameters.outFramerate, pipeParameters.gopGroupSize, pipeParameters.isCodecGlobalHeaderUsed, (int)pipeParameters.outStreamInfo.VideoBitrate);
                }
                catch (Exception exception)
                {
                    this.Dispose();
                    throw new PrepareVideoPipeInitException(exception);
                }
            }

            // Uses the output frame rate, or the input rate when the output rate is 0. At 25 fps,
            // 90000 / 25 gives 3600 ticks per frame. The rate is truncated first, so 29.97 becomes
            // 29 and gives 90000 / 29 = 3103.
            float fps = pipeParameters.outStreamInfo.Fps;
            if (fps == 0)
            {
                fps = pipeParameters.inStreamInfo.Fps;
            }
            if (fps > 0)
            {
                ReferenceFrameDuration = PrepareVideoPipe.CLOCK_RATE_DEFAULT / (int)fps;
            }
        }
        #endregion



        #region Methods

        /// <summary>
        /// After Dispose this does nothing. Resetting the decoder also clears the keyframe flag, so
        /// decode-failure warnings stay quiet until the next keyframe decodes.
        /// </summary>
        public void Reset()
        {
            lock (syncCodecObject)
            {
                if (!(bool)isDisposed)
                {
                    lock (isDisposed)
                    {
                        if (this.decoder != null) 
                        { 
                            this.decoder.Reset();
                            this.isFirstKeyFrameProcessed = false;
                        }
                        if (this.encoder != null) { this.encoder.Reset(); }
                    }
                }
            }
        }

        /// <summary>
        /// Copies a managed frame into the pipe's own unmanaged buffer and then runs the pointer
        /// overload with a single encode attempt. The buffer is freed only by Dispose, or when a
        /// larger frame needs a new one.
        /// </summary>
        public bool PrepareFrame(byte[] inFrame, int inFrameLength, bool inIskeyFrame)
        {
            lock (syncCodecObject)
            {
                if ((bool)isDisposed) { return false; }

                // Input buffer reallocation
                if (this.inFrameMaxLength < inFrameLength)
                {
                    this.inFrameMaxLength = inFrameLength;
                    if (this.inFramePtr != IntPtr.Zero) { Marshal.FreeHGlobal(this.inFramePtr); }
                    this.inFramePtr = Marshal.AllocHGlobal(this.inFrameMaxLength);
                }

                // Copying of input frame to unmanaged buffer
                Marshal.Copy(inFrame, 0, this.inFramePtr, inFrameLength);

                // In pass-through mode the stored output pointer becomes this internal buffer.
                return this.PrepareFrame(this.inFramePtr, inFrameLength, inIskeyFrame,1);
            }
        }

        /// <summary>
        /// The decoder is skipped when there is none, or when the frame is small and
        /// TransmitEmptyFrames is set. In those cases the input is published as the output
        /// unchanged. Otherwise the frame is decoded and then encoded up to encodeAttemptMaxNumber
        /// + 1 times, with the encoder reset or rebuilt on errors. Results are published only when
        /// a frame is produced; an early return leaves the previous output in place. A null
        /// frameTime or DateTime.MinValue means the current time is used for the timestamp.
        /// </summary>
        public bool PrepareFrame(IntPtr inFramePtr, int inFrameLength, bool inIskeyFrame, int encodeAttemptMaxNumber = 1, DateTime? frameTime = null)
        {
            lock (syncCodecObject)
            {
                bool prepareResult = false;

                // These locals collect the result so the fields change only once the whole call
                // has succeeded.
                int outFrameLength = 0;             // Out length of encode output frame
                bool outFrameKey = false;           // Out frame keyframe flag
                IntPtr outFramePtr = IntPtr.Zero;   // Out unmanaged buffer for encoded output frame

                if (inFramePtr != IntPtr.Zero)
                {
                    lock (isDisposed)
                    {
                        if ((bool)isDisposed) { return false; }

                        try
                        {
                            #region Coder create if need

                            if (this.decoder != null)
                            {
                                // Example: with TransmitEmptyFrames set, a frame whose length is
                                // at or below the limit goes to the pass-through branch below.
                                // Without that flag, every frame is decoded.
                                if (inFrameLength > StreamStatistic.MinimumVideoFrameSizeLimit || !this.TransmitEmptyFrames)
                                {
                                    // If decoding needed

                                    #region Check

                                    if (inFrameLength == 0)
                                    {
                                        log.Warn(string.Format(Messages.Log_ZeroFrameLength, pipeParameters.PipeName));
                                        return false;
                                    }

                                    #endregion


                                    if (this.encoder != null)
                                    {
                                        // If transcoding needed

                                        if (isResolutionResized)
                                        {
                                            #region Decode with resize

                                            int decodedFrameLength = 0;     // Out length of decoder output frame
                                            // Returns the decoded and scaled frame, with its
                                            // length in the out parameter. A zero pointer or a
                                            // zero length counts as a decode failure.
                                            IntPtr decodedFramePtr = decoder.DecodeFrameToPtr(inFramePtr, inFrameLength, inIskeyFrame, out decodedFrameLength);

                                            prepareResult = decodedFramePtr != IntPtr.Zero && decodedFrameLength > 0;
                                            if (!prepareResult)
                                            {
                                                if (inIskeyFrame)
                                                {
                                                    // A keyframe that fails is decoded once more from
                                                    // the same input. Other frames are not retried.
                                                    decodedFramePtr = decoder.DecodeFrameToPtr(inFramePtr, inFrameLength, inIskeyFrame, out decodedFrameLength);

                                                    prepareResult = decodedFramePtr != IntPtr.Zero && decodedFrameLength > 0;
                                                }
                                            }

                                            #endregion

                                            if (prepareResult)
                                            {
                                                // Latches to true once a decoded keyframe has been
                                                // seen and never goes back to false here.
                                                isFirstKeyFrameProcessed = isFirstKeyFrameProcessed ? true : inIskeyFrame;

                                                #region Encode

                                                Exception recreationException = null;
                                                // Attempts run for counter 0 through
                                                // encodeAttemptMaxNumber, so the default of 1 gives
                                                // two attempts. When the maximum is above 1, the
                                                // last attempt first rebuilds the encoder, unless a
                                                // rebuild has already happened since the last reset.
                                                // The loop stops early on a non-zero output pointer
                                                // or on a failed reset or rebuild.
                                                for (int counter = 0; recreationException == null && counter <= encodeAttemptMaxNumber; counter++)
                                                {
                                                    if (counter == encodeAttemptMaxNumber && encodeAttemptMaxNumber > 1)
                                                    {
                                                        if (coderRecreatingByErrorCounter > 0) { break; }

                                                        recreationException = this.RecreateCoderByError();
                                                        if (recreationException != null) { break; }
                                                    }

                                                    // If the shared lock is not free within 1000 ms,
                                                    // this attempt is skipped without encoding. Set is
                                                    // reached only after a wait that succeeded.
                                                    if (!IsEncodingBlockEnabled || encodingLock.WaitOne(1000))
                                                    {
                                                        try
                                                        {
                                                            try
                                                            {
                                                                outFramePtr = encoder.EncodeFrame(decodedFramePtr, out outFrameLength, out outFrameKey);

                                                                if (outFramePtr != IntPtr.Zero)
                                                                {
                                                                    break;
                                                                }
                                                            }
                                                            catch (System.Threading.ThreadAbortException)
                                                            {
                                                                // The finally block below still releases the shared
                                                                // lock before this return completes.
                                                                return false;
                                                            }
                                                            catch (Exception exception)
                                                            {
                                                                // Depending on the attempt index, this resets the
                                                                // encoder and lets the loop try again, rebuilds the
                                                                // encoder, or rethrows. A failed reset or rebuild
                                                                // comes back as an exception and ends the loop.
                                                                recreationException = this.ProcessExceptionByEncode(exception, counter, encodeAttemptMaxNumber);
                                                            }
                                                        }
                                                        finally 
                                                        {
                                                            if (IsEncodingBlockEnabled)
                                                            {
                                                                encodingLock.Set();
                                                            }
                                                        }
                                                    }
                                                }

                                                if (recreationException != null) 
                                                {
                                                    // Any exception thrown here is wrapped in
                                                    // PrepareVideoPipeException by the outer catch.
                                                    throw recreationException;
                                                }

                                                #endregion


                                                if (outFramePtr == IntPtr.Zero)
                                                {
                                                    if (log.IsDebugEnabled) { log.Warn(string.Format(Messages.Log_EncodedVideoFrameMissing, pipeParameters.PipeName)); }
                                                }
                                            }
                                            else if (log.IsDebugEnabled && isFirstKeyFrameProcessed)
                                            {
                                                log.Warn(string.Format(Messages.Log_DecodedVideoFrameMissing, pipeParameters.PipeName));
                                            }
                                        }
                                        else
                                        {
                                            #region Decode without resize

                                            // Setup array of image planes pointers and array of line sizes
                                            IntPtr[] inPlanes = new IntPtr[] { IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero };
                                            // Four plane slots matches a planar picture layout;
                                            // the decoder fills in the pointers and line sizes in
                                            // place.
                                            int[] inLineSizes = new int[] { 0, 0, 0, 0 };

                                            // Decodes at the input resolution and fills the plane
                                            // arrays that the encoder reads next; false means no
                                            // picture came out.
                                            prepareResult = this.decoder.DecodeFrameToPtr(inFramePtr, inFrameLength, inIskeyFrame, ref inPlanes, ref inLineSizes);

                                            #endregion

                                            if (prepareResult)
                                            {
                                                isFirstKeyFrameProcessed = isFirstKeyFrameProcessed ? true : inIskeyFrame;

                                                #region Encode Without Resize

                                                Exception recreationException = null;
                                                // Same attempt, reset and rebuild scheme as the
                                                // scaled path, but here the encoder reads the plane
                                                // pointers directly.
                                                for (int counter = 0; recreationException == null && counter <= encodeAttemptMaxNumber; counter++)
                                                {
                                                    if (counter == encodeAttemptMaxNumber && encodeAttemptMaxNumber > 1)
                                                    {
                                                        if (coderRecreatingByErrorCounter > 0) { break; }

                                                        recreationException = this.RecreateCoderByError();
                                                        if (recreationException != null) { break; }
                                                    }

                                                    if (!IsEncodingBlockEnabled || encodingLock.WaitOne(1000))
                                                    {
                                                        try
                                                        {
                                                            try
                                                            {
                                                                outFramePtr = encoder.EncodeFrame(inPlanes, inLineSizes, out outFrameLength, out outFrameKey);

                                                                if (outFramePtr != IntPtr.Zero)
                                                                {
                                                                    break;
                                                                }
                                                            }
                                                            catch (System.Threading.ThreadAbortException)
                                                            {
                                                                return false;
                                                            }
                                                            catch (Exception exception)
                                                            {
                                                                recreationException = this.ProcessExceptionByEncode(exception, counter, encodeAttemptMaxNumber);
                                                            }
                                                        }
                                                        finally
                                                        {
                                                            if (IsEncodingBlockEnabled)
                                                            {
                                                                encodingLock.Set();
                                                            }
                                                        }
                                                    }
                                                }

                                                if (recreationException != null)
                                                {
                                                    throw recreationException;
                                                }

                                                #endregion


                                                if (outFramePtr == IntPtr.Zero)
                                                {
                                                    if (log.IsDebugEnabled) { log.Warn(string.Format(Messages.Log_EncodedVideoFrameMissing, pipeParameters.PipeName)); }
                                                }
                                            }
                                            else if (log.IsDebugEnabled && isFirstKeyFrameProcessed)
                                            {
                                                log.Warn(string.Format(Messages.Log_DecodedVideoFrameMissing, pipeParameters.PipeName));
                                            }
                                        }

                                        // With an encoder present, success means an encoded frame
                                        // was produced, whatever the decode result was.
                                        prepareResult = outFramePtr != IntPtr.Zero;
                                    }
                                }
                                else
                                {
                                    // If decoding is needless

                                    outFramePtr = inFramePtr;
                                    // Pass-through output is used as it is: the same pointer,
                                    // length and keyframe flag as the input.
                                    outFrameLength = inFrameLength;
                                    outFrameKey = inIskeyFrame;

                                    prepareResult = true;
                                }
                            }
                            else
                            {
                                // If decoding is needless

                                outFramePtr = inFramePtr;
                                outFrameLength = inFrameLength;
                                outFrameKey = inIskeyFrame;

                                prepareResult = true;
                            }
                            #endregion
                        }
                        catch (System.Threading.ThreadAbortException exception)
                        {
                            // Rethrown as it is, so it is not wrapped like other failures.
                            throw exception;
                        }
                        catch (Exception exception)
                        {
                            // Every other failure, including a rethrown encoder error, reaches the
                            // caller as PrepareVideoPipeException.
                            throw new PrepareVideoPipeException(exception);
                        }
                    }
                }

                if (prepareResult)
                {
                    lock (this.syncObject)
                    {
                        this.outFramePtr = outFramePtr;
                        this.outFrameLength = outFrameLength;
                        this.outFrameKey = outFrameKey;
                    }

                    // The wall clock is used when the caller gives no frame time, so the timestamp
                    // then follows the arrival rate.
                    DateTime currentPrepareTime = frameTime == null || frameTime == DateTime.MinValue ? DateTime.Now : (DateTime)frameTime;
                    // The first frame only records its time. The timestamp starts moving from the
                    // second frame on.
                    if (previousPrepareTime != DateTime.MinValue)
                    {
                        // Calculation of the current frame deviation from reference frame duration
                        long deviationValue = (long)((currentPrepareTime - previousPrepareTime).TotalMilliseconds * 90);

                        // Reduction of frameduration to the reference frameduration if needed
                        if (IsReducedToReferenceDurationEnabled && ReferenceFrameDuration > 0)
                        {
                            int frameDurationMultiplier;
                            // The gap is rounded to a count of reference frames, with at least 1.
                            // Counts below 5 are treated as 1. With a reference of 3600, a 100 ms
                            // gap (9000 ticks, ratio 2.5, rounded to 2) becomes 3600. A 400 ms gap
                            // (ratio 10) stays 36000, so long pauses keep their length in whole
                            // frames.
                            frameDurationMultiplier = Math.Max((int)Math.Round((double)deviationValue / ReferenceFrameDuration, 0), 1);
                            
                            if (frameDurationMultiplier < 5)
                            {
                                frameDurationMultiplier = 1;
                            }

                            deviationValue = ReferenceFrameDuration * frameDurationMultiplier;
                        }

                        timestamp += deviationValue;
                    }

                    this.previousPrepareTime = currentPrepareTime;
                    this.previousTimestamp = timestamp;
                }

                return prepareResult;
            }
        }

        /// <summary>
        /// The result depends on the attempt index. Before the last attempt, the encoder is reset
        /// and the rebuild guard is cleared, and null is returned unless the reset itself fails. On
        /// the last attempt with a maximum above 1, the encoder is rebuilt. In every other case the
        /// original exception is rethrown. Example: with a maximum of 1, a failure on attempt 0
        /// resets the encoder and a failure on attempt 1 is thrown.
        /// </summary>
        private Exception ProcessExceptionByEncode(Exception exception, int attemptIndex, int attemptMaxNumber)
        {
            Exception recreationException = null;

            if (attemptIndex < attemptMaxNumber)
            {
                try
                {
                    if (log.IsDebugEnabled) { log.Error(string.Format(Messages.Log_VideoEncoderResetByError, exception.InnerException != null ? exception.InnerException.Message : exception.Message, pipeParameters.PipeName)); }

                    this.encoder.Reset();

                    // Clearing the guard after a good reset lets a later last attempt rebuild the
                    // encoder again.
                    coderRecreatingByErrorCounter = 0;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    throw;
                }
                catch (Exception eexception)
                {
                    recreationException = eexception;
                }
            }
            else if (attemptMaxNumber > 1 && attemptIndex == attemptMaxNumber)
            {
                recreationException = this.RecreateCoderByError(exception);
            }
            else
            {
                throw exception;
            }

            return recreationException;
        }

        /// <summary>
        /// Does nothing and returns null if a rebuild has already happened since the last reset.
        /// Otherwise the guard is set first, the old encoder is disposed, and a new one is built
        /// from the current parameters. Any failure is returned rather than thrown, except thread
        /// aborts.
        /// </summary>
        private Exception RecreateCoderByError(Exception exception = null)
        {
            Exception recreationException = null;

            if (coderRecreatingByErrorCounter == 0)
            {
                coderRecreatingByErrorCounter++;

                if (log.IsDebugEnabled) { log.Error(string.Format(Messages.Log_VideoEncoderRecreateByError, (exception == null ? "" : (exception.InnerException != null ? exception.InnerException.Message : exception.Message)), pipeParameters.PipeName)); }

                try
                {
                    this.encoder.Dispose();
                }
                catch (System.Threading.ThreadAbortException)
                {
                    throw;
                }
                catch (Exception iexception)
                {
                    // The finally below still sets the encoder to null, so after this return the
                    // pipe has a decoder but no encoder.
                    return iexception;
                }
                finally
                {
                    // Set to null even when Dispose succeeds, so a failed rebuild below also
                    // leaves no encoder.
                    this.encoder = null;
                }

                try
                {
                    this.encoder = new VideoEncoder(pipeParameters.outCodecId, pipeParameters.outResolution.Width, pipeParameters.outResolution.Height, pipeParameters.outFramerate, pipeParameters.gopGroupSize, pipeParameters.isCodecGlobalHeaderUsed, (int)pipeParameters.outStreamInfo.VideoBitrate);
                }
                catch (System.Threading.ThreadAbortException)
                {
                    throw;
                }
                catch (Exception eexception)
                {
                    recreationException = eexception;
                }
            }

            return recreationException;
        }

        /// <summary>
        /// Moves the pipe to new parameters under the codec lock. If the new input and output
        /// differ in codec or resolution, the decoder and the encoder are each rebuilt only when a
        /// setting they depend on changed or when they are missing. If they match, both are
        /// disposed and the pipe switches to pass-through. The old parameters are compared
        /// throughout and are replaced only at the end, so a failed rebuild leaves them in place.
        /// </summary>
        public void ReInit(PrepareVideoPipeParameters newPipeParameters)
        {
            lock (syncCodecObject)
            {
                #region Check if switch needed

                // If equals encoder codecs or output and input resolutions, then decoder and encoder usage are excessive
                if (newPipeParameters.inCodecId != newPipeParameters.outCodecId ||
                    newPipeParameters.inResolution != newPipeParameters.outResolution)
                {
                    #endregion


                    #region Check decoder

                    // Collects a description of each changed decoder setting as old -> new, joined
                    // with commas; it is used for the log and to decide whether to rebuild.
                    string visibleParamsChanged = "";

                    if (pipeParameters.inCodecId != newPipeParameters.inCodecId)
                        visibleParamsChanged = (string.IsNullOrEmpty(visibleParamsChanged) ? "" : visibleParamsChanged + ", ") + string.Format("{0}: {1} -> {2}", Messages.Codec, Enum.GetName(typeof(FFmpeg52.CodecID), pipeParameters.inCodecId), Enum.GetName(typeof(FFmpeg52.CodecID), newPipeParameters.inCodecId));
                    if (pipeParameters.inResolution != newPipeParameters.inResolution)
                        visibleParamsChanged = (string.IsNullOrEmpty(visibleParamsChanged) ? "" : visibleParamsChanged + ", ") + string.Format("{0}: {1} -> {2}", Messages.Resolution, pipeParameters.inResolution.Representation, newPipeParameters.inResolution.Representation);

                    if (!string.IsNullOrEmpty(visibleParamsChanged) || decoder == null)
                    {
                        try
                        {
                            if (log.IsDebugEnabled)
                            { 
                                log.Debug(string.Format(Messages.Log_VideoDecoderRecreated, pipeParameters.PipeName, visibleParamsChanged)); 
                            }

                            if (decoder != null) { decoder.Dispose(); decoder = null; }

                            decoder = new VideoDecoder(newPipeParameters.inCodecId, newPipeParameters.inResolution.Width, newPipeParameters.inResolution.Height);

                            // A new decoder must see a keyframe again before decode-failure
                            // warnings are logged.
                            isFirstKeyFrameProcessed = false;

                            isResolutionResized = newPipeParameters.inResolution != newPipeParameters.outResolution;
                            if (isResolutionResized) { decoder.InitSwsScale(newPipeParameters.outResolution.Width, newPipeParameters.outResolution.Height); }
                        }
                        catch (Exception exception)
                        {
                            throw new PrepareVideoPipeInitException(exception);
                        }
                    }
                    else
                    {
                        if (log.IsDebugEnabled) { log.Debug(string.Format(Messages.Log_VideoDecoderNotRecreated, pipeParameters.PipeName)); }
                    }

                    #endregion


                    #region Check encoder

                    // Output codec, output resolution and GOP size decide whether the encoder is
                    // rebuilt; other changes keep the current encoder.
                    visibleParamsChanged = "";

                    if (pipeParameters.outCodecId != newPipeParameters.outCodecId)
                        visibleParamsChanged = (string.IsNullOrEmpty(visibleParamsChanged) ? "" : visibleParamsChanged + ", ") + string.Format("{0}: {1} -> {2}", Messages.Codec, Enum.GetName(typeof(FFmpeg52.CodecID), pipeParameters.outCodecId), Enum.GetName(typeof(FFmpeg52.CodecID), newPipeParameters.outCodecId));
                    if (pipeParameters.outResolution != newPipeParameters.outResolution)
                        visibleParamsChanged = (string.IsNullOrEmpty(visibleParamsChanged) ? "" : visibleParamsChanged + ", ") + string.Format("{0}: {1} -> {2}", Messages.Resolution, pipeParameters.outResolution.Representation, newPipeParameters.outResolution);
                    if (pipeParameters.gopGroupSize != newPipeParameters.gopGroupSize)
                        visibleParamsChanged = (string.IsNullOrEmpty(visibleParamsChanged) ? "" : visibleParamsChanged + ", ") + string.Format("{0}: {1} -> {2}", Messages.GopGroupSize, pipeParameters.gopGroupSize, newPipeParameters.gopGroupSize);

                    if (!string.IsNullOrEmpty(visibleParamsChanged) || encoder == null)
                    {
                        try
                        {
                            if (log.IsDebugEnabled) 
                            { 
                                if(encoder == null)
                                {
                                    log.Debug(string.Format(Messages.Log_VideoEncoderCreated, newPipeParameters.PipeName, Environment.NewLine, Enum.GetName(typeof(FFmpeg52.CodecID), newPipeParameters.outCodecId), newPipeParameters.outResolution.Representation, newPipeParameters.outFramerate, newPipeParameters.gopGroupSize)); 
                                }
                                else
                                {
                                    log.Debug(string.Format(Messages.Log_VideoEncoderRecreated, pipeParameters.PipeName, visibleParamsChanged)); 
                                }
                            }

                            if (encoder != null) { encoder.Dispose(); }

                            // The encoder built here gets a bitrate argument of 0.
                            encoder = new VideoEncoder(newPipeParameters.outCodecId, newPipeParameters.outResolution.Width, newPipeParameters.outResolution.Height, newPipeParameters.outFramerate, newPipeParameters.gopGroupSize, newPipeParameters.isCodecGlobalHeaderUsed, 0);
                        }
                        catch (Exception exception)
                        {
                            // Unlike a decoder failure, a failed encoder rebuild disposes the
                            // whole pipe before the exception is thrown.
                            Dispose();
                            throw new PrepareVideoPipeInitException(exception);
                        }
                    }
                    else
                    {
                        if (log.IsDebugEnabled) { log.Debug(string.Format(Messages.Log_VideoEncoderNotRecreated, pipeParameters.PipeName)); }
                    }

                    #endregion

                }
                else
                {
                    // Matching formats need no transcoding. Any remaining coders are released, and
                    // the pipe then runs in pass-through mode.
                    if (decoder != null || encoder != null)
                    {
                        if (log.IsDebugEnabled) { log.Debug(string.Format(Messages.Log_VideoFormatsMatch, pipeParameters.PipeName, Enum.GetName(typeof(FFmpeg52.CodecID), newPipeParameters.inCodecId), newPipeParameters.inResolution.Representation)); }

                        if (decoder != null)
                        {
                            try
                            {
                                decoder.Dispose();
                            }
                            finally
                            {
                                // Set to null in finally, so the pipe switches to pass-through
                                // even if Dispose throws.
                                decoder = null;
                            }
                        }

                        if (encoder != null)
                        {
                            try
                            {
                                encoder.Dispose();
                            }
                            finally
                            {
                                this.encoder = null;
                            }
                        }
                    }                    
                }

                pipeParameters = newPipeParameters;
            }
        }

        /// <summary>
        /// The attribute lets the catch blocks below also receive corrupted-state exceptions such
        /// as access violations coming from native code.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void Dispose()
        {
            // The flag is checked again under the lock, so only one caller goes on to release the
            // resources.
            if ((bool)isDisposed) { return; }

            lock (isDisposed)
            {
                if ((bool)isDisposed) { return; }
                isDisposed = true;
            }

            // Takes the codec lock so an ongoing PrepareFrame, Reset or ReInit finishes before the
            // coders are freed. Errors are published through ExceptionManager instead of being
            // thrown.
            lock (syncCodecObject)
            {
                if (decoder != null)
                {
                    try
                    {
                        decoder.Dispose();
                    }
                    catch (System.Threading.ThreadAbortException)
                    { }
                    catch (Exception exception)
                    {
                        ExceptionManager.Publish(new PrepareVideoPipeDisposeException("decoder", exception));
                    }
                    finally
                    {
                        decoder = null;
                    }
                }

                if (encoder != null)
                {
                    try
                    {
                        encoder.Dispose();
                    }
                    catch (System.Threading.ThreadAbortException)
                    { }
                    catch (Exception exception)
                    {
                        ExceptionManager.Publish(new PrepareVideoPipeDisposeException("encoder", exception));
                    }
                    finally
                    {
                        encoder = null;
                    }
                }

                // Only the input buffer that this pipe allocated is freed here; outFramePtr points
                // to memory the pipe does not own.
                if (inFramePtr != IntPtr.Zero)
                {
                    try
                    {
                        Marshal.FreeHGlobal(inFramePtr);
                    }
                    catch (Exception exception)
                    {
                        // An access violation is wrapped in FFmpegInternalException before it is
                        // published, and other exceptions are published as they are.
                        Exception innerException = exception is AccessViolationException ? new FFmpegInternalException("AccessViolationException", exception.Message) : exception;
                        ExceptionManager.Publish(new PrepareVideoPipeDisposeException("inFramePtr", innerException));
                    }
                    finally
                    {
                        inFramePtr = IntPtr.Zero;
                    }
                }
            }
        }

        #endregion
    }
}
