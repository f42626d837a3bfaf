/*
 * Declares P/Invoke entry points into the FFmpeg shared libraries, plus managed mirrors of the
 * leading fields of several FFmpeg structs. Callers hold native objects as IntPtr handles and pass
 * them to these functions. They use Read to copy a struct out of native memory, or Offset to find
 * one field's byte position. Layouts are sequential, so every declared field must keep the native
 * order and size. Each struct stops after the last field its callers need, so it may only be read
 * from native memory; it must never be allocated in managed code and handed to FFmpeg.
 */
using System;
using System.Runtime.InteropServices;

namespace Peldatro.FFmpegWrapper
{
  /// <summary>
  /// The functions of the installed FFmpeg (Debian 12: libavcodec59, libavformat59, libavutil57, libswscale6,
  /// libswresample4) that FFmpeg52/FFmpeg56 are built on, and the parts of its structs they read or write.
  /// </summary>
  internal static class Native
  {
    /// <summary>
    /// Each library is loaded by its versioned name, so only those major versions match. If a
    /// library is missing, the first call into it throws DllNotFoundException. The struct layouts
    /// below are tied to these same majors.
    /// </summary>
    const string AVUTIL = "libavutil.so.57", AVCODEC = "libavcodec.so.59", AVFORMAT = "libavformat.so.59",
      SWSCALE = "libswscale.so.6", SWRESAMPLE = "libswresample.so.4";

    /// <summary>
    /// FFmpeg reports errors as negative codes, and EAGAIN and EINVAL are negated errno values.
    /// From the send/receive functions, EAGAIN means the other side must be drained or fed first,
    /// and EOF means end of input or a fully flushed codec. AVIO flags combine by OR, so 3 opens
    /// for both reading and writing. AV_PKT_FLAG_KEY is a bit tested with flags &amp;
    /// AV_PKT_FLAG_KEY.
    /// </summary>
    public const int EAGAIN = -11, EINVAL = -22, EOF = -541478725, AVIO_FLAG_READ = 1, AVIO_FLAG_WRITE = 2,
      AV_OPT_SEARCH_CHILDREN = 1, AV_ROUND_NEAR_INF = 5, AV_PKT_FLAG_KEY = 1;
    /// <summary>
    /// A pts or dts equal to this value means no timestamp. Compare against it before doing any
    /// arithmetic, because subtracting from long.MinValue wraps around to a large positive number.
    /// </summary>
    public const long AV_NOPTS_VALUE = long.MinValue;

    [DllImport(AVUTIL)] public static extern void av_free(IntPtr ptr);
    /// <summary>
    /// av_freep takes the address of a pointer variable, not the pointer itself. It frees the block
    /// held there and writes null back into that variable.
    /// </summary>
    [DllImport(AVUTIL)] public static extern void av_freep(IntPtr ptr);
    /// <summary>
    /// Returns zero-filled memory, or IntPtr.Zero when allocation fails. Release the memory with
    /// av_free.
    /// </summary>
    [DllImport(AVUTIL)] public static extern IntPtr av_mallocz(UIntPtr size);
    [DllImport(AVUTIL)] public static extern IntPtr av_frame_alloc();
    /// <summary>
    /// Here and in the other free functions that take a ref handle, the variable is set to
    /// IntPtr.Zero after freeing. A second call on the same variable therefore does nothing.
    /// </summary>
    [DllImport(AVUTIL)] public static extern void av_frame_free(ref IntPtr frame);
    [DllImport(AVUTIL)] public static extern void av_frame_unref(IntPtr frame);
    /// <summary>
    /// Sets the data and linesize arrays to point into src without copying. src must stay alive for
    /// as long as those pointers are used. A negative result is an error.
    /// </summary>
    [DllImport(AVUTIL)] public static extern int av_image_fill_arrays(IntPtr dst_data, IntPtr dst_linesize, IntPtr src, int pix_fmt, int width, int height, int align);
    /// <summary>
    /// With align 1, a 640x480 YUV420P image needs 640*480 + 2*(320*240) = 460800 bytes. A larger
    /// align can pad every line, so the size grows.
    /// </summary>
    [DllImport(AVUTIL)] public static extern int av_image_get_buffer_size(int pix_fmt, int width, int height, int align);
    [DllImport(AVUTIL)] public static extern int av_get_bytes_per_sample(int sample_fmt);
    /// <summary>
    /// Nonzero means planar: each channel lives in its own data plane rather than interleaved in
    /// data[0].
    /// </summary>
    [DllImport(AVUTIL)] public static extern int av_sample_fmt_is_planar(int sample_fmt);
    /// <summary>
    /// Computes a*b/c without intermediate overflow; with AV_ROUND_NEAR_INF it rounds to nearest,
    /// halves away from zero. For example, a=3003, b=25, c=90000 gives 75075/90000 ≈ 0.83, which
    /// becomes 1.
    /// </summary>
    [DllImport(AVUTIL)] public static extern long av_rescale_rnd(long a, long b, long c, int rnd);
    /// <summary>
    /// With AV_OPT_SEARCH_CHILDREN, the name is also looked up in child objects such as a codec's
    /// private options. A negative return means the option was not found or the value was rejected.
    /// </summary>
    [DllImport(AVUTIL)] public static extern int av_opt_set(IntPtr obj, string name, string val, int search_flags);
    [DllImport(AVUTIL)] public static extern int av_opt_set_int(IntPtr obj, string name, long val, int search_flags);
    [DllImport(AVUTIL)] public static extern int av_opt_set_double(IntPtr obj, string name, double val, int search_flags);
    [DllImport(AVUTIL)] public static extern int av_opt_get_q(IntPtr obj, string name, int search_flags, out FFmpeg52.AVRational out_val);
    /// <summary>
    /// Both functions take a pointer to native memory laid out as ChannelLayout. Call uninit before
    /// that memory is freed or reused.
    /// </summary>
    [DllImport(AVUTIL)] public static extern void av_channel_layout_default(IntPtr ch_layout, int nb_channels);
    [DllImport(AVUTIL)] public static extern void av_channel_layout_uninit(IntPtr channel_layout);
    /// <summary>
    /// key and value are passed as raw byte arrays, so each must end with a zero byte. pm starts as
    /// IntPtr.Zero, and the dictionary is created on the first set.
    /// </summary>
    [DllImport(AVUTIL)] public static extern int av_dict_set(ref IntPtr pm, byte[] key, byte[] value, int flags);
    [DllImport(AVUTIL)] public static extern int av_dict_copy(IntPtr dst, IntPtr src, int flags);
    [DllImport(AVUTIL)] public static extern void av_dict_free(ref IntPtr m);

    /// <summary>
    /// Returns IntPtr.Zero when no codec exists for the id.
    /// </summary>
    [DllImport(AVCODEC)] public static extern IntPtr avcodec_find_decoder(int id);
    [DllImport(AVCODEC)] public static extern IntPtr avcodec_find_encoder(int id);
    [DllImport(AVCODEC)] public static extern int av_codec_is_encoder(IntPtr codec);
    [DllImport(AVCODEC)] public static extern IntPtr avcodec_alloc_context3(IntPtr codec);
    [DllImport(AVCODEC)] public static extern void avcodec_free_context(ref IntPtr avctx);
    [DllImport(AVCODEC)] public static extern int avcodec_open2(IntPtr avctx, IntPtr codec, IntPtr options);
    [DllImport(AVCODEC)] public static extern void avcodec_flush_buffers(IntPtr avctx);
    [DllImport(AVCODEC)] public static extern IntPtr avcodec_parameters_alloc();
    [DllImport(AVCODEC)] public static extern void avcodec_parameters_free(ref IntPtr par);
    [DllImport(AVCODEC)] public static extern int avcodec_parameters_to_context(IntPtr codec, IntPtr par);
    [DllImport(AVCODEC)] public static extern int avcodec_parameters_from_context(IntPtr par, IntPtr codec);
    /// <summary>
    /// Decoding works in a loop: send one packet, then call receive_frame until it returns EAGAIN
    /// (needs more input) or EOF (fully flushed). Sending IntPtr.Zero as the packet starts
    /// draining. The encoder pair works the same way with frames in and packets out.
    /// </summary>
    [DllImport(AVCODEC)] public static extern int avcodec_send_packet(IntPtr avctx, IntPtr avpkt);
    [DllImport(AVCODEC)] public static extern int avcodec_receive_frame(IntPtr avctx, IntPtr frame);
    [DllImport(AVCODEC)] public static extern int avcodec_send_frame(IntPtr avctx, IntPtr frame);
    [DllImport(AVCODEC)] public static extern int avcodec_receive_packet(IntPtr avctx, IntPtr avpkt);
    [DllImport(AVCODEC)] public static extern int avcodec_fill_audio_frame(IntPtr frame, int nb_channels, int sample_fmt, IntPtr buf, int buf_size, int align);
    [DllImport(AVCODEC)] public static extern int av_get_bits_per_sample(int codec_id);
    [DllImport(AVCODEC)] public static extern IntPtr av_packet_alloc();
    [DllImport(AVCODEC)] public static extern void av_packet_free(ref IntPtr pkt);
    [DllImport(AVCODEC)] public static extern void av_packet_unref(IntPtr pkt);

    [DllImport(AVFORMAT)] public static extern IntPtr av_guess_format(string short_name, string filename, string mime_type);
    /// <summary>
    /// On failure, ctx receives IntPtr.Zero and the return is negative. oformat may be IntPtr.Zero,
    /// in which case the format is chosen from format_name or filename.
    /// </summary>
    [DllImport(AVFORMAT)] public static extern int avformat_alloc_output_context2(out IntPtr ctx, IntPtr oformat, string format_name, string filename);
    [DllImport(AVFORMAT)] public static extern void avformat_free_context(IntPtr s);
    [DllImport(AVFORMAT)] public static extern IntPtr avformat_new_stream(IntPtr s, IntPtr c);
    /// <summary>
    /// The header must be written before any av_write_frame call, and the trailer after the last
    /// packet. Skipping the trailer leaves the file unfinished.
    /// </summary>
    [DllImport(AVFORMAT)] public static extern int avformat_write_header(IntPtr s, IntPtr options);
    [DllImport(AVFORMAT)] public static extern int av_write_frame(IntPtr s, IntPtr pkt);
    [DllImport(AVFORMAT)] public static extern int av_write_trailer(IntPtr s);
    /// <summary>
    /// ps must be IntPtr.Zero or an allocated context. On failure, FFmpeg frees the context and
    /// sets ps to zero.
    /// </summary>
    [DllImport(AVFORMAT)] public static extern int avformat_open_input(ref IntPtr ps, string url, IntPtr fmt, IntPtr options);
    [DllImport(AVFORMAT)] public static extern int avformat_find_stream_info(IntPtr ic, IntPtr options);
    [DllImport(AVFORMAT)] public static extern void avformat_close_input(ref IntPtr s);
    /// <summary>
    /// Each successful read fills pkt with a reference, which must be released with av_packet_unref
    /// before the next read.
    /// </summary>
    [DllImport(AVFORMAT)] public static extern int av_read_frame(IntPtr s, IntPtr pkt);
    [DllImport(AVFORMAT)] public static extern int av_seek_frame(IntPtr s, int stream_index, long timestamp, int flags);
    [DllImport(AVFORMAT)] public static extern int avformat_index_get_entries_count(IntPtr st);
    [DllImport(AVFORMAT)] public static extern IntPtr avformat_index_get_entry(IntPtr st, int idx);
    [DllImport(AVFORMAT)] public static extern int avio_open(out IntPtr s, string url, int flags);
    [DllImport(AVFORMAT)] public static extern int avio_close(IntPtr s);

    [DllImport(SWSCALE)] public static extern IntPtr sws_getContext(int srcW, int srcH, int srcFormat, int dstW, int dstH, int dstFormat, int flags, IntPtr srcFilter, IntPtr dstFilter, IntPtr param);
    /// <summary>
    /// srcSlice and dst point to native arrays of plane pointers, while the strides are managed
    /// arrays matched to them plane by plane. The result is the height of the output slice.
    /// </summary>
    [DllImport(SWSCALE)] public static extern int sws_scale(IntPtr c, IntPtr srcSlice, int[] srcStride, int srcSliceY, int srcSliceH, IntPtr dst, int[] dstStride);
    [DllImport(SWSCALE)] public static extern void sws_freeContext(IntPtr swsContext);

    [DllImport(SWRESAMPLE)] public static extern int swr_alloc_set_opts2(ref IntPtr ps, IntPtr out_ch_layout, int out_sample_fmt, int out_sample_rate, IntPtr in_ch_layout, int in_sample_fmt, int in_sample_rate, int log_offset, IntPtr log_ctx);
    [DllImport(SWRESAMPLE)] public static extern int swr_init(IntPtr s);
    /// <summary>
    /// Returns the number of samples written per channel, at most out_count, or a negative error.
    /// The array overload passes one pointer per input plane. The IntPtr overload allows
    /// IntPtr.Zero with in_count 0, which drains the samples still buffered inside the resampler.
    /// </summary>
    [DllImport(SWRESAMPLE)] public static extern int swr_convert(IntPtr s, IntPtr[] output, int out_count, IntPtr[] input, int in_count);
    [DllImport(SWRESAMPLE)] public static extern int swr_convert(IntPtr s, IntPtr[] output, int out_count, IntPtr input, int in_count);
    [DllImport(SWRESAMPLE)] public static extern void swr_free(ref IntPtr s);

    /// <summary>
    /// Two ints, then an 8-byte field and a pointer, make this struct 24 bytes on 64-bit. It is
    /// embedded by value in CodecParameters and Frame.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ChannelLayout { public int order, nb_channels; public ulong mask; public IntPtr opaque; }

    [StructLayout(LayoutKind.Sequential)]
    public struct Codec
    {
      /// <summary>
      /// max_lowres is a single byte followed by pointers, so sequential layout pads before
      /// supported_framerates just as C does.
      /// </summary>
      public IntPtr name, long_name; public int type, id, capabilities; public byte max_lowres;
      public IntPtr supported_framerates, pix_fmts, supported_samplerates, sample_fmts;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CodecParameters
    {
      /// <summary>
      /// The older channel_layout/channels pair stays declared because every field in between must
      /// be present for ch_layout to land at its native offset.
      /// </summary>
      public int codec_type, codec_id; public uint codec_tag; public IntPtr extradata; public int extradata_size, format;
      public long bit_rate; public int bits_per_coded_sample, bits_per_raw_sample, profile, level, width, height;
      public FFmpeg52.AVRational sample_aspect_ratio;
      public int field_order, color_range, color_primaries, color_trc, color_space, chroma_location, video_delay;
      public ulong channel_layout; public int channels, sample_rate, block_align, frame_size, initial_padding, trailing_padding, seek_preroll;
      public ChannelLayout ch_layout;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Frame
    {
      /// <summary>
      /// Eight entries each, matching the fixed arrays of the native frame. For audio with more
      /// planes than that, extended_data holds the full list of plane pointers.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public IntPtr[] data;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public int[] linesize;
      public IntPtr extended_data; public int width, height, nb_samples, format, key_frame, pict_type;
      public FFmpeg52.AVRational sample_aspect_ratio; public long pts, pkt_dts; public FFmpeg52.AVRational time_base;
      public int coded_picture_number, display_picture_number, quality; public IntPtr opaque;
      public int repeat_pict, interlaced_frame, top_field_first, palette_has_changed; public long reordered_opaque;
      public int sample_rate; public ulong channel_layout;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public IntPtr[] buf;
      public IntPtr extended_buf; public int nb_extended_buf; public IntPtr side_data; public int nb_side_data, flags;
      public int color_range, color_primaries, color_trc, colorspace, chroma_location;
      public long best_effort_timestamp, pkt_pos, pkt_duration; public IntPtr metadata; public int decode_error_flags, channels, pkt_size;
      public IntPtr hw_frames_ctx, opaque_ref; public UIntPtr crop_top, crop_bottom, crop_left, crop_right; public IntPtr private_ref;
      public ChannelLayout ch_layout;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FormatContext
    {
      /// <summary>
      /// streams points to an array of nb_streams Stream pointers. Element i is read at streams + i
      /// * IntPtr.Size.
      /// </summary>
      public IntPtr av_class, iformat, oformat, priv_data, pb; public int ctx_flags; public uint nb_streams; public IntPtr streams, url;
      public long start_time, duration, bit_rate; public uint packet_size; public int max_delay, flags; public long probesize, max_analyze_duration;
      public IntPtr key; public int keylen; public uint nb_programs; public IntPtr programs; public int video_codec_id, audio_codec_id, subtitle_codec_id;
      public uint max_index_size, max_picture_buffer, nb_chapters; public IntPtr chapters, metadata;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Stream
    {
      public int index, id; public IntPtr priv_data; public FFmpeg52.AVRational time_base; public long start_time, duration, nb_frames;
      public int disposition, discard; public FFmpeg52.AVRational sample_aspect_ratio; public IntPtr metadata; public FFmpeg52.AVRational avg_frame_rate;
      /// <summary>
      /// attached_pic is embedded by value, so the size of FFmpeg52.AVPacket must match the native
      /// packet; otherwise codecpar is read at the wrong offset.
      /// </summary>
      public FFmpeg52.AVPacket attached_pic; public IntPtr side_data; public int nb_side_data, event_flags; public FFmpeg52.AVRational r_frame_rate;
      public IntPtr codecpar;
    }

    /// <summary>
    /// Returns a field's byte offset, so a single field can be read or written at ptr + offset
    /// without copying the whole struct. The name must match a declared field exactly, or
    /// Marshal.OffsetOf throws ArgumentException.
    /// </summary>
    public static int Offset<T>(string field) { return Marshal.OffsetOf(typeof(T), field).ToInt32(); }

    /// <summary>
    /// Copies the struct out of native memory, so changes to the returned value never reach FFmpeg.
    /// ptr must point at a live native object at least as large as T.
    /// </summary>
    public static T Read<T>(IntPtr ptr) { return (T)Marshal.PtrToStructure(ptr, typeof(T)); }
  }
}
