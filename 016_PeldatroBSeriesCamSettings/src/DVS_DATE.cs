namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// Структура даты видеорегистратора
    /// </summary>
    public struct DVS_DATE
    {
        /// <summary>
        /// год (0-99, коррекция 2000)
        /// </summary>
        public byte year;
        /// <summary>
        /// месяц (1-12)
        /// </summary>
        public byte month;
        /// <summary>
        /// день (1-31)
        /// </summary>
        public byte day;
        /// <summary>
        /// неделя (1-7)
        /// </summary>
        public byte week; 
        /// <summary>
        /// час (0-23)
        /// </summary>
        public byte hour;
        /// <summary>
        /// минута (0-59)
        /// </summary>
        public byte minute;
        /// <summary>
        /// секунда (0-59)
        /// </summary>
        public byte second;
    }
}
