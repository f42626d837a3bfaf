using System;
using VideoSource;
using Peldatro.CameraStream;
using DirectShowLib;


namespace Peldatro.FFmpegWrapper
{
    /// <summary>Describes audio and video parameters in SAFE NVR Audio Video software.</summary>
    [Serializable]
    public struct AudioVideoParameters
    {
        #region Public Members

        /// <summary>Video stream format (H264, MPEGv4SP, MJPEG, MPEG2)</summary>
        public StreamFormat videoFormat;
        /// <summary>The ffmpeg equivalent to the videoFormat (AV_CODEC_ID_MPEG2VIDEO, etc.)</summary>
        public FFmpeg52.CodecID videoCodecId;
        /// <summary>Video resolution height</summary>
        public Int32 videoHeight;
        /// <summary>Video resolution width</summary>
        public Int32 videoWidth;
        /// <summary>Video bit count (HBITMAPINFO->bitsPerPixel = biBitCount). <br /> (deprecated)</summary>
        public Int32 videoBitCount;
        /// <summary>Video frames per second  (HBITMAPINFO->framesPerSecond = dwFrameRate). <br /> (deprecated)</summary>
        public Int32 videoFrameRate;
        /// <summary>Video bitrate kbps</summary>
        public Int32 videoBitrate;

        /// <summary>Audio stream format (PCM_S16LE, PCM_S16BE, PCM_ULAW, PCM_ALAW, MP2 = CODEC_ID_MP2, MP3 = CODEC_ID_MP3, AAC/MP4A-LATM, AAC+/MP4A-LATM)</summary>
        public StreamFormat audioFormat;
        /// <summary>The ffmpeg equivalent to the audioFormat (CODEC_ID_PCM_MULAW, CODEC_ID_PCM_ALAW, CODEC_ID_PCM_S16LE, CODEC_ID_PCM_S16BE, CODEC_ID_MP2, CODEC_ID_MP3)</summary>
        public FFmpeg52.CodecID audioCodecId;
        /// <summary>Audio format id (WaveFormatEx->wFormatTag). <br /> (deprecated)</summary>
        public Int32 audioFormatTag;
        /// <summary>Audio channels count (WaveFormatEx->nChannels).</summary>
        public Int32 audioChannels;
        /// <summary>Audio samples per second (WaveFormatEx->nSamplesPerSec).</summary>
        public Int32 audioSamplesPerSec;
        /// <summary>Audio samples bits (WaveFormatEx->wBitsPerSample). <br /> (deprecated)</summary>
        public Int32 audioBitsPerSample;
        /// <summary>Audio bitrate kbps</summary>
        public Int32 audioBitrate;
        /// <summary>Audio samples per frame (used only by PCM audio) <br /> (deprecated)</summary>
        public Int32 audioSamplesPerFrame;
        /// <summary>Video codec specific data.</summary>
        private Byte[] videoCodecExtraData;
        /// <summary>Audio codec specific data.</summary>
        private Byte[] audioCodecExtraData;

        /// <summary>The same wave format structure with audioFormatTag, audioChannels, audioSamplesPerSec, audioBitsPerSample</summary>
        public DirectShowLib.WaveFormatEx WaveFormat
        {
            get
            {
                WaveFormatEx waveFormat = new WaveFormatEx();

                waveFormat.wFormatTag = (Int16)this.audioFormatTag;
                waveFormat.nSamplesPerSec = this.audioSamplesPerSec;
                waveFormat.wBitsPerSample = (Int16)this.audioBitsPerSample;
                waveFormat.nChannels = (Int16)this.audioChannels;
                // Block align is whole bytes per sample times channels, e.g. 12 bits rounds up to
                // 2 bytes, x 2 channels = 4.
                waveFormat.nBlockAlign = (Int16)(System.Math.Ceiling((Double)waveFormat.wBitsPerSample / 8) * waveFormat.nChannels);

                return waveFormat;
            }
        }

        /// <summary>Video codec specific data.</summary>
        public Byte[] VideoCodecExtraData
        {
            get { return videoCodecExtraData; }
            set { videoCodecExtraData = value; }
        }

        /// <summary>Audio codec specific data.</summary>
        public Byte[] AudioCodecExtraData
        {
            get { return audioCodecExtraData; }
            set { audioCodecExtraData = value; }
        }
        #endregion

        /// <summary>Initializes a new instance of the AudioVideoParameters struct.</summary>
        public AudioVideoParameters(StreamInfo streamInfo)
        {
            // video stream info
            this.videoFormat = streamInfo.VideoFormat;
            this.videoCodecId = this.videoFormat.ToFFmpeg52CodecID();
            this.videoHeight = streamInfo.Resolution.Height;
            this.videoWidth = streamInfo.Resolution.Width;
            this.videoBitCount = 0;
            // The frame rate is rounded to a whole number, e.g. 29.97 becomes 30.
            this.videoFrameRate = (Int32)Math.Round((Double)streamInfo.Fps, 0);
            this.videoBitrate = (Int32)streamInfo.VideoBitrate;
            this.videoCodecExtraData = null;


            // audio stream info
            this.audioFormat = streamInfo.AudioFormat;
            this.audioCodecId = this.audioFormat.ToFFmpeg52CodecID();
            this.audioBitrate = (Int32)streamInfo.AudioBitrate;
            this.audioCodecExtraData = null;
            this.audioSamplesPerFrame = 0;

            DirectShowLib.WaveFormatEx waveFormat = streamInfo.GetWaveFormat();
            if (waveFormat != null)
            {
                this.audioFormatTag = waveFormat.wFormatTag;
                this.audioChannels = waveFormat.nChannels;
                this.audioSamplesPerSec = waveFormat.nSamplesPerSec;
                this.audioBitsPerSample = waveFormat.wBitsPerSample;
            }
            else
            {
                // With no wave format, all four audio fields become zero rather than keeping their
                // defaults.
                this.audioFormatTag = this.audioChannels = this.audioSamplesPerSec = this.audioBitsPerSample = 0;
            }
        }

        /// <summary>Initializes a new instance of the AudioVideoParameters struct.</summary>
        public AudioVideoParameters(FFmpeg52.CodecID videoCodecId, Int32 videoWidth, Int32 videoHeight, FFmpeg52.CodecID audioCodecId, Int32 audioChannels, Int32 audioSamplesPerSec, Int32 audioBitrate, Int32 videoBitrate = 0)
        {
            // video stream info
            this.videoCodecId = videoCodecId;
            this.videoWidth = videoWidth;
            this.videoHeight = videoHeight;
            this.videoBitCount = 0;
            this.videoFrameRate = 0;
            this.videoFormat = this.videoCodecId.ToStreamFormat();
            this.videoBitrate = videoBitrate;
            this.videoCodecExtraData = null;

            // audio stream info
            this.audioCodecId = audioCodecId;
            this.audioChannels = audioChannels;
            this.audioSamplesPerSec = audioSamplesPerSec;
            this.audioBitrate = audioBitrate;
            this.audioFormatTag = 0;
            this.audioBitsPerSample = 0;
            this.audioFormat = this.audioCodecId.ToStreamFormat();
            this.audioCodecExtraData = null;
            this.audioSamplesPerFrame = 0;
        }

        /// <summary>Initializes a new instance of the AudioVideoParameters struct.</summary>
        public AudioVideoParameters(StreamFormat videoFormat, VideoResolution videoResolution, Int32 videoBitCount, Int32 videoFrameRate,
                                    StreamFormat audioFormat, WaveFormatEx waveFormat, Int32 audioBitrate, Int32 videoBitrate = 0)
        {
            // video stream info
            this.videoFormat = videoFormat;
            this.videoHeight = videoResolution.Height;
            this.videoWidth = videoResolution.Width;
            this.videoBitCount = videoBitCount;
            this.videoFrameRate = videoFrameRate;
            this.videoCodecId = this.videoFormat.ToFFmpeg52CodecID();
            this.videoBitrate = videoBitrate;
            this.videoCodecExtraData = null;

            // audio stream info
            this.audioFormat = audioFormat;
            this.audioCodecId = this.audioFormat.ToFFmpeg52CodecID();
            if (waveFormat != null)
            {
                this.audioFormatTag = waveFormat.wFormatTag;
                this.audioChannels = waveFormat.nChannels;
                this.audioSamplesPerSec = waveFormat.nSamplesPerSec;
                this.audioBitsPerSample = waveFormat.wBitsPerSample;
            }
            else
            {
                this.audioFormatTag = this.audioChannels = this.audioSamplesPerSec = this.audioBitsPerSample = 0;
            }
            this.audioBitrate = audioBitrate;
            this.audioCodecExtraData = null;
            this.audioSamplesPerFrame = 0;
        }

        /// <summary>Compare two AudioVideoParameters structures.</summary>
        public static bool operator ==(AudioVideoParameters left, AudioVideoParameters right)
        {
            // Both sides are structs and can never be null here, so the field comparison below is
            // always what runs.
            if (Object.Equals(left, null) || Object.Equals(right, null))
                return Object.Equals(left, right);
            else
                return left.videoFormat == right.videoFormat &&
                       left.videoHeight == right.videoHeight &&
                       left.videoWidth == right.videoWidth &&
                       left.videoBitCount == right.videoBitCount &&
                       left.videoFrameRate == right.videoFrameRate &&
                       left.audioFormat == right.audioFormat &&
                       left.audioChannels == right.audioChannels &&
                       left.audioSamplesPerSec == right.audioSamplesPerSec &&
                       left.audioBitsPerSample == right.audioBitsPerSample &&
                       left.audioBitrate == right.audioBitrate &&
                       left.videoBitrate == right.videoBitrate;
        }

        /// <summary>Compare two AudioVideoParameters structures.</summary>
        public static bool operator !=(AudioVideoParameters left, AudioVideoParameters right)
        {
            return !(left == right);
        }

        /// <summary>Returns a unique value based on the structure values.</summary>
        public override int GetHashCode()
        {
            // Uses the same fields as ==, so equal values always give equal hash codes.
            return this.videoFormat.GetHashCode() ^
                   this.videoHeight.GetHashCode() ^
                   this.videoWidth.GetHashCode() ^
                   this.videoBitCount.GetHashCode() ^
                   this.videoFrameRate.GetHashCode() ^
                   this.videoBitrate.GetHashCode() ^
                   this.audioFormat.GetHashCode() ^
                   this.audioChannels.GetHashCode() ^
                   this.audioSamplesPerSec.GetHashCode() ^
                   this.audioBitsPerSample.GetHashCode() ^
                   this.audioBitrate.GetHashCode();
        }

        /// <summary>Returns a equality of structure instance to another value.</summary>
        public override bool Equals(object obj)
        {
            // Non-AudioVideoParameters values fall back to the default struct comparison, which
            // returns false for other types.
            return obj is AudioVideoParameters ? this == (AudioVideoParameters)obj : base.Equals(obj);
        }
    }
}
