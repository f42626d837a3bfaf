/*
 * Parses and builds the SL config descriptor (tag 6). A predefined value of 0 means the full set
 * of flags, resolutions, field lengths, optional durations, start timestamps and an OCR byte
 * follows. Any other value ends parsing after that single byte. The default constructor uses
 * predefined 2 with a one-byte body, and ToByteArray writes only the predefined byte.
 */
using System;
using System.IO;
using VideoSource;

namespace Peldatro.RecordFileStream
{
	public class MPEG4SLConfigDescriptor : MPEG4Descriptor
	{
		protected byte predefined;
		protected bool useAccessUnitStartFlag;
		protected bool useAccessUnitEndFlag;
		protected bool useRandomAccessPointFlag;
		protected bool usePaddingFlag;
		protected bool useTimeStampsFlag;
		protected bool useWallClockTimeStampFlag;
		protected bool useIdleFlag;
		protected bool durationFlag;

		protected int timeStampResolution;
		protected int OCRResolution;
		protected byte timeStampLength;
		protected byte OCRLength;
		protected byte AU_Length;
		protected byte instantBitrateLength;
		protected byte degradationPriorityLength;
		protected byte seqNumLength;

		protected int timeScale;
		protected short accessUnitDuration;
		protected short compositionUnitDuration;

		protected double wallClockTimeStamp;
		protected int startDecodingTimeStamp;
		protected int startCompositionTimeStamp;

		protected bool OCRstreamFlag;
		protected byte reserved;
		protected short OCR_ES_Id;

		public MPEG4SLConfigDescriptor(byte[] buffer, ref int offset)
			: base(buffer, ref offset)
		{
			predefined = buffer[offset++];
			if (predefined == 0)
			{
				// Each of the eight bits of this byte is one flag, from bit 7 (access-unit start)
				// down to bit 0 (duration).
				useAccessUnitStartFlag = ((buffer[offset] & 0x80) >> 7) == 1;
				useAccessUnitEndFlag = ((buffer[offset] & 0x40) >> 6) == 1;
				useRandomAccessPointFlag = ((buffer[offset] & 0x20) >> 5) == 1;
				usePaddingFlag = ((buffer[offset] & 0x10) >> 4) == 1;
				useTimeStampsFlag = ((buffer[offset] & 0x08) >> 3) == 1;
				useWallClockTimeStampFlag = ((buffer[offset] & 0x04) >> 2) == 1;
				useIdleFlag = ((buffer[offset] & 0x02) >> 1) == 1;
				durationFlag = (buffer[offset++] & 0x01) == 1;

				timeStampResolution = (int)ToolsClass.ReadBytes(buffer, ref offset, 4);
				OCRResolution = (int)ToolsClass.ReadBytes(buffer, ref offset, 4);
				timeStampLength = buffer[offset++];
				OCRLength = buffer[offset++];
				AU_Length = buffer[offset++];
				instantBitrateLength = buffer[offset++];
				// The two length fields share one byte. From 0x5A, degradationPriorityLength
				// becomes 0x50 and seqNumLength becomes 0x0A.
				degradationPriorityLength = (byte)(buffer[offset] & 0xF0);
				seqNumLength = (byte)(buffer[offset++] & 0x0F);

				if (durationFlag)
				{
					timeScale = (int)ToolsClass.ReadBytes(buffer, ref offset, 4);
					accessUnitDuration = (short)ToolsClass.ReadBytes(buffer, ref offset, 2);
					compositionUnitDuration = (short)ToolsClass.ReadBytes(buffer, ref offset, 2);
				}
				// Start timestamps are read only when useTimeStampsFlag is clear. A wall-clock
				// value of 8 bytes comes first when its flag is set.
				if (!useTimeStampsFlag)
				{
					if (useWallClockTimeStampFlag)
					{
						wallClockTimeStamp = ToolsClass.ReadBytes(buffer, ref offset, 8);
					}
					// Both timestamps are read as bit fields of timeStampLength bits, starting at
					// the current byte. The offset then advances by the bits used, rounded up to
					// whole bytes. For example, a length of 33 uses 66 bits, so the offset
					// advances by 9 bytes.
					int bitoffset = 0;
					startDecodingTimeStamp = (int)ToolsClass.ReadBits(buffer, offset, ref bitoffset, timeStampLength);
					startCompositionTimeStamp = (int)ToolsClass.ReadBits(buffer, offset, ref bitoffset, timeStampLength);
					offset += (int)Math.Ceiling((double)bitoffset / 8);
				}
			}
			else
			{
				// With a predefined setting, no OCR byte is read.
				return;
			}
			// Top bit is the OCR stream flag; the low seven bits are kept as reserved. A two-byte
			// OCR ID follows only when the flag is set.
			OCRstreamFlag = ((buffer[offset] & 0x80) >> 7) == 1;
			reserved = (byte)(buffer[offset++] & 0x7F);
			if (OCRstreamFlag)
			{
				OCR_ES_Id = (short)ToolsClass.ReadBytes(buffer, ref offset, 2);
			}
		}

		public MPEG4SLConfigDescriptor()
			: base(6)
		{
            predefined = 0x02;
            // The length is set to 1, covering only the predefined byte.
            length = 1;
            
		}

		public override byte[] ToByteArray()
		{
			byte[] buf = base.ToByteArray();
			// The buffer is sized by length, so any bytes past the predefined one are zero.
			byte[] buffer = new byte[this.length];
			int offset = 0;
			buffer[offset++] = predefined;

			using (MemoryStream stream = new MemoryStream())
			{
				stream.Write(buf, 0, buf.Length);
				stream.Write(buffer, 0, buffer.Length);
				return stream.ToArray();
			}
		}
	}
}
