/*
 * Reads recorded camera files, laid out as a sequence of records each made of a fixed-size frame
 * header followed by nByteNum payload bytes, and exposes their stream metadata and frame-by-frame
 * access. OpenFile checks a four-byte magic, then either loads a file header struct or skips a
 * 512-byte block, and reads the first video frame to fill the extended video head and derive frame
 * rates. GetNextFrame, SeekTime and GetFrameStatistic all walk the same header-then-payload layout
 * under a lock on the stream, share the frame_content buffer, and record key-frame offsets in
 * intraVideoFramesPositions, which GetNearIntraPosition later searches. Format properties use the
 * extended frame heads when CheckExtFlag is true and otherwise fall back to the file header's type
 * codes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using DirectShowLib;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Peldatro.CameraStream;
using VideoSource;
using Peldatro.BSeries.CamSettings;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// Frame reader for this record layout; scans that only inspect the file save and restore the
    /// stream position, while GetNextFrame advances it.
    /// </summary>
    public class FrameStreamMP6 : FrameStream
    {
        /// <summary>
        /// Filled from the start of the file only when the magic is "HHDV"; for any other magic it
        /// keeps its initial value, so the type-code fallbacks read that value's fields.
        /// </summary>
        protected Peldatro.DirectShowFilter.MP6_FILE_HEAD fileHead = new Peldatro.DirectShowFilter.MP6_FILE_HEAD();
        /// <summary>
        /// Set by OpenFile to the first four bytes of the file decoded as ASCII.
        /// </summary>
        public string fileMagicFlag = "";
        public _EXT_FRAME_VIDEO_HEAD extVideoFrameHead = new _EXT_FRAME_VIDEO_HEAD();
        /// <summary>
        /// The setter clears the cached videoResolution so it is not left describing the previous
        /// head.
        /// </summary>
        public _EXT_FRAME_VIDEO_HEAD ExtVideoFrameHead 
        { 
            get => extVideoFrameHead; 
            set 
            { 
                extVideoFrameHead = value; 
                videoResolution = null; 
            }
        }
        public _EXT_FRAME_AUDIO_HEAD extAudioFrameHead = new _EXT_FRAME_AUDIO_HEAD();
        /// <summary>
        /// Latched to true once an audio head has been captured, either by a reading method
        /// (firstAudioFrameTimestamp set) or by the getter's own search; isAudioFrameSearched is
        /// only a guard that is true while that search runs.
        /// </summary>
        private bool isAudioFrameWasSearched;
        private bool isAudioFrameSearched;
        public _EXT_FRAME_AUDIO_HEAD ExtAudioFrameHead
        {
            get
            {
                if (!isAudioFrameSearched)
                {
                    isAudioFrameSearched = true;
                    // A nonzero firstAudioFrameTimestamp means a read has already met an audio
                    // frame and stored its head, so no search is needed.
                    isAudioFrameWasSearched |= firstAudioFrameTimestamp != 0;
                    // If the search below finds nothing, the latch stays false and the next get
                    // searches the file again.
                    if (!isAudioFrameWasSearched)
                    {
                        // GetFirstFrame moves the stream, so the caller's position is saved here
                        // and put back after the search.
                        long framePosition = StreamPosition;
                        using (RawFrame frame = GetEmptyFrame())
                            if (frame is MP6Frame && GetFirstFrame(frame, FrameType.Audio))
                            {
                                extAudioFrameHead = ((MP6Frame)frame).ExtAudioFrameHead;
                                isAudioFrameWasSearched = true;
                            }
                        StreamPosition = framePosition;
                    }
                    // Clearing the guard after the search means nested reads of this property made
                    // during the search return the current field instead of starting another
                    // search.
                    isAudioFrameSearched = false;
                }
                return extAudioFrameHead;
            }
            set => extAudioFrameHead = value;
        }
        
        public uint firstVideoFrameTimestamp = 0;
        public uint maxVideoFrameTimestamp = 0;

        /// <summary>
        /// Zero means no audio frame has been met yet; the first audio frame seen by GetNextFrame,
        /// SeekTime or GetFrameStatistic sets it. An audio frame whose timestamp is 0 leaves it at
        /// 0, so a later audio frame can still set it.
        /// </summary>
        public uint firstAudioFrameTimestamp = 0;
        public uint maxAudioFrameTimestamp = 0;

        // The ticks a second CalculateVideoFrameRate gives with nothing to go on; a stream on the device (001
        // FrameStreamMP6onDevice) never runs it.
        private int videoTimestampPerSec = 25;
        public int VideoTimestampPerSec => videoTimestampPerSec;
        /// <summary>
        /// With an extended audio head, AAC gives 30 ticks a second and any other codec 25; without
        /// one it is 20. The flag is read from the field, but NativeAudioFormat goes through
        /// ExtAudioFrameHead and may scan the file.
        /// </summary>
        public int AudioTimestampPerSec
        {
            get
            {
                if (extAudioFrameHead.CheckExtFlag())
                {
                    VideoSource.StreamFormat nativeAudioFormat = NativeAudioFormat;
                    if (nativeAudioFormat == StreamFormat.AAC)
                        return 30;
                    else
                        return 25;
                }
                else
                    return 20;
            }
        }
        /// <summary>
        /// Computed once and cached; SeekTime(DateTime.MaxValue) never finds a key frame at or
        /// after its target, so it scans from the last known key frame to the end and returns the
        /// latest frame time it met.
        /// </summary>
        public override DateTime LastFrameTime
        {
            get
            {
                if (lastFrameTime == DateTime.MinValue)
                    lastFrameTime = SeekTime(DateTime.MaxValue);
                return lastFrameTime;
            }
        }

        /// <summary>
        /// Milliseconds from first to last frame, cached once nonzero. While either time is still
        /// MinValue it returns 0 and retries on the next call. Example: first 10:00:00.0 and last
        /// 10:01:30.5 give 90500.
        /// </summary>
        public override long Duration
        {
            get
            {
                if (duration == 0 &&
                    FirstFrameTime != DateTime.MinValue &&
                    LastFrameTime != DateTime.MinValue)
                // Убрал прямую ссылку на другие свойства - медленно, очень медленно, идёт перемотка на последний кадр.
                    duration = (long)(lastFrameTime - FirstFrameTime).TotalMilliseconds;
                return duration;
            }
        }
        /// <summary>
        /// The extended head's width wins; otherwise majorVideoType maps to a width, and a code not
        /// listed gives 0.
        /// </summary>
        public override int VideoFrameWidth
        {
            get
            {
                if (extVideoFrameHead.CheckExtFlag())
                    return (int)extVideoFrameHead.szFrameInfo.nVideoWidth;
                switch (fileHead.majorVideoType)
                {
                    case 19:                        //VT_MJPEG_640x480
                        return 640;
                    case 01:                        //VT_H264CIF_0               
                    case 16:                        //VT_MPEG4CIF_0
                    case 17:                        //VT_MJPEGCIF_0
                    case 24:                        //VT_JPEG_704x??
                    case 25:                        //VT_JPEG_704x576
                        return 704;
                    case 02:                        //VT_H264QCIF_0                  
                    case 18:                        //VT_MJPEGQCIF_0
                    case 26:                        //VT_JPEG_352x576
                        return 352;
                    case 22:
                        return 176;
                }
                return 0;
            }
        }
        /// <summary>
        /// Same rule as VideoFrameWidth: the extended head's height wins, otherwise majorVideoType
        /// maps to a height, and an unlisted code gives 0.
        /// </summary>
        public override int VideoFrameHeight
        {
            get
            {
                if (extVideoFrameHead.CheckExtFlag())
                    return (int)extVideoFrameHead.szFrameInfo.nVideoHeight;
                switch (fileHead.majorVideoType)
                {
                    case 16:                        //VT_MPEG4CIF_0
                        return 576;
                    case 19:                        //VT_MJPEG_640x480
                    case 24:                        //VT_JPEG_704x??
                        return 480;
                    case 01:                        //VT_H264CIF_0
                    case 02:                        //VT_H264QCIF_0                 
                    case 17:                        //VT_MJPEGCIF_0
                    case 18:                        //VT_MJPEGQCIF_0
                        return 288;
                    case 25:                        //VT_JPEG_704x576
                    case 26:                        //VT_JPEG_352x576
                        return 576;
                    case 22:
                        return 144;
                }
                return 0;
            }
        }
        /// <summary>
        /// Reports the same fixed value for every file; the actual codec is given by
        /// NativeVideoFormat.
        /// </summary>
        public override VideoSource.StreamFormat VideoFormat
        {
            get
            {
               return StreamFormat.CameraDefinedFormat;
            }
        }
        /// <summary>
        /// With an extended head the encode type is mapped directly, and unlisted values give
        /// CameraDefinedFormat. Without one, majorVideoType from 16 through 30 means MPEG4 and
        /// every other value, 0 included, means H264.
        /// </summary>
        public VideoSource.StreamFormat NativeVideoFormat
        {
            get
            {
                if (fileHead == null)
                    return StreamFormat.UnknownStream;
                else if (extVideoFrameHead.CheckExtFlag())
                    switch (extVideoFrameHead.szFrameInfo.nVideoEncodeType)
                    {
                        case 0: return StreamFormat.UnknownStream;
                        case 1: return StreamFormat.MPEG4;
                        case VI_VIDEO_CODEC_TYPE.H264: return StreamFormat.H264;
                        case 5: return StreamFormat.H265;
                        case 3:
                        case 4: return StreamFormat.MJPEG;
                        default: return StreamFormat.CameraDefinedFormat;
                    }
                else if (fileHead.majorVideoType >= 16 && fileHead.majorVideoType <= 30)   //Тип видео - MP4
                    return StreamFormat.MPEG4;
                else
                    return StreamFormat.H264;
            }
        }
        public override VideoSource.StreamFormat AudioFormat
        {
            get
            {
                return StreamFormat.CameraDefinedFormat;
            }
        }
        /// <summary>
        /// Goes through the ExtAudioFrameHead property, so the first call may scan for an audio
        /// frame and then restore the position. Code 0 gives UnknownStream and codes not in the
        /// switch give CameraDefinedFormat.
        /// </summary>
        public VideoSource.StreamFormat NativeAudioFormat
        {
            get
            {
                if (fileHead == null)
                    return StreamFormat.UnknownStream; //0
                int audioEncodeType = ExtAudioFrameHead.CheckExtFlag() ? ExtAudioFrameHead.szFrameInfo.nAudioEncodeType :
                          fileHead.majorAudioType;
                switch (audioEncodeType)
                {
                    case 0:        // P1_PCM
                        return StreamFormat.UnknownStream;
                    case 3:        // P1_GAMR
                        return StreamFormat.kG_Amr;
                    case 7:        // P1_G729
                        return StreamFormat.kG_729;
                    case 1:        // P1_ADPCM
                        return StreamFormat.kADPCM_HHI;
                    case 5:        // P1_ULAW
                        return StreamFormat.PCMU;
                    case 8:        // P1_AAC
                        return StreamFormat.AAC;
                }
                return StreamFormat.CameraDefinedFormat;
            }
        }
        
        /// <summary>
        /// Raw codec code: the extended head's value if present, otherwise the file header's
        /// majorVideoType, or 0 when there is no file header.
        /// </summary>
        public override int VideoEncodeType
        {
            get
            {
                if (extVideoFrameHead.CheckExtFlag())
                    return extVideoFrameHead.szFrameInfo.nVideoEncodeType;
                return fileHead == null ? 0 : fileHead.majorVideoType;
            }
        }
        /// <summary>
        /// Without an extended head, majorAudioType goes in the high byte and minorAudioType in the
        /// low byte, e.g. major 8 and minor 1 give 0x0801 = 2049. This reads the field directly, so
        /// it never triggers a search and depends on whether an audio frame has already been read.
        /// </summary>
        public override int AudioEncodeType
        {
            get
            {
                if (extAudioFrameHead.CheckExtFlag())
                    return extAudioFrameHead.szFrameInfo.nAudioEncodeType;
                return fileHead == null ? 0 : (short)((fileHead.majorAudioType << 8) | fileHead.minorAudioType);
            }
        }

        /// <summary>
        /// Taken from the first audio frame and cached; any exception is swallowed, so with no
        /// audio it stays null and every call searches again. The stream position is restored
        /// either way.
        /// </summary>
        public override WaveFormatEx WaveFormat
        {
            get
            {
                if (waveFormatEx == null)
                {
                    long framePosition = StreamPosition;
                    using (RawFrame frame = GetEmptyFrame())
                        try
                        {
                            if (GetFirstFrame(frame, FrameType.Audio))
                                waveFormatEx = frame.WaveFormat;
                        }
                        catch { }
                    StreamPosition = framePosition;
                }
                return waveFormatEx;
            }
        }
        /// <summary>
        /// Unmanaged block holding an HHAV_INFO; allocated on first request and freed in Dispose.
        /// </summary>
        private IntPtr avInfo_ptr = IntPtr.Zero;
        /// <summary>
        /// Only the encode type, width and height are set, from the values at the first call; later
        /// changes to the heads are not reflected because the block is built once.
        /// </summary>
        public IntPtr AV_INFO_ptr
        {
            get
            {
                if (avInfo_ptr == IntPtr.Zero)
                {
                    HHAV_INFO avInfo = new HHAV_INFO();
                    avInfo.nVideoEncodeType = extVideoFrameHead.CheckExtFlag() ? extVideoFrameHead.szFrameInfo.nVideoEncodeType :
                        fileHead.majorVideoType;
                    avInfo.nVideoWidth = (uint)VideoFrameWidth;
                    avInfo.nVideoHeight = (uint)VideoFrameHeight;
                    int avInfo_length = Marshal.SizeOf(avInfo);
                    avInfo_ptr = Marshal.AllocHGlobal(avInfo_length);
                    Marshal.StructureToPtr(avInfo, avInfo_ptr, true);
                }
                return avInfo_ptr;
            }
        }
        /// <summary>
        /// Same as the two-argument form with no registration time, so OpenFile falls back to the
        /// file's creation time.
        /// </summary>
        public FrameStreamMP6(string fileName)
            : this(fileName, DateTime.MinValue)
        {
        }
        public FrameStreamMP6(string fileName, DateTime fileRegistrationTime)
            : base(fileName, fileRegistrationTime)
        {
            OpenFile();
        }
        public FrameStreamMP6(FileInfo fileInfo)
            : this(fileInfo, DateTime.MinValue)
        {
        }
        public FrameStreamMP6(FileInfo fileInfo, DateTime fileRegistrationTime)
            : base(fileInfo, fileRegistrationTime)
        {
            OpenFile();
        }
        /// <summary>
        /// Opens nothing; a derived class must arrange its own opening.
        /// </summary>
        protected FrameStreamMP6()
        {
        }

        public override void Open()
        {
            lock (isDisposed)
                if (isDisposed)
                    return;
            // OpenFile runs only when the stream is not marked open, so repeated Open calls do not
            // reparse the header.
            if (!isOpen)
                OpenFile();
        }
        /// <summary>
        /// Reads the magic, positions the stream at the first frame, and from the first video frame
        /// sets firstVideoFrameTimestamp, the extended video head and the frame-rate values. isOpen
        /// is set even when the file is too short or invalid.
        /// </summary>
        private void OpenFile()
        {
            ParseFileName();
            int length = 0;
            byte[] content = null;
            IntPtr pointer = IntPtr.Zero;
            try
            {
                length = Marshal.SizeOf(fileHead);
                // At least 512 bytes so the "MYAV" branch can read its whole leading block into
                // the same buffer.
                content = new byte[Math.Max(length, 512)];
                // Scratch unmanaged memory for marshalling the header bytes into MP6_FILE_HEAD;
                // freed in the finally block.
                pointer = Marshal.AllocHGlobal(length);
                lock (isDisposed)
                    if (isDisposed)
                        return;
                if (stream.Read(content, 0, 4) == 4)
                {
                    // The magic is part of the header, so the header read below must start again
                    // from byte 0.
                    stream.Seek(0, SeekOrigin.Begin);
                    fileMagicFlag = Encoding.ASCII.GetString(content, 0, 4);
                    bool fileIsValid = false;
                    switch (fileMagicFlag)
                    {
                        case "HHDV": //Формат архива
                            if (stream.Read(content, 0, length) == length)
                            {
                                Marshal.Copy(content, 0, pointer, length);
                                fileHead = (Peldatro.DirectShowFilter.MP6_FILE_HEAD)Marshal.PtrToStructure(pointer, typeof(Peldatro.DirectShowFilter.MP6_FILE_HEAD));
                                fileIsValid = true;
                            }
                            break;
                        case "MYAV": //Формат архива - JPEG
                            // This layout has a 512-byte leading block and no header struct; the
                            // block is skipped and fileHead keeps its initial value.
                            fileIsValid = stream.Read(content, 0, 512) == 512;
                            break;
                        default:
                            // An unknown magic is treated as a file with no header, whose frames
                            // start at byte 0.
                            stream.Seek(0, SeekOrigin.Begin);
                            fileIsValid = true;
                            break;
                    }
                    if (fileIsValid)
                    {
                        // Everything after the header is frame records; SeekTime and
                        // GetFrameStatistic restart from this offset.
                        firstFramePosition = stream.Position;
                        // With no registration time given, the file's creation time stands in as
                        // the first frame time.
                        if (firstFrameTime == DateTime.MinValue)
                            firstFrameTime = fileInfo.CreationTime;
                        using (MP6Frame frame = new MP6Frame())
                            if (GetFirstVideoFrame(frame))
                            {
                                firstVideoFrameTimestamp = frame.frameHead.nTimestamp;
                                // Assigning through the property also clears the cached resolution
                                // before CalculateVideoFrameRate reads the new head.
                                ExtVideoFrameHead = frame.ExtVideoFrameHead;
                                CalculateVideoFrameRate();
                            }
                    }
                }
                isOpen = true;
            }
            finally
            {
                if (pointer != IntPtr.Zero)
                    Marshal.FreeHGlobal(pointer);
            }
        }
        /// <summary>
        /// Sets videoTimestampPerSec and videoFramerate; runs from OpenFile after the extended
        /// video head is known.
        /// </summary>
        private void CalculateVideoFrameRate()
        {
            int maxFrameRate = 25;
            if (ExtVideoFrameHead.CheckExtFlag())
            {
                // With an extended head its frame rate is used, but for 1600x1200 it is capped at
                // 15.
                if (ExtVideoFrameHead.szFrameInfo.nVideoWidth == 1600 && ExtVideoFrameHead.szFrameInfo.nVideoHeight == 1200)
                    maxFrameRate = Math.Min((int)ExtVideoFrameHead.szFrameInfo.nFrameRate, 15);
                else
                    maxFrameRate = ExtVideoFrameHead.szFrameInfo.nFrameRate;
            }
            else if (stream != null) lock (stream)
                {
                    long startPosition = stream.Position;
                    try
                    {
                        using (MP6Frame frame = new MP6Frame())
                            if (GetFirstVideoFrame(frame))
                            {
                                uint timestamp = frame.frameHead.nTimestamp;
                                // The gap is an unsigned difference: equal timestamps give 0 and a
                                // smaller second timestamp wraps to a huge value, and both fail
                                // these checks and keep 25. A gap d from 1 to 24 gives ceil(25 /
                                // d), e.g. d = 2 gives 13 and d = 5 gives 5.
                                if (GetNextFrame(frame, FrameType.Video) &&
                                    frame.frameHead.nTimestamp - timestamp > 0 &&
                                    frame.frameHead.nTimestamp - timestamp < maxFrameRate)
                                    maxFrameRate = (int)Math.Ceiling((double)maxFrameRate / (frame.frameHead.nTimestamp - timestamp));
                            }
                    }
                    finally
                    {
                        stream.Seek(startPosition, SeekOrigin.Begin);
                    }
                }
            // An estimate above 5 means 25 ticks a second; 5 or below means 30.
            videoTimestampPerSec = maxFrameRate > 5 ? 25 : 30;
            // Reading Duration may scan the whole file through LastFrameTime. Duration / 1000 is
            // whole seconds; for 1000 frames over 90500 ms it is 90, giving 11.11 and so 11, while
            // 1000 frames over 80 s gives 12.5, which rounds up to 13 because the fraction exceeds
            // 0.25.
            if (Duration > 0)
            {
                double ffps = (double)VideoFramesTotalCount / (Duration / 1000);
                videoFramerate = ffps - (int)ffps > 0.25 ? (int)Math.Ceiling(ffps) : (int)ffps;
            }
            else
                videoFramerate = maxFrameRate;
        }

        /// <summary>
        /// Every frame passed to this class's readers must be an MP6Frame; other frame types are
        /// rejected by GetNextFrame.
        /// </summary>
        public static RawFrame GetEmptyFrame()
        {
            return new MP6Frame();
        }
        public override RawFrame GetFrameBlank()
        {
            return GetEmptyFrame();
        }
        /// <summary>
        /// Reads forward from the current position to the next frame that matches type and leaves
        /// the stream just after it. Empty matches any frame, and Video matches every frame for
        /// which IsVideo is true. Returns false at end of data, on a bad header, on a non-MP6Frame,
        /// after disposal, or on any exception.
        /// </summary>
        public override bool GetNextFrame(RawFrame frame, FrameType type)
        {
            lock (isDisposed)
                if (isDisposed)
                    return false;
            if (stream == null)
                return false;
            MP6Frame mp6_frame = frame as MP6Frame;
            if (mp6_frame == null)
                return false;
            try
            {
                // frameHead_length and frame_content are shared with SeekTime and
                // GetFrameStatistic, and the buffer only ever grows.
                if (frameHead_length == 0)
                    frameHead_length = Marshal.SizeOf(mp6_frame.frameHead);
                if (frameHead_length > frame_length)
                {
                    frame_length = frameHead_length;
                    frame_content = new byte[frame_length];
                }
                lock (stream)
                    while (true)
                    {
                        lock (isDisposed)
                            if (isDisposed)
                                return false;
                        long startPosition = stream.Position;
                        // A header or payload that runs past the end of the stream ends the read,
                        // so a partly written tail counts as the end of the file. For a payload the
                        // stream is moved back to the start of its header, so a later read takes
                        // the frame again.
                        if (stream.Length - startPosition < frameHead_length)
                            return false;
                        if (stream.Read(frame_content, 0, frameHead_length) != frameHead_length)
                            return false;
                        mp6_frame.FillHead(frame_content, this);
                        // A zero payload length is treated as the end of readable data.
                        if (mp6_frame.frameHead.nByteNum < 1)
                            return false;
                        if (stream.Position + mp6_frame.frameHead.nByteNum > stream.Length)
                        {
                            stream.Seek(startPosition, SeekOrigin.Begin);
                            return false;
                        }
                        // && binds tighter than ||, so the last test is a Video request meeting
                        // any video frame.
                        if (type == FrameType.Empty || type == frame.Type || type == FrameType.Video && frame.IsVideo)
                        {
                            if (mp6_frame.frameHead.nByteNum > frame_length)
                            {
                                frame_length = (int)mp6_frame.frameHead.nByteNum;
                                frame_content = new byte[frame_length];
                            }
                            if (stream.Read(frame_content, 0, (int)mp6_frame.frameHead.nByteNum) != mp6_frame.frameHead.nByteNum)
                                return false;
                            mp6_frame.Fill(frame_content);
                            // The first audio frame also fixes the audio head used by the audio
                            // properties.
                            if (firstAudioFrameTimestamp == 0 && frame.Type == FrameType.Audio)
                            {
                                firstAudioFrameTimestamp = mp6_frame.firstAudioFrameTimestamp = mp6_frame.frameHead.nTimestamp;
                                ExtAudioFrameHead = mp6_frame.ExtAudioFrameHead;
                            }
                            DateTime frameTime = mp6_frame.FrameTime;
                            // Key frames are indexed at their header start, so a seek to that
                            // offset can reread the header.
                            RegFramePosition(mp6_frame.Type, frameTime, startPosition);
                            if (mp6_frame.IsVideo)
                                streamTime = frameTime;
                            return true;
                        }
                        else if (firstAudioFrameTimestamp == 0 && frame.Type == FrameType.Audio)
                        {
                            firstAudioFrameTimestamp = mp6_frame.firstAudioFrameTimestamp = mp6_frame.frameHead.nTimestamp;
                            if (mp6_frame.frameHead.nByteNum > frame_length)
                            {
                                frame_length = (int)mp6_frame.frameHead.nByteNum;
                                frame_content = new byte[frame_length];
                            }
                            if (stream.Read(frame_content, 0, (int)mp6_frame.frameHead.nByteNum) == mp6_frame.frameHead.nByteNum)
                            {
                                mp6_frame.Fill(frame_content);
                                ExtAudioFrameHead = mp6_frame.ExtAudioFrameHead;
                            }
                        }
                        else
                            stream.Seek(mp6_frame.frameHead.nByteNum, SeekOrigin.Current);
                    }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Returns the file offset of a key frame near wantedTime as chosen by type, or -1 when
        /// none fits or the stream is closed or disposed.
        /// </summary>
        public override long GetNearIntraPosition(DateTime wantedTime, VideoSource.PositionSeekType type)
        {
            if (stream == null)
                return -1;
            DateTime result = DateTime.MinValue;
            lock (isDisposed)
                if (isDisposed)
                    return -1;
            // While the index is incomplete and the latest known key frame is before wantedTime,
            // SeekTime extends the index up to the first key frame at or after wantedTime.
            if (!isIntraVideoFramesPositionCompleted && lastIntraVideoFrameTime < wantedTime)
            {
                SeekTime(wantedTime);
                if (lastIntraVideoFrameTime != DateTime.MinValue)
                {
                    // For KeyFrame_ToLeft, when that key frame lies past wantedTime, the last
                    // indexed key frame before wantedTime is taken instead; with no key frames
                    // found, result stays MinValue and -1 is returned.
                    if (type == VideoSource.PositionSeekType.KeyFrame_ToLeft &&
                        lastIntraVideoFrameTime > wantedTime && intraVideoFramesPositions.Count > 1)
                        foreach (DateTime time in intraVideoFramesPositions.Keys)
                            if (time >= wantedTime)
                                break;
                            else
                                result = time;
                    else
                        result = lastIntraVideoFrameTime;
                }
            }
            else
                foreach (DateTime time in intraVideoFramesPositions.Keys)
                {
                    // The loop keeps the last key frame not after wantedTime and decides at the
                    // first one after it. Example with keys 10.0 s and 12.0 s and wantedTime 11.5
                    // s: Near gives 12.0 because 0.5 s is less than 1.5 s, ToRight gives 12.0, and
                    // ToLeft gives 10.0.
                    if (time > wantedTime)
                    {
                        switch (type)
                        {
                            case VideoSource.PositionSeekType.KeyFrame_Near:
                                if (result == DateTime.MinValue ||
                                    (wantedTime - result).TotalMilliseconds > (time - wantedTime).TotalMilliseconds)
                                    result = time;
                                break;
                            case VideoSource.PositionSeekType.KeyFrame_ToRight:
                                result = time;
                                break;
                            case VideoSource.PositionSeekType.KeyFrame_ToLeft:
                                // ToLeft takes a later key frame only when no earlier one exists
                                // and it is at most 1 s away.
                                if (result == DateTime.MinValue && (time - wantedTime).TotalSeconds <= 1)
                                    result = time;
                                break;
                        }
                        break;
                    }
                    result = time;
                    if (result == wantedTime)
                        break;
                }
            lock (isDisposed)
                if (isDisposed)
                    return -1;
            // For KeyFrame_ToRight, a result that is still before wantedTime means no key frame
            // follows it, so -1 is returned.
            return result == DateTime.MinValue || type == VideoSource.PositionSeekType.KeyFrame_ToRight && result < wantedTime ?
                -1 : intraVideoFramesPositions[result];
        }
        /// <summary>
        /// Resumes from the last known key frame, or from the first frame, reading headers and
        /// indexing key frames until the first key frame at or after wantedTime. Returns the latest
        /// frame time seen, and restores the stream position.
        /// </summary>
        protected virtual DateTime SeekTime(DateTime wantedTime)
        {
            lock (isDisposed)
                if (isDisposed)
                    return DateTime.MinValue;
            DateTime result = DateTime.MinValue;
            lock (stream)
            {
                long startPosition = stream.Position;
                MP6Frame frame = new MP6Frame();
                try
                {
                    if (lastIntraVideoFrameTime != DateTime.MinValue)
                        stream.Seek(intraVideoFramesPositions[lastIntraVideoFrameTime], SeekOrigin.Begin);
                    else
                        stream.Seek(firstFramePosition, SeekOrigin.Begin);
                    // Header start of the record about to be read; this is the offset registered
                    // for it.
                    long position = stream.Position;
                    if (frameHead_length == 0)
                        frameHead_length = Marshal.SizeOf(frame.frameHead);
                    if (frameHead_length > frame_length)
                    {
                        frame_length = frameHead_length;
                        frame_content = new byte[frame_length];
                    }
                    while (stream.Read(frame_content, 0, frameHead_length) == frameHead_length)
                    {
                        frame.FillHead(frame_content, this);
                        // A zero length or a payload running past the end stops the scan, like in
                        // GetNextFrame.
                        if (frame.frameHead.nByteNum < 1 || stream.Position + frame.frameHead.nByteNum > stream.Length)
                            break;
                        if (firstAudioFrameTimestamp == 0 && frame.Type == FrameType.Audio)
                        {
                            firstAudioFrameTimestamp = frame.firstAudioFrameTimestamp = frame.frameHead.nTimestamp;
                            if (frame.frameHead.nByteNum > frame_length)
                            {
                                frame_length = (int)frame.frameHead.nByteNum;
                                frame_content = new byte[frame_length];
                            }
                            if (stream.Read(frame_content, 0, (int)frame.frameHead.nByteNum) == frame.frameHead.nByteNum)
                            {
                                frame.Fill(frame_content);
                                ExtAudioFrameHead = frame.ExtAudioFrameHead;
                            }
                        }
                        else
                            stream.Seek(frame.frameHead.nByteNum, SeekOrigin.Current);
                        DateTime frameTime = frame.FrameTime;
                        RegFramePosition(frame.Type, frameTime, position);
                        if (result == DateTime.MinValue || frameTime > result)
                            result = frameTime;
                        // lastIntraVideoFrameTime moves only when the scan stops on such a key
                        // frame, so a scan to the end leaves it where it was.
                        if (frame.Type == FrameType.IntraVideo && frameTime >= wantedTime)
                        {
                            lastIntraVideoFrameTime = frameTime;
                            break;
                        }
                        position = stream.Position;
                        lock (isDisposed)
                            if (isDisposed)
                                return DateTime.MinValue;
                    }
                    // Complete only when the base reports the file as finished and the scan
                    // consumed every byte; stopping on a key frame leaves position at that header,
                    // so it is not complete.
                    isIntraVideoFramesPositionCompleted = isFileComplete && position == stream.Length;
                }
                catch (Exception exception)
                {
                    string exceptionMessage = exception.Message;
                }
                finally
                {
                    frame.Dispose();
                    stream.Seek(startPosition, SeekOrigin.Begin);
                }
            }
            return result;
        }
        /// <summary>
        /// Only key frames are indexed; for a repeated timestamp the first offset is kept.
        /// </summary>
        protected void RegFramePosition(FrameType type, DateTime timestamp, long position)
        {
            if (type == FrameType.IntraVideo && !intraVideoFramesPositions.ContainsKey(timestamp))
                intraVideoFramesPositions.Add(timestamp, position);
        }

        /// <summary>
        /// Size of the marshalled frame header, computed on first use by whichever reader runs
        /// first.
        /// </summary>
        protected int frameHead_length;
        protected byte[] frameHead_content;
        /// <summary>
        /// Built once by reading every record from firstFramePosition, then cached. Each item holds
        /// the frame type, time, payload offset and payload length. The stream position is
        /// restored, and an exception ends the scan while keeping the items gathered so far.
        /// </summary>
        public override List<FrameStatisticItem> GetFrameStatistic()
        {
            lock (isDisposed)
                if (isDisposed)
                    return null;
                else if (stream == null)
                    return null;
            if (frameStatistic == null)
            {
                frameStatistic = new List<FrameStatisticItem>();
                lock (stream)
                {
                    long startPosition = stream.Position;
                    stream.Seek(firstFramePosition, SeekOrigin.Begin);
                    MP6Frame frame = new MP6Frame();
                    try
                    {
                        if (frameHead_length == 0)
                            frameHead_length = Marshal.SizeOf(frame.frameHead);
                        if (frameHead_length > frame_length)
                        {
                            frame_length = frameHead_length;
                            frame_content = new byte[frame_length];
                        }
                        while (stream.Read(frame_content, 0, frameHead_length) == frameHead_length)
                        {
                            // Here the position is taken after the header is read, so it is the
                            // payload offset; key frames are registered at the header start, as
                            // in SeekTime.
                            long position = stream.Position;
                            frame.FillHead(frame_content, this);
                            if (firstAudioFrameTimestamp == 0 && frame.Type == FrameType.Audio)
                            {
                                firstAudioFrameTimestamp = frame.firstAudioFrameTimestamp = frame.frameHead.nTimestamp;
                                if (frame.frameHead.nByteNum > frame_length)
                                {
                                    frame_length = (int)frame.frameHead.nByteNum;
                                    frame_content = new byte[frame_length];
                                }
                                if (stream.Read(frame_content, 0, (int)frame.frameHead.nByteNum) == frame.frameHead.nByteNum)
                                {
                                    frame.Fill(frame_content);
                                    ExtAudioFrameHead = frame.ExtAudioFrameHead;
                                }
                            }
                            else
                                stream.Seek(frame.frameHead.nByteNum, SeekOrigin.Current);
                            DateTime frameTime = frame.FrameTime;
                            RegFramePosition(frame.Type, frameTime, position - frameHead_length);
                            frameStatistic.Add(new FrameStatisticItem(frame.Type, frameTime, (int)position, frame.Frame_Length));
                            lock (isDisposed)
                                if (isDisposed)
                                    return null;
                        }
                    }
                    catch { }
                    finally
                    {
                        frame.Dispose();
                        stream.Seek(startPosition, SeekOrigin.Begin);
                    }
                }
            }
            return frameStatistic;
        }

        /// <summary>
        /// After the base has disposed, the unmanaged AV info block is freed and the pointer
        /// cleared, so a second Dispose does not free it again.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (avInfo_ptr != IntPtr.Zero) 
                try
                {
                    Marshal.FreeHGlobal(avInfo_ptr);
                }
                catch { }
                finally
                {
                    avInfo_ptr = IntPtr.Zero;
                }
        }
    }
}
