using System;
using System.Text;

namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// Time server settings of a camera, read from and written back as NTP_CONFIG.
    /// </summary>
    public class NTPConfig
    {
        public bool On { get; set; }
        public string ServerURL { get; set; }
        public int TimeZone { get; set; }

        public NTPConfig()
        {
            ServerURL = "";
        }

        public NTPConfig(NTP_CONFIG config)
        {
            On = config.ntpOpen != 0;
            ServerURL = config.ntpHost == null ? "" : Encoding.ASCII.GetString(config.ntpHost).Split('\0')[0];
            TimeZone = config.ntpTimeZone;
        }

        /// <summary>
        /// The settings as the device takes them; a server name longer than 32 bytes is cut.
        /// </summary>
        public NTP_CONFIG InternalData
        {
            get
            {
                NTP_CONFIG config = new NTP_CONFIG();
                config.ntpOpen = (byte)(On ? 1 : 0);
                config.ntpTimeZone = TimeZone;
                config.ntpHost = new byte[32];
                byte[] host = Encoding.ASCII.GetBytes(ServerURL ?? "");
                Array.Copy(host, config.ntpHost, Math.Min(host.Length, config.ntpHost.Length));
                return config;
            }
        }
    }
}
