/*
 * Defines the shape of a camera's network settings. INetworkSettings gives a support flag and a
 * Get/Set pair per connection kind, and the interfaces below list each kind's values. Ethernet,
 * Wi-Fi and mobile settings share the address fields through IIPSettings and the IPSettings base,
 * whose Clone also copies the MAC address array. VPN, DDNS and PPPoE settings have their own
 * classes and copy memberwise. All classes are marked Serializable.
 */
using System;

namespace Peldatro.Camera.NetworkSettings
{
    /// <summary>
    /// Network settings of a camera by connection kind. Each Get returns a copy the caller may
    /// change and hand back to Set; a kind the camera lacks (Is*Supported false) is not asked.
    /// A null value in the settings means "not read / leave as it is".
    /// </summary>
    public interface INetworkSettings
    {
        bool IsEthernetSupported { get; }
        bool IsWiFiSupported { get; }
        bool IsLTESupported { get; }
        bool IsVPNSupported { get; }
        bool IsDDNSSupported { get; }
        bool IsPPPoESupported { get; }

        IEthernetSettings GetEthernetSettings();
        void SetEthernetSettings(IEthernetSettings value);
        IWiFiSettings GetWiFiSettings();
        void SetWiFiSettings(IWiFiSettings value);
        IMobileSettings GetLTESettings();
        void SetLTESettings(IMobileSettings value);
        IVPNSettings GetVPNSettings();
        void SetVPNSettings(IVPNSettings value);
        IDDNSSettings GetDDNSSettings();
        void SetDDNSSettings(IDDNSSettings value);
        IPPPoESettings GetPPPoESettings();
        void SetPPPoESettings(IPPPoESettings value);
    }

    public interface IIPSettings
    {
        string IPAddress { get; set; }
        string SubnetMask { get; set; }
        string Gateway { get; set; }
        string DNS1 { get; set; }
        string DNS2 { get; set; }
        /// <summary>
        /// A byte array, unlike the string fields; its length is not checked here.
        /// </summary>
        byte[] MacAddress { get; set; }
    }

    public interface IEthernetSettings : IIPSettings
    {
        /// <summary>
        /// Nullable ports and flags can be left null, unlike the plain bool Enabled and Exists
        /// values of the other kinds.
        /// </summary>
        ushort? WebPort { get; set; }
        ushort? DataPort { get; set; }
        bool? DHCPOn { get; set; }
        bool? DHCPOnDefault { get; set; }
    }

    public interface IWiFiSettings : IIPSettings
    {
        bool Enabled { get; set; }
        bool Exists { get; set; }
        bool? DHCPOn { get; set; }
        string SSID { get; set; }
        string Password { get; set; }
        EncryptionTypeWiFi EncryptionType { get; set; }
        EncryptionModeWiFi EncryptionMode { get; set; }
        int? Channel { get; set; }
    }

    public interface IMobileSettings : IIPSettings
    {
        bool Enabled { get; set; }
        bool Exists { get; set; }
        string AccessPointName { get; set; }
        string Login { get; set; }
        string Password { get; set; }
    }

    public interface IVPNSettings
    {
        bool Enabled { get; set; }
        string ServerURL { get; set; }
        string UserName { get; set; }
        string Password { get; set; }
        string IPAddress { get; set; }
    }

    public interface IDDNSSettings
    {
        bool Enabled { get; set; }
        string Provider { get; set; }
        string ServerURL { get; set; }
        string UserName { get; set; }
        string Password { get; set; }
        string DomainName { get; set; }
        ushort? ServerPort { get; set; }
        ushort? MapDataPort { get; set; }
        ushort? MapWebPort { get; set; }
    }

    public interface IPPPoESettings
    {
    }

    /// <summary>
    /// These enums declare no named values, so their properties hold 0 unless a cast value is
    /// assigned.
    /// </summary>
    public enum EncryptionTypeWiFi
    {
    }

    public enum EncryptionModeWiFi
    {
    }

    /// <summary>
    /// Binary serialization needs every class in a hierarchy marked Serializable, the abstract base
    /// included.
    /// </summary>
    [Serializable]
    public abstract class IPSettings : IIPSettings, ICloneable
    {
        public string IPAddress { get; set; }
        public string SubnetMask { get; set; }
        public string Gateway { get; set; }
        public string DNS1 { get; set; }
        public string DNS2 { get; set; }
        public byte[] MacAddress { get; set; }

        public object Clone()
        {
            // MemberwiseClone keeps the runtime type, so cloning an EthernetSettings gives an
            // EthernetSettings with its own ports and flags copied. Strings and nullables can be
            // shared safely; the array would be shared too, so it is copied. Changing
            // copy.MacAddress[0] therefore leaves the original unchanged.
            var copy = (IPSettings)MemberwiseClone();
            copy.MacAddress = MacAddress == null ? null : (byte[])MacAddress.Clone();
            return copy;
        }
    }

    [Serializable]
    public class EthernetSettings : IPSettings, IEthernetSettings
    {
        public ushort? WebPort { get; set; }
        public ushort? DataPort { get; set; }
        public bool? DHCPOn { get; set; }
        public bool? DHCPOnDefault { get; set; }
    }

    [Serializable]
    public class WiFiSettings : IPSettings, IWiFiSettings
    {
        public bool Enabled { get; set; }
        public bool Exists { get; set; }
        public bool? DHCPOn { get; set; }
        public string SSID { get; set; }
        public string Password { get; set; }
        public EncryptionTypeWiFi EncryptionType { get; set; }
        public EncryptionModeWiFi EncryptionMode { get; set; }
        public int? Channel { get; set; }
    }

    [Serializable]
    public class MobileSettings : IPSettings, IMobileSettings
    {
        public bool Enabled { get; set; }
        public bool Exists { get; set; }
        public string AccessPointName { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
    }

    [Serializable]
    public class VPNSettings : IVPNSettings, ICloneable
    {
        public bool Enabled { get; set; }
        public string ServerURL { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string IPAddress { get; set; }

        public object Clone()
        {
            // Every member is a string or a bool, so a memberwise copy is fully independent of the
            // original.
            return MemberwiseClone();
        }
    }

    [Serializable]
    public class DDNSSettings : IDDNSSettings, ICloneable
    {
        public bool Enabled { get; set; }
        public string Provider { get; set; }
        public string ServerURL { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DomainName { get; set; }
        public ushort? ServerPort { get; set; }
        public ushort? MapDataPort { get; set; }
        public ushort? MapWebPort { get; set; }

        public object Clone()
        {
            // Strings, a bool and nullable ushorts only, so the memberwise copy shares nothing
            // mutable.
            return MemberwiseClone();
        }
    }

    [Serializable]
    public class PPPoESettings : IPPPoESettings, ICloneable
    {
        public object Clone()
        {
            // Has no fields, so Clone just yields a new empty instance of the same type.
            return MemberwiseClone();
        }
    }
}
