/*
 * Base for the boxes nested in a sample description. Each box starts with a 4-byte size and a
 * 4-character type, and Parse reads that header and hands the body to the class chosen by the
 * type. Size counts the whole box including the 8-byte header, and subclasses add their body bytes
 * in their building constructors. The virtual DecoderSpecificInfo and Bitrate do nothing here, so
 * only overriding classes carry such data.
 */
using System;
using System.IO;
using System.Text;
using VideoSource;

namespace Peldatro.RecordFileStream
{
	/// <summary>
	/// Base class for any media sample description extension.
	/// </summary>
	public class MediaSampleDescriptionExtension
	{
		#region Fields.

        /// <summary>
        /// Extension size.
        /// </summary>
		protected uint size;

		/// <summary>
		/// Extension type. "esds" for example.
		/// </summary>
		protected byte[] type = new byte[4];

		#endregion

        #region Properties.

        /// <summary>
        /// Extension size.
        /// </summary>
        public int Size
        {
            get { return (int)size; }
        }

        /// <summary>
        /// Media sample description extension type.
        /// </summary>
		public string ExtensionType
		{
			// The type is decoded with the platform default encoding, so it is compared as a
			// four-character string.
			get {return Encoding.Default.GetString(type);}
		}

        /// <summary>
        /// Get and/or set raw config parameters for FFMpeg-DLL.
        /// </summary>
        public virtual byte[] DecoderSpecificInfo
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Get/set bitrate of current media.
        /// </summary>
        public virtual uint Bitrate
        {
            get { return 0; }
            set { }
        }

        #endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="size">Size of <see cref="MediaSampleDescriptionExtension"/>.</param>
		/// <param name="type">Type of <see cref="MediaSampleDescriptionExtension"/>.</param>
		public MediaSampleDescriptionExtension(uint size, byte[] type)
		{
			this.size = size;

			// Copies exactly four bytes, so a shorter type array throws.
			Buffer.BlockCopy(type, 0, this.type, 0, this.type.Length);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type">Media sample description extension type ("esds" for example).</param>
		public MediaSampleDescriptionExtension(string type)
		{
			// size and reserved
			size += 4;
			
			// type ("esds" for example)
			this.type = Encoding.Default.GetBytes(type);
			// The header counts 4 for the size field plus the type length, which is 8 for a
			// four-character type.
			size += (uint)type.Length;
		}

        /// <summary>
        /// Parse buffer data to get <see cref="MediaSampleDescriptionExtension"/> object.
        /// </summary>
        /// <param name="buffer">Buffer with bytes data to parse.</param>
        /// <param name="offset">Current buffer offset. Set for position after parse.</param>
        /// <returns><see cref="MediaSampleDescriptionExtension"/> parsed from buffer.</returns>
        public static MediaSampleDescriptionExtension Parse(byte[] buffer, ref int offset)
        {
            MediaSampleDescriptionExtension result = null;

            // The header is read before the type is known. Both values go to the chosen
            // constructor, which continues from the offset just past them.
            uint size = (uint)ToolsClass.ReadBytes(buffer, ref offset, 4);

            byte[] type = new byte[4];
            MP4Atom.ReadBlock(buffer, ref offset, type);

            // Types not listed return null with offset already past the 8-byte header, and a
            // caller looping over boxes, such as SampleDescriptionWave, stops on null. 'avcC' and
            // 'avc1' both map to VideoSampleDescriptionAvcC, and a type of four zero bytes maps to
            // SampleDescription0000.
            switch (Encoding.Default.GetString(type))
            {
                case "esds":
                    result = new SampleDescriptionEsds(size, type, buffer, ref offset);
                    break;

                case "avcC":
                case "avc1":
                    result = new VideoSampleDescriptionAvcC(size, type, buffer, ref offset);
                    break;

                case "wave":
                    result = new SampleDescriptionWave(size, type, buffer, ref offset);
                    break;

                case "frma":
                    result = new SampleDescriptionFrma(size, type, buffer, ref offset);
                    break;

                case "mp4a":
                    result = new SampleDescriptionMp4a(size, type, buffer, ref offset);
                    break;
                case "d263":
                    result = new SampleDescriptionH263SpecificBox(size, type, buffer, ref offset);
                    break;
                case "\0\0\0\0":
                    result = new SampleDescription0000(size, type, buffer, ref offset);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Convert <see cref="MediaSampleDescriptionExtension"/> object to byte array.
        /// </summary>
        /// <returns>Converted byte array.</returns>
        public virtual byte[] ToByteArray()
        {
            // Writes only the 8-byte header; subclasses append their body after calling this.
            byte[] buffer = new byte[type.Length + 4];

            int offset = 0;
            
            ToolsClass.WriteBytes(size, buffer, ref offset, 4);
			Buffer.BlockCopy(type, 0, buffer, offset, type.Length);
            offset += type.Length;
            
            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(buffer, 0, buffer.Length);

                return stream.ToArray();
            }
        }
	}
}
