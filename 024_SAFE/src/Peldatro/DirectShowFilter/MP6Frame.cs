/*
 * Holds one MP6 frame: a frame header, video and audio extension headers created empty, a duration
 * and the content bytes.
 */
namespace Peldatro.DirectShowFilter
{
    // MP6帧结构
    internal class MP6Frame
    {
        public HV_FRAME_HEAD  frameHead = new HV_FRAME_HEAD();      // 帧头
        public EXT_FRAME_VIDEO_HEAD extVideoFrameHead = new EXT_FRAME_VIDEO_HEAD(); // 视频帧头
        public EXT_FRAME_AUDIO_HEAD extAudioFrameHead = new EXT_FRAME_AUDIO_HEAD(); // 音频帧头

        public int duration;    // 帧时长
        /// <summary>
        /// Unlike the headers, content is not initialized and stays null until assigned.
        /// </summary>
        public byte[] content;  // 帧内容
    }
}
