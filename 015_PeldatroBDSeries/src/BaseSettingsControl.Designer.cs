namespace Peldatro.BDSeries
{
    partial class BaseSettingsControl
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseSettingsControl));
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.rbRtspTcp = new System.Windows.Forms.RadioButton();
            this.rbRtspUdp = new System.Windows.Forms.RadioButton();
            this.rbHttp = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.audioSettings1 = new Peldatro.BDSeries.AudioSettings();
            this.profileSettings1 = new Peldatro.Camera.ProfileSettings();
            this.gbScaleSettings = new System.Windows.Forms.GroupBox();
            this.rbField = new System.Windows.Forms.RadioButton();
            this.rbCrop = new System.Windows.Forms.RadioButton();
            this.gbVideoStreamSettings = new System.Windows.Forms.GroupBox();
            this.rbVideoNotDisplay = new System.Windows.Forms.RadioButton();
            this.rbVideoAlwaysDisplay = new System.Windows.Forms.RadioButton();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.gbScaleSettings.SuspendLayout();
            this.gbVideoStreamSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.rbRtspTcp);
            this.groupBox2.Controls.Add(this.rbRtspUdp);
            this.groupBox2.Controls.Add(this.rbHttp);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // rbRtspTcp
            // 
            resources.ApplyResources(this.rbRtspTcp, "rbRtspTcp");
            this.rbRtspTcp.Name = "rbRtspTcp";
            this.rbRtspTcp.TabStop = true;
            this.rbRtspTcp.UseVisualStyleBackColor = true;
            // 
            // rbRtspUdp
            // 
            resources.ApplyResources(this.rbRtspUdp, "rbRtspUdp");
            this.rbRtspUdp.Name = "rbRtspUdp";
            this.rbRtspUdp.TabStop = true;
            this.rbRtspUdp.UseVisualStyleBackColor = true;
            // 
            // rbHttp
            // 
            resources.ApplyResources(this.rbHttp, "rbHttp");
            this.rbHttp.Name = "rbHttp";
            this.rbHttp.TabStop = true;
            this.rbHttp.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.audioSettings1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // audioSettings1
            // 
            resources.ApplyResources(this.audioSettings1, "audioSettings1");
            this.audioSettings1.Name = "audioSettings1";
            // 
            // profileSettings1
            // 
            resources.ApplyResources(this.profileSettings1, "profileSettings1");
            this.profileSettings1.IsAddButtonEnable = true;
            this.profileSettings1.IsDelButtonEnable = true;
            this.profileSettings1.IsEditEnable = true;
            this.profileSettings1.MaxActiveProfileCount = 0;
            this.profileSettings1.Name = "profileSettings1";
            this.profileSettings1.NeedPriviosProfileActivate = false;
            this.profileSettings1.NewCurrentProfile = null;
            // 
            // gbScaleSettings
            // 
            resources.ApplyResources(this.gbScaleSettings, "gbScaleSettings");
            this.gbScaleSettings.Controls.Add(this.rbField);
            this.gbScaleSettings.Controls.Add(this.rbCrop);
            this.gbScaleSettings.Name = "gbScaleSettings";
            this.gbScaleSettings.TabStop = false;
            // 
            // rbField
            // 
            resources.ApplyResources(this.rbField, "rbField");
            this.rbField.Name = "rbField";
            this.rbField.TabStop = true;
            this.rbField.UseVisualStyleBackColor = true;
            // 
            // rbCrop
            // 
            resources.ApplyResources(this.rbCrop, "rbCrop");
            this.rbCrop.Name = "rbCrop";
            this.rbCrop.TabStop = true;
            this.rbCrop.UseVisualStyleBackColor = true;
            // 
            // gbVideoStreamSettings
            // 
            resources.ApplyResources(this.gbVideoStreamSettings, "gbVideoStreamSettings");
            this.gbVideoStreamSettings.Controls.Add(this.rbVideoNotDisplay);
            this.gbVideoStreamSettings.Controls.Add(this.rbVideoAlwaysDisplay);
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
            // BaseSettingsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.profileSettings1);
            this.Controls.Add(this.gbScaleSettings);
            this.Controls.Add(this.gbVideoStreamSettings);
            this.Name = "BaseSettingsControl";
            this.Load += new System.EventHandler(this.BaseSettingsControl_Load);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.gbScaleSettings.ResumeLayout(false);
            this.gbScaleSettings.PerformLayout();
            this.gbVideoStreamSettings.ResumeLayout(false);
            this.gbVideoStreamSettings.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton rbRtspTcp;
        private System.Windows.Forms.RadioButton rbRtspUdp;
        private System.Windows.Forms.RadioButton rbHttp;
        private System.Windows.Forms.GroupBox groupBox1;
        private AudioSettings audioSettings1;
        private Peldatro.Camera.ProfileSettings profileSettings1;
        private System.Windows.Forms.GroupBox gbScaleSettings;
        private System.Windows.Forms.RadioButton rbField;
        private System.Windows.Forms.RadioButton rbCrop;
        private System.Windows.Forms.GroupBox gbVideoStreamSettings;
        private System.Windows.Forms.RadioButton rbVideoNotDisplay;
        private System.Windows.Forms.RadioButton rbVideoAlwaysDisplay;
    }
}
