/*
 * Sequential, byte-packed class describing a frame header: flag bytes, a payload byte count and a
 * timestamp.
 */
using System;
using System.Runtime.InteropServices;
using Peldatro.DirectShowFilterInterfaces;

namespace Peldatro.DirectShowFilter
{
    using UINT = UInt32;
    using USHORT = UInt16;
    using BYTE = Byte;

	/// <summary>
	/// With Pack = 1 no padding is inserted, so the marshalled size is 2 + 1 + 1 + 4 + 4 = 12
	/// bytes.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 1)]
    public class HV_FRAME_HEAD
	{
        public USHORT     zeroFlag;
        public BYTE        oneFlag;
        public BYTE        streamFlag;
        public UINT       nByteNum;        
        public UINT       nTimestamp;

  

	}

  

}
