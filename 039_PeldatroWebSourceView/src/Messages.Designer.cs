namespace Peldatro.WebSourceView
{
	/// <summary>
	///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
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
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Peldatro.WebSourceView.Messages", typeof(Messages).Assembly);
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
		///   Ищет локализованную строку, похожую на Флаг получения кадра I-типа не установлен, кадры не отправляются.
		/// </summary>
		internal static string IntraFrameReceivedFlagNotSet {
			get {
				return ResourceManager.GetString("IntraFrameReceivedFlagNotSet", resourceCulture);
			}
		}
		
		/// <summary>
		///   Ищет локализованную строку, похожую на Получены данные аудиоканала.
		/// </summary>
		internal static string Log_AcceptAudioFrame {
			get {
				return ResourceManager.GetString("Log_AcceptAudioFrame", resourceCulture);
			}
		}
		
		/// <summary>
		///   Ищет локализованную строку, похожую на Получен видеокадр.
		/// </summary>
		internal static string Log_AcceptVideoFrame {
			get {
				return ResourceManager.GetString("Log_AcceptVideoFrame", resourceCulture);
			}
		}
		
		/// <summary>
		///   Ищет локализованную строку, похожую на Счётчик времени аудиопакетов сброшен.
		/// </summary>
		internal static string Log_AudioTimestampReset {
			get {
				return ResourceManager.GetString("Log_AudioTimestampReset", resourceCulture);
			}
		}
		
		/// <summary>
		///   Ищет локализованную строку, похожую на Получен поврежденный видеокадр.
		/// </summary>
		internal static string Log_BadVideoFrame {
			get {
				return ResourceManager.GetString("Log_BadVideoFrame", resourceCulture);
			}
		}
		
		/// <summary>
		///   Ищет локализованную строку, похожую на Time:{0:hh\:mm\:ss\.fff}ms.
		/// </summary>
		internal static string Log_DeviceAccessElapsed {
			get {
				return ResourceManager.GetString("Log_DeviceAccessElapsed", resourceCulture);
			}
		}
		
		/// <summary>
		///   Ищет локализованную строку, похожую на Принудительный пропуск аудиопакета.
		/// </summary>
		internal static string Log_DropAudioFrame {
			get {
				return ResourceManager.GetString("Log_DropAudioFrame", resourceCulture);
			}
		}
		
		/// <summary>
		///   Ищет локализованную строку, похожую на Принудительный пропуск видеокадра.
		/// </summary>
		internal static string Log_DropVideoFrame {
			get {
				return ResourceManager.GetString("Log_DropVideoFrame", resourceCulture);
			}
		}
		
		/// <summary>
		///   Ищет локализованную строку, похожую на Флаг получения кадра I-типа сброшен.
		/// </summary>
		internal static string Log_IntraFlagReset {
			get {
				return ResourceManager.GetString("Log_IntraFlagReset", resourceCulture);
			}
		}
		
		/// <summary>
		///   Ищет локализованную строку, похожую на Флаг получения кадра I-типа установлен, кадры готовы к отправке.
		/// </summary>
		internal static string Log_IntraFlagSet {
			get {
				return ResourceManager.GetString("Log_IntraFlagSet", resourceCulture);
			}
		}
		
		/// <summary>
		///   Ищет локализованную строку, похожую на Старт рабочего потока.
		/// </summary>
		internal static string Log_SourceWorkerThreadStart {
			get {
				return ResourceManager.GetString("Log_SourceWorkerThreadStart", resourceCulture);
			}
		}
		
		/// <summary>
		///   Ищет локализованную строку, похожую на Останов рабочего потока.
		/// </summary>
		internal static string Log_SourceWorkerThreadStop {
			get {
				return ResourceManager.GetString("Log_SourceWorkerThreadStop", resourceCulture);
			}
		}
		
		/// <summary>
		///   Ищет локализованную строку, похожую на Получен кадр неизвестного типа.
		/// </summary>
		internal static string Log_UnknownTypeVideoFrame {
			get {
				return ResourceManager.GetString("Log_UnknownTypeVideoFrame", resourceCulture);
			}
		}
		
		/// <summary>
		///   Ищет локализованную строку, похожую на Задержка kиллисекунд до полного кадра.
		/// </summary>
		internal static string Log_WaitIntervalReset {
			get {
				return ResourceManager.GetString("Log_WaitIntervalReset", resourceCulture);
			}
		}
		
		/// <summary>
		///   Ищет локализованную строку, похожую на Получен кадр I или P типа. Ожидание кадра I типа. Задержка {0}ms.
		/// </summary>
		internal static string Log_WaitIntervalSet {
			get {
				return ResourceManager.GetString("Log_WaitIntervalSet", resourceCulture);
			}
		}
		
		/// <summary>
		///   Ищет локализованную строку, похожую на Флаг получения кадра I-типа не установлен, сообщение Не отправлено.
		/// </summary>
		internal static string StreamStartedMessageSendedFlagNotSet {
			get {
				return ResourceManager.GetString("StreamStartedMessageSendedFlagNotSet", resourceCulture);
			}
		}
		
		/// <summary>
		///   Ищет локализованную строку, похожую на Превышено время ожидания получения видео..
		/// </summary>
		internal static string VideoLostTimeoutExceed {
			get {
				return ResourceManager.GetString("VideoLostTimeoutExceed", resourceCulture);
			}
		}
	}
}
