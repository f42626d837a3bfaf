/*
 * Reads one of three kinds of per-channel schedule from a B-series device through the
 * ExecNetClient configuration call, and turns each channel's two time tables into a CamSchedule of
 * daily time windows. GetSchedule first connects if the camera is not connected, and its finally
 * block disconnects only when this call made that connection. Each kind sends its own
 * configuration command, retries it up to three times, and caps the number of channels at
 * channelNum. Besides the returned array, it writes per-channel and general settings into the
 * shared extSchConf object, so callers read both after a single call. All three kinds use the same
 * table-index-to-day mapping. A failed connect, logon check, configuration call or conversion
 * surfaces as CameraParamsReceptionException.
 */
using System;
using System.Linq;
using VideoSource;
using Peldatro.Camera;
using Peldatro.BSeries.CamSettings;
using System.Threading;
using Peldatro.Player;
using BSeries = Peldatro.BSeries;


namespace b900Cam
{
    public partial class B900Cam : BSeriesBaseCamera
    {
        /// <summary>
        /// Returns one CamSchedule per channel for the given type, or throws
        /// CameraParamsReceptionException. Each schedule has eight lists: Everyday, and Sunday
        /// through Saturday. Each list gets two elements, taken from tSchTable1 and then tSchTable2
        /// at the same index. So a channel always produces sixteen ScheduleElement entries. The
        /// method also updates extSchConf fields that belong to the requested type.
        /// </summary>
        private CamSchedule[] GetSchedule(ScheduleTypes type)
        {
             // This label is used only in exception messages, where "ScheduleConfig" is appended
             // to it. A RecordSchedule failure therefore reports
             // "ChannelRecordScheduleScheduleConfig" as the parameter name.
             string scheduleString = "";
            // This is set only when this call opened the connection. The finally block reads it,
            // so a connection the caller already had is left open afterwards.
            bool implicitConnect = false;

            // The same three cases appear again in the second switch. A type outside them matches
            // nothing there either, and the method ends at the final throw.
            switch (type)
            {
                case ScheduleTypes.RecordSchedule:
                    scheduleString = "ChannelRecordSchedule";
                    break;
                case ScheduleTypes.TimerVideoSchedule:
                    scheduleString = "TimerRecordSchedule";
                    break;
                case ScheduleTypes.TimerSnapSchedule:
                    scheduleString = "TimerShootSchedule";
                    break;
            }


            // An existing connection is reused as it is. Otherwise Connect must return
            // HHERR_SUCCESS, or the method throws before any configuration is requested.
            if (this.status != VideoSource.ConStatus.Connected)
            {
                if (Connect() != VideoSource.HHERR_CODE.HHERR_SUCCESS)
                {
                    throw new CameraParamsReceptionException(this.conString, scheduleString + "ScheduleConfig", "");
                }
                // This flag is set only after Connect has succeeded, so a failed connect is never
                // followed by a Disconnect from this method.
                implicitConnect = true;
            }

            // A zero _hLogon stops the method here with the same exception as a failed connect.
            // This check sits before the try block, so its finally does not run for it.
            if (_hLogon == System.IntPtr.Zero)
            {
                throw new CameraParamsReceptionException(this.conString, scheduleString + "ScheduleConfig", "");
            }
            // Holds the result of the most recent configuration call. After a retry loop that
            // never succeeded, this is the code written into the final exception message.
            VideoSource.HHERR_CODE recode = VideoSource.HHERR_CODE.HHERR_SUCCESS;
            // Attempt counter for whichever retry loop runs. Only one case runs per call, so the
            // counter starts at zero in each case.
            int i = 0;
            try
            {
                // Filled through the out parameter. Each case casts it to the structure its
                // command returns, and a mismatched type throws InvalidCastException, which the
                // general catch below wraps.
                object testconfig = new object();
                switch (type)
                {
                    case ScheduleTypes.RecordSchedule:
                        // Makes at most three attempts. After three failures i goes 1, 2, 3 and
                        // the loop stops. The first success breaks out early with recode at
                        // HHERR_SUCCESS.
                        do
                        {
                            recode = BSeries.CamSettings.ExecNetClient.HHNET_GetServerConfig(this.hLogon, HHCMD_NET.HHCMD_NET_GET_EXTINFO_CONFIG, 0, out testconfig);
                            if (recode == VideoSource.HHERR_CODE.HHERR_SUCCESS)
                            {
                                break;
                            }
                            i++;
                        } while (i < 3);

                        // This break leaves the switch, not the loop. Control passes the end of
                        // the try block, the finally may disconnect, and the method then throws
                        // with the failing code.
                        if (recode != VideoSource.HHERR_CODE.HHERR_SUCCESS)
                        {
                            break;
                        }

                        // The number of schedules is the smaller of the device's channel entries
                        // and channelNum. With 16 ChRecordCfg entries and channelNum 4, four
                        // schedules are built and channels 4 to 15 are ignored.
                        int recordChannelCount = Math.Min(((BSeries.CamSettings.EXTINFO_CONFIG)testconfig).recordConfig.ChRecordCfg.Length, (int)channelNum);
                        // Slot i1 of the result holds channel i1. Each slot is filled at the end
                        // of its own loop pass.
                        CamSchedule[] result = new CamSchedule[recordChannelCount];
                        for (int i1 = 0; i1 < recordChannelCount; i1++)
                        {
                            CamSchedule cameraSchedule = new CamSchedule();

                            // Each channel's tSchTable1 and tSchTable2 are read at indexes 0 to 7,
                            // so both arrays need at least eight entries. With fewer, an
                            // IndexOutOfRangeException is thrown, and the general catch wraps it.
                            BSeries.CamSettings.CH_RECORD_CONFIG ch_record_config = ((BSeries.CamSettings.EXTINFO_CONFIG)testconfig).recordConfig.ChRecordCfg[i1];

                            // Every schedule this method produces, of all three types, has
                            // NSeriesMode set to false.
                            cameraSchedule.NSeriesMode = false;

                            // Times are built on the default DateTime, 0001-01-01 00:00, so only
                            // the time of day matters. An nBgnHour of 8 and an nBgnMinute of 30
                            // give 0001-01-01 08:30.
                            DateTime tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable1[1].nBgnHour);
                            // Minutes are added after hours, and AddMinutes carries over whole
                            // hours. An hour of 7 with a minute value of 90 also ends at 08:30.
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[1].nBgnMinute);
                            // The end time is built the same way from its own default value. An
                            // end of 24:00 becomes 0001-01-02 00:00, because AddHours rolls over
                            // into the next day.
                            DateTime tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[1].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[1].nEndMinute);
                            bool recordType = false;
                            // Only a bDetectOpen of exactly 1 marks the window with true. A value
                            // of 0, or any other value, yields false.
                            if (ch_record_config.tSchTable1[1].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }
                            // In every case, table index 1 fills Sunday, index 0 fills Everyday,
                            // and indexes 2 to 7 fill Monday to Saturday in order.
                            cameraSchedule.Sunday.Add(new ScheduleElement(tempStart, tempEnd, recordType));

                            // The second element of each day comes from tSchTable2 at the same
                            // index. It is added after the tSchTable1 element, so position 0 of
                            // each list is table 1 and position 1 is table 2.
                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable2[1].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[1].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[1].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[1].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable2[1].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }
                            cameraSchedule.Sunday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            // Index 0 of both tables goes to the Everyday list. The record case
                            // fills Everyday after Sunday, but the lists are separate, so this
                            // order changes no list's contents.
                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable1[0].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[0].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[0].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[0].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable1[0].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }

                            cameraSchedule.Everyday.Add(new ScheduleElement(tempStart, tempEnd, recordType));

                            // This is the second Everyday window, from tSchTable2 at index 0. Its
                            // detection flag is read from that entry, not from table 1.
                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable2[0].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[0].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[0].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[0].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable2[0].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }

                            cameraSchedule.Everyday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            // Index 2 starts the weekday run. Each later index moves one day on,
                            // up to index 7 for Saturday.
                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable1[2].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[2].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[2].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[2].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable1[2].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }

                            cameraSchedule.Monday.Add(new ScheduleElement(tempStart, tempEnd, recordType));

                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable2[2].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[2].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[2].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[2].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable2[2].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }

                            cameraSchedule.Monday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            // Index 3 gives the Tuesday pair. The conversion is the same as for
                            // Monday; only the index and the target list differ.
                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable1[3].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[3].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[3].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[3].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable1[3].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }

                            cameraSchedule.Tuesday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable2[3].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[3].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[3].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[3].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable2[3].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }

                            cameraSchedule.Tuesday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            // Index 4 gives the Wednesday pair.
                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable1[4].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[4].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[4].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[4].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable1[4].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }
                            cameraSchedule.Wednesday.Add(new ScheduleElement(tempStart, tempEnd, recordType));

                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable2[4].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[4].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[4].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[4].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable2[4].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }
                            cameraSchedule.Wednesday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            // Index 5 gives the Thursday pair.
                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable1[5].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[5].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[5].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[5].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable1[5].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }
                            cameraSchedule.Thursday.Add(new ScheduleElement(tempStart, tempEnd, recordType));

                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable2[5].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[5].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[5].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[5].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable2[5].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }
                            cameraSchedule.Thursday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            // Index 6 gives the Friday pair.
                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable1[6].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[6].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[6].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[6].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable1[6].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }
                            cameraSchedule.Friday.Add(new ScheduleElement(tempStart, tempEnd, recordType));

                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable2[6].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[6].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[6].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[6].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable2[6].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }

                            cameraSchedule.Friday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            // Index 7 is the last entry read from either table and gives the
                            // Saturday pair.
                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable1[7].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[7].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[7].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[7].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable1[7].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }

                            cameraSchedule.Saturday.Add(new ScheduleElement(tempStart, tempEnd, recordType));

                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable2[7].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[7].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[7].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[7].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable2[7].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }
                            cameraSchedule.Saturday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            // KeepTime is copied per channel into extSchConf.KeepRecord at the
                            // same index as the schedule. The array therefore needs at least as
                            // many entries as the channel count computed above, or the write
                            // throws and is wrapped.
                            extSchConf.KeepRecord[i1] = ch_record_config.KeepTime;

                            // The schedule is stored after the extSchConf write. If a later
                            // channel throws, earlier channels' KeepRecord values are already
                            // written while the method itself throws.
                            result[i1] = cameraSchedule;
                        }

                        // The general settings come from the record configuration as a whole, not
                        // from any channel. An OverWrite of 1 sets GenOverwrite, and any other
                        // value clears it.
                        if (((BSeries.CamSettings.EXTINFO_CONFIG)testconfig).recordConfig.OverWrite == 1)
                        {
                            extSchConf.GenOverwrite = true;
                        }
                        else
                        {
                            extSchConf.GenOverwrite = false;
                        }
                        // The TimerVideoSchedule case also writes GenOverwrite and
                        // GenRecordLength. After calls for both types, these fields hold the
                        // values from whichever call ran last.
                        extSchConf.GenRecordLength = ((BSeries.CamSettings.EXTINFO_CONFIG)testconfig).recordConfig.PackageTime;


                        // Returning from inside the try still runs the finally block, so an
                        // implicit connection is closed after the result array is complete.
                        return result;


                    // Timer video recording uses its own command and structure with the same
                    // per-day mapping. It also fills the per-channel save-mode flags and several
                    // general options.
                    case (ScheduleTypes.TimerVideoSchedule):
                        // The same three-attempt retry as the record case, with the counter still
                        // at zero here.
                        do
                        {
                            recode = BSeries.CamSettings.ExecNetClient.HHNET_GetServerConfig(this.hLogon, HHCMD_NET.HHCMD_NET_GET_EXTINFO_TIMER_RECORD_CONFIG, 0, out testconfig);
                            if (recode == VideoSource.HHERR_CODE.HHERR_SUCCESS)
                            {
                                break;
                            }
                            i++;
                        } while (i < 3);
                        // If all attempts fail, the method throws with the last code. extSchConf
                        // has not been changed by this call at that point.
                        if (recode != VideoSource.HHERR_CODE.HHERR_SUCCESS)
                        {
                            break;
                        }
                        // The count is the smaller of ChRecordCfg.Length in the timer structure
                        // and channelNum.
                        int timerRecordChannelCount = Math.Min(((BSeries.CamSettings.TIMER_RECORD_CONFIG)testconfig).ChRecordCfg.Length, (int)channelNum);
                        CamSchedule[] tempResult = new CamSchedule[timerRecordChannelCount];
                        for (int i1 = 0; i1 < timerRecordChannelCount; i1++)
                        {
                            CamSchedule cameraSchedule = new CamSchedule();

                            // Typed as CH_TIMER_RECORD_CONFIG. Beyond the tSchTable fields it
                            // supplies KeepTime and RecordSvaeMode.
                            BSeries.CamSettings.CH_TIMER_RECORD_CONFIG ch_record_config = ((BSeries.CamSettings.TIMER_RECORD_CONFIG)testconfig).ChRecordCfg[i1];

                            cameraSchedule.NSeriesMode = false;

                            // Start of the Everyday pair from index 0. This case fills Everyday
                            // before Sunday.
                            DateTime tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable1[0].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[0].nBgnMinute);
                            DateTime tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[0].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[0].nEndMinute);
                            bool recordType = false;
                            if (ch_record_config.tSchTable1[0].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }

                            cameraSchedule.Everyday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            tempStart = new DateTime();
                            // The second Everyday window, from tSchTable2 at index 0.
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable2[0].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[0].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[0].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[0].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable2[0].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }


                            cameraSchedule.Everyday.Add(new ScheduleElement(tempStart, tempEnd, recordType));



                            // Index 1 is the Sunday pair, as in the record case.
                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable1[1].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[1].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[1].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[1].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable1[1].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }


                            cameraSchedule.Sunday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable2[1].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[1].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[1].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[1].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable2[1].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }


                            cameraSchedule.Sunday.Add(new ScheduleElement(tempStart, tempEnd, recordType));



                            // Indexes 2 to 7 follow as Monday to Saturday. Each adds its
                            // tSchTable1 window and then its tSchTable2 window.
                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable1[2].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[2].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[2].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[2].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable1[2].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }

                            cameraSchedule.Monday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable2[2].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[2].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[2].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[2].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable2[2].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }
                            cameraSchedule.Monday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            // Index 3 gives the Tuesday pair.
                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable1[3].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[3].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[3].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[3].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable1[3].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }

                            cameraSchedule.Tuesday.Add(new ScheduleElement(tempStart, tempEnd, recordType));

                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable2[3].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[3].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[3].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[3].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable2[3].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }

                            cameraSchedule.Tuesday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            // Index 4 gives the Wednesday pair.
                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable1[4].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[4].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[4].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[4].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable1[4].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }
                            cameraSchedule.Wednesday.Add(new ScheduleElement(tempStart, tempEnd, recordType));

                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable2[4].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[4].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[4].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[4].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable2[4].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }
                            cameraSchedule.Wednesday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            // Index 5 gives the Thursday pair.
                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable1[5].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[5].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[5].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[5].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable1[5].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }
                            cameraSchedule.Thursday.Add(new ScheduleElement(tempStart, tempEnd, recordType));

                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable2[5].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[5].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[5].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[5].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable2[5].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }
                            cameraSchedule.Thursday.Add(new ScheduleElement(tempStart, tempEnd, recordType));



                            // Index 6 gives the Friday pair.
                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable1[6].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[6].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[6].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[6].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable1[6].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }

                            cameraSchedule.Friday.Add(new ScheduleElement(tempStart, tempEnd, recordType));

                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable2[6].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[6].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[6].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[6].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable2[6].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }

                            cameraSchedule.Friday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            // Index 7, the last entry read from each table, gives the Saturday
                            // pair.
                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable1[7].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[7].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[7].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[7].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable1[7].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }

                            cameraSchedule.Saturday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            tempStart = new DateTime();
                            tempStart = tempStart.AddHours(ch_record_config.tSchTable2[7].nBgnHour);
                            tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[7].nBgnMinute);
                            tempEnd = new DateTime();
                            tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[7].nEndHour);
                            tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[7].nEndMinute);
                            recordType = false;
                            if (ch_record_config.tSchTable2[7].bDetectOpen == 1)
                            {
                                recordType = true;
                            }
                            else
                            {
                                recordType = false;
                            }


                            cameraSchedule.Saturday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                            // The per-channel keep time goes into KeepTimer, an array separate
                            // from the record case's KeepRecord.
                            extSchConf.KeepTimer[i1] = ch_record_config.KeepTime;

                            // The schedule is stored before the save-mode flags are written. A
                            // failure in the flag writes still leaves this call throwing, not
                            // returning.
                            tempResult[i1] = cameraSchedule;

                            // RecordSvaeMode is a bit set: 0x01 sets local storage, 0x04 sets FTP,
                            // and 0x02 sets email. A mode of 5 gives local storage and FTP true
                            // and email false.
                            extSchConf.RecordLocalStorage[i1] = (ch_record_config.RecordSvaeMode & 0x01) == 0x01 ? true : false;
                            // Only bit 0x04 is tested, so other bits in the mode do not affect
                            // this flag.
                            extSchConf.RecordFTP[i1] = (ch_record_config.RecordSvaeMode & 0x04) == 0x04 ? true : false;
                            // Only bit 0x02 is tested. A mode of 2 gives email true and both other
                            // flags false.
                            extSchConf.RecordEmail[i1] = (ch_record_config.RecordSvaeMode & 0x02) == 0x02 ? true : false;

                        }

                        // The general timer options are written once, after all channels, from the
                        // structure rather than from any channel.
                        extSchConf.GenRecordLength = ((BSeries.CamSettings.TIMER_RECORD_CONFIG)testconfig).PackageTime;


                        // An OverWrite of 1 sets GenOverwrite, and any other value clears it. This
                        // replaces whatever a record-schedule call stored earlier.
                        if (((BSeries.CamSettings.TIMER_RECORD_CONFIG)testconfig).OverWrite == 1)
                        {
                            extSchConf.GenOverwrite = true;
                        }
                        else
                        {
                            extSchConf.GenOverwrite = false;
                        }
                        // A MainVEnc of 1 sets SecondChannel, and any other value clears it.
                        if (((BSeries.CamSettings.TIMER_RECORD_CONFIG)testconfig).MainVEnc == 1)
                        {
                            extSchConf.SecondChannel = true;
                        }
                        else
                        {
                            extSchConf.SecondChannel = false;
                        }

                        // CheckDisk follows the same rule: only a value of 1 gives true.
                        if (((BSeries.CamSettings.TIMER_RECORD_CONFIG)testconfig).CheckDisk == 1)
                        {
                            extSchConf.CheckDisk = true;
                        }
                        else
                        {
                            extSchConf.CheckDisk = false;
                        }
                        // Reached only after a successful configuration call. The finally block
                        // still runs before the caller receives the array.
                        return tempResult;

                    // Timer snapshots use the shoot command and structure. Unlike the other cases,
                    // the conversion sits inside a success check instead of after an early break.
                    case (ScheduleTypes.TimerSnapSchedule):

                        // The third copy of the three-attempt retry, again with the counter
                        // starting at zero.
                        do
                        {
                            recode = BSeries.CamSettings.ExecNetClient.HHNET_GetServerConfig(this.hLogon, HHCMD_NET.HHCMD_NET_GET_EXTINFO_TIMER_SHOOT_CONFIG, 0, out testconfig);
                            if (recode == VideoSource.HHERR_CODE.HHERR_SUCCESS)
                            {
                                break;
                            }
                            i++;
                        } while (i < 3);

                        // On failure this block is skipped, and the break below leads to the final
                        // throw with the failing code.
                        if (recode == VideoSource.HHERR_CODE.HHERR_SUCCESS)
                        {
                            // The count is the smaller of ChShootCfg.Length and channelNum. With 8
                            // entries and channelNum 16, eight schedules are built.
                            int timerSnapChannelCount = Math.Min(((BSeries.CamSettings.TIMER_SHOOT_CONFIG)testconfig).ChShootCfg.Length, (int)channelNum);
                            CamSchedule[] tempResult2 = new CamSchedule[timerSnapChannelCount];
                            for (int i1 = 0; i1 < timerSnapChannelCount; i1++)
                            {
                                CamSchedule cameraSchedule = new CamSchedule();

                                // Typed as CH_TIMER_SHOOT_CONFIG. Beyond the tSchTable fields it
                                // supplies KeepTime, ShootSaveMode and ShootInterval.
                                BSeries.CamSettings.CH_TIMER_SHOOT_CONFIG ch_record_config = ((BSeries.CamSettings.TIMER_SHOOT_CONFIG)testconfig).ChShootCfg[i1];

                                cameraSchedule.NSeriesMode = false;

                                // The Everyday pair from index 0 comes first, as in the timer
                                // video case.
                                DateTime tempStart = new DateTime();
                                tempStart = tempStart.AddHours(ch_record_config.tSchTable1[0].nBgnHour);
                                tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[0].nBgnMinute);
                                DateTime tempEnd = new DateTime();
                                tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[0].nEndHour);
                                tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[0].nEndMinute);
                                bool recordType = false;
                                if (ch_record_config.tSchTable1[0].bDetectOpen == 1)
                                {
                                    recordType = true;
                                }
                                else
                                {
                                    recordType = false;
                                }

                                cameraSchedule.Everyday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                                tempStart = new DateTime();
                                tempStart = tempStart.AddHours(ch_record_config.tSchTable2[0].nBgnHour);
                                tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[0].nBgnMinute);
                                tempEnd = new DateTime();
                                tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[0].nEndHour);
                                tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[0].nEndMinute);
                                recordType = false;
                                if (ch_record_config.tSchTable2[0].bDetectOpen == 1)
                                {
                                    recordType = true;
                                }
                                else
                                {
                                    recordType = false;
                                }


                                cameraSchedule.Everyday.Add(new ScheduleElement(tempStart, tempEnd, recordType));



                                // Index 1 gives the Sunday pair.
                                tempStart = new DateTime();
                                tempStart = tempStart.AddHours(ch_record_config.tSchTable1[1].nBgnHour);
                                tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[1].nBgnMinute);
                                tempEnd = new DateTime();
                                tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[1].nEndHour);
                                tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[1].nEndMinute);
                                recordType = false;
                                if (ch_record_config.tSchTable1[1].bDetectOpen == 1)
                                {
                                    recordType = true;
                                }
                                else
                                {
                                    recordType = false;
                                }


                                cameraSchedule.Sunday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                                tempStart = new DateTime();
                                tempStart = tempStart.AddHours(ch_record_config.tSchTable2[1].nBgnHour);
                                tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[1].nBgnMinute);
                                tempEnd = new DateTime();
                                tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[1].nEndHour);
                                tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[1].nEndMinute);
                                recordType = false;
                                if (ch_record_config.tSchTable2[1].bDetectOpen == 1)
                                {
                                    recordType = true;
                                }
                                else
                                {
                                    recordType = false;
                                }


                                cameraSchedule.Sunday.Add(new ScheduleElement(tempStart, tempEnd, recordType));



                                // Indexes 2 to 7 give Monday to Saturday, using the same
                                // two-window conversion.
                                tempStart = new DateTime();
                                tempStart = tempStart.AddHours(ch_record_config.tSchTable1[2].nBgnHour);
                                tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[2].nBgnMinute);
                                tempEnd = new DateTime();
                                tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[2].nEndHour);
                                tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[2].nEndMinute);
                                recordType = false;
                                if (ch_record_config.tSchTable1[2].bDetectOpen == 1)
                                {
                                    recordType = true;
                                }
                                else
                                {
                                    recordType = false;
                                }

                                cameraSchedule.Monday.Add(new ScheduleElement(tempStart, tempEnd, recordType));
                                tempStart = new DateTime();
                                tempStart = tempStart.AddHours(ch_record_config.tSchTable2[2].nBgnHour);
                                tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[2].nBgnMinute);
                                tempEnd = new DateTime();
                                tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[2].nEndHour);
                                tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[2].nEndMinute);
                                recordType = false;
                                if (ch_record_config.tSchTable2[2].bDetectOpen == 1)
                                {
                                    recordType = true;
                                }
                                else
                                {
                                    recordType = false;
                                }
                                cameraSchedule.Monday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                                // Index 3 gives the Tuesday pair.
                                tempStart = new DateTime();
                                tempStart = tempStart.AddHours(ch_record_config.tSchTable1[3].nBgnHour);
                                tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[3].nBgnMinute);
                                tempEnd = new DateTime();
                                tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[3].nEndHour);
                                tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[3].nEndMinute);
                                recordType = false;
                                if (ch_record_config.tSchTable1[3].bDetectOpen == 1)
                                {
                                    recordType = true;
                                }
                                else
                                {
                                    recordType = false;
                                }

                                cameraSchedule.Tuesday.Add(new ScheduleElement(tempStart, tempEnd, recordType));

                                tempStart = new DateTime();
                                tempStart = tempStart.AddHours(ch_record_config.tSchTable2[3].nBgnHour);
                                tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[3].nBgnMinute);
                                tempEnd = new DateTime();
                                tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[3].nEndHour);
                                tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[3].nEndMinute);
                                recordType = false;
                                if (ch_record_config.tSchTable2[3].bDetectOpen == 1)
                                {
                                    recordType = true;
                                }
                                else
                                {
                                    recordType = false;
                                }

                                cameraSchedule.Tuesday.Add(new ScheduleElement(tempStart, tempEnd, recordType));



                                // Index 4 gives the Wednesday pair.
                                tempStart = new DateTime();
                                tempStart = tempStart.AddHours(ch_record_config.tSchTable1[4].nBgnHour);
                                tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[4].nBgnMinute);
                                tempEnd = new DateTime();
                                tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[4].nEndHour);
                                tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[4].nEndMinute);
                                recordType = false;
                                if (ch_record_config.tSchTable1[4].bDetectOpen == 1)
                                {
                                    recordType = true;
                                }
                                else
                                {
                                    recordType = false;
                                }
                                cameraSchedule.Wednesday.Add(new ScheduleElement(tempStart, tempEnd, recordType));

                                tempStart = new DateTime();
                                tempStart = tempStart.AddHours(ch_record_config.tSchTable2[4].nBgnHour);
                                tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[4].nBgnMinute);
                                tempEnd = new DateTime();
                                tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[4].nEndHour);
                                tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[4].nEndMinute);
                                recordType = false;
                                if (ch_record_config.tSchTable2[4].bDetectOpen == 1)
                                {
                                    recordType = true;
                                }
                                else
                                {
                                    recordType = false;
                                }
                                cameraSchedule.Wednesday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                                // Index 5 gives the Thursday pair.
                                tempStart = new DateTime();
                                tempStart = tempStart.AddHours(ch_record_config.tSchTable1[5].nBgnHour);
                                tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[5].nBgnMinute);
                                tempEnd = new DateTime();
                                tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[5].nEndHour);
                                tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[5].nEndMinute);
                                recordType = false;
                                if (ch_record_config.tSchTable1[5].bDetectOpen == 1)
                                {
                                    recordType = true;
                                }
                                else
                                {
                                    recordType = false;
                                }
                                cameraSchedule.Thursday.Add(new ScheduleElement(tempStart, tempEnd, recordType));

                                tempStart = new DateTime();
                                tempStart = tempStart.AddHours(ch_record_config.tSchTable2[5].nBgnHour);
                                tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[5].nBgnMinute);
                                tempEnd = new DateTime();
                                tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[5].nEndHour);
                                tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[5].nEndMinute);
                                recordType = false;
                                if (ch_record_config.tSchTable2[5].bDetectOpen == 1)
                                {
                                    recordType = true;
                                }
                                else
                                {
                                    recordType = false;
                                }
                                cameraSchedule.Thursday.Add(new ScheduleElement(tempStart, tempEnd, recordType));



                                // Index 6 gives the Friday pair.
                                tempStart = new DateTime();
                                tempStart = tempStart.AddHours(ch_record_config.tSchTable1[6].nBgnHour);
                                tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[6].nBgnMinute);
                                tempEnd = new DateTime();
                                tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[6].nEndHour);
                                tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[6].nEndMinute);
                                recordType = false;
                                if (ch_record_config.tSchTable1[6].bDetectOpen == 1)
                                {
                                    recordType = true;
                                }
                                else
                                {
                                    recordType = false;
                                }

                                cameraSchedule.Friday.Add(new ScheduleElement(tempStart, tempEnd, recordType));

                                tempStart = new DateTime();
                                tempStart = tempStart.AddHours(ch_record_config.tSchTable2[6].nBgnHour);
                                tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[6].nBgnMinute);
                                tempEnd = new DateTime();
                                tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[6].nEndHour);
                                tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[6].nEndMinute);
                                recordType = false;
                                if (ch_record_config.tSchTable2[6].bDetectOpen == 1)
                                {
                                    recordType = true;
                                }
                                else
                                {
                                    recordType = false;
                                }

                                cameraSchedule.Friday.Add(new ScheduleElement(tempStart, tempEnd, recordType));



                                // Index 7 gives the Saturday pair, the last table entry read.
                                tempStart = new DateTime();
                                tempStart = tempStart.AddHours(ch_record_config.tSchTable1[7].nBgnHour);
                                tempStart = tempStart.AddMinutes(ch_record_config.tSchTable1[7].nBgnMinute);
                                tempEnd = new DateTime();
                                tempEnd = tempEnd.AddHours(ch_record_config.tSchTable1[7].nEndHour);
                                tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable1[7].nEndMinute);
                                recordType = false;
                                if (ch_record_config.tSchTable1[7].bDetectOpen == 1)
                                {
                                    recordType = true;
                                }
                                else
                                {
                                    recordType = false;
                                }

                                cameraSchedule.Saturday.Add(new ScheduleElement(tempStart, tempEnd, recordType));


                                tempStart = new DateTime();
                                tempStart = tempStart.AddHours(ch_record_config.tSchTable2[7].nBgnHour);
                                tempStart = tempStart.AddMinutes(ch_record_config.tSchTable2[7].nBgnMinute);
                                tempEnd = new DateTime();
                                tempEnd = tempEnd.AddHours(ch_record_config.tSchTable2[7].nEndHour);
                                tempEnd = tempEnd.AddMinutes(ch_record_config.tSchTable2[7].nEndMinute);
                                recordType = false;
                                if (ch_record_config.tSchTable2[7].bDetectOpen == 1)
                                {
                                    recordType = true;
                                }
                                else
                                {
                                    recordType = false;
                                }


                                cameraSchedule.Saturday.Add(new ScheduleElement(tempStart, tempEnd, recordType));

                                // Keep times go into KeepShoot, which is separate from KeepRecord
                                // and KeepTimer.
                                extSchConf.KeepShoot[i1] = ch_record_config.KeepTime;

                                tempResult2[i1] = cameraSchedule;

                                // ShootSaveMode uses the same bit layout as RecordSvaeMode: 0x01
                                // for local, 0x04 for FTP, and 0x02 for email. A mode of 3 gives
                                // local and email true and FTP false.
                                extSchConf.ShootLocalStorage[i1] = (ch_record_config.ShootSaveMode & 0x01) == 0x01 ? true : false;
                                extSchConf.ShootFTP[i1] = (ch_record_config.ShootSaveMode & 0x04) == 0x04 ? true : false;
                                extSchConf.ShootEmail[i1] = (ch_record_config.ShootSaveMode & 0x02) == 0x02 ? true : false;
                                // ShootInterval is copied per channel without conversion.
                                extSchConf.ShootInterval[i1] = ch_record_config.ShootInterval;
                            }
                            // This case writes ShootOverwrite rather than GenOverwrite, and it
                            // does not touch GenRecordLength. The settings from the other two
                            // types are left as they were.
                            if (((BSeries.CamSettings.TIMER_SHOOT_CONFIG)testconfig).OverWrite == 1)
                            {
                                extSchConf.ShootOverwrite = true;
                            }
                            else
                            {
                                extSchConf.ShootOverwrite = false;
                            }

                            // Returned from inside the if, so the finally block runs before the
                            // caller gets the snapshot schedules.
                            return tempResult2;
                        }

                        // Reached when all three attempts failed. Leaving the switch ends the try
                        // block and leads to the final throw.
                        break;
                }
            }
            catch (ThreadAbortException ex)
            {
                // ThreadAbortException is caught first and rethrown, so the general catch below
                // does not wrap it as a reception error.
                throw ex;
            }
            catch (Exception e2)
            {
                // Any other exception is wrapped with the label, with the original exception kept
                // as the inner cause. Examples are a failed cast of the configuration object, a
                // short tSchTable array, or an extSchConf array too small for the channel count.
                throw new CameraParamsReceptionException(this.conString, scheduleString + "ScheduleConfig", e2, "");
            }
            finally
            {
                // Runs on every exit from the try block: by return, by the break after failed
                // attempts, or by an exception.
                if (implicitConnect)
                {
                    // Closes only a connection this call opened. A caller that was connected
                    // beforehand stays connected.
                    Disconnect();
                }
            }

            // Reached only by a break out of the switch, which means a failed configuration call
            // or an unmatched type. The message appends the enum name of recode, so a failure
            // reports the last code returned.
            throw new CameraParamsReceptionException(this.conString, scheduleString + "ScheduleConfig HHERR_CODE=" + recode.ToString(), "");
        }
    }
}
