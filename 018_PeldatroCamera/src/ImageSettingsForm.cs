/*
 * Modal dialog for editing a connected camera's brightness, contrast, saturation and hue, each
 * shown as a trackbar paired with a numeric box. Load reads the camera's current options into
 * CurImageSettings and fills the controls. Every later edit in either control is mirrored into its
 * partner and into CurImageSettings, and marks the settings as changed. A 100 ms timer pushes
 * changed settings to the camera while the dialog is open, waiting 200 ms after the last trackbar
 * move. OK sends and then saves the settings; any other close rolls the camera back.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Timers;

using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace Peldatro.Camera
{
	public class ImageSettingsForm : Form
	{
		/// <summary>
		/// Set while Load or the defaults button writes camera values into the controls, so the
		/// change handlers copy those values without marking them as user edits.
		/// </summary>
		private bool InitMode;
		/// <summary>
		/// Dirty flag that the timer tick reads and clears; it is set by user edits, by the
		/// contrast cap on load and by the defaults button.
		/// </summary>
		private bool ValuesChanged;
		/// <summary>
		/// Raised by the numeric handler while it moves a trackbar, so the trackbar handler ignores
		/// that echo; numValueSet does the same in the other direction.
		/// </summary>
		private bool trackValueSet;
		private bool numValueSet;

		/// <summary>
		/// Time of the last user trackbar move; a tick sends nothing until 200 ms have passed since
		/// then, and MinValue lets the first tick send at once.
		/// </summary>
		DateTime lastChangeTime = DateTime.MinValue;

		/// <summary>
		/// Working copy of the camera's image options; the handlers write to it, and the timer and
		/// OK send it.
		/// </summary>
		IAMImageOptions CurImageSettings;

		System.Timers.Timer UpdateImageSettingsTimer = new System.Timers.Timer();
		private readonly object timerLock = new object();
		private bool closing;

        /// <summary>
        /// Only a successful OK sets this to OK; FormClosing rolls the camera back whenever it is
        /// still Cancel, which includes closing through the title bar.
        /// </summary>
        DialogResult dr = DialogResult.Cancel;

        IAMCamera camera;

		private System.ComponentModel.IContainer components;
		private TrackBar trackContrast;
		private TrackBar trackBrightness;
		private Button btDefaultImageSet;
		private TrackBar trackSaturation;
		private TrackBar trackHue;
		private Label label14;
		private Label label11;
		private Label label12;
		private Label label13;
		private Button btOk;
		private Button btCancel;
		private NumericUpDown numBrightnes;
		private NumericUpDown numContrast;
		private NumericUpDown numSaturation;
		private NumericUpDown numHue;

		#region Constructor

        public ImageSettingsForm(IAMCamera cam)
        {
            InitializeComponent();

            this.Icon = OEMResources.Items.FormIcon;

            camera = cam;
        }

		#endregion

		#region ImageSettingsForm

		/// <summary>
		/// Shared ValueChanged handler for all four numeric boxes, told apart by control Name.
		/// Unlike the trackbar handler it does not stamp lastChangeTime, so a typed value can go
		/// out on the next tick. The trackbar assignment needs the value within the trackbar range
		/// of 0 to 100.
		/// </summary>
		private void numBrightnes_ValueChanged(object sender, EventArgs e)
		{
			if (numValueSet) return;

			NumericUpDown numVal = sender as NumericUpDown;
			if (numVal != null)
			{
				if (!InitMode)
				{
					ValuesChanged = true;
				}

				switch (numVal.Name)
				{
					case "numBrightnes":
						// Guard set before the trackbar assignment, whose ValueChanged would
						// otherwise re-enter through trackBrightness_ValueChanged and write back
						// to this box.
						trackValueSet = true;
						trackBrightness.Value = (Int32)numVal.Value;
						CurImageSettings.Brightness = (byte)numVal.Value;
						trackValueSet = false;
						break;
					case "numContrast":
						trackValueSet = true;
						trackContrast.Value = (Int32)numVal.Value;
						CurImageSettings.Contrast = (byte)numVal.Value;
						trackValueSet = false;
						break;
					case "numSaturation":
						trackValueSet = true;
						trackSaturation.Value = (Int32)numVal.Value;
						CurImageSettings.Saturation = (byte)numVal.Value;
						trackValueSet = false;
						break;
					case "numHue":
						trackValueSet = true;
						trackHue.Value = (Int32)numVal.Value;
						CurImageSettings.Hue = (byte)numVal.Value;
						trackValueSet = false;
						break;
					default:
						break;
				}

			}
		}

		/// <summary>
		/// Shared handler for all four trackbars, matched by Name; it mirrors the value into the
		/// numeric box and into CurImageSettings.
		/// </summary>
		private void trackBrightness_ValueChanged(object sender, EventArgs e)
		{
			if (trackValueSet) return;

			TrackBar trackVal = sender as TrackBar;
			if (trackVal != null)
			{
				if (!InitMode)
				{
					ValuesChanged = true;
					// Restarts the 200 ms quiet period, so dragging a slider sends only once the
					// drag pauses.
					lastChangeTime = DateTime.Now;
				}

				switch (trackVal.Name)
				{
					case "trackBrightness":
						numValueSet = true;
						numBrightnes.Value = trackVal.Value;
						CurImageSettings.Brightness = (byte)trackVal.Value;
						numValueSet = false;
						break;
					case "trackContrast":
						numValueSet = true;
						numContrast.Value = trackVal.Value;
						CurImageSettings.Contrast = (byte)trackVal.Value;
						numValueSet = false;
						break;
					case "trackSaturation":
						numValueSet = true;
						numSaturation.Value = trackVal.Value;
						CurImageSettings.Saturation = (byte)trackVal.Value;
						numValueSet = false;
						break;
					case "trackHue":
						numValueSet = true;
						numHue.Value = trackVal.Value;
						CurImageSettings.Hue = (byte)trackVal.Value;
						numValueSet = false;
						break;
					default:
						break;
				}

			}
		}

        private void ImageSettingsForm_Load(object sender, EventArgs e)
        {
            // Without a connected camera, all inputs and OK stay disabled and no timer starts, so
            // nothing is sent or saved.
            if (camera != null && camera.status == ConStatus.IS_CONNECTED)
            {
                try
                {
                    CurImageSettings = camera.GetImageOptions();
                }
                catch (Exception ex)
                {
                    // The form is closed before the wrapped exception is thrown to whoever raised
                    // Load.
                    Close();
                    throw new CameraParamsReceptionException(camera.conString, "ImageSettings", ex);
                }

                if (CurImageSettings != null)
                {
					InitMode = true;

					numBrightnes.Value = CurImageSettings.Brightness;
					// Contrast above 100 does not fit the 0 to 100 trackbar, so it is capped and
					// marked changed. For example, a camera contrast of 120 shows as 100, the
					// handler writes 100 into CurImageSettings, and the first tick sends 100 back
					// to the camera.
					if (CurImageSettings.Contrast <= 100)
					{
						numContrast.Value = CurImageSettings.Contrast;
					}
					else
					{
						numContrast.Value = 100;
						ValuesChanged = true;
					}
					numHue.Value = CurImageSettings.Hue;
					numSaturation.Value = CurImageSettings.Saturation;

					InitMode = false;

					EnableInput(true);
				}
				else
				{
					EnableInput(false);

					throw new CameraParamsReceptionException(camera.conString, "ImageSettings");
				}

				// The timer starts only after CurImageSettings is filled, since every tick may
				// send it; Elapsed runs on a thread-pool thread and is serialized by timerLock.
				UpdateImageSettingsTimer.Interval = 100;
				UpdateImageSettingsTimer.Elapsed += new ElapsedEventHandler(UpdateImageSettingsTimer_Elapsed);
				UpdateImageSettingsTimer.Start();
            }
            else
            {
                EnableInput(false);
            }
        }

		/// <summary>
		/// The timer is stopped on entry and restarted in finally, even after the 200 ms early return,
		/// so ticks never overlap while SetImageOptions runs. Once the form is closing it stays stopped.
		/// </summary>
		private void UpdateImageSettingsTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			lock (timerLock)
			{
			if (closing) return;
			UpdateImageSettingsTimer.Stop();
			try
			{
				// Debounce: if a trackbar moved 150 ms ago this tick is skipped, and finally still
				// restarts the timer, so the check repeats 100 ms later.
				if ((DateTime.Now - lastChangeTime) < new TimeSpan(0, 0, 0, 0, 200)) return;
				
				if (ValuesChanged)
				{
					// Cleared before the send, so an edit made during SetImageOptions raises the
					// flag again and is sent on a later tick.
					ValuesChanged = false;

					HHERR_CODE hherr = camera.SetImageOptions(CurImageSettings);
					if (hherr != HHERR_CODE.SUCCESS)
					{
						throw new Exception("Error code=" + hherr);
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are published rather than thrown, since no caller waits on this timer
				// thread; the following ticks carry on.
				ExceptionManager.Publish(new CameraParamsSetException(camera.conString, "ImageSettings", ex));
			}
			finally
			{
				UpdateImageSettingsTimer.Start();
			}
			}
		}

		private void EnableInput(Boolean enable)
		{
			trackBrightness.Enabled = enable;
			trackContrast.Enabled = enable;
			trackHue.Enabled = enable;
			trackSaturation.Enabled = enable;
			numBrightnes.Enabled = enable;
			numContrast.Enabled = enable;
			numSaturation.Enabled = enable;
			numHue.Enabled = enable;

			this.btOk.Enabled = enable;
			this.btDefaultImageSet.Enabled = enable;
		}
		
		private void ImageSettingsForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Taking timerLock waits for any running tick to finish, and closing makes later ticks
			// return at once, so no send follows the rollback below.
			lock (timerLock)
			{
				closing = true;
				UpdateImageSettingsTimer.Stop();
			}
            if (dr == DialogResult.Cancel && camera != null)
            {
                try
                {
                    HHERR_CODE hherr = camera.RollBackImageOptions();
                    if (hherr != HHERR_CODE.SUCCESS)
                    {
                        throw new Exception("Error code=" + hherr);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new CameraParamsSetException(camera.conString, "ImageSettings", ex));
                }
            }
		}

		private void btOk_Click(object sender, EventArgs e)
		{
			// CurImageSettings is sent once more so that edits still inside the 200 ms wait are
			// included before SaveImageOptions is called.
			UpdateImageSettingsTimer.Stop();
			try
			{
				HHERR_CODE hherr = HHERR_CODE.SUCCESS;

                hherr = camera.SetImageOptions(CurImageSettings);
                if (hherr != HHERR_CODE.SUCCESS)
                {
                    throw new Exception("Error code=" + hherr);
                }

				hherr = camera.SaveImageOptions();
				if (hherr != HHERR_CODE.SUCCESS)
				{
					throw new Exception("Error code=" + hherr);
				}
			}
			catch (Exception ex)
			{
				// On failure the wrapped exception leaves the click handler, dr stays Cancel and
				// the form remains open.
				throw new CameraParamsSetException(camera.conString, "ImageSettings", ex);
			}

		    dr = DialogResult.OK;

			Close();
		}

		private void btCancel_Click(object sender, EventArgs e)
		{
            dr = DialogResult.Cancel;
			Close();
		}

        /// <summary>
        /// Calls SetDefaultImageSet and takes the options it returns as the new CurImageSettings.
        /// These are shown in InitMode, and ValuesChanged then makes the next tick send them.
        /// </summary>
        private void btDefaultImageSet_Click(object sender, EventArgs e)
        {
			try
			{
				CurImageSettings = camera.SetDefaultImageSet();
	            if (CurImageSettings != null)
	            {
					InitMode = true;

					numBrightnes.Value = CurImageSettings.Brightness;
					// Same 0 to 100 cap as in Load; a default contrast of 128, for example, shows
					// and is stored as 100.
					numContrast.Value = Math.Min((int)CurImageSettings.Contrast, 100);
					numHue.Value = CurImageSettings.Hue;
					numSaturation.Value = CurImageSettings.Saturation;

					InitMode = false;

					EnableInput(true);

	                ValuesChanged = true;
				}
				else
				{
					EnableInput(false);
					// A null result disables input; this empty exception becomes the inner
					// exception of the wrapped one thrown below.
					throw new Exception();
				}
			}
			catch (Exception ex)
			{
				throw new CameraParamsSetException(camera.conString, "ImageSettings", ex);
			}
        }

        #endregion

		#region Designer

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			if (disposing)
			{
				// The timer is created in a field initializer, not added to components, so it is
				// disposed here explicitly.
				UpdateImageSettingsTimer.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageSettingsForm));
			this.trackContrast = new TrackBar();
			this.trackBrightness = new TrackBar();
			this.btDefaultImageSet = new Button();
			this.trackSaturation = new TrackBar();
			this.trackHue = new TrackBar();
			this.label14 = new Label();
			this.label11 = new Label();
			this.label12 = new Label();
			this.label13 = new Label();
			this.btOk = new Button();
			this.btCancel = new Button();
			this.numBrightnes = new NumericUpDown();
			this.numContrast = new NumericUpDown();
			this.numSaturation = new NumericUpDown();
			this.numHue = new NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.trackContrast)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBrightness)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackSaturation)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackHue)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numBrightnes)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numContrast)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numSaturation)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numHue)).BeginInit();
			this.SuspendLayout();
			// 
			// trackContrast
			// 
			this.trackContrast.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.trackContrast, "trackContrast");
			this.trackContrast.Maximum = 100;
			this.trackContrast.Name = "trackContrast";
			this.trackContrast.TabStop = false;
			this.trackContrast.TickFrequency = 4;
			this.trackContrast.TickStyle = TickStyle.TopLeft;
			this.trackContrast.ValueChanged += new EventHandler(this.trackBrightness_ValueChanged);
			// 
			// trackBrightness
			// 
			this.trackBrightness.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.trackBrightness, "trackBrightness");
			this.trackBrightness.Maximum = 100;
			this.trackBrightness.Name = "trackBrightness";
			this.trackBrightness.TabStop = false;
			this.trackBrightness.TickFrequency = 4;
			this.trackBrightness.TickStyle = TickStyle.TopLeft;
			this.trackBrightness.ValueChanged += new EventHandler(this.trackBrightness_ValueChanged);
			// 
			// btDefaultImageSet
			// 
			resources.ApplyResources(this.btDefaultImageSet, "btDefaultImageSet");
			this.btDefaultImageSet.Name = "btDefaultImageSet";
			this.btDefaultImageSet.UseVisualStyleBackColor = true;
			this.btDefaultImageSet.Click += new EventHandler(this.btDefaultImageSet_Click);
			// 
			// trackSaturation
			// 
			this.trackSaturation.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.trackSaturation, "trackSaturation");
			this.trackSaturation.Maximum = 100;
			this.trackSaturation.Name = "trackSaturation";
			this.trackSaturation.TabStop = false;
			this.trackSaturation.TickFrequency = 4;
			this.trackSaturation.TickStyle = TickStyle.TopLeft;
			this.trackSaturation.ValueChanged += new EventHandler(this.trackBrightness_ValueChanged);
			// 
			// trackHue
			// 
			this.trackHue.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.trackHue, "trackHue");
			this.trackHue.Maximum = 100;
			this.trackHue.Name = "trackHue";
			this.trackHue.TabStop = false;
			this.trackHue.TickFrequency = 4;
			this.trackHue.TickStyle = TickStyle.TopLeft;
			this.trackHue.ValueChanged += new EventHandler(this.trackBrightness_ValueChanged);
			// 
			// label14
			// 
			resources.ApplyResources(this.label14, "label14");
			this.label14.Name = "label14";
			// 
			// label11
			// 
			resources.ApplyResources(this.label11, "label11");
			this.label11.Name = "label11";
			// 
			// label12
			// 
			resources.ApplyResources(this.label12, "label12");
			this.label12.Name = "label12";
			// 
			// label13
			// 
			resources.ApplyResources(this.label13, "label13");
			this.label13.Name = "label13";
			// 
			// btOk
			// 
			resources.ApplyResources(this.btOk, "btOk");
			this.btOk.Name = "btOk";
			this.btOk.UseVisualStyleBackColor = true;
			this.btOk.Click += new EventHandler(this.btOk_Click);
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = DialogResult.Cancel;
			resources.ApplyResources(this.btCancel, "btCancel");
			this.btCancel.Name = "btCancel";
			this.btCancel.UseVisualStyleBackColor = true;
			this.btCancel.Click += new EventHandler(this.btCancel_Click);
			// 
			// numBrightnes
			// 
			resources.ApplyResources(this.numBrightnes, "numBrightnes");
			this.numBrightnes.Name = "numBrightnes";
			this.numBrightnes.ValueChanged += new EventHandler(this.numBrightnes_ValueChanged);
			// 
			// numContrast
			// 
			resources.ApplyResources(this.numContrast, "numContrast");
			this.numContrast.Name = "numContrast";
			this.numContrast.ValueChanged += new EventHandler(this.numBrightnes_ValueChanged);
			// 
			// numSaturation
			// 
			resources.ApplyResources(this.numSaturation, "numSaturation");
			this.numSaturation.Name = "numSaturation";
			this.numSaturation.ValueChanged += new EventHandler(this.numBrightnes_ValueChanged);
			// 
			// numHue
			// 
			resources.ApplyResources(this.numHue, "numHue");
			this.numHue.Name = "numHue";
			this.numHue.ValueChanged += new EventHandler(this.numBrightnes_ValueChanged);
			// 
			// ImageSettingsForm
			// 
			this.AcceptButton = this.btOk;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btCancel;
			this.Controls.Add(this.numHue);
			this.Controls.Add(this.numSaturation);
			this.Controls.Add(this.numContrast);
			this.Controls.Add(this.numBrightnes);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.btDefaultImageSet);
			this.Controls.Add(this.trackContrast);
			this.Controls.Add(this.trackSaturation);
			this.Controls.Add(this.trackHue);
			this.Controls.Add(this.label13);
			this.Controls.Add(this.trackBrightness);
			this.Controls.Add(this.label12);
			this.Controls.Add(this.label11);
			this.Controls.Add(this.label14);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImageSettingsForm";
			this.TopMost = true;
			this.FormClosing += new FormClosingEventHandler(this.ImageSettingsForm_FormClosing);
			this.Load += new EventHandler(this.ImageSettingsForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.trackContrast)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBrightness)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackSaturation)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackHue)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numBrightnes)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numContrast)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numSaturation)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numHue)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
    }
}
