using System;
using VideoSource;

namespace Peldatro.Camera
{
    /// <summary>
    /// Network and identity data of a camera as last read from it. networkFilled and infoFilled
    /// tell whether the network part and the identity part have been read.
    /// </summary>
    [Serializable]
    public class CameraNetworkSettings : ICloneable
    {
        public ConString conString = new ConString();
        public string Mask = "";
        public string Gateway = "";
        public string DNS = "";
        public int Port;
        public int WebPort;
        public string MulticastIP = "";
        public int MulticastPort;
        public byte[] MACAddress = new byte[6];
        public string CameraName = "";
        public string CameraModel = "";
        public CamType CameraSeries;
        public bool DDNSEnabled;
        public string DDNSProvider = "";
        public string DDNSDomain = "";
        public string DDNSRegName = "";
        public string DDNSPassword = "";
        public int DDNSServerPort;
        public bool networkFilled;
        public bool infoFilled;

        public virtual object Clone()
        {
            var copy = (CameraNetworkSettings)MemberwiseClone();
            copy.conString = conString != null ? (ConString)conString.Clone() : null;
            copy.MACAddress = MACAddress != null ? (byte[])MACAddress.Clone() : null;
            return copy;
        }

        /// <summary>
        /// Copies these settings into target, a settings object of this or a derived type.
        /// </summary>
        public void CopyTo(CameraNetworkSettings target)
        {
            var copy = (CameraNetworkSettings)Clone();
            foreach (var field in typeof(CameraNetworkSettings).GetFields())
            {
                field.SetValue(target, field.GetValue(copy));
            }
        }
    }
}
