/*
 * Shows a recorded video archive as a tree and plays it back. The tree has four levels: channel,
 * month, day and time interval. A channel, month or day node shows a month grid (31 day rows by 24
 * hour columns) or a day grid (24 hour rows by twelve five-minute columns). Each recording run in
 * those grids is a coloured label. Hovering a label previews frames in a pop-up, and
 * double-clicking it jumps to the matching interval node. An interval node plays in the
 * single-player panel. The PlayFiles overloads or the Load handler fill the tree. Tree children
 * are loaded lazily in BeforeExpand, and AfterSelect switches panels by node level. All of these
 * share one SourceStream, one FramePresentController and the lastSelectedNode guard. A ten-second
 * timer appends newly recorded intervals while today's footage plays, and FormClosing tears
 * everything down in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Collections;
using Peldatro.Security;
using Peldatro.RecordStorage;
using Peldatro.RecordFileStream;
using Peldatro.CameraStream;
using Peldatro.Player;
using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.FilePlayer;
using OEMResources;
using Peldatro.ApplicationEnviroment;

namespace Peldatro.FilePlayerEx
{
    public partial class MonthGridPlayerForm : Form
    {
        /// <summary>
        /// Orders tree nodes by the type of their Tag: channel tags by IP text and then channel
        /// number, date tags newest first, and interval tags in the reverse of TimeSpanBound's own
        /// CompareTo. Any other pairing falls back to comparing node text. Both arguments are taken
        /// as TreeNodes.
        /// </summary>
        private class DeviceListTreeViewSorter : IComparer
        {
            #region IComparer Members

            public int Compare(Object x, Object y)
            {
                TreeNode firstNode = x as TreeNode;
                TreeNode secondNode = y as TreeNode;

                // Only when both tags are ConString values are they compared field by field; equal
                // tags short-circuit to 0 before any string work.
                if (secondNode.Tag is ConString && firstNode.Tag is ConString)
                {
                    if (((ConString)firstNode.Tag).Equals(((ConString)secondNode.Tag)))
                        return 0;

                    // The IPs are compared as the strings ToolsClass.IPtoString returns, so the
                    // order is textual rather than numeric; equal IP text falls through to the
                    // channel number.
                    int result = String.Compare(ToolsClass.IPtoString(((ConString)firstNode.Tag).ip),
                        ToolsClass.IPtoString(((ConString)secondNode.Tag).ip));

                    if (result == 0)
                        result = ((ConString)firstNode.Tag).channel.CompareTo(((ConString)secondNode.Tag).channel);

                    return result;
                }

                if (secondNode.Tag is DateTime && firstNode.Tag is DateTime)
                {
                    // The arguments are swapped, so a later month or day sorts before an earlier
                    // one and the newest date appears at the top of its parent.
                    return DateTime.Compare((DateTime)secondNode.Tag, (DateTime)firstNode.Tag);
                }

                if (secondNode.Tag is TimeSpanBound && firstNode.Tag is TimeSpanBound)
                {
                    // The swapped arguments reverse whatever order TimeSpanBound.CompareTo
                    // defines, so interval siblings follow the opposite of that order.
                    return ((TimeSpanBound)secondNode.Tag).CompareTo((TimeSpanBound)firstNode.Tag);
                }

                // Reached for mixed tag types and for the empty-text placeholder children, whose
                // Tag is null.
                return String.Compare(firstNode.Text, secondNode.Text);
            }

            #endregion
        }

        #region Temp private class TimeIntervalLabel

        /// <summary>
        /// A coloured bar that stands for the span from lowBound to highBound. It maps the mouse's
        /// x position linearly to a time and draws a black vertical "finger" line while the pointer
        /// is over it.
        /// </summary>
        class TimeIntervalLabel : Label
        {
            public DateTime CurrentTime
            {
                get {
                    // Gives DateTime.MinValue when either bound was never set or the pointer is
                    // not over the label; callers test for MinValue before using the result.
                    if (lowBound == DateTime.MinValue || highBound == DateTime.MinValue) return DateTime.MinValue;
                    if (!isFocused) return DateTime.MinValue;
                    
                    // Uses the live cursor position, not an event argument. Example: bounds
                    // 10:00:00 to 10:10:00 (600000 ms), width 200, mouse x 50 gives 600000 * 50 /
                    // 200 = 150000 ms, so 10:02:30.
                    return lowBound.AddMilliseconds((highBound - lowBound).TotalMilliseconds * this.PointToClient(MousePosition).X / this.Width);
                }
            }

            /// <summary>
            /// The finger position in the parent panel's coordinates; the form centres lblMessage
            /// on it. When the pointer is outside the label this is Left - 1, because fingerPos is
            /// -1.
            /// </summary>
            public int FingerPos {
                get { return this.Left + fingerPos; }
            }

            DateTime lowBound = DateTime.MinValue;
            DateTime highBound = DateTime.MinValue;
            bool isFocused;
            /// <summary>
            /// -1 means no finger line is drawn and the pointer is outside the label.
            /// </summary>
            int fingerPos = -1;

            /// <summary>
            /// The bounds are fixed for the label's lifetime; a new label is created whenever the
            /// grid is rebuilt.
            /// </summary>
            public TimeIntervalLabel(DateTime lowBound, DateTime highBound) : base()
            {
                this.lowBound = lowBound;
                this.highBound = highBound;
            }

            protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
            {
                base.OnPaint(e);

                // The line is drawn only while hovered, after the base paint, so it sits on top of
                // the coloured background.
                if (isFocused)
                {
                    e.Graphics.DrawLine(Pens.Black, new Point(fingerPos, 0), new Point(fingerPos, this.Height));                    
                }
            }

            /// <summary>
            /// The flag and finger position are set before base.OnMouseEnter raises MouseEnter, so
            /// the form's handler already gets a valid CurrentTime.
            /// </summary>
            protected override void OnMouseEnter(EventArgs e)
            {
                isFocused = true;
                fingerPos = this.PointToClient(MousePosition).X;
                this.Invalidate();

                base.OnMouseEnter(e);
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                // An unchanged x or an x outside 0..Width-1 returns before base.OnMouseMove. The
                // form's MouseMove handler, and its seek, therefore run only when the finger
                // actually moves inside the bar.
                if (e.X == fingerPos || e.X < 0 || e.X > this.Width - 1)
                {
                    return;
                }

                fingerPos = e.X;
                this.Invalidate();

                base.OnMouseMove(e);
            }

            /// <summary>
            /// The flag is cleared before MouseLeave is raised, so a handler that reads CurrentTime
            /// after leaving gets DateTime.MinValue.
            /// </summary>
            protected override void OnMouseLeave(EventArgs e)
            {
                isFocused = false;
                fingerPos = -1;
                this.Invalidate();

                base.OnMouseLeave(e);
            }
        }

        #endregion
        #region Auto properties

        /// <summary>
        /// The file list that the tree selection loads into. Load hands the same instance to
        /// framePresentController, so reloading it changes what the player reads.
        /// </summary>
        protected SourceStream sourceStream;

        public Peldatro.RecordStorage.RecordStorage RecordStorage
        {
            get { return this.recordStorage; }
        }
        #endregion
        #region private constants

        /// <summary>
        /// Length of one tree interval slot in minutes; interval nodes are split on these
        /// boundaries counted from midnight.
        /// </summary>
        private const int timeIntervalMaxLength = 30; // mins

        #endregion
        #region Private fields

        /// <summary>
        /// Set by every PlayFiles overload and passed to the settings dialog.
        /// </summary>
        private bool isFixedDataSourceMode;
        /// <summary>
        /// True only while SelectDateTime changes the selection. It stops AfterSelect from
        /// rebuilding the day grid and stops BeforeExpand from reloading a month's days during that
        /// jump.
        /// </summary>
        private bool isTimeLableDoubleClickProcessing;
        /// <summary>
        /// Set once a PlayFiles overload has built the tree, so the Load handler does not clear and
        /// rebuild it from storage.
        /// </summary>
        private bool isFilesLoadComplete;
        /// <summary>
        /// Labels for the day grid and the month grid, keyed by lowercased control name. The names
        /// are zero-padded, so the sorted order of keys ("lbldhour_00" through "lbldhour_23") is
        /// the left-to-right or top-to-bottom order the Paint handlers rely on.
        /// </summary>
        private SortedDictionary<string,  Label> hourDLabels = new SortedDictionary<string, Label>();
        private SortedDictionary<string,  Label> minuteDLabels = new SortedDictionary<string, Label>();
        private SortedDictionary<string,  Label> hourLabels = new SortedDictionary<string, Label>();
        private SortedDictionary<string, Label> dayLabels = new SortedDictionary<string, Label>();
        /// <summary>
        /// Every interval label currently added to panGrid or panGridD; RemoveTimeIntervalLabels
        /// empties it before a new set is built.
        /// </summary>
        private List<TimeIntervalLabel> timeIntervalLabels = new List<TimeIntervalLabel>();
        private SimpleExecuteDelegate showMessageTextDelegate;
        private bool isFormClosingPending;
        /// <summary>
        /// Cached grid backgrounds. Null means the next Paint must recompute column and row
        /// geometry and redraw the lines. Both are guarded by panGridBitmapLocking.
        /// </summary>
        private Bitmap panGridBitmap;
        private Bitmap panGridDBitmap;
        /// <summary>
        /// The init* fields hold designer positions read once in Load; the matching first* fields
        /// are recomputed in Paint to absorb leftover pixels.
        /// </summary>
        private int initHourLeft;
        private int firstHourLeft;
        private int initHourTop;
        private int initDayLeft;
        private int initDayTop;
        private int firstDayTop;
        private int initDHourLeft;
        private int firstDMinLeft;
        private int initDHourTop;
        private int initDMinLeft;
        private int initDMinTop;
        private int firstDHourTop;
        private int gridDColumnWidth;
        private int gridDRowHeight;
        private int gridColumnWidth;
        private int gridRowHeight;
        /// <summary>
        /// Seconds represented by one horizontal pixel of the month grid, where one row spans 24
        /// hours; set in panGrid_Paint.
        /// </summary>
        private double secondPerPixel;
        /// <summary>
        /// Seconds per pixel of the day grid, where one row spans one hour over twelve columns; set
        /// in panGridD_Paint.
        /// </summary>
        private double secondPerPixelD;
        /// <summary>
        /// The span of one day-grid row, used with the column width to derive secondPerPixelD.
        /// </summary>
        private int durationMillisecondsD = 60 * 60 * 1000;    // one hour
        private int durationMilliseconds = 24 * 60 * 60 * 1000;     // twenty four hours
        /// <summary>
        /// The node the Load handler selects once the form appears; set by the PlayFiles overloads.
        /// </summary>
        private TreeNode initSelectedNode;
        /// <summary>
        /// The node AfterSelect last handled. A repeated selection of the same node is ignored, so
        /// callers set this to null to force a rebuild.
        /// </summary>
        private TreeNode lastSelectedNode;
        /// <summary>
        /// Created in Load and set to null while closing; several handlers check it for null.
        /// </summary>
        protected FramePresentController framePresentController;
        /// <summary>
        /// Pop-up used for hover previews over the grids; the controller's output is moved between
        /// its panel and monoVideoPanel.
        /// </summary>
        private FramePresentForm presentForm;
        private bool isAudioOn;
        /// <summary>
        /// Maps a record type to its bar colour; filled in Load from the legend labels. A type
        /// missing from the map leaves the label's default colour.
        /// </summary>
        private Dictionary<RecordType, Color> recordTypeColor = new Dictionary<RecordType, Color>();
        /// <summary>
        /// The interval node being played; SetNextMonoPlayerInterval moves it to its next sibling.
        /// </summary>
        private TreeNode monoPlayerCurrentNode;
        /// <summary>
        /// True only during an automatic advance to the next interval; AfterSelect passes its
        /// negation to SetPresentTime and then clears it.
        /// </summary>
        private bool isAutoSetNextMonoPlayerInterval;
        private double playRate = 1;
        private object panGridBitmapLocking = new object();
        private delegate void SetMessageLocationDelegate(object location);
        private SetMessageLocationDelegate setMessageLocation;
        /// <summary>
        /// Optional window that clips the days and intervals loaded from storage; null means no
        /// clipping.
        /// </summary>
        private TimeSpanBound timeScope;
        /// <summary>
        /// When non-null, the tree's channel roots come from this list instead of the storage's
        /// channel table.
        /// </summary>
        private List<ChannelsListItem> channelList;
        /// <summary>
        /// Fires every ten seconds on a pool thread, and only while an interval that starts today
        /// is playing.
        /// </summary>
        private System.Timers.Timer timeIntervalListUpdateTimer;
        /// <summary>
        /// Captured in Load; null before then, which LoadChannelsList checks before posting its
        /// empty-list message.
        /// </summary>
        private SynchronizationContext syncContext = null;
        private ApplicationSettings applicationSettings;
        /// <summary>
        /// Cleared when a caller passes its own storage to PlayFiles, so closing the form leaves
        /// that storage undisposed.
        /// </summary>
        private bool isDisposeRecordStorage = true;
        private Peldatro.RecordStorage.RecordStorage recordStorage;

        #endregion
        #region Private methods


        private delegate void SimpleExecuteDelegate();

        private delegate void UpdateTreeViewHandler(DataTable files, TreeNode curNode);
        /// <summary>
        /// Used with Invoke so a pool thread can read the selected node through an out parameter.
        /// </summary>
        private delegate void GetSelectedTreeViewNodeHandler(out TreeNode curNode);

        /// <summary>
        /// InitializeComponent runs first because every later step touches designer controls.
        /// Culture, icon, title and settings failures are published, not thrown, so the form is
        /// still built. The access rules and the update timer are set up after the try block.
        /// </summary>
        public MonthGridPlayerForm()
        {
            InitializeComponent();
            try
            {
                // Both thread cultures are set before any localized Messages text is read.
                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                
                this.Icon = OEMResources.Items.FormIcon;
                // The designer title and tray text act as format strings, and their placeholder
                // receives the trademark text.
                this.Text = String.Format(this.Text, OEMResources.Items.TradeMark);
                notifyIcon.Text = String.Format(notifyIcon.Text, OEMResources.Items.TradeMark);

                applicationSettings = new ApplicationSettings();
                applicationSettings.Read();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }

            CheckRulesAccess();
            InitTimer();
        }


        /// <summary>
        /// Only sets the interval and handler; the timer is started by AfterSelect for today's
        /// intervals and stopped by BeforeSelect.
        /// </summary>
        private void InitTimer()
        {
            if (timeIntervalListUpdateTimer == null)
                timeIntervalListUpdateTimer = new System.Timers.Timer();
            timeIntervalListUpdateTimer.Interval = 10000;
            timeIntervalListUpdateTimer.Elapsed += new System.Timers.ElapsedEventHandler(timeIntervalListUpdateTimer_Elapsed);
        }


        /// <summary>
        /// Init form with custom parameters and show please
        /// </summary>
        /// <param name="recordStorage">record storage</param>
        /// <param name="timeScope">timeScope</param>
        /// <param name="channelScope">channelScope</param>
        public void PlayFiles(Peldatro.RecordStorage.RecordStorage recordStorage, TimeSpanBound timeScope, List<ConString> channelScope)
        {
            // Wraps each ConString in a ChannelsListItem named "ip:port channel"; for example ip
            // A, port 554, channel 1 gives "A:554 1". It then defers to the ChannelsListItem
            // overload.
            List<ChannelsListItem> channelList = new List<ChannelsListItem>(channelScope.Count);
            ChannelsListItem channelListItem;
            foreach (ConString item in channelScope)
            {
                channelListItem = new ChannelsListItem();
                channelListItem.conString = item;
                channelListItem.Name = String.Format("{0}:{1} {2}", item.ip, item.port, item.channel);
                channelList.Add(channelListItem);
            }
            PlayFiles(recordStorage, timeScope, channelList);
        }

        /// <summary>
        /// Init form with custom parameters and show please
        /// </summary>
        /// <param name="recordStorage">record storage</param>
        public void PlayFiles(Peldatro.RecordStorage.RecordStorage recordStorage)
        {
            // An empty list becomes a null channelList in the overload below, so every channel in
            // the storage is listed, with no time scope.
            PlayFiles(recordStorage, null, new List<ChannelsListItem>());
        }

        /// <summary>
        /// Init form with custom parameters and show please
        /// </summary>
        /// <param name="recordStorage">record storage</param>
        /// <param name="timeScope">timeScope</param>
        /// <param name="channelList">filter</param>
        public void PlayFiles(Peldatro.RecordStorage.RecordStorage recordStorage,TimeSpanBound timeScope, List<ChannelsListItem> channelList)
        {
            isFixedDataSourceMode = true;
            this.recordStorage = recordStorage;
            // A non-null storage belongs to the caller and is not disposed on close. With null,
            // Load creates its own storage and closing disposes it.
            if (recordStorage != null)
                isDisposeRecordStorage = false;
            this.timeScope = timeScope;
            // An empty filter becomes null so LoadChannelsList falls back to the storage's own
            // channel table.
            this.channelList = channelList.Count > 0 ? channelList : null;

            // Created here so Load keeps this instance instead of making another.
            sourceStream = new SourceStream();
            sourceStream.RecordStorage = recordStorage;
            
            // Runs before Load, so syncContext is still null and any empty-list message is written
            // directly.
            LoadChannelsList();
            isFilesLoadComplete = true;
            // With exactly one channel, the tree is opened down to a day. The last month node and
            // its last day node, in the order they sit in the collection, are loaded and expanded,
            // and the day's first interval becomes the initial selection.
            if (channelList != null && channelList.Count == 1)
            {
                TreeNode channelNode = this.tvDeviceList.Nodes[0];
                // LoadDeviceNodeList builds month and day nodes at once; LoadDayList below then
                // replaces that month's day nodes with placeholder-backed ones from the day query.
                LoadDeviceNodeList(channelNode.Nodes, (ConString)channelNode.Tag);
                channelNode.Expand();

                if (channelNode.Nodes.Count > 0)
                {
                    TreeNode monthNode = channelNode.Nodes[channelNode.Nodes.Count - 1];
                    LoadDayList(monthNode.Nodes, (ConString)channelNode.Tag, (DateTime)monthNode.Tag);
                    monthNode.Expand();

                    if (monthNode.Nodes.Count > 0)
                    {
                        TreeNode dayNode = monthNode.Nodes[monthNode.Nodes.Count - 1]; ;
                        LoadTimeIntervalList(dayNode.Nodes, (ConString)channelNode.Tag, (DateTime)dayNode.Tag);
                        dayNode.Expand();

                        if (dayNode.Nodes.Count > 0)
                            initSelectedNode = dayNode.Nodes[0];
                    }
                }
            }
            // Showing raises Load, which wires the player and selects initSelectedNode.
            this.Show();
        }
        /// <summary>
        /// Init form with custom files
        /// </summary>
        /// <param name="fileNames">List of files in custom headered format</param>
        public void PlayFiles(List<String> fileNames)
        {
            isFixedDataSourceMode = true;
            try
            {
                FileInfo fileInfo;
                ConString conString;
                string description = "";
                DateTime beginTime = DateTime.MinValue;
                DataTable streamFileList = new DataTable();
                streamFileList.Columns.Add("TIMETAG", typeof(DateTime));
                streamFileList.Columns.Add("DESTINATION");
                streamFileList.Columns.Add("FILENAME");
                streamFileList.Columns.Add("FILESIZE");
                streamFileList.Columns.Add("DEVICEIP");
                streamFileList.Columns.Add("DEVICETYPE");
                streamFileList.Columns.Add("MOTIONDETECTION");
                streamFileList.Columns.Add("CLOSE_TIMETAG", typeof(DateTime));
                streamFileList.Columns.Add("CHANNEL");
                foreach (String fileName in fileNames)
                {
                    try
                    {
                        fileInfo = new FileInfo(fileName);
                        
                        // Missing files are skipped silently, as is any file whose name does not
                        // parse or whose processing throws.
                        if (fileInfo.Exists == false) continue;
                        
                        conString = new ConString();
                        if (FrameStream.ParseFileName(fileInfo.FullName, ref conString, ref description, ref beginTime))
                        {
                            TreeNode deviceNode = null;
                            foreach (TreeNode channelNode in tvDeviceList.Nodes)
                            {
                                // A file joins an existing device node when its ConString matches
                                // the node's tag under ConString's == comparison; otherwise a new
                                // root is added.
                                if ((ConString)channelNode.Tag == conString)
                                {
                                    deviceNode = channelNode;
                                    break;
                                }
                            }
                            if (deviceNode == null)
                            {
                                // Channel 0 shows the IP alone; other channels append the
                                // localized channel word and number.
                                deviceNode = new TreeNode(conString.ip + (conString.channel > 0 ? " (" + Messages.Channel + " " + conString.channel.ToString() + ")" : ""));
                                deviceNode.Tag = conString;
                                tvDeviceList.Nodes.Add(deviceNode);
                            }

                            TreeNode monthNode = null;
                            // Month tags are the first of the month, so files from the same month
                            // find the same node.
                            DateTime monthDateTime = new DateTime(beginTime.Year, beginTime.Month, 1);
                            foreach (TreeNode node in deviceNode.Nodes)
                            {
                                if ((DateTime)node.Tag == monthDateTime)
                                {
                                    monthNode = node;
                                    break;
                                }
                            }
                            if (monthNode == null)
                            {
                                monthNode = new TreeNode(monthDateTime.ToString("MMMM yyyy"));
                                monthNode.Tag = monthDateTime;
                                deviceNode.Nodes.Add(monthNode);
                            }
                            TreeNode dayNode = null;
                            DateTime day = beginTime.Date;
                            foreach (TreeNode node in monthNode.Nodes)
                            {
                                if ((DateTime)node.Tag == day)
                                {
                                    dayNode = node;
                                    break;
                                }
                            }
                            if (dayNode == null)
                            {
                                dayNode = new TreeNode(day.ToString("dd (dddd)"));
                                dayNode.Tag = day;
                                monthNode.Nodes.Add(dayNode);
                            }

                            // The start time of the name is taken as the start and the last write
                            // time as the end. MOTIONDETECTION is 0.
                            streamFileList.Rows.Add(new object[] { beginTime, fileInfo.DirectoryName, fileInfo.Name, fileInfo.Length, conString.ip, "", 0, fileInfo.LastWriteTime, conString.channel });
                        }
                    }
                    catch { }
                }
                isFilesLoadComplete = true;
                sourceStream = new SourceStream();
                if (streamFileList.Rows.Count > 0)
                {
                    // Every day node gets interval children built from the whole table.
                    // CreateTimeIntervalNodes skips rows from earlier days and stops at midnight,
                    // so rows must be in ascending TIMETAG order, which here is the order of
                    // fileNames.
                    foreach (TreeNode deviceNode in tvDeviceList.Nodes)
                    {
                        foreach (TreeNode monthNode in deviceNode.Nodes)
                        {
                            foreach (TreeNode dayNode in monthNode.Nodes)
                            {
                                CreateTimeIntervalNodes(dayNode.Nodes, streamFileList, (DateTime)dayNode.Tag);

                                // Overwritten on each day, so the initial selection ends as the
                                // first interval of the last day visited.
                                initSelectedNode = dayNode.Nodes[0];
                            }
                        }
                    }
                    // The player reads exactly the files listed here, not a storage query.
                    sourceStream.LoadFileList(streamFileList);
                }
                // Expands every ancestor so the preselected interval is visible when Load selects
                // it.
                if (initSelectedNode != null)
                    for (TreeNode node = initSelectedNode.Parent; node != null; node = node.Parent)
                        node.Expand();
                this.Show();
            }
            catch (Exception ex)
            {
                throw new PlayerStartException(fileNames.Count == 0 ? "" : fileNames[0], ex);
            }
        }


        #endregion
        #region Control event handlers

        /// <summary>
        /// Wires everything the tree and player need, in this order: the sync context, the label
        /// maps and grid origins, screen placement, the preview form and controller, rate, volume
        /// and audio defaults, storage and stream, and finally the channel list and initial
        /// selection.
        /// </summary>
        private void MonthGridPlayerForm_Load(object sender, EventArgs e)
        {
            syncContext = SynchronizationContext.Current;
            // The month grid is the starting view; the day grid appears only when a day node is
            // selected.
            panDayGrid.Visible = false;
            InitTooltipMessages();
            tvDeviceList.TreeViewNodeSorter = new DeviceListTreeViewSorter();
            showMessageTextDelegate = new SimpleExecuteDelegate(ShowMessageText);
            setMessageLocation = new SetMessageLocationDelegate(SetMessageLocation);

            // Bar colours come from the legend labels, so a designer colour change recolours the
            // bars; the two PreOle types reuse the Permanent and Sensor colours.
            recordTypeColor.Add(RecordType.Permanent, lblPermanent.BackColor);
            recordTypeColor.Add(RecordType.Sensor, lblSensor.BackColor);
            recordTypeColor.Add(RecordType.MotionDetection, lblMotionDetection.BackColor);
            recordTypeColor.Add(RecordType.PreOleDeviceTimer, lblPermanent.BackColor);
            recordTypeColor.Add(RecordType.PreOleAlarmTimer, lblSensor.BackColor);
            recordTypeColor.Add(RecordType.SensorAndMotionDetection, lbDaySensorAndDetector.BackColor);
            recordTypeColor.Add(RecordType.AudioDetection, lbDayAudioDetector.BackColor);

            foreach (Control control in panGrid.Controls)
            {
                if (control is Label)
                {
                    // Labels are recognised by name prefix; other labels, such as lblMessage,
                    // match neither prefix and are left out of both maps.
                    if (control.Name.Substring(0, 8).ToLower() == "lblhour_")
                    {
                        hourLabels.Add(control.Name.ToLower(), (Label)control);
                    }
                    else if (control.Name.Substring(0, 7).ToLower() == "lblday_")
                    {
                        dayLabels.Add(control.Name.ToLower(), (Label)control);
                    }
                }
            }

            // The 00 hour label marks the left edge of the first hour column, and the day 01 label
            // marks the top of the first day row; Paint starts from these.
            initHourLeft = firstHourLeft = hourLabels["lblhour_00"].Left;
            initHourTop = hourLabels["lblhour_00"].Top;

            initDayLeft = dayLabels["lblday_01"].Left;
            initDayTop = firstDayTop = dayLabels["lblday_01"].Top;

            // The same scan for the day grid: hour labels become rows and five-minute labels
            // become columns.
            foreach (Control control in panGridD.Controls)
            {
                if (control is Label && control.Name.Length >= 7)
                {
                    if (control.Name.Substring(0, 9).ToLower() == "lbldhour_")
                    {
                        hourDLabels.Add(control.Name.ToLower(), (Label)control);
                    }
                    else if (control.Name.Substring(0, 8).ToLower() == "lbldmin_")
                    {
                        minuteDLabels.Add(control.Name.ToLower(), (Label)control);
                    }
                }
            }
            
            initDHourLeft = hourDLabels["lbldhour_00"].Left;
            initDHourTop = firstDHourTop = hourDLabels["lbldhour_00"].Top;

            initDMinLeft = firstDMinLeft = minuteDLabels["lbldmin_00"].Left;
            initDMinTop = minuteDLabels["lbldmin_00"].Top;

            try
            {
                SetControlsAlignment(applicationSettings.MonitorNumber);

                osdOnMenuItem.Enabled = !applicationSettings.OsdOn;
                osdOffMenuItem.Enabled = applicationSettings.OsdOn;
                SetSelectContextMenuItem_TypeCameraListVeiw(applicationSettings.TypeCameraListVeiw);

                presentForm = new FramePresentForm();
                presentForm.Owner = this;
                // The preview is capped at two thirds of the form width and half its height less
                // 20 pixels; for a 1920 by 1080 form that is 1280 by 520.
                presentForm.MaximumSize = new Size((int)((double)this.Width / 3 * 2),
                    this.Height / 2 - 20);

                // The controller renders into the preview panel's window handle at first;
                // AfterSelect later redirects it to monoVideoPanel.
                framePresentController = new FramePresentController(presentForm.VideoPanel.Handle, applicationSettings.MonitorNumber);
                framePresentController.NextFramePresent += new FramePresentController.NextFramePresentDelegate(NextFramePresent);
                framePresentController.HighBoundAutoPresentReached += new FramePresentController.HighBoundAutoPresentReachedDelegate(framePresentController_HighBoundAutoPresentReached);
                framePresentController.IsImageCropEnabled = false;
                framePresentController.OverlayResolutionChanged += new EventHandler<VideoResolutionChangeEventArgs>(framePresentController_OverlayResolutionChanged);
                framePresentController.IsStatisticFormDisplayingEnabled = true;

                // Rate 1 is set on both the controller and the scale so they agree from the start.
                playRate = framePresentController.PlayRate = 1; rateScale.SetFingerPosition("1");

                volumeScale.Minimum = framePresentController.VolumeMin;
                volumeScale.Maximum = framePresentController.VolumeMax;
                // Starts two thirds of the way up the range. If the minimum were -10000 and the
                // maximum 0, that would be -10000 + 10000 / 3 * 2 = -3333.33, sent to the
                // controller as -3333.
                volumeScale.Value = (volumeScale.Minimum + (volumeScale.Maximum - volumeScale.Minimum) / 3 * 2);
                framePresentController.Volume = (int)volumeScale.Value;
                
                // Audio starts off; this also disables the volume scale.
                SwitchAudio(false);
                
                framePresentController.IsOsdOn = applicationSettings.OsdOn;
                framePresentController.ParentFormAutoShow = true;

                // Storage created here keeps isDisposeRecordStorage true, so it is disposed on
                // close.
                if (recordStorage == null)
                    recordStorage = new Peldatro.RecordStorage.RecordStorage(applicationSettings.RecordStorageSettings);
                if (sourceStream == null)
                {
                    sourceStream = new SourceStream();
                    sourceStream.RecordStorage = recordStorage;
                }
                // Tree selections load files into sourceStream, and the controller reads frames
                // from that same instance.
                framePresentController.SourceStream = sourceStream;

                if (!isFilesLoadComplete)
                {
                    LoadChannelsList();
                }

                // lastSelectedNode is cleared so AfterSelect handles the initial node instead of
                // treating it as a repeat.
                tvDeviceList.SelectedNode = lastSelectedNode = null;
                if (initSelectedNode != null)
                    tvDeviceList.SelectedNode = initSelectedNode;

            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Confirms with the user, then tears down in this order: settings, refresh timer,
        /// controller, grid bitmap, stream, and owned storage.
        /// </summary>
        private void MonthGridPlayerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Once teardown has started, a further FormClosing proceeds without asking again.
            if (isFormClosingPending) return;

            if (MessageBox.Show(Messages.ExitConfirm, Messages.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
            {
                e.Cancel = true;
                return;
            }

            if (!isFormClosingPending)
            {
                isFormClosingPending = true;
                // The form is hidden before the slow teardown, so the user sees it go at once.
                this.Hide();
            }

            try
            {
                applicationSettings.Write();
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }

            if (timeIntervalListUpdateTimer != null)
            {
                timeIntervalListUpdateTimer.Stop();
                timeIntervalListUpdateTimer.Dispose();
            }

            if (framePresentController != null)
            {
                // Handlers are removed before Dispose so no frame callback reaches this form
                // during disposal; any error is ignored and the field is nulled regardless.
                try
                {
                    framePresentController.NextFramePresent -= new FramePresentController.NextFramePresentDelegate(NextFramePresent);
                    framePresentController.HighBoundAutoPresentReached -= new FramePresentController.HighBoundAutoPresentReachedDelegate(framePresentController_HighBoundAutoPresentReached);
                    framePresentController.OverlayResolutionChanged -= new EventHandler<VideoResolutionChangeEventArgs>(framePresentController_OverlayResolutionChanged);
                    framePresentController.Dispose();
                }
                catch { }
                finally
                {
                    framePresentController = null;
                };
            }

            // Taken under the same lock as the Paint handlers, so a paint in progress cannot draw
            // from a disposed bitmap.
            lock (panGridBitmapLocking)
            {
                if (panGridBitmap != null)
                {
                    panGridBitmap.Dispose();
                    panGridBitmap = null;
                }
            }

            if (presentForm != null)
            {
                presentForm = null;
            }

            if (sourceStream != null)
            {
                try
                {
                    sourceStream.Dispose();
                }
                catch { }
                finally
                {
                    sourceStream = null;
                }
            }
            // Only storage this form created itself is disposed; storage supplied through
            // PlayFiles is left to the caller.
            if (recordStorage != null && isDisposeRecordStorage)
            {
                try
                {
                    recordStorage.Dispose();
                }
                catch { }
                finally
                {
                    recordStorage = null;
                }
            }

            // Raises FormClosed directly, with FormOwnerClosing as the reason.
            base.OnFormClosed(new FormClosedEventArgs(CloseReason.FormOwnerClosing));
        }

        /// <summary>
        /// Установка размеров и месторасположение окна приложения
        /// </summary>
        /// <param name="monitorNumber">Номер монитора</param>
        private void SetControlsAlignment(int monitorNumber)
        {
            // Monitor -1 means the primary screen; an index ToolsClass cannot resolve falls back
            // to index 0.
            Screen monitor;
            if (monitorNumber == -1)
            {
                monitor = Screen.PrimaryScreen;
            }
            else
            {
                monitor = ToolsClass.GetScreenFromIndex(monitorNumber);
                if (monitor == null)
                {
                    monitor = ToolsClass.GetScreenFromIndex(0);
                }
            }

            // A form that already covers the chosen screen exactly is left as it is.
            if (Left == monitor.Bounds.Left && Top == monitor.Bounds.Top && Width == monitor.Bounds.Width && Height == monitor.Bounds.Height)
            {
                return;
            }

            // The gap between the video panel and the time scale is measured before resizing and
            // reapplied afterwards, so the scale keeps its spacing below the panel.
            int indentBetweenElements = monoTimeScale.Top - monoVideoPanel.Bottom;

            Size = new Size(monitor.Bounds.Width, monitor.Bounds.Height);
            Location = new Point(monitor.Bounds.Left, monitor.Bounds.Top);

            monoTimeScale.Top = monoVideoPanel.Bottom + indentBetweenElements;
            monoTimeScale.BorderStyle = BorderStyle.None;

            int buttonIndent = btnStepForward.Left - btnStepBackward.Right;

            // Centres the play-to-step-forward group between the volume scale and the speed
            // button. For example, volume right 300, speed left 700 and group width 120 give 300 +
            // (400 - 120) / 2 = 440. Play and Pause share this spot because only one of them is
            // visible at a time.
            btnPause.Left = btnPlayForward.Left = volumeScale.Right + (btnSpeed.Left - volumeScale.Right - (btnStepForward.Right - btnPlayForward.Left)) / 2;
            // The step buttons keep the spacing they had between each other in the designer.
            btnStepBackward.Left = btnPlayForward.Right + buttonIndent;
            btnStepForward.Left = btnStepBackward.Right + buttonIndent;

            SetHorisontalControlsAlignment();
        }

        /// <summary>
        /// Инициализация текстов подсказок
        /// </summary>
        private void InitTooltipMessages()
        {
            mainToolTip.SetToolTip(btnAudio, Messages.btnAudio_Tooltip);
            mainToolTip.SetToolTip(btnCapture, Messages.btnCapture_Tooltip);
            mainToolTip.SetToolTip(btnExit, Messages.btnExit_Tooltip);
            mainToolTip.SetToolTip(btnMinimize, Messages.btnMinimize_Tooltip);
            mainToolTip.SetToolTip(btnPause, Messages.btnPause_Tooltip);
            mainToolTip.SetToolTip(btnPlayForward, Messages.btnPlayForward_Tooltip);
            mainToolTip.SetToolTip(btnSave, Messages.btnSave_Tooltip);
            mainToolTip.SetToolTip(btnSettings, Messages.btnSettings_Tooltip);
            mainToolTip.SetToolTip(btnSpeed, Messages.btnSpeed_Tooltip);
            mainToolTip.SetToolTip(btnStepBackward, Messages.btnStepBackward_Tooltip);
            mainToolTip.SetToolTip(btnStepForward, Messages.btnStepForward_Tooltip);
            mainToolTip.SetToolTip(tvDeviceList, Messages.tvDeviceList_Tooltip);
        }

        /// <summary>
        /// Centres btnSettings between btnCapture and btnSave, treating all three as btnSave's
        /// width. For example, Capture.Left 10, Save.Right 130 and width 30 give a gap of (120 -
        /// 90) / 2 = 15. Virtual, so a derived form can lay out its own buttons.
        /// </summary>
        protected virtual void SetHorisontalControlsAlignment()
        {
            int buttonIndent = (btnSave.Right - btnCapture.Left - btnSave.Width * 3) / 2;
            btnSettings.Left = btnCapture.Right + buttonIndent;
        }

        /// <summary>
        /// Builds the month-grid background once per size, under the bitmap lock, and reuses it on
        /// every later paint. Column, row and per-pixel values are recomputed only when the bitmap
        /// is null.
        /// </summary>
        private void panGrid_Paint(object sender, PaintEventArgs e)
        {
            lock (panGridBitmapLocking)
            {
                if (panGridBitmap == null)
                {
                    Panel panel = (Panel)sender;
                    firstHourLeft = initHourLeft;
                    // Integer column width over 24 hours, with leftover pixels added to the first
                    // column's left so the last line ends at Width - 2. For example, width 1000
                    // and initHourLeft 40 give 958 / 24 = 39, using 936; the remaining 22 move
                    // firstHourLeft to 62.
                    gridColumnWidth = (panel.Width - firstHourLeft - 2) / 24;
                    int delta = panel.Width - firstHourLeft - 2 - gridColumnWidth * 24;
                    if (delta != 0) firstHourLeft += delta;
                    firstDayTop = initDayTop;
                    // The same fitting for 31 day rows, with the leftover pixels pushing the first
                    // row down.
                    gridRowHeight = (panel.Height - firstDayTop - 2) / 31;
                    delta = panel.Height - firstDayTop - 2 - gridRowHeight * 31;
                    if (delta != 0) firstDayTop += delta;
                    // Hour labels are centred vertically in the header band between initHourTop
                    // and the first day row.
                    int initHourLabelTop = initHourTop + (firstDayTop - initHourTop - hourLabels["lblhour_00"].Height) / 2;
                    panGridBitmap = new Bitmap(panel.DisplayRectangle.Width, panel.DisplayRectangle.Height);
                    using (Graphics gfx = Graphics.FromImage(panGridBitmap))
                    {
                        gfx.DrawLine(Pens.Black, new Point(initDayLeft, initHourTop), new Point(initDayLeft, (int)panel.Height - 2));
                        int left = firstHourLeft - 1;
                        // Draws each column's left line and centres its hour label. The iteration
                        // follows the sorted key order, from 00 to 23.
                        foreach (Label label in hourLabels.Values)
                        {
                            gfx.DrawLine(Pens.Black, new Point(left, initHourTop), new Point(left, (int)panel.Height - 2));
                            int labelLeftIndent = (gridColumnWidth - label.Width) / 2;
                            label.Left = left + labelLeftIndent;
                            label.Top = initHourLabelTop;
                            left += gridColumnWidth;
                        }
                        gfx.DrawLine(Pens.Black, new Point(left, initHourTop), new Point(left, (int)panel.Height - 2));
                        gfx.DrawLine(Pens.Black, new Point(initDayLeft, initHourTop), new Point(panel.Width - 2, initHourTop));
                        int top = firstDayTop;
                        foreach (Label label in dayLabels.Values)
                        {
                            gfx.DrawLine(Pens.Black, new Point(initDayLeft, top), new Point(panel.Width - 2, top));
                            int labelTopIndent = (gridRowHeight - label.Height) / 2;
                            label.Top = top + labelTopIndent;
                            // Day labels are centred horizontally in the band left of the first
                            // hour column.
                            label.Left = initDayLeft + (firstHourLeft - initDayLeft - label.Width) / 2;
                            top += gridRowHeight;
                        }
                        gfx.DrawLine(Pens.Black, new Point(initDayLeft, top), new Point(panel.Width - 2, top));
                    }

                    // With 39-pixel columns the row is 936 pixels wide, so 86400 / 936 ≈ 92.3
                    // seconds per pixel; bar widths and positions use this value.
                    secondPerPixel = (double)durationMilliseconds / 1000 / (gridColumnWidth * 24);
                }
                // Every paint only blits the cached bitmap; the labels are real child controls and
                // draw themselves.
                e.Graphics.DrawImage(panGridBitmap, new Point(0, 0));
            }
        }

        /// <summary>
        /// Shared by both grids. Dropping both bitmaps forces the next Paint to recompute geometry.
        /// The bars are then removed and the current node replayed through AfterSelect, with
        /// lastSelectedNode cleared so it is not skipped as a repeat.
        /// </summary>
        private void panGrid_Resize(object sender, EventArgs e)
        {
            lock (panGridBitmapLocking)
            {
                if (panGridBitmap != null)
                {
                    panGridBitmap.Dispose();
                    panGridBitmap = null;
                }
                if (panGridDBitmap != null)
                {
                    panGridDBitmap.Dispose();
                    panGridDBitmap = null;
                }
            }
            SetHorisontalControlsAlignment();
            RemoveTimeIntervalLabels((Control)sender);
            lastSelectedNode = null;
            tvDeviceList_AfterSelect(tvDeviceList, new TreeViewEventArgs(tvDeviceList.SelectedNode));
        }

        /// <summary>
        /// Lazy loading: a node whose first child has empty text still holds the placeholder.
        /// Channel nodes (ConString tag) load months, level 1 nodes load days, and level 2 nodes
        /// load intervals.
        /// </summary>
        private void tvDeviceList_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            TreeView tv = (TreeView)sender;
            try
            {
                // Children that are already loaded return at once; the finally block still runs.
                if (e.Node.Nodes[0].Text != string.Empty) return;
                if ((e.Node.Nodes == null || e.Node.Nodes.Count == 0 || e.Node.Nodes[0].Text == string.Empty))
                {
                    Cursor oldCursor = this.Cursor;
                    this.Cursor = Cursors.WaitCursor;
                    // Lets the wait cursor paint before the blocking storage query.
                    Application.DoEvents();
                    tv.BeginUpdate();
                    if (e.Node.Tag is ConString)
                    {
                        LoadDeviceNodeList(e.Node.Nodes, (ConString)e.Node.Tag);
                    }
                    else if (e.Node.Level == 1 && !isTimeLableDoubleClickProcessing)
                    {
                        LoadDayList(e.Node.Nodes, (ConString)e.Node.Parent.Tag, (DateTime)e.Node.Tag);
                    }
                    else if (e.Node.Level == 2)
                    {
                        LoadTimeIntervalList(e.Node.Nodes, (ConString)e.Node.Parent.Parent.Tag, (DateTime)e.Node.Tag);
                    }
                    tv.EndUpdate();
                    this.Cursor = oldCursor;
                    Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new LoadChildrenNodesException(ex));
            }
            finally
            {
                // Expanding a node also selects it, so expanding a month or day shows its grid.
                if (tv.SelectedNode != e.Node)
                {
                    tv.SelectedNode = e.Node;
                }
            }
        }

        /// <summary>
        /// Removes every tracked bar from the given panel, detaches the form's mouse handlers and
        /// disposes it. Layout is suspended for the whole batch.
        /// </summary>
        private void RemoveTimeIntervalLabels(Control labelParent)
        {
            if (timeIntervalLabels.Count > 0)
            {
                labelParent.SuspendLayout();
                foreach (TimeIntervalLabel label in timeIntervalLabels)
                {
                    labelParent.Controls.Remove(label);
                    label.MouseMove -= new MouseEventHandler(TimeSpan_MouseMove);
                    label.MouseEnter -= new EventHandler(TimeSpan_MouseEnter);
                    label.MouseLeave -= new EventHandler(TimeSpan_MouseLeave);
                    label.MouseDoubleClick -= new MouseEventHandler(TimeSpan_MouseDoubleClick);
                    label.Dispose();
                }
                timeIntervalLabels.Clear();
                labelParent.ResumeLayout(false);
            }
        }


        /// <summary>
        /// Runs before the selection changes. It clears the bars from whichever grid is visible.
        /// When leaving an interval node, it also pauses playback, clears the time text, turns off
        /// zoom and stops the refresh timer.
        /// </summary>
        private void tvDeviceList_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (panMonthGrid.Visible)
            {
                RemoveTimeIntervalLabels(panGrid);
            }
            else
            {
                RemoveTimeIntervalLabels(panGridD);
            }
            if (lastSelectedNode != null && lastSelectedNode.Level == 3)
            {
                AutoPresentPause();
                lblCurrentTime.Text = "";
                if (framePresentController != null && framePresentController.IsZoomAccessible)
                {
                    framePresentController.IsZoomAccessible = false;
                }
                timeIntervalListUpdateTimer.Stop();
            }
        }

        /// <summary>
        /// Switches the right-hand view by node level: 3 plays an interval, 2 shows the day grid,
        /// and 0 or 1 shows the month grid. Errors are published, not thrown.
        /// </summary>
        private void tvDeviceList_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                // A repeat of the last handled node does nothing; resize and Load clear
                // lastSelectedNode to force a pass.
                if (e.Node == lastSelectedNode) return;
                lastSelectedNode = e.Node;
                if (e.Node.Level == 3)
                {
                    if (panMonoPlayer.Visible == false)
                    {
                        panMonoPlayer.Visible = true;
                        panDayGrid.Visible = false;
                        panMonthGrid.Visible = false;
                        btnCapture.Enabled = btnSave.Enabled = true;
                    }

                    // Loads the whole day's files for the interval's channel (ip, channel, day
                    // tag, port) so playback can continue past the interval's end.
                    sourceStream.LoadFileList(
                            ((ConString)e.Node.Parent.Parent.Parent.Tag).ip,
                            (int)((ConString)e.Node.Parent.Parent.Parent.Tag).channel,
                            (DateTime)e.Node.Parent.Parent.Tag,
                            ((ConString)e.Node.Parent.Parent.Parent.Tag).port);
                    // Tags are compared as object references; zoom is turned off only when the new
                    // interval belongs to a different channel node than the one playing before.
                    if (monoPlayerCurrentNode != null && monoPlayerCurrentNode.Parent.Parent.Parent.Tag != e.Node.Parent.Parent.Parent.Tag && framePresentController.IsZoomAccessible)
                    {
                        framePresentController.IsZoomAccessible = false;
                    }
                    monoPlayerCurrentNode = e.Node;
                    TimeSpanBound timeGuardSpan = (TimeSpanBound)monoPlayerCurrentNode.Tag;

                    if (framePresentController != null)
                    {
                        // Positions at the interval start; the last argument is true for a user
                        // selection and false for an automatic advance.
                        framePresentController.SetPresentTime(timeGuardSpan.lowBound, timeGuardSpan, !isAutoSetNextMonoPlayerInterval);

                        isAutoSetNextMonoPlayerInterval = false;
                        // Moves the controller's output from the preview pop-up to the player
                        // panel.
                        framePresentController.SetPlayWnd(monoVideoPanel.Handle);
                        framePresentController.Visible = true;
                    }

                    if (sourceStream != null && sourceStream.Files != null)
                    {
                        monoTimeScale.Fill(sourceStream.Files.GetTimeSpanBounds(timeGuardSpan));
                    }

                    // The duration is formatted as a time of day from DateTime zero; 5400000 ms
                    // shows as 01:30:00, and durations of 24 hours or more wrap.
                    if (monoTimeScale.DurationMilliseconds >= 0)
                    {
                        lblMonoPlayerTotalTime.Text = new DateTime().AddMilliseconds(monoTimeScale.DurationMilliseconds).ToString("HH:mm:ss");
                    }

                    lblCurrentTime.Text = timeGuardSpan.lowBound.ToString("dd MMMM yyyy HH:mm:ss");
                    AutoPresentStart();
                    // Only an interval that starts today gets the ten-second refresh that appends
                    // new recordings.
                    if (timeGuardSpan.lowBound.Date == DateTime.Now.Date)
                    {
                        timeIntervalListUpdateTimer.Start();
                    }
                    lblMonth.Text = e.Node.Parent.Text;
                }
                else if (e.Node.Level == 2)
                {
                    // Skipped while SelectDateTime is jumping, because BeforeExpand's finally can
                    // select a day node mid-jump, and rebuilding that day's grid would undo the
                    // jump.
                    if (isTimeLableDoubleClickProcessing) return;
                    if (panDayGrid.Visible == false)
                    {
                        panDayGrid.Visible = true;
                        panMonthGrid.Visible = false;
                        panMonoPlayer.Visible = false;
                        // Capture and save work only in the player view, and the rate returns to 1
                        // whenever a grid view is entered.
                        btnCapture.Enabled = btnSave.Enabled = false;
                        if (framePresentController != null) framePresentController.PlayRate = 1;
                        rateScale.Value = "1";
                    }
                    AutoPresentPause();
                    lblMonth.Text = e.Node.Text;
                    // The day runs from midnight to one tick before the next midnight; that makes
                    // TotalDays just under 1, so ShowDeviceTimeSpan picks the day grid.
                    ShowDeviceTimeSpan((ConString)e.Node.Parent.Parent.Tag, new TimeSpanBound((DateTime)e.Node.Tag, ((DateTime)e.Node.Tag).AddDays(1).Subtract(new TimeSpan(1))));
                }
                else
                {
                    if (panMonthGrid.Visible == false)
                    {
                        panMonthGrid.Visible = true;
                        panDayGrid.Visible = false;
                        panMonoPlayer.Visible = false;
                        btnCapture.Enabled = btnSave.Enabled = false;
                        if (framePresentController != null) framePresentController.PlayRate = 1;
                        rateScale.Value = "1";
                    }
                    AutoPresentPause();
                    // A channel node only shows its name; no bars are drawn until a month is
                    // chosen.
                    if (e.Node.Tag is ConString)
                    {
                        lblMonth.Text = e.Node.Text;
                    }
                    else if (e.Node.Level == 1)
                    {
                        lblMonth.Text = e.Node.Text;
                        DateTime month = (DateTime)e.Node.Tag;
                        DateTime monthBegin = new DateTime(month.Year, month.Month, 1);
                        // The month is rebuilt from Year and Month, so any date in the tag works.
                        // For a 30-month day, the range runs from day 1 00:00 to day 30
                        // 23:59:59.9999999.
                        ShowDeviceTimeSpan((ConString)e.Node.Parent.Tag, new TimeSpanBound(monthBegin, monthBegin.AddMonths(1).Subtract(new TimeSpan(1))));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Set next tree node on mode interval autoplay
        /// </summary>
        /// <returns>true, if operation is success</returns>
        private bool SetNextMonoPlayerInterval()
        {
            if (monoPlayerCurrentNode != null && monoPlayerCurrentNode.NextNode != null)
            {
                isAutoSetNextMonoPlayerInterval = true;
                monoPlayerCurrentNode = monoPlayerCurrentNode.NextNode;
                if (this.InvokeRequired)
                    this.Invoke(new SimpleExecuteDelegate(SetMonoPlayerInterval));
                else
                    SetMonoPlayerInterval();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Selecting the node runs BeforeSelect and AfterSelect, which load and start the new
        /// interval.
        /// </summary>
        private void SetMonoPlayerInterval()
        {
            if (monoPlayerCurrentNode == null)
                return;
            tvDeviceList.Select();
            tvDeviceList.SelectedNode = monoPlayerCurrentNode;
        }

        /// <summary>
        /// Loads the files for the range and merges consecutive rows into runs, then draws one bar
        /// per run. A run ends when the next file starts at least 2 * secondPerPixel seconds after
        /// it, starts on another date, or has another record type.
        /// </summary>
        private void ShowDeviceTimeSpan(ConString conString, TimeSpanBound interval)
        {
            Cursor oldCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;
            Application.DoEvents();
            sourceStream.LoadFileList(conString.ip, (int)conString.channel, interval, conString.port);
            // Only the day range, which is one tick short of a day, counts as day scale; month
            // ranges draw on the month grid.
            bool isDayScale = (interval.TotalDays < 1);
            if (sourceStream.Files.Rows.Count > 0)
            {
                // The merge threshold always uses the month grid's scale; at 90 seconds per pixel,
                // a gap of 180 seconds or more starts a new bar.
                double delta = secondPerPixel * 2;
                DateTime lowBound = Convert.ToDateTime(sourceStream.Files.Rows[0]["timetag"]);
                DateTime highBound = Convert.ToDateTime(sourceStream.Files.Rows[0]["close_timetag"]);
                TimeSpanBound labelBounds = new TimeSpanBound(lowBound, highBound);
                RecordType recordType = (RecordType)Convert.ToInt32(sourceStream.Files.Rows[0]["motiondetection"]);
                for (int i = 1; i < sourceStream.Files.Rows.Count; i++)
                {
                    lowBound = Convert.ToDateTime(sourceStream.Files.Rows[i]["timetag"]);
                    highBound = Convert.ToDateTime(sourceStream.Files.Rows[i]["close_timetag"]);
                    RecordType nextRecordType = (RecordType)Convert.ToInt32(sourceStream.Files.Rows[i]["motiondetection"]);
                    // Rows are taken in the order the file list returns them, and each row is
                    // compared with the end of the run before it.
                    if ((lowBound - labelBounds.highBound).TotalSeconds >= delta ||
                            DateTime.Compare(labelBounds.highBound.Date, lowBound.Date) != 0 ||
                            recordType != nextRecordType)
                    {
                        CreateContinuousTimePeriodLabel(labelBounds.lowBound, labelBounds.highBound, recordType, isDayScale);
                        labelBounds.lowBound = lowBound;
                        recordType = nextRecordType;
                    }
                    // Applied to both merged and new runs: it extends the current run or sets the
                    // new run's first end.
                    labelBounds.highBound = highBound;
                }
                // The last open run is never closed inside the loop, so it is drawn here.
                CreateContinuousTimePeriodLabel(labelBounds.lowBound, labelBounds.highBound, recordType, isDayScale);
            }
            this.Cursor = oldCursor;
            Application.DoEvents();
        }

        /// <summary>
        /// Turns one run into bars. On the month grid it makes one bar per calendar day the run
        /// touches; on the day grid it makes one per clock hour. Pieces narrower than one pixel are
        /// not drawn.
        /// </summary>
        private void CreateContinuousTimePeriodLabel(DateTime lowBound, DateTime highBound, RecordType recordType, bool isDayScale)
        {
            int width = 0;
            DateTime beginPeriod = lowBound;
            DateTime endPeriod = highBound;
            if (!isDayScale)
            {
                while (beginPeriod <= endPeriod)
                {
                    // A run that crosses midnight is cut at the last tick of its first day; the
                    // remainder is handled on the next pass with endPeriod reset to highBound.
                    if (endPeriod.Date != beginPeriod.Date)
                    {
                        DateTime beginDay = beginPeriod.Date;
                        DateTime endDay = beginDay.AddDays(1);
                        endPeriod = endDay.Subtract(new TimeSpan(1));
                    }
                    TimeSpan timeSpan = endPeriod - beginPeriod;
                    // Width is duration over scale; at 90 seconds per pixel, one hour is 3600 / 90
                    // = 40 pixels.
                    width = (int)(timeSpan.TotalSeconds / secondPerPixel);
                    if (width > 0)
                    {
                        TimeIntervalLabel lblTimeSpan = new TimeIntervalLabel(beginPeriod, endPeriod);
                        if(this.recordTypeColor.ContainsKey(recordType))
                            lblTimeSpan.BackColor = this.recordTypeColor[recordType];
                        // x is seconds since midnight over the scale; at 90 seconds per pixel,
                        // 06:00:00 is 21600 / 90 = 240 pixels right of the first hour column.
                        lblTimeSpan.Left = (int)(firstHourLeft + (beginPeriod - beginPeriod.Date).TotalSeconds / secondPerPixel);
                        lblTimeSpan.Width = width;
                        lblTimeSpan.Height = gridRowHeight - 4;
                        // The row comes from the piece's day of month, which matches the begin day
                        // after the midnight cut: day 1 is row 0.
                        lblTimeSpan.Top = firstDayTop + (endPeriod.Day - 1) * gridRowHeight + 2;
                        lblTimeSpan.MouseMove += new MouseEventHandler(TimeSpan_MouseMove);
                        lblTimeSpan.MouseEnter += new EventHandler(TimeSpan_MouseEnter);
                        lblTimeSpan.MouseLeave += new EventHandler(TimeSpan_MouseLeave);
                        lblTimeSpan.MouseDoubleClick += new MouseEventHandler(TimeSpan_MouseDoubleClick);
                        mainToolTip.SetToolTip(lblTimeSpan, beginPeriod.ToString("HH:mm:ss") + " - " + endPeriod.ToString("HH:mm:ss"));
                        timeIntervalLabels.Add(lblTimeSpan);
                        panGrid.Controls.Add(lblTimeSpan);
                    }
                    // The next piece starts two ticks after the cut, just past midnight, so the
                    // loop ends once beginPeriod passes highBound.
                    beginPeriod = endPeriod.AddTicks(2);
                    endPeriod = highBound;
                }
            }
            else
            {
                while (beginPeriod <= endPeriod)
                {
                    if (endPeriod.Hour != beginPeriod.Hour)
                    {
                        // Cuts at the end of the begin hour. For example, 10:20:30.5 + 1 h -
                        // 0:20:31 = 10:59:59.5; the next piece then starts at 11:00:00.5.
                        endPeriod = beginPeriod.AddHours(1).Subtract(new TimeSpan(0, beginPeriod.Minute, beginPeriod.Second + 1));
                    }
                    TimeSpan currentTimeSpan = endPeriod - beginPeriod;
                    width = (int)(currentTimeSpan.TotalSeconds / secondPerPixelD);
                    if (width > 0)
                    {
                        TimeIntervalLabel lblTimeSpan = new TimeIntervalLabel(beginPeriod, endPeriod);
                        if(this.recordTypeColor.ContainsKey(recordType))
                            lblTimeSpan.BackColor = this.recordTypeColor[recordType];
                        // x is minutes and seconds within the hour over the day scale, with
                        // fractions of a second dropped. At 6 seconds per pixel, 10:20:30 is 1230
                        // / 6 = 205 pixels in.
                        lblTimeSpan.Left = (int)(firstDMinLeft + new TimeSpan(0, beginPeriod.Minute, beginPeriod.Second).TotalSeconds / secondPerPixelD);
                        lblTimeSpan.Width = width;
                        lblTimeSpan.Height = gridDRowHeight - 4;
                        // The row is the hour of the piece; hour 0 is row 0.
                        lblTimeSpan.Top = firstDHourTop + endPeriod.Hour * gridDRowHeight + 2;
                        lblTimeSpan.MouseMove += new MouseEventHandler(TimeSpan_MouseMove);
                        lblTimeSpan.MouseEnter += new EventHandler(TimeSpan_MouseEnter);
                        lblTimeSpan.MouseLeave += new EventHandler(TimeSpan_MouseLeave);
                        lblTimeSpan.MouseDoubleClick += new MouseEventHandler(TimeSpan_MouseDoubleClick);
                        mainToolTip.SetToolTip(lblTimeSpan, beginPeriod.ToString("HH:mm:ss") + " - " + endPeriod.ToString("HH:mm:ss"));
                        timeIntervalLabels.Add(lblTimeSpan);
                        panGridD.Controls.Add(lblTimeSpan);
                    }
                    beginPeriod = endPeriod.AddSeconds(1);
                    endPeriod = highBound;
                }
            }
        }

        /// <summary>
        /// Starts a hover preview. The controller seeks to the hovered time within a window of 10
        /// seconds either side; 10:02:30 gives 10:02:20 to 10:02:40. The preview form is placed 5
        /// pixels below the bar, and playback starts in it.
        /// </summary>
        private void TimeSpan_MouseEnter(object sender, EventArgs e)
        {
            TimeIntervalLabel label = (TimeIntervalLabel)sender;

            DateTime currentTime = label.CurrentTime;
            framePresentController.SetPresentTime(
                currentTime,
                new TimeSpanBound(
                    currentTime.AddSeconds(-10),
                    currentTime.AddSeconds(10)),
                true
            );
            lblCurrentTime.Text = currentTime.ToString("dd MMMM yyyy HH:mm:ss");
            if (presentForm != null)
            {
                Point timeLinePoint = new Point(label.Left, label.Bottom + 5);
                presentForm.TimeLineTop = timeLinePoint.Y;
                // The bar's point is converted through its parent panel because the preview is a
                // separate top-level form.
                presentForm.Location = label.Parent.PointToScreen(timeLinePoint);
            }
            framePresentController.SetPlayWnd(presentForm.VideoPanel.Handle);
            framePresentController.Visible = true;

            // The time tip sits 2 pixels above the bar, centred on the finger line.
            lblMessage.Top = label.Top - lblMessage.Height - 2;
            lblMessage.Text = currentTime.ToString("HH:mm:ss.fff");
            lblMessage.Left = label.FingerPos - lblMessage.Width / 2;
            lblMessage.Visible = true;

            framePresentController.Start();
        }

        /// <summary>
        /// Hides the preview and the time tip and stops the controller; SelectDateTime also calls
        /// it with a null sender.
        /// </summary>
        private void TimeSpan_MouseLeave(object sender, EventArgs e)
        {
            framePresentController.Visible = lblMessage.Visible = false;
            framePresentController.Stop();
            lblCurrentTime.Text = "";
        }

        private void TimeSpan_MouseMove(object sender, MouseEventArgs e)
        {
            // Pumps pending messages so repaints and earlier seeks keep up with fast mouse
            // movement.
            Application.DoEvents();
            TimeIntervalLabel label = (TimeIntervalLabel)sender;

            DateTime currentTime = label.CurrentTime;
            // MinValue means the pointer is no longer over the bar, so no seek is made.
            if (currentTime != DateTime.MinValue)
            {
                framePresentController.SetPresentTime(
                    currentTime,
                    new TimeSpanBound(
                        currentTime.AddSeconds(-10),
                        currentTime.AddSeconds(10)),
                    true
                );
                lblCurrentTime.Text = currentTime.ToString("dd MMMM yyyy HH:mm:ss");
                lblMessage.Text = currentTime.ToString("HH:mm:ss.fff");
                lblMessage.Left = label.FingerPos - lblMessage.Width / 2;
            }
        }

        /// <summary>
        /// Opens the interval containing the hovered time and seeks to that time.
        /// </summary>
        private void TimeSpan_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            TimeIntervalLabel label = (TimeIntervalLabel)sender;
            DateTime currentTime = label.CurrentTime;
            SelectDateTime(currentTime, PositionSeekType.SetOnLowBound);
        }

        /// <summary>
        /// Finds the interval node that contains the given time. The search looks in the matching
        /// day under a selected month, or in a selected day. It selects that node and then seeks
        /// the controller to the exact time. It returns false when no such node is found, including
        /// when a channel or interval node is selected.
        /// </summary>
        protected bool SelectDateTime(DateTime currentTime, PositionSeekType seekType)
        {
            TreeNode dayTreeNode = null;
            TreeNode currNode = null;
            if (tvDeviceList.SelectedNode.Level == 1)
            {
                foreach (TreeNode node in tvDeviceList.SelectedNode.Nodes)
                {
                    if ((DateTime)node.Tag == currentTime.Date)
                    {
                        dayTreeNode = node;
                        break;
                    }
                }
            }
            else if (tvDeviceList.SelectedNode.Level == 2)
            {
                dayTreeNode = tvDeviceList.SelectedNode;
            }

            if (dayTreeNode != null)
            {
                foreach (TreeNode timeIntervalTreeNode in dayTreeNode.Nodes)
                {
                    // Bounds are inclusive at both ends, and the first matching node in tree order
                    // wins.
                    if (((TimeSpanBound)timeIntervalTreeNode.Tag).lowBound <= currentTime &&
                        ((TimeSpanBound)timeIntervalTreeNode.Tag).highBound >= currentTime)
                    {
                        currNode = timeIntervalTreeNode;
                        break;
                    }
                }
            }
            if (currNode != null)
            {
                try
                {
                    TimeSpan_MouseLeave(null, EventArgs.Empty);
                    // The flag covers the selection change so that day and month handlers
                    // triggered along the way do not rebuild grids or reload days.
                    isTimeLableDoubleClickProcessing = true;
                    tvDeviceList.SelectedNode = currNode;
                    // Runs after the selection, because AfterSelect first positions playback at
                    // the interval start; this then moves it to the requested time.
                    framePresentController.SetPresentTime(currentTime, true, seekType);
                }
                finally
                {
                    isTimeLableDoubleClickProcessing = false;
                }
            }

            return currNode != null;
        }

        /// <summary>
        /// Called by the controller for each presented frame, and marshalled with Invoke for grid
        /// updates. Non-video frames are ignored. In a grid view it refreshes the hover time tip;
        /// in the player view it moves the time-scale cursor.
        /// </summary>
        protected virtual void NextFramePresent(RawFrame frame)
        {
            if (frame.IsVideo == false) return;
            if (panMonthGrid.Visible || panDayGrid.Visible)
            {
                this.Invoke(showMessageTextDelegate);
                // If the time tip would sit lower than the preview's top, it is moved below the
                // preview by one grid row.
                if (lblMessage.Top > presentForm.Top)
                {
                    this.Invoke(setMessageLocation, new System.Drawing.Point(lblMessage.Left, presentForm.Bottom + gridRowHeight));
                }
            }
            else if (panMonoPlayer.Visible)
            {
                // While the user drags the time scale, frame updates do not move the cursor under
                // the mouse.
                if (isMonoTimeScaleMoved)
                {
                    return;
                }
                monoTimeScale.CurrentAbsoluteTime = frame.FrameTime;
            }
        }

        /// <summary>
        /// True from MouseDown to MouseUp on the time scale.
        /// </summary>
        protected bool isMonoTimeScaleMoved = false;

        /// <summary>
        /// Only the player view advances to the next interval; a hover preview in a grid reports
        /// false.
        /// </summary>
        private bool framePresentController_HighBoundAutoPresentReached()
        {
            if (!panMonoPlayer.Visible)
            {
                return false;
            }
            return SetNextMonoPlayerInterval();
        }

        /// <summary>
        /// The preview form takes the new resolution in the month grid even when it is null; in the
        /// day grid only a non-null resolution is applied.
        /// </summary>
        private void framePresentController_OverlayResolutionChanged(object sender, VideoResolutionChangeEventArgs args)
        {
            if (panMonthGrid.Visible || (panDayGrid.Visible && args.Resolution != null))
            {
                presentForm.Resolution = args.Resolution;
            }
        }

        /// <summary>
        /// For the SuperUser role, minimize and settings each follow their right. Other roles get
        /// both buttons, and in shell mode minimize alone follows its right.
        /// </summary>
        private void CheckRulesAccess()
        {
            if (SecuritySettings.CurrentRole == UserRole.SuperUser)
            {
                btnMinimize.Enabled = SecuritySettings.GetRight(UserFunctions.IsEnableMinPlayer);
                btnSettings.Enabled = SecuritySettings.GetRight(UserFunctions.IsEnablePlayerOption);
            }
            else
            {
                btnMinimize.Enabled = true;
                btnSettings.Enabled = true;
                if (SecuritySettings.IsShellMode)
                {
                    btnMinimize.Enabled = SecuritySettings.GetRight(UserFunctions.IsEnableMinPlayer);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread through Invoke from NextFramePresent.
        /// </summary>
        private void ShowMessageText()
        {
            lblMessage.Text = framePresentController.PresentTime.ToString("HH:mm:ss.fff");
        }

        private void SetMessageLocation(object location)
        {
            lblMessage.Location = (System.Drawing.Point)location;
        }

        /// <summary>
        /// Rebuilds the root level of the tree, so all expansion and selection is lost. Roots come
        /// from channelList when it is set, otherwise from the storage's channel table. Each root
        /// gets one empty-text child so BeforeExpand loads its months later.
        /// </summary>
        private void LoadChannelsList()
        {
            tvDeviceList.BeginUpdate();

            tvDeviceList.Nodes.Clear();

            Cursor oldCursor = this.Cursor;
            try
            {
                this.Cursor = Cursors.WaitCursor;
                if (channelList != null)
                {
                    foreach (ChannelsListItem channel in channelList)
                    {
                        string deviceName = channel.conString.ip + (channel.conString.channel > 0 ? " (" + Messages.Channel + " " + channel.conString.channel.ToString() + ")" : "");
                        string deviceText = deviceName;
                        // Display text follows the saved naming mode; an unknown mode shows the IP
                        // form.
                        switch (applicationSettings.TypeCameraListVeiw)
                        {
                            case TypeCameraNameVeiw.OnlyIp:
                                deviceText = deviceName;
                                break;
                            case TypeCameraNameVeiw.OnlyName:
                                deviceText = channel.Name;
                                break;
                            case TypeCameraNameVeiw.IpAndName:
                                deviceText = String.Format("{0} ({1})", deviceName, channel.Name);
                                break;
                            default:
                                deviceText = deviceName;
                                break;
                        }

                        // The key is always the IP-based text; only the visible text changes with
                        // the naming mode.
                        TreeNode channelNode = tvDeviceList.Nodes.Add(deviceName, deviceText);
                        channelNode.Tag = channel.conString;
                        channelNode.Nodes.Add(string.Empty);
                    }
                }
                else if (recordStorage != null)
                {
                    DataTable dt = recordStorage.GetVideoArchiveChannels(null);

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Camera names are looked up by ConstructKey; a missing name falls back to
                        // the IP.
                        Hashtable camerasName = recordStorage.GetChanelNames();
                        foreach (DataRow row in dt.Rows)
                        {
                            ConString conString = new ConString();
                            conString.ip = row["DEVICEIP"].ToString();
                            conString.channel = Convert.ToUInt32(row["Channel"]);
                            // A null port becomes 0.
                            conString.port = row["PORT"] != DBNull.Value ? Convert.ToUInt16(row["PORT"]) : (UInt16)0;

                            string deviceNodeText = conString.ip + (conString.channel > 0 ? " (" + Messages.Channel + " " + conString.channel.ToString() + ")" : "");
                            string deviceNodeDisplayText = deviceNodeText;
                            string namesKey = ConstructKey(conString);
                            switch (applicationSettings.TypeCameraListVeiw)
                            {
                                case TypeCameraNameVeiw.OnlyIp:
                                    deviceNodeDisplayText = deviceNodeText;
                                    break;
                                case TypeCameraNameVeiw.OnlyName:
                                    deviceNodeDisplayText = ConstructText(camerasName, conString, namesKey);
                                    break;
                                case TypeCameraNameVeiw.IpAndName:
                                    deviceNodeDisplayText = String.Format("{0} ({1})", deviceNodeText, ConstructText(camerasName, conString, namesKey));
                                    break;
                                default:
                                    deviceNodeDisplayText = deviceNodeText;
                                    break;
                            }

                            TreeNode channelNode = tvDeviceList.Nodes.Add(deviceNodeText, deviceNodeDisplayText);
                            channelNode.Tag = conString;
                            channelNode.Nodes.Add(string.Empty);
                        }
                    }
                    else
                    {
                        // Send runs the assignment synchronously on the captured UI context;
                        // before Load there is no context, so the text is set directly.
                        if (syncContext != null)
                            syncContext.Send(delegate(object x)
                            {
                                lblCurrentTime.Text = Messages.ChannelListIsEmpty;
                            }, null);
                        else
                            lblCurrentTime.Text = Messages.ChannelListIsEmpty;
                    }
                }
            }
            finally
            {
                tvDeviceList.EndUpdate();
                this.Cursor = oldCursor;
            }
        }

        /// <summary>
        /// Uses the stored camera name for the key, or the bare IP when there is none.
        /// </summary>
        private static string ConstructText(Hashtable names, ConString conString, string namesKey)
        {
            if (!names.ContainsKey(namesKey)) return conString.ip;
            return names[namesKey].ToString();
        }

        /// <summary>
        /// IP followed by the channel number plus one, with no separator; ip A on channel 0 gives
        /// "A1".
        /// </summary>
        private static string ConstructKey(ConString conString)
        {
            return conString.ip + (conString.channel+1).ToString();
        }

        /// <summary>
        /// Replaces a month's children with one placeholder-backed node per recorded day, in the
        /// order GetVideoArchiveDays returns them ("DESC"). A month wholly outside timeScope gets
        /// no children.
        /// </summary>
        private void LoadDayList(TreeNodeCollection nodes, ConString conString, DateTime month)
        {
            nodes.Clear();
            if (recordStorage != null)
            {
                // Range runs from the month tag to one second before the next month; a scope is
                // intersected with it, for example a scope from day 10 to day 20 trims both ends.
                TimeSpanBound timeSpanBound = new TimeSpanBound(month, month.AddMonths(1).AddSeconds(-1));
                if (timeScope != null)
                {
                    if (timeSpanBound.lowBound > timeScope.highBound || timeSpanBound.highBound < timeScope.lowBound) return;
                    if (timeScope.lowBound > timeSpanBound.lowBound) timeSpanBound.lowBound = timeScope.lowBound;
                    if (timeScope.highBound < timeSpanBound.highBound) timeSpanBound.highBound = timeScope.highBound;
                }

                DataTable dataTable = recordStorage.GetVideoArchiveDays("DESC", conString.ip, (int)conString.channel, timeSpanBound);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        DateTime day = Convert.ToDateTime(row["day"]);
                        TreeNode dayNode = new TreeNode(day.ToString("dd (dddd)"));
                        dayNode.Tag = day;
                        dayNode.Nodes.Add(string.Empty);
                        nodes.Add(dayNode);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces a day's children with interval nodes built from that day's files; timeScope,
        /// when set, trims the day's range first.
        /// </summary>
        private void LoadTimeIntervalList(TreeNodeCollection nodes, ConString conString, DateTime day)
        {
            nodes.Clear();
            if (recordStorage != null)
            {
                TimeSpanBound timeSpanBound = new TimeSpanBound(day, day.AddDays(1).AddSeconds(-1));
                if (timeScope != null)
                {
                    if (timeSpanBound.lowBound < timeScope.lowBound) timeSpanBound.lowBound = timeScope.lowBound;
                    if (timeSpanBound.highBound > timeScope.highBound) timeSpanBound.highBound = timeScope.highBound;
                }
                DataTable dataTable = recordStorage.GetVideoArchive("", "", "", conString.ip, (int)conString.channel, timeSpanBound, conString.port);
                CreateTimeIntervalNodes(nodes, dataTable, day);
            }
        }

        /// <summary>
        /// Queries the channel's whole archive once and builds month and day nodes together. Each
        /// new day gets real interval children straight away, with no placeholder.
        /// </summary>
        private void LoadDeviceNodeList(TreeNodeCollection nodes, ConString conString)
        {
            nodes.Clear();
            if (recordStorage != null)
            {
                Dictionary<int, TreeNode> monthNodes = new Dictionary<int,TreeNode>();
                Dictionary<int, Dictionary<int, TreeNode>> dayNodes = new Dictionary<int, Dictionary<int, TreeNode>>();
                DataTable dataTable = recordStorage.GetVideoArchive("", "", "", conString.ip, (int)conString.channel, conString.port);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow row in dataTable.Rows)
                    {
                        DateTime lowBound = Convert.ToDateTime(row["timetag"]);
                        DateTime highBound = Convert.ToDateTime(row["close_timetag"]);
                        // Month nodes are keyed by year and month, and day nodes by day number
                        // within that month.
                        int monthKey = lowBound.Year * 12 + lowBound.Month;
                        if (!dayNodes.ContainsKey(monthKey))
                        {
                            // The month tag is the date of the first row seen in that month, not
                            // necessarily its first day.
                            TreeNode monthNode = new TreeNode(lowBound.ToString("MMMM yyyy"));
                            monthNode.Tag = lowBound.Date;
                            nodes.Add(monthNode);
                            dayNodes.Add(monthKey, new Dictionary<int, TreeNode>());
                            monthNodes.Add(monthKey, monthNode);
                        }
                        if (!dayNodes[monthKey].ContainsKey(lowBound.Day))
                        {
                            TreeNode dayNode = new TreeNode(lowBound.ToString("dd (dddd)"));
                            dayNode.Tag = lowBound.Date;
                            monthNodes[monthKey].Nodes.Add(dayNode);
                            dayNodes[monthKey].Add(lowBound.Day, dayNode);

                            // Intervals are built from the whole table; CreateTimeIntervalNodes
                            // picks out this day's rows.
                            CreateTimeIntervalNodes(dayNode.Nodes, dataTable, lowBound.Date);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges this day's files into continuous periods and adds one or more interval nodes per
        /// period. Rows must be in ascending TIMETAG order, with at least one row on or after the
        /// day.
        /// </summary>
        private void CreateTimeIntervalNodes(TreeNodeCollection nodes, DataTable files, DateTime day)
        {
            if (files != null && files.Rows.Count > 0)
            {
                IEnumerator<DataRow> files_iterator = getFirstFileForCurrentDay(files, day);

                // endPeriod holds the start of the current period, and beginPeriod holds the close
                // time of the latest file in it.
                DateTime endPeriod = Convert.ToDateTime(files_iterator.Current["timetag"]);
                DateTime dayEnd = day.AddDays(1);
                DateTime beginPeriod = Convert.ToDateTime(files_iterator.Current["close_timetag"]);

                // Stops at the last row or at the first file that starts at or after the next
                // midnight.
                while (files_iterator.MoveNext() &&
                        Convert.ToDateTime(files_iterator.Current["timetag"]) < dayEnd) {

                
                DateTime currentFileTimeTag = Convert.ToDateTime(files_iterator.Current["timetag"]);
                    // A new period begins only if the next file starts after the previous one
                    // closed and the two times fall in different 30-minute slots. A close at 10:14
                    // and a start at 10:20 share the 10:00 to 10:30 slot and merge; a close at
                    // 10:25 and a start at 10:35 split.
                    if (HasGap(beginPeriod, currentFileTimeTag,
                            IntervalOfDiscretizationUnit(beginPeriod, timeIntervalMaxLength)))
                    {
                        CreateTimeIntervalNodesForFindedPeriod(nodes, endPeriod, beginPeriod);
                        endPeriod = currentFileTimeTag;
                    }
                    beginPeriod = Convert.ToDateTime(files_iterator.Current["close_timetag"]);
                }
                // The last period is clipped at midnight, so a recording running past it ends at
                // the day's end in this day's list.
                CreateTimeIntervalNodesForFindedPeriod(nodes, endPeriod, min(beginPeriod, dayEnd));
            }
        }

       /// <summary>
       /// Cuts one period at every 30-minute mark counted from midnight. For example, 10:14 to
       /// 11:20 becomes 10:14 to 10:30, 10:30 to 11:00 and 11:00 to 11:20; a period ending before
       /// its first mark becomes a single node.
       /// </summary>
       private void CreateTimeIntervalNodesForFindedPeriod(TreeNodeCollection nodes, DateTime beginPeriod, DateTime endPeriod) {
           DateTime intervalEnd = roundToMax(beginPeriod, timeIntervalMaxLength);
           DateTime intervalBegin = beginPeriod;
           while (intervalEnd < endPeriod) {
               CreateTimeIntervalNode(nodes, new TimeSpanBound(intervalBegin, intervalEnd));
               intervalBegin = intervalEnd;
               intervalEnd = intervalEnd.AddMinutes(timeIntervalMaxLength);
           }
           CreateTimeIntervalNode(nodes, new TimeSpanBound(intervalBegin, endPeriod));
       }

       /// <summary>
       /// The 30-minute slot around a time; 10:14 gives 10:00 to 10:30.
       /// </summary>
       public TimeSpanBound IntervalOfDiscretizationUnit(DateTime dateTime, int discretization) {
           return new TimeSpanBound(roundToMin(dateTime, discretization), roundToMax(dateTime, discretization));
       }

       /// <summary>
       /// Seconds are dropped: 10:14:59 is minute 614, 614 / 30 = 20, and 20 * 30 = 600, so 10:00.
       /// </summary>
       public DateTime roundToMin(DateTime dateTime, int roundBase) {
           return dateTime.Date.AddMinutes((GetMinuteOfDay(dateTime) / roundBase) * roundBase);
       }

       /// <summary>
       /// The next mark strictly after the minute: 10:14 gives 10:30 and 10:30 gives 11:00. From
       /// 23:30 on it gives the following midnight.
       /// </summary>
       public DateTime roundToMax(DateTime dateTime, int roundBase) {
           return dateTime.Date.AddMinutes(((GetMinuteOfDay(dateTime) / roundBase) + 1) * roundBase);
       }

       /// <summary>
       /// False when value2 is not after value1, so overlapping or touching files never count as a
       /// gap; a null slot throws ArgumentNullException.
       /// </summary>
       public bool HasGap(DateTime value1, DateTime value2, TimeSpanBound ignoreGapInterval) {
           if (ignoreGapInterval == null) {
               throw new ArgumentNullException("ignoreGapInterval");
           }
           return value2 > value1 && !(ignoreGapInterval.Contains(value1) && ignoreGapInterval.Contains(value2));
       }
       /// <summary>
       /// Returns the earlier time, or the second one on a tie.
       /// </summary>
       private DateTime min(DateTime one, DateTime two) {
           return one < two ? one : two;
       }

       /// <summary>
       /// Minute of the day, 0 to 1439, with seconds ignored.
       /// </summary>
       private int GetMinuteOfDay(DateTime currentFileTime)
       {
           return currentFileTime.Hour * 60 + currentFileTime.Minute;
       }

       /// <summary>
       /// Advances to the first row whose TIMETAG date is not before the day and returns the
       /// enumerator positioned on it, so Current is ready to read.
       /// </summary>
       private IEnumerator<DataRow> getFirstFileForCurrentDay(DataTable files, DateTime day) {
           IEnumerator<DataRow> files_iterator = (IEnumerator<DataRow>)files.Rows.GetEnumerator();
           files_iterator.MoveNext();
           while (Convert.ToDateTime(files_iterator.Current["timetag"]).Date < day) {
               files_iterator.MoveNext();
           }

           return files_iterator;
        }

        /// <summary>
        /// Text is the start time followed by the bounds' own text; the node is returned so
        /// UpdateTreeView can keep extending it.
        /// </summary>
        private TreeNode CreateTimeIntervalNode(TreeNodeCollection nodes, TimeSpanBound bounds)
        {
            TreeNode node = new TreeNode(bounds.lowBound.ToShortTimeString() + " (" + bounds.ToString() + ")");
            node.Tag = bounds;
            nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Seeks only in the player view, for a real time that differs from the time already being
        /// presented.
        /// </summary>
        private void monoTimeScale_CurrentTimeChanged(object sender, DateTime currentTime)
        {
            if (panMonoPlayer.Visible && currentTime != DateTime.MinValue && currentTime != framePresentController.PresentTime)
            {
                framePresentController.SetPresentTimeWithPaint(currentTime, PositionSeekType.SetWithCross);
            }
        }

        private void volumeScale_FingerPositionChanged(object sender, double value)
        {
            framePresentController.Volume = (int)value;
        }

        /// <summary>
        /// Returns focus to the tree so arrow keys keep moving through nodes.
        /// </summary>
        private void volumeScale_MouseUp(object sender, MouseEventArgs e)
        {
            tvDeviceList.Focus();
        }

        /// <summary>
        /// Maps the scale's caption to a rate; an unknown caption keeps the previous rate.
        /// </summary>
        private void rateScale_DiscretMarkChanged(object scale, string capture)
        {
            switch (capture)
            {
                case "1/4":
                    playRate = 0.25;
                    break;
                case "1/2":
                    playRate = 0.5;
                    break;
                case "1":
                    playRate = 1;
                    break;
                case "2":
                    playRate = 2;
                    break;
                case "4":
                    playRate = 4;
                    break;
                case "8":
                    playRate = 8;
                    break;
                case "12":
                    playRate = 12;
                    break;
                case "24":
                    playRate = 24;
                    break;
            }
            if (framePresentController != null)
            {
                framePresentController.PlayRate = playRate;
            }

            // Any rate other than 1 mutes audio and disables the audio controls. isAudioOn keeps
            // its value, so btnRate_Click can restore sound later.
            if (playRate != 1)
            {
                if (isAudioOn) SwitchAudio(false);
                btnAudio.Enabled = volumeScale.Enabled = false;
            }
            else btnAudio.Enabled = volumeScale.Enabled = true;
            

            tvDeviceList.Focus();
        }

        private void rateScale_MouseUp(object sender, MouseEventArgs e)
        {
            tvDeviceList.Focus();
        }

        /// <summary>
        /// Refreshes the elapsed and total time text from the time scale; the elapsed text is left
        /// unchanged while the scale reports zero or less.
        /// </summary>
        private void monoPlayerTimer_Tick(object sender, EventArgs e)
        {
            if (panMonoPlayer.Visible)
            {
                try
                {
                    double currentTimeMilliseconds = monoTimeScale.CurrentTimeMilliseconds;
                    if (currentTimeMilliseconds > 0)
                    {
                        lblMonoPlayerCurrentTime.Text = new DateTime().AddMilliseconds(currentTimeMilliseconds).ToString("HH:mm:ss");
                    }
                    lblMonoPlayerTotalTime.Text = new DateTime().AddMilliseconds(monoTimeScale.DurationMilliseconds).ToString("HH:mm:ss");
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs on a pool thread. It takes the selected node via Invoke, and if an interval is
        /// playing it queries files from the last interval's start until now. New files are handed
        /// to UpdateTreeView on the UI thread.
        /// </summary>
        private void timeIntervalListUpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (Visible == false || IsDisposed || Disposing) return;

            TreeNode curNode = null;
            if (this.tvDeviceList.InvokeRequired)
            {
                object[] args = new object[] { curNode };
                // The out parameter comes back through the args array, so the node is read from
                // args[0] after Invoke.
                this.tvDeviceList.Invoke(new GetSelectedTreeViewNodeHandler(this.GetSelectedNode), args);
                curNode = (TreeNode)args[0];
            }
            else
                curNode = this.tvDeviceList.SelectedNode;

            if (panMonoPlayer.Visible && curNode != null && curNode.Level == 3 && recordStorage != null)
            {
                System.Timers.Timer timer = (System.Timers.Timer)sender;
                try
                {
                    // Stopped for the query and restarted in finally, so a slow query does not
                    // overlap the next tick.
                    timer.Stop();
                    // Moves to the last sibling interval of the day, where new recordings are
                    // appended.
                    while (curNode.NextNode != null)
                    {
                        curNode = curNode.NextNode;
                    }
                    TimeSpanBound timeSpanBound = (TimeSpanBound)curNode.Tag;
                    string ip = ((ConString)curNode.Parent.Parent.Parent.Tag).ip;
                    int channel = (int)((ConString)curNode.Parent.Parent.Parent.Tag).channel;
                    DataTable files = recordStorage.GetVideoArchive("", "", "", ip, channel, new TimeSpanBound(timeSpanBound.lowBound, DateTime.Now), ((ConString)curNode.Parent.Parent.Parent.Tag).port);
                    if (files != null && files.Rows.Count > 0)
                    {
                        if (this.InvokeRequired)
                            this.Invoke(new UpdateTreeViewHandler(UpdateTreeView), new object[] { files, curNode });
                        else
                            UpdateTreeView(files, curNode);

                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new TimeIntervalListUpdateException(ex));
                }
                finally
                {
                    timer.Start();
                }
            }
        }

        public void GetSelectedNode(out TreeNode selectedNode)
        {
            selectedNode = this.tvDeviceList.SelectedNode;
        }

        /// <summary>
        /// Extends the last interval node and adds new ones as recording continues, working in
        /// 30-minute slots. Each file ending inside the current slot stretches the node. A file
        /// ending later closes the node at the slot's end and starts a new node from there.
        /// </summary>
        private void UpdateTreeView(DataTable files, TreeNode curNode)
        {
            TimeSpanBound interval = (TimeSpanBound)curNode.Tag;
            // Walks in 30-minute steps from midnight to the slot holding the interval's start; a
            // start of 10:14 ends on 10:00 to 10:30.
            TimeSpanBound lastEnteredInterval = new TimeSpanBound(interval.lowBound.Date, interval.lowBound.Date.AddMinutes(30));
            while (lastEnteredInterval.lowBound.AddMinutes(30) <= interval.lowBound)
            {
                lastEnteredInterval.lowBound = lastEnteredInterval.lowBound.AddMinutes(30);
                lastEnteredInterval.highBound = lastEnteredInterval.lowBound.AddMinutes(30);
            }
            bool isExistNewFiles = false;
            foreach (DataRow file in files.Rows)
            {
                DateTime lowBound = Convert.ToDateTime(file["timetag"]);
                DateTime highBound = Convert.ToDateTime(file["close_timetag"]);
                // Files that end no later than the node's end are already shown.
                if (highBound <= interval.highBound) continue;
                isExistNewFiles = true;
                if (highBound <= lastEnteredInterval.highBound)
                {
                    // TimeSpanBound is a reference type here (it is compared with null elsewhere),
                    // so this changes the node's Tag in place.
                    interval.highBound = highBound;
                    curNode.Text = interval.lowBound.ToShortTimeString() + " (" + interval.ToString() + ")";
                    continue;
                }

                interval.highBound = lastEnteredInterval.highBound;
                curNode.Text = interval.lowBound.ToShortTimeString() + " (" + interval.ToString() + ")";

                interval = new TimeSpanBound(lastEnteredInterval.highBound, highBound);
                // A new interval dated before the node's day stays under the same day. Otherwise
                // its day node is looked up among the month's children, and a placeholder-backed
                // day node is created if missing.
                if (interval.lowBound.Date < ((DateTime)curNode.Parent.Tag).Date)
                {
                    curNode = CreateTimeIntervalNode(curNode.Parent.Nodes, interval);
                }
                else
                {
                    DateTime day = interval.lowBound.Date;
                    TreeNode dayNode = null;
                    foreach (TreeNode node in curNode.Parent.Parent.Nodes)
                    {
                        if (node.Tag != null && (DateTime)node.Tag == day)
                        {
                            dayNode = node;
                            break;
                        }
                    }
                    if (dayNode == null)
                    {
                        dayNode = new TreeNode(day.ToString("dd (dddd)"));
                        dayNode.Tag = day;
                        dayNode.Nodes.Add(string.Empty);
                        curNode.Parent.Parent.Nodes.Add(dayNode);
                    }
                    curNode = CreateTimeIntervalNode(dayNode.Nodes, interval);
                }
                lastEnteredInterval.lowBound = lastEnteredInterval.lowBound.AddMinutes(30);
                lastEnteredInterval.highBound = lastEnteredInterval.lowBound.AddMinutes(30);
            }
            if (isExistNewFiles == true)
            {
                curNode.TreeView.Refresh();
                Application.DoEvents();
                if (sourceStream != null && sourceStream.Files != null)
                {
                    // New rows are added to the playing stream's list, and the time scale is
                    // redrawn for the selected node.
                    sourceStream.Files.Add(files);
                    monoTimeScale.Refresh(sourceStream.Files.GetTimeSpanBounds((TimeSpanBound)tvDeviceList.SelectedNode.Tag));
                }
            }
        }

        #endregion

        /// <summary>
        /// Day-grid version of panGrid_Paint: 24 hour rows by twelve five-minute columns, built
        /// once per size under the shared lock.
        /// </summary>
        private void panGridD_Paint(object sender, PaintEventArgs e)
        {
            lock (panGridBitmapLocking)
            {
                if (panGridDBitmap == null)
                {
                    Panel panel = (Panel)sender;
                    firstDMinLeft = initDMinLeft;
                    // For example, width 700 and initDMinLeft 40 give 658 / 12 = 54, using 648;
                    // the remaining 10 move firstDMinLeft to 50.
                    gridDColumnWidth = (panel.Width - firstDMinLeft - 2) / 12;
                    int delta = panel.Width - firstDMinLeft - 2 - gridDColumnWidth * 12;
                    if (delta != 0) firstDMinLeft += delta;
                    firstDHourTop = initDHourTop;
                    gridDRowHeight = (panel.Height - firstDHourTop - 2) / 24;
                    delta = panel.Height - firstDHourTop - 2 - gridDRowHeight * 24;
                    if (delta != 0) firstDHourTop += delta;
                    int initMinLabelTop = initDMinTop + (firstDHourTop - initDMinTop - minuteDLabels["lbldmin_00"].Height) / 2;
                    panGridDBitmap = new Bitmap(panel.DisplayRectangle.Width, panel.DisplayRectangle.Height);
                    using (Graphics gfx = Graphics.FromImage(panGridDBitmap))
                    {
                        gfx.DrawLine(Pens.Black, new Point(initDHourLeft, initDMinTop), new Point(initDHourLeft, (int)panel.Height - 2));
                        int left = firstDMinLeft - 1;
                        foreach (Label label in minuteDLabels.Values)
                        {
                            gfx.DrawLine(Pens.Black, new Point(left, initHourTop), new Point(left, (int)panel.Height - 2));
                            int labelLeftIndent = (gridDColumnWidth - label.Width) / 2;
                            label.Left = left + labelLeftIndent;
                            label.Top = initMinLabelTop;
                            left += gridDColumnWidth;
                        }
                        gfx.DrawLine(Pens.Black, new Point(left, initDMinTop), new Point(left, (int)panel.Height - 2));
                        gfx.DrawLine(Pens.Black, new Point(initDHourLeft, initDMinTop), new Point(panel.Width - 2, initDMinTop));
                        int top = firstDHourTop;
                        foreach (Label label in hourDLabels.Values)
                        {
                            gfx.DrawLine(Pens.Black, new Point(initDHourLeft, top), new Point(panel.Width - 2, top));
                            int labelTopIndent = (gridDRowHeight - label.Height) / 2;
                            label.Top = top + labelTopIndent;
                            label.Left = initDHourLeft + (firstDMinLeft - initDHourLeft - label.Width) / 2;
                            top += gridDRowHeight;
                        }
                        gfx.DrawLine(Pens.Black, new Point(initDHourLeft, top), new Point(panel.Width - 2, top));
                    }
                    // With 54-pixel columns the hour spans 648 pixels, so 3600 / 648 ≈ 5.56
                    // seconds per pixel.
                    secondPerPixelD = (double)durationMillisecondsD / 1000 / (gridDColumnWidth * 12);
                }
                e.Graphics.DrawImage(panGridDBitmap, new Point(0, 0));
            }
        }

        private void panGridD_Resize(object sender, EventArgs e)
        {
            panGrid_Resize(sender, e);
        }

        /// <summary>
        /// While paused, a repaint of the panel presents the current frame again, so the picture is
        /// not lost.
        /// </summary>
        private void monoVideoPanel_Paint(object sender, PaintEventArgs e)
        {
            if (framePresentController != null && framePresentController.PlayerStatus == PlayerStatus.Pause)
            {
                framePresentController.PresentCurrent();
            }
        }

        /// <summary>
        /// Pauses only when playing (the pause button is showing). The form is hidden before the
        /// tray icon appears, because SetVisibleCore ignores changes once the icon is visible.
        /// </summary>
        private void btnMinimize_Click(object sender, EventArgs e)
        {
            if (framePresentController != null && monoVideoPanel.Visible && btnPause.Visible)
            {
                AutoPresentPause();
            }
            this.Hide();
            notifyIcon.Visible = true;
        }


        /// <summary>
        /// The icon is hidden first so SetVisibleCore lets Show through. The TopMost toggle brings
        /// the form to the front. Playback resumes whenever the play button is showing, which is
        /// the state AutoPresentPause leaves.
        /// </summary>
        public void RestoreFromTray(object sender, MouseEventArgs e)
        {
            notifyIcon.Visible = false;
            this.TopMost = true;
            Show();
            this.Activate();
            this.TopMost = false;
            if (framePresentController != null && monoVideoPanel.Visible && btnPlayForward.Visible)
            {
                AutoPresentStart();
            }
        }

        /// <summary>
        /// While the tray icon is visible, every attempt to show or hide the form is ignored.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (!notifyIcon.Visible)
            {
                base.SetVisibleCore(value);
            }
        }

        private void SetSelectContextMenuItem_TypeCameraListVeiw(TypeCameraNameVeiw typeCameraListVeiw)
        {
            // Checks exactly one naming item; an unknown mode falls back to IP only and publishes
            // an error.
            switch (typeCameraListVeiw)
            {
                case TypeCameraNameVeiw.OnlyIp:
                    tsOnlyIp.Checked = true;
                    tsOnlyName.Checked = false;
                    tsIpAndName.Checked = false;
                    break;
                case TypeCameraNameVeiw.OnlyName:
                    tsOnlyIp.Checked = false;
                    tsOnlyName.Checked = true;
                    tsIpAndName.Checked = false;
                    break;
                case TypeCameraNameVeiw.IpAndName:
                    tsOnlyIp.Checked = false;
                    tsOnlyName.Checked = false;
                    tsIpAndName.Checked = true;
                    break;
                default:
                    SetSelectContextMenuItem_TypeCameraListVeiw(TypeCameraNameVeiw.OnlyIp);
                    ExceptionManager.Publish(new DontSupportTypeVeiwException());
                    break;
            }
        }

        /// <summary>
        /// The items use CheckOnClick, so the state has already toggled. Clicking an unchecked item
        /// selects that mode. Clicking the checked item unchecks it and lands in the else branch:
        /// IP only, with an error published. The tree is rebuilt in every case.
        /// </summary>
        public void rb_CamerasListVeiw_CheckedChanged(object sender, EventArgs e)
        {
            if (tsOnlyIp.Checked && sender == tsOnlyIp)
            {
                applicationSettings.TypeCameraListVeiw = TypeCameraNameVeiw.OnlyIp;
                tsOnlyName.Checked = tsIpAndName.Checked = false;
            }
            else if (tsOnlyName.Checked && sender == tsOnlyName)
            {
                applicationSettings.TypeCameraListVeiw = TypeCameraNameVeiw.OnlyName;
                tsOnlyIp.Checked = tsIpAndName.Checked = false;
            }
            else if (tsIpAndName.Checked && sender == tsIpAndName)
            {
                applicationSettings.TypeCameraListVeiw = TypeCameraNameVeiw.IpAndName;
                tsOnlyIp.Checked = tsOnlyName.Checked = false;
            }
            else
            {
                applicationSettings.TypeCameraListVeiw = TypeCameraNameVeiw.OnlyIp;
                tsOnlyName.Checked = tsIpAndName.Checked = false;
                ExceptionManager.Publish(new DontSupportTypeVeiwException());
            }

            LoadChannelsList();
        }

        private void monoTimeScale_MouseDown(object sender, MouseEventArgs e)
        {
            isMonoTimeScaleMoved = true;
        }

        /// <summary>
        /// Snaps the scale back to the presented time after a drag and re-enables frame-driven
        /// updates.
        /// </summary>
        private void monoTimeScale_MouseUp(object sender, MouseEventArgs e)
        {
            isMonoTimeScaleMoved = false;
            monoTimeScale.CurrentAbsoluteTime = framePresentController.PresentTime;
            tvDeviceList.Focus();
        }

        /// <summary>
        /// Edits settings in a modal dialog and applies only what changed. A monitor change
        /// realigns the form, an OSD change updates the controller and menus, and any change is
        /// written once. A language change shows a notice, and new storage file settings reload the
        /// channel list.
        /// </summary>
        private void btnSettings_Click(object sender, EventArgs e)
        {
            try
            {
                ApplicationSettingsForm settingsForm = new ApplicationSettingsForm(isFixedDataSourceMode);
                settingsForm.captureFrameFolder = applicationSettings.CaptureFrameFolder;
                settingsForm.monitorNumber = applicationSettings.MonitorNumber;
                settingsForm.printerSelect = applicationSettings.PrinterSelect;
                settingsForm.isOsdOn = applicationSettings.OsdOn;
                // Storage is created if missing, so the dialog always has its settings to show.
                if (recordStorage == null)
                    recordStorage = new Peldatro.RecordStorage.RecordStorage(applicationSettings.RecordStorageSettings);
                settingsForm.recordStorageSettings = recordStorage.Settings;
                settingsForm.culture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;

                if (settingsForm.ShowDialog(this) == DialogResult.OK)
                {
                    bool isSettingsChanged = false;
                    bool isStorageSettingsChanged = false;
                    if (applicationSettings.CaptureFrameFolder != settingsForm.captureFrameFolder)
                    {
                        isSettingsChanged = true;
                        applicationSettings.CaptureFrameFolder = settingsForm.captureFrameFolder;
                    }
                    if (applicationSettings.MonitorNumber != (int)settingsForm.monitorNumber)
                    {
                        isSettingsChanged = true;
                        applicationSettings.MonitorNumber = (int)settingsForm.monitorNumber;
                        SetControlsAlignment(applicationSettings.MonitorNumber);
                    }
                    if (applicationSettings.PrinterSelect != settingsForm.printerSelect)
                    {
                        isSettingsChanged = true;
                        applicationSettings.PrinterSelect = settingsForm.printerSelect;
                    }
                    if (applicationSettings.OsdOn != settingsForm.isOsdOn)
                    {
                        isSettingsChanged = true;
                        applicationSettings.OsdOn = settingsForm.isOsdOn;
                        if (framePresentController != null)
                            framePresentController.IsOsdOn = applicationSettings.OsdOn;
                        osdOnMenuItem.Enabled = !applicationSettings.OsdOn;
                        osdOffMenuItem.Enabled = applicationSettings.OsdOn;
                    }
                    isStorageSettingsChanged = settingsForm.recordStorageSettings.IsRegFilesSettingsChanged;
                    isSettingsChanged = isSettingsChanged || isStorageSettingsChanged;
                    if (isSettingsChanged)
                        applicationSettings.Write();

                    if (!settingsForm.culture.Equals(Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture))
                    {
                        AppEvents.OnLanguageChanged(null);
                        // Reads the notice in the new language by switching Messages.Culture
                        // briefly, then switches back, so the box shows both languages.
                        Messages.Culture = settingsForm.culture;
                        string newLanguageMessage = Messages.LanguageChangeMessage;
                        Messages.Culture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                        MessageBox.Show(Messages.LanguageChangeMessage + "\n\n" + newLanguageMessage, Messages.Attention);
                        Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture = settingsForm.culture;
                    }

                    if (isStorageSettingsChanged)
                        LoadChannelsList();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                tvDeviceList.Focus();
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Exports whenever the panel is enabled, whether or not it is visible.
            if (panMonoPlayer.Enabled)
            {
                try
                {
                    framePresentController.Export();
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex);
                }
                finally
                {
                    tvDeviceList.Focus();
                }
            }
        }

        private void btnAudio_Click(object sender, EventArgs e)
        {
            // Starts the audio preparation in the background, then toggles sound without waiting
            // for it.
            VisualComponents.Dialogs.AsyncPrepareAudioService().RunWorkerAsync();
            isAudioOn = !isAudioOn;
            SwitchAudio(isAudioOn);
            tvDeviceList.Focus();
        }

        /// <summary>
        /// Sets controller audio and the volume scale's enabled state together and swaps the button
        /// image; isAudioOn itself is not touched here.
        /// </summary>
        private void SwitchAudio(bool on)
        {
            if (framePresentController != null)
                framePresentController.IsAudioOn = on;
            volumeScale.Enabled = on;
            if (on)
                btnAudio.BackgroundImage = FormResources.audioOn;
            else
                btnAudio.BackgroundImage = FormResources.audioOff;
        }

        /// <summary>
        /// Returns to normal speed if it was changed. Sound comes back only when the user had it on
        /// before the rate change.
        /// </summary>
        private void btnRate_Click(object sender, EventArgs e)
        {
            if (playRate != 1)
            {
                playRate = 1;
                framePresentController.PlayRate = 1;
                rateScale.SetFingerPosition("1");
                if (isAudioOn) SwitchAudio(isAudioOn);
                btnAudio.Enabled = true;
            }
        }

        private void btnCapture_Click(object sender, EventArgs e)
        {
            if (!panMonoPlayer.Visible) return;
            try
            {
                // The second argument is the inverse of the printer setting.
                framePresentController.CapturePicture(applicationSettings.CaptureFrameFolder, !applicationSettings.PrinterSelect);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                tvDeviceList.Focus();
            }
        }

        private void btnPlayForward_Click(object sender, EventArgs e)
        {
            try
            {
                AutoPresentStart();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                tvDeviceList.Focus();
            }
        }

        /// <summary>
        /// Shows Pause in place of Play and starts the controller and the time-text timer. Stepping
        /// is disabled while playing; on failure the play button stays hidden and the error is
        /// rethrown.
        /// </summary>
        private void AutoPresentStart()
        {
            try
            {
                btnPlayForward.Enabled = btnPlayForward.Visible = false;
                if (framePresentController != null)
                    framePresentController.Start();
                monoPlayerTimer.Start();
                btnPause.Enabled = btnPause.Visible = true;
                btnStepForward.Enabled = btnStepBackward.Enabled = false;
            }
            catch (Exception)
            {
                btnPlayForward.Enabled = btnPlayForward.Visible = false;
                throw;
            }
        }

        private void btnPause_Click(object sender, EventArgs e)
        {
            try
            {
                AutoPresentPause();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                tvDeviceList.Focus();
            }
        }

        /// <summary>
        /// The mirror of AutoPresentStart: Play replaces Pause and stepping is enabled; on failure
        /// the pause button comes back and the error is rethrown.
        /// </summary>
        protected void AutoPresentPause()
        {
            try
            {
                btnPause.Enabled = btnPause.Visible = false;
                if (framePresentController != null)
                    framePresentController.Pause();
                btnPlayForward.Enabled = btnPlayForward.Visible = true;
                btnStepForward.Enabled = btnStepBackward.Enabled = true;
            }
            catch (Exception)
            {
                btnPause.Enabled = btnPause.Visible = true;
                throw;
            }
        }

        private void btnStepForward_Click(object sender, EventArgs e)
        {
            try
            {
                framePresentController.PresentNext();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                tvDeviceList.Focus();
            }
        }

        private void btnStepBackward_Click(object sender, EventArgs e)
        {
            try
            {
                framePresentController.PresentPrevious();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                tvDeviceList.Focus();
            }
        }

        /// <summary>
        /// Shows the stream's file structure for the controller's current low-to-high present
        /// range.
        /// </summary>
        private void fileStructureMenuItem_Click(object sender, EventArgs e)
        {
            if (sourceStream != null)
            {
                SourceStreamForm sourceStreamForm = new SourceStreamForm();
                sourceStreamForm.ShowDialog(sourceStream, new TimeSpanBound(framePresentController.LowBoundPresentTime, framePresentController.HighBoundPresentTime));
            }
        }

        private void osdOnMenuItem_Click(object sender, EventArgs e)
        {
            OsdEnabledSwitch(true);
        }

        private void osdOffMenuItem_Click(object sender, EventArgs e)
        {
            OsdEnabledSwitch(false);
        }

        /// <summary>
        /// The controller and the setting change first. The menu items flip only if the write
        /// succeeds, so after a failed write the menus can disagree with the active OSD state.
        /// </summary>
        private void OsdEnabledSwitch(bool isOsdEnabled)
        {
            framePresentController.IsOsdOn = applicationSettings.OsdOn = isOsdEnabled;
            try
            {
                applicationSettings.Write();
                osdOnMenuItem.Enabled = !isOsdEnabled;
                osdOffMenuItem.Enabled = isOsdEnabled;
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Closing goes through FormClosing, which asks for confirmation.
        /// </summary>
        private void btnExit_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
