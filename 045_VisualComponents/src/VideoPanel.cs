using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VisualComponents
{
    /// <summary>
    /// Panel a player renders into. It frames the picture (the alarm frame outside the plain one)
    /// and writes a status text in the middle and another along the bottom edge.
    /// </summary>
    public class VideoPanel : Panel
    {
        private Color borderColor = Color.Gray;
        private int borderWidth;
        private Color alarmBorderColor = Color.Red;
        private int alarmBorderWidth;
        private string status = "";
        private string bottomStatusText = "";

        public VideoPanel()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        [Category("Appearance")]
        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; Redraw(); }
        }

        [Category("Appearance")]
        public int BorderWidth
        {
            get { return borderWidth; }
            set { borderWidth = value; Redraw(); }
        }

        [Category("Appearance")]
        public Color AlarmBorderColor
        {
            get { return alarmBorderColor; }
            set { alarmBorderColor = value; Redraw(); }
        }

        [Category("Appearance")]
        public int AlarmBorderWidth
        {
            get { return alarmBorderWidth; }
            set { alarmBorderWidth = value; Redraw(); }
        }

        /// <summary>
        /// Text shown in the middle of the panel; players set it from their own threads.
        /// </summary>
        public string statusText
        {
            get { return status; }
            set { status = value ?? ""; Redraw(); }
        }

        public string BottomStatusText
        {
            get { return bottomStatusText; }
            set { bottomStatusText = value ?? ""; Redraw(); }
        }

        private void Redraw()
        {
            if (!IsHandleCreated)
                return;
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(Invalidate));
            else
                Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle rect = ClientRectangle;
            DrawFrame(e.Graphics, ref rect, alarmBorderColor, alarmBorderWidth);
            DrawFrame(e.Graphics, ref rect, borderColor, borderWidth);
            if (status.Length > 0)
                TextRenderer.DrawText(e.Graphics, status, Font, rect, ForeColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            if (bottomStatusText.Length > 0)
                TextRenderer.DrawText(e.Graphics, bottomStatusText, Font, rect, ForeColor,
                    TextFormatFlags.Left | TextFormatFlags.Bottom | TextFormatFlags.EndEllipsis);
        }

        private static void DrawFrame(Graphics g, ref Rectangle rect, Color color, int width)
        {
            if (width <= 0)
                return;
            using (Pen pen = new Pen(color, width))
            {
                pen.Alignment = System.Drawing.Drawing2D.PenAlignment.Inset;
                g.DrawRectangle(pen, rect);
            }
            rect.Inflate(-width, -width);
        }
    }
}
