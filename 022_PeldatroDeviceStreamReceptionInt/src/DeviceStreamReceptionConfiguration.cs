using System.Configuration;

namespace Peldatro.DeviceStreamReceptionInterface
{
    /// <summary>
    /// Where the stream reception service listens: the section "deviceStreamReceptionConfiguration"
    /// of the program's config, this machine when it is absent.
    /// </summary>
    public class DeviceStreamReceptionConfiguration : ConfigurationSection
    {
        [ConfigurationProperty("hostIP", IsRequired = false, DefaultValue = "127.0.0.1")]
        public string HostIP { get { return (string)this["hostIP"]; } }

        [ConfigurationProperty("tcpport", IsRequired = false, DefaultValue = 9510)]
        public int Tcpport { get { return (int)this["tcpport"]; } }

        public static DeviceStreamReceptionConfiguration GetDeviceStreamReceptionConfiguration()
        {
            return ConfigurationManager.GetSection("deviceStreamReceptionConfiguration") as DeviceStreamReceptionConfiguration
                ?? new DeviceStreamReceptionConfiguration();
        }
    }
}
