using System;
using System.Windows.Forms;
namespace Peldatro.FilePlayerEx
{
    partial class MonthGridPlayerForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // A form disposed without being closed stops its player here.
            if (disposing && framePresentController != null)
                framePresentController.Dispose();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MonthGridPlayerForm));
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.btnSave = new XCtrls.BitmapButton();
            this.btnSettings = new XCtrls.BitmapButton();
            this.btnCapture = new XCtrls.BitmapButton();
            this.lblCurrentTime = new System.Windows.Forms.Label();
            this.tvDeviceList = new System.Windows.Forms.TreeView();
            this.deviceListContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsCamerasListVeiw = new System.Windows.Forms.ToolStripMenuItem();
            this.tsOnlyIp = new System.Windows.Forms.ToolStripMenuItem();
            this.tsOnlyName = new System.Windows.Forms.ToolStripMenuItem();
            this.tsIpAndName = new System.Windows.Forms.ToolStripMenuItem();
            this.fileStructureMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panMonoPlayer = new System.Windows.Forms.Panel();
            this.btnAudio = new System.Windows.Forms.Button();
            this.btnSpeed = new System.Windows.Forms.Button();
            this.btnStepBackward = new XCtrls.BitmapButton();
            this.label1 = new System.Windows.Forms.Label();
            this.btnStepForward = new XCtrls.BitmapButton();
            this.rateScale = new VisualComponents.DiscreteScale();
            this.lblMonoPlayerTotalTime = new System.Windows.Forms.Label();
            this.lblMonoPlayerCurrentTime = new System.Windows.Forms.Label();
            this.btnPlayForward = new XCtrls.BitmapButton();
            this.monoVideoPanel = new VisualComponents.VideoPanel();
            this.monoVideoPanelContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.osdOnMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.osdOffMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.volumeScale = new VisualComponents.VisualScale();
            this.monoTimeScale = new VisualComponents.TimeScale();
            this.btnPause = new XCtrls.BitmapButton();
            this.panDayGrid = new System.Windows.Forms.Panel();
            this.panGridD = new System.Windows.Forms.Panel();
            this.lblDMessage = new System.Windows.Forms.Label();
            this.lblDmin_00 = new System.Windows.Forms.Label();
            this.lblDmin_05 = new System.Windows.Forms.Label();
            this.lblDmin_10 = new System.Windows.Forms.Label();
            this.lblDmin_15 = new System.Windows.Forms.Label();
            this.lblDmin_20 = new System.Windows.Forms.Label();
            this.lblDmin_25 = new System.Windows.Forms.Label();
            this.lblDmin_30 = new System.Windows.Forms.Label();
            this.lblDmin_35 = new System.Windows.Forms.Label();
            this.lblDmin_40 = new System.Windows.Forms.Label();
            this.lblDmin_45 = new System.Windows.Forms.Label();
            this.lblDmin_50 = new System.Windows.Forms.Label();
            this.lblDmin_55 = new System.Windows.Forms.Label();
            this.lblDhour_00 = new System.Windows.Forms.Label();
            this.lblDhour_01 = new System.Windows.Forms.Label();
            this.lblDhour_02 = new System.Windows.Forms.Label();
            this.lblDhour_03 = new System.Windows.Forms.Label();
            this.lblDhour_04 = new System.Windows.Forms.Label();
            this.lblDhour_05 = new System.Windows.Forms.Label();
            this.lblDhour_06 = new System.Windows.Forms.Label();
            this.lblDhour_07 = new System.Windows.Forms.Label();
            this.lblDhour_08 = new System.Windows.Forms.Label();
            this.lblDhour_09 = new System.Windows.Forms.Label();
            this.lblDhour_10 = new System.Windows.Forms.Label();
            this.lblDhour_11 = new System.Windows.Forms.Label();
            this.lblDhour_12 = new System.Windows.Forms.Label();
            this.lblDhour_13 = new System.Windows.Forms.Label();
            this.lblDhour_14 = new System.Windows.Forms.Label();
            this.lblDhour_15 = new System.Windows.Forms.Label();
            this.lblDhour_16 = new System.Windows.Forms.Label();
            this.lblDhour_17 = new System.Windows.Forms.Label();
            this.lblDhour_18 = new System.Windows.Forms.Label();
            this.lblDhour_19 = new System.Windows.Forms.Label();
            this.lblDhour_20 = new System.Windows.Forms.Label();
            this.lblDhour_21 = new System.Windows.Forms.Label();
            this.lblDhour_22 = new System.Windows.Forms.Label();
            this.lblDhour_23 = new System.Windows.Forms.Label();
            this.lbDayAudioDetector = new System.Windows.Forms.Label();
            this.lbDayAudioDetectorBase = new System.Windows.Forms.Label();
            this.lbDayAudioDetectorText = new System.Windows.Forms.Label();
            this.lbDaySensorAndDetector = new System.Windows.Forms.Label();
            this.lbDaySensorAndDetectorBase = new System.Windows.Forms.Label();
            this.lbDaySensorAndDetectorText = new System.Windows.Forms.Label();
            this.lbDaySchedule = new System.Windows.Forms.Label();
            this.lbDayScheduleText = new System.Windows.Forms.Label();
            this.lbDayMotionDetector = new System.Windows.Forms.Label();
            this.lbDaySensorText = new System.Windows.Forms.Label();
            this.lbDaySensor = new System.Windows.Forms.Label();
            this.lbDaySensorBase = new System.Windows.Forms.Label();
            this.lbDayMotionDetectorBase = new System.Windows.Forms.Label();
            this.lbDayScheduleBase = new System.Windows.Forms.Label();
            this.lbDayMotionDetectorText = new System.Windows.Forms.Label();
            this.panMonthGrid = new System.Windows.Forms.Panel();
            this.panGrid = new System.Windows.Forms.Panel();
            this.lblMessage = new System.Windows.Forms.Label();
            this.lblDay_31 = new System.Windows.Forms.Label();
            this.lblDay_30 = new System.Windows.Forms.Label();
            this.lblDay_29 = new System.Windows.Forms.Label();
            this.lblDay_28 = new System.Windows.Forms.Label();
            this.lblDay_27 = new System.Windows.Forms.Label();
            this.lblDay_26 = new System.Windows.Forms.Label();
            this.lblDay_25 = new System.Windows.Forms.Label();
            this.lblDay_24 = new System.Windows.Forms.Label();
            this.lblDay_23 = new System.Windows.Forms.Label();
            this.lblDay_22 = new System.Windows.Forms.Label();
            this.lblDay_21 = new System.Windows.Forms.Label();
            this.lblDay_20 = new System.Windows.Forms.Label();
            this.lblDay_19 = new System.Windows.Forms.Label();
            this.lblDay_18 = new System.Windows.Forms.Label();
            this.lblDay_17 = new System.Windows.Forms.Label();
            this.lblDay_16 = new System.Windows.Forms.Label();
            this.lblDay_15 = new System.Windows.Forms.Label();
            this.lblDay_14 = new System.Windows.Forms.Label();
            this.lblDay_13 = new System.Windows.Forms.Label();
            this.lblDay_12 = new System.Windows.Forms.Label();
            this.lblDay_11 = new System.Windows.Forms.Label();
            this.lblDay_10 = new System.Windows.Forms.Label();
            this.lblDay_09 = new System.Windows.Forms.Label();
            this.lblDay_08 = new System.Windows.Forms.Label();
            this.lblDay_07 = new System.Windows.Forms.Label();
            this.lblDay_06 = new System.Windows.Forms.Label();
            this.lblDay_05 = new System.Windows.Forms.Label();
            this.lblDay_03 = new System.Windows.Forms.Label();
            this.lblDay_04 = new System.Windows.Forms.Label();
            this.lblDay_02 = new System.Windows.Forms.Label();
            this.lblDay_01 = new System.Windows.Forms.Label();
            this.lblHour_23 = new System.Windows.Forms.Label();
            this.lblHour_22 = new System.Windows.Forms.Label();
            this.lblHour_21 = new System.Windows.Forms.Label();
            this.lblHour_20 = new System.Windows.Forms.Label();
            this.lblHour_19 = new System.Windows.Forms.Label();
            this.lblHour_18 = new System.Windows.Forms.Label();
            this.lblHour_17 = new System.Windows.Forms.Label();
            this.lblHour_16 = new System.Windows.Forms.Label();
            this.lblHour_15 = new System.Windows.Forms.Label();
            this.lblHour_14 = new System.Windows.Forms.Label();
            this.lblHour_13 = new System.Windows.Forms.Label();
            this.lblHour_12 = new System.Windows.Forms.Label();
            this.lblHour_11 = new System.Windows.Forms.Label();
            this.lblHour_10 = new System.Windows.Forms.Label();
            this.lblHour_09 = new System.Windows.Forms.Label();
            this.lblHour_08 = new System.Windows.Forms.Label();
            this.lblHour_07 = new System.Windows.Forms.Label();
            this.lblHour_06 = new System.Windows.Forms.Label();
            this.lblHour_05 = new System.Windows.Forms.Label();
            this.lblHour_04 = new System.Windows.Forms.Label();
            this.lblHour_03 = new System.Windows.Forms.Label();
            this.lblHour_02 = new System.Windows.Forms.Label();
            this.lblHour_01 = new System.Windows.Forms.Label();
            this.lblHour_00 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.lbSensorAndDetector = new System.Windows.Forms.Label();
            this.lblPermanent = new System.Windows.Forms.Label();
            this.lblPermanentBase = new System.Windows.Forms.Label();
            this.lblPermanentName = new System.Windows.Forms.Label();
            this.lblMotionDetection = new System.Windows.Forms.Label();
            this.lblMotionDetectionName = new System.Windows.Forms.Label();
            this.lblMotionDetectionBase = new System.Windows.Forms.Label();
            this.lblSensorName = new System.Windows.Forms.Label();
            this.lblSensor = new System.Windows.Forms.Label();
            this.lblSensorBase = new System.Windows.Forms.Label();
            this.btnMinimize = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.lblMonth = new System.Windows.Forms.Label();
            this.mainToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.monoPlayerTimer = new System.Windows.Forms.Timer(this.components);
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.deviceListContextMenu.SuspendLayout();
            this.panMonoPlayer.SuspendLayout();
            this.monoVideoPanelContextMenu.SuspendLayout();
            this.panDayGrid.SuspendLayout();
            this.panGridD.SuspendLayout();
            this.panMonthGrid.SuspendLayout();
            this.panGrid.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.BackColor = System.Drawing.Color.FromArgb(45, 45, 45);
            this.splitContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.splitContainer, "splitContainer");
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.BackColor = System.Drawing.Color.FromArgb(45, 45, 45);
            this.splitContainer.Panel1.Controls.Add(this.btnSave);
            this.splitContainer.Panel1.Controls.Add(this.btnSettings);
            this.splitContainer.Panel1.Controls.Add(this.btnCapture);
            this.splitContainer.Panel1.Controls.Add(this.lblCurrentTime);
            this.splitContainer.Panel1.Controls.Add(this.tvDeviceList);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.panMonoPlayer);
            this.splitContainer.Panel2.Controls.Add(this.panDayGrid);
            this.splitContainer.Panel2.Controls.Add(this.panMonthGrid);
            this.splitContainer.Panel2.Controls.Add(this.btnMinimize);
            this.splitContainer.Panel2.Controls.Add(this.btnExit);
            this.splitContainer.Panel2.Controls.Add(this.lblMonth);
            // 
            // btnSave
            // 
            resources.ApplyResources(this.btnSave, "btnSave");
            this.btnSave.BackColor = System.Drawing.Color.Gainsboro;
            this.btnSave.BackgroundDisplayed = false;
            this.btnSave.BorderColor = System.Drawing.Color.FromArgb(45, 45, 45);
            this.btnSave.BorderDisplayed = false;
            this.btnSave.FlatAppearance.BorderSize = 0;
            this.btnSave.FocusRectangleEnabled = true;
            this.btnSave.ImageBorderColor = System.Drawing.Color.FromArgb(45, 45, 45);
            this.btnSave.ImageBorderEnabled = false;
            this.btnSave.ImageDropShadow = true;
            this.btnSave.ImageFocused = null;
            this.btnSave.ImageInactive = ((System.Drawing.Image)(resources.GetObject("btnSave.ImageInactive")));
            this.btnSave.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("btnSave.ImageMouseOver")));
            this.btnSave.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnSave.ImageNormal")));
            this.btnSave.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnSave.ImagePressed")));
            this.btnSave.InnerBorderColor = System.Drawing.Color.Transparent;
            this.btnSave.InnerBorderColor_Focus = System.Drawing.Color.Transparent;
            this.btnSave.InnerBorderColor_MouseOver = System.Drawing.Color.Transparent;
            this.btnSave.Name = "btnSave";
            this.btnSave.OffsetPressedContent = false;
            this.btnSave.StretchImage = true;
            this.btnSave.TextDropShadow = true;
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnSettings
            // 
            this.btnSettings.BackColor = System.Drawing.Color.Gainsboro;
            this.btnSettings.BackgroundDisplayed = false;
            this.btnSettings.BorderColor = System.Drawing.Color.Transparent;
            this.btnSettings.BorderDisplayed = false;
            this.btnSettings.FocusRectangleEnabled = true;
            resources.ApplyResources(this.btnSettings, "btnSettings");
            this.btnSettings.ImageBorderColor = System.Drawing.Color.Transparent;
            this.btnSettings.ImageBorderEnabled = false;
            this.btnSettings.ImageDropShadow = true;
            this.btnSettings.ImageFocused = null;
            this.btnSettings.ImageInactive = null;
            this.btnSettings.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("btnSettings.ImageMouseOver")));
            this.btnSettings.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnSettings.ImageNormal")));
            this.btnSettings.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnSettings.ImagePressed")));
            this.btnSettings.InnerBorderColor = System.Drawing.Color.Transparent;
            this.btnSettings.InnerBorderColor_Focus = System.Drawing.Color.Transparent;
            this.btnSettings.InnerBorderColor_MouseOver = System.Drawing.Color.Transparent;
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.OffsetPressedContent = false;
            this.btnSettings.StretchImage = true;
            this.btnSettings.TextDropShadow = true;
            this.btnSettings.UseVisualStyleBackColor = true;
            this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
            // 
            // btnCapture
            // 
            this.btnCapture.BackColor = System.Drawing.Color.Transparent;
            this.btnCapture.BackgroundDisplayed = false;
            this.btnCapture.BorderColor = System.Drawing.Color.FromArgb(45, 45, 45);
            this.btnCapture.BorderDisplayed = false;
            resources.ApplyResources(this.btnCapture, "btnCapture");
            this.btnCapture.FlatAppearance.BorderSize = 0;
            this.btnCapture.FocusRectangleEnabled = true;
            this.btnCapture.ImageBorderColor = System.Drawing.Color.FromArgb(45, 45, 45);
            this.btnCapture.ImageBorderEnabled = false;
            this.btnCapture.ImageDropShadow = true;
            this.btnCapture.ImageFocused = null;
            this.btnCapture.ImageInactive = ((System.Drawing.Image)(resources.GetObject("btnCapture.ImageInactive")));
            this.btnCapture.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("btnCapture.ImageMouseOver")));
            this.btnCapture.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnCapture.ImageNormal")));
            this.btnCapture.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnCapture.ImagePressed")));
            this.btnCapture.InnerBorderColor = System.Drawing.Color.Transparent;
            this.btnCapture.InnerBorderColor_Focus = System.Drawing.Color.Transparent;
            this.btnCapture.InnerBorderColor_MouseOver = System.Drawing.Color.Transparent;
            this.btnCapture.Name = "btnCapture";
            this.btnCapture.OffsetPressedContent = false;
            this.btnCapture.StretchImage = true;
            this.btnCapture.TextDropShadow = true;
            this.btnCapture.UseVisualStyleBackColor = false;
            this.btnCapture.Click += new System.EventHandler(this.btnCapture_Click);
            // 
            // lblCurrentTime
            // 
            resources.ApplyResources(this.lblCurrentTime, "lblCurrentTime");
            this.lblCurrentTime.BackColor = System.Drawing.Color.Black;
            this.lblCurrentTime.ForeColor = System.Drawing.Color.Red;
            this.lblCurrentTime.Name = "lblCurrentTime";
            // 
            // tvDeviceList
            // 
            resources.ApplyResources(this.tvDeviceList, "tvDeviceList");
            this.tvDeviceList.BackColor = System.Drawing.SystemColors.WindowFrame;
            this.tvDeviceList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tvDeviceList.ContextMenuStrip = this.deviceListContextMenu;
            this.tvDeviceList.ForeColor = System.Drawing.SystemColors.Menu;
            this.tvDeviceList.Name = "tvDeviceList";
            this.tvDeviceList.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvDeviceList_BeforeExpand);
            this.tvDeviceList.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvDeviceList_BeforeSelect);
            this.tvDeviceList.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvDeviceList_AfterSelect);
            // 
            // deviceListContextMenu
            // 
            this.deviceListContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsCamerasListVeiw,
            this.fileStructureMenuItem,
            this.refreshMenuItem});
            this.deviceListContextMenu.Name = "fileListContextMenu";
            resources.ApplyResources(this.deviceListContextMenu, "deviceListContextMenu");
            // 
            // tsCamerasListVeiw
            // 
            this.tsCamerasListVeiw.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsOnlyIp,
            this.tsOnlyName,
            this.tsIpAndName});
            this.tsCamerasListVeiw.Name = "tsCamerasListVeiw";
            resources.ApplyResources(this.tsCamerasListVeiw, "tsCamerasListVeiw");
            // 
            // tsOnlyIp
            // 
            this.tsOnlyIp.CheckOnClick = true;
            this.tsOnlyIp.Name = "tsOnlyIp";
            resources.ApplyResources(this.tsOnlyIp, "tsOnlyIp");
            this.tsOnlyIp.Click += new System.EventHandler(this.rb_CamerasListVeiw_CheckedChanged);
            // 
            // tsOnlyName
            // 
            this.tsOnlyName.CheckOnClick = true;
            this.tsOnlyName.Name = "tsOnlyName";
            resources.ApplyResources(this.tsOnlyName, "tsOnlyName");
            this.tsOnlyName.Click += new System.EventHandler(this.rb_CamerasListVeiw_CheckedChanged);
            // 
            // tsIpAndName
            // 
            this.tsIpAndName.CheckOnClick = true;
            this.tsIpAndName.Name = "tsIpAndName";
            resources.ApplyResources(this.tsIpAndName, "tsIpAndName");
            this.tsIpAndName.Click += new System.EventHandler(this.rb_CamerasListVeiw_CheckedChanged);
            // 
            // fileStructureMenuItem
            // 
            this.fileStructureMenuItem.Name = "fileStructureMenuItem";
            resources.ApplyResources(this.fileStructureMenuItem, "fileStructureMenuItem");
            this.fileStructureMenuItem.Click += new System.EventHandler(this.fileStructureMenuItem_Click);
            // 
            // refreshMenuItem
            // 
            resources.ApplyResources(this.refreshMenuItem, "refreshMenuItem");
            this.refreshMenuItem.Name = "refreshMenuItem";
            // 
            // panMonoPlayer
            // 
            resources.ApplyResources(this.panMonoPlayer, "panMonoPlayer");
            this.panMonoPlayer.BackColor = System.Drawing.Color.FromArgb(45, 45, 45);
            this.panMonoPlayer.Controls.Add(this.btnAudio);
            this.panMonoPlayer.Controls.Add(this.btnSpeed);
            this.panMonoPlayer.Controls.Add(this.btnStepBackward);
            this.panMonoPlayer.Controls.Add(this.label1);
            this.panMonoPlayer.Controls.Add(this.btnStepForward);
            this.panMonoPlayer.Controls.Add(this.rateScale);
            this.panMonoPlayer.Controls.Add(this.lblMonoPlayerTotalTime);
            this.panMonoPlayer.Controls.Add(this.lblMonoPlayerCurrentTime);
            this.panMonoPlayer.Controls.Add(this.btnPlayForward);
            this.panMonoPlayer.Controls.Add(this.monoVideoPanel);
            this.panMonoPlayer.Controls.Add(this.volumeScale);
            this.panMonoPlayer.Controls.Add(this.monoTimeScale);
            this.panMonoPlayer.Controls.Add(this.btnPause);
            this.panMonoPlayer.Name = "panMonoPlayer";
            // 
            // btnAudio
            // 
            resources.ApplyResources(this.btnAudio, "btnAudio");
            this.btnAudio.BackColor = System.Drawing.Color.FromArgb(45, 45, 45);
            this.btnAudio.BackgroundImage = FormResources.audioOff;
            this.btnAudio.FlatAppearance.BorderSize = 0;
            this.btnAudio.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(140, 140, 140);
            this.btnAudio.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(130, 130, 130);
            this.btnAudio.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnAudio.Name = "btnAudio";
            this.mainToolTip.SetToolTip(this.btnAudio, resources.GetString("btnAudio.ToolTip"));
            this.btnAudio.UseVisualStyleBackColor = false;
            this.btnAudio.Click += new System.EventHandler(this.btnAudio_Click);
            // 
            // btnSpeed
            // 
            resources.ApplyResources(this.btnSpeed, "btnSpeed");
            this.btnSpeed.BackColor = System.Drawing.Color.FromArgb(45, 45, 45);
            this.btnSpeed.BackgroundImage = FormResources.speedOn;
            this.btnSpeed.FlatAppearance.BorderSize = 0;
            this.btnSpeed.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(140, 140, 140);
            this.btnSpeed.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(130, 130, 130);
            this.btnSpeed.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnSpeed.Name = "btnSpeed";
            this.mainToolTip.SetToolTip(this.btnSpeed, resources.GetString("btnSpeed.ToolTip"));
            this.btnSpeed.UseVisualStyleBackColor = false;
            this.btnSpeed.Click += new System.EventHandler(this.btnRate_Click);
            // 
            // btnStepBackward
            // 
            resources.ApplyResources(this.btnStepBackward, "btnStepBackward");
            this.btnStepBackward.BackColor = System.Drawing.Color.Transparent;
            this.btnStepBackward.BackgroundDisplayed = false;
            this.btnStepBackward.BorderColor = System.Drawing.Color.Transparent;
            this.btnStepBackward.BorderDisplayed = false;
            this.btnStepBackward.FocusRectangleEnabled = true;
            this.btnStepBackward.ImageBorderColor = System.Drawing.Color.Transparent;
            this.btnStepBackward.ImageBorderEnabled = false;
            this.btnStepBackward.ImageDropShadow = true;
            this.btnStepBackward.ImageFocused = null;
            this.btnStepBackward.ImageInactive = ((System.Drawing.Image)(resources.GetObject("btnStepBackward.ImageInactive")));
            this.btnStepBackward.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("btnStepBackward.ImageMouseOver")));
            this.btnStepBackward.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnStepBackward.ImageNormal")));
            this.btnStepBackward.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnStepBackward.ImagePressed")));
            this.btnStepBackward.InnerBorderColor = System.Drawing.Color.Transparent;
            this.btnStepBackward.InnerBorderColor_Focus = System.Drawing.Color.Transparent;
            this.btnStepBackward.InnerBorderColor_MouseOver = System.Drawing.Color.Transparent;
            this.btnStepBackward.Name = "btnStepBackward";
            this.btnStepBackward.OffsetPressedContent = false;
            this.btnStepBackward.StretchImage = true;
            this.btnStepBackward.TextDropShadow = true;
            this.mainToolTip.SetToolTip(this.btnStepBackward, resources.GetString("btnStepBackward.ToolTip"));
            this.btnStepBackward.UseVisualStyleBackColor = false;
            this.btnStepBackward.Click += new System.EventHandler(this.btnStepBackward_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Name = "label1";
            // 
            // btnStepForward
            // 
            resources.ApplyResources(this.btnStepForward, "btnStepForward");
            this.btnStepForward.BackColor = System.Drawing.Color.Transparent;
            this.btnStepForward.BackgroundDisplayed = false;
            this.btnStepForward.BorderColor = System.Drawing.Color.Transparent;
            this.btnStepForward.BorderDisplayed = false;
            this.btnStepForward.FocusRectangleEnabled = true;
            this.btnStepForward.ImageBorderColor = System.Drawing.Color.Transparent;
            this.btnStepForward.ImageBorderEnabled = false;
            this.btnStepForward.ImageDropShadow = true;
            this.btnStepForward.ImageFocused = null;
            this.btnStepForward.ImageInactive = ((System.Drawing.Image)(resources.GetObject("btnStepForward.ImageInactive")));
            this.btnStepForward.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("btnStepForward.ImageMouseOver")));
            this.btnStepForward.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnStepForward.ImageNormal")));
            this.btnStepForward.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnStepForward.ImagePressed")));
            this.btnStepForward.InnerBorderColor = System.Drawing.Color.Transparent;
            this.btnStepForward.InnerBorderColor_Focus = System.Drawing.Color.Transparent;
            this.btnStepForward.InnerBorderColor_MouseOver = System.Drawing.Color.Transparent;
            this.btnStepForward.Name = "btnStepForward";
            this.btnStepForward.OffsetPressedContent = false;
            this.btnStepForward.StretchImage = true;
            this.btnStepForward.TextDropShadow = true;
            this.mainToolTip.SetToolTip(this.btnStepForward, resources.GetString("btnStepForward.ToolTip"));
            this.btnStepForward.UseVisualStyleBackColor = false;
            this.btnStepForward.Click += new System.EventHandler(this.btnStepForward_Click);
            // 
            // rateScale
            // 
            resources.ApplyResources(this.rateScale, "rateScale");
            this.rateScale.BackColor = System.Drawing.Color.FromArgb(45, 45, 45);
            this.rateScale.ForeColor = System.Drawing.Color.Silver;
            this.rateScale.Name = "rateScale";
            this.rateScale.ScaleBackColor = System.Drawing.Color.FromArgb(157, 156, 153);
            this.rateScale.ScaleForeColor = System.Drawing.SystemColors.ControlText;
            this.rateScale.ScaleMarks = new string[] {
        resources.GetString("rateScale.ScaleMarks"),
        resources.GetString("rateScale.ScaleMarks1"),
        resources.GetString("rateScale.ScaleMarks2"),
        resources.GetString("rateScale.ScaleMarks3"),
        resources.GetString("rateScale.ScaleMarks4"),
        resources.GetString("rateScale.ScaleMarks5"),
        resources.GetString("rateScale.ScaleMarks6"),
        resources.GetString("rateScale.ScaleMarks7")};
            this.rateScale.SelectedMarkIndex = 0;
            this.rateScale.ShowToolTip = true;
            this.rateScale.ShowValueWhileMove = true;
            this.rateScale.Value = "1/4";
            this.rateScale.DiscretMarkChanged += new VisualComponents.DiscreteScale.DiscretMarkChangedDelegate(this.rateScale_DiscretMarkChanged);
            this.rateScale.MouseUp += new System.Windows.Forms.MouseEventHandler(this.rateScale_MouseUp);
            // 
            // lblMonoPlayerTotalTime
            // 
            resources.ApplyResources(this.lblMonoPlayerTotalTime, "lblMonoPlayerTotalTime");
            this.lblMonoPlayerTotalTime.ForeColor = System.Drawing.Color.White;
            this.lblMonoPlayerTotalTime.Name = "lblMonoPlayerTotalTime";
            // 
            // lblMonoPlayerCurrentTime
            // 
            resources.ApplyResources(this.lblMonoPlayerCurrentTime, "lblMonoPlayerCurrentTime");
            this.lblMonoPlayerCurrentTime.ForeColor = System.Drawing.Color.White;
            this.lblMonoPlayerCurrentTime.Name = "lblMonoPlayerCurrentTime";
            // 
            // btnPlayForward
            // 
            resources.ApplyResources(this.btnPlayForward, "btnPlayForward");
            this.btnPlayForward.BackColor = System.Drawing.Color.Transparent;
            this.btnPlayForward.BackgroundDisplayed = false;
            this.btnPlayForward.BorderColor = System.Drawing.Color.Transparent;
            this.btnPlayForward.BorderDisplayed = false;
            this.btnPlayForward.FocusRectangleEnabled = true;
            this.btnPlayForward.ImageBorderColor = System.Drawing.Color.Transparent;
            this.btnPlayForward.ImageBorderEnabled = false;
            this.btnPlayForward.ImageDropShadow = true;
            this.btnPlayForward.ImageFocused = null;
            this.btnPlayForward.ImageInactive = ((System.Drawing.Image)(resources.GetObject("btnPlayForward.ImageInactive")));
            this.btnPlayForward.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("btnPlayForward.ImageMouseOver")));
            this.btnPlayForward.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnPlayForward.ImageNormal")));
            this.btnPlayForward.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnPlayForward.ImagePressed")));
            this.btnPlayForward.InnerBorderColor = System.Drawing.Color.Transparent;
            this.btnPlayForward.InnerBorderColor_Focus = System.Drawing.Color.Transparent;
            this.btnPlayForward.InnerBorderColor_MouseOver = System.Drawing.Color.Transparent;
            this.btnPlayForward.Name = "btnPlayForward";
            this.btnPlayForward.OffsetPressedContent = false;
            this.btnPlayForward.StretchImage = true;
            this.btnPlayForward.TextDropShadow = true;
            this.btnPlayForward.UseVisualStyleBackColor = false;
            this.btnPlayForward.Click += new System.EventHandler(this.btnPlayForward_Click);
            // 
            // monoVideoPanel
            // 
            this.monoVideoPanel.AlarmBorderColor = System.Drawing.Color.Red;
            this.monoVideoPanel.AlarmBorderWidth = 0;
            resources.ApplyResources(this.monoVideoPanel, "monoVideoPanel");
            this.monoVideoPanel.BackColor = System.Drawing.Color.Black;
            this.monoVideoPanel.BorderColor = System.Drawing.Color.Gray;
            this.monoVideoPanel.BorderWidth = 0;
            this.monoVideoPanel.BottomStatusText = "";
            this.monoVideoPanel.ContextMenuStrip = this.monoVideoPanelContextMenu;
            this.monoVideoPanel.Name = "monoVideoPanel";
            this.monoVideoPanel.statusText = "";
            this.monoVideoPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.monoVideoPanel_Paint);
            // 
            // monoVideoPanelContextMenu
            // 
            this.monoVideoPanelContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.osdOnMenuItem,
            this.osdOffMenuItem});
            this.monoVideoPanelContextMenu.Name = "monoVideoPanelContextMenu";
            resources.ApplyResources(this.monoVideoPanelContextMenu, "monoVideoPanelContextMenu");
            // 
            // osdOnMenuItem
            // 
            this.osdOnMenuItem.Name = "osdOnMenuItem";
            resources.ApplyResources(this.osdOnMenuItem, "osdOnMenuItem");
            this.osdOnMenuItem.Click += new System.EventHandler(this.osdOnMenuItem_Click);
            // 
            // osdOffMenuItem
            // 
            this.osdOffMenuItem.Name = "osdOffMenuItem";
            resources.ApplyResources(this.osdOffMenuItem, "osdOffMenuItem");
            this.osdOffMenuItem.Click += new System.EventHandler(this.osdOffMenuItem_Click);
            // 
            // volumeScale
            // 
            resources.ApplyResources(this.volumeScale, "volumeScale");
            this.volumeScale.Maximum = 0D;
            this.volumeScale.Minimum = -10000D;
            this.volumeScale.Name = "volumeScale";
            this.volumeScale.ScaleBackColor = System.Drawing.Color.Silver;
            this.volumeScale.ScaleBorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.volumeScale.ScaleForeColor = System.Drawing.SystemColors.ControlText;
            this.volumeScale.ShowToolTip = false;
            this.volumeScale.ShowValueWhileMove = false;
            this.volumeScale.Value = -10000D;
            this.volumeScale.FingerPositionChanged += new VisualComponents.VisualScale.FingerPositionChangedDelegate(this.volumeScale_FingerPositionChanged);
            this.volumeScale.MouseUp += new System.Windows.Forms.MouseEventHandler(this.volumeScale_MouseUp);
            // 
            // monoTimeScale
            // 
            this.monoTimeScale.AllowDrop = true;
            resources.ApplyResources(this.monoTimeScale, "monoTimeScale");
            this.monoTimeScale.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.monoTimeScale.CurrentAbsoluteTime = new System.DateTime(((long)(0)));
            this.monoTimeScale.LeftTimeBound = new System.DateTime(((long)(0)));
            this.monoTimeScale.Name = "monoTimeScale";
            this.monoTimeScale.RightTimeBound = new System.DateTime(9999, 12, 31, 23, 59, 59, 999);
            this.monoTimeScale.ScaleBackColor = System.Drawing.Color.FromArgb(157, 156, 153);
            this.monoTimeScale.ScaleBorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.monoTimeScale.ScaleForeColor = System.Drawing.SystemColors.ControlText;
            this.monoTimeScale.ShowCentralLine = true;
            this.monoTimeScale.ShowToolTip = true;
            this.monoTimeScale.ShowValueWhileMove = true;
            this.monoTimeScale.ToolTipDateFormat = "dd.MM.yyyy HH:mm:ss.fff";
            this.monoTimeScale.CurrentTimeChanged += new VisualComponents.TimeScale.CurrentTimeChangedDelegate(this.monoTimeScale_CurrentTimeChanged);
            this.monoTimeScale.MouseDown += new System.Windows.Forms.MouseEventHandler(this.monoTimeScale_MouseDown);
            this.monoTimeScale.MouseUp += new System.Windows.Forms.MouseEventHandler(this.monoTimeScale_MouseUp);
            // 
            // btnPause
            // 
            resources.ApplyResources(this.btnPause, "btnPause");
            this.btnPause.BackColor = System.Drawing.Color.Transparent;
            this.btnPause.BackgroundDisplayed = false;
            this.btnPause.BorderColor = System.Drawing.Color.Transparent;
            this.btnPause.BorderDisplayed = false;
            this.btnPause.FocusRectangleEnabled = true;
            this.btnPause.ImageBorderColor = System.Drawing.Color.Transparent;
            this.btnPause.ImageBorderEnabled = false;
            this.btnPause.ImageDropShadow = true;
            this.btnPause.ImageFocused = null;
            this.btnPause.ImageInactive = ((System.Drawing.Image)(resources.GetObject("btnPause.ImageInactive")));
            this.btnPause.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("btnPause.ImageMouseOver")));
            this.btnPause.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnPause.ImageNormal")));
            this.btnPause.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnPause.ImagePressed")));
            this.btnPause.InnerBorderColor = System.Drawing.Color.Transparent;
            this.btnPause.InnerBorderColor_Focus = System.Drawing.Color.Transparent;
            this.btnPause.InnerBorderColor_MouseOver = System.Drawing.Color.Transparent;
            this.btnPause.Name = "btnPause";
            this.btnPause.OffsetPressedContent = false;
            this.btnPause.StretchImage = true;
            this.btnPause.TextDropShadow = true;
            this.btnPause.UseVisualStyleBackColor = false;
            this.btnPause.Click += new System.EventHandler(this.btnPause_Click);
            // 
            // panDayGrid
            // 
            resources.ApplyResources(this.panDayGrid, "panDayGrid");
            this.panDayGrid.Controls.Add(this.panGridD);
            this.panDayGrid.Controls.Add(this.lbDayAudioDetector);
            this.panDayGrid.Controls.Add(this.lbDayAudioDetectorBase);
            this.panDayGrid.Controls.Add(this.lbDayAudioDetectorText);
            this.panDayGrid.Controls.Add(this.lbDaySensorAndDetector);
            this.panDayGrid.Controls.Add(this.lbDaySensorAndDetectorBase);
            this.panDayGrid.Controls.Add(this.lbDaySensorAndDetectorText);
            this.panDayGrid.Controls.Add(this.lbDaySchedule);
            this.panDayGrid.Controls.Add(this.lbDayScheduleText);
            this.panDayGrid.Controls.Add(this.lbDayMotionDetector);
            this.panDayGrid.Controls.Add(this.lbDaySensorText);
            this.panDayGrid.Controls.Add(this.lbDaySensor);
            this.panDayGrid.Controls.Add(this.lbDaySensorBase);
            this.panDayGrid.Controls.Add(this.lbDayMotionDetectorBase);
            this.panDayGrid.Controls.Add(this.lbDayScheduleBase);
            this.panDayGrid.Controls.Add(this.lbDayMotionDetectorText);
            this.panDayGrid.Name = "panDayGrid";
            // 
            // panGridD
            // 
            resources.ApplyResources(this.panGridD, "panGridD");
            this.panGridD.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(100)))), ((int)(((byte)(100)))));
            this.panGridD.Controls.Add(this.lblDMessage);
            this.panGridD.Controls.Add(this.lblDmin_00);
            this.panGridD.Controls.Add(this.lblDmin_05);
            this.panGridD.Controls.Add(this.lblDmin_10);
            this.panGridD.Controls.Add(this.lblDmin_15);
            this.panGridD.Controls.Add(this.lblDmin_20);
            this.panGridD.Controls.Add(this.lblDmin_25);
            this.panGridD.Controls.Add(this.lblDmin_30);
            this.panGridD.Controls.Add(this.lblDmin_35);
            this.panGridD.Controls.Add(this.lblDmin_40);
            this.panGridD.Controls.Add(this.lblDmin_45);
            this.panGridD.Controls.Add(this.lblDmin_50);
            this.panGridD.Controls.Add(this.lblDmin_55);
            this.panGridD.Controls.Add(this.lblDhour_00);
            this.panGridD.Controls.Add(this.lblDhour_01);
            this.panGridD.Controls.Add(this.lblDhour_02);
            this.panGridD.Controls.Add(this.lblDhour_03);
            this.panGridD.Controls.Add(this.lblDhour_04);
            this.panGridD.Controls.Add(this.lblDhour_05);
            this.panGridD.Controls.Add(this.lblDhour_06);
            this.panGridD.Controls.Add(this.lblDhour_07);
            this.panGridD.Controls.Add(this.lblDhour_08);
            this.panGridD.Controls.Add(this.lblDhour_09);
            this.panGridD.Controls.Add(this.lblDhour_10);
            this.panGridD.Controls.Add(this.lblDhour_11);
            this.panGridD.Controls.Add(this.lblDhour_12);
            this.panGridD.Controls.Add(this.lblDhour_13);
            this.panGridD.Controls.Add(this.lblDhour_14);
            this.panGridD.Controls.Add(this.lblDhour_15);
            this.panGridD.Controls.Add(this.lblDhour_16);
            this.panGridD.Controls.Add(this.lblDhour_17);
            this.panGridD.Controls.Add(this.lblDhour_18);
            this.panGridD.Controls.Add(this.lblDhour_19);
            this.panGridD.Controls.Add(this.lblDhour_20);
            this.panGridD.Controls.Add(this.lblDhour_21);
            this.panGridD.Controls.Add(this.lblDhour_22);
            this.panGridD.Controls.Add(this.lblDhour_23);
            this.panGridD.Name = "panGridD";
            this.panGridD.Paint += new System.Windows.Forms.PaintEventHandler(this.panGridD_Paint);
            this.panGridD.Resize += new System.EventHandler(this.panGridD_Resize);
            // 
            // lblDMessage
            // 
            resources.ApplyResources(this.lblDMessage, "lblDMessage");
            this.lblDMessage.BackColor = System.Drawing.SystemColors.Info;
            this.lblDMessage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblDMessage.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblDMessage.Name = "lblDMessage";
            // 
            // lblDmin_00
            // 
            resources.ApplyResources(this.lblDmin_00, "lblDmin_00");
            this.lblDmin_00.Name = "lblDmin_00";
            // 
            // lblDmin_05
            // 
            resources.ApplyResources(this.lblDmin_05, "lblDmin_05");
            this.lblDmin_05.Name = "lblDmin_05";
            // 
            // lblDmin_10
            // 
            resources.ApplyResources(this.lblDmin_10, "lblDmin_10");
            this.lblDmin_10.Name = "lblDmin_10";
            // 
            // lblDmin_15
            // 
            resources.ApplyResources(this.lblDmin_15, "lblDmin_15");
            this.lblDmin_15.Name = "lblDmin_15";
            // 
            // lblDmin_20
            // 
            resources.ApplyResources(this.lblDmin_20, "lblDmin_20");
            this.lblDmin_20.Name = "lblDmin_20";
            // 
            // lblDmin_25
            // 
            resources.ApplyResources(this.lblDmin_25, "lblDmin_25");
            this.lblDmin_25.Name = "lblDmin_25";
            // 
            // lblDmin_30
            // 
            resources.ApplyResources(this.lblDmin_30, "lblDmin_30");
            this.lblDmin_30.Name = "lblDmin_30";
            // 
            // lblDmin_35
            // 
            resources.ApplyResources(this.lblDmin_35, "lblDmin_35");
            this.lblDmin_35.Name = "lblDmin_35";
            // 
            // lblDmin_40
            // 
            resources.ApplyResources(this.lblDmin_40, "lblDmin_40");
            this.lblDmin_40.Name = "lblDmin_40";
            // 
            // lblDmin_45
            // 
            resources.ApplyResources(this.lblDmin_45, "lblDmin_45");
            this.lblDmin_45.Name = "lblDmin_45";
            // 
            // lblDmin_50
            // 
            resources.ApplyResources(this.lblDmin_50, "lblDmin_50");
            this.lblDmin_50.Name = "lblDmin_50";
            // 
            // lblDmin_55
            // 
            resources.ApplyResources(this.lblDmin_55, "lblDmin_55");
            this.lblDmin_55.Name = "lblDmin_55";
            // 
            // lblDhour_00
            // 
            resources.ApplyResources(this.lblDhour_00, "lblDhour_00");
            this.lblDhour_00.Name = "lblDhour_00";
            // 
            // lblDhour_01
            // 
            resources.ApplyResources(this.lblDhour_01, "lblDhour_01");
            this.lblDhour_01.Name = "lblDhour_01";
            // 
            // lblDhour_02
            // 
            resources.ApplyResources(this.lblDhour_02, "lblDhour_02");
            this.lblDhour_02.Name = "lblDhour_02";
            // 
            // lblDhour_03
            // 
            resources.ApplyResources(this.lblDhour_03, "lblDhour_03");
            this.lblDhour_03.Name = "lblDhour_03";
            // 
            // lblDhour_04
            // 
            resources.ApplyResources(this.lblDhour_04, "lblDhour_04");
            this.lblDhour_04.Name = "lblDhour_04";
            // 
            // lblDhour_05
            // 
            resources.ApplyResources(this.lblDhour_05, "lblDhour_05");
            this.lblDhour_05.Name = "lblDhour_05";
            // 
            // lblDhour_06
            // 
            resources.ApplyResources(this.lblDhour_06, "lblDhour_06");
            this.lblDhour_06.Name = "lblDhour_06";
            // 
            // lblDhour_07
            // 
            resources.ApplyResources(this.lblDhour_07, "lblDhour_07");
            this.lblDhour_07.Name = "lblDhour_07";
            // 
            // lblDhour_08
            // 
            resources.ApplyResources(this.lblDhour_08, "lblDhour_08");
            this.lblDhour_08.Name = "lblDhour_08";
            // 
            // lblDhour_09
            // 
            resources.ApplyResources(this.lblDhour_09, "lblDhour_09");
            this.lblDhour_09.Name = "lblDhour_09";
            // 
            // lblDhour_10
            // 
            resources.ApplyResources(this.lblDhour_10, "lblDhour_10");
            this.lblDhour_10.Name = "lblDhour_10";
            // 
            // lblDhour_11
            // 
            resources.ApplyResources(this.lblDhour_11, "lblDhour_11");
            this.lblDhour_11.Name = "lblDhour_11";
            // 
            // lblDhour_12
            // 
            resources.ApplyResources(this.lblDhour_12, "lblDhour_12");
            this.lblDhour_12.Name = "lblDhour_12";
            // 
            // lblDhour_13
            // 
            resources.ApplyResources(this.lblDhour_13, "lblDhour_13");
            this.lblDhour_13.Name = "lblDhour_13";
            // 
            // lblDhour_14
            // 
            resources.ApplyResources(this.lblDhour_14, "lblDhour_14");
            this.lblDhour_14.Name = "lblDhour_14";
            // 
            // lblDhour_15
            // 
            resources.ApplyResources(this.lblDhour_15, "lblDhour_15");
            this.lblDhour_15.Name = "lblDhour_15";
            // 
            // lblDhour_16
            // 
            resources.ApplyResources(this.lblDhour_16, "lblDhour_16");
            this.lblDhour_16.Name = "lblDhour_16";
            // 
            // lblDhour_17
            // 
            resources.ApplyResources(this.lblDhour_17, "lblDhour_17");
            this.lblDhour_17.Name = "lblDhour_17";
            // 
            // lblDhour_18
            // 
            resources.ApplyResources(this.lblDhour_18, "lblDhour_18");
            this.lblDhour_18.Name = "lblDhour_18";
            // 
            // lblDhour_19
            // 
            resources.ApplyResources(this.lblDhour_19, "lblDhour_19");
            this.lblDhour_19.Name = "lblDhour_19";
            // 
            // lblDhour_20
            // 
            resources.ApplyResources(this.lblDhour_20, "lblDhour_20");
            this.lblDhour_20.Name = "lblDhour_20";
            // 
            // lblDhour_21
            // 
            resources.ApplyResources(this.lblDhour_21, "lblDhour_21");
            this.lblDhour_21.Name = "lblDhour_21";
            // 
            // lblDhour_22
            // 
            resources.ApplyResources(this.lblDhour_22, "lblDhour_22");
            this.lblDhour_22.Name = "lblDhour_22";
            // 
            // lblDhour_23
            // 
            resources.ApplyResources(this.lblDhour_23, "lblDhour_23");
            this.lblDhour_23.Name = "lblDhour_23";
            // 
            // lbDayAudioDetector
            // 
            resources.ApplyResources(this.lbDayAudioDetector, "lbDayAudioDetector");
            this.lbDayAudioDetector.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(138)))), ((int)(((byte)(43)))), ((int)(((byte)(226)))));
            this.lbDayAudioDetector.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbDayAudioDetector.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(138)))), ((int)(((byte)(43)))), ((int)(((byte)(226)))));
            this.lbDayAudioDetector.Name = "lbDayAudioDetector";
            // 
            // lbDayAudioDetectorBase
            // 
            resources.ApplyResources(this.lbDayAudioDetectorBase, "lbDayAudioDetectorBase");
            this.lbDayAudioDetectorBase.BackColor = System.Drawing.Color.Black;
            this.lbDayAudioDetectorBase.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbDayAudioDetectorBase.Name = "lbDayAudioDetectorBase";
            // 
            // lbDayAudioDetectorText
            // 
            resources.ApplyResources(this.lbDayAudioDetectorText, "lbDayAudioDetectorText");
            this.lbDayAudioDetectorText.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.lbDayAudioDetectorText.Name = "lbDayAudioDetectorText";
            // 
            // lbDaySensorAndDetector
            // 
            resources.ApplyResources(this.lbDaySensorAndDetector, "lbDaySensorAndDetector");
            this.lbDaySensorAndDetector.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(165)))), ((int)(((byte)(0)))));
            this.lbDaySensorAndDetector.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbDaySensorAndDetector.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(165)))), ((int)(((byte)(0)))));
            this.lbDaySensorAndDetector.Name = "lbDaySensorAndDetector";
            // 
            // lbDaySensorAndDetectorBase
            // 
            resources.ApplyResources(this.lbDaySensorAndDetectorBase, "lbDaySensorAndDetectorBase");
            this.lbDaySensorAndDetectorBase.BackColor = System.Drawing.Color.Black;
            this.lbDaySensorAndDetectorBase.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbDaySensorAndDetectorBase.Name = "lbDaySensorAndDetectorBase";
            // 
            // lbDaySensorAndDetectorText
            // 
            resources.ApplyResources(this.lbDaySensorAndDetectorText, "lbDaySensorAndDetectorText");
            this.lbDaySensorAndDetectorText.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.lbDaySensorAndDetectorText.Name = "lbDaySensorAndDetectorText";
            // 
            // lbDaySchedule
            // 
            resources.ApplyResources(this.lbDaySchedule, "lbDaySchedule");
            this.lbDaySchedule.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(176)))), ((int)(((byte)(80)))));
            this.lbDaySchedule.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbDaySchedule.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(176)))), ((int)(((byte)(80)))));
            this.lbDaySchedule.Name = "lbDaySchedule";
            // 
            // lbDayScheduleText
            // 
            resources.ApplyResources(this.lbDayScheduleText, "lbDayScheduleText");
            this.lbDayScheduleText.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.lbDayScheduleText.Name = "lbDayScheduleText";
            // 
            // lbDayMotionDetector
            // 
            resources.ApplyResources(this.lbDayMotionDetector, "lbDayMotionDetector");
            this.lbDayMotionDetector.BackColor = System.Drawing.Color.Red;
            this.lbDayMotionDetector.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbDayMotionDetector.ForeColor = System.Drawing.Color.Red;
            this.lbDayMotionDetector.Name = "lbDayMotionDetector";
            // 
            // lbDaySensorText
            // 
            resources.ApplyResources(this.lbDaySensorText, "lbDaySensorText");
            this.lbDaySensorText.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.lbDaySensorText.Name = "lbDaySensorText";
            // 
            // lbDaySensor
            // 
            resources.ApplyResources(this.lbDaySensor, "lbDaySensor");
            this.lbDaySensor.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(52)))), ((int)(((byte)(117)))), ((int)(((byte)(205)))));
            this.lbDaySensor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbDaySensor.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(52)))), ((int)(((byte)(117)))), ((int)(((byte)(205)))));
            this.lbDaySensor.Name = "lbDaySensor";
            // 
            // lbDaySensorBase
            // 
            resources.ApplyResources(this.lbDaySensorBase, "lbDaySensorBase");
            this.lbDaySensorBase.BackColor = System.Drawing.Color.Black;
            this.lbDaySensorBase.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbDaySensorBase.Name = "lbDaySensorBase";
            // 
            // lbDayMotionDetectorBase
            // 
            resources.ApplyResources(this.lbDayMotionDetectorBase, "lbDayMotionDetectorBase");
            this.lbDayMotionDetectorBase.BackColor = System.Drawing.Color.Black;
            this.lbDayMotionDetectorBase.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbDayMotionDetectorBase.Name = "lbDayMotionDetectorBase";
            // 
            // lbDayScheduleBase
            // 
            resources.ApplyResources(this.lbDayScheduleBase, "lbDayScheduleBase");
            this.lbDayScheduleBase.BackColor = System.Drawing.Color.Black;
            this.lbDayScheduleBase.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbDayScheduleBase.Name = "lbDayScheduleBase";
            // 
            // lbDayMotionDetectorText
            // 
            resources.ApplyResources(this.lbDayMotionDetectorText, "lbDayMotionDetectorText");
            this.lbDayMotionDetectorText.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.lbDayMotionDetectorText.Name = "lbDayMotionDetectorText";
            // 
            // panMonthGrid
            // 
            resources.ApplyResources(this.panMonthGrid, "panMonthGrid");
            this.panMonthGrid.Controls.Add(this.panGrid);
            this.panMonthGrid.Controls.Add(this.label13);
            this.panMonthGrid.Controls.Add(this.label16);
            this.panMonthGrid.Controls.Add(this.label17);
            this.panMonthGrid.Controls.Add(this.label11);
            this.panMonthGrid.Controls.Add(this.label12);
            this.panMonthGrid.Controls.Add(this.lbSensorAndDetector);
            this.panMonthGrid.Controls.Add(this.lblPermanent);
            this.panMonthGrid.Controls.Add(this.lblPermanentBase);
            this.panMonthGrid.Controls.Add(this.lblPermanentName);
            this.panMonthGrid.Controls.Add(this.lblMotionDetection);
            this.panMonthGrid.Controls.Add(this.lblMotionDetectionName);
            this.panMonthGrid.Controls.Add(this.lblMotionDetectionBase);
            this.panMonthGrid.Controls.Add(this.lblSensorName);
            this.panMonthGrid.Controls.Add(this.lblSensor);
            this.panMonthGrid.Controls.Add(this.lblSensorBase);
            this.panMonthGrid.Name = "panMonthGrid";
            // 
            // panGrid
            // 
            resources.ApplyResources(this.panGrid, "panGrid");
            this.panGrid.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(100)))), ((int)(((byte)(100)))));
            this.panGrid.Controls.Add(this.lblMessage);
            this.panGrid.Controls.Add(this.lblDay_31);
            this.panGrid.Controls.Add(this.lblDay_30);
            this.panGrid.Controls.Add(this.lblDay_29);
            this.panGrid.Controls.Add(this.lblDay_28);
            this.panGrid.Controls.Add(this.lblDay_27);
            this.panGrid.Controls.Add(this.lblDay_26);
            this.panGrid.Controls.Add(this.lblDay_25);
            this.panGrid.Controls.Add(this.lblDay_24);
            this.panGrid.Controls.Add(this.lblDay_23);
            this.panGrid.Controls.Add(this.lblDay_22);
            this.panGrid.Controls.Add(this.lblDay_21);
            this.panGrid.Controls.Add(this.lblDay_20);
            this.panGrid.Controls.Add(this.lblDay_19);
            this.panGrid.Controls.Add(this.lblDay_18);
            this.panGrid.Controls.Add(this.lblDay_17);
            this.panGrid.Controls.Add(this.lblDay_16);
            this.panGrid.Controls.Add(this.lblDay_15);
            this.panGrid.Controls.Add(this.lblDay_14);
            this.panGrid.Controls.Add(this.lblDay_13);
            this.panGrid.Controls.Add(this.lblDay_12);
            this.panGrid.Controls.Add(this.lblDay_11);
            this.panGrid.Controls.Add(this.lblDay_10);
            this.panGrid.Controls.Add(this.lblDay_09);
            this.panGrid.Controls.Add(this.lblDay_08);
            this.panGrid.Controls.Add(this.lblDay_07);
            this.panGrid.Controls.Add(this.lblDay_06);
            this.panGrid.Controls.Add(this.lblDay_05);
            this.panGrid.Controls.Add(this.lblDay_03);
            this.panGrid.Controls.Add(this.lblDay_04);
            this.panGrid.Controls.Add(this.lblDay_02);
            this.panGrid.Controls.Add(this.lblDay_01);
            this.panGrid.Controls.Add(this.lblHour_23);
            this.panGrid.Controls.Add(this.lblHour_22);
            this.panGrid.Controls.Add(this.lblHour_21);
            this.panGrid.Controls.Add(this.lblHour_20);
            this.panGrid.Controls.Add(this.lblHour_19);
            this.panGrid.Controls.Add(this.lblHour_18);
            this.panGrid.Controls.Add(this.lblHour_17);
            this.panGrid.Controls.Add(this.lblHour_16);
            this.panGrid.Controls.Add(this.lblHour_15);
            this.panGrid.Controls.Add(this.lblHour_14);
            this.panGrid.Controls.Add(this.lblHour_13);
            this.panGrid.Controls.Add(this.lblHour_12);
            this.panGrid.Controls.Add(this.lblHour_11);
            this.panGrid.Controls.Add(this.lblHour_10);
            this.panGrid.Controls.Add(this.lblHour_09);
            this.panGrid.Controls.Add(this.lblHour_08);
            this.panGrid.Controls.Add(this.lblHour_07);
            this.panGrid.Controls.Add(this.lblHour_06);
            this.panGrid.Controls.Add(this.lblHour_05);
            this.panGrid.Controls.Add(this.lblHour_04);
            this.panGrid.Controls.Add(this.lblHour_03);
            this.panGrid.Controls.Add(this.lblHour_02);
            this.panGrid.Controls.Add(this.lblHour_01);
            this.panGrid.Controls.Add(this.lblHour_00);
            this.panGrid.Name = "panGrid";
            this.panGrid.Paint += new System.Windows.Forms.PaintEventHandler(this.panGrid_Paint);
            this.panGrid.Resize += new System.EventHandler(this.panGrid_Resize);
            // 
            // lblMessage
            // 
            resources.ApplyResources(this.lblMessage, "lblMessage");
            this.lblMessage.BackColor = System.Drawing.SystemColors.Info;
            this.lblMessage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblMessage.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblMessage.Name = "lblMessage";
            // 
            // lblDay_31
            // 
            resources.ApplyResources(this.lblDay_31, "lblDay_31");
            this.lblDay_31.Name = "lblDay_31";
            // 
            // lblDay_30
            // 
            resources.ApplyResources(this.lblDay_30, "lblDay_30");
            this.lblDay_30.Name = "lblDay_30";
            // 
            // lblDay_29
            // 
            resources.ApplyResources(this.lblDay_29, "lblDay_29");
            this.lblDay_29.Name = "lblDay_29";
            // 
            // lblDay_28
            // 
            resources.ApplyResources(this.lblDay_28, "lblDay_28");
            this.lblDay_28.Name = "lblDay_28";
            // 
            // lblDay_27
            // 
            resources.ApplyResources(this.lblDay_27, "lblDay_27");
            this.lblDay_27.Name = "lblDay_27";
            // 
            // lblDay_26
            // 
            resources.ApplyResources(this.lblDay_26, "lblDay_26");
            this.lblDay_26.Name = "lblDay_26";
            // 
            // lblDay_25
            // 
            resources.ApplyResources(this.lblDay_25, "lblDay_25");
            this.lblDay_25.Name = "lblDay_25";
            // 
            // lblDay_24
            // 
            resources.ApplyResources(this.lblDay_24, "lblDay_24");
            this.lblDay_24.Name = "lblDay_24";
            // 
            // lblDay_23
            // 
            resources.ApplyResources(this.lblDay_23, "lblDay_23");
            this.lblDay_23.Name = "lblDay_23";
            // 
            // lblDay_22
            // 
            resources.ApplyResources(this.lblDay_22, "lblDay_22");
            this.lblDay_22.Name = "lblDay_22";
            // 
            // lblDay_21
            // 
            resources.ApplyResources(this.lblDay_21, "lblDay_21");
            this.lblDay_21.Name = "lblDay_21";
            // 
            // lblDay_20
            // 
            resources.ApplyResources(this.lblDay_20, "lblDay_20");
            this.lblDay_20.Name = "lblDay_20";
            // 
            // lblDay_19
            // 
            resources.ApplyResources(this.lblDay_19, "lblDay_19");
            this.lblDay_19.Name = "lblDay_19";
            // 
            // lblDay_18
            // 
            resources.ApplyResources(this.lblDay_18, "lblDay_18");
            this.lblDay_18.Name = "lblDay_18";
            // 
            // lblDay_17
            // 
            resources.ApplyResources(this.lblDay_17, "lblDay_17");
            this.lblDay_17.Name = "lblDay_17";
            // 
            // lblDay_16
            // 
            resources.ApplyResources(this.lblDay_16, "lblDay_16");
            this.lblDay_16.Name = "lblDay_16";
            // 
            // lblDay_15
            // 
            resources.ApplyResources(this.lblDay_15, "lblDay_15");
            this.lblDay_15.Name = "lblDay_15";
            // 
            // lblDay_14
            // 
            resources.ApplyResources(this.lblDay_14, "lblDay_14");
            this.lblDay_14.Name = "lblDay_14";
            // 
            // lblDay_13
            // 
            resources.ApplyResources(this.lblDay_13, "lblDay_13");
            this.lblDay_13.Name = "lblDay_13";
            // 
            // lblDay_12
            // 
            resources.ApplyResources(this.lblDay_12, "lblDay_12");
            this.lblDay_12.Name = "lblDay_12";
            // 
            // lblDay_11
            // 
            resources.ApplyResources(this.lblDay_11, "lblDay_11");
            this.lblDay_11.Name = "lblDay_11";
            // 
            // lblDay_10
            // 
            resources.ApplyResources(this.lblDay_10, "lblDay_10");
            this.lblDay_10.Name = "lblDay_10";
            // 
            // lblDay_09
            // 
            resources.ApplyResources(this.lblDay_09, "lblDay_09");
            this.lblDay_09.Name = "lblDay_09";
            // 
            // lblDay_08
            // 
            resources.ApplyResources(this.lblDay_08, "lblDay_08");
            this.lblDay_08.Name = "lblDay_08";
            // 
            // lblDay_07
            // 
            resources.ApplyResources(this.lblDay_07, "lblDay_07");
            this.lblDay_07.Name = "lblDay_07";
            // 
            // lblDay_06
            // 
            resources.ApplyResources(this.lblDay_06, "lblDay_06");
            this.lblDay_06.Name = "lblDay_06";
            // 
            // lblDay_05
            // 
            resources.ApplyResources(this.lblDay_05, "lblDay_05");
            this.lblDay_05.Name = "lblDay_05";
            // 
            // lblDay_03
            // 
            resources.ApplyResources(this.lblDay_03, "lblDay_03");
            this.lblDay_03.Name = "lblDay_03";
            // 
            // lblDay_04
            // 
            resources.ApplyResources(this.lblDay_04, "lblDay_04");
            this.lblDay_04.Name = "lblDay_04";
            // 
            // lblDay_02
            // 
            resources.ApplyResources(this.lblDay_02, "lblDay_02");
            this.lblDay_02.Name = "lblDay_02";
            // 
            // lblDay_01
            // 
            resources.ApplyResources(this.lblDay_01, "lblDay_01");
            this.lblDay_01.Name = "lblDay_01";
            // 
            // lblHour_23
            // 
            resources.ApplyResources(this.lblHour_23, "lblHour_23");
            this.lblHour_23.Name = "lblHour_23";
            // 
            // lblHour_22
            // 
            resources.ApplyResources(this.lblHour_22, "lblHour_22");
            this.lblHour_22.Name = "lblHour_22";
            // 
            // lblHour_21
            // 
            resources.ApplyResources(this.lblHour_21, "lblHour_21");
            this.lblHour_21.Name = "lblHour_21";
            // 
            // lblHour_20
            // 
            resources.ApplyResources(this.lblHour_20, "lblHour_20");
            this.lblHour_20.Name = "lblHour_20";
            // 
            // lblHour_19
            // 
            resources.ApplyResources(this.lblHour_19, "lblHour_19");
            this.lblHour_19.Name = "lblHour_19";
            // 
            // lblHour_18
            // 
            resources.ApplyResources(this.lblHour_18, "lblHour_18");
            this.lblHour_18.Name = "lblHour_18";
            // 
            // lblHour_17
            // 
            resources.ApplyResources(this.lblHour_17, "lblHour_17");
            this.lblHour_17.Name = "lblHour_17";
            // 
            // lblHour_16
            // 
            resources.ApplyResources(this.lblHour_16, "lblHour_16");
            this.lblHour_16.Name = "lblHour_16";
            // 
            // lblHour_15
            // 
            resources.ApplyResources(this.lblHour_15, "lblHour_15");
            this.lblHour_15.Name = "lblHour_15";
            // 
            // lblHour_14
            // 
            resources.ApplyResources(this.lblHour_14, "lblHour_14");
            this.lblHour_14.Name = "lblHour_14";
            // 
            // lblHour_13
            // 
            resources.ApplyResources(this.lblHour_13, "lblHour_13");
            this.lblHour_13.Name = "lblHour_13";
            // 
            // lblHour_12
            // 
            resources.ApplyResources(this.lblHour_12, "lblHour_12");
            this.lblHour_12.Name = "lblHour_12";
            // 
            // lblHour_11
            // 
            resources.ApplyResources(this.lblHour_11, "lblHour_11");
            this.lblHour_11.Name = "lblHour_11";
            // 
            // lblHour_10
            // 
            resources.ApplyResources(this.lblHour_10, "lblHour_10");
            this.lblHour_10.Name = "lblHour_10";
            // 
            // lblHour_09
            // 
            resources.ApplyResources(this.lblHour_09, "lblHour_09");
            this.lblHour_09.Name = "lblHour_09";
            // 
            // lblHour_08
            // 
            resources.ApplyResources(this.lblHour_08, "lblHour_08");
            this.lblHour_08.Name = "lblHour_08";
            // 
            // lblHour_07
            // 
            resources.ApplyResources(this.lblHour_07, "lblHour_07");
            this.lblHour_07.Name = "lblHour_07";
            // 
            // lblHour_06
            // 
            resources.ApplyResources(this.lblHour_06, "lblHour_06");
            this.lblHour_06.Name = "lblHour_06";
            // 
            // lblHour_05
            // 
            resources.ApplyResources(this.lblHour_05, "lblHour_05");
            this.lblHour_05.Name = "lblHour_05";
            // 
            // lblHour_04
            // 
            resources.ApplyResources(this.lblHour_04, "lblHour_04");
            this.lblHour_04.Name = "lblHour_04";
            // 
            // lblHour_03
            // 
            resources.ApplyResources(this.lblHour_03, "lblHour_03");
            this.lblHour_03.Name = "lblHour_03";
            // 
            // lblHour_02
            // 
            resources.ApplyResources(this.lblHour_02, "lblHour_02");
            this.lblHour_02.Name = "lblHour_02";
            // 
            // lblHour_01
            // 
            resources.ApplyResources(this.lblHour_01, "lblHour_01");
            this.lblHour_01.Name = "lblHour_01";
            // 
            // lblHour_00
            // 
            resources.ApplyResources(this.lblHour_00, "lblHour_00");
            this.lblHour_00.Name = "lblHour_00";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(138)))), ((int)(((byte)(43)))), ((int)(((byte)(226)))));
            this.label13.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label13.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(138)))), ((int)(((byte)(43)))), ((int)(((byte)(226)))));
            this.label13.Name = "label13";
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.BackColor = System.Drawing.Color.Black;
            this.label16.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label16.Name = "label16";
            // 
            // label17
            // 
            resources.ApplyResources(this.label17, "label17");
            this.label17.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.label17.Name = "label17";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.BackColor = System.Drawing.Color.Orange;
            this.label11.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label11.ForeColor = System.Drawing.Color.Orange;
            this.label11.Name = "label11";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.BackColor = System.Drawing.Color.Black;
            this.label12.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label12.Name = "label12";
            // 
            // lbSensorAndDetector
            // 
            resources.ApplyResources(this.lbSensorAndDetector, "lbSensorAndDetector");
            this.lbSensorAndDetector.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.lbSensorAndDetector.Name = "lbSensorAndDetector";
            // 
            // lblPermanent
            // 
            resources.ApplyResources(this.lblPermanent, "lblPermanent");
            this.lblPermanent.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(0)))), ((int)(((byte)(176)))), ((int)(((byte)(80)))));
            this.lblPermanent.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblPermanent.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(0)))), ((int)(((byte)(176)))), ((int)(((byte)(80)))));
            this.lblPermanent.Name = "lblPermanent";
            // 
            // lblPermanentBase
            // 
            resources.ApplyResources(this.lblPermanentBase, "lblPermanentBase");
            this.lblPermanentBase.BackColor = System.Drawing.Color.Black;
            this.lblPermanentBase.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblPermanentBase.Name = "lblPermanentBase";
            // 
            // lblPermanentName
            // 
            resources.ApplyResources(this.lblPermanentName, "lblPermanentName");
            this.lblPermanentName.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.lblPermanentName.Name = "lblPermanentName";
            // 
            // lblMotionDetection
            // 
            resources.ApplyResources(this.lblMotionDetection, "lblMotionDetection");
            this.lblMotionDetection.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(255)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.lblMotionDetection.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblMotionDetection.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(255)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.lblMotionDetection.Name = "lblMotionDetection";
            // 
            // lblMotionDetectionName
            // 
            resources.ApplyResources(this.lblMotionDetectionName, "lblMotionDetectionName");
            this.lblMotionDetectionName.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.lblMotionDetectionName.Name = "lblMotionDetectionName";
            // 
            // lblMotionDetectionBase
            // 
            resources.ApplyResources(this.lblMotionDetectionBase, "lblMotionDetectionBase");
            this.lblMotionDetectionBase.BackColor = System.Drawing.Color.Black;
            this.lblMotionDetectionBase.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblMotionDetectionBase.Name = "lblMotionDetectionBase";
            // 
            // lblSensorName
            // 
            resources.ApplyResources(this.lblSensorName, "lblSensorName");
            this.lblSensorName.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.lblSensorName.Name = "lblSensorName";
            // 
            // lblSensor
            // 
            resources.ApplyResources(this.lblSensor, "lblSensor");
            this.lblSensor.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(52)))), ((int)(((byte)(117)))), ((int)(((byte)(205)))));
            this.lblSensor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblSensor.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(52)))), ((int)(((byte)(117)))), ((int)(((byte)(205)))));
            this.lblSensor.Name = "lblSensor";
            // 
            // lblSensorBase
            // 
            resources.ApplyResources(this.lblSensorBase, "lblSensorBase");
            this.lblSensorBase.BackColor = System.Drawing.Color.Black;
            this.lblSensorBase.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblSensorBase.Name = "lblSensorBase";
            // 
            // btnMinimize
            // 
            resources.ApplyResources(this.btnMinimize, "btnMinimize");
            this.btnMinimize.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(45)))), ((int)(((byte)(45)))), ((int)(((byte)(45)))));
            this.btnMinimize.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(45)))), ((int)(((byte)(45)))), ((int)(((byte)(45)))));
            this.btnMinimize.FlatAppearance.BorderSize = 0;
            this.btnMinimize.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(45)))), ((int)(((byte)(45)))), ((int)(((byte)(45)))));
            this.btnMinimize.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(45)))), ((int)(((byte)(45)))), ((int)(((byte)(45)))));
            this.btnMinimize.ForeColor = System.Drawing.Color.Transparent;
            this.btnMinimize.Name = "btnMinimize";
            this.mainToolTip.SetToolTip(this.btnMinimize, resources.GetString("btnMinimize.ToolTip"));
            this.btnMinimize.UseVisualStyleBackColor = false;
            this.btnMinimize.Click += new System.EventHandler(this.btnMinimize_Click);
            // 
            // btnExit
            // 
            resources.ApplyResources(this.btnExit, "btnExit");
            this.btnExit.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(45)))), ((int)(((byte)(45)))), ((int)(((byte)(45)))));
            this.btnExit.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(45)))), ((int)(((byte)(45)))), ((int)(((byte)(45)))));
            this.btnExit.FlatAppearance.BorderSize = 0;
            this.btnExit.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(45)))), ((int)(((byte)(45)))), ((int)(((byte)(45)))));
            this.btnExit.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(45)))), ((int)(((byte)(45)))), ((int)(((byte)(45)))));
            this.btnExit.ForeColor = System.Drawing.Color.Transparent;
            this.btnExit.Name = "btnExit";
            this.mainToolTip.SetToolTip(this.btnExit, resources.GetString("btnExit.ToolTip"));
            this.btnExit.UseVisualStyleBackColor = false;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // lblMonth
            // 
            resources.ApplyResources(this.lblMonth, "lblMonth");
            this.lblMonth.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(45)))), ((int)(((byte)(45)))), ((int)(((byte)(45)))));
            this.lblMonth.ForeColor = System.Drawing.Color.Red;
            this.lblMonth.Name = "lblMonth";
            // 
            // monoPlayerTimer
            // 
            this.monoPlayerTimer.Tick += new System.EventHandler(this.monoPlayerTimer_Tick);
            // 
            // notifyIcon
            // 
            resources.ApplyResources(this.notifyIcon, "notifyIcon");
            this.notifyIcon.MouseClick += new MouseEventHandler(RestoreFromTray);
            // 
            // MonthGridPlayerForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(115)))), ((int)(((byte)(115)))), ((int)(((byte)(115)))));
            this.Controls.Add(this.splitContainer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "MonthGridPlayerForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MonthGridPlayerForm_FormClosing);
            this.Load += new System.EventHandler(this.MonthGridPlayerForm_Load);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.deviceListContextMenu.ResumeLayout(false);
            this.panMonoPlayer.ResumeLayout(false);
            this.panMonoPlayer.PerformLayout();
            this.monoVideoPanelContextMenu.ResumeLayout(false);
            this.panDayGrid.ResumeLayout(false);
            this.panDayGrid.PerformLayout();
            this.panGridD.ResumeLayout(false);
            this.panGridD.PerformLayout();
            this.panMonthGrid.ResumeLayout(false);
            this.panMonthGrid.PerformLayout();
            this.panGrid.ResumeLayout(false);
            this.panGrid.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        protected SplitContainer splitContainer;
        protected TreeView tvDeviceList;
        private Label lblCurrentTime;
        private Label lblMonth;
        private Panel panMonthGrid;
        private Panel panGrid;
        private Label lblHour_21;
        private Label lblHour_20;
        private Label lblHour_19;
        private Label lblHour_18;
        private Label lblHour_17;
        private Label lblHour_16;
        private Label lblHour_15;
        private Label lblHour_14;
        private Label lblHour_13;
        private Label lblHour_12;
        private Label lblHour_11;
        private Label lblHour_10;
        private Label lblHour_09;
        private Label lblHour_08;
        private Label lblHour_07;
        private Label lblHour_06;
        private Label lblHour_05;
        private Label lblHour_04;
        private Label lblHour_03;
        private Label lblHour_02;
        private Label lblHour_01;
        private Label lblHour_00;
        private Label lblHour_23;
        private Label lblHour_22;
        private Label lblDay_01;
        private Label lblDay_31;
        private Label lblDay_30;
        private Label lblDay_29;
        private Label lblDay_28;
        private Label lblDay_27;
        private Label lblDay_26;
        private Label lblDay_25;
        private Label lblDay_24;
        private Label lblDay_23;
        private Label lblDay_22;
        private Label lblDay_21;
        private Label lblDay_20;
        private Label lblDay_19;
        private Label lblDay_18;
        private Label lblDay_17;
        private Label lblDay_16;
        private Label lblDay_15;
        private Label lblDay_14;
        private Label lblDay_13;
        private Label lblDay_12;
        private Label lblDay_11;
        private Label lblDay_10;
        private Label lblDay_09;
        private Label lblDay_08;
        private Label lblDay_07;
        private Label lblDay_06;
        private Label lblDay_05;
        private Label lblDay_03;
        private Label lblDay_04;
        private Label lblDay_02;
        private Button btnExit;
        protected Panel panMonoPlayer;
        private Label lblMessage;
        protected ToolTip mainToolTip;
        protected VisualComponents.VideoPanel monoVideoPanel;
        private VisualComponents.TimeScale monoTimeScale;
        private Label lblMonoPlayerCurrentTime;
        private Label label1;
        private Label lblMonoPlayerTotalTime;
        private Timer monoPlayerTimer;
        private VisualComponents.VisualScale volumeScale;
        private System.Windows.Forms.ContextMenuStrip deviceListContextMenu;
        private ToolStripMenuItem fileStructureMenuItem;
        private System.Windows.Forms.ToolStripMenuItem refreshMenuItem;
        private System.Windows.Forms.ContextMenuStrip monoVideoPanelContextMenu;
        private ToolStripMenuItem osdOnMenuItem;
        private ToolStripMenuItem osdOffMenuItem;
        protected XCtrls.BitmapButton btnCapture;
        protected XCtrls.BitmapButton btnSettings;
        protected XCtrls.BitmapButton btnSave;
        private VisualComponents.DiscreteScale rateScale;
        private Button btnMinimize;
        private Button btnAudio;
        private Button btnSpeed;
        protected XCtrls.BitmapButton btnPlayForward;
        protected XCtrls.BitmapButton btnPause;
        protected XCtrls.BitmapButton btnStepBackward;
        protected XCtrls.BitmapButton btnStepForward;
        private Panel panDayGrid;
        private Label lblDMessage;
        private Label lblDhour_23;
        private Label lblDhour_22;
        private Label lblDhour_21;
        private Label lblDhour_20;
        private Label lblDhour_19;
        private Label lblDhour_18;
        private Label lblDhour_17;
        private Label lblDhour_16;
        private Label lblDhour_15;
        private Label lblDhour_14;
        private Label lblDhour_13;
        private Label lblDhour_12;
        private Label lblDhour_11;
        private Label lblDhour_10;
        private Label lblDhour_09;
        private Label lblDhour_08;
        private Label lblDhour_07;
        private Label lblDhour_06;
        private Label lblDhour_05;
        private Label lblDhour_04;
        private Label lblDhour_02;
        private Label lblDhour_03;
        private Label lblDhour_01;
        private Label lblDhour_00;
        private Label lblDmin_00;
        private Label lblDmin_55;
        private Label lblDmin_50;
        private Label lblDmin_45;
        private Label lblDmin_40;
        private Label lblDmin_35;
        private Label lblDmin_30;
        private Label lblDmin_25;
        private Label lblDmin_20;
        private Label lblDmin_15;
        private Label lblDmin_10;
        private Label lblDmin_05;
        private Panel panGridD;
        private Label lbDaySchedule;
        private Label lbDayScheduleText;
        private Label lbDayMotionDetector;
        private Label lbDayMotionDetectorText;
        private Label lbDaySensorText;
        private NotifyIcon notifyIcon;
        private Label lbDayMotionDetectorBase;
        private Label lbDayScheduleBase;
        private System.Windows.Forms.ToolStripMenuItem tsCamerasListVeiw;
        private System.Windows.Forms.ToolStripMenuItem tsOnlyIp;
        private System.Windows.Forms.ToolStripMenuItem tsOnlyName;
        private System.Windows.Forms.ToolStripMenuItem tsIpAndName;
        private Label lbDaySensorBase;
        private Label lbDaySensor;
        private Label lblPermanent;
        private Label lblPermanentBase;
        private Label lblPermanentName;
        private Label lblMotionDetection;
        private Label lblMotionDetectionName;
        private Label lblMotionDetectionBase;
        private Label lblSensorName;
        private Label lblSensor;
        private Label lblSensorBase;
        private Label label11;
        private Label label12;
        private Label lbSensorAndDetector;
        private Label lbDaySensorAndDetector;
        private Label lbDaySensorAndDetectorBase;
        private Label lbDaySensorAndDetectorText;
        private Label lbDayAudioDetector;
        private Label lbDayAudioDetectorBase;
        private Label lbDayAudioDetectorText;
        private Label label13;
        private Label label16;
        private Label label17;
    }
}
