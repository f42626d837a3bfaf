namespace Peldatro.CamSearch {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс был автоматически создан при помощи StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и перезапустите ResGen
    // с параметром /str или перестройте свой проект VS.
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Peldatro.CamSearch.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Для всех элементов поиска ресурсов, использующих этот класс ресурса со строгой типизацией,
        ///   перезаписывает текущее свойство CurrentUICulture текущего потока.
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
        ///   Ищет локализованную строку, похожую на Добавление устройства в список....
        /// </summary>
        internal static string AddingDeviceToList {
            get {
                return ResourceManager.GetString("AddingDeviceToList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Определение списка каналов....
        /// </summary>
        internal static string ChannelListDetermination {
            get {
                return ResourceManager.GetString("ChannelListDetermination", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет связи с камерой....
        /// </summary>
        internal static string ConnectButtonStateOne {
            get {
                return ResourceManager.GetString("ConnectButtonStateOne", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Есть связь с камерой....
        /// </summary>
        internal static string ConnectButtonStateTwo {
            get {
                return ResourceManager.GetString("ConnectButtonStateTwo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установление соединения по адресу {0} прервано, так как введен неверный логин и/или пароль. Вы уверены, что хотите продолжить проверку данного IP адреса?.
        /// </summary>
        internal static string ConnectToDeviceCanceled {
            get {
                return ResourceManager.GetString("ConnectToDeviceCanceled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установление соединения по адресу {0} не удалось..
        /// </summary>
        internal static string ConnectToDeviceFailed {
            get {
                return ResourceManager.GetString("ConnectToDeviceFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установление соединения выполнено..
        /// </summary>
        internal static string ConnectToDevicePerformed {
            get {
                return ResourceManager.GetString("ConnectToDevicePerformed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Попытка установки соединения с камерой....
        /// </summary>
        internal static string ConnectToDeviceTrying {
            get {
                return ResourceManager.GetString("ConnectToDeviceTrying", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установление соединения по адресу {0} не удалось..
        /// </summary>
        internal static string ConnectToDeviceUnsuccessful {
            get {
                return ResourceManager.GetString("ConnectToDeviceUnsuccessful", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Порт передачи данных:.
        /// </summary>
        internal static string DataPort {
            get {
                return ResourceManager.GetString("DataPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите порт для передачи отснятой камерой видеосигнала..
        /// </summary>
        internal static string DataPortToolTip {
            get {
                return ResourceManager.GetString("DataPortToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введены некорректные параметры!.
        /// </summary>
        internal static string EnteredIncorrectlyParams {
            get {
                return ResourceManager.GetString("EnteredIncorrectlyParams", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на HTTPПорт:.
        /// </summary>
        internal static string HttpPort {
            get {
                return ResourceManager.GetString("HttpPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на IP:.
        /// </summary>
        internal static string IP {
            get {
                return ResourceManager.GetString("IP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка: Поле &apos;{0}&apos; не заполнено!.
        /// </summary>
        internal static string IsEmptyException {
            get {
                return ResourceManager.GetString("IsEmptyException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поиск устройств в сетевом сегменте запущен....
        /// </summary>
        internal static string Log_BeginSearch {
            get {
                return ResourceManager.GetString("Log_BeginSearch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для адреса {0} поиск запущен....
        /// </summary>
        internal static string Log_BeginSearchOnAddress {
            get {
                return ResourceManager.GetString("Log_BeginSearchOnAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для {0} поиск успешно завершен....
        /// </summary>
        internal static string Log_EndSearch {
            get {
                return ResourceManager.GetString("Log_EndSearch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для адреса {0} поиск успешно завершен....
        /// </summary>
        internal static string Log_EndSearchOnAddress {
            get {
                return ResourceManager.GetString("Log_EndSearchOnAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на API недоступен без учетной записи администратора.
        /// </summary>
        internal static string Msg_CanNotCheckedBecauseLoginPasswordRequired {
            get {
                return ResourceManager.GetString("Msg_CanNotCheckedBecauseLoginPasswordRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Данная ревизия ПО устройства не поддерживается. Нет возможности проверить модель устройства..
        /// </summary>
        internal static string Msg_CanNotCheckedBecauseUnknownModel {
            get {
                return ResourceManager.GetString("Msg_CanNotCheckedBecauseUnknownModel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для идентификации устройства определяван API недоступен без аутентификации администратором!.
        /// </summary>
        internal static string Msg_LoginPasswordRequired {
            get {
                return ResourceManager.GetString("Msg_LoginPasswordRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбранная камера не содержит ни одного канала....
        /// </summary>
        internal static string NoChannelSelected {
            get {
                return ResourceManager.GetString("NoChannelSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Возникла некритическая ошибка. Вы уверены, что хотите продолжить проверку данного IP адреса?.
        /// </summary>
        internal static string QuestionContinueChecking {
            get {
                return ResourceManager.GetString("QuestionContinueChecking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Найдено устройств: {0}.
        /// </summary>
        internal static string SearchFinishSearchForm {
            get {
                return ResourceManager.GetString("SearchFinishSearchForm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поиск устройств...
        /// </summary>
        internal static string SearchStartSearchForm {
            get {
                return ResourceManager.GetString("SearchStartSearchForm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на RTSP-URL:.
        /// </summary>
        internal static string Url {
            get {
                return ResourceManager.GetString("Url", resourceCulture);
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
    }
}
