namespace Peldatro.BSSeries
{
    partial class VideoSetForm_BS
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VideoSetForm_BS));
            this.lbIFrame = new System.Windows.Forms.Label();
            this.lbQuality = new System.Windows.Forms.Label();
            this.lbBitrate = new System.Windows.Forms.Label();
            this.lbFrameRate = new System.Windows.Forms.Label();
            this.cbRateControl = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.btDefaultVideoSettings = new System.Windows.Forms.Button();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.tcVideoSettings = new System.Windows.Forms.TabControl();
            this.tpBaseVideo = new System.Windows.Forms.TabPage();
            this.gbVideoSettings = new System.Windows.Forms.GroupBox();
            this.cbQuality = new System.Windows.Forms.ComboBox();
            this.cbVideoFormat = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.cbProfile = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.numBitrate = new System.Windows.Forms.NumericUpDown();
            this.numFrameRate = new System.Windows.Forms.NumericUpDown();
            this.numIFrameRate = new System.Windows.Forms.NumericUpDown();
            this.cbResolution = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tpAditional = new System.Windows.Forms.TabPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cbAudioBitrate = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbAudioFormat = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.cbSamplingRate = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.cbSourse = new System.Windows.Forms.ComboBox();
            this.label10 = new System.Windows.Forms.Label();
            this.tcVideoSettings.SuspendLayout();
            this.tpBaseVideo.SuspendLayout();
            this.gbVideoSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numBitrate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numFrameRate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numIFrameRate)).BeginInit();
            this.tpAditional.SuspendLayout();
            this.groupBox2.SuspendLayout();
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
            resources.ApplyResources(this.cbRateControl, "cbRateControl");
            this.cbRateControl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRateControl.FormattingEnabled = true;
            this.cbRateControl.Name = "cbRateControl";
            this.cbRateControl.SelectedValueChanged += new System.EventHandler(this.cbRateControl_SelectedValueChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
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
            this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOk.Name = "btOk";
            this.btOk.UseVisualStyleBackColor = true;
            // 
            // btCancel
            // 
            resources.ApplyResources(this.btCancel, "btCancel");
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Name = "btCancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // tcVideoSettings
            // 
            resources.ApplyResources(this.tcVideoSettings, "tcVideoSettings");
            this.tcVideoSettings.Controls.Add(this.tpBaseVideo);
            this.tcVideoSettings.Controls.Add(this.tpAditional);
            this.tcVideoSettings.Name = "tcVideoSettings";
            this.tcVideoSettings.SelectedIndex = 0;
            // 
            // tpBaseVideo
            // 
            resources.ApplyResources(this.tpBaseVideo, "tpBaseVideo");
            this.tpBaseVideo.Controls.Add(this.gbVideoSettings);
            this.tpBaseVideo.Name = "tpBaseVideo";
            this.tpBaseVideo.UseVisualStyleBackColor = true;
            // 
            // gbVideoSettings
            // 
            resources.ApplyResources(this.gbVideoSettings, "gbVideoSettings");
            this.gbVideoSettings.Controls.Add(this.cbQuality);
            this.gbVideoSettings.Controls.Add(this.cbVideoFormat);
            this.gbVideoSettings.Controls.Add(this.label7);
            this.gbVideoSettings.Controls.Add(this.cbProfile);
            this.gbVideoSettings.Controls.Add(this.label5);
            this.gbVideoSettings.Controls.Add(this.cbRateControl);
            this.gbVideoSettings.Controls.Add(this.numBitrate);
            this.gbVideoSettings.Controls.Add(this.label4);
            this.gbVideoSettings.Controls.Add(this.numFrameRate);
            this.gbVideoSettings.Controls.Add(this.lbFrameRate);
            this.gbVideoSettings.Controls.Add(this.numIFrameRate);
            this.gbVideoSettings.Controls.Add(this.cbResolution);
            this.gbVideoSettings.Controls.Add(this.label1);
            this.gbVideoSettings.Controls.Add(this.lbBitrate);
            this.gbVideoSettings.Controls.Add(this.lbQuality);
            this.gbVideoSettings.Controls.Add(this.lbIFrame);
            this.gbVideoSettings.Name = "gbVideoSettings";
            this.gbVideoSettings.TabStop = false;
            // 
            // cbQuality
            // 
            resources.ApplyResources(this.cbQuality, "cbQuality");
            this.cbQuality.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbQuality.FormattingEnabled = true;
            this.cbQuality.Name = "cbQuality";
            this.cbQuality.SelectionChangeCommitted += new System.EventHandler(this.numQuality_ValueChanged);
            // 
            // cbVideoFormat
            // 
            resources.ApplyResources(this.cbVideoFormat, "cbVideoFormat");
            this.cbVideoFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbVideoFormat.FormattingEnabled = true;
            this.cbVideoFormat.Name = "cbVideoFormat";
            this.cbVideoFormat.SelectedValueChanged += new System.EventHandler(this.cbVideoFormat_SelectedValueChanged);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // cbProfile
            // 
            resources.ApplyResources(this.cbProfile, "cbProfile");
            this.cbProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbProfile.FormattingEnabled = true;
            this.cbProfile.Name = "cbProfile";
            this.cbProfile.SelectionChangeCommitted += new System.EventHandler(this.cbProfile_SelectionChangeCommitted);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // numBitrate
            // 
            resources.ApplyResources(this.numBitrate, "numBitrate");
            this.numBitrate.Maximum = new decimal(new int[] {
            163845,
            0,
            0,
            0});
            this.numBitrate.Minimum = new decimal(new int[] {
            16,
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
            30,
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
            resources.ApplyResources(this.cbResolution, "cbResolution");
            this.cbResolution.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbResolution.FormattingEnabled = true;
            this.cbResolution.Name = "cbResolution";
            this.cbResolution.SelectionChangeCommitted += new System.EventHandler(this.cbResolution_SelectionChangeCommitted);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // tpAditional
            // 
            resources.ApplyResources(this.tpAditional, "tpAditional");
            this.tpAditional.Controls.Add(this.groupBox2);
            this.tpAditional.Name = "tpAditional";
            this.tpAditional.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.cbAudioBitrate);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.cbAudioFormat);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.cbSamplingRate);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.cbSourse);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // cbAudioBitrate
            // 
            resources.ApplyResources(this.cbAudioBitrate, "cbAudioBitrate");
            this.cbAudioBitrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbAudioBitrate.FormattingEnabled = true;
            this.cbAudioBitrate.Name = "cbAudioBitrate";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // cbAudioFormat
            // 
            resources.ApplyResources(this.cbAudioFormat, "cbAudioFormat");
            this.cbAudioFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbAudioFormat.FormattingEnabled = true;
            this.cbAudioFormat.Name = "cbAudioFormat";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // cbSamplingRate
            // 
            resources.ApplyResources(this.cbSamplingRate, "cbSamplingRate");
            this.cbSamplingRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSamplingRate.FormattingEnabled = true;
            this.cbSamplingRate.Name = "cbSamplingRate";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // cbSourse
            // 
            resources.ApplyResources(this.cbSourse, "cbSourse");
            this.cbSourse.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSourse.FormattingEnabled = true;
            this.cbSourse.Name = "cbSourse";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // VideoSetForm_BS
            // 
            this.AcceptButton = this.btOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.Controls.Add(this.tcVideoSettings);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btDefaultVideoSettings);
            this.Controls.Add(this.btOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VideoSetForm_BS";
            this.Load += new System.EventHandler(this.VideoSetForm_Load);
            this.tcVideoSettings.ResumeLayout(false);
            this.tpBaseVideo.ResumeLayout(false);
            this.gbVideoSettings.ResumeLayout(false);
            this.gbVideoSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numBitrate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numFrameRate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numIFrameRate)).EndInit();
            this.tpAditional.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lbIFrame;
        private System.Windows.Forms.Label lbQuality;
        private System.Windows.Forms.Label lbBitrate;
        private System.Windows.Forms.Label lbFrameRate;
        private System.Windows.Forms.ComboBox cbRateControl;
        private System.Windows.Forms.Label label4;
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
        private System.Windows.Forms.GroupBox gbVideoSettings;
        private System.Windows.Forms.ComboBox cbProfile;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cbVideoFormat;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox cbQuality;
        private System.Windows.Forms.TabPage tpAditional;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ComboBox cbAudioBitrate;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbAudioFormat;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox cbSamplingRate;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox cbSourse;
        private System.Windows.Forms.Label label10;
    }
}
