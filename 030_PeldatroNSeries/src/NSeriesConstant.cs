using VideoSource;

namespace Peldatro.NSeries
{
    public abstract class NSeriesConstant
    {
        /// <summary>
        /// Interval of the RTCP receiver reports (keep-alive) in milliseconds.
        /// </summary>
        public static int rtcpSendInterval = 5000;

        /// <summary>
        /// How long a param listing stays in NetCache, in seconds.
        /// </summary>
        public static int RequestLifetime = 5;

        public static int GlobalTimeOutRequest = 5000;
        public static int LocalTimeOutRequest = 20000;

        /// <summary>
        /// A non-local address gets the shorter global timeout; a local one the longer one.
        /// </summary>
        public static int GetTimeOutRequestByIP(string ipAddress)
        {
            return ConString.IsIPLocal(ipAddress) ? LocalTimeOutRequest : GlobalTimeOutRequest;
        }
    }
}
