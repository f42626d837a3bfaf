using System;
using VideoSource;

namespace Peldatro.CamSearch
{
    /// <summary>
    /// A device found by one of the searchers: its series, network settings and model. Two infos
    /// are equal when all these are; the time it was last seen is not compared.
    /// </summary>
    [Serializable]
    public class DeviceInfo
    {
        public CamType Series;
        public string Name = "";
        public string Model = "";
        public DVS_MACHINE_TYPE? DeviceType;
        public int ChannelNum;
        public int DeviceID;
        public string IPAddress = "";
        public string Mask = "";
        public string Gateway = "";
        public string DNS = "";
        public int DataPort;
        public int WebPort;
        public string MulticastIPAddress = "";
        public int MulticastPort;
        public byte[] MacAddress;
        public DateTime LastDetectionTime = DateTime.Now;

        /// <summary>
        /// The MAC as colon-separated upper-case hex; empty when none was received.
        /// </summary>
        public string MacAddressPresent
        {
            get { return MacAddress == null ? "" : ToolsClass.MacAddressToString(MacAddress, ":").ToUpper(); }
        }

        public static bool operator ==(DeviceInfo a, DeviceInfo b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.Series == b.Series && a.Name == b.Name && a.Model == b.Model && a.DeviceType == b.DeviceType
                && a.ChannelNum == b.ChannelNum && a.DeviceID == b.DeviceID && a.IPAddress == b.IPAddress && a.Mask == b.Mask
                && a.Gateway == b.Gateway && a.DNS == b.DNS && a.DataPort == b.DataPort && a.WebPort == b.WebPort
                && a.MulticastIPAddress == b.MulticastIPAddress && a.MulticastPort == b.MulticastPort && a.MacAddressPresent == b.MacAddressPresent;
        }

        public static bool operator !=(DeviceInfo a, DeviceInfo b)
        {
            return !(a == b);
        }
    }
}
