/*
 * Watches a camera's HTTP input-monitor stream and turns input state changes into SensorOn and
 * SensorOff events. WorkerThread opens a request built from the sensor configuration and reads the
 * multipart response into a sliding buffer. It finds the boundary declared in the headers and
 * passes each "input<n>:<d>" or "IO<n>:<d>" token in a part to SensorDataProcess.
 * SensorDataProcess inverts states for normally closed inputs, tracks which inputs are raised, and
 * fires an event only when the combined state changes. When a connection ends or fails, the
 * request is aborted, the raised state is cleared and the loop reconnects until isRunning turns
 * false; failures are published at a limited rate.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Cache;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Peldatro.AudioFilter;
using log4net;
using Peldatro.Camera;
using Peldatro.MotionDetection;
using VideoSource;
using Peldatro.WebSourceView;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.IO;

namespace Peldatro.NSeries
{
    /// <summary>
    /// Listens for camera sensor input alarms.
    /// </summary>
    internal class SensorAlarmListener : AlarmListener
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SensorAlarmListener));
        /// <summary>
        /// Combined alarm state for all inputs. It is set when the first input goes to "1" and is
        /// cleared only when raisedInputs is empty or by ClearAlarmStatus.
        /// </summary>
        private bool isSensorRaised = false;
        /// <summary>
        /// Numbers of the inputs whose last reported state, after NormalClose inversion, was "1".
        /// Adding and removing are idempotent, so repeated messages for one input keep a single
        /// entry.
        /// </summary>
        private readonly HashSet<int> raisedInputs = new HashSet<int>();

        /// <summary>
        /// Object for synchronization access to local data <c>sensorConfig</c>.
        /// </summary>
        protected object sensorConfigLocker = new object();

        /// <summary>
        /// Last exception time.
        /// </summary>
        protected DateTime lastExceptionTime = DateTime.MinValue;

        /// <summary>
        /// Sensor configuration.
        /// </summary>
        private SensorConfig sensorConfig;

        /// <summary>
        /// Last exception.
        /// </summary>
        protected Exception lastException = null;

        /// <summary>
        /// Sensor on motion alarm on client side.
        /// </summary>
        private AlarmEventHandler sensorOn = null;

        /// <summary>
        /// Sensor off motion alarm on client side.
        /// </summary>
        private AlarmEventHandler sensorOff = null;

        /// <summary>
        /// Alarm occured after sensor went on.
        /// </summary>
        public event AlarmEventHandler SensorOn
        {
            // Synchronized locks on this listener instance, so concurrent subscribers change the
            // delegate one at a time.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Removing before adding means a handler subscribed twice is still invoked only
                // once; if it was not subscribed yet, the removal does nothing.
                sensorOn -= value;
                sensorOn += value;

                if (log.IsDebugEnabled)
                {
                    PublishLogFormat(
                        0,
                        Messages.Log_SubscribeToEvent,
                        "SensorOn",
                        value.Method.Name);
                }
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                sensorOn -= value;

                if (log.IsDebugEnabled)
                {
                    PublishLogFormat(
                        0,
                        Messages.Log_UnSubscribeToEvent,
                        "SensorOn",
                        value.Method.Name);
                }
            }
        }

        /// <summary>
        /// Alarm occured after sensor went off.
        /// </summary>
        public event AlarmEventHandler SensorOff
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Same remove-then-add pattern as SensorOn, keeping at most one copy of each
                // handler.
                sensorOff -= value;
                sensorOff += value;

                if (log.IsDebugEnabled)
                {
                    PublishLogFormat(
                        0,
                        Messages.Log_SubscribeToEvent,
                        "SensorOff",
                        value.Method.Name);
                }
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                sensorOff -= value;

                if (log.IsDebugEnabled)
                {
                    PublishLogFormat(
                        0,
                        Messages.Log_UnSubscribeToEvent,
                        "SensorOff",
                        value.Method.Name);
                }
            }
        }

        /// <summary>
        /// Determines if sensor alarm is raised or not.
        /// </summary>
        public bool IsSensorRaised
        {
            // Read without sensorConfigLocker; the value is written by SensorDataProcess and
            // ClearAlarmStatus on the worker thread.
            get { return isSensorRaised; }
        }

        /// <summary>
        /// Sensor configuration.
        /// </summary>
        public SensorConfig SensorConfig
        {
            // This lock pairs with the one WorkerThread holds while calling SensorDataProcess, so
            // a replacement configuration takes effect between batches of matches, not in the
            // middle of one.
            get { lock (sensorConfigLocker) { return sensorConfig; } }
            set { lock (sensorConfigLocker) { sensorConfig = value; } }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SensorAlarmListener"/> class.
        /// </summary>
        /// <param name="conString">Connection parameter string in format host[:port].</param>
        /// <param name="sensorConfig">Sensor configuration structure.</param>
        public SensorAlarmListener(ConString conString, SensorConfig sensorConfig)
            : base(conString)
        {
            // Rejected here because SensorDataProcess and WorkerThread dereference the
            // configuration without their own null checks.
            if (sensorConfig == null)
            {
                throw new ArgumentNullException("sensorConfig");
            }

            this.sensorConfig = sensorConfig;
        }

        /// <summary>
        /// Sensor alarm message processing.
        /// </summary>
        /// <param name="inputNum">Sensor number.</param>
        /// <param name="inputState">Sensor state.</param>
        /// <param name="alarmStatus">Alarm status.</param>
        protected virtual void SensorDataProcess(
            string inputNum,
            string inputState,
            ALARM_STATUS_OUTPUT alarmStatus)
        {
            try
            {
                // Inputs are numbered from 1 in the stream and indexed from 0 in the
                // configuration, so "3" reads Inputs[2]. A non-numeric value or a number outside
                // the array throws, and the outer catch publishes it.
                int sensorNumber = Convert.ToInt32(inputNum);
                if (sensorConfig.Inputs[sensorNumber - 1].State == SensorState.NormalClose)
                {
                    // For a normally closed input the reported state is inverted, so a raw "0"
                    // counts as raised and a raw "1" as released. Any other digit is left
                    // unchanged, neither adds nor removes the input, and fires no event.
                    inputState = (inputState == "0") ? "1" : "0";
                }

                // Events fire only on a change of state, so repeated "1" messages raise SensorOn
                // once. The one flag is shared by all inputs: if input 1 is already raised, input
                // 2 going to "1" raises nothing, and SensorOff waits until every raised input
                // reports "0".
                if (inputState == "1")
                    raisedInputs.Add(sensorNumber);
                else if (inputState == "0")
                    raisedInputs.Remove(sensorNumber);

                if (inputState == "1" && !isSensorRaised)
                {
                    isSensorRaised = true;

                    // 1 marks the record as sensor-on; the off branch below uses 2.
                    alarmStatus.statusSensorAlarm = 1;
                    alarmStatus.SensorAlarmRec = new byte[] { 1 };

                    try
                    {
                        // The delegate is copied to a local first, so a handler removed on another
                        // thread between the null check and the call cannot leave a null to
                        // invoke.
                        AlarmEventHandler tempSensorOn = sensorOn;
                        if (tempSensorOn != null)
                        {
                            tempSensorOn(this, alarmStatus);
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // To avoid exception PublishException. It must be rethrown.
                    }
                    catch (Exception exception)
                    {
                        // Wrapping the subscriber's exception lets the outer catch publish it as a
                        // SensorDataProcessingException instead of letting it reach WorkerThread,
                        // so one failing handler does not drop the connection.
                        throw new OnAlarmProcessingException(conString, exception);
                    }
                }

                // Trace: inputs 1 and 2 both at "1" leave raisedInputs as {1,2}. Input 1 at "0"
                // leaves {2}, so nothing fires. Input 2 at "0" empties the set, and SensorOff
                // fires once.
                if (inputState == "0" && isSensorRaised && raisedInputs.Count == 0)
                {
                    isSensorRaised = false;

                    alarmStatus.statusSensorAlarm = 2;
                    alarmStatus.SensorAlarmRec = new byte[] { 2 };

                    try
                    {
                        AlarmEventHandler tempSensorOff = sensorOff;
                        if (tempSensorOff != null)
                        {
                            tempSensorOff(this, alarmStatus);
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // To avoid exception PublishException. It must be rethrown.
                    }
                    catch (Exception exception)
                    {
                        throw new OffAlarmProcessingException(conString, exception);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // To avoid exception PublishException. It must be rethrown.
            }
            catch (Exception exception)
            {
                // Publishing instead of rethrowing keeps the caller's loop over regex matches
                // going, so later tokens in the same part are still processed.
                ExceptionManager.Publish(
                    new SensorDataProcessingException(conString, exception));
            }
        }

        /// <summary>
        /// Clears alarm status.
        /// </summary>
        protected virtual void ClearAlarmStatus()
        {
            // Resets the state without firing SensorOff, so subscribers get no off event when a
            // connection ends. After reconnecting, an input still reported as "1" fires SensorOn
            // again.
            isSensorRaised = false;
            raisedInputs.Clear();
        }

        /// <summary>
        /// Thread function.
        /// </summary>
        protected override void WorkerThread()
        {
            if (log.IsDebugEnabled)
            {
                PublishLogFormat(
                    0,
                    Messages.Log_BeginMethod,
                    "WorkerThread");
            }

            try
            {
                // Each pass handles one connection, with a fresh buffer and parsing state, so
                // bytes left from a dropped stream are never parsed.
                while (isRunning)
                {
                    // 0x80000 bytes is 512 KiB; each read below asks for at most 0x400, or 1 KiB.
                    const int bufferSize = 0x80000;
                    byte[] data = new byte[bufferSize];

                    int increment = 0x400;

                    // first marks the start of unconsumed data and slop its end; both are
                    // positions in data.
                    int first = 0;
                    int slop = 0;

                    string boundaryFinder = "multipart/x-mixed-replace";

                    // len stays 0 until the boundary has been read from the response headers, and
                    // it gates all part parsing.
                    byte[] boundary = null;

                    int boundaryPos = 0;
                    int len = 0;

                    // Group 2 captures the input number and group 3 a single state digit, so
                    // "input1:1 IO2:0" yields ("1","1") and then ("2","0").
                    string rexstring = @"(input|IO)(\d+):(\d)";

                    HttpWebRequest httpReq = null;
                    WebResponse webResp = null;
                    Stream stream = null;

                    // Waiting for establishing connection.
                    try
                    {

                        // Open connection.
                        if (SensorConfig.Inputs.Length > 0)
                        {
                            if (log.IsInfoEnabled)
                            {
                                PublishLogFormat(
                                    1,
                                    Messages.Log_ConnectingRequestInputDetection);
                            }

                            // TriggeredInputs is appended as is and selects which inputs the
                            // camera reports.
                            string requestString =
                                "/cgi-bin/admin/input?monitor=" + SensorConfig.TriggeredInputs;

                            httpReq = HttpSource.GetWebRequest(
                                "http://" + conString.Host + requestString,
                                conString,
                                true,
                                true);

                            httpReq.ProtocolVersion = HttpVersion.Version10;

                            webResp = httpReq.GetResponse();

                            if (log.IsInfoEnabled)
                            {
                                PublishLogFormat(
                                    1,
                                    Messages.Log_ConnectingDoneInputDetection);
                            }

                            stream = webResp.GetResponseStream();
                            // The read timeout comes from a per-IP lookup; a timed-out read
                            // throws, so the catch below handles it and the outer loop reconnects.
                            stream.ReadTimeout = NSeriesConstant.GetTimeOutRequestByIP(conString.ip);

                            while (isRunning)
                            {
                                // Test buffer overflow controlling.
                                if ((slop + increment + 1) > bufferSize)
                                {
                                    // Filling the buffer without finding the multipart content
                                    // type means the headers are not the expected ones, so the
                                    // connection is abandoned with a header exception.
                                    if (len == 0)
                                    {
                                        throw new CameraResponseHeaderException(
                                            conString,
                                            "Content-Type: " + boundaryFinder);
                                    }

                                    System.Array.Copy(data, first, data, 0, slop - first + 1);
                                    slop -= first;
                                    first = 0;
                                }

                                int receivedBytes = stream.Read(data, slop, increment);

                                // Zero bytes means the server closed the stream. Leaving the inner
                                // loop lets finally abort the request and the outer loop
                                // reconnect.
                                if (receivedBytes == 0)
                                {
                                    break;
                                }

                                slop += receivedBytes;

                                // Boundary string searching.
                                if (len == 0)
                                {
                                    ASCIIEncoding conv = new ASCIIEncoding();
                                    // Searches only the unconsumed range for the content-type
                                    // text; until it appears, len stays 0 and nothing is parsed.
                                    int index = ToolsClass.Find(data, conv.GetBytes(boundaryFinder), first, slop);

                                    if (index != -1)
                                    {
                                        // The length runs from the content-type text to the end of
                                        // the blank line after the headers. Example: text at 100
                                        // and CRLFCRLF at 180 give 180 - 100 + 4 = 84. If no blank
                                        // line has arrived yet (a -1 result), the value is 3 -
                                        // index, below 4, so the loop reads more.
                                        int boundaryLength = ToolsClass.Find(
                                            data,
                                            new byte[] { 0x0D, 0x0A, 0x0D, 0x0A },
                                            index + 1,
                                            slop - index - 1) - index + 4;

                                        if (boundaryLength < 4)
                                        {
                                            continue;
                                        }

                                        string headers = Encoding.Default.GetString(data, index, boundaryLength);
                                        if (headers.IndexOf(boundaryFinder) < 0)
                                        {
                                            // Discards everything buffered and keeps searching in
                                            // newly read data.
                                            slop = 0;
                                            continue;
                                        }

                                        // The header bytes are dropped, so data now begins at the
                                        // first part.
                                        first = index + boundaryLength;
                                        System.Array.Copy(data, first, data, 0, slop - first + 1);
                                        slop -= first;
                                        first = 0;

                                        // boundary= must appear after the content-type text, since
                                        // headers starts there, and its value runs to the next CR.
                                        // Example: "boundary=myb\r\n" gives len1 12, the substring
                                        // "myb", and boundary bytes "myb\r\n" with len 5.
                                        int pos1 = headers.IndexOf("boundary=", 0);
                                        int len1 = headers.IndexOf('\r', pos1 + 1) - pos1;

                                        boundary = conv.GetBytes(
                                            headers.Substring(pos1 + 9, len1 - 9) + '\r' + '\n');
                                        len = boundary.Length;
                                    }
                                }

                                if (len != 0)
                                {
                                    DateTime receiveTime = DateTime.Now;
                                    ALARM_STATUS_OUTPUT alarmStatus = new ALARM_STATUS_OUTPUT();
                                    // The timestamp is taken once per read and shared by every
                                    // match in it; the year keeps only its low four bits.
                                    alarmStatus.year = (byte)(receiveTime.Year & 0xF);
                                    alarmStatus.month = (byte)receiveTime.Month;
                                    alarmStatus.week = (byte)(receiveTime.DayOfWeek - 1);
                                    alarmStatus.day = (byte)receiveTime.Day;
                                    alarmStatus.hour = (byte)receiveTime.Hour;
                                    alarmStatus.minute = (byte)receiveTime.Minute;
                                    alarmStatus.second = (byte)receiveTime.Second;

                                    boundaryPos = ToolsClass.Find(data, boundary, first, slop - first);
                                    while (boundaryPos != -1)
                                    {
                                        // A part starts right after a boundary, so its end is the
                                        // next boundary found past first + len + 1.
                                        if (boundaryPos == first)
                                        {
                                            boundaryPos = ToolsClass.Find(
                                                data,
                                                boundary,
                                                first + len + 1,
                                                slop - first - len - 1);

                                            // No closing boundary yet means the part is
                                            // incomplete, so parsing stops until more bytes
                                            // arrive; a result of 0 is also treated as not found.
                                            if (boundaryPos <= 0)
                                            {
                                                break;
                                            }

                                            {
                                                // The bytes from first up to the closing boundary
                                                // are decoded as ASCII, including the opening
                                                // boundary. The regex picks out every token, so one
                                                // part may report several inputs.
                                                string asciiMsg = Encoding.ASCII.GetString(data, first, boundaryPos - first);
                                                if (Regex.IsMatch(asciiMsg, rexstring))
                                                {
                                                    // The configuration lock is held for the whole
                                                    // batch, so SensorConfig cannot be replaced between
                                                    // tokens of one part.
                                                    lock (sensorConfigLocker)
                                                    {
                                                        Regex r = new Regex(rexstring);

                                                        foreach (Match m in r.Matches(asciiMsg))
                                                        {
                                                            SensorDataProcess(
                                                                m.Groups[2].Value,
                                                                m.Groups[3].Value,
                                                                alarmStatus);
                                                        }
                                                    }
                                                }
                                            }

                                            // Moves past the closing boundary, consuming the part.
                                            first = boundaryPos + len;
                                        }
                                        else
                                        {
                                            // Bytes before a boundary that is not at first are
                                            // dropped, so that boundary moves to the start.
                                            first = boundaryPos;
                                        }

                                        // Compacting after each step keeps first at 0, with slop
                                        // equal to the count of unconsumed bytes.
                                        System.Array.Copy(data, first, data, 0, slop - first + 1);
                                        slop -= first;
                                        first = 0;

                                        boundaryPos = ToolsClass.Find(data, boundary, first, slop - first);
                                    }
                                }//if(len != 0)

                            }//while(isRunning)

                        }//if(SensorConfig.Inputs.Length > 0)
                    }
                    catch (ThreadAbortException)
                    {
                        // To avoid exception PublishException. It must be rethrown.
                    }
                    catch (Exception exception)
                    {
                        // A failure is published when nothing was stored before, when its type
                        // differs from the stored one, or when more than a minute has passed since
                        // the last publish. The stored time changes only when something is
                        // published.
                        if (lastException == null ||
                            lastException.GetType() != exception.GetType() ||
                            (DateTime.Now - lastExceptionTime).TotalMinutes > 1)
                        {
                            lastExceptionTime = DateTime.Now;
                            lastException =
                                new CameraSensorSignalReceivingException(
                                    conString,
                                    exception);

                            ExceptionManager.Publish(
                                new CameraSensorSignalReceivingException(
                                    conString,
                                    exception));
                        }

                        // A web failure, such as a refused connection, waits 2.5 s before the
                        // outer loop retries; other failures retry at once.
                        if (exception is WebException)
                        {
                            System.Threading.Thread.Sleep(2500);
                        }
                    }
                    finally
                    {
                        if (httpReq != null)
                        {
                            // Abort releases the connection, so the next pass opens a fresh
                            // request.
                            httpReq.Abort();
                        }
                        // Runs however the connection ended, so each new connection starts with no
                        // input raised.
                        ClearAlarmStatus();
                    }

                }//while(isRunning)
            }
            catch (ThreadAbortException)
            {
                // To avoid exception PublishException. It must be rethrown.
            }
            catch
            {
                // Ignore. All exceptions are handled in try/catch block.
            }

            // Reached when isRunning becomes false or when an exception escapes the reconnect loop
            // and is swallowed above.
            if (log.IsDebugEnabled)
            {
                PublishLogFormat(
                    0,
                    Messages.Log_EndMethod,
                    "WorkerThread");
            }
        }
    }
}
