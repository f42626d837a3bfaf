/*
 * Defines the settings objects the video source exchanges through its option interfaces: picture
 * adjustments, network setup, user accounts, system identity, video encoding and overlay, default
 * connection, text overlay and pan-tilt actions. Most members are plain properties over private
 * fields with no range checks; PTZAction setters reject negatives, and an empty TextOverlay title
 * is hidden. Copy depth differs by class: those holding only values and strings use
 * MemberwiseClone, NetworkOptions copies its MAC array, and VideoOptions clones its resolution and
 * alternate stream recursively. UserOptions and TextOverlay compare by field values and hash
 * consistently with that.
 */
using System;
using System.Xml.Serialization;

namespace VideoSource
{
    #region IAMImageOptions interface
    /// <summary>
    /// Picture adjustment values held as bytes, so each lies in 0 to 255 by type; nothing here
    /// scales or clamps them to a device range.
    /// </summary>
    [Serializable]
    public class ImageOptions : IAMImageOptions, ICloneable
    {        
        protected byte brightness;

        protected byte hue;

        protected byte saturation;

        protected byte contrast;

        public byte Brightness
        {
            get
            {
                return brightness;
            }
            set
            {
                brightness = value;
            }
        }

        public byte Hue
        {
            get
            {
                return hue;
            }
            set
            {
                hue = value;
            }
        }

        public byte Saturation
        {
            get
            {
                return saturation;
            }
            set
            {
                saturation = value;
            }
        }

        public byte Contrast
        {
            get
            {
                return contrast;
            }
            set
            {
                contrast = value;
            }
        }

        /// <summary>
        /// All four values start at 0 with this constructor.
        /// </summary>
        public ImageOptions()
        { }

        public ImageOptions(byte brightness, byte hue, byte saturation, byte contrast)
        {
            this.brightness = brightness;
            this.hue = hue;
            this.saturation = saturation;
            this.contrast = contrast;
        }

        /// <summary>
        /// A memberwise copy is complete here because all four fields are bytes; MemberwiseClone
        /// also keeps the runtime type, so a subclass gets a copy of its own type without
        /// overriding.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

    }
    #endregion
        #region IAMNetworkOptions interface

    /// <summary>
    /// Network configuration in groups: wired addressing and DNS, DDNS registration, PPPoE dial-up,
    /// VPN and multicast, plus a protocol choice and web port bounds. Properties only store values;
    /// no address or port is parsed or checked.
    /// </summary>
    public class NetworkOptions : IAMNetworkOptions, ICloneable
    {
        private bool dhcpOn; // is dhcp server is on or off
        private string _IP; // assigned
        private string _Subnet; // assigned
        private string _Gateway; // asssigned
        private string _DNS;
        private string dns2; // dns2
        private int _WebPort; // http port 
        /// <summary>
        /// Nullable, so a missing data port is kept as null and stays distinct from a port of 0.
        /// </summary>
        private int? _DataPort; // asssigned
        private bool ddnsOn;
        private bool autoDNS;
        /// <summary>
        /// The MAC property returns and stores this array itself, so a caller that edits the
        /// returned array changes this object; Clone is the only place that copies it.
        /// </summary>
        private byte[] mac; // mac address of the camera

        private string _DDNSProvider;
        private string _DDNSRegname;
        private string _DDNSPassword;
        private string _DDNSDomainName;
        private int _DDNSServerPort;
        private int ddnsDataPort;
        private int ddnsWebPort;

        private bool pppoeOn;
        private bool pppoeAutoDns;	//是否自动获取DNS
        private string pppoeLogin;		//用户名
        private string pppoePwd;		//密码
        private string pppoeIP;		//拨号后返回的IP
        private uint pppoeRetries;	//正常连接后出现死链后进行重试的最大数目
        private string pppoeDns1;		//DNS服务器1
        private string pppoeDns2;		//DNS服务器2

        private bool vpnOn;          //是否启用VPN
                                       //Note:字符串最终决定要用UTF-8编码
        private string vpnServer;          //伺服器,Max 32
        private string vpnLogin;           //用户名, Max 32
        private string vpnPassword;        //密码, Max 32
        private string vpnIP;

        private string _MulticastIP;        // NIU
        private int _MulticastPort;        // NIU

        /// <summary>
        /// Starts as NET_PROTOCOL_NONE until a protocol is assigned.
        /// </summary>
        private NET_PROTOCOL_TYPE _Protocol = NET_PROTOCOL_TYPE.NET_PROTOCOL_NONE;
        public bool DHCPOn
        {
            get
            {
                return dhcpOn;
            }
            set
            {
                dhcpOn = value;
            }
        }

        /// <summary>
        /// Auto-property with its own storage; nothing in this class links it to DHCPOn.
        /// </summary>
        public bool DefaultDHCPOn
        {
            get;
            set;
        }

        public bool AutoDNS
        {
            get
            {
                return autoDNS;
            }
            set
            {
                autoDNS = value;
            }
        }

        public string IP
        {
            get
            {
                return _IP;
            }
            set
            {
                _IP = value;
            }
        }
        public string Subnet
        {
            get
            {
                return _Subnet;
            }
            set
            {
                _Subnet = value;
            }
        }
        public string Gateway
        {
            get
            {
                return _Gateway;
            }
            set
            {
                _Gateway = value;
            }
        }
        public string DNS
        {
            get
            {
                return _DNS;
            }
            set
            {
                _DNS = value;
            }
        }
        public string DNS2
        {
            get
            {
                return dns2;
            }
            set
            {
                dns2 = value;
            }
        }
        public int WebPort
        {
            get
            {
                return _WebPort;
            }
            set
            {
                _WebPort = value;
            }
        }
        public int? DataPort
        {
            get
            {
                return _DataPort;
            }
            set
            {
                _DataPort = value;
            }
        }


        public byte[] MAC
        {
            get
            {
                return mac;
            }
            set
            {
                mac = value;
            }
        }

        public bool PPPOEOn
        {
            get
            {
                return pppoeOn;
            }
            set
            {
                pppoeOn = value;
            }
        }
        public bool PPPOEAutoDNS
        {
            get
            {
                return pppoeAutoDns;
            }
            set
            {
                pppoeAutoDns = value;
            }
        }
        public string PPPOELogin
        {
            get
            {
                return pppoeLogin;
            }
            set
            {
                pppoeLogin = value;
            }
        }
        public string PPPOEPwd
        {
            get
            {
                return pppoePwd;
            }
            set
            {
                pppoePwd = value;
            }
        }
        public string PPPOEIP
        {
            get
            {
                return pppoeIP;
            }
            set
            {
                pppoeIP = value;
            }
        }
        /// <summary>
        /// Unsigned, so a retry count cannot be negative.
        /// </summary>
        public uint PPPOERetries
        {
            get
            {
                return pppoeRetries;
            }
            set
            {
                pppoeRetries = value;
            }
        }
        public string PPPOEDNS1
        {
            get
            {
                return pppoeDns1;
            }
            set
            {
                pppoeDns1 = value;
            }
        }
        public string PPPOEDNS2
        {
            get
            {
                return pppoeDns2;
            }
            set
            {
                pppoeDns2 = value;
            }
        }


        public bool VPNOn
        {
            get
            {
                return vpnOn;
            }
            set
            {
                vpnOn = value;
            }
        }
        public string VPNServer
        {
            get
            {
                return vpnServer;
            }
            set
            {
                vpnServer = value;
            }
        }
        public string VPNLogin
        {
            get
            {
                return vpnLogin;
            }
            set
            {
                vpnLogin = value;
            }
        }
        public string VPNPassword
        {
            get
            {
                return vpnPassword;
            }
            set
            {
                vpnPassword = value;
            }
        }
        public string VPNIP
        {
            get
            {
                return vpnIP;
            }
            set
            {
                vpnIP = value;
            }
        }

        public bool DDNSOn
        {
            get
            {
                return ddnsOn;
            }
            set
            {
                ddnsOn = value;
            }
        }

        private byte ddnsSelection;
        public byte DDNSSelection
        {
            get
            {
                return ddnsSelection;
            }
            set
            {
                ddnsSelection = value;
            }
        }

        public string DDNSProvider
        {
            get
            {
                return _DDNSProvider;
            }
            set
            {
                _DDNSProvider = value;
            }
        }

        public string DDNSRegname
        {
            get
            {
                return _DDNSRegname;
            }
            set
            {
                _DDNSRegname = value;
            }
        }

        public string DDNSPass
        {
            get
            {
                return _DDNSPassword;
            }
            set
            {
                _DDNSPassword = value;
            }
        }

        public string DDNSDomainName
        {
            get
            {
                return _DDNSDomainName;
            }
            set
            {
                _DDNSDomainName = value;
            }
        }

        public int DDNSServerPort
        {
            get
            {
                return _DDNSServerPort;
            }
            set
            {
                _DDNSServerPort = value;
            }
        }

        public int DDNSDataPort
        {
            get
            {
                return ddnsDataPort;
            }
            set
            {
                ddnsDataPort = value;
            }
        }

        public int DDNSWebPort
        {
            get
            {
                return ddnsWebPort;
            }
            set
            {
                ddnsWebPort = value;
            }
        }

        public NET_PROTOCOL_TYPE Protocol
        {
            get
            {
                return _Protocol;
            }
            set
            {
                _Protocol = value;
            }
        }

        public string MulticastIP
        {
            get
            {
                return _MulticastIP;
            }
            set
            {
                _MulticastIP = value;
            }
        }

        public int MulticastPort
        {
            get
            {
                return _MulticastPort;
            }
            set
            {
                _MulticastPort = value;
            }
        }

        /// <summary>
        /// Stored only; nothing here checks WebPort, or any other port, against WebPortLowBound and
        /// WebPortHighBound.
        /// </summary>
        public int WebPortLowBound
        {
            get;
            set;
        }

        public int WebPortHighBound
        {
            get;
            set;
        }

        #region ICloneable 成员

        /// <summary>
        /// Builds a new instance and assigns every explicitly declared field one by one; strings
        /// and value types carry over by assignment, which is enough because strings cannot be
        /// changed in place.
        /// </summary>
        public object Clone()
        {
            NetworkOptions dest = new NetworkOptions();
            dest._DDNSDomainName = this._DDNSDomainName;
            dest._DDNSPassword = this._DDNSPassword;
            dest._DDNSProvider = this._DDNSProvider;
            dest._DDNSRegname = this._DDNSRegname;
            dest._DDNSServerPort = this._DDNSServerPort;
            dest._DNS = this._DNS;
            dest._Gateway = this._Gateway;
            dest._IP = this._IP;
            dest._MulticastIP = this._MulticastIP;
            dest._MulticastPort = this._MulticastPort;
            dest._DataPort = this._DataPort;
            dest._Protocol = this._Protocol;
            dest._Subnet = this._Subnet;
            dest._WebPort = this._WebPort;
            // The MAC is copied into a fresh array of the same length, so editing the clone's MAC
            // bytes leaves the source untouched; a null MAC stays null.
            if (this.mac != null)
            {
                dest.mac = new byte[this.mac.Length];
                System.Array.Copy(this.mac, dest.mac, this.mac.Length);
            }
            else
            {
                dest.mac = null;
            }
            dest.autoDNS = this.autoDNS;
            dest.ddnsDataPort = this.ddnsDataPort;
            dest.ddnsOn = this.ddnsOn;
            dest.ddnsWebPort = this.ddnsWebPort;
            dest.ddnsSelection = this.ddnsSelection;
            dest.dhcpOn = this.dhcpOn;
            dest.dns2 = this.dns2;
            dest.pppoeAutoDns = this.pppoeAutoDns;
            dest.pppoeDns1 = this.pppoeDns1;
            dest.pppoeDns2 = this.pppoeDns2;
            dest.pppoeIP = this.pppoeIP;
            dest.pppoeLogin = this.pppoeLogin;
            dest.pppoeOn = this.pppoeOn;
            dest.pppoePwd = this.pppoePwd;
            dest.pppoeRetries = this.pppoeRetries;
            dest.vpnOn = this.vpnOn;
            dest.vpnServer = this.vpnServer;
            dest.vpnLogin = this.vpnLogin;
            dest.vpnPassword = this.vpnPassword;
            dest.vpnIP = this.vpnIP;


            return dest;
        }

        #endregion
    }

    #endregion

    #region IAMUsersOptions

    /// <summary>
    /// Account entry with an options type, level, user name and password; it has no Clone, and
    /// equality is by value.
    /// </summary>
    public class UserOptions : IAMUserOptions
    {
        private OptionsType optionsType;

        private int _level;

        private string _username;
        private string _password;

        public OptionsType OptionsType
        {
            get
            {
                return optionsType;
            }
            set
            {
                optionsType = value;
            }
        }

        public string username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
            }
        }

        public string password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        public int level
        {
            get
            {
                return _level;
            }
            set
            {
                _level = value;
            }
        }

        /// <summary>
        /// Returns false for null or any object that is not a UserOptions, since the is test fails
        /// for both. The static string.Equals treats two null names or passwords as equal, so an
        /// unset account equals another unset account with the same type and level.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is UserOptions))
            {
                return false;
            }

            UserOptions other = (UserOptions)obj;
            return optionsType.Equals(other.optionsType) && _level == other._level
                && string.Equals(_username, other._username)
                && string.Equals(_password, other._password);
        }

        /// <summary>
        /// XORs the four field hashes, with a null string contributing 0; since Equals compares
        /// exactly these fields, equal objects always hash alike. Because every field is settable,
        /// an instance used as a dictionary key must not be changed while stored.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = optionsType.GetHashCode() ^ _level.GetHashCode()
                ^ (_username != null ? _username.GetHashCode() : 0)
                ^ (_password != null ? _password.GetHashCode() : 0);
            return hashCode;
        }
    }

    #endregion

    #region IAMSysOptions
    /// <summary>
    /// Fields are bytes, a uint, strings and a TVSystem value; the byte fields hold raw codes that
    /// this class does not interpret.
    /// </summary>
    [Serializable]
    public class SysOptions : IAMSysOptions, ICloneable
    {
        private string _sysName;
        private string _sysModel;
        private byte _sysInputNum;
        private byte _sysType;
        private byte _sysVideoFormat;
        private byte _sysLanguage;
        private TVSystem _sysStandart;
        private uint _sysID;
        private string _sysVer;
        private string _sysBuildDate;
        private string _SysWebVer;

        public string SysName
        {
            get
            {
                return _sysName;
            }
            set
            {
                _sysName = value;
            }
        }
        public string SysModel
        {
            get
            {
                return _sysModel;
            }
            set
            {
                _sysModel = value;
            }
        }
        public byte SysInputNum
        {
            get
            {
                return _sysInputNum;
            }
            set
            {
                _sysInputNum = value;
            }
        }
        public byte SysType
        {
            get
            {
                return _sysType;
            }
            set
            {
                _sysType = value;
            }
        }
        public byte SysVideoFormat
        {
            get
            {
                return _sysVideoFormat;
            }
            set
            {
                _sysVideoFormat = value;
            }
        }
        public byte SysLanguage
        {
            get
            {
                return _sysLanguage;
            }
            set
            {
                _sysLanguage = value;
            }
        }
        public TVSystem SysStandart
        {
            get
            {
                return _sysStandart;
            }
            set
            {
                _sysStandart = value;
            }
        }
        public uint SysID
        {
            get
            {
                return _sysID;
            }
            set
            {
                _sysID = value;
            }
        }
        public string SysVer
        {
            get
            {
                return _sysVer;
            }
            set
            {
                _sysVer = value;
            }
        }
        public string SysBuildDate
        {
            get
            {
                return _sysBuildDate;
            }
            set
            {
                _sysBuildDate = value;
            }
        }

        public string SysWebVer
        {
            get
            {
                return _SysWebVer;
            }
            set
            {
                _SysWebVer = value;
            }
        }

        #region ICloneable 成员

        /// <summary>
        /// A shallow copy that shares the string instances, so assigning a property on one copy
        /// stores a new string and does not affect the other.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
    #endregion

    #region IAMVideoOptions
    /// <summary>
    /// Full option set for one video stream: resolution, encoder settings, on-screen text switches
    /// and title, picture adjustments, a protocol byte and YTAddr, and an optional alternate stream
    /// described by another VideoOptions.
    /// </summary>
    public class VideoOptions : IAMVideoOptions, ICloneable
    {
        #region IAMResolution

        /// <summary>
        /// Created with the object and replaced only by Clone, so the Resolution properties read
        /// and write it without null checks.
        /// </summary>
        private VideoResolution resolution = new VideoResolution();

        #endregion

        #region IAMVideoEncoder

        /// <summary>
        /// New instances default to H264 encoding; all numeric fields default to 0.
        /// </summary>
        private VideoFormat encType = VideoFormat.H264;

        private uint _KeyInterval;

        private uint _Bitrate;

        private byte _Quality;

        /// <summary>
        /// Frame rate is a float, so fractional rates can be stored.
        /// </summary>
        private float _Framerate;

        private byte _BitflowType;

        #endregion

        #region IAMTextOverlay

        /// <summary>
        /// Overlay switches are kept as bytes rather than bools, and no value is treated specially
        /// here.
        /// </summary>
        private byte _DateOSD;

        private byte _TimeOSD;

        private byte _WeekOSD;

        private byte _TitleOSD;

        private byte _BitrateOSD;

        private string _Title;

        #endregion

        #region IAMImageOptions

        private byte _Brightness;

        private byte _Hue;

        private byte _Saturation;

        private byte _Contrast;

        private byte _Protocol;
        private byte _YTAddr;
        /// <summary>
        /// Null when the stream has no alternate; when set it is a complete VideoOptions, which can
        /// itself carry another alternate.
        /// </summary>
        private VideoOptions altVideoStreamOpt;

        #endregion

        #region IAMResolution Members

        /// <summary>
        /// The Resolution properties store nothing themselves; they forward to the resolution
        /// object, so the three values travel together when Clone copies it.
        /// </summary>
        public int ResolutionWidth
        {
            get
            {
                return resolution.Width;
            }
            set
            {
                resolution.Width = value;
            }
        }

        public int ResolutionHeight
        {
            get
            {
                return resolution.Height;
            }
            set
            {
                resolution.Height = value;
            }
        }

        public string ResolutionRepresentation
        {
            get
            {
                return resolution.Representation;
            }
            set
            {
                resolution.Representation = value;
            }
        }

        public string PossibleResolution
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        #endregion

        #region IAMVideoEncoder Members

        /// <summary>
        /// KeyInterval and Bitrate are unsigned, so negative values cannot be stored; no upper
        /// limit is checked.
        /// </summary>
        public uint KeyInterval
        {
            get
            {
                return _KeyInterval;
            }
            set
            {
                _KeyInterval = value;
            }
        }

        public uint Bitrate
        {
            get
            {
                return _Bitrate;
            }
            set
            {
                _Bitrate = value;
            }
        }

        /// <summary>
        /// Quality is a byte, 0 to 255, stored without checks.
        /// </summary>
        public byte Quality
        {
            get
            {
                return _Quality;
            }
            set
            {
                _Quality = value;
            }
        }

        public float FrameRate
        {
            get
            {
                return _Framerate;
            }
            set
            {
                _Framerate = value;
            }
        }

        public byte BitflowType
        {
            get
            {
                return _BitflowType;
            }
            set
            {
                _BitflowType = value;
            }
        }

        public VideoFormat EncType
        {
            get
            {
                return encType;
            }
            set
            {
                encType = value;
            }
        }

        #endregion

        #region IAMTextOverlay Members

        public byte DateOSD
        {
            get
            {
                return _DateOSD;
            }
            set
            {
                _DateOSD = value;
            }
        }

        public byte TimeOSD
        {
            get
            {
                return _TimeOSD;
            }
            set
            {
                _TimeOSD = value;
            }
        }

        public byte WeekOSD
        {
            get
            {
                return _WeekOSD;
            }
            set
            {
                _WeekOSD = value;
            }
        }

        public byte TitleOSD
        {
            get
            {
                return _TitleOSD;
            }
            set
            {
                _TitleOSD = value;
            }
        }

        public byte BitrateOSD
        {
            get
            {
                return _BitrateOSD;
            }
            set
            {
                _BitrateOSD = value;
            }
        }

        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                _Title = value;
            }
        }

        #endregion

        #region IAMImageOptions Members

        public byte Brightness
        {
            get
            {
                return _Brightness;
            }
            set
            {
                _Brightness = value;
            }
        }

        public byte Hue
        {
            get
            {
                return _Hue;
            }
            set
            {
                _Hue = value;
            }
        }

        public byte Saturation
        {
            get
            {
                return _Saturation;
            }
            set
            {
                _Saturation = value;
            }
        }

        public byte Contrast
        {
            get
            {
                return _Contrast;
            }
            set
            {
                _Contrast = value;
            }
        }

        #endregion

        #region IAMVideoOptions Members

        /// <summary>
        /// This Protocol is a raw byte, separate from NetworkOptions.Protocol, which is a
        /// NET_PROTOCOL_TYPE.
        /// </summary>
        public byte Protocol
        {
            get
            {
                return _Protocol;
            }
            set
            {
                _Protocol = value;
            }
        }

        public byte YTAddr
        {
            get
            {
                return _YTAddr;
            }
            set
            {
                _YTAddr = value;
            }
        }

        #endregion

        #region IAMVideoOptions Members


        public VideoOptions AltVideoStreamOpt
        {
            get
            {
                return altVideoStreamOpt;
            }
            set
            {
                altVideoStreamOpt = value;
            }
        }

        #endregion


        #region ICloneable 成员

        /// <summary>
        /// Builds a new VideoOptions and copies each field; value fields and the title string are
        /// assigned, while the resolution and alternate stream get their own copies. Because it
        /// constructs a VideoOptions directly, a subclass with fields of its own needs its own
        /// override to copy them.
        /// </summary>
        public virtual object Clone()
        {
            VideoOptions videoOptions = new VideoOptions();

            videoOptions._KeyInterval = this._KeyInterval;
            videoOptions._Bitrate = this._Bitrate;
            videoOptions._Quality = this._Quality;
            videoOptions._Framerate = this._Framerate;
            videoOptions._BitflowType = this._BitflowType;
            videoOptions._DateOSD = this._DateOSD;
            videoOptions._TimeOSD = this._TimeOSD;
            videoOptions._WeekOSD = this._WeekOSD;
            videoOptions._TitleOSD = this._TitleOSD;
            videoOptions._BitrateOSD = this._BitrateOSD;
            videoOptions._Title = this._Title;
            videoOptions._Brightness = this._Brightness;
            videoOptions._Hue = this._Hue;
            videoOptions._Saturation = this._Saturation;
            videoOptions._Contrast = this._Contrast;
            videoOptions._Protocol = this._Protocol;
            videoOptions._YTAddr = this._YTAddr;
            // The clone receives its own resolution, so resizing the copy does not resize the
            // source.
            videoOptions.resolution = (VideoResolution)this.resolution.Clone();
            videoOptions.encType = this.encType;
            // Recursive: each alternate along a chain is cloned in turn, so the copy shares no
            // VideoOptions with the source at any depth; a null alternate stays null.
            videoOptions.altVideoStreamOpt = this.altVideoStreamOpt != null
                ? (VideoOptions)this.altVideoStreamOpt.Clone()
                : null;

            return videoOptions;
        }

        #endregion

        #region IAMVideoOptions Members


        /// <summary>
        /// Read-only and always false for this class; there is no setter and no field behind it.
        /// </summary>
        public bool ResolutionRotation
        {
            get { return false; }
        }

        #endregion
    }

    /// <summary>
    /// Holds one default connection string object; the reference is stored as given and there is no
    /// Clone.
    /// </summary>
    public class DefaultConnectOptions : IAMDefaultConnectOptions
    {
        ConString defaultConString;
        public ConString DefaultConString
        {
            get { return defaultConString; }
            set { defaultConString = value; }
        }
    }
    #endregion

    #region IAMTextOverlay
    /// <summary>
    /// Text overlay state: title, color byte and five visibility switches. The one rule kept is
    /// that an empty title is hidden whenever it is set through the constructor or the Title
    /// setter.
    /// </summary>
    [Serializable]
    public class TextOverlay : IAMTextOverlay, ICloneable
    {
        /// <summary>
        /// Title on the viewplayback
        /// </summary>
        protected string title;

        /// <summary>
        /// Color is one byte with no mapping to a palette in this class.
        /// </summary>
        protected byte color;
        private bool isVisibleTitle;
        private bool isVisibleDate;
        private bool isVisibleTime;
        private bool isVisibleWeek;
        private bool isVisibleBitrate;

        #region IAMTextOverlay Members

        /// <summary>
        /// Assigning String.Empty forces the title hidden, while a non-empty title leaves the
        /// visibility flag as it was; null is not equal to String.Empty, so it leaves the flag
        /// alone too.
        /// </summary>
        public virtual string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                if (value == String.Empty)
                {
                    isVisibleTitle = false;
                }
            }
        }

        public virtual byte Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

        #endregion

        #region Overlay visibility on the viewplayback

        /// <summary>
        /// Sets the flag without looking at the title, so Title = "" followed by IsVisibleTitle =
        /// true ends with the flag true.
        /// </summary>
        public bool IsVisibleTitle
        {
            get
            {
                return isVisibleTitle;
            }
            set
            {
                isVisibleTitle = value;
            }
        }

        public bool IsVisibleDate
        {
            get
            {
                return isVisibleDate;
            }
            set
            {
                isVisibleDate = value;
            }
        }

        public bool IsVisibleTime
        {
            get
            {
                return isVisibleTime;
            }
            set
            {
                isVisibleTime = value;
            }
        }

        public bool IsVisibleWeek
        {
            get
            {
                return isVisibleWeek;
            }
            set
            {
                isVisibleWeek = value;
            }
        }

        public bool IsVisibleBitrate
        {
            get
            {
                return isVisibleBitrate;
            }
            set
            {
                isVisibleBitrate = value;
            }
        }

        #endregion

        /// <summary>
        /// Title starts as String.Empty and every flag starts false, which matches the empty-title
        /// rule.
        /// </summary>
        public TextOverlay()
        {
            this.title = String.Empty;
        }

        /// <summary>
        /// Fields are set directly rather than through the Title setter, so the empty-title rule is
        /// applied explicitly below.
        /// </summary>
        public TextOverlay(string title, byte color, bool isVisibleTitle, bool isVisibleDate, 
                           bool isVisibleTime, bool isVisibleWeek, bool isVisibleBitrate)
        {
            this.title = title;
            this.color = color;
            // The isVisibleTitle argument counts only for a non-empty title: passing "" with true
            // gives a hidden title.
            if (title == String.Empty)
            {
                this.isVisibleTitle = false;
            }
            else
            {
                this.isVisibleTitle = isVisibleTitle;
            }
            this.isVisibleDate = isVisibleDate;
            this.isVisibleTime = isVisibleTime;
            this.isVisibleWeek = isVisibleWeek;
            this.isVisibleBitrate = isVisibleBitrate;
        }

        /// <summary>
        /// Compares all seven fields; null or any non-TextOverlay object gives false, and two null
        /// titles compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is TextOverlay))
            {
                return false;
            }

            TextOverlay other = (TextOverlay)obj;
            return string.Equals(title, other.title) && color == other.color
                && isVisibleTitle == other.isVisibleTitle && isVisibleDate == other.isVisibleDate
                && isVisibleTime == other.isVisibleTime && isVisibleWeek == other.isVisibleWeek
                && isVisibleBitrate == other.isVisibleBitrate;
        }

        public override int GetHashCode()
        {
            int hashCode = title != null ? title.GetHashCode() : 0;
            int color = this.color.GetHashCode();
            int isVisibleTitle = this.isVisibleTitle.GetHashCode();
            int isVisibleDate = this.isVisibleDate.GetHashCode();
            int isVisibleTime = this.isVisibleTime.GetHashCode();
            int isVisibleWeek = this.isVisibleWeek.GetHashCode();
            int isVisibleBitrate = this.isVisibleBitrate.GetHashCode();

            // Folds each field into the running value by multiplying by 31 and adding; unchecked
            // lets overflow wrap instead of throwing in a checked build. Example: a null title
            // gives 0, then color 2 followed by five false flags, each hashing to 0, gives 2 ×
            // 31^5 = 57,258,302.
            return unchecked((((((hashCode * 31 + color) * 31 + isVisibleTitle) * 31 + isVisibleDate) * 31
                + isVisibleTime) * 31 + isVisibleWeek) * 31 + isVisibleBitrate);
        }
        #region ICloneable Members

        /// <summary>
        /// A shallow copy is complete here: the fields are a string, a byte and bools, so no
        /// mutable object is shared.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
    #endregion

    #region IAMPTZAction
    /// <summary>
    /// Implements only ICloneable; its two integer settings are kept non-negative by their setters.
    /// </summary>
    [Serializable]
    public class PTZAction : ICloneable
    {
        /// <summary>
        /// Starts at 0, the smallest value the setter accepts.
        /// </summary>
        private int _PauseIfTourStoped = 0;

        private PresetTour _GoToIfAlarmType;

        private int _GoToIfAlarmNum;


        public int PauseIfTourStoped
        {
            get
            {
                return _PauseIfTourStoped;
            }
            set
            {
                // Zero is accepted; a negative value throws ArgumentException and leaves the
                // previous value in place.
                if (value >= 0)
                {
                    _PauseIfTourStoped = value;
                }
                else
                {
                    throw new System.ArgumentException("value must be >= 0");
                }
            }
        }

        /// <summary>
        /// No check on this PresetTour value; only the two integer settings are validated.
        /// </summary>
        public PresetTour GoToIfAlarmType
        {
            get
            {
                return _GoToIfAlarmType;
            }
            set
            {
                _GoToIfAlarmType = value;
            }
        }

        public int GoToIfAlarmNum
        {
            get
            {
                return _GoToIfAlarmNum;
            }
            set
            {
                if (value >= 0)
                {
                    _GoToIfAlarmNum = value;
                }
                else
                {
                    throw new System.ArgumentException("value must be >= 0");
                }
            }
        }

        /// <summary>
        /// The object initializer writes the private fields directly, skipping the setter checks;
        /// those values already passed the checks on the source, so the copy keeps the non-negative
        /// rule.
        /// </summary>
        public object Clone()
        {
            return new PTZAction()
                {
                    _GoToIfAlarmNum = this._GoToIfAlarmNum,
                    _GoToIfAlarmType = this._GoToIfAlarmType,
                    _PauseIfTourStoped = this._PauseIfTourStoped
                };
        }
    }
    #endregion

    /// <summary>
    /// Exposes ImageCrop.ScaleWithCrop as a constant; being const, it is copied into each caller at
    /// compile time, so changing it means rebuilding the callers.
    /// </summary>
    public class DefaultImageCrop
    {
        public const ImageCrop v = ImageCrop.ScaleWithCrop;
    }
}
