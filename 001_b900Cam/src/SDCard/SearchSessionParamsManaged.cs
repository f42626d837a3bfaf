using b900Cam.SDCard.SDKManaged;
using Peldatro.BSeries.CamSettings;
using Peldatro.BSeries.Interface;
using log4net;
using System.Data.SqlClient;
using System.Net.Sockets;
using VideoSource;

namespace b900Cam.SDCard
{
    /// <summary>
    /// Представляет параметры нативного SDK-соединения для поиска файлов в архиве
    /// </summary>
    public class SearchSessionParamsManaged : SessionParams
    {
        /// <summary>
        /// Таймаут для поиска файлов
        /// </summary>
        public int SearchTimeout { get; private set; }
        /// <summary>
        /// Определяет, поддерживается ли новый тип поиска (ускоренного)
        /// </summary>
        public bool IsNewSearchSupported { get; set; }

        /// <summary>
        /// Создает новый объект параметров соединения
        /// </summary>
        /// <param name="conString">Данные соединения</param>
        /// <param name="socket">Сокетное соединение (закрытое)</param>
        /// <param name="socketRSTimeout">Таймаут для Send-Recv на закрытом сокете</param>
        /// <param name="searchTimeout">Таймаут для поиска</param>
        public SearchSessionParamsManaged(ConString conString, Socket socket, int socketRSTimeout, int searchTimeout)
            : base(conString, socket, socketRSTimeout)
        {
            // SearchTimeout is fixed at construction. IsNewSearchSupported stays false until a
            // caller sets it.
            this.SearchTimeout = searchTimeout;
        }
    }
}
