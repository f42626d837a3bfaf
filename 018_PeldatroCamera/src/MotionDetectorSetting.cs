/*
 * Static entry point that opens the motion-detection configuration dialog for one camera and saves
 * what the user edits. Show connects the camera if it was disconnected, checks its resolution, and
 * hands over to CreateConfigForm. That method loads the camera's detector config list, shows it in
 * a ConfigForm over live video, and on OK writes the list back on a BackgroundWorker behind a
 * modal progress dialog. Live frames reach the form through the FrameRecived handler, which also
 * keeps the form's borders matched to the video resolution. Camera, player, form and border flag
 * are static fields shared by these handlers, holding one dialog's state at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;

using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.MotionDetection;
using log4net;
using Peldatro.AVIWrapper;
using Peldatro.Player;
using VideoSource;

namespace Peldatro.Camera
{
    public class MotionDetectorSetting
    {
        /// <summary>
        /// Camera and player of the open dialog, read by the frame and closing handlers;
        /// configPlayer is set to null on close so later frames are dropped.
        /// </summary>
        static IAMCamera configCamera = null;
        static IAMPlayer configPlayer = null;
        static BackgroundWorker Background;
        /// <summary>
        /// True once the form's borders match the current overlay resolution; reset on close so the
        /// next dialog redraws on its first frame.
        /// </summary>
        static bool updateBorders = false;
        public static void Show(IAMCamera camera)
        {
            configCamera = camera;
            // Status before any connect, passed on so that only a connection opened here is closed
            // again.
            var beforeCameraStatus = camera.status;
            HHERR_CODE hherr = HHERR_CODE.SUCCESS;
            // Wait cursor until the config list arrives; CreateConfigForm sets it back to Default.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            if (camera.status == ConStatus.IS_DISCONNECTED)
            {
                try
                {
                    // A non-success code or an exception is published, not thrown, and Show
                    // returns with nothing opened.
                    hherr = camera.Connect();
                    if (hherr != HHERR_CODE.SUCCESS)
                    {
                        ExceptionManager.Publish(new MotionDetectorConfigException(camera.conString));
                        return;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new MotionDetectorConfigException(camera.conString, ex));
                    return;
                }
            }

            if (camera.status == ConStatus.IS_CONNECTED)
            {
                // IsMaxResolution checks only the three models it lists; any other model passes.
                if(IsMaxResolution(camera))
                {
                    CreateConfigForm(camera, beforeCameraStatus);
                }
                else
                {
	                // Not at the first listed resolution: warn, and close the connection if it was
	                // opened above.
	                System.Windows.Forms.MessageBox.Show(Messages.ChangeProfile, Messages.Waiting, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    if (beforeCameraStatus == ConStatus.IS_DISCONNECTED)
                    {
                        camera.Disconnect();
                    }
                }
            }
            else
            {
                // Reached when the status is neither disconnected at entry nor connected
                // afterwards, such as a camera still connecting; a warning is shown.
                System.Windows.Forms.MessageBox.Show(Messages.CameraIsConnecting, Messages.Waiting, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Runs the dialog and the save. The outer finally disconnects a camera that was
        /// disconnected at entry on every path, including the empty-list return and after the save
        /// has finished.
        /// </summary>
        private static void CreateConfigForm(IAMCamera camera, ConStatus beforeCameraStatus)
        {
            try
            {
                DialogResult dr = DialogResult.No;
                try
                {
                    List<MotionDetectorConfig> newMotionDetectConfigList = null;
                    newMotionDetectConfigList = camera.GetMotionDetectorConfigList();
                    //change mouse cursor
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    // No configs means nothing to edit; the finally below still restores the
                    // connection state.
                    if (newMotionDetectConfigList == null || newMotionDetectConfigList.Count == 0)
                    {
                        return;
                    }
                    else
                    {
                        // For these listed models a second check reads the camera's own
                        // IsMaxResolution flag, on top of the list-based check in Show.
                        string[] modelsForCheck = new string[] { "BD3170", "BD3270", "BD3370", "BD3570", "BS1114", "BD3570RC" };
                        if (modelsForCheck.Contains(camera.CamModel))
                        {
                            if (!camera.IsMaxResolution)
                            {
                                MessageBox.Show(Messages.NeedMaxResolution, Messages.WarningTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                        }

                        form = new Peldatro.MotionDetection.ConfigForm();
                        form.Text = form.Text + " (" + camera.conString.ip + ")";
                        // FormClosing tears down the player and the frame subscription, whether
                        // the dialog ends with OK or cancel.
                        form.FormClosing += new System.Windows.Forms.FormClosingEventHandler(form_FormClosing);
                        form.AvailableStates = camera.AvailableStates;
                        form.ConfigList = newMotionDetectConfigList;

                        configPlayer = camera.GetVideoPlayer();
                        configPlayer.SetPlayWnd(form.PlayControlHandle);
                        configPlayer.IsAudioOn = false;
                        // Subscribed before Start so early frames are drawn; configPlayer is
                        // already set, and the handler checks it first.
                        camera.FrameRecived += new FrameRecivedHandler(MotionDetectorSetting_PlayVideoFrame);
                        configPlayer.IsImageCropEnabled = false;

                        configPlayer.Start();
                        // ShowDialog blocks until the form closes; form.ConfigList then holds the
                        // edited list that Background_DoWork reads.
                        dr = form.ShowDialog();
                    }
                }
                catch (System.Threading.ThreadAbortException) { }
                catch (Exception ex)
                {
                    // Any other failure is published and dr stays No, so nothing is saved.
                    ExceptionManager.Publish(new MotionDetectorConfigException(camera.conString, ex));
                }

                if (dr == DialogResult.OK)
                {
                    try
                    {
                        // The save runs on a worker thread while ShowProgressForm blocks in a
                        // modal dialog. RunWorkerCompleted is raised through the UI thread's
                        // synchronization context and closes that dialog, after which the finally
                        // can disconnect.
                        MotionDetectorSetting.Background = new BackgroundWorker();
                        MotionDetectorSetting.Background.DoWork += new DoWorkEventHandler(Background_DoWork);
                        MotionDetectorSetting.Background.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Background_RunWorkerCompleted);
                        MotionDetectorSetting.Background.RunWorkerAsync(camera);

                        ShowProgressForm();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new MotionDetectorSettingsSaveException(camera.conString, ex));
                    }
                }
            }
            finally
            {
                if(beforeCameraStatus == ConStatus.IS_DISCONNECTED)
                {
                    camera.Disconnect();
                }
            }
        }

        static void Background_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            CloseProgressForm();
        }

        static void Background_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; the camera comes from RunWorkerAsync's argument, and the
            // list comes from the closed static form.
            ExtensionMethods.To<IAMCamera>(e.Argument).SetMotionDetectorConfigList(form.ConfigList);
        }

        static void form_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if(configCamera != null)
            {
                // A new delegate for the same static method removes the earlier subscription,
                // since delegates compare by target and method.
                configCamera.FrameRecived -= new FrameRecivedHandler(MotionDetectorSetting_PlayVideoFrame);
            }
            updateBorders = false;            
            if(configPlayer != null) 
            {
                configPlayer.Stop();
                configPlayer.Dispose();
                configPlayer = null;
            }
        }

        private static void MotionDetectorSetting_PlayVideoFrame(object sender, object frame)
        {
            if (configPlayer == null) return;

            configPlayer.PlayFrame(frame);
            // Stays true only while the overlay resolution is unknown or equals the form's. For
            // example, an overlay changing from 1920x1080 to 1280x720 clears it, so the block
            // below copies 1280x720 into the form and redraws once.
            updateBorders = updateBorders && (configPlayer.OverlayResolution == null || (form.ResolutionWidth == configPlayer.OverlayResolution.Width
                                                                                      && form.ResolutionHeight == configPlayer.OverlayResolution.Height));
            // Waits until the player has a parent window; with no overlay resolution, the camera's
            // resolution is used instead.
            if (!updateBorders && configPlayer.ParentWindowHandle != IntPtr.Zero)
			{
				if (configPlayer.OverlayResolution != null)
                {
                    form.ResolutionWidth = configPlayer.OverlayResolution.Width;
                    form.ResolutionHeight = configPlayer.OverlayResolution.Height;
                }
                else
                {
                    form.ResolutionWidth = configCamera.CamResolution.Width;
                    form.ResolutionHeight = configCamera.CamResolution.Height;
                }
                form.UpdateBorders();
                updateBorders = true;
            }
        }

        private static bool IsMaxResolution(IAMCamera camera)
        {
            if (camera.CamModel == "N13200" || camera.CamModel == "N13201" || camera.CamModel == "N37210")
            {
                var camVideoConfig = camera.GetVideoConfig();
                // PossibleResolution is a comma-separated list whose entries are compared with
                // CamResolution.Representation as exact strings.
                string[] resolutions = camVideoConfig.PossibleResolution.Split(new[] { ',' }).ToArray();
                if(resolutions.Any())
                {
                    //the first resolution in camera is always a max resolution
                    //if current resolution != then first resolution -> draw message that current resolution is less than max
                    if (resolutions.First() != camera.CamResolution.Representation)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        #region MD ProgressForm
        /// <summary>
        /// Replaced by a new instance on each ShowProgressForm call; CloseProgressForm closes
        /// whichever instance is current.
        /// </summary>
        static VisualComponents.ProgressForm progressForm = new VisualComponents.ProgressForm();

        static List<MotionDetectorConfig> oldConfigList = new List<MotionDetectorConfig>();

        /// <summary>
        /// Shared by the closing, frame and save handlers; it stays set after close, and
        /// Background_DoWork reads its ConfigList then.
        /// </summary>
        static ConfigForm form = null;

        static void ShowProgressForm()
        {
            // Thread culture is set to the application culture before the Messages captions are
            // read.
            System.Threading.Thread.CurrentThread.CurrentCulture =
            System.Threading.Thread.CurrentThread.CurrentUICulture =
            Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;

            progressForm = new VisualComponents.ProgressForm { FormCaption = Messages.SavingDetectionSettings, FormMessage = Messages.WaitPlsCompleteOperation, CancelButtonVisible = false };
            progressForm.IsOnlyProgramClose = true;
            progressForm.TopMost = true;
            progressForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            progressForm.ProgressStyle = System.Windows.Forms.ProgressBarStyle.Marquee;
            // ProgramCloseFlag stays false while shown, and CloseProgressForm sets it true right
            // before Close.
            progressForm.ProgramCloseFlag = false;
            // Blocks until CloseProgressForm runs from RunWorkerCompleted.
            progressForm.ShowDialog();
        }

        static void CloseProgressForm()
        {
            // DialogResult is set to OK before Close, so the ShowDialog call in ShowProgressForm
            // returns OK.
            progressForm.DialogResult = System.Windows.Forms.DialogResult.OK;
            progressForm.ProgramCloseFlag = true;
            progressForm.Close();
        }
        #endregion
    }
}
