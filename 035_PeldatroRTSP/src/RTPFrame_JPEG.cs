/*
 * Assembles a complete JPEG file from the RTP packets of one frame through JoinPicture, which
 * Depacketize calls. JoinPicture parses each packet's main header, keeps the restart and
 * quantization table headers, and gathers the scan bytes in a MemoryStream. MakeTables derives the
 * tables from Q when none came in-band. BuildHeaders writes SOI, DQT, SOF0, DHT, an optional DRI
 * and SOS ahead of the scan, and adds EOI when it is missing.
 */
using System;
using System.IO;
using VideoSource;

namespace Peldatro.RTSP
{
    /// <summary>
    /// Rebuilds a JPEG picture from RFC 2435 packets: the headers (quantization tables from Q or
    /// from the packet, the standard Huffman tables, frame and scan headers) come before the scan
    /// data of the packets.
    /// </summary>
    public class RTPFrame_JPEG : RTPFrame
    {
        #region Tables (ITU-T T.81 Annex K, RFC 2435 Appendix A)
        private static readonly byte[] zigzag = { 0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5, 12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28, 35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51, 58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63 };
        private static readonly byte[] lumaQuantizer = { 16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62, 18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92, 49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99 };
        private static readonly byte[] chromaQuantizer = { 17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99, 24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99 };
        private static readonly byte[] lumDcCodelens = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
        private static readonly byte[] lumDcSymbols = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        private static readonly byte[] lumAcCodelens = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
        private static readonly byte[] lumAcSymbols = { 0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07, 0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08, 0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0, 0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28, 0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa };
        private static readonly byte[] chmDcCodelens = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
        private static readonly byte[] chmAcCodelens = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };
        private static readonly byte[] chmAcSymbols = { 0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71, 0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91, 0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0, 0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26, 0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa };
        #endregion

        public RTPFrame_JPEG(ConString connParams)
            : base(connParams)
        {
        }

        public override int GetFrameContent(ref byte[] content)
        {
            return Depacketize(ref content, StreamFormat.MJPEG, JoinPicture);
        }

        private int JoinPicture(ref byte[] content)
        {
            // A single header object is overwritten by every packet, so the last packet's type, Q,
            // width and height are what go into the headers.
            MainHeader header = new MainHeader();
            byte[] tables = null;
            int restartInterval = 0;
            using (MemoryStream scan = new MemoryStream((int)pushedBytes))
            {
                foreach (RTPPacket packet in packetQueue.Values)
                {
                    byte[] data = packet.Data;
                    header.typeSpecific = data[0];
                    header.fragmentOffset = data[1] << 16 | data[2] << 8 | data[3];
                    header.type = data[4];
                    header.q = data[5];
                    // Size is sent in 8-pixel units: 80 gives 640, and the largest possible size
                    // is 255 * 8 = 2040.
                    header.width = data[6] * 8;
                    header.height = data[7] * 8;
                    int d = 8;
                    // Types 64 and above carry a 4-byte restart header. Only its first 16-bit
                    // field is kept, and the other two bytes are skipped.
                    if (header.type >= 64)
                    {
                        restartInterval = data[d] << 8 | data[d + 1];
                        d += 4;
                    }
                    // In-band tables come only with fragment offset 0. Their length sits in the
                    // third and fourth bytes of the table header, after two bytes that the code
                    // skips.
                    if (header.q >= 128 && header.fragmentOffset == 0)
                    {
                        int tablesLength = data[d + 2] << 8 | data[d + 3];
                        tables = new byte[tablesLength];
                        Buffer.BlockCopy(data, d + 4, tables, 0, tablesLength);
                        d += 4 + tablesLength;
                    }
                    // Everything after the headers is appended in packet order. The stream starts
                    // with a capacity of pushedBytes and grows when needed.
                    scan.Write(data, d, data.Length - d);
                }

                // When no in-band tables arrived, tables are derived from Q, which MakeTables
                // clamps to 99. This includes a Q of 128 or more whose first fragment is missing.
                if (tables == null)
                    tables = MakeTables(header.q);
                byte[] picture = BuildHeaders(header, tables, restartInterval, scan);
                if (content == null || content.Length < picture.Length)
                    content = new byte[picture.Length];
                Buffer.BlockCopy(picture, 0, content, 0, picture.Length);
                return picture.Length;
            }
        }

        /// <summary>
        /// Luma and chroma tables (zigzag order) scaled for Q 1..99 as in RFC 2435 Appendix A.
        /// </summary>
        private static byte[] MakeTables(int q)
        {
            // Q 50 gives a scale of 100 and leaves base values as they are. Q 25 gives 5000 / 25 =
            // 200, which doubles them. Q 75 gives 50, so 16 becomes (16 * 50 + 50) / 100 = 8.
            int factor = Math.Min(Math.Max(q, 1), 99);
            int scale = factor < 50 ? 5000 / factor : 200 - factor * 2;
            // The layout is 64 luma bytes followed by 64 chroma bytes, which is the 128-byte shape
            // BuildHeaders treats as two tables.
            byte[] tables = new byte[128];
            for (int i = 0; i < 64; i++)
            {
                // zigzag[i] picks the base entry for output position i. The +50 rounds to nearest,
                // and results are clamped to 1..255 so each fits one byte.
                tables[i] = (byte)Math.Min(Math.Max((lumaQuantizer[zigzag[i]] * scale + 50) / 100, 1), 255);
                tables[64 + i] = (byte)Math.Min(Math.Max((chromaQuantizer[zigzag[i]] * scale + 50) / 100, 1), 255);
            }
            return tables;
        }

        private static byte[] BuildHeaders(MainHeader header, byte[] tables, int restartInterval, MemoryStream scan)
        {
            // The extra 700 bytes are only initial capacity for the headers; the stream grows if
            // they need more.
            MemoryStream jpeg = new MemoryStream((int)scan.Length + 700);
            jpeg.Write(new byte[] { 0xFF, 0xD8 }, 0, 2);

            // A table block shorter than 128 bytes is written as one table, and chromaTable then
            // points the chroma components at table 0 as well.
            int tableCount = tables.Length >= 128 ? 2 : 1;
            for (int t = 0; t < tableCount; t++)
            {
                // The DQT length of 67 counts the two length bytes, the precision/id byte and 64
                // entries. Precision 0 means 8-bit entries, and the low nibble holds table id t.
                jpeg.Write(new byte[] { 0xFF, 0xDB, 0, 67, (byte)t }, 0, 5);
                jpeg.Write(tables, t * 64, 64);
            }

            /// Type 0 (and 64) is 4:2:2, type 1 (and 65) 4:2:0
            byte lumaSampling = (byte)((header.type & 0x3F) == 0 ? 0x21 : 0x22);
            byte chromaTable = (byte)(tableCount - 1);
            // Writes SOF0 with 8-bit precision and three components. Component 1 uses lumaSampling
            // and table 0, while components 2 and 3 sample 1x1 with chromaTable.
            jpeg.Write(new byte[] { 0xFF, 0xC0, 0, 17, 8, (byte)(header.height >> 8), (byte)header.height, (byte)(header.width >> 8), (byte)header.width, 3,
                1, lumaSampling, 0, 2, 0x11, chromaTable, 3, 0x11, chromaTable }, 0, 19);

            WriteHuffman(jpeg, 0x00, lumDcCodelens, lumDcSymbols);
            WriteHuffman(jpeg, 0x10, lumAcCodelens, lumAcSymbols);
            // Chroma DC reuses the luma DC symbol list with its own code lengths. In the class/id
            // byte, the high nibble is the class (0 DC, 1 AC) and the low nibble is the table id.
            WriteHuffman(jpeg, 0x01, chmDcCodelens, lumDcSymbols);
            WriteHuffman(jpeg, 0x11, chmAcCodelens, chmAcSymbols);

            // DRI is written only when some packet of type 64 or above carried a nonzero restart
            // interval.
            if (restartInterval > 0)
                jpeg.Write(new byte[] { 0xFF, 0xDD, 0, 4, (byte)(restartInterval >> 8), (byte)restartInterval }, 0, 6);

            // Writes SOS with component 1 on DC/AC tables 0 and components 2 and 3 on tables 1,
            // over the spectral range 0..63 with no successive approximation.
            jpeg.Write(new byte[] { 0xFF, 0xDA, 0, 12, 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0 }, 0, 14);
            scan.WriteTo(jpeg);

            // GetBuffer can return an array longer than the data, so the test uses scan.Length.
            // EOI is appended only when the scan does not already end with FF D9.
            byte[] data = scan.GetBuffer();
            if (scan.Length < 2 || data[scan.Length - 2] != 0xFF || data[scan.Length - 1] != 0xD9)
                jpeg.Write(new byte[] { 0xFF, 0xD9 }, 0, 2);
            return jpeg.ToArray();
        }

        private static void WriteHuffman(MemoryStream jpeg, byte tableClassAndId, byte[] codelens, byte[] symbols)
        {
            // The length counts its own two bytes, the class/id byte, the 16 code counts and the
            // symbols. For luma DC this gives 3 + 16 + 12 = 31.
            int segmentLength = 3 + codelens.Length + symbols.Length;
            jpeg.Write(new byte[] { 0xFF, 0xC4, (byte)(segmentLength >> 8), (byte)segmentLength, tableClassAndId }, 0, 5);
            jpeg.Write(codelens, 0, codelens.Length);
            jpeg.Write(symbols, 0, symbols.Length);
        }
    }
}
