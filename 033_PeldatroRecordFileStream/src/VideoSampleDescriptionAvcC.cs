/*
 * Holds the AVC configuration record (avcC). It parses the profile, level, NAL length size and
 * parameter sets, keeping only the last SPS and last PPS. DecoderSpecificInfo converts between
 * these and a start-code-delimited byte stream: the getter builds and caches it, and the setter
 * splits it and replaces the SPS and PPS. The inherited size counts 7 fixed bytes plus 2 + length
 * for each stored parameter set. ToByteArray relies on that count to size its output.
 */
using System;
using System.IO;
using VideoSource;

namespace Peldatro.RecordFileStream
{
	/// <summary>
	/// AVC Configuration Metadata
	/// </summary>
	public class VideoSampleDescriptionAvcC : MediaSampleDescriptionExtension
	{
		/// <summary>
		/// This is the four-byte Annex B start code used both to build and to split the
		/// parameter-set stream.
		/// </summary>
		private byte[] start_code = new byte[] { 0, 0, 0, 1 };
		private int configurationVersion = 1;
		private int avcProfileIndication;
		private int profile_compatibility;
		private int avcLevelIndication;
		private int lengthSizeMinusOne;
		private byte[] sps_nal_unit_content;
		private byte[] pps_nal_unit_content;

		/// <summary>
		/// Caches the getter's result. The setter clears it, so the next read rebuilds it from the
		/// current parameter sets.
		/// </summary>
		private byte[] nal_unit_head;

		public override byte[] DecoderSpecificInfo
		{
			get
			{
				if (nal_unit_head == null)
				{
					// Each parameter set takes its content plus a 4-byte start code. For example,
					// a 10-byte SPS and a 4-byte PPS give 14 + 8 = 22 bytes.
					int len = (sps_nal_unit_content != null ? sps_nal_unit_content.Length + 4 : 0) + (pps_nal_unit_content != null ? pps_nal_unit_content.Length + 4 : 0);
					// With neither set present, nothing is built and the getter returns null.
					if (len > 0)
					{
						nal_unit_head = new byte[len];
						int pos = 0;
						if (sps_nal_unit_content != null)
						{
							Buffer.BlockCopy(start_code, 0, nal_unit_head, pos, start_code.Length);
							pos += start_code.Length;
							Buffer.BlockCopy(sps_nal_unit_content, 0, nal_unit_head, pos, sps_nal_unit_content.Length);
							pos += sps_nal_unit_content.Length;
						}
						if (pps_nal_unit_content != null)
						{
							Buffer.BlockCopy(start_code, 0, nal_unit_head, pos, start_code.Length);
							pos += start_code.Length;
							Buffer.BlockCopy(pps_nal_unit_content, 0, nal_unit_head, pos, pps_nal_unit_content.Length);
							pos += pps_nal_unit_content.Length;
						}
					}
				}
				return nal_unit_head;
			}
			set
			{
				// A null value leaves the stored parameter sets and the cache unchanged.
				if (value != null)
				{
					nal_unit_head = null;
					int next = ToolsClass.Find(value, start_code, 0, value.Length);
					int nal_unit_type = 0;
					int content_start = 0;
					while (next != -1)
					{
						content_start = next + start_code.Length;
						next = ToolsClass.Find(value, start_code, content_start, value.Length - content_start);
						// The NAL type is the low five bits of the first byte after the start
						// code. For example, 0x67 gives 7, which is stored as SPS, and 0x68 gives
						// 8, which is stored as PPS.
						nal_unit_type = value[content_start] & 0x1F;
						// Content runs up to the next start code, or to the end of the value when
						// there is none.
						int len = (next > -1 ? next : value.Length) - content_start;
						switch (nal_unit_type)
						{
							case 7:
								if (sps_nal_unit_content != null)
								{
									// The replaced set's 2-byte length prefix and content are
									// removed from size before the new ones are added, so size
									// never counts two SPS.
									size -= (uint)sps_nal_unit_content.Length + 2;
								}
								sps_nal_unit_content = new byte[len];
								Buffer.BlockCopy(value, content_start, sps_nal_unit_content, 0, len);
								size += (uint)sps_nal_unit_content.Length + 2;
								break;
							case 8:
								if (pps_nal_unit_content != null)
								{
									size -= (uint)pps_nal_unit_content.Length + 2;
								}
								pps_nal_unit_content = new byte[len];
								Buffer.BlockCopy(value, content_start, pps_nal_unit_content, 0, len);
								size += (uint)pps_nal_unit_content.Length + 2;
								break;
							// Other NAL types are skipped without touching size.
							default:
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns lengthSizeMinusOne + 1, for example 4 when it is 3. A stored 0 gives 0 rather
		/// than 1.
		/// </summary>
		public int NalSizeFieldLength
		{
			get
			{
				return lengthSizeMinusOne > 0 ? lengthSizeMinusOne + 1 : 0;
			}
		}

		public VideoSampleDescriptionAvcC(uint size, byte[] type, byte[] buffer, ref int offset)
			: base(size, type)
		{
			start_code = new byte[] { 0, 0, 0, 1 };
			configurationVersion = 1;
			// An empty remainder leaves every field at its default, including null parameter sets.
			if (offset < buffer.Length)
			{
				configurationVersion = buffer[offset++];
				avcProfileIndication = buffer[offset++];
				profile_compatibility = buffer[offset++];
				avcLevelIndication = buffer[offset++];
				byte b = buffer[offset++];
				// Only the low two bits hold lengthSizeMinusOne; the high bits of this byte are
				// ignored.
				lengthSizeMinusOne = (int)b & 0x03;
				b = buffer[offset++];
				// The SPS count is the low five bits. Each SPS overwrites the previous one, so
				// only the last is kept.
				int n = (int)b & 0x1F;
				for (int i = 0; i < n; i++)
				{
					short sequenceParameterSetLength = (short)ToolsClass.ReadBytes(buffer, ref offset, 2);
					// A negative length or one past the buffer end stops parsing, keeping whatever
					// was read so far.
					if (sequenceParameterSetLength < 0 || sequenceParameterSetLength > buffer.Length - offset)
					{
						return;
					}
					sps_nal_unit_content = new byte[sequenceParameterSetLength];
					MP4Atom.ReadBlock(buffer, ref offset, sps_nal_unit_content);
				}
				// The PPS count byte is optional; the record may end after the SPS list.
				if (offset >= buffer.Length)
				{
					return;
				}
				n = buffer[offset++];
				for (int j = 0; j < n; j++)
				{
					short pictureParameterSetLength = (short)ToolsClass.ReadBytes(buffer, ref offset, 2);
					if (pictureParameterSetLength < 0 || pictureParameterSetLength > buffer.Length - offset)
					{
						return;
					}
					pps_nal_unit_content = new byte[pictureParameterSetLength];
					MP4Atom.ReadBlock(buffer, ref offset, pps_nal_unit_content);
				}
			}
		}

		/// <summary>
		/// Default record with 7 fixed bytes: version, profile 0x42, compatibility 0xC0, level
		/// 0x16, the length-size byte, and the SPS and PPS count bytes.
		/// </summary>
		public VideoSampleDescriptionAvcC()
			: base("avcC")
		{
			configurationVersion = 1;
			this.size += 1;
			avcProfileIndication = 0x42;
			this.size += 1;
			profile_compatibility = 0xC0;
			this.size += 1;
			avcLevelIndication = 0x16;
			this.size += 1;
			lengthSizeMinusOne = 3;
			this.size += 1;
			this.size += 1;
			// Both sets are still null here, so only the count bytes are counted. Parameter sets
			// are added to size later through DecoderSpecificInfo.
			if (sps_nal_unit_content != null)
			{
				this.size += (uint)(2 + sps_nal_unit_content.Length);
			}
			this.size += 1;
			if (pps_nal_unit_content != null)
			{
				this.size += (uint)(2 + pps_nal_unit_content.Length);
			}
		}

		public override byte[] ToByteArray()
		{
			byte[] buf = base.ToByteArray();
			// The record buffer is size minus the base bytes. This matches only if size counts
			// every byte written below.
			byte[] specific = new byte[this.size - buf.Length];
			int offset = 0;
			specific[offset++] = (byte)configurationVersion;
			specific[offset++] = (byte)avcProfileIndication;
			specific[offset++] = (byte)profile_compatibility;
			specific[offset++] = (byte)avcLevelIndication;
			// Only the two length-size bits are written; the remaining bits of the byte are zero.
			specific[offset++] = (byte)(lengthSizeMinusOne & 0x03);

			// Without an SPS, only a zero SPS count is written, because the PPS block is written
			// only inside the SPS branch.
			if (sps_nal_unit_content == null)
			{
				specific[offset++] = 0;
			}
			else
			{
				// The count is always 1 because at most one SPS is stored. The same holds for the
				// PPS count below.
				specific[offset++] = 1;
				ToolsClass.WriteBytes(sps_nal_unit_content.Length, specific, ref offset, 2);
				Buffer.BlockCopy(sps_nal_unit_content, 0, specific, offset, sps_nal_unit_content.Length);
				offset += sps_nal_unit_content.Length;
				if (pps_nal_unit_content == null)
				{
					specific[offset++] = 00;
				}
				else
				{
					specific[offset++] = 1;
					ToolsClass.WriteBytes(pps_nal_unit_content.Length, specific, ref offset, 2);
					Buffer.BlockCopy(pps_nal_unit_content, 0, specific, offset, pps_nal_unit_content.Length);
					offset += pps_nal_unit_content.Length;
				}
			}
			using (MemoryStream stream = new MemoryStream())
			{
				stream.Write(buf, 0, buf.Length);
				stream.Write(specific, 0, specific.Length);
				return stream.ToArray();
			}
		}
	}
}
