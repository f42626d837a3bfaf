/*
 * Builds and reads the movie container. The building constructor turns capture parameters and a
 * shared frame table into a video track, an optional audio track, a movie header and a user-data
 * block, adding each child's size to this atom's size. When parsing, AddChild sorts each incoming
 * child into a typed field. The properties and table loaders forward to those fields and fall back
 * to zero, null or MinValue when a child is absent. ToByteArray emits the header, then the movie
 * header, video track, audio track and user data, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using VideoSource;
using Peldatro.CameraStream;
using Peldatro.FFmpegWrapper;
using DirectShowLib;

namespace Peldatro.RecordFileStream
{
    public class MP4MoovAtom : MP4Atom
    {
        private MP4TrakAtom     videoTrackAtom;
        private MP4TrakAtom     audioTrackAtom;
        private MP4MvhdAtom     mvhdAtom;
        private MP4UdtaAtom     udtaAtom;
        private MP4IodsAtom     iodsAtom;
        /// <summary>
        /// Tracks that are neither video nor audio, created on the first such child; they are kept
        /// but ToByteArray does not write them.
        /// </summary>
        private List<MP4TrakAtom> otherTrackAtoms;

        #region Properties
        public DateTime CreationTime
        {
            get
            {
                if (mvhdAtom == null)
                    return DateTime.MinValue;
                return mvhdAtom.CreationTime;
            }
        }

        /// <summary>
        /// Value in milliseconds, because the movie header converts its stored duration using its
        /// own time scale; 0 comes back when there is no movie header.
        /// </summary>
        public int Duration
        {
            get
            {
                if (mvhdAtom == null)
                    return 0;
                return mvhdAtom.Duration;
            }
        }

        public StreamFormat VideoFormat
        {
            get
            {
                if (this.videoTrackAtom == null)
                    return 0;
                return this.videoTrackAtom.Format;
            }
        }

        /// <summary>
        /// Never returns null: a missing video track, or a track that reports no resolution, yields
        /// a default-constructed VideoResolution.
        /// </summary>
        public VideoResolution Resolution
        {
            get
            {
                VideoResolution result = null;
                if (videoTrackAtom != null)
                    result = videoTrackAtom.Resolution;
                if (result == null)
                    return new VideoResolution();
                return result;
            }
        }

        public Single VideoFrameRate
        {
            get
            {
                if (this.videoTrackAtom == null)
                    return 0;
                return this.videoTrackAtom.AverageFrameRate;
            }
        }

        public byte[] VideoDecoderSpecificInfo
        {
            get
            {
                if (this.videoTrackAtom == null)
                    return null;
                return this.videoTrackAtom.DecoderSpecificInfo;
            }
        }

        public Int64 LastVideoFrameTimeOffset
        {
            get
            {
                if (this.videoTrackAtom == null)
                    return 0;
                return this.videoTrackAtom.LastFrameTimeOffset;
            }
        }

        public StreamFormat AudioFormat
        {
            get
            {
                if (this.audioTrackAtom == null)
                    return 0;
                return this.audioTrackAtom.Format;
            }
        }

        public WaveFormatEx WaveFormat
        {
            get
            {
                if (this.audioTrackAtom == null)
                    return null;
                return this.audioTrackAtom.WaveFormat;
            }
        }

        public UInt32 AudioBitrate
        {
            get
            {
                if (audioTrackAtom == null)
                    return 0;
                return audioTrackAtom.Bitrate;
            }
            // Silently ignored when there is no audio track.
            set
            {
                if (audioTrackAtom != null)
                    audioTrackAtom.Bitrate = value;
            }
        }

        public byte[] AudioDecoderSpecificInfo
        {
            get
            {
                if (this.audioTrackAtom == null)
                    return null;
                return this.audioTrackAtom.DecoderSpecificInfo;
            }
        }

        public Int32 NalSizeFieldLength
        {
            get
            {
                if (this.videoTrackAtom == null)
                    return 0;
                return videoTrackAtom.NalSizeFieldLength;
            }
        }
        #endregion
        #region CTors
        public MP4MoovAtom(String id, Int64 size, Int64 position)
            : base(id, size, position)
        {
        }

        /// <summary>
        /// Track IDs come from cnt in order. With both video and audio, video is 1, audio is 2 and
        /// the movie header receives 3 as its next track ID; with video only, the header receives
        /// 2. Audio is skipped when audioDuration is 0 or negative, even if an audio format is set.
        /// </summary>
        public MP4MoovAtom(AudioVideoParameters avParams, List<FrameTableRow> frameTableRow,
            Int32 videoDuration, Int32 videoTimeScale, Int32 audioDuration, Int32 frameTableOffset)
            : base("moov")
        {
            Int32 movieDuration = 0;
            Int32 cnt = 0;
            DateTime curTime = DateTime.Now;

            if (avParams.videoFormat != 0)
            {
                videoTrackAtom = new MP4TrakAtom(++cnt, avParams.videoFormat);
                AddChild(videoTrackAtom);
                videoTrackAtom.CreationTime = curTime;
                videoTrackAtom.ModificationTime = curTime;
                videoTrackAtom.DecoderSpecificInfo = avParams.VideoCodecExtraData;
                videoTrackAtom.Resolution = new VideoResolution(avParams.videoWidth, avParams.videoHeight);
                videoTrackAtom.TimeScale = videoTimeScale;
                videoTrackAtom.Duration = videoDuration;
                videoTrackAtom.FrameTableSet(frameTableRow, frameTableOffset);
                // DecoderSpecificInfo and FrameTableSet both change the track's size, so that size
                // is added here only after both have run.
                size += videoTrackAtom.Size;
                // Movie duration is the longer of the track durations, read back from each track
                // after it is set.
                movieDuration = videoTrackAtom.Duration;
            }

            if (avParams.audioFormat != 0 && audioDuration > 0)
            {
                // waveFormat is used without a null check, so avParams must carry a wave format
                // whenever an audio track is built.
                WaveFormatEx waveFormat = avParams.WaveFormat;
                audioTrackAtom = new MP4TrakAtom(++cnt, avParams.audioFormat, waveFormat);
                AddChild(audioTrackAtom);
                audioTrackAtom.CreationTime = curTime;
                audioTrackAtom.ModificationTime = curTime;
                audioTrackAtom.DecoderSpecificInfo = avParams.AudioCodecExtraData;
                audioTrackAtom.Bitrate = (uint)avParams.audioBitrate;
                audioTrackAtom.TimeScale = waveFormat.nSamplesPerSec;
                audioTrackAtom.Duration = audioDuration;
                audioTrackAtom.FrameTableSet(frameTableRow, frameTableOffset);
                size += audioTrackAtom.Size;
                if (audioTrackAtom.Duration > movieDuration)
                    movieDuration = audioTrackAtom.Duration;
            }

            mvhdAtom = new MP4MvhdAtom(++cnt);
            AddChild(mvhdAtom);
            mvhdAtom.CreationTime = curTime;
            mvhdAtom.ModificationTime = curTime;
            // TimeScale must be set before Duration, because the movie header's Duration setter
            // converts using the current time scale. With 1000, the stored value equals
            // movieDuration, e.g. 12000 stays 12000.
            mvhdAtom.TimeScale = 1000;
            mvhdAtom.Duration = movieDuration;

            // The user-data and movie-header sizes are fixed once they are constructed, so adding
            // them after the tracks gives the same total in either order.
            udtaAtom = new MP4UdtaAtom();
            AddChild(udtaAtom);
            size += udtaAtom.Size;

            size += mvhdAtom.Size;
        }
        #endregion
        #region Methods
        /// <summary>
        /// The first matching test wins. A track counts as video or audio only once its media child
        /// is attached, so when parsing, a track's children must be added before the track itself,
        /// or it lands in otherTrackAtoms. A later video or audio track replaces the earlier one in
        /// its field.
        /// </summary>
        public override void AddChild(MP4Atom child)
        {
            base.AddChild(child);
            if (child is MP4MvhdAtom)
                mvhdAtom = (MP4MvhdAtom)child;
            else if (child is MP4TrakAtom && ((MP4TrakAtom)child).IsVideo)
                videoTrackAtom = (MP4TrakAtom)child;
            else if (child is MP4TrakAtom && ((MP4TrakAtom)child).IsAudio)
                audioTrackAtom = (MP4TrakAtom)child;
            else if (child is MP4TrakAtom)
            {
                if (otherTrackAtoms == null) otherTrackAtoms = new List<MP4TrakAtom>();
                otherTrackAtoms.Add((MP4TrakAtom)child);
            }
            else if (child is MP4UdtaAtom)
                udtaAtom = (MP4UdtaAtom)child;
            else if (child is MP4IodsAtom)
                iodsAtom = (MP4IodsAtom)child;
        }

        /// <summary>
        /// Returns null without a video track; the track itself also returns null when its time
        /// scale is not positive.
        /// </summary>
        public List<KeyFrameTableRow> KeyFrameTableLoad()
        {
            if (videoTrackAtom == null)
                return null;
            return videoTrackAtom.KeyFrameTableLoad();
        }

        public List<FrameTableRow> VideoFrameTableLoad()
        {
            if (videoTrackAtom == null)
                return null;
            return videoTrackAtom.FrameTableLoad();
        }

        public List<FrameTableRow> AudioFrameTableLoad()
        {
            if (audioTrackAtom == null)
                return null;
            return audioTrackAtom.FrameTableLoad();
        }
        #endregion
        #region Override methods
        /// <summary>
        /// Each child is serialised before the stream is opened. The output order is fixed no
        /// matter the order in which children were added, and the iods child is not written.
        /// </summary>
        public override Byte[] ToByteArray()
        {
            Byte[] vt_array = null;
            if (videoTrackAtom != null)
                vt_array = videoTrackAtom.ToByteArray();
            Byte[] at_array = null;
            if (audioTrackAtom != null)
                at_array = audioTrackAtom.ToByteArray();
            Byte[] mv_array = null;
            if (mvhdAtom != null)
                mv_array = mvhdAtom.ToByteArray();
            Byte[] ud_array = null;
            if (udtaAtom != null)
                ud_array = udtaAtom.ToByteArray();
            using (MemoryStream ms = new MemoryStream())
            {
                Byte[] data = base.ToByteArray();
                ms.Write(data, 0, data.Length);
                if (mv_array != null)
                    ms.Write(mv_array, 0, mv_array.Length);
                if (vt_array != null)
                    ms.Write(vt_array, 0, vt_array.Length);
                if (at_array != null)
                    ms.Write(at_array, 0, at_array.Length);
                if (ud_array != null)
                    ms.Write(ud_array, 0, ud_array.Length);
                return ms.ToArray();
            }
        }
        #endregion
    }
}
