using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using VisualComponents.Properties;

namespace VisualComponents.DialogForms
{
    /// <summary>
    /// Asks for a new password twice. Only characters matching validCharPattern can be typed, and a
    /// password of 7 characters or fewer shows the weak-password warning. NewPassword stays the
    /// current password unless the change is confirmed.
    /// </summary>
    public class ChangePasswordForm : Form
    {
        private readonly Regex validChar;
        private readonly TextBox tbNewPassword = new TextBox();
        private readonly TextBox tbConfirmNewPassword = new TextBox();
        private readonly Label lblPasswordWarning = new Label();
        private readonly Button bttnOk = new Button();

        public string NewPassword { get; private set; }

        public ChangePasswordForm(string currentPassword, string validCharPattern, int passwordMaxLength)
        {
            NewPassword = currentPassword;
            validChar = new Regex(validCharPattern);
            Text = Strings.ChangePasswordForm_Text;
            Icon = OEMResources.Items.FormIcon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(330, 170);
            ToolTip toolTip = new ToolTip();

            Label lblPasswordRule = new Label { Text = Strings.lblPasswordRuleText_Text, Location = new Point(10, 8), Size = new Size(310, 30) };
            Label lblNewPassword = new Label { Text = Strings.lblNewPassword_Text, Location = new Point(10, 45), AutoSize = true };
            Label lblConfirmNewPassword = new Label { Text = Strings.lblConfirmNewPassword_Text, Location = new Point(10, 75), AutoSize = true };
            foreach (TextBox box in new[] { tbNewPassword, tbConfirmNewPassword })
            {
                box.PasswordChar = '*';
                box.MaxLength = passwordMaxLength;
                box.Size = new Size(170, 20);
                box.KeyPress += PasswordBox_KeyPress;
                box.TextChanged += PasswordBox_TextChanged;
            }
            tbNewPassword.Location = new Point(150, 42);
            tbConfirmNewPassword.Location = new Point(150, 72);
            toolTip.SetToolTip(tbConfirmNewPassword, Strings.lblConfirmNewPassword_Message);
            lblPasswordWarning.Text = Strings.lblPasswordWarning_Text;
            lblPasswordWarning.ForeColor = Color.DarkRed;
            lblPasswordWarning.Location = new Point(10, 100);
            lblPasswordWarning.Size = new Size(310, 30);
            lblPasswordWarning.Visible = false;
            bttnOk.Text = Strings.bttnOk_Text;
            bttnOk.Location = new Point(245, 138);
            bttnOk.Enabled = false;
            bttnOk.Click += bttnOk_Click;
            toolTip.SetToolTip(bttnOk, Strings.bttnOk_Message);
            AcceptButton = bttnOk;
            Controls.AddRange(new Control[] { lblPasswordRule, lblNewPassword, tbNewPassword, lblConfirmNewPassword, tbConfirmNewPassword, lblPasswordWarning, bttnOk });
        }

        private void PasswordBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !validChar.IsMatch(e.KeyChar.ToString()))
                e.Handled = true;
        }

        private void PasswordBox_TextChanged(object sender, EventArgs e)
        {
            lblPasswordWarning.Visible = tbNewPassword.TextLength > 0 && tbNewPassword.TextLength <= 7;
            bttnOk.Enabled = tbNewPassword.TextLength > 0 && tbNewPassword.Text == tbConfirmNewPassword.Text;
        }

        private void bttnOk_Click(object sender, EventArgs e)
        {
            NewPassword = tbNewPassword.Text;
            DialogResult = DialogResult.OK;
        }
    }
}
