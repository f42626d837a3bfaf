using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Imaging;

using SCamera = Peldatro.CameraStream;
using Peldatro.CameraStream;

namespace Peldatro.Camera
{
	/// <summary>
	/// The frame is passed untyped, so each handler must know its actual type.
	/// </summary>
	public delegate void FrameRecivedHandler(object sender, object frameData);

    public delegate void AvailableProfileChanged(object sender, AvailableProfileOperation e);

    /// <summary>
    /// The extra arguments in param depend on eventType.
    /// </summary>
    public delegate void ExternalEventRaiseHandler(object sender, VideoSource.ExternalEventType eventType, params object[] param);

    public delegate void CameraSettingsChangedHandler(IAMCamera sender, List<SettingsItemDescription> settings);

    public delegate void AsyncCallExceptionHandler(IAMCamera sender, ExceptionDescription description);

    /// <summary>
    /// Reports how far the upload of the file at path has got, as a percentage.
    /// </summary>
    public delegate void FileUploadInProgressHandler(IAMCamera sender, string path, int percent);

    /// <summary>
    /// Raised once the upload of the file at path ends. status tells whether it succeeded.
    /// </summary>
    public delegate void FileUploadFinishedHandler(IAMCamera sender, string path, bool status);

    public delegate void GetFrameStreamsInProgressHandler(IAMCamera sender, GetFrameStreamsInProgressArgs args);

    /// <summary>
	/// Делегат для подключения камеры
	/// </summary>
	public delegate IAMCamera ConnectCamEventHandler(object sender, VideoSource.ConString cString, VideoSource.CamType camType);

	/// <summary>
	/// Делегат для поиска камер
	/// </summary>
	public delegate object FindCam(IAMCamera FindedCam, object param);

	/// <summary>
	/// Делегат для добавления пресета в тур
	/// </summary>
	public delegate void AddPresetToTour(int presetNum);

    /// <summary>
    /// Undefined is the last member, so default(AvailableProfileOperation) is ProfileAdded, not
    /// Undefined.
    /// </summary>
    public enum AvailableProfileOperation
    {
        /// <summary>
        /// Профиль добавлен
        /// </summary>
        ProfileAdded,
        AddedProfile = ProfileAdded,
        Order,

        /// <summary>
        /// Профиль удалён
        /// </summary>
        ProfileDeleted,

        /// <summary>
        /// Разрешение профиля изменено
        /// </summary>
        ResolutionChanged,

        /// <summary>
        /// Undefined
        /// </summary>
        Undefined
    }

    /// <summary>
    /// Compatible is the first member, so an unset value reads as Compatible rather than Unknown.
    /// </summary>
    public enum CheckFirmwareStates
    {
        /// <summary>
        /// Ревизия ПО совместима с SAFE API
        /// </summary>
        Compatible,
        CheckFirmwareVersionOK = Compatible,

        /// <summary>
        /// Не известно
        /// </summary>
        Unknown,

        /// <summary>
        /// Ревизия ПО не совместима с SAFE API
        /// </summary>
        Uncompatible,
        Undefined,
        Success = Compatible, Warning = Unknown, Error = Uncompatible
    }

    /// <summary>
    /// The numbers are explicit, so reordering members does not change their values. The default
    /// value is Undefined.
    /// </summary>
    public enum ConnectionMethods
    {
        /// <summary>
        /// Неопределённый
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Проводная сеть (Ethernet)
        /// </summary>
        LAN = 1,

        /// <summary>
        /// Беспроводная сеть
        /// </summary>
        WiFi = 2,

        /// <summary>
        /// Подключена к серверу, к которому подключена камера
        /// </summary>
        NAT=3,
        LAN_IN_WIFI = 4,
        cmSocketInformational = 5,
        // the same methods under the names other driver versions use
        UNDEFINED = Undefined, NotDefined = Undefined, NotDetected = Undefined,
        NotConnected = Undefined, cmNone = Undefined,
        ConnectedByLAN = LAN, NetInterface = LAN,
        WIFI = WiFi, Wifi = WiFi, ConnuectedByWifi = WiFi, WlanInterface = WiFi
    } 

    /// <summary>
	/// Источник тревоги
	/// </summary>
	public enum AlarmType
	{
        /// <summary>
        /// Неопределено
        /// </summary>
        Undefined,

		/// <summary>
		/// Тревога - детектор движения
		/// </summary>
		MotionDetector,

		/// <summary>
		/// Тревога - аудио детектор
		/// </summary>
		AudioDetector,

		/// <summary>
		/// Тревога - входной датчик (ALARM IN)
		/// </summary>
		InputDetector,

        Button,
        // the same sources under the names other driver versions use
        Motion = MotionDetector, MotionAlarm = MotionDetector, MotionDetectionAlarm = MotionDetector,
        Sensor = InputDetector, InputDetectionAlarm = InputDetector, GpioInputStart = InputDetector,
        MotionDetection = MotionDetector, SensorAlarm = InputDetector
	};

    /// <summary>
    /// Описывает контейнер для видеопотока
    /// </summary>
    public enum ContainerFormat
    {
        /// <summary>
        /// Родной контейнер (сюда операции записи и т.д)
        /// </summary>
        Native,

        /// <summary>
        /// Выберет контейнер для записи авишек
        /// </summary>
        Avi,

        /// <summary>
        /// Формат безопасного архива навмей
        /// </summary>
        Dravinia,
        HH_M4V,
        HH_MP4,
        PS,
        StandardUTC,
        MP6,
        cnMRSW,
        unknown,
        AVI = Avi, cnAVI = Avi, DRAVINIA = Dravinia, RW_Unknow = unknown
    }

    /// <summary>
    /// Members are powers of two and can be combined. For example, VideoStream | MotionDetector has
    /// the value 3. None is 0 and is never set as a flag, so test it by comparing the whole value
    /// with None.
    /// </summary>
    [Flags]
    public enum ConnectAdditionalFunction
    {
        /// <summary>
        /// Не использовать дополнительные функции. (Только команды и датчики, ИК, трансляция)
        /// </summary>
        None = 0,

        /// <summary>
        /// Видеопоток
        /// </summary>
        VideoStream = 1,
        OpenVideo = VideoStream, GetVideoStream = VideoStream,

        /// <summary>
        /// Детектор движений
        /// </summary>
        MotionDetector = 2,

        /// <summary>
        /// Детектор движений суглушением движка проигрывателя при отсутствии движений
        /// </summary>
        MotionDetectorWithoutAutoSwitch = 4
    }

    /// <summary>
    /// Делегат для обработки изменения статуса тревоги
    /// </summary>
    public delegate void AlarmStatusChangedHandler(object sender, AlarmStatusChangedArgs args);

}
