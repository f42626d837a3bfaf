namespace EvbeVex
{
	partial class MainController
	{
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainController));
			this.startService = new System.Windows.Forms.Button();
			this.stopService = new System.Windows.Forms.Button();
			this.serviceStatusTimer = new System.Windows.Forms.Timer(this.components);
			this.StartRecordbutton = new System.Windows.Forms.Button();
			this.StopRecordbutton = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.TaskTree = new System.Windows.Forms.TreeView();
			this.cmMainCamerasList = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.tsMainCamerasListVeiw = new System.Windows.Forms.ToolStripMenuItem();
			this.tsOnlyIp = new System.Windows.Forms.ToolStripMenuItem();
			this.tsOnlyName = new System.Windows.Forms.ToolStripMenuItem();
			this.tsIpAndName = new System.Windows.Forms.ToolStripMenuItem();
			this.tsRenameDevice = new System.Windows.Forms.ToolStripMenuItem();
			this.cmTree = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miAddDir = new System.Windows.Forms.ToolStripMenuItem();
			this.miDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.DeleteObjectButton = new System.Windows.Forms.Button();
			this.lDirName = new System.Windows.Forms.Label();
			this.lCamName = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.tbGroupName = new System.Windows.Forms.TextBox();
			this.AddGroupButton = new System.Windows.Forms.Button();
			this.SearchButton = new System.Windows.Forms.Button();
			this.AddCamButton = new System.Windows.Forms.Button();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.btnOpenWithIE = new System.Windows.Forms.Button();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.tbHDDLimit = new System.Windows.Forms.NumericUpDown();
			this.cbSound = new System.Windows.Forms.CheckBox();
			this.MediaContainerCb = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label29 = new System.Windows.Forms.Label();
			this.nUDFileLengthLimit = new System.Windows.Forms.NumericUpDown();
			this.label28 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.label15 = new System.Windows.Forms.Label();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.btBrowseDir = new System.Windows.Forms.Button();
			this.tbDirPass = new System.Windows.Forms.TextBox();
			this.label27 = new System.Windows.Forms.Label();
			this.label26 = new System.Windows.Forms.Label();
			this.label25 = new System.Windows.Forms.Label();
			this.tbDirLogin = new System.Windows.Forms.TextBox();
			this.tbDirPath = new System.Windows.Forms.TextBox();
			this.btAddDir = new System.Windows.Forms.Button();
			this.btAddDirToAll = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.bRfreshProfileInfo = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.cbProfile = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.tbPort = new System.Windows.Forms.TextBox();
			this.tbLogin = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.mtbPass = new System.Windows.Forms.MaskedTextBox();
			this.cameraListCurrentStateButton = new System.Windows.Forms.Button();
			this.btApplyToGroup = new System.Windows.Forms.Button();
			this.btApplyAllCams = new System.Windows.Forms.Button();
			this.btApplyAllDirs = new System.Windows.Forms.Button();
			this.tabPageSchedule = new System.Windows.Forms.TabPage();
			this.groupBoxRestartSchedule = new System.Windows.Forms.GroupBox();
			this.dtpEvr = new System.Windows.Forms.DateTimePicker();
			this.cbEvr = new System.Windows.Forms.CheckBox();
			this.dtpSun = new System.Windows.Forms.DateTimePicker();
			this.cbSun = new System.Windows.Forms.CheckBox();
			this.dtpSat = new System.Windows.Forms.DateTimePicker();
			this.cbSat = new System.Windows.Forms.CheckBox();
			this.dtpFri = new System.Windows.Forms.DateTimePicker();
			this.cbFri = new System.Windows.Forms.CheckBox();
			this.dtpThu = new System.Windows.Forms.DateTimePicker();
			this.cbThu = new System.Windows.Forms.CheckBox();
			this.dtpWed = new System.Windows.Forms.DateTimePicker();
			this.cbWed = new System.Windows.Forms.CheckBox();
			this.dtpTue = new System.Windows.Forms.DateTimePicker();
			this.cbTue = new System.Windows.Forms.CheckBox();
			this.dtpMon = new System.Windows.Forms.DateTimePicker();
			this.cbMon = new System.Windows.Forms.CheckBox();
			this.groupBoxFolderSchedule = new System.Windows.Forms.GroupBox();
			this.dgvSchedule = new System.Windows.Forms.DataGridView();
			this.DayOfWeek = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.cmSchedule = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miDeleteInterval = new System.Windows.Forms.ToolStripMenuItem();
			this.btScheduleClear = new System.Windows.Forms.Button();
			this.btUndo = new System.Windows.Forms.Button();
			this.btAddInterval = new System.Windows.Forms.Button();
			this.tabPage4 = new System.Windows.Forms.TabPage();
			this.cbPostBuffer = new System.Windows.Forms.ComboBox();
			this.label30 = new System.Windows.Forms.Label();
			this.btAudioDetectorSettings = new System.Windows.Forms.Button();
			this.cbAudioDetection = new System.Windows.Forms.CheckBox();
			this.cbDAO = new System.Windows.Forms.CheckBox();
			this.cbRAI = new System.Windows.Forms.CheckBox();
			this.cbPreBuffer = new System.Windows.Forms.ComboBox();
			this.label9 = new System.Windows.Forms.Label();
			this.cbRMD = new System.Windows.Forms.CheckBox();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.btPlayer = new System.Windows.Forms.Button();
			this.tvArchiveFiles = new System.Windows.Forms.TreeView();
			this.cmArchive = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.tsArchiveVeiw = new System.Windows.Forms.ToolStripMenuItem();
			this.tsOnlyIp_onArchive = new System.Windows.Forms.ToolStripMenuItem();
			this.tsOnlyName_onArchive = new System.Windows.Forms.ToolStripMenuItem();
			this.tsIpAndName_onArchive = new System.Windows.Forms.ToolStripMenuItem();
			this.eventsLogButton = new System.Windows.Forms.Button();
			this.errorLogButton = new System.Windows.Forms.Button();
			this.tabPageSettings = new System.Windows.Forms.TabPage();
			this.cbAutoSwitchCamerasMotionDetector = new System.Windows.Forms.CheckBox();
			this.gbLanguage = new System.Windows.Forms.GroupBox();
			this.cbMinimizeToTray = new System.Windows.Forms.CheckBox();
			this.gbDBServer = new System.Windows.Forms.GroupBox();
			this.btRestoreDatabase = new System.Windows.Forms.Button();
			this.label23 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.btRefreshDBServers = new System.Windows.Forms.Button();
			this.tbDBPass = new System.Windows.Forms.TextBox();
			this.tbDBLogin = new System.Windows.Forms.TextBox();
			this.tbDBName = new System.Windows.Forms.TextBox();
			this.cbDBServer = new System.Windows.Forms.ComboBox();
			this.gbNotify = new System.Windows.Forms.GroupBox();
			this.cbNotifyMsg = new System.Windows.Forms.CheckBox();
			this.cbNotifyBeep = new System.Windows.Forms.CheckBox();
			this.btSaveAppSettings = new System.Windows.Forms.Button();
			this.tabPage6 = new System.Windows.Forms.TabPage();
			this.label18 = new System.Windows.Forms.Label();
			this.lblSupportMail = new System.Windows.Forms.LinkLabel();
			this.label24 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.btAddKey = new System.Windows.Forms.Button();
			this.btRegisterCams = new System.Windows.Forms.Button();
			this.label22 = new System.Windows.Forms.Label();
			this.label21 = new System.Windows.Forms.Label();
			this.label20 = new System.Windows.Forms.Label();
			this.label19 = new System.Windows.Forms.Label();
			this.label17 = new System.Windows.Forms.Label();
			this.label16 = new System.Windows.Forms.Label();
			this.pbLogo = new System.Windows.Forms.PictureBox();
			this.SetConfButton = new System.Windows.Forms.Button();
			this.GetConfButton = new System.Windows.Forms.Button();
			this.fbRecordDir = new System.Windows.Forms.FolderBrowserDialog();
			this.btExit = new System.Windows.Forms.Button();
			this.ssServiceStatus = new System.Windows.Forms.StatusStrip();
			this.sslCommonStatus = new System.Windows.Forms.ToolStripStatusLabel();
			this.sslWorkStatus = new System.Windows.Forms.ToolStripStatusLabel();
			this.sslUsedProtocol = new System.Windows.Forms.ToolStripStatusLabel();
			this.StoreConfigurationRuningStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.notifyIconContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.formShowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cameraListMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openKeyFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.runner = new System.Windows.Forms.Timer(this.components);
			this.button1 = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.cmMainCamerasList.SuspendLayout();
			this.cmTree.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.tabControl.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.groupBox5.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.tbHDDLimit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nUDFileLengthLimit)).BeginInit();
			this.groupBox4.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.tabPageSchedule.SuspendLayout();
			this.groupBoxRestartSchedule.SuspendLayout();
			this.groupBoxFolderSchedule.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgvSchedule)).BeginInit();
			this.cmSchedule.SuspendLayout();
			this.tabPage4.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.cmArchive.SuspendLayout();
			this.tabPageSettings.SuspendLayout();
			this.gbDBServer.SuspendLayout();
			this.gbNotify.SuspendLayout();
			this.tabPage6.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
			this.ssServiceStatus.SuspendLayout();
			this.notifyIconContextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// startService
			// 
			resources.ApplyResources(this.startService, "startService");
			this.startService.Name = "startService";
			this.startService.UseVisualStyleBackColor = true;
			this.startService.Click += new System.EventHandler(this.startService_Click);
			// 
			// stopService
			// 
			resources.ApplyResources(this.stopService, "stopService");
			this.stopService.Name = "stopService";
			this.stopService.UseVisualStyleBackColor = true;
			this.stopService.Click += new System.EventHandler(this.stopService_Click);
			// 
			// serviceStatusTimer
			// 
			this.serviceStatusTimer.Interval = 500;
			this.serviceStatusTimer.Tick += new System.EventHandler(this.serviceStatusTimer_Tick);
			// 
			// StartRecordbutton
			// 
			resources.ApplyResources(this.StartRecordbutton, "StartRecordbutton");
			this.StartRecordbutton.Name = "StartRecordbutton";
			this.StartRecordbutton.UseVisualStyleBackColor = true;
			this.StartRecordbutton.Click += new System.EventHandler(this.StartRecordbutton_Click);
			// 
			// StopRecordbutton
			// 
			resources.ApplyResources(this.StopRecordbutton, "StopRecordbutton");
			this.StopRecordbutton.Name = "StopRecordbutton";
			this.StopRecordbutton.UseVisualStyleBackColor = true;
			this.StopRecordbutton.Click += new System.EventHandler(this.StopRecordbutton_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.startService);
			this.groupBox1.Controls.Add(this.stopService);
			this.groupBox1.Controls.Add(this.StopRecordbutton);
			this.groupBox1.Controls.Add(this.StartRecordbutton);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// TaskTree
			// 
			this.TaskTree.ContextMenuStrip = this.cmMainCamerasList;
			this.TaskTree.HideSelection = false;
			resources.ApplyResources(this.TaskTree, "TaskTree");
			this.TaskTree.Name = "TaskTree";
			this.TaskTree.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.TaskTree_BeforeSelect);
			this.TaskTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TaskTree_AfterSelect);
			this.TaskTree.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TaskTree_KeyUp);
			this.TaskTree.MouseClick += new System.Windows.Forms.MouseEventHandler(this.TaskTree_MouseClick);
			// 
			// cmMainCamerasList
			// 
			this.cmMainCamerasList.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsMainCamerasListVeiw,
			this.tsRenameDevice});
			this.cmMainCamerasList.Name = "cmMainCamerasList";
			resources.ApplyResources(this.cmMainCamerasList, "cmMainCamerasList");
			// 
			// tsMainCamerasListVeiw
			// 
			this.tsMainCamerasListVeiw.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsOnlyIp,
			this.tsOnlyName,
			this.tsIpAndName});
			this.tsMainCamerasListVeiw.Name = "tsMainCamerasListVeiw";
			resources.ApplyResources(this.tsMainCamerasListVeiw, "tsMainCamerasListVeiw");
			// 
			// tsOnlyIp
			// 
			this.tsOnlyIp.CheckOnClick = true;
			this.tsOnlyIp.Name = "tsOnlyIp";
			resources.ApplyResources(this.tsOnlyIp, "tsOnlyIp");
			this.tsOnlyIp.Click += new System.EventHandler(this.rb_MainCamerasListVeiw_CheckedChanged);
			// 
			// tsOnlyName
			// 
			this.tsOnlyName.CheckOnClick = true;
			this.tsOnlyName.Name = "tsOnlyName";
			resources.ApplyResources(this.tsOnlyName, "tsOnlyName");
			this.tsOnlyName.Click += new System.EventHandler(this.rb_MainCamerasListVeiw_CheckedChanged);
			// 
			// tsIpAndName
			// 
			this.tsIpAndName.CheckOnClick = true;
			this.tsIpAndName.Name = "tsIpAndName";
			resources.ApplyResources(this.tsIpAndName, "tsIpAndName");
			this.tsIpAndName.Click += new System.EventHandler(this.rb_MainCamerasListVeiw_CheckedChanged);
			// 
			// tsRenameDevice
			// 
			this.tsRenameDevice.Name = "tsRenameDevice";
			resources.ApplyResources(this.tsRenameDevice, "tsRenameDevice");
			this.tsRenameDevice.Click += new System.EventHandler(this.tsRenameDevice_Click);
			// 
			// cmTree
			// 
			this.cmTree.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.miAddDir,
			this.miDelete});
			this.cmTree.Name = "cmTree";
			resources.ApplyResources(this.cmTree, "cmTree");
			// 
			// miAddDir
			// 
			this.miAddDir.Name = "miAddDir";
			resources.ApplyResources(this.miAddDir, "miAddDir");
			this.miAddDir.MouseUp += new System.Windows.Forms.MouseEventHandler(this.miAddDir_MouseUp);
			// 
			// miDelete
			// 
			this.miDelete.Name = "miDelete";
			resources.ApplyResources(this.miDelete, "miDelete");
			this.miDelete.MouseUp += new System.Windows.Forms.MouseEventHandler(this.miDelete_MouseUp);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.DeleteObjectButton);
			this.groupBox2.Controls.Add(this.lDirName);
			this.groupBox2.Controls.Add(this.lCamName);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.tbGroupName);
			this.groupBox2.Controls.Add(this.AddGroupButton);
			this.groupBox2.Controls.Add(this.SearchButton);
			this.groupBox2.Controls.Add(this.AddCamButton);
			this.groupBox2.Controls.Add(this.tabControl);
			this.groupBox2.Controls.Add(this.TaskTree);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// DeleteObjectButton
			// 
			resources.ApplyResources(this.DeleteObjectButton, "DeleteObjectButton");
			this.DeleteObjectButton.Name = "DeleteObjectButton";
			this.DeleteObjectButton.UseVisualStyleBackColor = true;
			this.DeleteObjectButton.Click += new System.EventHandler(this.DeleteObjectButton_Click);
			// 
			// lDirName
			// 
			resources.ApplyResources(this.lDirName, "lDirName");
			this.lDirName.Name = "lDirName";
			// 
			// lCamName
			// 
			resources.ApplyResources(this.lCamName, "lCamName");
			this.lCamName.Name = "lCamName";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// tbGroupName
			// 
			resources.ApplyResources(this.tbGroupName, "tbGroupName");
			this.tbGroupName.Name = "tbGroupName";
			this.tbGroupName.TextChanged += new System.EventHandler(this.tbGroupName_TextChanged);
			this.tbGroupName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbGroupName_KeyPress);
			// 
			// AddGroupButton
			// 
			resources.ApplyResources(this.AddGroupButton, "AddGroupButton");
			this.AddGroupButton.Name = "AddGroupButton";
			this.AddGroupButton.UseVisualStyleBackColor = true;
			this.AddGroupButton.Click += new System.EventHandler(this.AddGroupButton_Click);
			// 
			// SearchButton
			// 
			resources.ApplyResources(this.SearchButton, "SearchButton");
			this.SearchButton.Name = "SearchButton";
			this.SearchButton.UseVisualStyleBackColor = true;
			this.SearchButton.Click += new System.EventHandler(this.SearchButton_Click);
			// 
			// AddCamButton
			// 
			resources.ApplyResources(this.AddCamButton, "AddCamButton");
			this.AddCamButton.Name = "AddCamButton";
			this.AddCamButton.UseVisualStyleBackColor = true;
			this.AddCamButton.Click += new System.EventHandler(this.AddCamButton_Click);
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tabPage1);
			this.tabControl.Controls.Add(this.tabPageSchedule);
			this.tabControl.Controls.Add(this.tabPage4);
			this.tabControl.Controls.Add(this.tabPage3);
			this.tabControl.Controls.Add(this.tabPageSettings);
			this.tabControl.Controls.Add(this.tabPage6);
			resources.ApplyResources(this.tabControl, "tabControl");
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			this.tabControl.Deselecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tabControl_Deselecting);
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.btnOpenWithIE);
			this.tabPage1.Controls.Add(this.groupBox5);
			this.tabPage1.Controls.Add(this.groupBox4);
			this.tabPage1.Controls.Add(this.groupBox3);
			this.tabPage1.Controls.Add(this.cameraListCurrentStateButton);
			this.tabPage1.Controls.Add(this.btApplyToGroup);
			this.tabPage1.Controls.Add(this.btApplyAllCams);
			this.tabPage1.Controls.Add(this.btApplyAllDirs);
			resources.ApplyResources(this.tabPage1, "tabPage1");
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// btnOpenWithIE
			// 
			resources.ApplyResources(this.btnOpenWithIE, "btnOpenWithIE");
			this.btnOpenWithIE.Name = "btnOpenWithIE";
			this.btnOpenWithIE.UseVisualStyleBackColor = true;
			this.btnOpenWithIE.Click += new System.EventHandler(this.btnOpenWithIE_Click);
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.tbHDDLimit);
			this.groupBox5.Controls.Add(this.cbSound);
			this.groupBox5.Controls.Add(this.MediaContainerCb);
			this.groupBox5.Controls.Add(this.label4);
			this.groupBox5.Controls.Add(this.label29);
			this.groupBox5.Controls.Add(this.nUDFileLengthLimit);
			this.groupBox5.Controls.Add(this.label28);
			this.groupBox5.Controls.Add(this.label14);
			this.groupBox5.Controls.Add(this.label15);
			resources.ApplyResources(this.groupBox5, "groupBox5");
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.TabStop = false;
			// 
			// tbHDDLimit
			// 
			resources.ApplyResources(this.tbHDDLimit, "tbHDDLimit");
			this.tbHDDLimit.Maximum = new decimal(new int[] {
			65536,
			0,
			0,
			0});
			this.tbHDDLimit.Minimum = new decimal(new int[] {
			4096,
			0,
			0,
			0});
			this.tbHDDLimit.Name = "tbHDDLimit";
			this.tbHDDLimit.Value = new decimal(new int[] {
			4096,
			0,
			0,
			0});
			this.tbHDDLimit.ValueChanged += new System.EventHandler(this.tbHDDLimit_ValueChanged);
			this.tbHDDLimit.Leave += new System.EventHandler(this.tbHDDLimit_Leave);
			// 
			// cbSound
			// 
			resources.ApplyResources(this.cbSound, "cbSound");
			this.cbSound.Name = "cbSound";
			this.cbSound.UseVisualStyleBackColor = true;
			this.cbSound.CheckedChanged += new System.EventHandler(this.cbNSound_CheckedChanged);
			// 
			// MediaContainerCb
			// 
			this.MediaContainerCb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.MediaContainerCb, "MediaContainerCb");
			this.MediaContainerCb.FormattingEnabled = true;
			this.MediaContainerCb.Name = "MediaContainerCb";
			this.MediaContainerCb.SelectedIndexChanged += new System.EventHandler(this.MediaContainerCb_SelectedIndexChanged);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// label29
			// 
			resources.ApplyResources(this.label29, "label29");
			this.label29.Name = "label29";
			// 
			// nUDFileLengthLimit
			// 
			resources.ApplyResources(this.nUDFileLengthLimit, "nUDFileLengthLimit");
			this.nUDFileLengthLimit.Maximum = new decimal(new int[] {
			30,
			0,
			0,
			0});
			this.nUDFileLengthLimit.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.nUDFileLengthLimit.Name = "nUDFileLengthLimit";
			this.nUDFileLengthLimit.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.nUDFileLengthLimit.ValueChanged += new System.EventHandler(this.nUDFileLengthLimit_Validated);
			// 
			// label28
			// 
			resources.ApplyResources(this.label28, "label28");
			this.label28.Name = "label28";
			// 
			// label14
			// 
			resources.ApplyResources(this.label14, "label14");
			this.label14.Name = "label14";
			// 
			// label15
			// 
			resources.ApplyResources(this.label15, "label15");
			this.label15.Name = "label15";
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.btBrowseDir);
			this.groupBox4.Controls.Add(this.tbDirPass);
			this.groupBox4.Controls.Add(this.label27);
			this.groupBox4.Controls.Add(this.label26);
			this.groupBox4.Controls.Add(this.label25);
			this.groupBox4.Controls.Add(this.tbDirLogin);
			this.groupBox4.Controls.Add(this.tbDirPath);
			this.groupBox4.Controls.Add(this.btAddDir);
			this.groupBox4.Controls.Add(this.btAddDirToAll);
			resources.ApplyResources(this.groupBox4, "groupBox4");
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.TabStop = false;
			// 
			// btBrowseDir
			// 
			resources.ApplyResources(this.btBrowseDir, "btBrowseDir");
			this.btBrowseDir.Name = "btBrowseDir";
			this.btBrowseDir.UseVisualStyleBackColor = true;
			this.btBrowseDir.Click += new System.EventHandler(this.btBrowseDir_Click);
			// 
			// tbDirPass
			// 
			resources.ApplyResources(this.tbDirPass, "tbDirPass");
			this.tbDirPass.Name = "tbDirPass";
			this.tbDirPass.Validated += new System.EventHandler(this.tbDirPass_Validated);
			// 
			// label27
			// 
			resources.ApplyResources(this.label27, "label27");
			this.label27.Name = "label27";
			// 
			// label26
			// 
			resources.ApplyResources(this.label26, "label26");
			this.label26.Name = "label26";
			// 
			// label25
			// 
			resources.ApplyResources(this.label25, "label25");
			this.label25.Name = "label25";
			// 
			// tbDirLogin
			// 
			resources.ApplyResources(this.tbDirLogin, "tbDirLogin");
			this.tbDirLogin.Name = "tbDirLogin";
			this.tbDirLogin.Validated += new System.EventHandler(this.tbDirLogin_Validated);
			// 
			// tbDirPath
			// 
			resources.ApplyResources(this.tbDirPath, "tbDirPath");
			this.tbDirPath.Name = "tbDirPath";
			this.tbDirPath.TextChanged += new System.EventHandler(this.tbDirPath_TextChanged);
			this.tbDirPath.Validated += new System.EventHandler(this.tbDirPath_Validated);
			// 
			// btAddDir
			// 
			resources.ApplyResources(this.btAddDir, "btAddDir");
			this.btAddDir.Name = "btAddDir";
			this.btAddDir.UseVisualStyleBackColor = true;
			this.btAddDir.Click += new System.EventHandler(this.btAddDir_Click);
			// 
			// btAddDirToAll
			// 
			resources.ApplyResources(this.btAddDirToAll, "btAddDirToAll");
			this.btAddDirToAll.Name = "btAddDirToAll";
			this.btAddDirToAll.UseVisualStyleBackColor = true;
			this.btAddDirToAll.Click += new System.EventHandler(this.btAddDirToAll_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.bRfreshProfileInfo);
			this.groupBox3.Controls.Add(this.label3);
			this.groupBox3.Controls.Add(this.cbProfile);
			this.groupBox3.Controls.Add(this.label7);
			this.groupBox3.Controls.Add(this.tbPort);
			this.groupBox3.Controls.Add(this.tbLogin);
			this.groupBox3.Controls.Add(this.label5);
			this.groupBox3.Controls.Add(this.label6);
			this.groupBox3.Controls.Add(this.mtbPass);
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// bRfreshProfileInfo
			// 
			resources.ApplyResources(this.bRfreshProfileInfo, "bRfreshProfileInfo");
			this.bRfreshProfileInfo.Name = "bRfreshProfileInfo";
			this.bRfreshProfileInfo.UseVisualStyleBackColor = true;
			this.bRfreshProfileInfo.Click += new System.EventHandler(this.bRfreshProfileInfo_Click);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// cbProfile
			// 
			this.cbProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbProfile.FormattingEnabled = true;
			resources.ApplyResources(this.cbProfile, "cbProfile");
			this.cbProfile.Name = "cbProfile";
			this.cbProfile.SelectionChangeCommitted += new System.EventHandler(this.cbProfile_SelectionChangeCommitted);
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// tbPort
			// 
			resources.ApplyResources(this.tbPort, "tbPort");
			this.tbPort.Name = "tbPort";
			this.tbPort.Validated += new System.EventHandler(this.tbPort_Validated);
			// 
			// tbLogin
			// 
			resources.ApplyResources(this.tbLogin, "tbLogin");
			this.tbLogin.Name = "tbLogin";
			this.tbLogin.Validated += new System.EventHandler(this.tbLogin_Validated);
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// mtbPass
			// 
			resources.ApplyResources(this.mtbPass, "mtbPass");
			this.mtbPass.Name = "mtbPass";
			this.mtbPass.PasswordChar = '*';
			this.mtbPass.Validated += new System.EventHandler(this.mtbPass_Validated);
			// 
			// cameraListCurrentStateButton
			// 
			resources.ApplyResources(this.cameraListCurrentStateButton, "cameraListCurrentStateButton");
			this.cameraListCurrentStateButton.Name = "cameraListCurrentStateButton";
			this.cameraListCurrentStateButton.UseVisualStyleBackColor = true;
			this.cameraListCurrentStateButton.Click += new System.EventHandler(this.cameraListCurrentStateButton_Click);
			// 
			// btApplyToGroup
			// 
			resources.ApplyResources(this.btApplyToGroup, "btApplyToGroup");
			this.btApplyToGroup.Name = "btApplyToGroup";
			this.btApplyToGroup.UseVisualStyleBackColor = true;
			this.btApplyToGroup.Click += new System.EventHandler(this.btApplyToGroup_Click);
			// 
			// btApplyAllCams
			// 
			resources.ApplyResources(this.btApplyAllCams, "btApplyAllCams");
			this.btApplyAllCams.Name = "btApplyAllCams";
			this.btApplyAllCams.UseVisualStyleBackColor = true;
			this.btApplyAllCams.Click += new System.EventHandler(this.btApplyAllCams_Click);
			// 
			// btApplyAllDirs
			// 
			resources.ApplyResources(this.btApplyAllDirs, "btApplyAllDirs");
			this.btApplyAllDirs.Name = "btApplyAllDirs";
			this.btApplyAllDirs.UseVisualStyleBackColor = true;
			this.btApplyAllDirs.Click += new System.EventHandler(this.btApplyAllDirs_Click);
			// 
			// tabPageSchedule
			// 
			this.tabPageSchedule.Controls.Add(this.groupBoxRestartSchedule);
			this.tabPageSchedule.Controls.Add(this.groupBoxFolderSchedule);
			resources.ApplyResources(this.tabPageSchedule, "tabPageSchedule");
			this.tabPageSchedule.Name = "tabPageSchedule";
			this.tabPageSchedule.UseVisualStyleBackColor = true;
			// 
			// groupBoxRestartSchedule
			// 
			resources.ApplyResources(this.groupBoxRestartSchedule, "groupBoxRestartSchedule");
			this.groupBoxRestartSchedule.Controls.Add(this.dtpEvr);
			this.groupBoxRestartSchedule.Controls.Add(this.cbEvr);
			this.groupBoxRestartSchedule.Controls.Add(this.dtpSun);
			this.groupBoxRestartSchedule.Controls.Add(this.cbSun);
			this.groupBoxRestartSchedule.Controls.Add(this.dtpSat);
			this.groupBoxRestartSchedule.Controls.Add(this.cbSat);
			this.groupBoxRestartSchedule.Controls.Add(this.dtpFri);
			this.groupBoxRestartSchedule.Controls.Add(this.cbFri);
			this.groupBoxRestartSchedule.Controls.Add(this.dtpThu);
			this.groupBoxRestartSchedule.Controls.Add(this.cbThu);
			this.groupBoxRestartSchedule.Controls.Add(this.dtpWed);
			this.groupBoxRestartSchedule.Controls.Add(this.cbWed);
			this.groupBoxRestartSchedule.Controls.Add(this.dtpTue);
			this.groupBoxRestartSchedule.Controls.Add(this.cbTue);
			this.groupBoxRestartSchedule.Controls.Add(this.dtpMon);
			this.groupBoxRestartSchedule.Controls.Add(this.cbMon);
			this.groupBoxRestartSchedule.Name = "groupBoxRestartSchedule";
			this.groupBoxRestartSchedule.TabStop = false;
			// 
			// dtpEvr
			// 
			resources.ApplyResources(this.dtpEvr, "dtpEvr");
			this.dtpEvr.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpEvr.Name = "dtpEvr";
			this.dtpEvr.ShowUpDown = true;
			this.dtpEvr.ValueChanged += new System.EventHandler(this.dtpRestartSchedule_ValueChanged);
			// 
			// cbEvr
			// 
			resources.ApplyResources(this.cbEvr, "cbEvr");
			this.cbEvr.Name = "cbEvr";
			this.cbEvr.UseVisualStyleBackColor = true;
			this.cbEvr.CheckedChanged += new System.EventHandler(this.cbRestartSchedule_CheckedChanged);
			// 
			// dtpSun
			// 
			resources.ApplyResources(this.dtpSun, "dtpSun");
			this.dtpSun.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpSun.Name = "dtpSun";
			this.dtpSun.ShowUpDown = true;
			this.dtpSun.ValueChanged += new System.EventHandler(this.dtpRestartSchedule_ValueChanged);
			// 
			// cbSun
			// 
			resources.ApplyResources(this.cbSun, "cbSun");
			this.cbSun.Name = "cbSun";
			this.cbSun.UseVisualStyleBackColor = true;
			this.cbSun.CheckedChanged += new System.EventHandler(this.cbRestartSchedule_CheckedChanged);
			// 
			// dtpSat
			// 
			resources.ApplyResources(this.dtpSat, "dtpSat");
			this.dtpSat.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpSat.Name = "dtpSat";
			this.dtpSat.ShowUpDown = true;
			this.dtpSat.ValueChanged += new System.EventHandler(this.dtpRestartSchedule_ValueChanged);
			// 
			// cbSat
			// 
			resources.ApplyResources(this.cbSat, "cbSat");
			this.cbSat.Name = "cbSat";
			this.cbSat.UseVisualStyleBackColor = true;
			this.cbSat.CheckedChanged += new System.EventHandler(this.cbRestartSchedule_CheckedChanged);
			// 
			// dtpFri
			// 
			resources.ApplyResources(this.dtpFri, "dtpFri");
			this.dtpFri.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpFri.Name = "dtpFri";
			this.dtpFri.ShowUpDown = true;
			this.dtpFri.ValueChanged += new System.EventHandler(this.dtpRestartSchedule_ValueChanged);
			// 
			// cbFri
			// 
			resources.ApplyResources(this.cbFri, "cbFri");
			this.cbFri.Name = "cbFri";
			this.cbFri.UseVisualStyleBackColor = true;
			this.cbFri.CheckedChanged += new System.EventHandler(this.cbRestartSchedule_CheckedChanged);
			// 
			// dtpThu
			// 
			resources.ApplyResources(this.dtpThu, "dtpThu");
			this.dtpThu.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpThu.Name = "dtpThu";
			this.dtpThu.ShowUpDown = true;
			this.dtpThu.ValueChanged += new System.EventHandler(this.dtpRestartSchedule_ValueChanged);
			// 
			// cbThu
			// 
			resources.ApplyResources(this.cbThu, "cbThu");
			this.cbThu.Name = "cbThu";
			this.cbThu.UseVisualStyleBackColor = true;
			this.cbThu.CheckedChanged += new System.EventHandler(this.cbRestartSchedule_CheckedChanged);
			// 
			// dtpWed
			// 
			resources.ApplyResources(this.dtpWed, "dtpWed");
			this.dtpWed.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpWed.Name = "dtpWed";
			this.dtpWed.ShowUpDown = true;
			this.dtpWed.ValueChanged += new System.EventHandler(this.dtpRestartSchedule_ValueChanged);
			// 
			// cbWed
			// 
			resources.ApplyResources(this.cbWed, "cbWed");
			this.cbWed.Name = "cbWed";
			this.cbWed.UseVisualStyleBackColor = true;
			this.cbWed.CheckedChanged += new System.EventHandler(this.cbRestartSchedule_CheckedChanged);
			// 
			// dtpTue
			// 
			resources.ApplyResources(this.dtpTue, "dtpTue");
			this.dtpTue.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpTue.Name = "dtpTue";
			this.dtpTue.ShowUpDown = true;
			this.dtpTue.ValueChanged += new System.EventHandler(this.dtpRestartSchedule_ValueChanged);
			// 
			// cbTue
			// 
			resources.ApplyResources(this.cbTue, "cbTue");
			this.cbTue.Name = "cbTue";
			this.cbTue.UseVisualStyleBackColor = true;
			this.cbTue.CheckedChanged += new System.EventHandler(this.cbRestartSchedule_CheckedChanged);
			// 
			// dtpMon
			// 
			resources.ApplyResources(this.dtpMon, "dtpMon");
			this.dtpMon.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpMon.Name = "dtpMon";
			this.dtpMon.ShowUpDown = true;
			this.dtpMon.ValueChanged += new System.EventHandler(this.dtpRestartSchedule_ValueChanged);
			// 
			// cbMon
			// 
			resources.ApplyResources(this.cbMon, "cbMon");
			this.cbMon.Name = "cbMon";
			this.cbMon.UseVisualStyleBackColor = true;
			this.cbMon.CheckedChanged += new System.EventHandler(this.cbRestartSchedule_CheckedChanged);
			// 
			// groupBoxFolderSchedule
			// 
			resources.ApplyResources(this.groupBoxFolderSchedule, "groupBoxFolderSchedule");
			this.groupBoxFolderSchedule.Controls.Add(this.dgvSchedule);
			this.groupBoxFolderSchedule.Controls.Add(this.btScheduleClear);
			this.groupBoxFolderSchedule.Controls.Add(this.btUndo);
			this.groupBoxFolderSchedule.Controls.Add(this.btAddInterval);
			this.groupBoxFolderSchedule.Name = "groupBoxFolderSchedule";
			this.groupBoxFolderSchedule.TabStop = false;
			this.groupBoxFolderSchedule.EnabledChanged += new System.EventHandler(this.groupBoxFolderSchedule_EnabledChanged);
			// 
			// dgvSchedule
			// 
			this.dgvSchedule.AllowUserToAddRows = false;
			this.dgvSchedule.AllowUserToDeleteRows = false;
			this.dgvSchedule.AllowUserToResizeColumns = false;
			this.dgvSchedule.AllowUserToResizeRows = false;
			this.dgvSchedule.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
			this.dgvSchedule.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.dgvSchedule.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.DayOfWeek});
			this.dgvSchedule.ContextMenuStrip = this.cmSchedule;
			this.dgvSchedule.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			resources.ApplyResources(this.dgvSchedule, "dgvSchedule");
			this.dgvSchedule.EnableHeadersVisualStyles = false;
			this.dgvSchedule.MultiSelect = false;
			this.dgvSchedule.Name = "dgvSchedule";
			this.dgvSchedule.ReadOnly = true;
			this.dgvSchedule.RowHeadersVisible = false;
			this.dgvSchedule.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.dgvSchedule.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.dgvSchedule.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
			this.dgvSchedule.TabStop = false;
			// 
			// DayOfWeek
			// 
			this.DayOfWeek.Frozen = true;
			resources.ApplyResources(this.DayOfWeek, "DayOfWeek");
			this.DayOfWeek.Name = "DayOfWeek";
			this.DayOfWeek.ReadOnly = true;
			this.DayOfWeek.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.DayOfWeek.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// cmSchedule
			// 
			this.cmSchedule.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.miDeleteInterval});
			this.cmSchedule.Name = "cmSchedule";
			resources.ApplyResources(this.cmSchedule, "cmSchedule");
			this.cmSchedule.Opening += new System.ComponentModel.CancelEventHandler(this.cmSchedule_Opening);
			// 
			// miDeleteInterval
			// 
			this.miDeleteInterval.Name = "miDeleteInterval";
			resources.ApplyResources(this.miDeleteInterval, "miDeleteInterval");
			this.miDeleteInterval.MouseUp += new System.Windows.Forms.MouseEventHandler(this.miDeleteInterval_MouseUp);
			// 
			// btScheduleClear
			// 
			resources.ApplyResources(this.btScheduleClear, "btScheduleClear");
			this.btScheduleClear.Name = "btScheduleClear";
			this.btScheduleClear.UseVisualStyleBackColor = true;
			this.btScheduleClear.Click += new System.EventHandler(this.btScheduleClear_Click);
			// 
			// btUndo
			// 
			resources.ApplyResources(this.btUndo, "btUndo");
			this.btUndo.Name = "btUndo";
			this.btUndo.UseVisualStyleBackColor = true;
			this.btUndo.Click += new System.EventHandler(this.btUndo_Click);
			// 
			// btAddInterval
			// 
			resources.ApplyResources(this.btAddInterval, "btAddInterval");
			this.btAddInterval.Name = "btAddInterval";
			this.btAddInterval.UseVisualStyleBackColor = true;
			this.btAddInterval.Click += new System.EventHandler(this.btAddInterval_Click);
			// 
			// tabPage4
			// 
			this.tabPage4.Controls.Add(this.cbPostBuffer);
			this.tabPage4.Controls.Add(this.label30);
			this.tabPage4.Controls.Add(this.btAudioDetectorSettings);
			this.tabPage4.Controls.Add(this.cbAudioDetection);
			this.tabPage4.Controls.Add(this.cbDAO);
			this.tabPage4.Controls.Add(this.cbRAI);
			this.tabPage4.Controls.Add(this.cbPreBuffer);
			this.tabPage4.Controls.Add(this.label9);
			this.tabPage4.Controls.Add(this.cbRMD);
			resources.ApplyResources(this.tabPage4, "tabPage4");
			this.tabPage4.Name = "tabPage4";
			this.tabPage4.UseVisualStyleBackColor = true;
			// 
			// cbPostBuffer
			// 
			this.cbPostBuffer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbPostBuffer.FormattingEnabled = true;
			this.cbPostBuffer.Items.AddRange(new object[] {
			resources.GetString("cbPostBuffer.Items"),
			resources.GetString("cbPostBuffer.Items1"),
			resources.GetString("cbPostBuffer.Items2")});
			resources.ApplyResources(this.cbPostBuffer, "cbPostBuffer");
			this.cbPostBuffer.Name = "cbPostBuffer";
			this.cbPostBuffer.SelectedIndexChanged += new System.EventHandler(this.cbPostBuffer_SelectedIndexChanged);
			// 
			// label30
			// 
			resources.ApplyResources(this.label30, "label30");
			this.label30.Name = "label30";
			// 
			// btAudioDetectorSettings
			// 
			resources.ApplyResources(this.btAudioDetectorSettings, "btAudioDetectorSettings");
			this.btAudioDetectorSettings.Name = "btAudioDetectorSettings";
			this.btAudioDetectorSettings.UseVisualStyleBackColor = true;
			this.btAudioDetectorSettings.Click += new System.EventHandler(this.btAudioDetectorSettings_Click);
			// 
			// cbAudioDetection
			// 
			resources.ApplyResources(this.cbAudioDetection, "cbAudioDetection");
			this.cbAudioDetection.Name = "cbAudioDetection";
			this.cbAudioDetection.UseVisualStyleBackColor = true;
			this.cbAudioDetection.CheckedChanged += new System.EventHandler(this.cbAudioDetection_CheckedChanged);
			// 
			// cbDAO
			// 
			resources.ApplyResources(this.cbDAO, "cbDAO");
			this.cbDAO.Name = "cbDAO";
			this.cbDAO.UseVisualStyleBackColor = true;
			this.cbDAO.CheckedChanged += new System.EventHandler(this.cbDAO_CheckedChanged);
			// 
			// cbRAI
			// 
			resources.ApplyResources(this.cbRAI, "cbRAI");
			this.cbRAI.Checked = true;
			this.cbRAI.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbRAI.Name = "cbRAI";
			this.cbRAI.UseVisualStyleBackColor = true;
			this.cbRAI.CheckedChanged += new System.EventHandler(this.cbRAI_CheckedChanged);
			// 
			// cbPreBuffer
			// 
			this.cbPreBuffer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbPreBuffer.FormattingEnabled = true;
			this.cbPreBuffer.Items.AddRange(new object[] {
			resources.GetString("cbPreBuffer.Items"),
			resources.GetString("cbPreBuffer.Items1"),
			resources.GetString("cbPreBuffer.Items2"),
			resources.GetString("cbPreBuffer.Items3"),
			resources.GetString("cbPreBuffer.Items4"),
			resources.GetString("cbPreBuffer.Items5"),
			resources.GetString("cbPreBuffer.Items6")});
			resources.ApplyResources(this.cbPreBuffer, "cbPreBuffer");
			this.cbPreBuffer.Name = "cbPreBuffer";
			this.cbPreBuffer.SelectedIndexChanged += new System.EventHandler(this.cbPreBuffer_SelectedIndexChanged);
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// cbRMD
			// 
			resources.ApplyResources(this.cbRMD, "cbRMD");
			this.cbRMD.Name = "cbRMD";
			this.cbRMD.UseVisualStyleBackColor = true;
			this.cbRMD.CheckedChanged += new System.EventHandler(this.cbRMD_CheckedChanged);
			this.cbRMD.MouseClick += new System.Windows.Forms.MouseEventHandler(this.cbRMD_MouseClick);
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add(this.btPlayer);
			this.tabPage3.Controls.Add(this.tvArchiveFiles);
			this.tabPage3.Controls.Add(this.eventsLogButton);
			this.tabPage3.Controls.Add(this.errorLogButton);
			resources.ApplyResources(this.tabPage3, "tabPage3");
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.UseVisualStyleBackColor = true;
			this.tabPage3.Enter += new System.EventHandler(this.tabPage3_Enter);
			// 
			// btPlayer
			// 
			resources.ApplyResources(this.btPlayer, "btPlayer");
			this.btPlayer.Name = "btPlayer";
			this.btPlayer.UseVisualStyleBackColor = true;
			this.btPlayer.Click += new System.EventHandler(this.btPlayer_Click);
			// 
			// tvArchiveFiles
			// 
			this.tvArchiveFiles.ContextMenuStrip = this.cmArchive;
			this.tvArchiveFiles.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
			resources.ApplyResources(this.tvArchiveFiles, "tvArchiveFiles");
			this.tvArchiveFiles.Name = "tvArchiveFiles";
			this.tvArchiveFiles.ShowLines = false;
			this.tvArchiveFiles.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvArchiveFiles_BeforeExpand);
			this.tvArchiveFiles.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.tvArchiveFiles_DrawNode);
			this.tvArchiveFiles.DoubleClick += new System.EventHandler(this.tvArchiveFiles_DoubleClick);
			// 
			// cmArchive
			// 
			this.cmArchive.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsArchiveVeiw});
			this.cmArchive.Name = "cmArchive";
			resources.ApplyResources(this.cmArchive, "cmArchive");
			// 
			// tsArchiveVeiw
			// 
			this.tsArchiveVeiw.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsOnlyIp_onArchive,
			this.tsOnlyName_onArchive,
			this.tsIpAndName_onArchive});
			this.tsArchiveVeiw.Name = "tsArchiveVeiw";
			resources.ApplyResources(this.tsArchiveVeiw, "tsArchiveVeiw");
			// 
			// tsOnlyIp_onArchive
			// 
			this.tsOnlyIp_onArchive.CheckOnClick = true;
			this.tsOnlyIp_onArchive.Name = "tsOnlyIp_onArchive";
			resources.ApplyResources(this.tsOnlyIp_onArchive, "tsOnlyIp_onArchive");
			this.tsOnlyIp_onArchive.Click += new System.EventHandler(this.rb_onArchive_CheckedChanged);
			// 
			// tsOnlyName_onArchive
			// 
			this.tsOnlyName_onArchive.CheckOnClick = true;
			this.tsOnlyName_onArchive.Name = "tsOnlyName_onArchive";
			resources.ApplyResources(this.tsOnlyName_onArchive, "tsOnlyName_onArchive");
			this.tsOnlyName_onArchive.Click += new System.EventHandler(this.rb_onArchive_CheckedChanged);
			// 
			// tsIpAndName_onArchive
			// 
			this.tsIpAndName_onArchive.CheckOnClick = true;
			this.tsIpAndName_onArchive.Name = "tsIpAndName_onArchive";
			resources.ApplyResources(this.tsIpAndName_onArchive, "tsIpAndName_onArchive");
			this.tsIpAndName_onArchive.Click += new System.EventHandler(this.rb_onArchive_CheckedChanged);
			// 
			// eventsLogButton
			// 
			resources.ApplyResources(this.eventsLogButton, "eventsLogButton");
			this.eventsLogButton.Name = "eventsLogButton";
			this.eventsLogButton.UseVisualStyleBackColor = true;
			this.eventsLogButton.Click += new System.EventHandler(this.eventsLogButton_Click);
			// 
			// errorLogButton
			// 
			resources.ApplyResources(this.errorLogButton, "errorLogButton");
			this.errorLogButton.Name = "errorLogButton";
			this.errorLogButton.UseVisualStyleBackColor = true;
			this.errorLogButton.Click += new System.EventHandler(this.errorLogButton_Click);
			// 
			// tabPageSettings
			// 
			this.tabPageSettings.Controls.Add(this.cbAutoSwitchCamerasMotionDetector);
			this.tabPageSettings.Controls.Add(this.gbLanguage);
			this.tabPageSettings.Controls.Add(this.cbMinimizeToTray);
			this.tabPageSettings.Controls.Add(this.gbDBServer);
			this.tabPageSettings.Controls.Add(this.gbNotify);
			this.tabPageSettings.Controls.Add(this.btSaveAppSettings);
			resources.ApplyResources(this.tabPageSettings, "tabPageSettings");
			this.tabPageSettings.Name = "tabPageSettings";
			this.tabPageSettings.UseVisualStyleBackColor = true;
			this.tabPageSettings.Enter += new System.EventHandler(this.tabPageSettings_Enter);
			// 
			// cbAutoSwitchCamerasMotionDetector
			// 
			resources.ApplyResources(this.cbAutoSwitchCamerasMotionDetector, "cbAutoSwitchCamerasMotionDetector");
			this.cbAutoSwitchCamerasMotionDetector.Name = "cbAutoSwitchCamerasMotionDetector";
			this.cbAutoSwitchCamerasMotionDetector.UseVisualStyleBackColor = true;
			this.cbAutoSwitchCamerasMotionDetector.CheckedChanged += new System.EventHandler(this.cbAutoSwitchCamerasMotionDetector_CheckedChanged);
			// 
			// gbLanguage
			// 
			resources.ApplyResources(this.gbLanguage, "gbLanguage");
			this.gbLanguage.Name = "gbLanguage";
			this.gbLanguage.TabStop = false;
			// 
			// cbMinimizeToTray
			// 
			resources.ApplyResources(this.cbMinimizeToTray, "cbMinimizeToTray");
			this.cbMinimizeToTray.Name = "cbMinimizeToTray";
			this.cbMinimizeToTray.UseVisualStyleBackColor = true;
			this.cbMinimizeToTray.CheckedChanged += new System.EventHandler(this.cbMinimizeToTray_CheckedChanged);
			// 
			// gbDBServer
			// 
			this.gbDBServer.Controls.Add(this.btRestoreDatabase);
			this.gbDBServer.Controls.Add(this.label23);
			this.gbDBServer.Controls.Add(this.label13);
			this.gbDBServer.Controls.Add(this.label12);
			this.gbDBServer.Controls.Add(this.label11);
			this.gbDBServer.Controls.Add(this.btRefreshDBServers);
			this.gbDBServer.Controls.Add(this.tbDBPass);
			this.gbDBServer.Controls.Add(this.tbDBLogin);
			this.gbDBServer.Controls.Add(this.tbDBName);
			this.gbDBServer.Controls.Add(this.cbDBServer);
			resources.ApplyResources(this.gbDBServer, "gbDBServer");
			this.gbDBServer.Name = "gbDBServer";
			this.gbDBServer.TabStop = false;
			// 
			// btRestoreDatabase
			// 
			resources.ApplyResources(this.btRestoreDatabase, "btRestoreDatabase");
			this.btRestoreDatabase.Name = "btRestoreDatabase";
			this.btRestoreDatabase.UseVisualStyleBackColor = true;
			this.btRestoreDatabase.Click += new System.EventHandler(this.btRestoreDatabase_Click);
			// 
			// label23
			// 
			resources.ApplyResources(this.label23, "label23");
			this.label23.Name = "label23";
			// 
			// label13
			// 
			resources.ApplyResources(this.label13, "label13");
			this.label13.Name = "label13";
			// 
			// label12
			// 
			resources.ApplyResources(this.label12, "label12");
			this.label12.Name = "label12";
			// 
			// label11
			// 
			resources.ApplyResources(this.label11, "label11");
			this.label11.Name = "label11";
			// 
			// btRefreshDBServers
			// 
			resources.ApplyResources(this.btRefreshDBServers, "btRefreshDBServers");
			this.btRefreshDBServers.Name = "btRefreshDBServers";
			this.btRefreshDBServers.UseVisualStyleBackColor = true;
			this.btRefreshDBServers.Click += new System.EventHandler(this.btRefreshDBServers_Click);
			// 
			// tbDBPass
			// 
			resources.ApplyResources(this.tbDBPass, "tbDBPass");
			this.tbDBPass.Name = "tbDBPass";
			this.tbDBPass.TextChanged += new System.EventHandler(this.tbDBPass_TextChanged);
			// 
			// tbDBLogin
			// 
			resources.ApplyResources(this.tbDBLogin, "tbDBLogin");
			this.tbDBLogin.Name = "tbDBLogin";
			this.tbDBLogin.TextChanged += new System.EventHandler(this.tbDBLogin_TextChanged);
			// 
			// tbDBName
			// 
			resources.ApplyResources(this.tbDBName, "tbDBName");
			this.tbDBName.Name = "tbDBName";
			this.tbDBName.TextChanged += new System.EventHandler(this.tbDBName_TextChanged);
			// 
			// cbDBServer
			// 
			this.cbDBServer.FormattingEnabled = true;
			resources.ApplyResources(this.cbDBServer, "cbDBServer");
			this.cbDBServer.Name = "cbDBServer";
			this.cbDBServer.SelectedIndexChanged += new System.EventHandler(this.cbDBServer_SelectedIndexChanged);
			// 
			// gbNotify
			// 
			this.gbNotify.Controls.Add(this.cbNotifyMsg);
			this.gbNotify.Controls.Add(this.cbNotifyBeep);
			resources.ApplyResources(this.gbNotify, "gbNotify");
			this.gbNotify.Name = "gbNotify";
			this.gbNotify.TabStop = false;
			// 
			// cbNotifyMsg
			// 
			resources.ApplyResources(this.cbNotifyMsg, "cbNotifyMsg");
			this.cbNotifyMsg.Checked = true;
			this.cbNotifyMsg.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbNotifyMsg.Name = "cbNotifyMsg";
			this.cbNotifyMsg.UseVisualStyleBackColor = true;
			this.cbNotifyMsg.CheckedChanged += new System.EventHandler(this.cbNotifyMsg_CheckedChanged);
			// 
			// cbNotifyBeep
			// 
			resources.ApplyResources(this.cbNotifyBeep, "cbNotifyBeep");
			this.cbNotifyBeep.Checked = true;
			this.cbNotifyBeep.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbNotifyBeep.Name = "cbNotifyBeep";
			this.cbNotifyBeep.UseVisualStyleBackColor = true;
			this.cbNotifyBeep.CheckedChanged += new System.EventHandler(this.cbNotify_CheckedChanged);
			// 
			// btSaveAppSettings
			// 
			resources.ApplyResources(this.btSaveAppSettings, "btSaveAppSettings");
			this.btSaveAppSettings.Name = "btSaveAppSettings";
			this.btSaveAppSettings.UseVisualStyleBackColor = true;
			this.btSaveAppSettings.Click += new System.EventHandler(this.btSaveAppSettings_Click);
			// 
			// tabPage6
			// 
			this.tabPage6.Controls.Add(this.label18);
			this.tabPage6.Controls.Add(this.lblSupportMail);
			this.tabPage6.Controls.Add(this.label24);
			this.tabPage6.Controls.Add(this.label8);
			this.tabPage6.Controls.Add(this.label2);
			this.tabPage6.Controls.Add(this.label10);
			this.tabPage6.Controls.Add(this.btAddKey);
			this.tabPage6.Controls.Add(this.btRegisterCams);
			this.tabPage6.Controls.Add(this.label22);
			this.tabPage6.Controls.Add(this.label21);
			this.tabPage6.Controls.Add(this.label20);
			this.tabPage6.Controls.Add(this.label19);
			this.tabPage6.Controls.Add(this.label17);
			this.tabPage6.Controls.Add(this.label16);
			this.tabPage6.Controls.Add(this.pbLogo);
			resources.ApplyResources(this.tabPage6, "tabPage6");
			this.tabPage6.Name = "tabPage6";
			this.tabPage6.UseVisualStyleBackColor = true;
			this.tabPage6.Enter += new System.EventHandler(this.tabPage6_Enter);
			// 
			// label18
			// 
			resources.ApplyResources(this.label18, "label18");
			this.label18.Name = "label18";
			// 
			// lblSupportMail
			// 
			resources.ApplyResources(this.lblSupportMail, "lblSupportMail");
			this.lblSupportMail.Name = "lblSupportMail";
			this.lblSupportMail.TabStop = true;
			this.lblSupportMail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblSupportMail_LinkClicked);
			// 
			// label24
			// 
			resources.ApplyResources(this.label24, "label24");
			this.label24.Name = "label24";
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label10
			// 
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			// 
			// btAddKey
			// 
			resources.ApplyResources(this.btAddKey, "btAddKey");
			this.btAddKey.Name = "btAddKey";
			this.btAddKey.UseVisualStyleBackColor = true;
			this.btAddKey.Click += new System.EventHandler(this.btAddKey_Click);
			// 
			// btRegisterCams
			// 
			resources.ApplyResources(this.btRegisterCams, "btRegisterCams");
			this.btRegisterCams.Name = "btRegisterCams";
			this.btRegisterCams.UseVisualStyleBackColor = true;
			this.btRegisterCams.Click += new System.EventHandler(this.btRegisterCams_Click);
			// 
			// label22
			// 
			resources.ApplyResources(this.label22, "label22");
			this.label22.Name = "label22";
			// 
			// label21
			// 
			resources.ApplyResources(this.label21, "label21");
			this.label21.Name = "label21";
			// 
			// label20
			// 
			resources.ApplyResources(this.label20, "label20");
			this.label20.Name = "label20";
			// 
			// label19
			// 
			resources.ApplyResources(this.label19, "label19");
			this.label19.Name = "label19";
			// 
			// label17
			// 
			resources.ApplyResources(this.label17, "label17");
			this.label17.Name = "label17";
			// 
			// label16
			// 
			resources.ApplyResources(this.label16, "label16");
			this.label16.Name = "label16";
			// 
			// pbLogo
			// 
			resources.ApplyResources(this.pbLogo, "pbLogo");
			this.pbLogo.Name = "pbLogo";
			this.pbLogo.TabStop = false;
			// 
			// SetConfButton
			// 
			this.SetConfButton.ForeColor = System.Drawing.Color.Black;
			resources.ApplyResources(this.SetConfButton, "SetConfButton");
			this.SetConfButton.Name = "SetConfButton";
			this.SetConfButton.UseVisualStyleBackColor = true;
			this.SetConfButton.Click += new System.EventHandler(this.SetConfButton_Click);
			// 
			// GetConfButton
			// 
			resources.ApplyResources(this.GetConfButton, "GetConfButton");
			this.GetConfButton.Name = "GetConfButton";
			this.GetConfButton.UseVisualStyleBackColor = true;
			this.GetConfButton.Click += new System.EventHandler(this.GetConfButton_Click);
			// 
			// btExit
			// 
			resources.ApplyResources(this.btExit, "btExit");
			this.btExit.Name = "btExit";
			this.btExit.UseVisualStyleBackColor = true;
			this.btExit.Click += new System.EventHandler(this.btExit_Click);
			// 
			// ssServiceStatus
			// 
			this.ssServiceStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.sslCommonStatus,
			this.sslWorkStatus,
			this.sslUsedProtocol,
			this.StoreConfigurationRuningStatusLabel});
			resources.ApplyResources(this.ssServiceStatus, "ssServiceStatus");
			this.ssServiceStatus.Name = "ssServiceStatus";
			// 
			// sslCommonStatus
			// 
			this.sslCommonStatus.Name = "sslCommonStatus";
			resources.ApplyResources(this.sslCommonStatus, "sslCommonStatus");
			// 
			// sslWorkStatus
			// 
			this.sslWorkStatus.Name = "sslWorkStatus";
			resources.ApplyResources(this.sslWorkStatus, "sslWorkStatus");
			// 
			// sslUsedProtocol
			// 
			this.sslUsedProtocol.Name = "sslUsedProtocol";
			resources.ApplyResources(this.sslUsedProtocol, "sslUsedProtocol");
			// 
			// StoreConfigurationRuningStatusLabel
			// 
			this.StoreConfigurationRuningStatusLabel.Name = "StoreConfigurationRuningStatusLabel";
			resources.ApplyResources(this.StoreConfigurationRuningStatusLabel, "StoreConfigurationRuningStatusLabel");
			// 
			// notifyIcon
			// 
			this.notifyIcon.ContextMenuStrip = this.notifyIconContextMenuStrip;
			resources.ApplyResources(this.notifyIcon, "notifyIcon");
			this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseClick);
			// 
			// notifyIconContextMenuStrip
			// 
			this.notifyIconContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.formShowMenuItem,
			this.cameraListMenuItem});
			this.notifyIconContextMenuStrip.Name = "notifyIconContextMenuStrip";
			resources.ApplyResources(this.notifyIconContextMenuStrip, "notifyIconContextMenuStrip");
			// 
			// formShowMenuItem
			// 
			this.formShowMenuItem.Name = "formShowMenuItem";
			resources.ApplyResources(this.formShowMenuItem, "formShowMenuItem");
			this.formShowMenuItem.Click += new System.EventHandler(this.formShowMenuItem_Click);
			// 
			// cameraListMenuItem
			// 
			this.cameraListMenuItem.Name = "cameraListMenuItem";
			resources.ApplyResources(this.cameraListMenuItem, "cameraListMenuItem");
			this.cameraListMenuItem.Click += new System.EventHandler(this.cameraListMenuItem_Click);
			// 
			// openKeyFileDialog
			// 
			this.openKeyFileDialog.DefaultExt = "*.key";
			resources.ApplyResources(this.openKeyFileDialog, "openKeyFileDialog");
			// 
			// runner
			// 
			this.runner.Interval = 20;
			this.runner.Tick += new System.EventHandler(this.runner_Tick);
			// 
			// button1
			// 
			resources.ApplyResources(this.button1, "button1");
			this.button1.Name = "button1";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// MainController
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.ssServiceStatus);
			this.Controls.Add(this.GetConfButton);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.btExit);
			this.Controls.Add(this.SetConfButton);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "MainController";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainController_FormClosing);
			this.Load += new System.EventHandler(this.MainController_Load);
			this.SizeChanged += new System.EventHandler(this.MainController_SizeChanged);
			this.groupBox1.ResumeLayout(false);
			this.cmMainCamerasList.ResumeLayout(false);
			this.cmTree.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.tabControl.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.tbHDDLimit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nUDFileLengthLimit)).EndInit();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.tabPageSchedule.ResumeLayout(false);
			this.groupBoxRestartSchedule.ResumeLayout(false);
			this.groupBoxRestartSchedule.PerformLayout();
			this.groupBoxFolderSchedule.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dgvSchedule)).EndInit();
			this.cmSchedule.ResumeLayout(false);
			this.tabPage4.ResumeLayout(false);
			this.tabPage4.PerformLayout();
			this.tabPage3.ResumeLayout(false);
			this.cmArchive.ResumeLayout(false);
			this.tabPageSettings.ResumeLayout(false);
			this.tabPageSettings.PerformLayout();
			this.gbDBServer.ResumeLayout(false);
			this.gbDBServer.PerformLayout();
			this.gbNotify.ResumeLayout(false);
			this.gbNotify.PerformLayout();
			this.tabPage6.ResumeLayout(false);
			this.tabPage6.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
			this.ssServiceStatus.ResumeLayout(false);
			this.ssServiceStatus.PerformLayout();
			this.notifyIconContextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
