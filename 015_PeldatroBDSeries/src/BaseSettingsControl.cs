/*
 * Shows a camera's stream settings: display on no signal, RTSP transport, crop or scale, profiles
 * and audio format. The constructor taking a camera and options fills the controls through
 * InitForm. Afterwards the read-only properties report the user's choices by reading the radio
 * buttons and the nested profile and audio controls. Profile changes are first passed to the
 * camera and then raised again to this control's own listeners.
 */
#region Using Directives

using System;
using System.Linq;
using System.Windows.Forms;
using Peldatro.Camera;
using VideoSource;

#endregion

namespace Peldatro.BDSeries
{
    public partial class BaseSettingsControl : UserControl
    {
        /// <summary>
        /// Set only by the two-argument constructor. The parameterless one leaves them null and
        /// never calls InitForm.
        /// </summary>
        private Camera camera;
        private BDSeriesVideoOptions options;

        /// <summary>
        /// Starting with an empty handler lets the event be raised without a null check.
        /// </summary>
        public event AvailableProfileChanged AvailableProfileChanged = (param0, param1) => { };

        public VideoStreamDisplayState VideoStreamDisplayState
        {
            get 
            {
                // This pairs with InitForm. NotDisplay comes only from its own radio button, and
                // any other state maps to NoSignal, which InitForm shows as the always-display
                // choice.
                if(rbVideoNotDisplay.Checked)
                    return VideoStreamDisplayState.NotDisplay;
                return VideoStreamDisplayState.NoSignal;
            }
        } 

        public bool RtspEnabled
        {
            get
            {
                return rbRtspUdp.Checked || rbRtspTcp.Checked;
            }
        }

        public NET_PROTOCOL_TYPE TransportProtocolType
        {
            get
            {
                // Udp is also returned when the HTTP choice is checked, so the value only matters
                // when RtspEnabled is true.
                if (rbRtspTcp.Checked)
                    return NET_PROTOCOL_TYPE.Tcp;
                return NET_PROTOCOL_TYPE.Udp;
            }
        }

        public ImageCrop ImageCropType
        {
            get
            {
                if (rbCrop.Checked)
                    return ImageCrop.Crop;
                return ImageCrop.Scale;
            }
        }

        public bool IsMjpegEnabled
        {
            get
            {
                // True when at least one enabled profile in the edited list uses MJPEG. An empty
                // list gives false.
                return profileSettings1.NewAvailableProfiles.Any(p => p.IsEnable && p.VideoFormat == StreamFormat.MJPEG);
            }
        }

        public ProfileInfo NewCurrentProfile 
        {
            get { return profileSettings1.NewCurrentProfile; }
        }

        public
            System.Collections.Generic.List<ProfileInfo> NewAvailableProfiles
        {
            get { return profileSettings1.NewAvailableProfiles; }
        }

        public StreamFormat AudioFormat
        {
            get { return audioSettings1.GetAudioAudioFormat(); }
        }

        public uint AudioBitrate
        {
            get { return audioSettings1.GetAudioBitrate(); }
        }


        public BaseSettingsControl()
        {
            InitializeComponent();
        }

        public BaseSettingsControl(Camera camera, BDSeriesVideoOptions options)
            : this()
        {
            this.camera = camera;
            this.options = options;
            InitForm();
        }

        private void BaseSettingsControl_Load(object sender, EventArgs e)
        {

        }

        private void InitForm()
        {
            // StreamDisplayState is a bit set. Without the ConstantDisplay bit the group is
            // locked, and the NoSignal bit picks the initial radio button.
            if ((camera.SpecialParams.StreamDisplayState &
                 VideoStreamDisplayState.ConstantDisplay) != VideoStreamDisplayState.ConstantDisplay)
            {
                gbVideoStreamSettings.Enabled = false;
            }

            if ((camera.SpecialParams.StreamDisplayState &
                    VideoStreamDisplayState.NoSignal) == VideoStreamDisplayState.NoSignal)
            {
                rbVideoAlwaysDisplay.Checked = true;
            }
            else
            {
                rbVideoNotDisplay.Checked = true;
            }

            rbHttp.Enabled = false;

            if ((options.RtspEnabled))
            {
                // A transport that is neither Udp nor Tcp leaves both RTSP buttons unchecked.
                rbRtspUdp.Checked = options.TransportProtocolType == NET_PROTOCOL_TYPE.Udp;
                rbRtspTcp.Checked = options.TransportProtocolType == NET_PROTOCOL_TYPE.Tcp;
                rbHttp.Checked = false;
            }
            else
            {
                // HTTP cannot be chosen by the user, but it is shown checked when RTSP is off.
                rbHttp.Checked = true;
                rbRtspUdp.Checked = rbRtspTcp.Checked = false;
            }

            // Two separate bits of IsImageCropEnabled are used. The setting-supported bit enables
            // the group, and the crop-supported bit checks Crop instead of the field option.
            gbScaleSettings.Enabled = (camera.SpecialParams.IsImageCropEnabled &
                                       ImageCrop.streamImageCropSettingSupported) == ImageCrop.streamImageCropSettingSupported;
            if ((camera.SpecialParams.IsImageCropEnabled & ImageCrop.streamImageCropSupported) == ImageCrop.streamImageCropSupported)
            {
                rbCrop.Checked = true;
            }
            else
            {
                rbField.Checked = true;
            }

            profileSettings1.MaxActiveProfileCount = camera.MaxActiveProfileCount;
            profileSettings1.NonStandartProfileCombination = camera.NonStandartProfileCombination;
            profileSettings1.NeedPriviosProfileActivate = true;
            
            profileSettings1.DrawProfileSettings(camera.AvailableProfiles, camera.CurrentProfile);
            profileSettings1.AvailableProfileChanged += profileSettings1_AvailableProfileChanged;

            audioSettings1.LoadAudioFormats(options.AvailibleAudioCodecs, options.AudioFormat, options.AudioBitrate);
        }


        void profileSettings1_AvailableProfileChanged(object sender, AvailableProfileOperation operation)
        {
            // A true result from the camera shows the update warning. The operation is forwarded
            // to listeners either way.
            if (camera.UpdateAvailableResolutions(profileSettings1.NewAvailableProfiles, operation))
                MessageBox.Show(Messages.UpdateAvailableResolutions, Messages.Warning, MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);
            AvailableProfileChanged(sender, operation);
        }

        public void SetDefaultSettings()
        {
            // Only the audio choice is reset to its first item. The other controls keep their
            // current values.
            audioSettings1.SetDefaultAudioSettings();
        }    
    }
}
