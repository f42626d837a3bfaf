namespace EvbeVex {
    /// <summary>
    ///   Класс ресурса со строгой типизацией; выполняет поиск локализованных строк и пр.
    /// </summary>
    // Этот класс был автоматически создан программой StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Для добавления или удаления члена измените файл .ResX и запустите ResGen
    // снова или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvbeVex.Messages", typeof(Messages).Assembly);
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
        ///   Ищет локализованную строку, похожую на Файлы {0} {1} не найдены..
        /// </summary>
        internal static string AccessibleFilesNotFound {
            get {
                return ResourceManager.GetString("AccessibleFilesNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка при добавлении камер в список:\n {0}.
        /// </summary>
        internal static string AddCameraErrorMessage {
            get {
                return ResourceManager.GetString("AddCameraErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Приложение {0} уже запущено!.
        /// </summary>
        internal static string AppAlreadyStarted {
            get {
                return ResourceManager.GetString("AppAlreadyStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внимание.
        /// </summary>
        internal static string Attention {
            get {
                return ResourceManager.GetString("Attention", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В данной модели камеры отсутствует запись аудио!.
        /// </summary>
        internal static string AudioNotSupport {
            get {
                return ResourceManager.GetString("AudioNotSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Начало записи - обнаружение аудио.
        /// </summary>
        internal static string byAudioDetection {
            get {
                return ResourceManager.GetString("byAudioDetection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Начало записи - вызов Peldatro Intercom №{0}.
        /// </summary>
        internal static string byCallButton {
            get {
                return ResourceManager.GetString("byCallButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Конец записи - выключение режима двусторонней аудиосвязи.
        /// </summary>
        internal static string byDuplexAudioOn {
            get {
                return ResourceManager.GetString("byDuplexAudioOn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Начало записи - обнаружение движения.
        /// </summary>
        internal static string byMotionDetection {
            get {
                return ResourceManager.GetString("byMotionDetection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Начало записи по расписанию.
        /// </summary>
        internal static string bySchedule {
            get {
                return ResourceManager.GetString("bySchedule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Начало записи - сработка внешнего тревожного датчика.
        /// </summary>
        internal static string bySensorAlarm {
            get {
                return ResourceManager.GetString("bySensorAlarm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Начало записи - сработка внешнего тревожного датчика или обнаружение движения.
        /// </summary>
        internal static string bySensorAndMotion {
            get {
                return ResourceManager.GetString("bySensorAndMotion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Камера с именем «{0}» и IP «{1}» присутствует в списке даного каталога, повторная запись запрещена..
        /// </summary>
        internal static string CamAlreadyExistsError {
            get {
                return ResourceManager.GetString("CamAlreadyExistsError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы действительно хотите удалить камеру «{0}»?.
        /// </summary>
        internal static string CameraRemoveConfirmation {
            get {
                return ResourceManager.GetString("CameraRemoveConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отменить все изменения конфигурации?.
        /// </summary>
        internal static string CanceAlllChanges {
            get {
                return ResourceManager.GetString("CanceAlllChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Необходимо восстановить доступ к следующим папкам: {0} .
        /// </summary>
        internal static string CheckFolders {
            get {
                return ResourceManager.GetString("CheckFolders", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка.
        /// </summary>
        internal static string CommonError {
            get {
                return ResourceManager.GetString("CommonError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внимание.
        /// </summary>
        internal static string ConfigChangedCaption {
            get {
                return ResourceManager.GetString("ConfigChangedCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Изменена конфигурация сервиса популяции. Пожалуйста, дождитесь окончания установки изменений и только потом закрывайте данное приложение..
        /// </summary>
        internal static string ConfigChangedMessage {
            get {
                return ResourceManager.GetString("ConfigChangedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Конфигурация обновлена.
        /// </summary>
        internal static string ConfigUpdated {
            get {
                return ResourceManager.GetString("ConfigUpdated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установлено {0} камер.
        /// </summary>
        internal static string CountCamerasInList {
            get {
                return ResourceManager.GetString("CountCamerasInList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Адрес камеры «{0}»: «{1}» (столбец IP) недостижим по сети..
        /// </summary>
        internal static string DestUnreachable {
            get {
                return ResourceManager.GetString("DestUnreachable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В базе нет записей о {0}..
        /// </summary>
        internal static string DeviceRecordsNotFound {
            get {
                return ResourceManager.GetString("DeviceRecordsNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Папка с именем «{0}» присутствует в списке даного каталога, повторная запись запрещена..
        /// </summary>
        internal static string DirAlreadyExistsError {
            get {
                return ResourceManager.GetString("DirAlreadyExistsError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы действительно хотите удалить выбранные папки?.
        /// </summary>
        internal static string DirectoryRemoveConfirmation {
            get {
                return ResourceManager.GetString("DirectoryRemoveConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пустая конфигурация от сервиса популяции..
        /// </summary>
        internal static string EmptyConfigReceived {
            get {
                return ResourceManager.GetString("EmptyConfigReceived", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет записей об ошибках.
        /// </summary>
        internal static string EmptyErrorLog {
            get {
                return ResourceManager.GetString("EmptyErrorLog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет записей в журнале событий..
        /// </summary>
        internal static string EmptyFileList {
            get {
                return ResourceManager.GetString("EmptyFileList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка.
        /// </summary>
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Устройство не видеокамера (номер канала должен быть равен 0) или превышен номер канала (&lt;= 0, номер канала устанавливается &gt; 0)!.
        /// </summary>
        internal static string ExceedingChannelNumber {
            get {
                return ResourceManager.GetString("ExceedingChannelNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пожалуйста, введите корректное имя для группы..
        /// </summary>
        internal static string ForbiddenGroupNameInput {
            get {
                return ResourceManager.GetString("ForbiddenGroupNameInput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пятница.
        /// </summary>
        internal static string Friday {
            get {
                return ResourceManager.GetString("Friday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Группа с именем «{0}» уже существует, повторная запись запрещена..
        /// </summary>
        internal static string GroupAlreadyExistsError {
            get {
                return ResourceManager.GetString("GroupAlreadyExistsError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы действительно хотите удалить выбранные группы?.
        /// </summary>
        internal static string GroupRemoveConfirmation {
            get {
                return ResourceManager.GetString("GroupRemoveConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Некорректные входные данные!.
        /// </summary>
        internal static string IncorrectInputData {
            get {
                return ResourceManager.GetString("IncorrectInputData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отрицательный интервал времени («{0}»-«{1}»)?.
        /// </summary>
        internal static string IncorrectTimeInterval {
            get {
                return ResourceManager.GetString("IncorrectTimeInterval", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Информация.
        /// </summary>
        internal static string Information {
            get {
                return ResourceManager.GetString("Information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на прервана.
        /// </summary>
        internal static string interrupt {
            get {
                return ResourceManager.GetString("interrupt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы действительно хотите удалить выбранные предопределенные интервалы?.
        /// </summary>
        internal static string IntervalsRemoveConfirmation {
            get {
                return ResourceManager.GetString("IntervalsRemoveConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл ключа {0} {1} был добавлен..
        /// </summary>
        internal static string KeyFileAdded {
            get {
                return ResourceManager.GetString("KeyFileAdded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы действительно хотите сменить язык?
        ///После сохранения и повторного запуска {0} изменение языка вступит в силу..
        /// </summary>
        internal static string LanguageChangeMessage {
            get {
                return ResourceManager.GetString("LanguageChangeMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чтение списка камер...
        /// </summary>
        internal static string LoadCameraList {
            get {
                return ResourceManager.GetString("LoadCameraList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внимание.
        /// </summary>
        internal static string MainController_IsNeedToChangeDefaultPasswordForIntercom_Caption {
            get {
                return ResourceManager.GetString("MainController_IsNeedToChangeDefaultPasswordForIntercom_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В настоящее время приём записей с интеркома {0} осуществляется с использованием пароля, заданного по умолчанию.
        ///
        ///Пожалуйста, во избежание угроз безопасности, измените пароль интеркома..
        /// </summary>
        internal static string MainController_IsNeedToChangeDefaultPasswordForIntercom_Text {
            get {
                return ResourceManager.GetString("MainController_IsNeedToChangeDefaultPasswordForIntercom_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В настоящее время приём записей с интеркомов осуществляется с использованием пароля, заданного по умолчанию.
        ///
        ///Пожалуйста, во избежание угроз безопасности, измените пароль в этих интеркомах..
        /// </summary>
        internal static string MainController_IsNeedToChangeDefaultPasswordForSetIntercoms_Text {
            get {
                return ResourceManager.GetString("MainController_IsNeedToChangeDefaultPasswordForSetIntercoms_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В данной модели камеры отсутствует запись MJPEG потока!.
        /// </summary>
        internal static string MjpegIsNotSupport {
            get {
                return ResourceManager.GetString("MjpegIsNotSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Понедельник.
        /// </summary>
        internal static string Monday {
            get {
                return ResourceManager.GetString("Monday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Name (IP);Login;Password;Channel;BrandName;StreamType.
        /// </summary>
        internal static string NameAndIP {
            get {
                return ResourceManager.GetString("NameAndIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Родной.
        /// </summary>
        internal static string Native {
            get {
                return ResourceManager.GetString("Native", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Добавление камеры на самый нижний уровень узла.
        /// </summary>
        internal static string NodeLevelOver2Header {
            get {
                return ResourceManager.GetString("NodeLevelOver2Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Камеру «{0}» невозможно добавить на самый нижний уровень узла, т.к. отсутствует возможность создать папку для записи т.е. достигнут максимальный уровень вложенности каждого узла. Максимальный уровень вложенности - {1} уровней. Камера не добавлена..
        /// </summary>
        internal static string NodeLevelOver2Message {
            get {
                return ResourceManager.GetString("NodeLevelOver2Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на На данный момент в списке нет ни одной группы!
        ///Пожалуйста, прежде чем добавлять папку в список для записи создайте группу..
        /// </summary>
        internal static string NoGroupCreated {
            get {
                return ResourceManager.GetString("NoGroupCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пожалуйста, выберите группу..
        /// </summary>
        internal static string NoGroupSelected {
            get {
                return ResourceManager.GetString("NoGroupSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не все камеры установлены в дерево, в лог добавлена информация по свободным камерам. Необходимо изменить устройства в настройках видесервисов: не хватает драйверов каналов или кол-ва каналов отведенных в настройках видеосервисов для MegaPeoplePac устройств..
        /// </summary>
        internal static string NotAllCamsAdded {
            get {
                return ResourceManager.GetString("NotAllCamsAdded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на недостаточно свободного места на диске: {0}.
        /// </summary>
        internal static string notEnoughFreeSpace {
            get {
                return ResourceManager.GetString("notEnoughFreeSpace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на не выполнена.
        /// </summary>
        internal static string notExecute {
            get {
                return ResourceManager.GetString("notExecute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Уведомление.
        /// </summary>
        internal static string Notification {
            get {
                return ResourceManager.GetString("Notification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на По обнаружению.
        /// </summary>
        internal static string OnDetection {
            get {
                return ResourceManager.GetString("OnDetection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При запуске приложения {0} произошла ошибка:\n {1}.
        /// </summary>
        internal static string OutputError {
            get {
                return ResourceManager.GetString("OutputError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Изменение пути.
        /// </summary>
        internal static string PathChangeHeader {
            get {
                return ResourceManager.GetString("PathChangeHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Изменен путь записи камеры «{0}» с «{1}» на «{2}».
        /// </summary>
        internal static string PathChangeMessage {
            get {
                return ResourceManager.GetString("PathChangeMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на бессрочно.
        /// </summary>
        internal static string permanently {
            get {
                return ResourceManager.GetString("permanently", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Зуммер.
        /// </summary>
        internal static string RecordByCallButton {
            get {
                return ResourceManager.GetString("RecordByCallButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тревожные датчики.
        /// </summary>
        internal static string RecordBySensor {
            get {
                return ResourceManager.GetString("RecordBySensor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы действительно хотите удалить все интервалы из списка?.
        /// </summary>
        internal static string RemoveAllIntervalQuestion {
            get {
                return ResourceManager.GetString("RemoveAllIntervalQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы действительно хотите удалить камеру «{0}»?.
        /// </summary>
        internal static string RemoveOneCameraQuestion {
            get {
                return ResourceManager.GetString("RemoveOneCameraQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы действительно хотите удалить папку «{0}»?.
        /// </summary>
        internal static string RemoveOneDirectoryQuestion {
            get {
                return ResourceManager.GetString("RemoveOneDirectoryQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы действительно хотите удалить группу «{0}»?.
        /// </summary>
        internal static string RemoveOneGroupQuestion {
            get {
                return ResourceManager.GetString("RemoveOneGroupQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При запуске утилиты синхронизации базы данных произошла ошибка.
        ///Проверьте корректность путей к данным базы данных.
        ///Подробности - в файле {0}.
        ///Синхронизация базы данных невозможна до запуска утилиты..
        /// </summary>
        internal static string RunDbSyncError {
            get {
                return ResourceManager.GetString("RunDbSyncError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При запуске утилиты синхронизации базы данных произошла ошибка.
        ///Проверьте корректность путей к данным базы данных.
        ///Подробности - в файле {0}.
        ///Синхронизация базы данных невозможна до запуска утилиты.
        ///Вы хотите перейти к запуску {1} без синхронизации с базой данных?.
        /// </summary>
        internal static string RunDbSyncWarning {
            get {
                return ResourceManager.GetString("RunDbSyncWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Суббота.
        /// </summary>
        internal static string Saturday {
            get {
                return ResourceManager.GetString("Saturday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на сервис {0} доступен (state = {1}).
        /// </summary>
        internal static string ServiceAvailible {
            get {
                return ResourceManager.GetString("ServiceAvailible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на сервис {0} недоступен (state = {1}).
        /// </summary>
        internal static string ServiceNotAvailable {
            get {
                return ResourceManager.GetString("ServiceNotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сервис {0} не найден..
        /// </summary>
        internal static string ServiceNotFound {
            get {
                return ResourceManager.GetString("ServiceNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Приложение {0} не может быть запущено! Отсутствует видеосервис. Необходимо установить и запустить видеосервис из папки «Services».
        ///
        ///\nПрограмма может работать криво..
        /// </summary>
        internal static string ServiceNotRunning {
            get {
                return ResourceManager.GetString("ServiceNotRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на сервис {0} ожидает подтверждения (state = {1}).
        /// </summary>
        internal static string ServicePending {
            get {
                return ResourceManager.GetString("ServicePending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на сервис {0} запущен (state = {1}).
        /// </summary>
        internal static string ServiceRunning {
            get {
                return ResourceManager.GetString("ServiceRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на сервис {0} остановлен (state = {1}).
        /// </summary>
        internal static string ServiceStopped {
            get {
                return ResourceManager.GetString("ServiceStopped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на сервис {0} недоступен (state = {1}).
        /// </summary>
        internal static string ServiceUnavailible {
            get {
                return ResourceManager.GetString("ServiceUnavailible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ожидание.
        /// </summary>
        internal static string StatusIdle {
            get {
                return ResourceManager.GetString("StatusIdle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на не опрашивается.
        /// </summary>
        internal static string StatusND {
            get {
                return ResourceManager.GetString("StatusND", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на запись.
        /// </summary>
        internal static string StatusRecording {
            get {
                return ResourceManager.GetString("StatusRecording", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Воскресенье.
        /// </summary>
        internal static string Sunday {
            get {
                return ResourceManager.GetString("Sunday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Четверг.
        /// </summary>
        internal static string Thursday {
            get {
                return ResourceManager.GetString("Thursday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вторник.
        /// </summary>
        internal static string Tuesday {
            get {
                return ResourceManager.GetString("Tuesday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновление профиля....
        /// </summary>
        internal static string UpdateProfile {
            get {
                return ResourceManager.GetString("UpdateProfile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Предупреждение.
        /// </summary>
        internal static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Среда.
        /// </summary>
        internal static string Wednesday {
            get {
                return ResourceManager.GetString("Wednesday", resourceCulture);
            }
        }
    }
}
