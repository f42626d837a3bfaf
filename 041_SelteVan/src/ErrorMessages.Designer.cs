namespace SelteVan {
    /// <summary>
    ///   Класс ресурсов со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или заново постройте свой VS-проект.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ErrorMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ErrorMessages() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelteVan.ErrorMessages", typeof(ErrorMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурсов со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка массового вызова синхронизированного метода &apos;{0}&apos; камеры с IP={1}.
        /// </summary>
        internal static string AsyncCallException {
            get {
                return ResourceManager.GetString("AsyncCallException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка чтения громкости звука с камеры {0}..
        /// </summary>
        internal static string AudioDetectorAudioLevelGetException {
            get {
                return ResourceManager.GetString("AudioDetectorAudioLevelGetException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка обработки события добавления пакета звука по камере {0}..
        /// </summary>
        internal static string AudioDetectorPacketReceivedException {
            get {
                return ResourceManager.GetString("AudioDetectorPacketReceivedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка чтения настроек расчета уровня громкости на камере {0}..
        /// </summary>
        internal static string AudioDetectorSettingsGetException {
            get {
                return ResourceManager.GetString("AudioDetectorSettingsGetException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка записи настроек расчета уровня громкости на камере {0}..
        /// </summary>
        internal static string AudioDetectorSettingsSetException {
            get {
                return ResourceManager.GetString("AudioDetectorSettingsSetException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка отправки порогов звука из настроек на камеру {0}..
        /// </summary>
        internal static string AudioDetectorThresholdGetException {
            get {
                return ResourceManager.GetString("AudioDetectorThresholdGetException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка востановление расписания автоматической перезагрузки.
        /// </summary>
        internal static string AutoRestartScheduleRestoreException {
            get {
                return ResourceManager.GetString("AutoRestartScheduleRestoreException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка сохранения расписания автоматической перезагрузки.
        /// </summary>
        internal static string AutoRestartScheduleSaveException {
            get {
                return ResourceManager.GetString("AutoRestartScheduleSaveException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка обновления прошивки камеры {0}.
        /// </summary>
        internal static string CameraFirmwareVersionUpdatingException {
            get {
                return ResourceManager.GetString("CameraFirmwareVersionUpdatingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка распространения конфигурации за пределы модели камеры .
        /// </summary>
        internal static string ConfigurationCloningException {
            get {
                return ResourceManager.GetString("ConfigurationCloningException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Общие требования для настройки системы не известны. Попробуйте установить/перепроверить значения параметров: &quot;Параметры соединения и Параметры для записи..
        /// </summary>
        internal static string ConfigurationNotFound {
            get {
                return ResourceManager.GetString("ConfigurationNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Исключительная ситуация при подключении механизма регистрации звука по камере {0}..
        /// </summary>
        internal static string ConnectAudioDetectorException {
            get {
                return ResourceManager.GetString("ConnectAudioDetectorException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка создания объекта DbManager сеанса видеозаписи с камеры {0} .
        /// </summary>
        internal static string DbManagerCreateException {
            get {
                return ResourceManager.GetString("DbManagerCreateException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Исключительная ситуация при отключении механизма регистрации звука по камере {0}..
        /// </summary>
        internal static string DisconnectAudioDetectorException {
            get {
                return ResourceManager.GetString("DisconnectAudioDetectorException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка создания объекта Logger progression сеанса видеозаписи с камеры {0} .
        /// </summary>
        internal static string EventLoggerCreateException {
            get {
                return ResourceManager.GetString("EventLoggerCreateException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно удаление отсутствующего объекта пути {0}.
        /// </summary>
        internal static string FileObjectDontExist {
            get {
                return ResourceManager.GetString("FileObjectDontExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сбой записи в видеофайл видеокадра камеры {0}.
        /// </summary>
        internal static string FilureWriteFrameException {
            get {
                return ResourceManager.GetString("FilureWriteFrameException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка обновления прошивки (сканер сервера записи) камеры {0}.
        /// </summary>
        internal static string FirmwareVersionUpdatingException {
            get {
                return ResourceManager.GetString("FirmwareVersionUpdatingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Размер &apos;{0}&apos; превышает дозволенное число символов {1}..
        /// </summary>
        internal static string FolderNameLengthLimitException {
            get {
                return ResourceManager.GetString("FolderNameLengthLimitException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сбой в процессе определения накладываемых атрибутов на элемент локальной файловой системы.
        /// </summary>
        internal static string FolderNameLengthLimitGetException {
            get {
                return ResourceManager.GetString("FolderNameLengthLimitGetException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Размер свободного дискового пространства, запрошенный пользователем для места осуществления записи (&apos;{0}&apos;, {1} байт), превышает физический размер оного (&apos;{2}&apos;, {3} байт).
        /// </summary>
        internal static string FreeSpaceLimitExceededException {
            get {
                return ResourceManager.GetString("FreeSpaceLimitExceededException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сбой получения модели камеры IP={0}.
        /// </summary>
        internal static string GetCameraModelException {
            get {
                return ResourceManager.GetString("GetCameraModelException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно определить выделенное свободное пространство в месте осуществления записи &apos;{0}&apos;.
        /// </summary>
        internal static string GetDiskFreeSpaceException {
            get {
                return ResourceManager.GetString("GetDiskFreeSpaceException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка получения статуса камеры с IP={0}.
        /// </summary>
        internal static string GetRuntimeCamStatusException {
            get {
                return ResourceManager.GetString("GetRuntimeCamStatusException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка запроса в DataBase: &apos;{0}&apos;.
        /// </summary>
        internal static string GetVideoArchiveListException {
            get {
                return ResourceManager.GetString("GetVideoArchiveListException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на  размер свободного пространства в месте осуществления записи &apos;{0}&apos; {1} байт..
        /// </summary>
        internal static string HDDSpace {
            get {
                return ResourceManager.GetString("HDDSpace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка запуска детектора движения на сервере записи (IP камера {0}).
        /// </summary>
        internal static string MotionDetectorOnException {
            get {
                return ResourceManager.GetString("MotionDetectorOnException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Регистрация файла видеозаписи (&apos;{1}&apos;) на предмет удаления в DataBase (DBCatalog &apos;{0}&apos;) вызвала сбой.
        /// </summary>
        internal static string MSSQLVideoFileDeleteRegistrationException {
            get {
                return ResourceManager.GetString("MSSQLVideoFileDeleteRegistrationException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Регистрация файла видеозаписи (&apos;{0}&apos;) в DataBase (DBCatalog &apos;{1}&apos;) вызвала сбой.
        /// </summary>
        internal static string MSSQLVideoFileListRegistrationException {
            get {
                return ResourceManager.GetString("MSSQLVideoFileListRegistrationException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Корневая папка видеоархива не является абсолютным путем &apos;{0}&apos;.
        /// </summary>
        internal static string NonAbsoluteFolderPathExceptionException {
            get {
                return ResourceManager.GetString("NonAbsoluteFolderPathExceptionException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка завершения #записи по тревоге# с камеры {0} в папку {1}.
        /// </summary>
        internal static string OffAlarmRecordingException {
            get {
                return ResourceManager.GetString("OffAlarmRecordingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сбой удаления устаревшего видеофайла из папки видеоархива &quot;{0}&quot;.
        /// </summary>
        internal static string OldArchiveFileDropException {
            get {
                return ResourceManager.GetString("OldArchiveFileDropException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка запуска #записи по тревоге# с камеры {0} в папку {1}.
        /// </summary>
        internal static string OnAlarmRecordingException {
            get {
                return ResourceManager.GetString("OnAlarmRecordingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отказ в установлении параметров записи звука для камеры {0} (#камера не найдена# или #камера не поддерживает запись звука#)..
        /// </summary>
        internal static string OptionalAudioParamsException {
            get {
                return ResourceManager.GetString("OptionalAudioParamsException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка освобождения ресурсов WriteManager записи звука по камере {0}..
        /// </summary>
        internal static string OptionalAudioWriteDisposeException {
            get {
                return ResourceManager.GetString("OptionalAudioWriteDisposeException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка записи в видеофайл аудиокадра камеры {0}..
        /// </summary>
        internal static string OptionalAudioWriteException {
            get {
                return ResourceManager.GetString("OptionalAudioWriteException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка обработки события таймера постоянной записи камеры {0}.
        /// </summary>
        internal static string PermanentTimerElapsedException {
            get {
                return ResourceManager.GetString("PermanentTimerElapsedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сбой #создания# рекордера на хосте &apos;{0}&apos;..
        /// </summary>
        internal static string RecorderCreatingException {
            get {
                return ResourceManager.GetString("RecorderCreatingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка создания объекта (ресурса) сеанса видеозаписи с камеры {0} .
        /// </summary>
        internal static string RecordingSessionForCameraInitException {
            get {
                return ResourceManager.GetString("RecordingSessionForCameraInitException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка останова сеанса видеозаписи с камеры {0} .
        /// </summary>
        internal static string RecordingSessionForCameraShutdownException {
            get {
                return ResourceManager.GetString("RecordingSessionForCameraShutdownException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка создания объекта (ресурса) сеанса видеозаписи для папки {0} .
        /// </summary>
        internal static string RecordingSessionForRecordDirectoryInitException {
            get {
                return ResourceManager.GetString("RecordingSessionForRecordDirectoryInitException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка останова сеанса видеозаписи для папки {0} .
        /// </summary>
        internal static string RecordingSessionForRecordDirectoryShutdownException {
            get {
                return ResourceManager.GetString("RecordingSessionForRecordDirectoryShutdownException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка создания объекта (ресурса) сеанса видеозаписи.
        /// </summary>
        internal static string RecordingSessionInitException {
            get {
                return ResourceManager.GetString("RecordingSessionInitException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сбой #Регистрация начала записи# (&apos;{0}&apos;) в DataBase (DBCatalog &apos;{1}&apos;).
        /// </summary>
        internal static string RecordingStartRegistrationException {
            get {
                return ResourceManager.GetString("RecordingStartRegistrationException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обработка вызова из очереди (&apos;{0}&apos;) невозможна, если не запущен VideoFileManager.
        /// </summary>
        internal static string RecordServerImpossibleExecutionWithoutVideoFileManagerException {
            get {
                return ResourceManager.GetString("RecordServerImpossibleExecutionWithoutVideoFileManagerException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сервер записи не доступен, попробуйте связаться позднее.
        /// </summary>
        internal static string RecordServerNotAvailableException {
            get {
                return ResourceManager.GetString("RecordServerNotAvailableException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка обработки события таймера движения камеры {0}.
        /// </summary>
        internal static string RmdSheduleTimerElapsedException {
            get {
                return ResourceManager.GetString("RmdSheduleTimerElapsedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поиск камер не удался с таймаутом &gt;=30.
        /// </summary>
        internal static string SearchFailedException {
            get {
                return ResourceManager.GetString("SearchFailedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задача {0} для камер записи не обнаружена. Остановка всех задач и закрытие DataBase.
        /// </summary>
        internal static string SelfCheckCameraTaskMissingException {
            get {
                return ResourceManager.GetString("SelfCheckCameraTaskMissingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неустранимый сбой таймера самопроверки. Все задания на запись останавливаются..
        /// </summary>
        internal static string SelfCheckException {
            get {
                return ResourceManager.GetString("SelfCheckException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обнаружена активная задача постоянной записи камерей в режиме самозаписи. Останавливам ex.
        /// </summary>
        internal static string SelfCheckIllegalRecordException {
            get {
                return ResourceManager.GetString("SelfCheckIllegalRecordException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задача Logger progression отсутствует. Невозможно обеспечить запись..
        /// </summary>
        internal static string SelfCheckLoggerMissingException {
            get {
                return ResourceManager.GetString("SelfCheckLoggerMissingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Постоянная запись остановлена по неизвестным причинам. Возобновление!.
        /// </summary>
        internal static string SelfCheckPermanentRecordingNotExecutedException {
            get {
                return ResourceManager.GetString("SelfCheckPermanentRecordingNotExecutedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задача {0} для каталогов записи не обнаружена. Остановка всех задач и закрытие DataBase.
        /// </summary>
        internal static string SelfCheckRecordDirectoryTaskMissingException {
            get {
                return ResourceManager.GetString("SelfCheckRecordDirectoryTaskMissingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запись по расписанию остановлена по неизвестным причинам. Возобновление!.
        /// </summary>
        internal static string SelfCheckRecordingByScheduleNotExecutedException {
            get {
                return ResourceManager.GetString("SelfCheckRecordingByScheduleNotExecutedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задача RecordServer для камеры модели {0}  не обнаружена.
        /// </summary>
        internal static string SelfCheckRecordServerMissingException {
            get {
                return ResourceManager.GetString("SelfCheckRecordServerMissingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В очереди заданий обнаружено избыточное число элементов..
        /// </summary>
        internal static string SelfCheckTaskListCountException {
            get {
                return ResourceManager.GetString("SelfCheckTaskListCountException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Истек интервал ожидания события завершения предыдущей операции (RecordViaTimer or RecordInstantStop)  звуковой записи для камеры {0}.
        /// </summary>
        internal static string SelfCheckTimeoutPreviousOperationWaitingException {
            get {
                return ResourceManager.GetString("SelfCheckTimeoutPreviousOperationWaitingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка изменения конфигурации записи на камере с IP={0}.
        /// </summary>
        internal static string SetConfigurationException {
            get {
                return ResourceManager.GetString("SetConfigurationException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка записи OSD конфигурации камеры с IP={0}.
        /// </summary>
        internal static string SetOSDConfigException {
            get {
                return ResourceManager.GetString("SetOSDConfigException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка восстановления перезапуском ESCAPE исключения &apos;{2}&apos;, IP={0}, записывающий невозобновляющийся видеофайл &apos;{1}&apos;.
        /// </summary>
        internal static string SettingsRestoreDeviceException {
            get {
                return ResourceManager.GetString("SettingsRestoreDeviceException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка перезапуска камеры после прерывания сеанса записи.
        /// </summary>
        internal static string SettingsRestoreException {
            get {
                return ResourceManager.GetString("SettingsRestoreException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка обработки события таймера расписания камеры {0}.
        /// </summary>
        internal static string SheduleTimerElapsedException {
            get {
                return ResourceManager.GetString("SheduleTimerElapsedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Состояние записи: {0}%.
        /// </summary>
        internal static string StateOfRecord {
            get {
                return ResourceManager.GetString("StateOfRecord", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка запуска службы StorageCleaner.
        /// </summary>
        internal static string StorageCleanerStartException {
            get {
                return ResourceManager.GetString("StorageCleanerStartException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Истек интервал ожидания события завершения предыдущей операции (RecordViaTimer or RecordInstantStop) для камеры {0}.
        /// </summary>
        internal static string TimeoutPreviousOperationWaitingException {
            get {
                return ResourceManager.GetString("TimeoutPreviousOperationWaitingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Регистрация файла видеозаписи (&apos;{1}&apos;) на предмет удаления в DataBase (DBCatalog &apos;{0}&apos;) вызвала сбой.
        /// </summary>
        internal static string VideoFileDeleteRegistrationException {
            get {
                return ResourceManager.GetString("VideoFileDeleteRegistrationException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Регистрация файла видеозаписи (&apos;{0}&apos;) в DataBase (DBCatalog &apos;{1}&apos;) вызвала сбой.
        /// </summary>
        internal static string VideoFileListRegistrationException {
            get {
                return ResourceManager.GetString("VideoFileListRegistrationException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Зафиксировано неустранимое исключительное обстоятельство:
        /// &apos;{0}&apos;, captured by thread &apos;{1}&apos;, while recording optional audio to IP={2}.
        ///
        ///{3}
        ///
        ///.
        /// </summary>
        internal static string WriteOptionalAudioFrameException {
            get {
                return ResourceManager.GetString("WriteOptionalAudioFrameException", resourceCulture);
            }
        }
    }
}
