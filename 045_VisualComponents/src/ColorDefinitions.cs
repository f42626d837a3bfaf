/*
 * Names the color slots: background, border, selection, and a default entry.
 */
using System.Drawing.Design;
using System.Windows.Forms;
using XCtrls;

namespace VisualComponents
{
    public enum ColorDefinitions
    {
        BackGround,
        Border,
        Selection,
        Default
    }
}
