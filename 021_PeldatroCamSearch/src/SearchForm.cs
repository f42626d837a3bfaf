/*
 * Runs a device search, either through CamManager.SearchAllCam or through a caller-supplied
 * SearchStarted callback, and shows the results in an owner-drawn tree whose columns line up with
 * the header-only dgvHead grid. The search runs off the UI thread and ends with a syncContext.Send
 * into SearchComplete, which rebuilds the tree from CamList. The user checks devices, edits login
 * and password for all nodes or for the custom selection in selectedNodes, and OK leaves the
 * checked devices in CamList. Child nodes with a null Tag are placeholders that AddNvrChannelNodes
 * fills on expand or on OK. The flags programCheck and programAuthSet stop event handlers from
 * reacting to changes the code makes itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Peldatro.Camera;
using System.Linq;
using System.Net;
using System.Drawing;
using VisualComponents;
using VideoSource;
using System.Threading;
using System.Timers;
using Peldatro.DifferentPublishExceptions;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.ApplicationEnviroment;
using Peldatro.NSeries;
using Peldatro.BDSeries;
using Peldatro.BSSeries;
using OEMResources;
using Peldatro.CamManager;
using Peldatro.NVR;
using System.Net.NetworkInformation;
using Peldatro.ErrorHandling;


namespace Peldatro.CamSearch
{
    public partial class SearchForm : Form
    {
        /// <summary>
        /// Callback used when _useSearch is false: it runs on a separate thread, fills the first
        /// list (camList) and receives UsedCameras, which is never null by then, and the timeout in
        /// milliseconds.
        /// </summary>
        public delegate void SearchStarted(List<IAMCamera> FindedCameras, List<IAMCamera> UsedCameras, uint TimeOut);
        private SearchStarted _searchCallback = null;
        /// <summary>
        /// Static, so a timeout passed to the three-argument constructor also changes
        /// defaultSearchTime and the timeout of every SearchForm created later.
        /// </summary>
        private static uint searchTime = 10000;
        /// <summary>
        /// Cleared when Load reuses the cached CamManager list; in non-search mode an automatic
        /// btSearch_Click (null sender) then returns without searching.
        /// </summary>
        private bool needSearch = true;
        private bool _useSearch = true;
        private string defLogin = "admin";
        private string defPass = "admin";
        /// <summary>
        /// Drives SearchProgress while a search runs; its Elapsed handler is attached in
        /// btSearch_Click and detached in SearchComplete, so exactly one subscription exists per
        /// search.
        /// </summary>
        private System.Timers.Timer SearchTimer = new System.Timers.Timer();
        private static Color selectedNodesColor = Color.FromArgb(103, 153, 203);
        private List<IAMCamera> camList = new List<IAMCamera>();
        /// <summary>
        /// Set while code changes check states, so BeforeCheck, AfterCheck and
        /// cbAllDevices_CheckedChanged skip their prompts and propagation and cannot recurse into
        /// each other.
        /// </summary>
        private bool programCheck;
        /// <summary>
        /// Set while SetAuthControl writes the text boxes, so LPChanged does not push those values
        /// back onto the devices.
        /// </summary>
        private bool programAuthSet;
        /// <summary>
        /// Captured in the constructor on the UI thread; worker threads use it to run
        /// SearchComplete on that thread.
        /// </summary>
        private SynchronizationContext syncContext;

        public static uint defaultSearchTime { get { return searchTime; } }
        /// <summary>
        /// Holds the search results while the form is open; OK replaces it with the checked devices
        /// and Cancel empties it, so callers read the outcome here.
        /// </summary>
        public List<IAMCamera> CamList 
        { 
            get 
            { 
                return camList; 
            }
            private set 
            { 
                camList = value; 
            }
        }
        /// <summary>
        /// Custom selection of top-level nodes only, in tree order; MouseDown maps a channel click
        /// to its parent. LPChanged, SetAuthControl, the Shift range and DrawNode all read it.
        /// </summary>
        private List<TreeNode> selectedNodes = new List<TreeNode>();
        /// <summary>
        /// Source of credentials for found devices that have none, and of the light highlight in
        /// DrawNode.
        /// </summary>
        public List<IAMCamera> UsedCameras { get; set; }
        public bool WithoutZenrorel { get; set; }
        public bool WithoutNVR { get; set; }
        /// <summary>
        /// Remembers whether the last Shift range grew upward, which decides whether the next Shift
        /// click anchors on the first or the last selected node.
        /// </summary>
        private bool isPreviousIncreaseUp;
        
        public SearchForm()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            InitializeComponent();
            this.Icon = Items.FormIcon;
            int minWorkerThreads;
            int maxWorkerThreads;
            int completionPortThreads;
            // Raises the pool's minimum worker count to 100, capped at the maximum, keeping the
            // current completion-port minimum. Example: min 8 and max 1023 becomes 100; min 8 and
            // max 50 becomes 50; a min of 100 or more is left alone.
            System.Threading.ThreadPool.GetMaxThreads(out maxWorkerThreads, out completionPortThreads);
            System.Threading.ThreadPool.GetMinThreads(out minWorkerThreads, out completionPortThreads);
            if (minWorkerThreads < 100)
                System.Threading.ThreadPool.SetMinThreads(Math.Min(100, maxWorkerThreads), completionPortThreads);
            // Read after InitializeComponent has created controls, by which point WinForms has
            // installed its context on this thread.
            syncContext = SynchronizationContext.Current;
           // Raises cbAuthForAllDevice_CheckedChanged, which calls LPChanged over an empty tree,
           // so only cbDefaultPassWord is affected at this point.
           cbAuthForAllDevice.Checked = true;
            // With SortColumns.None, top-level nodes compare equal, while channel nodes still sort
            // by channel number.
            tvDevices.TreeViewNodeSorter = new NodeSorter(SortColumns.None);
        }

        

        /// <summary>
        /// Chains to the default constructor first, then overrides the shared static timeout and
        /// picks the search mode.
        /// </summary>
        public SearchForm(uint timeOut, bool useSearch, SearchStarted searchCallBack)
            : this()
        {
            _useSearch = useSearch;
            searchTime = timeOut;
            _searchCallback=searchCallBack;
        }


        private void SearchForm_Load(object sender, EventArgs e)
        {
            // A non-empty cached result from an earlier search is shown at once instead of
            // starting a new search.
            if (CamManager.CamManager.LastFindedCamList.Count > 0)
            {
                if (CamList.Count > 0)
                {
                    // Disposes devices left from a previous showing, ignoring any failure, before
                    // the list is refilled.
                    foreach (var cam in CamList)
                    {
                        try
                        {
                            cam.Dispose();
                        }
                        catch { }
                    }
                    CamList.Clear();
                }
                foreach (Peldatro.Camera.IAMCamera c in CamManager.CamManager.LastFindedCamList)
                {
                    // Each entry is built with GetCopyForChannel for the device's own channel
                    // number.
                    CamList.Add(c.GetCopyForChannel(c.conString.channel));
                }
                needSearch = false;
                // Called directly, so the timer never starts and the tree is built synchronously
                // during Load.
                SearchComplete();
            }
            else
                btSearch_Click(null, null);
        }

        

        /// <summary>
        /// Always runs on the UI thread, either from Load or through syncContext.Send. It stops the
        /// progress timer, rebuilds the whole tree from CamList, checks eligible nodes and
        /// re-enables the controls. Any exception is published rather than thrown to the search
        /// thread.
        /// </summary>
        private void SearchComplete()
        {
            try
            {
                // Detaching before Stop makes sure the next btSearch_Click, which attaches again,
                // does not leave two handlers advancing the bar twice per tick.
                SearchTimer.Elapsed -= SearchTimer_Elapsed;
                SearchTimer.Stop();
                tvDevices.Nodes.Clear();
                // In CamManager search mode nothing shown here fills CamList, so the results are
                // copied from LastFindedCamList at this point.
                if (CamList.Count == 0 && _useSearch)
                {
                    foreach (Peldatro.Camera.IAMCamera c in CamManager.CamManager.LastFindedCamList)
                    {
                        CamList.Add(c.GetCopyForChannel(c.conString.channel));
                    }
                }
                TreeNode parentNode=null;
                IAMCamera parentCamera = null;
                int hiddenCount = 0;
                foreach (var curDevice in CamList)
                {
                    //ZenroRel and NVR filter
                    if ((curDevice.IsZenrorelGroup && WithoutZenrorel) ||
                        (NVRProvider.IsNVRModel(curDevice.CamModel) && WithoutNVR))
                    {
                        // Counted so the status line reports only the devices actually shown.
                        hiddenCount ++;
                        continue;
                    }

                    // Devices found without full credentials take them from the used camera with
                    // the same IP and port, if any.
                    if (string.IsNullOrEmpty(curDevice.conString.login) || string.IsNullOrEmpty(curDevice.conString.password))
                        if (UsedCameras != null && UsedCameras.Count > 0)
                        {
                            IAMCamera dev = UsedCameras.Find(d => d.conString.ip == curDevice.conString.ip && d.conString.port == curDevice.conString.port);
                            if (dev != null)
                            {
                                curDevice.conString.login = dev.conString.login;
                                curDevice.conString.password = dev.conString.password;
                            }
                        }
                    // A top node with the same IP, port and MAC means curDevice is another channel
                    // of that device. parentCamera is reset after each non-matching node, so after
                    // the loop a non-null value means a match was found.
                    foreach (TreeNode dn in tvDevices.Nodes)
                    {
                        parentCamera = dn.Tag as IAMCamera;
                        if ((parentCamera != null) && parentCamera.conString.ip == curDevice.conString.ip &&
                            parentCamera.conString.port == curDevice.conString.port &&
                            VideoSource.ToolsClass.CompareMac(parentCamera.MacAddress, curDevice.MacAddress))
                        {
                            parentNode = dn;
                            break;
                        }
                        parentCamera = null;
                    }
                    if (parentCamera != null)
                    {
                        // On the second channel of a device, the device's own entry is first
                        // re-added as a child, so every channel appears below the top node.
                        // Example: channels A then B give top node A with children A and B.
                        if (parentNode.Nodes.Count == 0)
                        {
                            AddNode(parentNode.Nodes, parentCamera, parentCamera.ChannelName);
                            parentNode.Expand();
                        }
                        AddNode(parentNode.Nodes, curDevice, curDevice.ChannelName);
                    }
                    else
                    {
                        // Top-level nodes show DeviceName; child nodes added above show
                        // ChannelName.
                        parentNode = AddNode(tvDevices.Nodes, curDevice, curDevice.DeviceName);
                        // An empty child with a null Tag is a placeholder that makes the node
                        // expandable; BeforeExpand or GetCheckedDevices later replaces it with
                        // real channels.
                        if (curDevice.type == VideoSource.CamType.Peldatro)
                            parentNode.Nodes.Add("");
                        // Expanding raises BeforeExpand, which tries to load the channels when
                        // credentials are already present.
                        if (curDevice.conString.password != "" || curDevice.conString.login != "")
                            parentNode.Expand();
                    }
                }
                // The first device starts as the selection, so the auth controls act on it when
                // "for all devices" is off.
                if (tvDevices.Nodes.Count > 0)
                    selectedNodes.Add(tvDevices.Nodes[0]);
                // Changing the check box raises cbAllDevices_CheckedChanged, which applies the
                // state to every eligible node and its children; an empty tree leaves it
                // unchecked.
                cbAllDevices.Checked = tvDevices.Nodes.Count>0;
                EnableButtons(true);
                this.Cursor = Cursors.Default;
                // Example: 12 devices in CamList with 3 filtered out shows 9.
                lSearchStatus.Text = Messages.SearchFinishSearchForm + (CamList.Count - hiddenCount).ToString();
                tvDevices.Focus();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Node text stays empty because tvDevices_DrawNode paints the columns itself; the tooltip
        /// carries the MAC and name. The node is checked only when requested, the device is not
        /// null and isRemoveCheckedNode reports it eligible. programCheck is raised so BeforeCheck
        /// does not show its warning and AfterCheck does not propagate.
        /// </summary>
        private TreeNode AddNode(TreeNodeCollection nodes, IAMCamera device, string deviceName, bool isChecked = true)
        {
            TreeNode node = nodes.Add("");
            node.Tag = device;
            node.ToolTipText = string.Format("({0}) {1}", VideoSource.ToolsClass.MacAddressToString(device.MacAddress, ":"), deviceName);
            programCheck = true;
            node.Checked = isChecked && device != null && isRemoveCheckedNode(node) == 0;
            programCheck = false;
            return node;
        }

        /// <summary>
        /// One flag drives all the controls; the progress bar is visible only while they are
        /// disabled, that is during a search.
        /// </summary>
        private void EnableButtons(bool enabled)
        {
            this.btSearch.Enabled = this.btOk.Enabled = this.tbLogin.Enabled = this.tbPassword.Enabled = this.cbDefaultPassWord.Enabled = this.cbAuthForAllDevice.Enabled = enabled;
            this.SearchProgress.Visible = !enabled;
            
        }
        /// <summary>
        /// Starts a new search: clears the tree and CamList, disables the controls and runs the
        /// progress timer. In non-search mode a real click (non-null sender) always proceeds, while
        /// the automatic call from Load proceeds only if needSearch is still true.
        /// </summary>
        private void btSearch_Click(object sender, EventArgs e)
        {
            if (!_useSearch)
            {
                if (sender != null) needSearch = true;
                if (!needSearch) return;
            }
            this.tvDevices.Nodes.Clear();
            CamList.Clear();
          
            this.SearchProgress.Value = 0;
            EnableButtons(false);
            // Twenty ticks of 5% fill the bar in the search time. Example: 10000 ms gives a 500 ms
            // interval and 20 × 5 = 100.
            SearchTimer.Interval = searchTime / 20;
            SearchTimer.Elapsed += SearchTimer_Elapsed;
            // Makes Elapsed run on the UI thread through the progress bar, so its Value can be set
            // safely from the handler.
            SearchTimer.SynchronizingObject = this.SearchProgress;
            SearchTimer.Start();
            if (_useSearch)
            {
                // The completion callback arrives on another thread; Send blocks that thread until
                // SearchComplete has finished on the UI thread.
                Peldatro.CamManager.CamManager.SearchAllCam(() =>
                        {
                            syncContext.Send(
                                x =>
                                {
                                    SearchComplete();
                                }, null);
                        }, searchTime, null, null, true);
            }
            else if (_searchCallback != null)
            {
                // The callback runs on a separate thread so the form stays responsive. It fills
                // camList directly, which SearchComplete then reads.
                System.Threading.Thread t = new Thread(() => 
                {
                    if (UsedCameras == null) UsedCameras = new List<IAMCamera>();
                    _searchCallback(camList, UsedCameras, searchTime);
                    syncContext.Send(
                        x =>
                        {
                            SearchComplete();
                        }, null);
                });
                t.Start();
            }
            lSearchStatus.Text = Messages.SearchStartSearchForm; 
        }

        /// <summary>
        /// Each tick adds 5 while the value is at most 95, so the bar stops exactly at 100: 95
        /// becomes 100, and 100 stays unchanged.
        /// </summary>
        private void SearchTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this.SearchProgress.Value <= 95)
                this.SearchProgress.Value += 5;
        }

        /// <summary>
        /// Runs on each edit of either text box and applies the pair to every top node when "for
        /// all devices" is checked, otherwise to the selected nodes. It then keeps
        /// cbDefaultPassWord in step with whether both boxes hold the defaults.
        /// </summary>
        private void LPChanged(object sender, EventArgs e)
        {
            if (programAuthSet) return;

            if (this.cbAuthForAllDevice.Checked)
            {
                foreach (TreeNode dn in tvDevices.Nodes)
                    SetAuthParameterToDevice(dn, this.tbLogin.Text, this.tbPassword.Text);
            }
            else if (selectedNodes.Count > 0)
            {
                foreach (TreeNode dn in selectedNodes)
                    SetAuthParameterToDevice(dn, this.tbLogin.Text, this.tbPassword.Text);
            }
            cbDefaultPassWord.Checked = tbLogin.Text == defLogin && tbPassword.Text == defPass;
        }

        /// <summary>
        /// An NVR gets a validated cloned connection string and its loaded channels are discarded:
        /// the first child goes back to a null-Tag placeholder and the rest are removed. The node
        /// is then collapsed and unchecked, so its channels must load again with the new
        /// credentials. Example: four channel children leave one placeholder. Other cameras get the
        /// credentials directly, and their children are updated recursively.
        /// </summary>
        private void SetAuthParameterToDevice(TreeNode deviceNode, string login, string password)
        {
            IAMNVR nvr = deviceNode.Tag as IAMNVR;
            if (nvr != null)
            {
                ConString connectionString = (ConString)((IAMCamera)nvr).conString.Clone();
                connectionString.login = login;
                connectionString.password = password;
                // The NVR's connection is reset only when AuthorizationParamValidate accepts the
                // new pair; otherwise it keeps the old one.
                if (((IAMCamera)nvr).AuthorizationParamValidate(connectionString))
                    nvr.ResetDeviceConString(connectionString);

                if (deviceNode.Nodes[0] != null && deviceNode.Nodes[0].Tag != null)
                {
                    deviceNode.Nodes[0].Tag = null;
                    if (deviceNode.Nodes.Count > 1)
                    {
                        // Removes from the end down to index 1, so the indexes still to be visited
                        // do not shift.
                        for (int i = deviceNode.Nodes.Count - 1; i > 0; i--)
                            deviceNode.Nodes.RemoveAt(i);
                    }
                }
                if (deviceNode.IsExpanded) deviceNode.Collapse();
                // programCheck keeps this uncheck from triggering propagation or the BeforeCheck
                // prompt.
                programCheck = true;
                deviceNode.Checked = false;
                programCheck = false;
                return;
            }
            IAMCamera cam = deviceNode.Tag as IAMCamera;
            if (cam != null)
            {
                cam.conString.login = login;
                cam.conString.password = password;
                if (deviceNode.Nodes.Count > 0)
                {
                    foreach (TreeNode subNode in deviceNode.Nodes)
                        SetAuthParameterToDevice(subNode, login, password);
                }
            }
        }

        
        /// <summary>
        /// The button's DialogResult closes the form; this handler fills CamList with the checked
        /// devices first. A failure in one B900Cam update is swallowed so the rest are still
        /// updated, and a failure of the whole step is published.
        /// </summary>
        private void btOk_Click(object sender, EventArgs e)
        {
            try
            {
                this.CamList = GetCheckedDevices();
                for (int i = 0; i < CamList.Count; i++)
                {
                    try
                    {
                        if (CamList[i] is b900Cam.B900Cam)
                            (CamList[i] as b900Cam.B900Cam).UpdateInterDeviceAfterSearching();                        
                    }
                    catch { }
                }
                

            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                return;
            }
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            // An empty CamList tells the caller that nothing was chosen.
            CamList.Clear();
        }

        private void cbAuthForAllDevice_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb != null && cb.Checked)
            {
                // Switching to "all devices" reapplies the current text to every node; either call
                // alone would apply both fields, since LPChanged reads both boxes.
                LPChanged(tbPassword, null);
                LPChanged(tbLogin, null);
            }
        }

        private void cbDefaultPassWord_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb == null)
                return;
            // Only checking fills the defaults, and those text changes go through LPChanged.
            // Unchecking leaves the boxes as they are.
            if (cb.Checked)
            {
                tbLogin.Text = defLogin;
                tbPassword.Text = defPass;
            }
        }

        /// <summary>
        /// Collects the result. A checked parent whose channels are not loaded yet loads them
        /// first. A parent with loaded channels contributes only its checked children, never
        /// itself. A childless parent contributes itself when checked. An NVR placeholder node that
        /// is still unloaded contributes nothing; any other unfilled placeholder parent contributes
        /// itself when checked.
        /// </summary>
        private List<IAMCamera> GetCheckedDevices()
        {
            List<IAMCamera> retList = new List<IAMCamera>();

            foreach (TreeNode dn in tvDevices.Nodes)
            {
                // A checked device whose only child is still a placeholder loads its channels
                // before collecting, so its channels can be returned.
                if (dn.Checked && dn.Nodes.Count > 0 && dn.Nodes[0].Tag == null)
                {
                    try
                    {
                        AddNvrChannelNodes(dn);
                    }
                    catch (ThreadAbortException) { break; }
                    catch (Exception ex)
                    {
                        IAMCamera camera = dn.Tag as IAMCamera;
                        if (camera != null)
                            ExceptionManager.Publish(new GetDeviceChannelsException(camera.conString, ex));
                        else
                            ExceptionManager.Publish(ex);
                        break;
                    }
                }

                if (dn.Nodes.Count > 0)
                {
                    // Once channels are loaded, the first child carries a device, and only checked
                    // children are taken.
                    if (dn.Nodes[0].Tag != null)
                        foreach (TreeNode ch in dn.Nodes)
                        {
                            if (ch.Checked)
                                retList.Add((IAMCamera)ch.Tag);
                        }
                    else if (dn.Checked && !(dn.Tag is IAMNVR))
                        retList.Add((IAMCamera)dn.Tag);
                 }
                else if (dn.Checked) 
                    retList.Add((IAMCamera)dn.Tag);
            }

            return retList;
        }

        /// <summary>
        /// Implements the custom multi-selection, since native selection is cancelled in
        /// BeforeSelect. Clicks outside the column area are ignored, and channel clicks act on
        /// their parent. Ctrl toggles a node, Shift extends a range and a plain click selects one
        /// node; the tree is then repainted and the auth fields refreshed.
        /// </summary>
        private void tvDevices_MouseDown(object sender, MouseEventArgs e)
        {
            var tree = (TreeView)sender;
            var node = tree.GetNodeAt(e.X, e.Y);
            if (node == null || !SensitivityBounds(node).Contains(e.X, e.Y)) return;
            if (node.Level == 1) node = node.Parent;
            if (ModifierKeys == Keys.Control) //CTRL
            {
                if (!selectedNodes.Contains(node))
                    selectedNodes.Add(node);
                else
                    selectedNodes.Remove(node);
            }
            else if (ModifierKeys == Keys.Shift && selectedNodes.Count > 0)//SHIFT
            {
                // Walks top nodes in order; whichever of the clicked node and the first selected
                // node comes first decides the direction. Example with A to E and [B] selected:
                // Shift-click D gives [B,C,D]; then Shift-click A gives [A,B] and sets the flag;
                // then Shift-click D anchors on the last node B, giving [B,C,D], and clears the
                // flag.
                var fNode = selectedNodes.First();
                var lNode = selectedNodes.Last();
                foreach (var nd in tvDevices.Nodes)
                {
                    if ((TreeNode)nd == node)
                    {
                        if (isPreviousIncreaseUp)
                        {
                            SelectNodes(node, lNode);
                            break;
                        }
                        SelectNodes(node, fNode);
                        isPreviousIncreaseUp = true;
                        break;
                    }
                    if ((TreeNode)nd == fNode)
                    {
                        if (isPreviousIncreaseUp)
                        {
                            SelectNodes(lNode, node);
                            isPreviousIncreaseUp = false;
                            break;
                        }
                        SelectNodes(fNode, node);
                        break;
                    }
                }
            }
            else
                SelectNodes(node, node);
            tvDevices.Invalidate();
            SetAuthControl();
        }

        /// <summary>
        /// Spans from x = 0 across the summed widths of the five grid columns at the node's row, so
        /// clicks right of the last column miss.
        /// </summary>
        private Rectangle SensitivityBounds(TreeNode node)
        {
            return new Rectangle(0, node.Bounds.Top, this.ColCheck.Width + this.ColName.Width+ this.ColIP.Width+ this.ColPort.Width+ this.ColModel.Width, node.Bounds.Height);
        }

        /// <summary>
        /// Shows the credentials shared by all selected nodes, or blanks both boxes when they
        /// differ. Example: two nodes with the same pair show that pair; a different pair on the
        /// second node blanks both. While login is still empty, the next node's pair is adopted
        /// instead of counting as a mismatch. programAuthSet is cleared in finally even if a write
        /// throws.
        /// </summary>
        private void SetAuthControl()
        {
            string login = "";
            string pass = "";
            if (selectedNodes.Count > 0)
            {
                this.tbLogin.Enabled = this.tbPassword.Enabled = this.cbAuthForAllDevice.Enabled = true;
                foreach (TreeNode node in selectedNodes)
                {
                    var cam = node.Tag as IAMCamera;
                    if (node != null)
                    {
                        if (login == "")
                        {
                            login = cam.conString.login;
                            pass = cam.conString.password;
                        }
                        else if (!(login == cam.conString.login && pass == cam.conString.password))
                        {
                            login = pass = "";
                            break;
                        }
                    }
                }
            }
            try
            {
                programAuthSet = true;
                this.tbLogin.Text = login;
                this.tbPassword.Text = pass;
                this.cbDefaultPassWord.Checked = this.tbLogin.Text == defLogin && this.tbPassword.Text == defPass;
            }
            finally
            {
                programAuthSet = false;
            }
        }

        /// <summary>
        /// Replaces the selection with the top nodes from fromNode through toNode in tree order,
        /// both included. Callers pass the earlier node as fromNode, and passing the same node
        /// twice selects just that node.
        /// </summary>
        private void SelectNodes(TreeNode fromNode, TreeNode toNode)
        {
            bool isSelect = false;
            List<TreeNode> nodes = new List<TreeNode>();
            foreach (TreeNode nd in tvDevices.Nodes)
            {
                if (nd == toNode)
                {
                    nodes.Add(nd);
                    isSelect = false;                    
                }
                else if (nd == fromNode)
                {
                    isSelect = true;                    
                    nodes.Add(nd);
                }
                else if (isSelect)                
                    nodes.Add(nd);                
            }
            selectedNodes = nodes;
        }

        /// <summary>
        /// Paints the row in place of the empty node text: background by state, then the name in
        /// ColName and, for top nodes, IP, port and model under the matching grid columns. Nodes
        /// without a device, such as placeholders, return before anything is painted.
        /// </summary>
        private void tvDevices_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            var tree = (TreeView)sender;
            var font = e.Node.NodeFont;
            if (font == null)
                font = tree.Font;

            var isSelect = selectedNodes.Contains(e.Node);
            var device = (IAMCamera)e.Node.Tag;
            if (device == null)
                return;
            // Highlights devices already in UsedCameras. Top-level Peldatro devices are skipped
            // because they are matched per channel.
            bool extUsed = UsedCameras != null &&
                          (device.type != VideoSource.CamType.Peldatro || e.Node.Level == 1) &&
                          UsedCameras.Any(c => c.conString.ip == device.conString.ip &&
                                c.conString.port == device.conString.port &&
                                c.conString.channel == device.conString.channel &&
                                ToolsClass.CompareMac(c.MacAddress, device.MacAddress));
            // Selected rows get the tree's background over a 10-pixel strip at the left edge of
            // the node's bounds.
            if (isSelect)
            {
                using (SolidBrush backBrush = new SolidBrush(tree.BackColor))
                    e.Graphics.FillRectangle(backBrush, new Rectangle(e.Node.Bounds.Left, e.Node.Bounds.Top, 10, e.Node.Bounds.Height));
            } 
            // Selection wins over the used-camera highlight, which wins over the plain tree
            // background.
            var backColor = isSelect
                           ? selectedNodesColor
                            : extUsed ? Color.FromArgb(215, 255, 255): tree.BackColor;
            using (SolidBrush backgroundBrush = new SolidBrush(backColor))
                e.Graphics.FillRectangle(backgroundBrush, FillBounds(e.Node));
            var foreColor= isSelect ? Color.White : tree.ForeColor;
            using (SolidBrush foreBrush = new SolidBrush(foreColor))
            {
                // Text starts 2 pixels into the name column, and each later column starts where
                // the previous one ends.
                int xPos = ColCheck.Width + 2;
                int width = ColName.Width;
                DrawNodeTextElement(e.Graphics, foreBrush, font, (e.Node.Level == 0) ? device.DeviceName : device.ChannelName, xPos, e.Node.Bounds.Top, width, e.Node.Bounds.Height);
                xPos += width;
                if (e.Node.Level == 0)
                {
                    width = ColIP.Width;
                    DrawNodeTextElement(e.Graphics, foreBrush, font, device.conString.ip, xPos, e.Node.Bounds.Top,
                        width, e.Node.Bounds.Height);
                    xPos += width;
                    width = ColPort.Width;
                    DrawNodeTextElement(e.Graphics, foreBrush, font, device.conString.port.ToString(), xPos, e.Node.Bounds.Top,
                        width, e.Node.Bounds.Height);
                    xPos += width;
                    width = ColModel.Width;
                    DrawNodeTextElement(e.Graphics, foreBrush, font, device.CamModel, xPos, e.Node.Bounds.Top,
                        width, e.Node.Bounds.Height);
                }
            }

        }

        /// <summary>
        /// Starts after the check column, so the checkbox area keeps the tree's own painting.
        /// </summary>
        private Rectangle FillBounds(TreeNode node)
        {
            return new Rectangle(ColCheck.Width, node.Bounds.Top, ColName.Width + this.ColIP.Width + this.ColPort.Width + this.ColModel.Width, node.Bounds.Height);
        }

        /// <summary>
        /// Drops characters from the end until the text fits maxWidth, with no ellipsis, then draws
        /// it 2 pixels in and centred vertically in maxHeight.
        /// </summary>
        private void DrawNodeTextElement(Graphics graphics, SolidBrush foreBrush, Font font, string text, float x, float y, int maxWidth, int maxHeight)
        {
            var resultText = text;
            while (graphics.MeasureString(resultText, font).Width > maxWidth)
            {
                resultText = resultText.Substring(0, resultText.Length - 1);
            }
            graphics.DrawString(resultText, font, foreBrush,
                x + 2,
                y + (maxHeight - graphics.MeasureString(resultText, font).Height) / 2);
        }
        
        /// <summary>
        /// Compares two nodes for the tree. Nodes without a device sort first, channel pairs always
        /// sort by channel number, and top nodes follow the chosen column. Descending reverses the
        /// result, but SortColumns.None returns 0 before that step.
        /// </summary>
        private class NodeSorter : IComparer
        {
            public SortColumns SortColumn { get; set; }

            public SortOrder SortOrder { get; set; }

            public NodeSorter(SortColumns sortColumn, SortOrder sortOrder = SortOrder.Ascending)
            {
                SortColumn = sortColumn;
                SortOrder = sortOrder;
            }

            public int Compare(object x, object y)
            {
                IAMCamera FirstCurr = null;
                IAMCamera SecondCurr = null;
                var TreeFirstCurr = x as TreeNode;
                if (TreeFirstCurr != null)
                    FirstCurr = TreeFirstCurr.Tag as IAMCamera;

                var TreeSecondCurr = y as TreeNode;
                if (TreeSecondCurr != null)
                    SecondCurr = TreeSecondCurr.Tag as IAMCamera;

                var result = 0;
                if (FirstCurr == null && SecondCurr != null)
                {
                    result = -1;
                }
                else if (FirstCurr != null && SecondCurr == null)
                {
                    result = 1;
                }
                else if (TreeFirstCurr.Level == 1 && TreeSecondCurr.Level == 1)
                {
                    result = (FirstCurr.conString.channel > SecondCurr.conString.channel) ? 1 :
                       (FirstCurr.conString.channel < SecondCurr.conString.channel) ? -1 : 0;
                }
                else
                {
                    switch (SortColumn)
                    {
                        case SortColumns.Name:
                            result = string.Compare(FirstCurr.DeviceName, SecondCurr.DeviceName);
                            break;
                        case SortColumns.IP:
                            result = IPCompare(FirstCurr.conString.ip, SecondCurr.conString.ip);
                            break;
                        case SortColumns.Port:
                            result = (FirstCurr.conString.port > SecondCurr.conString.port) ? 1 :
                                (FirstCurr.conString.port < SecondCurr.conString.port) ? -1 : 0;
                            break;
                        case SortColumns.Model:
                            result = string.Compare(FirstCurr.CamModel, SecondCurr.CamModel);
                            break;
                        default:
                            return 0;
                    }
                }
                if (SortOrder == SortOrder.Descending)
                    result *= -1;
                return result;
            }

            private int IPCompare(string ipx, string ipy)
            {
                var ip1 = IPAddress.Parse(ipx);
                byte[] bytes1 = ip1.GetAddressBytes();

                var ip2 = IPAddress.Parse(ipy);
                byte[] bytes2 = ip2.GetAddressBytes();

                for (int i = 0; i < bytes1.Length; i++)
                {
                    //-- Larger Number
                    if (bytes1[i] > bytes2[i])
                    {
                        return 1;
                    }
                    //-- Smaller Number
                    else if (bytes1[i] < bytes2[i])
                    {
                        return -1;
                    }
                    //-- Equals, So look at next one...
                    else
                    {
                        continue;
                    }
                }
                return 0; //--- Are Equal...
            }
        }
        
        /// <summary>
        /// None leaves top-level order unchanged; the other values pick the column NodeSorter
        /// compares.
        /// </summary>
        private enum SortColumns { None, Name, IP, Port, Model }

        /// <summary>
        /// The grid is used only as a column header. After its sort glyph changes, the first column
        /// with a glyph sets the sorter's column and order, and the tree is re-sorted. The
        /// selection is then rebuilt in the new tree order, so First and Last used by Shift match
        /// what is on screen.
        /// </summary>
        private void dgvHead_Sorted(object sender, EventArgs e)
        {
            var comparer = tvDevices.TreeViewNodeSorter as NodeSorter;
            if (ColName.HeaderCell.SortGlyphDirection != SortOrder.None)
            {
                comparer.SortColumn = SortColumns.Name;
                comparer.SortOrder = ColName.HeaderCell.SortGlyphDirection;
            }
            else if (this.ColIP.HeaderCell.SortGlyphDirection != SortOrder.None)
            {
                comparer.SortColumn = SortColumns.IP;
                comparer.SortOrder = ColIP.HeaderCell.SortGlyphDirection;
            }
            else if (this.ColPort.HeaderCell.SortGlyphDirection != SortOrder.None)
            {
                comparer.SortColumn = SortColumns.Port;
                comparer.SortOrder = ColPort.HeaderCell.SortGlyphDirection;
            }
            else if (this.ColModel.HeaderCell.SortGlyphDirection != SortOrder.None)
            {
                comparer.SortColumn = SortColumns.Model;
                comparer.SortOrder = ColModel.HeaderCell.SortGlyphDirection;
            }
            else
                comparer.SortColumn = SortColumns.None;
            tvDevices.Sort();
            if (selectedNodes.Count > 0)
            {
                var nodes = new List<TreeNode>();
                foreach (TreeNode nd in tvDevices.Nodes)
                {
                    if (selectedNodes.Contains(nd))
                    {
                        nodes.Add(nd);
                        // Stops early once every selected node has been found again.
                        if (nodes.Count == selectedNodes.Count) break;
                    }
                }
                selectedNodes = nodes;
            }
            tvDevices.Focus();
        }

        /// <summary>
        /// Loads channels lazily the first time a node with a single placeholder child is expanded.
        /// Expansion is cancelled if the placeholder is still empty afterwards, which is always the
        /// case for devices that are not NVRs. On failure it also cancels, publishes the error and
        /// asks the user for credentials.
        /// </summary>
        private void tvDevices_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {

            if (e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag == null)
            {
                try
                {
                    AddNvrChannelNodes(e.Node);
                    e.Cancel = e.Node.Nodes[0].Tag == null;
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    e.Cancel = true;
                    IAMCamera camera = e.Node.Tag as IAMCamera;
                    if (camera != null)
                        ExceptionManager.Publish(new GetDeviceChannelsException(camera.conString, ex, PublishVariants.WithException));
                    else
                        ExceptionManager.Publish(ex);
                    MessageBox.Show(Messages.Msg_LoginPasswordRequired, Messages.ChannelListDetermination, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            
        }

        /// <summary>
        /// Acts only on a device node whose one child is a placeholder. The NVR's own connection
        /// string must hold a login and password and it must report connected channels, or an
        /// ArgumentException is thrown. The first channel fills the placeholder and each later one
        /// becomes a new child with the parent's check state. Example: three channels give the
        /// placeholder channel 1 plus two added nodes.
        /// </summary>
        private void AddNvrChannelNodes(TreeNode deviceNode)
        {
            if (deviceNode.Nodes.Count == 1 && deviceNode.Nodes[0].Tag == null)
            {
                IAMNVR nvr = deviceNode.Tag as IAMNVR;
                if (nvr != null)
                {
                    ConString connectionString = (ConString)((IAMCamera)nvr).conString.Clone();
                    if (!string.IsNullOrEmpty(tbLogin.Text) && tbLogin.Text != ((IAMCamera)nvr).conString.login)
                    {
                        if (this.cbAuthForAllDevice.Checked || selectedNodes.Contains(deviceNode))
                            connectionString.login = tbLogin.Text;
                    }
                    if (!string.IsNullOrEmpty(tbPassword.Text) && tbPassword.Text != ((IAMCamera)nvr).conString.password)
                    {
                        if (this.cbAuthForAllDevice.Checked || selectedNodes.Contains(deviceNode))
                            connectionString.password = tbPassword.Text;
                    }

                    if (string.IsNullOrEmpty(((IAMCamera)nvr).conString.login))
                        throw new ArgumentException(string.Format(Messages.IsEmptyException, "Login"));
                    if (string.IsNullOrEmpty(((IAMCamera)nvr).conString.password))
                        throw new ArgumentException(string.Format(Messages.IsEmptyException, "Password"));
                    if (nvr.ConnectedChannels == null || nvr.ConnectedChannels.Count == 0)
                        throw new ArgumentException(string.Format(Messages.IsEmptyException, "ConnectedChannels"));
                    foreach (ChannelInfo channelInfo in nvr.ConnectedChannels)
                    {
                        IAMNVR channel = (IAMNVR)((IAMCamera)nvr).GetCopyForChannel((uint)channelInfo.SequenceNumber);
                        if (channel != null)
                        {                                
                            if (deviceNode.Nodes[0].Tag == null)
                            {
                                deviceNode.Nodes[0].Tag = channel;
                                deviceNode.Nodes[0].Checked = deviceNode.Checked;
                            }
                            else
                                AddNode(deviceNode.Nodes, channel, ((IAMCamera)channel).ChannelName, deviceNode.Checked);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 when the node may be checked, 1 for an NVR without connected channels
        /// (credentials needed) and 2 for another camera whose model is empty or "unknown". Nodes
        /// without a camera Tag return 0, and an exception while probing leaves the non-zero code.
        /// </summary>
        private int isRemoveCheckedNode(TreeNode node)
        {
            int result = 0;
            if (node.Tag is IAMCamera)
            {
                if (node.Tag is IAMNVR)
                {
                    result = 1;
                    try
                    {
                        IAMNVR nvr = (IAMNVR)node.Tag;
                        if (nvr.ConnectedChannels != null && nvr.ConnectedChannels.Count > 0)
                            result = 0;
                    }
                    catch { }
                }
                else
                {
                    result = 2;
                    try
                    {
                        IAMCamera cam = (IAMCamera)node.Tag;
                        if (!cam.IsCamModelEmpty && cam.CamModel != "unknown")
                            result = 0;
                    }
                    catch { }
                }
            }
            return result;
        }
        #region CameraList Events
        /// <summary>
        /// Keeps checks consistent: a top node pushes its state to children that carry a device,
        /// and a channel unchecks its parent or checks it once all siblings are checked.
        /// cbAllDevices then follows the top-level nodes. Example: unchecking one of three channels
        /// unchecks the parent and cbAllDevices.
        /// </summary>
        private void tvDevices_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (programCheck) return;
            // Raised for the whole handler so the check changes below do not re-enter it, and
            // cleared in finally even on failure.
            programCheck = true;
            try
            {
                if ((e.Node.Level == 0) && (e.Node.Nodes.Count > 0))
                {
                    foreach (TreeNode child in e.Node.Nodes)
                    {
                        if (child.Tag != null) child.Checked = e.Node.Checked;
                    }
                }
                else if (e.Node.Level == 1)
                {
                    if (!e.Node.Checked)
                        e.Node.Parent.Checked = false;
                    else
                    {
                        var isAllChecked = true;
                        foreach (TreeNode child in e.Node.Parent.Nodes)
                        {
                            if (!child.Checked)
                            {
                                isAllChecked = false;
                                break;
                            }
                        }
                        e.Node.Parent.Checked = isAllChecked;
                    }
                }
                if (!e.Node.Checked)
                    this.cbAllDevices.Checked = false;
                else
                {
                    var isAllChecked = true;
                    foreach (TreeNode nd in e.Node.TreeView.Nodes)
                    {
                        if (!nd.Checked)
                        {
                            isAllChecked = false;
                            break;
                        }
                    }
                    this.cbAllDevices.Checked = isAllChecked;
                }
            }
            finally
            {
                programCheck = false;
            }
            
        }

        /// <summary>
        /// Cancels the check change for ineligible nodes, in either direction, and warns with a
        /// message chosen by isRemoveCheckedNode's code. Changes made by code with programCheck set
        /// pass through unchecked.
        /// </summary>
        private void tvDevices_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (programCheck) return;
            programCheck = true;
            int removeFlag = isRemoveCheckedNode(e.Node);
            if (removeFlag != 0)
            {
                string addString = string.Empty;
                switch (removeFlag)
                {
                    case 1:
                        addString = Messages.Msg_CanNotCheckedBecauseLoginPasswordRequired;
                        break;
                    case 2:
                        addString = Messages.Msg_CanNotCheckedBecauseUnknownModel;
                        break;
                }
                if (addString != string.Empty)
                    MessageBox.Show(addString, Messages.AddingDeviceToList, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
            }
            programCheck = false;
        }

        /// <summary>
        /// Applies the box's state to each eligible top node and to all its children, including
        /// placeholders. programCheck suppresses AfterCheck, so children are set here directly, and
        /// ineligible nodes are skipped.
        /// </summary>
        private void cbAllDevices_CheckedChanged(object sender, EventArgs e)
        {
            if (programCheck) return;
            programCheck = true;
            try
            {
                var cb = (CheckBox)sender;
                foreach (TreeNode nd in tvDevices.Nodes)
                {
                    if (isRemoveCheckedNode(nd) == 0)
                    {
                        nd.Checked = cb.Checked;
                        if (nd.Nodes.Count > 0)
                        {
                            foreach (TreeNode child in nd.Nodes)
                            {
                                child.Checked = cb.Checked;
                            }
                        }
                    }
                }
            }
            finally
            {
                programCheck = false;
            }
        }

        private void tvDevices_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // Native selection is always refused; selection lives only in selectedNodes and is
            // painted by tvDevices_DrawNode.
            e.Cancel = true;
        }

        #endregion
    }
}
