using System;
using System.Runtime.InteropServices;

namespace Peldatro.FFmpegWrapper.CodecSpecification
{
    /// <summary>
    /// This translation is based on: FFmpeg libavcodec/aacenc.h
    /// </summary>
    public struct AACEncContext
    {
        //PutBitContext pb;
        public FFmpeg52.PutBitContext pb;
        //FFTContext mdct1024;                     ///< long (1024 samples) frame transform context
        public FFTContext mdct1024;
        //FFTContext mdct128;                      ///< short (128 samples) frame transform context
        public FFTContext mdct128;
        //DSPContext dsp;
        public FFmpeg52.DSPContext dsp;
        //DECLARE_ALIGNED(16, float,  output)[2048];          ///< temporary buffer for mdct input
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
        public float[] output;          ///< temporary buffer for mdct input

        //int16_t *samples;                        ///< saved preprocessed input

        public IntPtr samples;               ///< saved preprocessed input

        /// <summary>
        /// Field order and sizes must match the native struct exactly, or every later field is read
        /// from the wrong offset.
        /// </summary>
        public int samplerate_index;                ///< MPEG-4 samplerate index

        /// <summary>
        /// This is a native pointer; it is not marshalled as an array.
        /// </summary>
        public IntPtr cpe;              ///< channel elements

        //FFPsyContext psy;
        public FFPsyContext psy;

        //struct AACPsyContext *psypp;             ///< AAC-specific psy context data
        public IntPtr psypp;
        //AACCoefficientsEncoder *coder;
        public IntPtr coder;           ///< coefficients encoder

        /// <summary>
        /// Inline arrays above use ByValArray with exact SizeConst, because each element adds to
        /// the offset of these fields.
        /// </summary>
        public int cur_channel;                     ///< current channel for coder context
        public int last_frame;                      ///< has next frame flush passed?

        /// <summary>
        /// Declared as float to match the native 4-byte field.
        /// </summary>
        public float lambda;                          ///< allowed distortion
        //DECLARE_ALIGNED(16, int,    qcoefs)[96];            ///< quantized coefficients
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 96)]
        public int[] qcoefs;            ///< quantized coefficients

        //DECLARE_ALIGNED(16, float,  scoefs)[1024];          ///< scaled coefficients
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public float[] scoefs;          ///< scaled coefficients
    }
}
