#region
namespace b900Cam
{
    partial class BSeriesImageSettingsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TrackBar acutanceTrackBar;
        private System.Windows.Forms.TrackBar brightnessTrackBar;
        private System.Windows.Forms.Button defaultButton;
        private System.Windows.Forms.TrackBar saturationTrackBar;
        private System.Windows.Forms.TrackBar wbRedTrackBar;
        private System.Windows.Forms.Label acutanceLabel;
        private System.Windows.Forms.Label brightnessLabel;
        private System.Windows.Forms.Label saturationLabel;
        private System.Windows.Forms.Label wbRedLabel;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.NumericUpDown brightnessNUD;
        private System.Windows.Forms.NumericUpDown acutanceNUD;
        private System.Windows.Forms.NumericUpDown saturationNUD;
        private System.Windows.Forms.NumericUpDown wbRedNUD;
        private System.Windows.Forms.NumericUpDown wbBlueNUD;
        private System.Windows.Forms.TrackBar wbBlueTrackBar;
        private System.Windows.Forms.Label wbBlueLabel;
        private System.Windows.Forms.NumericUpDown contrastNUD;
        private System.Windows.Forms.TrackBar contrastTrackBar;
        private System.Windows.Forms.Label contrastLabel;
        private System.Windows.Forms.NumericUpDown gammaNUD;
        private System.Windows.Forms.TrackBar gammaTrackBar;
        private System.Windows.Forms.Label gammaLabel;
        private System.Windows.Forms.Label hueLabel;
        private System.Windows.Forms.TrackBar hueTrackBar;
        private System.Windows.Forms.NumericUpDown hueNUD;
        private System.Windows.Forms.NumericUpDown wbGreenNUD;
        private System.Windows.Forms.TrackBar wbGreenTrackBar;
        private System.Windows.Forms.Label wbGreenLabel;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BSeriesImageSettingsForm));
            this.acutanceTrackBar = new System.Windows.Forms.TrackBar();
            this.brightnessTrackBar = new System.Windows.Forms.TrackBar();
            this.defaultButton = new System.Windows.Forms.Button();
            this.saturationTrackBar = new System.Windows.Forms.TrackBar();
            this.wbRedTrackBar = new System.Windows.Forms.TrackBar();
            this.acutanceLabel = new System.Windows.Forms.Label();
            this.brightnessLabel = new System.Windows.Forms.Label();
            this.saturationLabel = new System.Windows.Forms.Label();
            this.wbRedLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.brightnessNUD = new System.Windows.Forms.NumericUpDown();
            this.acutanceNUD = new System.Windows.Forms.NumericUpDown();
            this.saturationNUD = new System.Windows.Forms.NumericUpDown();
            this.wbRedNUD = new System.Windows.Forms.NumericUpDown();
            this.wbBlueNUD = new System.Windows.Forms.NumericUpDown();
            this.wbBlueTrackBar = new System.Windows.Forms.TrackBar();
            this.wbBlueLabel = new System.Windows.Forms.Label();
            this.contrastNUD = new System.Windows.Forms.NumericUpDown();
            this.contrastTrackBar = new System.Windows.Forms.TrackBar();
            this.contrastLabel = new System.Windows.Forms.Label();
            this.gammaNUD = new System.Windows.Forms.NumericUpDown();
            this.gammaTrackBar = new System.Windows.Forms.TrackBar();
            this.gammaLabel = new System.Windows.Forms.Label();
            this.hueLabel = new System.Windows.Forms.Label();
            this.hueTrackBar = new System.Windows.Forms.TrackBar();
            this.hueNUD = new System.Windows.Forms.NumericUpDown();
            this.wbGreenNUD = new System.Windows.Forms.NumericUpDown();
            this.wbGreenTrackBar = new System.Windows.Forms.TrackBar();
            this.wbGreenLabel = new System.Windows.Forms.Label();
            this.imageSettingsFLP = new System.Windows.Forms.FlowLayoutPanel();
            this.brightnessPanel = new System.Windows.Forms.Panel();
            this.contrastPanel = new System.Windows.Forms.Panel();
            this.saturationPanel = new System.Windows.Forms.Panel();
            this.acutancePanel = new System.Windows.Forms.Panel();
            this.wbRedPanel = new System.Windows.Forms.Panel();
            this.wbGreenPanel = new System.Windows.Forms.Panel();
            this.wbBluePanel = new System.Windows.Forms.Panel();
            this.gammaPanel = new System.Windows.Forms.Panel();
            this.huePanel = new System.Windows.Forms.Panel();
            this.buttonsPanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.acutanceTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.brightnessTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.saturationTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wbRedTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.brightnessNUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.acutanceNUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.saturationNUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wbRedNUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wbBlueNUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wbBlueTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.contrastNUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.contrastTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gammaNUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gammaTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hueTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hueNUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wbGreenNUD)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wbGreenTrackBar)).BeginInit();
            this.imageSettingsFLP.SuspendLayout();
            this.brightnessPanel.SuspendLayout();
            this.contrastPanel.SuspendLayout();
            this.saturationPanel.SuspendLayout();
            this.acutancePanel.SuspendLayout();
            this.wbRedPanel.SuspendLayout();
            this.wbGreenPanel.SuspendLayout();
            this.wbBluePanel.SuspendLayout();
            this.gammaPanel.SuspendLayout();
            this.huePanel.SuspendLayout();
            this.buttonsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // acutanceTrackBar
            // 
            this.acutanceTrackBar.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.acutanceTrackBar, "acutanceTrackBar");
            this.acutanceTrackBar.Maximum = 255;
            this.acutanceTrackBar.Name = "acutanceTrackBar";
            this.acutanceTrackBar.TabStop = false;
            this.acutanceTrackBar.Tag = "acutance";
            this.acutanceTrackBar.TickFrequency = 4;
            this.acutanceTrackBar.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.acutanceTrackBar.ValueChanged += new System.EventHandler(this.track_ValueChanged);
            // 
            // brightnessTrackBar
            // 
            this.brightnessTrackBar.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.brightnessTrackBar, "brightnessTrackBar");
            this.brightnessTrackBar.Maximum = 255;
            this.brightnessTrackBar.Name = "brightnessTrackBar";
            this.brightnessTrackBar.TabStop = false;
            this.brightnessTrackBar.Tag = "brightness";
            this.brightnessTrackBar.TickFrequency = 4;
            this.brightnessTrackBar.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.brightnessTrackBar.ValueChanged += new System.EventHandler(this.track_ValueChanged);
            // 
            // defaultButton
            // 
            resources.ApplyResources(this.defaultButton, "defaultButton");
            this.defaultButton.Name = "defaultButton";
            this.defaultButton.UseVisualStyleBackColor = true;
            this.defaultButton.Click += new System.EventHandler(this.defaultButton_Click);
            // 
            // saturationTrackBar
            // 
            this.saturationTrackBar.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.saturationTrackBar, "saturationTrackBar");
            this.saturationTrackBar.Maximum = 255;
            this.saturationTrackBar.Name = "saturationTrackBar";
            this.saturationTrackBar.TabStop = false;
            this.saturationTrackBar.Tag = "saturation";
            this.saturationTrackBar.TickFrequency = 4;
            this.saturationTrackBar.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.saturationTrackBar.ValueChanged += new System.EventHandler(this.track_ValueChanged);
            // 
            // wbRedTrackBar
            // 
            this.wbRedTrackBar.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.wbRedTrackBar, "wbRedTrackBar");
            this.wbRedTrackBar.Maximum = 255;
            this.wbRedTrackBar.Name = "wbRedTrackBar";
            this.wbRedTrackBar.TabStop = false;
            this.wbRedTrackBar.Tag = "wbRed";
            this.wbRedTrackBar.TickFrequency = 4;
            this.wbRedTrackBar.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.wbRedTrackBar.ValueChanged += new System.EventHandler(this.track_ValueChanged);
            // 
            // acutanceLabel
            // 
            resources.ApplyResources(this.acutanceLabel, "acutanceLabel");
            this.acutanceLabel.Name = "acutanceLabel";
            // 
            // brightnessLabel
            // 
            resources.ApplyResources(this.brightnessLabel, "brightnessLabel");
            this.brightnessLabel.Name = "brightnessLabel";
            // 
            // saturationLabel
            // 
            resources.ApplyResources(this.saturationLabel, "saturationLabel");
            this.saturationLabel.Name = "saturationLabel";
            // 
            // wbRedLabel
            // 
            resources.ApplyResources(this.wbRedLabel, "wbRedLabel");
            this.wbRedLabel.Name = "wbRedLabel";
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // brightnessNUD
            // 
            resources.ApplyResources(this.brightnessNUD, "brightnessNUD");
            this.brightnessNUD.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.brightnessNUD.Name = "brightnessNUD";
            this.brightnessNUD.Tag = "brightness";
            this.brightnessNUD.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // acutanceNUD
            // 
            resources.ApplyResources(this.acutanceNUD, "acutanceNUD");
            this.acutanceNUD.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.acutanceNUD.Name = "acutanceNUD";
            this.acutanceNUD.Tag = "acutance";
            this.acutanceNUD.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // saturationNUD
            // 
            resources.ApplyResources(this.saturationNUD, "saturationNUD");
            this.saturationNUD.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.saturationNUD.Name = "saturationNUD";
            this.saturationNUD.Tag = "saturation";
            this.saturationNUD.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // wbRedNUD
            // 
            resources.ApplyResources(this.wbRedNUD, "wbRedNUD");
            this.wbRedNUD.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.wbRedNUD.Name = "wbRedNUD";
            this.wbRedNUD.Tag = "wbRed";
            this.wbRedNUD.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // wbBlueNUD
            // 
            resources.ApplyResources(this.wbBlueNUD, "wbBlueNUD");
            this.wbBlueNUD.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.wbBlueNUD.Name = "wbBlueNUD";
            this.wbBlueNUD.Tag = "wbBlue";
            this.wbBlueNUD.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // wbBlueTrackBar
            // 
            this.wbBlueTrackBar.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.wbBlueTrackBar, "wbBlueTrackBar");
            this.wbBlueTrackBar.Maximum = 255;
            this.wbBlueTrackBar.Name = "wbBlueTrackBar";
            this.wbBlueTrackBar.TabStop = false;
            this.wbBlueTrackBar.Tag = "wbBlue";
            this.wbBlueTrackBar.TickFrequency = 4;
            this.wbBlueTrackBar.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.wbBlueTrackBar.ValueChanged += new System.EventHandler(this.track_ValueChanged);
            // 
            // wbBlueLabel
            // 
            resources.ApplyResources(this.wbBlueLabel, "wbBlueLabel");
            this.wbBlueLabel.Name = "wbBlueLabel";
            // 
            // contrastNUD
            // 
            resources.ApplyResources(this.contrastNUD, "contrastNUD");
            this.contrastNUD.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.contrastNUD.Name = "contrastNUD";
            this.contrastNUD.Tag = "contrast";
            this.contrastNUD.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // contrastTrackBar
            // 
            this.contrastTrackBar.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.contrastTrackBar, "contrastTrackBar");
            this.contrastTrackBar.Maximum = 255;
            this.contrastTrackBar.Name = "contrastTrackBar";
            this.contrastTrackBar.TabStop = false;
            this.contrastTrackBar.Tag = "contrast";
            this.contrastTrackBar.TickFrequency = 4;
            this.contrastTrackBar.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.contrastTrackBar.ValueChanged += new System.EventHandler(this.track_ValueChanged);
            // 
            // contrastLabel
            // 
            resources.ApplyResources(this.contrastLabel, "contrastLabel");
            this.contrastLabel.Name = "contrastLabel";
            // 
            // gammaNUD
            // 
            resources.ApplyResources(this.gammaNUD, "gammaNUD");
            this.gammaNUD.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.gammaNUD.Name = "gammaNUD";
            this.gammaNUD.Tag = "gamma";
            this.gammaNUD.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // gammaTrackBar
            // 
            this.gammaTrackBar.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.gammaTrackBar, "gammaTrackBar");
            this.gammaTrackBar.Maximum = 255;
            this.gammaTrackBar.Name = "gammaTrackBar";
            this.gammaTrackBar.TabStop = false;
            this.gammaTrackBar.Tag = "gamma";
            this.gammaTrackBar.TickFrequency = 4;
            this.gammaTrackBar.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.gammaTrackBar.ValueChanged += new System.EventHandler(this.track_ValueChanged);
            // 
            // gammaLabel
            // 
            resources.ApplyResources(this.gammaLabel, "gammaLabel");
            this.gammaLabel.Name = "gammaLabel";
            // 
            // hueLabel
            // 
            resources.ApplyResources(this.hueLabel, "hueLabel");
            this.hueLabel.Name = "hueLabel";
            // 
            // hueTrackBar
            // 
            this.hueTrackBar.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.hueTrackBar, "hueTrackBar");
            this.hueTrackBar.Maximum = 255;
            this.hueTrackBar.Name = "hueTrackBar";
            this.hueTrackBar.TabStop = false;
            this.hueTrackBar.Tag = "hue";
            this.hueTrackBar.TickFrequency = 4;
            this.hueTrackBar.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.hueTrackBar.ValueChanged += new System.EventHandler(this.track_ValueChanged);
            // 
            // hueNUD
            // 
            resources.ApplyResources(this.hueNUD, "hueNUD");
            this.hueNUD.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.hueNUD.Name = "hueNUD";
            this.hueNUD.Tag = "hue";
            this.hueNUD.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // wbGreenNUD
            // 
            resources.ApplyResources(this.wbGreenNUD, "wbGreenNUD");
            this.wbGreenNUD.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.wbGreenNUD.Name = "wbGreenNUD";
            this.wbGreenNUD.Tag = "wbGreen";
            this.wbGreenNUD.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // wbGreenTrackBar
            // 
            this.wbGreenTrackBar.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.wbGreenTrackBar, "wbGreenTrackBar");
            this.wbGreenTrackBar.Maximum = 255;
            this.wbGreenTrackBar.Name = "wbGreenTrackBar";
            this.wbGreenTrackBar.TabStop = false;
            this.wbGreenTrackBar.Tag = "wbGreen";
            this.wbGreenTrackBar.TickFrequency = 4;
            this.wbGreenTrackBar.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.wbGreenTrackBar.ValueChanged += new System.EventHandler(this.track_ValueChanged);
            // 
            // wbGreenLabel
            // 
            resources.ApplyResources(this.wbGreenLabel, "wbGreenLabel");
            this.wbGreenLabel.Name = "wbGreenLabel";
            // 
            // imageSettingsFLP
            // 
            resources.ApplyResources(this.imageSettingsFLP, "imageSettingsFLP");
            this.imageSettingsFLP.Controls.Add(this.brightnessPanel);
            this.imageSettingsFLP.Controls.Add(this.contrastPanel);
            this.imageSettingsFLP.Controls.Add(this.saturationPanel);
            this.imageSettingsFLP.Controls.Add(this.acutancePanel);
            this.imageSettingsFLP.Controls.Add(this.wbRedPanel);
            this.imageSettingsFLP.Controls.Add(this.wbGreenPanel);
            this.imageSettingsFLP.Controls.Add(this.wbBluePanel);
            this.imageSettingsFLP.Controls.Add(this.gammaPanel);
            this.imageSettingsFLP.Controls.Add(this.huePanel);
            this.imageSettingsFLP.Controls.Add(this.buttonsPanel);
            this.imageSettingsFLP.Name = "imageSettingsFLP";
            // 
            // brightnessPanel
            // 
            resources.ApplyResources(this.brightnessPanel, "brightnessPanel");
            this.brightnessPanel.Controls.Add(this.brightnessLabel);
            this.brightnessPanel.Controls.Add(this.brightnessTrackBar);
            this.brightnessPanel.Controls.Add(this.brightnessNUD);
            this.brightnessPanel.Name = "brightnessPanel";
            // 
            // contrastPanel
            // 
            resources.ApplyResources(this.contrastPanel, "contrastPanel");
            this.contrastPanel.Controls.Add(this.contrastLabel);
            this.contrastPanel.Controls.Add(this.contrastTrackBar);
            this.contrastPanel.Controls.Add(this.contrastNUD);
            this.contrastPanel.Name = "contrastPanel";
            // 
            // saturationPanel
            // 
            resources.ApplyResources(this.saturationPanel, "saturationPanel");
            this.saturationPanel.Controls.Add(this.saturationLabel);
            this.saturationPanel.Controls.Add(this.saturationTrackBar);
            this.saturationPanel.Controls.Add(this.saturationNUD);
            this.saturationPanel.Name = "saturationPanel";
            // 
            // acutancePanel
            // 
            resources.ApplyResources(this.acutancePanel, "acutancePanel");
            this.acutancePanel.Controls.Add(this.acutanceLabel);
            this.acutancePanel.Controls.Add(this.acutanceTrackBar);
            this.acutancePanel.Controls.Add(this.acutanceNUD);
            this.acutancePanel.Name = "acutancePanel";
            // 
            // wbRedPanel
            // 
            resources.ApplyResources(this.wbRedPanel, "wbRedPanel");
            this.wbRedPanel.Controls.Add(this.wbRedLabel);
            this.wbRedPanel.Controls.Add(this.wbRedTrackBar);
            this.wbRedPanel.Controls.Add(this.wbRedNUD);
            this.wbRedPanel.Name = "wbRedPanel";
            // 
            // wbGreenPanel
            // 
            resources.ApplyResources(this.wbGreenPanel, "wbGreenPanel");
            this.wbGreenPanel.Controls.Add(this.wbGreenLabel);
            this.wbGreenPanel.Controls.Add(this.wbGreenTrackBar);
            this.wbGreenPanel.Controls.Add(this.wbGreenNUD);
            this.wbGreenPanel.Name = "wbGreenPanel";
            // 
            // wbBluePanel
            // 
            resources.ApplyResources(this.wbBluePanel, "wbBluePanel");
            this.wbBluePanel.Controls.Add(this.wbBlueLabel);
            this.wbBluePanel.Controls.Add(this.wbBlueTrackBar);
            this.wbBluePanel.Controls.Add(this.wbBlueNUD);
            this.wbBluePanel.Name = "wbBluePanel";
            // 
            // gammaPanel
            // 
            resources.ApplyResources(this.gammaPanel, "gammaPanel");
            this.gammaPanel.Controls.Add(this.gammaLabel);
            this.gammaPanel.Controls.Add(this.gammaTrackBar);
            this.gammaPanel.Controls.Add(this.gammaNUD);
            this.gammaPanel.Name = "gammaPanel";
            // 
            // huePanel
            // 
            resources.ApplyResources(this.huePanel, "huePanel");
            this.huePanel.Controls.Add(this.hueLabel);
            this.huePanel.Controls.Add(this.hueTrackBar);
            this.huePanel.Controls.Add(this.hueNUD);
            this.huePanel.Name = "huePanel";
            // 
            // buttonsPanel
            // 
            resources.ApplyResources(this.buttonsPanel, "buttonsPanel");
            this.buttonsPanel.Controls.Add(this.defaultButton);
            this.buttonsPanel.Controls.Add(this.okButton);
            this.buttonsPanel.Controls.Add(this.cancelButton);
            this.buttonsPanel.Name = "buttonsPanel";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.imageSettingsFLP);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BSeriesImageSettingsForm";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.megapixelImageSettingsForm_FormClosing);
            this.Load += new System.EventHandler(this.megapixelImageSettingsForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.acutanceTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.brightnessTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.saturationTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wbRedTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.brightnessNUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.acutanceNUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.saturationNUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wbRedNUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wbBlueNUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wbBlueTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.contrastNUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.contrastTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gammaNUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gammaTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hueTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hueNUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wbGreenNUD)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wbGreenTrackBar)).EndInit();
            this.imageSettingsFLP.ResumeLayout(false);
            this.imageSettingsFLP.PerformLayout();
            this.brightnessPanel.ResumeLayout(false);
            this.brightnessPanel.PerformLayout();
            this.contrastPanel.ResumeLayout(false);
            this.contrastPanel.PerformLayout();
            this.saturationPanel.ResumeLayout(false);
            this.saturationPanel.PerformLayout();
            this.acutancePanel.ResumeLayout(false);
            this.acutancePanel.PerformLayout();
            this.wbRedPanel.ResumeLayout(false);
            this.wbRedPanel.PerformLayout();
            this.wbGreenPanel.ResumeLayout(false);
            this.wbGreenPanel.PerformLayout();
            this.wbBluePanel.ResumeLayout(false);
            this.wbBluePanel.PerformLayout();
            this.gammaPanel.ResumeLayout(false);
            this.gammaPanel.PerformLayout();
            this.huePanel.ResumeLayout(false);
            this.huePanel.PerformLayout();
            this.buttonsPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        private System.Windows.Forms.FlowLayoutPanel imageSettingsFLP;
        private System.Windows.Forms.Panel brightnessPanel;
        private System.Windows.Forms.Panel contrastPanel;
        private System.Windows.Forms.Panel saturationPanel;
        private System.Windows.Forms.Panel acutancePanel;
        private System.Windows.Forms.Panel wbRedPanel;
        private System.Windows.Forms.Panel wbGreenPanel;
        private System.Windows.Forms.Panel wbBluePanel;
        private System.Windows.Forms.Panel gammaPanel;
        private System.Windows.Forms.Panel huePanel;
        private System.Windows.Forms.Panel buttonsPanel;
    }
}
#endregion
