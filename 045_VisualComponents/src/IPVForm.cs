using System.Windows.Forms;

namespace VisualComponents
{
    /// <summary>
    /// Base of the product's own windows (LogViewer, SetPreSet).
    /// </summary>
    public class IPVForm : Form
    {
    }
}
