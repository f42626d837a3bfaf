using System;
using System.Runtime.InteropServices;

namespace Peldatro.CameraStream
{
    /// <summary>
    /// A player queue frame: a copy of a received frame kept in unmanaged memory that is reused
    /// for the next frame and only grows.
    /// </summary>
    public class CoreFrame : BaseFrame
    {
        private int capacity;

        public void Fill(BaseFrame frame)
        {
            type = frame.Type;
            frameTime = frame.FrameTime;
            timeStamp = frame.TimeStamp;
            RatioTimestamp = frame.RatioTimestamp;
            videoFormat = frame.VideoFormat;
            EncodingType = frame.EncodingType;
            Stride = frame.Stride;
            length = frame.Length;
            if (contentPtr == IntPtr.Zero || capacity < length)
            {
                if (contentPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(contentPtr);
                capacity = Math.Max(length, 1);
                contentPtr = Marshal.AllocHGlobal(capacity);
            }
            IntPtr source = frame.ContentPtr;
            if (source != IntPtr.Zero)
                unsafe { Buffer.MemoryCopy(source.ToPointer(), contentPtr.ToPointer(), capacity, length); }
            else if (length > 0)
                Marshal.Copy(frame.Content, 0, contentPtr, length);
            isByteArrValid = false;
        }
    }
}
