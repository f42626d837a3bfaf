namespace Peldatro.ErrorHandling {
    /// <summary>
    ///   Класс ресурса со строгой привязкой для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str, или перестройте свой проект VS.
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Peldatro.ErrorHandling.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой привязкой.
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

        internal static string ArchivationError {
            get {
                return ResourceManager.GetString("ArchivationError", resourceCulture);
            }
        }

        internal static string ArchiveCleanError {
            get {
                return ResourceManager.GetString("ArchiveCleanError", resourceCulture);
            }
        }

        internal static string ArchiveCleanErrUnkn {
            get {
                return ResourceManager.GetString("ArchiveCleanErrUnkn", resourceCulture);
            }
        }

        internal static string CleanupConfirmationAll {
            get {
                return ResourceManager.GetString("CleanupConfirmationAll", resourceCulture);
            }
        }

        internal static string CleanupConfirmationHeader {
            get {
                return ResourceManager.GetString("CleanupConfirmationHeader", resourceCulture);
            }
        }

        internal static string CleanupConfirmationPeriod {
            get {
                return ResourceManager.GetString("CleanupConfirmationPeriod", resourceCulture);
            }
        }

        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }

        internal static string ErrorLogArchivationErrorMessage {
            get {
                return ResourceManager.GetString("ErrorLogArchivationErrorMessage", resourceCulture);
            }
        }

        internal static string FunctionTimeout {
            get {
                return ResourceManager.GetString("FunctionTimeout", resourceCulture);
            }
        }

        internal static string HeaderError {
            get {
                return ResourceManager.GetString("HeaderError", resourceCulture);
            }
        }

        internal static string HeaderNotification {
            get {
                return ResourceManager.GetString("HeaderNotification", resourceCulture);
            }
        }

        internal static string HeaderSuccess {
            get {
                return ResourceManager.GetString("HeaderSuccess", resourceCulture);
            }
        }

        internal static string InvalidInterval {
            get {
                return ResourceManager.GetString("InvalidInterval", resourceCulture);
            }
        }

        internal static string MessageMissing {
            get {
                return ResourceManager.GetString("MessageMissing", resourceCulture);
            }
        }

        internal static string Method {
            get {
                return ResourceManager.GetString("Method", resourceCulture);
            }
        }

        internal static string NotDefined {
            get {
                return ResourceManager.GetString("NotDefined", resourceCulture);
            }
        }

        internal static string NotScaryUserMessageText {
            get {
                return ResourceManager.GetString("NotScaryUserMessageText", resourceCulture);
            }
        }

        internal static string RefreshError {
            get {
                return ResourceManager.GetString("RefreshError", resourceCulture);
            }
        }

        internal static string Success {
            get {
                return ResourceManager.GetString("Success", resourceCulture);
            }
        }

        internal static string SuccessfulArchivation {
            get {
                return ResourceManager.GetString("SuccessfulArchivation", resourceCulture);
            }
        }

        internal static string SuccessfulArchiveClean {
            get {
                return ResourceManager.GetString("SuccessfulArchiveClean", resourceCulture);
            }
        }

        internal static string SWVersion {
            get {
                return ResourceManager.GetString("SWVersion", resourceCulture);
            }
        }
    }
}
