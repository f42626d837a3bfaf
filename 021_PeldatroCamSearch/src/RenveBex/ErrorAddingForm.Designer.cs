namespace RenveBex
{
    partial class ErrorAddingForm
    {
        /// <summary>
        /// Контейнер компонентов формы.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освобождает используемые ресурсы.
        /// </summary>
        /// <param name="disposing">true, если управляемые ресурсы должны быть освобождены.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorAddingForm));
            System.Windows.Forms.DataGridViewCellStyle alternatingCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            this.captionLabel = new System.Windows.Forms.Label();
            this.closeButton = new System.Windows.Forms.Button();
            this.detailButton = new System.Windows.Forms.Button();
            this.detailDataGridView = new System.Windows.Forms.DataGridView();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.nameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.modelColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.hostColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.detailTextColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.detailColumn = new System.Windows.Forms.DataGridViewButtonColumn();
            ((System.ComponentModel.ISupportInitialize)(this.detailDataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // captionLabel
            // 
            resources.ApplyResources(this.captionLabel, "captionLabel");
            this.captionLabel.Name = "captionLabel";
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Name = "closeButton";
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // detailButton
            // 
            resources.ApplyResources(this.detailButton, "detailButton");
            this.detailButton.Name = "detailButton";
            this.detailButton.UseVisualStyleBackColor = true;
            this.detailButton.Click += new System.EventHandler(this.detailButton_Click);
            // 
            // detailDataGridView
            // 
            resources.ApplyResources(this.detailDataGridView, "detailDataGridView");
            this.detailDataGridView.AllowUserToAddRows = false;
            this.detailDataGridView.AllowUserToDeleteRows = false;
            this.detailDataGridView.AllowUserToResizeRows = false;
            alternatingCellStyle.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            this.detailDataGridView.AlternatingRowsDefaultCellStyle = alternatingCellStyle;
            this.detailDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.detailDataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
            this.detailDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.detailDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.nameColumn,
            this.modelColumn,
            this.hostColumn,
            this.detailTextColumn,
            this.detailColumn});
            this.detailDataGridView.MultiSelect = false;
            this.detailDataGridView.Name = "detailDataGridView";
            this.detailDataGridView.ReadOnly = true;
            this.detailDataGridView.RowHeadersVisible = false;
            this.detailDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.detailDataGridView.TabStop = false;
            this.detailDataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.detailDataGridView_CellContentClick);
            // 
            // pictureBox
            // 
            resources.ApplyResources(this.pictureBox, "pictureBox");
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.TabStop = false;
            // 
            // nameColumn
            // 
            this.nameColumn.FillWeight = 120F;
            resources.ApplyResources(this.nameColumn, "nameColumn");
            this.nameColumn.Name = "nameColumn";
            this.nameColumn.ReadOnly = true;
            // 
            // modelColumn
            // 
            this.modelColumn.FillWeight = 90F;
            resources.ApplyResources(this.modelColumn, "modelColumn");
            this.modelColumn.Name = "modelColumn";
            this.modelColumn.ReadOnly = true;
            // 
            // hostColumn
            // 
            this.hostColumn.FillWeight = 120F;
            resources.ApplyResources(this.hostColumn, "hostColumn");
            this.hostColumn.Name = "hostColumn";
            this.hostColumn.ReadOnly = true;
            // 
            // detailTextColumn
            // 
            resources.ApplyResources(this.detailTextColumn, "detailTextColumn");
            this.detailTextColumn.Name = "detailTextColumn";
            this.detailTextColumn.ReadOnly = true;
            // 
            // detailColumn
            // 
            this.detailColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            resources.ApplyResources(this.detailColumn, "detailColumn");
            this.detailColumn.Name = "detailColumn";
            this.detailColumn.ReadOnly = true;
            this.detailColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.detailColumn.Text = "...";
            // 
            // ErrorAddingForm
            // 
            this.AcceptButton = this.detailButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.detailDataGridView);
            this.Controls.Add(this.detailButton);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.captionLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorAddingForm";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.detailDataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label captionLabel;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Button detailButton;
        private System.Windows.Forms.DataGridView detailDataGridView;
        private System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn modelColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn hostColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn detailTextColumn;
        private System.Windows.Forms.DataGridViewButtonColumn detailColumn;
    }
}
