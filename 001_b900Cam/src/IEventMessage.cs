namespace b900Cam
{
    using Peldatro.BSeries.CamSettings;
    using VideoSource;

    /// <summary>
    /// Интерфейс для обработки событий камеры
    /// </summary>
    internal interface IEventMessage
    {
        /// <summary>
        /// возвращает идентификатор AV интерфейса
        /// </summary>
        System.Int64 LogonID { get; }

        /// <summary>
        /// возвращает идентификатор видеоканала
        /// </summary>
        System.Int64 OpenChannelID { get; }

        /// <summary>
        ///  Event callback for alarm lost
        /// сообщение о потере тревоги
        /// </summary>
        /// <param name="value"></param>
        void MessageAlarmLost(ALARM_STATUS_OUTPUT value);

        /// <summary>
        /// Event callback for alarm trigger
        /// сообщение об тревоге
        /// </summary>
        /// <param name="value"></param>
        void MessageAlarmOutput(ALARM_STATUS_OUTPUT value);

        /// <summary>
        /// сообщения о закрытии канала
        /// </summary>
        /// <param name="value"></param>
        void MessageChannelClose(HH_CHANNEL_INFO value);

        /// <summary>
        /// сообщение о закрытии соединения
        /// </summary>
        /// <param name="value"></param>
        void MessageConnectClose(HH_SERVER_INFO value);

        /// <summary>
        /// сообщение для обновления индикатора прогресса поискового запроса
        /// </summary>
        /// <param name="value"></param>
        void MessageUpdateSavePercent(HH_PERCENT_NOTIFY value);
    }
}
