/*
 * Declares a handler receiving the sender, an assumed rectangle and drag event data.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VisualComponents
{
    public delegate void MovedHandler(Object sender, Rectangle assumedRectangle, DragEventArgs e);
}
