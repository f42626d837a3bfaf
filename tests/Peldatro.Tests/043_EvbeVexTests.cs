/*
 * Drives the client's MainController without showing it, calling its private fields, handlers and
 * methods through reflection. The service it talks to is FakeService, a RealProxy typed as
 * IControlInterface, which the constructor installs as SharedEnvironment.ServiceConfig before
 * building the form. Most tests first fill the proxy's Configs or Settings and call
 * GetServiceConfiguration. They then act through controls or handlers and check the proxy's state,
 * the tree views and the form's isConfigChanged or isConfOptionsChanged flags. The class shares
 * the SettingsPath collection because it writes the same static settings as the service tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using ControlInterface;
using EvbeVex;
using Peldatro.Camera;
using Schedule;
using SharedEnv;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    // The client's jobs on its main window, not shown (needs a display: Xvfb); the service is a fake behind IControlInterface.
    [Collection("SettingsPath")]
    public class EvbeVexTests : IDisposable
    {
        private class FakeService : RealProxy
        {
            /// <summary>
            /// The name of every method called through the proxy, in call order.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Answers prepared by a test, keyed by method name, for calls the proxy does not
            /// handle itself.
            /// </summary>
            public readonly Dictionary<string, object> Results = new Dictionary<string, object>();
            /// <summary>
            /// The answer to GetAppSettings; each SetAppSettings call replaces it.
            /// </summary>
            public AppSettings Settings = new AppSettings(true, true, "sql1", "", "sa", "pw", null);
            public List<Configuration> Configs = new List<Configuration>();

            public FakeService() : base(typeof(IControlInterface)) { }

            /// <summary>
            /// Records the call and keeps what SetAppSettings sends, replacing Configs only in the
            /// two-argument form. Then it answers in this order: the stored list, the stored
            /// settings, an empty FailedObjects, a Results entry, or the default of a value type.
            /// Any other reference type, and void, gets null.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                Calls.Add(call.MethodName);
                if (call.MethodName == "SetAppSettings")
                {
                    Settings = (AppSettings)call.Args[0];
                    if (call.ArgCount == 2) Configs = (List<Configuration>)call.Args[1];
                }
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                object result;
                if (call.MethodName == "GetConfiguration") result = Configs;
                else if (call.MethodName == "GetAppSettings") result = Settings;
                else if (type == typeof(FailedObjects)) result = new FailedObjects();
                else if (!Results.TryGetValue(call.MethodName, out result) && type.IsValueType && type != typeof(void)) result = Activator.CreateInstance(type);
                // A ReturnMessage with no out arguments returns the result through the transparent
                // proxy to the caller.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private readonly FakeService service = new FakeService();
        private readonly MainController form;

        public EvbeVexTests()
        {
            // Installed before MainController is created, so the form finds the proxy from the
            // start; Dispose clears it after disposing the form.
            SharedEnvironment.ServiceConfig = (IControlInterface)service.GetTransparentProxy();
            form = new MainController();
        }

        public void Dispose()
        {
            form.Dispose();
            SharedEnvironment.ServiceConfig = null;
        }

        /// <summary>
        /// Reads a private instance field of the form by name. A misspelt name makes GetField
        /// return null, and the cast call then throws.
        /// </summary>
        private T Get<T>(string field)
        {
            return (T)typeof(MainController).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private object Call(string method, params object[] args)
        {
            // Finds a private instance or static method by name and invokes it on the form.
            // Exceptions come back wrapped in TargetInvocationException.
            return typeof(MainController).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(form, args);
        }

        private void Click(string handler)
        {
            // Calls a handler the way its event would, with a null sender and empty arguments.
            Call(handler, null, EventArgs.Empty);
        }

        private static string Message(string name)
        {
            // Reads a string from the client's internal Messages class, so the state tests compare
            // against the same text the client shows.
            return (string)typeof(MainController).Assembly.GetType("EvbeVex.Messages").GetProperty(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private static Configuration Camera(string group, string ip, params string[] dirs)
        {
            Configuration config = new Configuration(new NSeries.Camera { conString = new ConString { ip = ip, port = 80 } }, group);
            config.ConfigurationID = config.CreateConfigurationID();
            foreach (string dir in dirs) config.targets.Add(new RecordDirectory(dir, "", "", 10, "", false, false, false, false, 0));
            return config;
        }

        /// <summary>
        /// Takes name and value pairs and makes a one-row table, typing each column by its value:
        /// Table("A", 1, "B", "x") gives an int column A and a string column B.
        /// </summary>
        private static DataTable Table(params object[] row)
        {
            DataTable table = new DataTable();
            for (int i = 0; i < row.Length; i += 2) table.Columns.Add((string)row[i], row[i + 1].GetType());
            table.Rows.Add(Enumerable.Range(0, row.Length / 2).Select(i => row[2 * i + 1]).ToArray());
            return table;
        }

        [Fact]
        public void TheTreeShowsTheServicesCamerasByGroupWithTheirFolders()
        {
            service.Configs = new List<Configuration> { Camera("Hall", "10.0.0.2", "/rec/a"), Camera("Yard", "10.0.0.1"), Camera("Hall", "10.0.0.1") };
            Call("GetServiceConfiguration");

            TreeView tree = Get<TreeView>("TaskTree");
            Assert.Equal(new[] { "Hall", "Yard" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(new[] { "Hall 10.0.0.1:80", "Hall 10.0.0.2:80" }, tree.Nodes["Hall"].Nodes.Cast<TreeNode>().Select(n => n.Name));
            Assert.Equal("/rec/a", tree.Nodes["Hall"].Nodes[1].Nodes[0].Text);
            // A plain load leaves nothing marked as changed.
            Assert.False(Get<bool>("isConfigChanged"));
        }

        [Fact]
        public void AStopTimeOf23_59_00IsMovedToTheDaysEndAndMarksTheConfigurationChanged()
        {
            Configuration cam = Camera("Hall", "10.0.0.1", "/rec/a");
            cam.targets[0].schedule.Add(new ScheduleTask(0, TimeSpan.FromHours(8), new TimeSpan(23, 59, 0)));
            cam.targets[0].schedule.Add(new ScheduleTask(1, TimeSpan.FromHours(8), TimeSpan.FromHours(20)));
            service.Configs = new List<Configuration> { cam };
            Call("GetServiceConfiguration");

            Assert.Equal(new TimeSpan(23, 59, 59), cam.targets[0].schedule[0].EndTime.TimeOfDay);
            Assert.Equal(TimeSpan.FromHours(20), cam.targets[0].schedule[1].EndTime.TimeOfDay);
            // The end-time change alone marks the configuration changed, so the client will save
            // the new end time.
            Assert.True(Get<bool>("isConfigChanged"));
        }

        [Fact]
        public void ACameraAndFolderAddedInTheClientAreSentToTheServiceOnSave()
        {
            // The user's steps in order: load, add group Gate, add a camera under it, select that
            // camera, add a folder, save.
            Call("GetServiceConfiguration");
            Get<TextBox>("tbGroupName").Text = "Gate";
            Click("AddGroupButton_Click");
            TreeView tree = Get<TreeView>("TaskTree");
            Call("AddCameras", tree.Nodes["Gate"], new List<IAMCamera> { Camera("", "127.0.0.1").Device });
            tree.SelectedNode = tree.Nodes["Gate"].Nodes[0];
            Get<TextBox>("tbDirPath").Text = "/rec/gate";
            Click("btAddDir_Click");
            Call("StoreConfiguration", false);

            // The save sent a single configuration whose ID is made of group, ip and port.
            Configuration stored = Assert.Single(service.Configs);
            Assert.Equal("Gate 127.0.0.1:80", stored.ConfigurationID);
            Assert.Equal("/rec/gate", Assert.Single(stored.targets).recDir);
            // Saving clears the changed flag.
            Assert.False(Get<bool>("isConfigChanged"));
        }

        [Fact]
        public void ADeletedFolderOrCameraLeavesTheTree()
        {
            service.Configs = new List<Configuration> { Camera("Hall", "10.0.0.1", "/rec/a", "/rec/b"), Camera("Hall", "10.0.0.2") };
            Call("GetServiceConfiguration");
            TreeView tree = Get<TreeView>("TaskTree");
            TreeNode hall = tree.Nodes["Hall"];
            using (Timer yes = new Timer { Interval = 200 })   // answers each confirmation
            {
                // Every 200 ms, each open form other than the main one is answered Yes, so the
                // confirmation dialogs close themselves.
                yes.Tick += delegate { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList()) f.DialogResult = DialogResult.Yes; };
                yes.Start();
                // Deletes first the folder /rec/a, then the whole second camera.
                tree.SelectedNode = hall.Nodes["Hall 10.0.0.1:80"].Nodes["/rec/a"];
                Call("TaskListNodeDelete");
                tree.SelectedNode = hall.Nodes["Hall 10.0.0.2:80"];
                Call("TaskListNodeDelete");
            }

            TreeNode camera = Assert.Single(hall.Nodes.Cast<TreeNode>());
            Assert.Equal("Hall 10.0.0.1:80", camera.Name);
            Assert.Equal("/rec/b", Assert.Single(camera.Nodes.Cast<TreeNode>()).Name);
        }

        [Fact]
        public void RecordButtonsStartAndStopAllRecordingInTheService()
        {
            Click("StartRecordbutton_Click");
            Click("StopRecordbutton_Click");
            // Each button makes exactly one service call, and nothing else is called.
            Assert.Equal(new[] { "StartAllRecord", "StopAllRecord" }, service.Calls);
        }

        [Fact]
        public void FolderRulesExcludeEachOtherAndTheBuffersGoToFolderAndCamera()
        {
            service.Configs = new List<Configuration> { Camera("Hall", "10.0.0.1", "/rec/a") };
            Call("GetServiceConfiguration");
            RecordDirectory dir = service.Configs[0].targets[0];
            // Binds the folder's and the camera's values to the controls; the edits below write
            // straight into dir and into the camera.
            Call("ShowSettings", service.Configs[0], dir);

            Get<CheckBox>("cbRMD").Checked = true;
            // Checking DAO after RMD clears RMD, so the folder keeps only the rule set last.
            Get<CheckBox>("cbDAO").Checked = true;
            // The pre-buffer is stored in the folder's bufferLength, and the post-buffer in the
            // camera's CommonProgramDelay.
            Get<ComboBox>("cbPreBuffer").SelectedItem = "5";
            Get<ComboBox>("cbPostBuffer").SelectedItem = "10";

            Assert.True(dir.bDAO);
            Assert.False(dir.bRMD);
            Assert.Equal(5, dir.bufferLength);
            Assert.Equal(10, service.Configs[0].Device.CommonProgramDelay);
            Assert.True(Get<bool>("isConfigChanged"));
        }

        [Theory]
        [InlineData("tbDirLogin")]
        [InlineData("tbDirPass")]
        public void AFolderLoginOrPasswordTypedInMarksTheConfigurationChanged(string box)
        {
            service.Configs = new List<Configuration> { Camera("Hall", "10.0.0.1", "/rec/a") };
            Call("GetServiceConfiguration");
            RecordDirectory dir = service.Configs[0].targets[0];
            Call("ShowSettings", service.Configs[0], dir);

            Get<TextBox>(box).Text = "operator";
            // The typed text reaches the folder only through the _Validated handler, called here
            // as if the user had left the box.
            Click(box + "_Validated");

            Assert.Equal("operator", box == "tbDirLogin" ? dir.dirLogin : dir.dirPass);
            Assert.True(Get<bool>("isConfigChanged"));
        }

        [Fact]
        public void ApplyToAllFoldersCopiesRulesAndScheduleButNotThePath()
        {
            service.Configs = new List<Configuration> { Camera("Hall", "10.0.0.1", "/a"), Camera("Yard", "10.0.0.2", "/b") };
            Call("GetServiceConfiguration");
            RecordDirectory a = service.Configs[0].targets[0], b = service.Configs[1].targets[0];
            a.bRAI = true;
            a.schedule.Add(new ScheduleTask(2, TimeSpan.FromHours(8), TimeSpan.FromHours(9)));
            Call("ShowSettings", service.Configs[0], a);
            // Copies a's rules and schedule to every other folder: b gets bRAI and a's schedule,
            // and keeps its own path.
            Click("btApplyAllDirs_Click");

            Assert.True(b.bRAI);
            Assert.Equal("/b", b.recDir);
            Assert.Equal(a.schedule, b.schedule);
            // Equal entries but separate objects, so a later edit to one folder's schedule leaves
            // the other's alone.
            Assert.NotSame(a.schedule[0], b.schedule[0]);
        }

        [Fact]
        public void RestartDaysShowTheServicesScheduleAndWriteBack()
        {
            service.Settings.restartSchedule.SetEnabling(0, true);
            // Slot 0, enabled at 03:30, is shown through cbEvr and dtpEvr; further down, slot 7 is
            // tied to cbSun and dtpSun.
            service.Settings.restartSchedule[0] = new TimeSpan(3, 30, 0);
            Call("GetServiceConfiguration");

            Assert.True(Get<CheckBox>("cbEvr").Checked);
            Assert.Equal(new TimeSpan(3, 30, 0), Get<DateTimePicker>("dtpEvr").Value.TimeOfDay);
            // Filling the controls from the service does not count as a change.
            Assert.False(Get<bool>("isConfigChanged"));
            Get<CheckBox>("cbSun").Checked = true;
            // Ticking the box writes the enabling straight into the settings object and enables
            // the day's time picker.
            Assert.True(service.Settings.restartSchedule.GetEnabling(7));
            Assert.True(Get<DateTimePicker>("dtpSun").Enabled);
        }

        [Fact]
        public void ApplicationSettingsAreSentWithTheDatabaseFieldsAsTypedAndKeptForThePlayer()
        {
            // The stored dbName is cleared first, so the final check can only see the value the
            // save wrote.
            Peldatro.ApplicationEnviroment.ApplicationEnviroment.WriteAppSettings("dbName", "");
            Call("GetServiceConfiguration");
            // The server name shown comes from the proxy's settings.
            Assert.Equal("sql1", Get<ComboBox>("cbDBServer").Text);
            Get<CheckBox>("cbNotifyMsg").Checked = false;
            Get<TextBox>("tbDBName").Text = "Archive";
            // Either edit sets isConfOptionsChanged, and the save clears it again.
            Assert.True(Get<bool>("isConfOptionsChanged"));
            Click("btSaveAppSettings_Click");

            Assert.False(service.Settings.messageUserNotify);
            Assert.Equal("Archive", service.Settings.dbName);
            Assert.Equal("Archive", Peldatro.ApplicationEnviroment.ApplicationEnviroment.ReadAppSettings("dbName"));
            Assert.False(Get<bool>("isConfOptionsChanged"));
        }

        [Fact]
        public void DbsyncGetsEachFolderOnceAndTheSavedConnectionQuoted()
        {
            // D:\rec\ appears in both cameras but is passed only once. E:\a"b holds a quote that
            // has to be escaped.
            service.Configs = new List<Configuration> { Camera("Hall", "10.0.0.1", @"D:\rec\", "E:\\a\"b"), Camera("Yard", "10.0.0.2", @"D:\rec\") };
            service.Settings.dbName = "Arch";
            Call("GetServiceConfiguration");
            // GetArguments' out parameter comes back in args[0] when the method is invoked through
            // reflection.
            object[] args = new object[1];
            string line = (string)Call("GetArguments", args);

            // On the command line, the trailing backslash of D:\rec\ is doubled before the closing
            // quote and the inner quote becomes \", so the line parses back into the array. The
            // connection string is built from the settings: sql1, Arch, sa and pw.
            Assert.Equal(@" -dir ""D:\rec\\""  -dir ""E:\a\""b"" -sql ""Data Source=sql1;Initial Catalog=Arch;Persist Security Info=True;User ID=sa;Password=pw"" -cmd update", line);
            Assert.Equal(new[] { "-dir", @"D:\rec\", "-dir", "E:\\a\"b", "-sql", "Data Source=sql1;Initial Catalog=Arch;Persist Security Info=True;User ID=sa;Password=pw", "-cmd", "update" }, (string[])args[0]);
        }

        [Fact]
        public void TheArchiveTreeLoadsCameraDateFolderAndFilesOnExpand()
        {
            service.Configs = new List<Configuration> { Camera("Hall", "10.0.0.1", "/rec") };
            // Each Results entry answers one level of the archive tree: cameras, dates, folders
            // and files.
            service.Results["GetCameraListFromVideoArchive"] = Table("DEVICEIP", "10.0.0.1");
            service.Results["GetDateListForCameraFromVideoArchive"] = Table("ARCHDATE", new DateTime(2024, 5, 14, 10, 0, 0));
            service.Results["GetDestinationListForDateCameraFromVideoArchive"] = Table("DESTINATION", "/rec");
            service.Results["GetVideoArchive"] = Table("DESTINATION", "/rec", "FILENAME", "f1.avi");
            Call("GetServiceConfiguration");
            // Entering the Archive tab builds the top nodes of the tree.
            Click("tabPage3_Enter");

            TreeNode node = Get<TreeView>("tvArchiveFiles").Nodes[0];
            // Four expansions, each time moving to the first child, walk from the top node through
            // the camera, date and folder levels down to a file.
            for (int level = 0; level < 4; level++)
            {
                Call("tvArchiveFiles_BeforeExpand", null, new TreeViewCancelEventArgs(node, false, TreeViewAction.Expand));
                node = node.Nodes[0];
            }
            Assert.Equal("f1.avi", node.Text);
            // The date node's Tag holds the day at midnight, although the table gave 10:00.
            Assert.Equal(new DateTime(2024, 5, 14), node.Parent.Parent.Tag);
            Assert.Same(service.Configs[0], node.Parent.Parent.Parent.Tag);
        }

        /// <summary>
        /// A player window that skips its load, counts the attempts to close it and can refuse
        /// them.
        /// </summary>
        private class Player : Peldatro.FilePlayerEx.MonthGridPlayerForm
        {
            public int Closings;
            public bool Refuse;
            protected override void OnLoad(EventArgs e) { }
            protected override void OnFormClosing(FormClosingEventArgs e) { Closings++; e.Cancel = Refuse; }
        }

        // The exit closes the open player through its own close (its exit question), and the client stays when the player does.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheExitClosesTheOpenPlayerOrStaysWithIt(bool refuse)
        {
            Player player = new Player { Refuse = refuse };
            player.Show();
            FormClosingEventArgs exit = new FormClosingEventArgs(CloseReason.UserClosing, false);
            // Calls the form's closing handler with a user exit, as clicking the close button
            // would.
            Call("MainController_FormClosing", form, exit);

            // The player is asked to close exactly once. If it refuses, the exit is cancelled and
            // the player stays open.
            Assert.Equal(1, player.Closings);
            Assert.Equal(!refuse, player.IsDisposed);
            Assert.Equal(refuse, exit.Cancel);
            player.Dispose();
        }

        [Fact]
        public void TheStateListTellsWhyACameraRecords()
        {
            // Connected and recording because of a sensor alarm: the state names both the
            // recording and its cause.
            RuntimeCamStatus s = new RuntimeCamStatus { curCamStatus = ConStatus.Connected, bRecord = true, bRAIoccured = true };
            Assert.Equal(Message("StatusRecording") + ": " + Message("bySensorAlarm"), Call("CameraState", s));
            s.bRecord = false;
            // Connected but not recording gives the idle text.
            Assert.Equal(Message("StatusIdle"), Call("CameraState", s));
            s.curCamStatus = ConStatus.Disconnected;
            // A disconnected camera gets a state of its own.
            Assert.Equal(Message("StatusND"), Call("CameraState", s));
        }
    }
}
