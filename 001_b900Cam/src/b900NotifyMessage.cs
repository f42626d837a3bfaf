namespace b900Cam
{
    /// <summary>
    /// Thread Windows messages
    /// </summary>
    internal enum b900NotifyMessage
    {
        /// <summary>
        /// Each member has an explicit value, so members can be reordered freely, but the numbers
        /// themselves must stay unique and must not be changed.
        /// </summary>
        HHMSG_ALARM_OUTPUT = 0x00000003,
        /// <summary>
        /// The literal has an extra leading zero but still equals 10, so it stays distinct from
        /// HHMSG_ALARM_OUTPUT_NEW (11) and HHMSG_ALARM_LOST_NEW (12).
        /// </summary>
        HHMSG_ALARM_LOST   = 0x00000000A,

        /// <summary>
        /// Message close connection
        /// </summary>
        HHMSG_CHANNEL_CLOSE = 0x00000001, //Действие камеры (Например при watchdog рестарте камеры)
        /// <summary>
        /// Message close connection
        /// </summary>
        HHMSG_CONNECT_CLOSE = 0x00000000, //Обрыв соединения к камере

        /// <summary>
        /// Сообщение захвата процента написанной нарезки
        /// </summary>
        HHMSG_UPDATE_SAVE_PERCENT = 0x00000005,

        /// <summary>
        /// Сообщение купирования процента разрезанного файла
        /// </summary>
        HHMSG_UPDATE_SEND_PERCENT = 0x00000004,

        /// <summary>
        /// New message type for alarm open
        /// </summary>
        HHMSG_ALARM_OUTPUT_NEW = 0x0000000B,

        /// <summary>
        /// New message type for alarm close
        /// </summary>
        HHMSG_ALARM_LOST_NEW  = 0x0000000C
    }
}
