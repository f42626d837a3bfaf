/*
 * Translates media identifiers between four representations: the FFmpeg52 enums, the FFmpeg56
 * enums, the VideoSource.StreamFormat enum and integer FOURCC codes. Each method is a stateless
 * extension method built on a single switch, so the methods share no data and can be called in any
 * order. An input with no matching case is not an error: it returns a sentinel (NONE, Unknown or
 * -1), and callers must check for that value. Converting a StreamFormat to FFmpeg52 and back with
 * ToStreamFormat returns the starting value for the twenty formats listed in both switches.
 */
namespace Peldatro.FFmpegWrapper
{
    /// <summary>
    /// Contains extender methods, which add some functionality to third-party classes.
    /// </summary>
    public static class ExtenderClass
    {
        #region << Pixel Format >>
        /// <summary>
        /// Converts the video pixel format from FFMPEG 52 representation to FFMPEG 56 representation.
        /// </summary>
        /// <param name="format">The video pixel format all the metadata is represented in.</param>
        /// <returns>The converted video pixel format.</returns>
        public static global::FFmpeg56.AVPixelFormat ToFFmpeg56PixelFormat(this global::FFmpeg52.PixelFormat format)
        {
            // Only six pixel formats are mapped, each to the same-named FFmpeg56 member, so a
            // value from this set survives a trip through ToFFmpeg52PixelFormat unchanged. For
            // example, PIX_FMT_RGB24 becomes AV_PIX_FMT_RGB24 and then PIX_FMT_RGB24 again.
            switch (format)
            {
                case global::FFmpeg52.PixelFormat.PIX_FMT_YUYV422:
                    return global::FFmpeg56.AVPixelFormat.AV_PIX_FMT_YUYV422;
                case global::FFmpeg52.PixelFormat.PIX_FMT_RGB24:
                    return global::FFmpeg56.AVPixelFormat.AV_PIX_FMT_RGB24;
                case global::FFmpeg52.PixelFormat.PIX_FMT_UYVY422:
                    return global::FFmpeg56.AVPixelFormat.AV_PIX_FMT_UYVY422;
                case global::FFmpeg52.PixelFormat.PIX_FMT_RGB565LE:
                    return global::FFmpeg56.AVPixelFormat.AV_PIX_FMT_RGB565LE;
                case global::FFmpeg52.PixelFormat.PIX_FMT_BGRA:
                    return global::FFmpeg56.AVPixelFormat.AV_PIX_FMT_BGRA;
                // ABGR is paired with ABGR, and the reverse method pairs them the same way. If
                // this case changes, change the matching case in ToFFmpeg52PixelFormat too, or the
                // round trip gives a different format.
                case global::FFmpeg52.PixelFormat.PIX_FMT_ABGR:
                    return global::FFmpeg56.AVPixelFormat.AV_PIX_FMT_ABGR;
                // Any other FFmpeg52 format, including ones FFmpeg56 also defines, collapses to
                // AV_PIX_FMT_NONE. A round trip of such a value therefore ends at PIX_FMT_NONE,
                // not at the original format.
                default:
                    return global::FFmpeg56.AVPixelFormat.AV_PIX_FMT_NONE;
            }
        }
        /// <summary>
        /// Converts the video pixel format from FFMPEG 56 representation to FFMPEG 52 representation.
        /// </summary>
        /// <param name="format">The video pixel format all the metadata is represented in.</param>
        /// <returns>The converted video pixel format.</returns>
        public static global::FFmpeg52.PixelFormat ToFFmpeg52PixelFormat(this global::FFmpeg56.AVPixelFormat format)
        {
            // This is the mirror of ToFFmpeg56PixelFormat with the same six cases. Adding a format
            // to one switch without the other breaks the round trip for that format.
            switch (format)
            {
                case global::FFmpeg56.AVPixelFormat.AV_PIX_FMT_YUYV422:
                    return global::FFmpeg52.PixelFormat.PIX_FMT_YUYV422;
                case global::FFmpeg56.AVPixelFormat.AV_PIX_FMT_RGB24:
                    return global::FFmpeg52.PixelFormat.PIX_FMT_RGB24;
                case global::FFmpeg56.AVPixelFormat.AV_PIX_FMT_UYVY422:
                    return global::FFmpeg52.PixelFormat.PIX_FMT_UYVY422;
                case global::FFmpeg56.AVPixelFormat.AV_PIX_FMT_RGB565LE:
                    return global::FFmpeg52.PixelFormat.PIX_FMT_RGB565LE;
                case global::FFmpeg56.AVPixelFormat.AV_PIX_FMT_BGRA:
                    return global::FFmpeg52.PixelFormat.PIX_FMT_BGRA;
                // ABGR maps back to ABGR, which mirrors the forward conversion, so a format
                // converted there and back returns the value it started with.
                case global::FFmpeg56.AVPixelFormat.AV_PIX_FMT_ABGR:
                    return global::FFmpeg52.PixelFormat.PIX_FMT_ABGR;
                // An unlisted FFmpeg56 format, including AV_PIX_FMT_NONE itself, comes back as
                // PIX_FMT_NONE. Callers can therefore test for that single value to detect a
                // format this wrapper cannot handle.
                default:
                    return global::FFmpeg52.PixelFormat.PIX_FMT_NONE;
            }
        }
        #endregion

        #region << Codec >>
        /// <summary>
        /// Converts the video codec from stream format representation to FFMPEG 56 representation.
        /// </summary>
        /// <param name="format">The video codec stream format all the metadata is represented in.</param>
        /// <returns>The converted video codec.</returns>
        public static global::FFmpeg56.AVCodecID ToFFmpeg56CodecID(this VideoSource.StreamFormat format)
        {
            // Maps twenty-one stream formats, one more than ToFFmpeg52CodecID. Names do not always
            // match one to one: AMR becomes the narrow-band AMR codec, G726 the ADPCM G726 codec
            // and WMV3 the VC1 codec.
            switch (format)
            {
                case VideoSource.StreamFormat.AAC:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_AAC;
                case VideoSource.StreamFormat.AMR:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_AMR_NB;
                case VideoSource.StreamFormat.FLV1:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_FLV1;
                case VideoSource.StreamFormat.G726:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_ADPCM_G726;
                case VideoSource.StreamFormat.H263:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_H263;
                case VideoSource.StreamFormat.H264:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_H264;
                // H265 has a case only in this FFmpeg56 mapping. ToFFmpeg52CodecID sends H265 to
                // its default, so the same stream format resolves to a real codec here but to
                // CODEC_ID_NONE there.
                case VideoSource.StreamFormat.H265:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_H265;
                case VideoSource.StreamFormat.MJPEG:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_MJPEG;
                case VideoSource.StreamFormat.MP3:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_MP3;
                case VideoSource.StreamFormat.MPEG2:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_MPEG2VIDEO;
                case VideoSource.StreamFormat.MPEG4:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_MPEG4;
                case VideoSource.StreamFormat.PCMA:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_PCM_ALAW;
                case VideoSource.StreamFormat.PCMU:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_PCM_MULAW;
                case VideoSource.StreamFormat.PCM_S16BE:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_PCM_S16BE;
                case VideoSource.StreamFormat.PCM_S16LE:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_FIRST_AUDIO;
                case VideoSource.StreamFormat.VP6:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_VP6;
                case VideoSource.StreamFormat.VP6F:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_VP6F;
                case VideoSource.StreamFormat.WMA1:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_WMAV1;
                case VideoSource.StreamFormat.WMA2:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_WMAV2;
                case VideoSource.StreamFormat.WMV1:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_WMV1;
                // WMV3 is mapped to the VC1 codec ID, matching ToFFmpeg52CodecID, ToStreamFormat
                // and the WVC1 FOURCC chosen in both ToFOURCC overloads.
                case VideoSource.StreamFormat.WMV3:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_VC1;
                // StreamFormat.Unknown and any format without a case here, such as one added to
                // the enum later, yield AV_CODEC_ID_NONE.
                default:
                    return global::FFmpeg56.AVCodecID.AV_CODEC_ID_NONE;
            }
        }
        /// <summary>
        /// Converts the video codec from stream format representation to FFMPEG 52 representation.
        /// </summary>
        /// <param name="format">The video codec stream format all the metadata is represented in.</param>
        /// <returns>The converted video codec.</returns>
        public static global::FFmpeg52.CodecID ToFFmpeg52CodecID(this VideoSource.StreamFormat format)
        {
            // Maps twenty stream formats, each to the FFmpeg52 codec that ToStreamFormat maps back
            // to the same format. For example, PCMA goes to CODEC_ID_PCM_ALAW and back to PCMA.
            switch (format)
            {
                case VideoSource.StreamFormat.AAC:
                    return global::FFmpeg52.CodecID.CODEC_ID_AAC;
                case VideoSource.StreamFormat.AMR:
                    return global::FFmpeg52.CodecID.CODEC_ID_AMR_NB;
                case VideoSource.StreamFormat.FLV1:
                    return global::FFmpeg52.CodecID.CODEC_ID_FLV1;
                case VideoSource.StreamFormat.G726:
                    return global::FFmpeg52.CodecID.CODEC_ID_ADPCM_G726;
                case VideoSource.StreamFormat.H263:
                    return global::FFmpeg52.CodecID.CODEC_ID_H263;
                case VideoSource.StreamFormat.H264:
                    return global::FFmpeg52.CodecID.CODEC_ID_H264;
                // There is no H265 case between H264 and MJPEG, so StreamFormat.H265 reaches the
                // default and returns CODEC_ID_NONE.
                case VideoSource.StreamFormat.MJPEG:
                    return global::FFmpeg52.CodecID.CODEC_ID_MJPEG;
                case VideoSource.StreamFormat.MP3:
                    return global::FFmpeg52.CodecID.CODEC_ID_MP3;
                case VideoSource.StreamFormat.MPEG2:
                    return global::FFmpeg52.CodecID.CODEC_ID_MPEG2VIDEO;
                case VideoSource.StreamFormat.MPEG4:
                    return global::FFmpeg52.CodecID.CODEC_ID_MPEG4;
                case VideoSource.StreamFormat.PCMA:
                    return global::FFmpeg52.CodecID.CODEC_ID_PCM_ALAW;
                case VideoSource.StreamFormat.PCMU:
                    return global::FFmpeg52.CodecID.CODEC_ID_PCM_MULAW;
                case VideoSource.StreamFormat.PCM_S16BE:
                    return global::FFmpeg52.CodecID.CODEC_ID_PCM_S16BE;
                case VideoSource.StreamFormat.PCM_S16LE:
                    return global::FFmpeg52.CodecID.CODEC_ID_PCM_S16LE;
                case VideoSource.StreamFormat.VP6:
                    return global::FFmpeg52.CodecID.CODEC_ID_VP6;
                case VideoSource.StreamFormat.VP6F:
                    return global::FFmpeg52.CodecID.CODEC_ID_VP6F;
                case VideoSource.StreamFormat.WMA1:
                    return global::FFmpeg52.CodecID.CODEC_ID_WMAV1;
                case VideoSource.StreamFormat.WMA2:
                    return global::FFmpeg52.CodecID.CODEC_ID_WMAV2;
                case VideoSource.StreamFormat.WMV1:
                    return global::FFmpeg52.CodecID.CODEC_ID_WMV1;
                case VideoSource.StreamFormat.WMV3:
                    return global::FFmpeg52.CodecID.CODEC_ID_VC1;
                // Unknown, H265 and any other format without a case return CODEC_ID_NONE. Pushing
                // that value through ToStreamFormat gives Unknown.
                default:
                    return global::FFmpeg52.CodecID.CODEC_ID_NONE;
            }
        }
        /// <summary>
        /// Converts the video codec from FFMPEG 52 representation to stream format representation.
        /// </summary>
        /// <param name="codecId">The video codec all the metadata is represented in.</param>
        /// <returns>The converted video codec.</returns>
        public static VideoSource.StreamFormat ToStreamFormat(this global::FFmpeg52.CodecID codecId)
        {
            // Inverse of ToFFmpeg52CodecID over the same twenty codecs. When a case is added or
            // changed there, the matching case here has to follow, or a format converted to
            // FFmpeg52 and back comes back as a different value.
            switch (codecId)
            {
                case global::FFmpeg52.CodecID.CODEC_ID_AAC:
                    return VideoSource.StreamFormat.AAC;
                case global::FFmpeg52.CodecID.CODEC_ID_AMR_NB:
                    return VideoSource.StreamFormat.AMR;
                case global::FFmpeg52.CodecID.CODEC_ID_FLV1:
                    return VideoSource.StreamFormat.FLV1;
                case global::FFmpeg52.CodecID.CODEC_ID_ADPCM_G726:
                    return VideoSource.StreamFormat.G726;
                case global::FFmpeg52.CodecID.CODEC_ID_H263:
                    return VideoSource.StreamFormat.H263;
                case global::FFmpeg52.CodecID.CODEC_ID_H264:
                    return VideoSource.StreamFormat.H264;
                case global::FFmpeg52.CodecID.CODEC_ID_MJPEG:
                    return VideoSource.StreamFormat.MJPEG;
                case global::FFmpeg52.CodecID.CODEC_ID_MP3:
                    return VideoSource.StreamFormat.MP3;
                case global::FFmpeg52.CodecID.CODEC_ID_MPEG2VIDEO:
                    return VideoSource.StreamFormat.MPEG2;
                case global::FFmpeg52.CodecID.CODEC_ID_MPEG4:
                    return VideoSource.StreamFormat.MPEG4;
                case global::FFmpeg52.CodecID.CODEC_ID_PCM_ALAW:
                    return VideoSource.StreamFormat.PCMA;
                case global::FFmpeg52.CodecID.CODEC_ID_PCM_MULAW:
                    return VideoSource.StreamFormat.PCMU;
                case global::FFmpeg52.CodecID.CODEC_ID_PCM_S16BE:
                    return VideoSource.StreamFormat.PCM_S16BE;
                case global::FFmpeg52.CodecID.CODEC_ID_PCM_S16LE:
                    return VideoSource.StreamFormat.PCM_S16LE;
                case global::FFmpeg52.CodecID.CODEC_ID_VP6:
                    return VideoSource.StreamFormat.VP6;
                case global::FFmpeg52.CodecID.CODEC_ID_VP6F:
                    return VideoSource.StreamFormat.VP6F;
                case global::FFmpeg52.CodecID.CODEC_ID_WMAV1:
                    return VideoSource.StreamFormat.WMA1;
                case global::FFmpeg52.CodecID.CODEC_ID_WMAV2:
                    return VideoSource.StreamFormat.WMA2;
                case global::FFmpeg52.CodecID.CODEC_ID_WMV1:
                    return VideoSource.StreamFormat.WMV1;
                // VC1 maps to WMV3, not to a VC1 stream format. This keeps the pairing used by
                // ToFFmpeg52CodecID, where WMV3 maps to CODEC_ID_VC1.
                case global::FFmpeg52.CodecID.CODEC_ID_VC1:
                    return VideoSource.StreamFormat.WMV3;
                // Every FFmpeg52 codec outside the twenty listed, including CODEC_ID_NONE, is
                // reported as Unknown rather than raising an exception.
                default:
                    return VideoSource.StreamFormat.Unknown;
            }
        }

        /// <summary>
        /// Converts the video codec from FFMPEG 52 representation to video codec FOURCC representation.
        /// </summary>
        /// <param name="codecId">The video codec all the metadata is represented in.</param>
        /// <returns>The converted video codec.</returns>
        public static int ToFOURCC(this global::FFmpeg52.CodecID codecId)
        {
            // Only six video codecs have a FOURCC. Audio codecs, FLV1, MPEG2, VP6 and VP6F fall to
            // the default, and each code is built from a four-character string by
            // VideoSource.ToolsClass.MmioStringToFOURCC.
            switch (codecId)
            {
                case global::FFmpeg52.CodecID.CODEC_ID_H263:
                    return VideoSource.ToolsClass.MmioStringToFOURCC("H263", 0);
                case global::FFmpeg52.CodecID.CODEC_ID_H264:
                    return VideoSource.ToolsClass.MmioStringToFOURCC("H264", 0);
                case global::FFmpeg52.CodecID.CODEC_ID_MJPEG:
                    return VideoSource.ToolsClass.MmioStringToFOURCC("JPEG", 0);
                // MPEG4 is identified by the XVID code and MJPEG, above it, by the JPEG code.
                // Neither code repeats the codec's own name.
                case global::FFmpeg52.CodecID.CODEC_ID_MPEG4:
                    return VideoSource.ToolsClass.MmioStringToFOURCC("XVID", 0);
                case global::FFmpeg52.CodecID.CODEC_ID_WMV1:
                    return VideoSource.ToolsClass.MmioStringToFOURCC("WMV1", 0);
                case global::FFmpeg52.CodecID.CODEC_ID_VC1:
                    return VideoSource.ToolsClass.MmioStringToFOURCC("WVC1", 0);
                // -1 is the sentinel for a codec with no FOURCC here, so callers must test for it
                // before passing the value on as a codec code.
                default:
                    return -1;
            }
        }
        /// <summary>
        /// Converts the video codec from stream format representation to video codec FOURCC representation.
        /// </summary>
        /// <param name="format">The video codec stream format all the metadata is represented in.</param>
        /// <returns>The converted video codec.</returns>
        public static int ToFOURCC(this VideoSource.StreamFormat format)
        {
            // Gives the same six results as calling ToFFmpeg52CodecID and then the CodecID
            // overload of ToFOURCC. For example, StreamFormat.WMV3 and CODEC_ID_VC1 both produce
            // the WVC1 code.
            switch (format)
            {
                case VideoSource.StreamFormat.H263:
                    return VideoSource.ToolsClass.MmioStringToFOURCC("H263", 0);
                case VideoSource.StreamFormat.H264:
                    return VideoSource.ToolsClass.MmioStringToFOURCC("H264", 0);
                case VideoSource.StreamFormat.MJPEG:
                    return VideoSource.ToolsClass.MmioStringToFOURCC("JPEG", 0);
                case VideoSource.StreamFormat.MPEG4:
                    return VideoSource.ToolsClass.MmioStringToFOURCC("XVID", 0);
                case VideoSource.StreamFormat.WMV1:
                    return VideoSource.ToolsClass.MmioStringToFOURCC("WMV1", 0);
                // WMV3 yields the WVC1 code, in line with the CodecID overload, where the VC1
                // codec also maps to WVC1.
                case VideoSource.StreamFormat.WMV3:
                    return VideoSource.ToolsClass.MmioStringToFOURCC("WVC1", 0);
                // Every other format returns -1, including H265 even though ToFFmpeg56CodecID
                // recognises it, and also Unknown.
                default:
                    return -1;
            }
        }
        #endregion
    }
}
