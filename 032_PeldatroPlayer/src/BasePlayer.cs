/*
 * Provides the shared state and lifecycle for video players. Start, Pause, Resume and Stop move a
 * status between idle, playing and paused. A host window is attached through SetPlayWnd, and the
 * host's resize events recompute the margins around the picture. SetTitleIntoFrame draws on-screen
 * text from OsdSettings into a raw 32-bit premultiplied ARGB frame buffer, rebuilding the text at
 * intervals and otherwise reusing the last margins. Derived classes supply PlayFrame and Visible.
 * Dispose runs once: it stops the player, detaches the window, notifies end-of-disposing
 * subscribers and releases the title drawer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Peldatro.CameraStream;
using Peldatro.DirectDraw;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace Peldatro.Player
{
    public abstract class BasePlayer : IAMPlayer, IDisposable
    {
        #region fields

        /// <summary>
        /// Boxed flag that is both the disposed marker and the object Start, Pause and Dispose lock
        /// on; Dispose sets it to true once, and after that Start and Pause return without touching
        /// the status.
        /// </summary>
        protected object isDisposed = false;

        /// <summary>
        /// Handle from the last SetPlayWnd call that got past the switch; SetPlayWnd compares new
        /// handles against it to skip repeats, and ParentWindowHandle reports it.
        /// </summary>
        protected IntPtr parentControlHandle = IntPtr.Zero;
        /// <summary>
        /// Control resolved from that handle, whose Resize event this player subscribes to; null
        /// when no window is attached or the handle does not map to a Windows Forms control.
        /// </summary>
        protected Control parentControl;

        /// <summary>
        /// Margins between the host's client area and the displayed picture, set by
        /// CalcTitleOffsets and copied into the title draw parameters; left always equals right and
        /// top equals bottom.
        /// </summary>
        protected uint pictureOffsetRight;
        protected uint pictureOffsetBottom;
        protected uint pictureOffsetLeft;
        protected uint pictureOffsetTop;

        protected long displayedFramesCount;

        protected PlayerStatus _status = PlayerStatus.PLAYER_STATUS_IDLE;

        protected RGBTitleDrawHelper titleDrawHelper;
        protected OsdSettings osdSettings;
        /// <summary>
        /// Frames drawn since the OSD strings were last rebuilt; zero forces a rebuild on the next
        /// frame.
        /// </summary>
        int titleMakeCounter;
        /// <summary>
        /// Text lines handed to the title drawer; this class fills slots 0 to 3 with device title,
        /// framerate and bitrate, time, and date with weekday.
        /// </summary>
        protected string[] osdStrings = new string[5] { "", "", "", "", "" };
        /// <summary>
        /// Size of the previous frame passed to SetTitleIntoFrame; a change in its Representation
        /// forces the strings and margins to be rebuilt.
        /// </summary>
        VideoResolution lastFrameSize = new VideoResolution(0, 0);


        protected bool isImageCropEnabled = true;
        protected bool isAudioOn = false;

        protected StreamInfo streamInfo;
        protected VideoResolution resolution;
        /// <summary>
        /// Explicit overlay resolution; while null, OverlayResolution falls back to resolution.
        /// </summary>
        protected VideoResolution overlayResolution;
        protected bool isOverlayResolutionForceSet = false;

        /// <summary>
        /// Backing delegates for the CriticalError and PlayerEndDisposing events, kept as fields so
        /// each subscriber can be invoked separately with its own error handling.
        /// </summary>
        protected CriticalErrorHandler criticalError;
        protected PlayerEndDisposingHandler playerEndDisposing;

        #endregion //fields

        #region delegates
        private delegate void SetPlayWndHandler(IntPtr handle);
        public delegate void RemoveChildControlDelegate(Control child);
        #endregion

        #region ctors

        public BasePlayer()
        {
        }

        /// <summary>
        /// Audio is set through the virtual IsAudioOn property, so a derived override of its setter
        /// runs during construction.
        /// </summary>
        public BasePlayer(StreamInfo streamInfo, bool isAudioOn = false)
        {
            this.streamInfo = streamInfo;
            this.IsAudioOn = isAudioOn;
        }

        #endregion //ctors

        #region public methods

        public virtual void Start()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                {
                    return;
                }
            }
            _status = PlayerStatus.PLAYER_STATUS_PLAYING;
        }

        /// <summary>
        /// Stop does not check the disposed flag, because Dispose sets that flag before calling
        /// Stop.
        /// </summary>
        public virtual void Stop()
        {
            _status = PlayerStatus.PLAYER_STATUS_IDLE;
        }

        public virtual void Pause()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                {
                    return;
                }
            }
            _status = PlayerStatus.PLAYER_STATUS_PAUSED;
        }

        /// <summary>
        /// Goes through the virtual Start, so overrides of Start also apply on resume.
        /// </summary>
        public virtual void Resume()
        {
            Start();
        }

        public virtual HHERR_CODE SetPlayWnd(IntPtr handle)
        {
            // Passing the handle that is already attached does nothing and still returns
            // HH_ERR_NONE.
            if (handle != parentControlHandle)
            {
                try
                {
                    Control c = null;
                    if (handle != IntPtr.Zero)
                    {
                        c = Control.FromHandle(handle);
                    }

                    // The switch runs on the new control's UI thread. If the new handle has no
                    // control (zero or not a Windows Forms window), it runs on the current
                    // parent's thread, so the old Resize subscription is removed there.
                    if (c != null && c.InvokeRequired)
                    {
                        c.Invoke(new SetPlayWndHandler(this.SetPlayWndInvoke), new object[] { handle });
                    }
                    else if (c == null && parentControl != null && parentControl.InvokeRequired)
                    {
                        parentControl.Invoke(new SetPlayWndHandler(this.SetPlayWndInvoke), new object[] { handle });
                    }
                    else
                    {
                        SetPlayWndInvoke(handle);
                    }

                    // Recorded only after the switch returns, so a call that throws leaves the old
                    // handle, and a later call with the same handle tries again.
                    parentControlHandle = handle;
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    // Other failures are wrapped and tagged "disconnect" for a zero handle and
                    // "connect" otherwise.
                    throw new ParentControlInvokeException((handle == IntPtr.Zero) ? "disconnect" : "connect", ex);
                }
            }
            return HHERR_CODE.HH_ERR_NONE;
        }

        /// <summary>
        /// Moves the Resize subscription from the old control to the one behind handle, or clears
        /// parentControl for a zero handle.
        /// </summary>
        protected virtual void SetPlayWndInvoke(IntPtr handle)
        {
            try
            {
                if (parentControl != null)
                {
                    // The old control is unsubscribed only while it is still alive and is not the
                    // window being attached.
                    if (
                        !parentControl.IsDisposed
                        && !parentControl.Disposing
                        && parentControl.Handle != handle
                        )
                    {
                        parentControl.Resize -= parentControl_Resize;
                    }
                }
                if (handle != IntPtr.Zero)
                {
                    // The old size is captured before switching, so the new control's size can be
                    // compared with it.
                    var controlSize = new Size(0, 0);
                    if (parentControl != null)
                        controlSize = parentControl.Size;

                    parentControl = Control.FromHandle(handle);

                    if (parentControl != null)
                    {
                        parentControl.Resize += new EventHandler(parentControl_Resize);

                        // A control that keeps its size raises no Resize event, so the margins are
                        // recomputed here when the sizes differ. For example, 640x480 to 800x600
                        // runs the handler once now; equal sizes keep the margins computed for the
                        // old control.
                        if (controlSize != parentControl.Size)
                        {
                            if (parentControl.InvokeRequired)
                            {
                                parentControl.Invoke(new EventHandler(parentControl_Resize), parentControl, null);
                            }
                            else
                            {
                                parentControl_Resize(parentControl, null);
                            }
                        }
                    }
                }
                else
                {
                    parentControl = null;
                }
            }
            catch (Exception ex)
            {
                // Errors are published instead of thrown, so SetPlayWnd still records the new
                // handle.
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Recomputes margins from the sender's client area and the stream's resolution; without
        /// streamInfo nothing changes.
        /// </summary>
        protected virtual void parentControl_Resize(object sender, EventArgs e)
        {
            if (streamInfo != null)
            {
                var parentControl = (Control)sender;
                if (parentControl != null)
                {
                    CalcTitleOffsets(parentControl.ClientRectangle.Width, parentControl.ClientRectangle.Height, streamInfo.Resolution);
                }
            }
        }

        private void CalcTitleOffsets(int width, int height, VideoResolution resolution)
        {
            // For example, a destination rectangle at X=80, Y=0 gives left and right margins of 80
            // and top and bottom of 0.
            Rectangle Mv_DestRect = BaseDisplay.AdjustPictureSize(resolution, width, height, isImageCropEnabled);

            if (isImageCropEnabled)
            {
                pictureOffsetRight = pictureOffsetLeft = (uint)Mv_DestRect.X;
                pictureOffsetBottom = pictureOffsetTop = (uint)Mv_DestRect.Y;
            }
            else
            {
                pictureOffsetRight = pictureOffsetLeft = 0;
                pictureOffsetBottom = pictureOffsetTop = 0;
            }
        }

        public abstract void PlayFrame(object frameData);

        protected void OnCriticalError(IAMPlayer sender, Exception exception)
        {
            if (criticalError != null)
            {
                // Each subscriber runs in its own try, so one that throws does not stop the rest;
                // a thread abort ends the loop.
                foreach (CriticalErrorHandler handler in criticalError.GetInvocationList())
                {
                    try
                    {
                        handler(sender, exception);
                    }
                    catch (ThreadAbortException) { break; }
                    catch (Exception ex) { ExceptionManager.Publish(new CriticalErrorProcessingException(ex)); }
                }
            }
        }

        /// <summary>
        /// Draws the OSD text straight into the frame buffer at frameData, using the first entry of
        /// frameLineSize as the row stride.
        /// </summary>
        protected virtual void SetTitleIntoFrame(
            VideoResolution frameResolution, PixelFormat framePixFormat, IntPtr frameData, int[] frameLineSize)
        {
            if (osdSettings == null || !osdSettings.IsOsdOn)
            {
                return;
            }

            // Other pixel formats throw, but only when the OSD is switched on.
            if (framePixFormat != PixelFormat.Format32bppPArgb)
            {
                throw new NotSupportedException(string.Format(ErrorMessages.TitlePixFormatIsNotSupport, framePixFormat));
            }

            if (!IsNeedDrowTitle())
            {
                return;
            }

            // Created on the first drawn frame; the color and font are copied from OsdSettings
            // only here.
            if (titleDrawHelper == null)
            {
                titleDrawHelper = new RGBTitleDrawHelper();

                titleDrawHelper.TitleColor = osdSettings.TitleColor;
                titleDrawHelper.TitleFont = osdSettings.TitleFont;
            }

            var drawParameters = new RGBTitleDrawParameters(frameData, frameLineSize[0], osdStrings, frameResolution);

            // Rebuilds on the first frame, after a frame-size change, or once the counter passes
            // the framerate. At 25 fps the counter runs 1 to 25 with reused margins and rebuilds
            // at 26, about once per second.
            if (titleMakeCounter > osdSettings.VideoFramerate || titleMakeCounter == 0
                || lastFrameSize.Representation != frameResolution.Representation)
            {
                if (osdSettings.IsDeviceTitleShow)
                {
                    osdStrings[0] = osdSettings.DeviceTitle;
                }
                else
                {
                    osdStrings[0] = "";
                }

                if (osdSettings.IsVideoFramerateShow)
                {
                    osdStrings[1] = "FPS: " + osdSettings.VideoFramerate.ToString("F1") + " ";
                }
                else
                {
                    osdStrings[1] = "";
                }

                if (osdSettings.IsVideoBitrateShow)
                {
                    osdStrings[1] += "Bitrate: " + osdSettings.VideoBitrate.ToString("F0");
                }
                else if (osdSettings.IsVideoFramerateShow)
                {
                    osdStrings[1] = "FPS: " + osdSettings.VideoFramerate.ToString("F1") + " ";
                }

                // Read once, so the time and date lines come from the same instant.
                var displayedTime = osdSettings.DisplayedTime;
                if (osdSettings.IsTimeShow)
                {
                    osdStrings[2] = displayedTime.ToLongTimeString();
                }
                else
                {
                    osdStrings[2] = "";
                }

                if (osdSettings.IsDateShow)
                {
                    // The date keeps a trailing space so the weekday, in parentheses and in the
                    // current thread's culture, can be appended.
                    osdStrings[3] = displayedTime.ToString("dd MMMM yyyy ");
                }
                else
                {
                    osdStrings[3] = "";
                }

                if (osdSettings.IsWeekDayShow)
                {
                    osdStrings[3] += "(" + displayedTime.ToString("dddd", System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat) + ")";
                }
                else if (osdSettings.IsDateShow)
                {
                    osdStrings[3] = displayedTime.ToString("dd MMMM yyyy ");
                }

                // Fresh margins are taken only on a rebuild, so a window resize reaches the drawn
                // text at the next rebuild.
                drawParameters.top = pictureOffsetTop;
                drawParameters.left = pictureOffsetLeft;
                drawParameters.right = pictureOffsetRight;
                drawParameters.bottom = pictureOffsetBottom;

                titleMakeCounter = 0;
                drawParameters.FillTitleStrings(osdStrings);
            }
            else if (titleDrawHelper.LastDrawParams != null)
            {
                // Between rebuilds the margins from the last draw are reused.
                drawParameters.left = titleDrawHelper.LastDrawParams.left;
                drawParameters.top = titleDrawHelper.LastDrawParams.top;
                drawParameters.right = titleDrawHelper.LastDrawParams.right;
                drawParameters.bottom = titleDrawHelper.LastDrawParams.bottom;
            }

            titleMakeCounter++;
            lastFrameSize = frameResolution;

            // Alignment is read from the settings on every frame, rebuild or not.
            drawParameters.TitleAlign = osdSettings.OsdAlign;
            titleDrawHelper.DrawStrings(drawParameters);
        }

        protected virtual bool IsNeedDrowTitle()
        {
            return (osdSettings != null)
                    || (
                        osdSettings.IsDateShow &&
                        osdSettings.IsTimeShow &&
                        osdSettings.IsWeekDayShow &&
                        osdSettings.IsDeviceTitleShow &&
                        osdSettings.IsVideoBitrateShow &&
                        osdSettings.IsVideoFramerateShow
                       );
        }

        /// <summary>
        /// Replaces the settings with ones built from the overlay options and the current stream
        /// info; an existing title drawer keeps its earlier color and font.
        /// </summary>
        public void UpdateOSD(IAMTextOverlay opt)
        {
            this.osdSettings = new GroundOsdSettings(opt, this.streamInfo);
        }

        /// <summary>
        /// Marks the player disposed under the lock and then tears down in order: stop, detach the
        /// window, notify subscribers, release the drawer.
        /// </summary>
        public virtual void Dispose()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                {
                    return;
                }
                else
                {
                    isDisposed = true;
                }
            }

            // Stop runs only when the status is not idle.
            if (_status != PlayerStatus.PLAYER_STATUS_IDLE)
            {
                this.Stop();
            }

            if (parentControl != null)
            {
                // Detaching goes through SetPlayWnd, so the Resize unsubscription happens on the
                // control's UI thread.
                this.SetPlayWnd(IntPtr.Zero);
            }

            if (this.playerEndDisposing != null)
            {
                // Each subscriber gets its own try, so one that throws is published and the rest
                // still run.
                foreach (var handler in this.playerEndDisposing.GetInvocationList())
                {
                    try
                    {
                        ((PlayerEndDisposingHandler)handler)(this);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new PlayerEndDisposingProcessingException(ex));
                    }
                }
            }
            if (this.titleDrawHelper != null)
            {
                try
                {
                    // Failures while disposing the drawer are ignored, and the field is cleared
                    // either way.
                    titleDrawHelper.Dispose();
                }
                catch
                {
                }
                finally
                {
                    titleDrawHelper = null;
                }
            }
        }


        /// <summary>
        /// Determines whether only a part of the image should be displayed
        /// </summary>
        public virtual bool IsImageCropEnabled
        {
            get { return isImageCropEnabled; }
            set
            {
                isImageCropEnabled = value;
                // Margins are recomputed at once when both stream and window are known; otherwise
                // they wait for the next resize.
                if (streamInfo != null && parentControl != null)
                {
                    CalcTitleOffsets(parentControl.ClientRectangle.Width, parentControl.ClientRectangle.Height, streamInfo.Resolution);
                }
            }
        }

        public virtual bool IsAudioOn
        {
            get { return this.isAudioOn; }
            set { this.isAudioOn = value; }
        }

        public virtual PlayerStatus Status
        {
            get { return _status; }
        }

        public virtual VideoResolution Resolution
        {
            get { return this.resolution; }
        }

        public virtual VideoResolution OverlayResolution
        {
            get { return overlayResolution != null ? overlayResolution : resolution; }
            set
            {
                // Setting the same reference again raises no event.
                if (overlayResolution != value)
                {
                    overlayResolution = value;
                    // The event is raised on a thread-pool thread, and the lambda reads the field
                    // when it runs, so it reports the value current at that moment.
                    ThreadPool.QueueUserWorkItem(x => OnOverlayResolutionChanged(overlayResolution));
                }
            }
        }

        /// <summary>
        /// Принудительно установить устанавливаемое разрешение, не обращая внимания на фактическое
        /// </summary>
        public void ForceSetOverlayResolution(VideoResolution value)
        {
            this.OverlayResolution = value;
            // The flag is set after the property, so the change event has already been queued.
            this.isOverlayResolutionForceSet = true;
        }

        public virtual IntPtr ParentWindowHandle
        {
            get { return parentControlHandle; }
        }

        public virtual uint PictureOffsetX
        {
            get { return pictureOffsetLeft; }
        }

        public virtual uint PictureOffsetY
        {
            get { return pictureOffsetTop; }
        }

        public virtual long DisplayedFramesCount
        {
            get { return displayedFramesCount; }
        }

        public OsdSettings OsdSettings
        {
            get { return this.osdSettings; }
            set { this.osdSettings = value; }
        }

        public virtual string Name { get; set; }

        public abstract bool Visible { get; set; }


        public virtual Rectangle ZoomRect { get; set; }
        #endregion //public methods

        public virtual Bitmap GetPicture()
        {
            // The base player returns null unless a derived class overrides this.
            return null;
        }

        #region IMirageAxPlayer Members
        /// <summary>
        /// Critical error occured event
        /// </summary>
        public event CriticalErrorHandler CriticalError
        {
            // Removing before combining keeps at most one copy of a handler, so subscribing twice
            // has the same effect as subscribing once; the accessors are synchronized on the
            // instance.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { criticalError = (CriticalErrorHandler)Delegate.Remove(criticalError, value); criticalError = (CriticalErrorHandler)Delegate.Combine(criticalError, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { criticalError = (CriticalErrorHandler)Delegate.Remove(criticalError, value); }
        }

        public event PlayerEndDisposingHandler PlayerEndDisposing
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { playerEndDisposing = (PlayerEndDisposingHandler)Delegate.Remove(playerEndDisposing, value); playerEndDisposing = (PlayerEndDisposingHandler)Delegate.Combine(playerEndDisposing, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { playerEndDisposing = (PlayerEndDisposingHandler)Delegate.Remove(playerEndDisposing, value); }
        }

        #endregion

        #region Overlay Resolution Changed event

        public event EventHandler<VideoResolutionChangeEventArgs> OverlayResolutionChanged;

        /// <summary>
        /// Subscribers run on the thread-pool thread queued by the OverlayResolution setter.
        /// </summary>
        private void OnOverlayResolutionChanged(VideoResolution overlayResolution)
        {
            if (this.OverlayResolutionChanged != null)
            {
                this.OverlayResolutionChanged(this, new VideoResolutionChangeEventArgs(overlayResolution));
            }
        }

        #endregion
        
        #region Player Failed event

        public event EventHandler PlayerFailed;

        protected void OnPlayerFailed()
        {
            if (this.PlayerFailed != null)
            {
                // Subscribers receive an empty VideoResolutionChangeEventArgs as the event data.
                this.PlayerFailed(this, new VideoResolutionChangeEventArgs());
            }
        }
        #endregion

    }
}
