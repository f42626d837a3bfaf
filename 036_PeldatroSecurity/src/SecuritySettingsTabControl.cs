/*
 * Settings tab that shows each UserFunctions right as a checkbox row. It lets the administrator
 * turn security on or off, change user, select all rights and toggle monopoly mode. Every edit
 * goes through SecuritySettings.SetRight or ForMonoWork.Save and is persisted at once with
 * SecuritySettings.Save. The grid's row index equals the enum value. The first two rows, the
 * main-form minimize and exit rights, are hidden and driven by the monopoly checkbox instead of by
 * the user. AddUserToLable enables or disables the controls after each role or security change.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using Peldatro.ApplicationEnviroment;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.Security
{ 
    /// <summary>
    /// Представляет элемент управления закладки "Параметры безопасности"  
    /// диалогового окна параметров программы.
    /// </summary>
    public class SecuritySettingsTabControl : UserControl
    {
        /// <summary>
        /// Column index of the checkbox column; the caption column is index 1.
        /// </summary>
        const int cbItems = 0;

        /// <summary>
        /// Set when the user cancels turning security off, so the Click handler that follows
        /// CheckedChanged does not open the identification dialog.
        /// </summary>
        private bool isCanceled = false;
        private bool isLoadComplete = false;

        private IContainer components;
        private CheckBox cbSecurity;
        private Button btChangeUser;
        private DataGridView dgViewFunctions;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
        private TextBox tbUser;
        private Label lableRole;
        private CheckBox cbMono;
        private CheckBox cbSelect;
        private DataGridViewCheckBoxColumn clmnValue;
        private DataGridViewTextBoxColumn clmnValueName;

        public SecuritySettingsTabControl()
        {            
            InitializeComponent();
        }


        /// <summary>
        /// A CheckBox raises CheckedChanged before Click, so this runs first. Unchecking while
        /// security is on asks for confirmation: OK disables security and clears the passwords
        /// through Restore. Cancel rechecks the box, which re-enters this handler with Checked
        /// true, where it does nothing.
        /// </summary>
        private void cbSecurity_CheckedChanged(object sender, EventArgs e)
        {
            if (!cbSecurity.Checked &&
                SecuritySettings.IsEnable)
            {
                DialogResult result = MessageBox.Show(Messages.SequreCheck,
                                                      Messages.Warning,
                                                      MessageBoxButtons.OKCancel,
                                                      MessageBoxIcon.Exclamation);

                if (result == DialogResult.OK)
                {
                    SecuritySettings.IsEnable = false;
                    SecuritySettings.Restore();
                    isCanceled = false;
                    return;
                }
                cbSecurity.Checked = true;
                isCanceled = true;

            }                               
        }

        private void cbSecurity_Click(object sender, EventArgs e)
        {
            // Checking the box, as opposed to reverting a cancel, runs identification, and the box
            // stays checked only if that dialog returns OK.
            if (cbSecurity.Checked && !isCanceled)
            {
                cbSecurity.Checked = SecuritySettings.Identification();
            }      
            AddUserToLable();           
        }

        private void SecuritySettingsControl_Load(object sender, EventArgs e)
        {
            try
            {
                // Assigning IsEnable raises CheckedChanged, but the handler prompts only when the
                // box goes unchecked while security is on, which this assignment cannot cause.
                cbSecurity.Checked = SecuritySettings.IsEnable;
                AddFunctionsToGrid();
                AddUserToLable();
                // cbMono.Text is a format string whose placeholder receives the trademark text.
                cbMono.Text = String.Format(cbMono.Text, OEMResources.Items.TradeMark);
                isLoadComplete = true;
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Заполняет grid.
        /// </summary>
        private void AddFunctionsToGrid()
        {
            ResourceManager resourceManager = new ResourceManager("Peldatro.Security.Messages", typeof(Messages).Assembly);

            int functionCount = Enum.GetValues(typeof(UserFunctions)).Length;
            int checkedFunctionsCount = 0;
            // One row per enum value, so row index i holds UserFunctions value i; the casts in the
            // click handlers depend on this.
            dgViewFunctions.Rows.Add(functionCount);              

            foreach (UserFunctions function in Enum.GetValues(typeof(UserFunctions)))
            {   
                // GetRight applies the shell-mode override and writes "False" for unset rights,
                // which the Save below persists.
                bool value = SecuritySettings.GetRight(function);
                string str = resourceManager.GetString(function.ToString(),
                                                       ApplicationEnviroment.ApplicationEnviroment.AppCulture);
                if (value) { checkedFunctionsCount++; }  

                dgViewFunctions[cbItems, (int)function].Value = value;                
                dgViewFunctions[1, (int)function].Value = str;
            }

            bool isMonopoly = ForMonoWork.Get();
            // Changing cbMono.Checked here also runs cbMono_CheckedChanged, which saves the
            // monopoly flag again and resets the first two rows.
            cbMono.Checked = isMonopoly; 
            bool state = !isMonopoly;            

            // Rows 0 and 1 get the inverse of the monopoly flag, so with monopoly on, minimizing
            // and exiting the main form are denied.
            SetMonopolParameters(state);

            SecuritySettings.Save();

            // remove non-security functions from the list
            dgViewFunctions.Rows[0].Visible = false;
            // These two rows are set only through SetMonopolParameters, so they are hidden from
            // direct editing.
            dgViewFunctions.Rows[1].Visible = false;
            // In shell mode GetRight forces this right off, so the row is hidden.
            dgViewFunctions.Rows[(int)UserFunctions.IsEnableMinPlayer].Visible = !SecuritySettings.IsShellMode;

            // The count was taken before SetMonopolParameters changed rows 0 and 1. For example,
            // all 17 rights stored true gives 17 == 17 and checks the box, which raises
            // cbSelect_CheckedChanged and rewrites every row.
            cbSelect.Checked = (checkedFunctionsCount == functionCount);
        }

        private void AddUserToLable()
        {
         
            // With security off only cbSecurity stays usable, so it can be switched on. The
            // Operator branch locks the editing controls but leaves btChangeUser as it was.
            if (SecuritySettings.IsEnable)
            {
                if (SecuritySettings.CurrentRole == UserRole.Administrator)
                {
                    tbUser.Text = Messages.Administrator;
                    dgViewFunctions.Enabled = true;
                    cbSecurity.Enabled = true;
                    cbMono.Enabled = true;
                    cbSelect.Enabled = true;
                    btChangeUser.Enabled = true;
                }
                else
                {
                    tbUser.Text = Messages.Operator;
                    dgViewFunctions.Enabled = false;
                    cbSecurity.Enabled = false;
                    cbMono.Enabled = false;
                    cbSelect.Enabled = false;
                }
            }
            else 
            { 
                tbUser.Text = Messages.Administrator;
                btChangeUser.Enabled = false;
                dgViewFunctions.Enabled = false;
                cbMono.Enabled = false;
                cbSelect.Enabled = false;
            }
        }

        private void btChangeUser_Click(object sender, EventArgs e)
        {
            // проверка авторизации - если она прошла успешно, 
            // то сменилась роль пользователя, функция существует
            if (SecuritySettings.Authentication())
            {
                // After a successful login the role may have changed, so control states and
                // monopoly restrictions are recomputed.
                AddUserToLable();
                ForMonoWork.CheckMonopolyWorking();
            }
        }

        private void dgViewFunctions_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Toggles only when the left click lands on the checkbox glyph, taken as X 4..16
                // and Y 5..15 pixels within the cell. A click at (10, 10) toggles; one at (20, 10)
                // does nothing.
                bool mouserCkickOnCheckBox = 
                    e.X > 3 && e.X < 17 && e.Y > 4 && e.Y < 16;

                // RowIndex >= 0 excludes the header row, which reports -1.
                if (mouserCkickOnCheckBox &&
                    e.ColumnIndex == cbItems && e.RowIndex >= 0)
                {
                    DataGridView dataGridView = (DataGridView)sender;                

                    DataGridViewCell dataGridViewCell =
                         dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
                    UserFunctions function = (UserFunctions)e.RowIndex;

                    // The new value is the inverse of the cell's current value; SetRight writes it
                    // to the store and the cell together.
                    bool value = !(bool)dataGridViewCell.Value;

                    SetRight(function, value, dataGridViewCell);
                   
                    SecuritySettings.Save();
                }
            }
        }

        private void cbSelect_CheckedChanged(object sender, EventArgs e)
        {
            // Applies the select-all state to every row, hidden ones included;
            // SetMonopolParameters then puts rows 0 and 1 back to the inverse of the monopoly
            // flag.
            foreach (DataGridViewRow gridRow in dgViewFunctions.Rows)
            {
                DataGridViewCell cell = dgViewFunctions[cbItems, gridRow.Index];
                bool value = cbSelect.Checked;
                UserFunctions function = (UserFunctions)gridRow.Index;
                SetRight(function, value, cell);
            }
            SetMonopolParameters(!cbMono.Checked);
            SecuritySettings.Save();
        }

        /// <summary>
        /// Keeps the stored right and the displayed cell in step.
        /// </summary>
        private static void SetRight(UserFunctions function,
                                     bool value, 
                                     DataGridViewCell cell)
        {
            SecuritySettings.SetRight(function, value);
            cell.Value = value;
        }

        private void cbMono_CheckedChanged(object sender, EventArgs e)
        {             
            // The monopoly flag lives under its own settings key; the two main-form rights are
            // then set to its inverse and the rights table is saved.
            bool isMonopolyEnable = cbMono.Checked;
            ForMonoWork.Save(isMonopolyEnable);            
            bool state = !isMonopolyEnable;
            
            SetMonopolParameters(state);
            
            SecuritySettings.Save();
        }

        private void SetMonopolParameters(bool state)
        {            
            // Row indexes 0 and 1 are the enum values of IsEnableMinMainForm and
            // IsEnableExitMainForm.
            int rowIndex1 = 0;
            int rowIndex2 = 1;            
            SetRight(UserFunctions.IsEnableMinMainForm, state, dgViewFunctions[cbItems, rowIndex1]);
            SetRight(UserFunctions.IsEnableExitMainForm, state, dgViewFunctions[cbItems, rowIndex2]);            
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The order in Columns.AddRange puts clmnValue at index cbItems and clmnValueName at index
        /// 1, matching the indexes written in AddFunctionsToGrid.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SecuritySettingsTabControl));
            this.cbSecurity = new CheckBox();
            this.btChangeUser = new Button();
            this.dgViewFunctions = new DataGridView();
            this.clmnValue = new DataGridViewCheckBoxColumn();
            this.clmnValueName = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
            this.dataGridViewCheckBoxColumn1 = new DataGridViewCheckBoxColumn();
            this.tbUser = new TextBox();
            this.lableRole = new Label();
            this.cbMono = new CheckBox();
            this.cbSelect = new CheckBox();
            ((ISupportInitialize)this.dgViewFunctions).BeginInit();
            this.SuspendLayout();

            resources.ApplyResources(this.cbSecurity, "cbSecurity");
            this.cbSecurity.Name = "cbSecurity";
            this.cbSecurity.UseVisualStyleBackColor = true;
            this.cbSecurity.CheckedChanged += new EventHandler(this.cbSecurity_CheckedChanged);
            this.cbSecurity.Click += new EventHandler(this.cbSecurity_Click);

            resources.ApplyResources(this.btChangeUser, "btChangeUser");
            this.btChangeUser.Name = "btChangeUser";
            this.btChangeUser.UseVisualStyleBackColor = true;
            this.btChangeUser.Click += new EventHandler(this.btChangeUser_Click);

            resources.ApplyResources(this.dgViewFunctions, "dgViewFunctions");
            this.dgViewFunctions.AllowUserToAddRows = false;
            this.dgViewFunctions.AllowUserToDeleteRows = false;
            this.dgViewFunctions.AllowUserToResizeColumns = false;
            this.dgViewFunctions.AllowUserToResizeRows = false;
            this.dgViewFunctions.BackgroundColor = Color.White;
            this.dgViewFunctions.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgViewFunctions.Columns.AddRange(new DataGridViewColumn[] { this.clmnValue, this.clmnValueName });
            this.dgViewFunctions.Name = "dgViewFunctions";
            this.dgViewFunctions.RowHeadersVisible = false;
            this.dgViewFunctions.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgViewFunctions.CellMouseClick += new DataGridViewCellMouseEventHandler(this.dgViewFunctions_CellMouseClick);

            resources.ApplyResources(this.clmnValue, "clmnValue");
            this.clmnValue.Name = "clmnValue";

            resources.ApplyResources(this.clmnValueName, "clmnValueName");
            this.clmnValueName.Name = "clmnValueName";
            this.clmnValueName.ReadOnly = true;
            this.clmnValueName.Resizable = DataGridViewTriState.False;
            this.clmnValueName.SortMode = DataGridViewColumnSortMode.NotSortable;

            resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Resizable = DataGridViewTriState.False;

            resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Resizable = DataGridViewTriState.False;

            resources.ApplyResources(this.dataGridViewCheckBoxColumn1, "dataGridViewCheckBoxColumn1");
            this.dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";
            this.dataGridViewCheckBoxColumn1.ThreeState = true;

            resources.ApplyResources(this.tbUser, "tbUser");
            this.tbUser.Name = "tbUser";

            resources.ApplyResources(this.lableRole, "lableRole");
            this.lableRole.Name = "lableRole";

            resources.ApplyResources(this.cbMono, "cbMono");
            this.cbMono.Name = "cbMono";
            this.cbMono.UseVisualStyleBackColor = true;
            this.cbMono.CheckedChanged += new EventHandler(this.cbMono_CheckedChanged);

            resources.ApplyResources(this.cbSelect, "cbSelect");
            this.cbSelect.Name = "cbSelect";
            this.cbSelect.UseVisualStyleBackColor = true;
            this.cbSelect.CheckedChanged += new EventHandler(this.cbSelect_CheckedChanged);

            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.cbSelect);
            this.Controls.Add(this.cbMono);
            this.Controls.Add(this.lableRole);
            this.Controls.Add(this.tbUser);
            this.Controls.Add(this.dgViewFunctions);
            this.Controls.Add(this.btChangeUser);
            this.Controls.Add(this.cbSecurity);
            this.Name = "SecuritySettingsTabControl";
            this.Load += new EventHandler(this.SecuritySettingsControl_Load);
            ((ISupportInitialize)this.dgViewFunctions).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
