/*
 * Defines the four states a button can be in, including inactive.
 */
using System.ComponentModel.Design;
using System.Windows.Forms;
using XCtrls;

namespace VisualComponents
{
    public enum BtnState
    {
        Inactive, Normal, MouseOver, Pushed
    }
}
