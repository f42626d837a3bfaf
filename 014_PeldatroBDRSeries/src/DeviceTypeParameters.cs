/*
 * Holds a Device and builds its DeviceConfiguration lazily on the first property read, but only
 * when a device is set and its status is not none. The result is cached and reused afterwards.
 */
namespace Peldatro.BDRSeries
{
    internal class DeviceTypeParameters
    {
        private Device device = null;
        private DeviceConfiguration deviceConfiguration;
        public DeviceConfiguration DeviceConfiguration
        {
            get
            {
                if (deviceConfiguration == null && device != null && device.status != VideoSource.ConStatus.none)
                    deviceConfiguration = new DeviceConfiguration(device);
                return deviceConfiguration;
            }
        }

        public DeviceTypeParameters(Device device)
        {
            this.device = device;
        }

    }
}
