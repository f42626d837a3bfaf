/*
 * Editable wireless settings. The parameterless constructor gives empty strings and a zeroed
 * 6-byte MAC; the other constructor converts a WF_NET_CONFIG record, turning numeric addresses
 * into text through ToolsClass.IntToIP and length-counted buffers into strings.
 */
using System;
using System.Text;
using VideoSource;

namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// Wireless network settings of a camera, filled from WF_NET_CONFIG.
    /// </summary>
    public class WifiConfig : ICloneable
    {
        public bool WifiOn { get; set; }
        public bool DHCPOn { get; set; }
        public string IP { get; set; }
        public string Subnet { get; set; }
        public string Gateway { get; set; }
        public string DNS { get; set; }
        public string DNS2 { get; set; }
        public byte[] MAC { get; set; }
        public string SSID { get; set; }
        public string Pwd { get; set; }
        public int Channel { get; set; }
        public int Bps { get; set; }
        public int Type { get; set; }

        public WifiConfig()
        {
            IP = Subnet = Gateway = DNS = DNS2 = SSID = Pwd = "";
            MAC = new byte[6];
        }

        /// <summary>
        /// SSID and password are the first ssidLen/pswLen bytes of their buffers.
        /// </summary>
        public WifiConfig(WF_NET_CONFIG config)
        {
            // Only the value 1 switches a flag on; 0, 2 or any other value reads as off.
            WifiOn = config.wfOpen == 1;
            DHCPOn = config.dhcpOpen == 1;
            IP = ToolsClass.IntToIP(config.ipAddress);
            Subnet = ToolsClass.IntToIP(config.subMask);
            Gateway = ToolsClass.IntToIP(config.gateWay);
            DNS = ToolsClass.IntToIP(config.dnsIP1);
            DNS2 = ToolsClass.IntToIP(config.dnsIP2);
            MAC = config.macAddress ?? new byte[6];
            SSID = GetText(config.ssidName, config.ssidLen);
            Pwd = GetText(config.pswText, config.pswLen);
            Channel = config.channel;
            Bps = config.bps;
            Type = config.type;
        }

        private static string GetText(byte[] buffer, byte length)
        {
            // Math.Min keeps the read inside the buffer: a length of 40 on a 32-byte buffer
            // decodes only 32 bytes, and a length of 0 gives an empty string.
            return buffer == null ? "" : Encoding.ASCII.GetString(buffer, 0, Math.Min(length, buffer.Length));
        }

        public object Clone()
        {
            // A shallow copy: strings are immutable, but the clone and the original share the same
            // MAC array, so changing its bytes changes both.
            return MemberwiseClone();
        }
    }
}
