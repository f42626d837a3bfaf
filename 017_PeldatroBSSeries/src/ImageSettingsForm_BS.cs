/*
 * Lets the user adjust the brightness, contrast, saturation, hue and sharpness of a connected
 * camera, with each value shown on a slider and a number box kept in step. On load it reads the
 * camera's current options into CurImageSettings and starts a 100 ms timer that runs on a pool
 * thread and sends changed settings to the camera once 200 ms have passed since the last slider
 * move. OK stops the timer, sends the settings once more and asks the camera to save them. Any
 * other close stops the timer and asks the camera to roll back. timerLock and timerStopped keep
 * the timer from sending once OK or closing has begun.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using VideoSource;
using System.Threading;
using System.Timers;
using Peldatro.Camera;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.BSSeries
{
	/// <summary>
	/// Форма управления параметироами изображения
	/// </summary>
	public class ImageSettingsForm_BS : Form
	{
        /// <summary>
        /// Время последнего изменения настроек
        /// </summary>
        private DateTime lastChangeTime = DateTime.MinValue;
        /// <summary>
        /// Таймер синхронизации настроек
        /// </summary>
        private System.Timers.Timer UpdateImageSettingsTimer = new System.Timers.Timer();
        /// <summary>
        /// Guards sends and the stopped flag of the timer
        /// </summary>
        private readonly object timerLock = new object();
        /// <summary>
        /// Set under timerLock by OK and by closing, and read under the same lock by the timer
        /// thread before each send and before each restart.
        /// </summary>
        private bool timerStopped;
        
        /// <summary>
        /// Признак того, что поля формы иницииализируются
        /// </summary>
        private bool InitMode;
        /// <summary>
        /// Признак того, что значения установленны
        /// </summary>
        private bool ValuesChanged;
        /// <summary>
        /// Текущие настройки параметров изображения
        /// </summary>
        private BSImageOptions CurImageSettings;
		/// <summary>
		/// Becomes OK only after btOk_Click has both set and saved the options, and FormClosing
		/// rolls the camera back while it is still Cancel.
		/// </summary>
		private DialogResult dr = DialogResult.Cancel;
        /// <summary>
        /// Used for every read, send, save, rollback and default request, and its conString names
        /// the camera in wrapped exceptions.
        /// </summary>
        private Peldatro.Camera.IAMCamera camera;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TrackBar trackContrast;
        private System.Windows.Forms.TrackBar trackBrightness;
        private System.Windows.Forms.Button btDefaultImageSet;
        private System.Windows.Forms.TrackBar trackSaturation;
        private System.Windows.Forms.TrackBar trackHue;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Button btOk;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.NumericUpDown numBrightnes;
        private System.Windows.Forms.NumericUpDown numContrast;
        private System.Windows.Forms.NumericUpDown numSaturation;
        private System.Windows.Forms.NumericUpDown numHue;
        private System.Windows.Forms.NumericUpDown numSharpness;
        private System.Windows.Forms.TrackBar trackSharpness;
        private System.Windows.Forms.Label label1;

		/// <summary>
        /// Конструктор формы
        /// </summary>
        /// <param name="cam"></param>
		public ImageSettingsForm_BS(Peldatro.Camera.IAMCamera cam)
		{
			InitializeComponent();

			this.Icon = global::OEMResources.Items.FormIcon;

			// The camera is only stored here, and its status is checked when the form loads.
			camera = cam;
		}

        /// <summary>
        /// Shared ValueChanged handler for all five number boxes, which finds the edited setting by
        /// the control's Name, copies the value to the matching slider and stores it in
        /// CurImageSettings.
        /// </summary>
        private void numBrightnes_ValueChanged(object sender, EventArgs e)
        {
            // Returns when the slider handler is writing this box itself, so one user change
            // updates CurImageSettings once and does not echo back to the slider.
            if (numValueSet)
                return;
            NumericUpDown nUD = sender as NumericUpDown;

            if (nUD != null)
            {
                // While InitMode is set, values loaded from the camera fill the controls without
                // counting as user changes for the timer to send.
                if (!InitMode)
                    ValuesChanged = true;

                switch (nUD.Name)
                {
                    case "numBrightnes":
                        // Raising trackValueSet around the slider write makes the slider handler
                        // return at once instead of writing this box again.
                        trackValueSet = true;
                        trackBrightness.Value = (int)nUD.Value;
                        // The boxes span 1 to 255 in the designer, so the byte cast keeps the
                        // value as shown.
                        CurImageSettings.Brightness = (byte)nUD.Value;
                        trackValueSet = false;
                        break;
                    case "numContrast":
                        trackValueSet = true;
                        trackContrast.Value = (int)nUD.Value;
                        CurImageSettings.Contrast = (byte)nUD.Value;
                        trackValueSet = false;
                        break;
                    case "numSaturation":
                        trackValueSet = true;
                        trackSaturation.Value = (int)nUD.Value;
                        CurImageSettings.Saturation = (byte)nUD.Value;
                        trackValueSet = false;
                        break;
                    case "numHue":
                        trackValueSet = true;
                        trackHue.Value = (int)nUD.Value;
                        CurImageSettings.Hue = (byte)nUD.Value;
                        trackValueSet = false;
                        break;
                    case "numSharpness":
                        trackValueSet = true;
                        trackSharpness.Value = (int)nUD.Value;
                        CurImageSettings.Sharpness = (byte)nUD.Value;
                        trackValueSet = false;
                        break;
                }
            }
            
        }

        /// <summary>
        /// Shared ValueChanged handler for all five sliders, which mirrors
        /// numBrightnes_ValueChanged with the roles of slider and box swapped.
        /// </summary>
        private void trackBrightness_ValueChanged(object sender, EventArgs e)
        {
            if (trackValueSet)
                return;
            TrackBar trckBr = sender as TrackBar;

            if (trckBr != null)
            {
                if (!InitMode)
                {
                    ValuesChanged = true;
                    // Only slider moves stamp this time, so the timer holds a send back until
                    // dragging has paused for 200 ms.
                    lastChangeTime = DateTime.Now;
                }

                switch (trckBr.Name)
                {
                    case "trackBrightness":
                        numValueSet = true;
                        numBrightnes.Value = trckBr.Value;
                        CurImageSettings.Brightness = (byte)trckBr.Value;
                        numValueSet = false;
                        break;
                    case "trackContrast":
                        numValueSet = true;
                        numContrast.Value = trckBr.Value;
                        CurImageSettings.Contrast = (byte)trckBr.Value;
                        numValueSet = false;
                        break;
                    case "trackSaturation":
                        numValueSet = true;
                        numSaturation.Value = trckBr.Value;
                        CurImageSettings.Saturation = (byte)trckBr.Value;
                        numValueSet = false;
                        break;
                    case "trackHue":
                        numValueSet = true;
                        numHue.Value = trckBr.Value;
                        CurImageSettings.Hue = (byte)trckBr.Value;
                        numValueSet = false;
                        break;
                    case "trackSharpness":
                        numValueSet = true;
                        numSharpness.Value = trckBr.Value;
                        CurImageSettings.Sharpness = (byte)trckBr.Value;
                        numValueSet = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Re-entry guards for the two handlers. Each is true only while one handler writes the
        /// other control, then it is cleared.
        /// </summary>
        private bool trackValueSet = false;
        private bool numValueSet = false;

        private void ImageSettingsForm_Load(object sender, EventArgs e)
        {
            // With no camera, or one that is not connected, the controls stay disabled and no
            // timer is started.
            if (camera != null && camera.status == VideoSource.ConStatus.Connected)
            {
                try
                {
                    // A failed read or a result of another type is caught below, the form is
                    // closed and a CameraParamsReceptionException is thrown.
                    CurImageSettings = (BSImageOptions)camera.GetImageOptions();
                }
                catch (Exception ex)
                {
                    Close();
                    throw new CameraParamsReceptionException(camera.conString, "ImageSettings", ex, "");
                }
                if (CurImageSettings != null)
                {
                    // Each box assignment runs numBrightnes_ValueChanged, which also sets the
                    // paired slider and rewrites the same value into CurImageSettings.
                    InitMode = true;
                    numBrightnes.Value = CurImageSettings.Brightness;
                    numContrast.Value = CurImageSettings.Contrast;
                    numHue.Value = CurImageSettings.Hue;
                    numSaturation.Value = CurImageSettings.Saturation;
                    numSharpness.Value = CurImageSettings.Sharpness;
                    // Sharpness is the only setting with a limit given by the camera, and both of
                    // its controls take it so they stay in step.
                    numSharpness.Maximum = CurImageSettings.MaxSharpness;
                    trackSharpness.Maximum = CurImageSettings.MaxSharpness;
                    InitMode = false;

                    EnableInput(true);
                }
                else
                {
                    EnableInput(false);
                    throw new CameraParamsReceptionException(camera.conString, "ImageSettings", "");
                }

                // This is reached only after the settings were read, because the null branch above
                // throws first.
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
        /// Runs on a thread-pool thread. It stops the timer for the length of each tick so ticks
        /// never overlap, then restarts it in finally unless OK or closing has stopped it.
        /// </summary>
        private void UpdateImageSettingsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UpdateImageSettingsTimer.Stop();
            try
            {
                // For example, a slider moved at t=0 makes the tick near 100 ms skip because 100
                // is under 200, and the tick near 200 ms sends. Number-box edits leave
                // lastChangeTime as it was, so they pass this test on the next tick.
                if (DateTime.Now - lastChangeTime >= new TimeSpan(0, 0, 0, 0, 200))
                {
                    if (ValuesChanged)
                    {
                        HHERR_CODE err;
                        lock (timerLock)
                        {
                            // OK or closing took the lock first. The return still runs finally,
                            // which sees the flag and leaves the timer stopped.
                            if (timerStopped)
                                return;
                            // Cleared before the send, so a change made during the call is sent on
                            // a later tick. A failed send is only published and is not retried
                            // until another change.
                            ValuesChanged = false;
                            err = camera.SetImageOptions(CurImageSettings);
                        }
                        if (err != HHERR_CODE.HHERR_OK)
                            throw new Exception("Error code=" + err.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are published rather than thrown, since nothing on this pool thread would
                // catch them.
                ExceptionManager.Publish(new CameraParamsSetException(camera.conString, "ImageSettings", ex));
            }
            finally
            {
                lock (timerLock)
                {
                    if (!timerStopped)
                        UpdateImageSettingsTimer.Start();
                }
            }
        }

        /// <summary>
        /// Switches every slider, number box, OK and the defaults button together. Cancel is not in
        /// the list, so the dialog can still be closed.
        /// </summary>
        private void EnableInput(bool Enable)
        {
            trackBrightness.Enabled = Enable;
            trackContrast.Enabled = Enable;
            trackHue.Enabled = Enable;
            trackSaturation.Enabled = Enable;
            trackSharpness.Enabled = Enable;

            numBrightnes.Enabled = Enable;
            numContrast.Enabled = Enable;
            numSaturation.Enabled = Enable;
            numHue.Enabled = Enable;
            numSharpness.Enabled = Enable;

            btOk.Enabled = Enable;
            btDefaultImageSet.Enabled = Enable;
        }

        private void ImageSettingsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Shares the lock with the timer's send, so a send already in progress finishes first
            // and no later tick can start one.
            lock (timerLock)
            {
                timerStopped = true;
                UpdateImageSettingsTimer.Stop();
            }
			// Closing by Cancel, Esc or the window button leaves dr as Cancel, so the options sent
			// live are rolled back on the camera.
			if (dr == DialogResult.Cancel)
			{
				try
				{
                    HHERR_CODE err = camera.RollBackImageOptions();
					if (err != HHERR_CODE.HHERR_OK)
						throw new Exception("Error code=" + err.ToString());
				}
				catch (Exception exc)
				{
					ExceptionManager.Publish(new CameraParamsSetException(camera.conString, "ImageSettings", exc));
				}
			}
		}

        private void btOk_Click(object sender, EventArgs e)
        {
            // Stops live updates first so the timer thread cannot send between the final set and
            // save calls below.
            lock (timerLock)
            {
                timerStopped = true;
                UpdateImageSettingsTimer.Stop();
            }

			try
			{
				HHERR_CODE err = HHERR_CODE.HHERR_OK;
                
				err = camera.SetImageOptions(CurImageSettings);
				if (err != HHERR_CODE.HHERR_OK)
					throw new Exception("Error code=" + err.ToString());

				// Runs only after the set succeeded, so the saved options are the ones just sent.
				err = camera.SaveImageOptions();
				if (err != HHERR_CODE.HHERR_OK)
					throw new Exception("Error code=" + err.ToString());
			}
			catch (Exception exc)
			{
				// On failure dr stays Cancel and the form stays open, so a later close rolls the
				// camera back.
				throw new CameraParamsSetException(camera.conString, "ImageSettings", exc);
			}

        	// Must be set before Close so that FormClosing skips the rollback.
        	dr = DialogResult.OK;
			this.Close();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
			dr = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Asks the camera for its default options, shows them in the controls and marks them
        /// changed so the timer sends them.
        /// </summary>
        private void btDefaultImageSet_Click(object sender, EventArgs e)
        {
            try
            {
                // The cast and a null result are both caught below and rethrown as
                // CameraParamsSetException.
                CurImageSettings = (BSImageOptions)camera.SetDefaultImageSet();
                if (CurImageSettings != null)
                {
                    // InitMode keeps the box handlers from setting ValuesChanged for each of the
                    // five assignments. The maximum for sharpness is not reloaded here.
                    InitMode = true;
                    numBrightnes.Value = CurImageSettings.Brightness;
                    numContrast.Value = CurImageSettings.Contrast;
                    numHue.Value = CurImageSettings.Hue;
                    numSaturation.Value = CurImageSettings.Saturation;
                    numSharpness.Value = CurImageSettings.Sharpness;
                    InitMode = false;
                    
                    EnableInput(true);

                    // Set once, after the controls are filled, so the next tick that passes the
                    // 200 ms test sends the defaults.
                    ValuesChanged = true;
                }
                else
                {
                    // The null branch disables input and throws an empty exception, which the
                    // catch below wraps.
                    EnableInput(false);

                    throw new Exception();
                }
            }
            catch (Exception exc)
            {
                throw new CameraParamsSetException(camera.conString, "ImageSettings", exc);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout code. Every slider and box spans 1 to 255 and starts at 1. All five
        /// sliders use trackBrightness_ValueChanged and all five boxes use
        /// numBrightnes_ValueChanged. Both handlers pick the field by control Name, so renaming a
        /// control needs the matching case in their switches.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageSettingsForm_BS));
            this.trackContrast = new System.Windows.Forms.TrackBar();
            this.trackBrightness = new System.Windows.Forms.TrackBar();
            this.btDefaultImageSet = new System.Windows.Forms.Button();
            this.trackSaturation = new System.Windows.Forms.TrackBar();
            this.trackHue = new System.Windows.Forms.TrackBar();
            this.label14 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.numBrightnes = new System.Windows.Forms.NumericUpDown();
            this.numContrast = new System.Windows.Forms.NumericUpDown();
            this.numSaturation = new System.Windows.Forms.NumericUpDown();
            this.numHue = new System.Windows.Forms.NumericUpDown();
            this.numSharpness = new System.Windows.Forms.NumericUpDown();
            this.trackSharpness = new System.Windows.Forms.TrackBar();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.trackContrast)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBrightness)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackSaturation)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackHue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numBrightnes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numContrast)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSaturation)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numHue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSharpness)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackSharpness)).BeginInit();
            this.SuspendLayout();
            // 
            // trackContrast
            // 
            this.trackContrast.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.trackContrast, "trackContrast");
            this.trackContrast.Maximum = 255;
            this.trackContrast.Minimum = 1;
            this.trackContrast.Name = "trackContrast";
            this.trackContrast.TabStop = false;
            this.trackContrast.TickFrequency = 4;
            this.trackContrast.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackContrast.Value = 1;
            this.trackContrast.ValueChanged += new System.EventHandler(this.trackBrightness_ValueChanged);
            // 
            // trackBrightness
            // 
            this.trackBrightness.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.trackBrightness, "trackBrightness");
            this.trackBrightness.Maximum = 255;
            this.trackBrightness.Minimum = 1;
            this.trackBrightness.Name = "trackBrightness";
            this.trackBrightness.TabStop = false;
            this.trackBrightness.TickFrequency = 4;
            this.trackBrightness.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackBrightness.Value = 1;
            this.trackBrightness.ValueChanged += new System.EventHandler(this.trackBrightness_ValueChanged);
            // 
            // btDefaultImageSet
            // 
            resources.ApplyResources(this.btDefaultImageSet, "btDefaultImageSet");
            this.btDefaultImageSet.Name = "btDefaultImageSet";
            this.btDefaultImageSet.UseVisualStyleBackColor = true;
            this.btDefaultImageSet.Click += new System.EventHandler(this.btDefaultImageSet_Click);
            // 
            // trackSaturation
            // 
            this.trackSaturation.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.trackSaturation, "trackSaturation");
            this.trackSaturation.Maximum = 255;
            this.trackSaturation.Minimum = 1;
            this.trackSaturation.Name = "trackSaturation";
            this.trackSaturation.TabStop = false;
            this.trackSaturation.TickFrequency = 4;
            this.trackSaturation.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackSaturation.Value = 1;
            this.trackSaturation.ValueChanged += new System.EventHandler(this.trackBrightness_ValueChanged);
            // 
            // trackHue
            // 
            this.trackHue.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.trackHue, "trackHue");
            this.trackHue.Maximum = 255;
            this.trackHue.Minimum = 1;
            this.trackHue.Name = "trackHue";
            this.trackHue.TabStop = false;
            this.trackHue.TickFrequency = 4;
            this.trackHue.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackHue.Value = 1;
            this.trackHue.ValueChanged += new System.EventHandler(this.trackBrightness_ValueChanged);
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
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // btCancel
            // 
            resources.ApplyResources(this.btCancel, "btCancel");
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Name = "btCancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // numBrightnes
            // 
            resources.ApplyResources(this.numBrightnes, "numBrightnes");
            this.numBrightnes.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numBrightnes.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numBrightnes.Name = "numBrightnes";
            this.numBrightnes.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numBrightnes.ValueChanged += new System.EventHandler(this.numBrightnes_ValueChanged);
            // 
            // numContrast
            // 
            resources.ApplyResources(this.numContrast, "numContrast");
            this.numContrast.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numContrast.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numContrast.Name = "numContrast";
            this.numContrast.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numContrast.ValueChanged += new System.EventHandler(this.numBrightnes_ValueChanged);
            // 
            // numSaturation
            // 
            resources.ApplyResources(this.numSaturation, "numSaturation");
            this.numSaturation.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numSaturation.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numSaturation.Name = "numSaturation";
            this.numSaturation.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numSaturation.ValueChanged += new System.EventHandler(this.numBrightnes_ValueChanged);
            // 
            // numHue
            // 
            resources.ApplyResources(this.numHue, "numHue");
            this.numHue.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numHue.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numHue.Name = "numHue";
            this.numHue.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numHue.ValueChanged += new System.EventHandler(this.numBrightnes_ValueChanged);
            // 
            // numSharpness
            // 
            resources.ApplyResources(this.numSharpness, "numSharpness");
            this.numSharpness.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numSharpness.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numSharpness.Name = "numSharpness";
            this.numSharpness.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numSharpness.ValueChanged += new System.EventHandler(this.numBrightnes_ValueChanged);
            // 
            // trackSharpness
            // 
            this.trackSharpness.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.trackSharpness, "trackSharpness");
            this.trackSharpness.Maximum = 255;
            this.trackSharpness.Minimum = 1;
            this.trackSharpness.Name = "trackSharpness";
            this.trackSharpness.TabStop = false;
            this.trackSharpness.TickFrequency = 4;
            this.trackSharpness.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackSharpness.Value = 1;
            this.trackSharpness.ValueChanged += new System.EventHandler(this.trackBrightness_ValueChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ImageSettingsForm_BS
            // 
            this.AcceptButton = this.btOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.Controls.Add(this.numSharpness);
            this.Controls.Add(this.trackSharpness);
            this.Controls.Add(this.label1);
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
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImageSettingsForm_BS";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ImageSettingsForm_FormClosing);
            this.Load += new System.EventHandler(this.ImageSettingsForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.trackContrast)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBrightness)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackSaturation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackHue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numBrightnes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numContrast)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSaturation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numHue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSharpness)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackSharpness)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
