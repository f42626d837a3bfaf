/*
 * Modal dialog that edits one text value: the caller sets ChangeName, shows the form and reads
 * ChangeName back when the result is OK.
 */
using System.Drawing;
using System.Windows.Forms;
using OEMResources;

namespace EvbeVex
{
    /// <summary>
    /// Asks for a camera's new name (MainController.tsRenameDevice_Click).
    /// </summary>
    public class Rename : Form
    {
        /// <summary>
        /// Typing stops at 64 characters, but text assigned through ChangeName is not cut by this
        /// limit.
        /// </summary>
        private readonly TextBox tbName = new TextBox { Location = new Point(8, 8), Width = 284, MaxLength = 64 };

        public Rename()
        {
            Text = Items.PELVITIXName;
            Icon = Items.FormIcon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 72);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(136, 40) };
            Button cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(217, 40) };
            Controls.AddRange(new Control[] { tbName, ok, cancel });
            // Enter and Escape close the dialog through these buttons, and their DialogResult
            // values become the form's result.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string ChangeName
        {
            get { return tbName.Text; }
            set { tbName.Text = value; }
        }
    }
}
