/*
 * Represents the AVI header list. It keeps references to the main header and to the video and
 * audio stream lists, and exposes their values with defaults when a part is missing. The
 * parameterless constructor serves parsing, where AddChunk records each parsed child. The other
 * constructor builds a header for writing from stream information and frame counts.
 */
using System;
using Peldatro.AudioVideoFormats;
using Peldatro.CameraStream;
using VideoSource;
using System.Drawing;
using DirectShowLib;
using Peldatro.DirectShowFilterInterfaces;

namespace Peldatro.RecordFileStream
{
    /// <summary>хэдэр (список)</summary>
    public class HdrlCHUNK : ListCHUNK
    {
        private AvihCHUNK avihChunk;
        private StrlCHUNK videoChunk;
        private StrlCHUNK audioChunk;

        public VideoResolution Resolution
        {
            get
            {
                return avihChunk == null ? null : avihChunk.Resolution;
            }
        }

        public int MicroSecPerSecFrame
        {
            get
            {
                return avihChunk == null ? 0 : avihChunk.MicroSecPerSecFrame;
            }
        }

        public int TotalFrames
        {
            get
            {
                return avihChunk == null ? 0 : avihChunk.TotalFrames;
            }
        }

        public int Streams
        {
            get
            {
                return avihChunk == null ? 0 : avihChunk.Streams;
            }
        }

        public StreamFormat VideoFormat
        {
            get
            {
                return videoChunk == null ? StreamFormat.Unknown : videoChunk.VideoFormat;
            }
        }

        public byte[] AudioFormatExtraData
        {
            get { return audioChunk == null ? null : audioChunk.AudioFormatExtraData; }
            set
            {
                if (audioChunk != null) audioChunk.AudioFormatExtraData = value;
            }
        }

        public HdrlCHUNK()
            : base("hdrl", "")
        { }
        
        public HdrlCHUNK(StreamInfo streamInfo, int videoDuration, int audioDuration, int videoFramesTotal, int audioFramesTotal, int audioFrameSize)
            : this()
        {
            // The avih chunk must be added before its fields are set, because AddChunk is what
            // assigns avihChunk; the stream lists below are reached through their fields in the
            // same way.
            AddChunk(new AvihCHUNK());

            // The rate is rounded down when its fraction is under 0.1 and up otherwise: 25.05
            // gives 25, 29.97 gives 30, and 0 or less gives 0. At 25 the frame time is 1000000 /
            // 25 = 40000 microseconds, and at 0 it stays 0.
            int fps = (streamInfo.Fps <= 0) ? 0 : ((streamInfo.Fps - Math.Floor(streamInfo.Fps) < 0.1) ? (int)Math.Floor(streamInfo.Fps) : (int)Math.Ceiling(streamInfo.Fps));

            //microseconds
            if (fps != 0) avihChunk.MicroSecPerSecFrame = 1000000 / fps;
            avihChunk.TotalFrames = videoFramesTotal;
            // An audio stream is counted only when the audio format is known and there is at least
            // one audio frame. This count also decides below whether an audio list is added.
            avihChunk.Streams = 1 + (streamInfo.AudioFormat == StreamFormat.Unknown || audioFramesTotal <= 0 ? 0 : 1);
            avihChunk.Resolution = streamInfo.Resolution;
            // The three flag bits combine to 0x910.
            avihChunk.Flags = 0x00000800 | 0x00000010 | 0x00000100;

            AudioVideoStreamParameters avsp = streamInfo.GetStreamParameters();

            //Video stream
            AddChunk(new StrlCHUNK(StreamType.vids));
            videoChunk.Handler = avsp.videoCompression;
            videoChunk.Scale = 1;
            videoChunk.Rate = fps;
            videoChunk.Length = videoDuration;
            videoChunk.Frame = new Rectangle(0, 0, streamInfo.Resolution.Width, streamInfo.Resolution.Height);
            videoChunk.Resolution = streamInfo.Resolution;

            //Audio stream
            if (avihChunk.Streams > 1)
            {
                AddChunk(new StrlCHUNK(StreamType.auds));
                audioChunk.Scale = 1;
                // Audio uses samples per second over a scale of 1, the passed-in duration as its
                // length, and a sample size of 1.
                audioChunk.Rate = avsp.audioSamplesPerSec;
                audioChunk.Length = audioDuration;
                audioChunk.WaveFormatEx = streamInfo.GetWaveFormat();

                audioChunk.SuggestedBufferSize = audioFrameSize;
                audioChunk.SampleSize = 1;
            }
        }

        public override void AddChunk(CHUNK chunk)
        {
            base.AddChunk(chunk); //В этом методе и высчитывается расчет размера дочернего чанка, поэтому его надо вызывать первой строчкой!

            // Stream lists are told apart by their strh type, so a strl must already hold its strh
            // when added. One of neither type stays in the list but is not tracked. A later chunk
            // of a tracked kind replaces the earlier reference.
            if (chunk is AvihCHUNK) this.avihChunk = (AvihCHUNK)chunk;
            else if (chunk is StrlCHUNK && ((StrlCHUNK)chunk).IsVideo)
                this.videoChunk = (StrlCHUNK)chunk;
            else if (chunk is StrlCHUNK && ((StrlCHUNK)chunk).IsAudio)
                this.audioChunk = (StrlCHUNK)chunk;
        }

    }
}
