/*
 * Searches a camera's SD card for recordings in a time interval through a native SDK search
 * session and turns each file the camera reports into a FrameStream plus a DataRow describing it.
 * The factory opens the session and picks the extended searcher when the camera reports the newer
 * search protocol, or the B9xx searcher otherwise; parallel managed classes are chosen through
 * SearchSessionParamsManaged. PerformSearch builds a request struct holding a callback delegate
 * kept alive by a GCHandle, and the SDK calls FileFoundCallback for each file during the search
 * call. Each callback parses the name and, under a lock on the inherited sdFileStreams dictionary,
 * adds a stream and a row to sdFileDescriptions, then raises OnProgressChanged. Dispose closes the
 * native session handle and frees the GCHandle.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;
using Peldatro.Net;
using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using Peldatro.RecordFileStream;
using Peldatro.Camera;
using b900Cam.SDK;
using Peldatro.MotionDetection;
using Peldatro.BSeries.CamSettings;
using System.Xml.Serialization;

namespace b900Cam.SDCard
{
    /// <summary>
    /// All settings are static, so they are shared by every caller; searchTimeoutMs is read when a
    /// searcher is built, so a change affects only searchers created afterwards.
    /// </summary>
    public static class SDFileSearcherFactory
    {
        private static int searchTimeoutMs = 40000; // Timeout in milliseconds. 40 seconds by default (2 intervals * 5 sec + safe 30 sec)
        public static int SearchTimeoutMs
        {
            get { return searchTimeoutMs; }
            set { searchTimeoutMs = value; }
        }

        private static SDKType preferredSDKType = SDKType.Unmanaged;
        public static SDKType PreferredSDKType
        {
            get { return preferredSDKType; }
            set { preferredSDKType = value; }
        }

        /// <summary>
        /// Returns null for any PreferredSDKType other than Managed or Unmanaged, and the chosen
        /// method can also return null, so callers must check the result.
        /// </summary>
        public static ISDFileSearcher CreatePreferred(IAMCamera cam)
        {
            switch (PreferredSDKType)
            {
                case SDKType.Managed:
                    return CreateManaged(cam);
                case SDKType.Unmanaged:
                    return CreateUnmanaged(cam);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns null without opening a session when the camera model is empty or the firmware
        /// version is unknown; otherwise the request timeout is looked up by the camera's IP.
        /// </summary>
        public static ISDFileSearcher CreateUnmanaged(IAMCamera cam)
        {
            ISDFileSearcher sdSearcher = null;

            // Check if the camera is fully initialized
            if (!cam.IsCamModelEmpty && cam.FirmwareVersion != null)
            {
                sdSearcher = CreateUnmanaged(cam.conString, cam.DeviceName,
                    cam.NetworkTimeouts.GetRequestTimeoutByIP(cam.conString.ip));
            }

            return sdSearcher;
        }

        /// <summary>
        /// Either returns a searcher or throws SDKFunctionCallException. The native handle in
        /// searchPtr passes to the new searcher, whose Dispose closes it.
        /// </summary>
        public static ISDFileSearcher CreateUnmanaged(VideoSource.ConString conString, string deviceName, int socketReceiveSendTimeout)
        {
            VideoSource.HHERR_CODE error = VideoSource.HHERR_CODE.HHERR_FAILED;
            ISDFileSearcher sdSearcher = null;

            bool isNewSearchSupported = false;
            IntPtr searchPtr = IntPtr.Zero;
            error = ExecNetClient.HHNET_OpenSearchRecInfoEx(conString.ip, conString.port,
                conString.login, conString.password, out searchPtr, out isNewSearchSupported);

            if (VideoSource.HHERR_CODE.HHERR_NOERROR == error)
            {
                // The flag reported by the SDK picks the extended HH_SEARCH_REC_FILE_EX protocol
                // or the older path-based HH_SEARCH_REC_FILE protocol used by SDFileSearcherB9xx.
                if (isNewSearchSupported)
                {
                    sdSearcher = new SDFileSearcher(conString, deviceName, searchTimeoutMs, searchPtr);
                }
                else
                {
                    sdSearcher = new SDFileSearcherB9xx(conString, deviceName, searchTimeoutMs, searchPtr);
                }
            }
            else
            {
                throw new SDKFunctionCallException("HHNET_OpenSearchRecInfoEx", conString.ip, error.ToString());
            }

            return sdSearcher;
        }

        public static ISDFileSearcher CreateManaged(IAMCamera cam)
        {
            ISDFileSearcher sdSearcher = null;

            // Check if the camera is fully initialized
            if (!cam.IsCamModelEmpty && cam.FirmwareVersion != null)
            {
                // A new TCP socket is created for each managed searcher and handed over inside the
                // params object.
                SearchSessionParamsManaged ssParams = new SearchSessionParamsManaged(cam.conString,
                    new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp), 2000, searchTimeoutMs);
                sdSearcher = CreateManaged(ssParams);
            }

            return sdSearcher;
        }

        public static ISDFileSearcher CreateManaged(SearchSessionParamsManaged ssParams)
        {
            ISDFileSearcher sdSearcher = null;

            // Open search session and remove not connected devices from the list
            SDFileSearcherManaged.OpenSession(ssParams);

            // IsNewSearchSupported is read only after OpenSession has been given the same params
            // object.
            if (ssParams.IsNewSearchSupported)
            {
                sdSearcher = new SDFileSearcherManaged(ssParams);
            }
            else
            {
                sdSearcher = new SDFileSearcherB9xxManaged(ssParams);
            }

            return sdSearcher;
        }
    }

    /// <summary>
    /// Event data carrying the number of bytes downloaded and an exception, which may be null.
    /// </summary>
    public class SDFileLoadArgs : EventArgs
    {
        public long DownloadedBytes { get; private set; }
        public Exception Error { get; private set; }

        public SDFileLoadArgs(long downloadedBytes, Exception error)
        {
            DownloadedBytes = downloadedBytes;
            Error = error;
        }
    }
    public class SDFileSearcher : SDFileSearcherBase
    {
        /// <summary>
        /// Имя устройства, на котором записаны файлы
        /// </summary>
        protected string deviceName;
        /// <summary>
        /// Native search session handle; it is set to IntPtr.Zero after closing so Dispose closes
        /// it only once.
        /// </summary>
        protected IntPtr hSearch;
        /// <summary>
        /// Keeps the callback delegate reachable while native code may still call it.
        /// </summary>
        protected GCHandle gcSearchHandle;

        public SDFileSearcher(ConString conStr, string devName, int searchTimeout, IntPtr hSrch)
            : base(conStr, searchTimeout)
        {
            deviceName = devName;
            hSearch = hSrch;
        }

        /// <summary>
        /// Results arrive through FileFoundCallback while the SDK call runs, not as a return value.
        /// An interval of exactly one day (TotalDays == 1) passes; one second more is rejected.
        /// HHERR_CH_OVERFLOW is treated as success. Every other exception, including the range
        /// check, is wrapped in PerformFileSearchException; a thread abort is caught unwrapped and
        /// the runtime raises it again at the end of the catch.
        /// </summary>
        protected override void PerformSearch(TimeSpanBound interval)
        {
            VideoSource.HHERR_CODE callResult = VideoSource.HHERR_CODE.HHERR_NOERROR;
            try
            {
                if (interval == null || interval.highBound.Subtract(interval.lowBound).TotalDays > 1)
                {
                    throw new ArgumentOutOfRangeException("interval");
                }

                // The inherited snapshot flag selects snapshot files or timer/manual/alarm
                // recordings.
                HH_SEARCH_REC_FILE_EX submitInfo = GetSearchInfoStruct(interval, snapshot);

                // Call SDK-function to get file list from camera archive
                callResult = ExecNetClient.HHNET_SearchRecFileEX(hSearch, submitInfo);
                if (callResult != VideoSource.HHERR_CODE.HHERR_NOERROR &&
                    callResult != VideoSource.HHERR_CODE.HHERR_CH_OVERFLOW)
                {
                    throw new SDKResponseCodeException(conString.ip, (int)conString.port, callResult);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new PerformFileSearchException(conString.ip, interval,ex);
            }
        }

        /// <summary>
        /// Called by the SDK once per file. Names shorter than 29 characters are ignored; the first
        /// 29 characters, a 14-digit start, one separator and a 14-digit end as ParseRecordFileTime
        /// reads them, are both the dictionary key and the time bounds, so a file reported twice
        /// yields one entry.
        /// </summary>
        private void FileFoundCallback(uint dwClientID, IntPtr pRecFile)
        {
            HH_FILE_INFO_EX recFile = (HH_FILE_INFO_EX)Marshal.PtrToStructure(pRecFile, (typeof(HH_FILE_INFO_EX)));
            string fileListString = ToolsClass.ByteToStr(recFile.szFileName);

            const int fileBoundsLength = 29;
            if (String.IsNullOrEmpty(fileListString) || fileListString.Length < fileBoundsLength)
                return;

            string fileFullName = fileListString.Substring(0, fileBoundsLength);

            bool newItemAdded = false;
            Peldatro.RecordFileStream.FrameStream resultStream = null;
            DataRow resultDataRow = null;
            // The lock makes the contains-check and both adds one step against other callbacks;
            // the progress event is raised after the lock is released.
            lock (sdFileStreams)
            {
                if (!sdFileStreams.ContainsKey(fileFullName))
                {
                    ParseFileData(recFile, fileFullName, out resultStream, out resultDataRow);

                    if (resultStream != null && resultDataRow != null)
                    {
                        sdFileStreams.Add(fileFullName, resultStream);
                        sdFileDescriptions.Rows.Add(resultDataRow);
                    }
                    // An entry is added only when both the stream and the row were built, so a
                    // file whose name fails to parse leaves no trace.
                    newItemAdded = (resultStream != null && resultDataRow != null);
                }
            }

            if (newItemAdded)
            {
                OnProgressChanged(new GetFrameStreamsInProgressArgs(sdFileStreams.Count, resultStream, resultDataRow, snapshot));
            }
        }

        /// <summary>
        /// Returns both outputs as null when the times can't be parsed. Exceptions are published
        /// instead of thrown, so one bad file doesn't stop the search.
        /// </summary>
        private void ParseFileData(HH_FILE_INFO_EX hhFileInfo, string fileBounds, out Peldatro.RecordFileStream.FrameStream frameStream, out DataRow dataRow)
        {
            dataRow = null;
            frameStream = null;
            try
            {
                // Parse file time bounds and create start/finish time structs
                DateTime fileCreateTime, fileFinishTime;
                if (ParseRecordFileTime(fileBounds, out fileCreateTime, out fileFinishTime))
                {
                    dataRow = CreateDescriptorRow(sdFileDescriptions, conString, fileCreateTime,
                        "", fileBounds, (short)hhFileInfo.nRecType, fileFinishTime);
                    frameStream = new FrameStreamNetworkOnBSeries(conString, deviceName, fileBounds, hhFileInfo, false);
                }
            }
            catch (Exception ex)
            {
				// A FileTimeParsingException is published as is so that it isn't wrapped a second
				// time.
				if (ex is FileTimeParsingException)
				{
					ExceptionManager.Publish(ex);
				}
				else
				{
					ExceptionManager.Publish(new FileTimeParsingException(fileBounds, ex));
				}
            }
        }

        /// <summary>
        /// Parsing of a start/finish time of the file from a file name
        /// </summary>
        /// <param name="fileBounds">FileName</param>
        /// <param name="fileCreateTime">Start time</param>
        /// <param name="fileFinishTime">Finish time</param>
        /// <returns>Flag of success</returns>
        private bool ParseRecordFileTime(string fileBounds, out DateTime fileCreateTime, out DateTime fileFinishTime)
        {
            // Example: start 10:30:00 and finish 10:45:00 keeps a 15-minute span; start 10:30:00
            // and finish 12:00:00 (1.5 hours) becomes 10:31:00; exactly one hour is kept because
            // TotalHours is not greater than 1.
            fileCreateTime = DateTime.MinValue;
            fileFinishTime = DateTime.MinValue;

            // Characters 0–13 hold the start and 15–28 the finish; character 14 is skipped.
            string fileStartTime = fileBounds.Substring(0, 14);
            string fileEndTime = fileBounds.Substring(15, 14);

            //Parsing of a start time
            try
            {
                fileCreateTime = DateTime.ParseExact(fileStartTime, "yyyyMMddHHmmss",
                    Thread.CurrentThread.CurrentCulture);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new FileTimeParsingException(fileBounds, ex));
                // A failed start parse leaves both times at DateTime.MinValue.
                return false;
            }

            //Parsing of a finish time
            TimeSpan recordTime;
            try
            {
                fileFinishTime = DateTime.ParseExact(fileEndTime, "yyyyMMddHHmmss",
                    Thread.CurrentThread.CurrentCulture);
                recordTime = new TimeSpan(fileFinishTime.Ticks - fileCreateTime.Ticks);

                if (fileFinishTime != fileCreateTime)
                {
                    // A finish time that is earlier than the start or more than an hour later is
                    // replaced by a one-minute span.
                    if ((recordTime.TotalHours > 1) || (recordTime.Ticks <= 0))  //Strange problem - when file start time is 10:30:00 finish time is 09:30:00
                    {
                        recordTime = new TimeSpan(0, 1, 0);
                        fileFinishTime = fileCreateTime.Add(recordTime);
                    }
                }
                else
                {
                    // With equal times recordTime is zero, so this path ends with a one-minute
                    // span, e.g. 10:30:00 to 10:31:00.
                    if (recordTime.Ticks > 0)
                    {
                        fileFinishTime = fileCreateTime.Add(recordTime);
                    }
                    else
                    {
                        fileFinishTime = fileCreateTime.Add(new TimeSpan(0, 1, 0));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new FileTimeParsingException(fileBounds, ex));
                return false;
            }
            return true;
        }

        /// <summary>
        /// The delegate is stored in the struct and pinned by GCHandle so the SDK can call back
        /// during the search. Convert.ToByte throws OverflowException for a channel above 255,
        /// which PerformSearch then wraps. Both bounds go through HH_TIME to the SDK's time value.
        /// </summary>
        private HH_SEARCH_REC_FILE_EX GetSearchInfoStruct(TimeSpanBound interval, bool snapshot)
        {
            HH_SEARCH_REC_FILE_EX recFileSearch = new HH_SEARCH_REC_FILE_EX();
            recFileSearch.dwClientID = clientId;
            recFileSearch.dwSocketTimeOut = (uint)searchTimeout;
            recFileSearch.funcSearchRecFileCallback = new SearchRecFileCallbackEx(FileFoundCallback);
            gcSearchHandle = GCHandle.Alloc(recFileSearch.funcSearchRecFileCallback);

            INNER_SEARCH_REC_FILE_EX innerRecFileSearch = new INNER_SEARCH_REC_FILE_EX();
            innerRecFileSearch.nOpenChannel = Convert.ToByte((int)conString.channel);
            innerRecFileSearch.nRecType = (snapshot ? HIDISK_RECTYPE_EX.RECTYPE_EX_SNAP : HIDISK_RECTYPE_EX.RECTYPE_EX_TIMER_MANUAL_ALARM);
            innerRecFileSearch.tmStart = (uint)new HH_TIME(interval.lowBound).dwLongTime;
            innerRecFileSearch.tmEnd   = (uint)new HH_TIME(interval.highBound).dwLongTime;

            byte[] rsvdBytes = new byte[2];
            innerRecFileSearch.rsvd = rsvdBytes;

            recFileSearch.inner_srf = innerRecFileSearch;

            return recFileSearch;
        }

		/// <summary>
		/// Closes the native session, if any, and frees the callback handle, if it is allocated;
		/// calling it again does nothing more.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
            if (hSearch != IntPtr.Zero)
            {
                ExecNetClient.HHNET_CloseSearchRecInfo(hSearch);
                hSearch = IntPtr.Zero;
            }

			if (gcSearchHandle.IsAllocated)
			{
				gcSearchHandle.Free();
			}
		}
    }
    /// <summary>
    /// Searcher for the older protocol, where each file comes as a path string. Each .264 video
    /// file becomes its own stream, while .jpg snapshots are collected into multi-file
    /// FrameStreamSnapshotOnBSeries groups that split when the type changes or a file lies more
    /// than an hour from the group's first. The grouping state lives in fields that carry over from
    /// one callback to the next.
    /// </summary>
    public class SDFileSearcherB9xx : SDFileSearcher
    {
        /// <summary>
        /// Extension a reported name must contain to be processed: .jpg for snapshots, .264 for
        /// video.
        /// </summary>
        protected string fileFilter;
        /// <summary>
        /// Counts every reported entry, including those the filter skips.
        /// </summary>
        protected int filesFoundNow;
        /// <summary>
        /// Counts new entries that passed the filter, whether or not they produced a stream.
        /// </summary>
        protected int typedFilesFound;
        /// <summary>
        /// Type of the snapshot group being collected: 1 motion, 0 schedule, 2 manual, following
        /// ParseFileData.
        /// </summary>
        protected int fileType = 2; //alarm as default
        /// <summary>
        /// Type of the latest snapshot; it keeps its old value when a name sets none of the three
        /// flags.
        /// </summary>
        protected int newType = 2; //alarm as default
        /// <summary>
        /// Time of the first file in the current snapshot group; DateTime.MinValue means no start
        /// is set yet.
        /// </summary>
        protected DateTime startTime = DateTime.MinValue;
        protected DateTime fileTime = DateTime.MinValue;
        /// <summary>
        /// Paths of snapshots waiting to be turned into one stream.
        /// </summary>
        protected List<string> singleStreamFiles = new List<string>();


        public SDFileSearcherB9xx(ConString conStr, string devName, int searchTimeout, IntPtr hSrch)
            : base(conStr, devName, searchTimeout, hSrch)
        {
        }

        /// <summary>
        /// Open FrameStreamMP6onDevice files for this IP are closed before searching.
        /// </summary>
        protected override void PerformSearch(TimeSpanBound interval)
        {
            VideoSource.HHERR_CODE callResult = VideoSource.HHERR_CODE.HHERR_NOERROR;
            try
            {
                if (interval == null || interval.highBound.Subtract(interval.lowBound).TotalDays > 1)
                {
                    throw new ArgumentOutOfRangeException("interval");
                }

                FrameStreamMP6onDevice.CloseAllFiles(conString.ip);

                fileFilter = (snapshot ? ".jpg" : ".264");
                snapshot = snapshot;
                HH_SEARCH_REC_FILE submitInfo = GetSearchInfoStruct(interval, snapshot);

                // Call SDK-function to get file list from camera archive
                int reconnectionCount = 0;
                // Up to three attempts. After each failure the old session is closed and a new
                // one is opened into hSearch.
                while (reconnectionCount++ < 3)
                {
                    // If the search fails and reopening the session also fails, the loop breaks
                    // with callResult still holding the search error, which is then thrown.
                    // Example: first call fails, reopen succeeds, second call succeeds, and the
                    // search goes on; three failures throw the last code.
                    callResult = ExecNetClient.HHNET_SearchRecFile(hSearch, submitInfo);
                    if (callResult != VideoSource.HHERR_CODE.HHERR_NOERROR)
                    {
                        ExecNetClient.HHNET_CloseSearchRecInfo(hSearch);
                        hSearch = IntPtr.Zero;
                        bool isNewSearchSupported = false;
                        VideoSource.HHERR_CODE res = ExecNetClient.HHNET_OpenSearchRecInfoEx(conString.ip, conString.port,
                            conString.login, conString.password, out hSearch, out isNewSearchSupported);
                        if (res != HHERR_CODE.HHERR_NOERROR)
                        {
                            // Searcher aborted
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                if (callResult != VideoSource.HHERR_CODE.HHERR_NOERROR)
                {
                    throw new SDKResponseCodeException(conString.ip, (int)conString.port, callResult);
                }

                if (callResult == VideoSource.HHERR_CODE.HHERR_NOERROR)
                {
                    // The snapshot group still open when the search ends never met a split
                    // condition during the callbacks, so it is turned into the last stream here
                    // and the list is reset.
                    if (filesFoundNow > 0) // устройство не возвращает результат, если ничего не найдено
                    {
                        if (singleStreamFiles.Count > 0)
                        {
                            FrameStreamSnapshotOnBSeries stream=new FrameStreamSnapshotOnBSeries(conString, deviceName, singleStreamFiles, false);

                            stream.Open();

                            sdFileStreams.Add(stream.FileFullName, stream);
                            sdFileDescriptions.Rows.Add(CreateDescriptorRow(sdFileDescriptions, conString, stream.FirstFrameTime,
                                "", stream.FileName, (short)fileType, stream.LastFrameTime));
                            singleStreamFiles = new List<string>();
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new PerformFileSearchException(conString.ip, interval,ex);
            }
        }

        /// <summary>
        /// The name is cut at the first NUL character and filtered by plain substring match; the
        /// whole string serves as the dictionary key.
        /// </summary>
        private void FileFoundCallback(uint dwClientID, IntPtr pRecFile)
        {
            HH_FILE_INFO recFile = (HH_FILE_INFO)Marshal.PtrToStructure(pRecFile, (typeof(HH_FILE_INFO)));
            string tmp = ToolsClass.ByteToStr(recFile.szFileName, Encoding.ASCII);
            string fileString = tmp.Split('\0')[0];
            filesFoundNow++;
            if (fileString.Contains(fileFilter)) //фильтр файлов
            {
                bool newItemAdded = false;
                FrameStream resultStream = null;
                DataRow resultDataRow = null;

                lock (sdFileStreams)
                {
                    if (!sdFileStreams.ContainsKey(fileString))
                    {
                        ParseFileData(fileString, out resultStream, out resultDataRow);
                        typedFilesFound++;
                        if (resultStream != null && resultDataRow != null)
                        {
                            sdFileStreams.Add(fileString, resultStream);
                            sdFileDescriptions.Rows.Add(resultDataRow);
                        }
                        newItemAdded = (resultStream != null && resultDataRow != null);
                    }
                }

                if (newItemAdded)
                {
                    // Progress reports typedFilesFound, not the dictionary size, so it also counts
                    // snapshots that are still only waiting in a group.
                    OnProgressChanged(new GetFrameStreamsInProgressArgs(typedFilesFound, resultStream, resultDataRow, snapshot));
                }
            }
        }

        /// <summary>
        /// For a .jpg a stream is returned only when a waiting group is closed; the current file
        /// then starts the next group, so most snapshot callbacks add nothing. Characters 1, 2 and
        /// 3 are checked in that order as motion, schedule and manual flags, and the first '1'
        /// wins.
        /// </summary>
        private void ParseFileData(string fileString, out Peldatro.RecordFileStream.FrameStream stream, out DataRow data)
        {
            data = null;
            stream = null;
            try
            {
                if (fileString.Contains(".jpg"))
                {
                    if (fileString[1] == '1') //movement
                    {
                        newType = 1;
                    }
                    else if (fileString[2] == '1') //schedule
                    {
                        newType = 0;
                    }
                    else if (fileString[3] == '1') //manual 
                    {
                        newType = 2;
                    }

                    string tmpValue = "";
                    try
                    {
                        // The path starts at the first backslash; IndexOf returning -1 makes
                        // Substring throw, which is published below.
                        tmpValue = fileString.Substring(fileString.IndexOf("\\"));

                        //Check if there is empty space instead of _
                        if (tmpValue.Contains(" "))
                        {
                            string secondPart = tmpValue.Substring(tmpValue.LastIndexOf(' '));
                            string firstPart = tmpValue.Substring(0, 19);
                            firstPart = firstPart + secondPart;
                            tmpValue = firstPart;
                        }

                        // Backslash segment 5 is the file name and segment 3 the date. The first 8
                        // name characters are HH_mm_ss; any digits left are hundredths, e.g.
                        // 10_30_15 with 25 gives 10:30:15.250.
                        string tmpTime = tmpValue.Split('\\')[5];
                        string fileCreateTimeString = tmpTime.Split('.')[0];

                        //Получаем время
                        fileTime = DateTime.ParseExact(fileCreateTimeString.Substring(0, 8), "HH_mm_ss", Thread.CurrentThread.CurrentCulture);

                        //Получаем миллисекунды
                        if (fileCreateTimeString.Length > 8)
                            fileTime = fileTime.AddMilliseconds(Convert.ToDouble(fileCreateTimeString.Substring(8)) * 10);

                        //Получаем дату
                        DateTime tmp = System.DateTime.Parse(tmpValue.Split('\\')[3]);

                        //Собираем дату и время
                        fileTime = tmp.AddHours(fileTime.Hour).AddMinutes(fileTime.Minute).AddSeconds(fileTime.Second).AddMilliseconds(fileTime.Millisecond);
                    }
                    catch (Exception ex)
                    {
                        // On failure fileTime keeps its value from the previous file and grouping
                        // goes on with it.
                        ExceptionManager.Publish(new FileTimeParsingException(tmpValue, ex));
                    }

                    // A file more than one hour before or after startTime closes the group, e.g. a
                    // group begun at 10:00:00 closes at a file at 11:00:01. After a close
                    // startTime is MinValue, so the next file sets a new start.
                    if (startTime == DateTime.MinValue)
                    {
                        startTime = fileTime;
                    }
                    else
                    {
                        TimeSpan diff = new TimeSpan(fileTime.Ticks - startTime.Ticks);
                        if (diff.TotalHours > 1 || diff.TotalHours < -1)
                        {
                            if (singleStreamFiles.Count > 0)
                            {
                                stream = new FrameStreamSnapshotOnBSeries(conString, deviceName, singleStreamFiles, false);

                                stream.Open();
                                data = CreateDescriptorRow(sdFileDescriptions, conString, stream.FirstFrameTime,
                                    "", stream.FileName, (short)fileType, stream.LastFrameTime);
                                singleStreamFiles = new List<string>();
                                startTime = DateTime.MinValue;
                            }
                        }
                    }

                    // A type change also closes the group, under the old fileType; if the hour
                    // check just closed it, the list is empty and this step is skipped, keeping
                    // the first stream.
                    if (newType != fileType && singleStreamFiles.Count > 0)
                    {
                        stream = new FrameStreamSnapshotOnBSeries(conString, deviceName, singleStreamFiles, false);
                        stream.Open();
                        data = CreateDescriptorRow(sdFileDescriptions, conString, stream.FirstFrameTime,
                            "", stream.FileName, (short)fileType, stream.LastFrameTime);
                        singleStreamFiles = new List<string>();
                        startTime = DateTime.MinValue;
                    }

                    singleStreamFiles.Add(fileString.Substring(fileString.IndexOf("\\")));
                    fileType = newType;
                }
                else
                {
                    //Парсим время начала и окончания записи
                    DateTime fileCreateTime, fileFinishTime;
                    if (ParseVideoFileTime(fileString, out fileCreateTime, out fileFinishTime))
                    {
                        // A video with none of the three flags set is given type 0.
                        int type = 0;
                        if (fileString[1] == '1') //movement
                        {
                            type = 1;
                        }
                        else if (fileString[2] == '1') //schedule
                        {
                            type = 0;
                        }
                        else if (fileString[3] == '1') //manual 
                        {
                            type = 2;
                        }

                        // ParseVideoFileTime can leave a span longer than an hour, e.g. 10:00:00
                        // to 11:30:00, whose Hours part is 1; such files are skipped here with
                        // both outputs null.
                        if ((fileFinishTime - fileCreateTime).TotalHours > 1)
                        {
                            return;
                        }

                        // The path from the first backslash is split at its last backslash into a
                        // directory and the file name used for the row.
                        string path = fileString.Substring(fileString.IndexOf("\\"));
                        string dir = path.Substring(0, path.LastIndexOf("\\"));
                        string fileBounds = path.Substring(path.LastIndexOf("\\") + 1);
                        data = CreateDescriptorRow(sdFileDescriptions, conString, fileCreateTime,
                                    dir, fileBounds, (short)type, fileFinishTime);
                        stream = new FrameStreamMP6onDevice(conString, deviceName, path);
                       }

                }
            }
            catch (Exception ex)
            {
				if (ex is FileTimeParsingException)
				{
					ExceptionManager.Publish(ex);
				}
				else
				{
					ExceptionManager.Publish(new FileTimeParsingException(fileString, ex));
				}
            }
        }

        /// <summary>
        /// Парсим название полученного файла
        /// </summary>
        /// <param name="fileString">Название файла</param>
        /// <param name="fileCreateTime">Время создания</param>
        /// <param name="fileFinishTime">Время закрытия и записи</param>
        /// <returns>Успешность выполнения</returns>
        private bool ParseVideoFileTime(string fileString, out DateTime fileCreateTime, out DateTime fileFinishTime)
        {
            fileCreateTime = DateTime.MinValue;
            fileFinishTime = DateTime.MinValue;

            // The times are read from fixed positions 5 and 85, 19 characters each; a name shorter
            // than 104 characters makes Substring throw outside the try blocks, and ParseFileData
            // publishes it.
            string strFileCreateTime = fileString.Substring(5, 19);
            string strFileFinishTime = fileString.Substring(85, 19);

            //Парсим время создания файла
            try
            {
                fileCreateTime = DateTime.ParseExact(strFileCreateTime, "yyyy-MM-dd HH:mm:ss", Thread.CurrentThread.CurrentCulture);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new FileTimeParsingException(fileString, ex));
                return false;
            }

            //Парсим время закрытия и записи файла
            TimeSpan recordTime;
            try
            {
                fileFinishTime = DateTime.ParseExact(strFileFinishTime, "yyyy-MM-dd HH:mm:ss", Thread.CurrentThread.CurrentCulture);
                recordTime = new TimeSpan(fileFinishTime.Ticks - fileCreateTime.Ticks);


                if (fileFinishTime != fileCreateTime)
                {
                    // A finish time earlier than the start becomes a one-minute span, and equal
                    // start and finish times do as well.
                    if ((recordTime.Hours > 1) || (recordTime.Ticks <= 0))  //Strange problem - when file start time is 10:30:00 finish time is 09:30:00
                    {
                        recordTime = new TimeSpan(0, 1, 0);
                        if (fileFinishTime < fileCreateTime)
                        {
                            fileFinishTime = fileCreateTime.Add(recordTime);
                        }
                    }
                }
                else
                {
                    // Equal times give a zero recordTime, so the finish time becomes start plus
                    // one minute.
                    if (recordTime.Ticks > 0)
                    {
                        fileFinishTime = fileCreateTime.Add(recordTime);
                    }
                    else
                    {
                        fileFinishTime = fileCreateTime.Add(new TimeSpan(0, 1, 0));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new FileTimeParsingException(fileString, ex));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Times go in as HH:mm text into 6-byte buffers; the directory is # plus the low bound's
        /// date, \ipcam\ and the channel plus one, e.g. channel 0 gives \ipcam\1. Only the low
        /// bound's date is used, so an interval past midnight searches that date's directory with
        /// an end time earlier than its start. Text longer than a buffer makes Array.Copy throw.
        /// </summary>
        private HH_SEARCH_REC_FILE GetSearchInfoStruct(TimeSpanBound interval, bool snapshot)
        {
            HH_SEARCH_REC_FILE recFileSearch = new HH_SEARCH_REC_FILE();
            recFileSearch.szTime1 = new byte[6];
            recFileSearch.szTime2 = new byte[6];
            recFileSearch.szDir = new byte[261];
            recFileSearch.recType = 0;
            recFileSearch.funcSearchRecFileCallback = new RecFileCallback(FileFoundCallback);
            recFileSearch.dwClientID = clientId;
            gcSearchHandle = GCHandle.Alloc(recFileSearch.funcSearchRecFileCallback);

            byte[] t1 = ToolsClass.StrToByte(interval.lowBound.ToString("HH:mm"));
            Array.Copy(t1, recFileSearch.szTime1, t1.Length);

            byte[] t2 = ToolsClass.StrToByte(interval.highBound.ToString("HH:mm"));
            Array.Copy(t2, recFileSearch.szTime2, t2.Length);

            byte[] d = ToolsClass.StrToByte("#" + interval.lowBound.ToString("yyyy-MM-dd") + "\\ipcam\\" + (conString.channel + 1).ToString());
            Array.Copy(d, recFileSearch.szDir, d.Length);

            return recFileSearch;
        }
    }
}
