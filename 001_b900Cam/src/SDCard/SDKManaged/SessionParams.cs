using Peldatro.BSeries.CamSettings;
using System.Net.Sockets;
using VideoSource;
using Peldatro.ApplicationEnviroment;
using log4net;
namespace b900Cam.SDCard.SDKManaged
{
    /// <summary>
    /// Базовистский класс для параметров общего SDK-соединения
    /// </summary>
    public class SessionParams
    {
        /// <summary>
        /// Данные соединения
        /// </summary>
        public ConString ConString { get; private set; }
        /// <summary>
        /// Сокетное соединение
        /// </summary>
        public Socket Socket { get; private set; }
        /// <summary>
        /// Таймаут для Send-Recv на сокетной операции
        /// </summary>
        public int SocketRSTimeout { get; private set; }
        /// <summary>
        /// Идентификатор подключения к устройству
        /// </summary>
        public int LogonID { get; set; }

        /// <summary>
        /// Создает новый базовый объект параметров SDK-соединения
        /// </summary>
        /// <param name="conString">Данные соединения</param>
        /// <param name="socket">Сокетное соединение</param>
        /// <param name="socketRSTimeout">Таймаут для Send-Recv на сокетной операции</param>
        public SessionParams(ConString conString, Socket socket, int socketRSTimeout)
        {
            // Values are stored as given, and the socket is neither connected nor checked here.
            // LogonID stays 0 until set, for example from the identifier the device returns after
            // login.
            ConString = conString;
            Socket = socket;
            SocketRSTimeout = socketRSTimeout;   
        }
    }
}
