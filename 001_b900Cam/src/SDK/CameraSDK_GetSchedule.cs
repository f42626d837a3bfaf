/*
 * Reads one of three schedule configurations from the camera and turns each channel's raw day
 * tables into CamSchedule objects. GetSchedule logs on, sends the request for the page that
 * matches the schedule type with up to three attempts, and on success builds one schedule per
 * channel. The count is limited to the smaller of channelNum and the number of entries the camera
 * returned. Along with the returned array, each page writes its own per-channel and device-wide
 * values into the extSchConf member, so that object reflects the pages read most recently. Any
 * failure comes back to the caller as CameraParamsReceptionException with the page name, and a
 * session opened by a successful LogOn is closed on every exit.
 */
using System;
using System.Threading;
using Peldatro.Account;
using Peldatro.BSeries.CamSettings;
using Peldatro.Camera;
using VideoSource;
using Peldatro.Net;
using Peldatro.DifferentPublishExceptions;
using Peldatro.BSeries.SDK;
using Peldatro.WebMonitoring.Config;
using Peldatro.WebMonitoring.Config.Log;

namespace b900Cam.SDK
{
    /// <summary>
    /// CameraSDK
    /// </summary>
    public partial class CameraSDK : BSeriesBaseCamera, ISDKTransmittedParameters, ITransmittedParameters
    {
        /// <summary>
        /// Get configuration of schedule 
        /// </summary>
        /// <param name="type">Type of schedule </param>
        /// <returns>Configuration of schedule by type for all channels </returns>
        private CamSchedule[] GetSchedule(ScheduleTypes type)
        {
            // Holds only the name used in exception messages. A type not listed leaves it empty,
            // no request case runs, and the method ends at the final throw with code 0.
            string tp = "";

            // This switch runs before LogOn, so even a logon failure is reported with the page
            // name. For example, TimerSnapSchedule is reported as
            // TimerShootScheduleScheduleConfig.
            switch (type)
            {
                case ScheduleTypes.RecordSchedule:
                    tp = "ChannelRecordSchedule";
                    break;
                // The timer video page is reported under the TimerRecordSchedule name, not under a
                // name built from the enum member.
                case ScheduleTypes.TimerVideoSchedule:
                    tp = "TimerRecordSchedule";
                    break;
                case ScheduleTypes.TimerSnapSchedule:
                    tp = "TimerShootSchedule";
                    break;
            }

            // Set only when LogOn succeeds, so the finally block logs off only a session this call
            // opened.
            bool auth = false;

            // code starts at 0 and changes only through the request calls. If no case runs, the
            // final throw reports this starting value.
            HHERR_CODE code = 0;
            // Shared by all three request cases. It is safe because exactly one case runs per
            // call.
            int count = 0; // counter try require server function

            // Every return inside this block still passes through the finally block, so the
            // session is closed on success as well as on failure.
            try
            {
                // LogOn is called inside the try, so an exception from it is wrapped by the
                // general catch. Because auth is still false at that point, no LogOff follows. A
                // false result does not stop the requests below, which still run with HLogon.
                auth = LogOn();
                // The request overwrites this starting object through its out argument before any
                // cast reads it. The casts below therefore act on whatever the request produced.
                object info = new object();
                // try to get info 
                // execute
                switch (type)
                {
                    #region request on "Record" page
                    // The record page reply is an EXTINFO_CONFIG. Its schedule data sits under
                    // recordConfig, whereas the two timer replies are cast directly to their own
                    // types.
                    case ScheduleTypes.RecordSchedule:
                        // Makes at most three requests and stops at the first HHERR_NONE. After
                        // three failures, code holds the last error, and that error is reported by
                        // the final throw.
                        do
                        {
                            // Each attempt overwrites both code and info, so after the loop they
                            // describe only the last attempt.
                            code = ExecNetClient.HHNET_GetServerConfig(HLogon, HHCMD_NET.HHCMD_NET_GET_RECORDSET, 0, out info);
                            // Inside the switch, this break leaves only the do loop. The success
                            // check after the loop then decides whether the case returns or
                            // reaches the break that ends the case.
                            if (code == HHERR_CODE.HHERR_NONE) break;
                            // count counts failures and reads 1, 2 and 3 after the first, second
                            // and third. The loop stops at 3, so exactly three calls are made when
                            // every call fails.
                            count++;
                        } while (count < 3);
                        // Only a successful reply is parsed. Otherwise the case breaks out to the
                        // final throw.
                        if (code == HHERR_CODE.HHERR_NONE)
                        {
                            // Clamps to whichever is smaller, the configured channel count or the
                            // entries the camera returned, so ChRecordCfg[i] never goes out of
                            // range. For example, channelNum 4 with 1 returned entry gives 1
                            // schedule. Zero from either side gives an empty array.
                            int cCount = Math.Min(channelNum, ((EXTINFO_CONFIG)info).recordConfig.ChRecordCfg.Length);

                            // Every slot is assigned inside the loop, so a returned array has no
                            // null entries. With cCount 0 the loop does not run and an empty array
                            // is returned.
                            CamSchedule[] ret = new CamSchedule[cCount];
                            // Result index i maps directly to ChRecordCfg[i]. No channel is
                            // skipped or reordered.
                            for (int i = 0; i < cCount; i++)
                            {
                                // A new schedule for each channel keeps the day lists separate, so
                                // elements added for one channel never appear in another.
                                CamSchedule sc = new CamSchedule();
                                // Slot layout used by every case: index 0 holds the every-day
                                // windows, 1 holds Sunday, and 2 to 7 hold Monday to Saturday.
                                // tSchTable1 is each day's first window and tSchTable2 its second,
                                // so each day list receives two elements in that order.
                                CH_RECORD_CONFIG ch_info = ((EXTINFO_CONFIG)info).recordConfig.ChRecordCfg[i];
                                // The schedule is built in the non-N-series layout, with separate
                                // weekday lists plus an Everyday list.
                                sc.NSeriesMode = false;

                                ///////////////////////////////////
                                DateTime f1, f2;

                                // Sunday
                                f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[1].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[1].nBgnMinute);
                                // Times are placed on the default date 0001-01-01. Only hour and
                                // minute carry meaning. For example, 8 and 30 give 08:30. An end
                                // hour of 24 with minute 0 rolls over to 0001-01-02 00:00, so that
                                // end still compares later than any start on the first day.
                                f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[1].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[1].nEndMinute);
                                // Only the value 1 turns detection on. Zero and any other value
                                // read as off.
                                bool active = false;
                                // Only the flag of the first Sunday window decides this element.
                                // The second window's flag is read on its own below.
                                if (ch_info.tSchTable1[1].bDetectOpen == 1)
                                    active = true;
                                else
                                    active = false;
                                // Here Sunday is filled before Everyday. Each day has its own
                                // list, so the order in which the days are filled does not change
                                // the result.
                                sc.Sunday.Add(new ScheduleElement(f1, f2, active));


                                // The second Sunday window comes from tSchTable2 at the same slot
                                // 1. For example, begin 13 and 0 with end 17 and 30 give a window
                                // from 13:00 to 17:30.
                                f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[1].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[1].nBgnMinute);
                                f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[1].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[1].nEndMinute);

                                // active is reused for each window. Both branches assign it, so no
                                // value carries over from the previous window.
                                if (ch_info.tSchTable2[1].bDetectOpen == 1)
                                    active = true;
                                else
                                    active = false;
                                // Sunday now holds two elements: the first window at index 0 and
                                // the second at index 1.
                                sc.Sunday.Add(new ScheduleElement(f1, f2, active));

                                //AllDay
                                f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[0].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[0].nBgnMinute);
                                // Slot 0 is the every-day entry, not a weekday.
                                f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[0].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[0].nEndMinute);
                                active = false;
                                if (ch_info.tSchTable1[0].bDetectOpen == 1)
                                    active = true;
                                else
                                    active = false;
                                sc.Everyday.Add(new ScheduleElement(f1, f2, active));

                                // If begin and end are equal, for example 0 and 0 for both, the
                                // element's start and end are the same instant. Nothing here drops
                                // such empty windows.
                                f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[0].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[0].nBgnMinute);
                                f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[0].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[0].nEndMinute);

                                if (ch_info.tSchTable2[0].bDetectOpen == 1)
                                    active = true;
                                else
                                    active = false;
                                // Everyday now holds two elements, the same count every weekday
                                // list gets.
                                sc.Everyday.Add(new ScheduleElement(f1, f2, active));

                                // Monday

                                f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[2].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[2].nBgnMinute);
                                // AddMinutes carries any overflow into the hours. An hour of 7
                                // with a minute of 90 therefore gives 08:30 and raises no error.
                                f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[2].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[2].nEndMinute);
                                active = false;
                                if (ch_info.tSchTable1[2].bDetectOpen == 1)
                                    active = true;
                                else
                                    active = false;
                                sc.Monday.Add(new ScheduleElement(f1, f2, active));


                                // Start and end are not compared. A window from 22:00 to 06:00 is
                                // stored with its end earlier than its start and is passed on
                                // unchanged.
                                f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[2].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[2].nBgnMinute);
                                f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[2].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[2].nEndMinute);

                                if (ch_info.tSchTable2[2].bDetectOpen == 1)
                                    active = true;
                                else
                                    active = false;
                                sc.Monday.Add(new ScheduleElement(f1, f2, active));

                                // Tuesday

                                f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[3].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[3].nBgnMinute);
                                // Hours past 23 move into the next day. An end hour of 25 with
                                // minute 0 gives 0001-01-02 01:00.
                                f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[3].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[3].nEndMinute);
                                active = false;
                                if (ch_info.tSchTable1[3].bDetectOpen == 1)
                                    active = true;
                                else
                                    active = false;
                                sc.Tuesday.Add(new ScheduleElement(f1, f2, active));


                                f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[3].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[3].nBgnMinute);
                                f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[3].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[3].nEndMinute);

                                if (ch_info.tSchTable2[3].bDetectOpen == 1)
                                    active = true;
                                else
                                    active = false;
                                sc.Tuesday.Add(new ScheduleElement(f1, f2, active));

                                // Wednesday

                                f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[4].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[4].nBgnMinute);
                                // If a field held a negative number, adding it to the minimum
                                // DateTime would throw ArgumentOutOfRangeException. The general
                                // catch turns that into a CameraParamsReceptionException.
                                f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[4].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[4].nEndMinute);
                                active = false;
                                if (ch_info.tSchTable1[4].bDetectOpen == 1)
                                    active = true;
                                else
                                    active = false;
                                sc.Wednesday.Add(new ScheduleElement(f1, f2, active));


                                f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[4].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[4].nBgnMinute);
                                f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[4].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[4].nEndMinute);

                                if (ch_info.tSchTable2[4].bDetectOpen == 1)
                                    active = true;
                                else
                                    active = false;
                                sc.Wednesday.Add(new ScheduleElement(f1, f2, active));

                                // Thursday

                                f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[5].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[5].nBgnMinute);
                                f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[5].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[5].nEndMinute);
                                active = false;
                                if (ch_info.tSchTable1[5].bDetectOpen == 1)
                                    active = true;
                                else
                                    active = false;
                                sc.Thursday.Add(new ScheduleElement(f1, f2, active));


                                f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[5].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[5].nBgnMinute);
                                f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[5].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[5].nEndMinute);

                                if (ch_info.tSchTable2[5].bDetectOpen == 1)
                                    active = true;
                                else
                                    active = false;
                                sc.Thursday.Add(new ScheduleElement(f1, f2, active));

                                // Friday

                                f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[6].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[6].nBgnMinute);
                                // Trace: slot 6 values begin 9 and 15, end 12 and 45, with
                                // bDetectOpen 1, give an active Friday window from 09:15 to 12:45.
                                f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[6].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[6].nEndMinute);
                                active = false;
                                if (ch_info.tSchTable1[6].bDetectOpen == 1)
                                    active = true;
                                else
                                    active = false;
                                sc.Friday.Add(new ScheduleElement(f1, f2, active));


                                f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[6].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[6].nBgnMinute);
                                f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[6].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[6].nEndMinute);

                                if (ch_info.tSchTable2[6].bDetectOpen == 1)
                                    active = true;
                                else
                                    active = false;
                                sc.Friday.Add(new ScheduleElement(f1, f2, active));

                                // Saturday

                                f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[7].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[7].nBgnMinute);
                                // Slot 7 is the highest index read, so each table the camera
                                // returns must have at least eight entries. A shorter table throws
                                // IndexOutOfRangeException, and the general catch wraps it.
                                f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[7].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[7].nEndMinute);
                                active = false;
                                if (ch_info.tSchTable1[7].bDetectOpen == 1)
                                    active = true;
                                else
                                    active = false;
                                sc.Saturday.Add(new ScheduleElement(f1, f2, active));


                                f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[7].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[7].nBgnMinute);
                                f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[7].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[7].nEndMinute);

                                if (ch_info.tSchTable2[7].bDetectOpen == 1)
                                    active = true;
                                else
                                    active = false;
                                // After this line, Everyday and each of the seven weekday lists
                                // hold two elements each, 16 in total for the channel.
                                sc.Saturday.Add(new ScheduleElement(f1, f2, active));


                                // KeepRecord must have at least cCount entries. Entries past
                                // cCount are not written and keep whatever they held before.
                                extSchConf.KeepRecord[i] = ch_info.KeepTime;

                                // Each slot in ret is filled only once its channel has been built
                                // completely, so the array holds no partly built schedules.
                                ret[i] = sc;
                            }
                            // Overwrite and package time belong to the whole device, not one
                            // channel, so they are set once after the loop. Only the value 1
                            // enables overwrite.
                            if (((EXTINFO_CONFIG)info).recordConfig.OverWrite == 1)
                                extSchConf.GenOverwrite = true;
                            else
                                extSchConf.GenOverwrite = false;
                            // GenRecordLength is also written by the timer recording case, so the
                            // most recent of those two reads decides its value.
                            extSchConf.GenRecordLength = ((EXTINFO_CONFIG)info).recordConfig.PackageTime;
                            // This return still runs the finally block, so LogOff happens only
                            // after ret and the extSchConf values are complete.
                            return ret;
                        }
                        // Reached only after three failed attempts. Leaving the switch runs the
                        // finally block first, and then the final throw reports the last error
                        // code.
                        break;
                    #endregion
                    #region request on "Timer recording" page
                    // This page uses HHCMD_NET_GET_TIMERSETV2 and expects a TIMER_RECORD_CONFIG
                    // reply. Besides the schedules, it fills the per-channel keep time and save
                    // modes, plus the device-wide length, overwrite, MainVEnc and CheckDisk
                    // values.
                    case ScheduleTypes.TimerVideoSchedule:
                        // count is still 0 here, because no other case ran earlier in the same
                        // call.
                        do
                        {
                            // Same retry rule as the record page: at most three attempts, stopping
                            // early on success.
                            code = ExecNetClient.HHNET_GetServerConfig(HLogon, HHCMD_NET.HHCMD_NET_GET_TIMERSETV2, 0, out info);
                            // As on the record page, this break leaves only the retry loop.
                            if (code == HHERR_CODE.HHERR_NONE) break;
                            count++;
                        } while (count < 3);
                            // Zero is HHERR_NONE, so this condition is the same success test as
                            // the record case uses.
                            if (code == 0)
                            {
                                // Clamped as in the record case, so ChRecordCfg[i] stays in range.
                                // With an empty reply this returns an empty array.
                                int cCount = Math.Min(channelNum, ((TIMER_RECORD_CONFIG)info).ChRecordCfg.Length);

                                CamSchedule[] ret = new CamSchedule[cCount];
                                for (int i = 0; i < cCount; i++)
                                {
                                    CamSchedule sc = new CamSchedule();
                                    // A reply that is not a TIMER_RECORD_CONFIG throws
                                    // InvalidCastException here. The general catch below wraps it
                                    // as a reception error.
                                    CH_TIMER_RECORD_CONFIG ch_info = ((TIMER_RECORD_CONFIG)info).ChRecordCfg[i];
                                    // All three pages build the same non-N-series layout, so every
                                    // returned schedule has the same shape whichever page it came
                                    // from.
                                    sc.NSeriesMode = false;

                                    ///////////////////////////////////
                                    DateTime f1, f2;

                                    // Slot 0 is the every-day entry. This case fills Everyday
                                    // first, then Sunday through Saturday from slots 1 to 7.
                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[0].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[0].nBgnMinute);
                                    // Trace: tSchTable1[0] with begin 6 and 0, end 20 and 0, and
                                    // bDetectOpen 0 gives an inactive every-day window from 06:00
                                    // to 20:00.
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[0].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[0].nEndMinute);
                                    bool active = false;
                                    if (ch_info.tSchTable1[0].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Everyday.Add(new ScheduleElement(f1, f2, active));

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[0].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[0].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[0].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[0].nEndMinute);
                                    if (ch_info.tSchTable2[0].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Everyday.Add(new ScheduleElement(f1, f2, active));

                                    // Sunday

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[1].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[1].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[1].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[1].nEndMinute);
                                    active = false;
                                    if (ch_info.tSchTable1[1].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Sunday.Add(new ScheduleElement(f1, f2, active));


                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[1].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[1].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[1].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[1].nEndMinute);

                                    if (ch_info.tSchTable2[1].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    // Sunday now holds both windows from slot 1, first before
                                    // second.
                                    sc.Sunday.Add(new ScheduleElement(f1, f2, active));

                                    // Monday

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[2].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[2].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[2].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[2].nEndMinute);
                                    active = false;
                                    if (ch_info.tSchTable1[2].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Monday.Add(new ScheduleElement(f1, f2, active));


                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[2].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[2].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[2].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[2].nEndMinute);

                                    if (ch_info.tSchTable2[2].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Monday.Add(new ScheduleElement(f1, f2, active));

                                    // Tuesday

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[3].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[3].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[3].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[3].nEndMinute);
                                    active = false;
                                    if (ch_info.tSchTable1[3].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Tuesday.Add(new ScheduleElement(f1, f2, active));


                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[3].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[3].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[3].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[3].nEndMinute);

                                    if (ch_info.tSchTable2[3].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Tuesday.Add(new ScheduleElement(f1, f2, active));

                                    // Wednesday

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[4].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[4].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[4].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[4].nEndMinute);
                                    active = false;
                                    if (ch_info.tSchTable1[4].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Wednesday.Add(new ScheduleElement(f1, f2, active));


                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[4].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[4].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[4].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[4].nEndMinute);

                                    if (ch_info.tSchTable2[4].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Wednesday.Add(new ScheduleElement(f1, f2, active));

                                    // Thursday

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[5].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[5].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[5].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[5].nEndMinute);
                                    active = false;
                                    if (ch_info.tSchTable1[5].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Thursday.Add(new ScheduleElement(f1, f2, active));


                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[5].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[5].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[5].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[5].nEndMinute);

                                    if (ch_info.tSchTable2[5].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Thursday.Add(new ScheduleElement(f1, f2, active));

                                    // Friday

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[6].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[6].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[6].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[6].nEndMinute);
                                    active = false;
                                    if (ch_info.tSchTable1[6].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Friday.Add(new ScheduleElement(f1, f2, active));


                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[6].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[6].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[6].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[6].nEndMinute);

                                    if (ch_info.tSchTable2[6].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Friday.Add(new ScheduleElement(f1, f2, active));

                                    // Saturday

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[7].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[7].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[7].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[7].nEndMinute);
                                    active = false;
                                    if (ch_info.tSchTable1[7].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Saturday.Add(new ScheduleElement(f1, f2, active));

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[7].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[7].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[7].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[7].nEndMinute);

                                    if (ch_info.tSchTable2[7].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Saturday.Add(new ScheduleElement(f1, f2, active));

                                    // Other settings for chanel
                                    extSchConf.KeepTimer[i] = ch_info.KeepTime;
                                    // The schedule is stored before the save-mode flags are
                                    // written. If a later write throws, for example because a
                                    // per-channel array is shorter than cCount, the exception
                                    // leaves the method and ret is never returned, so a partly
                                    // filled array never reaches a caller.
                                    ret[i] = sc;
                                    // RecordSvaeMode is a bit set: 0x01 means local storage, 0x02
                                    // email and 0x04 FTP. Bits combine, so a value of 5 enables
                                    // both local storage and FTP but not email.
                                    extSchConf.RecordLocalStorage[i] = ((ch_info.RecordSvaeMode & 0x01) == 0x01) ? true : false;
                                    // Trace: RecordSvaeMode 6 has bits 0x02 and 0x04 set, so FTP
                                    // and email become true and local storage stays false.
                                    extSchConf.RecordFTP[i] = ((ch_info.RecordSvaeMode & 0x04) == 0x04) ? true : false;
                                    // Each mask is tested separately, so any combination of the
                                    // three flags can be true at once. A value of 0 turns all
                                    // three off.
                                    extSchConf.RecordEmail[i] = ((ch_info.RecordSvaeMode & 0x02) == 0x02) ? true : false;
                                }

                                // These device-wide flags are read once after the channel loop.
                                // Each one is true only when the raw value is exactly 1.
                                extSchConf.GenRecordLength = ((TIMER_RECORD_CONFIG)info).PackageTime;
                                // An OverWrite of 2 is read as false, the same as 0.
                                if (((TIMER_RECORD_CONFIG)info).OverWrite == 1)
                                    extSchConf.GenOverwrite = true;
                                else
                                    extSchConf.GenOverwrite = false;
                                // MainVEnc equal to 1 is mapped to SecondChannel. Every other
                                // value gives false.
                                if (((TIMER_RECORD_CONFIG)info).MainVEnc == 1)
                                    extSchConf.SecondChannel = true;
                                else
                                    extSchConf.SecondChannel = false;
                                // Within this method only this page writes CheckDisk and
                                // SecondChannel, so both keep the values from the most recent
                                // timer video read.
                                if (((TIMER_RECORD_CONFIG)info).CheckDisk == 1)
                                    extSchConf.CheckDisk = true;
                                else
                                    extSchConf.CheckDisk = false;
                                // As on the record page, LogOff runs in the finally block before
                                // the caller receives ret.
                                return ret;
                            }
                            // Reached after three failed TIMERSETV2 requests. The final throw
                            // reports the last code.
                            break;
                    #endregion
                    #region request on "Timer snap" page
                    // This page uses HHCMD_NET_GET_SNAPSET and expects a TIMER_SHOOT_CONFIG reply.
                    // Besides the schedules, it fills the per-channel keep time, save modes and
                    // interval, plus one device-wide overwrite flag.
                    case ScheduleTypes.TimerSnapSchedule:
                            do
                            {
                                // Same three-attempt retry as the other pages. The same count
                                // variable is used here because only one case runs per call.
                                code = ExecNetClient.HHNET_GetServerConfig(HLogon, HHCMD_NET.HHCMD_NET_GET_SNAPSET, 0, out info);
                                // A successful attempt leaves only the do loop. The switch itself
                                // is left later by the return or break below.
                                if (code == HHERR_CODE.HHERR_NONE) break;
                                count++;
                            } while (count < 3);
                            if (code == 0)
                            {
                                // Clamped to the smaller of channelNum and the returned ChShootCfg
                                // length, so indexing below stays in range.
                                int cCount = Math.Min(channelNum, ((TIMER_SHOOT_CONFIG)info).ChShootCfg.Length);

                                // With channelNum 2 and four returned entries, cCount is 2, so
                                // only ChShootCfg[0] and ChShootCfg[1] are read.
                                CamSchedule[] ret = new CamSchedule[cCount];
                                for (int i = 0; i < cCount; i++)
                                {
                                    CamSchedule sc = new CamSchedule();
                                    // A reply of any other type fails this cast, and the failure
                                    // is wrapped by the general catch.
                                    CH_TIMER_SHOOT_CONFIG ch_info = ((TIMER_SHOOT_CONFIG)info).ChShootCfg[i];
                                    sc.NSeriesMode = false;

                                    ///////////////////////////////////
                                    DateTime f1, f2;

                                    // Slot 0 is the every-day window pair. Slots 1 to 7 are Sunday
                                    // to Saturday.
                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[0].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[0].nBgnMinute);
                                    // Trace: begin 0 and 0, end 23 and 59, with bDetectOpen 1,
                                    // give an active every-day snapshot window from 00:00 to
                                    // 23:59.
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[0].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[0].nEndMinute);
                                    bool active = false;
                                    if (ch_info.tSchTable1[0].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Everyday.Add(new ScheduleElement(f1, f2, active));

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[0].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[0].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[0].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[0].nEndMinute);

                                    if (ch_info.tSchTable2[0].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Everyday.Add(new ScheduleElement(f1, f2, active));
                                    // Sunday

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[1].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[1].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[1].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[1].nEndMinute);

                                    // active is not reset before this step, but both branches assign
                                    // it, so the previous window's value never leaks into this
                                    // one.
                                    if (ch_info.tSchTable1[1].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Sunday.Add(new ScheduleElement(f1, f2, active));

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[1].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[1].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[1].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[1].nEndMinute);

                                    if (ch_info.tSchTable2[1].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Sunday.Add(new ScheduleElement(f1, f2, active));
                                    // Monday

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[2].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[2].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[2].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[2].nEndMinute);

                                    if (ch_info.tSchTable1[2].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Monday.Add(new ScheduleElement(f1, f2, active));

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[2].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[2].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[2].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[2].nEndMinute);

                                    if (ch_info.tSchTable2[2].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Monday.Add(new ScheduleElement(f1, f2, active));

                                    // Tuesday

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[3].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[3].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[3].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[3].nEndMinute);

                                    if (ch_info.tSchTable1[3].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Tuesday.Add(new ScheduleElement(f1, f2, active));

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[3].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[3].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[3].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[3].nEndMinute);

                                    if (ch_info.tSchTable2[3].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Tuesday.Add(new ScheduleElement(f1, f2, active));
                                    // Wednesday

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[4].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[4].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[4].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[4].nEndMinute);

                                    if (ch_info.tSchTable1[4].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Wednesday.Add(new ScheduleElement(f1, f2, active));

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[4].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[4].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[4].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[4].nEndMinute);

                                    if (ch_info.tSchTable2[4].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Wednesday.Add(new ScheduleElement(f1, f2, active));


                                    // Thursday

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[5].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[5].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[5].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[5].nEndMinute);

                                    if (ch_info.tSchTable1[5].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Thursday.Add(new ScheduleElement(f1, f2, active));

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[5].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[5].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[5].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[5].nEndMinute);

                                    if (ch_info.tSchTable2[5].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Thursday.Add(new ScheduleElement(f1, f2, active));

                                    // Friday


                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[6].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[6].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[6].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[6].nEndMinute);

                                    if (ch_info.tSchTable1[6].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Friday.Add(new ScheduleElement(f1, f2, active));

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[6].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[6].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[6].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[6].nEndMinute);

                                    if (ch_info.tSchTable2[6].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Friday.Add(new ScheduleElement(f1, f2, active));
                                    // Saturday

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable1[7].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable1[7].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable1[7].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable1[7].nEndMinute);

                                    if (ch_info.tSchTable1[7].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Saturday.Add(new ScheduleElement(f1, f2, active));

                                    f1 = new DateTime(); f1 = f1.AddHours(ch_info.tSchTable2[7].nBgnHour); f1 = f1.AddMinutes(ch_info.tSchTable2[7].nBgnMinute);
                                    f2 = new DateTime(); f2 = f2.AddHours(ch_info.tSchTable2[7].nEndHour); f2 = f2.AddMinutes(ch_info.tSchTable2[7].nEndMinute);

                                    if (ch_info.tSchTable2[7].bDetectOpen == 1)
                                        active = true;
                                    else
                                        active = false;
                                    sc.Saturday.Add(new ScheduleElement(f1, f2, active));


                            // Other settings for chanel
                                    extSchConf.KeepShoot[i] = ch_info.KeepTime;

                                    // As on the timer video page, the schedule is stored before
                                    // the per-channel extras. Any failure there discards the whole
                                    // array through the catch.
                                    ret[i] = sc;
                                    // ShootSaveMode uses the same bit layout as the recording
                                    // mode: 0x01 local, 0x02 email, 0x04 FTP.
                                    extSchConf.ShootLocalStorage[i] = ((ch_info.ShootSaveMode & 0x01) == 0x01) ? true : false;
                                    // Trace: ShootSaveMode 3 sets bits 0x01 and 0x02, so local
                                    // storage and email become true and FTP stays false.
                                    extSchConf.ShootFTP[i] = ((ch_info.ShootSaveMode & 0x04) == 0x04) ? true : false;
                                    extSchConf.ShootEmail[i] = ((ch_info.ShootSaveMode & 0x02) == 0x02) ? true : false;
                                    // The interval is copied as the device reports it, with no
                                    // unit conversion or range check.
                                    extSchConf.ShootInterval[i] = ch_info.ShootInterval;
                                }
                                // Snapshots keep their own overwrite flag, separate from
                                // GenOverwrite. Only the value 1 enables it.
                                if (((TIMER_SHOOT_CONFIG)info).OverWrite == 1)
                                    extSchConf.ShootOverwrite = true;
                                else
                                    extSchConf.ShootOverwrite = false;
                                // This page writes only the snapshot arrays and ShootOverwrite.
                                // GenOverwrite, GenRecordLength and the timer flags keep the
                                // values from earlier reads.
                                return ret;
                            }
                            // Reached after three failed SNAPSET requests. Control passes through
                            // the finally block and then reaches the final throw.
                            break;
                    #endregion
                }
            }
            catch (ThreadAbortException tae)
            {
                // Thread aborts are rethrown before the general catch below, so they are not
                // wrapped as a reception error.
                throw tae;
            }
            catch (Exception exc)
            {
                // Every other failure, including casts, indexing and logon, is reported with the
                // schedule name so the caller can tell which page failed.
                throw new CameraParamsReceptionException(_conString,
                                      tp + "ScheduleConfig",
                                      exc, "");

            }
            finally
            {
                // Runs on return and on every exception, so a session opened here is never left
                // open.
                if (auth)
                    LogOff();
            }
            // Reached when all three attempts fail or the type matched no case. In both situations
            // the last HHERR_CODE is included in the message.
            throw new CameraParamsReceptionException(_conString,
                                       tp + "ScheduleConfig " +
                                       "HHERR_CODE=" + code.ToString(), "");
        }
    }
}
