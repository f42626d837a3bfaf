/*
 * ScheduleTask is a weekly time slot: a day index from 0 for Monday to 6 for Sunday, where any
 * index above 6 matches every day, plus start and end times of which the lookups compare only the
 * time of day. Equality and the hash cover all four fields, and the comparer orders slots by day
 * index and then start time. Both lookups skip unused slots and scan in enumeration order. One
 * returns the slot containing the given moment; the other returns that slot, or a later one today,
 * or else falls back to another day.
 */
using System;
using System.Collections.Generic;

namespace Schedule
{
    [Serializable]
    public class ScheduleTask : ICloneable
    {
        public bool IsUsed;
        public int DOW;
        public DateTime StartTime;
        public DateTime EndTime;

        public static bool operator == (ScheduleTask left, ScheduleTask right)
        {
            // This is the static object.Equals, which handles references and nulls before calling
            // the override below.
            return Equals(left, right);
        }

        public static bool operator != (ScheduleTask left, ScheduleTask right)
        {
            return !(left == right);
        }

        public override int GetHashCode()
        {
            return IsUsed.GetHashCode() ^
            DOW.GetHashCode() ^
            StartTime.GetHashCode() ^
            EndTime.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            ScheduleTask other = obj as ScheduleTask;
            // The cast to object keeps this null test from calling the overloaded == again.
            if ((object)other == null) return false;
            return (IsUsed == other.IsUsed) &&
                   (DOW == other.DOW) &&
                   (StartTime == other.StartTime) &&
                   (EndTime == other.EndTime);
        }

        public object Clone()
        {
            // A shallow copy is a full copy here, since every field is a value type.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Null sorts first, and EndTime and IsUsed are ignored, so two slots differing only in
        /// those compare as 0.
        /// </summary>
        public static int CompareScheduleIntervals(ScheduleTask x, ScheduleTask y)
        {
            if (x == null)
            {
                if (y == null) return 0;
                else return -1;
            }
            else
            {
                if (y == null) return 1;
                else
                {
                    if (x.DOW > y.DOW) return 1;
                    if (x.DOW < y.DOW) return -1;
                    if (x.StartTime > y.StartTime) return 1;
                    if (x.StartTime < y.StartTime) return -1;
                }
            }
            return 0;
        }

        public static ScheduleTask FindFirstSheduleTask(DateTime curDateTime, 
                                                        IEnumerable<ScheduleTask> scheduleTasks)
        {
            ScheduleTask task = null;
            int dow;
            // This remaps DayOfWeek, where Sunday is 0, so that Monday becomes 0 and Sunday
            // becomes 6; for example, Wednesday (3) becomes 2.
            if (curDateTime.DayOfWeek == DayOfWeek.Sunday) dow = 6;
            else dow = (int)curDateTime.DayOfWeek - 1;

            foreach (ScheduleTask st in scheduleTasks)
            {
                if (!st.IsUsed) continue;

                bool weekIsUsed = (st.DOW > 6);
                if (dow != st.DOW && !weekIsUsed) continue;

                // The interval is half-open, so a slot whose end time of day is not after its
                // start time, such as 22:00 to 02:00, never matches.
                if ((curDateTime.TimeOfDay >= st.StartTime.TimeOfDay) &&
                    (curDateTime.TimeOfDay < st.EndTime.TimeOfDay))
                {
                    task = st;
                    break;
                }
            }
            return task;
        }

        public static ScheduleTask GetNextSheduleTask(DateTime curDateTime, 
                                                      List<ScheduleTask> scheduleTasks)
        {
            ScheduleTask task = null;
            ScheduleTask firstInWeek = null;
            ScheduleTask firstInNextDay = null;
            int dow;

            if (curDateTime.DayOfWeek == DayOfWeek.Sunday) dow = 6;
            else dow = (int)curDateTime.DayOfWeek - 1;

            foreach (ScheduleTask st in scheduleTasks)
            {
                if (!st.IsUsed) continue;

                bool weekIsUsed = (st.DOW > 6);
                // This records the first used slot in the list, whatever its day, as the last
                // fallback.
                if (firstInWeek == null) firstInWeek = st;

                if ((dow == st.DOW || weekIsUsed) &&
                    (curDateTime.TimeOfDay >= st.StartTime.TimeOfDay) &&
                    (curDateTime.TimeOfDay < st.EndTime.TimeOfDay))
                {
                    task = st;
                    break;
                }

                // for today
                if ((dow == st.DOW || weekIsUsed) && (curDateTime.TimeOfDay < st.StartTime.TimeOfDay))
                {
                    task = st;
                    break;
                }

                // for next weekday
                if ((dow < st.DOW) && (firstInNextDay == null)) firstInNextDay = st;
            }

            // If no listed slot has a later day index, the search wraps to the first used slot.
            // For example, on Sunday (6) with only Monday slots, it returns the first one. The
            // result is null only when no slot is used.
            firstInNextDay = firstInNextDay != null ? firstInNextDay : firstInWeek;
            if (task == null && firstInNextDay != null) task = firstInNextDay;

            return task;
        }

        public ScheduleTask() 
        {
            // New slots start enabled.
            IsUsed = true;
        }

        public ScheduleTask(int dow, DateTime startTime, DateTime endTime) : this()
        {
            DOW = dow;
            StartTime = startTime;
            EndTime = endTime;
        }

        public ScheduleTask(int dow, TimeSpan startTime, TimeSpan endTime) : this()
        {
            DOW = dow;
            // The spans are added to a fixed base day. Only the time of day is read later, so a
            // span of 25 hours acts as 01:00.
            StartTime = DateTime.MinValue.AddYears(2000).Add(startTime);
            EndTime = DateTime.MinValue.AddYears(2000).Add(endTime);
        }
    }
}
