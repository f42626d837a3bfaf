/*
 * Edits one camera's settings object in a tabbed dialog: system and transport protocol,
 * per-profile video coding, audio, the washer and wiper program, and up to three output contacts.
 * The caller passes the BSeriesOptions to the constructor and fills the capability tables (video
 * coding per TV system, system, audio, washer and output-contact defaults) through the public
 * properties before the form loads. The Load handler checks that these tables match the settings,
 * chooses a current profile and its coding capabilities, and then loadFormOptions copies the
 * settings into the controls while initMode is set. Outside initMode, each control handler writes
 * straight into BSeriesSettings or the current profile and raises the matching *Changed flag. The
 * Default button resets only the selected tab's group, and OK passes the edited object to
 * OnSaveSettingsNeeded.
 */
using Peldatro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace b900Cam
{
    using Peldatro.Camera;
    using VideoSource;

    /// <summary>
    /// BSeriesVideoSettingsForm class
    /// </summary>
    /// 
    internal partial class BSeriesVideoSettingsForm : BaseDeviceSettingsForm
    {
        /// <summary>
        /// Presets offered for the washer program. Load replaces a null list with an empty one. The
        /// washer controls show the configured values, and the active checkbox is set, only when
        /// this list is non-empty.
        /// </summary>
        private List<PresetDescription> presetNameList;
        /// <summary>
        /// The profile the video controls currently edit. The video handlers write into its
        /// ProfileOptions. Load falls back to the first profile, and
        /// profileComboBox_SelectionChange switches it.
        /// </summary>
        private BSeriesProfile curProfile;
        /// <summary>
        /// The main profile's resolution, used to choose coding capabilities for profiles other
        /// than index 0 and to filter the per-TV-system list in changeProfilesOptions. It is
        /// updated when the resolution of a profile with IsDefaultProfileKey changes.
        /// </summary>
        private VideoResolution curMainProfileResolution;
        private Support.SystemOptionsStandart systemOptionsParameters;
        /// <summary>
        /// For each TV system, a list of coding-capability entries, each tagged with a ProfileIndex
        /// and an optional MainProfileResolution. Load requires one key per supported TV system.
        /// </summary>
        private Dictionary<TVSystem, List<Support.VcsListItem>> videoCodingParams;
        /// <summary>
        /// Capabilities for curProfile under the current TV system. They drive panel visibility,
        /// list contents, numeric ranges and the values that Default restores.
        /// </summary>
        private Support.VideoCodingStandart curVideoCodingParams;
        /// <summary>
        /// Per-contact default values, matched to the contact controls by NumberContact when
        /// Default is pressed on the output contacts tab.
        /// </summary>
        private Support.OutputContactProgramStandart[] outputContactProgramParams;
        /// <summary>
        /// Both constructors set this to true. When it is true, VBR rate control shows the
        /// deviation list in place of the quality list, and the encoder-mode panel is hidden.
        /// </summary>
        private bool isMegaPixelCamera;
        /// <summary>
        /// Set while code fills controls. Each handler except washerActiveComboBox_CheckedChanged
        /// returns at once while it is set, so loading the form raises no change flags and writes
        /// nothing back.
        /// </summary>
        private bool initMode;
        /// <summary>
        /// Re-entry guard for washerActiveComboBox_CheckedChanged, which can uncheck its own
        /// checkbox and would otherwise run its body a second time.
        /// </summary>
        private bool activeComboBoxMode;
        private Support.AudioOptionsStandart audioOptionsParameters;
        /// <summary>
        /// Washer and wiper limits and defaults in milliseconds. They are divided by 1000 for the
        /// numeric boxes, which show seconds.
        /// </summary>
        private WasherConfigurationOptions washerConfigurationOptions;
    

        /// <summary>
        /// The settings being edited. Handlers change this object in place, and OK hands the same
        /// object to the save callback.
        /// </summary>
        public BSeriesOptions BSeriesSettings { get; private set; }

        /// <summary>
        /// Audio capabilities. Load throws if the settings carry AudioOptions but this is null.
        /// </summary>
        public Support.AudioOptionsStandart AudioOptionsParameters
        {
            get { return audioOptionsParameters; }
            set { audioOptionsParameters = value; }
        }

        public WasherConfigurationOptions WasherConfigurationOptions
        {
            get { return washerConfigurationOptions; }
            set { washerConfigurationOptions = value; }
        }

        public List<PresetDescription> PresetNameList
        {
            get { return presetNameList; }
            set { presetNameList = value; }
        }

        public BSeriesProfile CurrentProfile
        {
            get { return curProfile; }
            set { curProfile = value; }
        }

        /// <summary>
        /// Can be set before the form loads to preselect the main resolution; otherwise Load takes
        /// it from the current profile.
        /// </summary>
        public VideoResolution CurrentMainProfileResolution
        {
            get { return curMainProfileResolution; }
            set { curMainProfileResolution = value; }
        }

        public Support.SystemOptionsStandart SystemOptionsParameters
        {
            get { return systemOptionsParameters; }
            set { systemOptionsParameters = value; }
        }

        /// <summary>
        /// The capability table keyed by TV system. When no TV system option is supported, it must
        /// hold exactly one key.
        /// </summary>
        public Dictionary<TVSystem, List<Support.VcsListItem>> VideoCodingParameters
        {
            get { return videoCodingParams; }
            set { videoCodingParams = value; }
        }

        /// <summary>
        /// Can be preset by the caller; otherwise Load takes the first PAL entry.
        /// </summary>
        public Support.VideoCodingStandart CurentVideoCodingParameters
        {
            get { return curVideoCodingParams; }
            set { curVideoCodingParams = value; }
        }

        public Support.OutputContactProgramStandart[] OutputContactProgramParams
        {
            get { return outputContactProgramParams; }
            set { outputContactProgramParams = value; }
        }

        /// <summary>
        /// Overrides the constructor's true. It must be set before Load, because loadProfileOptions
        /// reads it to choose between quality and deviation and to show or hide the encoder mode.
        /// </summary>
        public bool IsMegaPixelCamera
        {
            get { return isMegaPixelCamera; }
            set { isMegaPixelCamera = value; }
        }

        /// <summary>
        /// The BSeriesVideoSettingsForm constructor
        /// </summary>
        /// <param name="config">The BSeriesConfiguration</param>
        public BSeriesVideoSettingsForm(BSeriesOptions config)
        {
            // InitializeComponent must run first, because the field assignments and the icon below
            // need the controls to exist.
            InitializeComponent();
            // The object is kept as given, not copied. Load reads its Profiles at once, so a null
            // config ends in a NullReferenceException there.
            BSeriesSettings = config;
            Icon = OEMResources.Items.FormIcon;
            isMegaPixelCamera = true;
        }

        /// <summary>
        /// Builds the same form without settings. BSeriesSettings has a private setter, so with
        /// this constructor it stays null.
        /// </summary>
        public BSeriesVideoSettingsForm()
        {
            InitializeComponent();
            Icon = OEMResources.Items.FormIcon;
            isMegaPixelCamera = true;
        }

        /// <summary>
        /// Regulates readonly controls
        /// </summary>
        private void regulateReadOnlyControls()
        {
            // Turns the editing containers on or off from the base class ReadOnly flag. The
            // protocol panel, profile list, radio groups, washer active checkbox, preset list and
            // output contacts are outside these containers, so this method does not change them.
            tvSystemPanel.Enabled = !ReadOnly;
            videoSettingsFLP.Enabled = !ReadOnly;
            audioSettingsGroupBox.Enabled = !ReadOnly;
            washerTLP.Enabled = !ReadOnly;
            defaultButton.Enabled = !ReadOnly;             
        }

        /// <summary>
        /// Calculate rate control settings for choice of video format
        /// </summary>
        /// <param name="rateControl">Rate contro</param>
        private Tuple<Control, bool> rateControlSettingsForVideoFormat(RateControl rateControl)
        {
            // Chooses which control holds the quality value for a rate control, and whether the
            // capabilities allow it. Starts with the quality panel, for example CBR on any camera.
            Tuple<Control, bool> retVal = new Tuple<Control, bool>(qualityPanel, curVideoCodingParams.QualitySupported);
            // Only a megapixel camera in VBR mode switches to the deviation panel and its
            // DeviationSupported flag. For example, VBR gives (deviationPanel,
            // DeviationSupported).
            if (isMegaPixelCamera && rateControl == RateControl.VBR)
            {
                retVal = new Tuple<Control, bool>(deviationPanel, curVideoCodingParams.DeviationSupported);
            }
            return retVal;            
        }

        /// <summary>
        /// Shows the quality or the deviation panel for a rate control. Through isQuality it tells
        /// the caller which combo box holds the profile's Quality index. On a megapixel camera, a
        /// rate control other than CBR or VBR leaves visibility as it was and reports quality.
        /// </summary>
        private void enableSettingsForRateControl(RateControl rateControl, out bool isQuality)
        {
            isQuality = true;
            if (isMegaPixelCamera)
            {
                switch (rateControl)
                {
                    case RateControl.CBR:
                        qualityPanel.Visible = curVideoCodingParams.QualitySupported;
                        deviationPanel.Visible = false;
                        break;
                    case RateControl.VBR:
                        deviationPanel.Visible = curVideoCodingParams.DeviationSupported;
                        qualityPanel.Visible = false;
                        isQuality = false;
                        break;
                }
            }
            else
            {
                qualityPanel.Visible = curVideoCodingParams.QualitySupported;
                deviationPanel.Visible = false;
            }
        }

        /// <summary>
        /// Get the current video coding params standart
        /// </summary>
        /// <param name="indexProfile">Index profile</param>
        /// <param name="tvSystem">Tv system</param>
        private Support.VideoCodingStandart getCurrentVideoCodingParams(int indexProfile, TVSystem tvSystem)
        {  
            // Looks up the coding capabilities for a profile index under one TV system. First()
            // throws InvalidOperationException when nothing matches, and a TV system missing from
            // the table throws NotSupportedException carrying its name.
            Support.VideoCodingStandart retVal = null;
            if (videoCodingParams.ContainsKey(tvSystem))
            {
                // Profile 0 is matched by index alone.
                if (indexProfile == 0)
                {
                    retVal = videoCodingParams[tvSystem].Where(item => item.ProfileIndex == indexProfile).Select(item => item.VideoCodingStandart).First();
                }
                else
                {
                    // Every other profile index must also match curMainProfileResolution, so the
                    // same index can map to different capabilities depending on the main stream's
                    // resolution.
                    retVal = videoCodingParams[tvSystem].Where(item => item.ProfileIndex == indexProfile && item.MainProfileResolution == curMainProfileResolution).
                        Select(item => item.VideoCodingStandart).First();
                }
            }
            else
            {
                throw new NotSupportedException(tvSystem.GetName());
            }

            return retVal;          
        }

        /// <summary>
        /// Checks the video format is h264
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>True - if video format is h264; othewise - false</returns>
        private bool isVideoFormatH264(string value)
        {
           // Compares the combo text with the enum's display name from GetName, so list items must
           // use exactly those names. A null value throws.
           return value.ToString() == StreamFormat.H264.GetName();
        }

        /// <summary>
        /// Checks the video format is H265
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>True - if video format is H265; othewise - false</returns>
        private bool isVideoFormatH265(string value)
        {
            return value.ToString() == StreamFormat.H265.GetName();
        }                
        
        /// <summary>
        /// Checks the video format is MJPEG
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>True - if video format is MJPEG; othewise - false</returns>
        private bool isVideoFormatMJPEG(string value)
        {
            return value.ToString() == StreamFormat.MJPEG.GetName();
        }

        /// <summary>
        /// Checks the video format is H264 or H265
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>True - if video format is H264 or H265; othewise - false</returns>
        private bool isVideoFormatH26x(string value)
        {
            // True for either H264 or H265. Callers use it to decide whether key interval, rate
            // control and quality apply to the selected format.
            return value.ToString() == StreamFormat.H264.GetName() ||
                   value.ToString() == StreamFormat.H265.GetName();
        }

        /// <summary>
        /// Load sampling rate from configuration
        /// </summary>
        private void loadSamplingRate(StreamFormat audioFormat)
        {
            // Rebuilds the sampling-rate list for an audio format from the ';'-separated
            // SamplingFreqAvailable string.
            samplingRatePanel.Visible = audioOptionsParameters.SamplingFreqSupported;
            if (audioOptionsParameters.SamplingFreqSupported)
            {
                samplingRateComboBox.Items.Clear();
                string[] samplingRateItems = audioOptionsParameters.SamplingFreqAvailable.Split(';');
                const string rate8KHz = "8000";
                const string rate32KHz = "32000";

                // With PCMA and "8000" available, the list holds only "8000". For example,
                // "8000;16000" becomes just "8000".
                if (audioFormat == StreamFormat.PCMA && samplingRateItems.Contains(rate8KHz))
                {
                    samplingRateComboBox.Items.Add(rate8KHz);
                    samplingRateComboBox.SelectedItem = rate8KHz;
                }
                else if(audioFormat == StreamFormat.snygofra16khz && samplingRateItems.Contains(rate32KHz))
                {
                    samplingRateComboBox.Items.Add(rate32KHz);
                    samplingRateComboBox.SelectedItem = rate32KHz;
                }
                else
                {                    
                    // Otherwise every available rate is offered, and the current SamplingFreq is
                    // selected by its string form, so 16000 must appear as "16000". Outside
                    // initMode, each SelectedItem assignment in this method raises
                    // samplingRateComboBox_SelectionChange, which writes the shown rate back to
                    // the settings.
                    samplingRateComboBox.Items.AddRange(samplingRateItems);
                    samplingRateComboBox.SelectedItem = BSeriesSettings.AudioOptions.SamplingFreq.ToString();
                }                
            }
        }

        /// <summary>
        /// Sets the deafult system otions
        /// </summary>
        private void defaultSystemOptions()
        {
            // Restores the system defaults. A SelectedIndex assignment raises its handler only
            // when the index actually changes. A TV system change then recomputes the coding
            // capabilities and revalidates every profile through tvSystemComboBox_SelectionChange.
            if (systemOptionsParameters != null)
            {
                if (!ReadOnly)
                {
                    if (systemOptionsParameters.TVSystemSupported)
                    {
                        tvSystemComboBox.SelectedIndex = systemOptionsParameters.TVSystemDefault;
                    }

                    // Marked changed even when the TV system is not supported, because Default was
                    // pressed on this tab.
                    BSeriesSettings.SystemOptionsChanged = true;
                }
                                            
                // Applied even in read-only mode. The protocol handler then copies the default
                // into TransportProtocol.
                protocolComboBox.SelectedIndex = systemOptionsParameters.TransportProtocolTypeDefault;
                
            }                            
        }

        /// <summary>
        /// Sets the deafult video options
        /// </summary>
        private void defaultVideoOptions()
        {
            // Restores the current profile's video defaults by driving the controls, so each
            // control's handler writes the value into curProfile.
            if (ReadOnly) { return; }

            if (curVideoCodingParams != null)
            {                
                if (curVideoCodingParams.VideoFormatSupported)
                {
                    // The format comes first, so its handler sets panel visibility before the
                    // remaining defaults are applied.
                    videoFormatComboBox.SelectedIndex = curVideoCodingParams.VideoFormatDefault;            
                }
                if (curVideoCodingParams.ResolutionSupported)
                {                    
                    resolutionComboBox.SelectedIndex = curVideoCodingParams.ResolutionDefault;                    
                }
                if (curVideoCodingParams.RateControlSupported)
                {
                    // The rate control is set before the quality default, so the VBR check below
                    // reads the rate control that its handler has just stored in curProfile.
                    rateControlComboBox.SelectedIndex = curVideoCodingParams.RateControlDefault;
                }
                if (curVideoCodingParams.QualitySupported)
                {
                    // The same QualityDefault index goes to the deviation list under megapixel VBR
                    // and to the quality list otherwise, because both lists store their index in
                    // the single Quality field.
                    if (isMegaPixelCamera && curProfile.ProfileOptions.RateControl == RateControl.VBR)
                    {
                        deviationComboBox.SelectedIndex = curVideoCodingParams.QualityDefault;
                    }
                    else
                    {
                        qualityComboBox.SelectedIndex = curVideoCodingParams.QualityDefault;
                    }                
                }
                if (curVideoCodingParams.BitrateSupported)
                {
                    videoBitrateNUD.SetValidateValue(curVideoCodingParams.BitrateDefault);                    
                }
                if (curVideoCodingParams.FramerateSupported)
                {
                    frameRateNUD.SetValidateValue(curVideoCodingParams.FramerateDefault);                    
                }
                if (curVideoCodingParams.KeyIntervalSupported)
                {
                    iFrameRateNUD.SetValidateValue(curVideoCodingParams.KeyIntervalDefault);                    
                }

                // Set whenever capabilities exist, even if no control value changed.
                BSeriesSettings.ProfilesChanged = true;
            }
        }

        /// <summary>
        /// Sets the deafult audio options
        /// </summary>
        private void defaultAudioOptions()
        {
            // Restores audio defaults through the controls; their handlers write into
            // AudioOptions.
            if (ReadOnly) { return; }

            if (audioOptionsParameters != null)
            {
                if (audioOptionsParameters.AudioOnSupported)
                {
                    audioOnCheckBox.Checked = audioOptionsParameters.AudioOnDefault;
                }
                if (audioOptionsParameters.SourceSupported)
                {
                    sourceComboBox.SelectedIndex = audioOptionsParameters.SourceDefault;
                }
                if (audioOptionsParameters.AudioFormatSupported)
                {
                    // Setting the format first lets its handler rebuild the sampling-rate list
                    // with loadSamplingRate. SamplingFreqDefault below then indexes that rebuilt
                    // list, which for PCMA or snygofra16khz can hold a single rate.
                    audioFormatComboBox.SelectedIndex = audioOptionsParameters.AudioFormatDefault;
                }
                if (audioOptionsParameters.AudioBitrateSupported)
                {
                    audioBitrateComboBox.SelectedIndex = audioOptionsParameters.AudioBitrateDefault;
                }
                if (audioOptionsParameters.SamplingFreqSupported)
                {
                    samplingRateComboBox.SelectedIndex = audioOptionsParameters.SamplingFreqDefault;
                }
                if (audioOptionsParameters.AudioInVolumeSupported)
                {                    
                    audioInVolumeNUD.SetValidateValue(audioOptionsParameters.AudioInVolumeDefault);                    
                }
                if (audioOptionsParameters.AudioOutVolumeSupported)
                {
                    audioOutVolumeNUD.SetValidateValue(audioOptionsParameters.AudioOutVolumeDefault);           
                }                

                BSeriesSettings.AudioOptionsChanged = true;
            }                    
        }

        /// <summary>
        /// Sets the deafult watcher options
        /// </summary>
        private void defaultWasherOptions()
        {
            // Restores washer and wiper defaults in seconds. The decimal cast comes before the
            // division so fractions survive. For example, 2500 ms gives 2.5, where integer
            // division would give 2.
            if (ReadOnly) { return; }

            if (washerConfigurationOptions != null)
            {
                washerDelayNUD.SetValidateValue((decimal)washerConfigurationOptions.WasherDelayDefault / 1000);
                washerDurationNUD.SetValidateValue((decimal)washerConfigurationOptions.WasherDurationDefault / 1000);
                washerNumberNUD.SetValidateValue(washerConfigurationOptions.WasherQuantoDefault);
                washerIntervalNUD.SetValidateValue((decimal)washerConfigurationOptions.WasherIntervalDefault / 1000);
                wiperDelayNUD.SetValidateValue((decimal)washerConfigurationOptions.BrushDelayDefault / 1000);
                wiperDurationNUD.SetValidateValue((decimal)washerConfigurationOptions.BrushDurationDefault / 1000);
                // Unchecking runs washerActiveComboBox_CheckedChanged, which sets WasherIsActive
                // to false and disables the options panel.
                washerActiveComboBox.Checked = false;
                
                BSeriesSettings.WasherOptionsChanged = true;
            }                                        
        }

        /// <summary>
        /// Restores output-contact defaults and does not check ReadOnly. A control whose
        /// NumberContact has no entry in outputContactProgramParams keeps its current values.
        /// </summary>
        private void defaultOutputContactsOptions()
        {   
            if (outputContactProgramParams != null)
            {
                OutputContactControl[] outputContacts = GetOutputContactControls();
                for (int iContact = 0; iContact < outputContacts.Length; iContact++)
                {
                    // Matching is by contact number, not by array position, so the order of the
                    // parameter array does not matter.
                    var contact = outputContactProgramParams.FirstOrDefault(item => item.NumberContact == outputContacts[iContact].NumberContact);
                    if(contact != null)
                    {
                        outputContacts[iContact].TypeContact = contact.TypeContactDefault;
                        outputContacts[iContact].TitleContact = contact.TitleDefault;                        
                        outputContacts[iContact].EnabledContact = contact.EnabledDefault;
                        outputContacts[iContact].ConfirmClosureContact = contact.ConfirmClosureDefault;
                    }                    
                }
                
                // The flag is set even if no control matched an entry.
                BSeriesSettings.OutputContactProgramListChanged = true;
            }            
        }

        /// <summary>
        /// Handles the Load event of the videoSetForm control
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        private void videoSetForm_Load(object sender, EventArgs e)
        {
            // Every missing or inconsistent input is reported as ArgumentNullException naming the
            // input, before any control is filled.
            if (BSeriesSettings.Profiles == null || BSeriesSettings.Profiles.Count == 0)
            {
                throw new ArgumentNullException("Profiles");
            }
            if (BSeriesSettings.SystemOptions != null && systemOptionsParameters == null)
            {
                throw new ArgumentNullException("SystemOptionsParameters ");
            }

            // One TV system is assumed when TV system choice is unsupported. Then the coding table
            // must hold exactly one key.
            int countTvSystemSupported = 1;
            if(systemOptionsParameters != null && systemOptionsParameters.TVSystemSupported)
            {
                // For example, two ';'-separated names give 2, so videoCodingParams must have
                // exactly two keys.
                string[] tvSystemsSupported = systemOptionsParameters.TVSystemAvailable.Split(';');
                countTvSystemSupported = tvSystemsSupported.Length;
            }

            if(videoCodingParams == null || videoCodingParams.Count == 0 || countTvSystemSupported != videoCodingParams.Count)
            {
                throw new ArgumentNullException("VideoCodingParameters");
            }

            if (BSeriesSettings.AudioOptions != null && audioOptionsParameters == null)
            {
                throw new ArgumentNullException("AudioOptionsParameters");
            }

            if (BSeriesSettings.OutputContactProgramList != null && outputContactProgramParams == null)
            {
                throw new ArgumentNullException("OutputContactProgramParams");
            }

            if (BSeriesSettings.WasherConfiguration != null && washerConfigurationOptions == null)
            {
                throw new ArgumentNullException("WasherConfigurationOptions");
            }

            if (presetNameList == null)
            {
                presetNameList = new List<PresetDescription>();                
            }

            if (curProfile == null)
            {
                // Defaults to the first profile. The cast throws InvalidCastException if that
                // profile is not a BSeriesProfile.
                curProfile = (BSeriesProfile)BSeriesSettings.Profiles.FirstOrDefault();
            }

            if (curMainProfileResolution == null)
            {
                curMainProfileResolution = curProfile.ProfileOptions.Resolution;
            }

            if (curVideoCodingParams == null)
            {
                // Takes the first PAL entry, whichever profile it belongs to. A table without a
                // PAL key throws KeyNotFoundException here.
                curVideoCodingParams = videoCodingParams[TVSystem.PAL].FirstOrDefault().VideoCodingStandart;
            }

            // Sets the enabled state of the containers before loadFormOptions fills and shows
            // them.
            regulateReadOnlyControls();
            loadFormOptions();
        }
                
        /// <summary>
        /// Changes the profiles options
        /// </summary> 
        private void changeProfilesOptions(TVSystem tvSystem)
        {
            // Runs after a TV system change. It revalidates the resolution and frame rate of every
            // profile against the new system and refreshes only those two controls for the current
            // profile.
            try
            {
                initMode = true;
                List<Support.VideoCodingStandart> listVideoCodingStandart;
                if (videoCodingParams.ContainsKey(tvSystem))
                {
                    // Keeps entries with no MainProfileResolution or with the current main
                    // resolution, and relies on their order lining up with the profile list.
                    listVideoCodingStandart = videoCodingParams[tvSystem].Where(item => item.MainProfileResolution == null || item.MainProfileResolution == curMainProfileResolution).
                        Select(item => item.VideoCodingStandart).ToList();                    
                }
                else
                {
                    throw new NotSupportedException(tvSystem.GetName());
                }            

                // Pairs profile i with entry i. If there are fewer entries than profiles, the
                // index throws, and the catch below publishes the error and stops the loop.
                for (int i = 0; i < BSeriesSettings.Profiles.Count; i++)
                {
                    Support.VideoCodingStandart videoCoding = listVideoCodingStandart[i];
                    BSeriesProfile profile = (BSeriesProfile)BSeriesSettings.Profiles[i];

                    if (profile.Name == curProfile.Name)
                    {
                        resolutionPanel.Visible = videoCoding.ResolutionSupported;
                    }
                    if (videoCoding.ResolutionSupported)
                    {
                        string[] resolutionItems = videoCoding.ResolutionAvailable.Split(';');

                        // A resolution the new system does not offer is replaced by its default.
                        // For example, ResolutionDefault 1 picks the second ';'-separated item,
                        // and the profile is marked changed.
                        if (!resolutionItems.Contains(profile.ProfileOptions.ResolutionRepresentation))
                        {
                            profile.ProfileOptions.ResolutionRepresentation = resolutionItems[videoCoding.ResolutionDefault];
                            BSeriesSettings.ProfilesChanged = true;                                    
                        }
                        // Only the profile on screen refreshes the resolution list; the other
                        // profiles are corrected only in the data.
                        if (profile.Name == curProfile.Name)
                        {
                            resolutionComboBox.Items.Clear();
                            resolutionComboBox.Items.AddRange(resolutionItems);
                            resolutionComboBox.SelectedItem = profile.ProfileOptions.ResolutionRepresentation;
                        }
                    }                    

                    if (profile.Name == curProfile.Name)
                    {
                        frameRatePanel.Visible = videoCoding.FramerateSupported;
                    }
                    if (videoCoding.FramerateSupported)
                    {
                        // Only a frame rate above the new maximum is replaced, and it is replaced
                        // by the default, not by the maximum. For example, 30 with a maximum of 25
                        // becomes FramerateDefault.
                        if (profile.ProfileOptions.FrameRate > videoCoding.FramerateMax)
                        {
                            profile.ProfileOptions.FrameRate = videoCoding.FramerateDefault;
                            BSeriesSettings.ProfilesChanged = true;
                        }                        
                        if (profile.Name == curProfile.Name)
                        {
                            // The range is set before the value, so SetValidateValue checks
                            // against the new limits.
                            frameRateNUD.Minimum = videoCoding.FramerateMin;
                            frameRateNUD.Maximum = videoCoding.FramerateMax;
                            frameRateNUD.SetValidateValue((decimal)profile.ProfileOptions.FrameRate);
                        }
                    }                       
                }
            }
            catch (Exception ex)
            {
                // Errors are published through the exception manager and then swallowed, so the
                // dialog stays open with whatever was filled in. The finally block always clears
                // initMode.
                Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(ex);
            }
            finally
            {
                initMode = false;
            }
        }

        /// <summary>
        /// Loads the profile options
        /// </summary> 
        private void loadProfileOptions()
        {            
            // Fills every video control for curProfile from curVideoCodingParams while initMode
            // blocks the handlers. Where a stored value is outside the capabilities, it repairs
            // the profile and marks profiles changed.
            try
            {
                initMode = true;

                videoFormatPanel.Visible = curVideoCodingParams.VideoFormatSupported;
                if (curVideoCodingParams.VideoFormatSupported)
                {
                    videoFormatComboBox.Items.Clear();
                    string[] videoFormatItems = curVideoCodingParams.VideoFormatAvailable.Split(';');
                    videoFormatComboBox.Items.AddRange(videoFormatItems);
                    // Selects the format by display name, so the available list must use the same
                    // names as GetName.
                    videoFormatComboBox.SelectedItem = curProfile.ProfileOptions.VideoFormat.GetName();
                }

                // The H264 profile panel is always hidden here.
                h264ProfilePanel.Visible = false;                

                resolutionPanel.Visible = curVideoCodingParams.ResolutionSupported;
                if (curVideoCodingParams.ResolutionSupported)
                {
                    string[] resolutionItems = curVideoCodingParams.ResolutionAvailable.Split(';');

                    // A resolution outside the list is replaced with the default only when a TV
                    // system option is supported; otherwise the stored value is kept as it is.
                    if (systemOptionsParameters != null && systemOptionsParameters.TVSystemSupported && 
                        !resolutionItems.Contains(curProfile.ProfileOptions.ResolutionRepresentation))
                    {
                        curProfile.ProfileOptions.ResolutionRepresentation = resolutionItems[curVideoCodingParams.ResolutionDefault];
                        BSeriesSettings.ProfilesChanged = true;
                    }

                    resolutionComboBox.Items.Clear();
                    resolutionComboBox.Items.AddRange(resolutionItems);
                    resolutionComboBox.SelectedItem = curProfile.ProfileOptions.ResolutionRepresentation;
                }

                frameRatePanel.Visible = curVideoCodingParams.FramerateSupported;
                if (curVideoCodingParams.FramerateSupported)
                {
                    // As in changeProfilesOptions, only a rate above the maximum is reset to the
                    // default before the range is applied.
                    if (curProfile.ProfileOptions.FrameRate > curVideoCodingParams.FramerateMax)
                    {
                        curProfile.ProfileOptions.FrameRate = curVideoCodingParams.FramerateDefault;
                        BSeriesSettings.ProfilesChanged = true;
                    }
                    frameRateNUD.Minimum = curVideoCodingParams.FramerateMin;
                    frameRateNUD.Maximum = curVideoCodingParams.FramerateMax;
                    frameRateNUD.SetValidateValue((decimal)curProfile.ProfileOptions.FrameRate);
                }

                if (curVideoCodingParams.KeyIntervalSupported)
                {                    
                    if(curVideoCodingParams.VideoFormatSupported)
                    {
                        // Depends on the format selected above, which is why formats are loaded
                        // first. Without format support, the panel keeps its previous visibility.
                        iFrameRatePanel.Visible = isVideoFormatH26x(videoFormatComboBox.SelectedItem.ToString());  
                    }

                    iFrameRateNUD.Minimum = curVideoCodingParams.KeyIntervalMin;
                    iFrameRateNUD.Maximum = curVideoCodingParams.KeyIntervalMax;
                    // The stored key interval is kept only if it passes IsValidateValue for the
                    // new range; otherwise the default is written to both the control and the
                    // profile.
                    if(iFrameRateNUD.IsValidateValue(curProfile.ProfileOptions.KeyInterval))
                    {
                        iFrameRateNUD.Value = curProfile.ProfileOptions.KeyInterval;                    
                    }
                    else
                    {
                        iFrameRateNUD.Value = curProfile.ProfileOptions.KeyInterval = (uint)curVideoCodingParams.KeyIntervalDefault;
                        BSeriesSettings.ProfilesChanged = true;
                    }
                    
                    
                }
                else
                {
                    iFrameRatePanel.Visible = false;
                }

                if(curVideoCodingParams.RateControlSupported)
                {
                    if(curVideoCodingParams.VideoFormatSupported)
                    {
                        rateControlPanel.Visible = isVideoFormatH26x(videoFormatComboBox.SelectedItem.ToString()); 
                    }

                    rateControlComboBox.Items.Clear();
                    string[] rateControlItems = curVideoCodingParams.RateControlAvailable.Split(';');
                    rateControlComboBox.Items.AddRange(rateControlItems);
                    // Selects the stored rate control by display name, using the same naming rule
                    // as the format list.
                    rateControlComboBox.SelectedItem = curProfile.ProfileOptions.RateControl.GetName();
                }
                else
                {
                    rateControlPanel.Visible = false;
                }
                               
                bitratePanel.Visible = curVideoCodingParams.BitrateSupported;                    
                if (curVideoCodingParams.BitrateSupported)
                {
                    videoBitrateNUD.Minimum = curVideoCodingParams.BitrateMin;
                    videoBitrateNUD.Maximum = curVideoCodingParams.BitrateMax;
                    videoBitrateNUD.SetValidateValue(curProfile.ProfileOptions.Bitrate);
                }

                // Shows the quality or the deviation panel for the stored rate control, and learns
                // which list holds the Quality index.
                bool isQuality;
                enableSettingsForRateControl(curProfile.ProfileOptions.RateControl, out isQuality);
                // Both lists are filled whatever the rate control, so switching rate control later
                // only changes selection and visibility.
                qualityComboBox.Items.Clear();
                string[] qualityItems = curVideoCodingParams.QualityAvailable.Split(';');
                qualityComboBox.Items.AddRange(qualityItems);
                deviationComboBox.Items.Clear();
                string[] deviationItems = curVideoCodingParams.DeviationAvailable.Split(';');
                deviationComboBox.Items.AddRange(deviationItems);

                if (isQuality)
                {
                    if (curVideoCodingParams.QualitySupported)
                    {
                        // Quality is an index into the visible list. For example, a stored 2
                        // selects the third item.
                        qualityComboBox.SelectedIndex = Convert.ToInt32(curProfile.ProfileOptions.Quality);
                        if (curVideoCodingParams.VideoFormatSupported)
                        {
                            qualityPanel.Visible = isVideoFormatH26x(videoFormatComboBox.SelectedItem.ToString());                             
                        }
                    }
                }
                else
                {
                    if (curVideoCodingParams.DeviationSupported)
                    {
                        deviationComboBox.SelectedIndex = Convert.ToInt32(curProfile.ProfileOptions.Quality);
                        if (curVideoCodingParams.VideoFormatSupported)
                        {
                            // For MJPEG, the deviation panel is hidden even when deviation is
                            // supported.
                            deviationPanel.Visible = isVideoFormatH26x(videoFormatComboBox.SelectedItem.ToString());
                        }
                    } 
                }

                // Only cameras that are not megapixel show the encoder mode. Its list holds every
                // EncoderMode value in declaration order, and BitflowType is the index into that
                // order.
                encoderModePanel.Visible = !isMegaPixelCamera;
                if(!isMegaPixelCamera)
                {
                    encoderModeComboBox.Items.Clear();
                    foreach (EncoderMode encoderMode in System.Enum.GetValues(typeof(EncoderMode)))
                    {
                        encoderModeComboBox.Items.Add(encoderMode.GetName());
                    }
                    encoderModeComboBox.SelectedIndex = curProfile.ProfileOptions.BitflowType;                    
                }   
                
                initMode = false;
            }
            catch (Exception ex)
            {
                Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(ex);
            }
            finally
            {
                initMode = false;
            }
        }

        /// <summary>
        /// Update visible controls 
        /// </summary>        
        private void updateVisibleControls()
        {
            // Rebuilds the tab set each load. The base and additional tabs are always present. The
            // washer tab needs a washer configuration, and the contacts tab needs a non-empty
            // contact list.
            videoSettingsTabControl.Controls.Clear();
            videoSettingsTabControl.Controls.Add(baseVideoTabPage);
            videoSettingsTabControl.Controls.Add(aditionalTabPage);
            if(BSeriesSettings.WasherConfiguration != null)
            {
                videoSettingsTabControl.Controls.Add(watcherTabPage);
            }
            if(BSeriesSettings.OutputContactProgramList != null && BSeriesSettings.OutputContactProgramList.Length > 0)
            {
                videoSettingsTabControl.Controls.Add(outputContactsTabPage);
            }
            videoSettingsTabControl.SelectedIndex = 0;

            // Choosing a profile only makes sense with at least two profiles.
            profilePanel.Enabled = BSeriesSettings.Profiles != null && BSeriesSettings.Profiles.Count > 1;
            audioSettingsGroupBox.Visible = (BSeriesSettings.AudioOptions != null);

            // Default starts enabled on every tab. The array is sized after the tabs are added,
            // because there can be two to four of them. For example, three tabs give {true, true,
            // true}.
            defaultButton.Enabled = true;
            bool[] defaultButtonTag = new bool[videoSettingsTabControl.TabCount];
            for (int i = 0; i < defaultButtonTag.Length; i++)
            {
                defaultButtonTag[i] = defaultButton.Enabled;
            }
            // videoSettingsTabControl_Selected and videoSettingsTabControl_Deselected use this
            // array to keep a separate Default state for each tab.
            defaultButton.Tag = defaultButtonTag;            
        }

        /// <summary>
        /// Loads the form options
        /// </summary>       
        private void loadFormOptions()
        {
            // Copies every settings group into the controls while initMode keeps handlers from
            // writing back. It finishes with updateVisibleControls.
            try
            {
                initMode = true;

                if (BSeriesSettings.SystemOptions != null)
                {
                    // Shown only when the device offers a TV system choice; the selection is
                    // matched by display name.
                    tvSystemPanel.Visible = systemOptionsParameters.TVSystemSupported;
                    if (systemOptionsParameters.TVSystemSupported)
                    {
                        tvSystemComboBox.Items.Clear();
                        string[] TVSystemsItems = systemOptionsParameters.TVSystemAvailable.Split(';');
                        tvSystemComboBox.Items.AddRange(TVSystemsItems);
                        tvSystemComboBox.SelectedItem = BSeriesSettings.SystemOptions.SysStandart.GetName();
                    }
                }
                // The protocol list depends only on the system capabilities, so it is filled even
                // when the settings carry no SystemOptions.
                if (systemOptionsParameters != null)
                {
                    protocolComboBox.Items.Clear();
                    string[] TransportProtocolTypeItems = systemOptionsParameters.TransportProtocolTypeAvailable.Split(';');                                       
                    protocolComboBox.Items.AddRange(TransportProtocolTypeItems);
                    protocolComboBox.SelectedItem = BSeriesSettings.TransportProtocol.GetName();
                }

                if (BSeriesSettings.Profiles != null && BSeriesSettings.Profiles.Count > 0)
                {
                    profileComboBox.Items.Clear();
                    
                    foreach (ProfileInfo profile in BSeriesSettings.Profiles)
                    {
                        profileComboBox.Items.Add(profile.Name);
                    }
                    // Selecting by name happens under initMode, so profileComboBox_SelectionChange
                    // does not reload the profile; loadProfileOptions below does that once.
                    profileComboBox.SelectedItem = curProfile.Name;

                    loadProfileOptions();                                        

                    // loadProfileOptions clears initMode on exit, so it is set again before the
                    // audio and remaining controls are filled.
                    initMode = true;
                }                
                
                if (BSeriesSettings.AudioOptions != null)
                {
                    // The audio-on row is always hidden here.
                    audioOnPanel.Visible = false;

                    audioFormatPanel.Visible = audioOptionsParameters.AudioFormatSupported;
                    if (audioOptionsParameters.AudioFormatSupported)
                    {
                        audioFormatComboBox.Items.Clear();
                        string[] audioFormatItems = audioOptionsParameters.AudioFormatAvailable.Split(';');                        
                        audioFormatComboBox.Items.AddRange(audioFormatItems);
                        audioFormatComboBox.SelectedItem = BSeriesSettings.AudioOptions.AudioFormat.GetName();
                    }

                    sourcePanel.Visible = audioOptionsParameters.SourceSupported;
                    if (audioOptionsParameters.SourceSupported)
                    {
                        sourceComboBox.Items.Clear();
                        
                        string[] sourceItems = audioOptionsParameters.SourceAvailable.Split(';');
                        sourceComboBox.Items.AddRange(sourceItems);
                        sourceComboBox.SelectedItem = BSeriesSettings.AudioOptions.Source.GetName();
                    }

                    // Sampling rates are loaded after the format, because the allowed rates depend
                    // on it.
                    loadSamplingRate(BSeriesSettings.AudioOptions.AudioFormat);
                    
                    audioBitratePanel.Visible = audioOptionsParameters.AudioBitrateSupported;
                    if (audioOptionsParameters.AudioBitrateSupported)
                    {
                        audioBitrateComboBox.Items.Clear();
                        
                        string[] audioBitrateItems = audioOptionsParameters.AudioBitrateAvailable.Split(';');                        
                        audioBitrateComboBox.Items.AddRange(audioBitrateItems);
                        // The bitrate is matched by its numeric text, so the available list must
                        // hold plain numbers.
                        audioBitrateComboBox.SelectedItem = BSeriesSettings.AudioOptions.AudioBitrate.ToString();
                    }
                    
                    audioInVolumePanel.Visible = audioOptionsParameters.AudioInVolumeSupported;
                    if (audioOptionsParameters.AudioInVolumeSupported)
                    {
                        audioInVolumeNUD.Minimum = audioOptionsParameters.AudioInVolumeMin;
                        audioInVolumeNUD.Maximum = audioOptionsParameters.AudioInVolumeMax;
                        audioInVolumeNUD.SetValidateValue(BSeriesSettings.AudioOptions.AudioInVolume);                        
                    }

                    audioOutVolumePanel.Visible = audioOptionsParameters.AudioOutVolumeSupported;
                    if (audioOptionsParameters.AudioOutVolumeSupported)
                    {      
                        audioOutVolumeNUD.Minimum = audioOptionsParameters.AudioOutVolumeMin;
                        audioOutVolumeNUD.Maximum = audioOptionsParameters.AudioOutVolumeMax;
                        audioOutVolumeNUD.SetValidateValue(BSeriesSettings.AudioOptions.AudioOutVolume);
                    }
                }

                // One flag value carries two meanings: showOption makes the group editable, and
                // enable decides which radio button is checked.
                videoStreamSettingsGroupBox.Enabled = BSeriesSettings.VideoStreamDisplayState.HasFlag(VideoStreamDisplayState.showOption);
                if (BSeriesSettings.VideoStreamDisplayState.HasFlag(VideoStreamDisplayState.enable))
                {                    
                    videoAlwaysDisplayRadioButton.Checked = true;                    
                }
                else
                {
                    videoNotDisplayRadioButton.Checked = true;
                }

                scaleSettingsGroupBox.Enabled = BSeriesSettings.ImageCrop.HasFlag(ImageCrop.showOption);
                if (BSeriesSettings.ImageCrop.HasFlag(ImageCrop.enable))
                {
                    cropRadioButton.Checked = true;
                }
                else 
                {
                    fieldRadioButton.Checked = true;
                }

                if (BSeriesSettings.WasherConfiguration != null && washerConfigurationOptions != null)
                {
                    // Each box takes its limits, step and default from milliseconds converted to
                    // seconds. For example, an increment of 100 ms becomes 0.1. Boxes whose option
                    // is not specified are disabled.
                    washerDelayNUD.Minimum = (decimal)washerConfigurationOptions.WasherDelayMin / 1000;
                    washerDelayNUD.Maximum = (decimal)washerConfigurationOptions.WasherDelayMax / 1000;
                    washerDelayNUD.Increment = (decimal)washerConfigurationOptions.WasherDelayIncrement / 1000;
                    washerDelayNUD.SetValidateValue((decimal)washerConfigurationOptions.WasherDelayDefault / 1000);
                    washerDelayNUD.Enabled = washerConfigurationOptions.WasherDelaySpecified;
                                        
                    washerDurationNUD.Minimum = (decimal)washerConfigurationOptions.WasherDurationMin / 1000;
                    washerDurationNUD.Maximum = (decimal)washerConfigurationOptions.WasherDurationMax / 1000;
                    washerDurationNUD.Increment = (decimal)washerConfigurationOptions.WasherDurationIncrement / 1000;
                    washerDurationNUD.SetValidateValue((decimal)washerConfigurationOptions.WasherDurationDefault / 1000);
                    washerDurationNUD.Enabled = washerConfigurationOptions.WasherDurationSpecified;
                    
                    // The wash count is a plain number and is not scaled.
                    washerNumberNUD.Minimum = washerConfigurationOptions.WasherQuantoMin;
                    washerNumberNUD.Maximum = washerConfigurationOptions.WasherQuantoMax;
                    washerNumberNUD.Increment = washerConfigurationOptions.WasherQuantoIncrement;
                    washerNumberNUD.SetValidateValue(washerConfigurationOptions.WasherQuantoDefault);
                    washerNumberNUD.Enabled = washerConfigurationOptions.WasherQuantoSpecified;
                    
                    washerIntervalNUD.Minimum = (decimal)washerConfigurationOptions.WasherIntervalMin / 1000;
                    washerIntervalNUD.Maximum = (decimal)washerConfigurationOptions.WasherIntervalMax / 1000;
                    washerIntervalNUD.Increment = (decimal)washerConfigurationOptions.WasherIntervalIncrement / 1000;
                    washerIntervalNUD.SetValidateValue((decimal)washerConfigurationOptions.WasherIntervalDefault / 1000);
                    washerIntervalNUD.Enabled = washerConfigurationOptions.WasherIntervalSpecified;
                    
                    wiperDelayNUD.Minimum = (decimal)washerConfigurationOptions.BrushDelayMin / 1000;
                    wiperDelayNUD.Maximum = (decimal)washerConfigurationOptions.BrushDelayMax / 1000;
                    wiperDelayNUD.Increment = (decimal)washerConfigurationOptions.BrushDelayIncrement / 1000;
                    wiperDelayNUD.SetValidateValue((decimal)washerConfigurationOptions.BrushDelayDefault / 1000);
                    wiperDelayNUD.Enabled = washerConfigurationOptions.BrushDelaySpecified;
                    
                    wiperDurationNUD.Minimum = (decimal)washerConfigurationOptions.BrushDurationMin / 1000;
                    wiperDurationNUD.Maximum = (decimal)washerConfigurationOptions.BrushDurationMax / 1000;
                    wiperDurationNUD.Increment = (decimal)washerConfigurationOptions.BrushDurationIncrement / 1000;
                    wiperDurationNUD.SetValidateValue((decimal)washerConfigurationOptions.BrushDurationDefault / 1000);
                    wiperDurationNUD.Enabled = washerConfigurationOptions.BrushDurationSpecified;

                    if (presetNameList != null && presetNameList.Count != 0)
                    {
                        // WasherIsCreate true leaves the checkbox unchecked and the options
                        // disabled. Even under initMode, the checkbox handler records
                        // WasherIsActive, because that line runs before its initMode check.
                        washerOptionsPanel.Enabled = washerActiveComboBox.Checked = !BSeriesSettings.WasherIsCreate;
                        PresetDescription curItem = null;

                        presetComboBox.Items.Clear();
                        foreach (var presetName in presetNameList)
                        {
                            presetComboBox.Items.Add(presetName);
                            // Picks the preset with the configured NumP. With no match, curItem
                            // stays null and no preset is selected.
                            if (presetName.NumP == BSeriesSettings.WasherConfiguration.NumP)
                            {
                                curItem = presetName;
                            }
                        }
                        presetComboBox.SelectedItem = curItem;

                        // With presets available, the stored configuration replaces the defaults
                        // set above, again converted from milliseconds to seconds.
                        washerDelayNUD.SetValidateValue((decimal)BSeriesSettings.WasherConfiguration.WasherDelay / 1000);
                        washerDurationNUD.SetValidateValue((decimal)BSeriesSettings.WasherConfiguration.WasherDuration / 1000);
                        washerNumberNUD.SetValidateValue(BSeriesSettings.WasherConfiguration.WasherQuanto);
                        washerIntervalNUD.SetValidateValue((decimal)BSeriesSettings.WasherConfiguration.WasherInterval / 1000);
                        wiperDelayNUD.SetValidateValue((decimal)BSeriesSettings.WasherConfiguration.BrushDelay / 1000);
                        wiperDurationNUD.SetValidateValue((decimal)BSeriesSettings.WasherConfiguration.BrushDuration / 1000);
                    }
                }

                if (BSeriesSettings.OutputContactProgramList != null)
                {
                    var outputContacts = GetOutputContactControls();
                    for (int iContact = 0; iContact < outputContacts.Length; iContact++)
                    {
                        var contact = BSeriesSettings.OutputContactProgramList.FirstOrDefault(item => item.NumberContact == outputContacts[iContact].NumberContact);
                        if (contact == null)
                        {
                            // A contact with no matching program is disabled rather than hidden.
                            outputContacts[iContact].Enabled = false;
                        }
                        else
                        {    
                            outputContacts[iContact].Enabled = true;
                            outputContacts[iContact].TypeContact = contact.Type;
                            outputContacts[iContact].TitleContact = contact.Title;
                            outputContacts[iContact].EnabledContact = contact.Enabled;
                            outputContacts[iContact].ConfirmClosureContact = contact.ConfirmClosure;
                        }
                    }
                }                                

                // Runs last, so the tab set and the per-tab Default states match the data just
                // loaded.
                updateVisibleControls();

                initMode = false;
            }
            catch (Exception ex)
            {
                Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(ex);
            }
            finally
            {
                initMode = false;
            }
        }


        #region Controls event 

        /// <summary>
        /// Handles the SelectedIndexChanged event of the protocolComboBox control
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        /// <remarks>Устанавливает протокол передачи видео</remarks>
        private void protocolComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Maps the display name back to the enum. When nothing matches, TransportProtocol
            // keeps its value. No changed flag is set here; only Default is enabled.
            if (initMode) { return; }

            foreach (NET_PROTOCOL_TYPE type in typeof(NET_PROTOCOL_TYPE).GetEnumValues())
            {
                if (type.GetName() == protocolComboBox.SelectedItem.ToString())
                {
                    BSeriesSettings.TransportProtocol = type;
                    break;
                }
            }
            defaultButton.Enabled = true;            
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the tvSystemComboBox control
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        /// <remarks>Устанавливает протокол формата телевизионного видеосигнала</remarks>
        private void tvSystemComboBox_SelectionChange(object sender, EventArgs e)
        {
            // Stores the new TV system and recomputes the current profile's capabilities, using
            // the profile's position in the list as the index.
            if (initMode) { return; }

            foreach (TVSystem ts in typeof(TVSystem).GetEnumValues())
            {
                if (ts.GetName() == tvSystemComboBox.SelectedItem.ToString())
                {
                    BSeriesSettings.SystemOptions.SysStandart = ts;
                    for(int i = 0; i < BSeriesSettings.Profiles.Count; i++)
                    {
                        if(BSeriesSettings.Profiles[i].Name == curProfile.Name)
                        {
                            curVideoCodingParams = getCurrentVideoCodingParams(i, ts);
                            break;
                        }
                    }
                    break;
                }
            }
            
            // Revalidates every profile for the new system. The lists other than resolution and
            // frame rate are left as they were until a profile is loaded again.
            changeProfilesOptions(BSeriesSettings.SystemOptions.SysStandart);

            defaultButton.Enabled = BSeriesSettings.SystemOptionsChanged = true;
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the profileComboBox control
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        /// <remarks>Устанавливает профиль видеопотока</remarks>
        private void profileComboBox_SelectionChange(object sender, EventArgs e)
        {
            // Finds the chosen profile by name. Its index selects the capabilities, using PAL when
            // the settings carry no system options.
            if (initMode) { return; }

            for(int i = 0; i < BSeriesSettings.Profiles.Count; i++)
            {
                if(BSeriesSettings.Profiles[i].Name == profileComboBox.SelectedItem.ToString())
                {
                    curProfile = (BSeriesProfile)BSeriesSettings.Profiles[i];
                    curVideoCodingParams = getCurrentVideoCodingParams(i, BSeriesSettings.SystemOptions != null ? BSeriesSettings.SystemOptions.SysStandart : TVSystem.PAL);
                    break;
                }
            }

            // Reloads all video controls for the newly chosen profile.
            loadProfileOptions();
            defaultButton.Enabled = true;
        }

        private void videoFormatComboBox_SelectionChange(object sender, EventArgs e)
        {
            if (initMode) { return; }

            // H264 and H265 show the key-interval and rate-control rows as the capabilities allow,
            // and show whichever of quality or deviation the current rate control selects.
            if (isVideoFormatH264(videoFormatComboBox.SelectedItem.ToString()))
            {
                curProfile.ProfileOptions.VideoFormat = StreamFormat.H264;                
                iFrameRatePanel.Visible = curVideoCodingParams.FramerateSupported;                                
                rateControlPanel.Visible = curVideoCodingParams.RateControlSupported;
                Tuple<Control, bool> qualitySettings = rateControlSettingsForVideoFormat(curProfile.ProfileOptions.RateControl);
                Control qualityControl = qualitySettings.Item1;
                qualityControl.Visible = qualitySettings.Item2;
            }
            else if(isVideoFormatH265(videoFormatComboBox.SelectedItem.ToString()))
            {
                curProfile.ProfileOptions.VideoFormat = StreamFormat.H265;
                iFrameRatePanel.Visible = curVideoCodingParams.FramerateSupported;
                rateControlPanel.Visible = curVideoCodingParams.RateControlSupported;
                Tuple<Control, bool> qualitySettings = rateControlSettingsForVideoFormat(curProfile.ProfileOptions.RateControl);
                Control qualityControl = qualitySettings.Item1;
                qualityControl.Visible = qualitySettings.Item2;
            }
            else if (isVideoFormatMJPEG(videoFormatComboBox.SelectedItem.ToString()))
            {
                // MJPEG hides the key interval, the rate control and the quality or deviation
                // control. A name matching no case only sets the flags below.
                curProfile.ProfileOptions.VideoFormat = StreamFormat.MJPEG;                
                iFrameRatePanel.Visible = false;
                rateControlPanel.Visible = false;
                Tuple<Control, bool> qualitySettings = rateControlSettingsForVideoFormat(curProfile.ProfileOptions.RateControl);
                Control qualityControl = qualitySettings.Item1;
                qualityControl.Visible = false;                
            }            

            defaultButton.Enabled = BSeriesSettings.ProfilesChanged = true;
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the resolutionComboBox control. Устанавливает разрешение видеопотока
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        private void resolutionComboBox_SelectionChange(object sender, EventArgs e)
        {
            if (initMode) { return; }

            // Stores the resolution as its text form, as listed in the capabilities.
            curProfile.ProfileOptions.ResolutionRepresentation = resolutionComboBox.SelectedItem.ToString();

            if (curProfile.IsDefaultProfileKey)
            {
                // When the default profile's resolution changes, later capability lookups for the
                // other profiles use the new main resolution. They pick it up the next time a
                // profile or TV system is selected.
                curMainProfileResolution = curProfile.ProfileOptions.Resolution;
            }
            
            defaultButton.Enabled = BSeriesSettings.ProfilesChanged = true;
        }

        /// <summary>
        /// Handles the ValueChanged event of the frameRateNUD control. Устанавливает количество кадров в секунду
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        private void frameRateNUD_ValueChanged(object sender, EventArgs e)
        {
            if (initMode) { return; }

            // The box uses whole steps, so the int cast loses nothing.
            curProfile.ProfileOptions.FrameRate = (int)frameRateNUD.Value;
            defaultButton.Enabled = BSeriesSettings.ProfilesChanged = true;
        }

        private void iFrameRateNUD_ValueChanged(object sender, EventArgs e)
        {
            if (initMode) { return; }

            curProfile.ProfileOptions.KeyInterval = (uint)iFrameRateNUD.Value;
            defaultButton.Enabled = BSeriesSettings.ProfilesChanged = true;
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the rateControlComboBox control. Устанавливает режим потока
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        /// <remarks>Устанавливает состояние потока</remarks>
        private void rateControlComboBox_SelectionChange(object sender, EventArgs e)
        {
            if (initMode) { return; }

            // Stores the rate control whose display name matches. Flags are set only on a match.
            foreach (RateControl rateControl in typeof(RateControl).GetEnumValues())
            {
                if (rateControl.GetName() == rateControlComboBox.SelectedItem.ToString())
                {
                    curProfile.ProfileOptions.RateControl = rateControl;
                    defaultButton.Enabled = BSeriesSettings.ProfilesChanged = true;
                    break;
                }
            }

            bool isQuality;
            // Switches between quality and deviation and reselects the shared Quality index in the
            // list that is now visible. For example, moving to VBR on a megapixel camera shows the
            // deviation list at the same index.
            enableSettingsForRateControl(curProfile.ProfileOptions.RateControl, out isQuality);
            if (isQuality)
            {
                if (curVideoCodingParams.QualitySupported)
                {
                    qualityComboBox.SelectedIndex = Convert.ToInt32(curProfile.ProfileOptions.Quality);
                }
            }
            else
            {
                if (curVideoCodingParams.DeviationSupported)
                {
                    deviationComboBox.SelectedIndex = Convert.ToInt32(curProfile.ProfileOptions.Quality);
                } 
            }
        }

        private void videoBitrateNUD_ValueChanged(object sender, EventArgs e)
        {
            if (initMode) { return; }

            // The limits come from the capabilities, so the value fits in uint.
            curProfile.ProfileOptions.Bitrate = (uint)videoBitrateNUD.Value;
            defaultButton.Enabled = BSeriesSettings.ProfilesChanged = true;
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the qualityComboBox control
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        private void qualityComboBox_SelectionChange(object sender, EventArgs e)
        {
            if (initMode) { return; }

            // Stores the selected index, not the item text. The deviation handler writes the same
            // field.
            curProfile.ProfileOptions.Quality = Convert.ToByte(qualityComboBox.SelectedIndex);
            defaultButton.Enabled = BSeriesSettings.ProfilesChanged = true;
        }

        private void deviationComboBox_SelectionChange(object sender, EventArgs e)
        {
            if (initMode) { return; }

            curProfile.ProfileOptions.Quality = Convert.ToByte(deviationComboBox.SelectedIndex);
            defaultButton.Enabled = BSeriesSettings.ProfilesChanged = true;
        }

        private void encoderModeComboBox_SelectionChange(object sender, EventArgs e)
        {
            if (initMode) { return; }

            // The index maps to EncoderMode declaration order, as filled in loadProfileOptions.
            curProfile.ProfileOptions.BitflowType = Convert.ToByte(encoderModeComboBox.SelectedIndex);
            defaultButton.Enabled = BSeriesSettings.ProfilesChanged = true;
        }

        /// <summary>
        /// Handles the CheckedChanged event of the audioOnCheckBox control. Включает\выключает передачу аудиопотока.
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        private void audioOnCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (initMode) { return; }

            BSeriesSettings.AudioOptions.AudioOn = audioOnCheckBox.Checked;
            defaultButton.Enabled = BSeriesSettings.AudioOptionsChanged = true;
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the sourceComboBox control
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        /// <remarks>Устанавливает источник аудио сигнала</remarks>
        private void sourceComboBox_SelectionChange(object sender, EventArgs e)
        {
            if (initMode) { return; }

            // Maps the display name back to AudioSource. When nothing matches, the source is left
            // unchanged but still flagged.
            foreach (AudioSource audioSource in typeof(AudioSource).GetEnumValues())
            {
                if (audioSource.GetName() == sourceComboBox.SelectedItem.ToString())
                {
                    BSeriesSettings.AudioOptions.Source = audioSource;
                    break;
                }
            }
            defaultButton.Enabled = BSeriesSettings.AudioOptionsChanged = true;
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the audioFormatComboBox control
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        /// <remarks>Устанавливает формат аудио потока</remarks>
        private void audioFormatComboBox_SelectionChange(object sender, EventArgs e)
        {
            if (initMode) { return; }

            foreach (StreamFormat type in typeof(StreamFormat).GetEnumValues())
            {
                if (type.GetName() == audioFormatComboBox.SelectedItem.ToString())
                {
                    BSeriesSettings.AudioOptions.AudioFormat = type;
                    // Rebuilding the sampling list can force a single rate. Its selection runs the
                    // sampling handler, which overwrites SamplingFreq. For example, PCMA forces
                    // 8000.
                    loadSamplingRate(type);
                    break;
                }
            }
            defaultButton.Enabled = BSeriesSettings.AudioOptionsChanged = true;                        
        }

        private void samplingRateComboBox_SelectionChange(object sender, EventArgs e)
        {
            if (initMode) { return; }

            // Parses the item text. For example, "32000" becomes 32000.
            BSeriesSettings.AudioOptions.SamplingFreq = Convert.ToInt32(samplingRateComboBox.SelectedItem);
            defaultButton.Enabled = BSeriesSettings.AudioOptionsChanged = true;
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the audioBitrateComboBox control
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        private void audioBitrateComboBox_SelectionChange(object sender, EventArgs e)
        {
            if (initMode) { return; }

            // Parses the numeric item text into the bitrate.
            BSeriesSettings.AudioOptions.AudioBitrate = Convert.ToUInt32(audioBitrateComboBox.SelectedItem);
            defaultButton.Enabled = BSeriesSettings.AudioOptionsChanged = true;
        }

        /// <summary>
        /// Handles the ValueChanged event of the audioInVolumeNUD control. Устанавливает громкость записи (микрофон)
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        private void audioInVolumeNUD_ValueChanged(object sender, EventArgs e)
        {
            if (initMode) { return; }

            // The box's limits come from the audio capabilities and are meant to keep the value
            // within a byte.
            BSeriesSettings.AudioOptions.AudioInVolume = (byte)audioInVolumeNUD.Value;
            defaultButton.Enabled = BSeriesSettings.AudioOptionsChanged = true;
        }

        /// <summary>
        /// Handles the ValueChanged event of the audioOutVolumeNUD control. Устанавливает громкость записи (динамик)
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        private void audioOutVolumeNUD_ValueChanged(object sender, EventArgs e)
        {
            if (initMode) { return; }

            BSeriesSettings.AudioOptions.AudioOutVolume = (byte)audioOutVolumeNUD.Value;
            defaultButton.Enabled = BSeriesSettings.AudioOptionsChanged = true;
        }

        private void videoAlwaysDisplayRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (initMode) { return; }

            // Only this radio button is wired. Checking the other button of the group unchecks
            // this one and lands in the else branch. The assignment replaces the whole flag value,
            // so showOption is not kept, and no changed flag or Default state is touched.
            if (videoAlwaysDisplayRadioButton.Checked)
            {
                BSeriesSettings.VideoStreamDisplayState = VideoStreamDisplayState.enable;                
            }
            else
            {
                BSeriesSettings.VideoStreamDisplayState = VideoStreamDisplayState.disable;
            }            
        }

        private void cropRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (initMode) { return; }

            // Same pattern as the display state: the field radio button reaches the else branch by
            // unchecking crop, and the stored value loses showOption.
            if (cropRadioButton.Checked)
            {
                BSeriesSettings.ImageCrop = ImageCrop.enable;
            }
            else
            {
                BSeriesSettings.ImageCrop = ImageCrop.disable;
            }            
        }

        /// <summary>
        /// Handles the CheckedChanged event of the washerActiveComboBox control
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        private void washerActiveComboBox_CheckedChanged(object sender, EventArgs e)
        {            
            // Runs before both guards, so WasherIsActive follows the checkbox during loading and
            // during the nested call made below.
            BSeriesSettings.WasherIsActive = washerActiveComboBox.Checked;
            if (initMode || activeComboBoxMode) { return; }

            activeComboBoxMode = true;
            if (washerActiveComboBox.Checked)
            {
                // With no presets, the washer cannot run. After the warning, unchecking re-enters
                // this handler, which only records false because activeComboBoxMode is set.
                if (presetComboBox.Items.IsEmpty())
                {
                    MessageBox.Show(b900Messages.WasherWarring);
                    washerActiveComboBox.Checked = false;
                }
                else
                {
                    // Activating with nothing selected picks the first preset. Its handler writes
                    // that preset's NumP into the configuration.
                    if (presetComboBox.SelectedIndex == -1) { presetComboBox.SelectedIndex = 0; }
                    defaultButton.Enabled = BSeriesSettings.WasherOptionsChanged = true;
                }
            }
            else
            {
                defaultButton.Enabled = BSeriesSettings.WasherOptionsChanged = true;
            }

            // The options follow the final checkbox state, including after a forced uncheck.
            washerOptionsPanel.Enabled = washerActiveComboBox.Checked;
            activeComboBoxMode = false;
        }

        /// <summary>
        /// Handles the ValueChanged event of the washerOptionsNUD control
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        private void washerOptionsNUD_ValueChanged(object sender, EventArgs e)
        {
            if (initMode) { return; }

            // The Tag strings set in InitializeComponent pick the field to write. A sender without
            // a recognised tag writes nothing but still sets the flags.
            NumericUpDown numericUpDown = sender as NumericUpDown;
            if (numericUpDown == null || BSeriesSettings.WasherConfiguration == null) { return; }

            switch (numericUpDown.Tag.ToString())
            {
                // Seconds are stored as whole milliseconds. For example, 2.5 becomes 2500; the int
                // cast drops anything finer than 1 ms.
                case "washerDelay": BSeriesSettings.WasherConfiguration.WasherDelay = (int)(numericUpDown.Value * 1000); break;
                case "washerDuration": BSeriesSettings.WasherConfiguration.WasherDuration = (int)(numericUpDown.Value * 1000); break;
                // The wash count is stored as it is, without scaling.
                case "washerNumber": BSeriesSettings.WasherConfiguration.WasherQuanto = (int)numericUpDown.Value; break;
                case "washerInterval": BSeriesSettings.WasherConfiguration.WasherInterval = (int)(numericUpDown.Value * 1000); break;
                case "wiperDelay": BSeriesSettings.WasherConfiguration.BrushDelay = (int)(numericUpDown.Value * 1000); break;
                case "wiperDuration": BSeriesSettings.WasherConfiguration.BrushDuration = (int)(numericUpDown.Value * 1000); break;
            }

            defaultButton.Enabled = BSeriesSettings.WasherOptionsChanged = true;
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the PresetComboBox control
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        /// <remarks>Выбирает положение камеры для выполнения алгоритма</remarks>
        private void presetComboBox_SelectionChange(object sender, EventArgs e)
        {
            if (initMode) { return; }

            // The combo holds PresetDescription objects, so the preset number is read from the
            // selected object, not parsed from text.
            BSeriesSettings.WasherConfiguration.NumP = (presetComboBox.SelectedItem as PresetDescription).NumP;
            defaultButton.Enabled = BSeriesSettings.WasherOptionsChanged = true;

        }

        /// <summary>
        /// The four output-contact handlers share one pattern: find the program entry with the
        /// sender's NumberContact, copy one property, and flag the list as changed. A contact with
        /// no entry is ignored.
        /// </summary>
        private void outputContactControl_TypeContactChanged(object sender, EventArgs e)
        {
            if (initMode) { return; }

            OutputContactControl occ = sender as OutputContactControl;            
            Peldatro.Camera.OutputContactProgram contact = BSeriesSettings.OutputContactProgramList.
                FirstOrDefault(item => item.NumberContact == occ.NumberContact);
            if (contact == null) { return; }

            contact.Type = occ.TypeContact;  
            defaultButton.Enabled = BSeriesSettings.OutputContactProgramListChanged = true;
        }

        /// <summary>
        /// Copies the edited title into the matching program entry.
        /// </summary>
        private void outputContactControl_TitleContactChanged(object sender, EventArgs e)
        {
            if (initMode) { return; }

            OutputContactControl occ = sender as OutputContactControl;            
            Peldatro.Camera.OutputContactProgram contact = BSeriesSettings.OutputContactProgramList.
                FirstOrDefault(item => item.NumberContact == occ.NumberContact);
            if (contact == null) { return; }
           
            contact.Title = occ.TitleContact;   
            defaultButton.Enabled = BSeriesSettings.OutputContactProgramListChanged = true;
        }

        /// <summary>
        /// Copies the enabled state into the matching program entry.
        /// </summary>
        private void outputContactControl_EnabledContactChanged(object sender, EventArgs e)
        {
            if (initMode) { return; }

            OutputContactControl occ = sender as OutputContactControl;
            Peldatro.Camera.OutputContactProgram contact = BSeriesSettings.OutputContactProgramList.
                FirstOrDefault(item => item.NumberContact == occ.NumberContact);
            if (contact == null) { return; }

            contact.Enabled = occ.EnabledContact;    
            defaultButton.Enabled = BSeriesSettings.OutputContactProgramListChanged = true;
        }

        /// <summary>
        /// Copies the confirm-closure setting into the matching program entry.
        /// </summary>
        private void outputContactControl_ConfirmClosureContactChanged(object sender, EventArgs e)
        {
            if (initMode) { return; }

            OutputContactControl occ = sender as OutputContactControl;
            Peldatro.Camera.OutputContactProgram contact = BSeriesSettings.OutputContactProgramList.
                FirstOrDefault(item => item.NumberContact == occ.NumberContact);
            if (contact == null) { return; }

            contact.ConfirmClosure = occ.ConfirmClosureContact;   
            defaultButton.Enabled = BSeriesSettings.OutputContactProgramListChanged = true;
        }

        /// <summary>
        /// Handles the Click event of the defaultButton control
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        private void defaultButton_Click(object sender, System.EventArgs e)
        {
            // Resets only the group shown on the selected tab. The base tab resets system options
            // before video options, so a TV system change updates the capabilities before the
            // video defaults are applied.
            if (videoSettingsTabControl.SelectedTab == baseVideoTabPage)
            {
                defaultSystemOptions();
                defaultVideoOptions();
            }
            else if (videoSettingsTabControl.SelectedTab == aditionalTabPage)
            {
                defaultAudioOptions();                
            }
            else if (videoSettingsTabControl.SelectedTab == watcherTabPage)
            {
                defaultWasherOptions();                
            }
            else if (videoSettingsTabControl.SelectedTab == outputContactsTabPage)
            {
                defaultOutputContactsOptions();                      
            }

            // Default is disabled after use. Leaving the tab stores that false in the per-tab
            // array, and a later edit on any tab enables it again.
            defaultButton.Enabled = false;                         
        }


        /// <summary>
        /// Get Output Contact controls
        /// </summary>       
        /// <returns>Array output contact controls.</returns>
        private OutputContactControl[] GetOutputContactControls()
        {
            // Fixed order one, two, three. The load and default loops match each control to its
            // data by NumberContact, not by this position.
            return new OutputContactControl[] { this.outputContactOneOCC, this.outputContactTwoOCC, this.outputContactThreeOCC };
        }

        private void videoSettingsTabControl_Selected(object sender, TabControlEventArgs e)
        {
            // Restores the Default state saved for the tab being entered. The index refers to the
            // tab set built in updateVisibleControls.
            if ((e.TabPageIndex != -1) && (defaultButton.Tag != null) && (defaultButton.Tag is bool[]))
            {
                defaultButton.Enabled = ((bool[])defaultButton.Tag)[e.TabPageIndex];
            }
        }

        private void videoSettingsTabControl_Deselected(object sender, TabControlEventArgs e)
        {
            // Saves the Default state of the tab being left, so each tab keeps its own.
            if ((e.TabPageIndex != -1) && (defaultButton.Tag != null) && (defaultButton.Tag is bool[]))
            {
                ((bool[])defaultButton.Tag)[e.TabPageIndex] = defaultButton.Enabled;                
            }            
        }

        /// <summary>
        /// Handles the Click event of the okButton control
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data</param>
        private void okButton_Click(object sender, System.EventArgs e)
        {
            // Sends the whole settings object, with its *Changed flags, as the video category for
            // the device channels. okButton has DialogResult.OK, so the form closes after this
            // handler returns.
            OnSaveSettingsNeeded(BSeriesSettings, SettingsCategory.Video, DeviceChannels);
        }
        #endregion
    }
}
