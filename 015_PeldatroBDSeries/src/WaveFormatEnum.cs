namespace Peldatro.BDSeries
{
    /// <summary>
    /// Wave format tags of an audio stream (mmreg.h).
    /// </summary>
    public enum WaveFormatEnum : ushort
    {
        WAVE_FORMAT_PCM = 1
    }
}
