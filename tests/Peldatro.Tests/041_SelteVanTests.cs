/*
 * Runs the recording service BRService inside separate AppDomains, one per start, each through a
 * ServiceHost proxy. Every test instance gets its own temp folder, and the service keeps its
 * settings and Firebird files there. Most tests take the same path: start the host, reach the
 * service through RecordServiceContext.ServiceInterface, send a configuration with SetAppSettings,
 * start recording, act, then call RecordServiceContext.Disable and stop the host in a finally.
 * Simulated cameras and a TDS server object (TdsServer) for the video index run in this process. A
 * few tests build BRService or RecordServer directly in the test domain to check one method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.ServiceProcess;
using System.Windows.Forms;
using ControlInterface;
using OEMResources;
using Peldatro.Camera;
using Peldatro.FilePlayerEx;
using Peldatro.RecordFileStream;
using Peldatro.RecordStorage;
using SelteVan;
using VideoSource;
using Xunit;
using Env = Peldatro.ApplicationEnviroment.ApplicationEnviroment;

namespace Peldatro.Tests
{
    // The service in an AppDomain of its own: its state is static, one service a process. Its DB
    // folder is <dir>/DB; SelteVan.exe.config beside the tests publishes it on the IPC and TCP channels.
    public class ServiceHost : MarshalByRefObject
    {
        /// <summary>
        /// Assigned only by Start; Stop, Configurations and RestartAt all use it, so Start must run
        /// first in this domain.
        /// </summary>
        private BRService service;

        /// <summary>
        /// Runs inside the service domain: it points the environment at dir, sets the culture,
        /// writes the index server's address and login, and only then builds and starts the
        /// service, so the service sees those settings.
        /// </summary>
        public void Start(string dir, string dbServer = "")
        {
            // Set before anything is written or built, so the settings below and the service's DB
            // folder belong to this test's dir and not to another test's.
            Env.SettingsPath = dir;
            Env.SetAppCulture(new CultureInfo("en-US"), false);
            // the video index server (stubs/MSSQLServer); none named: no connection waits
            Env.WriteAppSettings("dbServer", dbServer);
            // The same login and password every test hands to TdsServer, so the service can log in
            // to the index server whenever one is named.
            Env.WriteAppSettings("dbLogin", "sa");
            Env.WriteAppSettings("dbPass", "pw");
            service = new BRService();
            service.StartService();
        }

        public void Stop()
        {
            service.StopService();
        }

        public string[] Configurations()
        {
            return service.GetConfiguration().SelectMany(c => c.targets.Select(t =>
                c.Device.type + " " + c.Device.conString.ip + ":" + c.Device.conString.HttpPort + " " + c.Group + " " + t.recDir + " " + t.spaceLimit)).ToArray();
        }

        /// <summary>
        /// Returns the restart time of day dow when that day is enabled, and TimeSpan.MinValue
        /// otherwise, so a disabled day can never be mistaken for a restart at midnight.
        /// </summary>
        public TimeSpan RestartAt(int dow)
        {
            RestartSchedule schedule = service.GetAppSettings().restartSchedule;
            return schedule.GetEnabling(dow) ? schedule[dow] : TimeSpan.MinValue;
        }
    }

    /// <summary>
    /// xUnit runs the classes of one collection one after another. This class and the client tests
    /// both set the static SettingsPath and would otherwise overwrite each other's folder.
    /// </summary>
    [Collection("SettingsPath")]
    public class SelteVanTests : IDisposable
    {
        /// <summary>
        /// xUnit builds the class anew for each test, so every test gets a new folder, and no
        /// settings, DB files or recordings carry over from one test to the next.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "peldatro-service-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every domain StartService creates. Dispose unloads them all, including one whose Start
        /// threw.
        /// </summary>
        private readonly List<AppDomain> domains = new List<AppDomain>();

        public SelteVanTests()
        {
            // the language the service reads here, without a service, comes from <dir>/DB
            Env.SettingsPath = dir;
        }

        /// <summary>
        /// Unloads the service domains before deleting the folder they worked in. A failed delete
        /// is swallowed so that cleanup never fails a test.
        /// </summary>
        public void Dispose()
        {
            foreach (AppDomain domain in domains)
                AppDomain.Unload(domain);
            try { Directory.Delete(dir, true); } catch { }
        }

        /// <summary>
        /// Creates a domain with this domain's base folder and configuration file, builds a
        /// ServiceHost inside it and starts the service there. The returned host is a remoting
        /// proxy, so its calls run in the new domain. Each call makes a new domain, and a test may
        /// start two services one after the other on the same dir.
        /// </summary>
        private ServiceHost StartService(string dbServer = "")
        {
            // The new domain loads the test assemblies from the same folder and reads the same
            // configuration file as this domain, so the service publishes its channels as that
            // file says.
            AppDomainSetup setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
            AppDomain domain = AppDomain.CreateDomain("service", null, setup);
            // Recorded before Start, so Dispose still unloads the domain when Start throws.
            domains.Add(domain);
            // ServiceHost derives from MarshalByRefObject, so this returns a proxy while the
            // object itself lives in the new domain.
            ServiceHost host = (ServiceHost)domain.CreateInstanceAndUnwrap(typeof(ServiceHost).Assembly.FullName, typeof(ServiceHost).FullName);
            host.Start(dir, dbServer);
            return host;
        }

        /// <summary>
        /// Lets the system choose a free loopback port, reads its number and closes the listener
        /// again. The result is a port on which nothing is listening, so connections to it are
        /// refused.
        /// </summary>
        private static int ClosedPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void TheStartedServiceAnswersTheClientOverIpcAndTcp()
        {
            ServiceHost host = StartService();
            TcpChannel tcp = new TcpChannel();
            try
            {
                // The client's side of the IPC channel. A freshly started service reports that it
                // is not recording and has no configuration.
                IControlInterface ipc = RecordServiceContext.ServiceInterface;
                Assert.NotNull(ipc);
                Assert.False(ipc.GetStatus());
                Assert.Empty(ipc.GetConfiguration());

                // A client TcpChannel must be registered in this domain before Activator.GetObject
                // can reach the TCP URL; false turns off channel security.
                ChannelServices.RegisterChannel(tcp, false);
                IControlInterface overTcp = (IControlInterface)Activator.GetObject(typeof(IControlInterface), Items.TCPConnectString);
                Assert.False(overTcp.GetStatus());
            }
            finally
            {
                // Runs even when an assertion fails. The registered TCP channel is removed so that
                // a later test can register one under the same default name in this domain.
                RecordServiceContext.Disable();
                ChannelServices.UnregisterChannel(tcp);
                host.Stop();
            }
        }

        [Fact]
        public void TheJournalIsAFirebirdFileInTheDBFolderClosedWithTheExit()
        {
            // Starting and stopping at once is enough: the last row the log holds afterwards must
            // be the exit event.
            StartService().Stop();

            // Opened only after the service has stopped, directly from this domain, as a plain
            // file in dir/DB.
            using (DBManager.DBManager journal = new DBManager.DBManager(Path.Combine(dir, "DB", "SYSLOG.FDB")))
            {
                journal.Connect();
                // Ordered by ID, so Last() is the event written most recently.
                DataSet ds = (DataSet)journal.QuerryExecuteSellect("select EVNAME from LOG order by ID", null, 15);
                Assert.Equal("AppExit", ds.Tables[0].Rows.Cast<DataRow>().Last()[0]);
            }
        }

        [Fact]
        public void ThreadsAttachingAndDetachingTheSettingsDBAtOnceWhileTheServiceRunsAllGoOn()
        {
            // as the cameras' threads saving their settings during a save: the embedded engine spins for ever in a
            // detach that closes the database under another thread's attach, unless the service holds it open
            ServiceHost host = StartService();
            string settings = Path.Combine(dir, "DB", Items.ShortProductName + "Settings.FDB");
            // Two background threads, each opening and closing the settings DB as often as it can
            // for five seconds. A thread hung in the engine therefore cannot keep the process
            // alive after the test.
            System.Threading.Thread[] threads = Enumerable.Range(0, 2).Select(i => new System.Threading.Thread(() =>
            {
                for (DateTime end = DateTime.Now.AddSeconds(5); DateTime.Now < end; )
                    using (DBManager.DBManager db = new DBManager.DBManager(settings))
                        db.Connect();
            }) { IsBackground = true }).ToArray();
            Array.ForEach(threads, t => t.Start());
            // Each thread must end within 30 s; one still running after that counts as hung and
            // fails the test.
            Assert.All(threads, t => Assert.True(t.Join(30000)));
            host.Stop();
        }

        [Fact]
        public void ACameraTheClientSendsAndTheRestartTimeAreRestoredFromTheSettingsDBOnTheNextStart()
        {
            string recDir = Path.Combine(dir, "rec");
            // A port nothing listens on. Its number only marks the camera in the Configurations
            // string compared after the restart.
            int httpPort = ClosedPort();
            using (var sql = new MSSQLServer.TdsServer(null, "sa", "pw"))
            {
                sql.Start();
                // Only the first start names the index server. The second start names none, so
                // what it shows can come only from the settings DB in dir.
                ServiceHost first = StartService("127.0.0.1," + sql.Port);
                try
                {
                    // as the client sends it: the camera crosses the IPC channel by value
                    IControlInterface service = RecordServiceContext.ServiceInterface;
                    IAMCamera camera = Peldatro.CamManager.CamManager.CreateCam(CamType.N_SERIES,
                        new ConString { ip = "127.0.0.1", port = 554, HttpPort = (ushort)httpPort, login = "admin", password = "admin" });
                    Configuration configuration = new Configuration(camera, "Gate");
                    // The space limit sent is 1L << 30 (1 GB). After the restart the service
                    // reports 4L << 30, that is 4294967296.
                    configuration.targets.Add(new RecordDirectory(recDir, "", "", 10, "gate", false, false, false, false, 5, 1L << 30));
                    AppSettings settings = service.GetAppSettings();
                    // Restart on day 3 at 04:30, enabled, sent to the service together with the
                    // camera list in one SetAppSettings call.
                    settings.restartSchedule[3] = new TimeSpan(4, 30, 0);
                    settings.restartSchedule.SetEnabling(3, true);
                    service.SetAppSettings(settings, new List<Configuration> { configuration });
                }
                finally
                {
                    RecordServiceContext.Disable();
                    first.Stop();
                }
            }

            // A second service domain on the same dir, started after the first one has stopped.
            ServiceHost second = StartService();
            try
            {
                // the folder limit is never below 4 GB
                Assert.Equal(new[] { "N_SERIES 127.0.0.1:" + httpPort + " Gate " + recDir + " " + (4L << 30) }, second.Configurations());
                // RestartAt returns MinValue for a disabled day, so this also shows that day 3
                // stayed enabled.
                Assert.Equal(new TimeSpan(4, 30, 0), second.RestartAt(3));
                Assert.True(Directory.Exists(recDir));
            }
            finally
            {
                second.Stop();
            }
        }

        [Fact]
        public void APermanentlyRecordedCameraLeavesAFileWithFramesInItsFolderAndItsRowInTheVideoIndex()
        {
            string recDir = Path.Combine(dir, "rec");
            WhileRecording(recDir, service =>
            {
                // Waits until a file passes 8192 bytes, so it holds frames and not only headers.
                WaitForAFileWithFrames(recDir);
                // Every check below runs after the stop. The index row's FILESIZE is expected to
                // equal the size of the file on disk at that point.
                service.StopAllRecord();

                // Single: permanent recording left exactly one file in the whole folder tree.
                string file = Directory.GetFiles(recDir, "*", SearchOption.AllDirectories).Single();
                Assert.True(new FileInfo(file).Length > 8192);
                DataRow row = service.GetVideoArchive().Rows.Cast<DataRow>().Single();
                // The row's DESTINATION and FILENAME joined together must give the full path of
                // that one file.
                Assert.Equal(file, Path.Combine((string)row["DESTINATION"], (string)row["FILENAME"]));
                Assert.Equal(new FileInfo(file).Length, Convert.ToInt64(row["FILESIZE"]));
                Assert.Equal("127.0.0.1", row["DEVICEIP"]);
                // the archive's cameras by the group they are stored in
                Assert.Equal(new[] { "127.0.0.1" }, service.GetCameraListFromVideoArchive("Gate").Rows.Cast<DataRow>().Select(r => (string)r["DEVICEIP"]));
                // Asking for a group the camera is not in returns no rows.
                Assert.Empty(service.GetCameraListFromVideoArchive("Hall").Rows);
                // the camera's dates, as the client's Files tab reads them
                DataTable dates = service.GetDateListForCameraFromVideoArchive(service.GetConfiguration().Single().Device);
                // A single date row, today's, because the only recording ran just now.
                Assert.Equal(DateTime.Today, Convert.ToDateTime(dates.Rows.Cast<DataRow>().Single()["ARCHDATE"]).Date);
            });
        }

        [Fact]
        public void ASaveWhileRecordingLeavesTheCameraRecording()
        {
            WhileRecording(Path.Combine(dir, "rec"), service =>
            {
                // the client's "Set": the record server is made anew and recording starts again
                service.SetAppSettings(service.GetAppSettings());

                // Polls every 200 ms for up to 20 s until some camera records again after the
                // save.
                DateTime deadline = DateTime.Now.AddSeconds(20);
                while (DateTime.Now < deadline && !service.GetRuntimeStatus().Any(s => s.bRecord))
                    System.Threading.Thread.Sleep(200);
                Assert.True(service.GetStatus());
                // Exactly one camera is configured, and it is recording.
                Assert.True(service.GetRuntimeStatus().Single().bRecord);
                service.StopAllRecord();
            });
        }

        // A recorder channel the service cannot record (its driver makes no recorder) fails to restore alone: the save goes
        // through and the camera beside it records on.
        [Fact]
        public void ADeviceThatFailsToRestoreLeavesTheOthersRecording()
        {
            using (var bdr = new BDRDevice.BdrRecorder("Admin", "123456"))
                WhileRecording(Path.Combine(dir, "rec"), service =>
                {
                    // a channel of the recorder as the client's add by address hands it over
                    Configuration recorder = new Configuration(service.CreateDevice(new ConString { ip = "127.0.0.1", port = (ushort)bdr.HttpPort,
                        HttpPort = (ushort)bdr.HttpPort, login = "Admin", password = "123456" }).GetCopyForChannel(1), "Gate");
                    recorder.targets.Add(new RecordDirectory(Path.Combine(dir, "recR"), "", "", 10, "", false, false, false, false, 0, 1L << 30));
                    // The recorder's channel 1, built from CreateDevice and GetCopyForChannel(1),
                    // is saved after the running camera. The list becomes [N-series camera,
                    // recorder channel].
                    service.SetAppSettings(service.GetAppSettings(), service.GetConfiguration().Concat(new[] { recorder }).ToList());

                    DateTime deadline = DateTime.Now.AddSeconds(20);
                    while (DateTime.Now < deadline && !service.GetRuntimeStatus().Any(s => s.bRecord))
                        System.Threading.Thread.Sleep(200);
                    // The status list follows the saved order: the first camera records and the
                    // recorder channel does not.
                    Assert.Equal(new[] { true, false }, service.GetRuntimeStatus().Select(s => s.bRecord));
                    service.StopAllRecord();
                });
        }

        // Waits at most 20 s for a file in recDir whose headers and first frames pass the 4 KB the AVI writer keeps before its frames.
        private static void WaitForAFileWithFrames(string recDir)
        {
            DateTime deadline = DateTime.Now.AddSeconds(20);
            // Files in any subfolder count. After 20 s the loop returns even when no file
            // qualifies, so the caller's own checks then fail.
            while (DateTime.Now < deadline && !Directory.EnumerateFiles(recDir, "*", SearchOption.AllDirectories).Any(f => new FileInfo(f).Length > 8192))
                System.Threading.Thread.Sleep(200);
        }

        // A simulated B-series camera with a free data port below 32768 (the file index keeps the port of a record folder as an Int16).
        private static BSeriesDevice.BSeriesCamera NewBSeriesDevice()
        {
            // Tries 19050, 19051 and so on until the constructor no longer throws SocketException.
            // Any other exception ends the loop.
            for (int port = 19050; ; port++)
                try { return new BSeriesDevice.BSeriesCamera(dataPort: port); } catch (SocketException) { }
        }

        /// <summary>
        /// Uses the simulator's data port as the address port, and its web server's port as the
        /// HTTP port.
        /// </summary>
        private static ConString Address(BSeriesDevice.BSeriesCamera device)
        {
            return new ConString { ip = "127.0.0.1", port = (ushort)device.DataPort, HttpPort = (ushort)device.Web.HttpPort, login = "admin", password = "admin" };
        }

        // A simulated N-series camera on permanent recording into recDir, as the client adds it, with the video index
        // on a test SQL Server (TdsServer); job gets the service while it records.
        private void WhileRecording(string recDir, Action<IControlInterface> job)
        {
            // The address port and HttpPort are both the simulator's HTTP port; RTSP is given its
            // own port.
            using (var device = new NSeriesDevice.NSeriesDevice("admin", "pw"))
                WhileRecording(CamType.N_SERIES, new ConString { ip = "127.0.0.1", port = (ushort)device.HttpPort, HttpPort = (ushort)device.HttpPort,
                    RtspPort = (ushort)device.RtspPort, login = "admin", password = "pw", ProfileKey = "0" },
                    new RecordDirectory(recDir, "", "", 10, "gate", false, false, false, false, 0, 1L << 30), job);
        }

        // The camera of that type at conString recording into target.
        private void WhileRecording(CamType type, ConString conString, RecordDirectory target, Action<IControlInterface> job)
        {
            // Starts the TDS server and a service using it. It saves a single-camera configuration
            // in group Gate with the current app settings, starts all recording and hands the
            // service to job. The finally disables the client context and stops the service before
            // the using block disposes the TDS server.
            using (var sql = new MSSQLServer.TdsServer(null, "sa", "pw"))
            {
                sql.Start();
                ServiceHost host = StartService("127.0.0.1," + sql.Port);
                try
                {
                    IControlInterface service = RecordServiceContext.ServiceInterface;
                    Configuration configuration = new Configuration(Peldatro.CamManager.CamManager.CreateCam(type, conString), "Gate");
                    configuration.targets.Add(target);
                    // The settings go back as the service sent them; only the camera list is new.
                    service.SetAppSettings(service.GetAppSettings(), new List<Configuration> { configuration });
                    service.StartAllRecord();
                    job(service);
                }
                finally
                {
                    // Runs even when job throws, so the service domain has stopped before the
                    // index server it writes to is disposed.
                    RecordServiceContext.Disable();
                    host.Stop();
                }
            }
        }

        [Theory]
        [InlineData("Motion:Level=80;Triggered=1", true, false)]
        [InlineData("IO:Status=1;", false, true)]
        public void AMotionOrInputAlarmOfABDSeriesCameraStartsTheRecordingOfTheFolderWithThatRule(string eventLine, bool bRMD, bool bRAI)
        {
            using (var device = new BDSeriesDevice.BdCamera("admin", "admin"))
                WhileRecording(CamType.BD_SERIES, new ConString { ip = "127.0.0.1", port = (ushort)device.HttpPort, HttpPort = (ushort)device.HttpPort, login = "admin", password = "admin" },
                    new RecordDirectory(Path.Combine(dir, "rec"), "", "", 10, "", bRMD, bRAI, false, false, 0, 1L << 30), service =>
                {
                    // Waits up to 10 s (100 × 100 ms) until the simulator counts a monitor, so the
                    // event is sent only once something is listening.
                    for (int i = 0; i < 100 && device.MonitorCount == 0; i++)
                        System.Threading.Thread.Sleep(100);
                    // The folder has only the motion rule or only the input rule set, so nothing
                    // records before the event.
                    Assert.False(service.GetRuntimeStatus().Single().bRecord);
                    // Each InlineData pairs an event line with the rule it must trigger: the
                    // Motion line with bRMD and the IO line with bRAI.
                    device.SendEvent(eventLine);
                    DateTime deadline = DateTime.Now.AddSeconds(10);
                    while (DateTime.Now < deadline && !service.GetRuntimeStatus().Single().bRecord)
                        System.Threading.Thread.Sleep(200);
                    Assert.True(service.GetRuntimeStatus().Single().bRecord);
                    service.StopAllRecord();
                });
        }

        [Fact]
        public void TwoMotionAlarmsOfABSeriesCameraInARowEachStartTheRecordingOfTheFolderWithTheMotionRule()
        {
            using (var device = NewBSeriesDevice())
                WhileRecording(CamType.NORMAL, Address(device), new RecordDirectory(Path.Combine(dir, "rec"), "", "", 10, "", true, false, false, false, 0, 1L << 30), service =>
                {
                    for (int i = 0; i < 100 && device.Watchers == 0; i++)
                        System.Threading.Thread.Sleep(100);
                    // Two rounds of on then off show that a second alarm starts recording again
                    // after the first has ended.
                    for (int alarm = 0; alarm < 2; alarm++)
                    {
                        // the alarm on, then off: the recording stops after the post-buffer
                        foreach (bool motion in new[] { true, false })
                        {
                            device.SetAlarm(motion, false);
                            // Up to 30 s per step, to leave time for the post-buffer to run out
                            // before recording stops.
                            DateTime deadline = DateTime.Now.AddSeconds(30);
                            while (DateTime.Now < deadline && service.GetRuntimeStatus().Single().bRecord != motion)
                                System.Threading.Thread.Sleep(200);
                            Assert.Equal(motion, service.GetRuntimeStatus().Single().bRecord);
                        }
                    }
                    service.StopAllRecord();
                });
        }

        [Fact]
        public void ABSeriesCameraRecordedPermanentlyWithTheDefaultContainerLeavesAFileThePlayerDecodes()
        {
            string recDir = Path.Combine(dir, "rec");
            using (var device = NewBSeriesDevice())
            {
                // the container a new camera's configuration has
                WhileRecording(CamType.NORMAL, Address(device), new RecordDirectory(recDir, "", "", 10, "", false, false, false, false, 0, 1L << 30), service =>
                {
                    WaitForAFileWithFrames(recDir);
                    service.StopAllRecord();
                });

                // the file player (FilePlayerEx) on the record folder
                RecordStorageSettings settings = new RecordStorageSettings();
                // The player's storage knows only recDir, with file-system registration and no
                // automatic cleaning.
                settings.FileRegistrationType = FileRegistrationType.FILE_SYSTEM;
                settings.DirectoriesSettings.Rows.Add(recDir, "", "", AutoCleanType.noAutoClean.ToString(), 0L);
                using (var storage = new Peldatro.RecordStorage.RecordStorage(settings))
                using (var source = new SourceStream { RecordStorage = storage })
                using (var form = new Form { ShowInTaskbar = false })
                {
                    source.LoadFileList("127.0.0.1", 0, new TimeSpanBound(DateTime.Today, DateTime.Today.AddDays(1)), (ushort)device.DataPort);
                    // Shown so that the form's handle is a live window the player can present
                    // frames into.
                    form.Show();
                    using (var player = new FramePresentController(form.Handle, 0) { SourceStream = source, IsAudioOn = true })
                    {
                        int presented = 0;
                        player.NextFramePresent += frame => presented++;
                        // Plays from the earliest loaded time, over the whole span that was
                        // loaded.
                        player.SetPresentTime(source.LowTimeBound, new TimeSpanBound(source.LowTimeBound, source.HighTimeBound), true);
                        player.Start();
                        // Keeps the shown form's messages flowing with Application.DoEvents for up
                        // to 10 s, until the first frame is presented.
                        for (DateTime end = DateTime.Now.AddSeconds(10); presented == 0 && DateTime.Now < end; System.Threading.Thread.Sleep(10))
                            Application.DoEvents();
                        // The picture the player decoded has the simulator's frame size.
                        using (Bitmap picture = player.GetPicture())
                            Assert.Equal(new Size(BSeriesDevice.BSeriesCamera.Width, BSeriesDevice.BSeriesCamera.Height), picture.Size);
                    }

                    // its sound as the file player plays it: the camera's G.711 tone decoded to 16-bit PCM
                    source.GetNearIntraFrame(source.LowTimeBound);
                    // After seeking to the key frame nearest the start, reads the next audio frame
                    // from there.
                    Peldatro.RecordFileStream.RawFrame sound = source.GetNextFrame(Peldatro.CameraStream.FrameType.Audio);
                    Assert.NotNull(sound);
                    byte[] pcm = new byte[sound.Frame_Length];
                    // A frame keeps its bytes either in unmanaged memory or in a managed array;
                    // either way they are copied into pcm.
                    if (sound.Frame_Ptr != IntPtr.Zero)
                        System.Runtime.InteropServices.Marshal.Copy(sound.ContentPtr, pcm, 0, pcm.Length);
                    else
                        Buffer.BlockCopy(sound.Content, 0, pcm, 0, pcm.Length);
                    // Reads pcm as 16-bit samples, so 1000 bytes give 500 samples. At least one
                    // sample with a magnitude above 1000 means a tone was decoded and not silence.
                    Assert.Contains(Enumerable.Range(0, pcm.Length / 2).Select(i => BitConverter.ToInt16(pcm, i * 2)), sample => Math.Abs(sample) > 1000);
                }
            }
        }

        // the client's Archive tab lists a camera's dates from this: one row a day, in order
        [Fact]
        public void TheArchiveDatesOfACameraAreOneRowADay()
        {
            using (var sql = new MSSQLServer.TdsServer(null, "sa", "pw"))
            {
                sql.Start();
                // Written to the settings in dir, set by the constructor, before RecordServer is
                // built.
                Env.WriteAppSettings("dbServer", "127.0.0.1," + sql.Port);
                Env.WriteAppSettings("dbLogin", "sa");
                Env.WriteAppSettings("dbPass", "pw");
                RecordServer server = new RecordServer();
                DBManager.DBManager db = new DBManager.DBManager("127.0.0.1," + sql.Port, "sa", "pw");
                try
                {
                    // Connects, switches to the database RecordSettingsConstants.SQLDBName and
                    // reconnects, so the inserts land where RecordServer queries.
                    db.MSSQL_Connect();
                    db.SQLDataBase = RecordSettingsConstants.SQLDBName;
                    db.MSSQL_Reconnect();
                    DateTime day = new DateTime(2024, 5, 14);
                    // Three files inserted out of order: 11:00 and 10:00 on one day, then 09:00 on
                    // the next.
                    foreach (DateTime start in new[] { day.AddHours(11), day.AddHours(10), day.AddDays(1).AddHours(9) })
                        db.MSSQL_QuerryExecuteVoidWithConnect("insert into VideoArchive (TIMETAG, DESTINATION, FILENAME, FILESIZE, DEVICEIP, CHANNEL) values(?,?,?,?,?,?)",
                            new object[] { start, "/rec", start.Hour + ".avi", 1000, "10.0.0.1", 0 });

                    DataTable dates = server.GetDateListForCameraFromVideoArchive(new NSeries.Camera { conString = new ConString { ip = "10.0.0.1", port = 80 } });
                    // Two rows and not three, earliest first: the first day's two files give a
                    // single date at midnight.
                    Assert.Equal(new[] { day, day.AddDays(1) }, dates.Rows.Cast<DataRow>().Select(r => Convert.ToDateTime(r["ARCHDATE"])));
                }
                finally
                {
                    db.Dispose();
                    server.Dispose();
                }
            }
        }

        [Fact]
        public void TheConnectionCheckNamesWhatDoesNotAnswer()
        {
            BRService service = new BRService();
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // A port that accepts connections while the listener stays open, unlike the one
                // ClosedPort returns.
                ushort open = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;

                // No address at all is reported as an error.
                Assert.Equal(UserMessageType.Error, service.CheckConnectionString(null).messageType);
                // The HTTP port answers but the data port refuses, which gives a warning.
                Assert.Equal(UserMessageType.Warning,
                    service.CheckConnectionString(new ConString { ip = "127.0.0.1", HttpPort = open, port = (ushort)ClosedPort() }).messageType);
                // Both ports answer: an Info message with empty text.
                UserMessage answer = service.CheckConnectionString(new ConString { ip = "127.0.0.1", HttpPort = open, port = open });
                Assert.Equal(UserMessageType.Info, answer.messageType);
                Assert.Equal("", answer.text);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void TheUserMessageQueueKeepsTheNewest51()
        {
            // The message stack is static, so whatever earlier tests left is drained first.
            while (UserMessageStack.GetNextMessage() != null) { }
            // 60 messages go in; the 9 oldest (m0 to m8) are dropped, and m9 to m59 come out
            // oldest first.
            for (int i = 0; i < 60; i++)
                UserMessageStack.AddMessage(new ConString(), "m" + i, UserMessageType.Info);

            List<string> texts = new List<string>();
            for (UserMessage message = UserMessageStack.GetNextMessage(); message != null; message = UserMessageStack.GetNextMessage())
                texts.Add(message.text);

            Assert.Equal(51, texts.Count);
            Assert.Equal("m9", texts[0]);
            Assert.Equal("m59", texts[50]);
        }

        [Fact]
        public void TheKeyFromTheClientIsWhereTheLicenceCheckReadsIt()
        {
            // The static path is saved here and put back in the finally, so later tests see it
            // unchanged.
            string keyFile = Peldatro.XFire.XFire.KeyFile;
            Peldatro.XFire.XFire.KeyFile = Path.Combine(dir, "Peldatro.key");
            Directory.CreateDirectory(dir);
            try
            {
                BRService service = new BRService();
                // With no file at the path yet, the licence check throws.
                Assert.Throws<Peldatro.XFire.KeyFileNotFoundException>(() => service.GetAvalCamNum());

                byte[] key = { 1, 2, 3, 4 };
                // The key arrives in three calls: 0 with no data, 1 with the four bytes, 2 with no
                // data. Afterwards the file holds exactly those four bytes.
                service.WriteKeyFile(0, null, 0);
                service.WriteKeyFile(1, key, key.Length);
                service.WriteKeyFile(2, null, 0);
                Assert.Equal(key, File.ReadAllBytes(Peldatro.XFire.XFire.KeyFile));
            }
            finally
            {
                Peldatro.XFire.XFire.KeyFile = keyFile;
            }
        }

        [Fact]
        public void TheInstallerRegistersTheNameTheClientLooksFor()
        {
            // There is exactly one ServiceInstaller, and it registers the name the client uses.
            using (ProjectInstaller installer = new ProjectInstaller())
                Assert.Equal(Items.RecordServiceName, installer.Installers.OfType<ServiceInstaller>().Single().ServiceName);
        }
    }
}
