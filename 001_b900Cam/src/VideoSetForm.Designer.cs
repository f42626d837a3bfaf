namespace b900Cam
{
	partial class VideoSetForm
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VideoSetForm));
			this.lbIFrame = new System.Windows.Forms.Label();
			this.lbQuality = new System.Windows.Forms.Label();
			this.lbBitrate = new System.Windows.Forms.Label();
			this.lbFrameRate = new System.Windows.Forms.Label();
			this.cbRateControl = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.cbEncoderMode = new System.Windows.Forms.ComboBox();
			this.btLanVideoSettins = new System.Windows.Forms.Button();
			this.btWanVideoSettings = new System.Windows.Forms.Button();
			this.btDefaultVideoSettings = new System.Windows.Forms.Button();
			this.btOk = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.tcVideoSettings = new System.Windows.Forms.TabControl();
			this.tpBaseVideo = new System.Windows.Forms.TabPage();
			this.gbVideoStreamSettings = new System.Windows.Forms.GroupBox();
			this.rbVideoNotDisplay = new System.Windows.Forms.RadioButton();
			this.rbVideoAlwaysDisplay = new System.Windows.Forms.RadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.cbSamplingRate = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.cbAudioSource = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.gbVideoSettings = new System.Windows.Forms.GroupBox();
			this.cbVideoFormat = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.cbStreamChouse = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.numQuality = new System.Windows.Forms.NumericUpDown();
			this.numBitrate = new System.Windows.Forms.NumericUpDown();
			this.numFrameRate = new System.Windows.Forms.NumericUpDown();
			this.numIFrameRate = new System.Windows.Forms.NumericUpDown();
			this.cbResolution = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cbQuality = new System.Windows.Forms.ComboBox();
			this.tpWatcher = new System.Windows.Forms.TabPage();
			this.tcVideoSettings.SuspendLayout();
			this.tpBaseVideo.SuspendLayout();
			this.gbVideoStreamSettings.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.gbVideoSettings.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numQuality)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numBitrate)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numFrameRate)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numIFrameRate)).BeginInit();
			this.SuspendLayout();
			// 
			// lbIFrame
			// 
			resources.ApplyResources(this.lbIFrame, "lbIFrame");
			this.lbIFrame.Name = "lbIFrame";
			// 
			// lbQuality
			// 
			resources.ApplyResources(this.lbQuality, "lbQuality");
			this.lbQuality.Name = "lbQuality";
			// 
			// lbBitrate
			// 
			resources.ApplyResources(this.lbBitrate, "lbBitrate");
			this.lbBitrate.Name = "lbBitrate";
			// 
			// lbFrameRate
			// 
			resources.ApplyResources(this.lbFrameRate, "lbFrameRate");
			this.lbFrameRate.Name = "lbFrameRate";
			// 
			// cbRateControl
			// 
			this.cbRateControl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbRateControl.FormattingEnabled = true;
			this.cbRateControl.Items.AddRange(new object[] {
            resources.GetString("cbRateControl.Items"),
            resources.GetString("cbRateControl.Items1")});
			resources.ApplyResources(this.cbRateControl, "cbRateControl");
			this.cbRateControl.Name = "cbRateControl";
			this.cbRateControl.SelectedIndexChanged += new System.EventHandler(this.cbRateControl_SelectedIndexChanged);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// cbEncoderMode
			// 
			this.cbEncoderMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbEncoderMode.FormattingEnabled = true;
			this.cbEncoderMode.Items.AddRange(new object[] {
            resources.GetString("cbEncoderMode.Items"),
            resources.GetString("cbEncoderMode.Items1")});
			resources.ApplyResources(this.cbEncoderMode, "cbEncoderMode");
			this.cbEncoderMode.Name = "cbEncoderMode";
			this.cbEncoderMode.SelectedIndexChanged += new System.EventHandler(this.cbRateControl_SelectedIndexChanged);
			// 
			// btLanVideoSettins
			// 
			resources.ApplyResources(this.btLanVideoSettins, "btLanVideoSettins");
			this.btLanVideoSettins.Name = "btLanVideoSettins";
			this.btLanVideoSettins.UseVisualStyleBackColor = true;
			this.btLanVideoSettins.Click += new System.EventHandler(this.btLanVideoSettins_Click);
			// 
			// btWanVideoSettings
			// 
			resources.ApplyResources(this.btWanVideoSettings, "btWanVideoSettings");
			this.btWanVideoSettings.Name = "btWanVideoSettings";
			this.btWanVideoSettings.UseVisualStyleBackColor = true;
			this.btWanVideoSettings.Click += new System.EventHandler(this.btWanVideoSettings_Click);
			// 
			// btDefaultVideoSettings
			// 
			resources.ApplyResources(this.btDefaultVideoSettings, "btDefaultVideoSettings");
			this.btDefaultVideoSettings.Name = "btDefaultVideoSettings";
			this.btDefaultVideoSettings.UseVisualStyleBackColor = true;
			this.btDefaultVideoSettings.Click += new System.EventHandler(this.btDefaultVideoSettings_Click);
			// 
			// btOk
			// 
			resources.ApplyResources(this.btOk, "btOk");
			this.btOk.Name = "btOk";
			this.btOk.UseVisualStyleBackColor = true;
			this.btOk.Click += new System.EventHandler(this.btOk_Click);
			// 
			// btCancel
			// 
			resources.ApplyResources(this.btCancel, "btCancel");
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Name = "btCancel";
			this.btCancel.UseVisualStyleBackColor = true;
			// 
			// tcVideoSettings
			// 
			resources.ApplyResources(this.tcVideoSettings, "tcVideoSettings");
			this.tcVideoSettings.Controls.Add(this.tpBaseVideo);
			this.tcVideoSettings.Controls.Add(this.tpWatcher);
			this.tcVideoSettings.Name = "tcVideoSettings";
			this.tcVideoSettings.SelectedIndex = 0;
			// 
			// tpBaseVideo
			// 
			this.tpBaseVideo.Controls.Add(this.gbVideoStreamSettings);
			this.tpBaseVideo.Controls.Add(this.groupBox1);
			this.tpBaseVideo.Controls.Add(this.gbVideoSettings);
			this.tpBaseVideo.Controls.Add(this.btDefaultVideoSettings);
			this.tpBaseVideo.Controls.Add(this.btWanVideoSettings);
			this.tpBaseVideo.Controls.Add(this.btLanVideoSettins);
			resources.ApplyResources(this.tpBaseVideo, "tpBaseVideo");
			this.tpBaseVideo.Name = "tpBaseVideo";
			this.tpBaseVideo.UseVisualStyleBackColor = true;
			// 
			// gbVideoStreamSettings
			// 
			this.gbVideoStreamSettings.Controls.Add(this.rbVideoNotDisplay);
			this.gbVideoStreamSettings.Controls.Add(this.rbVideoAlwaysDisplay);
			resources.ApplyResources(this.gbVideoStreamSettings, "gbVideoStreamSettings");
			this.gbVideoStreamSettings.Name = "gbVideoStreamSettings";
			this.gbVideoStreamSettings.TabStop = false;
			// 
			// rbVideoNotDisplay
			// 
			resources.ApplyResources(this.rbVideoNotDisplay, "rbVideoNotDisplay");
			this.rbVideoNotDisplay.Name = "rbVideoNotDisplay";
			this.rbVideoNotDisplay.TabStop = true;
			this.rbVideoNotDisplay.UseVisualStyleBackColor = true;
			// 
			// rbVideoAlwaysDisplay
			// 
			resources.ApplyResources(this.rbVideoAlwaysDisplay, "rbVideoAlwaysDisplay");
			this.rbVideoAlwaysDisplay.Name = "rbVideoAlwaysDisplay";
			this.rbVideoAlwaysDisplay.TabStop = true;
			this.rbVideoAlwaysDisplay.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.cbSamplingRate);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.cbAudioSource);
			this.groupBox1.Controls.Add(this.label2);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// cbSamplingRate
			// 
			this.cbSamplingRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbSamplingRate, "cbSamplingRate");
			this.cbSamplingRate.FormattingEnabled = true;
			this.cbSamplingRate.Name = "cbSamplingRate";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// cbAudioSource
			// 
			this.cbAudioSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbAudioSource.FormattingEnabled = true;
			this.cbAudioSource.Items.AddRange(new object[] {
            resources.GetString("cbAudioSource.Items"),
            resources.GetString("cbAudioSource.Items1"),
            resources.GetString("cbAudioSource.Items2")});
			resources.ApplyResources(this.cbAudioSource, "cbAudioSource");
			this.cbAudioSource.Name = "cbAudioSource";
			this.cbAudioSource.SelectedIndexChanged += new System.EventHandler(this.cbAudioSource_SelectedIndexChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// gbVideoSettings
			// 
			this.gbVideoSettings.Controls.Add(this.cbVideoFormat);
			this.gbVideoSettings.Controls.Add(this.label7);
			this.gbVideoSettings.Controls.Add(this.cbStreamChouse);
			this.gbVideoSettings.Controls.Add(this.label5);
			this.gbVideoSettings.Controls.Add(this.numQuality);
			this.gbVideoSettings.Controls.Add(this.cbRateControl);
			this.gbVideoSettings.Controls.Add(this.numBitrate);
			this.gbVideoSettings.Controls.Add(this.label4);
			this.gbVideoSettings.Controls.Add(this.numFrameRate);
			this.gbVideoSettings.Controls.Add(this.lbFrameRate);
			this.gbVideoSettings.Controls.Add(this.numIFrameRate);
			this.gbVideoSettings.Controls.Add(this.cbEncoderMode);
			this.gbVideoSettings.Controls.Add(this.cbResolution);
			this.gbVideoSettings.Controls.Add(this.label6);
			this.gbVideoSettings.Controls.Add(this.label1);
			this.gbVideoSettings.Controls.Add(this.lbBitrate);
			this.gbVideoSettings.Controls.Add(this.lbQuality);
			this.gbVideoSettings.Controls.Add(this.lbIFrame);
			this.gbVideoSettings.Controls.Add(this.cbQuality);
			resources.ApplyResources(this.gbVideoSettings, "gbVideoSettings");
			this.gbVideoSettings.Name = "gbVideoSettings";
			this.gbVideoSettings.TabStop = false;
			// 
			// cbVideoFormat
			// 
			this.cbVideoFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbVideoFormat, "cbVideoFormat");
			this.cbVideoFormat.FormattingEnabled = true;
			this.cbVideoFormat.Items.AddRange(new object[] {
            resources.GetString("cbVideoFormat.Items"),
            resources.GetString("cbVideoFormat.Items1")});
			this.cbVideoFormat.Name = "cbVideoFormat";
			this.cbVideoFormat.SelectedIndexChanged += new System.EventHandler(this.cbVideoFormat_SelectedIndexChanged);
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// cbStreamChouse
			// 
			this.cbStreamChouse.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbStreamChouse, "cbStreamChouse");
			this.cbStreamChouse.FormattingEnabled = true;
			this.cbStreamChouse.Items.AddRange(new object[] {
            resources.GetString("cbStreamChouse.Items"),
            resources.GetString("cbStreamChouse.Items1")});
			this.cbStreamChouse.Name = "cbStreamChouse";
			this.cbStreamChouse.SelectedIndexChanged += new System.EventHandler(this.cbStreamChouse_SelectedIndexChanged);
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// numQuality
			// 
			resources.ApplyResources(this.numQuality, "numQuality");
			this.numQuality.Maximum = new decimal(new int[] {
            31,
            0,
            0,
            0});
			this.numQuality.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numQuality.Name = "numQuality";
			this.numQuality.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numQuality.ValueChanged += new System.EventHandler(this.numQuality_ValueChanged);
			// 
			// numBitrate
			// 
			resources.ApplyResources(this.numBitrate, "numBitrate");
			this.numBitrate.Maximum = new decimal(new int[] {
            3999,
            0,
            0,
            0});
			this.numBitrate.Minimum = new decimal(new int[] {
            32,
            0,
            0,
            0});
			this.numBitrate.Name = "numBitrate";
			this.numBitrate.Value = new decimal(new int[] {
            32,
            0,
            0,
            0});
			this.numBitrate.ValueChanged += new System.EventHandler(this.numBitrate_ValueChanged);
			// 
			// numFrameRate
			// 
			resources.ApplyResources(this.numFrameRate, "numFrameRate");
			this.numFrameRate.Maximum = new decimal(new int[] {
            25,
            0,
            0,
            0});
			this.numFrameRate.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numFrameRate.Name = "numFrameRate";
			this.numFrameRate.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numFrameRate.ValueChanged += new System.EventHandler(this.numFrameRate_ValueChanged);
			// 
			// numIFrameRate
			// 
			resources.ApplyResources(this.numIFrameRate, "numIFrameRate");
			this.numIFrameRate.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numIFrameRate.Name = "numIFrameRate";
			this.numIFrameRate.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numIFrameRate.ValueChanged += new System.EventHandler(this.numIFrameRate_ValueChanged);
			// 
			// cbResolution
			// 
			this.cbResolution.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbResolution.FormattingEnabled = true;
			resources.ApplyResources(this.cbResolution, "cbResolution");
			this.cbResolution.Name = "cbResolution";
			this.cbResolution.SelectedIndexChanged += new System.EventHandler(this.cbResolution_SelectedIndexChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cbQuality
			// 
			this.cbQuality.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbQuality.FormattingEnabled = true;
			resources.ApplyResources(this.cbQuality, "cbQuality");
			this.cbQuality.Name = "cbQuality";
			this.cbQuality.SelectedIndexChanged += new System.EventHandler(this.cbQuality_SelectedIndexChanged);
			// 
			// tpWatcher
			// 
			resources.ApplyResources(this.tpWatcher, "tpWatcher");
			this.tpWatcher.Name = "tpWatcher";
			this.tpWatcher.UseVisualStyleBackColor = true;
			// 
			// VideoSetForm
			// 
			this.AcceptButton = this.btOk;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btCancel;
			this.Controls.Add(this.tcVideoSettings);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VideoSetForm";
			this.Load += new System.EventHandler(this.VideoSetForm_Load);
			this.tcVideoSettings.ResumeLayout(false);
			this.tpBaseVideo.ResumeLayout(false);
			this.gbVideoStreamSettings.ResumeLayout(false);
			this.gbVideoStreamSettings.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.gbVideoSettings.ResumeLayout(false);
			this.gbVideoSettings.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numQuality)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numBitrate)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numFrameRate)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numIFrameRate)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private System.Windows.Forms.Label lbIFrame;
		private System.Windows.Forms.Label lbQuality;
		private System.Windows.Forms.Label lbBitrate;
		private System.Windows.Forms.Label lbFrameRate;
		private System.Windows.Forms.ComboBox cbRateControl;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox cbEncoderMode;
		private System.Windows.Forms.Button btLanVideoSettins;
		private System.Windows.Forms.Button btWanVideoSettings;
		private System.Windows.Forms.Button btDefaultVideoSettings;
		private System.Windows.Forms.Button btOk;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.TabControl tcVideoSettings;
		private System.Windows.Forms.TabPage tpBaseVideo;
		private System.Windows.Forms.ComboBox cbResolution;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown numIFrameRate;
		private System.Windows.Forms.NumericUpDown numBitrate;
		private System.Windows.Forms.NumericUpDown numFrameRate;
		private System.Windows.Forms.NumericUpDown numQuality;
		private System.Windows.Forms.GroupBox gbVideoSettings;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ComboBox cbAudioSource;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cbSamplingRate;
		private System.Windows.Forms.ComboBox cbStreamChouse;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox cbVideoFormat;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.GroupBox gbVideoStreamSettings;
		private System.Windows.Forms.RadioButton rbVideoNotDisplay;
		private System.Windows.Forms.RadioButton rbVideoAlwaysDisplay;
		private System.Windows.Forms.TabPage tpWatcher;
		private System.Windows.Forms.ComboBox cbQuality;
	}
}
