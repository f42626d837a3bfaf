/*
 * Models the 'frma' box, whose body is a single four-character data format code mapped to and from
 * StreamFormat through the tables in SampleDescription. Parsing copies the code from the buffer.
 * Building sets the code from a StreamFormat and adds its 4 bytes to size.
 */
using System;
using System.IO;
using System.Text;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// The body is the four bytes of data_format, so a built box is 12 bytes.
    /// </summary>
    public class SampleDescriptionFrma : MediaSampleDescriptionExtension
    {
        #region Fields and properties.

        private byte[] data_format = new byte[4];

        /// <summary>
        /// Media format.
        /// </summary>
        public VideoSource.StreamFormat Format
        {
            // An unrecognised code reads back as StreamFormat.Default.
            get { return SampleDescription.GetStreamFormatByFormat(Encoding.Default.GetString(data_format)); }
            set
            {
                // Formats with no code leave data_format unchanged, which after construction means
                // four zero bytes.
                string d = SampleDescription.GetFormatByStreamFormat(value);
                if (d.Length > 0)
                {
                    data_format = Encoding.Default.GetBytes(d);
                }
            }
        }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="size">Size of <see cref="SampleDescriptionFrma"/>.</param>
        /// <param name="type">Type of <see cref="SampleDescriptionFrma"/>.</param>
        /// <param name="buffer">Buffer to parse.</param>
        /// <param name="offset">Offset of data. Current index in buffer.</param>
        public SampleDescriptionFrma(uint size, byte[] type, byte[] buffer, ref int offset)
            : base(size, type)
        {
            MP4Atom.ReadBlock(buffer, ref offset, data_format);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="format">Media format.</param>
        public SampleDescriptionFrma(VideoSource.StreamFormat format) : base("frma")
        {
            Format = format;
            // Adds the 4-byte code on top of the 8-byte header.
            size += (uint)data_format.Length;
        }

        /// <summary>
        /// Convert <see cref="SampleDescriptionFrma"/> object to byte array.
        /// </summary>
        /// <returns>Converted byte array.</returns>
        public override byte[] ToByteArray()
        {
            byte[] buffer = base.ToByteArray();
            // The body length comes from size, so a parsed box larger than 12 bytes is written
            // with zero bytes after the code.
            byte[] temp = new byte[(long)size - buffer.Length];

            Buffer.BlockCopy(data_format, 0, temp, 0, data_format.Length);

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(buffer, 0, buffer.Length);
                stream.Write(temp, 0, temp.Length);

                return stream.ToArray();
            }
        }
    }
}
