/*
 * Writes audio and video frames into a container file through FFmpeg interop. Each stream is
 * either copied as already-encoded packets or decoded and re-encoded when the source codec differs
 * from the output stream's codec. A constructor checks the file name and builds an
 * FFmpegFormatContext. Init then sets up each stream, opens the file, writes the header and
 * allocates unmanaged packet structures that WriteVideoFrame and WriteAudioFrame reuse for every
 * frame. Re-encoded audio passes through a byte queue so it can be cut into encoder-sized frames.
 * CloseFile writes the trailer and closes the file; Dispose calls it, then releases codecs,
 * buffers and the format context, publishing errors instead of throwing them.
 */
using System;
using System.IO;
using static Peldatro.FFmpegWrapper.FFmpeg52;
using System.Runtime.InteropServices;
using Peldatro.FFmpegWrapper;
using Peldatro.CameraStream;
using VideoSource;

using System.Runtime.ExceptionServices;
using Microsoft.ApplicationBlocks.ExceptionManagement;

using log4net;

namespace Peldatro.FFmpegWrapper
{
    /// <summary>
    /// Класс - обертка для сохранения потока в файле
    /// </summary>
    public class FFmpegFileWriter : IDisposable
    {
        static readonly ILog log = LogManager.GetLogger(typeof(FFmpegFileWriter));

        /// <summary>
        /// Describes the source streams; Init compares its codec ids with the output stream's codec
        /// ids to choose between transcoding and copying for each stream.
        /// </summary>
        AudioVideoParameters audioVideoParameters;

        /// <summary>
        /// Set to true only after url_fopen and av_write_header have succeeded. CloseFile acts only
        /// while it is true and then resets it, so a second CloseFile, such as the one inside
        /// Dispose, does nothing.
        /// </summary>
        bool isFileOpen = false;

        #region FFmpeg_Wrapper_types
        
        /// <summary>
        /// Owns the output container and its streams; it is null before the public constructors
        /// assign it and after Dispose, and both write methods check for that.
        /// </summary>
        FFmpegFormatContext formatContext;       
        VideoDecoder videoDecoder;
        VideoEncoder videoEncoder;
        /// <summary>
        /// True only when Init opened the output codec itself on the copy path; Dispose calls
        /// avcodec_close on the video codec only in that case, and the same holds for
        /// isAudioCodecOpen.
        /// </summary>
        bool isVideoCodecOpen = false;
        AudioDecoder audioDecoder;
        AudioEncoder audioEncoder;
        bool isAudioCodecOpen = false;   
        
        string fileName = "";
        string fileExtension = "";

        /// <summary>
        /// videoPacket is a managed copy of the unmanaged packet at videoPacketPtr: each write
        /// fills its fields and marshals it back. videoPacketFlags keeps the flags produced by
        /// av_init_packet, so every frame starts from them and a key flag never carries over to the
        /// next frame.
        /// </summary>
        AVPacket videoPacket;
        Type packetType = typeof(AVPacket);
        IntPtr videoPacketPtr = IntPtr.Zero;
        int videoPacketFlags;

        AVPacket audioPacket;
        IntPtr audioPacketPtr = IntPtr.Zero;
        /// <summary>
        /// Holds decoded, and possibly resampled, PCM bytes between calls until there is enough for
        /// one encoder frame; leftover bytes wait for the next WriteAudioFrame.
        /// </summary>
        UnmanagedByteQueue audioQueue = new UnmanagedByteQueue(0);
        AudioResampler audioResampler;
        /// <summary>
        /// Unmanaged buffer of 384000 bytes, allocated in Init only on the audio transcode path;
        /// each encoder-sized chunk is read from audioQueue into it before encoding.
        /// </summary>
        IntPtr bufferPtr = IntPtr.Zero;
        int encodeBitsPerSample;
        int audioFrameDuration;
                
        /// <summary>
        /// DateTime.MinValue and Int64.MinValue mark values that are not yet set; the first
        /// non-empty video and audio frames fill firstVideoFrameTime and firstAudioFrameTime.
        /// </summary>
        DateTime firstVideoFrameTime = DateTime.MinValue;
        long initVideoPts = Int64.MinValue;
        long initAudioPts = Int64.MinValue;
        DateTime initVideoFrameTime = DateTime.MinValue;
        DateTime firstAudioFrameTime = DateTime.MinValue;
        DateTime lastVideoFrameTime = DateTime.MinValue;
        DateTime lastAudioFrameTime = DateTime.MinValue;

        /// <summary>
        /// videoStreamTimeBase is cloned from the output video stream in Init. constTimeBase is
        /// 1/1000000, a microsecond scale that VideoDuration converts to milliseconds.
        /// </summary>
        AVRational videoStreamTimeBase;
        AVRational constTimeBase = new AVRational() { num = 1, den = 1000000 };
        /// <summary>
        /// Stays Int64.MinValue until the first successful video write that carries a dts.
        /// curVideoDts follows the dts of the most recent successful write.
        /// </summary>
        long firstVideoDts = Int64.MinValue;
        long curVideoDts;

        #endregion

        #region Properties

        /// <summary>
        /// Имя целевого файла
        /// </summary>
        public string FileName
        {
            get { return fileName; }
        }

        /// <summary>
        /// Время первого видеокадра
        /// </summary>
        public DateTime FirstVideoFrameTime
        {
            get { return firstVideoFrameTime; }
        }

        /// <summary>
        /// Начальная метка видеокадра
        /// </summary>
        public long InitVideoPts
        {
            get { return initVideoPts; }
            set { initVideoPts = value; }
        }

        /// <summary>
        /// Начальная метка аудиокадра
        /// </summary>
        public long InitAudioPts
        {
            get { return initAudioPts; }
            set { initAudioPts = value; }
        }

        /// <summary>
        /// Время для начального видеокадра
        /// </summary>
        public DateTime InitVideoFrameTime
        {
            get { return initVideoFrameTime; }
            set { initVideoFrameTime = value; }
        }

        /// <summary>
        /// Кодек исходного видеопотока
        /// </summary>
        public CodecID SrcVideoCodecId
        {
            get { return audioVideoParameters.videoCodecId; }
        }

        /// <summary>
        /// Кодек выходного видеопотока
        /// </summary>
        public CodecID DstVideoCodecId
        {
            get 
            {
                // Returns CODEC_ID_NONE when there is no format context, either because
                // construction failed early or because Dispose has run; DstAudioCodecId works the
                // same way.
                if (formatContext == null)
                    return CodecID.CODEC_ID_NONE;
                else
                    return formatContext.VideoCodecId;
            }
        }

        /// <summary>
        /// Кодек исходного аудиопотока
        /// </summary>
        public CodecID SrcAudioCodecId
        {
            get { return audioVideoParameters.audioCodecId; }
        }

        /// <summary>
        /// Кодек выходного аудиопотока
        /// </summary>
        public CodecID DstAudioCodecId
        {
            get
            {
                if (formatContext == null)
                    return CodecID.CODEC_ID_NONE;
                else
                    return formatContext.AudioCodecId;
            }
        }

        /// <summary>
        /// Продолжительность видеозаписи в миллисекундах
        /// </summary>
        public long VideoDuration
        {
            get
            {
                // Rescales the dts span from stream units to microseconds, then divides by 1000.
                // Example: time base 1/90000 and a span of 180000 gives 2000000 µs, which is 2000
                // ms. With no timed write yet, firstVideoDts counts as 0 and curVideoDts is still
                // 0, so the result is 0.
                return FFmpeg52.av_rescale_q(curVideoDts - (firstVideoDts == Int64.MinValue ? 0 : firstVideoDts), videoStreamTimeBase, constTimeBase) / 1000;
            }
        }

        /// <summary>
        /// Продолжительность аудиозаписи в миллисекундах
        /// </summary>
        public long AudioDuration
        {
            get
            {
                // Uses the wall-clock times of the first and last audio frames instead of packet
                // timestamps, and returns 0 until both are set.
                if (firstAudioFrameTime == DateTime.MinValue || lastAudioFrameTime == DateTime.MinValue)
                    return 0;
                else
                    return (long)(lastAudioFrameTime - firstAudioFrameTime).TotalMilliseconds;
            }
        }

        #endregion

        /// <summary>
        /// Конструктор для корректной проверки входных параметров 
        /// </summary>
        /// <param name="fileName">Имя целевого файла</param>
        FFmpegFileWriter(string fileName)
        {
            // Shared first step of the public constructors. It rejects a null or empty name and
            // takes the extension. Any failure there, including one from Path.GetExtension, is
            // wrapped in FileExtensionGetException and handled by the outer catch.
            try
            {
                this.fileName = fileName;

                #region Проверка имени файла
                try
                {
                    if (String.IsNullOrEmpty(fileName))
                        throw new EmptyFileNameException();

                    fileExtension = Path.GetExtension(fileName);
                }
                catch (Exception exc)
                {
                    throw new FileExtensionGetException(fileName, exc);
                }
                #endregion

                FFmpeg52.Init();
            }
            catch (Exception exc)
            {
                // Dispose runs on failure as well, so everything allocated before the error is
                // released; each step in Dispose checks for fields that were never set.
                Dispose();
                // The runtime re-raises a ThreadAbortException at the end of the catch block
                // anyway, so it is left unwrapped; every other error becomes
                // ObjectConstructorException.
                if (!(exc is System.Threading.ThreadAbortException))
                    throw new ObjectConstructorException("FFmpegFileWriter", exc);
            }
        }

        /// <summary>
        /// Конструктор - обертка для сохранения потока в файле с возможностью конвертации одного видеофомата в другой
        /// </summary>
        /// <param name="fileName">Имя целевого файла</param>
        /// <param name="audioVideoParameters">Параметры исходных аудио- и видеопотоков</param>
        /// <param name="videoCodecId">Кодек сохраняемого видеопотока</param>
        /// <param name="audioCodecId">Кодек сохраняемого аудиопотока</param>
        public FFmpegFileWriter(string fileName, AudioVideoParameters audioVideoParameters, CodecID videoCodecId, CodecID audioCodecId)
            : this(fileName)
        {
            // The chained constructor runs first. The format context is then built with the
            // requested output codec ids, and Init opens the codecs and the file. Any failure
            // disposes the partly built writer.
            try
            {
                this.audioVideoParameters = audioVideoParameters;
                formatContext = new FFmpegFormatContext(fileName, audioVideoParameters, videoCodecId, audioCodecId);
                Init();
            }
            catch (Exception exc)
            {
                Dispose();
                if (!(exc is System.Threading.ThreadAbortException))
                    throw new ObjectConstructorException("FFmpegFileWriter", exc);
            }
        }

        /// <summary>
        /// Конструктор - обертка для сохранения потока в файле
        /// </summary>
        /// <param name="fileName">Имя целевого файла</param>
        /// <param name="audioVideoParameters">Параметры исходных аудио- и видеопотоков</param>
        public FFmpegFileWriter(string fileName, AudioVideoParameters audioVideoParameters)
            : this(fileName)
        {
            try
            {
                // Same sequence without explicit output codec ids; the format context is built
                // from the source parameters alone.
                this.audioVideoParameters = audioVideoParameters;
                formatContext = new FFmpegFormatContext(fileName, audioVideoParameters);
                Init();
            }
            catch (Exception exc)
            {
                Dispose();
                if (!(exc is System.Threading.ThreadAbortException))
                    throw new ObjectConstructorException("FFmpegFileWriter", exc);
            }
        }

        /// <summary>
        /// The order matters: stream codecs are set up first, then the directory is created, the
        /// file is opened and the header written, and only then are the packet structures
        /// allocated. Init must run once, after formatContext is assigned.
        /// </summary>
        void Init()
        {
            #region Инициализация видеопараметров

            // Transcode branch: the output stream exists and the source codec differs. The decoder
            // gets the source codec and frame size, and the output stream's pixel format, so
            // decoded pictures reach the encoder in the format it uses.
            if(formatContext.VideoStreamPtr != IntPtr.Zero && formatContext.OutputFormatPtr != IntPtr.Zero
                && audioVideoParameters.videoCodecId != formatContext.VideoCodecId)
            {
                videoDecoder = new VideoDecoder(
                    audioVideoParameters.videoCodecId,
                    audioVideoParameters.videoWidth, audioVideoParameters.videoHeight,
                    formatContext.VideoCodecContext.pix_fmt);

                videoEncoder = new VideoEncoder(formatContext.VideoStream.codec);
                // Re-reads the unmanaged codec context after the encoder is created, so the
                // managed copy matches it.
                formatContext.VideoCodecContext
                    = (AVCodecContext)Marshal.PtrToStructure(formatContext.VideoStream.codec, typeof(AVCodecContext));
            }
            else if (formatContext.VideoStreamPtr != IntPtr.Zero && formatContext.OutputFormatPtr != IntPtr.Zero
                && CodecID.CODEC_ID_NONE != formatContext.OutputFormat.video_codec
                && audioVideoParameters.videoCodecId == formatContext.VideoCodecId)
            {
                FFmpeg52.Init();
                IntPtr videoCodecPtr = FFmpeg52.GetEncoder(formatContext.OutputFormat.video_codec);

                // avcodec_open runs only under the shared CodecLock. If the wait times out, the
                // codec is not opened and isVideoCodecOpen stays false. A failed open is caught
                // inside the try, so Init goes on with the flag false.
                if (FFmpeg52.CodecLock.WaitOne(FFmpeg52.CodecLockTimeout, false))
                {
                    try
                    {
                        int decodeCode = FFmpeg52.avcodec_open(formatContext.VideoStream.codec, videoCodecPtr);
                        if (decodeCode < 0)
                            throw new CodecOpeningException(formatContext.OutputFormat.video_codec.ToString(), decodeCode);
                        isVideoCodecOpen = true;

                        formatContext.VideoCodecContext
                            = (AVCodecContext)Marshal.PtrToStructure(formatContext.VideoStream.codec, typeof(AVCodecContext));
                    }
                    catch { }
                    finally
                    {
                        // The lock is released in finally whether opening succeeded, failed or
                        // threw.
                        FFmpeg52.CodecLock.Set();
                    }
                }
            }
            #endregion

            #region Инициализация аудиопараметров
            // Audio transcode branch, taken only when the source has an audio codec and it differs
            // from the output audio codec.
            if (audioVideoParameters.audioCodecId != CodecID.CODEC_ID_NONE
                && formatContext.AudioStreamPtr != IntPtr.Zero
                && audioVideoParameters.audioCodecId != formatContext.AudioCodecId)
            {
                audioDecoder = new AudioDecoder(audioVideoParameters.audioCodecId, audioVideoParameters.WaveFormat);
                audioEncoder = new AudioEncoder(formatContext.AudioStream.codec);
                formatContext.AudioCodecContext
                    = (AVCodecContext)Marshal.PtrToStructure(formatContext.AudioStream.codec, typeof(AVCodecContext));

                // A resampler is created only if the channel count, sample rate or sample format
                // differ between decoder and encoder; otherwise decoded samples go straight into
                // the queue.
                if(audioVideoParameters.WaveFormat.nChannels != audioEncoder.Channels || 
                    audioVideoParameters.WaveFormat.nSamplesPerSec != audioEncoder.SampleRate ||
                    audioDecoder.SampleFormat != audioEncoder.SampleFormat)
                    audioResampler
                        = new AudioResampler(audioVideoParameters.WaveFormat.nChannels, audioEncoder.Channels,
                            audioVideoParameters.WaveFormat.nSamplesPerSec, audioEncoder.SampleRate,
                            audioDecoder.SampleFormat, audioEncoder.SampleFormat);

                bufferPtr = Marshal.AllocHGlobal(384000);
                // Bits per sample of the encoder format, used by WriteAudioFrame to turn the
                // encoder frame size into a byte count.
                encodeBitsPerSample = FFmpeg52.av_get_bits_per_sample_format(audioEncoder.SampleFormat);

                // Example: SampleRate 8000 and FrameSize 160 give 50 frames per second, so
                // audioFrameDuration is 1000 / 50 = 20 ms. A non-positive FrameSize is treated as
                // 1, and zero frames per second gives a duration of 1.
                int audioFramesInSecond = audioEncoder.SampleRate / (audioEncoder.FrameSize > 0 ? audioEncoder.FrameSize : 1);

                audioFrameDuration = audioFramesInSecond > 0 ? 1000 / audioFramesInSecond : 1;
            }
            else if ((formatContext.AudioStreamPtr != IntPtr.Zero && formatContext.OutputFormatPtr != IntPtr.Zero
                && CodecID.CODEC_ID_NONE != formatContext.OutputFormat.audio_codec)
               && audioVideoParameters.audioCodecId == formatContext.AudioCodecId)
            {
                FFmpeg52.Init();
                IntPtr audioCodecPtr = FFmpeg52.GetEncoder(formatContext.OutputFormat.audio_codec);
                if (FFmpeg52.CodecLock.WaitOne(FFmpeg52.CodecLockTimeout, false))
                {
                    try
                    {
                        int decodeCode = FFmpeg52.avcodec_open(formatContext.AudioStream.codec, audioCodecPtr);
                        if (decodeCode < 0)
                            throw new CodecOpeningException(formatContext.OutputFormat.audio_codec.ToString(), decodeCode);
                        isAudioCodecOpen = true;

                        formatContext.AudioCodecContext
                            = (AVCodecContext)Marshal.PtrToStructure(formatContext.AudioStream.codec, typeof(AVCodecContext));
                    }
                    catch { }
                    finally
                    {
                        FFmpeg52.CodecLock.Set();
                    }
                }
            }
            #endregion

            // A clone of the stream time base is kept so that VideoDuration can still rescale with
            // it later.
            videoStreamTimeBase = (AVRational)formatContext.VideoStream.time_base.Clone();

            #region Создание целевой папки

            // GetDirectoryName is empty for a bare file name, and then nothing is created.
            string dir = Path.GetDirectoryName(fileName);
            if (!String.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            #endregion

            // AVFormatContext is a struct copy. url_fopen fills its pb field, so the copy is
            // stored back into the managed property and into unmanaged memory before
            // av_write_header reads the unmanaged context.
            AVFormatContext formatContext_inner = formatContext.FormatContext;

            #region Открытие файла для записи
            if (FFmpeg52.url_fopen(
                 ref formatContext_inner.pb,
                 fileName,
                 URL_Flags.URL_WRONLY) < 0)
            {
                // Throwing here leaves isFileOpen false, so CloseFile later skips the trailer and
                // url_fclose for this writer.
                throw new TargetFileOpenException(fileName);
            }
            #endregion

            formatContext.FormatContext = formatContext_inner;
            Marshal.StructureToPtr(formatContext_inner, formatContext.FormatContextPtr, true);

            #region Запись заголовка
            var writeHeaderResult = FFmpeg52.av_write_header(formatContext.FormatContextPtr);
            if (writeHeaderResult < 0)
                throw new Exception("Ошибка записи заголовка файла " + fileName);
            
            // Reads the context back after the header is written so that the managed copy,
            // including pb used by CloseFile, matches the unmanaged state.
            formatContext.FormatContext = (AVFormatContext)Marshal.PtrToStructure(formatContext.FormatContextPtr, typeof(AVFormatContext));
            #endregion

            #region Завершение операции
            isFileOpen = true;
            #endregion

            #region Выделение памяти для видеопакета
            // Each packet structure lives in CoTaskMem, is set up by av_init_packet and then
            // copied into the managed struct. pts and dts start at Int64.MinValue, which
            // WriteVideoFrame treats as no timestamp when it tracks duration.
            videoPacketPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(packetType));
            FFmpeg52.av_init_packet(videoPacketPtr);
            videoPacket = (AVPacket)Marshal.PtrToStructure(videoPacketPtr, packetType);
            videoPacketFlags = videoPacket.flags;

            videoPacket.pts = Int64.MinValue;
            videoPacket.dts = videoPacket.pts;
            #endregion

            #region Выделение памяти для аудиопакета
            audioPacketPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(packetType));
            FFmpeg52.av_init_packet(audioPacketPtr);
            audioPacket = (AVPacket)Marshal.PtrToStructure(audioPacketPtr, packetType);

            audioPacket.pts = Int64.MinValue;
            audioPacket.dts = audioPacket.pts;
            #endregion
        }
        
        #region Запись потоков данных
        /// <summary>
        /// Запись видеокадра
        /// </summary>
        /// <param name="frame">Сохраняемый кадр</param>
        [HandleProcessCorruptedStateExceptions]
        public void WriteVideoFrame(BaseFrame frame)
        {
            // Returns silently when there is no video stream or when the writer has been disposed.
            if (formatContext == null
                || formatContext.VideoStreamPtr == IntPtr.Zero)
                return;

            // Only the copy path for frames with managed content allocates memory here;
            // needFreeCoTaskMem makes finally free exactly that buffer and never a pointer owned
            // by the frame or the encoder.
            IntPtr resultPacketPtr = IntPtr.Zero;
            bool needFreeCoTaskMem = false;
            try
            {
                if (frame.Length == 0)
                    return;

                int encodedFrameLength = 0;
                bool isKeyFrame = false;

                // Records the time of the first non-empty frame even if writing it fails later.
                if (firstVideoFrameTime == DateTime.MinValue)
                    firstVideoFrameTime = frame.FrameTime;

                // Transcode path: the decoder fills up to four plane pointers and line sizes. It
                // uses the unmanaged pointer overload when the frame has one and the managed array
                // otherwise, and it is told whether the frame is an I-frame.
                if (videoDecoder != null && videoEncoder != null)
                {
                    IntPtr[] frameDataPtr = new IntPtr[] { IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero };
                    int[] frameLineSizePtr = new int[] { 0, 0, 0, 0 };
                    bool decodeCode = false;

                    if (frame.ContentPtr != IntPtr.Zero)
                        decodeCode
                            = videoDecoder.DecodeFrameToPtr(
                            frame.ContentPtr,
                            frame.Length,
                            frame.Type == FrameType.I_FRAME,
                            ref frameDataPtr, ref frameLineSizePtr);
                    else
                        decodeCode = videoDecoder.DecodeFrameToPtr(
                            frame.Content,
                            frame.Length,
                            ref frameDataPtr, ref frameLineSizePtr,
                            frame.Type == FrameType.I_FRAME);

                    // Encoding runs only after a successful decode; a zero pointer or length from
                    // the encoder means nothing is written for this frame.
                    if (decodeCode)
                        resultPacketPtr = videoEncoder.EncodeFrame(
                            frameDataPtr, frameLineSizePtr, out encodedFrameLength, out isKeyFrame);
                }
                else if (frame.Length > 0)
                {
                    encodedFrameLength = frame.Length;
                    if (frame.ContentPtr != IntPtr.Zero)
                        resultPacketPtr = frame.ContentPtr;
                    else if (frame.Content != null)
                    {
                        resultPacketPtr = Marshal.AllocCoTaskMem(encodedFrameLength);
                        needFreeCoTaskMem = true;
                        Marshal.Copy(frame.Content, 0, resultPacketPtr, encodedFrameLength);
                    }
                    isKeyFrame = frame.Type == FrameType.I_FRAME;
                    videoPacket.dts = frame.TimeStamp;
                    videoPacket.pts = videoPacket.dts + 1;
                }

                if (resultPacketPtr != IntPtr.Zero && encodedFrameLength > 0)
                {
                    videoPacket.stream_index = formatContext.VideoStream.index;
                    videoPacket.data = resultPacketPtr;
                    videoPacket.size = encodedFrameLength;
                    // Resets the flags to the values from av_init_packet before the key flag may
                    // be added, so a previous key frame does not mark this one.
                    videoPacket.flags = videoPacketFlags;
                    if (isKeyFrame)
                        videoPacket.flags |= (int)AVPacket.Flag.Key;

                    // Copies the managed packet into the unmanaged structure that av_write_frame
                    // reads.
                    Marshal.StructureToPtr(videoPacket, videoPacketPtr, true);

                    #region Запись пакета
                    int writeResult = FFmpeg52.av_write_frame(formatContext.FormatContextPtr, videoPacketPtr);

                    // Only a zero result counts as success and updates the last frame time and dts
                    // tracking; the first such dts becomes firstVideoDts.
                    if (writeResult == 0)
                    {
                        lastVideoFrameTime = frame.FrameTime;
                        if (videoPacket.dts != Int64.MinValue)
                        {
                            curVideoDts = videoPacket.dts;
                            if (firstVideoDts == Int64.MinValue)
                                firstVideoDts = curVideoDts;
                        }
                    }

                    #endregion
                }
            }
            catch (Exception exc)
            {
                // HandleProcessCorruptedStateExceptions lets an AccessViolationException raised
                // inside native code reach this catch, where it is turned into
                // FFmpegInternalException. Every error is then wrapped in FileSavingException with
                // the file name.
                Exception workExc
                    = exc is AccessViolationException ? new FFmpegInternalException("AccessViolationException", exc.Message) : exc;

                throw new FileSavingException(fileName, workExc);
            }
            finally
            {
                if (resultPacketPtr != IntPtr.Zero)
                {
                    if(needFreeCoTaskMem)
                    {
                        try
                        {
                            Marshal.FreeCoTaskMem(resultPacketPtr);
                        }catch{}
                    }
                }
            }
        }
        
        /// <summary>
        /// Запись аудиокадра
        /// </summary>
        /// <param name="frame">Сохраняемый кадр</param>
        [HandleProcessCorruptedStateExceptions]
        public void WriteAudioFrame(BaseFrame frame)
        {
            // Returns silently when there is no audio stream or when the writer has been disposed.
            if (formatContext == null
                || formatContext.AudioStreamPtr == IntPtr.Zero)
                return;

            IntPtr resultPacketPtr = IntPtr.Zero;
            bool needFreeCoTaskMem = false;
            try
            {
                if (frame.Length == 0)
                    return;

                int encodedFrameLength = 0;
                int bufferedFrameLength = 0;
                int bufferedFrameCount = 0;
                IntPtr decodedFramePtr = IntPtr.Zero;

                if (firstAudioFrameTime == DateTime.MinValue)
                    firstAudioFrameTime = frame.FrameTime;

                #region Декодирование
                // Transcode path: the frame is decoded, resampled when needed, appended to the
                // queue and then encoded in chunks of the encoder's frame size.
                if (audioDecoder != null && audioEncoder != null)
                {
                    if (frame.ContentPtr != IntPtr.Zero)
                        decodedFramePtr = audioDecoder.DecodeFrame(frame.ContentPtr, frame.Length, out bufferedFrameLength);
                    else
                        decodedFramePtr = audioDecoder.DecodeFrame(frame.Content, frame.Length, out bufferedFrameLength);

                    if (decodedFramePtr != IntPtr.Zero && bufferedFrameLength > 0)
                    {
                        if (audioResampler != null)
                        {
                            int resampledDataLength = 0;
                            IntPtr resampledFramePtr = audioResampler.ResampleFrame(decodedFramePtr, bufferedFrameLength, out resampledDataLength);
                            // When resampling yields nothing, the call ends early, before
                            // lastAudioFrameTime is updated.
                            if (resampledFramePtr == IntPtr.Zero)
                                return;

                            decodedFramePtr = resampledFramePtr;
                            bufferedFrameLength = resampledDataLength;
                        }

                        if (bufferedFrameLength > 0)
                            audioQueue.Write(decodedFramePtr, bufferedFrameLength);

                        // Bytes per encoder frame. Example: FrameSize 1024, 16 bits per sample and
                        // 2 channels give 1024 * 16 / 8 * 2 = 4096 bytes. When FrameSize is 1 or
                        // less, the whole queue content is taken as one frame.
                        int frameByteLength 
                            = audioEncoder.FrameSize > 1 ? audioEncoder.FrameSize * encodeBitsPerSample / 8 * audioEncoder.Channels 
                            : audioQueue.Length;
                        // Drains as many whole frames as the queue holds. Example: 10000 queued
                        // bytes with 4096-byte frames produce two packets, and 1808 bytes stay for
                        // the next call.
                        while (audioQueue.Length >= frameByteLength)
                        {
                            bufferedFrameCount = audioQueue.Read(bufferPtr, frameByteLength);

                            resultPacketPtr = audioEncoder.EncodeFrame(bufferPtr, bufferedFrameCount, out encodedFrameLength);
                            if (resultPacketPtr != IntPtr.Zero && encodedFrameLength > 0)
                            {
                                // The same unmanaged audio packet is refilled and marshalled for
                                // every encoded chunk.
                                audioPacket.stream_index = formatContext.AudioStream.index;
                                audioPacket.data = resultPacketPtr;
                                audioPacket.size = encodedFrameLength;

                                Marshal.StructureToPtr(audioPacket, audioPacketPtr, true);
                                FFmpeg52.av_write_frame(formatContext.FormatContextPtr, audioPacketPtr);
                            }
                        }
                    }
                }
                #endregion
                #region Копирование
                else if (frame.Length > 0)
                {
                    // Copy path: the packet takes the frame's unmanaged pointer or a CoTaskMem
                    // copy of its managed content; with neither, the size becomes 0 and nothing is
                    // written.
                    audioPacket.stream_index = formatContext.AudioStream.index;
                    audioPacket.size = frame.Length;
                    if (frame.ContentPtr != IntPtr.Zero)
                        audioPacket.data = frame.ContentPtr;
                    else if (frame.Content != null)
                    {
                        resultPacketPtr = Marshal.AllocCoTaskMem(audioPacket.size);
                        needFreeCoTaskMem = true;
                        Marshal.Copy(frame.Content, 0, resultPacketPtr, audioPacket.size);
                        audioPacket.data = resultPacketPtr;
                    }
                    else
                        audioPacket.size = 0;

                    if (audioPacket.size > 0)
                    {
                        // Copied audio packets get the frame TimeStamp as both dts and pts.
                        audioPacket.dts = frame.TimeStamp;
                        audioPacket.pts = frame.TimeStamp;

                        Marshal.StructureToPtr(audioPacket, audioPacketPtr, true);
                        FFmpeg52.av_write_frame(formatContext.FormatContextPtr, audioPacketPtr);
                    }
                }
                #endregion

                // Updated after either path, even when no packet was produced, so AudioDuration
                // follows the frames passed in.
                lastAudioFrameTime = frame.FrameTime;
            }
            catch (Exception exc)
            {
                Exception workExc
                   = exc is AccessViolationException ? new FFmpegInternalException("AccessViolationException", exc.Message) : exc;

                throw new FileSavingException(fileName, workExc);
            }
            finally
            {
                if (resultPacketPtr != IntPtr.Zero)
                {
                    if (needFreeCoTaskMem)
                    {
                        try
                        {
                            Marshal.FreeCoTaskMem(resultPacketPtr);
                        }
                        catch { }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Закрытие файла
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void CloseFile()
        {
            // Runs only while the file is open. Trailer and close each have their own try, and
            // errors are published instead of thrown, so a failed trailer does not stop the file
            // from being closed.
            if (formatContext != null && isFileOpen)
            {
                #region Запись трейлера
                if (formatContext.FormatContextPtr != IntPtr.Zero)
                {
                    try
                    {
                        FFmpeg52.av_write_trailer(formatContext.FormatContextPtr);
                    }
                    catch (Exception exc)
                    {
                        Exception workExc
                            = exc is AccessViolationException ? new FFmpegInternalException("AccessViolationException", exc.Message) : exc;

                        ExceptionManager.Publish(new TargetFileCloseException(fileName, "av_write_trailer()", workExc));
                    }
                }
                #endregion

                #region Закрытие файла
                // Reads pb from the managed context copy that Init refreshed after the header was
                // written.
                if (formatContext.FormatContext.pb != IntPtr.Zero)
                {
                    try
                    {
                        FFmpeg52.url_fclose(formatContext.FormatContext.pb);
                    }
                    catch (Exception exc)
                    {
                        Exception workExc
                            = exc is AccessViolationException ? new FFmpegInternalException("AccessViolationException", exc.Message) : exc;

                        ExceptionManager.Publish(new TargetFileCloseException(fileName, "url_fclose()", workExc));
                    }
                }
                #endregion

                // Reset so later calls, including the one from Dispose, do nothing.
                isFileOpen = false;
            }
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void Dispose()
        {
            #region Dispose IDisposables
            // Closes the file before the objects used to write it are released. Each release has
            // its own try so one failure does not stop the rest; errors are published, and fields
            // are cleared so a repeated Dispose skips them. It also runs from the constructors
            // after a failure.
            CloseFile();

            if (videoDecoder != null)
            {
                try
                {
                    videoDecoder.Dispose();
                }
                catch (Exception exc) { ExceptionManager.Publish(new FileWriterDisposeException(fileName, "videoDecoder", exc)); }
                finally { videoDecoder = null; }
            }

            if (videoEncoder != null)
            {
                try
                {
                    videoEncoder.Dispose();
                }
                catch (Exception exc) { ExceptionManager.Publish(new FileWriterDisposeException(fileName, "videoEncoder", exc)); }
                finally { videoEncoder = null; }
            }

            if (audioDecoder != null)
            {
                try
                {
                    audioDecoder.Dispose();
                }
                catch (Exception exc) { ExceptionManager.Publish(new FileWriterDisposeException(fileName, "audioDecoder", exc)); }
                finally { audioDecoder = null; }
            }

            if (audioEncoder != null)
            {
                try
                {
                    audioEncoder.Dispose();
                }
                catch (Exception exc) { ExceptionManager.Publish(new FileWriterDisposeException(fileName, "audioEncoder", exc)); }
                finally { audioEncoder = null; }
            }

            if (audioResampler != null)
            {
                try
                {
                    audioResampler.Dispose();
                }
                catch (Exception exc) { ExceptionManager.Publish(new FileWriterDisposeException(fileName, "audioResampler", exc)); }
                finally { audioResampler = null; }
            }

            #endregion

            #region Dispose Memory types
            try
            {
                // FreeHGlobal does nothing for IntPtr.Zero, so this needs no check when Init never
                // allocated the buffer.
                Marshal.FreeHGlobal(bufferPtr);
            }
            catch (Exception exc) { ExceptionManager.Publish(new FileWriterDisposeException(fileName, "bufferPtr", exc)); }
            finally { bufferPtr = IntPtr.Zero; }

            if (videoPacketPtr != IntPtr.Zero)
            {
                try
                {
                    Marshal.FreeCoTaskMem(videoPacketPtr);
                }
                catch (Exception exc) { ExceptionManager.Publish(new FileWriterDisposeException(fileName, "videoPacketPtr", exc)); }
                finally { videoPacketPtr = IntPtr.Zero; }
            }

            if (audioPacketPtr != IntPtr.Zero)
            {
                try
                {
                    Marshal.FreeCoTaskMem(audioPacketPtr);
                }
                catch (Exception exc) { ExceptionManager.Publish(new FileWriterDisposeException(fileName, "audioPacketPtr", exc)); }
                finally { audioPacketPtr = IntPtr.Zero; }
            }

            if (audioQueue != null)
            {
                try
                {
                    audioQueue.Dispose();
                }
                catch (Exception exc) { ExceptionManager.Publish(new FileWriterDisposeException(fileName, "audioQueue", exc)); }
                finally { audioQueue = null; }
            }

            if(formatContext!=null)
            {
                int closeResult = 0;

                // Closes only a codec that Init itself opened, under the same CodecLock. A lock
                // timeout is published as CloseCodecTimeoutException, and the lock is released in
                // finally before a non-zero close result is published.
                if (isVideoCodecOpen)
                {
                    try
                    {
                        if (FFmpeg52.CodecLock.WaitOne(FFmpeg52.CodecLockTimeout, false))
                        {
                            try
                            {
                                closeResult = FFmpeg52.avcodec_close(formatContext.VideoStream.codec);
                            }
                            finally
                            {
                                FFmpeg52.CodecLock.Set();
                                if (closeResult != 0)
                                    ExceptionManager.Publish(new FileWriterDisposeException(fileName, "formatContext.VideoStream.codec",
                                        new CloseCodecException(formatContext.VideoCodecContext.codec_id, closeResult)));
                            }
                        }
                        else
                            ExceptionManager.Publish(new FileWriterDisposeException(fileName, "formatContext.VideoStream.codec",
                                new CloseCodecTimeoutException(formatContext.VideoCodecContext.codec_id.ToString())));
                    }
                    catch (Exception exc)
                    {
                        Exception workExc
                            = exc is AccessViolationException ? new FFmpegInternalException("AccessViolationException", exc.Message) : exc;

                        ExceptionManager.Publish(new FileWriterDisposeException(fileName, "formatContext.VideoStream.codec", workExc));
                    }
                }

                // Same close sequence for the audio codec. closeResult may still hold the video
                // result if the audio close throws before assigning it.
                if (isAudioCodecOpen)
                {
                    try
                    {
                        if (FFmpeg52.CodecLock.WaitOne(FFmpeg52.CodecLockTimeout, false))
                        {
                            try
                            {
                                closeResult = FFmpeg52.avcodec_close(formatContext.AudioStream.codec);
                            }
                            finally
                            {
                                FFmpeg52.CodecLock.Set();
                                if (closeResult != 0)
                                    ExceptionManager.Publish(new FileWriterDisposeException(fileName, "formatContext.AudioStream.codec",
                                        new CloseCodecException(formatContext.AudioCodecContext.codec_id, closeResult)));
                            }
                        }
                        else
                            ExceptionManager.Publish(new FileWriterDisposeException(fileName, "formatContext.AudioStream.codec",
                                new CloseCodecTimeoutException(formatContext.AudioCodecContext.codec_id.ToString())));
                    }
                    catch (Exception exc)
                    {
                        Exception workExc
                            = exc is AccessViolationException ? new FFmpegInternalException("AccessViolationException", exc.Message) : exc;

                        ExceptionManager.Publish(new FileWriterDisposeException(fileName, "formatContext.AudioStream.codec", workExc));
                    }
                }

                #region Dispose формат-контекста
                // The format context is disposed last, after its stream codecs are closed, and the
                // field is nulled so the write methods and properties treat the writer as empty.
                try
                {
                    formatContext.Dispose();
                }
                catch (Exception exc)
                {
                    Exception workExc
                        = exc is AccessViolationException ? new FFmpegInternalException("AccessViolationException", exc.Message) : exc;

                    ExceptionManager.Publish(new FileWriterDisposeException(fileName, "formatContext", workExc));
                }
                finally { formatContext = null; }
                #endregion
            }
            #endregion
        }
    }
}
