/*
 * Collects login, password and either an IP address or a URL with HTTP and data ports, then
 * connects to the device on a BackgroundWorker and shows its model, MAC address, firmware and
 * channel checkboxes. Load copies ConectionString into the controls, the Connect button starts or
 * cancels the worker, and RunWorkerCompleted stores the result in Device, which OK then needs. The
 * initMode flag stops the change handlers while controls are filled in code. Any later edit clears
 * the connection result, which disables OK until the user connects again. Static counters limit
 * device creation attempts across every instance of the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Peldatro.ApplicationEnviroment;
using Peldatro.Camera;
using Peldatro.NVR;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using VisualComponents;

namespace Peldatro.CamSearch
{
	public partial class ConForm : Form
	{
		/// <summary>
		/// Allows at most this many create attempts in one 60-second window. The counters below are
		/// static, so all ConForm instances share the same limit.
		/// </summary>
		private const int maxCountAttemptCreateDevicePerMinute = 5;
		/// <summary>
		/// Read and updated only by dDoSPreventionMethod, which runs on the worker thread.
		/// </summary>
		private static int countAttemptCreateDevicePerMinute = 0;
		private static DateTime firstTimeAttemptCreateDevice;
		
		#region PROPERTIES

		/// <summary>
		/// Load reads this value to fill the controls. The worker then replaces it with the string
		/// built from the entered values, or sets it to null when the check fails or the user
		/// declines to continue.
		/// </summary>
		public VideoSource.ConString ConectionString { get; set; }
		/// <summary>
		/// Assigned only in RunWorkerCompleted, and it stays null until a connection succeeds.
		/// </summary>
		public IAMCamera Device {get; private set; }

        /// <summary>
        /// Builds one device copy for each checked channel checkbox, using the 0-based channel
        /// number stored in the checkbox Tag. For example, with channels 0 and 2 checked it returns
        /// two copies, one for 0 and one for 2. It returns Device itself when the list has no
        /// checked boxes, and an empty list when Device is null.
        /// </summary>
        public List<IAMCamera> DevicesByChannels
        {
            get
            {
                List<IAMCamera> devices = new List<IAMCamera>();

                if (Device != null)
                {
                    lock (channelListFLP.Controls)
                        foreach (Control control in channelListFLP.Controls)
                            try
                            {
                                // A control whose Tag conversion or copy throws is skipped, and
                                // the other checked channels are still added.
                                var channelCheckBox = control as CheckBox;

                                if (channelCheckBox != null && channelCheckBox.CheckState == CheckState.Checked)
                                    devices.Add(Device.GetCopyForChannel(Convert.ToUInt32(channelCheckBox.Tag)));
                            }
                            catch { }

                    if (devices.Count == 0)
                        devices.Add(Device);
                }

                return devices;
            }
        }

        /// <summary>
        /// Set to true in the constructor. When it is false, updateChannelList hides the channel
        /// group and leaves the list empty, so DevicesByChannels returns only Device.
        /// </summary>
        public bool ChannelSelectionEnabled { get; set; }
        /// <summary>
        /// When set, this callback is used instead of checkAndCreateConnectionString, and the
        /// message it returns is shown in place of the built-in reachability dialogs.
        /// </summary>
        public CheckConnectionString CheckConnectionStringCallback { get; set; }
        /// <summary>
        /// When set, this callback is used instead of IPRangeSearcher.CreateDevice. It gets the
        /// same connection string and token.
        /// </summary>
        public CreateDevice CreateDeviceCallback { get; set; }
		/// <summary>
		/// When true, a created device whose model NVRProvider reports as an NVR is disposed and
		/// dropped.
		/// </summary>
		public bool WithoutNVRGroup { get; set; }
		/// <summary>
		/// When true, a created device whose IsZenrorelGroup is true is disposed and dropped.
		/// </summary>
		public bool WithoutZenrorelGroup { get; set; }
    
		#endregion

		#region METHODS

        /// <summary>
        /// An empty text in the returned message means there is nothing to report. The Question
        /// flag makes the dialog offer OK and Cancel.
        /// </summary>
        public delegate UserMessage CheckConnectionString(ConString conString, CancellationTokenSource connectTokenSource = null);
        public delegate IAMCamera CreateDevice(ConString conString, CancellationTokenSource connectTokenSource = null);

		public ConForm()
		{
			// Must run first, because the lines below use the controls it creates.
			InitializeComponent();

            ChannelSelectionEnabled = true;

            // An emptied port box is refilled with its minimum in controlNUD_TextChanged.
            httpPortNUD.TextChanged += controlNUD_TextChanged;
            dataPortNUD.TextChanged += controlNUD_TextChanged;
            
			// инициализация фоновой задачи
            connectBackgroundWorker = new BackgroundWorker();
            // Required so that the CancelAsync calls in connectButton_Click and ConForm_FormClosed
            // do not throw InvalidOperationException.
            connectBackgroundWorker.WorkerSupportsCancellation = true;
            connectBackgroundWorker.DoWork += connectBackgroundWorker_DoWork;
            connectBackgroundWorker.RunWorkerCompleted += connectBackgroundWorker_RunWorkerCompleted;

            connectButton.Text = Messages.ConnectButtonStateOne;

            // инициализация подсказок
            toolTip = new ToolTip();
            toolTip.IsBalloon = true;
            // The same tooltip is set on the panel, the label and the box, so hovering anywhere in
            // that row shows it.
            toolTip.SetToolTip(dataPortPanel, Messages.DataPortToolTip);
            toolTip.SetToolTip(dataPortLabel, Messages.DataPortToolTip);
            toolTip.SetToolTip(dataPortNUD, Messages.DataPortToolTip);

			Icon = OEMResources.Items.FormIcon;
		}

		/// <summary>
		/// Chains to the default constructor so the worker and the tooltip are set up. The string
		/// is only stored here and is applied to the controls in ConForm_Load.
		/// </summary>
		public ConForm(VideoSource.ConString conString) : this()
        {
            ConectionString = conString;
		}

        private void setAddressControlsVisible(bool useURL)
        {
            // Layout is suspended so the flow panel reflows only once after both panels change
            // visibility.
            connectionSettingsFLP.SuspendLayout();
			ipAddressPanel.Visible = !useURL;
			urlPanel.Visible = useURL;
            connectionSettingsFLP.ResumeLayout(true);
        }

		/// <summary>
		/// Connect needs a login, a password, an address and an HTTP port above 0. The address is a
		/// non-empty URL in URL mode, or IP text other than "...", which Load uses for an unfilled
		/// address. OK also needs a device and the status label showing the success message. Every
		/// edit clears that label, so OK stays disabled until the next successful connect.
		/// </summary>
		private void setControlsEnabled()
		{
			bool address = useUrlCheckBox.Checked ? urlTextBox.Text.IsNotNullOrEmpty() : ipAddressTextBox.Text != "...";
			connectButton.Enabled = loginTextBox.Text.IsNotNullOrEmpty() && passwordTextBox.Text.IsNotNullOrEmpty() && address && httpPortNUD.Value > 0;
            
			okButton.Enabled = connectButton.Enabled && сonnectMessageLabel.Text == Messages.ConnectToDevicePerformed && Device != null;
		}
        
        /// <summary>
        /// Passing null clears the three description fields and, through updateChannelList, hides
        /// and empties the channel list.
        /// </summary>
        private void setDescriptionDevice(IAMCamera value = null)
		{
			if (value != null)
			{
				modelTextBox.Text = value.CamModel;
				macAddressTextBox.Text = ToolsClass.MacAddressToString(value.MacAddress);
				firmwareVersionTextBox.Text = value.FirmwareVersion != null ? value.FirmwareVersion.String : string.Empty;
            }
            else
            {
                modelTextBox.Text = String.Empty;
				macAddressTextBox.Text = String.Empty;
				firmwareVersionTextBox.Text = String.Empty;
            }

           updateChannelList(value);

		}

        private void updateChannelList(IAMCamera value = null)
        {
            // The group is first made visible only when there is a device and channel selection is
            // allowed. The finally block below may hide it again.
            channelListGroupBox.Visible = value != null && ChannelSelectionEnabled;

            // Every new channel box starts checked, so the "all" box is reset to Checked to match.
            allChannelCheckBox.CheckState = CheckState.Checked;

            lock (channelListFLP.Controls)
                channelListFLP.Controls.Clear();

            // Returning here leaves the list empty, so DevicesByChannels falls back to Device.
            if (!channelListGroupBox.Visible)
                return;

            List<int> channels = new List<int>();
            
            try
            {
                // источник сам отвечает за формирование списка каналов, именно, перебирает либо их общее количество, если это источник видео c одного устройства, например, видеосервер, видеокодер или NVR без подключенных каналов, либо перебирает и фильтрует список подключенных каналов в случае некоторых NVR

                if (value is IAMNVR)
                {
#pragma warning disable

                    // NVR channels come from the SequenceNumber of each ConnectedChannels entry.
                    // An exception while listing keeps the numbers read so far. Other devices get
                    // channels 0 to ChannelNum-1.
                    try
                    {
                        foreach (ChannelInfo connectedChannel in (value as IAMNVR).ConnectedChannels)
                            channels.Add(connectedChannel.SequenceNumber);
                    }
                    catch { }

#pragma warning restore
                }
                else
                    for (int ch = 0; ch < value.ChannelNum; ch++)
                        channels.Add(ch); // у видеокодера могут быть подключены несколько камер
            }
            finally
            {
                // фиктивным NVR каналы должны не учитываться
                channelListGroupBox.Visible = channels.Count > 1;
            }

            // The number of columns grows with the channel count: more than 6 channels gives 3
            // columns, 4 to 6 gives 2, and 3 or fewer gives 1. For example, 8 channels produce 3
            // columns, each box (allChannelCheckBox.Width - 30) / 3 wide.
            int columnsCount = channels.Count > 6 ? 3 : channels.Count > 3 ? 2 : 1;

            for (int ch = 0; ch < channels.Count; ch++)
            {
                CheckBox channelCheckBox = new CheckBox();
                channelCheckBox.AutoSize = false;
                channelCheckBox.Checked = true;
                channelCheckBox.Name = String.Format("channel{0}CheckBox", ch);
                channelCheckBox.UseVisualStyleBackColor = true;
                channelCheckBox.Size = new Size((allChannelCheckBox.Width - 30) / columnsCount, allChannelCheckBox.Height);
                channelCheckBox.TextAlign = ContentAlignment.MiddleCenter;
                // The text shows a 1-based number, while Tag keeps the 0-based value that
                // DevicesByChannels passes to GetCopyForChannel. Channel 0 is displayed as "1".
                channelCheckBox.Text = (channels[ch] + 1).ToString();
                channelCheckBox.Tag = channels[ch];

                // Each box reports to channelNCheckBox_CheckedChanged, which keeps the tri-state
                // "all" box in step with the list.
                channelCheckBox.CheckedChanged += channelNCheckBox_CheckedChanged;

                lock (channelListFLP.Controls)
                    channelListFLP.Controls.Add(channelCheckBox);
            }
        }

        /// <summary>
        /// Builds a UrlConString in URL mode, otherwise a plain ConString holding the IP. A data
        /// port of 0 means the HTTP port is reused, so HTTP 80 with data 0 gives port 80. Any
        /// conversion failure returns null, including 65536, which the port boxes accept but
        /// ToUInt16 cannot hold.
        /// </summary>
        private VideoSource.ConString createConnectionString()
        {
            ConString value = null;

            try
            {
                value = useUrlCheckBox.Checked ?
                        new UrlConString { Url = urlTextBox.Text } :
                        new ConString { ip = ipAddressTextBox.Text };

                value.login = loginTextBox.Text;
                value.password = passwordTextBox.Text;
                value.HttpPort = Convert.ToUInt16(httpPortNUD.Value);
                value.port = dataPortNUD.Value == 0 ? Convert.ToUInt16(httpPortNUD.Value) : Convert.ToUInt16(dataPortNUD.Value);
            }
            catch { value = null; }

            return value;
        }

        /// <summary>
        /// Checks the host first, then the HTTP port, then the data port if it is above 0,
        /// collecting the names of failing fields into a comma-separated list. A host failure
        /// offers OK to continue anyway. A port-only failure shows OK alone and returns null.
        /// Cancelling the token also returns null.
        /// </summary>
        private VideoSource.ConString checkAndCreateConnectionString(CancellationTokenSource disposeTokenSource = null)
        {
            // проверка корректности введенных сетевых параметров
            bool checkHost = false;
            bool checkPort = false;
            string incorrectlyParams = String.Empty;
            string url_ip = String.Empty;
            // The default timeout is 5000 ms, used for URLs and for IP addresses outside the two
            // prefixes below.
            int timeOutMs = 5000;

            if (useUrlCheckBox.Checked)
            {
                try
                {
                    checkHost = ConString.IsHostAccessible(urlTextBox.Text, timeOutMs); url_ip = urlTextBox.Text;
                }
                catch { }
                finally
                {
                    if (!checkHost)
                        incorrectlyParams += Messages.Url + ", ";
                }
            }
            else
            {
                try
                {
                    // Parse throws on malformed text, which skips the reachability test, leaves
                    // checkHost false and reports the IP.
                    IPAddress.Parse(ipAddressTextBox.Text);
                    timeOutMs = (ipAddressTextBox.Text.IndexOf("192.168.") == 0 || ipAddressTextBox.Text.IndexOf("172.16.") == 0 ? 1000 : 5000);//1сек для локальной сети
                    checkHost = ConString.IsHostAccessible(ipAddressTextBox.Text, timeOutMs);
                    url_ip = ipAddressTextBox.Text;
                }
                catch { }
                finally
                {
                    if (!checkHost)
                        incorrectlyParams += Messages.IP + ", ";
                }
            }

            if (checkHost) // если не проходит по хосту, то проверять по порту бессмысленно
            {
                if (disposeTokenSource == null || !disposeTokenSource.IsCancellationRequested)
                {
                    try
                    {
                        UInt16 httpPort = Convert.ToUInt16(httpPortNUD.Value);
                        // checkPort is reused for the data port. Each finally block reports only
                        // the port it just tested.
                        checkPort = ConString.IsHostAndPortAccessible(url_ip, httpPort, timeOutMs);
                    }
                    catch { }
                    finally
                    {
                        if (!checkPort)
                            incorrectlyParams += Messages.HttpPort + ", ";
                    }

                    if (dataPortNUD.Value > 0) // порт данных можно оставить пустым, так как он является альтернативным
                    {
                        try
                        {
                            UInt16 dataPort = Convert.ToUInt16(dataPortNUD.Value);
                            checkPort = ConString.IsHostAndPortAccessible(url_ip, dataPort, timeOutMs);
                        }
                        catch { }
                        finally
                        {
                          if (!checkPort)
                              incorrectlyParams += Messages.DataPort + ", ";
                        }
                    }
                }
            }

            if (disposeTokenSource != null && disposeTokenSource.IsCancellationRequested)
                return null;

            if (incorrectlyParams != String.Empty)
            {
                DialogResult dr = DialogResult.Cancel;
                MessageBoxButtons mbox = MessageBoxButtons.OK;

                // Removes the trailing ", ". For example, "IP, " becomes "IP".
                incorrectlyParams = incorrectlyParams.Remove(incorrectlyParams.Length - 2);
                string message = String.Format(Messages.EnteredIncorrectlyParams, incorrectlyParams);

                // Only a host failure lets the user choose to continue. With OK alone, the test
                // below always returns null.
                if (!checkHost)
                {
                    mbox = MessageBoxButtons.OKCancel;
                    message += Messages.QuestionContinueChecking;
                }

                if (InvokeRequired) // the current thread is not the one that created the control
                    Invoke(new Action(() => dr = MessageBox.Show(this, message, Messages.Warning, mbox, MessageBoxIcon.Warning)));
                else
                    dr = MessageBox.Show(this, message, Messages.Warning, mbox, MessageBoxIcon.Warning);

                if (dr != DialogResult.OK || mbox == MessageBoxButtons.OK)
                    return null;
            }

            return createConnectionString();
        }

		#region BACKGROUND WORK
        
        private BackgroundWorker connectBackgroundWorker;
        private CancellationTokenSource connectTokenSource;
        
		/// <summary>
		/// After the limit is reached, waits out the rest of the 60 seconds counted from the first
		/// attempt, then starts a new window. For example, if the first attempt was at 0 s and the
		/// sixth comes at 20 s, it sleeps 40000 ms. A negative remainder means the minute is over,
		/// so there is no wait. The sleep cannot be cancelled.
		/// </summary>
		private void dDoSPreventionMethod()
        {
            // при принудительном создании устройства пользователем отправляется не более максимального количества запросов в минуту, в случае превышения поток ожидает окончания минуты
            if (countAttemptCreateDevicePerMinute >= maxCountAttemptCreateDevicePerMinute)
            {
                int msecForWait = Convert.ToInt32(60 * 1000 - (DateTime.Now - firstTimeAttemptCreateDevice).TotalMilliseconds);

                if (msecForWait > 0)
                    Thread.Sleep(msecForWait);

                countAttemptCreateDevicePerMinute = 0;
            }

            if (countAttemptCreateDevicePerMinute == 0)
                firstTimeAttemptCreateDevice = DateTime.Now;

            countAttemptCreateDevicePerMinute++;
        }

        /// <summary>
        /// True while ConForm_Load or the default-settings handler fill controls, so the change
        /// handlers return early instead of clearing the result and unticking the default-settings
        /// box.
        /// </summary>
        private bool initMode;

        /// <summary>
        /// Runs on the worker thread. The culture is set so that Messages resolves in the
        /// application culture. UI changes are marshalled to the form, while the slow checks and
        /// device creation stay off the UI thread.
        /// </summary>
        private void connectBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;

            // BeginInvoke needs a window handle, so the UI lock-out is skipped if the form has no
            // handle yet.
            if (IsHandleCreated)
                BeginInvoke(new Action(() =>
                    {
                        connectionSettingsFLP.Enabled = false;
                        descriptionFLP.Enabled = false;
                        Cursor = Cursors.WaitCursor;

                        сonnectMessageLabel.Text = Messages.ConnectToDeviceTrying;
                        сonnectMessageLabel.ForeColor = Color.Blue;
                        Application.DoEvents();
                    }));

            dDoSPreventionMethod();

            if (connectTokenSource == null || !connectTokenSource.IsCancellationRequested)
            {
                if (CheckConnectionStringCallback == null)
                    ConectionString = checkAndCreateConnectionString(connectTokenSource);
                else
                {
                    ConectionString = createConnectionString();

                    UserMessage message = CheckConnectionStringCallback(ConectionString, connectTokenSource);

                    // If no form handle exists, no dialog is shown and dr stays Cancel, so any
                    // non-empty message drops the connection string. With a Question message,
                    // choosing OK keeps it.
                    if (message.text != String.Empty)
                    {
                        Action action = null;

                        DialogResult dr = DialogResult.Cancel;
                        MessageBoxButtons mbox = MessageBoxButtons.OK;

                        if ((message.messageType & UserMessageType.Question) == UserMessageType.Question == true)
                            mbox = MessageBoxButtons.OKCancel;

                        if (IsHandleCreated)
                        {
                            if (action == null)
                                    action = () => dr = MessageBox.Show(this, message.text, Messages.Warning, mbox, MessageBoxIcon.Warning);

                            Invoke(action);
                        }

                        if (dr != DialogResult.OK || mbox == MessageBoxButtons.OK)
                            ConectionString = null;
                    }
                }

                if (ConectionString != null)
                {
                    IAMCamera device = CreateDeviceCallback == null ? IPRangeSearcher.CreateDevice(ConectionString, connectTokenSource) : CreateDeviceCallback(ConectionString, connectTokenSource);
                    
                    try
                    {
                        // An exception thrown by these checks is swallowed and leaves device as it
                        // was.
                        if (device != null && (device.IsZenrorelGroup && WithoutZenrorelGroup || NVRProvider.IsNVRModel(device.CamModel) && WithoutNVRGroup))
                        {
                            device.Dispose();
                            device = null;
                        }
                    }
                    catch { }

                    e.Result = device;
                }
            }

            BackgroundWorker worker = sender as BackgroundWorker;
            
            // Copies the pending cancel into e.Cancel, so RunWorkerCompleted sees Cancelled and
            // ignores any device created in this run.
            e.Cancel = worker.CancellationPending;

            worker = null;
        }

        /// <summary>
        /// Runs on the UI thread. Controls are always re-enabled first, then exactly one branch
        /// sets the status.
        /// </summary>
        private void connectBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // запуск ответной операции

            connectionSettingsFLP.Enabled = true;
            descriptionFLP.Enabled = true;

            connectButton.Text = Messages.ConnectButtonStateOne;
            connectButton.Enabled = true;

            Cursor = Cursors.Default;

            // Cancelled is checked before Result is read, because reading Result after a cancelled
            // run throws InvalidOperationException.
            if (e.Cancelled)
            {
                сonnectMessageLabel.Text = Messages.ConnectToDeviceCanceled;
                сonnectMessageLabel.ForeColor = Color.Red;
            }
            else if (e.Error != null)
            {
                сonnectMessageLabel.Text = Messages.ConnectToDeviceFailed;
                сonnectMessageLabel.ForeColor = Color.Red;
                ExceptionManager.Publish(e.Error);
            }
            else
            {
                // Device is overwritten even with null, so a failed reconnect clears the previous
                // device.
                Device = e.Result as IAMCamera;

                try
                {
                    if (Device != null)
                    {
                        сonnectMessageLabel.Text = Messages.ConnectToDevicePerformed;
                        сonnectMessageLabel.ForeColor = Color.Blue;
                        setDescriptionDevice(Device);
                        // Runs after the label shows the success message, which is what lets
                        // setControlsEnabled enable OK.
                        setControlsEnabled();
                    }
                    else
                    {
                        сonnectMessageLabel.Text = Messages.ConnectToDeviceUnsuccessful;
                        сonnectMessageLabel.ForeColor = Color.Red;
                    }
                }
                catch(Exception ex)
                {
                    сonnectMessageLabel.Text = Messages.ConnectToDeviceUnsuccessful;
                    сonnectMessageLabel.ForeColor = Color.Red;
                    ExceptionManager.Publish(ex);
                }
            }
        }

		#endregion

		#region EVENT METHODS

		/// <summary>
		/// Without a stored connection string, the form starts with address "...", data port 0,
		/// HTTP port 80 and both buttons disabled.
		/// </summary>
		private void ConForm_Load(object sender, EventArgs e)
		{
			initMode = true;

            if (ConectionString != null)
			{
				ipAddressTextBox.Text = ConectionString.ip;
				dataPortNUD.Value = ConectionString.port;
                httpPortNUD.Value = ConectionString.HttpPort;
				loginTextBox.Text = ConectionString.login;
				passwordTextBox.Text = ConectionString.password;
                
				// Setting this raises CheckedChanged, which returns because initMode is set.
				// Address visibility is applied once, below.
				useUrlCheckBox.Checked = ConectionString is UrlConString;
                
				urlTextBox.Text = useUrlCheckBox.Checked ? (ConectionString as UrlConString).Url : String.Empty;
                
				setControlsEnabled();
			}
			else
			{
				ipAddressTextBox.Text = "...";
				dataPortNUD.Value = 0;
				httpPortNUD.Value = 80;
				loginTextBox.Text = String.Empty;
				passwordTextBox.Text = String.Empty;
				useUrlCheckBox.Checked = false;
                urlTextBox.Text = String.Empty;
				connectButton.Enabled = false;
				okButton.Enabled = false;
			}

			setAddressControlsVisible(useUrlCheckBox.Checked);

			loginTextBox.Select();
			initMode = false;
		}
        
		/// <summary>
		/// Cancels both the worker and the token. The worker may still finish its current step
		/// after the form has closed.
		/// </summary>
		private void ConForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			connectBackgroundWorker.CancelAsync();
            
			if (connectTokenSource != null)
				connectTokenSource.Cancel();
		}

		/// <summary>
		/// Switching between IP and URL invalidates any earlier connection. The description and
		/// status are cleared, and OK is disabled through setControlsEnabled.
		/// </summary>
		private void useUrlCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (initMode)
				return;

			setAddressControlsVisible(useUrlCheckBox.Checked);
			setDescriptionDevice();
			сonnectMessageLabel.Text = String.Empty;
			setControlsEnabled();
            defaultSettingsCheckBox.Checked = false;
		}

		private void defaultSettingsCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (!defaultSettingsCheckBox.Checked)
				return;

            initMode = true;
			loginTextBox.Text = "admin";
			passwordTextBox.Text = "admin";
            useUrlCheckBox.Checked = false;
            urlTextBox.Text = String.Empty;
			ipAddressTextBox.Text = "0.0.0.0";
			dataPortNUD.Value = 0;
			httpPortNUD.Value = 80;
			connectButton.Enabled = false;
			okButton.Enabled = false;
            
			setAddressControlsVisible(useUrlCheckBox.Checked);
			setDescriptionDevice(null);
			сonnectMessageLabel.Text = String.Empty;
			setControlsEnabled();
			initMode = false;
		}

		/// <summary>
		/// Any edit invalidates the connection result. Unticking the default box raises its
		/// handler, which returns at once because the box is unchecked.
		/// </summary>
		private void control_Changed(object sender, EventArgs e)
		{
            if (initMode)
                return;

            setDescriptionDevice(null);
            сonnectMessageLabel.Text = String.Empty;
			setControlsEnabled();
            defaultSettingsCheckBox.Checked = false;
		}
        
        /// <summary>
        /// Typing in a port box changes its text before its Value, so the result is cleared on the
        /// key press as well.
        /// </summary>
        private void controlNUD_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (initMode)
                return;

            setDescriptionDevice(null);
			сonnectMessageLabel.Text = String.Empty;
			setControlsEnabled();
            defaultSettingsCheckBox.Checked = false;
        }

        /// <summary>
        /// An emptied port box is refilled with its Minimum, so Value always has a number to read.
        /// </summary>
        private void controlNUD_TextChanged(object sender, EventArgs e)
        {
            if (initMode)
                return;

            NumericUpDown numericUpDown = sender as NumericUpDown;

            if (numericUpDown.Text == string.Empty)
                numericUpDown.Text = numericUpDown.Minimum.ToString();
        }

        private void allChannelCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (initMode)
                return;

            CheckBox allChannelCheckBox = sender as CheckBox;

            if (allChannelCheckBox == null)
                return;

            // While Tag is true, channelNCheckBox_CheckedChanged ignores the Checked changes made
            // in this loop.
            channelListFLP.Tag = true; // пресекает обработку событий отдельных каналов

            lock (channelListFLP.Controls)
                foreach (Control control in channelListFLP.Controls)
                {
                    CheckBox channelCheckBox = control as CheckBox;

                    // The Indeterminate state leaves the individual boxes unchanged.
                    if (channelCheckBox != null && allChannelCheckBox.CheckState != CheckState.Indeterminate)
                        channelCheckBox.Checked = allChannelCheckBox.Checked;
                }

            channelListFLP.Tag = false;
        }

        /// <summary>
        /// Recomputes the "all" box: all checked gives Checked, none checked gives Unchecked, and a
        /// mix gives Indeterminate. The scan stops once both kinds have been seen.
        /// </summary>
        private void channelNCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (initMode)
                return;
            
            CheckBox channelNCheckBox = sender as CheckBox;

            if (channelNCheckBox == null || channelListFLP.Tag is bool && (bool)channelListFLP.Tag)
                return;
            
            #region построение кружков
            
            bool existChecked = false;
            bool existUnchecked = false;
            
            lock (channelListFLP.Controls)
            {
                foreach (Control control in channelListFLP.Controls)
                {
                    CheckBox channelCheckBox = control as CheckBox;

                    if (channelCheckBox != null)
                    {
                        if (channelCheckBox.Checked)
                            existChecked = true;
                        else
                            existUnchecked = true;
                    }

                    if (existChecked && existUnchecked)
                        break;
                }
            }
            
            CheckState checkState = CheckState.Indeterminate;
                
            if (existChecked && !existUnchecked)
                checkState = CheckState.Checked;
            else if (!existChecked && existUnchecked)
                checkState = CheckState.Unchecked;
            
            // This can raise allChannelCheckBox_CheckedChanged, which only copies Checked or
            // Unchecked onto boxes that already agree with it.
            allChannelCheckBox.CheckState = checkState;
            
            #endregion
        }

        #region КНОПКИ

		/// <summary>
		/// The same button starts and stops. Each run gets a fresh token. A stop disables the
		/// button until RunWorkerCompleted enables it again.
		/// </summary>
		private void connectButton_Click(object sender, EventArgs e)
		{
            if (!connectBackgroundWorker.IsBusy)
            {
			    connectButton.Text = Messages.ConnectButtonStateTwo;
                connectTokenSource = new CancellationTokenSource();
                connectBackgroundWorker.RunWorkerAsync();
            }
            else
            {
                connectBackgroundWorker.CancelAsync();
                connectTokenSource.Cancel();
                
                connectButton.Text = Messages.ConnectButtonStateOne;
	            connectButton.Enabled = false;
            }
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// Checked is false only in the Unchecked state, and Indeterminate counts as checked,
			// so OK is refused only when no channel is selected.
			if (!allChannelCheckBox.Checked)
			{
				MessageBox.Show(this, Messages.NoChannelSelected, Messages.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			// Setting DialogResult closes the form when it is shown as a dialog.
			DialogResult = DialogResult.OK;
		}

		#endregion

		#region DISPOSE

		/// <summary>
		/// The IsDisposed guard makes repeated calls do nothing. Detaching the handlers means a run
		/// that finishes later does not call back into this form. Device is cleared but not
		/// disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
            if (IsDisposed)
                return;
            
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }

                if (connectBackgroundWorker != null)
                {
                    connectBackgroundWorker.DoWork -= connectBackgroundWorker_DoWork;
                    connectBackgroundWorker.RunWorkerCompleted -= connectBackgroundWorker_RunWorkerCompleted;
                }

                ConectionString = null;
                Device = null;
            }

            base.Dispose(disposing);
		}

		#endregion

		#endregion

		#endregion
	}
}
