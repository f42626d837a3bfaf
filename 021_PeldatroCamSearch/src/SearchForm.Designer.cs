namespace Peldatro.CamSearch
{
    partial class SearchForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchForm));
            System.Windows.Forms.DataGridViewCellStyle headerCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.btSearch = new System.Windows.Forms.Button();
            this.lSearchStatus = new System.Windows.Forms.Label();
            this.gbConnecting = new System.Windows.Forms.GroupBox();
            this.cbDefaultPassWord = new System.Windows.Forms.CheckBox();
            this.cbAuthForAllDevice = new System.Windows.Forms.CheckBox();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.tbLogin = new System.Windows.Forms.TextBox();
            this.SearchProgress = new System.Windows.Forms.ProgressBar();
            this.tvDevices = new VisualComponents.TreeViewFixedCheck();
            this.dgvHead = new System.Windows.Forms.DataGridView();
            this.ColCheck = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColIP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColPort = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ColModel = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cbAllDevices = new System.Windows.Forms.CheckBox();
            this.gbConnecting.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvHead)).BeginInit();
            this.SuspendLayout();
            // 
            // btOk
            // 
            resources.ApplyResources(this.btOk, "btOk");
            this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOk.Name = "btOk";
            this.btOk.UseVisualStyleBackColor = true;
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // btCancel
            // 
            resources.ApplyResources(this.btCancel, "btCancel");
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Name = "btCancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btSearch
            // 
            resources.ApplyResources(this.btSearch, "btSearch");
            this.btSearch.Name = "btSearch";
            this.btSearch.UseVisualStyleBackColor = true;
            this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
            // 
            // lSearchStatus
            // 
            resources.ApplyResources(this.lSearchStatus, "lSearchStatus");
            this.lSearchStatus.Name = "lSearchStatus";
            // 
            // gbConnecting
            // 
            resources.ApplyResources(this.gbConnecting, "gbConnecting");
            this.gbConnecting.Controls.Add(this.cbDefaultPassWord);
            this.gbConnecting.Controls.Add(this.cbAuthForAllDevice);
            this.gbConnecting.Controls.Add(this.tbPassword);
            this.gbConnecting.Controls.Add(this.label10);
            this.gbConnecting.Controls.Add(this.label9);
            this.gbConnecting.Controls.Add(this.tbLogin);
            this.gbConnecting.Name = "gbConnecting";
            this.gbConnecting.TabStop = false;
            // 
            // cbDefaultPassWord
            // 
            resources.ApplyResources(this.cbDefaultPassWord, "cbDefaultPassWord");
            this.cbDefaultPassWord.Name = "cbDefaultPassWord";
            this.cbDefaultPassWord.UseVisualStyleBackColor = true;
            this.cbDefaultPassWord.CheckedChanged += new System.EventHandler(this.cbDefaultPassWord_CheckedChanged);
            // 
            // cbAuthForAllDevice
            // 
            resources.ApplyResources(this.cbAuthForAllDevice, "cbAuthForAllDevice");
            this.cbAuthForAllDevice.Name = "cbAuthForAllDevice";
            this.cbAuthForAllDevice.UseVisualStyleBackColor = true;
            this.cbAuthForAllDevice.CheckedChanged += new System.EventHandler(this.cbAuthForAllDevice_CheckedChanged);
            // 
            // tbPassword
            // 
            resources.ApplyResources(this.tbPassword, "tbPassword");
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.UseSystemPasswordChar = true;
            this.tbPassword.TextChanged += new System.EventHandler(this.LPChanged);
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // tbLogin
            // 
            resources.ApplyResources(this.tbLogin, "tbLogin");
            this.tbLogin.Name = "tbLogin";
            this.tbLogin.TextChanged += new System.EventHandler(this.LPChanged);
            // 
            // SearchProgress
            // 
            resources.ApplyResources(this.SearchProgress, "SearchProgress");
            this.SearchProgress.Name = "SearchProgress";
            // 
            // tvDevices
            // 
            resources.ApplyResources(this.tvDevices, "tvDevices");
            this.tvDevices.CheckBoxes = true;
            this.tvDevices.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.tvDevices.FullRowSelect = true;
            this.tvDevices.ItemHeight = 22;
            this.tvDevices.Name = "tvDevices";
            this.tvDevices.ShowNodeToolTips = true;
            this.tvDevices.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvDevices_BeforeCheck);
            this.tvDevices.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvDevices_AfterCheck);
            this.tvDevices.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvDevices_BeforeExpand);
            this.tvDevices.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.tvDevices_DrawNode);
            this.tvDevices.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvDevices_BeforeSelect);
            this.tvDevices.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvDevices_MouseDown);
            // 
            // dgvHead
            // 
            resources.ApplyResources(this.dgvHead, "dgvHead");
            this.dgvHead.AllowUserToAddRows = false;
            this.dgvHead.AllowUserToDeleteRows = false;
            headerCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            headerCellStyle.BackColor = System.Drawing.SystemColors.Control;
            headerCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            headerCellStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            headerCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            headerCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            headerCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvHead.ColumnHeadersDefaultCellStyle = headerCellStyle;
            this.dgvHead.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvHead.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColCheck,
            this.ColName,
            this.ColIP,
            this.ColPort,
            this.ColModel});
            this.dgvHead.Name = "dgvHead";
            this.dgvHead.ReadOnly = true;
            this.dgvHead.RowHeadersVisible = false;
            this.dgvHead.Sorted += new System.EventHandler(this.dgvHead_Sorted);
            // 
            // ColCheck
            // 
            resources.ApplyResources(this.ColCheck, "ColCheck");
            this.ColCheck.Name = "ColCheck";
            this.ColCheck.ReadOnly = true;
            this.ColCheck.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ColCheck.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ColName
            // 
            resources.ApplyResources(this.ColName, "ColName");
            this.ColName.Name = "ColName";
            this.ColName.ReadOnly = true;
            // 
            // ColIP
            // 
            resources.ApplyResources(this.ColIP, "ColIP");
            this.ColIP.Name = "ColIP";
            this.ColIP.ReadOnly = true;
            // 
            // ColPort
            // 
            resources.ApplyResources(this.ColPort, "ColPort");
            this.ColPort.Name = "ColPort";
            this.ColPort.ReadOnly = true;
            // 
            // ColModel
            // 
            resources.ApplyResources(this.ColModel, "ColModel");
            this.ColModel.Name = "ColModel";
            this.ColModel.ReadOnly = true;
            // 
            // cbAllDevices
            // 
            resources.ApplyResources(this.cbAllDevices, "cbAllDevices");
            this.cbAllDevices.Name = "cbAllDevices";
            this.cbAllDevices.UseVisualStyleBackColor = true;
            this.cbAllDevices.CheckedChanged += new System.EventHandler(this.cbAllDevices_CheckedChanged);
            // 
            // SearchForm
            // 
            this.AcceptButton = this.btOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.Controls.Add(this.cbAllDevices);
            this.Controls.Add(this.dgvHead);
            this.Controls.Add(this.tvDevices);
            this.Controls.Add(this.SearchProgress);
            this.Controls.Add(this.gbConnecting);
            this.Controls.Add(this.lSearchStatus);
            this.Controls.Add(this.btSearch);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SearchForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.SearchForm_Load);
            this.gbConnecting.ResumeLayout(false);
            this.gbConnecting.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvHead)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btOk;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btSearch;
        private System.Windows.Forms.Label lSearchStatus;
        private System.Windows.Forms.GroupBox gbConnecting;
        private System.Windows.Forms.CheckBox cbAuthForAllDevice;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox tbLogin;
        private System.Windows.Forms.CheckBox cbDefaultPassWord;
        private System.Windows.Forms.ProgressBar SearchProgress;
        private VisualComponents.TreeViewFixedCheck tvDevices;
        private System.Windows.Forms.DataGridView dgvHead;
        private System.Windows.Forms.CheckBox cbAllDevices;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColCheck;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColIP;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColPort;
        private System.Windows.Forms.DataGridViewTextBoxColumn ColModel;
    }
}
