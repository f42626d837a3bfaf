/*
 * Drives the file player's Windows Forms and helper classes against real folders in a per-test
 * temp directory, which is set as the settings path. Record lays out files as
 * root/day/camera/channel/name with back-dated write times. OpenPlayer writes two roots and a
 * 9:00–12:00 interval into the settings and shows the form. Tests reach private controls, fields
 * and handlers by reflection to list, play, pause, seek, stop and chain files, and to save the
 * settings dialog. Other tests check the controller's list ownership, the panel sort order, the
 * time-scale finger's pixel mapping and the archive's time tags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Peldatro.AVIWrapper;
using Peldatro.DirectShowFilterInterfaces;
using Peldatro.FilePlayer;
using Peldatro.RecordStorage;
using VideoSource;
using VisualComponents;
using Xunit;
using Env = Peldatro.ApplicationEnviroment.ApplicationEnviroment;

namespace Peldatro.Tests
{
    // the player reads its root folders and time interval from the settings file (ApplicationEnviroment.SettingsPath)
    [Collection("SettingsPath")]
    public class FilePlayerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets its own folder. The
        /// constructor points the static settings path at that folder, and Dispose deletes it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "peldatro-fp-" + Guid.NewGuid().ToString("N"));

        public FilePlayerTests()
        {
            Env.SettingsPath = dir;
        }

        public void Dispose()
        {
            // Errors while deleting are swallowed so that clean-up cannot fail a test.
            try { Directory.Delete(dir, true); } catch { }
        }

        /// <summary>
        /// Reads a private instance field by name. A wrong name yields a null FieldInfo and then a
        /// NullReferenceException.
        /// </summary>
        private static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        // <root>/<today>/<camera>/<channel>/<name>, made at the given hour (Mono reports the earlier of the change
        // and write times as the creation time, so the hour is set on yesterday; only the time of day counts)
        private string Record(string root, string camera, string channel, string name, int hour, int size = 10)
        {
            string folder = Path.Combine(dir, root, DateTime.Today.ToString("yyyy-MM-dd"), camera, channel);
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name);
            // The default size is 10 bytes; passing 0 makes the empty file the listing test
            // expects to be skipped.
            File.WriteAllBytes(file, new byte[size]);
            File.SetLastWriteTime(file, DateTime.Today.AddDays(-1).AddHours(hour));
            return file;
        }

        private PlayerForm OpenPlayer()
        {
            // Two roots are configured so the player has to merge cameras found in both.
            Env.WriteAppSettings("txtBoxPath", Path.Combine(dir, "recA"));
            Env.WriteAppSettings("txtBoxPath1", Path.Combine(dir, "recB"));
            // only the time of day of the stored interval counts
            Env.WriteAppSettings("begTime", DateTime.Today.AddDays(-3).AddHours(9).ToString());
            Env.WriteAppSettings("endTime", DateTime.Today.AddDays(-3).AddHours(12).ToString());
            PlayerForm form = new PlayerForm();
            form.Show();
            // Processes queued window messages so the form finishes its start-up before the test
            // reads its controls.
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void CamerasOfEveryRootAreMergedAndOnlyFilesOfTheTimeIntervalAreListed()
        {
            // Traced against the 9–12 interval: a.avi at 10 (recA) and b.avi at 11 (recB) are in.
            // early.avi at 8 and late.avi at 13 are out, though cam2 still appears as a camera.
            // empty.avi at 10 has 0 bytes and is left out.
            Record("recA", "cam1", "ch1", "a.avi", 10);
            Record("recB", "cam1", "ch1", "b.avi", 11);
            Record("recA", "cam1", "ch1", "early.avi", 8);
            Record("recB", "cam2", "ch1", "late.avi", 13);
            Record("recB", "cam1", "ch1", "empty.avi", 10, 0);

            using (PlayerForm form = OpenPlayer())
            {
                ComboBox cameras = Field<ComboBox>(form, "cmbCamera");
                // The items are sorted before comparing, so the check does not depend on the order
                // of the roots.
                Assert.Equal(new[] { "cam1", "cam2" }, cameras.Items.Cast<object>().Select(i => i.ToString()).OrderBy(n => n));
                cameras.SelectedIndex = cameras.FindStringExact("cam1");
                Application.DoEvents();
                ListView files = Field<ListView>(form, "listViewFiles");
                Assert.Equal(new[] { "a.avi", "b.avi" }, files.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(n => n));
            }
        }

        [Fact]
        public void FileThatCannotBePlayedLeavesThePlayerStoppedAndTheListUsable()
        {
            Record("recA", "cam1", "ch1", "10-00-00.avi", 10);

            using (PlayerForm form = OpenPlayer())
            {
                ListView files = Field<ListView>(form, "listViewFiles");
                // The double-click handler is invoked directly with the list as sender. The file
                // holds 10 zero bytes, which are not an AVI.
                form.GetType().GetMethod("listViewFiles_DoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form, new object[] { files, EventArgs.Empty });

                // the file is no AVI: the graph is not built, the failure is published
                Assert.Null(Field<FileVideoGraph>(form, "curVideoGraph"));
                // After the failure no graph is kept, and the list stays enabled for another
                // choice.
                Assert.True(files.Enabled);
            }
        }

        [Fact]
        public void RecordedFilePlaysPausesSeeksAndStopsWithTheLengthOfTheFile()
        {
            // an AVI as the recorder writes it: 100 frames at 25 fps
            string file = Record("recA", "cam1", "ch1", "10-00-00.avi", 10);
            AviFileManager avi = new AviFileManager(file, false);
            // 100 frames of 16 zero bytes, each flagged as key, at 25 fps make 4 seconds, hence
            // the expected total time of "00:00:04".
            VideoStream video = avi.AddVideoStream(false, 25, 64 * 48 * 4, 64, 48, PixelFormat.Format32bppArgb, ToolsClass.MmioStringToFOURCC("H264"), 0);
            for (int i = 0; i < 100; i++)
                video.AddFrame(new byte[16], 16, true, 1);
            avi.Close();
            // Closing the AVI rewrites the file, so the back-dated write time is set again
            // afterwards.
            File.SetLastWriteTime(file, DateTime.Today.AddDays(-1).AddHours(10));

            using (PlayerForm form = OpenPlayer())
            {
                ListView files = Field<ListView>(form, "listViewFiles");
                form.GetType().GetMethod("listViewFiles_DoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form, new object[] { files, EventArgs.Empty });
                FileVideoGraph graph = Field<FileVideoGraph>(form, "curVideoGraph");
                Assert.Equal(PlayerStatus.PLAYING, graph.Status);
                Assert.Equal("00:00:04", Field<Label>(form, "lblTotalTime").Text);

                // About 300 ms of playback before the pause, so the paused position must lie
                // between 0.3 and the 4-second end.
                Thread.Sleep(300);
                Field<Button>(form, "btnPause").PerformClick();
                double paused = graph.CurrentTime;
                Assert.InRange(paused, 0.3, 4);
                Thread.Sleep(200);
                // A paused graph must report the same position 200 ms later.
                Assert.Equal(paused, graph.CurrentTime);

                // the slider is in hundredths of a second
                Field<TrackBar>(form, "trckBar").Value = 350;
                // Setting the slider to 350 hundredths seeks the graph to 3.5 s, compared to 3
                // decimal places.
                Assert.Equal(3.5, graph.CurrentTime, 3);
                Field<Button>(form, "btnStart").PerformClick();
                Thread.Sleep(200);
                // After 200 ms of playback from 3.5 s the position must be at least 3.6 and no
                // later than the 4-second end.
                Assert.InRange(graph.CurrentTime, 3.6, 4);

                Field<Button>(form, "btnStop").PerformClick();
                // Stop clears the form's field, while the old graph object still reports STOPPED.
                Assert.Null(Field<FileVideoGraph>(form, "curVideoGraph"));
                Assert.Equal(PlayerStatus.STOPPED, graph.Status);
            }
        }

        [Fact]
        public void NextFileTakesOverOnItsOwnPanelInFrontOfTheFinishedOne()
        {
            foreach (string name in new[] { "10-00-00.avi", "10-30-00.avi" })
            {
                // Two 1-second files (25 frames each) in the same channel, both back-dated to
                // 10:00 so both fall in the interval.
                string file = Record("recA", "cam1", "ch1", name, 10);
                AviFileManager avi = new AviFileManager(file, false);
                VideoStream video = avi.AddVideoStream(false, 25, 64 * 48 * 4, 64, 48, PixelFormat.Format32bppArgb, ToolsClass.MmioStringToFOURCC("H264"), 0);
                for (int i = 0; i < 25; i++)
                    video.AddFrame(new byte[16], 16, true, 1);
                avi.Close();
                File.SetLastWriteTime(file, DateTime.Today.AddDays(-1).AddHours(10));
            }

            using (PlayerForm form = OpenPlayer())
            {
                BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
                ListView files = Field<ListView>(form, "listViewFiles");
                form.GetType().GetMethod("listViewFiles_DoubleClick", flags).Invoke(form, new object[] { files, EventArgs.Empty });
                FileVideoGraph first = Field<FileVideoGraph>(form, "curVideoGraph");
                // as the first file's end does: the next file's graph is built on the other panel, then the first one stops
                form.GetType().GetMethod("InitNextGraph", flags).Invoke(form, null);
                first.Stop();
                // The tick handler is invoked directly instead of waiting for the timer to fire.
                form.GetType().GetMethod("timerNextGraphStart_Tick", flags).Invoke(form, new object[] { Field<System.Windows.Forms.Timer>(form, "timerNextGraphStart"), EventArgs.Empty });

                FileVideoGraph next = Field<FileVideoGraph>(form, "curVideoGraph");
                Assert.NotSame(first, next);
                Assert.Equal(PlayerStatus.PLAYING, next.Status);
                // In Windows Forms the child with the lowest index is frontmost, so `shown` is the
                // panel on top. The new graph must render into that panel's handle.
                VideoPanel shown = new[] { Field<VideoPanel>(form, "videoPanelA"), Field<VideoPanel>(form, "videoPanelB") }.OrderBy(p => form.Controls.GetChildIndex(p)).First();
                Assert.Equal(shown.Handle, next.Handle);
            }
        }

        [Fact]
        public void SettingsDialogSavesTheEditedFoldersWithTheirCleaningAndTheMonitorZeroBased()
        {
            RecordStorageSettings settings = new RecordStorageSettings();
            settings.FileRegistrationType = FileRegistrationType.FILE_SYSTEM;
            // One stored folder with no login, cleaned by keeping 30 days.
            settings.DirectoriesSettings.Rows.Add(Path.Combine(dir, "recA"), "", "", AutoCleanType.savingDays.ToString(), 30);

            using (ApplicationSettingsForm form = new ApplicationSettingsForm { recordStorageSettings = settings, monitorNumber = 1 })
            {
                form.Show();
                // monitorNumber is zero-based but shown one-based: 1 appears as 2 and is saved
                // back as 1.
                Assert.Equal(2, Field<NumericUpDown>(form, "nUpDwMonitorNumber").Value);

                // as after adding, editing or removing a folder
                form.GetType().GetField("isDirectoriesSettingsChanged", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, true);
                form.GetType().GetMethod("btnSave_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });

                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal(1, form.monitorNumber);
            }
            // Saving with the flag set marks the settings as changed and keeps the single folder
            // row with its values.
            Assert.True(settings.IsRegFilesSettingsChanged);
            DataRow folder = settings.DirectoriesSettings.Rows.Cast<DataRow>().Single();
            Assert.Equal(Path.Combine(dir, "recA"), folder["DIR"]);
            Assert.Equal("savingDays", folder["AUTO_CLEAR_TYPE"]);
            // Converted to Int64 so the check holds whatever numeric type the column stores.
            Assert.Equal(30L, Convert.ToInt64(folder["AUTO_CLEAR_PARAMETER"]));
        }

        /// <summary>
        /// The settings dialog on one stored folder (recA, login "user"): its edit button's folder dialog is answered
        /// with the given folder and login, then the dialog is saved. Returns the stored folders' name and login.
        /// </summary>
        private string[] EditFolderAndSave(string folder, string login)
        {
            RecordStorageSettings settings = new RecordStorageSettings();
            settings.FileRegistrationType = FileRegistrationType.FILE_SYSTEM;
            settings.DirectoriesSettings.Rows.Add(Path.Combine(dir, "recA"), "user", "", AutoCleanType.savingDays.ToString(), 30);
            // as read from the settings database
            settings.DirectoriesSettings.AcceptChanges();

            using (ApplicationSettingsForm form = new ApplicationSettingsForm { recordStorageSettings = settings })
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                form.Show();
                // The edit button opens the folder dialog modally and blocks until it closes. This
                // timer ticks inside that dialog's message loop; it fills the dialog in and closes
                // it by setting DialogResult to OK.
                timer.Tick += (sender, args) =>
                {
                    RootFolderDescriptionForm dialog = Application.OpenForms.OfType<RootFolderDescriptionForm>().FirstOrDefault(f => f.Visible);
                    if (dialog == null)
                        return;
                    timer.Stop();
                    dialog.FolderName = folder;
                    dialog.Username = login;
                    dialog.DialogResult = DialogResult.OK;
                };
                timer.Start();
                // the folder clicked in the list, then the edit button
                Field<DataGridView>(form, "rootFolderList").Rows[0].Selected = true;
                form.GetType().GetMethod("btnEdit_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                form.GetType().GetMethod("btnSave_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            }
            // Each stored row is returned as "folder login". The tests expect exactly one row: the
            // edited one, with no stale copy left behind.
            return settings.DirectoriesSettings.Rows.Cast<DataRow>().Select(r => r["DIR"] + " " + r["DIR_LOGIN"]).ToArray();
        }

        [Fact]
        public void SettingsDialogSavesARenamedFolderInPlaceOfTheOldOne()
        {
            // Renaming recA to recB keeps the login and must replace the old row, not add a second
            // one.
            Assert.Equal(new[] { Path.Combine(dir, "recB") + " user" }, EditFolderAndSave(Path.Combine(dir, "recB"), "user"));
        }

        [Fact]
        public void SettingsDialogSavesTheNewLoginOfAFolderKeptUnderItsName()
        {
            // The same folder name with a new login must yield one row carrying that login.
            Assert.Equal(new[] { Path.Combine(dir, "recA") + " admin" }, EditFolderAndSave(Path.Combine(dir, "recA"), "admin"));
        }

        [Fact]
        public void ControllerWorkerHoldsTheListUntilDisposed()
        {
            DateTime start = DateTime.Today.AddHours(10);
            PlaybackFileList list = new PlaybackFileList(1);
            list.AddFile(start, Record("recA", "cam1", "ch1", "10-00-00.avi", 10));
            FilePlayerController controller = new FilePlayerController(new VideoPanel { Name = "videoPanel1" });
            controller.PlaybackFiles = list;
            controller.isSynchronized = false;

            // Init takes the list, so assigning another list afterwards throws
            // PlaybackFileListNotFreeException.
            controller.Init(start);
            Assert.Throws<PlaybackFileListNotFreeException>(() => controller.PlaybackFiles = new PlaybackFileList(1));

            // Dispose closes the controller, frees it and drops its graph. The final assignment of
            // the same list must then succeed without throwing.
            controller.Dispose();
            Assert.True(controller.IsClosed);
            Assert.False(controller.IsOccupied);
            Assert.Null(controller.Graph);
            controller.PlaybackFiles = list;
        }

        [Fact]
        public void ControllersSortByTheNumberAfterThePanelName()
        {
            // Sorting goes by the number after the panel name, so videoPanel10 comes after
            // videoPanel2, which plain string order would not give. A null controller sorts first.
            List<FilePlayerController> pool = new[] { "videoPanel10", "videoPanel2", "videoPanel1" }
                .Select(n => new FilePlayerController(new VideoPanel { Name = n })).ToList();
            pool.Add(null);

            pool.Sort(FilePlayerController.CompareFilePlayerControllerPanel);

            Assert.Equal(new[] { null, "videoPanel1", "videoPanel2", "videoPanel10" }, pool.Select(c => c == null ? null : c.Name));
        }

        [Fact]
        public void TimeScaleFingerMapsItsRightEdgeToTheTimeOfDay()
        {
            // 60 px an hour: the finger's right edge marks the time
            TimeScaleFinger finger = new TimeScaleFinger { Width = 2, IntervalWidth = 60, IntervalMinutes = 60, LeftTimeBound = DateTime.Today };
            List<DateTime> changed = new List<DateTime>();
            finger.CurrentDateTimeChanged += changed.Add;

            Assert.Equal(DateTime.Today.AddHours(2), finger.GetTimeByPos(118));
            Assert.Equal(DateTime.Today, finger.GetTimeByPos(0));
            Assert.Equal(DateTime.Today.AddDays(1).AddSeconds(-1), finger.GetTimeByPos(60 * 24 - 2 - 1));
            Assert.Equal(118, finger.GetPosByTime(DateTime.Today.AddHours(2)));

            DateTime exact = DateTime.Today.AddHours(2).AddSeconds(20);
            // Setting the same time twice raises CurrentDateTimeChanged only once.
            finger.SetCurrentTime(exact);
            finger.SetCurrentTime(exact);
            Assert.Equal(new[] { exact }, changed);
        }

        [Fact]
        public void ArchiveKeepsEachArchiveTypeOfATimeTagOnce()
        {
            ArchiveForDevice archive = new ArchiveForDevice("cam1");
            TimeSpan tag = TimeSpan.FromHours(10);

            // Three files at 10:00 with types 1, 2 and 1: the repeated type 1 from c.avi is not
            // added again. An hour with no tags returns null, not an empty array.
            archive.AddTimeTag(tag, "a.avi", 1);
            archive.AddTimeTag(tag, "b.avi", 2);
            archive.AddTimeTag(tag, "c.avi", 1);

            Assert.Equal(new[] { 1, 2 }, archive.GetArchiveType(tag));
            Assert.Null(archive.GetArchiveType(TimeSpan.FromHours(11)));
        }
    }
}
