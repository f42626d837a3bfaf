/*
 * Lets the user edit a camera's video settings through its profiles, with the audio settings
 * mostly shown read-only. On load the form records the current profile and the camera's video
 * config, then LoadFormOptions fills the controls from the current profile's ProfileOptions. Each
 * value or selection handler writes straight into that same options object, so there is no
 * separate apply step and OK just closes the dialog. Picking another profile makes it current on
 * the camera and reloads the controls. Cancel copies the recorded config back into the original
 * profile and makes that profile current again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Peldatro.Camera;
using OEMResources;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.BSSeries
{
	public partial class VideoSetForm_BS : Form
    {
        private Camera camera;
        /// <summary>
        /// Refers to the current profile's ProfileOptions, not a separate object, and is reassigned
        /// on every LoadFormOptions call.
        /// </summary>
        public BSSeriesVideoOptions videoOptions;
        private BSAudioOptions audioOptions;
        /// <summary>
        /// Captured once in Load and used only by Cancel to restore the starting state.
        /// </summary>
        BSProfile oldProfile;
        BSSeriesVideoOptions oldIAMVideoOptions;

        public VideoSetForm_BS(IAMCamera cam)
        {
            InitializeComponent();

            this.Icon = Items.FormIcon;
            // A null cam passes the cast, and Load then leaves the form empty; a non-Camera
            // instance throws InvalidCastException here.
            camera = (Camera)cam;
        }

        private void VideoSetForm_Load(object sender, EventArgs e)
        {
            if (camera == null)
                return;

            // These are read before any control handler can write into the profile's options.
            audioOptions = camera.GetAudioConfig();
            oldProfile = (BSProfile)camera.CurrentProfile;
            oldIAMVideoOptions = (BSSeriesVideoOptions)camera.GetVideoConfig();

            LoadFormOptions();
        }

        private void LoadFormOptions()
        {
            try
            {
                // Only the profile list is cleared here; the other lists start empty on first load
                // and are cleared by cbProfile_SelectionChangeCommitted before a reload, because
                // this method only appends.
                cbProfile.Items.Clear();
                foreach (BSProfile pr in camera.AvailableProfiles)
                    cbProfile.Items.Add(pr.Name);
                // Binding to the profile's own options is what lets the handlers below edit the
                // profile directly.
                videoOptions = ((BSProfile)camera.CurrentProfile).ProfileOptions;
                // Setting SelectedItem from code does not raise SelectionChangeCommitted, so this
                // does not re-enter the profile handler.
                cbProfile.SelectedItem = camera.CurrentProfile.Name;

                //Video format
                cbVideoFormat.Items.Add(VideoSource.StreamFormat.MPEG4.ToString());
                cbVideoFormat.Items.Add(VideoSource.StreamFormat.MJPEG.ToString());
                // This raises SelectedValueChanged, which runs cbVideoFormat_SelectedValueChanged
                // and sets which controls are enabled.
                cbVideoFormat.SelectedItem = videoOptions.VideoFormat.ToString();

                //Resolution
                foreach (string s in videoOptions.PossibleResolutionList)
                    cbResolution.Items.Add(s);
                cbResolution.SelectedItem = videoOptions.ResolutionRepresentation;

                // Each assignment fires its ValueChanged handler, which writes the same value back
                // into videoOptions. The Maximum values are set before the Values because
                // NumericUpDown throws when Value is outside Minimum..Maximum. numIFrameRate keeps
                // the default Maximum of 100, so a KeyInterval of 120 throws, the catch below
                // runs, and the controls after it stay unfilled.
                numIFrameRate.Value = videoOptions.KeyInterval;
                numFrameRate.Maximum = videoOptions.MaxFrameRate;
                numFrameRate.Value = (decimal)videoOptions.FrameRate;
                numBitrate.Maximum = videoOptions.MaxVideoBitrate;
                numBitrate.Value = videoOptions.Bitrate;

                foreach (VideoSource.RateControl rc in Enum.GetValues(typeof(VideoSource.RateControl)))
                    cbRateControl.Items.Add(VideoSource.NamedEnumExtensions.GetName(rc));
                // The comparison ignores case, and anything other than "cbr" (for example "vbr" or
                // an empty string) selects VBR. This selection runs
                // cbRateControl_SelectedValueChanged.
                switch(videoOptions.RateControl.ToLower())
                {
                    case "cbr":
                        cbRateControl.SelectedItem = VideoSource.NamedEnumExtensions.GetName(VideoSource.RateControl.CBR);
                        break;
                    case "vbr":
                    default:
                        cbRateControl.SelectedItem = VideoSource.NamedEnumExtensions.GetName(VideoSource.RateControl.VBR);
                        break;
                }

                foreach (ImageQuality iq in Enum.GetValues(typeof(ImageQuality)))
                    cbQuality.Items.Add(iq.GetName());
                cbQuality.SelectedItem = videoOptions.ImageQuality.GetName();

                /// CamConfig audio .............................................
                cbAudioFormat.Items.AddRange(audioOptions.AvailableFormats);
                cbAudioFormat.SelectedItem = audioOptions.AudioFormatStr;
                cbAudioFormat.Enabled = false;

                cbSourse.Items.AddRange(audioOptions.AvailableSourses);
                cbSourse.SelectedItem = audioOptions.SourseStr;
                cbSourse.Enabled = false;

                // With one item added, index 0 is always valid.
                cbAudioBitrate.Items.Add(audioOptions.AudioBitrate);
                cbAudioBitrate.SelectedIndex = 0;
                cbAudioBitrate.Enabled = false;

                cbSamplingRate.Items.Add(audioOptions.SamplingFreq);
                cbSamplingRate.SelectedIndex = 0;
                cbSamplingRate.Enabled = audioOptions.CanSamplingFreqSet;
            }
            catch (Exception ex)
            {
                // The exception is published and filling stops at the failing step, so the later
                // controls keep their previous contents.
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Defaults depend on the profile's position in the list. Index 0 gets 25 fps, bitrate 1536
        /// and the first resolution, and index 1 gets 15 fps, bitrate 128 and the second
        /// resolution. Any other index changes nothing.
        /// </summary>
        private void btDefaultVideoSettings_Click(object sender, EventArgs e)
        {
            if (cbProfile.SelectedIndex == 0)
            {
                numIFrameRate.Value = 50;
                numFrameRate.Value = 25;
                numBitrate.Value = 1536;
                cbQuality.SelectedItem = ImageQuality.Best.GetName();
                cbRateControl.SelectedIndex = 1;
                cbResolution.SelectedIndex = 0;
                // Written explicitly because the resolution handler listens to
                // SelectionChangeCommitted, which code-set selections do not raise.
                videoOptions.ResolutionRepresentation = cbResolution.SelectedItem.ToString();
                cbVideoFormat.SelectedItem = VideoSource.StreamFormat.MPEG4.ToString();
            }
            if (cbProfile.SelectedIndex == 1)
            {
                numIFrameRate.Value = 50;
                numFrameRate.Value = 15;
                numBitrate.Value = 128;
                cbQuality.SelectedItem = ImageQuality.Best.GetName();
                cbRateControl.SelectedIndex = 1;
                cbResolution.SelectedIndex = 1;
                videoOptions.ResolutionRepresentation = cbResolution.SelectedItem.ToString();
                cbVideoFormat.SelectedItem = VideoSource.StreamFormat.MPEG4.ToString();
            }
        }

        /// <summary>
        /// The NumericUpDown decimal is cast to the option's type, so the value-changed handlers
        /// here all run on user edits and on assignments from code alike.
        /// </summary>
        private void numIFrameRate_ValueChanged(object sender, EventArgs e)
        {
            videoOptions.KeyInterval = (uint)numIFrameRate.Value;
        }

        private void numFrameRate_ValueChanged(object sender, EventArgs e)
        {
            videoOptions.FrameRate = (float)numFrameRate.Value;
        }

        private void numBitrate_ValueChanged(object sender, EventArgs e)
        {
            videoOptions.Bitrate = (uint)numBitrate.Value;
        }

        /// <summary>
        /// Matches the chosen display name against every ImageQuality value. If nothing matches,
        /// the option is left unchanged. It is wired to SelectionChangeCommitted, so only user
        /// picks reach it.
        /// </summary>
        private void numQuality_ValueChanged(object sender, EventArgs e)
        {
            foreach (ImageQuality iq in Enum.GetValues(typeof(ImageQuality)))
                if (cbQuality.SelectedItem.ToString() == iq.GetName())
                    videoOptions.ImageQuality = iq;
        }

        private void cbProfile_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Matches by name, so if two profiles share a name the last one wins.
            foreach (BSProfile pr in camera.AvailableProfiles)
                if (pr.Name == cbProfile.SelectedItem.ToString())
                    camera.CurrentProfile = pr;

            // Cleared so that the appending in LoadFormOptions does not duplicate entries.
            cbVideoFormat.Items.Clear();
            cbResolution.Items.Clear();
            cbQuality.Items.Clear();
            cbAudioFormat.Items.Clear();
            cbRateControl.Items.Clear();
            cbSourse.Items.Clear();
            cbAudioBitrate.Items.Clear();
            cbSamplingRate.Items.Clear();

            LoadFormOptions();
        }

        private void cbVideoFormat_SelectedValueChanged(object sender, EventArgs e)
        {
            // Runs for user changes and for selections set from code. Choosing MJPEG disables rate
            // control and key interval and forces VBR, which in turn enables quality and disables
            // bitrate.
            if (cbVideoFormat.SelectedItem.ToString() == VideoSource.StreamFormat.MPEG4.ToString())
            {
                videoOptions.VideoFormat = VideoSource.StreamFormat.MPEG4;
                cbRateControl.Enabled = true;
                numIFrameRate.Enabled = true;
                cbQuality.Enabled = true;
            }

            if (cbVideoFormat.SelectedItem.ToString() == VideoSource.StreamFormat.MJPEG.ToString())
            {
                videoOptions.VideoFormat = VideoSource.StreamFormat.MJPEG;
                cbRateControl.Enabled = false;
                numIFrameRate.Enabled = false;
                cbQuality.Enabled = true;
                cbRateControl.SelectedItem = VideoSource.NamedEnumExtensions.GetName(VideoSource.RateControl.VBR);
            }
        }

        private void cbResolution_SelectionChangeCommitted(object sender, EventArgs e)
        {
            videoOptions.ResolutionRepresentation = cbResolution.SelectedItem.ToString();
        }

        private void cbRateControl_SelectedValueChanged(object sender, EventArgs e)
        {
            // CBR enables bitrate and disables quality, and VBR does the reverse. The uppercase
            // strings match the case-insensitive check in LoadFormOptions.
            if (cbRateControl.SelectedItem.ToString() == VideoSource.NamedEnumExtensions.GetName(VideoSource.RateControl.CBR))
            {
                videoOptions.RateControl = "CBR";
                cbQuality.Enabled = false;
                numBitrate.Enabled = true;
            }

            if (cbRateControl.SelectedItem.ToString() == VideoSource.NamedEnumExtensions.GetName(VideoSource.RateControl.VBR))
            {
                videoOptions.RateControl = "VBR";
                cbQuality.Enabled = true;
                numBitrate.Enabled = false;
            }
        }

        /// <summary>
        /// Also runs on Escape through CancelButton, before the dialog closes with a Cancel result.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            // The controls wrote into the profile's own options, so these are put back before the
            // profile is made current again (which copies them into the camera's current options).
            BSSeriesVideoOptions profileOptions = oldProfile.ProfileOptions;
            oldIAMVideoOptions.CopyTo(ref profileOptions);
            // Restoring oldProfile also undoes any profile switch made through cbProfile.
            camera.CurrentProfile = oldProfile;
        }
    }
}
