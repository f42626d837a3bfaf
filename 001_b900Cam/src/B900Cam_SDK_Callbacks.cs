/*
 * Translates device callbacks from the network client library into camera state, alarm flags and
 * upload-progress events for one camera. Alarm state comes either from getAlarmstateByAPI or from
 * an NETCFG_GetAllAlarmIn config query, depending on the device type and channel count. Upload
 * percent messages drive the upload events and the firmware progress timer. The channel-closed and
 * logoff callbacks each clear their own handle and arm the reconnect timer, and they share
 * updateInProgress, status and reconDueFwUpdate. Whichever of the two runs while the other handle
 * is already zero unregisters the camera from NetClientStartup.
 */
using Peldatro;
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using Peldatro.DifferentPublishExceptions;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using b900Decoder;
using VideoSource;
using Peldatro.BSeries.CamSettings;
using Peldatro.Camera;
using System.Drawing.Imaging;
using Peldatro.CameraStream;
using Peldatro.BSeries.PlayerSDK;

namespace b900Cam
{
    public partial class B900Cam : BSeriesBaseCamera
    {
        #region Callback handlers

        /// <summary>
        /// Polls the alarm inputs and, only when motion or sensor status is nonzero, forwards them
        /// as an HH_ALARM_STATUS message tagged with this camera's logon handle.
        /// </summary>
        void CheckAlarmStatus()
        {
            ALARM_MSG_NOTIFY notify = new ALARM_MSG_NOTIFY();
            notify.hLogonServer = _hLogon;

            // Enum order matters here: every type from DVS_MODEL_HD264_DECODER53 upward, plus a
            // SPEED_DOMECAM30 with more than five channels, is read through getAlarmstateByAPI,
            // and older types are read through the config query.
            if (this.chineseDeviceType >= DVS_MACHINE_TYPE.DVS_MODEL_HD264_DECODER53 ||
                (this.chineseDeviceType == DVS_MACHINE_TYPE.DVS_MODEL_SPEED_DOMECAM30 && this.channelNum > 5))
            {
                notify.alarmStatus = this.getAlarmstateByAPI();
            }
            else
            {
                object obj = null;
                HHERR_CODE err = ExecNetClient.HHNET_GetServerConfig(this._hLogon, HHCMD_NET.NETCFG_GetAllAlarmIn, this.conString.channel, out obj);
                // On a failed query alarmStatus keeps its initial value, which can leave the check
                // below with nothing to forward.
                if (err == HHERR_CODE.HH_ERR_NONE)
                {
                    notify.alarmStatus = (ALARM_STATUS_OUTPUT)obj;
                }
            }
            if (notify.alarmStatus.statusMotionAlarm != 0 || notify.alarmStatus.statusSensorAlarm != 0)
                MessageCallBack((int)HH_MSG_TYPE.HH_ALARM_STATUS, notify);
        }

        /// <summary>
        /// Both outputs start as true and are cleared only when the device reports activity for
        /// this camera. If the query fails both are false.
        /// </summary>
        protected override void CheckAlarmStatus(out bool isMotionAlarmSwitch, out bool isSensorAlarmSwitch, out bool isAudioAlarmOn)
        {
            isMotionAlarmSwitch = true;
            isSensorAlarmSwitch = true;
            isAudioAlarmOn = false;
            ALARM_STATUS_OUTPUT st = new ALARM_STATUS_OUTPUT();
            if (this.chineseDeviceType >= DVS_MACHINE_TYPE.DVS_MODEL_HD264_DECODER53 ||
                (this.chineseDeviceType == DVS_MACHINE_TYPE.DVS_MODEL_SPEED_DOMECAM30 && this.channelNum > 5))
            {
                st = this.getAlarmstateByAPI();
            }
            else
            {
                object obj = null;
                HHERR_CODE err = ExecNetClient.HHNET_GetServerConfig(this._hLogon, HHCMD_NET.NETCFG_GetAllAlarmIn, this.conString.channel, out obj);
                if (err == HHERR_CODE.HH_ERR_NONE)
                {
                    st = (ALARM_STATUS_OUTPUT)obj;
                }
                else
                { isMotionAlarmSwitch = isSensorAlarmSwitch = false; return; }
            }
            // Single-channel devices treat the status as a plain zero/nonzero flag, and a zero
            // value clears the matching output.
            if (this.channelNum < 2)
            {
                if (st.statusMotionAlarm == 0)
                    isMotionAlarmSwitch = false;
                if (st.statusSensorAlarm == 0)
                    isSensorAlarmSwitch = false;

            }
            else
            {
                // B1018 reports a bare 1 instead of a per-channel bit mask, so the 1 is turned
                // into this channel's bit. For example, channel 2 gives 2^2 = 4.
                if (_camModel == B1018)
                {
                    if (st.statusMotionAlarm == 1)
                        st.statusMotionAlarm = Convert.ToByte(Math.Pow(2, conString.channel));
                    if (st.statusSensorAlarm == 1)
                        st.statusSensorAlarm = Convert.ToByte(Math.Pow(2, conString.channel));
                }
                // BitArray indexes bits from the least significant bit, so index n is bit value
                // 2^n. A byte has eight bits, so only channels 0 to 7 can be indexed.
                BitArray data = new BitArray(new byte[] { st.statusMotionAlarm });
                BitArray data2 = new BitArray(new byte[] { st.statusSensorAlarm });
                // With mask 4 and channel 2, index 2 is set, so isMotionAlarmSwitch becomes false.
                // A mask of 0 leaves the output true.
                if (data[(int)conString.channel])
                    isMotionAlarmSwitch = false;
                if (data2[(int)conString.channel])
                    isSensorAlarmSwitch = false;
            }
        }

        public int MessageCallBack(int wParam, HH_PERCENT_NOTIFY msg)
        {
            // Messages from another logon session are ignored, and the method always returns 0.
            if (msg.hLogon != _hLogon)
                return 0;

            switch (wParam)
            {
                case (int)(HH_MSG_TYPE.HH_UPLOAD_PERCENT):
                    {
                        // The extension is lowercased, so the comparisons below are
                        // case-insensitive.
                        string ext = Path.GetExtension(this._uploadPath).ToLower();
                        _uploadPercent = msg.dwPercent;
                        switch (msg.dwPercent)
                        {
                            // -1 marks a failed upload and ends it with success false.
                            case -1:
                                OnFileUploadFinished(this, _uploadPath, false);
                                break;
                            // For .uot files, 16 and 17 hand progress reporting over to
                            // firmwareProgressTimer; for other files they are reported as ordinary
                            // progress.
                            case 16:
                            case 17:
                                if (ext == ".uot")
                                {
                                    this.firmwareProgressTimer.Start();
                                }
                                else
                                {
                                    this.OnFileUploadInProgress(this, this._uploadPath, msg.dwPercent);
                                }
                                break;
                            // For the extensions listed, 95 starts firmwareProgressTimer instead
                            // of being reported as progress.
                            case 95:
                                if (ext.ContainsIn(".uwe", ".udx"))
                                {
                                    this.firmwareProgressTimer.Start();
                                }
                                else
                                {
                                    this.OnFileUploadInProgress(this, this._uploadPath, msg.dwPercent);
                                }
                                break;
                            // 100 completes the upload only for the extensions listed. Other files
                            // reaching 100 raise no event here.
                            case 100:
                                if (ext.ContainsIn(".uwe", ".uoc", ".cod", ".udx"))
                                {
                                    this.OnFileUploadInProgress(this, this._uploadPath, msg.dwPercent);
                                    updateInProgress = false;
                                    this.OnFileUploadFinished(this, this._uploadPath, true);
                                }
                                break;
                            // .udx completes at 180, which is reported as 100 so listeners never
                            // see a value above 100.
                            case 180:
                                if (ext.ContainsIn(".udx"))
                                {
                                    this.OnFileUploadInProgress(this, this._uploadPath, 100);
                                    updateInProgress = false;
                                    this.OnFileUploadFinished(this, this._uploadPath, true);
                                }
                                break;
                            default:
                                // lastProgress keeps the highest value seen, so a lower percent
                                // arriving later does not make the reported progress move
                                // backward.
                                if (lastProgress < msg.dwPercent)
                                    lastProgress = msg.dwPercent;
                                this.OnFileUploadInProgress(this, this._uploadPath, lastProgress);
                                break;
                        }
                    }
                    break;
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Handles a closed video channel: it releases the channel and marks the connection
        /// abnormal unless the user chose to disconnect.
        /// </summary>
        public void MessageCallBack(int wParam, HH_CHANNEL_INFO info)
        {
            try
            {
                ExecNetClient.HHNET_CloseChannel(info.hOpenChannel);
                VideoStreamState = Peldatro.Camera.StreamState.NONE;
                if (this.status != VideoSource.ConStatus.CON_USERSEL_DISCON)
                    status = VideoSource.ConStatus.CON_CONN_ABNORMAL;
                // A channel lost during an upload of any type other than .uwe, .uoc or .cod sets
                // reconDueFwUpdate, marking the reconnect as caused by a firmware update.
                if (updateInProgress && Path.GetExtension(this._uploadPath) != ".uwe"
                    && Path.GetExtension(this._uploadPath) != ".uoc"
                    && Path.GetExtension(this._uploadPath) != ".cod")
                {
                    this.reconDueFwUpdate = true;
                }
            }
            catch (Exception e)
            {
                // Any failure is rethrown as CloseChannelException carrying the connection string.
                // The finally block still runs first.
                throw new CloseChannelException(this.conString, e);
            }
            finally
            {
                // The finally block runs even when an exception is thrown, so the channel handle
                // is cleared and reconnection is scheduled either way.
                updateInProgress = false;

                _hOpenChannel = IntPtr.Zero;
                if (this.status != VideoSource.ConStatus.CON_USERSEL_DISCON)
                {
                    _reconnectStatus = true;
                    // Checking Enabled avoids restarting a reconnect timer that is already
                    // running.
                    if (!_reconnectTimer.Enabled)
                        _reconnectTimer.Start();
                }
                // Unregistering only once the logon handle is also zero lets whichever teardown
                // callback finishes second remove the camera.
                if (_hLogon == IntPtr.Zero)
                    NetClientStartup.instance.UnRegCam(this);
            }
        }

        /// <summary>
        /// Handles loss of the server logon, mirroring the channel handler but for the logon
        /// handle.
        /// </summary>
        public void MessageCallBack(int wParam, HH_SERVER_INFO info)
        {
            try
            {
                ExecNetClient.HHNET_LogoffServer(info.hServer);
                if (this.status != VideoSource.ConStatus.CON_USERSEL_DISCON)
                    status = VideoSource.ConStatus.CON_CONN_ABNORMAL;
                if (updateInProgress && Path.GetExtension(this._uploadPath) != ".uwe"
                    && Path.GetExtension(this._uploadPath) != ".uoc"
                    && Path.GetExtension(this._uploadPath) != ".cod")
                {
                    this.reconDueFwUpdate = true;
                }

                // If either alarm flag was set, both the motion and GPIO-input alarm-off events
                // are raised, because no further alarm status can arrive once logged off.
                if (_motionAlarm || _sensorAlarm)
                {
                    OnCamAlarmOff(this, new Peldatro.Camera.AlarmStatusChangedArgs(Peldatro.Camera.AlarmType.MotionAlarm, false));
                    OnCamAlarmOff(this, new Peldatro.Camera.AlarmStatusChangedArgs(Peldatro.Camera.AlarmType.GpioInputStart, false));
                }
            }
            catch (Exception e)
            {
                // Any failure is rethrown as LogoffException carrying the connection string, after
                // the finally block has run.
                throw new LogoffException(this.conString, e);
            }
            finally
            {
                updateInProgress = false;

                _hLogon = IntPtr.Zero;
                if (this.status != VideoSource.ConStatus.CON_USERSEL_DISCON)
                {
                    _reconnectStatus = true;
                    if (!_reconnectTimer.Enabled)
                        _reconnectTimer.Start();
                }
                // The camera is unregistered only after the channel handle has already been
                // cleared by the channel callback.
                if (_hOpenChannel == IntPtr.Zero)
                    NetClientStartup.instance.UnRegCam(this);
            }
        }

        #endregion
    }
}
