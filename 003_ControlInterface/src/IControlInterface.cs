/*
 * Declares the operations a client uses to drive the recording service: camera search and device
 * creation, configuration and application settings, starting and stopping recording, video archive
 * queries returned as DataTable, event log access, the user message queue, per-camera runtime
 * status and audio-detector control. RecordServiceContext obtains a remoting proxy to this
 * interface and calls GetStatus on it as a liveness check, treating any exception as a lost
 * connection, so every member here can throw when the service is unreachable. RuntimeCamStatus is
 * the per-camera snapshot returned by GetRuntimeStatus. ExternalEventArgs packs the values of the
 * three-argument OnExternalEventRaise together with a connection string.
 */
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Peldatro.Camera;
using VideoSource;
using System.Net.Sockets;
using Peldatro.ErrorHandling;
using System.Data;
using Peldatro.AudioFilter;

namespace ControlInterface
{
    /// <summary>
    /// GuidAttribute pins the interface identity for COM interop; changing this value changes the
    /// identity clients bind to.
    /// </summary>
    [Guid("8957A194-5FDA-43dd-B12A-CE0D42FA06EA")]
    public interface IControlInterface
    {
        /// <summary>
        /// Поиск камер
        /// </summary>
        List<IAMCamera> Search();

        /// <summary>
        /// Возвращает текущую конфигурацию
        /// </summary>
        List<Configuration> GetConfiguration();

        /// <summary>
        /// Возвращает список профилей заданного устройства
        /// </summary>
        /// <param name="ip">IP объекта</param>
        /// <param name="port">Порт объекта</param>
        List<ProfileInfo> GetCamProfiles(string ip, ushort port);

        /// <summary>
        /// Активировать запись
        /// </summary>
        void StartAllRecord();

        /// <summary>
        /// Окончить запись
        /// </summary>
        void StopAllRecord();

        /// <summary>
        /// Возвращает состояние записи
        /// </summary>
        bool GetStatus();

        /// <summary>
        /// Функция записывает в файл ключей символ
        /// </summary>
        /// <param name="op">Операция с ключем(0-запрос,1-запись1,2-запись2)</param>
        /// <param name="buf">Указатель на запись</param>
        /// <param name="buflen">Длина записи</param>
        void WriteKeyFile(int op, byte[] buf, int buflen);

        /// <summary>
        /// Возвращает кол-во доступных для записи камер
        /// </summary>
        int GetAvalCamNum();

        /// <summary>
        /// В процессе работает с БД SendRequest для выборки следующего sn 
        /// иначе осуществляет вставку записи в таблицу
        /// </summary>
        IAMCamera CamQuery(IAMCamera target);

        /// <summary>
        /// Функция проверки соответствия строки подключения
        /// </summary>
        /// <param name="value">Строка подключения</param>
        /// <returns>Объект UserMessage, содержащий, в случае ошибки, описание ошибки или null иначе</returns>
        UserMessage CheckConnectionString(ConString value);

        /// <summary>
        /// Создает экземпляр объекта Peldatro.Camera.IAMCamera, подключенного к видеосерверу
        /// </summary>
        /// <param name="conString">Строка подключения к видеосерверу</param>
        IAMCamera CreateDevice(ConString conString);

        /// <summary>
        /// Устанавливает конфигурацию записывающей камеры
        /// </summary>
        /// <param name="appSettings">Настройки</param>
        void SetAppSettings(AppSettings appSettings);

        /// <summary>
        /// Устанавливает конфигурацию записывающей камеры
        /// </summary>
        FailedObjects SetAppSettings(AppSettings appSettings, List<Configuration> newConfigs);

        /// <summary>
        /// Возвращает текущую конфигурацию записывающей камеры
        /// </summary>
        AppSettings GetAppSettings();

        /// <summary>
        /// Устанавливает интервал собъней
        /// </summary>
        /// <param name="newInterval">Интервал ожидания</param>
        void SetLogKillInterval(int newInterval);

        bool VariableMediacontainer();

        /// <summary>
        /// Возвращает таблицу архива видеозаписей
        /// </summary>
        DataTable GetVideoArchive();

        /// <summary>
        /// The archive queries below narrow step by step: the cameras of a group, then the dates
        /// for one camera, then the destinations for one camera and date, each returned as a
        /// DataTable.
        /// </summary>
        DataTable GetCameraListFromVideoArchive(string cameraGroup);

        DataTable GetDateListForCameraFromVideoArchive(IAMCamera camera);

        DataTable GetDestinationListForDateCameraFromVideoArchive(IAMCamera camera, DateTime date);

        /// <summary>
        /// Возвращает таблицу архива видеозаписей для указанной группы камер
        /// </summary>
        /// <param name="cameraGroup">Группа камер</param>
        DataTable GetVideoArchive(string cameraGroup);

        /// <summary>
        /// Возвращает таблицу архива видеозаписей для указанной камеры
        /// </summary>
        /// <param name="camera">Объект камера</param>
        DataTable GetVideoArchive(IAMCamera camera);

        /// <summary>
        /// Возвращает таблицу архива видеозаписей для указанной камеры
        /// и указанной директории
        /// </summary>
        /// <param name="camera">Объект камера</param>
        /// <param name="dir">Директория</param>
        DataTable GetVideoArchive(IAMCamera camera, string dir);

        /// <summary>
        /// Возвращает таблицу архива видеозаписей для указанной камеры
        /// указанной директории и за указанную дату
        /// </summary>
        /// <param name="camera">Объект камера</param>
        /// <param name="dir">Директория</param>
        /// <param name="date">Дата</param>
        DataTable GetVideoArchive(IAMCamera camera, string dir, DateTime date);

        /// <summary>
        /// Получает имя файла журнала с событиями
        /// </summary>
        string GetEventsLogName();

        /// <summary>
        /// Получает объект считывающего журнал с событиями
        /// </summary>
        TemporaryFileReader GetErrorLogReader();

        /// <summary>
        /// Получает текущее сообщения в очереди
        /// </summary>
        UserMessage GetNextUserMessage();

        /// <summary>
        /// Возвращает текущее состояние камер
        /// </summary>
        List<RuntimeCamStatus> GetRuntimeStatus();

        /// <summary>
        /// Производит очистку файла журнала событий
        /// </summary>
        /// <param name="dtBegin">Дата начала, события старше которой будут удалены</param>
        /// <param name="dtEnd">Дата окончания, события позже которой будут удалены</param>
        /// <returns>Результат очистки</returns>
        CleaningResult ErrorLogCleanUp(DateTime dtBegin, DateTime dtEnd);

        /// <summary>
        /// The camera is identified by its MAC address as a string and the frame travels as a plain
        /// object, so both sides must agree on its concrete type, which must also be marshalable to
        /// cross the remoting boundary.
        /// </summary>
        void SendAudioFrame(string camMacAddressString, object audioFrame);

        /// <summary>
        /// Takes the same three values that ExternalEventArgs holds, without the connection string
        /// that the args object adds.
        /// </summary>
        void OnExternalEventRaise(String camMacAddressString, ExternalEventType eventType, object[] param);

        /// <summary>
        /// ExternalEventArgs is marked Serializable and is not a MarshalByRefObject, so remoting
        /// passes it by value.
        /// </summary>
        void OnExternalEventRaise(ExternalEventArgs args);

        void KillService();

        /// <summary>
        /// The RecordDirectory argument carries the folder path together with its login and
        /// password, and the answer is a single flag.
        /// </summary>
        bool CheckFolder(RecordDirectory rd);

        /// <summary>
        /// This is the only event on the interface; over a remoting proxy the subscriber has to be
        /// reachable from the service, since the service invokes the handler.
        /// </summary>
        event AudioDetectorSignalGetHandler AudioDetectorPacketReceived;

        /// <summary>
        /// The audio-detector members take a configuration ID string rather than a camera object;
        /// Configuration carries such an ID in ConfigurationID, and its Clone keeps it.
        /// </summary>
        void SetAudioDetectorSettings(string configurationID, AudioDetectorSettings settings);

        AudioDetectorSettings GetAudioDetectorSettings(string configurationID);

        /// <summary>
        /// Connect and Disconnect form a pair keyed by the same configuration ID.
        /// </summary>
        void ConnectAudioDetector(string configurationID);

        void DisconnectAudioDetector(string configurationID);

        bool IsDeviceSupportAudio(string configurationID);
    }

    //Исходя из полей класса заполняем код к сообщения
    [Serializable]
    [DataContract(Name = "DeviceСondition")]
    public class RuntimeCamStatus
    {
        /// <summary>
        /// Each DataMember gives a wire name that differs from the field name (recDir is sent as
        /// "Directory", curCamStatus as "DeviceStatus"). Fields can therefore be renamed without
        /// changing the contract, but changing a Name breaks existing consumers.
        /// </summary>
        [DataMember(Name = "IP")]
        public String ip; //IP камеры подключенной
        [DataMember(Name = "Channel")]
        public uint channel; //Канал камеры подключенной
        [DataMember(Name = "Port")]
        public ushort port; //Порт камеры подключенной
        [DataMember(Name = "Group")]
        public String Group; //Название группы конфигурации камеры подключенной к системе
        [DataMember(Name = "Directory")]
        public String recDir; //Папка записи камеры подключенной
        [DataMember(Name = "DeviceStatus")]
        public ConStatus curCamStatus; //Текущее состояние камеры подключенной
        /// <summary>
        /// IgnoreDataMember keeps this flag out of the data contract, while binary serialization
        /// through [Serializable] still carries it.
        /// </summary>
        [IgnoreDataMember]
        public bool bNoHDDSpace; //Отсутствует свободное место на указанной папке записи
        [DataMember(Name = "IOErrorOccured")]
        public bool bIOErrorOccured; //Произошла ошибка в процессе записи
        [DataMember(Name = "LastError")]
        public String lastFatalErrorMessage; //Произошла фатальная ошибка
        [DataMember(Name = "RecordingByMotionDetection")]
        public bool bRMDoccured;   //Запись вызвана сигналом детектора движений
        [DataMember(Name = "RecordingBySensor")]
        public bool bRAIoccured;   //Запись вызвана сигналом датчика
        [DataMember(Name = "RecordingByDuplexAudio")]
        public bool bDAOoccured;   //Запись вызвана дуплексной связью
        [DataMember(Name = "RecordingByAudioDetection")]
        public bool bAudioDetectionOccured;   //Запись вызвана детектором звука
        /// <summary>
        /// Until it is set this holds DateTime.MinValue, the default for the field.
        /// </summary>
        [DataMember(Name = "LastFrameTime")]
        public DateTime lastFrameTime; //Время получения последнего кадра с камеры
        [DataMember(Name = "IsRecording")]
        public bool bRecord; //Ведется ли запись на камеру подключенную к системе
        /// <summary>
        /// Like bNoHDDSpace, this flag is left out of the data contract.
        /// </summary>
        [IgnoreDataMember]
        public bool bCurrentScheduleTaskIsNULL; //CurrentScheduleTask равен нулю. 
        [DataMember(Name = "IsIntercom")]
        public bool isIntercom; // Intercom camera or not.
        /// <summary>
        /// These two start as empty strings, so they are non-null unless set to null; every other
        /// reference field starts null.
        /// </summary>
        [DataMember(Name = "DeviceName")]
        public String deviceName = ""; //Device name came from recording service.
        [DataMember(Name = "DeviceModel")]
        public String deviceModel = ""; //Device model came from recording service.

        /// <summary>
        /// Leaves every field at its default: false, zero, null or DateTime.MinValue, plus the two
        /// empty strings above.
        /// </summary>
        public RuntimeCamStatus()
        {
        }
    }

    /// <summary>
    /// Plain carrier for an external camera event. The constructor stores each argument as given,
    /// so the param array is shared with the caller, not copied.
    /// </summary>
    [Serializable]
    public class ExternalEventArgs
    {
        public String camMacAddressString;
        public ExternalEventType eventType;
        public Object[] param;
        /// <summary>
        /// The connection string is carried in addition to the MAC address and is not taken by the
        /// three-argument OnExternalEventRaise.
        /// </summary>
        public ConString conString;

        public ExternalEventArgs(String camMacAddressString, ExternalEventType eventType, Object[] param, ConString conString)
        {
            this.camMacAddressString = camMacAddressString;
            this.eventType = eventType;
            this.param = param;
            this.conString = conString;
        }
    }
}
