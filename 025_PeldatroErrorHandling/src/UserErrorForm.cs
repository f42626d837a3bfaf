/*
 * Builds a modal error window in code: a label docked at the top, a read-only, scrolling multiline
 * text box filling the middle, and a button row at the bottom. ShowDialog fills both texts and
 * then shows the window. The report button launches the default mail client with the support mail
 * from OEMResources and can be hidden through IsShowReportButton.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Peldatro.ErrorHandling
{
    /// <summary>
    /// Error window for the user: the short text on top, the exception chain below, and a button
    /// that opens a mail to support.
    /// </summary>
    public class UserErrorForm : Form
    {
        private Label lblCornerMessage = new Label { Dock = DockStyle.Top, Height = 48, Padding = new Padding(6) };
        private TextBox tbMessage = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };
        private FlowLayoutPanel pButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
        private Button btOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
        private Button btReport = new Button { Text = "Сообщить в поддержку", AutoSize = true };

        public UserErrorForm()
        {
            Text = Messages.HeaderError;
            Icon = OEMResources.Items.FormIcon;
            ClientSize = new Size(480, 300);
            StartPosition = FormStartPosition.CenterScreen;
            // The row flows right to left, so OK, which is added first, sits at the right edge and
            // the report button sits to its left.
            pButtons.Controls.Add(btOK);
            pButtons.Controls.Add(btReport);
            // The Fill text box is added first because docking is laid out from the last added
            // control backwards, so it gets only the space that the top label and the bottom row
            // leave.
            Controls.Add(tbMessage);
            Controls.Add(lblCornerMessage);
            Controls.Add(pButtons);
            // Enter and Escape both press OK, which closes the dialog with DialogResult.OK.
            AcceptButton = CancelButton = btOK;
            btReport.Click += (s, e) => Peldatro.Tools.LaunchDefaultMailClient(OEMResources.Items.SupportMail);
        }

        public bool IsShowReportButton
        {
            get { return btReport.Visible; }
            set { btReport.Visible = value; }
        }

        /// <summary>
        /// The texts are set before the window is shown, so the same form can be shown again with
        /// new content.
        /// </summary>
        public DialogResult ShowDialog(string cornerMessageText, string messageText, IWin32Window owner)
        {
            lblCornerMessage.Text = cornerMessageText;
            tbMessage.Text = messageText;
            return ShowDialog(owner);
        }
    }
}
