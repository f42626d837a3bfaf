/*
 * Represents an ES descriptor (tag 3): a stream ID, a flags byte with optional dependency, URL and
 * OCR fields, then child descriptors. The children are a decoder config (tag 4) and an SL config
 * (tag 6). The DecoderSpecificInfo and Bitrate properties pass through to the decoder config
 * child. The default constructor builds a minimal descriptor with default children, and
 * ToByteArray writes the base bytes, three own bytes and then each child.
 */
using System;
using System.IO;
using VideoSource;

namespace Peldatro.RecordFileStream
{
	public class MPEG4ESDescriptor : MPEG4Descriptor
	{
		protected short ES_ID;
		protected bool streamDependenceFlag;
		protected bool URL_Flag;
		protected bool OCRstreamFlag;
		protected int streamPriority;
		protected short URLlength;
		protected byte[] URLstring;
		protected short OCR_ES_id;
		protected MPEG4DecoderConfigDescriptor decoderConfigDescriptor;
		protected MPEG4SLConfigDescriptor slConfigDescriptor;

		public byte[] DecoderSpecificInfo
		{
			get
			{
				return decoderConfigDescriptor != null ? decoderConfigDescriptor.SpecificInfo : null;
			}
			set
			{
				if (decoderConfigDescriptor != null)
				{
					// The child's size changes with its payload, so the old size is removed and
					// the new size added to keep this descriptor's length in step.
					length -= decoderConfigDescriptor.Size;
					decoderConfigDescriptor.SpecificInfo = value;
					length += decoderConfigDescriptor.Size;
				}
			}
		}

		public uint Bitrate
		{
			get
			{
				return decoderConfigDescriptor != null ? decoderConfigDescriptor.Bitrate : 0;
			}
			set
			{
				if (decoderConfigDescriptor != null)
				{
					decoderConfigDescriptor.Bitrate = value;
				}
			}
		}

		public MPEG4ESDescriptor(byte[] buffer, ref int offset)
			: base(buffer, ref offset)
		{
			ES_ID = (short)ToolsClass.ReadBytes(buffer, ref offset, 2);
			// Flags byte: bit 7 is stream dependence, bit 6 is URL, bit 5 is OCR stream, and bits
			// 4–0 are the priority. For example, 0x9F gives dependence set and priority 31.
			streamDependenceFlag = ((buffer[offset] & 0x80) >> 7) == 1;
			URL_Flag = ((buffer[offset] & 0x40) >> 6) == 1;
			OCRstreamFlag = ((buffer[offset] & 0x20) >> 5) == 1;
			streamPriority = buffer[offset++] & 0x1F;
			if (streamDependenceFlag)
			{
				// The two-byte dependency ID is read only to move past it and is then discarded.
				ToolsClass.ReadBytes(buffer, ref offset, 2);
			}
			if (URL_Flag)
			{
				URLlength = (short)ToolsClass.ReadBytes(buffer, ref offset, 1);
				// A URL that is empty or does not fit is skipped without moving the offset.
				if (URLlength > 0 && URLlength <= buffer.Length - offset)
				{
					URLstring = new byte[URLlength];
					Buffer.BlockCopy(buffer, offset, URLstring, 0, URLlength);
					offset += URLlength;
				}
			}
			if (OCRstreamFlag)
			{
				OCR_ES_id = (short)ToolsClass.ReadBytes(buffer, ref offset, 2);
			}
			// Child tag 4 may repeat, in which case the last one wins. Tag 6 ends parsing at once,
			// even if bytes remain. Any other tag throws UnexpectedESDescriptorException.
			while (offset < buffer.Length)
			{
				int tag = buffer[offset];
				switch (tag)
				{
					case 4:
						decoderConfigDescriptor = new MPEG4DecoderConfigDescriptor(buffer, ref offset);
						break;
					case 6:
						slConfigDescriptor = new MPEG4SLConfigDescriptor(buffer, ref offset);
						return;
					default:
						throw new UnexpectedESDescriptorException(tag);
				}
			}
		}

		/// <summary>
		/// The length starts with 2 bytes of ES_ID and 1 flags byte, then adds the sizes of the
		/// default decoder config and SL config children.
		/// </summary>
		public MPEG4ESDescriptor()
			: base(3)
		{
            ES_ID = 0;
            length += 2;
            streamDependenceFlag = URL_Flag = false;
            streamPriority = 0;
            length += 1;
            decoderConfigDescriptor = new MPEG4DecoderConfigDescriptor();
			length += decoderConfigDescriptor.Size;
			slConfigDescriptor = new MPEG4SLConfigDescriptor();
			length += slConfigDescriptor.Size;
		}

		public override byte[] ToByteArray()
		{
			byte[] buf = base.ToByteArray();
			// Child sizes are subtracted because each child writes itself, leaving room for only
			// the three fixed bytes.
			byte[] buffer = new byte[length - (decoderConfigDescriptor != null ? decoderConfigDescriptor.Size : 0) - (slConfigDescriptor != null ? slConfigDescriptor.Size : 0)];
			int offset = 0;
			ToolsClass.WriteBytes(ES_ID, buffer, ref offset, 2);
			buffer[offset] = 0;
			// Only the priority bits are written, and the dependence, URL and OCR bits are zero.
			// So no dependency, URL or OCR fields follow in the output.
			buffer[offset++] = (byte)(streamPriority & 0x1F);

			using (MemoryStream stream = new MemoryStream())
			{
				stream.Write(buf, 0, buf.Length);
				stream.Write(buffer, 0, buffer.Length);
				if (decoderConfigDescriptor != null)
				{
					buffer = decoderConfigDescriptor.ToByteArray();
					stream.Write(buffer, 0, buffer.Length);
				}
				if (slConfigDescriptor != null)
				{
					buffer = slConfigDescriptor.ToByteArray();
					stream.Write(buffer, 0, buffer.Length);
				}
				return stream.ToArray();
			}
		}
	}
}
