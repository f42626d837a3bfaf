using System.Windows.Forms;

namespace VisualComponents
{
    /// <summary>
    /// TreeView whose check boxes stay in step with AfterCheck: the native control flips a box on
    /// a double-click without raising BeforeCheck/AfterCheck, so that double-click is dropped.
    /// </summary>
    public class TreeViewFixedCheck : TreeView
    {
        private const int WM_LBUTTONDBLCLK = 0x203;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LBUTTONDBLCLK && CheckBoxes)
            {
                long lParam = m.LParam.ToInt64();
                TreeViewHitTestInfo info = HitTest((short)(lParam & 0xFFFF), (short)((lParam >> 16) & 0xFFFF));
                if (info.Location == TreeViewHitTestLocations.StateImage)
                {
                    m.Result = System.IntPtr.Zero;
                    return;
                }
            }
            base.WndProc(ref m);
        }
    }
}
