/*
 * Ties together a sample table's child atoms: descriptions, time-to-sample, sample sizes, sync
 * samples, sample-to-chunk and chunk offsets. AddChild caches a typed reference to each child, and
 * the properties forward to the description atom, giving neutral defaults when it is absent.
 * KeyFrameTableLoad and FrameTableLoad combine the tables to give each sample a millisecond
 * timestamp and a byte offset, while FrameTableSet appends rows built from a frame list. Whenever
 * a child's size changes, its old size is taken out of this atom's size and its new size added
 * back. ToByteArray writes the cached children in a fixed order after the base bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DirectShowLib;
using VideoSource;
using Peldatro.CameraStream;
using System.Drawing;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// Описывает таблицы индексов
    /// </summary>
    public class MP4StblAtom : MP4Atom
    {
        /// <summary>
        /// Any of these may be null when a parsed atom lacked that child; the properties and both
        /// table loaders check for null first.
        /// </summary>
        private MP4StsdAtom stsdAtom;
        private MP4SttsAtom sttsAtom;
        private MP4StszAtom stszAtom;
        private MP4StssAtom stssAtom;
        private MP4StscAtom stscAtom;
        private MP4StcoAtom stcoAtom;

        public StreamFormat Format
        {
            get { return stsdAtom == null ? StreamFormat.Unknown : stsdAtom.Format; }
            set { if (stsdAtom != null) { stsdAtom.Format = value; } }
        }

        public int LastFrameDuration
        {
            get { return sttsAtom == null ? 0 : sttsAtom.LastFrameDuration; }
        }

        public WaveFormatEx WaveFormat
        {
            get { return stsdAtom == null ? null : stsdAtom.WaveFormat; }
        }

        public uint Bitrate
        {
            get { return stsdAtom == null ? 0 : stsdAtom.Bitrate; }
            set { if (stsdAtom != null) { stsdAtom.Bitrate = value; } }
        }

        public byte[] DecoderSpecificInfo
        {
            get { return stsdAtom == null ? null : stsdAtom.DecoderSpecificInfo; }
            set 
            {
                if (stsdAtom != null) 
                {
                    // The description atom's size changes with the new data, so its old size is
                    // removed first and its new size added afterwards. This keeps this atom's size
                    // covering its children.
                    size -= stsdAtom.Size;
                    stsdAtom.DecoderSpecificInfo = value;
                    size += stsdAtom.Size;
                }
            }
        }

        public int NalSizeFieldLength
        {
            get { return stsdAtom == null ? 0 : stsdAtom.NalSizeFieldLength; }
        }

        public VideoResolution Resolution
        {
            get { return stsdAtom == null ? null : stsdAtom.Resolution; }
            set { if (stsdAtom != null) { stsdAtom.Resolution = value; } }
        }

        public int SampleCount
        {
            // Counts the entries in the size table, one per added or parsed row.
            get { return stszAtom == null ? 0 : stszAtom.SampleSizeTable.Count; }
        }

        #region "Методы"

        public MP4StblAtom(string id, long size, long position) : base (id, size, position) {}

        public MP4StblAtom(StreamFormat format) : this(format, null) { }

        /// <summary>
        /// Builds an empty sample table for writing. Each child is created, registered through
        /// AddChild, and its initial size is added to this atom's size.
        /// </summary>
        public MP4StblAtom(StreamFormat format, WaveFormatEx waveFormatEx)
            : base("stbl")
        {
            stsdAtom = new MP4StsdAtom(format, waveFormatEx);
            AddChild(stsdAtom);
            this.size += stsdAtom.Size;

            sttsAtom = new MP4SttsAtom();
            AddChild(sttsAtom);
            this.size += sttsAtom.Size;

            stszAtom = new MP4StszAtom();
            AddChild(stszAtom);
            this.size += stszAtom.Size;

            stscAtom = new MP4StscAtom();
            AddChild(stscAtom);
            this.size += stscAtom.Size;

            stcoAtom = new MP4StcoAtom();
            AddChild(stcoAtom);
            this.size += stcoAtom.Size;

            // Only MJPEG and MPEG4 get a sync sample atom. For other formats stssAtom stays null,
            // and FrameTableLoad then marks their video samples as plain VideoFrame.
            if (format == StreamFormat.MJPEG || format == StreamFormat.MPEG4)
            {
                stssAtom = new MP4StssAtom();
                AddChild(stssAtom);
                this.size += stssAtom.Size;
            }
        }

        public override void AddChild(MP4Atom child)
        {
            // The base registration comes first, and then the reference is cached by type. A later
            // child of the same type replaces the cached one.
            base.AddChild(child);

            if (child is MP4StsdAtom)
            {
                stsdAtom = (MP4StsdAtom)child;
            }
            else if (child is MP4SttsAtom)
            {
                sttsAtom = (MP4SttsAtom)child;
            }
            else if (child is MP4StszAtom)
            {
                stszAtom = (MP4StszAtom)child;
            }
            else if (child is MP4StssAtom)
            {
                stssAtom = (MP4StssAtom)child;
            }
            else if (child is MP4StscAtom)
            {
                stscAtom = (MP4StscAtom)child;
            }
            else if (child is MP4StcoAtom)
            {
                stcoAtom = (MP4StcoAtom)child;
            }
        }


        /// <summary>
        /// Builds one row per sync sample, holding its start time in milliseconds and its byte
        /// offset. It returns an empty list when the sync table is empty or any needed table is
        /// missing. Sync sample numbers are 1-based and must ascend, because each time search
        /// resumes where the previous one stopped.
        /// </summary>
        public List<KeyFrameTableRow> KeyFrameTableLoad(int timeScale)
        {
            List<KeyFrameTableRow> keyFrameTable = new List<KeyFrameTableRow>();

            if (stssAtom != null && stssAtom.SyncSampleTable.Count > 0 &&
                sttsAtom != null && stscAtom != null && stcoAtom != null && stszAtom != null)
            {
                // sttsRow, currentSample and keyFrameTimestamp hold the first sample and start
                // time of the stts row where the last search stopped, so later searches skip the
                // rows already summed.
                int sttsRow = 0;
                int currentSample = 1;
                int sample;
                long keyFrameTimestamp = 0;
                long sampleTimestamp;
                int sttsCount;
                int condunitsCount;
                int stscRow;
                long sampleOffset;



                foreach (int syncSampleNumber in stssAtom.SyncSampleTable)
                {
                    sample = currentSample;
                    sampleTimestamp = keyFrameTimestamp;

                    // Walks the stts rows from the saved row, adding each sample's duration until
                    // sample reaches the sync number; the sum is that sample's start time in
                    // timescale units. Example: one row with count 10 and duration 40, and sync
                    // samples 1 and 5. Sample 1 matches at once with time 0. For 5, the inner loop
                    // adds 40 four times, giving 160.
                    for (int i1 = sttsRow; i1 < sttsAtom.TimeToSampleTable.Count; i1++)
                    {
                        if (sample == syncSampleNumber)
                        {
                            break;
                        }
                        else
                        {
                            // The row's starting sample and time are saved before it is summed, so
                            // the next search restarts at this row's start rather than partway
                            // through it.
                            keyFrameTimestamp = sampleTimestamp;
                            currentSample = sample;
                            sttsRow = i1;
                            for (int i2 = 0; i2 < sttsAtom.TimeToSampleTable[i1].count; i2++)
                            {
                                if (sample == syncSampleNumber)
                                {
                                    break;
                                }
                                else
                                {
                                    sampleTimestamp += sttsAtom.TimeToSampleTable[i1].duration;
                                    sample++;
                                }
                            }
                        }
                    }

                    stscRow = 0;
                    condunitsCount = 0;
                    sttsCount = 0;

                    // Finds the stsc row whose chunks hold the sync sample; sttsCount counts the
                    // samples in all earlier rows. A row that is not last covers (next first_chunk
                    // minus first_chunk) times samples_per_chunk samples. The last row is given
                    // exactly the remaining count, so the loop stops on it at the latest.
                    for (stscRow = 0; stscRow < stscAtom.SampleToChunkTable.Count; stscRow++)
                    {
                        if (stscRow < stscAtom.SampleToChunkTable.Count - 1)
                        {
                            condunitsCount = (stscAtom.SampleToChunkTable[stscRow + 1].first_chunk - stscAtom.SampleToChunkTable[stscRow].first_chunk) * stscAtom.SampleToChunkTable[stscRow].samples_per_chunk;
                        }
                        else
                        {
                            condunitsCount = syncSampleNumber - sttsCount;
                        }

                        if (sttsCount + condunitsCount >= syncSampleNumber)
                        {
                            break;
                        }
                        sttsCount += condunitsCount;
                    }

                    // Example: rows (first_chunk 1, 2 per chunk) and (3, 1 per chunk), sync sample
                    // 4. Row 0 covers 4 samples, so stscRow is 0 and chunkInRow is (4-1-0)/2 = 1.
                    // sttsCount becomes 2, and the chunk index is 1-1+1 = 1, the second chunk. The
                    // loop then adds the size of the third sample, which precedes sample 4 in that
                    // chunk.
                    int samplesPerChunk = stscAtom.SampleToChunkTable[stscRow].samples_per_chunk;
                    int chunkInRow = (syncSampleNumber - 1 - sttsCount) / samplesPerChunk;
                    sttsCount += chunkInRow * samplesPerChunk;
                    // Chunk numbers in stsc are 1-based, hence the minus 1 before indexing the
                    // chunk offsets.
                    sampleOffset = stcoAtom[stscAtom.SampleToChunkTable[stscRow].first_chunk - 1 + chunkInRow];
                    while (sttsCount < syncSampleNumber - 1)
                    {
                        // stszAtom takes a 0-based sample index, so sttsCount walks over the
                        // earlier samples stored in the same chunk.
                        sampleOffset += stszAtom[sttsCount++];
                    }

                    // Converts timescale units to milliseconds through double: 3600 units at
                    // timescale 90000 give 40 ms. The cast drops fractional milliseconds.
                    keyFrameTable.Add(new KeyFrameTableRow((long)((double)sampleTimestamp / (double)timeScale * 1000),sampleOffset));
                }
            }
            return keyFrameTable;
        }

        /// <summary>
        /// Produces one row for every sample counted in stts, with its frame type, start time in
        /// milliseconds, size and byte offset. It returns an empty list when stts is empty or a
        /// needed table is missing. Sample numbers here are 1-based, while indexes into stsz and
        /// stco are 0-based.
        /// </summary>
        public List<FrameTableRow> FrameTableLoad(int timeScale, FrameType frameType)
        {
            List<FrameTableRow> frameTable = new List<FrameTableRow>();

            if (sttsAtom != null && sttsAtom.TimeToSampleTable != null && sttsAtom.TimeToSampleTable.Count > 0 &&
                stscAtom != null && stcoAtom != null && stszAtom != null)
            {
                long timestamp = 0;
                int sample = 0;
                int chunk = 0;
                int chunkFirstSample = 0;
                FrameType subFrameType = FrameType.Unknown;

                for (int i = 0; i < sttsAtom.TimeToSampleTable.Count; i++)
                {
                    for (int j = 0; j < sttsAtom.TimeToSampleTable[i].count; j++)
                    {
                        sample++;

                        long pos = 0;

                        // With a single stsc row of one sample per chunk, every sample is its own
                        // chunk. The chunk offset table is then indexed directly by sample index,
                        // and no size summing is needed.
                        if (stscAtom.SampleToChunkTable.Count == 1 &&
                            stscAtom.SampleToChunkTable[0].samples_per_chunk == 1)
                        {
                            chunkFirstSample = sample - 1;
                            pos += stcoAtom[chunkFirstSample];
                        }
                        else
                        {
                            // GetChunkNumber returns the 1-based chunk and the 1-based first
                            // sample of that chunk; both are made 0-based. Sizes of the samples
                            // before this one in the chunk are then added to the chunk offset.
                            // Example: chunk 4 starting at sample 6 becomes index 3 and first
                            // index 5, so for sample 7 the size at index 5 is added.
                            chunk = stscAtom.GetChunkNumber(sample, ref chunkFirstSample);
                            if (chunk != -1)
                            {
                                chunk--;
                                chunkFirstSample--;
                            }
                            pos = stcoAtom[chunk];
                            while (chunkFirstSample < sample - 1)
                            {
                                pos += stszAtom[chunkFirstSample++];
                            }
                        }

                        // When audio is requested, every sample is an audio frame. Otherwise, with
                        // a non-empty sync table, samples listed in it become key frames and the
                        // rest non-key frames. With no sync table, every video sample is
                        // VideoFrame.
                        if (frameType == FrameType.AudioFrame)
                        {
                            subFrameType = frameType;
                        }
                        else if (stssAtom != null && stssAtom.SyncSampleTable.Count > 0)
                        {
                            subFrameType = stssAtom.SyncSampleTable.Contains(sample) ? FrameType.MotionJpegKeyFrame : FrameType.MotionJpegFrame;
                        }
                        else
                        {
                            subFrameType = FrameType.VideoFrame;
                        }

                        // The timestamp is this sample's start, because it advances by the row
                        // duration only after the row is added. A row with count 3 and duration 40
                        // at timescale 1000 gives 0, 40 and 80 ms.
                        frameTable.Add(new FrameTableRow(subFrameType, (long)((double)timestamp / (double)timeScale * 1000), stszAtom[sample - 1], pos));

                        timestamp += sttsAtom.TimeToSampleTable[i].duration;
                    }
                }
            }
            return frameTable;
        }



        /// <summary>
        /// Appends rows to the child tables from a frame list, keeping only frames of the requested
        /// kind; rows already present stay in place. offset is the byte position of the first
        /// frame, and frames are taken as stored back to back in list order. The children's sizes
        /// are removed from this atom's size before the rows are added and added back afterwards.
        /// stssAtom must exist when key frames are present.
        /// </summary>
        public void FrameTableSet(List<FrameTableRow> frameTableRow, FrameType frameType, int offset)
        {
            //reduce atom sizes by temporary tables

            size -= stscAtom.Size + (stssAtom == null ? 0 : stssAtom.Size) + stszAtom.Size + stcoAtom.Size + sttsAtom.Size;

            int pos = offset;
            int sampleNum = 0;
            int delta = -1;
            int tsCount = 0;
            foreach (FrameTableRow table in frameTableRow)
            {
                // Audio frames are skipped when building video, and non-audio frames when building
                // audio. Their size still advances pos, so the kept frames' offsets stay correct.
                if (table.type == FrameType.AudioFrame && frameType == FrameType.VideoFrame || table.type != FrameType.AudioFrame && frameType == FrameType.AudioFrame)
                {
                    pos += table.size;
                    continue;
                }
                if (stscAtom.SampleToChunkTable == null || stscAtom.SampleToChunkTable.Count == 0)
                {
                    // A single row (first chunk 1, one sample per chunk, description 1) is added
                    // once. It makes every sample its own chunk, matching the one chunk offset
                    // added per kept frame.
                    stscAtom.AddTableRow(new MP4StscAtom.SampleToChunkTableRow(1, 1, 1));
                }

                sampleNum++;

                // Sync sample numbers are 1-based, which is why sampleNum is increased before it
                // is recorded.
                if (table.type == FrameType.MotionJpegKeyFrame)
                {
                    stssAtom.AddTableRow(sampleNum);
                }
                stszAtom.AddTableRow(table.size);
                stcoAtom.AddTableRow(pos);

                pos += table.size;

                // Each frame's timestamp field is used as its duration, and equal consecutive
                // values are merged into one row. Example: values 40, 40, 40, 33 write (3, 40)
                // when 33 arrives and (1, 33) in the final flush. delta starts at -1, so the first
                // frame writes nothing.
                if (table.timestamp != delta)
                {
                    if (delta != -1)
                    {
                        sttsAtom.AddTableRow(new MP4SttsAtom.TimeToSampleTableRow(tsCount, delta));
                    }
                    // The duration is clamped to at least 1, since stts durations may not be zero.
                    delta = Math.Max(1, (int)table.timestamp);
                    tsCount = 0;
                }
                tsCount++;
            }
            // Writes the last pending run; nothing is written when no frame was kept.
            if (tsCount > 0 && delta > 0)
            {
                sttsAtom.AddTableRow(new MP4SttsAtom.TimeToSampleTableRow(tsCount, delta));
            }

            size += stscAtom.Size + (stssAtom == null ? 0 : stssAtom.Size) + stszAtom.Size + stcoAtom.Size + sttsAtom.Size;
        }

        #region "Перегрузки"

        /// <summary>
        /// Serialises this atom: the base bytes first, then the cached children in the order stsd,
        /// stts, stss, stsc, stsz, stco. Any child that is null is left out.
        /// </summary>
        public override byte[] ToByteArray()
        {
            byte[] stsdByteArray = null;
            byte[] sttsByteArray = null;
            byte[] stscByteArray = null;
            byte[] stszByteArray = null;
            byte[] stssByteArray = null;
            byte[] stcoByteArray = null;

            if (stsdAtom != null)
            {
                stsdByteArray = stsdAtom.ToByteArray();
            }
            if (sttsAtom != null)
            {
                sttsByteArray = sttsAtom.ToByteArray();
            }
            if (stscAtom != null)
            {
                stscByteArray = stscAtom.ToByteArray();
            }
            if (stszAtom != null)
            {
                stszByteArray = stszAtom.ToByteArray();
            }
            if (stssAtom != null)
            {
                stssByteArray = stssAtom.ToByteArray();
            }
            if (stcoAtom != null)
            {
                stcoByteArray = stcoAtom.ToByteArray();
            }

            using (MemoryStream ms = new MemoryStream())
            {
                byte[] buffer = base.ToByteArray();

                ms.Write(buffer, 0, buffer.Length);
                if (stsdByteArray != null)
                {
                    ms.Write(stsdByteArray, 0, stsdByteArray.Length);
                }
                if (sttsByteArray != null)
                {
                    ms.Write(sttsByteArray, 0, sttsByteArray.Length);
                }
                if (stssByteArray != null)
                {
                    ms.Write(stssByteArray, 0, stssByteArray.Length);
                }
                if (stscByteArray != null)
                {
                    ms.Write(stscByteArray, 0, stscByteArray.Length);
                }
                if (stszByteArray != null)
                {
                    ms.Write(stszByteArray, 0, stszByteArray.Length);
                }
                if (stcoByteArray != null)
                {
                    ms.Write(stcoByteArray, 0, stcoByteArray.Length);
                }
                return ms.ToArray();
            }
        }

        #endregion

        #endregion
    }
}
