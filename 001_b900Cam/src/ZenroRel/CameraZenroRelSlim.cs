using System;
using System.Threading;
using System.Net;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Timers;
using System.Drawing;

using VisualComponents;
using VideoSource;

using Peldatro;
using Peldatro.Camera;
using Peldatro.Camera.TalkHandler;
using Peldatro.WaveWrapper;
using Peldatro.AudioVideoFormats;
using Peldatro.WebSourceView;
using Peldatro.MotionDetection;
using Peldatro.CameraStream;

using b900Cam.Support;
using b900Cam.API;

namespace b900Cam.ZenroRel
{
    [Serializable]
    public partial class CameraZenroRelSlim : BSeriesBaseCamera, ICheckDisposable, IDisposable
    {
        #region Constants and Variables

        /// <summary>
        /// Period of cache update in seconds
        /// </summary>
        protected const ushort intervalUpdateSettingsCache = 60; //seconds			

        /// <summary>
        /// A null value means no motion listener is attached; the MotionDetectorAlarm add accessor
        /// checks this to decide whether to connect one.
        /// </summary>
        [NonSerialized]
        protected MotionAlarmListener motionAlarmListener;
        /// <summary>
        /// A null value means no input alarm listener is attached; the InputAlarm add accessor
        /// checks this to decide whether to connect one.
        /// </summary>
        [NonSerialized]
        protected SharedAlarmListenerFW3 sensorAlarmListener;
        [NonSerialized]
        protected Object lockAlarmListener;
        /// <summary>
        /// Created by StartOutAudio and disposed and set to null by StopOutAudio, so a non-null
        /// value marks a talk session that has been set up.
        /// </summary>
        [NonSerialized]
        protected ITalkHandler talkHandler;
        [NonSerialized]
        protected System.Timers.Timer fileUploadProgressTimer;
        [NonSerialized]
        protected bool updateInProgress;
        /// <summary>
        /// Guards StartAudio, StopAudio, StartOutAudio and StopOutAudio. C# locks are re-entrant,
        /// so StartOutAudio can call StopOutAudio and StartAudio while it already holds the lock.
        /// </summary>
        [NonSerialized]
        protected object audioLockObject;

        #endregion

        #region Constructors

        #endregion

        #region Properties

        public bool IsDisposed { get; protected set; }

        [NonSerialized]
        protected object cameraSourceDiscLockObj;

        [NonSerialized]
        protected RTSPSourceZenroRel cameraSource;

        /// <summary>
        /// Set when GetAvaliableProfiles succeeds. RefreshByIntervalAvailableProfiles measures
        /// cache age against it, and GetVideoConfig resets it to DateTime.MinValue to force a
        /// refresh.
        /// </summary>
        [NonSerialized]
        protected DateTime lastTimeRefreshAvailableProfiles;

        /// <summary>
        /// Disposes sync object
        /// </summary>
        public object DisposeLockObject { get; protected set; }

        public override ConString conString
        {
            get { return base.conString; }
            // The base setter runs first. After that, alarmReset is called only when _conString
            // still differs from the assigned value.
            set
            {
                base.conString = value;
                if (_conString != value)
                {
                    alarmReset();
                }
            }
        }

        public override bool IsZenrorelGroup
        {
            // Always true for this class.
            get { return true; }
        }

        public override string CamModel
        {
            get
            {
                // A null or empty model name triggers FillCamInfoSlim before the field is
                // returned, so the first read may do more work than a plain field access.
                if (string.IsNullOrEmpty(_camModel))
                {
                    FillCamInfoSlim();
                }
                return _camModel;
            }
            set
            {
                base.CamModel = value;
            }
        }

        [NonSerialized]
        protected bool isSourceDisconnected;

        /// <summary>
        /// Показывает, следует ли на этой камере дожидаться ее завершения перезагрузки, после
        /// отправки команды на перезагрузку.
        /// </summary>
        public bool IsWaitCompleteRebootDevice { get; set; }

        #endregion

        #region Events

        public override event AlarmStatusChangedHandler MotionDetectorAlarm
        {
            // Synchronized locks the instance for the duration of add and remove, so subscription
            // changes and listener connect or disconnect do not interleave.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                base.MotionDetectorAlarm += value;
                // A listener is connected only when none exists yet and the camera is Connected. A
                // handler added while disconnected gets no listener from this accessor.
                if (this.motionAlarmListener == null && this.status == ConStatus.Connected)
                {
                    this.MotionAlarmConnect(null);
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                base.MotionDetectorAlarm -= value;
                // motionDetectorAlarm becomes null once the last handler is removed, and only then
                // is the listener disconnected.
                if (motionDetectorAlarm == null)
                {
                    MotionAlarmDisconnect();
                }
            }
        }

        public override event AlarmStatusChangedHandler InputAlarm
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                base.InputAlarm += value;
                // Follows the same rule as the motion alarm: connect the sensor listener only if
                // none exists and the status is Connected.
                if (this.sensorAlarmListener == null && this.status == ConStatus.Connected)
                {
                    this.SensorAlarmConnect(null);
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                base.InputAlarm -= value;
                // The sensor listener is disconnected once no InputAlarm handlers remain.
                if (inputAlarm == null)
                {
                    SensorAlarmDisconnect();
                }
            }
        }

        #endregion

        /// <summary>
        /// Overrides the base behaviour with no action.
        /// </summary>
        protected override void DigestSleep()
        {
        }
        #region Private Methods

        private string GetIdentificator()
        {
            // Builds "host [mac]". A missing connection string or MAC address is replaced by the
            // fixed placeholders, so the result is never null.
            string hostName = (_conString != null)
                                  ? _conString.HttpHost
                                  : "0.0.0.0:0";

            string macAddress = (_macAddress != null)
                                    ? ToolsClass.MacAddressToString(_macAddress, ":")
                                    : "00:00:00:00:00:00";

            return String.Format("{0} [{1}]", hostName, macAddress);
        }

        #region Members for opportunity

        /// <summary>
        /// Returns the profiles whose key supports the given resolution. A null resolution yields
        /// an empty list. Each key's coding standard is looked up from the model, the TV system,
        /// the key and the firmware.
        /// </summary>
        protected virtual List<ProfileInfo> GetProfilesByResolution(VideoResolution resolution)
        {
            List<ProfileInfo> profiles = new List<ProfileInfo>();

            if (resolution == null)
            {
                return profiles;
            }

            TVSystem tvSystem = GetTVSystem();

            foreach (string key in AvaliableKeys)
            {
                VideoCodingStandart obuser = VideoCodingStandart.Distribute(CamModel, tvSystem, Convert.ToUInt32(key), null, (FirmwareVersion as BSeriesFirmwareVersion));

                // ResolutionAvailable is a ';'-separated list. The match uses a substring test, so
                // a representation found inside a longer entry also counts.
                string[] resolAvail = obuser.ResolutionAvailable.Split(';');
                foreach (string res in resolAvail)
                {
                    if (res.Contains(resolution.Representation))
                    {
                        ProfileInfo profile = GetProfilesByKey(key);
                        profiles.Add(profile);
                        // The break stops after the first matching entry, so each key contributes
                        // at most one profile.
                        break;
                    }
                }
            }

            return profiles;
        }

        #endregion

        /// <summary>
        /// Scales each area's bounds by the new/old resolution ratio in place. Returns false
        /// without changes when there are no areas, either resolution is empty, or the two compare
        /// equal. Returns true after scaling.
        /// </summary>
        private bool RecalculateMonitoredAreas(List<MonitoredArea> areas, VideoResolution oldResolution, VideoResolution newResolution)
        {
            if (areas == null)
            {
                throw new ArgumentNullException("areas");
            }
            if (oldResolution == null)
            {
                throw new ArgumentNullException("oldResolution");
            }
            if (newResolution == null)
            {
                throw new ArgumentNullException("newResolution");
            }
            if (areas.Count == 0 || newResolution.IsEmpty || oldResolution.IsEmpty || (newResolution == oldResolution))
            {
                return false;
            }
            try
            {
                // Worked example: old width 640 and new width 1280 give coefX = 2. X = 100 becomes
                // 200, and Width = 700 becomes 1400, which is then clamped to 1280.
                double coefX = (double)newResolution.Width / (double)oldResolution.Width;
                double coefY = (double)newResolution.Height / (double)oldResolution.Height;
                Rectangle areaBounds;
                foreach (MonitoredArea area in areas)
                {
                    areaBounds = area.Bounds;

                    // A zero component is left as is; each non-zero one is rounded and then
                    // clamped to the range 0 to the new width or height.
                    if (areaBounds.X != 0)
                    {
                        areaBounds.X = (int)Math.Round(areaBounds.X * coefX);
                        if (areaBounds.X < 0)
                        {
                            areaBounds.X = 0;
                        }
                        if (areaBounds.X > newResolution.Width)
                        {
                            areaBounds.X = newResolution.Width;
                        }
                    }
                    if (areaBounds.Y != 0)
                    {
                        areaBounds.Y = (int)Math.Round(areaBounds.Y * coefY);
                        if (areaBounds.Y < 0)
                        {
                            areaBounds.Y = 0;
                        }
                        if (areaBounds.Y > newResolution.Height)
                        {
                            areaBounds.Y = newResolution.Height;
                        }
                    }

                    if (areaBounds.Width != 0)
                    {
                        areaBounds.Width = (int)Math.Round(areaBounds.Width * coefX);
                        if (areaBounds.Width < 0)
                        {
                            areaBounds.Width = 0;
                        }
                        if (areaBounds.Width > newResolution.Width)
                        {
                            areaBounds.Width = newResolution.Width;
                        }
                    }
                    if (areaBounds.Height != 0)
                    {
                        areaBounds.Height = (int)Math.Round(areaBounds.Height * coefY);
                        if (areaBounds.Height < 0)
                        {
                            areaBounds.Height = 0;
                        }
                        if (areaBounds.Height > newResolution.Height)
                        {
                            areaBounds.Height = newResolution.Height;
                        }
                    }

                    // Rectangle is a struct, so the modified copy must be written back for the
                    // area to change.
                    area.Bounds = areaBounds;
                }
            }
            catch (ThreadAbortException)
            {
                // Thread aborts propagate unwrapped; every other failure is wrapped with both
                // resolutions for context.
                throw;
            }
            catch (Exception ex)
            {
                throw new RecalculateMotionDetectionSettingsException(_conString, oldResolution, newResolution, ex);
            }
            return true;
        }

        #endregion

        #region Protected Methods

        // Audio
        public override int StartAudio()
        {
            // Only sets the local flag; no request is sent to the device.
            lock (audioLockObject)
            {
                isAudioEnabled = true;
                return (int)HHERR_CODE.Ok;
            }
        }

        public override int StopAudio()
        {
            lock (audioLockObject)
            {
                // Also called by StopOutAudio, so stopping talk clears the audio flag as well.
                isAudioEnabled = false;
                return (int)HHERR_CODE.Ok;
            }
        }

        // Talk
        public override int StartOutAudio()
        {
            lock (audioLockObject)
            {
                try
                {
                    // Any existing session is torn down first. StopOutAudio nulls talkHandler and
                    // clears isAudioEnabled, which is why the check at 357 turns audio back on.
                    if (isTalkEnabled || talkHandler != null)
                    {
                        StopOutAudio();
                    }

                    // Runs inside the try, so an exception here surfaces as TalkInitException
                    // before any handler is created.
                    DirectSoundCapturer.ControlCaptureDevicesIsExist();

                    if (talkHandler == null)
                    {
                        // The handler's error and frame events are wired once at creation. They
                        // are released only through Dispose in StopOutAudio or in the catch below.
                        talkHandler = new TalkHandlerCGI(conString);
                        talkHandler.AsyncError += talkHandler_AsyncError;
                        talkHandler.RawFrameReceived += talkHandler_RawFrameReceived;
                    }

                    // The handler is started with the current streamInfo.
                    talkHandler.Start(streamInfo);
                    if (!isAudioEnabled)
                    {
                        StartAudio();
                    }

                    isTalkEnabled = true;
                }
                catch (Exception ex)
                {
                    // Disposes a partly started handler so that a failed start leaves talkHandler
                    // null and the next call starts clean.
                    if (talkHandler != null)
                    {
                        talkHandler.Dispose();
                        talkHandler = null;
                    }
                    throw new TalkInitException(_conString, ex, false);
                }
                return (int)HHERR_CODE.Ok;
            }
        }

        public override int StopOutAudio()
        {
            lock (audioLockObject)
            {
                try
                {
                    if (talkHandler != null)
                    {
                        // Dispose runs only when a handler exists, but the finally block always
                        // nulls the reference, even when Dispose or StopAudio throws.
                        talkHandler.Dispose();
                    }

                    StopAudio();

                    isTalkEnabled = false;
                }
                catch (Exception ex)
                {
                    throw new TalkStopException(_conString, ex);
                }
                finally
                {
                    talkHandler = null;
                }
                return (int)HHERR_CODE.Ok;
            }
        }

        public override ITalkHandler GetTalkHandler()
        {
            // Returns a new, unstored handler on each call; the caller owns it and must dispose
            // it.
            return new TalkHandlerCGI(conString);
        }

        private void talkHandler_AsyncError(object sender, TalkHandlerErrorEventArgs e)
        {
            // Forwards asynchronous talk errors to the camera's async exception channel, wrapped
            // as TalkProcessException.
            OnAsyncCallException(this, new ExceptionDescription("talkHandler_Error", new TalkProcessException(conString, e.Error)));
        }

        private void talkHandler_RawFrameReceived(object sender, TalkHandlerFrameEventArgs e)
        {
            CapturedAudioFrame audioFrame = new CapturedAudioFrame();
            // Copies the frame into a new array so the raised CapturedAudioFrame does not share
            // the handler's buffer.
            audioFrame.AudioData = new byte[e.Frame.Length];
            Buffer.BlockCopy(e.Frame, 0, audioFrame.AudioData, 0, e.Frame.Length);

            OnCapitureAudioFrameRecived(this, audioFrame);
        }

        // Audio and talk options
        public override IAMAudioOptions GetAudioOptions()
        {
            HttpWebRequest webRequest = null;
            CameraResponse response = null;
            BSeriesAudioOptions options = new BSeriesAudioOptions();
            try
            {
                // Sends a get request to audio_cgi for the configured channel. The reply body
                // lines are parsed into BSeriesAudioOptions.
                string url = String.Format("http://{0}/cgi-bin/{1}?action={2}&channel={3}",
                                            _conString.HttpHost,
                                            "audio_cgi", "get", _conString.channel);

                webRequest = HttpSource.GetWebRequest(url, _conString, NetworkTimeouts, true, true);
                response = new CameraResponse(webRequest, null);
                // Treated as failure: a non-200 status or a body containing the text "Request
                // failed", even with a 200 status.
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed")!= -1)
                {
                    throw new RequestFailedException(url);
                }

                options = BSeriesAudioOptions.CreateFromDeviceResponse(response.BodyLines);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                if (webRequest != null)
                {
                    webRequest.Abort(response);
                }
                // Any other failure is rethrown as CameraParamsReceptionException tagged
                // "GetAudioOptions".
                throw new CameraParamsReceptionException(_conString, "GetAudioOptions", ex, "");
            }
            return options;
        }

        public override HHERR_CODE SetAudioOptions(IAMAudioOptions value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // Only callers at Administrator level pass this check.
            CheckSecurityLevel(delegate (UserSecurityLevelType sl) { return sl == UserSecurityLevelType.Administrator; });

            HttpWebRequest webRequest = null;
            CameraResponse response = null;
            HHERR_CODE result = HHERR_CODE.Ok;
            try
            {
                // The value must be a BSeriesAudioOptions. Any other implementation throws
                // InvalidCastException, which the catch wraps as CameraParamsSetException.
                BSeriesAudioOptions audioOptions = (BSeriesAudioOptions)value;

                string url = String.Format("http://{0}/cgi-bin/{1}?action={2}&channel={3}",
                                _conString.HttpHost,
                                "audio_cgi", "set", _conString.channel);

                // AudioOn
                AudioOptionsStandart targetPats = AudioOptionsStandart.Distribute(CamModel, null);
                // The capability table for the model decides which parameters are appended;
                // unsupported ones are omitted from the URL.
                if (targetPats.AudioOnSupported)
                {
                    url += String.Format("&AudioSwitch={0}", audioOptions.AudioOn ? "open" : "close");
                }

                // AudioFormat
                if (targetPats.AudioFormatSupported)
                {
                    url += String.Format("&AudioType={0}", BSeriesAudioOptions.AudioFormatToString(audioOptions.AudioFormat));
                }

                // AudioSource(mic/line)
                if (targetPats.SourceSupported)
                {
                    // Only Line and Mic map to a parameter; any other source appends nothing.
                    switch (audioOptions.Source)
                    {
                        case AudioSource.LineSource:
                            url += String.Format("&AudioInput={0}", "Line");
                            break;
                        case AudioSource.MicrophoneSource:
                            url += String.Format("&AudioInput={0}", "Mic");
                            break;
                    }
                }

                // AudioBitrate
                if (targetPats.AudioBitrateSupported)
                {
                    url += String.Format("&AudioBitrate={0}", audioOptions.AudioBitrate.ToString());
                }

                // SamplingFrequency
                if (targetPats.SamplingFreqSupported)
                {
                    // Only 8000, 16000 and 32000 Hz are sent, as "8k", "16k" or "32k"; for example
                    // 16000 becomes AudioSamplingRate=16k. Any other rate is omitted.
                    switch (audioOptions.SamplingFreq)
                    {
                        case 8000:
                            url += String.Format("&AudioSamplingRate={0}", "8k");
                            break;
                        case 16000:
                            url += String.Format("&AudioSamplingRate={0}", "16k");
                            break;
                        case 32000:
                            url += String.Format("&AudioSamplingRate={0}", "32k");
                            break;
                    }
                }

                // AudioInVolume
                if (targetPats.AudioInVolumeSupported)
                {
                    url += String.Format("&AudioInVol={0}", audioOptions.AudioInVolume.ToString());
                }

                // AudioOutVolume
                if (targetPats.AudioOutVolumeSupported)
                {
                    url += String.Format("&AudioOutVol={0}", audioOptions.AudioOutVolume.ToString());
                }

                webRequest = HttpSource.GetWebRequest(url, _conString, NetworkTimeouts, true, true);
                response = new CameraResponse(webRequest, null);
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") != -1)
                {
                    throw new RequestFailedException(url);
                }

                // The local parameter cache gets a clone only after the device accepted the
                // request.
                UpdateParams(audioOptions.Clone());

                // A reboot is waited for only when IsWaitCompleteRebootDevice is set, the reply
                // reports a reboot, and the status is Connected or
                // ConnectedButIncompatibleWithSoftware.
                bool isNeedReboot = response.BodyLinesStr.IndexOf("Device is rebooting") != -1;
                if (IsWaitCompleteRebootDevice)
                {
                    if (isNeedReboot)
                    {
                        if (status.ContainsIn(ConStatus.Connected, ConStatus.ConnectedButIncompatibleWithSoftware))
                        {
                            // _needReboot is raised for the duration of the disconnect-and-wait
                            // call and then cleared.
                            _needReboot = true;
                            base.DisconnectAndStartWaitingForAvialability(RebootInterval, ConnectInterval);
                            _needReboot = false;
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // A thread abort is reported as OperationCanceled instead of an exception.
                result = HHERR_CODE.OperationCanceled;
            }
            catch (Exception ex)
            {
                if (webRequest != null)
                {
                    webRequest.Abort(response);
                }
                throw new CameraParamsSetException(_conString, "SetAudioOptions", ex);
            }
            return result;
        }

        protected override void SetAudioEnabled(bool enabled)
        {
            HttpWebRequest webRequest = null;
            CameraResponse response = null;
            try
            {
                string url = String.Format("http://{0}/cgi-bin/{1}?action={2}&channel={3}",
                            _conString.HttpHost,
                            "audio_cgi", "set", _conString.channel);
                // Only the on/off switch is sent, without checking the model's capability table.
                url += String.Format("&AudioSwitch={0}", enabled ? "open" : "close");

                webRequest = HttpSource.GetWebRequest(url, _conString, NetworkTimeouts, true, true);
                response = new CameraResponse(webRequest, null);
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") != -1)
                {
                    throw new CameraParamsSetException(_conString, "Setting fail");
                }

                // A reboot reply counts only while Connected. A _needReboot value already set
                // elsewhere also triggers the disconnect-and-wait below.
                if (status == ConStatus.Connected && response.BodyLinesStr.IndexOf("Device is rebooting") != -1)
                {
                    _needReboot = true;
                }

                // Если параметр изменён то перезагрузка
                if (_needReboot)
                {
                    base.DisconnectAndStartWaitingForAvialability(RebootInterval, ConnectInterval);
                    _needReboot = false;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(_conString, "SetAudioEnabled", ex);
            }
            finally
            {
                if (webRequest != null)
                {
                    // The finally block runs on success as well, so the request is aborted with
                    // its response in every case.
                    webRequest.Abort(response);
                }
            }
        }

        public override AudioVideoStreamParameters GetCapitureAudioSettings()
        {
            // Fixed format: PCM, mono, 16 bits, at the stream's sample rate. At 8000 Hz that is
            // 8000 × 1 × 2 = 16000 bytes per second.
            return new AudioVideoStreamParameters()
            {
                audioFormatTag = (short)AudioFormat.PCM,
                audioChannels = 1,
                audioSamplesPerSec = StreamInfo.AudioSamplesPerSec,
                audioBitsPerSample = 16
            };
        }

        //OSD
        protected override IAMTextOverlay GetOSDConfigHardware()
        {
            HttpWebRequest webRequest = null;
            CameraResponse response = null;
            IAMTextOverlay textOverlay = new TextOverlay();
            try
            {
                // Sends a get request to textoverlay_cgi; only the keys present in the reply are
                // copied onto the overlay, and the rest keep their defaults.
                string url = String.Format("http://{0}/cgi-bin/{1}?action={2}&channel={3}",
                                            _conString.HttpHost,
                                            "textoverlay_cgi", "get", _conString.channel);

                webRequest = HttpSource.GetWebRequest(url, _conString, NetworkTimeouts, true, true);
                response = new CameraResponse(webRequest, null);
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") != -1)
                {
                    throw new RequestFailedException(url);
                }

                string key = string.Empty;
                key = "title";
                if (response.BodyLines.Contains(key))
                {
                    textOverlay.Title = response.BodyLines[key].ToString();
                }

                key = "titlevalue";
                if (response.BodyLines.Contains(key))
                {
                    // Flags arrive as numbers: "0" gives false and any other byte value gives
                    // true. Non-numeric text, or values above 255, throw and go to the catch.
                    byte titleValue = Convert.ToByte(response.BodyLines[key].ToString());
                    textOverlay.IsVisibleTitle = Convert.ToBoolean(titleValue);
                }

                key = "datevalue";
                if (response.BodyLines.Contains(key))
                {
                    byte dateValue = Convert.ToByte(response.BodyLines[key].ToString());
                    textOverlay.IsVisibleDate = Convert.ToBoolean(dateValue);
                }

                key = "timevalue";
                if (response.BodyLines.Contains(key))
                {
                    byte timeValue = Convert.ToByte(response.BodyLines[key].ToString());
                    textOverlay.IsVisibleTime = Convert.ToBoolean(timeValue);
                }

                key = "weekvalue";
                if (response.BodyLines.Contains(key))
                {
                    byte weekValue = Convert.ToByte(response.BodyLines[key].ToString());
                    textOverlay.IsVisibleWeek = Convert.ToBoolean(weekValue);
                }

                key = "bitratevalue";
                if (response.BodyLines.Contains(key))
                {
                    byte bitrateValue = Convert.ToByte(response.BodyLines[key].ToString());
                    textOverlay.IsVisibleBitrate = Convert.ToBoolean(bitrateValue);
                }

                key = "color";
                if (response.BodyLines.Contains(key))
                {
                    // Color is converted straight from the stored body value with no ToString
                    // call.
                    textOverlay.Color = Convert.ToByte(response.BodyLines[key]);
                }
            }
            catch (Exception ex)
            {
                if (webRequest != null)
                {
                    webRequest.Abort(response);
                }
                throw ex;
            }
            return textOverlay;
        }

        protected override HHERR_CODE SetOSDConfigHardware(IAMTextOverlay value)
        {
            HttpWebRequest webRequest = null;
            CameraResponse response = null;
            HHERR_CODE result = HHERR_CODE.Ok;
            try
            {
                string url = String.Format("http://{0}/cgi-bin/{1}?action={2}&channel={3}",
                                            _conString.HttpHost,
                                            "textoverlay_cgi", "set", _conString.channel);

                // Reads the _camModel field directly, so unlike the CamModel property it does not
                // call FillCamInfoSlim when the field is empty.
                TextOverlayStandart pats = TextOverlayStandart.Distribute(_camModel, "");
                if (pats.TitleSupported)
                {
                    url += String.Format("&Title={0}", value.Title);
                }
                if (pats.IsVisibleTitleSupported)
                {
                    // Booleans are sent as 0 or 1.
                    url += String.Format("&TitleValue={0}", Convert.ToByte(value.IsVisibleTitle));
                }
                if (pats.IsVisibleDateSupported)
                {
                    url += String.Format("&DateValue={0}", Convert.ToByte(value.IsVisibleDate));
                }
                if (pats.IsVisibleTimeSupported)
                {
                    url += String.Format("&TimeValue={0}", Convert.ToByte(value.IsVisibleTime));
                }
                if (pats.IsVisibleWeekSupported)
                {
                    url += String.Format("&WeekValue={0}", Convert.ToByte(value.IsVisibleWeek));
                }
                if (pats.IsVisibleBitrateSupported)
                {
                    url += String.Format("&BitrateValue={0}", Convert.ToByte(value.IsVisibleBitrate));
                }
                if (pats.ColorSupported)
                {
                    url += String.Format("&Color={0}", value.Color);
                }

                // Nothing is cached after a successful set; result stays Ok unless an exception is
                // thrown.
                webRequest = HttpSource.GetWebRequest(url, _conString, NetworkTimeouts, true, true);
                response = new CameraResponse(webRequest, null);
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") != -1)
                {
                    throw new RequestFailedException(url);
                }
            }
            catch (Exception ex)
            {
                if (webRequest != null)
                {
                    webRequest.Abort(response);
                }
                throw ex;
            }
            return result;
        }

        #endregion

        #region ICamera Memebers

        protected override List<ProfileInfo> GetAvaliableProfiles()
        {
            HttpWebRequest webRequest = null;
            CameraResponse response = null;

            List<ProfileInfo> profiles = new List<ProfileInfo>();

            try
            {
                // One get request to videocoding_cgi supplies the data for every profile key.
                string url = String.Format("http://{0}/cgi-bin/{1}?action={2}&channel={3}",
                                            _conString.HttpHost,
                                            "videocoding_cgi", "get", _conString.channel);

                webRequest = HttpSource.GetWebRequest(url, _conString, NetworkTimeouts, true, true);
                response = new CameraResponse(webRequest, _conString);
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") != -1)
                {
                    throw new RequestFailedException(url);
                }

                // The Uri pattern depends on model compatibility. For channel 1 and key "2" it is
                // "av1_2" for compatible models and "cd1_2" otherwise.
                string nameFormat = BCamModels.IsDeviceZenroRelCompatible(CamModel, false) ? "av{0}_{1}" : "cd{0}_{1}";

                BSeriesProfile profile;
                foreach (string key in AvaliableKeys)
                {
                    profile = new BSeriesProfile(key);

                    // Each BSeriesProfile fills itself from the same response body lines, picking
                    // out its own key's values.
                    profile.CreateProfile(response.BodyLines);
                    profile.Uri = String.Format(nameFormat, _conString.channel, key);
                    profiles.Add(profile);
                }
                // Stamped only after every profile was built, so a failed fetch leaves the
                // previous timestamp.
                lastTimeRefreshAvailableProfiles = DateTime.Now;
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                if (webRequest != null)
                {
                    webRequest.Abort(response);
                }
                throw new CameraParamsReceptionException(_conString, "GetAvaliableProfiles", ex, "");
            }
            return profiles;
        }

        public virtual void RefreshByIntervalAvailableProfiles()
        {
            if (availableProfiles != null)
            {
                // Refreshes only when a cache already exists and more than 60 seconds have passed
                // since the last successful fetch. A null cache is left null.
                double interval = (DateTime.Now - lastTimeRefreshAvailableProfiles).TotalSeconds;
                if (interval > intervalUpdateSettingsCache)
                {
                    availableProfiles = GetAvaliableProfiles();
                    // currentProfile is cleared because the list it belonged to was replaced.
                    currentProfile = null;
                }
            }
        }

        public override IAMVideoOptions GetVideoConfig()
        {
            BSeriesVideoOptions videoOptions = new BSeriesVideoOptions();
            try
            {
                // DateTime.MinValue makes the elapsed time far exceed 60 seconds, so an existing
                // cache is always reloaded here.
                lastTimeRefreshAvailableProfiles = DateTime.MinValue;

                RefreshByIntervalAvailableProfiles();

                foreach (BSeriesProfile profile in AvailableProfiles)
                {
                    // When several profiles share the key, the last one wins. When none match, the
                    // empty default options are returned.
                    if (profile.ProfileKey == _conString.ProfileKey)
                    {
                        videoOptions = profile.ProfileOptions;
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Refresh or lookup failures are wrapped as CameraParamsReceptionException tagged
                // "GetVideoConfig".
                throw new CameraParamsReceptionException(_conString, "GetVideoConfig", ex, "");
            }
            return videoOptions;
        }

        #endregion
    }
}
