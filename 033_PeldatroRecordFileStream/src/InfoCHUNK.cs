/*
 * Parses an INFO list by reading its list type and skipping every subchunk, so none of its entries
 * are kept. With no children added, its Size stays at the 12 bytes of header and type set by
 * ListCHUNK.
 */
using System;
using System.IO;
using System.Text;

namespace Peldatro.RecordFileStream
{
    public class InfoCHUNK : ListCHUNK
    {
        public InfoCHUNK()
            : base("info", "")
        { }

        public override void Parse(Stream stream, int size)
        {
            try
            {
                byte[] buffer;
                long position;
                string chunkIdTemp;
                int chunkSize;

                position = stream.Position;
                buffer = new byte[8];
                stream.Read(buffer, 0, 4);

                // The type read from the stream replaces the "info" set by the constructor.
                extType = Encoding.Default.GetString(buffer, 0, 4);
                while (stream.Position - position < size)
                {
                    // A header shorter than 8 bytes ends the walk with a logged error instead of
                    // an exception.
                    if (stream.Read(buffer, 0, 8) < 8)
                    {
                        log.Error(string.Format(Messages.Log_StreamReadZeroBytes, (stream is FileStream) ? ((FileStream)stream).Name : ""));
                        break;
                    }

                    chunkIdTemp = Encoding.Default.GetString(buffer, 0, 4);
                    chunkSize = BitConverter.ToInt32(buffer, 4);
                    if (chunkSize < 0) chunkSize = 0;

                    // Each subchunk is skipped by its declared size and the pad byte that follows
                    // an odd size; a negative size was already clamped to 0.
                    stream.Seek(chunkSize + (chunkSize & 1), SeekOrigin.Current);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (FrameStreamMetadataParsingException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new FrameStreamMetadataParsingException(".avi", e);
            }
        }
    }
}
