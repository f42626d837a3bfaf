/*
 * Gives FFmpeg52's codec IDs, pixel formats, codec context head and codec calls their libavcodec
 * 56 names, passing each call on to the FFmpeg52 member it renames.
 */
using System;
using System.Runtime.InteropServices;

namespace Peldatro.FFmpegWrapper
{
  /// <summary>
  /// The FFmpeg 2.x (libavcodec 56) names of what FFmpeg52 gives; the rest (packets, pictures, scaling, locks) is FFmpeg52's.
  /// </summary>
  public class FFmpeg56 : FFmpeg52
  {
    protected FFmpeg56() { }

    public enum AVCodecID
    {
      /// <summary>
      /// Values match CodecID, so GetDecoder's cast keeps the number; AV_CODEC_ID_H265 has no
      /// CodecID name but still passes through as 173.
      /// </summary>
      AV_CODEC_ID_NONE = 0, AV_CODEC_ID_MPEG2VIDEO = 2, AV_CODEC_ID_H263 = 4, AV_CODEC_ID_MJPEG = 7, AV_CODEC_ID_MPEG4 = 12,
      AV_CODEC_ID_WMV1 = 17, AV_CODEC_ID_FLV1 = 21, AV_CODEC_ID_H264 = 27, AV_CODEC_ID_VC1 = 70, AV_CODEC_ID_VP6 = 91, AV_CODEC_ID_VP6F = 92,
      AV_CODEC_ID_H265 = 173, AV_CODEC_ID_FIRST_AUDIO = 65536, AV_CODEC_ID_PCM_S16BE = 65537, AV_CODEC_ID_PCM_MULAW = 65542,
      AV_CODEC_ID_PCM_ALAW = 65543, AV_CODEC_ID_ADPCM_G726 = 69643, AV_CODEC_ID_AMR_NB = 73728, AV_CODEC_ID_MP3 = 86017,
      AV_CODEC_ID_AAC = 86018, AV_CODEC_ID_WMAV1 = 86023, AV_CODEC_ID_WMAV2 = 86024
    }

    public enum AVPixelFormat
    {
      AV_PIX_FMT_NONE = -1, AV_PIX_FMT_YUV420P = 0, AV_PIX_FMT_YUYV422 = 1, AV_PIX_FMT_RGB24 = 2, AV_PIX_FMT_UYVY422 = 15,
      AV_PIX_FMT_ABGR = 27, AV_PIX_FMT_BGRA = 28, AV_PIX_FMT_RGB565LE = 37
    }

    /// <summary>The head of FFmpeg52.AVCodecContext under these names.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public new struct AVCodecContext
    {
      /// <summary>
      /// Fields follow the first fields of FFmpeg52.AVCodecContext in the same order, so one
      /// context pointer can be marshalled as either struct.
      /// </summary>
      public AVMediaType codec_type;
      public AVCodecID codec_id;
      public AVPixelFormat pix_fmt;
      public int width, height, coded_width, coded_height;
      public IntPtr extradata;
      public int extradata_size;
      public AVRational sample_aspect_ratio;
      public IntPtr coded_frame;
    }

    public static IntPtr GetDecoder(AVCodecID codecId)
    {
      return GetDecoder((CodecID)codecId);
    }

    public static IntPtr avcodec_alloc_context3(IntPtr codec)
    {
      // The codec argument is not used; the context is allocated exactly as avcodec_alloc_context
      // does it.
      return avcodec_alloc_context();
    }

    public static int avcodec_open2(IntPtr avctx, IntPtr codec, IntPtr options)
    {
      // options is not passed on; only the context and codec reach avcodec_open.
      return avcodec_open(avctx, codec);
    }
  }
}

/// <summary>FFmpeg52 and FFmpeg56 under the global names ExtenderClass and ErrorMessages use.</summary>
internal class FFmpeg52 : Peldatro.FFmpegWrapper.FFmpeg52 { }

/// <summary>
/// Lets code outside the namespace reach FFmpeg56 by its short name.
/// </summary>
internal class FFmpeg56 : Peldatro.FFmpegWrapper.FFmpeg56 { }
