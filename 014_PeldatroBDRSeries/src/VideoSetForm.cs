/*
 * Shows a dialog that edits a BDR-series device's video settings: stream display mode, image crop
 * or stretch, RTSP transport and profiles. Load copies flag values from the device's special
 * parameters and the transport type from the options into the controls. OK writes the controls
 * back to the device and options, marks the device for reconnection and closes with
 * DialogResult.OK. If a write throws, the exception is published and the dialog stays open.
 * Default changes only the transport choice.
 */
using System;
using System.Windows.Forms;
using Peldatro.Camera;
using VideoSource;
using Peldatro.NVR;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using OEMResources;

namespace Peldatro.BDRSeries
{
	public partial class VideoSetForm : Form
	{
		/// <summary>
		/// Device for which video settings are brought
		/// </summary>
		private IAMNVR device;

		/// <summary>
		/// Holds the transport protocol settings. When null, Load leaves every control at its
		/// designer default.
		/// </summary>
		private BDRSeriesVideoOptions options;

		/// <summary>
		/// Initializes a new instance of the <see cref="VideoSetForm"/> class.
		/// </summary>
		public VideoSetForm()
		{
			InitializeComponent();
			Icon = Items.FormIcon;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VideoSetForm"/> class.
		/// </summary>
		/// <param name="options">The options.</param>
		/// <param name="device">Video settings device.</param>
		public VideoSetForm(BDRSeriesVideoOptions options, IAMNVR device)
			: this()
		{
			this.options = options;
			this.device = device;
		}

		private void VideoSetForm_Load(object sender, EventArgs e)
		{
			if ((options != null))
			{
				// Camera info is fetched only when the model name is still empty, before the
				// special parameters and profiles below are read.
				if (string.IsNullOrEmpty(device.CamModel))
				{
					device.FillCamInfo();
				}
				// Each Enable flag turns its group on or off; the other flags of the same value
				// pick the radio button that starts checked.
				gbVideoStreamSettings.Enabled = device.SpecialParams.StreamDisplayState.HasFlag(VideoSource.VideoStreamDisplayState.Enable);
				rbVideoAlwaysDisplay.Checked = device.SpecialParams.StreamDisplayState.HasFlag(VideoSource.VideoStreamDisplayState.AlwaysDisplay);
				rbVideoNotDisplay.Checked = device.SpecialParams.StreamDisplayState.HasFlag(VideoSource.VideoStreamDisplayState.NotDisplay);
				gbScaleSettings.Enabled = device.SpecialParams.IsImageCropEnabled.HasFlag(VideoSource.ImageCrop.Enable);
				rbCrop.Checked = device.SpecialParams.IsImageCropEnabled.HasFlag(VideoSource.ImageCrop.Crop);
				rbField.Checked = device.SpecialParams.IsImageCropEnabled.HasFlag(VideoSource.ImageCrop.Stretch);	
				profileSettings.Enabled = false;
				profileSettings.MaxActiveProfileCount = device.AvailableProfiles.Count;
				profileSettings.NeedPriviosProfileActivate = true;
				profileSettings.DrawProfileSettings(device.AvailableProfiles, device.CurrentProfile);
				profileSettings.IsEditEnable = false;
				rbRtspUdp.Enabled = false;
				rbRtspUdp.Checked = options.TransportProtocolType == VideoSource.NET_PROTOCOL_TYPE.UDP;
				rbRtspTcp.Checked = options.TransportProtocolType == VideoSource.NET_PROTOCOL_TYPE.TCP;
				}
		}

		private void btOk_Click(object sender, EventArgs e)
		{
			try
			{
				// Each setting is stored as the single flag chosen by its radio, so flags not
				// listed here are dropped.
				device.SpecialParams.StreamDisplayState = rbVideoNotDisplay.Checked
								? VideoStreamDisplayState.NotDisplay
								: VideoStreamDisplayState.AlwaysDisplay;
				device.SpecialParams.IsImageCropEnabled = rbCrop.Checked
								? VideoSource.ImageCrop.Crop
								: VideoSource.ImageCrop.Stretch;
				options.TransportProtocolType = rbRtspTcp.Checked
								? VideoSource.NET_PROTOCOL_TYPE.TCP
								: VideoSource.NET_PROTOCOL_TYPE.UDP;
				device.CurrentProfile = profileSettings.NewCurrentProfile;
				device.AvailableProfiles = profileSettings.NewAvailableProfiles;
				// This runs only after every assignment above succeeds, because any exception
				// jumps to the catch first.
				device.NeedReconnect = true;
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
		}

		private void btDefault_Click(object sender, EventArgs e)
		{
			// With a UDP default this only unchecks TCP, so a following OK stores UDP.
			rbRtspTcp.Checked = options.DefaultTransportProtocolType == VideoSource.NET_PROTOCOL_TYPE.TCP;
		}
	}
}
