using System;
using System.Runtime.InteropServices;
using System.Text;
using VideoSource;

namespace Peldatro.CameraStream
{
    /// <summary>
    /// A frame received from a camera stream. A "video" frame whose type is not given takes it
    /// from its data on first read, by the video format of the frame or of its StreamInfo.
    /// </summary>
    public class StreamFrame : BaseFrame
    {
        private static readonly byte[] headerEnd = { 0x0D, 0x0A, 0x0D, 0x0A };

        protected int frameLength;
        protected int maxLenght;
        private string mediaType = "";
        /// <summary>
        /// Content-Length of the last parsed part; -1 when it had none.
        /// </summary>
        private int expectedLength = -1;

        public StreamInfo StreamInfo { get; set; }

        public string MediaType
        {
            get { return mediaType; }
        }

        public bool IsCompleted
        {
            get { return length > 0 && (expectedLength < 0 || length >= expectedLength); }
        }

        public override FrameType Type
        {
            get
            {
                if (type == FrameType.Unknown && mediaType == "video" && length > 0)
                    type = GetVideoFrameType();
                return type;
            }
            set { type = value; }
        }

        public override bool IsVideo
        {
            get { return mediaType == "video" || base.IsVideo; }
        }

        public override bool IsAudio
        {
            get { return mediaType == "audio" || base.IsAudio; }
        }

        public StreamFrame(StreamFrame streamFrame)
        {
            streamFrame.CopyTo(this);
            frameLength = length;
            mediaType = streamFrame.mediaType;
            StreamInfo = streamFrame.StreamInfo;
        }

        public StreamFrame(byte[] content, int length, FrameType type, DateTime frameTime)
        {
            Content = content;
            this.length = frameLength = length;
            this.type = type;
            this.frameTime = frameTime;
        }

        public StreamFrame(byte[] content, int length, FrameType type, uint timeStamp)
        {
            Content = content;
            this.length = frameLength = length;
            this.type = type;
            this.timeStamp = timeStamp;
        }

        public StreamFrame(byte[] content, string mediaType, int length, uint timeStamp, DateTime frameTime)
        {
            Content = content;
            SetDescriptor(mediaType, length, timeStamp, null, frameTime);
        }

        /// <summary>
        /// An empty frame with room for totalLength bytes, filled later by ParsingBuffer.
        /// </summary>
        public StreamFrame(int totalLength, StreamInfo streamInfo)
        {
            content = new byte[totalLength];
            StreamInfo = streamInfo;
        }

        /// <summary>
        /// Copies the data into unmanaged memory the frame owns.
        /// </summary>
        public StreamFrame(IntPtr contentPtr, int length, FrameType type, DateTime frameTime, uint timeStamp)
        {
            this.length = frameLength = maxLenght = length;
            this.contentPtr = Marshal.AllocHGlobal(Math.Max(length, 1));
            if (length > 0)
                unsafe { Buffer.MemoryCopy(contentPtr.ToPointer(), this.contentPtr.ToPointer(), length, length); }
            isByteArrValid = false;
            this.type = type;
            this.frameTime = frameTime;
            this.timeStamp = timeStamp;
        }

        /// <summary>
        /// Starts a new frame over the same object: an "audio" frame is Audio, a "video" frame is
        /// typed again from its data.
        /// </summary>
        public void SetDescriptor(string mediaType, int length, uint timeStamp, float? ratioTimestamp, DateTime frameTime)
        {
            this.mediaType = mediaType;
            this.length = frameLength = length;
            this.timeStamp = timeStamp;
            RatioTimestamp = ratioTimestamp;
            this.frameTime = frameTime;
            type = mediaType == "audio" ? FrameType.Audio : FrameType.Unknown;
        }

        /// <summary>
        /// Empties the frame; its buffers are kept for the next one.
        /// </summary>
        public void Clear()
        {
            length = frameLength = 0;
            type = FrameType.Unknown;
            expectedLength = -1;
        }

        /// <summary>
        /// Takes a frame from buffer. Unless withoutLineParsing, a leading header block ending in
        /// an empty line (Content-Type, Content-Length, as in a multipart HTTP part) is read and
        /// skipped; the rest is the frame data.
        /// </summary>
        public virtual void ParsingBuffer(byte[] buffer, int offset, int length, bool withoutLineParsing = true)
        {
            int start = offset;
            expectedLength = -1;
            if (!withoutLineParsing)
            {
                int end = ToolsClass.Find(buffer, headerEnd, offset, length);
                if (end > -1)
                {
                    mediaType = "video";
                    foreach (string line in Encoding.ASCII.GetString(buffer, offset, end - offset).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        int colon = line.IndexOf(':');
                        if (colon < 0)
                            continue;
                        string name = line.Substring(0, colon).Trim().ToLower();
                        string value = line.Substring(colon + 1).Trim().ToLower();
                        if (name == "content-type")
                        {
                            mediaType = value.StartsWith("audio") ? "audio" : "video";
                            if (value == "image/jpeg")
                                videoFormat = StreamFormat.MJPEG;
                        }
                        else if (name == "content-length")
                            int.TryParse(value, out expectedLength);
                    }
                    start = end + headerEnd.Length;
                }
                type = mediaType == "audio" ? FrameType.Audio : FrameType.Unknown;
            }

            this.length = frameLength = offset + length - start;
            if (content == null || content.Length < this.length)
                content = new byte[this.length];
            Buffer.BlockCopy(buffer, start, content, 0, this.length);
            isByteArrValid = true;
        }

        public override object Clone()
        {
            return new StreamFrame(this);
        }

        private FrameType GetVideoFrameType()
        {
            StreamFormat format = videoFormat;
            if (format != StreamFormat.H264 && format != StreamFormat.MPEG4 && format != StreamFormat.MJPEG && StreamInfo != null)
                format = StreamInfo.VideoFormat;
            switch (format)
            {
                case StreamFormat.H264:
                    return GetH264FrameType(Content, length);
                case StreamFormat.MPEG4:
                    return GetMpeg4FrameType(Content, length);
                case StreamFormat.MJPEG:
                    return FrameType.Video_I;
                default:
                    return FrameType.Unknown;
            }
        }
    }
}
