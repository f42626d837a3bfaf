/*
 * Keeps a recording folder within limits by deleting files, in one of three modes set at
 * construction or through CleanType. In savingDays mode, a timer deletes files older than
 * AutoCleanParameter days and then reschedules itself for five past midnight. In freeSpace and
 * usedSpace modes, a worker thread watches the folder for new files. For each new file it measures
 * the recording rate and the space margin, fires one-shot cleans on a threading timer until the
 * margin reaches a two-minute threshold, and then schedules the next clean for when that margin
 * should run out. With a SQL database, a second timer registers lost files every three hours;
 * cleanDoneEvent and registerLostDoneEvent make cleaning and registration wait for each other.
 * Start must follow construction, and Dispose stops the thread and every timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.ApplicationEnviroment;
using System.Timers;

namespace Peldatro.RecordStorage
{
    public class AutoCleaner:IDisposable
    {
        #region Members
        #region TypesForCleanFreeSpace
        /// <summary>
        /// Static, so every AutoCleaner instance takes this same lock while reading its
        /// filesInRecording table. It is always acquired with timeout -1, which waits without
        /// limit.
        /// </summary>
        private static ReaderWriterLock rwl = new ReaderWriterLock();
        /// <summary>
        /// Set after a clean that deletes nothing, so UnableToCleanForSpaceException is published
        /// once per run of failed cleans. It is cleared as soon as a clean deletes at least one
        /// file.
        /// </summary>
        private bool isExceptionShown;
        /// <summary>
        /// Bytes per millisecond, from the 5-second sample in GetSpeed. A value of 0 means no
        /// growth was seen, and then no timed clean is scheduled.
        /// </summary>
        private double speedOfRecord;
        /// <summary>
        /// The margin to keep, in bytes: what is written in 120,000 ms (two minutes) at
        /// speedOfRecord. Cleaning runs while freeSpace is below it.
        /// </summary>
        private long threshold;
        /// <summary>
        /// Margin returned by GetFreeSpace. A positive value is room left before the configured
        /// limit; zero or negative means the limit is reached or passed.
        /// </summary>
        private long freeSpace;
        private delegate long GetFreeSpaceDelegate();
        /// <summary>
        /// Initialize sets this to GetFreeSpaceCleanFree or GetFreeSpaceCleanUsed for the two space
        /// modes, and leaves it null otherwise.
        /// </summary>
        private GetFreeSpaceDelegate GetFreeSpace = null;
        private System.Threading.AutoResetEvent getFileCreateWatcherDone;
        /// <summary>
        /// Created signaled in Start and reset while a clean runs. The watcher handler and
        /// lost-file registration wait on it, so neither overlaps a clean.
        /// </summary>
        private ManualResetEvent cleanDoneEvent;
        /// <summary>
        /// Created signaled in Start and reset while lost files are being registered. The clean
        /// callback waits on it before cleaning.
        /// </summary>
        private ManualResetEvent registerLostDoneEvent;
        /// <summary>
        /// Its meaning follows the mode: space to keep free on the drive (freeSpace), the most the
        /// folder may use (usedSpace), or the number of days to keep files (savingDays).
        /// </summary>
        private long autoCleanParameter;
        /// <summary>
        /// Used-space reading of the folder. It is taken when the worker starts and again by each
        /// GetSpeed call, and it is lowered by CleanForSpaceTypes after each delete.
        /// </summary>
        private long lastUsedSpace;
        /// <summary>
        /// How far a clean goes, counted from the margin it starts with. It is the larger of
        /// threshold and the largest file size found, so one clean frees at least a whole file.
        /// </summary>
        private long spaceToFree;
        private string folder;
        private string userName;
        private string password;
        private bool isSQL;
        private DateTime lastRunTime;
        private AutoCleanType clearType = AutoCleanType.noAutoClean;
        private DBManager.DBManager videoFilesRegistrationDbManager;
        private ManualResetEvent threadStop;
        private Thread AutoCleanSpaceThread;
        private Impersonator impersonator = null;
        /// <summary>
        /// Files currently being written. CleanForSpaceTypes compares the first column with full
        /// paths, and GetSpeedAndThreshold reads the FILENAME column. It is read only under rwl.
        /// </summary>
        private DataTable filesInRecording;
        /// <summary>
        /// Its callback runs CleanForSpaceTypes. Its due time and period come from timeToRun and
        /// timeToNextRun.
        /// </summary>
        private System.Threading.Timer timerCleanForSpace;
        private System.Timers.Timer savingDaysTimer;
        private System.Timers.Timer timerRegisterLostFiles;
        /// <summary>
        /// Due time and period in milliseconds for timerCleanForSpace, where -1 stops it. The clean
        /// callback reapplies both after each clean, so changes made during a clean take effect at
        /// once.
        /// </summary>
        private int timeToRun;
        private int timeToNextRun;
        #endregion
        /// <summary>
        /// Backing delegate for FileDeleted. It receives the full path of each processed file.
        /// </summary>
        protected FileDeletedHandler fileDeleted;
        public delegate void FileDeletedHandler(AutoCleaner sender, string fileName);
        #endregion

        #region Properties
        public AutoCleanType CleanType
        {
            // A new mode stops everything through Dispose and prepares that mode's delegate or
            // timer, but nothing restarts: Start must be called again. Assigning the current value
            // only stores it.
            set 
            {
                if (clearType != value)
                {
                    this.Dispose();
                    Initialize(value);
                }
                clearType = value;
            }
            get { return clearType; }
        }
        public string Folder
        {
            get { return folder; }
        }
        public long AutoCleanParameter
        {
            set
            {
                autoCleanParameter = value;
            }
            get
            {
                return autoCleanParameter;
            }
        }
        public bool IsSQL
        {
            set
            {
                isSQL = value;
            }
            get
            {
                return isSQL;
            }
        }
        #endregion

        #region Events
        public event FileDeletedHandler FileDeleted
        {
            // Synchronized locks the instance, so concurrent add and remove calls cannot lose
            // handlers.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                // Removing before adding makes a repeated subscription of the same handler do
                // nothing, so each handler is called at most once per file.
                fileDeleted -= value;//not add the same one twice
                fileDeleted += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                fileDeleted -= value;
            }
        }

        /// <summary>
        /// Called from timer and worker threads, so handlers run on those threads and not on the
        /// subscriber's thread.
        /// </summary>
        protected void OnFileDeleted(string fileName)
        {
            if (fileDeleted != null)
                fileDeleted(this, fileName);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Stores the settings and calls Initialize. No timer or thread runs until Start.
        /// </summary>
        public AutoCleaner(DBManager.DBManager videoFilesRegistrationDbManager, AutoCleanType clearType, string folder, long autoCleanParameter, bool isSQL, string userName, string password, DataTable filesInRecording)
        {
            this.videoFilesRegistrationDbManager = videoFilesRegistrationDbManager;
            this.clearType = clearType;
            this.folder = folder;
            this.autoCleanParameter = autoCleanParameter;
            this.isSQL = isSQL;
            this.userName = userName;
            this.password = password;
            this.filesInRecording = filesInRecording;
            Initialize(clearType);
        }
        /// <summary>
        /// Delegates to the full constructor with fixed credential values.
        /// </summary>
        public AutoCleaner(DBManager.DBManager videoFilesRegistrationDbManager, AutoCleanType clearType, string folder, long autoCleanParameter, bool isSQL, DataTable filesInRecording):
            this(videoFilesRegistrationDbManager, clearType, folder, autoCleanParameter, isSQL, "user","",filesInRecording)
        {
        }

        /// <summary>
        /// For the two space modes, chooses how the margin is measured. For savingDays, builds the
        /// timer with a first interval of 600 ms, so the first clean runs shortly after Start.
        /// Other values set nothing, and any exception is swallowed.
        /// </summary>
        private void Initialize(AutoCleanType newCleanType)
        {
            try
            {
                switch (newCleanType)
                {
                    case AutoCleanType.freeSpace:
                        GetFreeSpace = new GetFreeSpaceDelegate(GetFreeSpaceCleanFree);
                        break;
                    case AutoCleanType.usedSpace:
                        GetFreeSpace = new GetFreeSpaceDelegate(GetFreeSpaceCleanUsed);
                        break;
                    case AutoCleanType.savingDays:
                        savingDaysTimer = new System.Timers.Timer();
                        savingDaysTimer.Elapsed += new ElapsedEventHandler(savingDaysTimer_Elapsed);
                        savingDaysTimer.Interval = 600;
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Both events are created signaled, so the first waits in the clean and registration paths
        /// pass at once. A savingDays cleaner needs the timer that Initialize built for that mode.
        /// </summary>
        public void Start()
        {
            registerLostDoneEvent = new ManualResetEvent(true);
            cleanDoneEvent = new ManualResetEvent(true);
            // Raised for every mode, noAutoClean included.
            VideoSource.AppEvents.OnAppEvent(new AutoCleanRunEvent(folder, clearType));
            switch (clearType)
            {
                case AutoCleanType.noAutoClean:
                    break;
                case AutoCleanType.savingDays:
                    savingDaysTimer.Start();
                    break;
                default:
                    //register files in case sql db
                    if (isSQL)
                    {
                        timerRegisterLostFiles = new System.Timers.Timer();
                        timerRegisterLostFiles.Elapsed += new ElapsedEventHandler(timerRegisterLostFiles_Elapsed);
                        // The 10 ms interval runs registration right after Start; the handler then
                        // resets the interval to three hours.
                        timerRegisterLostFiles.Interval = 10;// starts quickly
                        timerRegisterLostFiles.Start();
                    }
                    //free/used space auto clean
                    AutoCleanSpaceThread = new Thread(RunAutoCleanSpaceType);
                    AutoCleanSpaceThread.Start();
                    break;
            }
        }

        private void savingDaysTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Set on this pool thread so that DateTime.Parse of TIMETAG in CleanSavingDays uses
            // the application culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;

            // Stopped during the clean so that a long clean cannot overlap the next tick.
            savingDaysTimer.Stop();
            //clean the files older then savingDays
            CleanSavingDays();

            DateTime tmptime = DateTime.Now;
            // Delay until 00:05 on the next day: 12:05 plus 12:00 is 24:05, minus the time passed
            // since midnight. At 14:00 this gives 10:05, that is 36,300,000 ms.
            TimeSpan delta = (TimeSpan.Parse("12:05:00") + TimeSpan.Parse("12:00:00") - (tmptime - DateTime.Today));

            savingDaysTimer.Interval = delta.TotalMilliseconds;
            savingDaysTimer.Start();
        }

        /// <summary>
        /// Deletes each listed file older than autoCleanParameter days and removes emptied folders
        /// up to three levels. It drops the matching database rows, raises FileDeleted per
        /// processed row, and ends with a CleanEvent holding the number deleted. Failures are
        /// published as AutoCleanException, and the impersonator is disposed in finally.
        /// </summary>
        private void CleanSavingDays()
        {
            try
            {
                //register the lost files before cleaning
                if (isSQL)
                {
                    // Registration runs first, so files the database had missed are in it before
                    // the age query.
                    registerLostFiles();
                }

                // A double because AddDays takes one; with 30, the cutoff is now minus 30 days.
                double savingDays = this.autoCleanParameter;
                
                DataTable filesListToDelete = null;
                #region Get list of files needed to clean
                if (isSQL)
                {
                    // The query already filters on the cutoff, so the loop below tests age only
                    // for the file-system list.
                    filesListToDelete = SQL_FS_HelpClass.GetFilesListFromFolderWhereTimeSQL(videoFilesRegistrationDbManager, folder, DateTime.Now.AddDays(-savingDays));
                }
                else
                {
                    string[] folder_s = { folder };
                    string[] userName_s = { userName };
                    string[] password_s = { password };
                    // Without a database, this list comes from the file system and holds every
                    // file. The files younger than savingDays are skipped in the loop below.
                    filesListToDelete = SQL_FS_HelpClass.GetFilesListFromFS(folder_s, userName_s, password_s);
                }
                #endregion

                if (filesListToDelete != null)
                {
                    if (filesListToDelete.Rows.Count > 0)
                    {
                        #region Impersonate if needed
                        // Impersonation happens only when a password is set. For a UNC folder such
                        // as \\host\share\rec, Substring(2) gives host\share\rec, whose first
                        // backslash is at index 4, so the domain is host. Otherwise the current
                        // user's domain is used. A failed login is ignored, and deleting goes on
                        // under the current identity.
                        if (password != "")
                        {
                            try
                            {
                                string domain = Environment.UserDomainName;
                                if (folder.IndexOf("\\\\") != -1)
                                {
                                    domain = folder.Substring(2,
                                                              folder.Substring(2, folder.Length - 2).IndexOf(
                                                                  "\\"));
                                }
                                impersonator = new Impersonator(userName, domain, password);
                            }
                            catch (ThreadAbortException)
                            {
                                return;
                            }
                            catch (Exception)
                            {
                            }
                        }
                        #endregion

                        // Counts only files actually deleted; the total goes into the CleanEvent.
                        int deletedCount = 0;
                        foreach (DataRow row in filesListToDelete.Rows)
                        {
                            // Keeps rows whose TIMETAG is newer than the cutoff. The timestamp is
                            // parsed with the thread culture.
                            if (!isSQL && DateTime.Parse(row["TIMETAG"].ToString()) >= DateTime.Now.AddDays(-savingDays))
                                continue;
                            // Full path: the DESTINATION and FILENAME columns joined with a
                            // backslash.
                            string filename = row["DESTINATION"].ToString() + "\\" + row["FILENAME"].ToString();
                            FileInfo fi = new FileInfo(filename);

                            if (fi.Exists)
                            {
                                try
                                {
                                    fi.Delete();

                                    deletedCount++;

                                    //delete empty folders entirely
                                    DirectoryInfo dsrc = new DirectoryInfo(Path.GetDirectoryName(fi.FullName));
                                    // If the file's folder now has no files, it is removed with
                                    // its contents. Then its parent goes if it has no subfolders
                                    // left, and then the grandparent in the same way.
                                    if (dsrc.GetFiles().Length == 0)
                                    {
                                        dsrc.Delete(true);
                                        DirectoryInfo dMonth = new DirectoryInfo(dsrc.Parent.FullName);
                                        if (dMonth.GetDirectories().Length == 0)
                                        {
                                            dMonth.Delete(true);
                                            DirectoryInfo dYear = new DirectoryInfo(dMonth.Parent.FullName);
                                            if (dYear.GetDirectories().Length == 0)
                                            {
                                                dYear.Delete(true);
                                            }
                                        }
                                    }
                                }
                                catch (ThreadAbortException)
                                {
                                    return;
                                }
                                catch (Exception)
                                {
                                }
                            }

                            #region clean db
                            if (isSQL)
                            {
                                try
                                {
                                    // The row is dropped only once the file is gone, so a failed
                                    // delete keeps the database entry for the next run.
                                    if (!File.Exists(filename))
                                    {
                                        SQL_FS_HelpClass.DeleteFileFromSQL(videoFilesRegistrationDbManager,filename);
                                    }
                                }
                                catch (ThreadAbortException)
                                {
                                }
                                catch (Exception ex)
                                {
                                    ExceptionManager.Publish(new MSSQLFileDeleteException(videoFilesRegistrationDbManager.Database, filename, ex));
                                }
                            }
                            #endregion

                            // Raised for every row past the age check, including rows whose file
                            // was already missing.
                            OnFileDeleted(filename);
                        }

                        VideoSource.AppEvents.OnAppEvent(new CleanEvent(folder, deletedCount));
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new AutoCleanException(folder, clearType, ex));
            }
            finally
            {
                if (impersonator != null)
                {
                    try
                    {
                        impersonator.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Margin above the required free space: free space minus autoCleanParameter. With 50 GB
        /// free and 20 GB required this is 30 GB; under the requirement it goes negative. A Win32
        /// error becomes NoAccessRightsException, which makes the watcher handler dispose the
        /// cleaner.
        /// </summary>
        private long GetFreeSpaceCleanFree()
        {
            long FreeSpace = 1024;
            long TotalSpace = 1024;
            try
            {
                HelpFilesOperationsClass.GetFreeSpace(folder, userName, password, out FreeSpace, out TotalSpace);
            }
            catch (ThreadAbortException)
            {
            }
            catch (DirectoryNotFoundException ex)
            {
                throw ex;
            }
            catch (Win32Exception e)
            {
                throw new NoAccessRightsException(userName, folder, e);
            }

            FreeSpace -= autoCleanParameter; //how much is real freeSpace on drive comparing to autoCleanFreeSpace that should be free.
            return FreeSpace;
        }
        /// <summary>
        /// Margin under the quota: autoCleanParameter minus used space. With a 100 GB quota and 80
        /// GB used this is 20 GB; over quota it is negative.
        /// </summary>
        private long GetFreeSpaceCleanUsed()
        {
            long FreeSpace = 1024;
            long UsedSpace = 0;
            try
            {
                HelpFilesOperationsClass.GetUsedSpace(folder, userName, password, out UsedSpace);
            }
            catch (ThreadAbortException)
            {
            }
            catch (DirectoryNotFoundException ex)
            {
                throw ex;
            }
            catch (Win32Exception e)
            {
                throw new NoAccessRightsException(userName, folder, e);
            }

            FreeSpace = autoCleanParameter - UsedSpace; //how much is real freeSpace on drive comparing to autoCleanFreeSpace that should be free.
            return FreeSpace;
        }

        #region cleanFreeSpace methods
        /// <summary>
        /// Stops timerCleanForSpace and stores -1 in both fields, so the clean callback's
        /// rescheduling also leaves it stopped.
        /// </summary>
        private void SetInfiniteCleanTimer()
        {
            //if cleaning is not possible
            //set timers infinity to clean, in order not to run call back, when clean not needed, because of error.
            timeToRun = -1;
            timeToNextRun = -1;
            this.timerCleanForSpace.Change(timeToRun, timeToNextRun);
        }

        /// <summary>
        /// Runs for each created file that matches the watcher filter, and once directly at worker
        /// start. It waits for any running clean and pauses the timer. Then it re-measures margin,
        /// speed and threshold, cleans synchronously until the margin is back, and schedules the
        /// next clean. Several events can run it at once, and each waits for a running clean first.
        /// </summary>
        private void fsFilesAddWatcher_Created(object sender, FileSystemEventArgs e)
        {
            try
            {
                //we wait until existing clean is finished.
                cleanDoneEvent.WaitOne();
                
                //set infinite cleaning, before we recalculate speed and freeSpace, so that to avoid clashes.
                SetInfiniteCleanTimer();
                try
                {
                    freeSpace = this.GetFreeSpace();
                }
                catch (NoAccessRightsException ex)
                {
                    ExceptionManager.Publish(new AutoCleanException(folder, clearType, ex));
                    // Dispose stops the worker thread and timers, so nothing is scheduled any more.
                    this.Dispose();
                    return;
                }
                catch (DirectoryNotFoundException ex)
                {
                    ExceptionManager.Publish(ex);
                    SetInfiniteCleanTimer();
                }

                //calculate speed and threshold
                GetSpeedAndThreshold();

                // Due 0 with period -1 makes each trigger in the loop a single immediate run.
                timeToRun = 0;
                timeToNextRun = -1;

                // While the space is below the threshold, this loop fires a one-shot clean right
                // away, waits for it to finish, then measures again. The loop ends when freeSpace
                // reaches threshold, or when a clean frees nothing (the files left are being
                // recorded or cannot be deleted).
                while (freeSpace < threshold)
                {
                    long lastFreeSpace = freeSpace;
                    //clean synch and wait
                    cleanDoneEvent.Reset();
                    this.timerCleanForSpace.Change(timeToRun, timeToNextRun);

                    cleanDoneEvent.WaitOne();

                    freeSpace = this.GetFreeSpace();
                    if (freeSpace <= lastFreeSpace)
                        break;
                }

                //run clean after relevant time have passed
                if (speedOfRecord != 0)
                {
                    int millisecondsToRun = 0;
                    try
                    {
                        // Next clean is due when the surplus over threshold is used up at the
                        // measured rate: (576,000,000 − 288,000,000) / 2400 = 120,000 ms. A result
                        // beyond Int32 range falls back to 100,000,000 ms. A negative result, left
                        // when the loop stopped short of threshold, becomes 0 below.
                        millisecondsToRun = Convert.ToInt32((freeSpace - threshold) / speedOfRecord);
                    }
                    catch (Exception)
                    {
                        millisecondsToRun = 100000000;
                    }

                    timeToRun = Math.Max(millisecondsToRun, 0);

                    // The period equals the first delay, so the clean repeats at that interval
                    // until the next file event recomputes it.
                    timeToNextRun = timeToRun;
                }
                else
                {
                    timeToRun = -1;
                    timeToNextRun = -1;
                }
                this.timerCleanForSpace.Change(timeToRun, timeToNextRun);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new AutoCleanException(folder, clearType, ex));
            }
            finally
            {
                getFileCreateWatcherDone.Set();
            }
        }

        /// <summary>
        /// Measures the speed, then adds up the largest file in each recorded directory under
        /// folder; if that sum is 0, it uses the largest file in the whole folder. If the speed is
        /// 0, the early return still runs finally, which gives threshold 0 and spaceToFree 0.
        /// </summary>
        private void GetSpeedAndThreshold()
        {
            long maxFileSizeToFree = 0;
            try
            {
                #region Get SpeedOfRecord
                speedOfRecord = GetSpeed();

                if (speedOfRecord == 0)
                {
                    //there are no files in recordDrive, so don't calculate
                    return;
                }
                #endregion

                #region Get largest size of file
                    //fisrt_get max size of files beeing written;
                rwl.AcquireReaderLock(-1 );
                try
                {
                    if (filesInRecording != null && filesInRecording.Rows.Count != 0)
                    {
                        for (int i = 0; i < filesInRecording.Rows.Count; i++)
                        {
                            long tmpFileSizeToFree = 0;

                            string dirToCreate = Path.GetDirectoryName(filesInRecording.Rows[i]["FILENAME"].ToString());

                            // A substring test: a directory counts if folder appears anywhere in
                            // its path. Several rows in one directory each add that directory's
                            // largest file again.
                            if (dirToCreate.IndexOf(folder) != -1)
                            {
                                //get max filesize to check for cleanTreshold

                                try
                                {
                                    HelpFilesOperationsClass.GetLargestFileSize(dirToCreate, userName, password, out tmpFileSizeToFree);
                                }
                                catch (Exception)
                                {

                                }
                                maxFileSizeToFree += tmpFileSizeToFree;
                            }
                        }
                    }
                }
                finally
                {
                    rwl.ReleaseReaderLock();
                }

                // No directory matched, or every lookup failed.
                if (maxFileSizeToFree == 0)
                {//there are no files being written;

                    //get maximum file size in folder
                    try
                    {
                        HelpFilesOperationsClass.GetLargestFileSize(folder, userName, password, out maxFileSizeToFree);
                    }
                    catch (Exception)
                    {

                    }

                }
                #endregion
            }
            catch (Exception)
            {
            }
            finally
            {
                // 120,000 ms times bytes per ms: at 2400 bytes/ms the threshold is 288,000,000
                // bytes.
                threshold = Convert.ToInt64(120000 * speedOfRecord); //clean cam free space for next 2 minute
                spaceToFree = Math.Max(maxFileSizeToFree, threshold);//spaceToFree hould be bigger then threshold free space, in order not to clean endlessly
            }
        }
        /// <summary>
        /// Samples used space twice, 5 seconds apart, blocking the calling thread meanwhile, and
        /// returns bytes per millisecond, never negative. A failed sample is swallowed and leaves
        /// zeros. It also records lastRunTime and lastUsedSpace.
        /// </summary>
        private double GetSpeed()
        {
            long usedSpaceTime2 = 0, usedSpaceTime = 0;
            double tmpSpeedOfRecord = 0;

            //calculate space used in next time 
            try
            {
                HelpFilesOperationsClass.GetUsedSpace(folder, userName, password, out usedSpaceTime);
                System.Threading.Thread.Sleep(5000);
                HelpFilesOperationsClass.GetUsedSpace(folder, userName, password, out usedSpaceTime2);
            }
            catch (Exception)
            {
            }
            // Set even when sampling failed, in which case lastUsedSpace becomes 0.
            lastRunTime = DateTime.Now;
            lastUsedSpace = usedSpaceTime2;

            //get speed of dataflow on drive
            if (usedSpaceTime != usedSpaceTime2)
            {
                try
                {
                    // The difference is divided as a long before becoming a double: 12,000,000
                    // bytes over 5000 ms gives 2400.
                    tmpSpeedOfRecord = (usedSpaceTime2 - usedSpaceTime) / 5000;
                }
                catch (Exception)
                {
                    tmpSpeedOfRecord = 0;
                }
            }

            if (tmpSpeedOfRecord < 0) // file size decreased during last check
            {
                tmpSpeedOfRecord = 0;
            }

            return tmpSpeedOfRecord;
        }

        /// <summary>
        /// Runs on the timer callback. If the margin measured earlier is below threshold, it
        /// deletes files in list order, skipping those being recorded, until the starting margin
        /// plus the freed sizes exceeds spaceToFree. Then it reports the clean and backs the timer
        /// off when nothing was deleted. It turns scheduling off when nothing is being written and
        /// space is sufficient.
        /// </summary>
        private void CleanForSpaceTypes()
        {
            try
            {
                //check if we need to free space
                if (freeSpace < threshold)
                {
                    //get normal file lists
                    long currFreeSpace = freeSpace;
                    //cleanning should be done
                    bool isDB = isSQL;
                    // Starts at the margin and grows by each file's size, so the stop test sees
                    // the margin after deleting. With a margin of −100 MB and spaceToFree of 300
                    // MB, it stops once more than 400 MB are counted.
                    long spaceInFile = currFreeSpace;
                    int fileDeleteCount = 0;
                    DataTable filesList = null;
                    // Thrown so that the catch below publishes it and stops the timer.
                    if( ! System.IO.Directory.Exists(folder) )
                        throw new DirectoryNotFoundException();
                    #region Get list of files
                    if (isDB)
                    {
                        filesList = SQL_FS_HelpClass.GetFilesListNonZeroFromFolderSQL(videoFilesRegistrationDbManager, folder);
                    }
                    else
                    {
                        string[] folderS = { folder };
                        string[] userNameS = { userName };
                        string[] passwordS = { password };
                        filesList = SQL_FS_HelpClass.GetFilesListFromFS(folderS, userNameS, passwordS);
                    }
                    #endregion

                    if (filesList != null)
                    {
                        if (filesList.Rows.Count > 0)
                        {
                            #region Impersonate if needed
                            if (password != "")
                            {
                                try
                                {
                                    string domain = Environment.UserDomainName;
                                    if (folder.IndexOf("\\\\") != -1)
                                    {
                                        domain = folder.Substring(2,
                                                                  folder.Substring(2, folder.Length - 2).IndexOf(
                                                                      "\\"));
                                    }
                                    impersonator = new Impersonator(userName, domain, password);
                                }
                                catch (ThreadAbortException)
                                {
                                    return;
                                }
                                catch (Exception)
                                {
                                }
                            }
                            #endregion

                            #region delete files need to be cleaned enough space
                            foreach (DataRow row in filesList.Rows)
                            {
                                string filename = row["DESTINATION"].ToString() + "\\" + row["FILENAME"].ToString();
                                FileInfo fi = new FileInfo(filename);

                                if (fi.Exists)
                                {
                                    long fileSize = fi.Length;
                                    // Tested before each existing file, so the file that takes the
                                    // total past spaceToFree is the last one deleted.
                                    if (spaceInFile > spaceToFree)
                                    {
                                        break;
                                    }
                                    //check if file beeing updated
                                    rwl.AcquireReaderLock( -1 );
                                    try
                                    {
                                        if (filesInRecording != null && filesInRecording.Rows.Count > 0)
                                        {
                                            //check if file is currently feeded;
                                            bool isFeeding = false;
                                            for (int i = 0; i < filesInRecording.Rows.Count; i++)
                                            {
                                                // The whole path must match the first column
                                                // exactly, case included.
                                                if (filename == filesInRecording.Rows[i].ItemArray[0].ToString())
                                                {
                                                    isFeeding = true;
                                                    break;
                                                }
                                            }
                                            if (isFeeding)
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        rwl.ReleaseReaderLock();
                                    }
                                    try
                                    {
                                        //clean files from HDD
                                        fi.Delete();

                                        fileDeleteCount++;

                                        //delete empty folders entirely
                                        DirectoryInfo dsrc = new DirectoryInfo(Path.GetDirectoryName(fi.FullName));
                                        if (dsrc.GetFiles().Length == 0)
                                        {
                                            dsrc.Delete(true);
                                            DirectoryInfo dMonth = new DirectoryInfo(dsrc.Parent.FullName);
                                            if (dMonth.GetDirectories().Length == 0)
                                            {
                                                dMonth.Delete(true);
                                                DirectoryInfo dYear = new DirectoryInfo(dMonth.Parent.FullName);
                                                if (dYear.GetDirectories().Length == 0)
                                                {
                                                    dYear.Delete(true);
                                                }
                                            }
                                        }
                                    }
                                    catch (ThreadAbortException)
                                    {
                                        return;
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    spaceInFile += fileSize;

                                    #region clean db
                                    //clean db from file record
                                    if (isDB)
                                    {
                                        try
                                        {
                                            if (!File.Exists(filename))
                                            {
                                                SQL_FS_HelpClass.DeleteFileFromSQL(videoFilesRegistrationDbManager, filename);
                                            }
                                        }
                                        catch (ThreadAbortException)
                                        {
                                            return;
                                        }
                                        catch (Exception ex)
                                        {
                                            ExceptionManager.Publish(new MSSQLFileDeleteException(videoFilesRegistrationDbManager.Database, filename, ex));
                                        }
                                    }
                                    #endregion

                                    OnFileDeleted(filename);

                                    //refresh used space
                                    lastUsedSpace -= spaceInFile;
                                    if (lastUsedSpace < 0)
                                    {
                                        lastUsedSpace = 0;
                                    }
                                }
                            }
                            #endregion

                            // Reports the folder, the delete count and the final spaceInFile,
                            // which is the starting margin plus the sizes counted.
                            VideoSource.AppEvents.OnAppEvent(new CleanEvent(folder, fileDeleteCount, spaceInFile)); 

                            if (fileDeleteCount > 0)
                            {
                                isExceptionShown = false;
                            }
                            else
                            {
                                // if nothing was deleted show exception to user
                                if (!isExceptionShown)
                                {
                                    // Published only when the limit is reached or passed, and only
                                    // once until a later clean deletes something.
                                    if (freeSpace <= 0)
                                    {
                                        ExceptionManager.Publish(new UnableToCleanForSpaceException(
                                                                     folder, clearType));
                                    }
                                }
                                // Backs off by 60 s for each clean that deletes nothing: a 120,000
                                // ms schedule becomes 180,000 and then 240,000, because the
                                // callback reapplies these values.
                                if (timeToRun != -1)
                                {
                                    //increase timetorun for 60seconds
                                    timeToRun += 60000;
                                    timeToNextRun += 60000;
                                }

                   
                                isExceptionShown = true;
                            }
                        }
                    }

                    // Takes another 5-second sample. If nothing is being written and the margin is
                    // positive, threshold 0 and a stopped timer leave the next check to the next
                    // created file.
                    if (GetSpeed() == 0)
                    {
                        if (freeSpace > 0)
                        {
                            //drive has enough free space and is not in recording, so set infinite clean timer
                            threshold = 0;
                            SetInfiniteCleanTimer();
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch(DirectoryNotFoundException ex)
            {
                ExceptionManager.Publish(ex);
                SetInfiniteCleanTimer();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish( new CleanForSpaceException(folder, clearType.ToString(),ex));
            }
            finally
            {
                if (impersonator != null)
                {
                    try
                    {
                        impersonator.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Waiting on registerLostDoneEvent first keeps cleaning out of a running registration.
        /// Pausing the timer stops ticks from overlapping while one clean runs with cleanDoneEvent
        /// reset. The values the clean may have changed are then reapplied.
        /// </summary>
        void timerCleanForSpace_Callback(Object obj)
        {
            try
            {
                //wait if registration of lost files goes on
                registerLostDoneEvent.WaitOne();

                //stop watcher
                this.timerCleanForSpace.Change(-1, -1);

                //set done event, in order to avoid cleaning while files are registered
                this.cleanDoneEvent.Reset();

                //clean
                CleanForSpaceTypes();

                //set event done;
                this.cleanDoneEvent.Set();

                //set timer for next cycle
                this.timerCleanForSpace.Change(timeToRun, timeToNextRun);
            }
            catch (ObjectDisposedException)
            {
                // Dispose released the timer meanwhile: the cleaner has stopped.
            }
        }

        /// <summary>
        /// Worker thread body: builds the watcher, the events and the timer, and records the
        /// starting used space. It runs the first measurement and clean synchronously, then enables
        /// file events and blocks until Dispose sets threadStop or aborts the thread.
        /// </summary>
        private void RunAutoCleanSpaceType()
        {
            System.IO.FileSystemWatcher fsFilesAdd = null;
            try
            {
                fsFilesAdd = new FileSystemWatcher(folder);
                fsFilesAdd.IncludeSubdirectories = true;
                // Only created names with a dash, a later dash, then an underscore and a dot
                // trigger a re-measure.
                fsFilesAdd.Filter = "*-*-*_*.*";
                fsFilesAdd.Created += new FileSystemEventHandler(fsFilesAddWatcher_Created);

                threadStop = new ManualResetEvent(false);
                getFileCreateWatcherDone = new AutoResetEvent(true);

                timerCleanForSpace = new System.Threading.Timer(new System.Threading.TimerCallback(timerCleanForSpace_Callback));
                
                //get used space on start
                HelpFilesOperationsClass.GetUsedSpace(folder, userName, password, out lastUsedSpace);
                lastRunTime = DateTime.Now;

                //first initial check to set timer and free space
                fsFilesAddWatcher_Created(null, new FileSystemEventArgs(WatcherChangeTypes.Changed, "", ""));

                fsFilesAdd.EnableRaisingEvents = true;

                threadStop.WaitOne();
            }
            catch (ThreadAbortException)
            {
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new AutoCleanException( folder,clearType, ex));
            }
            finally
            {
                if (fsFilesAdd != null)
                    fsFilesAdd.EnableRaisingEvents = false;
            }
        }
        #endregion
        /// <summary>
        /// Raises run and stop events around the database update, passing a cutoff three hours
        /// back. If the update throws, the stop event is skipped and RegisterLostFilesException is
        /// published.
        /// </summary>
        private void registerLostFiles()
        {
            try
            {
                VideoSource.AppEvents.OnAppEvent(new RegisterLostFilesRunEvent(folder)); 
                SQL_FS_HelpClass.UpdateLostFilesSQL(videoFilesRegistrationDbManager, folder, DateTime.Now.AddHours(-3));
                VideoSource.AppEvents.OnAppEvent(new RegisterLostFilesStopEvent(folder)); 
             }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new RegisterLostFilesException(folder, ex));
            }
        }
        /// <summary>
        /// Stopped first so a slow registration cannot overlap the next tick. It waits for a
        /// running clean and resets registerLostDoneEvent, so a clean that falls due meanwhile
        /// waits. 3 × 60 × 60 × 1000 = 10,800,000 ms.
        /// </summary>
        void timerRegisterLostFiles_Elapsed(object sender, ElapsedEventArgs e)
        {
            //register only after cleaning the disk
            timerRegisterLostFiles.Stop();
            this.cleanDoneEvent.WaitOne();
            registerLostDoneEvent.Reset();
            
            registerLostFiles();

            registerLostDoneEvent.Set();
            //starts every 3 hours
            timerRegisterLostFiles.Interval = 3*60*60*1000;
            timerRegisterLostFiles.Start();
        }

        /// <summary>
        /// Sets threadStop so the worker's wait ends, aborts the worker, disposes the impersonator
        /// and the three timers, and raises AutoCleanStopEvent. The CleanType setter and the
        /// access-error path of the watcher handler also call it.
        /// </summary>
        public void Dispose()
        {
            #region Clean up
            try
            {
                if (threadStop != null)
                {
                    threadStop.Set();
                }
                if (AutoCleanSpaceThread != null)
                {
                    AutoCleanSpaceThread.Abort();
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (impersonator != null)
                {
                    impersonator.Dispose();
                }
            }
            catch (Exception)
            {
            }
         
            if (timerRegisterLostFiles != null)
            {
                timerRegisterLostFiles.Stop();
                timerRegisterLostFiles.Dispose();
            }
            if (savingDaysTimer != null)
            {
                savingDaysTimer.Stop();
                savingDaysTimer.Dispose();
            }
            if (timerCleanForSpace != null)
            {
                timerCleanForSpace.Dispose();
            }
            #endregion
            VideoSource.AppEvents.OnAppEvent(new AutoCleanStopEvent(folder, clearType));
        }
        #endregion

        /// <summary>
        /// Enum.Parse here is case-sensitive and throws ArgumentException for a name that is no
        /// AutoCleanType member. A numeric string is taken as the underlying value.
        /// </summary>
        public static AutoCleanType GetCleanerTypeFromString(string type)
        {
            return (AutoCleanType)Enum.Parse(typeof(AutoCleanType), type);
        }
 
        /// <summary>
        /// Deletes each listed path that exists, removing emptied folders as the other cleans do,
        /// and impersonates when a password is set. Deleting goes on after a failure. Only the
        /// first exception is published, after all files are tried and the impersonator is
        /// released. An interrupt or abort returns at once.
        /// </summary>
        private void DeleteFiles(List<string> files)
        {
            if (files == null)
            {
                return;
            }

            if (password != "")
            {
                try
                {
                    string domain = Environment.UserDomainName;
                    if (folder.IndexOf("\\\\") != -1)
                    {
                        domain = folder.Substring(2,folder.Substring(2, folder.Length - 2).IndexOf("\\"));
                    }
                    impersonator = new Impersonator(userName, domain, password);
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception)
                {
                }
            }

            Exception firstDeleteException = null;

            foreach (string filename in files)
            {
                FileInfo fi = new FileInfo(filename);

                if (fi.Exists)
                {
                    try
                    {
                        fi.Delete();


                        //delete empty folders entirely
                        DirectoryInfo dsrc = new DirectoryInfo(Path.GetDirectoryName(fi.FullName));
                        if (dsrc.GetFiles().Length == 0)
                        {
                            dsrc.Delete(true);
                            DirectoryInfo dMonth = new DirectoryInfo(dsrc.Parent.FullName);
                            if (dMonth.GetDirectories().Length == 0)
                            {
                                dMonth.Delete(true);
                                DirectoryInfo dYear = new DirectoryInfo(dMonth.Parent.FullName);
                                if (dYear.GetDirectories().Length == 0)
                                {
                                    dYear.Delete(true);
                                }
                            }
                        }
                    }
                    catch (ThreadInterruptedException)
                    {
                        return;
                    }
                    catch (ThreadAbortException)
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        //we raise only after deletion of all files
                        if (firstDeleteException == null)
                        {
                            firstDeleteException = ex;
                        }
                    }
                }
            }

            if (impersonator != null)
            {
                try
                {
                    impersonator.Dispose();
                }
                catch (Exception)
                {
                }
            }

            //if there was error while deleting, throw its first exception
            if (firstDeleteException != null)
            {
                ExceptionManager.Publish(firstDeleteException);
            }
        }

    }
}
