using System;
using System.Collections.Generic;
using System.Threading;
using VideoSource;

namespace Peldatro.RTSP
{
    /// <summary>
    /// The RTP packets of one frame (one RTP timestamp), ordered by sequence number. This base
    /// kind gives the payloads joined together (G.711, L16, MPEG-4 video).
    /// </summary>
    public class RTPFrame
    {
        protected ConString connParams;
        protected SortedList<uint, RTPPacket> packetQueue = new SortedList<uint, RTPPacket>();
        protected uint pushedBytes;
        protected List<Exception> frameError = new List<Exception>();
        protected uint timestamp;
        protected bool isLost;
        private bool isComplete;
        private uint totalPayloadSize;
        private int headerExtensionLength = -1;

        /// <summary>
        /// Codec bitrate in bits per second, where the kind needs it.
        /// </summary>
        public int Bitrate { get; set; }

        public uint Timestamp
        {
            get { return timestamp; }
        }

        /// <summary>
        /// The frame is closed: its last packet came, or a packet of a later frame did.
        /// </summary>
        public bool IsComplete
        {
            get { return isComplete; }
        }

        /// <summary>
        /// Packets of the frame are missing.
        /// </summary>
        public bool IsLost
        {
            get { return isLost; }
        }

        /// <summary>
        /// Length of the header extension of the first packet; -1 when it has none.
        /// </summary>
        public int HeaderExtensionLength
        {
            get { return headerExtensionLength; }
        }

        public byte[] HeaderExtension { get; private set; }

        /// <summary>
        /// Arrival time of the last packet.
        /// </summary>
        public DateTime LastPacketTime { get; private set; }

        /// <summary>
        /// Wall time of the frame by the sender reports; MinValue without them.
        /// </summary>
        public DateTime FrameTime { get; set; }

        /// <summary>
        /// Milliseconds per timestamp tick, when the sender reports give it.
        /// </summary>
        public float? RatioTimestamp { get; set; }

        public uint LowestSequenceNumber { get; private set; }

        public uint TotalPayloadSize
        {
            get { return totalPayloadSize; }
        }

        public int PacketCount
        {
            get { return packetQueue.Count; }
        }

        /// <exception cref="ArgumentException">No connection parameters</exception>
        public RTPFrame(ConString connParams)
        {
            if (connParams == null)
                throw new ArgumentException("connParams");
            this.connParams = connParams;
        }

        /// <summary>
        /// Empties the frame for reuse as the frame of timestamp.
        /// </summary>
        internal void Reset(uint timestamp)
        {
            lock (packetQueue)
            {
                packetQueue.Clear();
                pushedBytes = totalPayloadSize = 0;
                frameError.Clear();
                this.timestamp = timestamp;
                isLost = isComplete = false;
                headerExtensionLength = -1;
                HeaderExtension = null;
                FrameTime = DateTime.MinValue;
                RatioTimestamp = null;
            }
        }

        internal void AddPacket(RTPPacket packet)
        {
            lock (packetQueue)
            {
                uint key = packet.SequenceNumber & 0xFFFF;
                if (packetQueue.Count == 0)
                {
                    LowestSequenceNumber = key;
                    HeaderExtension = packet.HeaderExtension;
                    headerExtensionLength = packet.HeaderExtension == null ? -1 : packet.HeaderExtension.Length;
                }
                else if (key + 0x8000 < packetQueue.Keys[0])
                    key += 0x10000;
                if (packetQueue.ContainsKey(key))
                    return;
                packetQueue.Add(key, packet);
                pushedBytes += packet.DataSize;
                totalPayloadSize += packet.DataSize;
                LastPacketTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Closes the frame; a gap in its sequence numbers or a missing marker packet marks it
        /// lost.
        /// </summary>
        internal void Close(bool isMarkerFound)
        {
            lock (packetQueue)
            {
                IList<uint> keys = packetQueue.Keys;
                for (int i = 1; i < keys.Count; i++)
                    if (keys[i] != keys[i - 1] + 1)
                        isLost = true;
                if (!isMarkerFound)
                {
                    isLost = true;
                    frameError.Add(new MarkerMissingException(keys.Count > 0 ? keys[keys.Count - 1] : 0, timestamp));
                }
                isComplete = true;
            }
        }

        internal void SetLost()
        {
            isLost = true;
        }

        internal IList<Exception> Errors
        {
            get { return frameError; }
        }

        protected virtual bool Check()
        {
            if (packetQueue.Count == 0)
            {
                frameError.Add(new RTPFrameContentMissingException(connParams, timestamp, GetType().Name));
                return false;
            }
            return true;
        }

        protected delegate int Joiner(ref byte[] content);

        /// <summary>
        /// Joins the packets of a checked frame into content with join and empties the frame; a
        /// failure or an error of the frame marks it lost and gives length 0.
        /// </summary>
        protected int Depacketize(ref byte[] content, StreamFormat format, Joiner join)
        {
            int length = 0;
            try
            {
                lock (packetQueue)
                {
                    if (Check())
                        length = join(ref content);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex) { frameError.Add(new FrameDepacketizationException(connParams, format, timestamp, ex)); }
            finally
            {
                lock (packetQueue)
                {
                    pushedBytes = 0;
                    packetQueue.Clear();
                }
            }

            if (frameError.Count > 0)
            {
                isLost = true;
                length = 0;
            }
            return length;
        }

        /// <summary>
        /// Puts the frame data into content (grown when too small); returns its length.
        /// </summary>
        public virtual int GetFrameContent(ref byte[] content)
        {
            int index = 0;
            lock (packetQueue)
            {
                if (Check())
                {
                    if (content == null || content.Length < pushedBytes)
                        content = new byte[pushedBytes];
                    foreach (RTPPacket packet in packetQueue.Values)
                    {
                        Buffer.BlockCopy(packet.Data, 0, content, index, (int)packet.DataSize);
                        index += (int)packet.DataSize;
                    }
                }
                pushedBytes = 0;
                packetQueue.Clear();
            }
            return index;
        }
    }
}
