using System.Reflection;
using log4net;

namespace b900Cam
{
    /// <summary>
    /// State of the half-duplex switch of the camera microphone (B900Cam.VolMicOn/VolMicOff).
    /// </summary>
    internal class MicVolumeMeter
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool micstate;
        public bool verbose;
        /// <summary>Silence in ms before the camera microphone is turned back on.</summary>
        public long turnMicOnLatency = 500;

        public void Verbose(string message)
        {
            log.Debug(message);
        }
    }
}
