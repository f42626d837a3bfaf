/*
 * Maps the old libavcodec, libavutil, libswscale and resampling entry points onto the installed
 * FFmpeg, using enum values and struct layouts that calls marshal directly. Codec lookups turn a
 * missing codec into CodecNotFoundException. Frames from avcodec_alloc_frame are tracked so that
 * av_free can route each pointer to its matching free call; it first offers the pointer to the
 * codec-context and format tables. Resamplers are libswresample contexts kept behind opaque
 * handles in a locked table: av_audio_resample_init creates them, audio_resample uses them and
 * audio_resample_close releases them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Peldatro.FFmpegWrapper
{
  /// <summary>
  /// The FFmpeg 0.6 (libavcodec 52) interface as this product calls it, built on the installed FFmpeg.
  /// Contexts, streams and output formats handed out here are this class's own structs (the layouts below),
  /// each standing for a context of the installed libraries; the functions carry the values across.
  /// Frames (AVFrame/AVPicture) and packets (AVPacket) are the libraries' own.
  /// </summary>
  public partial class FFmpeg52
  {
    protected FFmpeg52() { }

    public enum CodecID
    {
      /// <summary>
      /// Values are passed to the library as plain ints, so they must equal its codec ID numbers;
      /// aliases share a value, so Enum.ToString, as used in GetDecoder's exception message, may
      /// return either name.
      /// </summary>
      CODEC_ID_NONE = 0, NONE = 0, CODEC_ID_MPEG1VIDEO = 1, CODEC_ID_MPEG2VIDEO = 2, CODEC_ID_H263 = 4, CODEC_ID_MJPEG = 7,
      CODEC_ID_MPEG4 = 12, CODEC_ID_WMV1 = 17, CODEC_ID_FLV1 = 21, CODEC_ID_H264 = 27, CODEC_ID_THEORA = 30, CODEC_ID_VC1 = 70,
      CODEC_ID_VP6 = 91, CODEC_ID_VP6F = 92, CODEC_ID_PCM_S16LE = 65536, CODEC_ID_PCM_S16BE = 65537, CODEC_ID_PCM_MULAW = 65542,
      CODEC_ID_PCM_ALAW = 65543, CODEC_ID_ADPCM_G726 = 69643, CODEC_ID_AMR_NB = 73728, CODEC_ID_MP2 = 86016, CODEC_ID_MP3 = 86017,
      CODEC_ID_AAC = 86018, CODEC_ID_WMAV1 = 86023, CODEC_ID_WMAV2 = 86024
    }

    public enum PixelFormat
    {
      /// <summary>
      /// Several names share one value, so parsing any of them gives the same format.
      /// </summary>
      PIX_FMT_NONE = -1, NONE = -1, None = -1, UNDEFINED = -1, PIX_FMT_YUV420P = 0, PIX_FMT_YUYV422 = 1, PIX_FMT_RGB24 = 2, RGB24 = 2,
      PIX_FMT_BGR24 = 3, PIX_FMT_YUVJ420P = 12, PIX_FMT_UYVY422 = 15, PIX_FMT_ABGR = 27, PIX_FMT_BGRA = 28, BGRA = 28, PIX_FMT_RGB32 = 28,
      PIX_FMT_RGB565LE = 37
    }

    public enum AVSampleFormat { AV_SAMPLE_FMT_NONE = -1, AV_SAMPLE_FMT_S16 = 1 }

    public enum AVMediaType { AVMEDIA_TYPE_UNKNOWN = -1, AVMEDIA_TYPE_VIDEO = 0, AVMEDIA_TYPE_AUDIO = 1 }

    public enum CODEC_FLAG { CODEC_FLAG_QSCALE = 0x0002, CODEC_FLAG_GLOBAL_HEADER = 0x00400000 }

    public enum CODEC_FLAG2 { CODEC_FLAG2_MBTREE = 0x00040000 }

    public const int AVFMT_GLOBALHEADER = 0x0040;
    public const int AV_CODEC_FLAG_GLOBAL_HEADER = 0x00400000;

    /// <summary>Serialises opening and closing of codecs.</summary>
    public static readonly AutoResetEvent CodecLock = new AutoResetEvent(true);
    public static int CodecLockTimeout = 10000;
    /// <summary>
    /// Like CodecLock, this starts signalled, so the first WaitOne passes and resets it, and each
    /// holder must call Set to let the next caller in.
    /// </summary>
    public static readonly AutoResetEvent GuessFormatLock = new AutoResetEvent(true);
    public static int GuessFormatLockTimeout = 10000;

    public delegate void RtpCallback(IntPtr avctx, IntPtr data, int size, int mb_nb);

    [StructLayout(LayoutKind.Sequential)]
    public struct AVRational
    {
      public int num;
      public int den;
      /// <summary>
      /// Returns a boxed copy, since AVRational is a value type.
      /// </summary>
      public object Clone() { return this; }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AVFrac { public long val, num, den; }

    /// <summary>The installed libavcodec's AVPacket.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AVPacket
    {
      /// <summary>
      /// Field order must follow the library's AVPacket, because packets are read and written
      /// through offsets taken from this layout.
      /// </summary>
      public enum Flag { Key = 1 }
      public IntPtr buf;
      public long pts, dts;
      public IntPtr data;
      public int size, stream_index, flags;
      public IntPtr side_data;
      public int side_data_elems;
      public long duration, pos;
      public IntPtr opaque, opaque_ref;
      public AVRational time_base;
    }

    /// <summary>The head of the installed libavutil's AVFrame.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AVFrame
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public IntPtr[] data;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public int[] linesize;
      public IntPtr extended_data;
      public int width, height, nb_samples, format, key_frame;
    }

    /// <summary>The picture planes at the head of an AVFrame.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AVPicture
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public IntPtr[] data;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public int[] linesize;
    }

    /// <summary>Codec context. FFmpeg56.AVCodecContext has the same head.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AVCodecContext
    {
      public AVMediaType codec_type;
      public CodecID codec_id;
      public PixelFormat pix_fmt;
      public int width, height, coded_width, coded_height;
      public IntPtr extradata;
      public int extradata_size;
      public AVRational sample_aspect_ratio;
      public IntPtr coded_frame;
      public AVRational time_base;
      public uint codec_tag;
      public int bit_rate, flags, flags2, gop_size, max_b_frames, mb_decision, global_quality, qmin, qmax, max_qdiff, me_range;
      public float qcompress;
      public int cqp, rc_max_rate, rc_buffer_size, thread_count;
      public int sample_rate, channels;
      public AVSampleFormat sample_fmt;
      public int frame_size, block_align, bits_per_coded_sample;
      public RtpCallback rtp_callback;
    }

    public static void Init()
    {
      // the installed FFmpeg registers its codecs and formats by itself
    }

    public static IntPtr GetDecoder(CodecID codecId)
    {
      // Throws CodecNotFoundException carrying the ID's name instead of returning zero.
      IntPtr codec = Native.avcodec_find_decoder((int)codecId);
      if (codec == IntPtr.Zero)
        throw new CodecNotFoundException(codecId.ToString());
      return codec;
    }

    public static IntPtr GetEncoder(CodecID codecId)
    {
      IntPtr codec = Native.avcodec_find_encoder((int)codecId);
      if (codec == IntPtr.Zero)
        throw new CodecNotFoundException(codecId.ToString());
      return codec;
    }

    #region memory, pictures, packets

    /// <summary>
    /// Holds the pointers from av_frame_alloc, so av_free can tell frames, which need
    /// av_frame_free, from other memory.
    /// </summary>
    static readonly HashSet<IntPtr> frames = new HashSet<IntPtr>();

    public static IntPtr avcodec_alloc_frame()
    {
      IntPtr frame = Native.av_frame_alloc();
      lock (frames) frames.Add(frame);
      return frame;
    }

    /// <summary>Frees what this class or the libraries allocated.</summary>
    public static void av_free(IntPtr ptr)
    {
      if (ptr == IntPtr.Zero) return;
      // Codec contexts and format or stream structs are freed through their own tables first; each
      // call returns false for a pointer it does not own.
      if (FreeCodecContext(ptr) || FreeFormatShadow(ptr)) return;
      bool isFrame;
      lock (frames) isFrame = frames.Remove(ptr);
      // av_frame_free also releases the frame's buffers; any other pointer goes to the library's
      // av_free.
      if (isFrame) Native.av_frame_free(ref ptr);
      else Native.av_free(ptr);
    }

    public static void av_freep(IntPtr ptr)
    {
      Native.av_freep(ptr);
    }

    public static void av_init_packet(IntPtr packet)
    {
      // Sets unset times, pos -1 and a 0/1 time base; every other field, including buf and data,
      // is zero, so the packet owns no buffer.
      Marshal.StructureToPtr(new AVPacket { pts = Native.AV_NOPTS_VALUE, dts = Native.AV_NOPTS_VALUE, pos = -1, time_base = new AVRational { den = 1 } }, packet, false);
    }

    public static void av_free_packet(IntPtr packet)
    {
      Native.av_packet_unref(packet);
    }

    public static int avpicture_get_size(int pix_fmt, int width, int height)
    {
      // Alignment 1 adds no row padding, so RGB24 at 4x2 needs 4 * 3 * 2 = 24 bytes.
      return Native.av_image_get_buffer_size(pix_fmt, width, height, 1);
    }

    public static int avpicture_fill(IntPtr picture, IntPtr ptr, int pix_fmt, int width, int height)
    {
      // linesize starts right after the 8 data pointers, as in AVPicture and at the head of
      // AVFrame, so a pointer to either can be filled.
      return Native.av_image_fill_arrays(picture, picture + IntPtr.Size * 8, ptr, pix_fmt, width, height, 1);
    }

    public static int av_get_bits_per_sample_format(AVSampleFormat sample_fmt)
    {
      // AV_SAMPLE_FMT_S16 has 2 bytes per sample, giving 16 bits.
      return Native.av_get_bytes_per_sample((int)sample_fmt) * 8;
    }

    public static int av_get_bits_per_sample_fmt(AVSampleFormat sample_fmt)
    {
      return av_get_bits_per_sample_format(sample_fmt);
    }

    public static long av_rescale_q(long a, AVRational bq, AVRational cq)
    {
      // Computes a * bq / cq with the factors multiplied as 64-bit values, rounding to nearest
      // with halves away from zero; for example, 3 in 1/25 becomes 3 * 1000 / 25 = 120 in 1/1000.
      return Native.av_rescale_rnd(a, (long)bq.num * cq.den, (long)cq.num * bq.den, Native.AV_ROUND_NEAR_INF);
    }

    #endregion

    #region scaling and resampling

    public static IntPtr sws_getContext(int srcW, int srcH, int srcFormat, int dstW, int dstH, int dstFormat, int flags, IntPtr srcFilter, IntPtr dstFilter, IntPtr param)
    {
      return Native.sws_getContext(srcW, srcH, srcFormat, dstW, dstH, dstFormat, flags, srcFilter, dstFilter, param);
    }

    /// <summary>Scales the planes a frame (or picture) pointer leads with into those of another.</summary>
    public static int sws_scale(IntPtr context, IntPtr srcSlice, int[] srcStride, int srcSliceY, int srcSliceH, IntPtr dst, int[] dstStride)
    {
      return Native.sws_scale(context, srcSlice, srcStride, srcSliceY, srcSliceH, dst, dstStride);
    }

    public static void sws_freeContext(IntPtr swsContext)
    {
      Native.sws_freeContext(swsContext);
    }

    /// <summary>
    /// The rates are kept to size the output of each audio_resample call.
    /// </summary>
    class ResampleContext
    {
      public IntPtr swr;
      public int inRate, outRate;
    }

    static readonly Dictionary<IntPtr, ResampleContext> resamplers = new Dictionary<IntPtr, ResampleContext>();

    /// <summary>Resampler of interleaved samples; filter_length, log2_phase_count, linear and cutoff are the installed libswresample's own.</summary>
    public static IntPtr av_audio_resample_init(int output_channels, int input_channels, int output_rate, int input_rate,
      AVSampleFormat sample_fmt_out, AVSampleFormat sample_fmt_in, int filter_length, int log2_phase_count, int linear, double cutoff)
    {
      IntPtr swr = NewSwr(output_channels, (int)sample_fmt_out, output_rate, input_channels, (int)sample_fmt_in, input_rate);
      if (swr == IntPtr.Zero) return IntPtr.Zero;
      // A one-byte allocation whose only role is to give the resampler a unique handle;
      // audio_resample_close frees it.
      IntPtr handle = Marshal.AllocHGlobal(1);
      lock (resamplers) resamplers[handle] = new ResampleContext { swr = swr, inRate = input_rate, outRate = output_rate };
      return handle;
    }

    /// <summary>Resamples nb_samples samples a channel; returns the samples a channel written to output.</summary>
    public static int audio_resample(IntPtr s, IntPtr output, IntPtr input, int nb_samples)
    {
      ResampleContext r;
      lock (resamplers) resamplers.TryGetValue(s, out r);
      if (r == null) return Native.EINVAL;
      // Output capacity is the rate-scaled count plus 64 spare samples: 1024 samples from 44100 to
      // 48000 gives 1114 + 64 = 1178, which output must hold per channel; input_rate must not be
      // zero.
      return Native.swr_convert(r.swr, new[] { output }, (int)((long)nb_samples * r.outRate / r.inRate) + 64, new[] { input }, nb_samples);
    }

    public static void audio_resample_close(IntPtr s)
    {
      ResampleContext r;
      lock (resamplers)
        if (resamplers.TryGetValue(s, out r)) resamplers.Remove(s);
      // An unknown or already closed handle is ignored, so closing twice does nothing.
      if (r == null) return;
      Native.swr_free(ref r.swr);
      Marshal.FreeHGlobal(s);
    }

    /// <summary>An initialised libswresample context between interleaved (or planar) formats.</summary>
    static IntPtr NewSwr(int outChannels, int outFormat, int outRate, int inChannels, int inFormat, int inRate)
    {
      int size = Marshal.SizeOf(typeof(Native.ChannelLayout));
      // The layout structs live in unmanaged memory because the library writes into them through
      // these pointers.
      IntPtr outLayout = Marshal.AllocHGlobal(size), inLayout = Marshal.AllocHGlobal(size), swr = IntPtr.Zero;
      try
      {
        // Each side gets the library's default layout for its channel count.
        Native.av_channel_layout_default(outLayout, outChannels);
        Native.av_channel_layout_default(inLayout, inChannels);
        if (Native.swr_alloc_set_opts2(ref swr, outLayout, outFormat, outRate, inLayout, inFormat, inRate, 0, IntPtr.Zero) < 0 || Native.swr_init(swr) < 0)
          Native.swr_free(ref swr);
        return swr;
      }
      finally
      {
        // The layouts are released on every path, including failure.
        Native.av_channel_layout_uninit(outLayout);
        Native.av_channel_layout_uninit(inLayout);
        Marshal.FreeHGlobal(outLayout);
        Marshal.FreeHGlobal(inLayout);
      }
    }

    #endregion
  }
}
