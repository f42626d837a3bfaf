/*
 * Integer constants for frame flags, decoder output formats and the header and tail markers of the
 * extended frame headers.
 */
using System;
using Peldatro.DirectShowFilterInterfaces;

namespace Peldatro.DirectShowFilter
{
    using UINT = UInt32;
    using USHORT = UInt16;
    using BYTE = Byte;

	class b900Constant
    {
        public const int FRAME_FLAG_VP = 11;
        public const int FRAME_FLAG_VI = 14;
        public const int FRAME_FLAG_A = 13;
        public const int FRAME_FLAG_VIA = 12;

        public const int HH5KDECODER_YUV_422 = 1;
        public const int HH5KDECODER_YUV_420 = 2;
        public const int HH5KDECODER_RGB_024 = 3;

        /// <summary>
        /// These two marker values are what CheckExtFlag in the EXT_FRAME header structs compares
        /// against.
        /// </summary>
        public const int HH_EXT_HEAD_FLAG = 101124105;
        public const int HH_EXT_TAIL_FLAG = 168496141;
    }
}
