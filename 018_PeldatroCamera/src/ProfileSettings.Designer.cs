namespace Peldatro.Camera
{
    partial class ProfileSettings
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfileSettings));
            this.gbProfile = new System.Windows.Forms.GroupBox();
            this.dgProfiles = new System.Windows.Forms.DataGridView();
            this.btEdit = new System.Windows.Forms.Button();
            this.btDel = new System.Windows.Forms.Button();
            this.btAdd = new System.Windows.Forms.Button();
            this.clName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clCurrent = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.gbProfile.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgProfiles)).BeginInit();
            this.SuspendLayout();
            // 
            // gbProfile
            // 
            this.gbProfile.Controls.Add(this.dgProfiles);
            this.gbProfile.Controls.Add(this.btEdit);
            this.gbProfile.Controls.Add(this.btDel);
            this.gbProfile.Controls.Add(this.btAdd);
            resources.ApplyResources(this.gbProfile, "gbProfile");
            this.gbProfile.Name = "gbProfile";
            this.gbProfile.TabStop = false;
            // 
            // dgProfiles
            // 
            this.dgProfiles.AllowUserToAddRows = false;
            this.dgProfiles.AllowUserToDeleteRows = false;
            this.dgProfiles.AllowUserToResizeColumns = false;
            this.dgProfiles.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dgProfiles, "dgProfiles");
            this.dgProfiles.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgProfiles.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgProfiles.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.clName,
            this.clCurrent});
            this.dgProfiles.GridColor = System.Drawing.SystemColors.Window;
            this.dgProfiles.Name = "dgProfiles";
            this.dgProfiles.ReadOnly = true;
            this.dgProfiles.RowHeadersVisible = false;
            this.dgProfiles.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            // 
            // btEdit
            // 
            resources.ApplyResources(this.btEdit, "btEdit");
            this.btEdit.Name = "btEdit";
            this.btEdit.UseVisualStyleBackColor = true;
            this.btEdit.Click += new System.EventHandler(this.btEdit_Click);
            // 
            // btDel
            // 
            resources.ApplyResources(this.btDel, "btDel");
            this.btDel.Name = "btDel";
            this.btDel.UseVisualStyleBackColor = true;
            this.btDel.Click += new System.EventHandler(this.btDel_Click);
            // 
            // btAdd
            // 
            resources.ApplyResources(this.btAdd, "btAdd");
            this.btAdd.Name = "btAdd";
            this.btAdd.UseVisualStyleBackColor = true;
            this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
            // 
            // clName
            // 
            this.clName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.clName, "clName");
            this.clName.Name = "clName";
            this.clName.ReadOnly = true;
            this.clName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // clCurrent
            // 
            this.clCurrent.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.clCurrent, "clCurrent");
            this.clCurrent.Name = "clCurrent";
            this.clCurrent.ReadOnly = true;
            this.clCurrent.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // ProfileSettings
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbProfile);
            this.Name = "ProfileSettings";
            this.gbProfile.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgProfiles)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox gbProfile;
        private System.Windows.Forms.Button btEdit;
        private System.Windows.Forms.Button btDel;
        private System.Windows.Forms.Button btAdd;
        private System.Windows.Forms.DataGridView dgProfiles;
        private System.Windows.Forms.DataGridViewTextBoxColumn clName;
        private System.Windows.Forms.DataGridViewCheckBoxColumn clCurrent;
    }
}
