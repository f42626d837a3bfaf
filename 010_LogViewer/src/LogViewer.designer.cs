namespace LogViewer
{
    partial class LogViewer
    {
        /// <summary>
        /// Поддерживающая переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogViewer));
            this.LogView = new System.Windows.Forms.DataGridView();
            this.colEVDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colEVIPEVName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colEVTYPE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colEVDiscription = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colEVID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dateTimeBefore = new System.Windows.Forms.DateTimePicker();
            this.dateTimeAfter = new System.Windows.Forms.DateTimePicker();
            this.cbEVTYPE = new System.Windows.Forms.ComboBox();
            this.gbDate = new System.Windows.Forms.GroupBox();
            this.dateTimeAfterTimePart = new System.Windows.Forms.DateTimePicker();
            this.dateTimeBeforeTimePart = new System.Windows.Forms.DateTimePicker();
            this.cbCamSellect = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.btSearch = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.numLogLiveTime = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.gbData = new System.Windows.Forms.GroupBox();
            this.btExport = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.LogView)).BeginInit();
            this.gbDate.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numLogLiveTime)).BeginInit();
            this.gbData.SuspendLayout();
            this.SuspendLayout();
            // 
            // LogView
            // 
            this.LogView.AllowUserToAddRows = false;
            this.LogView.AllowUserToResizeRows = false;
            resources.ApplyResources(this.LogView, "LogView");
            this.LogView.BackgroundColor = System.Drawing.Color.White;
            this.LogView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.LogView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colEVDate,
            this.colEVIPEVName,
            this.colEVTYPE,
            this.colEVDiscription,
            this.colEVID});
            this.LogView.Name = "LogView";
            this.LogView.ReadOnly = true;
            this.LogView.RowHeadersVisible = false;
            this.LogView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.LogView.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.LogView_CellPainting);
            this.LogView.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.LogView_RowsAdded);
            this.LogView.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.LogView_RowsRemoved);
            // 
            // colEVDate
            // 
            this.colEVDate.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colEVDate.FillWeight = 32F;
            resources.ApplyResources(this.colEVDate, "colEVDate");
            this.colEVDate.Name = "colEVDate";
            this.colEVDate.ReadOnly = true;
            // 
            // colEVIPEVName
            // 
            this.colEVIPEVName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colEVIPEVName.FillWeight = 40F;
            resources.ApplyResources(this.colEVIPEVName, "colEVIPEVName");
            this.colEVIPEVName.Name = "colEVIPEVName";
            this.colEVIPEVName.ReadOnly = true;
            // 
            // colEVTYPE
            // 
            this.colEVTYPE.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colEVTYPE.FillWeight = 30F;
            resources.ApplyResources(this.colEVTYPE, "colEVTYPE");
            this.colEVTYPE.Name = "colEVTYPE";
            this.colEVTYPE.ReadOnly = true;
            // 
            // colEVDiscription
            // 
            this.colEVDiscription.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colEVDiscription.FillWeight = 80F;
            resources.ApplyResources(this.colEVDiscription, "colEVDiscription");
            this.colEVDiscription.Name = "colEVDiscription";
            this.colEVDiscription.ReadOnly = true;
            // 
            // colEVID
            // 
            resources.ApplyResources(this.colEVID, "colEVID");
            this.colEVID.Name = "colEVID";
            this.colEVID.ReadOnly = true;
            // 
            // dateTimeBefore
            // 
            resources.ApplyResources(this.dateTimeBefore, "dateTimeBefore");
            this.dateTimeBefore.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimeBefore.Name = "dateTimeBefore";
            this.dateTimeBefore.ValueChanged += new System.EventHandler(this.dateTimeBefore_ValueChanged);
            // 
            // dateTimeAfter
            // 
            resources.ApplyResources(this.dateTimeAfter, "dateTimeAfter");
            this.dateTimeAfter.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimeAfter.Name = "dateTimeAfter";
            this.dateTimeAfter.ValueChanged += new System.EventHandler(this.dateTimeAfter_ValueChanged);
            // 
            // cbEVTYPE
            // 
            this.cbEVTYPE.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbEVTYPE.FormattingEnabled = true;
            resources.ApplyResources(this.cbEVTYPE, "cbEVTYPE");
            this.cbEVTYPE.Name = "cbEVTYPE";
            this.cbEVTYPE.SelectedIndexChanged += new System.EventHandler(this.ChangeEVType);
            // 
            // gbDate
            // 
            this.gbDate.Controls.Add(this.dateTimeAfterTimePart);
            this.gbDate.Controls.Add(this.dateTimeBeforeTimePart);
            this.gbDate.Controls.Add(this.cbCamSellect);
            this.gbDate.Controls.Add(this.label2);
            this.gbDate.Controls.Add(this.label1);
            this.gbDate.Controls.Add(this.label4);
            this.gbDate.Controls.Add(this.btSearch);
            this.gbDate.Controls.Add(this.label3);
            this.gbDate.Controls.Add(this.dateTimeBefore);
            this.gbDate.Controls.Add(this.dateTimeAfter);
            this.gbDate.Controls.Add(this.cbEVTYPE);
            resources.ApplyResources(this.gbDate, "gbDate");
            this.gbDate.Name = "gbDate";
            this.gbDate.TabStop = false;
            // 
            // dateTimeAfterTimePart
            // 
            resources.ApplyResources(this.dateTimeAfterTimePart, "dateTimeAfterTimePart");
            this.dateTimeAfterTimePart.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimeAfterTimePart.Name = "dateTimeAfterTimePart";
            this.dateTimeAfterTimePart.ShowUpDown = true;
            this.dateTimeAfterTimePart.ValueChanged += new System.EventHandler(this.dateTimeAfterTimePart_ValueChanged);
            // 
            // dateTimeBeforeTimePart
            // 
            resources.ApplyResources(this.dateTimeBeforeTimePart, "dateTimeBeforeTimePart");
            this.dateTimeBeforeTimePart.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimeBeforeTimePart.Name = "dateTimeBeforeTimePart";
            this.dateTimeBeforeTimePart.ShowUpDown = true;
            this.dateTimeBeforeTimePart.ValueChanged += new System.EventHandler(this.dateTimeBeforeTimePart_ValueChanged);
            // 
            // cbCamSellect
            // 
            this.cbCamSellect.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.cbCamSellect.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.cbCamSellect.DropDownWidth = 172;
            this.cbCamSellect.FormattingEnabled = true;
            resources.ApplyResources(this.cbCamSellect, "cbCamSellect");
            this.cbCamSellect.Name = "cbCamSellect";
            this.cbCamSellect.DropDown += new System.EventHandler(this.combobox_DropDown);
            this.cbCamSellect.SelectedIndexChanged += new System.EventHandler(this.cbCamSellect_SelectedIndexChanged);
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
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // btSearch
            // 
            resources.ApplyResources(this.btSearch, "btSearch");
            this.btSearch.Name = "btSearch";
            this.btSearch.UseVisualStyleBackColor = true;
            this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // numLogLiveTime
            // 
            resources.ApplyResources(this.numLogLiveTime, "numLogLiveTime");
            this.numLogLiveTime.Maximum = new decimal(new int[] {
            55,
            0,
            0,
            0});
            this.numLogLiveTime.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numLogLiveTime.Name = "numLogLiveTime";
            this.numLogLiveTime.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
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
            // gbData
            // 
            this.gbData.Controls.Add(this.btExport);
            this.gbData.Controls.Add(this.numLogLiveTime);
            this.gbData.Controls.Add(this.label6);
            this.gbData.Controls.Add(this.label5);
            resources.ApplyResources(this.gbData, "gbData");
            this.gbData.Name = "gbData";
            this.gbData.TabStop = false;
            // 
            // btExport
            // 
            resources.ApplyResources(this.btExport, "btExport");
            this.btExport.Name = "btExport";
            this.btExport.UseVisualStyleBackColor = true;
            this.btExport.Click += new System.EventHandler(this.btExport_Click);
            // 
            // LogViewer
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbData);
            this.Controls.Add(this.gbDate);
            this.Controls.Add(this.LogView);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LogViewer";
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SaveSettings);
            this.Load += new System.EventHandler(this.InitForm);
            ((System.ComponentModel.ISupportInitialize)(this.LogView)).EndInit();
            this.gbDate.ResumeLayout(false);
            this.gbDate.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numLogLiveTime)).EndInit();
            this.gbData.ResumeLayout(false);
            this.gbData.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView LogView;
        private System.Windows.Forms.DateTimePicker dateTimeAfter;
        private System.Windows.Forms.ComboBox cbEVTYPE;
        
        private System.Windows.Forms.GroupBox gbDate;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btSearch;
        private System.Windows.Forms.DateTimePicker dateTimeBefore;
      
        private System.Windows.Forms.NumericUpDown numLogLiveTime;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox gbData;
        private System.Windows.Forms.ComboBox cbCamSellect;
        private System.Windows.Forms.Button btExport;
        private System.Windows.Forms.DataGridViewTextBoxColumn colEVDate;
        private System.Windows.Forms.DataGridViewTextBoxColumn colEVIPEVName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colEVTYPE;
        private System.Windows.Forms.DataGridViewTextBoxColumn colEVDiscription;
        private System.Windows.Forms.DataGridViewTextBoxColumn colEVID;
        private System.Windows.Forms.DateTimePicker dateTimeAfterTimePart;
        private System.Windows.Forms.DateTimePicker dateTimeBeforeTimePart;
    }
}
