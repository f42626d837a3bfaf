/*
 * Parses and serializes chunks that contain child chunks, such as RIFF and LIST. Parse reads the
 * 4-byte form or list type, then walks the child headers. For each known code it creates a typed
 * chunk, lets that chunk parse its own body and adds it through AddChunk; unknown codes are
 * skipped. ToByteArray writes the header, the type and each child, optionally filtered by a list
 * of codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Peldatro.RecordFileStream
{
    /// <summary>LIST chunk</summary>
    public class CompoundCHUNK : CHUNK
    {
        /// <summary>
        /// Children in the order they were added or parsed; null until the first AddChunk.
        /// </summary>
        protected List<CHUNK> chunks;
        protected string extType = "";

        public string ExtType
        {
            get
            {
                return extType;
            }
        }

        public CompoundCHUNK(string fourCC, string fileName = "") : base(fourCC, fileName)
        { }

        public virtual void AddChunk(CHUNK chunk)
        {
            if (chunks == null) chunks = new List<CHUNK>();
            chunks.Add(chunk);

            // Both sizes grow by the child's whole Size, header included, as it is at this moment,
            // so a child must be complete before it is added. Example: a ListCHUNK "hdrl" starts
            // at contentSize 4 and Size 12; adding a 64-byte AvihCHUNK gives 68 and 76.
            contentSize += chunk.Size;
            Size += chunk.Size;
        }

        public override void Parse(Stream stream, int size)
        {
            try
            {
                byte[] buffer;
                long position;
                string chunkIdTemp, listTypeTemp;
                int chunkSize;

                position = stream.Position;
                buffer = new byte[8];

                stream.Read(buffer, 0, 4);
                extType = Encoding.Default.GetString(buffer, 0, 4);

                // The declared size includes the 4 type bytes already read, so the loop ends once
                // size bytes past the start have been consumed.
                while (stream.Position - position < size)
                {
                    // Reading zero bytes means the stream has ended: a warning is logged and
                    // parsing stops without an error.
                    if (stream.Read(buffer, 0, 8) == 0)
                    {
                        log.Warn(string.Format(Messages.Log_StreamReadZeroBytes, (stream is FileStream) ? ((FileStream)stream).Name : ""));
                        return;
                    }

                    chunkIdTemp = Encoding.Default.GetString(buffer, 0, 4);

                    chunkSize = BitConverter.ToInt32(buffer, 4);
                    // A negative declared size is treated as 0, so a skip or a child parse never
                    // moves backwards.
                    if (chunkSize < 0) chunkSize = 0;

                    CHUNK chunk = null;
                    switch (chunkIdTemp.ToLower())
                    {
                        case "list":
                            stream.Read(buffer, 0, 4);
                            listTypeTemp = Encoding.Default.GetString(buffer, 0, 4);
                            // Seeking back leaves the list type unread, because each list chunk's
                            // Parse reads it itself as its ExtType.
                            stream.Seek(-4, SeekOrigin.Current);
                            switch (listTypeTemp.ToLower())
                            {
                                case "hdrl": chunk = new HdrlCHUNK(); break;
                                case "strl": chunk = new StrlCHUNK(); break;
                                // The movi chunk gets the position just after its list type, where
                                // its data begins, together with its declared size.
                                case "movi": chunk = new MoviCHUNK(stream.Position + 4, chunkSize, FileName); break;
                                case "info": chunk = new InfoCHUNK(); break;
                                default: chunk = new ListCHUNK(chunkIdTemp); break;
                            }
                            break;
                        case "avih": chunk = new AvihCHUNK(); break;
                        case "strh": chunk = new StrhCHUNK(); break;
                        case "strf": chunk = new StrfCHUNK(); break;
                        case "idx1": chunk = new Idx1CHUNK(FileName); break;
                        default:
                            stream.Seek(chunkSize, SeekOrigin.Current);
                            break;
                    }

                    if (chunk != null)
                    {
                        chunk.Parse(stream, chunkSize);
                        AddChunk(chunk);
                    }
                    // A chunk of odd size, parsed or skipped, is followed by a pad byte.
                    if ((chunkSize & 1) == 1) stream.Seek(1, SeekOrigin.Current);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (FrameStreamMetadataParsingException)
            {
                // Parsing errors from nested chunks pass through unchanged. Any other exception is
                // wrapped once as an .avi metadata error.
                throw;
            }
            catch (Exception e)
            {
                throw new FrameStreamMetadataParsingException(".avi", e);
            }
        }

        public override byte[] ToByteArray()
        {
            return ToByteArray(null);
        }

        public virtual byte[] ToByteArray(List<string> chunkList)
        {
            byte[] buffer;
            byte[] res;
            using (MemoryStream ms = new MemoryStream())
            {
                buffer = null;

                // With a filter, this chunk's own header and type are written only if its code or
                // type is listed; its children are checked one by one either way.
                if (chunkList == null || (chunkList.Contains(FourCC) || chunkList.Contains(extType)))
                {
                    buffer = base.ToByteArray();
                    ms.Write(buffer, 0, buffer.Length);

                    //FormType (4 bytes)
                    buffer = Encoding.Default.GetBytes(extType);
                    ms.Write(buffer, 0, buffer.Length);
                }

                //Chunks
                if (chunks != null)
                {
                    foreach (CHUNK chunk in chunks)
                    {
                        // A matching child is written whole, with no filter applied inside it.
                        if (chunkList == null || (chunkList.Contains(chunk.FourCC) || (chunk is CompoundCHUNK && chunkList.Contains(((CompoundCHUNK)chunk).ExtType))))
                        {
                            buffer = chunk.ToByteArray();
                            ms.Write(buffer, 0, buffer.Length);
                        }
                    }
                }
                res = ms.ToArray();
            }
            return res;
        }
    }
}
