/*
 * Holds the fields shared by every media sample description: version, revision and a four-byte
 * vendor. It also holds an optional extension whose decoder data, NAL length field size and
 * bitrate are exposed through pass-through properties. Size counts the bytes of this object and
 * its extension, so the DecoderSpecificInfo setter swaps the extension's old size for its new one.
 * The parsing constructor reads the common part without setting size, while the building
 * constructor sets it to 8.
 */
using System;
using System.IO;
using VideoSource;

namespace Peldatro.RecordFileStream
{
	/// <summary>
	/// Sample description for media.
	/// </summary>
	public class MediaSampleDescription
	{
		#region Properties.

		/// <summary>
		/// Version.
		/// </summary>
		protected short version;

        /// <summary>
        /// vendor
        /// </summary>
		protected byte[] vendor = new byte[4];

		/// <summary>
		/// Revision version.
		/// </summary>
		protected short revision_version;

		/// <summary>
		/// Media sample description extension.
		/// Depends on media format (stored in <see cref="SampleDescription.Format"/>).
		/// </summary>
        protected MediaSampleDescriptionExtension mediaSampleDescriptionExtension;

        /// <summary>
        /// Size of this sample description (<see cref="MediaSampleDescription"/>).
        /// </summary>
        protected int size;

        /// <summary>
        /// Size of this sample description (<see cref="MediaSampleDescription"/>).
        /// </summary>
        public virtual int Size
        {
            get { return size; }
        }

        /// <summary>
        /// Get and set raw stream config data for FFMpeg.
        /// </summary>
        public byte[] DecoderSpecificInfo
        {
            get
            {
                // With no extension, these properties give null, or zero for NAL length and
                // bitrate.
                if (mediaSampleDescriptionExtension != null)
                {
                    return mediaSampleDescriptionExtension.DecoderSpecificInfo;
                }

                return null;
            }
            set
            {
                if (mediaSampleDescriptionExtension != null)
                {
                    // This uses the same subtract-then-add step as SampleDescription, so size
                    // follows the extension's recomputed size. For example, an extension growing
                    // from 20 to 28 bytes raises size by 8.
                    size -= mediaSampleDescriptionExtension.Size;
                    mediaSampleDescriptionExtension.DecoderSpecificInfo = value;
                    size += mediaSampleDescriptionExtension.Size;
                }
            }
        }

        /// <summary>
        /// Get length of field with size of NAL-units in media data (specific for AVC1)
        /// </summary>
        public int NalSizeFieldLength
        {
            get
            {
                // Only an avcC extension carries a NAL length field size; every other extension
                // gives 0.
                if (mediaSampleDescriptionExtension != null && mediaSampleDescriptionExtension is VideoSampleDescriptionAvcC)
                {
                    return ((VideoSampleDescriptionAvcC)mediaSampleDescriptionExtension).NalSizeFieldLength;
                }

                return 0;
            }
        }

        /// <summary>
        /// Get and set bitrate stored in media description extension.
        /// </summary>
        public uint Bitrate
        {
            get
            {
                if (mediaSampleDescriptionExtension != null)
                {
                    return mediaSampleDescriptionExtension.Bitrate;
                }

                return 0;
            }
            set
            {
                if (mediaSampleDescriptionExtension != null)
                {
                    mediaSampleDescriptionExtension.Bitrate = value;
                }
            }
        }

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="buffer">Buffer with block data.</param>
		/// <param name="offset">Offset of data. Current index in buffer.</param>
		public MediaSampleDescription(byte[] buffer, ref int offset)
		{
			// parse generic part

			version = (short)ToolsClass.ReadBytes(buffer, ref offset, 2);			// 6

			// Revision is read before vendor, the same order ToByteArray writes them in.
			revision_version = (short)ToolsClass.ReadBytes(buffer, ref offset, 2);	// 8

			MP4Atom.ReadBlock(buffer, ref offset, vendor);							// 12
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public MediaSampleDescription()
		{
            version = 0;
            // Eight bytes in all: 2 for version, 2 for revision and 4 for vendor.
            size = 2;
            revision_version = 0;
            size += 2;
            size += vendor.Length;
		}

		/// <summary>
		/// Convert <see cref="MediaSampleDescription"/> object to byte array.
		/// </summary>
        /// <returns>Result array.</returns>
        public virtual byte[] ToByteArray()
        {
            // Only the 8 common bytes are written; this method does not include the extension.
            byte[] buffer = new byte[vendor.Length + 4];
            
            int offset = 0;

			ToolsClass.WriteBytes(version, buffer, ref offset, 2);
			ToolsClass.WriteBytes(revision_version, buffer, ref offset, 2);

			Buffer.BlockCopy(vendor, 0, buffer, offset, vendor.Length);
			offset += vendor.Length;

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(buffer, 0, buffer.Length);

                return stream.ToArray();
            }
        }
	}
}
