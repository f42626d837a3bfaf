/*
 * Lists the layout styles a numeric up-down control can be fixed to.
 */
using System.Windows.Forms;

namespace VisualComponents
{
    public enum NumericUpDownFixedType
    { 
        Standart,
        WideAndTall,
        FixedUpButton,
        LikeWindows
    }
}
