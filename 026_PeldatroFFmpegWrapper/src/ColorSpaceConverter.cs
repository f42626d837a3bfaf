/*
 * Converts video frames between FFmpeg pixel formats and resolutions using a libswscale context,
 * together with two unmanaged AVFrame structures and their backing HGlobal buffers. The
 * constructor builds everything for a same-size conversion. InitSwsScale rebuilds the context when
 * the formats or sizes change, and only grows the buffers. The three ConvertFrame overloads feed
 * source data into the source frame in different ways: by pointer, by copying a managed array, or
 * as separate planes. Each then calls sws_scale into the destination frame. Every public operation
 * and Dispose takes a lock on the isDisposed box and returns early once it is true.
 */
using System;
using DirectShowLib;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using VideoSource;
using Peldatro.DirectShowFilterInterfaces;
using System.Threading;

namespace Peldatro.FFmpegWrapper
{
    public class ColorSpaceConverter : IDisposable
    {
        public static long createdColorSpaceConverterCounter = 0;
        public static long disposedColorSpaceConverterCounter = 0;

        /// <summary>
        /// Stored as clones so that later changes to the caller's VideoResolution objects do not
        /// silently desynchronise these fields from the live sws context.
        /// </summary>
        protected VideoResolution srcResolution;
        public VideoResolution SrcResolution
        {
            get { return srcResolution; }
        }

        protected VideoResolution dstResolution;
        public VideoResolution DstResolution
        {
            get { return dstResolution; }
        }

        protected FFmpeg52.PixelFormat srcPixelFormat;
        public FFmpeg52.PixelFormat SrcPixelFormat
        {
            get { return srcPixelFormat; }
        }

        protected FFmpeg52.PixelFormat dstPixelFormat;
        public FFmpeg52.PixelFormat DstPixelFormat
        {
            get { return dstPixelFormat; }
        }

        /// <summary>
        /// Per-plane line sizes are read back from the AVFrame after avpicture_fill and passed to
        /// sws_scale; index 0 is the first (luma or packed) plane.
        /// </summary>
        protected int[] dstStride;
        public int Dst_Stride
        {
            get { return dstStride[0]; }
        }

        protected int[] srcStride;
        public int Src_Stride
        {
            get { return srcStride[0]; }
        }

        /// <summary>
        /// Uses only plane 0, so this is the packed size; for RGB24 at 640x480 the stride is 1920,
        /// which gives 921600.
        /// </summary>
        public int ResizedFrameSize
        {
            get { return dstStride[0] * dstResolution.Height; }
        }

        protected IntPtr scaleCtx_ptr = IntPtr.Zero;
        protected IntPtr srcFrame_ptr = IntPtr.Zero;
        protected IntPtr dstFrame_ptr = IntPtr.Zero;

        /// <summary>
        /// These hold the allocated byte counts, not the size of one frame, and InitSwsScale never
        /// lowers them.
        /// </summary>
        protected int srcBufferSize;
        protected int dstBufferSize;

        protected IntPtr srcBuffer_ptr = IntPtr.Zero;
        protected IntPtr dstBuffer_ptr = IntPtr.Zero;

        /// <summary>
        /// A boxed flag that also serves as the monitor for every lock in the class.
        /// </summary>
        protected object isDisposed = false;

        public ColorSpaceConverter(VideoResolution resolution, FFmpeg52.PixelFormat srcPixelFormat, FFmpeg52.PixelFormat dstPixelFormat)
        {
            this.srcResolution = (VideoResolution)resolution.Clone();
            this.dstResolution = (VideoResolution)resolution.Clone();
            this.srcPixelFormat = srcPixelFormat;
            this.dstPixelFormat = dstPixelFormat;
            // Rejects PIX_FMT_NONE and non-positive sizes before any unmanaged allocation happens,
            // so a throw here leaks nothing.
            if (srcPixelFormat == FFmpeg52.PixelFormat.PIX_FMT_NONE || dstPixelFormat == FFmpeg52.PixelFormat.PIX_FMT_NONE
                || srcResolution.Width <= 0 || srcResolution.Height <= 0 || dstResolution.Width <= 0 || dstResolution.Height <= 0)
            {
                throw new SwsScaleInitException(srcPixelFormat.ToString(), srcResolution, dstPixelFormat.ToString(), dstResolution);
            }
            scaleCtx_ptr = FFmpeg52.sws_getContext(srcResolution.Width, srcResolution.Height, (int)srcPixelFormat, dstResolution.Width, dstResolution.Height, (int)dstPixelFormat, 1, 
                IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

            srcFrame_ptr = FFmpeg52.avcodec_alloc_frame();
            // The buffer is twice avpicture_get_size; for YUV420P at 640x480 that is 460800 * 2 =
            // 921600 bytes, which also bounds the length accepted by the byte[] overload.
            srcBufferSize = FFmpeg52.avpicture_get_size((int)srcPixelFormat, srcResolution.Width, srcResolution.Height) * 2; 
            srcBuffer_ptr = Marshal.AllocHGlobal(srcBufferSize);
            FFmpeg52.avpicture_fill(srcFrame_ptr, srcBuffer_ptr, (int)srcPixelFormat, srcResolution.Width, srcResolution.Height);
            // The frame is copied out to a managed struct only to pick up the line sizes that
            // avpicture_fill computed.
            FFmpeg52.AVFrame _srcFrame = (FFmpeg52.AVFrame)Marshal.PtrToStructure(srcFrame_ptr, typeof(FFmpeg52.AVFrame));
            srcStride = _srcFrame.linesize;
            
            dstFrame_ptr = FFmpeg52.avcodec_alloc_frame();
            dstBufferSize = FFmpeg52.avpicture_get_size((int)dstPixelFormat, srcResolution.Width, srcResolution.Height) * 2; 
            dstBuffer_ptr = Marshal.AllocHGlobal(dstBufferSize);
            FFmpeg52.avpicture_fill(dstFrame_ptr, dstBuffer_ptr, (int)dstPixelFormat, dstResolution.Width, dstResolution.Height);
            FFmpeg52.AVFrame _dstFrame = (FFmpeg52.AVFrame)Marshal.PtrToStructure(dstFrame_ptr, typeof(FFmpeg52.AVFrame));
            dstStride = _dstFrame.linesize;
        }

        /// <summary>
        /// Changes only the output size and keeps the current output format and source settings.
        /// </summary>
        public virtual void InitSwsScale(VideoResolution dstResolution)
        {
            InitSwsScale(dstResolution, dstPixelFormat, srcResolution, srcPixelFormat);
        }

        public virtual void InitSwsScale(VideoResolution dstResolution, FFmpeg52.PixelFormat dstPixelFormat)
        {
            InitSwsScale(dstResolution, dstPixelFormat, srcResolution, srcPixelFormat);
        }

        /// <summary>
        /// Validation failures and native errors are both rethrown as SwsScaleInitException
        /// carrying the requested parameters; the exception thrown inside the try is itself wrapped
        /// once more by the catch below.
        /// </summary>
        public virtual void InitSwsScale(VideoResolution dstResolution, FFmpeg52.PixelFormat dstPixelFormat, VideoResolution srcResolution, FFmpeg52.PixelFormat srcPixelFormat)
        {
            try
            {
                // The fast path runs without the lock and leaves the context untouched when all
                // four settings equal the current ones.
                if (this.dstResolution == dstResolution && this.dstPixelFormat == dstPixelFormat
                    && this.srcResolution == srcResolution && this.srcPixelFormat == srcPixelFormat)
                {
                    return;
                }
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                    {
                        return;
                    }
                    if (srcPixelFormat == FFmpeg52.PixelFormat.PIX_FMT_NONE || dstPixelFormat == FFmpeg52.PixelFormat.PIX_FMT_NONE
                        || srcResolution.Width <= 0 || srcResolution.Height <= 0 || dstResolution.Width <= 0 || dstResolution.Height <= 0)
                    {
                        throw new SwsScaleInitException(srcPixelFormat.ToString(), srcResolution, dstPixelFormat.ToString(), dstResolution);
                    }
                    // The destination frame is refilled only when the output side changes, so the
                    // source buffer is not disturbed by a pure resize.
                    if (this.dstResolution != dstResolution || this.dstPixelFormat != dstPixelFormat)
                    {
                        int _dstBufferSize = FFmpeg52.avpicture_get_size((int)dstPixelFormat, dstResolution.Width, dstResolution.Height) * 2;
                        // Buffers only grow. Going from 1280x720 YUV420P (2764800 bytes doubled)
                        // down to 640x480 (921600) keeps the larger block and just re-points the
                        // frame at it.
                        if (_dstBufferSize > dstBufferSize)
                        {
                            if (dstBuffer_ptr != IntPtr.Zero)
                            {
                                Marshal.FreeHGlobal(dstBuffer_ptr);
                                dstBuffer_ptr = IntPtr.Zero;
                            }
                            dstBufferSize = _dstBufferSize;
                            dstBuffer_ptr = Marshal.AllocHGlobal(dstBufferSize);
                        }
                        FFmpeg52.avpicture_fill(dstFrame_ptr, dstBuffer_ptr, (int)dstPixelFormat, dstResolution.Width, dstResolution.Height);
                        FFmpeg52.AVFrame _dstFrame = (FFmpeg52.AVFrame)Marshal.PtrToStructure(dstFrame_ptr, typeof(FFmpeg52.AVFrame));
                        dstStride = _dstFrame.linesize;
                    }

                    if (this.srcResolution != srcResolution || this.srcPixelFormat != srcPixelFormat)
                    {
                        int _srcBufferSize = FFmpeg52.avpicture_get_size((int)srcPixelFormat, srcResolution.Width, srcResolution.Height) * 2;
                        if (_srcBufferSize > srcBufferSize)
                        {
                            if (srcBuffer_ptr != IntPtr.Zero)
                            {
                                Marshal.FreeHGlobal(srcBuffer_ptr);
                                srcBuffer_ptr = IntPtr.Zero;
                            }
                            srcBufferSize = _srcBufferSize;
                            srcBuffer_ptr = Marshal.AllocHGlobal(srcBufferSize);
                        }
                        FFmpeg52.avpicture_fill(srcFrame_ptr, srcBuffer_ptr, (int)srcPixelFormat, srcResolution.Width, srcResolution.Height);
                        FFmpeg52.AVFrame _srcFrame = (FFmpeg52.AVFrame)Marshal.PtrToStructure(srcFrame_ptr, typeof(FFmpeg52.AVFrame));
                        srcStride = _srcFrame.linesize;
                    }

                    // The new settings are recorded only after the buffers succeed. The context is
                    // then recreated because an sws context is fixed to the sizes and formats it
                    // was built with.
                    this.dstResolution = (VideoResolution)dstResolution.Clone();
                    this.dstPixelFormat = dstPixelFormat;
                    this.srcResolution = (VideoResolution)srcResolution.Clone();
                    this.srcPixelFormat = srcPixelFormat;
                    if (scaleCtx_ptr != IntPtr.Zero)
                    {
                        FFmpeg52.sws_freeContext(scaleCtx_ptr);
                    }
                    scaleCtx_ptr = FFmpeg52.sws_getContext(srcResolution.Width, srcResolution.Height, (int)srcPixelFormat, dstResolution.Width, dstResolution.Height, (int)dstPixelFormat, 1, 
                        IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                throw new SwsScaleInitException(srcPixelFormat.ToString(), srcResolution, dstPixelFormat.ToString(), dstResolution, ex);
            }
        }

        /// <summary>
        /// The attribute lets the catch below observe AccessViolationException from native code,
        /// which is reported as an FFmpegInternalException inside ColorSpaceConvertingException.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public IntPtr ConvertFrame(IntPtr content_ptr, int content_length)
        {
            try
            {
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                    {
                        return IntPtr.Zero;
                    }
                    // content_length is checked only for zero. The caller's memory must hold a
                    // full source frame, because avpicture_fill points the source frame straight
                    // at it without copying.
                    if (srcFrame_ptr == IntPtr.Zero || dstFrame_ptr == IntPtr.Zero || content_ptr == IntPtr.Zero || content_length == 0)
                    {
                        return IntPtr.Zero; 
                    }
                    // From here on the source frame's plane pointers refer to the caller's memory
                    // until another overload or InitSwsScale refills it.
                    if (FFmpeg52.avpicture_fill(srcFrame_ptr, content_ptr, (int)srcPixelFormat, srcResolution.Width, srcResolution.Height) >= 0)
                    {
                        FFmpeg52.sws_scale(scaleCtx_ptr, srcFrame_ptr, srcStride, 0, srcResolution.Height, dstFrame_ptr, dstStride);
                        // Returns the AVFrame pointer itself, not a pixel buffer; callers read
                        // plane data and line sizes from that structure.
                        return dstFrame_ptr;
                    }
                    return IntPtr.Zero;
                }
            }
            catch (ThreadAbortException) { return IntPtr.Zero; }
            catch (Exception ex)
            {
                Exception inner = ex is System.AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                throw new ColorSpaceConvertingException(
                    srcPixelFormat, dstPixelFormat, inner);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public byte[] ConvertFrame(byte[] srcFrame, int offset, int length)
        {
            try
            {
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                    {
                        return null;
                    }
                    if (srcFrame_ptr == IntPtr.Zero || dstFrame_ptr == IntPtr.Zero || length == 0)
                    {
                        return null;
                    }
                    // Input longer than the doubled source buffer is refused rather than written
                    // past the allocation.
                    if (length > srcBufferSize)
                    {
                        throw new DataSizeExceedsBufferSizeException(length, srcBufferSize);
                    }
                    Marshal.Copy(srcFrame, offset, srcBuffer_ptr, length);
                    // Re-pointing at srcBuffer_ptr is needed because the IntPtr overload may have
                    // left the source frame aimed at foreign memory.
                    FFmpeg52.avpicture_fill(srcFrame_ptr, srcBuffer_ptr, (int)srcPixelFormat, srcResolution.Width, srcResolution.Height);
                    FFmpeg52.sws_scale(scaleCtx_ptr, srcFrame_ptr, srcStride, 0, srcResolution.Height, dstFrame_ptr, dstStride);
                    // Reads the first field of the destination AVFrame, its data[0] plane pointer.
                    IntPtr bufferPtr = Marshal.ReadIntPtr(dstFrame_ptr);
                    // The returned array is dstBufferSize bytes long, the full doubled allocation,
                    // so it is larger than one converted frame; ResizedFrameSize gives the
                    // meaningful length for packed formats.
                    byte[] dstFrame = new byte[dstBufferSize];
                    Marshal.Copy(bufferPtr, dstFrame, 0, dstBufferSize);
                    return dstFrame;
                }
            }
            catch (ThreadAbortException) { return null; }
            catch (Exception ex)
            {
                Exception inner = ex is System.AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                throw new ColorSpaceConvertingException(
                    srcPixelFormat, dstPixelFormat, inner);
            }
        }

        /// <summary>
        /// The caller supplies already-separated planes. lineSize must have at least as many
        /// entries as content_ptr, and both must fit the AVFrame's plane arrays; otherwise an index
        /// exception surfaces wrapped in ColorSpaceConvertingException.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public virtual IntPtr ConvertFrame(IntPtr[] content_ptr, int[] lineSize)
        {
            try
            {
                lock (isDisposed)
                {
                    if ((bool)isDisposed)
                    {
                        return IntPtr.Zero;
                    }
                    if (srcFrame_ptr == IntPtr.Zero || dstFrame_ptr == IntPtr.Zero)
                    {
                        return IntPtr.Zero;
                    }
                    FFmpeg52.AVFrame frame = (FFmpeg52.AVFrame)Marshal.PtrToStructure(srcFrame_ptr, typeof(FFmpeg52.AVFrame));
                    for (int i = 0; i < content_ptr.Length; i++)
                    {
                        frame.linesize[i] = lineSize[i];
                        frame.data[i] = content_ptr[i];
                    }
                    // The modified managed copy has to be written back, because sws_scale reads
                    // the native structure.
                    Marshal.StructureToPtr(frame, srcFrame_ptr, true);
                    // The strides passed are the caller's line sizes, not the stored srcStride.
                    FFmpeg52.sws_scale(scaleCtx_ptr, srcFrame_ptr, frame.linesize, 0, srcResolution.Height, dstFrame_ptr, dstStride);
                    // Returns data[0] of the destination frame, so for planar outputs the other
                    // planes must be fetched from dstFrame_ptr.
                    return Marshal.ReadIntPtr(dstFrame_ptr); 
                }
            }
            catch (ThreadAbortException) { return IntPtr.Zero; }
            catch (Exception ex)
            {
                Exception inner = ex is System.AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                throw new ColorSpaceConvertingException(
                    srcPixelFormat, dstPixelFormat, inner);
            }
        }

        /// <summary>
        /// Teardown is idempotent through a check before and inside the lock. Each native release
        /// has its own try, so one failure is published and the remaining resources are still
        /// freed.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public virtual void Dispose()
        {
            if ((bool)isDisposed)
            {
                return;
            }
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                {
                    return;
                }
                // The flag is set before freeing, so a waiting ConvertFrame or InitSwsScale that
                // then enters the lock returns early instead of touching released memory.
                isDisposed = true;
                if (srcFrame_ptr != IntPtr.Zero)
                {
                    try
                    {
                        FFmpeg52.av_free(srcFrame_ptr);
                    }
                    catch (Exception ex)
                    {
                        Exception inner = ex is System.AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                        Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new ColorSpaceConverterDisposeException(inner));
                    }
                    finally
                    {
                        // The pointer is cleared in finally even when the free failed, so a second
                        // attempt never frees it twice.
                        srcFrame_ptr = IntPtr.Zero;
                    }
                }
                if (dstFrame_ptr != IntPtr.Zero)
                {
                    try
                    {
                        FFmpeg52.av_free(dstFrame_ptr);
                    }
                    catch (Exception ex)
                    {
                        Exception inner = ex is System.AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                        Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new ColorSpaceConverterDisposeException(inner));
                    }
                    finally
                    {
                        dstFrame_ptr = IntPtr.Zero;
                    }
                }
                if (dstBuffer_ptr != IntPtr.Zero)
                {
                    try
                    {
                        Marshal.FreeHGlobal(dstBuffer_ptr);
                    }
                    catch (Exception ex)
                    {
                        Exception inner = ex is System.AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                        Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new ColorSpaceConverterDisposeException(inner));
                    }
                    finally
                    {
                        dstBuffer_ptr = IntPtr.Zero;
                    }
                }
                if (srcBuffer_ptr != IntPtr.Zero)
                {
                    try
                    {
                        Marshal.FreeHGlobal(srcBuffer_ptr);
                    }
                    catch (Exception ex)
                    {
                        Exception inner = ex is System.AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                        Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new ColorSpaceConverterDisposeException(inner));
                    }
                    finally
                    {
                        srcBuffer_ptr = IntPtr.Zero;
                    }
                }
                if (scaleCtx_ptr != IntPtr.Zero)
                {
                    try
                    {
                        FFmpeg52.sws_freeContext(scaleCtx_ptr);
                    }
                    catch (Exception ex)
                    {
                        Exception inner = ex is System.AccessViolationException ? new FFmpegInternalException("AccessViolationException", ex.Message) : ex;
                        Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new ColorSpaceConverterDisposeException(inner));
                    }
                    finally
                    {
                        scaleCtx_ptr = IntPtr.Zero;
                    }
                }
            }
        }

    }
}
