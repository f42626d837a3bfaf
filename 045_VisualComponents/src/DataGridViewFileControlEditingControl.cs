/*
 * Declares the handler signature for file events raised by a file grid cell.
 */
using System.Security.Permissions;
using System.Windows.Forms;
using XCtrls.General;

namespace VisualComponents
{
    public delegate void DataGridViewFileEventHandler(DataGridViewFileControlCell sender, DataGridViewFileEventArgs e);
}
