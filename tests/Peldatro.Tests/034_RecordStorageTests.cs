/*
 * xUnit tests that drive record storage through its public API, and through reflection into its
 * internal copy helper, its settings form, its synchronization routine and its auto cleaner. Each
 * test gets a fresh temporary folder that is also made the settings path, so settings saved by one
 * storage instance can be read back by a new RecordStorageSettings. The Record helper builds the
 * day, device and camera folder layout that GetFileName produces, and the archive, cleaning and
 * synchronization tests read that layout back. The synchronization test starts an in-process TDS
 * server so that MS SQL registration has a database to write to.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Peldatro.RecordStorage;
using VideoSource;
using Xunit;
using Env = Peldatro.ApplicationEnviroment.ApplicationEnviroment;

namespace Peldatro.Tests
{
    // the folder list and the registration settings live in the settings file (ApplicationEnviroment.SettingsPath)
    [Collection("SettingsPath")]
    public class RecordStorageTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance, so parallel or repeated runs never share record files
        /// or a settings file.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "peldatro-rs-" + Guid.NewGuid().ToString("N"));
        private readonly string rec;

        /// <summary>
        /// The settings path is set before any storage or settings object is built, because those
        /// read and write the settings file there.
        /// </summary>
        public RecordStorageTests()
        {
            Env.SettingsPath = dir;
            rec = Path.Combine(dir, "rec");
            Directory.CreateDirectory(rec);
        }

        /// <summary>
        /// Deletion failures are swallowed, so a file still held open by a storage or cleaner
        /// thread cannot fail an otherwise passing test.
        /// </summary>
        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch { }
        }

        /// <summary>
        /// Builds file-system registration settings with one folder row holding the record folder,
        /// two empty strings, the clean type's name and its parameter.
        /// </summary>
        private RecordStorageSettings FileSystemSettings(AutoCleanType cleanType, long cleanParam)
        {
            RecordStorageSettings settings = new RecordStorageSettings();
            settings.FileRegistrationType = FileRegistrationType.FILE_SYSTEM;
            settings.DirectoriesSettings.Rows.Add(rec, "", "", cleanType.ToString(), cleanParam);
            return settings;
        }

        /// <summary>
        /// Writes a 100-byte file at rec/day/device/camera/file. The device folder is named
        /// "ip(port)_name", and the camera folder "N-CAMN" is numbered one above the zero-based
        /// channel, so "1-CAM1" is channel 0.
        /// </summary>
        private void Record(string day, string device, string camera, string file)
        {
            string path = Path.Combine(rec, day, device, camera);
            Directory.CreateDirectory(path);
            File.WriteAllBytes(Path.Combine(path, file), new byte[100]);
        }

        /// <summary>
        /// The second AddFolder call on the same path replaces the first row rather than adding
        /// another, and its login, clean type and parameter are what is read back from the settings
        /// file.
        /// </summary>
        [Fact]
        public void AddedFolderIsStoredInTheSettingsFileAndAddingItAgainUpdatesIt()
        {
            RecordStorageSettings settings = new RecordStorageSettings();
            settings.FileRegistrationType = FileRegistrationType.FILE_SYSTEM;
            using (RecordStorage.RecordStorage storage = new RecordStorage.RecordStorage(settings))
            {
                storage.AddFolder(rec, "user", "pw", AutoCleanType.savingDays, 30);
                storage.AddFolder(rec, "other", "pw2", AutoCleanType.freeSpace, 1000);
                Assert.Equal(new[] { rec }, storage.GetFolderList());
            }

            // A new settings object loads from the settings file, so this checks what the storage
            // persisted, not the in-memory object.
            RecordStorageSettings read = new RecordStorageSettings();
            DataRow row = read.DirectoriesSettings.Rows.Cast<DataRow>().Single();
            Assert.Equal(rec, row["DIR"]);
            Assert.Equal("other", row["DIR_LOGIN"]);
            Assert.Equal("freeSpace", row["AUTO_CLEAR_TYPE"]);
            Assert.Equal(1000L, Convert.ToInt64(row["AUTO_CLEAR_PARAMETER"]));
            Assert.Equal(FileRegistrationType.FILE_SYSTEM, read.FileRegistrationType);
        }

        [Fact]
        public void AddingAFolderReportsSuccess()
        {
            RecordStorageSettings settings = new RecordStorageSettings();
            settings.FileRegistrationType = FileRegistrationType.FILE_SYSTEM;
            using (RecordStorage.RecordStorage storage = new RecordStorage.RecordStorage(settings))
                Assert.True(storage.AddFolder(rec, "user", "pw", AutoCleanType.savingDays, 30));
        }

        /// <summary>
        /// Days come from the day folder names. Both the default and the "ASC" order list them
        /// oldest first here.
        /// </summary>
        [Fact]
        public void DayListWithoutAnIntervalHasEveryRecordedDay()
        {
            Record("2024-05-14", "10.0.0.1(8000)_Hall", "1-CAM1", "13-45-07_1.avi");
            Record("2024-05-16", "10.0.0.1(8000)_Hall", "1-CAM1", "09-00-00_0.avi");

            DateTime[] days = { new DateTime(2024, 5, 14), new DateTime(2024, 5, 16) };
            using (RecordStorage.RecordStorage storage = new RecordStorage.RecordStorage(FileSystemSettings(AutoCleanType.noAutoClean, 0)))
            {
                Assert.Equal(days, storage.GetVideoArchiveDays().Rows.Cast<DataRow>().Select(r => Convert.ToDateTime(r["DAY"])));
                Assert.Equal(days, storage.GetVideoArchiveDays("ASC").Rows.Cast<DataRow>().Select(r => Convert.ToDateTime(r["DAY"])));
            }
        }

        // A move stopped by the user within a subfolder leaves that folder with the files not yet moved.
        [Fact]
        public void MoveStoppedWithinASubfolderKeepsItsRemainingFiles()
        {
            // Short: a folder path over 46 characters is shortened for display at '\' separators, which Linux paths lack.
            string from = Path.Combine(Path.GetTempPath(), "rs" + Guid.NewGuid().ToString("N").Substring(0, 8)), to = Path.Combine(dir, "to");
            // Two files in one subfolder: stopping on the first progress event lets exactly one
            // move finish, leaving one file on each side.
            Directory.CreateDirectory(Path.Combine(from, "2024-05-14"));
            File.WriteAllBytes(Path.Combine(from, "2024-05-14", "a.avi"), new byte[10]);
            File.WriteAllBytes(Path.Combine(from, "2024-05-14", "b.avi"), new byte[10]);
            Directory.CreateDirectory(to);
            // The helper class is not public, so it is found by name and created with a non-public
            // constructor allowed.
            Type type = typeof(RecordStorageSettings).Assembly.GetType("Peldatro.RecordStorage.HelpFilesOperationsClass");
            object files = Activator.CreateInstance(type, true);
            // The handler sets IsStopCopy on the first progress report, which the copy loop checks
            // before moving the next file.
            type.GetEvent("onOneIterationRecursiveCopy").AddEventHandler(files,
                new Action<string[]>(progress => type.GetProperty("IsStopCopy").SetValue(files, true)));

            try
            {
                // The third argument true makes this a move, so the moved file leaves the source
                // folder.
                type.GetMethod("RecursiveCopy").Invoke(files, new object[] { from, to, true });

                Assert.Single(Directory.GetFiles(Path.Combine(from, "2024-05-14")));
                Assert.Single(Directory.GetFiles(Path.Combine(to, "2024-05-14")));
            }
            finally
            {
                Directory.Delete(from, true);
            }
        }

        // A copy reports its end once: success when it completes, failure when it is stopped at the last file of
        // the last subfolder.
        [Fact]
        public void CopyReportsItsEndOnceAndAFailureWhenStopped()
        {
            Type type = typeof(RecordStorageSettings).Assembly.GetType("Peldatro.RecordStorage.HelpFilesOperationsClass");
            // Run once to completion and once stopped. A single file means the first progress
            // event is already at the last file of the last subfolder.
            foreach (bool stop in new[] { false, true })
            {
                string from = Path.Combine(Path.GetTempPath(), "rs" + Guid.NewGuid().ToString("N").Substring(0, 8));
                Directory.CreateDirectory(Path.Combine(from, "2024-05-14"));
                File.WriteAllBytes(Path.Combine(from, "2024-05-14", "a.avi"), new byte[10]);
                object files = Activator.CreateInstance(type, true);
                var ends = new System.Collections.Generic.List<bool>();
                // Every end report is collected, so the assertion catches both a missing report
                // and a duplicate.
                type.GetEvent("onFinishRecursiveCopy").AddEventHandler(files, new Action<bool>(ends.Add));
                if (stop)
                    type.GetEvent("onOneIterationRecursiveCopy").AddEventHandler(files,
                        new Action<string[]>(progress => type.GetProperty("IsStopCopy").SetValue(files, true)));
                try
                {
                    // The third argument false makes this a copy, into the record folder.
                    type.GetMethod("RecursiveCopy").Invoke(files, new object[] { from, rec, false });
                    // Expects [true] when run to completion and [false] when stopped.
                    Assert.Equal(new[] { !stop }, ends);
                }
                finally
                {
                    Directory.Delete(from, true);
                }
            }
        }

        [Fact]
        public void ArchiveOfTheFoldersListsTheFilesOfOneChannelInTheTimeBounds()
        {
            Record("2024-05-14", "10.0.0.1(8000)_Hall", "1-CAM1", "13-45-07_1.avi");
            Record("2024-05-14", "10.0.0.1(8000)_Hall", "1-CAM1", "notes.txt");
            Record("2024-05-14", "10.0.0.1(8000)_Hall", "2-CAM2", "13-50-00_0.avi");
            Record("2024-05-14", "10.0.0.2(8000)_Yard", "1-CAM1", "14-00-00_0.avi");
            Record("2024-05-16", "10.0.0.1(8000)_Hall", "1-CAM1", "09-00-00_0.avi");

            using (RecordStorage.RecordStorage storage = new RecordStorage.RecordStorage(FileSystemSettings(AutoCleanType.noAutoClean, 0)))
            {
                DataTable archive = storage.GetVideoArchive("", "", "", "10.0.0.1", 0,
                    new TimeSpanBound(new DateTime(2024, 5, 14), new DateTime(2024, 5, 15)), 8000);

                DataRow row = archive.Rows.Cast<DataRow>().Single();
                Assert.Equal("13-45-07_1.avi", row["FILENAME"]);
                // The time tag joins the day folder 2024-05-14 with the name's 13-45-07, and the
                // "_1" after the underscore shows up as MOTIONDETECTION 1.
                Assert.Equal(new DateTime(2024, 5, 14, 13, 45, 7), row["TIMETAG"]);
                Assert.Equal((short)1, row["MOTIONDETECTION"]);
                Assert.Equal((short)0, row["CHANNEL"]);
            }
        }

        [Fact]
        public void CleaningByDaysDeletesOnlyTheOlderRecords()
        {
            // Both file times are set ten days back, beyond the two days kept, while the file in
            // today's folder stays within them.
            Record("2024-05-14", "10.0.0.1(8000)_Hall", "1-CAM1", "13-45-07_1.avi");
            string old = Path.Combine(rec, "2024-05-14", "10.0.0.1(8000)_Hall", "1-CAM1", "13-45-07_1.avi");
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-10));
            File.SetCreationTime(old, DateTime.Now.AddDays(-10));
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            Record(today, "10.0.0.1(8000)_Hall", "1-CAM1", "10-00-00_0.avi");

            using (RecordStorage.RecordStorage storage = new RecordStorage.RecordStorage(FileSystemSettings(AutoCleanType.savingDays, 2)))
            {
                // The cleaner works in the background. The loop waits up to 100 × 100 ms = 10 s
                // for the old file to go, then waits a further 300 ms before the storage is
                // disposed.
                storage.RunAutoCleaners();
                for (int i = 0; i < 100 && File.Exists(old); i++)
                    Thread.Sleep(100);
                Thread.Sleep(300);
            }

            Assert.False(File.Exists(old));
            // The recent file must survive, so the clean deletes by age and does not empty the
            // folder.
            Assert.True(File.Exists(Path.Combine(rec, today, "10.0.0.1(8000)_Hall", "1-CAM1", "10-00-00_0.avi")));
        }

        [Fact]
        public void NewRecordFileIsNamedAfterTheDayDeviceChannelAndInitiator()
        {
            // freeSpace with parameter 0 reserves no space, so GetFileName does not refuse for
            // lack of free space; the last test uses the opposite case.
            using (RecordStorage.RecordStorage storage = new RecordStorage.RecordStorage(FileSystemSettings(AutoCleanType.freeSpace, 0)))
            {
                // Channel 1 gives the folder "2-CAM2", and record type 2 becomes the "_2" suffix
                // after the time of day.
                string name = storage.GetFileName(rec, "Hall", new ConString { ip = "10.0.0.1", port = 8000, channel = 1 },
                    RecordFileExtentionsEnum._avi, (RecordType)2);

                // The separator is a literal backslash on every platform, and rec is regex-escaped
                // because temp paths contain dots and other regex characters.
                Assert.Matches("^" + Regex.Escape(rec + "\\" + DateTime.Now.ToString("yyyy-MM-dd") + "\\10.0.0.1(8000)_Hall\\2-CAM2\\")
                    + @"\d\d-\d\d-\d\d_2\.avi$", name);
            }
        }

        // The record storage form's synchronization (the sync button, SynchronizationForm's Synchronize) registers
        // a recorded file that the video index lacks, under the camera's address and channel of its folders.
        [Fact]
        public void SynchronizationRegistersARecordedFileUnderItsCameraAddressAndChannel()
        {
            // A file under 2-CAM2 that is on disk but not yet in the database index.
            Record("2024-05-14", "10.0.0.1(8000)_Hall", "2-CAM2", "13-45-07_1.avi");
            using (var server = new MSSQLServer.TdsServer(null, "sa", "pw"))
            {
                server.Start();
                RecordStorageSettings settings = FileSystemSettings(AutoCleanType.noAutoClean, 0);
                settings.FileRegistrationType = FileRegistrationType.MS_SQL;
                settings.DbServer = "127.0.0.1," + server.Port;
                settings.DbLogin = "sa";
                settings.DbPass = "pw";
                using (RecordStorage.RecordStorage storage = new RecordStorage.RecordStorage(settings))
                {
                    object form = MainForm(storage);
                    // The form's database manager is private and is fetched by reflection, so the
                    // test and Synchronize share the same connection settings.
                    DBManager.DBManager db = (DBManager.DBManager)form.GetType().GetMethod("GetDBManager", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                    // The folder, login and password arrays each hold one entry for the single
                    // record folder. Invoke copies by-ref results back into this array, which is
                    // how args[4] can change.
                    object[] args = { db, new[] { rec }, new[] { "" }, new[] { "" }, 0, 0 };
                    form.GetType().Assembly.GetType("Peldatro.RecordStorage.SynchronizationForm")
                        .GetMethod("Synchronize", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

                    // args[4] comes back as 1, for the one file that was registered.
                    Assert.Equal(1, args[4]);
                    DataRow row = Assert.Single(SQL_FS_HelpClass.GetFilesListFromSQL(db).Rows.Cast<DataRow>());
                    Assert.Equal("13-45-07_1.avi", row["FILENAME"]);
                    Assert.Equal("10.0.0.1", row["DEVICEIP"]);
                    // The camera folder "2-CAM2" is registered as channel 1, the same zero-based
                    // numbering that GetFileName uses.
                    Assert.Equal((short)1, row["CHANNEL"]);
                    Assert.Equal((short)1, row["MOTIONDETECTION"]);
                    Assert.Single(SQL_FS_HelpClass.GetArchiveChannelsFromSQL(db, rec).Rows);
                }
            }
        }

        // Opening the form selects the folder and fills the auto clean boxes: its parameter shows in the box of its
        // clean type and is saved back unchanged.
        [Fact]
        public void OpeningTheFormKeepsTheFoldersCleanParameter()
        {
            // A freeSpace clean with parameter 500, which should appear in the free-space box.
            using (RecordStorage.RecordStorage storage = new RecordStorage.RecordStorage(FileSystemSettings(AutoCleanType.freeSpace, 500)))
            {
                RecordStorageForm form = MainForm(storage);
                storage.RecordStorageFormShow();
                // Pumps pending window messages so the form's load handling fills its controls
                // before they are read.
                System.Windows.Forms.Application.DoEvents();
                var box = (System.Windows.Forms.NumericUpDown)typeof(RecordStorageForm).GetField("detailMemFreeNumericUpDown", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Assert.Equal(500m, box.Value);
                // Saving without touching the box must write back the same 500, not a default or
                // the value of another clean type's box.
                form.SaveChanges();
                storage.RecordStorageFormClose();
                Assert.Equal(500L, Convert.ToInt64(storage.Settings.DirectoriesSettings.Rows[0]["AUTO_CLEAR_PARAMETER"]));
            }
        }

        // the screen that RecordStorage opens for its settings
        private static RecordStorageForm MainForm(RecordStorage.RecordStorage storage)
        {
            // Reads the form that the storage keeps in its private mainForm field.
            return (RecordStorageForm)typeof(RecordStorage.RecordStorage).GetField("mainForm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(storage);
        }

        /// <summary>
        /// Reads a private control field of the form by name. The cast fails if the field holds
        /// another control type.
        /// </summary>
        private static T Get<T>(RecordStorageForm form, string name)
        {
            return (T)typeof(RecordStorageForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Calls a private event handler by name; args are passed on as the handler's sender and
        /// event arguments.
        /// </summary>
        private static void Click(RecordStorageForm form, string handler, params object[] args)
        {
            typeof(RecordStorageForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        [Fact]
        public void RefreshOffersTheMySqlDefaultServerForMySqlRegistration()
        {
            using (RecordStorage.RecordStorage storage = new RecordStorage.RecordStorage(FileSystemSettings(AutoCleanType.noAutoClean, 0)))
            {
                RecordStorageForm form = MainForm(storage);
                // Registration type is chosen by the radio button, and the refresh is expected to
                // list the MySQL default instance name as its only item.
                Get<System.Windows.Forms.RadioButton>(form, "mySqlRadioButton").Checked = true;
                Click(form, "refreshButton_Click", null, EventArgs.Empty);
                Assert.Equal(new object[] { RecordSettingsConstants.MySQLServerInstanceDefaultName },
                    Get<System.Windows.Forms.ComboBox>(form, "serverDBComboBox").Items.Cast<object>());
            }
        }

        // After a refresh no server is selected: the name typed into the box is saved with the other fields.
        [Fact]
        public void SaveAfterRefreshKeepsTheTypedServerName()
        {
            using (RecordStorage.RecordStorage storage = new RecordStorage.RecordStorage(FileSystemSettings(AutoCleanType.noAutoClean, 0)))
            {
                RecordStorageForm form = MainForm(storage);
                Get<System.Windows.Forms.RadioButton>(form, "mySqlRadioButton").Checked = true;
                Click(form, "refreshButton_Click", null, EventArgs.Empty);
                // Text is typed rather than an item chosen, since the refresh leaves no item
                // selected.
                Get<System.Windows.Forms.ComboBox>(form, "serverDBComboBox").Text = "127.0.0.1";
                Get<System.Windows.Forms.TextBox>(form, "dbNameTextBox").Text = "video";
                form.SaveChanges();
                // Read back from the settings file: the server name, database name and the MySQL
                // registration type chosen by the radio button.
                RecordStorageSettings saved = new RecordStorageSettings();
                Assert.Equal("127.0.0.1", saved.DbServer);
                Assert.Equal("video", saved.DbName);
                Assert.Equal(FileRegistrationType.MYSQL, saved.FileRegistrationType);
            }
        }

        // Delete takes the ticked folders and the current one, which need not be ticked.
        [Fact]
        public void DeleteRemovesTheTickedFoldersAndTheCurrentOne()
        {
            // Three folders: rec, rec2 and rec3, in rows 0, 1 and 2 of the grid.
            RecordStorageSettings settings = FileSystemSettings(AutoCleanType.noAutoClean, 0);
            settings.DirectoriesSettings.Rows.Add(rec + "2", "", "", "noAutoClean", 0);
            settings.DirectoriesSettings.Rows.Add(rec + "3", "", "", "noAutoClean", 0);
            using (RecordStorage.RecordStorage storage = new RecordStorage.RecordStorage(settings))
            using (var yes = new System.Windows.Forms.Timer { Interval = 200 })   // confirms the deletion
            {
                RecordStorageForm form = MainForm(storage);
                storage.RecordStorageFormShow();
                System.Windows.Forms.Application.DoEvents();
                var grid = Get<System.Windows.Forms.DataGridView>(form, "dirsDataGridView");
                // A content click on column 0 of row 0 ticks the first folder, rec.
                Click(form, "dirsDataGridView_CellContentClick", grid, new System.Windows.Forms.DataGridViewCellEventArgs(0, 0));
                // Row 2 (rec3) becomes current without being ticked.
                grid.CurrentCell = grid.Rows[2].Cells[1];
                // The confirmation dialog is modal, so the timer runs inside its message loop and
                // answers Yes on every open form other than the settings form.
                yes.Tick += delegate
                {
                    foreach (var f in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f != form).ToList())
                        f.DialogResult = System.Windows.Forms.DialogResult.Yes;
                };
                yes.Start();
                Click(form, "deleteDirButton_Click", null, EventArgs.Empty);
                // rec (ticked) and rec3 (current) are gone, leaving only rec2.
                Assert.Equal(new[] { rec + "2" }, form.FoldersList);
                storage.RecordStorageFormClose();
            }
        }

        // A used space quota exceeded by a file that is being recorded: the space clean can delete nothing, and its
        // first check ends instead of cleaning on and on.
        [Fact]
        public void SpaceCheckEndsWhenOnlyAFileBeingRecordedIsLeft()
        {
            Record("2024-05-14", "10.0.0.1(8000)_Hall", "1-CAM1", "13-45-07_1.avi");
            // The path is joined with a backslash so it equals the name the cleaner compares
            // against the FILENAME column.
            string recording = Path.Combine(rec, "2024-05-14", "10.0.0.1(8000)_Hall", "1-CAM1") + "\\13-45-07_1.avi";
            DataTable filesInRecording = new DataTable();
            filesInRecording.Columns.Add("FILENAME");
            filesInRecording.Rows.Add(recording);
            // Used-space quota 0: the 100-byte file exceeds it, but it is listed as being
            // recorded, so the clean has nothing it may delete.
            using (AutoCleaner cleaner = new AutoCleaner(null, AutoCleanType.usedSpace, rec, 0, false, filesInRecording))
            {
                cleaner.Start();
                FieldInfo field = typeof(AutoCleaner).GetField("getFileCreateWatcherDone", BindingFlags.NonPublic | BindingFlags.Instance);
                // The event is created by the cleaner's own thread, so its field is polled for up
                // to 100 × 50 ms = 5 s.
                for (int i = 0; i < 100 && field.GetValue(cleaner) == null; i++)
                    Thread.Sleep(50);
                AutoResetEvent checkDone = (AutoResetEvent)field.GetValue(cleaner);
                // An AutoResetEvent resets on a successful wait, so a signal left from before is
                // consumed here and the next wait needs a new one.
                checkDone.WaitOne(0);   // made signalled, before the check
                // A check that kept cleaning would never signal, and the 30 s limit would fail the
                // test. The recording file must still exist afterwards.
                Assert.True(checkDone.WaitOne(30000));
                Assert.True(File.Exists(recording));
            }
        }

        [Fact]
        public void NoNewRecordFileWhenTheReservedFreeSpaceIsNotLeft()
        {
            // A reserve of long.MaxValue / 2 is beyond any disk's free space, so GetFileName
            // throws instead of naming a new file.
            using (RecordStorage.RecordStorage storage = new RecordStorage.RecordStorage(FileSystemSettings(AutoCleanType.freeSpace, long.MaxValue / 2)))
            {
                Assert.Throws<LowFreeSpaceException>(() => storage.GetFileName(rec, "Hall",
                    new ConString { ip = "10.0.0.1", port = 8000, channel = 0 }, RecordFileExtentionsEnum._avi, (RecordType)0));
            }
        }
    }
}
