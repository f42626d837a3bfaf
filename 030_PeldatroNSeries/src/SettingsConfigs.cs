using System;

namespace Peldatro.NSeries
{
    /// <summary>
    /// Wireless settings (General.Network.Wireless and its W0 profile).
    /// </summary>
    public class WifiOptions : ICloneable
    {
        public bool WifiOn;
        public bool DHCPOn;
        public bool DNSAuto;
        public string IP = "";
        public string Subnet = "";
        public string Gateway = "";
        public string DNS = "";
        public string DNS2 = "";
        public byte[] MAC;
        public int SelectedAdapter;
        public string SSID = "";
        public bool ManagedType;
        public string AuthType = "";
        public string WpaEncr = "";
        public string WpaMethod = "";
        public string WpaPhrase = "";
        public string WpaKey = "";
        public bool WepEncr;
        public bool WepLong;
        public bool WepHexMode;
        public int WepActiveKey;
        public string WepPass = "";
        public string WepKey0 = "";
        public string WepKey1 = "";
        public string WepKey2 = "";
        public string WepKey3 = "";

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// UPnP settings; UpnpOnFormat tells how the camera spells the Enabled flag.
    /// </summary>
    public class UpnpOptions
    {
        public bool UpnpOpn;
        public BoolFormat UpnpOnFormat;
        public bool UpnpNatOpn;
        public ushort UpnpHTTP;
        public ushort UpnpHTTPS;
        public ushort UpnpRTSP;
    }

    public class FTPConfig
    {
        public bool FTPOn;
        public string FtpUrl = "";
        public string FtpUser = "";
        public string FtpPsw = "";
        public bool FtpPassive;
        public bool FtpVideo;
        public bool FTPSave;
        public int FtpStream;
        public bool MotionTrigger;
        public bool AudioTrigger;
        public bool SensorTrigger;
        public bool LossTrigger;
        public string FtpPath = "";
        public string FileName = "";
        public string FileSuffix = "";
        public bool PeriodicEnabled;
        public bool ActionPeriod;
        public bool ScheduledPeriod;
        public string PeriodSuffix = "";
        public string PeriodImageName = "";
        public string PeriodPath = "";
        public TimeSpan SendInterval;
    }

    public class MailConfig
    {
        public bool MailEnabled;
        public string SmtpServer = "";
        public ushort SmtpPort;
        public bool SSL;
        public string ToMailAddr = "";
        public string FromMailAddr = "";
        public string SubjectMail = "";
        public string TextMail = "";
        public string AuthMode = "";
        public string Pop3Server = "";
        public string Pop3User = "";
        public string Pop3Password = "";
        public string SmtpUser = "";
        public string SmtpPassword = "";
        public bool MailOnAlarm;
        public bool FileAttach;
        public string FileName = "";
        public string FileSuffix = "";
        public bool MotionTrigger;
        public bool AudioTrigger;
        public bool SensorTrigger;
        public bool LossTrigger;
        public bool MailVideo;
        public bool PeriodicEnabled;
        public string PeriodicImageName = "";
        public string PeriodicSuffix = "";
        public bool ScheduledPeriod;
        public bool ActionPeriod;
        public TimeSpan SendInterval;
    }

    /// <summary>
    /// Time settings. UpdateInterval holds the NTP update period as a time of day; 23:59:59 stands
    /// for "once a day".
    /// </summary>
    public class TimeConfig
    {
        public bool UseDHCP;
        public string DateFormat = "";
        public DateTime Datetime;
        public string SyncSource = "";
        public string TimeZone = "";
        public string TimeServer = "";
        public string TempServer = "";
        public DateTime UpdateInterval;
    }

    /// <summary>
    /// RTP port range and the multicast settings of each codec's stream.
    /// </summary>
    public class RTPConfig
    {
        public ushort StartPort;
        public ushort EndPort;
        public bool MulticastOn_H264;
        public string MulticastIP_H264 = "";
        public ushort VideoPort_H264;
        public ushort AudioPort_H264;
        public ushort TTL_H264;
        public bool MulticastOn_MPEG4;
        public string MulticastIP_MPEG4 = "";
        public ushort VideoPort_MPEG4;
        public ushort AudioPort_MPEG4;
        public ushort TTL_MPEG4;
        public bool MulticastOn_MJPEG;
        public string MulticastIP_MJPEG = "";
        public ushort VideoPort_MJPEG;
        public ushort AudioPort_MJPEG;
        public ushort TTL_MJPEG;
    }

    /// <summary>
    /// Text overlay of the picture. OSDOn is null when the camera has no Enabled key.
    /// </summary>
    public class OSDConfig
    {
        public bool? OSDOn;
        public bool DateOn;
        public bool PositionTop;
        public string TColor = "";
        public string BColor = "";
        public string Title = "";
    }

    /// <summary>
    /// IP change notification by mail. A null flag is one the camera does not list.
    /// </summary>
    public class NotifyConfig
    {
        public bool On;
        public bool? DHCP;
        public bool? Manual;
        public bool? PPPOE;
        public string ToAddr = "";
        public string Subject = "";
        public string Message = "";
    }

    /// <summary>
    /// Memory card recording. A null value is one the camera does not list.
    /// </summary>
    public class MemoryCardConfig
    {
        public bool? Enabled;
        public int? PreAlarm;
        public int? PostAlarm;
        public string Overwrite;
    }
}
