/*
 * Sequential-layout struct pairing an unmanaged pointer to frame content with its length, keeping
 * the length field first in memory for interop.
 */
using System;
using System.Runtime.InteropServices;

namespace Peldatro.FFmpegWrapper
{
    [StructLayout(LayoutKind.Sequential)]
    public struct FrameData
    {
        public int content_length;
        public IntPtr content_ptr;

        public FrameData(IntPtr ptr, int length)
        {
            content_ptr = ptr;
            content_length = length;
        }
    }
}
