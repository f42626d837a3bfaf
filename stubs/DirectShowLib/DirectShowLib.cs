// Stand-in for DirectShow.NET (DirectShowLib), the managed interop for Windows' DirectShow media host:
// only the members this product calls. The data classes keep DirectShowLib's layouts (they are real,
// portable data); the interfaces are plain, and the graph and its filters (DirectShowLib.Graph.cs) are managed.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class WaveFormatEx
    {
        public short wFormatTag;
        public short nChannels;
        public int nSamplesPerSec;
        public int nAvgBytesPerSec;
        public short nBlockAlign;
        public short wBitsPerSample;
        public short cbSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        [MarshalAs(UnmanagedType.Bool)] public bool fixedSizeSamples;
        [MarshalAs(UnmanagedType.Bool)] public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public IntPtr unkPtr;
        public int formatSize;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DsRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public DsRect SrcRect;
        public DsRect TargetRect;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader = new BitmapInfoHeader();
    }

    [StructLayout(LayoutKind.Sequential)]
    public class AllocatorProperties
    {
        public int cBuffers;
        public int cbBuffer;
        public int cbAlign;
        public int cbPrefix;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class DsLong
    {
        /// <summary>
        /// Only the constructor is kept, so the value can never be read back here; DirectShowLib's
        /// DsLong also offers ToInt64 and FromInt64.
        /// </summary>
        private long value;

        public DsLong(long value)
        {
            this.value = value;
        }
    }

    /// <summary>
    /// No members are declared here, whereas DirectShowLib's QualityMessageType has Famine and
    /// Flood, so Quality.Type can hold only 0 or a cast number.
    /// </summary>
    public enum QualityMessageType
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Quality
    {
        public QualityMessageType Type;
        public int Proportion;
        public long Late;
        public long TimeStamp;
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid(0x73646976, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xaa, 0x00, 0x38, 0x9b, 0x71);
        public static readonly Guid Audio = new Guid(0x73647561, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xaa, 0x00, 0x38, 0x9b, 0x71);
    }

    public static class MediaSubType
    {
        public static readonly Guid H264 = new Guid(0x34363248, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xaa, 0x00, 0x38, 0x9b, 0x71);
        public static readonly Guid MJPG = new Guid(0x47504a4d, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xaa, 0x00, 0x38, 0x9b, 0x71);
        public static readonly Guid YV12 = new Guid(0x32315659, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xaa, 0x00, 0x38, 0x9b, 0x71);
        public static readonly Guid RGB24 = new Guid(0xe436eb7d, 0x524f, 0x11ce, 0x9f, 0x53, 0x00, 0x20, 0xaf, 0x0b, 0xa7, 0x70);
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid(0x05589f80, 0xc356, 0x11ce, 0xbf, 0x01, 0x00, 0xaa, 0x00, 0x55, 0x59, 0x5a);
        public static readonly Guid WaveEx = new Guid(0x05589f81, 0xc356, 0x11ce, 0xbf, 0x01, 0x00, 0xaa, 0x00, 0x55, 0x59, 0x5a);
    }

    public enum FilterState
    {
        Stopped,
        Paused,
        Running
    }

    public enum PinDirection
    {
        Input,
        Output
    }

    [Flags]
    public enum AMSeekingSeekingCapabilities
    {
        CanSeekAbsolute = 0x1,
        CanSeekForwards = 0x2,
        CanSeekBackwards = 0x4,
        CanGetCurrentPos = 0x8,
        CanGetStopPos = 0x10,
        CanGetDuration = 0x20
    }

    [Flags]
    public enum AMSeekingSeekingFlags
    {
        AbsolutePositioning = 0x1,
        PositioningBitsMask = 0x3
    }

    public interface IBaseFilter
    {
        int EnumPins(out IEnumPins ppEnum);
    }

    public interface IPin
    {
        int ConnectedTo(out IPin ppPin);
        int QueryDirection(out PinDirection pPinDir);
        int EnumMediaTypes(out IEnumMediaTypes ppEnum);
    }

    public interface IEnumPins
    {
        int Next(int cPins, IPin[] ppPins, IntPtr pcFetched);
    }

    public interface IEnumMediaTypes
    {
        int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched);
    }

    public interface IGraphBuilder
    {
        int AddFilter(IBaseFilter pFilter, string pName);
        int Connect(IPin ppinOut, IPin ppinIn);
        int Render(IPin ppinOut);
        int AddSourceFilter(string lpcwstrFileName, string lpcwstrFilterName, out IBaseFilter ppFilter);
    }

    public interface IMediaSample
    {
        int GetPointer(out IntPtr ppBuffer);
        int GetSize();
        int SetTime(DsLong pTimeStart, DsLong pTimeEnd);
        int SetSyncPoint(bool bIsSyncPoint);
        int GetActualDataLength();
        int SetActualDataLength(int len);
    }

    public interface IMemAllocator
    {
        int SetProperties(AllocatorProperties pRequest, AllocatorProperties pActual);
    }

    public interface IMediaPosition
    {
        int get_Duration(out double pLength);
        int put_CurrentPosition(double llTime);
        int get_CurrentPosition(out double pllTime);
    }

    public interface IMediaSeeking
    {
        int SetRate(double dRate);
    }

    public interface IVideoFrameStep
    {
        int Step(int dwFrames, object pStepObject);
        int CanStep(int bMultiple, object pStepObject);
    }

    public interface IBasicVideo
    {
        int get_AvgTimePerFrame(out double pAvgTimePerFrame);
        int GetVideoSize(out int pWidth, out int pHeight);
    }

    public interface ISampleGrabber
    {
        int SetMediaType(AMMediaType pType);
        int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
        int GetConnectedMediaType(AMMediaType pType);
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double SampleTime, IMediaSample pSample);
        int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
    }

    public static class DsUtils
    {
        /// <summary>Frees the format block and the IUnknown a media type holds.</summary>
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType == null)
            {
                return;
            }
            if (mediaType.formatSize != 0 && mediaType.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
            }
            if (mediaType.unkPtr != IntPtr.Zero)
            {
                Marshal.Release(mediaType.unkPtr);
            }
            mediaType.formatSize = 0;
            mediaType.formatPtr = IntPtr.Zero;
            mediaType.unkPtr = IntPtr.Zero;
        }
    }

    public static class DsFindPin
    {
        /// <summary>The iIndex-th pin of the filter with the given direction, or null.</summary>
        public static IPin ByDirection(IBaseFilter vSource, PinDirection vDir, int iIndex)
        {
            IEnumPins enumPins;
            IPin[] pins = new IPin[1];
            // A failing EnumPins gives null here, and below a pin whose QueryDirection fails is
            // skipped. DirectShowLib's ByDirection throws for either failed HRESULT, and it also
            // releases every pin it passes over and the enumerator, which this loop does not.
            if (vSource == null || vSource.EnumPins(out enumPins) != 0)
            {
                return null;
            }
            while (enumPins.Next(1, pins, IntPtr.Zero) == 0)
            {
                PinDirection direction;
                if (pins[0].QueryDirection(out direction) == 0 && direction == vDir && iIndex-- == 0)
                {
                    return pins[0];
                }
            }
            return null;
        }
    }
}
