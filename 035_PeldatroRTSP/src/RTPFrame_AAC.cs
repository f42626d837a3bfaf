/*
 * Extracts the AAC access units from every packet queued for one frame and concatenates them. The
 * base Depacketize method receives JoinUnits as its joining step.
 */
using System;
using VideoSource;

namespace Peldatro.RTSP
{
    /// <summary>
    /// AAC access units from MPEG4-GENERIC packets in AAC-hbr mode (RFC 3640): a 16-bit
    /// AU-headers-length, 16-bit AU headers (13-bit size, 3-bit index), then the units.
    /// </summary>
    public class RTPFrame_AAC : RTPFrame
    {
        public RTPFrame_AAC(ConString connParams)
            : base(connParams)
        {
        }

        public override int GetFrameContent(ref byte[] content)
        {
            return Depacketize(ref content, StreamFormat.AAC, JoinUnits);
        }

        private int JoinUnits(ref byte[] content)
        {
            int index = 0;
            if (content == null || content.Length < pushedBytes)
                content = new byte[pushedBytes];

            foreach (RTPPacket packet in packetQueue.Values)
            {
                try
                {
                    byte[] data = packet.Data;
                    // The header length field counts bits, so a value of 16 becomes 2 bytes, which
                    // is one AU header, and the units start right after the headers.
                    int headersLength = (data[0] << 8 | data[1]) / 8;
                    int d = 2 + headersLength;
                    for (int h = 2; h + 1 < 2 + headersLength; h += 2)
                    {
                        // Header bytes 0x01 0x08 give 0x0108 >> 3 = 33 bytes. The low 3 index bits
                        // are dropped, so units are copied in header order.
                        int size = (data[h] << 8 | data[h + 1]) >> 3;
                        Buffer.BlockCopy(data, d, content, index, size);
                        index += size;
                        d += size;
                    }
                }
                catch (Exception ex) { frameError.Add(new AACRTPPacketParsingException(connParams, packet.SequenceNumber, packet.Timestamp, ex)); }
            }
            return index;
        }
    }
}
