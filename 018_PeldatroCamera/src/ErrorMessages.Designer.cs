namespace Peldatro.Camera {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл ресурса ErrorMessages.resx и перезапустите ResGen
    // с параметром /str или перестройте свой проект VS.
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Peldatro.Camera.ErrorMessages", typeof(ErrorMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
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
        ///   Ищет локализованную строку, похожую на Не удалось добавить камеру[AddCameraToFinderListException].
        /// </summary>
        internal static string AddCameraToFinderListException {
            get {
                return ResourceManager.GetString("AddCameraToFinderListException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось отключить реле[AlarmOffException].
        /// </summary>
        internal static string AlarmOffException {
            get {
                return ResourceManager.GetString("AlarmOffException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось включить реле[AlarmOnException].
        /// </summary>
        internal static string AlarmOnException {
            get {
                return ResourceManager.GetString("AlarmOnException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить повторный сброс реле тревоги[AlarmProgramDelayResetException].
        /// </summary>
        internal static string AlarmProgramDelayResetException {
            get {
                return ResourceManager.GetString("AlarmProgramDelayResetException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось установить PTZ[AlarmPTZExecutingException].
        /// </summary>
        internal static string AlarmPTZExecutingException {
            get {
                return ResourceManager.GetString("AlarmPTZExecutingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить сброс реле тревоги[AlarmResetException].
        /// </summary>
        internal static string AlarmResetException {
            get {
                return ResourceManager.GetString("AlarmResetException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить поиск устройств[AllDevicesSeriesFindException].
        /// </summary>
        internal static string AllDevicesSeriesFindException {
            get {
                return ResourceManager.GetString("AllDevicesSeriesFindException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить AsyncCall процесс[AsyncCallProcessingException].
        /// </summary>
        internal static string AsyncCallProcessingException {
            get {
                return ResourceManager.GetString("AsyncCallProcessingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить обработку аудиофрейма в детекторе движения[AudioDetectorFrameProcessingException].
        /// </summary>
        internal static string AudioDetectorFrameProcessingException {
            get {
                return ResourceManager.GetString("AudioDetectorFrameProcessingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить обработку полученного пакета в детекторе движения[AudioDetectorPacketReceivedException].
        /// </summary>
        internal static string AudioDetectorPacketReceivedException {
            get {
                return ResourceManager.GetString("AudioDetectorPacketReceivedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось запустить детектор движения[AudioDetectorStartException].
        /// </summary>
        internal static string AudioDetectorStartException {
            get {
                return ResourceManager.GetString("AudioDetectorStartException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось остановить детектор движения[AudioDetectorStopException].
        /// </summary>
        internal static string AudioDetectorStopException {
            get {
                return ResourceManager.GetString("AudioDetectorStopException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось запустить потоковое воспроизведение аудио[AudioInitException].
        /// </summary>
        internal static string AudioInitException {
            get {
                return ResourceManager.GetString("AudioInitException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось остановить потоковое воспроизведение аудио[AudioStopException].
        /// </summary>
        internal static string AudioStopException {
            get {
                return ResourceManager.GetString("AudioStopException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Автозапуск обхода наблюдения провалился[AutorunTourStartException].
        /// </summary>
        internal static string AutorunTourStartException {
            get {
                return ResourceManager.GetString("AutorunTourStartException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось получить/задать состояние доступности пресетов контроллера предустановок[AvaliblePresetButtonControllerGetDataException].
        /// </summary>
        internal static string AvaliblePresetButtonControllerGetDataException {
            get {
                return ResourceManager.GetString("AvaliblePresetButtonControllerGetDataException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновление прошивки уже проводится[BeingCurrentlyUpgradedException].
        /// </summary>
        internal static string BeingCurrentlyUpgradedException {
            get {
                return ResourceManager.GetString("BeingCurrentlyUpgradedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отключен[CamDisconnectException].
        /// </summary>
        internal static string CamDisconnectException {
            get {
                return ResourceManager.GetString("CamDisconnectException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка пароля камеры или камера уже используется[CameraAuthException].
        /// </summary>
        internal static string CameraAuthException {
            get {
                return ResourceManager.GetString("CameraAuthException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось установить соединение с камерой[CameraConnectionException].
        /// </summary>
        internal static string CameraConnectionException {
            get {
                return ResourceManager.GetString("CameraConnectionException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не указаны параметры подключения к камере[CameraConnectParamsInvalidException].
        /// </summary>
        internal static string CameraConnectParamsInvalidException {
            get {
                return ResourceManager.GetString("CameraConnectParamsInvalidException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удается выполнить соединение с камерой[CameraConnectWithTimeoutException].
        /// </summary>
        internal static string CameraConnectWithTimeoutException {
            get {
                return ResourceManager.GetString("CameraConnectWithTimeoutException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка изменения пароля для камеры[CameraHelper.ChangePasswordForCamera_ErrorSetUserConfig].
        /// </summary>
        internal static string CameraHelper_ChangePasswordForCamera_ErrorSetUserConfig {
            get {
                return ResourceManager.GetString("CameraHelper_ChangePasswordForCamera_ErrorSetUserConfig", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вывод параметров камеры на клиента невозможен[CameraParamsDisplayException].
        /// </summary>
        internal static string CameraParamsDisplayException {
            get {
                return ResourceManager.GetString("CameraParamsDisplayException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно получить параметры камеры[CameraParamsReceptionException].
        /// </summary>
        internal static string CameraParamsReceptionException {
            get {
                return ResourceManager.GetString("CameraParamsReceptionException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно установить параметры камеры[CameraParamsSetException].
        /// </summary>
        internal static string CameraParamsSetException {
            get {
                return ResourceManager.GetString("CameraParamsSetException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить перезагрузку камеры[CameraRebootException].
        /// </summary>
        internal static string CameraRebootException {
            get {
                return ResourceManager.GetString("CameraRebootException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Произошло изменение конфигурации камеры[CameraSettingsChangedException].
        /// </summary>
        internal static string CameraSettingsChangedException {
            get {
                return ResourceManager.GetString("CameraSettingsChangedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить обработку события изменения состояния камеры[CameraStatusChangedProcessingException].
        /// </summary>
        internal static string CameraStatusChangedProcessingException {
            get {
                return ResourceManager.GetString("CameraStatusChangedProcessingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Исключение в процессе отключения потока от удаленной камеры[CameraStreamDisconnectionException].
        /// </summary>
        internal static string CameraStreamDisconnectionException {
            get {
                return ResourceManager.GetString("CameraStreamDisconnectionException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Исключение при выполнении приема потоковых данных с удаленной камеры[CameraStreamReceivingException].
        /// </summary>
        internal static string CameraStreamReceivingException {
            get {
                return ResourceManager.GetString("CameraStreamReceivingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить получение шаблона камеры[CameraTemplateGettingException].
        /// </summary>
        internal static string CameraTemplateGettingException {
            get {
                return ResourceManager.GetString("CameraTemplateGettingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить загрузку шаблона камеры[CameraTemplateLoadingException].
        /// </summary>
        internal static string CameraTemplateLoadingException {
            get {
                return ResourceManager.GetString("CameraTemplateLoadingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка передачи фалйа на камеру[CameraUploadFileException].
        /// </summary>
        internal static string CameraUploadFileException {
            get {
                return ResourceManager.GetString("CameraUploadFileException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить обработку аудиофрейма, полученного с камеры[CapituredAudioFrameProcessingException].
        /// </summary>
        internal static string CapituredAudioFrameProcessingException {
            get {
                return ResourceManager.GetString("CapituredAudioFrameProcessingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось запустить таймер проверки срабатывания реле тревоги[CheckAlarmTimerStartException].
        /// </summary>
        internal static string CheckAlarmTimerStartException {
            get {
                return ResourceManager.GetString("CheckAlarmTimerStartException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выключить выходной контакт[CloseOutputContactException].
        /// </summary>
        internal static string CloseOutputContactException {
            get {
                return ResourceManager.GetString("CloseOutputContactException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка конфигурации изображения[ConfigureImageException].
        /// </summary>
        internal static string ConfigureImageException {
            get {
                return ResourceManager.GetString("ConfigureImageException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка конфигурации сенсоров[ConfigureSensorException].
        /// </summary>
        internal static string ConfigureSensorException {
            get {
                return ResourceManager.GetString("ConfigureSensorException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка конфигурации видеопотока[ConfigureVideoException].
        /// </summary>
        internal static string ConfigureVideoException {
            get {
                return ResourceManager.GetString("ConfigureVideoException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось создать элемент расписания[CreateScheduleElementException].
        /// </summary>
        internal static string CreateScheduleElementException {
            get {
                return ResourceManager.GetString("CreateScheduleElementException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка работы с данными изображения.[DataGridViewDataError].
        /// </summary>
        internal static string DataGridViewDataError {
            get {
                return ResourceManager.GetString("DataGridViewDataError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить определение модели устройства (умершая сеть или отсутствие устройства)[DeviceModelIdentificationException].
        /// </summary>
        internal static string DeviceModelIdentificationException {
            get {
                return ResourceManager.GetString("DeviceModelIdentificationException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить поиск устройств[DevicesSeriesOnNetworkInterfacesFindException].
        /// </summary>
        internal static string DevicesSeriesOnNetworkInterfacesFindException {
            get {
                return ResourceManager.GetString("DevicesSeriesOnNetworkInterfacesFindException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Произошло исключение при выполнении обработки события[EventProcessingException].
        /// </summary>
        internal static string EventProcessingException {
            get {
                return ResourceManager.GetString("EventProcessingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Произошло исключение при выполнении декодирования события[EventProcessingSlimException].
        /// </summary>
        internal static string EventProcessingSlimException {
            get {
                return ResourceManager.GetString("EventProcessingSlimException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить обработку события внешнего сенсора[ExternalEventProcessingException].
        /// </summary>
        internal static string ExternalEventProcessingException {
            get {
                return ResourceManager.GetString("ExternalEventProcessingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить сравнение версий прошивок[FirmwareVersionIsNotComparableException].
        /// </summary>
        internal static string FirmwareVersionIsNotComparableException {
            get {
                return ResourceManager.GetString("FirmwareVersionIsNotComparableException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить парсинг версии прошивки камеры[FirmwareVersionParseException].
        /// </summary>
        internal static string FirmwareVersionParseException {
            get {
                return ResourceManager.GetString("FirmwareVersionParseException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить обновление прошивки, пожалуйста, повторите попытку позже[FirwareUpdateException].
        /// </summary>
        internal static string FirwareUpdateException {
            get {
                return ResourceManager.GetString("FirwareUpdateException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при выполнении сброса буфера предварительной записи[FlushPreBufferException].
        /// </summary>
        internal static string FlushPreBufferException {
            get {
                return ResourceManager.GetString("FlushPreBufferException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить ограничение ФПС FPSLimitException[FPSLimitException].
        /// </summary>
        internal static string FPSLimitException {
            get {
                return ResourceManager.GetString("FPSLimitException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить очистку буфера кадров[FrameBufferCleaningException].
        /// </summary>
        internal static string FrameBufferCleaningException {
            get {
                return ResourceManager.GetString("FrameBufferCleaningException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить очистку очереди кадров[FrameBufferClearException].
        /// </summary>
        internal static string FrameBufferClearException {
            get {
                return ResourceManager.GetString("FrameBufferClearException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось извлечь кадр из буфера[FrameBufferDequeueException].
        /// </summary>
        internal static string FrameBufferDequeueException {
            get {
                return ResourceManager.GetString("FrameBufferDequeueException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить обработку кадра[FrameProcessingException].
        /// </summary>
        internal static string FrameProcessingException {
            get {
                return ResourceManager.GetString("FrameProcessingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить ограничение ФПС FrameQueueLimitException[FrameQueueLimitException].
        /// </summary>
        internal static string FrameQueueLimitException {
            get {
                return ResourceManager.GetString("FrameQueueLimitException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить прием кадра с потока[FrameReceivingException].
        /// </summary>
        internal static string FrameReceivingException {
            get {
                return ResourceManager.GetString("FrameReceivingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось получить изображение с камеры[GetDeviceImageException].
        /// </summary>
        internal static string GetDeviceImageException {
            get {
                return ResourceManager.GetString("GetDeviceImageException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось получить кадраPictureException[GetPictureException].
        /// </summary>
        internal static string GetPictureException {
            get {
                return ResourceManager.GetString("GetPictureException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить запрос конфигурации профиля[GetProfileConfigException].
        /// </summary>
        internal static string GetProfileConfigException {
            get {
                return ResourceManager.GetString("GetProfileConfigException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить запрос уровня доступа пользователя[GetUserSecurityLevelException].
        /// </summary>
        internal static string GetUserSecurityLevelException {
            get {
                return ResourceManager.GetString("GetUserSecurityLevelException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось получить видеопоток с не подключенного устройства[GetVideoStreamFromUnconnectedDeviceException].
        /// </summary>
        internal static string GetVideoStreamFromUnconnectedDeviceException {
            get {
                return ResourceManager.GetString("GetVideoStreamFromUnconnectedDeviceException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить прием HTTP - ответа[HttpResponseException].
        /// </summary>
        internal static string HttpResponseException {
            get {
                return ResourceManager.GetString("HttpResponseException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на создан неверный опциональный аудио поток[IncorrectOptionalAudioStreamException].
        /// </summary>
        internal static string IncorrectOptionalAudioStreamException {
            get {
                return ResourceManager.GetString("IncorrectOptionalAudioStreamException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка записи в микс данных потока в режиме двух файлов[IncorrectRecordFileDefinitionException].
        /// </summary>
        internal static string IncorrectRecordFileDefinitionException {
            get {
                return ResourceManager.GetString("IncorrectRecordFileDefinitionException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно запросить интервал IP -  адресов[LoadIPSpanException].
        /// </summary>
        internal static string LoadIPSpanException {
            get {
                return ResourceManager.GetString("LoadIPSpanException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Метод не реализован[MethodNotImplementationException].
        /// </summary>
        internal static string MethodNotImplementationException {
            get {
                return ResourceManager.GetString("MethodNotImplementationException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить конфигурацию детектора движения[MotionDetectorConfigException].
        /// </summary>
        internal static string MotionDetectorConfigException {
            get {
                return ResourceManager.GetString("MotionDetectorConfigException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось включить детектор движения[MotionDetectorOnException].
        /// </summary>
        internal static string MotionDetectorOnException {
            get {
                return ResourceManager.GetString("MotionDetectorOnException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось сохранить настройки детектора движения[MotionDetectorSettingsSaveException].
        /// </summary>
        internal static string MotionDetectorSettingsSaveException {
            get {
                return ResourceManager.GetString("MotionDetectorSettingsSaveException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось запустить детектор движения[MotionDetectorStartException].
        /// </summary>
        internal static string MotionDetectorStartException {
            get {
                return ResourceManager.GetString("MotionDetectorStartException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить обработку нового кадра[NewFrameProcessingException].
        /// </summary>
        internal static string NewFrameProcessingException {
            get {
                return ResourceManager.GetString("NewFrameProcessingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить обработку события выключения реле тревоги[OffAlarmProcessingException].
        /// </summary>
        internal static string OffAlarmProcessingException {
            get {
                return ResourceManager.GetString("OffAlarmProcessingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить обработку события включения реле тревоги[OnAlarmProcessingException].
        /// </summary>
        internal static string OnAlarmProcessingException {
            get {
                return ResourceManager.GetString("OnAlarmProcessingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Уже выполняется запрос списка видеопотоков[OnGetFrameStreamsInProgressException].
        /// </summary>
        internal static string OnGetFrameStreamsInProgressException {
            get {
                return ResourceManager.GetString("OnGetFrameStreamsInProgressException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка записи в микс данных потока в режиме двух файлов[OptionalAudioStreamCreatingException].
        /// </summary>
        internal static string OptionalAudioStreamCreatingException {
            get {
                return ResourceManager.GetString("OptionalAudioStreamCreatingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ограничение прав доступа: недостаточный уровень доступа для выполнения операции[PermissionRestrictionException].
        /// </summary>
        internal static string PermissionRestrictionException {
            get {
                return ResourceManager.GetString("PermissionRestrictionException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ограничение прав доступа: недостаточный уровень доступа для выполнения операции[PermissionRestrictionWithLevelException].
        /// </summary>
        internal static string PermissionRestrictionWithLevelException {
            get {
                return ResourceManager.GetString("PermissionRestrictionWithLevelException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить вызов предустановки[PresetCallException].
        /// </summary>
        internal static string PresetCallException {
            get {
                return ResourceManager.GetString("PresetCallException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось сконфигурировать предустановку[PresetConfigException].
        /// </summary>
        internal static string PresetConfigException {
            get {
                return ResourceManager.GetString("PresetConfigException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка обработки кадра видеопотока[ProcessingVideoFrameException].
        /// </summary>
        internal static string ProcessingVideoFrameException {
            get {
                return ResourceManager.GetString("ProcessingVideoFrameException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось получить/задать значения полей контроллера PTZ[PTZControllerGetDataException].
        /// </summary>
        internal static string PTZControllerGetDataException {
            get {
                return ResourceManager.GetString("PTZControllerGetDataException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить инициализацию контроллера PTZ[PTZControllerInitException].
        /// </summary>
        internal static string PTZControllerInitException {
            get {
                return ResourceManager.GetString("PTZControllerInitException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно установить ожидаемое значение полей контроллера PTZ[PTZControllerSetDataException].
        /// </summary>
        internal static string PTZControllerSetDataException {
            get {
                return ResourceManager.GetString("PTZControllerSetDataException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось получить признак того что поток блокирован под запись[RecordStreamLockException].
        /// </summary>
        internal static string RecordStreamLockException {
            get {
                return ResourceManager.GetString("RecordStreamLockException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось закрыть удаленный файл[RemoteFileCloseException].
        /// </summary>
        internal static string RemoteFileCloseException {
            get {
                return ResourceManager.GetString("RemoteFileCloseException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Исключение при выполнении перечисления видеофайлов[RemoteFileEnumerationException].
        /// </summary>
        internal static string RemoteFileEnumerationException {
            get {
                return ResourceManager.GetString("RemoteFileEnumerationException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить чтение кадра видеоархива[RemoteFileFrameReadException].
        /// </summary>
        internal static string RemoteFileFrameReadException {
            get {
                return ResourceManager.GetString("RemoteFileFrameReadException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при создании или открытии удалённого потока записи[RemoteFileOpeningException].
        /// </summary>
        internal static string RemoteFileOpeningException {
            get {
                return ResourceManager.GetString("RemoteFileOpeningException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при создании или открытии потока записи[RemoteFileOpeningExceptionNoCode].
        /// </summary>
        internal static string RemoteFileOpeningExceptionNoCode {
            get {
                return ResourceManager.GetString("RemoteFileOpeningExceptionNoCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при создании удалённого потока записи[RemoteFileOpeningTimeoutException].
        /// </summary>
        internal static string RemoteFileOpeningTimeoutException {
            get {
                return ResourceManager.GetString("RemoteFileOpeningTimeoutException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить чтение видеофайла[RemoteFileReadException].
        /// </summary>
        internal static string RemoteFileReadException {
            get {
                return ResourceManager.GetString("RemoteFileReadException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Исключение при выполнении поиска видеофайлов[RemoteFileSearchException].
        /// </summary>
        internal static string RemoteFileSearchException {
            get {
                return ResourceManager.GetString("RemoteFileSearchException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить поиск [RemoteFileSearchExceptionNoSpan].
        /// </summary>
        internal static string RemoteFileSearchExceptionNoSpan {
            get {
                return ResourceManager.GetString("RemoteFileSearchExceptionNoSpan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить позиционирование удаленного файла[RemoteFileSeekException].
        /// </summary>
        internal static string RemoteFileSeekException {
            get {
                return ResourceManager.GetString("RemoteFileSeekException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось запросить новый кадр[RequestFrameException].
        /// </summary>
        internal static string RequestFrameException {
            get {
                return ResourceManager.GetString("RequestFrameException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось восстановить состояние камеры из репозитория состояний[RestoringFromRepositoryException].
        /// </summary>
        internal static string RestoringFromRepositoryException {
            get {
                return ResourceManager.GetString("RestoringFromRepositoryException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не возможно произвести подключение, поскольку видеопоток уже получается или находится в процессе получения[RTSPCannotChangedException].
        /// </summary>
        internal static string RTSPCannotChangedException {
            get {
                return ResourceManager.GetString("RTSPCannotChangedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось активировать сенсоры[SensorOnException].
        /// </summary>
        internal static string SensorOnException {
            get {
                return ResourceManager.GetString("SensorOnException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Устанавливថ параметры камеры по умолчанию[SetDefaultCameraParameterException].
        /// </summary>
        internal static string SetDefaultCameraParameterException {
            get {
                return ResourceManager.GetString("SetDefaultCameraParameterException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удается задать тестовые параметры[SetTestParametersException].
        /// </summary>
        internal static string SetTestParametersException {
            get {
                return ResourceManager.GetString("SetTestParametersException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить задание значений целочисленных регистров в качестве строк с именами параметров[SetValueNamesException].
        /// </summary>
        internal static string SetValueNamesException {
            get {
                return ResourceManager.GetString("SetValueNamesException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить запрос конфигурации сети[ShowNetworkConfigException].
        /// </summary>
        internal static string ShowNetworkConfigException {
            get {
                return ResourceManager.GetString("ShowNetworkConfigException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить обработку события изменения состояния камеры[StreamStateChangedProcessingException].
        /// </summary>
        internal static string StreamStateChangedProcessingException {
            get {
                return ResourceManager.GetString("StreamStateChangedProcessingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось запустить потоковую передачу голоса[TalkInitException].
        /// </summary>
        internal static string TalkInitException {
            get {
                return ResourceManager.GetString("TalkInitException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка потоковой передачи голоса[TalkProcessException].
        /// </summary>
        internal static string TalkProcessException {
            get {
                return ResourceManager.GetString("TalkProcessException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось завершить потоковую передачу голоса[TalkStopException].
        /// </summary>
        internal static string TalkStopException {
            get {
                return ResourceManager.GetString("TalkStopException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Попытка создать создать два файла с одинаковым названием[TargetFileDuplicationException].
        /// </summary>
        internal static string TargetFileDuplicationException {
            get {
                return ResourceManager.GetString("TargetFileDuplicationException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка создания папки для записи архива[TargetFolderCreatingException].
        /// </summary>
        internal static string TargetFolderCreatingException {
            get {
                return ResourceManager.GetString("TargetFolderCreatingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось найти обход наблюдения[TourNotFoundException].
        /// </summary>
        internal static string TourNotFoundException {
            get {
                return ResourceManager.GetString("TourNotFoundException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось назначить IP адреса[UnableToAssignIPs].
        /// </summary>
        internal static string UnableToAssignIPs {
            get {
                return ResourceManager.GetString("UnableToAssignIPs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось проверить шаблон камеры[UnableToCheckTemplate].
        /// </summary>
        internal static string UnableToCheckTemplate {
            get {
                return ResourceManager.GetString("UnableToCheckTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось выполнить команду[UnexpectedDeviceResponse].
        /// </summary>
        internal static string UnexpectedDeviceResponse {
            get {
                return ResourceManager.GetString("UnexpectedDeviceResponse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось определить формат кадра[UnexpectedFrameFormatException].
        /// </summary>
        internal static string UnexpectedFrameFormatException {
            get {
                return ResourceManager.GetString("UnexpectedFrameFormatException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неизвестный тип контейнера видеофайла[UnknownContainerException].
        /// </summary>
        internal static string UnknownContainerException {
            get {
                return ResourceManager.GetString("UnknownContainerException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неизвестный тип прошивки[UnknownFirmwareTypeException].
        /// </summary>
        internal static string UnknownFirmwareTypeException {
            get {
                return ResourceManager.GetString("UnknownFirmwareTypeException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Аудиопоток создан с не поддерживаемым форматом аудио данных[UnsuppotedAudioFormatException].
        /// </summary>
        internal static string UnsuppotedAudioFormatException {
            get {
                return ResourceManager.GetString("UnsuppotedAudioFormatException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Создан неподдерживаемый опциональный аудио поток[UnsuppotedOptionalAudioStreamException].
        /// </summary>
        internal static string UnsuppotedOptionalAudioStreamException {
            get {
                return ResourceManager.GetString("UnsuppotedOptionalAudioStreamException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось записать данные в файл[UnsuppotedWrittingVideoFormatException].
        /// </summary>
        internal static string UnsuppotedWrittingVideoFormatException {
            get {
                return ResourceManager.GetString("UnsuppotedWrittingVideoFormatException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось получить сенсор, заблокированный под запись[VideobufferSemaphoreFullException].
        /// </summary>
        internal static string VideobufferSemaphoreFullException {
            get {
                return ResourceManager.GetString("VideobufferSemaphoreFullException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось закрыть видеофайл[VideoFileCloseException].
        /// </summary>
        internal static string VideoFileCloseException {
            get {
                return ResourceManager.GetString("VideoFileCloseException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось удалить видеофайл[VideoFileDeleteException].
        /// </summary>
        internal static string VideoFileDeleteException {
            get {
                return ResourceManager.GetString("VideoFileDeleteException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось открыть видеофайл[VideoFileOpenException].
        /// </summary>
        internal static string VideoFileOpenException {
            get {
                return ResourceManager.GetString("VideoFileOpenException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось записать в видеофайл[VideoFileWriteException].
        /// </summary>
        internal static string VideoFileWriteException {
            get {
                return ResourceManager.GetString("VideoFileWriteException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось записать заголовочные данные в файл[WriteTitleDataException].
        /// </summary>
        internal static string WriteTitleDataException {
            get {
                return ResourceManager.GetString("WriteTitleDataException", resourceCulture);
            }
        }
    }
}
