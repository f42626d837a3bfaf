/*
 * Dialog that edits one recording folder together with the user name and password used to reach
 * it. The three properties read and write the text boxes directly, so a caller sets them before
 * ShowDialog and reads them back after an OK result. The folder box can also be filled from a
 * folder browser, and the form itself checks or saves nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Peldatro.FilePlayer
{
    /// <summary>
    /// Папка записи с учётной записью для доступа к ней.
    /// </summary>
    public class RootFolderDescriptionForm : Form
    {
        private readonly TextBox txtFolder = new TextBox();
        private readonly TextBox txtUsername = new TextBox();
        /// <summary>
        /// The password is shown masked, but the Password property still returns the plain text.
        /// </summary>
        private readonly TextBox txtPassword = new TextBox { UseSystemPasswordChar = true };

        public string FolderName
        {
            get { return txtFolder.Text; }
            set { txtFolder.Text = value; }
        }

        public string Username
        {
            get { return txtUsername.Text; }
            set { txtUsername.Text = value; }
        }

        public string Password
        {
            get { return txtPassword.Text; }
            set { txtPassword.Text = value; }
        }

        public RootFolderDescriptionForm()
        {
            Text = "Папка записи";
            ClientSize = new Size(420, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;

            // Boxes are placed 30 px apart starting at y 8, with their labels 3 px lower. The
            // folder box is 296 px wide and ends at 376, which leaves room for the browse button
            // at 382; the other boxes are 332 px wide and end at 412, 8 px from the edge.
            string[] labels = { "Папка", "Логин", "Пароль" };
            TextBox[] boxes = { txtFolder, txtUsername, txtPassword };
            for (int i = 0; i < boxes.Length; i++)
            {
                Controls.Add(new Label { Text = labels[i], Bounds = new Rectangle(8, 11 + i * 30, 70, 20) });
                boxes[i].SetBounds(80, 8 + i * 30, i == 0 ? 296 : 332, 20);
                Controls.Add(boxes[i]);
            }

            Button btnBrowse = new Button { Text = "...", Bounds = new Rectangle(382, 7, 30, 22) };
            btnBrowse.Click += delegate
            {
                // The browser opens at the folder already typed, and Cancel leaves the text as it
                // was.
                using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = txtFolder.Text })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        txtFolder.Text = dialog.SelectedPath;
                }
            };
            // Buttons with a DialogResult close the modal dialog with that result, and
            // AcceptButton and CancelButton tie them to Enter and Esc.
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(232, 100, 86, 24) };
            Button btnCancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(326, 100, 86, 24) };
            AcceptButton = btnOK;
            CancelButton = btnCancel;

            Controls.AddRange(new Control[] { btnBrowse, btnOK, btnCancel });
        }
    }
}
