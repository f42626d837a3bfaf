namespace Peldatro.BSSeries
{
	#region class Constants
	
	/// <summary>
    /// Класс описывает Константы, используемые в BS сериии.
    /// </summary>
    public abstract class Constants
    {
    	#region Constants
    	   	
    	/// <summary>
        /// Шаблон запроса по протоколу HTTP с каналом, параметром и пользователем.
        /// </summary>
        public const string PathWithChannel = "http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}";
        
        /// <summary>
        /// Шаблон запроса по протоколу HTTP с параметром и пользователем.
        /// </summary>
        public const string PathWithAction = "http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}";
    	
    	/// <summary>
        /// Шаблон запроса по протоколу HTTP с пользователем.
        /// </summary>
        public const string Path = "http://{0}/cgi-bin/{1}?&user={2}&pwd={3}";
        
        /// <summary>
        /// Интервал отправки отчетов камере (Content-send) в миллисекундах.
        /// </summary>
        public static int rtcpSendInterval = 5000;

        /// <summary>
        /// Multicast-адрес, по которому осуществляется посылка поисковых сообщений
        /// </summary>
        public static string multiSearchAddress = "224.188.188.188";

        /// <summary>
        /// Порт, по которому осуществляется посылка поисковых сообщений
        /// </summary>
        public static int multiSearchSendPort = 39048;

        /// <summary>
        /// Порт, по которому осуществляется прием поисковых сообщений
        /// </summary>
        public static int multiSearchReceivePort = 30583;

        /// <summary>
        /// Текст сообщения поиска
        /// </summary>
        public static string multiSearchSendText = "SearchServer";

        /// <summary>
        /// Таймаут на прием поисковых ответов
        /// </summary>
        public static int receiveTimeOut = 20000;

        #endregion //Constants
    }
    
    #endregion //class Constants
}
