using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VideoSource;

namespace Peldatro.Camera
{
    /// <summary>
    /// A week of schedule intervals: one list a day plus Everyday, the intervals that hold on
    /// every day. The left* values are the free interval slots a day still has.
    /// </summary>
    [Serializable]
    public class CamSchedule
    {
        /// <summary>
        /// Interval slots a camera day line holds.
        /// </summary>
        public const int DayIntervalsMax = 4;

        public bool Enabled;
        public bool NSeriesMode;
        public bool NewModel;

        public List<ScheduleElement> Everyday = new List<ScheduleElement>();
        public List<ScheduleElement> Monday = new List<ScheduleElement>();
        public List<ScheduleElement> Tuesday = new List<ScheduleElement>();
        public List<ScheduleElement> Wednesday = new List<ScheduleElement>();
        public List<ScheduleElement> Thursday = new List<ScheduleElement>();
        public List<ScheduleElement> Friday = new List<ScheduleElement>();
        public List<ScheduleElement> Saturday = new List<ScheduleElement>();
        public List<ScheduleElement> Sunday = new List<ScheduleElement>();

        public int leftMonday { get { return DayIntervalsMax - Monday.Count; } }
        public int leftTuesday { get { return DayIntervalsMax - Tuesday.Count; } }
        public int leftWednesday { get { return DayIntervalsMax - Wednesday.Count; } }
        public int leftThursday { get { return DayIntervalsMax - Thursday.Count; } }
        public int leftFriday { get { return DayIntervalsMax - Friday.Count; } }
        public int leftSaturday { get { return DayIntervalsMax - Saturday.Count; } }
        public int leftSunday { get { return DayIntervalsMax - Sunday.Count; } }

        private IEnumerable<List<ScheduleElement>> Week
        {
            get { return new[] { Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday }; }
        }

        /// <summary>
        /// Every day that has no interval of its own takes copies of the Everyday intervals.
        /// </summary>
        public void FillEveryday()
        {
            foreach (var day in Week.Where(d => d.Count == 0))
            {
                day.AddRange(Everyday.Select(e => (ScheduleElement)e.Clone()));
            }
        }

        /// <summary>
        /// A day without intervals gets one inactive interval, so every day is sent to a camera.
        /// </summary>
        public void FillAllDays()
        {
            foreach (var day in Week.Where(d => d.Count == 0))
            {
                day.Add(new ScheduleElement(DateTime.MinValue, DateTime.MinValue, false));
            }
        }

        /// <summary>
        /// Everyday and Monday..Sunday separated by ';', each day's intervals as "HH:mm-HH:mm"
        /// joined by ',', an inactive one as "none".
        /// </summary>
        public override string ToString()
        {
            return string.Join(";", new[] { Everyday }.Concat(Week).Select(day => string.Join(",", day.Select(e =>
                e.Active ? e.Start.ToString("HH:mm", CultureInfo.InvariantCulture) + "-" + (e.Finish.Date > e.Start.Date ? "24:00" : e.Finish.ToString("HH:mm", CultureInfo.InvariantCulture)) : "none"))));
        }
    }
}
