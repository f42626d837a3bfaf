/*
 * Edits a camera's video settings in a two-tab dialog. The Load handler copies an
 * NSeriesVideoOptions object and the camera's SpecialParams flags into the controls, and
 * btOk_Click writes the controls back into that same options object and those flags before
 * returning OK. Several controls depend on one another, so change handlers keep them consistent:
 * the format radios add or remove the third rate-control choice and rebuild the frame-rate list,
 * enabling RTSP forces MPEG4, and the lighting choice relabels two white-balance entries. The
 * initMode and isLoad flags tell those handlers when they run inside Load, where stored option
 * values must win over the current selection.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.NSeries
{
	/// <summary>
	/// Summary description for VideoSetForm.
	/// </summary>
	public class VideoSetForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lbFrameRate;
		private System.Windows.Forms.ComboBox cbRateControl;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button btDefaultVideoSettings;
		private System.Windows.Forms.Button btOk;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// Shared with the caller: btOk_Click changes this object in place, so the caller sees the
		/// edits through its own reference.
		/// </summary>
		public NSeriesVideoOptions options;

		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.TabControl tcVideoSettings;
		private System.Windows.Forms.TabPage tpBaseVideo;
		private System.Windows.Forms.Label lbVideoResolution;
		private System.Windows.Forms.ComboBox cbVideoResolution;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton rbMPEG4;
		private System.Windows.Forms.RadioButton rbMJpeg;
		private System.Windows.Forms.ComboBox cbQuality;
		private System.Windows.Forms.Label lbQuality;
		/// <summary>
		/// True only while Load copies options into controls; cbRateControl_SelectedIndexChanged
		/// ignores events while it is set, so Load's own visibility choices stand.
		/// </summary>
		private bool initMode;
		private System.Windows.Forms.RadioButton rbRtspDisabled;
		private System.Windows.Forms.RadioButton rbRtspEnabled;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TabPage tpAdvanced;
		private System.Windows.Forms.RadioButton rbNightModeAuto;
		private System.Windows.Forms.ComboBox cbImageFlip;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.RadioButton rbLight60;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.RadioButton rbLight50;
		private System.Windows.Forms.RadioButton rbNightModeDisable;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.RadioButton rbLightStreet;
		private System.Windows.Forms.ComboBox cbWhiteBallance;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.ComboBox cbFrameRate;
		private System.Windows.Forms.Label lbBitrate;
		private System.Windows.Forms.ComboBox cbBitrate;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.GroupBox gbVideoStreamSettings;
		private System.Windows.Forms.RadioButton rbVideoNotDisplay;
		private System.Windows.Forms.RadioButton rbVideoAlwaysDisplay;
		private System.Windows.Forms.GroupBox gbScaleSettings;
		private System.Windows.Forms.RadioButton rbField;
		private System.Windows.Forms.RadioButton rbCrop;
    /// <summary>
    /// True for the whole Load handler; SetFrameRate then takes the stored per-format frame rate
    /// instead of reading and writing back the current combo selection.
    /// </summary>
    private bool isLoad;
		private Peldatro.Camera.IAMCamera camera;


		/// <summary>
		/// Only stores the arguments; every control is filled later in the Load handler, so options
		/// and camera must be set before the form is shown.
		/// </summary>
		public VideoSetForm(NSeriesVideoOptions options, Peldatro.Camera.IAMCamera camera)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			Icon = OEMResources.Items.FormIcon;
			this.options = options;
			this.camera = camera;
		}
	
		private void VideoSetForm_Load(object sender, System.EventArgs e)
		{
      isLoad = true;
			if ( options != null )
			{
				initMode = true;
				// The bitrate and frame rate are chosen by matching item text exactly; a value
				// with no matching entry leaves the combo box without a selection.
				cbBitrate.SelectedItem = Convert.ToString(options.Bitrate);
				cbFrameRate.SelectedItem = String.Format("{0:0}", options.FrameRate);
				
				rbRtspEnabled.Enabled = rbRtspDisabled.Enabled = true;
				rbRtspEnabled.Checked = options.RtspEnabled;
				// MJPEG can only be picked while RTSP is disabled, matching
				// rbRtspDisabled_CheckedChanged, which forces MPEG4 when RTSP is turned on.
				rbRtspDisabled.Checked = rbMJpeg.Enabled = !options.RtspEnabled;

				// Compared case-insensitively; any other value leaves the rate-control selection
				// and the quality and bitrate visibility as they were.
				switch ( options.RateControl.ToLower() )
				{
					case "auto":
						cbRateControl.SelectedIndex = 0;
						cbBitrate.Visible = false;
						lbBitrate.Visible = false;
		        cbQuality.Visible = false;
		        lbQuality.Visible = false;
						break;
					case "vbr":
						cbRateControl.SelectedIndex = 1;
		        cbQuality.Visible = true;
		        lbQuality.Visible = true;
						cbBitrate.Visible = false;
						lbBitrate.Visible = false;
						break;
					case "cbr":
						cbRateControl.SelectedIndex = 2;
		        cbQuality.Visible = false;
		        lbQuality.Visible = false;
						cbBitrate.Visible = true;
						lbBitrate.Visible = true;
						break;
				}

        // Resolution
        string[] resArray = options.PossibleResolution.Split(',');
        if (resArray.Length > 0)
        {
          foreach (String res in resArray)
          {
            cbVideoResolution.Items.Add(res);
          }
        }

				// Checking a format radio fires rbMJpeg_CheckedChanged, which may drop the third
				// rate-control entry and rebuilds the frame-rate list through SetFrameRate,
				// replacing the entry selected above.
				if ( options.VideoFormat == VideoSource.StreamFormat.MPEG4 )
					rbMPEG4.Checked = true;
				else
					rbMJpeg.Checked = true;

        // Must run after both the rate-control index and the format radio are set, because
        // SetQuality branches on both.
        SetQuality();

				// Matched by exact string against the comma-separated entries added above.
				cbVideoResolution.SelectedItem = options.ResolutionRepresentation ;

				// A lighting value other than 0, 50 or 60 leaves all three lighting radios
				// unchecked.
				switch ( options.Lighting )
				{
					case 0:
						rbLightStreet.Checked = true;
						break;
					case 50:
						rbLight50.Checked = true;
						break;
					case 60:
						rbLight60.Checked = true;
						break;
					default : break;
				}

				// Two on/off strings become one of four indexes, flip counting 1 and mirror
				// counting 2; for example flip "off" with mirror "on" gives index 2. Any other
				// strings leave the index unchanged.
				if ( options.Flip  == "off" && options.Mirror == "off" )
					cbImageFlip.SelectedIndex = 0;
				if ( options.Flip  == "on" && options.Mirror == "off" )
					cbImageFlip.SelectedIndex = 1;
				if ( options.Flip  == "off" && options.Mirror == "on" )
					cbImageFlip.SelectedIndex = 2;
				if ( options.Flip  == "on" && options.Mirror == "on" )
					cbImageFlip.SelectedIndex = 3;

				if ( options.NightMode == "off")
					rbNightModeDisable.Checked = true;
				else
					rbNightModeAuto.Checked = true;

				// Two stored names share indexes 1 and 2; which name is shown depends on the
				// lighting radio, whose handlers relabel those entries.
				switch ( options.WhiteBalance )
				{
					case "sunny":
					case "fluorescent":
						cbWhiteBallance.SelectedIndex = 1;
						break;
					case "cloudy":
					case "incandescent":
						cbWhiteBallance.SelectedIndex = 2;
						break;
					case "auto":
						cbWhiteBallance.SelectedIndex = 0;
						break;
					case "blackwhite" :
						cbWhiteBallance.SelectedIndex = 3;
						break;
				}
        // The display group stays usable only when the support bit is set, while the radio below
        // reflects the current enable bit either way.
        if ((camera.SpecialParams.StreamDisplayState & VideoSource.VideoStreamDisplayState.streamDisplaySettingSupported) != VideoSource.VideoStreamDisplayState.streamDisplaySettingSupported)
        {
          gbVideoStreamSettings.Enabled = false;
        }
        if ((camera.SpecialParams.StreamDisplayState & VideoSource.VideoStreamDisplayState.streamScaleEnableSupported) == VideoSource.VideoStreamDisplayState.streamScaleEnableSupported)
          rbVideoAlwaysDisplay.Checked = true;
        else
          rbVideoNotDisplay.Checked = true;

        // The crop group follows the same pattern: one bit says whether the setting may be
        // changed, another holds the current crop-or-scale choice.
        gbScaleSettings.Enabled = ((camera.SpecialParams.IsImageCropEnabled & VideoSource.ImageCrop.streamImageCropSettingSupported) == VideoSource.ImageCrop.streamImageCropSettingSupported);
        if ((camera.SpecialParams.IsImageCropEnabled & VideoSource.ImageCrop.streamImageCropSupported) == VideoSource.ImageCrop.streamImageCropSupported)
          rbCrop.Checked = true;
        else
          rbField.Checked = true;
				
				initMode = false;
			}
      isLoad = false;
		}
	
		/// <summary>
		/// Validates and copies every control into options and the camera flags, and sets
		/// DialogResult to OK only as the last step. Any exception goes to the outer catch, which
		/// publishes it and leaves the dialog open; fields already assigned before the failure keep
		/// their new values.
		/// </summary>
		private void btOk_Click(object sender, System.EventArgs e)
		{
      try
      {
        // Check input data
        float frameRate = 0;
        // A frame rate that cannot be parsed is rethrown as an ArgumentException carrying the
        // frame-rate label text, which the outer catch publishes.
        try
        {
          frameRate = (float)Convert.ToDouble(cbFrameRate.Text);
        }
        catch
        {
          throw new ArgumentException(lbFrameRate.Text);
        }
        if (frameRate < 1 && frameRate > 30)
        {
          throw new ArgumentException(lbFrameRate.Text);
        }
        options.FrameRate = frameRate;

        // Quality
        switch (cbRateControl.SelectedIndex)
        {
          // Auto with MPEG4 stores the pair 1 and 31. Because 31 matches no quality case,
          // SetQuality would show index 4 for it on the next load.
          case 0:
            options.RateControl = "auto";
            if (rbMPEG4.Checked)
            {
              options.MaxCompression = 1;
              options.MinCompression = 31;
            }
            else
            {
              options.CompressionLevel = 0;
            }
            break;
          case 1:
            options.RateControl = "vbr";
            // Quality index 0 to 4 maps to MPEG4 compression 30, 24, 18, 12 or 6, stored as both
            // min and max, or to MJPEG level 90, 75, 50, 25 or 10. SetQuality applies the reverse
            // mapping.
            switch (cbQuality.SelectedIndex)
            {
              case 0:
                if (rbMPEG4.Checked)
                {
                  options.MinCompression = options.MaxCompression = 30;
                }
                else
                {
                  options.CompressionLevel = 90;
                }
                break;
              case 1:
                if (rbMPEG4.Checked)
                {
                  options.MinCompression = options.MaxCompression = 24;
                }
                else
                {
                  options.CompressionLevel = 75;
                }
                break;
              case 2:
                if (rbMPEG4.Checked)
                {
                  options.MinCompression = options.MaxCompression = 18;
                }
                else
                  options.CompressionLevel = 50;
                break;
              case 3:
                if (rbMPEG4.Checked)
                {
                  options.MinCompression = options.MaxCompression = 12;
                }
                else
                  options.CompressionLevel = 25;
                break;
              case 4:
                if (rbMPEG4.Checked)
                {
                  options.MinCompression = options.MaxCompression = 6;
                }
                else
                  options.CompressionLevel = 10;
                break;
            }

            break;
          case 2:
            options.RateControl = "cbr";
            options.Bitrate = Convert.ToUInt32(cbBitrate.Text);
            break;
        }

        // Resolution
        options.ResolutionRepresentation = cbVideoResolution.SelectedItem.ToString();
        // All three resolution fields receive the same string. With no resolution selected,
        // SelectedItem is null and the ToString call throws into the outer catch.
        options.ResolutionRepresentation_MJPEG = cbVideoResolution.SelectedItem.ToString();
        options.ResolutionRepresentation_MPEG4 = cbVideoResolution.SelectedItem.ToString();

        // Advanced
        switch (cbImageFlip.SelectedIndex)
        {
          // This reverses the index rule used in Load: index 3, for example, sets both flip and
          // mirror to "on".
          case 0:
            options.Flip = "off";
            options.Mirror = "off";
            break;
          case 1:
            options.Flip = "on";
            options.Mirror = "off";
            break;

          case 2:
            options.Flip = "off";
            options.Mirror = "on";
            break;

          case 3:
            options.Flip = "on";
            options.Mirror = "on";
            break;
        }

        if (rbNightModeAuto.Checked)
          options.NightMode = "auto";
        if (rbNightModeDisable.Checked)
          options.NightMode = "off";

        if (rbLight50.Checked)
          options.Lighting = 50;
        if (rbLight60.Checked)
          options.Lighting = 60;
        if (rbLightStreet.Checked)
          options.Lighting = 0;

        // The name stored for indexes 1 and 2 depends on whether street lighting is checked,
        // mirroring the relabeling done by the lighting handlers.
        switch (cbWhiteBallance.SelectedIndex)
        {
          case 0:
            options.WhiteBalance = "auto";
            break;
          case 1:
            if (rbLightStreet.Checked)
              options.WhiteBalance = "sunny";
            else
              options.WhiteBalance = "fluorescent";
            break;
          case 2:
            if (rbLightStreet.Checked)
              options.WhiteBalance = "cloudy";
            else
              options.WhiteBalance = "incandescent";
            break;
          case 3:
            options.WhiteBalance = "blackwhite";
            break;
        }

        // Video format
        if (rbMJpeg.Checked)
          options.VideoFormat = VideoSource.StreamFormat.MJPEG;
        else if (rbMPEG4.Checked)
          options.VideoFormat = VideoSource.StreamFormat.MPEG4;

        // In the two flag updates below, only the enable or crop bit is replaced; ANDing with the
        // support bit keeps whatever support state the camera reported.
        options.RtspEnabled = rbRtspEnabled.Checked;

        //video stream display
        if (rbVideoNotDisplay.Checked)
          camera.SpecialParams.StreamDisplayState = VideoSource.VideoStreamDisplayState.streamScaleDisableSupported | (camera.SpecialParams.StreamDisplayState & VideoSource.VideoStreamDisplayState.streamDisplaySettingSupported);
        else
          camera.SpecialParams.StreamDisplayState = VideoSource.VideoStreamDisplayState.streamScaleEnableSupported | (camera.SpecialParams.StreamDisplayState & VideoSource.VideoStreamDisplayState.streamDisplaySettingSupported);
        //Scale
        if (rbCrop.Checked)
          camera.SpecialParams.IsImageCropEnabled = VideoSource.ImageCrop.streamImageCropSupported | (camera.SpecialParams.IsImageCropEnabled & VideoSource.ImageCrop.streamImageCropSettingSupported);
        else
          camera.SpecialParams.IsImageCropEnabled = VideoSource.ImageCrop.streamImageScaleSupported | (camera.SpecialParams.IsImageCropEnabled & VideoSource.ImageCrop.streamImageCropSettingSupported);
        DialogResult = DialogResult.OK;
      }
      catch (Exception exc)
      {
        // Published rather than rethrown, so the user stays in the dialog and can correct the
        // input.
        ExceptionManager.Publish(exc);
      }
		}

    /// <summary>
    /// Setting rbMPEG4 fires rbMJpeg_CheckedChanged only if MPEG4 was not already checked; setting
    /// RTSP disabled re-enables the MJPEG radio.
    /// </summary>
    private void btDefaultVideoSettings_Click(object sender, EventArgs e)
    {
      cbFrameRate.SelectedItem = "25";
      cbBitrate.SelectedItem = "2048";
      rbRtspDisabled.Checked = true;
      rbMPEG4.Checked = true;
    }

		/// <summary>
		/// Street lighting relabels white-balance entries 1 and 2 in place, so their indexes keep
		/// the same meaning in btOk_Click.
		/// </summary>
		private void rbLightStreet_CheckedChanged(object sender, System.EventArgs e)
		{
			RadioButton rb = sender as RadioButton;
			if ( rb != null )
			{
        if (rb.Checked)
        {
          cbWhiteBallance.Items[1] = Messages.WhiteBalance_sunny;
          cbWhiteBallance.Items[2] = Messages.WhiteBalance_cloudy;
        }
			}
		}

		/// <summary>
		/// Also wired to rbLight60, so both mains-frequency choices show the fluorescent and
		/// incandescent labels.
		/// </summary>
		private void rbLight50_CheckedChanged(object sender, System.EventArgs e)
		{
			RadioButton rb = sender as RadioButton;
			if ( rb != null )
			{
        if (rb.Checked)
        {
          cbWhiteBallance.Items[1] = Messages.WhiteBalance_fluorescent;
          cbWhiteBallance.Items[2] = Messages.WhiteBalance_incandescent;
        }
			}
		}

		/// <summary>
		/// Shows the quality combo for VBR (index 1) or the bitrate combo for CBR (index 2), and
		/// neither for auto.
		/// </summary>
		private void cbRateControl_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(!initMode)
			{
				switch ( cbRateControl.SelectedIndex )
				{
					case 0:
						cbQuality.Visible = false;
			      lbQuality.Visible = false;
						cbBitrate.Visible = false;
						lbBitrate.Visible = false;
						break;
					case 1:
						cbQuality.Visible = true;
			      lbQuality.Visible = true;
						cbBitrate.Visible = false;
						lbBitrate.Visible = false;
            SetQuality();
						break;
					case 2:
						cbQuality.Visible = false;
			      lbQuality.Visible = false;
						cbBitrate.Visible = true;
						lbBitrate.Visible = true;
						// Restores the stored bitrate when its text is in the list, otherwise
						// falls back to the first entry.
						cbBitrate.SelectedItem = options.Bitrate.ToString();
						if ( cbBitrate.SelectedItem == null )
							cbBitrate.SelectedIndex = 0;
						break;
				}
			}
		}

		/// <summary>
		/// Selects the quality index from the stored compression: the MPEG4 minimum compression, or
		/// the MJPEG level when VBR is selected. Unknown values select index 4; for example,
		/// MinCompression 18 gives index 2.
		/// </summary>
		private void SetQuality()
		{
			if ( rbMPEG4.Checked ) // MPEG4
			{
				uint minCompression = options.MinCompression;
				switch ( minCompression )
				{
            case 30: 
              cbQuality.SelectedIndex = 0;
              break;
				    case 24: 
              cbQuality.SelectedIndex = 1;
              break;
				    case 18: 
              cbQuality.SelectedIndex = 2;
              break;
				    case 12: 
              cbQuality.SelectedIndex = 3;
              break;
				    case 6: 
              cbQuality.SelectedIndex = 4;
              break;
				    default: 
              cbQuality.SelectedIndex = 4;
              break;
				}
			}
			else
			{
				// For MJPEG outside VBR the quality selection is left untouched.
				if ( cbRateControl.SelectedIndex == 1 ) // VBR
					switch ( options.CompressionLevel )
					{
						case 90:
							cbQuality.SelectedIndex = 0;
							break;
						case 75:
							cbQuality.SelectedIndex = 1;
							break;
						case 50:
							cbQuality.SelectedIndex = 2;
							break;
						case 25:
							cbQuality.SelectedIndex = 3;
							break;
						case 10:
							cbQuality.SelectedIndex = 4;
							break;
						default: 
							cbQuality.SelectedIndex = 4;
							break;
					}		
			}
		}

		/// <summary>
		/// Wired to both format radios, so it runs whenever either one changes. MJPEG cannot use
		/// the third rate-control entry, so that entry is removed for MJPEG and re-added for MPEG4.
		/// </summary>
		private void rbMJpeg_CheckedChanged(object sender, System.EventArgs e)
		{
			if ( rbMJpeg.Checked )
			{
				if (cbRateControl.Items.Count > 2)
				{
					if (cbRateControl.SelectedIndex == 2)
					{
						// A CBR selection moves to VBR before the entry is removed, so the combo
						// is not left pointing at a removed item.
						cbRateControl.SelectedIndex = 1;
					}
					cbRateControl.Items.RemoveAt( 2 );
				}
			}
			else
				if ( rbMPEG4.Checked )
				{
					System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VideoSetForm));
					if (cbRateControl.Items.Count < 3)
					{
						// Re-added with the same resource key the designer used, so it gets the
						// same localized text.
						cbRateControl.Items.Add( resources.GetString( "cbRateControl.Items2" ) );
					}
				}

			SetFrameRate();
		}

		/// <summary>
		/// Turning RTSP on disables MJPEG and switches to MPEG4.
		/// </summary>
		private void rbRtspDisabled_CheckedChanged(object sender, System.EventArgs e)
		{
			rbMJpeg.Enabled = rbRtspDisabled.Checked;
			if(!rbRtspDisabled.Checked)
				rbMPEG4.Checked = true;
		}

		/// <summary>
		/// Rebuilds the frame-rate list from the comma-separated values for the checked format and
		/// picks the value to select. During Load this is the stored per-format rate; otherwise it
		/// is the list entry nearest the current selection, which is also written back to options.
		/// </summary>
		private void SetFrameRate()
		{
			List <float> framesLst = new List<float>(3);
			string maxframerate;
			if ( rbMJpeg.Checked )
        maxframerate = options.PossibleFPS_MJPEG;
			else
				maxframerate = options.PossibleFPS_MPEG4;
      // Entries that fail to parse are published and skipped, so the list holds only valid floats.
      string[] frames = maxframerate.Split(',');
      foreach (String frame in frames)
      {
        try
        {
          framesLst.Add(float.Parse(frame));
        }
        catch (Exception exc)
        {
          ExceptionManager.Publish(new ParseFrameRateException(frame, exc));
        }
      }
		
			// An empty list gets the single value 1 so the indexing below always has an element.
			if (framesLst.Count == 0)
      {
        framesLst.Add(1);
        ExceptionManager.Publish(new NoFrameRateValuesException(String.Format("MJPEG {0}, MPEG4 {1}", options.PossibleFPS_MJPEG, options.PossibleFPS_MPEG4)));
      }
            
			float fpsValue = 1;

      if(isLoad)
      {
        if (rbMJpeg.Checked)
          fpsValue = options.FrameRate_MJPEG;
        else
          fpsValue = options.FrameRate_MPEG4;
        // A stored rate missing from the list is replaced by the last entry.
        if (!framesLst.Contains(fpsValue))
        {
          fpsValue = framesLst[framesLst.Count - 1];
        }
      }
      else
      {
        try
        {
          fpsValue = float.Parse(cbFrameRate.SelectedItem.ToString());
        }
        catch (Exception exc)
        {
          ExceptionManager.Publish(new ParseFrameRateException(cbFrameRate.SelectedItem.ToString(), exc));
          // The selected item must be non-null here; a parse failure falls back to the last list
          // entry.
          fpsValue = framesLst[framesLst.Count - 1];
        }

        // Nearest-value search: with list 5, 10, 15, 25 and a selection of 12, the distances are
        // 7, 2, 3 and 13, so index 1 and the value 10 are chosen. An exact match stops the search
        // early.
        float minCount = Math.Abs(framesLst[0] - fpsValue);
        int indexToSetFrameRate = 0;
        for (int i=0; i < framesLst.Count; i++)
        {
          float count = Math.Abs(framesLst[i] - fpsValue);
          if (count == 0.0)
          {
            indexToSetFrameRate = i;
            break;
          }
          if (count < minCount)
          {
            minCount = count;
            indexToSetFrameRate = i;
          } 
        }
        fpsValue = framesLst[indexToSetFrameRate];
        //if result was changed set this value to options
        if (rbMJpeg.Checked)
          options.FrameRate_MJPEG = fpsValue;
        else
          options.FrameRate_MPEG4 = fpsValue;
      }
      cbFrameRate.Items.Clear();
      foreach (float val in framesLst)
      {
        // Items are stored as boxed floats, so the SelectedItem assignment below matches by float
        // equality, not by text.
        Single frameRateValue = val;
        cbFrameRate.Items.Add(frameRateValue);
      }
		  cbFrameRate.SelectedItem = fpsValue;
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Builds the controls from the form's resources. The rate-control list starts with three
		/// entries and each format radio's handler adjusts it; rbLight60 shares rbLight50's handler
		/// and btCancel returns Cancel without any code in this class.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VideoSetForm));
			this.lbFrameRate = new System.Windows.Forms.Label();
			this.cbRateControl = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.btDefaultVideoSettings = new System.Windows.Forms.Button();
			this.btOk = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.tcVideoSettings = new System.Windows.Forms.TabControl();
			this.tpBaseVideo = new System.Windows.Forms.TabPage();
			this.gbScaleSettings = new System.Windows.Forms.GroupBox();
			this.rbField = new System.Windows.Forms.RadioButton();
			this.rbCrop = new System.Windows.Forms.RadioButton();
			this.gbVideoStreamSettings = new System.Windows.Forms.GroupBox();
			this.rbVideoNotDisplay = new System.Windows.Forms.RadioButton();
			this.rbVideoAlwaysDisplay = new System.Windows.Forms.RadioButton();
			this.panel2 = new System.Windows.Forms.Panel();
			this.rbMJpeg = new System.Windows.Forms.RadioButton();
			this.rbMPEG4 = new System.Windows.Forms.RadioButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.rbRtspEnabled = new System.Windows.Forms.RadioButton();
			this.rbRtspDisabled = new System.Windows.Forms.RadioButton();
			this.cbBitrate = new System.Windows.Forms.ComboBox();
			this.lbBitrate = new System.Windows.Forms.Label();
			this.cbFrameRate = new System.Windows.Forms.ComboBox();
			this.cbQuality = new System.Windows.Forms.ComboBox();
			this.lbQuality = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.cbVideoResolution = new System.Windows.Forms.ComboBox();
			this.lbVideoResolution = new System.Windows.Forms.Label();
			this.tpAdvanced = new System.Windows.Forms.TabPage();
			this.panel4 = new System.Windows.Forms.Panel();
			this.rbNightModeDisable = new System.Windows.Forms.RadioButton();
			this.rbNightModeAuto = new System.Windows.Forms.RadioButton();
			this.panel3 = new System.Windows.Forms.Panel();
			this.rbLightStreet = new System.Windows.Forms.RadioButton();
			this.rbLight50 = new System.Windows.Forms.RadioButton();
			this.rbLight60 = new System.Windows.Forms.RadioButton();
			this.cbWhiteBallance = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.cbImageFlip = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.tcVideoSettings.SuspendLayout();
			this.tpBaseVideo.SuspendLayout();
			this.gbScaleSettings.SuspendLayout();
			this.gbVideoStreamSettings.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			this.tpAdvanced.SuspendLayout();
			this.panel4.SuspendLayout();
			this.panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// lbFrameRate
			// 
			resources.ApplyResources(this.lbFrameRate, "lbFrameRate");
			this.lbFrameRate.Name = "lbFrameRate";
			// 
			// cbRateControl
			// 
			resources.ApplyResources(this.cbRateControl, "cbRateControl");
			this.cbRateControl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbRateControl.FormattingEnabled = true;
			this.cbRateControl.Items.AddRange(new object[] {
                                                       resources.GetString("cbRateControl.Items"),
                                                       resources.GetString("cbRateControl.Items1"),
                                                       resources.GetString("cbRateControl.Items2")});
			this.cbRateControl.Name = "cbRateControl";
			this.cbRateControl.SelectedIndexChanged += new System.EventHandler(this.cbRateControl_SelectedIndexChanged);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// btDefaultVideoSettings
			// 
			resources.ApplyResources(this.btDefaultVideoSettings, "btDefaultVideoSettings");
			this.btDefaultVideoSettings.Name = "btDefaultVideoSettings";
			this.btDefaultVideoSettings.UseVisualStyleBackColor = true;
			this.btDefaultVideoSettings.Click += new System.EventHandler(this.btDefaultVideoSettings_Click);
			// 
			// btOk
			// 
			resources.ApplyResources(this.btOk, "btOk");
			this.btOk.Name = "btOk";
			this.btOk.UseVisualStyleBackColor = true;
			this.btOk.Click += new System.EventHandler(this.btOk_Click);
			// 
			// btCancel
			// 
			resources.ApplyResources(this.btCancel, "btCancel");
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Name = "btCancel";
			this.btCancel.UseVisualStyleBackColor = true;
			// 
			// tcVideoSettings
			// 
			resources.ApplyResources(this.tcVideoSettings, "tcVideoSettings");
			this.tcVideoSettings.Controls.Add(this.tpBaseVideo);
			this.tcVideoSettings.Controls.Add(this.tpAdvanced);
			this.tcVideoSettings.Name = "tcVideoSettings";
			this.tcVideoSettings.SelectedIndex = 0;
			// 
			// tpBaseVideo
			// 
			resources.ApplyResources(this.tpBaseVideo, "tpBaseVideo");
			this.tpBaseVideo.Controls.Add(this.gbScaleSettings);
			this.tpBaseVideo.Controls.Add(this.gbVideoStreamSettings);
			this.tpBaseVideo.Controls.Add(this.panel2);
			this.tpBaseVideo.Controls.Add(this.panel1);
			this.tpBaseVideo.Controls.Add(this.cbBitrate);
			this.tpBaseVideo.Controls.Add(this.lbBitrate);
			this.tpBaseVideo.Controls.Add(this.cbFrameRate);
			this.tpBaseVideo.Controls.Add(this.cbQuality);
			this.tpBaseVideo.Controls.Add(this.lbQuality);
			this.tpBaseVideo.Controls.Add(this.label2);
			this.tpBaseVideo.Controls.Add(this.label1);
			this.tpBaseVideo.Controls.Add(this.cbVideoResolution);
			this.tpBaseVideo.Controls.Add(this.cbRateControl);
			this.tpBaseVideo.Controls.Add(this.btDefaultVideoSettings);
			this.tpBaseVideo.Controls.Add(this.lbVideoResolution);
			this.tpBaseVideo.Controls.Add(this.lbFrameRate);
			this.tpBaseVideo.Controls.Add(this.label4);
			this.tpBaseVideo.Name = "tpBaseVideo";
			this.tpBaseVideo.UseVisualStyleBackColor = true;
			// 
			// gbScaleSettings
			// 
			resources.ApplyResources(this.gbScaleSettings, "gbScaleSettings");
			this.gbScaleSettings.Controls.Add(this.rbField);
			this.gbScaleSettings.Controls.Add(this.rbCrop);
			this.gbScaleSettings.Name = "gbScaleSettings";
			this.gbScaleSettings.TabStop = false;
			// 
			// rbField
			// 
			resources.ApplyResources(this.rbField, "rbField");
			this.rbField.Name = "rbField";
			this.rbField.TabStop = true;
			this.rbField.UseVisualStyleBackColor = true;
			// 
			// rbCrop
			// 
			resources.ApplyResources(this.rbCrop, "rbCrop");
			this.rbCrop.Name = "rbCrop";
			this.rbCrop.TabStop = true;
			this.rbCrop.UseVisualStyleBackColor = true;
      // 
      // gbVideoStreamSettings
      // 
      resources.ApplyResources(this.gbVideoStreamSettings, "gbVideoStreamSettings");
      this.gbVideoStreamSettings.Controls.Add(this.rbVideoNotDisplay);
      this.gbVideoStreamSettings.Controls.Add(this.rbVideoAlwaysDisplay);
      this.gbVideoStreamSettings.Name = "gbVideoStreamSettings";
      this.gbVideoStreamSettings.TabStop = false;
      // 
      // rbVideoNotDisplay
      // 
      resources.ApplyResources(this.rbVideoNotDisplay, "rbVideoNotDisplay");
      this.rbVideoNotDisplay.Name = "rbVideoNotDisplay";
      this.rbVideoNotDisplay.TabStop = true;
      this.rbVideoNotDisplay.UseVisualStyleBackColor = true;
      // 
      // rbVideoAlwaysDisplay
      // 
      resources.ApplyResources(this.rbVideoAlwaysDisplay, "rbVideoAlwaysDisplay");
      this.rbVideoAlwaysDisplay.Name = "rbVideoAlwaysDisplay";
      this.rbVideoAlwaysDisplay.TabStop = true;
      this.rbVideoAlwaysDisplay.UseVisualStyleBackColor = true;
			// 
			// panel2
			// 
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Controls.Add(this.rbMJpeg);
			this.panel2.Controls.Add(this.rbMPEG4);
			this.panel2.Name = "panel2";
			// 
			// rbMJpeg
			// 
			resources.ApplyResources(this.rbMJpeg, "rbMJpeg");
			this.rbMJpeg.Name = "rbMJpeg";
			this.rbMJpeg.UseVisualStyleBackColor = true;
		  this.rbMJpeg.CheckedChanged += new System.EventHandler(this.rbMJpeg_CheckedChanged);
			// 
			// rbMPEG4
			// 
			resources.ApplyResources(this.rbMPEG4, "rbMPEG4");
			this.rbMPEG4.Name = "rbMPEG4";
			this.rbMPEG4.UseVisualStyleBackColor = true;
			this.rbMPEG4.CheckedChanged += new System.EventHandler(this.rbMJpeg_CheckedChanged);
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.rbRtspEnabled);
			this.panel1.Controls.Add(this.rbRtspDisabled);
			this.panel1.Name = "panel1";
			// 
			// rbRtspEnabled
			// 
			resources.ApplyResources(this.rbRtspEnabled, "rbRtspEnabled");
			this.rbRtspEnabled.Name = "rbRtspEnabled";
			this.rbRtspEnabled.TabStop = true;
			this.rbRtspEnabled.UseVisualStyleBackColor = true;
			// 
			// rbRtspDisabled
			// 
			resources.ApplyResources(this.rbRtspDisabled, "rbRtspDisabled");
			this.rbRtspDisabled.Name = "rbRtspDisabled";
			this.rbRtspDisabled.TabStop = true;
			this.rbRtspDisabled.UseVisualStyleBackColor = true;
			this.rbRtspDisabled.CheckedChanged += new System.EventHandler(this.rbRtspDisabled_CheckedChanged);
			// 
			// cbBitrate
			// 
			resources.ApplyResources(this.cbBitrate, "cbBitrate");
			this.cbBitrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbBitrate.FormattingEnabled = true;
			this.cbBitrate.Items.AddRange(new object[] {
                                               resources.GetString("cbBitrate.Items"),
                                               resources.GetString("cbBitrate.Items1"),
                                               resources.GetString("cbBitrate.Items2"),
                                               resources.GetString("cbBitrate.Items3"),
                                               resources.GetString("cbBitrate.Items4"),
                                               resources.GetString("cbBitrate.Items5"),
                                               resources.GetString("cbBitrate.Items6"),
                                               resources.GetString("cbBitrate.Items7"),
                                               resources.GetString("cbBitrate.Items8"),
                                               resources.GetString("cbBitrate.Items9")});
			this.cbBitrate.Name = "cbBitrate";
			// 
			// lbBitrate
			// 
			resources.ApplyResources(this.lbBitrate, "lbBitrate");
			this.lbBitrate.Name = "lbBitrate";
			// 
			// cbFrameRate
			// 
			resources.ApplyResources(this.cbFrameRate, "cbFrameRate");
			this.cbFrameRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbFrameRate.FormattingEnabled = true;
			this.cbFrameRate.Items.AddRange(new object[] {
                                                 resources.GetString("cbFrameRate.Items"),
                                                 resources.GetString("cbFrameRate.Items1"),
                                                 resources.GetString("cbFrameRate.Items2"),
                                                 resources.GetString("cbFrameRate.Items3"),
                                                 resources.GetString("cbFrameRate.Items4"),
                                                 resources.GetString("cbFrameRate.Items5")});
			this.cbFrameRate.Name = "cbFrameRate";
			// 
			// cbQuality
			// 
			resources.ApplyResources(this.cbQuality, "cbQuality");
			this.cbQuality.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbQuality.FormattingEnabled = true;
			this.cbQuality.Items.AddRange(new object[] {
                                            resources.GetString("cbQuality.Items"),
                                            resources.GetString("cbQuality.Items1"),
                                            resources.GetString("cbQuality.Items2"),
                                            resources.GetString("cbQuality.Items3"),
                                            resources.GetString("cbQuality.Items4")});
			this.cbQuality.Name = "cbQuality";
			// 
			// lbQuality
			// 
			resources.ApplyResources(this.lbQuality, "lbQuality");
			this.lbQuality.Name = "lbQuality";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cbVideoResolution
			// 
			resources.ApplyResources(this.cbVideoResolution, "cbVideoResolution");
			this.cbVideoResolution.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbVideoResolution.FormattingEnabled = true;
			this.cbVideoResolution.Name = "cbVideoResolution";
			// 
			// lbVideoResolution
			// 
			resources.ApplyResources(this.lbVideoResolution, "lbVideoResolution");
			this.lbVideoResolution.Name = "lbVideoResolution";
			// 
			// tpAdvanced
			// 
			resources.ApplyResources(this.tpAdvanced, "tpAdvanced");
			this.tpAdvanced.Controls.Add(this.panel4);
			this.tpAdvanced.Controls.Add(this.panel3);
			this.tpAdvanced.Controls.Add(this.cbWhiteBallance);
			this.tpAdvanced.Controls.Add(this.label8);
			this.tpAdvanced.Controls.Add(this.label7);
			this.tpAdvanced.Controls.Add(this.label6);
			this.tpAdvanced.Controls.Add(this.cbImageFlip);
			this.tpAdvanced.Controls.Add(this.label5);
			this.tpAdvanced.Name = "tpAdvanced";
			this.tpAdvanced.UseVisualStyleBackColor = true;
			// 
			// panel4
			// 
			resources.ApplyResources(this.panel4, "panel4");
			this.panel4.Controls.Add(this.rbNightModeDisable);
			this.panel4.Controls.Add(this.rbNightModeAuto);
			this.panel4.Name = "panel4";
			// 
			// rbNightModeDisable
			// 
			resources.ApplyResources(this.rbNightModeDisable, "rbNightModeDisable");
			this.rbNightModeDisable.Name = "rbNightModeDisable";
			this.rbNightModeDisable.TabStop = true;
			this.rbNightModeDisable.UseVisualStyleBackColor = true;
			// 
			// rbNightModeAuto
			// 
			resources.ApplyResources(this.rbNightModeAuto, "rbNightModeAuto");
			this.rbNightModeAuto.Name = "rbNightModeAuto";
			this.rbNightModeAuto.TabStop = true;
			this.rbNightModeAuto.UseVisualStyleBackColor = true;
			// 
			// panel3
			// 
			resources.ApplyResources(this.panel3, "panel3");
			this.panel3.Controls.Add(this.rbLightStreet);
			this.panel3.Controls.Add(this.rbLight50);
			this.panel3.Controls.Add(this.rbLight60);
			this.panel3.Name = "panel3";
			// 
			// rbLightStreet
			// 
			resources.ApplyResources(this.rbLightStreet, "rbLightStreet");
			this.rbLightStreet.Name = "rbLightStreet";
			this.rbLightStreet.TabStop = true;
			this.rbLightStreet.UseVisualStyleBackColor = true;
			this.rbLightStreet.CheckedChanged += new System.EventHandler(this.rbLightStreet_CheckedChanged);
			// 
			// rbLight50
			// 
			resources.ApplyResources(this.rbLight50, "rbLight50");
			this.rbLight50.Name = "rbLight50";
			this.rbLight50.TabStop = true;
			this.rbLight50.UseVisualStyleBackColor = true;
			this.rbLight50.CheckedChanged += new System.EventHandler(this.rbLight50_CheckedChanged);
			// 
			// rbLight60
			// 
			resources.ApplyResources(this.rbLight60, "rbLight60");
			this.rbLight60.Name = "rbLight60";
			this.rbLight60.TabStop = true;
			this.rbLight60.UseVisualStyleBackColor = true;
			this.rbLight60.CheckedChanged += new System.EventHandler(this.rbLight50_CheckedChanged);
			// 
			// cbWhiteBallance
			// 
			resources.ApplyResources(this.cbWhiteBallance, "cbWhiteBallance");
			this.cbWhiteBallance.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbWhiteBallance.FormattingEnabled = true;
			this.cbWhiteBallance.Items.AddRange(new object[] {
                                               resources.GetString("cbWhiteBallance.Items"),
                                               resources.GetString("cbWhiteBallance.Items1"),
                                               resources.GetString("cbWhiteBallance.Items2"),
                                               resources.GetString("cbWhiteBallance.Items3")});
			this.cbWhiteBallance.Name = "cbWhiteBallance";
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// cbImageFlip
			// 
			resources.ApplyResources(this.cbImageFlip, "cbImageFlip");
			this.cbImageFlip.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbImageFlip.FormattingEnabled = true;
			this.cbImageFlip.Items.AddRange(new object[] {
                                          resources.GetString("cbImageFlip.Items"),
                                          resources.GetString("cbImageFlip.Items1"),
                                          resources.GetString("cbImageFlip.Items2"),
                                          resources.GetString("cbImageFlip.Items3")});
			this.cbImageFlip.Name = "cbImageFlip";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// VideoSetForm
			// 
			this.AcceptButton = this.btOk;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btCancel;
			this.Controls.Add(this.tcVideoSettings);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VideoSetForm";
			this.Load += new System.EventHandler(this.VideoSetForm_Load);
			this.tcVideoSettings.ResumeLayout(false);
			this.tpBaseVideo.ResumeLayout(false);
			this.tpBaseVideo.PerformLayout();
			this.gbScaleSettings.ResumeLayout(false);
			this.gbScaleSettings.PerformLayout();
      this.gbVideoStreamSettings.ResumeLayout(false);
      this.gbVideoStreamSettings.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.tpAdvanced.ResumeLayout(false);
			this.tpAdvanced.PerformLayout();
			this.panel4.ResumeLayout(false);
			this.panel4.PerformLayout();
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
