/*
 * Pushes firmware or settings templates to a B900-series camera, lists recordings and snapshots
 * stored on it, builds a live-view player, and restores or copies the camera's settings.
 * UpdateFirmware either loads a .bst template into the camera or sends an update file through
 * ExecNetClient.HHNET_Update, connecting first when offline and preparing a timer whose handler
 * reports one percent per tick. GetFrameStreams splits a time range into per-day searches and
 * passes FileFoundCallback to the native search. The callback sends each matching name to
 * ParseFileData, which turns video files into single streams and groups .jpg snapshots into
 * batches. These methods share instance fields (retStreams, tbl, foundFiles, singleStreamFiles,
 * startTime, fileType, fileDuration and the counters), and GetFrameStreams resets the outputs and
 * counters before searching so the callback writes straight into the caller's results.
 */
namespace b900Cam
{
    using Peldatro;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Timers;
    using System.IO;

    using VideoSource;
    using Peldatro.Camera;
    using Peldatro.Player;
    using Peldatro.RecordFileStream;
    using Peldatro.BSeries.PlayerSDK;
    using Peldatro.TemplateRepositor;

    using Peldatro.BSeries.CamSettings;
    using CamSettings = Peldatro.BSeries.CamSettings;

    using Microsoft.ApplicationBlocks.ExceptionManagement;

    public partial class B900Cam : BSeriesBaseCamera
    {
        #region Common section

        /// <summary>
        /// Decides whether resolution is handled among the video options. It is true for the eight
        /// listed B900DeviceType values, or when ChineseDeviceType comes after
        /// DVS_MACHINE_512_720P, since &gt; compares the underlying enum values.
        /// </summary>
        public bool ResolutionInVideoOptions()
        {
            return 
                DeviceType == B900DeviceType.DeviceB9512M3 ||
                DeviceType == B900DeviceType.DeviceB9512S ||
                DeviceType == B900DeviceType.DeviceB9501 ||
                DeviceType == B900DeviceType.DeviceB9502 ||
                DeviceType == B900DeviceType.DeviceB9503 ||
                DeviceType == B900DeviceType.DeviceB9503P ||
                DeviceType == B900DeviceType.DeviceB950xxx ||
                DeviceType == B900DeviceType.DeviceB9SH201xHD ||
                ChineseDeviceType > DVS_MACHINE_TYPE.DVS_MACHINE_512_720P;
        }

        /// <summary>
        /// Sends a file to the camera. A path containing ".bst" anywhere is treated as a settings
        /// template and applied with LoadTemplate. Any other path must exist and carry one of five
        /// update extensions, matched case-sensitively against FileInfo.Extension, so ".UOT" is
        /// rejected. Template failures surface as CameraParamsSetException and update failures as
        /// FirwareUpdateException wrapping the cause.
        /// </summary>
        public override void UpdateFirmware( string file)
        {
            
            // Progress restarts at zero so the timer handler counts this upload from 0 up to 95.
            lastProgress = 0;
            if (file.Contains(".bst"))
            {
                try
                {
                    TextTemplateRepositor tRepository = new TextTemplateRepositor();
                    List<SettingsItemDescription> parameters = new List<SettingsItemDescription>();
                    tRepository.Filename = file;
                    String groupName = "", comment = "";  
                    Guid templateTS = Guid.Empty;
                    Boolean isStaticTeplate = false; // template is common for all device type
                    String dynamicTemplateName = "";

                    // Fills parameters from the template file; the ref arguments receive group,
                    // comment, static flag and dynamic name, none of which are used further here.
                    tRepository.LoadParamsFromRepository( parameters, ref groupName, ref comment, templateTS, ref isStaticTeplate, ref dynamicTemplateName);
                    // templateName records the file path before LoadTemplate applies the
                    // parameters.
                    templateName = file;
                    this.LoadTemplate( parameters);
                }
                catch( Exception exc)
                {
                    throw new CameraParamsSetException( conString, "template", exc);
                }
            }
            else
            {

                try
                {
                    FileInfo fi = new FileInfo(file);
                    // A missing file is raised here and then wrapped by the catch below, so
                    // callers see FirwareUpdateException rather than FileNotFoundException.
                    if ( !fi.Exists)
                    {
                        throw new FileNotFoundException( String.Format( b900Messages.MSG_FileNotFound, file));
                    }

                    // file types 
                    // uke - ИК контроллер
                    // uot - OS
                    // uoc - APP
                    // uwe - Web
                    CamSettings.UPDATE_TYPE uType;

                    // Extension includes the leading dot. Example: "fw.uwe" gives ".uwe" and
                    // HH_UPDATE_WEB, while "fw.bin" throws UnknownFirmwareTypeException with
                    // "*..bin", which the catch below also wraps.
                    switch (fi.Extension)
                    {
                        case ".uke":
                            uType = CamSettings.UPDATE_TYPE.HH_UPDATE_UKEYREMOTER;
                            break;
                        case ".uot":
                            uType = CamSettings.UPDATE_TYPE.HH_UPDATE_OS;
                            break;
                        case ".uwe":
                            uType = CamSettings.UPDATE_TYPE.HH_UPDATE_WEB;
                            break;
                        case ".uoc":
                            uType = CamSettings.UPDATE_TYPE.HH_UPDATE_APP;
                            break;
                        case ".udx":
                            uType = CamSettings.UPDATE_TYPE.HH_UPDATE_DMN;
                            break;
                        default:
                            throw new UnknownFirmwareTypeException("*."+ fi.Extension);
                    }

                    // A temporary connection is set up here when the status is DVR_OFFLINE, and
                    // _connectedForUpload records it. Upload only starts when a logon handle exists;
                    // otherwise nothing is sent and no error is raised.
                    if (this.status == ConStatus.DVR_OFFLINE)
                    {
                        Connect();
                        _connectedForUpload = true;
                    }
                    if ( _hLogon != IntPtr.Zero)
                    {
                        // The path is kept in _uploadPath so the timer handler can name the file
                        // in each progress report.
                        _uploadPath = file;
                        // A new timer is created for each update. The Elapsed handler adds one
                        // percent per tick up to 95, so the interval sets how long the bar takes:
                        // at 500 ms it reaches 95 after 47.5 s, and at 150 ms after 14.25 s.
                        // Extensions other than .uwe and .uot keep the System.Timers.Timer default
                        // of 100 ms, which gives 9.5 s.
                        firmwareProgressTimer = new System.Timers.Timer();
                        if (fi.Extension == ".uwe")
                        { 
                            // 9512P: possible to pass 1 percent every 500 ms, then after 100 iteractions progress bar
                            // is to be stopped
                            if (DeviceType == B900DeviceType.DeviceB9512M3 ||
                                DeviceType == B900DeviceType.DeviceB9501 ||
                                DeviceType == B900DeviceType.DeviceB9512S)
                            {
                                firmwareProgressTimer.Interval = 500;
                            }
                            else if (DeviceType == B900DeviceType.DeviceB9503P)
                            {
                                firmwareProgressTimer.Interval = 350;
                            }
                            else
                            {
                                firmwareProgressTimer.Interval = 150;
                            }
                        }
                        else if (fi.Extension == ".uot")
                        {
                            // OS images get slower ticks than web images: at 1500 ms, 95 percent
                            // takes 142.5 s, and at 900 ms it takes 85.5 s.
                            if (DeviceType == B900DeviceType.DeviceB9512M3)
                            {
                                firmwareProgressTimer.Interval = 1500;
                            }
                            else if (DeviceType == B900DeviceType.DeviceB9501 ||
                                DeviceType == B900DeviceType.DeviceB9512S)
                            {
                                firmwareProgressTimer.Interval = 1200;
                            }
                            else if (DeviceType == B900DeviceType.DeviceB9503P)
                            {
                                firmwareProgressTimer.Interval = 1100;
                            }
                            else
                            {
                                firmwareProgressTimer.Interval = 900;
                            }
                        }
                        // Both handlers are attached before HHNET_Update begins the transfer; the
                        // timer itself is not started in this method.
                        firmwareProgressTimer.Elapsed += new ElapsedEventHandler(firmwareProgressTimer_Elapsed);
                        FileUploadFinished += new FileUploadFinishedHandler(B900Cam_FileUploadFinished);

                        // Hands the logon handle, update type and path to the network client; its
                        // return value is not checked here.
                        CamSettings.ExecNetClient.HHNET_Update(_hLogon, uType, file);

                        if (uType == CamSettings.UPDATE_TYPE.HH_UPDATE_DMN)
                        {
                            // For .udx updates, the calling thread then blocks for 180,000 ms
                            // (three minutes) before the method returns.
                            System.Threading.Thread.Sleep(180000);
                        }

                    }
                }
                catch (Exception exc)
                {
                    // Every failure in this branch, including the missing file and the unknown
                    // extension, comes out as FirwareUpdateException carrying the connection
                    // string.
                    throw new FirwareUpdateException( conString, exc);
                }
                finally
                {
                    // Runs on success and on failure, and also when no logon handle existed, so
                    // updateInProgress is true after any call through the firmware branch.
                    updateInProgress = true;
                }
            }
        }

        /// <summary>
        /// Timer callback, raised by System.Timers.Timer on a thread-pool thread. Each tick reports
        /// one more percent through OnFileUploadInProgress; once lastProgress reaches 95 the timer
        /// stops, so this handler never reports more than 95.
        /// </summary>
        private void firmwareProgressTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (lastProgress < 95 )
            {
                lastProgress++;
                OnFileUploadInProgress(this, _uploadPath, lastProgress);
            }
            else
            {
                firmwareProgressTimer.Stop();
            }
        }


        /// <summary>
        /// Lists recordings or snapshots stored on the device for the given range. Day-sized
        /// subintervals go through the native record search one by one, and FileFoundCallback
        /// collects results into retStreams and tbl, which are the same objects handed back as
        /// streams and descriptor. The return value is the code of the last search step; an
        /// inverted range returns HHERR_INVALID_PARAMETER, and search failures surface as
        /// RemoteFileSearchException.
        /// </summary>
        public override HHERR_CODE GetFrameStreams(TimeSpanBound interval, out List<FrameStream> streams, out DataTable descriptor, bool snapshot)
        {
            HHERR_CODE ret = HHERR_CODE.HHERR_FAIL;

            // Aliasing the out list with retStreams lets the callback append straight into the
            // caller's list.
            streams = retStreams = new List<FrameStream>();

            descriptor = tbl = new DataTable();

            try
            {
                // DeviceName goes into every stream created below, so it is filled first when
                // empty.
                if (this.DeviceName == null || this.DeviceName == "")
                {
                    FillCamInfo();
                }
                
                // FileFoundCallback matches this filter as a substring of each found name: ".jpg"
                // in snapshot mode, ".264" for video.
                if (snapshot)
                {
                    fileFilter = ".jpg";
                }
                else
                {
                    fileFilter = ".264";
                }

                IntPtr recFileHandle = IntPtr.Zero;


                // These columns match the rows built by ParseFileData and by the snapshot flush
                // below; MOTIONDETECTION holds the type 0, 1 or 2 taken from flag characters of
                // the file name.
                descriptor.Columns.Add("TIMETAG", typeof(DateTime));
                descriptor.Columns.Add("DESTINATION");
                descriptor.Columns.Add("FILENAME");
                descriptor.Columns.Add("FILESIZE", typeof(Int32));
                descriptor.Columns.Add("DEVICEIP");
                descriptor.Columns.Add("DEVICETYPE");
                descriptor.Columns.Add("MOTIONDETECTION", typeof(Int16));
                descriptor.Columns.Add("CLOSE_TIMETAG", typeof(DateTime));
                descriptor.Columns.Add("CHANNEL", typeof(Int16));

                // Returns before any search starts; the outer finally still clears foundFiles.
                if (interval.highBound < interval.lowBound)
                {
                    return HHERR_CODE.HHERR_INVALID_PARAMETER;
                }

                if (interval.highBound == DateTime.MaxValue)
                {
                    interval.highBound = DateTime.Now.AddDays(1); // = HH_aSearchRecFile searches up to only current time
                    // MP6 allows interval.highbound value like 2018-01-01 12:12, if data contains 12:12:00, it's OK
                    // IMPORTANT: If interval.highBound = DateTime.Now, HH_aSearchRecFile will not find files!
                }

                List<TimeSpanBound> tsbToSearch = new List<TimeSpanBound>();

                // A low bound on the DateTime.MinValue date selects backward-scan mode, which
                // starts with today 00:00–23:59 and later queues earlier days. A range within one
                // day is searched as given.
                if (interval.lowBound.Date == DateTime.MinValue)
                {
                    // only current date should be searched
                    DateTime ld = DateTime.Now.Date; // start from midnight
                    DateTime hd = DateTime.Now.Date.AddHours(23).AddMinutes(59);

                    tsbToSearch.Add(new TimeSpanBound(ld, hd));
                }
                else if ( interval.lowBound.Date == interval.highBound.Date)
                {
                    // get the only interval
                    tsbToSearch.Add( interval);
                }
                else
                {
                    // 864000000000 is the number of ticks in a day, so these are whole-day
                    // numbers. Example: day D 14:00 to day D+2 09:00 gives D 14:00–23:59 first,
                    // the loop adds D+1 00:00–23:59, and the last entry is D+2 00:00–09:00.
                    long ldLong = interval.lowBound.Date.Ticks / 864000000000;
                    long hdLong = interval.highBound.Date.Ticks / 864000000000;

                    DateTime ld = interval.lowBound;
                    DateTime hd = new DateTime( 
                        interval.lowBound.Year, interval.lowBound.Month, interval.lowBound.Day);
                        hd = hd.AddHours(23).AddMinutes(59);

                    tsbToSearch.Add( new TimeSpanBound(ld, hd));

                    // Only days strictly between the two ends are added whole; for adjacent days
                    // the loop body never runs and just the two partial days are searched.
                    for ( long i = ldLong + 1; i <= hdLong - 1; i++)
                    {
                        ld = new DateTime( i* 864000000000); // start from midnight
                        hd = new DateTime( i* 864000000000).AddMinutes(59).AddHours(23);

                        tsbToSearch.Add( new TimeSpanBound(ld, hd));
                    }

                    hd = interval.highBound;
                    ld = new DateTime( 
                        interval.highBound.Year, interval.highBound.Month, interval.highBound.Day);

                    tsbToSearch.Add( new TimeSpanBound(ld, hd));
                }

                // The same search structure is reused for every subinterval. szTime1 and szTime2
                // take the five "HH:mm" characters in a 6-byte array, leaving the last byte zero,
                // and szDir has room for 261 bytes.
                CamSettings.HH_SEARCH_REC_FILE arstr = new CamSettings.HH_SEARCH_REC_FILE();
                arstr.szTime1 = new byte[6];
                arstr.szTime2 = new byte[6];
                arstr.szDir = new byte[261];
                arstr.recType = 0; // search all types of files
                arstr.funcSearchRecFileCallback = FileFoundCallback;
                // The GCHandle keeps the callback delegate reachable while native code can call
                // it; the finally below frees it after all subintervals are searched.
                GCHandle fileFoundDelegateHandle = GCHandle.Alloc(arstr.funcSearchRecFileCallback);
                arstr.dwClientID = (uint)NetClientStartup.GetID();
                try
                {
                    // subsearchCount counts consecutive empty days in backward-scan mode.
                    // typedFilesFound counts names that pass the filter over the whole call and
                    // feeds the progress reports.
                    int subsearchCount = 0;
                    typedFilesFound = 0;
                    // tsbToSearch.Count is re-read on each pass, so days appended during the
                    // backward scan are searched by this same loop.
                    for ( int s = 0; s < tsbToSearch.Count; s++)
                    {

                        // Reset for each subinterval; the callback increments it for every file
                        // reported, whether or not it matches the filter.
                        filesFoundNow = 0;

                        byte[] timeStr;
                        TimeSpanBound tsb = tsbToSearch[s];
                        timeStr = ToolsClass.StrToByte( tsb.lowBound.ToString( "HH:mm"));
                        Array.Copy( timeStr, arstr.szTime1, timeStr.Length);
                        timeStr = ToolsClass.StrToByte( tsb.highBound.ToString( "HH:mm"));
                        Array.Copy( timeStr, arstr.szTime2, timeStr.Length);

                        // Example: for channel 0 and a low bound on day D, the directory is "#",
                        // then D as yyyy-MM-dd, then "\ipcam\1", because the channel number is
                        // shifted up by one.
                        timeStr = ToolsClass.StrToByte(String.Format(@"#" + @"{0:yyyy-MM-dd}" + @"\ipcam\" + @"{1}"
                            , tsb.lowBound, conString.channel + 1)); // corresponding to HH_RULE_BY_NODE of device
                        Array.Copy(timeStr, arstr.szDir, timeStr.Length);

                        try
                        {
                            DateTime t1 = DateTime.Now;
                            // network is very slow: 1 search (2 weeks /slow search) is faster than 2 searches (2 weeks / fast search)
                            ret = HHERR_CODE.HHERR_OPENRECINFO_FALL;

                            // Search handles for this device IP are closed before a new search
                            // session is opened.
                            FrameStreamMP6onDevice.CloseAllFiles(conString.ip); // this operates with hanldes, not open files directly
                            // Up to three attempts to open a search session. A failed open moves
                            // on to the next attempt, and a successful open gets up to three
                            // search calls.
                            for (int i = 0; i < 3; i++) // multiple tries to open File Descriptor
                            {
                                ret = CamSettings.ExecNetClient.HHNET_OpenSearchRecInfo(
                                    conString.ip,
                                    conString.port,
                                    conString.login,
                                    conString.password,
                                    out recFileHandle);

                                if (ret == HHERR_CODE.HHERR_SUCCESS)
                                {
                                    for (int j = 0; j < 3; j++) // multiple tries to search files
                                    {
                                        ret = CamSettings.ExecNetClient.HHNET_SearchRecFile(recFileHandle, arstr);

                                        if (ret == HHERR_CODE.HHERR_SUCCESS)
                                        {
                                            break;
                                        }
                                    }

                                    if (ret == HHERR_CODE.HHERR_SUCCESS)
                                    {
                                        // ParseFileData emits a snapshot batch only when a later
                                        // file breaks it, so files still pending after this
                                        // subinterval are emitted here as one snapshot stream and
                                        // the list is emptied.
                                        if (filesFoundNow > 0 && singleStreamFiles.Count > 0)
                                        {
                                            // Add curent snapshots interval
                                            FrameStreamSnapshotOnBSeries snapshotFile = new FrameStreamSnapshotOnBSeries(
                                                conString, DeviceName, singleStreamFiles);

                                            snapshotFile.Open();

                                            streams.Add(snapshotFile);

                                            DataRow strmData = tbl.NewRow();
                                            strmData["TIMETAG"] = snapshotFile.FirstFrameTime;
                                            strmData["DESTINATION"] = "";
                                            strmData["FILENAME"] = snapshotFile.FileName;
                                            strmData["FILESIZE"] = 0;
                                            strmData["DEVICEIP"] = conString.ip;
                                            strmData["DEVICETYPE"] = "";
                                            strmData["MOTIONDETECTION"] = fileType;
                                            strmData["CLOSE_TIMETAG"] = snapshotFile.LastFrameTime;
                                            strmData["CHANNEL"] = (Int16)conString.channel;

                                            tbl.Rows.Add(strmData);

                                            singleStreamFiles = new List<string>();
                                        }
                                        // conventional search doesn't imply subsearches
                                        if ( interval.lowBound != DateTime.MinValue)
                                        {
                                            break;
                                        }


                                        // Backward-scan mode only. The counter resets on any day
                                        // that returned files and grows on empty days, and eight
                                        // consecutive empty days end the scan. Example: files
                                        // today and none on the eight days before means today plus
                                        // those eight days are searched, then the scan stops.
                                        if (filesFoundNow > 0)
                                        {
                                            subsearchCount = 0; // files ARE found -> forget about the previos unsuccessful attempts                                        
                                        }
                                        else // HH_SearchRecFileCallback is not called, since no files found
                                        {
                                            subsearchCount++;
                                        }

                                        // While nothing has been collected, each such day raises a
                                        // progress event with count 0 and no stream or row.
                                        if (foundFiles == null || foundFiles.Count == 0)
                                        {
                                            OnGetFrameStreamsInProgress(this, new GetFrameStreamsInProgressArgs(0, null, null));
                                        }
                                         

                                        if (subsearchCount >= 8) // ~2 weeks
                                        {
                                            // exhaust all the 2000 weeks = 41 years
                                            break;
                                        }

                                        // create subinterval to search
                                        // two weeks before ( in theory search every day, but in fact en year is enough to fit in 2 weeks)
                                        tsbToSearch.Add(new TimeSpanBound(tsb.lowBound.AddDays(-1), tsb.highBound.AddDays(-1) ));
                               
                                        // Leaves the retry loop; the outer loop searches the day
                                        // just appended.
                                        break;
                                    }
                                    else
                                    {
                                        // After three failed search calls, the failure is thrown
                                        // at once if nothing has been collected in this call.
                                        // Otherwise it is first published through ExceptionManager
                                        // and the retry loop is left.
                                        if (foundFiles == null || foundFiles.Count == 0)
                                        {
                                            throw new RemoteFileSearchException(conString, tsb, interval, ret);
                                        }
                                        else
                                        {
                                            ExceptionManager.Publish( new RemoteFileSearchException(conString, tsb, interval, ret)); // don't fail - save side information
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            // Any non-success code left after the attempts, whether from opening
                            // or searching, ends in RemoteFileSearchException for this
                            // subinterval.
                            if (ret != HHERR_CODE.HHERR_SUCCESS)
                            {
                                throw new RemoteFileSearchException(conString, tsb, interval, ret);
                            }
                        }
                        finally
                        {
                            // The session handle is closed after each subinterval whatever
                            // happened, and zeroed so a failed open in the next subinterval does
                            // not close it again.
                            if ( recFileHandle != IntPtr.Zero)
                            {
                                CamSettings.ExecNetClient.HHNET_CloseSearchRecInfo( recFileHandle);
                                recFileHandle = IntPtr.Zero;
                            }
                        }
                    }

                }
                finally
                {
                    if (fileFoundDelegateHandle.IsAllocated)
                    {
                        fileFoundDelegateHandle.Free();
                    }
                }

                // A second try to fill the device info after searching; any error from it is
                // ignored.
                if (this.DeviceName.Length == 0)
                {
                    try
                    {
                        FillCamInfo();
                    }
                    catch
                    {
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // so happened that threads was aborted in consequence of log off command
                // terminate thread taking no measures
            }
            catch (Exception exc)
            {
                // Search errors pass through as they are; anything else is wrapped with the whole
                // interval and the last code.
                if (exc is RemoteFileSearchException)
                {
                    throw exc;
                }
                else
                {
                    throw new RemoteFileSearchException(conString, interval, ret, exc);
                }
            }
            finally
            {
                // Cleared on every exit, so the duplicate check in the next call starts empty.
                foundFiles.Clear();
            }

            return ret;
        }

        /// <summary>
        /// Builds a player for live view. With hardware titles, a b900Player is created, its ID is
        /// registered for this camera, and audio is switched on when the camera has audio enabled.
        /// Otherwise a GroundPlayer is built from the OSD and video option settings.
        /// </summary>
        public override IAMPlayer GetVideoPlayer()
        {
            IAMPlayer ret = null;

            if (this.isHardwareTitleUsing == true)
            {
                b900Player.b900Player player = new b900Player.b900Player();

                InitPlayerSDK.Instance.RegisterPlayerIDForCamera(this.cameraID, player.PlayerID);


                if ( this.isAudioEnabled)
                {
                    wrapperPlayer.HH5PLAYER_SetAudio((ushort)player.PlayerID, true);
                }

                ret = player;
            }
            else
            {
                IAMVideoOptions vOptions = GetOSDVideoConfig();
                // Audio is requested when either listening or talking is on; the crop flag is true
                // only when the CropImage bit is set in SpecialParams.
                ret = new GroundPlayer(conString, streamInfo, GetOSDConfig(), vOptions, IsAudioOn || IsTalkOn, 
                    (this.SpecialParams.IsImageCropEnabled & CameraSpecialParams.CropImage) == CameraSpecialParams.CropImage,false);
            }

            return ret;
        }
        #endregion
        #region 3Play Architecture

        /// <summary>
        /// Turns one file name from the device search into a stream and a descriptor row. A video
        /// name gives one stream per file and returns true when accepted. A .jpg name is added to
        /// singleStreamFiles and yields a snapshot stream only when a batch closes, with the return
        /// value left false, so callers check stream and data rather than the result. Parsing
        /// errors are published, not thrown.
        /// </summary>
        private bool ParseFileData(string fileString, out FrameStream stream, out DataRow data)
        {
            bool ret = false;
            data = null;

            stream = null;
            try
            {
                // Flag characters at positions 1 to 3 choose the type: '1' at position 1 gives 1,
                // at position 2 gives 0, and at position 3 gives 2. With no flag set, newType
                // keeps its value from the previous file.
                if (fileString.Contains(@".jpg"))
                {
                    // remove address adding
                    if (fileString[1] == '1')
                    {
                        newType = 1;
                    }
                    else if (fileString[2] == '1')
                    {
                        newType = 0;
                    }
                    else if (fileString[3] == '1')
                    {
                        newType = 2;
                    }

                    string fn = "";
                    try
                    {
                        // The path starts at the first backslash. If it contains a space, the
                        // first 19 characters are joined to the text from the last space onward,
                        // dropping the part in between.
                        fn = fileString.Substring(fileString.IndexOf(@"\"));
                        if (fn.Contains(" "))
                        {
                            string dPart, sPart;
                            dPart = fn.Substring(fn.LastIndexOf(' '));
                            sPart = fn.Substring(0, 19);
                            sPart = sPart + dPart;
                            fn = sPart;
                        }

                        // After splitting on backslashes, element 5 is the file name and element 3
                        // the date folder. The name's first eight characters are "HH_mm_ss", and
                        // any digits after them count in tens of milliseconds: "12_30_4507.jpg"
                        // gives 12:30:45 plus 70 ms.
                        String fnMask = fn.Split('\\')[5];
                        string fSec = fnMask.Split('.')[0];
                        fileTime = DateTime.ParseExact(fSec.Substring(0, 8), "HH_mm_ss", System.Threading.Thread.CurrentThread.CurrentCulture);
                        if (fSec.Length > 8)
                        {
                            fileTime = fileTime.AddMilliseconds(Convert.ToDouble(fSec.Substring(8))*10);
                        }
                        DateTime pDate = DateTime.Parse(fn.Split('\\')[3]);
                        // Combines the date from the folder with the clock time from the name.
                        fileTime = pDate.
                            AddHours(fileTime.Hour).
                            AddMinutes(fileTime.Minute).
                            AddSeconds(fileTime.Second).
                            AddMilliseconds(fileTime.Millisecond);
                    }
                    catch (Exception exc)
                    {
                        // On a parse error, fileTime keeps the previous file's value and the
                        // grouping below uses it.
                        ExceptionManager.Publish( new FileTimeParsingException( fn, exc));
                    }

                    // A batch spans at most one hour from its first file. Example: a first file at
                    // 10:00 starts the batch, and a file at 11:05 is 65 minutes away, so the
                    // pending batch is emitted and the 11:05 file joins the new one.
                    if (startTime == DateTime.MinValue)
                    {
                        startTime = fileTime;
                    }
                    else
                    {
                        TimeSpan tSpan = new TimeSpan(fileTime.Ticks - startTime.Ticks);
                        if (tSpan.TotalHours > 1 || tSpan.TotalHours < -1)
                        { // resulting file of snapshot files
                            if (singleStreamFiles.Count > 0)
                            {
                                FrameStreamSnapshotOnBSeries snapshotFile = new FrameStreamSnapshotOnBSeries(
                                    conString, DeviceName, singleStreamFiles);

                                snapshotFile.Open();

                                stream = snapshotFile;

                                data = tbl.NewRow();
                                data["TIMETAG"] = snapshotFile.FirstFrameTime;
                                data["DESTINATION"] = "";
                                data["FILENAME"] = snapshotFile.FileName;
                                data["FILESIZE"] = 0;
                                data["DEVICEIP"] = conString.ip;
                                data["DEVICETYPE"] = "";
                                data["MOTIONDETECTION"] = fileType;
                                data["CLOSE_TIMETAG"] = snapshotFile.LastFrameTime;
                                data["CHANNEL"] = (Int16)conString.channel;

                                singleStreamFiles = new List<string>();

                                startTime = DateTime.MinValue; // reset, take 1st file in the following interval
                            }
                        }
                    }

                    // A change of type also closes the batch. Because the list is emptied when the
                    // hour rule fires, at most one stream is emitted per call.
                    if (newType != fileType && singleStreamFiles.Count > 0)
                    {

                        FrameStreamSnapshotOnBSeries snapshotFile = new FrameStreamSnapshotOnBSeries(
                            conString, DeviceName, singleStreamFiles);

                        snapshotFile.Open();

                        stream = snapshotFile;

                        data = tbl.NewRow();
                        data["TIMETAG"] = snapshotFile.FirstFrameTime;
                        data["DESTINATION"] = "";
                        data["FILENAME"] = snapshotFile.FileName;
                        data["FILESIZE"] = 0;
                        data["DEVICEIP"] = conString.ip;
                        data["DEVICETYPE"] = "";
                        data["MOTIONDETECTION"] = fileType;
                        data["CLOSE_TIMETAG"] = snapshotFile.LastFrameTime;
                        data["CHANNEL"] = (Int16)conString.channel;

                        singleStreamFiles = new List<string>();

                        startTime = DateTime.MinValue; // reset, take 1st file in the following interval
                    }

                    // The file is added after any flush, so each call leaves it in the batch that
                    // is currently open.
                    singleStreamFiles.Add(fileString.Substring(fileString.IndexOf(@"\")));
                    fileType = newType;

                }
                else
                {
                    // A stream is built for each video path but returned only if the row is
                    // accepted below.
                    string filePath = fileString.Substring(fileString.IndexOf(@"\"));

                    FrameStreamMP6onDevice stream1 = new FrameStreamMP6onDevice(conString, DeviceName, filePath);

                    DateTime date, endDate;

                    date = DateTime.MinValue;
                    endDate = DateTime.MinValue;

                    string ser1, ser2;
                    // Start and end times are read at fixed offsets, 19 characters from positions
                    // 5 and 85, in "yyyy-MM-dd HH:mm:ss" format; an unreadable start time drops
                    // the file.
                    ser1 = fileString.Substring(5, 19);
                    ser2 = fileString.Substring(85, 19);

                    try
                    {
                        date = DateTime.ParseExact(ser1, @"yyyy-MM-dd HH:mm:ss", System.Threading.Thread.CurrentThread.CurrentCulture);
                    }
                    catch (Exception exc)
                    {
                        ExceptionManager.Publish(new FileTimeParsingException(fileString, exc));
                        return false;
                    }

                    try
                    {
                        endDate = DateTime.ParseExact(ser2, @"yyyy-MM-dd HH:mm:ss", System.Threading.Thread.CurrentThread.CurrentCulture);

                        // fileDuration is a field carried from file to file. A real end time sets
                        // it, and it is replaced by one minute when its Hours component is above
                        // 1: 2 h 10 min becomes 1 min while endDate keeps the parsed value. When
                        // the end equals the start, the last known duration, or else one minute,
                        // gives the end time.
                        if (endDate != date)
                        {
                            fileDuration = new TimeSpan(endDate.Ticks - date.Ticks);

                            if (fileDuration.Hours > 1 || fileDuration.Ticks == 0)
                            {
                                fileDuration = new TimeSpan(0, 1, 0);
                            }
                        }
                        else
                        {
                            if (fileDuration.Ticks > 0)
                            {
                                endDate = date.Add(fileDuration);
                            }
                            else
                            {
                                endDate = date.Add(new TimeSpan(0, 1, 0));
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // SDK determines the file (not directory) name pretty well, so in case of problems 
                        // the program can leave it as is, attempting to convert it later, when
                        // date and time are known
                        ExceptionManager.Publish(new FileTimeParsingException(fileString, exc));
                    }

                    // Uses the same flag positions as the .jpg branch, but with no flag set the
                    // type falls back to 2.
                    int iCurrFileType = 0;
                    if (fileString[1] == '1')
                    {
                        iCurrFileType = 1;
                    }
                    else if (fileString[2] == '1')
                    {
                        iCurrFileType = 0;
                    }
                    else if (fileString[3] == '1')
                    {
                        iCurrFileType = 2;
                    }
                    else
                    {
                        iCurrFileType = 2;
                    }

                    // Files longer than one hour get no row and return false: 10:00:00 to 10:59:59
                    // is accepted, while 10:00 to 11:30 is rejected. If end parsing failed,
                    // endDate stays DateTime.MinValue, the difference is negative, and the row is
                    // still built.
                    if ((endDate - date).TotalHours <= 1)
                    {
                        data = tbl.NewRow();

                        data["TIMETAG"] = date;
                        // DESTINATION and FILENAME come from splitting the path at its last
                        // backslash.
                        data["DESTINATION"] = filePath.Substring(0, filePath.LastIndexOf(@"\"));
                        data["FILENAME"] = filePath.Substring(filePath.LastIndexOf(@"\") + 1);
                        data["FILESIZE"] = 0;
                        data["DEVICEIP"] = conString.ip;
                        data["DEVICETYPE"] = "";
                        data["MOTIONDETECTION"] = iCurrFileType;
                        data["CLOSE_TIMETAG"] = endDate;
                        data["CHANNEL"] = (Int16)conString.channel;

                        stream = stream1;
                        ret = true;
                    }
                    else
                    {
                        ret = false;
                    }

                }
            }
            catch ( Exception exc)
            {
                // Any error in this method is published as FileTimeParsingException rather than
                // rethrown.
                if ( exc is FileTimeParsingException)
                {
                    ExceptionManager.Publish(exc);
                }
                else
                {
                    ExceptionManager.Publish(new FileTimeParsingException( fileString, exc));
                }
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Called by the native search for each file found. The HH_FILE_INFO structure is copied
        /// from the pointer, zero bytes are dropped from its name, and names that match fileFilter
        /// and have not been seen yet are parsed; accepted streams and rows go into retStreams and
        /// tbl. Holding the lock on foundFiles keeps two callbacks from updating the shared lists
        /// and counters at the same time.
        /// </summary>
        void FileFoundCallback(uint dwClientID, IntPtr pRecFile)
        {

            int nSize = Marshal.SizeOf(typeof(CamSettings.HH_FILE_INFO));
            CamSettings.HH_FILE_INFO recFile = new CamSettings.HH_FILE_INFO();

            recFile = (CamSettings.HH_FILE_INFO)Marshal.PtrToStructure(pRecFile, typeof(CamSettings.HH_FILE_INFO));

            lock (foundFiles)
            {
                string fileInfoString = ToolsClass.ByteToStr(recFile.szFileName.Where(b => b != 0).ToArray());
                filesFoundNow++; // this count ALL files found
                // The duplicate check compares the full name string, so a name reported again in
                // an overlapping subinterval is counted in filesFoundNow but parsed only once.
                if (fileInfoString.Contains(fileFilter) && foundFiles.Contains(fileInfoString) == false)
                {
                    foundFiles.Add(fileInfoString);

                    FrameStream stream;
                    DataRow dr;

                    ParseFileData(fileInfoString, out stream, out dr); 
                    // Counts every name that passes the filter, including .jpg names held in a
                    // pending batch and video files that ParseFileData rejects.
                    typedFilesFound++; // here only files of given type (720 vs CIF) == number of visual elements to display

                    if (stream != null && dr != null)
                    {
                        retStreams.Add(stream);
                        tbl.Rows.Add(dr);
                    }

                    // Raised for every name that passes the filter, with a null stream and row
                    // when nothing was produced.
                    OnGetFrameStreamsInProgress(this, new GetFrameStreamsInProgressArgs(typedFilesFound, stream, dr));
                }
            }
        }


        #endregion
        #region Repositor properties

        /// <summary>
        /// Loads camera identity and connection settings from a repository row. A camera that is
        /// not online is disconnected first and stays disconnected; an online one is reconnected
        /// after the fields are set. A missing column or an unconvertible value ends in
        /// RestoringFromRepositoryException.
        /// </summary>
        public override void RestoreFromRepository(DataRow camInfo)
        {
            ConStatus trueStatus = status;

            if (trueStatus != ConStatus.DVR_ONLINE)
            {
                Disconnect();
            }
            try
            {
                cameraID = Convert.ToInt32(camInfo["CameraID"]);
                // A non-empty URL replaces conString with a new UrlConString; otherwise only the
                // IP of the existing conString changes. Port, login, password and channel are then
                // set on whichever object is current.
                if (camInfo["URL"].AsString().IsNullOrEmpty().Not())
                {
                    conString = new UrlConString { Url = camInfo["URL"].AsString() };
                }
                else
                {
                    conString.ip = camInfo["IP"].ToString();
                }
                conString.port = Convert.ToUInt16(camInfo["PORT"]);
                // The HTTP port falls back to 80 when the column is DBNull.
                conString.HttpPort = (camInfo["HTTP"] != System.DBNull.Value) ? Convert.ToUInt16(camInfo["HTTP"]) : (UInt16)80;
                conString.login = camInfo["Login"].ToString();
                conString.password = camInfo["Pass"].ToString();
                conString.channel = Convert.ToUInt16(camInfo["Channel"]);
                DeviceName = camInfo["Name"].ToString();
                // MacAddress is stored as hex text; dashes are removed before it is converted to
                // bytes.
                this.MacAddress = ToolsClass.HexRepresentation2Byte(((String)camInfo["MacAddress"]).Replace("-", ""));
                // CamModel is optional: without the column the model keeps its current value, and
                // DBNull sets it to an empty string.
                if (camInfo.Table.Columns.Contains("CamModel"))
                {
                    if (camInfo["CamModel"] is System.DBNull)
                    {
                        this._camModel = "";
                    }
                    else
                    {
                        this._camModel = ((string)camInfo["CamModel"]);
                    }
                }

                // Null PTZ columns default to 0; a non-empty GoToIfAlarmType string must name a
                // PresetTour member, or Enum.Parse throws and the whole restore fails.
                _ActionOnPTZEvent = new PTZAction
                {
                    PauseIfTourStoped = camInfo["PauseIfTourStoped"] == DBNull.Value ? 0 : (int)camInfo["PauseIfTourStoped"],
                    GoToIfAlarmNum = camInfo["GoToIfAlarmNum"] == DBNull.Value ? 0 : (int)camInfo["GoToIfAlarmNum"],
                    GoToIfAlarmType = camInfo["GoToIfAlarmType"] == DBNull.Value || (string)camInfo["GoToIfAlarmType"] == "" ? 0 : (PresetTour)Enum.Parse(typeof(PresetTour), (string)camInfo["GoToIfAlarmType"]),
                };

                // A DBNull flag counts as false.
                userDisconnectedFlag = !(camInfo["UserDisconnectedFlag"] == System.DBNull.Value) && Convert.ToBoolean(camInfo["UserDisconnectedFlag"]);

                if (camInfo["CameraTypeParameters"] != DBNull.Value)
                {
                    // The binary column is handed to ReadCameraTypeParameters as a stream, which
                    // is disposed afterwards.
                    using (MemoryStream ms = new MemoryStream((byte[])camInfo["CameraTypeParameters"]))
                    {
                        ReadCameraTypeParameters(ms);
                    } 
                }
                if (camInfo["Misc"] != DBNull.Value)
                {
                    // A Misc value equal to Intercom overrides the model read above with DS03M.
                    if ((String)camInfo["Misc"] == Intercom)
                    {
                        _camModel = DS03M;
                    }
                }
                if (trueStatus == ConStatus.DVR_ONLINE)
                {
                    Connect();
                }
            }
            catch (Exception exc)
            {
                throw new RestoringFromRepositoryException( conString, exc);
            }
        }

        #endregion
        #region ICloneable Members

        /// <summary>
        /// Creates a new B900Cam holding this camera's identity and settings. conString,
        /// networkSettings and FirmwareVersion are duplicated through their Clone methods, and the
        /// other fields are assigned directly. A null FirmwareVersion leaves the clone's own value
        /// untouched, and the logon handle and connection status are not copied.
        /// </summary>
        public override Object Clone()
        {
            B900Cam ret = new B900Cam();

            ret.conString = (ConString)conString.Clone();
            ret._CamID = this._CamID;
            ret.MacAddress = this.MacAddress;
            ret.channelNum = channelNum;
            ret.DeviceName = DeviceName;
            ret.chineseDeviceType = this.ChineseDeviceType;
            ret.Protocol = Protocol;
            ret.networkSettings = (CameraNetworkSettings)networkSettings.Clone();
            ret.ChannelName = this.ChannelName;
            ret.IsMainVideoStreamUsed = this.IsMainVideoStreamUsed;
            ret._deviceSeries = this._deviceSeries;
            ret._camModel = this._camModel;

            if (this.FirmwareVersion != null)
            {
                ret.FirmwareVersion = (FirmwareVersion)this.FirmwareVersion.Clone();
            }

            return ret;
        }

        
        #endregion
    }
}
