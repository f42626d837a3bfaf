/*
 * Keeps a long-lived HTTP connection open to a camera's alarmchangestate_cgi endpoint and turns
 * the alarm reports it streams, one per line, into AlarmOn and AlarmOff events. WorkerThread reads
 * each line and ParseAlarmState matches it against the regex of each enabled detector type.
 * RaiseAlarm then passes the result through IsChangeAlarmState, so only state changes reach
 * subscribers. The last known state is kept per area or contact number in three dictionaries, one
 * per alarm type; each is locked when accessed and emptied on every reconnect. The constructor
 * sets the detector flags and regexes, which both the request URL and the parsing depend on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using System.Net;
using System.Windows.Forms;

using Microsoft.ApplicationBlocks.ExceptionManagement;

using log4net;

using Peldatro.Threading;
using Peldatro.Camera;
using Peldatro.MotionDetection;
using Peldatro.WebSourceView;
using Peldatro.BSeries.DataContract;
using Peldatro.BSeries.Interface;

namespace b900Cam.API
{
    public class SharedAlarmListenerFW3 : AlarmListener, IBSeriesAlarmListener
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SharedAlarmListenerFW3));

        /// <summary>
        /// Each pattern has eight capture groups: six for the date and time, then, after the type
        /// name, group 7 (state digit) and group 8 (area or contact number). ParseAlarmState
        /// depends on that numbering.
        /// </summary>
        protected Regex motionDetectionAlarmRegex;
        protected Regex inputSensorAlarmRegex;
        protected Regex outputSensorAlarmRegex;

        /// <summary>
        /// Last reported state per area or contact number. A missing key counts as Undefined, so
        /// the first report for any number is always treated as a change. Each dictionary also
        /// serves as its own lock object.
        /// </summary>
        protected Dictionary<int, AlarmState> isMotionDetectionRaisedAreas;
        protected Dictionary<int, AlarmState> isInputSensorRaisedContacts;
        protected Dictionary<int, AlarmState> isOutputSensorRaisedContacts;

        /// <summary>
        /// Set once in the constructor; they decide both the parameter list sent to the camera and
        /// which regexes ParseAlarmState tries.
        /// </summary>
        protected bool isMotionDetectorOn;
        protected bool isInputSensorOn;
        protected bool isOutputSensorOn;

        protected Exception lastException;
        protected DateTime lastExceptionTime;

        /// <summary>
        /// True while the last report for at least one motion area was Alarm; the two properties
        /// below do the same for the sensor contacts.
        /// </summary>
        public bool IsMotionDetectionRaised
        {
            get { return isMotionDetectionRaisedAreas.Any(item => item.Value == AlarmState.Alarm); }
        }

        public bool IsInputSensorRaised
        {
            get { return isInputSensorRaisedContacts.Any(item => item.Value == AlarmState.Alarm); }
        }

        public bool IsOutputSensorRaised
        {
            get { return isOutputSensorRaisedContacts.Any(item => item.Value == AlarmState.Alarm); }
        }

        /// <summary>
        /// Backing delegate for AlarmOn; OnAlarmOn copies it to a local before dispatch, so a
        /// concurrent add or remove cannot change the list being walked.
        /// </summary>
        protected AlarmEventHandler alarmOn;
        public event AlarmEventHandler AlarmOn
        {
            // Removing before adding keeps each handler subscribed at most once, so a repeated
            // subscription does not cause duplicate notifications. Synchronized makes add and
            // remove lock on the instance.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                alarmOn -= value;
                alarmOn += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { alarmOn -= value; }
        }
        /// <summary>
        /// Calls each subscriber separately, so an exception in one handler is published and the
        /// remaining handlers still run. ThreadAbortException is rethrown so the thread can still
        /// be aborted. Because handlers are called through reflection, their exceptions arrive
        /// wrapped in a TargetInvocationException.
        /// </summary>
        protected virtual void OnAlarmOn(AlarmStatusOutputReadOnly message)
        {
            AlarmEventHandler handler = alarmOn;
            if (handler == null) return;
            if (log.IsDebugEnabled)
            {
                const string undefined = "undefined";
                // Only the first alarm string's type is logged, and every missing piece falls back
                // to "undefined", so logging cannot throw on a null message or connection string.
                var alarmType = message == null ? undefined : message.AlarmStrings == null ? undefined :
                                message.AlarmStrings.Count == 0 ? undefined : message.AlarmStrings[0].Type.ToString();
                var ip = conString == null ? undefined : conString.ip;
                var port = conString == null ? undefined : conString.port.ToString();
                log.DebugFormat(LogMessages.Log_AlarmOnSent, alarmType, ip, port);//Формируем сообщение в логе: Отправлен сигнал тревоги (SampleAlarmListener, 10.0.8.68:80)
            }
            foreach (AlarmEventHandler del in handler.GetInvocationList())
            {
                try
                {
                    del.Method.Invoke(del.Target, new object[] { this, message });
                }
                catch (System.Threading.ThreadAbortException) { throw; }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new EventProcessingException("OnAlarmOn", conString, ex));
                }
            }
        }

        protected AlarmEventHandler alarmOff;
        public event AlarmEventHandler AlarmOff
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                alarmOff -= value;
                alarmOff += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { alarmOff -= value; }
        }
        /// <summary>
        /// Mirrors OnAlarmOn for transitions to NoAlarm, with the same per-handler isolation and
        /// error publishing.
        /// </summary>
        protected virtual void OnAlarmOff(AlarmStatusOutputReadOnly message)
        {
            AlarmEventHandler handler = alarmOff;
            if (handler == null) return;
            if (log.IsDebugEnabled)
            {
                const string undefined = "undefined";
                var alarmType = message == null ? undefined : message.AlarmStrings == null ? undefined :
                                message.AlarmStrings.Count == 0 ? undefined : message.AlarmStrings[0].Type.ToString();
                var ip = conString == null ? undefined : conString.ip;
                var port = conString == null ? undefined : conString.port.ToString();
                log.DebugFormat(LogMessages.Log_AlarmOffSent, alarmType, ip, port);//Формируем сообщение в логе: Отправлен сигнал снятия тревоги (SampleAlarmListener, 10.0.8.68:80)
            }
            foreach (AlarmEventHandler del in handler.GetInvocationList())
            {
                try
                {
                    del.Method.Invoke(del.Target, new object[] { this, message });
                }
                catch (System.Threading.ThreadAbortException) { throw; }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new EventProcessingException("OnAlarmOff", conString, ex));
                }
            }
        }

        /// <summary>
        /// Forgets every stored state so that the next report for each number counts as a change;
        /// WorkerThread calls it before each connection attempt.
        /// </summary>
        public virtual void ClearAlarmStatus()
        {
            lock (isMotionDetectionRaisedAreas)
                isMotionDetectionRaisedAreas.Clear();
            lock (isInputSensorRaisedContacts)
                isInputSensorRaisedContacts.Clear();
            lock (isOutputSensorRaisedContacts)
                isOutputSensorRaisedContacts.Clear();
        }

        /// <summary>
        /// Decides whether a report is a transition and, if so, writes the new state through the
        /// ref parameter. It returns true for Alarm after NoAlarm, NoAlarm after Alarm, or any
        /// report when the previous state is Undefined. For example, previous Undefined and report
        /// NoAlarm gives true and stores NoAlarm; a second NoAlarm then gives false and leaves the
        /// state unchanged.
        /// </summary>
        protected bool IsChangeAlarmState(AlarmString alarmString, ref AlarmState alarmState)
        {
            if ((alarmString.State == AlarmState.Alarm && alarmState == AlarmState.NoAlarm) ||
                (alarmString.State == AlarmState.NoAlarm && alarmState == AlarmState.Alarm) ||
                alarmState == AlarmState.Undefined)
            {
                alarmState = alarmString.State;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks up the stored state for the report's NumberID (Undefined if absent), applies the
        /// single-state check and writes the result back. All of this happens under the
        /// dictionary's lock, so ClearAlarmStatus cannot interleave between the read and the write.
        /// </summary>
        protected bool IsChangeAlarmState(AlarmString alarmString, ref Dictionary<int, AlarmState> alarmStateDict)
        {
            var isChangeState = false;

            lock (alarmStateDict)
            {
                var state = AlarmState.Undefined;
                if (alarmStateDict.ContainsKey(alarmString.NumberID))
                {
                    state = alarmStateDict[alarmString.NumberID];
                }
                isChangeState = IsChangeAlarmState(alarmString, ref state);
                // Written even when nothing changed, which adds the key the first time a number is
                // seen.
                alarmStateDict[alarmString.NumberID] = state;
            }

            return isChangeState;
        }

        /// <summary>
        /// Routes each report to the dictionary for its type and collects only changed reports into
        /// an "on" batch and an "off" batch. It raises at most one event per batch, AlarmOn first.
        /// Reports of any other type are never counted as changes and are dropped.
        /// </summary>
        protected void RaiseAlarm(List<AlarmString> alarmStrings)
        {
            var alarmOnMessage = new AlarmStatusOutput();
            var alarmOffMessage = new AlarmStatusOutput();

            bool isAlarm;
            foreach (var alarmString in alarmStrings)
            {
                isAlarm = false;

                if (alarmString.Type == AlarmType.MotionDetection)
                {
                    isAlarm = IsChangeAlarmState(alarmString, ref isMotionDetectionRaisedAreas);
                }
                else if (alarmString.Type == AlarmType.InputSensor)
                {
                    isAlarm = IsChangeAlarmState(alarmString, ref isInputSensorRaisedContacts);
                }
                else if (alarmString.Type == AlarmType.OutputSensor)
                {
                    isAlarm = IsChangeAlarmState(alarmString, ref isOutputSensorRaisedContacts);
                }

                if (isAlarm)
                {
                    if (alarmString.State == AlarmState.Alarm)
                    {
                        alarmOnMessage.AlarmStrings.Add(alarmString);
                    }
                    else
                    {
                        alarmOffMessage.AlarmStrings.Add(alarmString);
                    }
                }
            }

            if (alarmOnMessage.AlarmStrings.Count > 0)
            {
                OnAlarmOn(new AlarmStatusOutputReadOnly(alarmOnMessage));
            }
            if (alarmOffMessage.AlarmStrings.Count > 0)
            {
                OnAlarmOff(new AlarmStatusOutputReadOnly(alarmOffMessage));
            }
        }

        /// <summary>
        /// Tries the enabled types in the order input sensor, output sensor, motion detection, and
        /// returns the first parse that yields a defined state for this connection's channel. If
        /// none succeeds, it returns the last attempt, which still has Undefined state, or an
        /// Unknown-type string when no detector is enabled; WorkerThread skips both.
        /// </summary>
        protected AlarmString ParseAlarmState(string newMessage)
        {
            var alarmString = new AlarmString((int)conString.channel, 0, AlarmType.Unknown, AlarmState.Undefined);
            if (isInputSensorOn)
            {
                alarmString = ParseAlarmState(newMessage, AlarmType.InputSensor, inputSensorAlarmRegex);
                if (alarmString.State != AlarmState.Undefined && alarmString.Channel == conString.channel)
                {
                    return alarmString;
                }
            }
            if (isOutputSensorOn)
            {
                alarmString = ParseAlarmState(newMessage, AlarmType.OutputSensor, outputSensorAlarmRegex);
                if (alarmString.State != AlarmState.Undefined && alarmString.Channel == conString.channel)
                {
                    return alarmString;
                }
            }
            if (isMotionDetectorOn)
            {
                alarmString = ParseAlarmState(newMessage, AlarmType.MotionDetection, motionDetectionAlarmRegex);
                if (alarmString.State != AlarmState.Undefined && alarmString.Channel == conString.channel)
                {
                    return alarmString;
                }
            }

            return alarmString;
        }

        /// <summary>
        /// Starts with a report for the given type with number 0 and Undefined state. It fills
        /// NumberID and State only if the regex matches and both trailing digits parse. Group 7 is
        /// the state (1 gives Alarm, any other digit NoAlarm) and group 8 is the number; for
        /// example, a match ending in ";1;3" yields NumberID 3 in Alarm.
        /// </summary>
        protected AlarmString ParseAlarmState(string newMessage, AlarmType alarmType, Regex regex)
        {
            var alarmString = new AlarmString((int)conString.channel, 0, alarmType, AlarmState.Undefined);
            if (newMessage == " ") return alarmString;

            Match m = regex.Match(newMessage);
            if (m.Length == 0 || m.Groups.Count != 9 ||
                m.Groups[7].Length == 0 || m.Groups[8].Length == 0) return alarmString;

            int area = 0, state = 0;
            if (Int32.TryParse(m.Groups[8].Value, out area) && Int32.TryParse(m.Groups[7].Value, out state))
            {
                alarmString.NumberID = area;
                alarmString.State = state == 1 ? AlarmState.Alarm : AlarmState.NoAlarm;
            }
            return alarmString;
        }

        /// <summary>
        /// Runs until isRunning is cleared. Each pass opens one streaming request and reads lines
        /// until the stream ends or fails, then reconnects. States are cleared at the top of each
        /// pass, so the first report after a reconnect always produces an event.
        /// </summary>
        protected override void WorkerThread()
        {
            System.Net.HttpWebRequest req = null;
            System.Net.WebResponse response = null;
            while (isRunning)
            {
                ClearAlarmStatus();
                // conString is read once per pass, so the URL and any published error refer to the
                // same connection settings.
                var device = conString;
                try
                {
                    var query = string.Format("http://{0}/cgi-bin/{1}?user={2}&pwd={3}&channel={4}",
                        device.HttpHost, "alarmchangestate_cgi",
                        device.login, device.password, device.channel);
                    // Parameter names follow the enabled detectors in a fixed order and the
                    // trailing semicolon is dropped. With motion and input enabled this gives
                    // "&parameter=MotionDetection;SensorAlarm"; with all detectors off, no
                    // parameter is sent.
                    if (isMotionDetectorOn || isInputSensorOn || isOutputSensorOn)
                    {
                        query += "&parameter=";
                        if (isMotionDetectorOn) query += "MotionDetection;";
                        if (isInputSensorOn) query += "SensorAlarm;";
                        if (isOutputSensorOn) query += "SensorOutAlarm;";
                        query = query.Remove(query.Length - 1, 1);
                    }

                    // The per-IP timeout plus 10000 ms (5000 becomes 15000) is used both for the
                    // request and as ReadWriteTimeout, which bounds each blocking ReadLine on the
                    // response stream.
                    int timeout = requestTimeout.GetRequestTimeoutByIP(conString.ip) + 10000;

                    req = HttpSource.GetWebRequest(query, device, true, true, timeout);
                    req.ReadWriteTimeout = timeout;
                    response = req.GetResponse();
                    using (var streamReader = new System.IO.StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        while (isRunning)
                        {
                            var message = streamReader.ReadLine();

                            // Null means the camera closed the stream; breaking out lets the outer
                            // loop reconnect.
                            if (message == null) break;

                            if (string.IsNullOrWhiteSpace(message)) continue; //начало обработки сообщения о тревоге

                            // A line containing this text is treated as an error reply. Throwing
                            // sends it through the catch block, which adds the 2500 ms pause
                            // before retrying.
                            if (message.Contains("Request failed")) throw new CameraErrorResponseException(device, message); //если webserver вернул ошибку (приблизительное определение факта ошибки),

                            AlarmString alarmString = ParseAlarmState(message);

                            // Lines that matched no enabled type, failed to parse or name another
                            // channel are ignored.
                            if (alarmString.Type == AlarmType.Unknown || alarmString.State == AlarmState.Undefined || alarmString.Channel != conString.channel) continue;

                            // Each line is passed as its own single-item batch, so one line yields
                            // at most one event.
                            RaiseAlarm(new List<AlarmString> { alarmString });
                        }
                }
                catch (System.Threading.ThreadAbortException) { throw; }
                catch (Exception ex)
                {
                    // Publishing is gated by IsAllowedToPublishException; whatever it decides, the
                    // loop goes on and reconnects.
                    if (IsAllowedToPublishException(ex))
                    {
                        ExceptionManager.Publish(new CameraAlarmStateSignalReceivingException(device, ex));
                    }

                    // Only network errors and camera error replies wait before retrying; other
                    // exceptions reconnect at once.
                    if (ex is WebException || ex is CameraErrorResponseException)
                    {
                        System.Threading.Thread.Sleep(2500);//кратковременная задержка, чтобы не проверять слишком часто
                    }

                    if (log.IsDebugEnabled)
                    {
                        const string undefined = "undefined";
                        var thisType = this.GetType().Name + string.Format(" (InputSensorOn = {0}, OutputSensorOn = {1}, MotionDetectorOn = {2})",
                                                isInputSensorOn, isOutputSensorOn, isMotionDetectorOn);
                        var ip = device == null ? undefined : device.ip;
                        var port = device == null ? undefined : device.port.ToString();
                        log.DebugFormat(LogMessages.Log_AlarmListenerReset, thisType, ip, port);//Формируем сообщение в логе: Данные о тревоге принудительно пересозданы (SampleAlarmListener, 10.0.8.68:80)
                    }
                }
                finally
                {
                    // Aborting the request on every exit path closes the connection before the
                    // next pass opens a new one.
                    if (req != null) req.Abort();
                }
            }
        }

        /// <summary>
        /// All three detector types are enabled unless the caller turns them off.
        /// </summary>
        public SharedAlarmListenerFW3(VideoSource.ConString conString, VideoSource.IRequestTimeout requestTimeout,
            bool isMotionDetectorOn = true, bool isInputSensorOn = true, bool isOutputSensorOn = true)
            : base(conString, requestTimeout)
        {
            this.isInputSensorOn = isInputSensorOn;
            this.isOutputSensorOn = isOutputSensorOn;
            this.isMotionDetectorOn = isMotionDetectorOn;

            // {0} is replaced by the type name the camera sends, giving one pattern per type with
            // the same group layout.
            var againstAlarm = @"(\d+)-(\d+)-(\d+);(\d+):(\d+):(\d+);{0};(\d);(\d)";
            //11-09-20;10:42:11;308012;MotionDetection;1;0
            motionDetectionAlarmRegex = new Regex(string.Format(againstAlarm, "MotionDetection"));
            //11-09-20;10:38:05;374066;SensorAlarm;1;0
            inputSensorAlarmRegex = new Regex(string.Format(againstAlarm, "SensorAlarm"));
            //11-09-20;10:42:11;308032;SensorOutAlarm;1;0
            outputSensorAlarmRegex = new Regex(string.Format(againstAlarm, "SensorOutAlarm"));

            // The dictionaries start empty, so every number starts as Undefined.
            isMotionDetectionRaisedAreas = new Dictionary<int, AlarmState>();
            isInputSensorRaisedContacts = new Dictionary<int, AlarmState>();
            isOutputSensorRaisedContacts = new Dictionary<int, AlarmState>();

            lastExceptionTime = DateTime.MinValue;
        }
    }
}
