/*
 * Serializable per-device settings, with TCP transport and an empty profile URI by default. Clone
 * returns a shallow memberwise copy.
 */
using System;
using VideoSource;

namespace Peldatro.BDRSeries
{
    [Serializable()]
    public class DeviceTypeSpecificStoredParameters : ICloneable
    {

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public NET_PROTOCOL_TYPE transportProtocolType = NET_PROTOCOL_TYPE.TCP;

        public string currentProfileUri = "";

    }
}
