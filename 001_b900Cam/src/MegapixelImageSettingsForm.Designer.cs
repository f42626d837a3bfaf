namespace b900Cam
{
    partial class MegapixelImageSettingsForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MegapixelImageSettingsForm));
            this.trackAcutance = new System.Windows.Forms.TrackBar();
            this.trackBrightness = new System.Windows.Forms.TrackBar();
            this.btDefaultImageSet = new System.Windows.Forms.Button();
            this.trackSaturation = new System.Windows.Forms.TrackBar();
            this.trackRed = new System.Windows.Forms.TrackBar();
            this.labelAcutance = new System.Windows.Forms.Label();
            this.labelBrightness = new System.Windows.Forms.Label();
            this.labelSaturation = new System.Windows.Forms.Label();
            this.labelRed = new System.Windows.Forms.Label();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.numBrightnes = new System.Windows.Forms.NumericUpDown();
            this.numAcutance = new System.Windows.Forms.NumericUpDown();
            this.numSaturation = new System.Windows.Forms.NumericUpDown();
            this.numRed = new System.Windows.Forms.NumericUpDown();
            this.numBlue = new System.Windows.Forms.NumericUpDown();
            this.trackBlue = new System.Windows.Forms.TrackBar();
            this.labelBlue = new System.Windows.Forms.Label();
            this.numContrast = new System.Windows.Forms.NumericUpDown();
            this.trackContrast = new System.Windows.Forms.TrackBar();
            this.labelContrast = new System.Windows.Forms.Label();
            this.numGamma = new System.Windows.Forms.NumericUpDown();
            this.trackGamma = new System.Windows.Forms.TrackBar();
            this.labelGamma = new System.Windows.Forms.Label();
            this.labelHue = new System.Windows.Forms.Label();
            this.trackHue = new System.Windows.Forms.TrackBar();
            this.numHue = new System.Windows.Forms.NumericUpDown();
            this.numGreen = new System.Windows.Forms.NumericUpDown();
            this.trackGreen = new System.Windows.Forms.TrackBar();
            this.labelGreen = new System.Windows.Forms.Label();
            this.videoSettingsFLP = new System.Windows.Forms.FlowLayoutPanel();
            this.brightnessPanel = new System.Windows.Forms.Panel();
            this.contrastPanel = new System.Windows.Forms.Panel();
            this.saturationPanel = new System.Windows.Forms.Panel();
            this.acutancePanel = new System.Windows.Forms.Panel();
            this.redPanel = new System.Windows.Forms.Panel();
            this.greenPanel = new System.Windows.Forms.Panel();
            this.bluePanel = new System.Windows.Forms.Panel();
            this.gammaPanel = new System.Windows.Forms.Panel();
            this.huePanel = new System.Windows.Forms.Panel();
            this.buttonsPanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.trackAcutance)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBrightness)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackSaturation)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackRed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numBrightnes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numAcutance)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSaturation)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numBlue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBlue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numContrast)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackContrast)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numGamma)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackGamma)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackHue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numHue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numGreen)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackGreen)).BeginInit();
            this.videoSettingsFLP.SuspendLayout();
            this.brightnessPanel.SuspendLayout();
            this.contrastPanel.SuspendLayout();
            this.saturationPanel.SuspendLayout();
            this.acutancePanel.SuspendLayout();
            this.redPanel.SuspendLayout();
            this.greenPanel.SuspendLayout();
            this.bluePanel.SuspendLayout();
            this.gammaPanel.SuspendLayout();
            this.huePanel.SuspendLayout();
            this.buttonsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // trackAcutance
            // 
            resources.ApplyResources(this.trackAcutance, "trackAcutance");
            this.trackAcutance.BackColor = System.Drawing.SystemColors.Control;
            this.trackAcutance.Maximum = 100;
            this.trackAcutance.Name = "trackAcutance";
            this.trackAcutance.TabStop = false;
            this.trackAcutance.TickFrequency = 4;
            this.trackAcutance.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackAcutance.ValueChanged += new System.EventHandler(this.trackBrightness_ValueChanged);
            // 
            // trackBrightness
            // 
            resources.ApplyResources(this.trackBrightness, "trackBrightness");
            this.trackBrightness.BackColor = System.Drawing.SystemColors.Control;
            this.trackBrightness.Maximum = 100;
            this.trackBrightness.Name = "trackBrightness";
            this.trackBrightness.TabStop = false;
            this.trackBrightness.TickFrequency = 4;
            this.trackBrightness.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackBrightness.ValueChanged += new System.EventHandler(this.trackBrightness_ValueChanged);
            // 
            // btDefaultImageSet
            // 
            resources.ApplyResources(this.btDefaultImageSet, "btDefaultImageSet");
            this.btDefaultImageSet.Name = "btDefaultImageSet";
            this.btDefaultImageSet.UseVisualStyleBackColor = true;
            this.btDefaultImageSet.Click += new System.EventHandler(this.btDefaultImageSet_Click);
            // 
            // trackSaturation
            // 
            resources.ApplyResources(this.trackSaturation, "trackSaturation");
            this.trackSaturation.BackColor = System.Drawing.SystemColors.Control;
            this.trackSaturation.Maximum = 100;
            this.trackSaturation.Name = "trackSaturation";
            this.trackSaturation.TabStop = false;
            this.trackSaturation.TickFrequency = 4;
            this.trackSaturation.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackSaturation.ValueChanged += new System.EventHandler(this.trackBrightness_ValueChanged);
            // 
            // trackRed
            // 
            resources.ApplyResources(this.trackRed, "trackRed");
            this.trackRed.BackColor = System.Drawing.SystemColors.Control;
            this.trackRed.Maximum = 100;
            this.trackRed.Name = "trackRed";
            this.trackRed.TabStop = false;
            this.trackRed.TickFrequency = 4;
            this.trackRed.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackRed.ValueChanged += new System.EventHandler(this.trackBrightness_ValueChanged);
            // 
            // labelAcutance
            // 
            resources.ApplyResources(this.labelAcutance, "labelAcutance");
            this.labelAcutance.Name = "labelAcutance";
            // 
            // labelBrightness
            // 
            resources.ApplyResources(this.labelBrightness, "labelBrightness");
            this.labelBrightness.Name = "labelBrightness";
            // 
            // labelSaturation
            // 
            resources.ApplyResources(this.labelSaturation, "labelSaturation");
            this.labelSaturation.Name = "labelSaturation";
            // 
            // labelRed
            // 
            resources.ApplyResources(this.labelRed, "labelRed");
            this.labelRed.Name = "labelRed";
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
            this.btCancel.Name = "btCancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // numBrightnes
            // 
            resources.ApplyResources(this.numBrightnes, "numBrightnes");
            this.numBrightnes.Name = "numBrightnes";
            this.numBrightnes.ValueChanged += new System.EventHandler(this.numBrightnes_ValueChanged);
            // 
            // numAcutance
            // 
            resources.ApplyResources(this.numAcutance, "numAcutance");
            this.numAcutance.Name = "numAcutance";
            this.numAcutance.ValueChanged += new System.EventHandler(this.numBrightnes_ValueChanged);
            // 
            // numSaturation
            // 
            resources.ApplyResources(this.numSaturation, "numSaturation");
            this.numSaturation.Name = "numSaturation";
            this.numSaturation.ValueChanged += new System.EventHandler(this.numBrightnes_ValueChanged);
            // 
            // numRed
            // 
            resources.ApplyResources(this.numRed, "numRed");
            this.numRed.Name = "numRed";
            this.numRed.ValueChanged += new System.EventHandler(this.numBrightnes_ValueChanged);
            // 
            // numBlue
            // 
            resources.ApplyResources(this.numBlue, "numBlue");
            this.numBlue.Name = "numBlue";
            this.numBlue.ValueChanged += new System.EventHandler(this.numBrightnes_ValueChanged);
            // 
            // trackBlue
            // 
            resources.ApplyResources(this.trackBlue, "trackBlue");
            this.trackBlue.BackColor = System.Drawing.SystemColors.Control;
            this.trackBlue.Maximum = 100;
            this.trackBlue.Name = "trackBlue";
            this.trackBlue.TabStop = false;
            this.trackBlue.TickFrequency = 4;
            this.trackBlue.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackBlue.ValueChanged += new System.EventHandler(this.trackBrightness_ValueChanged);
            // 
            // labelBlue
            // 
            resources.ApplyResources(this.labelBlue, "labelBlue");
            this.labelBlue.Name = "labelBlue";
            // 
            // numContrast
            // 
            resources.ApplyResources(this.numContrast, "numContrast");
            this.numContrast.Name = "numContrast";
            this.numContrast.ValueChanged += new System.EventHandler(this.numBrightnes_ValueChanged);
            // 
            // trackContrast
            // 
            resources.ApplyResources(this.trackContrast, "trackContrast");
            this.trackContrast.BackColor = System.Drawing.SystemColors.Control;
            this.trackContrast.Maximum = 100;
            this.trackContrast.Name = "trackContrast";
            this.trackContrast.TabStop = false;
            this.trackContrast.TickFrequency = 4;
            this.trackContrast.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackContrast.ValueChanged += new System.EventHandler(this.trackBrightness_ValueChanged);
            // 
            // labelContrast
            // 
            resources.ApplyResources(this.labelContrast, "labelContrast");
            this.labelContrast.Name = "labelContrast";
            // 
            // numGamma
            // 
            resources.ApplyResources(this.numGamma, "numGamma");
            this.numGamma.Name = "numGamma";
            this.numGamma.ValueChanged += new System.EventHandler(this.numBrightnes_ValueChanged);
            // 
            // trackGamma
            // 
            resources.ApplyResources(this.trackGamma, "trackGamma");
            this.trackGamma.BackColor = System.Drawing.SystemColors.Control;
            this.trackGamma.Maximum = 100;
            this.trackGamma.Name = "trackGamma";
            this.trackGamma.TabStop = false;
            this.trackGamma.TickFrequency = 4;
            this.trackGamma.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackGamma.ValueChanged += new System.EventHandler(this.trackBrightness_ValueChanged);
            // 
            // labelGamma
            // 
            resources.ApplyResources(this.labelGamma, "labelGamma");
            this.labelGamma.Name = "labelGamma";
            // 
            // labelHue
            // 
            resources.ApplyResources(this.labelHue, "labelHue");
            this.labelHue.Name = "labelHue";
            // 
            // trackHue
            // 
            resources.ApplyResources(this.trackHue, "trackHue");
            this.trackHue.BackColor = System.Drawing.SystemColors.Control;
            this.trackHue.Maximum = 100;
            this.trackHue.Name = "trackHue";
            this.trackHue.TabStop = false;
            this.trackHue.TickFrequency = 4;
            this.trackHue.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackHue.ValueChanged += new System.EventHandler(this.trackBrightness_ValueChanged);
            // 
            // numHue
            // 
            resources.ApplyResources(this.numHue, "numHue");
            this.numHue.Name = "numHue";
            this.numHue.ValueChanged += new System.EventHandler(this.numBrightnes_ValueChanged);
            // 
            // numGreen
            // 
            resources.ApplyResources(this.numGreen, "numGreen");
            this.numGreen.Name = "numGreen";
            this.numGreen.ValueChanged += new System.EventHandler(this.numBrightnes_ValueChanged);
            // 
            // trackGreen
            // 
            resources.ApplyResources(this.trackGreen, "trackGreen");
            this.trackGreen.BackColor = System.Drawing.SystemColors.Control;
            this.trackGreen.Maximum = 100;
            this.trackGreen.Name = "trackGreen";
            this.trackGreen.TabStop = false;
            this.trackGreen.TickFrequency = 4;
            this.trackGreen.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackGreen.ValueChanged += new System.EventHandler(this.trackBrightness_ValueChanged);
            // 
            // labelGreen
            // 
            resources.ApplyResources(this.labelGreen, "labelGreen");
            this.labelGreen.Name = "labelGreen";
            // 
            // videoSettingsFLP
            // 
            resources.ApplyResources(this.videoSettingsFLP, "videoSettingsFLP");
            this.videoSettingsFLP.Controls.Add(this.brightnessPanel);
            this.videoSettingsFLP.Controls.Add(this.contrastPanel);
            this.videoSettingsFLP.Controls.Add(this.saturationPanel);
            this.videoSettingsFLP.Controls.Add(this.acutancePanel);
            this.videoSettingsFLP.Controls.Add(this.redPanel);
            this.videoSettingsFLP.Controls.Add(this.greenPanel);
            this.videoSettingsFLP.Controls.Add(this.bluePanel);
            this.videoSettingsFLP.Controls.Add(this.gammaPanel);
            this.videoSettingsFLP.Controls.Add(this.huePanel);
            this.videoSettingsFLP.Controls.Add(this.buttonsPanel);
            this.videoSettingsFLP.Name = "videoSettingsFLP";
            // 
            // brightnessPanel
            // 
            resources.ApplyResources(this.brightnessPanel, "brightnessPanel");
            this.brightnessPanel.Controls.Add(this.labelBrightness);
            this.brightnessPanel.Controls.Add(this.trackBrightness);
            this.brightnessPanel.Controls.Add(this.numBrightnes);
            this.brightnessPanel.Name = "brightnessPanel";
            // 
            // contrastPanel
            // 
            resources.ApplyResources(this.contrastPanel, "contrastPanel");
            this.contrastPanel.Controls.Add(this.labelContrast);
            this.contrastPanel.Controls.Add(this.trackContrast);
            this.contrastPanel.Controls.Add(this.numContrast);
            this.contrastPanel.Name = "contrastPanel";
            // 
            // saturationPanel
            // 
            resources.ApplyResources(this.saturationPanel, "saturationPanel");
            this.saturationPanel.Controls.Add(this.labelSaturation);
            this.saturationPanel.Controls.Add(this.trackSaturation);
            this.saturationPanel.Controls.Add(this.numSaturation);
            this.saturationPanel.Name = "saturationPanel";
            // 
            // acutancePanel
            // 
            resources.ApplyResources(this.acutancePanel, "acutancePanel");
            this.acutancePanel.Controls.Add(this.labelAcutance);
            this.acutancePanel.Controls.Add(this.trackAcutance);
            this.acutancePanel.Controls.Add(this.numAcutance);
            this.acutancePanel.Name = "acutancePanel";
            // 
            // redPanel
            // 
            resources.ApplyResources(this.redPanel, "redPanel");
            this.redPanel.Controls.Add(this.labelRed);
            this.redPanel.Controls.Add(this.trackRed);
            this.redPanel.Controls.Add(this.numRed);
            this.redPanel.Name = "redPanel";
            // 
            // greenPanel
            // 
            resources.ApplyResources(this.greenPanel, "greenPanel");
            this.greenPanel.Controls.Add(this.labelGreen);
            this.greenPanel.Controls.Add(this.trackGreen);
            this.greenPanel.Controls.Add(this.numGreen);
            this.greenPanel.Name = "greenPanel";
            // 
            // bluePanel
            // 
            resources.ApplyResources(this.bluePanel, "bluePanel");
            this.bluePanel.Controls.Add(this.labelBlue);
            this.bluePanel.Controls.Add(this.trackBlue);
            this.bluePanel.Controls.Add(this.numBlue);
            this.bluePanel.Name = "bluePanel";
            // 
            // gammaPanel
            // 
            resources.ApplyResources(this.gammaPanel, "gammaPanel");
            this.gammaPanel.Controls.Add(this.labelGamma);
            this.gammaPanel.Controls.Add(this.trackGamma);
            this.gammaPanel.Controls.Add(this.numGamma);
            this.gammaPanel.Name = "gammaPanel";
            // 
            // huePanel
            // 
            resources.ApplyResources(this.huePanel, "huePanel");
            this.huePanel.Controls.Add(this.labelHue);
            this.huePanel.Controls.Add(this.trackHue);
            this.huePanel.Controls.Add(this.numHue);
            this.huePanel.Name = "huePanel";
            // 
            // buttonsPanel
            // 
            resources.ApplyResources(this.buttonsPanel, "buttonsPanel");
            this.buttonsPanel.Controls.Add(this.btDefaultImageSet);
            this.buttonsPanel.Controls.Add(this.btOk);
            this.buttonsPanel.Controls.Add(this.btCancel);
            this.buttonsPanel.Name = "buttonsPanel";
            // 
            // MegapixelImageSettingsForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.videoSettingsFLP);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MegapixelImageSettingsForm";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ImageSettingsForm_FormClosing);
            this.Load += new System.EventHandler(this.ImageSettingsForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.trackAcutance)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBrightness)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackSaturation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackRed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numBrightnes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numAcutance)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSaturation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numBlue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBlue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numContrast)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackContrast)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numGamma)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackGamma)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackHue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numHue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numGreen)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackGreen)).EndInit();
            this.videoSettingsFLP.ResumeLayout(false);
            this.videoSettingsFLP.PerformLayout();
            this.brightnessPanel.ResumeLayout(false);
            this.brightnessPanel.PerformLayout();
            this.contrastPanel.ResumeLayout(false);
            this.contrastPanel.PerformLayout();
            this.saturationPanel.ResumeLayout(false);
            this.saturationPanel.PerformLayout();
            this.acutancePanel.ResumeLayout(false);
            this.acutancePanel.PerformLayout();
            this.redPanel.ResumeLayout(false);
            this.redPanel.PerformLayout();
            this.greenPanel.ResumeLayout(false);
            this.greenPanel.PerformLayout();
            this.bluePanel.ResumeLayout(false);
            this.bluePanel.PerformLayout();
            this.gammaPanel.ResumeLayout(false);
            this.gammaPanel.PerformLayout();
            this.huePanel.ResumeLayout(false);
            this.huePanel.PerformLayout();
            this.buttonsPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TrackBar trackAcutance;
        private System.Windows.Forms.TrackBar trackBrightness;
        private System.Windows.Forms.Button btDefaultImageSet;
        private System.Windows.Forms.TrackBar trackSaturation;
        private System.Windows.Forms.TrackBar trackRed;
        private System.Windows.Forms.Label labelAcutance;
        private System.Windows.Forms.Label labelBrightness;
        private System.Windows.Forms.Label labelSaturation;
        private System.Windows.Forms.Label labelRed;
        private System.Windows.Forms.Button btOk;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.NumericUpDown numBrightnes;
        private System.Windows.Forms.NumericUpDown numAcutance;
        private System.Windows.Forms.NumericUpDown numSaturation;
        private System.Windows.Forms.NumericUpDown numRed;
        private System.Windows.Forms.NumericUpDown numBlue;
        private System.Windows.Forms.TrackBar trackBlue;
        private System.Windows.Forms.Label labelBlue;
        private System.Windows.Forms.NumericUpDown numContrast;
        private System.Windows.Forms.TrackBar trackContrast;
        private System.Windows.Forms.Label labelContrast;
        private System.Windows.Forms.NumericUpDown numGamma;
        private System.Windows.Forms.TrackBar trackGamma;
        private System.Windows.Forms.Label labelGamma;
        private System.Windows.Forms.Label labelHue;
        private System.Windows.Forms.TrackBar trackHue;
        private System.Windows.Forms.NumericUpDown numHue;
        private System.Windows.Forms.NumericUpDown numGreen;
        private System.Windows.Forms.TrackBar trackGreen;
        private System.Windows.Forms.Label labelGreen;
        private System.Windows.Forms.FlowLayoutPanel videoSettingsFLP;
        private System.Windows.Forms.Panel brightnessPanel;
        private System.Windows.Forms.Panel contrastPanel;
        private System.Windows.Forms.Panel saturationPanel;
        private System.Windows.Forms.Panel acutancePanel;
        private System.Windows.Forms.Panel redPanel;
        private System.Windows.Forms.Panel greenPanel;
        private System.Windows.Forms.Panel bluePanel;
        private System.Windows.Forms.Panel gammaPanel;
        private System.Windows.Forms.Panel huePanel;
        private System.Windows.Forms.Panel buttonsPanel;
    }
}
