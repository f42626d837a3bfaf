/*
 * Frame request kinds: top, bottom or next, each for either video or audio.
 */
namespace Peldatro.DirectShowFilter
{
    public enum FrameRequestType
    {
        TopVideo,
        TopAudio,
        BottomVideo,
        BottomAudio,
        NextVideo,
        NextAudio
    }
}
