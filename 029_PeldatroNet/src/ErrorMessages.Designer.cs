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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Peldatro.Net.ErrorMessages", typeof(ErrorMessages).Assembly);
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
        
        internal static string AcceptProcessingException {
            get {
                return ResourceManager.GetString("AcceptProcessingException", resourceCulture);
            }
        }
        
        internal static string AsyncAcceptStartException {
            get {
                return ResourceManager.GetString("AsyncAcceptStartException", resourceCulture);
            }
        }
        
        internal static string AsyncReceiveStartException {
            get {
                return ResourceManager.GetString("AsyncReceiveStartException", resourceCulture);
            }
        }
        
        internal static string AsyncSendStartException {
            get {
                return ResourceManager.GetString("AsyncSendStartException", resourceCulture);
            }
        }
        
        internal static string ClientMessageSendException {
            get {
                return ResourceManager.GetString("ClientMessageSendException", resourceCulture);
            }
        }
        
        internal static string ConnectionNotExistsException {
            get {
                return ResourceManager.GetString("ConnectionNotExistsException", resourceCulture);
            }
        }
        
        internal static string GetFreePortException {
            get {
                return ResourceManager.GetString("GetFreePortException", resourceCulture);
            }
        }
        
        internal static string GetFreePortTimeoutException {
            get {
                return ResourceManager.GetString("GetFreePortTimeoutException", resourceCulture);
            }
        }
        
        internal static string GetMyIPException {
            get {
                return ResourceManager.GetString("GetMyIPException", resourceCulture);
            }
        }
        
        internal static string InvalidStatusCodeRequestMyIPException {
            get {
                return ResourceManager.GetString("InvalidStatusCodeRequestMyIPException", resourceCulture);
            }
        }
        
        internal static string MessageBufferingException {
            get {
                return ResourceManager.GetString("MessageBufferingException", resourceCulture);
            }
        }
        
        internal static string MultiplePingSendException {
            get {
                return ResourceManager.GetString("MultiplePingSendException", resourceCulture);
            }
        }
        
        internal static string NotFreePortException {
            get {
                return ResourceManager.GetString("NotFreePortException", resourceCulture);
            }
        }
        
        internal static string ObjectNumberLimitException {
            get {
                return ResourceManager.GetString("ObjectNumberLimitException", resourceCulture);
            }
        }
        
        internal static string ReceiveMessageFromSocketException {
            get {
                return ResourceManager.GetString("ReceiveMessageFromSocketException", resourceCulture);
            }
        }
        
        internal static string ReceiveMessageProcessingException {
            get {
                return ResourceManager.GetString("ReceiveMessageProcessingException", resourceCulture);
            }
        }
        
        internal static string ReleasePortTimeoutException {
            get {
                return ResourceManager.GetString("ReleasePortTimeoutException", resourceCulture);
            }
        }
        
        internal static string SendBufferOverflow {
            get {
                return ResourceManager.GetString("SendBufferOverflow", resourceCulture);
            }
        }
        
        internal static string SendMessageToSocketException {
            get {
                return ResourceManager.GetString("SendMessageToSocketException", resourceCulture);
            }
        }
        
        internal static string TcpListenerCreateException {
            get {
                return ResourceManager.GetString("TcpListenerCreateException", resourceCulture);
            }
        }
    }
}
