using System;
using VideoSource;

namespace Peldatro.AudioVideoFormats.AAC
{
	public abstract class AACCore
	{
		#region [  Variables  ]

		/// <summary>
		/// A silent AAC LC mono raw frame: one channel element with no scale factor bands, then
		/// the end element.
		/// </summary>
		private static readonly byte[] silentFrame = { 0x01, 0x40, 0x20, 0x07 };

		#endregion

		#region [  Methods  ]

		/// <summary>
		/// Reads the AudioSpecificConfig (ISO/IEC 14496-3 1.6.2.1) and returns the samples in one
		/// frame: 960 when frameLengthFlag is set, else 1024.
		/// </summary>
		public static int ParseExtraData(byte[] extraData)
		{
			if (extraData == null || extraData.Length < 2)
				return 1024;

			int bitOffset = 0;
			int objectType = (int)ToolsClass.ReadBits(extraData, 0, ref bitOffset, 5);
			if (objectType == 31)
				objectType = 32 + (int)ToolsClass.ReadBits(extraData, 0, ref bitOffset, 6);
			/// samplingFrequencyIndex, 0x0F is followed by the 24-bit frequency
			if (ToolsClass.ReadBits(extraData, 0, ref bitOffset, 4) == 0x0F)
				bitOffset += 24;
			/// channelConfiguration
			bitOffset += 4;
			if (bitOffset >= extraData.Length * 8)
				return 1024;
			/// GASpecificConfig frameLengthFlag
			return ToolsClass.ReadBits(extraData, 0, ref bitOffset, 1) == 1 ? 960 : 1024;
		}

		/// <summary>
		/// Reads the window_sequence of the first channel element of a raw frame (an ADTS header
		/// in front is skipped).
		/// </summary>
		public static WindowSequence ParseFrame(byte[] frame, int length, object codecSpecific = null)
		{
			int byteOffset = 0;
			if (length > 7 && frame[0] == 0xFF && (frame[1] & 0xF0) == 0xF0)
				byteOffset = (frame[1] & 0x01) == 1 ? 7 : 9;

			int bitOffset = 0;
			int element = (int)ToolsClass.ReadBits(frame, byteOffset, ref bitOffset, 3);
			/// element_instance_tag
			bitOffset += 4;
			/// SCE: global_gain before ics_info; CPE: common_window
			bitOffset += element == 1 ? 1 : 8;
			/// ics_reserved_bit
			bitOffset += 1;
			return (WindowSequence)ToolsClass.ReadBits(frame, byteOffset, ref bitOffset, 2);
		}

		public static int GetUnitSamples(IntPtr framePtr, int frameLength = 0, byte[] extraData = null)
		{
			return ParseExtraData(extraData);
		}

		public static int GetUnitSamples(byte[] frameContent, int frameLength = 0, int offset = 0, byte[] extraData = null)
		{
			return ParseExtraData(extraData);
		}

		/// <summary>
		/// Puts a silent frame into buffer at offset; returns the index of its last byte, or
		/// offset when it does not fit.
		/// </summary>
		public static int FillEmptyFrame(byte[] buffer, int length, int offset = -1)
		{
			int index = offset > -1 ? offset : 0;
			if (index + silentFrame.Length > Math.Min(length, buffer.Length))
				return offset;

			Buffer.BlockCopy(silentFrame, 0, buffer, index, silentFrame.Length);
			return index + silentFrame.Length - 1;
		}

		#endregion
	}
}
