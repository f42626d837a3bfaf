/*
 * Polls a camera once a second over HTTP for its alarm state and turns changes in the motion and
 * sensor alarms into on and off events. It also reads and writes the camera's motion-detection
 * areas and schedule. Start hooks WorkerThread to a timer; each tick parses the response with
 * ParseAlarmState and compares the result with isDetectionRaised and isSensorRaised, so handlers
 * run only when a state changes. GetMotionDetectionParamsFromCamera fills the cached thresholds
 * list, which GetMotionDetectionParams reuses and WorkerThread flags as raised or lowered.
 * SaveMotionDetectionParamsToCamera turns a definition list back into query parameters through
 * GetStrFromArea and GetStrFromSchedule. Only the public constructor sets Camera, and every
 * polling and parameter call reads it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using Peldatro.Camera;
using Peldatro.MotionDetection;
using Peldatro.WebSourceView;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using MonitoredArea = Peldatro.MotionDetection.MonitoredArea;

namespace Peldatro.BSSeries
{
    public class MotionDetectorListener : IDisposable
    {
        #region Consts
        
        /// <summary>
        /// Marker text: when it appears anywhere in the alarm-state response, ParseAlarmState skips
        /// regex matching for both alarm types.
        /// </summary>
        private const string NoAlarm = "No Alarm";
        
        #endregion

        #region Attibutes
        
        //Signal Get section parameters
        protected VideoSource.ConString connectionParameters;
        /// <summary>
        /// Last sensor-alarm state passed to handlers; WorkerThread compares against it so each
        /// change produces one on or off call rather than one per tick.
        /// </summary>
        private bool isSensorRaised;

        //Motion Detecion section parameters
        protected List<ThresholdDefinition> thresholds = new List<ThresholdDefinition>();
        /// <summary>
        /// Last motion state passed to handlers; it plays the same edge-detection role as
        /// isSensorRaised, and derived classes can read it.
        /// </summary>
        protected bool isDetectionRaised;

        /// <summary>
        /// Cleared in the finally block of SaveMotionDetectionParamsToCamera, so it reads false
        /// after a save ends, whether the save succeeded or threw.
        /// </summary>
        private bool isSaveInProgress;
        /// <summary>
        /// True only while GetMotionDetectionParamsFromCamera is running; the finally block clears
        /// it even when the fetch throws.
        /// </summary>
        private bool isGetInProgress;
        private ushort port;

        /// <summary>
        /// Set by SignalToStop and closed and set to null by Dispose; the null check in Dispose
        /// keeps a second Dispose from closing it again.
        /// </summary>
        private ManualResetEvent stopEvent = new ManualResetEvent(false);
        internal bool IsDetectionRaised
        {
            get { return isDetectionRaised; }
        }

        internal bool IsSensorRaised
        {
            get { return isSensorRaised; }
        }

        public bool IsSaveInProgress
        {
            get { return isSaveInProgress; }
        }

        public bool IsGetInProgress
        {
            get { return isGetInProgress; }
        }

        public ushort Port
        {
            get { return port; }
        }
        #endregion
        /// <summary>
        /// Captures the channel as a single digit in group 1, followed by the date and time parts;
        /// for example "Alarm Type=MotionDetection channel=2 date=..." gives channel 2. Only group
        /// 1 is read.
        /// </summary>
        private static readonly Regex MotionAlarmRegex = new Regex("Alarm Type=MotionDetection channel=(\\d) date=(\\d+)-(\\d+)-(\\d+) time=(\\d+):(\\d+):(\\d+)");
        private static readonly Regex SensorAlarmRegex = new Regex("Alarm Type=SensorAlarm channel=(\\d) date=(\\d+)-(\\d+)-(\\d+) time=(\\d+):(\\d+):(\\d+)");

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so WorkerThread and the
        /// raised flags run off the caller's thread.
        /// </summary>
        private System.Timers.Timer workThreadTimer = new System.Timers.Timer();
        public Camera Camera { get; private set; }
        #region MotionDetectorListener methods

        /// <summary>
        /// Chains to the private constructor to store the connection parameters, then sets Camera,
        /// which WorkerThread and every camera request rely on.
        /// </summary>
        public MotionDetectorListener(Camera camera, ushort port)
            : this(camera.conString, port)
        {
            Camera = camera;
        }

        private MotionDetectorListener(VideoSource.ConString connectionParameters, ushort port)
        {
            this.connectionParameters = connectionParameters;
            this.port = port;
        }

        /// <summary>
        /// Resets the stop event and starts polling; each call adds WorkerThread to Elapsed again
        /// before starting the timer.
        /// </summary>
        public virtual void Start()
        {
            stopEvent.Reset();

            // Poll period in milliseconds: one alarm-state request per second.
            workThreadTimer.Interval = 1000;
            workThreadTimer.Elapsed += WorkerThread;

            workThreadTimer.Start();
        }
        
        public void SignalToStop()
        {
            stopEvent.Set();
        }

        /// <summary>
        /// Stopping is the same as disposing: the timer and the stop event are released, so the
        /// instance is not meant to be restarted.
        /// </summary>
        public void Stop()
        {
            Dispose();
        }

        /// <summary>
        /// One polling pass: it fetches the alarm state, parses the motion and sensor entries for
        /// this camera's channel, and calls the on or off handlers only when a state differs from
        /// the stored flag. Example: two ticks in a row that report Active raise one on call; a
        /// later Inactive or Disable raises one off call.
        /// </summary>
        public virtual void WorkerThread(Object sender, ElapsedEventArgs e)
        {
            try
            {
                VideoSource.ALARM_MSG_NOTIFY eventParams = new VideoSource.ALARM_MSG_NOTIFY();
                // Credentials go in the query string of the alarmstate_cgi get request, built on
                // the camera's address and port.
                string cameraUrl = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
                                                 Camera.IpAddPort, "alarmstate_cgi",
                                                 "get",
                                                 Camera.conString.login,
                                                 Camera.conString.password);
                System.Net.WebRequest webRequest = System.Net.WebRequest.Create(cameraUrl);
                // The using block disposes the reader and, with it, the response stream, even when
                // parsing throws.
                using (StreamReader reader = new StreamReader(webRequest.GetResponse().GetResponseStream()))
                {
                    string state = reader.ReadToEnd();
                    // Both parses read the same response text, so one request per tick serves both
                    // the motion and the sensor alarm.
                    MotionString motionString = ParseAlarmState(state, AlarmType.MotionDetection, MotionAlarmRegex);
                    MotionString sensorString = ParseAlarmState(state, AlarmType.SensorAlarm, SensorAlarmRegex);

                    DateTime now = DateTime.Now;
                    
                    // Keeps only the low four bits of the year, so this field holds values 0–15
                    // rather than the full year.
                    eventParams.alarmStatus.year = (byte)(now.Year & 0xF);
                    eventParams.alarmStatus.month = (byte)now.Month;
                    eventParams.alarmStatus.week = (byte)((int)now.DayOfWeek-1);
                    eventParams.alarmStatus.day = (byte)now.Day;
                    eventParams.alarmStatus.hour = (byte)now.Hour;
                    eventParams.alarmStatus.minute = (byte)now.Minute;
                    eventParams.alarmStatus.second = (byte)now.Second;
                    
                     // The whole motion and sensor handling runs only when the parsed motion entry
                     // has a state and belongs to this camera's channel.
                     if ((motionString.state != AlarmState.None) &&
                        (motionString.channel == this.Camera.conString.channel))
                    {
                        if (motionString.type == AlarmType.MotionDetection)
                        {
                            if (motionString.state == AlarmState.Active)
                            {
                                if (!isDetectionRaised)
                                {
                                    if (thresholds.Count > 0)
                                    {
                                        // Only the first threshold definition is flagged; any
                                        // later entries in the list are left as they are.
                                        thresholds[0].isRaised = true;
                                    }
                                    if (motionDetectionOnHandlers != null)
                                    {
                                        eventParams.alarmStatus.statusMotionAlarm = 1;//ALARM_STATUS_MOTION
                                        eventParams.alarmStatus.SensorAlarmRec = new byte[] { 2 };//ALARM_STATUS_SENSOR
                                        motionDetectionOnHandlers(this, eventParams);
                                    }
                                    // Set after the handlers run, and set even when no handler is
                                    // subscribed, so a later subscriber gets no on call until the
                                    // state goes off and back on.
                                    isDetectionRaised = true;
                                }
                            }
                            else if(motionString.state == AlarmState.Inactive || motionString.state == AlarmState.Disable)
                            {
                                if (isDetectionRaised)
                                {
                                    if (thresholds.Count > 0)
                                    {
                                        thresholds[0].isRaised = false;
                                    }
                                    if (motionDetectionOffHandlers != null)
                                    {
                                        eventParams.alarmStatus.statusMotionAlarm = 2;//ALARM_STATUS_NO_MOTION
                                        eventParams.alarmStatus.SensorAlarmRec = new byte[] { 2 };//ALARM_STATUS_SENSOR
                                        motionDetectionOffHandlers(this, eventParams);
                                    }
                                    isDetectionRaised = false;
                                }
                            }
                        }
                        // Sensor alarms go to the same on and off handler lists as motion;
                        // receivers tell them apart by statusSensorAlarm rather than
                        // statusMotionAlarm.
                        if (sensorString.type == AlarmType.SensorAlarm)
                        {
                            if (sensorString.state == AlarmState.Active)
                            {
                                if (!isSensorRaised)
                                {
                                    eventParams.alarmStatus.statusSensorAlarm = 1;//ALARM_STATUS_SENSOR|state_rec
                                    if (motionDetectionOnHandlers != null)
                                    {
                                            motionDetectionOnHandlers(this, eventParams);
                                    }
                                    isSensorRaised = true;
                                }
                            }
                            // Inactive and Disable both count as off, so a response containing the
                            // no-alarm marker lowers a raised sensor alarm.
                            if (sensorString.state == AlarmState.Inactive || sensorString.state == AlarmState.Disable)
                            {
                                if (isSensorRaised)
                                {
                                    eventParams.alarmStatus.statusSensorAlarm = 2;//ALARM_STATUS_SENSOR_OFF|state_rec
                                    if (motionDetectionOffHandlers != null)
                                    {
                                        motionDetectionOffHandlers(this, eventParams);
                                    }
                                    isSensorRaised = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {}
            catch (Exception exp)
            {
                // Other failures, such as an unreachable camera or a bad response, are logged to
                // the console and published wrapped in a camera exception; the timer keeps
                // running, so the next tick tries again.
                Console.WriteLine(string.Format("Exception\t{0:HH:mm:ss.ffffff}\t{1}",DateTime.Now,exp.Message));
                ExceptionManager.Publish(new CameraMotionDetectionSignalReceivingException(connectionParameters, exp));
            }
        }

        /// <summary>
        /// Returns the first regex match whose channel equals the camera's channel, marked Active.
        /// When nothing matches, or the no-alarm marker is present, it returns an entry for the
        /// camera's channel that is not Active, so callers never get null.
        /// </summary>
        private MotionString ParseAlarmState(string str, AlarmType alarmType, Regex regex)
        {
            List<MotionString> alarmStrings = new List<MotionString>();
            MotionString motionString;
            if (str.Contains(NoAlarm))
            {
                motionString = new MotionString((int)this.Camera.conString.channel, alarmType, AlarmState.Disable);
            }
            else
            {
                MatchCollection matches = regex.Matches(str);
                foreach (Match match in matches)
                {
                    // Skips empty matches and matches without a channel group before
                    // Convert.ToInt32, which would otherwise fail on an empty string.
                    if ((match.Length != 0) && (match.Groups[1].Length != 0))
                    {
                        int channel = Convert.ToInt32(match.Groups[1].Value);
                        MotionString alarmString = new MotionString(channel, alarmType, AlarmState.Active);
                        alarmStrings.Add(alarmString);
                    }
                }

                // Matches for other channels are dropped; for example, on channel 1 a response
                // listing channels 0 and 1 keeps only the channel 1 entry.
                alarmStrings = alarmStrings.Where(d => (d.channel == this.Camera.conString.channel)).ToList();
            }
            if (alarmStrings.Count() == 0)
            {
                motionString = new MotionString((int)this.Camera.conString.channel, alarmType, AlarmState.Inactive);
            }
            else
            {
                motionString = alarmStrings.First();
            }
            return motionString;
        }

        /// <summary>
        /// Fetches from the camera only while the cache is empty; after a successful fetch it
        /// returns the same list instance on every later call.
        /// </summary>
        public List<ThresholdDefinition> GetMotionDetectionParams()
        {
            if (thresholds.Count == 0)
            {
                return GetMotionDetectionParamsFromCamera();
            }
            return thresholds;
        }

        /// <summary>
        /// Rebuilds the cache from a motion_cgi get request. It parses key=number pairs from the
        /// lower-cased body into up to four monitored areas, plus the on/off switch and the
        /// schedule, and stores them as a single ThresholdDefinition.
        /// </summary>
        public List<ThresholdDefinition> GetMotionDetectionParamsFromCamera()
        {
            HttpWebRequest webRequest = null;
            isGetInProgress = true;
            try
            {
                // Clearing first means that if the request or parsing throws, the cache is left
                // empty and the next GetMotionDetectionParams call asks the camera again.
                thresholds.Clear();

                string cameraUrl = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}",
                                                Camera.IpAddPort, "motion_cgi",
                                                "get", 
                                                Camera.conString.login,
                                                Camera.conString.password,
                                                Camera.conString.channel);
                webRequest = HttpSource.GetWebRequestUseCredentionals(cameraUrl, this.Camera.conString);
                CameraResponse response = new CameraResponse(webRequest, null, 0, true);
                int sensitivity = 0;
                int areaMaxCount = 0;
                int x = 0;
                int y = 0;
                int width = 0;
                int height = 0;

                ThresholdDefinition definition = new ThresholdDefinition();
                string condition = string.Empty;
                // Only "motionswitch=open" enables detection; any other value leaves the
                // definition at its default Disable state.
                Regex switchOnRegex = new Regex("motionswitch=open");
                if (switchOnRegex.IsMatch(response.BodyLinesStr.ToLower()))
                {
                    definition.State = MotionDetectorState.Enable;
                }
                
                // Keys are matched in lower case, so "DetectArea1_x=10" (as the set below writes it)
                // is found as "detectarea1_x" with value 10.
                Regex valueRegex = new Regex(@"(\w+)=(\d+)");
                var matches = valueRegex.Matches(response.BodyLinesStr.ToLower());
                // Scans all matches once for each area slot 1 to 4, picking out the keys whose
                // number equals i. Sensitivity is a single key shared by every area.
                for(int i = 1; i < 5; i++)
                {
                    MonitoredArea area = new MonitoredArea();

                    foreach(Match match in matches)
                    {
                        var name = match.Groups[1].Value.ToString();
                        var value = match.Groups[2].Value.ToString();
                        condition = "sensitivity";
                        if(name == condition)
                        {
                            sensitivity = Convert.ToInt32(value);
                        }
                        condition = string.Format("detectarea{0}_x", i);
                        if((name == condition))
                        {
                            x = Convert.ToInt32(value);
                        }
                        condition = string.Format("detectarea{0}_y", i);
                        if ((name == condition))
                        {
                            y = Convert.ToInt32(value);
                        }
                        condition = string.Format("detectarea{0}_w", i);
                        if ((name == condition))
                        {
                            width= Convert.ToInt32(value);
                        }
                        condition = string.Format("detectarea{0}_h", i);
                        if ((name == condition))
                        {
                            height = Convert.ToInt32(value);
                        }
                    }

                    // A slot with zero width or height is not added; GetStrFromArea writes all
                    // zeros for unused slots, so slots saved empty read back as absent.
                    if (height != 0 && width != 0)
                    {
                        area.Sensitivity = sensitivity;
                        area.IsEnabled = true;
                        area.Bounds = new Rectangle(x, y, width, height);
                        definition.MonitoredAreas.Add(area);
                    }
                    // Counts loop passes, not areas found, so MonitoredAreaMaxCount always ends at
                    // 4.
                    areaMaxCount++;
                }

                definition.MonitoredAreaMaxCount = areaMaxCount;
                // The schedule is parsed from the same response body, so no second request is
                // made.
                definition.ScheduleIntervals = GetMotionDetectionScheduleFromCamera(response);
                thresholds.Add(definition);

            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a parameter-reception exception tied to this
                // connection; the finally block still runs first.
                throw new CameraParamsReceptionException(connectionParameters, "MotionDetectionsParams", ex, "");
            }
            finally
            {
                if (webRequest != null)
                {
                    // Aborting in finally releases the request whether parsing succeeded or threw.
                    webRequest.Abort();
                }
                isGetInProgress = false;
            }
            return thresholds;
        }

        /// <summary>
        /// Builds schedule intervals in two passes over the lower-cased body: first one interval
        /// per "timeNswitch=value" entry, then begin and end times filled in from the matching
        /// hour/minute groups.
        /// </summary>
        public List<ScheduleInterval> GetMotionDetectionScheduleFromCamera(CameraResponse response)
        {
            string tempString = response.BodyLinesStr.ToLower();
            Regex scheduleOnOff = new Regex("time(\\d)switch=(\\w+)");
            Regex scheduleIntervals =
                new Regex(@"time(\d+)\w+=(\d+)\stime\d+\w+=\s{0,1}(\d+)\stime\d+\w+=\s{0,1}(\d+)\s{0,1}time\d+\w+=\s{0,1}(\d+)");
            List<ScheduleInterval> intervals = new List<ScheduleInterval>();
            MatchCollection matches = scheduleOnOff.Matches(tempString);
            foreach (Match match in matches)
            {
                if (match.Groups.Count > 2)
                {
                    var days = Enum.GetValues(typeof(DayOfWeek));
                    ScheduleInterval interval = new ScheduleInterval(days);
                    interval.Index = Convert.ToInt32(match.Groups[1].Value);
                    // Only the value "open" marks a slot active; for example "time1switch=open"
                    // gives Index 1, IsActive true, and "time2switch=close" gives Index 2,
                    // inactive.
                    interval.IsActive = match.Groups[2].Value == "open";
                    intervals.Add(interval);
                }
            }

            // Needs four time keys separated by whitespace; for example "time1_bgnhour=8
            // time1_bgnminute=30 time1_endhour=17 time1_endminute=0" gives index 1, begin 8:30,
            // end 17:00.
            matches = scheduleIntervals.Matches(tempString);
            foreach (Match match in matches)
            {
                int index = Convert.ToInt32(match.Groups[1].Value);
                ScheduleInterval interval = ScheduleInterval.GetIntervalByIndex(intervals, index);
                // Times are placed on today's date; only the hour and minute come from the camera,
                // and seconds are zero.
                interval.BeginTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                        Convert.ToInt32(match.Groups[2].Value),
                                                        Convert.ToInt32(match.Groups[3].Value), 0);
                interval.EndTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                                                        Convert.ToInt32(match.Groups[4].Value),
                                                        Convert.ToInt32(match.Groups[5].Value), 0);
            }

            return intervals;
        }

        /// <summary>
        /// Sends the definitions to the camera as one motion_cgi set request: the area parameters
        /// come first, then the schedule parameters, appended to the base request text.
        /// </summary>
        internal void SaveMotionDetectionParamsToCamera(List<ThresholdDefinition> definitionList)
        {
            try
            {
                string cameraUrl = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}",
                                                Camera.IpAddPort,
                                                "motion_cgi",
                                                "set",
                                                Camera.conString.login,
                                                Camera.conString.password,
                                                Camera.conString.channel);
                string inputParams = GetStrFromArea(definitionList);
                inputParams += GetStrFromSchedule(definitionList);

                HttpSource.SendRequestOverSocket(cameraUrl + inputParams, this.Camera.conString, false);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Failures are rethrown as a parameter-set exception; the finally block still
                // clears isSaveInProgress.
                throw new CameraParamsSetException(connectionParameters, "MotionDetectionsParams", ex);
            }
            finally
            {
                isSaveInProgress = false;
            }
        }

        /// <summary>
        /// Serialises each definition as MotionSwitch, the first area's Sensitivity, and exactly
        /// four DetectArea slots. For example, one enabled area at (10,20) sized 100×50 gives
        /// "&amp;MotionSwitch=open&amp;Sensitivity=…&amp;DetectArea1_x=10&amp;DetectArea1_y=20&amp;DetectArea1_w=100&amp;DetectArea1_h=50"
        /// followed by slots 2–4 all set to 0.
        /// </summary>
        private string GetStrFromArea(List<ThresholdDefinition> definitionList)
        {
            string result = string.Empty;
            foreach (ThresholdDefinition definition in definitionList)
            {
                result += string.Format("&MotionSwitch={0}",
                                         definition.State == MotionDetectorState.Enable ? "open" : "close");
                if (definition.MonitoredAreas.Count > 0)
                {
                    result += string.Format("&Sensitivity={0}", definition.MonitoredAreas.First().Sensitivity);
                }
                // Always four slots: missing areas are padded with zeros, and areas beyond the
                // fourth are not sent.
                for (int i = 0; i < 4; i++)
                {
                    if (i < definition.MonitoredAreas.Count)
                    {
                        result += string.Format("&DetectArea{0}_x={1}", i+1, definition.MonitoredAreas[i].Bounds.Location.X);
                        result += string.Format("&DetectArea{0}_y={1}", i + 1, definition.MonitoredAreas[i].Bounds.Location.Y);
                        result += string.Format("&DetectArea{0}_w={1}", i + 1, definition.MonitoredAreas[i].Bounds.Width);
                        result += string.Format("&DetectArea{0}_h={1}", i + 1, definition.MonitoredAreas[i].Bounds.Height);
                    }
                    else
                    {
                        result += string.Format("&DetectArea{0}_x={1}", i + 1, 0);
                        result += string.Format("&DetectArea{0}_y={1}", i + 1, 0);
                        result += string.Format("&DetectArea{0}_w={1}", i + 1, 0);
                        result += string.Format("&DetectArea{0}_h={1}", i + 1, 0);
                    }
                }
                
            }
            return result;
        }

        /// <summary>
        /// Writes two schedule slots per definition, each fixed to run from 00:00 to 23:59. The
        /// switch is open only when State is Enable, so a Schedule state sends close.
        /// </summary>
        private string GetStrFromSchedule(List<ThresholdDefinition> definitionList)
        {
            string result = string.Empty;
            foreach (ThresholdDefinition definition in definitionList)
            {
                for (int i = 1; i < 3; i++)
                {
                    result += string.Format("&Time{0}Switch={1}", i, definition.State == MotionDetectorState.Enable ? "open" : "close");
                    result += string.Format("&Time{0}_BgnHour={1}", i, 0);
                    result += string.Format("&Time{0}_BgnMinute={1}", i, 0);
                    result += string.Format("&Time{0}_EndHour={1}", i, 23);
                    result += string.Format("&Time{0}_EndMinute={1}", i, 59);
                }
            }
            return result;
        }

        internal void SetMotionDetectorEnabled(bool enable)
        {}

        public void SetSensorDataEnabled(bool enable)
        {}

        /// <summary>
        /// Closes the stop event once and disposes the timer, which stops further WorkerThread
        /// ticks.
        /// </summary>
        public void Dispose()
        {
            if (stopEvent != null)
            {
                stopEvent.Close();
                stopEvent = null;
            }

            workThreadTimer.Dispose();
        }
        #endregion

        #region Events
        /// <summary>
        /// Backing delegate lists that WorkerThread invokes directly; the events below only add to
        /// and remove from them.
        /// </summary>
        protected MotionDetectionOnHandler motionDetectionOnHandlers = null;
        protected MotionDetectionOffHandler motionDetectionOffHandlers = null;
        protected MotionDetectorSignalGetHandler motionDetectorSignalGetHandlers = null;
        
        /// <summary>
        /// Removing before adding means a handler subscribed twice is kept once. Synchronized makes
        /// each accessor hold a lock on the instance while it changes the list.
        /// </summary>
        public event MotionDetectionOnHandler MotionDetectionOnHandlers
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.motionDetectionOnHandlers -= value;
                this.motionDetectionOnHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.motionDetectionOnHandlers -= value;
            }
        }
        
        public event MotionDetectionOffHandler MotionDetectionOffHandlers
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.motionDetectionOffHandlers -= value;
                this.motionDetectionOffHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.motionDetectionOffHandlers -= value;
            }
        }

        public event MotionDetectorSignalGetHandler MotionDetectorSignalGet
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.motionDetectorSignalGetHandlers -= value;
                this.motionDetectorSignalGetHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.motionDetectorSignalGetHandlers -= value;
            }
        }
        #endregion
    }

    /// <summary>
    /// One motion-detection configuration: its monitored areas, its on/off/schedule state, its
    /// schedule slots, and an isRaised flag that the listener updates as alarms change.
    /// </summary>
    public class ThresholdDefinition : ICloneable
    {
        #region Attributes

        private List<MonitoredArea> monitoredAreas = new List<MonitoredArea>();
        /// <summary>
        /// Set and cleared by MotionDetectorListener.WorkerThread for the first definition in its
        /// list as motion starts and stops.
        /// </summary>
        public bool isRaised;
        private MotionDetectorState state = MotionDetectorState.Disable;

        public bool isSheduleEnabled;
        /// <summary>
        /// Null until assigned, for example by GetMotionDetectionParamsFromCamera;
        /// IsSheduleIntervalEnable treats null as no active slot.
        /// </summary>
        public List<ScheduleInterval> ScheduleIntervals;

        /// <summary>
        /// Number of area slots the camera offers; the camera read sets it to 4.
        /// </summary>
        private int monitoredAreaMaxCount;

        #endregion

        #region Properties
        public List<MonitoredArea> MonitoredAreas
        {
            get { return monitoredAreas; }
        }

        /// <summary>
        /// True as soon as any schedule interval is active; false when the list is null or empty.
        /// </summary>
        public bool IsSheduleIntervalEnable
        {
            get
            {
                if (ScheduleIntervals != null)
                {
                    foreach (ScheduleInterval interval in ScheduleIntervals)
                    {
                        if (interval.IsActive)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public int MonitoredAreaMaxCount
        {
            get { return monitoredAreaMaxCount; }
            set { monitoredAreaMaxCount = value; }
        }

        #endregion Properties
        /// <summary>
        /// The setter tests the state held before the assignment, then stores the new value.
        /// </summary>
        public MotionDetectorState State
        {
            get { return state; }
            set
            {
                if (state == MotionDetectorState.Schedule)
                {
                    isSheduleEnabled = true;
                }
                state = value;
            }
        }

        /// <summary>
        /// Copies the scalar fields and clones each monitored area, so editing the copy's areas
        /// leaves the original's areas unchanged.
        /// </summary>
        public object Clone()
        {
            ThresholdDefinition definition = new ThresholdDefinition();
            definition.state = this.state;
            definition.isRaised = this.isRaised;
            definition.isSheduleEnabled = this.isSheduleEnabled;
            definition.monitoredAreaMaxCount = this.monitoredAreaMaxCount;
            for (int i = 0; i < this.monitoredAreas.Count; i++)
            {
                definition.monitoredAreas.Add((MonitoredArea)this.monitoredAreas[i].Clone());
            }
            return definition;
        }
    }

    /// <summary>
    /// One parsed alarm entry: which channel, which alarm kind, and whether it is active, inactive
    /// or disabled.
    /// </summary>
    public struct MotionString
    {
        public int channel;
        public AlarmType type;
        public AlarmState state;
        public MotionString(int channelIndex, AlarmType alarmType, AlarmState detectiorState)
        {
            this.channel = channelIndex;
            this.type = alarmType;
            this.state = detectiorState;
        }
    }
}
