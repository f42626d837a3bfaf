/*
 * A modal dialog for editing a camera's video encoder, audio, system video format and
 * stream-display settings, plus a hosted washer options page. The constructor stores the option
 * objects and widens some control ranges by model. Load picks which video option set to edit, the
 * main one or its alternate stream, and calls LoadFormOptions to fill the controls while
 * isFormInitMode keeps the change handlers from reacting. Later user edits go through the
 * ValueChanged and SelectedIndexChanged handlers, which write straight into the current option
 * object and set the change flags. The LAN, WAN and Default buttons set control values and reach
 * the options through those same handlers. OK copies every control value back, encodes the
 * bit-flow type, decides whether a reboot is needed and closes the dialog.
 */
using Peldatro;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using VideoSource;
using Peldatro.Camera;


namespace b900Cam
{
    public partial class VideoSetForm : Form
    {
        /// <summary>
        /// Supplies the model string, the IsNewModel and IsIntercom switches, the profile list and
        /// SpecialParams. Nearly every method reads it to choose ranges, resolution lists and
        /// presets.
        /// </summary>
        private B900Cam camera;
        /// <summary>
        /// The option set being edited, either fullOpt itself or fullOpt.AltVideoStreamOpt.
        /// Handlers write into whatever object it refers to at that moment. OK sets it back to
        /// fullOpt before closing, so a caller that reads this public field afterwards gets the
        /// main set.
        /// </summary>
        public IAMVideoOptions options;
        /// <summary>
        /// System options. Only SysVideoFormat is read and written, and only on models where
        /// IsNewModel is false. There it backs the resolution combo by index.
        /// </summary>
        public IAMSysOptions soptions;
        /// <summary>
        /// Audio options. Load maps Source and AudioOn to a cbAudioSource index, and OK maps the
        /// selected text back.
        /// </summary>
        public IAMAudioOptions aoptions;
        /// <summary>
        /// The constructor's opt argument cast to VideoOptions. The rest of the form tells which
        /// stream is being edited by comparing this reference with options: if they are the same
        /// object, the main stream is open.
        /// </summary>
        private VideoOptions fullOpt;
        /// <summary>
        /// True only while LoadFormOptions fills the controls. Most handlers return at once when it
        /// is set, so selections made in code do not mark changes or write back into options.
        /// cbAudioSource_SelectedIndexChanged does not check it. cbResolution_SelectedIndexChanged
        /// adjusts the frame-rate maximum before it checks the flag.
        /// </summary>
        private bool isFormInitMode;
        /// <summary>
        /// Set by the video handlers (frame rate, bitrate, quality, key interval, format, rate
        /// control) and, on new models, by a resolution change.
        /// </summary>
        private bool voptChanged;
        /// <summary>
        /// Set only by a resolution change on a model where IsNewModel is false, because there the
        /// resolution is the system video format. OK also treats it as a reason to reboot.
        /// </summary>
        private bool soptChanged;
        /// <summary>
        /// Set on any audio selection change. Load clears it after filling the form.
        /// </summary>
        private bool aoptChanged;
        /// <summary>
        /// The washer options control placed on the tpWatcher page. It is kept after Load removes
        /// that page for intercoms, so the property still returns it.
        /// </summary>
        private WasherOptionsGUI washerOptionsGUI;
        public WasherOptionsGUI WasherOptionsGUI
        {
            get { return washerOptionsGUI; }
        }

        public bool VOptChanged
        {
            get { return voptChanged; }
        }

        public bool SOptChanged
        {
            get { return soptChanged; }
        }

        public bool AOptChanged
        {
            get { return aoptChanged; }
        }

        /// <summary>
        /// A copy of the main stream's resolution text taken in Load, before any edit. OK compares
        /// fullOpt against it to decide whether a reboot is needed.
        /// </summary>
        private string curResolutionRepresentation = "";

        /// <summary>
        /// Set by OK only, when the main-stream resolution differs from the Load copy or the system
        /// options changed. Callers read it through IsCameraNeedReboot after the dialog closes.
        /// </summary>
        private bool isCameraNeedReboot;
        public bool IsCameraNeedReboot
        {
            get { return isCameraNeedReboot; }
        }

        /// <summary>
        /// Runs in this order: build the designer controls, host the washer page, store the option
        /// objects, then widen numeric ranges and disable audio for the model groups listed. No
        /// option values go into the controls here; that happens in Load.
        /// </summary>
        public VideoSetForm(B900Cam ConfiguredCamera, IAMVideoOptions opt, IAMSysOptions sopt, IAMAudioOptions aopt,
            WasherConfiguration washerConfiguration, WasherConfigurationOptions washerConfigurationOptions, ICollection<PresetDescription> PresetNameList)
        {
            camera = ConfiguredCamera;
            InitializeComponent();
            // Builds the washer page from the two configurations and the preset names, then docks
            // it to fill the tab page.
            washerOptionsGUI = new WasherOptionsGUI(washerConfiguration, washerConfigurationOptions, PresetNameList);
            tpWatcher.Controls.Add(washerOptionsGUI);
            washerOptionsGUI.Dock = DockStyle.Fill;

            // The cast fails with InvalidCastException if opt is not a VideoOptions. Both
            // LoadFormOptions and OK rely on the fields and methods of that type.
            this.Icon = OEMResources.Items.FormIcon;
            fullOpt = (VideoOptions)opt;
            soptions = sopt; aoptions = aopt;
            // For these series the designer ranges are widened. The key interval goes from the
            // NumericUpDown default maximum of 100 up to 200, and bitrate from 32..3999 to
            // 30..16384. LoadFormOptions later raises the bitrate maximum to 16384 for every new
            // model as well.
            if((ConfiguredCamera.CamModel.ContainsIn(B900Cam.B2720Series) ||
                ConfiguredCamera.CamModel.ContainsIn(B900Cam.B2710Series) ||
                ConfiguredCamera.CamModel.ContainsIn(B900Cam.B1210Series) ||
                ConfiguredCamera.CamModel.ContainsIn(new string[] {"B2250", "B85-20"})))
            {
                numIFrameRate.Maximum = 200;
                numBitrate.Minimum = 30;
                numBitrate.Maximum = 16384;
            }
            // On these exact model strings the whole audio group is disabled. LoadFormOptions
            // still selects an audio entry, and OK still writes aoptions from that selection.
            if(camera.CamModel == "B2710R" || camera.CamModel == "B2720RV" ||
                            camera.CamModel == "B2720RVZ" || camera.CamModel == "B2720DV" ||
                            camera.CamModel == "B2720DVZ" || camera.CamModel == "B1210R" || 
                            camera.CamModel == "B1210DM")
            {
                groupBox1.Enabled = false;
            }
        }

        /// <summary>
        /// Clears cbQuality and fills it with six entries for the given rate-control index. Index 0
        /// gives the deviation list (adaptive, then 10 to 50 percent) and index 1 gives the quality
        /// list (best down to low). Clearing drops the selection, so every caller sets
        /// cbQuality.SelectedIndex afterwards. Any other index, including -1 when no rate control
        /// is selected, throws BedValueException.
        /// </summary>
        private void EnableSettingsForRateControl(int rateControl)
        {
            cbQuality.Items.Clear();
            switch (rateControl)
            {
                case 0:
                    {
                        lbQuality.Text = b900Messages.Deviation;
                        cbQuality.Items.Add(b900Messages.Adaptively);
                        cbQuality.Items.Add(b900Messages.Percent10);
                        cbQuality.Items.Add(b900Messages.Percent20);
                        cbQuality.Items.Add(b900Messages.Percent30);
                        cbQuality.Items.Add(b900Messages.Percent40);
                        cbQuality.Items.Add(b900Messages.Percent50);
                        break;
                    }
                case 1:
                    {
                        lbQuality.Text = b900Messages.Quality;
                        cbQuality.Items.Add(b900Messages.Best);
                        cbQuality.Items.Add(b900Messages.Great);
                        cbQuality.Items.Add(b900Messages.Good);
                        cbQuality.Items.Add(b900Messages.Standart);
                        cbQuality.Items.Add(b900Messages.Average);
                        cbQuality.Items.Add(b900Messages.Low);
                        break;
                    }
                default:
                    {
                        throw new BedValueException();
                    }
            }
        }

        /// <summary>
        /// The order matters. The resolution copy is taken from fullOpt before any handler can
        /// change it, options is chosen before LoadFormOptions reads it, and the three change flags
        /// are cleared after LoadFormOptions. The explicit format-handler call and the unguarded
        /// audio handler inside LoadFormOptions can both set flags, so the reset must come last.
        /// </summary>
        private void VideoSetForm_Load(object sender, EventArgs e)
        {
            // Intercoms get no washer page. The tab is removed, not just hidden.
            if (camera.IsIntercom)
            {
                tcVideoSettings.Controls.Remove(tpWatcher);
            }
            curResolutionRepresentation = fullOpt.ResolutionRepresentation;
            // IsMainVideoStreamUsed decides whether editing starts on the main set or the
            // alternate one. The stream combo is later set from this same choice by reference
            // comparison.
            options = camera.IsMainVideoStreamUsed ? fullOpt : fullOpt.AltVideoStreamOpt;
            if (camera.CamModel == "B2250")
            {
                // The designer provides two format entries, so "H.265" becomes the third. It is
                // added before LoadFormOptions so the entry exists when the format is selected and
                // when the LAN/WAN presets compare its text.
                cbVideoFormat.Items.Add("H.265");
            }
            LoadFormOptions();
            soptChanged = false;
            voptChanged = false;
            aoptChanged = false;
            // StreamDisplayState is a flag set. Without the Supported bit the group is disabled,
            // but a radio button is still checked from the ShowAlways bit, and OK writes the
            // choice back.
            if ((camera.SpecialParams.StreamDisplayState & VideoStreamDisplayState.Supported) != VideoStreamDisplayState.Supported)
            {
                gbVideoStreamSettings.Enabled = false;
            }
            if ((camera.SpecialParams.StreamDisplayState & VideoStreamDisplayState.ShowAlways) == VideoStreamDisplayState.ShowAlways)
            {
                rbVideoAlwaysDisplay.Checked = true;
            }
            else
            {
                rbVideoNotDisplay.Checked = true;
            }
        }

        /// <summary>
        /// Decodes the stored bit-flow byte into a cbRateControl index. Values 0 and 1 swap meaning
        /// between new and old models: on a new model 0 gives index 1, and on an old model 0 gives
        /// index 0. Values 16 and 17 give 0 and 1. This reverses the encoding in btOk_Click and
        /// cbRateControl_SelectedIndexChanged; for example, old model, encoder mode 1, rate control
        /// 1 is stored as 17 and reads back as 1. Any other byte throws BedValueException, which
        /// LoadFormOptions catches and publishes.
        /// </summary>
        private byte BitflowTypeToRateControl(byte bitflowType)
        {
            switch (bitflowType)
            {
                case 0: return camera.IsNewModel ? (byte)1 : (byte)0;
                case 1: return camera.IsNewModel ? (byte)0 : (byte)1;
                case 16: return 0;
                case 17: return 1;
                default: throw new BedValueException();
            }
        }

        /// <summary>
        /// Decodes the encoder-mode index from the same byte. Values 0 and 1 give mode 0, and 16
        /// and 17 give mode 1. A new model only ever stores 0 or 1, so its encoder mode always
        /// reads back as 0. Other values throw BedValueException.
        /// </summary>
        private byte BitflowTypeToEncoderMode(byte bitflowType)
        {
            switch (bitflowType)
            {
                case 0: 
                case 1: return 0;
                case 16:
                case 17: return 1;
                default: throw new BedValueException();
            }
        }

        /// <summary>
        /// Fills every control from options, aoptions and soptions for the current model and
        /// stream. It runs from Load and again from cbStreamChouse_SelectedIndexChanged after
        /// options has been switched. isFormInitMode stays true for the whole run and is cleared in
        /// the finally block. An exception inside the inner try is published and swallowed, so the
        /// controls set after the failing line keep their previous values.
        /// </summary>
        private void LoadFormOptions()
        {
            isFormInitMode = true;
            try
            {
                // The frame-rate minimum is chosen by exact model string: 2 for "B-9xx", 1
                // otherwise. The value loaded below is clamped to this minimum.
                string currentCameraType = camera.CamModel;
                switch (currentCameraType)
                {
                    case "B-9xx":
                        {
                            numFrameRate.Minimum = 2;
                            break;
                        }
                    default:
                        {
                            numFrameRate.Minimum = 1;
                            break;
                        }
                }
                // With no option object nothing is loaded and the controls keep their designer
                // defaults.
                if (options != null)
                {
                    try
                    {
                        // The current frequency is added and index 0 is selected. The list only
                        // shows the value; OK never reads cbSamplingRate.
                        cbSamplingRate.Items.Add(aoptions.SamplingFreq);
                        cbSamplingRate.SelectedIndex = 0;
                        // Rate control and encoder mode both come from the one BitflowType byte.
                        // An undecodable value throws here, before any resolution or numeric value
                        // is loaded.
                        cbRateControl.SelectedIndex = BitflowTypeToRateControl(options.BitflowType);
                        cbEncoderMode.SelectedIndex = BitflowTypeToEncoderMode(options.BitflowType);
                        // New models get the stream selector, the format selector and per-model
                        // resolution lists. Older models use a fixed resolution list indexed by
                        // the system video format.
                        if (camera.IsNewModel)
                        {
                            cbStreamChouse.Enabled = true;
                            // The stream combo shows 0 when the main set is being edited and 1 for
                            // the alternate set. This is worked out from the reference, not read
                            // from the camera.
                            cbStreamChouse.SelectedIndex = ((object)fullOpt == (object)options) ? 0 : 1;
                            cbVideoFormat.Enabled = true;
                            // Kept so the format handler only runs when the selection actually
                            // moves. While isFormInitMode is set, changing SelectedIndex does not
                            // update the enabled state of the rate-control, key-interval and
                            // quality controls.
                            int oldVideoFormatIndex = cbVideoFormat.SelectedIndex;
                            switch (((VideoOptions)options).EncType)
                            {
                                case VideoFormat.H264:
                                    {
                                        cbVideoFormat.SelectedIndex = 0;
                                        break;
                                    }
                                case VideoFormat.MJPEG:
                                    {
                                        cbVideoFormat.SelectedIndex = 2;
                                        break;
                                    }
                                default:
                                    {
                                        cbVideoFormat.SelectedIndex = 1;
                                        break;
                                    }
                            }
                            // The format handler is called directly with init mode turned off so
                            // it enables or disables the dependent controls for the new format. It
                            // also writes EncType and sets voptChanged, which Load clears
                            // afterwards. The finally block turns init mode back on even if the
                            // handler throws.
                            if (oldVideoFormatIndex != cbVideoFormat.SelectedIndex)
                            {
                                try
                                {
                                    isFormInitMode = false;
                                    cbVideoFormat_SelectedIndexChanged(cbVideoFormat, null);
                                }
                                finally
                                {
                                    isFormInitMode = true;
                                }
                            }
                            // The resolution list is rebuilt from scratch for the model and
                            // stream. Several of the model tests below are separate if statements,
                            // not one else-if chain, so a model that matches more than one group
                            // gets the entries of each group appended in order.
                            cbResolution.Items.Clear();
                            // For "B2250" the list depends on the stream combo index. Index 0
                            // (main) offers 1920x1080 down to 1280x720, and index 1 offers the
                            // three smaller sizes.
                            if (camera.CamModel == "B2250")
                            {
                                switch (cbStreamChouse.SelectedIndex)
                                {
                                    case 0:
                                        {
                                            cbResolution.Items.Add("1920x1080");
                                            cbResolution.Items.Add("1280x960");
                                            cbResolution.Items.Add("1280x720");
                                            break;
                                        }
                                    case 1:
                                        {
                                            cbResolution.Items.Add("960x528");
                                            cbResolution.Items.Add("640x480");
                                            cbResolution.Items.Add("320x240");
                                            break;
                                        }
                                }
                            }
                            else if ((camera.CamModel.ContainsIn(B900Cam.B2720Series) ||
                                 camera.CamModel.ContainsIn(B900Cam.B2710Series)))
                            {
                                switch (cbStreamChouse.SelectedIndex)
                                {
                                    case 0:
                                        {
                                            cbResolution.Items.Add("1920x1080");
                                            cbResolution.Items.Add("1280x720");
                                            break;
                                        }
                                    case 1:
                                        {
                                            cbResolution.Items.Add("960x528");
                                            cbResolution.Items.Add("640x352");
                                            cbResolution.Items.Add("480x256");
                                            break;
                                        }
                                }
                            }
                            // This test starts a new chain, so the B1710 series is checked even
                            // when an earlier block has already added entries.
                            if (camera.CamModel.ContainsIn(B900Cam.B1710Series))
                            {
                                switch (cbStreamChouse.SelectedIndex)
                                {
                                    case 0:
                                        {
                                            cbResolution.Items.Add("1280x1024");
                                            cbResolution.Items.Add("1280x720");
                                            break;
                                        }
                                    case 1:
                                        {
                                            cbResolution.Items.Add("720x576");
                                            cbResolution.Items.Add("640x480");
                                            cbResolution.Items.Add("320x240");
                                            break;
                                        }
                                }
                            }
                            else if (camera.IsIntercom)
                            {
                                // Intercoms choose the list by reference comparison, not by the
                                // stream combo. They also get their own ranges: key interval up to
                                // 200, frame rate up to 30 and bitrate from 30.
                                if ((object)fullOpt == options)
                                {
                                    cbResolution.Items.Add("960x576");
                                    cbResolution.Items.Add("720x576");
                                    cbResolution.Items.Add("704x576");
                                }
                                else
                                {
                                    cbResolution.Items.Add("704x576");
                                    cbResolution.Items.Add("704x288");
                                    cbResolution.Items.Add("352x288");
                                    cbResolution.Items.Add("176x144");
                                }
                                numIFrameRate.Maximum = 200;
                                numFrameRate.Maximum = 30;
                                numBitrate.Minimum = 30;
                            }
                            else if (camera.CamModel.ContainsIn(B900Cam.B900Megapixel))
                            {
                                // Within the megapixel group, Bx710 models use the stream combo
                                // index; any index other than 0 falls to the alternate list.
                                if (camera.IsBx710Series)
                                {
                                    switch (cbStreamChouse.SelectedIndex)
                                    {
                                        case 0:
                                            {
                                                cbResolution.Items.Add("1280x1024");
                                                cbResolution.Items.Add("1280x720");
                                                break;
                                            }
                                        default:
                                            {
                                                cbResolution.Items.Add("720x576");
                                                cbResolution.Items.Add("640x480");
                                                cbResolution.Items.Add("320x240");
                                                break;
                                            }
                                    }
                                }
                                else
                                {
                                    if (camera.CamModel == "B1720")
                                    {
                                        if ((object)fullOpt == (object)options)
                                        {
                                            cbResolution.Items.Add("1280x720");
                                        }
                                        else
                                        {
                                            cbResolution.Items.Add("640x480");
                                            cbResolution.Items.Add("320x240");
                                        }
                                    }
                                    else if (camera.CamModel == "B2.920")
                                    {
                                        if ((object)fullOpt == (object)options)
                                        {
                                            cbResolution.Items.Add("1600x1200");
                                            cbResolution.Items.Add("1280x960");
                                            cbResolution.Items.Add("1280x720");
                                        }
                                        else
                                        {
                                            cbResolution.Items.Add("640x480");
                                            cbResolution.Items.Add("320x240");
                                        }
                                    }
                                    else
                                    {
                                        if ((object)fullOpt == (object)options)
                                        {
                                            cbResolution.Items.Add("1600x1200");
                                            cbResolution.Items.Add("1280x960");
                                            cbResolution.Items.Add("1280x720");
                                        }
                                        else
                                        {
                                            // Here the alternate-stream sizes depend on the main
                                            // stream's current resolution. For example, a main
                                            // stream at 1280x960 offers 640x480, 320x176 and
                                            // 160x120. The device reports "800x592" for the 800
                                            // mode; any other main resolution gets the 640x352
                                            // list.
                                            if (fullOpt.ResolutionRepresentation == "1600x1200")
                                            {
                                                cbResolution.Items.Add("800x600");
                                                cbResolution.Items.Add("400x288");
                                                cbResolution.Items.Add("192x144");
                                            }
                                            else
                                                if (fullOpt.ResolutionRepresentation == "1280x960")
                                                {
                                                    cbResolution.Items.Add("640x480");
                                                    cbResolution.Items.Add("320x176");
                                                    cbResolution.Items.Add("160x120");
                                                }
                                                else
                                                    if (fullOpt.ResolutionRepresentation == "800x592")
                                                    {
                                                        cbResolution.Items.Add("400x288");
                                                        cbResolution.Items.Add("192x144");
                                                    }
                                                    else
                                                    {
                                                        cbResolution.Items.Add("640x352");
                                                        cbResolution.Items.Add("320x176");
                                                        cbResolution.Items.Add("160x120");
                                                    }
                                        }
                                    }
                                }
                            }
                            else if (camera.CamModel.ContainsIn(B900Cam.B1210Series))
                            {
                                if ((object)fullOpt == (object)options)
                                {
                                    cbResolution.Items.Add("1280x720");
                                }
                                else
                                {
                                    cbResolution.Items.Add("640x480");
                                    cbResolution.Items.Add("320x240");
                                    cbResolution.Items.Add("160x112");
                                }
                            }
                            // The B2980 megapixel group again uses the stream index, with any
                            // index other than 0 meaning the alternate list.
                            if (camera.CamModel.ContainsIn(B900Cam.B2980Megapixel))
                            {
                                switch (cbStreamChouse.SelectedIndex)
                                {
                                    case 0:
                                        {
                                            cbResolution.Items.Add("1920x1080");
                                            cbResolution.Items.Add("1280x960");
                                            cbResolution.Items.Add("1280x720");
                                            break;
                                        }
                                    default:
                                        {
                                            cbResolution.Items.Add("640x480");
                                            cbResolution.Items.Add("320x240");
                                            cbResolution.Items.Add("160x112");
                                            break;
                                        }
                                }
                            }
                            if (camera.CamModel.ContainsIn(new string[] { "B55-3", "B85-20" }))
                            {
                                switch (cbStreamChouse.SelectedIndex)
                                {
                                    case 0:
                                        {
                                            cbResolution.Items.Add("1920x1080");
                                            cbResolution.Items.Add("1280x720");
                                            break;
                                        }
                                    default:
                                        {
                                            cbResolution.Items.Add("640x480");
                                            cbResolution.Items.Add("320x240");
                                            cbResolution.Items.Add("160x112");
                                            break;
                                        }
                                }
                            }
                            // Models in this set always get the four 704x576-family sizes,
                            // whatever the stream.
                            if (camera.CamModel.ContainsIn(B900Cam.B9003512CI))
                            {
                                cbResolution.Items.Add("704x576");
                                cbResolution.Items.Add("704x288");
                                cbResolution.Items.Add("352x288");
                                cbResolution.Items.Add("176x144");
                            }
                            // "B2.970F" and "B2.970" have two main sizes and three alternate ones.
                            // Other members of this group get a single entry per stream.
                            if (camera.CamModel.ContainsIn(new string[] {"B130"}) || 
                                  camera.CamModel.ContainsIn(B900Cam.B2970Megapixel))
                            {
                                if (camera.CamModel == "B2.970F" || camera.CamModel == "B2.970")
                                {
                                    if ((object)fullOpt == (object)options)
                                    {
                                        cbResolution.Items.Add("1280x960");
                                        cbResolution.Items.Add("1280x720");
                                    }
                                    else
                                    {
                                        cbResolution.Items.Add("640x480");
                                        cbResolution.Items.Add("320x240");
                                        cbResolution.Items.Add("160x112");
                                    }
                                }
                                else
                                {
                                    if ((object)fullOpt == (object)options)
                                    {
                                        cbResolution.Items.Add("1280x720");                                       
                                    }
                                    else
                                    {
                                        cbResolution.Items.Add("640x352");
                                    }
                                }
                            }
                            // Within the server group, "B-1018" splits by stream, "B-1014" always
                            // gets four sizes, and the rest get three main sizes or one alternate
                            // size.
                            if (camera.CamModel.ContainsIn(B900Cam.B1000Server))
                            {
                                if (camera.CamModel == "B-1018")
                                {
                                    if ((object)fullOpt == (object)options)
                                    {
                                        cbResolution.Items.Add("960x576");
                                        cbResolution.Items.Add("720x576");
                                        cbResolution.Items.Add("704x576");
                                    }
                                    else
                                    {
                                        cbResolution.Items.Add("704x576");
                                        cbResolution.Items.Add("704x288");
                                        cbResolution.Items.Add("352x288");
                                        cbResolution.Items.Add("176x144");
                                    }
                                }
                                else
                                {
                                    if (camera.CamModel == "B-1014")
                                    {
                                        cbResolution.Items.Add("704x576");
                                        cbResolution.Items.Add("704x288");
                                        cbResolution.Items.Add("352x288");
                                        cbResolution.Items.Add("176x144");
                                    }
                                    else
                                    {
                                        if ((object)fullOpt == (object)options)
                                        {
                                            cbResolution.Items.Add("704x576");
                                            cbResolution.Items.Add("704x288");
                                            cbResolution.Items.Add("352x288");
                                        }
                                        else
                                        {
                                            cbResolution.Items.Add("352x288");
                                        }
                                    }
                                }
                            }
                            // Raised for every new model so bitrate presets such as 8192 or 10240
                            // in the LAN handler fit the range. Setting a NumericUpDown value
                            // above its maximum throws ArgumentOutOfRangeException.
                            numBitrate.Maximum = 16384;
                            if (options != null)
                            {
                                bool value = false;
                                // The device value "800x592" is shown as "800x600". When that
                                // value is reported, the matching search is skipped and OK
                                // converts the text back.
                                if (options.ResolutionRepresentation == "800x592")
                                {
                                    cbResolution.SelectedItem = "800x600";
                                    value = true;
                                }
                                else
                                {
                                    // An exact string match selects the stored resolution.
                                    // Selecting it fires cbResolution_SelectedIndexChanged, which
                                    // sets the frame-rate maximum before it returns because of
                                    // init mode.
                                    foreach (string item in cbResolution.Items)
                                    {
                                        if (item == options.ResolutionRepresentation)
                                        {
                                            cbResolution.SelectedItem = item;
                                            value = true;
                                            break;
                                        }
                                    }
                                }
                                // When the stored resolution is not in the list, the first entry
                                // is selected instead, and that entry is what OK will write.
                                if (!value)
                                {
                                    cbResolution.SelectedIndex = 0;
                                }
                            }
                            // On new models the encoder-mode combo is turned into a blank,
                            // disabled box. Its SelectedIndex still feeds the bit-flow encoding in
                            // OK and in the rate-control handler.
                            cbEncoderMode.DropDownStyle = ComboBoxStyle.Simple;
                            cbEncoderMode.Text = "";
                            cbEncoderMode.Enabled = false;
                            // The maximum of 6 matches the six quality steps the cbQuality lists
                            // offer.
                            numQuality.Maximum = 6;
                        }
                        else
                            if (camera.CamModel == "B-504C")
                            {
                                // "B-504C" has a single resolution at index 0, so its system video
                                // format is not read here.
                                cbResolution.Items.Add("352x288");
                                cbResolution.SelectedIndex = 0;
                            }
                            else
                            {
                                // Here the list position is the system video format. For example,
                                // SysVideoFormat 2 selects "352x288". A value above 3 throws
                                // ArgumentOutOfRangeException and is caught below. OK reverses the
                                // special case: index 3 on a "B-9xx" is written back as 6.
                                cbResolution.Items.Add("704x576");
                                cbResolution.Items.Add("704x288");
                                cbResolution.Items.Add("352x288");
                                cbResolution.Items.Add("176x144");

                                if (soptions != null)
                                {//частота кадров не могла быть 25 для NTSC, поэтому для этой системы берем 3 формат, чтобы была частота кадров 30
                                    if (camera.CamModel == "B-9xx" && soptions.SysVideoFormat == 6)
                                    {
                                        cbResolution.SelectedIndex = 3;
                                    }
                                    else
                                    {
                                        cbResolution.SelectedIndex = soptions.SysVideoFormat;
                                    }
                                }
                            }

                        // The quality list has to be rebuilt for the rate control just selected
                        // before cbQuality.SelectedIndex is set further down.
                        EnableSettingsForRateControl(cbRateControl.SelectedIndex);
                        // Bitrate and key interval are assigned without clamping. A stored value
                        // outside the control's range throws and skips the rest of the loading.
                        // Frame rate is clamped instead: with a maximum of 25, a stored 30 shows
                        // as 25, and on "B-9xx" a stored 1 shows as 2.
                        numBitrate.Value = Convert.ToInt32(options.Bitrate);
                        numFrameRate.Value = Math.Max((int)(numFrameRate.Minimum), Math.Min((int)(numFrameRate.Maximum),
                            Convert.ToInt32(options.FrameRate)));
                        numIFrameRate.Value = Convert.ToInt32(options.KeyInterval);
                        // These series edit quality through the six-entry combo and the others
                        // through the numeric box. The device value is 1-based and the combo index
                        // 0-based, so a Quality of 3 selects index 2.
                        if (camera.CamModel.ContainsIn(B900Cam.B2720Series) || 
                            camera.CamModel.ContainsIn(B900Cam.B2710Series) ||
                            camera.CamModel.ContainsIn(B900Cam.B1710Series) ||
                            camera.CamModel.ContainsIn(new string[] { "B2250", "B85-20" }))
                        {
                            cbQuality.Visible = true;
                            numQuality.Visible = false;
                            cbQuality.SelectedIndex = Convert.ToInt32(options.Quality) - 1;
                        }
                        else
                        {
                            cbQuality.Visible = false;
                            numQuality.Visible = true;
                            numQuality.Value = Convert.ToInt32(options.Quality);
                        }

                        // Audio is mapped by index after the list is possibly replaced. For
                        // "DS03M(P)" the list becomes just microphone and off.
                        if (aoptions != null)
                        {
                            if (camera.CamModel == "DS03M(P)")
                            {
                                cbAudioSource.Items.Clear();
                                cbAudioSource.Items.AddRange(new object[]{
                                    b900Messages.Microphone,
                                    b900Messages.Off
                                    });
                            }
                            // Load selects audio entries by index, while btOk_Click reads them
                            // back by text (b900Messages.Microphone, b900Messages.Off, anything else as
                            // line-in). Index 0 must therefore stay the microphone entry.
                            if (aoptions.Source == AudioSource.Microphone)
                            {
                                cbAudioSource.SelectedIndex = 0;
                            }
                            else
                            {
                                cbAudioSource.SelectedIndex = 1;
                            }
                            // Audio switched off overrides the source choice. Intercoms use index
                            // 1 for it and other models index 2.
                            if (!aoptions.AudioOn)
                            {
                                cbAudioSource.SelectedIndex = camera.IsIntercom ? 1 : 2;
                            }
                        }
                    }
                    catch (Exception excep)
                    {
                        // Any load failure is published through the exception management block
                        // instead of being shown. The form stays open with whatever had been
                        // filled so far.
                        Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(excep);
                    }
                }
            }
            finally
            {
                // Cleared even after an exception, so the handlers respond to the user again.
                isFormInitMode = false;
            }
        }

        /// <summary>
        /// Copies every control value into options, whether or not a handler already did. It then
        /// writes profile, resolution and encoder type on new models, or SysVideoFormat on older
        /// ones, sets the reboot flag, encodes BitflowType, restores options to fullOpt, stores the
        /// display choice and closes with OK. Any exception shows a formatted input-error message
        /// and leaves the dialog open with the changes made so far still written.
        /// </summary>
        private void btOk_Click(object sender, EventArgs e)
        {
            try
            {
                // The selected entry is matched by its displayed text. Off changes only AudioOn
                // and leaves Source as it was. If nothing is selected, ToString throws, and the
                // message box reports it.
                if (cbAudioSource.SelectedItem.ToString() == b900Messages.Microphone)
                {
                    aoptions.Source = AudioSource.Microphone;
                    aoptions.AudioOn = true;
                }
                else
                    if (cbAudioSource.SelectedItem.ToString() == b900Messages.Off)
                    {
                        aoptions.AudioOn = false;
                    }
                    else
                    {
                        aoptions.Source = AudioSource.LineIn;
                        aoptions.AudioOn = true;
                    }

                // The Convert calls turn the decimal control values into the unsigned, float and
                // byte fields of the option interface.
                options.KeyInterval = Convert.ToUInt32(numIFrameRate.Value);
                options.FrameRate = Convert.ToSingle(numFrameRate.Value);
                options.Bitrate = Convert.ToUInt32(numBitrate.Value);
                // The quality source follows this series list. For these models the 1-based device
                // value is the combo index plus 1, so index 1 stores 2.
                if (camera.CamModel.ContainsIn(B900Cam.B2720Series) ||
                    camera.CamModel.ContainsIn(B900Cam.B2710Series) ||
                    camera.CamModel.ContainsIn(B900Cam.B1210Series) ||
                    camera.CamModel.ContainsIn(new string[] { "B2250", "B85-20" }))
                {
                    options.Quality = Convert.ToByte(cbQuality.SelectedIndex + 1);
                }
                else
                {
                    options.Quality = Convert.ToByte(numQuality.Value);
                }
                if (camera != null)
                {
                    if (camera.IsNewModel)
                    {
                        // The camera profile follows the stream combo only when the profile list
                        // has an entry at that index; otherwise CurrentProfile is left unchanged.
                        if (camera.AvailableProfiles.Count > cbStreamChouse.SelectedIndex)
                        {
                            camera.CurrentProfile = camera.AvailableProfiles[cbStreamChouse.SelectedIndex];
                        }
                        if(options != null)
                        {
                            // Turns the displayed "800x600" back into the device's "800x592". Any
                            // other entry is stored exactly as shown.
                            if ((string)cbResolution.SelectedItem == "800x600")
                            {
                                options.ResolutionRepresentation = "800x592";
                            }
                            else
                            {
                                options.ResolutionRepresentation = (string)cbResolution.SelectedItem;
                            }
                        }
                        // The format index maps to H264 for 0, Mpeg4 for 1 and MJPEG for 2. Any
                        // other index leaves EncType unchanged.
                        if (cbVideoFormat.SelectedIndex == 0)
                        {
                            ((VideoOptions)options).EncType = VideoFormat.H264;
                        }
                        else if (cbVideoFormat.SelectedIndex == 1)
                        {
                            ((VideoOptions)options).EncType = VideoFormat.Mpeg4;
                        }
                        else if (cbVideoFormat.SelectedIndex == 2)
                        {
                            ((VideoOptions)options).EncType = VideoFormat.MJPEG;
                        }
                    }
                    else
                    {
                        if(soptions != null)
                        {
                            // The special case reverses the one in LoadFormOptions. Otherwise the
                            // resolution index is the format byte, so index 1 stores 1.
                            if(camera.CamModel == "B-9xx" && cbResolution.SelectedIndex == 3)
                            {
                                //частота кадров не могла быть 25 для NTSC, поэтому для этой системы берем 3 формат, чтобы была частота кадров 30
                                soptions.SysVideoFormat = 6;
                            }
                            else
                            {
                                soptions.SysVideoFormat = (byte)(cbResolution.SelectedIndex);
                            }
                        }
                    }
                }
                // Only main-stream resolution edits show up in fullOpt, because sub-stream edits
                // change AltVideoStreamOpt. A changed system format also requires a reboot.
                if (fullOpt.ResolutionRepresentation != curResolutionRepresentation || soptChanged)
                {
                    isCameraNeedReboot = true;
                }
                // The bit-flow byte is the inverse of the two decoding methods. With encoder mode
                // 0 it is 0 or 1, swapped on new models: rate control 0 stores 1 on a new model
                // and 0 on an old one. With encoder mode 1, old models store 16 or 17, while new
                // models still store 1 or 0.
                if (cbEncoderMode.SelectedIndex == 0)
                {
                    options.BitflowType = (byte)cbRateControl.SelectedIndex;
                    if (cbRateControl.SelectedIndex == 0)
                    {
                        if (camera.IsNewModel)
                        {
                            options.BitflowType = 1;
                        }
                        else
                        {
                            options.BitflowType = 0;
                        }
                    }
                    else
                    {
                        if (camera.IsNewModel)
                        {
                            options.BitflowType = 0;
                        }
                        else
                        {
                            options.BitflowType = 1;
                        }
                    }
                }
                else
                {
                    if (cbRateControl.SelectedIndex == 0)
                    {
                        if(camera.IsNewModel)
                        {
                            options.BitflowType = 1;
                        }
                        else
                        {
                            options.BitflowType = 16;
                        }
                    }
                    else
                    {
                        if (camera.IsNewModel)
                        {
                            options.BitflowType = 0;
                        }
                        else
                        {
                            options.BitflowType = 17;
                        }
                    }
                }
                // Restores the public field to the main set, so code reading options after the
                // dialog does not see the alternate stream just because it was the one last
                // edited.
                options = fullOpt;
                if (rbVideoNotDisplay.Checked)
                {
                    // Only the display bits are replaced. The Supported bit from the current state
                    // is kept as it was.
                    camera.SpecialParams.StreamDisplayState = VideoStreamDisplayState.NotShow | (camera.SpecialParams.StreamDisplayState & VideoStreamDisplayState.Supported);
                }
                else
                {
                    camera.SpecialParams.StreamDisplayState = VideoStreamDisplayState.ShowAlways | (camera.SpecialParams.StreamDisplayState & VideoStreamDisplayState.Supported);
                }
                // Setting DialogResult closes a modal form. The Cancel button gets its own result
                // from the designer property instead.
                DialogResult = DialogResult.OK;
            }
            catch (Exception excep)
            {
                MessageBox.Show(string.Format(b900Messages.InputError, excep.Message));
            }
        }

        /// <summary>
        /// Applies LAN-oriented presets by setting control values, so each change goes through its
        /// handler, sets voptChanged and writes into options. The branches depend on model, stream
        /// and the format text. An unsupported format text throws BedValueException, and an
        /// out-of-range value throws ArgumentOutOfRangeException. Both are published, and the
        /// preset stops halfway with the earlier values already applied.
        /// </summary>
        private void btLanVideoSettins_Click(object sender, EventArgs e)
        {
            try
            {
            // New models other than B130 and the B2970 megapixel group take this block. Those two
            // groups have their own branch below.
            if (camera.IsNewModel && !camera.CamModel.ContainsIn(new string[] { "B130" }) && !camera.CamModel.ContainsIn(B900Cam.B2970Megapixel))
            {
                numFrameRate.Value = 25;
                // This is a substring match, so any model string containing "2.920" takes this
                // branch.
                if (camera.CamModel.IndexOf("2.920") != -1)
                {
                    if (cbStreamChouse.SelectedIndex == 0)
                    {
                        numIFrameRate.Value = 75;
                        numQuality.Value = 2;
                        cbRateControl.SelectedIndex = 1;
                        // The bitrate depends on format and resolution. For example, H.264 at
                        // 1600x1200 gets 8192, which fits only because new models had the bitrate
                        // maximum raised to 16384.
                        if (cbVideoFormat.SelectedItem.ToString() == "H.264")
                        {
                            if (cbResolution.SelectedItem.ToString() == "1600x1200")
                            {
                                numBitrate.Value = 8192;
                            }
                            else
                            {
                                numBitrate.Value = 4096;
                            }
                        }
                        else
                            if (cbVideoFormat.SelectedItem.ToString() == "MJPEG")
                            {
                                if (cbResolution.SelectedItem.ToString() == "1600x1200")
                                {
                                    numBitrate.Value = 10240;
                                }
                                else
                                {
                                    numBitrate.Value = 9216;
                                }
                            }
                            else
                            {
                                throw new BedValueException();
                            }
                    }
                    else
                    {
                        numIFrameRate.Value = 50;
                        numQuality.Value = 4;
                        if (cbVideoFormat.SelectedItem.ToString() == "H.264")
                        {
                            numBitrate.Value = 512;
                        }
                        else
                            if (cbVideoFormat.SelectedItem.ToString() == "MJPEG")
                            {
                                numBitrate.Value = 4096;
                            }
                            else
                            {
                                throw new BedValueException();
                            }
                    }
                }
                else
                    if (camera.CamModel == "B1720")
                    {
                        if (cbStreamChouse.SelectedIndex == 0)
                        {
                            numBitrate.Value = 4096;
                            numIFrameRate.Value = 75;
                            numQuality.Value = 2;
                        }
                        else
                            if (camera.IsIntercom)
                            {
                                numIFrameRate.Value = 50;
                                numQuality.Value = 2;
                                if (cbStreamChouse.SelectedIndex == 0)
                                {
                                    numBitrate.Value = 2048;
                                }
                                else
                                {
                                    numBitrate.Value = 512;
                                }
                            }
                            else
                            {
                                numBitrate.Value = 512;
                                numIFrameRate.Value = 50;
                                numQuality.Value = 4;
                            }
                    }
                    else
                        if (camera.CamModel.ContainsIn(B900Cam.B1210Series))
                        {
                            numFrameRate.Value = 25;
                            // Rate control is set before the quality index. Its handler rebuilds
                            // the cbQuality list on these series, and that would wipe a selection
                            // made before it.
                            cbRateControl.SelectedIndex = 1;
                            if (cbStreamChouse.SelectedIndex == 0)
                            {
                                numIFrameRate.Value = 75;
                                numQuality.Value = 2;
                                cbQuality.SelectedIndex = 1;
                                if (cbVideoFormat.SelectedItem.ToString() == "H.264")
                                {
                                    numBitrate.Value = 4096;
                                }
                                else
                                    if (cbVideoFormat.SelectedItem.ToString() == "MJPEG")
                                    {
                                        numBitrate.Value = 9216;
                                    }
                            }
                            else
                            {
                                numIFrameRate.Value = 50;
                                numQuality.Value = 4;
                                cbQuality.SelectedIndex = 3;
                                if (cbVideoFormat.SelectedItem.ToString() == "H.264")
                                {
                                    numBitrate.Value = 512;
                                }
                                else
                                    if (cbVideoFormat.SelectedItem.ToString() == "MJPEG")
                                    {
                                        numBitrate.Value = 4096;
                                    }
                            }
                        }
                        else
                            if (camera.CamModel.ContainsIn(B900Cam.B1710Series))
                            {
                                numFrameRate.Value = 25;
                                cbRateControl.SelectedIndex = 1;
                                if (cbStreamChouse.SelectedIndex == 0)
                                {
                                    numIFrameRate.Value = 75;
                                    numQuality.Value = 2;
                                    cbQuality.SelectedIndex = 1;
                                    if (cbVideoFormat.SelectedItem.ToString() == "H.264")
                                    {
                                        numBitrate.Value = 4096;
                                    }
                                    else
                                        if (cbVideoFormat.SelectedItem.ToString() == "MJPEG")
                                        {
                                            numBitrate.Value = 9216;
                                        }
                                }
                                else
                                {
                                    numIFrameRate.Value = 50;
                                    numQuality.Value = 4;
                                    cbQuality.SelectedIndex = 3;
                                    if (cbVideoFormat.SelectedItem.ToString() == "H.264")
                                    {
                                        numBitrate.Value = 512;
                                    }
                                    else
                                        if (cbVideoFormat.SelectedItem.ToString() == "MJPEG")
                                        {
                                            numBitrate.Value = 4096;
                                        }
                                }
                            }
                            else
                            {
                                // For these series the main-stream bitrate comes from a format and
                                // resolution table. H.264 or H.265 at 1920x1080 gets 6144, at
                                // 1280x960 or 1280x720 gets 4096, and MJPEG gets 10240 or 9216 at
                                // the same sizes. Any other combination throws BedValueException.
                                if (camera.CamModel.ContainsIn(B900Cam.B2710Series) || 
                                    camera.CamModel.ContainsIn(B900Cam.B2720Series) ||
                                    camera.CamModel.ContainsIn(new string[] {"B2250", "B85-20"}))
                                {
                                    switch (cbStreamChouse.SelectedIndex)
                                    {
                                        case 0:
                                            // Selecting rate control 1 lets its handler rebuild
                                            // cbQuality and restore the stored quality. The
                                            // preset's own quality index is set on the next line
                                            // so it wins.
                                            cbRateControl.SelectedIndex = 1;
                                            cbQuality.SelectedIndex = 1;

                                            if ((cbVideoFormat.SelectedItem.ToString() == "H.264" || cbVideoFormat.SelectedItem.ToString() == "H.265") &&
                                                cbResolution.SelectedItem.ToString() == "1920x1080") //H.264, VBR, Quality=Great, Resolution=1920x1080 BitRate-6144           
                                            {
                                                numBitrate.Value = 6144;
                                            }
                                            else
                                                if ((cbVideoFormat.SelectedItem.ToString() == "H.264" || cbVideoFormat.SelectedItem.ToString() == "H.265") &&
                                                    (cbResolution.SelectedItem.ToString() == "1280x960" ||
                                                    cbResolution.SelectedItem.ToString() == "1280x720"))//H.264, VBR, Quality=Great, Resolution=1280x720-4096 или 1280x960-4096
                                                {
                                                    numBitrate.Value = 4096;
                                                }
                                                else
                                                    if (cbVideoFormat.SelectedItem.ToString() == "MJPEG" &&
                                                        cbResolution.SelectedItem.ToString() == "1920x1080")//MJPEG, VBR, Quality=Great, Resolution=1920x1080 BitRate-10240
                                                    {
                                                        numBitrate.Value = 10240;
                                                    }
                                                    else
                                                        if (cbVideoFormat.SelectedItem.ToString() == "MJPEG" &&
                                                           (cbResolution.SelectedItem.ToString() == "1280x960" ||
                                                            cbResolution.SelectedItem.ToString() == "1280x720"))//MJPEG, VBR, Quality=Great, Resolution=1280x720-9216 или 1280x960-9216
                                                        {
                                                            numBitrate.Value = 9216;
                                                        }
                                                        else
                                                        {
                                                            throw new BedValueException();
                                                        }
                                            // Frame rate and key interval are set only after the
                                            // bitrate table. An unmatched combination therefore
                                            // leaves them unchanged.
                                            numFrameRate.Value = 25;
                                            numIFrameRate.Value = 75;
                                            break;
                                        // The alternate stream uses the Average quality index 3,
                                        // 512 for the H.264 family or 4096 for MJPEG, and a key
                                        // interval of 50.
                                        case 1:
                                            cbRateControl.SelectedIndex = 1;
                                            cbQuality.SelectedIndex = 3;
                                            if (cbVideoFormat.SelectedItem.ToString() == "H.264" ||
                                                     cbVideoFormat.SelectedItem.ToString() == "H.265")//H.264, VBR, Quality=Average, Resolution=960x528 - BitRate=512          
                                            {
                                                numBitrate.Value = 512;
                                            }
                                            else
                                                if (cbVideoFormat.SelectedItem.ToString() == "MJPEG")//MJPEG, VBR, Quality=Average, Resolution=960x528 - BitRate=4096
                                                {
                                                    numBitrate.Value = 4096;
                                                }
                                                else
                                                {
                                                    throw new BedValueException();
                                                }
                                            numFrameRate.Value = 25;
                                            numIFrameRate.Value = 50;
                                            break;
                                        // Any other stream index, including -1 when nothing is
                                        // selected, throws here.
                                        default:
                                            {
                                                throw new Exception(ErrorMessages.BedValueException);
                                            }
                                    }
                                }
                                else
                                {
                                    // Other new models get one fixed preset: 2048 bitrate, key
                                    // interval 100, quality 2.
                                    numBitrate.Value = 2048;
                                    numIFrameRate.Value = 100;
                                    numQuality.Value = 2;
                                }
                            }
                // Whatever branch ran above, new models in this block end with rate control index
                // 1.
                cbRateControl.SelectedIndex = 1;
            }
            else
                if (camera.CamModel == "B-504C")
                {
                    numIFrameRate.Value = 100;
                    numFrameRate.Value = 25;
                    numBitrate.Value = 2048;
                    numQuality.Value = 15;
                    cbRateControl.SelectedIndex = 0;
                    cbEncoderMode.SelectedIndex = 0;
                    cbResolution.SelectedIndex = 0;
                }
                else
                    if (camera.CamModel.ContainsIn(new string[] {"B130"}) || 
                        camera.CamModel.ContainsIn(B900Cam.B2970Megapixel))
                    {
                        // "B2.970F" follows the stream and format, like the 2.920 branch. Other
                        // members of this group get a fixed main-stream preset at resolution index
                        // 0.
                        if (camera.CamModel == "B2.970F")
                        {
                            if (cbStreamChouse.SelectedIndex == 0)
                            {
                                numIFrameRate.Value = 75;
                                numFrameRate.Value = 25;
                                numQuality.Value = 2;
                                cbRateControl.SelectedIndex = 1;
                                if (cbVideoFormat.SelectedItem.ToString() == "H.264")
                                {
                                    numBitrate.Value = 4096;
                                }
                                else
                                    if (cbVideoFormat.SelectedItem.ToString() == "MJPEG")
                                    {
                                        numBitrate.Value = 9216;
                                    }
                                    else
                                    {
                                        throw new BedValueException();
                                    }
                            }
                            else
                            {
                                numIFrameRate.Value = 50;
                                numFrameRate.Value = 25;
                                numQuality.Value = 4;
                                cbRateControl.SelectedIndex = 1;
                                if (cbVideoFormat.SelectedItem.ToString() == "H.264")
                                {
                                    numBitrate.Value = 512;
                                }
                                else
                                    if (cbVideoFormat.SelectedItem.ToString() == "MJPEG")
                                    {
                                        numBitrate.Value = 4096;
                                    }
                                    else
                                    {
                                        throw new BedValueException();
                                    }
                            }
                        }
                        else
                        {
                            numIFrameRate.Value = 75;
                            numFrameRate.Value = 25;
                            numBitrate.Value = 4096;
                            numQuality.Value = 1;
                            cbRateControl.SelectedIndex = 1;
                            cbResolution.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        numIFrameRate.Value = 100;
                        numFrameRate.Value = 25;
                        numBitrate.Value = 2048;
                        numQuality.Value = 15;
                        cbRateControl.SelectedIndex = 0;
                        cbEncoderMode.SelectedIndex = 0;
                        cbResolution.SelectedIndex = 0;
                    }
            }
            catch (Exception exc)
            {
                Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(exc);
            }
        }

        /// <summary>
        /// Applies low-bandwidth presets the same way as the LAN handler, through the controls and
        /// their handlers. Most branches set 5 frames per second, a key interval of 25 and 384
        /// bitrate, with 4096 for MJPEG. Failures are published and stop the preset partway.
        /// </summary>
        private void btWanVideoSettings_Click(object sender, EventArgs e)
        {
            try
            {
                if (camera.IsNewModel && !camera.CamModel.ContainsIn(new string[] {"B130"}) &&
                    !camera.CamModel.ContainsIn(B900Cam.B2970Megapixel))
                {
                    // "B2250" uses the H.264 family preset for H.264 or H.265. Any other format
                    // gets 4096 with rate control 0.
                    if (camera.CamModel == "B2250")
                    {
                        if (cbVideoFormat.SelectedItem.ToString() == "H.264" ||
                            cbVideoFormat.SelectedItem.ToString() == "H.265")//H.264, VBR, Quality=Average, Resolution=1280x720 - BitRate=384
                        {
                            numIFrameRate.Value = 25;
                            numFrameRate.Value = 5;
                            numBitrate.Value = 384;
                            numQuality.Value = 4;
                            cbRateControl.SelectedIndex = 1;
                        }
                        else
                        {
                            numIFrameRate.Value = 25;
                            numFrameRate.Value = 5;
                            numBitrate.Value = 4096;
                            numQuality.Value = 4;
                            cbRateControl.SelectedIndex = 0;
                        }
                    }
                    else
                        if (camera.CamModel == "B1720")
                        {
                            numIFrameRate.Value = 25;
                            numFrameRate.Value = 5;
                            numBitrate.Value = 384;
                            numQuality.Value = 4;
                            cbRateControl.SelectedIndex = 1;
                        }
                        else
                        {
                            // Both quality controls are set here too. Index 3 in cbQuality is the
                            // Average or 30-percent entry, depending on the current list.
                            numIFrameRate.Value = 25;
                            numFrameRate.Value = 5;
                            numQuality.Value = 4;
                            cbQuality.SelectedIndex = 3;
                            cbRateControl.SelectedIndex = 1;
                            if (cbVideoFormat.SelectedItem.ToString() == "H.264")
                            {
                                numBitrate.Value = 384;
                            }
                            else
                                if (cbVideoFormat.SelectedItem.ToString() == "MJPEG")
                                {
                                    numBitrate.Value = 4096;
                                }
                                else
                                    if (camera.IsIntercom)
                                    {
                                        numIFrameRate.Value = 25;
                                        numQuality.Value = 4;
                                        numFrameRate.Value = 5;
                                        numBitrate.Value = 384;
                                    }
                                    else
                                    {
                                        throw new BedValueException();
                                    }
                        }
                }
                else
                    if (camera.CamModel == "B-504C")
                    {
                        // "B-504C" and the generic older models use quality 20 and encoder mode 1
                        // with rate control 1.
                        numIFrameRate.Value = 25;
                        numFrameRate.Value = 5;
                        numBitrate.Value = 384;
                        numQuality.Value = 20;
                        cbRateControl.SelectedIndex = 1;
                        cbEncoderMode.SelectedIndex = 1;
                        cbResolution.SelectedIndex = 0;
                    }
                    else
                        if (camera.CamModel.ContainsIn(new string[] { "B130" }) || camera.CamModel.ContainsIn(B900Cam.B2970Megapixel))
                        {
                            if (camera.CamModel == "B2.970F")
                            {
                                numIFrameRate.Value = 25;
                                numFrameRate.Value = 5;
                                numQuality.Value = 4;
                                cbRateControl.SelectedIndex = 1;
                                if (cbVideoFormat.SelectedItem.ToString() == "H.264")
                                {
                                    numBitrate.Value = 384;
                                }
                                else
                                    if (cbVideoFormat.SelectedItem.ToString() == "MJPEG")
                                    {
                                        numBitrate.Value = 4096;
                                    }
                                    else
                                    {
                                        throw new BedValueException();
                                    }
                            }
                            else
                            {
                                numIFrameRate.Value = 25;
                                numFrameRate.Value = 5;
                                numBitrate.Value = 384;
                                numQuality.Value = 2;
                                cbRateControl.SelectedIndex = 0;
                                cbResolution.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            numIFrameRate.Value = 25;
                            numFrameRate.Value = 5;
                            numBitrate.Value = 384;
                            numQuality.Value = 20;
                            cbRateControl.SelectedIndex = 1;
                            cbEncoderMode.SelectedIndex = 1;
                            cbResolution.SelectedIndex = 0;
                        }
            }
            catch (Exception exc)
            {
                Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(exc);
            }
        }

        /// <summary>
        /// Restores per-model default values through the controls and their handlers. Unlike the
        /// other two preset buttons there is no try/catch, so an out-of-range index or value is not
        /// caught here.
        /// </summary>
        private void btDefaultVideoSettings_Click(object sender, EventArgs e)
        {
            if (camera.CamModel.ContainsIn(B900Cam.B2710Series) || 
                camera.CamModel.ContainsIn(B900Cam.B2720Series) ||
                camera.CamModel.ContainsIn(B900Cam.B1710Series) ||
                camera.CamModel.ContainsIn(B900Cam.B1210Series) ||
                camera.CamModel.ContainsIn(new string[] { "B55-3"}) || 
                camera.CamModel.ContainsIn(new string[] { "B85-20" }) ||
                camera.CamModel == "B2250")
            {
                // The stream is selected first. When this moves it from 1 to 0, its handler
                // switches options to fullOpt and reruns LoadFormOptions, so the following format,
                // resolution and quality indexes apply to the main-stream lists.
                cbStreamChouse.SelectedIndex = 0;
                cbVideoFormat.SelectedIndex = 0;
                cbResolution.SelectedIndex = 0;
                cbRateControl.SelectedIndex = 1;
                cbQuality.SelectedIndex = 1;
                // A bitrate of 6144 is above the designer maximum of 3999. It fits only because
                // these models had the maximum raised to 16384 in the constructor or in
                // LoadFormOptions.
                numBitrate.Value = 6144;
                numFrameRate.Value = 25;
                numIFrameRate.Value = 75;
                // Index 2 is the third audio entry. Load uses that same index for audio off on
                // models that are not intercoms.
                cbAudioSource.SelectedIndex = 2;
            }
            else
            if (camera.CamModel.ContainsIn(B900Cam.B2980Megapixel))
            {
                numIFrameRate.Value = 50;
                numFrameRate.Value = 25;
                numBitrate.Value = 1024;
                numQuality.Value = 4;
                cbRateControl.SelectedIndex = 1;
                cbEncoderMode.SelectedIndex = 0;
                cbResolution.SelectedIndex = 0;
            }
            else
                if (camera.IsIntercom)
                {
                    // Intercoms default to the main stream, 30 frames per second (within the
                    // maximum of 30 set for intercoms) and the first audio entry.
                    cbStreamChouse.SelectedIndex = 0;
                    cbVideoFormat.SelectedIndex = 0;
                    cbResolution.SelectedIndex = 0;
                    cbRateControl.SelectedIndex = 1;
                    numIFrameRate.Value = 50;
                    numFrameRate.Value = 30;
                    numBitrate.Value = 1200;
                    numQuality.Value = 4;
                    cbAudioSource.SelectedIndex = 0;
                }
                else
                    if (camera.IsNewModel)
                    {
                        numIFrameRate.Value = 8;
                        numFrameRate.Value = 25;
                        numBitrate.Value = 1024;
                        numQuality.Value = 4;
                        cbRateControl.SelectedIndex = 0;
                        cbResolution.SelectedIndex = 0;
                    }
                    else
                        if (camera.CamModel == "B-504C")
                        {
                            numIFrameRate.Value = 8;
                            numFrameRate.Value = 25;
                            // 3741 stays inside the designer's bitrate range of 32..3999, so it
                            // also works on models whose range was never widened.
                            numBitrate.Value = 3741;
                            numQuality.Value = 8;
                            cbRateControl.SelectedIndex = 0;
                            cbEncoderMode.SelectedIndex = 1;
                            cbResolution.SelectedIndex = 0;
                        }
                        else
                        {
                            numIFrameRate.Value = 8;
                            numFrameRate.Value = 25;
                            numBitrate.Value = 3741;
                            numQuality.Value = 8;
                            cbRateControl.SelectedIndex = 0;
                            cbEncoderMode.SelectedIndex = 1;
                            cbResolution.SelectedIndex = 0;
                        }
        }

        /// <summary>
        /// The frame-rate maximum is set before the init-mode check, so it applies during loading
        /// as well. That gives LoadFormOptions the right upper bound when it clamps. Lowering
        /// Maximum below the current value also lowers that value, which fires
        /// numFrameRate_ValueChanged.
        /// </summary>
        private void cbResolution_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(camera.CamModel == "B2.920" || camera.CamModel == "B2.970" || camera.CamModel == "B2.970F" ||
                camera.CamModel.ContainsIn(B900Cam.B2710Series) || camera.IsIntercom)
            {
                numFrameRate.Maximum = 30;
            }
            else
            {
                numFrameRate.Maximum = 25;
            }
            if (isFormInitMode)
            {
                return;
            }
            // On older models the resolution is the system video format, so the system flag is
            // set. On new models it is a video option.
            if(!camera.IsNewModel)
            {
                soptChanged = true;
            }
            else
            {
                voptChanged = true;
            }
            // The selected text is written at once, including "800x600" unconverted; OK later
            // stores the converted device text.
            if(options is VideoOptions)
                ((VideoOptions)options).ResolutionRepresentation = cbResolution.SelectedItem.ToString();
        }

        /// <summary>
        /// Like the other numeric handlers, this writes the new value straight into whichever
        /// option set options currently refers to, unless the form is still loading.
        /// </summary>
        private void numIFrameRate_ValueChanged(object sender, EventArgs e)
        {
            if (isFormInitMode)
            {
                return;
            }
            voptChanged = true;
            options.KeyInterval = Convert.ToUInt32(numIFrameRate.Value);
        }

        /// <summary>
        /// This has no init-mode check, so loading sets the flag too. Load resets it afterwards.
        /// </summary>
        private void cbAudioSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            aoptChanged = true;
        }

        /// <summary>
        /// Switching stream changes the target object and reloads all controls from it. Edits
        /// already written into the previous set stay there, because the handlers changed that
        /// object directly.
        /// </summary>
        private void cbStreamChouse_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (isFormInitMode)
            {
                return;
            }
            if (cbStreamChouse.SelectedIndex == 0)
            {
                options = fullOpt;
            }
            else
            {
                options = fullOpt.AltVideoStreamOpt;
            }
            LoadFormOptions();
        }

        /// <summary>
        /// Besides recording the encoder type, this enables the controls that fit the format. Index
        /// 1 (Mpeg4) turns off rate control, key interval and the quality combo but keeps
        /// numQuality on. Indexes 0 and 2 turn them all back on.
        /// </summary>
        private void cbVideoFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (isFormInitMode)
            {
                return;
            }
            voptChanged = true;
            if (options is VideoOptions)
            {
                if (cbVideoFormat.SelectedIndex == 0)
                {
                    ((VideoOptions)options).EncType = VideoFormat.H264;
                    cbRateControl.Enabled = true;
                    numIFrameRate.Enabled = true;
                    cbQuality.Enabled = true;
                    numQuality.Enabled = true;
                }
                else if (cbVideoFormat.SelectedIndex == 1)
                {
                    ((VideoOptions)options).EncType = VideoFormat.Mpeg4;
                    cbRateControl.Enabled = false;
                    numIFrameRate.Enabled = false;
                    cbQuality.Enabled = false;
                    numQuality.Enabled = true;
                }
                else
                    if (cbVideoFormat.SelectedIndex == 2)
                    {
                        ((VideoOptions)options).EncType = VideoFormat.MJPEG;
                        cbRateControl.Enabled = true;
                        numIFrameRate.Enabled = true;
                        cbQuality.Enabled = true;
                        numQuality.Enabled = true;
                    }
            }
        }

        /// <summary>
        /// Stores the frame rate as a float. The control's range already keeps it within the bounds
        /// set by the resolution handler.
        /// </summary>
        private void numFrameRate_ValueChanged(object sender, EventArgs e)
        {
            if (isFormInitMode)
            {
                return;
            }
            voptChanged = true;
            options.FrameRate = Convert.ToSingle(numFrameRate.Value);
        }

        /// <summary>
        /// Stores the bitrate as an unsigned integer. The value is inside the control's range,
        /// which depends on the model.
        /// </summary>
        private void numBitrate_ValueChanged(object sender, EventArgs e)
        {
            if (isFormInitMode)
            {
                return;
            }
            voptChanged = true;
            options.Bitrate = Convert.ToUInt32(numBitrate.Value);
        }

        /// <summary>
        /// Used for models whose quality is edited in the numeric box. The value stays within the
        /// control range, 1..31 by default or 1..6 on new models.
        /// </summary>
        private void numQuality_ValueChanged(object sender, EventArgs e)
        {
            if (isFormInitMode)
            {
                return;
            }
            voptChanged = true;
            options.Quality = Convert.ToByte(numQuality.Value);
        }

        /// <summary>
        /// The designer wires both the rate-control and the encoder-mode combos to this handler, so
        /// either change re-encodes BitflowType. For these series it first rebuilds the quality
        /// list and reselects the stored quality; a stored quality of 0 gives index -1 and clears
        /// the selection.
        /// </summary>
        private void cbRateControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (isFormInitMode)
            {
                return;
            }
            voptChanged = true;
            if (camera.CamModel.ContainsIn(B900Cam.B2720Series) || camera.CamModel.ContainsIn(B900Cam.B2710Series) ||
                camera.CamModel.ContainsIn(B900Cam.B1710Series) || camera.CamModel.ContainsIn(B900Cam.B1210Series) ||
                camera.CamModel.ContainsIn(new string[] {"B2250", "B85-20"}))
            {
                EnableSettingsForRateControl(cbRateControl.SelectedIndex);
                cbQuality.SelectedIndex = options.Quality - 1;
            }
            // Same table as OK. For example, an older model with encoder mode 1 and rate control 0
            // gets 16, while a new model gets 1 whatever the encoder mode.
            if (cbEncoderMode.SelectedIndex == 0)
            {
                if (cbRateControl.SelectedIndex == 0)
                {
                    if (camera.IsNewModel)
                    {
                        options.BitflowType = 1;
                    }
                    else
                    {
                        options.BitflowType = 0;
                    }
                }
                else
                {
                    if (camera.IsNewModel)
                    {
                        options.BitflowType = 0;
                    }
                    else
                    {
                        options.BitflowType = 1;
                    }
                }
            }
            else
            {
                if (cbRateControl.SelectedIndex == 0)
                {
                    if (camera.IsNewModel)
                    {
                        options.BitflowType = 1;
                    }
                    else
                    {
                        options.BitflowType = 16;
                    }
                }
                else
                {
                    if (camera.IsNewModel)
                    {
                        options.BitflowType = 0;
                    }
                    else
                    {
                        options.BitflowType = 17;
                    }
                }
            }
        }

        /// <summary>
        /// Converts the 0-based list index back to the 1-based device value, so index 3 stores 4.
        /// It is skipped while loading.
        /// </summary>
        private void cbQuality_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (isFormInitMode)
            {
                return;
            }
            voptChanged = true;
            options.Quality = Convert.ToByte(cbQuality.SelectedIndex + 1);
        }
    }
}
