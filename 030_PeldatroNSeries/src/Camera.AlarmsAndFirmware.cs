/*
 * Controls an N-series camera through its HTTP parameter interface. It handles motion areas,
 * motion events, digital inputs, alarm listeners, stream recovery, and firmware or language
 * upload. Settings go out as query strings on param update, add and remove requests, and input
 * settings come back through keys in CameraResponse.BodyLines. Alarm listeners are created,
 * started, stopped and replaced under lockAlarmListener. The connect, disconnect and reset helpers
 * return exceptions instead of throwing, so alarmConnect, alarmDisconnect and alarmReset can run
 * both the motion step and the sensor step before reporting. Firmware progress is polled by a
 * timer that shares sharedFileName, _uploadPercent and timerStopEvent with its watcher thread.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using Peldatro.MotionDetection;
using Peldatro.Camera;
using Peldatro.CameraStream;
using Peldatro.WebSourceView;
using VideoSource;
using System.Linq;
using Microsoft.DirectX.DirectSound;
using Peldatro.AudioFilter;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using Peldatro.ApplicationEnviroment;
using Microsoft.Win32;

namespace Peldatro.NSeries
{
    /// <summary>
    /// Camera class (N-series)
    /// </summary>
    public partial class Camera : BaseCamera
    {
        #region N-series functions

        #region Video Video motion detector (N-series)

        /// <summary>
        /// Writes each monitored area's bounds to the camera as motion window M{index}, with one
        /// param update request per area and in list order, so list index i becomes window i. Only
        /// ThreadAbortException is caught here, so any other request failure leaves the method and
        /// the areas after the failing one are not sent.
        /// </summary>
        private void UpdateAreas(List<MonitoredArea> areas)
        {
            // Holds the most recent request so the finally block can abort it, whether the loop
            // finishes or an exception leaves it.
            WebRequest request = null;
            try
            {
                int top, left, right, bottom;
                string strCmd = "http://{0}:{1}/cgi-bin/operator/param?action=update".Set(conString.ip, conString.port);

                for (int i = 0; i < areas.Count; i++)
                {
                    top = areas[i].Bounds.Top;
                    left = areas[i].Bounds.Left;
                    right = areas[i].Bounds.Right;
                    bottom = areas[i].Bounds.Bottom;
                    // The placeholders are passed as left, top, right, bottom, while the URL lists
                    // Left, Top, Right, Bottom in that order. Example: area 0 with Left 10, Top
                    // 20, Right 110 and Bottom 220 appends
                    // &Motion.M0.Left=10&Motion.M0.Top=20&Motion.M0.Right=110&Motion.M0.Bottom=220.
                    var strCommand = strCmd + "&Motion.M{0}.Left={1}&Motion.M{0}.Top={2}&Motion.M{0}.Right={3}&Motion.M{0}.Bottom={4}".Set(i, left, top, right, bottom);
                    request = HttpSource.GetWebRequest(strCommand, conString, true);
                    // The reply body is read to the end and discarded, which completes each
                    // exchange before the next area's request is built.
                    using (WebResponse resp = request.GetResponse())
                    using (var reader = new StreamReader(resp.GetResponseStream()))
                        reader.ReadToEnd();
                }
            }
            catch (ThreadAbortException)
            {
            }
            finally
            {
                if (request != null)
                    request.Abort();
            }
        }

        /// <summary>
        /// Configures motion event 0 and its server action from storageConfig, then removes event
        /// groups numbered 1 up to the highest number in storageConfig.EventsNumber. Whether an
        /// event is added or updated depends on whether its number is already in EventsNumber. The
        /// number is added only after both requests succeed, so a repeated call updates instead of
        /// adding again. Failures other than a thread abort are wrapped in
        /// SetMotionDetectorEventsException.
        /// </summary>
        private void updateEvents(List<MonitoredArea> areas, NetworkStorageConfig storageConfig)
        {
            WebRequest request = null;
            // Arguments: {0} host, {1} port, {2} event index (used as trigger parameter and in the
            // name), {3} priority, {4} interval, {5} trigger condition. The add form creates an
            // entry from the Event template, and the update form edits the existing entry E{6}.
            string addCommandTemplate = "http://{0}:{1}/cgi-bin/admin/param?" +
                "action=add" +
                "&group=Event.List" +
                "&template=Event" +
                "&Event.List.E.Period=schedule" +
                "&Event.List.E.Schedule=3" +
                "&Event.List.E.Action.Server.MemoryCard.Enabled=on" +
                "&Event.List.E.Enabled=on" +
                "&Event.List.E.Trigger.Type=Motion" +
                "&Event.List.E.Trigger.Param={2}" +
                "&Event.List.E.Priority={3}" +
                "&Event.List.E.Name=Event_Alarm_{2}" +
                "&Event.List.E.Interval={4}" +
                "&Event.List.E.Trigger.Condition={5}";
            string updateCommandTemplate = "http://{0}:{1}/cgi-bin/admin/param?" + "action=update" +
                "&Event.List.E{6}.Trigger.Param={2}" +
                "&Event.List.E{6}.Priority={3}" +
                "&Event.List.E{6}.Name=Event_Alarm_{2}" +
                "&Event.List.E{6}.Interval={4}" +
                "&Event.List.E{6}.Trigger.Condition={5}";
            // {2} is the event index and {3} the server number, which is written to both Server
            // and Media. The update form always edits the first server action, S0.
            string addServerCommandTemplate = "http://{0}:{1}//cgi-bin/admin/param?" +
                "action=add" +
                "&group=Event.List.E{2}.Action.Server" +
                "&template=Server" +
                "&Event.List.E{2}.Action.Server.S.Enabled=on" +
                "&Event.List.E{2}.Action.Server.S.Server={3}" +
                "&Event.List.E{2}.Action.Server.S.Media={3}";
            string updateServerCommandTemplate = "http://{0}:{1}//cgi-bin/admin/param?" + "action=update" +
                "&Event.List.E{2}.Action.Server.S0.Server={3}" +
                "&Event.List.E{2}.Action.Server.S0.Media={3}";
            try
            {
                string strCommand;
                // The loop runs for index 0 only, so each call sends one event request and one
                // server-action request. Example for index 0: trigger parameter 0, priority 1,
                // name Event_Alarm_0.
                for (int i = 0; i < 1; i++)
                {
                    if (!storageConfig.EventsNumber.Contains(i))
                        strCommand = string.Format(addCommandTemplate, conString.ip, conString.port, i, i + 1, storageConfig.Interval, storageConfig.TriggerCondition);
                    else
                        strCommand = string.Format(updateCommandTemplate, conString.ip, conString.port, i, i + 1, storageConfig.Interval, storageConfig.TriggerCondition, i);

                    request = HttpSource.GetWebRequest(strCommand, conString, true);
                    using (WebResponse resp = request.GetResponse())
                    using (var reader = new StreamReader(resp.GetResponseStream()))
                        reader.ReadToEnd();

                    // The server action uses the same add or update choice as the event request,
                    // because EventsNumber is changed only after both requests.
                    if (!storageConfig.EventsNumber.Contains(i))
                        strCommand = string.Format(addServerCommandTemplate, conString.ip, conString.port, i, storageConfig.ServerNumber);
                    else
                        strCommand = string.Format(updateServerCommandTemplate, conString.ip, conString.port, i, storageConfig.ServerNumber);
                    request = HttpSource.GetWebRequest(strCommand, conString, true);
                    using (WebResponse resp = request.GetResponse())
                    using (var reader = new StreamReader(resp.GetResponseStream()))
                        reader.ReadToEnd();
                    // Because the index is recorded only here, a failure in either request leaves
                    // it unrecorded, and the next call takes the add path again.
                    if (!storageConfig.EventsNumber.Contains(i))
                        storageConfig.EventsNumber.Add(i);
                }
                var removeEventCommandTemplate = "http://{0}:{1}//cgi-bin/operator/param?"
                    + "action=remove"
                    + "&group=Event.List.E{2}";

                // After the loop EventsNumber holds at least 0, so Max always has a value.
                // Example: EventsNumber {0, 2} removes E1 and E2, while {0} alone skips this loop.
                // Group E0 is never removed here.
                for (int j = 1; j <= storageConfig.EventsNumber.Max<int>(); j++)
                {
                    strCommand = string.Format(removeEventCommandTemplate, conString.ip, conString.port, j);
                    request = HttpSource.GetWebRequest(strCommand, conString, true);
                    using (WebResponse resp = request.GetResponse())
                    using (var reader = new StreamReader(resp.GetResponseStream()))
                        reader.ReadToEnd();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                // The wrapper keeps conString and the original exception for the caller.
                throw new SetMotionDetectorEventsException(conString, exception);
            }
            finally
            {
                // Only the last request created is aborted; earlier ones had their responses
                // disposed by their using blocks.
                if (request != null)
                    request.Abort();
            }
        }
        #endregion

        #region Video input (N-series)

        /// <summary>
        /// Gets input configuration
        /// </summary>
        /// <returns>Input configuration</returns>
        public SensorConfig GetInputConfig()
        {
            HttpWebRequest req = null;
            string key = string.Empty;

            // These defaults mean a config with zero inputs and zero outputs is returned if the
            // try block does not reach the final assignment.
            SensorState tmpState = SensorState.Undefined;
            bool tmpIsEnabled = false;
            SensorInput[] tmpInputs = new SensorInput[0];
            int tmpInputNumber = 0;
            int tmpOutputNumber = 0;
            var tmpSensorConfig = new SensorConfig(tmpInputNumber, tmpOutputNumber, tmpInputs);
            try
            {
                // A single list request fetches the whole Input group plus the output count; the
                // reply is then looked up by keys such as root.output.nbrofoutputs and
                // root.input.nbrofinputs.
                req = HttpSource.GetWebRequest("http://" + conString.Host + "/cgi-bin/admin/param?action=list&group=Input&group=Output.NbrOfOutputs",
                    conString, true);

                CameraResponse response = new CameraResponse(req, null, 0, true);
                if (response.BodyLines.ContainsKey("root.output.nbrofoutputs"))
                    tmpOutputNumber = Convert.ToInt32(response.BodyLines["root.output.nbrofoutputs"]);

                if (response.BodyLines.ContainsKey("root.input.nbrofinputs"))
                {
                    // For the listed models, or when the count key is absent or zero,
                    // isSensorSupport is cleared. For those models the input count stays 0, so the
                    // returned config has no inputs even if the camera reports some.
                    if (!_camModel.ContainsIn(N100, N120, N600, N630, N13201))
                    {
                        tmpInputNumber = Convert.ToInt32(response.BodyLines["root.input.nbrofinputs"]);
                        if (tmpInputNumber == 0)
                            isSensorSupport = false;
                    }
                    else
                        isSensorSupport = false;
                }
                else
                    isSensorSupport = false;

                // Builds one SensorInput per reported input. Key root.input.i{i}.di maps L to
                // NormalClose and H to NormalOpen, and root.input.i{i}.trig equal to open marks
                // the input enabled. Example: i0.di=L with i0.trig=open gives an enabled
                // NormalClose input 0.
                tmpInputs = new SensorInput[tmpInputNumber];
                for (int i = 0; i < tmpInputNumber; i++)
                {
                    key = "root.input.i" + i + ".di";
                    if (response.BodyLines.ContainsKey(key))
                    {
                        if ((String)response.BodyLines[key] == "L")
                            tmpState = SensorState.NormalClose;
                        else if ((String)response.BodyLines[key] == "H")
                            tmpState = SensorState.NormalOpen;
                    }
                    key = "root.input.i" + i + ".trig";
                    if (response.BodyLines.ContainsKey(key) && (String)response.BodyLines[key] == "open")
                    {
                        tmpIsEnabled = true;
                    }
                    tmpInputs[i] = new SensorInput(tmpState, tmpIsEnabled);
                }
                tmpSensorConfig = new SensorConfig(tmpInputNumber, tmpOutputNumber, tmpInputs);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                // Any other failure is reported with the method name, so a caller gets either the
                // full config or an exception.
                throw new CameraParamsReceptionException(conString, "GetInputConfig", exception);
            }

            return tmpSensorConfig;
        }

        /// <summary>
        /// Sets input configuration
        /// </summary>
        /// <param name="value">Input configuration</param>
        public HHERR_CODE SetInputConfig(SensorConfig value)
        {
            // A null config is rejected before any permission query or request is made.
            if (value == null)
                throw new ArgumentNullException("value");

            // The security level is queried from the camera on the first write only; later calls
            // reuse the stored value.
            if (securityLevel == UserSecurityLevelType.Unknown)
                securityLevel = GetUserSecurityLevel();

            // Only the Accepted level may write input settings. Any other level, including Unknown
            // after the query, throws PermissionRestrictionException.
            if (securityLevel != UserSecurityLevelType.Accepted)
                throw new PermissionRestrictionException(_conString);

            HHERR_CODE res = HHERR_CODE.ERR_OK;
            HttpWebRequest req = null;
            CameraResponse response = null;
            // A config with zero inputs or a null Inputs array sends nothing and returns ERR_OK.
            if (value.numberOfInputs != 0 && value.Inputs != null)
            {
                try
                {
                    bool doWeNeedToUseProxy = true;

                    // В отдельных камерах нельзя устанавливать прокси для HttpSourceData
                    if (IsN37210Group || IsEmptyWebProxyNeed)
                        doWeNeedToUseProxy = false;

                    string strCmd = string.Format("http://{0}/cgi-bin/admin/param?action=update", _conString.Host);
                    // All inputs go into one update request. Example: input 0 NormalClose and
                    // enabled, input 1 NormalOpen and disabled append
                    // &Input.I0.DI=L&Input.I0.Trig=open&Input.I1.DI=H&Input.I1.Trig=closed. Any
                    // state other than NormalClose is sent as H.
                    for (int i = 0; i < value.Inputs.Length; i++)
                    {
                        strCmd += string.Format("&Input.I{0}.DI={1}", i,
                            value.Inputs[i].State == SensorState.NormalClose ? "L" : "H");
                        strCmd += string.Format("&Input.I{0}.Trig={1}", i,
                        value.Inputs[i].IsEnable ? "open" : "closed");
                    }

                    req = HttpSource.GetWebRequest(strCmd, _conString, doWeNeedToUseProxy);

                    response = new CameraResponse(req, null, NSeriesConstant.RequestLifetime, true);

                    // The alarm listener is rebuilt with the new config only after the camera
                    // answers HTTP 200. Any other status returns ERR_FAIL and leaves the listener
                    // as it was.
                    if (response.ResponseCode != HttpStatusCode.OK)
                        res = HHERR_CODE.ERR_FAIL;
                    else
                        updateAlarmListener(value);
                }
                catch (ThreadAbortException)
                {
                    // An aborted thread yields ERR_FAIL rather than a wrapped exception.
                    res = HHERR_CODE.ERR_FAIL;
                }
                catch (Exception exception)
                {
                    // The request is aborted before the failure is wrapped; response may still be
                    // null here if building the CameraResponse threw.
                    if (req != null)
                        req.Abort(response);
                    throw new CameraParamsSetException(_conString, "SetInputConfig", exception);
                }
            }

            return res;
        }

        #endregion

        #region Alarm processing

        /// <summary>
        /// Starts the motion and sensor alarm listeners. Both helpers run before either result is
        /// checked, so a motion failure does not stop the sensor listener from starting. If both
        /// fail, the motion exception is the one wrapped in AlarmOnException.
        /// </summary>
        void alarmConnect()
        {
            try
            {
                var motionAlarmConnectException = motionAlarmConnect();
                var sensorAlarmConnectException = sensorAlarmConnect();

                if (motionAlarmConnectException != null)
                    throw motionAlarmConnectException;

                if (sensorAlarmConnectException != null)
                    throw sensorAlarmConnectException;
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                throw new AlarmOnException(_conString, exception);
            }
        }

        /// <summary>
        /// Подключает камеру к мотион-детектору с заданными параметрами
        /// </summary>
        /// <param name="value">Параметры мотион-детектора, которым должна соответствовать</param>
        /// <returns>Выброшенное исключение, если имело место быть</returns>
        Exception motionAlarmConnect(MotionDetectorConfig value = null)
        {
            // Exceptions from every branch are caught below and returned rather than thrown, so
            // callers choose whether to raise them.
            Exception OperationException = null;
            try
            {
                // The lock covers both the null check and the creation, so two concurrent connects
                // cannot each create and start a listener.
                lock (lockAlarmListener)
                {
                    // When a shared listener source exists, the listener is taken from it and
                    // started without checking monitored areas. A passed config replaces the
                    // listener's own; otherwise the listener keeps the config it came with.
                    if (jointUseAlarmListener != null)
                    {
                        // An existing listener is left untouched, so repeated connects do not
                        // attach its handlers twice.
                        if (motionAlarmListener == null)
                        {
                            motionAlarmListener = jointUseAlarmListener.GetMotionAlarmListener();

                            if (value != null)
                                motionAlarmListener.MotionDetectorConfig = value;

                            motionAlarmListener.MotionDetectionOn += alarmOnOff;
                            motionAlarmListener.MotionDetectionOff += alarmOnOff;
                            motionAlarmListener.MotionDetectorSignalGet += motionAlarmListener_MotionDetectorSignalGet;
                            motionAlarmListener.Start();
                        }
                    }
                    else if (IsMotionDetectorSupport && (motionAlarmListener == null))
                    {
                        try
                        {
                            // Without a passed config, the current motion config is read from the
                            // camera; a failure there becomes MotionDetectorOnException.
                            MotionDetectorConfig tmpMotionDetectorConfig = value.IsNotNull() ? value : GetMotionDetectorConfig();

                            bool tmpIsMonitoredAreasEnabled = false;
                            foreach (MonitoredArea tmpMonitoredArea in tmpMotionDetectorConfig.MonitoredAreas)
                            {
                                if (tmpMonitoredArea != null && tmpMonitoredArea.IsEnabled)
                                {
                                    tmpIsMonitoredAreasEnabled = true;
                                    break;
                                }
                            }

                            // No listener is created when no monitored area is enabled.
                            // motionAlarmListener then stays null, so a later connect or update
                            // tries again, while motionAlarmReset skips it.
                            if (tmpIsMonitoredAreasEnabled)
                            {
                                // Megapixel cameras and cameras with the new detector format get
                                // NewMotionAlarmListener with model-group flags. Other cameras use
                                // MotionAlarmListener on the detector port from
                                // cameraTypeSpecificParameters.
                                if (cameraSubtype == CameraSubtype.Megapixel || IsMotionDetectorNewFormat)
                                {
                                    // Flags are combined with bitwise OR, so every group test that
                                    // passes is included in the value handed to the listener.
                                    GroupCamera groupCamera = GroupCamera.None;
                                    if (IsN13102Group)
                                        groupCamera |= GroupCamera.IsN13102Group;

                                    if (IsN35110Group)
                                        groupCamera |= GroupCamera.IsN35110Group;

                                    if (IsN37210Group)
                                        groupCamera |= GroupCamera.IsN37210Group;

                                    if (IsN6603Group)
                                        groupCamera |= GroupCamera.IsN6603Group;

                                    motionAlarmListener = new NewMotionAlarmListener(_conString, tmpMotionDetectorConfig, groupCamera);
                                }
                                else
                                    motionAlarmListener = new MotionAlarmListener(_conString, cameraTypeSpecificParameters.detectorPort, tmpMotionDetectorConfig);

                                // The same handler, alarmOnOff, serves both On and Off; it tells
                                // them apart by the message content, not by which event fired.
                                motionAlarmListener.MotionDetectionOn += alarmOnOff;
                                motionAlarmListener.MotionDetectionOff += alarmOnOff;
                                motionAlarmListener.MotionDetectorSignalGet += motionAlarmListener_MotionDetectorSignalGet;
                                motionAlarmListener.Start();
                            }
                        }
                        catch (Exception exception)
                        {
                            // Wrapping marks the returned exception as coming from the motion
                            // detector step.
                            throw new MotionDetectorOnException(_conString, exception);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                OperationException = exception;
            }

            return OperationException;
        }

        /// <summary>
        /// Подключает камеру к датчику с заданным/полученными параметрами
        /// </summary>
        /// <param name="value">Параметры с которыми нужно подключить датчик</param>
        /// <returns>Выброшенное исключение, если имело место быть</returns>
        Exception sensorAlarmConnect(SensorConfig value = null)
        {
            // Mirrors motionAlarmConnect for the sensor listener. It returns any exception instead
            // of throwing and leaves an existing listener untouched.
            Exception OperationException = null;
            try
            {
                lock (lockAlarmListener)
                {
                    if (jointUseAlarmListener != null)
                    {
                        if (sensorAlarmListener == null)
                        {
                            // In this shared-listener branch no enabled-input check happens,
                            // unlike the branch that builds the listener itself.
                            sensorAlarmListener = jointUseAlarmListener.GetSensorAlarmListener();

                            if (value != null)
                                sensorAlarmListener.SensorConfig = value;

                            sensorAlarmListener.SensorOn += alarmOnOff;
                            sensorAlarmListener.SensorOff += alarmOnOff;
                            sensorAlarmListener.Start();
                        }
                    }
                    else if (IsSensorSupport && (sensorAlarmListener == null))
                    {
                        try
                        {
                            // Without a passed config, GetInputConfig reads the camera; its
                            // exception becomes SensorOnException.
                            SensorConfig tmpSensorConfig = value.IsNotNull() ? value : GetInputConfig();

                            bool tmpIsInputEnabled = false;
                            foreach (SensorInput tmpInput in tmpSensorConfig.Inputs)
                            {
                                if (tmpInput != null && tmpInput.IsEnable)
                                {
                                    tmpIsInputEnabled = true;
                                    break;
                                }
                            }
                            // A listener is created only when at least one input has triggering
                            // enabled; otherwise sensorAlarmListener stays null.
                            if (tmpIsInputEnabled)
                            {
                                sensorAlarmListener =
                                    new SensorAlarmListener(_conString, tmpSensorConfig);
                                sensorAlarmListener.SensorOn += alarmOnOff;
                                sensorAlarmListener.SensorOff += alarmOnOff;
                                sensorAlarmListener.Start();
                            }
                        }
                        catch (Exception exception)
                        {
                            throw new SensorOnException(_conString, exception);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                OperationException = exception;
            }

            return OperationException;
        }

        /// <summary>
        /// Stops both listeners. Both helpers run before errors are checked, and a motion error
        /// takes precedence inside the AlarmOffException.
        /// </summary>
        void alarmDisconnect()
        {
            try
            {
                var motionDetectorDisconnectResult = motionAlarmDisconnect();
                var sensorAlarmDisconnectResult = sensorAlarmDisconnect();

                if (motionDetectorDisconnectResult != null)
                    throw motionDetectorDisconnectResult;

                if (sensorAlarmDisconnectResult != null)
                    throw sensorAlarmDisconnectResult;
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                throw new AlarmOffException(_conString, exception);
            }
        }

        /// <summary>
        /// Does nothing when no listener exists. Handlers are removed before Stop and Dispose, so
        /// later raises do not reach this camera. The field is cleared only if Stop and Dispose
        /// both succeed; otherwise it keeps the old listener and the exception is returned.
        /// </summary>
        Exception motionAlarmDisconnect()
        {
            Exception OperationException = null;
            try
            {
                if (motionAlarmListener != null)
                {
                    lock (lockAlarmListener)
                    {
                        motionAlarmListener.MotionDetectionOn -= alarmOnOff;
                        motionAlarmListener.MotionDetectionOff -= alarmOnOff;
                        motionAlarmListener.MotionDetectorSignalGet -= motionAlarmListener_MotionDetectorSignalGet;
                        motionAlarmListener.Stop();
                        motionAlarmListener.Dispose();
                    }
                    motionAlarmListener = null;
                }
            }
            catch (Exception exception)
            {
                OperationException = exception;
            }

            return OperationException;
        }

        /// <summary>
        /// Same steps for the sensor listener: unsubscribe, stop, dispose, then clear the field. A
        /// failure leaves the field set and is returned.
        /// </summary>
        Exception sensorAlarmDisconnect()
        {
            Exception OperationException = null;
            try
            {
                if (sensorAlarmListener != null)
                {
                    lock (lockAlarmListener)
                    {
                        sensorAlarmListener.SensorOn -= alarmOnOff;
                        sensorAlarmListener.SensorOff -= alarmOnOff;
                        sensorAlarmListener.Stop();
                        sensorAlarmListener.Dispose();
                    }
                    sensorAlarmListener = null;
                }
            }
            catch (Exception exception)
            {
                OperationException = exception;
            }

            return OperationException;
        }

        /// <summary>
        /// Restarts both listeners. Both resets always run, but the else-if means only the motion
        /// exception is raised when both fail.
        /// </summary>
        void alarmReset()
        {
            try
            {
                var motionAlarmResetException = motionAlarmReset();
                var sensorAlarmResetException = sensorAlarmReset();

                if (motionAlarmResetException != null)
                    throw motionAlarmResetException;
                else if (sensorAlarmResetException != null)
                    throw sensorAlarmResetException;
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                throw new AlarmResetException(_conString, exception);
            }
        }

        /// <summary>
        /// Сбрасывает камеру из мотион-детектора
        /// и подключает его обратно с заданными параметрами
        /// </summary>
        /// <param name="value">Параметры мотион-детектора, которым должна соответствовать</param>
        /// <returns>Выброшенное исключение, если имело место быть</returns>
        Exception motionAlarmReset(MotionDetectorConfig value = null)
        {
            // Only an active listener is restarted, so a reset never turns on a motion alarm that
            // was off. The values returned by the disconnect and connect calls are not inspected,
            // so failures reported through them do not reach this method's result.
            Exception OperationException = null;
            try
            {
                if (motionAlarmListener != null)
                {
                    motionAlarmDisconnect();
                    motionAlarmConnect(value);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                OperationException = exception;
            }

            return OperationException;
        }

        /// <summary>
        /// Сбрасывает камеру из датчика
        /// и подключает его обратно с заданными/полученными параметрами
        /// </summary>
        /// <param name="value">Параметры с которыми нужно подключить датчик</param>
        /// <returns>Выброшенное исключение, если имело место быть</returns>
        Exception sensorAlarmReset(SensorConfig value = null)
        {
            // Mirrors motionAlarmReset for the sensor listener. The optional config goes to
            // sensorAlarmConnect, which reads it from the camera when it is null.
            Exception OperationException = null;
            try
            {
                if (sensorAlarmListener != null)
                {
                    sensorAlarmDisconnect();
                    sensorAlarmConnect(value);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                OperationException = exception;
            }

            return OperationException;
        }

        /// <summary>
        /// Applies a new motion config. The listener is always stopped, and it is started again
        /// with the given config only when motionDetectorAlarm is set and the camera status is
        /// Connected.
        /// </summary>
        void updateAlarmListener(MotionDetectorConfig value)
        {
            motionAlarmDisconnect();
            if (!motionDetectorAlarm.IsNull())
            {
                if (status == ConStatus.Connected)
                    motionAlarmConnect(value);
            }
        }

        /// <summary>
        /// Sensor counterpart, called by SetInputConfig after the camera accepted the settings, so
        /// the listener runs on the config just written without reading it back.
        /// </summary>
        void updateAlarmListener(SensorConfig value)
        {
            sensorAlarmDisconnect();
            if (!inputAlarm.IsNull())
            {
                if (status == ConStatus.Connected)
                    sensorAlarmConnect(value);
            }
        }

        /// <summary>
        /// Shared On/Off handler for both listener kinds; messages other than ALARM_STATUS_OUTPUT
        /// are ignored. A MotionAlarmListener sender raises the motion alarm from
        /// statusMotionAlarm, and a SensorAlarmListener sender raises the input alarm from
        /// statusSensorAlarm. In both cases 1 means active and anything else inactive. A sender of
        /// neither type raises nothing, and errors are published rather than thrown back into the
        /// listener.
        /// </summary>
        private void alarmOnOff(Object sender, Object message)
        {
            try
            {
                if (!(message is ALARM_STATUS_OUTPUT))
                    return;
                ALARM_STATUS_OUTPUT tmpAlarmStatusOutput = (ALARM_STATUS_OUTPUT)message;
                if (sender is MotionAlarmListener)
                {
                    OnMotionDetectorAlarm(this, new AlarmStatusChangedArgs(AlarmType.MotionDetector,
                        tmpAlarmStatusOutput.statusMotionAlarm == 1, 0));
                    return;
                }
                if (sender is SensorAlarmListener)
                {
                    OnInputAlarm(this, new AlarmStatusChangedArgs(AlarmType.Sensor,
                        tmpAlarmStatusOutput.statusSensorAlarm == 1, 0));
                    return;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                ExceptionManager.Publish(new EventProcessingException("AlarmOnOff", _conString, exception));
            }
        }

        /// <summary>
        /// Rescales a packet's level to a percentage of the range minMotionLevel to maxMotionLevel
        /// and forwards the same packet object. Example: min 0, max 200, level 50 gives 50 / 200 *
        /// 100 = 25. The result is truncated and not clamped, so levels outside the range give
        /// values below 0 or above 100. Other signal types are ignored.
        /// </summary>
        private void motionAlarmListener_MotionDetectorSignalGet(object sender, object signal)
        {
            try
            {
                if (signal is MotionDetectorPacket)
                {
                    MotionDetectorPacket packet = signal as MotionDetectorPacket;
                    packet.Level = (int)((double)(packet.Level - minMotionLevel) / (maxMotionLevel - minMotionLevel) * 100.0);
                    OnMotionDetectorPacketReceived(packet);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                ExceptionManager.Publish(new EventProcessingException("MotionDetectorSignalGet", _conString, exception));
            }
        }

        /// <summary>
        /// Builds a new Camera with the connection, identity, model, profile and firmware data. The
        /// connection string, network settings, type-specific parameters and firmware version are
        /// copied through their own Clone, and the other fields are assigned directly. Listeners,
        /// status and the stream source are not copied here.
        /// </summary>
        public override object Clone()
        {
            Camera tmpCam = new Camera();
            tmpCam.conString = (VideoSource.ConString)this.conString.Clone();
            tmpCam.MacAddress = MacAddress;
            tmpCam.channelNum = channelNum;
            tmpCam.DeviceName = DeviceName;
            tmpCam.Protocol = Protocol;
            tmpCam._camModel = _camModel;
            // The type-specific parameters and firmware version are cloned only when present and
            // otherwise stay at the new camera's defaults.
            if (cameraTypeSpecificParameters != null)
                tmpCam.cameraTypeSpecificParameters = (CameraTypeSpecificParameters)cameraTypeSpecificParameters.Clone();
            tmpCam.networkSettings = (CameraNetworkSettings)this.networkSettings.Clone();
            tmpCam.channelName = channelName;
            tmpCam.availableProfiles = availableProfiles;
            tmpCam.currentProfile = currentProfile;
            if (FirmwareVersion != null)
                tmpCam.FirmwareVersion = (FirmwareVersion)FirmwareVersion.Clone();
            return tmpCam;
        }

        #endregion


        #region EventsHandlers

        /// <summary>
        /// Only Disconnected starts recovery, and only while isSourceDisconnected is false. Every
        /// state, including Disconnected, is then stored in VideoStreamState.
        /// </summary>
        void cameraSource_CameraStreamStateChanged(StreamState state, string note)
        {
            switch (state)
            {
                case StreamState.Disconnected:
                    if (!isSourceDisconnected)
                    {
                        // The status turns Reconnecting at once. Teardown and reconnect run on a
                        // background thread, so this callback returns without waiting, and the
                        // thread does not keep the process alive. Its name carries the camera IP,
                        // and errors while starting it are ignored.
                        try
                        {
                            Note.CameraStatusChangeNote = note;
                            status = ConStatus.Reconnecting;
                            isReconnecting = true;
                            Thread KillThread = new System.Threading.Thread(new ThreadStart(ResetCameraSourceMethod));
                            KillThread.IsBackground = true;
                            KillThread.Name = "kill camera source (" + conString.ip + ")";
                            KillThread.Start();
                        }
                        catch
                        {
                        }
                    }
                    break;
            }

            VideoStreamState = state;
        }

        /// <summary>
        /// Runs on the recovery thread. The fatal error is read before CameraSourceDisconnect is
        /// called. A fatal error ends recovery: it goes to the async callback when one is set,
        /// otherwise to ExceptionManager, and the status becomes Disconnected. Without a fatal
        /// error a warning is logged and the stream is requested again with zero delay. All
        /// exceptions are swallowed, since nothing above this thread method would catch them.
        /// </summary>
        private void ResetCameraSourceMethod()
        {
            try
            {
                Exception fatalException = null;
                if (cameraSource != null)
                {
                    fatalException = cameraSource.FatalError;
                    CameraSourceDisconnect();
                }

                if (fatalException != null)
                {
                    if (asyncCallException != null)
                        OnAsyncCallException(this, new ExceptionDescription("KillCameraSourceMethod", new CameraStreamFatalException(_conString, fatalException)));
                    else
                        ExceptionManager.Publish(new CameraStreamFatalException(_conString, fatalException));

                    status = ConStatus.Disconnected;
                }
                else
                {
                    // The MAC is shown as --- when it is not known.
                    log.Warn(Messages.Log_StreamAutoRequest.Set(_conString.ip, _conString.port, _conString.channel, MacAddress != null ? VideoSource.ToolsClass.MacAddressToString(MacAddress) : "---"));
                    GetVideoStreamWithConnect(TimeSpan.Zero);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Функция писведения имени комплектации в тип перечисления
        /// </summary>
        /// <returns></returns>
        private string[] camVariantsList()
        {
            // The default is a single empty string; a model containing 13100 gives the pair 13100
            // and F3105.
            string[] strList = new string[] { "" };
            if (_camModel.Contains("13100"))
            {
                strList = new string[2];
                strList[0] = "13100";
                strList[1] = "F3105";
            }
            return strList;
        }

        /// <summary>
        /// Проверка файла прошивки
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public override CheckFirmwareStates CheckFirmwareVersion(string file)
        {
            // Every file is accepted; no content or version check takes place.
            return CheckFirmwareStates.CheckFirmwareVersionOK;
        }
        /// <summary>
        /// Типы файлов прошивок
        /// </summary>
        public override FirmwareType[] GetFirmwareTypes()
        {
            // Four filters, each a description plus a wildcard pattern, covering language,
            // firmware and settings-template files.
            return new FirmwareType[]
            {
                new FirmwareType("Language (*.lang)", "*.lang"),
                new FirmwareType("Firmware (*.bin)", "*.bin"),
                new FirmwareType("Firmware (*.img)", "*.img"),
                new FirmwareType("Settings template (*.bst)", "*.bst"),
            };
        }

        /// <summary>
        /// Uploads a language file as a multipart/form-data POST with one file part named
        /// SetFileName. A missing file raises FileNotFoundException, which like other failures is
        /// wrapped in CameraParamsSetException; thread aborts are rethrown. OnFileUploadFinished is
        /// raised only after the camera's reply has been taken.
        /// </summary>
        private void UploadCameraLanguage(string fileName)
        {
            HttpWebRequest request = null;
            try
            {
                var fi = new FileInfo(fileName);
                if (!fi.Exists)
                    throw new FileNotFoundException(Messages.MSG_FileNotFound.Set(fileName));
                // The port is appended only when it is positive; otherwise the URL carries no
                // port.
                request = HttpSource.GetWebRequest("http://" + _conString.ip + (_conString.port > 0 ? ":" + _conString.port.ToString() : "") + "/cgi-bin/admin/language", _conString, true);
                // A random GUID as boundary makes it very unlikely that the file bytes contain the
                // boundary text.
                var boundary = Guid.NewGuid().ToString();
                var enc = Encoding.UTF8;
                request.Method = "POST";
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                // Turning off Expect: 100-continue sends the body at once instead of first waiting
                // for an interim reply.
                request.ServicePoint.Expect100Continue = false;

                //Message body:
                //--boundary\r\n
                //Content-Disposition: form-data; name="SetFileName"; filename="SetFileName.bin"\r\n
                //Content-Type: application/octet-stream\r\n\r\n
                //<file data>
                //\r\n--boundary--\r\n

                var head = "--" + boundary + "\r\n";
                head += "Content-Disposition: form-data; name=" + '"' + "SetFileName" + '"' + "; filename=" + '"' + fi.Name + '"' + "\r\n";
                head += "Content-Type: application/octet-stream\r\n\r\n";
                var tail = "\r\n--" + boundary + "--\r\n";
                var head_buf = enc.GetBytes(head);
                var tail_buf = enc.GetBytes(tail);
                // ContentLength must equal the exact number of bytes written, so it is computed up
                // front from the encoded head, the file size and the encoded tail. Example: a
                // 150-byte head, a 1000-byte file and a 44-byte tail give 1194.
                request.ContentLength = head_buf.Length + fi.Length + tail_buf.Length;

                var message = request.GetRequestStream();
                message.Write(head_buf, 0, head_buf.Length);
                var file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                // The file is copied in 1 KB chunks; Read returns 0 at end of file, which ends the
                // loop.
                var buf = new byte[1024];
                var readCount = file.Read(buf, 0, buf.Length);
                while (readCount > 0)
                {
                    message.Write(buf, 0, readCount);
                    readCount = file.Read(buf, 0, buf.Length);
                }
                message.Write(tail_buf, 0, tail_buf.Length);
                // The reply is wrapped in a CameraResponse before the finished event; its content
                // is not examined afterwards.
                CameraResponse resp = new CameraResponse(request);
                OnFileUploadFinished(this, fi.FullName, true);
            }
            catch (ThreadAbortException ex)
            {
                throw ex;
            }
            catch (Exception exception)
            {
                throw new CameraParamsSetException(_conString, "language", exception);
            }
            finally
            {
                // Aborting in finally releases the request on success, failure and abort alike.
                if (request != null)
                    request.Abort();
            }

        }

        /// <summary>
        /// Watches firmware upgrade progress. The file name goes into sharedFileName for
        /// fwProgressTick, and the timer first ticks after 5000 ms, then every 1000 ms. The thread
        /// blocks until a tick signals timerStopEvent, and leaving the using block disposes the
        /// timer so polling stops.
        /// </summary>
        void CameraProgressWatcher(Object fileNameObj)
        {
            sharedFileName = (String)fileNameObj;
            using (var progressCarretaker = new System.Threading.Timer(fwProgressTick, null, 5000, 1000))
                timerStopEvent.WaitOne();
        }

        /// <summary>
        /// Polls the camera's progress endpoint once and turns the text into an overall percentage.
        /// A stage prefix before a colon maps that stage's 0 to 100 onto a band: app erasing 0 to
        /// 10, app writing 10 to 50, web erasing 50 to 60, web writing 60 to 100. Text without a
        /// colon is used as the percentage directly.
        /// </summary>
        void fwProgressTick(Object state)
        {
            HttpWebRequest req = null;
            try
            {
                req = HttpSource.GetWebRequest("http://" + _conString.ip + (_conString.port > 0 ? ":" + _conString.port.ToString() : "") +
                    "/cgi-bin/admin/firmwareupgrade?action=progress", _conString, true);

                CameraResponse response = new CameraResponse(req, null, 0, true);
                // The pattern takes the first run of digits in the progress text.
                Regex regex = new Regex("0*[0-9][0-9]*");
                if (response.BodyLines.Contains("progress"))
                {
                    string readString = (String)response.BodyLines["progress"];
                    stringProgressGlobal = readString;
                    // Unknown state, or any text containing error, stops the watcher by signaling
                    // timerStopEvent.
                    if (readString.ToLower() == "unknown state" || readString.ToLower().Contains("error"))
                        timerStopEvent.Set();
                    else
                    {
                        Match m = regex.Match(readString);
                        if (m.Success)
                        {
                            var oldPercent = _uploadPercent;
                            var _currentPercent = Convert.ToInt32(m.Value);
                            if (readString.Contains(":"))
                            {
                                string stage = readString.Substring(0, readString.IndexOf(":")).ToLower();
                                switch (stage)
                                {
                                    case "app erasing":
                                        _uploadPercent = (int)(_currentPercent / 10.0);
                                        break;
                                    case "app writing":
                                        // Example: app writing: 50 gives 10 + (int)(50 / 10.0 *
                                        // 4.0) = 30; web writing: 100 gives 60 + 40 = 100.
                                        _uploadPercent = 10 + (int)(_currentPercent / 10.0 * 4.0);
                                        break;
                                    case "web erasing":
                                        _uploadPercent = 50 + (int)(_currentPercent / 10.0);
                                        break;
                                    case "web writing":
                                        _uploadPercent = 60 + (int)(_currentPercent / 10.0 * 4.0);
                                        break;
                                    // An unrecognized stage leaves _uploadPercent unchanged, so
                                    // the change check below returns without raising an event.
                                    default:
                                        break;
                                }
                            }
                            else
                                _uploadPercent = _currentPercent;

                            // Progress events are raised only when the value changes, and the
                            // clamp keeps the reported value at most 100.
                            if (oldPercent == _uploadPercent) return;
                            _uploadPercent = _uploadPercent <= 100 ? _uploadPercent : 100;

                            OnFileUploadInProgress(this, sharedFileName, _uploadPercent);
                        }
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                throw ex;
            }
            catch (CameraErrorResponseException)
            {
                // An error response is taken as the camera having restarted during the upgrade, so
                // autoRebooted is set and watching stops.
                autoRebooted = true;
                timerStopEvent.Set();
            }
            catch (Exception exception)
            {
                // Other failures are published, and polling continues on the next tick.
                ExceptionManager.Publish(exception);
            }
            finally
            {
                if (req != null)
                    req.Abort();
            }
        }
        #endregion

        #endregion
    }
}
