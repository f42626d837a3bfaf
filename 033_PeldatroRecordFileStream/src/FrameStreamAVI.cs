/*
 * Reads recorded AVI files frame by frame through the Video for Windows AVIFile API, and also
 * builds AVI metadata blocks and rebuilds damaged AVI files. Open first parses the RIFF structure
 * into a RiffCHUNK, then opens the file with AVIFileOpen, takes video stream 0 and each audio
 * stream that AVIFileGetStream returns, and works out the first and last frame times plus any
 * audio compensation frames. GetFirstFrame, GetNextFrame and GetFrame move per-stream sample
 * positions and read samples into a temporary unmanaged buffer; for FrameType.Any they choose
 * audio or video by whichever stream's current time is earlier. GetFrameStatistic stamps each
 * indexed frame with a time and records where the video frames sit, and once that list exists,
 * seeks and key-frame checks use it instead of the AVIFile search calls. The boxed isDisposed flag
 * is also the lock that guards all stream state, and Dispose releases the streams, the file handle
 * and the scratch buffer.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using Peldatro.CameraStream;
using Peldatro.FFmpegWrapper;
using Peldatro.DifferentPublishExceptions;
using Peldatro.AVIWrapper;
using Peldatro.AudioVideoFormats;
using log4net;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// A FrameStream over one AVI file on disk. Construction only records the file; Open must run
    /// before any frame can be read, and GetFrameStatistic must run before the index-based seek
    /// paths are used.
    /// </summary>
    public class FrameStreamAVI : FrameStream
    {
        /// <summary>
        /// Passed to the RepairFile callback with the source file name and a running number. For
        /// video frames the number is the count of "dc" and "db" chunks seen so far, so the first
        /// video frame gets 1. For audio frames it is the count of audio chunks before this one, so
        /// the first audio frame gets 0.
        /// </summary>
        public class OnFrameRepairEventArgs : EventArgs
        {
            public string FileName { get; private set; }
            public int FrameSeqNumber { get; private set; }

            public OnFrameRepairEventArgs(string fileName, int frameSeqNumber)
            {
                FileName = fileName;
                FrameSeqNumber = frameSeqNumber;
            }
        }

        /// <summary>
        /// Invoked by RepairFile once for each frame written to the repaired file. The frame object
        /// is reused for each call, so a subscriber that keeps data must copy it. Exceptions thrown
        /// by the callback are published and do not stop the repair.
        /// </summary>
        public delegate void RepairFrameCallback(OnFrameRepairEventArgs args, StreamFrame frame);

        private static readonly ILog log = LogManager.GetLogger(typeof(FrameStreamAVI));

        public static long createdAviFileCounter = 0;
        public static long disposedAviFileCounter = 0;

        // Флаги открытия файла
        private const uint OF_SHARE_DENY_WRITE = 0x20;
        /// <summary>
        /// Open flags passed together to AVIFileOpen: parse the file and deny other processes write
        /// access while it is open.
        /// </summary>
        private const uint OF_PARSE = 0x100;

        // Флаги поиска сэмплов в потоке
        private const int FindNext = 0x01;
        /// <summary>
        /// Direction and kind flags for AVIStreamFindSample. GetNearIntraPosition and isKeyFrame
        /// combine FindPrev or FindNext with FindKey, and fall back to FindAny for MJPEG video.
        /// </summary>
        private const int FindPrev = 0x04;
        private const int FindFromStart = 0x08;
        private const int FindKey = 0x10;
        private const int FindAny = 0x20;

        /// <summary>
        /// Parsed RIFF tree of the open file. It supplies the audio frame sizes and the
        /// first-choice frame statistic, and it is set to null by Dispose.
        /// </summary>
        private RiffCHUNK riffChunk;
        /// <summary>
        /// Wrapper over the first video stream. Its CurrentPosition is a frame index that
        /// ReadVideoFrame advances by one after each successful read.
        /// </summary>
        private AviVideoStream videoStream;
        /// <summary>
        /// Audio streams in the order AVIFileGetStream returned them, with StreamId equal to the
        /// index plus one. The field stays null when the file has no audio.
        /// </summary>
        private List<AviAudioStream> audioStreams;
        /// <summary>
        /// For each video frame in order, its index in frameStatistic. GetFrameStatistic fills it.
        /// For example, a statistic of V, A, V, A gives [0, 2]. While it is non-null, video
        /// positions are treated as indexes into this list.
        /// </summary>
        private List<int> videoFrameNumbers;

        private int audioFrameSize;
        public int AudioFrameSize
        {
            get { return audioFrameSize; }
            set { audioFrameSize = value; }
        }

        /// <summary>
        /// The position is the last video frame time encoded with DateTime.ToBinary. Only video
        /// reads update streamTime, so reading audio does not move it.
        /// </summary>
        public override long StreamPosition
        {
            get
            {
                return streamTime.ToBinary();
            }
            set
            {
                // isDisposed is a boxed bool that also serves as the lock for all stream state. It
                // is checked again inside the lock because Dispose may have run while this call
                // waited.
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                        return;
                    // A positive value is decoded back to a time, and each stream is moved to the
                    // sample nearest that time. Zero or less rewinds every stream to its initial
                    // position instead.
                    if (value > 0)
                    {
                        streamTime = DateTime.FromBinary(value);
                        if (videoStream != null)
                            videoStream.CurrentPosition = GetPositionByTime(videoStream.Stream, streamTime);
                        if (audioStreams != null)
                            foreach (var audioStream in audioStreams)
                                audioStream.CurrentPosition = GetPositionByTime(audioStream.Stream, streamTime);
                    }
                    else
                    {
                        if (videoStream != null)
                            videoStream.InitCurrentPosition();
                        if (audioStreams != null)
                            foreach (var audioStream in audioStreams)
                                audioStream.InitCurrentPosition();
                    }
                }
            }
        }

        /// <summary>
        /// DateTime.MinValue means no registration time was given, and OpenFile then uses the
        /// file's creation time instead.
        /// </summary>
        public FrameStreamAVI(FileInfo fileInfo) : this(fileInfo, DateTime.MinValue) { }
        /// <summary>
        /// Only records the file identity and the first-frame time; nothing is opened until Open.
        /// If anything fails, the instance is disposed before the exception is rethrown.
        /// </summary>
        public FrameStreamAVI(FileInfo fileInfo, DateTime fileRegistrationTime)
        {
            try
            {
                firstFrameTime = fileRegistrationTime;
                this.fileInfo = fileInfo;
                FileName = fileInfo.Name;
                FileFullName = fileInfo.FullName;
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public FrameStreamAVI(String fileName) : this(new FileInfo(fileName), DateTime.MinValue) { }
        public FrameStreamAVI(String fileName, DateTime fileRegistrationTime) : this(new FileInfo(fileName), fileRegistrationTime) { }
        /// <summary>
        /// The base class runs first. OpenFile runs only while IsOpen is false, so a second Open
        /// call does not reopen the file or duplicate the stream wrappers.
        /// </summary>
        public override void Open(bool withAudioCompensation)
        {
            base.Open(withAudioCompensation);

            if (!IsOpen)
                OpenFile();
        }

        /// <summary>
        /// Handle from AVIFileOpen. It is released and reset to IntPtr.Zero in Dispose.
        /// </summary>
        private IntPtr aviFile = IntPtr.Zero;
        private Avi.AVIFILEINFO aviFileInfo = new Avi.AVIFILEINFO();
        /// <summary>
        /// Scratch buffer that ReadFrame allocates for each read and frees in its finally block. It
        /// is kept in a field so that Dispose can free it if a read was interrupted.
        /// </summary>
        private IntPtr frame_content_ptr = IntPtr.Zero;

        /// <summary>
        /// Opens the file in four timed phases: RIFF metadata, AVIFileOpen, AVIFileInfo, and stream
        /// discovery. After that it sets the frame times and audio compensation. Each failure after
        /// the metadata phase disposes the instance before throwing, so no handle is left open.
        /// isOpen is set only when every phase succeeds.
        /// </summary>
        private void OpenFile()
        {
            // This quick check avoids waiting on the lock when the instance is already disposed.
            // The check inside the lock is the one that counts.
            if ((bool)isDisposed)
                return;

            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;

                DateTime timeStart;

                #region Считывание метаданных
                // The RIFF file is parsed first with read-write access. A ThreadAbortException
                // here makes the method return without opening the file.
                timeStart = DateTime.Now;
                try
                {
                    try
                    {
                        if (!ToolsClass.PathFileExists(FileFullName))
                            throw new FileMissingException(FileFullName);
                        riffChunk = CreateRiffChunk(FileFullName);
                        // CreateRiffChunk returns null when the first four bytes are not "RIFF",
                        // and that case is reported as an opening error.
                        if (riffChunk == null)
                            throw new FileOpeningException(FileFullName, PublishVariants.Error);
                    }
                    catch (ThreadAbortException)
                    {
                        return;
                    }
                    catch (FileOpeningException)
                    {
                        throw;
                    }
                    catch (Exception ex2)
                    {
                        // Opening with read-write access throws IOException or
                        // UnauthorizedAccessException when the file is read-only or another
                        // process holds it, so parsing is retried with read-only access. Any other
                        // error is wrapped in a FileOpeningException.
                        if (ex2 is IOException || ex2 is UnauthorizedAccessException)
                        {
                            try
                            {
                                riffChunk = CreateRiffChunk(FileFullName, FileAccess.Read);
                            }
                            catch (ThreadAbortException)
                            {
                                return;
                            }
                            catch (Exception ex3)
                            {
                                throw new FileOpeningException(FileFullName, PublishVariants.Error, ex3);
                            }
                        }
                        else
                        {
                            throw new FileOpeningException(FileFullName, PublishVariants.Error, ex2);
                        }
                    }
                }
                finally
                {
                    // The time is added to the running total rather than assigned. The stream
                    // phases below add to the same total again.
                    OperationStatistic.AnalizeMetadataDuration = OperationStatistic.AnalizeMetadataDuration.Add(DateTime.Now - timeStart);
                }
                #endregion

                #region Открытие файла
                timeStart = DateTime.Now;
                // Initialises the AVIFile library before the first AVIFile call. Dispose calls
                // AviUtils.FileExit for the matching cleanup.
                AviUtils.FileInit();
                try
                {
                    // A non-zero result is an AVIFile error code and becomes a
                    // FileOpeningException. The catch disposes first and wraps any other exception
                    // type, except a thread abort, which is rethrown as is.
                    var result = Avi.AVIFileOpen(ref aviFile, FileFullName, OF_PARSE | OF_SHARE_DENY_WRITE, 0);
                    if (result != 0)
                    {
                        var error = (AviError)Enum.Parse(typeof(AviError), ((uint)result).ToString());
                        throw new FileOpeningException(FileFullName, PublishVariants.Error);
                    }
                }
                catch (Exception ex)
                {
                    Dispose();
                    if (!(ex is ThreadAbortException) && !(ex is FileOpeningException))
                        throw new FileOpeningException(FileFullName, PublishVariants.Error, ex);
                    throw;
                }
                finally
                {
                    OperationStatistic.OpenStreamDuration = DateTime.Now - timeStart;
                }
                #endregion

                #region Определение информации о файле
                timeStart = DateTime.Now;
                try
                {
                    // Fills aviFileInfo. Its dwLength is used further down as the position of the
                    // last video frame.
                    int aviInfoResult = Avi.AVIFileInfo(aviFile, ref aviFileInfo, Marshal.SizeOf(aviFileInfo));
                    if (aviInfoResult != 0)
                    {
                        throw new FileHeadReadException(FileFullName);
                    }
                }
                catch (Exception ex)
                {
                    Dispose();
                    if (!(ex is ThreadAbortException))
                        throw new FileOpeningException(FileFullName, PublishVariants.Error, ex);
                    throw;
                }
                #endregion

                #region Определение потоков
                IntPtr pStream = IntPtr.Zero;
                try
                {
                    // Открытие видео-потока
                    var aviStreamOpenResult = Avi.AVIFileGetStream(aviFile, ref pStream, Avi.streamtypeVIDEO, 0);
                    if (aviStreamOpenResult != 0)
                        throw new VideoStreamNotFoundException(FileFullName);
                    videoStream = new AviVideoStream(pStream);
                    // The initial position is kept as firstFramePosition. GetFirstFrame rewinds
                    // the streams only while this value is not -1.
                    firstFramePosition = videoStream.CurrentPosition;
                    videoCodecExtraData = videoStream.ExtraData;
                    duration = videoStream.Duration;
                    videoFormat = videoStream.Format;
                    // dwRate is stored as the frame rate as is, with no scale applied.
                    videoFramerate = videoStream.AviStreamInfo.dwRate;
                    videoResolution = new VideoResolution(videoStream.Width, videoStream.Height);

                    // Открытие аудио-потоков
                    pStream = IntPtr.Zero;
                    // Audio stream indexes are tried from 0 upwards until AVIFileGetStream fails.
                    // Each stream gets StreamId i + 1, so the first audio stream is 1.
                    // ReadAudioFrame and the statistic code rely on this numbering.
                    for (var i = (short)0; Avi.AVIFileGetStream(aviFile, ref pStream, Avi.streamtypeAUDIO, i) == 0; i++)
                    {
                        if (audioStreams == null)
                            audioStreams = new List<AviAudioStream>();
                        var audioStream = new AviAudioStream(pStream, (short)(i + 1));
                        if (riffChunk != null)
                        {
                            StreamFormat audioFormat = audioStream.Format;
                            // An AAC stream gets FrameSize -1, which ReadFrame passes to
                            // AVIStreamRead as the sample count; -1 is AVISTREAMREAD_CONVENIENT,
                            // so AVIFile picks how many samples to read. Its position then
                            // advances by bytes read instead of samples. Other formats take their
                            // frame size from the RIFF index for that stream id.
                            if (audioFormat == StreamFormat.AAC || 
                                audioFormat == StreamFormat.AAC)
                                audioStream.FrameSize = -1;
                            else
                                audioStream.FrameSize = riffChunk.GetAudioFrameSize(audioStream.StreamId);
                        }
                        // Codec extra data and format details are taken from the first audio
                        // stream only. The later streams keep their own values on their wrappers.
                        if (audioCodecExtraData == null)
                            audioCodecExtraData = audioStream.ExtraData;
                        audioStreams.Add(audioStream);
                    }
                    if (audioStreams != null && audioStreams.Count > 0)
                    {
                        audioFormat = audioStreams[0].Format;
                        waveFormatEx = audioStreams[0].WaveFormat;
                    }
                }
                catch (ThreadAbortException)
                {
                    Dispose();
                    throw;
                }
                catch (VideoStreamNotFoundException)
                {
                    Dispose();
                    throw;
                }
                catch (Exception ex)
                {
                    Dispose();
                    throw new VideoStreamNotFoundException(FileFullName, ex);
                }
                #endregion

                // DateTime.MinValue means the caller gave no registration time, so the file's
                // creation time becomes the time of frame 0.
                if (firstFrameTime == DateTime.MinValue)
                    firstFrameTime = fileInfo.CreationTime;
                // Every stream is anchored to the same InitTime. Because of this, CurrentTime
                // values of video and audio streams can be compared directly in GetNextFrame.
                videoStream.InitTime = firstFrameTime;
                // The video end time is the time at position dwLength from AVIFileInfo.
                var videoLastFrameTime = videoStream.GetTimeByPosition(aviFileInfo.dwLength);
                var audioLastFrameTime = DateTime.MinValue;

                if (audioStreams != null)
                    foreach (var audioStream in audioStreams)
                    {
                        audioStream.InitTime = firstFrameTime;

                        #region Проверка необходимости компенсации аудио по длительности
                        // The shortfall is how much shorter this audio stream is than the video
                        // stream, in the units both Duration values use.
                        var audioCompensatingDuration = videoStream != null ? videoStream.Duration - audioStream.Duration : 0;
                        // The && is evaluated first, so the block runs either when compensation is
                        // on and audio is short, or for any FrameSize -1 stream. AAC streams
                        // therefore always have their first frame read so their samples per frame
                        // are known.
                        if (WithAudioCompensation && audioCompensatingDuration > 0 || audioStream.FrameSize == -1) // для проигрывания файлов только с рассинхронизированным аудио
                        {
                            // Reading a frame here rewinds and advances the streams. The position
                            // is saved so it can be put back afterwards. The nested lock taken by
                            // GetFirstFrame and GetNextFrame does not deadlock, because Monitor
                            // locks are re-entrant.
                            var inStreamPosition = StreamPosition;
                            using (var frame = GetEmptyFrame())
                                if (GetFirstFrame(frame, FrameType.A))
                                {
                                    // Frame stream ids are relative to audioStreams[0], whose
                                    // StreamId is 1, so StreamId - 1 identifies this stream. For
                                    // example, the second audio stream has StreamId 2 and its
                                    // frames carry StreamId 1. Audio frames are read until one
                                    // belongs to this stream.
                                    if (frame.StreamId != audioStream.StreamId - 1)
                                        while (GetNextFrame(frame, FrameType.A))
                                            if (frame.StreamId == audioStream.StreamId - 1)
                                                break;
                                    if (frame.StreamId == audioStream.StreamId - 1)
                                    {
                                        // Called with the first real frame of this stream, before
                                        // FrameDuration is read below. Its return value is not
                                        // used here.
                                        audioStream.GetSamplesPerFrame(frame.ContentPtr, frame.Length);
                                        if (WithAudioCompensation && audioStream.FrameDuration > 0)
                                        {
                                            // The number of compensation frames is the shortfall
                                            // divided by one frame's duration, truncated, with a
                                            // minimum of one. For example, a shortfall of 500 with
                                            // a frame duration of 128 gives 3.9, which becomes 3
                                            // frames, while a shortfall of 50 gives 0.39, which
                                            // still becomes 1 frame.
                                            var compensatingFramesByDurationAndFrameRateDouble = ((double)audioCompensatingDuration / (double)audioStream.FrameDuration);
                                            audioStream.CompensatingAudioFramesTotal = Math.Max((int)compensatingFramesByDurationAndFrameRateDouble, 1);
                                            if (audioStream.CompensatingAudioFramesTotal > 0 && log.IsDebugEnabled)
                                            {
                                                log.Debug(String.Format("Для файла {0} добавлены компенсационные аудиофреймы в количестве {1} (отклонение {2}).",
                                                    fileInfo.Name, audioStream.CompensatingAudioFramesTotal, compensatingFramesByDurationAndFrameRateDouble));
                                            }
                                        }
                                    }
                                }
                            // Puts back the position saved before probing. Before any video frame
                            // has been read, streamTime is the default DateTime, whose binary form
                            // is 0, so the setter rewinds all streams instead.
                            StreamPosition = inStreamPosition;
                        }
                        #endregion

                        // Despite its name, this value is the stream's end time, the time at its
                        // dwLength. The latest end time across all audio streams is kept.
                        var audioStreamDuration = audioStream.GetTimeByPosition(audioStream.AviStreamInfo.dwLength);
                        if (audioStreamDuration > audioLastFrameTime)
                            audioLastFrameTime = audioStreamDuration;
                    }

                // The file's last frame time is the later of the video end and the latest audio
                // end.
                lastFrameTime = videoLastFrameTime < audioLastFrameTime ? audioLastFrameTime : videoLastFrameTime;

                OperationStatistic.AnalizeMetadataDuration = OperationStatistic.AnalizeMetadataDuration.Add(DateTime.Now - timeStart);

                // isOpen is set only after every phase succeeds. ParseFileName runs after the lock
                // is released.
                isOpen = true;
            }
            ParseFileName();
        }

        /// <summary>
        /// Builds AVI metadata bytes with every chunk serialised, from the stream description and
        /// the frame statistic.
        /// </summary>
        public static byte[] CreateMetaData(StreamInfo streamInfo, FrameStatistic frameStatistic)
        {
            return CreateMetaData(streamInfo, frameStatistic, (List<string>)null);
        }

        /// <summary>
        /// Builds an "AVI " RiffCHUNK from the stream description and statistic, then serialises
        /// either the whole tree or only the chunks named in chunkList. It returns null when
        /// serialisation gives null or the thread is aborted. Other errors are wrapped in
        /// FrameStreamMetadataCreateException.
        /// </summary>
        public static byte[] CreateMetaData(StreamInfo streamInfo, FrameStatistic frameStatistic, List<string> chunkList)
        {
            try
            {
                var riffChunk = new RiffCHUNK("AVI ", 0, streamInfo, frameStatistic);

                using (var fileStream = new MemoryStream())
                {
                    byte[] byteArray = null;
                    if (chunkList != null && chunkList.Count > 0)
                        byteArray = riffChunk.ToByteArray(chunkList);
                    else
                        byteArray = riffChunk.ToByteArray();

                    if (byteArray != null)
                    {
                        // The bytes pass through a MemoryStream, and ToArray returns an array with
                        // the same contents.
                        fileStream.Write(byteArray, 0, byteArray.Length);
                        return fileStream.ToArray();
                    }
                    else
                        return null;
                }
            }
            catch (ThreadAbortException)
            {
                return null;
            }
            catch (Exception ex)
            {
                throw new FrameStreamMetadataCreateException(".avi", ex);
            }
        }

        /// <summary>
        /// Serialises only the leading AVI chunks: the RIFF "AVI " form, the "hdrl" header list and
        /// the "movi" list.
        /// </summary>
        public static byte[] CreateMetaDataHead(StreamInfo streamInfo, FrameStatistic frameStatistic)
        {
            return CreateMetaData(streamInfo, frameStatistic, new List<string>() { "AVI ", "hdrl", "movi" });
        }

        /// <summary>
        /// Serialises only the trailing "idx1" index chunk, which in the AVI layout follows the
        /// movie data.
        /// </summary>
        public static byte[] CreateMetaDataFoot(StreamInfo streamInfo, FrameStatistic frameStatistic)
        {
            return CreateMetaData(streamInfo, frameStatistic, new List<string>() { "idx1" });
        }

        /// <summary>
        /// Rewinds every stream to its initial position and then reads as GetNextFrame does. When
        /// firstFramePosition is -1, no rewind happens and reading continues from the current
        /// positions.
        /// </summary>
        public override bool GetFirstFrame(RawFrame frame, FrameType type)
        {
            if (firstFramePosition != -1)
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                        return false;

                    if (videoStream != null)
                        videoStream.InitCurrentPosition();

                    if (audioStreams != null)
                        foreach (var audioStream in audioStreams)
                            audioStream.InitCurrentPosition();
                }
            return GetNextFrame(frame, type);
        }

        /// <summary>
        /// Returns false when there is no frame object, no usable video (zero width or height), or
        /// the instance is disposed. For FrameType.Any it reads from whichever of audio or video is
        /// earliest in time.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public override bool GetNextFrame(RawFrame frame, FrameType type)
        {
            if (frame == null)
                return false;
            // videoStream is copied to a local because Dispose can set the field to null. The
            // check is done before the lock so that unusable streams return without waiting.
            var currentVideoStream = videoStream;
            if (currentVideoStream == null || currentVideoStream.Width == 0 || currentVideoStream.Height == 0)
                return false;
            if ((bool)isDisposed)
                return false;

            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return false;
                var streamType = type;
                // Any picks audio when the earliest audio stream's current time is strictly before
                // the video time. For example, audio at .480 and video at .500 gives audio, and a
                // tie goes to video.
                if (streamType == FrameType.Any)
                {
                    if (audioStreams == null)
                        streamType = FrameType.V;
                    else
                    {
                        DateTime minAudioStreamTime = DateTime.MaxValue;
                        foreach (var audioStream in audioStreams)
                            if (audioStream.CurrentTime < minAudioStreamTime)
                                minAudioStreamTime = audioStream.CurrentTime;
                        streamType = minAudioStreamTime < videoStream.CurrentTime ? FrameType.A : FrameType.V;
                    }
                }
                if (streamType == FrameType.A && audioStreams == null)
                    return false;

                bool frameReaded = false;

                if (streamType == FrameType.V || streamType == FrameType.I)   // первый видеофрейм или следующий видеофрейм
                    frameReaded = ReadVideoFrame(frame);
                if (!frameReaded && type != FrameType.V && streamType != FrameType.I) // первый аудиофрейм или следующий аудиофрейм
                    frameReaded = ReadAudioFrame(frame);
                if (!frameReaded && streamType == FrameType.A && type != FrameType.A)  // аудио нет - следующий видеофрейм
                    frameReaded = ReadVideoFrame(frame);

                return frameReaded;
            }
        }

        /// <summary>
        /// Reads one video frame at the current position. Only on success does it advance the
        /// position, attach the codec extra data and set StreamId 0. A failed read leaves the
        /// position unchanged.
        /// </summary>
        private bool ReadVideoFrame(RawFrame frame)
        {
            var frameReaded = ReadFrame(frame, FrameType.V, videoStream, 1);
            if (frameReaded)
            {
                videoStream.CurrentPosition++;
                frame.VideoCodecExtraData = videoStream.ExtraData;
                frame.StreamId = 0;
            }
            return frameReaded;
        }

        /// <summary>
        /// Tries the audio streams in order of current time, earliest first, skipping streams whose
        /// time is DateTime.MaxValue, and stops at the first stream that yields a frame. An
        /// exhausted stream therefore lets the next one supply the frame. For example, with streams
        /// at .400 and .380, the second stream is tried first.
        /// </summary>
        private bool ReadAudioFrame(RawFrame frame)
        {
            var frameReaded = false;
            if (audioStreams != null)
            {
                var audioStreamsByCurrentTime = audioStreams.Where((x) => x.CurrentTime != DateTime.MaxValue).OrderBy(x => x.CurrentTime);
                foreach (var audioStream in audioStreamsByCurrentTime)
                {
                    frameReaded = ReadFrame(frame, FrameType.A, audioStream, audioStream.FrameSize);
                    if (frameReaded)
                    {
                        var samplesPerFrame = audioStream.GetSamplesPerFrame(frame.ContentPtr, frame.Length);
                        audioStream.SamplesTotal += samplesPerFrame;
                        // A normal stream advances by the samples in the frame. A FrameSize -1
                        // stream advances by the byte length of the frame.
                        audioStream.CurrentPosition += audioStream.FrameSize != -1 ? samplesPerFrame : frame.Length;
                        // Stream ids are made relative to the first audio stream, so audio frames
                        // are numbered from 0.
                        frame.StreamId = (short)(audioStream.StreamId - audioStreams[0].StreamId);
                        frame.AudioFormat = audioStream.Format;
                        frame.WaveFormat = audioStream.WaveFormat;
                        frame.AudioCodecExtraData = audioStream.ExtraData;
                        break;
                    }
                }
            }
            return frameReaded;
        }

        /// <summary>
        /// Reads desiredSamples samples at the stream's position into a new unmanaged buffer and
        /// fills the frame from it. When the read fails for audio, it falls back to the stream's
        /// compensation frames. Native access violations are turned into Avifil32InternalException;
        /// the attribute lets this catch see them on .NET Framework. The wrapped exception becomes
        /// ReadingNextFrameException.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private bool ReadFrame(RawFrame frame, FrameType desiredType, AviDataStream dataStream, int desiredSamples)
        {
            try
            {
                const int AVIERR_OK = 0;

                // A count above 1 is an audio frame size used directly as the byte length. A count
                // of 1 (video) or -1 (AAC) gets a width × height × 4 byte buffer. For example,
                // 640×480 gives 1,228,800 bytes.
                frame_length = desiredSamples > 1 ? 
                    desiredSamples : 
                    videoStream.Width * videoStream.Height * 4;
                frame_content_ptr = Marshal.AllocHGlobal(frame_length);
                #region Чтение фрейма
                int desiredLengthCopied = 0;
                int desiredSamplesCopied = 0;
                // A read counts only when AVIStreamRead reports success and copied at least one
                // sample. Otherwise control falls through to the compensation check.
                if (Avi.AVIStreamRead(dataStream.Stream, dataStream.CurrentPosition, desiredSamples, frame_content_ptr, frame_length, ref desiredLengthCopied, ref desiredSamplesCopied) == AVIERR_OK && desiredSamplesCopied > 0)
                {
                    FrameType frameType;
                    if (desiredType == FrameType.A)
                        frameType = FrameType.A;
                    else
                        frameType = isKeyFrame(dataStream.CurrentPosition) ? FrameType.I : FrameType.P;
                    DateTime streamTime = dataStream.CurrentTime;
                    // Only video reads update the instance's streamTime, which the StreamPosition
                    // getter reports.
                    if (desiredType != FrameType.A)
                        this.streamTime = streamTime;
                    // The buffer is freed in the finally block as soon as this method returns, so
                    // the frame cannot rely on the pointer afterwards.
                    frame.Fill(frame_content_ptr, desiredLengthCopied, frameType, streamTime, this);
                    return true;
                }
                #endregion

                #region Проверка необходимости компенсации длительности аудио
                if (desiredType == FrameType.A)
                {
                    var audioStream = dataStream as AviAudioStream;
                    // Once real audio runs out, the stream hands out its compensation frames one
                    // per call until it returns IntPtr.Zero. Each frame is filled with FrameSize
                    // bytes at the stream's current time.
                    IntPtr compensatingAudioFramePtr = audioStream.GetNextCompensatingAudioFrame();
                    if (compensatingAudioFramePtr != IntPtr.Zero)
                    {
                        frame.Fill(compensatingAudioFramePtr, audioStream.FrameSize, FrameType.A, dataStream.CurrentTime, this);
                        return true;
                    }
                }
                #endregion
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                var initEx = ex is AccessViolationException ?
                    new Avifil32InternalException("AccessViolationException", ex.Message) : ex;
                throw new ReadingNextFrameException(IP, FileFullName, initEx);
            }
            finally
            {
                // The buffer is freed on every path, success included, and frame_length is reset
                // for the next call.
                if (frame_content_ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(frame_content_ptr);
                    frame_content_ptr = IntPtr.Zero;
                }
                frame_length = 0;
            }
            return false;
        }

        /// <summary>
        /// Returns the frame index of a key frame near wantedTime, or -1 when disposed or when none
        /// is found. Before searches backwards, After searches forwards, and any other type picks
        /// the nearer key frame. With videoFrameNumbers it scans the statistic; without it, it asks
        /// AVIStreamFindSample, retrying with FindAny for MJPEG when the key search returns 0 or
        /// less.
        /// </summary>
        public override long GetNearIntraPosition(DateTime wantedTime, PositionSeekType type)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return -1;

                // A time before the first frame, for any type other than Before, returns the first
                // key frame from position 0.
                if (wantedTime < firstFrameTime && type != PositionSeekType.Before)
                    return Avi.AVIStreamFindSample(videoStream.Stream, 0, FindKey);

                var position = GetPositionByTime(videoStream.Stream, wantedTime);
                if (position == -1)
                    return -1;

                if (type == PositionSeekType.Before)
                {
                    if (videoFrameNumbers != null)
                    {
                        // The scan starts at position or the last index, whichever is smaller, so
                        // a time past the end still searches back from the last frame.
                        for (var n = position < videoFrameNumbers.Count - 1 ? position : videoFrameNumbers.Count - 1; n > -1; n--)
                            if (frameStatistic[videoFrameNumbers[n]].type == FrameType.I)
                                return n;
                        return -1;
                    }
                    else
                    {
                        var frame = Avi.AVIStreamFindSample(videoStream.Stream, position, FindPrev | FindFromStart | FindKey);
                        if (frame <= 0 && VideoFormat == StreamFormat.MJPEG)
                            frame = Avi.AVIStreamFindSample(videoStream.Stream, position, FindPrev | FindFromStart | FindAny);
                        return frame;
                    }
                }

                if (type == PositionSeekType.After)
                {
                    if (videoFrameNumbers != null)
                    {
                        for (var n = position; n < videoFrameNumbers.Count; n++)
                            if (frameStatistic[videoFrameNumbers[n]].type == FrameType.I)
                                return n;
                        return -1;
                    }
                    else
                    {
                        var frame = Avi.AVIStreamFindSample(videoStream.Stream, position, FindNext | FindFromStart | FindKey);
                        if (frame <= 0 && VideoFormat == StreamFormat.MJPEG)
                            frame = Avi.AVIStreamFindSample(videoStream.Stream, position, FindNext | FindFromStart | FindAny);
                        return frame;
                    }
                }

                // Nearest mode searches backwards first and remembers the distance. A distance of
                // 0 means the position itself is a key frame and is returned. Otherwise a key
                // frame ahead is taken only if it is strictly closer. For example, at position 10
                // with keys at 7 and 13, both distances are 3 and 7 wins. With a key at 12
                // instead, 12 wins.
                if (videoFrameNumbers != null)
                {
                    var keyFramePositionBefore = -1;
                    var framesCountBefore = -1;
                    // сначала поиск назад, чтоб сократить последовательность чтения фреймов (не важно какой случай - везде раздвижка со старт фрейма проиграется побыстрее)
                    for (var n = position < videoFrameNumbers.Count - 1 ? position : videoFrameNumbers.Count - 1; n > -1; n--)
                        if (frameStatistic[videoFrameNumbers[n]].type == FrameType.I)
                        {
                            keyFramePositionBefore = n;
                            framesCountBefore = position - n;
                            break;
                        }
                    if (framesCountBefore != 0)
                    {
                        // следующим этапом поиск вперед. Если количество фреймов равное, то выбирается предыдущий ключевой фрейм
                        for (var n = position; n < videoFrameNumbers.Count; n++)
                            if (frameStatistic[videoFrameNumbers[n]].type == FrameType.I)
                            {
                                if (n - position >= framesCountBefore)
                                    break;
                                keyFramePositionBefore = n;
                                break;
                            }
                    }
                    return keyFramePositionBefore;
                }
                else
                {
                    var frame = Avi.AVIStreamFindSample(videoStream.Stream, position, FindFromStart | FindKey);
                    if (frame <= 0 && VideoFormat == StreamFormat.MJPEG)
                        frame = Avi.AVIStreamFindSample(videoStream.Stream, position, FindFromStart | FindAny);
                    return frame;
                }
            }
        }

        /// <summary>
        /// Seeks video to an absolute frame index and aligns each audio stream to the same time,
        /// then reads the video frame. A position outside int range makes Convert.ToInt32 throw
        /// OverflowException.
        /// </summary>
        public override bool GetFrame(long position, RawFrame frame)
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return false;
                videoStream.CurrentPosition = Convert.ToInt32(position);
                if (audioStreams != null)
                {
                    var frameVideoTimeMs = Avi.AVIStreamSampleToTime(videoStream.Stream, videoStream.CurrentPosition);
                    foreach (var audioStream in audioStreams)
                    {
                        // The video frame's time in milliseconds is converted to an audio sample
                        // number.
                        audioStream.CurrentPosition = Avi.AVIStreamTimeToSample(audioStream.Stream, frameVideoTimeMs);
                        if (riffChunk != null && riffChunk.AudioFrameSize > 0)
                            audioStream.CurrentPosition = (int)Math.Ceiling((double)audioStream.CurrentPosition / riffChunk.AudioFrameSize) * riffChunk.AudioFrameSize;
                        var samplesPerFrame = audioStream.GetSamplesPerFrame(IntPtr.Zero, 0);
                        if (audioStream.FrameSize != -1 && samplesPerFrame > 0)
                            audioStream.SamplesTotal = audioStream.CurrentPosition / samplesPerFrame;
                    }
                }
                // Reads the video frame only. The audio positions set above are used by the next
                // Any or A read.
                return GetNextFrame(frame, FrameType.V);
            }
        }

        /// <summary>
        /// Builds the statistic once and caches it; later calls return the same list. The RIFF
        /// index is used first, and an FFmpeg-based stream over the same file is the fallback. Each
        /// item then gets a time, video frame indexes are recorded in videoFrameNumbers, and audio
        /// compensation items are added at the end.
        /// </summary>
        public override List<FrameStatisticItem> GetFrameStatistic()
        {
            if (frameStatistic == null)
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                        return null;

                    try
                    {
                        var timeUpdateFrameStatisticStart = DateTime.Now;
                        if (riffChunk != null)
                        {
                            frameStatistic = riffChunk.GetFrameStatistic();
                            OperationStatistic.CreateFrameStatisticDuration = DateTime.Now - timeUpdateFrameStatisticStart;
                        }

                        if (frameStatistic == null)
                            using (var fileStreamFFmpeg = new FrameStreamFFmpeg(fileInfo, firstFrameTime))
                            {
                                frameStatistic = fileStreamFFmpeg.GetFrameStatistic();
                                if (frameStatistic != null)
                                    frameStatistic = new List<FrameStatisticItem>(frameStatistic);
                            }

                        var timeProcessingFrameStatisticStart = DateTime.Now;

                        var videoFramesCounter = 0;
                        var frameCounter = 0;
                        // Keyed by audio stream id, this holds the running sample count of each
                        // stream, and the time of each audio item is taken from it.
                        var videoStartTimes = new Dictionary<short, int>();
                        foreach (FrameStatisticItem statisticItem in frameStatistic)
                        {
                            frameCounter++;
                            // Audio item stream ids are 1-based, matching audioStreams[streamId -
                            // 1]. An audio item whose id is beyond the stream count is left
                            // without a new time.
                            if (statisticItem.type == FrameType.A && audioStreams != null && statisticItem.streamId <= audioStreams.Count)
                            {
                                if (!videoStartTimes.ContainsKey(statisticItem.streamId))
                                    videoStartTimes[statisticItem.streamId] = 0;
                                int samplesPerFrame = audioStreams[statisticItem.streamId - 1].GetSamplesPerFrame(IntPtr.Zero, 0);
                                // When the stream cannot report samples per frame, the count is
                                // derived from the item size. For example, 320 bytes at 8 bits per
                                // sample gives 320 samples, and at 16 bits gives 160. The
                                // block-align branch gives 320 / 2 = 160 when nBlockAlign is 2.
                                if (samplesPerFrame == 0)
                                {
                                    if (audioStreams[statisticItem.streamId - 1].WaveFormat.wBitsPerSample > 0)
                                        samplesPerFrame = statisticItem.size * 8 / audioStreams[statisticItem.streamId - 1].WaveFormat.wBitsPerSample;
                                    else if (audioStreams[statisticItem.streamId - 1].WaveFormat.nBlockAlign > 0)
                                        samplesPerFrame = statisticItem.size / audioStreams[statisticItem.streamId - 1].WaveFormat.nBlockAlign;
                                }
                                statisticItem.frameTime = audioStreams[statisticItem.streamId - 1].GetTimeByPosition(videoStartTimes[statisticItem.streamId]);
                                videoStartTimes[statisticItem.streamId] += samplesPerFrame;
                            }
                            else if (statisticItem.type != FrameType.A && videoStream != null)
                            {
                                // Video items are timed by their running video index, and their
                                // index in the statistic is stored. For example, the third video
                                // item gets the time of video position 2.
                                statisticItem.frameTime = videoStream.GetTimeByPosition(videoFramesCounter++);
                                if (videoFrameNumbers == null)
                                    videoFrameNumbers = new List<int>();
                                videoFrameNumbers.Add(frameCounter - 1);
                            }
                        }

                        // For each audio stream, CompensatingAudioFramesTotal extra audio items
                        // are appended after the last item. Their byte positions continue from the
                        // end of that item, and their times start one FrameDuration after the
                        // stream's end. Last() is read again for each stream, so a second stream's
                        // items continue after the first stream's items.
                        if (audioStreams != null && frameStatistic.Count > 0)
                        {
                            foreach (var audioStream in audioStreams)
                            {
                                if (!videoStartTimes.ContainsKey(audioStream.StreamId))
                                    videoStartTimes[audioStream.StreamId] = 0;
                                var frameTime = audioStream.GetTimeByPosition(videoStartTimes[audioStream.StreamId]);
                                var lastFrameStatistic = frameStatistic.Last();
                                var framePosition = lastFrameStatistic.streamPosition + lastFrameStatistic.size;
                                for (var i = 0; i < audioStream.CompensatingAudioFramesTotal; i++)
                                {
                                    frameTime = frameTime.AddMilliseconds(audioStream.FrameDuration);
                                    frameStatistic.Add(new FrameStatisticItem(FrameType.A, frameTime,
                                        framePosition, audioStream.FrameSize, audioStream.StreamId, fileInfo.Name));
                                    // For example, if the last item starts at 5000 with size 200,
                                    // compensation items start at 5200, 5200 + FrameSize, and so
                                    // on.
                                    framePosition += audioStream.FrameSize;
                                }
                            }
                        }
                        OperationStatistic.ProcessingFrameStatisticDuration = DateTime.Now - timeProcessingFrameStatisticStart;
                    }
                    catch (Exception ex)
                    {
                        throw new FrameStatisticUpdateException(IP, FileFullName, ex);
                    }
                }
            return frameStatistic;
        }

        /// <summary>
        /// Scans a damaged AVI byte by byte for movie chunk headers and copies recognised video and
        /// audio chunks into a new AVI file. It returns true only when a video track was created;
        /// otherwise the destination file is deleted. ThreadAbortException is caught, and the
        /// runtime raises it again at the end of that catch after the finally cleanup. Other errors
        /// become RepairFileException.
        /// </summary>
        public static bool RepairFile(string srcFileName, string dstFileName, RepairFrameCallback callback = null)
        {
            AviFileManager aviWrFile = null;
            StreamFrame frame = null;
            bool normal_end = false;

            try
            {
                using (var srcStream = new FileStream(srcFileName, FileMode.Open, FileAccess.Read))
                {
                    int totalReadLen = 0;
                    // A chunk header is 8 bytes: a 4-character id followed by a 4-byte
                    // little-endian length.
                    int chunkHeaderSize = sizeof(uint) + sizeof(uint);
                    int iflstreams = 0;
                    int aflstreams = 0;
                    int totalframecounter = 0;
                    byte[] chunkHeaderBuf = new byte[chunkHeaderSize];
                    byte[] chunkBuf = null;
                    String bufStr;
                    StreamInfo streamInfo = new StreamInfo();
                    frame = new StreamFrame(1, streamInfo);
                    aviWrFile = new AviFileManager(dstFileName, false);
                    FrameType frameType;
                    VideoStream videoTrack = null;
                    AudioStream audioTrack = null;
                    
                    // The loop stops within 4 bytes of the end or when a full header can no longer
                    // be read.
                    while ((totalReadLen < srcStream.Length - 4) && srcStream.Read(chunkHeaderBuf, 0, chunkHeaderSize) == chunkHeaderSize)
                    {
                        totalReadLen += chunkHeaderSize;
                        bufStr = Encoding.Default.GetString(chunkHeaderBuf, 0, 4);
                        // Only ids ending in "dc", "wb" or "db" are treated as frame chunks. Any
                        // other id falls to the sliding step at the bottom of the loop.
                        if (bufStr.Substring(2, 2) == "dc" || bufStr.Substring(2, 2) == "wb" || bufStr.Substring(2, 2) == "db")
                        {
                            int chunkLen = BitConverter.ToInt32(chunkHeaderBuf, 4);

                            // A header is rejected when the stream number is not "00" or "01", or
                            // when the length is not between 1 and 120000. The reader then steps
                            // back 7 bytes, so the next attempt starts one byte later. For
                            // example, a rejected header read at offset 100 leads to the next read
                            // at offset 101.
                            if ((((bufStr.Substring(0, 2) != "00") && (bufStr.Substring(0, 2) != "01"))) ||
                                (chunkLen <= 0) ||
                                (chunkLen > 120000))
                            {
                                totalReadLen -= (chunkHeaderSize - 1);
                                srcStream.Seek(-(chunkHeaderSize - 1), SeekOrigin.Current);
                            }
                            else
                            {
                                // A chunk of length 16 is not copied. The reader skips 16 − 8 = 8
                                // bytes past the header and resumes scanning there.
                                if (chunkLen == 16)
                                {
                                    totalReadLen += chunkLen - chunkHeaderSize;
                                    srcStream.Seek(chunkLen - chunkHeaderSize, SeekOrigin.Current);
                                }
                                else if (bufStr.Substring(2, 2) == "dc" || bufStr.Substring(2, 2) == "db")
                                {
                                    totalReadLen += chunkLen;
                                    switch (bufStr.Substring(2, 2))
                                    {
                                        case "dc":
                                            iflstreams++;
                                            break;
                                        case "db":
                                            aflstreams++;
                                            break;
                                    }
                                    if (chunkBuf == null || chunkBuf.Length < chunkLen)
                                        chunkBuf = new byte[chunkLen];
                                    if (srcStream.Read(chunkBuf, 0, chunkLen) == chunkLen)
                                    {
                                        #region Распознавание видеотрека

                                        // The first chunk whose bytes parse as an H.264 sequence
                                        // parameter set creates an H.264 track, with its frame
                                        // rate set to 15. Failing that, MPEG-4 parameters with a
                                        // resolution create an XVID track at the parsed frame
                                        // rate. Chunks read before either succeeds are dropped.
                                        if (videoTrack == null)
                                        {
                                            H264SeqParameter h264SeqParameter = VideoDecoder.GetH264SeqParameter(chunkBuf);
                                            if (h264SeqParameter != null)
                                            {
                                                streamInfo.VideoFormat = StreamFormat.H264;
                                                streamInfo.Resolution = (VideoResolution)h264SeqParameter.Resolution.Clone();
                                                streamInfo.Fps = 15;
                                                videoTrack = aviWrFile.AddVideoStream(false,
                                                    (int)streamInfo.Fps,
                                                    streamInfo.Resolution.Width * 
                                                    streamInfo.Resolution.Height * 4,
                                                    streamInfo.Resolution.Width,
                                                    streamInfo.Resolution.Height,
                                                    PixelFormat.Format32bppArgb,
                                                    Formats.FOURCC_H264, -1);
                                            }
                                            else
                                            {
                                                MPEG4StreamParameter mpeg4StreamParameter = VideoDecoder.GetMPEG4StreamParameters(chunkBuf);
                                                if (mpeg4StreamParameter != null)
                                                {
                                                    if (mpeg4StreamParameter.Resolution != null)
                                                    {
                                                        streamInfo.VideoFormat = StreamFormat.MPEG4;
                                                        streamInfo.Resolution = (VideoResolution)mpeg4StreamParameter.Resolution.Clone();
                                                        streamInfo.Fps = (float)mpeg4StreamParameter.Fps;
                                                        videoTrack = aviWrFile.AddVideoStream(false,
                                                            (int)streamInfo.Fps,
                                                            streamInfo.Resolution.Width *
                                                            streamInfo.Resolution.Height * 4,
                                                            streamInfo.Resolution.Width,
                                                            streamInfo.Resolution.Height,
                                                            PixelFormat.Format32bppArgb,
                                                            Formats.FOURCC_XVID, -1);
                                                    }
                                                }
                                            }
                                        }

                                        #endregion

                                        if (videoTrack != null)
                                        {
                                            #region Обработка видеофрейма

                                            frameType = FrameType.Any;
                                            switch (streamInfo.VideoFormat)
                                            {
                                                case StreamFormat.MPEG4:
                                                    frameType = BaseFrame.GetMpeg4FrameType(chunkBuf, chunkBuf.Length);
                                                    break;
                                                case StreamFormat.H264:
                                                    frameType = BaseFrame.GetH264FrameType(chunkBuf, chunkBuf.Length);
                                                    break;
                                            }
                                            if ((frameType == FrameType.I) ||
                                                (frameType == FrameType.P))
                                            {
                                                videoTrack.AddFrame(chunkBuf, chunkLen, (frameType == FrameType.I), 1);

                                                if (callback != null)
                                                {
                                                    try
                                                    {
                                                        // The shared frame object is refilled from the chunk
                                                        // for each callback. A subscriber exception is
                                                        // published and does not stop the repair.
                                                        frame.ParsingBuffer(chunkBuf, 0, chunkLen, false);
                                                        frame.Type = frameType;
                                                        callback(new OnFrameRepairEventArgs(srcFileName, (iflstreams + aflstreams)),
                                                            frame);
                                                    }
                                                    catch (ThreadAbortException) { }
                                                    catch (Exception e2)
                                                    {
                                                        ExceptionManager.Publish(new OnFrameRepairSubscriberException(srcFileName, e2));
                                                    }
                                                }
                                            }
                                            #endregion

                                        } // videoTrack!=null
                                    }  //chunkLen == readLen

                                }
                                else
                                {
                                    #region Обработка аудиофрейма

                                    if (chunkBuf == null || chunkBuf.Length < chunkLen)
                                        chunkBuf = new byte[chunkLen];
                                    if (srcStream.Read(chunkBuf, 0, chunkLen) == chunkLen)
                                    {
                                        // The audio track is created only once a video track
                                        // exists, so audio chunks before the first recognised
                                        // video frame are dropped. It is fixed at 8000 Hz and 8
                                        // bits.
                                        if ((audioTrack == null) && (videoTrack != null))
                                        {
                                            //PCM A-Low, 8000ГЖ (8bit)
                                            audioTrack = aviWrFile.AddAudioStream(8000, 8, 7);
                                        }
                                        if (audioTrack != null)
                                        {
                                            audioTrack.AddFrame(chunkBuf, chunkLen, 0);
                                            if (callback != null)
                                            {
                                                try
                                                {
                                                    frame.ParsingBuffer(chunkBuf, 0, chunkLen, false);
                                                    frame.Type = FrameType.A;
                                                    callback(new OnFrameRepairEventArgs(srcFileName, totalframecounter),
                                                        frame);
                                                }
                                                catch (ThreadAbortException) { }
                                                catch (Exception e2)
                                                {
                                                    ExceptionManager.Publish(new OnFrameRepairSubscriberException(srcFileName, e2));
                                                }
                                            }
                                        }
                                    }
                                    #endregion

                                    // The audio chunk's length is counted whether or not the full
                                    // chunk was read or written, and so is the audio running
                                    // number.
                                    totalReadLen += chunkLen;
                                    totalframecounter++;
                                }   //chunklen!=16
                            }   //chunklen > 0
                        } // bufStr ...
                        else
                        {
                            // When the id does not match, the same back-7-byte step slides the
                            // scan forward one byte.
                            totalReadLen -= (chunkHeaderSize - 1);
                            srcStream.Seek(-(chunkHeaderSize - 1), SeekOrigin.Current);
                        }
                    }  //while

                    //всё прошло хорошо
                    normal_end = (videoTrack != null);
                    
                }   //srcStream
            }
            catch (ThreadAbortException) { }
            catch(Exception e)
            {
                throw new RepairFileException(srcFileName, e);
            }
            finally
            {
                //Закрываем результирующий файл
                if (aviWrFile != null)
                    try
                    {
                        // The output is closed on every path before any delete, and errors from
                        // closing or deleting are ignored.
                        aviWrFile.Close();
                    }
                    catch { }
                //Если ошибка, то удаляем результирующий файл
                if (!normal_end)
                    try
                    {
                        File.Delete(dstFileName);
                    }
                    catch { }

                if (frame != null)
                    try
                    {
                        frame.Dispose();
                    }
                    catch { }

            }
            return normal_end;
        }

        /// <summary>
        /// Builds a new instance on the same path with the same first-frame time, which the
        /// constructor does not open, and copies state into it through CopyTo.
        /// </summary>
        public override object Clone()
        {
            var frameStreamAVI = new FrameStreamAVI(new FileInfo(fileInfo.FullName), firstFrameTime);
            CopyTo(frameStreamAVI);
            return frameStreamAVI;
        }

        protected override void CopyTo(FrameStream frameStream)
        {
            base.CopyTo(frameStream);
            var frameStreamAVI = frameStream as FrameStreamAVI;
            // The clone gets its own copy of the video index list, so disposing one instance does
            // not clear the other's list.
            if (frameStreamAVI != null && videoFrameNumbers != null && videoFrameNumbers.Count > 0)
                frameStreamAVI.videoFrameNumbers = new List<int>(videoFrameNumbers);
        }

        /// <summary>
        /// Releases the video stream, then every audio stream, then the file handle, then any
        /// leftover read buffer, and finally calls AviUtils.FileExit, all under the lock. Each
        /// native release failure is published instead of thrown, with access violations wrapped,
        /// so that the later releases still run. It is also called from failed OpenFile phases
        /// while the lock is held, which works because the lock is re-entrant.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public override void Dispose()
        {
            if ((bool)isDisposed)
                return;
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;

                base.Dispose();

                if (videoStream != null)
                {
                    if (videoStream.Stream != IntPtr.Zero)
                    {
                        try
                        {
                            Avi.AVIStreamRelease(videoStream.Stream);
                        }
                        catch (Exception ex)
                        {
                            var initEx = ex is AccessViolationException ?
                                new Avifil32InternalException("AccessViolationException", ex.Message) : ex;
                            ExceptionManager.Publish(new FileCloseException(FileFullName, initEx));
                        }
                    }
                    videoStream.Dispose();
                    videoStream = null;
                }

                if (audioStreams != null)
                {
                    foreach (var audioStream in audioStreams)
                    {
                        try
                        {
                            Avi.AVIStreamRelease(audioStream.Stream);
                        }
                        catch (Exception ex)
                        {
                            var initEx = ex is AccessViolationException ?
                                new Avifil32InternalException("AccessViolationException", ex.Message) : ex;
                            ExceptionManager.Publish(new FileCloseException(FileFullName, initEx));
                        }
                        audioStream.Dispose();
                    }
                    // The list is cleared and nulled so that later reads see no audio and return
                    // early.
                    audioStreams.Clear();
                    audioStreams = null;
                }

                if (aviFile != IntPtr.Zero)
                    try
                    {
                        Avi.AVIFileRelease(aviFile);
                    }
                    catch (Exception ex)
                    {
                        var initEx = ex is AccessViolationException ?
                            new Avifil32InternalException("AccessViolationException", ex.Message) : ex;
                        ExceptionManager.Publish(new FileCloseException(FileFullName, initEx));
                    }
                    finally
                    {
                        aviFile = IntPtr.Zero;
                    }

                if (frame_content_ptr != IntPtr.Zero)
                    try
                    {
                        Marshal.FreeHGlobal(frame_content_ptr);
                    }
                    catch (Exception ex)
                    {
                        var initEx = ex is AccessViolationException ?
                            new Avifil32InternalException("AccessViolationException", ex.Message) : ex;
                        ExceptionManager.Publish(new FileCloseException(FileFullName, initEx));
                    }
                    finally
                    {
                        frame_content_ptr = IntPtr.Zero;
                    }

                AviUtils.FileExit();
            }
            // The RIFF tree and the index list are cleared after the lock is released.
            riffChunk = null;
            if (videoFrameNumbers != null)
            {
                videoFrameNumbers.Clear();
                videoFrameNumbers = null;
            }
        }

        /// <summary>
        /// Maps a time to a position in the given stream, or returns -1 for a null stream. Audio
        /// streams and video without an index list use AVIStreamTimeToSample on the millisecond
        /// offset from firstFrameTime. Video with an index list uses a binary search over the
        /// statistic times and returns the nearest video frame index.
        /// </summary>
        private int GetPositionByTime(IntPtr stream, DateTime time)
        {
            if (stream == IntPtr.Zero)
                return -1;

            if (audioStreams != null && audioStreams.Any(s => s.Stream == stream))
                return Avi.AVIStreamTimeToSample(stream, (int)(time - firstFrameTime).TotalMilliseconds);

            if (videoFrameNumbers != null)
            {
                int minFrameNumber = 0;
                int maxFrameNumber = videoFrameNumbers.Count - 1;
                int curFrameNumber = 0;
                // The search narrows the range until the two bounds are adjacent, stopping early
                // on an exact match. For example, with frame times 0, 40, 80 and 120 ms and a
                // target of 90, the bounds end at 2 and 3. Since 120 − 90 = 30 is not less than 90
                // − 80 = 10, the result is 2. A tie in distance returns the lower index.
                while (maxFrameNumber - minFrameNumber > 1)
                {
                    curFrameNumber = (minFrameNumber + maxFrameNumber) >> 1;
                    if (frameStatistic[videoFrameNumbers[curFrameNumber]].frameTime == time)
                        break;
                    if (frameStatistic[videoFrameNumbers[curFrameNumber]].frameTime >= time)
                        maxFrameNumber = curFrameNumber;
                    if (frameStatistic[videoFrameNumbers[curFrameNumber]].frameTime <= time)
                        minFrameNumber = curFrameNumber;
                }
                if (frameStatistic[videoFrameNumbers[curFrameNumber]].frameTime == time)
                    return (curFrameNumber);

                return frameStatistic[videoFrameNumbers[maxFrameNumber]].frameTime - time <
                    time - frameStatistic[videoFrameNumbers[minFrameNumber]].frameTime ?
                    maxFrameNumber : minFrameNumber;
            }
            else
                return Avi.AVIStreamTimeToSample(stream, (int)(time - firstFrameTime).TotalMilliseconds);
        }

        /// <summary>
        /// With the statistic index, a position is a key frame when its item type is I; positions
        /// past the list are not key frames. Without it, the AVIFile search started at position
        /// must return that same position. For MJPEG the search uses FindAny, so every existing
        /// frame counts.
        /// </summary>
        private bool isKeyFrame(int position)
        {
            if (videoFrameNumbers != null)
                return position < videoFrameNumbers.Count ? frameStatistic[videoFrameNumbers[position]].type == FrameType.I : false;
            else
                return videoFormat == StreamFormat.MJPEG ?
                    Avi.AVIStreamFindSample(videoStream.Stream, position, FindAny) == position :
                    Avi.AVIStreamFindSample(videoStream.Stream, position, FindKey) == position;
        }

        /// <summary>
        /// Reads the 8-byte file header: a 4-character id and a little-endian size. Only a "RIFF"
        /// id leads to parsing the rest of the stream into a RiffCHUNK; any other id returns null.
        /// The default read-write access is why OpenFile retries with read-only access when opening
        /// fails.
        /// </summary>
        public static RiffCHUNK CreateRiffChunk(string fileFullName, FileAccess fileAccess = FileAccess.ReadWrite)
        {
            RiffCHUNK result = null;
            using (var fileStream = new FileStream(fileFullName, FileMode.Open, fileAccess))
            {
                byte[] fileHeadBuffer = new byte[8];
                fileStream.Read(fileHeadBuffer, 0, 8);
                String chunkID = Encoding.Default.GetString(fileHeadBuffer, 0, 4);
                int chunkSize = BitConverter.ToInt32(fileHeadBuffer, 4);
                if (chunkID == "RIFF")
                {
                    result = new RiffCHUNK(Path.GetFileName(fileFullName));
                    result.Parse(fileStream, chunkSize);
                }
            }
            return result;
        }
    }
}
