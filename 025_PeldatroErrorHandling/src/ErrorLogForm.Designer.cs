namespace Peldatro.ErrorHandling
{
    partial class ErrorLogForm
    {
        /// <summary>
        /// Необходимая переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button btSaveLog;
        private System.Windows.Forms.SaveFileDialog sfdExportLog;
        private System.Windows.Forms.Button btErrorLogCleanUp;
        private System.Windows.Forms.Button btRefresh;
        private System.DateTime dtFirstDate;
        private System.DateTime dtLastDate;
        private DataGridViewDrawFast dgvMain;
        private System.ComponentModel.BackgroundWorker bgWorker;
        private ErrorLogCleanUp _elCleaner;
        private RefreshErrorLog _elRefresh;
        private bool isDateProgramChange = false;
        private bool isNeedRefresh = false;
        private System.Threading.SynchronizationContext syncContext;
        private System.Windows.Forms.StatusStrip ssMain;
        private System.Windows.Forms.ToolStripProgressBar tspbMain;
        private System.Windows.Forms.ToolStripStatusLabel tsslResult;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDateTime;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDetails;
        private System.Windows.Forms.ToolStripStatusLabel tsslCount;
        private System.Windows.Forms.CheckBox chkbxFilter;
        private System.Windows.Forms.Panel pTimeFilter;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.DateTimePicker dtpFrom;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DateTimePicker dtpTo;

        #region Windows Form Designer generated code

        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorLogForm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.cancelButton = new System.Windows.Forms.Button();
            this.btSaveLog = new System.Windows.Forms.Button();
            this.sfdExportLog = new System.Windows.Forms.SaveFileDialog();
            this.btErrorLogCleanUp = new System.Windows.Forms.Button();
            this.btRefresh = new System.Windows.Forms.Button();
            this.bgWorker = new System.ComponentModel.BackgroundWorker();
            this.ssMain = new System.Windows.Forms.StatusStrip();
            this.tspbMain = new System.Windows.Forms.ToolStripProgressBar();
            this.tsslResult = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsslCount = new System.Windows.Forms.ToolStripStatusLabel();
            this.chkbxFilter = new System.Windows.Forms.CheckBox();
            this.pTimeFilter = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.dtpFrom = new System.Windows.Forms.DateTimePicker();
            this.label2 = new System.Windows.Forms.Label();
            this.dtpTo = new System.Windows.Forms.DateTimePicker();
            this.dgvMain = new Peldatro.ErrorHandling.DataGridViewDrawFast();
            this.colDateTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDetails = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ssMain.SuspendLayout();
            this.pTimeFilter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvMain)).BeginInit();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // btSaveLog
            // 
            resources.ApplyResources(this.btSaveLog, "btSaveLog");
            this.btSaveLog.Name = "btSaveLog";
            this.btSaveLog.UseVisualStyleBackColor = true;
            this.btSaveLog.Click += new System.EventHandler(this.btSaveLog_Click);
            // 
            // sfdExportLog
            // 
            this.sfdExportLog.FileName = "PELVITIX_Errors.log";
            // 
            // btErrorLogCleanUp
            // 
            resources.ApplyResources(this.btErrorLogCleanUp, "btErrorLogCleanUp");
            this.btErrorLogCleanUp.Name = "btErrorLogCleanUp";
            this.btErrorLogCleanUp.UseVisualStyleBackColor = true;
            this.btErrorLogCleanUp.Click += new System.EventHandler(this.btErrorLogCleanUp_Click);
            // 
            // btRefresh
            // 
            resources.ApplyResources(this.btRefresh, "btRefresh");
            this.btRefresh.Name = "btRefresh";
            this.btRefresh.UseVisualStyleBackColor = true;
            this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
            // 
            // bgWorker
            // 
            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.WorkerSupportsCancellation = true;
            this.bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorker_DoWork);
            this.bgWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgWorker_ProgressChanged);
            this.bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWorker_RunWorkerCompleted);
            // 
            // ssMain
            // 
            this.ssMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tspbMain,
            this.tsslResult,
            this.tsslCount});
            resources.ApplyResources(this.ssMain, "ssMain");
            this.ssMain.Name = "ssMain";
            // 
            // tspbMain
            // 
            this.tspbMain.Name = "tspbMain";
            resources.ApplyResources(this.tspbMain, "tspbMain");
            // 
            // tsslResult
            // 
            this.tsslResult.Name = "tsslResult";
            resources.ApplyResources(this.tsslResult, "tsslResult");
            // 
            // tsslCount
            // 
            this.tsslCount.Name = "tsslCount";
            resources.ApplyResources(this.tsslCount, "tsslCount");
            // 
            // chkbxFilter
            // 
            resources.ApplyResources(this.chkbxFilter, "chkbxFilter");
            this.chkbxFilter.Name = "chkbxFilter";
            this.chkbxFilter.UseVisualStyleBackColor = true;
            this.chkbxFilter.CheckedChanged += new System.EventHandler(this.chkbxFilter_CheckedChanged);
            // 
            // pTimeFilter
            // 
            resources.ApplyResources(this.pTimeFilter, "pTimeFilter");
            this.pTimeFilter.Controls.Add(this.label4);
            this.pTimeFilter.Controls.Add(this.dtpFrom);
            this.pTimeFilter.Controls.Add(this.label2);
            this.pTimeFilter.Controls.Add(this.dtpTo);
            this.pTimeFilter.Name = "pTimeFilter";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // dtpFrom
            // 
            resources.ApplyResources(this.dtpFrom, "dtpFrom");
            this.dtpFrom.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpFrom.Name = "dtpFrom";
            this.dtpFrom.ValueChanged += new System.EventHandler(this.dtpFrom_ValueChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // dtpTo
            // 
            resources.ApplyResources(this.dtpTo, "dtpTo");
            this.dtpTo.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpTo.Name = "dtpTo";
            this.dtpTo.ValueChanged += new System.EventHandler(this.dtpTo_ValueChanged);
            // 
            // dgvMain
            // 
            this.dgvMain.AllowUserToAddRows = false;
            this.dgvMain.AllowUserToDeleteRows = false;
            this.dgvMain.AllowUserToResizeColumns = false;
            this.dgvMain.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dgvMain, "dgvMain");
            this.dgvMain.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dgvMain.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvMain.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvMain.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colDateTime,
            this.colDetails});
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvMain.DefaultCellStyle = dataGridViewCellStyle1;
            this.dgvMain.Name = "dgvMain";
            this.dgvMain.ReadOnly = true;
            this.dgvMain.RowHeadersVisible = false;
            this.dgvMain.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvMain.RowsDefaultCellStyle = dataGridViewCellStyle2;
            this.dgvMain.RowTemplate.DefaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvMain.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            // 
            // colDateTime
            // 
            this.colDateTime.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colDateTime.DataPropertyName = "colDateTime";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.TopLeft;
            dataGridViewCellStyle3.Format = "dd.MM.yyyy HH:mm:ss.fff";
            dataGridViewCellStyle3.NullValue = null;
            this.colDateTime.DefaultCellStyle = dataGridViewCellStyle3;
            resources.ApplyResources(this.colDateTime, "colDateTime");
            this.colDateTime.Name = "colDateTime";
            this.colDateTime.ReadOnly = true;
            // 
            // colDetails
            // 
            this.colDetails.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colDetails.DataPropertyName = "colDetails";
            resources.ApplyResources(this.colDetails, "colDetails");
            this.colDetails.Name = "colDetails";
            this.colDetails.ReadOnly = true;
            // 
            // ErrorLogForm
            // 
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.chkbxFilter);
            this.Controls.Add(this.pTimeFilter);
            this.Controls.Add(this.ssMain);
            this.Controls.Add(this.dgvMain);
            this.Controls.Add(this.btRefresh);
            this.Controls.Add(this.btErrorLogCleanUp);
            this.Controls.Add(this.btSaveLog);
            this.Controls.Add(this.cancelButton);
            this.Name = "ErrorLogForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ErrorLogForm_FormClosing);
            this.ssMain.ResumeLayout(false);
            this.ssMain.PerformLayout();
            this.pTimeFilter.ResumeLayout(false);
            this.pTimeFilter.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvMain)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
