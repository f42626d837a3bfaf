/*
 * Shows a dialog with six drop-down lists. The codec list holds the formats the options offer
 * resolutions for, and choosing a codec fills the other five boxes from that codec's offered value
 * lists and its stored settings. The options object is shared with the caller and read throughout,
 * but it is written only in the OK handler. That handler copies the selections into the chosen
 * codec's fields and into the common current-stream fields. In the constructor the selection event
 * must be wired before the first selection is made, or the boxes are never filled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VideoSource;

namespace Peldatro.NSeries
{
	/// <summary>
	/// Video settings of a megapixel camera: the codec streamed, and that codec's resolution,
	/// frame rate, rate control, bitrate and quantizer, chosen from the values the camera offers.
	/// The caller's options are changed only on OK.
	/// </summary>
	public class VideoSetMegapixelForm : Form
	{
		/// <summary>
		/// Held by reference, not copied. The offered lists are read from it while the dialog is
		/// open, and the OK handler writes the caller's object directly.
		/// </summary>
		private readonly NSeriesVideoOptions options;
		/// <summary>
		/// All six are drop-down lists, so a value can only be one of the listed strings, and
		/// selections are matched by string, not by number.
		/// </summary>
		private readonly ComboBox cbFormat = new ComboBox(), cbResolution = new ComboBox(), cbFrameRate = new ComboBox(),
			cbRateControl = new ComboBox(), cbBitrate = new ComboBox(), cbQuant = new ComboBox();

		public VideoSetMegapixelForm(NSeriesVideoOptions options, Peldatro.Camera.IAMCamera camera)
		{
			this.options = options;
			Icon = OEMResources.Items.FormIcon;
			Text = "Video settings";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(330, 240);

			// Labels and boxes share an index, so the two arrays must stay in the same order. Each
			// row sits 30 pixels below the last: row 2 has its box at y 70 and its label at y 74.
			string[] labels = { "Video format", "Resolution", "Frame rate", "Rate control", "Bitrate", "Quantizer" };
			ComboBox[] boxes = { cbFormat, cbResolution, cbFrameRate, cbRateControl, cbBitrate, cbQuant };
			for (int i = 0; i < boxes.Length; i++)
			{
				Controls.Add(new Label { Text = labels[i], Location = new Point(10, 14 + i * 30), Size = new Size(120, 20) });
				boxes[i].Location = new Point(140, 10 + i * 30);
				boxes[i].Size = new Size(175, 21);
				boxes[i].DropDownStyle = ComboBoxStyle.DropDownList;
				Controls.Add(boxes[i]);
			}
			// Rate control is the one list not read from the options; it is the same for every
			// codec.
			cbRateControl.Items.AddRange(new object[] { "auto", "vbr", "cbr" });

			Button btOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(160, 205), Size = new Size(75, 23) };
			Button btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(240, 205), Size = new Size(75, 23) };
			btOk.Click += btOk_Click;
			Controls.Add(btOk);
			Controls.Add(btCancel);
			AcceptButton = btOk;
			CancelButton = btCancel;

			// Only codecs the camera offers resolutions for are listed.
			foreach (StreamFormat format in new[] { StreamFormat.H264, StreamFormat.MPEG4, StreamFormat.MJPEG, StreamFormat.G3PP })
				if (Possible(format, 0) != "")
					cbFormat.Items.Add(format);
			// Subscribed before the first selection below, so that selecting the stored format
			// already fills the other five boxes. With the order swapped they would stay empty
			// until the user changed codec.
			cbFormat.SelectedIndexChanged += delegate { ShowFormat((StreamFormat)cbFormat.SelectedItem); };
			cbFormat.SelectedItem = options.VideoFormat;
			// A stored format that is not listed falls back to the first listed one. With no codec
			// listed nothing is selected and the other boxes stay empty.
			if (cbFormat.SelectedIndex < 0 && cbFormat.Items.Count > 0)
				cbFormat.SelectedIndex = 0;
		}

		/// <summary>
		/// The list the camera offers for a codec: 0 resolutions, 1 frame rates, 2 bitrates, 3 quantizers.
		/// </summary>
		private string Possible(StreamFormat format, int what)
		{
			// Builds the four lists of one codec and indexes into them, so what must be 0 to 3 or
			// an IndexOutOfRangeException follows. Any format other than the first three is read
			// as G3PP.
			switch (format)
			{
				case StreamFormat.H264: return new[] { options.PossibleResolution_H264, options.PossibleFPS_H264, options.PossibleBitrate_string_H264, options.PossibleQuant_H264 }[what];
				case StreamFormat.MPEG4: return new[] { options.PossibleResolution_MPEG4, options.PossibleFPS_MPEG4, options.PossibleBitrate_string_MPEG4, options.PossibleQuant_MPEG4 }[what];
				case StreamFormat.MJPEG: return new[] { options.PossibleResolution_MJPEG, options.PossibleFPS_MJPEG, options.PossibleBitrate_string_MJPEG, options.PossibleQuant_MJPEG }[what];
				default: return new[] { options.PossibleResolution_G3PP, options.PossibleFPS_G3PP, options.PossibleBitrate_string_G3PP, options.PossibleQuant_G3PP }[what];
			}
		}

		/// <summary>
		/// Values is a comma-separated list such as "5,10,15,30". Current is chosen when it equals
		/// an entry exactly, otherwise the first entry is chosen, so a current of "25" shows "5". A
		/// null or empty list leaves the box empty and unselected.
		/// </summary>
		private static void Fill(ComboBox box, string values, string current)
		{
			// Cleared first so that no entries of the previously shown codec remain.
			box.Items.Clear();
			if (!string.IsNullOrEmpty(values))
				box.Items.AddRange(values.Split(','));
			box.SelectedItem = current;
			if (box.SelectedIndex < 0 && box.Items.Count > 0)
				box.SelectedIndex = 0;
		}

		/// <summary>
		/// Runs on every codec change and always shows the stored settings of that codec, so edits
		/// made to the boxes for another codec before switching are lost.
		/// </summary>
		private void ShowFormat(StreamFormat format)
		{
			switch (format)
			{
				case StreamFormat.H264:
					Show(format, options.ResolutionRepresentation_H264, options.FrameRate_H264, options.RateControl_H264, options.Bitrate_string_H264, options.Quant_H264);
					break;
				case StreamFormat.MPEG4:
					Show(format, options.ResolutionRepresentation_MPEG4, options.FrameRate_MPEG4, options.RateControl_MPEG4, options.Bitrate_string_MPEG4, options.Quant_MPEG4);
					break;
				case StreamFormat.MJPEG:
					Show(format, options.ResolutionRepresentation_MJPEG, options.FrameRate_MJPEG, options.RateControl_MJPEG, options.Bitrate_string_MJPEG, options.Quant_MJPEG);
					break;
				default:
					Show(format, options.ResolutionRepresentation_G3PP, options.FrameRate_G3PP, options.RateControl_G3PP, options.Bitrate_string_G3PP, options.Quant_G3PP);
					break;
			}
		}

		private void Show(StreamFormat format, string resolution, float fps, string rateControl, string bitrate, int quant)
		{
			Fill(cbResolution, Possible(format, 0), resolution);
			// The float is turned into text with the current culture and must match an offered
			// entry as text; 30 gives "30". The OK handler parses it back with the same culture.
			Fill(cbFrameRate, Possible(format, 1), fps.ToString());
			Fill(cbBitrate, Possible(format, 2), bitrate);
			Fill(cbQuant, Possible(format, 3), quant.ToString());
			// Unlike the boxes filled by Fill, there is no fall-back to the first entry here when
			// the stored value is not auto, vbr or cbr.
			cbRateControl.SelectedItem = rateControl;
		}

		/// <summary>
		/// Runs before the dialog closes with OK. Only the chosen codec's stored settings are
		/// overwritten; the other codecs keep theirs.
		/// </summary>
		private void btOk_Click(object sender, EventArgs e)
		{
			// Nothing is saved when no codec was listed.
			if (cbFormat.SelectedItem == null)
				return;
			StreamFormat format = (StreamFormat)cbFormat.SelectedItem;
			string resolution = (string)cbResolution.SelectedItem;
			// An empty frame-rate or quantizer list saves 0. An empty rate-control or bitrate list
			// saves an empty string, while an empty resolution list saves null.
			float fps = cbFrameRate.SelectedItem == null ? 0 : float.Parse((string)cbFrameRate.SelectedItem);
			string rateControl = (string)cbRateControl.SelectedItem ?? "";
			string bitrate = (string)cbBitrate.SelectedItem ?? "";
			int quant = cbQuant.SelectedItem == null ? 0 : int.Parse((string)cbQuant.SelectedItem);
			switch (format)
			{
				case StreamFormat.H264:
					options.ResolutionRepresentation_H264 = resolution; options.FrameRate_H264 = fps; options.RateControl_H264 = rateControl; options.Bitrate_string_H264 = bitrate; options.Quant_H264 = quant;
					break;
				case StreamFormat.MPEG4:
					options.ResolutionRepresentation_MPEG4 = resolution; options.FrameRate_MPEG4 = fps; options.RateControl_MPEG4 = rateControl; options.Bitrate_string_MPEG4 = bitrate; options.Quant_MPEG4 = quant;
					break;
				case StreamFormat.MJPEG:
					options.ResolutionRepresentation_MJPEG = resolution; options.FrameRate_MJPEG = fps; options.RateControl_MJPEG = rateControl; options.Bitrate_string_MJPEG = bitrate; options.Quant_MJPEG = quant;
					break;
				default:
					options.ResolutionRepresentation_G3PP = resolution; options.FrameRate_G3PP = fps; options.RateControl_G3PP = rateControl; options.Bitrate_string_G3PP = bitrate; options.Quant_G3PP = quant;
					break;
			}
			// The current-stream fields mirror the chosen codec, so they match what was just
			// stored for it. Bitrate and quantizer are kept per codec only.
			options.VideoFormat = format;
			options.ResolutionRepresentation = resolution;
			options.FrameRate = fps;
			options.RateControl = rateControl;
		}
	}
}
