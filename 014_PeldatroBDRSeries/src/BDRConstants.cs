/*
 * Holds timing and retry-limit constants, and picks a request timeout for an IP address: 2500 ms
 * when ConString judges it local, otherwise 5000 ms.
 */
using VideoSource;

namespace Peldatro.BDRSeries
{
    abstract class BDRConstants
    {
        public const int GLOBAL_REQUEST_TIMEOUT_MILLISECONDS = 5000;
        public const int LOCAL_REQUEST_TIMEOUT_MILLISECONDS = 2500;

        public const int CONNECTED_CHANNELS_REFRESH_MIN_INTERVAL_SECONDS = 10;

        public const int UNSUCCESSFUL_REBOOT_TIMER_ELAPSED_MAX_NUMBER = 26;

        #region Methods

        public static int GetTimeOutRequestByIP(string ipAddress)
        {
            if (!string.IsNullOrEmpty(ipAddress))
            {
                return ConString.IsIPLocal(ipAddress) ? LOCAL_REQUEST_TIMEOUT_MILLISECONDS : GLOBAL_REQUEST_TIMEOUT_MILLISECONDS;
            }

            // A null or empty address returns 0 instead of either timeout.
            return 0;
        }

        #endregion
    }
}
