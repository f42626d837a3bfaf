using System.Windows.Forms;
using VisualComponents;

namespace Peldatro.FilePlayer
{
    /// <summary>
    /// MessageBox.Show in the look of the product: a CoolMessageForm shown as a dialog.
    /// </summary>
    public static class CoolMessageBox
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (CoolMessageForm form = new CoolMessageForm(caption, text, buttons, icon))
            {
                return form.ShowDialog(owner);
            }
        }
    }
}
