/*
 * Handles a video sample description entry: fixed video fields, a 32-byte compressor name, then an
 * optional extension atom. The parsing constructor reads these in order and hands any remaining
 * bytes to MediaSampleDescriptionExtension.Parse. The format constructor fills defaults and grows
 * the inherited size field by field, adding an esds extension for MPEG4 or an avcC extension for
 * H264. ToByteArray then uses that size to allocate the body. The base bytes, the fixed fields and
 * the extension are written in that order.
 */
using System;
using System.IO;
using VideoSource;

namespace Peldatro.RecordFileStream
{
	/// <summary>
	/// Вилео описание
	/// </summary>
	/// <see cref="http://developer.apple.com/documentation/QuickTime/QTFF/QTFFChap3/chapter_4_section_2.html"/>
	public class VideoSampleDescription : MediaSampleDescription
	{
		private int temporal_quality;
		private int spatial_quality;
		private short width;
		private short height;
		private int horizontal_resolution;
		private int vertical_resolution;
		private int data_size;
		private short frame_count;
		private byte[] compressor_name = new byte[32];
		private short depth;
		private short color_table_id;

		/// <summary>
		/// The value is cast to short, so only 0 to 32767 reads back unchanged; 40000, for
		/// instance, becomes -25536.
		/// </summary>
		public int Width
		{
			get
			{
				return width;
			}
			set
			{
				width = (short)value;
			}
		}

		public int Height
		{
			get
			{
				return height;
			}
			set
			{
				height = (short)value;
			}
		}

		public VideoSampleDescription(byte[] buffer, ref int offset)
			: base(buffer, ref offset)
		{
			temporal_quality = (int)ToolsClass.ReadBytes(buffer, ref offset, 4);
			spatial_quality = (int)ToolsClass.ReadBytes(buffer, ref offset, 4);
			width = (short)ToolsClass.ReadBytes(buffer, ref offset, 2);
			height = (short)ToolsClass.ReadBytes(buffer, ref offset, 2);
			horizontal_resolution = (int)ToolsClass.ReadBytes(buffer, ref offset, 4);
			vertical_resolution = (int)ToolsClass.ReadBytes(buffer, ref offset, 4);
			data_size = (int)ToolsClass.ReadBytes(buffer, ref offset, 4);
			frame_count = (short)ToolsClass.ReadBytes(buffer, ref offset, 2);
			// Exactly 32 bytes are copied into the preallocated name array, whatever text they
			// hold.
			MP4Atom.ReadBlock(buffer, ref offset, compressor_name);
			depth = (short)ToolsClass.ReadBytes(buffer, ref offset, 2);
			color_table_id = (short)ToolsClass.ReadBytes(buffer, ref offset, 2);
			
			// The extension is parsed only when bytes remain; otherwise
			// mediaSampleDescriptionExtension is left as it is.
			if (offset < buffer.Length)
				mediaSampleDescriptionExtension = MediaSampleDescriptionExtension.Parse(buffer, ref offset);
		}

		/// <summary>
		/// The size added here for the fixed fields is 4+4+2+2+4+4+4+2+32+2+2 = 62 bytes. This is
		/// on top of whatever the base constructor sets.
		/// </summary>
		public VideoSampleDescription(StreamFormat format)
		{
			temporal_quality = 0;
			this.size += 4;
			spatial_quality = 0;
			this.size += 4;
			width = 0;
			this.size += 2;
			height = 0;
			this.size += 2;
			horizontal_resolution = 0;
			this.size += 4;
			vertical_resolution = 0;
			this.size += 4;
			// 72 shifted into the upper 16 bits (4718592), which is 72.0 as a 16.16 fixed-point
			// resolution.
			horizontal_resolution = vertical_resolution = 72 << 16;
			data_size = 0;
			this.size += 4;
			frame_count = 1;
			this.size += 2;
			this.size += compressor_name.Length;
			depth = 24;
			this.size += 2;
			// -1 is written as 0xFFFF in the two-byte field.
			color_table_id = -1;
			this.size += 2;
			// Any other format gets no extension, so only the fixed fields count toward size.
			switch (format)
			{
				case StreamFormat.MPEG4:
					mediaSampleDescriptionExtension = new SampleDescriptionEsds();
					break;
				case StreamFormat.H264:
					mediaSampleDescriptionExtension = new VideoSampleDescriptionAvcC();
					break;
			}
			if (mediaSampleDescriptionExtension != null)
				this.size += mediaSampleDescriptionExtension.Size;
		}

		public override byte[] ToByteArray()
		{
			byte[] buf = base.ToByteArray();
			// The base bytes and the extension are written separately, so this buffer holds only
			// the 62 fixed bytes. If size is not kept in step with the fields, the writes below
			// will not fit.
			byte[] buffer = new byte[this.size - buf.Length - (mediaSampleDescriptionExtension != null ? mediaSampleDescriptionExtension.Size : 0)];
			int offset = 0;
			ToolsClass.WriteBytes(temporal_quality, buffer, ref offset, 4);
			ToolsClass.WriteBytes(spatial_quality, buffer, ref offset, 4);
			ToolsClass.WriteBytes(width, buffer, ref offset, 2);
			ToolsClass.WriteBytes(height, buffer, ref offset, 2);
			ToolsClass.WriteBytes(horizontal_resolution, buffer, ref offset, 4);
			ToolsClass.WriteBytes(vertical_resolution, buffer, ref offset, 4);
			ToolsClass.WriteBytes(data_size, buffer, ref offset, 4);
			ToolsClass.WriteBytes(frame_count, buffer, ref offset, 2);

			Buffer.BlockCopy(compressor_name, 0, buffer, offset, compressor_name.Length);
			offset += compressor_name.Length;

			ToolsClass.WriteBytes(depth, buffer, ref offset, 2);
			ToolsClass.WriteBytes(color_table_id, buffer, ref offset, 2);

			using (MemoryStream stream = new MemoryStream())
			{
				stream.Write(buf, 0, buf.Length);
				stream.Write(buffer, 0, buffer.Length);
				if (mediaSampleDescriptionExtension != null)
				{
					buffer = mediaSampleDescriptionExtension.ToByteArray();
					stream.Write(buffer, 0, buffer.Length);
				}
				return stream.ToArray();
			}
		}
	}
}
