namespace Peldatro.RecordFileStream
{
    partial class SourceStreamForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SourceStreamForm));
            this.listViewFiles = new System.Windows.Forms.ListView();
            this.colBegTime = new System.Windows.Forms.ColumnHeader();
            this.colFirstFrame = new System.Windows.Forms.ColumnHeader();
            this.colEndTime = new System.Windows.Forms.ColumnHeader();
            this.colLastFrame = new System.Windows.Forms.ColumnHeader();
            this.colFullName = new System.Windows.Forms.ColumnHeader();
            this.btnExit = new System.Windows.Forms.Button();
            this.lblTimeBounds = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // listViewFiles
            // 
            resources.ApplyResources(this.listViewFiles, "listViewFiles");
            this.listViewFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colBegTime,
            this.colFirstFrame,
            this.colEndTime,
            this.colLastFrame,
            this.colFullName});
            this.listViewFiles.FullRowSelect = true;
            this.listViewFiles.GridLines = true;
            this.listViewFiles.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewFiles.HideSelection = false;
            this.listViewFiles.MultiSelect = false;
            this.listViewFiles.Name = "listViewFiles";
            this.listViewFiles.UseCompatibleStateImageBehavior = false;
            this.listViewFiles.View = System.Windows.Forms.View.Details;
            this.listViewFiles.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.listViewFiles_DrawSubItem);
            this.listViewFiles.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listViewFiles_MouseDoubleClick);
            // 
            // colBegTime
            // 
            resources.ApplyResources(this.colBegTime, "colBegTime");
            // 
            // colFirstFrame
            // 
            resources.ApplyResources(this.colFirstFrame, "colFirstFrame");
            // 
            // colEndTime
            // 
            resources.ApplyResources(this.colEndTime, "colEndTime");
            // 
            // colLastFrame
            // 
            resources.ApplyResources(this.colLastFrame, "colLastFrame");
            // 
            // colFullName
            // 
            resources.ApplyResources(this.colFullName, "colFullName");
            // 
            // btnExit
            // 
            resources.ApplyResources(this.btnExit, "btnExit");
            this.btnExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnExit.Name = "btnExit";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // lblTimeBounds
            // 
            resources.ApplyResources(this.lblTimeBounds, "lblTimeBounds");
            this.lblTimeBounds.ForeColor = System.Drawing.Color.Blue;
            this.lblTimeBounds.Name = "lblTimeBounds";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // SourceStreamForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnExit;
            this.Controls.Add(this.lblTimeBounds);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.listViewFiles);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SourceStreamForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListView listViewFiles;
        private System.Windows.Forms.ColumnHeader colBegTime;
        private System.Windows.Forms.ColumnHeader colEndTime;
        private System.Windows.Forms.ColumnHeader colFullName;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.Label lblTimeBounds;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ColumnHeader colFirstFrame;
        private System.Windows.Forms.ColumnHeader colLastFrame;
    }
}
