/*
 * Represents an AVI stream list and forwards its properties to the strh and strf chunks it holds.
 * It returns defaults when a part is missing or when the stream kind does not match the property.
 * Video-only and audio-only properties check the type from strh before touching strf. The typed
 * constructor builds both children for writing, while during parsing AddChunk picks them up as
 * they are read.
 */
using Peldatro.AudioVideoFormats;
using Peldatro.CameraStream;
using VideoSource;
using DirectShowLib;
using System.Drawing;

namespace Peldatro.RecordFileStream
{
    public class StrlCHUNK : ListCHUNK
    {
        private StrhCHUNK strhChunk;
        private StrfCHUNK strfChunk;

        public int Handler
        {
            get { return strhChunk == null ? 0 : strhChunk.Handler; }
            set
            {
                if (strhChunk != null) strhChunk.Handler = value;
                // For a video stream, the handler code is also stored as the strf compression
                // code, so both headers carry the same value.
                if (IsVideo && strfChunk != null) strfChunk.VideoCompression = value;
            }
        }

        public int Scale
        {
            get { return strhChunk == null ? 0 : strhChunk.Scale; }
            set
            {
                if (strhChunk != null) strhChunk.Scale = value;
            }
        }

        public int Rate
        {
            get { return strhChunk == null ? 0 : strhChunk.Rate; }
            set
            {
                if (strhChunk != null) strhChunk.Rate = value;
            }
        }

        public int Length
        {
            get { return strhChunk == null ? 0 : strhChunk.Length; }
            set
            {
                if (strhChunk != null) strhChunk.Length = value;
            }
        }

        public int SuggestedBufferSize
        {
            get { return strhChunk == null ? 0 : strhChunk.SuggestedBufferSize; }
            set
            {
                if (strhChunk != null) strhChunk.SuggestedBufferSize = value;
            }
        }

        public int SampleSize
        {
            get { return strhChunk == null ? 0 : strhChunk.SampleSize; }
            set
            {
                if (strhChunk != null) strhChunk.SampleSize = value;
            }
        }

        public Rectangle Frame
        {
            // For a non-video stream the frame reads as an empty rectangle, and setting it does
            // nothing.
            get { return strhChunk == null || !strhChunk.IsVideo ? new Rectangle() : strhChunk.Frame; }
            set
            {
                if (strhChunk != null && strhChunk.IsVideo) strhChunk.Frame = value;
            }
        }

        public VideoResolution Resolution
        {
            get
            {
                return !IsVideo || strfChunk == null ? null : strfChunk.Resolution;
            }
            set
            {
                if (IsVideo && strfChunk != null) strfChunk.Resolution = value;
            }
        }

        public WaveFormatEx WaveFormatEx
        {
            get
            {
                return !IsAudio || strfChunk == null ? null : strfChunk.WaveFormatEx;
            }
            set
            {
                if (IsAudio && strfChunk != null) strfChunk.WaveFormatEx = value;
            }
        }

        public bool IsVideo
        {
            get
            {
                // The stream kind comes only from strh, so without strh every video-only and
                // audio-only property returns its default.
                return strhChunk != null && strhChunk.IsVideo;
            }
        }

        public bool IsAudio
        {
            get
            {
                return strhChunk != null && strhChunk.IsAudio;
            }
        }

        public byte[] AudioFormatExtraData
        {
            get { return !IsAudio || strfChunk == null ? null : strfChunk.AudioFormatExtraData; }
            set
            {
                if (IsAudio && strfChunk != null)
                    strfChunk.AudioFormatExtraData = value;
            }
        }

        public StreamFormat VideoFormat
        {
            get
            {
                if (!IsVideo)
                    return StreamFormat.Unknown;

                // The format is derived from the strh handler alone, so it is Unknown until
                // Handler has been set or parsed with one of these codes.
                if (Handler == Formats.FOURCC_H264) return StreamFormat.H264;
                if (Handler == Formats.FOURCC_H265) return StreamFormat.H265;
                if (Handler == Formats.FOURCC_XVID) return StreamFormat.MPEG4;
                if (Handler == Formats.FOURCC_MJPG || Handler == Formats.FOURCC_JPEG) return StreamFormat.MJPEG;
                return StreamFormat.Unknown;
            }
        }

        public StrlCHUNK()
            : base("strl", "")
        { }

        public StrlCHUNK(StreamType type)
            : this()
        {
            // strh is added before strf, which fixes their order in ToByteArray output; the list's
            // size counts both as they are at this point.
            AddChunk(new StrhCHUNK(type));
            AddChunk(new StrfCHUNK(type));
        }

        public override void AddChunk(CHUNK chunk)
        {
            base.AddChunk(chunk); //В этом методе и высчитывается расчет размера дочернего чанка, поэтому его надо вызывать первой строчкой!

            // A later strh or strf replaces the earlier reference, though both remain in the child
            // list.
            if (chunk is StrhCHUNK) this.strhChunk = (StrhCHUNK)chunk;
            else if (chunk is StrfCHUNK) this.strfChunk = (StrfCHUNK)chunk;
        }
    }
}
