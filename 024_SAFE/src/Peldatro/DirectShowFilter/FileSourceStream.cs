/*
 * Reads recorder files that begin with an "HHDV" or "MYAV" tag, indexes their interleaved video
 * and audio frames, and hands frames out one at a time for a DirectShow source filter. OpenStream
 * parses the file head and skips leading B-frames. GetFramesTotal then walks every frame header
 * once to fill the position lists, timestamp tables and totals that the duration, seek and format
 * members read later. GetFrameByType and ReadFrame share a single FileStream and per-kind read
 * cursors. The frame-rate probe, the end-of-file search and the header walk put the stream
 * position back when they finish. OpenStream must succeed before frames, durations or seeks give
 * meaningful values, and Dispose closes the stream.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

using System.Linq;
using DirectShowLib;
using VideoSource;

namespace Peldatro.DirectShowFilter
{
    /// <summary>
    /// Owns one FileStream over a recording. The cursors nextVideoFramePosition and
    /// nextAudioFramePosition decide where the next frame of each kind is read from, not whatever
    /// position the shared stream was left at.
    /// </summary>
    [ComVisible(false)]
    internal class FileSourceStream : IDisposable
    {
        /// <summary>
        /// Largest timestamp gap that still counts as a normal step. Larger jumps are treated as
        /// discontinuities by both GetFramesTotal and AddTimestamp.
        /// </summary>
        private static uint FRAME_TIMESTAMP_MAX_DIFFERENT = 2500;

        /// <summary>
        /// Type objects cached for Marshal.PtrToStructure when raw header bytes are laid onto the
        /// basic frame head and the optional extended video and audio heads.
        /// </summary>
        private static Type frameHeadType = typeof(HV_FRAME_HEAD);
        private static Type extVideoFrameHeadType = typeof(EXT_FRAME_VIDEO_HEAD);
        private static Type extAudioFrameHeadType = typeof(EXT_FRAME_AUDIO_HEAD);

        public System.IO.FileInfo fileInfo;
        public FileStream stream;

        /// <summary>
        /// Holds the first four bytes of the file decoded as ASCII. OpenStream accepts only "HHDV"
        /// and "MYAV", and ReadFrame checks for "MYAV" to relabel main-video frames.
        /// </summary>
        public string fileMagicFlag = "";
        public DateTime timeTag = DateTime.MinValue;
        /// <summary>
        /// Filled from the file only for "HHDV" files. For "MYAV" files it keeps its freshly
        /// constructed value, which the width, height and format fallbacks then read.
        /// </summary>
        public MP6_FILE_HEAD fileHead = new MP6_FILE_HEAD();

        //Two frames to avoid decoder blocking.
        private MP6Frame lastAudioFrame;
        /// <summary>
        /// Cached results of GetBottomFrame. Once set, BottomVideo and BottomAudio requests return
        /// these objects without searching the file again.
        /// </summary>
        private MP6Frame lastVideoFrame;

        //Video stream.
        public int videoFramesTotal;
        /// <summary>
        /// First extended video head whose CheckExtFlag passes during the walk. Whether it is valid
        /// switches width, height, frame rate, format and duration between the extended fields and
        /// the older file-head fallbacks.
        /// </summary>
        public EXT_FRAME_VIDEO_HEAD firstExtVideoFrameHead = new EXT_FRAME_VIDEO_HEAD();

        /// <summary>
        /// Byte offsets of video frame headers in the order they were found. SetPositions indexes
        /// this list by frame number, so it must stay in ascending file order.
        /// </summary>
        public List<long> videoFramesPositions = new List<long>();
        /// <summary>
        /// Subset of videoFramesPositions holding only main and sub-stream frames, not B-frames.
        /// GetNearIFrame snaps seeks onto these offsets.
        /// </summary>
        public List<long> IVideoFramesPositions = new List<long>();
        /// <summary>
        /// Key is the raw extended-head timestamp and value is the adjusted timestamp produced by
        /// AddTimestamp. ReadFrame derives each frame's duration from the gap between neighbouring
        /// values.
        /// </summary>
        private SortedList<uint, uint> videoFramesTimestamps = new SortedList<uint, uint>();
        /// <summary>
        /// Span of the basic frame-head timestamps over the file, after the gap handling in
        /// GetFramesTotal. GetVideoDuration converts it with VideoTimestampPerSec when no extended
        /// timestamps exist.
        /// </summary>
        private uint videoTimestampTotal;
        /// <summary>
        /// Duration in 100-nanosecond units. Zero means not yet known and makes GetVideoDuration
        /// compute it from the timestamp span.
        /// </summary>
        private long videoDuration;

        //Audio stream.
        public int audioFramesTotal;
        /// <summary>
        /// Overwritten for every audio frame whose payload is long enough during the walk, so after
        /// opening it holds the extended head of the last such audio frame. AudioTimestampPerSec
        /// and NativeAudioFormat read it.
        /// </summary>
        public EXT_FRAME_AUDIO_HEAD extAudioFrameHead = new EXT_FRAME_AUDIO_HEAD();

        public List<long> audioFramesPositions = new List<long>();
        private SortedList<uint, uint> audioFramesTimestamps = new SortedList<uint, uint>();
        private uint audioTimestampTotal;
        /// <summary>
        /// Not set by the walk, so GetAudioDuration fills it on its first call from
        /// audioTimestampTotal.
        /// </summary>
        private long audioDuration;

        //Frames positions.
        private long firstFramePosition;
        /// <summary>
        /// These cursors and firstFramePosition start right after the file head. Each cursor then
        /// points past the last frame GetFrameByType read while looking for that kind, and
        /// SetPositions moves both.
        /// </summary>
        private long nextVideoFramePosition;
        private long nextAudioFramePosition;

        //Calculate.
        private int videoTimestampPerSec = -1;

        //Client flag.
        public bool isStartFilePlayMessageSending;
        public bool isEndFilePlayMessageSending;
        public bool isFirstVideoFrameSend;
        public bool isFirstAudioFrameSend;
        /// <summary>
        /// When set, ReadFrame leaves the extended video head inside the payload instead of
        /// stripping it off.
        /// </summary>
        public bool isNativeVideoDecoderUse;
        /// <summary>
        /// When set, ReadFrame puts the raw frame head in front of each audio payload instead of
        /// stripping or byte-swapping it.
        /// </summary>
        public bool isNativeAudioDecoderUse;

        /// <summary>
        /// Frame rate derived for files without a valid extended video head. It stays zero until
        /// VideoFrameRate first computes and caches it.
        /// </summary>
        private int oldModelFrameRate;

        /// <summary>
        /// Only stores the file; nothing is opened or read until OpenStream is called.
        /// </summary>
        public FileSourceStream(System.IO.FileInfo fileInfo)
        {
            this.fileInfo = fileInfo;
        }

        /// <summary>
        /// Returns false for a missing file, a head shorter than expected, an unknown tag, any
        /// exception, or a file with no main or sub video frame. On success the position lists,
        /// timestamp tables and totals are filled, and the stream stays open for reading.
        /// </summary>
        public bool OpenStream()
        {
            if (fileInfo == null || !fileInfo.Exists)
            {
                return false;
            }

            this.stream = new FileStream(
                   fileInfo.FullName,
                   FileMode.Open, FileAccess.Read);

            int typeBytes = 0;
            byte[] headByte = null;
            IntPtr intPtr = IntPtr.Zero;
            try
            {
                headByte = new byte[4];
                byte[] magicFlag = headByte;
                // A file shorter than four bytes fails here, before the tag is compared.
                int nBytesSize = stream.Read(magicFlag, 0, headByte.Length);
                if (nBytesSize != 4)
                {
                    return false;
                }

                this.fileMagicFlag = Encoding.ASCII.GetString(magicFlag, 0, magicFlag.Length);
                // Rewinds so that the "HHDV" head struct is read from byte zero, tag included.
                this.stream.Seek(0, SeekOrigin.Begin);
                // Any other tag fails the open.
                switch (fileMagicFlag)
                {
                    case "HHDV":
                        // Reads the marshalled size of MP6_FILE_HEAD and copies it through
                        // unmanaged memory so PtrToStructure can lay the bytes onto the struct.
                        // The finally block frees that memory.
                        typeBytes = Marshal.SizeOf(this.fileHead);
                        headByte = new byte[typeBytes];
                        intPtr = Marshal.AllocHGlobal(typeBytes);
                        nBytesSize = stream.Read(headByte, 0, headByte.Length);
                        if (nBytesSize != headByte.Length)
                        {
                            return false;
                        }
                        Marshal.Copy(headByte, 0, intPtr, headByte.Length);
                        this.fileHead = ((MP6_FILE_HEAD)Marshal.PtrToStructure(intPtr, typeof(MP6_FILE_HEAD)));
                        break;
                    case "MYAV":
                        // These files carry a 512-byte head that is skipped without being parsed,
                        // so fileHead keeps its default value.
                        headByte = new byte[512];
                        nBytesSize = stream.Read(headByte, 0, headByte.Length);
                        if (nBytesSize != headByte.Length)
                        {
                            return false;
                        }
                        break;
                    default:
                        return false;
                }

                //Record frame start position.
                this.firstFramePosition = this.nextVideoFramePosition = this.nextAudioFramePosition = stream.Position;
            }
            catch (Exception ex)
            {
                string err = ex.Message;
                return false;
            }
            finally
            {
                // Unmanaged memory is allocated only on the "HHDV" path, so the zero check covers
                // the early returns and the "MYAV" path.
                if (intPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(intPtr);
                    intPtr = IntPtr.Zero;
                }
            }

            try
            {
                MP6Frame frame = null;
                // The lock keeps other users of the stream from moving it while the first frames
                // are read and the whole file is walked.
                lock (this.stream)
                {
                    // No positions are recorded yet, so TopVideo seeks to firstFramePosition and
                    // returns the first video frame of any kind, B-frames included.
                    frame = GetFrameByType(FrameRequestType.TopVideo);
                    // Leading B-frames are dropped. firstFramePosition and the audio cursor move
                    // past each one and the recorded positions are cleared. If the video opens B,
                    // B, sub, the walk starts at the byte after the second B-frame's payload.
                    while (frame != null && (frame.frameHead.streamFlag != (byte)STREAM_TYPE.STREAM_VIDEO_SUB && frame.frameHead.streamFlag != (byte)STREAM_TYPE.STREAM_VIDEO_MAIN))
                    {
                        this.firstFramePosition = this.nextAudioFramePosition = this.stream.Position;

                        this.videoFramesPositions.Clear();
                        this.audioFramesPositions.Clear();
                        frame = GetFrameByType(FrameRequestType.NextVideo);
                    }

                    //Frame position.
                    this.GetFramesTotal(out this.videoFramesTotal, out this.audioFramesTotal);
                }

                // No main or sub video frame was found before the frames ran out or stopped
                // passing ReadFrame's checks.
                if (frame == null)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                string err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Walks every frame header from firstFramePosition to the end, counting video and audio
        /// frames, recording their offsets and building the timestamp tables. It reads only heads
        /// and optional extended heads, jumps over payloads, and restores the stream position.
        /// Unlike ReadFrame it does not check the zero and one flags, so the walk ends only when a
        /// full header can no longer be read.
        /// </summary>
        private void GetFramesTotal(out int videoFramesCount, out int audioFramesCount)
        {
            videoFramesCount = audioFramesCount = 0;
            this.videoFramesPositions.Clear();
            this.IVideoFramesPositions.Clear();
            this.audioFramesPositions.Clear();
            this.videoFramesTimestamps.Clear();
            this.audioFramesTimestamps.Clear();

            this.videoTimestampTotal = 0;
            uint videoFirstTimestamp = 0, tempVideoFrameTimestamp = 0, lastVideoFrameTimestamp = 0;
            this.videoDuration = 0;
            uint audioFirstTimestamp = 0, tempAudioFrameTimestamp = 0, lastAudioFrameTimestamp = 0;
            // Checked after the resets, so a closed stream leaves every count, list and total at
            // zero.
            if (this.stream == null)
            {
                return;
            }

            HV_FRAME_HEAD frameHead = new HV_FRAME_HEAD();
            int headerBytes = Marshal.SizeOf(frameHead);
            byte[] headByte = new byte[headerBytes];
            // Three unmanaged buffers are reused for every frame and released in finally.
            IntPtr intPtr = Marshal.AllocHGlobal(headerBytes);

            int extVideoBytes = Marshal.SizeOf(extVideoFrameHeadType);
            byte[] extVideoByte = new byte[extVideoBytes];
            IntPtr intExtVideoPtr = Marshal.AllocHGlobal(extVideoBytes);

            int extAudioBytes = Marshal.SizeOf(extAudioFrameHeadType);
            byte[] extAudioByte = new byte[extAudioBytes];
            IntPtr intExtAudioPtr = Marshal.AllocHGlobal(extAudioBytes);

            long oldFramePosition = stream.Position;
                
            long frameStartPosition = this.firstFramePosition;
            try
            {
                stream.Seek(firstFramePosition, SeekOrigin.Begin);

                // A short read at the end of the file ends the walk.
                while (stream.Read(headByte, 0, headByte.Length) == headByte.Length)
                {
                    //Format to frame head.
                    Marshal.Copy(headByte, 0, intPtr, headByte.Length);
                    frameHead = (HV_FRAME_HEAD)Marshal.PtrToStructure(intPtr, frameHeadType);

                    // Sub, main and B-frame flags count as video. Every other flag value is
                    // counted as audio.
                    if (frameHead.streamFlag == (byte)STREAM_TYPE.STREAM_VIDEO_SUB ||
                        frameHead.streamFlag == (byte)STREAM_TYPE.STREAM_VIDEO_MAIN ||
                        frameHead.streamFlag == (byte)STREAM_TYPE.STREAM_B_FRAME)
                    {

                        videoFramesCount++;
                        // Zero doubles as "not seen yet", so a leading zero timestamp is replaced
                        // by the next non-zero one.
                        if (videoFirstTimestamp == 0)
                        {
                            videoFirstTimestamp = frameHead.nTimestamp;
                        }

                        if (frameHead.nTimestamp > lastVideoFrameTimestamp)
                        {
                            lastVideoFrameTimestamp = frameHead.nTimestamp;
                        }

                        // Keeps a running timestamp. A normal step copies the frame's value, but a
                        // jump of more than 2500 advances it by one instead. With timestamps 100,
                        // 140, 180, 10000, 10040 the running value becomes 100, 140, 180, 181,
                        // 182. The unsigned difference also makes any smaller timestamp count as a
                        // jump.
                        if (tempVideoFrameTimestamp > 0 && frameHead.nTimestamp - tempVideoFrameTimestamp > FRAME_TIMESTAMP_MAX_DIFFERENT)
                        {
                            //If timestamp mutation,add step one.
                            tempVideoFrameTimestamp += 1;
                        }
                        else
                        {
                            tempVideoFrameTimestamp = frameHead.nTimestamp;
                        }

                        //If timestamp reverse,add the last total in here.
                        if (frameHead.nTimestamp < lastVideoFrameTimestamp)
                        {
                            // A timestamp below the highest one seen also adds that highest value
                            // on top of the one-step advance. With a highest value of 180, a frame
                            // stamped 50 moves the running value from 180 to 181 and then to 361.
                            tempVideoFrameTimestamp += lastVideoFrameTimestamp;
                        }

                        // The offset saved is that of the frame header, not of the payload.
                        this.videoFramesPositions.Add(frameStartPosition);
                        if (frameHead.streamFlag == (byte)STREAM_TYPE.STREAM_VIDEO_SUB ||
                            frameHead.streamFlag == (byte)STREAM_TYPE.STREAM_VIDEO_MAIN)
                        {
                            this.IVideoFramesPositions.Add(frameStartPosition);
                        }

                        // The extended head sits at the start of the payload. It is parsed only
                        // when the payload is longer than the head, and the seek below undoes the
                        // read so the payload skip still starts at the payload.
                        if (frameHead.nByteNum > extVideoBytes && stream.Read(extVideoByte, 0, extVideoBytes) == extVideoBytes)
                        {
                            Marshal.Copy(extVideoByte, 0, intExtVideoPtr, extVideoBytes);

                            EXT_FRAME_VIDEO_HEAD frameHeadEx = (EXT_FRAME_VIDEO_HEAD)Marshal.PtrToStructure(intExtVideoPtr, extVideoFrameHeadType);
                            // Only heads that pass CheckExtFlag feed the timestamp table. The
                            // first such head is kept for the size, rate, format and duration
                            // queries.
                            if (frameHeadEx.CheckExtFlag())
                            {
                                AddTimestamp(videoFramesTimestamps, frameHeadEx.nTimestamp);
                                if (!this.firstExtVideoFrameHead.CheckExtFlag() &&
                                    frameHeadEx.CheckExtFlag())
                                {
                                    this.firstExtVideoFrameHead = (EXT_FRAME_VIDEO_HEAD)Marshal.PtrToStructure(intExtVideoPtr, extVideoFrameHeadType);
                                }
                            }

                            stream.Seek(-extVideoBytes, SeekOrigin.Current);
                        }
                    }
                    else
                    {
                        // Audio mirrors the video bookkeeping with its own first, highest and
                        // running timestamps and the same jump and reversal rules.
                        audioFramesCount++;
                        if (audioFirstTimestamp == 0)
                        {
                            audioFirstTimestamp = frameHead.nTimestamp;
                        }

                        if (frameHead.nTimestamp > lastAudioFrameTimestamp)
                        {
                            lastAudioFrameTimestamp = frameHead.nTimestamp;
                        }

                        if (tempAudioFrameTimestamp > 0 && frameHead.nTimestamp - tempAudioFrameTimestamp > FRAME_TIMESTAMP_MAX_DIFFERENT)
                        {
                            //If timestamp mutation,add step one.
                            tempAudioFrameTimestamp += 1;
                        }
                        else
                        {
                            tempAudioFrameTimestamp = frameHead.nTimestamp;
                        }

                        //If timestamp reverse,add the last total in here.
                        if (frameHead.nTimestamp < lastAudioFrameTimestamp)
                        {
                            tempAudioFrameTimestamp += lastAudioFrameTimestamp;
                        }

                        this.audioFramesPositions.Add(frameStartPosition);
                        // Unlike the video branch, the parsed audio head replaces
                        // extAudioFrameHead even when its CheckExtFlag fails; only the timestamp
                        // table needs a valid flag.
                        if (frameHead.nByteNum > extAudioBytes && stream.Read(extAudioByte, 0, extAudioBytes) == extAudioBytes)
                        {
                            Marshal.Copy(extAudioByte, 0, intExtAudioPtr, extAudioBytes);

                            this.extAudioFrameHead = (EXT_FRAME_AUDIO_HEAD)Marshal.PtrToStructure(intExtAudioPtr, extAudioFrameHeadType);
                            if (this.extAudioFrameHead.CheckExtFlag())
                            {
                                AddTimestamp(audioFramesTimestamps, this.extAudioFrameHead.nTimestamp);
                            }

                            stream.Seek(-extAudioBytes, SeekOrigin.Current);
                        }
                    }

                    //Loop until last frame.
                    stream.Seek(frameHead.nByteNum, SeekOrigin.Current);
                    // The next header is expected right after the payload, whose length is
                    // nByteNum.
                    frameStartPosition = stream.Position;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(intPtr);
                // Restores the caller's position even when the walk throws. The exception itself
                // is not caught here, so OpenStream's catch turns it into a failed open.
                stream.Seek(oldFramePosition, SeekOrigin.Begin);
                if (intExtVideoPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(intExtVideoPtr);
                }

                if (intExtAudioPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(intExtAudioPtr);
                }
            }

            if (videoFirstTimestamp != 0 && tempVideoFrameTimestamp != 0)
            {
                // Unsigned span from the first timestamp to the running one. For 100, 140, 180 it
                // is 80.
                this.videoTimestampTotal = tempVideoFrameTimestamp - videoFirstTimestamp;
            }

            if (videoFramesTimestamps.Count > 0)
            {
                // Extended timestamps are converted as milliseconds. The adjusted value of the
                // largest raw timestamp, minus the first extended head's timestamp, is multiplied
                // by 10,000,000 and divided by 1000 to give 100-ns units. Values 1000 and 41000
                // give 400,000,000, or 40 seconds.
                this.videoDuration = (long)((videoFramesTimestamps.Last().Value - this.firstExtVideoFrameHead.nTimestamp) * 10000000UL) / 1000;
            }

            if (audioFirstTimestamp != 0 && tempAudioFrameTimestamp != 0)
            {
                // Audio gets only a timestamp span here; GetAudioDuration turns it into a duration
                // later.
                this.audioTimestampTotal = tempAudioFrameTimestamp - audioFirstTimestamp;
            }
        }

        /// <summary>
        /// Inserts a raw timestamp once, storing the timestamp as its own value. If the new value
        /// is more than 2500 above the previous entry's value, it is replaced by that value plus a
        /// step. With keys 1000 and 1040, adding 5000 gives a key step of 3960, which is too large,
        /// so the first interval of 40 is used and 5000 maps to 1080. A later 5040 then steps by 40
        /// to 1120. Duplicates are ignored, and entries after the insertion point are not
        /// revisited.
        /// </summary>
        private void AddTimestamp(SortedList<uint, uint> framesTimestamps, uint timestamp)
        {
            int tIndex = framesTimestamps.IndexOfKey(timestamp);
            if (tIndex == -1)
            {
                framesTimestamps.Add(timestamp, timestamp);
                tIndex = framesTimestamps.IndexOfKey(timestamp);
                if (tIndex > 0)
                {
                    uint key = (uint)(framesTimestamps.Values[tIndex] - framesTimestamps.Values[tIndex - 1]);
                    if (key > FRAME_TIMESTAMP_MAX_DIFFERENT)
                    {
                        uint step = (uint)(framesTimestamps.Keys[tIndex] - framesTimestamps.Keys[tIndex - 1]);
                        if (step >= FRAME_TIMESTAMP_MAX_DIFFERENT)
                        {
                            //just because next frame timestamp not Determined.
                            step = (uint)(tIndex > 1 ? (framesTimestamps.Keys[1] - framesTimestamps.Keys[0]) : 1);
                        }

                        // The adjusted value replaces the stored one under the same raw key, so
                        // ReadFrame's lookups by raw timestamp find the adjusted value.
                        framesTimestamps[timestamp] = framesTimestamps.Values[tIndex - 1] + step;
                    }
                }
            }
        }

        /// <summary>
        /// Positions the stream for the requested kind, then reads forward until a frame of that
        /// kind appears, or until ReadFrame returns null at the end or on a bad frame. Top requests
        /// start at the beginning and Next requests continue from the per-kind cursor. Bottom
        /// requests return the cached frame or search backwards from the end of the file.
        /// </summary>
        public MP6Frame GetFrameByType(FrameRequestType frameType)
        {
            if (this.stream == null)
            {
                return null;
            }

            switch (frameType)
            {
                case FrameRequestType.TopVideo:
                    // Once positions are known, the first recorded video frame is returned as
                    // read. It skips the kind check below and does not move
                    // nextVideoFramePosition.
                    if (this.videoFramesPositions.Count > 0)
                    {
                        this.stream.Seek(this.videoFramesPositions[0], SeekOrigin.Begin);
                        return this.ReadFrame();
                    }
                    else
                    {
                        this.stream.Seek(this.firstFramePosition, SeekOrigin.Begin);
                    }
                    break;
                case FrameRequestType.TopAudio:
                    if (this.audioFramesPositions.Count > 0)
                    {
                        this.stream.Seek(this.audioFramesPositions[0], SeekOrigin.Begin);
                        return this.ReadFrame();
                    }
                    else
                    {
                        this.stream.Seek(this.firstFramePosition, SeekOrigin.Begin);
                    }
                    break;
                case FrameRequestType.BottomVideo:
                    if (this.lastVideoFrame != null)
                    {
                        return this.lastVideoFrame;
                    }
                    break;
                case FrameRequestType.BottomAudio:
                    if (this.lastAudioFrame != null)
                    {
                        return this.lastAudioFrame;
                    }
                    break;
                case FrameRequestType.NextVideo:
                    this.stream.Seek(this.nextVideoFramePosition, SeekOrigin.Begin);
                    break;
                case FrameRequestType.NextAudio:
                    this.stream.Seek(this.nextAudioFramePosition, SeekOrigin.Begin);
                    break;
                default:
                    break;
            }

            switch (frameType)
            {
                case FrameRequestType.TopVideo:
                case FrameRequestType.TopAudio:
                case FrameRequestType.NextVideo:
                case FrameRequestType.NextAudio:
                    MP6Frame frame = ReadFrame();
                    while (frame != null)
                    {
                        // Every frame read, even one of the other kind, moves the requesting
                        // kind's cursor, so the next Next request resumes after everything skipped
                        // here.
                        if (frameType == FrameRequestType.TopVideo || frameType == FrameRequestType.NextVideo)
                        {
                            this.nextVideoFramePosition = this.stream.Position;
                        }
                        else
                        {
                            this.nextAudioFramePosition = this.stream.Position;
                        }

                        // Video accepts sub, main and B-frames, and audio accepts only the audio
                        // flag. In "MYAV" files, main frames already arrive relabelled as sub.
                        if (((frameType == FrameRequestType.TopVideo || frameType == FrameRequestType.NextVideo) &&
                            (frame.frameHead.streamFlag == (byte)STREAM_TYPE.STREAM_VIDEO_SUB || frame.frameHead.streamFlag == (byte)STREAM_TYPE.STREAM_VIDEO_MAIN || frame.frameHead.streamFlag == (byte)STREAM_TYPE.STREAM_B_FRAME))
                            ||
                            ((frameType == FrameRequestType.TopAudio || frameType == FrameRequestType.NextAudio) &&
                            frame.frameHead.streamFlag == (byte)STREAM_TYPE.STREAM_AUDIO))
                        {
                            break;
                        }

                        frame = ReadFrame();
                    }

                    return frame;
                case FrameRequestType.BottomVideo:
                    return GetBottomFrame(frameType);
                case FrameRequestType.BottomAudio:
                    return GetBottomFrame(frameType);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads one frame at the stream's current position and leaves the stream after its
        /// payload. Returns null on a short read, a zero flag other than 0, a one flag other than
        /// 1, a length below one or past the end of the file, or any exception. New frame offsets
        /// go into the position lists, so reading past the walked range extends the index.
        /// </summary>
        public MP6Frame ReadFrame()
        {
            MP6Frame frame = null;
            int headerBytes = 0;
            byte[] headerByte = null;
            IntPtr intPtr = IntPtr.Zero;
            try
            {
                frame = new MP6Frame();

                long frameStartPosition = this.stream.Position;
                headerBytes = Marshal.SizeOf(frame.frameHead);
                headerByte = new byte[headerBytes];
                intPtr = Marshal.AllocHGlobal(headerBytes);

                //Read the header byte and convert to struct.
                int nBytesSize = stream.Read(headerByte, 0, headerByte.Length);
                if (nBytesSize != headerByte.Length)
                {
                    return null;
                }

                Marshal.Copy(headerByte, 0, intPtr, headerByte.Length);
                frame.frameHead = (HV_FRAME_HEAD)Marshal.PtrToStructure(intPtr, frameHeadType);

                if (frame.frameHead.zeroFlag != 0 || frame.frameHead.oneFlag != 1)
                {
                    return null;
                }

                // The length is checked against the bytes left in the file before the payload
                // buffer is allocated.
                if (frame.frameHead.nByteNum < 1 || (this.stream.Position + frame.frameHead.nByteNum > this.stream.Length))
                {
                    return null;
                }

                //The left bytes was the content of the stream.
                frame.content = new byte[frame.frameHead.nByteNum];
                nBytesSize = stream.Read(frame.content, 0, frame.content.Length);

                if (nBytesSize != frame.content.Length)
                {
                    return null;
                }

                // In "MYAV" files, main-stream video is treated as sub-stream video so that it
                // takes the extended-head path below.
                if (this.fileMagicFlag == "MYAV" && frame.frameHead.streamFlag == (byte)STREAM_TYPE.STREAM_VIDEO_MAIN)
                {
                    frame.frameHead.streamFlag = (byte)STREAM_TYPE.STREAM_VIDEO_SUB;
                }

                //Convert to frame content to extend file head.
                if (frame.frameHead.streamFlag == (byte)STREAM_TYPE.STREAM_VIDEO_SUB || frame.frameHead.streamFlag == (byte)STREAM_TYPE.STREAM_B_FRAME)
                {
                    // The header buffer is released here and reallocated at the extended head's
                    // size. Zeroing intPtr keeps finally from freeing it twice.
                    Marshal.FreeHGlobal(intPtr);
                    intPtr = IntPtr.Zero;
                    headerBytes = Marshal.SizeOf(frame.extVideoFrameHead);
                    if (frame.frameHead.nByteNum > headerBytes)
                    {
                        intPtr = Marshal.AllocHGlobal(headerBytes);
                        Marshal.Copy(frame.content, 0, intPtr, headerBytes);
                        frame.extVideoFrameHead = (EXT_FRAME_VIDEO_HEAD)Marshal.PtrToStructure(intPtr, extVideoFrameHeadType);

                        if (!this.isNativeVideoDecoderUse)
                        {
                            //remove the extend header from content.
                            byte[] fixedContent = new byte[frame.content.Length - headerBytes];
                            Buffer.BlockCopy(frame.content, headerBytes, fixedContent, 0, frame.content.Length - headerBytes);
                            frame.content = fixedContent;
                        }

                        //Create frame duration,Native decode handler.
                        int timestampIndex = this.videoFramesTimestamps.IndexOfKey(frame.extVideoFrameHead.nTimestamp);
                        // The duration is the gap between this frame's adjusted timestamp and the
                        // previous one in the table, converted from milliseconds to 100-ns units:
                        // values 1000 and 1040 give 400,000. The first entry, or a timestamp not
                        // in the table, gets zero.
                        frame.duration = timestampIndex > 0 ?
                            (int)((long)((this.videoFramesTimestamps.Values[timestampIndex] - this.videoFramesTimestamps.Values[timestampIndex - 1]) * 10000000UL) / 1000) : 0;
                    }
                    else
                    {
                        frame.duration = 0;
                    }

                    // New offsets are appended, so frames reached by reading past the walked range
                    // become seek targets for SetPositions.
                    if (!this.videoFramesPositions.Contains(frameStartPosition))
                    {
                        this.videoFramesPositions.Add(frameStartPosition);
                        if (frame.frameHead.streamFlag == (byte)STREAM_TYPE.STREAM_VIDEO_SUB ||
                            frame.frameHead.streamFlag == (byte)STREAM_TYPE.STREAM_VIDEO_MAIN)
                        {
                            this.IVideoFramesPositions.Add(frameStartPosition);
                        }
                    }
                }
                else if (frame.frameHead.streamFlag == (byte)STREAM_TYPE.STREAM_AUDIO)
                {
                    Marshal.FreeHGlobal(intPtr);
                    intPtr = IntPtr.Zero;
                    int audioHeaderBytes = Marshal.SizeOf(frame.extAudioFrameHead);
                    // Audio frames start with a zero duration unless a valid extended head finds a
                    // neighbour in the audio timestamp table.
                    frame.duration = 0;
                    if (frame.frameHead.nByteNum > headerBytes)
                    {
                        intPtr = Marshal.AllocHGlobal(audioHeaderBytes);
                        Marshal.Copy(frame.content, 0, intPtr, audioHeaderBytes);
                        frame.extAudioFrameHead = (EXT_FRAME_AUDIO_HEAD)Marshal.PtrToStructure(intPtr, extAudioFrameHeadType);

                        if (frame.extAudioFrameHead.CheckExtFlag())
                        {
                            int timestampIndex = this.audioFramesTimestamps.IndexOfKey(frame.extAudioFrameHead.nTimestamp);
                            frame.duration = timestampIndex > 0 ? (int)((long)((this.audioFramesTimestamps.Values[timestampIndex] - this.audioFramesTimestamps.Values[timestampIndex - 1]) * 10000000UL) / 1000) : 0;
                        }
                    }

                    // The native audio decoder receives the raw frame head bytes followed by the
                    // untouched payload.
                    if (this.isNativeAudioDecoderUse)
                    {
                        byte[] oldContent = frame.content;
                        //Create new buffer.
                        frame.content = new byte[headerBytes + oldContent.Length];
                        Buffer.BlockCopy(headerByte, 0, frame.content, 0, headerByte.Length);

                        //Mark audio size type in here.
                        Buffer.BlockCopy(oldContent, 0, frame.content, headerByte.Length, oldContent.Length);
                    }
                    else if (frame.extAudioFrameHead.CheckExtFlag())
                    {
                        //remove the extend header from content.
                        byte[] fixedContent = new byte[frame.content.Length - audioHeaderBytes - 4];
                        // Frames with a valid extended head lose that head plus four more bytes
                        // before being handed on.
                        Buffer.BlockCopy(frame.content, audioHeaderBytes + 4, fixedContent, 0, frame.content.Length - audioHeaderBytes - 4);
                        frame.content = fixedContent;
                    }
                    else
                    {
                        //Decode to PCM and re-map to PCM content.
                        int packAudioLength = frame.content.Length / 24;
                        // The payload is read as 24-byte blocks. Each block's first four bytes are
                        // skipped, and its next 20 are copied as ten 16-bit words with their two
                        // bytes swapped. Block 0 reads input bytes 4 to 23 and block 1 reads bytes
                        // 28 to 47, and output byte 0 is input byte 5. Bytes past the last whole
                        // block are dropped.
                        byte[] pcmPackAudio = new byte[packAudioLength * 20];
                        for (int i = 0; i < packAudioLength; i++)
                        {
                            for (int j = 0; j < 10; j++)
                            {
                                pcmPackAudio[i * 20 + j * 2] = frame.content[i * 20 + (i + 1) * 4 + j * 2 + 1];
                                pcmPackAudio[i * 20 + j * 2 + 1] = frame.content[i * 20 + (i + 1) * 4 + j * 2];
                            }
                        }

                        frame.content = pcmPackAudio;
                    }

                    //Record stream position for support source filter random play.
                    if (!this.audioFramesPositions.Contains(frameStartPosition))
                    {
                        this.audioFramesPositions.Add(frameStartPosition);
                    }
                }

                return frame;
            }
            catch (Exception ex)
            {
                string err = ex.Message;
                return null;
            }
            finally
            {
                if (intPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(intPtr);
                }
            }
        }

        /// <summary>
        /// Finds a frame near the end of the file by searching backwards for the first four bytes
        /// of a frame head carrying the requested kind's flag. ReadFrame confirms each match. The
        /// first confirmed frame is cached in lastVideoFrame or lastAudioFrame, and the stream
        /// position is restored before returning.
        /// </summary>
        public MP6Frame GetBottomFrame(FrameRequestType frameType)
        {
            byte[] magicFlag = null;
            byte[] I_FrameSubMagicFlag = null;
            HV_FRAME_HEAD frameHeader = new HV_FRAME_HEAD();
            frameHeader.zeroFlag = 0;
            frameHeader.oneFlag = 1;
            int headerBytes = Marshal.SizeOf(frameHeader);
            IntPtr intPtr = Marshal.AllocHGlobal(headerBytes);
            try
            {
                // The patterns come from a marshalled header with zero flag 0, one flag 1 and the
                // kind's stream flag. Video tries the sub-frame pattern first and the B-frame
                // pattern second.
                if (frameType == FrameRequestType.BottomAudio)
                {
                    frameHeader.streamFlag = (byte)STREAM_TYPE.STREAM_AUDIO;
                    Marshal.StructureToPtr(frameHeader, intPtr, true);
                    magicFlag = new byte[4];
                    Marshal.Copy(intPtr, magicFlag, 0, magicFlag.Length);
                }
                else
                {
                    frameHeader.streamFlag = (byte)STREAM_TYPE.STREAM_VIDEO_SUB;
                    Marshal.StructureToPtr(frameHeader, intPtr, true);
                    magicFlag = new byte[4];
                    Marshal.Copy(intPtr, magicFlag, 0, magicFlag.Length);
                    frameHeader.streamFlag = (byte)STREAM_TYPE.STREAM_B_FRAME;
                    Marshal.StructureToPtr(frameHeader, intPtr, true);
                    I_FrameSubMagicFlag = new byte[4];
                    Marshal.Copy(intPtr, I_FrameSubMagicFlag, 0, I_FrameSubMagicFlag.Length);
                }
            }
            catch (Exception ex)
            {
                string err = ex.Message;
                return null;
            }
            finally
            {
                Marshal.FreeHGlobal(intPtr);
            }

            //Frame first 200 bytes and header last 20 bytes.
            int fileCursor = 200 + Marshal.SizeOf(frameHeader) + (this.firstExtVideoFrameHead.CheckExtFlag() ? Marshal.SizeOf(this.firstExtVideoFrameHead) : 0);
            byte[] headerByte = new byte[fileCursor];
            IntPtr intPtrFrame = Marshal.AllocHGlobal(fileCursor);
            // frameCount selects the window. Window n covers the fileCursor bytes ending where
            // window n-1 began, so the file is read backwards in adjacent blocks. With a 300-byte
            // window and a 10,000-byte file, the windows start at 9700, 9400 and so on.
            int frameCount = 1;

            //Save old stream position.
            long oldFilePosition = stream.Position;
            long oldHeaderPosition;
            int magicFlagIndex;
            MP6Frame frame;
            try
            {
                // The loop stops when a window starts exactly at byte zero. A window that would
                // start before that makes Seek throw, and the catch returns null.
                while (stream.Seek(-fileCursor * frameCount++, SeekOrigin.End) > 0)
                {
                    //Save the content.
                    oldHeaderPosition = stream.Position;
                    stream.Read(headerByte, 0, headerByte.Length);
                    // Match indexes are relative to the window start, which is why the stream is
                    // later moved to oldHeaderPosition plus the index.
                    magicFlagIndex = Functions.ByteFind(headerByte, magicFlag, 0, headerByte.Length);
                    if (magicFlagIndex == -1 && I_FrameSubMagicFlag != null)
                    {
                        magicFlagIndex = Functions.ByteFind(headerByte, I_FrameSubMagicFlag, 0, headerByte.Length);
                    }

                    while (magicFlagIndex != -1)
                    {
                        //Found first magic flag position,and reset file stream.
                        stream.Seek(oldHeaderPosition + magicFlagIndex, SeekOrigin.Begin);

                        //Read from file stream directly.
                        frame = ReadFrame();
                        // ReadFrame rejects false matches through its flag and length checks. A
                        // valid frame may run past the window, since it is read from the stream
                        // itself.
                        if (frame != null)
                        {
                            if (frameType == FrameRequestType.BottomVideo)
                            {
                                this.lastVideoFrame = frame;
                            }
                            else
                            {
                                this.lastAudioFrame = frame;
                            }
                            return frame;
                        }
                        else
                        {
                            //Fixed out while.
                            int nextMagicFlagIndex = magicFlagIndex;
                            // A rejected match resumes the search one byte past it, trying the sub
                            // pattern before the B-frame pattern, until the window has no further
                            // match.
                            magicFlagIndex = Functions.ByteFind(headerByte, magicFlag, nextMagicFlagIndex + 1, headerByte.Length - nextMagicFlagIndex - 1);
                            if (magicFlagIndex == -1 && I_FrameSubMagicFlag != null)
                            {
                                magicFlagIndex = Functions.ByteFind(headerByte, I_FrameSubMagicFlag, nextMagicFlagIndex + 1, headerByte.Length - nextMagicFlagIndex - 1);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string err = ex.Message;
                return null;
            }
            finally
            {
                Marshal.FreeHGlobal(intPtrFrame);
                // Restores the position even when a frame was found, so Bottom requests leave
                // sequential reading undisturbed.
                this.stream.Seek(oldFilePosition, SeekOrigin.Begin);
            }

            return null;
        }

        /// <summary>
        /// Prefers the duration built from extended timestamps. Otherwise it converts the header
        /// timestamp span with VideoTimestampPerSec and caches the result: a span of 1500 at 25 per
        /// second gives 600,000,000 units of 100 ns, or 60 seconds.
        /// </summary>
        public long GetVideoDuration()
        {
            if (this.videoDuration == 0)
            {
                //hundred nanoseconds one second.
                this.videoDuration = (long)(this.VideoTimestampPerSec == 0 ? 0 : Math.Round(this.videoTimestampTotal * 10000000.0 / this.VideoTimestampPerSec));
            }

            return this.videoDuration;
        }

        /// <summary>
        /// Same conversion for audio using AudioTimestampPerSec, which is 20, 25 or 30 and never
        /// zero. A span of 2000 at 20 gives 1,000,000,000, or 100 seconds.
        /// </summary>
        public long GetAudioDuration()
        {
            if (this.audioDuration == 0)
            {
                this.audioDuration = (long)(AudioTimestampPerSec == 0 ? 0 : Math.Round(this.audioTimestampTotal * 10000000.0 / this.AudioTimestampPerSec));
            }

            return this.audioDuration;
        }

        /// <summary>
        /// Handles only absolute positioning of the current position, and returns E_INVALIDARG
        /// (0x80070057) otherwise or when no target frame is found. The requested time becomes a
        /// frame index, the index is moved to a main or sub frame, and pCurrent is rewritten to the
        /// time actually used. The audio cursor then follows the video one.
        /// </summary>
        public int SetPositions(ref Int64 pCurrent, int dwCurrentFlags, ref Int64 pStop, int dwStopFlags)
        {
            int result = unchecked((int)0x80070057);

            int seekVideoFlag = dwCurrentFlags & (int)AMSeekingSeekingFlags.PositioningBitsMask;
            if (seekVideoFlag == (int)AMSeekingSeekingFlags.AbsolutePositioning)
            {
                long duration = GetVideoDuration();
                //Find the offset on stream.
                int videoIndex = (int)((double)pCurrent / duration * this.videoFramesTotal);

                // The index is the requested fraction of the duration times the frame count. For
                // example, 300,000,000 out of 600,000,000 with 1500 frames gives 750.
                if (videoIndex == 0)
                {
                    this.nextVideoFramePosition = this.firstFramePosition;
                    result = 0;
                }
                else if (videoIndex < this.videoFramesPositions.Count)
                {
                    int iFrameIndex = GetNearIFrame(this.videoFramesPositions[videoIndex]);
                    // When the chosen key frame differs, pCurrent is recomputed from its index.
                    // Snapping 750 to 740 in the example gives 600,000,000 × 740 / 1500 =
                    // 296,000,000.
                    if (iFrameIndex != videoIndex)
                    {
                        videoIndex = iFrameIndex;
                        pCurrent = duration * videoIndex / this.videoFramesTotal;
                    }

                    this.nextVideoFramePosition = this.videoFramesPositions[videoIndex];
                    result = 0;
                }
                else
                {
                    // Beyond the indexed frames, video is read forward under the lock, which
                    // appends new offsets through ReadFrame, until the list is long enough or the
                    // frames run out.
                    lock (this.stream)
                    {
                        while (GetFrameByType(FrameRequestType.NextVideo) != null)
                        {
                            if (videoIndex < this.videoFramesPositions.Count)
                            {
                                break;
                            }
                        }

                        // Here the time is rebuilt in whole seconds by integer division. Index
                        // 1600 at 25 frames per second gives 64, so pCurrent becomes 640,000,000.
                        if (videoIndex <= this.videoFramesPositions.Count)
                        {
                            this.nextVideoFramePosition = this.videoFramesPositions[videoIndex - 1];
                            pCurrent = (videoIndex / this.VideoFrameRate) * 10000000L;
                            result = 0;
                        }
                    }
                }

                //Found audio frame offset that nearly video frame position.
                if (result == 0)
                {
                    // Audio restarts at the last audio frame at or before the chosen video frame,
                    // or at firstFramePosition when no audio frame precedes it.
                    this.nextAudioFramePosition = GetNearAudioFrameOffset(nextVideoFramePosition);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the index in videoFramesPositions of the last key-frame offset at or below the
        /// given offset. It uses the first key frame when all are above it and returns 0 when there
        /// are none. The midpoint only picks which half is scanned linearly, so ascending order is
        /// required. With key offsets 100, 5000, 9000, 13000 and offset 10000, the scan starts at
        /// 9000, stops at 13000 and picks 9000.
        /// </summary>
        private int GetNearIFrame(Int64 frameOffset)
        {
            if (this.IVideoFramesPositions.Count == 0)
            {
                return 0;
            }

            //Find the I-Frame.
            long foundIndex = 0;
            if (this.IVideoFramesPositions.Contains(frameOffset))
            {
                foundIndex = frameOffset;
            }
            else
            {
                foundIndex = this.IVideoFramesPositions[0];
                int tIndex = this.IVideoFramesPositions.Count / 2;//Divided search or compare one by one.
                if (this.IVideoFramesPositions[tIndex] > frameOffset)
                {
                    for (int i = 0; i < tIndex; i++)
                    {
                        if (this.IVideoFramesPositions[i] > frameOffset)
                        {
                            break;
                        }

                        foundIndex = this.IVideoFramesPositions[i];
                    }
                }
                else
                {
                    foundIndex = this.IVideoFramesPositions[tIndex];
                    for (int i = tIndex; i < this.IVideoFramesPositions.Count; i++)
                    {
                        if (this.IVideoFramesPositions[i] > frameOffset)
                        {
                            break;
                        }

                        foundIndex = this.IVideoFramesPositions[i];
                    }
                }
            }

            return this.videoFramesPositions.IndexOf(foundIndex);
        }

        /// <summary>
        /// Same halving search over audio offsets, but it returns the byte offset itself. It
        /// defaults to firstFramePosition when there is no audio or every audio frame lies after
        /// the given offset.
        /// </summary>
        private long GetNearAudioFrameOffset(Int64 frameOffset)
        {
            long foundIndex = this.firstFramePosition;
            if (this.audioFramesPositions.Count > 0)
            {
                int tIndex = this.audioFramesPositions.Count / 2;
                if (this.audioFramesPositions[tIndex] > frameOffset)
                {
                    for (int i = 0; i < tIndex; i++)
                    {
                        if (this.audioFramesPositions[i] > frameOffset)
                        {
                            break;
                        }

                        foundIndex = this.audioFramesPositions[i];
                    }
                }
                else
                {
                    foundIndex = this.audioFramesPositions[tIndex];
                    for (int i = tIndex; i < this.audioFramesPositions.Count; i++)
                    {
                        if (this.audioFramesPositions[i] > frameOffset)
                        {
                            break;
                        }

                        foundIndex = this.audioFramesPositions[i];
                    }
                }
            }

            return foundIndex;
        }

        /// <summary>
        /// Estimates video timestamps per second by measuring the video timestamp span across about
        /// one second of audio. It reads at most the first 100 frames and restores the stream
        /// position afterwards. Returns 0 when the audio format is "NONE" or no span is found.
        /// </summary>
        private int CalculateVideoTimestampPerSecOnAudio()
        {
            int videoTimestampPerSec = 0;
            if (this.NativeAudioFormat != "NONE")
            {
                uint firstTimestamp = 0;
                uint lastTimestamp = 0;

                uint oldAudioTimestamp = 0;
                DateTime oldAudioDateTime = DateTime.MinValue;
                DateTime newAudioDateTime = DateTime.MinValue;

                int forExitLoop = 0;
                lock (this.stream)
                {
                    long oldFramePosition = stream.Position;
                    stream.Seek(firstFramePosition, SeekOrigin.Begin);
                    MP6Frame frame = ReadFrame();
                    while (frame != null && forExitLoop++ < 100)
                    {
                        if (frame.frameHead.streamFlag == (byte)STREAM_TYPE.STREAM_AUDIO)
                        {
                            if (oldAudioTimestamp == 0)
                            {
                                // The first audio frame fixes the reference timestamp, taken from
                                // the extended head when its flag is valid.
                                oldAudioTimestamp = frame.extAudioFrameHead.CheckExtFlag() ? frame.extAudioFrameHead.nTimestamp : frame.frameHead.nTimestamp;
                            }

                            DateTime offsetDateTime = DateTime.MinValue;
                            if (frame.extAudioFrameHead.CheckExtFlag())
                            {
                                // Extended timestamps are treated as milliseconds. Basic ones are
                                // first divided by AudioTimestampPerSec and then scaled to
                                // milliseconds.
                                offsetDateTime = oldAudioDateTime.AddMilliseconds(frame.extAudioFrameHead.nTimestamp - oldAudioTimestamp);
                            }
                            else
                            {
                                offsetDateTime = oldAudioDateTime.AddMilliseconds((double)(frame.frameHead.nTimestamp - oldAudioTimestamp) / this.AudioTimestampPerSec * 1000);
                            }

                            // The reference frame itself gives DateTime.MinValue, so the anchor is
                            // set by the first later audio frame with a different timestamp. A
                            // later audio frame more than 999 ms past the anchor marks the end.
                            if (oldAudioDateTime == DateTime.MinValue)
                            {
                                oldAudioDateTime = offsetDateTime;
                            }
                            else if ((offsetDateTime - oldAudioDateTime).TotalMilliseconds > 999)
                            {
                                newAudioDateTime = offsetDateTime;
                            }
                        }
                        else
                        {
                            // Video timestamps seen before the anchor overwrite firstTimestamp,
                            // and those after it overwrite lastTimestamp. The first video frame
                            // after the end mark stops the read with its timestamp kept.
                            if (oldAudioDateTime == DateTime.MinValue)
                            {
                                firstTimestamp = frame.frameHead.nTimestamp;
                            }
                            else
                            {
                                lastTimestamp = frame.frameHead.nTimestamp;
                            }

                            if (newAudioDateTime != DateTime.MinValue)
                            {
                                break;
                            }
                        }

                        frame = ReadFrame();
                    }

                    stream.Seek(oldFramePosition, SeekOrigin.Begin);
                }

                if (firstTimestamp != 0 && lastTimestamp != 0)
                {
                    videoTimestampPerSec = (int)(lastTimestamp - firstTimestamp);
                    // A span of 25 or 26 maps to 25, and a span of 27 or more, such as 30, maps to
                    // 30.
                    videoTimestampPerSec = videoTimestampPerSec < 27 ? 25 : 30;
                }
            }

            return videoTimestampPerSec;
        }

        /// <summary>
        /// Uses the extended head's rate, capped at 15 for 1600×1200 frames. Without a valid head,
        /// it derives a rate once from a timestamp step between video frames and caches it.
        /// </summary>
        public int VideoFrameRate
        {
            get
            {
                if (this.firstExtVideoFrameHead.CheckExtFlag())
                {
                    if (this.firstExtVideoFrameHead.szFrameInfo.nVideoWidth == 1600 && this.firstExtVideoFrameHead.szFrameInfo.nVideoHeight == 1200)
                    {
                        return Math.Min((int)this.firstExtVideoFrameHead.szFrameInfo.nFrameRate, 15); //Frame rate didn't show exactly.
                    }
                    else
                    {
                        return this.firstExtVideoFrameHead.szFrameInfo.nFrameRate;   
                    }
                }
                else
                {
                    // Cached after the first computation, so later calls skip the stream probe.
                    if (this.oldModelFrameRate > 0)
                    {
                        return this.oldModelFrameRate;
                    }

                    //Calculate the old model fps.
                    //Use old fixed to mach other frame rates.
                    this.oldModelFrameRate = 20;
                    if (this.stream != null)
                    {
                        lock (this.stream)
                        {
                            long oldFramePosition = stream.Position;
                            try
                            {
                                // Compares the TopVideo frame with the next frame from the
                                // NextVideo cursor. That call moves nextVideoFramePosition, which
                                // finally does not restore.
                                MP6Frame currentFrame = GetFrameByType(FrameRequestType.TopVideo);
                                if (currentFrame != null)
                                {
                                    MP6Frame nextFrame = GetFrameByType(FrameRequestType.NextVideo);
                                    if (nextFrame != null)
                                    {
                                        long timestampStep = nextFrame.frameHead.nTimestamp - currentFrame.frameHead.nTimestamp;
                                        if (timestampStep> 0 && timestampStep < this.oldModelFrameRate)
                                        {
                                            // A step from 1 to 19 gives ceil(20 / step): a step of
                                            // 4 gives 5 and a step of 3 gives 7. Any other step
                                            // keeps 20.
                                            this.oldModelFrameRate = (int)Math.Ceiling(this.oldModelFrameRate / (double)timestampStep);
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                stream.Seek(oldFramePosition, SeekOrigin.Begin);
                            }
                        }
                    }

                    return this.oldModelFrameRate;
                }
            }
        }

        public int AudioFrameRate
        {
            get
            {
                return this.AudioTimestampPerSec;
            }
        }

        public int VideoTimestampPerSec
        {
            get
            {
                // The backing field starts at -1. While it is not positive, the result is 30 for
                // files reporting at most 5 frames per second and 25 otherwise.
                if (this.videoTimestampPerSec <= 0)
                {
                    //Play 30FPS when Max FrameRate less 5.
                    if (this.VideoFrameRate <= 5)
                    {
                        return 30;
                    }

                    //Default frame rate.
                    return 25;
                }
                else
                {
                    return this.videoTimestampPerSec;
                }
            }
        }

        public int AudioTimestampPerSec
        {
            get
            {
                // Without a valid extended audio head the rate is 20. Otherwise AAC gives 30 and
                // every other format 25, judged from the head the walk left in extAudioFrameHead.
                if (!this.extAudioFrameHead.CheckExtFlag())
                {
                    return 20;
                }

                string audioType = this.NativeAudioFormat;
                switch (audioType)
                {
                    case "AAC":
                        return 30;
                    default:
                        return 25;
                }
            }
        }

        /// <summary>
        /// Prefers the extended head's width. Otherwise it maps the file head's video type to a
        /// width, giving 0 for types not listed.
        /// </summary>
        public int VideoFrameWidth
        {
            get
            {
                if (this.firstExtVideoFrameHead.CheckExtFlag())
                {
                    return this.firstExtVideoFrameHead.szFrameInfo.nVideoWidth;
                }
                
                switch (this.fileHead.majorVideoType)
                {
                    case (int)ENCODE_VIDEO_TYPE.EV_TD5736_D1_NTSC:
                        return 640;
                    case (int)ENCODE_VIDEO_TYPE.EV_TD5736_D1_PAL:
                    case (int)ENCODE_VIDEO_TYPE.EV_TD5736_704_576:
                    case (int)ENCODE_VIDEO_TYPE.EV_H264_D1_PAL:
                    case (int)ENCODE_VIDEO_TYPE.EV_TD5736_704_480:
                    case (int)ENCODE_VIDEO_TYPE.EV_H264_D1_NTSC:
                        return 704;
                    case (int)ENCODE_VIDEO_TYPE.EV_TD5736_CIF_PAL:
                    case (int)ENCODE_VIDEO_TYPE.EV_H264_CIF_PAL:
                    case (int)ENCODE_VIDEO_TYPE.EV_H264_CIF_NTSC:
                        return 352;
                    case (int)ENCODE_VIDEO_TYPE.EV_DSP_QCIF_PAL:
                        return 176;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Same rule as VideoFrameWidth for height. The two NTSC D1 types map to different heights,
        /// 480 and 240.
        /// </summary>
        public int VideoFrameHeight
        {
            get
            {
                if (this.firstExtVideoFrameHead.CheckExtFlag())
                {
                    return this.firstExtVideoFrameHead.szFrameInfo.nVideoHeight;
                }
                
                switch (this.fileHead.majorVideoType)
                {
                    case (int)ENCODE_VIDEO_TYPE.EV_TD5736_704_576:
                        return 576;
                    case (int)ENCODE_VIDEO_TYPE.EV_TD5736_D1_NTSC:
                    case (int)ENCODE_VIDEO_TYPE.EV_TD5736_704_480:
                        return 480;
                    case (int)ENCODE_VIDEO_TYPE.EV_TD5736_D1_PAL:
                    case (int)ENCODE_VIDEO_TYPE.EV_TD5736_CIF_PAL:
                    case (int)ENCODE_VIDEO_TYPE.EV_H264_D1_PAL:
                    case (int)ENCODE_VIDEO_TYPE.EV_H264_CIF_PAL:
                        return 288;
                    case (int)ENCODE_VIDEO_TYPE.EV_H264_D1_NTSC:
                    case (int)ENCODE_VIDEO_TYPE.EV_H264_CIF_NTSC:
                        return 240;
                    case (int)ENCODE_VIDEO_TYPE.EV_DSP_QCIF_PAL:
                        return 144;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Names the video codec from the first valid extended head and returns an empty string for
        /// unlisted encoder values. Without that head, file-head types 16 to 30 count as H264 and
        /// all others as MPEG4.
        /// </summary>
        public string NativeVideoFormat
        {
            get
            {
                if (this.fileHead == null)
                {
                    return String.Empty;
                }

                //Try new MP6 format.
                if (this.firstExtVideoFrameHead.CheckExtFlag())
                {
                    switch (this.firstExtVideoFrameHead.szFrameInfo.nVideoEncodeType)
                    {
                        case (int)HH_VIDEO_ENCODER.HH_VENC_NONE:
                            return "NONE";
                        case (int)HH_VIDEO_ENCODER.HH_VENC_H264:
                            return "H264";
                        case (int)HH_VIDEO_ENCODER.HH_VENC_MPEG:
                            return "MPEG4";
                        case (int)HH_VIDEO_ENCODER.HH_VENC_MJPEG_QCIF:
                        case (int)HH_VIDEO_ENCODER.HH_VENC_MJPEG_CIF:
                            return "MJPEG";
                        case (int)HH_VIDEO_ENCODER.HH_VENC_HEVC:
                            return "H265";
                        default:
                            return String.Empty;
                    }
                }

                //Old model.
                if (this.fileHead.majorVideoType >= 16 && this.fileHead.majorVideoType <= 30)
                {
                    return "H264";
                }
                return "MPEG4";
            }
        }

        /// <summary>
        /// Names the audio codec from extAudioFrameHead when its flag is valid. Otherwise the file
        /// head's major and minor audio types are packed as major × 256 + minor and matched against
        /// the enum's audio entries; major 1 and minor 2 give 258.
        /// </summary>
        public string NativeAudioFormat
        {
            get
            {
                if (this.fileHead == null)
                {
                    return String.Empty;
                }

                //Try new MP6 format.
                if (this.extAudioFrameHead.CheckExtFlag())
                {
                    switch ((HH_AUDIO_ENCODER)this.extAudioFrameHead.szFrameInfo.nAudioEncodeType)
                    {
                        case HH_AUDIO_ENCODER.HH_AENC_NONE:
                            return "NONE";
                        case HH_AUDIO_ENCODER.HH_AENC_G711:
                            return "PCMA";
                        case HH_AUDIO_ENCODER.HH_AENC_G711U:
                            return "PCMU";
                        case HH_AUDIO_ENCODER.HH_AENC_G726:
                            return "G726";
                        case HH_AUDIO_ENCODER.HH_AENC_MP3:
                            return "MP3";
                        case HH_AUDIO_ENCODER.HH_AENC_AAC:
                            return "AAC";
                        default:
                            return String.Empty;
                    }
                }

                //Old model.
                switch ((ENCODE_VIDEO_TYPE)((fileHead.majorAudioType << 8) | fileHead.minorAudioType))
                {
                    case ENCODE_VIDEO_TYPE.EA_ADPCM_S16B16C1:
                        return "PCM";
                    case ENCODE_VIDEO_TYPE.EA_G711A_S16B16C1:
                        return "PCMA";
                    case ENCODE_VIDEO_TYPE.EA_G711MU_S16B16C1:
                        return "PCMU";
                    case ENCODE_VIDEO_TYPE.EA_G722_S16B16C1:
                        return "G722";
                    case ENCODE_VIDEO_TYPE.EA_G726_S16B16C1:
                        return "G726";
                    default:
                        return String.Empty;
                }
            }
        }

        /// <summary>
        /// Disposes and drops the stream, ignoring errors, so a second call does nothing.
        /// Afterwards GetFrameByType returns null and GetFramesTotal leaves every count at zero.
        /// </summary>
        public void Dispose()
        {
            if (this.stream != null)
            {
                try
                {
                    this.stream.Dispose();
                }
                catch
                {
                }
                finally
                {
                    this.stream = null;
                }
            }
        }
    }
}
