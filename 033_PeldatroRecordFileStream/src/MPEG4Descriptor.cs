using System;
using System.IO;
using VideoSource;

namespace Peldatro.RecordFileStream
{
	/// <summary>
	/// Basic class for MPEG4 descriptors. Includes common properties.
	/// </summary>
    public class MPEG4Descriptor
    {
		#region Fields.

		/// <summary>
		/// Tag of <see cref="MPEG4Descriptor"/>. Depends on descriptor type.
		/// </summary>
		protected int tag;

		/// <summary>
		/// Length of <see cref="MPEG4ESDescriptor"/>.
		/// </summary>
		protected int length;

		/// <summary>
		/// Extended descriptor type tag string. Used when length field shows 0xFE.
		/// </summary>
		private byte[] extendedDescriptorTypeTagString;

		#endregion

		#region Properties.

		/// <summary>
		/// Size of <see cref="MPEG4Descriptor"/>.
		/// </summary>
		public int Size
		{
			get { return length + 2 + (extendedDescriptorTypeTagString != null ? extendedDescriptorTypeTagString.Length : 0); }
		}

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="buffer">Buffer with data.</param>
		/// <param name="offset">Start position in array with data.</param>
		public MPEG4Descriptor(byte[] buffer, ref int offset)
		{
			tag = buffer[offset++];										// 1
			
			int extendedTag = buffer[offset];
			if (extendedTag == 0x80 || extendedTag == 0x81 || extendedTag == 0xFE)
			{
				extendedDescriptorTypeTagString = new byte[3];
				Buffer.BlockCopy(buffer, offset, extendedDescriptorTypeTagString, 0, 3);
				offset += extendedDescriptorTypeTagString.Length;
			}
			length = buffer[offset++];									// 4
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="tag">Tag of <see cref="MPEG4ESDescriptor"/> (depends on type).</param>
		public MPEG4Descriptor(int tag)
		{
			this.tag = tag;
		}

		/// <summary>
		/// Convert <see cref="MPEG4Descriptor"/> to byte array.
		/// </summary>
		/// <returns>Returns converted data.</returns>
		public virtual byte[] ToByteArray()
		{
			byte[] buffer = new byte[Size - length];

			int offset = 0;

			buffer[offset++] = (byte)tag;
			if (extendedDescriptorTypeTagString != null)
			{
				Buffer.BlockCopy(extendedDescriptorTypeTagString, 0, buffer, offset, extendedDescriptorTypeTagString.Length);
				offset += extendedDescriptorTypeTagString.Length;
			}
			buffer[offset++] = (byte)length;

			using (MemoryStream stream = new MemoryStream())
			{
				stream.Write(buffer, 0, buffer.Length);

				return stream.ToArray();
			}
		}
	}

    /// <summary>
    /// Class to describe obect descriptor.
    /// </summary>
    public class ObjectDescriptor : MPEG4Descriptor
    {
        /// <summary>
        /// Object descriptor ID.
        /// </summary>
        private short ObjectDescriptionID;

        /// <summary>
        /// URL flag. Means true when there is some links; false otherwise.
        /// </summary>
        private bool URL_Flag;

        /// <summary>
        /// Reserved.
        /// </summary>
        private byte reserved;

        /// <summary>
        /// Length of URL string.
        /// </summary>
        private short URLlength;

        /// <summary>
        /// URL string.
        /// </summary>
        private byte[] URLstring;

        /// <summary>
        /// <see cref="MPEG4ESDescriptor"/> included in this descriptor.
        /// </summary>
        private System.Collections.Generic.List<MPEG4ESDescriptor> esDescr;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="buffer">Buffer with data.</param>
        /// <param name="offset">Start position in array with data.</param>
        public ObjectDescriptor(byte[] buffer, ref int offset) : base(buffer, ref offset)
        {
            ObjectDescriptionID = (short)(ToolsClass.ReadBytes(buffer, ref offset, 1) * 100);
            ObjectDescriptionID += (short)((buffer[offset] & 0xC0) >> 6);
            URL_Flag = ((buffer[offset] & 0x20) >> 5) == 1 ? true : false;
            reserved = (byte)(buffer[offset] & 0x01F);
            offset++;

            if (URL_Flag)
            {
                URLlength = (short)(ToolsClass.ReadBytes(buffer, ref offset, 1));
                if (URLlength > 0)
                {
                    URLstring = new byte[URLlength];
                    Buffer.BlockCopy(buffer, offset, URLstring, 0, URLlength);
                    offset += URLlength;
                }
            }
            else
            {
                while (offset < buffer.Length)
                {
                    int nextElementTag = buffer[offset];
                    switch (nextElementTag)
                    {
                        case 0x03:
                            MPEG4ESDescriptor mpeg4ESDescr = new MPEG4ESDescriptor(buffer, ref offset);
                            if (mpeg4ESDescr != null)
                            {
                                if (esDescr == null)
                                    esDescr = new System.Collections.Generic.List<MPEG4ESDescriptor>();
                                esDescr.Add(mpeg4ESDescr);
                            }
                            break;

                        default:
                            throw new UnexpectedESDescriptorException(nextElementTag);
                    }
                }
            }
        }

        /// <summary>
        /// Convert <see cref="ObjectDescriptor"/> object to byte array.
        /// </summary>
        /// <returns>Converted byte array.</returns>
        public override byte[] ToByteArray()
        {
            return null;
        }
    }
}
