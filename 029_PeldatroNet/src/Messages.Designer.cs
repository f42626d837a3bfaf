namespace Peldatro.Net {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически программным классом StronglyTypedResourceBuilder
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Peldatro.Net.Messages", typeof(Messages).Assembly);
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
        
        internal static string Log_AddedRequestToQueue {
            get {
                return ResourceManager.GetString("Log_AddedRequestToQueue", resourceCulture);
            }
        }
        
        internal static string Log_AddTCPListener {
            get {
                return ResourceManager.GetString("Log_AddTCPListener", resourceCulture);
            }
        }
        
        internal static string Log_FillBuffer {
            get {
                return ResourceManager.GetString("Log_FillBuffer", resourceCulture);
            }
        }
        
        internal static string Log_FreeBuffer {
            get {
                return ResourceManager.GetString("Log_FreeBuffer", resourceCulture);
            }
        }
        
        internal static string Log_GetUdpPortErrorStatistic {
            get {
                return ResourceManager.GetString("Log_GetUdpPortErrorStatistic", resourceCulture);
            }
        }
        
        internal static string Log_ReleaseNonBusyPort {
            get {
                return ResourceManager.GetString("Log_ReleaseNonBusyPort", resourceCulture);
            }
        }
        
        internal static string Log_UsedChunksList {
            get {
                return ResourceManager.GetString("Log_UsedChunksList", resourceCulture);
            }
        }
    }
}
