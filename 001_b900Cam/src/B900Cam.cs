/*
 * Part of a camera class for B-series network devices. It discovers devices and wraps each channel
 * as a camera, and it classifies a device from its reported machine type. It maps
 * on-screen-display flags to and from the video options, builds the talk-back audio format and
 * sends captured audio to the camera. It also turns server alarm bitmasks into alarm on and off
 * events. SearchAllCam allows one search at a time, using SearchLock, SearchAllCam_isStart, the
 * static _findCamera and FindedCam; its completion callback resets this state. MessageCallBack
 * compares channel bits with _motionAlarm and _sensorAlarm, which OnCamAlarmOn and OnCamAlarmOff
 * keep current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro;
using Peldatro.BSeries.CamSettings;
using Peldatro.BSeries.PlayerSDK;
using WaveLib;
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
            // The model given here is kept in _camModel, which the alarm check compares with
            // B1018.
            this._camModel = camModel;
        }

        /// <summary>
        /// Searches B-series devices; each found channel is handed to findCamera as a B900Cam, then complete is called.
        /// </summary>
        public static void SearchAllCam(uint timeOut, FindCam findCamera, object param, Action complete, IPAddress[] ipList)
        {
            lock (SearchLock)
            {
                // The check and the set happen under SearchLock, so a second call during a running
                // search returns at once and never calls its complete action.
                if ((bool)SearchAllCam_isStart)
                    return;
                SearchAllCam_isStart = true;
                _findCamera = findCamera;
                // FindedCam is emptied only when a new search begins, so it still holds the last
                // search's cameras after that search ends.
                FindedCam.Clear();
            }
            var finder = new DeviceFinder();
            finder.HostAddress = ipList;
            finder.DeviceAdded += info =>
            {
                // Math.Max makes a device that reports zero channels still give one camera on
                // channel 0; a device with 4 channels gives cameras 0 to 3.
                for (uint i = 0; i < Math.Max(1, info.ChannelTotal); i++)
                {
                    var cam = new B900Cam(info, i);
                    lock (SearchLock)
                        FindedCam.Add(cam);
                    // After the completion callback clears _findCamera, cameras reported later are
                    // only added to FindedCam and not handed on.
                    if (_findCamera != null)
                        _findCamera(cam, param);
                }
            };
            // The flag and the callback are reset before complete runs, so complete itself may
            // start a new search.
            finder.AsyncFind(timeOut, () =>
            {
                lock (SearchLock)
                {
                    SearchAllCam_isStart = false;
                    _findCamera = null;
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
            // The instance exists only to evaluate CamModel from these values and is not kept
            // after the call.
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
        /// <summary>
        /// Talk counts as enabled once the talk info has been filled in, not from a separate
        /// setting.
        /// </summary>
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
            // Profiles are refreshed by reading the video configuration again.
            GetVideoConfig();
        }

        protected override void SendCameraSettingsChanged(params object[] values)
        {
            // Only the first IAMVideoOptions among the values is passed on, or null when there is
            // none.
            SendCameraSettingsChanged(values.OfType<IAMVideoOptions>().FirstOrDefault());
        }

        public override IAMTextOverlay GetOSDConfig()
        {
            IAMVideoOptions opt = GetOSDVideoConfig();
            TextOverlay overlay = new TextOverlay();
            // Any nonzero flag byte counts as visible.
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
            // The current options are read first, so fields other than the OSD flags and the title
            // are written back unchanged.
            IAMVideoOptions opt = GetOSDVideoConfig();
            // Convert.ToByte maps true to 1 and false to 0.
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
            // Motion and input alarms take the same route: the state in args picks OnCamAlarmOn or
            // OnCamAlarmOff, which call the base handler and update the stored flag.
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
    
        public const string B1710SeriesName = "B1710 series";

        /// <summary>
        /// The device kind, told by the machine type the device reports; kinds the type does not tell stay unknown.
        /// </summary>
        public B900DeviceType DeviceType
        {
            get
            {
                switch (ChineseDeviceType)
                {
                    case DVS_MACHINE_TYPE.BRTIPSDK:
                    case DVS_MACHINE_TYPE.BRT1103HD:
                    case DVS_MACHINE_TYPE.NT22101:
                        return B900DeviceType._1085;
                    case DVS_MACHINE_TYPE.BRT1200H:
                    case DVS_MACHINE_TYPE.BRT1200HD:
                    case DVS_MACHINE_TYPE.NT321309:
                        return B900DeviceType._1090;
                    case DVS_MACHINE_TYPE.NT14B900:
                    case DVS_MACHINE_TYPE.NT30B900MV:
                    case DVS_MACHINE_TYPE.NT31B900DV:
                    case DVS_MACHINE_TYPE.NT31B900RV:
                        return B900DeviceType._30_1710;
                    default:
                        return B900DeviceType.B900DeviceType_Unknown;
                }
            }
        }

        /// <summary>
        /// Machine types from the megapixel generation on read and write their settings in the _NEW structures.
        /// </summary>
        public bool IsNewModel { get { return chineseDeviceType >= megaPixelFirst; } }

        /// <summary>
        /// The newer device types (H.264 decoder generation on) keep image settings in VIDEO_IN_CFG_S;
        /// the B900 and B1000 server lines (B1018 among them) keep them in VIDEO_SIGNAL_CONFIG.
        /// </summary>
        public bool IsNew2Model
        {
            get
            {
                // The DeviceType checks exclude the 1085 and 1090 groups even when their machine
                // type lies at or above the decoder type.
                return chineseDeviceType >= DVS_MACHINE_TYPE.DVS_MODEL_HD264_DECODER53 &&
                    DeviceType != B900DeviceType._1085 && DeviceType != B900DeviceType._1090;
            }
        }

        /// <summary>
        /// This is an exact string comparison, so a model with any extra text does not count as
        /// B1018.
        /// </summary>
        public bool IsB1018 { get { return CamModel == B1018; } }

        public bool IsBx710Series { get { return CamModel.ContainsIn(B1710Series) || CamModel.ContainsIn(B2710Series); } }

        private TimeSpan SetRebootInterval(DVS_MACHINE_TYPE type)
        {
            // Every device type gets the same 25-second interval.
            return new TimeSpan(0, 0, 25);
        }

        private static IEnumerable<b900FirmwareVersion> InitB1710SeriesFirmwareVersions()
        {
            // no B1710 firmware outside B1710FirmwareRegex is known
            return new b900FirmwareVersion[0];
        }

        private static bool CheckB1710SeriesByFirmware(b900FirmwareVersion version)
        {
            // A version counts as B1710 series when it matches the regex or is listed in
            // B1710SeriesFirmwareVersions.
            return version.IsMatch(B1710FirmwareRegex) || B1710SeriesFirmwareVersions.Contains(version);
        }

        /// <summary>
        /// Half-duplex switch of the camera microphone while the operator talks; no meter is attached, so StartOutAudio leaves it off.
        /// </summary>
        [NonSerialized]
        private MicVolumeMeter VMeter = null;

        /// <summary>
        /// 16-bit PCM layout of the talk channel with the given format tag.
        /// </summary>
        private static WaveFormat TalkWaveFormat(int formatTag, HH_TALK_INFO talkInfo)
        {
            WaveFormat format = new WaveFormat();
            format.wFormatTag = Convert.ToInt16(formatTag);
            format.nChannels = Convert.ToInt16(talkInfo.nAudioChannels);
            format.wBitsPerSample = 16;
            // Convert.ToInt16 throws OverflowException for a sample rate above 32767, such as
            // 44100; TK_Start then reports it as a format error.
            format.nSamplesPerSec = Convert.ToInt16(talkInfo.nAudioSamples);
            // Block align is bytes per sample times channels. For example, one channel at 8000
            // samples per second gives 2 bytes per block and 16000 bytes per second.
            format.nBlockAlign = Convert.ToInt16((format.wBitsPerSample / 8) * format.nChannels);
            format.nAvgBytesPerSec = format.nBlockAlign * format.nSamplesPerSec;
            format.cbSize = 0;
            return format;
        }

        /// <summary>
        /// Starts the talk player with the given input and output wave format tags.
        /// </summary>
        private void TK_Start(int inFormatTag, int outFormatTag, HH_TALK_INFO info)
        {
            try
            {
                WaveFormat inFormat = TalkWaveFormat(inFormatTag, info);
                WaveFormat outFormat = TalkWaveFormat(outFormatTag, info);

                // Any nonzero return from the player counts as failure.
                int ret = wrapperPlayer.HH5PLAYER_TKStart(hTalkPlayer, inFormat, outFormat);
                if (ret != 0)
                    throw new SDKFunctionCallException("HH5PLAYER_TKStart", conString.ip, ret.ToString());
            }
            catch (Exception ex)
            {
                // Every failure, including an SDK error code, is rethrown as
                // AudioFormatsDenotationException with the original as the inner exception.
                throw new AudioFormatsDenotationException(conString, ex);
            }
        }

        /// <summary>
        /// Talk player capture callback: sends each captured buffer to the camera.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private int callback_HHTalkCBFun(IntPtr pBuffer, int nBufLen, int dwContext, IntPtr pContext)
        {
            // Once the talk handle is cleared, captured buffers are dropped and the player gets
            // -1.
            if (hTalk == IntPtr.Zero)
                return -1;
            try
            {
                // talkLockObject keeps sends on the talk handle from overlapping.
                lock (talkLockObject)
                {
                    HHERR_CODE ret = wrapperNetClient.HHNET_TalkSend(hTalk, pBuffer, (uint)nBufLen);
                    if (ret != HHERR_CODE.HHERR_NOERROR)
                        throw new SDKFunctionCallException("HHNET_TalkSend", conString.ip, ret.ToString());
                }
            }
            catch (Exception ex)
            {
                // Errors are published rather than thrown, so no exception leaves the callback;
                // the player gets -1 instead.
                ExceptionManager.Publish(new TalkHandlerException(_conString, ex));
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Alarm state of the logged-on server: raises alarm on/off for this channel's motion and sensor bits when they change.
        /// </summary>
        public void MessageCallBack(int wParam, ALARM_MSG_NOTIFY notify)
        {
            // Notifications from other logon sessions are ignored.
            if (notify.hLogonServer != _hLogon)
                return;
            // Bit n of each status mask stands for channel n. For example, channel 3 gives mask 8.
            uint mask = 1u << (int)conString.channel;
            bool motion = (notify.alarmStatus.statusMotionAlarm & mask) != 0;
            bool sensor = (notify.alarmStatus.statusSensorAlarm & mask) != 0;
            // Only a change from the stored state raises an event. OnCamAlarmOn and OnCamAlarmOff
            // update the stored flags, so a repeated state is not reported twice.
            if (motion != _motionAlarm)
                OnMotionDetectorAlarm(this, new AlarmStatusChangedArgs(Peldatro.Camera.AlarmType.MotionDetector, motion));
            if (sensor != _sensorAlarm)
                OnInputAlarm(this, new AlarmStatusChangedArgs(Peldatro.Camera.AlarmType.InputDetector, sensor));
        }
    }
}
