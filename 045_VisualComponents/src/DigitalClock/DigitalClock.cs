using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace DigitalClock

{
    /// <summary>
    /// Zeitanzeigeart
    /// </summary>
    public enum DisplayMode { OnlyDate, OnlyTime, TimeWithDate }
    /// <summary>
    /// Wo soll der Anzeigeindikator angebracht werden
    /// </summary>
    internal enum IndicatorPosition { Top, Bottom, Middle, LeftTop, RightTop, LeftBottom, RightBottom }

}
