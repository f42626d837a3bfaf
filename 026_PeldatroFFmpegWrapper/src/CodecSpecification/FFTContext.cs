using System;


namespace Peldatro.FFmpegWrapper.CodecSpecification
{
    /// <summary>
    /// For reference: FFmpeg libavcodec/fft.h
    /// </summary>
    public struct FFTContext
    {
        //int nbits;
        public int nbits;
        //int inverse;
        public int inverse;

        //uint16_t *revtab;
        public IntPtr revtab;
        //FFTComplex *tmp_buf;
        public IntPtr tmp_buf;
        //int mdct_size; ///< size of MDCT input
        public int mdct_size;
        //int mdct_bits; ///< n = 2^nbits
        public int mdct_bits;
        //FFTSample *tcos;
        public IntPtr tcos;
        //FFTSample *tsin;
        public IntPtr tsin;

        //void (*fft_permute)(struct FFTContext *s, FFTComplex *z);
        //void (*fft_calc)(struct FFTContext *s, FFTComplex *z);
        //void (*imdct_calc)(struct FFTContext *s, FFTSample *output, const FFTSample *input);
        //void (*imdct_half)(struct FFTContext *s, FFTSample *output, const FFTSample *input);
        //void (*mdct_calc)(struct FFTContext *s, FFTSample *output, const FFTSample *input);

        public IntPtr fft_permute;
        /// <summary>
        /// The function pointers stay IntPtr; calling them needs a delegate from
        /// Marshal.GetDelegateForFunctionPointer.
        /// </summary>
        public IntPtr fft_calc;
        public IntPtr imdct_calc;
        public IntPtr imdct_half;
        public IntPtr mdct_calc;
        /// <summary>
        /// Comes after the five function pointers, so its offset changes with pointer size (4 or 8
        /// bytes).
        /// </summary>
        public int permutation;

    }
}
