/*
 * Reads a camera's HTTP event-monitor stream and turns each text line into motion and I/O sensor
 * alarms. WorkerThread builds an eventdata.cgi monitor URL that names one Motion group per
 * detector plus IO, then reads response lines until the stream ends or isRunning turns false, and
 * reconnects after ClearAlarmStatus. Each line goes through both parsers. Motion states are forced
 * to Stop for detectors whose schedule is inactive, with schedule status refreshed under
 * scheduleLock at most once per intervalCheckSchedules seconds.
 */
using System;
using System.Linq;
using System.Text;
using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;
using Peldatro.WebSourceView;
using Peldatro.MotionDetection;
using System.Windows.Forms;
using System.Threading;
using Peldatro.CameraStream;

namespace Peldatro.BDSeries
{
    class SharedAlarmListener_bw20120902NSA:SharedAlarmListener
    {
        /// <summary>
        /// Sizes both the schedule status array and the list of Motion groups requested. With zero,
        /// no Motion group is requested and no motion alarm can pass the range check in
        /// WorkerThread.
        /// </summary>
        protected ushort motionDetectorCount = 0;

        public SharedAlarmListener_bw20120902NSA(ConString conString, ushort port, ushort motionDetectorCount)
            : base(conString, port)
        {
            this.motionDetectorCount = motionDetectorCount;
        }

        /// <summary>
        /// Разобрать строку данных движения
        /// </summary>
        protected virtual MotionString ParseMotionDetectionData(string value)
        {
            // Detector -1, level 0 and Undefined are returned unchanged when the line does not
            // match, and detector -1 makes WorkerThread skip the motion alarm.
            MotionString motionString =
                new MotionString(conString.channel, -1, 0, AlarmState.Undefined);

            Match match = MotionValueRegex.Match(value);
            if (match.Length != 0)
            {
                int detector = 0;

                // The regex alternation fills groups 1-3 on the first branch and only group 4 on
                // the second. A missing number, as in "Motion:Level=5;Triggered=0", leaves
                // detector 0. Example: "Motion2:Level=35;Triggered=1" gives detector 2, level 35
                // and Start.
                if (match.Groups[1].Length != 0)
                    detector = Convert.ToInt32(match.Groups[1].Value);
                if (match.Groups[4].Length != 0)
                    detector = Convert.ToInt32(match.Groups[4].Value);

                motionString.Detector = detector;

                if (match.Groups[2].Length != 0)
                    motionString.Level = Convert.ToInt32(match.Groups[2].Value);

                if (match.Groups[3].Length != 0)
                {
                    // Any digit other than 1 or 0 leaves the state Undefined.
                    if (match.Groups[3].Value == "1")
                        motionString.State = AlarmState.Start;
                    else
                        if (match.Groups[3].Value == "0")
                            motionString.State = AlarmState.Stop;
                }
            }

            return motionString;
        }

        /// <summary>
        /// Разобрать строку данных датчика
        /// </summary>
        protected virtual AlarmString ParseSensorData(string value)
        {
            byte[] bytes = null;

            Match match = SensorValueRegex.Match(value);
            if (match.Length != 0)
            {
                // Only a status of exactly 14 characters is used. Each character becomes its
                // character code, so '1' becomes 49, not 1. Any other length, or no match, passes
                // null to the byte-array overload.
                if (match.Groups[1].Length == 14)
                {
                    string headerSensorStatus = match.Groups[1].Value;
                    bytes = headerSensorStatus.Select(x => Convert.ToByte(x)).ToArray();
                }
            }

            return ParseSensorData(bytes);
        }

        /// <summary>
        /// Рабочий поток
        /// </summary>
        protected override void WorkerThread()
        {
            while (isRunning)
            {
                try
                {
                    // Every detector starts out active, so alarms pass before the first schedule
                    // check.
                    bool[] schedulesStatus = new bool[motionDetectorCount];
                    for (int i = 0; i < schedulesStatus.Length; i++) schedulesStatus[i] = true;
                    string ip = conString.ip;
                    string port = conString.port.ToString();

                    string motionDetectors = "";
                    // With 3 detectors this gives "Motion,Motion1,Motion2".
                    for (int numDetector = 0; numDetector < motionDetectorCount; numDetector++)
                        if (numDetector == 0)
                            motionDetectors += "Motion";
                        else
                            motionDetectors += ",Motion" + numDetector.ToString();

                    string alarmsMonitorCgi = "http://" + ip + ":" + port + "/cgi-bin/admin/eventdata.cgi?action=monitor&group=" + motionDetectors + ",IO,&MotionParam=Triggered,Level";

                    HttpWebRequest request = null;

                    request = Peldatro.WebSourceView.HttpSource.GetWebRequest(alarmsMonitorCgi, conString, true, true);

                    WebResponse response = request.GetResponse();
                    Stream stream = response.GetResponseStream();
                    StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8);
                        try
                        {
                            while (isRunning)
                            {
                                lock (scheduleLock)
                                {
                                    if (motionDetectionSchedule != null)
                                    {
                                        // lastTimeCheckSchedules and intervalCheckSchedules are
                                        // shared fields, so the check is throttled across
                                        // reconnects as well.
                                        double intervalCheck = (DateTime.Now - lastTimeCheckSchedules).TotalSeconds;
                                        if (intervalCheck > intervalCheckSchedules)
                                        {
                                            for (int i = 0; i < schedulesStatus.Length; i++)
                                            {
                                                // A detector with no schedule entry, or with a null
                                                // entry, counts as always active.
                                                if (i >= motionDetectionSchedule.Count || motionDetectionSchedule[i] == null)
                                                    schedulesStatus[i] = true;
                                                else
                                                    schedulesStatus[i] = IsFoundSchedule(motionDetectionSchedule[i], DateTime.Now);
                                            }
                                            lastTimeCheckSchedules = DateTime.Now;
                                        }
                                    }
                                    else
                                    {
                                        // When there is no schedule at all, every detector is
                                        // active.
                                        for (int i = 0; i < schedulesStatus.Length; i++) schedulesStatus[i] = true;
                                    }
                                }

                                // ReadLine blocks until the camera sends a line. A null return
                                // means the stream has ended, and the loop exits so the outer
                                // loop reconnects.
                                string bufferString = sr.ReadLine();
                                if (bufferString == null)
                                    break;
                                if (bufferString != null)
                                {
                                    MotionString motion = null;
                                    AlarmString sensor = null;

                                    motion = ParseMotionDetectionData(bufferString);
                                    // This range check also filters out the default detector -1
                                    // from unmatched lines.
                                    if (motion.Detector >= 0 && motion.Detector < schedulesStatus.Length)
                                    {
                                        //контроль расписания
                                        if (schedulesStatus[motion.Detector] == false)
                                            motion.State = AlarmState.Stop;

                                        RaiseMotionAlarm(motion);
                                    }
                                    // Sensor parsing runs on every line, including motion lines.
                                    sensor = ParseSensorData(bufferString);
                                    RaiseSensorAlarm(sensor);

                                    // The signal is raised for every line; its level is 0 when the
                                    // line carried no motion level.
                                    MotionDetectorPacket packet = new MotionDetectorPacket();
                                    packet.Level = motion.Level;
                                    OnMotionDetectorSignalGet(packet);
                                }
                            }
                        }
                        finally
                        {
                            // Disposing the reader also disposes the response stream it wraps.
                            if (sr != null)
                                sr.Dispose();
                        }

                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    // The error is published with the connection details, and then the outer loop
                    // reconnects while isRunning is true.
                    ExceptionManager.Publish(new CameraMotionDetectionSignalReceivingException(conString, ex));
                }
                finally
                {
                    // Runs after every ended or failed connection, so no alarm stays active while
                    // disconnected.
                    ClearAlarmStatus();
                }
            }
        }

        /// <summary>
        /// The first branch captures detector, level and trigger digit. The second matches a bare
        /// "Motion" name with an optional number and captures only the detector.
        /// </summary>
        private static readonly Regex MotionValueRegex = new Regex("Motion(\\d+){0,1}:Level=(\\d+);Triggered=(\\d)|Motion(\\d+){0,1}");
        /// <summary>
        /// The greedy ".+" runs to the last semicolon on the line.
        /// </summary>
        private static readonly Regex SensorValueRegex = new Regex("IO:Status=(.+);");
    }
}
