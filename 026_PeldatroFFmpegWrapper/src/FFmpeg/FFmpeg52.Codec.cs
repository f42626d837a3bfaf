/*
 * Emulates the old libavcodec 52 codec calls on top of the installed library's send/receive API. A
 * context from avcodec_alloc_context is an old-layout AVCodecContext in unmanaged memory, and the
 * CodecState registered under its pointer holds the real native context, a reused packet and
 * frame, a resampler and buffers. avcodec_open reads the old context, builds and opens the native
 * one, and writes back what the codec chose. The decode and encode calls then move data between
 * caller buffers and packets or frames, converting audio to and from interleaved 16 bit samples.
 * The order of calls is alloc, open, decode or encode, close, and then FreeCodecContext; calls on
 * an unknown or unopened context return EINVAL.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Peldatro.FFmpegWrapper
{
  public partial class FFmpeg52
  {
    /// <summary>The installed library's side of a codec context handed out by avcodec_alloc_context.</summary>
    class CodecState
    {
      /// <summary>
      /// Native handles owned by this state. codedFrame exists only for open video encoders, and
      /// extradata and converted are AllocHGlobal memory released here.
      /// </summary>
      public IntPtr ctx, codec, pkt, frame, codedFrame, swr, extradata, converted;
      public bool encoder, video;
      /// <summary>
      /// sampleFmt is the audio encoder's input format and -1 otherwise; channels, sampleRate and
      /// frameSize are the values the opened codec reported.
      /// </summary>
      public int sampleFmt = -1, channels, sampleRate, frameSize;
      /// <summary>
      /// The next timestamp, counted in pictures for video encoding and in samples for audio;
      /// Release resets it to 0.
      /// </summary>
      public long pts;
    }

    /// <summary>
    /// Maps each pointer from avcodec_alloc_context to its state; every access locks the dictionary
    /// itself.
    /// </summary>
    static readonly Dictionary<IntPtr, CodecState> codecs = new Dictionary<IntPtr, CodecState>();

    /// <summary>
    /// Returns null for a pointer that avcodec_alloc_context did not create or that was already
    /// freed, and the public calls turn that into EINVAL.
    /// </summary>
    static CodecState State(IntPtr avctx)
    {
      CodecState s;
      lock (codecs) codecs.TryGetValue(avctx, out s);
      return s;
    }

    /// <summary>
    /// Writes value into the named field of a T structure at ptr, using the offset from
    /// Native.Offset, so a single field changes without marshaling the whole structure.
    /// </summary>
    static void Write<T>(IntPtr ptr, string field, int value) { Marshal.WriteInt32(ptr, Native.Offset<T>(field), value); }

    static void Write<T>(IntPtr ptr, string field, long value) { Marshal.WriteInt64(ptr, Native.Offset<T>(field), value); }

    static void Write<T>(IntPtr ptr, string field, IntPtr value) { Marshal.WriteIntPtr(ptr, Native.Offset<T>(field), value); }

    static void Write<T>(IntPtr ptr, string field, AVRational value) { Marshal.StructureToPtr(value, ptr + Native.Offset<T>(field), false); }

    /// <summary>
    /// The destination size is passed as length, so dst must have room for length bytes.
    /// </summary>
    static unsafe void Copy(IntPtr src, IntPtr dst, int length) { Buffer.MemoryCopy((void*)src, (void*)dst, length, length); }

    /// <summary>
    /// Old-style defaults: den = 1 keeps both rationals at 0/1 instead of a zero denominator, and
    /// cqp = -1 keeps avcodec_open from passing a qp option.
    /// </summary>
    static AVCodecContext DefaultContext()
    {
      return new AVCodecContext
      {
        codec_type = AVMediaType.AVMEDIA_TYPE_UNKNOWN, pix_fmt = PixelFormat.PIX_FMT_NONE, sample_fmt = AVSampleFormat.AV_SAMPLE_FMT_NONE,
        time_base = new AVRational { den = 1 }, sample_aspect_ratio = new AVRational { den = 1 }, bit_rate = 200000, gop_size = 12,
        qmin = 2, qmax = 31, max_qdiff = 3, qcompress = 0.5f, cqp = -1, thread_count = 1
      };
    }

    /// <summary>
    /// Allocates the old-layout context, fills it with the defaults and registers an empty state
    /// under its address; the codec is not opened yet, and only FreeCodecContext frees this memory.
    /// </summary>
    public static IntPtr avcodec_alloc_context()
    {
      IntPtr avctx = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AVCodecContext)));
      Marshal.StructureToPtr(DefaultContext(), avctx, false);
      lock (codecs) codecs[avctx] = new CodecState();
      return avctx;
    }

    /// <summary>
    /// Passing true makes the marshaler free what the old field values owned before it overwrites
    /// them; the registered state is left as it is.
    /// </summary>
    public static void avcodec_get_context_defaults(IntPtr avctx)
    {
      Marshal.StructureToPtr(DefaultContext(), avctx, true);
    }

    /// <summary>Opens the codec with the values of the context, and writes back what the codec set.</summary>
    public static int avcodec_open(IntPtr avctx, IntPtr codec)
    {
      CodecState s = State(avctx);
      // s.ctx is set only after a successful open and is cleared by avcodec_close, so a context
      // that is already open is refused.
      if (s == null || codec == IntPtr.Zero || s.ctx != IntPtr.Zero)
        return Native.EINVAL;
      AVCodecContext c = (AVCodecContext)Marshal.PtrToStructure(avctx, typeof(AVCodecContext));
      Native.Codec info = Native.Read<Native.Codec>(codec);
      bool encoder = Native.av_codec_is_encoder(codec) != 0, video = info.type == (int)AVMediaType.AVMEDIA_TYPE_VIDEO;
      // Only audio encoders get a concrete sample format here; video encoders use pix_fmt, and
      // decoders pass -1 so the decoder chooses the format itself.
      int sampleFmt = encoder && !video ? EncoderSampleFormat(info) : -1;

      IntPtr ctx = Native.avcodec_alloc_context3(codec);
      IntPtr par = Native.avcodec_parameters_alloc();
      try
      {
        // Extradata from the caller is passed only to decoders; for encoders, the extradata the
        // encoder produces is read back after opening.
        FillParameters(par, c, info.type, info.id, encoder ? (video ? (int)c.pix_fmt : sampleFmt) : -1, !encoder);
        Native.avcodec_parameters_to_context(ctx, par);
      }
      finally
      {
        // Freed in finally, so the parameters are released even if filling or copying throws.
        Native.avcodec_parameters_free(ref par);
      }
      Native.av_opt_set_int(ctx, "threads", c.thread_count, 0);
      if (encoder)
      {
        // Set as text, so num 1 and den 25 give "1/25".
        Native.av_opt_set(ctx, "time_base", c.time_base.num + "/" + c.time_base.den, 0);
        Native.av_opt_set_int(ctx, "flags", c.flags, 0);
        // MBTREE is masked out of flags2 here and is passed below as the encoder's own mbtree
        // option instead.
        Native.av_opt_set_int(ctx, "flags2", c.flags2 & ~(int)CODEC_FLAG2.CODEC_FLAG2_MBTREE, 0);
        Native.av_opt_set_int(ctx, "g", c.gop_size, 0);
        Native.av_opt_set_int(ctx, "bf", c.max_b_frames, 0);
        Native.av_opt_set_int(ctx, "mbd", c.mb_decision, 0);
        Native.av_opt_set_int(ctx, "global_quality", c.global_quality, 0);
        Native.av_opt_set_int(ctx, "qmin", c.qmin, 0);
        Native.av_opt_set_int(ctx, "qmax", c.qmax, 0);
        Native.av_opt_set_int(ctx, "qdiff", c.max_qdiff, 0);
        Native.av_opt_set_int(ctx, "me_range", c.me_range, 0);
        Native.av_opt_set_double(ctx, "qcomp", c.qcompress, 0);
        Native.av_opt_set_int(ctx, "maxrate", c.rc_max_rate, 0);
        Native.av_opt_set_int(ctx, "bufsize", c.rc_buffer_size, 0);
        // the H.264 encoder's own options for what libavcodec 52 had as context fields
        if (c.cqp >= 0)
          Native.av_opt_set_int(ctx, "qp", c.cqp, Native.AV_OPT_SEARCH_CHILDREN);
        // AV_OPT_SEARCH_CHILDREN makes the lookup include the codec's private options.
        if ((c.flags2 & (int)CODEC_FLAG2.CODEC_FLAG2_MBTREE) != 0)
          Native.av_opt_set_int(ctx, "mbtree", 1, Native.AV_OPT_SEARCH_CHILDREN);
      }
      // On failure the new native context is freed and the state stays unopened, so avcodec_open
      // can be called again.
      int ret = Native.avcodec_open2(ctx, codec, IntPtr.Zero);
      if (ret < 0)
      {
        Native.avcodec_free_context(ref ctx);
        return ret;
      }
      s.ctx = ctx;
      s.codec = codec;
      s.encoder = encoder;
      s.video = video;
      s.sampleFmt = sampleFmt;
      // One packet and one frame are kept per context and reused by every decode and encode call.
      s.pkt = Native.av_packet_alloc();
      s.frame = Native.av_frame_alloc();
      if (encoder && video)
        s.codedFrame = Native.av_frame_alloc();

      // Reads the parameters back from the opened context to learn the channel count, sample rate
      // and frame size the codec settled on.
      par = Native.avcodec_parameters_alloc();
      try
      {
        Native.avcodec_parameters_from_context(par, ctx);
        Native.CodecParameters p = Native.Read<Native.CodecParameters>(par);
        s.channels = p.ch_layout.nb_channels;
        s.sampleRate = p.sample_rate;
        s.frameSize = p.frame_size;
        // Only the fields set below change in the old context; everything else the caller put
        // there is kept.
        c = (AVCodecContext)Marshal.PtrToStructure(avctx, typeof(AVCodecContext));
        c.codec_type = (AVMediaType)info.type;
        c.codec_id = (CodecID)info.id;
        c.coded_frame = s.codedFrame;
        if (!video)
        {
          // samples pass this class interleaved 16 bit, whatever the codec's own format
          c.sample_fmt = AVSampleFormat.AV_SAMPLE_FMT_S16;
          // Audio contexts report interleaved 16 bit samples together with the codec's real frame
          // size, channel count and sample rate.
          c.frame_size = p.frame_size;
          c.channels = p.ch_layout.nb_channels;
          c.sample_rate = p.sample_rate;
        }
        if (encoder)
        {
          Native.av_opt_get_q(ctx, "time_base", 0, out c.time_base);
          // Extradata from an earlier open is freed before a new copy is made; the copy belongs to
          // the state, so it remains valid after avcodec_close.
          if (s.extradata != IntPtr.Zero)
            Marshal.FreeHGlobal(s.extradata);
          s.extradata = IntPtr.Zero;
          if (p.extradata_size > 0)
          {
            s.extradata = Marshal.AllocHGlobal(p.extradata_size);
            Copy(p.extradata, s.extradata, p.extradata_size);
          }
          c.extradata = s.extradata;
          c.extradata_size = p.extradata_size;
        }
        Marshal.StructureToPtr(c, avctx, false);
      }
      finally
      {
        Native.avcodec_parameters_free(ref par);
      }
      return 0;
    }

    /// <summary>Codec parameters of the installed library from a context of this class.</summary>
    static void FillParameters(IntPtr par, AVCodecContext c, int type, int id, int format, bool withExtradata)
    {
      // Starts from the structure as it was allocated, so fields not set here keep their defaults.
      Native.CodecParameters p = Native.Read<Native.CodecParameters>(par);
      p.codec_type = type;
      p.codec_id = id;
      p.codec_tag = c.codec_tag;
      p.format = format;
      p.bit_rate = c.bit_rate;
      p.bits_per_coded_sample = c.bits_per_coded_sample;
      p.width = c.width;
      p.height = c.height;
      p.sample_aspect_ratio = c.sample_aspect_ratio;
      p.sample_rate = c.sample_rate;
      p.block_align = c.block_align;
      p.frame_size = c.frame_size;
      p.channels = c.channels;
      if (withExtradata && c.extradata != IntPtr.Zero && c.extradata_size > 0)
      {
        // Uses av_mallocz, so avcodec_parameters_free releases this memory together with the
        // parameters; the extra 64 bytes stay zero behind the data.
        p.extradata = Native.av_mallocz((UIntPtr)(c.extradata_size + 64));
        Copy(c.extradata, p.extradata, c.extradata_size);
        p.extradata_size = c.extradata_size;
      }
      Marshal.StructureToPtr(p, par, false);
      // Must run after p is written back, or that write would overwrite the default layout set
      // directly in native memory; with 0 channels the layout is left untouched.
      if (c.channels > 0)
        Native.av_channel_layout_default(par + Native.Offset<Native.CodecParameters>("ch_layout"), c.channels);
    }

    /// <summary>Interleaved 16 bit where the encoder takes it, else its first sample format.</summary>
    static int EncoderSampleFormat(Native.Codec info)
    {
      // sample_fmts ends with -1, and a codec without the list is assumed to take 16 bit. For a
      // list holding only a float planar format and then -1, the scan finds no 16 bit entry and
      // returns the float format.
      if (info.sample_fmts == IntPtr.Zero)
        return (int)AVSampleFormat.AV_SAMPLE_FMT_S16;
      for (int i = 0, fmt; (fmt = Marshal.ReadInt32(info.sample_fmts, i * 4)) != -1; i++)
        if (fmt == (int)AVSampleFormat.AV_SAMPLE_FMT_S16)
          return fmt;
      return Marshal.ReadInt32(info.sample_fmts);
    }

    /// <summary>
    /// Frees the native objects but keeps the state registered and its extradata, so the context
    /// can be opened again; coded_frame is cleared because the frame it pointed to has been freed.
    /// </summary>
    public static int avcodec_close(IntPtr avctx)
    {
      CodecState s = State(avctx);
      if (s == null) return Native.EINVAL;
      Release(s);
      Write<AVCodecContext>(avctx, "coded_frame", IntPtr.Zero);
      return 0;
    }

    static void Release(CodecState s)
    {
      // The native free calls take the field by ref and zero it, so Release can run twice;
      // converted has to be zeroed by hand.
      if (s.ctx != IntPtr.Zero) Native.avcodec_free_context(ref s.ctx);
      if (s.pkt != IntPtr.Zero) Native.av_packet_free(ref s.pkt);
      if (s.frame != IntPtr.Zero) Native.av_frame_free(ref s.frame);
      if (s.codedFrame != IntPtr.Zero) Native.av_frame_free(ref s.codedFrame);
      if (s.swr != IntPtr.Zero) Native.swr_free(ref s.swr);
      if (s.converted != IntPtr.Zero) Marshal.FreeHGlobal(s.converted);
      s.converted = IntPtr.Zero;
      s.pts = 0;
    }

    /// <summary>
    /// Removes the state under the lock and frees everything outside it; an unknown pointer returns
    /// false, so a second call frees nothing.
    /// </summary>
    static bool FreeCodecContext(IntPtr avctx)
    {
      CodecState s;
      lock (codecs)
        if (codecs.TryGetValue(avctx, out s)) codecs.Remove(avctx);
      if (s == null) return false;
      Release(s);
      if (s.extradata != IntPtr.Zero) Marshal.FreeHGlobal(s.extradata);
      Marshal.FreeHGlobal(avctx);
      return true;
    }

    /// <summary>
    /// Only open decoders are flushed; for encoders and unopened contexts this call does nothing.
    /// </summary>
    public static void avcodec_flush_buffers(IntPtr avctx)
    {
      CodecState s = State(avctx);
      if (s != null && s.ctx != IntPtr.Zero && !s.encoder)
        Native.avcodec_flush_buffers(s.ctx);
    }

    #region decoding

    /// <summary>Decodes a packet; got_picture_ptr tells whether picture holds a picture. Returns the bytes used or an error.</summary>
    public static int avcodec_decode_video2(IntPtr avctx, IntPtr picture, ref int got_picture_ptr, IntPtr avpkt)
    {
      got_picture_ptr = 0;
      CodecState s = State(avctx);
      if (s == null || s.ctx == IntPtr.Zero) return Native.EINVAL;
      // The packet size is read before sending because the call reports the whole packet as used,
      // whatever the decoder does with it.
      int size = Marshal.ReadInt32(avpkt, Native.Offset<AVPacket>("size"));
      int ret = Native.avcodec_send_packet(s.ctx, avpkt);
      // EAGAIN means the decoder's output is full, so one picture is taken out and the same packet
      // is sent again; a second EAGAIN is not treated as an error.
      if (ret == Native.EAGAIN)
      {
        got_picture_ptr = ReceivePicture(avctx, s, picture);
        ret = Native.avcodec_send_packet(s.ctx, avpkt);
      }
      if (ret < 0 && ret != Native.EAGAIN)
        return ret;
      // A call returns at most one picture: if none came out before the resend, one is tried here.
      if (got_picture_ptr == 0)
        got_picture_ptr = ReceivePicture(avctx, s, picture);
      return size;
    }

    /// <summary>
    /// Wraps the raw buffer in the state's packet, whose data and size are cleared in finally so it
    /// never keeps pointing at the caller's memory; before avcodec_open there is no packet, and the
    /// call returns EINVAL.
    /// </summary>
    public static int avcodec_decode_video(IntPtr avctx, IntPtr picture, ref int got_picture_ptr, IntPtr buf, int buf_size)
    {
      CodecState s = State(avctx);
      if (s == null || s.pkt == IntPtr.Zero) return Native.EINVAL;
      Write<AVPacket>(s.pkt, "data", buf);
      Write<AVPacket>(s.pkt, "size", buf_size);
      try
      {
        return avcodec_decode_video2(avctx, picture, ref got_picture_ptr, s.pkt);
      }
      finally
      {
        Write<AVPacket>(s.pkt, "data", IntPtr.Zero);
        Write<AVPacket>(s.pkt, "size", 0);
      }
    }

    /// <summary>Takes a decoded picture, and writes its size and format into the context.</summary>
    static int ReceivePicture(IntPtr avctx, CodecState s, IntPtr picture)
    {
      // Any nonzero result, such as EAGAIN while the decoder needs more input, counts as no
      // picture.
      if (Native.avcodec_receive_frame(s.ctx, picture) != 0)
        return 0;
      Native.Frame f = Native.Read<Native.Frame>(picture);
      // The picture's size, format and aspect ratio are copied into the old context, where callers
      // of the old API read them.
      Write<AVCodecContext>(avctx, "width", f.width);
      Write<AVCodecContext>(avctx, "coded_width", f.width);
      Write<AVCodecContext>(avctx, "height", f.height);
      Write<AVCodecContext>(avctx, "coded_height", f.height);
      Write<AVCodecContext>(avctx, "pix_fmt", f.format);
      Write<AVCodecContext>(avctx, "sample_aspect_ratio", f.sample_aspect_ratio);
      return 1;
    }

    /// <summary>Decodes a packet into interleaved 16 bit samples; frame_size_ptr gives the room in bytes and gets the bytes written.</summary>
    public static int avcodec_decode_audio3(IntPtr avctx, IntPtr samples, ref int frame_size_ptr, IntPtr avpkt)
    {
      // On entry frame_size_ptr is the room in bytes; it is set to 0 first, so every early return
      // reports no output.
      int room = frame_size_ptr, written = 0;
      frame_size_ptr = 0;
      CodecState s = State(avctx);
      if (s == null || s.ctx == IntPtr.Zero) return Native.EINVAL;
      int size = Marshal.ReadInt32(avpkt, Native.Offset<AVPacket>("size"));
      int ret = Native.avcodec_send_packet(s.ctx, avpkt);
      if (ret == Native.EAGAIN)
      {
        // Samples received before the resend fill the buffer from the start, and the later ones
        // are appended with the room that is left: for example, 4096 bytes out of 8192 leave 4096
        // for the second receive.
        written += ReceiveSamples(s, samples, room);
        ret = Native.avcodec_send_packet(s.ctx, avpkt);
      }
      if (ret < 0 && ret != Native.EAGAIN)
        return ret;
      written += ReceiveSamples(s, samples + written, room - written);
      frame_size_ptr = written;
      return size;
    }

    static int ReceiveSamples(CodecState s, IntPtr samples, int room)
    {
      int written = 0;
      while (Native.avcodec_receive_frame(s.ctx, s.frame) == 0)
      {
        Native.Frame f = Native.Read<Native.Frame>(s.frame);
        // count is limited to what fits: with 3000 bytes left and 2 channels, at most 3000 / 4 =
        // 750 samples; a frame with no room left is still received but writes nothing.
        int channels = f.ch_layout.nb_channels, count = Math.Min(f.nb_samples, (room - written) / (2 * channels));
        if (count <= 0) continue;
        if (f.format == (int)AVSampleFormat.AV_SAMPLE_FMT_S16)
          Copy(f.data[0], samples + written, count * 2 * channels);
        else
        {
          // The resampler is created on first use and keeps the channel count and sample rate,
          // changing only the sample format.
          if (s.swr == IntPtr.Zero)
            s.swr = NewSwr(channels, (int)AVSampleFormat.AV_SAMPLE_FMT_S16, f.sample_rate, channels, f.format, f.sample_rate);
          count = Native.swr_convert(s.swr, new[] { samples + written }, count, f.extended_data, f.nb_samples);
          // swr_convert returns the number of samples per channel, and a negative result skips the
          // frame.
          if (count < 0) continue;
        }
        written += count * 2 * channels;
      }
      return written;
    }

    #endregion

    #region encoding

    /// <summary>Encodes a picture; returns the bytes put into buf, 0 while the encoder holds them back, or an error.</summary>
    public static int avcodec_encode_video(IntPtr avctx, IntPtr buf, int buf_size, IntPtr pict)
    {
      CodecState s = State(avctx);
      if (s == null || s.ctx == IntPtr.Zero) return Native.EINVAL;
      AVCodecContext c = (AVCodecContext)Marshal.PtrToStructure(avctx, typeof(AVCodecContext));
      // A null pict is sent as a null frame, which asks the encoder to hand out the frames it is
      // holding back.
      if (pict != IntPtr.Zero)
      {
        Write<Native.Frame>(pict, "width", c.width);
        Write<Native.Frame>(pict, "height", c.height);
        Write<Native.Frame>(pict, "format", (int)c.pix_fmt);
        // pts counts pictures from 0 in the order they are encoded.
        Write<Native.Frame>(pict, "pts", s.pts++);
        if ((c.flags & (int)CODEC_FLAG.CODEC_FLAG_QSCALE) != 0)
          Write<Native.Frame>(pict, "quality", c.global_quality);
      }
      int size = Encode(s, pict, buf, buf_size);
      // rtp_callback receives each packet this call produces.
      if (size > 0 && c.rtp_callback != null)
        c.rtp_callback(avctx, buf, size, 0);
      return size;
    }

    /// <summary>Encodes one frame of interleaved 16 bit samples (of buf_size bytes of output for codecs without a frame size).</summary>
    public static int avcodec_encode_audio(IntPtr avctx, IntPtr buf, int buf_size, IntPtr samples)
    {
      CodecState s = State(avctx);
      if (s == null || s.ctx == IntPtr.Zero) return Native.EINVAL;
      AVCodecContext c = (AVCodecContext)Marshal.PtrToStructure(avctx, typeof(AVCodecContext));
      int channels = Math.Max(1, s.channels), bytes = Native.av_get_bytes_per_sample(s.sampleFmt);
      // Codecs with a frame size take exactly that many samples; for the others the count comes
      // from buf_size at the codec's bits per sample, at least 8: 4096 bytes at 16 bit with 2
      // channels give 4096 / (2 * 2) = 1024 samples.
      int count = s.frameSize > 1 ? s.frameSize : buf_size / (Math.Max(8, Native.av_get_bits_per_sample((int)c.codec_id)) / 8 * channels);
      int size = count * channels * bytes;
      IntPtr data = samples;
      // Input always arrives as interleaved 16 bit, so for any other encoder format it is
      // converted into s.converted; that buffer and its resampler are created once, sized from the
      // first call's count.
      if (s.sampleFmt != (int)AVSampleFormat.AV_SAMPLE_FMT_S16)
      {
        if (s.converted == IntPtr.Zero)
        {
          s.converted = Marshal.AllocHGlobal(size);
          s.swr = NewSwr(channels, s.sampleFmt, s.sampleRate, channels, (int)AVSampleFormat.AV_SAMPLE_FMT_S16, s.sampleRate);
        }
        // A planar format gets one plane of count * bytes per channel: float planar stereo with
        // 1024 samples puts the second plane 4096 bytes in.
        bool planar = Native.av_sample_fmt_is_planar(s.sampleFmt) != 0;
        IntPtr[] planes = new IntPtr[planar ? channels : 1];
        for (int i = 0; i < planes.Length; i++)
          planes[i] = s.converted + i * count * bytes;
        Native.swr_convert(s.swr, planes, count, new[] { samples }, count);
        data = s.converted;
      }
      // The reused frame is cleared before its fields are written again.
      Native.av_frame_unref(s.frame);
      Write<Native.Frame>(s.frame, "nb_samples", count);
      Write<Native.Frame>(s.frame, "format", s.sampleFmt);
      Write<Native.Frame>(s.frame, "sample_rate", s.sampleRate);
      Write<Native.Frame>(s.frame, "pts", s.pts);
      // pts advances by the number of samples per channel in this frame.
      s.pts += count;
      Native.av_channel_layout_default(s.frame + Native.Offset<Native.Frame>("ch_layout"), channels);
      // Points the frame's planes into data with an alignment of 1.
      int ret = Native.avcodec_fill_audio_frame(s.frame, channels, s.sampleFmt, data, size, 1);
      return ret < 0 ? ret : Encode(s, s.frame, buf, buf_size);
    }

    static int Encode(CodecState s, IntPtr frame, IntPtr buf, int buf_size)
    {
      // EAGAIN from the send is tolerated, because the receive below can still return a packet.
      int ret = Native.avcodec_send_frame(s.ctx, frame);
      if (ret < 0 && ret != Native.EAGAIN)
        return ret;
      ret = Native.avcodec_receive_packet(s.ctx, s.pkt);
      // Returns 0 with no packet yet or a drained encoder; this is not treated as an error.
      if (ret == Native.EAGAIN || ret == Native.EOF)
        return 0;
      if (ret < 0)
        return ret;
      try
      {
        AVPacket p = Native.Read<AVPacket>(s.pkt);
        if (p.size > buf_size)
          return Native.EINVAL;
        Copy(p.data, buf, p.size);
        // Video encoders record the packet's key flag in coded_frame, where old callers read
        // key_frame.
        if (s.codedFrame != IntPtr.Zero)
          Write<Native.Frame>(s.codedFrame, "key_frame", (p.flags & Native.AV_PKT_FLAG_KEY) != 0 ? 1 : 0);
        return p.size;
      }
      finally
      {
        // The packet is unreferenced on every path, so s.pkt is empty for the next call.
        Native.av_packet_unref(s.pkt);
      }
    }

    #endregion
  }
}
