using System;

namespace Peldatro.FFmpegWrapper.CodecSpecification
{
    /// <summary>
    /// For reference: FFmpeg libavcodec/aaccoder.h
    /// </summary>
    public struct AACCoefficientsEncoder
    {
        /// <summary>
        /// void (*search_for_quantizers)(AVCodecContext *avctx, AACEncContext *s, SingleChannelElement *sce, const float lambda);
        /// </summary>
        public IntPtr search_for_quantizers;
        /// <summary>
        /// void (*encode_window_bands_info)(struct AACEncContext *s, SingleChannelElement *sce, int win, int group_len, const float lambda);
        /// </summary>
        public IntPtr encode_window_bands_info;

        /// <summary>
        /// void (*quantize_and_encode_band)(struct AACEncContext *s, PutBitContext *pb, const float *in, int size, int scale_idx, int cb, const float lambda, int rtz);
        /// </summary>
        public IntPtr quantize_and_encode_band;
        /// <summary>
        /// void (*search_for_ms)(struct AACEncContext *s, ChannelElement *cpe, const float lambda);
        /// </summary>
        public IntPtr search_for_ms;
    }
}
