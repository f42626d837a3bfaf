/*
 * Sequential class for a file header: a magic value, major and minor type bytes for video and
 * audio, and eight reserved bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Peldatro.DirectShowFilter
{
    using UINT = UInt32;
    using USHORT = UInt16;
    using BYTE = Byte;

	[StructLayoutAttribute(LayoutKind.Sequential)]
    public class MP6_FILE_HEAD
	{
        public UINT   magicFlag;
        public byte majorVideoType;
        public byte minorVideoType;
        public byte majorAudioType;
        public byte minorAudioType;
        /// <summary>
        /// The reserved array must hold exactly 8 bytes when marshalled, which gives 4 + 4 + 8 = 16
        /// bytes in all.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public BYTE [] reserved;
	}
	
	
}
