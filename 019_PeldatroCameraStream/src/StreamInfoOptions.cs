/*
 * Acts as an abstract, serializable base that presents one StreamInfo as separate flat properties:
 * the connection string, video and audio formats, transport protocol, ports, resolution and frame
 * rate each forward to the object held in streamInfo. The remaining options are plain
 * auto-properties of this object, so replacing StreamInfo leaves them unchanged.
 * ResolutionRotation is fixed at false.
 */
using System;
using VideoSource;

namespace Peldatro.CameraStream
{
    /// <summary>
    /// Camera video options whose stream values live in a StreamInfo: these properties read and
    /// write the current StreamInfo object, so setting StreamInfo changes them all. The other
    /// values of IAMVideoOptions here are only kept as they are set.
    /// </summary>
    [Serializable]
    public abstract class StreamInfoOptions
    {
        /// <summary>
        /// Starts with its own StreamInfo built around a new VideoResolution, so the forwarded
        /// properties, Resolution included, work before StreamInfo is ever assigned.
        /// </summary>
        protected StreamInfo streamInfo = new StreamInfo(new VideoResolution());

        public StreamInfo StreamInfo
        {
            get { return streamInfo; }
            // Stores the given object itself and does not copy it, so later writes through the
            // properties below change that same object for every holder of it.
            set { streamInfo = value; }
        }

        public ConString ConString
        {
            get { return streamInfo.ConString; }
            set { streamInfo.ConString = value; }
        }

        public StreamFormat VideoFormat
        {
            get { return streamInfo.VideoFormat; }
            set { streamInfo.VideoFormat = value; }
        }

        public StreamFormat AudioFormat
        {
            get { return streamInfo.AudioFormat; }
            set { streamInfo.AudioFormat = value; }
        }

        public NET_PROTOCOL_TYPE TransportProtocolType
        {
            get { return streamInfo.TransportProtocolType; }
            set { streamInfo.TransportProtocolType = value; }
        }

        public int Port
        {
            get { return streamInfo.Port; }
            set { streamInfo.Port = value; }
        }

        public int RtspPort
        {
            get { return streamInfo.RtspPort; }
            set { streamInfo.RtspPort = value; }
        }

        public int ResolutionWidth
        {
            get { return streamInfo.Resolution.Width; }
            // Writes into the Resolution object inside the current StreamInfo instead of replacing
            // it, so anything else sharing that StreamInfo sees the new width.
            set { streamInfo.Resolution.Width = value; }
        }

        public int ResolutionHeight
        {
            get { return streamInfo.Resolution.Height; }
            set { streamInfo.Resolution.Height = value; }
        }

        public float FrameRate
        {
            get { return streamInfo.Fps; }
            set { streamInfo.Fps = value; }
        }

        /// <summary>
        /// Always false and read-only, unlike every other option here.
        /// </summary>
        public bool ResolutionRotation { get { return false; } }
        public uint KeyInterval { get; set; }
        public uint Bitrate { get; set; }
        public byte Quality { get; set; }

        public byte BitflowType { get; set; }
        public byte DateOSD { get; set; }
        public byte TimeOSD { get; set; }
        public byte WeekOSD { get; set; }
        public byte TitleOSD { get; set; }
        public byte BitrateOSD { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string Title { get; set; } = "";
        public byte Protocol { get; set; }
        public byte YTAddr { get; set; }
    }
}
