/*
 * Runs a dialog that edits a connected camera's image options live. Each parameter has a slider
 * and a number box, kept in step by two shared handlers that also write the value into the
 * CurImageSettings buffer. On load the buffer is read from the camera and pushed into the number
 * boxes, and a 200 ms timer then sends the buffer once slider movement has paused. OK sends any
 * unsent change and asks the camera to save, while closing any other way asks the camera to roll
 * back. A defaults button replaces the buffer with the camera's default set, and DisableControl
 * decides per camera model which parameter rows are shown.
 */
using Peldatro;
using System;
using System.Drawing;
using System.Windows.Forms;
using Peldatro.Camera;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using OEMResources;
using VideoSource;

namespace b900Cam
{
    public partial class MegapixelImageSettingsForm : Form
    {
        /// <summary>
        /// Set only by slider moves made outside InitMode; the timer waits until 200 ms have passed
        /// since it. Starting at MinValue lets the first tick pass that wait at once.
        /// </summary>
        DateTime lastChangeTime = DateTime.MinValue;
        /// <summary>
        /// Raises Elapsed on the form's thread once Load sets its SynchronizingObject; it is
        /// started only when Load finds a connected camera.
        /// </summary>
        System.Timers.Timer UpdateImageSettingsTimer = new System.Timers.Timer();
        /// <summary>
        /// True while code, not the user, fills the controls, so the handlers copy values without
        /// marking them as changed.
        /// </summary>
        private bool InitMode = false;
        /// <summary>
        /// Set by user edits and by the defaults button, and cleared by the timer just before it
        /// sends the buffer.
        /// </summary>
        private bool ValuesChanged = false;
        /// <summary>
        /// Stays true when the timer's last send threw or returned an error code, so OK sends the
        /// buffer again even though ValuesChanged was already cleared.
        /// </summary>
        private bool TimerSendFailed = false;
        /// <summary>
        /// Buffer shared by both handlers, the timer and OK; it is written on every control change
        /// and sent whole to the camera.
        /// </summary>
        private b900ImageOptions CurImageSettings;
        private IAMCamera camera;
        /// <summary>
        /// Guard flags: each handler raises the other's flag while it sets the paired control, so
        /// the paired control's ValueChanged returns at once instead of echoing back.
        /// </summary>
        private bool trackValueSet = false;
        private bool numValueSet = false;
        /// <summary>
        /// Stays Cancel unless OK succeeds; FormClosing rolls the camera back whenever it is
        /// Cancel, which includes closing from the window frame.
        /// </summary>
        private DialogResult dr = DialogResult.Cancel;

        /// <summary>
        /// Lets DisableControl re-enable the defaults button only if no default set was applied
        /// since the last user change.
        /// </summary>
        private bool isDefaultBtnAvaliable = true;

        /// <summary>
        /// The camera is stored here but not queried until Load.
        /// </summary>
        public MegapixelImageSettingsForm(IAMCamera cam)
        {
            InitializeComponent();
            this.Icon = Items.FormIcon;
            camera = cam;
        }

        /// <summary>
        /// Handles all nine number boxes, told apart by control Name. Example: typing 40 in
        /// numGamma sets trackGamma to 40 under trackValueSet, so the slider's handler returns at
        /// once, and stores 40 as Gamma. It does not touch lastChangeTime, so the timer's wait
        /// counts only slider moves.
        /// </summary>
        private void numBrightnes_ValueChanged(object sender, EventArgs e)
        {
            // Raised by the slider handler while it updates this box; returning here stops the
            // echo.
            if (numValueSet) return;

            NumericUpDown curControl = sender as NumericUpDown;
            if (curControl != null)
            {
                if (!InitMode)
                {
                    btDefaultImageSet.Enabled = true;
                    isDefaultBtnAvaliable = true;
                    ValuesChanged = true;
                }

                switch (curControl.Name)
                {
                    case "numBrightnes":
                        trackValueSet = true;
                        // TrackBar.Value throws ArgumentOutOfRangeException outside the slider's 0
                        // to 100 range, and the explicit cast of a decimal to byte throws outside
                        // 0 to 255.
                        trackBrightness.Value = (int)curControl.Value;
                        CurImageSettings.Brightness = (byte)curControl.Value;
                        trackValueSet = false;
                        break;
                    case "numContrast":
                        trackValueSet = true;
                        trackContrast.Value = (int)curControl.Value;
                        CurImageSettings.Contrast = (byte)curControl.Value;
                        trackValueSet = false;
                        break;
                    case "numSaturation":
                        trackValueSet = true;
                        trackSaturation.Value = (int)curControl.Value;
                        CurImageSettings.Saturation = (byte)curControl.Value;
                        trackValueSet = false;
                        break;
                    case "numAcutance":
                        trackValueSet = true;
                        trackAcutance.Value = (int)curControl.Value;
                        CurImageSettings.Acutance = (byte)curControl.Value;
                        trackValueSet = false;
                        break;
                    case "numRed":
                        trackValueSet = true;
                        trackRed.Value = (int)curControl.Value;
                        CurImageSettings.Red = (byte)curControl.Value;
                        trackValueSet = false;
                        break;
                    case "numGreen":
                        trackValueSet = true;
                        trackGreen.Value = (int)curControl.Value;
                        CurImageSettings.Green = (byte)curControl.Value;
                        trackValueSet = false;
                        break;
                    case "numBlue":
                        trackValueSet = true;
                        trackBlue.Value = (int)curControl.Value;
                        CurImageSettings.Blue = (byte)curControl.Value;
                        trackValueSet = false;
                        break;
                    case "numGamma":
                        trackValueSet = true;
                        trackGamma.Value = (int)curControl.Value;
                        CurImageSettings.Gamma = (byte)curControl.Value;
                        trackValueSet = false;
                        break;
                    case "numHue":
                        trackValueSet = true;
                        trackHue.Value = (int)curControl.Value;
                        CurImageSettings.Hue = (byte)curControl.Value;
                        trackValueSet = false;
                        break;
                }
            }
        }
        /// <summary>
        /// Handles all nine sliders like the number-box handler, in the other direction. It also
        /// stamps lastChangeTime so the timer waits for a drag to pause before sending.
        /// </summary>
        private void trackBrightness_ValueChanged(object sender, EventArgs e)
        {
            if (trackValueSet) return;

            TrackBar curControl = sender as TrackBar;
            if (curControl != null)
            {
                if (!InitMode)
                {
                    btDefaultImageSet.Enabled = true;
                    isDefaultBtnAvaliable = true;
                    ValuesChanged = true;
                    lastChangeTime = DateTime.Now;
                }

                switch (curControl.Name)
                {
                    case "trackBrightness":
                        numValueSet = true;
                        // NumericUpDown.Value throws ArgumentOutOfRangeException if the slider
                        // value lies outside the box's Minimum and Maximum, which come from the
                        // form resources.
                        numBrightnes.Value = curControl.Value;
                        CurImageSettings.Brightness = (byte)curControl.Value;
                        numValueSet = false;
                        break;
                    case "trackContrast":
                        numValueSet = true;
                        numContrast.Value = curControl.Value;
                        CurImageSettings.Contrast = (byte)curControl.Value;
                        numValueSet = false;
                        break;
                    case "trackSaturation":
                        numValueSet = true;
                        numSaturation.Value = curControl.Value;
                        CurImageSettings.Saturation = (byte)curControl.Value;
                        numValueSet = false;
                        break;
                    case "trackAcutance":
                        numValueSet = true;
                        numAcutance.Value = curControl.Value;
                        CurImageSettings.Acutance = (byte)curControl.Value;
                        numValueSet = false;
                        break;
                    case "trackRed":
                        numValueSet = true;
                        numRed.Value = curControl.Value;
                        CurImageSettings.Red = (byte)curControl.Value;
                        numValueSet = false;
                        break;
                    case "trackGreen":
                        numValueSet = true;
                        numGreen.Value = curControl.Value;
                        CurImageSettings.Green = (byte)curControl.Value;
                        numValueSet = false;
                        break;
                    case "trackBlue":
                        numValueSet = true;
                        numBlue.Value = curControl.Value;
                        CurImageSettings.Blue = (byte)curControl.Value;
                        numValueSet = false;
                        break;
                    case "trackGamma":
                        numValueSet = true;
                        numGamma.Value = curControl.Value;
                        CurImageSettings.Gamma = (byte)curControl.Value;
                        numValueSet = false;
                        break;
                    case "trackHue":
                        numValueSet = true;
                        numHue.Value = curControl.Value;
                        CurImageSettings.Hue = (byte)curControl.Value;
                        numValueSet = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Does nothing without a connected camera, so the timer is never started and the panels
        /// keep their designer visibility.
        /// </summary>
        private void ImageSettingsForm_Load(object sender, EventArgs e)
        {
            if (camera != null && (camera.status == ConStatus.Connected))
            {
                try
                {
                    // A reply of another type becomes null through the as cast and is handled like
                    // a missing reply below.
                    CurImageSettings = camera.GetImageOptions() as b900ImageOptions;
                }
                catch (Exception ex)
                {
                    // Close is requested while dr is still Cancel, and the read error is then
                    // thrown to the caller.
                    this.Close();
                    throw new CameraParamsReceptionException(camera.conString, "ImageSettings", ex, "");
                }
                if (CurImageSettings != null)
                {
                    // Only the number boxes are set; each one's handler moves its slider and
                    // rewrites the same value into the buffer, while InitMode keeps ValuesChanged
                    // false.
                    InitMode = true;
                    try
                    {
                        numBrightnes.Value = CurImageSettings.Brightness;
                        numSaturation.Value = CurImageSettings.Saturation;
                        numAcutance.Value = CurImageSettings.Acutance;
                        numRed.Value = CurImageSettings.Red;
                        numGreen.Value = CurImageSettings.Green;
                        numBlue.Value = CurImageSettings.Blue;
                        numContrast.Value = CurImageSettings.Contrast;
                        numGamma.Value = CurImageSettings.Gamma;
                        numHue.Value = CurImageSettings.Hue;
                    }
                    catch (ArgumentOutOfRangeException argOutOfRangeEx)
                    {
                        // A value outside a box's range stops the remaining assignments. The error
                        // names the parameter by matching the exception Source against control
                        // names, leaving the name empty if none match, and is published rather
                        // than thrown so the form still opens.
                        string param = "";
                        switch (argOutOfRangeEx.Source)
                        {
                            case "numBrightnes":
                                param = labelBrightness.Text;
                                break;
                            case "numSaturation":
                                param = labelSaturation.Text;
                                break;
                            case "numAcutance":
                                param = labelAcutance.Text;
                                break;
                            case "numRed":
                                param = labelRed.Text;
                                break;
                            case "numGreen":
                                param = labelGreen.Text;
                                break;
                            case "numBlue":
                                param = labelBlue.Text;
                                break;
                            case "numContrast":
                                param = labelContrast.Text;
                                break;
                            case "numGamma":
                                param = labelGamma.Text;
                                break;
                            case "numHue":
                                param = labelHue.Text;
                                break;
                        }

                        ExceptionManager.Publish(new ImageSettingsOutOfRangeException(param, argOutOfRangeEx));
                    }
                    InitMode = false;
                    // Shows the rows this camera model supports and enables OK.
                    DisableControl(true);
                }
                else
                {
                    // Hides every row and disables OK before reporting that no options came back.
                    DisableControl(false);
                    throw new CameraParamsReceptionException(camera.conString, "ImageSettings", "");
                }

                // SynchronizingObject makes Elapsed run on the form's thread, the same thread the
                // control handlers run on, so the tick and the handlers never run at once.
                UpdateImageSettingsTimer.Interval = 200;
                UpdateImageSettingsTimer.Elapsed += UpdateImageSettingsTimer_Elapsed;
                UpdateImageSettingsTimer.SynchronizingObject = this;
                UpdateImageSettingsTimer.Start();
            }
        }

        /// <summary>
        /// Sends the buffer when it has changed and the slider has been still for 200 ms. Example:
        /// a drag ends at t=0; a tick at t=150 ms returns because 150 &lt; 200, leaving
        /// ValuesChanged true, and the next tick near t=350 ms sends.
        /// </summary>
        void UpdateImageSettingsTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // While the form is hidden the tick returns without stopping the timer, so ticking
            // goes on.
            if (!Visible) return;
            // Stopped during the send so a slow camera call cannot overlap the next tick; finally
            // restarts it on every path through the try, including the early return.
            UpdateImageSettingsTimer.Stop();
            try
            {
                if ((DateTime.Now - lastChangeTime) < new TimeSpan(0, 0, 0, 0, 200)) { return; }

                if (ValuesChanged)
                {
                    // Cleared before sending, so the timer does not retry a failed send;
                    // TimerSendFailed records the failure for OK instead.
                    ValuesChanged = false;
                    TimerSendFailed = true;
                    HHERR_CODE errCode = camera.SetImageOptions(CurImageSettings);
                    if (errCode != HHERR_CODE.HHERR_NOERROR)
                    {
                        throw new Exception("Error code=" + errCode.ToString());
                    }
                    TimerSendFailed = false;
                }
            }
            catch (Exception ex)
            {
                // Published, not thrown, so a failed send does not end the timer loop.
                ExceptionManager.Publish(new CameraParamsSetException(camera.conString, "ImageSettings", ex));
            }
            finally
            {
                UpdateImageSettingsTimer.Start();
            }
        }

        /// <summary>
        /// Despite its name, true shows the supported rows and enables OK, and false hides them and
        /// disables OK. Rows hidden for a model stay hidden either way.
        /// </summary>
        private void DisableControl(bool enabled)
        {
            brightnessPanel.Visible = enabled;

            if (camera.CamModel == "B2.920")
            {
                contrastPanel.Visible = false;
            }
            else
            {
                contrastPanel.Visible = enabled;
            }

            saturationPanel.Visible = enabled;

            if (camera.IsIntercom)
            {
                acutancePanel.Visible = false;
            }
            else
            {
                acutancePanel.Visible = enabled;
            }

            // For these models and for intercoms, the red, green and blue rows are hidden whatever
            // enabled is.
            if (camera.To<B900Cam>().IsBx710Series
                || camera.To<B900Cam>().DeviceType == B900DeviceType.BW510 || camera.To<B900Cam>().DeviceType == B900DeviceType.BW520
                || camera.CamModel.ContainsIn(B900Cam.B1210Series) || camera.CamModel == "B2250"
                || camera.IsIntercom)
            {
                redPanel.Visible = false;
                greenPanel.Visible = false;
                bluePanel.Visible = false;
            }
            else
            {
                redPanel.Visible = enabled;
                greenPanel.Visible = enabled;
                bluePanel.Visible = enabled;
            }
            // Green is hidden for every camera, whatever the test above chose.
            greenPanel.Visible = false;

            if (camera.CamModel == "B1720" || camera.IsIntercom)
            {
                gammaPanel.Visible = false;
            }
            else
            {
                gammaPanel.Visible = enabled;
            }

            // Hue is shown only for the models listed here, which are the colour-hiding models
            // other than intercoms; every other camera, intercoms included, hides it.
            if (camera.To<B900Cam>().IsBx710Series
                || camera.To<B900Cam>().DeviceType == B900DeviceType.BW510 || camera.To<B900Cam>().DeviceType == B900DeviceType.BW520
                || camera.CamModel == "B2250" || camera.CamModel.ContainsIn(B900Cam.B1210Series))
            {
                huePanel.Visible = enabled;
            }
            else
            {
                huePanel.Visible = false;
            }

            btOk.Enabled = enabled;
            // The defaults button is only ever enabled here, never disabled; after a default set
            // is applied, isDefaultBtnAvaliable keeps it off until the user changes a value.
            if (enabled && isDefaultBtnAvaliable)
            {
                btDefaultImageSet.Enabled = enabled;
            }
        }

        /// <summary>
        /// Runs on every close. The timer is stopped and unhooked first, so no send can follow the
        /// rollback.
        /// </summary>
        private void ImageSettingsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            UpdateImageSettingsTimer.Stop();
            UpdateImageSettingsTimer.Elapsed -= UpdateImageSettingsTimer_Elapsed;
            // Only a successful OK sets dr to OK and skips the rollback, leaving the saved options
            // on the camera.
            if (dr == DialogResult.Cancel && camera != null && (camera.status == ConStatus.Connected))
            {
                try
                {
                    HHERR_CODE errCode = camera.RollBackImageOptions();
                    if (errCode != HHERR_CODE.HHERR_NOERROR)
                    {
                        throw new Exception("Error code=" + errCode.ToString());
                    }
                }
                catch (Exception ex)
                {
                    throw new CameraParamsSetException(camera.conString, "ImageSettings", ex);
                }
            }
        }

        /// <summary>
        /// Sends any unsent change, then asks the camera to save. Any failure is rethrown with dr
        /// still Cancel and the form left open, and the timer is not restarted, so later edits
        /// reach the camera only through another OK.
        /// </summary>
        private void btOk_Click(object sender, EventArgs e)
        {
            UpdateImageSettingsTimer.Stop();
            try
            {
                HHERR_CODE errCode = HHERR_CODE.HHERR_NOERROR;

                // ValuesChanged covers edits the timer has not sent yet; TimerSendFailed covers a
                // timer send that failed after clearing ValuesChanged.
                if (ValuesChanged || TimerSendFailed)
                {
                    if (CurImageSettings != null)
                    {
                        errCode = camera.SetImageOptions(CurImageSettings);

                        if (errCode != HHERR_CODE.HHERR_NOERROR)
                        {
                            throw new Exception("Error code=" + errCode.ToString());
                        }
                    }
                }

                errCode = camera.SaveImageOptions();

                if (errCode != HHERR_CODE.HHERR_NOERROR)
                {
                    throw new Exception("Error code=" + errCode.ToString());
                }
            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(camera.conString, "ImageSettings", ex);
            }
            // dr must be set before Close, because FormClosing reads it to decide on the rollback.
            dr = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Closing with dr at Cancel makes FormClosing roll the camera back.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            dr = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Replaces the buffer with the set returned by SetDefaultImageSet. The boxes are filled
        /// under InitMode, so the handlers neither re-enable the defaults button nor set
        /// ValuesChanged. ValuesChanged is set afterwards, so the next tick sends the defaults with
        /// no wait, since lastChangeTime is not touched.
        /// </summary>
        private void btDefaultImageSet_Click(object sender, EventArgs e)
        {
            try
            {
                CurImageSettings = camera.SetDefaultImageSet() as b900ImageOptions;
                if (CurImageSettings != null)
                {
                    InitMode = true;
                    btDefaultImageSet.Enabled = false;
                    // Keeps DisableControl(true) below from re-enabling the button; any later user
                    // edit turns it back on.
                    isDefaultBtnAvaliable = false;
                    numBrightnes.Value = CurImageSettings.Brightness;
                    numSaturation.Value = CurImageSettings.Saturation;
                    numContrast.Value = CurImageSettings.Contrast;
                    numAcutance.Value = CurImageSettings.Acutance;
                    numRed.Value = CurImageSettings.Red;
                    numGreen.Value = CurImageSettings.Green;
                    numBlue.Value = CurImageSettings.Blue;
                    numGamma.Value = CurImageSettings.Gamma;
                    numHue.Value = CurImageSettings.Hue;
                    InitMode = false;

                    DisableControl(true);
                    ValuesChanged = true;
                }
                else
                {
                    DisableControl(false);
                    // A null reply hides the rows and disables OK, then becomes a
                    // CameraParamsSetException through the catch below.
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(camera.conString, "ImageSettings", ex);
            }
        }
    }
}
