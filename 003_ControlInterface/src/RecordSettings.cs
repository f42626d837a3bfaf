/*
 * Holds serializable application settings: notification flags, SQL connection details, culture,
 * motion-detector camera switching and a weekly restart schedule. AppSettings owns a
 * RestartSchedule, which keeps eight RestartScheduleItem start times and a parallel list of enable
 * flags, both read through the same index. GetNearStartTime combines those two lists with the
 * current clock to produce the next restart moment. RestartSchedule, RestartScheduleItem and
 * FailedObjects clone by building fresh lists, so a copy's lists can be edited without changing
 * the source's lists.
 */
using System;
using Peldatro.Camera;
using System.Collections.Generic;
using VideoSource;
using Schedule;
using Peldatro.ErrorHandling;
using Peldatro.AudioFilter;

namespace ControlInterface
{
    [Serializable]
    public class AppSettings
    {
        /// <summary>
        /// Stays at the constant unless the constructor receives a non-empty name.
        /// </summary>
        public String dbName = RecordSettingsConstants.SQLDBName;

        public bool AutoSwitchCamerasMotionDetector { get; set; } //Определяет, нужно ли переключать записывающие камеры на камеры с сработавшим детектором движения

        public bool beepUserNotify = false; //Звуковое оповещения
        public bool messageUserNotify = false; //Визуальное оповещение
        public String dbServer; //Строка подключения к SQL серверу
        public String dbLogin; //Логин для подключения к SQL серверу
        public String dbPass; //Пароль для подключения к SQL серверу
        public System.Globalization.CultureInfo AppCulture; //Текущая культура

        /// <summary>
        /// Starts with all eight slots disabled, so GetNearStartTime returns DateTime.MinValue
        /// until a slot is enabled.
        /// </summary>
        public RestartSchedule restartSchedule = new RestartSchedule();

        public AppSettings(bool beepUserNotify, bool messageUserNotify,
                                        String dbServer, String dbName, String dbLogin,
                                        String dbPass, System.Globalization.CultureInfo AppCulture)
        {
            this.beepUserNotify = beepUserNotify;
            this.messageUserNotify = messageUserNotify;
            this.dbServer = dbServer;
            if (!String.IsNullOrEmpty(dbName))
                this.dbName = dbName;
            this.dbLogin = dbLogin;
            this.dbPass = dbPass;
            this.AppCulture = AppCulture;

            // An auto-property defaults to false, so this line is what makes switching on by
            // default for settings built through this constructor.
            this.AutoSwitchCamerasMotionDetector = true;
        }
    }

    [Serializable]
    public class RestartSchedule : ICloneable
    {
        /// <summary>
        /// Slots 1 to 7 are matched against DayOfWeek, with Sunday stored at 7; GetNearStartTime
        /// treats slot 0 as a time that recurs every day.
        /// </summary>
        List<RestartScheduleItem> schedule = new List<RestartScheduleItem>(8);
        /// <summary>
        /// Must stay the same length as schedule, because every accessor checks the index against
        /// schedule.Count and then reads this list.
        /// </summary>
        List<bool> enabling = new List<bool>(8);

        public RestartSchedule()
        {
            for (int i = 0; i < 8; i++)
            {
                schedule.Add(new RestartScheduleItem(i, new TimeSpan()));
                enabling.Add(false);
            }
        }

        public int Count
        {
            get
            {
                return schedule.Count;
            }
        }

        /// <summary>
        /// An out-of-range read returns TimeSpan.MinValue and an out-of-range write is silently
        /// ignored; SetEnabling and GetEnabling follow the same bounds, with false as the read
        /// fallback.
        /// </summary>
        public TimeSpan this[int dow]
        {
            get
            {
                if (dow <= -1 || dow >= schedule.Count)
                {
                    return TimeSpan.MinValue;
                }

                return schedule[dow].startTime;
            }
            set
            {
                if (dow > -1 && dow < schedule.Count)
                    schedule[dow].startTime = value;
            }
        }

        public void SetEnabling(int dow, bool enabled)
        {
            if (dow > -1 && dow < schedule.Count)
            {
                enabling[dow] = enabled;
            }
        }

        public bool GetEnabling(int dow)
        {
            if (dow <= -1 || dow >= schedule.Count)
            {
                return false;
            }

            return enabling[dow];
        }

        /// <summary>
        /// Returns the earliest enabled start time that is more than four seconds ahead, or
        /// DateTime.MinValue when no slot is enabled.
        /// </summary>
        public DateTime GetNearStartTime()
        {
            DateTime nowdate = DateTime.Now.Date, dayDate = DateTime.Now.Date;
            DateTime res = DateTime.MinValue;
            // Maps Sunday from 0 to 7 so that the weekday slots 1 to 7 run Monday to Sunday and
            // slot 0 stays free for the daily entry.
            int sdow = (int)(nowdate.DayOfWeek == DayOfWeek.Sunday ? DayOfWeek.Sunday + 7 : nowdate.DayOfWeek);

            // A time less than four seconds away counts as already passed, so the search moves on
            // instead of picking a moment that is about to be missed.
            if (enabling[sdow] && (nowdate.Add(schedule[sdow].startTime) - DateTime.Now).TotalSeconds > 4)
            {
                res = nowdate.Add(schedule[sdow].startTime);
            }
            else
            {
                // Walks forward through the remaining days of the week, adding one day to dayDate
                // per step so that each slot is paired with its real calendar date.
                for (int ni = sdow + 1; ni < enabling.Count; ni++)
                {
                    dayDate = dayDate.AddDays(1);

                    if (enabling[ni])
                    {
                        res = dayDate.Add(schedule[ni].startTime);
                        break;
                    }
                }
            }

            if (res == DateTime.MinValue)    //проверяем время по последним дням
            {
                // Wraps round to the start of the week while dayDate keeps advancing; on a
                // Wednesday with no later slot enabled, slot 1 lands five days ahead on Monday and
                // slot 3 seven days ahead on the next Wednesday.
                for (int ni = 1; ni <= sdow; ni++)
                {
                    dayDate = dayDate.AddDays(1);

                    if (enabling[ni])
                    {
                        res = dayDate.Add(schedule[ni].startTime);
                        break;
                    }
                }
            }

            // The daily slot competes with any weekday result, and the earlier of the two wins.
            if (enabling[0])
            {
                if (res == DateTime.MinValue)
                {
                    if ((nowdate.Add(schedule[0].startTime) - DateTime.Now).TotalSeconds > 4)
                    {
                        res = nowdate.Add(schedule[0].startTime);
                    }
                    else
                    {
                        res = nowdate.AddDays(1).Add(schedule[0].startTime);
                    }
                }
                else
                {
                    DateTime tmpdt = nowdate.Add(schedule[0].startTime);
                    // Once today's daily time has passed, tomorrow's occurrence becomes the
                    // candidate; for example, at 10:00 with a daily time of 09:00, the candidate
                    // is tomorrow at 09:00.
                    if (schedule[0].startTime <= DateTime.Now.TimeOfDay)
                    {
                        tmpdt = tmpdt.AddDays(1);
                    }
                    if ((tmpdt - DateTime.Now).TotalSeconds > 4 && tmpdt < res)
                    {
                        res = tmpdt;
                    }
                }
            }

            return res;
        }




        public object Clone()
        {
            RestartSchedule res = new RestartSchedule();
            for (int i = 0; i < schedule.Count; i++)
            {
                res.schedule[i] = (RestartScheduleItem)schedule[i].Clone();
            }

            // The new instance already holds eight false flags from its constructor, so they are
            // cleared before the source's flags are copied across.
            res.enabling.Clear();
            res.enabling.AddRange(enabling);

            return res;
        }
    }

    [Serializable]
    public class RestartScheduleItem : ICloneable
    {
        public int dow;
        public TimeSpan startTime = new TimeSpan();

        public RestartScheduleItem(int dow, TimeSpan startTime)
        {
            this.dow = dow;
            this.startTime = startTime;
        }

        public object Clone()
        {
            return new RestartScheduleItem(dow, startTime);
        }
    }

    [Serializable]
    public class FailedObjects : ICloneable
    {
        public List<String> failedCams;
        public List<String> failedFolders;

        public FailedObjects()
        {
            failedCams = new List<string>();
            failedFolders = new List<string>();
        }

        /// <summary>
        /// Each name is added to a new list, so adding or removing entries in the copy leaves the
        /// source lists unchanged.
        /// </summary>
        public object Clone()
        {
            FailedObjects res = new FailedObjects();
            foreach (String camID in failedCams)
                res.failedCams.Add(camID);
            foreach (string folder in failedFolders)
                res.failedFolders.Add(folder);
            return res;
        }
    }
}
