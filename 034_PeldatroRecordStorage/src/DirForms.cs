/*
 * Dialogs that manage the list of recording folders. AddDirForm builds a fixed layout with a path
 * box, a browse button and optional login and password rows. The other path dialogs reuse it
 * through the protected constructor, passing a title and a starting path and leaving out the user
 * rows. Callers show a dialog and then read its properties, and a selection counts only after OK
 * with a non-blank path. DeleteDirForm and MergeDirsForm do their file work themselves before
 * closing and report failures through ExceptionManager.Publish.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.RecordStorage
{
    /// <summary>
    /// Диалог каталога записи: путь (с выбором) и пользователь с паролем для доступа к нему.
    /// </summary>
    internal class AddDirForm : Form
    {
        private TextBox tbPath = new TextBox();
        private TextBox tbLogin = new TextBox();
        private TextBox tbPassword = new TextBox { UseSystemPasswordChar = true };

        /// <summary>
        /// OK alone is not enough, because the path is trimmed and a path of only spaces gives
        /// false.
        /// </summary>
        public bool IsDirectorySelected { get { return DialogResult == DialogResult.OK && FullDirectoryPath.Length != 0; } }
        public string FullDirectoryPath { get { return tbPath.Text.Trim(); } }
        public string UserLogin { get { return tbLogin.Text; } }
        public string UserPassword { get { return tbPassword.Text; } }

        public AddDirForm() : this(Messages.AddDirTitle, "", true) { }

        protected AddDirForm(string title, string path, bool withUser)
        {
            Text = title;
            Icon = OEMResources.Items.FormIcon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            // The height is 130 with the user rows and 75 without, and OK and Cancel are placed at
            // the height minus 32 so they sit at the bottom in both layouts.
            ClientSize = new Size(400, withUser ? 130 : 75);
            tbPath.Text = path;

            Button btBrowse = new Button { Text = "...", Location = new Point(360, 11), Size = new Size(28, 22) };
            // The folder browser opens at the typed path, and cancelling it leaves the text
            // unchanged.
            btBrowse.Click += delegate
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = tbPath.Text })
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        tbPath.Text = dialog.SelectedPath;
            };
            Controls.Add(btBrowse);
            AddRow(Messages.Folder, tbPath, 12, 245);
            if (withUser)
            {
                AddRow(Messages.Login, tbLogin, 40, 275);
                AddRow(Messages.Password, tbPassword, 68, 275);
            }
            Button btOk = new Button { Text = "OK", Location = new Point(232, ClientSize.Height - 32), DialogResult = DialogResult.OK };
            Button btCancel = new Button { Text = "Cancel", Location = new Point(313, ClientSize.Height - 32), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { btOk, btCancel });
            AcceptButton = btOk;
            CancelButton = btCancel;
        }

        /// <summary>
        /// Labels sit at x 12, three pixels lower so they line up with the boxes at x 110; the path
        /// box is 245 wide, which leaves room for the browse button at 360.
        /// </summary>
        private void AddRow(string label, TextBox box, int y, int width)
        {
            box.Location = new Point(110, y);
            box.Size = new Size(width, 20);
            Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
            Controls.Add(box);
        }
    }

    /// <summary>
    /// Замена пути каталога записи.
    /// </summary>
    internal class ChangeDirForm : AddDirForm
    {
        private string oldPath;

        /// <summary>
        /// The trimmed path is compared with the old path as passed in. So "D:\Rec " after "D:\Rec"
        /// is no change, but a change of letter case counts as one.
        /// </summary>
        public bool IsDirectoryChanged { get { return IsDirectorySelected && FullDirectoryPath != oldPath; } }

        public ChangeDirForm(string path) : base(Messages.ChangeDirTitle, path, false)
        {
            oldPath = path;
        }
    }

    /// <summary>
    /// Подтверждение удаления каталогов из списка (Yes); по выбору удаляются и записи в них (каталоги дат).
    /// </summary>
    internal class DeleteDirForm : Form
    {
        private CheckBox cbDeleteFiles = new CheckBox { Text = Messages.DeleteRecordedFiles, Location = new Point(12, 120), AutoSize = true };
        /// <summary>
        /// These arrays are parallel and are read with the same index, so logins and passwords must
        /// be at least as long as folders.
        /// </summary>
        private string[] folders, logins, passwords;

        public bool IsDeletedFiles { get { return cbDeleteFiles.Checked; } }

        public DeleteDirForm(string[] folders, string[] logins, string[] passwords)
        {
            this.folders = folders;
            this.logins = logins;
            this.passwords = passwords;
            Text = Messages.DeleteDirTitle;
            Icon = OEMResources.Items.FormIcon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(400, 180);
            ListBox lbFolders = new ListBox { Location = new Point(12, 12), Size = new Size(376, 100) };
            lbFolders.Items.AddRange(folders);
            Button btYes = new Button { Text = "OK", Location = new Point(232, 148), DialogResult = DialogResult.Yes };
            Button btNo = new Button { Text = "Cancel", Location = new Point(313, 148), DialogResult = DialogResult.No };
            // Deletion runs in the Click handler before the Yes result closes the form, and only
            // when the check box is ticked; the caller gets Yes either way.
            btYes.Click += delegate { if (IsDeletedFiles) DeleteRecords(); };
            Controls.AddRange(new Control[] { lbFolders, cbDeleteFiles, btYes, btNo });
            AcceptButton = btYes;
            CancelButton = btNo;
        }

        private void DeleteRecords()
        {
            for (int i = 0; i < folders.Length; i++)
            {
                Impersonator identity = null;
                try
                {
                    // Impersonation is tried only when a password is given. If it fails, the error
                    // is ignored and deletion goes on under the current account.
                    if (!string.IsNullOrEmpty(passwords[i]))
                    {
                        try
                        {
                            identity = new Impersonator(logins[i], Environment.UserDomainName, passwords[i]);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    DateTime date;
                    // Only subfolders whose names parse as dates are deleted, together with their
                    // contents; other folders and loose files stay. A failure in one folder is
                    // published, and the next folder is still processed.
                    foreach (DirectoryInfo dir in new DirectoryInfo(folders[i]).GetDirectories())
                        if (DateTime.TryParse(dir.Name, out date))
                            dir.Delete(true);
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex);
                }
                finally
                {
                    // The impersonation is undone for each folder, so it never carries over to the
                    // next folder.
                    if (identity != null)
                        identity.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Объединение каталогов: записи выбранных каталогов переносятся в один; при ошибке перенос откатывается.
    /// </summary>
    internal class MergeDirsForm : AddDirForm
    {
        private string[] folders;

        public bool IsFolderSelected { get; private set; }
        public string FullPath { get { return FullDirectoryPath; } }

        /// <summary>
        /// The target path starts as the first folder, or empty when none is given.
        /// </summary>
        public MergeDirsForm(string[] folders) : base(Messages.MergeDirsTitle, folders.Length > 0 ? folders[0] : "", false)
        {
            this.folders = folders;
            FormClosing += MergeDirsForm_FormClosing;
        }

        /// <summary>
        /// This runs on every close, but it returns unless OK was pressed with a non-blank path, so
        /// Cancel copies nothing.
        /// </summary>
        private void MergeDirsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!IsDirectorySelected)
                return;
            HelpFilesOperationsClass files = new HelpFilesOperationsClass();
            Cursor = Cursors.WaitCursor;
            try
            {
                Directory.CreateDirectory(FullPath);
                foreach (string folder in folders)
                {
                    // Full paths are compared so that a source equal to the target is not copied
                    // into itself, even when written differently, such as with a relative path.
                    if (Path.GetFullPath(folder) != Path.GetFullPath(FullPath))
                        files.RecursiveCopy(folder, FullPath, true);
                }
                // This is set only after every copy has succeeded.
                IsFolderSelected = true;
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                try
                {
                    // Copies already made are undone, and a failure while undoing them is
                    // published as well.
                    files.CancelCopyOperations(true);
                }
                catch (Exception rollbackEx)
                {
                    ExceptionManager.Publish(rollbackEx);
                }
                // The form still closes after the error message, and IsFolderSelected stays false.
                MessageBox.Show(ex.Message, Messages.HeaderError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
    }

    /// <summary>
    /// Список устройств каталога и число их каналов.
    /// </summary>
    internal class ChannelsList : Form
    {
        public ChannelsList(DataTable devices)
        {
            Text = Messages.ChannelsListTitle;
            Icon = OEMResources.Items.FormIcon;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 250);
            // The grid fills the form and is read-only, with no new-row line and with its columns
            // stretched to the width.
            Controls.Add(new DataGridView
            {
                Dock = DockStyle.Fill,
                DataSource = devices,
                ReadOnly = true,
                AllowUserToAddRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            });
        }
    }
}
