/*
 * Records one camera's stream into one or more record directories, each in permanent, schedule or
 * alarm mode. StartRecording connects the camera and creates System.Timers timers per directory,
 * kept in taskTimers and scheduleTimers, and arms alarm directories in alarmTasks. Timer callbacks
 * then open, rotate and close files through CreateTarget, ChangeTarget and CloseTarget, which also
 * insert, update or delete rows in the VideoArchive table. Camera callbacks write frames to each
 * recording directory under that directory's lock, feed a pre-buffer that is flushed into the
 * first alarm file, and turn motion, input, audio and duplex-audio events into ExternalEventOn and
 * ExternalEventOff calls. A separate thread writes queued optional audio frames into the same
 * files, and StopRecording must run before StartRecording can act again, because isRecordStarted
 * blocks re-entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.ApplicationLog;
using Peldatro.Camera;
using Peldatro.DirectShowFilterInterfaces;
using ControlInterface;
using DBManager;
using VideoSource;
using Schedule;
using ApplicationEnviroment = Peldatro.ApplicationEnviroment;

namespace SelteVan
{
    public class RecordTask
    {
        #region Private fields
        /// <summary>
        /// Base of the intercom sensor timeout in milliseconds; CreateIntercomSensorTimeOutTimer
        /// adds CommonProgramDelay times 1000 to it, and on expiry stopRecordForIntercom_Elapsed
        /// sends RecordByInputStop into ExternalEventOff.
        /// </summary>
        private const int timeOutRecordIntercomBySensor = 120000; // started intercom -> no calls -> stop archivning

        /// <summary>
        /// Directories written by this task; each one also serves as its own lock object and as the
        /// key in alarmTasks, intercomSensorTimeOutTimers and the values of taskTimers and
        /// scheduleTimers.
        /// </summary>
        private List<RecordDirectory> recDirs = null;
        private IAMCamera ipCam = null;
        private DBManager.DBManager videoFileManager;
        /// <summary>
        /// Obtained from the camera in the constructor and shared by all directories: it opens and
        /// closes files, writes video and optional audio frames and holds the single pre-buffer.
        /// </summary>
        private IAMRecorder recorder;
        private System.Timers.Timer beepTimer;
        /// <summary>
        /// Set while the camera is down during recording; beepTimer_Elapsed re-arms itself only
        /// while this is true, and only a Connected status clears it.
        /// </summary>
        private bool bBeep;
        /// <summary>
        /// Retry period in ms used by StartRecording, StartScheduleTask and ChangeTarget when free
        /// space is under the limit, so a full disk is polled once a second by the directory's own
        /// timer.
        /// </summary>
        private int hddSpaceCheckInterval = 1000; //ms
        /// <summary>
        /// Static, so it switches beeping for every RecordTask at once; it is read both when the
        /// camera drops and on every beep tick.
        /// </summary>
        public static bool beepUserNotify = true;
        public static bool autoSwitchCamerasMotionDetector = true;
        /// <summary>
        /// Stamped for each non-null frame before any recording test, so it reflects the stream
        /// even while nothing is being written.
        /// </summary>
        public DateTime lastRecievedFrameTime = DateTime.MinValue;
        /// <summary>
        /// Container for new files, except that CreateTarget forces Avi for directories that may
        /// carry an optional audio track.
        /// </summary>
        private ContainerFormat mediaContainer = ContainerFormat.Avi;
        /// <summary>
        /// Maps an armed alarm directory to its file-change timer. Alarm-only directories are added
        /// once in StartRecording; schedule directories with alarm or duplex flags are added and
        /// removed by rmdSheduleTimer_Elapsed as their window opens and closes. ExternalEventOn and
        /// ExternalEventOff only look at directories found here.
        /// </summary>
        private Hashtable alarmTasks = new Hashtable();
        /// <summary>
        /// One non-repeating timer per directory, built in the constructor; ExternalEventOn starts
        /// or restarts it on intercom sensor presses, and its expiry stops the sensor recording.
        /// </summary>
        private Dictionary<RecordDirectory, System.Timers.Timer> intercomSensorTimeOutTimers = new Dictionary<RecordDirectory, System.Timers.Timer>();
        /// <summary>
        /// Milliseconds. A schedule window with this much or less left gets no new file, and
        /// NextFileLength lets the last file absorb a remainder shorter than this instead of
        /// opening a tiny one.
        /// </summary>
        private const double minFileLengs = 3000;
        /// <summary>
        /// Handlers receive the drive root of the directory and the threshold value that free bytes
        /// were compared against.
        /// </summary>
        public delegate void HDDSpaceLimitReachedHandler(string path, long limMB);

        private HDDSpaceLimitReachedHandler hddSpaceLimitReached;

        public event HDDSpaceLimitReachedHandler HDDSpaceLimitReached
        {
            // Synchronized makes the accessor lock this instance, so add and remove from different
            // threads cannot lose each other's change to the delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Removing before adding makes a repeated subscription of the same handler a
                // no-op, so one handler is never chained in twice.
                hddSpaceLimitReached -= value;
                hddSpaceLimitReached += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                hddSpaceLimitReached -= value;
            }
        }

        /// <summary>
        /// Raises HDDSpaceLimitReached on the caller's own thread after giving that thread the
        /// application culture; callers are timer callbacks, StartRecording and ExternalEventOn.
        /// </summary>
        private void OnHDDSpaceLimitReached(string path, long limMB)
        {
            if (hddSpaceLimitReached != null)
            {
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                // A throwing handler is published instead of propagating, so the space checks in
                // the callers continue; as with any multicast delegate, handlers after the
                // throwing one are not called for that raise.
                try { hddSpaceLimitReached(path, limMB); }
                catch (Exception ex) { ExceptionManager.Publish(ex); }
            }
        }

        internal IAMCamera Camera
        {
            get { return ipCam; }
        }

        internal string Group { get; private set; }
        internal List<RecordDirectory> RecDirs
        {
            get { return recDirs; }
        }

        public string CamMacAddressString
        {
            get
            {
                // Computed lazily from the camera's MAC address on first read and cached; while no
                // camera is set or the conversion yields an empty string, each read tries again.
                if (camMacAddressString.Length == 0 &&
                    ipCam != null)
                {
                    camMacAddressString =
                        VideoSource.ToolsClass.MacAddressToString(ipCam.MacAddress);
                }
                return camMacAddressString;
            }
        }

        private string camMacAddressString = "";

        #endregion

        #region Audio optional stream
        // lock this queue for every access and don't enumerate this list
        // только Enqueue и Dequeue - под блокировкой очереди
        private Queue<object> optionalAudioSamples = new Queue<object>();
        /// <summary>
        /// Counts queued optional audio frames: SendOptionalAudioFrame releases once per enqueue
        /// and the writer thread waits once per frame. It starts at 0 and caps at 2500; a Release
        /// past the cap throws SemaphoreFullException.
        /// </summary>
        private Semaphore optionalAudioSemaphore = new Semaphore(0, 2500);
        private Thread optionalAudioWriteThread = null;
        /// <summary>
        /// True whenever no writer thread should run; the writer checks it after every wakeup, so
        /// stopping needs both this flag and one Release to unblock WaitOne.
        /// </summary>
        private bool stopOptionalAudioWrite = true;
        #endregion
        bool isIntraFrameSended = false;
        /// <summary>
        /// Lock and state for the delayed duplex-audio stop. The timer is a one-shot
        /// System.Threading.Timer, and the state field holds the boxed event it was created with,
        /// letting the callback tell its own timer from one that was replaced.
        /// </summary>
        private Object postbufferInervalTimer_lockObject = new Object();
        private object postbufferInervalTimerState;
        private Timer postbufferInervalTimer;
        #region Constructors and destructor

        /// <summary>
        /// Wires the camera callbacks, obtains the recorder and creates one intercom timeout timer
        /// per directory; nothing connects or records until StartRecording.
        /// </summary>
        public RecordTask(IAMCamera baseCam,
                          string group,
                          List<RecordDirectory> rdl,
                          DBManager.DBManager videoFileManager,
                          ContainerFormat mediaContainer = default(ContainerFormat))
        {
            ipCam = baseCam;
            Group = group;
            recDirs = rdl;

            // Always true here, as beepTimer has no initializer and nothing assigns it before the
            // constructor body.
            if (beepTimer == null)
            {
                beepTimer = new System.Timers.Timer();
                beepTimer.Enabled = false;
                // Beep repeats every 2000 ms while the camera stays down; beepTimer_Elapsed stops
                // and restarts the timer itself on every tick.
                beepTimer.Interval = 2000;
                beepTimer.Elapsed += new System.Timers.ElapsedEventHandler(beepTimer_Elapsed);
            }
            ipCam.FrameRecived += new FrameRecivedHandler(ipCam_FrameRecived);
            ipCam.CamStatusChanged += new StatusChanged(ipCam_CamStatusChanged);

            this.videoFileManager = videoFileManager;
            this.mediaContainer = mediaContainer;

            try
            {
                // Recorder creation failures, whether thrown or returned as null, surface as
                // RecorderCreatingException carrying the camera's connection string.
                recorder = ipCam.GetRecorder();
            }
            catch (Exception ex)
            {
                throw new RecorderCreatingException(baseCam.conString, ex);
            }

            if (recorder == null) throw new RecorderCreatingException(baseCam.conString);

            foreach (RecordDirectory recdir in recDirs)
            {
                // Dictionary.Add throws if rdl holds the same directory twice, so each directory
                // must be listed once.
                intercomSensorTimeOutTimers.Add(recdir, CreateIntercomSensorTimeOutTimer());
            }
        }

        /// <summary>
        /// Interval is 120000 ms plus CommonProgramDelay times 1000, for example 125000 ms with a
        /// delay of 5. AutoReset is off, so each Start gives one expiry, and Stop followed by Start
        /// restarts the full countdown.
        /// </summary>
        private System.Timers.Timer CreateIntercomSensorTimeOutTimer()
        {
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Interval = timeOutRecordIntercomBySensor + ipCam.CommonProgramDelay * 1000;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(stopRecordForIntercom_Elapsed);
            timer.AutoReset = false;
            return timer;
        }

        /// <summary>
        /// Stops the optional-audio writer and disposes the recorder when StopRecording did not
        /// already do so; every failure is swallowed, since an exception escaping a finalizer ends
        /// the process.
        /// </summary>
        ~RecordTask()
        {
            if (optionalAudioWriteThread != null)
            {
                try
                {
                    stopOptionalAudioWrite = true;
                    // The Release wakes the writer blocked in WaitOne so it sees the stop flag and
                    // leaves its loop.
                    optionalAudioSemaphore.Release();
                }
                catch
                {
                }
                finally
                {
                    optionalAudioWriteThread.Abort();
                    optionalAudioWriteThread = null;
                }
            }

            if (recorder != null)
            {
                try
                {
                    ((IDisposable)recorder).Dispose();
                }
                catch
                {
                }
                finally
                {
                    recorder = null;
                }
            }
        }

        #endregion

        #region Other async exceptions

        /// <summary>
        /// Stops itself first so a beep cannot overlap the next tick; it restarts only while bBeep
        /// holds and beepUserNotify is on, so switching notifications off leaves it stopped.
        /// Console.Beep(300, 300) plays 300 Hz for 300 ms.
        /// </summary>
        private void beepTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                System.Timers.Timer tmr = (System.Timers.Timer)sender;
                tmr.Stop();
                if (!beepUserNotify) return;
                if (bBeep)
                {
                    Console.Beep(300, 300);
                    tmr.Start();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Republishes failures of the camera's asynchronous calls wrapped with its connection
        /// string; motion-detector start failures get their own exception type, and a description
        /// without an exception still publishes the method name. It is subscribed only when some
        /// directory records on motion.
        /// </summary>
        void ipCam_AsyncCallException(IAMCamera sender, ExceptionDescription description)
        {
            if (description.Exception != null)
            {
                if (description.Exception is Peldatro.Camera.MotionDetectorOnException)
                {
                    ExceptionManager.Publish(new MotionDetectorOnException(sender.conString, description.Exception));
                }
                else
                {
                    ExceptionManager.Publish(new AsyncCallException(sender.conString, description.MethodName, description.Exception));
                }
            }
            else
            {
                ExceptionManager.Publish(new AsyncCallException(sender.conString, description.MethodName));
            }
        }

        #endregion

        #region Start and stop

        public void StartRecording()
        {
            // Re-entry is blocked by isRecordStarted, which only StopRecording clears.
            if (isRecordStarted) return;
            isRecordStarted = true;
            // Fresh tables on each start mean timers surviving from an earlier session are not
            // keys here, so their callbacks find no entry and return.
            taskTimers = new Hashtable();
            scheduleTimers = new Hashtable();
            Thread.CurrentThread.CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;

            try
            {
                // With no directories the method returns without connecting, leaving
                // isRecordStarted true.
                if (recDirs.Count == 0) return;

                recorder.IsAudioEnabled = ipCam.IsAudioOn;

                bool needAlarmEvents = false,
                     anyRMD = false,
                     anyRAI = false,
                     anyOptionalAudio = false,
                     anyAudioDetection = false;

                // Aggregates the modes of all directories. An intercom's sensor directory counts
                // as optional audio because a call adds a duplex audio track to its file. The loop
                // ends once all four flags are set.
                foreach (RecordDirectory rd in recDirs)
                {
                    anyRMD = anyRMD || rd.bRMD;
                    anyRAI = anyRAI || rd.bRAI;
                    anyOptionalAudio = anyOptionalAudio || rd.bDAO || (ipCam.IsIntercom && rd.bRAI);
                    anyAudioDetection = anyAudioDetection || rd.bAudioDetection;
                    if (anyRMD && anyRAI && anyOptionalAudio && anyAudioDetection) break;
                }

                // Motion recording needs the camera's motion detector connected together with the
                // video stream, and only then are async camera errors reported.
                if (!anyRMD)
                {
                    ipCam.GetVideoStreamWithConnect(TimeSpan.Zero);
                }
                else
                {
                    ipCam.AsyncCallException += new AsyncCallExceptionHandler(ipCam_AsyncCallException);
                    ipCam.ConnectWithAdditionalFunction(ConnectAdditionalFunction.VideoStream | ConnectAdditionalFunction.MotionDetector, TimeSpan.Zero);
                }

                // One handler, ipCam_Alarm, serves motion, input and audio-detector alarms;
                // without alarm-flagged directories no alarm subscription is made.
                needAlarmEvents = anyRMD || anyRAI || anyAudioDetection;
                if (needAlarmEvents)
                {
                    try
                    {
                        ipCam.MotionDetectorAlarm += new AlarmStatusChangedHandler(ipCam_Alarm);
                        ipCam.InputAlarm += new AlarmStatusChangedHandler(ipCam_Alarm);
                        ipCam.AudioDetectorAlarm += new AlarmStatusChangedHandler(ipCam_Alarm);
                    }
                    catch (CameraParamsReceptionException ex)
                    {
                        // The disconnect warning is shown once per outage; a later Connected
                        // status clears isConnectingErrorMessageShow.
                        if (UserMessageStack.messageUserNotify && !isConnectingErrorMessageShow)
                        {
                            UserMessageStack.AddMessage(ipCam.conString, UserMessages.CameraDisconnected, UserMessageType.Warning);
                            isConnectingErrorMessageShow = true;
                        }
                        // Rethrowing sends the failure to the outer catch, which marks every
                        // directory with the error and calls StopRecording.
                        throw ex;
                    }
                }

                if (ipCam.DeviceName.Trim().Length == 0)
                {
                    ipCam.FillCamInfo();
                }

                // Running maximum of bufferLength; CreatePreBuffer is called on each pass with the
                // maximum so far, so after the loop the pre-buffer covers the longest buffer of
                // any processed directory.
                int maxBufferLength = 0;
                foreach (RecordDirectory rd in recDirs)
                {
                    // The directory lock is shared with the frame callback and the timer callbacks
                    // that write to or replace this directory's file.
                    lock (rd)
                    {
                        rd.lastFatalErrorMessage = "";
                        rd.bRecord = false;
                        rd.bHDDSpaceErrorLogged = false;

                        try
                        {
                            // A share that cannot be connected is reported and the directory is
                            // skipped, so it gets no timers, is not armed and is not recorded in
                            // this session.
                            VideoSource.Win32NetApi.ConnectSharedFolder(rd.recDir, rd.dirLogin, rd.dirPass, "");
                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.Publish(new RecordingSessionForRecordDirectoryInitException(ipCam.conString, rd.recDir, ex));
                            continue;
                        }

                        // Schedule mode. sheduleTimer, keyed in taskTimers, opens and rotates
                        // files. Directories that also have alarm or duplex flags get
                        // rmdSheduleTimer, keyed in scheduleTimers, which opens and closes the
                        // alarm window and lets alarms start sheduleTimer through alarmTasks.
                        if (rd.schedule != null && rd.schedule.Count != 0)
                        {
                            //запись по расписанию
                            System.Timers.Timer sheduleTimer = new System.Timers.Timer();
                            sheduleTimer.Enabled = false;
                            sheduleTimer.Elapsed += new System.Timers.ElapsedEventHandler(SheduleTimer_Elapsed);
                            taskTimers.Add(sheduleTimer, rd);

                            System.Timers.Timer rmdSheduleTimer = null;
                            if (rd.bRMD || rd.bRAI || rd.bDAO || rd.bAudioDetection)
                            {
                                rmdSheduleTimer = new System.Timers.Timer();
                                rmdSheduleTimer.Enabled = false;
                                rmdSheduleTimer.Elapsed += new System.Timers.ElapsedEventHandler(rmdSheduleTimer_Elapsed);
                                scheduleTimers.Add(rmdSheduleTimer, rd);
                                // For alarm-in-schedule directories sheduleTimer only acts as the
                                // file-change timer started by StartRecordByRMD, so its interval
                                // is the file length from the start; fileLenght 10 gives 600000
                                // ms.
                                sheduleTimer.Interval = rd.fileLenght * 60 * 1000;
                            }

                            DateTime nowCheck = DateTime.Now;
                            // Weekday numbered Monday 0 to Sunday 6, the numbering compared with
                            // DOW; a Wednesday (DayOfWeek 3) gives 2 and a Sunday gives 6.
                            int curDayOfWeek = nowCheck.DayOfWeek == DayOfWeek.Sunday ? 6 : (int)nowCheck.DayOfWeek - 1;
                            rd.currentScheduleTask = ScheduleTask.GetNextSheduleTask(nowCheck, rd.schedule);
                            // A null task starts no timer, so the directory stays idle for the
                            // rest of this session.
                            if (rd.currentScheduleTask != null)
                            {
                                // Already inside today's window: alarm directories are armed at
                                // once by calling the window callback directly, and plain schedule
                                // directories start recording.
                                if (curDayOfWeek == rd.currentScheduleTask.DOW &&
                                    nowCheck.TimeOfDay >= rd.currentScheduleTask.StartTime.TimeOfDay &&
                                    nowCheck.TimeOfDay < rd.currentScheduleTask.EndTime.TimeOfDay)
                                {
                                    if (rd.bRMD || rd.bRAI || rd.bDAO || rd.bAudioDetection)
                                    {
                                        rmdSheduleTimer_Elapsed(rmdSheduleTimer, null);
                                    }
                                    else
                                    {
                                        StartScheduleTask(rd, rd.currentScheduleTask, sheduleTimer);
                                    }
                                }
                                else
                                {
                                    // Milliseconds until the task's next start. Same weekday with
                                    // the start still ahead: the time-of-day difference, for
                                    // example 10:00 to 14:30 gives 16200000. Otherwise dayOffset
                                    // moves to the task's weekday and wraps by 7 when it is today
                                    // or earlier: now Friday (4), task Tuesday (1) gives 1 - 4 + 7
                                    // = 4 days.
                                    double timeToStart;
                                    if (rd.currentScheduleTask.DOW == curDayOfWeek &&
                                        nowCheck.TimeOfDay <= rd.currentScheduleTask.StartTime.TimeOfDay)
                                    {
                                        timeToStart = (rd.currentScheduleTask.StartTime.TimeOfDay - nowCheck.TimeOfDay).TotalMilliseconds;
                                    }
                                    else
                                    {
                                        int dayOffset = rd.currentScheduleTask.DOW - curDayOfWeek +
                                                        (rd.currentScheduleTask.DOW > curDayOfWeek ? 0 : 7);
                                        DateTime res = nowCheck.AddDays(dayOffset);
                                        // Clears the hour, minute and second of the shifted date,
                                        // then adds the task's start time to reach that day's
                                        // start.
                                        res = res.AddHours(-res.Hour).AddMinutes(-res.Minute).AddSeconds(-res.Second);
                                        res = res
                                            .AddHours(rd.currentScheduleTask.StartTime.Hour)
                                            .AddMinutes(rd.currentScheduleTask.StartTime.Minute)
                                            .AddSeconds(rd.currentScheduleTask.StartTime.Second);
                                        timeToStart = (res - nowCheck).TotalMilliseconds;
                                    }

                                    // Alarm directories wait on rmdSheduleTimer to be armed; plain
                                    // schedule directories wait on sheduleTimer, whose callback
                                    // starts the recording.
                                    if (rd.bRMD || rd.bRAI || rd.bDAO || rd.bAudioDetection)
                                    {
                                        rmdSheduleTimer.Interval = timeToStart;
                                        rmdSheduleTimer.Start();
                                    }
                                    else
                                    {
                                        sheduleTimer.Interval = timeToStart;
                                        sheduleTimer.Start();
                                    }
                                }
                            }
                        }
                        else if (!rd.bRMD && !rd.bRAI && !rd.bDAO && !rd.bAudioDetection)
                        {
                            //постоянная запись
                            rd.currentLenght = 0;
                            // Permanent mode: no schedule and no alarm flags. One timer both
                            // rotates files and polls for disk space or a running stream; clearing
                            // bFlushedByRMD keeps the pre-buffer flag in its start state.
                            rd.bFlushedByRMD = false;
                            System.Timers.Timer permanentTimer = new System.Timers.Timer();
                            permanentTimer.Enabled = false;
                            permanentTimer.Elapsed += new System.Timers.ElapsedEventHandler(PermanentTimer_Elapsed);
                            taskTimers.Add(permanentTimer, rd);

                            // Too little space is logged once and the timer polls every
                            // hddSpaceCheckInterval ms; on each tick ChangeTarget repeats the
                            // space check and opens the first file once there is room.
                            if (!CheckHDDSpace(rd, true))
                            {
                                VideoSource.AppEvents.OnAppEvent(new HDDSpaceLimitExceededLogEvent(ipCam, rd.recDir));
                                rd.bHDDSpaceErrorLogged = true;
                                permanentTimer.Interval = hddSpaceCheckInterval;
                            }
                            else
                            {
                                // Recording begins only if the video stream already runs;
                                // otherwise the timer fires after 5000 ms and ChangeTarget tries
                                // to open the first file once the camera reports Connected.
                                if (ipCam.VideoStreamState == StreamState.Started)
                                {
                                    CreateTarget(rd);
                                    rd.bRecord = true;
                                    permanentTimer.Interval = rd.fileLenght * 60 * 1000;
                                }
                                else
                                {
                                    permanentTimer.Interval = 5000;
                                }
                                VideoSource.AppEvents.OnAppEvent(new PermanentRecordStarted(ipCam));
                            }
                            permanentTimer.Start();
                        }
                        else
                        {
                            //запись по тревоге
                            System.Timers.Timer alarmTimer = new System.Timers.Timer();
                            // Alarm mode: this is the file-change timer, started by
                            // StartRecordByRMD and stopped by ExternalEventOff, with
                            // PermanentTimer_Elapsed as its callback just as for permanent
                            // recording.
                            alarmTimer.Enabled = false;
                            alarmTimer.Elapsed += new System.Timers.ElapsedEventHandler(PermanentTimer_Elapsed);
                            alarmTimer.Interval = rd.fileLenght * 60 * 1000;
                            taskTimers.Add(alarmTimer, rd);
                            // Adding the directory to alarmTasks arms it for the whole session,
                            // unlike schedule directories, which are armed only inside their
                            // window.
                            alarmTasks.Add(rd, alarmTimer);

                            if (rd.bRMD)
                                VideoSource.AppEvents.OnAppEvent(new AlarmDetectionEnablePermanent(ipCam));
                            if (rd.bRAI)
                                VideoSource.AppEvents.OnAppEvent(new AlarmSensorEnablePermanent(ipCam));
                            if (rd.bAudioDetection)
                                VideoSource.AppEvents.OnAppEvent(new AlarmAudioDetectionEnablePermanent(ipCam));
                        }

                        maxBufferLength = Math.Max(maxBufferLength, rd.bufferLength);
                        // The pre-buffer is created only when some directory reacts to alarms, and
                        // is resized on each pass to the running maximum.
                        if (needAlarmEvents)
                        {
                            recorder.CreatePreBuffer(maxBufferLength);
                        }

                        // The writer thread is created once per session, by the first directory
                        // that reaches this point; the ExternalEventRaise handler is removed
                        // before it is added so it is attached once.
                        if (anyOptionalAudio && optionalAudioWriteThread == null)
                        {
                            ipCam.ExternalEventRaise -= new ExternalEventRaiseHandler(ipCam_ExternalEventRaise);
                            ipCam.ExternalEventRaise += new ExternalEventRaiseHandler(ipCam_ExternalEventRaise);
                            optionalAudioWriteThread = new Thread(new ThreadStart(OptionalAudioSamplesWrite));
                            optionalAudioWriteThread.Name = "запись дополнительного аудио на " + ipCam.conString.ip;
                            stopOptionalAudioWrite = false;
                            optionalAudioWriteThread.Start();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any setup failure gives every directory the same message, is published, and
                // undoes the partial start through StopRecording, which also clears
                // isRecordStarted.
                RecordingSessionForCameraInitException initException = new RecordingSessionForCameraInitException(ipCam.conString, ex);
                foreach (RecordDirectory rd in recDirs)
                {
                    rd.lastFatalErrorMessage = initException.Message;
                }
                ExceptionManager.Publish(initException);
                StopRecording();
            }
        }

        /// <summary>
        /// Undoes StartRecording in order: handlers off, timers stopped and their tables dropped,
        /// camera disconnected, open files closed and events reported, audio writer stopped and its
        /// queue emptied, recorder reset. Each stage after handler removal catches its own errors,
        /// so one failure does not skip the later stages.
        /// </summary>
        public void StopRecording()
        {
            beepTimer.Stop();
            ipCam.AsyncCallException -= new AsyncCallExceptionHandler(ipCam_AsyncCallException);
            ipCam.MotionDetectorAlarm -= new AlarmStatusChangedHandler(ipCam_Alarm);
            ipCam.InputAlarm -= new AlarmStatusChangedHandler(ipCam_Alarm);
            ipCam.AudioDetectorAlarm -= new AlarmStatusChangedHandler(ipCam_Alarm);

            try
            {
                if (taskTimers != null)
                {
                    foreach (System.Timers.Timer tmr in taskTimers.Keys)
                    {
                        tmr.Stop();
                    }
                    taskTimers = null;
                }
                if (scheduleTimers != null)
                {
                    foreach (System.Timers.Timer tmr in scheduleTimers.Keys)
                    {
                        tmr.Stop();
                    }
                    scheduleTimers = null;
                }
                // Clearing under the alarmTasks lock lets a running ExternalEventOn or
                // ExternalEventOff finish its pass first; later passes find no armed directory.
                lock (alarmTasks)
                {
                    alarmTasks.Clear();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new RecordingSessionForCameraShutdownException(ipCam.conString, ex));
            }

            // The connection string is copied before Disconnect and used in every later error
            // report of this method.
            ConString cnCopy = (ConString)ipCam.conString.Clone();
            try
            {
                ipCam.Disconnect();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new RecordingSessionForCameraShutdownException(cnCopy, ex));
            }

            try
            {
                foreach (RecordDirectory rd in recDirs)
                {
                    try
                    {
                        // Only a directory that is recording with an open file is closed, which
                        // also settles its VideoArchive row in CloseTarget.
                        if (rd.bRecord && rd.target != null && rd.target.file != null)
                        {
                            CloseTarget(rd);
                            rd.lastFileWriteEnd = DateTime.Now;
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new RecordingSessionForRecordDirectoryShutdownException(cnCopy, rd.recDir, ex));
                    }
                    finally
                    {
                        rd.bRecord = false;
                        rd.bHDDSpaceErrorLogged = false;
                        rd.bNoHDDSpace = false;
                        // Permanent directories report the permanent stop; alarm-flagged
                        // directories report one disable event per motion, sensor or
                        // audio-detection flag.
                        if (!rd.bRMD && !rd.bRAI && !rd.bDAO && !rd.bAudioDetection &&
                            (rd.schedule == null || rd.schedule.Count == 0))
                        {
                            VideoSource.AppEvents.OnAppEvent(new PermanentRecordSropped(ipCam));
                        }
                        if (rd.bRMD)
                            VideoSource.AppEvents.OnAppEvent(new AlarmDetectionDisablePermanent(ipCam));
                        if (rd.bRAI)
                            VideoSource.AppEvents.OnAppEvent(new AlarmSensorDisablePermanent(ipCam));
                        if (rd.bAudioDetection)
                            VideoSource.AppEvents.OnAppEvent(new AlarmAudioDetectionDisablePermanent(ipCam));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new RecordingSessionForCameraShutdownException(cnCopy, ex));
            }

            if (optionalAudioWriteThread != null)
            {
                try
                {
                    // Same stop sequence as the finalizer: set the flag, release the semaphore so
                    // the writer wakes, then abort and drop the thread.
                    stopOptionalAudioWrite = true;
                    optionalAudioSemaphore.Release();
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new OptionalAudioWriteDisposeException(ipCam != null ? ipCam.conString : null, ex));
                }
                finally
                {
                    optionalAudioWriteThread.Abort();
                    optionalAudioWriteThread = null;
                }
            }

            // Frames still queued are disposed when they implement IDisposable.
            OptionalAudioSamplesClear();

            if (recorder != null)
            {
                try
                {
                    // Reset errors are ignored; the same recorder object is used again by the next
                    // StartRecording.
                    recorder.Reset();
                }
                catch
                {
                }
            }

            isRecordStarted = false;
        }

        #endregion

        #region Timeout functions

        //Таймер истечения расписания
        //когда начало расписания уже наступило - фактический старт записи (для расписаний без rmd и rai)
        private void SheduleTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Thread.CurrentThread.CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            try
            {
                // Stopped at once because every path below either restarts it with a fresh
                // interval or leaves it off; a timer missing from taskTimers belongs to an earlier
                // session and is ignored.
                System.Timers.Timer sheduleTimer = (System.Timers.Timer)sender;
                sheduleTimer.Stop();
                if (!taskTimers.ContainsKey(sheduleTimer))
                {
                    return;
                }
                //запись для канала timer
                RecordDirectory rd = (RecordDirectory)taskTimers[sheduleTimer];
                DateTime nowSheduleChecking;
                int curDayOfWeek;
                // The directory stays locked for the whole decision, so frame writes and other
                // timers never see a half-switched file.
                lock (rd)
                {
                    nowSheduleChecking = DateTime.Now;
                    curDayOfWeek = nowSheduleChecking.DayOfWeek == DayOfWeek.Sunday ? 6 : (int)nowSheduleChecking.DayOfWeek - 1;

                    //если запись не запущена
                    if (!rd.bRecord)
                    {
                        //надо ли запускать или ждать новой недели
                        if (IsSheduleIntervalNotPassed(rd, nowSheduleChecking, curDayOfWeek))
                        {
                            //если можно заупскаться - начнем
                            if (nowSheduleChecking.TimeOfDay >= rd.currentScheduleTask.StartTime.TimeOfDay)
                            {
                                // Not yet recording and today's window is still open: start once
                                // the start time has come, otherwise wait the remaining gap, for
                                // example 13:59:50 to 14:00:00 gives 10000 ms.
                                StartScheduleTask(rd, rd.currentScheduleTask, sheduleTimer);
                            }
                            else
                            {
                                sheduleTimer.Interval =
                                    (rd.currentScheduleTask.StartTime.TimeOfDay -
                                     DateTime.Now.TimeOfDay).TotalMilliseconds;
                                sheduleTimer.Start();
                                return;
                            }
                        }
                        else //если расписание устарело - ждем нового
                        {
                            // Today's window is over or the task is for another day, so the next
                            // task is looked up below.
                            rd.currentScheduleTask = null;
                        }
                    }
                    //запись запущена по шедулу
                    else
                    {
                        double leftToSheduleEnd = 0;
                        //если можем писать расписание
                        if (IsSheduleIntervalNotPassed(rd, nowSheduleChecking, curDayOfWeek))
                        {
                            // Stays 0 when the window has passed, which sends control to the stop
                            // branch.
                            leftToSheduleEnd = (rd.currentScheduleTask.EndTime.TimeOfDay - DateTime.Now.TimeOfDay).TotalMilliseconds;
                        }
                        // когданам еще можно писать несколько секунд, то обрабатывается
                        if (leftToSheduleEnd > minFileLengs)
                        {

                            // ChangeTarget opens the next file before closing the current one; the
                            // remaining time is then measured again because the switch itself
                            // takes time.
                            ChangeTarget(rd, sheduleTimer);
                            leftToSheduleEnd = (rd.currentScheduleTask.EndTime.TimeOfDay - DateTime.Now.TimeOfDay).TotalMilliseconds;
                            // дополнительно можно было записать, то после смены файла обрабатываем
                            if (leftToSheduleEnd > minFileLengs)
                            {
                                //если не проиходит остановки записи
                                if (rd.bRecord)
                                {
                                    // When ChangeTarget stopped recording for lack of space or
                                    // connection it already set a retry interval, which is kept.
                                    sheduleTimer.Interval = NextFileLength(rd, leftToSheduleEnd);// ищем время конца файла выбором минимума - остаток расписания или установленная длинна
                                }
                                sheduleTimer.Start();
                            }
                            // если меньше минимального времени, то запись останавливается
                            else
                            {
                                // No more than minFileLengs ms remain after the switch, so the
                                // recording ends here and the task is cleared to find the next;
                                // the thread then sleeps out that remainder, at most 3000 ms,
                                // while holding the directory lock.
                                rd.bRecord = false;
                                CloseTarget(rd);
                                rd.currentScheduleTask = null;
                                VideoSource.AppEvents.OnAppEvent(new RecordStoppedBySchedule(ipCam));
                                //задержка для дожидания дописывания файла
                                if (leftToSheduleEnd > 0) Thread.Sleep((int)(leftToSheduleEnd));
                            }
                        }
                        else // писать уже нельзя, заканчиваем
                        {
                            // Reached when the window has passed (value 0) or no more than
                            // minFileLengs ms remained before the switch; the pause below is at
                            // most that remainder.
                            rd.bRecord = false;
                            CloseTarget(rd);
                            rd.currentScheduleTask = null;
                            VideoSource.AppEvents.OnAppEvent(new RecordStoppedBySchedule(ipCam));
                            //задержка для дожидания дописывания файла
                            if (leftToSheduleEnd > 0) Thread.Sleep((int)(leftToSheduleEnd));
                        }
                    }

                    //если шедул кончился, то ищем новый
                    if (rd.currentScheduleTask == null)
                    {
                        // Time is read again because the branches above may have slept, and the
                        // weekday is recomputed for the same reason.
                        nowSheduleChecking = DateTime.Now;
                        curDayOfWeek = nowSheduleChecking.DayOfWeek == DayOfWeek.Sunday
                                           ? 6
                                           : (int)nowSheduleChecking.DayOfWeek - 1;
                        rd.currentScheduleTask = ScheduleTask.GetNextSheduleTask(nowSheduleChecking, rd.schedule);
                        if (rd.currentScheduleTask != null)
                        {
                            // Next task already running: start it on this same timer. Otherwise
                            // the timer is set to the task's next start, computed as in
                            // StartRecording.
                            if (curDayOfWeek == rd.currentScheduleTask.DOW &&
                                nowSheduleChecking.TimeOfDay >= rd.currentScheduleTask.StartTime.TimeOfDay &&
                                nowSheduleChecking.TimeOfDay < rd.currentScheduleTask.EndTime.TimeOfDay)
                            {
                                StartScheduleTask(rd, rd.currentScheduleTask, sheduleTimer);
                            }
                            else
                            {
                                if (rd.currentScheduleTask.DOW == curDayOfWeek &&
                                        nowSheduleChecking.TimeOfDay <= rd.currentScheduleTask.StartTime.TimeOfDay
                                        )
                                {
                                    sheduleTimer.Interval = (rd.currentScheduleTask.StartTime.TimeOfDay - nowSheduleChecking.TimeOfDay).TotalMilliseconds;
                                }
                                else
                                {
                                    int dayOffset = rd.currentScheduleTask.DOW - curDayOfWeek +
                                                    (rd.currentScheduleTask.DOW > curDayOfWeek ? 0 : 7);
                                    DateTime res = nowSheduleChecking.AddDays(dayOffset);
                                    res = res.AddHours(-res.Hour);
                                    res = res.AddMinutes(-res.Minute);
                                    res = res.AddSeconds(-res.Second);
                                    res = res
                                        .AddHours(rd.currentScheduleTask.StartTime.Hour)
                                        .AddMinutes(rd.currentScheduleTask.StartTime.Minute)
                                        .AddSeconds(rd.currentScheduleTask.StartTime.Second);
                                    sheduleTimer.Interval = (res - nowSheduleChecking).TotalMilliseconds;
                                }
                                sheduleTimer.Start();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are published with a copy of the connection string, or an empty one when
                // there is no camera, and the timer is not restarted here.
                VideoSource.ConString cnCopy = null;
                if (ipCam != null)
                {
                    cnCopy = (VideoSource.ConString)ipCam.conString.Clone();
                }
                else
                {
                    cnCopy = new ConString();
                }

                ExceptionManager.Publish(new SheduleTimerElapsedException(cnCopy, ex));

            }

        }

        private static double NextFileLength(RecordDirectory rd, double timeUntilTheEndOfSheduleInterval)
        {
            // Next file length in ms: the configured length, unless the window ends within that
            // length plus minFileLengs, in which case the file runs to the end. With fileLenght 10
            // (600000 ms), 602000 ms left gives 602000 and 700000 ms left gives 600000.
            int maxFileLength = rd.fileLenght * 60 * 1000;
            if (timeUntilTheEndOfSheduleInterval < maxFileLength + minFileLengs)
            {
                return timeUntilTheEndOfSheduleInterval;
            }

            return maxFileLength;
        }

        //нужно ли состыковываться с расписанием или ждать нового
        private static bool IsSheduleIntervalNotPassed(RecordDirectory curRd,
                                                       DateTime curDateTime,
                                                       int curDayOfWeek)
        {
            // True only on the task's weekday before its end time; the start time is not tested,
            // so callers compare it themselves where needed.
            return curDayOfWeek == curRd.currentScheduleTask.DOW &&
                             curDateTime.TimeOfDay < curRd.currentScheduleTask.EndTime.TimeOfDay;
        }

        //сохраняем данные записывающей задачи для запуска таймера в основном потоке
        private Hashtable taskTimers;

        //сохраняем данные записывающей задачи для запуска таймера по расписанию в основном потоке
        private Hashtable scheduleTimers;

        //Таймер истечения расписания (для расписаний с rmd и rai)
        //два таймера: таймер учтановки флага готовности записи по источнику и таймер снятия флага, 
        //который перезадается в зависимости от расписания
        private void rmdSheduleTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                System.Timers.Timer sheduleTimer = (System.Timers.Timer)sender;
                sheduleTimer.Stop();
                // Same stop-first pattern as the other timers; a timer missing from scheduleTimers
                // belongs to an earlier session.
                if (!scheduleTimers.ContainsKey(sheduleTimer))
                {
                    return;
                }
                RecordDirectory rd = (RecordDirectory)scheduleTimers[sheduleTimer];
                DateTime nowCheck;
                int curDayOfWeek;
                lock (rd)
                {
                    nowCheck = DateTime.Now;
                    curDayOfWeek = nowCheck.DayOfWeek == DayOfWeek.Sunday ? 6 : (int)nowCheck.DayOfWeek - 1;

                    // The timer flips the directory between two states: absent from alarmTasks
                    // means the window is opening and alarms get armed, present means the window
                    // is closing and they get disarmed.
                    if (!alarmTasks.Contains(rd))
                    {
                        //существует расписание и сигнал должен быть в этом расписании и в этом расписании есть еще время
                        if (rd.currentScheduleTask != null &&
                            curDayOfWeek == rd.currentScheduleTask.DOW &&
                            nowCheck.TimeOfDay < rd.currentScheduleTask.EndTime.TimeOfDay)
                        {
                            //рассматриваем если в расписании есть хотя-бы 2 секунды (запас)
                            if (((rd.currentScheduleTask.EndTime.TimeOfDay -
                                  DateTime.Now.TimeOfDay).TotalMilliseconds) > 2000)
                            {
                                // Finds the directory's sheduleTimer among the taskTimers values
                                // and registers it as the file-change timer that StartRecordByRMD
                                // starts and ExternalEventOff stops.
                                foreach (System.Timers.Timer tmr in taskTimers.Keys)
                                {
                                    if ((RecordDirectory)taskTimers[tmr] == rd)
                                    {
                                        //сохранить соответсвие идентификатора источника и записывающей задачи
                                        lock (alarmTasks)
                                        {
                                            alarmTasks.Add(rd, tmr);
                                        }
                                        break;
                                    }
                                }

                                //установить время до конца расписания по текущему расписанию
                                sheduleTimer.Interval = (rd.currentScheduleTask.EndTime.TimeOfDay -
                                                         DateTime.Now.TimeOfDay).TotalMilliseconds;
                                // The timer now fires at window end, for example after 3600000 ms
                                // with an hour left, which then takes the disarm branch below.
                                sheduleTimer.Start();

                                // Enable-by-schedule events are raised only when the matching
                                // occurred flag is set; ExternalEventOn sets these flags and
                                // ExternalEventOff clears them.
                                if (rd.bRMDoccured)
                                    VideoSource.AppEvents.OnAppEvent(new AlarmDetectionEnableBySchedule(ipCam));
                                if (rd.bRAIoccured)
                                    VideoSource.AppEvents.OnAppEvent(new AlarmSensorEnableBySchedule(ipCam));
                            }
                            else // если приближается окончание расписания - ждем нового
                            {
                                // With 2000 ms or less left the window is skipped and the next
                                // task is looked up.
                                rd.currentScheduleTask = null;
                            }
                        }
                        else //если расписание устарело - ждем нового
                        {
                            rd.currentScheduleTask = null;
                        }
                    }
                    else //стираем из alarmTasks (теперь там хранится идентификатор источника и записывающей задачи для исключений)
                    {
                        // Disarming removes the directory first so new alarm events ignore it,
                        // then closes any file being written.
                        lock (alarmTasks)
                        {
                            alarmTasks.Remove(rd);
                        }

                        //стираем флаг вкл записи
                        lock (rd)
                        {
                            // This thread already holds the rd lock, and Monitor locks are
                            // re-entrant, so this nested lock does not block.
                            if (rd.bRecord)
                            {
                                rd.bRecord = false;
                                CloseTarget(rd);
                            }
                        }

                        rd.currentScheduleTask = null;
                        if (rd.bRMDoccured)
                            VideoSource.AppEvents.OnAppEvent(new AlarmDetectionDisableBySchedule(ipCam));
                        if (rd.bRAIoccured)
                            VideoSource.AppEvents.OnAppEvent(new AlarmSensorDisableBySchedule(ipCam));
                    }

                    // Next task: if it is already running the callback re-enters itself to arm it;
                    // otherwise the timer waits for the task's start.
                    if (rd.currentScheduleTask == null)
                    {
                        nowCheck = DateTime.Now;
                        rd.currentScheduleTask = ScheduleTask.GetNextSheduleTask(nowCheck, rd.schedule);
                        if (rd.currentScheduleTask != null)
                        {
                            if (curDayOfWeek == rd.currentScheduleTask.DOW &&
                                nowCheck.TimeOfDay >= rd.currentScheduleTask.StartTime.TimeOfDay &&
                                nowCheck.TimeOfDay < rd.currentScheduleTask.EndTime.TimeOfDay)
                            {
                                // The direct call runs on this thread with the directory lock
                                // still held, which the re-entrant lock allows.
                                rmdSheduleTimer_Elapsed(sheduleTimer, null);
                            }
                            else
                            {
                                // A task on the current weekday gets offset 0 only while its start
                                // time is still ahead today; otherwise it wraps by 7.
                                int dayOffset = rd.currentScheduleTask.DOW - curDayOfWeek +
                                                (rd.currentScheduleTask.DOW > curDayOfWeek ||
                                                 (rd.currentScheduleTask.DOW == curDayOfWeek &&
                                                  nowCheck.TimeOfDay <= rd.currentScheduleTask.StartTime.TimeOfDay) ? 0 : 7);
                                DateTime res = nowCheck.AddDays(dayOffset);
                                res = res.AddHours(-res.Hour);
                                res = res.AddMinutes(-res.Minute);
                                res = res.AddSeconds(-res.Second);
                                res = res
                                    .AddHours(rd.currentScheduleTask.StartTime.Hour)
                                    .AddMinutes(rd.currentScheduleTask.StartTime.Minute)
                                    .AddSeconds(rd.currentScheduleTask.StartTime.Second);
                                // Measured against the current time, so the wait shrinks by
                                // whatever time passed since nowCheck was read.
                                sheduleTimer.Interval = (res - DateTime.Now).TotalMilliseconds;
                                sheduleTimer.Start();
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are published with a copy of the connection string, or an empty one
                // without a camera; the timer is not restarted here.
                VideoSource.ConString cnCopy = null;
                if (ipCam != null)
                {
                    cnCopy = (VideoSource.ConString)ipCam.conString.Clone();
                }
                else
                {
                    cnCopy = new ConString();
                }

                ExceptionManager.Publish(new RmdSheduleTimerElapsedException(cnCopy, ex));

            }
        }

        //Таймер смены файла для постоянной записи
        private void PermanentTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Serves permanent and alarm directories alike; ChangeTarget picks the next
                // interval (file length, 5000 ms without connection, or the space poll), and the
                // timer is restarted after the switch.
                System.Timers.Timer permanentTimer = (System.Timers.Timer)sender;
                permanentTimer.Stop();
                if (!taskTimers.ContainsKey(permanentTimer))
                {
                    return;
                }
                RecordDirectory rd = (RecordDirectory)taskTimers[permanentTimer];
                lock (rd)
                {
                    // The switch runs under the directory lock, so frame writes wait until the new
                    // file is in place.
                    ChangeTarget(rd, permanentTimer);
                }
                permanentTimer.Start();
            }
            catch (Exception ex)
            {
                VideoSource.ConString cnCopy = null;
                if (ipCam != null)
                {
                    cnCopy = (VideoSource.ConString)ipCam.conString.Clone();
                }
                else
                {
                    cnCopy = new ConString();
                }

                ExceptionManager.Publish(new PermanentTimerElapsedException(cnCopy, ex));

            }

        }

        #endregion

        #region Async events

        void ipCam_CamStatusChanged(object sender, object status)
        {
            Thread.CurrentThread.CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            // The status arrives as object and is cast to ConStatus.
            VideoSource.ConStatus curCamStatus = (VideoSource.ConStatus)status;

            // Loss of the camera while recording beeps once for 1500 ms, then every 2000 ms
            // through beepTimer, and posts one disconnect warning until the camera reconnects.
            if (isRecordStarted)
            {
                //обрывы при записи от других клиентом
                switch (curCamStatus)
                {
                    case ConStatus.Disconnected:
                    case ConStatus.ConnectionLost:
                    case ConStatus.VideoSrcAquire:
                        //если камера не подключена то пищим в консоль тревогу. остальные состояния не интересны
                        if (beepUserNotify && !bBeep)
                        {
                            bBeep = true;
                            Console.Beep(300, 1500);
                            beepTimer.Start();
                        }
                        if (UserMessageStack.messageUserNotify && !isConnectingErrorMessageShow)
                        {
                            UserMessageStack.AddMessage(ipCam.conString, UserMessages.CameraDisconnected, UserMessageType.Warning);
                            isConnectingErrorMessageShow = true;
                        }
                        break;
                }
            }

            //конец прерывания записи
            if (curCamStatus == ConStatus.Connected)
            {
                // Reconnection ends the beeping, posts a reconnected message only if the
                // disconnect warning was shown, and resets the recorder.
                bBeep = false;
                beepTimer.Stop();
                if (isConnectingErrorMessageShow)
                {
                    UserMessageStack.AddMessage(ipCam.conString, UserMessages.CameraConnected, UserMessageType.Successfully);
                    isConnectingErrorMessageShow = false;
                }

                // The recorder is reset on every Connected status, whether or not recording was
                // running.
                if (recorder != null)
                {
                    recorder.Reset();
                }
            }

            //exeption on stop beep
            if (curCamStatus == ConStatus.ConnectError && bBeep)
            {
                // ConnectError stops the beep timer but leaves bBeep set; while it stays set, a
                // later disconnect does not start beeping again.
                beepTimer.Stop();
            }
        }

        private void ipCam_Alarm(object sender, AlarmStatusChangedArgs args)
        {
            //при подключении/загрузке ip аудиопанельной - кнопка BUTTON
            //постоянно находится в состоянии 1 (Close), а не отправляет событие включения (Open) и выключения (Close)
            //костыль - игнорим это событие, иначе они будут запускать запись
            if (ipCam.IsIntercom && args.AlarmSource == AlarmType.Button && !args.IsAlarmOn)
                return;
            // Alarm source and state map to start or stop event types; the intercom Button counts
            // as an input alarm, and an unlisted source keeps Nothing.
            ExternalEventType eventType = ExternalEventType.Nothing;
            switch (args.AlarmSource)
            {
                case AlarmType.MotionDetector:
                    eventType = args.IsAlarmOn ? ExternalEventType.RecordByMotionStart : ExternalEventType.RecordByMotionStop;
                    break;
                case AlarmType.InputDetector:
                case AlarmType.Button:
                    eventType = args.IsAlarmOn ? ExternalEventType.RecordByInputStart : ExternalEventType.RecordByInputStop;
                    break;
                case AlarmType.AudioDetector:
                    eventType = args.IsAlarmOn ? ExternalEventType.RecordByAudioDetectionStart : ExternalEventType.RecordByAudioDetectionStop;
                    break;
            }
            // On and off go to ExternalEventOn and ExternalEventOff, which test the event against
            // each armed directory's flags.
            if (args.IsAlarmOn)
                ExternalEventOn(sender, eventType);
            else
                ExternalEventOff(sender, eventType);
        }

        private void ipCam_ExternalEventRaise(object sender, ExternalEventType eventType, object[] param)
        {
            try
            {
                // Duplex audio start: if a delayed stop is still pending, cancelling it is all
                // that happens, so the call continues in the same file without new audio
                // parameters.
                if (eventType.HasFlag(ExternalEventType.RecordDuplexAudioStart))
                {
                    lock (postbufferInervalTimer_lockObject)
                    {
                        if (postbufferInervalTimer != null)
                        {
                            postbufferInervalTimer.Dispose();
                            postbufferInervalTimer = null;
                            return;
                        }
                    }

                    // param must hold three ints in this order: audio format tag, bits per sample
                    // and samples per second.
                    if (param.Length < 3 || !(param[0] is int) || !(param[1] is int) || !(param[2] is int))
                    {
                        throw new OptionalAudioParamsException(ipCam != null ? ipCam.conString : null);
                    }

                    AudioVideoStreamParameters audioVideoStreamParameters = new AudioVideoStreamParameters();
                    audioVideoStreamParameters.audioFormatTag = (int)param[0];
                    audioVideoStreamParameters.audioBitsPerSample = (int)param[1];
                    audioVideoStreamParameters.audioSamplesPerSec = (int)param[2];

                    // Only armed directories that can carry an optional track store the
                    // parameters, later used by CreateOptionalAudioStream.
                    foreach (RecordDirectory rd in alarmTasks.Keys)
                    {
                        try
                        {
                            lock (rd)
                            {
                                if (rd.bDAO ||
                                    (ipCam.IsIntercom && rd.bRAI))
                                {
                                    rd.audioParamsForOPtionalAudioStream = audioVideoStreamParameters;
                                }
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            break;
                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.Publish(ex);
                        }
                    }

                    // ExternalEventOn then starts a recording or adds the optional track to one
                    // already running.
                    ExternalEventOn(sender, eventType);
                }
                else if (eventType.HasFlag(ExternalEventType.RecordDuplexAudioStop_Delayed))
                {
                    // Delayed stop: a one-shot timer (period -1) fires after CommonProgramDelay
                    // times 1000 ms. A newer stop replaces the timer and state so only the newest
                    // one acts, and queued audio is dropped at once.
                    lock (postbufferInervalTimer_lockObject)
                    {
                        postbufferInervalTimerState = eventType;
                        // The event is boxed into a new object on each call, which is what
                        // ReferenceEquals in the callback compares.
                        postbufferInervalTimer = new Timer(postbufferInervalTimer_Elapsed, postbufferInervalTimerState, ipCam.CommonProgramDelay * 1000, -1);
                    }
                    OptionalAudioSamplesClear();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        private void postbufferInervalTimer_Elapsed(object eventType)
        {
            lock (postbufferInervalTimer_lockObject)
            {
                // Returns when a duplex start cancelled the timer or a newer stop replaced the
                // state; otherwise disposes the timer and stops recording with the stored event.
                if (postbufferInervalTimer == null || !ReferenceEquals(eventType, postbufferInervalTimerState)) return;
                postbufferInervalTimer.Dispose();
                postbufferInervalTimer = null;
                ExternalEventOff(this, (ExternalEventType)eventType);
            }
        }

        private void ExternalEventOn(object sender, ExternalEventType eventType)
        {
            Thread.CurrentThread.CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            // Holds the alarmTasks lock for the whole pass, so arming and disarming wait until
            // every directory has been handled.
            lock (alarmTasks)
            {
                foreach (RecordDirectory rd in alarmTasks.Keys)
                {
                    try
                    {
                        //установить активность входа на вкл записи
                        bool bRMDEvent = eventType.HasFlag(ExternalEventType.RecordByMotionStart) &&
                                                rd.bRMD,
                             bRAIEvent = eventType.HasFlag(ExternalEventType.RecordByInputStart) &&
                                                rd.bRAI,
                             bDAOEvent = eventType.HasFlag(ExternalEventType.RecordDuplexAudioStart) &&
                                                rd.bDAO,
                             bAudioDetectionEvent = eventType.HasFlag(ExternalEventType.RecordByAudioDetectionStart) &&
                                                rd.bAudioDetection,
                             bIntercomRAIEvent = ipCam.IsIntercom &&
                                                eventType.HasFlag(ExternalEventType.RecordDuplexAudioStart) &&
                                                rd.bRAI;

                        // Each flag requires the event to match a mode the directory records; an
                        // intercom duplex start also counts for sensor directories. Directories
                        // matching none are skipped.
                        if (!bRMDEvent && !bRAIEvent && !bDAOEvent && !bAudioDetectionEvent && !bIntercomRAIEvent) continue;

                        // Already recording: only an intercom call adds a track, or a sensor press
                        // on an intercom restarts the timeout; any other event changes nothing.
                        if (rd.bRecord)
                        {
                            if (bIntercomRAIEvent)
                            {
                                //если запись уже идет и еще ни одной дополнительной аудиодорожки не было, то запускаем ее
                                if (rd.OptionalAudioStreamItemIsEmpty())
                                {
                                    // First call in this file: a new optional audio stream is
                                    // created, then padded with zeros as long as the audio already
                                    // in the file, so both tracks stay aligned.
                                    rd.optionalAudioStreamItem = recorder.CreateOptionalAudioStream(rd.target, rd.audioParamsForOPtionalAudioStream);

                                    int optionalAudioCountSamples = ((Peldatro.AVIWrapper.AviFileParams)rd.target.fileParams).audioStream.CountSamples;
                                    // Bytes per sample rounded up times the sample count of the
                                    // main audio stream; 16 bits and 8000 samples give 2 × 8000 =
                                    // 16000 zero bytes. The AviFileParams cast relies on the file
                                    // being AVI, which CreateTarget forces for these directories.
                                    double audioSamplesLength = System.Math.Ceiling((UInt16)rd.audioParamsForOPtionalAudioStream.audioBitsPerSample / 8.0);
                                    int fakeAudioDataLength = System.Convert.ToInt32(System.Math.Round(optionalAudioCountSamples * audioSamplesLength));
                                    byte[] fakeAudioData = new byte[fakeAudioDataLength];
                                    recorder.WriteOptionalAudioFrame(rd.target, rd.optionalAudioStreamItem, fakeAudioData);
                                }
                            }
                            //кнопка вызова в линейном блоке пожарного вызова
                            else if (bRAIEvent && ipCam.IsIntercom)
                            {
                                // Stop then Start restarts the full countdown, so the recording
                                // lasts until the timeout passes without a new press.
                                intercomSensorTimeOutTimers[rd].Stop();
                                intercomSensorTimeOutTimers[rd].Start();
                            }
                        }
                        else
                        {
                            // An intercom call alone never starts a recording; it only adds audio
                            // to one already running.
                            if (bIntercomRAIEvent) continue;

                            //зарегистрировать факт наступления события
                            if (bRMDEvent)
                                rd.bRMDoccured = true;
                            if (bRAIEvent)
                                rd.bRAIoccured = true;
                            if (bDAOEvent)
                                rd.bDAOoccured = true;
                            if (bAudioDetectionEvent)
                                rd.bAudioDetectionOccured = true;

                            //запись еще не идет и нужно ее запустить
                            lock (rd)
                            {
                                // Waits up to about 5 s for free space: each failed check logs
                                // once, marks the directory as out of space and raises
                                // HDDSpaceLimitReached so handlers can free room. After 5 s
                                // FreeSpaceLimitExceededException ends this directory's start and
                                // is published below.
                                DateTime lastCheckHDDSpace = DateTime.Now;

                                while (!CheckHDDSpace(rd, false))
                                {
                                    if (CleaningTimeHasElapsed(lastCheckHDDSpace))
                                        throw new FreeSpaceLimitExceededException(rd.recDir);
                                    //ждем освобождения места
                                    if (!(rd.bHDDSpaceErrorLogged))
                                    {
                                        rd.bNoHDDSpace = true;
                                        VideoSource.AppEvents.OnAppEvent(new HDDSpaceLimitExceededLogEvent(ipCam, rd.recDir));
                                        rd.bHDDSpaceErrorLogged = true;
                                    }
                                    OnHDDSpaceLimitReached(System.IO.Path.GetPathRoot(rd.recDir), rd.spaceLimit / 4);
                                }
                                // After a space shortage was logged, the restore is reported
                                // before recording starts.
                                if (rd.bHDDSpaceErrorLogged)
                                {
                                    rd.bNoHDDSpace = false;
                                    VideoSource.AppEvents.OnAppEvent(new WriteRestoredLogEvent(ipCam, rd.recDir));
                                }

                                StartRecordByRMD(rd);

                                if (ipCam.IsIntercom)
                                {
                                    //для рай в аудио панели - таймер для автоматич доп аудиодорожки
                                    if (bRAIEvent)
                                    {
                                        // For an intercom sensor the timeout timer bounds the
                                        // recording when no call follows.
                                        intercomSensorTimeOutTimers[rd].Start();
                                    }
                                }
                                if (bDAOEvent)
                                {
                                    // Duplex audio gets its optional track in the new file right
                                    // away, using the parameters stored by
                                    // ipCam_ExternalEventRaise.
                                    rd.optionalAudioStreamItem = recorder.CreateOptionalAudioStream(rd.target, rd.audioParamsForOPtionalAudioStream);
                                }
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // A thread abort ends the pass; other errors are published per directory
                        // and the loop moves on.
                        break;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new OnAlarmRecordingException(ipCam.conString, rd, ex));
                    }
                }
            }
        }

        private static bool CleaningTimeHasElapsed(DateTime startTime)
        {
            // True once more than 5 seconds have passed since startTime.
            return (DateTime.Now - startTime) > new TimeSpan(0, 0, 5);
        }

        //запускаем запись при наступлении rmd
        private void StartRecordByRMD(RecordDirectory rd)
        {
            // Opens a file and, only if it opened, marks recording, re-enables the pre-buffer
            // flush and starts the file-change timer stored in alarmTasks; a failed open leaves
            // bRecord false.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            CreateTarget(rd);
            if ((rd.target != null) && (rd.target.file != null))
            {
                //сброс флага очищения буффера
                rd.bFlushedByRMD = false;
                rd.bRecord = true;
                //запускаем таймер смены файла
                ((System.Timers.Timer)alarmTasks[rd]).Start();
                // One start event is raised, chosen in the order motion, sensor (intercom button
                // on intercoms), audio detector, duplex audio.
                Event ev = null;
                if (rd.bRMD)
                {
                    ev = new RecordStartedByMotion(ipCam);
                }
                else if (rd.bRAI)
                {
                    if (ipCam.IsIntercom)
                    {
                        ev = new RecordStartedByIntercomButton(ipCam);
                    }
                    else
                    {
                        ev = new RecordStartedBySensor(ipCam);
                    }
                }
                else if (rd.bAudioDetection)
                {
                    ev = new RecordStartedByAudioDetector(ipCam);
                }
                else if (rd.bDAO)
                {
                    ev = new RecordStartedByDuplexAudioOn(ipCam);
                }

                if (ev != null)
                {
                    VideoSource.AppEvents.OnAppEvent(ev);
                }
            }
        }

        private void ExternalEventOff(object sender, ExternalEventType eventType)
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            // Like ExternalEventOn, runs over the armed directories under the alarmTasks lock.
            lock (alarmTasks)
            {
                foreach (RecordDirectory rd in alarmTasks.Keys)
                {
                    try
                    {
                        //установить активность входа для выключения записи
                        bool bRMDEvent = eventType.HasFlag(ExternalEventType.RecordByMotionStop) &&
                                                rd.bRMD,
                             bRAIEvent = eventType.HasFlag(ExternalEventType.RecordByInputStop) &&
                                                rd.bRAI,
                             bDAOEvent = eventType.HasFlag(ExternalEventType.RecordDuplexAudioStop_Delayed) &&
                                                rd.bDAO,
                             bAudioDetectionEvent = eventType.HasFlag(ExternalEventType.RecordByAudioDetectionStop) &&
                                                rd.bAudioDetection,
                             bIntercomRAIEvent = ipCam.IsIntercom && eventType.HasFlag(ExternalEventType.RecordDuplexAudioStop_Delayed) &&
                                                rd.bRAI,
                             bIntercomRAIUp = ipCam.IsIntercom && eventType.HasFlag(ExternalEventType.RecordDuplexAudioStart_Delayed) &&
                                                rd.bRAI;

                        // A delayed duplex start or stop on an intercom also counts as an off
                        // event for sensor directories.
                        if (!bRMDEvent && !bRAIEvent && !bDAOEvent && !bAudioDetectionEvent && !bIntercomRAIEvent && !bIntercomRAIUp) continue;

                        // A sensor release on an intercom is ignored while the file carries an
                        // optional audio track, so an ongoing call keeps the recording going.
                        if (bRAIEvent && ipCam.IsIntercom && !rd.OptionalAudioStreamItemIsEmpty()) continue;

                        if (bRMDEvent) rd.bRMDoccured = false;
                        if (bRAIEvent || bIntercomRAIEvent || bIntercomRAIUp)
                        {
                            rd.bRAIoccured = false;
                        }
                        if (bDAOEvent) rd.bDAOoccured = false;
                        if (bAudioDetectionEvent) rd.bAudioDetectionOccured = false;

                        // The file-change timer is stopped whether or not a file is open.
                        rd.bNoHDDSpace = false;
                        //останавливаем таймер смены файла
                        ((System.Timers.Timer)alarmTasks[rd]).Stop();
                        if (rd.bRecord)
                        {
                            rd.bRecord = false;
                            CloseTarget(rd);

                            rd.lastFileWriteEnd = DateTime.Now;

                            // The optional track is dropped so CreateTarget does not give the next
                            // file one.
                            rd.forgetOptionalAudioStreamItem();

                            // Stop event chosen in the order motion, sensor (intercom button on
                            // intercoms), duplex audio, audio detector.
                            Event ev = null;
                            if (rd.bRMD)
                            {
                                ev = new RecordStoppedByMotion(ipCam);
                            }
                            else if (rd.bRAI)
                            {
                                if (ipCam.IsIntercom)
                                {
                                    ev = new RecordStoppedByIntercomButton(ipCam);
                                }
                                else
                                {
                                    ev = new RecordStoppedBySensor(ipCam);
                                }
                            }
                            else if (rd.bDAO)
                            {
                                ev = new RecordStoppedByDuplexAudioOn(ipCam);
                            }
                            else if (rd.bAudioDetection)
                            {
                                ev = new RecordStoppedByAudioDetector(ipCam);
                            }

                            if (ev != null)
                            {
                                VideoSource.AppEvents.OnAppEvent(ev);
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new OffAlarmRecordingException(ipCam.conString, rd, ex));
                    }
                }
            }
        }

        //выключение записи инициировано кнопкой принятия вызова на аудиопанели по таймеру
        private void stopRecordForIntercom_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The sender is not used, so every armed sensor directory receives the stop, not only
            // the one whose timer expired; directories whose file carries an intercom call track
            // skip it.
            ExternalEventOff(this, ExternalEventType.RecordByInputStop);
        }

        public void SendOptionalAudioFrame(object audioFrame)
        {
            // Frames are queued only while the writer thread runs; otherwise they are not stored.
            // The empty catch also absorbs SemaphoreFullException once the count stands at 2500.
            if (optionalAudioWriteThread != null && !stopOptionalAudioWrite)
            {
                try
                {
                    lock (optionalAudioSamples)
                    {
                        optionalAudioSamples.Enqueue(audioFrame);
                    }
                    optionalAudioSemaphore.Release();
                }
                catch
                {
                }
            }
        }

        private void OptionalAudioSamplesWrite()
        {
            while (!stopOptionalAudioWrite)
            {
                // Blocks until a frame is queued or a stop Release arrives; the flag is tested
                // again after waking.
                optionalAudioSemaphore.WaitOne();
                try
                {
                    if (!stopOptionalAudioWrite && optionalAudioSamples.Count > 0)
                    {
                        object curAudioFrame;
                        lock (optionalAudioSamples)
                        {
                            // The count is checked again under the lock because
                            // OptionalAudioSamplesClear may have emptied the queue after the
                            // semaphore was released.
                            curAudioFrame = optionalAudioSamples.Count > 0 ? optionalAudioSamples.Dequeue() : null;
                        }
                        if (curAudioFrame == null) continue;
                        bool written = false;
                        if (recorder != null)
                        {
                            foreach (RecordDirectory rd in recDirs)
                            {
                                lock (rd)
                                {
                                    // A frame goes to each directory that is recording, has space,
                                    // has received a key frame and owns an optional track; the
                                    // same frame object is written to every such file.
                                    if (rd.bRecord && !rd.bNoHDDSpace && rd.isIntraFrameSended)
                                    {
                                        if (rd.OptionalAudioStreamItemIsEmpty())
                                        {
                                            continue;
                                        }
                                        recorder.WriteOptionalAudioFrame(rd.target, rd.optionalAudioStreamItem, curAudioFrame);
                                        written = true;
                                    }
                                }
                            }
                        }
                        // A frame no directory took is disposed and reported through
                        // FilureWriteFrameException, which the catch below publishes.
                        if (!written)
                        {
                            if (curAudioFrame is IDisposable) ((IDisposable)curAudioFrame).Dispose();
                            throw new FilureWriteFrameException();
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new OptionalAudioWriteException(ipCam.conString, ex));
                }
            }
        }

        private void OptionalAudioSamplesClear()
        {
            // Empties the queue without consuming semaphore counts, so the writer later wakes on
            // an empty queue and skips.
            lock (optionalAudioSamples)
            {
                while (optionalAudioSamples.Count > 0)
                {
                    object curAudioFrame = optionalAudioSamples.Dequeue();
                    if (curAudioFrame is IDisposable) ((IDisposable)curAudioFrame).Dispose();
                }
            }
        }

        /// <summary>
        /// Set by StartRecording and cleared by StopRecording; frames reach directory files only
        /// while it is set, but the pre-buffer is fed either way.
        /// </summary>
        bool isRecordStarted = false;

        private void ipCam_FrameRecived(object sender, object frameData)
        {
            Thread.CurrentThread.CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            // Null frames are dropped before the receive time is updated.
            if (frameData == null) return;
            lastRecievedFrameTime = DateTime.Now;

            if (isRecordStarted)
            {
                try
                {
                    #region Reorder audio data
                    // планарные аудио данные работают в обратном порядке. поэтому переставляем порядок в байтах
                    Peldatro.CameraStream.BaseFrame frameStreamer = frameData as Peldatro.CameraStream.BaseFrame;
                    // Swaps each byte pair of planar audio in place, for example 0x12 0x34 becomes
                    // 0x34 0x12, and with an odd length the last byte stays. The frame object
                    // itself changes, so every directory and the pre-buffer get the swapped data.
                    if (frameStreamer.Type == Peldatro.CameraStream.FrameType.audio && frameStreamer.EncodingType == StreamFormat.planar)
                    {
                        for (int i = 0; i < frameStreamer.Content.Length / 2; i++)
                        {
                            byte tmp = frameStreamer.Content[i * 2];
                            frameStreamer.Content[i * 2] = frameStreamer.Content[i * 2 + 1];
                            frameStreamer.Content[i * 2 + 1] = tmp;
                        }
                    }
                    #endregion

                    //для всех директорий
                    foreach (RecordDirectory rd in recDirs)
                    {
                        try
                        {
                            // Each directory is written under its own lock, so a file switch by a
                            // timer and a frame write never interleave for that directory.
                            lock (rd)
                            {
                                //для тех директорий, в которых есть запись
                                if (rd.bRecord && !rd.bNoHDDSpace)
                                {
                                    //для записи высокого качества устанавливаем флаг ожидания ключевого кадра
                                    if ((frameData as Peldatro.CameraStream.BaseFrame).Type ==
                                        Peldatro.CameraStream.FrameType.intraframe)
                                    {
                                        // The optional-audio writer writes to a directory only
                                        // after this flag has been set by a key frame.
                                        rd.isIntraFrameSended = true;
                                    }

                                    if ((rd.target != null) && (rd.target.file != null))
                                    {
                                        if (rd.bRMD || rd.bRAI || rd.bAudioDetection)
                                        {
                                            // Alarm directories flush the pre-buffer into the file
                                            // once per recording start, before the first live
                                            // frame, so the file begins with the frames from
                                            // before the alarm.
                                            if (!rd.bFlushedByRMD)
                                            {
                                                recorder.FlushPreBuffer(rd.target, rd.bufferLength);
                                                rd.bFlushedByRMD = true;
                                            }
                                        }
                                        recorder.WriteFrame(rd.target, frameData);
                                        // A disk error state left by a failed write is cleared by
                                        // the next successful one, with a recovery message.
                                        if (rd.bIOErrorOccured && UserMessageStack.messageUserNotify)
                                        {
                                            UserMessageStack.AddMessage(ipCam.conString, rd.recDir + ": " + UserMessages.DiskIOOK, UserMessageType.Successfully);
                                        }
                                        rd.bIOErrorOccured = false;
                                        rd.lastFrameTime = DateTime.Now;
                                    }
                                    else throw new FilureWriteFrameException(rd);
                                }
                            }
                        }
                        catch (ThreadAbortException)
                        {
                        }
                        catch (Exception ex)
                        {
                            ConString cnCopy = null;
                            if (ipCam != null)
                            {
                                cnCopy = (VideoSource.ConString)ipCam.conString.Clone();
                            }
                            else
                            {
                                cnCopy = new ConString();
                            }
                            // A write error is reported once per error streak: the first sets
                            // bIOErrorOccured and warns, later ones stay silent until a write
                            // succeeds. The exact type is compared, so subclasses take the other
                            // branch and are published every time.
                            if (ex.GetType() == typeof(VideoFileWriteException))
                            {
                                if (!rd.bIOErrorOccured)
                                {
                                    rd.bIOErrorOccured = true;
                                    if (UserMessageStack.messageUserNotify)
                                    {
                                        UserMessageStack.AddMessage(cnCopy, rd.recDir + ": " + UserMessages.DiskIOError,
                                                          UserMessageType.Warning);
                                    }
                                    ExceptionManager.Publish(new NewFrameProcessingException(cnCopy, ex));
                                }
                            }
                            else
                            {
                                ExceptionManager.Publish(new NewFrameProcessingException(cnCopy, ex));
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    ConString cnCopy = null;
                    if (ipCam != null)
                    {
                        cnCopy = (VideoSource.ConString)ipCam.conString.Clone();
                    }
                    else
                    {
                        cnCopy = new ConString();
                    }

                    ExceptionManager.Publish(new NewFrameProcessingException(cnCopy, ex));
                }
            }

            //осуществляет накопление пребуфера всегда
            try
            {
                // Every frame goes to the pre-buffer, recording or not, so an alarm file can start
                // with the frames before the alarm.
                recorder.PlaceFrameToPreBuffer(frameData);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                ConString cnCopy = null;
                if (ipCam != null)
                {
                    cnCopy = (VideoSource.ConString)ipCam.conString.Clone();
                }
                else
                {
                    cnCopy = new ConString();
                }

                ExceptionManager.Publish(new NewFrameProcessingException(cnCopy, ex));
            }
        }

        #endregion

        #region Private utility functions

        /// <summary>
        /// Makes the disconnect warning appear once per outage; set where the warning is posted and
        /// cleared when the camera reconnects.
        /// </summary>
        bool isConnectingErrorMessageShow = false;

        private void StartScheduleTask(RecordDirectory rd, ScheduleTask st, System.Timers.Timer timer)
        {
            Thread.CurrentThread.CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;

            // Checks space with clearing requested; without space it logs once and polls every
            // hddSpaceCheckInterval ms through the same timer, whose callback retries the start.
            rd.bNoHDDSpace = !CheckHDDSpace(rd, true);
            if (rd.bNoHDDSpace)
            {
                if (!(rd.bHDDSpaceErrorLogged))
                {
                    VideoSource.AppEvents.OnAppEvent(new HDDSpaceLimitExceededLogEvent(ipCam, rd.recDir));
                    rd.bHDDSpaceErrorLogged = true;
                }
                timer.Interval = hddSpaceCheckInterval;
                timer.Start();
            }
            else
            {
                // Remaining window in ms; when the window is already over nothing starts and the
                // timer stays stopped.
                double length = (st.EndTime.TimeOfDay - DateTime.Now.TimeOfDay).TotalMilliseconds;
                if (length > 0)
                {
                    //только если есть только подключение к камере (и нет подключения к потокам)
                    if (ipCam.status == VideoSource.ConStatus.Connected)
                    {
                        // With the camera connected the file is opened and the timer set by
                        // NextFileLength; without a connection it retries after minFileLengs (3000
                        // ms). A failed open leaves bRecord false while the timer still starts
                        // with its previous interval.
                        CreateTarget(rd);
                        if (rd.target != null)
                        {
                            rd.bRecord = true;
                            timer.Interval = NextFileLength(rd, length);
                            // A recovery from a space shortage is reported instead of the usual
                            // schedule start event.
                            if (rd.bHDDSpaceErrorLogged)
                            {
                                VideoSource.AppEvents.OnAppEvent(new WriteRestoredLogEvent(ipCam, rd.recDir));
                                rd.bHDDSpaceErrorLogged = false;
                            }
                            else VideoSource.AppEvents.OnAppEvent(new RecordStartedBySchedule(ipCam));
                        }
                    }
                    else
                    {
                        timer.Interval = minFileLengs;
                    }

                    timer.Start();
                }
            }
        }

        private void CreateTarget(RecordDirectory rd)
        {
            // Record type for the database row, by priority: motion and sensor together, motion,
            // sensor, duplex audio, audio detection, schedule, otherwise permanent. Motion alone
            // gives MotionDetector even when duplex audio also occurred.
            RecordType operationType = RecordType.Permanent;
            if (rd.bRMDoccured && rd.bRAIoccured)
            {
                operationType = RecordType.MotionDetectorWithSensor;
            }
            else if (rd.bRMDoccured)
            {
                operationType = RecordType.MotionDetector;
            }
            else if (rd.bRAIoccured)
            {
                operationType = RecordType.Sensor;
            }
            else if (rd.bDAOoccured)
            {
                operationType = RecordType.DAO;
            }
            else if (rd.bAudioDetectionOccured)
            {
                operationType = RecordType.AudioDetection;
            }
            else if (rd.schedule != null && rd.schedule.Count != 0)
            {
                operationType = RecordType.ScheduleOnly;
            }

            //если мы пишем доп аудио для двухстороннего аудио или аудиопанели, то контейер должен быть обязательно avi
            ContainerFormat cnt = (rd.bDAO || (ipCam.IsIntercom && rd.bRAI)) ? ContainerFormat.Avi : mediaContainer;
            // Optional audio tracks need AVI, so directories that may carry one ignore
            // mediaContainer.
            WrittenFile wf = CreateTarget(rd.recDir, rd.filePrefix, operationType, cnt);

            // If the previous file carried an optional track the new one gets its own with the
            // stored parameters, so a call spanning a file switch continues in the next file.
            if (OldTargetHasOptionalAudioStream(rd))
            {
                rd.optionalAudioStreamItem = recorder.CreateOptionalAudioStream(wf, rd.audioParamsForOPtionalAudioStream);
            }

            // The target is swapped under the directory lock; callers already holding it re-enter.
            lock (rd)
            {
                rd.target = wf;
            }

            if ((rd.target != null) && (rd.target.file != null))
            {
                // lastFileWriteBegin moves only when a file actually opened; CloseTarget compares
                // it with lastFileWriteEnd.
                rd.lastFileWriteBegin = DateTime.Now;
            }
        }

        private static bool OldTargetHasOptionalAudioStream(RecordDirectory rd)
        {
            return !rd.OptionalAudioStreamItemIsEmpty();
        }

        private WrittenFile CreateTarget(string recDir, string filePrefix, RecordType operationType, ContainerFormat containerFormat)
        {
            Thread.CurrentThread.CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            WrittenFile result = null;

            try
            {
                // An open failure warns and publishes once per error streak for the directory with
                // the same path, then returns null without a database row.
                result = recorder.OpenFile(recDir, filePrefix, containerFormat);
            }
            catch (Exception ex)
            {
                //при попытке открыть файл возникло исключение на диск. информируем пользователя, а запись остановится сама за отсутствием таргета
                RecordDirectory curRecDir = null;
                foreach (RecordDirectory rd in recDirs)
                {
                    if (recDir == rd.recDir)
                    {
                        curRecDir = rd;
                        break;
                    }
                }
                if (curRecDir != null)
                {
                    if (!curRecDir.bIOErrorOccured)
                    {
                        curRecDir.bIOErrorOccured = true;
                        if (UserMessageStack.messageUserNotify)
                        {
                            UserMessageStack.AddMessage(ipCam.conString, recDir + ": " + UserMessages.DiskIOError, UserMessageType.Warning);
                        }
                        if (ex is VideoFileOpenException) ExceptionManager.Publish(ex);
                        else
                        {
                            ExceptionManager.Publish(
                            new VideoFileOpenException((result != null) ? result.fileName : "",
                                recDir,
                                ex)
                            );
                        }
                    }
                }
                return null;
            }
            // Registers the file in VideoArchive with up to 3 attempts; each failure is published
            // and retried, and after the third the file is returned unregistered. CloseTarget
            // later updates or deletes the row by directory and file name.
            int dbOpeningAttemp = 0;
            bool bAttemp = true;

            while (bAttemp && dbOpeningAttemp < 3)
            {
                try
                {
                    dbOpeningAttemp++;
                    // The table name is formatted in and the values go as ? parameters in column
                    // order, TIMETAG through PORT, with channel and record type as Int16.
                    videoFileManager.MSSQL_QuerryExecuteVoidWithConnect(string.Format
                        (
                        "insert into {0} (TIMETAG, DESTINATION, FILENAME, DEVICEIP, CHANNEL, DEVICETYPE, MOTIONDETECTION, PORT) VALUES(?,?,?,?,?,?,?,?)",
                            "VideoArchive"
                        ), new object[] { DateTime.Now, result.dirPath, result.fileName, ipCam.conString.ip, (Int16)ipCam.conString.channel, ipCam.type.ToString(), (Int16)operationType, (int)ipCam.conString.port }, -1, false);
                    //запись добавлена
                    bAttemp = false;
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    //привысил таймаут доступа к базе - записать не получилось
                    ExceptionManager.Publish(new MSSQLVideoFileListRegistrationException(videoFileManager.Database, result.fullFileName, ex));
                }
            }
            return result;
        }

        private void ChangeTarget(RecordDirectory rd, System.Timers.Timer timer)
        {
            Thread.CurrentThread.CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;

            // The old target is kept so the next file is opened before the old one is closed and
            // its row settled.
            WrittenFile oldTarget = rd.target;
            bool bCreatedTarget = false;
            // Permanent and schedule directories always try to switch; alarm directories only
            // while recording, otherwise the call just closes any leftover file.
            if (((!(rd.bRMD || rd.bRAI || rd.bDAO || rd.bAudioDetection)) || rd.bRecord))
            {
                // First space check, without clearing: with space the new file is opened here, or
                // recording pauses for 5000 ms without a connection, and bCreatedTarget skips the
                // second attempt below.
                rd.bNoHDDSpace = !CheckHDDSpace(rd, false);
                if (!rd.bNoHDDSpace)
                {
                    if ((rd.bHDDSpaceErrorLogged))
                    {
                        VideoSource.AppEvents.OnAppEvent(new WriteRestoredLogEvent(ipCam, rd.recDir));
                        rd.bHDDSpaceErrorLogged = false;
                    }
                    bCreatedTarget = true;
                    //только если только подключение к камере
                    if (ipCam.status == VideoSource.ConStatus.Connected)
                    {
                        CreateTarget(rd);
                        rd.bRecord = true;
                        timer.Interval = rd.fileLenght * 60 * 1000;
                    }
                    //подключение отстункип - нечего писать
                    else
                    {
                        rd.bRecord = false;
                        timer.Interval = 5000;
                    }
                }
            }
            // The close uses begin and end as they stand, which CreateTarget has just refreshed
            // when a new file opened; end is then set to now and begin to one second later.
            if ((oldTarget != null) && (oldTarget.file != null))
            {
                CloseTarget(oldTarget, rd.lastFileWriteBegin, rd.lastFileWriteEnd);
                rd.lastFileWriteEnd = DateTime.Now;
                rd.lastFileWriteBegin = rd.lastFileWriteEnd.AddSeconds(1);
            }

            if (((!(rd.bRMD || rd.bRAI || rd.bDAO || rd.bAudioDetection)) || rd.bRecord))
            {
                // Reached when the first check found no space: it is repeated with clearing
                // requested, which raises HDDSpaceLimitReached; still short means recording stops
                // and the timer polls every hddSpaceCheckInterval ms.
                if (!bCreatedTarget)
                {
                    rd.bNoHDDSpace = !CheckHDDSpace(rd, true);
                    //отстутствие свободного места - выходим
                    if (rd.bNoHDDSpace)
                    {
                        if (!rd.bHDDSpaceErrorLogged)
                        {
                            VideoSource.AppEvents.OnAppEvent(new HDDSpaceLimitExceededLogEvent(ipCam, rd.recDir));
                            rd.bHDDSpaceErrorLogged = true;
                        }
                        rd.bRecord = false;
                        timer.Interval = hddSpaceCheckInterval;
                        return;
                    }
                    if (rd.bHDDSpaceErrorLogged)
                    {
                        VideoSource.AppEvents.OnAppEvent(new WriteRestoredLogEvent(ipCam, rd.recDir));
                        rd.bHDDSpaceErrorLogged = false;
                    }
                    //только если только подключение к камере
                    if (ipCam.status == VideoSource.ConStatus.Connected)
                    {
                        CreateTarget(rd);
                        rd.bRecord = true;
                        timer.Interval = rd.fileLenght * 60 * 1000;
                    }
                    //подключение отстункип - нечего писать
                    else
                    {
                        rd.bRecord = false;
                        timer.Interval = 5000;
                    }
                }
            }
        }

        private void CloseTarget(RecordDirectory rd)
        {
            // Closes the directory's current file and stamps lastFileWriteEnd; rd.target still
            // refers to the closed file afterwards.
            CloseTarget(rd.target, rd.lastFileWriteBegin, rd.lastFileWriteEnd);
            rd.lastFileWriteEnd = DateTime.Now;
        }

        private void CloseTarget(WrittenFile target, DateTime lastFileWriteBegin, DateTime lastFileWriteEnd)
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;

            // No open file means nothing to close or register.
            if ((target == null) || (target.file == null))
            {
                return;
            }
            try
            {
                // A close failure is published and the database step still runs.
                recorder.CloseFile(target);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }

            //обработаем имя файла
            //если файл существует оставим его, если нет - удалим запись из БД
            FileInfo targetInfo = new FileInfo(target.fullFileName);
            // A file missing from disk after closing has its VideoArchive row deleted, matched by
            // directory and file name.
            if (!targetInfo.Exists)
            {
                //записи в базе не должно быть
                try
                {
                    videoFileManager.MSSQL_QuerryExecuteVoidWithConnect("delete from VideoArchive where DESTINATION=? and FILENAME=?",
                        new object[] { target.dirPath, target.fileName }, -1, false);
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    //привысил таймаут доступа к базе - записать не получилось
                    ExceptionManager.Publish(new MSSQLVideoFileDeleteRegistrationException(videoFileManager.Database, target.fullFileName, ex));
                }
            }
            else
            {
                // Close time and size are written only when begin is later than end; otherwise the
                // row keeps just what CreateTarget inserted.
                if (lastFileWriteBegin > lastFileWriteEnd)
                {
                    //запись в базе должна быть по факту наличия файла
                    try
                    {
                        videoFileManager.MSSQL_QuerryExecuteVoidWithConnect(string.Format("update {0} set CLOSE_TIMETAG=?, FILESIZE=? where FILENAME=? and DESTINATION=?", "VideoArchive"),
                            new object[] { DateTime.Now, targetInfo.Length, target.fileName, target.dirPath }, -1, false);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        //привысил таймаут доступа к базе - записать не получилось
                        ExceptionManager.Publish(new MSSQLVideoFileListRegistrationException(videoFileManager.Database, targetInfo.Name, ex));
                    }
                }
            }
        }

        private bool CheckHDDSpace(RecordDirectory rdParam, bool withClear)
        {
            // spaceLimit / 4 is the threshold in bytes, as spaceLimit is. For
            // example, the default 4 GB limit requires more than 1 GB free.
            long hddSpaceMin = rdParam.spaceLimit / 4;

            long totalBytes, totalFreeBytes, freeBytesAvailable = 0;
            try
            {
                VideoSource.ToolsClass.GetDirFreeSpace(rdParam.recDir,
                                                       out freeBytesAvailable,
                                                       out totalBytes,
                                                       out totalFreeBytes);
            }
            catch (ThreadAbortException)
            {
                // A thread abort during the query counts as no space.
                return false;
            }
            catch (Exception ex)
            {
                // Other failures propagate as GetDiskFreeSpaceException, so the caller's catch
                // block reports them.
                throw new GetDiskFreeSpaceException(rdParam.recDir, ex);
            }

            // Strictly greater: free space exactly at the threshold counts as too little.
            // spaceLimit 8000000000 gives 2000000000 and needs at least 2000000001 free bytes.
            if (freeBytesAvailable > hddSpaceMin)
            {
                return true;
            }
            else
            {
                // Only callers passing withClear raise HDDSpaceLimitReached, with the drive root
                // of the directory and the threshold.
                if (withClear)
                {
                    OnHDDSpaceLimitReached(System.IO.Path.GetPathRoot(rdParam.recDir), hddSpaceMin);
                }
                return false;
            }
        }

        #endregion
    }
}
