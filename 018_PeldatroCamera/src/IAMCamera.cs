using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Data;
using Peldatro.DirectShowFilterInterfaces;
using Peldatro.RecordFileStream;
using VideoSource;
using Peldatro.MotionDetection;
using Peldatro.AudioFilter;
using Peldatro.CameraStream;
using Peldatro.Player;
using System.Threading;
using System.Drawing.Imaging;
using System.Drawing;

namespace Peldatro.Camera
{
    /// <summary>
    /// Описывает состояние видеопотока
    /// </summary>
    public enum StreamState
    {
        /// <summary>
        /// Undefined is a separate state from Stoped, so code that only checks for Started or
        /// Stoped must also handle a stream whose state is not known yet.
        /// </summary>
        Started, Stoped, Undefined,
        Stopped = Stoped, Disconnected = Stoped,
        /// <summary>The stream was requested from the device and its frames are awaited.</summary>
        Added,
        NotConnected,
        RECEIVE_WAIT_FIRST_FRAME = Added, RECEIVE_STOPPED = Stoped,
        StreamClosed = Stoped, Streaming = Started,
        CONNECT_BREAK = Stoped, Disconnect = Stoped, CONNECT_SUCCESS = Started, GetStreamOccured = NotConnected,
        stop = Stoped, NONE = Stoped, start = Started, Play = Started, RECEIVING = Started
    }

    /// <summary>
    /// Перечисление, содержащее список уровней привелегий для пользователя.
    /// </summary>
    /// <remarks>
    /// Биты кодируют такие привелегии.
    /// Первый - доступ к протоколу. 
    /// Второй - доступ к сервисной функции Join.
    /// Третий - доступ к сервисной фукнции Factory reset.
    /// Четвертый - доступ к сервисной фукнции Reboot.
    /// Пятый - доступ к сервисной функции MotionJPEG.
    /// Шестый - доступ к IEControl.
    /// </remarks>
    public enum UserSecurityLevelType : long
    {
        /// <summary>
        /// Уровень привелегий не обаружен
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Пользователь может только просматривать видеопоток.
        /// </summary>
        Viewer = 63,
        /// <summary>
        /// Пользователь может просматривать видеопоток и управлять камерой.
        /// </summary>
        Operator = 1599,
        /// <summary>
        /// Пользователь может просматривать видеопоток, но и управлять камерой и осуществлять доступ ко всем интерфейсам управления.
        /// </summary>
        Administrator = 2047,
        Admin = Administrator, admin = Administrator, Accepted = Administrator,
        User = Viewer, view = Viewer, Watcher = Viewer,
        оperator = Operator,
        Invalid = Unknown, pvm = Unknown,
        UNDEFINED = Unknown, SMALL_USER = Viewer, LARGE_USER = Operator, SUPER_USER = Administrator,
        VIEWER = Viewer, OPERATOR = Operator, ADMIN = Administrator,
        None = Unknown, Undefined = Unknown, USER_SECURITY_LEVEL_NONE = Unknown, NotChecked = Unknown, SEC_UNKNOWN = Unknown, unknown = Unknown,
        Auth = Operator, USER_SECURITY_LEVEL_CONFIG_READ = Operator,
        Administrators = Administrator, FullAccessRights = Administrator, USER_SECURITY_LEVEL_ALL = Administrator, DIOCtrl = Administrator
    }

    /// <summary>
    /// NotSupport marks a camera without this mode; it is not a third position of the switch, so
    /// only On and Off should ever be sent to a camera.
    /// </summary>
    public enum PortraitModeState
    {
        [Name("On")]
        On,
        [Name("Off")]
        Off,
        [Name("NotSupport")]
        NotSupport,
        Unsupported = NotSupport,
        OLD
    }

    /// <summary>
    /// Every camera delegate passes the camera itself as sender, so one handler can serve many
    /// cameras and tell them apart without extra state.
    /// </summary>
    public delegate void TemplateLoadingFinishedHandler(IAMCamera sender, bool status);
    /// <summary>
    /// percent is meant as a share of the template already loaded, from 0 to 100.
    /// </summary>
    public delegate void TemplateLoadingInProgressHandler(IAMCamera sender, int percent);
    public delegate void PlayerTypeChangedHandler(IAMCamera sender);
    /// <summary>
    /// tourNum is the number of the tour just started, the same value that TourStarted then
    /// returns.
    /// </summary>
    public delegate void TourStartedHandler(IAMCamera sender, int tourNum);
    public delegate void TourStopedHandler(IAMCamera sender);
    public delegate void StreamStateChangedHandler(IAMCamera sender, StreamState state);
    
    /// <summary>
    /// Представляет базовую реализацию интерфейса для общения с камерой.
    /// </summary>
    public interface IAMCamera : ICloneable, IDisposable
    {
        /// <summary>
        /// The capability flags below are read-only, so the UI checks them before it offers a PTZ,
        /// brush or lamp command.
        /// </summary>
        bool IsAutoStopPTZBrush { get; }
        bool IsHardwareTitleUsing { get; }
        IPTZController PtzController { get; set; }
        WasherConfiguration WasherConfiguration { get; }

        bool isPanSupported { get; }
        bool isTiltSupported { get; }
        bool isZoomSupported { get; }
        bool isFocusSupported { get; }
        bool isBrushSupported { get; }
        bool isLampSupported { get; }
        bool isEPTZSupported { get; }
        bool IsUpdatePTZProtocolSupported { get; }
        CameraSpecialParams SpecialParams { get; set; }
        /// <summary>
        /// The On flags switch audio and talk at run time. The Enabled flags are read-only and say
        /// whether they may be switched at all.
        /// </summary>
        bool IsAudioOn { get; set; }
        bool IsTalkOn { get; set; }
        bool IsAudioEnabled { get; }
        bool IsTalkEnabled { get; }

        /// <summary>
        /// ChannelNum picks the video channel on multi-channel devices, and GetCopyForChannel
        /// produces a copy with a different value here.
        /// </summary>
        uint ChannelNum { get; set; }
        /// <summary>
        /// CameraID is an int, while CamID below holds the database key as an object, so the two
        /// are not interchangeable.
        /// </summary>
        int CameraID { get; set; }
        VideoResolution CamResolution { get; }
        bool UserDisconnectedFlag { get; set; }
        event FrameRecivedHandler FrameRecived;
        event StatusChanged CamStatusChanged;
        event AudioDetectorSignalGetHandler AudioDetectorPacketReceived;
        event MotionDetectorPacketReceivedHandler MotionDetectorPacketReceived;
        event AlarmStatusChangedHandler MotionDetectorAlarm;
        event AlarmStatusChangedHandler InputAlarm;
        event AlarmStatusChangedHandler AudioDetectorAlarm;
        event FileUploadFinishedHandler FileUploadFinished;
        event TemplateLoadingFinishedHandler TemplateLoadingFinished;
        event TemplateLoadingInProgressHandler TemplateLoadingInProgress;
        event TourStartedHandler TourStartedHandlers;
        event TourStopedHandler TourStopedHandlers;
        event PlayerTypeChangedHandler PlayerTypeChanged;
        event FileUploadInProgressHandler FileUploadInProgress;
        event GetFrameStreamsInProgressHandler GetFrameStreamsInProgress;
        event ExternalEventRaiseHandler ExternalEventRaise;
        event FrameRecivedHandler CapitureAudioFrameRecived;
        event StreamStateChangedHandler StreamStateChanged;
        event AsyncCallExceptionHandler AsyncCallException;
        event CameraSettingsChangedHandler CameraSettingsChanged;
        event EventHandler<ChangeStateOutputContactEventArgs> ChangeStateOutputContact;
        IAMPTZ ptzCtrl { get; }
        /// <summary>
        /// Параметры камеры.
        /// </summary>
        ConString conString { get; set; }
        /// <summary>
        /// Текущее состояние камеры.
        /// </summary>
        ConStatus status { get; set; }
        /// <summary>
        /// Сетевые настройки камеры.
        /// </summary>
        CameraNetworkSettings NetworkSettings { get;  }
        /// <summary>
        /// Состояние видеопотока (запущен или нет).
        /// </summary>
        StreamState VideoStreamState { get; }
        /// <summary>
        /// Тип камеры. Определяет одной из возможных реализаций интерфейса. 
        /// </summary>
        CamType type { get; }
        /// <summary>
        /// ID камеры в базе данных.
        /// </summary>
        object CamID { get; set; }
        /// <summary>
        /// Имя устройства. Прочитанное из свойств устройства.
        /// </summary>
        string DeviceName { get; set; }
        /// <summary>
        /// Имя видеоканала (для устройств многоканальных). Прочитанное из свойств устройства.
        /// </summary>
        string ChannelName { get; set; }
        /// <summary>
        /// Группа устройств. Прочитанная с камеры. У разных типов камер может быть разной.
        /// </summary>
        string DeviceGroup { get; }
        /// <summary>
        /// МАС-адрес устройства.
        /// </summary>
        byte[] MacAddress { get; set; }

        /// <summary>
        /// The Raised flags and the LastTime values track the latest motion and input alarms, and
        /// they are raised through MotionDetectorAlarm and InputAlarm.
        /// </summary>
        bool IsMotionDetectionAlarmOnRaised { get; }
        bool IsInputDetectionAlarmOnRaised { get; }
        DateTime LastMotionDetectionAlarmTime { get; }
        DateTime LastInputDetectionAlarmTime { get; }

        /// <summary>
        /// Нужно ли реконнектить камеру.
        /// </summary>
        bool NeedReconnect { get; set; }

        /// <summary>
        /// Нужно ли ребутать камеру.
        /// </summary>
        bool NeedReboot { get;  }
        
        /// <summary>
        /// isCameraMoving is writable, so PTZ code that starts or stops movement must keep it in
        /// step with the camera.
        /// </summary>
        bool isCameraMoving { get; set; }

        /// <summary>
        /// Хранит внутри себя интервалы для ребута камеры.
        /// </summary>
        TimeSpan RebootInterval { get; }

        /// <summary>
        /// Текущий транспортный протокол, используемый текущей камерой.
        /// </summary>
        NET_PROTOCOL_TYPE Protocol { get; set; }
        /// <summary>
        /// Хранит модель камеры.
        /// </summary>
        string CamModel { get; set; }
        
        /// <summary>
        /// Check IsCamModelEmpty before using CamModel to choose model-specific behaviour.
        /// </summary>
        bool IsCamModelEmpty { get; }
        
        /// <summary>
        /// Возвращает текущую, отображаемую в данный момент скорость отображения кадров видеопотока
        /// </summary>
        int FPS { get; }
        /// <summary>
        /// Возвращает максимальную скорость отображения кадров для данной камеры, при данных сетевых настройках и данном разрешении
        /// </summary>
        int MaxFPS { get; }
        /// <summary>
        /// IsMaxResolution together with MaxFPS describes the current resolution, so both can
        /// change when the video settings change.
        /// </summary>
        bool IsMaxResolution { get; }

        /// <summary>
        /// Хранит текст заголовка для текущей, установленной в VMS модели.
        /// </summary>
        string CameraTitle { get; }


        /// <summary>
        /// Определяет наличие сенсора
        /// </summary>
        bool IsSensorSupport { get; }

        /// <summary>
        /// IsOutputSensorSupported covers output contacts, while IsSensorSupport covers the input
        /// sensor.
        /// </summary>
        bool IsOutputSensorSupported { get; }
         
        /// <summary>
        /// Определяет детектор движения
        /// </summary>
        bool IsMotionDetectorSupport { get; }
        
        /// <summary>
        /// Данные с плашки.
        /// </summary>
        CameraNote Note { get; }

        Peldatro.CameraStream.StreamInfo StreamInfo { get; }
        /// <summary>
        /// SecurityLevel holds the level already found, while GetUserSecurityLevel queries it.
        /// Levels are bit masks: Viewer 63 is binary 111111 (the six listed bits), Administrator
        /// 2047 sets eleven bits, and Operator 1599 is 63 + 512 + 1024.
        /// </summary>
        UserSecurityLevelType SecurityLevel { get; }

        FirmwareVersion FirmwareVersion { get; }
        FirmwareVersion WebServerVersion { get; }
        FirmwareVersion ActivexVersion { get; }

        bool EnableGetMacByARP { get; set; }

        bool IsZenrorelGroup { get; }

        /// <summary>
        /// Перечисляет детекторы движенияc которыми может работать данная камера
        /// </summary>
        IEnumerable<MotionDetectorState> AvailableStates { get; }

        /// <summary>
        /// RefreshAvailableProfiles refills this list from the camera, and CurrentProfile should be
        /// one of its items.
        /// </summary>
        List<ProfileInfo> AvailableProfiles { get; set; }

        void RefreshAvailableProfiles();

        ProfileInfo CurrentProfile { get; set; }

        /// <summary>
        /// Ключ по которому сохраняется профиль для отображения на полноэкранном мониторе
        /// </summary>
        string DisplayOnMultyScreenProfileKey { get; set; }

        /// <summary>
        /// Ключ по которому сохраняется профиль для отображения на нескольких мониторах
        /// </summary>
        string DisplayOnFullScreenProfileKey { get; set; }

      

        bool IsAudioSupported { get; }

        bool IsOutAudioSupported { get; }

        /// <summary>
        /// CommonProgramDelay is a ushort, so values range from 0 to 65535.
        /// </summary>
        ushort CommonProgramDelay { get; set; }
        /// <summary>
        /// Указывает интерком камера или нет.
        /// </summary>
        bool IsIntercom { get; }

        bool IsAutoRebootAfterDefaultReset { get; }

        /// <summary>
        /// The Get/Set/Save/RollBack group lets image settings be tried live and then either kept
        /// with Save or undone with RollBack.
        /// </summary>
        IAMImageOptions GetImageOptions();

        HHERR_CODE SetImageOptions(IAMImageOptions opt);

        HHERR_CODE SaveImageOptions();

        HHERR_CODE RollBackImageOptions();

        IAMNetworkOptions GetNetworkConfig();

        HHERR_CODE SetNetworkConfig(IAMNetworkOptions opt);

        List<IAMUserOptions> GetUserConfig();

        /// <summary>
        /// The list overload writes all users at once, while the single overload writes one user.
        /// </summary>
        HHERR_CODE SetUserConfig(List<IAMUserOptions> opt);

        HHERR_CODE SetUserConfig(IAMUserOptions opt);

        IAMSysOptions GetSysConfig();

        HHERR_CODE SetSysConfig(IAMSysOptions opt);

        IAMVideoOptions GetVideoConfig();
        
        HHERR_CODE SetVideoConfig(IAMVideoOptions opt);

        DialogResult ConfigureVideo(IntPtr parent);

        void ConfigureImage(IntPtr parent);
        
        HHERR_CODE SetOSDConfig(IAMTextOverlay opt);
        
        IAMTextOverlay GetOSDConfig();

        HHERR_CODE ConfigureSensor(IntPtr parent);
        
        HHERR_CODE SetDateTime(DateTime dt);

        /// <summary>
        /// LoadTemplate reports progress and the final result through TemplateLoadingInProgress and
        /// TemplateLoadingFinished.
        /// </summary>
        HHERR_CODE LoadTemplate(List<SettingsItemDescription> template);

        List<SettingsItemDescription> GetTemplate();

        /// <summary>
        /// Создает видеопоток
        /// </summary>
        /// <returns>код ошибки или ERR_CODE.SUCCESS</returns>
        HHERR_CODE GetVideoStream();

        /// <summary>
        /// CloseVideoStream is the counterpart of GetVideoStream, and IsNeedCloseVideoStream tells
        /// whether a stream is open to close.
        /// </summary>
        void CloseVideoStream();

        /// <summary>
        /// Each DataRow in inPresetOpt describes one step of the tour, and number becomes the value
        /// of TourStarted.
        /// </summary>
        void StartTour(System.Data.DataRow[] inPresetOpt, int number);

        void StopTour();

        /// <summary>
        /// BreakTour is a separate call from StopTour, and only StopTour states its purpose by
        /// name.
        /// </summary>
        void BreakTour();
       /// <summary>
       /// Указывает, какой тур запущен в данный момент.
       /// </summary>
       /// <remarks>
       /// -1, если тур не запущен, иначе содержит номер стартанутого тура.
       /// </remarks>
        int TourStarted { get; }
        /// <summary>
        /// UserPTZLastTimeAction records the last manual PTZ command, so tour or preset logic can
        /// compare against it.
        /// </summary>
        DateTime UserPTZLastTimeAction { get; set; }
        PTZProtocolConfig GetPTZProtocolConfig();
        HHERR_CODE SetPTZProtocolConfig(PTZProtocolConfig data);
        HHERR_CODE UploadPTZProtocol(string path);
        /// <summary>
        /// PresetConfig is the DataSet that IPTZController.GetData and SetData exchange for this
        /// camera.
        /// </summary>
        DataSet PresetConfig { get; set; }
        PTZAction ActionOnPTZEvent { get; set; }
        void StartWasherAndBrush();
        bool Lamp { get; set; }
        bool Brush { get; set; }
        IOutputContactProgram[] OutputContactProgramList { get; }
        /// <summary>
        /// numberContact defaults to 0, the first output contact, so single-contact cameras can
        /// omit it.
        /// </summary>
        void CloseOutputContact(int numberContact = 0);
        /// <summary>
        /// close set to true closes the contact and false opens it. The result is an error code
        /// rather than an exception.
        /// </summary>
        HHERR_CODE SetOutputPinState(bool close, int numberContact = 0);
        /// <summary>
        /// Возвращает процент готовности загружаемого файла.
        /// </summary>
        /// <param name="path">Путь к файлу.</param>
        /// <returns></returns>
        int GetUploadProgress(string path);

        /// <summary>
        /// Создает копию текущей камеры с проставленным номером канала у копии
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        IAMCamera GetCopyForChannel(UInt32 channel);

        /// <summary>
        /// Создает копию текущей камеры для заданного профиля
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        IAMCamera GetCopyForProfile(Int32 profile);

        /// <summary>
        /// Перевести камеру в состояние DStatus.Connected
        /// </summary>
        /// <param name="conString">Параметры подключения камеры</param>
        /// <returns>Код ошибки или ERR_CODE.SUCCESS</returns>
        HHERR_CODE Connect(ConString conString);
        /// <summary>
        /// Перевести камеру в состояние DStatus.Connected
        /// </summary>
        /// <returns>Код ошибки или ERR_CODE.SUCCESS</returns>
        HHERR_CODE Connect();
        /// <summary>
        /// Disconnect is the counterpart of both Connect overloads. UserDisconnectedFlag marks a
        /// disconnect the user asked for.
        /// </summary>
        HHERR_CODE Disconnect();

        HHERR_CODE FillCamInfo();

        /// <summary>
        /// rebootInterval matches the RebootInterval property that NeedReboot relies on.
        /// </summary>
        HHERR_CODE RebootCam(TimeSpan rebootInterval);

        /// <summary>
        /// delay is an int with no unit in the signature; ReconnectVideoStream takes a TimeSpan
        /// instead.
        /// </summary>
        void ReconnectCam(int delay);

        void ReconnectVideoStream(TimeSpan timeout);

        /// <summary>
        /// Создает потоки видео и аудио
        /// </summary>
        /// <param name="timeout"></param>
        void GetVideoStreamWithConnect(TimeSpan timeout);

        /// <summary>
        /// Создает поток видео, аудио и производит дополнительные настройки
        /// </summary>
        /// <param name="functions"></param>
        /// <param name="timeout"></param>
        void ConnectWithAdditionalFunction(ConnectAdditionalFunction functions, TimeSpan timeout);

        /// <summary>
        /// регулировки изображения по умолчанию
        /// </summary>
        /// <returns></returns>
        IAMImageOptions SetDefaultImageSet();
        /// <summary>
        /// The audio start and stop methods return int codes rather than HHERR_CODE, so their
        /// results are not checked the same way as the other calls.
        /// </summary>
        int StartAudio();
        int StopAudio();
        int StartOutAudio();
        int StopOutAudio();

        bool IsNeedCloseVideoStream();

        /// <summary>
        /// Извлекает информацию из камеры в объект AudioVideoStreamParameters.
        /// </summary>
        /// <returns></returns>
        AudioVideoStreamParameters GetCapitureAudioSettings();

        /// <summary>
        /// The single config and the list both describe motion detection. Cameras with several
        /// detector areas use the list form.
        /// </summary>
        MotionDetectorConfig GetMotionDetectorConfig();

        void SetMotionDetectorConfig(MotionDetectorConfig config);

        List<MotionDetectorConfig> GetMotionDetectorConfigList();

        void SetMotionDetectorConfigList(List<MotionDetectorConfig> config);

        /// <summary>
        /// Read and Write must use the same field order in the stream, or saved parameters will not
        /// restore.
        /// </summary>
        void ReadCameraTypeParameters(System.IO.MemoryStream stream);

        void WriteCameraTypeParameters(System.IO.MemoryStream stream);

        /// <summary>
        /// RestoreFromRepository fills the camera from a stored database row and does not query the
        /// device.
        /// </summary>
        void RestoreFromRepository(DataRow camInfo);

        /// <summary>
        /// Снимает фото с видеопотока.
        /// </summary>
        /// <returns></returns>
        Bitmap GetPicture();

        bool IsPictureCapturingOn { get; set; }

        /// <summary>
        /// On failure, allowRule and restrictedChar are filled so the caller can explain why the
        /// title was rejected.
        /// </summary>
        bool CheckTitle(string title, ref string allowRule, ref string restrictedChar);

        FirmwareType[] GetFirmwareTypes();

        void UpdateFirmware(string file);

        bool IsFirmwareVersionCheck { get; set; }

        bool AuthorizationParamValidate(ConString conStr);

        /// <summary>
        /// The three Check methods can be run one after another on the same file before
        /// UpdateFirmware is called.
        /// </summary>
        CheckFirmwareStates CheckFirmwareFile(string file);

        CheckFirmwareStates CheckFirmwareModel(string file);

        CheckFirmwareStates CheckFirmwareVersion(string file);

        IAMDefaultConnectOptions GetDefaultConnectOptions();

        /// <summary>
        /// When isNetworkSettingsNotChange is true, the defaults are applied while the network
        /// settings are left as they are.
        /// </summary>
        void SetDefaultParameter(bool isNetworkSettingsNotChange = false);
        
        object OnExternalEventRaise(object sender, VideoSource.ExternalEventType eventType, object[] param);

        UserSecurityLevelType GetUserSecurityLevel();

        IAMPlayer GetVideoPlayer();

        /// <summary>
        /// Both streams and descriptor are always assigned because they are out parameters, even
        /// when an error code is returned.
        /// </summary>
        HHERR_CODE GetFrameStreams(TimeSpanBound interval, out List<FrameStream> streams, out DataTable descriptor, bool snapshot);

        IAMRecorder GetRecorder();

        /// <summary>
        /// AwaitReconnectEvent is a ManualResetEventSlim, so once it is set, every waiter passes
        /// until it is reset.
        /// </summary>
        ManualResetEventSlim AwaitReconnectEvent { get; }

        void OpenWithIE();

        /// <summary>
        /// Устанавливает настройки детектора звука
        /// </summary>
        AudioDetectorSettings AudioDetectorSettings { get; set; }

        /// <summary>
        /// Указывает запущен ли детектор звука.
        /// </summary>
        bool IsAudioDetectorEnable { get; set; }
        /// <summary>
        /// imageData is passed by ref so the callee can replace the array. When imageFormat is
        /// null, the implementation picks the format.
        /// </summary>
        int GetImage(ref byte[] imageData, ImageFormat imageFormat = null);
    }

    #region Factory

    /// <summary>
    /// Объект фабрики для поиска и создания камер.
    /// </summary>
    public interface IAMCameraManager
    {
        /// <summary>
        /// Ищет камеры. Вызывает потребителя при нахождении камеры.
        /// </summary>
        /// <param name="oneSearchTimeOut">Таймаут одного поиска, поиски выполняются последовательно.</param>
        /// <param name="FindCamera">ссылка на потребителя.</param>
        /// <param name="param">Параметр потребителя</param>
        void SearchAllCam(uint oneSearchTimeOut, FindCam FindCamera, object param);
        
        /// <summary>
        /// CreateCamera takes no parameters, so connection details are supplied later through
        /// conString or Connect.
        /// </summary>
        IAMCamera CreateCamera();
    }

    #endregion

    /// <summary>
    /// Описывает интерфейс для управления подключенной камерой.
    /// </summary>
    /// <remarks>
    /// Здесь собраны все возможные независимые операции, что позволяет в абстрактной реализации управления камерами
    /// сконструировать виды поведения камер.
    /// </remarks>
    public interface IAMPTZ : IDisposable
    {
        /// <summary>
        /// Each movement command has its own Stop counterpart, and Stop halts all movement.
        /// </summary>
        HHERR_CODE Up(int speed);
        HHERR_CODE Down(int speed);
        HHERR_CODE Left(int speed);
        HHERR_CODE Right(int speed);
        HHERR_CODE Stop();
        HHERR_CODE StopUp();
        HHERR_CODE StopDown();
        HHERR_CODE StopLeft();
        HHERR_CODE StopRight();
        HHERR_CODE ZoomPlus();
        HHERR_CODE ZoomMinus();
        HHERR_CODE IrisPlus();
        HHERR_CODE IrisMinus();
        HHERR_CODE FocusPlus();
        HHERR_CODE FocusMinus();
        HHERR_CODE StopZoomPlus();
        HHERR_CODE StopZoomMinus();
        HHERR_CODE StopIrisPlus();
        HHERR_CODE StopIrisMinus();
        HHERR_CODE StopFocusPlus();
        HHERR_CODE StopFocusMinus();
        HHERR_CODE BrushOn();
        HHERR_CODE BrushOff();
        HHERR_CODE LampOn();
        HHERR_CODE LampOff();
        HHERR_CODE AutoFocus();
        /// <summary>
        /// FixedPreset saves the current position under id, and GoToPreset and RemovePreset use the
        /// same id.
        /// </summary>
        HHERR_CODE FixedPreset(int id);
        HHERR_CODE RemovePreset(int id);
        HHERR_CODE GoToPreset(int id);
    }

    public interface IAMRecorder : IDisposable
    {
        WrittenFile OpenFile(string dirPath, string filePrefix, ContainerFormat containerFormat);

        WrittenFile OpenFile(string fileName, ContainerFormat containerFormat);

        /// <summary>
        /// The pre-buffer holds frames before a file is opened. FlushPreBuffer writes up to
        /// bufferLength of them into the file.
        /// </summary>
        void CreatePreBuffer(int capacity);

        void FlushPreBuffer(WrittenFile fileShell, int bufferLength);

        void WriteFrame(WrittenFile fileShell, object frameData);

        void WriteFrame(WrittenFile fileShell, object frameData, Object[] titleData);

        void CloseFile(WrittenFile fileShell);

        void PlaceFrameToPreBuffer(object frameData);

        void ClearPreBuffer();

        TargetVideoFormat TargetVideoFormat { get; set; }

        bool IsVideoEnabled { get; set; }

        bool IsAudioEnabled { get; set; }

        /// <summary>
        /// CreateOptionalAudioStream returns the stream index that WriteOptionalAudioFrame expects
        /// as audioStreamItem.
        /// </summary>
        int CreateOptionalAudioStream(WrittenFile fileShell, AudioVideoStreamParameters avParams);

        int CreateOptionalAudioStream(WrittenFile fileShell, StreamFormat format, int samplesPerSec, int bitsPerSample);

        void WriteOptionalAudioFrame(WrittenFile fileShell, int audioStreamItem, Object frameData);

        void Reset();
    }
}
