/*
 * Two fixed-layout header structs, one for video and one for audio, each hold a version, a length,
 * the per-stream frame info and a timestamp between a start flag and an end flag. CheckExtFlag on
 * either struct tests both flags against the constants in b900Constant.
 */
using System;
using Peldatro.BSeries.CamSettings;
using Peldatro.DirectShowFilterInterfaces;

namespace Peldatro.DirectShowFilter
{
    using UINT = UInt32;
    using USHORT = UInt16;
    using BYTE = Byte;

	public struct EXT_FRAME_VIDEO_HEAD
	{
        public UInt32 nStartFlag;
        public UInt16 nVer;
        public UInt16 nLength;
        public EXT_FRAME_VIDEO szFrameInfo;
        public UInt32 nTimestamp;
        public UInt32 nEndFlag;

        /// <summary>
        /// True only when both markers match. A header whose start flag matches but whose end flag
        /// does not is still rejected.
        /// </summary>
        public bool CheckExtFlag()
        {
            return ((nStartFlag == b900Constant.HH_EXT_HEAD_FLAG) &&
                (nEndFlag == b900Constant.HH_EXT_TAIL_FLAG));


        }
    }
  	
	public struct EXT_FRAME_AUDIO_HEAD
	{
        public UInt32 nStartFlag;
        public UInt16 nVer;
        public UInt16 nLength;
        public EXT_FRAME_AUDIO szFrameInfo;
        public UInt32 nTimestamp;
        public UInt32 nEndFlag;

        public bool CheckExtFlag()
        {
            return ((nStartFlag == b900Constant.HH_EXT_HEAD_FLAG) &&
                (nEndFlag == b900Constant.HH_EXT_TAIL_FLAG));


        }

    }
  	
}
