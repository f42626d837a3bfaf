// Stands in for XCtrls.BitmapButton (third-party owner-drawn bitmap button, not served by any
// registry). It is also the base of VisualComponents.BitmapButtonEx, BitmapButtonExState and
// PressableBitmapButton.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using VisualComponents;

namespace XCtrls
{
    public class BitmapButton : Button
    {
        protected BtnState btnState = BtnState.Normal;
        protected bool _OffsetPressedContent = true;
        private bool capturingMouse;
        private Image grayFor, grayImage;

        [Category("Appearance")] public bool BackgroundDisplayed { get; set; } = true;
        [Category("Appearance")] public bool BorderDisplayed { get; set; } = true;
        [Category("Appearance")] public Color BorderColor { get; set; } = Color.DimGray;
        [Category("Appearance")] public bool FocusRectangleEnabled { get; set; } = true;
        [Category("Appearance")] public Color ImageBorderColor { get; set; } = Color.Transparent;
        [Category("Appearance")] public bool ImageBorderEnabled { get; set; }
        [Category("Appearance")] public bool ImageDropShadow { get; set; } = true;
        [Category("Appearance")] public Image ImageFocused { get; set; }
        [Category("Appearance")] public Image ImageInactive { get; set; }
        [Category("Appearance")] public Image ImageMouseOver { get; set; }
        [Category("Appearance")] public Image ImageNormal { get; set; }
        [Category("Appearance")] public Image ImagePressed { get; set; }
        [Category("Appearance")] public Color InnerBorderColor { get; set; } = Color.LightGray;
        [Category("Appearance")] public Color InnerBorderColor_Focus { get; set; } = Color.LightBlue;
        [Category("Appearance")] public Color InnerBorderColor_MouseOver { get; set; } = Color.Gold;
        [Category("Appearance")] public bool StretchImage { get; set; }
        [Category("Appearance")] public bool TextDropShadow { get; set; } = true;

        [Category("Appearance")]
        public bool OffsetPressedContent
        {
            get { return _OffsetPressedContent; }
            set { _OffsetPressedContent = value; }
        }

        /// <summary>
        /// True between a left press on the button and its release.
        /// </summary>
        [Browsable(false)]
        protected bool CapturingMouse
        {
            get { return capturingMouse; }
        }

        public BitmapButton()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
        }

        #region Images
        protected virtual Image GetImageNormal()
        {
            return ImageNormal;
        }

        protected virtual Image GetImageMouseOver()
        {
            return ImageMouseOver ?? GetImageNormal();
        }

        protected virtual Image GetImagePressed()
        {
            return ImagePressed ?? GetImageMouseOver();
        }

        /// <summary>
        /// Without ImageInactive a grey copy of the normal image is made, once per normal image.
        /// </summary>
        protected virtual Image GetImageInactive()
        {
            if (ImageInactive != null)
                return ImageInactive;
            Image normal = GetImageNormal();
            if (normal == null)
                return null;
            if (grayFor != normal)
            {
                grayImage = ConvertToGrayscale(new Bitmap(normal));
                grayFor = normal;
            }
            return grayImage;
        }

        protected Image GetCurrentImage(BtnState state)
        {
            switch (state)
            {
                case BtnState.Inactive: return GetImageInactive();
                case BtnState.MouseOver: return GetImageMouseOver();
                case BtnState.Pushed: return GetImagePressed();
                default: return (Focused && ImageFocused != null) ? ImageFocused : GetImageNormal();
            }
        }

        public virtual Bitmap ConvertToGrayscale(Bitmap source)
        {
            Bitmap gray = new Bitmap(source.Width, source.Height);
            for (int y = 0; y < source.Height; y++)
                for (int x = 0; x < source.Width; x++)
                {
                    Color c = source.GetPixel(x, y);
                    int avg = (int)(c.R * 0.3 + c.G * 0.59 + c.B * 0.11);
                    gray.SetPixel(x, y, Color.FromArgb(c.A, avg, avg, avg));
                }
            return gray;
        }
        #endregion

        #region Geometry
        /// <summary>
        /// Mixes percent of c2 into c1: 0 gives c1, 100 gives c2.
        /// </summary>
        protected static Color Blend(Color c1, Color c2, int percent)
        {
            return Color.FromArgb(
                c1.A + (c2.A - c1.A) * percent / 100,
                c1.R + (c2.R - c1.R) * percent / 100,
                c1.G + (c2.G - c1.G) * percent / 100,
                c1.B + (c2.B - c1.B) * percent / 100);
        }

        /// <summary>
        /// Closed outline of the rectangle with its corners cut by one pixel, for DrawLines.
        /// </summary>
        protected Point[] border_Get(int left, int top, int right, int bottom)
        {
            return new Point[] {
                new Point(left + 1, top), new Point(right - 1, top), new Point(right, top + 1),
                new Point(right, bottom - 1), new Point(right - 1, bottom), new Point(left + 1, bottom),
                new Point(left, bottom - 1), new Point(left, top + 1), new Point(left + 1, top) };
        }

        /// <summary>
        /// Moves every point of an outline from border_Get inwards by step pixels.
        /// </summary>
        protected void border_Contract(int step, ref Point[] points)
        {
            int left = int.MaxValue, right = int.MinValue, top = int.MaxValue, bottom = int.MinValue;
            foreach (Point p in points)
            {
                left = Math.Min(left, p.X); right = Math.Max(right, p.X);
                top = Math.Min(top, p.Y); bottom = Math.Max(bottom, p.Y);
            }
            for (int i = 0; i < points.Length; i++)
            {
                points[i].X += points[i].X <= left + 1 ? step : (points[i].X >= right - 1 ? -step : 0);
                points[i].Y += points[i].Y <= top + 1 ? step : (points[i].Y >= bottom - 1 ? -step : 0);
            }
        }

        protected SizeF txt_Size(Graphics g, string text, Font font)
        {
            return g.MeasureString(text, font);
        }

        /// <summary>
        /// Top-left corner of a width x height box placed in rect by the alignment.
        /// </summary>
        protected Point Calculate_LeftEdgeTopEdge(ContentAlignment align, Rectangle rect, int width, int height)
        {
            int x = rect.Left, y = rect.Top;
            if ((align & (ContentAlignment.TopCenter | ContentAlignment.MiddleCenter | ContentAlignment.BottomCenter)) != 0)
                x = rect.Left + (rect.Width - width) / 2;
            else if ((align & (ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight)) != 0)
                x = rect.Right - width;
            if ((align & (ContentAlignment.MiddleLeft | ContentAlignment.MiddleCenter | ContentAlignment.MiddleRight)) != 0)
                y = rect.Top + (rect.Height - height) / 2;
            else if ((align & (ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight)) != 0)
                y = rect.Bottom - height;
            return new Point(x, y);
        }

        protected Rectangle GetTextDestinationRect()
        {
            return Rectangle.Inflate(ClientRectangle, -4, -4);
        }

        /// <summary>
        /// A stretched image fills the button inside its borders; otherwise it keeps its size and
        /// is placed by ImageAlign.
        /// </summary>
        protected Rectangle GetImageDestinationRect()
        {
            Rectangle rect = Rectangle.Inflate(ClientRectangle, -3, -3);
            Image img = GetCurrentImage(btnState);
            if (StretchImage || img == null)
                return rect;
            return new Rectangle(Calculate_LeftEdgeTopEdge(ImageAlign, rect, img.Width, img.Height), img.Size);
        }
        #endregion

        #region Painting
        protected override void OnPaint(PaintEventArgs e)
        {
            paint_Background(e);
            paint_Image(e);
            paint_Text(e);
            paint_Border(e);
            paint_InnerBorder(e);
            if (FocusRectangleEnabled && Focused && ShowFocusCues)
                ControlPaint.DrawFocusRectangle(e.Graphics, Rectangle.Inflate(ClientRectangle, -4, -4));
        }

        protected virtual void paint_Background(PaintEventArgs e)
        {
            if (!BackgroundDisplayed || (btnState != BtnState.MouseOver && btnState != BtnState.Pushed))
                return;
            Rectangle rect = ClientRectangle;
            if (rect.Width <= 0 || rect.Height <= 0)
                return;
            Color top = Blend(BackColor, Color.White, btnState == BtnState.Pushed ? 10 : 30);
            using (LinearGradientBrush brush = new LinearGradientBrush(rect, top, BackColor, LinearGradientMode.Vertical))
                e.Graphics.FillRectangle(brush, rect);
        }

        protected virtual void paint_Border(PaintEventArgs e)
        {
            if (!BorderDisplayed)
                return;
            using (Pen pen = new Pen(BorderColor))
                e.Graphics.DrawLines(pen, border_Get(0, 0, Width - 1, Height - 1));
        }

        protected virtual void paint_InnerBorder(PaintEventArgs e)
        {
            Color c;
            switch (btnState)
            {
                case BtnState.Inactive: c = Color.Gray; break;
                case BtnState.MouseOver: c = InnerBorderColor_MouseOver; break;
                case BtnState.Pushed: c = Blend(InnerBorderColor_Focus, Color.Black, 10); break;
                default: c = Focused ? InnerBorderColor_Focus : InnerBorderColor; break;
            }
            Point[] points = border_Get(0, 0, Width - 1, Height - 1);
            border_Contract(1, ref points);
            using (Pen pen = new Pen(c))
                e.Graphics.DrawLines(pen, points);
        }

        protected virtual void paint_Text(PaintEventArgs e)
        {
            if (string.IsNullOrEmpty(Text))
                return;
            Rectangle rect = GetTextDestinationRect();
            if (btnState == BtnState.Pushed && OffsetPressedContent)
                rect.Offset(0, 1);
            SizeF size = txt_Size(e.Graphics, Text, Font);
            Point p = Calculate_LeftEdgeTopEdge(TextAlign, rect, (int)size.Width, (int)size.Height);
            if (btnState == BtnState.Inactive)
            {
                e.Graphics.DrawString(Text, Font, Brushes.White, p.X + 1, p.Y + 1);
                e.Graphics.DrawString(Text, Font, Brushes.DimGray, p.X, p.Y);
                return;
            }
            if (TextDropShadow)
                using (Brush shadow = new SolidBrush(Color.FromArgb(50, Color.Black)))
                    e.Graphics.DrawString(Text, Font, shadow, p.X + 1, p.Y + 1);
            using (Brush brush = new SolidBrush(ForeColor))
                e.Graphics.DrawString(Text, Font, brush, p.X, p.Y);
        }

        protected virtual void paint_Image(PaintEventArgs e)
        {
            Image img = GetCurrentImage(btnState);
            if (img == null)
                return;
            Rectangle rect = GetImageDestinationRect();
            if (btnState == BtnState.Pushed && _OffsetPressedContent)
                rect.Offset(0, 2);
            e.Graphics.DrawImage(img, rect, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
            paint_ImageBorder(e.Graphics, rect);
        }

        protected void paint_ImageBorder(Graphics g, Rectangle rect)
        {
            if (ImageDropShadow)
                using (Pen pen = new Pen(Color.FromArgb(60, Color.Black)))
                {
                    g.DrawLine(pen, rect.Right, rect.Top + 1, rect.Right, rect.Bottom);
                    g.DrawLine(pen, rect.Left + 1, rect.Bottom, rect.Right, rect.Bottom);
                }
            if (ImageBorderEnabled)
                using (Pen pen = new Pen(ImageBorderColor))
                    g.DrawRectangle(pen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
        }
        #endregion

        #region State
        protected virtual void BeforeMouseDown(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            capturingMouse = true;
            btnState = BtnState.Pushed;
            Invalidate();
        }

        protected virtual void BeforeMouseUp(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            capturingMouse = false;
            btnState = ClientRectangle.Contains(e.Location) ? BtnState.MouseOver : BtnState.Normal;
            Invalidate();
        }

        protected virtual void BeforeMouseMove(MouseEventArgs e)
        {
            BtnState state = capturingMouse
                ? (ClientRectangle.Contains(e.Location) ? BtnState.Pushed : BtnState.Normal)
                : BtnState.MouseOver;
            if (state != btnState)
            {
                btnState = state;
                Invalidate();
            }
        }

        protected virtual void BeforeMouseLeave(EventArgs e)
        {
            if (capturingMouse)
                return;
            btnState = BtnState.Normal;
            Invalidate();
        }

        protected virtual void BeforeEnabledChanged(EventArgs e)
        {
            btnState = Enabled ? BtnState.Normal : BtnState.Inactive;
            Invalidate();
        }

        protected virtual void BeforeLostFocus(EventArgs e)
        {
            capturingMouse = false;
            btnState = BtnState.Normal;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            BeforeMouseDown(e);
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            BeforeMouseUp(e);
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            BeforeMouseMove(e);
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            BeforeMouseLeave(e);
            base.OnMouseLeave(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            BeforeEnabledChanged(e);
            base.OnEnabledChanged(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            BeforeLostFocus(e);
            base.OnLostFocus(e);
        }
        #endregion
    }
}
