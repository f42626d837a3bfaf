/*
 * Tests the frame-based player stack: SourceStream reading recorded files through RecordStorage,
 * FramePresentController pacing and seeking, and FramePresentControllerPool coordinating players.
 * It also covers the month-grid form with its archive tree and the export dialogs. Record writes
 * AVIs made of one embedded red H.264 key frame at 25 fps into a camera folder under a per-test
 * rec root, stamping the last write time at the end of the last frame. Storage, Source, Panel and
 * Controller build objects on top of that, each passed through Keep so Dispose releases them in
 * reverse order. Pump runs the message loop while waiting, because players and dialogs report
 * through window messages. The last test records from a camera with sound and plays the recording
 * back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Peldatro.AVIWrapper;
using Peldatro.CameraStream;
using Peldatro.FilePlayerEx;
using Peldatro.RecordFileStream;
using Peldatro.RecordStorage;
using VideoSource;
using VisualComponents;
using Xunit;
using Env = Peldatro.ApplicationEnviroment.ApplicationEnviroment;

namespace Peldatro.Tests
{
    // the player's settings and the record folders live in the settings file (ApplicationEnviroment.SettingsPath)
    [Collection("SettingsPath")]
    public class FilePlayerExTests : IDisposable
    {
        // One red 64x48 H.264 baseline IDR frame (SPS, PPS, slice), Annex B.
        private static readonly byte[] RedKeyFrame = Convert.FromBase64String(
            "AAAAAWdCwArcR7ARAAADAAEAAAMAMg8SJ4AAAAABaM4PLIAAAAFliIQEvEYoAAqLxwABKNjgAC+tJycnXXXXXXXXgA==");
        /// <summary>
        /// A fixed day keeps folder names and tree intervals independent of the clock.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 5, 14);
        /// <summary>
        /// Record builds its folder name from this camera's address and port, so sources loaded for
        /// this camera find the files.
        /// </summary>
        private static readonly ConString Camera = new ConString { ip = "10.0.0.1", port = 8000, channel = 0 };

        private readonly string dir = Path.Combine(Path.GetTempPath(), "peldatro-fpx-" + Guid.NewGuid().ToString("N"));
        private readonly string rec;
        private readonly List<IDisposable> disposables = new List<IDisposable>();

        public FilePlayerExTests()
        {
            Env.SettingsPath = dir;
            rec = Path.Combine(dir, "rec");
            Directory.CreateDirectory(rec);
        }

        public void Dispose()
        {
            // Reversed so objects made later, such as players and their panels, are disposed
            // before the storage and sources they were built on.
            disposables.Reverse();
            disposables.ForEach(d => d.Dispose());
            try { Directory.Delete(dir, true); } catch { }
        }

        private T Keep<T>(T disposable) where T : IDisposable
        {
            disposables.Add(disposable);
            return disposable;
        }

        // <rec>/<day>/10.0.0.1(8000)_Hall/1-CAM1/<HH-mm-ss>_0.avi: the red key frame at 25 fps, written until its last frame
        private void Record(DateTime start, int frames)
        {
            // The camera folder is the address with the port in parentheses, followed by a channel
            // folder.
            string folder = Path.Combine(rec, start.ToString("yyyy-MM-dd"), "10.0.0.1(8000)_Hall", "1-CAM1");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, start.ToString("HH-mm-ss") + "_0.avi");
            AviFileManager avi = new AviFileManager(file, false);
            VideoStream video = avi.AddVideoStream(false, 25, 64 * 48 * 4, 64, 48, PixelFormat.Format32bppArgb, ToolsClass.MmioStringToFOURCC("H264"), 0);
            for (int i = 0; i < frames; i++)
                video.AddFrame(RedKeyFrame, RedKeyFrame.Length, true, 1);
            avi.Close();
            // Each frame lasts 40 ms: 25 frames stamp start + 1 s, and 50 frames stamp start + 2
            // s. Several tests compare interval ends with this stamp.
            File.SetLastWriteTime(file, start.AddMilliseconds(40 * frames));
        }

        private RecordStorage.RecordStorage Storage()
        {
            RecordStorageSettings settings = new RecordStorageSettings();
            settings.FileRegistrationType = FileRegistrationType.FILE_SYSTEM;
            // A single root with no automatic cleaning.
            settings.DirectoriesSettings.Rows.Add(rec, "", "", AutoCleanType.noAutoClean.ToString(), 0L);
            return Keep(new RecordStorage.RecordStorage(settings));
        }

        private SourceStream Source()
        {
            SourceStream source = Keep(new SourceStream());
            source.RecordStorage = Storage();
            // Loads this camera's files on channel 0 for the whole test day.
            source.LoadFileList(Camera.ip, 0, new TimeSpanBound(Day, Day.AddDays(1)), Camera.port);
            return source;
        }

        // a video panel on a shown form, as the players need one
        private IntPtr Panel()
        {
            Form form = Keep(new Form { ShowInTaskbar = false });
            // The panel's handle exists once the form is shown; the form is kept so Dispose closes
            // it.
            Panel panel = new Panel { Dock = DockStyle.Fill };
            form.Controls.Add(panel);
            form.Show();
            return panel.Handle;
        }

        private FramePresentController Controller()
        {
            SourceStream source = Source();
            FramePresentController controller = Keep(new FramePresentController(Panel(), 0));
            controller.SourceStream = source;
            return controller;
        }

        /// <summary>
        /// Pumps window messages every 10 ms until the condition holds or the time runs out.
        /// Returns the condition as checked at the end.
        /// </summary>
        private static bool Pump(Func<bool> done, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }

        /// <summary>
        /// Formats a tree node's TimeSpanBound tag as "HH:mm:ss-HH:mm:ss".
        /// </summary>
        private static string Interval(TreeNode node)
        {
            TimeSpanBound bounds = (TimeSpanBound)node.Tag;
            return bounds.lowBound.ToString("HH:mm:ss") + "-" + bounds.highBound.ToString("HH:mm:ss");
        }

        /// <summary>
        /// The month grid's channel tree.
        /// </summary>
        private TreeView OpenGrid()
        {
            // Files at 10:12:00 (1 s), 10:29:59 (2 s, ending 10:30:01) and 11:50:00 (1 s), plus
            // one file two days later at 09:00.
            Record(Day.AddHours(10).AddMinutes(12), 25);
            Record(Day.AddHours(10).AddMinutes(29).AddSeconds(59), 50);
            Record(Day.AddHours(11).AddMinutes(50), 25);
            Record(Day.AddDays(2).AddHours(9), 25);

            RecordStorage.RecordStorage storage = Storage();
            MonthGridPlayerForm grid = Keep(new MonthGridPlayerForm());
            grid.PlayFiles(storage);
            Application.DoEvents();
            return (TreeView)grid.Controls.Find("tvDeviceList", true)[0];
        }

        [Fact]
        public void MonthGridListsTheChannelsDaysAndHalfHourIntervalsOfTheRecordFolders()
        {
            TreeNode channel = OpenGrid().Nodes.Cast<TreeNode>().Single();
            Assert.Equal("10.0.0.1", channel.Text);
            channel.Expand();
            TreeNode month = channel.Nodes.Cast<TreeNode>().Single();
            Assert.Equal(new[] { Day, Day.AddDays(2) }, month.Nodes.Cast<TreeNode>().Select(n => (DateTime)n.Tag).OrderBy(d => d));

            // files closer than a half-hour unit run on; the run is cut at the half-hour marks
            TreeNode day = month.Nodes.Cast<TreeNode>().Single(n => (DateTime)n.Tag == Day);
            // The first two files merge into one run, but the run is cut at 10:30, giving
            // 10:12:00–10:30:00 and 10:30:00–10:30:01. The file at 11:50 is far enough away to
            // stand alone.
            Assert.Equal(new[] { "10:12:00-10:30:00", "10:30:00-10:30:01", "11:50:00-11:50:01" }, day.Nodes.Cast<TreeNode>().Select(Interval));
        }

        [Fact]
        public void MonthGridListsTheSameMonthOfTwoYearsApart()
        {
            Record(Day.AddHours(10), 25);
            // One file on the test day and one on the same day a year earlier. They must give two
            // month nodes, each holding one day node whose tag equals the month node's tag.
            Record(Day.AddYears(-1).AddHours(10), 25);
            MonthGridPlayerForm grid = Keep(new MonthGridPlayerForm());
            grid.PlayFiles(Storage());
            Application.DoEvents();
            TreeNode channel = ((TreeView)grid.Controls.Find("tvDeviceList", true)[0]).Nodes[0];
            channel.Expand();

            Assert.Equal(new[] { Day.AddYears(-1), Day }, channel.Nodes.Cast<TreeNode>().Select(n => (DateTime)n.Tag).OrderBy(d => d));
            Assert.All(channel.Nodes.Cast<TreeNode>(), month => Assert.Equal((DateTime)month.Tag, (DateTime)month.Nodes.Cast<TreeNode>().Single().Tag));
        }

        [Fact]
        public void MonthGridOfAStorageWithoutRecordsSaysSo()
        {
            MonthGridPlayerForm grid = Keep(new MonthGridPlayerForm());
            grid.PlayFiles(Storage());

            Assert.Empty(((TreeView)grid.Controls.Find("tvDeviceList", true)[0]).Nodes);
            // With no records the tree stays empty and the time label shows some text.
            Assert.NotEqual("", grid.Controls.Find("lblCurrentTime", true)[0].Text);
        }

        /// <summary>
        /// The month grid with a file of frames recorded from 10:00, opened as the client's Files
        /// tab opens a file.
        /// </summary>
        private MonthGridPlayerForm PlayRecordedFile(int frames, out string file)
        {
            Record(Day.AddHours(10), frames);
            file = Directory.GetFiles(rec, "*.avi", SearchOption.AllDirectories).Single();
            // the name the 018 recorder gives (FrameStream.ParseFileName reads no other); the
            // move, as the recording's last write, leaves Mono's creation time at the present
            File.Move(file, file = file.Replace("_0.avi", ".avi"));
            MonthGridPlayerForm grid = Keep(new MonthGridPlayerForm());
            // Opened from a list of file paths instead of from a storage.
            grid.PlayFiles(new List<string> { file });
            return grid;
        }

        [Fact]
        public void AFileFromTheArchiveTreeOpensInTheGridAtItsTimes()
        {
            MonthGridPlayerForm grid = PlayRecordedFile(30, out string file);

            // The node path is channel, then month, then the single day.
            TreeNode day = ((TreeView)grid.Controls.Find("tvDeviceList", true)[0]).Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Single();
            Assert.Equal(Day, day.Tag);
            // to the millisecond (10:00:01.200)
            Assert.Equal(File.GetLastWriteTime(file), ((TimeSpanBound)day.Nodes.Cast<TreeNode>().Single().Tag).highBound);
        }

        [Fact]
        public void SelectedIntervalPlaysToItsEndAndTheNextIntervalFollows()
        {
            TreeView tree = OpenGrid();
            TreeNode channel = tree.Nodes[0];
            channel.Expand();
            TreeNode day = channel.Nodes[0].Nodes.Cast<TreeNode>().Single(n => (DateTime)n.Tag == Day);

            // Selecting the first interval starts playback. The test waits up to 20 s for the
            // selection to move on to the third interval, which means the second one played
            // through.
            tree.SelectedNode = day.Nodes[0];

            Assert.True(Pump(() => tree.SelectedNode == day.Nodes[2], 20));
        }

        [Fact]
        public void FramesArePacedByTheirTimesDividedByThePlayRate()
        {
            Record(Day.AddHours(10), 50);
            FramePresentController controller = Controller();
            AutoResetEvent end = new AutoResetEvent(false);
            // Fires when playback reaches the high bound of the present interval. The handler only
            // signals the waiting test.
            controller.HighBoundAutoPresentReached += () => { end.Set(); return true; };
            TimeSpanBound twoSeconds = new TimeSpanBound(Day.AddHours(10), Day.AddHours(10).AddSeconds(2));

            // Sets the rate, seeks to the interval start and times the run to the bound. The 2 s
            // interval must take 1.5–4 s at rate 1, and 0.2–1.2 s at rate 4 (0.5 s nominal).
            Func<double, double> play = rate =>
            {
                controller.PlayRate = rate;
                controller.SetPresentTime(twoSeconds.lowBound, twoSeconds, true);
                end.Reset();
                Stopwatch watch = Stopwatch.StartNew();
                controller.Start();
                Assert.True(end.WaitOne(10000));
                controller.Pause();
                return watch.Elapsed.TotalSeconds;
            };

            Assert.InRange(play(1), 1.5, 4);
            Assert.InRange(play(4), 0.2, 1.2);
        }

        [Fact]
        public void SeekWhileStoppedCompletesAtOnceAndPlaybackFindsTheFrame()
        {
            Record(Day.AddHours(10), 25);
            FramePresentController controller = Controller();
            List<SetTimeCompleteEventArgs> done = new List<SetTimeCompleteEventArgs>();
            controller.SetTimeComplete += (sender, args) => { lock (done) done.Add(args); };
            // The frame at index 5, at 5 × 40 ms after the start.
            DateTime frame5 = Day.AddHours(10).AddMilliseconds(200);

            controller.SetPresentTime(frame5, new TimeSpanBound(Day.AddHours(10), Day.AddHours(11)), true);
            // A seek while stopped completes at once, with ActualTimePosition set to
            // DateTime.MaxValue. The second completion, after Start, carries both the requested
            // and the found time.
            Assert.Equal(DateTime.MaxValue, done.Single().ActualTimePosition);

            controller.Start();
            Assert.True(Pump(() => { lock (done) return done.Count == 2; }, 10));
            Assert.Equal(frame5, done[1].SetTimePosition);
            Assert.Equal(frame5, done[1].ActualTimePosition);
            // step commands are queued only in a pool
            Assert.Throws<AsynchronousOperationSupportingException>(() => controller.PresentNextAsync());
        }

        [Fact]
        public void PoolReportsAllPlayersInPositionOnceEveryPlayerHasSought()
        {
            Record(Day.AddHours(10), 25);
            RecordStorage.RecordStorage storage = Storage();
            IntPtr panelA = Panel(), panelB = Panel();
            FramePresentControllerPool pool = Keep(new FramePresentControllerPool());
            List<DateTime> inPosition = new List<DateTime>();
            pool.AllPlayersInPosition += (sender, args) => { lock (inPosition) inPosition.Add(args.CurrentTimePosition); };
            TimeSpanBound scope = new TimeSpanBound(Day, Day.AddDays(1));
            // Two players for the same camera on two panels, sharing one storage and scope.
            pool.CreatePlayer(Camera, panelA, storage, scope, null, null, 0);
            pool.CreatePlayer(Camera, panelB, storage, scope, null, null, 0);
            DateTime time = Day.AddHours(10).AddMilliseconds(400);

            pool.SetPresentTime(time);

            Assert.True(Pump(() => { lock (inPosition) return inPosition.Count > 0; }, 5));
            // The extra wait lets any second report arrive, so the test can assert the event fired
            // only once.
            Thread.Sleep(200);
            Assert.Equal(new[] { time }, inPosition);
        }

        [Fact]
        public void PoolSeeksThePlayersCreatedAfterAllWereDeleted()
        {
            Record(Day.AddHours(10), 25);
            RecordStorage.RecordStorage storage = Storage();
            FramePresentControllerPool pool = Keep(new FramePresentControllerPool());
            TimeSpanBound scope = new TimeSpanBound(Day, Day.AddDays(1));
            pool.CreatePlayer(Camera, Panel(), storage, scope, null, null, 0);
            // After DeletePlayers, a new player and a handler added only afterwards must still see
            // the seek reported.
            pool.DeletePlayers();
            List<DateTime> inPosition = new List<DateTime>();
            pool.AllPlayersInPosition += (sender, args) => { lock (inPosition) inPosition.Add(args.CurrentTimePosition); };
            pool.CreatePlayer(Camera, Panel(), storage, scope, null, null, 0);
            DateTime time = Day.AddHours(10).AddMilliseconds(400);

            pool.SetPresentTime(time);

            Assert.True(Pump(() => { lock (inPosition) return inPosition.Contains(time); }, 5));
        }

        /// <summary>
        /// Runs open, which shows the export dialog; once the dialog has drawn its previews, the
        /// span between its fingers is exported as btnExport_Click does once the save dialog gave
        /// the file name. Returns the recorded frames found in the file written.
        /// </summary>
        private int ExportedFrames(Action open)
        {
            string file = Path.Combine(dir, "export.avi");
            // Reads the absolute time of the named private TimeScale field of the export dialog.
            Func<Form, string, DateTime> finger = (form, scale) =>
                ((TimeScale)typeof(ExportForm).GetField(scale, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).CurrentAbsoluteTime;
            // the screen at the middle of a preview panel
            Func<Form, string, Color> preview = (form, panel) =>
            {
                Control control = (Control)typeof(ExportForm).GetField(panel, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                using (Bitmap pixel = new Bitmap(1, 1))
                using (Graphics graphics = Graphics.FromImage(pixel))
                {
                    // Copies one pixel from the screen itself, so the panel has to be shown and
                    // uncovered when this runs.
                    graphics.CopyFromScreen(control.PointToScreen(new Point(control.Width / 2, control.Height / 2)), Point.Empty, pixel.Size);
                    return pixel.GetPixel(0, 0);
                }
            };
            Color[] previews = null;
            ExportProgressForm progress = null;
            Stopwatch watch = Stopwatch.StartNew();
            // Kept so Dispose releases the timer even when the test fails early.
            System.Windows.Forms.Timer timer = Keep(new System.Windows.Forms.Timer { Interval = 100 });
            // the export dialog's own modal loop runs the progress form and its worker's Invokes
            timer.Tick += (sender, args) =>
            {
                ExportForm form = Application.OpenForms.OfType<ExportForm>().FirstOrDefault(f => f.Visible);
                // once the dialog has drawn its previews (the wait cursor is gone)
                if (progress == null && form != null && form.Cursor == Cursors.Default)
                {
                    Keep(form);
                    previews = new[] { preview(form, "begVideoPanel"), preview(form, "endVideoPanel") };
                    // as btnExport_Click does once the save dialog gave the file name
                    progress = Keep(new ExportProgressForm { SourceStream = form.SourceStream, FileFullName = file,
                        TimeSpanBound = new TimeSpanBound(finger(form, "begTimeScale"), finger(form, "endTimeScale")) });
                    progress.Show(form);
                }
                else if (progress != null && progress.IsDisposed || watch.Elapsed.TotalSeconds > 60)
                {
                    timer.Stop();
                    // ends the export dialog, or a message box left in the way
                    Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
                }
            };
            timer.Start();

            // Blocks while the export dialog is modal; the timer above does its work inside that
            // dialog's loop.
            open();

            // If the progress form was never created the value is null and the assert fails.
            Assert.Equal(DialogResult.OK, progress?.DialogResult);
            // both previews show the red frame
            Assert.All(previews, color => Assert.True(color.R > 192 && color.G < 64, color.ToString()));
            // Code page 28591 maps each byte to one character, so searching for the frame's bytes
            // as a string counts its copies in the file. Restarting each search at i + 1 also
            // counts overlapping copies.
            Encoding latin1 = Encoding.GetEncoding(28591);
            string avi = latin1.GetString(File.ReadAllBytes(file)), frame = latin1.GetString(RedKeyFrame);
            int count = 0;
            for (int i = avi.IndexOf(frame, StringComparison.Ordinal); i >= 0; i = avi.IndexOf(frame, i + 1, StringComparison.Ordinal))
                count++;
            return count;
        }

        [Fact]
        public void PoolExportWritesTheRecordedFramesOfTheIntervalFromItsNextWholeSecond()
        {
            DateTime start = Day.AddHours(10);
            // 500 frames at 25 fps make 20 seconds of recording.
            Record(start, 500);
            FramePresentControllerPool pool = Keep(new FramePresentControllerPool());
            int player = pool.CreatePlayer(Camera, Panel(), Storage(), new TimeSpanBound(Day, Day.AddDays(1)), null, null, 0);

            // the dialog starts on the next whole second: the frames from 6.00 s to 12.00 s
            Assert.Equal(151, ExportedFrames(() => pool.Export(player, new TimeSpanBound(start.AddSeconds(5), start.AddSeconds(12)))));
        }

        [Fact]
        public void PlayerOfAFileFromTheArchiveTreeExportsItFromItsNextWholeSecond()
        {
            MonthGridPlayerForm grid = PlayRecordedFile(250, out _);

            // the player's export button: the frames from 1.00 s to the file's end at 10 s
            Assert.Equal(225, ExportedFrames(() => ((Button)grid.Controls.Find("btnSave", true)[0]).PerformClick()));
        }

        [Fact]
        public void ADraviniaFileRecordedFromACameraWithSoundPlaysWithItsSound()
        {
            // a BD camera with a microphone (G.711); its HTTP port names the record folder, which 034 keeps in an Int16
            BDSeriesDevice.BdCamera device = null;
            // Tries ports from 18080 upward until the device starts; a SocketException means the
            // port is taken.
            for (int port = 18080; device == null; port++)
                try { device = new BDSeriesDevice.BdCamera("admin", "admin", port); } catch (SocketException) { }
            ushort httpPort = (ushort)device.HttpPort;
            using (device)
            {
                var camera = CamManager.CamManager.CreateCam(CamType.BD_SERIES, new ConString { ip = "127.0.0.1", port = httpPort, HttpPort = httpPort,
                    RtspPort = (ushort)device.RtspPort, login = "admin", password = "admin", ProfileKey = "0" });
                camera.Connect();
                // as the service does for a camera recorded with its sound
                camera.StartAudio();
                var recorder = camera.GetRecorder();
                camera.GetVideoStream();
                // Opens a file under the rec root in the container format named here.
                var file = recorder.OpenFile(rec, "", Peldatro.Camera.ContainerFormat.Dravinia);
                int written = 0;
                Peldatro.Camera.FrameRecivedHandler write = (sender, frame) =>
                {
                    // Locking on the file keeps writes from overlapping each other and the later
                    // close. Audio frames are counted separately from video frames.
                    lock (file) recorder.WriteFrame(file, frame);
                    if (((BaseFrame)frame).IsAudio) Interlocked.Increment(ref written);
                };
                camera.FrameRecived += write;
                // 2 s of sound (40 ms frames)
                Assert.True(Pump(() => written >= 50, 10));
                camera.FrameRecived -= write;
                lock (file) recorder.CloseFile(file);
                camera.Disconnect();
            }

            SourceStream source = Keep(new SourceStream());
            source.RecordStorage = Storage();
            // Loaded by local address and HTTP port, since the record folder name carries that
            // port.
            source.LoadFileList("127.0.0.1", 0, new TimeSpanBound(DateTime.Today, DateTime.Today.AddDays(1)), httpPort);
            int sounds = 0;
            using (FramePresentController player = new FramePresentController(Panel(), 0) { SourceStream = source, IsAudioOn = true })
            {
                player.NextFramePresent += frame => { if (frame.Type == FrameType.Audio) Interlocked.Increment(ref sounds); };
                // Plays the whole recorded span with audio on. The test passes once one audio
                // frame has been presented.
                player.SetPresentTime(source.LowTimeBound, new TimeSpanBound(source.LowTimeBound, source.HighTimeBound), true);
                player.Start();
                Assert.True(Pump(() => sounds > 0, 10));
            }

            // the camera's tone as the player decodes it for the sound output
            source.GetNearIntraFrame(source.LowTimeBound);
            var pcm = Keep(new FramePresenter(Panel())).DecodeAudioFrame(source.GetNextFrame(FrameType.Audio));
            Assert.Contains(Enumerable.Range(0, pcm.DataSize / 2).Select(i => BitConverter.ToInt16(pcm.Content, i * 2)), sample => Math.Abs(sample) > 1000);
        }
    }
}
