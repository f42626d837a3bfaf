/*
 * A raw frame that can also serialize itself as one AVI data chunk. Each Fill override first lets
 * RawFrame store the payload, then records which store is current and builds a DataCHUNK header
 * for it. Chunk then concatenates that header, the payload and an optional pad byte.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Peldatro.AudioVideoFormats;
using Peldatro.CameraStream;
using VideoSource;

namespace Peldatro.RecordFileStream
{
    public class AVIFrame : RawFrame
    {
        private DataCHUNK dataChunk = null;

        /// <summary>
        /// The header bytes come first. The payload is read from the unmanaged pointer when the
        /// managed array is not current, otherwise from Content. An odd length gets one zero byte
        /// because RIFF chunks are word aligned, so a 5-byte payload yields the header plus 6
        /// bytes. The result is null until a Fill has created the header.
        /// </summary>
        public byte[] Chunk
        {
            get
            {
                if (dataChunk == null || this.Length < 0)
                    return null;

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    byte[] buffer = dataChunk.ToByteArray();

                    memoryStream.Write(buffer, 0, buffer.Length);
                    if (this.ContentPtr != IntPtr.Zero && !isByteArrValid)
                    {
                        buffer = new byte[this.Length];
                        Marshal.Copy(this.ContentPtr, buffer, 0, this.Length);
                        memoryStream.Write(buffer, 0, buffer.Length);
                    }
                    else
                        memoryStream.Write(this.Content, 0, this.Length);

                    if ((this.Length & 1) == 1)
                        memoryStream.WriteByte(0);

                    return memoryStream.ToArray();
                }
            }
        }

        public override void Fill(IntPtr content_ptr, int content_length, FrameType type, DateTime time, FrameStream frameStream, int full_length = 0)
        {
            base.Fill(content_ptr, content_length, type, time, frameStream, full_length);
            isByteArrValid = false;
            // The header is sized from content_length, the number of bytes copied from
            // content_ptr.
            dataChunk = new DataCHUNK(type, content_length);
        }

        public override void Fill(byte[] content, FrameStream frameStream, long streamPosition, FrameType frameType, DateTime frameTime, int contentLength = -1, int contentOffset = 0)
        {
            base.Fill(content, frameStream, streamPosition, frameType, frameTime, contentLength, contentOffset);
            isByteArrValid = true;
            // The chunk size is the payload length that is written after the header.
            dataChunk = new DataCHUNK(type, this.Length);
        }
    }
}
