using System;

namespace VideoSource
{
    /// <summary>
    /// One interval of a day's schedule; Active tells whether the action runs in it.
    /// TimeStart and TimeEnd are other names of Start and Finish.
    /// </summary>
    [Serializable]
    public class ScheduleElement : ICloneable
    {
        public DateTime Start { get; set; }
        public DateTime Finish { get; set; }
        public bool Active { get; set; }
        public string Name { get; set; }
        public string DayOfWeek { get; set; }

        public DateTime TimeStart
        {
            get { return Start; }
            set { Start = value; }
        }

        public DateTime TimeEnd
        {
            get { return Finish; }
            set { Finish = value; }
        }

        public ScheduleElement()
        {
        }

        public ScheduleElement(DateTime start, DateTime finish, bool active)
        {
            Start = start;
            Finish = finish;
            Active = active;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
