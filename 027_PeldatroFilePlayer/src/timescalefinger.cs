/*
 * A draggable label marks a point on a time scale and converts between its horizontal pixel
 * position and a time of day. LeftTimeBound, IntervalMinutes and IntervalWidth define the scale
 * and must be set before positions mean anything. GetTimeByPos and the SetCurrentTime overloads
 * map between the finger's right edge and minutes. A time set from code is kept so the tooltip and
 * message label show it exactly until the finger moves another way. Drags, and moves from code
 * that change the position, raise CurrentDateTimeChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Peldatro.FilePlayer
{
    public class TimeScaleFinger : Label
    {
        public event Action<DateTime> CurrentDateTimeChanged;
        private readonly ToolTip toolTip = new ToolTip();
        private Label messageLabel;
        /// <summary>
        /// MinValue means no assigned time; CurrentTimeText then derives the time from the
        /// position.
        /// </summary>
        private DateTime manualAssignedTime = DateTime.MinValue;
        private DateTime leftTimeBound = new DateTime(0);
        /// <summary>
        /// Set only while SetCurrentTime(DateTime) moves the finger, so OnLocationChanged keeps
        /// manualAssignedTime for that move.
        /// </summary>
        private bool isProgramLocationChanged;
        private Control backing;
        private int intervalMinutes;
        private int intervalWidth;

        public Control Backing
        {
            get => backing;
            set
            {
                backing = value;
                if (backing != null)
                {
                    // Looks for a Label named lblMessage among the backing's children; each
                    // non-matching control resets messageLabel to null before the search
                    // continues, and a match stops the loop.
                    foreach (Control control in backing.Controls)
                    {
                        if ((control is Label) && control.Name == "lblMessage")
                        {
                            messageLabel = (Label) control;
                            break;
                        }
                        messageLabel = null;
                    }
                    toolTip.SetToolTip(this, CurrentTimeText);
                }
            }
        }

        /// <summary>
        /// Тайм тега самого левого интервала
        /// </summary>
        public DateTime LeftTimeBound
        {
            get => leftTimeBound;
            set => leftTimeBound = value;
        }

        /// <summary>
        /// Размер интревала шкалы времени в минутах
        /// </summary>
        public int IntervalMinutes
        {
            get => intervalMinutes;
            set => intervalMinutes = value;
        }

        /// <summary>
        /// Ширина интервала шкалы времени
        /// </summary>
        public int IntervalWidth
        {
            get => intervalWidth;
            set => intervalWidth = value;
        }

        private string CurrentTimeText
        {
            get
            {
                var time = GetCurrentTime();
                // An assigned time replaces the position-derived one, which is only as precise as
                // one pixel of the scale.
                if (manualAssignedTime != DateTime.MinValue)
                {
                    time = manualAssignedTime;
                }
                return string.Format(Messages.TimeScaleFingerToolTipText, time.Hour.ToString(), time.Minute.ToString(),
                                     time.Second.ToString());
            }
        }

        public TimeScaleFinger()
        {
            toolTip.Active = true;
            toolTip.AutoPopDelay = 15000;
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            // Any move not made by SetCurrentTime(DateTime) makes the finger's position the source
            // of its time again.
            if (!isProgramLocationChanged)
            {
                manualAssignedTime = DateTime.MinValue;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                var location = Location;
                if (messageLabel != null)
                {
                    messageLabel.Visible = true;
                }
                manualAssignedTime = DateTime.MinValue;
                // DoDragDrop returns only when the drag ends; unless it ends with a Move effect,
                // the finger goes back to where the drag started.
                if (DoDragDrop(this, DragDropEffects.Move) != DragDropEffects.Move)
                {
                    Location = location;
                }
                else if (toolTip.GetToolTip(this) != CurrentTimeText)
                {
                    toolTip.SetToolTip(this, CurrentTimeText);
                }
                if (messageLabel != null)
                {
                    messageLabel.Visible = false;
                }
                // Raised after every left-button drag, whether or not the finger ended up moving.
                if (CurrentDateTimeChanged != null)
                {
                    CurrentDateTimeChanged(GetCurrentTime());
                }
            }
            else if (toolTip.GetToolTip(this) != CurrentTimeText)
            {
                toolTip.SetToolTip(this, CurrentTimeText);
            }
        }

        public void DrawMessage(Point mousePoint)
        {
            if (messageLabel != null)
            {
                messageLabel.Text = CurrentTimeText;
                // Places the label 15 pixels below and 10 right of the mouse, or, if that would
                // overflow the backing's display area, 2 pixels inside its bottom or right edge.
                var messageY = mousePoint.Y + 15 + messageLabel.Height <= backing.DisplayRectangle.Height
                                   ? mousePoint.Y + 15
                                   : backing.Height - messageLabel.Height - 2;
                var messageX = mousePoint.X + 10 + messageLabel.Width <= backing.DisplayRectangle.Width
                                   ? mousePoint.X + 10
                                   : backing.Width - messageLabel.Width - 2;
                messageLabel.SetBounds(messageX, messageY, messageLabel.Width, messageLabel.Height);
            }
        }

        public DateTime GetCurrentTime()
        {
            return GetTimeByPos(Left);
        }

        public DateTime GetTimeByPos(int left)
        {
            if (intervalWidth == 0)
            {
                return leftTimeBound;
            }
            // The time is read at the finger's right edge: with IntervalWidth 40, IntervalMinutes
            // 60 and Width 4, left 37 gives 41/40*60 = 61.5 minutes, so 61 minutes and 30 seconds,
            // added to LeftTimeBound as 1:01:30.
            int totalMinutes = (int) ((left + Width)/(double) intervalWidth*intervalMinutes);
            double remainder = ((left + Width)/(double) intervalWidth*intervalMinutes) - totalMinutes;
            var seconds = (int) (remainder*60);
            // At the leftmost position the time is exactly LeftTimeBound.
            if (left == 0)
            {
                totalMinutes = 0;
                seconds = 0;
            }
            else if ((intervalMinutes == 60 && left == intervalWidth*24 - Width - 1)
                     || (intervalMinutes != 60 && left == intervalWidth*30 - Width - 1))
            {
                totalMinutes = (int) ((left + Width + 1)/(double) intervalWidth*intervalMinutes - 1);
                seconds = 59;
            }
            var hours = totalMinutes/60;
            totalMinutes -= hours*60;
            return leftTimeBound.Add(new TimeSpan(hours, totalMinutes, seconds));
        }

        public int GetPosByTime(DateTime dateTime)
        {
            const int xOffset = 0;
            int left = Left;
            TimeSpan ts = dateTime.TimeOfDay;
            // Hourly scales measure from midnight; other scales subtract only LeftTimeBound's
            // whole hour, ignoring its minutes. Hourly with the numbers above, 01:30 gives
            // 90/60*40 - 4 = 56; results below zero clamp to 0.
            if (intervalMinutes == 60)
            {
                left = Math.Max(
                    (int) (ts.TotalMinutes/intervalMinutes*intervalWidth) - Width + xOffset, 0);
            }
            else
            {
                left = Math.Max(
                    (int) ((ts.TotalMinutes - leftTimeBound.Hour*60)/intervalMinutes*intervalWidth) - Width + xOffset, 0);
            }
            return left;
        }

        public void SetCurrentTime(int curMinutes)
        {
            if (InvokeRequired)
            {
                // Invoke runs the call on the control's UI thread and waits for it to finish.
                Invoke(new SetCurrentTimeMinutesDelegate(SetCurrentTime), curMinutes);
            }
            else
            {
                // Clears any assigned time; isProgramLocationChanged stays false here, so
                // OnLocationChanged also clears it when Left changes.
                manualAssignedTime = DateTime.MinValue;
                const int xOffset = 0;
                var previousLeft = Left;
                if (intervalMinutes == 60)
                {
                    Left = Math.Max((int)(curMinutes / (double)intervalMinutes * intervalWidth) - Width + xOffset, 0);
                }
                else
                {
                    Left = Math.Max((int)((curMinutes - leftTimeBound.Hour * 60) / (double)intervalMinutes * intervalWidth) - Width + xOffset, 0);
                }
                // The event fires only when the rounded pixel position actually changes.
                if (previousLeft != Left && CurrentDateTimeChanged != null)
                {
                    CurrentDateTimeChanged(GetCurrentTime());
                }
            }
        }

        public void SetCurrentTime(DateTime dateTime)
        {
            if (InvokeRequired)
            {
                Invoke(new SetCurrentTimeDateTimeDelegate(SetCurrentTime), dateTime);
            }
            else
            {
                // Keeps the exact time for display, since the pixel position cannot hold it; the
                // flag stops OnLocationChanged from clearing it while Left is set.
                manualAssignedTime = dateTime;
                isProgramLocationChanged = true;
                const int xOffset = 0;
                var previousLeft = Left;
                var ts = dateTime.TimeOfDay;
                if (intervalMinutes == 60)
                {
                    Left = Math.Max((int)(ts.TotalMinutes / intervalMinutes * intervalWidth) - Width + xOffset, 0);
                }
                else
                {
                    Left = Math.Max((int)((ts.TotalMinutes - leftTimeBound.Hour * 60) / intervalMinutes * intervalWidth) - Width + xOffset, 0);
                }
                if (previousLeft != Left && CurrentDateTimeChanged != null)
                {
                    // Passes the assigned time, not the one read back from the new position.
                    CurrentDateTimeChanged(dateTime);
                }
                isProgramLocationChanged = false;
            }
        }

        private delegate void SetCurrentTimeDateTimeDelegate(DateTime dateTime);
        private delegate void SetCurrentTimeMinutesDelegate(int curMinutes);
    }
}
