namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// Audio encode types of the camera's extended frame head (the ones the MP6 frames name;
    /// 5 is µ-law as in FrameStreamMP6.NativeAudioFormat).
    /// </summary>
    public enum VI_FRAME_CODEC_TYPE
    {
        VI_FRAME_G711A = 4,
        VI_FRAME_G711U = 5
    }

    /// <summary>
    /// Video encode types of the camera's extended frame head (as FrameStreamMP6.NativeVideoFormat maps them).
    /// </summary>
    public static class VI_VIDEO_CODEC_TYPE
    {
        public const int H264 = 2;
    }
}
