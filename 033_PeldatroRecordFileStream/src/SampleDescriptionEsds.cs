/*
 * Models the 'esds' box. After the common header it holds a version byte, three flag bytes and an
 * MPEG4ESDescriptor. Decoder data and bitrate pass through to that descriptor. Size is the 8-byte
 * header plus 4 plus the descriptor's size, and the DecoderSpecificInfo setter swaps the
 * descriptor's old size for its new one.
 */
using System;
using System.IO;

namespace Peldatro.RecordFileStream
{
	/// <summary>
	/// Class to describe 'esds' extension.
	/// </summary>
    public class SampleDescriptionEsds : MediaSampleDescriptionExtension
    {
        #region Fields and properties.

        /// <summary>
        /// Version.
        /// </summary>
        private byte version;

        /// <summary>
        /// Flags.
        /// </summary>
        private byte[] flags = new byte[3];

        /// <summary>
        /// Version.
        /// </summary>
        public int Version
        {
            get { return version; }
        }

        /// <summary>
        /// Descriptor
        /// </summary>
        private MPEG4ESDescriptor esDescriptor;

        /// <summary>
        /// Get and set raw decoder specific info. Return null if <see cref="esDescriptor"/> is null.
        /// </summary>
        public override byte[] DecoderSpecificInfo
        {
            get
            {
                if (esDescriptor != null)
                {
                    return esDescriptor.DecoderSpecificInfo;
                }

                return null;
            }
            set
            {
                if (esDescriptor != null)
                {
                    // For example, a descriptor growing from 25 to 35 bytes raises size by 10.
                    size -= (uint)esDescriptor.Size;
                    esDescriptor.DecoderSpecificInfo = value;
                    size += (uint)esDescriptor.Size;
                }
            }
        }

        /// <summary>
        /// Get/set bitrate.
        /// </summary>
        public override uint Bitrate
        {
            get
            {
                return esDescriptor != null ? esDescriptor.Bitrate : 0;
            }
            set
            {
                if (esDescriptor != null)
                {
                    esDescriptor.Bitrate = value;
                }
            }
        }

        #endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="size">Size of <see cref="SampleDescriptionEsds"/>.</param>
		/// <param name="type">Type of <see cref="SampleDescriptionEsds"/>.</param>
		/// <param name="buffer">Buffer to parse.</param>
		/// <param name="offset">Offset of data. Current index in buffer.</param>
        public SampleDescriptionEsds(uint size, byte[] type, byte[] buffer, ref int offset)
            : base(size, type)
        {
            // Version and flags are always read. The descriptor is parsed only if any buffer bytes
            // remain, so a box ending exactly at the end of the buffer leaves it null.
            version = buffer[offset++];					// 1
            MP4Atom.ReadBlock(buffer, ref offset, flags);

            if (offset < buffer.Length)
			{
                esDescriptor = new MPEG4ESDescriptor(buffer, ref offset);
			}
        }

		/// <summary>
		/// Constructor.
		/// </summary>
		public SampleDescriptionEsds() : base("esds")
		{
            version = 0;
			// Size starts at 8 from the base constructor, and version and flags bring it to 12
			// before the new descriptor's size is added.
			size++;

			flags = new byte[3];
			size += (uint)flags.Length;

			esDescriptor = new MPEG4ESDescriptor();
			size += (uint)(esDescriptor.Size);
		}

        /// <summary>
        /// Convert <see cref="SampleDescriptionEsds"/> object to byte array.
        /// </summary>
        /// <returns>Converted byte array.</returns>
        public override byte[] ToByteArray()
        {
            byte[] buffer = base.ToByteArray();
            // The middle part is what remains after the header and the descriptor. It is 4 bytes
            // while size is consistent: one version byte, then the flags.
            byte[] temp = new byte[(long)size - buffer.Length - esDescriptor.Size];

            int offset = 0;

			temp[offset++] = version;

			Buffer.BlockCopy(flags, 0, temp, offset, flags.Length);
			offset += flags.Length;

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(buffer, 0, buffer.Length);
                stream.Write(temp, 0, temp.Length);

                if (esDescriptor != null)
                {
                    temp = esDescriptor.ToByteArray();
                    stream.Write(temp, 0, temp.Length);
                }

                return stream.ToArray();
            }
        }
	}
}
