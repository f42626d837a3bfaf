using System;
using System.Runtime.InteropServices;
using DirectShowLib;
using Peldatro.CameraStream;
using Peldatro.FFmpegWrapper;
using VideoSource;

namespace Peldatro.DirectDraw
{
    /// <summary>
    /// A decoded frame with its own copy of the picture: video in unmanaged planes (Content_Ptr,
    /// Content_Linesize), audio in Content. The buffers only grow, so pooled frames are reused.
    /// </summary>
    public class DecodedFrame : IDisposable
    {
        public VideoResolution srcResolution = new VideoResolution(0, 0);
        public VideoResolution dstResolution = new VideoResolution(0, 0);
        public DateTime frameTime;
        public string ip;
        public string deviceName;
        public int channel;
        public FFmpeg52.PixelFormat pixelFormat;
        public bool isExtraordinary;
        public WaveFormatEx waveFormatEx;

        public short StreamId { get; set; }
        public VideoResolution OverlayResolution { get; set; }

        private IntPtr[] content_ptr = { IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero };
        private int[] content_linesize = new int[4];
        private int[] capacity = new int[4];
        private byte[] content = new byte[0];
        private int dataSize;

        public IntPtr[] Content_Ptr { get { return content_ptr; } }
        public int[] Content_Linesize { get { return content_linesize; } }
        public byte[] Content { get { return content; } }

        /// <summary>
        /// Bytes of the frame held; setting it makes room for that many bytes in Content.
        /// </summary>
        public int DataSize
        {
            get { return dataSize; }
            set
            {
                if (content.Length < value)
                    content = new byte[value];
                dataSize = value;
            }
        }

        /// <summary>
        /// Copies a single-plane (packed RGB) frame.
        /// </summary>
        public void Fill(IntPtr data, int lineSize, int dataSize)
        {
            CopyPlane(0, data, dataSize);
            content_linesize[0] = lineSize;
            this.dataSize = dataSize;
        }

        /// <summary>
        /// Copies a planar frame: plane 0 full height, the chroma planes half height (YUV 4:2:0).
        /// </summary>
        public void Fill(IntPtr[] data, int[] lineSize, int videoHeight)
        {
            int size = 0;
            for (int i = 0; i < content_ptr.Length && i < data.Length; i++)
            {
                int planeSize = lineSize[i] * ((i == 0) ? videoHeight : videoHeight / 2);
                if (data[i] != IntPtr.Zero && planeSize > 0)
                    CopyPlane(i, data[i], planeSize);
                content_linesize[i] = lineSize[i];
                size += planeSize;
            }
            dataSize = size;
        }

        private unsafe void CopyPlane(int plane, IntPtr source, int size)
        {
            if (capacity[plane] < size)
            {
                if (content_ptr[plane] != IntPtr.Zero)
                    Marshal.FreeHGlobal(content_ptr[plane]);
                content_ptr[plane] = Marshal.AllocHGlobal(size);
                capacity[plane] = size;
            }
            Buffer.MemoryCopy((void*)source, (void*)content_ptr[plane], capacity[plane], size);
        }

        public void Dispose()
        {
            for (int i = 0; i < content_ptr.Length; i++)
            {
                if (content_ptr[i] != IntPtr.Zero)
                    Marshal.FreeHGlobal(content_ptr[i]);
                content_ptr[i] = IntPtr.Zero;
                content_linesize[i] = 0;
                capacity[i] = 0;
            }
            dataSize = 0;
        }
    }

    /// <summary>
    /// What is known of the last frame a decoder handled, for the statistic window.
    /// </summary>
    public class DecodedFrameDescription
    {
        public string fileName;
        public DateTime frameTime;
        public FrameType type;
        public VideoResolution resolution;
        public VideoResolution dstResolution = new VideoResolution(0, 0);
        public FFmpeg52.PixelFormat pixelFormat;
        public bool decodeSuccess;

        public VideoResolution OverlayResolution { get; set; }
    }

    /// <summary>
    /// Count and durations (seconds) of one kind of operation.
    /// </summary>
    public class OperationStatistic
    {
        public long count;
        public double totalDuration;
        public double minDuration = double.MaxValue;
        public double maxDuration;

        public virtual void Reset()
        {
            count = 0;
            totalDuration = 0;
            minDuration = double.MaxValue;
            maxDuration = 0;
        }
    }

    /// <summary>
    /// Video decoding statistic with the last decoded frame and the decoded frames dropped
    /// before they were shown.
    /// </summary>
    public class DecodingControl : OperationStatistic
    {
        public DecodedFrameDescription lastDecodedVideoFrame = new DecodedFrameDescription();
        public long decodedVideoFrameRemoveTotal;

        public override void Reset()
        {
            base.Reset();
            lastDecodedVideoFrame = new DecodedFrameDescription();
            decodedVideoFrameRemoveTotal = 0;
        }
    }
}
