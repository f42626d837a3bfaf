namespace Peldatro.BDRSeries {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Peldatro.BDRSeries.Messages", typeof(Messages).Assembly);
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
        ///   Ищет локализованную строку, похожую на ConfigureImage.
        /// </summary>
        internal static string ConfigureImage {
            get {
                return ResourceManager.GetString("ConfigureImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ConfigureNetworkSettings.
        /// </summary>
        internal static string ConfigureNetworkSettings {
            get {
                return ResourceManager.GetString("ConfigureNetworkSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на DualStream.
        /// </summary>
        internal static string DualStream {
            get {
                return ResourceManager.GetString("DualStream", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на GetMotionDetectorConfigList.
        /// </summary>
        internal static string GetMotionDetectorConfigList {
            get {
                return ResourceManager.GetString("GetMotionDetectorConfigList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Def_ReAuthenticate.
        /// </summary>
        internal static string Log_DeviceReAuthenticate {
            get {
                return ResourceManager.GetString("Log_DeviceReAuthenticate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Версия системы v1.9 или выше позволяет управлять потоком для RTSP-сервера с SIP-телефона. Управление потоком обеспечивает включение возможности передачи звука с камеры в пассивном режиме. В этом случае камера сама начинает передачу потока если качество линии связи позволяет..
        /// </summary>
        internal static string Log_StreamAutoRequest {
            get {
                return ResourceManager.GetString("Log_StreamAutoRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на MainStream.
        /// </summary>
        internal static string MainStream {
            get {
                return ResourceManager.GetString("MainStream", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Метод не реализован.
        /// </summary>
        internal static string Msg_NotImplemented {
            get {
                return ResourceManager.GetString("Msg_NotImplemented", resourceCulture);
            }
        }
    }
}
