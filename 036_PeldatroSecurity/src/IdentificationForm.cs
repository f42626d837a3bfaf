/*
 * Lets the user edit the administrator and operator passwords in a modal dialog. The caller
 * presets administratorPassword and operatorPassword before showing it. Load copies them into the
 * boxes. OK writes the box contents back into the fields, so the caller reads them after
 * ShowDialog returns OK. Cancel leaves both fields unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Peldatro.Security
{
    /// <summary>
    /// Окно идентификации: пароли администратора и оператора (пустой пароль оператора - без авторизации оператора).
    /// </summary>
    internal class IdentificationForm : Form
    {
        /// <summary>
        /// These fields are both the input and the output of the dialog, and they start as empty
        /// strings so the Load handler can read their Length.
        /// </summary>
        internal string administratorPassword = "";
        internal string operatorPassword = "";

        private TextBox tbAdministrator;
        private TextBox tbOperator;
        private Button btOk;

        public IdentificationForm()
        {
            Text = Messages.IdentificationTitle;
            Icon = OEMResources.Items.FormIcon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(300, 105);

            Label lbAdministrator = new Label { Text = Messages.Administrator, Location = new Point(12, 15), AutoSize = true };
            Label lbOperator = new Label { Text = Messages.Operator, Location = new Point(12, 43), AutoSize = true };
            tbAdministrator = new TextBox { Location = new Point(120, 12), Size = new Size(168, 20), UseSystemPasswordChar = true };
            tbOperator = new TextBox { Location = new Point(120, 40), Size = new Size(168, 20), UseSystemPasswordChar = true };
            // Because the OK button carries DialogResult.OK, clicking it closes the dialog after
            // its Click handler has copied the passwords.
            btOk = new Button { Text = "OK", Location = new Point(132, 72), DialogResult = DialogResult.OK };
            Button btCancel = new Button { Text = "Cancel", Location = new Point(213, 72), DialogResult = DialogResult.Cancel };
            // OK stays disabled while the administrator box is empty, so the dialog cannot confirm
            // without an administrator password.
            tbAdministrator.TextChanged += delegate { btOk.Enabled = tbAdministrator.Text.Length != 0; };
            btOk.Click += delegate
            {
                administratorPassword = tbAdministrator.Text;
                operatorPassword = tbOperator.Text;
            };
            Load += delegate
            {
                tbAdministrator.Text = administratorPassword;
                tbOperator.Text = operatorPassword;
                // The Load handler applies the same rule to the preset value, because setting Text
                // to the same value may not raise TextChanged.
                btOk.Enabled = administratorPassword.Length != 0;
            };
            Controls.AddRange(new Control[] { lbAdministrator, lbOperator, tbAdministrator, tbOperator, btOk, btCancel });
            AcceptButton = btOk;
            CancelButton = btCancel;
        }
    }
}
