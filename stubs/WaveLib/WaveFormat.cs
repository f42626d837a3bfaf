// Stand-in for WaveLib (the waveIn/waveOut wrapper): its WAVEFORMATEX class, the only member this product calls.
using System.Runtime.InteropServices;

namespace WaveLib
{
    [StructLayout(LayoutKind.Sequential)]
    public class WaveFormat
    {
        public short wFormatTag;
        public short nChannels;
        public int nSamplesPerSec;
        public int nAvgBytesPerSec;
        public short nBlockAlign;
        public short wBitsPerSample;
        public short cbSize;
    }
}
