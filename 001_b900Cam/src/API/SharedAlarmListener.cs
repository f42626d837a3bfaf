/*
 * Polls a camera's alarmstate_cgi endpoint over HTTP on the base listener's worker thread and
 * turns the returned lines into motion and input-sensor alarm states for one channel. Each poll
 * reads the whole response. A line reporting an alarm on the configured channel sets that kind to
 * ON, and otherwise it stays OFF. Events are edge-triggered: AlarmOn fires once when a kind goes
 * from OFF to ON and AlarmOff fires once on the way back, tracked by the two raised flags. Configs
 * can be replaced under lock(this), the same monitor that guards the event accessors.
 */
using System;
using System.Threading;
using System.Text.RegularExpressions;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;
using Peldatro.Camera;
using Peldatro.MotionDetection;
using Peldatro.WebSourceView;
using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Net;

namespace b900Cam.API
{
    internal class SharedAlarmListener : AlarmListener, IBSeriesAlarmListener
    {
        /// <summary>
        /// Edge-detection state: true after AlarmOn has been raised for motion, until an OFF poll
        /// or shutdown clears it.
        /// </summary>
        private bool isDetectionRaised = false;
        private bool isSensorRaised = false;

        private MotionDetectorConfig motionDetectorConfig = null;
        private BSeriesSensorConfig sensorConfig = null;
        private int requestsSendingInterval;

        private AlarmEventHandler alarmOn;
        public event AlarmEventHandler AlarmOn
        {
            // Synchronized on an instance accessor locks this, the same monitor used by the config
            // properties.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // The remove before the add keeps a handler from being subscribed twice: adding
                // the same handler again still leaves one copy.
                alarmOn -= value;
                alarmOn += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                alarmOn -= value;
            }
        }

        private AlarmEventHandler alarmOff;
        public event AlarmEventHandler AlarmOff
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                alarmOff -= value;
                alarmOff += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                alarmOff -= value;
            }
        }

        public bool IsMotionDetectionRaised
        {
            get { return isDetectionRaised; }
        }

        public bool IsInputSensorRaised
        {
            get { return isSensorRaised; }
        }

        /// <summary>
        /// The lock only makes the swap itself atomic. WorkerThread reads the backing field
        /// directly once per line.
        /// </summary>
        public MotionDetectorConfig MotionDetectorConfig
        {
            get
            {
                lock (this)
                {
                    return motionDetectorConfig;
                }
            }
            set
            {
                lock (this)
                {
                    motionDetectorConfig = value;
                }
            }
        }

        public BSeriesSensorConfig SensorConfig
        {
            get
            {
                lock (this)
                {
                    return sensorConfig;
                }
            }
            set
            {
                lock (this)
                {
                    sensorConfig = value;
                }
            }
        }

        /// <summary>
        /// Milliseconds to sleep between successful polls; 500 unless the constructor is given
        /// another value.
        /// </summary>
        public int RequestsSendingInterval
        {
            get { return requestsSendingInterval; }
        }

        /// <summary>
        /// Group 1 is the single-digit channel and is the only group read. Channels above 9 cannot
        /// match.
        /// </summary>
        private static Regex motionAlarmRegex =
            new Regex(@"Alarm Type=MotionDetection channel=(\d) date=(\d+)-(\d+)-(\d+) time=(\d+):(\d+):(\d+)");
        private static Regex sensorAlarmRegex =
             new Regex(@"Alarm Type=SensorAlarm channel=(\d) date=(\d+)-(\d+)-(\d+) time=(\d+):(\d+):(\d+)");

        public SharedAlarmListener(VideoSource.ConString conString, IRequestTimeout requestTimeout, MotionDetectorConfig motionDetectorConfig, BSeriesSensorConfig sensorConfig, int requestsSendingInterval = 500)
            : base(conString, requestTimeout)
        {
            this.motionDetectorConfig = motionDetectorConfig;
            this.sensorConfig = sensorConfig;
            this.requestsSendingInterval = requestsSendingInterval;
        }

        /// <summary>
        /// Resets both flags so that, after a restart, the first ON poll raises AlarmOn again.
        /// </summary>
        protected virtual void ClearAlarmStatus()
        {
            isDetectionRaised = false;
            isSensorRaised = false;
        }

        /// <summary>
        /// Each iteration issues one GET, parses every line, compares the result with the raised
        /// flags to raise events, then sleeps. Any failure is published if allowed and the loop
        /// retries.
        /// </summary>
        protected override void WorkerThread()
        {
            HttpWebRequest request = null;
            WebResponse response = null;
            while (isRunning)
            {
                try
                {
                    string url = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
                                        conString.HttpHost, "alarmstate_cgi", "get",
                                        conString.login, conString.password);
                    request = HttpSource.GetWebRequest(url, conString, requestTimeout, true, true);
                    response = request.GetResponse();
                    Stream respStream = response.GetResponseStream();
                    using (StreamReader reader = new StreamReader(respStream, Encoding.UTF8))
                    {
                        // Both states start OFF for every poll, so a response without a matching
                        // line counts as the alarm ending.
                        AlarmString alarmMotionDetector = new AlarmString((Int32)conString.channel, 0, AlarmType.HTTP_MOTION, Peldatro.MotionDetection.AlarmState.OFF);
                        AlarmString alarmSensor = new AlarmString((Int32)conString.channel, 0, AlarmType.HTTP_SENSOR, Peldatro.MotionDetection.AlarmState.OFF);
                        while (!reader.EndOfStream && isRunning)
                        {
                            string outputString = reader.ReadLine();

                            // Если включен детектор и заданы зоны детектирования, то разбираем строку на предмет получения статуса детектора
                            if (motionDetectorConfig != null && motionDetectorConfig.IsDetectorOn &&
                                motionDetectorConfig.MonitoredAreas != null && motionDetectorConfig.MonitoredAreas.Count > 0)
                            {
                                AlarmString lineMotion = parseAlarmState(outputString, AlarmType.HTTP_MOTION, motionAlarmRegex);
                                // Only ON results are kept, so a later OFF line in the same
                                // response cannot undo an earlier ON.
                                if (lineMotion.State == Peldatro.MotionDetection.AlarmState.ON)
                                    alarmMotionDetector = lineMotion;
                            }
                            // Если включен детектор входов
                            if (sensorConfig != null && sensorConfig.IsSensorOn)
                            {
                                AlarmString lineSensor = parseAlarmState(outputString, AlarmType.HTTP_SENSOR, sensorAlarmRegex);
                                if (lineSensor.State == Peldatro.MotionDetection.AlarmState.ON)
                                    alarmSensor = lineSensor;
                            }
                        }
                            ALARM_STATUS_OUTPUT alarmStatus = new ALARM_STATUS_OUTPUT();
                            var now = DateTime.Now;
                            // Only the low four bits of the year are kept.
                            alarmStatus.year = (byte)(now.Year & 0x0F);
                            alarmStatus.month = (byte)now.Month;
                            // Monday becomes 0 and Saturday 5. Sunday is 0 in DayOfWeek, so 0 - 1
                            // wraps to 255 in the byte cast.
                            alarmStatus.week = (byte)((byte)now.DayOfWeek - 1);
                            alarmStatus.day = (byte)now.Day;
                            alarmStatus.hour = (byte)now.Hour;
                            alarmStatus.minute = (byte)now.Minute;
                            alarmStatus.second = (byte)now.Second;

                            // Сигнал наличия детекции движения
                            if (alarmMotionDetector.State == Peldatro.MotionDetection.AlarmState.ON && !isDetectionRaised)
                            {
                                // The flag changes even when no handler is subscribed, so the
                                // transition is not reported later.
                                isDetectionRaised = true;
                                // A local copy is taken so a concurrent unsubscribe cannot null
                                // the delegate between the check and the call.
                                AlarmEventHandler alarmOnCopy = alarmOn;
                                if (alarmOnCopy != null)
                                {
                                    // 1 marks a raised alarm and 2 a cleared one in the status
                                    // fields.
                                    alarmStatus.statusMotionAlarm = 1;
                                    alarmOnCopy(this, alarmStatus);
                                }
                            }
                            // Сигнал снятия детекции движения
                            else if (alarmMotionDetector.State == Peldatro.MotionDetection.AlarmState.OFF && isDetectionRaised)
                            {
                                isDetectionRaised = false;
                                AlarmEventHandler alarmOffCopy = alarmOff;
                                if (alarmOffCopy != null)
                                {
                                    alarmStatus.statusMotionAlarm = 2;
                                    alarmOffCopy(this, alarmStatus);
                                }
                            }
                            // Сигнал наличия детекции на входах
                            if (alarmSensor.State == Peldatro.MotionDetection.AlarmState.ON && !isSensorRaised)
                            {
                                // alarmStatus is shared by both checks. If motion was already
                                // signalled in this poll, the sensor event also carries that
                                // statusMotionAlarm value.
                                isSensorRaised = true;
                                AlarmEventHandler alarmOnCopy = alarmOn;
                                if (alarmOnCopy != null)
                                {
                                    alarmStatus.statusSensorAlarm = 1;
                                    alarmOnCopy(this, alarmStatus);
                                }
                            }
                            // Сигнал снятия детекции на входах
                            else if (alarmSensor.State == Peldatro.MotionDetection.AlarmState.OFF && isSensorRaised)
                            {
                                isSensorRaised = false;
                                AlarmEventHandler alarmOffCopy = alarmOff;
                                if (alarmOffCopy != null)
                                {
                                    alarmStatus.statusSensorAlarm = 2;
                                    alarmOffCopy(this, alarmStatus);
                                }
                            }
                    }
                    // Reached only when the poll succeeded; failures go straight to the catch and
                    // skip this sleep.
                    Thread.Sleep(requestsSendingInterval);
                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    // Only exceptions the base class allows are published, each wrapped with the
                    // connection string.
                    if (IsAllowedToPublishException(e))
                    {
                        ExceptionManager.Publish(new CameraAlarmStateSignalReceivingException(conString, e));
                    }
                    if (e is WebException)
                    {
                        // After a network error the loop waits 2500 ms before the next request
                        // instead of retrying at once.
                        Thread.Sleep(2500);
                    }
                }
                finally
                {
                    // On shutdown the flags are cleared, so stale raised states do not suppress
                    // AlarmOn after a restart.
                    if (!isRunning)
                        ClearAlarmStatus();
                    if (request != null)
                    {
                        // Aborting releases the connection whether the poll succeeded or failed.
                        request.Abort();
                    }
                }
            }
        }

        /// <summary>
        /// Returns OFF for a line containing "No Alarm" or with no match. Otherwise the first match
        /// whose channel digit equals conString.channel makes it ON; for channel 1, a line "Alarm
        /// Type=MotionDetection channel=1 date=… time=…" gives ON and channel=2 gives OFF.
        /// </summary>
        protected virtual AlarmString parseAlarmState(string str, AlarmType alarmType, Regex regex)
        {
            AlarmString result = new AlarmString((Int32)conString.channel, 0, alarmType, Peldatro.MotionDetection.AlarmState.OFF);
            if (str.Contains("No Alarm"))
            {
                return result;
            }
            MatchCollection matches = regex.Matches(str);
            int channelId;
            foreach (Match match in matches)
            {
                // Skips empty matches and matches without a channel digit before converting it.
                if (match.Length > 0 && match.Groups[1].Length > 0)
                {
                    channelId = Convert.ToInt32(match.Groups[1].Value);
                    if (conString.channel == channelId)
                    {
                        result.State = Peldatro.MotionDetection.AlarmState.ON;
                        break;
                    }
                }
            }
            return result;
        }
    }
}
