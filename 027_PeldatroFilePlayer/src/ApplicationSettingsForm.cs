/*
 * Edits the application settings that a caller puts into the public fields before showing the form
 * and reads back after it closes with OK. Load copies those fields into the controls: the monitor
 * number is shown one-based, and the root-folder rows are copied into the form's own table. The
 * storage radio buttons choose the registration type, and their CheckedChanged handlers enable the
 * matching controls. Add, edit and remove work only on the local table and set
 * isDirectoriesSettingsChanged. Save checks the input, writes the fields back and copies the
 * folder rows to recordStorageSettings only when that flag is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.Sql;
using Peldatro.ApplicationEnviroment;
using System.Globalization;
using Peldatro.RecordStorage;
using DBManager;
using VideoSource;
using System.Data;

namespace Peldatro.FilePlayer
{
    public partial class ApplicationSettingsForm : Form
    {
        /// <summary>
        /// Null until RefreshDBServers enumerates SQL Server instances;
        /// registrSQLRadioButton_CheckedChanged reuses this list to refill the server combo box
        /// without enumerating again.
        /// </summary>
        private List<string> serverInstances;
        /// <summary>
        /// Set by AddFolder, RemoveFolder and EditRootFolder; btnSave_Click copies the local folder
        /// table back only when this is true and file-system registration is chosen.
        /// </summary>
        private bool isDirectoriesSettingsChanged;

        /// <summary>
        /// Zero-based, while the control is one-based with a range of 1 to 2, so only 0 and 1 can
        /// be shown; Load adds one, and Save subtracts one.
        /// </summary>
        public decimal monitorNumber;
        /// <summary>
        /// True checks the "select printer" radio button; false checks the "default printer" one.
        /// </summary>
        public bool printerSelect;
        public String captureFrameFolder = "";
        public bool isOsdOn = false;
        /// <summary>
        /// May be null before Load, which then creates a default instance; Save changes this same
        /// object rather than a new one.
        /// </summary>
        public RecordStorageSettings recordStorageSettings;

        /// <summary>
        /// Load checks the language radio button whose culture equals this; Save replaces it only
        /// when some language button is checked.
        /// </summary>
        public CultureInfo culture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.defaultLanguage;

        public ApplicationSettingsForm()
        {
            // Controls must exist before the OEM-dependent changes below touch them.
            InitializeComponent();

            if (OEMResources.Items.OemVersion != OEMResources.VersionItems.None)
            {
                tabControl.TabPages.Remove(aboutTabPage);
            }
            if(OEMResources.Items.OemVersion==OEMResources.VersionItems.Fenlatix)
            {
                txtBxDBName.Visible = false;
            }

            label9.Text = string.Format(label9.Text, OEMResources.Items.IPVisorCpyrightLable);

            developerMail.Text = OEMResources.Items.SupportMail;

            label20.Text = string.Format(label20.Text,OEMResources.Items.TradeMark);
        }
        /// <summary>
        /// Chains to the parameterless constructor first, so the OEM setup always runs; removing
        /// the storage tab also means dataBasePage_Enter can never fire.
        /// </summary>
        public ApplicationSettingsForm(bool isFixedDataSourceMode)
            :this()
        {
            if(isFixedDataSourceMode)
            {
                tabControl.TabPages.Remove(storageTabPage);
            }
        }

        private void ApplicationSettingsForm_Load(object sender, EventArgs e)
        {
            txtBxCaptureFrameFolder.Text = captureFrameFolder;
            // Example: a stored monitorNumber of 0 shows as 1; a value above 1 falls outside the
            // control's range, and the assignment throws.
            nUpDwMonitorNumber.Value = monitorNumber + 1;
            rbBtnPrinterDefault.Checked = !printerSelect;
            rbBtnPrinterSelect.Checked = printerSelect;

            // Later handlers such as btnSave_Click and dataBasePage_Enter dereference
            // recordStorageSettings without a check, so this guard must run before them.
            if (recordStorageSettings == null)
            {
                recordStorageSettings = new RecordStorageSettings();
            }

            txtBxDBName.Text = recordStorageSettings.DbName;
            txtBxDBLogin.Text = recordStorageSettings.DbLogin;
            txtBxDBPass.Text = recordStorageSettings.DbPass;
            cmbDBServer.Text = recordStorageSettings.DbServer;

            // ImportRow copies each row into the bound local table, so grid edits leave
            // DirectoriesSettings untouched until Save.
            foreach(DataRow folderRow in recordStorageSettings.DirectoriesSettings.Rows)
            {
                rootFoldersDataSet.Tables["RootFolders"].ImportRow(folderRow);
            }

            // Checking a radio button raises its CheckedChanged handler, which enables the
            // controls for that mode; for MySQL, that handler clears the server text set above and
            // refills it from RefreshDBServers.
            if (recordStorageSettings.FileRegistrationType == FileRegistrationType.SQLNativeRegistration)
            {
                registrSQLRadioButton.Checked = true;
            }
            else if (recordStorageSettings.FileRegistrationType == FileRegistrationType.MySQLRegistration)
            {
                rbMySQL.Checked = true;
            }
            else
            {
                registrFileSystemRadioButton.Checked = true;
            }

            // A disabled OSD button is left in whatever state it already has.
            if (rbOsdOn.Enabled)
            {
                rbOsdOn.Checked = isOsdOn;
            }
            if (rbOsdOff.Enabled)
            {
                rbOsdOff.Checked = !isOsdOn;
            }

            // left counts the buttons placed so far, so button i sits at i*135 pixels; the third
            // button starts at 270.
            int left = 0, width = 135;

            // Suspending layout while the buttons are added and moved avoids laying out the panel
            // again after each change.
            panel3.SuspendLayout();

            foreach (CultureInfo cult in Peldatro.ApplicationEnviroment.ApplicationEnviroment.supportedCultures)
            {
                RadioButton rbl = new RadioButton();

                rbl.Name = cult.Name;
                rbl.Text = cult.FormatNativeName();

                panel3.Controls.Add(rbl);

                rbl.Left = left * width;
                left++;
                rbl.Width = width;
                // All language buttons share panel3, so at most one stays checked; if no supported
                // culture equals culture, none is checked.
                rbl.Checked = cult.Equals(culture);
            }

            panel3.ResumeLayout();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // A server name is required for both database modes; the form stays open and nothing
            // is saved.
            if (cmbDBServer.Text == "" && !registrFileSystemRadioButton.Checked)
            {
                MessageBox.Show(Messages.EmptyValueForbidden, 
                                "", 
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Error);
                return;
            }
            
            captureFrameFolder = txtBxCaptureFrameFolder.Text;
            // Converts back to zero-based: a shown value of 2 is stored as 1.
            monitorNumber = nUpDwMonitorNumber.Value - 1;
            printerSelect = rbBtnPrinterSelect.Checked;
            // The settings object is flagged as changed only if a connection field differs; the
            // flag is only ever set to true here, never cleared.
            if (recordStorageSettings.DbServer != cmbDBServer.Text ||
                recordStorageSettings.DbLogin != txtBxDBLogin.Text ||
                recordStorageSettings.DbPass != txtBxDBPass.Text ||
                recordStorageSettings.DbName != txtBxDBName.Text)
            {
                recordStorageSettings.IsRegFilesSettingsChanged = true;

                recordStorageSettings.DbServer = cmbDBServer.Text;
                recordStorageSettings.DbLogin = txtBxDBLogin.Text;
                recordStorageSettings.DbPass = txtBxDBPass.Text;
                recordStorageSettings.DbName = txtBxDBName.Text;
            }

            // With neither database button checked, file-system registration is chosen.
            recordStorageSettings.FileRegistrationType = registrSQLRadioButton.Checked ? FileRegistrationType.SQLNativeRegistration :
                                                            rbMySQL.Checked ? FileRegistrationType.MySQLRegistration : FileRegistrationType.FileSystemRegistration;

            if(registrFileSystemRadioButton.Checked && isDirectoriesSettingsChanged)
            {
                // Clearing and then importing every local row replaces the whole folder set, so
                // removals carry over too.
                recordStorageSettings.DirectoriesSettings.Clear();
                foreach (DataRow folderRow in rootFoldersDataSet.Tables["RootFolders"].Rows)
                {
                    recordStorageSettings.DirectoriesSettings.ImportRow(folderRow);
                }

                recordStorageSettings.IsRegFilesSettingsChanged = true;
            }

            isOsdOn = rbOsdOn.Checked;

            // Each control in panel3 is cast to RadioButton, which holds because Load adds only
            // radio buttons there; if none is checked, culture keeps its old value.
            foreach (RadioButton rb in panel3.Controls)
            {
                if(rb.Checked)
                {
                    // The button's Name was set to the culture name in Load, so this rebuilds that
                    // culture.
                    culture = new CultureInfo(rb.Name);
                }
            }            

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Because CancelButton is btnCancel, pressing Esc also runs this handler, so the caller
        /// sees Abort rather than the Cancel set on the button.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Abort;
            this.Close();
        }

        private void btnCaptureFolderSelect_Click(object sender, EventArgs e)
        {
            // The dialog opens at the folder currently typed; the text box changes only on OK with
            // a different path.
            captureFrameFolderBrowserDialog.SelectedPath = txtBxCaptureFrameFolder.Text;

            if (captureFrameFolderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                if (txtBxCaptureFrameFolder.Text != captureFrameFolderBrowserDialog.SelectedPath)
                {
                    txtBxCaptureFrameFolder.Text = captureFrameFolderBrowserDialog.SelectedPath;
                }
            }
        }

        private void btnRefreshDBServers_Click(object sender, EventArgs e)
        {
            RefreshDBServers();
        }

        /// <summary>
        /// For MySQL, the list holds only the default instance name. Otherwise, serverInstances is
        /// rebuilt from SqlDataSourceEnumerator. The wait cursor is saved and restored around this
        /// work.
        /// </summary>
        private void RefreshDBServers()
        {
            Cursor tCur=this.Cursor;
            this.Cursor = Cursors.WaitCursor;

            cmbDBServer.Items.Clear();

            if (rbMySQL.Checked)
            {
                cmbDBServer.Items.Add(RecordSettingsConstants.MySQLServerInstanceDefaultName);
            }
            else
            {
                serverInstances = new List<string>();

                foreach (DataRow dataRow in SqlDataSourceEnumerator.Instance.GetDataSources().Rows)
                {
                    // A DBNull or empty InstanceName means a default instance, given by server
                    // name alone.
                    string instanceName = dataRow["InstanceName"] != DBNull.Value &&
                                                !string.IsNullOrEmpty((string)dataRow["InstanceName"])
                                                ? (string)dataRow["InstanceName"]
                                                : string.Empty;

                    // Example: ServerName "PC1" with InstanceName "SQLEXPRESS" gives
                    // "PC1\SQLEXPRESS"; with no instance name, it gives "PC1".
                    string serverInstance = (string)dataRow["ServerName"] + (instanceName != string.Empty ? "\\" + instanceName : String.Empty);

                    serverInstances.Add(serverInstance);

                    cmbDBServer.Items.Add(serverInstance);
                }
            }
            this.Cursor = tCur;

            // Items.Clear left nothing selected, so the first listed server becomes the combo box
            // text, replacing what was typed.
            if ((cmbDBServer.SelectedIndex == -1) && (cmbDBServer.Items.Count > 0))
            {
                cmbDBServer.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Fills the server list lazily on the first visit to the storage tab in a database mode; a
        /// saved server name is just added, and the network is not enumerated.
        /// </summary>
        private void dataBasePage_Enter(object sender, EventArgs e)
        {
            if (cmbDBServer.Items.Count == 0 && !registrFileSystemRadioButton.Checked)
            {
                if (recordStorageSettings.DbServer.Trim().Length > 0)
                {
                    cmbDBServer.Items.Add(recordStorageSettings.DbServer);
                    return;
                }

                RefreshDBServers();
            }
        }

        private void registrFileSystemRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;

            // The grid and Add follow the file-system button; Remove and Edit also need at least
            // one folder row.
            rootFolderList.Enabled = btnAdd.Enabled = radioButton.Checked;

            btnRemove.Enabled = btnEdit.Enabled = radioButton.Checked && rootFoldersDataSet.Tables["RootFolders"].Rows.Count > 0;
            
        }

        private void registrSQLRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;

            // The database name is left out here because the SQL branch below fixes it and
            // disables the box.
            cmbDBServer.Enabled = txtBxDBLogin.Enabled =
            txtBxDBPass.Enabled =
            btnRefreshDBServers.Enabled = radioButton.Checked;

            if (radioButton.Checked)
            {
                if (String.IsNullOrEmpty(txtBxDBName.Text))
                {
                    txtBxDBName.Text = RecordSettingsConstants.SQLDBName;
                }
                txtBxDBName.Enabled = false;

                // Empty login and password boxes get default values; values already typed are
                // kept.
                if (string.IsNullOrEmpty(txtBxDBLogin.Text))
                {
                    txtBxDBLogin.Text = "sa";
                }
                if (string.IsNullOrEmpty(txtBxDBPass.Text))
                {
                    txtBxDBPass.Text = "YOUR_DB_PASSWORD";
                }

                // Reuses the last enumeration, if any, and selects its first entry.
                if ((serverInstances != null) && (serverInstances.Count > 0))
                {
                    cmbDBServer.Items.AddRange(serverInstances.ToArray());
                    cmbDBServer.SelectedIndex = 0;
                }

            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            AddFolder();
        }

        /// <summary>
        /// Shows the folder dialog and ignores empty names. A name already in the grid, compared
        /// ignoring case, only selects the existing row; for example, "D:\Rec" matches "d:\rec".
        /// Otherwise, a new row is added with Folder as its autoclear type and a limit of 0.
        /// </summary>
        private void AddFolder()
        {
            RootFolderDescriptionForm form = new RootFolderDescriptionForm();

            if (form.ShowDialog(this) == DialogResult.OK && form.FolderName.Trim().Length > 0)
            {
                DataGridViewRow isExistingRow = null;
                foreach (DataGridViewRow row in rootFolderList.Rows)
                {
                    if ((((string)(row.Cells["dir"].Value)).ToLower() == form.FolderName.ToLower()))
                    {
                        isExistingRow = row;
                        break;
                    }
                }

                if (isExistingRow != null)
                {
                    isExistingRow.Selected = true;
                    return;
                }

                // Values follow the column order dir, dir_login, dir_pass, auto_clear_type,
                // auto_clear_parameter.
                rootFoldersDataSet.Tables["RootFolders"].Rows.Add(form.FolderName,
                    form.Username,
                    form.Password,
                    AutoCleanType.Folder,
                    0);

                // The new row is taken to be the last grid row, since rows added to the bound
                // table appear at its end.
                rootFolderList.Rows[rootFolderList.Rows.Count - 1].Selected = true;
                isDirectoriesSettingsChanged = true;

                // Remove and Edit become enabled once the table has a row.
                btnRemove.Enabled = btnEdit.Enabled = rootFoldersDataSet.Tables["RootFolders"].Rows.Count > 0;
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            RemoveFolder();
        }

        /// <summary>
        /// After a Yes answer, removes the first table row whose folder equals the selected one,
        /// compared with case.
        /// </summary>
        private void RemoveFolder()
        {
            if (rootFolderList.SelectedRows.Count > 0)
            {
                if(MessageBox.Show(Messages.RemoveFolderQuestion, 
                                    Messages.FolderRemoveConfirmation,
                                    MessageBoxButtons.YesNo, 
                                    MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    string removeFolderName = (string)rootFolderList.SelectedRows[0].Cells["dir"].Value;

                    foreach (DataRow dataRow in rootFoldersDataSet.Tables["RootFolders"].Rows)
                    {
                        // Reading a field of a row marked Deleted throws, so such rows are
                        // skipped; the break stops the loop right after the collection changes.
                        if (dataRow.RowState != DataRowState.Deleted && (string)dataRow["dir"] == removeFolderName)
                        {
                            dataRow.Delete();
                            isDirectoriesSettingsChanged = true;
                            break;
                        }
                    }

                    // AcceptChanges drops deleted rows from the table, so the row count below and
                    // the grid both show the removal.
                    rootFoldersDataSet.AcceptChanges();

                    btnRemove.Enabled = btnEdit.Enabled = rootFoldersDataSet.Tables["RootFolders"].Rows.Count > 0;
                }
            }
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            if (rootFolderList.SelectedRows.Count > 0)
            {
                // Cells are looked up by the grid column Names dir, dirLogin and dirPassword, not
                // by the table column names.
                EditRootFolder((string)rootFolderList.SelectedRows[0].Cells["dir"].Value,
                                (string)rootFolderList.SelectedRows[0].Cells["dirLogin"].Value,
                                (string)rootFolderList.SelectedRows[0].Cells["dirPassword"].Value);
            }
        }

        /// <summary>
        /// Changes a folder by deleting its row and adding a new one. The old row goes first so
        /// that a rename differing only in case, or a new login or password, is not caught by the
        /// duplicate check as a match with itself.
        /// </summary>
        private void EditRootFolder(string editFolder, string username, string password)
        {
            RootFolderDescriptionForm form = new RootFolderDescriptionForm();

            form.FolderName = editFolder;
            form.Username = username;
            form.Password = password;

            // Goes on only for a non-empty name when the name (ignoring case), login or password
            // differs from the old one.
            if (form.ShowDialog(this) == DialogResult.OK && form.FolderName.Trim().Length > 0 &&
                (form.FolderName.Trim().ToLower() != editFolder.ToLower() || form.Username != username || form.Password != password))
            {
                foreach (DataRow dataRow in rootFoldersDataSet.Tables["RootFolders"].Rows)
                {
                    if (dataRow.RowState != DataRowState.Deleted && (string)dataRow["dir"] == editFolder)
                    {
                        dataRow.Delete();
                        isDirectoriesSettingsChanged = true;
                        break;
                    }
                }

                rootFoldersDataSet.AcceptChanges();

                DataGridViewRow isExistingRow = null;
                foreach (DataGridViewRow row in rootFolderList.Rows)
                {
                    if ((((string)(row.Cells["dir"].Value)).ToLower() == form.FolderName.ToLower()))
                    {
                        isExistingRow = row;
                        break;
                    }
                }

                if (isExistingRow != null)
                {
                    isExistingRow.Selected = true;
                    return;
                }

                // Only three values are given, so auto_clear_type stays DBNull and
                // auto_clear_parameter takes its default of 0.
                rootFoldersDataSet.Tables["RootFolders"].Rows.Add(form.FolderName,
                    form.Username,
                    form.Password);

                rootFolderList.Rows[rootFolderList.Rows.Count - 1].Selected = true;
                isDirectoriesSettingsChanged = true;
            }
        }

        private void rbMySQL_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;

            // Unlike SQL mode, MySQL mode lets the user edit the database name.
            cmbDBServer.Enabled = txtBxDBLogin.Enabled = 
                txtBxDBPass.Enabled =
                txtBxDBName.Enabled=
                btnRefreshDBServers.Enabled = radioButton.Checked;
            
            // Runs on both check and uncheck, so leaving or entering MySQL mode always drops the
            // server list and the typed server.
            cmbDBServer.Items.Clear();
            cmbDBServer.Text = "";
            
            if (radioButton.Checked)
            {
                RefreshDBServers();
            }
        }

        private void developerMail_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The link text was set to the OEM support address in the constructor.
            Tools.LaunchDefaultMailClient(developerMail.Text);
        }
    }
}
