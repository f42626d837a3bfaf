/*
 * Extends DeviceInfo with the values a B-series device reports: a numeric id, a nullable machine
 * type, a multicast address and port, and a UUID. All of it is serializable.
 */
using System;
using VideoSource;
using Peldatro.NetworkDeviceInfo;

namespace b900Cam
{
    /// <summary>
    /// Информация об устройствах серии "B"
    /// </summary>
    [Serializable]
    public class BSeriesDeviceInfo : DeviceInfo
    {

        #region Properties (a lot)

        public int DeviceID { get; set; }

        public DVS_MACHINE_TYPE? DeviceType { get; set; }

        public string MulticastIPAddress { get; set; }

        public int MulticastPort { get; set; }

        public string DeviceUUID { get; set; }

        #endregion
    }
}
