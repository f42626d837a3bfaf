/*
 * Holds FOURCC integer codes for the recognised video compressions, each computed once at type
 * initialisation by ToolsClass.MmioStringToFOURCC from its four-character tag; H.265 uses the tag
 * HEVC.
 */
using VideoSource;

namespace Peldatro.AudioVideoFormats
{
	public abstract class Formats
	{
		#region [  Methods  ]

		public static int FOURCC_XVID = ToolsClass.MmioStringToFOURCC("XVID");
		public static int FOURCC_H264 = ToolsClass.MmioStringToFOURCC("H264");
		public static int FOURCC_H265 = ToolsClass.MmioStringToFOURCC("HEVC");
		public static int FOURCC_MJPG = ToolsClass.MmioStringToFOURCC("MJPG");
		public static int FOURCC_JPEG = ToolsClass.MmioStringToFOURCC("JPEG");
		public static int FOURCC_WMV1 = ToolsClass.MmioStringToFOURCC("WMV1");
		public static int FOURCC_WVC1 = ToolsClass.MmioStringToFOURCC("WVC1");
		public static int FOURCC_H263 = ToolsClass.MmioStringToFOURCC("H263");


		#endregion
	}
}
