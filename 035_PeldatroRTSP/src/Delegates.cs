using System.Collections.Generic;

namespace Peldatro.RTSP
{
    /// <summary>
    /// Делегат обработчика событий, отправляющего пакет RTCP
    /// </summary>
    /// <param name="participant">Участник сессии, запросивший отправку очередного пакета</param>
    /// <returns>Сформированный пакеты</returns>
    public delegate List<RTCPCompoundPacket> RTCPTimerHandler(RtpParticipant participant);



    /// <summary>
    /// Обработчик, формирующий список RTCP-пакетов
    /// </summary>
    /// <param name="receiver">Приёмник, для которого формируются RTCP-пакеты</param>
    /// <returns>Последовательность пакетов, отосланных данному приёмнику</returns>
    public delegate List<RTCPCompoundPacket> RTCPPacketsFormer(RtpReceiver receiver);



    /// <summary>
    /// Делегат обработчика события получения GET_PARAMETER
    /// </summary>
    /// <param name="sender">Источник события</param>
    /// <param name="args">Аргументы события</param>
    public delegate void GetParameterReceiveDelegate(object sender, GetParameterReceiveEventArgs args);



    /// <summary>
    /// Делегат обработчика события отправки GET_PARAMETER
    /// </summary>
    /// <param name="sender">Источник события</param>
    /// <param name="args">Аргументы события</param>
    public delegate void GetParameterSendDelegate(object sender, GetParameterSendEventArgs args);



    /// <summary>
    /// Делегат обработчика нового RTCP-пакета
    /// </summary>
    /// <param name="packet">Полученный составной RTCP-пакет</param>
    /// <returns>Результат обработки пакета</returns>
    public delegate bool NewRTCPPacketHandler(RTCPCompoundPacket packet);



    /// <summary>
    /// Делегат обработчика нового RTP-пакета
    /// </summary>
    /// <param name="packet">Полученный RTP-пакет</param>
    /// <returns>Результат обработки пакета</returns>
    public delegate bool NewRTPPacketHandler(RTPPacket packet);



    /// <summary>
    /// Делегат обработчика появления нового источника
    /// </summary>
    /// <param name="SSRC">SSRC нового источника</param>
    public delegate void NewSSRCHandler(uint SSRC);



    /// <summary>
    /// Делегат обработчика полученных из сети данных
    /// </summary>
    /// <param name="buffer">Буфер с данными</param>
    /// <param name="start">Начало данных в буфере</param>
    /// <param name="length">Длина данных</param>
    /// <returns>SSRC источника пакета</returns>
    public delegate uint RawDataReceiveDelegate(byte[] buffer, int start, int length);
}
