/*
 * Reads and writes a camera's motion-detection setup through its motion CGI, translating between
 * the camera's key=value text and a MotionDetectorConfig. GetMotionDetectorConfig fetches with
 * action get and parses every pair into a lowercase table. It then fills fixed capabilities and
 * builds one schedule task and up to four areas. SetMotionDetectorConfig turns the same keys back
 * into a set query. Connection data, timeouts and the alarm delay come from the base class. The
 * delay is never sent to the camera: a successful set stores it in ProgramMotionDetectionDelay,
 * and the next get applies it to every area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Collections;
using System.Threading;
using Peldatro.Camera;
using Peldatro.MotionDetection;
using Schedule;
using Peldatro.WebSourceView;
using VideoSource;

namespace b900Cam.API
{
    public class MotionDetectorFunctionsAPI: MotionDetectorFunctionsBase
    {
        #region Public Methods
        public override MotionDetectorConfig GetMotionDetectorConfig()
        {
            HttpWebRequest request = null;
            CameraResponse response = null;
            MotionDetectorConfig configuration = new MotionDetectorConfig();

            try
            {


                // Credentials and channel travel in the query string; SetMotionDetectorConfig
                // builds the same base address with action=set.
                string address = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}",
                    ConnectionString.HttpHost, "motion_cgi", "get", ConnectionString.login, ConnectionString.password, ConnectionString.channel);

                request = HttpSource.GetWebRequest(address, ConnectionString, NetworkTimeouts, true, true);

                response = new CameraResponse(request, null, +0, true);

                // A 200 status alone is not enough, because the camera can report failure in the
                // body text, so both are checked; the exception thrown here is caught below and
                // wrapped again.
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    throw new CameraParamsReceptionException(ConnectionString, "Getting fail");

                string data = response.BodyLinesStr;

                // Only runs of word characters are captured, so a value holding other characters
                // yields just part of it or no pair at all. The body is lowercased first, which is
                // why every later key and every "open" comparison is lowercase.
                Regex rx = new Regex("(\\w+)=(\\w+)");
                MatchCollection matches = rx.Matches(data.ToLower());
                Hashtable table = new Hashtable();
                foreach (Match match in matches)
                {
                    string property = match.Groups[1].Value.ToString();
                    string value = match.Groups[2].Value.ToString();
                    // Hashtable.Add throws on a repeated key, so a body naming the same property
                    // twice ends in the wrapped CameraParamsReceptionException.
                    table.Add(property, value);
                }
                // These capabilities are fixed, not read from the camera: four areas on a 704 by
                // 576 grid, one sensitivity and one delay shared by all areas, and no overlapping
                // areas.
                configuration.MonitoredAreaMaxCount = 4;
                configuration.MonitoredRowCount = 576;
                configuration.MonitoredColumnCount = 704;
                configuration.ScheduleOnOff = true;
                configuration.IsScheduleEnabled = true;
                configuration.IsThresholdEnabled = false;
                configuration.IsSensitivityShared = true;
                configuration.IsAlarmDelayShared = true;
                configuration.IsAreaIntersectPossible = false;



                string propertyString = string.Empty;
                // These are the defaults when a key is absent: sensitivity 1 and a midnight start
                // and end on a fixed base date, of which the setter uses only the time of day.
                int sensitivitiy = 1;
                DateTime startTime = new DateTime(2000, 1, 1);
                DateTime endTime = new DateTime(2000, 1, 1);

                bool _switch = false;

                //switch
                propertyString = "motionswitch";
                if (table.Contains(propertyString))
                    configuration.IsDetectorOn = ((string)table[propertyString]).ToString() == "open" ? true : false;
                                
                //sensitivity
                propertyString = "sensitivity";
                if (table.Contains(propertyString))
                    sensitivitiy = (Convert.ToInt32(((string)table[propertyString]).ToString()) - 1) * 25;
                //start time
                propertyString = "time1_bgnminute";
                // Minutes and hours are added to the base date separately, so bgnhour 8 and
                // bgnminute 30 give 08:30 in either order.
                if (table.Contains(propertyString))
                    startTime = startTime.AddMinutes(Convert.ToInt32(((string)table[propertyString]).ToString()));
                propertyString = "time1_bgnhour";
                if (table.Contains(propertyString))
                    startTime = startTime.AddHours(Convert.ToInt32(((string)table[propertyString]).ToString()));
                // end time 
                propertyString = "time1_endminute";
                if (table.Contains(propertyString))
                    endTime = endTime.AddMinutes(Convert.ToInt32(((string)table[propertyString]).ToString()));
                propertyString = "time1_endhour";
                if (table.Contains(propertyString))
                    endTime = endTime.AddHours(Convert.ToInt32(((string)table[propertyString]).ToString()));
                propertyString = "time1switch";
                if (table.Contains(propertyString))
                    _switch =  ((string)table[propertyString]).ToString() == "open";
                // Only one daily window exists, and it is stored under key 7, the same key
                // SetMotionDetectorConfig reads.
                configuration.WeeklySchedule = new Dictionary<int, ScheduleTask>(1);
                configuration.WeeklySchedule[7] = new ScheduleTask(7, startTime, endTime) { IsUsed = _switch };

                // Areas are numbered 0 to 3 in the keys, matching the slot indices the setter
                // writes.
                for (int id = 0; id < configuration.MonitoredAreaMaxCount; id++)
                {
                    Rectangle bounds = new Rectangle();

                    // x
                    propertyString = string.Format("detectarea{0}_x", id);
                    if (table.Contains(propertyString))
                        bounds.X = Convert.ToInt32(((string)table[propertyString]).ToString());
                    
                    // y
                    propertyString = string.Format("detectarea{0}_y", id);
                    if (table.Contains(propertyString))
                        bounds.Y = Convert.ToInt32(((string)table[propertyString]).ToString());

                    // w
                    propertyString = string.Format("detectarea{0}_w", id);
                    if (table.Contains(propertyString))
                        bounds.Width = Convert.ToInt32(((string)table[propertyString]).ToString());

                    // h
                    propertyString = string.Format("detectarea{0}_h", id);
                    if (table.Contains(propertyString))
                        bounds.Height = Convert.ToInt32(((string)table[propertyString]).ToString());

                    // Slots with zero width or height count as unused, which is how the setter
                    // clears an area. They are dropped, so the list keeps only real areas, in slot
                    // order.
                    if (bounds.Height != 0 && bounds.Width != 0)
                    {                        
                        // сreate new area
                        var newArea = new MonitoredArea();
                        // set bounds
                        newArea.Bounds = bounds;
                        // turn on
                        newArea.IsEnabled = true;
                        // set delay
                        newArea.AlarmDelay = ProgramMotionDetectionDelay;
                        // set sensitivity
                        newArea.Sensitivity = sensitivitiy;
                        
                        // add new area to list
                        configuration.MonitoredAreas.Add(newArea);
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                // The pending request is aborted before the failure is wrapped with the method
                // name.
                if (request != null)
                    request.Abort(response);

                throw new CameraParamsReceptionException(ConnectionString, "GetMotionDetectorConfig", ex);
            }
            return configuration;
        }
        public override void SetMotionDetectorConfig(MotionDetectorConfig value)
        {
            if (null == value)
                throw new ArgumentNullException("value");

            HttpWebRequest request = null;
            CameraResponse response = null;

            try
            {
                //A> Addrerss
                string address = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}",
                    ConnectionString.HttpHost, "motion_cgi", "set", ConnectionString.login, ConnectionString.password, ConnectionString.channel);
                
                //B> MotionSwiitch
                address += string.Format("&MotionSwitch={0}", value.IsDetectorOn ? "open" : "close");

                // determine schedule
                var scheduleTask = new ScheduleTask();
                // Without a key 7 entry, a default ScheduleTask is sent, so its switch and times
                // come from that type's defaults.
                if (value.WeeklySchedule.ContainsKey(7))
                    scheduleTask = value.WeeklySchedule[7];

                // set switch
                address += string.Format("&Time1Switch={0}", scheduleTask.IsUsed ? "open" : "close");
                address += string.Format("&Time1_BgnHour={0}", scheduleTask.StartTime.Hour);
                address += string.Format("&Time1_BgnMinute={0}", scheduleTask.StartTime.Minute);
                address += string.Format("&Time1_EndHour={0}", scheduleTask.EndTime.Hour);
                address += string.Format("&Time1_EndMinute={0}", scheduleTask.EndTime.Minute);

                // Sensitivity starts at 1, the lowest camera level, and keeps the highest level
                // among the areas, because the camera stores one value for all of them. Areas at
                // 50 and 100 give max(3, 5) = 5. Math.Round rounds halves to even here, so 62.5
                // becomes 2.5, then 2, plus 1 gives 3.
                int sensitivity = 1;
                for (int columnIndex = 0; columnIndex < value.MonitoredAreaMaxCount; columnIndex++)
                {                   
                    // Every slot up to MonitoredAreaMaxCount is written. Slots past the supplied
                    // areas get zero bounds, so the camera clears areas removed from the list.
                    // Areas beyond MonitoredAreaMaxCount are not sent.
                    if (columnIndex < value.MonitoredAreas.Count)
                    {
                        Peldatro.MotionDetection.MonitoredArea area = value.MonitoredAreas[columnIndex];

                        address += string.Format("&DetectArea{0}_x={1}", columnIndex, area.Bounds.X);
                        address += string.Format("&DetectArea{0}_y={1}", columnIndex, area.Bounds.Y);
                        address += string.Format("&DetectArea{0}_w={1}", columnIndex, area.Bounds.Width);
                        address += string.Format("&DetectArea{0}_h={1}", columnIndex, area.Bounds.Height);
                        sensitivity = Math.Max((int)Math.Round(area.Sensitivity / 25f, 0) + 1, sensitivity);
                    }
                    else
                    {
                        address += string.Format("&DetectArea{0}_x={1}", columnIndex, 0);
                        address += string.Format("&DetectArea{0}_y={1}", columnIndex, 0);
                        address += string.Format("&DetectArea{0}_w={1}", columnIndex, 0);
                        address += string.Format("&DetectArea{0}_h={1}", columnIndex, 0);
                    }
                }
                address += string.Format("&Sensitivity={0}", sensitivity);

                request = HttpSource.GetWebRequest(address, ConnectionString, NetworkTimeouts, true, true);

                response = new CameraResponse(request, null, +0, true);

                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    throw new CameraParamsSetException(ConnectionString, "Saving fail");

                // The delay is stored only after the camera accepted the request, and only the
                // first area's delay is kept, since the next get applies one value to every area.
                if(value.MonitoredAreas.Count != 0)
                    ProgramMotionDetectionDelay = (ushort) value.MonitoredAreas[0].AlarmDelay;
            }            
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                if (request != null)
                    request.Abort(response);

                throw new CameraParamsSetException(ConnectionString, "SetMotionDetectorConfig", ex);
            }            
            
        }
        #endregion
    }
}
