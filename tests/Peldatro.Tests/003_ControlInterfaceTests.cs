/*
 * Tests the settings and schedule classes passed between client and service: each value goes
 * through a BinaryFormatter round trip, as remoting would, and the copy's fields or next restart
 * time are checked. RestartSchedule is indexed by the day number from Dow and gives the next
 * enabled start from GetNearStartTime, or DateTime.MinValue when no entry is enabled.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ControlInterface;
using Schedule;
using Xunit;

namespace Peldatro.Tests
{
    public class ControlInterfaceTests
    {
        // RestartSchedule index: 0 = every day, 1..7 = Monday..Sunday
        private static int Dow(DateTime day)
        {
            // DayOfWeek counts Sunday as 0, so it is moved to 7, and the rest keep 1..6: Sunday
            // gives 7, Wednesday stays 3.
            return day.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)day.DayOfWeek;
        }

        /// <summary>
        /// Serializes and deserializes through memory to get a separate copy; BinaryFormatter
        /// throws if the type is not serializable.
        /// </summary>
        private static T ByValue<T>(T value)
        {
            // what remoting does to the by-value classes between EvbeVex and SelteVan
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, value);
                // Rewinds so Deserialize reads from the start of what Serialize wrote.
                ms.Position = 0;
                return (T)bf.Deserialize(ms);
            }
        }

        [Fact]
        public void ARestartDaySetInTheClientArmsTheServiceOnThatDay()
        {
            DateTime tomorrow = DateTime.Today.AddDays(1);
            AppSettings settings = new AppSettings(false, true, ".", "db", "sa", "", null);
            settings.restartSchedule[Dow(tomorrow)] = new TimeSpan(12, 30, 0);
            settings.restartSchedule.SetEnabling(Dow(tomorrow), true);

            // Copied by value, then cloned, so the set time must survive both steps.
            RestartSchedule onService = (RestartSchedule)ByValue(settings).restartSchedule.Clone();

            // 12:30 is 12.5 hours after tomorrow's midnight.
            Assert.Equal(tomorrow.AddHours(12.5), onService.GetNearStartTime());
        }

        [Fact]
        public void TheDatabaseNameGivenIsKeptAndNoNameKeepsTheEditionsOwn()
        {
            Assert.Equal("Archive", ByValue(new AppSettings(false, true, ".", "Archive", "sa", "", null)).dbName);
            // the service builds its settings with no name, for the edition's database it always opens
            Assert.Equal(VideoSource.RecordSettingsConstants.SQLDBName, new AppSettings(false, true, ".", "", "sa", "", null).dbName);
        }

        [Fact]
        public void TodaysPassedRestartComesBackNextWeek()
        {
            RestartSchedule schedule = new RestartSchedule();
            schedule.SetEnabling(Dow(DateTime.Today), true);

            // The untouched entry's time is expected to be midnight, already passed today, so the
            // next start is the same weekday a week on.
            Assert.Equal(DateTime.Today.AddDays(7), schedule.GetNearStartTime());
        }

        [Fact]
        public void TheEveryDayEntryWinsWhenItComesFirstAndNothingEnabledArmsNothing()
        {
            RestartSchedule schedule = new RestartSchedule();
            // With no entry enabled the result is DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, schedule.GetNearStartTime());

            DateTime later = DateTime.Today.AddDays(3);
            schedule[Dow(later)] = new TimeSpan(12, 0, 0);
            schedule.SetEnabling(Dow(later), true);
            schedule.SetEnabling(0, true);

            // The every-day entry, at its default midnight, next falls tomorrow, earlier than noon
            // three days on, so it is chosen.
            Assert.Equal(DateTime.Today.AddDays(1), schedule.GetNearStartTime());
        }

        [Fact]
        public void ARecordFolderTravelsByValueWithItsSchedule()
        {
            RecordDirectory dir = new RecordDirectory("/rec", "user", "pass", 10, "cam", true, false, false, false, 5);
            dir.schedule.Add(new ScheduleTask(1, new TimeSpan(8, 0, 0), new TimeSpan(18, 0, 0)));

            RecordDirectory copy = ByValue(dir);
            RecordDirectory clone = (RecordDirectory)copy.Clone();
            // Changed only on the clone; copy's entry is still expected at day 1, so Clone gives
            // the clone its own ScheduleTask objects.
            clone.schedule[0].DOW = 2;

            Assert.Equal("/rec", copy.recDir);
            Assert.True(copy.bRMD);
            Assert.Equal(1, copy.schedule[0].DOW);
            // The clone's space limit is expected to equal the class default.
            Assert.Equal(RecordDirectory.defaultSpaceLimit, clone.spaceLimit);
        }
    }
}
