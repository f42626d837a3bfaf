using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace DigitalClock

{
    /// <summary>
    /// Zeitanzeigeart
    /// </summary>
    public enum DisplayMode { OnlyDate, OnlyTime, TimeWithDate }

}
