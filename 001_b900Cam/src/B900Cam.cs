using System;
using System.Linq;
using System.Net;
using Peldatro.Camera;
using VideoSource;

namespace b900Cam
{
    public partial class B900Cam
    {
        public B900Cam(ConString conString, string camModel)
            : this()
        {
            this.conString = conString;
            this._camModel = camModel;
        }

        /// <summary>
        /// Searches B-series devices; each found channel is handed to findCamera as a B900Cam, then complete is called.
        /// </summary>
        public static void SearchAllCam(uint timeOut, FindCam findCamera, object param, Action complete, IPAddress[] ipList)
        {
            lock (SearchParam)
            {
                if ((bool)SearchAllCam_isStart)
                    return;
                SearchAllCam_isStart = true;
                _fCam = findCamera;
                FindedCam.Clear();
            }
            var finder = new DeviceFinder();
            finder.HostAddress = ipList;
            finder.DeviceAdded += info =>
            {
                for (uint i = 0; i < Math.Max(1, info.ChannelTotal); i++)
                {
                    var cam = new B900Cam(info, i);
                    lock (SearchParam)
                        FindedCam.Add(cam);
                    if (_fCam != null)
                        _fCam(cam, param);
                }
            };
            finder.AsyncFind(timeOut, () =>
            {
                lock (SearchParam)
                {
                    SearchAllCam_isStart = false;
                    _fCam = null;
                }
                if (complete != null)
                    complete();
            });
        }

        /// <summary>
        /// The model of a device of the given type, asking the device itself where the type alone does not tell it.
        /// </summary>
        public static string CalculateCamModel(DVS_MACHINE_TYPE type, ConString conString, uint channels)
        {
            var cam = new B900Cam();
            cam.conString = conString;
            cam.channelNum = channels;
            cam.ChineseDeviceType = type;
            return cam.CamModel;
        }

        public void UpdateInterDeviceAfterSearching()
        {
            ClarifyChineseDeviceTypeIfNeed();
        }

        private bool isSensorSupport, isMotionDetectorSupport;

        private string _deviceSeries = string.Empty;
        private bool _connectedStatus;
        private bool _motionAlarm, _sensorAlarm;
        private AlarmStatusChangedHandler _CamAlarmOn, _CamAlarmOff;

        public IntPtr hLogon { get { return _hLogon; } }
        public IntPtr hOpenChannel { get { return _hOpenChannel; } }
        public bool IsMainVideoStreamUsed { get { return isMainVideoStreamUsed; } set { isMainVideoStreamUsed = value; } }

        public override bool IsSensorSupport { get { return isSensorSupport; } }
        public override bool IsMotionDetectorSupport { get { return isMotionDetectorSupport; } }
        public override bool IsAudioEnabled { get { return isAudioEnabled; } }
        public override bool IsTalkEnabled { get { return isTalkInfoFilled; } }

        // PTZ sends every pan, tilt, zoom, focus, brush and lamp command; there is no electronic PTZ
        public override bool isPanSupported { get { return true; } }
        public override bool isTiltSupported { get { return true; } }
        public override bool isZoomSupported { get { return true; } }
        public override bool isFocusSupported { get { return true; } }
        public override bool isBrushSupported { get { return true; } }
        public override bool isLampSupported { get { return true; } }
        public override bool isEPTZSupported { get { return false; } }

        public override void RefreshAvailableProfiles()
        {
            GetVideoConfig();
        }

        protected override void SendCameraSettingsChanged(params object[] values)
        {
            SendCameraSettingsChanged(values.OfType<IAMVideoOptions>().FirstOrDefault());
        }

        public override IAMTextOverlay GetOSDConfig()
        {
            IAMVideoOptions opt = GetOSDVideoConfig();
            TextOverlay overlay = new TextOverlay();
            overlay.IsVisibleBitrate = opt.BitrateOSD != 0;
            overlay.IsVisibleDate = opt.DateOSD != 0;
            overlay.IsVisibleTime = opt.TimeOSD != 0;
            overlay.IsVisibleTitle = opt.TitleOSD != 0;
            overlay.IsVisibleWeek = opt.WeekOSD != 0;
            overlay.Title = opt.Title;
            return overlay;
        }

        public override HHERR_CODE SetOSDConfig(IAMTextOverlay overlay)
        {
            IAMVideoOptions opt = GetOSDVideoConfig();
            opt.BitrateOSD = Convert.ToByte(overlay.IsVisibleBitrate);
            opt.DateOSD = Convert.ToByte(overlay.IsVisibleDate);
            opt.TimeOSD = Convert.ToByte(overlay.IsVisibleTime);
            opt.TitleOSD = Convert.ToByte(overlay.IsVisibleTitle);
            opt.WeekOSD = Convert.ToByte(overlay.IsVisibleWeek);
            opt.Title = overlay.Title;
            return SetOSDVideoConfig(opt);
        }

        protected override void OnMotionDetectorAlarm(object sender, AlarmStatusChangedArgs args)
        {
            if (args.IsAlarmOn)
                OnCamAlarmOn(sender, args);
            else
                OnCamAlarmOff(sender, args);
        }

        protected override void OnInputAlarm(object sender, AlarmStatusChangedArgs args)
        {
            if (args.IsAlarmOn)
                OnCamAlarmOn(sender, args);
            else
                OnCamAlarmOff(sender, args);
        }
    }
}
