/*
 * Handles the SDK-side lifecycle of a B-series camera: constructing it, connecting and
 * disconnecting, resetting to defaults, rebooting, and releasing its resources. Connect logs on
 * through the native network client, reads the server info to learn the channel count and model,
 * registers the alarm listener and then calls the base class. Disconnect reverses those steps, and
 * each step is tried even when an earlier one fails. Reset and Reboot each log on temporarily and
 * send one server-config command. If the camera was connected, they then hand off to the base
 * class's disconnect-and-wait routine so it can be reconnected after the device restarts.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

using VideoSource;
using b900Decoder;
using Peldatro.Player;
using Peldatro.Camera;
using Peldatro.AudioVideoFormats;
using Peldatro.BSeries.CamSettings;
using Peldatro.BSeries.PlayerSDK;
using Peldatro.MotionDetection;
using Peldatro.CameraStream;
using Peldatro.DifferentPublishExceptions;
using Peldatro.NetworkDeviceInfo;

namespace b900Cam.SDK
{
    /// <summary>
    /// Подключение к камере посщедством SDK
    /// </summary>
    public partial class CameraSDK: BSeriesBaseCamera, ISDKTransmittedParameters
    {
        /// <summary>
        /// Static, so one list is shared by every CameraSDK instance; it starts with room for 100
        /// entries.
        /// </summary>
        [NonSerialized] private static List<object> storPtr = new List<object>(100);


        #region ICloneable Members

        /// <summary>
        /// Copies through the protected constructor that takes a BSeriesBaseCamera.
        /// </summary>
        public override object Clone() { return new CameraSDK(this); }

        #endregion

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            // A second call returns at once, so resources are never released twice.
            if (disposed)
            {
                return;
            }

            // The base class is released before this class's own timers, decoders and listeners.
            base.Dispose(disposing);

            if (!disposed)
            {
                if (fileUploadProgressTimer != null)
                {
                    fileUploadProgressTimer.Stop();
                    fileUploadProgressTimer.Dispose();
                    fileUploadProgressTimer = null;
                }

                // Releases the GCHandle kept for the channel stream callback.
                gcChStreamCallBackFree();

                if (frameContainer != null)
                {
                    // The empty catch swallows any failure inside Dispose, and the finally clears
                    // the field either way, so one faulty component does not stop the rest of the
                    // cleanup.
                    try
                    {
                        try
                        { 
                            frameContainer.Dispose(); 
                        }
                        catch { }
                    }
                    finally
                    {
                        frameContainer = null;
                    }
                }

                if (pingTimer != null)
                {
                    // The Elapsed handler is removed before disposal so the timer no longer calls
                    // back into this instance.
                    pingTimer.Elapsed -= pingTimerElapsed;
                    pingTimer.Dispose();
                    pingTimer = null;
                }

                // The object cast forces a reference comparison, so any overloaded equality
                // operator on the decoder type is bypassed.
                if ((object)audioDecoder != null)
                {
                    try
                    {
                        try
                        { 
                            audioDecoder.Dispose();
                        }
                        catch { }
                    }
                    finally
                    {
                        audioDecoder = null;
                    }
                }

                audioLockObject = null;

                if (alarmListener != null)
                {
                    try
                    {
                        try
                        { 
                            alarmListener.Dispose(); 
                        }
                        catch { }
                    }
                    finally
                    {
                        alarmListener = null;
                    }
                }

                lockAlarmListener = null;

                _ptzCtrl = null;

                extSchConf = null;

                camResolution = null;

                cameraCloseChannelLockObj = null;

                // Set last, after every resource has been released or cleared.
                disposed = true;
            }
        }

        #endregion

        protected override void InitializeParams()
        {
            // The base initialisation runs first; the fields below then give this class's native
            // handles and lock objects their starting values.
            base.InitializeParams();

            hTalk = IntPtr.Zero;
            hTalkPlayer = IntPtr.Zero;
            talkInfo = new HH_TALK_INFO();
            audioLockObject = new object();
            hLogon = IntPtr.Zero;
            hOpenChannel = IntPtr.Zero;
            // The timeout is in milliseconds (10 seconds) and is also used as the ping timer
            // interval below.
            videoLostTimeout = 10000;
            lastSuccessReadTime = DateTime.MinValue;
            gcChStreamCallBack = new GCHandle();
            cameraCloseChannelLockObj = new object();
            lockAlarmListener = new object();
            // Two separate IDs are taken from NetClientStartup: one is passed to HHNET_LogonServer
            // in Connect, the other is kept for the open channel.
            logonId = NetClientStartup.GetID();
            openChannelId = NetClientStartup.GetID();

            pingTimer = new System.Timers.Timer();
            pingTimer.Interval = videoLostTimeout;
            pingTimer.Elapsed += pingTimerElapsed;
        }

        #region ICamera

        public override IAMPlayer GetVideoPlayer()
        {
            IAMPlayer iamPlayer = null;
            // The profiles are refreshed first so that CurrentProfile, cast to BSeriesProfile,
            // holds current options before the stream info is built from them.
            RefreshAvailableProfiles();
            BSeriesVideoOptions videoOpt = ((BSeriesProfile)CurrentProfile).ProfileOptions;
            UpdateStreamInfo(videoOpt);

            //Если подключаем не b900 а обычную
            if(!isHardwareTitleUsing)
            {
                IAMTextOverlay textOverlay = base.specificParams.textOverlay;
                // Audio is requested when either listening or talk-back is on. Crop is taken from
                // the lowest bit of the crop setting's integer value, so a value of 3 enables it
                // and 2 does not.
                iamPlayer = new GroundPlayer(_conString, streamInfo, 
                                                                        textOverlay, videoOpt,
                                                                        (IsAudioOn || IsTalkOn),
                                                                        ((((int)base.SpecialParams.IsImageCropEnabled & 1) == 1)),
                                                                        true, true, false);
            }
            // Если b900
            else
            {
                iamPlayer = new b900Player.b900Player(streamInfo);
                // The new player's ID is registered against this cameraID so the player SDK can
                // match the player to this camera.
                InitPlayerSDK.Instance.RegisterPlayerIDForCamera(cameraID, ((b900Player.b900Player)iamPlayer).PlayerID);
            }
            

            return iamPlayer;
        }

        public override IAMRecorder GetRecorder()
        {
            // A model counts as megapixel if it belongs to either of the two megapixel model
            // groups.
            bool isMegapixelModel = _camModel.ContainsIn(BCamModels.B2970Megapixel) || _camModel.ContainsIn(BCamModels.B2980Megapixel);
            IAMRecorder iamRecorder = new RecorderSDK(this, isMegapixelModel);

            return iamRecorder;
        }

        public override IAMDefaultConnectOptions GetDefaultConnectOptions()
        {
            ConString conStr_ = new ConString();
            // The default address depends on whether the model is an SDK device; the port values
            // below are the same for all models.
            conStr_.ip = BCamModels.IsDeviceSDK(_camModel) ? "192.168.55.160" : "192.168.0.99";
            conStr_.port = 5000;
            conStr_.HttpPort = 80;
            conStr_.RtspPort = 554;
            conStr_.login = "admin";
            conStr_.password = "admin";

            IAMDefaultConnectOptions res_ = new DefaultConnectOptions();
            res_.DefaultConString = conStr_;

            return res_;
        }

        #endregion

        public override void SetDefaultParameter(bool isNetworkSettingsNotChange = false)
        {
            // Only a supervisor-level user may reset the camera.
            CheckSecurityLevel(sl => sl == UserSecurityLevelType.Supervisor);

            bool isLogged = false;
            try
            {
                // LogOn reports whether it opened a session, and the finally block logs off only
                // in that case.
                isLogged = LogOn();

                HHERR_CODE hr = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHNET_CMD_SET_DEFAULT_PARAMETER, null, 0, true);
                if (hr != HHERR_CODE.HH_NOERROR)
                {
                    throw new SDKFunctionCallException("HHNET_SetServerConfig(HHCMD_SET_DEFAULT_PARAMETER)", _conString.ip, hr.ToString());
                }
                
                // After the reset, the stored connection string becomes the factory defaults. When
                // the network settings were kept, only the login and password do.
                ConString defConString = GetDefaultConnectOptions().DefaultConString;
                // Example: with isNetworkSettingsNotChange true, the IP and ports stay as they
                // were and only the login and password become the defaults. The clone means the
                // object that _conString referred to before is not modified.
                if (isNetworkSettingsNotChange)
                {
                    _conString = (ConString)_conString.Clone();
                    _conString.login = defConString.login;
                    _conString.password = defConString.password;
                }
                else
                {
                    _conString = defConString;
                }

                // Cached device info is marked stale. Network info counts as still valid only if
                // the network settings were kept.
                networkSettings.infoFilled = false;
                networkSettings.networkFilled = isNetworkSettingsNotChange;

                if (status == ConStatus.Connected || status == ConStatus.Disconnecting)
                {
                    //камера загружается 
                    _needReboot = true;
                    base.DisconnectAndStartWaitingForAvialability(new TimeSpan(_rebootInterval.Ticks * 2), ConnectInterval); 
                    _needReboot = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the SDK error above, reaches the caller wrapped together
                // with the connection string in use at that moment.
                throw new SetDefaultCameraParameterException(_conString, ex);
            }
            finally
            {
                if (isLogged)
                {
                    LogOff();
                }
            }
        }

        /// <summary>Подключение к камере</summary>
        /// <param name="connectingParams">Параметры подключения</param>
        /// <returns>Код результата подключения</returns>
        public override HHERR_CODE Connect(ConString connectingParams)
        {
            // A null or empty IP is treated as a failed connection before the exception is thrown.
            if (connectingParams == null || connectingParams.ip.IsNullOrEmpty())
            {
              status = ConStatus.ConnectFail;
              throw new ArgumentNullException("connectingParams");
            }

            // Connecting again with equal parameters while already connected does nothing and
            // reports success.
            if ((status == ConStatus.Connected) && (_conString.Equals(connectingParams)))
            {
               return HHERR_CODE.HH_NOERROR;
            }

            if (status == ConStatus.ApplyingNetworkSettings)
            {
                // While network settings are being applied, the request is only recorded: the
                // flags ask for a later reconnect, and the call returns busy.
                _needConnectFl = true;
                isReconnecting = true;
                return HHERR_CODE.HH_ERROR_BUSY;
            }

            // The Reconnecting status is used once when a reboot or a deferred request set
            // isReconnecting, and the flag is cleared here.
            status = isReconnecting ? ConStatus.Reconnecting : ConStatus.Connecting;
            isReconnecting = false;
            conString = connectingParams;

            // Unreachable cameras fail fast and set _needConnectFl so that a later connection
            // attempt is still requested.
            if (!IsAccessibleCamera(false))
            {
              _needConnectFl = true;
              status = ConStatus.ConnectFail;
              throw new CameraConnectionException(connectingParams.ip, connectingParams.login);
            }

            // Example: channel 3 waits 1500 ms and channel 0 waits none.
            Thread.Sleep(500 * (int)_conString.channel); //Интервал разбросан по каналам для возобновление переподключения с разной задержкой
            try
            {
                if (hLogon != IntPtr.Zero)
                {
                    // A session left open by an earlier logon is closed before a new logon
                    // overwrites the handle.
                    ExecNetClient.HHNET_LogoffServer(hLogon);
                }

                HHERR_CODE hr = ExecNetClient.HHNET_LogonServer(_conString.ip, _conString.port, 
                                                                     "", _conString.login, _conString.password,
                                                                     (int)logonId, out hLogon, IntPtr.Zero);
                if (hr == HHERR_CODE.HH_NOERROR)
                {
                    HH_SERVER_INFO hsi_ = new HH_SERVER_INFO();
                    hr = ExecNetClient.HHNET_ReadServerInfo(hLogon, ref hsi_);
                    if (hr == HHERR_CODE.HH_NOERROR)
                    {
                        channelNum = hsi_.nServerChannelNum;
                        // The model reported by the device replaces any model set at construction.
                        _camModel = CalculateCamModel(hsi_.nMachineType);
                    }
                    else
                    {
                        SDKFunctionCallException ex_ = new SDKFunctionCallException("ReadServerInfo", _conString.ip, hr.ToString(), PublishVariants.LogOnly);
                        throw new CameraConnectParamsInvalidException(_conString, ex_);
                    }
                }
                else if (hr == HHERR_CODE.HH_ERROR_UNAUTH)
                {
                    // The exceptions thrown in this try are caught below and rethrown as
                    // CameraConnectionException, with the original as the inner exception.
                    throw new CameraAuthException(_conString);
                }
                else if (hr == HHERR_CODE.HH_ERROR_MACHINE_TYPE)
                {
                    throw new UnknownManufacturerException(_conString);
                }
                else
                {
                    SDKFunctionCallException ex_ = new SDKFunctionCallException("LogonServer", _conString.ip, hr.ToString(), PublishVariants.LogOnly);
                    throw new CameraConnectParamsInvalidException(_conString, ex_);
                }


                FillCamInfo();
                // A requested channel above the device's channel count ends the attempt with a
                // channel error code instead of an exception.
                if (_conString.channel > (int)channelNum)
                {
                    status = ConStatus.ConnectFail;
                    return HHERR_CODE.HH_ERROR_CHANNEL;
                }

                alarmConnect();

                // The alarm listener is connected before the base class completes the connection.
                base.Connect(_conString);

                status = ConStatus.Connected;
            }
            catch (ThreadAbortException)
            {
                // An aborted thread reports busy and leaves the status and flags as they were.
                return HHERR_CODE.HH_ERROR_BUSY;
            }
            catch (Exception ex)
            {
                // The session handle is closed and cleared before failing, so a later Connect or
                // Disconnect does not reuse it.
                if (hLogon != IntPtr.Zero)
                {
                    try { ExecNetClient.HHNET_LogoffServer(hLogon); }
                    catch { }
                    finally { hLogon = IntPtr.Zero; }
                }

                _needConnectFl = true;
                status = ConStatus.ConnectFail;
                throw new CameraConnectionException(_conString.ip, _conString.login, ex);
            }

            // Signals any code waiting on awaitReconnectEvent that the connection is up, then
            // clears the pending reconnect, reboot and connect flags.
            awaitReconnectEvent.Set();

            _needReconnect = false;
            _needReboot = false;
            _needConnectFl = false;

            return HHERR_CODE.HH_NOERROR;
        }

        /// <summary>Отключение от камеры</summary>
        /// <returns>Код результата отключения</returns>
        public override HHERR_CODE Disconnect()
        {
            if(_status == ConStatus.Disconnected)
            {
                return HHERR_CODE.HH_NOERROR;
            }

            // Each failed step adds its own power of two, so the total shows which steps failed:
            // for example, a failed channel close (2) plus a failed alarm disconnect (8) gives
            // error code 10.
            int err = 0; //$err {1-bs, 2-nc, 4-cc, 8-al}

            try
            {
                // Audio output and talk-back are stopped only if they were running, after the base
                // disconnect.
                base.Disconnect();

                if (isAudioEnabled)
                {
                    StopAudio();
                }
            
                if(isTalkEnabled)
                {
                    StopOutAudio();
                }
            }
            catch(ThreadAbortException)
            { }
            catch
            {
                ++err;
            }

            try
            {
                cameraCloseChannel();
            }
            catch (ThreadAbortException)
            { }
            catch
            {
                err += 2;
            }

            try
            {
                // The handle is cleared only after a successful logoff, so a failing logoff leaves
                // it set.
                if (hLogon != IntPtr.Zero)
                {
                    ExecNetClient.HHNET_LogoffServer(hLogon);
                    hLogon = IntPtr.Zero;
                }
            }
            catch (ThreadAbortException)
            { }
            catch
            {
                err += 4;
            }

            try
            {
                alarmDisconnect();
            }
            catch (ThreadAbortException)
            { }
            catch
            {
                err += 8;
            }

            // During a reset or reboot the status is left as it is, so the base class's waiting
            // logic does not see the camera as disconnected on purpose.
            if (!_needReboot)
            {
                try
                {
                    securityLevel = 0;
                    status = ConStatus.Disconnected;
                }
                catch (ThreadAbortException)
                { }
                catch
                {
                    err += 16;
                }
            }

            // The PTZ controller is dropped whether or not the steps above succeeded.
            _ptzCtrl = null;

            if (err != 0)
            {
                // The error is thrown only after every step has been attempted.
                throw new CamDisconnectException(_conString, new Exception("Error code: " + err));
            }

            return HHERR_CODE.HH_NOERROR;
        }

        /// <summary>Перезагрузка камеры и переподключение</summary>
        public override void Reboot(TimeSpan rebootInterval, TimeSpan connectInterval, bool sendRequestToDevice = true)
        {
            // Reboot requests are ignored while network settings are being applied.
            if (status == ConStatus.ApplyingNetworkSettings)
            {
                return;
            }

            bool isConnected = status == ConStatus.Connected;
            bool isLogged = false;
            if (sendRequestToDevice)
            {
                try
                {
                    // With sendRequestToDevice false, no command is sent and only the reconnect
                    // cycle below runs.
                    isLogged = LogOn();
                    HHERR_CODE hr = ExecNetClient.HHNET_SetServerConfig(HLogon, HHCMD_NET.HHNET_CMD_SET_BOOT, null, 0, true);
                    if (hr != HHERR_CODE.HH_NOERROR)
                    {
                        throw new SDKFunctionCallException("HHNET_SetServerConfig", _conString.ip, hr.ToString());
                    }
                }
                catch (ThreadAbortException)
                { }
                catch (Exception ex)
                {
                    throw new CameraRebootException(_conString, ex);
                }
                finally
                {
                    if (isLogged)
                    {
                        LogOff();
                    }
                }
            }
            
            
            // Marks the next Connect as a reconnect, but only if the camera was connected before
            // the reboot.
            isReconnecting = isConnected;
            if(isConnected)
            {
                base.DisconnectAndStartWaitingForAvialability(rebootInterval, connectInterval);
            }
        }

        #region Constructors

        public CameraSDK(string camModel = null) : base(camModel) { }

        protected CameraSDK(BSeriesBaseCamera value) : base(value) { }

        public CameraSDK(ConString connectionString) : base(connectionString) { }

        /// <summary>
        /// The device type from discovery is adjusted before the model is derived: two specific
        /// types are replaced with their counterparts, and any value of 1024 or above is treated as
        /// B900.
        /// </summary>
        public CameraSDK(DeviceInfo camInfo, uint channel) : base (camInfo, channel)
        {
            BSeriesDeviceInfo info = camInfo as BSeriesDeviceInfo;
            if (info != null && info.DeviceType != null)
            {
                DVS_MACHINE_TYPE type = info.DeviceType.Value;
                if (info.DeviceType.Value == DVS_MACHINE_TYPE.MACHINE_IP_PHOTO) type = DVS_MACHINE_TYPE.MACHINE_KZ_SERIALS;
                else if (info.DeviceType.Value == DVS_MACHINE_TYPE.MACHINE_KZ_D100_1200) type = DVS_MACHINE_TYPE.MACHINE_D100_1200_CO;
                else if ((int)info.DeviceType.Value >= 1024) type = DVS_MACHINE_TYPE.MACHINE_KZ_B900; //до B900 интервал значений типа резервированный

                _camModel = CalculateCamModel(type);
                // The derived model is also copied into the network settings so that they match
                // the camera.
                networkSettings.CameraModel = _camModel;
            }
        }

        public CameraSDK(ConString connectionString, uint channelNum, DVS_MACHINE_TYPE deviceType,
            Peldatro.Camera.CameraNetworkSettings networkSettings, int deviceID)
            : base(connectionString, channelNum, deviceType, networkSettings, deviceID)
        { }

        /// <summary>
        /// Used when the camera is deserialized; all state is restored by the base class.
        /// </summary>
        public CameraSDK(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }
}
