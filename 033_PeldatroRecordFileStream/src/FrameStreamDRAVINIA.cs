/*
 * Reads a recorded frame file through the base stream. Open reads the fixed file head at offset
 * zero and takes formats, resolution and frame rate from it. It then either loads the frame index
 * that the end head points to, or builds one by walking frame heads from just past the file head.
 * GetNextFrame reads frames in order from the shared stream's current position, and the index
 * serves key-picture seeks and frame statistics. Every read and seek on the stream happens under
 * its lock, and helpers that move the position put it back. Without a stored index the file is
 * treated as growing: frames end at the current length, and the index is rebuilt on each seek or
 * statistics call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using Peldatro.CameraStream;
using VideoSource;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// Reads a .dravinia record file as the Recorder writes it: DRAVINIA_FILE_HEAD_STORE, then each
    /// frame as DRAVINIA_FRAME_HEAD_STORE, title data and content; a closed file ends with the frame
    /// index that the end head points to. A file still being written is indexed by reading it.
    /// </summary>
    public class FrameStreamDRAVINIA : FrameStream
    {
        /// <summary>
        /// These marshalled sizes decide how many bytes each head read takes; a frame's title data
        /// starts this many bytes after the frame's own position.
        /// </summary>
        private static readonly int fileHeadLength = Marshal.SizeOf(typeof(DRAVINIA_FILE_HEAD_STORE));
        private static readonly int frameHeadLength = Marshal.SizeOf(typeof(DRAVINIA_FRAME_HEAD_STORE));
        // the end head, which the recorder writes after DRAVINIA_FILE_HEAD_STORE_BEG when it closes the file
        private static readonly int endHeadOffset = Marshal.SizeOf(typeof(DRAVINIA_FILE_HEAD_STORE_BEG));
        private static readonly int endHeadLength = Marshal.SizeOf(typeof(DRAVINIA_FILE_HEAD_STORE_END));

        private DRAVINIA_FILE_HEAD fileHead;
        private DraviniaFrameIndex frameIndex;
        private bool isIndexStored;
        /// <summary>
        /// long.MaxValue means no stored index has been found yet, so FramesEnd reads the end head
        /// again on every call; once an index is found the value stays fixed.
        /// </summary>
        private long framesEnd = long.MaxValue;

        public FrameStreamDRAVINIA(string fileName, DateTime fileRegistrationTime)
            : base(fileName, fileRegistrationTime)
        {
        }

        /// <summary>
        /// fileHead stays null until Open succeeds, so both encode types read 0 before that.
        /// </summary>
        public override int VideoEncodeType { get { return fileHead == null ? 0 : fileHead.VideoEncodeType; } }

        public override int AudioEncodeType { get { return fileHead == null ? 0 : fileHead.AudioEncodeType; } }

        public override void Open()
        {
            lock (isDisposed)
            {
                if (isDisposed || isOpen)
                    return;
                DateTime timeStart = DateTime.Now;
                byte[] buffer = new byte[fileHeadLength];
                lock (stream)
                {
                    // The stream position may be anywhere, and the file head is always at offset
                    // zero.
                    stream.Seek(0, SeekOrigin.Begin);
                    // A short read means the file is shorter than its head, so Open fails before
                    // any format field is set.
                    if (Read(buffer, fileHeadLength) != fileHeadLength)
                        throw new FileHeadReadException(FileFullName);
                }
                fileHead = new DRAVINIA_FILE_HEAD(ToStructure<DRAVINIA_FILE_HEAD_STORE>(buffer));
                // Frames start right after the file head, and ScanFrames walks from this position.
                firstFramePosition = fileHeadLength;
                videoResolution = fileHead.Resolution;
                videoFormat = fileHead.VideoFormat;
                audioFormat = fileHead.AudioFormat;
                if (audioFormat != StreamFormat.NONE)
                    waveFormatEx = fileHead.WaveFormat;
                // If several video stream heads exist the last one wins; the rate is rounded, so
                // 24.97 becomes 25.
                foreach (DRAVINIA_STREAM_HEAD streamHead in fileHead.streamHeads)
                    if (streamHead.storeHead.is_video)
                        videoFramerate = (int)Math.Round(streamHead.storeHead.fps);
                ParseFileName();

                DRAVINIA_FILE_HEAD_STORE_END endHead = fileHead.storeHead.end_head;
                isIndexStored = IsIndexStored(endHead);
                // A stored index is read whole, and framesEnd is capped at its position so the
                // index bytes are never parsed as frames.
                if (isIndexStored)
                {
                    buffer = new byte[endHead.frame_index_length];
                    lock (stream)
                    {
                        stream.Seek(endHead.frame_index_position, SeekOrigin.Begin);
                        if (Read(buffer, buffer.Length) != buffer.Length)
                            throw new ReadMetaDataException(FileFullName, new EndOfStreamException());
                    }
                    frameIndex = new DraviniaFrameIndex(buffer, 0, buffer.Length, DateTime.MinValue);
                    framesEnd = endHead.frame_index_position;
                }
                else
                    frameIndex = ScanFrames();
                // This has to follow indexing, because the first and last times come from the
                // index items.
                SetFrameTimes();
                OperationStatistic.AnalizeMetadataDuration = DateTime.Now - timeStart;
                // isOpen is set only after every step succeeds, so an exception leaves the stream
                // closed and a later Open tries again.
                isOpen = true;
            }
        }

        public override bool GetNextFrame(RawFrame frame, FrameType type)
        {
            lock (isDisposed)
                if (isDisposed || frame == null)
                    return false;
            byte[] head = new byte[frameHeadLength];
            lock (stream)
                while (true)
                {
                    // The head position is kept so that an incomplete frame can be rewound to it.
                    long position = stream.Position, end = FramesEnd();
                    if (end - position < frameHeadLength || Read(head, frameHeadLength) != frameHeadLength)
                        return false;
                    DRAVINIA_FRAME_HEAD_STORE frameHead = ToStructure<DRAVINIA_FRAME_HEAD_STORE>(head);
                    // For example, if the head read ends at 1000 with 20 bytes of title data and
                    // 500 of content, the next frame starts at 1520, and that must not pass end.
                    long next = stream.Position + frameHead.title_data_length + frameHead.content_legth;
                    // a frame the recorder has not finished writing ends the file for now
                    if (frameHead.title_data_length < 0 || frameHead.content_legth < 0 || next > end)
                    {
                        // After the rewind, a later call reads this frame again from its head once
                        // the recorder has written more.
                        stream.Seek(position, SeekOrigin.Begin);
                        return false;
                    }
                    FrameType frameType = (FrameType)frameHead.frame_type;
                    // Any takes every frame, and a specific type takes equal frames. Video also
                    // takes every non-audio frame, so an Intra frame passes when Video is asked
                    // for, while an Audio request skips it. Skipped frames are jumped over without
                    // reading their bodies.
                    if (type != FrameType.Any && frameType != type &&
                        !(type == FrameType.Video && frameType != FrameType.Audio))
                    {
                        stream.Seek(next, SeekOrigin.Begin);
                        continue;
                    }
                    // Title data comes before content in the file, and both reads advance the
                    // stream, so this order is required.
                    object[] titleData = ReadTitleData(frameHead.title_data_length);
                    byte[] content = new byte[frameHead.content_legth];
                    Read(content, content.Length);
                    DateTime frameTime = DateTime.FromBinary(frameHead.timestamp);
                    frame.Fill(content, this, position, frameType, frameTime);
                    frame.TitleData = titleData;
                    frame.StreamId = frameHead.stream_num;
                    // streamTime follows only non-audio frames.
                    if (frameType != FrameType.Audio)
                        streamTime = frameTime;
                    return true;
                }
        }

        public override long GetNearIntraPosition(DateTime wantedTime, PositionSeekType type)
        {
            lock (isDisposed)
            {
                if (isDisposed || frameIndex == null)
                    return -1;
                // A growing file gets a fresh index, so frames written since the last scan can be
                // found.
                if (!isIndexStored)
                {
                    frameIndex = ScanFrames();
                    SetFrameTimes();
                }
                // the index moves to a key picture for Left, Right and Nearest only: any other type seeks the nearest one,
                // and past the last frame, where the index finds none, the last one before (as the AVI stream does)
                PositionSeekType seekType = type == PositionSeekType.Left || type == PositionSeekType.Right ? type : PositionSeekType.Nearest;
                // For a time past the last frame a Nearest lookup finds nothing, so Left is tried
                // and returns the last frame at or before that time.
                DraviniaFrameIndexItem item = frameIndex.GetItemByTime(wantedTime, seekType) ??
                    (seekType == PositionSeekType.Nearest ? frameIndex.GetItemByTime(wantedTime, PositionSeekType.Left) : null);
                // Only a key picture is a valid seek target; a non-intra item or no item gives -1.
                return item == null || item.FrameType != FrameType.Intra ? -1 : item.Position;
            }
        }

        public override List<FrameStatisticItem> GetFrameStatistic()
        {
            lock (isDisposed)
            {
                if (isDisposed || frameIndex == null)
                    return null;
                // With a stored index the list is built once and cached; for a growing file it is
                // rebuilt on every call.
                if (frameStatistic == null || !isIndexStored)
                {
                    if (!isIndexStored)
                    {
                        frameIndex = ScanFrames();
                        SetFrameTimes();
                    }
                    List<FrameStatisticItem> statistic = new List<FrameStatisticItem>(frameIndex.Count);
                    foreach (DraviniaFrameIndexItem item in frameIndex)
                        statistic.Add(new FrameStatisticItem(item.FrameType, item.Time, (int)item.Position, item.FrameLength, (short)item.StreamNum, FileName));
                    frameStatistic = statistic;
                }
                return frameStatistic;
            }
        }

        /// <summary>
        /// The first and last frame times and the duration of the frames indexed: the frames carry their own times, and
        /// the registration time only stands in for none.
        /// </summary>
        private void SetFrameTimes()
        {
            // lastFrameTime is compared against its current value and only grows, so a rescan of a
            // growing file can extend it. For example, a first frame at 10:00:00 and a last at
            // 10:00:05 give a duration of 5000.
            if (frameIndex.Count > 0)
            {
                firstFrameTime = frameIndex[0].Time;
                foreach (DraviniaFrameIndexItem item in frameIndex)
                    if (item.Time > lastFrameTime)
                        lastFrameTime = item.Time;
                duration = (long)(lastFrameTime - firstFrameTime).TotalMilliseconds;
            }
            else if (firstFrameTime == DateTime.MinValue)
                firstFrameTime = fileInfo.CreationTime;
        }

        /// <summary>
        /// Index of the frames written so far, from their heads.
        /// </summary>
        private DraviniaFrameIndex ScanFrames()
        {
            DraviniaFrameIndex index = new DraviniaFrameIndex();
            byte[] head = new byte[frameHeadLength];
            lock (stream)
            {
                // The reader's position is saved and restored at the end, so a scan between
                // GetNextFrame calls does not move the reader.
                long startPosition = stream.Position, end = FramesEnd();
                long position = firstFramePosition;
                stream.Seek(position, SeekOrigin.Begin);
                while (end - position >= frameHeadLength && Read(head, frameHeadLength) == frameHeadLength)
                {
                    DRAVINIA_FRAME_HEAD_STORE frameHead = ToStructure<DRAVINIA_FRAME_HEAD_STORE>(head);
                    // For example, a head at 100 with 20 bytes of title data and 500 of content
                    // gives a frame length of frameHeadLength + 520, and the next head at 100 +
                    // that length.
                    int frameLength = frameHeadLength + frameHead.title_data_length + frameHead.content_legth;
                    // Scanning stops at the first frame with a negative length or one reaching
                    // past end, so a partly written tail is left out of the index.
                    if (frameHead.title_data_length < 0 || frameHead.content_legth < 0 || position + frameLength > end)
                        break;
                    index.AddFrameInfo((FrameType)frameHead.frame_type, position, DateTime.FromBinary(frameHead.timestamp), frameLength, frameHead.stream_num);
                    position += frameLength;
                    stream.Seek(position, SeekOrigin.Begin);
                }
                stream.Seek(startPosition, SeekOrigin.Begin);
            }
            return index;
        }

        private bool IsIndexStored(DRAVINIA_FILE_HEAD_STORE_END endHead)
        {
            // An index counts only if it is non-empty, starts after the file head and lies wholly
            // inside the file; an end head not yet filled in fails these tests.
            return endHead.frame_index_length > 0 && endHead.frame_index_position >= fileHeadLength &&
                endHead.frame_index_position + endHead.frame_index_length <= stream.Length;
        }

        /// <summary>
        /// Where the frames end: at the stored frame index, which the recorder appends when it closes
        /// the file (also after this stream has opened it), else at the end of the file. Called under
        /// the stream's lock.
        /// </summary>
        private long FramesEnd()
        {
            if (framesEnd == long.MaxValue)
            {
                byte[] buffer = new byte[endHeadLength];
                long position = stream.Position;
                stream.Seek(endHeadOffset, SeekOrigin.Begin);
                if (Read(buffer, endHeadLength) == endHeadLength)
                {
                    DRAVINIA_FILE_HEAD_STORE_END endHead = ToStructure<DRAVINIA_FILE_HEAD_STORE_END>(buffer);
                    if (IsIndexStored(endHead))
                        framesEnd = endHead.frame_index_position;
                }
                stream.Seek(position, SeekOrigin.Begin);
            }
            // Without a stored index, frames run to the current file length, which grows while the
            // recorder writes.
            return Math.Min(stream.Length, framesEnd);
        }

        /// <summary>
        /// The objects the recorder serialized one after another for the frame's title.
        /// </summary>
        private object[] ReadTitleData(int length)
        {
            // An empty title area gives null, and no bytes are read.
            if (length == 0)
                return null;
            byte[] buffer = new byte[length];
            Read(buffer, length);
            List<object> titleData = new List<object>();
            using (MemoryStream memory = new MemoryStream(buffer))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // Each Deserialize call advances the memory position past one object, so the loop
                // collects objects stored back to back until the buffer is used up.
                while (memory.Position < memory.Length)
                    titleData.Add(formatter.Deserialize(memory));
            }
            return titleData.ToArray();
        }

        private int Read(byte[] buffer, int length)
        {
            int read = 0, n;
            // Stream.Read may return fewer bytes than asked, so the loop repeats until the buffer
            // is full or Read returns 0 at the end of the file. Callers compare the count returned
            // with the length they asked for.
            while (read < length && (n = stream.Read(buffer, read, length - read)) > 0)
                read += n;
            return read;
        }

        private static T ToStructure<T>(byte[] buffer)
        {
            // The buffer is pinned so that its address stays fixed while PtrToStructure copies
            // from it; the finally block frees the pin even if marshalling throws.
            GCHandle pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(pin.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                pin.Free();
            }
        }
    }
}
