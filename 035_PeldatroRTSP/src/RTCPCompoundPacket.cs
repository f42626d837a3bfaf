using System;
using System.Text;

namespace Peldatro.RTSP
{
    /// <summary>
    /// An RTCP compound packet (RFC 3550 6.1): a received one is read for its sender report; the
    /// one sent is a receiver report with an SDES CNAME.
    /// </summary>
    public class RTCPCompoundPacket
    {
        private byte[] data;

        /// <summary>
        /// SSRC of the sender of the first packet.
        /// </summary>
        public uint SenderSSRC { get; private set; }

        /// <summary>
        /// SSRC of the source the report is about.
        /// </summary>
        public uint SourceSSRC { get; private set; }

        public bool HasSenderReport { get; private set; }

        /// <summary>
        /// NTP time of the sender report, seconds from 1900.
        /// </summary>
        public double NtpSecond { get; private set; }

        public uint RtpTimestamp { get; private set; }

        /// <exception cref="CompoundRTCPPacketParseException" />
        public static RTCPCompoundPacket Parse(byte[] buffer, int start, int length)
        {
            RTCPCompoundPacket packet = new RTCPCompoundPacket();
            int offset = start;
            try
            {
                while (offset + 8 <= start + length)
                {
                    if ((buffer[offset] >> 6) != 2)
                        throw new UnrecognizedPacketException();
                    int packetLength = ((buffer[offset + 2] << 8 | buffer[offset + 3]) + 1) * 4;
                    uint ssrc = RTPPacket.ReadUInt32(buffer, offset + 4);
                    if (offset == start)
                        packet.SenderSSRC = ssrc;
                    if (buffer[offset + 1] == (byte)RTCPType.SR && offset + 20 <= start + length)
                    {
                        packet.HasSenderReport = true;
                        packet.SenderSSRC = ssrc;
                        packet.NtpSecond = RTPPacket.ReadUInt32(buffer, offset + 8) + RTPPacket.ReadUInt32(buffer, offset + 12) / 4294967296d;
                        packet.RtpTimestamp = RTPPacket.ReadUInt32(buffer, offset + 16);
                    }
                    offset += packetLength;
                }
            }
            catch (Exception ex)
            {
                throw new CompoundRTCPPacketParseException(offset - start, ex);
            }
            return packet;
        }

        /// <summary>
        /// RR with one report block about the receiver's source, then SDES with the CNAME.
        /// </summary>
        public static RTCPCompoundPacket CreateReceiverReport(uint ownSSRC, RtpReceiver receiver, string cname)
        {
            byte[] name = Encoding.ASCII.GetBytes(cname);
            int sdesLength = (8 + 2 + name.Length + 1 + 3) / 4 * 4;
            byte[] data = new byte[32 + sdesLength];

            data[0] = 0x81;
            data[1] = (byte)RTCPType.RR;
            data[3] = 7;
            RTPPacket.WriteUInt32(data, 4, ownSSRC);
            receiver.WriteReportBlock(data, 8);

            data[32] = 0x81;
            data[33] = (byte)RTCPType.SDES;
            data[35] = (byte)(sdesLength / 4 - 1);
            RTPPacket.WriteUInt32(data, 36, ownSSRC);
            data[40] = (byte)ChunkType.SDES_CNAME;
            data[41] = (byte)name.Length;
            Buffer.BlockCopy(name, 0, data, 42, name.Length);

            return new RTCPCompoundPacket { data = data, SenderSSRC = ownSSRC, SourceSSRC = receiver.SSRC };
        }

        /// <exception cref="CompoundRTCPPacketToByteArrayCastException" />
        public byte[] ToByteArray()
        {
            if (data == null)
                throw new CompoundRTCPPacketToByteArrayCastException();
            return data;
        }
    }
}
