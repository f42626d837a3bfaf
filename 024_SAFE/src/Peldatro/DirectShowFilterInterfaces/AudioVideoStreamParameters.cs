using System.Runtime.InteropServices;

namespace Peldatro.DirectShowFilterInterfaces
{
    /// <summary>
    /// The video and audio format of a stream, passed by pointer to the frame source filter.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AudioVideoStreamParameters
    {
        public int videoWidth;
        public int videoHeight;
        public int videoBitCount;
        public int videoCompression;
        public int videoFrameRate;

        public int audioFormatTag;
        public int audioChannels;
        public int audioSamplesPerSec;
        public int audioBitsPerSample;
    }
}
