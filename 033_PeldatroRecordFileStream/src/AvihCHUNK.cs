/*
 * Holds the main AVI header, the "avih" chunk, whose fixed 56-byte body is fourteen 32-bit values:
 * eight header fields, the width and height, and four reserved slots. Parse reads those values
 * from a stream in that order. ToByteArray writes them back after the 8-byte chunk header produced
 * by CHUNK.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using VideoSource;

namespace Peldatro.RecordFileStream
{
    public class AvihCHUNK : CHUNK
    {
        public int MicroSecPerSecFrame { get; set; }

        public int MaxBytesPerSec { get; set; }
        
        public int PaddingGranularity { get; set; }
        
        public int Flags { get; set; }
        
        public int TotalFrames { get; set; }

        public int InitialFrames { get; set; }
        
        public int Streams { get; set; }
        
        public int SuggestedBufferSize { get; set; }
        
        public VideoResolution Resolution { get; set; }
       
        public int[] Reserver = new int[4];

        public AvihCHUNK()
            : base("avih", "")
        {
            // A new chunk has the full 56-byte body, so Size becomes 8 + 56 = 64.
            contentSize = 56;
            Size += contentSize;
        }

        public override void Parse(Stream stream, int size)
        {
            long remaining = Math.Max(0, stream.Length - stream.Position);
            // The buffer holds at least 56 bytes, so short chunks do not make the field reads below
            // run out of buffer.
            int count = (int)Math.Min(size, Math.Max(remaining, 56));
            byte[] buffer = new byte[Math.Max(count, 56)];
            // The read consumes count bytes. With a declared size of 100 and enough data, the
            // first 56 are interpreted and the other 44 are passed over. With a size of 40, only
            // 40 bytes are read and later fields come from zeroed buffer bytes.
            stream.Read(buffer, 0, count);

            int pos = 0;

            MicroSecPerSecFrame = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            MaxBytesPerSec = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            PaddingGranularity = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            Flags = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            TotalFrames = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            InitialFrames = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            Streams = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            SuggestedBufferSize = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            //Resolution
            Resolution = new VideoResolution(BitConverter.ToInt32(buffer, pos), BitConverter.ToInt32(buffer, pos + 4));
            pos += 8;

            // The eight fields and the resolution fill bytes 0 to 39, so the four reserved values
            // come from bytes 40 to 55.
            for (int i = 0; i < Reserver.Length; i++)
            {
                Reserver[i] = BitConverter.ToInt32(buffer, pos);
                pos += 4;       
            }

            // Size is adjusted here from the fixed content size set by the constructor to the
            // declared size.
            Size += size - contentSize;
            // Example: a declared size of 56 leaves Size at 64, while a declared size of 60 makes
            // Size 68 and contentSize 60.
            contentSize = size;
        }

        public override byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                //chunk header
                byte[] buffer = base.ToByteArray();
                ms.Write(buffer, 0, buffer.Length);

                ms.Write(BitConverter.GetBytes(MicroSecPerSecFrame), 0, 4);
                ms.Write(BitConverter.GetBytes(MaxBytesPerSec), 0, 4);
                ms.Write(BitConverter.GetBytes(PaddingGranularity), 0, 4);
                ms.Write(BitConverter.GetBytes(Flags), 0, 4);
                ms.Write(BitConverter.GetBytes(TotalFrames), 0, 4);
                ms.Write(BitConverter.GetBytes(InitialFrames), 0, 4);
                ms.Write(BitConverter.GetBytes(Streams), 0, 4);
                ms.Write(BitConverter.GetBytes(SuggestedBufferSize), 0, 4);

                ms.Write(BitConverter.GetBytes(Resolution.Width), 0, 4);
                ms.Write(BitConverter.GetBytes(Resolution.Height), 0, 4);

                // The reserved slots are written as zeros rather than from the Reserver array.
                for (int i = 0; i < Reserver.Length; i++)
                    ms.Write(BitConverter.GetBytes(0), 0, 4);

                return ms.ToArray();
            }
        }
    }
}
