// Stands in for XCtrls.General.DataGridViewFilesControl (third-party grid, not served by any
// registry): the grid that hosts VisualComponents.DataGridViewFileControlCell and raises its
// file double-clicks.
using System.Windows.Forms;
using VisualComponents;

namespace XCtrls.General
{
    public class DataGridViewFilesControl : DataGridView
    {
        public event DataGridViewFileEventHandler FileDoubleClick;

        internal void OnFileDoubleClick(DataGridViewFileControlCell sender, DataGridViewFileEventArgs e)
        {
            DataGridViewFileEventHandler handler = FileDoubleClick;
            if (handler != null)
                handler(sender, e);
        }
    }
}
