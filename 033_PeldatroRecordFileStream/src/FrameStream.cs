using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DirectShowLib;
using Peldatro.CameraStream;
using VideoSource;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// Frames of one record file (or of a source that stands for one), read in order or from a
    /// position found by time. The container classes derive from it; this class keeps what they
    /// share: the file and its stream, the times, the stream parameters and the frame statistic.
    /// </summary>
    public abstract class FrameStream : IDisposable, ICloneable
    {
        public class FrameStreamOperationStatistic
        {
            public TimeSpan OpenStreamDuration { get; set; }
            public TimeSpan CheckStreamParametersDuration { get; set; }
            public TimeSpan AnalizeMetadataDuration { get; set; }
            public TimeSpan CreateFrameStatisticDuration { get; set; }
            public TimeSpan ProcessingFrameStatisticDuration { get; set; }
        }

        /// <summary>
        /// Set once by Dispose. It reads as a bool and is the lock that readers and Dispose share.
        /// </summary>
        protected sealed class DisposeFlag
        {
            private volatile bool value;

            public void Set() { value = true; }

            public static implicit operator bool(DisposeFlag flag) { return flag.value; }
        }

        protected readonly DisposeFlag isDisposed = new DisposeFlag();

        /// <summary>
        /// Test mode of the streams that download their file: the first request starts at
        /// StreamBegin and the file comes in PartNumber requests. Null in normal work.
        /// </summary>
        public class DownloadTestParameters
        {
            public long StreamBegin { get; set; }
            public int PartNumber { get; set; }
        }

        protected DownloadTestParameters testParameters;

        protected FileInfo fileInfo;
        protected FileStream stream;
        protected bool isOpen;
        protected bool isFileComplete;

        protected DateTime firstFrameTime = DateTime.MinValue;
        protected DateTime lastFrameTime = DateTime.MinValue;
        protected DateTime streamTime = DateTime.MinValue;
        protected long firstFramePosition = -1;
        protected long duration;

        protected StreamFormat videoFormat;
        protected StreamFormat audioFormat;
        protected VideoResolution videoResolution;
        protected int videoFramerate;
        protected WaveFormatEx waveFormatEx;
        protected byte[] videoCodecExtraData;
        protected byte[] audioCodecExtraData;

        protected string ip = "";
        protected int channel = -1;
        protected string deviceName = "";

        protected List<FrameStatisticItem> frameStatistic;

        // reading buffer of the containers that parse frame heads themselves
        protected int frame_length;
        protected byte[] frame_content;

        // key frames found so far by time, with the position each can be read from
        protected SortedDictionary<DateTime, long> intraVideoFramesPositions = new SortedDictionary<DateTime, long>();
        protected DateTime lastIntraVideoFrameTime = DateTime.MinValue;
        protected bool isIntraVideoFramesPositionCompleted;

        // copying by SaveFile of the streams on a device: the cancel request (a boxed bool, also
        // its lock), whether the copied files are then deleted, whether a copy runs, the files it
        // wrote, and the handler told the percent copied
        protected object cancelSave = false;
        protected bool eraseCopied;
        protected bool isSavingFileNow;
        protected List<string> backedFileList = new List<string>();
        protected Action<int> savingProgressHandler;

        protected FrameStream()
        {
            OperationStatistic = new FrameStreamOperationStatistic();
        }

        protected FrameStream(string fileName, DateTime fileRegistrationTime)
            : this(new FileInfo(fileName), fileRegistrationTime)
        {
        }

        /// <summary>
        /// Opens the file for reading; others may go on writing it.
        /// </summary>
        protected FrameStream(FileInfo fileInfo, DateTime fileRegistrationTime)
            : this()
        {
            this.fileInfo = fileInfo;
            FileName = fileInfo.Name;
            FileFullName = fileInfo.FullName;
            firstFrameTime = fileRegistrationTime;
            stream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        }

        public FrameStreamOperationStatistic OperationStatistic { get; private set; }

        public virtual string FileName { get; protected set; }

        public virtual string FileFullName { get; protected set; }

        public bool IsOpen { get { return isOpen; } }

        /// <summary>
        /// False while the recorder still writes the file.
        /// </summary>
        public bool IsFileComplete
        {
            get { return isFileComplete; }
            set { isFileComplete = value; }
        }

        public bool WithAudioCompensation { get; private set; }

        /// <summary>
        /// True when every frame of the stream fits the frame class of GetFrameBlank, so one blank
        /// can serve all streams of the same class.
        /// </summary>
        public virtual bool IsFrameTypeStatic { get { return true; } }

        public virtual string IP { get { return ip; } }

        public int Channel { get { return channel; } }

        public string DeviceName { get { return deviceName; } }

        public virtual DateTime FirstFrameTime
        {
            get { return firstFrameTime; }
            set { firstFrameTime = value; }
        }

        public virtual DateTime LastFrameTime { get { return lastFrameTime; } }

        /// <summary>
        /// Time of the last video frame read.
        /// </summary>
        public virtual DateTime StreamTime { get { return streamTime; } }

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public virtual long Duration { get { return duration; } }

        public virtual long TotalBytes
        {
            get
            {
                if (fileInfo == null)
                    return 0;
                fileInfo.Refresh();
                return fileInfo.Exists ? fileInfo.Length : 0;
            }
        }

        /// <summary>
        /// Where the next frame is read from; the byte offset in the file here.
        /// </summary>
        public virtual long StreamPosition
        {
            get
            {
                if (stream == null)
                    return -1;
                lock (stream)
                    return stream.Position;
            }
            set
            {
                if (stream != null)
                    lock (stream)
                        stream.Seek(value, SeekOrigin.Begin);
            }
        }

        public virtual StreamFormat VideoFormat { get { return videoFormat; } }

        public virtual StreamFormat AudioFormat { get { return audioFormat; } }

        public virtual VideoResolution Resolution
        {
            get
            {
                if (videoResolution == null && VideoFrameWidth > 0 && VideoFrameHeight > 0)
                    videoResolution = new VideoResolution(VideoFrameWidth, VideoFrameHeight);
                return videoResolution;
            }
        }

        public virtual int VideoFrameWidth { get { return videoResolution == null ? 0 : videoResolution.Width; } }

        public virtual int VideoFrameHeight { get { return videoResolution == null ? 0 : videoResolution.Height; } }

        public virtual int VideoFrameRate { get { return videoFramerate; } }

        public virtual WaveFormatEx WaveFormat { get { return waveFormatEx; } }

        public virtual int VideoEncodeType { get { return 0; } }

        public virtual int AudioEncodeType { get { return 0; } }

        public byte[] VideoCodecExtraData { get { return videoCodecExtraData; } }

        public byte[] AudioCodecExtraData { get { return audioCodecExtraData; } }

        /// <summary>
        /// The H.264 decoder configuration of the stream, kept from the first sequence header read.
        /// </summary>
        public VideoSampleDescriptionAvcC AVCDecoderConfigurationRecord { get; set; }

        public virtual int VideoFramesTotalCount
        {
            get
            {
                List<FrameStatisticItem> statistic = GetFrameStatistic();
                return statistic == null ? 0 : statistic.Count(item => item.type != FrameType.Audio);
            }
        }

        public virtual int IntraFramesTotalCount
        {
            get
            {
                List<FrameStatisticItem> statistic = GetFrameStatistic();
                return statistic == null ? 0 : statistic.Count(item => item.type == FrameType.Intra);
            }
        }

        /// <summary>
        /// Most video frames from a key frame up to the next one; 0 while no group has closed.
        /// </summary>
        public virtual int GopGroupSize
        {
            get
            {
                List<FrameStatisticItem> statistic = GetFrameStatistic();
                int gopGroupSize = 0, current = 0;
                if (statistic != null)
                    foreach (FrameStatisticItem item in statistic)
                    {
                        if (item.type == FrameType.Audio)
                            continue;
                        if (item.type == FrameType.Intra)
                        {
                            gopGroupSize = Math.Max(gopGroupSize, current);
                            current = 0;
                        }
                        current++;
                    }
                return gopGroupSize;
            }
        }

        public virtual void Open()
        {
            Open(WithAudioCompensation);
        }

        /// <summary>
        /// withAudioCompensation: audio shorter than the video is filled up with silence.
        /// </summary>
        public virtual void Open(bool withAudioCompensation)
        {
            WithAudioCompensation = withAudioCompensation;
        }

        public static RawFrame GetEmptyFrame()
        {
            return new RawFrame();
        }

        public virtual RawFrame GetFrameBlank()
        {
            return GetEmptyFrame();
        }

        public virtual bool GetFirstFrame(RawFrame frame, FrameType type)
        {
            lock (isDisposed)
                if (isDisposed || firstFramePosition < 0)
                    return false;
            StreamPosition = firstFramePosition;
            return GetNextFrame(frame, type);
        }

        public abstract bool GetNextFrame(RawFrame frame, FrameType type);

        public bool GetNextFrame(RawFrame frame)
        {
            return GetNextFrame(frame, FrameType.Any);
        }

        /// <summary>
        /// The first video frame: from the first frame once its position is known, else from the
        /// current position (while the file is being opened).
        /// </summary>
        public virtual bool GetFirstVideoFrame(RawFrame frame)
        {
            if (firstFramePosition >= 0)
                StreamPosition = firstFramePosition;
            return GetNextFrame(frame, FrameType.Video);
        }

        /// <summary>
        /// Reads the frame at a position that GetNearIntraPosition gave.
        /// </summary>
        public virtual bool GetFrame(long position, RawFrame frame)
        {
            lock (isDisposed)
                if (isDisposed)
                    return false;
            StreamPosition = position;
            return GetNextFrame(frame, FrameType.Any);
        }

        /// <summary>
        /// Position of the key frame near wantedTime in the way type says; -1 when there is none.
        /// </summary>
        public abstract long GetNearIntraPosition(DateTime wantedTime, PositionSeekType type);

        public virtual List<FrameStatisticItem> GetFrameStatistic()
        {
            return frameStatistic;
        }

        /// <summary>
        /// Takes the source (ip, channel, device name) from the path the recorder gave the file.
        /// </summary>
        protected virtual void ParseFileName()
        {
            ConString conString = new ConString();
            string description = "";
            DateTime beginTime = DateTime.MinValue;
            if (ParseFileName(FileFullName, ref conString, ref description, ref beginTime))
            {
                ip = conString.ip;
                channel = (int)conString.channel;
                deviceName = description;
            }
        }

        /// <summary>
        /// Parses a record path ...\yyyy-MM-dd\ip(port)[_device]\N[_channel]-CAMN\[prefix_]HH-mm-ss.ext
        /// (the recorder's GetFileName): the source with its zero-based channel, the device name
        /// and the time the file began. False when the path has another form.
        /// </summary>
        public static bool ParseFileName(string fileName, ref ConString conString, ref string description, ref DateTime beginTime)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;
            string[] parts = fileName.Split('\\', '/');
            if (parts.Length < 4)
                return false;
            string dateFolder = parts[parts.Length - 4], deviceFolder = parts[parts.Length - 3],
                channelFolder = parts[parts.Length - 2], name = Path.GetFileNameWithoutExtension(parts[parts.Length - 1]);

            DateTime date, time;
            int bracket = deviceFolder.IndexOf('('), bracketEnd = deviceFolder.IndexOf(')');
            int channelEnd = channelFolder.IndexOfAny(new char[] { '_', '-' });
            ushort port;
            uint channelNumber;
            if (name.Length < 8 || bracket < 1 || bracketEnd < bracket || channelEnd < 1 ||
                !DateTime.TryParseExact(dateFolder, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ||
                !DateTime.TryParseExact(name.Substring(name.Length - 8), "HH-mm-ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time) ||
                !ushort.TryParse(deviceFolder.Substring(bracket + 1, bracketEnd - bracket - 1), out port) ||
                !uint.TryParse(channelFolder.Substring(0, channelEnd), out channelNumber) || channelNumber < 1)
                return false;

            conString.ip = deviceFolder.Substring(0, bracket);
            conString.port = port;
            conString.channel = channelNumber - 1;
            description = deviceFolder.Length > bracketEnd + 2 ? deviceFolder.Substring(bracketEnd + 2) : "";
            beginTime = date.Add(time.TimeOfDay);
            return true;
        }

        /// <summary>
        /// Copies the record file to destPath (a folder path ending in its separator), typeSuffix
        /// put before the file's extension.
        /// </summary>
        public virtual void SaveFile(string destPath, string typeSuffix)
        {
            string destFileName = destPath + Path.GetFileNameWithoutExtension(FileName) + typeSuffix + Path.GetExtension(FileName);
            Directory.CreateDirectory(Path.GetDirectoryName(destFileName));
            File.Copy(FileFullName, destFileName, true);
        }

        /// <summary>
        /// A new stream on the same file, not yet open, with what this one has learnt of it.
        /// </summary>
        public virtual object Clone()
        {
            FrameStream frameStream = SourceStream.CreateFrameStream(fileInfo ?? new FileInfo(FileFullName), firstFrameTime);
            CopyTo(frameStream);
            return frameStream;
        }

        protected virtual void CopyTo(FrameStream frameStream)
        {
            frameStream.isFileComplete = isFileComplete;
            if (frameStatistic != null)
                frameStream.frameStatistic = new List<FrameStatisticItem>(frameStatistic);
        }

        public virtual void Dispose()
        {
            lock (isDisposed)
            {
                if (isDisposed)
                    return;
                isDisposed.Set();
            }
            if (stream != null)
                lock (stream)
                    stream.Dispose();
        }
    }
}
