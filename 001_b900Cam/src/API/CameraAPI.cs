/*
 * Reads and writes camera settings over HTTP requests to the camera's cgi-bin endpoints, and over
 * a network settings object with separate Ethernet, Wi-Fi, LTE, DDNS and VPN sections. Image
 * options, RTSP and single-sensor input settings each go out as one query string built from
 * _conString. Replies are judged by HTTP status and by marker text in the body. Reading the
 * network configuration records which interface the connection runs through in _connectionMethod,
 * and writing it later relies on that field, so GetNetworkConfig must run before SetNetworkConfig.
 * Motion detection work is passed to MotionDetectorFunctions after this class copies its own
 * settings into it.
 */
using System;
using System.Collections;
using System.Drawing.Imaging;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

using b900Cam.Support;

using VideoSource;

using Peldatro.AudioFilter;
using Peldatro.Camera;
using Peldatro.Camera.Interfaces;
using Peldatro.Camera.NetworkSettings;
using Peldatro.MotionDetection;
using Peldatro.MotionDetection.MotionSources;
using Peldatro.Net;
using Peldatro.NetworkDeviceInfo;
using Peldatro.Structure;
using Peldatro.WebSourceView;
using Peldatro.BSeries;
using Peldatro.BSeries.CamSettings;

using b900Cam.NetworkSettings;

namespace b900Cam.API
{
	/// <summary>
	/// Summary description for CameraAPI.
	/// </summary>
	public partial class CameraAPI : BSeriesBaseCamera, IAPITransmittedParameters
	{
		#region IAPITransmittedParameters Members

		/// <summary>
		/// Sends all image options in a single videoparameter_cgi "set" request. A parameter is
		/// added only when the model's capability table supports it. A value that is not a
		/// BSeriesImageOptions fails the cast, and the failure comes back wrapped in
		/// CameraParamsSetException.
		/// </summary>
		protected override HHERR_CODE SendImageOptions2Camera(IAMImageOptions value)
		{
			HttpWebRequest req = null;
			CameraResponse response = null;
			HHERR_CODE err = HHERR_CODE.Ok;

			try
			{
				BSeriesImageOptions imgOptions = (BSeriesImageOptions)value;

				string url = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}",
										   _conString.HttpHost, "videoparameter_cgi", "set", _conString.login, _conString.password, _conString.channel);
				
				// The capability table depends on both the camera model and the firmware, so two
				// cameras of one model can accept different parameter sets.
				ImageOptionsStandart strt = ImageOptionsStandart.Distribute(_camModel, FirmwareVersion as BSeriesFirmwareVersion);
				if (strt.BrightnessSupported)
				{
					// Each value is passed to Helper.Scaling along with the shared
					// maxValueParamImageOptions and this model's own maximum for that parameter,
					// so every parameter is scaled to its own limit.
					url += String.Format("&Brightness={0}", Helper.Scaling(imgOptions.Brightness, maxValueParamImageOptions, strt.BrightnessMax));
				}
				if (strt.ContrastSupported)
				{
					url += String.Format("&Contrast={0}", Helper.Scaling(imgOptions.Contrast, maxValueParamImageOptions, strt.ContrastMax));
				}
				if (strt.SaturationSupported)
				{
					url += String.Format("&Saturation={0}", Helper.Scaling(imgOptions.Saturation, maxValueParamImageOptions, strt.SaturationMax));
				}
				if (strt.AcutanceSupported)
				{
					url += String.Format("&Acutance={0}", Helper.Scaling(imgOptions.Acutance, maxValueParamImageOptions, strt.AcutanceMax));
				}
				if (strt.HueSupported)
				{
					// The camera takes Hue under the query name Chroma.
					url += String.Format("&Chroma={0}", Helper.Scaling(imgOptions.Hue, maxValueParamImageOptions, strt.HueMax));
				}
				if (strt.GammaSupported)
				{
					url += String.Format("&Gamma={0}", Helper.Scaling(imgOptions.Gamma, maxValueParamImageOptions, strt.GammaMax));
				}
				if (strt.WBRedSupported)
				{
					url += String.Format("&Red={0}", Helper.Scaling(imgOptions.WBRed, maxValueParamImageOptions, strt.WBRedMax));
				}
				if (strt.WBBlueSupported)
				{
					url += String.Format("&Blue={0}", Helper.Scaling(imgOptions.WBBlue, maxValueParamImageOptions, strt.WBBlueMax));
				}
				if (strt.WBGreenSupported)
				{
					url += String.Format("&Green={0}", Helper.Scaling(imgOptions.WBGreen, maxValueParamImageOptions, strt.WBGreenMax));
				}

				req = HttpSource.GetWebRequest(url, _conString, (IRequestTimeout)NetworkTimeouts, true, true);

				response = new CameraResponse(req, null);

				// The camera can answer 200 and still report "Request failed" in the body, so both
				// checks are needed before the call counts as Ok.
				if (response.ResponseCode != HttpStatusCode.OK ||
					response.BodyLinesStr.IndexOf("Request failed") >= 0)
				{
					err = HHERR_CODE.ErrorUnkn;
				}
			}
			catch (ThreadAbortException)
			{
				err = HHERR_CODE.ErrorUnkn;
			}
			catch (Exception ex)
			{
				// The request is aborted so its connection is released. response is still null if
				// the CameraResponse constructor itself threw.
				if (req != null)
					req.Abort(response);

				throw new CameraParamsSetException(_conString, "SendImageOptions2Camera", ex);
			}

			return err;
		}

		/// <summary>
		/// Получить изображение
		/// </summary>
		/// <param name="imageData">Полученное по запросу изображение</param>
		/// <param name="resolution">Разрешение</param>
		/// <param name="timeout">Таймаут в секундах, по окончанию которого считается, что сервер не отвечает. timeout = -1 - в камере не будут использованны таймауты</param>
		/// imageFormat: imaScaling = 0; imaCompressionRate = 1; imaNoNoise = 2; noVideoLostImage = 3;
		/// <returns>ErrorUnkn, Ok, NotEnoughData</returns>
		public override int GetImage(ref byte[] imageData, ImageFormat imageFormat = null, VideoResolution resolution = null, int timeout = -1)
		{
			// Passes all arguments straight to GetImageAPI, so the timeout of -1 and the null
			// format and resolution defaults keep the meaning that method gives them.
			return GetImageAPI(ref imageData, imageFormat, resolution, timeout);

		}

		#endregion

		/// <summary>
		/// Both arguments are ignored: the returned settings object is always the API-backed one
		/// bound to this camera.
		/// </summary>
		protected override BSeriesNetworkSettings CreateNetworkSettings(String deviceModel, FirmwareVersion firmwareVersion)
		{
			return new BSeriesAPINetworkSettings(this);
		}

		//получить сетевые настройки у камеры (3)
		#region GetNetworkConfig

		/// <summary>
		/// Извлекает параметры соединения от камеры.
		/// </summary>
		/// <returns>Параметры соединения</returns>
		public override IAMNetworkOptions GetNetworkConfig()
		{
			// Basic addressing is read for every user. DDNS and VPN settings are read only at
			// Administrator level and otherwise keep their defaults. A thread abort skips the
			// catch-all, so the options may come back only partly filled.
			NetworkOptions netWorkOptions = new NetworkOptions();

			try
			{
				getNetworkParameters(ref netWorkOptions);

				if (securityLevel == UserSecurityLevelType.Administrator)
				{
					getDDNSParameters(ref netWorkOptions);

					getVPNParameters(ref netWorkOptions);
				}

				netWorkOptions.Protocol = Protocol;
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				throw new CameraParamsReceptionException(_conString, "GetNetworkConfig", ex, "");
			}

			return netWorkOptions;
		}

		/// <summary>
		/// Fills value from the Ethernet settings first, then works out which interface carries the
		/// current connection by comparing each interface's address with _conString.ip. The result
		/// is kept in _connectionMethod for setNetworkParameters. Example: if the connection
		/// address matches the Wi-Fi address, the Wi-Fi addressing overwrites the Ethernet values,
		/// but WebPort and DataPort stay as read from Ethernet.
		/// </summary>
		void getNetworkParameters(ref NetworkOptions value)
		{
			IEthernetSettings settings = networkSettingsNew.GetEthernetSettings();

			value.IP = settings.IPAddress;
			// Nullable fields are copied only when present, so absent ports keep the defaults of
			// NetworkOptions.
			if (settings.WebPort.HasValue)
			{
				value.WebPort = settings.WebPort.Value;
			}
			if (settings.DataPort.HasValue)
			{
				value.DataPort = settings.DataPort.Value;
			}
			value.MAC = settings.MacAddress;
			value.Subnet = settings.SubnetMask;
			value.Gateway = settings.Gateway;
			value.DNS = settings.DNS1;
			value.DNS2 = settings.DNS2;

			bool isEthernet = settings.IPAddress == _conString.ip;

			if (isEthernet)
			{
				_connectionMethod = ConnectionMethods.Ethernet;

				if (settings.DHCPOn.HasValue)
				{
					value.DHCPOn = settings.DHCPOn.Value;
				}
				if (settings.DHCPOnDefault.HasValue)
				{
					value.DefaultDHCPOn = settings.DHCPOnDefault.Value;
				}
			}
			else
			{
			    // When the address is not the Ethernet one and _connectionMethod is still Unknown,
			    // no other interface is checked: value keeps the Ethernet data and the method
			    // stays Unknown.
			    if (_connectionMethod != ConnectionMethods.Unknown)
			    {
			        IWiFiSettings wifiSettings = networkSettingsNew.IsWiFiSupported
			                                         ? networkSettingsNew.GetWiFiSettings()
			                                         : null;
			        if (wifiSettings != null && wifiSettings.Enabled && wifiSettings.Exists &&
			            wifiSettings.IPAddress == _conString.ip)
			        {
			            _connectionMethod = ConnectionMethods.WiFi;

			            // A Wi-Fi section with no MAC gets a copy of the Ethernet MAC. The clone
			            // keeps the two settings objects from sharing one array.
			            if (wifiSettings.MacAddress == null)
			            {
			                // не бог весь какой способ задания MAC-адреса, тем не менее
			                wifiSettings.MacAddress = (byte[])settings.MacAddress.Clone();
			            }

			            value.IP = wifiSettings.IPAddress;
			            value.MAC = wifiSettings.MacAddress;
			            value.Subnet = wifiSettings.SubnetMask;
			            value.Gateway = wifiSettings.Gateway;
			            value.DNS = wifiSettings.DNS1;
			            value.DNS2 = wifiSettings.DNS2;
			            if (wifiSettings.DHCPOn.HasValue)
			            {
			                value.DHCPOn = wifiSettings.DHCPOn.Value;
			            }
			        }
			        else
			        {
			            IMobileSettings mobileSettings = networkSettingsNew.IsLTESupported
			                                                 ? networkSettingsNew.GetLTESettings()
			                                                 : null;
			            if (mobileSettings != null && mobileSettings.Enabled && mobileSettings.Exists &&
			                mobileSettings.IPAddress == _conString.ip)
			            {
			                _connectionMethod = ConnectionMethods.Mobile;
			                value.IP = mobileSettings.IPAddress;
			                value.MAC = mobileSettings.MacAddress;
			                value.Subnet = mobileSettings.SubnetMask;
			                value.Gateway = mobileSettings.Gateway;
			                value.DNS = mobileSettings.DNS1;
			                value.DNS2 = mobileSettings.DNS2;
			            }
			            else
			            {
			                // No interface owns the connection address, so the camera is treated
			                // as reached through port forwarding or a proxy. The address and ports
			                // the client actually uses are reported in place of the camera's own.
			                _connectionMethod = ConnectionMethods.PortFordwardProxy;
			                value.IP = _conString.ip;
			                value.WebPort = _conString.HttpPort;
			                value.DataPort = _conString.port;
			            }
			        }
			    }
			}
		}

		void getDDNSParameters(ref NetworkOptions value)
		{
			// Cameras without DDNS support leave the DDNS fields of value untouched. The same
			// holds for VPN below.
			if (!networkSettingsNew.IsDDNSSupported)
				return;

			IDDNSSettings settings = networkSettingsNew.GetDDNSSettings();

			value.DDNSProvider = settings.Provider;

			value.DDNSOn = settings.Enabled;
			value.DDNSRegname = settings.UserName;
			value.DDNSPass = settings.Password;
			value.DDNSDomainName = settings.DomainName;

			if (settings.ServerPort.HasValue)
			{
				value.DDNSServerPort = settings.ServerPort.Value;
			}

			if (settings.MapDataPort.HasValue)
			{
				value.DDNSDataPort = settings.MapDataPort.Value;
			}

			if (settings.MapWebPort.HasValue)
			{
				value.DDNSWebPort = settings.MapWebPort.Value;
			}
		}

		void getVPNParameters(ref NetworkOptions value)
		{
			if (!networkSettingsNew.IsVPNSupported)
				return;

			IVPNSettings settings = networkSettingsNew.GetVPNSettings();

			value.VPNOn = settings.Enabled;
			value.VPNServer = settings.ServerURL;
			value.VPNLogin = settings.UserName;
			value.VPNPassword = settings.Password;
			value.VPNIP = settings.IPAddress;
		}

		#endregion

		//задать сетевые настройки камеры (3))
		#region SetNetworkConfig

		/// <summary>
		/// Устанавливает сетевые параметры камеры.
		/// </summary>
		/// <param name="value">Параметры соединения</param>
		public override void SetNetworkConfig(IAMNetworkOptions value)
		{
			// The null and Administrator checks run outside the try, so their exceptions reach the
			// caller unwrapped. DDNS and VPN are written first, then the interface addressing, and
			// only then are the stored parameters updated and listeners notified.
			if (value == null) 
				throw new ArgumentNullException();

			CheckSecurityLevel(sl => sl == UserSecurityLevelType.Administrator);

			try
			{
				// Any IAMNetworkOptions that is not a NetworkOptions fails this cast and comes
				// back as CameraParamsSetException.
				NetworkOptions networkOptions = (NetworkOptions)value;

				setDDNSParameters(networkOptions);

				setVPNParameters(networkOptions);

				setNetworkParameters(networkOptions);

				UpdateParams(networkOptions.Clone());

				this.SendCameraSettingsChanged(networkOptions);

				// If _needReboot was left set by an earlier step, the camera is disconnected, its
				// return is awaited using RebootInterval and ConnectInterval, and the flag is
				// cleared so the next call does not wait again.
				if (_needReboot)
				{
					DisconnectAndStartWaitingForAvialability(RebootInterval, ConnectInterval);
					_needReboot = false;
				}

			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				throw new CameraParamsSetException(_conString, "SetNetworkConfig", ex);
			}
		}

		/// <summary>
		/// Writes the addressing only to the interface found by the last getNetworkParameters call.
		/// When that method is Unknown or PortFordwardProxy, no addressing is written and only the
		/// ports below are sent.
		/// </summary>
		void setNetworkParameters(NetworkOptions value)
		{
			//предполагается, что _connectionMethod взят из getNetworkParameters

			if (_connectionMethod == ConnectionMethods.Ethernet)
			{
				if (networkSettingsNew.IsEthernetSupported)
				{
					IEthernetSettings settings = networkSettingsNew.GetEthernetSettings();

					settings.IPAddress = value.IP;
					settings.SubnetMask = value.Subnet;
					settings.Gateway = value.Gateway;
					settings.DNS1 = value.DNS;
					settings.DNS2 = value.DNS2;

					settings.DHCPOn = value.DHCPOn;

					// A port outside 0..65535 makes Convert.ToUInt16 throw OverflowException,
					// which SetNetworkConfig wraps.
					settings.WebPort = Convert.ToUInt16(value.WebPort);
					// With no DataPort given, the camera keeps its current data port.
					if (value.DataPort != null)
					{
						settings.DataPort = Convert.ToUInt16(value.DataPort.Value);
					}

					networkSettingsNew.SetEthernetSettings(settings);
				}
			}
			else if (_connectionMethod == ConnectionMethods.WiFi)
			{
				if (networkSettingsNew.IsWiFiSupported)
				{
					IWiFiSettings settings = networkSettingsNew.GetWiFiSettings();

					settings.IPAddress = value.IP;
					settings.SubnetMask = value.Subnet;
					settings.Gateway = value.Gateway;
					settings.DNS1 = value.DNS;
					settings.DNS2 = value.DNS2;

					settings.DHCPOn = value.DHCPOn;

					networkSettingsNew.SetWiFiSettings(settings);
				}
			}
			else if (_connectionMethod == ConnectionMethods.Mobile)
			{
				if (networkSettingsNew.IsLTESupported)
				{
					IMobileSettings settings = networkSettingsNew.GetLTESettings();

					settings.IPAddress = value.IP;
					settings.SubnetMask = value.Subnet;
					settings.Gateway = value.Gateway;
					settings.DNS1 = value.DNS;
					settings.DNS2 = value.DNS2;

					networkSettingsNew.SetLTESettings(settings);
				}
			}

			//порты задаются всегда, т.к. сетевые настройки целиком посылаются в камеру
			if (_connectionMethod != ConnectionMethods.Ethernet)
			{
				if (networkSettingsNew.IsEthernetSupported)
				{
					IEthernetSettings settings = networkSettingsNew.GetEthernetSettings();

					settings.WebPort = Convert.ToUInt16(value.WebPort);
					if (value.DataPort != null)
					{
						settings.DataPort = Convert.ToUInt16(value.DataPort.Value);
					}

					networkSettingsNew.SetEthernetSettings(settings);
				}
			}				
		}

		/// <summary>
		/// Overwrites every DDNS field from value, whether or not the caller changed it. Unlike the
		/// Ethernet data port, these ports are converted with no null check.
		/// </summary>
		void setDDNSParameters(NetworkOptions value)
		{
			if (!networkSettingsNew.IsDDNSSupported)
				return;

			IDDNSSettings settings = networkSettingsNew.GetDDNSSettings();

			settings.Enabled = value.DDNSOn;
			settings.Provider = value.DDNSProvider;
			settings.UserName = value.DDNSRegname;
			settings.Password = value.DDNSPass;
			settings.DomainName = value.DDNSDomainName;

			settings.ServerPort = Convert.ToUInt16(value.DDNSServerPort);

			settings.MapDataPort = Convert.ToUInt16(value.DDNSDataPort);
			settings.MapWebPort = Convert.ToUInt16(value.DDNSWebPort);

			networkSettingsNew.SetDDNSSettings(settings);
		}

		/// <summary>
		/// Overwrites every VPN field from value and sends the whole section back.
		/// </summary>
		void setVPNParameters(NetworkOptions value)
		{
			if (!networkSettingsNew.IsVPNSupported)
				return;

			IVPNSettings settings = networkSettingsNew.GetVPNSettings();

			settings.Enabled = value.VPNOn;
			settings.ServerURL = value.VPNServer;
			settings.UserName = value.VPNLogin;
			settings.Password = value.VPNPassword;
			settings.IPAddress = value.VPNIP;

			networkSettingsNew.SetVPNSettings(settings);
		}

		#endregion

		//получить настройки RTSP (3)
		#region GetRTSPConfig

		public override RTSPConfig GetRTSPConfig()
		{
			HttpWebRequest req = null;
			CameraResponse response = null;
			RTSPConfig newRTSPConfig = new RTSPConfig();

			try
			{
				// Reads the RTSP settings with an rtsp_cgi "get" request. A key missing from the
				// reply leaves that field at its RTSPConfig default.
				string url = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
										   _conString.HttpHost, "rtsp_cgi", "get", _conString.login, _conString.password);

				req = HttpSource.GetWebRequest(url, _conString, (IRequestTimeout)NetworkTimeouts, true, true);

				response = new CameraResponse(req, null);

				if (response.ResponseCode != HttpStatusCode.OK ||
					response.BodyLinesStr.IndexOf("Request failed") >= 0)
				{
					Exception ex = null;

					// A login failure is recognised case-insensitively in the body and attached as
					// the inner exception. The exception thrown below is then caught by the
					// catch-all further down and wrapped once more under the name GetRTSPConfig.
					if (response.BodyLinesStr.ToLower().Contains("user or password error"))
					{
						ex = new CameraConnectParamsInvalidException(_conString);
					}

					throw new CameraParamsReceptionException(_conString, "Getting fail", ex, "");
				}

				string currentName = string.Empty;

				currentName = "rtspswitch";
				if (response.BodyLines.Contains(currentName))
				{
					// Only the word "open", in any case, means on. Any other value reads as off.
					newRTSPConfig.RTSPOn = response.BodyLines[currentName].ToString().ToLower() == "open";
				}

				currentName = "rtspport";
				if (response.BodyLines.Contains(currentName))
				{
					// A port value that is not numeric or does not fit 16 bits throws, and the
					// catch-all turns it into CameraParamsReceptionException.
					newRTSPConfig.RTSPPort = Convert.ToUInt16(response.BodyLines[currentName].ToString());
				}

				currentName = "rtspauth";
				if (response.BodyLines.Contains(currentName))
				{
					newRTSPConfig.RTSPAuthorization = response.BodyLines[currentName].ToString().ToLower() == "open";
				}
			}
			catch (ThreadAbortException)
			{ }
			catch (Exception ex)
			{
				if (req != null)
					req.Abort(response);
				throw new CameraParamsReceptionException(_conString, "GetRTSPConfig", ex, "");
			}

			return newRTSPConfig;
		}

		#endregion

		//задать настройки RTSP (3)
		#region SetRTSPConfig

		public override HHERR_CODE SetRTSPConfig(RTSPConfig value)
		{
			// Requires Administrator before any request is built. The two switches go out as open
			// or close, and the port goes out as plain text.
			CheckSecurityLevel(sl => sl == UserSecurityLevelType.Administrator);

			HttpWebRequest req = null;
			CameraResponse response = null;
			HHERR_CODE err = HHERR_CODE.Ok;

			try
			{
				string url = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}",
										   _conString.HttpHost, "rtsp_cgi", "set", _conString.login, _conString.password);

				url += String.Format("&RtspSwitch={0}", 
				    value.RTSPOn
				        ? "open"
				        : "close");

				url += String.Format("&RtspAuth={0}", 
				    value.RTSPAuthorization
				        ? "open"
				        : "close");

				url += String.Format("&RtspPort={0}", value.RTSPPort.ToString());

				req = HttpSource.GetWebRequest(url, _conString, (IRequestTimeout)NetworkTimeouts, true, true);

				response = new CameraResponse(req, null);

				if (response.ResponseCode != HttpStatusCode.OK ||
					response.BodyLinesStr.IndexOf("Request failed") >= 0)
				{
					err = HHERR_CODE.ErrorUnkn;
				}
				else if (status == ConStatus.Ok || status == ConStatus.OkChangeDefaultPW)
				{
					if (response.BodyLinesStr.IndexOf("Device is rebooting") >= 0)
					{
						_needReboot = true;
						DisconnectAndStartWaitingForAvialability(RebootInterval, ConnectInterval);
						_needReboot = false;
					}
				}
			}
			catch (ThreadAbortException)
			{
				err = HHERR_CODE.ErrorUnkn;
			}
			catch (Exception ex)
			{
				if (req != null)
					req.Abort(response);
				throw new CameraParamsSetException(_conString, "SetRTSPConfig", ex);
			}

			return err;
		}

		#endregion

		#region SetOutputPinState

		public override HHERR_CODE SetOutputPinState(bool close, int numberContact = 0)
		{
			// Always returns Ok when no exception occurs. Unlike the other setters, it re-throws a
			// thread abort instead of swallowing it.
			CheckSecurityLevel(sl => sl == UserSecurityLevelType.Administrator);

			try
			{
				// The request timeout is looked up for this camera's address in NetworkTimeouts
				// and passed to SetOutputPinStateRequest.
				int reqTimeout = ((IRequestTimeout)NetworkTimeouts).GetRequestTimeoutByIP(conString.ip);
				SetOutputPinStateRequest(numberContact, close, reqTimeout);
			}
			catch (ThreadAbortException)
			{ throw; }
			catch (Exception ex)
			{
				throw new CameraParamsSetException(_conString, "SetOutputPinState", ex);
			}
			return HHERR_CODE.Ok;
		}

		#region GetAlarmInfo

		protected override void CheckAlarmStatus(out bool isMotionAlarmOn, out bool isInputAlarmOn, out bool isAudioAlarmOn)
		{
			// The audio flag comes from the local audio detector. Motion and input flags stay
			// false when there is no alarm listener.
			isMotionAlarmOn = false;
			isInputAlarmOn = false;
			isAudioAlarmOn = audioDetector != null && audioDetector.IsRaised;
			
			if (alarmListener == null)
				return;

			// These listener types already track both alarm states, so no request is sent to the
			// camera.
			if (alarmListener is EventListenerMultichannel ||
				alarmListener is Peldatro.AlarmListeners.AbstractAlarmListener)
			{
				isMotionAlarmOn = alarmListener.IsMotionDetectionRaised;
				isInputAlarmOn = alarmListener.IsInputSensorRaised;
			}
			else
			try
			{
				ALARM_STATUS_OUTPUT retVal = getAlarmInfo();
				// A status value of exactly 1 means raised. Any other value reads as not raised.
				isMotionAlarmOn = retVal.statusMotionAlarm == 1;
				isInputAlarmOn = retVal.statusSensorAlarm == 1;
			}
			catch
			{ }
		}

		#endregion

		#endregion


		#region GetMotionDetectorConfig

		public override MotionDetectorConfig GetMotionDetectorConfig()
		{
			// Copies three local settings into MotionDetectorFunctions before delegating, writing
			// only those that differ. The maximum resolution is taken from the first available
			// profile, so AvailableProfiles must be non-empty and hold BSeriesProfile items.
			if (MotionDetectorFunctions.MaxVideoResolution != ((BSeriesProfile)AvailableProfiles[0]).ProfileOptions.Resolution)
			{
				MotionDetectorFunctions.MaxVideoResolution = ((BSeriesProfile)AvailableProfiles[0]).ProfileOptions.Resolution;
			}
			if (MotionDetectorFunctions.ProgramMotionDetectionDelay != ProgramMotionDetectionDelay)
			{
				MotionDetectorFunctions.ProgramMotionDetectionDelay = ProgramMotionDetectionDelay;
			}
			if (MotionDetectorFunctions.NetworkTimeouts != NetworkTimeouts)
			{
				MotionDetectorFunctions.NetworkTimeouts = NetworkTimeouts;
			}

			return MotionDetectorFunctions.GetMotionDetectorConfig();
		}

		#endregion

		#region SetMotionDetectorConfig

		public override void SetMotionDetectorConfig(MotionDetectorConfig value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			CheckSecurityLevel(sl => sl == UserSecurityLevelType.Administrator);

			// The delay can change while the configuration is applied, so it is copied back
			// afterwards. The alarm state is reset so the old state does not carry over to the new
			// settings.
			MotionDetectorFunctions.SetMotionDetectorConfig(value);

			ProgramMotionDetectionDelay = MotionDetectorFunctions.ProgramMotionDetectionDelay;

			alarmReset();
		}
		
		#endregion

		#region GetSensorConfig

		/// <summary>
		/// Gets the sensor config.
		/// </summary>
		/// <returns></returns>
		public override BSeriesSensorConfig GetSensorConfig()
		{
			// Cameras with several sensors use the multi-sensor path. Otherwise the single sensor
			// is read through sensor_cgi on the configured channel.
			if (CamSupportFunctions.IsMultipleSensorSupported)
			{
				return GetMultiSensorConfig();
			}

			HttpWebRequest req = null;
			CameraResponse response = null;
			BSeriesSensorConfig curConfigSensor = new BSeriesSensorConfig();

			try
			{
				string url = String.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}", _conString.HttpHost, "sensor_cgi", "get", _conString.login, _conString.password, _conString.channel);

				req = HttpSource.GetWebRequest(url, _conString, (IRequestTimeout)NetworkTimeouts, true, true);
				response = new CameraResponse(req, null);

				if (response.ResponseCode != HttpStatusCode.OK ||
					response.BodyLinesStr.IndexOf("Request failed") >= 0)
				{
					throw new CameraParamsReceptionException(_conString, "Getting fail", "");
				}

				// The lowercased body is split into name=value pairs of word characters. Example:
				// "DetectSwitch=Open" becomes key "detectswitch" with value "open". A value
				// holding other characters is cut at the first one. A repeated name makes
				// Hashtable.Add throw, and that is wrapped as CameraParamsReceptionException.
				Regex reg = new Regex(@"(\w+)=(\w+)");
				MatchCollection mathing = reg.Matches(response.BodyLinesStr.ToLower());
				Hashtable newPairs = new Hashtable();
				foreach (Match mathItem in mathing)
				{
					string paramName = mathItem.Groups[1].Value.ToString();
					string paramValue = mathItem.Groups[2].Value.ToString();
					newPairs.Add(paramName, paramValue);
				}

				string currentName = string.Empty;

				// Only the number of schedule sections and their names are taken from the model
				// defaults. Times and switches come from the reply.
				SensorOptionsStandart soptStandarad = SensorOptionsStandart.Distribute(_camModel);

				currentName = "detectswitch";
				if (newPairs.Contains(currentName))
				{
					curConfigSensor.IsSensorOn = newPairs[currentName].ToString() == "open";
				}

				currentName = "sensortype";
				if (newPairs.Contains(currentName))
				{
					// The value is already lowercased. An unknown sensor type falls back to NO.
					switch (newPairs[currentName].ToString().ToLower())
					{
						case "normalopen":
							curConfigSensor.SensorType = SensorType.NO;
							break;
						case "normalclose":
							curConfigSensor.SensorType = SensorType.NC;
							break;
						default:
							curConfigSensor.SensorType = SensorType.NO;
							break;
					}
				}

				currentName = "outputswitch";
				if (newPairs.Contains(currentName))
				{
					curConfigSensor.AlarmLinkage.OutputSwitch = newPairs[currentName].ToString() == "open";
				}

				currentName = "outputduration";
				if (newPairs.Contains(currentName))
				{
					curConfigSensor.AlarmLinkage.OutputDuration = Convert.ToInt32(newPairs[currentName].ToString());
				}

				curConfigSensor.WeeklySchedule = new Hashtable();
				for (int i = 0; i < soptStandarad.WeeklyScheduleDefault.Count; i++)
				{
					ScheduleElement defaultSection = (ScheduleElement)soptStandarad.WeeklyScheduleDefault[i];

					// Each period starts at midnight on a fixed date, and minutes and hours are
					// added to it. Example: time1_bgnhour=8 and time1_bgnminute=30 give 08:30. A
					// missing key leaves that part at zero.
					DateTime bgnTime = new DateTime(2000, 1, 1);
					DateTime endTime = new DateTime(2000, 1, 1);
					bool isUse = false;

					currentName = string.Format("time{0}_bgnminute", i + 1);
					if (newPairs.Contains(currentName))
					{
						bgnTime = bgnTime.AddMinutes(Convert.ToInt32(newPairs[currentName].ToString()));
					}

					currentName = string.Format("time{0}_bgnhour", i + 1);
					if (newPairs.Contains(currentName))
					{
						bgnTime = bgnTime.AddHours(Convert.ToInt32(newPairs[currentName].ToString()));
					}

					currentName = string.Format("time{0}_endminute", i + 1);
					if (newPairs.Contains(currentName))
					{
						endTime = endTime.AddMinutes(Convert.ToInt32(newPairs[currentName].ToString()));
					}

					currentName = string.Format("time{0}_endhour", i + 1);
					if (newPairs.Contains(currentName))
					{
						endTime = endTime.AddHours(Convert.ToInt32(newPairs[currentName].ToString()));
					}

					// Unlike the time keys, the switch key has no underscore before "switch".
					currentName = string.Format("time{0}switch", i + 1);
					if (newPairs.Contains(currentName))
					{
						isUse = newPairs[currentName].ToString() == "open";
					}

					// Entries are keyed by the zero-based index i, while the camera's keys count
					// from 1.
					curConfigSensor.WeeklySchedule.Add(i, new ScheduleElement(bgnTime, endTime, isUse) { Name=defaultSection.Name});
				}

				// The delay is the local ProgramInputDetectionDelay, not a value read from the
				// camera.
				curConfigSensor.ProgramSensorDelay = ProgramInputDetectionDelay;
			}
			catch (ThreadAbortException)
			{ }
			catch (Exception ex)
			{
				if (req != null)
					req.Abort(response);

				throw new CameraParamsReceptionException(_conString, "GetSensorConfig", ex, "");
			}

			return curConfigSensor;
		}

		#endregion

	}
}
