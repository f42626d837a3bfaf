/*
 * Represents the decoder config descriptor (tag 4), either parsed from bytes or built with
 * defaults for writing. It can hold an optional decoder-specific info child (tag 5). The inherited
 * length counts the 13 fixed body bytes plus the child's Size, and the setters keep that sum
 * current. ToByteArray writes the base bytes, then the fixed fields, then the child's own
 * serialization.
 */
using System.IO;
using VideoSource;

namespace Peldatro.RecordFileStream
{
	public class MPEG4DecoderConfigDescriptor : MPEG4Descriptor
	{
		protected int profileAndLevelIndication;
		protected int streamType;
		protected bool upStream;
		protected uint bufferSizeDB;
		protected uint maxBitrate;
		protected uint avgBitrate;
		protected bool specificInfoFlag;

		protected MPEG4DecoderSpecificInfo decoderSpecificInfo;

		/// <summary>
		/// Only the maximum bitrate is exposed. avgBitrate is left unchanged by the setter, and the
		/// length does not change because the field has a fixed width.
		/// </summary>
		public uint Bitrate
		{
			get
			{
				return maxBitrate;
			}
			set
			{
				maxBitrate = value;
			}
		}

		public byte[] SpecificInfo
		{
			get
			{
				return decoderSpecificInfo != null ? decoderSpecificInfo.Info : null;
			}
			set
			{
				// The old child size is removed and the new one added, so this descriptor's length
				// follows the payload change. Without a child, the assignment is silently dropped.
				if (decoderSpecificInfo != null)
				{
					length -= decoderSpecificInfo.Size;
					decoderSpecificInfo.Info = value;
					length += decoderSpecificInfo.Size;
				}
			}
		}

		public MPEG4DecoderConfigDescriptor(byte[] buffer, ref int offset)
			: base(buffer, ref offset)
		{
			profileAndLevelIndication = buffer[offset++];
			// The second byte packs streamType in bits 7–2, the upstream flag in bit 1 and
			// specificInfoFlag in bit 0. For example, 0x15 gives streamType 5, upstream false and
			// the flag set.
			streamType = (buffer[offset] & 0xFC) >> 2;
			upStream = ((buffer[offset] & 0x02) >> 1) == 1;
			specificInfoFlag = (buffer[offset++] & 0x01) != 0;
			bufferSizeDB = (uint)ToolsClass.ReadBytes(buffer, ref offset, 3);
			maxBitrate = (uint)ToolsClass.ReadBytes(buffer, ref offset, 4);
			avgBitrate = (uint)ToolsClass.ReadBytes(buffer, ref offset, 4);
			// The child is parsed only when a byte remains and its tag is 5; otherwise
			// decoderSpecificInfo stays null.
			if (offset < buffer.Length)
			{
				int tag = buffer[offset];
				if (tag == 5)
					decoderSpecificInfo = new MPEG4DecoderSpecificInfo(buffer, ref offset);
			}
		}

		/// <summary>
		/// Tag 4 with 1+1+3+4+4 = 13 body bytes plus an empty decoder-specific info child. Its
		/// payload can be filled later through SpecificInfo.
		/// </summary>
		public MPEG4DecoderConfigDescriptor()
			: base(4)
		{
            profileAndLevelIndication = 0x40;
			length += 1;
            streamType = 5;
			length += 1;
            bufferSizeDB = 0;
            length += 3;
            maxBitrate = 0;
            length += 4;
            avgBitrate = 0;
            length += 4;
            decoderSpecificInfo = new MPEG4DecoderSpecificInfo();
			length += decoderSpecificInfo.Size;
		}

		public override byte[] ToByteArray()
		{
			byte[] buf = base.ToByteArray();
			// The child's size is subtracted because the child serializes itself afterwards. This
			// buffer holds only the 13 fixed bytes.
			byte[] buffer = new byte[length - (decoderSpecificInfo != null ? decoderSpecificInfo.Size : 0)];
			int offset = 0;
			buffer[offset++] = (byte)profileAndLevelIndication;
			// Only streamType and the upstream bit are packed; bit 0 is written as zero.
			buffer[offset++] = (byte)((streamType << 2) | (upStream ? 2 : 0));
			ToolsClass.WriteBytes(bufferSizeDB, buffer, ref offset, 3);
			ToolsClass.WriteBytes(maxBitrate, buffer, ref offset, 4);
			ToolsClass.WriteBytes(avgBitrate, buffer, ref offset, 4);

			using (MemoryStream stream = new MemoryStream())
			{
				stream.Write(buf, 0, buf.Length);
				stream.Write(buffer, 0, buffer.Length);
				if (decoderSpecificInfo != null)
				{
					buffer = decoderSpecificInfo.ToByteArray();
					stream.Write(buffer, 0, buffer.Length);
				}
				return stream.ToArray();
			}
		}
	}
}
