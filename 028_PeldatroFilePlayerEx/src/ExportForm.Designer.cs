namespace Peldatro.FilePlayerEx
{
    partial class ExportForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.begVideoPanel = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.begTimePicker = new System.Windows.Forms.DateTimePicker();
            this.begDatePicker = new System.Windows.Forms.DateTimePicker();
            this.begTimeScale = new VisualComponents.TimeScale();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.endVideoPanel = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.endTimePicker = new System.Windows.Forms.DateTimePicker();
            this.endDatePicker = new System.Windows.Forms.DateTimePicker();
            this.endTimeScale = new VisualComponents.TimeScale();
            this.btnExit = new System.Windows.Forms.Button();
            this.btnExport = new System.Windows.Forms.Button();
            this.cbAudio = new System.Windows.Forms.CheckBox();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.begVideoPanel);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.begTimePicker);
            this.groupBox1.Controls.Add(this.begDatePicker);
            this.groupBox1.Controls.Add(this.begTimeScale);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // begVideoPanel
            // 
            resources.ApplyResources(this.begVideoPanel, "begVideoPanel");
            this.begVideoPanel.BackColor = System.Drawing.Color.Black;
            this.begVideoPanel.Name = "begVideoPanel";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // begTimePicker
            // 
            resources.ApplyResources(this.begTimePicker, "begTimePicker");
            this.begTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.begTimePicker.Name = "begTimePicker";
            this.begTimePicker.ShowUpDown = true;
            this.begTimePicker.ValueChanged += new System.EventHandler(this.begPicker_ValueChanged);
            // 
            // begDatePicker
            // 
            resources.ApplyResources(this.begDatePicker, "begDatePicker");
            this.begDatePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.begDatePicker.Name = "begDatePicker";
            this.begDatePicker.ShowUpDown = true;
            this.begDatePicker.ValueChanged += new System.EventHandler(this.begPicker_ValueChanged);
            // 
            // begTimeScale
            // 
            resources.ApplyResources(this.begTimeScale, "begTimeScale");
            this.begTimeScale.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.begTimeScale.CurrentAbsoluteTime = new System.DateTime(((long)(0)));
            this.begTimeScale.LeftTimeBound = new System.DateTime(((long)(0)));
            this.begTimeScale.Name = "begTimeScale";
            this.begTimeScale.RightTimeBound = new System.DateTime(9999, 12, 31, 23, 59, 59, 999);
            this.begTimeScale.ScaleBackColor = System.Drawing.Color.DarkGreen;
            this.begTimeScale.ScaleBorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.begTimeScale.ScaleForeColor = System.Drawing.SystemColors.ControlText;
            this.begTimeScale.ShowCentralLine = true;
            this.begTimeScale.ShowToolTip = true;
            this.begTimeScale.ShowValueWhileMove = true;
            this.begTimeScale.ToolTipDateFormat = "dd.MM.yyyy HH:mm:ss.fff";
            this.begTimeScale.CurrentTimeChanged += new VisualComponents.TimeScale.CurrentTimeChangedDelegate(this.timeScale_CurrentTimeChanged);
            this.begTimeScale.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.timeScale_MouseDoubleClick);
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.endVideoPanel);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.endTimePicker);
            this.groupBox2.Controls.Add(this.endDatePicker);
            this.groupBox2.Controls.Add(this.endTimeScale);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // endVideoPanel
            // 
            resources.ApplyResources(this.endVideoPanel, "endVideoPanel");
            this.endVideoPanel.BackColor = System.Drawing.Color.Black;
            this.endVideoPanel.Name = "endVideoPanel";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // endTimePicker
            // 
            resources.ApplyResources(this.endTimePicker, "endTimePicker");
            this.endTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.endTimePicker.Name = "endTimePicker";
            this.endTimePicker.ShowUpDown = true;
            this.endTimePicker.ValueChanged += new System.EventHandler(this.endPicker_ValueChanged);
            // 
            // endDatePicker
            // 
            resources.ApplyResources(this.endDatePicker, "endDatePicker");
            this.endDatePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.endDatePicker.Name = "endDatePicker";
            this.endDatePicker.ShowUpDown = true;
            this.endDatePicker.ValueChanged += new System.EventHandler(this.endPicker_ValueChanged);
            // 
            // endTimeScale
            // 
            resources.ApplyResources(this.endTimeScale, "endTimeScale");
            this.endTimeScale.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.endTimeScale.CurrentAbsoluteTime = new System.DateTime(((long)(0)));
            this.endTimeScale.LeftTimeBound = new System.DateTime(((long)(0)));
            this.endTimeScale.Name = "endTimeScale";
            this.endTimeScale.RightTimeBound = new System.DateTime(9999, 12, 31, 23, 59, 59, 999);
            this.endTimeScale.ScaleBackColor = System.Drawing.Color.DarkGreen;
            this.endTimeScale.ScaleBorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.endTimeScale.ScaleForeColor = System.Drawing.SystemColors.ControlText;
            this.endTimeScale.ShowCentralLine = true;
            this.endTimeScale.ShowToolTip = true;
            this.endTimeScale.ShowValueWhileMove = true;
            this.endTimeScale.ToolTipDateFormat = "dd.MM.yyyy HH:mm:ss.fff";
            this.endTimeScale.CurrentTimeChanged += new VisualComponents.TimeScale.CurrentTimeChangedDelegate(this.timeScale_CurrentTimeChanged);
            this.endTimeScale.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.timeScale_MouseDoubleClick);
            // 
            // btnExit
            // 
            resources.ApplyResources(this.btnExit, "btnExit");
            this.btnExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnExit.Name = "btnExit";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // btnExport
            // 
            resources.ApplyResources(this.btnExport, "btnExport");
            this.btnExport.Name = "btnExport";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // cbAudio
            // 
            resources.ApplyResources(this.cbAudio, "cbAudio");
            this.cbAudio.Name = "cbAudio";
            this.cbAudio.UseVisualStyleBackColor = true;
            // 
            // saveFileDialog
            // 
            resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
            this.saveFileDialog.RestoreDirectory = true;
            this.saveFileDialog.SupportMultiDottedExtensions = true;
            // 
            // ExportForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnExit;
            this.Controls.Add(this.cbAudio);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExportForm_FormClosing);
            this.Load += new System.EventHandler(this.ExportForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.GroupBox groupBox1;
        private VisualComponents.TimeScale begTimeScale;
        private System.Windows.Forms.DateTimePicker begDatePicker;
        private System.Windows.Forms.DateTimePicker begTimePicker;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.DateTimePicker endTimePicker;
        private System.Windows.Forms.DateTimePicker endDatePicker;
        private VisualComponents.TimeScale endTimeScale;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.CheckBox cbAudio;
        private System.Windows.Forms.Panel begVideoPanel;
        private System.Windows.Forms.Panel endVideoPanel;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
    }
}
