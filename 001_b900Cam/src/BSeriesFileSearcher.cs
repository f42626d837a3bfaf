/*
 * Lists a camera's recorded video files or snapshot images for a time range through the native
 * network SDK, returning frame streams and a descriptor table that describes them. The factory
 * opens a search handle and picks the older or the newer SDK searcher from a flag the SDK returns.
 * GetFrameStreams splits the range into per-day spans, fills a search structure for each span and
 * runs the search. The SDK's file callback parses each name into a stream and a descriptor row,
 * adds them to the shared result list and table, and raises ProgressChanged. The subclass replaces
 * the structure building, the search and the callback with the extended SDK calls. Dispose
 * releases the search handle and the callback's GC handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Runtime.InteropServices;
using System.Threading;
using VideoSource;
using Peldatro.Camera;
using Peldatro.RecordFileStream;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using b900Cam.SDK;
using Peldatro.BSeries.CamSettings;

namespace b900Cam
{

    public static class BSeriesFileSearcherFactory
    {
        /// <summary>
        /// Returns HHERR_BASE without calling the SDK when the camera has no connection string,
        /// model or firmware version. Otherwise it returns the last error from up to three open
        /// attempts. The searcher stays null unless an open succeeds, and the new searcher then
        /// owns pSearch until Dispose.
        /// </summary>
        public static HHERR_CODE CreateSearcher(Peldatro.Camera.IAMCamera cam, out IBSeriesFileSearcher searcher)
        {
            HHERR_CODE err = HHERR_CODE.HHERR_BASE;
            searcher = null;
            if (cam.conString != null && !String.IsNullOrEmpty(cam.CamModel) && cam.FirmwareVersion != null)
            {
                bool foNew = false;
                IntPtr pSearch = IntPtr.Zero;
                for (int i = 0; i < 3; i++)
                {
                    err = ExecNetClient.HHNET_OpenSearchRecInfoEx(cam.conString.ip
                            , cam.conString.port, cam.conString.login, cam.conString.password, ref pSearch, ref foNew);
                    if (err == HHERR_CODE.HHERR_NOERROR)
                        break;
                }
                if (err == HHERR_CODE.HHERR_NOERROR)
                {
                    // foNew is filled by the SDK during the open call and decides which SDK
                    // generation the later search calls use.
                    if (foNew)
                        searcher = new BSeriesNewSDKFileSearcher(cam, pSearch);
                    else
                        searcher = new BSeriesFileSearcher(cam, pSearch);
                }
            }
            return err;
        }
    }

    public class BSeriesFileSearcher : IBSeriesFileSearcher, IDisposable
    {
        #region Fields

        protected ConString conString;
        protected string deviceName;
        protected IntPtr hSearch;
        protected GCHandle gcSearchHandle;
        /// <summary>
        /// Counts every callback during the current span, whether or not the name passes the
        /// filter. GetFrameStreams resets it per span and uses it to tell empty days from days with
        /// files.
        /// </summary>
        protected int filesFoundNow;
        /// <summary>
        /// Running count of new accepted names, reported as the progress count.
        /// </summary>
        protected int typedFilesFound;
        protected DataTable tblDescriptor;
        /// <summary>
        /// Last file duration worked out from a file with distinct start and finish times. It is
        /// applied to later files whose two times are equal.
        /// </summary>
        protected TimeSpan fileDuration;
        /// <summary>
        /// The same list instance is handed out as the streams result, so callbacks that add to it
        /// fill the caller's list.
        /// </summary>
        protected List<FrameStream> retStreams;

        private const long tickDay = TimeSpan.TicksPerDay;

        #endregion

        #region ProgressChanged event

        /// <summary>
        /// Handlers are called one by one so that an exception from one is published and the
        /// remaining handlers still run.
        /// </summary>
        protected void OnProgressChanged(GetFrameStreamsInProgressArgs args)
        {
            if (ProgressChanged != null)
            {
                FileSearcherProgressChangedHandler fs;
                foreach (Delegate del in ProgressChanged.GetInvocationList())
                {
                    fs = (FileSearcherProgressChangedHandler)del;
                    try
                    {
                        fs(args);
                    }
                    catch (Exception e)
                    {
                        Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new Peldatro.Camera.OnGetFrameStreamsInProgressException(conString, fs.Method.Name, e));
                    }
                }
            }
        }

        public event FileSearcherProgressChangedHandler ProgressChanged;

        #endregion

        #region Variables used in processing received info about files

        /// <summary>
        /// Holds names already handled, for the searcher's whole life, so repeated callbacks for
        /// one file are dropped. It is also the lock object that guards callback processing.
        /// </summary>
        protected List<string> foundFiles = new List<string>();

        #endregion

        #region Actual functionality

        public BSeriesFileSearcher(IAMCamera cam, IntPtr hSrch)
        {
            this.conString = cam.conString;
            deviceName = cam.DeviceName;
            hSearch = hSrch;
        }

        /// <summary>
        /// Substring a file name must contain to be accepted by the older callback. It is set to
        /// ".jpg" or ".264" on each call.
        /// </summary>
        protected string fileFilter = "";

        /// <summary>
        /// Record type of the snapshot group now being collected. It is written into that group's
        /// descriptor row when the group is closed.
        /// </summary>
        protected int fileType = 2;

        /// <summary>
        /// Record type read from the latest snapshot name. When it differs from fileType, the
        /// current group is closed.
        /// </summary>
        protected int newType = 2;

        /// <summary>
        /// Time of the first image in the current snapshot group. MinValue means no group start has
        /// been recorded yet.
        /// </summary>
        protected DateTime startTime = DateTime.MinValue;

        protected DateTime fileTime = DateTime.MinValue;
        
        /// <summary>
        /// Snapshot paths collected so far. They become a single snapshot stream when the group
        /// closes.
        /// </summary>
        protected List<string> singleStreamFiles = new List<string>();

        /// <summary>
        /// Returns HHERR_BASE for an inverted interval, HHERR_NOFILE when no span search returned
        /// NOERROR, and NOERROR otherwise. Any exception inside is rethrown wrapped in
        /// RemoteFileSearchException. The streams and descriptor out values are created first, so
        /// they may be partly filled when the method returns early.
        /// </summary>
        public HHERR_CODE GetFrameStreams(TimeSpanBound interval, out List<FrameStream> streams, out DataTable descriptor, bool snapshot)
        {
            HHERR_CODE err = HHERR_CODE.HHERR_OTHER;
            bool fileFound = false;
            try
            {
                streams = retStreams = new List<FrameStream>();
                descriptor = GetDescriptorTable();
                
                if (interval.highBound < interval.lowBound)
                    return HHERR_CODE.HHERR_BASE;

                // An open-ended high bound becomes one day from now. A range longer than 31 days
                // is cut to the 31 days ending at the high bound.
                if (interval.highBound == DateTime.MaxValue)
                    interval.highBound = DateTime.Now.AddDays(1);
                if (interval.TotalDays > 31)
                    interval.lowBound = interval.highBound.AddDays(-31);

                fileFilter = snapshot ? ".jpg" : ".264";

                var intervals = GetSearchIntervals(interval);
                var hhRecFileObj = GetSearchRecFileStruct(snapshot);
                // go through each date while searching
                int filesFoundOnMinValue = 0;
                for (int i = 0; i < intervals.Count; i++)
                {
                    FrameStreamMP6onDevice.CloseAllFiles(conString.ip);
                    filesFoundNow = 0;
                    var span = intervals[i];
                    // update search structure
                    UpdateSearchRecFileStruct(ref hhRecFileObj, span);
                    // do the search now
                    err = PerformSearch(hhRecFileObj);
                    if (err == HHERR_CODE.HHERR_NOERROR)
                    {
                        fileFound = true;
                        // Snapshots still collected when a span's search ends are closed into one
                        // more stream and row here. The list is then replaced, so a new group
                        // starts for the next span.
                        if (filesFoundNow > 0 && singleStreamFiles.Count > 0)
                        {
                            // Create snapshot
                            FrameStreamSnapshotOnBSeries frs = new FrameStreamSnapshotOnBSeries(conString, deviceName, singleStreamFiles, false);
                            frs.Open();
                            streams.Add(frs);
                            tblDescriptor.Rows.Add(GetDescriptorRow(frs.FirstFrameTime, "", frs.FileName, (short)fileType, frs.LastFrameTime));
                            singleStreamFiles = new List<string>();
                        }
                        // With no low bound, the list holds only today (see GetSearchIntervals).
                        // Each successful span appends the previous day to the list being
                        // iterated, so the loop walks backward. The walk stops after 8 consecutive
                        // empty days: for example, files today and none afterwards count 1 through
                        // 8, and at 8 nothing more is appended. A span whose search does not
                        // return NOERROR appends nothing, which also ends the walk.
                        if (interval.lowBound == DateTime.MinValue)
                        {
                            if (filesFoundNow > 0)
                                filesFoundOnMinValue = 0;
                            else
                                filesFoundOnMinValue++;

                            // Reports a zero-count progress so listeners hear something while no
                            // file has been accepted yet.
                            if (foundFiles == null || foundFiles.Count == 0)
                                OnProgressChanged(new GetFrameStreamsInProgressArgs(0, null, null));
                            if (filesFoundOnMinValue < 8)
                                intervals.Add(new TimeSpanBound(span.lowBound.AddDays(-1), span.highBound.AddDays(-1)));
                        }
                    }
                    else if (err != HHERR_CODE.HHERR_NOFILE)
                        Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(
                            new RemoteFileSearchException(conString, span, interval, err));
                }
            }
            catch (Exception e)
            {
                throw new RemoteFileSearchException(conString, interval, err, e);
            }
            if (!fileFound)
                return HHERR_CODE.HHERR_NOFILE;
            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// Tries the search up to three times. After each failure the handle is closed and reopened
        /// with the stored credentials, and a failed reopen stops the retries. The last search
        /// error is returned. Here NOFILE also counts as a failure and is retried.
        /// </summary>
        protected virtual HHERR_CODE PerformSearch(object hhRecFileObj)
        {
            HHERR_CODE err = HHERR_CODE.HHERR_NOFILE;
            HH_SEARCH_REC_FILE hhsrf = (HH_SEARCH_REC_FILE)hhRecFileObj;
            bool foNew = false;
            for (int i = 0; i < 3; i++)
            {
                err = ExecNetClient.HHNET_SearchRecFile(hSearch, hhsrf);
                if (err == HHERR_CODE.HHERR_NOERROR)
                    break;
                ExecNetClient.HHNET_CloseSearchRecInfo(hSearch);
                hSearch = IntPtr.Zero;
                var ret = ExecNetClient.HHNET_OpenSearchRecInfoEx(conString.ip
                        , conString.port, conString.login, conString.password, ref hSearch, ref foNew);
                if (ret != HHERR_CODE.HHERR_NOERROR)
                    break;
            }
            return err;
        }

        #region Callback functions

        /// <summary>
        /// Reads the native file record, cuts the name at the first NUL and counts the call. Only
        /// names that contain fileFilter and were not seen before are parsed. Progress is raised
        /// for each such name even when parsing produced no stream or row.
        /// </summary>
        private void FileFoundCallback(System.UInt32 dwClientID, IntPtr pRecFile)
        {
            HH_FILE_INFO FileInfo = (HH_FILE_INFO)Marshal.PtrToStructure(pRecFile, typeof(HH_FILE_INFO));
            FrameStream frs;
            DataRow dataRow;
            lock (foundFiles)
            {
                string fileName = ToolsClass.ByteToStr(FileInfo.szFileName, Encoding.ASCII).Split(new char[] { (char)0 })[0];
                filesFoundNow++;
                if (fileName.Contains(fileFilter) && !foundFiles.Contains(fileName))
                {
                    foundFiles.Add(fileName);
                    frs = null;
                    dataRow = null;
                    ParseFileData(fileName, out frs, out dataRow);
                    typedFilesFound++;
                    if (frs != null && dataRow != null)
                    {
                        retStreams.Add(frs);
                        tblDescriptor.Rows.Add(dataRow);
                    }
                    OnProgressChanged(new GetFrameStreamsInProgressArgs(typedFilesFound, frs, dataRow));
                }
            }
        }

        /// <summary>
        /// Both outputs stay null unless a stream is finished. Snapshot names are grouped, and a
        /// stream is returned only when a group closes. A video name yields one stream per file.
        /// Parse errors are published and leave the outputs null.
        /// </summary>
        private void ParseFileData(string fileString, out FrameStream stream, out DataRow data)
        {
            data = null;
            stream = null;
            try
            {
                DateTime fileStart, fileFinish;
                if (fileString.Contains(".jpg"))
                {
                    // The type comes from the first of characters 1 to 3 that is '1': character 1
                    // gives 1, character 2 gives 0, character 3 gives 2. If none is '1', newType
                    // keeps its previous value.
                    if (fileString[1] == '1')
                        newType = 1;
                    else if (fileString[2] == '1')
                        newType = 0;
                    else if (fileString[3] == '1')
                        newType = 2;

                    string ret = "";
                    try
                    {
                        // The path starts at the first backslash. If it contains a space, the
                        // first 19 characters are joined with the part from the last space on. The
                        // sixth backslash field is the file name, "HH_mm_ss" followed by optional
                        // hundredths; for example "10_15_30" plus "25" gives 10:15:30.250. The
                        // fourth field supplies the date, and the time of day is added to it.
                        ret = fileString.Substring(fileString.IndexOf("\\"));
                        if (ret.Contains(" "))
                        {
                            string time = ret.Substring(ret.LastIndexOf(' '));
                            string date = ret.Substring(0, 19);
                            date += time;
                            ret = date;
                        }
                        string st = ret.Split(new char[] { '\\' })[5];
                        string tm = st.Split(new char[] { '.' })[0];
                        fileTime = DateTime.ParseExact(tm.Substring(0, 8),
                                "HH_mm_ss", Thread.CurrentThread.CurrentCulture);
                        if (tm.Length > 8)
                            fileTime = fileTime.AddMilliseconds(Convert.ToDouble(tm.Substring(8)) * 10.0);
                        DateTime dateFile = DateTime.Parse(ret.Split(new char[] { '\\' })[3]);
                        fileTime = dateFile.AddHours(fileTime.Hour).AddMinutes(fileTime.Minute).
                            AddSeconds(fileTime.Second).AddMilliseconds(fileTime.Millisecond);
                    }
                    catch (Exception e)
                    {
                        ExceptionManager.Publish(new FileTimeParsingException(ret, e));
                    }
                    // A group closes when an image lies more than one hour from the group's first
                    // image, in either direction. It also closes when the record type changes.
                    if (startTime == DateTime.MinValue)
                        startTime = fileTime;
                    else
                    {
                        TimeSpan difference = new TimeSpan(fileTime.Ticks - startTime.Ticks);
                        if (difference.TotalHours > 1 || difference.TotalHours < -1)
                        {
                            if (singleStreamFiles.Count > 0)
                            {
                                // Create snapshot
                                stream = new FrameStreamSnapshotOnBSeries(conString, deviceName, singleStreamFiles, false);
                                stream.Open();
                                data = GetDescriptorRow(stream.FirstFrameTime, "", stream.FileName, (short)fileType, stream.LastFrameTime);
                                singleStreamFiles = new List<string>();
                                startTime = DateTime.MinValue;
                            }
                        }
                    }
                    if (newType != fileType && singleStreamFiles.Count > 0)
                    {
                        // Create snapshot
                        stream = new FrameStreamSnapshotOnBSeries(conString, deviceName, singleStreamFiles, false);
                        stream.Open();
                        data = GetDescriptorRow(stream.FirstFrameTime, "", stream.FileName, (short)fileType, stream.LastFrameTime);
                        singleStreamFiles = new List<string>();
                        startTime = DateTime.MinValue;
                    }
                    // The current image is added after any group is closed, so it either starts
                    // the next group or extends the current one.
                    singleStreamFiles.Add(fileString.Substring(fileString.IndexOf("\\")));
                    fileType = newType;
                }
                else if (ParseVideoFileTime(fileString, out fileStart, out fileFinish))
                {
                    short recordType = 0;
                    if (fileString[1] == '1')
                        recordType = 1;
                    else if (fileString[2] == '1')
                        recordType = 0;
                    else if (fileString[3] == '1')
                        recordType = 2;
                    TimeSpan difference = new TimeSpan(fileFinish.Ticks - fileStart.Ticks);
                    if (!(difference.TotalHours > 1))
                    {
                        string name = fileString.Substring(fileString.IndexOf("\\"));
                        data = GetDescriptorRow(fileStart,
                             name.Substring(0, name.LastIndexOf("\\")), name.Substring(name.LastIndexOf("\\") + 1), recordType, fileFinish);
                        stream = new FrameStreamMP6onDevice(conString, deviceName, name);
                    }
                }
            }
            catch (Exception e)
            {
                if (e is FileTimeParsingException)
                    ExceptionManager.Publish(e);
                else
                    ExceptionManager.Publish(new FileTimeParsingException(fileString, e));
            }
        }

        /// <summary>
        /// Reads fixed positions: the start at characters 5–23 and the finish at 85–103, both
        /// "yyyy-MM-dd HH:mm:ss". A name shorter than 104 characters throws from Substring, which
        /// the caller's catch publishes.
        /// </summary>
        private bool ParseVideoFileTime(string fileString, out DateTime fileCreateTime, out DateTime fileFinishTime)
        {
            fileCreateTime = DateTime.MinValue;
            fileFinishTime = DateTime.MinValue;

            string startTime = fileString.Substring(5, 19);
            string finTime = fileString.Substring(85, 19);

            //parse file start time
            try
            {
                fileCreateTime = DateTime.ParseExact(startTime,
                    "yyyy-MM-dd HH:mm:ss", Thread.CurrentThread.CurrentCulture);
            }
            catch (Exception pe)
            {
                ExceptionManager.Publish(new FileTimeParsingException(fileString, pe));
                return false;
            }

            //parse file end time
            try
            {
                fileFinishTime = DateTime.ParseExact(finTime,
                    "yyyy-MM-dd HH:mm:ss", Thread.CurrentThread.CurrentCulture);
                // Distinct times update fileDuration, which falls back to one minute when its
                // Hours part exceeds 1; the finish time itself stays as parsed. Equal times borrow
                // the remembered duration. For example, after a file from 10:00:00 to 10:05:00, a
                // later file at 11:00:00 with equal times gets a finish of 11:05:00. If no
                // duration is remembered yet, one minute is used.
                if (fileFinishTime != fileCreateTime)
                {
                    fileDuration = new TimeSpan(fileFinishTime.Ticks - fileCreateTime.Ticks);
                    if (fileDuration.Hours > 1 || fileDuration.Ticks == 0)
                        fileDuration = new TimeSpan(0, 1, 0);
                }
                else if (fileDuration.Ticks > 0)
                    fileFinishTime = fileCreateTime.Add(fileDuration);
                else
                    fileFinishTime = fileCreateTime.Add(new TimeSpan(0, 1, 0));
            }
            catch (Exception pe)
            {
                ExceptionManager.Publish(new FileTimeParsingException(fileString, pe));
                return false;
            }

            return true;
        }

        #endregion

        #region Useful methods for results displaying

        /// <summary>
        /// Creates a new table and stores it in tblDescriptor, which every row builder and callback
        /// writes into. It must run before GetDescriptorRow, which returns null while no table
        /// exists.
        /// </summary>
        protected DataTable GetDescriptorTable()
        {
            tblDescriptor = new DataTable();
            tblDescriptor.Columns.Add("TIMETAG", typeof(DateTime));
            tblDescriptor.Columns.Add("DESTINATION");
            tblDescriptor.Columns.Add("FILENAME");
            tblDescriptor.Columns.Add("FILESIZE", typeof(Int32));
            tblDescriptor.Columns.Add("DEVICEIP");
            tblDescriptor.Columns.Add("DEVICETYPE");
            tblDescriptor.Columns.Add("MOTIONDETECTION", typeof(Int16));
            tblDescriptor.Columns.Add("CLOSE_TIMETAG", typeof(DateTime));
            tblDescriptor.Columns.Add("CHANNEL", typeof(Int16));
            return tblDescriptor;
        }

        /// <summary>
        /// FILESIZE is always 0 and DEVICETYPE is empty. The IP address and the channel come from
        /// the connection string.
        /// </summary>
        protected DataRow GetDescriptorRow(DateTime timeTag, string destination, string fileName,
            Int16 motionDetection, DateTime closeTimeTag)
        {
            if (tblDescriptor == null)
                return null;
            DataRow dataRow = tblDescriptor.NewRow();
            dataRow["TIMETAG"] = timeTag;
            dataRow["DESTINATION"] = destination;
            dataRow["FILENAME"] = fileName;
            dataRow["FILESIZE"] = 0;
            dataRow["DEVICEIP"] = conString.ip;
            dataRow["DEVICETYPE"] = "";
            dataRow["MOTIONDETECTION"] = motionDetection;
            dataRow["CLOSE_TIMETAG"] = closeTimeTag;
            dataRow["CHANNEL"] = (short)conString.channel;
            return dataRow;
        }

        #endregion

        /// <summary>
        /// A MinValue low bound gives only today, 00:00–23:59. Equal dates give the interval
        /// unchanged. Otherwise the first day runs from the low bound to 23:59, each middle day
        /// runs 00:00–23:59, and the last day runs from 00:00 to the high bound. For example, day 1
        /// 14:00 to day 3 09:30 yields three spans: 14:00–23:59, 00:00–23:59 and 00:00–09:30. Days
        /// are numbered by dividing ticks by TicksPerDay.
        /// </summary>
        protected List<TimeSpanBound> GetSearchIntervals(TimeSpanBound origInterval)
        {
            List<TimeSpanBound> ret = new List<TimeSpanBound>();
            if (origInterval.lowBound.Date == DateTime.MinValue)
            {
                DateTime s1 = DateTime.Now.Date;
                DateTime s2 = DateTime.Now.Date.AddHours(23).AddMinutes(59);
                ret.Add(new TimeSpanBound(s1, s2));
                return ret;
            }
            if (origInterval.lowBound.Date == origInterval.highBound.Date)
            {
                ret.Add(origInterval);
                return ret;
            }
            long tFirst = origInterval.lowBound.Date.Ticks / tickDay;
            long tLast = origInterval.highBound.Date.Ticks / tickDay;
            DateTime lowB = origInterval.lowBound;
            DateTime highB = origInterval.lowBound.Date.AddDays(1).AddMinutes(-1);
            ret.Add(new TimeSpanBound(lowB, highB));

            for (long i = tFirst + 1; i <= tLast - 1; i++)
            {
                lowB = new DateTime(i * tickDay);
                highB = new DateTime((i + 1)*tickDay).AddMinutes(-1);
                ret.Add(new TimeSpanBound(lowB, highB));
            }

            highB = origInterval.highBound;
            lowB = new DateTime(origInterval.highBound.Year, origInterval.highBound.Month, origInterval.highBound.Day);
            ret.Add(new TimeSpanBound(lowB, highB));
            return ret;
        }

        /// <summary>
        /// The delegate handed to the SDK is held by a GCHandle, so the garbage collector does not
        /// reclaim it while native code can still call it. Dispose frees the handle.
        /// </summary>
        protected virtual object GetSearchRecFileStruct(bool snapshot)
        {
            HH_SEARCH_REC_FILE srf = new HH_SEARCH_REC_FILE();
            srf.szTime1 = new byte[6];
            srf.szTime2 = new byte[6];
            srf.szDir = new byte[261];
            srf.recType = 0;
            srf.funcSearchRecFileCallback = FileFoundCallback;
            gcSearchHandle = GCHandle.Alloc(srf.funcSearchRecFileCallback);
            srf.dwClientID = (uint)NetClientStartup.GetID();
            return srf;
        }

        /// <summary>
        /// Writes the span's start and end as "HH:mm" and the directory as "#yyyy-MM-dd\ipcam\N",
        /// where N is the channel plus 1. For channel 0 and a span starting at 14:00, time1 is
        /// "14:00" and the directory ends in "\ipcam\1". The changed value is stored back through
        /// the ref parameter so the next search sees it.
        /// </summary>
        protected virtual void UpdateSearchRecFileStruct(ref object hhRecFileObj, TimeSpanBound span)
        {
            HH_SEARCH_REC_FILE srf = (HH_SEARCH_REC_FILE)hhRecFileObj;
            byte[] time1 = ToolsClass.StrToByte(span.lowBound.ToString("HH:mm"));
            Array.Copy(time1, srf.szTime1, time1.Length);
            byte[] time2 = ToolsClass.StrToByte(span.highBound.ToString("HH:mm"));
            Array.Copy(time2, srf.szTime2, time2.Length);
            byte[] szDir = ToolsClass.StrToByte("#" + span.lowBound.ToString("yyyy-MM-dd") + "\\ipcam\\" +
                (conString.channel + 1).ToString());  // "\\1" - channel 1
            Array.Copy(szDir, srf.szDir, szDir.Length);
            hhRecFileObj = srf;
        }

        #endregion

        /// <summary>
        /// The handle is zeroed after closing, so a repeated call skips the native close.
        /// </summary>
        public void Dispose()
        {
            if (hSearch != IntPtr.Zero)
            {
                ExecNetClient.HHNET_CloseSearchRecInfo(hSearch);
                hSearch = IntPtr.Zero;
            }
            if (gcSearchHandle.IsAllocated)
                gcSearchHandle.Free();
        }
    }

    /// <summary>
    /// Searcher for the extended SDK. It selects files by channel and record type instead of a
    /// directory, passes times as HH_TIME values, and receives HH_FILE_INFO_EX records.
    /// </summary>
    public class BSeriesNewSDKFileSearcher : BSeriesFileSearcher
    {
        public BSeriesNewSDKFileSearcher(IAMCamera cam, IntPtr hSrch)
            : base(cam, hSrch)
        {
        }

        /// <summary>
        /// Channel and record type are fixed here for the searcher's whole call. Snapshot searches
        /// ask for RECTYPE_ALL_EX_PICTURE, and other searches ask for RECTYPE_ALL_EX_THUMB.
        /// </summary>
        protected override object GetSearchRecFileStruct(bool snapshot)
        {
            HH_SEARCH_REC_FILE_EX hhsrf = new HH_SEARCH_REC_FILE_EX();
            hhsrf.dwClientID = (uint)NetClientStartup.GetID();
            hhsrf.dwSocketTimeOut = (uint)10000;
            hhsrf.funcSearchRecFileCallback = FileFoundCallbackEx;
            gcSearchHandle = GCHandle.Alloc(hhsrf.funcSearchRecFileCallback);

            INNER_SEARCH_REC_FILE_EX inner_srf = new INNER_SEARCH_REC_FILE_EX();
            inner_srf.nOpenChannel = Convert.ToByte(conString.channel);
            inner_srf.nRecType = snapshot ? HIDISK_RECTYPE_EX.RECTYPE_ALL_EX_PICTURE : HIDISK_RECTYPE_EX.RECTYPE_ALL_EX_THUMB;
            byte[] rsvd = new byte[2];
            inner_srf.rsvd = rsvd;
            hhsrf.inner_srf = inner_srf;
            return hhsrf;
        }

        /// <summary>
        /// Only the time window changes per span. Each value is the HH_TIME form of the bound.
        /// </summary>
        protected override void UpdateSearchRecFileStruct(ref object hhRecFileExObj, TimeSpanBound span)
        {
            HH_SEARCH_REC_FILE_EX srf = (HH_SEARCH_REC_FILE_EX)hhRecFileExObj;
            srf.inner_srf.tmStart = (uint)new HH_TIME(span.lowBound).dwLongTime;
            srf.inner_srf.tmEnd = (uint)new HH_TIME(span.highBound).dwLongTime;
            hhRecFileExObj = srf;
        }

        /// <summary>
        /// Same retry and reopen loop as the base class, except that NOFILE also ends the retries,
        /// because the camera did answer.
        /// </summary>
        protected override HHERR_CODE PerformSearch(object hhRecFileExObj)
        {
            HHERR_CODE err = HHERR_CODE.HHERR_NOFILE;
            HH_SEARCH_REC_FILE_EX hhsrf = (HH_SEARCH_REC_FILE_EX)hhRecFileExObj;
            bool foNew = false;
            for (int i = 0; i < 3; i++)
            {
                err = ExecNetClient.HHNET_SearchRecFileEX(hSearch, hhsrf);
                if (err == HHERR_CODE.HHERR_NOERROR 
                    || err == HHERR_CODE.HHERR_NOFILE) //camera answered to this request!!!
                    break;
                ExecNetClient.HHNET_CloseSearchRecInfo(hSearch);
                hSearch = IntPtr.Zero;
                var ret = ExecNetClient.HHNET_OpenSearchRecInfoEx(conString.ip
                        , conString.port, conString.login, conString.password, ref hSearch, ref foNew);
                if (ret != HHERR_CODE.HHERR_NOERROR)
                    break;
            }
            return err;
        }

        #region Callback functions

        /// <summary>
        /// Keeps the first 29 characters of the name: two 14-digit "yyyyMMddHHmmss" stamps with one
        /// separator between them. That string serves as the dedup key and the parsed name. No
        /// fileFilter check is made here, because the request already selects the record type.
        /// </summary>
        private void FileFoundCallbackEx(System.UInt32 dwClientID, IntPtr pRecFile)
        {
            HH_FILE_INFO_EX hhFileInfo = (HH_FILE_INFO_EX)Marshal.PtrToStructure(pRecFile, typeof(HH_FILE_INFO_EX));
            string fileName = ToolsClass.ByteToStr(hhFileInfo.szFileName, null).Substring(0, 29);
            lock (foundFiles)
            {
                filesFoundNow++;
                if (!foundFiles.Contains(fileName))
                {
                    foundFiles.Add(fileName);
                    FrameStream frs = null;
                    DataRow dataRow;
                    ParseFileDataEx(hhFileInfo, fileName, out frs, out dataRow);
                    typedFilesFound++;
                    if (frs != null && dataRow != null)
                    {
                        retStreams.Add(frs);
                        tblDescriptor.Rows.Add(dataRow);
                    }
                    OnProgressChanged(new GetFrameStreamsInProgressArgs(typedFilesFound, frs, dataRow));
                }
            }
        }

        /// <summary>
        /// The descriptor row takes its type column from the record's nRecType. The stream receives
        /// the SDK client id and the full record, and is created only when both times parse.
        /// </summary>
        private void ParseFileDataEx(HH_FILE_INFO_EX hhFileInfo, string fileBounds, out FrameStream frameStream, out DataRow dataRow)
        {
            dataRow = null;
            frameStream = null;
            try
            {
                DateTime timeBegin, timeEnd;
                if (ParseRecordFileTimeEx(fileBounds, out timeBegin, out timeEnd))
                {
                    dataRow = GetDescriptorRow(timeBegin, "", fileBounds, (short)hhFileInfo.nRecType, timeEnd);
                    frameStream = new FrameStreamNetworkOnBSeries(conString, deviceName, fileBounds, (uint)NetClientStartup.GetID(), hhFileInfo);
                }
            }
            catch (Exception e)
            {
                if (e is FileTimeParsingException)
                    ExceptionManager.Publish(e);
                else
                    ExceptionManager.Publish(new FileTimeParsingException(fileBounds, e));
            }
        }

        /// <summary>
        /// Reads the start from characters 0–13 and the finish from 15–28 as "yyyyMMddHHmmss". It
        /// applies the same duration fallback as ParseVideoFileTime: equal times take the
        /// remembered duration, or one minute if none is remembered.
        /// </summary>
        private bool ParseRecordFileTimeEx(string fileBounds, out DateTime fileCreateTime, out DateTime fileFinishTime)
        {
            fileCreateTime = DateTime.MinValue;
            fileFinishTime = DateTime.MinValue;

            string startTime = fileBounds.Substring(0, 14);
            string finTime = fileBounds.Substring(15, 14);

            //parse file start time
            try
            {
                fileCreateTime = DateTime.ParseExact(startTime,
                    "yyyyMMddHHmmss", Thread.CurrentThread.CurrentCulture);
            }
            catch (Exception pe)
            {
                ExceptionManager.Publish(new FileTimeParsingException(fileBounds, pe));
                return false;
            }

            //parse file end time
            try
            {
                fileFinishTime = DateTime.ParseExact(finTime,
                    "yyyyMMddHHmmss", Thread.CurrentThread.CurrentCulture);
                if (fileFinishTime != fileCreateTime)
                {
                    fileDuration = new TimeSpan(fileFinishTime.Ticks - fileCreateTime.Ticks);
                    if (fileDuration.Hours > 1 || fileDuration.Ticks == 0)
                        fileDuration = new TimeSpan(0, 1, 0);
                }
                else if (fileDuration.Ticks > 0)
                    fileFinishTime = fileCreateTime.Add(fileDuration);
                else
                    fileFinishTime = fileCreateTime.Add(new TimeSpan(0, 1, 0));
            }
            catch (Exception pe)
            {
                ExceptionManager.Publish(new FileTimeParsingException(fileBounds, pe));
                return false;
            }

            return true;
        }

        #endregion
    }
}
