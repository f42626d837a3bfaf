using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace VideoSource
{
    /// <summary>
    /// Network share and ARP helpers. Shares are reached through the file system here, with the
    /// logon the process already has, and the system ARP table is left to the system, so
    /// connecting a share checks the folder (a local path needs no connection) and the ARP calls
    /// change nothing.
    /// </summary>
    public static class Win32NetApi
    {
        public static bool ConnectSharedFolder(string path, string userName, string password, string domain = "")
        {
            return !path.StartsWith(@"\\") || Directory.Exists(path);
        }

        public static void DisconnectSharedFolder(string path)
        {
        }

        public static void FlushARPTable(int interfaceIndex)
        {
        }

        public static void Add2ARPTable(string ip, byte[] macAddress)
        {
        }

        /// <summary>
        /// Asks the user for the login and password of the share; false when the user cancels.
        /// </summary>
        public static bool PromptForCredentials(string target, ref string userName, ref string password, IntPtr parent)
        {
            using (Form form = new Form())
            {
                TextBox user = new TextBox { Text = userName, Left = 10, Top = 50, Width = 260 };
                TextBox pass = new TextBox { Text = password, Left = 10, Top = 80, Width = 260, UseSystemPasswordChar = true };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 110, Top = 110 };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 195, Top = 110 };
                form.Text = Messages.MSG_PromptForWindowsCredentialsCaptionText;
                form.ClientSize = new Size(280, 145);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.Controls.AddRange(new Control[]
                {
                    new Label { Text = Messages.MSG_PromptForWindowsCredentialsMessageText + " " + target, Left = 10, Top = 5, Width = 260, Height = 40 },
                    user, pass, ok, cancel
                });
                if (form.ShowDialog(Control.FromHandle(parent)) != DialogResult.OK)
                    return false;
                userName = user.Text;
                password = pass.Text;
                return true;
            }
        }
    }
}
