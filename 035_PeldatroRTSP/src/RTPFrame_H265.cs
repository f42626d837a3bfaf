/*
 * Turns the RTP packets of one H.265 frame into an Annex B byte stream, with JoinNals passed to
 * the base Depacketize as the joining step. Each packet is classified by its NAL type and unpacked
 * into whole or partial NAL units, and PutNal prefixes each unit with a start code. A mismatch
 * between fragment start and end bits is recorded in frameError, but the frame is still returned.
 */
using System;
using VideoSource;

namespace Peldatro.RTSP
{
    /// <summary>
    /// Rebuilds one H.265 Annex B frame (RFC 7798): single NAL unit packets, aggregation packets
    /// (48) and fragmentation units (49). Each NAL unit gets the start code 00 00 00 01.
    /// </summary>
    public class RTPFrame_H265 : RTPFrame
    {
        /// <summary>
        /// With sprop-max-don-diff above 0 the packets carry DONL/DOND fields.
        /// </summary>
        private bool isDonPresent;

        public RTPFrame_H265(ConString connParams, int sprop_max_don_diff)
            : base(connParams)
        {
            isDonPresent = sprop_max_don_diff > 0;
        }

        public override int GetFrameContent(ref byte[] content)
        {
            return Depacketize(ref content, StreamFormat.H265, JoinNals);
        }

        private int JoinNals(ref byte[] content)
        {
            int index = 0;
            int startBitsCount = 0, stopBitsCount = 0;
            // An aggregation packet of small units grows most: 3 bytes give 5.
            if (content == null || content.Length < pushedBytes * 2 + packetQueue.Count * 4)
                content = new byte[pushedBytes * 2 + packetQueue.Count * 4];

            foreach (RTPPacket packet in packetQueue.Values)
            {
                byte[] data = packet.Data;
                // The type sits in bits 1 to 6 of the first header byte: 0x60 >> 1 is 0x30, which
                // is 48, an aggregation packet.
                int type = (data[0] >> 1) & 0x3F;
                int don = isDonPresent ? 2 : 0;
                if (type == 48)
                {
                    int d = 2 + don;
                    // At least three bytes must remain, the size field plus one byte. A size that
                    // runs past the packet ends this packet's units without an error.
                    while (d + 2 < data.Length)
                    {
                        int nalSize = data[d] << 8 | data[d + 1];
                        d += 2;
                        if (d + nalSize > data.Length)
                            break;
                        index = PutNal(data, d, nalSize, content, index);
                        // After the first unit, each unit is preceded by a one-byte DOND when DON
                        // fields are present.
                        d += nalSize + (isDonPresent ? 1 : 0);
                    }
                }
                else if (type == 49)
                {
                    byte fuHeader = data[2];
                    bool s = (fuHeader & 0x80) != 0;
                    if (s) startBitsCount++;
                    if ((fuHeader & 0x40) != 0) stopBitsCount++;
                    int d = 3 + (s ? don : 0);
                    if (s)
                    {
                        index = PutNal(data, 0, 0, content, index);
                        // Rebuilds the original NAL header from the F bit and layer-id bit of the
                        // payload header plus the FU type. For example, 0x62 with FU header 0x93
                        // gives 0x26, which is type 19.
                        content[index++] = (byte)((data[0] & 0x81) | ((fuHeader & 0x3F) << 1));
                        content[index++] = data[1];
                    }
                    // Every fragment appends its payload without a start code, so later fragments
                    // continue the NAL that the start fragment opened, in the order
                    // packetQueue.Values yields them.
                    Buffer.BlockCopy(data, d, content, index, data.Length - d);
                    index += data.Length - d;
                }
                else
                {
                    // For a single NAL unit packet, PutNal copies the 2-byte header, then the
                    // payload after any DONL is copied.
                    index = PutNal(data, 0, 2, content, index);
                    Buffer.BlockCopy(data, 2 + don, content, index, data.Length - 2 - don);
                    index += data.Length - 2 - don;
                }
            }
            if (startBitsCount != stopBitsCount)
                frameError.Add(new StartStopBitsNotCorrespondingException(connParams, startBitsCount, stopBitsCount, timestamp));
            return index;
        }

        /// <summary>
        /// Writes the start code and then count bytes of data from offset.
        /// </summary>
        private static int PutNal(byte[] data, int offset, int count, byte[] content, int index)
        {
            content[index++] = 0;
            content[index++] = 0;
            content[index++] = 0;
            content[index++] = 1;
            Buffer.BlockCopy(data, offset, content, index, count);
            // Returns the next free index; the caller must have sized content for the start code
            // plus count bytes.
            return index + count;
        }
    }
}
