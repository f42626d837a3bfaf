/*
 * Runs the set-up client's main window for a recording service. A timer polls the Windows service
 * and the remote control interface; the first tick that finds the interface loads the camera
 * configurations and application settings. The user edits groups, cameras, record folders, folder
 * schedules and restart times directly on the loaded objects, which only raises the
 * isConfigChanged or isConfOptionsChanged flags; nothing reaches the service until
 * StoreConfiguration or the settings button sends it. isStoring blocks sending and closing while a
 * background send runs. The archive tab reads the service's video index lazily, one tree level per
 * expansion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ControlInterface;
using LogViewer;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using OEMResources;
using Peldatro.ApplicationEnviroment;
using Peldatro.AudioFilter;
using Peldatro.Camera;
using Peldatro.CamSearch;
using Peldatro.ErrorHandling;
using Peldatro.FilePlayerEx;
using SharedEnv;
using VideoSource;

namespace EvbeVex
{
    public delegate void InvokeDelegate(double level);

    /// <summary>
    /// The set-up client's main window: the camera tree of the recording service's configuration and its settings.
    /// </summary>
    public partial class MainController
    {
        /// <summary>
        /// Bytes per megabyte. The space-limit box shows megabytes while RecordDirectory.spaceLimit
        /// holds bytes, so 500 in the box is stored as 524,288,000.
        /// </summary>
        private const long MB = 1024 * 1024;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button startService, stopService, StartRecordbutton, StopRecordbutton, DeleteObjectButton, AddGroupButton,
            SearchButton, AddCamButton, btnOpenWithIE, btBrowseDir, btAddDir, btAddDirToAll, bRfreshProfileInfo, cameraListCurrentStateButton,
            btApplyToGroup, btApplyAllCams, btApplyAllDirs, btScheduleClear, btUndo, btAddInterval, btAudioDetectorSettings, btPlayer,
            eventsLogButton, errorLogButton, btRestoreDatabase, btRefreshDBServers, btSaveAppSettings, btAddKey, btRegisterCams, SetConfButton,
            GetConfButton, btExit, button1;
        private System.Windows.Forms.Timer serviceStatusTimer, runner;
        private System.Windows.Forms.GroupBox groupBox1, groupBox2, groupBox5, groupBox4, groupBox3, groupBoxRestartSchedule, groupBoxFolderSchedule,
            gbLanguage, gbDBServer, gbNotify;
        private System.Windows.Forms.TreeView TaskTree, tvArchiveFiles;
        private System.Windows.Forms.ContextMenuStrip cmMainCamerasList, cmTree, cmSchedule, cmArchive, notifyIconContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem tsMainCamerasListVeiw, tsOnlyIp, tsOnlyName, tsIpAndName, tsRenameDevice, miAddDir, miDelete,
            miDeleteInterval, tsArchiveVeiw, tsOnlyIp_onArchive, tsOnlyName_onArchive, tsIpAndName_onArchive, formShowMenuItem, cameraListMenuItem;
        private System.Windows.Forms.Label lDirName, lCamName, label1, label4, label29, label28, label14, label15, label27, label26, label25, label3,
            label7, label5, label6, label30, label9, label23, label13, label12, label11, label18, label24, label8, label2, label10, label22, label21,
            label20, label19, label17, label16;
        private System.Windows.Forms.TextBox tbGroupName, tbDirPass, tbDirLogin, tbDirPath, tbPort, tbLogin, tbDBPass, tbDBLogin, tbDBName;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPage1, tabPageSchedule, tabPage4, tabPage3, tabPageSettings, tabPage6;
        private System.Windows.Forms.NumericUpDown tbHDDLimit, nUDFileLengthLimit;
        private System.Windows.Forms.CheckBox cbSound, cbEvr, cbSun, cbSat, cbFri, cbThu, cbWed, cbTue, cbMon, cbAudioDetection, cbDAO, cbRAI, cbRMD,
            cbAutoSwitchCamerasMotionDetector, cbMinimizeToTray, cbNotifyMsg, cbNotifyBeep;
        private System.Windows.Forms.ComboBox MediaContainerCb, cbProfile, cbPostBuffer, cbPreBuffer, cbDBServer;
        private System.Windows.Forms.MaskedTextBox mtbPass;
        private System.Windows.Forms.DateTimePicker dtpEvr, dtpSun, dtpSat, dtpFri, dtpThu, dtpWed, dtpTue, dtpMon;
        private System.Windows.Forms.DataGridView dgvSchedule;
        private System.Windows.Forms.DataGridViewTextBoxColumn DayOfWeek;
        private System.Windows.Forms.LinkLabel lblSupportMail;
        private System.Windows.Forms.PictureBox pbLogo;
        private System.Windows.Forms.FolderBrowserDialog fbRecordDir;
        private System.Windows.Forms.StatusStrip ssServiceStatus;
        private System.Windows.Forms.ToolStripStatusLabel sslCommonStatus, sslWorkStatus, sslUsedProtocol, StoreConfigurationRuningStatusLabel;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.OpenFileDialog openKeyFileDialog;

        /// <summary>
        /// Working copy of the service's camera configurations. Tree node Tags point at these same
        /// objects, so an edit made through a node edits this list. Each load replaces the whole
        /// list.
        /// </summary>
        private List<Configuration> RSConfig = new List<Configuration>();
        /// <summary>
        /// Application settings received from the service. They are null until the first load,
        /// which is why the settings handlers test for null before using them.
        /// </summary>
        private AppSettings currentServiceSettings;
        /// <summary>
        /// The camera and folder shown in the settings panel. Only ShowSettings assigns them; the
        /// schedule grid's Changed handler writes into CurrentDir.
        /// </summary>
        private Configuration CurrentCam;
        private RecordDirectory CurrentDir;
        /// <summary>
        /// isConfigChanged marks unsent camera and folder edits, and isConfOptionsChanged marks
        /// unsent application settings. isStoring is true from the start of a send until its
        /// completion runs on the UI thread. isTaskTreeModify and isRestartScheduleInitMode are
        /// raised while code, not the user, fills controls.
        /// </summary>
        private bool isConfigChanged, isConfOptionsChanged, bSoundShowOnly, isTaskTreeModify, isRestartScheduleInitMode, isStoring;
        /// <summary>
        /// Only TypeArchiveCameraVeiw has an initializer here; the main style is set through its
        /// property in the constructor, which also ticks the menu items.
        /// </summary>
        private TypeCameraNameVeiw typeMainCameraVeiw, TypeArchiveCameraVeiw = TypeCameraNameVeiw.OnlyIpCamera;
        /// <summary>
        /// Language chosen on the radio buttons. It reaches the service only when TakeAppSettings
        /// copies it into the settings.
        /// </summary>
        private CultureInfo proxyAppCulture = ApplicationEnviroment.AppCulture;
        private Schedule.Schedule scheduleGrid;
        private AudioDetectionSettingsForm settingsForm;
        /// <summary>
        /// Controls the Windows service by name. Its status is cached, so the timer calls Refresh
        /// before each read.
        /// </summary>
        private ServiceController RSController = new ServiceController(Items.RecordServiceName);
        // characters a group name may not hold (it becomes part of folder and file names)
        private readonly string[] grpNameFilter = { "\\", "/", ":", "*", "?", "\"", "<", ">", "|" };

        public MainController()
        {
            // The controls must exist before any of the steps below touch them.
            InitializeComponent();
            Icon = notifyIcon.Icon = Items.FormIcon;
            // Both trees order their nodes with the same comparer.
            TaskTree.TreeViewNodeSorter = tvArchiveFiles.TreeViewNodeSorter = new TaskListNodeSorter();
            // The container list holds the display strings of three formats. ShowSettings selects
            // an entry by the same string, so the two conversions must agree.
            MediaContainerCb.Items.AddRange(new[] { ContainerFormat.Native, ContainerFormat.Avi, ContainerFormat.Dravinia }
                .Select(f => (object)f.ContainerFormatToString()).ToArray());
            // The day names are passed in Monday-to-Sunday order. The interval dialog fills its
            // day list from the grid's names, so a task's day index follows this order.
            scheduleGrid = new Schedule.Schedule(dgvSchedule, new[] { Messages.Monday, Messages.Tuesday, Messages.Wednesday,
                Messages.Thursday, Messages.Friday, Messages.Saturday, Messages.Sunday });
            // Every schedule edit is written back by replacing the shown folder's schedule with
            // the grid's tasks and marking the configuration unsent. With no folder shown, the
            // change is dropped.
            scheduleGrid.Changed += delegate
            {
                if (CurrentDir == null) return;
                CurrentDir.schedule = scheduleGrid.Tasks;
                isConfigChanged = true;
            };
            // One radio button per supported language, stacked 24 pixels apart. The top comes from
            // how many controls the group box already holds, so in an empty box the first sits at
            // y 20 and the next at 44.
            foreach (CultureInfo culture in ApplicationEnviroment.supportedCultures)
            {
                RadioButton rb = new RadioButton { Text = culture.FormatNativeName(), AutoSize = true, Checked = culture.Equals(proxyAppCulture),
                    Location = new Point(12, 20 + 24 * gbLanguage.Controls.Count) };
                // CheckedChanged fires both for the button being cleared and for the one being
                // set. Only the newly checked one records its culture and runs the language
                // handler.
                rb.CheckedChanged += delegate(object s, EventArgs e)
                {
                    if (!rb.Checked) return;
                    proxyAppCulture = culture;
                    rbSelectRussian_CheckedChanged(s, e);
                };
                gbLanguage.Controls.Add(rb);
            }
            // Set through the property so the three menu checks and node titles follow.
            TypeMainCameraVeiw = TypeCameraNameVeiw.OnlyIpCamera;
            tsOnlyIp_onArchive.Checked = true;
            // Starts with nothing selected, which disables the camera and folder controls and
            // empties the schedule grid.
            ShowSettings(null, null);
        }

        private TypeCameraNameVeiw TypeMainCameraVeiw
        {
            get { return typeMainCameraVeiw; }
            // Setting the main tree's title style ticks exactly one of the three menu items and
            // retitles the nodes.
            set
            {
                typeMainCameraVeiw = value;
                tsOnlyIp.Checked = value == TypeCameraNameVeiw.OnlyIpCamera;
                tsOnlyName.Checked = value == TypeCameraNameVeiw.OnlyNameCamera;
                tsIpAndName.Checked = value == TypeCameraNameVeiw.IpAndNameCamera;
                UpdateTextInTaskTree();
            }
        }

        #region Start-up, service and status bar

        private void MainController_Load(object sender, EventArgs e)
        {
            try
            {
                // Subscribed here and removed again in FormClosing.
                MessageFilter.ShorticutPressedEvent += MessageFilter_ShorticutPressedEvent;
                lblSupportMail.Text = Items.SupportMail;
                // One tick runs at once, so the status bar is filled and a first connection is
                // tried before the timers' first interval.
                serviceStatusTimer_Tick(null, null);
                // After that tick, a null interface means the client could not reach the service.
                if (SharedEnvironment.ServiceConfig == null)
                    MessageBox.Show(string.Format(Messages.ServiceNotRunning, Items.PELVITIXName), Messages.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                serviceStatusTimer.Start();
                runner.Start();
                // When the stored value is absent, the null falls back to false.
                cbMinimizeToTray.Checked = Convert.ToBoolean(ApplicationEnviroment.ReadAppSettings("minimizeToTray") ?? false);
            }
            catch (Exception ex)
            {
                // Any failure during loading is wrapped and published; the window still opens.
                ExceptionManager.Publish(new MainFormLoadException(ex));
            }
        }

        /// <summary>
        /// Shows the service state, connects to the service (IPC, then TCP) and loads its configuration once connected.
        /// </summary>
        private void serviceStatusTimer_Tick(object sender, EventArgs e)
        {
            // Default text for when the service controller cannot be queried. The status then
            // stays null, so both the start and stop buttons turn off.
            string text = Messages.ServiceNotFound;
            ServiceControllerStatus? status = null;
            try
            {
                RSController.Refresh();
                status = RSController.Status;
                // Running and Stopped get their own texts; every other state, such as a pending
                // start or a pause, shows the pending text.
                text = status == ServiceControllerStatus.Running ? Messages.ServiceRunning
                    : status == ServiceControllerStatus.Stopped ? Messages.ServiceStopped : Messages.ServicePending;
            }
            catch (Exception)
            {
                // no such service here: the service manager does not know it
            }
            // The format text receives the service name and the raw status, which is empty when
            // null.
            sslCommonStatus.Text = string.Format(text, Items.RecordServiceName, status);
            startService.Enabled = status == ServiceControllerStatus.Stopped;
            stopService.Enabled = status == ServiceControllerStatus.Running;

            // Remembers whether the previous tick was connected, so the configuration loads only
            // on the change from disconnected to connected, not on every tick.
            bool wasConnected = SharedEnvironment.ServiceConfig != null;
            // The interface is fetched again on every tick and stored in the shared slot the other
            // handlers use.
            IControlInterface service = SharedEnvironment.ServiceConfig = RecordServiceContext.ServiceInterface;
            StartRecordbutton.Enabled = StopRecordbutton.Enabled = GetConfButton.Enabled = service != null;
            // Sending stays off while an earlier send is still running.
            SetConfButton.Enabled = service != null && !isStoring;
            // Shows IPC when any IPC channel is registered in this process, otherwise TCP.
            sslUsedProtocol.Text = service == null ? "" : ChannelServices.RegisteredChannels.OfType<IpcChannel>().Any() ? "IPC" : "TCP";
            try
            {
                // GetStatus true means recording. A failed remote call shows the unknown status
                // instead of ending the tick.
                sslWorkStatus.Text = service == null ? Messages.StatusND : service.GetStatus() ? Messages.StatusRecording : Messages.StatusIdle;
            }
            catch (Exception)
            {
                sslWorkStatus.Text = Messages.StatusND;
            }
            // The user messenger starts only when the Windows service itself reports Running, not
            // merely when the interface answers.
            if (service != null && !wasConnected)
            {
                GetServiceConfiguration();
                if (status == ServiceControllerStatus.Running) UserMessenger.Start(RSController);
            }
        }

        private void startService_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                // Blocks the UI thread for up to 30 seconds. A timeout throws and is published;
                // the status timer picks up whatever state results.
                RSController.Start();
                RSController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void stopService_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                // The user messenger is stopped before the service is asked to stop.
                UserMessenger.Stop();
                RSController.Stop();
                RSController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void StartRecordbutton_Click(object sender, EventArgs e)
        {
            try
            {
                // Asks the service to start recording on all cameras. A remote failure is
                // published instead of escaping the handler.
                SharedEnvironment.ServiceConfig.StartAllRecord();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        private void StopRecordbutton_Click(object sender, EventArgs e)
        {
            try
            {
                SharedEnvironment.ServiceConfig.StopAllRecord();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        private void runner_Tick(object sender, EventArgs e)
        {
            // On every tick of the second timer, the send button's state is checked again.
            CheckSetConfButton();
        }

        #endregion

        #region Configuration: load and store

        private void GetServiceConfiguration()
        {
            try
            {
                IControlInterface service = SharedEnvironment.ServiceConfig;
                // Replaces the working list outright, so any unsent edits are lost; GetConfButton
                // asks the user before calling this.
                RSConfig = service.GetConfiguration();
                currentServiceSettings = service.GetAppSettings();
                // The preprocessor may adjust stop times of scheduled recording. When it reports a
                // change, the loaded configuration already differs from the service's copy and is
                // marked unsent.
                isConfigChanged = ConfigPreprocessor.FixStopTimeOfScheduleRecord(RSConfig);
                isConfOptionsChanged = false;
                // The container box and its label appear only when the service says it supports a
                // variable media container.
                MediaContainerCb.Visible = label4.Visible = service.VariableMediacontainer();
                // The tree is filled first, then the settings tab. FillTaskTree also clears the
                // selection panel.
                FillTaskTree();
                ShowAppSettings();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new GetServiceConfigurationException(ex));
            }
        }

        private void GetConfButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(Messages.CanceAlllChanges, Messages.Attention, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                GetServiceConfiguration();
        }

        private void SetConfButton_Click(object sender, EventArgs e)
        {
            StoreConfiguration(true);
        }

        /// <summary>
        /// Sends the cameras, folders and settings to the service; isAsync runs the call on a worker thread
        /// (the status bar tells while it runs).
        /// </summary>
        private void StoreConfiguration(bool isAsync)
        {
            // When CheckDir returns false, nothing is copied, flagged or sent.
            if (!CheckDir()) return;
            // Copies the database fields and language from the controls into the settings object
            // before it is captured.
            TakeAppSettings();
            AppSettings settings = currentServiceSettings;
            // The worker gets its own list, so adding or removing cameras in RSConfig afterwards
            // does not change what is sent. The Configuration objects inside are still the same
            // ones.
            List<Configuration> configs = new List<Configuration>(RSConfig);
            // Set before the worker starts and cleared only in SetAppSettingsCompleat. Until then,
            // the send button, the status timer and FormClosing all treat the send as running.
            isStoring = true;
            SetConfButton.Enabled = false;
            StoreConfigurationRuningStatusLabel.Text = Messages.ConfigChangedMessage;
            // FormClosing passes false, so its send finishes before closing goes on. The worker is
            // a background thread, so it does not keep the process alive.
            if (isAsync)
                new Thread(() => SetAppSettings(settings, configs)) { IsBackground = true }.Start();
            else
                SetAppSettings(settings, configs);
        }

        private void SetAppSettings(AppSettings settings, List<Configuration> configs)
        {
            // Stays null when the remote call throws. The completion then only clears the running
            // state and leaves the change flags set, so the edits can be sent again.
            SetAppSettingsCompleatArgs result = null;
            try
            {
                FailedObjects failed = SharedEnvironment.ServiceConfig.SetAppSettings(settings, configs);
                result = new SetAppSettingsCompleatArgs(failed.failedCams, failed.failedFolders);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new ConfigurationSavingException(ex));
            }
            // From the worker thread, the completion is marshalled to the UI thread with Invoke,
            // which waits for it; on the synchronous path it runs directly.
            if (InvokeRequired)
                Invoke(new Action<SetAppSettingsCompleatArgs>(SetAppSettingsCompleat), result);
            else
                SetAppSettingsCompleat(result);
        }

        private void SetAppSettingsCompleat(SetAppSettingsCompleatArgs e)
        {
            isStoring = false;
            StoreConfigurationRuningStatusLabel.Text = "";
            // A failed send returns here, keeping the unsent flags.
            if (e == null) return;
            isConfigChanged = isConfOptionsChanged = false;
            // The failed folders are joined with commas into one warning. The failed cameras are
            // carried in the result but not shown here.
            if (e.FailedFolders.Count > 0)
                MessageBox.Show(string.Format(Messages.CheckFolders, string.Join(", ", e.FailedFolders)), Messages.Warning,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            LanguageChangeApply();
        }

        #endregion

        #region Camera tree

        private void FillTaskTree()
        {
            // Clears the settings panel first, because the objects of the old selection are about
            // to leave the tree.
            ShowSettings(null, null);
            // BeginUpdate and EndUpdate bracket the rebuild, so the tree is not redrawn once per
            // node.
            TaskTree.BeginUpdate();
            TaskTree.Nodes.Clear();
            foreach (Configuration config in RSConfig)
            {
                // Groups are top-level nodes keyed by group name and created on first use. The
                // indexer returns null for a missing key, so the first camera of group "A" adds
                // node "A" and later ones reuse it. Folder nodes are keyed by path and carry their
                // RecordDirectory in Tag.
                TreeNode camNode = AddCameraNode(TaskTree.Nodes[config.Group] ?? TaskTree.Nodes.Add(config.Group, config.Group), config);
                foreach (RecordDirectory dir in config.targets)
                    camNode.Nodes.Add(dir.recDir, dir.recDir).Tag = dir;
            }
            TaskTree.Sort();
            TaskTree.ExpandAll();
            TaskTree.EndUpdate();
        }

        private TreeNode AddCameraNode(TreeNode groupNode, Configuration config)
        {
            // The node key is the configuration ID, which AddCameras checks for duplicates. The
            // node text follows the chosen title style.
            TreeNode node = groupNode.Nodes.Add(config.ConfigurationID, config.GetTitle(TypeMainCameraVeiw));
            node.Tag = config;
            return node;
        }

        /// <summary>
        /// The group of the selected node; says why there is none.
        /// </summary>
        private TreeNode SelectedGroupNode()
        {
            // Climbs from any selected level, camera or folder, to its root. With nothing selected
            // it warns, saying whether any group exists at all, and returns null.
            TreeNode node = TaskTree.SelectedNode;
            while (node != null && node.Parent != null) node = node.Parent;
            if (node == null)
                MessageBox.Show(TaskTree.Nodes.Count == 0 ? Messages.NoGroupCreated : Messages.NoGroupSelected, Messages.Warning,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return node;
        }

        private void TaskTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Level 0 is a group: the first configuration whose group matches the node text is
            // shown, or null for a group without cameras. Level 1 is a camera. Level 2 is a
            // folder, whose parent camera supplies the configuration.
            TreeNode node = e.Node;
            if (node.Level == 0)
                ShowSettings(RSConfig.Find(c => c.Group == node.Text), null);
            else
                ShowSettings((Configuration)(node.Level == 1 ? node : node.Parent).Tag, node.Tag as RecordDirectory);
        }

        private void TaskTree_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete) DeleteSelectedNode();
        }

        private void DeleteObjectButton_Click(object sender, EventArgs e)
        {
            DeleteSelectedNode();
        }

        private void miDelete_MouseUp(object sender, MouseEventArgs e)
        {
            DeleteSelectedNode();
        }

        private void DeleteSelectedNode()
        {
            TaskListNodeDelete();
            // If the deletion leaves nothing selected, the panel is cleared so it stops showing
            // the previous objects.
            if (TaskTree.SelectedNode == null) ShowSettings(null, null);
        }

        private void AddGroupButton_Click(object sender, EventArgs e)
        {
            // Blank names are ignored. Names are compared as TreeView keys, which ignore case, so
            // "Hall" and "hall" count as one group.
            string name = tbGroupName.Text.Trim();
            if (name == "") return;
            if (TaskTree.Nodes.ContainsKey(name))
            {
                MessageBox.Show(string.Format(Messages.GroupAlreadyExistsError, name), Messages.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The new group has no configuration until a camera is added to it, and selecting it
            // makes it the target of the add buttons.
            TaskTree.SelectedNode = TaskTree.Nodes.Add(name, name);
            tbGroupName.Text = "";
        }

        private void AddCamButton_Click(object sender, EventArgs e)
        {
            TreeNode groupNode = SelectedGroupNode();
            if (groupNode == null) return;
            using (ConForm form = new ConForm())
            {
                // The dialog's connection check and device creation both run in the service
                // through these callbacks.
                form.CheckConnectionStringCallback = (conString, cancel) => SharedEnvironment.ServiceConfig.CheckConnectionString(conString);
                form.CreateDeviceCallback = (conString, cancel) => SharedEnvironment.ServiceConfig.CreateDevice(conString);
                if (form.ShowDialog(this) == DialogResult.OK) AddCameras(groupNode, form.DevicesByChannels);
            }
        }

        private void SearchButton_Click(object sender, EventArgs e)
        {
            TreeNode groupNode = SelectedGroupNode();
            if (groupNode == null) return;
            using (SearchForm form = new SearchForm(SearchForm.defaultSearchTime, false, SearchByService))
            {
                // The configured devices are handed to the form as its used list.
                form.UsedCameras = RSConfig.ConvertAll(c => c.Device);
                if (form.ShowDialog(this) == DialogResult.OK) AddCameras(groupNode, form.CamList);
            }
        }

        /// <summary>
        /// The search runs in the service, which sits on the cameras' network.
        /// </summary>
        private void SearchByService(List<IAMCamera> found, List<IAMCamera> used, uint timeOut)
        {
            try
            {
                // The service's results are appended to the list the form supplies. If the call
                // fails, the error is published and nothing is added.
                found.AddRange(SharedEnvironment.ServiceConfig.Search());
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new CameraSearchException(ex));
            }
        }

        private void AddCameras(TreeNode groupNode, List<IAMCamera> devices)
        {
            foreach (IAMCamera device in devices)
            {
                try
                {
                    // Each device becomes a configuration in the given group. Its ID is built
                    // before the duplicate check, because the node key is that ID.
                    Configuration config = new Configuration(device, groupNode.Text);
                    config.ConfigurationID = config.CreateConfigurationID();
                    // Only the same group is searched, so one device may still be configured in
                    // two different groups.
                    if (groupNode.Nodes.ContainsKey(config.ConfigurationID))
                    {
                        MessageBox.Show(string.Format(Messages.CamAlreadyExistsError, device.ChannelName, device.conString.ip), Messages.Warning,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        continue;
                    }
                    RSConfig.Add(config);
                    // Each added node is selected in turn, so the last added camera ends up
                    // selected and shown.
                    TaskTree.SelectedNode = AddCameraNode(groupNode, config);
                    isConfigChanged = true;
                }
                catch (Exception ex)
                {
                    // A failure skips only that device; the loop goes on with the rest.
                    ExceptionManager.Publish(new AddingCameraToListException(ex));
                }
            }
        }

        #endregion

        #region Settings of the selected camera and folder

        /// <summary>
        /// Shows the camera's and the folder's settings; a group shows its first camera (sound applies to the whole group).
        /// </summary>
        private void ShowSettings(Configuration cam, RecordDirectory dir)
        {
            // Every other handler reads these two fields, so they are set before any control is
            // touched.
            CurrentCam = cam;
            CurrentDir = dir;
            // Camera controls need a camera or folder node to be selected. A group selection also
            // passes a camera but leaves them off, so for a group only the sound setting is
            // editable.
            bool isCam = cam != null && TaskTree.SelectedNode != null && TaskTree.SelectedNode.Level > 0;
            lCamName.Text = cam != null ? cam.GetTitle(TypeMainCameraVeiw) : "";
            lDirName.Text = dir != null ? dir.recDir : "";
            groupBox3.Enabled = MediaContainerCb.Enabled = cbPostBuffer.Enabled = btnOpenWithIE.Enabled = btApplyToGroup.Enabled = btApplyAllCams.Enabled = isCam;
            cbSound.Enabled = cam != null;
            nUDFileLengthLimit.Enabled = tbHDDLimit.Enabled = cbRMD.Enabled = cbRAI.Enabled = cbDAO.Enabled = cbAudioDetection.Enabled =
                cbPreBuffer.Enabled = groupBoxFolderSchedule.Enabled = btApplyAllDirs.Enabled = dir != null;
            btAudioDetectorSettings.Enabled = dir != null && dir.bAudioDetection;
            tbDirPath.Text = dir != null ? dir.recDir : "";
            tbDirLogin.Text = dir != null ? dir.dirLogin : "";
            tbDirPass.Text = dir != null ? dir.dirPass : "";
            if (cam != null)
            {
                // bSoundShowOnly is raised only while the box is set from the model, then lowered
                // again.
                bSoundShowOnly = true;
                cbSound.Checked = cam.bEnableSound;
                bSoundShowOnly = false;
            }
            if (isCam)
            {
                tbPort.Text = cam.Device.conString.port.ToString();
                tbLogin.Text = cam.Device.conString.login;
                mtbPass.Text = cam.Device.conString.password;
                // Selected by the same display string the constructor added.
                MediaContainerCb.SelectedItem = cam.MediaContainer.ContainerFormatToString();
                // A delay the list lacks is added first, see SelectComboItem.
                SelectComboItem(cbPostBuffer, cam.Device.CommonProgramDelay.ToString());
                bRfreshProfileInfo.Enabled = cbProfile.Enabled = true;
                Init_cbProfile(cam.Device);
            }
            if (dir != null)
            {
                // Clamped because a NumericUpDown throws when Value is set outside
                // Minimum..Maximum, so a stored length below the minimum shows the minimum.
                nUDFileLengthLimit.Value = Math.Max(nUDFileLengthLimit.Minimum, Math.Min(nUDFileLengthLimit.Maximum, dir.fileLenght));
                // Bytes are shown as whole megabytes, for example 1,572,864,000 bytes shows 1500;
                // the long division drops any fraction.
                tbHDDLimit.Value = Math.Max(tbHDDLimit.Minimum, Math.Min(tbHDDLimit.Maximum, dir.spaceLimit / MB));
                cbRMD.Checked = dir.bRMD;
                cbRAI.Checked = dir.bRAI;
                cbDAO.Checked = dir.bDAO;
                cbAudioDetection.Checked = dir.bAudioDetection;
                SelectComboItem(cbPreBuffer, dir.bufferLength.ToString());
            }
            // The grid receives the folder's schedule list. With no folder, it gets a new empty
            // list.
            scheduleGrid.Tasks = dir != null ? dir.schedule : new List<Schedule.ScheduleTask>();
        }

        /// <summary>
        /// Selects the value; one the list lacks is added, so the box never shows another value.
        /// </summary>
        private static void SelectComboItem(ComboBox comboBox, string value)
        {
            // Add returns the new item's index, so a missing "7" is appended and selected in the
            // same step.
            int index = comboBox.Items.IndexOf(value);
            comboBox.SelectedIndex = index >= 0 ? index : comboBox.Items.Add(value);
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Redisplays the current selection whenever the tab changes, refreshing the controls
            // from the model.
            ShowSettings(CurrentCam, CurrentDir);
        }

        private void tbPort_Validated(object sender, EventArgs e)
        {
            if (CurrentCam == null) return;
            try
            {
                // Convert.ToUInt16 throws for text that is not a number or lies outside 0..65535,
                // such as "70000". The catch warns and puts the stored port back.
                ushort port = Convert.ToUInt16(tbPort.Text);
                // An unchanged port needs no new ID and marks nothing.
                if (port == CurrentCam.Device.conString.port) return;
                CurrentCam.Device.conString.port = port;
                // the tree finds a camera by its ID, which holds the port
                TreeNode node = TaskTree.SelectedNode.Level == 1 ? TaskTree.SelectedNode : TaskTree.SelectedNode.Parent;
                // The configuration's ID and the camera node's key are set to the same new value,
                // so later duplicate checks see the new port.
                node.Name = CurrentCam.ConfigurationID = CurrentCam.CreateConfigurationID();
                // All node titles are rebuilt after the change.
                UpdateTextInTaskTree();
                isConfigChanged = true;
            }
            catch (Exception)
            {
                MessageBox.Show(Messages.IncorrectInputData, Messages.CommonError, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                tbPort.Text = CurrentCam.Device.conString.port.ToString();
            }
        }

        private void tbLogin_Validated(object sender, EventArgs e)
        {
            // Only a real change marks the configuration unsent; leaving the box unchanged does
            // nothing.
            if (CurrentCam == null || tbLogin.Text == CurrentCam.Device.conString.login) return;
            CurrentCam.Device.conString.login = tbLogin.Text;
            isConfigChanged = true;
        }

        private void mtbPass_Validated(object sender, EventArgs e)
        {
            if (CurrentCam == null || mtbPass.Text == CurrentCam.Device.conString.password) return;
            CurrentCam.Device.conString.password = mtbPass.Text;
            isConfigChanged = true;
        }

        private void tbHDDLimit_ValueChanged(object sender, EventArgs e)
        {
            // The box holds megabytes and is converted to bytes: 2048 in the box gives
            // 2,147,483,648. An equal value is skipped, so redisplaying the same limit marks
            // nothing.
            if (CurrentDir == null || CurrentDir.spaceLimit == (long)tbHDDLimit.Value * MB) return;
            CurrentDir.spaceLimit = (long)tbHDDLimit.Value * MB;
            isConfigChanged = true;
        }

        private void btAddDir_Click(object sender, EventArgs e)
        {
            TreeNode node = TaskTree.SelectedNode;
            // A group has no camera to attach a folder to, so a group selection or no selection
            // does nothing. A folder selection adds to its camera.
            if (node == null || node.Level == 0) return;
            AddDir(node.Level == 1 ? node : node.Parent);
        }

        private void miAddDir_MouseUp(object sender, MouseEventArgs e)
        {
            btAddDir_Click(sender, e);
        }

        private void btAddDirToAll_Click(object sender, EventArgs e)
        {
            // Every camera of every group that lacks the typed path gets it. Cameras already
            // holding it are skipped silently, where AddDir alone would warn.
            foreach (TreeNode groupNode in TaskTree.Nodes)
                foreach (TreeNode camNode in groupNode.Nodes)
                    if (!camNode.Nodes.ContainsKey(tbDirPath.Text)) AddDir(camNode);
        }

        /// <summary>
        /// Adds the typed folder, with the shown file length and space limit, to the camera of the node.
        /// </summary>
        private void AddDir(TreeNode camNode)
        {
            // The path is the node key, so the same path twice under one camera is refused.
            if (camNode.Nodes.ContainsKey(tbDirPath.Text))
            {
                MessageBox.Show(string.Format(Messages.DirAlreadyExistsError, tbDirPath.Text), Messages.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The new folder takes the shown file length and megabyte limit; the remaining
            // arguments are fixed starting values.
            RecordDirectory dir = new RecordDirectory(tbDirPath.Text, tbDirLogin.Text, tbDirPass.Text, (int)nUDFileLengthLimit.Value, "",
                false, false, false, false, 0, (long)tbHDDLimit.Value * MB);
            ((Configuration)camNode.Tag).targets.Add(dir);
            // Model and tree change together: the folder joins the camera's targets and becomes a
            // child node keyed by its path, with the folder in Tag.
            camNode.Nodes.Add(dir.recDir, dir.recDir).Tag = dir;
            camNode.Expand();
            isConfigChanged = true;
        }

        private void btApplyToGroup_Click(object sender, EventArgs e)
        {
            // Copies the current camera's options to every camera of its group, itself included.
            // When a folder is shown, its folder options also go to every other folder of that
            // group.
            List<Configuration> group = RSConfig.FindAll(c => c.Group == CurrentCam.Group);
            ApplyToCams(group);
            if (CurrentDir != null) ApplyToDirs(group);
        }

        private void btApplyAllCams_Click(object sender, EventArgs e)
        {
            ApplyToCams(RSConfig);
        }

        private void btApplyAllDirs_Click(object sender, EventArgs e)
        {
            ApplyToDirs(RSConfig);
        }

        private void ApplyToCams(List<Configuration> configs)
        {
            foreach (Configuration config in configs)
            {
                // Only sound, container and delay are copied; address, port and credentials stay
                // per camera.
                config.bEnableSound = CurrentCam.bEnableSound;
                config.MediaContainer = CurrentCam.MediaContainer;
                config.Device.CommonProgramDelay = CurrentCam.Device.CommonProgramDelay;
            }
            isConfigChanged = true;
        }

        private void ApplyToDirs(List<Configuration> configs)
        {
            // The shown folder is skipped by reference; every other folder of the given cameras
            // receives its options.
            foreach (RecordDirectory dir in configs.SelectMany(c => c.targets).Where(d => d != CurrentDir))
            {
                dir.fileLenght = CurrentDir.fileLenght;
                dir.spaceLimit = CurrentDir.spaceLimit;
                dir.bufferLength = CurrentDir.bufferLength;
                dir.bRMD = CurrentDir.bRMD;
                dir.bRAI = CurrentDir.bRAI;
                dir.bDAO = CurrentDir.bDAO;
                dir.bAudioDetection = CurrentDir.bAudioDetection;
                // Each folder gets a new list built from Clone of every interval, not the shown
                // folder's list object.
                dir.schedule = CurrentDir.schedule.ConvertAll(t => (Schedule.ScheduleTask)t.Clone());
            }
            isConfigChanged = true;
        }

        private void cameraListCurrentStateButton_Click(object sender, EventArgs e)
        {
            try
            {
                StringBuilder text = new StringBuilder();
                // Builds one report line per status entry, in the form "ip:port name folder -
                // state lastError".
                foreach (RuntimeCamStatus s in SharedEnvironment.ServiceConfig.GetRuntimeStatus())
                    text.AppendLine(string.Format("{0}:{1} {2} {3} - {4} {5}", s.ip, s.port, s.deviceName, s.recDir, CameraState(s), s.lastFatalErrorMessage));
                // A plain modal window with a read-only, scrolling text box shows the report, and
                // the using block disposes it after it closes.
                using (Form form = new Form { Text = cameraListCurrentStateButton.Text, Icon = Items.FormIcon, Size = new Size(640, 320),
                    StartPosition = FormStartPosition.CenterScreen })
                {
                    form.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = text.ToString() });
                    form.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        private void cameraListMenuItem_Click(object sender, EventArgs e)
        {
            cameraListCurrentStateButton_Click(sender, e);
        }

        private static string CameraState(RuntimeCamStatus s)
        {
            // Order matters. A camera that is not connected gives the unknown status, and a
            // connected one that is not recording gives idle. While recording, the cause is chosen
            // as both motion and sensor, then motion, sensor, audio, and finally schedule when
            // none fired; motion and audio together therefore give by motion.
            if (s.curCamStatus != ConStatus.Connected) return Messages.StatusND;
            if (!s.bRecord) return Messages.StatusIdle;
            return Messages.StatusRecording + ": " + (s.bRMDoccured && s.bRAIoccured ? Messages.bySensorAndMotion
                : s.bRMDoccured ? Messages.byMotionDetection : s.bRAIoccured ? Messages.bySensorAlarm
                : s.bAudioDetectionOccured ? Messages.byAudioDetection : Messages.bySchedule);
        }

        #endregion

        #region Folder schedule

        private void btAddInterval_Click(object sender, EventArgs e)
        {
            scheduleGrid.AddInterval();
        }

        private void btUndo_Click(object sender, EventArgs e)
        {
            scheduleGrid.Undo();
        }

        private void btScheduleClear_Click(object sender, EventArgs e)
        {
            // Clearing the whole schedule asks first; adding and undo do not.
            if (MessageBox.Show(Messages.RemoveAllIntervalQuestion, Messages.Attention, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                scheduleGrid.Clear();
        }

        private void miDeleteInterval_MouseUp(object sender, MouseEventArgs e)
        {
            // One confirmation covers all the selected intervals, which are then deleted one by
            // one.
            if (MessageBox.Show(Messages.IntervalsRemoveConfirmation, Messages.Attention, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                foreach (Schedule.Interval interval in scheduleGrid.SelectedIntervals())
                    scheduleGrid.DeleteInterval(interval);
        }

        private void cmSchedule_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The menu opens only on an enabled grid with at least one interval selected.
            e.Cancel = !scheduleGrid.Enabled || scheduleGrid.SelectedIntervals().Count == 0;
        }

        #endregion

        #region Archive and logs

        private void tabPage3_Enter(object sender, EventArgs e)
        {
            // Rebuilds the archive tree with one node per distinct group. Each node gets an
            // empty-text placeholder child, so it shows an expand mark, and BeforeExpand later
            // replaces the placeholder with real data.
            isTaskTreeModify = true;
            tvArchiveFiles.BeginUpdate();
            tvArchiveFiles.Nodes.Clear();
            foreach (string group in RSConfig.Select(c => c.Group).Distinct())
                tvArchiveFiles.Nodes.Add(group, group).Nodes.Add("");
            tvArchiveFiles.EndUpdate();
            isTaskTreeModify = false;
        }

        /// <summary>
        /// Loads a node's children from the service's video archive: group, camera, date, folder, files.
        /// </summary>
        private void tvArchiveFiles_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            TreeNode node = e.Node;
            // Only a node whose sole child is the placeholder is loaded. Once filled, it keeps its
            // children, so opening it again does not query the service.
            if (node.Nodes.Count != 1 || node.Nodes[0].Text != "") return;
            try
            {
                Cursor = Cursors.WaitCursor;
                isTaskTreeModify = true;
                node.Nodes.Clear();
                IControlInterface service = SharedEnvironment.ServiceConfig;
                // Level 0 is a group, which lists cameras; 1 is a camera, listing dates; 2 is a
                // date, listing destination folders; 3 is a folder, listing files. Tags carry what
                // deeper levels need: configuration, date, folder path.
                switch (node.Level)
                {
                    case 0:
                        // The archive names cameras by device IP, and each configuration of this
                        // group with that IP gets a node.
                        foreach (DataRow row in service.GetCameraListFromVideoArchive(node.Text).Rows)
                            foreach (Configuration config in RSConfig.Where(c => c.Group == node.Text && c.Device.conString.ip == row["DEVICEIP"].ToString()))
                                AddArchiveNode(node, config.GetTitle(TypeArchiveCameraVeiw), config);
                        break;
                    case 1:
                        // Archive timestamps are cut to their date and deduplicated, so rows at
                        // 10:00 and 15:30 on one day give a single date node.
                        foreach (DateTime date in service.GetDateListForCameraFromVideoArchive(((Configuration)node.Tag).Device).Rows.Cast<DataRow>()
                            .Select(r => Convert.ToDateTime(r["ARCHDATE"]).Date).Distinct())
                            AddArchiveNode(node, date.ToShortDateString(), date);
                        break;
                    case 2:
                        foreach (DataRow row in service.GetDestinationListForDateCameraFromVideoArchive(((Configuration)node.Parent.Tag).Device, (DateTime)node.Tag).Rows)
                            AddArchiveNode(node, row["DESTINATION"].ToString(), row["DESTINATION"].ToString());
                        break;
                    case 3:
                        // Camera, folder and date come from the node's ancestors. Rows are
                        // filtered again by destination, and file nodes get no placeholder, which
                        // makes level 4 the leaf.
                        foreach (DataRow row in service.GetVideoArchive(((Configuration)node.Parent.Parent.Tag).Device, (string)node.Tag, (DateTime)node.Parent.Tag).Rows)
                            if (row["DESTINATION"].ToString() == (string)node.Tag) node.Nodes.Add(row["FILENAME"].ToString());
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                // Cleared in finally, so a failed load does not leave the flag raised.
                isTaskTreeModify = false;
                Cursor = Cursors.Default;
            }
        }

        private static void AddArchiveNode(TreeNode parent, string text, object tag)
        {
            // Stores the payload in Tag and adds a placeholder child, so the node can be expanded
            // and loaded later.
            TreeNode node = parent.Nodes.Add(text);
            node.Tag = tag;
            node.Nodes.Add("");
        }

        private void tvArchiveFiles_DoubleClick(object sender, EventArgs e)
        {
            // Only file nodes, level 4, open the player.
            if (tvArchiveFiles.SelectedNode != null && tvArchiveFiles.SelectedNode.Level == 4) btPlayer_Click(sender, e);
        }

        /// <summary>
        /// Opens the player with the selected archive file, or with the video index's archive when no file is selected.
        /// </summary>
        private void btPlayer_Click(object sender, EventArgs e)
        {
            try
            {
                TreeNode node = tvArchiveFiles.SelectedNode;
                List<string> files = new List<string>();
                if (node != null && node.Level == 4)
                {
                    // The file's folder is the level-3 node's Tag; its camera configuration sits
                    // three levels up.
                    string dir = (string)node.Parent.Tag;
                    string file = Path.Combine(dir, node.Text);
                    // A path this client cannot reach gets a warning, and nothing opens.
                    if (!File.Exists(file))
                    {
                        MessageBox.Show(string.Format(Messages.AccessibleFilesNotFound, file, ""), Messages.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // The test is a plain prefix match on the path. A file outside every folder
                    // configured for its camera still plays, after an informational notice.
                    if (!((Configuration)node.Parent.Parent.Parent.Tag).targets.Exists(d => dir.StartsWith(d.recDir)))
                        MessageBox.Show(string.Format(ErrorMessages.WrongFolderMessage, file), ErrorMessages.WrongFolderCaption,
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    files.Add(file);
                }
                // Without a file selected, the player opens empty.
                if (files.Count == 0) new MonthGridPlayerForm().Show();
                else new MonthGridPlayerForm().PlayFiles(files);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new VideoPlayerExecuteException(ex));
            }
        }

        private void eventsLogButton_Click(object sender, EventArgs e)
        {
            try
            {
                string logName = SharedEnvironment.ServiceConfig.GetEventsLogName();
                // A null or empty name means the service has no events log to show.
                if (string.IsNullOrEmpty(logName))
                {
                    MessageBox.Show(Messages.EmptyFileList, Messages.Information, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                MainLogViewer.KillIntervalChanged += MainLogViewer_KillIntervalChanged;
                MainLogViewer.ShowViewer(logName, Point.Empty);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        private void MainLogViewer_KillIntervalChanged(int interval)
        {
            // The viewer's kill interval is forwarded to the service.
            SharedEnvironment.ServiceConfig.SetLogKillInterval(interval);
        }

        private void errorLogButton_Click(object sender, EventArgs e)
        {
            try
            {
                IControlInterface service = SharedEnvironment.ServiceConfig;
                TemporaryFileReader reader = service.GetErrorLogReader();
                // A null reader means the service has no error log.
                if (reader == null)
                {
                    MessageBox.Show(Messages.EmptyErrorLog, Messages.Information, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // The viewer gets the service's clean-up and reader methods, so it can clear and
                // reload the log itself.
                ErrorLog.Show(reader, service.ErrorLogCleanUp, service.GetErrorLogReader);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new ErrorLogShowException(ex));
            }
        }

        #endregion

        #region Application settings

        private void tabPageSettings_Enter(object sender, EventArgs e)
        {
            // Unsent application edits stay on screen; otherwise the tab is refreshed from the
            // loaded settings.
            if (!isConfOptionsChanged) ShowAppSettings();
        }

        private void ShowAppSettings()
        {
            // There is nothing to show before the first load.
            if (currentServiceSettings == null) return;
            cbNotifyMsg.Checked = currentServiceSettings.messageUserNotify;
            cbNotifyBeep.Checked = currentServiceSettings.beepUserNotify;
            cbAutoSwitchCamerasMotionDetector.Checked = currentServiceSettings.AutoSwitchCamerasMotionDetector;
            cbDBServer.Text = currentServiceSettings.dbServer;
            tbDBName.Text = currentServiceSettings.dbName;
            tbDBLogin.Text = currentServiceSettings.dbLogin;
            tbDBPass.Text = currentServiceSettings.dbPass;
            // index 0 is every day, 1..7 Monday..Sunday (RestartSchedule's order)
            CheckBox[] days = { cbEvr, cbMon, cbTue, cbWed, cbThu, cbFri, cbSat, cbSun };
            DateTimePicker[] times = { dtpEvr, dtpMon, dtpTue, dtpWed, dtpThu, dtpFri, dtpSat, dtpSun };
            // Raised while the restart boxes are filled from the settings and lowered once all
            // eight are done.
            isRestartScheduleInitMode = true;
            for (int dow = 0; dow < days.Length; dow++)
            {
                // A day's time picker is enabled exactly when its checkbox is checked.
                days[dow].Checked = times[dow].Enabled = currentServiceSettings.restartSchedule.GetEnabling(dow);
                // Only the time matters: the stored TimeSpan is added to today's date, so 03:30
                // shows as today at 03:30.
                times[dow].Value = DateTime.Today.Add(currentServiceSettings.restartSchedule[dow]);
            }
            isRestartScheduleInitMode = false;
        }

        /// <summary>
        /// The database fields and the language are taken from the controls only when the settings are sent.
        /// </summary>
        private void TakeAppSettings()
        {
            currentServiceSettings.dbServer = cbDBServer.Text;
            currentServiceSettings.dbName = tbDBName.Text;
            currentServiceSettings.dbLogin = tbDBLogin.Text;
            currentServiceSettings.dbPass = tbDBPass.Text;
            currentServiceSettings.AppCulture = proxyAppCulture;
        }

        private void btSaveAppSettings_Click(object sender, EventArgs e)
        {
            try
            {
                TakeAppSettings();
                // Sends only the application settings, not the cameras.
                SharedEnvironment.ServiceConfig.SetAppSettings(currentServiceSettings);
                // the archive player of this client reads the video index server from the client's own settings
                ApplicationEnviroment.WriteAppSettings(new System.Collections.Hashtable { { "dbServer", currentServiceSettings.dbServer },
                    { "dbName", currentServiceSettings.dbName }, { "dbLogin", currentServiceSettings.dbLogin }, { "dbPass", currentServiceSettings.dbPass } });
                // Only the settings flag is cleared; unsent camera edits stay marked.
                isConfOptionsChanged = false;
                LanguageChangeApply();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new ConfigurationSavingException(ex));
            }
        }

        private void cbNotifyMsg_CheckedChanged(object sender, EventArgs e)
        {
            // Ignores the echo when ShowAppSettings sets the box to the stored value; only a real
            // change marks the settings unsent.
            if (currentServiceSettings == null || cbNotifyMsg.Checked == currentServiceSettings.messageUserNotify) return;
            currentServiceSettings.messageUserNotify = cbNotifyMsg.Checked;
            isConfOptionsChanged = true;
        }

        private void cbNotify_CheckedChanged(object sender, EventArgs e)
        {
            if (currentServiceSettings == null || cbNotifyBeep.Checked == currentServiceSettings.beepUserNotify) return;
            currentServiceSettings.beepUserNotify = cbNotifyBeep.Checked;
            isConfOptionsChanged = true;
        }

        private void btRefreshDBServers_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                // The list is cleared before the network query, so a failed query leaves it empty.
                cbDBServer.Items.Clear();
                // A named instance is joined as server\instance, and a default instance is just
                // the server name: server SRV with instance SQLEXPRESS gives SRV\SQLEXPRESS.
                foreach (DataRow row in SqlDataSourceEnumerator.Instance.GetDataSources().Rows)
                    cbDBServer.Items.Add(row["InstanceName"].ToString() == "" ? row["ServerName"].ToString() : row["ServerName"] + "\\" + row["InstanceName"]);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// The client's own setting, kept in its settings file.
        /// </summary>
        private void cbMinimizeToTray_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                ApplicationEnviroment.WriteAppSettings("minimizeToTray", cbMinimizeToTray.Checked);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        #endregion

        #region Licence and about

        private void tabPage6_Enter(object sender, EventArgs e)
        {
            try
            {
                label19.Text = Application.ProductVersion;
                // Shows the number of cameras the service reports as available.
                label21.Text = SharedEnvironment.ServiceConfig.GetAvalCamNum().ToString();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Hands the chosen key file to the service (create, write, close), which keeps it beside itself.
        /// </summary>
        private void btAddKey_Click(object sender, EventArgs e)
        {
            if (openKeyFileDialog.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                // The whole file is read on this machine and passed to the service as bytes.
                byte[] key = File.ReadAllBytes(openKeyFileDialog.FileName);
                IControlInterface service = SharedEnvironment.ServiceConfig;
                service.WriteKeyFile(0, null, 0);
                // The length passed is the file's full byte count, sent in one write.
                service.WriteKeyFile(1, key, key.Length);
                service.WriteKeyFile(2, null, 0);
                MessageBox.Show(string.Format(Messages.KeyFileAdded, openKeyFileDialog.FileName, ""), Messages.Information, MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Refreshes the version and available-camera labels once the key is in place.
                tabPage6_Enter(sender, e);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// The service registers the configuration's cameras against the key when it is given the configuration.
        /// </summary>
        private void btRegisterCams_Click(object sender, EventArgs e)
        {
            StoreConfiguration(true);
        }

        #endregion

        #region Window, tray, exit

        private void MainController_SizeChanged(object sender, EventArgs e)
        {
            // Only a minimize with the tray option on hides the window; the tray icon stands in
            // for it until it is shown again.
            if (WindowState != FormWindowState.Minimized || !cbMinimizeToTray.Checked) return;
            Hide();
            notifyIcon.Visible = true;
        }

        private void notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) formShowMenuItem_Click(sender, e);
        }

        private void formShowMenuItem_Click(object sender, EventArgs e)
        {
            // Shows, restores and activates the window, then hides the tray icon again.
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
            notifyIcon.Visible = false;
        }

        private void btExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void MainController_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A background send is still running, so closing is refused with a warning until it
            // completes.
            if (isStoring)
            {
                MessageBox.Show(Messages.ConfigChangedMessage, Messages.ConfigChangedCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
                return;
            }
            // the players are windows of their own: each is closed here (it asks its exit question and stops its
            // playback threads), and a player left open keeps the client open
            foreach (Form player in Application.OpenForms.OfType<MonthGridPlayerForm>().ToArray())
            {
                player.Close();
                if (!player.IsDisposed)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // Unsent edits are offered for sending only while connected. OK sends synchronously
            // before closing goes on; Cancel closes without sending.
            if ((isConfigChanged || isConfOptionsChanged) && SharedEnvironment.ServiceConfig != null &&
                MessageBox.Show(Messages.ConfigChangedMessage, Messages.ConfigChangedCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                StoreConfiguration(false);
            // Timers and messenger stop, the shortcut handler subscribed in Load is removed, and
            // the tray icon is hidden.
            serviceStatusTimer.Stop();
            runner.Stop();
            UserMessenger.Stop();
            MessageFilter.ShorticutPressedEvent -= MessageFilter_ShorticutPressedEvent;
            notifyIcon.Visible = false;
        }

        #endregion
    }
}
