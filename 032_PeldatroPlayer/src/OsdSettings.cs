/*
 * Holds the on-screen display options that BasePlayer reads when it draws text into frames: which
 * items to show, the text color, the font and alignment, and the values shown. The value
 * properties are virtual and here return an empty title, zero bitrate and framerate, and the
 * current local time, so subclasses can override them. With a framerate of 0, BasePlayer rebuilds
 * the text on every frame.
 */
using System;
using Peldatro.DirectDraw;

namespace Peldatro.Player
{
    public class OsdSettings : IDisposable
    {
        /// <summary>
        /// The OSD as a whole is on by default, while every item flag below defaults to false, so
        /// nothing is shown until items are enabled.
        /// </summary>
        private bool isOsdOn = true;

        public bool IsOsdOn
        {
            get { return isOsdOn; }
            set
            {
                isOsdOn = value;
            }
        }

        private bool isDeviceTitleShow;

        public virtual bool IsDeviceTitleShow
        {
            get { return isDeviceTitleShow; }
            set { isDeviceTitleShow = value; }
        }

        private bool isDateShow;

        public virtual bool IsDateShow
        {
            get { return isDateShow; }
            set { isDateShow = value; }
        }

        private bool isTimeShow;

        public virtual bool IsTimeShow
        {
            get { return isTimeShow; }
            set { isTimeShow = value; }
        }

        private bool isWeekDayShow;

        public virtual bool IsWeekDayShow
        {
            get { return isWeekDayShow; }
            set { isWeekDayShow = value; }
        }

        private bool isVideoBitrateShow;

        public virtual bool IsVideoBitrateShow
        {
            get { return isVideoBitrateShow; }
            set { isVideoBitrateShow = value; }
        }

        private bool isVideoFramerateShow;

        public virtual bool IsVideoFramerateShow
        {
            get { return isVideoFramerateShow; }
            set { isVideoFramerateShow = value; }
        }

        public virtual string DeviceTitle
        {
            get { return ""; }
        }

        public virtual double VideoBitrate
        {
            get { return 0; }
        }

        /// <summary>
        /// BasePlayer compares its frame counter against this value to decide when to rebuild the
        /// text.
        /// </summary>
        public virtual double VideoFramerate
        {
            get { return 0; }
        }

        /// <summary>
        /// Read once per rebuild by BasePlayer for both the time and the date lines.
        /// </summary>
        public virtual DateTime DisplayedTime
        {
            get { return DateTime.Now; }
        }


        private System.Drawing.Color titleColor = System.Drawing.Color.White;

        public System.Drawing.Color TitleColor
        {
            get { return titleColor; }
            set { titleColor = value; }
        }

        /// <summary>
        /// Default 9-point Arial; BasePlayer copies it into its title drawer only when that drawer
        /// is created.
        /// </summary>
        private System.Drawing.Font titleFont = new System.Drawing.Font("Arial", 9);

        public System.Drawing.Font TitleFont
        {
            get { return titleFont; }
            set { titleFont = value; }
        }

        /// <summary>
        /// Defaults to the enum's zero value and is applied by BasePlayer on every drawn frame.
        /// </summary>
        private TitleAlign osdAlign;

        public TitleAlign OsdAlign
        {
            get { return osdAlign; }
            set { osdAlign = value; }
        }

        #region IDisposable Members

        /// <summary>
        /// Does nothing in this class; it is virtual so subclasses can release their own resources.
        /// </summary>
        public virtual void Dispose()
        {
        }

        #endregion
    }
}
