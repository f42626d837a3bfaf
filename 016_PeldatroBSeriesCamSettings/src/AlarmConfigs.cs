/*
 * Defines fixed-layout structs that mirror native motion-detection and video-mask configuration
 * blocks. Marshal copies them to and from unmanaged memory field by field, in declaration order.
 * Each ByValArray field needs an array of exactly SizeConst elements.
 */
using System;
using System.Runtime.InteropServices;

namespace Peldatro.BSeries.CamSettings
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct VIDEOMOTION_CONFIG_NEW
    {
        public Int32 dwSize;
        public Int32 DetectLevel;
        public Int32 DetectOpen;
        /// <summary>
        /// With default alignment the three Int32 fields take offsets 0 to 11, so the nine
        /// AREA_RECT entries start at offset 12. They are followed by two schedule tables of eight
        /// entries each.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 9)]
        public AREA_RECT[] DetectArea;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 8)]
        public TIME_SEGMENT_NEW[] tSchTable1;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 8)]
        public TIME_SEGMENT_NEW[] tSchTable2;
        public ALARM_LINKAGE stAlarmLink;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] reseved;
    }


    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct VIDEOMASK_CONFIG
    {
        /// <summary>
        /// With Pack = 1, MaskArea follows MaskOpen at offset 1 with no padding, so the block is 1
        /// + 18 × 4 = 73 bytes.
        /// </summary>
        public byte MaskOpen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
        public Int32[] MaskArea;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct VIDEOMASK_CONFIG_NEW
    {
        public Byte MaskOpen;
        /// <summary>
        /// The three AA bytes fill the gap after MaskOpen, so MaskArea starts at offset 4 here.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Byte[] AA;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.Struct, SizeConst = 9)]
        public AREA_RECT[] MaskArea;
    }
}
