/*
 * Reads and writes an AVI stream header, the "strh" chunk, whose 56-byte body is a 4-character
 * stream type, twelve integer fields of 4 or 2 bytes, and a frame rectangle of four shorts. Parse
 * fills the properties from a stream, and ToByteArray writes them back in the same order. IsVideo
 * and IsAudio classify the stream by its type.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Peldatro.AudioVideoFormats;
using Peldatro.CameraStream;
using System.Drawing;

namespace Peldatro.RecordFileStream
{
    public class StrhCHUNK : CHUNK
    {
        public StreamType Type { get; set; }
        
        public int Handler { get; set; }
        
        public int Flags { get; set; }
        
        public short Priority { get; set; }
        
        public short Language { get; set; }
        
        public int InitialFrames { get; set; }
        
        public int Scale { get; set; }
        
        public int Rate { get; set; }

        public int Start { get; set; }

        public int Length { get; set; }
        
        public int SuggestedBufferSize { get; set; }

        public int Quality { get; set; }
        
        public int SampleSize { get; set; }
        
        public Rectangle Frame { get; set; }

        public bool IsVideo
        {
            get
            {
                return Type == StreamType.vids;
            }
        }

        public bool IsAudio
        {
            get
            {
                return Type == StreamType.auds;
            }
        }

        /// <summary>
        /// Used for parsing: Size stays at the 8-byte header until Parse adds the declared body
        /// size.
        /// </summary>
        public StrhCHUNK()
            : base("strh", "")
        { }

        public StrhCHUNK(StreamType type)
            : this()
        {
            Type = type;
            // A new stream header starts with Quality -1 and the full 56-byte body, so Size is 64.
            Quality = -1;
            contentSize = 56;
            Size += contentSize;
        }

        public override void Parse(Stream stream, int size)
        {
            long remaining = Math.Max(0, stream.Length - stream.Position);
            // The buffer holds at least 56 bytes so the fixed field reads below stay inside it on
            // short chunks.
            int count = (int)Math.Min(size, Math.Max(remaining, 56));
            byte[] buffer = new byte[Math.Max(count, 56)];
            stream.Read(buffer, 0, count);

            int pos = 0;

            // The type code must match a StreamType name exactly, such as vids or auds. Otherwise
            // Enum.Parse throws, and CompoundCHUNK.Parse wraps that as a metadata parsing error.
            Type = (StreamType)Enum.Parse(typeof(StreamType), Encoding.Default.GetString(buffer, pos, 4));
            pos += 4;

            Handler = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            Flags = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            Priority = BitConverter.ToInt16(buffer, pos);
            pos += 2;

            Language = BitConverter.ToInt16(buffer, pos);
            pos += 2;

            InitialFrames = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            Scale = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            Rate = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            Start = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            Length = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            SuggestedBufferSize = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            Quality = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            SampleSize = BitConverter.ToInt32(buffer, pos);
            pos += 4;

            // The four shorts become the rectangle's X, Y, width and height. ToByteArray writes
            // Left, Top, Right and Bottom, which match those values when X and Y are 0, as in the
            // frame HdrlCHUNK sets.
            Frame = new Rectangle(BitConverter.ToInt16(buffer, pos), BitConverter.ToInt16(buffer, pos + 2), BitConverter.ToInt16(buffer, pos + 4), BitConverter.ToInt16(buffer, pos + 6));

            contentSize = size;
            // Example: a 56-byte strh parsed into a new StrhCHUNK() ends with Size 64.
            Size += contentSize;
        }

        public override byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                //chunk header
                byte[] buffer = base.ToByteArray();
                ms.Write(buffer, 0, buffer.Length);
                
                string type = Type.ToString();
                // The enum name is written one byte per character, so a four-letter name fills the
                // type field exactly.
                ms.Write(Encoding.Default.GetBytes(type), 0, type.Length);

                ms.Write(BitConverter.GetBytes(Handler), 0, 4);
                ms.Write(BitConverter.GetBytes(Flags), 0, 4);
                ms.Write(BitConverter.GetBytes(Priority), 0, 2);
                ms.Write(BitConverter.GetBytes(Language), 0, 2);
                ms.Write(BitConverter.GetBytes(InitialFrames), 0, 4);
                ms.Write(BitConverter.GetBytes(Scale), 0, 4);
                ms.Write(BitConverter.GetBytes(Rate), 0, 4);
                ms.Write(BitConverter.GetBytes(Start), 0, 4);
                ms.Write(BitConverter.GetBytes(Length), 0, 4);
                ms.Write(BitConverter.GetBytes(SuggestedBufferSize), 0, 4);
                ms.Write(BitConverter.GetBytes(Quality), 0, 4);
                ms.Write(BitConverter.GetBytes(SampleSize), 0, 4);

                // Each edge is cast to short, so values outside the short range wrap around.
                ms.Write(BitConverter.GetBytes((short)Frame.Left), 0, 2);
                ms.Write(BitConverter.GetBytes((short)Frame.Top), 0, 2);
                ms.Write(BitConverter.GetBytes((short)Frame.Right), 0, 2);
                ms.Write(BitConverter.GetBytes((short)Frame.Bottom), 0, 2);

                return ms.ToArray();
            }
        }
    }
}
