using System;
using System.Drawing;

namespace Peldatro.MotionDetection
{
    /// <summary>
    /// One area of a motion detector, in cells of the detector grid, with its sensitivity,
    /// threshold and the delay (seconds) before its alarm is dropped.
    /// </summary>
    [Serializable]
    public class MonitoredArea : ICloneable
    {
        public Rectangle Bounds { get; set; }
        public bool IsEnabled { get; set; }
        public int Sensitivity { get; set; }
        public int SensitivityMin { get; set; }
        public int SensitivityMax { get; set; }
        public int Threshold { get; set; }
        public int AlarmDelay { get; set; }

        /// <summary>
        /// The area covers at least one cell.
        /// </summary>
        public bool IsBoundSquare
        {
            get { return Bounds.Width > 0 && Bounds.Height > 0; }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            var other = obj as MonitoredArea;
            return other != null && Bounds == other.Bounds && IsEnabled == other.IsEnabled && Sensitivity == other.Sensitivity
                && Threshold == other.Threshold && AlarmDelay == other.AlarmDelay;
        }

        public override int GetHashCode()
        {
            return Bounds.GetHashCode();
        }
    }
}
