/*
 * Reads and writes a camera's sensor inputs, output contacts and system settings through HTTP CGI
 * requests, and builds or tears down the alarm listener that reports motion and input events. Each
 * getter builds a query URL from the connection's host and credentials and sends it with
 * HttpSource and CameraResponse. A non-OK status, or a body containing "Request failed", counts as
 * failure; otherwise the returned key=value pairs are mapped onto option objects. Each setter
 * first requires the Administrator security level and sends only the fields that the model's
 * standard marks as supported. A successful sensor write calls alarmReset, which rebuilds the
 * listener under lockAlarmListener. Output-contact and system writes can disconnect and wait for
 * the device when a reboot is signalled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using b900Cam.Support;
using Peldatro;
using Peldatro.Alarm;
using Peldatro.AlarmListeners;
using Peldatro.AlarmListeners.BSeries;
using Peldatro.Camera;
using Peldatro.MotionDetection;
using Peldatro.Player;
using Peldatro.WebSourceView;
using VideoSource;

namespace b900Cam.API
{
    public partial class CameraAPI : BSeriesBaseCamera, IAPITransmittedParameters
    {
        /// <summary>
        /// Fetches every sensor's settings with one multisensor_cgi request and builds one item per
        /// reported sensor. Sensor fields carry the sensor's 1-based index as a suffix, so
        /// detectswitch2 belongs to sensor 2. Schedule fields carry both the slot and the sensor,
        /// so time3_bgnhour2 is slot 3 of sensor 2. A missing key leaves the item's default in
        /// place, and an empty list yields the parameterless BSeriesSensorConfig.
        /// </summary>
        private BSeriesSensorConfig GetMultiSensorConfig()
        {
            HttpWebRequest request = null;
            CameraResponse response = null;
            List <BSeriesSensorConfigItem> lst = null;
            try
            {
                String strUrl = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
                  new Object[] { _conString.HttpHost, "multisensor_cgi", "get", _conString.login, _conString.password, _conString.channel });
                request = HttpSource.GetWebRequest(strUrl, _conString, NetworkTimeouts, true);
                response = new CameraResponse(request);
                // The camera can answer 200 and still report failure in the body text, so both
                // conditions are checked.
                if ((response.ResponseCode != HttpStatusCode.OK) || (response.BodyLinesStr.IndexOf("Request failed") >= 0))
                    throw new CameraParamsReceptionException(_conString, "Getting fail", "");

                // \w+ matches only letters, digits and underscore, so a value containing spaces,
                // dots or dashes is cut at the first such character. Hashtable.Add throws on a
                // repeated key, and the catch below turns that into
                // CameraParamsReceptionException.
                Regex regex = new Regex(@"(\w+)=(\w+)");
                // Lowercasing the whole body makes the lowercase key lookups below match whatever
                // casing the camera uses, and lets values be compared against "open".
                MatchCollection matches = regex.Matches(response.BodyLinesStr.ToLower());
                Hashtable hash = new Hashtable();
                foreach (Match match in matches)
                {
                    String property = match.Groups[1].Value.ToString();
                    String value = match.Groups[2].Value.ToString();
                    hash.Add(property, value);
                }
                int countSensors = 0;
                String key = String.Empty;
                
                // The model's standard supplies the weekly schedule slots and their names, so the
                // number of slots read per sensor follows the model and not the reply.
                SensorOptionsStandart s = SensorOptionsStandart.Distribute(_camModel);
                key = "sensornum";
                // Without a sensornum key the count stays 0, no items are built, and the empty
                // configuration is returned.
                if (hash.Contains(key))
                    countSensors = Convert.ToInt32(hash[key]);

                lst = new List<BSeriesSensorConfigItem>(countSensors);
                // Sensor indices on the wire are 1-based, so the loop runs from 1 through
                // countSensors inclusive.
                for (int i = 1; i < countSensors + 1; i++)
                {
                    BSeriesSensorConfigItem item = new BSeriesSensorConfigItem();
                    key = "detectswitch" + i;
                    if (hash.Contains(key))
                        item.IsSensorOn = hash[key].ToString() == "open" ? true : false;
                    key = "sensortype" + i;
                    if (hash.Contains(key))
                        switch (hash[key].ToString().ToLower())
                        {
                            case "normalopen":
                                item.SensorType = SensorType.NO;
                                break;
                            case "normalclose":
                                item.SensorType = SensorType.NC;
                                break;
                            default:
                                item.SensorType = SensorType.NO;
                                break;
                        }

                    key = "outputswitch" + i;
                    if (hash.Contains(key))
                        item.AlarmLinkage.OutputSwitch = hash[key].ToString() == "open" ? true : false;
                    key = "outputduration" + i;
                    if (hash.Contains(key))
                        item.AlarmLinkage.OutputDuration = Convert.ToInt32(hash[key].ToString());

                    // Builds one schedule element per default slot of the model; slot j on this
                    // side is time{j+1} on the wire.
                    for (int j = 0; j < s.WeeklyScheduleDefault.Count; j++)
                    {
                        ScheduleElement se = (ScheduleElement)s.WeeklyScheduleDefault[j];
                        // Begin and end both start at midnight of the same fixed day, so only the
                        // time of day carries meaning. With bgnhour=8 and bgnminute=30, adding the
                        // minutes and then the hours gives 08:30. A missing field adds nothing.
                        DateTime bgn = new DateTime(2000, 1, 1);
                        DateTime end = new DateTime(2000, 1, 1);
                        bool act = false;

                        key = String.Format("time{0}_bgnminute{1}", j + 1, i);
                        if (hash.Contains(key))
                        {
                            bgn = bgn.AddMinutes(Convert.ToInt32(hash[key].ToString()));
                        }
                        key = String.Format("time{0}_bgnhour{1}", j + 1, i);
                        if (hash.Contains(key))
                        {
                            bgn = bgn.AddHours(Convert.ToInt32(hash[key].ToString()));
                        }
                        key = String.Format("time{0}_endminute{1}", j + 1, i);
                        if (hash.Contains(key))
                        {
                            end = end.AddMinutes(Convert.ToInt32(hash[key].ToString()));
                        }
                        key = String.Format("time{0}_endhour{1}", j + 1, i);
                        if (hash.Contains(key))
                        {
                            end = end.AddHours(Convert.ToInt32(hash[key].ToString()));
                        }
                        key = String.Format("time{0}switch{1}", j + 1, i);
                        if (hash.Contains(key))
                        {
                            act = hash[key].ToString() == "open" ? true : false;
                        }
                        // Elements are keyed by the 0-based slot index and keep the slot name from
                        // the model's default schedule.
                        item.WeeklySchedule.Add(j, new ScheduleElement(bgn, end, act) { Name = se.Name });
                    }
                    // The delay is not read from the camera. It is copied from the locally held
                    // ProgramInputDetectionDelay, which SetSensorConfig updates after a successful
                    // write.
                    item.ProgramSensorDelay = ProgramInputDetectionDelay;

                    lst.Add(item);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Aborts the request to release its connection before rethrowing the error wrapped
                // with the connection details.
                if (request != null)
                    request.Abort(response);
                throw new CameraParamsReceptionException(_conString, "GetSensorConfig", ex);
            }
            return lst.Count > 0 ? new BSeriesSensorConfig(lst) : new BSeriesSensorConfig();
        }

        /// <summary>
        /// Writes each item with its own sensor_cgi set request. With several items, the item's
        /// index is sent as the channel; with one item, the connection's channel is used, so three
        /// items go to channels 0, 1 and 2. A failed status sets HHERR_FAIL and the loop continues.
        /// An exception aborts the request and ends the whole call with CameraParamsSetException,
        /// and items sent before it stay written.
        /// </summary>
        public override HHERR_CODE SetSensorConfig(BSeriesSensorConfig value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            // Non-administrators are rejected by CheckSecurityLevel before any request is built.
            CheckSecurityLevel((UserSecurityLevelType sl) => { return sl == UserSecurityLevelType.Administrator; });

            HttpWebRequest request = null;
            CameraResponse response = null;
            HHERR_CODE ret = HHERR_CODE.HHERR_OK;
            for (int i = 0; i < value.ItemCount; i++)
                try
                {
                    int angle = (int)(value.ItemCount > 1 ? (uint)i : conString.channel);
                    String strUrl = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}",
                        new Object[]{_conString.HttpHost, "sensor_cgi", "set", _conString.login, _conString.password, angle});

                    SensorOptionsStandart s = SensorOptionsStandart.Distribute(_camModel);
                    if (s.SensorOnSupported)
                        strUrl += String.Format("&DetectSwitch={0}", value[i].IsSensorOn ? "open" : "close");
                    if (s.SensorTypeSupported)
                        switch (value[i].SensorType)
                        {
                            case SensorType.NC:
                                strUrl += String.Format("&SensorType={0}", "NormalClose");
                                break;
                            case SensorType.NO:
                            default:
                                strUrl += String.Format("&SensorType={0}", "NormalOpen");
                                break;
                        }
                    if (s.AlarmLinkage.OutputSwitchSupported)
                        strUrl += String.Format("&OutputSwitch={0}", value[i].AlarmLinkage.OutputSwitch ? "open" : "close");
                    if (s.AlarmLinkage.OutputDurationSupported)
                        strUrl += String.Format("&OutputDuration={0}", value[i].AlarmLinkage.OutputDuration.ToString());

                    // Schedule slots are sent 1-based: the element at key 0 becomes Time1Switch,
                    // Time1_BgnHour and so on, matching the time{n} keys that the getter reads
                    // back.
                    if (s.WeeklyScheduleSupported && value[i].WeeklySchedule != null)
                    {
                        for (int j = 1; j <= value[i].WeeklySchedule.Count; j++)
                        {
                            ScheduleElement se = (ScheduleElement)value[i].WeeklySchedule[j - 1];
                            strUrl += String.Format("&Time{0}Switch={1}", j, se.Active ? "open" : "close");
                            strUrl += String.Format("&Time{0}_BgnHour={1}", j, se.Start.Hour);
                            strUrl += String.Format("&Time{0}_BgnMinute={1}", j, se.Start.Minute);
                            strUrl += String.Format("&Time{0}_EndHour={1}", j, se.Finish.Hour);
                            strUrl += String.Format("&Time{0}_EndMinute={1}", j, se.Finish.Minute);
                        }
                    }
                    request = HttpSource.GetWebRequest(strUrl, _conString, NetworkTimeouts);
                    response = new CameraResponse(request);
                    if ((response.ResponseCode != HttpStatusCode.OK) || (response.BodyLinesStr.IndexOf("Request failed") >= 0))
                        ret = HHERR_CODE.HHERR_FAIL;
                    // Once any item has failed, ret stays HHERR_FAIL, so later items are still
                    // sent but no longer update the delay or reset the alarm listener.
                    if (ret == HHERR_CODE.HHERR_OK)
                    {
                        // Convert.ToUInt16 throws OverflowException for a delay outside 0..65535,
                        // which surfaces as CameraParamsSetException.
                        ProgramInputDetectionDelay = Convert.ToUInt16(value[i].ProgramSensorDelay);
                        // Rebuilds the running alarm listener so that it works from the sensor
                        // settings just written.
                        alarmReset();
                    }
                }
                catch (ThreadAbortException)
                {
                    // A thread abort is reported as HHERR_FAIL instead of being rethrown.
                    ret = HHERR_CODE.HHERR_FAIL;
                }
                catch (Exception ex)
                {
                    if (request != null)
                        request.Abort(response);
                    ret = HHERR_CODE.HHERR_FAIL;
                    throw new CameraParamsSetException(_conString, "SetSensorConfig", ex); 
                }
            return ret;
        }

        /// <summary>
        /// Reads the output-controller settings. It returns TypeController.None when outputs are
        /// not supported and EmptyChannel when they exist but cannot be configured; otherwise it
        /// parses the controller_cgi reply. The finally block aborts the request on every path,
        /// including success.
        /// </summary>
        public override BSeriesOutputSensorConfig GetOutputSensorConfig()
        {
            if (!IsOutputSensorSupported)
                return new BSeriesOutputSensorConfig(TypeController.None);
            if (!IsOutputSensorSettingSupported)
                return new BSeriesOutputSensorConfig(TypeController.EmptyChannel);

            BSeriesOutputSensorConfig outputSensorConfig = new BSeriesOutputSensorConfig(TypeController.None);
            HttpWebRequest request = null;
            CameraResponse response = null;
            try
            {
                String strUrl = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
                  new Object[] { _conString.HttpHost, "controller_cgi", "get", _conString.login, _conString.password });

                request = HttpSource.GetWebRequest(strUrl, _conString, NetworkTimeouts, true);
                response = new CameraResponse(request);
                if ((response.ResponseCode != HttpStatusCode.OK) || (response.BodyLinesStr.IndexOf("Request failed") >= 0))
                    throw new CameraParamsReceptionException(_conString, "Getting fail", "");

                String key = String.Empty;
                // BodyLines is the keyed form of the reply and is looked up with lowercase keys.
                var vs = response.BodyLines;
                key = "type";
                if (vs.Contains(key))
                    switch (vs[key].ToString().ToLower())
                    {
                        // The controller type arrives as a short code ("1", "3" or "3n"); any
                        // other value means EmptyChannel.
                        case "1":
                            outputSensorConfig.TypeController = TypeController.OneChannel;
                            break;
                        case "3":
                            outputSensorConfig.TypeController = TypeController.ThreeChannel;
                            break;
                        case "3n":
                            outputSensorConfig.TypeController = TypeController.ThreeChannelNC311P;
                            break;
                        default:
                            outputSensorConfig.TypeController = TypeController.EmptyChannel;
                            break;
                    }
                // Contact i reads delay{i+1}. The delay is in seconds with an invariant decimal
                // point and is stored in milliseconds, so "1.5" becomes 1500. The cast drops any
                // fractional millisecond.
                for (int i = 0; i < outputSensorConfig.OutputContacts.Length; i++)
                {
                    OutputContact outputContact = outputSensorConfig.OutputContacts[i];
                    key = "delay" + (i + 1).ToString();
                    if (vs.Contains(key))
                        outputContact.Duration = (UInt32)(Convert.ToDouble(vs[key], CultureInfo.InvariantCulture) * 1000);
                }
                key = "playsound";
                if (vs.Contains(key))
                    outputSensorConfig.PlaySound = vs[key].ToString() == "open";
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(_conString, "GetOutputSensorConfig", ex);
            }
            finally
            {
                if (request != null)
                    request.Abort(response);
            }
            return outputSensorConfig;
        }

        /// <summary>
        /// Writes the output-controller settings in a single controller_cgi set request. The
        /// security check runs before the support check, so non-administrators are rejected even
        /// when nothing would be sent. Unsupported hardware returns HHERR_OK with no request.
        /// </summary>
        public override HHERR_CODE SetOutputSensorConfig(BSeriesOutputSensorConfig value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            CheckSecurityLevel((UserSecurityLevelType sl) => { return sl == UserSecurityLevelType.Administrator; });

            HHERR_CODE ret = HHERR_CODE.HHERR_OK;
            if (!IsOutputSensorSupported || !IsOutputSensorSettingSupported)
                return ret;

            HttpWebRequest request = null;
            CameraResponse response = null;
            try
            {
                String strUrl = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
                  new Object[] { _conString.HttpHost, "controller_cgi", "set", _conString.login, _conString.password });

                // These are the per-contact capabilities for the chosen controller type. Each
                // contact is matched to its standard by NumberContact; null contacts and contacts
                // without a matching standard are left out of the request.
                OutputContactStandart[] contacts = OutputContactStandart.Distribute(value.TypeController);
                // The controller type is sent as the enum's integer value.
                strUrl += String.Format("&Type={0}", (Int32)value.TypeController);

                for (int i = 0; i < value.OutputContacts.Length; i++)
                {
                    OutputContact outputContact = value.OutputContacts[i];
                    if (outputContact != null)
                    {
                        OutputContactStandart outputContactStandart = contacts.FirstOrDefault(item => item.NumberContact == outputContact.NumberContact);
                        if (outputContactStandart != null)
                        {
                            if (outputContactStandart.EnabledSupported)
                                strUrl += String.Format("&Output{0}={1}", outputContact.NumberContact + 1, outputContact.Enabled ? "open" : "close");
                            // Duration is sent only if it lies within the standard's minimum and
                            // maximum. It is converted from milliseconds to seconds rounded to one
                            // decimal, so 1540 is sent as 1.5.
                            if (outputContactStandart.DurationSupported && outputContact.Duration.IsValidateValue((UInt32)outputContactStandart.DurationMin, (UInt32)outputContactStandart.DurationMax))
                                strUrl += String.Format("&Delay{0}={1}", outputContact.NumberContact + 1, Math.Round(outputContact.Duration / 1000.0, 1));
                        }
                    }
                }
                // PlaySound is always sent, whatever the controller type.
                strUrl += String.Format("&PlaySound={0}", value.PlaySound ? "open" : "close");

                request = HttpSource.GetWebRequest(strUrl, _conString, NetworkTimeouts, true);
                response = new CameraResponse(request);
                if ((response.ResponseCode != HttpStatusCode.OK) || (response.BodyLinesStr.IndexOf("Request failed") >= 0))
                    ret = HHERR_CODE.HHERR_FAIL;
                if (ret == HHERR_CODE.HHERR_OK)
                {
                    // The local contact program list is refreshed only after the camera has
                    // accepted the settings.
                    RefreshOutputContactProgramList(value);
                    // When connected and the reply announces a reboot, _needReboot is held true
                    // only while DisconnectAndStartWaitingForAvialability runs, and is cleared
                    // after it returns.
                    if ((status == ConStatus.connected) && (response.BodyLinesStr.IndexOf("Device is rebooting") >= 0))
                    {
                        _needReboot = true;
                        base.DisconnectAndStartWaitingForAvialability(RebootInterval, ConnectInterval);
                        _needReboot = false;
                    }
                }
            }
            catch (ThreadAbortException)
            {
                ret = HHERR_CODE.HHERR_FAIL;
            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(_conString, "SetOutputSensorConfig", ex);
            }
            finally
            {
                if (request != null)
                    request.Abort(response);
            }
            return ret;
        }

        /// <summary>
        /// Creates and starts the alarm listener only when none exists and detection is needed.
        /// Motion detection is needed when the detector is on or the base class needs a motion
        /// handler; input detection is needed when any sensor is on. If either protocol is SDK, one
        /// EventListener covers both. Otherwise a CombinedAlarmListener collects a listener for
        /// each protocol. AlarmOn and AlarmOff both go to alarmOnOff.
        /// </summary>
        protected virtual void alarmConnect()
        {
            try
            {
                // alarmDisconnect and alarmReset take the same lock, so checking for and creating
                // the listener cannot interleave with tearing it down. The early return leaves the
                // whole method, not just the lock.
                lock (lockAlarmListener)
                {
                    if (alarmListener != null)
                        return;
                    MotionDetectorConfig motionDetectorConfig = null;
                    
                    if (IsMotionDetectorSupport)
                        try
                        {
                            motionDetectorConfig = GetMotionDetectorConfig();
                        }
                        catch (Exception ex)
                        {
                            // A failed config read becomes MotionDetectorOnException, and the
                            // outer catch wraps it again in AlarmOnException.
                            throw new MotionDetectorOnException(_conString, ex);
                        }
                    Boolean isNeedMotionDetect = motionDetectorConfig != null ? (motionDetectorConfig.IsDetectorOn || base.IsMotionDetectorHandlerNeeded) : false;

                    BSeriesSensorConfig sensorConfig = null;
                    if (IsSensorSupport)
                        try
                        {
                            sensorConfig = GetSensorConfig();
                        }
                        catch (Exception ex)
                        {
                            throw new SensorOnException(_conString, ex);
                        }
                    Boolean isNeedInputDetect = sensorConfig != null ? sensorConfig.IsAnySensorOn : false;
                    
                    // When neither kind of detection is needed, alarmListener stays null; a later
                    // alarmReset then does nothing, because it only rebuilds an existing listener.
                    if (isNeedMotionDetect || isNeedInputDetect)
                    {
                        if ((CamSupportFunctions.MotionDetectorProtocol == MotionDetectorProtocol.SDK) || (CamSupportFunctions.InputDetectorProtocol == InputDetectorProtocol.SDK))
                        {
                            alarmListener = new EventListener(_conString, logonToken);
                        }
                        else
                        {
                            CombinedAlarmListener combinedAlarmListener = new CombinedAlarmListener(_conString);
                            if (isNeedMotionDetect)
                            {
                                BaseAlarmListener motionAlarmListener = GetMotionDetectorAlarmListener(CamSupportFunctions.MotionDetectorProtocol, motionDetectorConfig);
                                if (motionAlarmListener != null)
                                    combinedAlarmListener.Add(motionAlarmListener);
                            }
                            // The output-state listener is added only together with input
                            // detection, never for motion detection alone.
                            if (isNeedInputDetect)
                            {
                                BaseAlarmListener inputListener = GetInputDetectorAlarmListener(CamSupportFunctions.InputDetectorProtocol, sensorConfig);
                                if (inputListener != null)
                                    combinedAlarmListener.Add(inputListener);
                                BaseAlarmListener outputListener = GetOutputDetectorAlarmListener(CamSupportFunctions.OutputDetectorProtocol);
                                if (outputListener != null)
                                    combinedAlarmListener.Add(outputListener);
                            }
                            alarmListener = combinedAlarmListener;
                        }
                        alarmListener.AlarmOn += new AlarmEventHandler(alarmOnOff);
                        alarmListener.AlarmOff += new AlarmEventHandler(alarmOnOff);
                        alarmListener.Start();
                    }
                }
                // This check is reached only when this call created a listener or when none was
                // needed, and it runs only for an EventListener, so the current alarm state is
                // raised right away.
                if ((status != ConStatus.disconnected) && (alarmListener is EventListener))
                    CheckAndRaisedAlarmStatus();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new AlarmOnException(_conString, ex);
            }
        }

        /// <summary>
        /// Maps the motion protocol to a listener wrapped in MergingAlarmListener; Unsupported
        /// gives null, which alarmConnect skips. CGIv2r1 reads MonitoredAreaMaxCount from
        /// motionDetectorConfig, so the config must not be null for that protocol.
        /// </summary>
        protected BaseAlarmListener GetMotionDetectorAlarmListener(MotionDetectorProtocol protocol, MotionDetectorConfig motionDetectorConfig)
        {
            BaseAlarmListener alarmListener = null;
            switch (protocol)
            {
                case MotionDetectorProtocol.CGIv2r1:
                    alarmListener = new MergingAlarmListener(new MotionAlarmListenerCGIv2r1(_conString, (int)channelNum, motionDetectorConfig.MonitoredAreaMaxCount));
                    break;
                case MotionDetectorProtocol.CGIv1r2:
                    alarmListener = new MergingAlarmListener(new AlarmListenerCGIv1r2(_conString, AlarmType.MotionAlarm));
                    break;
                case MotionDetectorProtocol.CGIv1r1:
                    alarmListener = new MergingAlarmListener(new AlarmListenerCGIv1r1(_conString, AlarmType.MotionAlarm, false));
                    break;
                case MotionDetectorProtocol.Unsupported:
                    break;
                default:
                    throw new EnumValueIsUnexpectedException<MotionDetectorProtocol>(CamSupportFunctions.MotionDetectorProtocol);
            }
            return alarmListener;
        }

        /// <summary>
        /// Maps the input protocol to a GpioInputStart listener wrapped in MergingAlarmListener.
        /// For CGIv2r1, sensorConfig.ItemCount sets how many inputs are watched. Unsupported
        /// returns null.
        /// </summary>
        protected virtual BaseAlarmListener GetInputDetectorAlarmListener(InputDetectorProtocol protocol, BSeriesSensorConfig sensorConfig)
        {
            BaseAlarmListener alarmListener = null;
            switch (protocol)
            {
                case InputDetectorProtocol.CGIv2r1:
                    alarmListener = new MergingAlarmListener(new SensorAlarmListenerCGIv2r1(_conString, AlarmType.GpioInputStart, sensorConfig.ItemCount));
                    break;
                case InputDetectorProtocol.CGIv1r2:
                    alarmListener = new MergingAlarmListener(new AlarmListenerCGIv1r2(_conString, AlarmType.GpioInputStart));
                    break;
                case InputDetectorProtocol.CGIv1r1:
                    alarmListener = new MergingAlarmListener(new AlarmListenerCGIv1r1(_conString, AlarmType.GpioInputStart, false));
                    break;
                case InputDetectorProtocol.Unsupported:
                    break;
                default:
                    throw new EnumValueIsUnexpectedException<InputDetectorProtocol>(CamSupportFunctions.InputDetectorProtocol);
            }
            return alarmListener;
        }

        /// <summary>
        /// Builds a listener for the D0StateOpen output state. The CGIv2r1 variant watches one
        /// channel and is wrapped in MergingAlarmListener; the CGIv1r2 listener is returned
        /// unwrapped. Unsupported returns null.
        /// </summary>
        protected BaseAlarmListener GetOutputDetectorAlarmListener(OutputDetectorProtocol protocol)
        {
            BaseAlarmListener alarmListener = null;
            switch (protocol)
            {
                case OutputDetectorProtocol.CGIv2r1:
                    alarmListener = new MergingAlarmListener(
                        new SensorAlarmListenerCGIv2r1(_conString, AlarmType.D0StateOpen, 1));
                    break;
                case OutputDetectorProtocol.CGIv1r2:
                    alarmListener = new AlarmListenerCGIv1r2(_conString, AlarmType.D0StateOpen);
                    break;
                case OutputDetectorProtocol.Unsupported:
                    break;
                default:
                    throw new EnumValueIsUnexpectedException<OutputDetectorProtocol>(CamSupportFunctions.OutputDetectorProtocol);
            }
            return alarmListener;
        }

        /// <summary>
        /// Stops, unsubscribes and disposes the listener, then clears the field so that
        /// alarmConnect can build a new one. Removing a handler built with a new delegate works
        /// because delegates compare equal by target and method.
        /// </summary>
        protected virtual void alarmDisconnect()
        {
            try
            {
                lock (lockAlarmListener)
                {
                    if (alarmListener == null)
                        return;
                    alarmListener.Stop();
                    alarmListener.AlarmOn -= new AlarmEventHandler(alarmOnOff);
                    alarmListener.AlarmOff -= new AlarmEventHandler(alarmOnOff);
                    alarmListener.Dispose();
                    alarmListener = null;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new AlarmOffException(_conString, ex);
            }
        }

        /// <summary>
        /// Rebuilds an existing listener and does nothing when there is none. The nested calls take
        /// lockAlarmListener again, which is allowed because Monitor locks are re-entrant on the
        /// same thread.
        /// </summary>
        protected virtual void alarmReset()
        {
            try
            {
                lock (lockAlarmListener)
                {
                    if (alarmListener == null)
                        return;
                    alarmDisconnect();
                    alarmConnect();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new AlarmResetException(_conString, ex);
            }
        }

        /// <summary>
        /// On a thread abort this returns an empty BSeriesSystemOptions instead of throwing.
        /// </summary>
        public override IAMSysOptions GetSysConfig()
        {
            BSeriesSystemOptions ret = new BSeriesSystemOptions();
            try
            {
                CameraResponse cameraResponse = GetResponseSysConfig();
                // The cast holds because the private overload always builds a
                // BSeriesSystemOptions.
                ret = (BSeriesSystemOptions)GetSysConfig(cameraResponse);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {

                throw new CameraParamsReceptionException(_conString, "GetSysConfig", ex);
            }
            return ret;
        }

        /// <summary>
        /// Parses the systeminfo reply into system options. Keys missing from the reply keep the
        /// option's default, and a failed status throws before anything is parsed.
        /// </summary>
        private IAMSysOptions GetSysConfig(CameraResponse response)
        {
            BSeriesSystemOptions sysInfo = new BSeriesSystemOptions();
            if ((response.ResponseCode != HttpStatusCode.OK) || (response.BodyLinesStr.IndexOf("Request failed") >= 0))
                throw new CameraParamsReceptionException(_conString, "Getting fail", "");

            String key = String.Empty;
            key = "softwareversion";
            if (response.BodyLines.Contains(key))
                sysInfo.SysVer = response.BodyLines[key].ToString();
            key = "devicemodel";
            if (response.BodyLines.Contains(key))
                sysInfo.SysModel = BCamModels.ConvertDeviceModelToMarketingAlias(response.BodyLines[key].ToString());
            key = "hostname";
            if (response.BodyLines.Contains(key))
                sysInfo.SysName = response.BodyLines[key].ToString();
            key = "channelnum";
            if (response.BodyLines.Contains(key))
                sysInfo.SysInputNum = Convert.ToByte(response.BodyLines[key]);
            key = "standard";
            if (response.BodyLines.Contains(key))
            {
                TVSystem value = TVSystem.TVSYSTEM_PAL;
                // The true argument makes parsing of the standard case-insensitive.
                TVSystem.TryParse(response.BodyLines[key].ToString(), true, out value);
                sysInfo.SysStandart = value;
            }
            key = "deviceid";
            if (response.BodyLines.Contains(key))
                sysInfo.SysID = Convert.ToUInt32(response.BodyLines[key]);
            
            key = "zenrorel";
            if (response.BodyLines.Contains(key))
                sysInfo.ZenroRelEnabled = response.BodyLines[key].ToString() == "1";

            // When the camera reports no model but eight channels, the model falls back to the
            // fixed name below.
            if (sysInfo.SysModel.IsNullOrEmpty())
            {
                if (sysInfo.SysInputNum == 8)
                    sysInfo.SysModel = "B-1018";
            }
            return sysInfo;
        }

        /// <summary>
        /// Sends the systeminfo_cgi request, which has no action parameter. The request is aborted
        /// once the CameraResponse has been constructed, whether or not construction threw, and any
        /// exception propagates to the caller.
        /// </summary>
        private CameraResponse GetResponseSysConfig()
        {
            CameraResponse response = null;
            HttpWebRequest request = null;
            try
            {
                String strUrl = String.Format("http://{0}/cgi-bin/{1}?user={2}&pwd={3}",
                  new Object[] { _conString.HttpHost, "systeminfo_cgi", _conString.login, _conString.password });

                request = HttpSource.GetWebRequest(strUrl, _conString, NetworkTimeouts, true);
                response = new CameraResponse(request, _conString, 2);
            }
            finally
            {
                if (request != null)
                    request.Abort(response);
            }
            return response;
        }
 
        /// <summary>
        /// Sets the host name through network_cgi, then applies the TV system, updates the stored
        /// parameters with a clone, and announces the change. It then waits for the device when a
        /// reboot is pending. The value must be a SysOptions, or the cast throws and the error
        /// surfaces as CameraParamsSetException.
        /// </summary>
        public override void SetSysConfig(IAMSysOptions value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            CheckSecurityLevel((UserSecurityLevelType sl) => { return sl == UserSecurityLevelType.Administrator; });

            HttpWebRequest request = null;
            CameraResponse response = null;
            try
            {
                SysOptions sysInfo = (SysOptions)value;
                String strUrl = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
                  new Object[] { _conString.HttpHost, "network_cgi", "set", _conString.login, _conString.password});
                strUrl += String.Format("&HostName={0}", sysInfo.SysName);
                
                request = HttpSource.GetWebRequest(strUrl, _conString, NetworkTimeouts, true);
                response = new CameraResponse(request);
                if ((response.ResponseCode != HttpStatusCode.OK) || (response.BodyLinesStr.IndexOf("Request failed") >= 0))
                    throw new InvalidOperationException("Setting fail");
                // The TV system is applied only after the host name has been accepted, because a
                // failed reply throws before this point.
                SetTVSystem(sysInfo.SysStandart);
                
                UpdateParams(sysInfo.Clone());

                SendCameraSettingsChanged(sysInfo);

                // The pending reboot is acted on only while connected or volatile_disconnected. In
                // any other status _needReboot stays set, and it is cleared only after the wait
                // has started.
                if ((status == ConStatus.connected) || (status == ConStatus.volatile_disconnected))
                    if (_needReboot)
                    {
                        base.DisconnectAndStartWaitingForAvialability(RebootInterval, ConnectInterval);
                        _needReboot = false;
                    }

            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                if (request != null)
                    request.Abort(response);
                throw new CameraParamsSetException(_conString, "SetSysConfig", ex);
            }
        }
    }
}
