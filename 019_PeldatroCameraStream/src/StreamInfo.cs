/*
 * Holds one camera stream's configuration (connection, resolution, codecs, audio parameters,
 * ports) together with live counters that receiving code increments, and turns both into derived
 * values. A one-second System.Timers.Timer, created only by InitTimer, samples the frame and byte
 * counters and computes per-second rates. It writes each fps rate into a ten-slot ring that
 * RealVideoFps10 averages, and the timer thread and readers share that ring under a lock.
 * GetWaveFormat fills in audio details from the format and any stored parameters, and the audio
 * getters and GetStreamParameters fall back on it. InitCounts starts a fresh measuring window, and
 * Dispose stops the timer.
 */
using System;
using System.Runtime.Serialization;
using VideoSource;
using DirectShowLib;
using Peldatro.DirectShowFilterInterfaces;

namespace Peldatro.CameraStream
{
    [Serializable]
    [DataContract]
    public class StreamInfo : ICloneable, IDisposable
    {
        /// <summary>
        /// Stamped with the current time by the VideoFrameCount setter. The two fields below do the
        /// same for ByteCount and AudioFrameCount.
        /// </summary>
        private DateTime lastVideoFrameTime;
        private DateTime lastByteTime;
        private DateTime lastAudioFrameTime;
        /// <summary>
        /// Marked NonSerialized and not copied by Clone. A deserialized or cloned instance
        /// therefore has no timer, and its measured rates stay zero until InitTimer is called.
        /// </summary>
        [NonSerialized]
        private System.Timers.Timer fpsUpdateTimer;
        /// <summary>
        /// Counter values and the time at the start of the current one-second window. Each tick
        /// subtracts them from the live counters, then moves them forward.
        /// </summary>
        private int videoFrameCountForFpsUpdateTimer;
        private double byteCountForFpsUpdateTimer;
        private DateTime timeForFpsUpdateTimer = DateTime.Now;
        /// <summary>
        /// Ring of the last ten per-second fps samples. The timer thread writes it at
        /// realFpsListCurCount and RealVideoFps10 reads it, and the array itself serves as the lock
        /// object.
        /// </summary>
        private float[] realFpsList = new float[10];
        private int realFpsListCurCount;

        private ConString conString = new ConString();
        public ConString ConString
        {
            get { return conString; }
            set { conString = value; }
        }

        [DataMember]
        private VideoResolution resolution;
        /// <summary>
        /// Creates an empty VideoResolution on first read when none was set, so callers get a
        /// non-null value. GetStreamParameters reads the field directly and does not get this
        /// fallback.
        /// </summary>
        public VideoResolution Resolution
        {
            get
            {
                if (resolution == null)
                    resolution = new VideoResolution();
                return resolution;
            }
            set { resolution = value; }
        }

        [DataMember]
        private float fps;
        public float Fps
        {
            get { return fps; }
            set { fps = value; }
        }

        [DataMember]
        private StreamFormat streamFormat;
        public StreamFormat StreamFormat
        {
            get { return streamFormat; }
            set { streamFormat = value; }
        }

        /// <summary>
        /// Another name for StreamFormat; both read and write the same field.
        /// </summary>
        public StreamFormat VideoFormat
        {
            get { return streamFormat; }
            set { streamFormat = value; }
        }

        [DataMember]
        public uint VideoBitrate { get; set; }

        [DataMember]
        private StreamFormat audioFormat;
        public StreamFormat AudioFormat
        {
            get { return audioFormat; }
            set { audioFormat = value; }
        }

        [DataMember]
        private uint audioBitrate;
        /// <summary>
        /// A positive stored value wins. Otherwise the bitrate is computed from GetWaveFormat as
        /// samples per second × bits × channels, so PCMA with no overrides gives 8000 × 8 × 1 =
        /// 64000. Formats without a wave format give 0.
        /// </summary>
        public uint AudioBitrate
        {
            get
            {
                if (audioBitrate > 0)
                    return audioBitrate;
                WaveFormatEx waveFormat = GetWaveFormat();
                if (waveFormat == null)
                    return 0;
                return (uint)(waveFormat.nSamplesPerSec * waveFormat.wBitsPerSample * waveFormat.nChannels);
            }
            set { audioBitrate = value; }
        }

        [DataMember]
        private int audioSamplesPerSec;
        /// <summary>
        /// A positive stored value wins, else the GetWaveFormat default applies: 8000 for PCMA,
        /// 22050 for AAC and MP3. The result is 0 when the audio format has no wave format.
        /// </summary>
        public int AudioSamplesPerSec
        {
            get
            {
                if (audioSamplesPerSec > 0)
                    return audioSamplesPerSec;
                WaveFormatEx waveFormat = GetWaveFormat();
                if (waveFormat == null)
                    return 0;
                return waveFormat.nSamplesPerSec;
            }
            set { audioSamplesPerSec = value; }
        }

        [DataMember]
        private int audioChannels;
        /// <summary>
        /// When nothing is stored, every format GetWaveFormat handles falls back to 1 channel.
        /// </summary>
        public int AudioChannels
        {
            get
            {
                if (audioChannels > 0)
                    return audioChannels;
                WaveFormatEx waveFormat = GetWaveFormat();
                if (waveFormat == null)
                    return 0;
                return waveFormat.nChannels;
            }
            set { audioChannels = value; }
        }

        [DataMember]
        private int audioBitsPerSample;
        /// <summary>
        /// With no stored value the fallback is 8 for PCMA, PCMU and AAC, and 16 for PCM and L16.
        /// G726 derives it from the stored bitrate or uses 8, and G729 and MP3 give 0 because their
        /// wave format leaves the bit depth unset.
        /// </summary>
        public int AudioBitsPerSample
        {
            get
            {
                if (audioBitsPerSample > 0)
                    return audioBitsPerSample;
                WaveFormatEx waveFormat = GetWaveFormat();
                if (waveFormat == null)
                    return 0;
                return waveFormat.wBitsPerSample;
            }
            set { audioBitsPerSample = value; }
        }

        private int port;
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        private int rtspPort;
        public int RtspPort
        {
            get { return rtspPort; }
            set { rtspPort = value; }
        }

        private bool rtspAuthorization;
        public bool RtspAuthorization
        {
            get { return rtspAuthorization; }
            set { rtspAuthorization = value; }
        }

        [DataMember]
        private int videoFrameCount;
        /// <summary>
        /// Assigning also stamps lastVideoFrameTime. The timer reads this counter to compute
        /// RealVideoFps.
        /// </summary>
        public int VideoFrameCount
        {
            get { return videoFrameCount; }
            set
            {
                videoFrameCount = value;
                lastVideoFrameTime = DateTime.Now;
            }
        }

        private float realVideoFps;
        /// <summary>
        /// Frames per second measured over the latest timer window; 0 until the timer has ticked.
        /// </summary>
        public float RealVideoFps
        {
            get { return realVideoFps; }
        }

        /// <summary>
        /// Averages only the non-zero samples in the ring, and returns 0 unless at least half of
        /// them (5 of 10) are non-zero. The value therefore stays 0 for about the first five
        /// seconds of timing. For example, samples 25, 24, 26, 25, 25, 25 and four zeros give 150 /
        /// 6 = 25, while four non-zero samples give 0.
        /// </summary>
        public float RealVideoFps10
        {
            get
            {
                int count = 0;
                float sum = 0f;
                lock (realFpsList)
                {
                    foreach (float value in realFpsList)
                    {
                        if (value != 0f)
                        {
                            count++;
                            sum += value;
                        }
                    }
                    if (count < realFpsList.Length / 2)
                        count = 0;
                }
                if (count <= 0)
                    return 0f;
                return sum / count;
            }
        }

        private double byteCount;
        /// <summary>
        /// Kept as a double rather than an int, and assigning it stamps lastByteTime. The timer
        /// derives RealVideoBps from it.
        /// </summary>
        public double ByteCount
        {
            get { return byteCount; }
            set
            {
                byteCount = value;
                lastByteTime = DateTime.Now;
            }
        }

        [DataMember]
        private float realVideoBps;
        /// <summary>
        /// Computed per second as bytes / 1024 × 8, so 128000 bytes in one second gives 1000.
        /// </summary>
        public float RealVideoBps
        {
            get { return realVideoBps; }
        }

        private int audioFrameCount;
        public int AudioFrameCount
        {
            get { return audioFrameCount; }
            set
            {
                audioFrameCount = value;
                lastAudioFrameTime = DateTime.Now;
            }
        }

        private int incompleteFrameCount;
        public int IncompleteFrameCount
        {
            get { return incompleteFrameCount; }
            set { incompleteFrameCount = value; }
        }

        /// <summary>
        /// Set when the object is created, and set again by InitCounts.
        /// </summary>
        private DateTime beginTime = DateTime.Now;
        public DateTime BeginTime
        {
            get { return beginTime; }
            set { beginTime = value; }
        }

        private NET_PROTOCOL_TYPE transportProtocolType = NET_PROTOCOL_TYPE.RTP;
        public NET_PROTOCOL_TYPE TransportProtocolType
        {
            get { return transportProtocolType; }
            set { transportProtocolType = value; }
        }

        private int encodeType;
        public int EncodeType
        {
            get { return encodeType; }
            set { encodeType = value; }
        }

        private byte[] videoCodecExtraData;
        public byte[] VideoCodecExtraData
        {
            get { return videoCodecExtraData; }
            set { videoCodecExtraData = value; }
        }

        private byte[] audioCodecExtraData;
        public byte[] AudioCodecExtraData
        {
            get { return audioCodecExtraData; }
            set { audioCodecExtraData = value; }
        }

        public int AudioFrameLength { get; set; }

        /// <summary>
        /// Leaves the timer unstarted, and Clone uses this constructor. Rates stay zero until
        /// InitTimer is called.
        /// </summary>
        public StreamInfo() { }

        public StreamInfo(VideoResolution resolution)
        {
            this.resolution = resolution;
            InitTimer();
        }

        public StreamInfo(VideoResolution resolution, int fps)
        {
            this.resolution = resolution;
            this.fps = fps;
            InitTimer();
        }

        /// <summary>
        /// Chains to the resolution constructor, so the timer is already running when fps and the
        /// format are assigned.
        /// </summary>
        public StreamInfo(VideoResolution resolution, float fps, StreamFormat streamFormat)
            : this(resolution)
        {
            this.fps = fps;
            StreamFormat = streamFormat;
        }

        /// <summary>
        /// Zeroes the counters and moves the window start to now, so the next tick measures from
        /// this point. The fps ring and the last measured rates are kept. Fields are written
        /// directly, so the last-frame and last-byte times are not stamped.
        /// </summary>
        public void InitCounts()
        {
            videoFrameCount = videoFrameCountForFpsUpdateTimer = 0;
            audioFrameCount = 0;
            incompleteFrameCount = 0;
            byteCount = byteCountForFpsUpdateTimer = 0d;
            beginTime = timeForFpsUpdateTimer = DateTime.Now;
        }

        /// <summary>
        /// Creates and subscribes the timer only on the first call, then starts it on every call,
        /// so repeated calls do not add a second handler. Elapsed fires about every 1000 ms on a
        /// thread-pool thread, not on the caller's thread.
        /// </summary>
        public void InitTimer()
        {
            if (fpsUpdateTimer == null)
            {
                fpsUpdateTimer = new System.Timers.Timer();
                fpsUpdateTimer.Interval = 1000d;
                fpsUpdateTimer.Elapsed += new System.Timers.ElapsedEventHandler(fpsUpdateTimer_Elapsed);
            }
            fpsUpdateTimer.Start();
        }

        /// <summary>
        /// Runs on a timer thread every second; both rates divide by the time from the window start
        /// to the tick.
        /// </summary>
        private void fpsUpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Converts bytes since the window start to kilobits: 64000 bytes / 1024 × 8 = 500.
            double kilobits = (byteCount - byteCountForFpsUpdateTimer) / 1024d * 8d;
            // Divides by the real elapsed time instead of a nominal second, so a tick that arrives
            // after 1.25 s with 500 kilobits gives 400.
            realVideoBps = (float)(kilobits / (DateTime.Now - timeForFpsUpdateTimer).TotalSeconds);

            double frames = videoFrameCount - videoFrameCountForFpsUpdateTimer;
            // E.g. 25 frames over 1.0 s gives 25.
            realVideoFps = (float)(frames / (DateTime.Now - timeForFpsUpdateTimer).TotalSeconds);

            // Only the write is locked, because RealVideoFps10 may iterate the array on another
            // thread at the same time.
            lock (realFpsList)
            {
                realFpsList[realFpsListCurCount] = realVideoFps;
            }
            // Advances the ring index and wraps from slot 9 back to 0, so the oldest sample is
            // overwritten next.
            if (realFpsListCurCount == realFpsList.Length - 1)
                realFpsListCurCount = 0;
            else
                realFpsListCurCount++;

            // Moving the baselines forward makes the next tick measure only the following window.
            timeForFpsUpdateTimer = DateTime.Now;
            videoFrameCountForFpsUpdateTimer = videoFrameCount;
            byteCountForFpsUpdateTimer = byteCount;
        }

        /// <summary>
        /// Matching is case-insensitive, so "PCMU" and "ulaw" both give PCMU. Any name starting
        /// with g726, such as "G726-32", gives G726, and other names give Unknown. A null name
        /// throws NullReferenceException at ToLower.
        /// </summary>
        public static StreamFormat GetFormatByName(string formatName)
        {
            switch (formatName.ToLower())
            {
                case "h265":
                    return StreamFormat.H265;
                case "h264":
                    return StreamFormat.H264;
                case "mpeg4":
                case "mp4v-es":
                    return StreamFormat.MPEG4;
                case "mjpeg":
                    return StreamFormat.MJPEG;
                case "alaw":
                case "pcma":
                    return StreamFormat.PCMA;
                case "ulaw":
                case "pcmu":
                    return StreamFormat.PCMU;
                default:
                    // The length check keeps Substring(0, 4) from throwing on names shorter than
                    // four characters.
                    if (formatName.Length > 3 && formatName.ToLower().Substring(0, 4) == "g726")
                        return StreamFormat.G726;
                    break;
            }
            return StreamFormat.Unknown;
        }

        /// <summary>
        /// Takes the video size from the resolution field, which must be non-null here, and sets a
        /// fixed bit count of 8. The frame rate comes from the ten-sample average truncated to int.
        /// Audio values come from GetWaveFormat and stay at their defaults when the audio format
        /// has none.
        /// </summary>
        public AudioVideoStreamParameters GetStreamParameters()
        {
            AudioVideoStreamParameters parameters = default(AudioVideoStreamParameters);
            parameters.videoHeight = resolution.Height;
            parameters.videoWidth = resolution.Width;
            parameters.videoBitCount = 8;
            parameters.videoFrameRate = (int)RealVideoFps10;
            // Falls back to the configured fps while the ring has too few samples, as in the first
            // seconds after the timer starts; a configured 24.9 becomes 24.
            if (parameters.videoFrameRate == 0)
                parameters.videoFrameRate = (int)fps;
            parameters.videoCompression = GetVideoCompressionByFormat(streamFormat);

            WaveFormatEx waveFormat = GetWaveFormat();
            if (waveFormat != null)
            {
                parameters.audioChannels = waveFormat.nChannels;
                parameters.audioSamplesPerSec = waveFormat.nSamplesPerSec;
                parameters.audioBitsPerSample = waveFormat.wBitsPerSample;
                parameters.audioFormatTag = waveFormat.wFormatTag;
            }
            return parameters;
        }

        /// <summary>
        /// Builds a WaveFormatEx from audioFormat, using each stored audio field where it is
        /// non-zero and a fixed default otherwise. Formats not listed, including Unknown, return
        /// null, which the audio getters and GetStreamParameters treat as no audio.
        /// </summary>
        public WaveFormatEx GetWaveFormat()
        {
            WaveFormatEx waveFormat = null;
            switch (audioFormat)
            {
                case StreamFormat.PCMA:
                case StreamFormat.PCMU:
                    waveFormat = new WaveFormatEx();
                    waveFormat.nChannels = 1;
                    waveFormat.nSamplesPerSec = audioSamplesPerSec != 0 ? audioSamplesPerSec : 8000;
                    waveFormat.wBitsPerSample = 8;
                    if (audioFormat == StreamFormat.PCMA)
                        waveFormat.wFormatTag = (short)DirectShowConstants.AUDIO_ALAW_FORMATTAG;
                    else
                        waveFormat.wFormatTag = (short)DirectShowConstants.AUDIO_ULAW_FORMATTAG;
                    break;

                case StreamFormat.G726:
                    waveFormat = new WaveFormatEx();
                    waveFormat.nChannels = 1;
                    waveFormat.nSamplesPerSec = audioSamplesPerSec != 0 ? audioSamplesPerSec : 8000;
                    waveFormat.wFormatTag = (short)DirectShowConstants.AUDIO_G726_FORMATTAG;
                    if (audioBitsPerSample != 0)
                        waveFormat.wBitsPerSample = (short)audioBitsPerSample;
                    else if (audioBitrate > 0)
                    {
                        // A bitrate below 1000 is taken as kilobits per second and scaled up, so
                        // 32 becomes 32000 bits per second. At 8000 samples per second that gives
                        // ceil(32000 / 8000) = 4 bits per sample, and 24000 gives 3.
                        long bitsPerSecond = (long)audioBitrate * (audioBitrate >= 1000 ? 1 : 1000);
                        waveFormat.wBitsPerSample = (short)Math.Ceiling((float)bitsPerSecond / waveFormat.nSamplesPerSec);
                    }
                    else
                        waveFormat.wBitsPerSample = 8;
                    break;

                // G729 and MP3 set neither the bit depth nor the format tag, so both stay 0, and
                // the block alignment and byte rate computed below come out 0.
                case StreamFormat.G729:
                    waveFormat = new WaveFormatEx();
                    waveFormat.nChannels = (short)(audioChannels == 0 ? 1 : audioChannels);
                    waveFormat.nSamplesPerSec = audioSamplesPerSec != 0 ? audioSamplesPerSec : 8000;
                    break;

                case StreamFormat.AAC:
                    waveFormat = new WaveFormatEx();
                    waveFormat.nChannels = (short)(audioChannels == 0 ? 1 : audioChannels);
                    waveFormat.wBitsPerSample = (short)(audioBitsPerSample == 0 ? 8 : audioBitsPerSample);
                    waveFormat.nSamplesPerSec = audioSamplesPerSec != 0 ? audioSamplesPerSec : 22050;
                    waveFormat.wFormatTag = (short)DirectShowConstants.AUDIO_AAC_FORMATTAG;
                    break;

                case StreamFormat.MP3:
                    waveFormat = new WaveFormatEx();
                    waveFormat.nChannels = (short)(audioChannels != 0 ? audioChannels : 1);
                    waveFormat.nSamplesPerSec = audioSamplesPerSec != 0 ? audioSamplesPerSec : 22050;
                    waveFormat.wFormatTag = (short)DirectShowConstants.AUDIO_MP3_FORMATTAG;
                    break;

                case StreamFormat.PCM:
                case StreamFormat.L16:
                    waveFormat = new WaveFormatEx();
                    waveFormat.nChannels = (short)(audioChannels == 0 ? 1 : audioChannels);
                    waveFormat.wBitsPerSample = (short)(audioBitsPerSample == 0 ? 16 : audioBitsPerSample);
                    waveFormat.nSamplesPerSec = audioSamplesPerSec != 0 ? audioSamplesPerSec : 8000;
                    waveFormat.wFormatTag = 1;
                    break;
            }

            if (waveFormat != null)
            {
                // Block alignment rounds the bit depth up to whole bytes and multiplies by
                // channels: 4-bit G726 mono gives 1, and 16-bit stereo PCM gives 4. The byte rate
                // multiplies before dividing, so 8000 × 4 / 8 × 1 gives 4000 without losing the
                // half byte.
                waveFormat.nBlockAlign = (short)(Math.Ceiling(waveFormat.wBitsPerSample / 8d) * waveFormat.nChannels);
                waveFormat.nAvgBytesPerSec = waveFormat.nSamplesPerSec * waveFormat.wBitsPerSample / 8 * waveFormat.nChannels;
            }
            return waveFormat;
        }

        /// <summary>
        /// Returns what ToolsClass.MmioStringToFOURCC gives for a four-character tag. MPEG4 and
        /// format_bmjpg share XVID, and every other format, including all audio formats, gives -1.
        /// </summary>
        public static int GetVideoCompressionByFormat(StreamFormat format)
        {
            switch (format)
            {
                case StreamFormat.MPEG4:
                case StreamFormat.format_bmjpg:
                    return ToolsClass.MmioStringToFOURCC("XVID", 0);
                case StreamFormat.H264:
                    return ToolsClass.MmioStringToFOURCC("H264", 0);
                case StreamFormat.H265:
                    return ToolsClass.MmioStringToFOURCC("HEVC", 0);
                case StreamFormat.MJPEG:
                    return ToolsClass.MmioStringToFOURCC("JPEG", 0);
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Copies configuration only. Counters, measured rates, the fps ring, codec extra data and
        /// the timer are not carried over, and the copy's timer is not started. conString must be
        /// non-null, since its Clone is called unconditionally.
        /// </summary>
        public object Clone()
        {
            StreamInfo copy = new StreamInfo();
            copy.conString = (ConString)conString.Clone();
            if (resolution != null)
                copy.resolution = (VideoResolution)resolution.Clone();
            copy.fps = fps;
            copy.streamFormat = streamFormat;
            copy.audioFormat = audioFormat;
            copy.VideoBitrate = VideoBitrate;
            copy.audioBitrate = audioBitrate;
            copy.audioSamplesPerSec = audioSamplesPerSec;
            copy.audioChannels = audioChannels;
            copy.audioBitsPerSample = audioBitsPerSample;
            copy.port = port;
            copy.rtspPort = rtspPort;
            copy.rtspAuthorization = rtspAuthorization;
            copy.transportProtocolType = transportProtocolType;
            copy.encodeType = encodeType;
            copy.AudioFrameLength = AudioFrameLength;
            return copy;
        }

        /// <summary>
        /// Unsubscribes, disposes and nulls the timer, so a later InitTimer builds a new one.
        /// Clearing resolution makes the Resolution getter hand out a fresh empty value afterwards.
        /// </summary>
        public void Dispose()
        {
            if (fpsUpdateTimer != null)
            {
                fpsUpdateTimer.Stop();
                fpsUpdateTimer.Elapsed -= new System.Timers.ElapsedEventHandler(fpsUpdateTimer_Elapsed);
                fpsUpdateTimer.Dispose();
                fpsUpdateTimer = null;
            }
            resolution = null;
        }
    }
}
