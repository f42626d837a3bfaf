/*
 * Shows a modal password dialog and maps the entered password to a user role. The password is
 * checked first against the administrator key and then against the operator key, both read from
 * SecuritySettings. A match sets SecuritySettings.CurrentRole and closes the dialog with OK. A
 * wrong password keeps the dialog open for another try.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Peldatro.Security
{
    /// <summary>
    /// Окно авторизации: введённый пароль выбирает роль пользователя.
    /// </summary>
    internal class AuthenticationForm : Form
    {
        private TextBox tbPassword;

        public AuthenticationForm()
        {
            Text = Messages.AuthenticationTitle;
            Icon = OEMResources.Items.FormIcon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(280, 80);

            Label label = new Label { Text = Messages.Password, Location = new Point(12, 15), AutoSize = true };
            tbPassword = new TextBox { Location = new Point(100, 12), Size = new Size(168, 20), UseSystemPasswordChar = true };
            // The OK button has no DialogResult, so the dialog stays open until btOk_Click sets
            // one on a match.
            Button btOk = new Button { Text = "OK", Location = new Point(112, 45) };
            Button btCancel = new Button { Text = "Cancel", Location = new Point(193, 45), DialogResult = DialogResult.Cancel };
            btOk.Click += btOk_Click;
            Controls.AddRange(new Control[] { label, tbPassword, btOk, btCancel });
            AcceptButton = btOk;
            CancelButton = btCancel;
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            // Без пароля оператора (ключ пуст) оператор входит с пустым паролем.
            if (tbPassword.Text == SecuritySettings.GetKey(SecuritySettings.administratorKey))
                SecuritySettings.CurrentRole = UserRole.Administrator;
            else if (tbPassword.Text == SecuritySettings.GetKey(SecuritySettings.operatorKey))
                SecuritySettings.CurrentRole = UserRole.Operator;
            else
            {
                MessageBox.Show(Messages.WrongPassword, Messages.Warning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // The text is selected so the next attempt replaces it. The dialog stays open
                // because DialogResult is left unset.
                tbPassword.SelectAll();
                return;
            }
            // Setting DialogResult closes the modal dialog, and ShowDialog returns OK only after a
            // role has been assigned.
            DialogResult = DialogResult.OK;
        }
    }
}
