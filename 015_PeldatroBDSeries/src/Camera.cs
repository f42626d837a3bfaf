/*
 * Describes BD series IP cameras to the rest of the program: model and firmware constants,
 * capability checks derived from them, and shared settings that linked camera objects keep in
 * step. Capabilities come from two sources. One is the model text, read lazily through CamModel
 * and FillCamInfo. The other is the firmware suffix and version, compared against fixed thresholds
 * only when IsComparable allows it. Network settings, profile keys and configuration options are
 * stored, copied into jointParameters and announced through the joint use element, all under
 * jointUseElementLock; SetJointUseElement replaces that lock with the element's SyncRoot, so every
 * linked camera locks the same object. Firmware versions of the BD133 modules are fetched over
 * HTTP on first read and parsed with regular expressions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Drawing.Imaging;

using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.Camera;
using Peldatro.CameraStream;
using Peldatro.WebSourceView;

using Peldatro.MotionDetection;
using System.Runtime.Serialization.Formatters;

namespace Peldatro.BDSeries
{
    [Serializable]
    public partial class Camera : BaseCamera, IJointUseElementProvider, ISerializable
    {
        private const bool isDebug = false;
        /// <summary>
        /// Firmware family suffixes. Each IsXxx property below compares FirmwareVersion.Suffix
        /// against one of these by exact, case-sensitive string equality. The last three are
        /// private because only private checks use them.
        /// </summary>
        public const string NSA  = "NSA";
        public const string ANS  = "ANS";
        public const string NS   = "NS";
        public const string BNS  = "BNS";
        public const string NSX  = "NSX";
        public const string NSXp = "NSXp";
        private const string NSZ = "NSZ";
        private const string NSP = "NSP";
        private const string NSQ = "NSQ";

        /// <summary>
        /// Model names as reported by the camera. Switch statements and group lookups match them
        /// exactly against CamModel, so model text with extra or different letters falls through to
        /// the default branch.
        /// </summary>
        public const string BD2070    = "BD2070";
        public const string BD2070DV  = "BD2070DV";
        public const string BD2070DVH = "BD2070DVH";
        public const string BD4070DH  = "BD4070DH";
        public const string BD4070DV  = "BD4070DV";
        public const string BD4070R   = "BD4070R";
        public const string BD4070H   = "BD4070H";
        public const string BD4070    = "BD4070";
        public const string BD4070D   = "BD4070D";
        public const string BD3070    = "BD3070";
        public const string BD2570  = "BD2570";
        public const string BD2570DVZ  = "BD2570DVZ";
        public const string BD2570RVZ  = "BD2570RVZ";
        public const string BD4330RVZX = "BD4330RVZX";
        public const string BD4330H    = "BD4330H";
        public const string BD4330DH   = "BD4330DH";
        public const string BD4330DV   = "BD4330DV";
        public const string BD4330DVH  = "BD4330DVH";
        public const string BD4330RVD  = "BD4330RVZ";
        public const string BD4330RVH  = "BD4330RVH";
        public const string BD4330RVZH = "BD4330RVZH";
        public const string BD4330D    = "BD4330D";
        public const string BD4330R    = "BD4330R";
        public const string BD4330RV   = "BD4330RV";
        public const string BD4330     = "BD4330";
        public const string BD4330RH   = "BD4330RH";
        public const string BD4370   = "BD4370";
        public const string BD4370D  = "BD4370D";
        public const string BD4370DV = "BD4370DV";
        public const string BD4370RV = "BD4370RV";
        public const string BD43CW   = "BD43CW";
        public const string BD43C    = "BD43C";
        public const string BD46C    = "BD46C";
        public const string BD4330DS = "BD4330DS";
        public const string BD3170   = "BD3170";
        public const string BD3270   = "BD3270";
        public const string BD3270Z  = "BD3270Z";
        public const string BD3370 = "BD3370";
        public const string BD3370DRV = "BD3370DRV";
        public const string BD3570 = "BD3570";
        public const string BD3570RC = "BD3570RC";
        public const string BD3570RVZX = "BD3570RVZX";
        public const string BD3570RVZ = "BD3570RVZ";
        public const string BD3570DVZ = "BD3570DVZ";
        public const string BD3570D = "BD3570D";
        public const string BD3570DM = "BD3570DM";
        public const string BD3570DR = "BD3570DR";
        public const string BD3570DRZ = "BD3570DRZ";
        public const string BD3570RCV = "BD3570RCV";
        public const string BD3570RCV2 = "BD3570RCV2";
        public const string BD3570RV = "BD3570RV";
        public const string BD3570DV = "BD3570DV";
        public const string BD35C = "BD35C";
        public const string BD4640RC = "BD4640RC";
        public const string BD4640RCV = "BD4640RCV";
        public const string BD4640RCV2 = "BD4640RCV2";
        public const string BD4640DR = "BD4640DR";
        public const string NV103 = "NV103";
        public const string BD4330DM = "BD4330DM";
        /// <summary>
        /// Here and in the B89 constants below, the value holds a hyphen while the identifier uses
        /// an underscore, since a hyphen is not allowed in a C# name; all comparisons use the
        /// value.
        /// </summary>
        public const string BD65_5 = "BD65-5";
        public const string BD65_1 = "BD65-1";
        public const string BD75_1 = "BD75-1";
        public const string BD75_5 = "BD75-5";
        public const string BD75_5P = "BD75-5P";
        public const string BD135 = "BD135";
        public const string BD135P = "BD135P";
        public const string BD133 = "BD133";
        public const string BD133P = "BD133P";
        public const string BD137P = "BD137P";
        public const string BD3670M = "BD3670M";
        public const string BD3670FL = "BD3670FL";
        public const string B89X_3218 = "B89X-3218";
        public const string B89R_3270Z18 = "B89R-3270Z18";
        public const string BD4630RCV2 = "BD4630RCV2";
        public const string BD4630RC = "BD4630RC";
        public const string BD4690RV = "BD4690RV";
        public const string BD4690RVZ = "BD4690RVZ";
        public const string BD3590Z30 = "BD3590Z30";
        public const string BD3730M = "BD3730M";
        public const string BD3270Z18 = "BD3270Z18";
        public const string BD3270RVZX = "BD3270RVZX";
        public const string BD4680DRZ = "BD4680DRZ";
        public const string BD4680RVZ = "BD4680RVZ";
        public const string BD4680DRV = "BD4680DRV";
        public const string BD4680 = "BD4680";
        public const string BD4680DVZ = "BD4680DVZ";
        public const string BD4680DV = "BD4680DV";
        public const string BD4680RV = "BD4680RV";
        public const string BD4570   = "BD4570";

        private const string detectedTypeKey = "root.imagesource.i0.video.detectedtype";

        private const ushort motionDetectorCountMax = 4;
        private const ushort intervalUpdateSettingsCache = 60;

        /// <summary>
        /// Full firmware version strings. Each ends with the family suffix it belongs to; for
        /// example, the first ends in NSA and so belongs to the NSA family.
        /// </summary>
        public const string FirmwareVersionString_bw20120628NSA = "bw20120628NSA";
        public const string FirmwareVersionString_bw20150915NSQ = "bw20150915NSQ";
        public const string FirmwareVersionString_bw20120902NSA = "bw20120902NSA";
        
        public const string FirmwareVersionString_bw20150601NSZ = "bw20150601NSZ";
        private const string FirmwareVersionString_bw20140408NSZ = "bw20140408NSZ";
        private const string FirmwareVersionString_bw20151029NSP = "bw20151029NSP";
        private const string FirmwareVersionString_bw20141225NSZ = "bw20141225NSZ";
        private const string FirmwareVersionString_bw20141112NSA = "bw20141112NSA";
        private const string FirmwareVersionString_bw20150429NSA = "bw20150429NSA";
        public const string FirmwareVersionString_bw20140910NSA = "bw20140910NSA";

        public const string FirmwareVersionString_bw20141111NSX = "bw20141111NSX";

        [NonSerialized]
        private IBDSharedAlarmListener alarmListener;

        [NonSerialized]
        private object lockAlarmListener;

        [NonSerialized]
        private int numberOfInputs;

        [NonSerialized]
        private bool isSensorEnabled;

        [NonSerialized]
        private List<MotionDetectorConfig> motionDetectorConfigListCache;

        private int timerCounter;

        [NonSerialized]
        private StreamFormat lastStreamType;

        /// <summary>
        /// Объект механизма взаимодействия с потоком с камеры.
        /// </summary>
        [NonSerialized]
        public WebSource cameraSource = null;

        /// <summary>
        /// Признак того, что подключение к потоку с камеры отсутствует.
        /// </summary>
        [NonSerialized]
        private bool isSourceDisconnected = false;

        /// <summary>
        /// Предыдущие настройки изображения
        /// </summary>
        [NonSerialized]
        private BDSeriesImageOptions previousImageOptions;

        /// <summary>
        /// Обработчик звука и голосовой связи с камерой серии BD.
        /// </summary>
        [NonSerialized]
        private TalkHandler talkHandler;

        /// <summary>
        /// Признак того, что в потоке с камеры включена поддержка аудио.
        /// </summary>
        [NonSerialized]
        internal bool isAudioEnabled = false;

        /// <summary>
        /// Признак того, что в потоке с камеры включена поддержка голосовой связи.
        /// </summary>
        [NonSerialized]
        internal bool isTalkEnabled = false;

        /// <summary>
        /// Поддержка коррекции искажений типа «Рыбий глаз».
        /// </summary>
        [NonSerialized]
        private EPTZWrapper _ePTZWrapper = null;

        [NonSerialized]
        private BDJointCommandsMessage currentJointCommand;

        [NonSerialized]
        private BDJointParameters jointParameters;

        [NonSerialized]
        private SysOptions sysOptions;

        [NonSerialized]
        private bool isReconnecting;

        [NonSerialized]
        private bool isPTZChecking;

        private bool isMotionDetectorSupport;

        private bool isSensorSupport;

        private bool disposed;

        private int numberOfCallsRebootTimerMethod;

        private TVSystem_NSX tVSystem_NSX;

        private TVSystem_NSZ tVSystem_NSZ;

        private TVSystem_NSQ tvSystem_NSQ;

        private List<ProfileInfo> availableProfiles;

        /// <summary>
        /// Нужно ли автоматически останавливать щётку PTZ.
        /// </summary>
        public override bool IsAutoStopPTZBrush
        {
            // Only the two listed models get true. Reading CamModel may call FillCamInfo first,
            // and if that fails the empty model falls to the default branch and gives false.
            get
            {
                switch (this.CamModel)
                {
                    case B89X_3218:
                    case B89R_3270Z18:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Поддержка коррекции искажений типа «Рыбий глаз» включена и разрешение видеопотока доступно для коррекции.
        /// </summary>
        public bool IsEPTZEnabled
        {
            get
            {
                // All three conditions must hold: the model supports fisheye correction, the
                // current profile name contains H264-1, and the profile's resolution is in
                // EPTZResolutionSupported. The cast expects the current profile to be a
                // BDProfileInfo.
                return this.isEPTZSupported
                    && this.CurrentProfile.Name.Contains("H264-1")
                    && EPTZResolutionSupported.Contains((this.CurrentProfile as BDProfileInfo).Resolution); 
            }
        }

        public bool hasDuplexAudio
        {
            get 
            { 
                // Models whose name ends in 'D' and the BD4330DS have no duplex audio. An empty
                // model name has no last character and is not treated as ending in 'D'.
                return (CamModel.LastOrDefault() != 'D' && CamModel != BD4330DS); 
            }
        }
        #region методы работы с удаленной камерой

        public override TimeSpan RebootInterval
        {
            // BD3070 is given 60 seconds and every other model 30 seconds. Reading CamModel may
            // load the model from the camera first.
            get
            {
                if (CamModel == BD3070)
                {
                    return TimeSpan.FromSeconds(60);
                }
                return TimeSpan.FromSeconds(30);
            }
        }

        #endregion

        #region Поддержка общих параметров

        public override CameraNetworkSettings NetworkSettings
        {
            get { return base.NetworkSettings; }
            // The check, the store and the broadcast all happen under jointUseElementLock, so all
            // cameras linked to one element serialize these updates. Assigning an equal value
            // returns early and sends no message. When jointParameters is null, the value is only
            // stored locally.
            set 
            {
                lock (this.jointUseElementLock)
                {
                    if (base.NetworkSettings == value)
                        return;
                    base.NetworkSettings = value;
                    if (jointParameters != null)
                    {
                        jointParameters.NetworkSettings = value;
                        jointUseElement.SendMessage(this, BDJointParametersMessage.NetworkSettings);
                    }
                }
            }
        }

        /// <summary>
        /// Ключ профиля видеопотока, используемый при его отображении на весь экран.
        /// </summary>
        public override string DisplayOnFullScreenProfileKey
        {
            get 
            {
                return base.DisplayOnFullScreenProfileKey;
            }
            // Same pattern as NetworkSettings: an equal key does nothing; otherwise the key is
            // stored, copied into jointParameters and announced to linked elements with the
            // DisplayOnFullScreenProfileKey message.
            set 
            {
                lock (this.jointUseElementLock)
                {
                    if (base.DisplayOnFullScreenProfileKey == value)
                        return;
                    base.DisplayOnFullScreenProfileKey = value;
                    if (this.jointParameters != null)
                    {
                        this.jointParameters.DisplayOnFullScreenProfileKey = value;
                        jointUseElement.SendMessage(this, BDJointParametersMessage.DisplayOnFullScreenProfileKey);
                    }
                }
            }
        }

        /// <summary>
        /// Ключ профиля видеопотока, используемый при его отображении в рамках сетки просмотра.
        /// </summary>
        public override string DisplayOnMultyScreenProfileKey
        {
            get
            {
                return base.DisplayOnMultyScreenProfileKey;
            }
            // Same pattern as the full-screen key, with its own DisplayOnMultyScreenProfileKey
            // message, so linked elements can tell which of the two keys changed.
            set
            {
                lock (this.jointUseElementLock)
                {
                    if (base.DisplayOnMultyScreenProfileKey == value)
                        return;
                    base.DisplayOnMultyScreenProfileKey = value;
                    if (jointParameters != null)
                    {
                        jointParameters.DisplayOnMultyScreenProfileKey = value;
                        jointUseElement.SendMessage(this, BDJointParametersMessage.DisplayOnMultyScreenProfileKey);
                    }
                }
            }
        }

        /// <summary>
        /// Признак того, что в потоке с камеры включена поддержка аудио.
        /// </summary>
        public override bool IsAudioEnabled
        {
            get { return this.isAudioEnabled; }
        }

        /// <summary>
        /// Признак того, что в потоке с камеры включена поддержка голосовой связи.
        /// </summary>
        public override bool IsTalkEnabled
        {
            get { return this.isTalkEnabled; }
        }

        public override bool isEPTZSupported
        {
            // String.Contains is called on the BD3670FL constant, so the test is whether the model
            // text occurs inside that constant rather than the reverse; the exact model BD3670FL
            // gives true. It reads _camModel directly, so unlike CamModel it never triggers
            // FillCamInfo.
            get { return Peldatro.BDSeries.Camera.BD3670FL.Contains(this._camModel); }
        }

        public EPTZWrapper ePTZWrapper
        {
            // Created on first read and then cached. For a model without fisheye support it stays
            // null unless a caller assigns it through the setter.
            get
            {
                if (this._ePTZWrapper == null && this.isEPTZSupported)
                {
                    this._ePTZWrapper = new EPTZWrapper();
                }
                return this._ePTZWrapper;
            }
            set
            {
                this._ePTZWrapper = value;
            }
        }

        public IJointUseElement GetJointUseElement()
        {
            return this.jointUseElement;
        }

        /// <summary>
        /// Subscribes this camera to the new element's state and message events, then registers the
        /// camera with it. Passing the instance already held does nothing. Null is replaced by a
        /// JointUseElementEmpty, so later SendMessage calls always have a target.
        /// </summary>
        public void SetJointUseElement(IJointUseElement value)
        {
            lock (this.jointUseElementLock)
            {
                if (ReferenceEquals(this.jointUseElement, value))
                    return;
                this.jointUseElement = value ?? new JointUseElementEmpty();
                //Синхронизируем объекты блокировки связанных объектов.
                this.jointUseElementLock = jointUseElement.SyncRoot;
                this.jointUseElement.RegStateElementChanged += new EventHandler<SourceEventArgs>(jointUseCameraElement_RegStateDeviceChanged);
                this.jointUseElement.ReceiveMessages += new EventHandler<MessageEventArgs>(jointUseCameraElement_ReceiveMessages);
            }
            // Registration runs after the lock is released, on whichever element is now stored in
            // jointUseElement.
            jointUseElement.RegElement(this);
        }

        /// <summary>
        /// Обновить наблюдателя за связанным элементом в зависимости от сложившихся обстоятельств.
        /// </summary>
        private void UpdateJointUseElement()
        {
            // Called from the CamModel setter, because a new model can make fisheye support true.
            // A real JointUseElement replaces the empty placeholder only when the current element
            // is empty and its SyncRoot is not already this camera's lock. The nested lock taken
            // inside SetJointUseElement is on the same object, which C# lock allows on the same
            // thread.
            lock (this.jointUseElementLock)
            {
                if ((this.isEPTZSupported)
                    && (jointUseElement is JointUseElementEmpty)
                    && !ReferenceEquals(this.jointUseElement.SyncRoot, this.jointUseElementLock))
                {
                    //Перерегистрируем связанный объект.
                    this.SetJointUseElement(new JointUseElement());
                }
            }
        }

        #endregion

        #region Методы доступа к параметрам видео

        /// <summary>
        /// The stream's RealVideoFps10 value is converted with an int cast.
        /// </summary>
        public override int FPS { get { return (int)this.curVideoOptions.StreamInfo.RealVideoFps10; } }
        public override int MaxFPS
        {
            get {
                    // A nonzero MaxFramerate on the current profile wins; zero falls back to the
                    // video options. For example, a profile with 15 returns 15, while a profile
                    // with 0 returns curVideoOptions.MaxFrameRate.
                    var foo = CurrentProfile as BDProfileInfo;
                    if (foo.MaxFramerate != 0)
                    {
                        return foo.MaxFramerate;
                    }
               
                return this.curVideoOptions.MaxFrameRate;
            }
        }

        public override bool IsMaxResolution
        {
            get
            {
                // True only when the current stream resolution equals the maximum the video
                // options report as possible.
                return this.StreamInfo.Resolution == this.curVideoOptions.MaxPossibleResolution;
            }
        }


        public override Peldatro.CameraStream.StreamInfo StreamInfo
        {
            get
            {
                // Returns null while no video options are loaded, so callers must check for null
                // before reading any fields.
                return (this.curVideoOptions.IsNotNull()) ?
                    this.curVideoOptions.StreamInfo : null;
            }
        }

        public override string CameraTitle
        {
            get 
            {
                // Returns empty text, not null, when no type-specific parameters are available.
                return (this.cameraTypeSpecificParameters != null) ? this.cameraTypeSpecificParameters.Title : "";
            }
        }

        protected override StreamFormat VideoFormat
        {
            get { return this.curVideoOptions.VideoFormat; }
        }

        #endregion

        /// <summary>
        /// Группа общих настроек, к которой относится устройство.
        /// Используется для отображения в столбце списка устройств, не имеющих имени.
        /// </summary>
        public override string DeviceGroup
        {
            get { return Messages.Camera_GroupName; }
        }

        public override bool IsMotionDetectorSupport
        {
            get 
            { 
                return this.isMotionDetectorSupport; 
            }
        }
        #region Модель и вспомогательный функционал

        public string DefaultDeviceName
        {
            get 
            {
                // Five models map to fixed descriptive names, including BD4070HD, which has no
                // constant of its own. Any other model returns its own model text. Reading
                // _camModel means this never triggers FillCamInfo.
                switch (this._camModel)
                {
                    case BD75_5:
                        return "H.264 PTZ  Speed dome network camera";
                    case BD3070:
                        return "H.264 Megapixel Box CCD Camera";
                    case BD4070:
                        return "H.264 Megapixel Full HD Box CMOS Camera";
                    case BD4070D:
                        return "H.264 Megapixel Full HD Dome CMOS Camera";
                    case BD4070H:
                        return "H.264 Megapixel Full HD Real time Box CMOS Camera";
                    case "BD4070HD":
                        return "H.264 Megapixel Full HD Real time Dome CMOS Camera";
                    default:
                        return this._camModel;
                }
            }
        }

        public override ConString conString
        {
            get { return this._conString; }
            set
            {
                // The change flag is computed before the new value is stored. The video options
                // always receive the new value, but alarmReset runs only when the connection
                // string actually differs, so reassigning the same value keeps the alarm state.
                bool isConStringChanged = (this._conString == value) ? false : true;
                this._conString = value;
                if (this.curVideoOptions != null)
                {
                    this.curVideoOptions.ConString = this._conString;
                }
                if (isConStringChanged)
                {
                    this.alarmReset();
                }
            }
        }

        public override string CamModel
        {
            get
            {
                // An empty model triggers FillCamInfo on every read. If it throws, the empty
                // string is returned and _camModel stays empty, so the next read tries again.
                if (this._camModel.Length == 0)
                {
                    try
                    {
                        this.FillCamInfo();
                    }
                    catch
                    {
                        return "";
                    }
                }
                return this._camModel;
            }
            set
            {
                // Fisheye support depends on the model, so the joint element is re-evaluated on
                // every assignment.
                this._camModel = value;
                this.UpdateJointUseElement();
            }
        }

        public bool IsRelationshipVerificationNeeded
        {
            get { return isRelationshipVerificationNeeded; }
            set { isRelationshipVerificationNeeded = value; }
        }

        #region Работа с составными частями камер серии BD133
        public string BD133FwSwitchVersion
        {
            get
            {
                // These three getters share one loader: an empty value triggers
                // InitBD133ModulesInfo, which fills all three at once. After a successful fetch
                // the values are never empty, even when parsing finds nothing, so the HTTP request
                // happens once. After a failure they are cleared to empty, and every later read
                // retries.
                if (this._BD133FwSwitchVersion.IsNullOrEmpty())
                {
                    this.InitBD133ModulesInfo();
                }
                return this._BD133FwSwitchVersion;
            }
            private set { this._BD133FwSwitchVersion = value; }
        }

        public string BD133FwMainVersion
        {
            get
            {
                if (this._BD133FwMainVersion.IsNullOrEmpty())
                {
                    this.InitBD133ModulesInfo();
                }
                return this._BD133FwMainVersion;
            }
            private set { this._BD133FwMainVersion = value; }
        }

        public string BD133FwModuleVersion
        {
            get
            {
                if (this._BD133FwModuleVersion.IsNullOrEmpty())
                {
                    this.InitBD133ModulesInfo();
                }
                return this._BD133FwModuleVersion;
            }
            private set { this._BD133FwModuleVersion = value; }
        }

        /// <summary>
        /// Cчитать с камеры версии прошивок составных частей.
        /// </summary>
        private void InitBD133ModulesInfo()
        {
            // The lock is held for the whole exchange, so concurrent getters neither issue
            // parallel requests nor interleave the three assignments.
            lock (this.BD133InitLock)
            {
                string html = "";
                try
                {
                    // The first source is the CGI version page, authenticated with the
                    // connection-string credentials. A failure clears the stored versions but is
                    // otherwise swallowed.
                    WebRequest request = WebRequest.Create("http://{0}:{1}/cgi-bin/server_version.cgi".Set(conString.ip, conString.port));
                    request.Credentials = conString.GetCredentials();
                    using (var responseReader = new StreamReader(request.GetResponse().GetResponseStream()))
                    {
                        html = responseReader.ReadToEnd();
                    }
                }
                catch
                {
                    ClearBD133ModulesInfo();
                }
                // The HTML page is tried only when the first request failed or returned no text.
                if (string.IsNullOrEmpty(html))
                {
                    try
                    {
                        WebRequest request = WebRequest.Create("http://{0}:{1}/lang1/server_version.html".Set(conString.ip, conString.port));
                        request.Credentials = conString.GetCredentials();
                        using (var responseReader = new StreamReader(request.GetResponse().GetResponseStream()))
                            html = responseReader.ReadToEnd();
                    }
                    catch
                    {
                        ClearBD133ModulesInfo();
                    }
                }

                // Switch and main versions use the four-plus-four pattern with a hyphen, and the
                // module version uses a five-character code. Each result can instead be the text
                // not found or not matched.
                if (!string.IsNullOrEmpty(html))
                {
                    this.BD133FwSwitchVersion = ParseBD133ModuleInfo(html, "id=\"switch\"", "[A-Z0-9]{4}-[A-Z0-9]{4}");
                    this.BD133FwMainVersion = ParseBD133ModuleInfo(html, "id=\"main\"", "[A-Z0-9]{4}-[A-Z0-9]{4}");
                    this.BD133FwModuleVersion = ParseBD133ModuleInfo(html, "id=\"module\"", "[A-Z0-9]{5}");
                }
            }
        }

        private static string ParseBD133ModuleInfo(string html, string lineMarker, string pattern)
        {
            // SingleOrDefault yields null when no line contains the marker. It throws
            // InvalidOperationException when more than one does, and that exception leaves
            // InitBD133ModulesInfo uncaught. Example: a line holding id="switch" and AB12-CD34
            // returns AB12-CD34; a marker line without a match returns not matched; a missing
            // marker returns not found.
            string line = html.Split('\n').SingleOrDefault(l => l.Contains(lineMarker));
            if (line.IsNullOrEmpty().Not())
            {
                var matches = line.Match(new Regex(pattern));

                if (matches.Success)
                {
                    return matches.Value;
                }
                else
                {
                    return "not matched";
                }
            }
            else
            {
                return "not found";
            }
        }

        private void ClearBD133ModulesInfo()
        {
            // Goes through the private setters and leaves all three values empty, so the getters
            // will retry the fetch on their next read.
            this.BD133FwSwitchVersion = string.Empty;
            this.BD133FwMainVersion = string.Empty;
            this.BD133FwModuleVersion = string.Empty;
        }
        #endregion

        public override bool isPanSupported
        {
            get
            {
                // Returns false when no PTZ controller exists; otherwise the controller is cast to
                // IAMBDPTZ and its capability flag is returned. Tilt and zoom below follow the
                // same rule.
                return (this.ptzCtrl.IsNotNull()) ?
                    (this.ptzCtrl as IAMBDPTZ).IsPanSupported : false;
            }
        }

        public override bool isTiltSupported
        {
            get
            {
                return (this.ptzCtrl.IsNotNull()) ?
                    (this.ptzCtrl as IAMBDPTZ).IsTiltSupported : false;
            }
        }

        public override bool isZoomSupported
        {
            get
            {
                return (this.ptzCtrl.IsNotNull()) ?
                    (this.ptzCtrl as IAMBDPTZ).IsZoomSupported : false;
            }
        }

        public override bool isFocusSupported
        {
            get
            {
                // Unlike pan, tilt and zoom, the focus, brush and lamp checks also return false
                // when the controller exists but is not a PTZ instance.
                return (this.ptzCtrl.IsNotNull())
                    && ((this.ptzCtrl as PTZ).IsNotNull()) ?
                    (this.ptzCtrl as PTZ).isFocusSupported : false;
            }
        }
        public override bool isBrushSupported
        {
            get
            {
                return (this.ptzCtrl.IsNotNull())
                    && ((this.ptzCtrl as PTZ).IsNotNull()) ?
                     (this.ptzCtrl as PTZ).isBrushSupported : false;
            }
        }
        public override bool isLampSupported
        {
            get
            {
                return (this.ptzCtrl.IsNotNull())
                    && ((this.ptzCtrl as PTZ).IsNotNull()) ?
                    (this.ptzCtrl as PTZ).isLampSupported : false;
            }
        }

        public bool hasBLC()
        {
            // Backlight compensation is reported for every firmware family except NSX and NSXp.
            return !this.IsNSX;
        }

        #region Firmware routines

        public bool IsFirmwareSupportHttpVideo
        {
            // HTTP video is ruled out for NSX firmware and for the NSA firmware counted by
            // IsFirmwareSeries_NSAᐩCH4.
            get { return ! (this.IsFirmwareSeries_NSAᐩCH4 || this.IsNSX); }
        }
        /// <summary>
        /// NSA serie of software
        /// </summary>
        public bool IsNSA
        {
            get { return this.FirmwareVersion.Suffix == NSA; }
        }

        //Is25fpsOn1920x1080
        public static bool Is25fpsOn1920x1080(string camModel)
        {
            // Tests whether the given model name is a member of Group25fpsOn1920x1080. Being
            // static, it needs no camera instance and no model fetch.
            return Group25fpsOn1920x1080.Contains(camModel);
        }
        /// <summary>
        /// ANS serie of software
        /// </summary>
        public bool IsANS
        {
            get { return this.FirmwareVersion.Suffix == ANS; }
        }

        public bool IsBNS
        {
            get { return this.FirmwareVersion.Suffix == BNS; }
        }

        public bool IsNS
        {
            get { return this.FirmwareVersion.Suffix == NS; }
        }

        public bool IsNSX
        {
            // Both the NSX and NSXp suffixes count as NSX here, so every NSX-based check treats
            // them alike.
            get { return this.FirmwareVersion.Suffix == NSX || this.FirmwareVersion.Suffix == NSXp; }
        }

        private bool IsNSZ
        {
            get { return this.FirmwareVersion.Suffix == NSZ; }
        }

        private bool IsNSP
        {
            get { return this.FirmwareVersion.Suffix == NSP; }
        }

        private bool IsNSQ
        {
            get { return this.FirmwareVersion.Suffix == NSQ; }
        }

        /// <summary>
        /// Modern serie of CPU
        /// </summary>
        public bool IsProcessor_A5
        {
            // The processor family is inferred only from the firmware suffix. NSA maps to A5; ANS,
            // NS and BNS map to A2; NSX, NSZ, NSP and NSQ map to neither.
            get { return this.IsNSA; }
        }

        /// <summary>
        /// Legacy serie of CPU
        /// </summary>
        public bool IsProcessor_A2
        {
            get { return this.IsANS || this.IsNS || this.IsBNS; }
        }


        
        public bool IsFirmwareGroup_bw20120628NSA
        {
            get
            {
                // A null version or empty version text gives false before the exact-string lookup
                // in FirmwareGroup_bw20120628NSA.
                if (this.FirmwareVersion == null || String.IsNullOrEmpty(this.FirmwareVersion.String)) return false;
                return FirmwareGroup_bw20120628NSA.Contains(this.FirmwareVersion.String);
            }
        }
        /// <summary>
        /// 28 июня 2012г
        /// </summary>
        public bool IsFirmwareSeries_bw20120628NSA
        {
            get
            {
                // IsComparable guards the comparison. When the current firmware cannot be ordered
                // against the threshold, the result is false; otherwise it is true for the
                // threshold itself and any later version. The other IsFirmwareSeries_ properties
                // apply the same rule to their own thresholds.
                return this.FirmwareVersion.IsComparable(FirmwareVersion_bw20120628NSA) ?
                       this.FirmwareVersion >= FirmwareVersion_bw20120628NSA : false;
            }
        }

		/// <summary>
		/// Прошивки группы bw20120628NSA или серии NSA начиная с 28 июня 2012г
		/// </summary>
		public bool IsFirmwareSeries_NSAᐩCH4
		{
			get
			{
				// Qualifies either by exact membership in the group list or by an NSA suffix
				// together with a version at or after the threshold. A firmware without the NSA
				// suffix can still qualify through the group list.
				return this.IsFirmwareGroup_bw20120628NSA || (this.IsNSA && this.IsFirmwareSeries_bw20120628NSA);
			}
		}


        public bool IsFirmwareSeries_bw20150915NSQ
        {
            get
            {
                return this.FirmwareVersion.IsComparable(FirmwareVersion_bw20150915NSQ) ?
                       this.FirmwareVersion >= FirmwareVersion_bw20150915NSQ : false;
            }
        }

        /// <summary>
        /// 2 сентября 2012г
        /// </summary>
        public bool IsFirmwareSeries_bw20120902NSA
        {
            get
            {
                return this.FirmwareVersion.IsComparable(FirmwareVersion_bw20120902NSA) ?
                       this.FirmwareVersion >= FirmwareVersion_bw20120902NSA : false;
            }
        }

        public bool IsFirmwareSeries_bw20150601NSZ
        {
            get
            {
                return this.FirmwareVersion.IsComparable(FirmwareVersion_bw20150601NSZ) ?
                       this.FirmwareVersion >= FirmwareVersion_bw20150601NSZ : false;
            }
        }

        public bool IsFirmwareSeries_bw20140408NSZ
        {
            get
            {
                return this.FirmwareVersion.IsComparable(FirmwareVersion_bw20140408NSZ) ?
                       this.FirmwareVersion >= FirmwareVersion_bw20140408NSZ : false;
            }
        }

        public bool IsFirmwareSeries_bw20151029NSP
        {
            get
            {
                return this.FirmwareVersion.IsComparable(FirmwareVersion_bw20151029NSP) ?
                       this.FirmwareVersion >= FirmwareVersion_bw20151029NSP : false;
            }
        }

        public bool IsFirmwareSeries_bw20141225NSZ
        {
            get
            {
                return this.FirmwareVersion.IsComparable(FirmwareVersion_bw20141225NSZ) ?
                       this.FirmwareVersion >= FirmwareVersion_bw20141225NSZ : false;
            }
        }

        public bool IsFirmwareSeries_bw20141112NSA
        {
            get
            {
                return this.FirmwareVersion.IsComparable(FirmwareVersion_bw20141112NSA) ?
                       this.FirmwareVersion >= FirmwareVersion_bw20141112NSA : false;
            }
        }

        public bool IsFirmwareSeries_bw20150429NSA
        {
            get
            {
                return this.FirmwareVersion.IsComparable(FirmwareVersion_bw20150429NSA) ?
                        this.FirmwareVersion >= FirmwareVersion_bw20150429NSA : false;
            }
        }


        public bool IsBD75onNSA
        {
            // A case-insensitive substring test, so any model text containing bd75 on NSA firmware
            // qualifies, for example BD75-1 and BD75-5P.
            get { return (this.CamModel.IsNullOrEmpty().Not() && this.CamModel.ToLower().Contains("bd75") && this.IsNSA); }  
        }

        public bool IsBD13xx
        {
            get 
            { 
                // Substring tests match any model text containing BD133, BD135 or BD137P, so the P
                // variants BD133P and BD135P are included as well.
                return ((this.CamModel.IsNullOrEmpty().Not()) && ((this.CamModel.Contains(BD133)) || (this.CamModel.Contains(BD135)))) || this.CamModel.Contains(BD137P); 
            }  
        }


		/// <summary>
		/// 10 сентября 2014г
		/// </summary>
		public bool IsFirmwareSeries_bw20140910NSA
		{
			get
			{
				return this.FirmwareVersion.IsComparable(FirmwareVersion_bw20140910NSA) ?
					   this.FirmwareVersion >= FirmwareVersion_bw20140910NSA : false;
			}
		}

        
        /// <summary>
        /// 11 Ноября 2014г
        /// </summary>
        public bool IsFirmwareSeries_bw20141111NSX
        {
            get
            {
                return this.FirmwareVersion.IsComparable(FirmwareVersion_bw20141111NSX) ?
                       this.FirmwareVersion >= FirmwareVersion_bw20141111NSX : false;
            }
        }

        #endregion

        #region Feature set

        public override IEnumerable<MotionDetectorState> AvailableStates
        {
            get
            {
                // Only Active and Stream are offered. The iterator yields them in that order each
                // time it is enumerated.
                yield return MotionDetectorState.Active;
                yield return MotionDetectorState.Stream;
            }
        }

        #endregion

        #region Кастомизация камер

        /// <summary>
        /// These are exact membership tests of CamModel in the named model lists; reading CamModel
        /// may first load the model from the camera.
        /// </summary>
        public bool IsBD2070Group { get { return BD2070Group.Contains(this.CamModel); } }

        public bool IsBD75_5Group { get { return BD75_5Group.Contains(this.CamModel); } }

        public bool IsBD4070DHGroup { get { return BD4070DHGroup.Contains(this.CamModel); } }

        public bool IsBD4070Group { get { return BD4070Group.Contains(this.CamModel); } }

        public bool IsBD3070Group { get { return BD3070Group.Contains(this.CamModel); } }

        public override bool IsAudioSupported
        {
            get
            {
                // Models in NotAudioGroup and firmware with the DM suffix have no audio;
                // everything else defers to the base class. Reading _camModel means no model fetch
                // is triggered.
                if (this._camModel.ContainsIn(NotAudioGroup) || (this.FirmwareVersion != null && this.FirmwareVersion.Suffix == "DM"))
                {
                    return false;
                }
                return base.IsAudioSupported;
            }
        }

        public override bool IsSensorSupport
        {
            get
            {
                // The getter also writes: a model in NotSensorGroup clears isSensorSupport, and
                // the field stays false for later reads.
                if (this._camModel.ContainsIn(NotSensorGroup))
                {
                    this.isSensorSupport = false;
                }
                return isSensorSupport;
            }
        }

        public override bool IsOutAudioSupported
        {
            get
            {
                // Output audio is refused for models in NotOutAudioGroup; all other models defer
                // to the base class.
                if (this._camModel.ContainsIn(NotOutAudioGroup))
                {
                    return false;
                }
                return base.IsOutAudioSupported;
            }
        }
        #endregion

        private IAMDeviceConfigurationOptions _configurationOptions;
        private IAMDeviceConfigurationOptions configurationOptions
        {
            get { return this._configurationOptions; }
            // Same lock, equality check and broadcast pattern as the shared-parameter properties
            // above, sending the ConfigurationOptions message to linked elements.
            set 
            {
                lock (this.jointUseElementLock)
                {
                    if (this._configurationOptions == value)
                        return;
                    this._configurationOptions = value;
                    if (this.jointParameters != null)
                    {
                        this.jointParameters.ConfigurationOptions = value;
                        jointUseElement.SendMessage(this, BDJointParametersMessage.ConfigurationOptions);
                    }
                }
            }
        }



        /// <summary>
        /// Определяет, поддерживается ли датчик освещенности.
        /// </summary>
        public bool IsIRLightSensorSupported
        {
            get
            {
                // The five listed models without the sensor get false. Any other model, including
                // an empty model after a failed FillCamInfo, is treated as having it.
                switch (this.CamModel)
                {
                    case BD3170:
                    case BD3270:
                    case BD3270Z:
                    case BD3270Z18:
                    case B89R_3270Z18:
                        return false;
                }
                return true;
            }
        }
        #endregion
    }
}
