/*
 * Runs the recording service. OnStart reads the settings database into camera configurations,
 * hands each one to a RecordServer as a record task, registers remoting channels from the
 * configuration file and starts a timer for a periodic self check. All state is static and shared
 * by every call: curConfigs (guarded by curConfigsLockobject), camRecorder, and the bIsRecording
 * and bPendingRecording flags. Settings changes, starting and stopping recording, and the self
 * check exclude one another through the AutoResetEvent selfCheckEvent, which OnStart sets first.
 * New configurations are written to the database and then read back through RestoreTaskList, so
 * the database is the single source of every configuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using System.Threading;
using System.Data.OleDb;

using Microsoft.ApplicationBlocks.ExceptionManagement;

using VideoSource;

using EventLogger;

using ControlInterface;

using Peldatro;
using Peldatro.Camera;
using Peldatro.CamManager;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Http;

using System.Data;


using System.Reflection;
using System.IO;

using System.Runtime.Remoting.Channels;
using System.Globalization;

using System.Configuration;
using System.Windows.Forms;
using OEMResources;
using Peldatro.ApplicationEnviroment;

using Schedule;

using System.Data.SqlClient;

using Peldatro.CamSearch;

using DBManager;

using Configuration = ControlInterface.Configuration;

using Peldatro.ErrorHandling;

using Peldatro.ApplicationLog;
using Peldatro.AudioFilter;

namespace SelteVan
{
    /// <summary>
    /// The service class and the IControlInterface implementation in one. ServiceBase callbacks
    /// drive start and stop, and the public methods below implement the interface. Almost every
    /// field is static, so any instance sees the same recorder, configurations, timers and flags.
    /// </summary>
    [GuidAttribute("EED51D93-6620-4315-8FBD-9DF958575485")]
	public class BRService : ServiceBase , IControlInterface
	{
		#region Private Fields

        /// <summary>
        /// The recorder holding one record task per configuration. It is null before OnStart and is
        /// disposed by Stop. SetAppSettings disposes it and sets it to null until
        /// CamRecorderQuickStart replaces it. The archive queries and the self check create it on
        /// demand when it is null.
        /// </summary>
        [NonSerialized]
        private static RecordServer camRecorder = null;
        /// <summary>
        /// An attachment of the settings database held from OnStart to Stop (see OnStart).
        /// </summary>
        [NonSerialized]
        private static DBManager.DBManager settingsKeeper = null;
        /// <summary>
        /// The event log database file, in the DB folder under ApplicationEnviroment.SettingsPath,
        /// or under the executable's folder when that path is null. The path is recomputed on every
        /// read.
        /// </summary>
        internal static string sysEventLogPath => Path.Combine(ApplicationEnviroment.SettingsPath ?? Application.StartupPath, "DB", "SYSLOG.FDB");
        /// <summary>
        /// The settings database file in the same DB folder, its name built from
        /// Items.ShortProductName. SettingsSerializedManager creates this file when needed and
        /// attaches it.
        /// </summary>
        internal static string settingsArchPath => Path.Combine(ApplicationEnviroment.SettingsPath ?? Application.StartupPath, "DB", Items.ShortProductName + "Settings.FDB");

        /// <summary>
        /// The current camera configurations, one per camera channel and group, each with its
        /// record directories. RestoreTaskList assigns a new list and fills it from the database.
        /// SetConfiguration replaces it and finally empties it. Writers and GetRuntimeStatus take
        /// curConfigsLockobject.
        /// </summary>
        private static List<Configuration> curConfigs = new List<Configuration>();
        private static object curConfigsLockobject = new object();
        /// <summary>
        /// The value of Runtime.AUTOSTART as read by RestoreTaskList. When it is true, OnStart,
        /// SetAppSettings and the self check resume recording on a separate thread. StopAllRecord
        /// clears it.
        /// </summary>
        private static bool bAutoRestored = false;

        /// <summary>
        /// Three minutes. SelfCheck restarts the recording of a logged-on camera whose last frame
        /// is older than this.
        /// </summary>
        [NonSerialized]
        internal static TimeSpan maxTimeBetweenFrames = new TimeSpan(0, 3, 0);

        /// <summary>
        /// The stream of the key file being written by WriteKeyFile. It is kept open between the
        /// calls that create, fill and close the file.
        /// </summary>
        private System.IO.FileStream fs;

		internal static string dbServer = "";
		internal static string dbName = "";

        internal static string dbLogin = "";
		internal static string dbPass = "";

        internal static int maxReconnectAttemptFailureCount = 10;

        private static bool variableMediacontainer = false;

        /// <summary>
        /// Set to true once StartAllRecord has run camRecorder.StartAllRec. Set to false by
        /// StopAllRecord, by Stop, and by SetAppSettings when it disposes the recorder.
        /// </summary>
        private static bool bIsRecording;
        /// <summary>
        /// True while a start or stop of recording is being carried out and recorded in the Runtime
        /// table. StartAllRecord and StopAllRecord return at once while it is set, and GetStatus
        /// reports it as recording.
        /// </summary>
        private static bool bPendingRecording;

        private System.ComponentModel.IContainer components;

        #region Обработка действий с архивом журнала событий

        /// <summary>
        /// The event log writer. OnStart and SelfCheck create it when it is null. If it is still
        /// null, OnStart stops before restoring anything.
        /// </summary>
        [NonSerialized]
        private static Logger logger = null;

        #endregion

        #region Работа с БД

        /// <summary>
        /// The column list of the Cameras table. It is passed to CheckTableStructure and is also
        /// parsed by IsCameraColumn to decide which setting names may go into an update. Entries
        /// are a name, a space and a type, separated by commas, so a type may never contain a comma
        /// or IsCameraColumn would split it.
        /// </summary>
        private static readonly string camerasTableStructure =
            "CAMTYPE VARCHAR(16), CAMMODEL VARCHAR(16), DEVICENAME VARCHAR(256), " +
                "CAMGROUP VARCHAR(128), IP VARCHAR(16), CHANNEL INTEGER, CHANNELNUM INTEGER, " +
                "MAC VARCHAR(30), CAM_ID VARCHAR(100), " + "FIRMWARE VARCHAR(32), PORT INTEGER, SOUND SMALLINT, DIR VARCHAR(256), DIRLOGIN VARCHAR(256), DIRPASS VARCHAR(256), " +
                "SPACE_LIMIT INTEGER, FILE_PREFIX VARCHAR(128), LENGTH_MAX INTEGER, " +
                "LOGIN VARCHAR(64), PASS VARCHAR(64), " + "RMD SMALLINT, RAI SMALLINT, AUDIODETECTION SMALLINT, BUFFERLENGHT INTEGER, POSTBUFFERLENGHT INTEGER, " +
                "SCHEDULED SMALLINT, DAO SMALLINT, " + "RESOLUTION VARCHAR(20), FRAMERATE VARCHAR(10), VIDEOFORMAT VARCHAR(20), TRANSPORT VARCHAR(50)," +
            "CHANNELNAME VARCHAR(256), " + "PROFILE VARCHAR(32)," + "MEDIACONTAINER SMALLINT, " + "ADAUTOTHRESHOLD SMALLINT, ADTHRESHOLD INTEGER, ADTHRESHOLDBUFFER INTEGER, ADTHRESHOLDSENSITIVITY INTEGER, ADALARMONDURATION INTEGER, ADALARMOFFDURATION INTEGER," +
            "HTTPPORT INTEGER, " +
            "RTSPPORT INTEGER";

        /// <summary>
        /// One row per recording interval of a record directory. Rows are keyed by the camera's IP,
        /// PORT, CHANNEL and CAMGROUP plus DIR, and DOW picks the day. RestoreTaskList reads them
        /// and SetConfiguration rewrites them.
        /// </summary>
        private static readonly string sheduleTableStructure =
            "IP VARCHAR(16), PORT INTEGER, CHANNEL INTEGER, DIR VARCHAR(256), START_TIME TIME, STOP_TIME TIME, DOW INTEGER, CAMGROUP VARCHAR(128)";

        /// <summary>
        /// One row per day index, holding the restart time and whether the restart is enabled on
        /// that day.
        /// </summary>
        private static readonly string restartScheduleTableStructure =
            "DOW INTEGER, START_TIME TIME, ENABLED SMALLINT";

        #endregion

        #region Work with kill-allerts

        /// <summary>
        /// The per-day restart times. OnStart loads them from the database, SetAppSettings replaces
        /// them with a clone, and RestartTimerInit reads them to arm restartTimer.
        /// </summary>
        [NonSerialized]
        private static RestartSchedule restartSchedule = new RestartSchedule();

        /// <summary>
        /// Armed for the nearest restart time. When it fires, restartTimer_Elapsed stops the
        /// service and exits the process.
        /// </summary>
        [NonSerialized]
        private static System.Timers.Timer restartTimer = new System.Timers.Timer();

        #endregion

        #region Self-check variables

        /// <summary>
        /// Таймер запуска самопроверки приложения
        /// </summary>
        [NonSerialized]
        static System.Timers.Timer selfCheckTimer = new System.Timers.Timer();

        /// <summary>
        /// Событие, обеспечивающее исключение выполнения методов приложения,
        /// до тех пор, пока самопроверка не будет окончена.
        /// </summary>
        [NonSerialized]
        static AutoResetEvent selfCheckEvent = new AutoResetEvent(false);

        /// <summary>
        /// Время (в миллисекундах) которое ждет самопроверка
        /// завершения выполнение длительных методов приложения.
        /// </summary>
        [NonSerialized]
        static int selfCheckWaitTime = 180000;

        /// <summary>
        /// Интервал (в миллисекундах) между запусками самопроверки.
        /// </summary>
        [NonSerialized]
        static int selfCheckTimerInterval = 300000;

        /// <summary>
        /// Флаг прерывания самопроверки.
        /// </summary>
        [NonSerialized]
        private static bool isCancellationSelfCheck;

        #endregion

        #region Variables

        [NonSerialized]
        static Thread firmwareVersionUpdater = null;
        /// <summary>
        /// The thread running StartAllRecordThread. It is non-null while an automatic start is
        /// under way, which stops OnStart, SetAppSettings and the self check from starting a second
        /// one. StopAllRecord and Stop abort it.
        /// </summary>
        [NonSerialized]
        static Thread recordStarter = null;

        #endregion

        #endregion

        /// <summary>
        /// Reports whether the --variableMediacontainer argument was found at start (see
        /// HaveArgumentVariableMediacontainer). Once set, the flag stays true for the life of the
        /// process.
        /// </summary>
        public bool VariableMediacontainer()
        {
            return variableMediacontainer;
        }

        #region OS

        /// <summary>
        /// The lower bound the constructor applies to the thread pool's minimum worker count.
        /// </summary>
        [NonSerialized]
        private const int minThreadPoolCount = 300;

        #endregion

        #region Folder Name Length Limit

        /// <summary>
        /// Максимальная длина пути к папке с учетом вложенности и длины имен папок.
        /// Значение 0 говорит о том, что значение не установлено.
        /// </summary>
        private static int folderLengthLimit = 0;

        /// <summary>
        /// Максимальная длина пути к папке
        /// </summary>
        private static int FolderLengthLimit
        {
            // Computed on first use from the length of the DESTINATION field in the recorder's
            // video archive structure. For example, a DESTINATION length of 255 makes CheckFolder
            // refuse paths longer than 255 characters. The field is set to int.MaxValue before the
            // lookup. When there is no recorder, no structure or no such field, every length
            // passes and that value is cached.
            get
            {
                if (folderLengthLimit == 0)
                {
                    List<FieldDefinition> videoArchiveStructure = null;
                    
                    folderLengthLimit = int.MaxValue;
                    
                    try
                    {
                        if (camRecorder != null)
                        {
                            videoArchiveStructure = camRecorder.GetVideoArchiveStructure();
                            if (videoArchiveStructure != null)
                            {
                                foreach (FieldDefinition fieldDefinition in videoArchiveStructure)
                                {
                                    if (fieldDefinition.Name.ToUpper() == "DESTINATION")
                                    {
                                        folderLengthLimit = fieldDefinition.Length;
                                        break;
                                    }
                                }
                            }
                        }

                        return folderLengthLimit;
                    }
                    catch (ThreadAbortException)
                    {
                        // A failed lookup returns 0 for this call, so CheckFolder refuses any
                        // non-empty path this time. The field already holds int.MaxValue, so later
                        // calls return int.MaxValue.
                        return 0;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new FolderNameLengthLimitGetException(ex));
                        return 0;
                    }
                }
                else
                {
                    return folderLengthLimit;
                }
            }
            set
            {
                folderLengthLimit = value;
            }
        }

        #endregion

        #region Class prototyping

		/// <summary>
		/// Raises the thread pool's minimum worker count to 300 when it is lower, keeping the
		/// minimum IO count unchanged. Up to that many camera, timer and remoting work items then
		/// get pool threads at once, without the pool's gradual injection of threads above its
		/// minimum. InitializeComponent then sets CanShutdown.
		/// </summary>
		public BRService()
		{
            int minThreads = 0;
            int minIO = 0;

            ThreadPool.GetMinThreads(out minThreads, out minIO);

            if (minThreads < minThreadPoolCount)
            {
                ThreadPool.SetMinThreads(minThreadPoolCount, minIO);
            }

            this.InitializeComponent();

		}

        #endregion

        #region Для ручного запуска сервиса

        /// <summary>
        /// Runs the same start sequence the service controller would run, so the service can be
        /// started by hand. StopService is the matching stop.
        /// </summary>
        public void StartService(params string[] args)
        {
            OnStart(args);
        }

        #endregion

        #region Обработка стандартных событий Windows

        /// <summary>
        /// Returns true when any element equals --variableMediacontainer exactly. The comparison is
        /// case-sensitive, so --VariableMediacontainer does not count.
        /// </summary>
        private bool HaveArgumentVariableMediacontainer(string [] args)
        {
            if (args.IsEmpty())
            {
                return false;
            }

            string argString = "--variableMediacontainer";
            return args.Any(v => v == argString);
        }

        /// <summary>
        /// Starts the stages in this order: culture, media container flag, event logger, settings
        /// restore, remoting channels, self-check timer, and finally an automatic recording start.
        /// A failing stage is published and the next one still runs. The one exception is a missing
        /// logger, which ends the start at once.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                // A failure to apply the culture is only published. The inner try keeps a failing
                // publish from ending the start.
                LanguageChange(ApplicationEnviroment.AppCulture);
            }
            catch (Exception exception)
            {
                try
                {
                    ExceptionManager.Publish(exception);
                }
                catch
                {
                }
            }

            // The flag is looked for both in the service start parameters and in the process
            // command line, so it takes effect however the service is launched.
            if (HaveArgumentVariableMediacontainer(args) ||
                HaveArgumentVariableMediacontainer(Environment.GetCommandLineArgs()))
            {
                variableMediacontainer = true;
            }

            // Recording always begins as stopped. The Runtime table read by RestoreTaskList
            // decides whether it is resumed at the end of OnStart.
            bIsRecording = false;
            bPendingRecording = false;

            #region Создание архива журнала событий

            try
            {
                // The logger is created only when none exists. A second start through StartService
                // keeps the current one, while a start after Stop creates a new one.
                if (logger == null)
                {
                    logger = new Logger(BRService.sysEventLogPath);
                }
            }
            catch (Exception exception)
            {
                try
                {
                    ExceptionManager.Publish(new EventLoggerCreateException(exception));
                }
                catch
                {
                }
            }

            #endregion
            #region Запись в журнал событий о старте приложения

            try
            {
                // Without a logger, nothing else starts: no settings restore, no remoting
                // channels, no self-check timer and no automatic recording.
                if (logger == null)
                {
                    try
                    {
                        ExceptionManager.Publish(new EventLoggerCreateException());
                    }
                    catch
                    {
                    }

                    return;
                }

                // Writes the application start event to the event log.
                AppEvents.OnAppEvent(new Event(EventMessage.AppStarted, EventType.Info, EventName.AppStart));

            }
            catch (Exception exception)
            {
                try
                {
                    ExceptionManager.Publish(new EventLoggerCreateException(exception));
                }
                catch
                {
                }
            }

            #endregion

            #region Работа с БД

            // The camera threads, the remoting calls and this thread each attach the settings database and detach it
            // again; the embedded Firebird 3 engine spins for ever in a detach that closes the database while another
            // thread attaches it (that attach and every later one then wait), so one attachment stays open until Stop.
            if (settingsKeeper == null)
            {
                settingsKeeper = SettingsSerializedManager;
            }

            DBManager.DBManager settingsManager = null;

            Exception ex = null;
            
            try
            {
                #region Work with application settings

                // Defaults are placed in the table before ReadAppSettings. The values read back
                // are converted with Convert.ToBoolean and copied into the static switches of
                // RecordTask and UserMessageStack.
                System.Collections.Hashtable values = new System.Collections.Hashtable();

                values.Add("beepUserNotify", true);
                values.Add("messageUserNotify", true);
                values.Add("autoSwitchCamerasMotionDetector", true);
                ApplicationEnviroment.ReadAppSettings(ref values);

                RecordTask.beepUserNotify = System.Convert.ToBoolean(values["beepUserNotify"]);
                UserMessageStack.messageUserNotify = System.Convert.ToBoolean(values["messageUserNotify"]);
                RecordTask.autoSwitchCamerasMotionDetector = System.Convert.ToBoolean(values["autoSwitchCamerasMotionDetector"]);

                #endregion

                #region CamRecorder instantiation

                try
                {
                    // A failed RecordServer construction is only published. On a fresh start
                    // camRecorder stays null, RestoreTaskList still builds curConfigs without
                    // adding tasks, and SelfCheck later calls CamRecorderQuickStart to try again.
                    camRecorder = new RecordServer();
                }
                catch (System.Exception exception)
                {
                    ExceptionManager.Publish(exception);
                }

                #endregion

                #region Last recorded session restoring

                // A second, short-lived attachment used for the restore. The finally block below
                // disposes it, while settingsKeeper stays attached.
                settingsManager = SettingsSerializedManager;
                if (settingsManager != null)
                {
                    // Each table is checked against its expected column list before the first
                    // query reads it.
                    settingsManager.CheckTableStructure("Cameras", camerasTableStructure);
                    settingsManager.CheckTableStructure("Schedule", sheduleTableStructure);
                    settingsManager.CheckTableStructure("Runtime", "AUTOSTART INTEGER");

                    DataSet dsOfregisterEvents = (DataSet)settingsManager.QuerryExecuteSellect("select * from Runtime", null, (int)SELECT_OPTION.All);

                    // An empty Runtime table gets one row with AUTOSTART 0. RestoreTaskList reads
                    // Rows[0], and StartAllRecord and StopAllRecord update that row. The commit
                    // runs only when the insert returns 0, the value this code treats as success.
                    if (dsOfregisterEvents != null && dsOfregisterEvents.Tables[0].Rows.Count == 0)
                    {
                        settingsManager.TransactBegin();
                        if (settingsManager.QuerryExecuteVoid("insert into Runtime (AUTOSTART) values(?)", new object [] { 0}, (int)QUERRY_OPTION.NoTimeout) == 0)
                        {
                            settingsManager.TransactCommit();
                        }
                    }

                    #region Restore restart schedule

                    string tableName = "RestartSchedule";

                    // Если таблица не создана, то установим её структуру
                    settingsManager.CheckTableStructure(tableName, restartScheduleTableStructure);

                    // Each row sets one day's restart time and enabled flag, then RestartTimerInit
                    // arms the timer. Any failure here is published as
                    // AutoRestartScheduleRestoreException, and the task restore below still runs.
                    try
                    {
                        if (dsOfregisterEvents != null)
                        {
                            dsOfregisterEvents.Dispose();
                        }
                        // Читаем данные из таблицы по порядку создания событий
                        dsOfregisterEvents = (DataSet)settingsManager.QuerryExecuteSellect("select * from " + tableName, null, (int)SELECT_OPTION.All);
                        //Пробегаем по порядку созданных событий


                        if (dsOfregisterEvents != null && dsOfregisterEvents.Tables.Count > 0)
                        {
                            int dow;
                            foreach (DataRow dr in dsOfregisterEvents.Tables[0].Rows)
                            {
                                // DOW is used directly as the index into restartSchedule. It is
                                // the same value SetAppSettings writes as its loop counter.
                                dow = (int)dr["DOW"];
                                restartSchedule[dow] = (TimeSpan)dr["START_TIME"];
                                restartSchedule.SetEnabling(dow, System.Convert.ToBoolean(dr["ENABLED"]));
                            }
                        }
                        RestartTimerInit();
                    }
                    catch (Exception exception)
                    {
                        try
                        {
                            ExceptionManager.Publish(new AutoRestartScheduleRestoreException(exception));
                        }
                        catch
                        {
                        }
                    }

                    #endregion

                    // Builds curConfigs and the record tasks and sets bAutoRestored. Its failures
                    // arrive as SettingsRestoreException and are caught below.
                    RestoreTaskList(settingsManager);
                }

                #endregion
            }
            catch (SettingsRestoreException exception)
            {
                // A SettingsRestoreException is kept as it is and anything else is wrapped in one,
                // so a single exception type is published after the finally block has released the
                // database.
                ex = exception;
            }
            catch (Exception exception)
            {
                ex = new SettingsRestoreException(exception);
            }
            finally
            {
                if (settingsManager != null)
                {
                    settingsManager.Dispose();
                    settingsManager = null;
                }
            }

            if (ex != null)
            {
                try
                {
                    ExceptionManager.Publish(ex);
                    ex = null;
                }
                catch
                {
                }
            }
            #endregion

            // Registers the remoting channels described in the configuration file. This happens
            // after the restore above, so the methods served over those channels already see the
            // restored curConfigs.
            GetStartupConfig();

            #region Запуск таймера самопроверки

            // Sets the interval to 300000 ms between self checks. The handler is removed before it
            // is added, so it stays subscribed only once when OnStart runs more than once.
            selfCheckTimer.Interval = selfCheckTimerInterval;
            selfCheckTimer.Elapsed -= new System.Timers.ElapsedEventHandler(selfCheckTimer_Elapsed);
            selfCheckTimer.Elapsed += new System.Timers.ElapsedEventHandler(selfCheckTimer_Elapsed);
            selfCheckTimer.Start();

            // selfCheckEvent starts unset. This first Set lets the first waiter in (the self
            // check, a settings change, a recording start or stop). Each waiter sets the event
            // again when done, so the event works as a lock that a waiter gives up on after
            // selfCheckWaitTime.
            selfCheckEvent.Set();

            #endregion

            #region Если в последнем сеансе была запись, то запускаем её

            // Resumes recording on a separate thread when the last session ended with AUTOSTART 1,
            // so OnStart does not wait for the cameras. The null check keeps a single starter
            // thread.
            if (bAutoRestored && recordStarter == null)
            {
                recordStarter = new Thread(this.StartAllRecordThread);
                recordStarter.CurrentCulture = ApplicationEnviroment.AppCulture;
                recordStarter.CurrentUICulture = ApplicationEnviroment.AppCulture;
                recordStarter.Name = "Recording start thread";
                recordStarter.Start();
            }

            #endregion
        }

        /// <summary>
        /// The stop matching StartService, using the same path as the service controller.
        /// </summary>
        public void StopService()
        {
            OnStop();
        }

        protected override void OnStop()
        {
            // mono-service calls OnStop on the thread that waited for the stop signal, where the
            // Firebird client hangs closing a database: the stop runs on a thread of its own.
            Thread stopThread = new Thread(Stop);
            stopThread.Start();
            // Join makes OnStop return only after the whole stop sequence has finished on the
            // other thread.
            stopThread.Join();
        }

        /// <summary>
        /// Stops in this order: ask for more time, stop the self-check timer, close the remoting
        /// channels so no new remote calls arrive, abort the helper threads, dispose the recorder
        /// and then the logger. settingsKeeper is released last, after every other user of the
        /// settings database is gone.
        /// </summary>
        private void Stop()
        {
            if (camRecorder != null && camRecorder.RecDirsCount > 0)
            {
                try
                {
                    // Asks the controller for 150 ms per record directory, so 20 directories give
                    // 3000 ms more. Any exception from the request is swallowed and the stop goes
                    // on.
                    RequestAdditionalTime(camRecorder.RecDirsCount * 150);
                }
                catch (Exception exception)
                {
                    string s = exception.Message;
                    s += "!";
                }
            }

            // No further self checks are scheduled once the timer is stopped, so none starts while
            // the recorder is being disposed.
            selfCheckTimer.Stop();

            // Mono's TcpChannel.StopListening starts the TCP connection pool's collector thread and aborts it at once: started
            // without this thread's ExecutionContext (its culture), the abort cannot land in an AsyncLocal callback (FailFast)
            try
            {
                IChannel[] currentChannels = ChannelServices.RegisteredChannels;
                using (ExecutionContext.SuppressFlow())
                foreach (IChannel channel in currentChannels)
                {
                    ChannelServices.UnregisterChannel(channel);
                }
            }
            catch
            {
            }

            if (firmwareVersionUpdater != null && firmwareVersionUpdater.ThreadState != System.Threading.ThreadState.Unstarted)
            {
                firmwareVersionUpdater.Abort();
                firmwareVersionUpdater = null;
            }

            // An automatic start still in progress is aborted, so it cannot start recording on a
            // recorder that is being disposed.
            if (recordStarter != null && recordStarter.ThreadState != System.Threading.ThreadState.Unstarted)
            {
                recordStarter.Abort();
                recordStarter = null;
            }

            try
            {
                if (camRecorder != null)
                {
                    camRecorder.Dispose();
                }
            }
            catch
            {
            }

            // Recording is marked stopped in memory only. The Runtime row is not touched, so a
            // service stopped while recording resumes recording at its next start.
            bIsRecording = false;

            if (logger != null)
            {
                try
                {
                    logger.Dispose();
                }
                catch
                {
                }

                logger = null;
            }

            if (settingsKeeper != null)
            {
                settingsKeeper.Dispose();
                settingsKeeper = null;
            }
        }

        /// <summary>
        /// A system shutdown runs the same stop sequence. The service receives this call because
        /// InitializeComponent sets CanShutdown.
        /// </summary>
        protected override void OnShutdown()
        {
            OnStop();
            base.OnShutdown();
        }
        #endregion

        /// <summary>
        /// Replaces camRecorder with a new RecordServer, then rebuilds curConfigs, the record tasks
        /// and bAutoRestored from the settings database. The old recorder is not disposed here:
        /// SetAppSettings disposes it beforehand, and every other caller runs this only when
        /// camRecorder is null. Exceptions from RestoreTaskList reach the caller.
        /// </summary>
        private void CamRecorderQuickStart()
        {
            camRecorder = new RecordServer();
            RestoreTaskList();
        }

        #region dataBase manipulation

        /// <summary>
        /// Opens its own attachment for the restore and always disposes it, even when the restore
        /// throws.
        /// </summary>
        private void RestoreTaskList()
        {
            DBManager.DBManager settingsArchiver = SettingsSerializedManager;

            if (settingsArchiver != null)
            {
                try
                {
                    RestoreTaskList(settingsArchiver);
                }
                finally
                {
                    settingsArchiver.Dispose();
                }
            }
        }

        /// <summary>
        /// Создает список RecourdTask'ов.
        /// Добавляет их в RecordServer camRecorder.
        /// </summary>
        private void RestoreTaskList(DBManager.DBManager settingsManager)
        {

            // Makes three passes over the settings database. Cameras rows become configurations
            // and record tasks, Schedule rows fill each record directory's intervals, and the
            // Runtime row sets bAutoRestored. The caller owns settingsManager. A row that fails on
            // its own is published and skipped, while any other failure except a thread abort
            // leaves as SettingsRestoreException.
            Configuration curConfiguration = null;

            IAMCamera currentCam;

            // These variables hold the key of the configuration being assembled. A row whose IP,
            // port, channel or group differs from them closes the current configuration. The empty
            // IP marks that no row has been read yet.
            string curIPAddress = "";
            UInt16 curPort = 0;
            UInt16 curHttpPort = 0;
            UInt16 curChannel = 0;
            String curGroup = "";

            String curCamModel = null;

            // Cleared first, so a failed restore never leaves a previous autostart in force.
            bAutoRestored = false;

            try
            {
                // Sets the application culture on the current thread, because this method runs on
                // the service thread as well as on timer and remoting threads.
                System.Threading.Thread.CurrentThread.CurrentCulture =
                    System.Threading.Thread.CurrentThread.CurrentUICulture =
                    ApplicationEnviroment.AppCulture;

                lock (curConfigsLockobject)
                {
                    // A new list object is assigned instead of clearing the old one, so a list
                    // handed out earlier is not emptied while this runs.
                    curConfigs = new List<Configuration>();

                    #region Create List of Cameras

                    // There is one row per record directory, and sorting by CHANNEL and IP keeps
                    // the rows of one camera channel together. For example, two rows with the same
                    // camera, port, channel and group but directories D1 and D2 become one
                    // configuration with two targets.
                    DataSet dsOfDBresults = (DataSet)settingsManager.QuerryExecuteSellect("select * from Cameras order by CHANNEL, IP", null, (int)SELECT_OPTION.All);

                    if (dsOfDBresults != null && dsOfDBresults.Tables.Count > 0)
                        foreach (DataRow dr in dsOfDBresults.Tables[0].Rows)
                        {
                            try
                            {
                                // A row starts a new configuration when it is the first row or
                                // when its IP, port, channel or group differs from the current
                                // key. Otherwise the row only adds another record directory
                                // further below.
                                if (curIPAddress.Length == 0  // Первое считывание
                                    || (
                                    (string)dr["IP"] != curIPAddress // Если адрес новый или это новый канал видеосервера
                                    || System.Convert.ToUInt16(dr["Port"]) != curPort
                                    || System.Convert.ToUInt16(dr["CHANNEL"]) != curChannel
                                     || System.Convert.ToString(dr["CamGroup"]) != curGroup
                                    ) 
                                    )
                                {
                                    // Если камера уже была считана (curConfiguration содержит её) и при этом
                                    // были найдены записи, связанные с ней, добавляем её в таск-лист и обнуляем curConfiguration,
                                    // создаем нового кандидата на добавление в таск-лист при появлении новой строки в считанной таблице             
                                    if (curConfiguration != null)
                                    {
                                        try
                                        {
                                            // The finished configuration is added to curConfigs
                                            // before the recorder sees it, so it stays listed even
                                            // when AddRecTask throws. curConfiguration is cleared
                                            // in either case.
                                            curConfigs.Add(curConfiguration);
                                            if (camRecorder != null)
                                            {
                                                camRecorder.AddRecTask(curConfiguration.Device, curConfiguration.Group, curConfiguration.targets, curConfiguration.MediaContainer);
                                            }
                                        }
                                        catch (System.Exception exception)
                                        {
                                            ExceptionManager.Publish(new SettingsRestoreDeviceException(curConfiguration.Device.conString, exception));
                                        }
                                        finally
                                        {
                                            curConfiguration = null;
                                        }
                                    }

                                    // The key now becomes this row's values. Later rows with the
                                    // same values only add directories to the configuration
                                    // created here.
                                    curIPAddress = (string)dr["IP"];
                                    curPort = System.Convert.ToUInt16(dr["Port"]);
                                    curHttpPort = System.Convert.ToUInt16(dr["HttpPort"]);
                                    curChannel = System.Convert.ToUInt16(dr["CHANNEL"]);
                                    curGroup = System.Convert.ToString(dr["CamGroup"]);
                                    curCamModel = dr["CAMMODEL"].ToString();
                                    // The connection string is built from this row. CreateCam
                                    // turns the CAMTYPE text into a camera of that type and model.
                                    ConString conString = new ConString()
                                    {
                                        ip = curIPAddress,
                                        login = dr["Login"].ToString(),
                                        password = dr["Pass"].ToString(),
                                        ProfileKey = dr["Profile"].ToString(),
                                        port = curPort,
                                        HttpPort = curHttpPort,
                                        channel = curChannel
                                    };
                                    try
                                    {
                                        currentCam = CamManager.CreateCam(ToolsClass.String2CamType((string)dr["CamType"]), conString, curCamModel);
                                    }
                                    catch (Exception exception)
                                    {
                                        // A camera that cannot be created is skipped while
                                        // curConfiguration is already null. Its following rows
                                        // with the same key are therefore dropped as well, up to
                                        // the next row with a different key.
                                        currentCam = null;
                                    }

                                    if (currentCam == null)
                                    {
                                        continue;
                                    }

                                    currentCam.DeviceName = dr["DEVICENAME"].ToString();
                                    currentCam.ChannelNum = System.Convert.ToUInt16(dr["CHANNELNUM"]);
                                    // An empty CHANNELNAME falls back to the device name.
                                    currentCam.ChannelName = 
                                        (dr["CHANNELNAME"].ToString().IsNotNullOrEmpty()) 
                                        ? dr["CHANNELNAME"].ToString() : currentCam.DeviceName;
                                    if (dr["MAC"].ToString() != "")
                                    {
                                        // The MAC is stored with dashes, which are removed before
                                        // the hex text is converted to bytes.
                                        currentCam.MacAddress = ToolsClass.HexRepresentation2Byte(dr["MAC"].ToString().Replace("-", ""));
                                    }
                                    if (dr["CAM_ID"].ToString() != "")
                                    {
                                        currentCam.CamID = dr["CAM_ID"].ToString();
                                    }
                                    // Nullable columns are applied only when they hold a value.
                                    // Otherwise the camera keeps the defaults it was created with.
                                    if (dr["HTTPPORT"] != DBNull.Value && dr["HTTPPORT"].ToString() != String.Empty)
                                    {
                                        currentCam.conString.HttpPort = System.Convert.ToUInt16(dr["HTTPPORT"]);
                                    }
                                    if (dr["RTSPPORT"] != DBNull.Value && dr["RTSPPORT"].ToString() != String.Empty)
                                    {
                                        currentCam.conString.RtspPort = System.Convert.ToUInt16(dr["RTSPPORT"]);
                                    }
                                    if (dr["ADAUTOTHRESHOLD"] != DBNull.Value && dr["ADAUTOTHRESHOLD"].ToString() != string.Empty)
                                    {
                                        currentCam.AudioDetectorSettings.AutoThreshold = System.Convert.ToBoolean(dr["ADAUTOTHRESHOLD"]);
                                    }
                                    if (dr["ADTHRESHOLD"] != DBNull.Value && dr["ADTHRESHOLD"].ToString() != string.Empty)
                                    {
                                        currentCam.AudioDetectorSettings.Threshold = System.Convert.ToDouble(dr["ADTHRESHOLD"]);
                                    }
                                    if (dr["ADTHRESHOLDBUFFER"] != DBNull.Value && dr["ADTHRESHOLDBUFFER"].ToString() != string.Empty)
                                    {
                                        currentCam.AudioDetectorSettings.ThresholdBuffer = System.Convert.ToInt32(dr["ADTHRESHOLDBUFFER"]);
                                    }
                                    if (dr["ADTHRESHOLDSENSITIVITY"] != DBNull.Value && dr["ADTHRESHOLDSENSITIVITY"].ToString() != string.Empty)
                                    {
                                        currentCam.AudioDetectorSettings.AutoThresholdSensitivity = System.Convert.ToInt32(dr["ADTHRESHOLDSENSITIVITY"]);
                                    }
                                    if (dr["ADALARMONDURATION"] != DBNull.Value && dr["ADALARMONDURATION"].ToString() != string.Empty)
                                    {
                                        currentCam.AudioDetectorSettings.AlarmOnDuration = System.Convert.ToInt32(dr["ADALARMONDURATION"]);
                                    }
                                    if (dr["ADALARMOFFDURATION"] != DBNull.Value && dr["ADALARMOFFDURATION"].ToString() != string.Empty)
                                    {
                                        currentCam.AudioDetectorSettings.AlarmOffDuration = System.Convert.ToInt32(dr["ADALARMOFFDURATION"]);
                                    }
                                    if (dr["POSTBUFFERLENGHT"] != DBNull.Value && dr["POSTBUFFERLENGHT"].ToString() != string.Empty)
                                    {
                                        currentCam.CommonProgramDelay = System.Convert.ToUInt16(dr["POSTBUFFERLENGHT"]);
                                    }

                                    // The audio detector is enabled when any row with the same MAC
                                    // has AUDIODETECTION set, not only this row. A detector turned
                                    // on for one directory or channel of a device therefore
                                    // applies to every configuration of that device.
                                    if (dr["MAC"] != DBNull.Value && dr["MAC"].ToString() != String.Empty && dr["AUDIODETECTION"] != DBNull.Value && dr["AUDIODETECTION"].ToString() != String.Empty)
                                    {
                                        foreach (DataRow tmp in dsOfDBresults.Tables[0].Rows)
                                        {
                                            if (tmp["MAC"] != DBNull.Value 
                                                && tmp["AUDIODETECTION"] != DBNull.Value
                                                && tmp["MAC"].ToString() == dr["MAC"].ToString()
                                                && Convert.ToBoolean(tmp["AUDIODETECTION"]))
                                            {
                                                currentCam.IsAudioDetectorEnable = true;
                                            }
                                        }
                                    }

                                    try
                                    {
                                        // Cameras of type Standart are connected now, and the
                                        // other tested type only has FillCamInfo called. A failure
                                        // is published and the configuration is still built.
                                        if (currentCam.type == CamType.Standart)
                                        {
                                            currentCam.Connect();
                                        }

                                        if (currentCam.type == CamType.Peldatro)
                                        {
                                            currentCam.FillCamInfo();
                                        }
                                    }
                                    catch (System.Exception exception)
                                    {
                                        ExceptionManager.Publish(exception);
                                    }

                                    // Status changes go to the event log handler and to the
                                    // configuration itself. Settings changes are written back to
                                    // the Cameras table by camera_CameraSettingsChanged.
                                    currentCam.CamStatusChanged += Camera_CamStatusChanged;
                                    currentCam.CameraSettingsChanged += camera_CameraSettingsChanged;

                                    curConfiguration = new Configuration(currentCam, curGroup);
                                    // The audio detector methods later find this configuration in
                                    // curConfigs by this ID.
                                    curConfiguration.ConfigurationID = curConfiguration.CreateConfigurationID();
                                    currentCam.CamStatusChanged += curConfiguration.CamStatusChanged;
                                    curConfiguration.targets = new List<RecordDirectory>();

                                    curConfiguration.bEnableSound =
                                        dr["SOUND"] != DBNull.Value ?
                                        System.Convert.ToBoolean(dr["SOUND"]) : false;

                                    // Retrieve media container
                                    ContainerFormat containerFormat;
                                    // Enum.TryParse accepts the stored number text as well as a
                                    // name. An empty or unknown value leaves the configuration's
                                    // default container.
                                    if (Enum.TryParse<ContainerFormat>(dr["MEDIACONTAINER"].ToString(), out containerFormat))
                                    {
                                        curConfiguration.MediaContainer = containerFormat;
                                    }
                                }

                                if (curConfiguration != null)
                                    // Добавляем запись в список (Дополняем текущую конфигурацию записью)
                                    if ((string)dr["Dir"] != "")
                                    {
                                        // SPACE_LIMIT is stored divided by 1024 and is multiplied
                                        // back here. The product is a long, so it cannot overflow.
                                        // Values below 4294967296 are raised to it: a stored
                                        // 1048576 gives 1073741824, which becomes 4294967296.
                                        long limit = System.Convert.ToInt32(dr["SPACE_LIMIT"]) * 1024L;
                                        // minimal folder size limit is 4Gb
                                        if (limit < 4294967296L)
                                        {
                                            limit = 4294967296L;
                                        }
                                        curConfiguration.targets.Add(new RecordDirectory(
                                            (string)dr["Dir"], dr["DIRLOGIN"] != DBNull.Value ? (string)dr["DIRLOGIN"] : "", dr["DIRPASS"] != DBNull.Value ? (string)dr["DIRPASS"] : "",
                                            System.Convert.ToInt32(dr["Length_Max"]),
                                            System.Convert.ToString(dr["FILE_PREFIX"]),
                                            System.Convert.ToBoolean(dr["RMD"]),
                                            dr["RAI"] != DBNull.Value ? System.Convert.ToBoolean(dr["RAI"]) : false,
                                            dr["DAO"] != DBNull.Value ? System.Convert.ToBoolean(dr["DAO"]) : false,
                                            dr["AUDIODETECTION"] != DBNull.Value ? System.Convert.ToBoolean(dr["AUDIODETECTION"]) : false,
                                            System.Convert.ToInt16(dr["BUFFERLENGHT"]),
                                            limit
                                            ));
                                    }
                            }
                            catch (System.Exception exception)
                            {
                                // A failing row is published with the key of the current
                                // configuration and then skipped, and the loop goes on with the
                                // next row.
                                ExceptionManager.Publish(new SettingsRestoreDeviceException(new ConString()
                                {
                                    ip = curIPAddress,
                                    port = curPort,
                                    HttpPort = curHttpPort
                                }, exception));
                            }
                        }

                    // The last configuration has no following row to close it, so it is added here
                    // in the same way.
                    if (curConfiguration != null)
                    {
                        try
                        {
                            curConfigs.Add(curConfiguration);
                            if (camRecorder != null)
                            {
                                camRecorder.AddRecTask(curConfiguration.Device, curConfiguration.Group, curConfiguration.targets, curConfiguration.MediaContainer);
                            }
                        }
                        catch (System.Exception exception)
                        {
                            ExceptionManager.Publish(new SettingsRestoreDeviceException(curConfiguration.Device.conString, exception));
                        }
                        finally
                        {
                            curConfiguration = null;
                        }
                    }
                    #endregion
                }
            }
            catch (System.Threading.ThreadAbortException exception)
            {
                // Thread aborts are rethrown unchanged, and any other error becomes
                // SettingsRestoreException.
                throw exception;
            }
            catch (System.Exception exception)
            {
                throw new SettingsRestoreException(exception);
            }

            #region Other record parameters

            ///////////////////////////////////////////////////////////////////////
            //out: RecourdTask.targets
            ///////////////////////////////////////////////////////////////////////
            try
            {
                // Schedule rows are matched to each configuration and directory by IP, port,
                // channel, directory and group, where a null CAMGROUP matches any group. They are
                // appended in DOW order to the target's schedule.
                foreach (Configuration curCon in curConfigs)
                {
                    foreach (RecordDirectory target in curCon.targets)
                    {
                        DataSet dsOfDBresults = (DataSet)settingsManager.QuerryExecuteSellect(
                            "select * from SCHEDULE where IP=? and PORT=? and CHANNEL=?" +
                            " and (CAMGROUP is null or CAMGROUP=?) and DIR=? order by DOW",
                            new object[] { curCon.Device.conString.ip, curCon.Device.conString.port, curCon.Device.conString.channel, curCon.Group, target.recDir },
                            (int)SELECT_OPTION.All);

                        if (dsOfDBresults != null)
                        {
                            foreach (DataRow dr in dsOfDBresults.Tables[0].Rows)
                            {
                                target.schedule.Add(new ScheduleTask(
                                    (int)dr["DOW"],
                                    (TimeSpan)dr["START_TIME"],
                                    (TimeSpan)dr["STOP_TIME"]
                                    ));
                            }
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException exception)
            {
                throw exception;
            }
            catch (System.Exception exception)
            {
                throw new SettingsRestoreException(exception);
            }
            #endregion

            #region Автозапуск записи
            /////////////////////////////////////////////////////
            //Восстановление параметров автостарта
            /////////////////////////////////////////////////////
            try
            {
                DataSet dsOfDBresults = (DataSet)settingsManager.QuerryExecuteSellect("select * from RUNTIME", null, (int)SELECT_OPTION.All);

                // bAutoRestored becomes true only when the first Runtime row has AUTOSTART 1. With
                // no Runtime row, Rows[0] throws and the error becomes SettingsRestoreException,
                // which is why OnStart inserts the row before calling this method.
                bAutoRestored = (dsOfDBresults != null && dsOfDBresults.Tables.Count > 0 && (int)dsOfDBresults.Tables[0].Rows[0]["AUTOSTART"] == 1);

            }
            catch (System.Threading.ThreadAbortException exception)
            {
                throw exception;
            }
            catch (System.Exception exception)
            {
                throw new SettingsRestoreException(exception);
            }
            #endregion
        }

        #region Logging

        /// <summary>
        /// Обработчик события изменения настроек камер.
        /// Изменяет информацию о камере в БД согласно изменениям.
        /// </summary>
        /// <param name="sender">Камера, которая изменила свои параметры.</param>
        /// <param name="settings">Список измененных настроек.</param>
        private void camera_CameraSettingsChanged(IAMCamera sender, List<SettingsItemDescription> settings)
        {
            // Nothing to write without a sender or a changed setting.
            if (sender == null || settings == null || settings.Count == 0)
            {
                return;
            }

            // Camera events arrive on the camera's own threads, so the application culture is set
            // here.
            System.Threading.Thread.CurrentThread.CurrentCulture =
                   ApplicationEnviroment.AppCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                ApplicationEnviroment.AppCulture;

            DBManager.DBManager settingsManager = null;

            try
            {
                // Uses its own short-lived attachment, which the finally block disposes.
                settingsManager = SettingsSerializedManager;
                if (settingsManager == null)
                {
                    return;
                }

                // Найдем конфигурацию, которая порождена данным устройством.
                Configuration configuration = null;
                lock (curConfigsLockobject)
                {
                    // The configuration is found by device reference, with the profile key
                    // compared as well. A device that is not in curConfigs leaves the database
                    // unchanged.
                    foreach (Configuration config in curConfigs)
                    {
                        if (config.Device == sender && config.Device.conString.ProfileKey == sender.conString.ProfileKey)
                        {
                            configuration = config;
                            break;
                        }
                    }
                }
                if (configuration == null)
                {
                    return;
                }

                #region Изменим настройки конфигурации в БД
                try
                {
                    List<object> values = new List<object>();

                    string commandStr = null;

                    // Only settings whose name is a Cameras column are used, because the name goes
                    // into the SQL text while its value becomes a parameter. For settings A and B
                    // the command reads update Cameras set A=?,B=? where IP=? and PORT=? and
                    // CHANNEL=? and CAMGROUP=?, with the two values first and the key values after
                    // them in that order.
                    foreach (SettingsItemDescription setting in settings)
                    {
                        if (setting == null || !IsCameraColumn(setting.name))
                        {
                            continue;
                        }
                        commandStr = (commandStr == null ? "update Cameras set " : commandStr + ",") + setting.name + "=?";
                        values.Add(setting.defstrval);
                    }

                    // With no usable setting, no transaction is opened and nothing is written.
                    if (commandStr == null)
                    {
                        return;
                    }

                    settingsManager.TransactBegin();

                    commandStr += " where IP=? and PORT=? and CHANNEL=? and CAMGROUP=?";

                    values.Add(configuration.Device.conString.ip);
                    values.Add(configuration.Device.conString.port);
                    values.Add(configuration.Device.conString.channel);
                    values.Add(configuration.Group);

                    settingsManager.QuerryExecuteVoid(commandStr, values.ToArray(), (int)QUERRY_OPTION.NoTimeout);

                    settingsManager.TransactCommit();
                }
                catch (System.Threading.ThreadAbortException exception)
                {
                    // The transaction is rolled back on an abort and on any other error. A
                    // non-abort failure is published with a clone of the device's connection
                    // string, or with an empty one when there is no device.
                    settingsManager.TransactRollBack();
                }
                catch (System.Exception exception)
                {
                    settingsManager.TransactRollBack();
                    ConString conString = null;
                    if (configuration.Device != null)
                    {
                        conString = (ConString)configuration.Device.conString.Clone();
                    }
                    else
                    {
                        conString = new ConString();
                    }
                    ExceptionManager.Publish(
                        new CameraFirmwareVersionUpdatingException(conString, 
                            exception));
                }
                #endregion
            }
            catch (System.Threading.ThreadAbortException)
            { }
            catch (System.Exception exception)
            {
                ExceptionManager.Publish(
                    new FirmwareVersionUpdatingException(
                    exception));
            }
            finally
            {
                if (settingsManager != null)
                {
                    settingsManager.Dispose();
                }
            }
        }

        /// <summary>
        /// Takes the text before the first space of each comma-separated entry in
        /// camerasTableStructure and compares it with name, ignoring case. For example, SPACE_LIMIT
        /// INTEGER yields SPACE_LIMIT, so space_limit matches, while an empty or unknown name does
        /// not.
        /// </summary>
        private static bool IsCameraColumn(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            foreach (string column in camerasTableStructure.Split(','))
            {
                string definition = column.Trim();
                int space = definition.IndexOf(' ');
                if (space > 0 && string.Equals(definition.Substring(0, space), name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes every registered remoting channel first, then registers what the configuration
        /// file describes. A second call, such as OnStart run again through StartService, therefore
        /// does not meet channels that are still registered. Failures are published.
        /// </summary>
        private void GetStartupConfig()
        {
            try
            {
                IChannel[] currentChannels = ChannelServices.RegisteredChannels;

                foreach (IChannel channel in currentChannels)
                {
                    ChannelServices.UnregisterChannel(channel);
                }
            }
            catch
            {
            }
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture =
                    System.Threading.Thread.CurrentThread.CurrentUICulture =
                    ApplicationEnviroment.AppCulture;

                // The configuration file is the executing assembly's path with .config appended.
                RemotingConfiguration.Configure(Assembly.GetExecutingAssembly().Location + ".config");
            }
            catch (Exception exception)
            {
                ExceptionManager.Publish(exception);
            }
        }

        #endregion

        #endregion

        #region Interface methods

        /// <summary>
        /// Возвращает массив конфигураций приложения.
        /// </summary>
        /// <returns>Массив конфигураций приложения.</returns>
        public List<Configuration> GetConfiguration()
        {
            // Returns clones, so changes a client makes do not reach curConfigs. A device without
            // a model is asked for its info first. A failure there is published and the
            // configuration is still cloned, while a configuration whose cloning fails is left
            // out.
            List<Configuration> curConfs = new List<Configuration>();

            foreach (Configuration curCon in curConfigs)
            {
                try
                {
                    if (curCon.Device.IsCamModelEmpty)
                    {
                        curCon.Device.FillCamInfo();
                    }
                }
                catch (Exception exception)
                {
                    ExceptionManager.Publish(new GetCameraModelException(
                        curCon.Device.conString
                         ));
                }

                try
                {
                    curConfs.Add((Configuration)curCon.Clone());
                }
                catch (Exception exception)
                {
                    ExceptionManager.Publish(new ConfigurationCloningException(exception));
                }
            }

            return curConfs;
        }

        public List<ProfileInfo> GetCamProfiles(string ip, UInt16 port)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture =
                   ApplicationEnviroment.AppCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                ApplicationEnviroment.AppCulture;

            // Uses the first configuration with this IP and port, whatever its channel. Returns
            // null when none matches.
            Configuration config = curConfigs.FirstOrDefault(c => c.Device.conString.ip == ip && c.Device.conString.port == port);
            if (config != null)
            {
                // Asks the device for its current profile list before returning it.
                config.Device.RefreshAvailableProfiles();
                return config.Device.AvailableProfiles;
            }

            return null;
        }

        /// <summary>
        /// Возвращает текущий статус записи (true - происходит запись, false - нет).
        /// </summary>
        /// <returns></returns>
        public bool GetStatus()
        {
            // A start or stop still in progress also counts as recording. The audio detector
            // methods use this to decide whether to open the camera themselves.
            return (bIsRecording || bPendingRecording);
        }

        /// <summary>
        /// Возвращает список не подключенных к приложению камер.
        /// </summary>
        /// <param name="newConfigs">Список конфигураций приложения</param>
        /// <returns>Список не подключенных к приложению камер.</returns>
        private FailedObjects SetConfiguration(List<Configuration> newConfigs)
        {
            // Runs on a remoting thread, so the application culture is set here.
            System.Threading.Thread.CurrentThread.CurrentCulture =
                   ApplicationEnviroment.AppCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                ApplicationEnviroment.AppCulture;

            // Collects the folders that fail CheckFolder and the IDs of configurations that were
            // removed. A clone is returned.
            FailedObjects failedItems = new FailedObjects();

            // Under the lock, the old configurations lose their targets and the list is replaced
            // by the caller's list object itself, not a copy.
            lock (curConfigsLockobject)
            {
                foreach (Configuration curConfig in curConfigs)
                {
                    curConfig.targets.Clear();
                }
                curConfigs.Clear();
                curConfigs = newConfigs;

                #region Проверим сконфигурированы ли каталоги записи

                foreach (Configuration curCon in curConfigs)
                {
                    foreach (RecordDirectory rd in curCon.targets)
                    {
                        // CheckFolder also creates missing folders and connects shares. A failing
                        // folder is reported once, even when several configurations use it, and it
                        // stays in the configuration and is still saved.
                        if (!CheckFolder(rd))
                        {
                            if (!failedItems.failedFolders.Contains(rd.recDir))
                            {
                                failedItems.failedFolders.Add(rd.recDir);
                            }
                        }
                    }
                }
                #endregion

                #region Проверим, все ли камеры из конфигурации зарегистрированы системой

                List<IAMCamera> registeredCams = new List<IAMCamera>();
                List<IAMCamera> camsForConfigAdding = new List<IAMCamera>();

                // Инициализиуем регистрируемые камеры списком из конфигурации
                foreach (Configuration curConfig in curConfigs)
                {
                    registeredCams.Add(curConfig.Device);
                }

                camsForConfigAdding = registeredCams;

                // Отфильтруем конфигурацию по результатам регистрации
                bool isExcludedConfigs = false;
                // Every configuration whose device is not among camsForConfigAdding is removed and
                // its ID added to failedCams. The index steps back after a removal so the next
                // element is not skipped.
                for (Int32 curConfigIndex = 0; curConfigIndex < curConfigs.Count; curConfigIndex++)
                {
                    bool isExistCamInConfig = false;
                    foreach (IAMCamera cam in camsForConfigAdding)
                    {
                        if (cam == curConfigs[curConfigIndex].Device)
                        {
                            isExistCamInConfig = true;
                            break;
                        }
                    }
                    if (!isExistCamInConfig)
                    {
                        isExcludedConfigs = true;
                        failedItems.failedCams.Add(curConfigs[curConfigIndex].ConfigurationID);
                        curConfigs.Remove(curConfigs[curConfigIndex]);
                        curConfigIndex--;
                    }
                }
                if (isExcludedConfigs)
                {
                    // One warning with an empty connection string covers all removed
                    // configurations.
                    UserMessageStack.AddMessage(new ConString(), UserMessages.NotRegisteredCams, UserMessageType.Warning);
                }
                #endregion

                #region Отсортируем расписания по порядку увеличения

                foreach (Configuration curCon in curConfigs)
                {
                    foreach (RecordDirectory rd in curCon.targets)
                    {
                        // Each directory's schedule is sorted with
                        // ScheduleTask.CompareScheduleIntervals before it is written.
                        rd.schedule.Sort(ScheduleTask.CompareScheduleIntervals);
                    }
                }
                #endregion

                #region Обновление БД параметров прошивки
                DBManager.DBManager settingsManager = null;
                try
                {
                    settingsManager = SettingsSerializedManager;
                    //values пробуем прописать в базу(если вдруг какие nullable параметры но м.б. не удачно - не страшно - напишем null
                    if (settingsManager != null)
                    {

                        // Cameras and Schedule are emptied and rewritten in one transaction, so a
                        // failure anywhere rolls back to the previous rows.
                        settingsManager.TransactBegin();

                        settingsManager.QuerryExecuteVoid("delete from Cameras", null, (int)QUERRY_OPTION.NoTimeout);
                        settingsManager.QuerryExecuteVoid("delete from Schedule", null, (int)QUERRY_OPTION.NoTimeout);

                    }
                    string model = "";
                    foreach (Configuration curCon in curConfigs)
                    {
                        if (settingsManager != null)
                        {
                            // Writes one Cameras row per record directory, each repeating the
                            // camera's fields. RestoreTaskList merges these rows back into one
                            // configuration.
                            foreach (RecordDirectory rd in curCon.targets)
                            {
                                try
                                {
                                    // Model, name and MAC are read inside guards, so a device that
                                    // cannot provide them is still saved with empty text.
                                    model = curCon.Device.CamModel;
                                }
                                catch
                                {
                                    model = "";
                                }
                            
                                string name;
                                try
                                {
                                    name = curCon.Device.DeviceName;
                                }
                                catch
                                {
                                    name = "";
                                }

                                string mac;
                                try
                                {
                                    mac = ToolsClass.MacAddressToString(curCon.Device.MacAddress);
                                }
                                catch
                                {
                                    mac = "";
                                }

                                // The 41 columns and 41 values must stay in the same order.
                                // SPACE_LIMIT is written as spaceLimit divided by 1024, so
                                // 4294967296 is stored as 4194304. FIRMWARE, RESOLUTION,
                                // FRAMERATE, VIDEOFORMAT and TRANSPORT are always written empty.
                                settingsManager.QuerryExecuteVoid("insert into Cameras (CAMTYPE, CAMMODEL, DEVICENAME, CAMGROUP, IP, CHANNEL, CHANNELNUM, MAC, CAM_ID, FIRMWARE, PORT, SOUND, DIR, DIRLOGIN, DIRPASS, SPACE_LIMIT, " +
                                    "FILE_PREFIX,LENGTH_MAX, LOGIN, PASS, RMD, RAI, DAO, AUDIODETECTION, BUFFERLENGHT, POSTBUFFERLENGHT, RESOLUTION, FRAMERATE, VIDEOFORMAT, TRANSPORT, CHANNELNAME, PROFILE, MEDIACONTAINER, " +
                                    "ADAUTOTHRESHOLD, ADTHRESHOLD, ADTHRESHOLDBUFFER, ADTHRESHOLDSENSITIVITY, ADALARMONDURATION, ADALARMOFFDURATION,HTTPPORT, RTSPPORT) values(?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)",
                                    new object[]{
                                    curCon.Device.type.ToString(), 
                                    model,
                                    name,
                                    curCon.Group,
                                    curCon.Device.conString.ip, 
                                    curCon.Device.conString.channel, 
                                    curCon.Device.ChannelNum, 
                                    mac,
                                    curCon.Device.CamID.ToString(),
                                    "", 
                                    curCon.Device.conString.port, 
                                    curCon.bEnableSound,
                                    rd.recDir, 
                                    rd.dirLogin, 
                                    rd.dirPass, 
                                    System.Convert.ToInt32(rd.spaceLimit / 1024L),
                                    rd.filePrefix, 
                                    rd.fileLenght, 
                                    curCon.Device.conString.login,
                                    curCon.Device.conString.password,
                                    rd.bRMD,
                                    rd.bRAI,
                                    rd.bDAO,
                                    rd.bAudioDetection,
                                    rd.bufferLength,
                                    curCon.Device.CommonProgramDelay,
                                    "", // resolution
                                    "", // framerate
                                    "", // videoformat
                                    "", // transport
                                    curCon.Device.ChannelName,
                                    curCon.Device.conString.ProfileKey,
                                    curCon.MediaContainer,
                                    curCon.Device.AudioDetectorSettings.AutoThreshold,
                                    curCon.Device.AudioDetectorSettings.Threshold,
                                    curCon.Device.AudioDetectorSettings.ThresholdBuffer,
                                    curCon.Device.AudioDetectorSettings.AutoThresholdSensitivity,
                                    curCon.Device.AudioDetectorSettings.AlarmOnDuration,
                                    curCon.Device.AudioDetectorSettings.AlarmOffDuration,
                                    curCon.Device.conString.HttpPort,
                                    curCon.Device.conString.RtspPort
                                    },
                                    (int)QUERRY_OPTION.NoTimeout);

                                // Each schedule interval becomes a row keyed like the camera row,
                                // so RestoreTaskList can match it back by IP, port, channel,
                                // directory and group.
                                foreach (ScheduleTask task in rd.schedule)
                                {
                                    settingsManager.QuerryExecuteVoid("insert into Schedule (IP, PORT, CHANNEL, DIR, START_TIME, STOP_TIME, DOW, CAMGROUP) values(?,?,?,?,?,?,?,?)",
                                        new object[]{
                                        curCon.Device.conString.ip, 
                                        curCon.Device.conString.port,
                                        curCon.Device.conString.channel, 
                                        rd.recDir, 
                                        task.StartTime,
                                        task.EndTime,
                                        task.DOW,
                                        curCon.Group
                                         },
                                        (int)QUERRY_OPTION.NoTimeout);
                                }
                            }
                            // A camera without record directories still gets one row with an empty
                            // DIR, so it survives the reload. Its SPACE_LIMIT of 4096 times 1024,
                            // that is 4194304, restores to exactly the 4294967296 minimum.
                            if (curCon.targets.Count == 0)
                            {
                                settingsManager.QuerryExecuteVoid("insert into Cameras (CAMTYPE, CAMMODEL, DEVICENAME, CAMGROUP, IP, CHANNEL, CHANNELNUM, MAC, CAM_ID, FIRMWARE, PORT, SOUND, DIR, DIRLOGIN, DIRPASS, FILE_PREFIX, LENGTH_MAX, LOGIN, PASS, RMD, RAI, BUFFERLENGHT, RESOLUTION, FRAMERATE, VIDEOFORMAT, TRANSPORT, CHANNELNAME, PROFILE, MEDIACONTAINER, SPACE_LIMIT, "+
                                    "HTTPPORT, RTSPPORT) values(?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)",
                                new object[]{
                                    curCon.Device.type.ToString(), 
                                    curCon.Device.CamModel, 
                                    curCon.Device.DeviceName,
                                    curCon.Group,
                                    curCon.Device.conString.ip, 
                                    curCon.Device.conString.channel, 
                                    curCon.Device.ChannelNum, 
                                    ToolsClass.MacAddressToString(curCon.Device.MacAddress),
                                    curCon.Device.CamID.ToString(),
                                    "", 
                                    curCon.Device.conString.port, 
                                    curCon.bEnableSound,
                                    "", 
                                    "", 
                                    "", 
                                    "", //file_prefix
                                    0, //lenght_max
                                    curCon.Device.conString.login, 
                                    curCon.Device.conString.password,
                                    0, //rmd
                                    0, //rai
                                    0, //bufferLength
                                    "", // resolution
                                    "", // framerate
                                    "", // videoformat
                                    "", // transport
                                    curCon.Device.ChannelName,
                                    curCon.Device.conString.ProfileKey,
                                    curCon.MediaContainer,
                                    4096L * 1024 ,
                                    curCon.Device.conString.HttpPort,
                                    curCon.Device.conString.RtspPort
                                    },
                                 (int)QUERRY_OPTION.NoTimeout);
                            }
                        }
                    }

                    if (settingsManager != null)
                    {
                        // The commit happens only after every camera and schedule row has been
                        // written.
                        settingsManager.TransactCommit();
                    }

                    // After saving, curConfigs is emptied, and with it the caller's list, since
                    // both are the same object. The caller then rebuilds it from the database, as
                    // SetAppSettings does through CamRecorderQuickStart.
                    foreach (Configuration curConfig in curConfigs)
                    {
                        curConfig.targets.Clear();
                    }

                    curConfigs.Clear();
                }
                catch (Exception exception)
                {
                    // On failure the transaction is rolled back and the failure published. The
                    // folder and camera lists gathered so far are still returned.
                    if (settingsManager != null)
                    {
                        settingsManager.TransactRollBack();
                    }
                    ExceptionManager.Publish(new SetConfigurationException(exception));
                }
                finally
                {
                    if (settingsManager != null)
                    {
                        settingsManager.Dispose();
                        settingsManager = null;
                    }
                }
                #endregion
            }

            // Returns a clone of the failure lists.
            return (FailedObjects)failedItems.Clone();
        }

        /// <summary>
        /// Возвращает текущие настройки приложения.
        /// </summary>
        /// <returns>Текущие настройки приложения.</returns>
        public AppSettings GetAppSettings()
        {
            // Defaults are placed in the table before ReadAppSettings. A dbServer still equal to
            // unknown afterwards is replaced by
            // RecordSettingsConstants.SqlServerInstanceDefaultName.
            System.Collections.Hashtable values = new System.Collections.Hashtable();

            try
            {
                values.Add("dbServer", "unknown");
                values.Add("dbLogin", "sa");
                values.Add("dbPass", "<db-password>");
                values.Add("autoSwitchCamerasMotionDetector", true);

                ApplicationEnviroment.ReadAppSettings(ref values);

                if ((string)values["dbServer"] == "unknown")
                {
                    values["dbServer"] = RecordSettingsConstants.SqlServerInstanceDefaultName;
                }

                // The database name is always empty. restartSchedule is returned as a clone, so a
                // client's changes do not reach the running schedule.
                AppSettings appSettings = 
                    new AppSettings(RecordTask.beepUserNotify, UserMessageStack.messageUserNotify, (string)values["dbServer"], ""
                        , (string)values["dbLogin"], (string)values["dbPass"], ApplicationEnviroment.AppCulture);

                appSettings.AutoSwitchCamerasMotionDetector =
                    System.Convert.ToBoolean(values["autoSwitchCamerasMotionDetector"]);

                appSettings.restartSchedule = (RestartSchedule) restartSchedule.Clone();
                appSettings.beepUserNotify = RecordTask.beepUserNotify;
                appSettings.messageUserNotify = UserMessageStack.messageUserNotify;
                return appSettings;
            }
            catch (System.Exception exception)
            {
                // On failure the settings are built again from whatever values holds, with
                // AutoSwitchCamerasMotionDetector forced to true. If that also fails, null is
                // returned.
                ExceptionManager.Publish(exception);
                try
                {
                    return new AppSettings(RecordTask.beepUserNotify, UserMessageStack.messageUserNotify, (string)values["dbServer"], ""
                        , (string)values["dbLogin"], (string)values["dbPass"], ApplicationEnviroment.AppCulture)
                    {
                        AutoSwitchCamerasMotionDetector = true
                    };
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Задает новые настройки приложения.
        /// </summary>
        /// <param name="appSettings">Новые настройки приложения.</param>
        public void SetAppSettings(AppSettings appSettings)
        {
            // Same as the two-argument overload without a new configuration list, so the cameras
            // are reloaded unchanged from the database.
            SetAppSettings(appSettings, null);
        }

        /// <summary>
        /// Applies new settings, and optionally a new camera list, then rebuilds the recorder from
        /// the database. The self check is stopped, told to cancel and waited for up to
        /// selfCheckWaitTime (180000 ms). On timeout the timer is restarted and
        /// TimeoutPreviousOperationWaitingException is thrown with nothing changed. Otherwise
        /// selfCheckEvent is held until the finally block releases it and restarts the timer.
        /// </summary>
        public FailedObjects SetAppSettings(AppSettings appSettings, List<Configuration> newConfigs)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture =
                ApplicationEnviroment.AppCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                ApplicationEnviroment.AppCulture;

            selfCheckTimer.Stop();
            isCancellationSelfCheck = true;
            if (!selfCheckEvent.WaitOne(selfCheckWaitTime, true))
            {
                selfCheckTimer.Start();
                throw new TimeoutPreviousOperationWaitingException();
            }

            FailedObjects failedObjects = new FailedObjects();

            try
            {
                System.Collections.Hashtable values = 
                    new System.Collections.Hashtable();

                // Every setting is written to the application settings store before the culture
                // and the static switches take effect.
                values.Add("beepUserNotify", appSettings.beepUserNotify);
                values.Add("messageUserNotify", appSettings.messageUserNotify);
                values.Add("dbServer", appSettings.dbServer);
                values.Add("dbLogin", appSettings.dbLogin);
                values.Add("dbPass", appSettings.dbPass);
                values.Add("autoSwitchCamerasMotionDetector", appSettings.AutoSwitchCamerasMotionDetector);

                ApplicationEnviroment.WriteAppSettings(values);

                ApplicationEnviroment.AppCulture = appSettings.AppCulture;

                RecordTask.beepUserNotify = System.Convert.ToBoolean(values["beepUserNotify"]);
                UserMessageStack.messageUserNotify = System.Convert.ToBoolean(values["messageUserNotify"]);
                
                // Applies the new culture to this thread, to the event log messages and to the
                // language-change listeners.
                LanguageChange(ApplicationEnviroment.AppCulture);

                #region Save restart schedule

                DBManager.DBManager settingsManager = null;
                try
                {
                    string tableName = "RestartSchedule";

                    settingsManager = SettingsSerializedManager;

                    if (settingsManager != null)
                    {

                        // The restart schedule table is replaced in one transaction, and each day
                        // index becomes DOW.
                        settingsManager.TransactBegin();

                        settingsManager.QuerryExecuteVoid(
                            "delete from " + tableName
                            , null
                            , (int)QUERRY_OPTION.NoTimeout);

                        for (int dow = 0; dow < appSettings.restartSchedule.Count; dow++)
                        {
                            // START_TIME is today's date plus that day's time. A day whose time is
                            // TimeSpan.MinValue is stored as today's midnight. The column is TIME,
                            // so only the time of day is kept.
                            DateTime dtStart = DateTime.Now.Date;
                            if (appSettings.restartSchedule[dow] != TimeSpan.MinValue)
                            {
                                dtStart = dtStart.Add(appSettings.restartSchedule[dow]);
                            }
                            settingsManager.QuerryExecuteVoid(
                                "insert into " + tableName + " (DOW, START_TIME, ENABLED) values(?,?,?)",
                                new object[]{
                                    dow, 
                                    dtStart,
                                    appSettings.restartSchedule.GetEnabling(dow)
                                    },
                                (int)QUERRY_OPTION.NoTimeout);
                        }

                        settingsManager.TransactCommit();
                    }
                }
                catch (Exception exception)
                {
                    // A failed save of the restart schedule is published and the settings change
                    // goes on.
                    if (settingsManager != null)
                    {
                        settingsManager.TransactRollBack();
                    }
                    try
                    {
                        ExceptionManager.Publish(new AutoRestartScheduleSaveException(exception));
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    if (settingsManager != null)
                    {
                        settingsManager.Dispose();
                        settingsManager = null;
                    }
                }
                #endregion

                // The recorder is disposed before the new configuration is saved, so no record
                // task keeps running with the old settings. bIsRecording is cleared so that a
                // later StartAllRecord is not refused.
                if (camRecorder != null)
                {
                    camRecorder.Dispose();
                    camRecorder = null;
                    bIsRecording = false;
                }

                if (newConfigs != null)
                {
                    // SetConfiguration saves the new list and leaves curConfigs empty until
                    // CamRecorderQuickStart reloads it below.
                    failedObjects = SetConfiguration(newConfigs);
                }

                // A clone is kept, so later changes to the caller's object do not alter the
                // schedule. The restart timer is then rearmed from it.
                restartSchedule = (RestartSchedule)appSettings.restartSchedule.Clone();
                RestartTimerInit();

                // Creates the new recorder and reloads curConfigs and bAutoRestored from the
                // database that was just written.
                CamRecorderQuickStart();

                #region Если в последнем сеансе была запись, то запускаем её

                // If AUTOSTART is 1, recording resumes with the new settings on a separate thread.
                // That thread waits for selfCheckEvent, which the finally block below releases.
                if (bAutoRestored && recordStarter == null)
                {
                    recordStarter = new Thread(this.StartAllRecordThread);
                    recordStarter.CurrentCulture = ApplicationEnviroment.AppCulture;
                    recordStarter.CurrentUICulture = ApplicationEnviroment.AppCulture;
                    recordStarter.Name = "Recording start thread";
                    recordStarter.Start();
                }

                #endregion
            }
            finally
            {
                selfCheckEvent.Set();
                selfCheckTimer.Start();
            }

            return failedObjects;
        }

        /// <summary>
        /// Интервал - через какие интервалы (например, каждые 10 суток и т.д. удаляем записи из БД log-файла)
        /// </summary>
        /// <param name="newInterval"></param>
        public void SetLogKillInterval(int newInterval)
        {
            // Stores newInterval as the killDayCount row of SearchSettings in the event log
            // database, creating the table when it is missing, then asks the log cleaner to
            // refresh its interval. The attachment belongs to this method and is disconnected at
            // the end.
            var oleDBmanager = new DBManager.DBManager();
            oleDBmanager.Connect(sysEventLogPath);


            Int32 setCount;
            Int32 killDayCount;

            if (!oleDBmanager.ExistsTable("SearchSettings"))
            {
                oleDBmanager.TransactBegin();
                oleDBmanager.QuerryExecuteVoid("Create table SearchSettings(Name varchar(50),pValue integer)", null, (int)QUERRY_OPTION.NoTimeout);
                oleDBmanager.TransactCommit();
            }
            else
            {
                oleDBmanager.TransactBegin();
                // An existing value is read into killDayCount and is overwritten below in any
                // case.
                var ds = (DataSet)oleDBmanager.QuerryExecuteSellect("Select * from SearchSettings", null, (int)SELECT_OPTION.All);
                oleDBmanager.TransactCommit();
                if (ds != null)
                {
                    var tab = ds.Tables[0];
                    if (tab.Rows.Count != 0)
                    {
                        killDayCount = (int)tab.Rows[0]["pValue"];
                    }
                }
            }
            oleDBmanager.TransactBegin();
            // The old killDayCount row is deleted and the new one inserted in the same
            // transaction. A negative result from the delete makes the code begin a transaction
            // again before the insert.
            setCount = oleDBmanager.QuerryExecuteVoid("delete from SearchSettings where name='killDayCount'", null, (int)QUERRY_OPTION.NoTimeout);//очистка
            if (setCount < 0)
            {
                oleDBmanager.TransactBegin();
            }
            killDayCount = newInterval;
            oleDBmanager.QuerryExecuteVoid("INSERT into SearchSettings values(?,?)", new object[] { "killDayCount", killDayCount }, (int)QUERRY_OPTION.NoTimeout);

            oleDBmanager.TransactCommit();
            oleDBmanager.Disconnect();

            LogCleaner.LogCleaner.instance.RefreshKillInterval();
        }
        /// <summary>
        /// Запускает всю запись с камер.
        /// </summary>
        public void StartAllRecord()
        {
            // Runs on a remoting thread or on recordStarter, so the application culture is set
            // here.
            System.Threading.Thread.CurrentThread.CurrentCulture =
                   ApplicationEnviroment.AppCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                ApplicationEnviroment.AppCulture;

            // Does nothing while recording is on or while a start or stop is pending.
            if (bIsRecording || bPendingRecording)
            {
                return;
            }

            try
            {
                // A missing recorder is first created and loaded from the database. A failure
                // there becomes RecordServerNotAvailableException.
                if (camRecorder == null)
                {
                    try
                    {
                        CamRecorderQuickStart();
                    }
                    catch (System.Threading.ThreadAbortException exception)
                    {
                        throw exception;
                    }
                    catch (System.Exception exception)
                    {
                        throw new RecordServerNotAvailableException(exception);
                    }
                }

                // Asks a running self check to stop at its next checkpoint and waits up to
                // selfCheckWaitTime for selfCheckEvent. On timeout it throws without holding the
                // event. Every error in this block is published and rethrown.
                isCancellationSelfCheck = true;
                if (!selfCheckEvent.WaitOne(selfCheckWaitTime, true))
                {
                    throw new TimeoutPreviousOperationWaitingException();
                }
            }
            catch (System.Threading.ThreadAbortException exception)
            {
                throw exception;
            }
            catch (System.Exception exception)
            {
                ExceptionManager.Publish(exception);
                throw exception;
            }

            try
            {
                try
                {
                    #region Запись в журнал событий о старте записи

                    // bAutoRestored decides whether the event log shows the recording as restored
                    // or as started.
                    if (bAutoRestored)
                    {
                        AppEvents.OnAppEvent(new RecordRestored());
                    }
                    else
                    {
                        AppEvents.OnAppEvent(new RecordStarted());
                    }

                    #endregion

                    // From here until the Runtime row has been written, both StartAllRecord and
                    // StopAllRecord are refused.
                    bPendingRecording = true;

                    #region Видео + аудио

                    foreach (Configuration conf in curConfigs)
                    {
                        // Audio is started for configurations with sound before the recorder
                        // starts.
                        if (conf.bEnableSound)
                        {
                            conf.Device.StartAudio();
                        }

                       try // Включим дату-время в настройках камеры, если это домофон
                       {
                           // For intercom devices, the on-screen date and time are switched on
                           // when either is off. Failures are published per device and do not stop
                           // the start.
                           if (conf.Device.IsIntercom)
                           {
                               IAMTextOverlay osdConfiguration = conf.Device.GetOSDConfig();
                               if (!osdConfiguration.IsVisibleDate || !osdConfiguration.IsVisibleTime)
                               {
                                   osdConfiguration.IsVisibleDate = true;
                                   osdConfiguration.IsVisibleTime = true;
                                   conf.Device.SetOSDConfig(osdConfiguration);
                               }
                           }
                       }
                       catch (System.Exception exception)
                       {
                           ExceptionManager.Publish(new SetOSDConfigException(conf.Device.conString,exception));
                       }

                    }
                    #endregion

                    // If this throws, bPendingRecording is cleared and the exception is published
                    // and rethrown. The finally block still releases selfCheckEvent.
                    camRecorder.StartAllRec();
                }
                catch (System.Threading.ThreadAbortException exception)
                {
                    throw exception;
                }
                catch (System.Exception exception)
                {
                    ExceptionManager.Publish(exception);
                    bPendingRecording = false;
                    throw exception;
                }
            }
            finally
            {
                selfCheckEvent.Set();
            }

            // Recording counts as started once StartAllRec has returned. The database update below
            // runs without holding selfCheckEvent.
            bIsRecording = true;

            #region Запись в системное хранилище настроек состояния о том, что запись запущена

            DBManager.DBManager settingsManager = null;
            try
            {
                settingsManager = SettingsSerializedManager;

                // AUTOSTART is set to 1, inserting the row when the table is empty, so the next
                // service start or settings change resumes recording. A TransactBegin result other
                // than 0 is published as RecordingStartRegistrationException and the row stays
                // unchanged.
                DataSet dsOfregisterEvents = (DataSet)settingsManager.QuerryExecuteSellect("select * from Runtime", null, (int)SELECT_OPTION.All);

                if (dsOfregisterEvents.Tables[0].Rows.Count == 0)
                {
                    if (settingsManager.TransactBegin() != 0)
                    {
                        ExceptionManager.Publish(new RecordingStartRegistrationException(settingsManager.Database));
                    }
                    else if (settingsManager.QuerryExecuteVoid("insert into Runtime (AUTOSTART) values(?)", new object[] { 1 }, (int)QUERRY_OPTION.NoTimeout) == 0)
                    {
                        settingsManager.TransactCommit();
                    }
                }
                else
                {
                    if (settingsManager.TransactBegin() != 0)
                    {
                        ExceptionManager.Publish(new RecordingStartRegistrationException(settingsManager.Database));
                    }
                    else if (settingsManager.QuerryExecuteVoid("update Runtime set AUTOSTART=1", null, (int)QUERRY_OPTION.NoTimeout) == 0)
                    {
                        settingsManager.TransactCommit();
                    }
                }
                // Cleared only after the Runtime row has been written.
                bPendingRecording = false;
            }
            finally
            {
                if (settingsManager != null)
                {
                    settingsManager.Dispose();
                }
            }

            #endregion
        }

        /// <summary>
        /// The body of recordStarter. Exceptions are swallowed because StartAllRecord has already
        /// published them and an unhandled exception on a thread would end the process.
        /// recordStarter is cleared afterwards, so a later automatic start can create a new thread.
        /// </summary>
        public void StartAllRecordThread()
        {
            try
            {
                StartAllRecord();
            }
            catch
            {
            }
            finally
            {
                recordStarter = null;
            }
        }

        /// <summary>
        /// Останавливает всю запись с камер.
        /// </summary>
        public void StopAllRecord()
        {
            // Runs on a remoting thread, so the application culture is set here.
            System.Threading.Thread.CurrentThread.CurrentCulture =
                   ApplicationEnviroment.AppCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                ApplicationEnviroment.AppCulture;

            // Ignored while a start or stop is pending or when there is no recorder.
            if (bPendingRecording || camRecorder == null)
            {
                return;
            }

            // The same handshake with the self check as in StartAllRecord. On timeout it throws
            // and nothing is stopped.
            isCancellationSelfCheck = true;
            if (!selfCheckEvent.WaitOne(selfCheckWaitTime, true))
            {
                throw new TimeoutPreviousOperationWaitingException();
            }

            bPendingRecording = true;

            // Clearing bAutoRestored and aborting an automatic start still under way keep that
            // thread from undoing this stop.
            bAutoRestored = false;

            if (recordStarter != null)
            {
                recordStarter.Abort();
                recordStarter = null;
            }

            try
            {
                #region Запись в журнал событий о стопе записи

                try
                {
                    AppEvents.OnAppEvent(new RecordStopped());
                }
                catch (System.Exception exception)
                {
                    throw exception;
                }
                #endregion

                // The finally block releases selfCheckEvent whether or not StopAllRec succeeds.
                camRecorder.StopAllRec();

                bIsRecording = false;
            }
            finally
            {
                selfCheckEvent.Set();
            }

            #region Запись в системное хранилище настроек состояния о том, что запись остановлена

            DBManager.DBManager settingsManager = null;
            try
            {
                settingsManager = SettingsSerializedManager;

                // AUTOSTART is set to 0 in the same way StartAllRecord sets it to 1, so the next
                // start does not resume recording.
                DataSet dsOfregisterEvents = (DataSet)settingsManager.QuerryExecuteSellect("select * from Runtime", null, (int)SELECT_OPTION.All);

                if (dsOfregisterEvents.Tables[0].Rows.Count == 0)
                {
                    if (settingsManager.TransactBegin() != 0)
                    {
                        ExceptionManager.Publish(new RecordingStartRegistrationException(settingsManager.Database));
                    }
                    else if (settingsManager.QuerryExecuteVoid("insert into Runtime (AUTOSTART) values(?)", new object[] { 0 }, (int)QUERRY_OPTION.NoTimeout) == 0)
                    {
                        settingsManager.TransactCommit();
                    }
                }
                else
                {
                    if (settingsManager.TransactBegin() != 0)
                    {
                        ExceptionManager.Publish(new RecordingStartRegistrationException(settingsManager.Database));
                    }
                    else if (settingsManager.QuerryExecuteVoid("update Runtime set AUTOSTART=0", null, (int)QUERRY_OPTION.NoTimeout) == 0)
                    {
                        settingsManager.TransactCommit();
                    }
                }
                bPendingRecording = false;
            }
            finally
            {
                if (settingsManager != null)
                {
                    settingsManager.Dispose();
                }
            }

            #endregion
        }

        /// <summary>
        /// Returns the cameras found by CameraSearcher.
        /// </summary>
        public List<IAMCamera> Search()
        {
            return CameraSearcher.CamSearcher();
        }

        /// <summary>
        /// Обработчик события изменения статуса соединения с камерой
        /// </summary>
        /// <param name="sender">Камера, которая сменила статус соединения.</param>
        /// <param name="status">Статус соединения с камерой.</param>
        private static void Camera_CamStatusChanged(object sender, object status)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture =
                 System.Threading.Thread.CurrentThread.CurrentUICulture =
                            ApplicationEnviroment.AppCulture;

            // Ignores any sender that is not a camera. The status object is cast to ConStatus and
            // turned into an event log entry. Errors are published and thread aborts swallowed, so
            // nothing thrown here propagates back into the camera that raised the event.
            IAMCamera camera = sender as IAMCamera;

            if (camera == null)
            {
                return;
            }

            try
            {
                ConStatus conStatus = (ConStatus)status;

                EventGen(conStatus, camera);
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (System.Exception exception)
            {
                ExceptionManager.Publish(exception);
            }
        }

        /// <summary>
        /// Генерация событий журнала по изменению статуса камеры
        /// </summary>
        /// <param name="stat"></param>
        /// <param name="cam"></param>
        private static void EventGen(ConStatus stat, IAMCamera cam)
        {
            // Maps a connection status to an event log entry that carries the camera's IP, MAC and
            // channel name. Statuses without a case, such as RecordRequest, log nothing.
            switch (stat)
            { 
                case ConStatus.Logon:
                    {
                        String eventMessage = String.Format(EventMessage.CamLogin, cam.conString.login);
                        
                        AppEvents.OnAppEvent(
                            new Event(
                                eventMessage,
                                EventType.Info,
                                EventName.CamLogin
                                )
                            {
                                Param = new CamInfoForEvent(cam.conString.ip, cam.MacAddress, cam.ChannelName)
                            });
                        break;
                    }
                case ConStatus.ConnectionError:
                    {
                        // The camera's status note is appended in parentheses when it is not
                        // blank. A note reading timeout gives the connection error text followed
                        // by (timeout).
                        string sSign = cam.Note.CameraStatusChangeNote;
                        String eventMessage = 
                            EventMessage.CamConnectionErr + 
                            (sSign.Trim().Length > 0 ? 
                            " (" + sSign + ")" : "");

                        AppEvents.OnAppEvent(
                            new Event(
                                eventMessage,
                                EventType.Warning,
                                EventName.CamConnectionErr
                                )
                            {
                                Param = new CamInfoForEvent(cam.conString.ip, cam.MacAddress, cam.ChannelName)
                            });
                        break;
                    }
                case ConStatus.Logout:
                    {
                        String eventMessage = EventMessage.CamLogout;

                        AppEvents.OnAppEvent(
                            new Event(
                                eventMessage,
                                EventType.Info,
                                EventName.CamLogout
                                )
                            {
                                Param = new CamInfoForEvent(cam.conString.ip, cam.MacAddress, cam.ChannelName)
                            });
                        break;
                    }
                case ConStatus.Reconnect:
                    {
                        String eventMessage = EventMessage.CamReconnect;

                        AppEvents.OnAppEvent(
                            new Event(
                                eventMessage,
                                EventType.Warning,
                                EventName.CamReconnect
                                )
                            {
                                Param = new CamInfoForEvent(cam.conString.ip, cam.MacAddress, cam.ChannelName)
                            });
                        break;
                    }
                case ConStatus.VideoLost:
                    {
                        string sSign = cam.Note.CameraStatusChangeNote;
                        String eventMessage = 
                            EventMessage.CamVideoLost + 
                            (sSign.Trim().Length > 0 ? 
                            " (" + sSign + ")" : "");

                        AppEvents.OnAppEvent(
                            new Event(
                                eventMessage,
                                EventType.Warning,
                                EventName.CamVideoLost
                                )
                            {
                                Param = new CamInfoForEvent(cam.conString.ip, cam.MacAddress, cam.ChannelName)
                            });
                        break;
                    }
                case ConStatus.StreamError:
                    {
                        // Stream errors use the stream error text but are filed under
                        // EventName.CamConnectionErr.
                        string sSign = cam.Note.CameraStatusChangeNote;
                        String eventMessage = 
                            EventMessage.GetVideoStreamErr + 
                            (sSign.Trim().Length > 0 ? 
                            " (" + sSign + ")" : "");

                        AppEvents.OnAppEvent(
                            new Event(
                                eventMessage,
                                EventType.Warning,
                                EventName.CamConnectionErr
                                )
                            {
                                Param = new CamInfoForEvent(cam.conString.ip, cam.MacAddress, cam.ChannelName)
                            });
                        break;
                    }
            }
        }
        #region Работа с архивом видеофайлов

        /// <summary>
        /// Возвращает список файлов видеоархива.
        /// </summary>
        /// <returns>Набор данных, содержащих информацию о файлах видеоархива.</returns>
        public DataTable GetVideoArchive()
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                 System.Threading.Thread.CurrentThread.CurrentCulture =
                    ApplicationEnviroment.AppCulture;

            // Each archive query creates and loads a missing recorder first, wrapping a failure in
            // RecordServerNotAvailableException, and then passes the query to camRecorder. The
            // overloads below follow the same pattern.
            if (camRecorder == null)
            {
                try
                {
                    CamRecorderQuickStart();
                }
                catch (System.Exception exception)
                {
                    throw new RecordServerNotAvailableException(exception);
                }
            }

            return camRecorder.GetVideoArchive();
        }

        /// <summary>
        /// Возвращает список файлов видеоархива камер указанной камерной группы.
        /// </summary>
        /// <param name="cameraGroup">Камерная группа.</param>
        /// <returns>Набор данных, содержащих информацию о файлах видеоархива.</returns>
        public DataTable GetVideoArchive(string cameraGroup)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                 System.Threading.Thread.CurrentThread.CurrentCulture =
                    ApplicationEnviroment.AppCulture;

            if (camRecorder == null)
            {
                try
                {
                    CamRecorderQuickStart();
                }
                catch (System.Exception exception)
                {
                    throw new RecordServerNotAvailableException(exception);
                }
            }

            return camRecorder.GetVideoArchive(cameraGroup);
        }

        /// <summary>
        /// Возвращает список файлов видеоархива camera.
        /// </summary>
        /// <param name="camera">Камера.</param>
        /// <returns>Набор данных, содержащих информацию о файлах видеоархива.</returns>
        public DataTable GetVideoArchive(IAMCamera camera)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                 System.Threading.Thread.CurrentThread.CurrentCulture =
                    ApplicationEnviroment.AppCulture;

            if (camRecorder == null)
            {
                try
                {
                    CamRecorderQuickStart();
                }
                catch (System.Exception exception)
                {
                    throw new RecordServerNotAvailableException(exception);
                }
            }

            return camRecorder.GetVideoArchive(camera);
        }

        /// <summary>
        /// Возвращает список файлов видеоархива camera, из папки dir.
        /// </summary>
        /// <param name="camera">Камера.</param>
        /// <param name="dir">Папка видеоархива.</param>
        /// <returns>Набор данных, содержащих информацию о файлах видеоархива.</returns>
        public DataTable GetVideoArchive(IAMCamera camera, string dir)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                 System.Threading.Thread.CurrentThread.CurrentCulture =
                    ApplicationEnviroment.AppCulture;

            if (camRecorder == null)
            {
                try
                {
                    CamRecorderQuickStart();
                }
                catch (System.Exception exception)
                {
                    throw new RecordServerNotAvailableException(exception);
                }
            }

            return camRecorder.GetVideoArchive(camera, dir);
        }

        /// <summary>
        /// Возвращает список файлов видеоархива camera, из папки dir, в которых начало съемки произошло date.
        /// </summary>
        /// <param name="camera">Камера.</param>
        /// <param name="dir">Папка видеоархива.</param>
        /// <param name="date">Дата записи.</param>
        /// <returns>Набор данных, содержащих информацию о файлах видеоархива.</returns>
        public DataTable GetVideoArchive(IAMCamera camera, string dir, DateTime date)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                 System.Threading.Thread.CurrentThread.CurrentCulture =
                    ApplicationEnviroment.AppCulture;

            if (camRecorder == null)
            {
                try
                {
                    CamRecorderQuickStart();
                }
                catch (System.Exception exception)
                {
                    throw new RecordServerNotAvailableException(exception);
                }
            }

            return camRecorder.GetVideoArchive(camera, dir, date);
        }

        #endregion

        /// <summary>
        /// Возвращает список уникальных камер видеоархива из камерной группы cameraGroup
        /// </summary>
        /// <param name="cameraGroup">Камерная группа, для которой следует получить список камер, имеющих непустой видеоархив</param>
        /// <returns>Набор данных, содержащих информацию о камерах, имеющих непустой видеоархив.</returns>
        public DataTable GetCameraListFromVideoArchive(string cameraGroup)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                 System.Threading.Thread.CurrentThread.CurrentCulture =
                    ApplicationEnviroment.AppCulture;

            if (camRecorder == null)
            {
                try
                {
                    CamRecorderQuickStart();
                }
                catch (System.Exception exception)
                {
                    throw new RecordServerNotAvailableException(exception);
                }
            }

            return camRecorder.GetCameraListFromVideoArchive(cameraGroup);
        }

        /// <summary>
        /// Возвращает список дат, для которых имеется видеоархив камеры camera.
        /// </summary>
        /// <param name="camera">Камера.</param>
        /// <returns>Набор данных, содержащих информацию о камерах, имеющих непустой видеоархив.</returns>
        public DataTable GetDateListForCameraFromVideoArchive(IAMCamera camera)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                 System.Threading.Thread.CurrentThread.CurrentCulture =
                    ApplicationEnviroment.AppCulture;

            if (camRecorder == null)
            {
                try
                {
                    CamRecorderQuickStart();
                }
                catch (System.Exception exception)
                {
                    throw new RecordServerNotAvailableException(exception);
                }
            }

            return camRecorder.GetDateListForCameraFromVideoArchive(camera);
        }

        /// <summary>
        /// Возвращает список места целевых папок архива для камеры camera на дату date.
        /// </summary>
        /// <param name="camera">Камера.</param>
        /// <param name="date">Дата.</param>
        /// <returns>Набор данных, содержащих информацию о камерах, имеющих непустой видеоархив.</returns>
        public DataTable GetDestinationListForDateCameraFromVideoArchive(IAMCamera camera, DateTime date)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                 System.Threading.Thread.CurrentThread.CurrentCulture =
                    ApplicationEnviroment.AppCulture;

            if (camRecorder == null)
            {
                try
                {
                    CamRecorderQuickStart();
                }
                catch (System.Exception exception)
                {
                    throw new RecordServerNotAvailableException(exception);
                }
            }

            return camRecorder.GetDestinationListForDateCameraFromVideoArchive(camera, date);
        }

        /// <summary>
        /// Создает копию базы данных журнала событий.
        /// </summary>
        /// <returns>Идентификатор копии архива журнала событий, по которому
        /// клиентское приложение сможет получить саму копию архива.</returns>
        public string GetEventsLogName()
        {
            string journalArchiveID = "";

            if (logger != null)
            {
                // Returns an empty string when there is no logger. Otherwise it returns the ID of
                // a copy of the event log database made in the folder of sysEventLogPath.
                journalArchiveID = logger.CreateDBCopy(Path.GetDirectoryName(sysEventLogPath));
            }

            return journalArchiveID;
        }

        /// <summary>
        /// Получает ссылку на поток чтения лога ошибок
        /// </summary>
        /// <returns>Поток чтения лога ошибок.</returns>
        public TemporaryFileReader GetErrorLogReader()
        {
            return ErrorLog.GetProtocol();
        }

        /// <summary>
        /// Each read opens a new attachment to the settings database, creating the file first
        /// through CreateDB. The caller must Dispose it. If creation or connection throws, the
        /// exception is published and the instance is returned unconnected.
        /// </summary>
        public static DBManager.DBManager SettingsSerializedManager
        {
            get
            {
                DBManager.DBManager dbs = null;

                try
                {
                    dbs = new DBManager.DBManager();

                    if (dbs != null)
                    {
                        DBManager.DBManager.CreateDB(BRService.settingsArchPath, "");
                        dbs.Connect(BRService.settingsArchPath);
                    }
                    else
                    {
                        ExceptionManager.Publish(new DbManagerCreateException());
                    }
                }
                catch (Exception exception)
                {
                    ExceptionManager.Publish(exception);
                }

                return dbs;
            }
        }

        public UserMessage GetNextUserMessage()
        {
            return UserMessageStack.GetNextMessage();
        }

        /// <summary>
        /// Writes the key file across three kinds of calls: op 0 creates or truncates the file at
        /// KeyFile, op 1 appends buflen bytes from buf, and op 2 flushes and closes it. Calls must
        /// come in that order, and since fs is a single field only one file can be in progress at a
        /// time. Other op values do nothing.
        /// </summary>
        public void WriteKeyFile(int op, byte[] buf, int buflen)
        {
            switch (op)
            { 
                case 0:
                    fs = new FileStream(Peldatro.XFire.XFire.KeyFile, FileMode.Create);
                	break;
                case 1:
                    fs.Write(buf, 0, buflen);
                	break;
                case 2:
                    fs.Flush();
                    fs.Close();
                	break;
            }
        }

        public int GetAvalCamNum()
        {
            return Peldatro.XFire.XFire.instance.GetCamNum();
        }

        /// <summary>
        /// Returns a fresh copy of target for its own channel after checking that the copy
        /// connects. Any result other than SUCCEED throws CameraConnectionException with the IP and
        /// login. The copy is disconnected before it is returned.
        /// </summary>
        public IAMCamera CamQuery(IAMCamera target)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                System.Threading.Thread.CurrentThread.CurrentCulture =
                    ApplicationEnviroment.AppCulture;

            IAMCamera result = target.GetCopyForChannel(target.conString.channel);

            if (result.Connect() != HHERR_CODE.SUCCEED)
            {
                throw new CameraConnectionException(result.conString.ip, result.conString.login);
            }

            result.Disconnect();
            return result;
        }

        /// <summary>
        /// Checks whether the camera's host, then its HTTP port and data port, can be reached. It
        /// returns Info with empty text when all pass. Otherwise it returns Warning with the
        /// failing parts listed, plus WarningAndContinue and a follow-up question when the host
        /// itself cannot be reached.
        /// </summary>
        public UserMessage CheckConnectionString(ConString value)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture =
               ApplicationEnviroment.AppCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture =
               ApplicationEnviroment.AppCulture;

            bool isHostIPAccessible = false;
            bool isHostPortAccessible = false;
            string strMessage = string.Empty;
            string host = string.Empty;
            int timeout = 5000;

            UserMessage userMessage = new UserMessage();

            // A null connection string returns an Error message with an empty connection string.
            if (value == null)
            {
                userMessage.messageType = UserMessageType.Error;
                userMessage.camConParams = new ConString();
                userMessage.text = UserMessages.IncorrectConString;
                return userMessage;
            }

            if (value is UrlConString)
            {
                // A URL connection string is checked by its Url with the default 5000 ms timeout.
                try
                {
                    UrlConString url = (UrlConString)value;
                    isHostIPAccessible = ConString.IsHostAccessible(url.Url, timeout, false);
                    host = url.Url;

                }
                catch { }
                finally
                {
                    if (!isHostIPAccessible)
                    {
                        strMessage += UserMessages.Url + ", ";
                    }
                }
            }
            else
            {
                try
                {
                    // Addresses starting with 192.168. or 172.16. get a 1000 ms timeout and all
                    // others 5000 ms. An address shorter than eight characters makes Substring
                    // throw, and the empty catch then leaves the host marked unreachable.
                    timeout = 
                        (value.ip.Substring(0, 8) == "192.168." 
                          || value.ip.Substring(0, 7) == "172.16.")
                        ?
                        1000
                        : 5000;
                    isHostIPAccessible = ConString.IsHostAccessible(value.ip, timeout, false);
                    host = value.ip;
                }
                catch { }
                finally
                {
                    if (!isHostIPAccessible)
                    {
                        strMessage += UserMessages.IP + ", ";
                    }
                }
            }
            // Ports are tried only on a reachable host: first HttpPort, then port, with each
            // failure adding its label.
            if (isHostIPAccessible)
            {
                try
                {
                    isHostPortAccessible =
                        ConString.IsHostAndPortAccessible(host,
                            value.HttpPort, timeout);
                }
                catch { }
                finally
                {
                    if (!isHostPortAccessible)
                    {
                        strMessage += UserMessages.HttpPort + ", ";
                    }
                }

                try
                {
                    isHostPortAccessible =
                        ConString.IsHostAndPortAccessible(host, 
                            value.port, timeout);
                }
                catch { }
                finally
                {
                    if (!isHostPortAccessible)
                    {
                        strMessage += UserMessages.DataPort + ", ";
                    }
                }
            }

            if (strMessage != string.Empty)
            {
                // Removes the trailing comma and space, so labels A and B become A, B inside the
                // EnteredIncorrectlyParams text.
                strMessage = strMessage.Remove(strMessage.Length - 2);
                userMessage.messageType = UserMessageType.Warning;
                userMessage.camConParams = value;
                userMessage.text =
                    string.Format(UserMessages.EnteredIncorrectlyParams, strMessage);
                // An unreachable host also sets the WarningAndContinue flag and appends
                // QuestionContinueChecking to the text.
                if (!isHostIPAccessible)
                {
                    userMessage.messageType |= UserMessageType.WarningAndContinue;
                    userMessage.text += UserMessages.QuestionContinueChecking; 
                }
            }
            else
            {
                userMessage.messageType = UserMessageType.Info;
                userMessage.camConParams = value;
                userMessage.text = string.Empty;
            }

            return userMessage;
        }

        public IAMCamera CreateDevice(ConString conString)
        {
            IAMCamera camera = null;
            // Returns null for a null connection string. Otherwise IPRangeSearcher builds the
            // device.
            if (conString != null)
            {
                camera = IPRangeSearcher.CreateDevice(conString, null);
            }
            return camera;
        }

        #endregion

		#region Auxiliaries

        #region SelfCheck methods

        /// <summary>
        /// Метод выполняющий проверки. Выполняется по таймеру.
        /// </summary>
        /// <param name="sender">Таймер.</param>
        /// <param name="e">Параметры</param>
        private void selfCheckTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture =
                 ApplicationEnviroment.AppCulture;

            System.Threading.Thread.CurrentThread.CurrentCulture =
                ApplicationEnviroment.AppCulture;

            // The sender is the timer. It is stopped while the check runs so a long check does not
            // start another one. It is started again after a completed check or after a timed-out
            // wait.
            System.Timers.Timer selfCheckTimer = (System.Timers.Timer)sender;
            
            // Остановим таймер, останавливаем его пока идет проверка и запускает заново когда та закончится
            selfCheckTimer.Stop();

            // Обновим культуру - это нужно для своевременного переключения на новый язык
            try
            {
                LanguageChange(ApplicationEnviroment.AppCulture);
            }
            catch (Exception exception)
            {
                ExceptionManager.Publish(exception);
            }

            // Сбросим флаг остановки проверки, т.к. мы собираемся запустить новую проверку
            isCancellationSelfCheck = false;

            // Ждем пока завершаться длительные операции и не будут запущены новые
            if (!selfCheckEvent.WaitOne(selfCheckWaitTime, true))
            {
                // If a settings change or a recording start or stop still holds selfCheckEvent
                // after selfCheckWaitTime, this check is skipped and published as a timeout.
                ExceptionManager.Publish(new SelfCheckTimeoutPreviousOperationWaitingException());
                // Перезапустим таймер на потом
                selfCheckTimer.Start();
                return;
            }

            // Запомним, был ли запущен сервер записи до самопроверки
            bool bIsRecordingStatusLast = camRecorder != null;

            // Запустим самопроверку
            try
            {
                // selfCheckEvent is held during SelfCheck and set again in the finally block. The
                // timer restarts only when SelfCheck returns normally.
                SelfCheck();
                selfCheckTimer.Start();
            }
            finally
            {
                selfCheckEvent.Set();
            }

            #region Если записи не было до автопроверки, то её запускает сама автопроверка
            // When the self check had to create the recorder (there was none before and there is
            // one now) and the last session was recording, recording resumes on a new starter
            // thread. This happens after selfCheckEvent has been released, so that thread can take
            // the event.
            if (!bIsRecordingStatusLast && camRecorder != null && bAutoRestored && recordStarter == null)
            {
                recordStarter = new Thread(this.StartAllRecordThread);
                recordStarter.Name = "Recording start thread";
                recordStarter.CurrentCulture = ApplicationEnviroment.AppCulture;
                recordStarter.CurrentUICulture = ApplicationEnviroment.AppCulture;
                recordStarter.Start();
            }
            #endregion
        }

        /// <summary>
        /// Метод, выполняющий проверки основных сущностей системы по расписанию.
        /// </summary>
        private void SelfCheck()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture =
                   System.Threading.Thread.CurrentThread.CurrentUICulture =
                    ApplicationEnviroment.AppCulture;

            // Set by any problem found. The closing event reports whether the check found
            // problems, or that it was interrupted.
            bool isExceptionOccured = false;
            try
            {
                #region Проверим работает ли система протоколирования
                
                // isCancellationSelfCheck is polled between steps. StartAllRecord, StopAllRecord
                // and SetAppSettings set it before waiting, so the check returns early and
                // releases selfCheckEvent sooner.
                if (isCancellationSelfCheck)
                {
                    return;
                }

                // A missing logger is reported and created again.
                if (logger == null)
                {
                    isExceptionOccured = true;
                    ExceptionManager.Publish(new SelfCheckLoggerMissingException());

                    // Попытка перестроить систему протоколирования
                    try
                    {
                        logger = new Logger(sysEventLogPath);
                    }
                    catch (System.Exception exception)
                    {
                        ExceptionManager.Publish(new EventLoggerCreateException(exception));
                    }
                }

                #endregion

                #region Если нужно, то заархивируем журнал системных событий
                if (isCancellationSelfCheck)
                {
                    return;
                }

                // An error log larger than 204800 is archived on a separate thread so that the
                // check does not wait for it.
                if (ErrorLog.GetErrorLogSize() > 204800L)
                {
                    Thread errorLogCleaner = new Thread(this.ErrorLogArchiver);
                    errorLogCleaner.Start();
                }


                #endregion

                #region Проверим запущен ли RecordServer
                
                if (isCancellationSelfCheck)
                {
                    return;
                }

                // A missing recorder is reported and rebuilt from the database, because the
                // remaining checks need it.
                if (camRecorder == null)
                {
                    isExceptionOccured = true;
                    ExceptionManager.Publish(new SelfCheckRecordServerMissingException());

                    // Попытка перезапуска сервера записи
                    try
                    {
                        CamRecorderQuickStart();
                    }
                    catch (System.Exception exception)
                    {
                        ExceptionManager.Publish(exception);
                    }
                }

                #endregion

                #region Если RecordServer запущен, то выполняем дальнейшие проверки

                if (camRecorder == null)
                {
                    return;
                }

                // Прочитаем таблицу камер из настроек
                DBManager.DBManager settingsManager = null;
                if (isCancellationSelfCheck)
                {
                    return;
                }

                try
                {
                    #region Прочитаем таблицу камер из настроек

                    settingsManager = SettingsSerializedManager;

                    if (isCancellationSelfCheck)
                    {
                        return;
                    }

                    if (settingsManager == null)
                    {
                        return;
                    }

                    // Without a Cameras table there is nothing to compare.
                    if (!settingsManager.ExistsTable("Cameras"))
                    {
                        return;
                    }

                    if (isCancellationSelfCheck)
                    {
                        return;
                    }

                    DataSet dsCameras = (DataSet)settingsManager.QuerryExecuteSellect("select * from Cameras", null, (int)SELECT_OPTION.All);

                    if (isCancellationSelfCheck)
                    {
                        return;
                    }

                    // Compares the counts. No camera rows while the recorder has directories is an
                    // error. Otherwise the rows with a non-blank DIR must equal RecDirsCount, so 5
                    // such rows against 4 directories is reported. Rows without a directory are
                    // not counted.
                    Int32 countOfCameras = dsCameras != null && dsCameras.Tables.Count > 0 ? dsCameras.Tables[0].Rows.Count : 0;

                    // Сравним количество задач RecordServer'а с количеством считанных камер
                    if (countOfCameras == 0 && camRecorder.RecDirsCount > 0)
                    {
                        isExceptionOccured = true;
                        ExceptionManager.Publish(
                            new SelfCheckTaskListCountException(countOfCameras, camRecorder.RecDirsCount));
                    }
                    else if (countOfCameras > 0)
                    {
                        DataRow[] rows = dsCameras.Tables[0].Select("LEN(TRIM(DIR))>0");
                        if (rows.Length > 0 && camRecorder.RecDirsCount != rows.Length)
                        {
                            isExceptionOccured = true;
                            ExceptionManager.Publish(new SelfCheckTaskListCountException(rows.Length, camRecorder.RecDirsCount));
                        }
                    }

                    #endregion
                    if (countOfCameras < 1)
                    {
                        return;
                    }
                    if (isCancellationSelfCheck)
                    {
                        return;
                    }

                    #region Проверим соответствует ли список задач RecordServer'а списку камер из настроек

                    List<RecordTask> changedTasks = new List<RecordTask>();

                    // Each Cameras row is matched to a record task by IP, port, channel and group,
                    // and then to the task's directory named in DIR.
                    foreach (DataRow dr in dsCameras.Tables[0].Rows)
                    {
                        if (isCancellationSelfCheck)
                        {
                            return;
                        }

                        string ip = (string)dr["ip"];
                        ushort port = Convert.ToUInt16(dr["port"]);
                        ushort channel = Convert.ToUInt16(dr["channel"]);
                        string group = (string)dr["CamGroup"];

                        #region Проверка непрерывности записи

                        #region Существует ли камера в RecordServer'е
                        RecordTask task = null; // найдем подходящую задачу
                        foreach (RecordTask recordTask in camRecorder.TaskList)
                        {
                            if (recordTask.Camera.conString.ip == ip && recordTask.Camera.conString.port == port
                                && recordTask.Camera.conString.channel == channel && recordTask.Group == group)
                            {
                                task = recordTask;
                                break;
                            }
                        }
                        if (task == null)
                        {
                            isExceptionOccured = true;
                            ExceptionManager.Publish(
                                new SelfCheckCameraTaskMissingException(ip, port, channel));
                            continue;
                        }
                        #endregion

                        // A task already restarted during this check is skipped for its other
                        // directory rows, so it is restarted only once.
                        if (changedTasks.Contains(task))
                        {
                            continue;
                        }

                        #region Существует ли в задаче камеры соответствующая дирректория записи
                        string recDir = (string)dr["dir"];
                        if (recDir.Trim().Length == 0)
                        {
                            continue;
                        }

                        RecordDirectory rd = null;
                        foreach (RecordDirectory recFolder in task.RecDirs)
                        {
                            if (recFolder.recDir == recDir)
                            {
                                rd = recFolder;
                                break;
                            }
                        }
                        if (rd == null)
                        {
                            isExceptionOccured = true;
                            ExceptionManager.Publish(
                                new SelfCheckRecordDirectoryTaskMissingException(ip, port, channel, recDir));
                            continue;
                        }
                        #endregion

                        // While recording is off, a directory that is still recording is an error
                        // and its task is stopped.
                        if (!bIsRecording)
                        {
                            if (rd.bRecord)
                            {
                                isExceptionOccured = true;
                                ExceptionManager.Publish(
                                    new SelfCheckIllegalRecordException(ip, port, channel, recDir));
                                task.StopRecording();
                            }
                            continue;
                        }

                        // Иногда происходит обвал потока камеры, при этом не изменяется её статус, 
                        // но внутренняя блокировка в фильтре уже свершилась и для записи в архив эта камера теряется.
                        // Обнаружим это состояние по времени последнего полученного кадра камеры
                        // и запустим запись в папку заново. 
                        // Другого способа вернуть её к активности, кроме как отключить запись и включить её заново, не нашлось.
                        bool recordFrameLost = false;
                        // With the three-minute limit, a logged-on camera whose last frame arrived
                        // three minutes and ten seconds ago counts as lost.
                        if (task.Camera.status == ConStatus.Logon && DateTime.Now - task.lastRecievedFrameTime > maxTimeBetweenFrames)
                        {
                            recordFrameLost = true;
                            AppEvents.OnAppEvent(new SelfCheckFrameLost());
                        }

                        #region Если поток прихотливый

                        // Unhealthy statuses are written to the event log with the camera as
                        // parameter. They do not restart anything by themselves.
                        if (task.Camera.status == ConStatus.StreamError ||
                            task.Camera.status == ConStatus.ConnectionError ||
                            task.Camera.status == ConStatus.RecordRequest ||
                            task.Camera.status == ConStatus.Reconnect ||
                            task.Camera.status == ConStatus.VideoLost
                            )
                        {
                            AppEvents.OnAppEvent(new SelfCheckCameraStatusIncorrect(task.Camera.status.ToString()) { Param = task.Camera });
                        }

                        // A lost stream is restarted only when the camera is not in
                        // ConnectionError, Reconnect or RecordRequest. A logged-on camera with an
                        // IO error on this directory is left alone.
                        if (recordFrameLost &&
                            task.Camera.status != ConStatus.ConnectionError &&
                            task.Camera.status != ConStatus.Reconnect &&
                            task.Camera.status != ConStatus.RecordRequest)
                        {
                            if (task.Camera.status == ConStatus.Logon && rd.bIOErrorOccured)
                            {
                                continue;
                            }

                            #region Checking record status. If broken - restart

                            if (isCancellationSelfCheck)
                            {
                                return;
                            }

                            // Остановим запись
                            try
                            {
                                // Stops and then starts the task. Each step's failure is
                                // published, and only a successful start marks the task as
                                // changed.
                                task.StopRecording();
                            }
                            catch (System.Exception exception)
                            {
                                ExceptionManager.Publish(exception);
                            }

                            if (isCancellationSelfCheck)
                            {
                                return;
                            }
                            // Попробуем запустить запись камер
                            try
                            {
                                task.StartRecording();
                                changedTasks.Add(task);
                            }
                            catch (System.Exception exception)
                            {
                                ExceptionManager.Publish(exception);
                            }
                            #endregion
                        }
                        #endregion
                        #endregion
                    }
                    #endregion
                }
                catch (System.Exception exception)
                {
                    // Any other failure in these checks is published as SelfCheckException and
                    // ends the check. The settings attachment is released in the finally block.
                    isExceptionOccured = true;

                    ExceptionManager.Publish(new SelfCheckException(exception));
                }
                finally
                {
                    if (settingsManager != null)
                    {
                        settingsManager.Dispose();
                    }
                }

                #endregion
            }
            finally
            {
                // The closing event is written only when a logger exists: interrupted when
                // cancellation was requested, otherwise the end of the check with whether problems
                // were found.
                if (logger != null)
                {
                    if (isCancellationSelfCheck)
                    {
                        AppEvents.OnAppEvent(new SelfCheckInterruptedEvent());
                    }
                    else
                    {
                        AppEvents.OnAppEvent(new SelfCheckEndEvent(isExceptionOccured));
                    }
                }
            }
        }

        /// <summary>
        /// The thread body started by SelfCheck. A failure of the cleanup is published instead of
        /// ending the process.
        /// </summary>
        private void ErrorLogArchiver()
        {
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture =
                    System.Threading.Thread.CurrentThread.CurrentUICulture =
                        ApplicationEnviroment.AppCulture;

                ErrorLog.CleanUpProtocol();
            }
            catch (System.Exception exception)
            {
                ExceptionManager.Publish(exception);
            }
        }

        #endregion

        /// <summary>
        /// Очищает протокол ошибок за указанный период.
        /// </summary>
        public CleaningResult ErrorLogCleanUp(DateTime dtBegin, DateTime dtEnd)
        {
            return ErrorLog.CleanUpProtocol(dtBegin, dtEnd);
        }

        /// <summary>
        /// Возвращает текущее состояние записи по каждой папке записи каждой камеры.
        /// </summary>
        public List<RuntimeCamStatus> GetRuntimeStatus()
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture =
               ApplicationEnviroment.AppCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture =
               ApplicationEnviroment.AppCulture;

            // Builds one status per record directory of each configuration under
            // curConfigsLockobject, copying the directory flags and the device's name, model and
            // intercom flag. An entry that fails is published and left out.
            List<RuntimeCamStatus> statuses = new List<RuntimeCamStatus>();

            lock (curConfigsLockobject)
            {
                foreach (Configuration config in curConfigs)
                {
                    foreach (RecordDirectory target in config.targets)
                    {
                        try
                        {
                            if (target == null || config.Device == null)
                            {
                                continue;
                            }

                            RuntimeCamStatus status = new RuntimeCamStatus();
                            status.ip = config.Device.conString.ip;
                            status.port = config.Device.conString.port;
                            status.channel = config.Device.conString.channel;
                            status.Group = config.Group;
                            status.recDir = target.recDir;
                            status.curCamStatus = config.CurentDeviceStatus;
                            status.bNoHDDSpace = target.bNoHDDSpace;
                            status.lastFatalErrorMessage = target.lastFatalErrorMessage;
                            status.bRMDoccured = target.bRMDoccured;
                            status.bRAIoccured = target.bRAIoccured;
                            status.bDAOoccured = target.bDAOoccured;
                            status.bAudioDetectionOccured = target.bAudioDetectionOccured;
                            status.lastFrameTime = target.lastFrameTime;
                            status.bRecord = target.bRecord;
                            status.bCurrentScheduleTaskIsNULL = target.currentScheduleTask == null;
                            status.bIOErrorOccured = target.bIOErrorOccured;
                            status.deviceName = config.Device.ChannelName;
                            status.deviceModel = config.Device.CamModel;
                            status.isIntercom = config.Device.IsIntercom;
                            statuses.Add(status);
                        }
                        catch (System.Exception exception)
                        {
                            ExceptionManager.Publish(exception);
                        }
                    }
                }
            }

            return statuses;
        }

        /// <summary>
        /// Передает внешнее событие камере с указанным MAC-адресом.
        /// </summary>
        public void OnExternalEventRaise(string camMacAddressString, ExternalEventType eventType, object[] param)
        {
            // Delivers the event, with this service as sender, to the first task whose camera MAC
            // text matches. Nothing happens when there is no recorder or no match.
            if (camRecorder != null)
            {
                foreach (RecordTask task in camRecorder.TaskList)
                {
                    if (task.CamMacAddressString == camMacAddressString)
                    {
                        task.Camera.OnExternalEventRaise(this, eventType, param);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Передает внешнее событие камерам с указанным MAC-адресом и строкой подключения.
        /// </summary>
        public void OnExternalEventRaise(ExternalEventArgs args)
        {
            // Unlike the MAC-only overload, every matching task receives the event, and the
            // connection string must match as well.
            if (camRecorder != null)
            {
                foreach (RecordTask task in camRecorder.TaskList)
                {
                    if (task.CamMacAddressString == args.camMacAddressString && task.Camera.conString == args.conString)
                    {
                        task.Camera.OnExternalEventRaise(this, args.eventType, (object[])args.param);
                    }
                }
            }
        }

        /// <summary>
        /// Передает дополнительный аудиокадр задаче записи камеры с указанным MAC-адресом.
        /// </summary>
        public void SendAudioFrame(string camMacAddressString, object audioFrame)
        {
            // The first task with this MAC takes the frame. A frame no task took is disposed here
            // when it is IDisposable, so the frame is either handed to a task or released.
            bool isSent = false;

            if (camRecorder != null)
            {
                foreach (RecordTask task in camRecorder.TaskList)
                {
                    if (task.CamMacAddressString == camMacAddressString)
                    {
                        task.SendOptionalAudioFrame(audioFrame);
                        isSent = true;
                        break;
                    }
                }
            }

            if (!isSent && audioFrame is IDisposable)
            {
                ((IDisposable)audioFrame).Dispose();
            }
        }

        #region Таймер самоперезапуска по таймеру

        /// <summary>
        /// Останавливает сервис и завершает процесс.
        /// </summary>
        public void KillService()
        {
            // Runs the full stop sequence, then ends the process with exit code -1.
            OnStop();
            Environment.Exit(-1);
        }

        /// <summary>
        /// Stops the timer and removes the handler, then arms the timer only when the schedule has
        /// a next restart time. The interval is the milliseconds until that time, so a restart 90
        /// minutes ahead gives 5400000. When GetNearStartTime returns DateTime.MinValue, the timer
        /// stays off.
        /// </summary>
        private void RestartTimerInit()
        {
            restartTimer.Stop();
            restartTimer.Elapsed -= new System.Timers.ElapsedEventHandler(restartTimer_Elapsed);

            DateTime dt = restartSchedule.GetNearStartTime();

            if (dt != DateTime.MinValue)
            {
                restartTimer.Interval = (int)(dt - DateTime.Now).TotalMilliseconds;
                restartTimer.Elapsed += new System.Timers.ElapsedEventHandler(restartTimer_Elapsed);
                restartTimer.Start();
            }
        }

        private void restartTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer is stopped and its handler removed before the service is killed, so it
            // cannot fire again during the stop.
            System.Timers.Timer timer = (System.Timers.Timer)sender;
            timer.Stop();
            timer.Elapsed -= new System.Timers.ElapsedEventHandler(restartTimer_Elapsed);

            KillService();
        }
        #endregion

        #region LanguageChange

        /// <summary>
        /// Change language event
        /// </summary>
        /// <param name="culture">New culture</param>
        private void LanguageChange(CultureInfo culture)
        {
            // Localization changed - refresh UI
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            // The event log message texts follow the new culture, then the listeners of
            // OnLanguageChanged are notified.
            LogEventMessages.Culture = culture;
            AppEvents.OnLanguageChanged(null);
        }

        #endregion

        #region Work with folders

        /// <summary>
        /// Проверка существования каталога (файл с требуемым именем уже является наличием такого каталога)
        /// подключение к расшаренным папкам
        /// входной параметр - запись об одном устройстве.
        /// </summary>
        public bool CheckFolder(RecordDirectory rd)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture =
                 System.Threading.Thread.CurrentThread.CurrentUICulture =
                    ApplicationEnviroment.AppCulture;

            // Проверим ограничение на длины путей к папкам
            if (rd.recDir.Trim().Length > FolderLengthLimit)
            {
                // A trimmed path longer than FolderLengthLimit is refused and published with the
                // limit. With a limit of 255, a 300-character path fails.
                ExceptionManager.Publish(
                    new FolderNameLengthLimitException(rd.recDir, FolderLengthLimit));
                return false;
            }

            // Проверим доступна ли папка для использования
            try
            {
                // ConnectSharedFolder uses the directory's login and password. A false result or
                // an exception refuses the folder.
                if (!Win32NetApi.ConnectSharedFolder(rd.recDir, rd.dirLogin, rd.dirPass, ""))
                {
                    return false;
                }
            }
            catch (System.Exception exception)
            {
                ExceptionManager.Publish(exception);
                return false;
            }
            // Проверим, что это абсолютный путь
            string root = System.IO.Path.GetPathRoot(rd.recDir);
            // A path whose root is not a UNC root must start with one of the logical drives,
            // compared without regard to case. D:\Video passes on a machine with a D drive, while
            // a relative path such as Video has an empty root, matches no drive and is refused.
            if (!(root.StartsWith("\\\\")))
            {
                // Проверим логические диски
                string[] drives = System.IO.Directory.GetLogicalDrives();
                bool isLogicalPath = false;
                foreach (string drive in drives)
                {
                    if (rd.recDir.ToLowerInvariant().StartsWith(drive.ToLowerInvariant()))
                    {
                        isLogicalPath = true;
                    }
                }
                if (!isLogicalPath)
                {
                    ExceptionManager.Publish(
                        new NonAbsoluteFolderPathException(rd.recDir));
                    return false;
                }
            }

            // Создадим папку при надобности
            System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(rd.recDir);
            // A missing folder is created. If the creation fails, the folder is refused.
            if (!dirInfo.Exists)
            {
                try
                {
                    dirInfo.Create();
                }
                catch (System.Exception exception)
                {
                    ExceptionManager.Publish(exception);
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Audio Level
        /// <summary>
        /// Packet process event
        /// </summary>
        public event AudioDetectorSignalGetHandler AudioDetectorPacketReceived;

        /// <summary>
        /// Forwards a camera's audio detector packet to AudioDetectorPacketReceived, with the
        /// camera's connection string as sender. Subscriber errors are published instead of
        /// reaching the camera.
        /// </summary>
        private void camera_AudioDetectorPacketReceived(
            object sender, AudioDetectionSignalGetArgs signal)
        {
            ConString conString = (sender as IAMCamera).conString;

            try
            {
                if (AudioDetectorPacketReceived != null)
                {
                    AudioDetectorPacketReceived(conString, signal);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (System.Exception exception)
            {
                ExceptionManager.Publish(
                    new AudioDetectorPacketReceivedException(
                        conString, exception));
            }
        }

        /// <summary>
        /// Returns the device of the configuration with this ID. Otherwise it throws
        /// ConfigurationNotFoundException, which the audio methods below catch and publish.
        /// </summary>
        private IAMCamera GetConfigurationFromCurrentList(string configurationID)
        {
            foreach (Configuration config in curConfigs)
            {
                if (config.ConfigurationID == configurationID)
                {
                    return config.Device;
                }
            }
            throw new ConfigurationNotFoundException(configurationID);
        }

        public void SetAudioDetectorSettings(string configurationID, AudioDetectorSettings settings)
        {
            // Applies the settings to the camera of configurationID. Errors, including an unknown
            // ID, are published and never reach the caller.
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture =
                    System.Threading.Thread.CurrentThread.CurrentUICulture =
                     ApplicationEnviroment.AppCulture;

                IAMCamera camera = GetConfigurationFromCurrentList(configurationID);

                try
                {
                    camera.AudioDetectorSettings = settings;
                }
                catch (ThreadAbortException exception)
                {
                    throw exception;
                }
                catch (Exception exception)
                {
                    throw new AudioDetectorSettingsSetException(camera.conString, exception);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                ExceptionManager.Publish(exception);
            }
        }

        public AudioDetectorSettings GetAudioDetectorSettings(string configurationID)
        {
            // Starts with default settings, which are returned when the ID is unknown or reading
            // fails.
            AudioDetectorSettings settings = new AudioDetectorSettings();
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture =
                    System.Threading.Thread.CurrentThread.CurrentUICulture =
                        ApplicationEnviroment.AppCulture;

                IAMCamera camera = GetConfigurationFromCurrentList(configurationID);
                try
                {
                    settings = camera.AudioDetectorSettings;
                }
                catch (ThreadAbortException exception)
                {
                    throw exception;
                }
                catch (Exception exception)
                {
                    throw new AudioDetectorSettingsGetException(camera.conString, exception);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                ExceptionManager.Publish(exception);
            }

            return settings;
        }

        public void ConnectAudioDetector(string configurationID)
        {
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture =
                    System.Threading.Thread.CurrentThread.CurrentUICulture =
                     ApplicationEnviroment.AppCulture;

                IAMCamera camera = GetConfigurationFromCurrentList(configurationID);

                try
                {
                    // Connect audio detector
                    if (!GetStatus())
                    {
                        camera.IsAudioDetectorEnable = true;
                        // Connect camera
                        camera.Connect();
                        // Describe
                        camera.GetVideoStream();
                        // Включим звук
                        camera.IsAudioOn = true;
                        // Setup
                        camera.StartAudio();
                    }
                    // Подпишемся на события
                    camera.AudioDetectorPacketReceived +=
                        new AudioDetectorSignalGetHandler(camera_AudioDetectorPacketReceived);
                }
                catch (ThreadAbortException exception)
                {
                    throw exception;
                }
                catch (Exception exception)
                {
                    throw new ConnectAudioDetectorException(camera.conString, exception);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                ExceptionManager.Publish(exception);
            }
        }

        public void DisconnectAudioDetector(string configurationID)
        {
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture =
                    System.Threading.Thread.CurrentThread.CurrentUICulture =
                     ApplicationEnviroment.AppCulture;

                IAMCamera camera = GetConfigurationFromCurrentList(configurationID);

                try
                {
                    // Disconnect audio detector
                    if (!GetStatus())
                    {
                        // Disconnect camera
                        camera.Disconnect();
                    }
                    // Отпишемся от событий
                    camera.AudioDetectorPacketReceived -=
                        new AudioDetectorSignalGetHandler(camera_AudioDetectorPacketReceived);
                }
                catch (ThreadAbortException exception)
                {
                    throw exception;
                }
                catch (Exception exception)
                {
                    throw new DisconnectAudioDetectorException(camera.conString, exception);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                ExceptionManager.Publish(exception);
            }
        }

        public bool IsDeviceSupportAudio(string configurationID)
        {
            bool result = false;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture =
                    System.Threading.Thread.CurrentThread.CurrentUICulture =
                     ApplicationEnviroment.AppCulture;

                IAMCamera camera = GetConfigurationFromCurrentList(configurationID);

                // Returns false when the model is empty, when the ID is unknown or on any error.
                result = 
                    camera.CamModel != string.Empty
                    && camera.IsAudioSupported;
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                ExceptionManager.Publish(exception);
            }

            return result;
        }
        #endregion

        #region Logon to Windows NT service
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Setting CanShutdown makes the service controller call OnShutdown when the system shuts
        /// down.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanShutdown = true;
        }
        #endregion

		#endregion
	}
}
