/*
 * Base type of the RIFF chunk tree: a four-character code plus a size. Size counts the 8-byte
 * header plus the body, whose length is kept in contentSize. Parse on this base type only skips
 * the body, and ToByteArray emits only the header. Derived chunks extend both with their own
 * fields.
 */
using System;
using System.IO;
using System.Text;
using log4net;

namespace Peldatro.RecordFileStream
{
    public class CHUNK
    {
        protected int contentSize;

        protected static readonly ILog log = LogManager.GetLogger(typeof(CHUNK));

        public string FourCC { get; protected set; }

        public Int32 Size { get; protected set; }

        public static int HeadSize 
        {
            get
            {
                return 8;
            }
        }
        
        public CHUNK(string fourCC, string fileName = "")
        {
            this.FourCC = fourCC;
            this.FileName = fileName;
            // A bare chunk has no body yet, so Size is just the header; derived constructors and
            // AddChunk add to it.
            Size = 8;
        }

        public virtual void Parse(Stream stream, int size)
        {
            try
            {
                // Seeking past the body leaves the stream at the next chunk header, or at the pad
                // byte the caller skips.
                stream.Seek(size, SeekOrigin.Current);
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                throw new FrameStreamMetadataParsingException(".avi", e);
            }
        }

        public virtual byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] buffer;

                //FourCC (4 bytes)
                buffer = new byte[4];
                // The code is copied into a 4-byte buffer, so a shorter code is padded with zero
                // bytes and a code longer than 4 makes BlockCopy throw.
                Buffer.BlockCopy(Encoding.Default.GetBytes(FourCC), 0, buffer, 0, FourCC.Length);
                ms.Write(buffer, 0, buffer.Length);

                //Size (4 bytes)
                buffer = BitConverter.GetBytes(contentSize);
                ms.Write(buffer, 0, buffer.Length);

                return ms.ToArray();
            }
        }

        public long DataStreamPosition
        {
            get;
            set;
        }

        public string FileName
        {
            get;
            protected set;
        }
    }
}
