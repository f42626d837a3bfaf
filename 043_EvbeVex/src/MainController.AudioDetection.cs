/*
 * Handles the form's camera-settings events: toggling audio detection, opening a modal
 * audio-detector settings dialog backed by the recording service, F1 help, profile refresh and
 * input restoration. The flags isConfigChanged and isConfOptionsChanged record unsaved changes,
 * and CheckSetConfButton turns the apply button red while either is set. The settings dialog will
 * not open while changes are pending. While it is open, the field settingsForm links the dialog to
 * Servise_AudioDetectorPacketReceived, which moves level packets from the service onto the UI
 * thread.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Net.Sockets;
using System.Drawing;

using System.ServiceProcess;
using System.Collections.Generic;
using Peldatro;


using ControlInterface;
using VideoSource;
using Peldatro.AudioFilter;

using Peldatro.FilePlayer;

using Peldatro.Camera;
using SelteVan;

namespace EvbeVex
{    
    public partial class MainController : Form
    {
        #region public methods

        /// <summary>
        /// Does nothing unless a camera is selected and that camera has a device.
        /// </summary>
        private void btnOpenWithIE_Click( object sender, EventArgs e )
        {
            if (CurrentCam != null)
            {
                IAMCamera cam = CurrentCam.Device;
                if (cam != null)
                    cam.OpenWithIE();
            }
        }

        /// <summary>
        /// Red means that either the camera configuration or the service options differ from what
        /// was last stored.
        /// </summary>
        private void CheckSetConfButton()
        {
            if (isConfigChanged || isConfOptionsChanged)
            {
                SetConfButton.ForeColor = Color.Red;
            }
            else
            {
                SetConfButton.ForeColor = Color.Black;
            }

        }

        private void cbAudioDetection_CheckedChanged(object sender, EventArgs e)
        {
            bool cbStatus = cbAudioDetection.Checked;
            // The change flag is raised only for a real change, so setting the box to its current
            // value leaves pending-change state alone.
            if (CurrentDir.bAudioDetection != cbStatus)
            {
                isConfigChanged = true;
                if ( cbStatus ) cbSound.Checked = true;
            }
            CurrentDir.bAudioDetection = cbStatus;
            btAudioDetectorSettings.Enabled = cbStatus;
            // Turning audio detection on clears these three checkboxes; turning it off leaves them
            // as they are.
            if ( cbStatus ) cbRMD.Checked = cbRAI.Checked = cbDAO.Checked = false;
        }

        private void btAudioDetectorSettings_Click(object sender, EventArgs e)
        {
            try
            {
                // The dialog talks to the service directly, so it is blocked while the service is
                // not running.
                if (RSController.Status != ServiceControllerStatus.Running)
                {
                    MessageBox.Show(Messages.ServiceNotAvailable, Messages.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                DialogResult dr;
                // With unsaved changes, the user is offered a save and the method returns either
                // way, so a second click is needed to open the dialog.
                if (isConfigChanged || isConfOptionsChanged)
                {
                    dr = MessageBox.Show(Messages.ConfigChangedMessage, Messages.ConfigChangedCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                    if (dr == DialogResult.OK)
                    {
                        Cursor = Cursors.WaitCursor;
                        StoreConfiguration(false);
                        Cursor = Cursors.Default;
                    }
                    return;
                }

                // When the camera has sound disabled, a warning is shown, and the dialog is
                // skipped if the user answers OK.
                if (CurrentCam.bEnableSound == false)
                {
                    dr = MessageBox.Show(string.Format(Messages.AudioNotSupport, CurrentCam.Device.conString.Host), Messages.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    if ( dr == DialogResult.OK )
                        return;
                }                

                // Finds the stored configuration with the current camera's ID; if none matches,
                // nothing is opened.
                foreach (Configuration cam in RSConfig)
                {
                    if (cam.ConfigurationID == CurrentCam.ConfigurationID)
                    {
                        IControlInterface service = SharedEnv.SharedEnvironment.ServiceConfig;
                        // The order is: connect, load the settings, subscribe and show the dialog
                        // modally. After it closes, the code disconnects and unsubscribes whether
                        // or not OK was pressed. settingsForm is assigned before the subscription
                        // so that incoming level packets have a target.
                        service.ConnectAudioDetector(cam.ConfigurationID);
                        settingsForm = new AudioDetectionSettingsForm();
                        settingsForm.Settings = service.GetAudioDetectorSettings(cam.ConfigurationID);
                        service.AudioDetectorPacketReceived += new AudioDetectorSignalGetHandler(Servise_AudioDetectorPacketReceived);
                        if ( settingsForm.ShowDialog() == DialogResult.OK )
                        {
                            // Accepted settings go both to the service and to the local device,
                            // and the change flag is raised so the button shows unsaved state.
                            service.SetAudioDetectorSettings(cam.ConfigurationID, settingsForm.Settings);
                            cam.Device.AudioDetectorSettings = settingsForm.Settings;
                            isConfigChanged = true;
                        }
                        service.DisconnectAudioDetector(cam.ConfigurationID);
                        // Removing a fresh delegate instance works because delegates compare equal
                        // when their target and method match.
                        service.AudioDetectorPacketReceived -= new AudioDetectorSignalGetHandler(Servise_AudioDetectorPacketReceived);
                        // Clearing the field makes any late packet a no-op in the handler.
                        settingsForm = null;
                        break;
                    }
                }
            }
            catch( ThreadAbortException )
            {
            }
            catch (Exception ex)
            {
                // Failures are published with the camera's connection string attached, and a
                // ThreadAbortException is silently ignored.
                Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish( new AudioDetectorSettingsSetException( CurrentCam.Device.conString, ex ) );
            }
        }

        /// <summary>
        /// Called by the service, possibly off the UI thread; Invoke blocks until DrawLevel has run
        /// on the form's thread. Packets from other cameras, or arriving when no dialog is open,
        /// are dropped.
        /// </summary>
        public void Servise_AudioDetectorPacketReceived(object sender, AudioDetectionSignalGetArgs signal)
        {
            try
            {
                if (settingsForm != null && CurrentCam != null)
                {
                    if (sender is ConString && (sender as ConString) == CurrentCam.Device.conString)
                    {
                        Invoke(new InvokeDelegate(settingsForm.DrawLevel), signal.Level);
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(ex);
            }
        }

        private void cbDBServer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Switching back to the stored server does not clear the flag once it is set.
            if (currentServiceSettings != null && cbDBServer.Text != currentServiceSettings.dbServer)
            {
                isConfOptionsChanged = true;
            }
        }

        /// <summary>
        /// Returns true when the key was handled. Keys are ignored unless this form is the
        /// foreground window, and a failure while opening help still counts as handled.
        /// </summary>
        private bool MessageFilter_ShorticutPressedEvent(Peldatro.ApplicationEnviroment.ShorticutKeys sKey)
        {
            if (ToolsClass.GetForegroundWindow() != this.Handle)
                return false;
            try
            {
                switch (sKey)
                {
                    case Peldatro.ApplicationEnviroment.ShorticutKeys.F1:
                        {
                            ToolsClass.OpenPdfHelp(@"\Docs\" + OEMResources.Items.ManualName);
                            return true;
                        }
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(ex);
                return true;
            }
        }

        private void bRfreshProfileInfo_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                List<ProfileInfo> pList = SharedEnv.SharedEnvironment.ServiceConfig.GetCamProfiles(CurrentCam.Device.conString.ip, CurrentCam.Device.conString.port);
                // A null result keeps the previously known profiles; the settings view is redrawn
                // either way.
                if (pList != null)
                    CurrentCam.Device.AvailableProfiles = pList;

                ShowSettings(CurrentCam, CurrentDir);
                
                Cursor = Cursors.Default;
            }
            catch (SocketException ex)
            {
                Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new Exception(ErrorMessages.RecordServiceNotAvailable, ex));
            }
            catch (Exception ex)
            {
                Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(ex);
            }
        }

        private void tbHDDLimit_Leave(object sender, EventArgs e)
        {
            // Leaving the box empty puts the control's current numeric Value back into the text.
            if (this.tbHDDLimit.Text.IsNullOrEmpty())
            {
                this.tbHDDLimit.Text = this.tbHDDLimit.Value.ToString();
            }
        }

        #endregion

    #region Designer generated code

    /// <summary>
    /// Releases designer components only on an explicit dispose, not during finalization.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #endregion
    }
}
