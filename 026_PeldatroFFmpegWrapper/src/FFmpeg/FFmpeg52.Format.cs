/*
 * Stands in for the old libavformat API by handing callers this class's own AVFormatContext and
 * AVStream structs in unmanaged memory. Each struct is paired in the formats table with a
 * FormatState or StreamState that holds the matching context or stream of the installed library.
 * For writing, avformat_alloc_context, av_guess_format and av_new_stream fill these structs, and
 * av_write_header must come next: it builds the native output context once, after which
 * av_write_frame and av_write_trailer pass straight through. For reading, av_open_input_file and
 * av_find_stream_info copy native values into the structs through ReadStreams, av_read_frame and
 * av_seek_frame note each stream's current packet and dts, and av_close_input_file frees it all.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Peldatro.FFmpegWrapper
{
  public partial class FFmpeg52
  {
    /// <summary>
    /// Length of the fixed streams array in AVFormatContext; av_new_stream refuses a stream beyond
    /// it and ReadStreams ignores native streams past it, so a file with 25 streams shows only its
    /// first 20.
    /// </summary>
    public const int MAX_STREAMS = 20;

    [Flags]
    public enum AVSeek { ANY = 4 }

    public enum URL_Flags { URL_RDONLY = 0, URL_WRONLY = 1 }

    /// <summary>The head of the installed libavformat's AVOutputFormat, copied for each format.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AVOutputFormat
    {
      /// <summary>
      /// The name fields keep the library's own string pointers; only the struct holding them is
      /// copied.
      /// </summary>
      public IntPtr name, long_name, mime_type, extensions;
      public CodecID audio_codec, video_codec, subtitle_codec;
      public int flags;
    }

    /// <summary>Format (file) context.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AVFormatContext
    {
      /// <summary>
      /// oformat holds a pointer from av_guess_format, which av_write_header maps back to the
      /// library's format; for input, iformat, priv_data and pb are set from the native context by
      /// ReadStreams.
      /// </summary>
      public IntPtr iformat, oformat, priv_data, pb;
      public uint nb_streams;
      /// <summary>
      /// Filled up to nb_streams with stream struct pointers in index order; the remaining slots
      /// stay zero.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_STREAMS)] public IntPtr[] streams;
      /// <summary>
      /// Marshalled inline as a 1024-character buffer; av_write_header passes it as the output file
      /// name, or null when it is empty.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)] public string Filename;
      public long start_time, duration;
      public int bit_rate;
      public IntPtr metadata;
    }

    /// <summary>Stream of a format context; codec is a codec context of this class.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AVStream
    {
      public int index, id;
      /// <summary>
      /// codec points at a context from avcodec_alloc_context, which av_close_input_file frees
      /// through av_free.
      /// </summary>
      public IntPtr codec, priv_data, info;
      public AVRational r_frame_rate, time_base, sample_aspect_ratio;
      public long start_time, duration, nb_frames, first_dts, cur_dts;
      /// <summary>
      /// A shallow copy of the last packet av_read_frame returned for this stream; it shares that
      /// packet's data and buffer pointers.
      /// </summary>
      public AVPacket cur_pkt;
      public int nb_index_entries;
      /// <summary>
      /// Unmanaged array of nb_index_entries AVIndexEntry copies, rebuilt by each ReadStreams call
      /// and freed together with the stream struct.
      /// </summary>
      public IntPtr index_entries;
    }

    /// <summary>The installed libavformat's AVIndexEntry (flags in the low 2 bits of flag_size).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AVIndexEntry
    {
      public long pos, timestamp;
      public int flag_size, min_distance;
    }

    /// <summary>
    /// native is the library context (zero for output until av_write_header runs), input selects
    /// avformat_close_input over avformat_free_context when freeing, and streams lists the stream
    /// struct pointers in index order.
    /// </summary>
    class FormatState
    {
      public IntPtr native;
      public bool input;
      public List<IntPtr> streams = new List<IntPtr>();
    }

    /// <summary>
    /// time_base is the caller's time base as it stood when av_write_header ran; av_write_frame
    /// rescales packets from it.
    /// </summary>
    class StreamState
    {
      public IntPtr native;
      public AVRational time_base;
    }

    /// <summary>
    /// Maps each struct pointer handed out here to its FormatState or StreamState; a pointer listed
    /// here is one FreeFormatShadow must release itself.
    /// </summary>
    static readonly Dictionary<IntPtr, object> formats = new Dictionary<IntPtr, object>();
    /// <summary>
    /// Maps each copied AVOutputFormat back to the library format it was copied from.
    /// </summary>
    static readonly Dictionary<IntPtr, IntPtr> outputFormats = new Dictionary<IntPtr, IntPtr>();

    /// <summary>
    /// Returns null both for an unknown pointer and for a state of the other kind, so
    /// Shadow&lt;FormatState&gt; given a stream pointer fails the callers' null checks.
    /// </summary>
    static T Shadow<T>(IntPtr ptr) where T : class
    {
      object o;
      lock (formats) formats.TryGetValue(ptr, out o);
      return o as T;
    }

    static IntPtr NewShadow(object value, object state)
    {
      IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(value));
      // The memory is freshly allocated, so StructureToPtr is told not to free any old contents.
      Marshal.StructureToPtr(value, ptr, false);
      lock (formats) formats[ptr] = state;
      return ptr;
    }

    /// <summary>
    /// Returns false for a pointer not in the table, so av_free can try other kinds; otherwise it
    /// removes the entry under the lock, then releases the native context, a stream's index entries
    /// and the struct memory outside the lock.
    /// </summary>
    static bool FreeFormatShadow(IntPtr ptr)
    {
      object o;
      lock (formats)
        if (formats.TryGetValue(ptr, out o)) formats.Remove(ptr);
      if (o == null) return false;
      FormatState fs = o as FormatState;
      if (fs != null && fs.native != IntPtr.Zero)
      {
        // An opened input must be closed with avformat_close_input, which also zeroes fs.native;
        // an output context needs only avformat_free_context.
        if (fs.input) Native.avformat_close_input(ref fs.native);
        else Native.avformat_free_context(fs.native);
      }
      if (o is StreamState)
      {
        // The entries pointer is read straight from the struct's memory, because ReadStreams may
        // have replaced it since the struct was created.
        IntPtr entries = Marshal.ReadIntPtr(ptr, Native.Offset<AVStream>("index_entries"));
        if (entries != IntPtr.Zero) Marshal.FreeHGlobal(entries);
      }
      Marshal.FreeHGlobal(ptr);
      return true;
    }

    /// <summary>The output format for a short name, file name or MIME type, as this class's copy of it.</summary>
    public static IntPtr av_guess_format(string short_name, string filename, string mime_type)
    {
      // Repeated calls for the same library format return the same copy, so av_write_header can
      // always map the copy back to its source.
      IntPtr native = Native.av_guess_format(short_name, filename, mime_type);
      if (native == IntPtr.Zero) return IntPtr.Zero;
      lock (outputFormats)
      {
        foreach (KeyValuePair<IntPtr, IntPtr> pair in outputFormats)
          if (pair.Value == native) return pair.Key;
        IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AVOutputFormat)));
        Marshal.StructureToPtr(Native.Read<AVOutputFormat>(native), ptr, false);
        outputFormats[ptr] = native;
        return ptr;
      }
    }

    public static IntPtr avformat_alloc_context()
    {
      // The output context starts without a native context; av_write_header later creates one from
      // whatever the caller writes into this struct.
      return NewShadow(new AVFormatContext { streams = new IntPtr[MAX_STREAMS], Filename = "" }, new FormatState());
    }

    public static IntPtr av_new_stream(IntPtr s, int id)
    {
      FormatState fs = Shadow<FormatState>(s);
      // Returns zero when s is not a known context or already has MAX_STREAMS streams.
      if (fs == null || fs.streams.Count >= MAX_STREAMS) return IntPtr.Zero;
      // A new stream starts with a 1/90000 time base, a 0/1 aspect ratio, a fresh codec context
      // and unset times; the caller may change any of these before av_write_header.
      AVRational tb = new AVRational { num = 1, den = 90000 };
      IntPtr st = NewShadow(new AVStream
      {
        index = fs.streams.Count, id = id, codec = avcodec_alloc_context(), time_base = tb, sample_aspect_ratio = new AVRational { den = 1 },
        start_time = Native.AV_NOPTS_VALUE, duration = Native.AV_NOPTS_VALUE, first_dts = Native.AV_NOPTS_VALUE, cur_dts = Native.AV_NOPTS_VALUE
      }, new StreamState { time_base = tb });
      fs.streams.Add(st);
      // The pointer goes into slot Count - 1, so the third stream lands at the field offset plus 2
      // * IntPtr.Size; nb_streams is updated to match, keeping the struct in step with fs.streams.
      Marshal.WriteIntPtr(s, Native.Offset<AVFormatContext>("streams") + (fs.streams.Count - 1) * IntPtr.Size, st);
      Write<AVFormatContext>(s, "nb_streams", fs.streams.Count);
      return st;
    }

    public static int av_set_parameters(IntPtr s, IntPtr ap)
    {
      return 0;
    }

    public static int av_metadata_set2(ref IntPtr pm, byte[] key, byte[] value, int flags)
    {
      // The library reads key and value as zero-ended strings, so each byte array gets one zero
      // byte appended.
      return Native.av_dict_set(ref pm, ZeroEnded(key), ZeroEnded(value), flags);
    }

    public static void av_metadata_free(IntPtr m, int flags)
    {
      Native.av_dict_free(ref m);
    }

    static byte[] ZeroEnded(byte[] text)
    {
      // New arrays are zero-filled, so the extra last byte is zero: a 3-byte key becomes 4 bytes.
      byte[] result = new byte[text.Length + 1];
      text.CopyTo(result, 0);
      return result;
    }

    public static int url_fopen(ref IntPtr h, string filename, URL_Flags flags)
    {
      // URL_RDONLY maps to read, URL_WRONLY to write, and any other value opens the file for both.
      return Native.avio_open(out h, filename, flags == URL_Flags.URL_RDONLY ? Native.AVIO_FLAG_READ
        : flags == URL_Flags.URL_WRONLY ? Native.AVIO_FLAG_WRITE : Native.AVIO_FLAG_READ | Native.AVIO_FLAG_WRITE);
    }

    public static int url_fclose(IntPtr h)
    {
      return Native.avio_close(h);
    }

    /// <summary>Builds the installed library's output context from the context, its streams and codecs, and writes the header.</summary>
    public static int av_write_header(IntPtr s)
    {
      FormatState fs = Shadow<FormatState>(s);
      // Only a known context with no native one yet can be set up, so a second call returns
      // EINVAL.
      if (fs == null || fs.native != IntPtr.Zero) return Native.EINVAL;
      AVFormatContext f = (AVFormatContext)Marshal.PtrToStructure(s, typeof(AVFormatContext));
      IntPtr oformat;
      // An oformat that did not come from av_guess_format leaves oformat zero, and the library
      // then picks a format from the file name.
      lock (outputFormats) outputFormats.TryGetValue(f.oformat, out oformat);
      int ret = Native.avformat_alloc_output_context2(out fs.native, oformat, null, string.IsNullOrEmpty(f.Filename) ? null : f.Filename);
      if (ret < 0) return ret;
      // The caller's I/O context, for example one from url_fopen, is handed to the native context
      // as it is.
      Write<Native.FormatContext>(fs.native, "pb", f.pb);
      if (f.metadata != IntPtr.Zero)
        Native.av_dict_copy(fs.native + Native.Offset<Native.FormatContext>("metadata"), f.metadata, 0);
      foreach (IntPtr ptr in fs.streams)
      {
        AVStream st = (AVStream)Marshal.PtrToStructure(ptr, typeof(AVStream));
        StreamState ss = Shadow<StreamState>(ptr);
        // Records the caller's time base so av_write_frame can rescale packets if
        // avformat_write_header changes the native stream's time base.
        ss.time_base = st.time_base;
        ss.native = Native.avformat_new_stream(fs.native, IntPtr.Zero);
        if (ss.native == IntPtr.Zero) return Native.EINVAL;
        Write<Native.Stream>(ss.native, "id", st.id);
        Write<Native.Stream>(ss.native, "time_base", st.time_base);
        Write<Native.Stream>(ss.native, "sample_aspect_ratio", st.sample_aspect_ratio);
        IntPtr par = Native.Read<Native.Stream>(ss.native).codecpar;
        // If the codec context has a native context attached, the parameters come from that;
        // otherwise they are filled from this class's own codec struct, using pix_fmt for video
        // and sample_fmt for any other type.
        CodecState cs = State(st.codec);
        if (cs != null && cs.ctx != IntPtr.Zero)
          Native.avcodec_parameters_from_context(par, cs.ctx);
        else
        {
          AVCodecContext c = (AVCodecContext)Marshal.PtrToStructure(st.codec, typeof(AVCodecContext));
          FillParameters(par, c, (int)c.codec_type, (int)c.codec_id, c.codec_type == AVMediaType.AVMEDIA_TYPE_VIDEO ? (int)c.pix_fmt : (int)c.sample_fmt, true);
        }
      }
      ret = Native.avformat_write_header(fs.native, IntPtr.Zero);
      // The muxer's private data is exposed through the caller's struct even when writing the
      // header failed.
      Write<AVFormatContext>(s, "priv_data", Native.Read<Native.FormatContext>(fs.native).priv_data);
      return ret;
    }

    /// <summary>Writes a packet whose times are in the stream's time base.</summary>
    public static int av_write_frame(IntPtr s, IntPtr pkt)
    {
      FormatState fs = Shadow<FormatState>(s);
      if (fs == null || fs.native == IntPtr.Zero) return Native.EINVAL;
      AVPacket p = Native.Read<AVPacket>(pkt);
      if (p.stream_index < 0 || p.stream_index >= fs.streams.Count) return Native.EINVAL;
      StreamState ss = Shadow<StreamState>(fs.streams[p.stream_index]);
      AVRational tb = Native.Read<Native.Stream>(ss.native).time_base;
      // Times are rescaled only when the native time base differs, and the packet is changed in
      // place; for example, pts 90000 in 1/90000 becomes 1000 in 1/1000.
      if (tb.num != ss.time_base.num || tb.den != ss.time_base.den)
      {
        if (p.pts != Native.AV_NOPTS_VALUE) Write<AVPacket>(pkt, "pts", av_rescale_q(p.pts, ss.time_base, tb));
        if (p.dts != Native.AV_NOPTS_VALUE) Write<AVPacket>(pkt, "dts", av_rescale_q(p.dts, ss.time_base, tb));
        // duration has no unset check; a zero duration rescales to zero.
        Write<AVPacket>(pkt, "duration", av_rescale_q(p.duration, ss.time_base, tb));
      }
      return Native.av_write_frame(fs.native, pkt);
    }

    public static int av_write_trailer(IntPtr s)
    {
      FormatState fs = Shadow<FormatState>(s);
      // Returns EINVAL until av_write_header has created the native context.
      return fs == null || fs.native == IntPtr.Zero ? Native.EINVAL : Native.av_write_trailer(fs.native);
    }

    #region reading

    public static int av_open_input_file(ref IntPtr ic_ptr, string filename, IntPtr fmt, int buf_size, IntPtr ap)
    {
      IntPtr native = IntPtr.Zero;
      // The library probes the format itself; fmt, buf_size and ap are not used.
      int ret = Native.avformat_open_input(ref native, filename, IntPtr.Zero, IntPtr.Zero);
      if (ret < 0) return ret;
      ic_ptr = NewShadow(new AVFormatContext { streams = new IntPtr[MAX_STREAMS], Filename = filename }, new FormatState { native = native, input = true });
      // Streams found while opening get their structs immediately; av_find_stream_info later
      // updates them and adds any new ones.
      ReadStreams(ic_ptr);
      return 0;
    }

    public static int av_find_stream_info(IntPtr ic)
    {
      FormatState fs = Shadow<FormatState>(ic);
      if (fs == null || !fs.input) return Native.EINVAL;
      int ret = Native.avformat_find_stream_info(fs.native, IntPtr.Zero);
      // The structs are refreshed even when the probe fails, and the library's result is returned
      // as it is.
      ReadStreams(ic);
      return ret;
    }

    /// <summary>Brings the context, its streams and their codec contexts up to the installed library's values.</summary>
    static void ReadStreams(IntPtr ic)
    {
      FormatState fs = Shadow<FormatState>(ic);
      Native.FormatContext nf = Native.Read<Native.FormatContext>(fs.native);
      AVFormatContext f = (AVFormatContext)Marshal.PtrToStructure(ic, typeof(AVFormatContext));
      // Walks the native streams in order, up to MAX_STREAMS; a native stream at index Count gets
      // a new struct and codec context, and existing structs are updated in place.
      for (int i = 0; i < nf.nb_streams && i < MAX_STREAMS; i++)
      {
        IntPtr nst = Marshal.ReadIntPtr(nf.streams, i * IntPtr.Size);
        Native.Stream ns = Native.Read<Native.Stream>(nst);
        if (i == fs.streams.Count)
          fs.streams.Add(NewShadow(new AVStream { codec = avcodec_alloc_context(), cur_dts = Native.AV_NOPTS_VALUE }, new StreamState { native = nst }));
        IntPtr ptr = fs.streams[i];
        AVStream st = (AVStream)Marshal.PtrToStructure(ptr, typeof(AVStream));
        st.index = ns.index;
        st.id = ns.id;
        st.priv_data = ns.priv_data;
        st.time_base = ns.time_base;
        st.r_frame_rate = ns.r_frame_rate;
        st.sample_aspect_ratio = ns.sample_aspect_ratio;
        // first_dts is taken from the stream's start time.
        st.start_time = st.first_dts = ns.start_time;
        st.duration = ns.duration;
        st.nb_frames = ns.nb_frames;
        // The previous index copy is freed before a new one is built at the current size, so
        // repeated calls do not accumulate entries.
        if (st.index_entries != IntPtr.Zero) Marshal.FreeHGlobal(st.index_entries);
        st.nb_index_entries = Native.avformat_index_get_entries_count(nst);
        int size = Marshal.SizeOf(typeof(AVIndexEntry));
        st.index_entries = st.nb_index_entries > 0 ? Marshal.AllocHGlobal(st.nb_index_entries * size) : IntPtr.Zero;
        for (int j = 0; j < st.nb_index_entries; j++)
          Copy(Native.avformat_index_get_entry(nst, j), st.index_entries + j * size, size);
        Marshal.StructureToPtr(st, ptr, false);

        Native.CodecParameters p = Native.Read<Native.CodecParameters>(ns.codecpar);
        AVCodecContext c = (AVCodecContext)Marshal.PtrToStructure(st.codec, typeof(AVCodecContext));
        c.codec_type = (AVMediaType)p.codec_type;
        c.codec_id = (CodecID)p.codec_id;
        c.codec_tag = p.codec_tag;
        // extradata points at the library's own buffer, not at a copy.
        c.extradata = p.extradata;
        c.extradata_size = p.extradata_size;
        c.bit_rate = (int)p.bit_rate;
        c.bits_per_coded_sample = p.bits_per_coded_sample;
        c.width = c.coded_width = p.width;
        c.height = c.coded_height = p.height;
        c.sample_aspect_ratio = p.sample_aspect_ratio;
        // The single format value is pix_fmt for video and sample_fmt for any other type.
        if (c.codec_type == AVMediaType.AVMEDIA_TYPE_VIDEO) c.pix_fmt = (PixelFormat)p.format;
        else c.sample_fmt = (AVSampleFormat)p.format;
        c.sample_rate = p.sample_rate;
        c.channels = p.ch_layout.nb_channels;
        c.block_align = p.block_align;
        c.frame_size = p.frame_size;
        c.time_base = ns.time_base;
        Marshal.StructureToPtr(c, st.codec, false);
        f.streams[i] = ptr;
      }
      f.nb_streams = (uint)fs.streams.Count;
      f.iformat = nf.iformat;
      f.priv_data = nf.priv_data;
      f.pb = nf.pb;
      f.start_time = nf.start_time;
      f.duration = nf.duration;
      f.bit_rate = (int)nf.bit_rate;
      Marshal.StructureToPtr(f, ic, false);
    }

    /// <summary>Reads the next packet, and notes it as the current one of its stream.</summary>
    public static int av_read_frame(IntPtr s, IntPtr pkt)
    {
      FormatState fs = Shadow<FormatState>(s);
      if (fs == null || !fs.input) return Native.EINVAL;
      int ret = Native.av_read_frame(fs.native, pkt);
      if (ret >= 0)
      {
        AVPacket p = Native.Read<AVPacket>(pkt);
        // A packet for a stream with no struct here, such as one past MAX_STREAMS, is still
        // returned but is not noted.
        if (p.stream_index >= 0 && p.stream_index < fs.streams.Count)
        {
          IntPtr st = fs.streams[p.stream_index];
          Marshal.StructureToPtr(p, st + Native.Offset<AVStream>("cur_pkt"), false);
          Write<AVStream>(st, "cur_dts", p.dts);
        }
      }
      return ret;
    }

    public static int av_seek_frame(IntPtr s, int stream_index, long timestamp, AVSeek flags)
    {
      FormatState fs = Shadow<FormatState>(s);
      if (fs == null || !fs.input) return Native.EINVAL;
      int ret = Native.av_seek_frame(fs.native, stream_index, timestamp, (int)flags);
      if (ret >= 0 && stream_index >= 0 && stream_index < fs.streams.Count)
        Write<AVStream>(fs.streams[stream_index], "cur_dts", timestamp);
      return ret;
    }

    /// <summary>Closes the file, and frees the context, its streams and their codec contexts.</summary>
    public static void av_close_input_file(IntPtr s)
    {
      FormatState fs = Shadow<FormatState>(s);
      if (fs == null) return;
      foreach (IntPtr st in fs.streams)
      {
        // Each codec context is freed before its stream struct, whose memory holds the pointer to
        // it; the context is freed last, which closes the native input.
        av_free(Marshal.ReadIntPtr(st, Native.Offset<AVStream>("codec")));
        FreeFormatShadow(st);
      }
      FreeFormatShadow(s);
    }

    #endregion
  }
}
