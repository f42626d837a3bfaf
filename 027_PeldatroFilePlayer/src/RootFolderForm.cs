/*
 * Dialog that keeps a list of recording root folders in a one-column DataTable, adds folders
 * through a folder browser and removes the selected one. The list box is bound to that table, so
 * every row change shows at once. The caller fills or reads the table through RootFoldersDataSet
 * around ShowDialog.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Peldatro.FilePlayer
{
    /// <summary>
    /// Список корневых папок записи (таблица "RootFolders", столбец "folder"): добавление и удаление.
    /// </summary>
    public class RootFolderForm : Form
    {
        private readonly DataSet rootFoldersDataSet = new DataSet("RootFoldersDataSet");
        private readonly ListBox lbFolders = new ListBox();

        public DataSet RootFoldersDataSet
        {
            get { return rootFoldersDataSet; }
        }

        public RootFolderForm()
        {
            // The column is created without a type, so it holds strings.
            rootFoldersDataSet.Tables.Add("RootFolders").Columns.Add("folder");

            Text = "Папки записи";
            ClientSize = new Size(420, 230);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;

            lbFolders.SetBounds(8, 8, 310, 214);
            lbFolders.DataSource = rootFoldersDataSet.Tables["RootFolders"];
            lbFolders.DisplayMember = "folder";

            Button btnAdd = new Button { Text = "Добавить", Bounds = new Rectangle(326, 8, 86, 24) };
            btnAdd.Click += delegate
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    // The chosen path becomes a new row, and the same folder can be added twice.
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        rootFoldersDataSet.Tables["RootFolders"].Rows.Add(dialog.SelectedPath);
                }
            };
            Button btnRemove = new Button { Text = "Удалить", Bounds = new Rectangle(326, 38, 86, 24) };
            btnRemove.Click += delegate
            {
                // SelectedIndex is -1 when nothing is selected. Otherwise it equals the row's
                // index in the table, because the bound view has no sort.
                if (lbFolders.SelectedIndex >= 0)
                    rootFoldersDataSet.Tables["RootFolders"].Rows.RemoveAt(lbFolders.SelectedIndex);
            };
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(326, 168, 86, 24) };
            Button btnCancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(326, 198, 86, 24) };
            AcceptButton = btnOK;
            CancelButton = btnCancel;

            Controls.AddRange(new Control[] { lbFolders, btnAdd, btnRemove, btnOK, btnCancel });
        }
    }
}
