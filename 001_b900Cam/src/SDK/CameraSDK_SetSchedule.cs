/*
 * Writes one of three kinds of per-channel weekly schedules to the device: channel recording,
 * timer recording, or timer snapshots, chosen by the ScheduleTypes argument. For the chosen kind,
 * SetSchedule logs on and reads the device's current config block, trying up to three times. It
 * then edits that block for every channel and sends it back, again trying up to three times. Each
 * channel has eight day entries (index 0 for every day, 1 to 7 for Sunday through Saturday), each
 * with two time slots whose on flag is bDetectOpen. Besides the conf array it reads the member
 * extSchConf for keep times, overwrite, storage and other block-wide settings, and LogOff runs in
 * finally only when LogOn returned true.
 */
using System;
using Peldatro.Camera;
using Peldatro.BSeries.CamSettings;
using Peldatro.ApplicationEnviroment;
using Peldatro.AudioVideoFormats;
using Peldatro.BSeries.Interface;
using Peldatro.BSeries.PlayerSDK;
using Peldatro.Player;
using Peldatro.RecordFileStream;
using Peldatro.Net;
using Peldatro.WebSourceView;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Windows.Forms;
using Peldatro.NetworkDeviceInfo;
using System.Net.Sockets;
using Peldatro.MotionDetection;
using Peldatro.Dynamic;
using ASF;
using Peldatro.Schedule;
using Peldatro.TemplateRepositor;
using MPEG;
using VideoSource;

namespace b900Cam.SDK
{
    public partial class CameraSDK : BSeriesBaseCamera, ISDKTransmittedParameters, ITransmittedParameters
    {
        /// <summary>
        /// Запись конфигурации расписания записи в камеру
        /// </summary>
        /// <param name="conf">Конфигурация расписания записи в камеру</param>
        /// <param name="type">Тип расписания (запись, запись по таймеру, снимки по таймеру)</param>
        /// <returns>При удачном выполнении метод возвращает 0</returns>
        private HHERR_CODE SetSchedule(CamSchedule[] conf, ScheduleTypes type)
        {
            // Runs before the try block, so anything this check throws reaches the caller
            // unwrapped, and no logon has been made yet. The lambda accepts only Administrator;
            // every other security level fails the predicate.
            CheckSecurityLevel(sl => sl == UserSecurityLevelType.Administrator);
            // scheduleName names the schedule kind in error messages. It stays empty if type matches none
            // of the cases.
            string scheduleName = "";
            // The chosen name is used only as a prefix in exception messages. For example, a
            // failed timer snapshot send builds a message that begins with
            // TimerShootScheduleScheduleConfig, because the two strings are joined with no space.
            switch (type)
            {
                case ScheduleTypes.RecordSchedule:
                    // Channel recording uses this prefix in every message it raises, whether the
                    // read, the send or some other step inside the try fails.
                    scheduleName = "ChannelRecordSchedule";
                    break;
                case ScheduleTypes.TimerVideoSchedule:
                    // Timer recording uses this prefix, so its final plain throw carries the text
                    // TimerRecordScheduleScheduleConfig.
                    scheduleName = "TimerRecordSchedule";
                    break;
                case ScheduleTypes.TimerSnapSchedule:
                    // Timer snapshots use this prefix. Because ScheduleTypes values other than
                    // these three leave the string empty, such messages would start directly with
                    // ScheduleConfig.
                    scheduleName = "TimerShootSchedule";
                    break;
            }
            // Set only from LogOn's result. If LogOn throws, or returns false, this stays false
            // and the finally block skips LogOff.
            bool logged = false;
            // Starts as success, so a type that matches none of the cases below reaches the end
            // with this value. In that case the method returns success without reading or writing
            // any config. Every case overwrites ret with the result of its get and set calls.
            HHERR_CODE ret = HHERR_CODE.HHERR_SUCCESS;
            // Counts retries of the config read. Only one case runs per call, so this single
            // counter always starts at 0 for the one read loop that uses it.
            int attempts = 0;
            try
            {
                // Only the LogOff in finally depends on this result. The switch below runs whether
                // LogOn returned true or false.
                logged = LogOn();
                // Placeholder only. data is passed as an out argument, so each read replaces it
                // with the device's config object, and each case then casts that object to the
                // block type for its command. A different runtime type would make the cast throw,
                // and the catch below would wrap that exception.
                object data = new object();
                // Exactly one case runs, selected by type. Each case follows the same steps: read
                // the block, edit every channel, set the block-wide fields, then send the block.
                switch (type)
                {
                    // Channel recording: reads the extended config block, rewrites each channel's
                    // record windows and keep time, sets package time and overwrite, then writes
                    // the whole block back with one command.
                    case ScheduleTypes.RecordSchedule:
                        // Up to three reads. With attempts at 0, a failure makes ++attempts 1 and
                        // the read is retried. A second failure makes it 2 and the read is retried
                        // again. A third failure makes it 3, which ends the loop. A success on any
                        // try stops the loop at once.
                        do
                        {
                            // The read is keyed by the channel taken from the connection string,
                            // while the loop below walks ChannelNum entries of the returned block.
                            ret = ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HH_SCONFIG_GET_EXT_CONFIG, _conString.channel, out data);
                        }
                        while (ret != HHERR_CODE.HHERR_SUCCESS && ++attempts < 3);
                        // Reached with ret still holding the last read error only if all three
                        // tries failed.
                        if (ret != HHERR_CODE.HHERR_SUCCESS)
                        {
                            // Leaves the switch without touching the device. ret still holds the
                            // read error, so after finally the method throws the plain
                            // ScheduleConfig exception, with no HHERR code in its text.
                            break;
                        }
                        // conf needs at least ChannelNum entries, and so does
                        // extSchConf.KeepRecord, which gives each channel its keep time after its
                        // Saturday block. A shorter array throws IndexOutOfRangeException, the
                        // catch wraps it, and nothing is sent. A null conf entry fails the same
                        // way at its first Count read.
                        for (int i = 0; i < ChannelNum; i++)
                        {
                            CamSchedule camSch = conf[i];
                            // Each channel carries two tables, tSchTable1 and tSchTable2, indexed
                            // by day: 0 for the every-day entry, then 1 for Sunday, 2 for Monday
                            // and so on up to 7 for Saturday. Any field not written below keeps
                            // the value the device returned.
                            CH_RECORD_CONFIG chCfg = ((EXTINFO_CONFIG)data).recordConfig.ChRecordCfg[i];

                            // tableCount starts as this day's window count but is changed as a
                            // working value. Later checks therefore read the list's Count directly
                            // whenever they need the original number.
                            int tableCount = camSch.Everyday.Count;
                            // The count of windows decides what is written. With 0 windows both
                            // slots are switched off. With 1 window it is written to the first
                            // slot and the second slot is switched off. With exactly 2 windows
                            // both slots are rewritten. With more than 2 windows nothing is
                            // written for this day, so the device keeps what it had.
                            if ((tableCount == 0) || (tableCount == 1))
                            {
                                // Only the first slot's on flag is cleared; its hours and minutes
                                // stay as the device sent them.
                                if (tableCount == 0)
                                {
                                    chCfg.tSchTable1[0].bDetectOpen = 0;
                                    // Bumping 0 to 1 lets the next check also clear the second
                                    // slot, so an empty day switches off both slots without a
                                    // separate branch.
                                    tableCount++;
                                }
                                if (tableCount == 1)
                                {
                                    // Runs for a count of 1, and for a count of 0 after the bump.
                                    // The second slot's flag becomes 0, but its old times remain.
                                    chCfg.tSchTable2[0].bDetectOpen = 0;
                                }
                            }
                            // The second test reads the list's Count, not tableCount, so a day
                            // bumped from 0 to 1 is not treated as a one-window day. Reading
                            // Everyday[0] from an empty list would throw
                            // ArgumentOutOfRangeException. With a Count of 3, neither test holds
                            // and slot one stays untouched.
                            if ((tableCount == 2) || (camSch.Everyday.Count == 1))
                            {
                                // Example: a window from 08:30 to 17:45 gives nBgnHour 8,
                                // nBgnMinute 30, nEndHour 17 and nEndMinute 45. Convert.ToByte
                                // throws OverflowException for any value outside 0 to 255, and the
                                // catch would wrap that.
                                chCfg.tSchTable1[0].nBgnHour = Convert.ToByte(camSch.Everyday[0].Start.Hour);
                                chCfg.tSchTable1[0].nBgnMinute = Convert.ToByte(camSch.Everyday[0].Start.Minute);
                                chCfg.tSchTable1[0].nEndHour = Convert.ToByte(camSch.Everyday[0].Finish.Hour);
                                chCfg.tSchTable1[0].nEndMinute = Convert.ToByte(camSch.Everyday[0].Finish.Minute);
                                // bDetectOpen is the slot's on flag: 1 when the window is Active,
                                // 0 otherwise. An inactive window still sends its times; it is
                                // only switched off.
                                if (camSch.Everyday[0].Active)
                                {
                                    chCfg.tSchTable1[0].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable1[0].bDetectOpen = 0;
                                }
                            }
                            // Only a day with exactly two windows reaches this block. The second
                            // window, Everyday[1], fills tSchTable2 the same way the first window
                            // filled tSchTable1.
                            if (tableCount == 2)
                            {
                                chCfg.tSchTable2[0].nBgnHour = Convert.ToByte(camSch.Everyday[1].Start.Hour);
                                chCfg.tSchTable2[0].nBgnMinute = Convert.ToByte(camSch.Everyday[1].Start.Minute);
                                chCfg.tSchTable2[0].nEndHour = Convert.ToByte(camSch.Everyday[1].Finish.Hour);
                                chCfg.tSchTable2[0].nEndMinute = Convert.ToByte(camSch.Everyday[1].Finish.Minute);
                                if (camSch.Everyday[1].Active)
                                {
                                    chCfg.tSchTable2[0].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable2[0].bDetectOpen = 0;
                                }
                            }
                            
                            // Sunday uses day index 1 in both tables. The same three steps run,
                            // now with the Sunday list.
                            tableCount = camSch.Sunday.Count;
                            if ((tableCount == 0) || (tableCount == 1))
                            {
                                // Trace for an empty Sunday: the flag of tSchTable1[1] is set to
                                // 0, tableCount becomes 1, and the flag of tSchTable2[1] is set to
                                // 0. Neither write block below runs, because Sunday.Count is 0 and
                                // tableCount is not 2.
                                if (tableCount == 0)
                                {
                                    chCfg.tSchTable1[1].bDetectOpen = 0;
                                    tableCount++;
                                }
                                if (tableCount == 1)
                                {
                                    chCfg.tSchTable2[1].bDetectOpen = 0;
                                }
                            }
                            // Trace for one inactive Sunday window from 22:00 to 23:59:
                            // tSchTable2[1] was already switched off above, and here tSchTable1[1]
                            // gets 22, 0, 23, 59 with flag 0.
                            if ((tableCount == 2) || (camSch.Sunday.Count == 1))
                            {
                                chCfg.tSchTable1[1].nBgnHour = Convert.ToByte(camSch.Sunday[0].Start.Hour);
                                chCfg.tSchTable1[1].nBgnMinute = Convert.ToByte(camSch.Sunday[0].Start.Minute);
                                chCfg.tSchTable1[1].nEndHour = Convert.ToByte(camSch.Sunday[0].Finish.Hour);
                                chCfg.tSchTable1[1].nEndMinute = Convert.ToByte(camSch.Sunday[0].Finish.Minute);
                                if (camSch.Sunday[0].Active)
                                {
                                    chCfg.tSchTable1[1].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable1[1].bDetectOpen = 0;
                                }
                            }
                            // With two Sunday windows, both slots are rewritten: the first from
                            // Sunday[0] and the second from Sunday[1], each with its own Active
                            // flag.
                            if (tableCount == 2)
                            {
                                chCfg.tSchTable2[1].nBgnHour = Convert.ToByte(camSch.Sunday[1].Start.Hour);
                                chCfg.tSchTable2[1].nBgnMinute = Convert.ToByte(camSch.Sunday[1].Start.Minute);
                                chCfg.tSchTable2[1].nEndHour = Convert.ToByte(camSch.Sunday[1].Finish.Hour);
                                chCfg.tSchTable2[1].nEndMinute = Convert.ToByte(camSch.Sunday[1].Finish.Minute);
                                if (camSch.Sunday[1].Active)
                                {
                                    chCfg.tSchTable2[1].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable2[1].bDetectOpen = 0;
                                }
                            }

                            // Monday is day index 2.
                            tableCount = camSch.Monday.Count;
                            if ((tableCount == 0) || (tableCount == 1))
                            {
                                // Trace for three Monday windows: tableCount is 3, so neither this
                                // block nor the write blocks run. Both Monday slots keep exactly
                                // what the device sent, flags included.
                                if (tableCount == 0)
                                {
                                    chCfg.tSchTable1[2].bDetectOpen = 0;
                                    tableCount++;
                                }
                                if (tableCount == 1)
                                {
                                    chCfg.tSchTable2[2].bDetectOpen = 0;
                                }
                            }
                            // For a single Monday window, slot one at index 2 is written from
                            // Monday[0].
                            if ((tableCount == 2) || (camSch.Monday.Count == 1))
                            {
                                chCfg.tSchTable1[2].nBgnHour = Convert.ToByte(camSch.Monday[0].Start.Hour);
                                chCfg.tSchTable1[2].nBgnMinute = Convert.ToByte(camSch.Monday[0].Start.Minute);
                                chCfg.tSchTable1[2].nEndHour = Convert.ToByte(camSch.Monday[0].Finish.Hour);
                                chCfg.tSchTable1[2].nEndMinute = Convert.ToByte(camSch.Monday[0].Finish.Minute);
                                if (camSch.Monday[0].Active)
                                {
                                    chCfg.tSchTable1[2].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable1[2].bDetectOpen = 0;
                                }
                            }
                            // Slot two for Monday is filled only from Monday[1], and only when
                            // Monday has exactly two windows.
                            if (tableCount == 2)
                            {
                                chCfg.tSchTable2[2].nBgnHour = Convert.ToByte(camSch.Monday[1].Start.Hour);
                                chCfg.tSchTable2[2].nBgnMinute = Convert.ToByte(camSch.Monday[1].Start.Minute);
                                chCfg.tSchTable2[2].nEndHour = Convert.ToByte(camSch.Monday[1].Finish.Hour);
                                chCfg.tSchTable2[2].nEndMinute = Convert.ToByte(camSch.Monday[1].Finish.Minute);
                                if (camSch.Monday[1].Active)
                                {
                                    chCfg.tSchTable2[2].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable2[2].bDetectOpen = 0;
                                }
                            }
                            
                            // Tuesday is day index 3 and follows the same steps.
                            tableCount = camSch.Tuesday.Count;
                            if ((tableCount == 0) || (tableCount == 1))
                            {
                                if (tableCount == 0)
                                {
                                    chCfg.tSchTable1[3].bDetectOpen = 0;
                                    tableCount++;
                                }
                                if (tableCount == 1)
                                {
                                    chCfg.tSchTable2[3].bDetectOpen = 0;
                                }
                            }
                            // Example with two Tuesday windows, 06:00 to 12:00 active and 13:00 to
                            // 18:30 inactive: slot one gets 6, 0, 12, 0 with flag 1.
                            if ((tableCount == 2) || (camSch.Tuesday.Count == 1))
                            {
                                chCfg.tSchTable1[3].nBgnHour = Convert.ToByte(camSch.Tuesday[0].Start.Hour);
                                chCfg.tSchTable1[3].nBgnMinute = Convert.ToByte(camSch.Tuesday[0].Start.Minute);
                                chCfg.tSchTable1[3].nEndHour = Convert.ToByte(camSch.Tuesday[0].Finish.Hour);
                                chCfg.tSchTable1[3].nEndMinute = Convert.ToByte(camSch.Tuesday[0].Finish.Minute);
                                if (camSch.Tuesday[0].Active)
                                {
                                    chCfg.tSchTable1[3].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable1[3].bDetectOpen = 0;
                                }
                            }
                            // Continuing that example, slot two gets 13, 0, 18, 30 with flag 0.
                            if (tableCount == 2)
                            {
                                chCfg.tSchTable2[3].nBgnHour = Convert.ToByte(camSch.Tuesday[1].Start.Hour);
                                chCfg.tSchTable2[3].nBgnMinute = Convert.ToByte(camSch.Tuesday[1].Start.Minute);
                                chCfg.tSchTable2[3].nEndHour = Convert.ToByte(camSch.Tuesday[1].Finish.Hour);
                                chCfg.tSchTable2[3].nEndMinute = Convert.ToByte(camSch.Tuesday[1].Finish.Minute);
                                if (camSch.Tuesday[1].Active)
                                {
                                    chCfg.tSchTable2[3].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable2[3].bDetectOpen = 0;
                                }
                            }
                            
                            // Wednesday is day index 4.
                            tableCount = camSch.Wednesday.Count;
                            if ((tableCount == 0) || (tableCount == 1))
                            {
                                if (tableCount == 0)
                                {
                                    chCfg.tSchTable1[4].bDetectOpen = 0;
                                    tableCount++;
                                }
                                if (tableCount == 1)
                                {
                                    chCfg.tSchTable2[4].bDetectOpen = 0;
                                }
                            }
                            // The Wednesday list's Count guards this read, so Wednesday[0] is read
                            // only when the list really holds an entry.
                            if ((tableCount == 2) || (camSch.Wednesday.Count == 1))
                            {
                                chCfg.tSchTable1[4].nBgnHour = Convert.ToByte(camSch.Wednesday[0].Start.Hour);
                                chCfg.tSchTable1[4].nBgnMinute = Convert.ToByte(camSch.Wednesday[0].Start.Minute);
                                chCfg.tSchTable1[4].nEndHour = Convert.ToByte(camSch.Wednesday[0].Finish.Hour);
                                chCfg.tSchTable1[4].nEndMinute = Convert.ToByte(camSch.Wednesday[0].Finish.Minute);
                                if (camSch.Wednesday[0].Active)
                                {
                                    chCfg.tSchTable1[4].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable1[4].bDetectOpen = 0;
                                }
                            }
                            // Wednesday[1] is read only when exactly two Wednesday windows exist.
                            if (tableCount == 2)
                            {
                                chCfg.tSchTable2[4].nBgnHour = Convert.ToByte(camSch.Wednesday[1].Start.Hour);
                                chCfg.tSchTable2[4].nBgnMinute = Convert.ToByte(camSch.Wednesday[1].Start.Minute);
                                chCfg.tSchTable2[4].nEndHour = Convert.ToByte(camSch.Wednesday[1].Finish.Hour);
                                chCfg.tSchTable2[4].nEndMinute = Convert.ToByte(camSch.Wednesday[1].Finish.Minute);
                                if (camSch.Wednesday[1].Active)
                                {
                                    chCfg.tSchTable2[4].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable2[4].bDetectOpen = 0;
                                }
                            }
                            
                            // Thursday is day index 5.
                            tableCount = camSch.Thursday.Count;
                            if ((tableCount == 0) || (tableCount == 1))
                            {
                                if (tableCount == 0)
                                {
                                    chCfg.tSchTable1[5].bDetectOpen = 0;
                                    tableCount++;
                                }
                                if (tableCount == 1)
                                {
                                    chCfg.tSchTable2[5].bDetectOpen = 0;
                                }
                            }
                            // One or two Thursday windows reach this write; zero windows, or three
                            // or more, do not.
                            if ((tableCount == 2) || (camSch.Thursday.Count == 1))
                            {
                                chCfg.tSchTable1[5].nBgnHour = Convert.ToByte(camSch.Thursday[0].Start.Hour);
                                chCfg.tSchTable1[5].nBgnMinute = Convert.ToByte(camSch.Thursday[0].Start.Minute);
                                chCfg.tSchTable1[5].nEndHour = Convert.ToByte(camSch.Thursday[0].Finish.Hour);
                                chCfg.tSchTable1[5].nEndMinute = Convert.ToByte(camSch.Thursday[0].Finish.Minute);
                                if (camSch.Thursday[0].Active)
                                {
                                    chCfg.tSchTable1[5].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable1[5].bDetectOpen = 0;
                                }
                            }
                            // The second Thursday slot is written from Thursday[1].
                            if (tableCount == 2)
                            {
                                chCfg.tSchTable2[5].nBgnHour = Convert.ToByte(camSch.Thursday[1].Start.Hour);
                                chCfg.tSchTable2[5].nBgnMinute = Convert.ToByte(camSch.Thursday[1].Start.Minute);
                                chCfg.tSchTable2[5].nEndHour = Convert.ToByte(camSch.Thursday[1].Finish.Hour);
                                chCfg.tSchTable2[5].nEndMinute = Convert.ToByte(camSch.Thursday[1].Finish.Minute);
                                if (camSch.Thursday[1].Active)
                                {
                                    chCfg.tSchTable2[5].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable2[5].bDetectOpen = 0;
                                }
                            }
                            
                            // Friday is day index 6.
                            tableCount = camSch.Friday.Count;
                            if ((tableCount == 0) || (tableCount == 1))
                            {
                                if (tableCount == 0)
                                {
                                    chCfg.tSchTable1[6].bDetectOpen = 0;
                                    tableCount++;
                                }
                                if (tableCount == 1)
                                {
                                    chCfg.tSchTable2[6].bDetectOpen = 0;
                                }
                            }
                            // The Friday windows fill index 6 of the tables in the same way as the
                            // days before.
                            if ((tableCount == 2) || (camSch.Friday.Count == 1))
                            {
                                chCfg.tSchTable1[6].nBgnHour = Convert.ToByte(camSch.Friday[0].Start.Hour);
                                chCfg.tSchTable1[6].nBgnMinute = Convert.ToByte(camSch.Friday[0].Start.Minute);
                                chCfg.tSchTable1[6].nEndHour = Convert.ToByte(camSch.Friday[0].Finish.Hour);
                                chCfg.tSchTable1[6].nEndMinute = Convert.ToByte(camSch.Friday[0].Finish.Minute);
                                if (camSch.Friday[0].Active)
                                {
                                    chCfg.tSchTable1[6].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable1[6].bDetectOpen = 0;
                                }
                            }
                            // The second Friday window, when there are exactly two, goes to
                            // tSchTable2[6].
                            if (tableCount == 2)
                            {
                                chCfg.tSchTable2[6].nBgnHour = Convert.ToByte(camSch.Friday[1].Start.Hour);
                                chCfg.tSchTable2[6].nBgnMinute = Convert.ToByte(camSch.Friday[1].Start.Minute);
                                chCfg.tSchTable2[6].nEndHour = Convert.ToByte(camSch.Friday[1].Finish.Hour);
                                chCfg.tSchTable2[6].nEndMinute = Convert.ToByte(camSch.Friday[1].Finish.Minute);
                                if (camSch.Friday[1].Active)
                                {
                                    chCfg.tSchTable2[6].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable2[6].bDetectOpen = 0;
                                }
                            }
                            
                            // Saturday is day index 7, the last day entry. After it, this
                            // channel's keep time is set from extSchConf.KeepRecord[i].
                            tableCount = camSch.Saturday.Count;
                            if ((tableCount == 0) || (tableCount == 1))
                            {
                                if (tableCount == 0)
                                {
                                    chCfg.tSchTable1[7].bDetectOpen = 0;
                                    tableCount++;
                                }
                                if (tableCount == 1)
                                {
                                    chCfg.tSchTable2[7].bDetectOpen = 0;
                                }
                            }
                            // The first Saturday window goes to tSchTable1[7].
                            if ((tableCount == 2) || (camSch.Saturday.Count == 1))
                            {
                                chCfg.tSchTable1[7].nBgnHour = Convert.ToByte(camSch.Saturday[0].Start.Hour);
                                chCfg.tSchTable1[7].nBgnMinute = Convert.ToByte(camSch.Saturday[0].Start.Minute);
                                chCfg.tSchTable1[7].nEndHour = Convert.ToByte(camSch.Saturday[0].Finish.Hour);
                                chCfg.tSchTable1[7].nEndMinute = Convert.ToByte(camSch.Saturday[0].Finish.Minute);
                                if (camSch.Saturday[0].Active)
                                {
                                    chCfg.tSchTable1[7].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable1[7].bDetectOpen = 0;
                                }
                            }
                            // The second Saturday window goes to tSchTable2[7]. This completes the
                            // eight day entries for this channel.
                            if (tableCount == 2)
                            {
                                chCfg.tSchTable2[7].nBgnHour = Convert.ToByte(camSch.Saturday[1].Start.Hour);
                                chCfg.tSchTable2[7].nBgnMinute = Convert.ToByte(camSch.Saturday[1].Start.Minute);
                                chCfg.tSchTable2[7].nEndHour = Convert.ToByte(camSch.Saturday[1].Finish.Hour);
                                chCfg.tSchTable2[7].nEndMinute = Convert.ToByte(camSch.Saturday[1].Finish.Minute);
                                if (camSch.Saturday[1].Active)
                                {
                                    chCfg.tSchTable2[7].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable2[7].bDetectOpen = 0;
                                }
                            }
                            
                            ((EXTINFO_CONFIG)data).recordConfig.ChRecordCfg[i].KeepTime = extSchConf.KeepRecord[i];
                        }
                        // This is the same object the read returned and the loop edited. The
                        // block-wide fields set below apply to all channels at once.
                        EXTINFO_CONFIG extInfo = (EXTINFO_CONFIG)data;
                        // PackageTime comes from GenRecordLength. The same member also sets
                        // PackageTime for timer recording.
                        extInfo.recordConfig.PackageTime = extSchConf.GenRecordLength;
                        // The bool is stored as 1 or 0 in the block's numeric OverWrite field.
                        if (extSchConf.GenOverwrite)
                        {
                            extInfo.recordConfig.OverWrite = 1;
                        }
                        else
                        {
                            extInfo.recordConfig.OverWrite = 0;
                        }

                        // Up to three sends. The loop stops on the first success, so a device that
                        // accepts the block gets exactly one call. After three failures, ret holds
                        // the last error code.
                        for (int i = 0; i < 3; i++)
                        {
                            ret = ExecNetClient.HHNET_SetServerConfig(HLogon, HHCMD_NET.HH_SCONFIG_SET_EXT_CONFIG, extInfo, 0, true);
                            if (ret == HHERR_CODE.HHERR_SUCCESS) break;
                        }

                        // Checked once after the send loop, so a single failed attempt followed by
                        // a success does not raise.
                        if (ret != HHERR_CODE.HHERR_SUCCESS)
                        {
                            // This throw is inside the try, so the catch below catches it and
                            // throws a new CameraParamsSetException. The new message is the
                            // schedule name plus ScheduleConfig, and this exception, carrying the
                            // HHERR code, becomes its inner exception.
                            throw new CameraParamsSetException(_conString, scheduleName + "ScheduleConfig HHERR_CODE=" + ret.ToString());
                        }
                        // Ends the record case with ret at success, which the check after finally
                        // returns.
                        break;
                    // Timer recording: the same read, edit and send path, using the timer record
                    // block. This block adds per-channel save modes, plus block-wide disk check
                    // and encoder flags.
                    case ScheduleTypes.TimerVideoSchedule:
                #region timer record
                        // The same three-try read, using the attempts counter that starts at 0,
                        // here for the timer record block.
                        do
                        {
                            ret = ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HH_SCONFIG_GET_TIMER_RECORD, _conString.channel, out data);
                        }
                        while (ret != HHERR_CODE.HHERR_SUCCESS && ++attempts < 3);
                        if (ret != HHERR_CODE.HHERR_SUCCESS)
                        {
                            // On a failed read the case ends here, and the method throws after
                            // finally, as in the record case.
                            break;
                        }
                        // Besides the windows, each channel gets KeepTime from KeepTimer[i] and
                        // RecordSvaeMode built as bit flags: local storage 1, email 2, FTP 4. For
                        // example, local storage plus FTP gives 1 + 4 = 5, and all three give 7.
                        // KeepTimer, RecordLocalStorage, RecordFTP and RecordEmail each need at
                        // least ChannelNum entries.
                        for (int i = 0; i < ChannelNum; i++)
                        {
                            CamSchedule camSch = conf[i];
                            // Tables are indexed by day exactly as in the record case: 0 for every
                            // day, then 1 to 7 for Sunday to Saturday.
                            CH_TIMER_RECORD_CONFIG chCfg = ((TIMER_RECORD_CONFIG)data).ChRecordCfg[i];

                            // Same rules for the number of windows: 0 switches both off, 1
                            // writes the first and switches off the second, 2 writes both, and
                            // more than 2 leaves the day as read.
                            int tableCount = camSch.Everyday.Count;
                            if ((tableCount == 0) || (tableCount == 1))
                            {
                                if (tableCount == 0)
                                {
                                    // An empty every-day list clears the first slot's flag and
                                    // bumps the count, so the next check clears the second slot as
                                    // well.
                                    chCfg.tSchTable1[0].bDetectOpen = 0;
                                    tableCount++;
                                }
                                if (tableCount == 1)
                                {
                                    chCfg.tSchTable2[0].bDetectOpen = 0;
                                }
                            }
                            // This reads Everyday.Count itself, so an empty list whose tableCount
                            // was bumped to 1 does not get here.
                            if ((tableCount == 2) || (camSch.Everyday.Count == 1))
                            {
                                chCfg.tSchTable1[0].nBgnHour = Convert.ToByte(camSch.Everyday[0].Start.Hour);
                                chCfg.tSchTable1[0].nBgnMinute = Convert.ToByte(camSch.Everyday[0].Start.Minute);
                                chCfg.tSchTable1[0].nEndHour = Convert.ToByte(camSch.Everyday[0].Finish.Hour);
                                chCfg.tSchTable1[0].nEndMinute = Convert.ToByte(camSch.Everyday[0].Finish.Minute);
                                if (camSch.Everyday[0].Active)
                                {
                                    chCfg.tSchTable1[0].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable1[0].bDetectOpen = 0;
                                }
                            }
                            // Slot two at index 0 is written from Everyday[1] only for a
                            // two-window list.
                            if (tableCount == 2)
                            {
                                chCfg.tSchTable2[0].nBgnHour = Convert.ToByte(camSch.Everyday[1].Start.Hour);
                                chCfg.tSchTable2[0].nBgnMinute = Convert.ToByte(camSch.Everyday[1].Start.Minute);
                                chCfg.tSchTable2[0].nEndHour = Convert.ToByte(camSch.Everyday[1].Finish.Hour);
                                chCfg.tSchTable2[0].nEndMinute = Convert.ToByte(camSch.Everyday[1].Finish.Minute);
                                if (camSch.Everyday[1].Active)
                                {
                                    chCfg.tSchTable2[0].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable2[0].bDetectOpen = 0;
                                }
                            }

                            // Sunday, index 1, for the timer record block.
                            tableCount = camSch.Sunday.Count;
                            if ((tableCount == 0) || (tableCount == 1))
                            {
                                if (tableCount == 0)
                                {
                                    chCfg.tSchTable1[1].bDetectOpen = 0;
                                    tableCount++;
                                }
                                if (tableCount == 1)
                                {
                                    chCfg.tSchTable2[1].bDetectOpen = 0;
                                }
                            }
                            // Example: one active Sunday window from 00:00 to 06:00 gives
                            // tSchTable1[1] values 0, 0, 6, 0 with flag 1, and tSchTable2[1] was
                            // switched off above.
                            if ((tableCount == 2) || (camSch.Sunday.Count == 1))
                            {
                                chCfg.tSchTable1[1].nBgnHour = Convert.ToByte(camSch.Sunday[0].Start.Hour);
                                chCfg.tSchTable1[1].nBgnMinute = Convert.ToByte(camSch.Sunday[0].Start.Minute);
                                chCfg.tSchTable1[1].nEndHour = Convert.ToByte(camSch.Sunday[0].Finish.Hour);
                                chCfg.tSchTable1[1].nEndMinute = Convert.ToByte(camSch.Sunday[0].Finish.Minute);
                                if (camSch.Sunday[0].Active)
                                {
                                    chCfg.tSchTable1[1].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable1[1].bDetectOpen = 0;
                                }
                            }
                            // The second Sunday slot is written only when Sunday holds exactly two
                            // windows.
                            if (tableCount == 2)
                            {
                                chCfg.tSchTable2[1].nBgnHour = Convert.ToByte(camSch.Sunday[1].Start.Hour);
                                chCfg.tSchTable2[1].nBgnMinute = Convert.ToByte(camSch.Sunday[1].Start.Minute);
                                chCfg.tSchTable2[1].nEndHour = Convert.ToByte(camSch.Sunday[1].Finish.Hour);
                                chCfg.tSchTable2[1].nEndMinute = Convert.ToByte(camSch.Sunday[1].Finish.Minute);
                                if (camSch.Sunday[1].Active)
                                {
                                    chCfg.tSchTable2[1].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable2[1].bDetectOpen = 0;
                                }
                            }

                            // Monday, index 2.
                            tableCount = camSch.Monday.Count;
                            if ((tableCount == 0) || (tableCount == 1))
                            {
                                if (tableCount == 0)
                                {
                                    chCfg.tSchTable1[2].bDetectOpen = 0;
                                    tableCount++;
                                }
                                if (tableCount == 1)
                                {
                                    chCfg.tSchTable2[2].bDetectOpen = 0;
                                }
                            }
                            // With four Monday windows, neither this block nor the next one runs,
                            // and Monday keeps the device's values.
                            if ((tableCount == 2) || (camSch.Monday.Count == 1))
                            {
                                chCfg.tSchTable1[2].nBgnHour = Convert.ToByte(camSch.Monday[0].Start.Hour);
                                chCfg.tSchTable1[2].nBgnMinute = Convert.ToByte(camSch.Monday[0].Start.Minute);
                                chCfg.tSchTable1[2].nEndHour = Convert.ToByte(camSch.Monday[0].Finish.Hour);
                                chCfg.tSchTable1[2].nEndMinute = Convert.ToByte(camSch.Monday[0].Finish.Minute);
                                if (camSch.Monday[0].Active)
                                {
                                    chCfg.tSchTable1[2].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable1[2].bDetectOpen = 0;
                                }
                            }
                            // Monday[1] fills tSchTable2[2].
                            if (tableCount == 2)
                            {
                                chCfg.tSchTable2[2].nBgnHour = Convert.ToByte(camSch.Monday[1].Start.Hour);
                                chCfg.tSchTable2[2].nBgnMinute = Convert.ToByte(camSch.Monday[1].Start.Minute);
                                chCfg.tSchTable2[2].nEndHour = Convert.ToByte(camSch.Monday[1].Finish.Hour);
                                chCfg.tSchTable2[2].nEndMinute = Convert.ToByte(camSch.Monday[1].Finish.Minute);
                                if (camSch.Monday[1].Active)
                                {
                                    chCfg.tSchTable2[2].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable2[2].bDetectOpen = 0;
                                }
                            }

                            // Tuesday, index 3.
                            tableCount = camSch.Tuesday.Count;
                            if ((tableCount == 0) || (tableCount == 1))
                            {
                                if (tableCount == 0)
                                {
                                    chCfg.tSchTable1[3].bDetectOpen = 0;
                                    tableCount++;
                                }
                                if (tableCount == 1)
                                {
                                    chCfg.tSchTable2[3].bDetectOpen = 0;
                                }
                            }
                            // The first Tuesday window fills tSchTable1[3].
                            if ((tableCount == 2) || (camSch.Tuesday.Count == 1))
                            {
                                chCfg.tSchTable1[3].nBgnHour = Convert.ToByte(camSch.Tuesday[0].Start.Hour);
                                chCfg.tSchTable1[3].nBgnMinute = Convert.ToByte(camSch.Tuesday[0].Start.Minute);
                                chCfg.tSchTable1[3].nEndHour = Convert.ToByte(camSch.Tuesday[0].Finish.Hour);
                                chCfg.tSchTable1[3].nEndMinute = Convert.ToByte(camSch.Tuesday[0].Finish.Minute);
                                if (camSch.Tuesday[0].Active)
                                {
                                    chCfg.tSchTable1[3].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable1[3].bDetectOpen = 0;
                                }
                            }
                            // The second Tuesday window fills tSchTable2[3].
                            if (tableCount == 2)
                            {
                                chCfg.tSchTable2[3].nBgnHour = Convert.ToByte(camSch.Tuesday[1].Start.Hour);
                                chCfg.tSchTable2[3].nBgnMinute = Convert.ToByte(camSch.Tuesday[1].Start.Minute);
                                chCfg.tSchTable2[3].nEndHour = Convert.ToByte(camSch.Tuesday[1].Finish.Hour);
                                chCfg.tSchTable2[3].nEndMinute = Convert.ToByte(camSch.Tuesday[1].Finish.Minute);
                                if (camSch.Tuesday[1].Active)
                                {
                                    chCfg.tSchTable2[3].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable2[3].bDetectOpen = 0;
                                }
                            }

                            // Wednesday, index 4.
                            tableCount = camSch.Wednesday.Count;
                            if ((tableCount == 0) || (tableCount == 1))
                            {
                                if (tableCount == 0)
                                {
                                    chCfg.tSchTable1[4].bDetectOpen = 0;
                                    tableCount++;
                                }
                                if (tableCount == 1)
                                {
                                    chCfg.tSchTable2[4].bDetectOpen = 0;
                                }
                            }
                            // The first Wednesday window fills tSchTable1[4], with its Active flag
                            // mapped to 1 or 0.
                            if ((tableCount == 2) || (camSch.Wednesday.Count == 1))
                            {
                                chCfg.tSchTable1[4].nBgnHour = Convert.ToByte(camSch.Wednesday[0].Start.Hour);
                                chCfg.tSchTable1[4].nBgnMinute = Convert.ToByte(camSch.Wednesday[0].Start.Minute);
                                chCfg.tSchTable1[4].nEndHour = Convert.ToByte(camSch.Wednesday[0].Finish.Hour);
                                chCfg.tSchTable1[4].nEndMinute = Convert.ToByte(camSch.Wednesday[0].Finish.Minute);
                                if (camSch.Wednesday[0].Active)
                                {
                                    chCfg.tSchTable1[4].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable1[4].bDetectOpen = 0;
                                }
                            }
                            // The second Wednesday window fills tSchTable2[4].
                            if (tableCount == 2)
                            {
                                chCfg.tSchTable2[4].nBgnHour = Convert.ToByte(camSch.Wednesday[1].Start.Hour);
                                chCfg.tSchTable2[4].nBgnMinute = Convert.ToByte(camSch.Wednesday[1].Start.Minute);
                                chCfg.tSchTable2[4].nEndHour = Convert.ToByte(camSch.Wednesday[1].Finish.Hour);
                                chCfg.tSchTable2[4].nEndMinute = Convert.ToByte(camSch.Wednesday[1].Finish.Minute);
                                if (camSch.Wednesday[1].Active)
                                {
                                    chCfg.tSchTable2[4].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable2[4].bDetectOpen = 0;
                                }
                            }

                            // Thursday, index 5.
                            tableCount = camSch.Thursday.Count;
                            if ((tableCount == 0) || (tableCount == 1))
                            {
                                if (tableCount == 0)
                                {
                                    chCfg.tSchTable1[5].bDetectOpen = 0;
                                    tableCount++;
                                }
                                if (tableCount == 1)
                                {
                                    chCfg.tSchTable2[5].bDetectOpen = 0;
                                }
                            }
                            // The first Thursday window fills tSchTable1[5].
                            if ((tableCount == 2) || (camSch.Thursday.Count == 1))
                            {
                                chCfg.tSchTable1[5].nBgnHour = Convert.ToByte(camSch.Thursday[0].Start.Hour);
                                chCfg.tSchTable1[5].nBgnMinute = Convert.ToByte(camSch.Thursday[0].Start.Minute);
                                chCfg.tSchTable1[5].nEndHour = Convert.ToByte(camSch.Thursday[0].Finish.Hour);
                                chCfg.tSchTable1[5].nEndMinute = Convert.ToByte(camSch.Thursday[0].Finish.Minute);
                                if (camSch.Thursday[0].Active)
                                {
                                    chCfg.tSchTable1[5].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable1[5].bDetectOpen = 0;
                                }
                            }
                            // The second Thursday window fills tSchTable2[5].
                            if (tableCount == 2)
                            {
                                chCfg.tSchTable2[5].nBgnHour = Convert.ToByte(camSch.Thursday[1].Start.Hour);
                                chCfg.tSchTable2[5].nBgnMinute = Convert.ToByte(camSch.Thursday[1].Start.Minute);
                                chCfg.tSchTable2[5].nEndHour = Convert.ToByte(camSch.Thursday[1].Finish.Hour);
                                chCfg.tSchTable2[5].nEndMinute = Convert.ToByte(camSch.Thursday[1].Finish.Minute);
                                if (camSch.Thursday[1].Active)
                                {
                                    chCfg.tSchTable2[5].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable2[5].bDetectOpen = 0;
                                }
                            }

                            // Friday, index 6.
                            tableCount = camSch.Friday.Count;
                            if ((tableCount == 0) || (tableCount == 1))
                            {
                                if (tableCount == 0)
                                {
                                    chCfg.tSchTable1[6].bDetectOpen = 0;
                                    tableCount++;
                                }
                                if (tableCount == 1)
                                {
                                    chCfg.tSchTable2[6].bDetectOpen = 0;
                                }
                            }
                            // The first Friday window fills tSchTable1[6].
                            if ((tableCount == 2) || (camSch.Friday.Count == 1))
                            {
                                chCfg.tSchTable1[6].nBgnHour = Convert.ToByte(camSch.Friday[0].Start.Hour);
                                chCfg.tSchTable1[6].nBgnMinute = Convert.ToByte(camSch.Friday[0].Start.Minute);
                                chCfg.tSchTable1[6].nEndHour = Convert.ToByte(camSch.Friday[0].Finish.Hour);
                                chCfg.tSchTable1[6].nEndMinute = Convert.ToByte(camSch.Friday[0].Finish.Minute);
                                if (camSch.Friday[0].Active)
                                {
                                    chCfg.tSchTable1[6].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable1[6].bDetectOpen = 0;
                                }
                            }
                            // The second Friday window fills tSchTable2[6].
                            if (tableCount == 2)
                            {
                                chCfg.tSchTable2[6].nBgnHour = Convert.ToByte(camSch.Friday[1].Start.Hour);
                                chCfg.tSchTable2[6].nBgnMinute = Convert.ToByte(camSch.Friday[1].Start.Minute);
                                chCfg.tSchTable2[6].nEndHour = Convert.ToByte(camSch.Friday[1].Finish.Hour);
                                chCfg.tSchTable2[6].nEndMinute = Convert.ToByte(camSch.Friday[1].Finish.Minute);
                                if (camSch.Friday[1].Active)
                                {
                                    chCfg.tSchTable2[6].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable2[6].bDetectOpen = 0;
                                }
                            }

                            // Saturday, index 7. After this block the channel's KeepTime and
                            // RecordSvaeMode are written straight into data.
                            tableCount = camSch.Saturday.Count;
                            if ((tableCount == 0) || (tableCount == 1))
                            {
                                if (tableCount == 0)
                                {
                                    chCfg.tSchTable1[7].bDetectOpen = 0;
                                    tableCount++;
                                }
                                if (tableCount == 1)
                                {
                                    chCfg.tSchTable2[7].bDetectOpen = 0;
                                }
                            }
                            // The first Saturday window fills tSchTable1[7].
                            if ((tableCount == 2) || (camSch.Saturday.Count == 1))
                            {
                                chCfg.tSchTable1[7].nBgnHour = Convert.ToByte(camSch.Saturday[0].Start.Hour);
                                chCfg.tSchTable1[7].nBgnMinute = Convert.ToByte(camSch.Saturday[0].Start.Minute);
                                chCfg.tSchTable1[7].nEndHour = Convert.ToByte(camSch.Saturday[0].Finish.Hour);
                                chCfg.tSchTable1[7].nEndMinute = Convert.ToByte(camSch.Saturday[0].Finish.Minute);
                                if (camSch.Saturday[0].Active)
                                {
                                    chCfg.tSchTable1[7].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable1[7].bDetectOpen = 0;
                                }
                            }
                            // The second Saturday window fills tSchTable2[7], which ends this
                            // channel's day entries.
                            if (tableCount == 2)
                            {
                                chCfg.tSchTable2[7].nBgnHour = Convert.ToByte(camSch.Saturday[1].Start.Hour);
                                chCfg.tSchTable2[7].nBgnMinute = Convert.ToByte(camSch.Saturday[1].Start.Minute);
                                chCfg.tSchTable2[7].nEndHour = Convert.ToByte(camSch.Saturday[1].Finish.Hour);
                                chCfg.tSchTable2[7].nEndMinute = Convert.ToByte(camSch.Saturday[1].Finish.Minute);
                                if (camSch.Saturday[1].Active)
                                {
                                    chCfg.tSchTable2[7].bDetectOpen = 1;
                                }
                                else
                                {
                                    chCfg.tSchTable2[7].bDetectOpen = 0;
                                }
                            }
                            
                            ((TIMER_RECORD_CONFIG)data).ChRecordCfg[i].KeepTime = extSchConf.KeepTimer[i];
                            ((TIMER_RECORD_CONFIG)data).ChRecordCfg[i].RecordSvaeMode = 
                                (UInt16)((extSchConf.RecordLocalStorage[i] ? 1 : 0) + (extSchConf.RecordFTP[i] ? 4 : 0) + (extSchConf.RecordEmail[i] ? 2 : 0));
                        }
                        // The block-wide settings are set on the object the loop edited, and then
                        // the whole block is sent as one unit.
                        TIMER_RECORD_CONFIG timRec = (TIMER_RECORD_CONFIG)data;
                        // Package length comes from the same GenRecordLength used by the record
                        // case.
                        timRec.PackageTime = extSchConf.GenRecordLength;
                        // Overwrite uses GenOverwrite, shared with the record case, stored as 1 or
                        // 0.
                        if (extSchConf.GenOverwrite)
                        {
                            timRec.OverWrite = 1;
                        }
                        else
                        {
                            timRec.OverWrite = 0;
                        }
                        // CheckDisk is sent as 1 when extSchConf.CheckDisk is true, and 0
                        // otherwise.
                        if (extSchConf.CheckDisk)
                        {
                            timRec.CheckDisk = 1;
                        }
                        else
                        {
                            timRec.CheckDisk = 0;
                        }
                        // MainVEnc is driven by the SecondChannel flag: true writes 1, false
                        // writes 0.
                        if (extSchConf.SecondChannel)
                        {
                            timRec.MainVEnc = 1;
                        }
                        else
                        {
                            timRec.MainVEnc = 0;
                        }

                        // Up to three sends of the timer record block, stopping at the first
                        // success.
                        for (int i = 0; i < 3; i++)
                        {
                            ret = ExecNetClient.HHNET_SetServerConfig(HLogon, HHCMD_NET.HH_SCONFIG_SET_TIMER_RECORD, timRec, 0, true);
                            if (ret == HHERR_CODE.HHERR_SUCCESS) break;
                        }

                        // Only the last attempt's code counts. A throw here is caught and wrapped
                        // by the catch below, like the record case.
                        if (ret != HHERR_CODE.HHERR_SUCCESS)
                        {
                            throw new CameraParamsSetException(_conString, scheduleName + "ScheduleConfig HHERR_CODE=" + ret.ToString());
                        }
                #endregion timer record
                        // Ends the timer record case with ret at success.
                        break;
                    // Timer snapshots: unlike the other two cases, the edit and send run inside an
                    // if on the read result instead of after an early break. A failed read skips
                    // straight to the break, and the method throws after finally.
                    case ScheduleTypes.TimerSnapSchedule:
                #region timer snapshot
                        // The same three-try read, here for the timer shoot block.
                        do
                        {
                            ret = ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HH_SCONFIG_GET_TIMER_SHOOT, _conString.channel, out data);
                        }
                        while (ret != HHERR_CODE.HHERR_SUCCESS && ++attempts < 3);
                        // Everything up to the send runs only after a successful read. Otherwise
                        // ret keeps the read error.
                        if (ret == HHERR_CODE.HHERR_SUCCESS)
                        {
                            // Each channel also gets KeepTime from KeepShoot[i], ShootInterval
                            // from ShootInterval[i], and ShootSaveMode with the same flag values
                            // (local 1, email 2, FTP 4), here cast to Int16; email alone gives 2.
                            // This block has no PackageTime, CheckDisk or encoder setting.
                            for (int i = 0; i < ChannelNum; i++)
                            {
                                CamSchedule camSch = conf[i];
                                // Snapshot channel entries come from ChShootCfg. Their tables use
                                // the same day indexes, 0 for every day and 1 to 7 for Sunday to
                                // Saturday.
                                CH_TIMER_SHOOT_CONFIG chCfg = ((TIMER_SHOOT_CONFIG)data).ChShootCfg[i];
                                
                                // Same window count rules: 0 switches both windows off, 1 writes
                                // the first and switches off the second, 2 writes both, and more
                                // than 2 leaves the day as read.
                                int tableCount = camSch.Everyday.Count;
                                if ((tableCount == 0) || (tableCount == 1))
                                {
                                    if (tableCount == 0)
                                    {
                                        // An empty every-day list switches off the first snapshot
                                        // slot and then, through the bump, the second.
                                        chCfg.tSchTable1[0].bDetectOpen = 0;
                                        tableCount++;
                                    }
                                    if (tableCount == 1)
                                    {
                                        chCfg.tSchTable2[0].bDetectOpen = 0;
                                    }
                                }
                                // Count 1 or 2 writes the first snapshot window.
                                if ((tableCount == 2) || (camSch.Everyday.Count == 1))
                                {
                                    chCfg.tSchTable1[0].nBgnHour = Convert.ToByte(camSch.Everyday[0].Start.Hour);
                                    chCfg.tSchTable1[0].nBgnMinute = Convert.ToByte(camSch.Everyday[0].Start.Minute);
                                    chCfg.tSchTable1[0].nEndHour = Convert.ToByte(camSch.Everyday[0].Finish.Hour);
                                    chCfg.tSchTable1[0].nEndMinute = Convert.ToByte(camSch.Everyday[0].Finish.Minute);
                                    if (camSch.Everyday[0].Active)
                                    {
                                        chCfg.tSchTable1[0].bDetectOpen = 1;
                                    }
                                    else
                                    {
                                        chCfg.tSchTable1[0].bDetectOpen = 0;
                                    }
                                }
                                // Count 2 also writes the second snapshot window, from
                                // Everyday[1].
                                if (tableCount == 2)
                                {
                                    chCfg.tSchTable2[0].nBgnHour = Convert.ToByte(camSch.Everyday[1].Start.Hour);
                                    chCfg.tSchTable2[0].nBgnMinute = Convert.ToByte(camSch.Everyday[1].Start.Minute);
                                    chCfg.tSchTable2[0].nEndHour = Convert.ToByte(camSch.Everyday[1].Finish.Hour);
                                    chCfg.tSchTable2[0].nEndMinute = Convert.ToByte(camSch.Everyday[1].Finish.Minute);
                                    if (camSch.Everyday[1].Active)
                                    {
                                        chCfg.tSchTable2[0].bDetectOpen = 1;
                                    }
                                    else
                                    {
                                        chCfg.tSchTable2[0].bDetectOpen = 0;
                                    }
                                }

                                // Sunday, index 1, for snapshots.
                                tableCount = camSch.Sunday.Count;
                                if ((tableCount == 0) || (tableCount == 1))
                                {
                                    if (tableCount == 0)
                                    {
                                        chCfg.tSchTable1[1].bDetectOpen = 0;
                                        tableCount++;
                                    }
                                    if (tableCount == 1)
                                    {
                                        chCfg.tSchTable2[1].bDetectOpen = 0;
                                    }
                                }
                                // Example: one Sunday window from 09:15 to 09:45 gives
                                // tSchTable1[1] values 9, 15, 9, 45.
                                if ((tableCount == 2) || (camSch.Sunday.Count == 1))
                                {
                                    chCfg.tSchTable1[1].nBgnHour = Convert.ToByte(camSch.Sunday[0].Start.Hour);
                                    chCfg.tSchTable1[1].nBgnMinute = Convert.ToByte(camSch.Sunday[0].Start.Minute);
                                    chCfg.tSchTable1[1].nEndHour = Convert.ToByte(camSch.Sunday[0].Finish.Hour);
                                    chCfg.tSchTable1[1].nEndMinute = Convert.ToByte(camSch.Sunday[0].Finish.Minute);
                                    if (camSch.Sunday[0].Active)
                                    {
                                        chCfg.tSchTable1[1].bDetectOpen = 1;
                                    }
                                    else
                                    {
                                        chCfg.tSchTable1[1].bDetectOpen = 0;
                                    }
                                }
                                // The second Sunday snapshot window goes to tSchTable2[1].
                                if (tableCount == 2)
                                {
                                    chCfg.tSchTable2[1].nBgnHour = Convert.ToByte(camSch.Sunday[1].Start.Hour);
                                    chCfg.tSchTable2[1].nBgnMinute = Convert.ToByte(camSch.Sunday[1].Start.Minute);
                                    chCfg.tSchTable2[1].nEndHour = Convert.ToByte(camSch.Sunday[1].Finish.Hour);
                                    chCfg.tSchTable2[1].nEndMinute = Convert.ToByte(camSch.Sunday[1].Finish.Minute);
                                    if (camSch.Sunday[1].Active)
                                    {
                                        chCfg.tSchTable2[1].bDetectOpen = 1;
                                    }
                                    else
                                    {
                                        chCfg.tSchTable2[1].bDetectOpen = 0;
                                    }
                                }

                                // Monday, index 2.
                                tableCount = camSch.Monday.Count;
                                if ((tableCount == 0) || (tableCount == 1))
                                {
                                    if (tableCount == 0)
                                    {
                                        chCfg.tSchTable1[2].bDetectOpen = 0;
                                        tableCount++;
                                    }
                                    if (tableCount == 1)
                                    {
                                        chCfg.tSchTable2[2].bDetectOpen = 0;
                                    }
                                }
                                // The first Monday window fills tSchTable1[2].
                                if ((tableCount == 2) || (camSch.Monday.Count == 1))
                                {
                                    chCfg.tSchTable1[2].nBgnHour = Convert.ToByte(camSch.Monday[0].Start.Hour);
                                    chCfg.tSchTable1[2].nBgnMinute = Convert.ToByte(camSch.Monday[0].Start.Minute);
                                    chCfg.tSchTable1[2].nEndHour = Convert.ToByte(camSch.Monday[0].Finish.Hour);
                                    chCfg.tSchTable1[2].nEndMinute = Convert.ToByte(camSch.Monday[0].Finish.Minute);
                                    if (camSch.Monday[0].Active)
                                    {
                                        chCfg.tSchTable1[2].bDetectOpen = 1;
                                    }
                                    else
                                    {
                                        chCfg.tSchTable1[2].bDetectOpen = 0;
                                    }
                                }
                                // The second Monday window fills tSchTable2[2].
                                if (tableCount == 2)
                                {
                                    chCfg.tSchTable2[2].nBgnHour = Convert.ToByte(camSch.Monday[1].Start.Hour);
                                    chCfg.tSchTable2[2].nBgnMinute = Convert.ToByte(camSch.Monday[1].Start.Minute);
                                    chCfg.tSchTable2[2].nEndHour = Convert.ToByte(camSch.Monday[1].Finish.Hour);
                                    chCfg.tSchTable2[2].nEndMinute = Convert.ToByte(camSch.Monday[1].Finish.Minute);
                                    if (camSch.Monday[1].Active)
                                    {
                                        chCfg.tSchTable2[2].bDetectOpen = 1;
                                    }
                                    else
                                    {
                                        chCfg.tSchTable2[2].bDetectOpen = 0;
                                    }
                                }

                                // Tuesday, index 3.
                                tableCount = camSch.Tuesday.Count;
                                if ((tableCount == 0) || (tableCount == 1))
                                {
                                    if (tableCount == 0)
                                    {
                                        chCfg.tSchTable1[3].bDetectOpen = 0;
                                        tableCount++;
                                    }
                                    if (tableCount == 1)
                                    {
                                        chCfg.tSchTable2[3].bDetectOpen = 0;
                                    }
                                }
                                // The first Tuesday window fills tSchTable1[3].
                                if ((tableCount == 2) || (camSch.Tuesday.Count == 1))
                                {
                                    chCfg.tSchTable1[3].nBgnHour = Convert.ToByte(camSch.Tuesday[0].Start.Hour);
                                    chCfg.tSchTable1[3].nBgnMinute = Convert.ToByte(camSch.Tuesday[0].Start.Minute);
                                    chCfg.tSchTable1[3].nEndHour = Convert.ToByte(camSch.Tuesday[0].Finish.Hour);
                                    chCfg.tSchTable1[3].nEndMinute = Convert.ToByte(camSch.Tuesday[0].Finish.Minute);
                                    if (camSch.Tuesday[0].Active)
                                    {
                                        chCfg.tSchTable1[3].bDetectOpen = 1;
                                    }
                                    else
                                    {
                                        chCfg.tSchTable1[3].bDetectOpen = 0;
                                    }
                                }
                                // The second Tuesday window fills tSchTable2[3].
                                if (tableCount == 2)
                                {
                                    chCfg.tSchTable2[3].nBgnHour = Convert.ToByte(camSch.Tuesday[1].Start.Hour);
                                    chCfg.tSchTable2[3].nBgnMinute = Convert.ToByte(camSch.Tuesday[1].Start.Minute);
                                    chCfg.tSchTable2[3].nEndHour = Convert.ToByte(camSch.Tuesday[1].Finish.Hour);
                                    chCfg.tSchTable2[3].nEndMinute = Convert.ToByte(camSch.Tuesday[1].Finish.Minute);
                                    if (camSch.Tuesday[1].Active)
                                    {
                                        chCfg.tSchTable2[3].bDetectOpen = 1;
                                    }
                                    else
                                    {
                                        chCfg.tSchTable2[3].bDetectOpen = 0;
                                    }
                                }

                                // Wednesday, index 4.
                                tableCount = camSch.Wednesday.Count;
                                if ((tableCount == 0) || (tableCount == 1))
                                {
                                    if (tableCount == 0)
                                    {
                                        chCfg.tSchTable1[4].bDetectOpen = 0;
                                        tableCount++;
                                    }
                                    if (tableCount == 1)
                                    {
                                        chCfg.tSchTable2[4].bDetectOpen = 0;
                                    }
                                }
                                // The first Wednesday window fills tSchTable1[4].
                                if ((tableCount == 2) || (camSch.Wednesday.Count == 1))
                                {
                                    chCfg.tSchTable1[4].nBgnHour = Convert.ToByte(camSch.Wednesday[0].Start.Hour);
                                    chCfg.tSchTable1[4].nBgnMinute = Convert.ToByte(camSch.Wednesday[0].Start.Minute);
                                    chCfg.tSchTable1[4].nEndHour = Convert.ToByte(camSch.Wednesday[0].Finish.Hour);
                                    chCfg.tSchTable1[4].nEndMinute = Convert.ToByte(camSch.Wednesday[0].Finish.Minute);
                                    if (camSch.Wednesday[0].Active)
                                    {
                                        chCfg.tSchTable1[4].bDetectOpen = 1;
                                    }
                                    else
                                    {
                                        chCfg.tSchTable1[4].bDetectOpen = 0;
                                    }
                                }
                                // The second Wednesday window fills tSchTable2[4].
                                if (tableCount == 2)
                                {
                                    chCfg.tSchTable2[4].nBgnHour = Convert.ToByte(camSch.Wednesday[1].Start.Hour);
                                    chCfg.tSchTable2[4].nBgnMinute = Convert.ToByte(camSch.Wednesday[1].Start.Minute);
                                    chCfg.tSchTable2[4].nEndHour = Convert.ToByte(camSch.Wednesday[1].Finish.Hour);
                                    chCfg.tSchTable2[4].nEndMinute = Convert.ToByte(camSch.Wednesday[1].Finish.Minute);
                                    if (camSch.Wednesday[1].Active)
                                    {
                                        chCfg.tSchTable2[4].bDetectOpen = 1;
                                    }
                                    else
                                    {
                                        chCfg.tSchTable2[4].bDetectOpen = 0;
                                    }
                                }

                                // Thursday, index 5.
                                tableCount = camSch.Thursday.Count;
                                if ((tableCount == 0) || (tableCount == 1))
                                {
                                    if (tableCount == 0)
                                    {
                                        chCfg.tSchTable1[5].bDetectOpen = 0;
                                        tableCount++;
                                    }
                                    if (tableCount == 1)
                                    {
                                        chCfg.tSchTable2[5].bDetectOpen = 0;
                                    }
                                }
                                // The first Thursday window fills tSchTable1[5].
                                if ((tableCount == 2) || (camSch.Thursday.Count == 1))
                                {
                                    chCfg.tSchTable1[5].nBgnHour = Convert.ToByte(camSch.Thursday[0].Start.Hour);
                                    chCfg.tSchTable1[5].nBgnMinute = Convert.ToByte(camSch.Thursday[0].Start.Minute);
                                    chCfg.tSchTable1[5].nEndHour = Convert.ToByte(camSch.Thursday[0].Finish.Hour);
                                    chCfg.tSchTable1[5].nEndMinute = Convert.ToByte(camSch.Thursday[0].Finish.Minute);
                                    if (camSch.Thursday[0].Active)
                                    {
                                        chCfg.tSchTable1[5].bDetectOpen = 1;
                                    }
                                    else
                                    {
                                        chCfg.tSchTable1[5].bDetectOpen = 0;
                                    }
                                }
                                // The second Thursday window fills tSchTable2[5].
                                if (tableCount == 2)
                                {
                                    chCfg.tSchTable2[5].nBgnHour = Convert.ToByte(camSch.Thursday[1].Start.Hour);
                                    chCfg.tSchTable2[5].nBgnMinute = Convert.ToByte(camSch.Thursday[1].Start.Minute);
                                    chCfg.tSchTable2[5].nEndHour = Convert.ToByte(camSch.Thursday[1].Finish.Hour);
                                    chCfg.tSchTable2[5].nEndMinute = Convert.ToByte(camSch.Thursday[1].Finish.Minute);
                                    if (camSch.Thursday[1].Active)
                                    {
                                        chCfg.tSchTable2[5].bDetectOpen = 1;
                                    }
                                    else
                                    {
                                        chCfg.tSchTable2[5].bDetectOpen = 0;
                                    }
                                }

                                // Friday, index 6.
                                tableCount = camSch.Friday.Count;
                                if ((tableCount == 0) || (tableCount == 1))
                                {
                                    if (tableCount == 0)
                                    {
                                        chCfg.tSchTable1[6].bDetectOpen = 0;
                                        tableCount++;
                                    }
                                    if (tableCount == 1)
                                    {
                                        chCfg.tSchTable2[6].bDetectOpen = 0;
                                    }
                                }
                                // The first Friday window fills tSchTable1[6].
                                if ((tableCount == 2) || (camSch.Friday.Count == 1))
                                {
                                    chCfg.tSchTable1[6].nBgnHour = Convert.ToByte(camSch.Friday[0].Start.Hour);
                                    chCfg.tSchTable1[6].nBgnMinute = Convert.ToByte(camSch.Friday[0].Start.Minute);
                                    chCfg.tSchTable1[6].nEndHour = Convert.ToByte(camSch.Friday[0].Finish.Hour);
                                    chCfg.tSchTable1[6].nEndMinute = Convert.ToByte(camSch.Friday[0].Finish.Minute);
                                    if (camSch.Friday[0].Active)
                                    {
                                        chCfg.tSchTable1[6].bDetectOpen = 1;
                                    }
                                    else
                                    {
                                        chCfg.tSchTable1[6].bDetectOpen = 0;
                                    }
                                }
                                // The second Friday window fills tSchTable2[6].
                                if (tableCount == 2)
                                {
                                    chCfg.tSchTable2[6].nBgnHour = Convert.ToByte(camSch.Friday[1].Start.Hour);
                                    chCfg.tSchTable2[6].nBgnMinute = Convert.ToByte(camSch.Friday[1].Start.Minute);
                                    chCfg.tSchTable2[6].nEndHour = Convert.ToByte(camSch.Friday[1].Finish.Hour);
                                    chCfg.tSchTable2[6].nEndMinute = Convert.ToByte(camSch.Friday[1].Finish.Minute);
                                    if (camSch.Friday[1].Active)
                                    {
                                        chCfg.tSchTable2[6].bDetectOpen = 1;
                                    }
                                    else
                                    {
                                        chCfg.tSchTable2[6].bDetectOpen = 0;
                                    }
                                }

                                // Saturday, index 7. After it the channel's keep time, interval
                                // and save mode are set.
                                tableCount = camSch.Saturday.Count;
                                if ((tableCount == 0) || (tableCount == 1))
                                {
                                    if (tableCount == 0)
                                    {
                                        chCfg.tSchTable1[7].bDetectOpen = 0;
                                        tableCount++;
                                    }
                                    if (tableCount == 1)
                                    {
                                        chCfg.tSchTable2[7].bDetectOpen = 0;
                                    }
                                }
                                // The first Saturday window fills tSchTable1[7].
                                if ((tableCount == 2) || (camSch.Saturday.Count == 1))
                                {
                                    chCfg.tSchTable1[7].nBgnHour = Convert.ToByte(camSch.Saturday[0].Start.Hour);
                                    chCfg.tSchTable1[7].nBgnMinute = Convert.ToByte(camSch.Saturday[0].Start.Minute);
                                    chCfg.tSchTable1[7].nEndHour = Convert.ToByte(camSch.Saturday[0].Finish.Hour);
                                    chCfg.tSchTable1[7].nEndMinute = Convert.ToByte(camSch.Saturday[0].Finish.Minute);
                                    if (camSch.Saturday[0].Active)
                                    {
                                        chCfg.tSchTable1[7].bDetectOpen = 1;
                                    }
                                    else
                                    {
                                        chCfg.tSchTable1[7].bDetectOpen = 0;
                                    }
                                }
                                // The second Saturday window fills tSchTable2[7].
                                if (tableCount == 2)
                                {
                                    chCfg.tSchTable2[7].nBgnHour = Convert.ToByte(camSch.Saturday[1].Start.Hour);
                                    chCfg.tSchTable2[7].nBgnMinute = Convert.ToByte(camSch.Saturday[1].Start.Minute);
                                    chCfg.tSchTable2[7].nEndHour = Convert.ToByte(camSch.Saturday[1].Finish.Hour);
                                    chCfg.tSchTable2[7].nEndMinute = Convert.ToByte(camSch.Saturday[1].Finish.Minute);
                                    if (camSch.Saturday[1].Active)
                                    {
                                        chCfg.tSchTable2[7].bDetectOpen = 1;
                                    }
                                    else
                                    {
                                        chCfg.tSchTable2[7].bDetectOpen = 0;
                                    }
                                }
                                
                                ((TIMER_SHOOT_CONFIG)data).ChShootCfg[i].KeepTime = extSchConf.KeepShoot[i];
                                ((TIMER_SHOOT_CONFIG)data).ChShootCfg[i].ShootInterval = extSchConf.ShootInterval[i];
                                ((TIMER_SHOOT_CONFIG)data).ChShootCfg[i].ShootSaveMode = 
                                    (Int16)((extSchConf.ShootLocalStorage[i] ? 1 : 0) + (extSchConf.ShootFTP[i] ? 4 : 0) + (extSchConf.ShootEmail[i] ? 2 : 0));
                            }
                            // For snapshots, only the overwrite flag is set block-wide, and it
                            // comes from ShootOverwrite rather than GenOverwrite.
                            TIMER_SHOOT_CONFIG shootCfg = (TIMER_SHOOT_CONFIG)data;
                            if (extSchConf.ShootOverwrite)
                            {
                                shootCfg.OverWrite = 1;
                            }
                            else
                            {
                                shootCfg.OverWrite = 0;
                            }

                            // Up to three sends of the snapshot block, stopping at the first
                            // success.
                            for (int i = 0; i < 3; i++)
                            {
                                ret = ExecNetClient.HHNET_SetServerConfig(HLogon, HHCMD_NET.HH_SCONFIG_SET_TIMER_SHOOT, shootCfg, 0, true);
                                if (ret == HHERR_CODE.HHERR_SUCCESS) break;
                            }

                            // A failure after three tries throws here, and the catch below wraps
                            // it.
                            if (ret != HHERR_CODE.HHERR_SUCCESS)
                            {
                                throw new CameraParamsSetException(_conString, scheduleName + "ScheduleConfig HHERR_CODE=" + ret.ToString());
                            }
                        }
                #endregion timer snapshot
                        // Reached both after a successful send and after a failed read; ret tells
                        // the two apart below.
                        break;
                }
            }
            catch (Exception e)
            {
                // Wraps every failure inside the try, including the CameraParamsSetException
                // thrown after failed sends. Callers therefore always get a
                // CameraParamsSetException from this part, with the original as its inner
                // exception. The finally block still runs.
                throw new CameraParamsSetException(_conString, scheduleName + "ScheduleConfig", e);
            }
            finally
            {
                // Runs on success and on any exception. The logged check keeps LogOff from running
                // when LogOn never returned true.
                if (logged)
                {
                    LogOff();
                }
            }
            // Reached without an exception only after a successful send, after a failed read, or
            // when type matched no case. The first and last leave ret at success, and it is
            // returned.
            if (ret == HHERR_CODE.HHERR_SUCCESS)
            {
                return ret;
            }
            else
            {
                // Only a failed config read gets here, because every failed send already threw
                // inside the try. This throw sits outside the try, so it is not wrapped again and
                // carries no inner exception or HHERR code.
                throw new CameraParamsSetException(_conString, scheduleName + "ScheduleConfig");
            }
        }
    }
}
