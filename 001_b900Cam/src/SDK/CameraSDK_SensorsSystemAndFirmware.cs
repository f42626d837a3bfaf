/*
 * Reads and writes a network camera's sensor input, system identity, clock, NTP settings, user
 * accounts and firmware through the ExecNetClient calls, and manages the listener that delivers
 * alarm and connection events. The setters check for the ADMINISTRATOR level through
 * CheckSecurityLevel, call LogOn, send one structure keyed by an HHCMD_NET command and the logon
 * handle, and call LogOff in finally only when their own LogOn returned true. Many methods branch
 * on IsNewModel because newer and older devices use different structures for the same setting.
 * Failures other than thread aborts are wrapped in camera-specific exceptions that carry the
 * connection string. Firmware upload progress is shared state: UpdateFirmware starts it, and the
 * listener's save-percent and close events advance _uploadPercent and clear updateInProgress.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;
using System.Timers;
using VideoSource;
using Peldatro.MotionDetection;
using Peldatro.Camera;
using Peldatro.BSeries.CamSettings;
using log4net;
using System.Runtime.InteropServices;
using Peldatro.TemplateRepositor;
using OEMResources;

namespace b900Cam.SDK
{
    public partial class CameraSDK : BSeriesBaseCamera, ISDKTransmittedParameters
    {
        #region SensorConfig

        /// <summary>
        /// Writes the sensor input settings using the new or old structure, chosen by IsNewModel,
        /// and returns the device's error code. A null value throws before any device call, and
        /// channels above 3 return HHERR_TIMEOUT without logging on.
        /// </summary>
        public override HHERR_CODE SetSensorConfig(BSeriesSensorConfig value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            CheckSecurityLevel(sl =>
                {
                    return (long)sl == (long)UserSecurityLevelType.ADMINISTRATOR;
                }
            );

            // Only channels 0 to 3 get past this check. The alarm output mask built below is 2 to
            // the power of the channel, so channel 3 gives 8.
            if (_conString.channel > 3)
                return HHERR_CODE.HHERR_TIMEOUT;

            bool result = false;
            HHERR_CODE SDKResult = HHERR_CODE.HHERR_OK;

            try
            {
                // result records whether this call opened the session, so the finally block closes
                // only a session that this method opened.
                result = LogOn();

                if (IsNewModel)
                {
                    SENSOR_CONFIG_NEW sensorConfig = new SENSOR_CONFIG_NEW();
                    sensorConfig.tSchTable1 = new TIME_SEGMENT_NEW[8];
                    sensorConfig.tSchTable2 = new TIME_SEGMENT_NEW[8];
                    sensorConfig.stAlarmLink = new ALARM_LINKAGE();
                    sensorConfig.reseved = new byte[32];
                    sensorConfig.dwSize = 220;
                    // Convert.ToByte on a bool yields 1 for on and 0 for off. The schedule's
                    // Active flags below are converted the same way.
                    sensorConfig.DetectOpen = Convert.ToByte(value.IsSensorOn);
                    sensorConfig.SensorType = (int)value.SensorType;

                    // Only hours and minutes of each schedule entry are copied. Entry 0 fills slot
                    // 0 of the first table, and every later entry writes slot 0 of the second
                    // table.
                    for (int i = 0; i < value.WeeklySchedule.Count; i++)
                    {
                        // WeeklySchedule is indexed with a boxed int key, so the lookup goes
                        // through its object indexer, and each result is cast to ScheduleElement.
                        ScheduleElement scheduleItem = (ScheduleElement)value.WeeklySchedule[(object)i];
                        TIME_SEGMENT_NEW ts = new TIME_SEGMENT_NEW();
                        ts.bDetectOpen = Convert.ToByte(scheduleItem.Active);
                        ts.nBgnHour = (byte)scheduleItem.Start.Hour;
                        ts.nBgnMinute = (byte)scheduleItem.Start.Minute;
                        ts.nEndHour = (byte)scheduleItem.Finish.Hour;
                        ts.nEndMinute = (byte)scheduleItem.Finish.Minute;
                        if (i == 0)
                            sensorConfig.tSchTable1[0] = ts;
                        else
                            sensorConfig.tSchTable2[0] = ts;
                    }

                    // OutputDuration becomes the auto-clear time. A value that Convert.ToInt16
                    // cannot fit raises an exception, which the catch below wraps in
                    // CameraParamsSetException.
                    sensorConfig.stAlarmLink.AutoClearTime = Convert.ToInt16(value.AlarmLinkage.OutputDuration);
                    // When the output switch is on, the alarm output mask has only this channel's
                    // bit set: channel 2 gives Math.Pow(2, 2) = 4. When the switch is off, the
                    // mask keeps its default of zero.
                    if (value.AlarmLinkage.OutputSwitch)
                        sensorConfig.stAlarmLink.Output = Convert.ToInt32(Math.Pow(2, _conString.channel));

                    // The returned code becomes the method's result. It also decides below whether
                    // the local detection delay is updated.
                    SDKResult = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_DETECT_NEW, sensorConfig, (int)_conString.channel, true);
                }
                else
                {
                    // Older models use a single-table structure that stores the auto-clear time
                    // and output mask directly, not through an alarm linkage member.
                    SENSOR_CONFIG sensorConfig = new SENSOR_CONFIG();
                    sensorConfig.tSchTable = new TIME_SEGMENT[8];
                    sensorConfig.DetectOpen = Convert.ToByte(value.IsSensorOn);
                    sensorConfig.SensorType = (byte)value.SensorType;
                    sensorConfig.AutoClearTime = Convert.ToInt16(value.AlarmLinkage.OutputDuration);
                    if (value.AlarmLinkage.OutputSwitch)
                        sensorConfig.Output = Convert.ToByte(Math.Pow(2, _conString.channel));

                    // Only the first schedule entry is sent to older models. An empty schedule
                    // leaves every table slot at its default value.
                    if (value.WeeklySchedule.Count > 0)
                    {
                        ScheduleElement scheduleOne = (ScheduleElement)value.WeeklySchedule[(object)0];
                        TIME_SEGMENT ts = new TIME_SEGMENT();
                        ts.bDetectOpen = Convert.ToByte(scheduleOne.Active);
                        ts.nBgnHour = (byte)scheduleOne.Start.Hour;
                        ts.nBgnMinute = (byte)scheduleOne.Start.Minute;
                        ts.nEndHour = (byte)scheduleOne.Finish.Hour;
                        ts.nEndMinute = (byte)scheduleOne.Finish.Minute;
                        sensorConfig.tSchTable[0] = ts;
                    }

                    SDKResult = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_DETECT, sensorConfig, (int)_conString.channel, true);
                }

                // The local detection delay changes only after the device accepted the
                // configuration, so a rejected write leaves it untouched.
                if (SDKResult == HHERR_CODE.HHERR_OK)
                    ProgramInputDetectionDelay = Convert.ToUInt16(value.ProgramSensorDelay);
            }
            catch (System.Threading.ThreadAbortException)
            {
                // An aborted thread is not wrapped in an exception. Instead, the result code is
                // set to HHERR_TIMEOUT.
                SDKResult = HHERR_CODE.HHERR_TIMEOUT;
            }
            catch (Exception ex)
            {
                // Any other failure, including casts or conversions of the input, surfaces as
                // CameraParamsSetException naming this operation.
                throw new CameraParamsSetException(_conString, "SetSensorConfig", ex);
            }
            finally
            {
                if (result)
                    LogOff();
            }

            return SDKResult;
        }

        #endregion

        #region AlarmConnect

        /// <summary>
        /// Creates and starts the single EventListener for this logon and channel, and wires its
        /// alarm, close and save-percent events to this class. A call made while a listener already
        /// exists returns without changing anything.
        /// </summary>
        protected virtual void alarmConnect()
        {
            try
            {
                bool lockTaken = false;
                object _lockEventListener = null;
                try
                {
                    // Monitor.Enter with the ref flag sets lockTaken only if the lock was
                    // acquired, so finally releases it only in that case. The local variable keeps
                    // Exit on the same object that was entered.
                    Monitor.Enter(_lockEventListener = lockAlarmListener, ref lockTaken);
                    // Returning inside the try still runs the finally block, so the lock is
                    // released, and the alarm status check after the block is skipped.
                    if (alarmListener != null)
                        return;

                    // The listener is bound to the current logonId and openChannelId. alarmReset
                    // is what rebuilds it with the current values.
                    alarmListener = new EventListener(_conString, this.logonId, this.openChannelId);
                    // AlarmOn and AlarmOff share one handler, alarmOnOff.
                    alarmListener.AlarmOn += new Peldatro.MotionDetection.AlarmEventHandler(alarmOnOff);
                    alarmListener.AlarmOff += new Peldatro.MotionDetection.AlarmEventHandler(alarmOnOff);
                    alarmListener.ChannelClose += new EventHandler(alarmListener_ChannelClose);
                    alarmListener.ConnectClose += new EventHandler(alarmListener_ConnectClose);
                    alarmListener.UpdateSavePercent += new EventHandler<PercentNotifyChangedArgs>(alarmListener_UpdateSavePercent);
                    // The handlers are attached before Start, so they are already in place for any
                    // event the listener raises once it runs.
                    alarmListener.Start();
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_lockEventListener);
                }

                // The alarm status is checked after the lock is released, and only when the
                // connection status is not UnknownError.
                if (status != ConStatus.UnknownError)
                    CheckAndRaisedAlarmStatus();
            }


            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Other failures, from creating, wiring or starting the listener or from the
                // status check, are wrapped in AlarmOnException.
                throw new AlarmOnException(_conString, ex);
            }
        }
        /// <summary>
        /// Stops, detaches and disposes the listener, then clears the field, all under the same
        /// lock as alarmConnect. With no listener present it does nothing.
        /// </summary>
        protected virtual void alarmDisconnect()
        {
            try
            {
                bool lockTaken = false;
                object _lockEventListener = null;
                try
                {
                    Monitor.Enter(_lockEventListener = lockAlarmListener, ref lockTaken);
                    if (alarmListener == null)
                        return;

                    // Stopping comes first so the listener halts before its handlers are removed
                    // and the object is disposed.
                    alarmListener.Stop();
                    // Removing with a freshly built delegate works because delegates compare equal
                    // when they target the same method on the same instance.
                    alarmListener.AlarmOn -= new Peldatro.MotionDetection.AlarmEventHandler(alarmOnOff);
                    alarmListener.AlarmOff -= new Peldatro.MotionDetection.AlarmEventHandler(alarmOnOff);
                    alarmListener.ChannelClose -= new EventHandler(alarmListener_ChannelClose);
                    alarmListener.ConnectClose -= new EventHandler(alarmListener_ConnectClose);
                    alarmListener.UpdateSavePercent -= new EventHandler<PercentNotifyChangedArgs>(alarmListener_UpdateSavePercent);
                    alarmListener.Dispose();
                    // Clearing the field lets a later alarmConnect create a new listener instead
                    // of returning early.
                    alarmListener = null;
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_lockEventListener);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Failures while stopping, detaching or disposing are wrapped in
                // AlarmOffException.
                throw new AlarmOffException(_conString, ex);
            }
        }
        /// <summary>
        /// Rebuilds an existing listener by disconnecting and then connecting again. When no
        /// listener exists it does nothing, so it never starts one on its own.
        /// </summary>
        protected virtual void alarmReset()
        {
            try
            {
                bool lockTaken = false;
                object _lockEventListener = null;
                try
                {
                    // The lock is held across both calls. Monitor is re-entrant for the owning
                    // thread, so the nested Enter calls inside alarmDisconnect and alarmConnect
                    // succeed, and no other thread can act in the gap where the field is null.
                    Monitor.Enter(_lockEventListener = lockAlarmListener, ref lockTaken);
                    if (alarmListener == null)
                        return;

                    alarmDisconnect();
                    // alarmConnect runs after alarmDisconnect has cleared the field, so its null
                    // check passes and a new listener is built with the current logonId and
                    // openChannelId.
                    alarmConnect();
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_lockEventListener);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Failures from either step are wrapped in AlarmResetException.
                throw new AlarmResetException(_conString, ex);
            }
        }

        /// <summary>
        /// A closed channel during an upload ends the upload phase. _uploadPercent is set to 50,
        /// the value the save-percent handler reaches at 100 percent, and updateInProgress is
        /// cleared.
        /// </summary>
        protected virtual void alarmListener_ChannelClose(object sender, EventArgs e)
        {
            if (updateInProgress)
            {
                _uploadPercent = 50;
                updateInProgress = false;
            }
        }

        /// <summary>
        /// Ends any upload phase the same way as the channel-close handler. It then logs off the
        /// server handle and zeroes it so later code sees no open session.
        /// </summary>
        protected virtual void alarmListener_ConnectClose(object sender, EventArgs e)
        {
            if (updateInProgress)
            {
                _uploadPercent = 50;
                updateInProgress = false;
            }

            if (hLogon != IntPtr.Zero)
            {
                try
                {
                    // Errors from the log-off are swallowed, so the handle below is cleared
                    // whether or not the call succeeded. apiCode is not read.
                    HHERR_CODE apiCode = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_LogoffServer(hLogon);
                }
                catch
                {
                }
                hLogon = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Maps the device's 0 to 100 save percent onto 0 to 50 of the overall upload progress.
        /// Events that carry a different logon handle are ignored.
        /// </summary>
        protected virtual void alarmListener_UpdateSavePercent(object sender, PercentNotifyChangedArgs e)
        {
            if (e.HLogon != hLogon)
                return;

            // A percent of -1 marks failure and replaces any progress recorded so far.
            if (e.Percent == -1)
            {
                _uploadPercent = -1;
                return;
            }

            // The percent is halved and rounded down, so 37 becomes 18 and 100 becomes 50.
            int _percent = (int)Math.Floor(e.Percent / 2F);
            // Progress only moves forward, so a lower report arriving late is ignored. After a -1,
            // any non-negative report raises it again.
            if (_uploadPercent < _percent)
                _uploadPercent = _percent;

            // Reaching 50 ends the upload phase, the same result the close handlers produce.
            if (_uploadPercent == 50)
                updateInProgress = false;
        }


        #endregion //AlarmConnect

        #region ISystemSettings members

        /// <summary>
        /// Builds BSeriesSystemOptions from the device parameter block, reading the new or old
        /// structure according to IsNewModel. On new models the firmware version comes from the web
        /// query when that works, and otherwise from the packed sysVer field.
        /// </summary>
        public override IAMSysOptions GetSysConfig()
        {
            BSeriesSystemOptions result = new BSeriesSystemOptions();

            try
            {
                 if (IsNewModel)
                {
                    DVS_Parameter_New dvsParam = getDVSParameterNew();

                    // Name bytes are decoded as ASCII and cut at the first NUL. A name that
                    // contains no NUL is taken whole.
                    result.SysName = ToolsClass.ByteToStr(dvsParam.sysName, System.Text.Encoding.ASCII).Split('\0')[0];
                    result.SysID = Convert.ToUInt32(dvsParam.sysID);
                    result.SysInputNum = dvsParam.sysInputNum;
                    result.SysLanguage = dvsParam.sysLanguage;
                    result.SysModel = _camModel;
                    // sysStandard 0 maps to PAL, 1 maps to NTSC, and any other value maps to
                    // NotDefined.
                    switch (dvsParam.sysStandard)
                    {
                        case 0:
                            result.SysStandart = TVSystem.PAL;
                            break;
                        case 1:
                            result.SysStandart = TVSystem.NTSC;
                            break;
                        default:
                            result.SysStandart = TVSystem.NotDefined;
                            break;
                    }

                    result.SysType = dvsParam.sysType;

                    BSeriesFirmwareVersion fwVersion = BCamModels.FirmwareEmpty;
                    BSeriesFirmwareVersion fwVersionWeb = BCamModels.FirmwareEmpty;
                    // Up to three attempts are made. The first attempt that returns without
                    // throwing ends the loop, and the exceptions from failed attempts are dropped.
                    for (int i = 0; i < 3; i++)
                    {
                        try
                        {
                            GetFirmwareVersionByWeb(_conString, out fwVersion, out fwVersionWeb);
                            break;
                        }
                        catch { }
                    }
                    // If every attempt threw or returned an empty version, the packed field is
                    // used instead.
                    if (fwVersion == BCamModels.FirmwareEmpty)
                    {
                        uint version = Convert.ToUInt32(dvsParam.sysVer);
                        // Each hex digit of the low 16 bits becomes one version part, so 0x1234
                        // gives 1.2.3.4. Bits above the low 16 are dropped.
                        result.SysVer = String.Format("{0}.{1}.{2}.{3}", (version & 0xF000) >> 12, (version & 0x0F00) >> 8, (version & 0x00F0) >> 4, version & 0x000F);
                    }
                    else
                        result.SysVer = fwVersion.ToString();

                    // The web version is reported even when the query failed, as the string form
                    // of FirmwareEmpty.
                    result.SysWebVer = fwVersionWeb.ToString();
                }
                else
                {
                    DVS_Parameter dvsParam = getDVSParameter();

                    result.SysName = ToolsClass.ByteToStr(dvsParam.sysName, System.Text.Encoding.ASCII).Split('\0')[0];
                    result.SysID = dvsParam.sysID;
                    result.SysInputNum = dvsParam.sysInputNum;
                    result.SysLanguage = dvsParam.sysLanguage;
                    result.SysModel = _camModel;
                    switch (dvsParam.sysStandard)
                    {
                        case 0:
                            result.SysStandart = TVSystem.PAL;
                            break;
                        case 1:
                            result.SysStandart = TVSystem.NTSC;
                            break;
                        default:
                            result.SysStandart = TVSystem.NotDefined;
                            break;
                    }
                    result.SysType = dvsParam.sysType;

                    uint version = Convert.ToUInt32(dvsParam.sysVer);
                    result.SysVer = String.Format("{0}.{1}.{2}.{3}", (version & 0xF000) >> 12, (version & 0x0F00) >> 8, (version & 0x00F0) >> 4, version & 0x000F);
                    // Only the old structure is read for the video format. The new-model branch
                    // leaves SysVideoFormat at its default value.
                    result.SysVideoFormat = dvsParam.sysVideoFormat;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Any failure except an abort, including a failed parameter read, is wrapped in
                // CameraParamsReceptionException.
                throw new CameraParamsReceptionException(_conString, "GetSysConfig", ex, "");
            }

            return result;
        }
        /// <summary>
        /// Writes the name, ID, input count, language, TV standard, type and video format to the
        /// device. On success it also updates the local parameters and raises a settings-changed
        /// notice.
        /// </summary>
        public override void SetSysConfig(IAMSysOptions value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            CheckSecurityLevel(sl =>
                {
                    return (long)sl == (long)UserSecurityLevelType.ADMINISTRATOR;
                }
            );
            

            bool result = false;
            try
            {
                result = LogOn();
                // The value must be a SysOptions. Any other IAMSysOptions fails the cast, and that
                // failure is wrapped in CameraParamsSetException.
                SysOptions ssOptions = (SysOptions)value;

                DVS_CONFIG dvsConfig = new DVS_CONFIG();
                // The name is cut to 32 characters and copied into a zeroed 33-byte buffer.
                // Array.Copy throws ArgumentException if the encoded bytes exceed 33, and the
                // catch wraps that failure.
                if (ssOptions.SysName.Length > 32)
                    ssOptions.SysName = ssOptions.SysName.Substring(0, 32);
                dvsConfig.sysName = new byte[33];
                Byte[] str = ToolsClass.StrToByte(ssOptions.SysName);
                Array.Copy(str, dvsConfig.sysName, str.Length);
                dvsConfig.sysID = ssOptions.SysID;
                dvsConfig.sysInputNum = ssOptions.SysInputNum;
                dvsConfig.sysLanguage = ssOptions.SysLanguage;
                // The TV standard enum is sent as its numeric value cast to a byte.
                dvsConfig.sysStandard = (byte)ssOptions.SysStandart;
                dvsConfig.sysType = ssOptions.SysType;
                dvsConfig.sysVideoFormat = ssOptions.SysVideoFormat;

                // This command is sent on channel 0, not on the connection's channel.
                HHERR_CODE apiCode = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_DVSINFO, dvsConfig, 0, true);

                // Local parameters are updated and the change is announced only when the camera
                // accepted the config.
                if (apiCode == HHERR_CODE.HHERR_OK)
                {
                    UpdateParams(ssOptions.Clone());
                    SendCameraSettingsChanged(ssOptions);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(_conString, "SetSysConfig", ex);
            }
            finally
            {
                if (result)
                    LogOff();
            }
        }
        #endregion // ISystemSettings members

        #region IDateTimeSettings members

        /// <summary>
        /// Reads the device clock. It returns DateTime.MinValue when the read does not return
        /// HHERR_OK or when the month or day is out of range.
        /// </summary>
        public override System.DateTime GetDateTime()
        {
            bool result = false;
            DateTime dateTimeResult = DateTime.MinValue;
            try
            {

                result = LogOn();

                object obj = default(DVS_DATE);
                HHERR_CODE hh = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HHCMD_GET_DATE, _conString.channel, out obj);
                if (hh == HHERR_CODE.HHERR_OK)
                {
                    DVS_DATE tdata = (DVS_DATE)obj;
                    // The device stores a two-digit year, and the current century is added back,
                    // so year 23 read in 2024 gives 2000 + 23 = 2023. Only month below 13 and day
                    // below 32 are checked; a zero month or a date such as 31 February makes the
                    // DateTime constructor throw, and the catch wraps that.
                    if (tdata.month < 13 && tdata.day < 32)
                        dateTimeResult = new DateTime(tdata.year + DateTime.Now.Year / 100 * 100, tdata.month, tdata.day, tdata.hour, tdata.minute, tdata.second);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(_conString, "GetDateTime", ex, "");
            }
            finally
            {
                if (result)
                    LogOff();
            }

            return dateTimeResult;
        }
        /// <summary>
        /// Writes the date and time fields of value exactly as given, with no time-zone conversion,
        /// and returns the device's code.
        /// </summary>
        public override HHERR_CODE SetDateTime(System.DateTime value)
        {
            bool result = false;
            HHERR_CODE SDKResult = HHERR_CODE.HHERR_OK;
            try
            {
                result = LogOn();

                DVS_DATE tdata = default(DVS_DATE);
                // Only the last two digits of the year are sent, so 2024 becomes 24. GetDateTime
                // adds the current century back when reading.
                tdata.year = (byte)(value.Year % 100);
                tdata.month = (byte)value.Month;
                tdata.day = (byte)value.Day;
                // The numeric value of DayOfWeek is sent, with Sunday as 0.
                tdata.week = (byte)value.DayOfWeek;
                tdata.hour = (byte)value.Hour;
                tdata.minute = (byte)value.Minute;
                tdata.second = (byte)value.Second;

                SDKResult = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_SetServerConfig(HLogon, HHCMD_NET.HHCMD_SET_DATE, tdata, 0, true);
            }
            catch (System.Threading.ThreadAbortException)
            {
                SDKResult = HHERR_CODE.HHERR_TIMEOUT;
            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(_conString, "SetDateTime", ex);
            }
            finally
            {
                if (result)
                    LogOff();
            }
            return SDKResult;
        }

        /// <summary>
        /// Reads the NTP settings from the parameter block on new models, and through a separate
        /// request on old ones. The raw structure is then wrapped in NTPConfig.
        /// </summary>
        public NTPConfig GetNTPConfig()
        {
            NTPConfig configResult = new NTPConfig();
            try
            {
                NTP_CONFIG config = default(NTP_CONFIG);
                if (IsNewModel)
                {
                    DVS_Parameter_New dvsParam = getDVSParameterNew();
                    config = dvsParam.sysExtConfig.ntpConfig;
                }
                else
                    config = getNTPConfigByStructOld();

                configResult = new NTPConfig(config);
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(_conString, "GetNTPConfig", ex, "");
            }

            return configResult;
        }
        /// <summary>
        /// Requests the NTP structure on the connection's channel and throws
        /// SDKFunctionCallException on any code other than HHERR_OK. GetNTPConfig wraps whatever
        /// this method throws.
        /// </summary>
        private NTP_CONFIG getNTPConfigByStructOld()
        {
            // LogOn runs before the try block, so an exception from LogOn propagates without
            // reaching the finally block.
            bool result = LogOn();
            NTP_CONFIG config = default(NTP_CONFIG);
            try
            {
                HHERR_CODE code = HHERR_CODE.HHERR_OK;
                object obj = null;
                code = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HHCMD_GET_NTP_DEFAULT_CONFIG, _conString.channel, out obj);
                if (code != HHERR_CODE.HHERR_OK)
                    throw new SDKFunctionCallException("HHNET_GetServerConfig(HHCMD_GET_NTP)", _conString.ip, code.ToString());

                config = (NTP_CONFIG)obj;
            }
            catch (System.Threading.ThreadAbortException tex)
            {
                throw tex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (result)
                    LogOff();
            }

            return config;
        }

        /// <summary>
        /// Sends the raw structure held in value.InternalData on the connection's channel and
        /// returns the device's code.
        /// </summary>
        public HHERR_CODE SetNTPConfig(NTPConfig value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            CheckSecurityLevel(sl =>
            {
                return (long)sl == (long)UserSecurityLevelType.ADMINISTRATOR;
            }
            );

            bool result = false;
            HHERR_CODE SDKResult = HHERR_CODE.HHERR_OK;
            try
            {
                result = LogOn();

                SDKResult = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_NTP_DEFAULT_CONFIG, value.InternalData, (int)_conString.channel, true);
            }
            catch (System.Threading.ThreadAbortException)
            {
                SDKResult = HHERR_CODE.HHERR_TIMEOUT;
            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(_conString, "SetNTPConfig", ex);
            }
            finally
            {
                if (result)
                    LogOff();
            }

            return SDKResult;
        }
        #endregion // IDateTimeSettings members

        #region ISecuritySettings members

        /// <summary>
        /// Reads user slots 0, 1 and 2 in order and returns them as UserOptions. Any slot whose
        /// read fails ends the whole read with a wrapped exception whose message includes the slot
        /// index.
        /// </summary>
        public override List<IAMUserOptions> GetUserConfig()
        {
            bool result = false;
            List<IAMUserOptions> userOptionsList = new List<IAMUserOptions>();
            try
            {
                result = LogOn();
                for (uint index = 0; index < 3; index++)
                {
                    object obj = null;
                    HHERR_CODE hh = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HHCMD_GET_USERCFG, index, out obj);
                    if (hh != HHERR_CODE.HHERR_OK)
                        throw new SDKFunctionCallException("HHNET_GetServerConfig(HHCMD_GET_USER_CONFIG)", _conString.ip, hh.ToString() + " - " + index);

                    USER_CONFIG cfg = (USER_CONFIG)obj;

                    UserOptions usConfig = new UserOptions();
                    // The device counts levels the other way, so a stored level of 3 becomes 1
                    // here. SetUserConfig applies the same 4 minus x mapping when writing.
                    usConfig.level = 4 - cfg.Level;
                    usConfig.username = ToolsClass.ByteToStr(cfg.Name, System.Text.Encoding.ASCII).Split('\0')[0];
                    // Passwords are decoded the same way as names: ASCII, cut at the first NUL.
                    usConfig.password = ToolsClass.ByteToStr(cfg.Password, System.Text.Encoding.ASCII).Split('\0')[0];
                    userOptionsList.Add(usConfig);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(_conString, "GetUserConfig", ex, "");
            }
            finally
            {
                if (result)
                    LogOff();
            }

            return userOptionsList;
        }
        /// <summary>
        /// Writes one user, converting the level with 4 minus level, and returns the device's code.
        /// </summary>
        public override HHERR_CODE SetUserConfig(IAMUserOptions value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            CheckSecurityLevel(sl =>
            {
                return (long)sl == (long)UserSecurityLevelType.ADMINISTRATOR;
            }
            );

            bool result = false;
            HHERR_CODE SDKResult = HHERR_CODE.HHERR_OK;
            try
            {
                result = LogOn();

                USER_CONFIG config = default(USER_CONFIG);
                config.Level = 4 - value.level;
                // Name and password go into zeroed 17-byte buffers. Encoded text longer than 17
                // bytes makes Array.Copy throw, and that failure is wrapped in
                // CameraParamsSetException.
                config.Name = new byte[17];
                Byte[] str = ToolsClass.StrToByte(value.username);
                Array.Copy(str, config.Name, str.Length);
                config.Password = new byte[17];
                str = ToolsClass.StrToByte(value.password);
                Array.Copy(str, config.Password, str.Length);

                // The slot argument is 0, so this overload always targets the first user entry.
                SDKResult = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_SetServerConfig(HLogon, HHCMD_NET.HHCMD_SET_USER_CONFIG, config, 0, true);
            }
            catch (System.Threading.ThreadAbortException)
            {
                SDKResult = HHERR_CODE.HHERR_TIMEOUT;
            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(_conString, "SetUserConfigOne", ex);
            }
            finally
            {
                if (result)
                    LogOff();
            }

            return SDKResult;
        }
        /// <summary>
        /// Writes a list of users into five device slots within one session and returns the first
        /// code that is not HHERR_OK. It also refreshes the stored credentials for each
        /// administrator entry the device accepted.
        /// </summary>
        public override HHERR_CODE SetUserConfig(List<IAMUserOptions> value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            CheckSecurityLevel(sl =>
            {
                return (long)sl == (long)UserSecurityLevelType.ADMINISTRATOR;
            }
            );

            bool result = false;
            HHERR_CODE SDKResult = HHERR_CODE.HHERR_OK;
            try
            {
                result = LogOn();

                // All five slots are always sent. Slots beyond value.Count keep default values,
                // with level 0 and null name and password arrays, and a list longer than five
                // throws IndexOutOfRangeException, which is wrapped.
                USER_CONFIG[] config = new USER_CONFIG[5];
                for (int index = 0; index < value.Count; index++)
                {
                    config[index].Level = 4 - value[index].level;
                    config[index].Name = new byte[17];
                    Byte[] str = ToolsClass.StrToByte(value[index].username);
                    Array.Copy(str, config[index].Name, str.Length);
                    config[index].Password = new byte[17];
                    str = ToolsClass.StrToByte(value[index].password);
                    Array.Copy(str, config[index].Password, str.Length);
                }

                for (int index = 0; index < config.Length; index++)
                {
                    // SDKResult keeps the first failure among the slots written, so an earlier
                    // failure is still reported through the return value.
                    HHERR_CODE slotResult = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_SetServerConfig(HLogon, HHCMD_NET.HHCMD_SET_USER_CONFIG, config[index], index, true);
                    if (SDKResult == HHERR_CODE.HHERR_OK)
                        SDKResult = slotResult;

                    // The value.Count check skips the slots with no list entry. The connection
                    // string's user options are updated only for an entry whose level equals
                    // USER_ADMIN and only after that slot was accepted.
                    if (value.Count > index && value[index].level == (int)Peldatro.BSeries.CamSettings.UserType.USER_ADMIN && slotResult == HHERR_CODE.HHERR_OK)
                        UpdateUserOptionsInConString(value[index]);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                SDKResult = HHERR_CODE.HHERR_TIMEOUT;
            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(_conString, "SetUserConfigTwo", ex);
            }
            finally
            {
                if (result)
                    LogOff();
            }

            return SDKResult;
        }

        /// <summary>
        /// Returns the cached level when the connection is already logged in. Otherwise it logs on,
        /// reads user slot 0 and compares that entry with the connection's credentials.
        /// </summary>
        public override UserSecurityLevelType GetUserSecurityLevel()
        {
            if (status == ConStatus.LogIn)
                return securityLevel;

            bool logResult = LogOn();
            UserSecurityLevelType usrsl = 0;
            try
            {
                object usrCfg = null;
                HHERR_CODE res = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_GetServerConfig(HLogon, HHCMD_NET.HHCMD_GET_USERCFG, 0, out usrCfg);

                string login, pwd;
                if (usrCfg is USER_CONFIG)
                {
                    login = ToolsClass.ByteToStr(((USER_CONFIG)usrCfg).Name, System.Text.Encoding.ASCII).Split('\0')[0];
                    pwd = ToolsClass.ByteToStr(((USER_CONFIG)usrCfg).Password, System.Text.Encoding.ASCII).Split('\0')[0];

                    // A login and password matching slot 0 count as ADMINISTRATOR, and anything
                    // else counts as MONITORING_ONLY. If the read returns no USER_CONFIG, the
                    // result stays 0.
                    if (login == _conString.login && pwd == _conString.password)
                        usrsl = UserSecurityLevelType.ADMINISTRATOR;
                    else
                        usrsl = UserSecurityLevelType.MONITORING_ONLY;
                }
            }
            catch (System.Threading.ThreadAbortException ex)
            {
            }
            catch (CameraAuthException camEx)
            {
                // Authentication errors pass through as CameraAuthException instead of being
                // wrapped in GetUserSecurityLevelException.
                throw camEx;
            }
            catch (Exception ex)
            {
                throw new GetUserSecurityLevelException(_conString, ex);
            }
            finally
            {
                if (logResult)
                    LogOff();
            }

            return usrsl;
        }
        #endregion // ISecuritySettings members
               

        #region IDistantUpgradeOfSoftware members

        /// <summary>
        /// Starts a firmware or template update from a file. .bst templates are loaded and applied
        /// locally, while the other accepted extensions are uploaded with HHNET_Update and tracked
        /// by a 100 ms timer.
        /// </summary>
        public override void UpdateFirmware(
            string fullPath,
            CancellationTokenSource cancelSource = null)
        {
            if (fullPath.IsNullOrEmpty())
                throw new ArgumentNullException("fullPath");

            // Unlike the setters, this requires an existing login and uses the current hLogon
            // without calling LogOn itself.
            if (status != ConStatus.LogIn)
                throw new CameraConnectionException(_conString.ip, _conString.login);

            CheckSecurityLevel(sl =>
                {
                    return (long)sl == (long)UserSecurityLevelType.ADMINISTRATOR;
                }
            );

            FileInfo fiFile = new FileInfo(fullPath);
            if (!fiFile.Exists)
                throw new FileNotFoundException(String.Format(b900Messages.MSG_FileNotFound, fullPath));

            // CheckFirmwareModel must report ModelOk before the extension is examined.
            CheckFirmwareStates modelCheckResult = CheckFirmwareModel(fiFile.FullName);
            if (modelCheckResult != CheckFirmwareStates.ModelOk)
                throw new Peldatro.Camera.UnknownFirmwareTypeException("*." + fiFile.Extension);

            // The extension is compared in lower case, so .BST and .bst both take the template
            // path.
            if (fiFile.Extension.ToLower() == ".bst")
            {
                try
                {
                    List<SettingsItemDescription> template = new List<SettingsItemDescription>();
                    string sesCreateDateTime = "", tplCreateDateTime = "";
                    Guid dev_Id = Guid.Empty;
                    bool isEmergency = false;
                    string userInfo = "";
                    // Only the template item list is used from the repository load. The other
                    // values it fills are not read afterwards.
                    new TextTemplateRepositor() { Filename = fiFile.FullName }.LoadParamsFromRepository(template, ref sesCreateDateTime, ref tplCreateDateTime, dev_Id, ref isEmergency, ref userInfo);

                    // templateName is set before LoadTemplate runs.
                    templateName = fiFile.FullName;
                    LoadTemplate(template);
                }
                catch (Exception mEx)
                {
                    throw new Peldatro.Camera.FirwareUpdateException(_conString, mEx);
                }
            }
            else
            {
                try
                {
                    HHERR_CODE retCode;

                    UPDATE_TYPE updateType;
                    // The lower-cased extension selects the update type. Any extension not listed
                    // throws, and the catch turns that into FirwareUpdateException after resetting
                    // the upload state.
                    switch (fiFile.Extension.ToLower())
                    {
                        case ".uke":
                            updateType = UPDATE_TYPE.DVS_UPDATE_KERNEL;
                            break;
                        case ".uot":
                            updateType = UPDATE_TYPE.DVS_UPDATE_THUMBFILE;
                            break;
                        case ".uwe":
                            updateType = UPDATE_TYPE.DVS_UPDATE_WEB;
                            break;
                        case ".uoc":
                            updateType = UPDATE_TYPE.DVS_UPDATE_CONFIG;
                            break;
                        case ".udx":
                            updateType = UPDATE_TYPE.DVS_UPDATE_HDD;
                            break;
                        default:
                            throw new Peldatro.Camera.UnknownFirmwareTypeException("*." + fiFile.Extension);
                    }

                    retCode = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_Update(hLogon, updateType, fullPath);
                    // Progress tracking is set up only when HHNET_Update returned HHERR_OK. Any
                    // other code reports the upload as finished with failure instead of throwing.
                    if (retCode == HHERR_CODE.HHERR_OK)
                    {
                        // Progress state is set before the handlers are attached: the percent
                        // starts at 0, the path is recorded, and updateInProgress is set so the
                        // close and save-percent handlers take effect.
                        _uploadPercent = 0;
                        _uploadPath = fullPath;
                        updateInProgress = true;

                        // The finish handler is attached for each upload, and the catch below
                        // removes it again on failure.
                        FileUploadFinished +=
                            new FileUploadFinishedHandler(b900CamSDK_FileUploadFinished);
                        
                        // A new timer is created for each successful start and polls every 100 ms
                        // through fileUploadProgressTimer_Elapsed.
                        fileUploadProgressTimer = new System.Timers.Timer();
                        fileUploadProgressTimer.Interval = 100;
                        fileUploadProgressTimer.Elapsed += new ElapsedEventHandler(fileUploadProgressTimer_Elapsed);
                        fileUploadProgressTimer.Start();
                    }
                    else
                        OnFileUploadFinished(this, fullPath, false);
                }
                catch (Exception ex)
                {
                    // Any failure clears the upload path and flag, detaches the finish handler and
                    // disposes the timer if one was created, so a later UpdateFirmware starts from
                    // a reset state.
                    _uploadPath = String.Empty;
                    updateInProgress = false;
                    
                    FileUploadFinished -= new FileUploadFinishedHandler(b900CamSDK_FileUploadFinished);
                    if (fileUploadProgressTimer != null)
                    {
                        fileUploadProgressTimer.Stop();
                        fileUploadProgressTimer.Elapsed -= new ElapsedEventHandler(fileUploadProgressTimer_Elapsed);
                        fileUploadProgressTimer.Dispose();
                        fileUploadProgressTimer = null;
                    }

                    throw new Peldatro.Camera.FirwareUpdateException(_conString, ex);
                }
            }
        }

        /// <summary>
        /// Returns how long to wait for a reboot after a firmware update. The default is 45
        /// seconds, and it is one minute when ContainsIn matches the model against B-10xx or
        /// unknown.
        /// </summary>
        private TimeSpan getRebootIntervalByCamModelForUpdateFirmware()
        {
            TimeSpan result = new TimeSpan(0, 0, 45);

            if (_camModel.ContainsIn("B-10xx", "unknown"))
                result = new TimeSpan(0, 1, 0);

            return result;
        }
        #endregion // IDistantUpgradeOfSoftware members
    }
}
