/*
 * Reads motion-detection levels from a camera over HTTP, reusing the thresholds list and
 * DetectionLevelProcess of its base. Each pass of WorkerThread requests the detection CGI for a
 * range of group numbers and reads the long-lived multipart response into a 1 KB buffer. It cuts
 * the buffer at boundary lines and parses every group/level/threshold triple in each frame. Camera
 * group numbers are shifted by groupStartIndex into thresholds indexes before the level is
 * checked, and threshold values the camera reports are copied into thresholds by
 * updateThresholdData. A failure, an "#ERROR" line or the end of the stream aborts the request,
 * clears alarm states and starts a new request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using log4net;
using Peldatro.Camera;
using VideoSource;
using Peldatro.MotionDetection;
using Peldatro.WebSourceView;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.NSeries
{
    internal class NewMotionAlarmListener : MotionAlarmListener
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(NewMotionAlarmListener));

        private const string tokenGroup = "group=";
        private const string tokenLevel = "level=";
        private const string tokenThreshold = "threshold=";
        private const string charSemicolon = ";";
        /// <summary>
        /// These camera family flags choose the group offset and whether the boundary is fixed or
        /// taken from the Content-Type header.
        /// </summary>
        private GroupCamera groupCamera;
        /// <summary>
        /// The camera group number that maps to thresholds index 0: 3 when IsN13102Group or
        /// IsN6603Group is set, otherwise 0.
        /// </summary>
        private int groupStartIndex;
        /// <summary>
        /// Used as the count argument of Enumerable.Range, so groups groupStartIndex through
        /// groupStartIndex + groupStopIndex - 1 are requested.
        /// </summary>
        private int groupStopIndex;

        /// <summary>
        /// Finds each group/level/threshold triple in a frame. ExplicitCapture keeps only the named
        /// groups, and IgnoreCase accepts any letter case. Because \d* also matches an empty
        /// number, Int32.Parse can later reject a match.
        /// </summary>
        private static Regex messageParser = new Regex(
            @"(?<group>group=\d*);(?<level>level=\d*);(?<threshold>threshold=\d*)",
            RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// Matches from "#ERROR" up to, but not including, the next newline. The lookahead means an
        /// error line not yet ended by '\n' in this chunk does not match.
        /// </summary>
        private static Regex errorStringPattern = new Regex(
            @"#ERROR.+?(?=\n)",
            RegexOptions.Compiled);

        /// <summary>
        /// значение из ответа вида: 
        /// "--myboundary\r\nlevel=0;threshold=0 \r\nContent-Length: 15\r\nX-Timestamp: 3578536.10
        /// group=0;level=0;threshold=80 \r\n--myboundary # Устройство требует перезагрузки #\r\nCode=-1\r\nText=Device busy\r\n"
        /// В вышеуказанной строки мы должны забирать 0(номер группы позиция "group=0;")
        /// и 0(порог срабатывания детектора "threshold=0")
        /// </summary>
        private int? extractIntegerValue(string rawParam)
        {
            // Returns null when there is no '=' or nothing follows it, as in "level=". Otherwise
            // the text after the first '=' is converted: "group=4" gives 4, "threshold=35 " gives
            // 35 because trailing white space is accepted, and "group=x" gives null.
            int eqIndex = rawParam.IndexOf('=');
            if (eqIndex < 0 || eqIndex >= rawParam.Length - 1)
                return null;

            string sVal = rawParam.Substring(eqIndex + 1);

            try
            {
                return Convert.ToInt32(sVal);
            }
            catch
            {
                return null;
            }
        }



        /// <summary>
        /// Copies threshold values reported by the camera into thresholds. Only text before the
        /// last '\n' is used, because the final piece may be an incomplete line. Each line must
        /// contain both "group=" and "threshold=", in any letter case.
        /// </summary>
        private void updateThresholdData(string value)
        {
            if (String.IsNullOrWhiteSpace(value))
                return;

            string[] lines = value.Split('\n');

            IEnumerable<string> paramLines = lines.Take(lines.Length - 1)
                                                  .Where(s => s.ToLower().Contains(tokenGroup))
                                                  .Where(s => s.ToLower().Contains(tokenThreshold));

            foreach (var pl in paramLines)
            {
                // Parts are taken by position: the first is read as the group and the third as the
                // threshold, so a line must follow the group;level;threshold order.
                string[] parameters = pl.TrimEnd('\r').Split(
                    new string[] { charSemicolon },
                    StringSplitOptions.RemoveEmptyEntries);

                int? groupNumber = extractIntegerValue(parameters[0]);

                if (groupNumber.HasValue)
                {
                    int? thresholdVal = extractIntegerValue(parameters[2]);
                    if (thresholdVal.HasValue)
                    {
                        // With no thresholds, the whole update stops here, not just this line.
                        if (thresholds == null || !thresholds.Any())
                            return;

                        lock (thresholdsLocker)
                        {
                            // Camera group numbers are shifted by groupStartIndex: with an offset
                            // of 3, "group=4" updates thresholds[1]. Group numbers past the end of
                            // the list are ignored.
                            if (groupNumber.Value - groupStartIndex < thresholds.Count)
                                thresholds[groupNumber.Value - groupStartIndex].MonitoredArea.Threshold = thresholdVal.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs until isRunning is false, making one HTTP request per pass of the outer loop. The
        /// finally aborts the request and clears alarm states after every pass.
        /// </summary>
        protected override void WorkerThread()
        {
            if (log.IsDebugEnabled)
                PublishLogFormat(0, Messages.Log_BeginMethod, "WorkerThread");

            try
            {
                while (isRunning)
                {
                    const int rcvBufferSize = 1024;
                    // The 1 KB buffer's fill level is receivedCount. boundaryStart marks the
                    // current frame's opening boundary, and is -1 until the first boundary is
                    // found.
                    byte[] receiveBuffer = new byte[rcvBufferSize];
                    int receivedCount = 0;

                    string contentType = "multipart/x-mixed-replace";
                    byte[] boundaryBin = null;
                    int boundaryStart = -1;
                    int boundaryLen = 0;

                    HttpWebRequest webRequest = null;
                    WebResponse webResponse = null;
                    Stream responseStream = null;

                    try
                    {
                        if (log.IsInfoEnabled)
                            PublishLogFormat(1, Messages.Log_ConnectingRequestMotionDetector);

                        // Recomputed per connection before any data is read, so
                        // updateThresholdData and the frame parser use the same offset.
                        groupStartIndex = (groupCamera & GroupCamera.IsN13102Group) == GroupCamera.IsN13102Group ||
                                          (groupCamera & GroupCamera.IsN6603Group) == GroupCamera.IsN6603Group
                                               ? 3 : 0;
                        groupStopIndex = motionDetectorConfig.MonitoredAreaMaxCount;

                        // Example: an offset of 3 and a MonitoredAreaMaxCount of 4 give "3,4,5,6".
                        // If the count is 0, Aggregate throws InvalidOperationException, which the
                        // catch below publishes before the next attempt.
                        string groups = Enumerable.Range(groupStartIndex, groupStopIndex)
                                                  .Select(i => i.ToString())
                                                  .Aggregate((aggregator, iterator) => 
                                                                  aggregator + ',' + iterator);

                        string urlPostfix = "/cgi-bin/admin/detection?type=motion&group=" + groups;

                        webRequest = HttpSource.GetWebRequest(
                            "http://" + conString.Host + urlPostfix, conString, true, true);
                        webRequest.ProtocolVersion = HttpVersion.Version10;

                        // GetResponse blocks until the response headers arrive. A WebException
                        // from it makes the catch below wait 2.5 s before retrying.
                        webResponse = webRequest.GetResponse();

                        if (log.IsInfoEnabled)
                            PublishLogFormat(1, Messages.Log_ConnectingDoneMotionDetector);

                        responseStream = webResponse.GetResponseStream();
                        // The per-IP read timeout limits each Read below. A timeout surfaces as an
                        // exception, which ends this pass and starts a new request.
                        responseStream.ReadTimeout = NSeriesConstant.GetTimeOutRequestByIP(conString.ip);

                        while (isRunning)
                        {
                            // When the buffer is full, the last boundaryLen bytes are kept at the
                            // front so a boundary split across reads is not lost. With
                            // "--myboundary\r\n", the last 14 bytes move to index 0 and
                            // receivedCount becomes 14. A full buffer with no boundary known yet
                            // is treated as a bad header.
                            if (receivedCount >= rcvBufferSize)
                            {
                                if (boundaryLen == 0)
                                    throw new CameraResponseHeaderException(conString, "Content-Type: " + contentType);

                                // copy start of boundary to the next buffer segment if needed
                                receivedCount = boundaryLen;
                                Array.Copy(receiveBuffer, rcvBufferSize - boundaryLen, receiveBuffer, 0, receivedCount);
                            }


                            // read next portion from stream
                            int readCount = responseStream.Read(receiveBuffer, receivedCount, rcvBufferSize - receivedCount);

                            // A zero-byte read means the server ended the stream; the break leads
                            // to the finally and a new request.
                            if (readCount == 0)
                                break;

                            // Only the bytes just read are decoded for the error check and the
                            // threshold update. Frames are parsed from the whole buffer further
                            // down.
                            string receivedData = Encoding.Default.GetString(receiveBuffer, receivedCount, readCount);
                            Match errorMatch = errorStringPattern.Match(receivedData);
                            if (errorMatch.Success)
                                throw new CameraMotionDetectionSendErrorException(errorMatch.Value);

                            updateThresholdData(receivedData);

                            //handle alarms here
                            receivedCount += readCount;

                            ASCIIEncoding asciiEncoding = new ASCIIEncoding();

                            if ((groupCamera & GroupCamera.IsN13102Group) == GroupCamera.IsN13102Group || (groupCamera & GroupCamera.IsN35110Group) == GroupCamera.IsN35110Group ||
                                (groupCamera & GroupCamera.IsN37210Group) == GroupCamera.IsN37210Group)// для этих камер разделение кадров на сообщения будем проводить по подстроке "--myboundary\r\n"
                            {
                                // This is set on every read for these families, so boundaryLen is
                                // never 0 for them and the header search below never runs.
                                boundaryBin = asciiEncoding.GetBytes("--myboundary\r\n");
                                boundaryLen = boundaryBin.Length;
                            }
                            else//для старых прошивок разделение кадров - жесткое
                                if (boundaryLen == 0)
                                {
                                    // Until a boundary is known, the header is searched: first for
                                    // the content type, then for the blank line that ends the
                                    // headers.
                                    int typeStart = ToolsClass.Find(receiveBuffer, asciiEncoding.GetBytes(contentType), 0,
                                                                    receivedCount);
                                    if (typeStart != -1)
                                    {
                                        // typeLen spans from the content type to the end of the
                                        // blank line. If the blank line has not arrived, Find
                                        // gives -1, so typeLen = 3 - typeStart, which is below 4,
                                        // and the loop waits for more data.
                                        int typeLen = ToolsClass.Find(receiveBuffer, asciiEncoding.GetBytes("\r\n\r\n"),
                                                                      typeStart + 1, receivedCount - typeStart - 1) + 4 -
                                                      typeStart;
                                        if (typeLen < 4)
                                            continue;

                                        string typeName = Encoding.Default.GetString(receiveBuffer, typeStart, typeLen);

                                        // If the decoded header text lacks the content type, the
                                        // buffered data is dropped and the search starts over.
                                        if (typeName.IndexOf(contentType) < 0)
                                        {
                                            receivedCount = 0;
                                            continue;
                                        }

                                        // The header bytes through the blank line are removed,
                                        // leaving body data at index 0.
                                        receivedCount -= typeStart + typeLen;
                                        Array.Copy(receiveBuffer, typeStart + typeLen, receiveBuffer, 0, receivedCount);

                                        typeStart = typeName.IndexOf("boundary=", 0);
                                        typeLen = typeName.IndexOf('\r', typeStart + 1) - typeStart;
                                        // The boundary is the text after "boundary=" up to the
                                        // next '\r', with CRLF appended, and 9 is the length of
                                        // "boundary=". For example, "boundary=abc\r\n" in the
                                        // header gives the bytes "abc\r\n".
                                        boundaryBin = asciiEncoding.GetBytes(typeName.Substring(typeStart + 9, typeLen - 9) + '\r' + '\n');

                                        boundaryLen = boundaryBin.Length;
                                    }
                                }


                            if (boundaryLen != 0)
                            {
                                // process all frames in the receive buffer
                                DateTime currentTime = DateTime.Now;
                                VideoSource.ALARM_STATUS_OUTPUT alarmStatus = new VideoSource.ALARM_STATUS_OUTPUT();
                                // Uses the same timestamp packing as the base class; one status
                                // object serves every frame in this buffer.
                                alarmStatus.year = (byte)(currentTime.Year & 0x0f);
                                alarmStatus.month = (byte)currentTime.Month;
                                alarmStatus.week = (byte)(currentTime.DayOfWeek - DayOfWeek.Monday);
                                alarmStatus.day = (byte)currentTime.Day;
                                alarmStatus.hour = (byte)currentTime.Hour;
                                alarmStatus.minute = (byte)currentTime.Minute;
                                alarmStatus.second = (byte)currentTime.Second;

                                while (true)
                                {
                                    // The first boundary is searched for only when no frame start
                                    // is known. After a completed frame, boundaryStart is 0 and
                                    // the buffer already begins with a boundary.
                                    if (boundaryStart < 0) // find boundary starting
                                        boundaryStart = ToolsClass.Find(receiveBuffer, boundaryBin, 0, receivedCount);
                                    if (boundaryStart < 0) // find boundary failed
                                        break;
                                    if (boundaryStart > 0) // remove garbage before boundary start
                                    {
                                        receivedCount -= boundaryStart;
                                        Array.Copy(receiveBuffer, boundaryStart, receiveBuffer, 0, receivedCount);
                                        boundaryStart = 0;
                                    }

                                    // The closing boundary is searched for from boundaryLen + 1,
                                    // so the opening boundary at index 0 is not found again.
                                    boundaryStart = ToolsClass.Find(receiveBuffer, boundaryBin, boundaryLen + 1, receivedCount - boundaryLen - 1);// find boundary ending
                                    if (boundaryStart < 0) // find boundary failed
                                    {
                                        // With no closing boundary yet, the frame stays at index 0
                                        // and a later read completes it.
                                        boundaryStart = 0;
                                        break;
                                    }

                                    try
                                    {
                                        // The frame text, opening boundary included, may hold
                                        // several triples. Each level goes through
                                        // DetectionLevelProcess with the shifted group index,
                                        // under the lock that method expects.
                                        string s = Encoding.ASCII.GetString(receiveBuffer, 0, boundaryStart);

                                        foreach (Match m in messageParser.Matches(s))
                                        {
                                            var group = Int32.Parse(m.Groups["group"].Value.Substring(m.Groups["group"].Value.IndexOf("=") + 1)) - groupStartIndex;
                                            var detectionLevel = Int32.Parse(m.Groups["level"].Value.Substring(m.Groups["level"].Value.IndexOf("=") + 1));
                                            lock (thresholdsLocker)
                                                DetectionLevelProcess(group, detectionLevel, alarmStatus);
                                        }
                                    }
                                    catch (System.Threading.ThreadAbortException)
                                    {
                                        // The return still runs the outer finally, so the request
                                        // is aborted and alarm states are cleared.
                                        return;
                                    }
                                    catch (Exception ex)
                                    {
                                        // A bad frame, such as one with an empty number, is
                                        // published and skipped; later triples in that frame are
                                        // not processed.
                                        ExceptionManager.Publish(ex);
                                    }

                                    // Drops the processed frame so the next boundary sits at index
                                    // 0.
                                    receivedCount -= boundaryStart;
                                    Array.Copy(receiveBuffer, boundaryStart, receiveBuffer, 0, receivedCount);
                                    boundaryStart = 0;
                                }
                            }
                        }
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        if (lastException == null || lastException.GetType() != ex.GetType() ||
                            (DateTime.Now - lastExceptionTime).TotalMinutes > 1)
                        {
                            lastExceptionTime = DateTime.Now;
                            lastException = new CameraMotionDetectionSignalReceivingException(conString, ex);
                            ExceptionManager.Publish(new CameraMotionDetectionSignalReceivingException(conString, ex));
                        }
                        // Waits 2.5 s after web errors and camera-reported errors; other failures
                        // reconnect at once.
                        if (ex is WebException || ex is CameraMotionDetectionSendErrorException)
                            System.Threading.Thread.Sleep(2500);
                    }
                    finally
                    {
                        // Abort ends the streaming request whether the pass ended normally or
                        // through an exception.
                        if (webRequest != null)
                            webRequest.Abort();

                        ClearAlarmStatus();
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch { }

            if (log.IsDebugEnabled)
                PublishLogFormat(0, Messages.Log_EndMethod, "WorkerThread");
        }

        #region C-tor
        /// <summary>
        /// The port 0 passed to the base is replaced by conString.port. groupCamera defaults to
        /// None, which gives offset 0 and makes the boundary come from the Content-Type header.
        /// </summary>
        public NewMotionAlarmListener(ConString conString, MotionDetectorConfig motionDetectorConfig, GroupCamera groupCamera = GroupCamera.None)
            : base(conString, 0, motionDetectorConfig)
        {
            this.port = conString.port;
            this.groupCamera = groupCamera;
        }
        #endregion C-tor
    }
}
