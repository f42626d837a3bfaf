using System;
using Peldatro.Player;

namespace Peldatro.DirectDraw
{
    /// <summary>
    /// On-screen text of archive playback: the presenter sets the title and time of each frame it
    /// paints.
    /// </summary>
    public class FramePresenterOsdSettings : OsdSettings
    {
        public string deviceTitle = "";
        public DateTime frameTime;

        public override string DeviceTitle
        {
            get { return deviceTitle; }
        }

        public override DateTime DisplayedTime
        {
            get { return frameTime; }
        }
    }
}
