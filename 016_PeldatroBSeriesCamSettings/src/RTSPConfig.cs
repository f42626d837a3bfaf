namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// RTSP server settings of a device (media server part of EXTINFO_CONFIG_NEW, or the HTTP API's rtsp keys).
    /// </summary>
    public class RTSPConfig
    {
        public RTSPConfig()
        {
        }

        // MEDIA_SERVER declares none of its fields yet, so nothing is read from it
        public RTSPConfig(MEDIA_SERVER config)
        {
        }

        public bool RTSPOn { get; set; }
        public ushort RTSPPort { get; set; }
        public bool RTSPAuthorization { get; set; }
    }
}
