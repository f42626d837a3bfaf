/*
 * Drives playback of time-stamped video files into a single video panel. A background thread wakes
 * every 500 ms, takes the next file from the playback list, builds or reuses a preloaded graph for
 * it, and moves the graph towards the requested play state. Callers change that state only
 * indirectly, through the requested status, the shared clock point and the file list, which the
 * thread reads on its next tick. Graphs that are finished or replaced are stopped and disposed on
 * later ticks. Init must come before anything plays, and Dispose stops the thread so that Init can
 * start a new one later.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Peldatro.ApplicationEnviroment;
using Peldatro.DirectShowFilterInterfaces;
using DirectShowLib;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using VisualComponents;

namespace Peldatro.FilePlayer
{
    public class FilePlayerController : IDisposable
    {
        /// <summary>
        /// Recorded by the constructor and restored on the panel border when the controller is
        /// deselected.
        /// </summary>
        protected Color initBorderColor;

        public string deviceName = "";

        /// <summary>
        /// When true, a chosen next file starts only once generalTimePoint reaches its time point;
        /// when false, it starts as soon as one is chosen.
        /// </summary>
        public bool isSynchronized = true;
        /// <summary>
        /// When true, the list wraps to its first file after the last one, and files are not
        /// removed from the list when a multi-file graph starts them.
        /// </summary>
        public bool isCyclical;

        public bool isAudioDisabled;

        /// <summary>
        /// Key into playbackFiles of the file being played; DateTime.MaxValue means there is none.
        /// </summary>
        protected DateTime curFileTimePoint = DateTime.MaxValue;

        /// <summary>
        /// DateTime.MaxValue means no next file is chosen yet; DateTime.MinValue means the list
        /// lookup found no following file, and then the control loop neither starts nor chooses
        /// one.
        /// </summary>
        protected DateTime nextFileTimePoint = DateTime.MaxValue;
        /// <summary>
        /// Graph built ahead of time for nextFileTimePoint, so that the switch to the next file
        /// does not wait for graph creation.
        /// </summary>
        protected FileVideoGraph nextGraph;

        /// <summary>
        /// Graphs waiting to be stopped and disposed by the control thread; the list is also the
        /// lock object used by Selected.
        /// </summary>
        protected List<FileVideoGraph> deadGraphs = new List<FileVideoGraph>();

        /// <summary>
        /// The status callers asked for; the control loop compares it with curStatus each tick and
        /// calls Start, Pause or Stop while they differ.
        /// </summary>
        protected PlayerStatus reqStatus = PlayerStatus.Stopped;
        protected PlayerStatus curStatus = PlayerStatus.Stopped;

        /// <summary>
        /// Shared clock point set through playerClockingHandler; it gates synchronized starts and
        /// is forwarded to multi-file graphs.
        /// </summary>
        protected DateTime generalTimePoint = DateTime.MaxValue;
        protected bool isGeneralTimePointChanged;

        protected Thread playersControlThread;

        /// <summary>
        /// Starts signaled, is reset by Init when the control thread starts, and is set again by
        /// Dispose, which ends the loop. While it is set, the PlaybackFiles setter is allowed to
        /// replace the list.
        /// </summary>
        private ManualResetEvent stopSignal = new ManualResetEvent(true);

        private Bitmap capturedPicture;
        private DateTime capturedPictureRecordDateTime = DateTime.MinValue;
        public bool isFileInfoOnPictureShow;
        protected bool isSelected;
        /// <summary>
        /// int.MinValue marks "not yet known" for both volumes; the control loop then falls back to
        /// the graph's minimum volume.
        /// </summary>
        protected int curVolume = int.MinValue;
        protected int fixedVolume = int.MinValue;

        private string curPlayingFile = string.Empty;
        /// <summary>
        /// Set when a multi-file graph reports the end of the current file; IsPlayingExecuted
        /// counts the 3 seconds after it.
        /// </summary>
        private DateTime lastFilePlayingEnd = DateTime.MinValue;

        protected object nextFileTimePointLock = new object();

        protected FileVideoGraph curGraph;
        public PlaybackFileList playbackFiles = new PlaybackFileList(1);

        protected VideoPanel videoPanel;
        /// <summary>
        /// Auto-reset event that starts signaled. Dispose takes it for its whole run, and Init
        /// waits for it so that it does not start while Dispose is still running.
        /// </summary>
        protected AutoResetEvent disposeFree = new AutoResetEvent(true);

        public bool Selected
        {
            get { return isSelected; }
            set
            {
                // Nothing changes when the value is the same or there is no panel, so the volume
                // is saved and restored only on a real change.
                if ((isSelected != value) && (videoPanel != null))
                {
                    isSelected = value;
                    videoPanel.BorderColor = isSelected ? Color.Lime : initBorderColor;
                    var lockWasTaken = false;
                    try
                    {
                        Monitor.Enter(deadGraphs, ref lockWasTaken);
                        // Selecting restores the volume saved on the last deselect. Deselecting
                        // saves the current volume and mutes the graph down to its minimum.
                        if ((isSelected) && (fixedVolume != int.MinValue) && (curGraph != null))
                        {
                            curGraph.Volume = fixedVolume;
                        }
                        else
                        {
                            if ((!isSelected) && (curGraph != null))
                            {
                                fixedVolume = curGraph.Volume;
                                curGraph.Volume = curGraph.MinVolumeValue;
                            }
                        }
                    }
                    finally
                    {
                        if (lockWasTaken)
                        {
                            Monitor.Exit(deadGraphs);
                        }
                    }
                }
            }
        }

        public FileVideoGraph Graph
        {
            get { return curGraph; }
        }

        public Bitmap CapturedPictureWithoutTitle
        {
            get
            {
                return curGraph == null ? null : curGraph.CapturedPictureWithoutTitle;
            }
        }

        public Bitmap NewestCapturedPictureWithoutTitle
        {
            get
            {
                return curGraph == null ? null : curGraph.NewestCapturedPictureWithoutTitle;
            }
        }

        public VideoPanel Panel
        {
            get { return videoPanel; }
        }

        public string Name
        {
            get { return videoPanel == null ? "" : videoPanel.Name; }
            set
            {
                if (videoPanel != null) videoPanel.Name = value;
            }
        }

        public bool Visible
        {
            get { return videoPanel == null ? true : videoPanel.Visible; }
            set { if (videoPanel != null) videoPanel.Visible = value; }
        }

        public Size Size
        {
            get { return videoPanel == null ? new Size() : videoPanel.Size; }
            set { if (videoPanel != null) videoPanel.Size = value; }
        }

        public Point Location
        {
            get { return videoPanel == null ? new Point() : videoPanel.Location; }
            set { if (videoPanel != null) videoPanel.Location = value; }
        }

        public bool IsOccupied
        {
            get { return playbackFiles.Count > 0; }
        }

        /// <summary>
        /// Multi-file graphs report their own current file through the start and end events. For
        /// single-file graphs, the name is looked up in the list by the current time point.
        /// </summary>
        public virtual string PlaybackFile
        {
            get
            {
                return curGraph != null
                    ? (curGraph.IsMultiFileSupport ? curPlayingFile
                      : (curFileTimePoint == DateTime.MaxValue ? string.Empty : playbackFiles[curFileTimePoint]))
                    : string.Empty;
            }
        }

        public bool IsPlayingExecuted
        {
            // Stays true for 3 seconds after a file ends, so a short gap between files still
            // counts as playing.
            get { return (PlaybackFile != string.Empty) || ((DateTime.Now - lastFilePlayingEnd).TotalSeconds < 3); }
        }

        public string PlayingFileInfo
        {
            get { return (curGraph != null ? curGraph.PlayingFileInfo : ""); }
            set
            {
                if (curGraph != null)
                {
                    curGraph.PlayingFileInfo = value;
                }
            }
        }

        public bool IsClosed
        {
            get { return (playersControlThread == null); }
        }

        public PlaybackFileList PlaybackFiles
        {
            get { return playbackFiles; }
            set
            {
                // The wait succeeds at once while the control thread is not running, because
                // stopSignal is then set. While the thread runs, the wait times out after 500 ms
                // and the list cannot be swapped.
                if (stopSignal.WaitOne(500, false))
                {
                    playbackFiles = value;
                }
                else
                {
                    throw new PlaybackFileListNotFreeException(Name);
                }
            }
        }

        public event MouseDownHandler MouseDownHandlers
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Removing before adding keeps one delegate from being registered twice, so the
                // handler runs once per event. The Synchronized attribute makes add and remove
                // lock the instance.
                mouseDownHandlers -= value;
                mouseDownHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { mouseDownHandlers -= value; }
        }

        public event MouseMoveHandler MouseMoveHandlers
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                mouseMoveHandlers -= value;
                mouseMoveHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { mouseMoveHandlers -= value; }
        }

        public event MouseClickHandler MouseClickHandlers
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                mouseClickHandlers -= value;
                mouseClickHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { mouseClickHandlers -= value; }
        }

        public event MouseDoubleClickHandler MouseDoubleClickHandlers
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                mouseDoubleClickHandlers -= value;
                mouseDoubleClickHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { mouseDoubleClickHandlers -= value; }
        }

        private MouseDownHandler mouseDownHandlers;
        private MouseMoveHandler mouseMoveHandlers;
        private MouseClickHandler mouseClickHandlers;
        private MouseDoubleClickHandler mouseDoubleClickHandlers;

        public event ControllerFileStartPlayHandler ControllerFileStartPlayHandlers
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                controllerFileStartPlayHandlers -= value;
                controllerFileStartPlayHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { controllerFileStartPlayHandlers -= value; }
        }

        protected ControllerFileStartPlayHandler controllerFileStartPlayHandlers;

        /// <summary>
        /// Comparison for sorting controllers: null controllers, then controllers without a panel,
        /// come first; the rest are ordered by the number in their panel names.
        /// </summary>
        public static int CompareFilePlayerControllerPanel(FilePlayerController x, FilePlayerController y)
        {
            if (x == null)
            {
                if (y == null) return 0;
                else return -1;
            }
            if (y == null)
                return 1;
            if (x.videoPanel == null)
            {
                if (y.videoPanel == null) return 0;
                return -1;
            }
            if (y.videoPanel == null)
                return 1;
            // The panel name must have an integer from character index 10 onward. Comparing the
            // numbers, not the strings, puts 3 before 12.
            if (Convert.ToInt32(x.videoPanel.Name.Substring(10)) > Convert.ToInt32(y.videoPanel.Name.Substring(10)))
            {
                return 1;
            }
            if (Convert.ToInt32(x.videoPanel.Name.Substring(10)) < Convert.ToInt32(y.videoPanel.Name.Substring(10)))
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// The panel's mouse events are forwarded to this controller's own events, with the
        /// controller as the sender.
        /// </summary>
        public FilePlayerController(VideoPanel videoPanel)
        {
            this.videoPanel = videoPanel;
            this.videoPanel.MouseClick += videoPanel_MouseClick;
            this.videoPanel.MouseDoubleClick += videoPanel_MouseDoubleClick;
            this.videoPanel.MouseDown += videoPanel_MouseDown;
            this.videoPanel.MouseMove += videoPanel_MouseMove;
            initBorderColor = this.videoPanel.BorderColor;
        }

        public virtual void Init(DateTime timePoint)
        {
            // Taking the auto-reset event consumes its signal, so it is set again straight away;
            // the wait only confirms that no Dispose is running. If one has held it for 2 seconds,
            // Init throws.
            if (!disposeFree.WaitOne(2000, false))
            {
                throw new TimeoutPreviousDisposingWaitingException(Name);
            }

            disposeFree.Set();

            // The clock point is stored before the thread starts, so the thread's first
            // synchronized check already has it.
            playerClockingHandler(timePoint);

            // A second Init while the thread is running only updates the clock point.
            if (playersControlThread == null)
            {
                stopSignal.Reset();
                playersControlThread = new Thread(PlayersControlMethod);
                playersControlThread.CurrentCulture = playersControlThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                playersControlThread.Name = "FilePlayerController_" + Name;
                playersControlThread.Start();
            }
        }

        protected virtual void CreateVideoGraph(ref FileVideoGraph graph, string fileName)
        {
            try
            {
                graph = new FileVideoGraph();
                graph.CreateFileGraph(fileName, isAudioDisabled);
                // New graphs start muted; the control loop applies the stored volume when a graph
                // becomes current.
                graph.Volume = graph.MinVolumeValue;
                graph.IsFileInfoOnPictureShow = isFileInfoOnPictureShow;
                graph.ClipCompletedHandlers += graph_ClipCompletedHandlers;
            }
            catch (Exception e)
            {
                // A graph that failed part-way is disposed, and the caller's reference becomes
                // null. The wrapping exception type makes the control loop stop.
                if (graph != null)
                {
                    graph.Dispose();
                    graph = null;
                }
                throw new DirectShowGraphCreatingException(fileName, e);
            }
        }

        /// <summary>
        /// Start, Stop and Pause update curStatus only after the graph call succeeds. After any
        /// other exception is published, the status still differs from reqStatus, and the control
        /// loop retries on its next tick.
        /// </summary>
        public virtual void Start()
        {
            try
            {
                if ((curGraph != null) &&
                    (curGraph.Status != PlayerStatus.Playing))
                {
                    curGraph.Start();
                    curStatus = PlayerStatus.Playing;
                }
            }
            catch (ThreadAbortException)
            {
                //do nothing;
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(new PlayerStartException(PlaybackFile, e));
            }
        }

        public virtual void Stop()
        {
            try
            {
                if ((curGraph != null) &&
                    (curGraph.Status != PlayerStatus.Stopped))
                {
                    curGraph.Stop();
                    curStatus = PlayerStatus.Stopped;
                }
            }
            catch (ThreadAbortException)
            {
                //do nothing;
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(new PlayerStopException(PlaybackFile, e));
            }
        }

        public virtual void Pause()
        {
            try
            {
                if ((curGraph != null) &&
                    (curGraph.Status == PlayerStatus.Playing))
                {
                    curGraph.Pause();
                    curStatus = PlayerStatus.Paused;
                }
            }
            catch (ThreadAbortException)
            {
                //do nothing;
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(new PlayerPauseException(PlaybackFile, e));
            }
        }

        /// <summary>
        /// Each tick runs these steps in order: promote the next file to current, apply the
        /// requested status, retire one dead graph step, preload or choose the next file, and
        /// forward a changed clock point.
        /// </summary>
        protected virtual void PlayersControlMethod()
        {
            try
            {
                while (!stopSignal.WaitOne(500, false))
                {
                    try
                    {
                        if (curGraph == null)
                        {
                            // With isSynchronized, the chosen file waits until the shared clock
                            // reaches its time point. For example, a next point of 10:00:05 and a
                            // clock of 10:00:03 mean the file waits and is checked again on later
                            // ticks.
                            if (nextFileTimePoint != DateTime.MinValue)
                            {
                                if ((isSynchronized && (nextFileTimePoint <= generalTimePoint))
                                    || (!isSynchronized && (nextFileTimePoint != DateTime.MaxValue)))
                                {
                                    curFileTimePoint = nextFileTimePoint;

                                    // Uses the preloaded graph if one exists; otherwise the graph
                                    // is built now, and that delays this tick.
                                    if (nextGraph != null)
                                    {
                                        curGraph = nextGraph;
                                        nextGraph = null;
                                    }
                                    else
                                    {
                                        CreateVideoGraph(ref curGraph, playbackFiles[curFileTimePoint]);
                                    }
                                    // Marks the next slot as empty so that the selection step
                                    // below looks up the file after this one.
                                    nextFileTimePoint = DateTime.MaxValue;
                                }
                            }

                            // This block runs only on the tick where curGraph was just filled,
                            // because the enclosing branch needs curGraph to have been null.
                            if (curGraph != null)
                            {
                                curGraph.SetDisplayControl(videoPanel);

                                // On the first graph there is no stored volume yet, so the graph's
                                // minimum is used.
                                if (curVolume == int.MinValue)
                                {
                                    curVolume = curGraph.MinVolumeValue;
                                }
                                curGraph.Volume = curVolume;

                                if (curGraph.IsMultiFileSupport)
                                {
                                    // A multi-file graph gets a clone of the list and plays
                                    // through it itself. From then on this controller follows
                                    // progress only through the start and end events.
                                    playbackFiles.isStartAcknowledgementRequired = true;

                                    curGraph.SetPlaybackFileList((PlaybackFileList)playbackFiles.Clone());

                                    curGraph.FileStartPlayHandlers += curGraph_FileStartPlayHandlers;
                                    curGraph.FileEndPlayHandlers += curGraph_FileEndPlayHandlers;
                                }
                            }
                        }

                        if ((curGraph != null) &&
                            (curStatus != reqStatus))
                        {
                            if (reqStatus == PlayerStatus.Playing)
                            {
                                Start();
                                // For single-file graphs, the start event is raised here each time
                                // Start is issued, which also happens when resuming from a pause.
                                // A failing handler is wrapped and published by the outer catch,
                                // and the loop goes on.
                                if ((!curGraph.IsMultiFileSupport) && (controllerFileStartPlayHandlers != null))
                                {
                                    var filePath = "";
                                    try
                                    {
                                        filePath = playbackFiles[curFileTimePoint];
                                        controllerFileStartPlayHandlers(this, filePath, curFileTimePoint);
                                    }
                                    catch (Exception e)
                                    {
                                        throw new FileStartProcessingException(filePath, e);
                                    }
                                }
                            }
                            else if (reqStatus == PlayerStatus.Paused)
                            {
                                Pause();
                            }
                            else if (reqStatus == PlayerStatus.Stopped)
                            {
                                Stop();
                            }
                        }

                        // Each tick handles the first dead graph in one step: if it is not stopped
                        // yet, the graph is stopped; on a later tick it is disposed and removed,
                        // and the removal holds the lock.
                        if (deadGraphs.Count > 0)
                        {
                            if (deadGraphs[0].Status != PlayerStatus.Stopped)
                            {
                                deadGraphs[0].Stop();
                            }
                            else
                            {
                                deadGraphs[0].Dispose();
                                var lockWasTaken = false;
                                try
                                {
                                    Monitor.Enter(deadGraphs, ref lockWasTaken);
                                    deadGraphs.RemoveAt(0);
                                }
                                finally
                                {
                                    if (lockWasTaken)
                                    {
                                        Monitor.Exit(deadGraphs);
                                    }
                                }
                            }
                        }

                        // Only single-file graphs need the controller to preload and choose files;
                        // a multi-file graph walks its own list.
                        if ((curGraph == null) || (!curGraph.IsMultiFileSupport))
                        {
                            if ((nextFileTimePoint != DateTime.MaxValue) &&
                                (nextFileTimePoint != DateTime.MinValue) &&
                                (nextGraph == null))
                            {
                                // Preloading happens before the choice below, so a file chosen on
                                // this tick gets its graph built on the next tick.
                                CreateVideoGraph(ref nextGraph, playbackFiles[nextFileTimePoint]);
                            }

                            if ((playbackFiles.Count > 0) && (nextFileTimePoint == DateTime.MaxValue))
                            {
                                if (curGraph == null)
                                {
                                    // With no current graph the list starts from its first file;
                                    // otherwise the file after the current one is looked up.
                                    playbackFiles.GetFirstFile(out nextFileTimePoint);
                                }
                                else
                                {
                                    playbackFiles.GetNextFile(curGraph.FileName, out nextFileTimePoint);
                                    // DateTime.MinValue from the lookup means the current file was
                                    // the last one. In cyclic mode the choice wraps to the first
                                    // file.
                                    if (isCyclical && (nextFileTimePoint == DateTime.MinValue))
                                    {
                                        playbackFiles.GetFirstFile(out nextFileTimePoint);
                                    }
                                }
                            }
                        }

                        // The flag is cleared even without a multi-file graph, so a clock change
                        // reaches such a graph only if it is current at that tick.
                        if (isGeneralTimePointChanged)
                        {
                            if ((curGraph != null) && curGraph.IsMultiFileSupport)
                            {
                                curGraph.SetPlayerClockingMark(generalTimePoint);
                            }

                            isGeneralTimePointChanged = false;
                        }

                        // Processes pending Windows messages queued to this thread before the next
                        // 500 ms wait.
                        Application.DoEvents();
                    }
                    catch (ThreadAbortException)
                    {
                        // Resetting the abort lets the thread break out and still run the graph
                        // cleanup below, after Dispose has aborted it.
                        Thread.ResetAbort();
                        break;
                    }
                    catch (Exception exceptionOne)
                    {
                        ExceptionManager.Publish(exceptionOne);

                        // A graph that cannot be built ends the thread, so the loop does not retry
                        // the same file every tick.
                        if (exceptionOne is DirectShowGraphCreatingException)
                        {
                            break;
                        }
                    }
                }
                // After the loop, the current and preloaded graphs join the dead list, and all of
                // them are stopped and disposed before the thread exits.
                if (curGraph != null)
                {
                    deadGraphs.Add(curGraph);
                    curGraph = null;
                }
                if (nextGraph != null)
                {
                    deadGraphs.Add(nextGraph);
                    nextGraph = null;
                }

                // Unlike the loop, this drain does not wait between passes. It repeats until every
                // graph reports Stopped and has been disposed.
                while (deadGraphs.Count > 0)
                {
                    if (deadGraphs[0].Status != PlayerStatus.Stopped)
                    {
                        deadGraphs[0].Stop();
                    }
                    else
                    {
                        deadGraphs[0].Dispose();
                        var lockWasTaken = false;
                        try
                        {
                            Monitor.Enter(deadGraphs, ref lockWasTaken);
                            deadGraphs.RemoveAt(0);
                        }
                        finally
                        {
                            if (lockWasTaken)
                            {
                                Monitor.Exit(deadGraphs);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Signals Init and Dispose even when the thread ends through an exception.
                disposeFree.Set();
            }
        }

        /// <summary>
        /// Keeps the volume for the next graph and hands the finished graph to the dead list. The
        /// next tick then promotes the next file.
        /// </summary>
        protected virtual void graph_ClipCompletedHandlers(object sender)
        {
            if (curGraph != null)
            {
                curVolume = curGraph.Volume;
                curGraph.Stop();
                deadGraphs.Add(curGraph);
                curGraph = null;
            }
            // Resetting curStatus makes the next graph differ from reqStatus, so the loop starts
            // it when the requested status is Playing.
            curStatus = PlayerStatus.Stopped;
        }

        protected void curGraph_FileStartPlayHandlers(string fileName, DateTime timeTag)
        {
            curPlayingFile = fileName;

            // Outside cyclic mode, played files leave the list. This also keeps IsOccupied in step
            // with what is left to play.
            if (!isCyclical)
            {
                playbackFiles.DeleteFile(fileName);
            }

            if (controllerFileStartPlayHandlers != null)
            {
                controllerFileStartPlayHandlers(this, fileName, timeTag);
            }
        }

        protected void curGraph_FileEndPlayHandlers(string fileName, DateTime timeTag)
        {
            // Only the end of the file currently marked as playing clears it; a late end event
            // from an earlier file is ignored.
            if (curPlayingFile == fileName)
            {
                curPlayingFile = string.Empty;
                lastFilePlayingEnd = DateTime.Now;
            }
        }

        /// <summary>
        /// Saves the newest frame as a JPEG named after the device, with backslashes turned into
        /// underscores, followed by the capture time in the form yyyy-MM-dd_HH-mm-ss. Failures
        /// reach the caller as exceptions.
        /// </summary>
        public void SaveCaptureFrame(string pictureDirectory)
        {
            if (curGraph == null) return;

            var captureDateTime = DateTime.Now;
            try
            {
                capturedPicture = curGraph.NewestCapturedPictureWithoutTitle;
                if (capturedPicture == null)
                {
                    throw new FrameCaptureException();
                }

                var di = new System.IO.DirectoryInfo(pictureDirectory);
                if (!di.Exists)
                {
                    throw new CapturedDirectoryNotFoundException(pictureDirectory);
                }

                var fileName = deviceName.Replace("\\", "_") + "_" + captureDateTime.ToString("yyyy-MM-dd") + "_" + captureDateTime.ToString("HH-mm-ss") + ".jpg";
                System.IO.FileStream fileStream = null;
                try
                {
                    fileStream = new System.IO.FileStream(pictureDirectory + "\\" + fileName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);

                    capturedPicture.Save(fileStream, ImageFormat.Jpeg);
                    MessageBox.Show(string.Format(Messages.MSG_FileSaved, fileName, pictureDirectory), Messages.Notification, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception e)
                {
                    throw new FileSavingException(pictureDirectory + "\\" + fileName, e);
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Dispose();
                    }
                }
            }
            finally
            {
                // The captured bitmap is released on every path, including failures before the
                // file is written.
                if (capturedPicture != null)
                {
                    capturedPicture.Dispose();
                }
                capturedPicture = null;
            }
        }

        public void PrintCaptureFrame(bool isDefaultPrinterUsed)
        {
            if (curGraph == null) return;

            try
            {
                capturedPicture = curGraph.NewestCapturedPictureWithoutTitle;
                // CurrentTime is in seconds inside the file. A file at 10:00:00 and CurrentTime
                // 12.5 give a recording time of 10:00:12.5.
                capturedPictureRecordDateTime = curFileTimePoint.AddMilliseconds(curGraph.CurrentTime * 1000);
                if (capturedPicture == null)
                {
                    throw new FrameCaptureException();
                }

                // The picture stays in the field until printing is over, because the PrintPage
                // handler reads it from there.
                var pd = new PrintDocument();
                pd.PrintPage += printFrame_PrintPage;

                try
                {
                    // Without the default printer, nothing is printed unless the user confirms the
                    // dialog.
                    if (!isDefaultPrinterUsed)
                    {
                        var printSettings = new PrintDialog();
                        printSettings.AllowCurrentPage = true;
                        printSettings.AllowPrintToFile = true;
                        printSettings.ShowHelp = true;
                        printSettings.Document = pd;
                        printSettings.UseEXDialog = false;

                        if (printSettings.ShowDialog() == DialogResult.OK)
                        {
                            pd.Print();
                        }
                    }
                    else
                    {
                        pd.Print();
                    }
                }
                finally
                {
                    pd.Dispose();
                }
            }
            finally
            {
                if (capturedPicture != null)
                {
                    capturedPicture.Dispose();
                }
                capturedPicture = null;
            }
        }

        /// <summary>
        /// Prints one page: an information line at the top margin, then the frame scaled to fit the
        /// rest of the margin box.
        /// </summary>
        private void printFrame_PrintPage(object sender, PrintPageEventArgs e)
        {
            if (capturedPicture != null)
            {
                var printDateTime = DateTime.Now;

                var additionalInfoFont = 8; //pt

                var f = new Font("Arial", additionalInfoFont, FontStyle.Regular, GraphicsUnit.Point);
                var lineHeight = f.GetHeight(e.Graphics);
                string printingText =
                  Messages.Camera + ": " + deviceName + ",    "
                  + Messages.PrintingDateTime + ": " + printDateTime.ToLongDateString() + ", " + printDateTime.ToLongTimeString() + ",    "
                  + Messages.RecordingDateTime + ": " + capturedPictureRecordDateTime.ToLongDateString() + ", " + capturedPictureRecordDateTime.ToLongTimeString();
                e.Graphics.DrawString(printingText, f, Brushes.Black, e.MarginBounds.Left, e.MarginBounds.Top, StringFormat.GenericTypographic);

                // The DPI factors cancel out, which leaves the margin size divided by the picture
                // size. Example: with a 720×576 picture, a 650×900 margin and a line height of 13,
                // wScale ≈ 0.903 and hScale ≈ 1.517, so the picture is drawn at about 650×520.
                var wScale = e.Graphics.DpiX / capturedPicture.Width;
                var hScale = e.Graphics.DpiY / capturedPicture.Height;
                wScale *= e.MarginBounds.Width / e.Graphics.DpiX;
                // Two line heights are kept for the text line above the image.
                hScale *= (e.MarginBounds.Height - 2 * lineHeight) / e.Graphics.DpiY;
                // The smaller factor keeps the aspect ratio while making the picture fit both the
                // width and the height.
                var scale = Math.Min(wScale, hScale);

                e.Graphics.DrawImage(capturedPicture, e.MarginBounds.Left, e.MarginBounds.Top + 2 * lineHeight, capturedPicture.Width * scale, capturedPicture.Height * scale);
            }
            e.HasMorePages = false;
        }

        /// <summary>
        /// Only records the request; the control thread acts on it within about 500 ms.
        /// </summary>
        public virtual void PlayerStatusChangedHandler(PlayerStatus status)
        {
            reqStatus = status;
        }

        /// <summary>
        /// The change flag is raised only when the value differs, so repeated ticks with the same
        /// point do not resend it to the graph.
        /// </summary>
        public virtual void playerClockingHandler(DateTime timePoint)
        {
            if (generalTimePoint != timePoint)
            {
                generalTimePoint = timePoint;
                isGeneralTimePointChanged = true;
            }
        }

        private void videoPanel_MouseDown(object sender, MouseEventArgs e)
        {
            if (mouseDownHandlers != null)
            {
                mouseDownHandlers(this, e);
            }
        }

        private void videoPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (mouseMoveHandlers != null)
            {
                mouseMoveHandlers(this, e);
            }
        }

        private void videoPanel_MouseClick(object sender, MouseEventArgs e)
        {
            if (mouseClickHandlers != null)
            {
                mouseClickHandlers(this, e);
            }
        }

        private void videoPanel_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (mouseDoubleClickHandlers != null)
            {
                mouseDoubleClickHandlers(this, e);
            }
        }

        public virtual void Dispose()
        {
            // A zero timeout makes a second, concurrent Dispose return at once instead of waiting.
            if (!disposeFree.WaitOne(0, false))
            {
                return;
            }

            try
            {
                // Setting the signal ends the control loop. If the thread has not finished within
                // 500 ms, it is aborted, and its abort handler still runs the graph cleanup.
                stopSignal.Set();
                if (playersControlThread != null)
                {
                    try
                    {
                        if (!playersControlThread.Join(500))
                        {
                            playersControlThread.Abort();
                        }
                    }
                    finally
                    {
                        // A null thread makes IsClosed true and lets a later Init start a new
                        // thread.
                        playersControlThread = null;
                    }
                }
                if (Selected)
                {
                    // Deselecting saves and mutes the volume before the stored volumes are cleared
                    // below.
                    Selected = false;
                }
                if (playbackFiles.Count > 0)
                {
                    // A fresh list replaces the old one, because the multi-file graph only held a
                    // clone of it.
                    playbackFiles = new PlaybackFileList(1);
                }
                deviceName = "";
                var lockWasTaken = false;
                var temp = nextFileTimePointLock;
                try
                {
                    Monitor.Enter(temp, ref lockWasTaken);
                    curFileTimePoint = nextFileTimePoint = DateTime.MaxValue;
                }
                finally
                {
                    if (lockWasTaken)
                    {
                        Monitor.Exit(temp);
                    }
                }
                // Resetting the time points, volumes and status to their initial values lets a
                // later Init start as if the controller were new.
                curVolume = fixedVolume = int.MinValue;
                curStatus = PlayerStatus.Stopped;
            }
            finally
            {
                disposeFree.Set();
            }
        }
    }
}
