using System;

namespace Peldatro.FFmpegWrapper.CodecSpecification
{
    /// <summary>
    /// For reference: FFmpeg libavcodec/psymodel.h
    /// </summary>
    public struct FFPsyContext
    {
        //AVCodecContext *avctx;
        /// <summary>
        /// AVCodecContext*
        /// </summary>
        public IntPtr avctx;
        //const struct FFPsyModel *model;
        /// <summary>
        /// FFPsyModel*
        /// </summary>
        public IntPtr model;
        //FFPsyBand *psy_band;                    ///< bands info for single channel
        /// <summary>
        /// FFPsyBand*
        /// </summary>
        public IntPtr psy_band;
        //FFPsyChannelGroup *ch;                  ///< channels info
        /// <summary>
        /// FFPsyChannelGroup*
        /// </summary>
        public IntPtr bands;
        /// <summary>
        /// int*
        /// </summary>
        public IntPtr num_bands;
        
        /// <summary>
        /// The int must stay between the two pointers to keep the native layout; the field names
        /// here do not match the native comments above them.
        /// </summary>
        public int num_lens;
        /// <summary>
        /// void*
        /// </summary>
        public IntPtr model_priv_data;
    }
}
