/*
 * Reads and writes a camera's motion-detection setup over HTTP through one CGI endpoint, using
 * action=get to fill a MotionDetectorConfig and action=set to push one back. The get path turns
 * the plain-text reply into a lowercase key/value table. From that table it builds up to four
 * rectangular areas, one daily time window and a sensitivity read from slot 0 that every area
 * shares. The set path flattens the same model into query parameters, one group per area slot. The
 * alarm delay is never sent to the device: it is kept in ProgramMotionDetectionDelay, which the
 * get path copies into every area it builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using Peldatro.Camera;
using Peldatro.MotionDetection;
using Peldatro.WebSourceView;
using Schedule;
using VideoSource;

namespace b900Cam.API
{
    public class MotionDetectorFunctionsAPIFW3 : MotionDetectorFunctionsBase
    {
        public override MotionDetectorConfig GetMotionDetectorConfig()
        {
            // Declared outside the try so the catch block can abort a half-finished request and
            // pass it whatever response was received.
            HttpWebRequest request = null;
            CameraResponse response = null;
            var config = new MotionDetectorConfig();
            try
            {
                //http://ip/cgi-bin/motion_cgi?action=get&user=admin&pwd=admin&channel=0
                string cmd = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}",
                    ConnectionString.HttpHost, "motion_cgi", "get", ConnectionString.login,
                    ConnectionString.password, ConnectionString.channel);
                request = HttpSource.GetWebRequest(cmd, ConnectionString, NetworkTimeouts);
                response = new CameraResponse(request, null, 0);
                // A 200 status is not enough: the raw body, checked before lowercasing, must also
                // lack the failure text. The exception thrown here is caught by the general catch
                // below and wrapped again.
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                {
                    throw new CameraParamsReceptionException(ConnectionString, "Getting fail", "");
                }
                // Each match is one word=word pair, so a value containing characters outside
                // letters, digits and underscore is cut at the first such character. The body is
                // lowercased first so that mixed-case device keys match the lowercase lookups
                // below.
                var regex = new Regex(@"(\w+)=(\w+)");
                var matches = regex.Matches(response.BodyLinesStr.ToLower());
                var hash = new Hashtable();
                foreach (Match m in matches)
                {
                    var header = m.Groups[1].Value.ToString();
                    var content = m.Groups[2].Value.ToString();
                    // Hashtable.Add throws on a repeated key, so a reply that names the same
                    // parameter twice fails the whole read through the general catch.
                    hash.Add(header, content);
                }
                // The slot count and the grid are fixed here instead of being read from the reply.
                // The grid takes its rows from the height and its columns from the width of
                // MaxVideoResolution.
                config.MonitoredAreaMaxCount = 4;
                config.MonitoredRowCount = MaxVideoResolution.Height;
                config.MonitoredColumnCount = MaxVideoResolution.Width;
                config.ScheduleOnOff = true;
                config.IsScheduleEnabled = true;
                config.IsThresholdEnabled = false;
                config.IsSensitivityShared = true;
                config.IsAlarmDelayShared = true;
                config.IsAreaIntersectPossible = false;
                var key = string.Empty;
                int sensitivity = 0;
                // Hours and minutes are added onto a fixed base day, so only the time of day
                // carries meaning. For example, bgnhour=8 and bgnminute=30 give 08:30, whatever
                // the order of the two additions. Missing keys leave midnight.
                var start = new DateTime(2000, 1, 1);
                var end = new DateTime(2000, 1, 1);
                var scheduleTask = false;
                key = "motionswitch";
                // Compared after lowercasing, so any casing of open turns the detector on. A
                // missing key leaves the config's default.
                if (hash.Contains(key)) config.IsDetectorOn = hash[key].ToString() == "open";
                key = "sensitivity0";
                // Only slot 0's sensitivity is read, and it is later given to every area, matching
                // IsSensitivityShared. A non-numeric value makes Convert.ToInt32 throw, which
                // fails the read.
                if (hash.Contains(key)) sensitivity = System.Convert.ToInt32(hash[key].ToString());
                key = "time1_bgnminute";
                if (hash.Contains(key)) start = start.AddMinutes(System.Convert.ToInt32(hash[key].ToString()));
                key = "time1_bgnhour";
                if (hash.Contains(key)) start = start.AddHours(System.Convert.ToInt32(hash[key].ToString()));
                key = "time1_endminute";
                if (hash.Contains(key)) end = end.AddMinutes(System.Convert.ToInt32(hash[key].ToString()));
                key = "time1_endhour";
                if (hash.Contains(key)) end = end.AddHours(System.Convert.ToInt32(hash[key].ToString()));
                key = "time1switch";
                if (hash.Contains(key)) scheduleTask = hash[key].ToString() == "open";
                // The single daily window is stored under key 7, which is also the only key
                // SetMotionDetectorConfig looks for.
                config.WeeklySchedule = new Dictionary<int, ScheduleTask>(1);
                config.WeeklySchedule[7] = new ScheduleTask(7, start, end) {IsUsed = scheduleTask};
                for (int i = 0; i < config.MonitoredAreaMaxCount; i++)
                {
                    var rect = new Rectangle();
                    key = string.Format("detectarea{0}_x", i);
                    if (hash.Contains(key)) rect.X = System.Convert.ToInt32(hash[key].ToString());
                    key = string.Format("detectarea{0}_y", i);
                    if (hash.Contains(key)) rect.Y = System.Convert.ToInt32(hash[key].ToString());
                    key = string.Format("detectarea{0}_w", i);
                    if (hash.Contains(key)) rect.Width = System.Convert.ToInt32(hash[key].ToString());
                    key = string.Format("detectarea{0}_h", i);
                    if (hash.Contains(key)) rect.Height = System.Convert.ToInt32(hash[key].ToString());
                    // Slots with zero width or height count as unused and are skipped, so the list
                    // is compacted. If only slots 0 and 2 are set, slot 2 becomes list index 1,
                    // and a later save writes it back as slot 1.
                    if (rect.Height != 0 && rect.Width != 0)
                    {
                        var area = new MonitoredArea();
                        area.Bounds = rect;
                        area.IsEnabled = true;
                        // The delay is not read from the device. Every area gets the value stored
                        // by the last successful save.
                        area.AlarmDelay = ProgramMotionDetectionDelay;
                        area.SensitivityMax = 100;
                        area.SensitivityMin = 0;
                        area.Sensitivity = sensitivity;
                        config.MonitoredAreas.Add(area);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Rethrown unchanged so that a thread abort is not turned into a camera exception.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, including the status check above, aborts the request with
                // whatever response exists and is rethrown as a reception exception carrying the
                // cause.
                if (request != null) request.Abort(response);
                throw new CameraParamsReceptionException(ConnectionString, "GetMotionDetectorConfig", e, "");
            }
            return config;
        }
        public override void SetMotionDetectorConfig(MotionDetectorConfig value)
        {
            if (value == null) throw new ArgumentNullException("value");
            HttpWebRequest request = null;
            CameraResponse response = null;
            try
            {
                //http://ip/cgi-bin/motion_cgi?action=set&user=admin&pwd=admin&channel=0
                string cmd = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}",
                    ConnectionString.HttpHost, "motion_cgi", "set", ConnectionString.login,
                    ConnectionString.password, ConnectionString.channel);
                // Parameter names are sent in mixed case, while the get path matches them in
                // lowercase.
                cmd += string.Format("&MotionSwitch={0}", value.IsDetectorOn ? "open" : "close");
                var scheduleTask = new ScheduleTask();
                // If key 7 is missing, a newly constructed ScheduleTask supplies the switch and
                // the times.
                if (value.WeeklySchedule.ContainsKey(7)) scheduleTask = value.WeeklySchedule[7];
                cmd += string.Format("&Time1Switch={0}", scheduleTask.IsUsed ? "open" : "close");
                // Only hour and minute are sent, so the date part of StartTime and EndTime is
                // dropped.
                cmd += string.Format("&Time1_BgnHour={0}", scheduleTask.StartTime.Hour);
                cmd += string.Format("&Time1_BgnMinute={0}", scheduleTask.StartTime.Minute);
                cmd += string.Format("&Time1_EndHour={0}", scheduleTask.EndTime.Hour);
                cmd += string.Format("&Time1_EndMinute={0}", scheduleTask.EndTime.Minute);
                // Running maximum of the sensitivities written so far, used to fill the slots that
                // have no area.
                int sensitivityMax = 0;
                // Every slot up to MonitoredAreaMaxCount is written, so slots beyond the supplied
                // areas go out as zero-size rectangles, which the get path then treats as unused.
                for (int i = 0; i < value.MonitoredAreaMaxCount; i++)
                {
                    if (i < value.MonitoredAreas.Count)
                    {
                        MonitoredArea area = value.MonitoredAreas[i];
                        cmd += string.Format("&DetectArea{0}_x={1}", i, area.Bounds.X);
                        cmd += string.Format("&DetectArea{0}_y={1}", i, area.Bounds.Y);
                        cmd += string.Format("&DetectArea{0}_w={1}", i, area.Bounds.Width);
                        cmd += string.Format("&DetectArea{0}_h={1}", i, area.Bounds.Height);
                        cmd += string.Format("&Sensitivity{0}={1}", i, area.Sensitivity);
                        sensitivityMax = Math.Max(area.Sensitivity, sensitivityMax);
                    }
                    else
                    {
                        cmd += string.Format("&DetectArea{0}_x={1}", i, 0);
                        cmd += string.Format("&DetectArea{0}_y={1}", i, 0);
                        cmd += string.Format("&DetectArea{0}_w={1}", i, 0);
                        cmd += string.Format("&DetectArea{0}_h={1}", i, 0);
                        // Empty slots take the highest sensitivity seen so far. For areas at 40
                        // and 70 the four slots get 40, 70, 70 and 70, and with no areas at all
                        // every slot gets 0.
                        cmd += string.Format("&Sensitivity{0}={1}", i, sensitivityMax);
                    }
                }
                request = HttpSource.GetWebRequest(cmd, ConnectionString, NetworkTimeouts);
                response = new CameraResponse(request, null, 0);
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                {
                    throw new CameraParamsSetException(ConnectionString, "Saving fail");
                }
                // The delay is stored only after the device accepted the save, and only the first
                // area's value is kept, since the delay is shared. With no areas the stored delay
                // is left unchanged.
                if (value.MonitoredAreas.Count > 0)
                {
                    ProgramMotionDetectionDelay = (ushort)value.MonitoredAreas[0].AlarmDelay;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                // A failed send aborts the request and surfaces as a set exception carrying the
                // cause. ProgramMotionDetectionDelay keeps its old value in that case.
                if (request != null) request.Abort(response);
                throw new CameraParamsSetException(ConnectionString, "SetMotionDetectorConfig", e);
            }
        }
    }
}
