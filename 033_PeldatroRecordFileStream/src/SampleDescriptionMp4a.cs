/*
 * Models an 'mp4a' extension box with a four-byte body that is copied in and written out
 * unchanged. Building it adds those four bytes to size.
 */
using System;
using System.IO;

namespace Peldatro.RecordFileStream
{
    public class SampleDescriptionMp4a : MediaSampleDescriptionExtension
    {
        #region Properties.

        private byte[] data = new byte[4];

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="size">Size of <see cref="SampleDescriptionMp4a"/>.</param>
        /// <param name="type">Type of <see cref="SampleDescriptionMp4a"/>.</param>
        /// <param name="buffer">Buffer to parse.</param>
        /// <param name="offset">Offset of data. Current index in buffer.</param>
        public SampleDescriptionMp4a(uint size, byte[] type, byte[] buffer, ref int offset)
            : base(size, type)
        {
            // Reads exactly four bytes, whatever size says.
            MP4Atom.ReadBlock(buffer, ref offset, data);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SampleDescriptionMp4a()
            : base("mp4a")
        {
			size += (uint)data.Length;
        }

		/// <summary>
		/// Convert <see cref="SampleDescriptionMp4a"/> object to byte array.
		/// </summary>
		/// <returns>Converted byte array.</returns>
		public override byte[] ToByteArray()
		{
			byte[] buffer = base.ToByteArray();
            // Any body bytes beyond the four stored ones are written as zeros, because the body
            // length comes from size.
            byte[] temp = new byte[(long)size - buffer.Length];

			Buffer.BlockCopy(data, 0, temp, 0, data.Length);

			using (MemoryStream stream = new MemoryStream())
			{
				stream.Write(buffer, 0, buffer.Length);
                stream.Write(temp, 0, temp.Length);

				return stream.ToArray();
			}
		}
    }
}
