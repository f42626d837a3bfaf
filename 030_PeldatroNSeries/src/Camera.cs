/*
 * Implements an N-series IP camera on top of BaseCamera: capability flags that depend on the model
 * string or on a PTZ controller, lazy loading of stream profiles, model-name normalization, and
 * the connect sequence. Connect clears the stored model so that reading CamModel identifies the
 * device again through FillCamInfo. It then picks a megapixel or normal parameter request and
 * fills sysOptions, curVideoOptions, the text overlay and image options from one HTTP response,
 * checks the model against CamModelList, and marks the camera OK before calling base.Connect.
 * curVideoOptions, _conString and NetworkSettings are shared by most members, and the conString
 * setter keeps the video options' connection string in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Peldatro.Camera;
using Peldatro.CameraStream;
using Peldatro.DifferentPublishExceptions;
using Peldatro.MotionDetection;
using Peldatro.UPnP;
using Peldatro.WebSourceView;
using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using OEMResources;

namespace Peldatro.NSeries
{
    #region class Camera

    [Serializable]
    public partial class Camera : BaseCamera
    {
        #region constants
        /// <summary>
        /// Model strings used in comparisons and as return values of GetMarketingModel; the two
        /// "(v2)" names are returned for inputs containing N1003 or N1253.
        /// </summary>
        public const string N1000v2 = "N1000(v2)";
        public const string N1003 = "N1003";
        public const string N1250v2 = "N1250(v2)";
        public const string N1253 = "N1253";
        public const string N1250 = "N1250";
        public const string N1251 = "N1251";
        public const string N1000 = "N1000";
        public const string N1001 = "N1001";
        public const string N6601 = "N6601";
        public const string N6602 = "N6602";
        public const string N6603 = "N6603";
        public const string N13100 = "N13100";
        public const string N35110 = "N35110";
        public const string N13102 = "N13102";
        public const string N13103 = "N13103";
        #endregion
        /// <summary>
        /// Indicate if camera is sensor supported
        /// </summary>
        private bool isSensorSupport;
        /// <summary>
        /// Indicate if camera is motion detector supported
        /// </summary>
        public override bool IsMotionDetectorSupport { get{ return true;} }

        /// <summary>
        /// The models listed here report no sensor support whatever the field holds. For all other
        /// models the field decides, and the constructor taking a model string sets it to true, as
        /// does the UPnP constructor that chains to it.
        /// </summary>
        public override bool IsSensorSupport {
            get {
                if (_camModel.ContainsIn(N100, N120, N13201, N600, N630))
                    return false;
                return isSensorSupport;
            }
        }

        /// <summary>
        /// Pan, tilt, zoom, focus, brush and lamp support all depend only on whether a PTZ
        /// controller object exists, so they change together. Electronic PTZ is reported as
        /// unsupported in every case.
        /// </summary>
        public override bool isPanSupported {
            get { return ptzCtrl != null; }
        }

        public override bool isTiltSupported {
            get { return ptzCtrl != null; }
        }

        public override bool isZoomSupported {
            get { return ptzCtrl != null; }
        }

        public override bool isFocusSupported {
            get { return ptzCtrl != null; }
        }

        public override bool isBrushSupported {
            get { return ptzCtrl != null; }
        }

        public override bool isLampSupported {
            get { return ptzCtrl != null; }
        }

        public override bool isEPTZSupported {
            get { return false; }
        }

        /// <summary>
        /// Both members are static, so they are shared by every Camera instance rather than kept
        /// per device.
        /// </summary>
        public static event Action SearchAllCam_endFindEvent;

        private static uint SearchAllCam_quantityFinder;

        /// <summary>
        /// A fixed interval of 10 seconds, built as hours, minutes and seconds.
        /// </summary>
        public override TimeSpan RebootInterval { get { return new TimeSpan(0, 0, 10); } }

        [NonSerialized]
        private bool autoRebooted;

        /// <summary>
        /// Connect sets both flags to true on every attempt that gets past its early returns, which
        /// marks cachedLAN and cachedWifi as stale.
        /// </summary>
        [NonSerialized]
        private bool invalidateLAN, invalidateWifi;

        [NonSerialized]
        private IAMNetworkOptions cachedLAN;

        [NonSerialized]
        private WifiOptions cachedWifi;

        private bool disposed;

        [NonSerialized]
        private ManualResetEvent timerStopEvent;

        public override bool IsAudioEnabled
        {
            get { return isAudioEnabled; }
        }
        public override bool IsTalkEnabled
        {
            get { return isTalkEnabled; }
        }


        /// <summary>
        /// Reads the rate from the stream info of the current video options and narrows it with an
        /// explicit int cast.
        /// </summary>
        public override int FPS
        {
            get { return (int)curVideoOptions.StreamInfo.RealVideoFps10; }
        }

        public override StreamInfo StreamInfo
        {
            get
            {
                return curVideoOptions.StreamInfo;
            }
        }

        /// <summary>
        /// Default motion level range is 0 to 1000; both fields are non-serialized, so they are not
        /// carried through serialization.
        /// </summary>
        [NonSerialized]
        private int minMotionLevel;
        [NonSerialized]
        private int maxMotionLevel = 1000;
        #region Variables

        #region Nonserialized
        /// <summary>
        /// The last usage of a stream format (0 - none, 1 - MPEG4, 2 - MJPEG)
        /// </summary>
        [NonSerialized]
        private VideoSource.StreamFormat lastStreamType = StreamFormat.NONE;
        /// <summary>
        /// Camera source object (this is the object that receives http stream)
        /// </summary>
        [NonSerialized]
        public WebSource cameraSource = null;
        /// <summary>
        /// Flag, indicating the source of this camera currently reports that
        /// it is disconnected
        /// </summary>
        [NonSerialized]
        private bool isSourceDisconnected = false;
        /// <summary>
        /// Some camera settings (supported by both models)
        /// </summary>
        [NonSerialized]
        private SysOptions sysOptions = null;
        /// <summary>
        /// Image settings (supported by both models)
        /// </summary>
        [NonSerialized]
        private NSeriesImageOptions previousImageOptions = null;
        [NonSerialized]
        private MotionAlarmListener motionAlarmListener;
        [NonSerialized]
        private SensorAlarmListener sensorAlarmListener;
        [NonSerialized]
        private JointUseAlarmListener<MotionAlarmListener, SensorAlarmListener> jointUseAlarmListener;
        [NonSerialized] private object lockAlarmListener = new object();
        /// <summary>
        /// The n camera cn type specific params
        /// </summary>
        [NonSerialized]
        public CameraTypeSpecificParameters cameraTypeSpecificParameters = null;

        [NonSerialized]
        private TalkHandler talkHandler;

        #endregion

        #region Serialized
        /// <summary>
        /// The n video options
        /// </summary>
        [NonSerialized]
        private NSeriesVideoOptions curVideoOptions = new NSeriesVideoOptions();
        /// <summary>
        /// The n text overlay
        /// </summary>
        [NonSerialized]
        private VideoSource.TextOverlay curTextOverlay = new VideoSource.TextOverlay();
        /// <summary>
        /// The number of supported outputs. -1 if not initialized. 
        /// </summary>
        [NonSerialized]
        private int numberOfOutputs = -1;

        [NonSerialized]
        internal bool isAudioEnabled = false;
        [NonSerialized]
        internal bool isTalkEnabled = false;
        [NonSerialized]
        private bool isPTZRequired;
        [NonSerialized]
        public bool isRTSPUsed = true;

        /// <summary>
        /// Chooses the interim status in Connect: InProgress when reconnecting, AskingUser
        /// otherwise.
        /// </summary>
        private bool isReconnecting;
        private CameraSubtype cameraSubtype;
        [NonSerialized]
        private bool _isMotionDetectorNewFormat;

        private string sharedFileName = "";
        private string stringProgressGlobal = string.Empty;
        #endregion
        #endregion

        /// <summary>
        /// Starts with an empty profile key until RefreshAvailableProfiles looks one up by
        /// conString.ProfileKey.
        /// </summary>
        private NProfileInfo currentProfile = new NProfileInfo(string.Empty);



        private List<ProfileInfo> availableProfiles;

        /// <summary>
        /// Gets the Profiles.
        /// </summary>
        public override List<ProfileInfo> AvailableProfiles
        {
            get
            {
                if (null == availableProfiles)
                {
                    RefreshAvailableProfiles();
                }
                return availableProfiles;
            }
            set
            {
                availableProfiles = null == value ? null : value.ToList();
            }
        }

        /// <summary>
        /// Gets CurrentProfile.
        /// </summary>
        public override ProfileInfo CurrentProfile
        {
            get
            {
                // Reading the current profile also triggers a profile load, which sets
                // currentProfile from conString.ProfileKey.
                if (null == availableProfiles)
                {
                    RefreshAvailableProfiles();
                }
                return currentProfile;
            }
            // The value must be an NProfileInfo or the cast throws. Its key is written to the
            // connection string and parsed with Convert.ToInt32 into ProfileIndex, so a key such
            // as "2" gives index 2.
            set
            {
                currentProfile = (NProfileInfo)value;
                _conString.ProfileKey = value.ProfileKey;
                if (curVideoOptions != null) { curVideoOptions.ProfileIndex = Convert.ToInt32(value.ProfileKey); }

            }
        }

        /// <summary>
        /// True only while profiles have not been loaded; a loaded but empty list yields false.
        /// </summary>
        public bool IsProfilesEmpty
        {
            get
            {
                return (availableProfiles == null);
            }
        }

        /// <summary>
        /// Checks that the HTTP port answers within a timeout chosen for this IP address. No camera
        /// request is made, only reachability.
        /// </summary>
        private bool isAccessibleCamera()
        {
            int timeout = NSeriesConstant.GetTimeOutRequestByIP(_conString.ip);
            if (!ConString.IsHostAndPortAccessible(_conString.ip, conString.HttpPort, timeout)) return false;
            return true;
        }

        /// <summary>
        /// Gets user name based on user security level
        /// </summary>
        public string QueryUserName
        {
            // Unrecognized security levels fall back to the admin user name.
            get
            {
                switch (SecurityLevel)
                {
                    case UserSecurityLevelType.admin:
                        return "admin";
                    case UserSecurityLevelType.оperator:
                        return "operator";
                    case UserSecurityLevelType.view:
                        return "view";
                    default:
                        return "admin";
                }
            }
        }

        /// <summary>
        /// Returns whether need use an empty web proxy for request on a camera 
        /// </summary>
        private bool IsEmptyWebProxyNeed
        {
            // True for every model except the five listed.
            get
            {
                return CamModel != N300 && CamModel != N500 && CamModel != N520 && CamModel != N37210 && CamModel != N35110;
            }
        }

        /// <summary>
        /// When debug logging is on, a change to Disconnected is logged with the previous status,
        /// the new one and the current stack trace. This makes it possible to see who dropped the
        /// connection.
        /// </summary>
        public override ConStatus status
        {
            get
            {
                return base.status;
            }
            set
            {
                if (log.IsDebugEnabled && value == ConStatus.Disconnected)
                    log.Debug(genMLog(string.Format(Messages.Log_ChangeDeviceStatus, base.status, value, Environment.StackTrace)));
                base.status = value;
            }
        }

        [NonSerialized]
        private object cameraSourceDiscLockObj = new object();

        /// <summary>
        /// Field initializers do not run during deserialization, so this hook recreates the
        /// non-serialized lock object.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void RestoreCameraSourceDiscLockObj(System.Runtime.Serialization.StreamingContext context)
        {
            cameraSourceDiscLockObj = new object();
        }

        /// <summary>
        /// CamModel
        /// </summary>
        public override string CamModel
        {
            // Identifies the model lazily. FillCamInfo is called only when no model is stored and
            // both login and password are present. Other failures are wrapped in
            // DeviceModelIdentificationException, and a ThreadAbortException is caught without
            // handling, which the runtime raises again at the end of the catch. Connect relies on
            // this by clearing _camModel first.
            get
            {
                if (string.IsNullOrEmpty(_camModel) && !string.IsNullOrEmpty(conString.login) && !string.IsNullOrEmpty(conString.password))
                {
                    try
                    {
                        FillCamInfo();
                    }
                    catch (ThreadAbortException)
                    { }
                    catch (Exception e)
                    {
                        throw new DeviceModelIdentificationException(this.conString, e);
                    }
                }
                return _camModel;
            }
            set { _camModel = value; }
        }

        /// <summary>
        /// Models whose first six characters are N13100 collapse to that group name. For example,
        /// "N13100W" gives "N13100". The length check keeps Substring(0, 6) in range.
        /// </summary>
        public override string DeviceGroup
        {
            get
            {
                if (CamModel.Length > 5 && CamModel.Substring(0, 6) == N13100)
                {
                    return CamModel.Substring(0, 6);
                }
                return CamModel.ToString();
            }
        }

        public CameraSubtype CameraSubtype
        {
            get { return cameraSubtype; }
        }
        /// <summary>
        /// Camera title (is being taken from cameraTypeSpecificParameters.Title property)
        /// </summary>
        public override string CameraTitle
        {
            get
            {
                return cameraTypeSpecificParameters != null ? cameraTypeSpecificParameters.Title : "";
            }
        }

        /// <summary>
        /// Gets all cam impl camera models
        /// </summary>
        public static List<string> CamModelList
        {
            get
            {
                return _CamModelList;
            }
        }

        protected  override StreamFormat VideoFormat
        {
            get
            {
                return curVideoOptions.VideoFormat;
            }
        }

        public override VideoSource.ConString conString
        {
            get
            {
                return _conString;
            }
            // Assigning a different connection string resets alarms; assigning an equal one only
            // refreshes the copy held by curVideoOptions.
            set
            {
                bool isEqual = _conString == value;
                _conString = value;
                if (this.curVideoOptions != null)
                    this.curVideoOptions.ConString = this._conString;

                if (!isEqual)
                    alarmReset();
            }
        }
        /// <summary>
        /// False for the listed models and true for every other model, including unrecognized ones.
        /// </summary>
        public bool IsRtspOnTcpNeedFeedback
        {
            get
            {
                return !new[] { N1000, N1250, "N5010", "N6100", "N6130", "N7000", "N7100", "N7130", N13102, N13103, N6601, N6602, N6603, N1001, N1251 }.Contains(CamModel);
            }
        }

        /// <summary>
        /// Listed models report no audio output; all others defer to the base class. The
        /// IsAudioSupported override below follows the same pattern for N600 and N630.
        /// </summary>
        public override bool IsOutAudioSupported
        {
            get { return CamModel.ContainsIn(N100, N120, N600, N630, CD100, CD120, CD121) ? false : base.IsOutAudioSupported; }
        }
        public override bool IsAudioSupported
        {
            get { return CamModel.ContainsIn(N600, N630) ? false : base.IsAudioSupported; }
        }

        [NonSerialized]
        private Nullable<bool> _isScheduleNewFormat = null;

        public Nullable<bool> IsScheduleNewFormat
        {
            get
            {
                if (!_isScheduleNewFormat.HasValue)
                {
                    HttpWebRequest request = null;
                    CameraResponse cameraResponce = null;
                    try
                    {
                        request = HttpSource.GetWebRequest("http://" + this.conString.ip + ((this.conString.port > 0 && this.conString.port != 80) ? ":" + this.conString.port.ToString() : "") + "/cgi-bin/admin/param?action=list&group=Schedule", this.conString, true, true);
                        cameraResponce = new CameraResponse(request, null, 0, true);
                        _isScheduleNewFormat = IsNewModelTypeSchedule(cameraResponce);
                    }
                    catch (Exception e)
                    {
                        throw new CameraParamsReceptionException(this.conString, "Schedule", e, "");
                    }
                    finally
                    {
                        if (request != null) request.Abort();
                    }
                }
                return _isScheduleNewFormat;
            }
        }

        public bool IsMotionDetectorNewFormat
        {
            get
            {
                return _isMotionDetectorNewFormat;
            }
        }

        /// <summary>
        /// Each group check reads CamModel, which may trigger a model identification request if no
        /// model is stored yet.
        /// </summary>
        public bool IsN1250Group { get { return N1250Group.Contains(CamModel); } }

        public bool IsN1000Group { get { return N1000Group.Contains(CamModel); } }

        public bool IsN6603Group { get { return N6603Group.Contains(CamModel); } }

        public bool IsN13100Group { get { return N13100Group.Contains(CamModel); } }

        public bool IsN35110Group { get { return N35110Group.Contains(CamModel); } }

        public bool IsN13102Group { get { return N13102Group.Contains(CamModel); } }


        public static string N100 { get { return "N100"; } }
        public static string N120 { get { return "N120"; } }

        public static string N300 { get { return "N300"; } }
        public static string N320 { get { return "N320"; } }
        public static string N500 { get { return "N500"; } }
        public static string N520 { get { return "N520"; } }

        public static string N600 { get { return "N600"; } }
        public static string N630 { get { return "N630"; } }

        public static string CD100 { get { return "CD100"; } }
        public static string CD120 { get { return "CD120"; } }
        public static string CD121 { get { return "CD121"; } }
        public static string CD600 { get { return "CD600"; } }

        public static string N37210 { get { return "N37210"; } }

        public static string N13200 { get { return "N13200"; } }
        public static string N13201 { get { return "N13201"; } }

        public bool IsN37210Group
        {
            get
            {
                return N37210Group.Contains(CamModel);
            }
        }

        /// <summary>
        /// Matches exactly these three model names, unlike the list-based IsN37210Group.
        /// </summary>
        public bool IsN37210GroupIPV
        {
            get { return (CamModel == N13201 || CamModel == N13200 || CamModel == N37210); }
        }

        public override bool IsZenrorelGroup
        {
            get { return ZenrorelGroup.Contains(CamModel); }
        }

        /// <summary>
        /// Compares only the first two characters of the model.
        /// </summary>
        public bool IsCDModel
        {
            get { return CamModel.Substring(0, 2) == "CD"; }
        }

        /// <summary>
        /// A single state built from the value 0 of the enum.
        /// </summary>
        public override IEnumerable<MotionDetectorState> AvailableStates
        {
            get
            {
                return new MotionDetectorState[] { 0 };
            }
        }

        /// <summary>
        /// Initializes a new instance for serializer only
        /// </summary>
        public Camera(string camModel = null)
        {
            _type = CamType.N_SERIES;
            NetworkSettings.CameraSeries = _type;
            if (!String.IsNullOrEmpty(camModel))
            {
                _camModel = GetMarketingModel(camModel);
                NetworkSettings.CameraModel = camModel;
            }
            isSensorSupport = true;
        }

        /// <summary>
        /// A missing model number becomes "unknown", which GetMarketingModel returns unchanged
        /// without an N prefix. The MAC address is parsed from the hex serial number.
        /// </summary>
        public Camera(UPnPCameraInfo camInfo) : this(string.IsNullOrEmpty(camInfo.ModelNumber) ? "unknown" : camInfo.ModelNumber)
        {
            this._type = CamType.N_SERIES;
            this.conString = new ConString();
            _conString.ip = camInfo.IPAddress;
            _macAddress = ToolsClass.HexRepresentation2Byte(camInfo.SerialNumber);
            DeviceName = camInfo.ModelName;
            if (string.IsNullOrWhiteSpace(DeviceName) || DeviceName == "IP camera")
                DeviceName = "IP CMOS camera";

            _conString.port = (ushort)camInfo.Port;
            // A port of 0 from discovery is replaced with 80 before it is copied into every port
            // field of NetworkSettings.
            if (_conString.port == 0) _conString.port = 80;
            channelNum = 1;
            NetworkSettings.conString.ip = camInfo.IPAddress;
            NetworkSettings.CameraModel = CamModel;
            NetworkSettings.MACAddress = _macAddress;
            NetworkSettings.CameraName = DeviceName;
            NetworkSettings.conString.port = this._conString.port;
            NetworkSettings.Port = this._conString.port;
            NetworkSettings.WebPort = this._conString.port;
            NetworkSettings.CameraSeries = this._type;
        }

        /// <summary>
        /// Unlike the other constructors, this one takes the model from the network settings as is,
        /// without normalization.
        /// </summary>
        public Camera(ConString conString, uint channelNum, CameraNetworkSettings networkSettings)
        {
            _type = CamType.N_SERIES;
            this.conString = conString;
            _macAddress = networkSettings.MACAddress;
            DeviceName = networkSettings.CameraName;
            if (string.IsNullOrWhiteSpace(DeviceName) || DeviceName == "IP camera")
                DeviceName = "IP CMOS camera";
            this.channelNum = channelNum;
            NetworkSettings = networkSettings;
            NetworkSettings.CameraSeries = _type;
            _camModel = networkSettings.CameraModel;
        }

        /// <summary>
        /// Defines marketing camera model names instead of serial production codes
        /// </summary>
        /// <param name="deviceModel"></param>
        /// <returns></returns>
        public static string GetMarketingModel(string deviceModel)
        {
            if (deviceModel.ContainsIn(N37210Group))
                return deviceModel;
            if (deviceModel.Contains(N1003))
            {
                return N1000v2;
            }
            else if (deviceModel.Contains(N1253))
            {
                return N1250v2;
            }
            else if (deviceModel.Contains("N61"))
            {
                return "N61xx";
            }
            else if (deviceModel.Contains("N63"))
            {
                return "N63xx";
            }
            else if (deviceModel.Contains("N71"))
            {
                return "N71xx";
            }
            else if (deviceModel.Contains("N73"))
            {
                return "N73xx";
            }
            else if (deviceModel.Contains("CD"))
            {
                return deviceModel;
            }
            else if (deviceModel.Length > 0 && deviceModel.ToLower() != "unknown" && deviceModel.Substring(0, 1) != "N")
            {
                deviceModel = "N" + deviceModel;
            }
            switch (deviceModel)
            {
                case N13100:
                    return "N13100W";
                case "N13101":
                    return N13100;
            }
            return deviceModel;
        }

        private int numberOfCallsRebootTimerMethod = 0;
        private int maxNumberOfCallsRebootTimerMethod = 26;
       
        /// <summary>
        /// Returns early without contacting the camera while updating (flagging a later connect),
        /// when already connected, or when no IP is set. In every other case it resets the cached
        /// system options, the network-settings fill flags and the stored model before
        /// identification.
        /// </summary>
        public override HHERR_CODE Connect(ConString connectingParams)
        {
            securityLevel = 0;
            if (_status == ConStatus.Updating)
            {
                _needConnectFl = true;
                return HHERR_CODE.FROM_CONNECT_WAS_UPDATE;
            }
            if (_status == ConStatus.OK) return HHERR_CODE.FROM_CONNECT_ALREADY_CONNECTED;
            if (connectingParams.ip == null)
            {
                ExceptionManager.Publish(new CameraParamsReceptionException(connectingParams, "ip addres", ""));
                return HHERR_CODE.CONNECTION_IP_ADDRESS_INCORRECT;
            }
            sysOptions = null;
            HHERR_CODE res = HHERR_CODE.FROM_CONNECT_SUCCESS;
            this.conString = connectingParams;
            status = (isReconnecting ? ConStatus.InProgress : ConStatus.AskingUser);
            
            NetworkSettings.infoFilled = NetworkSettings.networkFilled = false;
            invalidateLAN = invalidateWifi = true;
            string camModelStore = _camModel;
            // Clearing the model makes the CamModel getter below query the camera again. The saved
            // value is restored only if identification fails.
            _camModel = "";
            try
            {
                // The subtype is recomputed only when a model was identified. The device name is
                // checked case-insensitively for "megapixel" or "h.264", and the N35110 group is
                // always megapixel.
                if (!string.IsNullOrEmpty(CamModel))
                cameraSubtype = (!string.IsNullOrEmpty(DeviceName) && (DeviceName.ToLower().Contains("megapixel") || DeviceName.ToLower().Contains("h.264"))) ? CameraSubtype.Megapixel : CameraSubtype.Normal;

                if (cameraSubtype != CameraSubtype.Megapixel && this.IsN35110Group)
                    this.cameraSubtype = CameraSubtype.Megapixel;

            }
            catch (ThreadAbortException)
            { throw; }
            catch (Exception e)
            {
                Note.CameraStatusChangeNote = e.Message;
                _camModel = camModelStore;
                status = ConStatus.ConnectionLost;
                // Walks the whole inner-exception chain, so an unauthorized response nested at any
                // depth becomes a credentials error instead of a general connection error.
                for (Exception ie = e; ie != null; ie = ie.InnerException)
                    if (ie is CameraUnauthorizedResponseException)
                        throw new CameraConnectParamsInvalidException(_conString, e);
                throw new CameraConnectionException(_conString.ip, _conString.login, e);
            }

            CameraResponse cameraResponce;
            try
            {
                cameraResponce = this.cameraSubtype == CameraSubtype.Megapixel ? this.GetMegaPixelSetting() : this.GetNormalCameraSetting();
                ExtractSystemConfig(cameraResponce, ref sysOptions);
                // Falls back to a separate system config request when the combined response gave
                // no firmware version. A permission restriction there is ignored and the connect
                // continues.
                if (sysOptions == null || sysOptions.SysVer == "")
                {
                    try
                    {
                        GetSysConfig();
                    }
                    catch (PermissionRestrictionException) { }
                }
                ExtractVideoConfig(cameraResponce, curVideoOptions);

                // Any audio format other than NONE, PCM or AMR is switched to AMR on the camera. A
                // clone is changed so that curVideoOptions keeps the values as read.
                switch (curVideoOptions.AudioFormat)
                {
                    case StreamFormat.NONE:
                    case StreamFormat.PCM:
                    case StreamFormat.AMR:
                        break;
                    default://other audio format settings by default
                        NSeriesVideoOptions temp = (NSeriesVideoOptions)curVideoOptions.Clone();
                        temp.AudioFormat = StreamFormat.AMR;
                        SetVideoConfig(temp);
                        break;
                }
                if (cameraTypeSpecificParameters != null)
                {
                    curTextOverlay.IsVisibleDate = Convert.ToBoolean(cameraTypeSpecificParameters.DateOSD);
                    curTextOverlay.IsVisibleTime = Convert.ToBoolean(cameraTypeSpecificParameters.TimeOSD);
                    curTextOverlay.IsVisibleWeek = Convert.ToBoolean(cameraTypeSpecificParameters.WeekOSD);
                    curTextOverlay.IsVisibleTitle = Convert.ToBoolean(cameraTypeSpecificParameters.TitleOSD);
                    curTextOverlay.IsVisibleBitrate = Convert.ToBoolean(cameraTypeSpecificParameters.BitrateOSD);
                    // An empty overlay title falls back to the device name.
                    curTextOverlay.Title = (cameraTypeSpecificParameters.Title == "") ? DeviceName : cameraTypeSpecificParameters.Title;
                    curVideoOptions.TransportProtocolType = cameraTypeSpecificParameters.transportProtocolType;
                }
                this.ExtractImageOptions(cameraResponce, curVideoOptions.ImageOptions);
                FillCamInfo(cameraResponce);

                // Runs after FillCamInfo has parsed the response. An unlisted model throws here,
                // and the general catch below turns that into a connection error with status
                // ConnectionLost.
                if (!CamModelList.Contains(CamModel))
                    throw new UnknownManufacturerException(conString);

                if (this.lastStreamType != StreamFormat.NONE && this.lastStreamType != curVideoOptions.VideoFormat)
                {
                    OnPlayerTypeChanged(this);
                }
                this.lastStreamType = curVideoOptions.VideoFormat;
                NetworkSettings.conString.ip = conString.ip;
                NetworkSettings.conString.port = conString.port;
                NetworkSettings.conString.login = conString.login;
                NetworkSettings.conString.password = conString.password;
                NetworkSettings.conString.ProfileKey = conString.ProfileKey;
                this.NeedReconnect = false;
                // The status is set to OK before base.Connect runs.
                this.status = ConStatus.OK;
                base.Connect(connectingParams);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (CameraUnauthorizedResponseException e)
            {
               throw new ShowNetworkConfigException(_conString, e, PublishVariants.forceShow);
            }
            catch (Exception e)
            {
                status = ConStatus.ConnectionLost;
                throw new CameraConnectionException(connectingParams.ip, connectingParams.login, e);
            }
            //After connect check sensor
            if (this.motionDetectorAlarm != null)
                this.motionAlarmConnect(null);
            if (inputAlarm != null)
                sensorAlarmConnect(null);
            NeedReboot = false;
            awaitReconnectEvent.Set();
            return res;
        }

        /// <summary>
        /// Requests the stream profile, image, platform, resolution format and RTSP groups using
        /// NSeriesConstant.RequestLifetime. A CameraParamsReceptionException passes through, and
        /// any other failure is wrapped as a ProfileConfig reception error.
        /// </summary>
        public override void RefreshAvailableProfiles()
        {
            CameraResponse cameraResponce = null;
            try
            {
                string paramsSearchString = "&group=StreamProfile&group=Image&group=Properties.Hardware.Platform&group=Properties.Image.ResolutionFormat&group=General.Network.RTSP";
                cameraResponce = GetParamsResponse(paramsSearchString, NSeriesConstant.RequestLifetime);
                RefreshAvailableProfiles(cameraResponce.BodyLines);
            }
            catch (ThreadAbortException)
            {
            }
            catch (CameraParamsReceptionException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new CameraParamsReceptionException(this.conString, "ProfileConfig", e, "");
            }
        }

        /// <summary>
        /// ProfileIndex is taken from the connection string's key before the list is rebuilt. The
        /// current profile is then looked up by that same key and must be an NProfileInfo.
        /// </summary>
        private void RefreshAvailableProfiles(IDictionary bodyLines)
        {
            try
            {
                string tmsep = conString.ProfileKey;
                if (this.curVideoOptions != null) { this.curVideoOptions.ProfileIndex = Convert.ToInt32(tmsep); }

                availableProfiles = GetAvaliableProfiles(bodyLines);

                currentProfile = (NProfileInfo)GetProfilesByKey(conString.ProfileKey);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                throw new CameraParamsReceptionException(this.conString, "ProfileConfig", e, "");
            }
        }

        /// <summary>
        /// Fetches every group needed by Connect in one request with lifetime 0. The video format
        /// comes from type-specific parameters unless they say NONE. Otherwise it comes from the
        /// camera's default format, and a value other than mpeg4 or mjpeg leaves the existing
        /// format unchanged.
        /// </summary>
        private CameraResponse GetNormalCameraSetting()
        {
            CameraResponse cameraResponse = null;
            try
            {
                string paramsSearchString = "&group=General.System&group=General.Network.RTSP&group=General.Network.eth0.MACAddress&group=General.Network.Wireless.MACAddress&group=General.Network.eth0.IPAddress&group=General.Network.Wireless.IPAddress&group=Image.I0.MPEG4.PCount&group=Image.I0.MPEG4.Resolution&group=Image.I0.MPEG4.FPS&group=Image.I0.MPEG4.RateControl&group=Image.I0.MJPEG.Resolution&group=Image.I0.MJPEG.FPS&group=Image.I0.MJPEG.RateControl.TargetBitrate&group=Image.I0.MJPEG.RateControl.Mode&group=ImageSource.I0.Sensor&group=ImageSource.I0.IR.Type&group=Properties.Image.Resolution&group=Properties.Image.Format&group=Properties.Firmware&group=Layout.DefaultVideoFormat&group=Image.I0.OSD.Alias&group=Image.I0.Appearance&group=General.UserID&group=General.Brand.ProdNbr&group=General.Brand.ProdFullName&group=Motion&group=Audio.AudioSource.A0.AudioEncoding";
                cameraResponse = GetParamsResponse(paramsSearchString, 0);

                string missingParams = "";
                if (this.cameraTypeSpecificParameters != null && this.cameraTypeSpecificParameters.videoFormat != StreamFormat.NONE)
                {
                    this.curVideoOptions.VideoFormat = this.cameraTypeSpecificParameters.videoFormat;
                }
                else if (cameraResponse.BodyLines.ContainsKey("root.layout.defaultvideoformat")) //проверяем наличие параметра
                {
                    string videoFormat = (string)cameraResponse.BodyLines["root.layout.defaultvideoformat"];
                    //defaultVideoFormat - индивидуальная для каждой камеры ( одна сам. камера может быть mjpeg другая mpeg-4)
                    if (videoFormat == "mpeg4")
                    {
                        this.curVideoOptions.VideoFormat = StreamFormat.MPEG4;
                    }
                    else if (videoFormat == "mjpeg")
                    {
                        this.curVideoOptions.VideoFormat = StreamFormat.MJPEG;
                    }
                }

                // Without a known format no stream port can be chosen, so the method stops here.
                if (this.curVideoOptions.VideoFormat == StreamFormat.NONE)
                {
                    throw new CameraParamsReceptionException(this._conString, "videoformat", "");
                }

                // The second viewer port falls back to the first. For example, MJPEG with only
                // httpviewerport=8080 gives Port 8080. Convert.ToUInt16 throws for values outside
                // 0 to 65535.
                if (cameraResponse.BodyLines.ContainsKey("root.general.system.httpviewerport"))
                {
                    this.curVideoOptions.MPEGPort = Convert.ToUInt16(cameraResponse.BodyLines["root.general.system.httpviewerport"]);
                }
                if (cameraResponse.BodyLines.ContainsKey("root.general.system.httpviewerport2"))
                {
                    this.curVideoOptions.MJPEGPort = Convert.ToUInt16(cameraResponse.BodyLines["root.general.system.httpviewerport2"]);
                }
                else
                {
                    this.curVideoOptions.MJPEGPort = this.curVideoOptions.MPEGPort;
                }

                if (this.curVideoOptions.VideoFormat == StreamFormat.MPEG4)
                {
                    this.curVideoOptions.Port = this.curVideoOptions.MPEGPort;
                }
                else if (this.curVideoOptions.VideoFormat == StreamFormat.MJPEG)
                {
                    this.curVideoOptions.Port = this.curVideoOptions.MJPEGPort;
                }

                // A zero port is recorded and thrown only after the RTSP port and isRTSPUsed have
                // been set, so those fields are updated even when the method fails.
                if (this.curVideoOptions.Port == 0)
                {
                    missingParams += ((missingParams.Length == 0) ? "" : ",") + "Port";// parameter "Port" is empty
                }
                if (cameraResponse.BodyLines.ContainsKey("root.general.network.rtsp.r0.port"))
                {
                    this.curVideoOptions.RtspPort = Convert.ToInt32(cameraResponse.BodyLines["root.general.network.rtsp.r0.port"]);
                }

                // Without type-specific parameters, RTSP is assumed to be in use.
                this.isRTSPUsed = (this.cameraTypeSpecificParameters != null) ? this.cameraTypeSpecificParameters.isRTSPUsed : true;

                if (missingParams.Length > 0)
                {
                    throw new CameraParamsReceptionException(this._conString, missingParams, "");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return cameraResponse;
        }
    }
    #endregion

}
