/*
 * Read-only view over a UPNP_CONFIG record that passes each field through unchanged; InternalData
 * returns the record itself.
 */
using System;

namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// UPnP port mapping settings read from UPNP_CONFIG.
    /// </summary>
    public class UpnpConfig
    {
        /// <summary>
        /// Set once by the constructor; no member of this class changes it afterwards.
        /// </summary>
        private UPNP_CONFIG config;

        public UpnpConfig(UPNP_CONFIG config)
        {
            this.config = config;
        }

        public UPNP_CONFIG InternalData { get { return config; } }
        public Int16 UpnpOpen { get { return config.upnpOpen; } }
        public byte UpnpEthNo { get { return config.upnpEthNo; } }
        public byte UpnpMode { get { return config.upnpMode; } }
        public Int16 UpnpPortWeb { get { return config.upnpPortWeb; } }
        public Int16 UpnpPortData { get { return config.upnpPortData; } }
        public UInt32 UpnpHost { get { return config.upnpHost; } }
        public Int16 UpnpStatusWeb { get { return config.upnpStatusWeb; } }
        public Int16 UpnpStatusData { get { return config.upnpStatusData; } }
    }
}
