/*
 * Reads and writes a network camera's image sensor settings and its network configuration through
 * the camera's HTTP parameter interface, and parses replies as "root.…" keys in a CameraResponse.
 * Image editing runs as a session. GetImageOptions snapshots the live settings into
 * previousImageOptions. SetImageOptions pushes edits through SendImageOptions2Camera, which sends
 * only the changed fields and copies them into the live object. SaveImageOptions or
 * RollBackImageOptions ends the session by dropping or re-sending the snapshot. Network reads are
 * cached in cachedLAN and cachedWifi and refetched when empty or flagged stale; writes compare
 * requests with cachedLAN, send one update URL, then flag the cache stale.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using Peldatro.Camera;
using Peldatro.DifferentPublishExceptions;
using Peldatro.MotionDetection;
using Peldatro.WebSourceView;
using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using Peldatro.ApplicationEnviroment;
namespace Peldatro.NSeries
{
	public partial class Camera : BaseCamera
	{
		/// <summary>
		/// Clones the current image settings before handing them out, so RollBackImageOptions can
		/// restore the state as it was when the editor opened. The object returned is another
		/// clone, which the editor changes and SendImageOptions2Camera compares with the live one.
		/// </summary>
		public override IAMImageOptions GetImageOptions()
		{
			// previousImageOptions is overwritten on every call, so calling this twice before
			// SaveImageOptions or RollBackImageOptions replaces the earlier snapshot with the
			// current live state.
			if (curVideoOptions != null)
			{
				previousImageOptions = (NSeriesImageOptions)curVideoOptions.ImageOptions.Clone();
			}
			return (IAMImageOptions)curVideoOptions.ImageOptions.Clone();
		}

		/// <summary>
		/// Fills imageOptions from a parameter-list reply. For each of the six byte settings, the
		/// Is…Supported flag is set from whether the key is present, and the value is parsed only
		/// when present. A missing "default" key leaves that default field as it was.
		/// Convert.ToByte throws on text outside 0..255 or on non-numeric text, and the catch below
		/// turns that into a reception error.
		/// </summary>
		private void ExtractImageOptions(CameraResponse response, NSeriesImageOptions imageOptions)
		{
			try
			{
				imageOptions.IsBrightnessSupported = response.BodyLines.ContainsKey("root.imagesource.i0.sensor.brightness");
				if (imageOptions.IsBrightnessSupported)
				{
					imageOptions.Brightness = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.brightness"]);
				}

				if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.default.brightness"))
				{
					imageOptions.Brightness_Default = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.default.brightness"]);
				}

				imageOptions.IsContrastSupported = response.BodyLines.ContainsKey("root.imagesource.i0.sensor.contrast");
				if (imageOptions.IsContrastSupported)
				{
					imageOptions.Contrast = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.contrast"]);
				}

				if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.default.contrast"))
				{
					imageOptions.Contrast_Default = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.default.contrast"]);
				}

				imageOptions.IsSaturationSupported = response.BodyLines.ContainsKey("root.imagesource.i0.sensor.saturation");
				if (imageOptions.IsSaturationSupported)
				{
					imageOptions.Saturation = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.saturation"]);
				}

				if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.default.saturation"))
				{
					imageOptions.Saturation_Default = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.default.saturation"]);
				}

				imageOptions.IsHueSupported = response.BodyLines.ContainsKey("root.imagesource.i0.sensor.hue");
				if (imageOptions.IsHueSupported)
				{
					imageOptions.Hue = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.hue"]);
				}

				if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.default.hue"))
				{
					imageOptions.Hue_Default = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.default.hue"]);
				}

				// For these two model groups hue is reported as unsupported even when the camera
				// lists a hue key; any Hue and Hue_Default values read above stay in imageOptions.
				if (IsN35110Group || IsN37210Group)
				{
					imageOptions.IsHueSupported = false;
				}

				imageOptions.IsSharpnessSupported = response.BodyLines.ContainsKey("root.imagesource.i0.sensor.sharpness");
				if (imageOptions.IsSharpnessSupported)
				{
					imageOptions.Sharpness = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.sharpness"]);
				}

				if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.default.sharpness"))
				{
					imageOptions.Sharpness_Default = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.default.sharpness"]);
				}

				imageOptions.IsExpTargetSupported = response.BodyLines.ContainsKey("root.imagesource.i0.sensor.exptarget");
				if (imageOptions.IsExpTargetSupported)
				{
					imageOptions.ExpTarget = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.exptarget"]);
				}

				if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.default.exptarget"))
				{
					imageOptions.ExpTarget_Default = Convert.ToByte(response.BodyLines["root.imagesource.i0.sensor.default.exptarget"]);
				}

				// Exposure, shutter speed and gain are kept as raw strings with no supported flag,
				// and a missing key leaves the previous value. SendImageOptions2Camera sends them
				// back only for the Megapixel subtype.
				if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.exposure"))
				{
					imageOptions.Exposure = (string)response.BodyLines["root.imagesource.i0.sensor.exposure"];
				}

				if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.shutterspeed"))
				{
					imageOptions.ShutterSpeed = (string)response.BodyLines["root.imagesource.i0.sensor.shutterspeed"];
				}

				if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.gain"))
				{
					imageOptions.Gain = (string)response.BodyLines["root.imagesource.i0.sensor.gain"];
				}

				if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.slowshutter"))
				{
					// Only the exact text "on" gives true; any other value, such as "off", gives
					// false.
					if ((string)response.BodyLines["root.imagesource.i0.sensor.slowshutter"] == "on")
					{
						imageOptions.SlowShutter = true;
					}
					else
					{
						imageOptions.SlowShutter = false;
					}
				}
			}
			catch (ThreadAbortException e)
			{
				// Thread aborts pass through unwrapped, so they are not reported as a
				// parameter-reception failure.
				throw e;
			}
			catch (Exception e)
			{
				// Every other failure, including a byte parse error on any one key, is wrapped
				// with the "VideoParams" label, and the fields already filled stay set.
				throw new CameraParamsReceptionException(_conString, "VideoParams", e, "");
			}
		}

		/// <summary>
		/// Sends the edited settings at once. On success the result is __NULL; on failure the
		/// caller receives the CameraParamsSetException raised by SendImageOptions2Camera.
		/// </summary>
		public override HHERR_CODE SetImageOptions(IAMImageOptions opt)
		{
			HHERR_CODE ret = HHERR_CODE.__NULL;
			try
			{
				ret = SendImageOptions2Camera(opt);
			}
			catch (Exception e)
			{
				ret = HHERR_CODE.__FAIL;
				throw e;
			}
			return ret;
		}

		/// <summary>
		/// The edits are already on the camera because SetImageOptions sends them immediately, so
		/// committing only discards the snapshot. After this call RollBackImageOptions does
		/// nothing.
		/// </summary>
		public override HHERR_CODE SaveImageOptions()
		{
			previousImageOptions = null;
			return HHERR_CODE.__NULL;
		}

		/// <summary>
		/// Re-sends the snapshot taken by GetImageOptions. SendImageOptions2Camera diffs it against
		/// the live settings, so only fields changed during the session go out. The snapshot is
		/// cleared, so a second rollback returns __NULL without sending.
		/// </summary>
		public override HHERR_CODE RollBackImageOptions()
		{
			HHERR_CODE ret = HHERR_CODE.__NULL;
			if (previousImageOptions != null)
			{
				ret = SendImageOptions2Camera(previousImageOptions);
				previousImageOptions = null;
			}
			return ret;
		}

		/// <summary>
		/// Builds a query fragment holding only the fields that differ from the live settings in
		/// curVideoOptions.ImageOptions. If there are no live settings, every field is sent.
		/// </summary>
		private HHERR_CODE SendImageOptions2Camera(IAMImageOptions options)
		{
			try
			{
				NSeriesImageOptions prevOpts = curVideoOptions != null && curVideoOptions.ImageOptions != null ? curVideoOptions.ImageOptions : null;
				NSeriesImageOptions currentOpts = (NSeriesImageOptions)options;
				// Example: live Brightness 50 and Contrast 50, edited Brightness 60 and Contrast
				// 50, gives "&ImageSource.I0.Sensor.Brightness=60". The exposure, slow shutter,
				// shutter speed and gain group is added only when cameraSubtype is Megapixel; for
				// any other subtype it contributes an empty string.
				String curStr =
					((prevOpts == null || prevOpts.Brightness != currentOpts.Brightness) ? "&ImageSource.I0.Sensor.Brightness=" + currentOpts.Brightness.ToString() : "")
					+ ((prevOpts == null || prevOpts.Contrast != currentOpts.Contrast) ? "&ImageSource.I0.Sensor.Contrast=" + currentOpts.Contrast.ToString() : "")
					+ ((prevOpts == null || prevOpts.Saturation != currentOpts.Saturation) ? "&ImageSource.I0.Sensor.Saturation=" + currentOpts.Saturation.ToString() : "")
					+ ((prevOpts == null || prevOpts.Hue != currentOpts.Hue) ? "&ImageSource.I0.Sensor.Hue=" + options.Hue.ToString() : "")
					+ ((prevOpts == null || prevOpts.Sharpness != currentOpts.Sharpness) ? "&ImageSource.I0.Sensor.Sharpness=" + currentOpts.Sharpness.ToString() : "")
					+ ((prevOpts == null || prevOpts.ExpTarget != currentOpts.ExpTarget) ? "&ImageSource.I0.Sensor.ExpTarget=" + currentOpts.ExpTarget.ToString() : "")
					+ (cameraSubtype == CameraSubtype.Megapixel ? ((prevOpts == null || prevOpts.Exposure != currentOpts.Exposure) ? "&ImageSource.I0.Sensor.Exposure=" + currentOpts.Exposure : "")
						+ ((prevOpts == null || prevOpts.SlowShutter != currentOpts.SlowShutter) ? "&ImageSource.I0.Sensor.SlowShutter=" + (currentOpts.SlowShutter ? "on" : "off") : "")
						+ ((prevOpts == null || prevOpts.ShutterSpeed != currentOpts.ShutterSpeed) ? "&ImageSource.I0.Sensor.ShutterSpeed=" + currentOpts.ShutterSpeed : "")
						+ ((prevOpts == null || prevOpts.Gain != currentOpts.Gain) ? "&ImageSource.I0.Sensor.Gain=" + currentOpts.Gain : "") : "");

				// When nothing differs, no request is sent and the live object is left as it is.
				if (curStr.Length > 0)
				{
					// The CGI path follows the security level: Operator uses "operator", and every
					// other level uses "admin".
					string login;
					login = "admin";
					if (securityLevel == UserSecurityLevelType.Operator)
					{
						login = "operator";
					}
					// The port is appended only when it is set and is not 80. Port 8080 adds
					// ":8080" after the IP, while port 0 or 80 adds nothing. The update is one
					// request carrying every changed field.
					HttpSource.SendRequestOverSocket("http://" + _conString.ip +
						(_conString.port > 0 && _conString.port != 80 ? ":" + _conString.port.ToString() : "")
						+ "/cgi-bin/" + login + "/param?action=update" + curStr, _conString, false);

					// Copies the sent values into the live object so that the next diff, and a
					// later rollback, compare against what the camera now holds. All ten fields
					// are copied, including the Megapixel-only ones for other subtypes.
					if (prevOpts != null)
					{
						prevOpts.Brightness = currentOpts.Brightness;
						prevOpts.Contrast = currentOpts.Contrast;
						prevOpts.Hue = currentOpts.Hue;
						prevOpts.Sharpness = currentOpts.Sharpness;
						prevOpts.Saturation = currentOpts.Saturation;
						prevOpts.ExpTarget = currentOpts.ExpTarget;
						prevOpts.Exposure = currentOpts.Exposure;
						prevOpts.SlowShutter = currentOpts.SlowShutter;
						prevOpts.ShutterSpeed = currentOpts.ShutterSpeed;
						prevOpts.Gain = currentOpts.Gain;
					}
				}
			}
			catch (ThreadAbortException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				// Any send failure is reported as a CameraParamsSetException labelled "image
				// settings".
				throw new CameraParamsSetException(_conString, "image settings", e);
			}

			return HHERR_CODE.__NULL;
		}

		/// <summary>
		/// Completion callback for an asynchronous request whose HttpWebRequest is passed as
		/// AsyncState. Errors are published through ExceptionManager instead of being rethrown,
		/// thread aborts are swallowed, and the request is aborted in every path to release it.
		/// </summary>
		private void ImageOptionsSendCallback(IAsyncResult asynchronousResult)
		{
			HttpWebRequest request = null;
			try
			{
				request = (HttpWebRequest)asynchronousResult.AsyncState;
				request.EndGetResponse(asynchronousResult);
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception e)
			{
				ExceptionManager.Publish(new CameraParamsSetException(conString, "videoparams", e));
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
		/// Returns a copy of the network settings and records which interface the camera is reached
		/// through. It also fills NetworkSettings with gateway, mask, DNS and both ports as a side
		/// effect.
		/// </summary>
		public override IAMNetworkOptions GetNetworkConfig()
		{
			IAMNetworkOptions ret = null;
			// cachedLAN is fetched on first use or after SetLanConfig sets invalidateLAN.
			// GetLanConfig stores the result in cachedLAN itself, so the returned copy is not
			// needed here.
			if (cachedLAN == null || invalidateLAN)
			{
				GetLanConfig();
			}

			// Only the two Wi-Fi-capable models query Wi-Fi settings; cachedWifi is not read for
			// any other model.
			if (cachedWifi == null || invalidateWifi)
			{
				if (CamModel == "N13100W" || CamModel == N1250)
					GetWifiConfig();
			}

			if (CamModel == "N13100W" || CamModel == N1250)
			{
				// When the camera's MacAddress matches the Wi-Fi adapter's MAC, the camera is
				// reached over Wi-Fi. The LAN copy is then returned with the Wi-Fi IP, gateway,
				// subnet and DNS laid over it, so DDNS, PPPoE and port values still come from the
				// LAN read.
				if (ToolsClass.MacAddressToString(MacAddress) == ToolsClass.MacAddressToString(cachedWifi.MAC))
				{
					ConnMethod = ConnectionMethods.ConnuectedByWifi;
					ret = (IAMNetworkOptions)((NetworkOptions)cachedLAN).Clone();
					ret.IP = cachedWifi.IP;
					ret.Gateway = cachedWifi.Gateway;
					ret.Subnet = cachedWifi.Subnet;
					ret.DNS = cachedWifi.DNS;
					NetworkSettings.Gateway = cachedWifi.Gateway;
					NetworkSettings.Mask = cachedWifi.Subnet;
					NetworkSettings.DNS = cachedWifi.DNS;
				}
				else
				{
					ConnMethod = ConnectionMethods.ConnectedByLAN;
					ret = (IAMNetworkOptions)((NetworkOptions)cachedLAN).Clone();
					NetworkSettings.Gateway = ret.Gateway;
					NetworkSettings.Mask = ret.Subnet;
					NetworkSettings.DNS = ret.DNS;
				}
			}
			else
			{
				ConnMethod = ConnectionMethods.ConnectedByLAN;
				ret = (IAMNetworkOptions)((NetworkOptions)cachedLAN).Clone();
				NetworkSettings.Gateway = ret.Gateway;
				NetworkSettings.Mask = ret.Subnet;
				NetworkSettings.DNS = ret.DNS;
			}
			// Marks NetworkSettings as filled and copies in the video data port and the web port
			// currently used for the connection.
			NetworkSettings.networkFilled = true;
			NetworkSettings.Port = Convert.ToUInt16(curVideoOptions.Port);
			NetworkSettings.WebPort = conString.port;
			// These bounds match the range that SetLanConfig accepts; port 80 is also accepted
			// there.
			ret.WebPortLowBound = 1124;
			ret.WebPortHighBound = 65534;
			return ret;
		}

		/// <summary>
		/// Reads the wired configuration with four list requests, for the eth0, DDNS, PPPoE and
		/// System groups. Only the eth0 keys are required. Each missing one is added to badParams,
		/// and once all requests are done and cleaned up the whole list is thrown. On success the
		/// result is cached in cachedLAN and invalidateLAN is cleared.
		/// </summary>
		private IAMNetworkOptions GetLanConfig()
		{
			NetworkOptions network = new NetworkOptions();
			HttpWebRequest request = null;
			string badParams = "";
			try
			{
				request = HttpSource.GetWebRequest("http://" + conString.ip +
					(conString.port > 0 && conString.port != 80 ? (":" + conString.port) : "")
					+ "/cgi-bin/admin/param?action=list&group=General.Network.eth0", conString, true, true);
				// The first reply is fetched through GetResponse, while the later three are built
				// directly with the CameraResponse constructor.
				CameraResponse response = GetResponse(request, true);
				if (response.BodyLines.ContainsKey("root.general.network.eth0.ipaddress"))
				{
					network.IP = (string)response.BodyLines["root.general.network.eth0.ipaddress"];
				}
				else
				{
					badParams = "IP";
				}

				if (response.BodyLines.ContainsKey("root.general.network.eth0.subnetmask"))
				{
					network.Subnet = (string)response.BodyLines["root.general.network.eth0.subnetmask"];
				}
				else
				{
					// Names are joined with commas. For example, missing subnet and DNS2 keys give
					// "Subnet,DNS2" in the thrown exception.
					badParams += (badParams.Length == 0 ? "" : ",") + "Subnet";
				}

				if (response.BodyLines.ContainsKey("root.general.network.eth0.defaultrouter"))
				{
					network.Gateway = (string)response.BodyLines["root.general.network.eth0.defaultrouter"];
				}
				else
				{
					badParams += (badParams.Length == 0 ? "" : ",") + "Gateway";
				}

				if (response.BodyLines.ContainsKey("root.general.network.eth0.dnsserver1"))
				{
					network.DNS = (string)response.BodyLines["root.general.network.eth0.dnsserver1"];
				}
				else
				{
					badParams += (badParams.Length == 0 ? "" : ",") + "DNS";
				}

				if (response.BodyLines.ContainsKey("root.general.network.eth0.dnsserver2"))
				{
					network.DNS2 = (string)response.BodyLines["root.general.network.eth0.dnsserver2"];
				}
				else
				{
					badParams += (badParams.Length == 0 ? "" : ",") + "DNS2";
				}

				if (response.BodyLines.ContainsKey("root.general.network.eth0.bootproto"))
				{
					// "dhcp" turns DHCP on; any other boot protocol value is treated as a static
					// address.
					if ((string)response.BodyLines["root.general.network.eth0.bootproto"] == "dhcp")
					{
						network.DHCPOn = true;
					}
					else
					{
						network.DHCPOn = false;
					}
				}
				else
				{
					badParams += (badParams.Length == 0 ? "" : ",") + "DHCP";
				}

				if (response.BodyLines.ContainsKey("root.general.network.eth0.dnsauto"))
				{
					if ((string)response.BodyLines["root.general.network.eth0.dnsauto"] == "on")
					{
						network.AutoDNS = true;
					}
					else
					{
						network.AutoDNS = false;
					}
				}
				else
				{
					badParams += (badParams.Length == 0 ? "" : ",") + "AutoDNS";
				}

				if (response.BodyLines.ContainsKey("root.general.network.eth0.macaddress"))
				{
					// The colons are stripped so the remaining hex pairs can be converted into the
					// MAC byte array.
					network.MAC = VideoSource.ToolsClass.HexRepresentation2Byte(((string)response.BodyLines["root.general.network.eth0.macaddress"]).Replace(":", ""));
				}
				else
				{
					// When the reply has no MAC, the ARP fallback resolves it from the IP read
					// above, if enabled. An ARP failure is recorded as a bad "MAC" parameter
					// instead of being thrown.
					if (EnableGetMacByARP)
					{
						try
						{
							network.MAC = VideoSource.ToolsClass.GetMacByARP(network.IP);
						}
						catch (Exception)
						{
							badParams += (badParams.Length == 0 ? "" : ",") + "MAC";
						}
					}
					else
					{
						badParams += (badParams.Length == 0 ? "" : ",") + "MAC";
					}
				}

				request = HttpSource.GetWebRequest("http://" + conString.ip +
					(conString.port > 0 && conString.port != 80 ? (":" + conString.port) : "")
					+ "/cgi-bin/admin/param?action=list&group=General.Network.DDNS", conString, true, true);
				response = new CameraResponse(request, null, 0, true);
				// Both capitalisations of the key are checked, and "Enabled" takes priority. When
				// neither key is present, DDNSOn keeps its default.
				if (response.BodyLines.ContainsKey("root.general.network.ddns.Enabled"))
				{
					if ((string)response.BodyLines["root.general.network.ddns.Enabled"] == "yes")
					{
						network.DDNSOn = true;
					}
					else
					{
						network.DDNSOn = false;
					}
				}
				else if (response.BodyLines.ContainsKey("root.general.network.ddns.enabled"))
				{
					if ((string)response.BodyLines["root.general.network.ddns.enabled"] == "yes")
					{
						network.DDNSOn = true;
					}
					else
					{
						network.DDNSOn = false;
					}
				}

				if (response.BodyLines.ContainsKey("root.general.network.ddns.ddnsserver"))
				{
					network.DDNSProvider = (string)response.BodyLines["root.general.network.ddns.ddnsserver"];
				}

				if (response.BodyLines.ContainsKey("root.general.network.ddns.username"))
				{
					network.DDNSRegname = (string)response.BodyLines["root.general.network.ddns.username"];
				}

				if (response.BodyLines.ContainsKey("root.general.network.ddns.password"))
				{
					network.DDNSPass = (string)response.BodyLines["root.general.network.ddns.password"];
				}

				if (response.BodyLines.ContainsKey("root.general.network.ddns.hostname"))
				{
					network.DDNSDomainName = (string)response.BodyLines["root.general.network.ddns.hostname"];
				}

				request = HttpSource.GetWebRequest("http://" + conString.ip +
					(conString.port > 0 && conString.port != 80 ? (":" + conString.port) : "")
					+ "/cgi-bin/admin/param?action=list&group=General.Network.pppoe", conString, true, true);
				response = new CameraResponse(request, null, 0, true);
				if (response.BodyLines.ContainsKey("root.general.network.pppoe.enabled"))
				{
					if ((string)response.BodyLines["root.general.network.pppoe.enabled"] == "yes")
					{
						network.PPPOEOn = true;
					}
					else
					{
						network.PPPOEOn = false;
					}
				}

				if (response.BodyLines.ContainsKey("root.general.network.pppoe.ipaddress"))
				{
					network.PPPOEIP = (string)response.BodyLines["root.general.network.pppoe.ipaddress"];
				}

				if (response.BodyLines.ContainsKey("root.general.network.pppoe.userid"))
				{
					network.PPPOELogin = (string)response.BodyLines["root.general.network.pppoe.userid"];
				}

				if (response.BodyLines.ContainsKey("root.general.network.pppoe.password"))
				{
					network.PPPOEPwd = (string)response.BodyLines["root.general.network.pppoe.password"];
				}

				if (response.BodyLines.ContainsKey("root.general.network.pppoe.dnsautod"))
				{
					if ((string)response.BodyLines["root.general.network.pppoe.dnsautod"] == "yes")
					{
						network.PPPOEAutoDNS = true;
					}
					else
					{
						network.PPPOEAutoDNS = false;
					}
				}

				if (response.BodyLines.ContainsKey("root.general.network.pppoe.dnsserver1"))
				{
					network.PPPOEDNS1 = (string)response.BodyLines["root.general.network.pppoe.dnsserver1"];
				}

				if (response.BodyLines.ContainsKey("root.general.network.pppoe.dnsserver2"))
				{
					network.PPPOEDNS2 = (string)response.BodyLines["root.general.network.pppoe.dnsserver2"];
				}

				request = HttpSource.GetWebRequest("http://" + conString.ip +
					(conString.port > 0 && conString.port != 80 ? (":" + conString.port) : "")
					+ "/cgi-bin/admin/param?action=list&group=General.System", conString, true, true);
				response = new CameraResponse(request, null, 0, true);
				// The httpport value read here is replaced two lines below by conString.port, so
				// WebPort ends up as the port used for the current connection.
				if (response.BodyLines.ContainsKey("root.general.system.httpport"))
				{
					network.WebPort = Convert.ToInt32(response.BodyLines["root.general.system.httpport"]);
				}

				// DataPort is cleared, and NetworkSettings receives the same web port and video
				// data port that GetNetworkConfig sets.
				network.DataPort = null;
				network.WebPort = conString.port;
				NetworkSettings.WebPort = conString.port;
				NetworkSettings.Port = Convert.ToUInt16(curVideoOptions.Port);
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception e)
			{
				// Network or parse failures are wrapped with the "NetworkParams" label, and the
				// cache is left unchanged.
				throw new CameraParamsReceptionException(_conString, "NetworkParams", e, "");
			}
			finally
			{
				// Aborts whichever request was created last, on success and on failure alike.
				if (request != null)
				{
					request.Abort();
				}
			}
			// The cache is updated only when every required eth0 key was present. Callers get a
			// clone, so editing the result does not change cachedLAN.
			if (badParams.Length > 0)
			{
				throw new CameraParamsReceptionException(_conString, badParams, "");
			}
			else
			{
				cachedLAN = network;
				invalidateLAN = false;
				return (IAMNetworkOptions)network.Clone();
			}
		}

		/// <summary>
		/// Only administrators may change network settings. If the connection method is still
		/// unknown, GetNetworkConfig is called first to work it out.
		/// </summary>
		public override HHERR_CODE SetNetworkConfig(IAMNetworkOptions options)
		{
			if (securityLevel < UserSecurityLevelType.Administrator)
			{
				throw new PermissionRestrictionException(_conString, securityLevel);
			}
			if (ConnMethod == ConnectionMethods.NotConnected)
			{
				GetNetworkConfig();
			}

			HHERR_CODE ret = HHERR_CODE.__NULL;

			if (ConnMethod == ConnectionMethods.ConnectedByLAN)
			{
				ret = SetLanConfig(options, true);
			}
			else
			{
				// Over Wi-Fi, the addressing fields go to the Wi-Fi settings. SetLanConfig is then
				// called with fullSetting false, so it sends only port, DDNS and PPPoE changes.
				// The result returned is the one from SetWifiConfig.
				WifiOptions wifiOpt = new WifiOptions();
				wifiOpt.IP = options.IP;
				wifiOpt.Gateway = options.Gateway;
				wifiOpt.DNS = options.DNS;
				wifiOpt.Subnet = options.Subnet;
				ret = SetLanConfig(options, false);
				ret = SetWifiConfig(wifiOpt, false);
			}
			return ret;
		}

		/// <summary>
		/// Builds one update URL holding only the fields whose requested value differs from
		/// cachedLAN. Failures are published and reported as __FAIL rather than thrown. With
		/// fullSetting false, the eth0 addressing, DNS and DHCP fields are skipped.
		/// </summary>
		private HHERR_CODE SetLanConfig(IAMNetworkOptions options, bool fullSetting)
		{
			if (securityLevel < UserSecurityLevelType.Administrator)
			{
				throw new PermissionRestrictionException(_conString, securityLevel);
			}

			if (ConnMethod == ConnectionMethods.NotConnected)
			{
				GetNetworkConfig();
			}

			HHERR_CODE ret = HHERR_CODE.__NULL;
			HttpWebRequest request = null;
			// Starts with no parameters; the checks below each append "&Key=value" to it.
			string s = "http://" + conString.Host + "/cgi-bin/admin/param?action=update";

			try
			{
				// Set before the request is sent, so it stays true even if the update fails.
				NeedReboot = true;
				if (fullSetting)
				{
					if (IsIPValid(options.IP) && cachedLAN.IP != options.IP)
					{
						s = s + "&General.Network.eth0.IPAddress=" + options.IP;
					}
					if (IsIPValid(options.Subnet) && cachedLAN.Subnet != options.Subnet)
					{
						s = s + "&General.Network.eth0.SubnetMask=" + options.Subnet;
					}
					if (IsIPValid(options.Gateway) && cachedLAN.Gateway != options.Gateway)
					{
						s = s + "&General.Network.eth0.DefaultRouter=" + options.Gateway;
					}
					if (options.DNS != "" && options.DNS != "..." && cachedLAN.DNS != options.DNS)
					{
						s = s + "&General.Network.eth0.DNSServer1=" + options.DNS;
					}
					if (cachedLAN.DNS2 != options.DNS2)
					{
						s = s + "&General.Network.eth0.DNSServer2=" + options.DNS2;
					}
					if (cachedLAN.AutoDNS != options.AutoDNS)
					{
						s = s + "&General.Network.eth0.DNSAuto=" + (options.AutoDNS ? "on" : "off");
					}
					if (cachedLAN.DHCPOn != options.DHCPOn)
					{
						s = s + "&General.Network.eth0.BootProto=" + (options.DHCPOn ? "dhcp" : "none");
					}
				}
				
				if (cachedLAN.WebPort != options.WebPort)
				{
					// Allowed values are 80 or 1124..65534. For example, 8080 is sent, while 1000
					// is only logged and left out of the URL.
					if (options.WebPort == 80 || (options.WebPort >= 1124 && options.WebPort <= 65534))
					{
						s = s + "&General.System.HTTPPort=" + options.WebPort.ToString();
					}
					else
					{
						log.Warn(String.Format(Messages.Log_InvalidHttpPort, options.WebPort, CamModel));
					}
				}

				if (cachedLAN.DDNSOn != options.DDNSOn)
				{
					s = s + "&General.Network.DDNS.Enabled=" + (options.DDNSOn ? "yes" : "no");
				}
				// Empty or null requested values are skipped, so these DDNS and PPPoE fields can
				// be changed but not cleared through this method.
				if (options.DDNSProvider.IsNotNullOrEmpty() && cachedLAN.DDNSProvider != options.DDNSProvider)
				{
					s = s + "&General.Network.DDNS.DDNSServer=" + options.DDNSProvider;
				}
				if (options.DDNSRegname.IsNotNullOrEmpty() && cachedLAN.DDNSRegname != options.DDNSRegname)
				{
					// User names and passwords go through EncodeQueryValue; the other values are
					// appended as they are.
					s = s + "&General.Network.DDNS.UserName=" + EncodeQueryValue(options.DDNSRegname);
				}
				if (options.DDNSPass.IsNotNullOrEmpty() && cachedLAN.DDNSPass != options.DDNSPass)
				{
					s = s + "&General.Network.DDNS.Password=" + EncodeQueryValue(options.DDNSPass);
				}
				if (options.DDNSDomainName.IsNotNullOrEmpty() && cachedLAN.DDNSDomainName != options.DDNSDomainName)
				{
					s = s + "&General.Network.DDNS.HostName=" + options.DDNSDomainName;
				}

				if (cachedLAN.PPPOEOn != options.PPPOEOn)
				{
					s = s + "&General.Network.PPPoE.Enabled=" + (options.PPPOEOn ? "yes" : "no");
				}
				if (options.PPPOEIP.IsNotNullOrEmpty() && cachedLAN.PPPOEIP != options.PPPOEIP)
				{
					s = s + "&General.Network.PPPoE.IPAddress=" + options.PPPOEIP;
				}
				if (options.PPPOELogin.IsNotNullOrEmpty() && cachedLAN.PPPOELogin != options.PPPOELogin)
				{
					s = s + "&General.Network.PPPoE.UserID=" + EncodeQueryValue(options.PPPOELogin);
				}
				if (options.PPPOEPwd.IsNotNullOrEmpty() && cachedLAN.PPPOEPwd != options.PPPOEPwd)
				{
					s = s + "&General.Network.PPPoE.Password=" + EncodeQueryValue(options.PPPOEPwd);
				}
				if (cachedLAN.PPPOEAutoDNS != options.PPPOEAutoDNS)
				{
					s = s + "&General.Network.PPPoE.DNSAutod=" + (options.PPPOEAutoDNS ? "on" : "off");
				}
				if (options.PPPOEDNS1.IsNotNullOrEmpty() && cachedLAN.PPPOEDNS1 != options.PPPOEDNS1)
				{
					s = s + "&General.Network.PPPoE.DNSServer1=" + options.PPPOEDNS1;
				}
				if (options.PPPOEDNS2.IsNotNullOrEmpty() && cachedLAN.PPPOEDNS2 != options.PPPOEDNS2)
				{
					s = s + "&General.Network.PPPoE.DNSServer2=" + options.PPPOEDNS2;
				}

				// The request is sent even when no field changed, in which case the URL is just
				// the bare "action=update" form.
				request = HttpSource.GetWebRequest(s, conString, true, true);
				new CameraResponse(request, null, 0, true);
				// Changes the connection target so that later requests reach the new address. The
				// IP is changed only over LAN, because the eth0 address is not the one used to
				// reach a Wi-Fi-connected camera.
				if (ConnMethod == ConnectionMethods.ConnectedByLAN && IsIPValid(options.IP))
				{
					conString.ip = options.IP;
				}
				// The web port is taken from options.WebPort and written to both conString and
				// NetworkSettings.conString.
				conString.port = (UInt16)options.WebPort;
				NetworkSettings.conString.port = conString.port;
				if (ConnMethod == ConnectionMethods.ConnectedByLAN)
				{
					NetworkSettings.conString.ip = conString.ip;
					if (IsIPValid(options.Subnet))
					{
						NetworkSettings.Mask = options.Subnet;
					}
					if (IsIPValid(options.Gateway))
					{
						NetworkSettings.Gateway = options.Gateway;
					}
					if (options.DNS != "" && options.DNS != "...")
					{
						NetworkSettings.DNS = options.DNS;
					}
					NetworkSettings.networkFilled = true;
				}
				// Marks the cache stale so the next GetNetworkConfig re-reads everything from the
				// camera.
				invalidateLAN = true;
			}
			catch (Exception e)
			{
				// Aborts the request, publishes every error except thread aborts, and returns
				// __FAIL.
				if (request != null)
				{
					request.Abort();
				}
				if (!(e is ThreadAbortException))
				{
					ExceptionManager.Publish(new CameraParamsSetException(conString, "NetworkParams", e));
				}
				ret = HHERR_CODE.__FAIL;
			}
			return ret;
		}

		private static bool IsIPValid(string ip)
		{
			if (ip == "" || ip == "..." || ip == "0.0.0.0")
			{
				return false;
			}
			return true;
		}
        
		/// <summary>
		/// Returns a new array on each call, so callers may change it freely. Entries have the form
		/// "GMT offset/zone name" and are ordered from -12:00 to +12:00. Zero and positive offsets
		/// use a space where negative ones use '-'.
		/// </summary>
		private string[] GetAvailableTimeZones()
		{
			return new string[] {
				"GMT-12:00/Etc/GMT-12",
				"GMT-11:00/Pacific/Apia",
				"GMT-10:00/Pacific/Honolulu",
				"GMT-09:00/America/Anchorage",
				"GMT-08:00/America/Los_Angeles",
				"GMT-07:00/America/Denver",
				"GMT-07:00/America/Tegucigalpa",
				"GMT-07:00/America/Phoenix",
				"GMT-06:00/America/Winnipeg",
				"GMT-06:00/America/Mexico_City",
				"GMT-06:00/America/Chicago",
				"GMT-06:00/America/Costa_Rica",
				"GMT-05:00/America/Indianapolis",
				"GMT-05:00/America/New_York",
				"GMT-05:00/America/Bogota",
				"GMT-04:00/America/Santiago",
				"GMT-04:00/America/Caracas",
				"GMT-04:00/America/Montreal",
				"GMT-03:30/America/St_Johns",
				"GMT-03:00/America/Thule",
				"GMT-03:00/America/Buenos_Aires",
				"GMT-03:00/America/Sao_Paulo",
				"GMT-02:00/Atlantic/South_Georgia",
				"GMT-01:00/Atlantic/Cape_Verde",
				"GMT-01:00/Atlantic/Azores",
				"GMT 00:00/Europe/Dublin",
				"GMT 00:00/Africa/Casablanca",
				"GMT 01:00/Europe/Amsterdam",
				"GMT 01:00/Europe/Belgrade",
				"GMT 01:00/Europe/Brussels",
				"GMT 01:00/Europe/Warsaw",
				"GMT 01:00/Africa/Lagos",
				"GMT 02:00/Europe/Athens",
				"GMT 02:00/Europe/Bucharest",
				"GMT 02:00/Africa/Cairo",
				"GMT 02:00/Africa/Harare",
				"GMT 02:00/Europe/Helsinki",
				"GMT 02:00/Asia/Jerusalem",
				"GMT 03:00/Asia/Baghdad",
				"GMT 03:00/Asia/Kuwait",
				"GMT 03:00/Europe/Moscow",
				"GMT 03:00/Africa/Nairobi",
				"GMT 03:30/Asia/Tehran",
				"GMT 04:00/Asia/Dubai",
				"GMT 04:00/Asia/Baku",
				"GMT 04:30/Asia/Kabul",
				"GMT 05:00/Asia/Yekaterinburg",
				"GMT 05:00/Asia/Karachi",
				"GMT 05:30/Asia/Calcutta",
				"GMT 05:45/Asia/Katmandu",
				"GMT 06:00/Asia/Almaty",
				"GMT 06:00/Asia/Dhaka",
				"GMT 06:00/Asia/Colombo",
				"GMT 06:30/Asia/Rangoon",
				"GMT 07:00/Asia/Bangkok",
				"GMT 07:00/Asia/Krasnoyarsk",
				"GMT 08:00/Asia/Hong_Kong",
				"GMT 08:00/Asia/Irkutsk",
				"GMT 08:00/Asia/Kuala_Lumpur",
				"GMT 08:00/Australia/Perth",
				"GMT 08:00/Asia/Taipei",
				"GMT 09:00/Asia/Tokyo",
				"GMT 09:00/Asia/Seoul",
				"GMT 09:00/Asia/Yakutsk",
				"GMT 09:30/Australia/Adelaide",
				"GMT 10:00/Australia/Brisbane",
				"GMT 10:00/Australia/Sydney",
				"GMT 10:00/Pacific/Guam",
				"GMT 10:00/Australia/Hobart",
				"GMT 10:00/Asia/Vladivostok",
				"GMT 11:00/Asia/Magadan",
				"GMT 12:00/Pacific/Auckland",
				"GMT 12:00/Pacific/Fiji" };
		}
	}
}
