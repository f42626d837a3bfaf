/*
 * Frames of the B-series stream take their kind from streamFlag unless a kind was set explicitly,
 * and own an unmanaged HHAV_INFO block through pHHAV_INFO. Clone hands the copy a zero pointer, so
 * only the original frees that block. Dispose runs the base dispose first, then frees the block
 * with Marshal.FreeHGlobal, so it must come from Marshal.AllocHGlobal.
 */
using System;
using System.Runtime.InteropServices;
using Peldatro.CameraStream;
using VideoSource;

namespace b900Cam
{
    /// <summary>
    /// A frame of the B-series SDK stream: HV_FRAME_HEAD and data in ContentPtr, the device's HHAV_INFO in pHHAV_INFO.
    /// Its kind follows the head's streamFlag (12 or 14 I, 11 P, 13 audio).
    /// </summary>
    public class b900Frame : BaseFrame
    {
        public ENCODE_VIDEO_TYPE videoType;
        public int streamFlag;
        public IntPtr pHHAV_INFO = IntPtr.Zero;

        public override FrameType Type
        {
            get
            {
                // A kind other than Unknown, stored through the setter, overrides streamFlag.
                if (type != FrameType.Unknown)
                    return type;
                switch (streamFlag)
                {
                    case constant.FRAME_FLAG_VI:
                    case constant.FRAME_FLAG_VIA:
                        return FrameType.Video_I;
                    case constant.FRAME_FLAG_VP:
                        return FrameType.Video_P;
                    case constant.FRAME_FLAG_A:
                        return FrameType.Audio;
                }
                // Any other flag reads as Unknown.
                return FrameType.Unknown;
            }
            set { type = value; }
        }

        public override object Clone()
        {
            b900Frame copy = (b900Frame)base.Clone();
            // Sharing the pointer would make both frames free the same block when disposed.
            copy.pHHAV_INFO = IntPtr.Zero;
            return copy;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (pHHAV_INFO != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pHHAV_INFO);
                // Zeroing it makes a second Dispose skip the free.
                pHHAV_INFO = IntPtr.Zero;
            }
        }
    }
}
