/*
 * Drives one channel of a network video recorder through the recorder's HTTP JSON interface and an
 * RTSP stream, as a BaseCamera implementation. Recorder-wide data (network settings, model,
 * firmware, channel count, authentication state, connection status and configuration) lives in a
 * CommonDeviceComponent obtained lazily from NVRProvider.RegisterChannel, so most properties read
 * from it and write both to it and to the base class. Connect logs in through /auth/login only
 * while that component is not yet CONNECTED; GetVideoStream then opens an RTSPSource on the
 * current profile URI, and when that source stops on its own a background thread closes and
 * reopens it. Every HTTP call goes through GetResponse, which answers 401 challenges, keeps a
 * session cookie and logs in again once when the recorder replies with an HTML page;
 * GetResponseJSON also requires a success Code. Transport and profile choices are saved with
 * BinaryFormatter and read back through a binder that admits only two types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Peldatro.CameraStream;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Globalization;
using System.Data;
using System.IO;
using System.Net;
using System.Threading;
using Peldatro.WebSourceView;
using Peldatro.ApplicationEnviroment;
using Peldatro.RecordFileStream;
using log4net;
using Peldatro.Camera;
using Peldatro.MotionDetection;
using System.Xml.Linq;
using System.Net.Sockets;
using Peldatro.Player;
using Peldatro.NVR;
using System.Web.Script.Serialization;

namespace Peldatro.BDRSeries
{
    /// <summary>
    /// Класс видеорегистратора BWNVR.
    /// </summary>
    [Serializable()]
    public class Device : BaseCamera, IAMNVR
    {
        /// <summary>
        /// Excluded from serialization, so after deserialization it is null until
        /// RestoreVideoOptions rebuilds it; StreamInfo, GetVideoStream, ConfigureVideo and
        /// GetVideoConfig all depend on it.
        /// </summary>
        [NonSerialized()]
        private BDRSeriesVideoOptions videoOptions = new BDRSeriesVideoOptions();

        /// <summary>
        /// Runs after binary deserialization, when non-serialized fields still hold their defaults.
        /// Both objects are recreated here because Connect calls awaitReconnectEvent.Set and the
        /// stream code reads videoOptions; without this step those calls would meet null
        /// references. Saved video options are not restored here; they come back through
        /// ReadCameraTypeParameters.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void RestoreVideoOptions(System.Runtime.Serialization.StreamingContext context)
        {
            videoOptions = new BDRSeriesVideoOptions();
            awaitReconnectEvent = new ManualResetEventSlim(false);
        }

        private CommonDeviceComponent _commonDeviceComponent;
        /// <summary>
        /// Lazy accessor: the first read registers this channel with NVRProvider and keeps the
        /// returned component. The component is tied to the address: the conString setter drops it
        /// when IP or port changes, and the next read registers again. The setter is used by Clone
        /// to make the copy register on its own; callers still test the getter for null because the
        /// registration result is not checked here.
        /// </summary>
        private CommonDeviceComponent commonDeviceComponent
        {
            get
            {
                if (_commonDeviceComponent == null)
                {
                    _commonDeviceComponent = NVRProvider.RegisterChannel(this);
                }

                return _commonDeviceComponent;
            }
            set
            {
                _commonDeviceComponent = value;
            }
        }

        /// <summary>
        /// Параметры, устройства, сохраняемых при сохранении конфигурации в проекте.
        /// </summary>
        [NonSerialized()]
        public DeviceTypeSpecificStoredParameters cameraTypeSpecificParameters;

        /// <summary>
        /// Guards the lazy creation of device-type parameters and every read-modify-write of the
        /// shared component's fields, and serializes most HTTP requests this instance makes.
        /// Monitor locks are re-entrant, so nested calls such as GetSysConfig into FillCamInfo on
        /// the same thread do not block.
        /// </summary>
        private object syncObject = new object();

        private static readonly ILog log = LogManager.GetLogger(typeof(Device));

        /// <summary>
        /// Конструктор класса <see cref="Device"/>.
        /// </summary>
        public Device()
            : base()
        {
            // Every constructor chains here, so the type tag is set before the other constructors
            // copy it into NetworkSettings.CameraSeries.
            _type = CamType.BDRSeries;
        }

        /// <summary>
        /// Builds a channel from known network settings. The MAC address doubles as the camera ID
        /// here, while the search-result constructor uses the serial number instead. The conString
        /// is assigned first, and only then do the DeviceName and NetworkSettings setters touch the
        /// component.
        /// </summary>
        public Device(ConString conString, uint channelNum, CameraNetworkSettings networkSettings)
            : this()
        {
            this.conString = conString;

            _macAddress = networkSettings.MACAddress;
            _CamID = _macAddress;
            _camModel = networkSettings.CameraModel;
            DeviceName = networkSettings.CameraName;

            this.channelNum = channelNum;
            // The setter hands the settings to the component, and the next line writes
            // CameraSeries on whatever object the getter now returns, which is the component's
            // settings object rather than necessarily the networkSettings argument.
            NetworkSettings = networkSettings;
            NetworkSettings.CameraSeries = _type;
        }

        /// <summary>
        /// Builds a channel from a discovery result. The data and web ports are narrowed to ushort,
        /// the serial number becomes the camera ID, and ChannelCount becomes the channel number of
        /// this instance.
        /// </summary>
        public Device(NVRSearchInfo searchInfo)
            : this()
        {
            conString = new ConString()
            {
                ip = searchInfo.IPAddress,
                port = (ushort)searchInfo.DataPort,
                HttpPort = (ushort)searchInfo.WebPort
            };

            _macAddress = searchInfo.MacAddress;
            _camModel = searchInfo.Model;
            _CamID = searchInfo.SerialNumber;

            deviceName = searchInfo.Name;
            channelNum = (uint)searchInfo.ChannelCount;

            NetworkSettings.CameraModel = _camModel;
            NetworkSettings.Mask = searchInfo.Netmask;
            // A clone is stored so later edits to this instance's conString do not change the
            // object held in the network settings.
            NetworkSettings.conString = (ConString)conString.Clone();
            NetworkSettings.MACAddress = _macAddress;
            NetworkSettings.CameraName = deviceName;
            NetworkSettings.Mask = searchInfo.Netmask;
            NetworkSettings.Gateway = searchInfo.Gateway;
        }

        /// <summary>
        /// Set by StartAudio and cleared by StopAudio; NewFrameReceived drops audio frames while it
        /// is false, so the stream itself never changes.
        /// </summary>
        [NonSerialized()]
        internal bool isAudioEnabled;
        [NonSerialized()]
        internal bool isTalkEnabled;

        /// <summary>
        /// Потоковый источник (<see cref="RTSPSource"/>) с камеры.
        /// </summary>
        [NonSerialized()]
        public RTSPSource streamSource;

        /// <summary>
        /// One-shot flag for ChannelName: only the first failure in a run of failures is published,
        /// and a successful lookup clears it so the next failure is reported again.
        /// </summary>
        private bool isChannelNameReceptionExceptionPublished;

        /// <summary>
        /// True only while CloseVideoStream is tearing the source down, so the RECEIVE_STOPPED that
        /// this teardown causes does not start the reopen thread.
        /// </summary>
        [NonSerialized()]
        private bool isSourceDisconnected;

        /// <summary>
        /// Уровень авторизации пользователя.
        /// </summary>
        public override UserSecurityLevelType SecurityLevel
        {
            get
            {
                // Queried lazily; Connect resets the level to UNDEFINED so it is re-read after a
                // new login. When GetUserSecurityLevel itself returns UNDEFINED, every later read
                // queries the recorder again.
                if (securityLevel == UserSecurityLevelType.UNDEFINED)
                {
                    securityLevel = GetUserSecurityLevel();
                }

                return securityLevel;
            }
        }

        /// <summary>
        /// Параметры видеопотока.
        /// </summary>
        public override StreamInfo StreamInfo
        {
            // Lives inside videoOptions; CloseVideoStream resets its fields, and GetVideoPlayer
            // waits for them to be filled again.
            get { return videoOptions.StreamInfo; }
        }

        private DeviceTypeParameters deviceTypeParameters
        {
            get
            {
                DeviceTypeParameters result = null;

                // Creation happens under syncObject so two threads cannot each build a
                // DeviceTypeParameters for the same component. The object is stored on the
                // component, so other instances sharing it see the same one; the "as" cast yields
                // null if the component holds parameters of another type.
                lock (syncObject)
                {
                    if (commonDeviceComponent != null)
                    {
                        if (commonDeviceComponent.DeviceTypeParameters == null)
                        {
                            commonDeviceComponent.DeviceTypeParameters = new DeviceTypeParameters(this);
                        }

                        result = commonDeviceComponent.DeviceTypeParameters as DeviceTypeParameters;
                    }
                }

                return result;
            }
        }

        private DeviceConfiguration deviceConfiguration
        {
            get
            {
                // Null whenever there is no component or no parameters, so callers such as
                // ConnectedChannels test it before use.
                if (deviceTypeParameters == null)
                {
                    return null;
                }
                else
                {
                    return deviceTypeParameters.DeviceConfiguration;
                }
            }
        }

        /// <summary>
        /// Пременяется ли аудио.
        /// </summary>
        public override bool IsAudioEnabled
        {
            get { return isAudioEnabled; }
        }

        /// <summary>
        /// Применяется ли возможность передачи звука с ПК на камеру.
        /// </summary>
        public override bool IsTalkEnabled
        {
            get { return isTalkEnabled; }
        }

        /// <summary>
        /// Поддерживает ли камера возможность передачи звука с ПК на камеру.
        /// </summary>
        public override bool IsOutAudioSupported
        {
            get { return false; }
        }

        public List<ChannelInfo> ConnectedChannels
        {
            get
            {
                // While connected, every read calls Refresh with a ten-second span before
                // returning the list; when not connected the last list held by the configuration
                // is returned unchanged. Null means no configuration is available.
                lock (syncObject)
                {
                    if (deviceConfiguration != null)
                    {
                        if (_status == ConStatus.CONNECTED)
                        {
                            deviceConfiguration.Refresh(TimeSpan.FromSeconds(10));
                        }
                        return deviceConfiguration.ConnectedChannels;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Параметры подключения к устройству (IP-адрес, порт, имя пользователя и пароль).
        /// </summary>
        public override ConString conString
        {
            get
            {
                return base.conString;
            }
            set
            {
                // Only an IP or port change drops the component and unregisters the channel; a
                // login or password change keeps it, and Connect passes the new credentials to
                // commonDeviceComponent.Reset instead.
                if (value != _conString)
                {
                    if (_commonDeviceComponent != null)
                    {
                        if (_conString.ip != value.ip || _conString.port != value.port)
                        {
                            NVRProvider.UnregisterChannel(this);
                            _commonDeviceComponent = null;
                        }
                    }

                    base.conString = value;
                }
            }
        }

        /// <summary>
        /// Модель камеры.
        /// </summary>
        public override string CamModel
        {
            // Read from the shared component, so every channel of the same recorder reports one
            // model; without a component the getter returns an empty string. The setter writes to
            // the component under syncObject and always to the base class as well. DeviceName,
            // MacAddress, ChannelNum, FirmwareVersion and WebServerVersion below follow the same
            // pattern.
            get
            {
                if (commonDeviceComponent == null)
                {
                    return "";
                }

                return commonDeviceComponent.NetworkSettings.CameraModel;
            }
            set
            {
                lock (syncObject)
                {
                    if (commonDeviceComponent != null)
                    {
                        if (commonDeviceComponent.NetworkSettings.CameraModel != value)
                        {
                            commonDeviceComponent.NetworkSettings.CameraModel = value;
                        }
                    }
                }

                base.CamModel = value;
            }
        }

        /// <summary>
        /// Имя устройства.
        /// </summary>
        public override string DeviceName
        {
            get
            {
                if (commonDeviceComponent == null)
                {
                    return "";
                }

                return commonDeviceComponent.NetworkSettings.CameraName;
            }
            set
            {
                lock (syncObject)
                {
                    if (commonDeviceComponent != null)
                    {
                        if (commonDeviceComponent.NetworkSettings.CameraName != value)
                        {
                            commonDeviceComponent.NetworkSettings.CameraName = value;
                        }
                    }
                }

                base.DeviceName = value;
            }
        }

        /// <summary>
        /// Имя канала камеры.
        /// </summary>
        public override string ChannelName
        {
            get
            {
                ChannelInfo cInfo = null;

                // The channel whose SequenceNumber equals conString.channel supplies the name;
                // when none matches, or the lookup throws, the base class name is returned
                // instead. Errors are published at most once per failure run and never thrown to
                // the caller.
                try
                {
                    if (ConnectedChannels != null)
                    {
                        cInfo = ConnectedChannels.Find((ChannelInfo c) => { return c.SequenceNumber == conString.channel; });
                    }
                    isChannelNameReceptionExceptionPublished = false;
                }
                catch (Exception ex)
                {
                    if (!isChannelNameReceptionExceptionPublished)
                    {
                        ExceptionManager.Publish(new CameraParamsReceptionException(conString, "ChannelName", ex));
                        isChannelNameReceptionExceptionPublished = true;
                    }
                }

                if (cInfo == null)
                {
                    return base.ChannelName;
                }
                else
                {
                    return cInfo.ChannelName;
                }
            }
            set
            {
                base.ChannelName = value;
            }
        }

        /// <summary>
        /// Список профилей, доступных на камере.
        /// </summary>
        public override List<ProfileInfo> AvailableProfiles
        {
            get
            {
                // Built on first read from the channel number; assigning null forces a rebuild,
                // which GetCopyForChannel uses after changing the channel.
                if (availableProfiles == null)
                    availableProfiles = GetAvaliableProfiles();

                return availableProfiles;
            }
            set
            {
                availableProfiles = value;
            }
        }

        private List<ProfileInfo> availableProfiles;
        private ProfileInfo currentProfile;

        /// <summary>
        /// Текущий профиль камеры.
        /// </summary>
        public override ProfileInfo CurrentProfile
        {
            get
            {
                // Resolution order: the profile whose Uri equals the stored currentProfileUri,
                // otherwise the first available profile, which is the main stream. For channel 3
                // with a stored "CH03D" the dual-stream profile is chosen; with nothing stored
                // "CH03M" is used. Assigning null lets the next read choose again.
                if (currentProfile == null && AvailableProfiles != null && AvailableProfiles.Count > 0)
                {
                    if (cameraTypeSpecificParameters != null && !string.IsNullOrEmpty(cameraTypeSpecificParameters.currentProfileUri))
                    {
                        currentProfile = AvailableProfiles.Find((ProfileInfo pf) => { return pf.Uri == cameraTypeSpecificParameters.currentProfileUri; });
                    }

                    currentProfile = currentProfile ?? AvailableProfiles[0];
                }

                return currentProfile;
            }
            set
            {
                currentProfile = value;
            }
        }

        public override CameraNetworkSettings NetworkSettings
        {
            get
            {
                if (commonDeviceComponent == null)
                {
                    return null;
                }

                return commonDeviceComponent.NetworkSettings;
            }
            set
            {
                lock (syncObject)
                {
                    if (commonDeviceComponent != null)
                    {
                        // A different settings object is wrapped in a new NVRNetworkSettings
                        // before it is stored in the component; the base class receives the value
                        // as passed.
                        if (commonDeviceComponent.NetworkSettings != value)
                        {
                            commonDeviceComponent.NetworkSettings = new NVRNetworkSettings(value);
                        }
                    }
                }

                base.NetworkSettings = value;
            }
        }

        /// <summary>
        /// MAC-адрес устройства.
        /// </summary>
        public override byte[] MacAddress
        {
            get
            {
                if (commonDeviceComponent == null)
                {
                    return null;
                }

                return commonDeviceComponent.NetworkSettings.MACAddress;
            }
            set
            {
                lock (syncObject)
                {
                    if (commonDeviceComponent != null)
                    {
                        // byte[] has no value equality, so this compares references: a new array
                        // with the same bytes is still stored.
                        if (commonDeviceComponent.NetworkSettings.MACAddress != value)
                        {
                            commonDeviceComponent.NetworkSettings.MACAddress = value;
                        }
                    }
                }

                base.MacAddress = value;
            }
        }

        /// <summary>
        /// Версия прошивки.
        /// </summary>
        public override FirmwareVersion FirmwareVersion
        {
            get
            {
                if (commonDeviceComponent == null)
                {
                    return null;
                }

                return commonDeviceComponent.FirmwareVersion;
            }
            set
            {
                lock (syncObject)
                {
                    if (commonDeviceComponent != null)
                    {
                        // The version string is also copied into SysOptions.SysVer so GetSysConfig
                        // reports it; when a component exists, value must not be null because
                        // value.String is read.
                        commonDeviceComponent.FirmwareVersion = value;
                        commonDeviceComponent.SysOptions.SysVer = value.String;
                    }
                }

                base.FirmwareVersion = value;
            }
        }

        /// <summary>
        /// Версия вебсервера.
        /// </summary>
        public override FirmwareVersion WebServerVersion
        {
            get
            {
                if (commonDeviceComponent == null)
                {
                    return null;
                }

                return commonDeviceComponent.WebServerVersion;
            }
            set
            {
                lock (syncObject)
                {
                    if (commonDeviceComponent != null)
                    {
                        commonDeviceComponent.WebServerVersion = value;
                    }
                }

                base.WebServerVersion = value;
            }
        }

        /// <summary>
        /// Количество каналов.
        /// </summary>
        public override UInt32 ChannelNum
        {
            get
            {
                if (commonDeviceComponent == null)
                {
                    // Zero means no component is available, not a recorder without channels.
                    return 0;
                }

                return commonDeviceComponent.ChannelNum;
            }
            set
            {
                lock (syncObject)
                {
                    if (commonDeviceComponent != null)
                    {
                        if (commonDeviceComponent.ChannelNum != value)
                        {
                            commonDeviceComponent.ChannelNum = value;
                        }
                    }
                }

                base.ChannelNum = value;
            }
        }

        /// <summary>
        /// Получает значение, поддерживается ли на камере механизм PTZ.
        /// </summary>
        public override bool isPanSupported
        {
            // Pan, tilt, zoom, focus, brush, lamp, first-series motion detection, sensors and EPTZ
            // all report false, and ptzCtrl returns null, so callers offer none of these controls
            // for this device type.
            get { return false; }
        }

        /// <summary>
        /// Получает значение, поддерживается ли на камере механизм TILT.
        /// </summary>
        public override bool isTiltSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Получает значение, поддерживается ли на камере механизм ZOOM.
        /// </summary>
        public override bool isZoomSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Получает значение, поддерживается ли на камере механизм FOCUS.
        /// </summary>
        public override bool isFocusSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Получает значение, поддерживается ли на камере механизм brush.
        /// </summary>
        public override bool isBrushSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Получает значение, поддерживается ли на камере механизм lamp.
        /// </summary>
        public override bool isLampSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Получает значение, поддерживается ли на камере механизм детектирования движения с помощью алгоритмов первых серий.
        /// </summary>
        public override bool IsMotionDetectorSupport
        {
            get { return false; }
        }

        /// <summary>
        /// Получает значение, поддерживается ли на камере механизм управления внешними датчиками.
        /// </summary>
        public override bool IsSensorSupport
        {
            get { return false; }
        }

        /// <summary>
        /// Получает значение, поддерживается ли на камере EPTZ механизм.
        /// </summary>
        public override bool isEPTZSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Команда управления PTZ-механизмом камеры.
        /// </summary>
        public override IAMPTZ ptzCtrl
        {
            get { return null; }
        }

        /// <summary>
        /// Производит попытку подключения к устройству с заданными параметрами.
        /// </summary>
        /// <param name="conString">Параметры подключения к устройству.</param>
        /// <returns>Код ошибки.</returns>
        public override HHERR_CODE Connect(ConString conString)
        {
            // A second call while a connection is in progress only sets the reconnect flag and
            // fails at once; an already connected instance returns success without logging in
            // again. Neither early return reaches the reconnect event set at the end.
            if (_status == ConStatus.CONNECTION_IN_PROGRESS)
            {
                _needConnectFl = true;
                return HHERR_CODE.HHERR_FAILURE;
            }

            if (_status == ConStatus.CONNECTED)
            {
                return HHERR_CODE.HHERR_SUCCESS;
            }

            // Cleared so SecurityLevel asks the recorder again under the credentials used for this
            // connection.
            securityLevel = UserSecurityLevelType.UNDEFINED;

            // Goes through the overridden setter: if the IP or port differs from the previous
            // value the channel is unregistered, and the next access to commonDeviceComponent
            // registers it under the new address.
            this.conString = (ConString)conString.Clone();

            HHERR_CODE result = base.Connect(conString);

            this.status = ConStatus.CONNECTING;

            if (result == HHERR_CODE.HHERR_SUCCESS)
            {
                try
                {
                    lock (syncObject)
                    {
                        if (commonDeviceComponent == null)
                        {
                            result = HHERR_CODE.HHERR_FAILURE;
                        }
                        else
                        {
                            if (commonDeviceComponent.NetworkSettings.conString != null)
                            {
                                // When the credentials differ from those the shared component
                                // holds, the component is reset to the new ones before any request
                                // is made.
                                if (commonDeviceComponent.NetworkSettings.conString.login != this.conString.login ||
                                    commonDeviceComponent.NetworkSettings.conString.password != this.conString.password)
                                {
                                    commonDeviceComponent.Reset(this.conString);
                                }
                            }

                            // Only the first channel to connect on a component performs the login;
                            // later channels find it CONNECTED and just copy the shared values
                            // below. The login reply supplies VERSION, MODEL and CH: for example
                            // MODEL "X" gives the device name "NVR-X", and CH "16" gives
                            // ChannelNum 16. A non-numeric CH makes Convert throw, which ends in
                            // CONNECTION_ERROR and a CameraConnectionException.
                            if (commonDeviceComponent.ConnectionStatus != ConStatus.CONNECTED)
                            {
                                Dictionary<String, String> bodyLines = GetResponseJSON("/auth/login");

                                string key;
                                key = "VERSION";
                                if (bodyLines.ContainsKey(key))
                                {
                                    WebServerVersion = new FirmwareVersion(bodyLines[key]);
                                }

                                key = "MODEL";
                                if (bodyLines.ContainsKey(key))
                                {
                                    CamModel = bodyLines[key];
                                    this.DeviceName = String.Format("NVR-{0}", CamModel);
                                }

                                key = "CH";
                                if (bodyLines.ContainsKey(key))
                                {
                                    ChannelNum = Convert.ToUInt32(bodyLines[key]);
                                }

                                commonDeviceComponent.ConnectionStatus = ConStatus.CONNECTED;
                            }
                        }
                    }

                    if (result == HHERR_CODE.HHERR_SUCCESS)
                    {
                        // The shared values are copied into this instance through its own setters,
                        // which also write them to the base class.
                        this.status = commonDeviceComponent.ConnectionStatus;
                        CamModel = commonDeviceComponent.NetworkSettings.CameraModel;
                        ChannelNum = commonDeviceComponent.ChannelNum;
                        WebServerVersion = commonDeviceComponent.WebServerVersion;

                        videoOptions.RtspPort = deviceConfiguration.RtspPort;

                        if (cameraTypeSpecificParameters != null)
                        {
                            // The stored transport protocol is restored into videoOptions, where
                            // GetVideoStream and the player read it.
                            videoOptions.TransportProtocolType = cameraTypeSpecificParameters.transportProtocolType;
                            CurrentProfile = AvailableProfiles.Find((ProfileInfo p) => { return p.Name == cameraTypeSpecificParameters.currentProfileUri; });
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    this.status = ConStatus.CONNECTION_ERROR;
                    throw new CameraConnectionException(conString.ip, conString.login, ex);
                }
            }

            // Reached on success and on a failure code alike, though not after an exception: the
            // reboot flag is cleared and the reconnect event is signalled.
            NeedReboot = false;
            awaitReconnectEvent.Set();

            return result;
        }

        /// <summary>
        /// Меняет параметры подключения к устройству в коне объекта и в коне видеорегистратора.
        /// </summary>
        /// <param name="conString">Параметры подключения к устройству.</param>
        public void ResetDeviceConString(ConString conString)
        {
            // Gives the shared component new credentials for every channel using it; a
            // CONNECTION_ERROR status is moved back to NOT_CONNECTED, while other states stay as
            // they are.
            lock (syncObject)
            {
                if (commonDeviceComponent != null)
                {
                    commonDeviceComponent.Reset(conString);
                }

                if (status == ConStatus.CONNECTION_ERROR)
                {
                    status = ConStatus.NOT_CONNECTED;
                }
            }
        }

        /// <summary>
        /// Возвращает модель устройства.
        /// </summary>
        /// <param name="conString">Параметры подключения к устройству.</param>
        /// <returns>Модель устройства.</returns>
        public string GetDeviceModel(ConString conString)
        {
            try
            {
                // A connected instance is disconnected first so Connect really logs in again
                // instead of returning early. Any exception is swallowed and gives an empty
                // string; a failure code without an exception still returns whatever CamModel
                // holds.
                if (this.status == ConStatus.CONNECTED)
                {
                    Disconnect();
                }

                Connect(conString);

                return CamModel;
            }
            catch
            { }

            return "";
        }

        /// <summary>
        /// Получает информацию о камере (версию и модель прошивки, MAC-адрес).
        /// </summary>
        public override HHERR_CODE FillCamInfo()
        {
            try
            {
                lock (syncObject)
                {
                    // Fetched once per component: infoFilled is set only after all keys are
                    // applied, so a failed request leaves it false and the next call retries. SW
                    // becomes the firmware version, MAC is a hex string converted to bytes, and
                    // MODEL updates the model. A missing component surfaces as an exception
                    // wrapped in CameraParamsReceptionException.
                    if (commonDeviceComponent.NetworkSettings.infoFilled == false)
                    {
                        Dictionary<String, String> bodyLines = GetResponseJSON("/information/sys_info_get");

                        string key;
                        key = "SW";
                        if (bodyLines.ContainsKey(key))
                        {
                            FirmwareVersion = new FirmwareVersion(bodyLines[key]);
                        }

                        key = "MAC";
                        if (bodyLines.ContainsKey(key))
                        {
                            MacAddress = ToolsClass.HexRepresentation2Byte(bodyLines[key]);
                        }

                        key = "MODEL";
                        if (bodyLines.ContainsKey(key))
                        {
                            CamModel = bodyLines[key];
                        }

                        commonDeviceComponent.NetworkSettings.infoFilled = true;
                    }
                }

                return HHERR_CODE.HHERR_SUCCESS;
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(_conString, "CamInfo", ex);
            }
        }

        /// <summary>
        /// Вызывает окно конфигурации видеопотока регистратора.
        /// </summary>
        /// <param name="parent">Хэндл родительского окна.</param>
        /// <returns>Результат завершения действия, performed in dialog window.</returns>
        public override DialogResult ConfigureVideo(IntPtr parent)
        {
            DialogResult result = DialogResult.No;

            // The form receives the live videoOptions object, so changes made in the dialog act on
            // this instance directly.
            using (VideoSetForm videoconfigform = new VideoSetForm(videoOptions, this))
            {
                videoconfigform.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                result = videoconfigform.ShowDialog(System.Windows.Forms.Control.FromHandle(parent));
            }

            return result;
        }

        /// <summary>
        /// Submits request for receive video stream from camera.
        /// </summary>
        public override HHERR_CODE GetVideoStream()
        {
            HHERR_CODE result = HHERR_CODE.HHERR_SUCCESS;

            // Waits up to ten seconds for the stream lock. If the wait times out the body still
            // runs, and the finally releases only a lock that was actually taken; CloseVideoStream
            // uses the same pattern.
            bool gotVideoStreamLockObject = Monitor.TryEnter(videoStreamLockObject, 10000);

            try
            {
                try
                {
                    if (this.status == ConStatus.CAMERA_STREAM_ERROR)
                    {
                        this.status = ConStatus.CONNECTED; // allow forced states swap for continuity of processing
                    }

                    // An existing source means the stream is already running, so the call succeeds
                    // without doing anything.
                    if (streamSource != null)
                    {
                        return result;
                    }

                    // A new source is never started with UDP here: UDP is replaced by the default
                    // transport before the source is built.
                    if (videoOptions.TransportProtocolType == NET_PROTOCOL_TYPE.UDP)
                    {
                        videoOptions.TransportProtocolType = videoOptions.DefaultTransportProtocolType;
                    }

                    // The URI is the current profile's, for example "CH01M", and the shared
                    // StreamInfo goes to the source. The video format is checked right after
                    // construction, before Start, and UNKNOWN aborts through the catch below.
                    streamSource = new RTSPSource(CurrentProfile.Uri, this._conString, this.StreamInfo);

                    if (StreamInfo.VideoFormat == StreamFormat.UNKNOWN)
                    {
                        throw new UnknownStreamVideoFormatException(this._conString);
                    }

                    // Both handlers are attached before Start so the first frames and state
                    // changes reach this instance; the stream timer starts just before the source
                    // does.
                    streamSource.NewFrame += new CameraEventHandler(NewFrameReceived);
                    streamSource.CameraStreamStateChanged += new CameraStreamStateChangedHandler(streamSource_CameraStreamStateChanged);

                    videoOptions.StreamInfo.InitTimer();
                    streamSource.Start();
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    // On any failure the partly built source is disposed and the field cleared,
                    // because the early return above would otherwise treat a dead source as a
                    // running stream. Dispose errors are ignored, and the original error is
                    // rethrown wrapped.
                    this.status = ConStatus.CAMERA_STREAM_ERROR;
                    if (streamSource != null)
                    {
                        try
                        {
                            streamSource.Dispose();
                        }
                        catch { }
                        finally
                        {
                            streamSource = null;
                        }
                    }
                    throw new CameraStreamReceivingException(this.conString, e);
                }
            }
            finally
            {
                if (gotVideoStreamLockObject) Monitor.Exit(videoStreamLockObject);
            }

            return result;
        }

        /// <summary>
        /// Instanciates player which displays video from camera.
        /// </summary>
        /// <returns>Player instance.</returns>
        public override IAMPlayer GetVideoPlayer()
        {
            // Connects on demand; a failed connection throws instead of returning null.
            if (_status != ConStatus.CONNECTED && this.Connect() != HHERR_CODE.HHERR_SUCCESS)
            {
                throw new NotConnectedCameraUsedException();
            }

            IAMPlayer result = null;

            try
            {
                DateTime startUpDT = DateTime.Now;

                const Double timeOut = 10;

                // Polls every 100 ms for at most about ten seconds until the first frame has
                // arrived and a width is known. The checks after the loop tell the two timeouts
                // apart: still waiting for the first frame, or a frame without a resolution.
                while (this.VideoStreamState == StreamState.RECEIVE_WAIT_FIRST_FRAME || StreamInfo.Resolution.Width == 0)
                {
                    Thread.Sleep(100);

                    TimeSpan ts = DateTime.Now - startUpDT;

                    if (ts.TotalSeconds > timeOut)
                    {
                        break;
                    }
                }

                if (this.VideoStreamState == StreamState.RECEIVE_WAIT_FIRST_FRAME)
                {
                    throw new UnknownStreamParamException(this._conString);
                }

                if (StreamInfo.Resolution.Width == 0)
                {
                    throw new UnknownStreamVideoResolutionException(this._conString);
                }

                // Audio is enabled in the player when either listening or talking is on, and
                // cropping follows the special image-crop setting.
                result = new GroundPlayer(this._conString,
                    this.StreamInfo,
                    null,
                    videoOptions,
                    IsAudioOn || IsTalkOn,
                    SpecialParams.IsImageCropEnabled == ImageCrop.ENABLED,
                    false);
            }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
                throw new VideoPlayerInitException(this._conString, ex);
            }

            return result;
        }

        /// <summary>
        /// Проверяет валидность параметров авторизации (логина и пароля).
        /// </summary>
        /// <param name="conStr">Параметры подключения к камере для проверки.</param>
        /// <returns><value>true</value> - проверка успешно пройдена, <value>false</value> - проверка не пройдена.</returns>
        public override bool AuthorizationParamValidate(ConString conStr)
        {
            // An empty login or password is rejected without any request.
            if (conStr.login == "" || conStr.password == "")
            {
                return false;
            }

            // The candidate credentials replace the current ones for the test, and the saved clone
            // is written back on every rejecting path, so only a 200 reply leaves the new
            // credentials in place.
            object _oldConString = conString.Clone();
            conString = conStr;

            try
            {
                // Clearing the shared auth parameters forces a fresh challenge under the candidate
                // credentials; this affects every channel sharing the component.
                commonDeviceComponent.AuthParams = null;

                CameraResponse response = GetResponse("/auth/login");

                if (response.ResponseCode == HttpStatusCode.OK)
                {
                    return true;
                }

                conString = (ConString)_oldConString;
                return false;
            }
            catch (Exception ex)
            {
                Exception e = ex;
                while (e != null)
                {
                    if (e is CameraUnauthorizedResponseException)
                    {
                        conString = (ConString)_oldConString;
                        return false;
                    }
                    e = e.InnerException;
                    conString = (ConString)_oldConString;
                    return false;
                }
                throw;
            }
        }

        /// <summary>
        /// Запускает получение аудиопотока.
        /// </summary>
        /// <returns>0 - выполнено успешно.</returns>
        public override int StartAudio()
        {
            // Only the local flag changes; the RTSP stream keeps delivering audio, and
            // NewFrameReceived decides whether to pass it on.
            isAudioEnabled = true;
            return 0;
        }

        /// <summary>
        /// Останавливает получение аудиопотока.
        /// </summary>
        /// <returns>0 - выполнено успешно.</returns>
        public override int StopAudio()
        {
            isAudioEnabled = false;
            return 0;
        }

        /// <summary>
        /// Gets network configuration options.
        /// </summary>
        /// <returns>Network configuration options.</returns>
        public override IAMNetworkOptions GetNetworkConfig()
        {
            try
            {
                lock (syncObject)
                {
                    // Network data is fetched once per component. Keys are matched exactly as the
                    // recorder sends them, including "GATWAY". networkFilled is set before the
                    // DHCP query, so if /network/dhcpchk fails the DHCP state is not re-queried on
                    // later calls.
                    if (commonDeviceComponent.NetworkSettings.networkFilled == false)
                    {
                        Dictionary<String, String> bodyLines = GetResponseJSON("/network/network_info_get");

                        string key;
                        key = "NETMASK";
                        if (bodyLines.ContainsKey(key))
                        {
                            commonDeviceComponent.NetworkSettings.Mask = bodyLines[key];
                        }

                        key = "GATWAY";
                        if (bodyLines.ContainsKey(key))
                        {
                            commonDeviceComponent.NetworkSettings.Gateway = bodyLines[key];
                        }

                        key = "PDNS";
                        if (bodyLines.ContainsKey(key))
                        {
                            commonDeviceComponent.NetworkSettings.DNS = bodyLines[key];
                        }

                        key = "SDNS";
                        if (bodyLines.ContainsKey(key))
                        {
                            commonDeviceComponent.NetworkSettings.DNS2 = bodyLines[key];
                        }

                        commonDeviceComponent.NetworkSettings.networkFilled = true;

                        bodyLines = GetResponseJSON("/network/dhcpchk");

                        key = "DHCP";
                        if (bodyLines.ContainsKey(key))
                        {
                            // DHCP counts as on only when the value equals "enable", ignoring
                            // case; any other text means off.
                            commonDeviceComponent.NetworkSettings.IsDHCPOn = bodyLines[key].ToLower() == "enable";
                        }
                    }

                    // IP and address fields come from the shared network settings, DDNS and web
                    // port from the device configuration; DataPort is always null for this device
                    // type.
                    return new NetworkOptions()
                    {
                        MAC = MacAddress,
                        IP = commonDeviceComponent.NetworkSettings.conString.ip,
                        Subnet = commonDeviceComponent.NetworkSettings.Mask,
                        Gateway = commonDeviceComponent.NetworkSettings.Gateway,
                        DNS = commonDeviceComponent.NetworkSettings.DNS,
                        DNS2 = commonDeviceComponent.NetworkSettings.DNS2,
                        DHCPOn = commonDeviceComponent.NetworkSettings.IsDHCPOn,
                        DDNSOn = deviceConfiguration.IsDDNSUsed,
                        DDNSDataPort = deviceConfiguration.DDNSPort,
                        DDNSDomainName = deviceConfiguration.DDNSHostName,
                        DDNSRegname = deviceConfiguration.DDNSUserName,
                        DDNSPass = deviceConfiguration.DDNSPassword,
                        WebPort = deviceConfiguration.HttpPort,
                        DataPort = null
                    };
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(this._conString, "NetworkParams", ex);
            }
        }

        /// <summary>
        /// Gets system configuration options.
        /// </summary>
        /// <returns>System configuration options.</returns>
        public override IAMSysOptions GetSysConfig()
        {
            try
            {
                lock (syncObject)
                {
                    // FillCamInfo takes syncObject again on the same thread, which re-entrant
                    // Monitor locks allow. The component's SysOptions object itself is returned,
                    // so callers see the same instance as every other channel of the recorder.
                    if (commonDeviceComponent.NetworkSettings.infoFilled == false)
                    {
                        FillCamInfo();
                    }

                    return commonDeviceComponent.SysOptions;
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(this._conString, "SysConfig", ex);
            }
        }

        /// <summary>
        /// Sets current date and time for the camera.
        /// </summary>
        /// <param name="dt">The given date and time.</param>
        /// <returns>HHERR_CODE.HHERR_SUCCESS if succeeded.</returns>
        public override HHERR_CODE SetDateTime(DateTime dt)
        {
            HHERR_CODE result = HHERR_CODE.HHERR_SUCCESS;

            try
            {
                lock (syncObject)
                {
                    // The time is sent as year/month/day hours:minutes:seconds with a four-digit
                    // year and 24-hour clock. Nothing from the reply is read beyond the Code check
                    // inside GetResponseJSON, so success means only that the recorder answered
                    // success.
                    Dictionary<String, String> bodyLines = GetResponseJSON(String.Format("/timezone/nvr_time_setup?DateTime={0}", dt.ToString("yyyy/MM/dd HH:mm:ss", new CultureInfo("zh-CN"))));
                }

                return result;
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(this.conString, "DateTime", ex);
            }
        }

        /// <summary>
        /// Чтение параметров конфигурации видеопотока от устройства.
        /// </summary>
        /// <param name="stream"></param>
        public override void ReadCameraTypeParameters(MemoryStream stream)
        {
            // The base class reads its part of the stream first, and this object follows it, so
            // the order must match WriteCameraTypeParameters exactly. The instance created just
            // above is replaced by the deserialized one.
            base.ReadCameraTypeParameters(stream);

            if (cameraTypeSpecificParameters == null)
            {
                cameraTypeSpecificParameters = new DeviceTypeSpecificStoredParameters();
            }

            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new StoredParametersBinder();

            cameraTypeSpecificParameters = (DeviceTypeSpecificStoredParameters)formatter.Deserialize(stream);
        }

        /// <summary>
        /// Запись параметров конфигурации видеопотока в устройство.
        /// </summary>
        /// <param name="stream"></param>
        public override void WriteCameraTypeParameters(MemoryStream stream)
        {
            // The base class writes first, then the current transport and profile URI are copied
            // into the stored parameters and appended. CurrentProfile is not null here because
            // GetAvaliableProfiles always supplies two profiles.
            base.WriteCameraTypeParameters(stream);

            if (cameraTypeSpecificParameters == null)
            {
                cameraTypeSpecificParameters = new DeviceTypeSpecificStoredParameters();
            }

            cameraTypeSpecificParameters.transportProtocolType = videoOptions.TransportProtocolType;
            cameraTypeSpecificParameters.currentProfileUri = CurrentProfile.Uri;

            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, cameraTypeSpecificParameters);
        }

        /// <summary>
        /// Ограничивает набор типов, допустимых при чтении сохранённых параметров.
        /// </summary>
        private sealed class StoredParametersBinder : SerializationBinder
        {
            /// <summary>
            /// Only the full type names of the stored parameters class and the transport enum are
            /// accepted, whatever assembly name is given; any other type in the stream fails with a
            /// SerializationException. A new field of another type in the stored parameters needs
            /// an entry here, or reading fails.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(DeviceTypeSpecificStoredParameters).FullName)
                {
                    return typeof(DeviceTypeSpecificStoredParameters);
                }

                if (typeName == typeof(NET_PROTOCOL_TYPE).FullName)
                {
                    return typeof(NET_PROTOCOL_TYPE);
                }

                throw new SerializationException(String.Format("Type {0} is not allowed.", typeName));
            }
        }

        /// <summary>
        /// Возвращает уровень авторизации пользователя.
        /// </summary>
        /// <returns>Уровень авторизации пользователя.</returns>
        public override UserSecurityLevelType GetUserSecurityLevel()
        {
            try
            {
                Dictionary<String, String> bodyLines = null;

                UserSecurityLevelType result = UserSecurityLevelType.UNDEFINED;

                lock (syncObject)
                {
                    bodyLines = GetResponseJSON("/information/authority_get");
                }

                if (bodyLines != null && bodyLines.ContainsKey("ACC-2"))
                {
                    // ACC-2 is a channel mask, and the bit at index conString.channel grants
                    // access. For example, ACC-2 "5" sets bits 0 and 2, so channel 2 is allowed
                    // and channel 1 is not. A channel index of 32 or more is outside the 32-bit
                    // mask and throws, which is wrapped below.
                    BitArray channelFlags = new BitArray(new Int32[] { Convert.ToInt32(bodyLines["ACC-2"]) });

                    if (channelFlags[(Int32)conString.channel] && bodyLines.ContainsKey("ACC-1"))
                    {
                        // ACC-1 is a byte of user flags, read in the order the locals name them.
                        // Record or admin gives SUPER_USER, download alone LARGE_USER, image or
                        // playback SMALL_USER, and no flag leaves UNDEFINED; for example "4" sets
                        // only download and gives LARGE_USER. A value above 255 fails in
                        // Convert.ToByte.
                        BitArray userFlags = new BitArray(new Byte[] { Convert.ToByte(bodyLines["ACC-1"]) });

                        Boolean playback = userFlags[0];
                        Boolean admin = userFlags[1];
                        Boolean download = userFlags[2];
                        Boolean image = userFlags[3];
                        Boolean record = userFlags[4];

                        if (record || admin)
                        {
                            result = UserSecurityLevelType.SUPER_USER;
                        }
                        else if (download)
                        {
                            result = UserSecurityLevelType.LARGE_USER;
                        }
                        else if (image || playback)
                        {
                            result = UserSecurityLevelType.SMALL_USER;
                        }
                    }
                }

                return result;
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(this._conString, "SecurityLevel", ex);
            }
        }

        /// <summary>
        /// Gets <see cref="Peldatro.Camera.IAMRecorder"/> interface.
        /// </summary>
        /// <returns>Always returns null.</returns>
        public override IAMRecorder GetRecorder()
        {
            return null;
        }

        /// <summary>
        /// Gets copy of <see cref="IAMCamera"/> instance with specified channel.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public override IAMCamera GetCopyForChannel(uint channel)
        {
            // The clone has its own conString, so changing the channel does not touch the
            // original. The profiles are cleared because their URIs embed the channel number, and
            // the next read rebuilds them for the new channel.
            Device copy = (Device)Clone();

            copy.conString.channel = channel;

            copy.AvailableProfiles = null;
            copy.CurrentProfile = null;

            return copy;
        }

        /// <summary>
        /// Creates complete copy of itself.
        /// </summary>
        /// <returns>Copy with its own socket objects.</returns>
        public override object Clone()
        {
            Device dev = new Device();

            dev.conString = (ConString)(conString.Clone());

            // Setting the field to null means the copy registers with NVRProvider on its next
            // access, which the CamModel setter just below triggers.
            dev.commonDeviceComponent = null;

            dev.CamModel = this.CamModel;
            dev.ChannelNum = this.ChannelNum;

            if (this.cameraTypeSpecificParameters != null) dev.cameraTypeSpecificParameters = (DeviceTypeSpecificStoredParameters)this.cameraTypeSpecificParameters.Clone();

            // The profile list is shared by reference with the original; GetCopyForChannel
            // replaces it with a fresh list.
            dev.AvailableProfiles = this.AvailableProfiles;
            dev.CurrentProfile = this.CurrentProfile;

            return dev;
        }

        /// <summary>
        /// Прекращает сеанс потока с камеры.
        /// </summary>
        public override void CloseVideoStream()
        {
            bool gotVideoStreamLockObject = Monitor.TryEnter(videoStreamLockObject, 10000);
            try
            {
                //Прерывание синхронного запроса на получение потока.
                base.CloseVideoStream();

                if (streamSource == null) return;

                // Raised before stopping so the RECEIVE_STOPPED caused by this teardown is ignored
                // by the state handler. The frame handler is detached first so no frame arrives
                // mid-teardown, then the source is told to stop, the state handler is detached,
                // and after a 250 ms pause the source is disposed.
                isSourceDisconnected = true;

                streamSource.NewFrame -= new CameraEventHandler(NewFrameReceived);
                streamSource.SignalToStop();
                streamSource.CameraStreamStateChanged -= new CameraStreamStateChangedHandler(streamSource_CameraStreamStateChanged);
                Thread.Sleep(250);
                streamSource.Dispose();
                streamSource = null;

                isSourceDisconnected = false;
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(new CamDisconnectException(this._conString, e));
            }
            finally
            {
                // Runs whatever happened above: the stream description returns to unknown formats,
                // zero resolution and zero rates, so GetVideoPlayer waits until a new stream fills
                // it again.
                StreamInfo.VideoFormat = StreamInfo.AudioFormat = StreamFormat.UNKNOWN;
                StreamInfo.Resolution = new VideoResolution();
                StreamInfo.VideoBitrate = StreamInfo.AudioBitrate = 0;
                StreamInfo.AudioSamplesPerSec = StreamInfo.AudioChannels = 0;
                StreamInfo.AudioCodecExtraData = StreamInfo.VideoCodecExtraData = null;
                if (gotVideoStreamLockObject) Monitor.Exit(videoStreamLockObject);
            }
        }

        /// <summary>
        /// Прекратить соединение с камерой.
        /// </summary>
        public override HHERR_CODE Disconnect()
        {
            try
            {
                // Errors are published rather than thrown, and the method returns success in every
                // case. The shared component's connection status is left unchanged, so other
                // channels stay connected and a later Connect skips the login.
                base.Disconnect();
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                ExceptionManager.Publish(new CamDisconnectException(this._conString, e));
            }

            CloseVideoStream();

            try
            {
                status = ConStatus.NOT_CONNECTED;
            }
            catch (ThreadAbortException)
            { }
            catch (Exception e)
            {
                ExceptionManager.Publish(new CamDisconnectException(this._conString, e));
            }

            return HHERR_CODE.HHERR_SUCCESS;
        }

        /// <summary>
        /// Установить заводские параметры.
        /// </summary>
        /// <param name="isNetworkSettingsNotChange">Не изменять сетевые параметры.</param>
        public override void SetDefaultParameter(bool isNetworkSettingsNotChange = false)
        {
            try
            {
                lock (syncObject)
                {
                    // After the factory-reset request a connected instance is flagged for
                    // reconnection and disconnected. After a fixed five-second pause the shared
                    // component is marked NOT_CONNECTED, so the next Connect logs in again.
                    GetResponseJSON("/config/load_default");
                }

                if (this.status == ConStatus.CONNECTED)
                {
                    this.NeedReconnect = true;
                    Disconnect();
                }

                Thread.Sleep(5000);

                lock (syncObject)
                {
                    commonDeviceComponent.ConnectionStatus = ConStatus.NOT_CONNECTED;
                }
            }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
                throw new SetDefaultCameraParameterException(conString, ex);
            }
        }

        /// <summary>
        /// Gets default device connect options.
        /// </summary>
        /// <returns>Default conString for this device type.</returns>
        public override IAMDefaultConnectOptions GetDefaultConnectOptions()
        {
            // A clone of the current connection parameters keeps address, ports and channel, and
            // only login and password are replaced by the fixed defaults.
            IAMDefaultConnectOptions result = new DefaultConnectOptions()
            {
                DefaultConString = (ConString)this._conString.Clone()
            };

            result.DefaultConString.login = "Admin";
            result.DefaultConString.password = "123456";

            return result;
        }

        /// <summary>
        /// Reboot camera.
        /// </summary>
        /// <param name="rebootInterval">Expected reboot interval.</param>
        public override HHERR_CODE RebootCam(TimeSpan rebootInterval)
        {
            base.RebootCam(rebootInterval);

            // The reboot request is sent only when OldConString passes the accessibility check;
            // otherwise the call fails without contacting the recorder. After the request, the
            // shared component is marked NOT_CONNECTED so every channel logs in again.
            if (OldConString.IsAccessible(800, false))
            {
                try
                {
                    lock (syncObject)
                    {
                        GetResponseJSON("/config/system_reboot");
                    }

                    lock (syncObject)
                    {
                        commonDeviceComponent.ConnectionStatus = ConStatus.NOT_CONNECTED;
                    }

                    return HHERR_CODE.HHERR_SUCCESS;
                }
                catch (ThreadAbortException)
                {
                    return HHERR_CODE.HHERR_FAILURE;
                }
                catch (Exception ex)
                {
                    throw new CameraRebootException(OldConString, ex);
                }
            }
            else
            {
                return HHERR_CODE.HHERR_FAILURE;
            }
        }

        protected override void RebootTimeFinished(object sender, System.Timers.ElapsedEventArgs e)
        {
            System.Timers.Timer timer = sender as System.Timers.Timer;

            timer.Stop();

            // Each timer elapse increments the counter. Up to the limit an unreachable device
            // restarts the timer and returns; once it answers, or once the limit is passed, the
            // counter resets and the base handler runs. With the limit at N, elapse N+1 hands over
            // even if the device is still unreachable.
            rebootTimerElapsedNumber++;

            if (rebootTimerElapsedNumber <= BDRConstants.UNSUCCESSFUL_REBOOT_TIMER_ELAPSED_MAX_NUMBER)
            {
                if (IsDeviceAccessible() == false)
                {
                    timer.Start();
                    return;
                }
            }

            rebootTimerElapsedNumber = 0;

            base.RebootTimeFinished(sender, e);
        }

        [NonSerialized()]
        private int rebootTimerElapsedNumber = 0;

        private bool IsDeviceAccessible()
        {
            // Reachability means a TCP connection to the HTTP port over IPv4 succeeds within a
            // timeout chosen for the IP.
            int timeout = BDRConstants.GetTimeOutRequestByIP(conString.ip);
            return ConString.IsHostAndPortAccessible(conString.ip, conString.HttpPort, timeout, AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, false);
        }

        /// <summary>
        /// Adds the recorder's result check: the reply must contain "Code", and its value must be
        /// "success" in any case, or an exception names the URI and the returned code. Every caller
        /// of this overload therefore sees either a successful body or an exception.
        /// </summary>
        internal Dictionary<String, String> GetResponseJSON(String uri, String method = "GET")
        {
            Dictionary<String, String> bodyLines = GetResponseJSON<Dictionary<String, String>>(uri, method);

            String key;

            key = "Code";
            if (!bodyLines.ContainsKey(key))
            {
                throw new DeviceResponseNotContainsReturnCodeException(uri);
            }
            else if (bodyLines[key].ToLower() != "success")
            {
                throw new BadReturnCodeInDeviceResponseException(uri, bodyLines[key]);
            }

            return bodyLines;
        }

        /// <summary>
        /// Deserializes the body into T with no Code check, so callers of this overload must check
        /// the result themselves.
        /// </summary>
        internal T GetResponseJSON<T>(String uri, String method = "GET")
        {
            CameraResponse cameraResponse = GetResponse(uri, method);

            JavaScriptSerializer serializer = new JavaScriptSerializer();

            T bodyLines = serializer.Deserialize<T>(cameraResponse.BodyLinesStr);

            return bodyLines;
        }

        /// <summary>
        /// Parses the reply body as XML, again without any result check.
        /// </summary>
        internal XDocument GetResponseXML(String uri, String method = "GET")
        {
            CameraResponse cameraResponse = GetResponse(uri, method);

            XDocument xDocument = XDocument.Parse(cameraResponse.BodyLinesStr);

            return xDocument;
        }

        internal CameraResponse GetResponse(String uri, String method = "GET")
        {
            Boolean isAuthUsed = false;

            HttpWebRequest request = null;
            CameraResponse response = null;

            Boolean authWasRepeated = false;

            try
            {
                // Each pass rebuilds the request from the current shared auth state. A 401 that
                // carries WWW-Authenticate stores the parsed challenge and retries with an
                // Authorization header; a 401 without it falls through with the 401 response.
                while (true)
                {
                    request = HttpSource.GetWebRequest(String.Format("http://{0}{1}{2}",
                      _conString.ip,
                      conString.port > 0 ? ":" + _conString.port : "",
                      uri), conString, true, false);

                    if (method != "GET")
                    {
                        request.Method = method;
                    }

                    // The lock is taken on the shared component object itself, so every instance
                    // using it serializes access to AuthParams.
                    lock (commonDeviceComponent)
                    {
                        if (commonDeviceComponent.AuthParams != null)
                        {
                            String authStr = HttpAuthentication.GetAuthorizationHeadValue(commonDeviceComponent.AuthParams, _conString, uri, method);

                            if (!String.IsNullOrEmpty(authStr))
                            {
                                request.Headers.Add("Authorization", authStr);
                            }

                            isAuthUsed = true;

                            if (commonDeviceComponent.AuthParams.ContainsKey("cookie"))
                            {
                                request.Headers.Add("Cookie", commonDeviceComponent.AuthParams["cookie"]);
                            }
                        }
                    }

                    response = new CameraResponse(request, null, 0, isAuthUsed);

                    if (response.ResponseCode == HttpStatusCode.Unauthorized)
                    {
                        String key = "WWW-Authenticate";

                        if (response != null && response.ResponseHeaders.ContainsKey(key))
                        {
                            lock (commonDeviceComponent)
                            {
                                commonDeviceComponent.AuthParams = HttpAuthentication.ParseWWWAuthenticateHead(response.ResponseHeaders[key]);
                            }

                            isAuthUsed = true;

                            continue;
                        }
                    }

                    // An HTML page in place of JSON is treated as a lost session: the auth state
                    // is cleared, a login is done through GetResponseJSON (which re-enters this
                    // method), and the request is retried once. A second HTML reply leaves the
                    // loop and throws UnsuccessfulDeviceAuthenticateException below.
                    if (response.BodyLinesStr.Contains("<html>") && response.BodyLinesStr.Contains("</html>"))
                    {
                        if (authWasRepeated == true)
                        {
                            break;
                        }

                        log.Warn(String.Format(Messages.Log_DeviceReAuthenticate, _conString.ip, _conString.port, _conString.channel, MacAddress != null ? ToolsClass.MacAddressToString(MacAddress) : "---"));

                        lock (commonDeviceComponent)
                        {
                            commonDeviceComponent.AuthParams = null;
                        }

                        GetResponseJSON("/auth/login");

                        authWasRepeated = true;

                        continue;
                    }

                    break;
                }

                if (response.BodyLinesStr.Contains("<html>") && response.BodyLinesStr.Contains("</html>"))
                {
                    throw new UnsuccessfulDeviceAuthenticateException(this.conString, this.MacAddress);
                }

                // After a 200 reply the session cookie is captured once per component: the
                // Set-Cookie header is split on ';' and only its first piece is kept, then sent as
                // the Cookie header by every later request from any channel sharing the component.
                if (response.ResponseCode == HttpStatusCode.OK)
                {
                    lock (commonDeviceComponent)
                    {
                        if (commonDeviceComponent.AuthParams != null)
                        {
                            //
                            // save session cookie for next requests
                            //
                            if (!commonDeviceComponent.AuthParams.ContainsKey("cookie"))
                            {
                                String key = "Set-Cookie"; //Set-Cookie: webversion=13.33c.854; path=/, ch1_cc=0; path=/, ch2_cc=0; path=/, ch3_cc=0; path=/, ch4_cc=0; path=/; HttpOnly

                                if (response.ResponseHeaders.ContainsKey(key))
                                {
                                    string[] cookies = response.ResponseHeaders[key].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                                    if (cookies.Length > 0)
                                    {
                                        commonDeviceComponent.AuthParams.Add("cookie", cookies[0]);
                                    }
                                }
                            }
                        }
                    }
                }

                return response;
            }
            catch
            {
                // On any failure the pending request is aborted before the exception is rethrown
                // unchanged.
                if (request != null)
                {
                    request.Abort();
                }

                throw;
            }
        }

        private void NewFrameReceived(object sender, StreamFrame frame)
        {
            // Audio frames are dropped here unless StartAudio has enabled them; video frames
            // always pass on to OnFrameRecived.
            if (frame.IsAudio && isAudioEnabled == false)
            {
                return;
            }

            try
            {
                OnFrameRecived(this, frame);

                // While picture capture is on, a key frame empties the buffer, so the buffer holds
                // the latest key frame followed by the frames after it. Each frame is copied into
                // a new array of frame.Length bytes, keeping the buffer's data separate from
                // frame.Content.
                if (isPictureCapturingOn && frame.IsVideo)
                {
                    lock (pictureBuffer)
                    {
                        // Free buffer used for waiting picture
                        if (frame.Type == FrameType.VIDEO_KEY_FRAME)
                        {
                            if (pictureBuffer.Count > 0)
                            {
                                pictureBuffer.Clear();
                            }
                        }

                        Byte[] sourceTmp = new byte[frame.Length];
                        Buffer.BlockCopy(frame.Content, 0, sourceTmp, 0, frame.Length);
                        pictureBuffer.Add(sourceTmp);
                    }
                }
            }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
                throw new FrameReceivingException(this._conString, ex);
            }
        }

        /// <summary>
        /// Формирует список поддерживаемых данной камерой профилей. Детально смотрите <see cref="ProfileInfo"/>.
        /// </summary>
        /// <returns>Список профилей, поддерживаемый данной камерой.</returns>
        private List<ProfileInfo> GetAvaliableProfiles()
        {
            List<ProfileInfo> result = new List<ProfileInfo>();
            // Exactly two profiles are built, main and dual stream, each with a two-digit channel
            // in its URI: channel 3 gives "CH03M" and "CH03D", channel 12 gives "CH12M" and
            // "CH12D".
            result.Add(new ProfileInfo("M")
            {
                Name = Messages.MainStream,
                Uri = String.Format("CH{0}M", conString.channel.ToString("D2")),
                IsEnable = true
            });

            result.Add(new ProfileInfo("D")
            {
                Name = Messages.DualStream,
                Uri = String.Format("CH{0}D", conString.channel.ToString("D2")),
                IsEnable = true
            });

            return result;
        }

        /// <summary>
        /// Updates profiles that are available on device.
        /// </summary>
        public override void RefreshAvailableProfiles()
        {
            // not required for BWNVR cameras
        }

        private void streamSource_CameraStreamStateChanged(StreamState state, string note)
        {
            // A stop that was not caused by CloseVideoStream marks the camera disconnected and
            // starts a background thread to reopen the stream, so the reopen does not run inside
            // the source's own event handler. The new state is recorded in every case, and
            // GetVideoPlayer polls it.
            switch (state)
            {
                case StreamState.RECEIVE_STOPPED:
                    if (isSourceDisconnected == false)
                    {
                        Note.CameraStatusChangeNote = note;
                        this.status = ConStatus.CAMERA_DISCONNECTED;

                        Thread asyncReopenThread = new Thread(ReopenStreamSource)
                        {
                            Name = "Source reopen thread for device " + _conString.ip,
                            IsBackground = true,
                            CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture,
                            CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture
                        };
                        asyncReopenThread.Start();
                    }
                    break;
            }

            VideoStreamState = state;
        }

        private void ReopenStreamSource()
        {
            try
            {
                Exception streamFatalException = null;

                // The fatal error is read before CloseVideoStream, which disposes the source and
                // clears the field.
                if (streamSource != null)
                {
                    streamFatalException = streamSource.FatalError;

                    CloseVideoStream();
                }

                // A fatal stream error is reported through the asynchronous-exception callback
                // when one is subscribed, otherwise published, and the status becomes
                // CAMERA_STREAM_ERROR with no retry. Without a fatal error the stream is requested
                // again at once.
                if (streamFatalException != null)
                {
                    if (asyncCallException != null)
                    {
                        base.OnAsyncCallException(this, new ExceptionDescription("ReopenCameraSource", new CameraStreamFatalException(this._conString, streamFatalException)));
                    }
                    else
                    {
                        ExceptionManager.Publish(new CameraStreamFatalException(this._conString, streamFatalException));
                    }

                    this.status = ConStatus.CAMERA_STREAM_ERROR;
                }
                else
                {
                    log.Warn(String.Format(Messages.Log_StreamAutoRequest, _conString.ip, _conString.port, _conString.channel, MacAddress != null ? ToolsClass.MacAddressToString(MacAddress) : "---"));

                    this.GetVideoStreamWithConnect(TimeSpan.Zero);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Gets firmware types supported by this device type.
        /// </summary>
        /// <returns>Gets FirmwareType's array.</returns>
        public override FirmwareType[] GetFirmwareTypes()
        {
            return null;
        }

        /// <summary>
        /// Gets list of motion detector settings.
        /// </summary>
        /// <returns>List of motion detector settings.</returns>
        public override List<MotionDetectorConfig> GetMotionDetectorConfigList()
        {
            // Shows a not-implemented message naming the model and returns null; ConfigureImage
            // and SetNetworkConfig use the same message box.
            MessageBox.Show(String.Format(Messages.Msg_NotImplemented, CamModel), Messages.GetMotionDetectorConfigList, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return null;
        }

        /// <summary>
        /// Shows a message that image configuration is not supported.
        /// </summary>
        /// <param name="parent">Parent window handle.</param>
        public override void ConfigureImage(IntPtr parent)
        {
            MessageBox.Show(String.Format(Messages.Msg_NotImplemented, CamModel), Messages.ConfigureImage, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Sets default image settings.
        /// </summary>
        /// <returns></returns>
        public override IAMImageOptions SetDefaultImageSet()
        {
            return null;
        }

        public override IAMImageOptions GetImageOptions()
        {
            return null;
        }

        public override HHERR_CODE SetImageOptions(IAMImageOptions opt)
        {
            return HHERR_CODE.HHERR_NOT_IMPLEMENTED;
        }

        /// <summary>
        /// A copy of the recorder's stream options (RTSP port, transport); they change through VideoSetForm only.
        /// </summary>
        public override IAMVideoOptions GetVideoConfig()
        {
            // The stream options can be changed only through VideoSetForm; SetVideoConfig rejects
            // them as not implemented.
            return (IAMVideoOptions)videoOptions.Clone();
        }

        public override HHERR_CODE SetVideoConfig(IAMVideoOptions opt)
        {
            return HHERR_CODE.HHERR_NOT_IMPLEMENTED;
        }

        public override HHERR_CODE SetSysConfig(IAMSysOptions opt)
        {
            return HHERR_CODE.HHERR_NOT_IMPLEMENTED;
        }

        public override HHERR_CODE SetOSDConfig(IAMTextOverlay opt)
        {
            return HHERR_CODE.HHERR_NOT_IMPLEMENTED;
        }

        protected override void SendCameraSettingsChanged(params object[] values)
        {
        }

        /// <summary>
        /// Поиск устройств данного типа в локальной подсети (не выполняет действий).
        /// </summary>
        /// <param name="searchTimeOut">Время ожидания перед завершением выполнения операции. Измеряется в мсек.</param>
        /// <param name="onDeviceFound">Делегат, который срабатывает при обнаружении нового устройства.</param>
        /// <param name="onSearchCompleted">Действие при завершении сканирования.</param>
        /// <param name="hosts">IP-адреса устройств для сканирования.</param>
        public static void FindDevices(UInt32 searchTimeOut, DeviceFoundDelegate onDeviceFound, Action onSearchCompleted, IPAddress[] hosts = null)
        {
        }

        /// <summary>
        /// Gets on-screen display options from device.
        /// </summary>
        /// <returns>On-screen display options, <see cref="IAMTextOverlay"/>.</returns>
        public override IAMTextOverlay GetOSDConfig()
        {
            return null;
        }

        /// <summary>
        /// Saves changed image configuration options to device.
        /// </summary>
        /// <returns><value>true</value> - success, <value>false</value> - failed.</returns>
        public override HHERR_CODE SaveImageOptions()
        {
            // Saving, rolling back image options and setting users report success without any
            // request to the recorder.
            return HHERR_CODE.HHERR_SUCCESS;
        }

        /// <summary>
        /// Rolls back image configuration options.
        /// </summary>
        /// <returns><value>true</value> - success, <value>false</value> - failed.</returns>
        public override HHERR_CODE RollBackImageOptions()
        {
            return HHERR_CODE.HHERR_SUCCESS;
        }

        /// <summary>
        /// Sets network configuration options to device.
        /// </summary>
        /// <param name="opt">Options to apply.</param>
        public override HHERR_CODE SetNetworkConfig(IAMNetworkOptions opt)
        {
            MessageBox.Show(String.Format(Messages.Msg_NotImplemented, CamModel), Messages.ConfigureNetworkSettings, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return HHERR_CODE.HHERR_NOT_IMPLEMENTED;
        }

        /// <summary>
        /// Gets user configuration options from device.
        /// </summary>
        /// <returns></returns>
        public override List<IAMUserOptions> GetUserConfig()
        {
            return null;
        }

        /// <summary>
        /// Sets user configuration options to device.
        /// </summary>
        /// <param name="opt">Options to apply.</param>
        public override HHERR_CODE SetUserConfig(List<IAMUserOptions> opt)
        {
            return HHERR_CODE.HHERR_SUCCESS;
        }

        /// <summary>
        /// Поиск видеоданных (архив).
        /// </summary>
        /// <param name="interval">Временной интервал, за который осуществляется поиск.</param>
        /// <param name="streams">Массив <see cref="FrameStream"/> полученных потоков за данный временной интервал.</param>
        /// <param name="descriptor">Таблица с описанием полученных потоков через поиск.</param>
        /// <param name="snapshot">Определяет режим обработки запроса на видеопоиск при котором возвращается только НЕВАЛИДНЫЙ результат поиска.</param>
        /// <returns></returns>
        public override HHERR_CODE GetFrameStreams(TimeSpanBound interval, out List<FrameStream> streams, out DataTable descriptor, bool snapshot)
        {
            streams = null;

            descriptor = null;

            // Snapshot mode fails at once with both outputs null. Otherwise the base class
            // supplies the outputs, and rows are added to its descriptor, which must hold the
            // columns AddDescriptorRow writes.
            if (snapshot)
            {
                return HHERR_CODE.HHERR_FAILURE;
            }

            HHERR_CODE result = base.GetFrameStreams(interval, out streams, out descriptor, snapshot);

            if (result != HHERR_CODE.HHERR_SUCCESS)
            {
                return result;
            }

            try
            {
                CameraResponse response;

                lock (syncObject)
                {
                    // Both bounds are sent as fourteen-digit timestamps from year down to seconds,
                    // together with the channel of this instance.
                    response = GetResponse(String.Format("/datasearch/getpblist?startime={0}&endtime={1}&Channel={2}",
                        interval.lowBound.ToString("yyyyMMddHHmmss"),
                        interval.highBound.ToString("yyyyMMddHHmmss"),
                        conString.channel));

                    ParseFilesList(response.BodyLinesStr, descriptor);
                }
                return result;
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new RemoteFileSearchException(this._conString, interval, result, ex);
            }
        }

        private void ParseFilesList(String filesList, DataTable descriptor)
        {
            // The list is comma-separated, and each item is a start timestamp and a duration in
            // seconds separated by ';'. An item starting at 12:00:00 with 600 becomes a row from
            // 12:00:00 to 12:10:00. Malformed items are skipped silently.
            String[] items = filesList.Split(new String[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            foreach (String item in items)
            {
                try
                {
                    String[] elements = item.Split(new String[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                    DateTime timetag = DateTime.ParseExact(elements[0], "yyyyMMddHHmmss", System.Threading.Thread.CurrentThread.CurrentCulture);

                    AddDescriptorRow(descriptor, timetag, timetag.AddSeconds(Convert.ToInt32(elements[1])));
                }
                catch { }
            }
        }

        private void ParsePlaybackInfo(TimeSpanBound interval, ArrayList timeUnits, DataTable descriptor)
        {
            Int32 minutesInTimeUnit = 10;
            Int32 minutesInHour = minutesInTimeUnit * 8;

            DateTime date = interval.lowBound.Date;

            DateTime descriptorOpen = DateTime.MinValue;
            DateTime descriptorClose = DateTime.MinValue;

            for (Int32 i = 0; i < timeUnits.Count; i++)
            {
                if (date >= interval.lowBound && date < interval.highBound && (String)timeUnits[i] != "0")
                {
                    Int32 cellValue = Int16.Parse(((String)timeUnits[i]).Replace(" ", "0"), System.Globalization.NumberStyles.HexNumber);

                    BitArray bitArray = new BitArray(new Int32[] { cellValue });

                    // Each of the low eight bits of a cell covers ten minutes, lowest bit first. A
                    // set bit opens or extends a run, and a clear bit closes an open run into one
                    // row. For example, cell "0F" sets bits 0 to 3, giving one forty-minute run
                    // that bit 4 closes.
                    for (Int32 j = 0; j < 8; j++)
                    {
                        if (!bitArray[j])
                        {
                            if (descriptorOpen != DateTime.MinValue)
                            {
                                AddDescriptorRow(descriptor, descriptorOpen, descriptorClose);
                            }

                            descriptorOpen = descriptorClose = DateTime.MinValue;
                        }
                        else if (descriptorOpen == DateTime.MinValue)
                        {
                            descriptorOpen = date;
                            descriptorClose = descriptorOpen.AddMinutes(minutesInTimeUnit);
                        }
                        else
                        {
                            descriptorClose = descriptorClose.AddMinutes(minutesInTimeUnit);
                        }

                        date = date.AddMinutes(minutesInTimeUnit);
                    }
                }
                else
                {
                    date = date.AddMinutes(minutesInHour);
                }
            }

            // A run still open after the last cell is written here so it is not lost.
            if (descriptorOpen != DateTime.MinValue)
            {
                AddDescriptorRow(descriptor, descriptorOpen, descriptorClose);
            }
        }

        private void AddDescriptorRow(DataTable descriptor, DateTime timetag, DateTime closeTimetag)
        {
            // Each row records the device IP, the channel, the start and the end; the table must
            // already define these four columns.
            DataRow dr = descriptor.NewRow();

            dr["DEVICEIP"] = this.conString.ip;
            dr["CHANNEL"] = this.conString.channel;
            dr["TIMETAG"] = timetag;
            dr["CLOSE_TIMETAG"] = closeTimetag;

            descriptor.Rows.Add(dr);
        }

        public string GetPlaybackKey()
        {
            // Registers a playback session and returns its key; a reply without KEY throws
            // KeyNotFoundException.
            Dictionary<String, String> bodyLines = GetResponseJSON("/datasearch/playback_authority_register");

            return bodyLines["KEY"];
        }

        public bool StartPlayback(string playbackKey, DateTime playClock)
        {
            // The playback time is sent with a two-digit year, unlike the four-digit year
            // SetDateTime uses. GetResponseJSON has already thrown for any Code other than
            // success, so a normal return is always true and failures arrive as exceptions;
            // StopPlayback behaves the same way.
            Dictionary<String, String> bodyLines = GetResponseJSON(String.Format("/datasearch/playback_start?KEY={0}&PBtime={1}", playbackKey, playClock.ToString("yy/MM/dd HH:mm:ss", new CultureInfo("zh-CN"))));

            return bodyLines["Code"].ToLower().Contains("success");
        }

        public bool StopPlayback(string playbackKey)
        {
            Dictionary<String, String> bodyLines = GetResponseJSON(String.Format("/datasearch/playback_stop?KEY={0}", playbackKey));

            return bodyLines["Code"].ToLower().Contains("success");
        }

        #region quasi-IDisposable Members

        /// <summary>
        /// Реализация псевдо IDisposable.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first. The backing field is then cleared directly rather
            // than through the property, whose getter would register the channel again;
            // unregistration errors are ignored.
            base.Dispose(disposing);

            lock (syncObject)
            {
                if (_commonDeviceComponent != null)
                {
                    try
                    {
                        NVRProvider.UnregisterChannel(this);
                    }
                    catch { }
                    finally
                    {
                        _commonDeviceComponent = null;
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Класс параметров, устройства, сохраняемых при сохранении конфигурации в проекте.
    /// </summary>
    [Serializable()]
    public class DeviceTypeSpecificStoredParameters : ICloneable
    {
        /// <summary>
        /// Тип транспортного потокового протокола.
        /// </summary>
        public NET_PROTOCOL_TYPE transportProtocolType;
        /// <summary>
        /// Постоянная ссылка (URI) для доставки потока в плеер.
        /// </summary>
        public string currentProfileUri;
        #region ICloneable Members

        /// <summary>
        /// Creates copy of itself.
        /// </summary>
        /// <returns>Copy of itself.</returns>
        public object Clone()
        {
            // Copies both fields, with a new string instance for the profile URI.
            DeviceTypeSpecificStoredParameters clone = new DeviceTypeSpecificStoredParameters();
            clone.transportProtocolType = this.transportProtocolType;
            clone.currentProfileUri = String.Copy(this.currentProfileUri);
            return clone;
        }

        #endregion
    }
}
