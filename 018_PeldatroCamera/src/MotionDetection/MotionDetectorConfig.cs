using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Schedule;

namespace Peldatro.MotionDetection
{
    /// <summary>
    /// Settings of one motion detector: its areas on a grid of MonitoredColumnCount x
    /// MonitoredRowCount cells, its state, and the schedule of the days it watches
    /// (ScheduleTask.DOW 0..6 Monday..Sunday, 7 every day). The Is* flags tell the editor which
    /// values the camera keeps per detector and which per area.
    /// </summary>
    [Serializable]
    public class MotionDetectorConfig : ICloneable
    {
        public const int MONITORED_PERIODS_COUNT = 8;

        public bool IsDetectorOn { get; set; }
        public bool DetectorOnOff { get { return IsDetectorOn; } set { IsDetectorOn = value; } }
        public MotionDetectorState State { get; set; }
        public bool ScheduleOnOff { get; set; }
        public bool IsScheduleEnabled { get; set; }
        public bool IsThresholdEnabled { get; set; }
        public bool IsThresholdShared { get; set; }
        public bool IsSensitivityShared { get; set; }
        public bool IsAlarmDelayShared { get; set; }
        public bool IsAreaIntersectPossible { get; set; }
        public int MonitoredAreaMaxCount { get; set; }
        public int MonitoredRowCount { get; set; }
        public int MonitoredColumnCount { get; set; }
        public int SensetivityStep { get; set; }
        public MonitoredAreaCollection MonitoredAreas { get; private set; }
        public Dictionary<int, ScheduleTask> WeeklySchedule { get; set; }
        public List<ScheduleInterval> ScheduleIntervals { get; set; }

        public MotionDetectorConfig()
        {
            MonitoredAreas = new MonitoredAreaCollection();
            WeeklySchedule = new Dictionary<int, ScheduleTask>(MONITORED_PERIODS_COUNT);
            for (int i = 0; i < MONITORED_PERIODS_COUNT; i++)
            {
                WeeklySchedule[i] = new MotionDetectorDaySchedule(i, DateTime.MinValue, DateTime.MinValue) { IsUsed = false };
            }
        }

        /// <summary>
        /// Whether area may be added: the areas stay under MonitoredAreaMaxCount, inside the grid,
        /// and apart from each other unless IsAreaIntersectPossible.
        /// </summary>
        public bool CanAddArea(Rectangle area)
        {
            return MonitoredAreas.Count < MonitoredAreaMaxCount && area.Width > 0 && area.Height > 0
                && new Rectangle(0, 0, MonitoredColumnCount, MonitoredRowCount).Contains(area)
                && (IsAreaIntersectPossible || !MonitoredAreas.Any(a => a.Bounds.IntersectsWith(area)));
        }

        public object Clone()
        {
            var copy = (MotionDetectorConfig)MemberwiseClone();
            copy.MonitoredAreas = MonitoredAreas.Clone();
            copy.WeeklySchedule = WeeklySchedule.ToDictionary(e => e.Key, e => e.Value == null ? null : (ScheduleTask)e.Value.Clone());
            copy.ScheduleIntervals = ScheduleIntervals == null ? null : ScheduleIntervals.ToList();
            return copy;
        }
    }

    [Serializable]
    public class MonitoredAreaCollection : List<MonitoredArea>
    {
        public MonitoredAreaCollection Clone()
        {
            var copy = new MonitoredAreaCollection();
            copy.AddRange(this.Select(a => (MonitoredArea)a.Clone()));
            return copy;
        }
    }
}
