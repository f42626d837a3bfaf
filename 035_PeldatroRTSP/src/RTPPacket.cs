/*
 * Parses one RTP packet out of a receive buffer into header fields and a payload copy, and
 * serializes a packet back with a fixed 12-byte header. ReadUInt32 and WriteUInt32 handle the
 * big-endian 32-bit fields in both directions.
 */
using System;

namespace Peldatro.RTSP
{
    /// <summary>
    /// One RTP packet (RFC 3550 5.1); Data holds the payload only.
    /// </summary>
    public class RTPPacket
    {
        private const int headerLength = 12;

        public bool Marker { get; set; }
        public int PayloadType { get; set; }
        public uint SequenceNumber { get; set; }
        public uint Timestamp { get; set; }
        public uint SSRC { get; set; }
        /// <summary>
        /// Header extension data after its 4-byte header; null when the packet has none.
        /// </summary>
        public byte[] HeaderExtension { get; private set; }
        public byte[] Data { get; set; }

        public uint DataSize
        {
            get { return Data == null ? 0 : (uint)Data.Length; }
        }

        public RTPPacket() { }

        /// <exception cref="UnrecognizedPacketException">Not RTP version 2</exception>
        /// <exception cref="RTPPacketParseException">Header or payload runs past the data</exception>
        public RTPPacket(byte[] buffer, int start, int length)
        {
            // The version is held in the top two bits of the first byte. This check runs before
            // the try, so these failures reach the caller unwrapped.
            if (length < headerLength || (buffer[start] >> 6) != 2)
                throw new UnrecognizedPacketException();

            // Every later failure is rethrown as RTPPacketParseException with the packet's start
            // offset. This includes index errors from a truncated buffer and the extension-length
            // exception.
            try
            {
                bool padding = (buffer[start] & 0x20) != 0;
                bool extension = (buffer[start] & 0x10) != 0;
                int csrcCount = buffer[start] & 0x0F;
                Marker = (buffer[start + 1] & 0x80) != 0;
                PayloadType = buffer[start + 1] & 0x7F;
                SequenceNumber = (uint)(buffer[start + 2] << 8 | buffer[start + 3]);
                Timestamp = ReadUInt32(buffer, start + 4);
                SSRC = ReadUInt32(buffer, start + 8);

                // Each CSRC takes 4 bytes and is skipped, so with a count of 2 the extension or
                // payload starts 20 bytes after start.
                int offset = start + headerLength + csrcCount * 4;
                int end = start + length;
                if (extension)
                {
                    // The extension length counts 32-bit words and excludes its own 4-byte header,
                    // so a length of 1 keeps 4 bytes and moves offset by 8.
                    int extensionLength = (buffer[offset + 2] << 8 | buffer[offset + 3]) * 4;
                    if (offset + 4 + extensionLength > end)
                        throw new RTPPacketHeaderExtensionIncorrectLengthException();
                    HeaderExtension = new byte[extensionLength];
                    Buffer.BlockCopy(buffer, offset + 4, HeaderExtension, 0, extensionLength);
                    offset += 4 + extensionLength;
                }
                if (padding)
                    end -= buffer[end - 1];
                // A padding count larger than the remaining payload leaves end before offset. The
                // catch then turns the exception into RTPPacketParseException.
                if (end < offset)
                    throw new IndexOutOfRangeException();

                Data = new byte[end - offset];
                Buffer.BlockCopy(buffer, offset, Data, 0, Data.Length);
            }
            catch (Exception ex)
            {
                throw new RTPPacketParseException(start, ex);
            }
        }

        /// <summary>
        /// Writes the packet (no CSRC, no extension) into buffer, growing it when needed.
        /// </summary>
        public void ToByteArray(ref byte[] buffer, ref uint length)
        {
            // length reports the bytes written. A reused, larger buffer keeps its old bytes past
            // that point.
            length = (uint)(headerLength + DataSize);
            if (buffer == null || buffer.Length < length)
                buffer = new byte[length];

            // Because the first byte is fixed, a parsed HeaderExtension is never written back.
            buffer[0] = 0x80;
            buffer[1] = (byte)((Marker ? 0x80 : 0) | (PayloadType & 0x7F));
            // Only the low 16 bits of SequenceNumber are written out.
            buffer[2] = (byte)(SequenceNumber >> 8);
            buffer[3] = (byte)SequenceNumber;
            WriteUInt32(buffer, 4, Timestamp);
            WriteUInt32(buffer, 8, SSRC);
            if (DataSize > 0)
                Buffer.BlockCopy(Data, 0, buffer, headerLength, Data.Length);
        }

        internal static uint ReadUInt32(byte[] buffer, int offset)
        {
            // Reads big-endian, so bytes 80 00 00 01 give 0x80000001. The int shift of the top
            // byte can go negative, and the uint cast restores the bit pattern.
            return (uint)(buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);
        }

        internal static void WriteUInt32(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
