/*
 * Extends BitmapButton with a latched ("clamped") state that a click turns on, along with clamped
 * images, a gradient background, a two-ring inner border and shadowed text used to draw the
 * button. OnClick and SwitchClamped choose between MakeClamped and MakeUnclamped according to
 * ClampDelay. Each change raises the cancellable ClampChanging, then updates the flag, raises
 * ClampChanged and invalidates the control. A non-negative ClampDelay arms a one-shot
 * System.Timers.Timer, marshalled to the control's thread, whose Elapsed handler releases the
 * latch; a negative delay makes clicks toggle. While a positive-delay latch is held, the Before*
 * input overrides and OnClick skip base handling, and the GetImage* overrides swap in clamped
 * images whenever the latch is on.
 */
using System;
using XCtrls;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Text;
using System.Timers;
using System.CodeDom.Compiler;

namespace VisualComponents
{
    /// <summary>
    /// The latch lives in _isClamped and changes only inside MakeClamped and MakeUnclamped, which
    /// both check the current value first so that a repeated call does nothing.
    /// </summary>
    public class BitmapButtonExState : BitmapButton
    {
        #region Clamped

        /// <summary>
        /// Raised before the latch changes; the argument's IsClamped is the state about to be
        /// entered, and setting Cancel keeps the current state.
        /// </summary>
        public event EventHandler<ClampChangingEventArgs> ClampChanging;

        /// <summary>
        /// Raised after _isClamped has changed and before the control is invalidated.
        /// </summary>
        public event EventHandler<EventArgs> ClampChanged;

        /// <summary>
        /// Calls each subscriber separately through reflection inside its own try block, so an
        /// exception from one handler is swallowed and the remaining handlers still run. All
        /// handlers receive the same argument object, so a Cancel set by one handler is visible to
        /// later ones, and the caller reads whatever Cancel holds after the last handler.
        /// </summary>
        protected void OnClampChanging(ClampChangingEventArgs e)
        {
            if (ClampChanging != null)
                foreach (Delegate d in ClampChanging.GetInvocationList())
                    try
                    {
                        d.Method.Invoke(d.Target, new object[] { this, e });
                    }
                    catch { };                
        }

        /// <summary>
        /// Same per-handler isolation as OnClampChanging: a throwing subscriber does not stop the
        /// others, and nothing reaches the caller.
        /// </summary>
        protected void OnClampChanged(EventArgs e)
        {
            if (ClampChanged != null)
                foreach (Delegate d in ClampChanged.GetInvocationList())
                    try
                    {
                        d.Method.Invoke(d.Target, new object[] { this, e });
                    }
                    catch { };
        }

        /// <summary>
        /// The five clamped images are null by default; a GetImage* override uses one only while
        /// the latch is on and the image is set, otherwise the base image for that state is shown.
        /// The setters only store the value without invalidating, so a change appears at the next
        /// repaint.
        /// </summary>
        private Image _ImageClampedNormal = null;
        [Category("Appearance")]
        [Browsable(true)]
        [Description("Задает изображение для кнопки в Зажатом состоянии, когда кнопка находится в нормальном состоянии.")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public Image ImageClampedNormal
        {
            get { return _ImageClampedNormal; }
            set { _ImageClampedNormal = value; }
        }

        //----------------------------
        private Image _ImageClampedFocused = null;
        [Category("Appearance")]
        [Browsable(true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public Image ImageClampedFocused
        {
            get { return _ImageClampedFocused; }
            set { _ImageClampedFocused = value; }
        }

        //----------------------------
        private Image _ImageClampedPressed = null;
        [Category("Appearance")]
        [Browsable(true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public Image ImageClampedPressed
        {
            get { return _ImageClampedPressed; }
            set { _ImageClampedPressed = value; }
        }

        //----------------------------
        private Image _ImageClampedMouseOver = null;
        [Category("Appearance")]
        [Browsable(true)]
        [Description("Задает изображение для кнопки в Зажатом состоянии, когда над ней находится указатель мыши.")]        
        [RefreshProperties(RefreshProperties.Repaint)]
        public Image ImageClampedMouseOver
        {
            get { return _ImageClampedMouseOver; }
            set { _ImageClampedMouseOver = value; }
        }

        //----------------------------
        private Image _ImageClampedInactive = null;
        /// <summary>
        /// If left null, GetImageInactive fills this property with a grayscale copy the first time
        /// it is needed while clamped.
        /// </summary>
        [Category("Appearance")]
        [Browsable(true)]
        [RefreshProperties(RefreshProperties.Repaint)]
        public Image ImageClampedInactive
        {
            get { return _ImageClampedInactive; }
            set { _ImageClampedInactive = value; }
        }

        //----------------------------
        private System.Timers.Timer _clampTimer = null;        
        /// <summary>
        /// Milliseconds the latch stays on after a click. Positive: the latch is held, with input
        /// ignored, until the timer fires after ClampDelay + 1 ms. Zero: the timer releases it
        /// about 1 ms later. Negative: no timer is armed, and each click toggles the latch.
        /// </summary>
        private int _clampDelay = 0;
        [Category("Behavior")]
        [Browsable(true)]
        [Description("Позволяет оставить кнопку в Зажатом состоянии на заданное время (в мс). При значении = 0 кнопка ведется себя как обычно. При значении < 0 кнопка остается зажатой до отжатия.")]        
        [RefreshProperties(RefreshProperties.None)]        
        public int ClampDelay
        {
            get { return _clampDelay; }
            // A positive value retimes a running or idle timer without restarting it; zero sets
            // the 1 ms interval used at latch; negative stops it. The new value takes full effect
            // at the next latch, when the interval is set again from it.
            set
            {
                _clampDelay = value;
                // The timer only exists after the first latch with a non-negative delay, so before
                // that only the field is stored.
                if (_clampTimer != null)
                    if (_clampDelay >= 0)
                        _clampTimer.Interval = Math.Max(_clampDelay, 1);
                    else
                        _clampTimer.Stop();
            }
        }

        //----------------------------
        private bool _isClamped = false;
        /// <summary>
        /// Read-only from outside; only MakeClamped and MakeUnclamped change the value.
        /// </summary>
        [Browsable(false)]        
        public bool IsClamped
        {
            get { return _isClamped; }
        }

        //---------------------------- Enable = доступность компонента, ClampEnabled = доступность и возможность SwitchClamped()
        private bool clampEnabled = true;
        /// <summary>
        /// When false, clicks, direct SwitchClamped calls and the Before* input overrides are all
        /// ignored, and a pending timer release is postponed by restarting the timer until it
        /// becomes true again.
        /// </summary>
        public bool ClampEnabled
        {
            get { return clampEnabled; }
            set { clampEnabled = value; }
        }

        //----------------------------
        protected override void Dispose(bool disposing)
        {
            // The timer is unhooked and disposed only on explicit disposal; nulling it lets the
            // ClampDelay setter and MakeUnclamped see that no timer exists.
            if (disposing)
            {
                if (_clampTimer != null)
                {
                    _clampTimer.Stop();
                    _clampTimer.Elapsed -= new ElapsedEventHandler(_clampTimer_Elapsed);
                    _clampTimer.Dispose();
                    _clampTimer = null;
                }
            }             
            base.Dispose(disposing);
        }
        #endregion

        #region BackgroundDisplayed
        /// <summary>
        /// Affects only paint_Background, and only in the MouseOver and Pushed states.
        /// </summary>
        private bool _BackgroundDisplayed = true;
        [Category("Appearance")]
        [Browsable(true)]
        [Description("Включает градиентную заливку фона")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool BackgroundDisplayed
        {
            get { return _BackgroundDisplayed; }
            set { _BackgroundDisplayed = value; }
        }
        #endregion        
        #region BorderDisplayed
        /// <summary>
        /// When false, paint_Border draws nothing; the inner border has its own switch.
        /// </summary>
        private bool _BorderDisplayed = true;
        [Category("Appearance")]
        [Browsable(true)]
        [Description("Определяет, требуется ли рисовать рамку вокруг кнопки")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool BorderDisplayed
        {
            get { return _BorderDisplayed; }
            set { _BorderDisplayed = value; }
        }
        #endregion
        #region Inner Border
        /// <summary>
        /// When false, paint_InnerBorder draws nothing.
        /// </summary>
        private bool _InnerBorderEnabled = true;
        [Category("Appearance")]
        [Browsable(true)]
        [Description("Включает рисование внутренней границы кнопки")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public bool InnerBorderEnabled
        {
            get { return _InnerBorderEnabled; }
            set { _InnerBorderEnabled = value; }
        }
        #endregion


        //----------------------------
        protected override void paint_Background(PaintEventArgs e)
        {
            if (e == null)
                return;
            if (e.Graphics == null)
                return;

            // The clear always runs, so in other states, or with BackgroundDisplayed off, the
            // button shows a flat BackColor.
            e.Graphics.Clear(this.BackColor);

            if ((this.btnState == BtnState.MouseOver) || (this.btnState == BtnState.Pushed))
            {
                if (this._BackgroundDisplayed)
                {
                    Graphics gCanvas = e.Graphics;
                    Rectangle rect = new Rectangle(0, 0, this.Size.Width, this.Size.Height);
                    Color BackColor = this.BackColor;

                    Color[] colors = null;
                    float[] pos = null;

                    // Six stops from top to bottom: mixed toward white near both edges, with a
                    // blend amount of 0 at the 40% and 60% stops, giving a lighter rim around a
                    // plainer middle band.
                    colors = new Color[] {
					            Blend(BackColor, Color.White, 30), 							
								Blend(BackColor, Color.White, 15), 
								Blend(BackColor, Color.Black, 00),
                                Blend(BackColor, Color.Black, 00),
                                Blend(BackColor, Color.White, 20),
                                Blend(BackColor, Color.White, 15) };

                    // Positions must match the colors one to one and run from 0.0 to 1.0, as
                    // ColorBlend requires; changing either array means changing both.
                    pos = new float[] { 0.0f, 0.05f, 0.4f, 0.6f, 0.95f, 1.0f };

                    ColorBlend cb = new ColorBlend();
                    cb.Colors = colors;
                    cb.Positions = pos;

                    // The two colors passed here are replaced once InterpolationColors is
                    // assigned, so only the rectangle and the vertical direction take effect.
                    LinearGradientBrush lineBrush = new LinearGradientBrush(
                        rect,
                        BackColor,
                        Blend(BackColor, BackColor, 10),
                        LinearGradientMode.Vertical);
                    lineBrush.InterpolationColors = cb;

                    gCanvas.FillRectangle(lineBrush, rect);
                    lineBrush.Dispose();
                }
            }
        }

        protected override void paint_Border(PaintEventArgs e)
        {
            if (e == null)
                return;
            if (e.Graphics == null)
                return;
            if (!this._BorderDisplayed)
                return;

            Pen drawPen = new Pen(this.BorderColor, 1);
            // Width - 1 and Height - 1 keep the right and bottom lines inside the control; a
            // 1-pixel line at x = Width would fall outside it.
            Point[] shapePoints = border_Get(0, 0, this.Width - 1, this.Height - 1);
            e.Graphics.DrawLines(drawPen, shapePoints);
            drawPen.Dispose();
        }

        protected override void paint_InnerBorder(PaintEventArgs e)
        {
            if (e == null)
                return;
            if (e.Graphics == null)
                return;
            if (!this._InnerBorderEnabled)
                return;

            Graphics gCanvas = e.Graphics;
            Rectangle rect = new Rectangle(0, 0, this.Size.Width, this.Size.Height);
            Color BackColor = this.BackColor;

            // Picks the base color for the inner rings by state; a state not listed keeps
            // BackColor.
            switch (btnState)
            {
                case BtnState.Inactive:
                    BackColor = Color.Gray;
                    break;
                case BtnState.Normal:
                    if (this.Focused)
                        BackColor = this.InnerBorderColor_Focus;
                    else
                        BackColor = InnerBorderColor;
                    break;
                case BtnState.Pushed:
                    // The pushed ring starts from the focus color, mixed toward black by 10,
                    // whether or not the control has focus.
                    BackColor = Blend(this.InnerBorderColor_Focus, Color.Black, 10);
                    break;
                case BtnState.MouseOver:
                    BackColor = InnerBorderColor_MouseOver;
                    break;
            }
            Color[] colors = null;
            float[] pos = null;
            
            // Pushed reverses the shading: darker at the top and lighter at the bottom, whereas
            // the other states run from light at the top to dark at the bottom, so the rings look
            // sunk in rather than raised.
            if (this.btnState == BtnState.Pushed)
            {
                colors = new Color[] {
						                Blend(BackColor, Color.Black, 20), 	
									    Blend(BackColor, Color.Black, 10), 
									    Blend(BackColor, Color.White, 00),
                                        Blend(BackColor, Color.White, 50),
                                        Blend(BackColor, Color.White, 85),
                                        Blend(BackColor, Color.White, 90) };
                pos = new float[] { 0.0f, 0.2f, 0.5f, 0.6f, 0.9f, 1.0f };
            }
            else
            {
                colors = new Color[] {
						                Blend(BackColor, Color.White, 80), 	
									    Blend(BackColor, Color.White, 60), 
									    Blend(BackColor, Color.White, 10),
                                        Blend(BackColor, Color.White, 00),
                                        Blend(BackColor, Color.Black, 20),
                                        Blend(BackColor, Color.Black, 50) };

                pos = new float[] { 0.0f, 0.2f, 0.5f, 0.6f, 0.9f, 1.0f };
            }
            ColorBlend cb = new ColorBlend();
            cb.Colors = colors;
            cb.Positions = pos;

            // As in paint_Background, the constructor colors are replaced by the interpolation
            // colors; the pen takes its color from the brush, so both rings share one vertical
            // gradient.
            LinearGradientBrush lineBrush = new LinearGradientBrush(
                rect,
                this.BackColor,
                Blend(this.BackColor, this.BackColor, 10),
                LinearGradientMode.Vertical);
            lineBrush.InterpolationColors = cb;

            Pen drawPen = new Pen(lineBrush, 1);
            // border_Contract is applied before each DrawLines, so the first ring follows the
            // outline shrunk once and the second the outline shrunk twice, both inside the shape
            // paint_Border draws from the same border_Get call.
            Point[] shapePoints = border_Get(0, 0, this.Width - 1, this.Height - 1);

            border_Contract(1, ref shapePoints);
            gCanvas.DrawLines(drawPen, shapePoints);
            border_Contract(1, ref shapePoints);
            gCanvas.DrawLines(drawPen, shapePoints);
            drawPen.Dispose();
            lineBrush.Dispose();
        }

        protected override void paint_Text(PaintEventArgs e)
        {
            if (e == null)
                return;
            if (e.Graphics == null)
                return;

            // When OffsetPressedContent is set, pressed text moves 1 pixel down, while paint_Image
            // moves the image 2 pixels in the same case.
            Rectangle rect = GetTextDestinationRect();

            if (btnState == BtnState.Pushed)
                if (OffsetPressedContent)
                    rect.Offset(0, 1);

            SizeF size = txt_Size(e.Graphics, this.Text, this.Font);
            // Calculate_LeftEdgeTopEdge turns TextAlign, the target rectangle and the measured
            // size into the top-left drawing point; the measured size is truncated to whole
            // pixels.
            Point drawpoint = Calculate_LeftEdgeTopEdge(this.TextAlign, rect, (int)size.Width, (int)size.Height);

            // Disabled text is drawn twice: white one pixel right and down, then dark gray at the
            // real position, so the white copy shows as an edge below and to the right of the
            // glyphs.
            if (btnState == BtnState.Inactive)
            {
                e.Graphics.DrawString(this.Text,
                        this.Font,
                        new SolidBrush(Color.White),
                        (drawpoint.X + 1), (drawpoint.Y + 1));

                e.Graphics.DrawString(this.Text,
                        this.Font,
                        new SolidBrush(Color.FromArgb(50,50,50)),
                        (drawpoint.X), (drawpoint.Y));
            }
            else
            {
                // The shadow is layered before the main text: two copies at alpha 50 offset one
                // pixel down or right, then three at alpha 20 offset one diagonally or two down or
                // right, so the shadow fades with distance. Every copy must be drawn before the
                // ForeColor text, which covers it.
                if (this.TextDropShadow)
                {                    
                    Brush brush = new SolidBrush(Color.FromArgb(50, Color.Black));
                    Brush brush_weak = new SolidBrush(Color.FromArgb(20, Color.Black));

                    e.Graphics.DrawString(this.Text,
                            this.Font,
                            brush,
                            drawpoint.X, drawpoint.Y + 1);

                    e.Graphics.DrawString(this.Text,
                            this.Font,
                            brush,
                            drawpoint.X + 1, drawpoint.Y);

                    e.Graphics.DrawString(this.Text,
                            this.Font,
                            brush_weak,
                            drawpoint.X + 1, drawpoint.Y + 1);

                    e.Graphics.DrawString(this.Text,
                            this.Font,
                            brush_weak,
                            drawpoint.X, drawpoint.Y + 2);

                    e.Graphics.DrawString(this.Text,
                            this.Font,
                            brush_weak,
                            drawpoint.X + 2, drawpoint.Y);
                    brush.Dispose();
                    brush_weak.Dispose();
                }
                // Drawn last so that it sits on top of any shadow copies.
                e.Graphics.DrawString(this.Text,
                        this.Font,
                        new SolidBrush(this.ForeColor),
                        drawpoint.X, drawpoint.Y);
            }
        }

        protected override void paint_Image(PaintEventArgs e)
        {            
            if (e == null)
                return;
            if (e.Graphics == null)
                return;

            //------------------------
            Image img = GetCurrentImage(btnState);
            // With no image for the current state, nothing is drawn, including the image border.
            if (img != null)
            {
                Graphics g = e.Graphics;
                Rectangle destRect = GetImageDestinationRect();

                // Pressed content moves 2 pixels down when offsetting is on.
                if (btnState == BtnState.Pushed)
                    if (this._OffsetPressedContent)
                        destRect.Offset(0, 2);

                if (this.StretchImage)
                {
                    g.DrawImage(img, destRect, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
                }
                else
                {
                    Rectangle rectImage = GetImageDestinationRect();

                    g.DrawImage(img, destRect, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
                }

                // The image border uses the offset rectangle, so it moves with the image.
                paint_ImageBorder(g, destRect);

            }
        }

        /// <summary>
        /// While clamped with ImageClampedNormal set, returns that image; otherwise returns the
        /// base normal image, which may be null.
        /// </summary>
        protected override Image GetImageNormal()
        {
            Image img = base.GetImageNormal();

            if (this._isClamped)
                if (this.ImageClampedNormal != null)
                    img = this.ImageClampedNormal;

            return img;
        }

        /// <summary>
        /// Starts from GetImageNormal, so the clamped normal image is the fallback. Focused and
        /// clamped with ImageClampedFocused set gives that image; otherwise a set ImageFocused wins
        /// even while clamped. For example, clamped with only ImageClampedNormal and ImageFocused
        /// set shows ImageFocused while focused and ImageClampedNormal when not focused.
        /// </summary>
        protected virtual Image GetImageFocused()
        {
            Image img = this.GetImageNormal();

            if (this.Focused)
                if (this._isClamped && this.ImageClampedFocused != null)
                    img = this.ImageClampedFocused;
                else
                    if (this.ImageFocused != null)
                        img = this.ImageFocused;

            return img;
        }

        /// <summary>
        /// Same pattern as GetImageNormal, applied to the hover state.
        /// </summary>
        protected override Image GetImageMouseOver()
        {
            Image img = base.GetImageMouseOver();

            if (this._isClamped)
                if (this.ImageClampedMouseOver != null)
                    img = this.ImageClampedMouseOver;

            return img;
        }

        /// <summary>
        /// Same pattern as GetImageNormal, applied to the pressed state.
        /// </summary>
        protected override Image GetImagePressed()
        {
            Image img = base.GetImagePressed();

            if (this._isClamped)
                if (this.ImageClampedPressed != null)
                    img = this.ImageClampedPressed;

            return img;
        }

        /// <summary>
        /// While clamped without ImageClampedInactive, builds a grayscale copy of the base inactive
        /// image and stores it in ImageClampedInactive, so later calls reuse it and it is not
        /// rebuilt if the base image or BackColor changes. If the base image is null, nothing is
        /// built and null is returned.
        /// </summary>
        protected override Image GetImageInactive()
        {
            Image img = base.GetImageInactive();

            if (this._isClamped)
            {
                if (this.ImageClampedInactive != null)
                    img = this.ImageClampedInactive;
                else
                {                    
                    // new Bitmap(img) gives ConvertToGrayscale a Bitmap whose pixels it can read,
                    // whatever Image type was stored.
                    if (img != null)
                        this.ImageClampedInactive = ConvertToGrayscale(new Bitmap(img));                    
                    if (this.ImageClampedInactive != null)
                        img = this.ImageClampedInactive;
                }
            }

            return img;
        }



        /// <summary>
        /// Builds a new bitmap of the same size from the per-pixel luminance 0.3 R + 0.59 G + 0.11
        /// B, truncated; pure red (255, 0, 0) gives 76. Output pixels are opaque, so partly
        /// transparent source pixels are flattened against BackColor using their alpha as a
        /// percentage: alpha 128 gives (int)(128 / 255.0 * 100) = 50, and alpha 0 gives 0. The
        /// source bitmap is only read.
        /// </summary>
        public override Bitmap ConvertToGrayscale(Bitmap source)
        {
            Color backColor =  this.BackColor;

            Bitmap newBitmap = new Bitmap(source.Width, source.Height);

            for (int y = 0; y < newBitmap.Height; y++)
            {
                for (int x = 0; x < newBitmap.Width; x++)
                {
                    Color c = source.GetPixel(x, y);
                    // The weights sum to 1, so the gray value stays within 0 to 255.
                    int rgb = (int)(c.R * 0.3 + c.G * 0.59 + c.B * .11);
                    Color newColor = Color.FromArgb(rgb, rgb, rgb);
                    if (c.A == 255)
                        newBitmap.SetPixel(x, y, newColor);
                    else
                        newBitmap.SetPixel(x, y, Blend(backColor, newColor, (int)(c.A / 255.0 * 100)));
                }
            }
            return newBitmap;
        }




        //----------------------------
        private void MakeClamped()
        {            
            // When already clamped, no events are raised and a running timer is not restarted.
            if (this._isClamped)
                return;            

            // ClampChanging is raised before any state or timer change, so a cancelling handler
            // leaves everything as it was.
            ClampChangingEventArgs e = new ClampChangingEventArgs(true);
            OnClampChanging(e);
            if (e.Cancel)
                return;            

            if (this._clampDelay >= 0)
            {
                // The timer is created once and reused. AutoReset false makes it fire a single
                // time per Start, and SynchronizingObject = this makes Elapsed run on the
                // control's thread, where the handler can touch the control and raise events.
                if (this._clampTimer == null)
                {
                    _clampTimer = new System.Timers.Timer();
                    _clampTimer.SynchronizingObject = this;
                    _clampTimer.Elapsed += new ElapsedEventHandler(_clampTimer_Elapsed);
                    _clampTimer.AutoReset = false;
                }
                // The +1 keeps a zero delay a valid positive interval: ClampDelay 0 gives 1 ms,
                // and 500 gives 501 ms.
                _clampTimer.Interval = _clampDelay + 1;
                _clampTimer.Start();
            }

            // The flag can be set after Start because Elapsed is delivered on the control's
            // thread, which stays busy in this method until it returns.
            this._isClamped = true;            

            OnClampChanged(EventArgs.Empty);

            // The repaint lets the GetImage* overrides pick up the new state.
            this.Invalidate();
        }
        //----------------------------
        private void MakeUnclamped()
        {
            // Already released: no events are raised.
            if (!this._isClamped)
                return;            

            ClampChangingEventArgs e = new ClampChangingEventArgs(false);
            OnClampChanging(e);
            // A cancelled release restarts the timer, if one exists, so the release is tried again
            // after another full interval; with no timer the latch simply stays on.
            if (e.Cancel)
            {
                if (this._clampTimer != null)
                    this._clampTimer.Start();
                return;
            }

            this._isClamped = false;           

            OnClampChanged(EventArgs.Empty);
            
            this.Invalidate();
        }
        //----------------------------
        private void _clampTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // While the control or clamping is disabled, the release is deferred by restarting the
            // one-shot timer, so it is checked again every interval until both are enabled.
            if (!this.Enabled || !clampEnabled)
            {
                if (this._clampTimer != null)
                    this._clampTimer.Start();
                return;
            }
            MakeUnclamped();
        }
        //----------------------------
        protected override void BeforeMouseDown(MouseEventArgs e)
        {
            // The same guard appears in every Before* override, in OnClick and in SwitchClamped.
            // Input is dropped when the control or clamping is disabled, and also during a
            // positive-delay latch, so base hover and press handling stays frozen until the timer
            // releases it.
            if (!this.Enabled || !clampEnabled || (this._isClamped && this._clampDelay > 0))
                return;
            base.BeforeMouseDown(e);
        }
        //----------------------------
        protected override void BeforeMouseUp(MouseEventArgs e)
        {
            // Mouse release is dropped under the same guard, so a press that started before a
            // timed latch does not reach base handling.
            if (!this.Enabled || !clampEnabled || (this._isClamped && this._clampDelay > 0))
                return;
            base.BeforeMouseUp(e);
        }       
        //----------------------------
        protected override void BeforeMouseLeave(EventArgs e)
        {
            // Leaving the control is ignored under the same guard.
            if (!this.Enabled || !clampEnabled || (this._isClamped && this._clampDelay > 0))
                return;
            base.BeforeMouseLeave(e);
        }        
        //----------------------------
        protected override void BeforeMouseMove(MouseEventArgs e)
        {
            // Movement is ignored under the same guard, so hover tracking pauses during a timed
            // latch.
            if (!this.Enabled || !clampEnabled || (this._isClamped && this._clampDelay > 0))
                return;
            base.BeforeMouseMove(e);
        }       
        //----------------------------
        protected override void BeforeLostFocus(EventArgs e)
        {
            // Base lost-focus handling is skipped under the same conditions.
            if (!this.Enabled || !clampEnabled || (this._isClamped && this._clampDelay > 0))
                return;
            base.BeforeLostFocus(e);
        }
        //----------------------------
        protected override void OnClick(EventArgs e)
        {
            // SwitchClamped runs before base.OnClick, so code reached from base.OnClick already
            // sees the new IsClamped value.
            if (!this.Enabled || !clampEnabled || (this._isClamped && this._clampDelay > 0))
                return;
            this.SwitchClamped();
            base.OnClick(e);
        }
        //----------------------------
        public virtual void SwitchClamped()
        {
            //----------------------------
            if (!this.Enabled || !clampEnabled || (this._isClamped && this._clampDelay > 0))
                return;

            // A non-negative delay only ever clamps, and the release comes from the timer; a
            // negative delay makes each call a toggle. For example, with ClampDelay -1 the first
            // call clamps and the second unclamps; with ClampDelay 0 a second call while still
            // clamped hits the early return in MakeClamped.
            if (this._clampDelay >= 0)
                this.MakeClamped();
            else
            {
                if (!this._isClamped)
                    this.MakeClamped();
                else
                    this.MakeUnclamped();
            }
        }
    }

    /// <summary>
    /// Carries the state the button is about to enter; Cancel, inherited from CancelEventArgs,
    /// vetoes the change.
    /// </summary>
    public class ClampChangingEventArgs : System.ComponentModel.CancelEventArgs
    {
        /// <summary>
        /// Fixed at construction; handlers can only read it.
        /// </summary>
        public bool IsClamped { get; private set; }
        public ClampChangingEventArgs(bool isClamped)
        {
            this.IsClamped = isClamped;            
        }
    }
}
