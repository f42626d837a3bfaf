using System;
using System.Runtime.InteropServices;
using VideoSource;

namespace Peldatro.CameraStream
{
    /// <summary>
    /// One audio or video frame: its descriptor and its data, held either in a managed array
    /// (isByteArrValid) or in unmanaged memory the frame owns (contentPtr).
    /// </summary>
    public class BaseFrame : ICloneable, IDisposable
    {
        public static readonly byte[] h264FirstNalStartCode = { 0x00, 0x00, 0x00, 0x01 };
        public static readonly byte[] h264NextNalStartCode = { 0x00, 0x00, 0x01 };
        public static readonly byte[] mpeg4_start_code = { 0x00, 0x00, 0x01 };
        public static readonly byte[] mpeg4_vop_start_code = { 0x00, 0x00, 0x01, 0xB6 };
        public const byte mpeg4_video_object_layer_start_code_low_bound = 0x20;
        public const byte mpeg4_video_object_layer_start_code_high_bound = 0x2F;

        protected FrameType type = FrameType.Unknown;
        protected DateTime frameTime;
        protected uint timeStamp;
        protected byte[] content;
        protected IntPtr contentPtr = IntPtr.Zero;
        protected int length;
        protected bool isByteArrValid;
        protected StreamFormat videoFormat;

        public virtual FrameType Type
        {
            get { return type; }
            set { type = value; }
        }

        public virtual DateTime FrameTime
        {
            get { return frameTime; }
            set { frameTime = value; }
        }

        public uint TimeStamp
        {
            get { return timeStamp; }
            set { timeStamp = value; }
        }

        public float? RatioTimestamp { get; set; }

        public virtual StreamFormat VideoFormat
        {
            get { return videoFormat; }
            set { videoFormat = value; }
        }

        public StreamFormat EncodingType { get; set; }

        public virtual int Stride { get; set; }

        /// <summary>
        /// How many times the frame was handed out of a frame buffer.
        /// </summary>
        public int IsProcessed { get; set; }

        public bool SemaphoreSet { get; set; }

        public virtual bool IsVideo
        {
            get { return Type == FrameType.Video || Type == FrameType.Video_I || Type == FrameType.Video_P || Type == FrameType.Video_B || Type == FrameType.Video_S; }
        }

        public virtual bool IsAudio
        {
            get { return Type == FrameType.Audio; }
        }

        /// <summary>
        /// Data held in unmanaged memory is copied into the managed array on each read.
        /// </summary>
        public virtual byte[] Content
        {
            get
            {
                if (!isByteArrValid && contentPtr != IntPtr.Zero)
                {
                    if (content == null || content.Length < length)
                        content = new byte[length];
                    Marshal.Copy(contentPtr, content, 0, length);
                }
                return content;
            }
            set
            {
                content = value;
                isByteArrValid = true;
            }
        }

        /// <summary>
        /// Zero while the data is in the managed array.
        /// </summary>
        public virtual IntPtr ContentPtr
        {
            get { return isByteArrValid ? IntPtr.Zero : contentPtr; }
            set
            {
                contentPtr = value;
                isByteArrValid = false;
            }
        }

        public virtual int Length
        {
            get { return length; }
            set { length = value; }
        }

        /// <summary>
        /// Copies the descriptor and the data; the copy holds its data in a managed array.
        /// </summary>
        public virtual void CopyTo(BaseFrame destFrame)
        {
            byte[] data = Content;
            destFrame.type = Type;
            destFrame.frameTime = FrameTime;
            destFrame.timeStamp = timeStamp;
            destFrame.RatioTimestamp = RatioTimestamp;
            destFrame.videoFormat = VideoFormat;
            destFrame.EncodingType = EncodingType;
            destFrame.Stride = Stride;
            if (destFrame.content == null || destFrame.content.Length < length)
                destFrame.content = new byte[length];
            if (length > 0)
                Buffer.BlockCopy(data, 0, destFrame.content, 0, length);
            destFrame.length = length;
            destFrame.isByteArrValid = true;
        }

        public virtual object Clone()
        {
            BaseFrame copy = (BaseFrame)MemberwiseClone();
            copy.content = null;
            copy.contentPtr = IntPtr.Zero;
            CopyTo(copy);
            return copy;
        }

        public virtual void Dispose()
        {
            if (contentPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(contentPtr);
                contentPtr = IntPtr.Zero;
            }
            content = null;
            length = 0;
            isByteArrValid = true;
        }

        /// <summary>
        /// Type of an Annex B H.264 frame: IDR slice gives I; another slice gives I, P or B by its
        /// slice_type; a frame with only SPS/PPS gives Video_Head.
        /// </summary>
        public static FrameType GetH264FrameType(byte[] buffer, int length)
        {
            bool hasParameterSets = false;
            int nal = ToolsClass.Find(buffer, h264NextNalStartCode, 0, length);
            while (nal > -1)
            {
                int pos = nal + h264NextNalStartCode.Length;
                if (pos >= length)
                    break;
                int nalUnitType = buffer[pos] & 0x1F;
                if (nalUnitType == 5)
                    return FrameType.Video_I;
                if (nalUnitType == 1 && pos + 1 < length)
                {
                    int bitOffset = 0;
                    // first_mb_in_slice, then slice_type (0 P, 1 B, 2 I, 3 SP, 4 SI; +5 the same).
                    ToolsClass.Exp_Golomb_Coded_Value(buffer, pos + 1, ref bitOffset);
                    switch ((int)ToolsClass.Exp_Golomb_Coded_Value(buffer, pos + 1, ref bitOffset) % 5)
                    {
                        case 0:
                        case 3:
                            return FrameType.Video_P;
                        case 1:
                            return FrameType.Video_B;
                        default:
                            return FrameType.Video_I;
                    }
                }
                if (nalUnitType == 7 || nalUnitType == 8)
                    hasParameterSets = true;
                nal = ToolsClass.Find(buffer, h264NextNalStartCode, pos, length - pos);
            }
            return hasParameterSets ? FrameType.Video_Head : FrameType.Unknown;
        }

        /// <summary>
        /// Type of an MPEG-4 Part 2 frame by the vop_coding_type of its first VOP.
        /// </summary>
        public static FrameType GetMpeg4FrameType(byte[] buffer, int length)
        {
            int vop = ToolsClass.Find(buffer, mpeg4_vop_start_code, 0, length);
            if (vop > -1 && vop + mpeg4_vop_start_code.Length < length)
            {
                switch (buffer[vop + mpeg4_vop_start_code.Length] >> 6)
                {
                    case 0: return FrameType.Video_I;
                    case 1: return FrameType.Video_P;
                    case 2: return FrameType.Video_B;
                    default: return FrameType.Video_S;
                }
            }
            return FrameType.Unknown;
        }
    }
}
