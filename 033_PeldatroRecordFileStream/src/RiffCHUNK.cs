/*
 * Represents the root RIFF chunk of an AVI file and tracks its hdrl, movi and idx1 children as
 * they are added. When parsed without a usable idx1 index, it builds index entries by scanning the
 * movi data. When built from frame statistics, it derives the header, the movi size and the index
 * from them. Its properties answer queries from whichever child is present.
 */
using System.Collections.Generic;
using Peldatro.CameraStream;
using Peldatro.AudioVideoFormats;
using VideoSource;
using System.IO;
using Peldatro.DirectShowFilterInterfaces;

namespace Peldatro.RecordFileStream
{
    /// <summary>RIFF chunk (file)</summary>
    public class RiffCHUNK : CompoundCHUNK
    {
        private HdrlCHUNK hdrlChunk;
        private Idx1CHUNK idx1Chunk;
        private MoviCHUNK moviChunk;

        public int AudioFrameSize
        {
            get
            {
                // The idx1 value is used only when positive; otherwise the movi value is used, or
                // else 0.
                return idx1Chunk != null && idx1Chunk.AudioFrameSize > 0 ? idx1Chunk.AudioFrameSize : moviChunk != null ? moviChunk.AudioFrameSize : 0;
            }
        }

        public byte[] AudioFormatExtraData
        {
            get
            {
                if (hdrlChunk == null) return null;
                return hdrlChunk.AudioFormatExtraData;
            }
            set
            {
                if (hdrlChunk != null) hdrlChunk.AudioFormatExtraData = value;
            }
        }        

        public int GetAudioFrameSize(int streamId)
        {
            // Unlike AudioFrameSource-style lookups through AudioFrameSize, an existing idx1 chunk
            // always answers here, even with 0; movi is asked only when there is no idx1.
            return idx1Chunk == null ? moviChunk == null ? 0 : moviChunk.AudioFrameSize : idx1Chunk.GetAudioFrameSize(streamId);
        }

        public long MicroSecPerSecVideoFrame
        {
            get
            {
                return hdrlChunk != null ? hdrlChunk.MicroSecPerSecFrame : 0;
            }
        }

        public int VideoFramesTotal
        {
            get
            {
                return hdrlChunk == null ? 0 : hdrlChunk.TotalFrames;
            }
        }

        public RiffCHUNK(string fileName = "")
            : base("RIFF", fileName)
        {
        }

        public RiffCHUNK(string formType, string fileName = "")
            : this(fileName)
        {
            extType = formType;
            // A form type such as "AVI " adds 4 bytes of body, giving Size 12.
            contentSize = extType.Length;
            Size += contentSize;
        }

        public RiffCHUNK(string formType, int contentSize, StreamInfo streamInfo, FrameStatistic frameStatistic) : this(formType, "")
        {
            int countVideoFrames, countAudioFrames, movieStreamSize, audioDuration, audioFrameSize;

            movieStreamSize = 0;
            countVideoFrames = countAudioFrames = 0;
            audioFrameSize = audioDuration = 0;
            foreach (FrameStatisticItem f in frameStatistic)
            {
                // Each frame adds its data, an 8-byte header, and a pad byte when its size is odd:
                // a 100-byte video frame adds 108, and a 33-byte audio frame adds 42.
                movieStreamSize += f.size + HeadSize;
                if ((f.size & 0x1) == 0x1)
                    movieStreamSize += 1;

                if (f.type == FrameType.AudioFrame)
                {
                    ++countAudioFrames;
                    // audioFrameSize ends as the size of the last audio frame, while audioDuration
                    // sums the bytes of all audio frames.
                    audioFrameSize = f.size;
                    audioDuration += audioFrameSize;
                }
                else
                {
                    ++countVideoFrames;
                }
            }

            // The video frame count is passed both as the video duration and as the video frame
            // total.
            AddChunk(new HdrlCHUNK(streamInfo, countVideoFrames, audioDuration, countVideoFrames, countAudioFrames, audioFrameSize));
            AddChunk(new MoviCHUNK(movieStreamSize, ""));
            AddChunk(new Idx1CHUNK(frameStatistic, 4, ""));
        }

        public override void AddChunk(CHUNK chunk)
        {
            base.AddChunk(chunk); //Здесь расчитывается размер дочернего чанка

            if (chunk is HdrlCHUNK) hdrlChunk = (HdrlCHUNK)chunk;
            else if (chunk is Idx1CHUNK) idx1Chunk = (Idx1CHUNK)chunk;
            else if (chunk is MoviCHUNK) moviChunk = (MoviCHUNK)chunk;
        }

        public override void Parse(Stream stream, int size)
        {
            base.Parse(stream, size);

            // When the file had no idx1 chunk or no entries in it, entries are rebuilt from movi,
            // using the video format from hdrl when hdrl exists.
            if ((idx1Chunk == null || idx1Chunk.IndexEntries == null) && moviChunk != null)
            {
                moviChunk.CreateIndexEntries(stream, (hdrlChunk != null) ? hdrlChunk.VideoFormat : StreamFormat.Unknown);
            }
        }

        public List<FrameStatisticItem> GetFrameStatistic()
        {
            List<FrameStatisticItem> frameStatistic = null;
            // The idx1 index is tried first, with the hdrl size and video format; the movi scan is
            // used only if that yields null.
            if (idx1Chunk != null)
                frameStatistic = idx1Chunk.GetFrameStatistic((hdrlChunk != null) ? hdrlChunk.Size : 0, (hdrlChunk != null) ? hdrlChunk.VideoFormat : StreamFormat.Unknown);
            if (frameStatistic == null && moviChunk != null)
                frameStatistic = moviChunk.GetFrameStatistic((int)moviChunk.DataStreamPosition);
            return frameStatistic;
        }
    }
}
