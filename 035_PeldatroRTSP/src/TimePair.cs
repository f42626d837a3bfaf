using log4net;

namespace Peldatro.RTSP
{
    /// <summary>
    /// Пара отметок времени
    /// </summary>
    class TimePair
    {
        /// <summary>
        /// Время в секундах от 01/01/1900 зафиксирована в NTP и указывает, когда данные в пакете были сформированы. NTP-временная метка состоит из 32 (в секундах) и 32 бита (доли секунд)
        /// </summary>
        public double NtpSecond { get; set; }

        /// <summary>
        /// Время согласно RTP-метке. Так же как и NTP, RTP timestamp фиксирует, когда формировались данные, 
        /// но состоит всего из 32-бит и приращивается только на величину выборок сигнала, поэтому точного времени отправки 
        /// пакета рассчитанного по этой метке определить нельзя
        /// </summary>
        public uint RTPTimestamp { get; set; }



        /// <summary>
        /// Создание объекта - пары временных меток
        /// </summary>
        /// <param name="ntpSecond">Время в секундах от 01/01/1900 зафиксирована в NTP</param>
        /// <param name="rtpTimestamp">Время согласно RTP-метке</param>
        public TimePair(double ntpSecond, uint rtpTimestamp)
        {
            // A pair ties one instant in both clocks, so other RTP timestamps can be mapped to
            // wall time by their offset from it.
            NtpSecond = ntpSecond;
            RTPTimestamp = rtpTimestamp;
        }
    }
}
