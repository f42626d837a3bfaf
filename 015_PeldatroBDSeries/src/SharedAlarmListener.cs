using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.CameraStream;
using Peldatro.MotionDetection;
using Peldatro.WebSourceView;
using Schedule;
using VideoSource;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// State an event line of the camera reports: Start while triggered, Stop when released,
    /// Undefined when the line says nothing about it.
    /// </summary>
    public enum AlarmState
    {
        Undefined,
        Start,
        Stop
    }

    /// <summary>
    /// An input (sensor) event of one detector as read from the camera's event stream.
    /// </summary>
    public class AlarmString
    {
        public uint Channel { get; set; }
        public int Detector { get; set; }
        public AlarmState State { get; set; }

        public AlarmString(uint channel, int detector, AlarmState state)
        {
            Channel = channel;
            Detector = detector;
            State = state;
        }
    }

    /// <summary>
    /// A motion event of one detector, with the motion level the camera measured.
    /// </summary>
    public class MotionString : AlarmString
    {
        public int Level { get; set; }

        public MotionString(uint channel, int detector, int level, AlarmState state)
            : base(channel, detector, state)
        {
            Level = level;
        }
    }

    /// <summary>
    /// Alarm listener of a camera with one motion detector: reads the camera's event monitor
    /// (eventdata.cgi, one line an event: "Motion:Level=L;Triggered=0|1", "IO:Status=S;"),
    /// raises AlarmOn/AlarmOff with an AlarmStatusOutput when a detector or the inputs change
    /// and MotionDetectorSignalGet with the motion level of every line. Motion outside the
    /// detector's schedule counts as stopped. Cameras on one device share one listener; Port is the
    /// alarm port it was made for.
    /// </summary>
    public class SharedAlarmListener : AlarmListener, IBDSharedAlarmListener
    {
        /// <summary>
        /// Seconds between two checks of the schedules.
        /// </summary>
        protected const double intervalCheckSchedules = 10;

        private static readonly Regex motionRegex = new Regex(@"Motion:Level=(\d+);Triggered=(\d)");
        private static readonly Regex sensorRegex = new Regex("IO:Status=(.+);");

        protected readonly object scheduleLock = new object();
        protected List<ScheduleTask[]> motionDetectionSchedule;
        protected DateTime lastTimeCheckSchedules = DateTime.MinValue;

        private readonly ushort port;
        private readonly HashSet<int> raisedDetectors = new HashSet<int>();
        private int raisedSensor = -1;

        public event AlarmEventHandler AlarmOn;
        public event AlarmEventHandler AlarmOff;
        public event AlarmEventHandler MotionDetectorSignalGet;

        public SharedAlarmListener(ConString conString, ushort port)
            : base(conString)
        {
            this.port = port;
        }

        public ushort Port
        {
            get { return port; }
        }

        public bool IsDetectionRaised
        {
            get { lock (raisedDetectors) return raisedDetectors.Count > 0; }
        }

        public bool IsSensorRaised
        {
            get { return raisedSensor >= 0; }
        }

        public List<ScheduleTask[]> MotionDetectionSchedule
        {
            get { lock (scheduleLock) return motionDetectionSchedule; }
            set
            {
                lock (scheduleLock)
                {
                    motionDetectionSchedule = value;
                    lastTimeCheckSchedules = DateTime.MinValue;
                }
            }
        }

        protected override void WorkerThread()
        {
            while (isRunning)
            {
                HttpWebRequest request = null;
                try
                {
                    request = HttpSource.GetWebRequest("http://" + conString.ip + ":" + conString.port
                        + "/cgi-bin/admin/eventdata.cgi?action=monitor&group=Motion,IO,&MotionParam=Triggered,Level", conString, true, true);
                    using (var reader = new StreamReader(request.GetResponse().GetResponseStream(), Encoding.UTF8))
                    {
                        bool isScheduled = true;
                        string line;
                        while (isRunning && (line = reader.ReadLine()) != null)
                        {
                            lock (scheduleLock)
                            {
                                if ((DateTime.Now - lastTimeCheckSchedules).TotalSeconds > intervalCheckSchedules)
                                {
                                    isScheduled = motionDetectionSchedule == null || motionDetectionSchedule.Count == 0 || motionDetectionSchedule[0] == null
                                        || IsFoundSchedule(motionDetectionSchedule[0], DateTime.Now);
                                    lastTimeCheckSchedules = DateTime.Now;
                                }
                            }

                            var motion = new MotionString(conString.channel, -1, 0, AlarmState.Undefined);
                            Match match = motionRegex.Match(line);
                            if (match.Success)
                            {
                                motion.Detector = 0;
                                motion.Level = Convert.ToInt32(match.Groups[1].Value);
                                motion.State = match.Groups[2].Value == "1" && isScheduled ? AlarmState.Start : AlarmState.Stop;
                                RaiseMotionAlarm(motion);
                            }
                            match = sensorRegex.Match(line);
                            RaiseSensorAlarm(ParseSensorData(match.Success ? match.Groups[1].Value.Select(c => (byte)c).ToArray() : null));

                            OnMotionDetectorSignalGet(new MotionDetectorPacket { Level = motion.Level });
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    if (IsAllowedToPublishException(ex))
                        ExceptionManager.Publish(new CameraMotionDetectionSignalReceivingException(conString, ex));
                    if (ex is WebException && isRunning)
                        Thread.Sleep(2500);
                }
                finally
                {
                    if (request != null)
                        request.Abort();
                    ClearAlarmStatus();
                }
            }
        }

        /// <summary>
        /// True when the moment falls in a used task of the schedule.
        /// </summary>
        protected bool IsFoundSchedule(ScheduleTask[] schedule, DateTime time)
        {
            return ScheduleTask.FindFirstSheduleTask(time, schedule) != null;
        }

        /// <summary>
        /// The inputs' state from the IO status characters ('1' = active): Start with the first
        /// active input as detector, Stop when none is; Undefined without a status.
        /// </summary>
        protected AlarmString ParseSensorData(byte[] status)
        {
            if (status == null)
                return new AlarmString(conString.channel, -1, AlarmState.Undefined);
            int active = Array.IndexOf(status, (byte)'1');
            return new AlarmString(conString.channel, active, active >= 0 ? AlarmState.Start : AlarmState.Stop);
        }

        protected void RaiseMotionAlarm(MotionString motion)
        {
            bool changed;
            lock (raisedDetectors)
            {
                changed = motion.State == AlarmState.Start ? raisedDetectors.Add(motion.Detector)
                    : motion.State == AlarmState.Stop && raisedDetectors.Remove(motion.Detector);
            }
            if (changed)
                Raise(motion.State == AlarmState.Start, new AlarmStatusOutput { StatusMotionAlarm = motion.State == AlarmState.Start ? 1 : 2, DetectorId = motion.Detector });
        }

        protected void RaiseSensorAlarm(AlarmString sensor)
        {
            if (sensor.State == AlarmState.Start && raisedSensor < 0)
            {
                raisedSensor = sensor.Detector;
                Raise(true, new AlarmStatusOutput { StatusSensorAlarm = 1, DetectorId = sensor.Detector });
            }
            else if (sensor.State == AlarmState.Stop && raisedSensor >= 0)
            {
                int detector = raisedSensor;
                raisedSensor = -1;
                Raise(false, new AlarmStatusOutput { StatusSensorAlarm = 2, DetectorId = detector });
            }
        }

        protected void OnMotionDetectorSignalGet(MotionDetectorPacket packet)
        {
            var handler = MotionDetectorSignalGet;
            if (handler != null)
                handler(this, packet);
        }

        /// <summary>
        /// Releases every raised alarm, so none stays on while the stream is reconnected.
        /// </summary>
        protected virtual void ClearAlarmStatus()
        {
            int[] detectors;
            lock (raisedDetectors)
                detectors = raisedDetectors.ToArray();
            foreach (int detector in detectors)
                RaiseMotionAlarm(new MotionString(conString.channel, detector, 0, AlarmState.Stop));
            RaiseSensorAlarm(new AlarmString(conString.channel, -1, AlarmState.Stop));
        }

        private void Raise(bool isOn, AlarmStatusOutput status)
        {
            var handler = isOn ? AlarmOn : AlarmOff;
            if (handler != null)
                handler(this, status);
        }
    }

    /// <summary>
    /// Listener of a camera with neither detector nor input on: it takes the alarm port and
    /// raises nothing, so connecting and disconnecting alarms stay the same for every camera.
    /// </summary>
    public class SharedAlarmListenerEmpty : IBDSharedAlarmListener
    {
        private readonly ushort port;

        public event AlarmEventHandler AlarmOn { add { } remove { } }
        public event AlarmEventHandler AlarmOff { add { } remove { } }
        public event AlarmEventHandler MotionDetectorSignalGet { add { } remove { } }

        public SharedAlarmListenerEmpty(ushort port)
        {
            this.port = port;
        }

        public ushort Port
        {
            get { return port; }
        }

        public bool IsDetectionRaised
        {
            get { return false; }
        }

        public bool IsSensorRaised
        {
            get { return false; }
        }

        public List<ScheduleTask[]> MotionDetectionSchedule { get; set; }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }
}
