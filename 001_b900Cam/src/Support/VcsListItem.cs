/*
 * Pairs a video coding standard with a profile index and, optionally, the main-profile resolution.
 * All three values are fixed at construction.
 */
using VideoSource;

namespace b900Cam.Support
{
    public class VcsListItem
    {
        public VideoCodingStandart VideoCodingStandart { get; private set; }
        public int ProfileIndex { get; private set; }
        public VideoResolution MainProfileResolution { get; private set; }        

        /// <summary>
        /// Leaves MainProfileResolution null, so readers must handle a missing resolution.
        /// </summary>
        public VcsListItem(VideoCodingStandart videoCodingStandart, int profileIndex)
        {
            VideoCodingStandart = videoCodingStandart;
            ProfileIndex = profileIndex;
            MainProfileResolution = null;
        }

        public VcsListItem(VideoCodingStandart videoCodingStandart, int profileIndex, VideoResolution mainStreamResolution)
        {
            VideoCodingStandart = videoCodingStandart;
            ProfileIndex = profileIndex;
            MainProfileResolution = mainStreamResolution;
        }
    }
}
