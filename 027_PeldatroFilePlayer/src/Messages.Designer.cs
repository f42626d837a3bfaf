namespace Peldatro.FilePlayer
{
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen,
    // передав /str параметр, или перестройте свой проект VS.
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Peldatro.FilePlayer.Messages", typeof(Messages).Assembly);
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
        ///   Ищет локализованную строку, похожую на Камера.
        /// </summary>
        internal static string Camera {
            get {
                return ResourceManager.GetString("Camera", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подтверждение смены директории сохранения.
        /// </summary>
        internal static string ChangeSavingConfirmation {
            get {
                return ResourceManager.GetString("ChangeSavingConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы действительно хотите сменить место сохранения записываемого потока?.
        /// </summary>
        internal static string ChangeSavingQuestion {
            get {
                return ResourceManager.GetString("ChangeSavingQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Параметры добавлены. Необходима перезагрузка.
        /// </summary>
        internal static string ConfigUpdated {
            get {
                return ResourceManager.GetString("ConfigUpdated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Добавление проигрывателя.
        /// </summary>
        internal static string CreatingPlayersOperation {
            get {
                return ResourceManager.GetString("CreatingPlayersOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удаление проигрывателя.
        /// </summary>
        internal static string DeletePlayersOperation {
            get {
                return ResourceManager.GetString("DeletePlayersOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Параметр не может быть пустым. Разрешены только буквы и цифры.
        /// </summary>
        internal static string EmptyValueForbidden {
            get {
                return ResourceManager.GetString("EmptyValueForbidden", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка!.
        /// </summary>
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы действительно хотите выйти из программы?.
        /// </summary>
        internal static string ExitConfirm {
            get {
                return ResourceManager.GetString("ExitConfirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите папку для сохранения файла:.
        /// </summary>
        internal static string FolderDescription {
            get {
                return ResourceManager.GetString("FolderDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подтверждение удаления папки со всеми вложенными папками и файлами.
        /// </summary>
        internal static string FolderRemoveConfirmation {
            get {
                return ResourceManager.GetString("FolderRemoveConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Перемотка вперед.
        /// </summary>
        internal static string FrameStepPlayersOperation {
            get {
                return ResourceManager.GetString("FrameStepPlayersOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл сохранен на диск.
        /// </summary>
        internal static string MSG_FileSaved {
            get {
                return ResourceManager.GetString("MSG_FileSaved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введены неверные интервалы. Начальный и конечный интервалы должны задавать единый интервал.
        /// </summary>
        internal static string MSG_InvalidInterval {
            get {
                return ResourceManager.GetString("MSG_InvalidInterval", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не выбрано ни одного устройства для проигрывания.
        /// </summary>
        internal static string MSG_NotDeviceSelect {
            get {
                return ResourceManager.GetString("MSG_NotDeviceSelect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно создавать одновременно трансляцию и воспроизводящий проигрыватель..
        /// </summary>
        internal static string MSG_SimultaneouslyDevice {
            get {
                return ResourceManager.GetString("MSG_SimultaneouslyDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В заданном интервале файлы записи не найдены.
        /// </summary>
        internal static string MSG_VideoFilesNotFound {
            get {
                return ResourceManager.GetString("MSG_VideoFilesNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сообщение.
        /// </summary>
        internal static string Notification {
            get {
                return ResourceManager.GetString("Notification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Остановка проигрывания.
        /// </summary>
        internal static string PausePlayersOperation {
            get {
                return ResourceManager.GetString("PausePlayersOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проигрыватель: канал {0}.
        /// </summary>
        internal static string PlayerFormTitle {
            get {
                return ResourceManager.GetString("PlayerFormTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печать даты и времени.
        /// </summary>
        internal static string PrintingDateTime {
            get {
                return ResourceManager.GetString("PrintingDateTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Рекордер.
        /// </summary>
        internal static string RecordingDateTime {
            get {
                return ResourceManager.GetString("RecordingDateTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выделенная папка слишком большая. Очистка произойдет очень нескоро. Вы действительно хотите остановить очистку?.
        /// </summary>
        internal static string RemoveFolderQuestion {
            get {
                return ResourceManager.GetString("RemoveFolderQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Синхронизация проигрывателя по временной метке.
        /// </summary>
        internal static string SetClockingMarkPlayerOperation {
            get {
                return ResourceManager.GetString("SetClockingMarkPlayerOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Скорость просмотра.
        /// </summary>
        internal static string SetRatePlayersOperation {
            get {
                return ResourceManager.GetString("SetRatePlayersOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Логин для доступа к SQL серверу.
        /// </summary>
        internal static string SQLLogin {
            get {
                return ResourceManager.GetString("SQLLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль для доступа к SQL серверу.
        /// </summary>
        internal static string SQLPassword {
            get {
                return ResourceManager.GetString("SQLPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя SQL сервера.
        /// </summary>
        internal static string SQLServer {
            get {
                return ResourceManager.GetString("SQLServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запуск проигрывателя.
        /// </summary>
        internal static string StartPlayersOperation {
            get {
                return ResourceManager.GetString("StartPlayersOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запуск проигрывания.
        /// </summary>
        internal static string StopPlayersOperation {
            get {
                return ResourceManager.GetString("StopPlayersOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чтобы быстро пропустить фрагмент, просто поместите указатель выше или ниже уровня шкалы и поверните колёсико мыши. 	Чтобы уменьшить масштаб, поместите указатель мыши под кнопкой нужного масштаба, затем нажмите колёсико мыши..
        /// </summary>
        internal static string TimeScaleFingerToolTipText {
            get {
                return ResourceManager.GetString("TimeScaleFingerToolTipText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внимание!.
        /// </summary>
        internal static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
    }
}
