/*
 * Parses and rebuilds two MP4 sample-description extension boxes: an empty "0000" placeholder and
 * the H.263 "d263" box. Each parsing constructor passes size and type to the base and reads its
 * own fields from the buffer, advancing the shared offset for the caller; the parameterless
 * constructors only set the type. ToByteArray puts the base class's bytes first and the box fields
 * after them.
 */
using System;
using System.Text;
using System.IO;
using VideoSource;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// The parsing constructor reads nothing from the buffer, so the offset stays where the caller
    /// left it.
    /// </summary>
    public class SampleDescription0000 : MediaSampleDescriptionExtension
    {
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="size">Size of <see cref="SampleDescription0000"/>.</param>
		/// <param name="type">Type of <see cref="SampleDescription0000"/>.</param>
		/// <param name="buffer">Buffer to parse.</param>
		/// <param name="offset">Offset of data. Current index in buffer.</param>
        public SampleDescription0000(uint size, byte[] type, byte[] buffer, ref int offset)
            : base(size, type)
        {

		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public SampleDescription0000()
			: base("0000")
		{

		}
    }

    public class SampleDescriptionH263SpecificBox : MediaSampleDescriptionExtension
    {
        #region Properties.

        private byte[] vendor;
        private byte decoder_version = 0;
        private byte H263_Level;
        private byte H263_Profile = 0;

        private int Avg_Bitrate = 0;
        private int Max_Bitrate = 0;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="size">Size of <see cref="SampleDescriptionH263SpecificBox"/>.</param>
        /// <param name="type">Type of <see cref=" SampleDescriptionH263SpecificBox"/>.</param>
        /// <param name="buffer">Buffer to parse.</param>
        /// <param name="offset">Offset of data. Current index in buffer.</param>
        public SampleDescriptionH263SpecificBox(uint size, byte[] type, byte[] buffer, ref int offset)
            : base(size, type)
        {
            vendor = new byte[4];
            MP4Atom.ReadBlock(buffer, ref offset, vendor);									// 12
            decoder_version = (byte)ToolsClass.ReadBytes(buffer, ref offset, 1);
            H263_Level = (byte)ToolsClass.ReadBytes(buffer, ref offset, 1);
            H263_Profile = (byte)ToolsClass.ReadBytes(buffer, ref offset, 1);
            // A nested bitrate box is tried only when at least five bytes remain after the profile
            // byte.
            if (offset + 4 < buffer.Length)
            {
                byte[] ext = new byte[4];
                MP4Atom.ReadBlock(buffer, ref offset, ext);
                // The contents of ext are not checked; only the four bytes at the current offset
                // are compared with "bitr".
                if (ToolsClass.Compare(buffer, System.Text.Encoding.Default.GetBytes("bitr"), offset))
                {

                    // This skips the "bitr" type. The two 4-byte bitrates follow it.
                    offset = offset + ext.Length;
                    Avg_Bitrate = (int)ToolsClass.ReadBytes(buffer, ref offset, 4);
                    Max_Bitrate = (int)ToolsClass.ReadBytes(buffer, ref offset, 4);
                }
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SampleDescriptionH263SpecificBox()
            : base("d263")
        {
        }

        public override byte[] ToByteArray()
        {
            byte[] buffer = base.ToByteArray();

            // The box fields fill whatever part of size the base bytes leave over. For example, if
            // size is 31 and the base returns 8 bytes, temp has 23 bytes. After the seven fixed
            // bytes, 16 remain.
            byte[] temp = new byte[(long)size - buffer.Length];

            int offset = 0;

            Buffer.BlockCopy(vendor, 0, temp, offset, vendor.Length);
            offset += vendor.Length;
            ToolsClass.WriteBytes(decoder_version, temp, ref offset, 1);
            ToolsClass.WriteBytes(H263_Level, temp, ref offset, 1);
            ToolsClass.WriteBytes(H263_Profile, temp, ref offset, 1);
            // The bitr box takes 16 bytes: size, type and two bitrates. With less room it is left
            // out, and any remaining bytes of temp stay zero.
            if (temp.Length - offset >= 16)
            {
                ToolsClass.WriteBytes(16, temp, ref offset, 4);
                Buffer.BlockCopy(System.Text.Encoding.Default.GetBytes("bitr"), 0, temp, offset, 4);
                offset += 4;
                ToolsClass.WriteBytes(Avg_Bitrate, temp, ref offset, 4);
                ToolsClass.WriteBytes(Max_Bitrate, temp, ref offset, 4);
            }

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(buffer, 0, buffer.Length);

                stream.Write(temp, 0, temp.Length);

                return stream.ToArray();
            }
        }
    }
}
