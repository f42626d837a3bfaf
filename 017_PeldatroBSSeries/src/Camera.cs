/*
 * Controls one channel of a networked camera. Settings go through HTTP CGI requests built from the
 * connection string's address, port and credentials, and live media comes from an RTSP source.
 * Connect fills camera info, restores stored overlay and transport options and starts the alarm
 * listener; GetVideoStream then opens the source, whose frames and state changes come back through
 * NewFrameReceived and cameraSource_CameraStreamStateChanged. Getters cache parsed replies in
 * curVideoOptions, curNetworkOptions, sysOptions and curTextOverlay, and setters send only the
 * fields that differ from those caches, so each getter must run before its setter. A static search
 * entry creates one instance per discovered channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.IO;
using Peldatro.Camera;
using Peldatro.WebSourceView;
using System.Threading;
using Peldatro.CameraStream;
using Peldatro.MotionDetection;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Peldatro.Player;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.Serialization.Formatters.Binary;

namespace Peldatro.BSSeries
{
    /// <summary>
    /// Marked serializable, but nearly every field is NonSerialized; of this class's own fields
    /// only currentProfile and isRelationshipVerificationNeeded travel with it. BinaryFormatter
    /// skips constructors and field initializers, so after deserialization the initialized
    /// NonSerialized fields are null until OnDeserialized or ReadCameraTypeParameters rebuild them.
    /// </summary>
    [Serializable()]
    public class Camera : BaseCamera
    {
        /// <summary>
        /// SetInputConfig sends its request only while this count is non-zero; nothing in this
        /// class assigns it.
        /// </summary>
        [NonSerialized()]
        private int numberOfInputs;
        /// <summary>
        /// Video format seen by the previous Connect. When a later Connect finds a different format
        /// it raises OnPlayerTypeChanged before recording the new one.
        /// </summary>
        [NonSerialized()]
        private StreamFormat lastStreamType;

        /// <summary>
        /// Serializes CameraSourceDisconnect, which Disconnect, CloseVideoStream and the background
        /// kill thread can all call at the same time.
        /// </summary>
        [NonSerialized()]
        private object cameraSourceDiscLockObj = new object();

        /// <summary>
        /// Deserialization runs no field initializers, so the NonSerialized lock object would be
        /// null without this hook, and the lock statement in CameraSourceDisconnect would throw on
        /// it.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void RestoreCameraSourceDiscLockObj(System.Runtime.Serialization.StreamingContext context)
        {
            cameraSourceDiscLockObj = new object();
        }
        /// <summary>
        /// Live stream source. A non-null value means a stream is open, so GetVideoStream returns
        /// at once while it is set; only CameraSourceDisconnect and the failure path of
        /// GetVideoStream set it back to null.
        /// </summary>
        [NonSerialized()]
        public WebSourceView.WebSource cameraSource;
        /// <summary>
        /// Working copy of the active profile's video settings. The CurrentProfile setter replaces
        /// it with a clone, SetVideoConfig copies accepted values into it, and GetStringFromProfile
        /// diffs new options against it.
        /// </summary>
        [NonSerialized()]
        private BSSeriesVideoOptions curVideoOptions = new BSSeriesVideoOptions();
        /// <summary>
        /// Snapshot of the image settings taken by GetImageOptions. RollBackImageOptions re-sends
        /// it once, and SaveImageOptions discards it.
        /// </summary>
        [NonSerialized()]
        private BSImageOptions previousImageOptions;
        /// <summary>
        /// Settings bag persisted through BinaryFormatter in WriteCameraTypeParameters and
        /// ReadCameraTypeParameters. It holds OSD flags as bytes, the video format, transport,
        /// channel count and alarm delays. Connect copies the OSD flags and transport back out of
        /// it.
        /// </summary>
        [NonSerialized()]
        public CameraTypeSpecificParameters cameraTypeSpecificParameters;
        /// <summary>
        /// Set only by StartAudio and StopAudio. NewFrameReceived drops audio frames while both
        /// this flag and isTalkEnabled are false.
        /// </summary>
        [NonSerialized()]
        internal bool isAudioEnabled;
        [NonSerialized()]
        internal bool isTalkEnabled;
        [NonSerialized()]
        private Peldatro.Camera.TalkHandler.ITalkHandler talkHandler;
        /// <summary>
        /// OSD state is kept only on this side. SetOSDConfig sends nothing to the camera, and the
        /// player built by GetVideoPlayer is given this object.
        /// </summary>
        [NonSerialized()]
        private TextOverlay curTextOverlay = new TextOverlay();
        /// <summary>
        /// Cache for GetSysConfig, which returns it as long as SysVer is non-empty.
        /// CameraSourceDisconnect sets it to null, so the next read after a stream teardown queries
        /// the camera again.
        /// </summary>
        [NonSerialized()]
        private SysOptions sysOptions;
        /// <summary>
        /// Filled by ExtractTVFormat and stamped onto every profile that GetAvaliableProfiles
        /// builds. It keeps its previous value when the camera reply has no videoformat key.
        /// </summary>
        [NonSerialized()]
        private TVSystem tvSystem = TVSystem.dual;
        /// <summary>
        /// Filled by ExtractAudioConfig during FillCamInfo; GetAudioConfig hands out clones, so
        /// callers cannot change it.
        /// </summary>
        [NonSerialized()]
        private BSAudioOptions audioOption = new BSAudioOptions();
        /// <summary>
        /// Serialized with the instance, and shared by reference with clones made by Clone.
        /// </summary>
        private BSProfile currentProfile;
        [NonSerialized()]
        public bool isRTSPUsed = true;
        /// <summary>
        /// Set when the stream reports StreamClosed and cleared after GetVideoStream succeeds.
        /// While it is set, Connect reports the Reconnecting status instead of Connecting.
        /// </summary>
        [NonSerialized()]
        private bool isReconnecting = false;
        [NonSerialized()]
        private int numberOfOutputs;
        /// <summary>
        /// True once the ptzCtrl getter has probed the camera, whether or not the probe found PTZ
        /// support. Disconnect resets it so the next connection probes again.
        /// </summary>
        [NonSerialized()]
        private bool isPTZRequired = false;
        /// <summary>
        /// Static, so every instance and every search shares one callback slot; a second
        /// SearchAllCam call replaces it for any search still running. Camera_CameraSearchCompleted
        /// clears it.
        /// </summary>
        [NonSerialized()]
        private static FindCam searchAllCam_CallbackFindCamera;
        /// <summary>
        /// Opaque value passed back unchanged with every found camera; cleared together with the
        /// callback.
        /// </summary>
        [NonSerialized()]
        private static object searchAllCam_Param;
        /// <summary>
        /// Baseline for the network and DDNS diffs, filled by GetNetworkConfig. SetNetworkConfig
        /// dereferences it, so GetNetworkConfig must have run first. The CamID getter fetches it
        /// when it is still null.
        /// </summary>
        [NonSerialized()]
        private NetworkOptions curNetworkOptions;
        /// <summary>
        /// Alarm listener. It is either long-lived, started by MotionDetectorConnect and stopped by
        /// MotionDetectorDisconnect, or created briefly by the configuration methods and dropped
        /// again when they finish.
        /// </summary>
        [NonSerialized()]
        private MotionDetectorListener motionDetector;
        /// <summary>
        /// Starts signalled and releases one waiter per Set, so it acts as a gate between
        /// MotionDetectorConnect and GetMotionDetectorConfigList. Every path that passes WaitOne
        /// must call Set exactly once, or the next caller blocks.
        /// </summary>
        [NonSerialized()]
        private AutoResetEvent isMotionDetectorFree = new AutoResetEvent(true);
		/// <summary>
		/// Records that the listener still has to be started. Connect sets it from the alarm
		/// subscriptions; MotionDetectorConnect clears it after starting the listener or when
		/// detection is not needed.
		/// </summary>
		[NonSerialized()]
		private bool needConnectMotionDetector = false;
        /// <summary>
        /// Connect sets this to true. SetMotionDetectorConfigList recomputes it as true when any
        /// configuration has IsDetectorOn set.
        /// </summary>
        [NonSerialized()]
        private bool isMotionDetectorEnabled = false;
        [NonSerialized()]
        private bool sensorAlarm;
        /// <summary>
        /// Serialized with the instance and exposed through IsRelationshipVerificationNeeded.
        /// </summary>
        private bool isRelationshipVerificationNeeded = true;
        [NonSerialized()]
        private ManualResetEvent timerStopEvent = new ManualResetEvent(false);

		#region IAMCamera Members
		public override string DeviceGroup
		{
            get { return Messages.Camera_GroupName; }
		}

		/// <summary>
		/// Fixed capability answers: motion detection, sensor input, pan, tilt, zoom, focus, brush
		/// and lamp are always reported as supported, and EPTZ never is.
		/// </summary>
		public override bool IsMotionDetectorSupport
		{
			get { return true; }
		}

        public override bool IsSensorSupport
		{
            get { return true; }
		}

		public override bool isPanSupported
		{
			get { return true; }
		}

		public override bool isTiltSupported
		{
			get { return true; }
		}

		public override bool isZoomSupported
		{
			get { return true; }
		}

		public override bool isFocusSupported
		{
			get { return true; }
		}

		public override bool isBrushSupported
		{
			get { return true; }
		}

		public override bool isLampSupported
		{
			get { return true; }
		}

		public override bool isEPTZSupported
		{
			get
			{
				return false;
			}
		}
        /// <summary>
        /// Constant 30-second interval, returned regardless of camera state.
        /// </summary>
        public override TimeSpan RebootInterval
        {
            get { return new TimeSpan(0, 0, 30); }
        }

        public override bool IsAudioEnabled
        {
            get { return isAudioEnabled; }
        }

        public override bool IsTalkEnabled
        {
            get { return isTalkEnabled; }
        }

        /// <summary>
        /// Truncates StreamInfo.RealVideoFps10 to int, so any fractional part is dropped.
        /// </summary>
        public override int FPS
        {
            get { return (int)curVideoOptions.StreamInfo.RealVideoFps10; }
        }

        /// <summary>
        /// True when the stream's resolution string equals the first entry of
        /// PossibleResolutionList. An empty list throws here instead of returning false.
        /// </summary>
        public override bool IsMaxResolution
        {
            get { return StreamInfo.Resolution.Representation == curVideoOptions.PossibleResolutionList[0]; }
        }

        public override CameraStream.StreamInfo StreamInfo
        {
            get { return curVideoOptions.StreamInfo; }
        }

        protected override StreamFormat VideoFormat
        {
            get { return curVideoOptions.VideoFormat; }
        }

        /// <summary>
        /// The setter keeps curVideoOptions.ConString pointing at the same connection string. Code
        /// that assigns _conString directly, as the discovery constructor does, skips that step.
        /// </summary>
        public override ConString conString
        {
            get { return _conString; }
            set
            {
                _conString = value;
                if (curVideoOptions != null)
                    curVideoOptions.ConString = _conString;
            }
        }

        public bool IsRelationshipVerificationNeeded
        {
            get { return isRelationshipVerificationNeeded; }
            set { isRelationshipVerificationNeeded = value; }
        }

        /// <summary>
        /// Lazy read: a zero count triggers a systeminfo request, and GetChannelNum stores the
        /// result back through this setter. If the camera omits the key or reports zero, every read
        /// sends the request again.
        /// </summary>
        public override uint ChannelNum
        {
            get
            {
                if (channelNum == 0)
                    GetChannelNum();
                return channelNum;
            }
            set { channelNum = value; }
        }

        /// <summary>
        /// The getter always replaces _CamID with the MAC address from NetworkSettings, fetching
        /// the network configuration first if it was never read. A value given to the setter
        /// therefore lasts only until the next read.
        /// </summary>
        public override object CamID
        {
            get
            {
                if (curNetworkOptions == null)
                    GetNetworkConfig();
                _CamID = NetworkSettings.MACAddress;
                return _CamID;
            }
            set { _CamID = value; }
        }

        public override byte[] MacAddress
        {
            get { return _macAddress; }
            set { _macAddress = value; }
        }

        /// <summary>
        /// A new scale object is built on each read. GetMotionDetectorConfigList applies Scale to
        /// sensitivities coming from the camera, and SetMotionDetectorConfigList applies Rescale
        /// before sending them back.
        /// </summary>
        public ScaleValue SensivityScale
        {
            get
            {
                return new ScaleValue(5, 100);
            }
        }
		#endregion

		#region --- Constructors -------------------
        /// <summary>
        /// Both other constructors chain here. A null or empty model keeps the model inherited from
        /// the base, while the camera type and network series are always set.
        /// </summary>
        public Camera(string camModel = null)
            : base()
		{
            this._type = CamType.Peldatro_BS;
            NetworkSettings.CameraSeries = CamType.Peldatro_BS;
            if(!String.IsNullOrEmpty(camModel))
            {
                this._camModel = camModel;
                this.NetworkSettings.CameraModel = camModel;
            }
		}

		/// <summary>
		/// Builds an instance from a discovery result for one channel. The MAC text is stripped of
		/// colons and parsed as hex into bytes, which also become the camera ID. _conString is
		/// assigned directly, so curVideoOptions does not receive this connection string. The model
		/// field gets a fixed value, while NetworkSettings records the model name the device
		/// reported.
		/// </summary>
		public Camera(DeviceInfo camInfo, uint channel)
			: this()
		{
			this._conString = new ConString();
            this._conString.ip = camInfo.IPAddress;
            this._conString.port = (ushort)camInfo.Port;
            this._conString.channel = channel;
            this.channelNum = (uint)camInfo.ChannelCount;
            this._macAddress = ToolsClass.HexRepresentation2Byte(camInfo.MACAddress.Replace(":",""));
			this._CamID = _macAddress;
			this._camModel = "BS1114";
            this.DeviceName = camInfo.DeviceName;
            this.NetworkSettings.CameraModel = camInfo.ModelName;
            this.NetworkSettings.Mask = camInfo.Netmask;
            this.NetworkSettings.conString.ip = camInfo.IPAddress;
            this.NetworkSettings.conString.port = Convert.ToUInt16(camInfo.Port);
            this.NetworkSettings.MACAddress = this._macAddress;
            this.NetworkSettings.DNS = camInfo.DNSAddress;
            this.NetworkSettings.Gateway = camInfo.Gateway;
            this.NetworkSettings.CameraName = camInfo.DeviceName;
        }

        /// <summary>
        /// Restores an instance from a stored connection and its network settings. conString goes
        /// through the property setter so curVideoOptions shares it, and the MAC address from the
        /// settings becomes the camera ID.
        /// </summary>
        public Camera(ConString conString, uint channelNum, Peldatro.Camera.CameraNetworkSettings networkSettings)
			: this()
		{
            this.conString = conString;
            this.channelNum = channelNum;
			this._macAddress = networkSettings.MACAddress;
			this._CamID = _macAddress;
            this._camModel = networkSettings.CameraModel;
            this.DeviceName = networkSettings.CameraName;
            this.NetworkSettings = networkSettings;
		}
		#endregion



		#region - Get security level for current settings
		/// <summary>
		/// Reads the camera's user table through pwdgrp_cgi and stores the result in securityLevel
		/// as well as returning it. The first reply key that starts with the login is split on ':';
		/// a third field of "0" gives ADMIN and anything else OPERATOR. For example "operator:x:1"
		/// gives OPERATOR, and no matching key leaves VIEWER.
		/// </summary>
		public override UserSecurityLevelType GetUserSecurityLevel()
		{
            // Without an address no request is possible; VIEWER is returned and the securityLevel
            // field is left as it was.
            if (_conString.ip == null) return UserSecurityLevelType.VIEWER;
            HttpWebRequest request = null;
            try
			{
                // Reset before the request, so a successful reply that lists no matching user ends
                // at VIEWER.
                securityLevel = UserSecurityLevelType.VIEWER;
				String sRequest = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
                    this.IpAddPort, "pwdgrp_cgi", "get", _conString.login, _conString.password);
                request = HttpSource.GetWebRequest(sRequest, this._conString, true, true);
                CameraResponse response = new CameraResponse(request);
                if (response.ResponseCode == HttpStatusCode.OK)
				{
                    foreach (String bodyLine in response.BodyLines.Keys)
					{
                        // Checking the length first keeps Substring from throwing on keys shorter
                        // than the login.
                        if (this._conString.login.Length <= bodyLine.Length
                            && bodyLine.Substring(0, this._conString.login.Length)
                            == this._conString.login)
						{
                            string[] data = bodyLine.Split(new char[] { ':' });
                            securityLevel = (data.Length > 2 && data[2] == "0") ?
                                UserSecurityLevelType.ADMIN : UserSecurityLevelType.OPERATOR;
							break;
						}
					}
				}
                return securityLevel;
			}
            catch (ThreadAbortException tae)
            {
                throw tae;
            }
			catch (Exception exc)
			{
                // An authentication error reported by the camera becomes CameraAuthException.
                // Every other failure becomes a CameraParamsReceptionException tagged
                // "SecurityLevel", which Connect later inspects to tell bad credentials from other
                // errors.
                if (exc is CameraErrorResponseException && exc.Message.Contains("Authentication Error: " +
                    "Access denied, authentication error"))
                {
                    throw new CameraAuthException(this._conString, exc);
                }
                else
                {
                    throw new CameraParamsReceptionException(this._conString, "SecurityLevel", exc);
                }
			}
            finally
            {
                // Aborting in finally releases the underlying connection whether the reply was
                // parsed, rejected or failed.
                if (request != null)
				{
                    request.Abort();
				}
            }

		}
		#endregion

		#region --- Common tasks
		/// <summary>
		/// Returns fixed factory-style address, port and credentials for new entries; nothing is
		/// read from a device.
		/// </summary>
		public override IAMDefaultConnectOptions GetDefaultConnectOptions()
		{
            ConString defConString = new ConString();
			defConString.ip = "192.168.1.100"; defConString.port = 80;
			defConString.login = "admin"; defConString.password = "admin";
			IAMDefaultConnectOptions Options = new DefaultConnectOptions();
			Options.DefaultConString = defConString;
			return Options;
		}

        /// <summary>
        /// While another connect is pending it only records the request, and while already
        /// connected it returns CONNECTED. Otherwise it reads camera info, checks the channel
        /// index, applies stored OSD and transport settings, marks the camera connected, starts the
        /// alarm listener and calls the base connect. Reception errors become connection exceptions
        /// after the status is set to ConnectingError.
        /// </summary>
        public override HHERR_CODE Connect(ConString connectingParams)
		{
            // A connect already in progress is not restarted; _needConnectFl records that another
            // attempt was asked for.
            if (_status == ConStatus.ReadyToConnect)
			{
                _needConnectFl = true;
                return HHERR_CODE.NOT_CONNECTED_BECAUSE_CONNECTING;
			}
            if (_status == ConStatus.Connected)
                return HHERR_CODE.CONNECTED;

            // A missing address is published as an error and the status is left unchanged.
            if (connectingParams.ip == null)
			{
                ExceptionManager.Publish(new CameraParamsReceptionException(this._conString, "ip addres", ""));
                return VideoSource.HHERR_CODE.CONNECTION_ERROR;
			}

            this.conString = connectingParams;

            // isReconnecting is set by the stream-closed handler, so automatic recovery shows up
            // as Reconnecting instead of Connecting.
            this.status = isReconnecting ? ConStatus.Reconnecting : ConStatus.Connecting;
            // Both flags are cleared so that the camera-info and network reads below fill
            // NetworkSettings again.
            NetworkSettings.infoFilled = NetworkSettings.networkFilled = false;

            //Some anti-magic thing, but I will enable it as some cameras still can not love multiple simultaneous connections
            Thread.Sleep(500 * (int)conString.channel);
            // Before this call the thread waits 500 ms per channel index, so channel 3 starts its
            // requests 1.5 s after channel 0. An exception from this call leaves Connect before
            // the try block, with the status still Connecting or Reconnecting.
            FillCamInfo();

            // The ChannelNum getter may query the camera again if the stored count is zero. A
            // channel index above the count fails the connect with ConnectingError.
            if (conString.channel > this.ChannelNum)
            {
                this.status = ConStatus.ConnectingError;
                return HHERR_CODE.CHANNEL_INDEX_OUT_OF_RANGE;
            }

            try
			{
                //след. метод нужно вусех вызывать при изменении типа потока,
                //  если он не первый, т.к. новый плеер griund создался не будет, хоть и поток сменится
                if (lastStreamType != StreamFormat.FORMAT_UNKNOWN && lastStreamType != this.curVideoOptions.VideoFormat)
                {
                    this.OnPlayerTypeChanged(this);
                }
                // Recorded after the comparison so that the next Connect can detect a format
                // change made in between, for example by SetVideoConfig or a profile switch.
                this.lastStreamType = curVideoOptions.VideoFormat;

                // The listener is wanted only when someone has subscribed to motion or input
                // alarms; MotionDetectorConnect clears the flag once it has started the listener.
                needConnectMotionDetector = motionDetectorAlarm != null || inputAlarm != null;

                // Stored settings hold the OSD switches as bytes; Convert.ToBoolean maps 0 to
                // false and any other value to true. The title text and the transport protocol are
                // restored alongside them.
                if (cameraTypeSpecificParameters != null)
				{
                    curTextOverlay.IsVisibleDate = Convert.ToBoolean(cameraTypeSpecificParameters.DateOSD);
                    curTextOverlay.IsVisibleTime = Convert.ToBoolean(cameraTypeSpecificParameters.TimeOSD);
                    curTextOverlay.IsVisibleWeek = Convert.ToBoolean(cameraTypeSpecificParameters.WeekOSD);
                    curTextOverlay.IsVisibleTitle = Convert.ToBoolean(cameraTypeSpecificParameters.TitleOSD);
                    curTextOverlay.IsVisibleBitrate = Convert.ToBoolean(cameraTypeSpecificParameters.BitrateOSD);
                    curTextOverlay.Title = cameraTypeSpecificParameters.Title;
                    curVideoOptions.TransportProtocolType = cameraTypeSpecificParameters.transportProtocolType;
				}
                // The status must be Connected before MotionDetectorConnect runs, because that
                // method starts the listener only in that state and otherwise just marks it as
                // pending.
                this.status = ConStatus.Connected;
                this.isMotionDetectorEnabled = true;
                // The flag is set to true on the line above, so this test is false and
                // MotionDetectorConnect runs on every successful pass.
                if (!this.isMotionDetectorEnabled && IsSensorSupport == false)
					needConnectMotionDetector = false;
				else
                    MotionDetectorConnect();
                base.Connect(connectingParams);
			}
            catch (ThreadAbortException)
			{}
            catch (CameraParamsReceptionException exc)
			{
                Note.CameraStatusChangeNote = exc.Message;

                this.status = ConStatus.ConnectingError;
                // A reception failure whose own message names SecurityLevel and whose inner
                // message mentions Auth means the credentials were rejected. It becomes
                // CameraConnectParamsInvalidException; every other reception failure becomes a
                // general connection exception.
                if (exc.Message.Contains("SecurityLevel") && exc.InnerException.Message.Contains("Auth"))
                {
                    throw new CameraConnectParamsInvalidException(conString, exc);
                }
                else
                {
                    throw new CameraConnectionException(connectingParams.ip, connectingParams.login, exc); 
                }
			}
			catch (Exception exc)
			{
                Note.CameraStatusChangeNote = exc.Message;

                this.status = ConStatus.ConnectingError;
				throw new CameraConnectionException(connectingParams.ip, connectingParams.login, exc);
			}
            // Reached on success and after a swallowed thread abort. It clears the pending reboot
            // flag and then signals awaitReconnectEvent to wake any code waiting for the camera to
            // return.
            this.NeedReboot = false;
            //-------------
            awaitReconnectEvent.Set();
            //-------------
            return HHERR_CODE.OPERATION_COMPLETED;
		}

        /// <summary>
        /// Reads systeminfo_cgi once to set both the channel count and the firmware version.
        /// Convert.ToByte rejects counts above 255, and that error is wrapped in a
        /// CameraParamsReceptionException tagged "Systeminfo".
        /// </summary>
        private void GetChannelNum()
        {
            try
            {
                String sRequest = String.Format("http://{0}/cgi-bin/{1}?&user={2}&pwd={3}",
                    this.IpAddPort, "systeminfo_cgi",
                    _conString.login, _conString.password);
                HttpWebRequest request = HttpSource.GetWebRequest(sRequest, this._conString, true, true);
                CameraResponse response = new CameraResponse(request);
                string key = "channelnum";
                if (response.BodyLines.Contains(key))
                    ChannelNum = Convert.ToByte(response.BodyLines[key].ToString());
                if (response.BodyLines.Contains("softwareversion"))
                    FirmwareVersion = new Peldatro.Camera.FirmwareVersion(response.BodyLines["softwareversion"].ToString());
            }
            catch (ThreadAbortException tae)
            {
                throw tae;
            }
            catch (Exception exc)
            {
                throw new CameraParamsReceptionException(this._conString, "Systeminfo", exc);
            }
        }

        /// <summary>
        /// Waits up to 10 s for the stream lock but goes on even without it, and releases the lock
        /// only if it was taken. The state-change handler is removed before the teardown so the
        /// closing notification cannot start the reconnect thread. Errors are published instead of
        /// thrown.
        /// </summary>
        public override void CloseVideoStream()
        {
            bool lockWasTaken = Monitor.TryEnter(videoStreamLockObject, 10000);

            try
			{
                base.CloseVideoStream();
                if (cameraSource != null)
                    cameraSource.CameraStreamStateChanged -= new CameraStreamStateChangedHandler(cameraSource_CameraStreamStateChanged);
                CameraSourceDisconnect();
			}
            catch (ThreadAbortException)
			{}
			catch (Exception exc)
			{
                ExceptionManager.Publish(new CamDisconnectException(this._conString, exc));
			}
            finally
            {
                if (lockWasTaken)
                {
                    Monitor.Exit(videoStreamLockObject);
                }
            }
        }

        /// <summary>
        /// Each teardown step has its own try block, so a failing step is published and the later
        /// steps still run. The order is base disconnect and PTZ reset, then audio, the stream
        /// source and the alarm listener, and finally the NotConnected status.
        /// </summary>
        public override HHERR_CODE Disconnect()
		{
            try
            {
                base.Disconnect();

                // Clearing the probe flag and the controller makes the next ptzCtrl read ask the
                // camera again.
                this.isPTZRequired = false;
                _ptzCtrl = null;
            }
            catch (ThreadAbortException)
			{}
			catch (Exception exc)
			{
                ExceptionManager.Publish(new CamDisconnectException(this._conString, exc));
			}
			try
			{
                if (isTalkEnabled) StopOutAudio();
                if (isAudioEnabled) StopAudio();
            }
            catch (ThreadAbortException)
			{}
			catch (Exception exc)
			{
                ExceptionManager.Publish(new CamDisconnectException(this._conString, exc));
			}
			try
			{
                CameraSourceDisconnect();
			}
            catch (ThreadAbortException)
			{}
			catch (Exception exc)
			{
                ExceptionManager.Publish(new CamDisconnectException(this._conString, exc));
			}
			try
			{
                MotionDetectorDisconnect();
			}
            catch (ThreadAbortException)
			{}
			catch (Exception exc)
			{
                ExceptionManager.Publish(new CamDisconnectException(this._conString, exc));
			}
			try
			{
                this.status = ConStatus.NotConnected;
            }
            catch (ThreadAbortException)
			{}
			catch (Exception exc)
			{
                ExceptionManager.Publish(new CamDisconnectException(this._conString, exc));
			}
            return HHERR_CODE.OPERATION_COMPLETED;
		}

        /// <summary>
        /// Under the lock a second concurrent caller finds cameraSource already null and does
        /// nothing further. Handlers are removed before the stop signal so no frame or state event
        /// reaches this instance during teardown, and the source is disposed 250 ms after being
        /// told to stop. sysOptions is cleared even when no source exists.
        /// </summary>
        private void CameraSourceDisconnect()
        {
            lock (this.cameraSourceDiscLockObj)
            {
                this.sysOptions = null;
                if (cameraSource != null)
                {
                    cameraSource.CameraStreamStateChanged -= new CameraStreamStateChangedHandler(cameraSource_CameraStreamStateChanged);
                    cameraSource.NewFrame -= new CameraEventHandler(NewFrameReceived);
                    cameraSource.SignalToStop();
                    Thread.Sleep(250);
                    cameraSource.Dispose();
                    cameraSource = null;
                    VideoStreamState = StreamState.StreamClosed;
                }
            }
        }
		#endregion

		#region --- Get/Set Parameters
		/// <summary>
		/// Holds the stream lock for up to 10 s, or proceeds without it after that. If a source
		/// already exists it returns at once. Otherwise it opens an RTSP source, adopts the format,
		/// resolution, audio format, frame rate and audio bitrate the source detected, publishes
		/// the settings, attaches handlers and starts streaming. On failure the source is disposed
		/// and the status becomes StreamingError.
		/// </summary>
		public override HHERR_CODE GetVideoStream()
		{
			HHERR_CODE err = HHERR_CODE.OPERATION_COMPLETED;

            bool lockWasTaken = Monitor.TryEnter(videoStreamLockObject, 10000);

            try
            {
                if (cameraSource != null)
                    return err;

                // An unset transport falls back to the default for this options type before the
                // source is created.
                if (this.curVideoOptions.TransportProtocolType == NET_PROTOCOL_TYPE.PROTOCOL_UNKNOWN)
                {
                    this.curVideoOptions.TransportProtocolType = this.curVideoOptions.DefaultTransportProtocolType;
                }

                // The stream name joins channel and profile key, so channel 0 with profile key "1"
                // opens "av0_1".
                cameraSource = new RTSPSource("av" + this._conString.channel + "_" + this._conString.ProfileKey, this._conString,
                    curVideoOptions.StreamInfo);

                //Quality adjustments for correctness
                if (cameraSource.StreamInfo.VideoFormat != StreamFormat.FORMAT_UNKNOWN)
                {
                    this.curVideoOptions.VideoFormat = cameraSource.StreamInfo.VideoFormat;
                }

                if (this.curVideoOptions.VideoFormat == StreamFormat.FORMAT_UNKNOWN)
                {
                    throw new UnknownStreamVideoFormatException(_conString);
                }
                // The detected resolution is cloned so curVideoOptions does not share its object
                // with the source.
                if (cameraSource.StreamInfo.Resolution != null && cameraSource.StreamInfo.Resolution != curVideoOptions.Resolution)
                {
                    curVideoOptions.Resolution = (VideoResolution)cameraSource.StreamInfo.Resolution.Clone();
                }
                if (cameraSource.StreamInfo.AudioFormat != StreamFormat.FORMAT_UNKNOWN)
                {
                    curVideoOptions.AudioFormat = cameraSource.StreamInfo.AudioFormat;
                }
                // The source is created as an RTSPSource just above, so this branch runs on every
                // successful open. Zero frame rate or audio bitrate values are treated as not
                // detected and leave the stored values unchanged.
                if (cameraSource is RTSPSource)
                {
                    if (((RTSPSource)cameraSource).VideoFrameRate != 0)
                    {
                        curVideoOptions.StreamInfo.Fps = ((RTSPSource)cameraSource).VideoFrameRate;
                    }
                    if (((RTSPSource)cameraSource).AudioBitrate != 0)
                    {
                        curVideoOptions.StreamInfo.AudioBitrate = (uint)((RTSPSource)cameraSource).AudioBitrate;
                    }
                    curVideoOptions.Port = curVideoOptions.RtspPort;
                    curVideoOptions.RtspEnabled = true;
                }
                // Listeners get the negotiated settings before the first frame arrives.
                SendCameraSettingsChanged(curVideoOptions);

                // Handlers are attached before Start so the first frames and an early close are
                // not missed.
                cameraSource.NewFrame += new CameraEventHandler(NewFrameReceived);
                cameraSource.CameraStreamStateChanged += new CameraStreamStateChangedHandler(cameraSource_CameraStreamStateChanged);
				curVideoOptions.StreamInfo.InitTimer();
				cameraSource.Start();

                // A successful open ends any reconnect cycle, so a later drop is again reported as
                // a fresh connection loss.
                VideoStreamState = StreamState.Streaming;
                isReconnecting = false;
                this.status = ConStatus.Connected;
            }
            catch (ThreadAbortException)
            {
                throw;
            }
			catch (Exception exc)
			{
                // A half-built source is disposed and set to null, so the next call starts from
                // scratch instead of returning early.
                this.status = ConStatus.StreamingError;
                if (cameraSource != null)
                {
                    cameraSource.Dispose();
                    cameraSource = null;
                }
                throw new CameraStreamReceivingException(this.conString, exc);
			}
            finally
            {
                if (lockWasTaken)
                {
                    Monitor.Exit(videoStreamLockObject);
                }
            }

			return err;
		}

        #region - Sending new video parameters
        /// <summary>
        /// The first value must be a BSSeriesVideoOptions, or the cast throws; further values are
        /// ignored. The options are turned into six name/value descriptions (resolution, frame
        /// rate, format, transport, firmware and model) and raised through OnCameraSettingsChanged.
        /// </summary>
        protected override void SendCameraSettingsChanged(params object[] values)
        {
            if (values == null || values.Length == 0)
                return;

            List<SettingsItemDescription> settingValues = new List<SettingsItemDescription>();
            SettingsItemDescription newValue = null;

            BSSeriesVideoOptions opt = (BSSeriesVideoOptions)values[0];

            newValue = new SettingsItemDescription("Video.", "Resolution", SettingsItemTypes.Enumerated);
            newValue.defstrval = opt.ResolutionRepresentation.ToString();
            settingValues.Add(newValue);

            newValue = new SettingsItemDescription("Video.", "FrameRate", SettingsItemTypes.Enumerated);
            newValue.defstrval = opt.FrameRate.ToString();
            settingValues.Add(newValue);

            newValue = new SettingsItemDescription("Video.", "VideoFormat", SettingsItemTypes.Enumerated);
            newValue.defstrval = opt.VideoFormat.ToString();
            settingValues.Add(newValue);

            newValue = new SettingsItemDescription("Video.", "Transport", SettingsItemTypes.Enumerated);
            // Shows "RTSP" or "HTTP" followed by the transport enum name in parentheses, with any
            // "NET_PROTOCOL_" text removed from that name.
            newValue.defstrval = (opt.RtspEnabled ? "RTSP" : "HTTP") + " (" + opt.TransportProtocolType.ToString().Replace("NET_PROTOCOL_","") + ")";
            settingValues.Add(newValue);

            newValue = new SettingsItemDescription("System.", "FIRMWARE", SettingsItemTypes.Enumerated);
            newValue.defstrval = opt.FwVersion;
            settingValues.Add(newValue);

            newValue = new SettingsItemDescription("System.", "CAMMODEL", SettingsItemTypes.Enumerated);
            newValue.defstrval = this.CamModel;
            settingValues.Add(newValue);

            this.OnCameraSettingsChanged(this, settingValues);
        }
        #endregion

        /// <summary>
        /// Called on the source's thread for every frame. Audio frames are dropped unless listening
        /// or talk is on, and everything else goes to the frame event. While picture capture is on,
        /// video frames are copied into pictureBuffer. Errors are rethrown to the source as
        /// FrameReceivingException.
        /// </summary>
        public void NewFrameReceived(object sender, StreamFrame frame)
        {
            if (frame.IsAudio)
            {
                if (!this.isAudioEnabled && !this.isTalkEnabled)
                    return;
            }

            try
            {
                // client code for handling new video frames
                this.OnFrameRecived(this, frame);

                if (isPictureCapturingOn && frame.IsVideo)
                {
                    lock (pictureBuffer)
                    {
                        // The buffer is emptied at each I-frame, so it always starts with the most
                        // recent I-frame followed by the frames that came after it.
                        if (frame.Type == FrameType.VideoIFrame && pictureBuffer.Count > 0)
                            pictureBuffer.Clear();
                        // Copies exactly frame.Length bytes into a new array, so the stored frame
                        // does not share frame.Content.
                        byte[] bytes = new byte[frame.Length];
                        Array.Copy(frame.Content, bytes, frame.Length);
                        pictureBuffer.Add(bytes);
                    }
                }
            }
            catch (ThreadAbortException)
            {}
            catch (Exception exc)
            {
                throw new FrameReceivingException(_conString, exc);
            }
        }
        #endregion


        #region - IPTVMediaSampleGrabberCB Members (Setting picture parameters)
        /// <summary>
        /// Requires ADMIN. The dialog opens 100 px right of and 80 px below the parent control's
        /// location. Errors while showing it, including a handle that resolves to no control, are
        /// published instead of thrown.
        /// </summary>
        public override void ConfigureImage(IntPtr parent)
        {
            if (securityLevel < UserSecurityLevelType.ADMIN)
                throw new PermissionRestrictionException(this._conString, securityLevel);
            {
                ImageSettingsForm_BS inst_ImageSettingsForm_BS = new ImageSettingsForm_BS(this);
                inst_ImageSettingsForm_BS.StartPosition = FormStartPosition.Manual;

                Control ctrl = Control.FromHandle(parent);
                try
                {
                    inst_ImageSettingsForm_BS.Location = new Point(ctrl.Location.X + 100, ctrl.Location.Y + 80);
                    inst_ImageSettingsForm_BS.ShowDialog(ctrl);
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
            }
        }

        /// <summary>
        /// Re-reads the camera and keeps a clone for RollBackImageOptions. It returns the live
        /// ImageOptions object, not a copy, so changes a caller makes to it alter the cache
        /// directly.
        /// </summary>
        public override IAMImageOptions GetImageOptions()
        {
            this.ExtractImageOptions();
            if (curVideoOptions != null && curVideoOptions.ImageOptions != null)
                previousImageOptions = (BSImageOptions)curVideoOptions.ImageOptions.Clone();

            return curVideoOptions.ImageOptions;
        }

        /// <summary>
        /// Rebuilds ImageOptions from videoparameter_cgi for the current channel. Keys missing from
        /// the reply keep the defaults of the new object, brightness is read from the "lightness"
        /// key, and values outside 0..255 make Convert.ToByte throw, which is wrapped as a
        /// VideoParams reception error. MaxSharpness is always set to 15.
        /// </summary>
        private void ExtractImageOptions()
        {
            try
            {
                string sRequest = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}",
                    this.IpAddPort, "videoparameter_cgi", "get",
                    _conString.login, _conString.password, _conString.channel);
                HttpWebRequest request = HttpSource.GetWebRequest(sRequest, this._conString, true, true);
                CameraResponse response = new CameraResponse(request);
                curVideoOptions.ImageOptions = new BSImageOptions();
                string key = "lightness";
                if (response.BodyLines.Contains(key))
                    curVideoOptions.ImageOptions.Brightness = Convert.ToByte(response.BodyLines[key].ToString());
                key = "contrast";
                if (response.BodyLines.Contains(key))
                    curVideoOptions.ImageOptions.Contrast = Convert.ToByte(response.BodyLines[key].ToString());
                key = "saturation";
                if (response.BodyLines.Contains(key))
                    curVideoOptions.ImageOptions.Saturation = Convert.ToByte(response.BodyLines[key].ToString());
                key = "sharpness";
                if (response.BodyLines.Contains(key))
                    curVideoOptions.ImageOptions.Sharpness = Convert.ToByte(response.BodyLines[key].ToString());
                key = "hue";
                if (response.BodyLines.Contains(key))
                    curVideoOptions.ImageOptions.Hue = Convert.ToByte(response.BodyLines[key].ToString());
                curVideoOptions.ImageOptions.MaxSharpness = 15;
            }
            catch (ThreadAbortException tae)
            {
                throw tae;
            }
            catch (Exception exc)
            {
                throw new CameraParamsReceptionException(this._conString, "VideoParams", exc);
            }
        }

        public override HHERR_CODE SetImageOptions(IAMImageOptions opt)
        {
            return this.SendImageOptions2Camera(opt);
        }

        /// <summary>
        /// The values are already on the camera after SetImageOptions, so saving only drops the
        /// rollback snapshot.
        /// </summary>
        public override HHERR_CODE SaveImageOptions()
        {
            this.previousImageOptions = null;
            return HHERR_CODE.OPERATION_COMPLETED;
        }

        /// <summary>
        /// Sends the snapshot once and then clears it, so a second rollback, or one after a save,
        /// does nothing and reports success.
        /// </summary>
        public override HHERR_CODE RollBackImageOptions()
        {
            HHERR_CODE err = HHERR_CODE.OPERATION_COMPLETED;
            if (this.previousImageOptions != null)
            {
                err = this.SendImageOptions2Camera(this.previousImageOptions);
                this.previousImageOptions = null;
            }
            return err;
        }

        /// <summary>
        /// The options must be a BSImageOptions. All five values are always sent, so the length
        /// check never skips the request; for example brightness 75 and contrast 128 produce
        /// "&amp;Lightness=75&amp;Contrast=128" followed by the other three. The reply must contain
        /// "OK", and only then is the cached ImageOptions updated.
        /// </summary>
        private HHERR_CODE SendImageOptions2Camera(IAMImageOptions options)
        {
            try
            {
                BSImageOptions curOptions = curVideoOptions != null &&
                    curVideoOptions.ImageOptions != null ? curVideoOptions.ImageOptions : null;
                BSImageOptions newOptions = (BSImageOptions)options;
                String sRequest = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}",
                    this.IpAddPort, "videoparameter_cgi", "set",
                    _conString.login, _conString.password, _conString.channel);
                string sRequestParams = string.Empty;
                sRequestParams += string.Format("&Lightness={0}", newOptions.Brightness);
                sRequestParams += string.Format("&Contrast={0}", newOptions.Contrast);
                sRequestParams += string.Format("&Saturation={0}", newOptions.Saturation);
                sRequestParams += string.Format("&Sharpness={0}", newOptions.Sharpness);
                sRequestParams += string.Format("&Hue={0}", newOptions.Hue);

                if (sRequestParams.Length > 0)
                {
                    String cameraResponse = HttpSource.SendRequestOverSocket(sRequest + sRequestParams,
                        conString, true);
                    if (!cameraResponse.Contains("OK"))
                        throw new CameraParamsSetException(this.conString,
                            "Saving fail:" + cameraResponse);
                    if (curOptions != null)
                    {
                        curOptions.Brightness = newOptions.Brightness;
                        curOptions.Contrast = newOptions.Contrast;
                        curOptions.Saturation = newOptions.Saturation;
                        curOptions.Sharpness = newOptions.Sharpness;
                        curOptions.Hue = newOptions.Hue;
                    }
                }
            }
            catch (ThreadAbortException tae) { throw tae; }
            catch (Exception exc) { throw new CameraParamsSetException(this.conString, "image settings", exc); }
            return HHERR_CODE.OPERATION_COMPLETED;
        }
		#endregion

		#region --- NetWork
        /// <summary>
        /// Builds a new options object from two requests, network_cgi and ddns_cgi, mirroring the
        /// values into NetworkSettings as it goes. networkFilled is set only when both requests are
        /// parsed. A thread abort is swallowed and returns whatever was filled so far. The result
        /// is a clone, so caller edits do not move the baseline that the setters diff against.
        /// </summary>
        public override IAMNetworkOptions GetNetworkConfig()
        {
            curNetworkOptions = new VideoSource.NetworkOptions();
            curNetworkOptions.IP = this.conString.ip;
            this.NetworkSettings.conString.ip = this.conString.ip;
            this.NetworkSettings.conString.port = this.conString.port;
            HttpWebRequest request = null;
            try
            {
                String sRequest = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
                    this.IpAddPort, "network_cgi", "get",
                    this._conString.login, this._conString.password);

                request = HttpSource.GetWebRequest(sRequest, this._conString, true, true);
                CameraResponse response = new CameraResponse(request);
                string key = "subnetmask";
                if (response.BodyLines.ContainsKey(key))
                {
                    curNetworkOptions.Subnet = (string)response.BodyLines[key];
                    this.NetworkSettings.Mask = this.curNetworkOptions.Subnet;
                }

                key = "defaultrouter";
                if (response.BodyLines.ContainsKey(key))
                {
                    curNetworkOptions.Gateway = (string)response.BodyLines[key];
                    this.NetworkSettings.Gateway = this.curNetworkOptions.Gateway;
                }

                key = "dnsserver1";
                if (response.BodyLines.ContainsKey(key))
                {
                    curNetworkOptions.DNS = (string)response.BodyLines[key];
                    this.NetworkSettings.DNS = this.curNetworkOptions.DNS;
                }
                key = "dnsserver2";
                if (response.BodyLines.ContainsKey(key))
                {
                    curNetworkOptions.DNS2 = (string)response.BodyLines[key];
                }
                key = "webport";
                if (response.BodyLines.ContainsKey(key))
                {
                    // The web port is stored as the NetworkSettings port of the connection. Values
                    // above 65535 make Convert.ToUInt16 throw, which surfaces as a NetworkParams
                    // reception error.
                    curNetworkOptions.WebPort = Convert.ToInt32(response.BodyLines[key]);
                    this.NetworkSettings.WebPort = Convert.ToUInt16(curNetworkOptions.WebPort);
                    this.NetworkSettings.conString.port = Convert.ToUInt16(curNetworkOptions.WebPort);
                }
                key = "dataport";
                if (response.BodyLines.ContainsKey(key))
                {
                    curNetworkOptions.DataPort = Convert.ToInt32(response.BodyLines[key]);
                    this.NetworkSettings.Port = Convert.ToUInt16(curNetworkOptions.DataPort);
                }
                key = "bootproto";
                if (response.BodyLines.ContainsKey(key))
                {
                    // Any boot protocol other than "dhcp" is read as a static address.
                    if ((string)response.BodyLines[key] == "dhcp")
                        curNetworkOptions.DHCPOn = true;
                    else
                        curNetworkOptions.DHCPOn = false;
                }
                key = "macaddress";
                if (response.BodyLines.ContainsKey(key))
                {
                    this.NetworkSettings.MACAddress = ToolsClass.StringToMacAddress(response.BodyLines[key].ToString());
                    _macAddress = NetworkSettings.MACAddress;
                }
                // When no usable MAC was read, every reply key is tried as MAC text and the first
                // one that parses is taken; parse failures on other keys are ignored.
                if (_macAddress == null || ToolsClass.MacAddressToString(_macAddress, "") == "000000000000")
                {
                    foreach (String sKey in response.BodyLines.Keys)
                    {
                        try
                        {
                            byte[] _ip = ToolsClass.StringToMacAddress(sKey);
                            if (_ip != null)
                            {
                                this.NetworkSettings.MACAddress = _ip; _macAddress = _ip;
                                break;
                            }
                        }
                        catch (Exception) { }
                    }
                }

                sRequest = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
                    this.IpAddPort, "ddns_cgi", "get",
                    this._conString.login, this._conString.password);

                request = HttpSource.GetWebRequest(sRequest, this._conString, true, true);
                response = new CameraResponse(request);
                key = "ddnsswitch";
                if (response.BodyLines.ContainsKey(key))
                {
                    // Only the exact value "open" counts as enabled; any other value switches DDNS
                    // off.
                    if (response.BodyLines[key].ToString() == "open")
                    {
                        curNetworkOptions.DDNSOn = true;
                    }
                    else
                        curNetworkOptions.DDNSOn = false;

                }
                key = "domain";
                if (response.BodyLines.ContainsKey(key))
                {
                    curNetworkOptions.DDNSDomainName = response.BodyLines[key].ToString();
                }
                key = "ddnsname";
                if (response.BodyLines.ContainsKey(key))
                {
                    curNetworkOptions.DDNSRegname = response.BodyLines[key].ToString();
                }
                key = "ddnspass";
                if (response.BodyLines.ContainsKey(key))
                {
                    curNetworkOptions.DDNSPass = response.BodyLines[key].ToString();
                }
                key = "provider";
                if (response.BodyLines.ContainsKey(key))
                {
                    curNetworkOptions.DDNSProvider = response.BodyLines[key].ToString();
                }
                key = "serverport";
                if (response.BodyLines.ContainsKey(key))
                {
                    curNetworkOptions.DDNSServerPort = Convert.ToInt32(response.BodyLines[key].ToString());
                }

                this.NetworkSettings.networkFilled = true;
            }
            catch (ThreadAbortException)
			{}
            catch (Exception exc)
			{
                throw new CameraParamsReceptionException(this._conString, "NetworkParams", exc);
			}
            finally
            {
                if (request != null)
				{
                    request.Abort();
				}
            }

            return (NetworkOptions)this.curNetworkOptions.Clone();
        }

        /// <summary>
        /// Sends the changed network fields, then the changed DDNS fields, and finally makes the
        /// new options the baseline. It depends on curNetworkOptions from an earlier
        /// GetNetworkConfig; without it the diff throws and the error is wrapped as a NetworkParams
        /// set error.
        /// </summary>
        public override HHERR_CODE SetNetworkConfig(IAMNetworkOptions options)
        {
            NetworkOptions newNetWorkOptions = (NetworkOptions)options;
            VideoSource.HHERR_CODE err = VideoSource.HHERR_CODE.OPERATION_COMPLETED;

            this.SetNetworkParameters(newNetWorkOptions, ref err);
            this.SetDdnsParameters(newNetWorkOptions,ref err);

            // curNetworkOptions still holds the old values here, so this detects an address
            // change; the call then waits 5 s before returning.
            if (this.curNetworkOptions.IP != newNetWorkOptions.IP)
            {
                Thread.Sleep(5000);
            }

            curNetworkOptions = (NetworkOptions)newNetWorkOptions.Clone();
            return err;
        }

        /// <summary>
        /// Sends nothing when no field changed. After an "OK" reply the connection string takes the
        /// new IP and web port even if only other fields changed, so the new options must carry
        /// valid values for both. NetworkSettings is updated to match.
        /// </summary>
        private void SetNetworkParameters(NetworkOptions newNetWorkOptions, ref VideoSource.HHERR_CODE retCode)
        {
            try
            {
                string sRequest = string.Empty, cameraResponse;
                string sRequestParams = this.GetChangedNetworkSetting(newNetWorkOptions);
                if (sRequestParams.Length > 0)
                {
                    sRequest = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
                        this.IpAddPort, "network_cgi", "set",
                        this._conString.login, this._conString.password);
                    cameraResponse = HttpSource.SendRequestOverSocket(sRequest + sRequestParams,
                        this._conString, true);
                    if (!cameraResponse.Contains("OK"))
                        throw new CameraParamsSetException(this.conString,
                            "Saving fail:" + cameraResponse);

                    this.conString.ip = newNetWorkOptions.IP;
                    this.conString.port = (ushort)newNetWorkOptions.WebPort;

                    this.NetworkSettings.conString.ip = this.conString.ip;
                    this.NetworkSettings.conString.port = this.conString.port;
                    this.NetworkSettings.WebPort = this.conString.port;
                    this.NetworkSettings.Port = this.conString.port;
                    this.NetworkSettings.Mask = newNetWorkOptions.Subnet;
                    this.NetworkSettings.Gateway = newNetWorkOptions.Gateway;
                    this.NetworkSettings.DNS = newNetWorkOptions.DNS;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                throw new CameraParamsSetException(this.conString, "NetworkParams", exc);
            }
        }

        /// <summary>
        /// Same pattern for DDNS: an empty diff sends nothing, and a reply without "OK" raises
        /// CameraParamsSetException, which is wrapped again with the tag "DdnsParams".
        /// </summary>
        private void SetDdnsParameters(NetworkOptions newNetWorkOptions, ref VideoSource.HHERR_CODE retCode)
        {
            try
            {
                string sRequest = string.Empty, cameraResponse;
                string sRequestParams = this.GetChangedDDNSSetting(newNetWorkOptions);
                if (sRequestParams.Length > 0)
                {
                    sRequest = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
                        this.IpAddPort, "ddns_cgi", "set",
                        this._conString.login, this._conString.password);
                    cameraResponse = HttpSource.SendRequestOverSocket(sRequest + sRequestParams,
                        this._conString, true);
                    if (!cameraResponse.Contains("OK"))
                        throw new CameraParamsSetException(this.conString,
                            "Saving fail:" + cameraResponse);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                throw new CameraParamsSetException(this.conString, "DdnsParams", exc);
            }
        }

        /// <summary>
        /// Appends one "&amp;Name=value" pair for each field that differs from the baseline, in a
        /// fixed order. For example, changing only the gateway and switching DHCP on gives
        /// "&amp;DefaultRouter=&lt;gateway&gt;&amp;BootProto=dhcp", and turning DHCP off sends
        /// "none".
        /// </summary>
        private string GetChangedNetworkSetting(NetworkOptions newNetWorkOptions)
        {
            string result = string.Empty;
            string macro = "&IPAddress={0}";
            if (curNetworkOptions.IP != newNetWorkOptions.IP)
                result += string.Format(macro, newNetWorkOptions.IP);
            macro = "&Subnetmask={0}";
            if (curNetworkOptions.Subnet != newNetWorkOptions.Subnet)
                result += string.Format(macro, newNetWorkOptions.Subnet);
            macro = "&DefaultRouter={0}";
            if (curNetworkOptions.Gateway != newNetWorkOptions.Gateway)
                result += string.Format(macro, newNetWorkOptions.Gateway);
            macro = "&DNSServer1={0}";
            if (curNetworkOptions.DNS != newNetWorkOptions.DNS)
                result += string.Format(macro, newNetWorkOptions.DNS);
            macro = "&DNSServer2={0}";
            if (curNetworkOptions.DNS2 != newNetWorkOptions.DNS2)
                result += string.Format(macro, newNetWorkOptions.DNS2);
            macro = "&WebPort={0}";
            if (curNetworkOptions.WebPort != newNetWorkOptions.WebPort)
                result += string.Format(macro, newNetWorkOptions.WebPort);

            macro = "&DataPort={0}";
            if (curNetworkOptions.DataPort != newNetWorkOptions.DataPort)
                result += string.Format(macro, newNetWorkOptions.DataPort);
            macro = "&BootProto={0}";
            if (curNetworkOptions.DHCPOn != newNetWorkOptions.DHCPOn)
            {
                if (newNetWorkOptions.DHCPOn)
                    result += string.Format(macro, "dhcp");
                else
                    result += string.Format(macro, "none");
            }
            return result;
        }

        /// <summary>
        /// Same diffing for DDNS. The switch is sent as "open" or "close", and only the account
        /// name and password are URL-escaped, with null treated as an empty string; the domain,
        /// provider and port go out as they are.
        /// </summary>
        private string GetChangedDDNSSetting(NetworkOptions newNetWorkOptions)
        {
            string result = string.Empty;
            string macro = "&DDNSSwitch={0}";
            if (curNetworkOptions.DDNSOn != newNetWorkOptions.DDNSOn)
            {
                string paramValue = (newNetWorkOptions.DDNSOn) ? "open" : "close";
                result += string.Format(macro, paramValue);
            }
            macro = "&Domain={0}";
            if (curNetworkOptions.DDNSDomainName != newNetWorkOptions.DDNSDomainName)
                result += string.Format(macro, newNetWorkOptions.DDNSDomainName);
            macro = "&DdnsName={0}";
            if (curNetworkOptions.DDNSRegname != newNetWorkOptions.DDNSRegname)
                result += string.Format(macro, Uri.EscapeDataString(newNetWorkOptions.DDNSRegname ?? ""));
            macro = "&DdnsPass={0}";
            if (curNetworkOptions.DDNSPass != newNetWorkOptions.DDNSPass)
                result += string.Format(macro, Uri.EscapeDataString(newNetWorkOptions.DDNSPass ?? ""));
            macro = "&Provider={0}";
            if (curNetworkOptions.DDNSProvider != newNetWorkOptions.DDNSProvider)
                result += string.Format(macro, newNetWorkOptions.DDNSProvider);
            macro = "&ServerPort={0}";
            if (curNetworkOptions.DDNSServerPort != newNetWorkOptions.DDNSServerPort)
                result += string.Format(macro, newNetWorkOptions.DDNSServerPort);

            return result;
        }
        #endregion

        #region --- Users
        /// <summary>
        /// User management is not exposed: the list is always empty, and setting users changes
        /// nothing but reports success.
        /// </summary>
        public override List<IAMUserOptions> GetUserConfig()
		{
            return new List<IAMUserOptions>();
		}

        public override HHERR_CODE SetUserConfig(List<IAMUserOptions> opt)
		{
            return HHERR_CODE.OPERATION_COMPLETED;
		}
        #endregion

        #region --- Settings and date/time
        /// <summary>
        /// Refreshes the security level if it is VIEWER or lower and requires ADMIN. It answers
        /// from the cache while SysVer is non-empty; otherwise it reads systeminfo_cgi and copies
        /// the host name into NetworkSettings. A thread abort returns null.
        /// </summary>
        public override IAMSysOptions GetSysConfig()
        {
            HttpWebRequest request = null;
            try
			{
                if (securityLevel <= UserSecurityLevelType.VIEWER)
                    securityLevel = this.GetUserSecurityLevel();
                if (securityLevel < UserSecurityLevelType.ADMIN)
                    throw new PermissionRestrictionException(this._conString, securityLevel);

                if (sysOptions != null && sysOptions.SysVer != "")
                    return sysOptions;

                String sRequest = String.Format("http://{0}/cgi-bin/{1}?&user={2}&pwd={3}",
                    this.IpAddPort, "systeminfo_cgi",
                    _conString.login, _conString.password);
                request = HttpSource.GetWebRequest(sRequest, this._conString, true, true);
                CameraResponse response = new CameraResponse(request);
                String key = "softwareversion";
                if (response.BodyLines.ContainsKey(key))
                {
                    // The cache object is created only when a software version is present. If that
                    // key is missing and no cache exists yet, the host-name and CameraName lines
                    // throw, and the error is wrapped as a SysConfig reception error.
                    sysOptions = new SysOptions();
                    sysOptions.SysVer = (String)response.BodyLines[key];
                }
                key = "hostname";
                if (response.BodyLines.ContainsKey(key))
                {
                    sysOptions.SysName = (String)response.BodyLines[key];
                }
                this.NetworkSettings.CameraName = sysOptions.SysName;
                return sysOptions;
			}
            catch (ThreadAbortException)
			{
                return null;
			}
            catch (Exception exc)
			{
                throw new CameraParamsReceptionException(this._conString, "SysConfig", exc);
			}
            finally
            {
                if (request != null)
				{
                    request.Abort();
				}
            }
        }

        /// <summary>
        /// Sends the host name through network_cgi without escaping it. After an "OK" reply it
        /// renames the device locally; the sysOptions cache is not updated, so GetSysConfig can
        /// return the old name until the cache is cleared.
        /// </summary>
        public override HHERR_CODE SetSysConfig(VideoSource.IAMSysOptions options)
        {
            try
            {
                String sRequest = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
                    this.IpAddPort, "network_cgi", "set",
                    _conString.login, _conString.password);
                String cameraResponse = HttpSource.SendRequestOverSocket(sRequest + "&HostName=" + options.SysName,
                    this._conString, true);
                if (!cameraResponse.Contains("OK"))
                    throw new CameraParamsSetException(this.conString,
                        "Saving fail:" + cameraResponse);
                this.NetworkSettings.CameraName = options.SysName;
                this.DeviceName = options.SysName;
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                throw new CameraParamsSetException(this.conString, "Network.HostName", exc);
            }
            return HHERR_CODE.OPERATION_COMPLETED;
        }
        #endregion

        #region --- User-defined settings
        public override IAMTextOverlay GetOSDConfig()
		{
            return (TextOverlay)this.curTextOverlay.Clone();
		}

        /// <summary>
        /// Only local state changes: a clone of the overlay is stored and mirrored as bytes into
        /// the persisted parameters, so it survives WriteCameraTypeParameters and the next Connect.
        /// </summary>
        public override HHERR_CODE SetOSDConfig(VideoSource.IAMTextOverlay options)
		{
            HHERR_CODE retCode = HHERR_CODE.OPERATION_COMPLETED;

            curTextOverlay = (TextOverlay)((ICloneable)options).Clone();
            if (cameraTypeSpecificParameters == null)
                cameraTypeSpecificParameters = new CameraTypeSpecificParameters();
            cameraTypeSpecificParameters.DateOSD = Convert.ToByte(curTextOverlay.IsVisibleDate);
            cameraTypeSpecificParameters.TimeOSD = Convert.ToByte(curTextOverlay.IsVisibleTime);
            cameraTypeSpecificParameters.WeekOSD = Convert.ToByte(curTextOverlay.IsVisibleWeek);
            cameraTypeSpecificParameters.TitleOSD = Convert.ToByte(curTextOverlay.IsVisibleTitle);
            cameraTypeSpecificParameters.BitrateOSD = Convert.ToByte(curTextOverlay.IsVisibleBitrate);
            cameraTypeSpecificParameters.Title = curTextOverlay.Title;
            return retCode;
		}
		#endregion

		#region --- Video/Audio settings
		/// <summary>
		/// Returns a clone, so callers can edit it and pass it to SetVideoConfig, which diffs it
		/// against the stored options.
		/// </summary>
		public override IAMVideoOptions GetVideoConfig()
		{
			return (VideoSource.IAMVideoOptions)this.curVideoOptions.Clone();
        }

		/// <summary>
		/// The persisted format and RTSP flag are updated before sending, so they change even when
		/// the camera rejects the request. Only fields that differ are sent, and the reply must
		/// contain "OK". Changes to resolution, format, bitrate or quality set NeedReconnect, and
		/// the new values are then copied into curVideoOptions.
		/// </summary>
		public override HHERR_CODE SetVideoConfig(IAMVideoOptions opt)
		{
            BSSeriesVideoOptions newVideoOptions = (BSSeriesVideoOptions)opt;
            HHERR_CODE retCode = HHERR_CODE.OPERATION_COMPLETED;

            if (cameraTypeSpecificParameters == null)
                cameraTypeSpecificParameters = new CameraTypeSpecificParameters();
            cameraTypeSpecificParameters.videoFormat = newVideoOptions.VideoFormat;
            cameraTypeSpecificParameters.isRTSPUsed = newVideoOptions.RtspEnabled;

            string cameraResponse, sRequest;

            string sRequestParams = this.GetStringFromProfile(newVideoOptions);
            try
            {
                if (sRequestParams.Length > 0)
                {
                    sRequest = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}",
                        this.IpAddPort, "videocoding_cgi", "set",
                        this._conString.login, this._conString.password, this._conString.channel);

                    cameraResponse = HttpSource.SendRequestOverSocket(sRequest + sRequestParams,
                        this.conString, true);
                    if (!cameraResponse.Contains("OK"))
                        throw new CameraParamsSetException(this.conString,
                            "Saving fail:" + cameraResponse);
                }

                if (newVideoOptions.ResolutionRepresentation != curVideoOptions.ResolutionRepresentation
                    || curVideoOptions.VideoFormat != newVideoOptions.VideoFormat
                    || curVideoOptions.VideoBitrate != newVideoOptions.VideoBitrate
                    || curVideoOptions.ImageQuality != newVideoOptions.ImageQuality)
                {
                    NeedReconnect = true;
                }
                newVideoOptions.CopyAllToStorage(ref curVideoOptions);
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                throw new CameraParamsSetException(this.conString, "VideoParams", exc);
            }
            return retCode;
        }

        /// <summary>
        /// Requires ADMIN and does nothing while numberOfInputs is zero. It sets input trigger I0
        /// to "open" for any non-zero setting and to "closed" for zero; port 80 is left out of the
        /// URL. Failures are published and reported as PARAM_ERROR instead of thrown.
        /// </summary>
        private HHERR_CODE SetInputConfig(byte inputModeSetting)
        {
            if (securityLevel < UserSecurityLevelType.ADMIN)
                throw new PermissionRestrictionException(this._conString, securityLevel);
            HHERR_CODE retCode = HHERR_CODE.OPERATION_COMPLETED;
            if (this.numberOfInputs != 0)
            {
                HttpWebRequest request = null;
                try
                {
                    string sRequest = "http://" + this.conString.ip
                        + (this.conString.port > 0 && this.conString.port != 80 ?
                            (":" + this.conString.port.ToString()) : "")
                        + "/cgi-bin/admin/param.cgi?action=update&Input.I0.Trig="
                        + (inputModeSetting > 0 ? "open" : "closed");
                    request = HttpSource.GetWebRequest(sRequest,
                        this.conString, true, true);
                    CameraResponse response = new CameraResponse(request);
                    if (response.ResponseCode != HttpStatusCode.OK)
                        retCode = HHERR_CODE.PARAM_ERROR;
                }
                catch (ThreadAbortException)
                {}
                catch (Exception exc)
                {
                    ExceptionManager.Publish(new CameraParamsSetException(this.conString,
                        "InputParams", exc));
                    retCode = HHERR_CODE.PARAM_ERROR;
                }
            }
            return retCode;
        }
        #endregion

        #region - other functions
        /// <summary>
        /// Used by Connect to refresh everything in one pass. The security level is read first,
        /// then the video configuration (which itself reads the TV format and audio), the audio
        /// again, the channel count and firmware, and the network settings. Any failure is wrapped
        /// as a CamInfo reception error, and the model field is reset to its fixed value each time.
        /// </summary>
        public override HHERR_CODE FillCamInfo()
        {
            try
            {
                this._type = CamType.Peldatro_BS;
                this._camModel = "BS1114";
                this.securityLevel = this.GetUserSecurityLevel();
                this.ExtractVideoConfig();
                this.ExtractAudioConfig();
                this.GetChannelNum();
                this.GetNetworkConfig();
            }
            catch (ThreadAbortException tae) { throw tae; }
            catch (Exception e) { throw new CameraParamsReceptionException(this._conString, "CamInfo", e); }

            return HHERR_CODE.OPERATION_COMPLETED;
        }

        /// <summary>
        /// Requires ImageOptions to have been read, since GetDefaultImageSet clones it. The send
        /// result is not checked, and the default values are returned even though the camera may
        /// have answered without "OK".
        /// </summary>
        public override IAMImageOptions SetDefaultImageSet()
        {
            BSImageOptions newOptions = this.GetDefaultImageSet();
            this.SendImageOptions2Camera(newOptions);
            return newOptions;
        }

		/// <summary>
		/// Sends the date and time fields of dt as plain numbers with no time-zone conversion or
		/// padding; 9:05:03 becomes "&amp;hour=9&amp;minute=5&amp;second=3". A reply without "OK"
		/// is thrown as DateTime set error, and a thread abort returns GET_PARAM_ERROR.
		/// </summary>
		public override HHERR_CODE SetDateTime(DateTime dt)
		{
            HHERR_CODE err = HHERR_CODE.OPERATION_COMPLETED;
            string request = string.Empty, requestParam = string.Empty;
            try 
			{
                request = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
                    this.IpAddPort, "date_cgi", "set", this.conString.login, this.conString.password);
                requestParam = String.Format("&year={0}&month={1}&day={2}&hour={3}&minute={4}&second={5}",
                    dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
				String cameraResponse = HttpSource.SendRequestOverSocket(request + requestParam, this.conString, true);
				if (!cameraResponse.Contains("OK"))
					throw new CameraParamsSetException(this.conString, "Saving fail:" + cameraResponse);
			}
			catch (ThreadAbortException) { err = HHERR_CODE.GET_PARAM_ERROR; }
            catch (Exception exc)
            {
                err = HHERR_CODE.SET_PARAM_ERROR;
                throw new CameraParamsSetException(this.conString, "DateTime", exc);
            }
            return err;
		}

        /// <summary>
        /// Runs the base reboot step before sending restart_cgi. A reply without "OK" returns
        /// PARAM_ERROR instead of throwing, and awaitReconnectEvent is signalled in both cases.
        /// </summary>
        public override HHERR_CODE RebootCam(TimeSpan rebootInterval)
		{
            HHERR_CODE err = HHERR_CODE.OPERATION_COMPLETED;
            try
            {
                base.RebootCam(rebootInterval);
                
                String request = String.Format("http://{0}/cgi-bin/{1}?&user={2}&pwd={3}",
                    this.IpAddPort, "restart_cgi", _conString.login, _conString.password);
                string cameraResponse = HttpSource.SendRequestOverSocket(request, this._conString, true);
				if (!cameraResponse.Contains("OK"))
					err = HHERR_CODE.PARAM_ERROR;
			}
			catch (Exception exc)
			{
                throw new CameraRebootException(_conString, exc);
			}
            //-------------
            awaitReconnectEvent.Set();
            //-------------
            return err;
        }
        #endregion

		#region --- The output pin camera
        /// <summary>
        /// Motion and input alarm states both come from the alarm listener and read as false while
        /// no listener exists; the audio state comes from audioDetector.
        /// </summary>
        protected override void CheckAlarmStatus(out bool isMotionAlarmOn, out bool isInputAlarmOn, out bool isAudioAlarmOn)
        {
            isMotionAlarmOn = this.motionDetector != null && this.motionDetector.IsDetectionRaised;
            isInputAlarmOn = this.motionDetector != null && this.motionDetector.IsSensorRaised;
            isAudioAlarmOn = (this.audioDetector != null) && this.audioDetector.IsRaised;
        }

        /// <summary>
        /// close=true sends state "off" and close=false sends "on" for the channel's alarm output;
        /// numberContact is not part of the request. A missing or non-OK reply is checked after the
        /// request is aborted and raises OutputPinsConfig.
        /// </summary>
        public override HHERR_CODE SetOutputPinState(bool close, int numberContact=0)
		{
            HttpWebRequest request = null;
            CameraResponse response = null;
            try
            {
                string sRequest = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}",
                    this.IpAddPort, "alarmoutstate_cgi", "set",
                    _conString.login, _conString.password, _conString.channel);
                sRequest += "&state=" + (close ? "off":"on");
                request = HttpSource.GetWebRequest(sRequest, this._conString, true, true);
                response = new CameraResponse(request);
			}
            catch (ThreadAbortException)
            {
                throw;
            }
			catch (Exception exc)
			{
                throw new CameraParamsSetException(_conString, "OutputPinsConfig", exc);
			}
            finally
            {
                if (request != null)
				{
                    request.Abort();
				}
            }

            if (response == null || response.ResponseCode != HttpStatusCode.OK)
                throw new CameraParamsSetException(this._conString, "OutputPinsConfig");

            return HHERR_CODE.OPERATION_COMPLETED;
		}
		#endregion


        #region --- General Details
        /// <summary>
        /// The connection string, network settings, persisted parameters and firmware version are
        /// cloned. The profile list and the current profile are shared by reference. Live state
        /// such as the stream, the listener and the caches starts empty in the copy.
        /// </summary>
        public override object Clone()
        {
            Camera camera = new Camera();
            camera.conString = (ConString)this.conString.Clone();
            camera._CamID = this._CamID;
            camera.MacAddress = this.MacAddress;
            camera.channelNum = this.channelNum;
            camera.DeviceName = this.DeviceName;
            camera.Protocol = this.Protocol;
            camera._camModel = this._camModel;
            if (cameraTypeSpecificParameters != null)
                camera.cameraTypeSpecificParameters = (CameraTypeSpecificParameters)this.cameraTypeSpecificParameters.Clone();
            camera.networkSettings = (Peldatro.Camera.CameraNetworkSettings)this.networkSettings.Clone();

            camera.channelName = this.channelName;
            camera.availableProfiles = this.availableProfiles;
            camera.currentProfile = this.currentProfile;
            if (FirmwareVersion != null)
                camera.FirmwareVersion = (Peldatro.Camera.FirmwareVersion)FirmwareVersion.Clone();

            return camera;
        }

        /// <summary>
        /// Runs on the source's notification path. Only StreamClosed is handled: the note is
        /// recorded, the status becomes ConnectionLost, the reconnect flag is set, and teardown and
        /// recovery move to a background thread instead of running inside the source's own
        /// callback.
        /// </summary>
        private void cameraSource_CameraStreamStateChanged(StreamState state, string note)
        {
            if (state == StreamState.StreamClosed)
            {
                Note.CameraStatusChangeNote = note;

                this.status = ConStatus.ConnectionLost;
                isReconnecting = true;
                Thread thread = new Thread(this.KillCameraSourceMethod);
                thread.Name = "Source kill thread for camera " + this._conString.ip;
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// The fatal error is read before CameraSourceDisconnect sets the source to null. A fatal
        /// error is reported through the async-exception event, or published when nobody listens,
        /// and leaves StreamingError; without one the stream is reopened immediately. Every
        /// exception is swallowed because nothing on this thread could handle it.
        /// </summary>
        private void KillCameraSourceMethod()
        {
            try
            {
                Exception cameraSourceFatalError = null;
                if (cameraSource != null)
                {
                    cameraSourceFatalError = cameraSource.FatalError;
                    this.CameraSourceDisconnect();
                }
                if (cameraSourceFatalError != null)
                {
                    if (this.asyncCallException != null)
                        base.OnAsyncCallException(this, new ExceptionDescription("KillCameraSourceMethod",
                            new CameraStreamFatalException(this._conString, cameraSourceFatalError)));
                    else
                        ExceptionManager.Publish(new CameraStreamFatalException(this._conString, cameraSourceFatalError));
                    this.status = ConStatus.StreamingError;
                }
                else this.GetVideoStreamWithConnect(TimeSpan.Zero);
            }
            catch { }
        }
        #endregion

        #region --- PTZ
        /// <summary>
        /// Probes ptzsetting_cgi only once per connection; the finally block sets the flag even
        /// when the probe fails, so a failure is not retried until Disconnect. A controller is
        /// built only when the body contains "PTZ Setting" after its first character; otherwise the
        /// getter returns null.
        /// </summary>
        public override IAMPTZ ptzCtrl
		{
			get
			{
                if (!this.isPTZRequired)
				{
                    HttpWebRequest httpRequest = null;
					try
					{
                        var sRequest = "http://" + this._conString.ip
                            + (this._conString.port > 0 && this._conString.port != 80 ?
                                (":" + this._conString.port.ToString()) : "")
                            + String.Format("/cgi-bin/ptzsetting_cgi?action=get&user={0}&pwd={1}&channel={2}",
                                this._conString.login, this._conString.password, this._conString.channel);
                        httpRequest = HttpSource.GetWebRequest(sRequest, this._conString, true, true);
						CameraResponse response = new CameraResponse(httpRequest);
						if (!String.IsNullOrEmpty(response.BodyLinesStr) && response.BodyLinesStr.IndexOf("PTZ Setting") > 0)
						{
							_ptzCtrl = new PTZ(this, response);
						}
                    }
                    catch (ThreadAbortException) { }
					catch (Exception exc)
					{
						throw new CameraParamsReceptionException(this._conString, "PTZ", exc);
					}
					finally
					{
                        if (httpRequest != null)
						{
                            httpRequest.Abort();
						}
                        this.isPTZRequired = true;
					}
				}
				return _ptzCtrl;
			}
        }
		#endregion

        /// <summary>
        /// Sends hardfactorydefault_cgi without checking the reply and then signals
        /// awaitReconnectEvent; isNetworkSettingsNotChange has no effect on the request.
        /// </summary>
        public override void SetDefaultParameter(bool isNetworkSettingsNotChange = false)
        {
            try
            {
                String sRequest = String.Format("http://{0}/cgi-bin/{1}?&user={2}&pwd={3}",
                    this.IpAddPort, "hardfactorydefault_cgi",
                    _conString.login, _conString.password);
                HttpSource.SendRequestOverSocket(sRequest, this.conString, true);
                //-------------
                awaitReconnectEvent.Set();
                //-------------
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                throw new SetDefaultCameraParameterException(this.conString, exc);
            }
        }

        #region - Auxiliary parameters

		/// <summary>
		/// An empty name is filled from the host name in GetSysConfig, which requires ADMIN, so for
		/// lower levels this getter throws PermissionRestrictionException.
		/// </summary>
		public override string DeviceName
		{
			get
			{
                if (deviceName == "")
                {
                    if (sysOptions == null)
                        GetSysConfig();
                    DeviceName = sysOptions.SysName;
                }
				return base.DeviceName;
			}
			set
			{
				base.DeviceName = value;
			}
		}

        /// <summary>
        /// Polls every 100 ms for up to about 10 s until the stream is no longer closed, then
        /// builds the player from the current stream info, overlay and video options. Audio is
        /// enabled when listening or talk is on.
        /// </summary>
        public override IAMPlayer GetVideoPlayer()
		{
            try
			{
                DateTime now = DateTime.Now;
                while (this.VideoStreamState == StreamState.StreamClosed)
                {
                    Thread.Sleep(100);
                    if ((DateTime.Now - now).TotalSeconds > 10)
                        break;
                }
                if (this.VideoStreamState == StreamState.StreamClosed)
                    throw new UnknownStreamParamException(this._conString);

                IAMPlayer player = new GroundPlayer(this._conString,
                    this.curVideoOptions.StreamInfo, this.curTextOverlay, this.curVideoOptions,
                    this.IsAudioOn || base.IsTalkOn,
                    this.SpecialParams.IsImageCropEnabled, false, true, true);
                return player;
            }
            catch (ThreadAbortException) { return null; }
            catch (Exception exc) { throw new VideoPlayerInitException(this._conString, exc); }
		}

        /// <summary>
        /// The audio flag is captured at creation; a later StartAudio or StopAudio does not affect
        /// an existing recorder.
        /// </summary>
        public override IAMRecorder GetRecorder()
        {
            return new Recorder(this, true, this.isAudioEnabled);
        }

        /// <summary>
        /// Clones the current image options so fields that are not reset, such as MaxSharpness,
        /// keep their values; the five adjustable settings get fixed defaults. ImageOptions must
        /// already be loaded.
        /// </summary>
        internal BSImageOptions GetDefaultImageSet()
        {
            BSImageOptions options = (BSImageOptions)this.curVideoOptions.ImageOptions.Clone();
            options.Brightness = 75;
            options.Contrast = 128;
            options.Saturation = 128;
            options.Hue = 128;
            options.Sharpness = 7;

            return options;
        }
        #endregion

		#region ---> Methods serializing class
        /// <summary>
        /// The base part is read first and then this class's parameter object from the same stream,
        /// so the order must mirror WriteCameraTypeParameters. Fields left null by deserialization
        /// are recreated before the restored format, transport, channel count, OSD flags and alarm
        /// delays are applied; the OSD title is restored later by Connect.
        /// </summary>
        public override void ReadCameraTypeParameters(MemoryStream stream)
        {
            base.ReadCameraTypeParameters(stream);
            if (cameraTypeSpecificParameters == null)
                cameraTypeSpecificParameters = new CameraTypeSpecificParameters();
            BinaryFormatter formatter = new BinaryFormatter();
            cameraTypeSpecificParameters = (CameraTypeSpecificParameters)formatter.Deserialize(stream);

            if (curVideoOptions == null)
                curVideoOptions = new BSSeriesVideoOptions();
            curVideoOptions.VideoFormat = cameraTypeSpecificParameters.videoFormat;
            curVideoOptions.TransportProtocolType = cameraTypeSpecificParameters.transportProtocolType;
            channelNum = cameraTypeSpecificParameters.channelNum;

            if (curTextOverlay == null)
                curTextOverlay = new TextOverlay();
            curTextOverlay.IsVisibleDate = Convert.ToBoolean(cameraTypeSpecificParameters.DateOSD);
            curTextOverlay.IsVisibleTime = Convert.ToBoolean(cameraTypeSpecificParameters.TimeOSD);
            curTextOverlay.IsVisibleWeek = Convert.ToBoolean(cameraTypeSpecificParameters.WeekOSD);
            curTextOverlay.IsVisibleTitle = Convert.ToBoolean(cameraTypeSpecificParameters.TitleOSD);
            curTextOverlay.IsVisibleBitrate = Convert.ToBoolean(cameraTypeSpecificParameters.BitrateOSD);

            ProgramMotionDetectionDelay = Convert.ToUInt16(cameraTypeSpecificParameters.motionAlarmDelay);
            ProgramInputDetectionDelay = Convert.ToUInt16(cameraTypeSpecificParameters.sensorAlarmDelay);
        }

        /// <summary>
        /// Writes the base part and then the parameter object after refreshing it from live state,
        /// in the order ReadCameraTypeParameters expects.
        /// </summary>
        public override void WriteCameraTypeParameters(MemoryStream stream)
        {
            base.WriteCameraTypeParameters(stream);
            if (cameraTypeSpecificParameters == null)
                cameraTypeSpecificParameters = new CameraTypeSpecificParameters();
            cameraTypeSpecificParameters.videoFormat = curVideoOptions.VideoFormat;
            cameraTypeSpecificParameters.DateOSD = Convert.ToByte(curTextOverlay.IsVisibleDate);
            cameraTypeSpecificParameters.TimeOSD = Convert.ToByte(curTextOverlay.IsVisibleTime);
            cameraTypeSpecificParameters.WeekOSD = Convert.ToByte(curTextOverlay.IsVisibleWeek);
            cameraTypeSpecificParameters.TitleOSD = Convert.ToByte(curTextOverlay.IsVisibleTitle);
            cameraTypeSpecificParameters.BitrateOSD = Convert.ToByte(curTextOverlay.IsVisibleBitrate);
            cameraTypeSpecificParameters.transportProtocolType = curVideoOptions.TransportProtocolType;
            cameraTypeSpecificParameters.channelNum = channelNum;

            cameraTypeSpecificParameters.motionAlarmDelay = ProgramMotionDetectionDelay;
            cameraTypeSpecificParameters.sensorAlarmDelay = ProgramInputDetectionDelay;

            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, cameraTypeSpecificParameters);
        }
		#endregion

		#region --- Searching for a camera network
        /// <summary>
        /// Camera search network
        /// </summary>
        /// <param name="oneSearchTimeOut">Maximum search time one answer from one camera</param>
        /// <param name="FindCamera">Callback: Called for each camera found</param>
        /// <param name="param">Callback parameter</param>
        public static void SearchAllCam(uint oneSearchTimeOut, FindCam FindCamera, object param, 
            Action endFindEvent, System.Net.IPAddress[] ipList = null)
        {
            // The completion callback is required; the found-camera callback may be null, in which
            // case Camera_CameraAdded reports nothing.
            if (endFindEvent == null)
                throw new ArgumentNullException("endFindEvent");
            searchAllCam_CallbackFindCamera = FindCamera;
            searchAllCam_Param = param;
            try
            {
                // The search runs asynchronously. Each reply raises Camera_CameraAdded, and
                // endFindEvent fires once the search finishes. A null address list is passed to
                // DeviceFinder as it is.
                DeviceFinder deviceFinder = new DeviceFinder();
                deviceFinder.HostAddress = ipList;
                deviceFinder.CameraAdded += Camera_CameraAdded;
                deviceFinder.AsyncFind(oneSearchTimeOut, endFindEvent);
            }
            catch (Exception exc)
            {
                throw new GetAvailableCamerasListException(exc);
            }

        }

        /// <summary>
        /// One Camera is created per reported channel, so a device with ChannelCount 4 produces
        /// four callbacks, for channels 0 to 3, and a count of zero produces none.
        /// </summary>
        static void Camera_CameraAdded(DeviceInfo addedCamInfo)
        {
            if (searchAllCam_CallbackFindCamera != null)
            {
                for(int i = 0; i < addedCamInfo.ChannelCount; i++)
                {
                    Camera camera = new Camera(addedCamInfo, (uint)i);
                    searchAllCam_CallbackFindCamera(camera, searchAllCam_Param);
                }
            }
        }

        public static void Camera_CameraSearchCompleted()
        {
            searchAllCam_CallbackFindCamera = null;
            searchAllCam_Param = null;
        }
		#endregion

		#region --- Settings Form
		/// <summary>
		/// Requires ADMIN. The dialog edits its own options, and on OK those options are applied
		/// through SetVideoConfig, which may set NeedReconnect.
		/// </summary>
		public override DialogResult ConfigureVideo(IntPtr parent)
		{
            if (securityLevel < UserSecurityLevelType.ADMIN)
                throw new PermissionRestrictionException(this._conString, securityLevel);

            DialogResult result = DialogResult.No;
            BSSeriesVideoOptions curSettings = (BSSeriesVideoOptions)this.GetVideoConfig();
			if (curSettings != null)
			{
                VideoSetForm_BS dlg = new VideoSetForm_BS(this);
				dlg.StartPosition = FormStartPosition.CenterParent;
				result = dlg.ShowDialog(Control.FromHandle(parent));
				if (result == DialogResult.OK)
				{
					Application.DoEvents();
                    this.SetVideoConfig((BSSeriesVideoOptions)dlg.videoOptions);
				}
			}
			return result;
        }
		#endregion

        /// <summary>
        /// Port 0 is left out, so a host on port 8080 gives "host:8080" and port 0 gives just
        /// "host". Unlike the URLs built in SetInputConfig and ptzCtrl, port 80 is kept here.
        /// </summary>
        public string IpAddPort
        {
            get
            {
                return this._conString.ip +
                    (this._conString.port > 0 ? (":" + this._conString.port.ToString()) : "");
            }
        }

        /// <summary>
        /// Same format built from OldConString.
        /// </summary>
        public string OldIpAddPort
        {
            get
            {
                return this.OldConString.ip +
                    (this.OldConString.port > 0 ? (":" + this.OldConString.port.ToString()) : "");
            }
        }

		#region load params
        /// <summary>
        /// Compares the reply with the enum names of pal and ntsc; any other value becomes dual,
        /// and a missing key leaves tvSystem unchanged.
        /// </summary>
        private void ExtractTVFormat()
        {
            string strRequest = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
                this.IpAddPort, "videoformat_cgi", "get",
                _conString.login, _conString.password);
            HttpWebRequest request = HttpSource.GetWebRequest(strRequest,
                this._conString, true, true);
            CameraResponse response = new CameraResponse(request);

            string key = "videoformat";
            if (response.BodyLines.Contains(key))
            {
                if (response.BodyLines[key].ToString() == TVSystem.pal.ToString())
                {
                    tvSystem = TVSystem.pal;
                }
                else if (response.BodyLines[key].ToString() == TVSystem.ntsc.ToString())
                {
                    tvSystem = TVSystem.ntsc;
                }
                else
                    tvSystem = TVSystem.dual;
            }
        }

        /// <summary>
        /// The TV format is read before the profiles are built because GetAvaliableProfiles stamps
        /// it onto every profile. Assigning CurrentProfile at the end replaces curVideoOptions with
        /// a clone of the profile that matches the connection's ProfileKey, discarding earlier
        /// edits to it.
        /// </summary>
        private void ExtractVideoConfig()
        {
            ExtractTVFormat();
            ExtractAudioConfig();
            String strRequest = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}",
                this.IpAddPort, "videocoding_cgi", "get",
                _conString.login, _conString.password, _conString.channel);
            HttpWebRequest request = HttpSource.GetWebRequest(strRequest,
                this._conString, true, true);
            CameraResponse response = new CameraResponse(request);

            AvailableProfiles = GetAvaliableProfiles(response.BodyLines);
            CurrentProfile = GetProfilesByKey(conString.ProfileKey);
        }

        /// <summary>
        /// Builds one profile from the videocoding reply for each key in AvaliableKeys. The local
        /// currentProfile hides the field of the same name, which this method leaves untouched.
        /// </summary>
        private List<ProfileInfo> GetAvaliableProfiles(IDictionary values)
        {
            List<BSProfile> avaliableProfiles = new List<BSProfile>();
            BSProfile currentProfile;
            foreach (string key in AvaliableKeys)
            {
                currentProfile = new BSProfile(key);
                currentProfile.CreateProfile(values);
                currentProfile.ProfileOptions.TVSystem = tvSystem;
                avaliableProfiles.Add(currentProfile);
            }
            return avaliableProfiles.ToList<ProfileInfo>();
        }

        /// <summary>
        /// Always the two keys "0" and "1".
        /// </summary>
        protected override IEnumerable<string> AvaliableKeys
        {
            get
            {
                return Enumerable.Range(0, 2).Select(i => i.ToString());
            }
        }
        #endregion

        #region - IAMProfileable Members

        private List<ProfileInfo> availableProfiles;

        /// <summary>
        /// The first read fetches the profiles from the camera; a value set through the setter, as
        /// Clone does, is used as it is.
        /// </summary>
        public override List<ProfileInfo> AvailableProfiles
        {
            get
            {
                if (this.availableProfiles == null)
                {
                    this.RefreshAvailableProfiles();
                }

                return this.availableProfiles;
            }
            set { this.availableProfiles = value; }
        }

        public override void RefreshAvailableProfiles()
        {
            ExtractVideoConfig();
        }

        /// <summary>
        /// The value must be a BSProfile. The setter replaces curVideoOptions with a clone of the
        /// profile's options and copies its key into the connection string, where GetVideoStream
        /// uses it in the stream name.
        /// </summary>
        public override ProfileInfo CurrentProfile
        {
            get { return currentProfile; }
            set
            {
                currentProfile = (BSProfile)value;
                curVideoOptions = (BSSeriesVideoOptions)currentProfile.ProfileOptions.Clone();
                conString.ProfileKey = currentProfile.ProfileKey;
            }
        }
        #endregion

        #region - Formation of the string, which is sent to the camera
        /// <summary>
        /// Diffs against curVideoOptions, so CurrentProfile must be set and its key numeric. The
        /// key is shifted by one, so for key "1" a resolution change to "1280x720" gives
        /// "&amp;Resolution2=1280*720". A format other than H264 or MPEG4 is sent with an empty
        /// value.
        /// </summary>
        public string GetStringFromProfile(BSSeriesVideoOptions newVideoOptions)
        {
            string result = string.Empty;
            // The profile string consists formatting of profile number
            string channel = (Convert.ToInt32(this.CurrentProfile.ProfileKey) + 1).ToString();
            const string parametrString = "&EncType{0}={1}";
            string resultParametrString = string.Empty;

            if (curVideoOptions.VideoFormat != newVideoOptions.VideoFormat)
            {
                resultParametrString = parametrString;
                string videoTypeString = string.Empty;
                if (newVideoOptions.VideoFormat == StreamFormat.H264)
                {
                    videoTypeString = "H.264";
                }
                else if (newVideoOptions.VideoFormat == StreamFormat.MPEG4)
                {
                    videoTypeString = StreamFormat.MPEG4.ToString();
                }

                result += string.Format(resultParametrString, channel, videoTypeString);
            }

            if (curVideoOptions.ResolutionRepresentation != newVideoOptions.ResolutionRepresentation)
            {
                const string parametrString_2 = "&Resolution{0}={1}";
                resultParametrString = parametrString_2;
                result += string.Format(resultParametrString, channel, newVideoOptions.ResolutionRepresentation.Replace('x', '*'));
            }
            if (curVideoOptions.RateControl != newVideoOptions.RateControl)
            {
                const string parametrString_2 = "&BitflowType{0}={1}";
                resultParametrString = parametrString_2;
                result += string.Format(resultParametrString, channel, newVideoOptions.RateControl);
            }
            if (curVideoOptions.KeyInterval != newVideoOptions.KeyInterval)
            {
                const string parametrString_2 = "&KeyInterval{0}={1}";
                resultParametrString = parametrString_2;
                result += string.Format(resultParametrString, channel, newVideoOptions.KeyInterval);
            }
            if (curVideoOptions.Bitrate != newVideoOptions.Bitrate)
            {
                const string parametrString_2 = "&NormalBitrate{0}={1}";
                resultParametrString = parametrString_2;
                result += string.Format(resultParametrString, channel, newVideoOptions.Bitrate);
            }

            if (curVideoOptions.FrameRate != newVideoOptions.FrameRate)
            {
                const string parametrString_2 = "&FrameRate{0}={1}";
                resultParametrString = parametrString_2;
                result += string.Format(resultParametrString, channel, newVideoOptions.FrameRate);
            }
            if (curVideoOptions.ImageQuality != newVideoOptions.ImageQuality)
            {
                const string parametrString_2 = "&ImageQuality{0}={1}";
                resultParametrString = parametrString_2;
                // The camera expects the spaced text "Not So Good" for this quality; every other
                // quality is sent under its enum name.
                if (newVideoOptions.ImageQuality == ImageQuality.NotSoGood)
                {
                    result += string.Format(resultParametrString, channel, "Not So Good");
                }
                else
                {
                    result += string.Format(resultParametrString, channel,
                        newVideoOptions.ImageQuality);
                }
            }
            return result;
        }
        #endregion

		#region --- audio
        /// <summary>
        /// Only the local flag changes; NewFrameReceived starts passing audio frames. The outgoing
        /// audio methods below change nothing and return 0.
        /// </summary>
        public override int StartAudio()
		{
            this.isAudioEnabled = true;
            return 0;
		}

        public override int StopAudio()
		{
            this.isAudioEnabled = false;
            return 0;
		}

        public override int StartOutAudio()
		{
            return 0;
		}

        public override int StopOutAudio()
		{
            return 0;
		}

        public BSAudioOptions GetAudioConfig()
        {
            return (BSAudioOptions)this.audioOption.Clone();
        }

        /// <summary>
        /// Reading audio properties from the camera
        /// </summary>
        private void ExtractAudioConfig()
        {
            // Reads audio_cgi. Only "open" switches audio on, and an audioinput value other than
            // "Line" or "Mic" leaves the previous source. AudioMode is set to "get" after every
            // read.
            String requestStr = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
                this.IpAddPort, "audio_cgi" ,"get",
                this._conString.login, this._conString.password);

            HttpWebRequest request = HttpSource.GetWebRequest(requestStr, this._conString, true, true);
            CameraResponse response = new CameraResponse(request);

            string key = "audioswitch";
            if (response.BodyLines.Contains(key))
            {
                this.audioOption.AudioOn = response.BodyLines[key].ToString() == "open";
            }
            key = "audiotype";
            if (response.BodyLines.Contains(key))
            {
                this.audioOption.AudioFormatStr = response.BodyLines[key].ToString();
            }
            key = "audiobitrate";
            if (response.BodyLines.Contains(key))
            {
                this.audioOption.AudioBitrate = Convert.ToUInt32(response.BodyLines[key].ToString());
            }
            key = "audioinput";
            if (response.BodyLines.Contains(key))
            {
                string inputValue = response.BodyLines[key].ToString();
                if (inputValue == "Line")
                {
                    this.audioOption.Source = AudioSource.LineInput;
                }
                else if (inputValue == "Mic")
                {
                    this.audioOption.Source = AudioSource.Microphone;
                }
            }
            this.audioOption.AudioMode = "get";
        }
        #endregion

        /// <summary>
        /// Remembers whether the input alarm was already raised before the base handler updates
        /// that state, so the PTZ action runs only on a change from not raised.
        /// EventProcessingException passes through unchanged, and other failures are wrapped in
        /// one.
        /// </summary>
        protected override void OnInputAlarm(object sender, AlarmStatusChangedArgs args)
        {
            try
            {
                bool wasInputDetectionAlarmRaised = this.isInputDetectionAlarmOnRaised;
                base.OnInputAlarm(sender, args);

                if (args.AlarmSource == AlarmType.InputDetectionAlarm && !wasInputDetectionAlarmRaised)
                {
                    this.ptzAlarmEventBySensorDetection(args.IsAlarmOn);
                }
            }
            catch (EventProcessingException exc)
            {
                throw exc;
            }
            catch (ThreadAbortException)
            {}
            catch (Exception exc)
            {
                throw new EventProcessingException("InputAlarm", this._conString, exc);
            }
        }

        #region - Motion detectors
        /// <summary>
        /// Requires ADMIN and waits up to 15 s for the listener gate, failing with a reception
        /// error on timeout. If no listener is running, a temporary one is created to read the
        /// settings and dropped afterwards. Each camera threshold definition becomes one config
        /// containing only its enabled areas, with sensitivity rescaled for display and the alarm
        /// delay taken from the per-index list.
        /// </summary>
        public override List<MotionDetectorConfig> GetMotionDetectorConfigList()
        {
            bool isNotFirst = true;
            bool isNeedReleaseIsMotionDetectorFree = false;
            List<MotionDetection.MotionDetectorConfig> result = new List<MotionDetectorConfig>();
            List<ThresholdDefinition> thresholdDefinitionList = new List<ThresholdDefinition>();

            if (securityLevel < UserSecurityLevelType.ADMIN)
                throw new PermissionRestrictionException(this._conString, securityLevel);

            if (cameraTypeSpecificParameters == null)
                cameraTypeSpecificParameters = new CameraTypeSpecificParameters();

            try
            {
                if (isMotionDetectorFree.WaitOne(15000, true))
                {
                    try
                    {
                        // isNotFirst means a long-lived listener already exists and must be kept;
                        // otherwise the listener created here exists only for this read.
                        isNotFirst = motionDetector != null;
                        if (!isNotFirst)
                            motionDetector = new MotionDetectorListener(this, 80);

                        thresholdDefinitionList = motionDetector.GetMotionDetectionParamsFromCamera();

                        // The temporary listener is dropped as soon as the settings are read,
                        // still inside the gate.
                        if (!isNotFirst && motionDetector != null)
                        {
                            motionDetector = null;
                            isNeedReleaseIsMotionDetectorFree = true;
                        }
                    }
                    finally
                    {
                        isMotionDetectorFree.Set();
                    }
                }
                else
                    throw new CameraParamsReceptionException(this.conString, "Motion detector config", "");

                int i = 0;

                foreach (ThresholdDefinition iThresholds in thresholdDefinitionList)
                {
                    MotionDetection.MotionDetectorConfig iConfig = new MotionDetection.MotionDetectorConfig();
                    // A detector counts as on only when its schedule interval is enabled and its
                    // state is Enable.
                    iConfig.State = iThresholds.IsSheduleIntervalEnable ? iThresholds.State : MotionDetectorState.Off;
                    iConfig.IsDetectorOn = iConfig.State == MotionDetectorState.Enable;
                    iConfig.ScheduleOnOff = iThresholds.isSheduleEnabled;
                    iConfig.IsScheduleEnabled = false;
                    iConfig.MonitoredRowCount = 576;   //PAL BS Series
                    iConfig.MonitoredColumnCount = 704;
                    iConfig.IsThresholdEnabled = false;
                    iConfig.IsSensitivityShared = true;
                    iConfig.IsAreaIntersectPossible = false;
                    iConfig.IsAlarmDelayShared = true;

                    foreach (MotionDetection.MonitoredArea iArea in iThresholds.MonitoredAreas)
                    {
                        if (iArea.IsEnabled)
                        {
                            iArea.AlarmDelay = this.ProgramMotionDetectionDelay;
                            // Index i counts threshold definitions, so each detector takes its
                            // delay from ProgramMotionDetectionDelayList at the same position, and
                            // 5 is used when the list is shorter.
                            if(ProgramMotionDetectionDelayList.Count > i)
                            {
                                iArea.AlarmDelay = this.ProgramMotionDetectionDelayList[i];
                            }
                            else
                                iArea.AlarmDelay = 5;

                            // The camera's area objects are changed in place before cloning, so
                            // the cloned areas carry the displayed sensitivity.
                            iArea.Sensitivity = SensivityScale.Scale(iArea.Sensitivity);
                            iConfig.MonitoredAreas.Add((MotionDetection.MonitoredArea)iArea.Clone());
                        }
                    }
                    iConfig.MonitoredAreaMaxCount = iThresholds.MonitoredAreaMaxCount;
                    iConfig.ScheduleIntervals = iThresholds.ScheduleIntervals;
                    result.Add(iConfig);
                    i++;
                }
            }
            finally
            {
                // Covers failures between creating the temporary listener and dropping it, so a
                // failed read never leaves a temporary listener in place.
                if (!isNotFirst && !isNeedReleaseIsMotionDetectorFree && motionDetector != null)
                    motionDetector = null;
            }

            return result;
        }

        /// <summary>
        /// Refreshes a VIEWER security level and requires ADMIN. Each config becomes a threshold
        /// definition with rescaled sensitivities, and the first area's alarm delay becomes both
        /// the global delay and the per-index entry. The settings are saved through the running
        /// listener or a temporary one. Save errors are published, not thrown.
        /// </summary>
        public override void SetMotionDetectorConfigList(List<MotionDetectorConfig> configList)
        {
            if (this.securityLevel == UserSecurityLevelType.VIEWER)
                this.securityLevel = this.GetUserSecurityLevel();
            if (this.securityLevel < UserSecurityLevelType.ADMIN)
                throw new PermissionRestrictionException(this._conString, this.securityLevel);

            List<ThresholdDefinition> thresholdDefinitionList = new List<ThresholdDefinition>();
            int i = 0;
            ThresholdDefinition thresholdDefinition;
            int curMotionDecAreaIndex;
            foreach (MotionDetection.MotionDetectorConfig iConfig in configList)
            {
                VideoResolution.GetNameByResolution(this.curVideoOptions.Resolution);
                thresholdDefinition = new ThresholdDefinition();
                thresholdDefinition.State = iConfig.State;
                thresholdDefinition.MonitoredAreaMaxCount = iConfig.MonitoredAreaMaxCount;
                curMotionDecAreaIndex = 0;
                foreach (MotionDetection.MonitoredArea area in iConfig.MonitoredAreas)
                {
                    // The caller's area objects are modified in place, so after this call their
                    // sensitivities hold the camera-side values.
                    area.Sensitivity = SensivityScale.Rescale(area.Sensitivity);
                    thresholdDefinition.MonitoredAreas.Add((MotionDetection.MonitoredArea)area.Clone());
                    curMotionDecAreaIndex++;
                }
                if (iConfig.MonitoredAreas.Count != 0)
                {
                    this.ProgramMotionDetectionDelay =
                        (ushort)iConfig.MonitoredAreas[0].AlarmDelay;
                    if (cameraTypeSpecificParameters != null)
                        cameraTypeSpecificParameters.motionAlarmDelay = this.ProgramMotionDetectionDelay;
                    if (ProgramMotionDetectionDelayList.Count <= i)
                    {
                        ProgramMotionDetectionDelayList.Add((ushort)iConfig.MonitoredAreas[0].AlarmDelay);
                        if (cameraTypeSpecificParameters != null)
                            ProgramMotionDetectionDelayList.Add((ushort)iConfig.MonitoredAreas[0].AlarmDelay);
                    }
                    else
                    {
                        ProgramMotionDetectionDelayList[i] = ((ushort)iConfig.MonitoredAreas[0].AlarmDelay);
                        if (cameraTypeSpecificParameters != null)
                            ProgramMotionDetectionDelayList[i] = ((ushort)iConfig.MonitoredAreas[0].AlarmDelay);
                    }
                }

                thresholdDefinitionList.Add(thresholdDefinition);
                i++;
            }
            if (cameraTypeSpecificParameters == null)
                cameraTypeSpecificParameters = new CameraTypeSpecificParameters();
            {
                bool isNotFirst = (this.motionDetector != null);
                try
                {
                    if (!isNotFirst) this.motionDetector = new MotionDetectorListener(this, 80);

                    this.motionDetector.SaveMotionDetectionParamsToCamera(thresholdDefinitionList);
                    // Detection counts as enabled when at least one config has IsDetectorOn set.
                    this.isMotionDetectorEnabled = configList.Count(td => td.IsDetectorOn) > 0;
                }
                catch (Exception exc) { ExceptionManager.Publish(exc); }
                finally { if (!isNotFirst && this.motionDetector != null) this.motionDetector = null; }
            }
        }

        /// <summary>
        /// Because IsSensorSupport is always true, the early return never happens. It waits on the
        /// gate without a timeout and starts a listener only when none exists and the level is
        /// ADMIN. If the status is not Connected, it only marks the start as pending. Alarm
        /// handlers are attached only when alarm subscribers already exist at this moment.
        /// </summary>
        private void MotionDetectorConnect()
        {
            bool IsNeedReleaseIsMotionDetectorFree = false;
            if ((!this.IsMotionDetectorSupport || !this.isMotionDetectorEnabled) && this.IsSensorSupport == false)
            {
                this.needConnectMotionDetector = false;
                return;
            }
            try
            {
                this.isMotionDetectorFree.WaitOne();
                if (this.motionDetector == null && this.securityLevel == UserSecurityLevelType.ADMIN)
                {
                    if (this._status == ConStatus.Connected)
                    {
                        if (this.cameraTypeSpecificParameters == null)
                            this.cameraTypeSpecificParameters = new CameraTypeSpecificParameters();

                        this.motionDetector = new MotionDetectorListener(this, 0);
                        // The gate is released right after the listener object is created, so
                        // configuration readers do not wait for Start. The flag keeps finally from
                        // calling Set a second time.
                        IsNeedReleaseIsMotionDetectorFree = true;
                        this.isMotionDetectorFree.Set();
                        motionDetector.MotionDetectorSignalGet += motionDetector_MotionDetectorSignalGet;
                        lock (this.motionDetector)
                        {
                            this.motionDetector.Start();
                            this.needConnectMotionDetector = false;

                            if (this.motionDetectorAlarm != null || this.inputAlarm != null)
                            {
                                this.motionDetector.MotionDetectionOnHandlers += this.alarmOnOff;
                                this.motionDetector.MotionDetectionOffHandlers += this.alarmOnOff;
                            }
                        }
                    }
                    else
                    {
                        this.needConnectMotionDetector = true;
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionManager.Publish(new MotionDetectorOnException(this.conString, exc));
            }
            finally { if (!IsNeedReleaseIsMotionDetectorFree)this.isMotionDetectorFree.Set(); }
        }

        /// <summary>
        /// Stops and unhooks the listener under its own lock, so this cannot interleave with the
        /// start block in MotionDetectorConnect, then drops the reference.
        /// </summary>
        private void MotionDetectorDisconnect()
        {
            if (this.motionDetector != null)
            {
                lock (this.motionDetector)
                {
                    this.motionDetector.SignalToStop();
                    this.motionDetector.Stop();
                    this.motionDetector.MotionDetectionOnHandlers -= this.alarmOnOff;
                    this.motionDetector.MotionDetectionOffHandlers -= this.alarmOnOff;
                    motionDetector.MotionDetectorSignalGet -= motionDetector_MotionDetectorSignalGet;
                }
                this.motionDetector = null;
            }
        }

        /// <summary>
        /// Removing before adding ensures a handler is registered at most once, and the
        /// Synchronized attribute locks on this instance for both accessors.
        /// </summary>
        public event MotionDetectorSignalGetHandler MotionDetectorSignalGet
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.motionDetectorSignalGetHandlers -= value;
                this.motionDetectorSignalGetHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.motionDetectorSignalGetHandlers -= value;
            }
        }
        protected MotionDetectorSignalGetHandler motionDetectorSignalGetHandlers;

        /// <summary>
        /// The motion status wins when both are non-zero, and the sensor status is only looked at
        /// when motion is 0. A status of 1 means alarm on and any other non-zero value means off,
        /// so statusMotionAlarm 2 raises a motion alarm-off event.
        /// </summary>
        protected virtual void alarmOnOff(object sender, ALARM_MSG_NOTIFY message)
        {
            try
            {
                ALARM_STATUS_OUTPUT param = message.alarmStatus;

                if (param.statusMotionAlarm != 0)
                    this.OnMotionDetectorAlarm(this,
                        new AlarmStatusChangedArgs(AlarmType.MotionDetectionAlarm, param.statusMotionAlarm == 1));
                else if (param.statusSensorAlarm != 0)
                    this.OnInputAlarm(this, 
                        new AlarmStatusChangedArgs(AlarmType.InputDetectionAlarm, param.statusSensorAlarm == 1));
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                ExceptionManager.Publish(new EventProcessingException("AlarmOnOff", this._conString, exc));
            }
        }

        /// <summary>
        /// Motion packets go to OnMotionDetectorPacketReceived, and any other signal goes to this
        /// class's MotionDetectorSignalGet subscribers; errors are published.
        /// </summary>
        void motionDetector_MotionDetectorSignalGet(object sender, object signal)
        {
            try
            {
                if (signal is MotionDetectorPacket)
                {
                    this.OnMotionDetectorPacketReceived((MotionDetectorPacket)signal);
                }
                else if (this.motionDetectorSignalGetHandlers != null)
                    this.motionDetectorSignalGetHandlers(this, signal);
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                ExceptionManager.Publish(new EventProcessingException("MotionDetectorSignalGet", this._conString, exc));
            }
        }
        #endregion

        #region - Management of the protocol control port
        /// <summary>
        /// Returns null without PTZ support or below ADMIN; reading ptzCtrl here may run the PTZ
        /// probe. Otherwise it reads com_cgi into one port configuration with fixed allowed values
        /// and the current settings from the keys ending in 1. An unknown check type makes
        /// Enum.Parse throw, and an unknown flow control becomes Xon.
        /// </summary>
        public override PTZProtocolConfig GetPTZProtocolConfig()
        {
            if (ptzCtrl == null || this.securityLevel < UserSecurityLevelType.ADMIN)
                return null;
            PTZProtocolConfig result = null;
            HttpWebRequest request = null;
            try
			{
                string sRequest = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}",
                                                this.IpAddPort, "com_cgi", "get",
                                                _conString.login, _conString.password, _conString.channel);

                request = HttpSource.GetWebRequest(sRequest, this._conString, true, true);
                CameraResponse response = new CameraResponse(request);

                result = new PTZProtocolConfig();

                PortConfiguration zoomLensconfiguration = new PortConfiguration();
                zoomLensconfiguration.Type = PortType.Device;
                result.AllowProtocolName.Add("pelco-d");
                zoomLensconfiguration.ProtocolName = "pelco-d";

                if (response.BodyLines.Contains("address1"))
                    result.DeviceAddress = Convert.ToInt32(response.BodyLines["address1"]);

                zoomLensconfiguration.AllowBaudRate.Add(600);
                zoomLensconfiguration.AllowBaudRate.Add(1200);
                zoomLensconfiguration.AllowBaudRate.Add(2400);
                zoomLensconfiguration.AllowBaudRate.Add(4800);
                zoomLensconfiguration.AllowBaudRate.Add(9600);
                zoomLensconfiguration.AllowBaudRate.Add(19200);
                zoomLensconfiguration.AllowBaudRate.Add(38400);
                zoomLensconfiguration.AllowBaudRate.Add(57600);
                zoomLensconfiguration.AllowBaudRate.Add(115200);

                if (response.BodyLines.Contains("baudrate1"))
                    zoomLensconfiguration.BaudRate = Convert.ToInt32(response.BodyLines["baudrate1"]);

                zoomLensconfiguration.AllowDataBit.Add(4);
                zoomLensconfiguration.AllowDataBit.Add(5);
                zoomLensconfiguration.AllowDataBit.Add(6);
                zoomLensconfiguration.AllowDataBit.Add(7);
                zoomLensconfiguration.AllowDataBit.Add(8);

                if (response.BodyLines.Contains("databits1"))
                    zoomLensconfiguration.DataBit = Convert.ToByte(response.BodyLines["databits1"]);

                zoomLensconfiguration.AllowStopBit.Add(1);
                zoomLensconfiguration.AllowStopBit.Add(2);

                if (response.BodyLines.Contains("stopbits1"))
                    zoomLensconfiguration.StopBit = Convert.ToByte(response.BodyLines["stopbits1"]);

                zoomLensconfiguration.AllowCheck.Add(CheckType.Void);
                zoomLensconfiguration.AllowCheck.Add(CheckType.Odd);
                zoomLensconfiguration.AllowCheck.Add(CheckType.Even);

                if (response.BodyLines.Contains("checktype1"))
                    zoomLensconfiguration.Check = (CheckType)Enum.Parse(typeof(CheckType), response.BodyLines["checktype1"].ToString());


                zoomLensconfiguration.AllowFlowControl.Add(FlowControl.Hardware);
                zoomLensconfiguration.AllowFlowControl.Add(FlowControl.Soft);
                zoomLensconfiguration.AllowFlowControl.Add(FlowControl.Xon);

                if (response.BodyLines.Contains("flowctrl1"))
                {
                    if (response.BodyLines["flowctrl1"].ToString() == FlowControl.Hardware.ToString())
                        zoomLensconfiguration.FlowCtrl = FlowControl.Hardware;
                    else if (response.BodyLines["flowctrl1"].ToString() == FlowControl.Soft.ToString())
                        zoomLensconfiguration.FlowCtrl = FlowControl.Soft;
                    else
                        zoomLensconfiguration.FlowCtrl = FlowControl.Xon;
                }

                result.PortConfigurationList.Add(zoomLensconfiguration);
            }
            catch (ThreadAbortException tae)
            {
                throw tae;
            }
            catch (Exception exc)
            {
                throw new CameraParamsReceptionException(this._conString, "PTZ", exc);
            }
            finally
            {
                if (request != null)
				{
                    request.Abort();
				}
            }

            return result;
        }

        /// <summary>
        /// Returns ERROR without PTZ support or below ADMIN. The diff step reads the current
        /// settings again, so a set costs two requests, and the request is sent even when nothing
        /// changed. Only an HTTP OK reply returns OPERATION_COMPLETED.
        /// </summary>
        public override HHERR_CODE SetPTZProtocolConfig(PTZProtocolConfig newConfig)
        {
            HHERR_CODE err = HHERR_CODE.ERROR;
            if (ptzCtrl == null || this.securityLevel < UserSecurityLevelType.ADMIN)
                return err;
            HttpWebRequest request = null;
            try
			{
                string sRequest = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}",
                                                this.IpAddPort, "com_cgi", "set",
                                                _conString.login, _conString.password, _conString.channel);

                string sRequestParams = this.GetPTZProtocolChanges(newConfig);

                request = HttpSource.GetWebRequest(sRequest + sRequestParams, this._conString, true, true);
                CameraResponse response = new CameraResponse(request);
                if (response.ResponseCode == HttpStatusCode.OK)
                    err = HHERR_CODE.OPERATION_COMPLETED;
            }
            catch (ThreadAbortException tae)
            {
                throw tae;
            }
            catch (Exception exc)
            {
                throw new CameraParamsReceptionException(this._conString, "PTZ", exc);
            }
            finally
            {
                if (request != null)
				{
                    request.Abort();
				}
            }

            return err;
        }

        /// <summary>
        /// Compares the first port configuration of the camera and of the new settings; an empty
        /// list makes First throw. For example, changing the baud rate to 19200 and flow control to
        /// Xon gives "&amp;Baudrate1=19200&amp;FlowCtrl1=Xon/Xoff".
        /// </summary>
        private string GetPTZProtocolChanges(PTZProtocolConfig newConfig)
        {
            PTZProtocolConfig curConfig = this.GetPTZProtocolConfig();

            PortConfiguration curZoomLensconfiguration =
                curConfig.PortConfigurationList.First();

            PortConfiguration newZoomLensconfiguration =
                newConfig.PortConfigurationList.First();

            string result = string.Empty;
            string macro = "&Address1={0}";
            if (curConfig.DeviceAddress != newConfig.DeviceAddress)
                result += string.Format(macro, newConfig.DeviceAddress);
            macro = "&Baudrate1={0}";
            if (curZoomLensconfiguration.BaudRate != newZoomLensconfiguration.BaudRate)
                result += string.Format(macro, newZoomLensconfiguration.BaudRate);
            macro = "&DataBits1={0}";
            if (curZoomLensconfiguration.DataBit != newZoomLensconfiguration.DataBit)
                result += string.Format(macro, newZoomLensconfiguration.DataBit);
            macro = "&CheckType1={0}";
            if (curZoomLensconfiguration.Check != newZoomLensconfiguration.Check)
                result += string.Format(macro, newZoomLensconfiguration.Check);
            macro = "&StopBits1={0}";
            if (curZoomLensconfiguration.StopBit != newZoomLensconfiguration.StopBit)
                result += string.Format(macro, newZoomLensconfiguration.StopBit);
            macro = "&FlowCtrl1={0}";
            if (curZoomLensconfiguration.FlowCtrl != newZoomLensconfiguration.FlowCtrl)
            {
                if (newZoomLensconfiguration.FlowCtrl == FlowControl.Xon)
                    result += string.Format(macro, "Xon/Xoff");
                else
                    result += string.Format(macro, newZoomLensconfiguration.FlowCtrl);
            }
            return result;
        }

        /// <summary>
        /// Acts only when the alarm turns on, an action is configured and input alarms are enabled.
        /// A preset action breaks any running tour and moves to the preset. A tour action does
        /// nothing if that tour is already running, otherwise it stops the current tour and starts
        /// the configured one.
        /// </summary>
        protected virtual void ptzAlarmEventBySensorDetection(bool isSensorAlarmOn)
        {
            if (!isSensorAlarmOn)
                return;
            try
            {
                if (this._ActionOnPTZEvent != null && this.isInputDetectionAlarmOn)
                {
                    if (this._ActionOnPTZEvent.GoToIfAlarmType == PresetTour.Preset)
                    {
                        if (ptzCtrl != null)
                        {
                            this.BreakTour();
                            ptzCtrl.GoToPreset(this._ActionOnPTZEvent.GoToIfAlarmNum);
                        }
                    }
                    else
                    {
                        if (this.TourStarted == this._ActionOnPTZEvent.GoToIfAlarmNum)
                            return;
                        this.StopTour();
                        this.ptzController.StartTour(this, this._ActionOnPTZEvent.GoToIfAlarmNum);
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                throw new AlarmPTZExecutingException(this._conString, exc);
            }
        }
        #endregion

        #region - Update firmware cameras
        /// <summary>
        /// Requires ADMIN, an existing file and a file name containing ".img.ROM". The file is
        /// posted in 4 KB chunks without write buffering, which is why ContentLength must be set
        /// before the request stream is opened. The reply is not read here, and awaitReconnectEvent
        /// is signalled once the body is written.
        /// </summary>
        public override void UpdateFirmware(string file)
        {
            if (securityLevel < UserSecurityLevelType.ADMIN)
                throw new PermissionRestrictionException(this._conString, securityLevel);

            var packageInfo = new FileInfo(file);
            if (packageInfo.Exists == false)
                throw new Peldatro.RecordFileStream.FileMissingException(file);
            if (!file.Contains(".img.ROM"))
                throw new Peldatro.Camera.UnknownFirmwareTypeException("*." + packageInfo.Extension);

            HttpWebRequest request = null;
            try
            {
                string sRequest = String.Format("http://{0}/cgi-bin/{1}?&user={2}&pwd={3}",
                    this.IpAddPort, "upgrade_cgi",
                    _conString.login, _conString.password);

                request = HttpSource.GetWebRequest(sRequest, this._conString, true, true);

                request.Method = "POST";
                request.AllowWriteStreamBuffering = false;
                request.ServicePoint.Expect100Continue = false;
                request.ContentLength = packageInfo.Length;
                request.ServicePoint.Expect100Continue = false;
                request.KeepAlive = true;

                using (var requestStream = request.GetRequestStream())
                using (var fileStream = new FileStream(packageInfo.FullName, FileMode.Open, FileAccess.Read))
                {
                    var buffer = new byte[4096];
                    int bytesRead = fileStream.Read(buffer, 0, buffer.Length);

                    while (bytesRead > 0)
                    {
                        requestStream.Write(buffer, 0, bytesRead);
                        bytesRead = fileStream.Read(buffer, 0, buffer.Length);
                    }
                }
                request.Timeout = 240000;
                //-------------
                awaitReconnectEvent.Set();
                //-------------
            }
            catch (Exception exc)
            {
                throw new FirwareUpdateException(this._conString, exc);
            }
        }

        /// <summary>
        /// Offers a single file filter for *.ROM files in the firmware file dialog.
        /// </summary>
        public override FirmwareType[] GetFirmwareTypes()
        {
            return new FirmwareType[] { new FirmwareType("DS_6D_4CH_HD (*.ROM)","*.ROM") };
        }
		#endregion
    }
}
