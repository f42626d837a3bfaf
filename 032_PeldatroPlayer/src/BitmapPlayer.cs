/*
 * Shows a stream's video frames on a WinForms panel. It decodes each incoming frame into a bitmap
 * and draws it letterboxed, keeping the stream's aspect ratio, with an optional text overlay of
 * title, date, weekday, time, FPS and bitrate. PlayFrame stores the decoded frame and invalidates
 * the panel. The panel's Paint handler then draws that frame and the overlay. A shared lock guards
 * the current frame, because frames are stored and painted on separate calls. SetPlayWndInvoke
 * must attach a panel before anything is drawn; resizing that panel recomputes the picture
 * offsets, the overlay bitmap and the font.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Peldatro.ApplicationEnviroment;
using Peldatro.CameraStream;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace Peldatro.Player
{
    public class BitmapPlayer : Peldatro.Player.BasePlayer
    {
        /// <summary>
        /// Guards currentFrameBmp, so replacing, painting, copying and disposing the frame never
        /// overlap.
        /// </summary>
        private readonly object lockedObject = new object();
        private StreamInfo streamInfo;

        private bool visible = true;
        private IAMTextOverlay textOverlay;
        private IAMVideoOptions videoOptions;
        private IntPtr parentWindowHandle = IntPtr.Zero;

        public override bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                // Hiding the player invalidates the panel, so the next Paint clears it to the
                // background colour instead of leaving the last frame on screen.
                visible = value;
                if (!visible && parentControl != null) parentControl.Invalidate();
            }
        }


        public override IntPtr ParentWindowHandle
        {
            get
            {
                return parentWindowHandle;
            }
        }


        /// <summary>
        /// Holds the latest decoded frame. It is replaced on each video frame and is null before
        /// the first frame or after a decode failure.
        /// </summary>
        private Bitmap currentFrameBmp;
        /// <summary>
        /// Holds a transparent canvas the size of the panel. The overlay text is drawn onto it and
        /// then composited over each frame.
        /// </summary>
        private Bitmap overlayBitmap;

        private Pen fillPen;
        private Pen borderPen;
        private Font overlayFont;
        private int fontSize;


        private CultureInfo culture;
        /// <summary>
        /// Gives the letterbox margins computed on resize. They are the position at which the frame
        /// is drawn inside the panel.
        /// </summary>
        private int pictureOffsetX;
        private int pictureOffsetY;

        /// <summary>
        /// Holds the panel client area, narrowed on resize to the aspect-correct picture area;
        /// Paint uses its width and height as the frame size.
        /// </summary>
        private Rectangle displayRectangle;
        /// <summary>
        /// Counts Paint calls that drew a frame, and PaintOSD compares it against the frame rate to
        /// decide whether to rebuild the overlay text.
        /// </summary>
        private int overlayBitmapMakeCounter = 0;

        public BitmapPlayer(StreamInfo streamInfo, IAMTextOverlay textOverlay, IAMVideoOptions videoOptions)
        {
            this.streamInfo = streamInfo;
            this.textOverlay = textOverlay;
            this.videoOptions = videoOptions;
            borderPen = new Pen(Color.FromArgb(0, 0, 0));
            fillPen = new Pen(Color.FromArgb(138, 255, 121));
            culture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
        }

        public override void PlayFrame(object frameData)
        {
            // Frames arriving while the player is paused or stopped, detached from a panel, or
            // hidden are dropped without being decoded.
            if (_status != PlayerStatus.Play || parentControl == null || !visible) return;
            try
            {
                StreamFrame frame = (StreamFrame)frameData;
                // Audio frames share the stream but are ignored here.
                if (frame.IsAudio) return;
                lock (lockedObject)
                {
                    // The previous frame is disposed before the new one is decoded, all under the
                    // lock, so Paint never draws a disposed bitmap.
                    if (currentFrameBmp != null)
                        currentFrameBmp.Dispose();
                    try
                    {
                        currentFrameBmp = (Bitmap)System.Drawing.Image.FromStream(new System.IO.MemoryStream(frame.Content, 0, frame.Length));
                    }
                    catch (Exception ex)
                    {
                        // On a decode failure the field is left null, so Paint skips drawing, and
                        // the error is passed on to the outer handler.
                        currentFrameBmp = null;
                        throw ex;
                    }

                }

                // Invalidate runs outside the lock and only queues a repaint; the actual drawing
                // happens in BitmapPlayer_Paint on the panel's thread.
                parentControl.Invalidate();
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                // Every failure except a thread abort reaches the caller wrapped in
                // VideoFramePlayException.
                throw new VideoFramePlayException(ex);
            }
        }

        protected override void SetPlayWndInvoke(IntPtr handle)
        {
            base.SetPlayWndInvoke(handle);
            try
            {

                // The handlers are detached from the previous panel before parentControl is
                // replaced. Without this, switching windows would leave the old panel painting
                // this player's frames.
                if (parentControl != null && parentControl is Panel)
                {

                    Panel parentPanel = (Panel)parentControl;
                    parentPanel.Paint -= new PaintEventHandler(BitmapPlayer_Paint);
                    parentPanel.SizeChanged -= new EventHandler(parentPanel_SizeChanged);

                }
                parentControl = Control.FromHandle(handle);

                // Only a Panel parent gets Paint and SizeChanged hooks. Any other control type is
                // stored but never painted by this player.
                if (parentControl is System.Windows.Forms.Panel)
                {
                    Panel parentPanel = (Panel)parentControl;
                    parentWindowHandle = parentPanel.Handle;
                    parentPanel.Paint += new PaintEventHandler(BitmapPlayer_Paint);

                    parentPanel.SizeChanged += new EventHandler(parentPanel_SizeChanged);
                    // Calling the resize handler directly computes the layout, overlay bitmap and
                    // font once, without waiting for the first real resize.
                    parentPanel_SizeChanged(parentPanel, null);

                }
            }
            catch (Exception ex)
            {
                // Errors are published rather than thrown, so a failed window change leaves the
                // player running.
                ExceptionManager.Publish(new VideoPlayerParamsSettingException("PlayWnd", ex));
            }

        }

        void BitmapPlayer_Paint(object sender, PaintEventArgs e)
        {
            // The counter increases on every Paint, including paints while hidden or before any
            // frame exists.
            displayedFramesCount++;
            if (!visible)
            {
                e.Graphics.Clear(Settings.instance.videoPanelBackColor);
                return;
            }
            lock (lockedObject)
            {
                if (currentFrameBmp != null && parentControl != null)
                {
                   
                    // The frame is scaled into the letterbox area at the computed offsets, two
                    // pixels smaller than the area in each dimension.
                    e.Graphics.DrawImage(currentFrameBmp, pictureOffsetX, pictureOffsetY, displayRectangle.Width - 2, displayRectangle.Height - 2);
                    if ((visible) && (textOverlay != null))
                    {
                        // The overlay is skipped entirely when no overlay item is enabled.
                        if (textOverlay.IsVisibleDate || textOverlay.IsVisibleTime || textOverlay.IsVisibleWeek || textOverlay.IsVisibleTitle || textOverlay.IsVisibleBitrate)
                        {
                            PaintOSD(e.Graphics);
                        }
                    }
                    overlayBitmapMakeCounter++;
                }
            }
        }

       


        void parentPanel_SizeChanged(object sender, EventArgs e)
        {
            // Nothing is recalculated until the stream resolution is known.
            if (streamInfo.Resolution != null)
            {
                Panel parentPanel = (Panel)sender;
                displayRectangle = parentPanel.ClientRectangle;
                double width = displayRectangle.Width;
                double height = displayRectangle.Height;
                // Letterboxing applies only when the panel and the stream differ in aspect ratio.
                // The smaller of the two scale factors is used, so the whole picture fits. For
                // example, an 800x600 panel showing a 640x360 stream has a width ratio of 1.25 and
                // a height ratio of about 1.67. The code picks 1.25, which gives an 800x450
                // picture with offsetX 0 and offsetY 75.
                if (((float)width / streamInfo.Resolution.Width) != ((float)height / streamInfo.Resolution.Height))
                {
                    double ratio = 0;
                    if ((height / streamInfo.Resolution.Height) > (width / streamInfo.Resolution.Width))
                        ratio = width / streamInfo.Resolution.Width;
                    else
                        ratio = height / streamInfo.Resolution.Height;
                    width = ratio * streamInfo.Resolution.Width;
                    height = ratio * streamInfo.Resolution.Height;
                    pictureOffsetX = (int)Math.Round((displayRectangle.Width - width) / 2.0, 0);
                    pictureOffsetY = (int)Math.Round((displayRectangle.Height - height) / 2.0, 0);
                    displayRectangle = new Rectangle(displayRectangle.Left + pictureOffsetX, pictureOffsetY, (int)Math.Round(width, 0), (int)Math.Round(height, 0));
                }
                else
                    pictureOffsetX = pictureOffsetY = 0;

                // The overlay bitmap and font are rebuilt on every resize to a non-empty panel, since
                // both depend on the panel width; the old ones are disposed first so GDI handles are
                // not leaked.
                if (parentPanel.DisplayRectangle.Width > 0 && parentPanel.DisplayRectangle.Height > 0)
                {
                    if (overlayBitmap != null)
                        overlayBitmap.Dispose();
                    overlayBitmap = new Bitmap(parentPanel.DisplayRectangle.Width, parentPanel.DisplayRectangle.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    // Font size scales with panel width: an 800 pixel wide panel gives a 20 point
                    // font. A panel narrower than 40 pixels gets a 1 point font.
                    fontSize = Math.Max(1, parentPanel.DisplayRectangle.Width / 40);
                    if (overlayFont != null)
                        overlayFont.Dispose();
                    overlayFont =  new System.Drawing.Font("Areal", fontSize, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
                }
            }
        }

        public override void Pause()
        {
            // Pause, Resume, Stop and Start only change _status; PlayFrame reads that status to
            // decide whether to accept frames.
            if (_status != PlayerStatus.Pause)
            {
                _status = PlayerStatus.Pause;

            }
        }

        public override void Resume()
        {
            if (_status != PlayerStatus.Play)
            {
                _status = PlayerStatus.Play;
            }
        }

        public override void Stop()
        {
            if (_status != PlayerStatus.Stop)
            {
                _status = PlayerStatus.Stop;

            }
        }

        public override void Start()
        {
            if (_status != PlayerStatus.Play)
            {
                _status = PlayerStatus.Play;
            }
        }

        public override void Dispose()
        {
            // Stopping first makes PlayFrame reject frames that arrive while resources are being
            // released.
            if (_status != PlayerStatus.Stop)
            {
                Stop();
            }
            if (currentFrameBmp != null)
            {
                // The frame is released under the lock so an in-flight Paint or GetPicture does
                // not use it mid-dispose.
                lock (lockedObject)
                {
                    currentFrameBmp.Dispose();
                    currentFrameBmp = null;
                }
            }
            if (overlayBitmap != null)
            {
                overlayBitmap.Dispose();
                overlayBitmap = null;
            }
            if (overlayFont != null)
            {
                overlayFont.Dispose();
                overlayFont = null;
            }
            // Unhooking the handlers keeps the panel from calling into a disposed player on later
            // paints or resizes.
            if (parentControl != null && parentControl is System.Windows.Forms.Panel)
            {
                Panel parentPanel = (Panel)parentControl;
                parentPanel.Paint -= new PaintEventHandler(BitmapPlayer_Paint);
                parentPanel.SizeChanged -= new EventHandler(parentPanel_SizeChanged);

            }
            base.Dispose();
        }


       

        private void PaintOSD(Graphics frameGraphics)
        {
            // Before the first resize with a non-empty panel there is no overlay canvas, so
            // nothing is drawn.
            if (overlayBitmap == null) return;
           
            // The overlay text is redrawn only when the paint counter is 0 or exceeds the
            // configured frame rate; otherwise the cached bitmap is reused, so date, time and
            // bitrate refresh less often than frames.
            if (overlayBitmapMakeCounter > videoOptions.FrameRate || overlayBitmapMakeCounter ==0)
            {
                using (Graphics tempGraphics = Graphics.FromImage(overlayBitmap))
                {
                    tempGraphics.Clear(Color.Transparent);
                    tempGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;


                    // Overlay items are packed into at most two text lines: index 0 is the first
                    // line and index 1 is the second.
                    string[] osdString = { "", "" };
                    if (textOverlay.IsVisibleTitle)
                        AddToOSD(tempGraphics, osdString, textOverlay.Title);
                    if (textOverlay.IsVisibleDate)
                        AddToOSD(tempGraphics, osdString, DateTime.Now.ToString("dd MMMM yyyy "));
                    if (textOverlay.IsVisibleWeek)
                        AddToOSD(tempGraphics, osdString, "(" + DateTime.Now.ToString("dddd", culture.DateTimeFormat) + ")");
                    if (textOverlay.IsVisibleTime)
                        AddToOSD(tempGraphics, osdString, DateTime.Now.ToLongTimeString());

                    if (textOverlay.IsVisibleBitrate)
                    {
                        // The FPS value is truncated to an integer, and the bitrate is shown with
                        // two decimals.
                        AddToOSD(tempGraphics, osdString, "FPS: " + Convert.ToString((int)streamInfo.RealVideoFps));
                        AddToOSD(tempGraphics, osdString, "Bitrate: " + streamInfo.RealVideoBps.ToString("F2"));
                    }


                    if (osdString[0].Length > 0)
                        DrawStringWithBorder(osdString[0].Trim(), tempGraphics, overlayFont, 6, 2);

                    if (osdString[1].Length > 0)
                        DrawStringWithBorder(osdString[1].Trim(), tempGraphics, overlayFont, 6, fontSize + 6);
                }
            }
            frameGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // The cached overlay is composited at the panel origin on every Paint, whether it was
            // rebuilt this time or not.
            frameGraphics.DrawImage(overlayBitmap, 0, 0, overlayBitmap.Width, overlayBitmap.Height);
               
        }

        private void AddToOSD(Graphics g, string[] osdStrings, string addedValue)
        {
            // The candidate width is measured including the separating space, so it matches the
            // text that would actually be stored.
            SizeF sz = g.MeasureString((osdStrings[0] + " " + addedValue), overlayFont);

            // The first item always goes on line one. Each later item is added to line one while
            // the combined text stays narrower than half the panel width; otherwise it goes on
            // line two, which is not measured.
            if ((osdStrings[0].Length == 0) || (sz.Width < (parentControl.Width / 2)))
            {
                osdStrings[0] = osdStrings[0] + " " + addedValue;
            }
            else
            {
                osdStrings[1] = osdStrings[1] + " " + addedValue;
            }
        }

        private void DrawStringWithBorder(string text, Graphics g, Font font, int x, int y)
        {
            // Null graphics or empty text draws nothing.
            if ((g == null) || (text == "")) { return; }
            using (System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath())
            using (System.Drawing.Drawing2D.GraphicsPath shadowPath = new System.Drawing.Drawing2D.GraphicsPath())
            {
                StringFormat format = StringFormat.GenericTypographic;
                format.FormatFlags = StringFormatFlags.NoClip;
                format.Trimming = StringTrimming.Word;
                // The text is built as a path, along with a second copy shifted one pixel right
                // and down. The black shifted copy is filled first and the green text on top, so
                // the text gets a drop-shadow outline that stays readable on any background.
                path.AddString(text, font.FontFamily, (int)font.Style, font.Size, new Point(x, y), format);
                shadowPath.AddString(text, font.FontFamily, (int)font.Style, font.Size, new Point(x + 1, y + 1), format);
                g.FillPath(borderPen.Brush, shadowPath);
                g.FillPath(fillPen.Brush, path);
            }

        }

        #region OverridenMethods

        public override System.Drawing.Bitmap GetPicture()
        {
            Bitmap bmp = null;
            lock (lockedObject)
            {
                if (currentFrameBmp != null)
                {
                    // Returns a copy taken under the lock, so the caller owns a bitmap that later
                    // frames will not dispose. The result is null when no frame has been decoded
                    // yet.
                    bmp = new Bitmap(currentFrameBmp);
                }
            }
            return bmp;
        }

        #endregion OverridenMethods
    }
}
