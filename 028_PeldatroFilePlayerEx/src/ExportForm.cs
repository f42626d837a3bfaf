/*
 * Lets the user pick the start and end of an interval in a recording, previews the frame at each
 * end, and hands the interval to ExportProgressForm to write an AVI file. Load expects
 * TimeSpanBound and SourceStream to be set already; it fills both time scales with the stream's
 * data spans, puts the fingers on the first and last data, and starts one FramePresenter that is
 * moved between the two preview panels. Dragging a scale enables a 100 ms timer whose thread-pool
 * callback draws the nearest intra frame, and mouse-up draws the final position on the UI thread;
 * both serialize on timeSettingLock. The scale, picker and double-click handlers keep scales,
 * pickers and the minimum interval consistent, using isSoftwareChanged to ignore picker events
 * they raise themselves. The stream context saved when SourceStream is assigned is restored on
 * FormClosing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.CameraStream;
using Peldatro.RecordFileStream;
using VideoSource;
using VisualComponents;
using System.Timers;
using Peldatro.FilePlayer;
using System.Globalization;

namespace Peldatro.FilePlayerEx
{
    public partial class ExportForm : Form
    {        
        /// <summary>
        /// Horizontal gap between the two group boxes, measured once in Load from the designer
        /// layout and kept fixed by OnResize.
        /// </summary>
        int groupBoxGap;

        /// <summary>
        /// A single presenter serves both preview panels; SetPlayWnd retargets it before each draw.
        /// It is null before Load and after FormClosing, which turns DrawCurState into a no-op.
        /// </summary>
        FramePresenter framePresenter = null;

        /// <summary>
        /// Stream state saved by the SourceStream setter; it is restored and cleared when the
        /// stream is replaced or the form closes, so the stream returns to that saved context after
        /// the seeks made for previews.
        /// </summary>
        SourceStreamContext sourceStreamContext;
        /// <summary>
        /// Cached in Load so the timer thread can pass them to SetPlayWnd without reading
        /// Control.Handle off the UI thread.
        /// </summary>
        IntPtr begVideoPanelHandle = IntPtr.Zero;
        IntPtr endVideoPanelHandle = IntPtr.Zero;

        /// <summary>
        /// Last frame drawn in each panel; null tells DrawBegFrame or DrawEndFrame to look one up
        /// again. endFrames caches the GOP group fetched for the end preview and is reset to null
        /// whenever the end time changes.
        /// </summary>
        RawFrame begFrame = null;
        RawFrame endFrame = null;
        List<RawFrame> endFrames = null;

        /// <summary>
        /// Lets DrawFrameCurrentScale enable or disable the export button through BeginInvoke; the
        /// argument is a boxed bool.
        /// </summary>
        delegate void SwitchExportButtonEnablingDelegate(object enabled);
        SwitchExportButtonEnablingDelegate switchExportButtonEnablingHandler;

        /// <summary>
        /// True while this code writes picker values itself, so the picker ValueChanged handlers
        /// return at once. It starts true so picker assignments made before Load finishes are
        /// ignored.
        /// </summary>
        bool isSoftwareChanged = true;
        /// <summary>
        /// Minimum distance in seconds between start and end, enforced by the scale handler, both
        /// picker handlers and btnExport_Click.
        /// </summary>
        int minimumIntervalSeconds = 4;

        /// <summary>
        /// Boxed bool read through Convert.ToBoolean; true while a preview draw started by
        /// DrawFrameCurrentScale is running.
        /// </summary>
        object isTimeSetting = false;

        /// <summary>
        /// Guards isTimeSetting and the preview draw between the timer thread and the UI thread.
        /// </summary>
        readonly object timeSettingLock = new object();

        /// <summary>
        /// The getter returns the stored instance itself, and the picker handlers change its bounds
        /// in place.
        /// </summary>
        public TimeSpanBound TimeSpanBound
        {
            get
            {
                return setTimeSpanBound;
            }
            set
            {
                // A clone is stored rather than the caller's instance, since this form later moves
                // its bounds.
                setTimeSpanBound = (TimeSpanBound)value.Clone();

                // Clamped into the DateTimePicker range because these times end up in picker Value
                // properties, which throw ArgumentOutOfRangeException outside MinDate and MaxDate.
                if (setTimeSpanBound.lowBound < DateTimePicker.MinimumDateTime)
                    setTimeSpanBound.lowBound = DateTimePicker.MinimumDateTime;

                if (setTimeSpanBound.highBound > DateTimePicker.MaximumDateTime)
                    setTimeSpanBound.highBound = DateTimePicker.MaximumDateTime;

                // Drops the milliseconds and moves to the next whole second, e.g. 10:00:00.250
                // becomes 10:00:01.000, and 10:00:00.000 also becomes 10:00:01.000.
                setTimeSpanBound.lowBound = setTimeSpanBound.lowBound.AddMilliseconds(-setTimeSpanBound.lowBound.Millisecond);
                setTimeSpanBound.lowBound = setTimeSpanBound.lowBound.AddSeconds(1);

                // The rounding can pass the high bound: low 10:00:00.200 and high 10:00:00.600
                // give low 10:00:01, so the two are swapped to keep low not above high.
                if (setTimeSpanBound.lowBound > setTimeSpanBound.highBound)
                {
                    DateTime dt = setTimeSpanBound.lowBound;
                    setTimeSpanBound.lowBound = setTimeSpanBound.highBound;
                    setTimeSpanBound.highBound = dt;
                }
               
                // The start and end scales each get their own clone, so the picker handlers update
                // all three bounds separately.
                begTimeSpanBound = (TimeSpanBound)setTimeSpanBound.Clone();
                endTimeSpanBound = (TimeSpanBound)setTimeSpanBound.Clone();
            }
        }

        TimeSpanBound begTimeSpanBound;
        TimeSpanBound endTimeSpanBound;
        TimeSpanBound setTimeSpanBound;

        SourceStream sourceStream;
        public SourceStream SourceStream
        {
            get
            {
                return sourceStream;
            }
            set
            {
                // Returns the previous stream to its saved context before switching to the new
                // one.
                if (sourceStream != null && sourceStreamContext != null)
                {
                    sourceStream.RestoreContext(sourceStreamContext);
                    sourceStreamContext = null;
                }

                sourceStream = value;

                if (sourceStream != null)
                {
                    sourceStreamContext = sourceStream.SaveContext();

                    // Scales are only filled here when TimeSpanBound was assigned first; with the
                    // opposite order Load does the filling.
                    if (begTimeSpanBound != null)
                    {
                        List<TimeSpanBound> bounds = sourceStream.GetTimeSpanBounds(begTimeSpanBound);
                        begTimeScale.Fill(bounds);
                    }

                    if (endTimeSpanBound != null)
                    {
                        List<TimeSpanBound> bounds = sourceStream.GetTimeSpanBounds(endTimeSpanBound);
                        endTimeScale.Fill(bounds);
                    }
                }
            }
        }

        bool isOsdOn = false;
        public bool IsOsdOn
        {
            get
            {
                return isOsdOn;
            }
            set
            {
                // Stored even without a presenter; Load copies the stored value into the presenter
                // it creates.
                isOsdOn = value;
                if (framePresenter != null)
                {
                    framePresenter.IsOsdOn = isOsdOn;
                }
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread; it is
        /// enabled only between MouseDown and MouseUp on a time scale.
        /// </summary>
        System.Timers.Timer changeTimeTimer;

        public ExportForm()
        {
            // Culture is set before InitializeComponent so ComponentResourceManager.ApplyResources
            // picks up resources for the application UI culture.
            InitLanguage();

            InitializeComponent();

            this.Icon = OEMResources.Items.FormIcon;
            
            changeTimeTimer = new System.Timers.Timer();
            changeTimeTimer.Interval = 100;
            changeTimeTimer.Elapsed += new ElapsedEventHandler(changeTimeTimer_Elapsed);

            // Drag handling is wired here rather than in the designer file; MouseDown starts the
            // preview timer and MouseUp stops it.
            endTimeScale.MouseDown += new MouseEventHandler(endTimeScale_MouseDown);
            endTimeScale.MouseUp += new MouseEventHandler(endTimeScale_MouseUp);

            begTimeScale.MouseDown += new MouseEventHandler(begTimeScale_MouseDown);
            begTimeScale.MouseUp += new MouseEventHandler(begTimeScale_MouseUp);
        }

        /// <summary>
        /// Runs on a pool thread each 100 ms during a drag. The lock keeps it from overlapping a
        /// mouse-up draw, and it skips the tick when no scale is being dragged or a draw is still
        /// running.
        /// </summary>
        void changeTimeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (timeSettingLock)
            {
                if (currentScale == null || Convert.ToBoolean(isTimeSetting))
                {
                    return;
                }

                // Pool threads do not carry the UI thread's culture, so it is set on each tick
                // before drawing.
                Thread.CurrentThread.CurrentCulture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                Thread.CurrentThread.CurrentUICulture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;

                DrawFrameCurrentScale();
            }
        }

        TimeScale currentScale = null;
        DateTime currentScaleTime = DateTime.MinValue;

        /// <summary>
        /// Caller must hold timeSettingLock and currentScale must be non-null. Draws only when the
        /// scale time differs from the last drawn time: seeks the nearest intra frame, points the
        /// presenter at the matching panel, resets it, plays the intra frame and then the next
        /// video frame, and keeps that second frame as begFrame or endFrame so a resize redraws it.
        /// </summary>
        public void DrawFrameCurrentScale()
        {
            DateTime dt = currentScale.CurrentAbsoluteTime;
            // DateTime.MinValue from the scale is treated as no time, and nothing is drawn.
            if (dt != DateTime.MinValue)
            {
                if (currentScaleTime != dt && (Convert.ToBoolean(isTimeSetting) == false))
                {
                    // BeginInvoke only queues the button change to the UI thread, so it does not
                    // block while this thread holds the lock, whichever thread is calling.
                    isTimeSetting = true;
                    this.BeginInvoke(switchExportButtonEnablingHandler, new object[] { false });

                    try
                    {
                        RawFrame frame = sourceStream.GetNearIntraFrame(dt);

                        if (frame != null && framePresenter != null)
                        {
                            if (currentScale == begTimeScale)
                            {
                                framePresenter.SetPlayWnd(begVideoPanelHandle);
                            }
                            else
                            {
                                framePresenter.SetPlayWnd(endVideoPanelHandle);
                            }

                            frame.isExtraordinary = true;

                            framePresenter.Reset();
                            framePresenter.PlayFrame(frame);

                            // A null from GetNextFrame leaves begFrame or endFrame null, which
                            // sends later redraws back to their own lookup paths.
                            frame = sourceStream.GetNextFrame(FrameType.Video);
                            framePresenter.PlayFrame(frame);

                            if (currentScale == begTimeScale)
                            {
                                begFrame = frame;
                            }
                            else
                            {
                                endFrame = frame;
                            }

                            // Updated only after a frame was drawn, so a failed lookup is tried
                            // again on the next tick.
                            currentScaleTime = dt;
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(ex);
                        return;
                    }
                    finally
                    {
                        // Runs on every exit, including the early returns in the catch blocks, so
                        // the busy flag is always cleared and the export button re-enabled.
                        isTimeSetting = false;
                        this.BeginInvoke(switchExportButtonEnablingHandler, new object[] { true });
                    }
                }
            }
        }

        void SwitchExportButtonEnabling(object enable)
        {
            btnExport.Enabled = (bool)enable;
        }

        /// <summary>
        /// Stopping the timer does not cancel a tick already running; the lock waits for it and the
        /// isTimeSetting check skips drawing if a draw is still marked busy. The final position is
        /// then drawn on the UI thread only if the finger moved since the last draw.
        /// </summary>
        void begTimeScale_MouseUp(object sender, MouseEventArgs e)
        {
            changeTimeTimer.Enabled = false;

            if (currentScaleTime != begTimeScale.CurrentAbsoluteTime)
            {

                Cursor = Cursors.WaitCursor;

                lock (timeSettingLock)
                {
                    if (Convert.ToBoolean(isTimeSetting) == false)
                    {
                        DrawFrameCurrentScale();
                    }
                }

                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// A press during a running draw is ignored. Otherwise the scale and its current time
        /// become the baseline, so timer ticks draw only after the finger actually moves.
        /// </summary>
        void begTimeScale_MouseDown(object sender, MouseEventArgs e)
        {
            if (Convert.ToBoolean(isTimeSetting) == false)
            {                
                currentScale = sender as TimeScale;
                currentScaleTime = currentScale.CurrentAbsoluteTime;
                changeTimeTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Same as begTimeScale_MouseUp, comparing against the end scale's time.
        /// </summary>
        void endTimeScale_MouseUp(object sender, MouseEventArgs e)
        {
            changeTimeTimer.Enabled = false;

            if (currentScaleTime != endTimeScale.CurrentAbsoluteTime)
            {
                Cursor = Cursors.WaitCursor;

                lock (timeSettingLock)
                {
                    if (Convert.ToBoolean(isTimeSetting) == false)
                    {
                        DrawFrameCurrentScale();
                    }
                }

                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Same as begTimeScale_MouseDown; sender decides which scale the timer draws.
        /// </summary>
        void endTimeScale_MouseDown(object sender, MouseEventArgs e)
        {
            if (Convert.ToBoolean(isTimeSetting) == false)
            {
                currentScale = sender as TimeScale;
                currentScaleTime = currentScale.CurrentAbsoluteTime;
                changeTimeTimer.Enabled = true;
            }
        }
        
        /// <summary>
        /// A failure is published and otherwise ignored, leaving the thread culture unchanged.
        /// </summary>
        void InitLanguage()
        {
            try
            {
                CultureInfo ci = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        private void ExportForm_Load(object sender, EventArgs e)
        {
            // Created here, so DrawFrameCurrentScale has a delegate to invoke only after Load.
            switchExportButtonEnablingHandler = new SwitchExportButtonEnablingDelegate(SwitchExportButtonEnabling);

            // Reading Handle creates the panel windows if they do not exist yet, so the cached
            // handles are valid for the timer thread.
            begVideoPanelHandle = begVideoPanel.Handle;
            endVideoPanelHandle = endVideoPanel.Handle;

            begTimeScale.BorderStyle = BorderStyle.None;
            endTimeScale.BorderStyle = BorderStyle.None;

            groupBoxGap = groupBox2.Left - groupBox1.Right;

            // With no data spans in the requested range the user is warned and the form closes
            // without creating a presenter.
            if (setTimeSpanBound != null)
            {
                List<TimeSpanBound> bounds = sourceStream.GetTimeSpanBounds(setTimeSpanBound);
                if (bounds.Count == 0)
                {
                    MessageBox.Show(Peldatro.FilePlayerEx.Messages.DataIsNotReady, Peldatro.FilePlayerEx.Messages.Attention,  MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.Visible = false;
                    this.Close();
                    return;
                }

                // Both scales show the same spans; the start finger goes to the first data and the
                // end finger to the last. isSoftwareChanged is still true here, so the picker
                // assignments below do not trigger the picker handlers.
                begTimeScale.Fill(bounds);
                begTimeScale.SetFingerToDataBegin();

                endTimeScale.Fill(bounds);
                endTimeScale.SetFingerToDataEnd();

                begTimePicker.Value = begDatePicker.Value = begTimeScale.CurrentAbsoluteTime;
                endTimePicker.Value = endDatePicker.Value = endTimeScale.CurrentAbsoluteTime;
            }          

            // Created on the start panel with audio muted and volume at minimum; previews are
            // retargeted per panel later.
            framePresenter = new FramePresenter(begVideoPanel.Handle); 

            framePresenter.IsImageCropEnabled = false;            
            framePresenter.IsOsdOn = isOsdOn;

            framePresenter.Volume = framePresenter.VolumeMin;
            framePresenter.IsAudioOn = false;

            framePresenter.Visible = true;
            framePresenter.Start();

            // From here on the picker handlers act on user edits.
            isSoftwareChanged = false;
        }

        /// <summary>
        /// DoEvents processes pending messages, including painting, before the first synchronous
        /// draw of both previews.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            Application.DoEvents();

            base.OnShown(e);

            DrawCurState();

            Cursor = Cursors.Default;
            btnExport.Enabled = true;
        }

        /// <summary>
        /// Splits the client width evenly while keeping the gap, e.g. width 805 and gap 5 give two
        /// boxes of 400 with the second starting 5 pixels after the first, and redraws both
        /// previews.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            if (groupBox1.Width + groupBox2.Width + groupBoxGap != this.ClientRectangle.Width)
            {
                groupBox1.Width = groupBox2.Width = (this.ClientRectangle.Width - groupBoxGap) / 2;
                groupBox2.Left = groupBox1.Right + groupBoxGap;
                DrawCurState();
            }
        }

        void DrawCurState()
        {
            if (framePresenter != null)
            {
                DrawBegFrame();
                DrawEndFrame();
            }
        }

        /// <summary>
        /// Without a cached frame it steps forward 2 s at a time from the scale time (10:00:00,
        /// 10:00:02, 10:00:04 …) until an intra frame is found or the next step passes the right
        /// bound, moving the finger and syncing the pickers. It then plays the frame and keeps
        /// feeding following video frames until the presenter reports a successful decode or the
        /// stream returns null.
        /// </summary>
        void DrawBegFrame()
        {
            if (sourceStream != null)
            {
                try
                {
                    while (begFrame == null)
                    {                        
                        begFrame = sourceStream.GetNearIntraFrame(begTimeScale.CurrentAbsoluteTime);
                        if (begFrame == null)
                        {
                            DateTime begDT = begTimeScale.CurrentAbsoluteTime.AddSeconds(2);
                            if (begDT > begTimeScale.RightTimeBound)
                            {                                
                                break;
                            }
                            else
                            {
                                begTimeScale.CurrentAbsoluteTime = begDT;
                            }
                        }
                        else
                        {
                            // Guarded so begPicker_ValueChanged does not react to this assignment.
                            isSoftwareChanged = true;
                            begDatePicker.Value = begTimePicker.Value = begTimeScale.CurrentAbsoluteTime;
                            isSoftwareChanged = false;
                        }
                    }

                    if (begFrame != null)
                    {
                        framePresenter.SetPlayWnd(begVideoPanel.Handle);

                        begFrame.isExtraordinary = true;
                        framePresenter.PlayFrame(begFrame);

                        // begFrame ends up as the last frame fed, or null if the stream ran out,
                        // in which case the next redraw searches again.
                        while (!framePresenter.LastDecodedVideoFrame.decodeSuccess)
                        {
                            begFrame = sourceStream.GetNextVideoFrame();
                            if (begFrame == null)
                            {
                                break;
                            }
                            begFrame.isExtraordinary = true;
                            framePresenter.PlayFrame(begFrame);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex);
                    return;
                }                
            }
        }

        /// <summary>
        /// A frame left by a drag is played directly. Otherwise a GOP group is fetched at the end
        /// time, stepping back 2 s until one is found or the next step would fall before the left
        /// bound; the finger and pickers move to that time and the whole group is played. endFrames
        /// stays cached so a resize replays it without another fetch.
        /// </summary>
        void DrawEndFrame()
        {
            if (sourceStream != null)
            {
                try
                {
                    framePresenter.SetPlayWnd(endVideoPanel.Handle);

                    if (endFrame == null)
                    {
                        if (endFrames == null)
                        {
                            endFrames = new List<RawFrame>();

                            DateTime dt = endTimeScale.CurrentAbsoluteTime;

                            while (endFrames.Count == 0)
                            {
                                try
                                {
                                    sourceStream.GetGopGroup(dt, endFrames);
                                }
                                catch (ThreadAbortException)
                                {
                                    return;
                                }
                                catch (Exception ex)
                                {
                                    // A failed fetch is published with the stream's file name and
                                    // the loop steps back another 2 s.
                                    ExceptionManager.Publish(new DrawEndExportFrameException(this.sourceStream.FileFullName, ex));
                                }

                                if (endFrames.Count == 0)
                                {
                                    DateTime endDT = dt.AddSeconds(-2);
                                    if (endDT < endTimeScale.LeftTimeBound)
                                    {
                                        break;
                                    }
                                    dt = endDT;
                                }
                            }                           

                            // If the search gave up, dt is the last time tried, and the finger and
                            // pickers still move there.
                            isSoftwareChanged = true;
                            endTimeScale.CurrentAbsoluteTime = endDatePicker.Value = endTimePicker.Value = dt;
                            isSoftwareChanged = false;
                        }

                        if (endFrames.Count > 0)
                        {
                            framePresenter.PlayFrame(endFrames);
                        }
                    }
                    else
                    {
                        endFrame.isExtraordinary = true;
                        framePresenter.PlayFrame(endFrame);
                    }

                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex);
                    return;
                }                
            }
        }

        /// <summary>
        /// Presenter errors during Dispose are swallowed; nulling it makes any later DrawCurState
        /// do nothing. The stream's saved context is then restored.
        /// </summary>
        private void ExportForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (framePresenter != null)
            {
                try
                {
                    framePresenter.Dispose();
                }
                catch 
                {
                }
                finally
                {
                    framePresenter = null;
                }
            }
            
            
            if (sourceStream != null && sourceStreamContext != null)
            {
                sourceStream.RestoreContext(sourceStreamContext);
                sourceStreamContext = null;
            }
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Rejects an end before the start, then an end closer than minimumIntervalSeconds minus
        /// one second: with 4 s and start 10:00:00, end 10:00:02.9 is refused and 10:00:03
        /// accepted. Any exception is published without a message box.
        /// </summary>
        private void btnExport_Click(object sender, EventArgs e)
        {
            try
            {
                if (endTimeScale.CurrentAbsoluteTime < begTimeScale.CurrentAbsoluteTime)
                {
                    MessageBox.Show(Messages.IncorrectIntervalInput, Messages.Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    if (endTimeScale.CurrentAbsoluteTime < begTimeScale.CurrentAbsoluteTime.AddSeconds(minimumIntervalSeconds - 1))
                    {
                        MessageBox.Show(string.Format(Messages.MinimalInterval, minimumIntervalSeconds), Messages.Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {   
                        // Suggested name is built from the start time as
                        // day-month-year_hour-minute with an .avi extension.
                        saveFileDialog.FileName = begTimeScale.CurrentAbsoluteTime.ToString("dd-MM-yyyy_HH-mm") + ".avi";

                        if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                        {
                            ExportProgressForm pbForm = new ExportProgressForm();

                            pbForm.TimeSpanBound = new TimeSpanBound(begTimeScale.CurrentAbsoluteTime, endTimeScale.CurrentAbsoluteTime);

                            pbForm.SourceStream = sourceStream;
                            pbForm.IsAudioExported = cbAudio.Checked;
                            pbForm.FileFullName = saveFileDialog.FileName;
                            // The check is case-insensitive and looks anywhere in the name: "clip"
                            // becomes "clip.avi", while "Clip.AVI" and "a.avi.bak" stay as they
                            // are.
                            if (!pbForm.FileFullName.ToLower().Contains(".avi"))
                                pbForm.FileFullName += ".avi";

                            if (pbForm.ShowDialog(this) == DialogResult.OK)
                            {
                                MessageBox.Show(Messages.ExportCompleted, Messages.Notification, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Keeps each scale at least minimumIntervalSeconds from the other side's picker value.
        /// With the end picker at 10:00:10, moving the start scale to 10:00:08 passes 10:00:06, so
        /// the scale is pushed back to 10:00:06 and the pickers are left unchanged. MinValue is
        /// ignored.
        /// </summary>
        void timeScale_CurrentTimeChanged(object sender, DateTime currentTime)
        {
            if (currentTime != DateTime.MinValue)
            {
                Application.DoEvents();

                TimeScale ts = (TimeScale)sender;
                isSoftwareChanged = true;
                if (ts == begTimeScale)
                {
                    if (DateTime.Compare(currentTime, endTimePicker.Value.AddSeconds(-minimumIntervalSeconds)) <= 0)
                    {
                        begTimePicker.Value = begDatePicker.Value = currentTime;
                    }
                    else
                    {
                        ts.CurrentAbsoluteTime = endTimePicker.Value.AddSeconds(-minimumIntervalSeconds);
                    }
                }
                else
                {
                    if (DateTime.Compare(currentTime, begTimePicker.Value.AddSeconds(minimumIntervalSeconds)) >= 0)
                    {
                        endTimePicker.Value = endDatePicker.Value = currentTime;
                    }
                    else
                    {
                        ts.CurrentAbsoluteTime = begTimePicker.Value.AddSeconds(minimumIntervalSeconds);
                    }
                }
                isSoftwareChanged = false;
            }
        }

        /// <summary>
        /// Left double-click zooms in to 25% of the visible span and right double-click zooms out
        /// to 250%, limited to setTimeSpanBound; then the finger goes to the first or last data,
        /// the pickers follow, and the preview is redrawn.
        /// </summary>
        void timeScale_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            TimeScale ts = (TimeScale)sender;

            TimeSpanBound curTimeSpanBound = new TimeSpanBound(ts.LeftTimeBound, ts.RightTimeBound);

            // Zooming out stops once the full set range is shown; zooming in stops below a
            // 2-minute span.
            if (e.Button == MouseButtons.Right && (curTimeSpanBound.lowBound == setTimeSpanBound.lowBound && curTimeSpanBound.highBound == setTimeSpanBound.highBound))
            {
                return;
            }

            if (e.Button == MouseButtons.Left && curTimeSpanBound.TotalMinutes < 2)
            {
                return;
            }

            int scale = e.Button == MouseButtons.Left ? 25 : 250;

            // Splits the new span by click position: a 40-minute view clicked at x=100 of 400
            // gives ratio 0.25, so left zoom yields 2.5 min before and 7.5 min after the clicked
            // time.
            Double leftRatio = (Double)e.X / ts.Width;

            Double rightRatio = 1 - leftRatio;

            TimeSpan leftSpan = TimeSpan.FromMilliseconds(curTimeSpanBound.TotalMilliseconds * scale / 100 * leftRatio);
            TimeSpan rightSpan = TimeSpan.FromMilliseconds(curTimeSpanBound.TotalMilliseconds * scale / 100 * rightRatio);

            if (e.Button == MouseButtons.Left)
            {
                DateTime range = ts.GetValueByPoint(e.X);
                // If the click point has no time, the bounds stay as they were and the same range
                // is refilled.
                if (range != DateTime.MinValue)
                {
                    curTimeSpanBound.lowBound = range - leftSpan;
                    curTimeSpanBound.highBound = range + rightSpan;
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // Zoom-out grows low by rightSpan and high by leftSpan. If low would pass the set
                // low, low is pinned there and the rest goes to high: set low 9:00, current 9:30,
                // 75 + 25 min added gives high += 100 − 30 = 70 min.
                if (curTimeSpanBound.lowBound - rightSpan <= setTimeSpanBound.lowBound)
                {
                    curTimeSpanBound.highBound += (rightSpan + leftSpan) - (setTimeSpanBound.lowBound - curTimeSpanBound.lowBound);
                    curTimeSpanBound.lowBound = setTimeSpanBound.lowBound;
                }
                else if (curTimeSpanBound.highBound + leftSpan >= setTimeSpanBound.highBound)
                {
                    curTimeSpanBound.lowBound -= (rightSpan + leftSpan) - (setTimeSpanBound.highBound - curTimeSpanBound.highBound);
                    curTimeSpanBound.highBound = setTimeSpanBound.highBound;
                }
                else
                {
                    curTimeSpanBound.lowBound -= rightSpan;
                    curTimeSpanBound.highBound += leftSpan;
                }
            }

            // Final clamp so neither bound leaves the set range.
            if (curTimeSpanBound.lowBound < setTimeSpanBound.lowBound)
            {
                curTimeSpanBound.lowBound = setTimeSpanBound.lowBound;
            }
            if (curTimeSpanBound.highBound > setTimeSpanBound.highBound)
            {
                curTimeSpanBound.highBound = setTimeSpanBound.highBound;
            }

            List<TimeSpanBound> bounds = sourceStream.GetTimeSpanBounds(curTimeSpanBound);
            // If the range has no data the scale keeps its previous view.
            if (bounds.Count == 0)
            {
                return;
            }

            ts.Fill(bounds);            

            if (e.Button == MouseButtons.Right)
            {
                // After a zoom-out Fill, the scale bounds are forced to the computed range
                // wherever they differ.
                if (ts.LeftTimeBound != curTimeSpanBound.lowBound)
                {
                    ts.LeftTimeBound = curTimeSpanBound.lowBound;
                }
                if (ts.RightTimeBound != curTimeSpanBound.highBound)
                {
                    ts.RightTimeBound = curTimeSpanBound.highBound;
                }
            }

            if (ts == begTimeScale)
            {
                ts.SetFingerToDataBegin(true);
                // MinValue means the finger found no time, so pickers and preview are left as they
                // were.
                if (ts.CurrentAbsoluteTime == DateTime.MinValue)
                {
                    return;
                }

                isSoftwareChanged = true;
                begDatePicker.Value = ts.CurrentAbsoluteTime;
                begTimePicker.Value = ts.CurrentAbsoluteTime;
                isSoftwareChanged = false;

                // Clearing the cache makes DrawBegFrame look a frame up at the new position.
                begFrame = null;
                DrawBegFrame();
            }
            else
            {
                ts.SetFingerToDataEnd(true);
                if (ts.CurrentAbsoluteTime == DateTime.MinValue)
                {
                    return;
                }

                isSoftwareChanged = true;
                endDatePicker.Value = ts.CurrentAbsoluteTime;
                endTimePicker.Value = ts.CurrentAbsoluteTime;
                isSoftwareChanged = false;

                // Both end caches are cleared so DrawEndFrame fetches a new GOP group.
                endFrames = null;
                endFrame = null;
                DrawEndFrame();
            }
        }

        /// <summary>
        /// Combines the date picker's date with the time picker's time of day, clamps to the
        /// stream's first time or to minimumIntervalSeconds before the end picker (with a warning),
        /// and writes the result back.
        /// </summary>
        private void begPicker_ValueChanged(object sender, EventArgs e)
        {
            if (isSoftwareChanged)
            {
                return;
            }

            isSoftwareChanged = true;

            DateTime newBegTime = begDatePicker.Value.Date + begTimePicker.Value.TimeOfDay;
            if (DateTime.Compare(sourceStream.LowTimeBound, newBegTime) > 0)
            {
                MessageBox.Show(string.Format(Messages.IncorrectLowBoundInput, sourceStream.LowTimeBound.ToString("dd.MM.yyyy HH:mm:ss")), Messages.Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                newBegTime = sourceStream.LowTimeBound;
            }
            else if (DateTime.Compare(newBegTime, endTimePicker.Value.AddSeconds(-minimumIntervalSeconds)) > 0)
            {
                MessageBox.Show(Messages.LowBoundLargerHighBound, Messages.Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                newBegTime = endTimePicker.Value.AddSeconds(-minimumIntervalSeconds);
            }
            // These assignments raise ValueChanged again, which returns early because
            // isSoftwareChanged is true.
            begDatePicker.Value = begTimePicker.Value = newBegTime;

            // A start earlier than the set range widens it: both scales are refilled, the finger
            // goes to the first data, and all three low bounds follow the finger.
            if (DateTime.Compare(newBegTime, setTimeSpanBound.lowBound) < 0)
            {
                setTimeSpanBound.lowBound = newBegTime;

                List<TimeSpanBound> bounds = sourceStream.GetTimeSpanBounds(setTimeSpanBound);
                begTimeScale.Fill(bounds);
                endTimeScale.Fill(bounds);

                begTimeScale.SetFingerToDataBegin();

                begTimeSpanBound.lowBound = begTimeScale.CurrentAbsoluteTime; 
                endTimeSpanBound.lowBound = begTimeScale.CurrentAbsoluteTime;
                setTimeSpanBound.lowBound = begTimeScale.CurrentAbsoluteTime;
            }
            else
            {
                begTimeScale.CurrentAbsoluteTime = newBegTime;

                int fingerPosition = begTimeScale.GetFingerPosition();

                // Walks left pixel by pixel, stopping at 0, until a pixel with data is found, then
                // snaps the finger to that pixel's time.
                while (!begTimeScale.CheckIsDataExistFingerPosition(fingerPosition) && fingerPosition > 0)
                {
                    fingerPosition--;
                }

                if (begTimeScale.GetFingerPosition() != fingerPosition)
                {
                    DateTime range = begTimeScale.GetValueByPoint(fingerPosition);
                    if (range != DateTime.MinValue)
                    {
                        begTimeScale.CurrentAbsoluteTime = range;
                    }
                }
            }

            isSoftwareChanged = false;

            // Cleared so DrawBegFrame looks a frame up at the new time.
            begFrame = null;
            DrawBegFrame();
        }

        /// <summary>
        /// Mirror of begPicker_ValueChanged for the end: clamps to the stream's last time or
        /// minimumIntervalSeconds after the start picker, widens the set range upward when needed,
        /// and otherwise snaps right to the nearest pixel with data.
        /// </summary>
        private void endPicker_ValueChanged(object sender, EventArgs e)
        {
            if (isSoftwareChanged)
            {
                return;
            }

            isSoftwareChanged = true;

            DateTime newEndTime = endDatePicker.Value.Date + endTimePicker.Value.TimeOfDay;
            if (DateTime.Compare(sourceStream.HighTimeBound, newEndTime) < 0)
            {
                MessageBox.Show(string.Format(Messages.IncorrectHighBoundInput, sourceStream.HighTimeBound.ToString("dd.MM.yyyy HH:mm:ss")), Messages.Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                newEndTime = sourceStream.HighTimeBound;
            }
            else if (DateTime.Compare(begTimePicker.Value.AddSeconds(minimumIntervalSeconds), newEndTime) > 0)
            {
                MessageBox.Show(Messages.HighBoundSmallerLowBound, Messages.Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                newEndTime = begTimePicker.Value.AddSeconds(minimumIntervalSeconds);
            }

            endDatePicker.Value = endTimePicker.Value = newEndTime;

            if (DateTime.Compare(newEndTime, setTimeSpanBound.highBound) > 0)
            {
                setTimeSpanBound.highBound = newEndTime;

                List<TimeSpanBound> bounds = sourceStream.GetTimeSpanBounds(setTimeSpanBound);
                begTimeScale.Fill(bounds);
                endTimeScale.Fill(bounds);

                endTimeScale.SetFingerToDataEnd();
                
                begTimeSpanBound.highBound = endTimeScale.CurrentAbsoluteTime;
                endTimeSpanBound.highBound = endTimeScale.CurrentAbsoluteTime;
                setTimeSpanBound.highBound = endTimeScale.CurrentAbsoluteTime;
            }
            else
            {
                endTimeScale.CurrentAbsoluteTime = newEndTime;

                int fingerPosition = endTimeScale.GetFingerPosition();

                // Walks right up to the scale width until a pixel with data is found.
                while (!endTimeScale.CheckIsDataExistFingerPosition(fingerPosition) && fingerPosition < endTimeScale.Width)
                {
                    fingerPosition++;
                }

                if (endTimeScale.GetFingerPosition() != fingerPosition)
                {
                    DateTime range = endTimeScale.GetValueByPoint(fingerPosition);
                    if (range != DateTime.MinValue)
                    {
                        endTimeScale.CurrentAbsoluteTime = range;
                    }
                }
            }

            isSoftwareChanged = false;

            // Both end caches are cleared so DrawEndFrame fetches a GOP group at the new end time.
            endFrames = null;
            endFrame = null;
            DrawEndFrame();
        }
    }
}
