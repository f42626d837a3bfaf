/*
 * Checks how ScheduleTask chooses a recording interval for a given moment. GetNextSheduleTask
 * takes a list sorted by CompareScheduleIntervals and returns the used task running now, or else
 * the next one, wrapping into the following week. FindFirstSheduleTask returns only a used task
 * running now. As the At times show, DOW 0 is Monday, 6 is Sunday and 7 is every day.
 */
using System;
using System.Collections.Generic;
using Schedule;
using Xunit;

namespace Peldatro.Tests
{
    public class ScheduleTests
    {
        // 2024-01-01 is a Monday
        private static DateTime At(int day, int hour)
        {
            return new DateTime(2024, 1, day, hour, 0, 0);
        }

        private static ScheduleTask Task(int dow, int from, int to)
        {
            return new ScheduleTask(dow, TimeSpan.FromHours(from), TimeSpan.FromHours(to));
        }

        /// <summary>
        /// After sorting: [Mon 8–10, Mon 14–16, Wed 9–11]. The tests index into this order.
        /// </summary>
        private static List<ScheduleTask> Week()
        {
            List<ScheduleTask> week = new List<ScheduleTask> { Task(2, 9, 11), Task(0, 14, 16), Task(0, 8, 10) };
            week.Sort(ScheduleTask.CompareScheduleIntervals);
            return week;
        }

        [Fact]
        public void NextTaskIsTheRunningOneThenLaterTodayThenANextDayThenWrapsToNextWeek()
        {
            List<ScheduleTask> week = Week();
            Assert.Same(week[0], ScheduleTask.GetNextSheduleTask(At(1, 9), week));
            // Mon 12:00 is between tasks, so the result is Mon 14–16; Tue 12:00 gives Wed 9–11. On
            // Thu 12:00 nothing is left this week, so the search wraps to Mon 8–10.
            Assert.Same(week[1], ScheduleTask.GetNextSheduleTask(At(1, 12), week));
            Assert.Same(week[2], ScheduleTask.GetNextSheduleTask(At(2, 12), week));
            Assert.Same(week[0], ScheduleTask.GetNextSheduleTask(At(4, 12), week));
        }

        [Fact]
        public void NextTaskSkipsUnusedEntries()
        {
            List<ScheduleTask> week = Week();
            week[0].IsUsed = false;
            // With Mon 8–10 unused, Thu noon wraps to Mon 14–16, and Mon 9:00, inside the unused
            // task, also gets Mon 14–16.
            Assert.Same(week[1], ScheduleTask.GetNextSheduleTask(At(4, 12), week));
            Assert.Same(week[1], ScheduleTask.GetNextSheduleTask(At(1, 9), week));
        }

        [Fact]
        public void FirstTaskMatchesSundayAndEveryDayWithExclusiveEnd()
        {
            ScheduleTask sunday = Task(6, 10, 12);
            ScheduleTask everyDay = Task(7, 20, 22);
            List<ScheduleTask> tasks = new List<ScheduleTask> { sunday, everyDay };
            Assert.Same(sunday, ScheduleTask.FindFirstSheduleTask(At(7, 11), tasks));
            Assert.Null(ScheduleTask.FindFirstSheduleTask(At(1, 11), tasks));
            // The end is exclusive: Sunday 12:00 lies outside 10–12. Monday 11:00 matches neither
            // task.
            Assert.Null(ScheduleTask.FindFirstSheduleTask(At(7, 12), tasks));
            Assert.Same(everyDay, ScheduleTask.FindFirstSheduleTask(At(3, 21), tasks));
            everyDay.IsUsed = false;
            Assert.Null(ScheduleTask.FindFirstSheduleTask(At(3, 21), tasks));
        }

        [Fact]
        public void IntervalsSortNullFirstThenByDayThenByStart()
        {
            List<ScheduleTask> tasks = new List<ScheduleTask> { Task(2, 9, 11), null, Task(0, 14, 16), Task(0, 8, 10) };
            tasks.Sort(ScheduleTask.CompareScheduleIntervals);
            Assert.Null(tasks[0]);
            // Ordered by day, then by start: Mon 8, Mon 14, Wed 9.
            Assert.Equal(new[] { 8, 14, 9 }, new[] { tasks[1].StartTime.Hour, tasks[2].StartTime.Hour, tasks[3].StartTime.Hour });
        }

        [Fact]
        public void EveryDayEntryLaterTodayComesBeforeALaterWeekday()
        {
            List<ScheduleTask> tasks = new List<ScheduleTask> { Task(7, 14, 16), Task(2, 9, 11) };
            tasks.Sort(ScheduleTask.CompareScheduleIntervals);
            // At Mon 12:00 the every-day 14–16 task later today comes before Wed 9–11, although 7
            // sorts after 2.
            Assert.Equal(7, ScheduleTask.GetNextSheduleTask(At(1, 12), tasks).DOW);
        }
    }
}
