namespace Peldatro.WebSourceView {
    using Peldatro.WebSourceView;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Peldatro.WebSourceView.ErrorMessages", typeof(ErrorMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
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
        ///   Ищет локализованную строку, похожую на Неизвестная ошибка приема потока с камеры {0}!\nПовторная попытка подключения...
        /// </summary>
        internal static string CameraAlarmStateSignalReceivingException {
            get {
                return ResourceManager.GetString("CameraAlarmStateSignalReceivingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка доступа к камере с IP: {0}{1}
        /// </summary>
        internal static string CameraErrorResponseException {
            get {
                return ResourceManager.GetString("CameraErrorResponseException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неизвестная ошибка отсылки сигнала детекции движения в камеру {0}!\nПовторная попытка подключения...
        /// </summary>
        internal static string CameraMotionDetectionSendErrorException {
            get {
                return ResourceManager.GetString("CameraMotionDetectionSendErrorException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неизвестная ошибка приема показании детектора движения с камеры {0}!\nПовторная попытка подключения...
        /// </summary>
        internal static string CameraMotionDetectionSignalReceivingException {
            get {
                return ResourceManager.GetString("CameraMotionDetectionSignalReceivingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неожиданный ответ от камеры{0}
        /// </summary>
        internal static string CameraResponseException {
            get {
                return ResourceManager.GetString("CameraResponseException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализационную строку, похожую на Некорректный ответ от камеры {0}: not found header {1}
        /// </summary>
        internal static string CameraResponseHeaderException {
            get {
                return ResourceManager.GetString("CameraResponseHeaderException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неизвестная ошибка приема показании датчиков камеры {0}!\nПовторная попытка подключения...
        /// </summary>
        internal static string CameraSensorSignalReceivingException {
            get {
                return ResourceManager.GetString("CameraSensorSignalReceivingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Фатальная ошибка камеры {0}. Невозможность продолжать работу в потоке мониторинга.
        /// </summary>
        internal static string CameraStreamFatalException {
            get {
                return ResourceManager.GetString("CameraStreamFatalException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализационную строку, похожую на Неразрешенный доступ к камере {0}
        /// </summary>
        internal static string CameraUnauthorizedResponseException {
            get {
                return ResourceManager.GetString("CameraUnauthorizedResponseException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Превышено максимальное количество подключаемых источников {0}...
        /// </summary>
        internal static string ConnectionLimitException {
            get {
                return ResourceManager.GetString("ConnectionLimitException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка воспроизведения кадра!
        /// </summary>
        internal static string FramePlayException {
            get {
                return ResourceManager.GetString("FramePlayException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При создании HTTP-источника видеопотока для камеры {0} произошла неизвестная ошибка.
        /// </summary>
        internal static string HttpSourceCreateException {
            get {
                return ResourceManager.GetString("HttpSourceCreateException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для камеры {0}:{1} не установлены параметры, необходимые для авторизации {2}!
        /// </summary>
        internal static string InvalidAuthorizationParametersException {
            get {
                return ResourceManager.GetString("InvalidAuthorizationParametersException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 
        /// </summary>
        internal static string MotionDetectionProcessingException {
            get {
                return ResourceManager.GetString("MotionDetectionProcessingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибки фильтрации сигнала детекции движения с камеры {0}!
        /// </summary>
        internal static string MotionDetectionProcessingException1 {
            get {
                return ResourceManager.GetString("MotionDetectionProcessingException1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Используемая камера не проверяет связь!
        /// </summary>
        internal static string NotConnectedCameraUsedException {
            get {
                return ResourceManager.GetString("NotConnectedCameraUsedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно выполнить операцию для неактивного плеера!
        /// </summary>
        internal static string NotStartedPlayerUsedException {
            get {
                return ResourceManager.GetString("NotStartedPlayerUsedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Необработанная ошибка в процессе обработки события смены состояния потока с камеры {0}!\nТекст исключения:\n{1}\nТекст обрабатываемого события:\n{2}
        /// </summary>
        internal static string OnCameraStreamStateChangedException {
            get {
                return ResourceManager.GetString("OnCameraStreamStateChangedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не дождались ответа с камеры в течении {1} мсек!\nСборка [{0}] уничтожается!
        /// </summary>
        internal static string RequestStreamTimeoutException {
            get {
                return ResourceManager.GetString("RequestStreamTimeoutException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При создании RTSP-источника видеопотока для камеры {0} произошла неизвестная ошибка.
        /// </summary>
        internal static string RtspSourceCreateException {
            get {
                return ResourceManager.GetString("RtspSourceCreateException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 
        /// </summary>
        internal static string RtspSourceStartException {
            get {
                return ResourceManager.GetString("RtspSourceStartException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибки обработки сигнала датчиков с камеры {0}!
        /// </summary>
        internal static string SensorDataProcessingException {
            get {
                return ResourceManager.GetString("SensorDataProcessingException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невозможно установить следующий тип видео-кадра: {0}!
        /// </summary>
        internal static string SetVideoFrameTypeException {
            get {
                return ResourceManager.GetString("SetVideoFrameTypeException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализационную строку, похожую на Не удалось разпознать тип аудио стрима: {0}
        /// </summary>
        internal static string UnknownStreamAudioFormatException {
            get {
                return ResourceManager.GetString("UnknownStreamAudioFormatException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализационную строку, похожую на Не удалось разпознать тип параметра: {0}
        /// </summary>
        internal static string UnknownStreamParamException {
            get {
                return ResourceManager.GetString("UnknownStreamParamException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализационную строку, похожую на Не удалось разпознать тип видео стрима: {0}
        /// </summary>
        internal static string UnknownStreamVideoFormatException {
            get {
                return ResourceManager.GetString("UnknownStreamVideoFormatException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализационную строку, похожую на Не удалось разпознать тип видео стрима по частоте кадров: {0}
        /// </summary>
        internal static string UnknownStreamVideoFrameRateException {
            get {
                return ResourceManager.GetString("UnknownStreamVideoFrameRateException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализационную строку, похожую на Не удалось разпознать тип видео стрима по разрешению: {0}
        /// </summary>
        internal static string UnknownStreamVideoResolutionException {
            get {
                return ResourceManager.GetString("UnknownStreamVideoResolutionException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на  Не удалось получить атрибуты видео кадра для камеры {0}.
        /// </summary>
        internal static string VideoExtraDataGetException {
            get {
                return ResourceManager.GetString("VideoExtraDataGetException", resourceCulture);
            }
        }
    }
}
