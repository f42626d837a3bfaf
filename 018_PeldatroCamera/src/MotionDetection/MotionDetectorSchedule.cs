using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Schedule;

namespace Peldatro.MotionDetection
{
    /// <summary>
    /// A schedule entry of a motion detector under its older names: DayOfWeek is the DOW and
    /// BeginTime the StartTime of the ScheduleTask.
    /// </summary>
    [Serializable]
    public class MotionDetectorDaySchedule : ScheduleTask
    {
        public int DayOfWeek
        {
            get { return DOW; }
            set { DOW = value; }
        }

        public DateTime BeginTime
        {
            get { return StartTime; }
            set { StartTime = value; }
        }

        public MotionDetectorDaySchedule()
        {
        }

        public MotionDetectorDaySchedule(int dayOfWeek, DateTime beginTime, DateTime endTime)
            : base(dayOfWeek, beginTime, endTime)
        {
        }
    }

    /// <summary>
    /// A numbered time interval of the camera's detector schedule, holding on the given days.
    /// </summary>
    [Serializable]
    public class ScheduleInterval
    {
        public DayOfWeek[] Days;
        public int Index { get; set; }
        public bool IsActive { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }

        public ScheduleInterval(IEnumerable days)
        {
            Days = days.Cast<DayOfWeek>().ToArray();
        }

        public ScheduleInterval(IEnumerable days, DateTime beginTime, DateTime endTime)
            : this(days)
        {
            BeginTime = beginTime;
            EndTime = endTime;
            IsActive = true;
        }

        /// <summary>
        /// The interval numbered index; a number not in the list yields null.
        /// </summary>
        public static ScheduleInterval GetIntervalByIndex(List<ScheduleInterval> intervals, int index)
        {
            return intervals.FirstOrDefault(i => i.Index == index);
        }
    }

    /// <summary>
    /// State of a motion detector. Enabled (also Active, MovingState) is the camera's own
    /// detector on; Stream (MovingOdsState) detection over the video stream.
    /// </summary>
    public enum MotionDetectorState
    {
        Enabled,
        Disabled,
        Scheduled,
        Stream,
        // the same states under the names other driver versions use
        Enable = Enabled, Active = Enabled, MovingState = Enabled,
        Disable = Disabled, Off = Disabled,
        Schedule = Scheduled,
        MovingOdsState = Stream
    }
}
