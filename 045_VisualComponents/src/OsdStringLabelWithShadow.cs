/*
 * Draws a text string as filled rectangles taken from OsdCharacter glyphs, with a second copy of
 * the same shape, moved half a pixel, painted in the background colour as a shadow. RefreshRegions
 * turns Text, the alignment and CharHeight into a GraphicsPath, then into textRegion and
 * shadowRegion. It sets the control's Region to their union, so the control covers only glyph and
 * shadow pixels. OnPaint fills the two regions with the brushes kept by the ForeColor and
 * BackColor setters, and lockRegionObj guards every region swap. Mouse presses, moves and releases
 * can be reposted to the parent window with coordinates converted into the parent's client space.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VisualComponents
{
    public class OsdStringLabelWithShadow : UserControl
    {
        GraphicsPath textPath = new GraphicsPath();
        GraphicsPath shadowPath = new GraphicsPath();
        /// <summary>
        /// Shared by RefreshRegions, OnPaint and Dispose, so painting does not read a region while
        /// it is being rebuilt or disposed.
        /// </summary>
        object lockRegionObj = new object();
        SolidBrush brush;
        SolidBrush shadowBrush;
        /// <summary>
        /// The initial MiddleLeft value bypasses the TextAlign setter, so a new label keeps a
        /// Middle value and Offset_Y takes its centring branch.
        /// </summary>
        ContentAlignment textAlign = ContentAlignment.MiddleLeft;
        Region textRegion;
        Region shadowRegion;
        bool sendParentMouseEvents = true;
        /// <summary>
        /// Glyph height passed to OsdCharacter.GetCharacter and used by Offset_Y; changing it
        /// rebuilds nothing until RefreshRegions runs.
        /// </summary>
        uint charHeight = 9;

        System.ComponentModel.IContainer components;
        #region Propertyes
        [System.ComponentModel.Category("Appearance")]
        [global::System.ComponentModel.RefreshProperties(global::System.ComponentModel.RefreshProperties.None)]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Тип выравнивания текста")]
        public ContentAlignment  TextAlign
        {
        	get {return textAlign;}
        	// Middle alignments are stored as their Top counterparts, so Offset_Y returns 0 for
        	// them afterwards. This setter does not rebuild the paths; that waits for the next
        	// Text change or RefreshRegions call.
        	set
        	{
                if (value == ContentAlignment.MiddleCenter)
                {
                    textAlign = ContentAlignment.TopCenter;
                }
                else if (value == ContentAlignment.MiddleLeft)
                {
                    textAlign = ContentAlignment.TopLeft;
                }
                else if (value == ContentAlignment.MiddleRight)
       	             {
                         textAlign = ContentAlignment.TopRight;
                     }
                 else
                     {
                         textAlign = value;
                     }
        	}
        }
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.RefreshPropertiesAttribute(global::System.ComponentModel.RefreshProperties.None)]
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Отправлять события мыши родительскому элементу")]
        public bool SendParentMouseEvents
        {
            get { return sendParentMouseEvents; }
            set { sendParentMouseEvents = value; }
        }
        /// <summary>
        /// размер символа в пикселях 
        /// </summary>
        public uint CharHeight 
        {
            get { return charHeight; }
            set { charHeight = value; }
        }
        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set
            {
                // The brush is replaced when the colour actually changes or no brush exists yet,
                // and the old brush is disposed first.
                if (this.ForeColor != value || this.brush == null)
                {
                    if (this.brush != null)
                    {
                        this.brush.Dispose();
                    }
                    this.brush = new SolidBrush(value);
                }
                base.ForeColor = value;
            }
        }
        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                if (this.BackColor != value || this.shadowBrush == null)
                {
                    if (this.shadowBrush != null)
                    {
                        this.shadowBrush.Dispose();
                    }
                    this.shadowBrush = new SolidBrush(value);
                }
                base.BackColor = value;
            }
        }
        /// <summary>
        /// Vertical pixel position passed to every glyph. With Height 11 and charHeight 9, top
        /// gives 0, bottom gives max(11-9-2,0)=0 and middle gives max(11-9,0)/2-1=0; with Height 21
        /// they give 0, 10 and 5.
        /// </summary>
        private int Offset_Y
        {
            get
            {
                if (textAlign == System.Drawing.ContentAlignment.TopLeft ||
                    textAlign == System.Drawing.ContentAlignment.TopCenter ||
                    textAlign == System.Drawing.ContentAlignment.TopRight)
                {
                    return 0;
                }
                else if (textAlign == System.Drawing.ContentAlignment.BottomLeft ||
                    textAlign == System.Drawing.ContentAlignment.BottomCenter ||
                    textAlign == System.Drawing.ContentAlignment.BottomRight)
                {
                    return Math.Max(this.Height - (int)charHeight-2,0);
                }
                // Reached only for Middle values, which only the field's initial value or the
                // four-argument constructor can leave in textAlign; when Height is not above
                // charHeight this yields -1.
                return Math.Max(this.Height - (int)charHeight, 0) / 2 - 1;
            }
        }
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // An unchanged string returns early, so no rebuild or repaint happens.
                if (base.Text == value)
                {
                    return;
                }
                base.Text = value;
                // The paths are rebuilt before Invalidate so the next OnPaint fills the new
                // regions.
                this.RefreshRegions();
                this.Invalidate();
            }
        }
        /// <summary>
        /// Public so callers can rebuild after changing TextAlign, CharHeight or Width, none of
        /// which triggers a rebuild itself.
        /// </summary>
        public void RefreshRegions()
        {
            textPath.Reset();
            shadowPath.Reset();

            // Left and centre alignments lay glyphs out left to right; right alignments go to the
            // else branch, which walks the string backwards from the right edge.
            if (textAlign != ContentAlignment.BottomRight && textAlign != ContentAlignment.MiddleRight && textAlign != ContentAlignment.TopRight)
            {
                int offset = 0;
                if (textAlign != ContentAlignment.BottomLeft && textAlign != ContentAlignment.MiddleLeft && textAlign != ContentAlignment.TopLeft)
                {
                    // Centred text: the glyph run is measured first, then placed from the middle.
                    int width = -1;
                    foreach (char textChar in this.Text)
                    {
                        OsdCharacter tmpChar = OsdCharacter.GetCharacter(textChar, 0, Offset_Y, (int)charHeight);
                        if (tmpChar != null)
                        {
                            width += tmpChar.Width + 1;
                        }
                    }
                    // The width sum starts at -1 so the trailing one-pixel gap is not counted. Two
                    // glyphs of width 5 give -1+6+6=11, and in a 51-pixel control the text starts
                    // at (51-11)/2=20.
                    offset = (this.Width - width) / 2;
                }
                // Each glyph is requested already placed at offset; characters for which
                // GetCharacter returns null are skipped and take no space.
                foreach (char textChar in this.Text)
                {
                    OsdCharacter tmpChar = OsdCharacter.GetCharacter(textChar,offset, Offset_Y, (int)charHeight);
                    if (tmpChar != null)
                    {
                        foreach (Rectangle rectangle in tmpChar.Rectangles)
                        {
                            textPath.AddRectangle(rectangle);
                        }
                        offset += tmpChar.Width + 1;
                    }
                }
            }
            else
            {
                // Here glyphs are requested at x 0 and their rectangles shifted. With Width 50 and
                // a last glyph of width 5, offset becomes 49-5=44, the rectangles move by 44, and
                // offset drops to 43, leaving a one-pixel gap before the next glyph.
                int offset = this.Width - 1;
                for (int i = this.Text.Length-1; i > -1; i--)
                {
                    OsdCharacter tmpChar = OsdCharacter.GetCharacter(this.Text[i], 0, Offset_Y, (int)charHeight);
                    if (tmpChar != null)
                    {
                        offset -= tmpChar.Width;
                        foreach (Rectangle rectangle in tmpChar.Rectangles)
                        {
                            textPath.AddRectangle(new Rectangle(rectangle.X+offset, rectangle.Y, rectangle.Width, rectangle.Height));
                        }
                        offset--;
                    }
                }
            }

            // Смещение тени
            shadowPath = textPath;
            lock (lockRegionObj)
            {
                this.textRegion = new Region(textPath);
                // For empty text the control Region is the text region alone.
                if (this.Text != "")
                {
                    this.shadowRegion = new Region(this.shadowPath);
                    // shadowPath refers to the same path object as textPath, so the shadow is
                    // exactly the text shape moved half a pixel right and down.
                    this.shadowRegion.Translate(0.5f, 0.5f);
                    // A copy built from the region data receives the union, leaving textRegion
                    // unchanged for OnPaint to fill on its own.
                    Region region = new Region(this.textRegion.GetRegionData());
                    region.Union(this.shadowRegion);
                    // As the window region, the union limits where the control is visible and
                    // where it receives mouse input.
                    this.Region = region;
                }
                else
                {
                    this.Region = this.textRegion;
                }
            }
        }
        #endregion
        /// <summary>
        /// Defaults to white text on a black shadow with the MiddleLeft field value; no regions
        /// exist until Text is set or RefreshRegions is called.
        /// </summary>
        public OsdStringLabelWithShadow()
        {
            this.ForeColor = Color.White;
            // This line makes a fresh brush for the current ForeColor. The same applies to
            // shadowBrush below.
            this.brush = new SolidBrush(this.ForeColor);

            this.BackColor = Color.Black;
            this.shadowBrush = new SolidBrush(this.BackColor);
            
            // With the default 9-pixel glyphs this height makes Offset_Y return 0 for every
            // alignment.
            Height = 11;
            SetDefaultStyle();
        }
        public OsdStringLabelWithShadow(Rectangle bounds, Color foreColor, Color backColor, ContentAlignment textAlign)
        {
            Top = bounds.Top;
            Left = bounds.Left;
            Width = bounds.Width;
            Height = bounds.Height;
            ForeColor = foreColor;
            BackColor = backColor;
            // Assigned to the field directly, so Middle values are kept and centred by Offset_Y
            // instead of being mapped to Top as the setter does.
            this.textAlign = textAlign;
            SetDefaultStyle();
        }
        /// <summary>
        /// Double buffering with all painting done in WM_PAINT avoids a separate background erase;
        /// ResizeRedraw repaints on every size change.
        /// </summary>
        private void SetDefaultStyle()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            UpdateStyles();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.Region != null)
            {
                lock (lockRegionObj)
                {
                    // The shadow is filled first so the text brush lands on top where the two
                    // overlap; nothing is painted until a Region has been set.
                    if (this.shadowRegion != null)
                    {
                        e.Graphics.FillRegion(shadowBrush, this.shadowRegion);
                    }
                    if (this.textRegion != null)
                    {
                        e.Graphics.FillRegion(brush, this.textRegion);
                    }
                }
            }
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // When there is no parent or forwarding is off, only this control's MouseDown event is
            // raised.
            if (this.Parent == null || !this.SendParentMouseEvents)
            {
                base.OnMouseDown(e);
                return;
            }

            IntPtr controlHandle = IntPtr.Zero;
            controlHandle = this.Parent.Handle;
            if (controlHandle != IntPtr.Zero)
            {
                Point point = this.PointToScreen(new Point(e.X, e.Y));
                Point point2 = this.Parent.PointToClient(point);
                // Packs the parent client point with Y in the high 16 bits and X in the low 16
                // bits; the point (10, 5) gives (5<<16)|10 = 327690.
                IntPtr lParam = new IntPtr((point2.Y << 0x10) | (point2.X & 0xFFFF));

                // Left and right presses post different message codes and wParam values; other
                // buttons post nothing.
                if (e.Button == MouseButtons.Left)
                {
                    WinMessageApi.PostMessage(controlHandle, 0xa1, 1, lParam);
                }

                if (e.Button == MouseButtons.Right)
                {
                    WinMessageApi.PostMessage(controlHandle, 0xa4, 2, lParam);
                }
            }
            // The base call runs after posting, so this control's own MouseDown handlers still
            // fire.
            base.OnMouseDown(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Move and release call the base first and then forward; unlike a press, they throw
            // ArgumentException when the parent handle is zero.
            base.OnMouseMove(e);

            if (this.Parent == null || !this.SendParentMouseEvents) return;


            IntPtr controlHandle = IntPtr.Zero;
            controlHandle = this.Parent.Handle;
            if (controlHandle != IntPtr.Zero)
            {
                Point point = this.PointToScreen(new Point(e.X, e.Y));
                Point point2 = this.Parent.PointToClient(point);
                IntPtr lParam = new IntPtr((point2.Y << 0x10) | (point2.X & 0xFFFF));

                // Moves are forwarded only while the left or right button is held, and both post
                // the same message.
                if (e.Button == MouseButtons.Left )
                {
                    WinMessageApi.PostMessage(controlHandle, 0x0200, 0, lParam);
                }
                if (e.Button == MouseButtons.Right)
                {
                    WinMessageApi.PostMessage(controlHandle, 0x0200, 0, lParam);
                }
                
            }
            else
            {
                throw new ArgumentException("Parent handle is zero");
            }
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (this.Parent == null || !this.SendParentMouseEvents) return;


            IntPtr controlHandle = IntPtr.Zero;
            controlHandle = this.Parent.Handle;
            if (controlHandle != IntPtr.Zero)
            {
                Point point = this.PointToScreen(new Point(e.X, e.Y));
                Point point2 = this.Parent.PointToClient(point);
                IntPtr lParam = new IntPtr((point2.Y << 0x10) | (point2.X & 0xFFFF));

                if (e.Button == MouseButtons.Left)
                {
                    WinMessageApi.PostMessage(controlHandle, 0xa2, 0, lParam);
                }
                if (e.Button == MouseButtons.Right)
                {
                    WinMessageApi.PostMessage(controlHandle, 0xa5, 0, lParam);
                }
                
            }
            else
            {
                throw new ArgumentException("Parent handle is zero");
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.brush != null)
                {
                    this.brush.Dispose();
                }
                if (this.shadowBrush != null)
                {
                    this.shadowBrush.Dispose();
                }
                // The regions are disposed and set to null inside the lock, so an OnPaint that
                // takes the lock afterwards finds them null and skips them.
                lock (lockRegionObj)
                {
                    if (this.textRegion != null)
                    {
                        this.textRegion.Dispose();
                        this.textRegion = null;
                    }
                    if (this.shadowRegion != null)
                    {
                        this.shadowRegion.Dispose();
                        this.shadowRegion = null;
                    }
                }
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new global::System.ComponentModel.Container();
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
