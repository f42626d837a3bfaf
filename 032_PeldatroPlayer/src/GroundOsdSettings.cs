using Peldatro.CameraStream;
using VideoSource;

namespace Peldatro.Player
{
    /// <summary>
    /// On-screen text of a live stream: what is shown comes from the camera's text overlay
    /// options, the frame rate and bitrate are the stream's measured ones.
    /// </summary>
    public class GroundOsdSettings : OsdSettings
    {
        private readonly string deviceTitle = "";
        private readonly StreamInfo streamInfo;

        public GroundOsdSettings(IAMTextOverlay textOverlay, StreamInfo streamInfo)
        {
            this.streamInfo = streamInfo;
            if (textOverlay != null)
            {
                deviceTitle = textOverlay.Title;
                IsDeviceTitleShow = textOverlay.IsVisibleTitle;
                IsDateShow = textOverlay.IsVisibleDate;
                IsTimeShow = textOverlay.IsVisibleTime;
                IsWeekDayShow = textOverlay.IsVisibleWeek;
                IsVideoBitrateShow = IsVideoFramerateShow = textOverlay.IsVisibleBitrate;
            }
        }

        public override string DeviceTitle
        {
            get { return deviceTitle; }
        }

        public override double VideoBitrate
        {
            get { return streamInfo != null ? streamInfo.RealVideoBps : 0; }
        }

        public override double VideoFramerate
        {
            get { return streamInfo != null ? streamInfo.RealVideoFps : 0; }
        }
    }

    /// <summary>
    /// Queue lengths of a GroundPlayer at one moment.
    /// </summary>
    public class GroundPlayerStatistic
    {
        public int incomingAudioQueueTotal;
        public int incomingAudioQueueVacantTotal;
        public int incomingVideoQueueTotal;
        public int incomingVideoQueueVacantTotal;
        public int decodeVideoQueueTotal;
        public int decodeVideoQueueVacantTotal;
    }

    /// <summary>
    /// Look of the video panels the players draw on.
    /// </summary>
    internal class Settings
    {
        internal static readonly Settings instance = new Settings();
        internal System.Drawing.Color videoPanelBackColor = System.Drawing.Color.Black;
    }
}
