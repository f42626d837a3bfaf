using System;
using System.Runtime.InteropServices;

namespace Peldatro.AudioVideoFormats.MP3
{
	public abstract class MP3Core
	{
		#region [  Methods  ]

		public static int GetUnitSamples(IntPtr framePtr, int frameLength = 0, byte[] extraData = null)
		{
			if (framePtr == IntPtr.Zero || frameLength < 4)
				return 0;

			byte[] header = new byte[4];
			Marshal.Copy(framePtr, header, 0, 4);
			return GetUnitSamples(header, 4, 0, extraData);
		}

		/// <summary>
		/// Samples in one frame by its MPEG audio header: Layer I 384, Layer II 1152, Layer III
		/// 1152 for MPEG-1 and 576 for MPEG-2/2.5; 0 without a frame sync.
		/// </summary>
		public static int GetUnitSamples(byte[] frameContent, int frameLength = 0, int offset = 0, byte[] extraData = null)
		{
			if (frameContent == null || frameLength - offset < 4 || frameContent[offset] != 0xFF || (frameContent[offset + 1] & 0xE0) != 0xE0)
				return 0;

			int version = (frameContent[offset + 1] >> 3) & 0x03;
			switch ((frameContent[offset + 1] >> 1) & 0x03)
			{
				case 3:
					return 384;
				case 2:
					return 1152;
				case 1:
					return version == 3 ? 1152 : 576;
				default:
					return 0;
			}
		}

		#endregion
	}
}
