/*
 * Builds a small dialog whose button runs a two-pass reconciliation between database records and
 * the files found in the recording folders, then shows the counts. The click handler hooks a
 * static folder-progress event so the label names each folder as it is scanned, and always unhooks
 * it afterwards. The static Synchronize first walks the database rows, collecting paths that still
 * exist and deleting the rest. It then walks the disk listing and registers every file the first
 * pass did not collect. Errors are published and shown in the label, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace Peldatro.RecordStorage
{
    /// <summary>
    /// Синхронизация регистрации файлов в БД с файлами в каталогах записи: файлы без записи в БД
    /// регистрируются, записи без файла удаляются. БД меняется только при changeSqlData.
    /// </summary>
    internal class SynchronizationForm : Form
    {
        private DBManager.DBManager dbManager;
        private string[] folders, userNames, passwords;
        private Label lbState = new Label { Location = new Point(12, 12), Size = new Size(376, 60) };

        public SynchronizationForm(DBManager.DBManager dbManager, string[] folders, string[] userNames, string[] passwords, bool changeSqlData)
        {
            this.dbManager = dbManager;
            this.folders = folders;
            this.userNames = userNames;
            this.passwords = passwords;
            Text = Messages.SynchronizationTitle;
            Icon = OEMResources.Items.FormIcon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(400, 115);
            // Without change permission or a database manager the dialog can only display its
            // state and never synchronize.
            Button btSync = new Button { Text = Messages.Synchronize, Location = new Point(200, 80), Size = new Size(107, 23), Enabled = changeSqlData && dbManager != null };
            Button btClose = new Button { Text = "OK", Location = new Point(313, 80), DialogResult = DialogResult.OK };
            btSync.Click += btSync_Click;
            Controls.AddRange(new Control[] { lbState, btSync, btClose });
            CancelButton = btClose;
        }

        private void ShowFolder(string folder)
        {
            lbState.Text = folder;
            // The whole run happens on the UI thread, so pumping messages here is what lets the
            // label repaint between folders.
            Application.DoEvents();
        }

        private void btSync_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            SQL_FS_HelpClass.onCurrentFolderSelect += ShowFolder;
            try
            {
                int added, removed;
                Synchronize(dbManager, folders, userNames, passwords, out added, out removed);
                lbState.Text = string.Format(Messages.SynchronizationDone, added, removed);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                lbState.Text = ex.Message;
            }
            finally
            {
                // Unhooking in finally stops the static event from holding this form and updating
                // its label after a failure or after the dialog closes.
                SQL_FS_HelpClass.onCurrentFolderSelect -= ShowFolder;
                Cursor = Cursors.Default;
            }
        }

        internal static void Synchronize(DBManager.DBManager dbManager, string[] folders, string[] userNames, string[] passwords, out int added, out int removed)
        {
            added = removed = 0;
            // Paths compare ignoring case, so a disk path spelled in a different case than the
            // stored one still counts as registered and is not added twice.
            HashSet<string> registered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            DataTable records = SQL_FS_HelpClass.GetFilesListFromSQL(dbManager);
            foreach (DataRow row in records.Rows)
            {
                string fileName = Path.Combine(row["DESTINATION"].ToString(), row["FILENAME"].ToString());
                // Rows outside every requested folder are skipped: they are neither deleted nor
                // put in the set.
                if (!Array.Exists(folders, folder => fileName.StartsWith(folder, StringComparison.OrdinalIgnoreCase)))
                    continue;
                if (File.Exists(fileName))
                    registered.Add(fileName);
                else
                {
                    SQL_FS_HelpClass.DeleteFileFromSQL(dbManager, fileName);
                    removed++;
                }
            }
            // folder names of the files are "<n>-CAM<n>", n counted from 1
            foreach (DataRow row in SQL_FS_HelpClass.GetFilesListFromFS(folders, userNames, passwords).Rows)
            {
                string fileName = Path.Combine(row["DESTINATION"].ToString(), row["FILENAME"].ToString());
                // This relies on the first pass having filled the set; reversing the passes would
                // re-add every file already in the database.
                if (registered.Contains(fileName))
                    continue;
                // CHANNEL is counted from one, so a file under CAM3 is stored with channel 2.
                SQL_FS_HelpClass.AddFileToSQL(dbManager, fileName, (RecordType)Convert.ToInt32(row["MOTIONDETECTION"]),
                    row["DEVICEIP"].ToString(), Convert.ToInt32(row["CHANNEL"]) - 1);
                // a file on disk is a finished record: closed as the recorder closes it
                SQL_FS_HelpClass.UpdateSizeAndTimeFileFromSQL(dbManager, fileName);
                added++;
            }
        }
    }
}
