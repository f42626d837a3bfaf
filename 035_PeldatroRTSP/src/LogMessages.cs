namespace Peldatro.RTSP
{
    /// <summary>
    /// Texts of this part's log lines.
    /// </summary>
    internal static class LogMessages
    {
        public const string Log_RtpTcpReceiveCompleted = "Приём RTP-пакетов через TCP от {0} завершён.";
    }
}
