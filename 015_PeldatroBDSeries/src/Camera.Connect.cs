/*
 * Connects a camera object to the device over HTTP, reads its parameter list in one request and
 * turns the reply into video, overlay, I/O, motion-detector and sensor state for the rest of the
 * class. Connect either copies that state from a shared joint-use element or builds it from the
 * camera and publishes it to that element, both under jointUseElementLock. The alarm event
 * accessors start the alarm listener only while the camera is connected, and Connect starts it
 * later for subscribers that arrived earlier. The motion-detector list read during Connect seeds a
 * cache that GetMotionDetectorConfigList returns for up to 60 seconds, and the output count read
 * there gates SetOutputPinState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using System.Net;

using log4net;

using Peldatro.WebSourceView;
using VideoSource;

using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.MotionDetection;

using Peldatro.Camera;



using System.Reflection;
using System.Security.Cryptography;
using System.Runtime.Serialization;

using Peldatro.SDP;
using Peldatro.CameraStream;



using System.Data;


using DirectShowLib;


namespace Peldatro.BDSeries
{
    public partial class Camera : BaseCamera, IJointUseElementProvider, ISerializable
    {
        /// <summary>
        /// Starts at 1, but Connect overwrites it with the number of configs parsed from the reply,
        /// or with 0 when the list is empty or parsing fails.
        /// </summary>
        private ushort motionDetectorCount = 1;
        /// <summary>
        /// The value -1 means the output count was never read. Connect sets it only when the reply
        /// has root.output.nbrofoutputs, and SetOutputPinState refuses any value below 1.
        /// </summary>
        [NonSerialized]
        private int numberOfOutputs = -1;

        /// <summary>
        /// DateTime.MinValue makes the cache look older than 60 seconds, so
        /// GetMotionDetectorConfigList queries the camera until Connect or a query stores a real
        /// time.
        /// </summary>
        [NonSerialized]
        private DateTime lastTimeUpdateMotionDetectorConfigListCache = DateTime.MinValue; // Время последнего обновления кеша

        [NonSerialized]
        ManualResetEvent timerStopEvent = new ManualResetEvent(false);

        private string sharedFileName = "";

        /// <summary>
        /// Public and serialized. Connect reads the video format, RTSP use, transport protocol and
        /// on-screen text flags from it, and falls back to MJPEG and RTSP on when it is null.
        /// </summary>
        public CameraTypeSpecificParameters cameraTypeSpecificParameters = new CameraTypeSpecificParameters();

        [NonSerialized]
        private object cameraSourceDiscLockObj = new object();

        #region Параметры пресетов

        /// <summary>
        /// Copied to and from the joint-use parameters, so devices sharing one element see the same
        /// stream formats and old-style profiles.
        /// </summary>
        private List<StreamFormat> availableStreamFormats = new List<StreamFormat>();
        private List<ProfileInfo> availableProfilesOld = new List<ProfileInfo>();
        /// <summary>
        /// Not serialized: Connect rebuilds it from the camera reply or takes it from the joint-use
        /// parameters, so a deserialized camera holds a default instance until then.
        /// </summary>
        [NonSerialized]
        private BDSeriesVideoOptions curVideoOptions = new BDSeriesVideoOptions();
        /// <summary>
        /// Serialized, unlike curVideoOptions, and exchanged with the joint-use parameters during
        /// Connect.
        /// </summary>
        private BDProfileInfo currentProfile = new BDProfileInfo(string.Empty); // Текущий выбранный профиль
        [NonSerialized]
        private TextOverlay curTextOverlay = new TextOverlay();
              
        #endregion Параметры пресетов

        /// <summary>
        /// Held for the whole parameter exchange in Connect, so reading from and publishing to the
        /// shared element do not interleave with another Connect on this instance.
        /// </summary>
        [NonSerialized]
        private object jointUseElementLock = new object();

        /// <summary>
        /// Starts as the empty element. Connect publishes the camera's parameters to it only after
        /// it has been replaced by another implementation.
        /// </summary>
        [NonSerialized]
        private IJointUseElement jointUseElement = new JointUseElementEmpty();

        /// <summary>
        /// Defaults to true and is reset on each Connect from cameraTypeSpecificParameters. When
        /// true, the RTSP port read from the camera becomes both the stream port and the
        /// network-settings port.
        /// </summary>
        [NonSerialized]
        private bool isRTSPUsed = true;

        /// <summary>
        /// When true, Connect rejects a camera whose brand web address key is missing or different,
        /// unless its short product name equals NV103.
        /// </summary>
        private bool isRelationshipVerificationNeeded = true;

        private string _BD133FwSwitchVersion = string.Empty;
        private string _BD133FwMainVersion = string.Empty;
        private string _BD133FwModuleVersion = string.Empty;

        private object BD133InitLock = new object();

        List<Delegate> defaulterCaptureAudioFrameRecivedSubscribers = new List<Delegate>();  //сохраняет в себе объекты аффектов захвата звука по умолчанию(не записи) - место сущетсвует чтобы не отвязывать от событий, а просто если будет запись добавлять на запись

        private int maxNumberOfCallsRebootTimerMethod = 20;

        /// <summary>
        /// Both alarm events share one listener. It is started on the first subscription made while
        /// connected and stopped once neither the motion delegate nor the input delegate has
        /// subscribers.
        /// </summary>
        public override event AlarmStatusChangedHandler MotionDetectorAlarm
        {
            // Synchronized locks this instance, so add and remove run one at a time against the
            // checks on alarmListener and status.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                base.MotionDetectorAlarm += value;
                // While not connected, only the delegate is stored. Connect calls alarmConnect
                // later if any subscriber exists.
                if (alarmListener == null && status == ConStatus.Connected)
                {
                    alarmConnect();
                }
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                base.MotionDetectorAlarm -= value;
                // Both backing delegates are checked because the listener also serves InputAlarm.
                // Removing the last motion handler while input handlers remain keeps the listener
                // running.
                if (motionDetectorAlarm == null && inputAlarm == null)
                {
                    alarmDisconnect();
                }
            }
        }

        public override event AlarmStatusChangedHandler InputAlarm
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                base.InputAlarm += value;
                if (alarmListener == null && status == ConStatus.Connected)
                {
                    alarmConnect();
                }
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                base.InputAlarm -= value;
                // Same shared-listener rule as MotionDetectorAlarm: the listener stops only when
                // the motion subscribers are also gone.
                if (motionDetectorAlarm == null && inputAlarm == null)
                {
                    alarmDisconnect();
                }
            }
        }

        //конструкторы
        public Camera(string camModel = null)
        {
            // The alarm lock object is created here because every other constructor, including the
            // deserialization one, chains to this one.
            lockAlarmListener = new object();

            _type = CamType.PELDATRO;
            // Keeps the network settings tagged with the same camera type the object reports.
            NetworkSettings.CameraSeries = _type;

            // Both capabilities start as supported. Connect switches them off when the camera
            // reports no inputs or no motion detectors.
            isSensorSupport = true;
            isMotionDetectorSupport = true;

            // A null or empty model leaves CamModel and the network-settings model untouched.
            if (!string.IsNullOrEmpty(camModel))
            {
                this.CamModel = camModel;
                this.NetworkSettings.CameraModel = camModel;
            }
        }

        /// <summary>
        /// Chains to the model constructor first, so type, capability flags and the alarm lock are
        /// set before the stored field values are restored.
        /// </summary>
        public Camera(SerializationInfo info, StreamingContext context)
            :this((string)null)
        {
            // Type.GetFields does not return private fields declared in base classes. Only this
            // type's own private fields and public inherited fields are restored here.
            FieldInfo[] memberInfo = info.ObjectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            foreach (FieldInfo fi in memberInfo)
            {
                // Fields marked [NonSerialized] keep their initializer values. info.GetValue
                // throws SerializationException when a stored name is missing, which aborts
                // deserialization.
                if (!fi.IsNotSerialized)
                {
                    fi.SetValue(this, info.GetValue(fi.Name, fi.FieldType));
                }
            }
        }       

        public Camera(CameraInfo camInfo)
            :this((string)null)
        {
            conString = new ConString();
            _conString.ip = camInfo.IPAddress;
            _conString.port = (ushort)camInfo.Port; 
            // Colons are removed first, so 00:1A:2B:3C:4D:5E becomes the hex text 001A2B3C4D5E
            // before conversion to bytes. The same bytes also serve as the camera ID.
            _macAddress = ToolsClass.HexRepresentation2Byte(camInfo.MACAddress.Replace(":", ""));
            _CamID = _macAddress;
            CamModel = camInfo.ModelName;
            DeviceName = camInfo.UniqueDeviceName;
            // Cameras built from a discovery record are treated as single-channel.
            channelNum = 1;

            // The network settings are filled from the same discovery record, so they agree with
            // the connection string set above.
            this.NetworkSettings.CameraModel = camInfo.ModelName;
            this.NetworkSettings.CameraName = camInfo.UniqueDeviceName;
            this.NetworkSettings.Mask = camInfo.Netmask;
            this.NetworkSettings.conString.ip = camInfo.IPAddress;
            this.NetworkSettings.conString.port = Convert.ToUInt16( camInfo.Port);
            this.NetworkSettings.MACAddress = _macAddress;
            this.NetworkSettings.DNS = camInfo.DNSAddress;
            this.NetworkSettings.Gateway = camInfo.Gateway;
        }

        /// <summary>
        /// Builds a camera from stored settings. The MAC address again serves as the camera ID, and
        /// the passed settings object replaces the default one.
        /// </summary>
        public Camera(ConString conString, uint channelNum, CameraNetworkSettings networkSettings) :
            this((string)null)
        {
            this.conString = conString;
            this._macAddress = networkSettings.MACAddress;
            this._CamID = _macAddress;
            this._camModel = networkSettings.CameraModel;
            this.DeviceName = networkSettings.CameraName;
            this.channelNum = channelNum;
            this.NetworkSettings = networkSettings;
        }


        #region Переопределенные функции
        /// <summary>
        /// Осуществляет подключение к камере
        /// </summary>
        /// <param name="connectingParams">Параметры подключения к камере.</param>
        /// <returns>In the event of an error returns a non-zero value otherwise returns 0</returns>
        public override HHERR_CODE Connect(ConString connectingParams)
        {
            // While the recorder is using the camera, the connect is deferred: the flag records
            // the request, and the caller gets a recorder-in-use code instead of an exception.
            if (_status == ConStatus.Archive)
            {
                _needConnectFl = true;
                return HHERR_CODE.ERR_CODE_RECORDER_IS_USED;
            }

            // Repeat calls on a connected camera return at once and refresh no parameters.
            if (_status == ConStatus.Connected)
            {
                return HHERR_CODE.NOERROR;
            }
            // A missing address is published and reported as an error code, not thrown, unlike the
            // failures later in the method.
            if (connectingParams.ip == null)
            {
                ExceptionManager.Publish(new CameraParamsReceptionException(_conString, "ip addres", ""));
                return HHERR_CODE.ERR_CODE_INVALID_COORDINATES_INFOMATION;
            }

            // Clears cached system options and the filled flags, so data from a previous
            // connection is not reused if this attempt fails.
            sysOptions = null;
            conString = connectingParams;
            // isReconnecting only selects which in-progress status is shown; the connection steps
            // are the same either way.
            status = !isReconnecting ? ConStatus.Connecting : ConStatus.Reconnecting;
            NetworkSettings.infoFilled = NetworkSettings.networkFilled = false;
            HttpWebRequest webRequest = null;
            try
            {
                lock (jointUseElementLock)
                {
                    // If the shared element already carries parameters, they are copied in and the
                    // whole HTTP query is skipped, including the brand check.
                    if (!FillDeviceByJointParameters())
                    {                        
                        // Fetched before the parameter list. The catch below treats reception
                        // errors mentioning SecurityLevel with an authentication inner error as
                        // bad credentials.
                        securityLevel = GetUserSecurityLevel(); // Определеяем уровень доступа пользователя
                        // One param.cgi list request fetches every group this method parses. The
                        // port is added only when non-zero, and the motion groups for detectors 0
                        // to 3 are appended at the end.
                        webRequest = HttpSource.GetWebRequest("http://" + connectingParams.ip + (connectingParams.port > 0 ? ":" + connectingParams.port.ToString() : "") + "/cgi-bin/admin/param.cgi?action=list&group=AudioSource.A0&group=Audio&group=Brand&group=Frameskip&group=Framerate&group=Image.I0.Appearance&group=Image.I0.RateControl&group=ImageSource.I0.Video&group=ImageSource.I0.Sensor&group=IR.Mode&group=Network.eth0.MACAddress&group=Network.HostName&group=Network.RTSP.Port&group=Network.HTTP.MjpegPort&group=Properties.Image&group=Properties.Firmware&group=Output&group=Input&group=Fisheye.F0.Correction&group=PTZ.PresetPos&group=Event.E0.Enabled&group=" + GetMotionDetectionGroupRequestString(), connectingParams, true, true);
                        // Получаем текущие настройки камеры
                        CameraResponse response = new CameraResponse(webRequest);

                        // Если необходимо, проверяем совпадение производителя
                        if (isRelationshipVerificationNeeded)
                        {
                            // The brand web address must match; failing that, the short product
                            // name must equal NV103. On a mismatch the exception thrown here is
                            // wrapped in CameraConnectionException by the general catch.
                            if ( !response.BodyLines.ContainsKey("root.brand.weburl") || (string)response.BodyLines["root.brand.weburl"] != "www.peldatro.ru")
                            {
                                if(response.BodyLines["root.brand.prodshortname"].To<string>() != NV103)
                                {
                                    throw new UnknownManufacturerException(conString);
                                }
                            }
                        }

                        FillCamInfo(response);

                        // Установим формат получаемого камерой видеопотока
                        if (cameraTypeSpecificParameters != null && cameraTypeSpecificParameters.videoFormat != StreamFormat.UNKNOWN)
                        {
                            curVideoOptions.VideoFormat = cameraTypeSpecificParameters.videoFormat;
                        }
                        else // Тип не указали (или что-то пошло не так), значит используем MJPEG как наиболее распространенный
                        {
                            curVideoOptions.VideoFormat = StreamFormat.MJPEG;
                        }

                        // Если вдруг тип установлен неизвестный - вываливаем ошибку
                        if (curVideoOptions.VideoFormat == StreamFormat.UNKNOWN)
                        {
                            throw new CameraParamsReceptionException(_conString, "videoformat", "");
                        }                                                                 

                        // Инициализация параметров формата видеопотока

                        isRTSPUsed = cameraTypeSpecificParameters != null ? cameraTypeSpecificParameters.isRTSPUsed : true;

                        // A reply without the RTSP port key leaves RtspPort at its previous value.
                        if (response.BodyLines.ContainsKey("root.network.rtsp.port"))
                        {
                            curVideoOptions.RtspPort = Convert.ToInt32(response.BodyLines["root.network.rtsp.port"]);
                        }

                        // Errors in the video configuration are published but do not stop the
                        // connection.
                        try
                        {
                            ExtractVideoConfig(response, curVideoOptions);
                        }
                        catch (CameraParamsReceptionException ex)
                        {
                            ExceptionManager.Publish(ex);
                        }

                        #region Инициализация текста для наложения на картинку

                        if (cameraTypeSpecificParameters != null)
                        {
                            curTextOverlay.IsVisibleDate = Convert.ToBoolean(cameraTypeSpecificParameters.DateOSD);
                            curTextOverlay.IsVisibleTime = Convert.ToBoolean(cameraTypeSpecificParameters.TimeOSD);
                            curTextOverlay.IsVisibleWeek = Convert.ToBoolean(cameraTypeSpecificParameters.WeekOSD);
                            curTextOverlay.IsVisibleTitle = Convert.ToBoolean(cameraTypeSpecificParameters.TitleOSD);
                            curTextOverlay.IsVisibleBitrate = Convert.ToBoolean(cameraTypeSpecificParameters.BitrateOSD);
                            // An empty configured title falls back to the device name, so an unset
                            // title shows the device name.
                            curTextOverlay.Title = (cameraTypeSpecificParameters.Title == "") ? this.DeviceName : cameraTypeSpecificParameters.Title;
                            curVideoOptions.TransportProtocolType = cameraTypeSpecificParameters.transportProtocolType;
                        }

                        curVideoOptions.RtspEnabled = isRTSPUsed;

                        #endregion Инициализация текста для наложения на картинку

                        #region Современные параметры и пресеты

                        ExtractImageOptions(response, curVideoOptions.ImageOptions);

                        curVideoOptions.VideoFormat = curVideoOptions.VideoFormat;

                        curVideoOptions.ResolutionRepresentation = curVideoOptions.ResolutionRepresentation;
                        curVideoOptions.StreamInfo.Fps = curVideoOptions.FrameRate;
                        curVideoOptions.StreamInfo.AudioBitrate = curVideoOptions.AudioBitrate;
                              
                        // With RTSP, the stream port and the network-settings port both become the
                        // RTSP port. Convert.ToUInt16 throws for values outside 0 to 65535, which
                        // fails the connect.
                        if(isRTSPUsed)
                        {
                            curVideoOptions.Port = curVideoOptions.RtspPort;

                            this.NetworkSettings.Port = System.Convert.ToUInt16(curVideoOptions.RtspPort);
                        }

                        #endregion Современные параметры и пресеты

                        // проверяем нужно ли выводить сообщение о том, что необхолимо произвести перезагрузку
                        NeedReconnect = false;

                        // The player-type event fires only on a real format change between
                        // connections. On the first connect lastStreamType is UNKNOWN, and nothing
                        // is raised.
                        if (lastStreamType != StreamFormat.UNKNOWN &&
                            lastStreamType != curVideoOptions.VideoFormat)
                        {
                            OnPlayerTypeChanged(this);
                        }
                        lastStreamType = curVideoOptions.VideoFormat;

                        // Новые поля, которые не поддерживаются старыми прошивками
                        // Количество физических выходов
                        if (response.BodyLines.ContainsKey("root.output.nbrofoutputs"))
                        {
                            // The value stays -1 for firmware without this key, and
                            // SetOutputPinState then rejects the call.
                            numberOfOutputs = Convert.ToInt32(response.BodyLines["root.output.nbrofoutputs"]);
                        }
                        // Количество физических входов
                        if (response.BodyLines.ContainsKey("root.input.nbrofinputs"))
                        {
                            numberOfInputs = Convert.ToInt32(response.BodyLines["root.input.nbrofinputs"]);
                            // A camera reporting 0 inputs loses sensor support; a missing key
                            // leaves the flag as it was.
                            if (numberOfInputs == 0) isSensorSupport = false;
                        }

                        #region Получение информации о детекторах движения

                        try
                        {
                            // The detector list comes from the same reply, so no extra request is
                            // needed. The timestamp makes GetMotionDetectorConfigList return this
                            // cache for the next 60 seconds.
                            motionDetectorConfigListCache =
                                GetMotionDetectorConfigListByResponse(response.BodyLines);

                            lastTimeUpdateMotionDetectorConfigListCache = DateTime.Now;
                            if (motionDetectorConfigListCache != null && motionDetectorConfigListCache.Count != 0)
                            {
                                motionDetectorCount = (ushort)motionDetectorConfigListCache.Count;
                                isMotionDetectorSupport = true;
                            }
                            else
                            {
                                motionDetectorCount = 0;
                                isMotionDetectorSupport = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A parse failure disables motion detection instead of failing the
                            // connect.
                            motionDetectorCount = 0;
                            isMotionDetectorSupport = isMotionDetectorSupport = false;
                            ExceptionManager.Publish(ex);
                        }

                        #endregion Получение информации о детекторах движения

                        #region Получение состояний датчиков

                        //isSensorEnabled - нужен для того, чтобы, если загорится датчик, то по нажатию на галочку можно
                        // выполнить необходимые действия.
                        //Если в инициализаии не проверить включен ли датчик, то при изменении состояния включения/выключения,
                        // нажатие на галочку даст о себе знать.

                        string[] enabledStrings = new string[] { "yes", "scheduled" };
                        // The sensor counts as enabled when the event-enabled parameter holds yes
                        // or scheduled.
                        string[] enableParamNames = new string[] { "root.event.e0.enabled" };
                        isSensorEnabled = 
                            response.BodyLines.ContainsValuesByKeys(enableParamNames, enabledStrings);
                        #endregion Получение состояний датчиков

                        // Выполняем подключения к камере в режиме совместной работв
                        if(!(jointUseElement is JointUseElementEmpty))
                        {
                            // Only a real shared element receives the freshly read parameters, so
                            // later cameras using it can skip the HTTP query.
                            FillJointParametersByDevice();
                        }
                    }

                    #region Проверка регистрации на события тревоги и запуск проверки событий, если необходимо

                    // Subscribers added before the connection finished get their listener started
                    // here, inside the same lock.
                    if (motionDetectorAlarm != null || inputAlarm != null)
                    {
                        alarmConnect();
                    }

                    #endregion Проверка регистрации на события тревоги и запуск проверки событий, если необходимо                               
                }

                // Runs after the lock is released. The pending reconnect and reboot joint commands
                // are cleared only once the base connect returns.
                base.Connect(connectingParams);
                this.currentJointCommand = this.currentJointCommand.RemoveFlag(BDJointCommandsMessage.ReconnectDevice, BDJointCommandsMessage.RebootDevice);
                status = ConStatus.Connected;
                // The network settings copy the connection string that actually succeeded,
                // including login and password.
                NetworkSettings.conString.ip = conString.ip;
                NetworkSettings.conString.port = conString.port;
                NetworkSettings.conString.login = conString.login;
                NetworkSettings.conString.password = conString.password;
            }
            catch (ThreadAbortException)
            {
            }
            catch (CameraParamsReceptionException ex)
            {
                // Every failure sets ConnectionErr and records the message in the status note
                // before throwing a wrapper exception.
                Note.CameraStatusChangeNote = ex.Message;
                status = ConStatus.ConnectionErr;
                // Четкие сообщения могут быть только при подключении не по http
                if (ex.Message.Contains("SecurityLevel") && ex.InnerException.Message.Contains("Auth"))
                {
                    // Only a SecurityLevel error whose inner message mentions Auth becomes a
                    // credentials exception; other reception errors become connection errors.
                    throw new CameraConnectParamsInvalidException(conString, ex);
                }

                throw new CameraConnectionException(connectingParams.ip, connectingParams.login, ex);
            }
            catch (Exception ex)
            {
                Note.CameraStatusChangeNote = ex.Message;
                status = ConStatus.ConnectionErr;
                throw new CameraConnectionException(connectingParams.ip, connectingParams.login, ex);
            }
            finally
            {
                // The request is aborted on every path, success or failure, so its connection is
                // released.
                if (webRequest != null) webRequest.Abort();
            }


            // Reached only after a successful connect. Every catch except the thread-abort one
            // throws, and the runtime re-raises a ThreadAbortException at the end of its catch
            // block.
            NeedReboot = false;

            // The reconnect event is set only after a successful connect.
            awaitReconnectEvent.Set();

            return HHERR_CODE.NOERROR;
        }

        /// <summary>
        /// Publishes this camera's parameters to the shared element once; if jointParameters
        /// already exists, it returns false and leaves the element as is. The fields copied mirror
        /// those read back by FillDeviceByJointParameters, so a field added on one side needs the
        /// other.
        /// </summary>
        private bool FillJointParametersByDevice()
        {
            if(jointParameters != null)
            {
                return false;
            }
            jointParameters = new BDJointParameters();
            jointParameters.SecurityLevel = securityLevel;
            jointParameters.FirmwareVersion = _FirmwareVersion;
            jointParameters.CurVideoOptions = curVideoOptions;
            jointParameters.IsRTSPUsed = isRTSPUsed;
            jointParameters.CurrentProfile = currentProfile;
            jointParameters.NumberOfInputs = numberOfInputs;
            jointParameters.NumberOfOutputs = numberOfOutputs;
            jointParameters.CurTextOverlay = curTextOverlay;
            jointParameters.NetworkSettings = base.NetworkSettings;
            jointParameters.AvailableProfiles = availableProfiles;
            jointParameters.ConfigurationOptions = _configurationOptions;
            jointParameters.AvailableProfilesOld = availableProfilesOld;
            jointParameters.AvailableStreamFormats = availableStreamFormats;
            jointParameters.DisplayOnFullScreenProfileKey = base.DisplayOnFullScreenProfileKey;
            jointParameters.DisplayOnMultyScreenProfileKey = base.DisplayOnMultyScreenProfileKey;
            jointUseElement.Parameters = jointParameters;
            return true;
        }

        /// <summary>
        /// Reverse of FillJointParametersByDevice. It returns false when the element has no
        /// parameters, which makes Connect query the camera. The cast throws InvalidCastException
        /// if the element holds parameters of another type.
        /// </summary>
        private bool FillDeviceByJointParameters()
        {
            if(jointUseElement.Parameters == null)
            {
                return false;
            }
            jointParameters = (BDJointParameters)jointUseElement.Parameters;
            securityLevel = jointParameters.SecurityLevel;
            _FirmwareVersion = jointParameters.FirmwareVersion;
            curVideoOptions = jointParameters.CurVideoOptions;
            isRTSPUsed = jointParameters.IsRTSPUsed;
            currentProfile = jointParameters.CurrentProfile;
            numberOfInputs = jointParameters.NumberOfInputs;
            numberOfOutputs = jointParameters.NumberOfOutputs;
            curTextOverlay = jointParameters.CurTextOverlay;
            base.NetworkSettings = jointParameters.NetworkSettings;
            availableProfiles = jointParameters.AvailableProfiles;
            availableStreamFormats = jointParameters.AvailableStreamFormats;
            availableProfilesOld = jointParameters.AvailableProfilesOld;
            _configurationOptions = jointParameters.ConfigurationOptions;
            base.DisplayOnFullScreenProfileKey = jointParameters.DisplayOnFullScreenProfileKey;
            base.DisplayOnMultyScreenProfileKey = jointParameters.DisplayOnMultyScreenProfileKey;
            return true;
        }

        /// <summary>
        /// Проверка наличия в камере пресетов, полученных с базы данных (для сценариев тревоги)
        /// </summary>
        /// <param name="response"></param>
        void CheckAvailablePresets(CameraResponse response)
        {
            try
            {
                // A HashSet keeps each number once, even when several keys belong to the same
                // preset.
                HashSet<int> avaliablePresets = new HashSet<int>();
                foreach (object key in response.BodyLines.Keys)
                {
                    try
                    {
                        string keystr = key.ToString();

                        // CurrentCultureIgnoreCase matches the prefix regardless of letter case.
                        if (keystr.IndexOf("root.PTZ.PresetPos.P", StringComparison.CurrentCultureIgnoreCase) != -1)
                        {
                            try
                            {
                                // Example: key root.PTZ.PresetPos.P3.Name has the prefix ending at
                                // index 20 and the next dot at 21, so the text is 3. A key with no
                                // later dot gives a negative length, and the wrapped error is
                                // published while the loop goes on.
                                avaliablePresets.Add(int.Parse(keystr.Substring("root.PTZ.PresetPos.P".Length, keystr.IndexOf('.', "root.PTZ.PresetPos.P".Length) - "root.PTZ.PresetPos.P".Length)));
                            }
                            catch (Exception ex) { throw new ErrorOfParsePresetNumberException(ex); }
                        }
                    }
                    catch (Exception ex) { ExceptionManager.Publish(ex); }
                }
                {
                    bool TableChanged = false;
                    //Получение данны о пресетах с базы данных
                    DataSet table = new DataSet();

                    // The DataSet is loaded by the PTZ controller, which is given this camera;
                    // tables missing from it are skipped below.
                    this.ptzController.GetData(table, this);
                    if (table.Tables.Contains("Preset"))
                    {
                        foreach (DataRow row in table.Tables["Preset"].Rows)
                        {
                            // Rows are only marked deleted here; SetData below receives the
                            // DataSet with those marks.
                            if (!avaliablePresets.Contains(row["NUMP"].To<int>()))
                            {
                                row.Delete();
                                TableChanged = true;
                            }
                        }
                    }
                    if (table.Tables.Contains("PresetTour"))
                    {
                        foreach (DataRow row in table.Tables["PresetTour"].Rows)
                        {
                            if (!avaliablePresets.Contains(row["NUMP"].To<int>()))
                            {
                                row.Delete();
                                TableChanged = true;
                            }
                        }
                    }
                    // Nothing is written back when every stored preset exists on the camera.
                    if (TableChanged) this.ptzController.SetData(table, this);
                }                
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // All errors, including those from the database calls, are published rather than
                // thrown.
                ExceptionManager.Publish(ex);
            }
            return;
        }


        /// <summary>
        /// Writes Image.I0.TriggerData.IOStatus as 1 or 0 through a socket request. Any failure
        /// other than a thread abort becomes CameraParamsSetException.
        /// </summary>
        public void SetSensorDataEnabled(bool enable)
        {
            try
            {
                HttpSource.SendRequestOverSocket("http://" + this.conString.HttpHost + "/cgi-bin/admin/param.cgi?action=update&" + "Image.I0.TriggerData.IOStatus=" + (enable ? "1" : "0"), conString, false);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exception)
            {
                throw new CameraParamsSetException(conString, "SensorDataEnabled", exception);
            }
        }

        public override HHERR_CODE SetOutputPinState(bool close, int numberContact = 0)
        {

            // The security level is fetched on demand when Connect has not set it yet.
            if (securityLevel == UserSecurityLevelType.None)
            {
                securityLevel = GetUserSecurityLevel(); //Определеяем уровень доступа пользователя
            }


            // Only administrators may switch outputs; other users get an exception rather than an
            // error code.
            if (securityLevel != UserSecurityLevelType.Administrators)
            {
                throw new PermissionRestrictionException(_conString, this.securityLevel);
            }

            // Example: before Connect, or on firmware without the output count, numberOfOutputs is
            // -1, and the call returns ERR_CODE_INVALID_IO_SETTINGS without sending any request.
            if (numberOfOutputs < 1)
            {
                return HHERR_CODE.ERR_CODE_INVALID_IO_SETTINGS;
            }

            HttpWebRequest webRequest = null;
            CameraResponse response = null;
            HHERR_CODE Result = HHERR_CODE.NOERROR;
            try
            {
                // The backslash action is sent to close the output and the slash action otherwise,
                // both addressed to output 1.
                string requestString = string.Format("http://{0}/cgi-bin/io/output.cgi?action=1:{1}", this._conString.HttpHost, close ? @"\" : "/");
                webRequest = HttpSource.GetWebRequest(requestString, _conString, true, true);
                response = new CameraResponse(webRequest);
                // A reply other than HTTP 200 yields an error code, while a network exception is
                // wrapped and thrown.
                if (response.ResponseCode != HttpStatusCode.OK)
                {
                    Result = HHERR_CODE.ERR_CODE_FAILED_SET_OUTPUT_PIN_STATE;
                }
            }
            catch (ThreadAbortException)
            {
                // A thread abort is reported as a failed pin change.
                Result = HHERR_CODE.ERR_CODE_FAILED_SET_OUTPUT_PIN_STATE;
            }
            catch (Exception exception)
            {
                throw new CameraParamsSetException(_conString, "SetOutputPinState", exception);
            }
            finally
            {
                if (webRequest != null) webRequest.Abort(response);
            }

            return Result;
        }


        /// <summary>
        /// Each flag is false when its listener or detector does not exist, so callers need no null
        /// checks.
        /// </summary>
        protected override void CheckAlarmStatus(out bool isMotionAlarmOn, out bool isInputAlarmOn, out bool isAudioAlarmOn)
        {
            isMotionAlarmOn = alarmListener != null && alarmListener.IsDetectionRaised;
            isInputAlarmOn = alarmListener != null && alarmListener.IsSensorRaised;
            isAudioAlarmOn = audioDetector != null && audioDetector.IsRaised;
        }

        /// <summary>
        /// Необходимо для отправки главному приложению значений конфигурирования детекторов 
        /// </summary>
        /// <returns></returns>
        public override MotionDetectorConfig GetMotionDetectorConfig()
        {
            var res = new MotionDetectorConfig();
            try
            {
                List<MotionDetectorConfig> motionDetectorConfigList = GetMotionDetectorConfigList();

                if (motionDetectorConfigList.Count > 0)
                {
                    res = motionDetectorConfigList[0];
                }
                else
                {
                    throw new CameraParamsReceptionException(this._conString, "Getting fail", "");
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(conString,
                "GetMotionDetectorConfig", ex, "");
            }
            return res;
        }

        /// <summary>
        /// Необходимо для отправки главному приложению значений конфигурирования детекторов 
        /// </summary>
        /// <returns></returns>
        public override List<MotionDetectorConfig> GetMotionDetectorConfigList()
        {
            // Если кэш существует
            if (this.motionDetectorConfigListCache != null)
            {
                // И он достаточно свежий, Возвращение кса
                double secDiffLastCache = (DateTime.Now - this.lastTimeUpdateMotionDetectorConfigListCache).TotalSeconds;
                // Example: a cache stamped 45 seconds ago is returned without a request; at 61
                // seconds the camera is queried again.
                if (secDiffLastCache <= 60)
                {
                    return this.motionDetectorConfigListCache.Clone();
                }
            }

            List<MotionDetectorConfig> res = new List<MotionDetectorConfig>();
            HttpWebRequest webRequest = null;
            CameraResponse response = null;
            try
            {
                string requestString = string.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group={1}",
                    this._conString.Host, GetMotionDetectionGroupRequestString());
                webRequest = HttpSource.GetWebRequestUseCredentionals(requestString, this._conString);
                response = new CameraResponse(webRequest);

                res = GetMotionDetectorConfigListByResponse(response.BodyLines);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(conString,
                "GetMotionDetectorConfigList", ex, "");
            }
            finally
            {
                if (webRequest != null) webRequest.Abort(response);
            }

            // The cache is restamped only after a query completes, because a failure throws before
            // reaching here.
            this.lastTimeUpdateMotionDetectorConfigListCache = DateTime.Now;
            this.motionDetectorConfigListCache = res.Clone();

            return res;
        }

        /// <summary>
        /// Builds the group parameters for four detectors, used both by Connect and by the
        /// standalone detector query.
        /// </summary>
        private string GetMotionDetectionGroupRequestString()
        {
            string res = "";
            for (ushort detectorNumber = 0; detectorNumber < 4; ++detectorNumber)
            {
                res += string.Format("&group=Motion{0}", detectorNumber == 0 ? "" : detectorNumber.ToString());
                // Example: detector 0 adds Motion and Event.E1.Enabled, and detector 1 adds
                // Motion1 and Event.E10.Enabled. Detectors 2 and 3 add Motion2 with E11 and
                // Motion3 with E12, since the event index is the detector number plus 9 after the
                // first.
                res += string.Format("&group=Event.E{0}.Enabled", detectorNumber == 0 ? "1" : (detectorNumber + 9).ToString());
            }
            return res;
        }
        #endregion Переопределенные функции
    }
}
