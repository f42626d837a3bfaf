/*
 * Manages a camera connection's lifecycle and device-level commands: opening and closing the
 * session, creating player and recorder objects, rebooting, resetting to factory defaults, cloning
 * and disposal. Connect first checks that the camera can be reached, then reads the system
 * configuration to pick the firmware path, fills camera info, hooks alarms and finally calls
 * base.Connect. Disconnect undoes this in independent steps and reports the combined result.
 * Reboot and SetDefaultParameter send a CGI request and then hand over to
 * DisconnectAndStartWaitingForAvialability. They share status, _conString, isReconnecting,
 * _needReboot, _needConnectFl and awaitReconnectEvent with the rest of the class.
 */
using System;
using Peldatro.Camera;
using System.Threading;
using VideoSource;
using System.Xml.XPath;
using System.Net;
using System.Text.RegularExpressions;
using Peldatro.WebSourceView;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.DifferentPublishExceptions;
using System.Runtime.Serialization;
using System.Security.Permissions;


namespace b900Cam.API
{
	public partial class CameraAPI : BSeriesBaseCamera, IAPITransmittedParameters, ITransmittedParameters
	{
		#region Functions

		/// <summary>
		/// Builds a player for the current profile once the stream state has settled. It polls
		/// every 100 ms and gives up after about 10 seconds. Only a state still at Connecting is
		/// treated as an error; one still at Disconnecting lets creation go ahead. A thread abort
		/// returns null instead of a player, and any other failure reaches the caller as
		/// VideoPlayerInitException.
		/// </summary>
		public override Peldatro.Player.IAMPlayer GetVideoPlayer()
		{
			Peldatro.Player.IAMPlayer player = null;
			try
			{
				DateTime dt = DateTime.Now;
				while (VideoStreamState == StreamState.Connecting ||
						   VideoStreamState == StreamState.Disconnecting)
				{
					Thread.Sleep(100);
					if ((DateTime.Now - dt).TotalSeconds > 10)
						break;
				}
				// For example, a state stuck at Connecting for 12 seconds ends the loop after
				// roughly 10 seconds and then throws here. The throw is inside the try, so the
				// catch blocks below decide how the error reaches the caller.
				if (VideoStreamState == StreamState.Connecting)
					throw new Peldatro.WebSourceView.UnknownStreamParamException(_conString);

				// Profiles are refreshed before CurrentProfile is read, so the player is built
				// from options the camera reports now rather than a cached list.
				RefreshAvailableProfiles();
				BSeriesVideoOptions videooptions = ((BSeriesProfile)CurrentProfile).ProfileOptions;
				// When the hardware title is in use, no software overlay is passed, which stops
				// the title from being drawn twice.
				VideoSource.IAMTextOverlay textOverlay = isHardwareTitleUsing ? null : specificParams.textOverlay;
				UpdateStreamInfo(videooptions);
				// Audio is requested if either audio or talk is on. Cropping is enabled only when
				// the CGI bit is set in the IsImageCropEnabled mask.
				player = new Peldatro.Player.GroundPlayer(_conString, streamInfo,
						textOverlay, videooptions, IsAudioOn || IsTalkOn,
						 (SpecialParams.IsImageCropEnabled & CropMode.CGI) == CropMode.CGI);
				// Firmware older than FirmwareVersion3Gen gets a variable actual resolution. When
				// the version is unknown (null), the player keeps its default.
				if (_FirmwareVersion != null)
					if(_FirmwareVersion < BCamModels.FirmwareVersion3Gen)
						((Peldatro.Player.GroundPlayer)player).IsActualResolutionVariable = true;
			}
			catch (System.Threading.ThreadAbortException)
			{
				// Отменяем открытие плеера
			}
			catch (Peldatro.Player.VideoPlayerInitException err)
			{
				throw err;
			}
			catch (Exception ex)
			{
				throw new Peldatro.Player.VideoPlayerInitException(_conString, ex);
			}
			return player;
		}
		/// <summary>
		/// Seeking in the recorder is enabled only when _camModel.ContainsIn matches the
		/// single-entry model list.
		/// </summary>
		public override IAMRecorder GetRecorder()
		{

			bool isSeek = _camModel.ContainsIn(new string[] { "B1710" });
			return new RecorderAPI(this, true, isAudioEnabled, isSeek);
		}
		/// <summary>
		/// Each call builds a new options object, so callers can change the returned connection
		/// string without affecting later calls.
		/// </summary>
		public override VideoSource.IAMDefaultConnectOptions GetDefaultConnectOptions()
		{
			VideoSource.IAMDefaultConnectOptions opt =
				new VideoSource.DefaultConnectOptions();
			ConString cs = new ConString();
			cs.ip = "192.168.0.99";
			cs.port = 5000;
			cs.HttpPort = 80;
			cs.RtspPort = 554;
			cs.login = "admin";
			cs.password = "admin";
			opt.DefaultConString = cs;
			return opt;
		}
		/// <summary>
		/// Requires an administrator session. With isNetworkSettingsNotChange true the softer
		/// factorydefault_cgi command is sent and the network settings are kept; otherwise
		/// hardfactorydefault_cgi is sent. The current login and password travel in the query
		/// string.
		/// </summary>
		public override void SetDefaultParameter(bool isNetworkSettingsNotChange = false)
 {
			CheckSecurityLevel(IsAdministrator);
			VideoSource.IAMDefaultConnectOptions opt = null;
			System.Net.HttpWebRequest request = null;
			CameraResponse resp = null;
			bool sltNotNeed = true;
			try
			{
				string cgi_name;
				opt = GetDefaultConnectOptions();
				cgi_name = isNetworkSettingsNotChange ? "factorydefault_cgi" : "hardfactorydefault_cgi";
				string url = String.Format("http://{0}/cgi-bin/{1}?user={2}&pwd={3}",
					_conString.HttpHost, cgi_name, _conString.login, _conString.password);
				request = HttpSource.GetWebRequest(url, _conString, NetworkTimeouts, true, sltNotNeed);
				resp = new CameraResponse(request, null);
				// A reply counts as failed if the HTTP code is not OK or if the body contains
				// "Request failed", even when the code is OK.
				if (resp.ResponseCode != System.Net.HttpStatusCode.OK ||
					resp.BodyLinesStr.IndexOf("Request failed") >= 0)
					throw new Peldatro.Camera.SetDefaultCameraParameterException(_conString);

				ConString cs;
				cs = opt.DefaultConString;
				// When the network settings are kept, only the credentials are replaced with the
				// defaults, and they are set on a clone rather than on the current object.
				// Otherwise the whole default connection string is used.
				if (isNetworkSettingsNotChange)
				{
					_conString = (ConString)(_conString.Clone());
					_conString.login = cs.login;		// Login и Password всегда не будут меняться в ходе данной операции
					_conString.password = cs.password;
				}
				else
					_conString = cs;
				// The cached camera info always becomes stale. The network block stays marked as
				// filled only when the network settings were kept.
				networkSettings.infoFilled = false;
				networkSettings.networkFilled = isNetworkSettingsNotChange;
				// _needReboot is true only for the length of this call. Disconnect does not reset
				// the status or security level while it is set.
				if (status == ConStatus.Connected || 
						status == ConStatus.WaitingForReboot)
				{
					_needReboot = true;
					DisconnectAndStartWaitingForAvialability(RebootInterval, ConnectInterval);
					_needReboot = false;
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				// The request is aborted only if it was created before the failure; the original
				// exception becomes the inner exception.
				if (request != null)
					request.Abort(resp);
				throw new Peldatro.Camera.SetDefaultCameraParameterException(_conString, ex);
			}
		}
		/// <summary>
		/// Return codes: HHNETERR_0 for success, for a device-type change that succeeded, or when
		/// already connected with an equal connection string. HHNETERR_1 when a reconnect is in
		/// progress (the request is remembered through _needConnectFl), when the type change fails,
		/// or on thread abort. HHERR_998 when the camera cannot be reached. HHNETERR_6 when the
		/// channel exceeds channelNum. Other failures throw CameraConnectionException.
		/// </summary>
		public override HHERR_CODE Connect(ConString connectingParams)
		{
			if ((connectingParams == null) || connectingParams.ip.IsNullOrEmpty())
			{
				status = ConStatus.Closed;
				throw new ArgumentNullException("connectingParams");
			}
			if (status == ConStatus.Connected && _conString.Equals(connectingParams))
				return HHERR_CODE.HHNETERR_0;
			if (status == ConStatus.Reconnecting)
			{
				_needConnectFl = true;
				isReconnecting = true;
				return HHERR_CODE.HHNETERR_1;
			}
			else
				status = isReconnecting ? ConStatus.Reconnection : ConStatus.Connecting;
			isReconnecting = false;
			conString = connectingParams;

			// For example, channel 3 waits 1500 ms and channel 0 does not wait at all.
			Thread.Sleep(500 * (int)_conString.channel);	// Это Для ситуации когда на канал запускается несколько потоков

			try
			{
				if (!IsAccessibleCamera(true))
				{
					_needConnectFl = true;
					status = ConStatus.Closed;
					return HHERR_CODE.HHERR_998;
				}

				// The system configuration is read once and used for both the firmware check and
				// the device-type check.
				BSeriesSystemOptions ss = (BSeriesSystemOptions)GetSysConfig();
				isIntermediateFirmware = IsIntermediateFirmware(ss);
				if (!isIntermediateFirmware)
				{
					isNeedDeviceTypeChange = IsDeviceTypeChange(ss);
					if (isNeedDeviceTypeChange)
					{
						// After a device-type change, the method returns without FillCamInfo,
						// alarm setup or base.Connect.
						if (PerformDeviceTypeChange(ss))
						{
							status = ConStatus.Connected; // Обязательно необходимо для успешного отключения
							return HHERR_CODE.HHNETERR_0;
						}
						else
						{
							status = ConStatus.Closed;
							return HHERR_CODE.HHNETERR_1;
						}
					}
				}

				FillCamInfo();
				// The check runs after FillCamInfo. A channel equal to channelNum is accepted;
				// only a greater value is rejected.
				if (_conString.channel > channelNum)
				{
					status = ConStatus.Closed;
					return HHERR_CODE.HHNETERR_6;
				}
				// The casts to object make these plain reference checks. Alarms are connected only
				// when a subscriber exists or the motion handler is needed.
				if ((object)motionDetectorAlarm != null || (object)inputAlarm != null || IsMotionDetectorHandlerNeeded)
					alarmConnect();
				base.Connect(_conString);

				status = ConStatus.Connected;
			}
			catch (ThreadAbortException)
			{
				return HHERR_CODE.HHNETERR_1;
			}
			catch (Exception ex)
			{
				_needConnectFl = true;
				status = ConStatus.Closed;
				throw new CameraConnectionException(_conString.ip, _conString.login, ex);
			}

			// The reconnect event is signalled and the pending flags are cleared only on the full
			// success path, not on any early return.
			awaitReconnectEvent.Set();

			_needReconnect = false;
			_needReboot = false;
			_needConnectFl = false;
			return HHERR_CODE.HHNETERR_0;
		}
		/// <summary>
		/// Returns at once if the status is already Opened. Every teardown step runs in its own
		/// try, so one failure does not stop the rest. Each failing step adds a bit: 1 for stream
		/// and audio, 2 for the source, 4 for alarms, 8 for the logon token, 16 for the status
		/// reset and 32 for profiles. For example, failed alarm and token steps give "Error code:
		/// 12".
		/// </summary>
		public override HHERR_CODE Disconnect()
		{
			if (_status == ConStatus.Opened)
				return HHERR_CODE.HHNETERR_0;
			int errorCode = 0;
			try
			{
				base.Disconnect();
				if (isAudioEnabled)
					StopAudio();
				if (isTalkEnabled)
					StopOutAudio();
			}
			catch (ThreadAbortException)
			{
			}
			catch
			{
				errorCode++;
			}
			try
			{
				cameraSourceDelete();
			}
			catch (ThreadAbortException)
			{
			}
			catch
			{
				errorCode += 2;
			}
			try
			{
				alarmDisconnect();
			}
			catch (ThreadAbortException)
			{
			}
			catch
			{
				errorCode += 4;
			}
			try
			{
				logonToken.Dispose();
			}
			catch (ThreadAbortException)
			{
			}
			catch
			{
				errorCode += 8;
			}
			// During a reboot, the security level and the status are left as they are.
			if (!_needReboot)
				try
				{
					this.securityLevel = 0;
					status = ConStatus.Opened;
				}
				catch (ThreadAbortException)
				{
				}
				catch
				{
					errorCode += 16;
				}
			try
			{
				if (this.availableProfiles != null)
				{
					this.availableProfiles.Clear();
					this.availableProfiles = null;
				}
				this.currentProfile = null;
			}
			catch (ThreadAbortException)
			{
			}
			catch
			{
				errorCode += 32;
			}
			// The PTZ controller is dropped even when earlier steps failed.
			_ptzCtrl = null;
			if (errorCode != 0)
				throw new CamDisconnectException(_conString, new Exception("Error code: " + errorCode));

			return HHERR_CODE.HHNETERR_0;
		}
		/// <summary>
		/// Ignored while reconnecting. Whether the camera was connected is captured before the
		/// request is sent. With sendRequestToDevice false, only the disconnect-and-wait part runs.
		/// Nothing further happens when the camera was not connected, and isReconnecting is set to
		/// false in that case.
		/// </summary>
		public override void Reboot(TimeSpan rebootInterval, TimeSpan connectInterval, bool sendRequestToDevice = true)
		{
			if (status == ConStatus.Reconnecting)
				return;
			bool isereboot = status == ConStatus.Connected;
			HttpWebRequest request = null;
			CameraResponse resp = null;
			if (sendRequestToDevice)
				try
				{
					string url = String.Format("http://{0}/cgi-bin/{1}?user={2}&pwd={3}",
						_conString.HttpHost, "restart_cgi", _conString.login, _conString.password);
					request = HttpSource.GetWebRequest(url, _conString, NetworkTimeouts, true, true);
					resp = new CameraResponse(request, null);
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception ex)
				{
					if (request != null)
						request.Abort(resp);
					throw new CameraRebootException(_conString, ex);
				}
			isReconnecting = isereboot;
			if (isereboot)
				DisconnectAndStartWaitingForAvialability(rebootInterval, connectInterval);
		}

		/// <summary>
		/// Copies through the protected copy constructor.
		/// </summary>
		public override object Clone()
		{
			return new CameraAPI(this);
		}
		#endregion

		/// <summary>
		/// Runs at most once, guarded by the disposed flag, which is checked both before and after
		/// base.Dispose. Stream and talk handlers are unsubscribed before their sources stop.
		/// Errors from the alarm listener and the camera source are swallowed, and each reference
		/// is cleared in finally.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposed)
				return;
			base.Dispose(disposing);
			if (!disposed)
			{
				if (alarmListener != null)
				{
					try
					{
						alarmListener.Dispose();
					}
					catch
					{
					}
					finally
					{
						alarmListener = null;
					}
				}
				lockAlarmListener = null;

				if (fileUploadProgressTimer != null)
				{
					fileUploadProgressTimer.Stop();
					fileUploadProgressTimer.Dispose();
					fileUploadProgressTimer = null;
				}

				cameraSourceDiscLockObj = null;
				if (cameraSource != null)
				{
					try
					{
						cameraSource.CameraStreamStateChanged -= new CameraStreamStateChangedHandler(cameraSource_CameraStreamStateChanged);
						cameraSource.NewFrame -= new CameraEventHandler(newFrameReceived);
						cameraSource.SignalToStop();
						cameraSource.Dispose();
					}
					catch
					{
					}
					finally
					{
						cameraSource = null;
					}
				}

				if (talkHandler != null)
				{
					talkHandler.AsyncError -= talkHandler_AsyncError;
					talkHandler.RawFrameReceived -= talkHandler_RawFrameReceived;
					talkHandler.Dispose();
					talkHandler = null;
				}
				_ptzCtrl = null;
				originalConfig = null;
				disposed = true;
			}
		}

		/// <summary>
		/// Lock objects are created after the base class initialises; Dispose later clears the
		/// alarm and camera-source locks.
		/// </summary>
		protected override void InitializeParams()
		{
			base.InitializeParams();
			audioLockObject = new object();
			lockAlarmListener = new object();
			cameraSourceDiscLockObj = new object();
		}
		/// <summary>
		/// Captures month, day, year, hour, minutes and optional seconds, then an optional
		/// two-digit ntp field and a server name made of word characters, dots or apostrophes.
		/// </summary>
		private Regex datetimeTemplate = new Regex(@"^(?<month>\d{1,2})\s(?<day>\d{1,2})\,\s(?<year>\d{4})\s*(?<hour>\d{1,2}):(?<minutes>\d{1,2}):(?<seconds>\d{1,2})*\s(?<ntp>\d{2})*\s(?<server>[\w'.']{1,})", RegexOptions.Compiled);

		#region Constructors

		/// <summary>
		/// Each constructor forwards unchanged to the base class.
		/// </summary>
		public CameraAPI(string camModel = null) : base(camModel) { }
		protected CameraAPI(BSeriesBaseCamera value) : base(value) { }
		public CameraAPI(ConString connectionString) : base(connectionString) { }
		public CameraAPI(Peldatro.NetworkDeviceInfo.DeviceInfo deviceInfo, uint channel) : base(deviceInfo, channel) { }
		public CameraAPI(ConString connectionString, uint channelNum, DVS_MACHINE_TYPE deviceType,
				 CameraNetworkSettings networkSettings, int deviceID) :
			base(connectionString, channelNum, deviceType, networkSettings, deviceID)
		{
		}
		/// <summary>
		/// Used for deserialization.
		/// </summary>
		public CameraAPI(SerializationInfo info, StreamingContext context) : base(info, context) { }
		#endregion
		#region Static
		/// <summary>
		/// Used as the predicate for CheckSecurityLevel in SetDefaultParameter.
		/// </summary>
		private static bool IsAdministrator(UserSecurityLevelType sl)
		{
			return sl == UserSecurityLevelType.Administrator;
		}
		/*
		 * Alarm Type=MotionDetection channel=0 date=2008-07-31 time=03:00:14
		 * Ch_0 DetectArea3_AlarmLevel=0        DetectArea2_AlarmStatus=0         DetectArea2_AlarmLevel=0         DetectArea1_AlarmStatus=0         DetectArea0_AlarmStatus=0         DetectArea3_AlarmStatus=0         DetectArea1_AlarmLevel=0         DetectArea0_AlarmLevel=0       
		 */
		private static Regex motionAlarmRegex = new Regex(@"Alarm Type=MotionDetection channel=(\d) date=(\d+)-(\d+)-(\d+) time=(\d+):(\d+):(\d+)");
		/// <summary>
		/// Matches single-digit channel and area numbers, and needs exactly two spaces between the
		/// status and level fields. The motion and sensor patterns capture channel, year, month,
		/// day, hour, minute and second, in that order.
		/// </summary>
		private static Regex motionDetectAreaRegex = new Regex(@"Ch_(\d) DetectArea(\d)_AlarmStatus=(\d+)  DetectArea(\d)_AlarmLevel=(\d+)");
		private static Regex sensorAlarmRegex = new Regex(@"Alarm Type=SensorAlarm channel=(\d) date=(\d+)-(\d+)-(\d+) time=(\d+):(\d+):(\d+)");
		#endregion
	}
}
