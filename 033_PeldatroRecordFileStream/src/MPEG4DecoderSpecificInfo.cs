/*
 * Holds a raw decoder-specific payload as a tag-5 descriptor. Setting Info keeps the inherited
 * length equal to the payload size, which parents read through Size.
 */
using System.IO;

namespace Peldatro.RecordFileStream
{
	public class MPEG4DecoderSpecificInfo : MPEG4Descriptor
	{
		protected byte[] info;

		public byte[] Info
		{
			get
			{
				return info;
			}
			set
			{
				info = value;
				length = info != null ? info.Length : 0;
			}
		}

		public MPEG4DecoderSpecificInfo(byte[] buffer, ref int offset)
			: base(buffer, ref offset)
		{
			// The payload is copied only when it fits in the buffer. Otherwise info stays null and
			// the offset is not advanced past it.
			if (length > 0 && offset + length <= buffer.Length)
			{
				info = new byte[length];
				MP4Atom.ReadBlock(buffer, ref offset, info);
			}
		}

		public MPEG4DecoderSpecificInfo()
			: base(5)
		{
		}

		public override byte[] ToByteArray()
		{
			byte[] buf = base.ToByteArray();
			using (MemoryStream stream = new MemoryStream())
			{
				stream.Write(buf, 0, buf.Length);
				if (info != null)
				{
					stream.Write(info, 0, info.Length);
				}
				return stream.ToArray();
			}
		}
	}
}
