/*
 * Builds the HTTP parameter strings and requests that configure a camera of this series through
 * its CGI interface, and reads device information back from it. Video settings become an update
 * query by comparing a changed options object with curVideoOptions and appending only the
 * differences, with some model groups using their own builders; several changes also raise
 * NeedReconnect. Parameter reads go through GetParamsResponse, which falls back through access
 * levels and stores the first level that succeeds in securityLevel. FillCamInfo and FillCamMAC
 * rely on it and on the lowercased keys of the response. Date/time setting, reboot and the
 * reboot-timer retry loop also live here.
 */
using System;
using System.Timers;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.Camera;
using Peldatro.WebSourceView;
using VideoSource;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Peldatro.NSeries
{
	public partial class Camera : BaseCamera
	{
		/// <summary>
		/// Returns the query fragment of &amp;name=value pairs for every setting that differs
		/// between changed and curVideoOptions, and raises NeedReconnect for changes of format,
		/// resolution or the selected stream's frame rate. An empty string means nothing differs.
		/// Streams map to fixed indexes: I0 is H264, I1 MPEG4, I2 MJPEG and I3 the G3PP stream. The
		/// caller's changed object is modified in place, because its bitrate strings are normalized
		/// below.
		/// </summary>
		private string VideoParamsStringMegapixel(NSeriesVideoOptions changed)
		{
			string ret = "";
			NSeriesVideoOptions current = this.curVideoOptions;
			
			// For this group a change of the selected format also switches the video output and
			// record index; MJPEG and other formats add nothing here.
			if (IsN35110Group)
			{
				if (current.VideoFormat != changed.VideoFormat)
				{
					switch (changed.VideoFormat)
					{
						case StreamFormat.H264:
							ret += "&Image.VideoOut.Enabled=on&ImageSource.RecordIndex=0";
							NeedReconnect = true;
							break;
						case StreamFormat.MPEG4:
							ret += "&Image.VideoOut.Enabled=off&ImageSource.RecordIndex=1";
							NeedReconnect = true;
							break;
					}
				}
				
				// && binds tighter than ||, so each line is one format-and-frame-rate test. Only a
				// frame-rate change of the format being selected forces a reconnect, while the FPS
				// value itself is appended further down.
				if (changed.VideoFormat == StreamFormat.H264 && curVideoOptions.FrameRate_H264 != changed.FrameRate_H264 ||
					changed.VideoFormat == StreamFormat.MJPEG && curVideoOptions.FrameRate_MJPEG != changed.FrameRate_MJPEG ||
				    changed.VideoFormat == StreamFormat.MPEG4 && curVideoOptions.FrameRate_MPEG4 != changed.FrameRate_MPEG4 ||
				    changed.VideoFormat == StreamFormat.G3PP && curVideoOptions.FrameRate_G3PP != changed.FrameRate_G3PP)
				{
					NeedReconnect = true;
				}
			}

			// This group's builder replaces anything gathered so far, but the per-stream and
			// sensor differences below are still appended after it.
			if (IsN13102Group)
			{
				ret = VideoParamsStringN13102Group(changed);
			}

			// This group's builder alone decides the result, so the bitrate normalization and
			// every comparison below are skipped.
			if (IsN37210Group)
			{
				ret = VideoParamsStringN37210Group(changed);
				return ret;
			}

			// The camera query uses a dot as decimal separator, so a culture-formatted "1,5"
			// becomes "1.5". This runs before the comparisons, so they see the dotted form.
			changed.Bitrate_string_H264 = changed.Bitrate_string_H264.Replace(",", ".");
			changed.Bitrate_string_MPEG4 = changed.Bitrate_string_MPEG4.Replace(",", ".");
			changed.Bitrate_string_G3PP = changed.Bitrate_string_G3PP.Replace(",", ".");

			// Each stream block appends one pair per differing field. Only resolution changes of
			// I0, I1 and I3 raise NeedReconnect; an MJPEG resolution change does not.
			if (changed.FrameRate_H264 != curVideoOptions.FrameRate_H264)
			{
				ret += "&Image.I0.FPS=" + changed.FrameRate_H264;
			}
			if (changed.ResolutionRepresentation_H264 != curVideoOptions.ResolutionRepresentation_H264)
			{
				ret += "&Image.I0.Resolution=" + changed.ResolutionRepresentation_H264;
				NeedReconnect = true;
			}
			if (changed.Bitrate_string_H264 != curVideoOptions.Bitrate_string_H264)
			{
				ret += "&Image.I0.H264.Quality.BitRate=" + changed.Bitrate_string_H264;
			}
			if (changed.RateControl_H264 != curVideoOptions.RateControl_H264)
			{
				ret += "&Image.I0.H264.Quality.Mode=" + changed.RateControl_H264;
			}
			if (changed.Quant_H264 != curVideoOptions.Quant_H264)
			{
				ret += "&Image.I0.H264.Quality.Quant=" + changed.Quant_H264;
			}

			
			if (changed.FrameRate_MPEG4 != curVideoOptions.FrameRate_MPEG4)
			{
				ret += "&Image.I1.FPS=" + changed.FrameRate_MPEG4;
			}
			if (changed.ResolutionRepresentation_MPEG4 != curVideoOptions.ResolutionRepresentation_MPEG4)
			{
				ret += "&Image.I1.Resolution=" + changed.ResolutionRepresentation_MPEG4;
				NeedReconnect = true;
			}
			if (changed.Bitrate_string_MPEG4 != curVideoOptions.Bitrate_string_MPEG4)
			{
				ret += "&Image.I1.MPEG4.Quality.BitRate=" + changed.Bitrate_string_MPEG4;
			}
			if (changed.RateControl_MPEG4 != curVideoOptions.RateControl_MPEG4)
			{
				ret += "&Image.I1.MPEG4.Quality.Mode=" + changed.RateControl_MPEG4;
			}
			if (changed.Quant_MPEG4 != curVideoOptions.Quant_MPEG4)
			{
				ret += "&Image.I1.MPEG4.Quality.Quant=" + changed.Quant_MPEG4;
			}


			if (changed.FrameRate_MJPEG != curVideoOptions.FrameRate_MJPEG)
			{
				ret += "&Image.I2.FPS=" + changed.FrameRate_MJPEG;
			}
			if (changed.ResolutionRepresentation_MJPEG != curVideoOptions.ResolutionRepresentation_MJPEG)
			{
				ret += "&Image.I2.Resolution=" + changed.ResolutionRepresentation_MJPEG;
			}
			if (changed.RateControl_MJPEG != curVideoOptions.RateControl_MJPEG)
			{
				ret += "&Image.I2.MJPEG.Quality.Mode=" + changed.RateControl_MJPEG;
			}
			if (changed.Quant_MJPEG != curVideoOptions.Quant_MJPEG)
			{
				ret += "&Image.I2.MJPEG.Quality.Quant=" + changed.Quant_MJPEG;
			}

			//Группа интервалов ключевых кадров
			if (changed.KeyInterval_G3PP != curVideoOptions.KeyInterval_G3PP)
			{
				// Key-frame intervals are compared on their own, so an interval can change even
				// when no other field of that stream does.
				ret += "&Image.I3.MPEG4.IPInterval.Value=" + changed.KeyInterval_G3PP;
			}
			if (changed.KeyInterval_MPEG4 != curVideoOptions.KeyInterval_MPEG4)
			{
				ret += "&Image.I1.MPEG4.IPInterval.Value=" + changed.KeyInterval_MPEG4;
			}
			if (changed.KeyInterval_H264 != curVideoOptions.KeyInterval_H264)
			{
				ret += "&Image.I0.H264.IPInterval.Value=" + changed.KeyInterval_H264;
			}
			//end Группа интервалов ключевых кадров

			// 3G
			if (changed.FrameRate_G3PP != curVideoOptions.FrameRate_G3PP)
			{
				ret += "&Image.I3.FPS=" + changed.FrameRate_G3PP;
			}
			if (changed.ResolutionRepresentation_G3PP != curVideoOptions.ResolutionRepresentation_G3PP)
			{
				ret += "&Image.I3.Resolution=" + changed.ResolutionRepresentation_G3PP;
				NeedReconnect = true;
			}
			if (changed.Bitrate_string_G3PP != curVideoOptions.Bitrate_string_G3PP)
			{
				ret += "&Image.I3.MPEG4.Quality.BitRate=" + changed.Bitrate_string_G3PP;
			}
			if (changed.RateControl_G3PP != curVideoOptions.RateControl_G3PP)
			{
				ret += "&Image.I3.MPEG4.Quality.Mode=" + changed.RateControl_G3PP;
			}
			if (changed.Quant_G3PP != curVideoOptions.Quant_G3PP)
			{
				ret += "&Image.I3.MPEG4.Quality.Quant=" + changed.Quant_G3PP;
			}
			// end 3G
			
			if (changed.RtspPort != curVideoOptions.RtspPort)
			{
				ret += "&General.Network.RTSP.Port=" + changed.RtspPort;
			}
			
			if (changed.Flip != curVideoOptions.Flip)
			{
				ret += "&ImageSource.I0.Sensor.Flip=" + changed.Flip;
			}
			if (changed.Mirror != curVideoOptions.Mirror)
			{
				ret += "&ImageSource.I0.Sensor.Mirror=" + changed.Mirror;
			}
			if (changed.NightMode != curVideoOptions.NightMode)
			{
				ret += "&ImageSource.I0.Sensor.NightMode=" + changed.NightMode;
			}
			if (changed.Lighting_string != curVideoOptions.Lighting_string)
			{
				ret += "&ImageSource.I0.Sensor.Lighting=" + changed.Lighting_string;
			}
			if (changed.WhiteBalance != curVideoOptions.WhiteBalance)
			{
				ret += "&ImageSource.I0.Sensor.WhiteBalance=" + changed.WhiteBalance;
			}
			
			if (changed.BLC != curVideoOptions.BLC)
			{
				// BLC is a bool on the options, but the camera expects on or off.
				ret += "&ImageSource.I0.Sensor.BackLightCompensate=" + (changed.BLC ? "on" : "off");
			}

			// The IR type is sent only when the current value is not -1 and the new value lies
			// between 0 and the largest value in LedIrLightingTypes. The dictionary is then
			// searched by value to find the key the camera expects. If several keys share the
			// value, the first one enumerated wins, and a value inside the range but absent from
			// the dictionary appends nothing.
			if (curVideoOptions.LedIrLightingType != -1 && changed.LedIrLightingType > -1 &&
			    changed.LedIrLightingType <= NSeriesVideoOptions.LedIrLightingTypes.Values.Max() &&
			    curVideoOptions.LedIrLightingType != changed.LedIrLightingType)
			{
				foreach(KeyValuePair<string, int> pair in NSeriesVideoOptions.LedIrLightingTypes)
				{
					if(pair.Value == changed.LedIrLightingType)
					{
						ret += "&ImageSource.I0.IR.Type=" + pair.Key;
						break;
					}
				}
			}

			// Turning audio off always sends Off. Turning it on sends an encoding only when the
			// format itself changed, so switching AudioOn to true with the same format appends
			// nothing here. The G.711 names carry %20 because they go into the query string
			// already escaped.
			if (changed.AudioOn != curVideoOptions.AudioOn || changed.AudioFormat != curVideoOptions.AudioFormat)
			{
				if (changed.AudioOn)
				{
					if (changed.AudioFormat != curVideoOptions.AudioFormat)
					{
						if (changed.AudioFormat == StreamFormat.PCMU ||
						    changed.AudioFormat == StreamFormat.PCMA)
						{
							ret += "&Audio.AudioSource.A0.AudioEncoding=" + (changed.AudioFormat == StreamFormat.PCMU
								                                                 ? "g.711%20u-law"
								                                                 : (changed.AudioFormat ==
								                                                    StreamFormat.PCMA
									                                                   ? "g.711%20a-law"
									                                                   : ""));
						}
						else if (changed.AudioFormat == StreamFormat.AMR)
						{
							ret += "&Audio.AudioSource.A0.AudioEncoding=AMR Audio";
						}
						else if (changed.AudioFormat == StreamFormat.None)
						{
							ret += "&Audio.AudioSource.A0.AudioEncoding=Off";
						}
					}
				}
				else
				{
					ret += "&Audio.AudioSource.A0.AudioEncoding=Off";
				}
			}
			
			// Bitrate and duplex mode are sent whenever they differ, whether or not audio is on.
			if (changed.AudioBitrate != curVideoOptions.AudioBitrate)
			{
				ret += "&Audio.AudioSource.A0.AudioCodecBitRate=" + changed.AudioBitrate;
			}
			if (changed.AudioFullDuplex != curVideoOptions.AudioFullDuplex)
			{
				ret += "&Audio.AudioSource.A0.AudioMode=" + (changed.AudioFullDuplex ? "full" : "half");
			}
		    
			return ret;
		}

		/// <summary>
		/// Parameters for N13102 Group
		/// </summary>
		/// <param name="options">The context, needed for setting a certain parameter value</param>
		/// <param name="doDisconnect">Обновлять соединение после выставления основных параметров видосигнала или оставлять как есть</param>
		private string VideoParamsStringN13102Group(NSeriesVideoOptions options, bool doDisconnect = false)
		{
			// Unlike the megapixel builder, codec, quality mode, quant and bitrate for I0 are
			// always written for the selected format. Every format branch sets NeedReconnect, so
			// with doDisconnect true the camera is always disconnected. Formats other than H264
			// and MJPEG fall to the MPEG4 branch. For H264 with mode vbr, quant 3 and bitrate 2,
			// the tail reads
			// &Image.I0.H264.Quality.Mode=vbr&Image.I0.H264.Quality.Quant=3&Image.I0.H264.Quality.BitRate=2.
			StringBuilder builder = new StringBuilder();
			string rateControl = "auto";
			int quant = 0;
			string bitRate = "";
			string quality = "";
			switch (options.VideoFormat)
			{
				case StreamFormat.H264:
					builder.Append("&Image.I0.UMEDIA=video.h264&Image.I0.MMEDIA=multicast.h264&Image.I0.Codec=H264");
					rateControl = options.RateControl_H264;
					quant = options.Quant_H264;
					bitRate = options.Bitrate_string_H264;
					quality = "H264";
					NeedReconnect = true;
					break;
				case StreamFormat.MJPEG:
					builder.Append("&Image.I0.UMEDIA=video.mjpg&Image.I0.MMEDIA=multicast.mjpg&Image.I0.Codec=MJPEG");
					rateControl = options.RateControl_MJPEG;
					quant = options.Quant_MJPEG;
					bitRate = options.Bitrate_string_MJPEG;
					quality = "MJPEG";
					NeedReconnect = true;
					break;
				case StreamFormat.MPEG4:
				default:
					builder.Append("&Image.I0.UMEDIA=video.3gp&Image.I0.MMEDIA=multicast.3gp&Image.I0.Codec=MPEG4");
					rateControl = options.RateControl_MPEG4;
					quant = options.Quant_MPEG4;
					bitRate = options.Bitrate_string_MPEG4;
					quality = "MPEG4";
					NeedReconnect = true;
					break;
			}

			if (curVideoOptions.ResolutionRepresentation != options.ResolutionRepresentation)
			{
				builder.Append("&Image.I0.Resolution=");
				builder.Append(options.ResolutionRepresentation);
			}
			if (curVideoOptions.FrameRate != options.FrameRate)
			{
				// The same frame rate is written twice, once to the generic I0 key and once to the
				// codec-specific key, so MJPEG at 15 gives &Image.I0.FPS=15&Image.I0.MJPEG.FPS=15.
				builder.AppendFormat("&Image.I0.FPS={1}&Image.I0.{0}.FPS={1}", quality,
				                     options.FrameRate);
			}
			builder.AppendFormat("&Image.I0.{0}.Quality.Mode={1}", quality, rateControl);
			builder.AppendFormat("&Image.I0.{0}.Quality.Quant={1}", quality, quant);
			builder.AppendFormat("&Image.I0.{0}.Quality.BitRate={1}", quality, bitRate);

			if (NeedReconnect)
			{
				if (doDisconnect)
				{
					Disconnect();
				}
			}
			
			return builder.ToString();
		}

		/// <summary>
		/// Maps a numeric rate-control code to the camera's mode name: 1 gives vbr, 2 gives cbr,
		/// and every other value, including 0, gives auto.
		/// </summary>
		private static string ByteToQuality(byte quality)
		{
			return quality == 1 ? "vbr" : quality == 2 ? "cbr" : "auto";
		}

		public override IAMTextOverlay GetOSDConfig()
		{
			// Returns a clone, so changes made by the caller do not reach curTextOverlay directly.
			return (TextOverlay)curTextOverlay.Clone();
		}

		public override HHERR_CODE SetOSDConfig(IAMTextOverlay options)
		{
			HHERR_CODE ret = HHERR_CODE.HHERR_NOERROR;

			// The overlay is stored as a clone, then its visibility flags are mirrored into
			// cameraTypeSpecificParameters as bytes, 1 for true and 0 for false. The parameters
			// object is created on first use, and the method returns no code other than
			// HHERR_NOERROR.
			curTextOverlay = (TextOverlay)options.Clone();
			// часть настроек представляет собой просто текст в окне браузера
			if (cameraTypeSpecificParameters == null) 
				cameraTypeSpecificParameters = new CameraTypeSpecificParameters();

			cameraTypeSpecificParameters.DateOSD = Convert.ToByte(curTextOverlay.IsVisibleDate);
			cameraTypeSpecificParameters.TimeOSD = Convert.ToByte(curTextOverlay.IsVisibleTime);
			cameraTypeSpecificParameters.WeekOSD = Convert.ToByte(curTextOverlay.IsVisibleWeek);
			cameraTypeSpecificParameters.TitleOSD = Convert.ToByte(curTextOverlay.IsVisibleTitle);
			cameraTypeSpecificParameters.BitrateOSD = Convert.ToByte(curTextOverlay.IsVisibleBitrate);
			cameraTypeSpecificParameters.Title = curTextOverlay.Title;

			return ret;
		}

		public override DialogResult ConfigureVideo(IntPtr parent)
		{
			// Video configuration requires Admin, while ConfigureImage below only requires
			// Operator.
			if (securityLevel < UserSecurityLevelType.Admin)
			{
				throw new PermissionRestrictionException(_conString, securityLevel);
			}

			DialogResult result = DialogResult.No;
			NSeriesVideoOptions options = (NSeriesVideoOptions)GetVideoConfig();
			if (options != null)
			{
				Form dialog = null;
				// Megapixel cameras get their own form. SetVideoConfig is called with the same
				// options object only when the dialog returns OK, and a null config returns
				// DialogResult.No without showing anything.
				if (cameraSubtype == CameraSubtype.Megapixel)
				{
					dialog = new VideoSetMegapixelForm(options, this);
				}
				else
				{
					dialog = new VideoSetForm(options, this);
				}
				
				if (dialog != null)
				{
					dialog.StartPosition = FormStartPosition.CenterParent;
					result = dialog.ShowDialog(Control.FromHandle(parent));
					if (result == DialogResult.OK)
					{
						SetVideoConfig(options);
					}
				}
			}
			return result;
		}

		public override void ConfigureImage(IntPtr parent)
		{
			if (securityLevel < UserSecurityLevelType.Operator)
			{
				throw new PermissionRestrictionException(_conString, securityLevel);
			}

			ImageSettingsForm dlg = new ImageSettingsForm(this);
			// The dialog is placed 100 pixels right and 80 down from the parent control's
			// location. Any failure while placing or showing it is published rather than thrown.
			dlg.StartPosition = FormStartPosition.Manual;
			Control cntrl = Control.FromHandle(parent);
			try
			{
				dlg.Location = new Point(cntrl.Location.X + 100, cntrl.Location.Y + 80);
				dlg.ShowDialog(cntrl);
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
		}

		internal CameraResponse GetParamsResponse(string parameters, int requestLifetime = 0)
		{
			// Tries the cached securityLevel first when one is set, then falls back through Admin,
			// Operator and User in that order. The first level that answers 200 OK is stored in
			// securityLevel, so later calls start there. If every attempt fails, the User
			// attempt's response is returned, which may be null or carry a non-OK code, so callers
			// must check it. A failed cached Admin level is tried once more as Admin.
			CameraResponse response = null;
			if (securityLevel != 0)
			{
				response = GetParamsResponse(parameters, securityLevel, requestLifetime);
			}

			if (response == null || response.ResponseCode != HttpStatusCode.OK)
			{
				response = GetParamsResponse(parameters, UserSecurityLevelType.Admin, requestLifetime);
				if (response != null && response.ResponseCode == HttpStatusCode.OK)
				{
					securityLevel = UserSecurityLevelType.Admin;
				}
				else
				{
					response = GetParamsResponse(parameters, UserSecurityLevelType.Operator,
					                             requestLifetime);
					if (response != null && response.ResponseCode == HttpStatusCode.OK)
					{
						securityLevel = UserSecurityLevelType.Operator;
					}
					else
					{
						response = GetParamsResponse(parameters, UserSecurityLevelType.User, requestLifetime);
						if (response != null && response.ResponseCode == HttpStatusCode.OK)
						{
							securityLevel = UserSecurityLevelType.User;
						}
					}
				}
			}

			return response;
		}

		/// <summary>
		/// Sends a param?action=list request under the CGI folder that matches level: Admin and the
		/// zero level use admin, Operator uses operator and User uses view. The port is appended
		/// only when it is positive and not 80, so port 8080 yields host:8080 followed by the path
		/// and parameters.
		/// </summary>
		internal CameraResponse GetParamsResponse(string parameters, UserSecurityLevelType level, int requestLifetime = 0)
		{
			HttpWebRequest req = null;
			CameraResponse response = null;
			string cameraAction = "";
			switch (level)
			{
				case 0:
				case UserSecurityLevelType.Admin:{
					cameraAction = "/cgi-bin/admin/param?action=list";
					break;}
				case UserSecurityLevelType.Operator:{
					cameraAction = "/cgi-bin/operator/param?action=list";
					break;}
				case UserSecurityLevelType.User:{
					cameraAction = "/cgi-bin/view/param?action=list";
					break;}
			}
			try
			{
				// Service-wide request settings are used while the model is still unknown or when
				// IsEmptyWebProxyNeed asks for them.
				bool useServiceSettings = string.IsNullOrEmpty(_camModel) || IsEmptyWebProxyNeed;

				req =
					HttpSource.GetWebRequest(
					                         "http://" + _conString.ip + (_conString.port > 0 && _conString.port != 80
						                                                      ? ":" + _conString.port.ToString() : "") +
					                         cameraAction + parameters, _conString,
					                         useServiceSettings, true);
				// The reply is read while CameraResponse is constructed, before the request is
				// aborted in finally.
				response = new CameraResponse(req, _conString, requestLifetime, true);
			}
			catch (CameraUnauthorizedResponseException ex)
			{
				// An unauthorized reply is raised only at User level, the last in the fallback
				// chain: a 401 becomes CameraAuthException and anything else is rethrown. At other
				// levels it is absorbed and null is returned, which lets the caller try the next
				// level.
				if (level == UserSecurityLevelType.User)
				{
					if (ex.Message.Contains("401 Unauthorized"))
					{
						throw new CameraAuthException(_conString, ex);
					}
					throw ex;
				}
			}
			finally
			{
				if (req != null)
				{
					// The request is aborted in every case once the reply has been read, which
					// releases its connection.
					HttpWebRequestExtensions.Abort(req, response);
				}
			}
			return response;
		}
		
		
		public override HHERR_CODE FillCamInfo()
		{
			try
			{
				CameraResponse response = null;
				// Asks for the product number, the full name, and the IP and MAC of both the wired
				// and the wireless interface in one request. Any failure, including the
				// UnexpectedDeviceResponse raised for missing fields, ends up wrapped in
				// CameraParamsReceptionException. ThreadAbortException passes through unwrapped.
				string parameters = "&group=General.Brand.ProdNbr" +
				                    "&group=General.Brand.ProdFullName" +
				                    "&group=General.Network.eth0.MACAddress" +
				                    "&group=General.Network.eth0.IPAddress" +
				                    "&group=General.Network.Wireless.IPAddress" +
				                    "&group=General.Network.Wireless.MACAddress";
				response = GetParamsResponse(parameters, NSeriesConstant.RequestLifetime);
				FillCamInfo(response);
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new CameraParamsReceptionException(_conString, "CamInfo", ex, "");
			}
			return HHERR_CODE.HHERR_NOERROR;
		}

		/// <summary>
		/// Fills model, name, connection method, MAC, firmware and motion ranges from the
		/// lowercased keys of response. A missing product number, full name or MAC does not stop
		/// processing: their names are collected in emptyValues, for example ProdNbr,MACAddress,
		/// and reported at the end, after every value that could be read has been stored. A null
		/// response fails at the first indexer and is wrapped.
		/// </summary>
		private void FillCamInfo(CameraResponse response)
		{
			string emptyValues = "";

			try
			{
				string firmware = response["root.properties.firmware.version"];
				if (firmware != null)
				{
					FirmwareVersion = new FirmwareVersion(firmware);
				}
			
				channelNum = 1;
				if (response.BodyLines.ContainsKey("root.general.brand.prodnbr"))
				{
					_camModel = (string)response.BodyLines["root.general.brand.prodnbr"];
					// The raw product number is converted by GetMarketingModel before it is stored
					// and copied into NetworkSettings.
					_camModel = GetMarketingModel(_camModel);
					NetworkSettings.CameraModel = CamModel;
				}
				else
				{
					_camModel = "";
					emptyValues = "ProdNbr";
				}

				// Определяем каним путем мы работаем с камерой - сетевым (eth0) или беспроводным(wlan0)
				if (response.BodyLines.ContainsKey("root.general.network.eth0.ipaddress"))
				{
					// The connection method follows whichever interface's IP equals the address
					// used to connect. The wireless check runs second and wins if both match. When
					// neither matches, ConnMethod keeps its previous value.
					if (_conString.ip == (string)response.BodyLines["root.general.network.eth0.ipaddress"])
					{
						ConnMethod = Peldatro.Camera.ConnectionMethods.NetInterface;
					}
				}
				if (response.BodyLines.ContainsKey("root.general.network.wireless.ipaddress"))
				{
					if (_conString.ip == (string)response.BodyLines["root.general.network.wireless.ipaddress"])
					{
						ConnMethod = Peldatro.Camera.ConnectionMethods.WlanInterface;
					}
				}

				// Определяем сетевые настройки из реальных адаптеров - могут пригодится заполнить пустые поля в camPacket  
				string eth_mac = "";
				string wlan_mac = "";
				if (response.BodyLines.ContainsKey("root.general.network.eth0.macaddress"))
				{
					// Colons are stripped, so "00:11:22:33:44:55" becomes "001122334455" for
					// HexRepresentation2Byte. An all-zero wired MAC is not applied here.
					eth_mac = ((string)response.BodyLines["root.general.network.eth0.macaddress"]).Replace(":", "");
					if (ConnMethod == Peldatro.Camera.ConnectionMethods.NetInterface && eth_mac != "000000000000")
					{
						this.MacAddress = VideoSource.ToolsClass.HexRepresentation2Byte(eth_mac);
						networkSettings.MACAddress = VideoSource.ToolsClass.HexRepresentation2Byte(eth_mac);
					}
                    //Сравниваем MAC-адреса, полученные из параметров устройства и списка ARP
                    //Если совпадают, то мы ничего не меняем
                    //Если различаются, то считаем, что MAC-адрес, полученный из параметров устройства неверный 
                    if (EnableGetMacByARP)
                    {
                        // When ARP lookup is enabled, the MAC already held is formatted without
                        // dashes and compared with the lowercased wired MAC. If it is nonzero and
                        // differs, eth_mac is cleared, so an undetected connection method makes
                        // the fallback below resolve the MAC by ARP instead of using the
                        // device-reported value.
                        string MACByARP = VideoSource.ToolsClass.MacAddressToString(this.MacAddress);
                        MACByARP = MACByARP.Replace("-", "");
                        if (MACByARP != "000000000000" && MACByARP != eth_mac.ToLower())
                        {
                            eth_mac = "";
                        }
                    }
				}

				if (response.BodyLines.ContainsKey("root.general.network.wireless.macaddress"))
				{
					wlan_mac = ((string)response.BodyLines["root.general.network.wireless.macaddress"]).Replace(":", "");
					if(ConnMethod == Peldatro.Camera.ConnectionMethods.WlanInterface) 
					{
						this.MacAddress = VideoSource.ToolsClass.HexRepresentation2Byte(wlan_mac);
						networkSettings.MACAddress = VideoSource.ToolsClass.HexRepresentation2Byte(wlan_mac);
					}
				}
			
				// With no detected connection method, the wired MAC is used if one is left, even
				// an all-zero one. Otherwise the MAC comes from ARP when that is enabled. A failed
				// or disabled lookup leaves six zero bytes and records MACAddress as missing.
				if (eth_mac != "" && (ConnMethod == ConnectionMethods.NotDetected))
				{
					this.MacAddress = VideoSource.ToolsClass.HexRepresentation2Byte(eth_mac);
					this.NetworkSettings.MACAddress = (byte[])MacAddress.Clone();
				}
				else if (ConnMethod == ConnectionMethods.NotDetected && eth_mac == "")
				{
					if (EnableGetMacByARP)
					{
						try
						{
							this.MacAddress = VideoSource.ToolsClass.GetMacByARP(_conString.ip);
							networkSettings.MACAddress = (byte[])MacAddress.Clone();
						}
						catch (Exception)
						{
							this.MacAddress = new byte[6];
							emptyValues = (emptyValues.Length == 0 ? "" : emptyValues + ",") + "MACAddress";
						}
					}
					else
					{
						this.MacAddress = new byte[6];
						emptyValues = (emptyValues.Length == 0 ? "" : emptyValues + ",") + "MACAddress";
					}
				}

				if (response.BodyLines.ContainsKey("root.general.brand.prodfullname"))
				{
					DeviceName = (string)response.BodyLines["root.general.brand.prodfullname"];
					NetworkSettings.CameraName = DeviceName;
				}
				else
				{
					DeviceName = "";
					emptyValues = (emptyValues.Length == 0 ? "" : emptyValues + ",") + "ProdFullName";
				}

				// The info is marked filled even when some fields were missing; the missing ones
				// are still reported below.
				NetworkSettings.infoFilled = true;

				//range of motion detector sensitivity
				if (response.BodyLines.ContainsKey("root.motion.thresholdformat"))
				{
					// A threshold format such as "0-100" splits on '-' into min 0 and max 100. Any
					// other number of parts leaves both bounds unchanged. An unparsable part sets
					// its bound to 0, because TryParse writes 0 on failure. The new
					// motion-detector format is assumed only when all three related keys are
					// present.
					string[] range =
						response.BodyLines["root.motion.thresholdformat"].ToString().Split(
						                                                                   "-".ToCharArray(),
						                                                                   StringSplitOptions.
							                                                                   RemoveEmptyEntries);
					if (range.Length == 2)
					{
						int.TryParse(range[0], out minMotionLevel);
						int.TryParse(range[1], out maxMotionLevel);
					}
					_isMotionDetectorNewFormat = response.BodyLines.ContainsKey("root.motion.sensitivityformat") &&
					                             response.BodyLines.ContainsKey("root.motion.setupstreamindex") &&
					                             response.BodyLines.ContainsKey("root.motion.nbrofwindows");
				}
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception exp)
			{
				throw new CameraParamsReceptionException(_conString, "CamInfo", exp, "");
			}
			// The response code and raw body go into the thrown exception so that the missing
			// fields can be diagnosed, and the public FillCamInfo wraps it once more.
			if (emptyValues.Length > 0)
			{
				CameraParamsReceptionException exc =
					new CameraParamsReceptionException(_conString, emptyValues, "");
				throw new UnexpectedDeviceResponse(
				                                   _conString, response.ResponseCode, response.BodyLinesStr, exc);
			}
			return;
		}

		public HHERR_CODE FillCamMAC()
		{
			try
			{
				// A zero level is raised to User, so GetParamsResponse tries the view folder first
				// instead of starting at Admin.
				if (securityLevel == 0)
				{
					securityLevel = UserSecurityLevelType.User;
				}

				CameraResponse response = GetParamsResponse("&group=General.Network.eth0.MACAddress",
				                                            NSeriesConstant.RequestLifetime);

				// A null response, a missing key, or a value that is not a string or is empty each
				// raise an exception, and all of them are wrapped in FillCamMACException. Only
				// MacAddress is updated, not networkSettings.
				if (response == null) throw new CameraResponseException();

				string key = "root.general.network.eth0.macaddress";
				if(!response.BodyLines.ContainsKey(key))
					throw new DeviceResponseNotContainParamException(_conString, key);

				string macContents = response.BodyLines[key] is string ? (string)response.BodyLines[key] : "";
				if(string.IsNullOrEmpty(macContents))
					throw new DeviceResponseNotContainParamException(_conString, key);

				MacAddress = VideoSource.ToolsClass.HexRepresentation2Byte(macContents.Replace(":", ""));
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception exp)
			{
				throw new FillCamMACException(_conString, exp);
			}
			return HHERR_CODE.HHERR_NOERROR;
		}

		public override IAMImageOptions SetDefaultImageSet()
		{
			NSeriesImageOptions newImageOptions = null;

			// Branch order matters: a model containing "61" takes fixed values even if it is
			// megapixel. Megapixel cameras reset each value to the default reported with the
			// current options. The N6603 group and N6601 use 40,50,50,40, and all others use
			// 50,50,50,35. The Is*Supported flags are then copied from the current options.
			if (CamModel.Contains("61"))
			{
				newImageOptions = new NSeriesImageOptions(Convert.ToByte(50), Convert.ToByte(0), Convert.ToByte(50),
				                                          Convert.ToByte(50), 0, 0);
			}
			else if (cameraSubtype == CameraSubtype.Megapixel)
			{
				newImageOptions = (NSeriesImageOptions)curVideoOptions.ImageOptions.Clone();
				
				newImageOptions.Brightness = newImageOptions.Brightness_Default;
				newImageOptions.Contrast = newImageOptions.Contrast_Default;
				newImageOptions.Hue = newImageOptions.Hue_Default;
				newImageOptions.Saturation = newImageOptions.Saturation_Default;
				newImageOptions.Sharpness = newImageOptions.Sharpness_Default;
				newImageOptions.ExpTarget = newImageOptions.ExpTarget_Default;
			}
			else if (IsN6603Group || CamModel == N6601)
			{
				newImageOptions = new NSeriesImageOptions(Convert.ToByte(40), Convert.ToByte(50), Convert.ToByte(50),
				                                          Convert.ToByte(40), 0, 0);
			}
			else
				newImageOptions = new NSeriesImageOptions(Convert.ToByte(50), Convert.ToByte(50), Convert.ToByte(50),
				                                          Convert.ToByte(35), 0, 0);


			newImageOptions.IsBrightnessSupported = curVideoOptions.ImageOptions.IsBrightnessSupported;
			newImageOptions.IsContrastSupported = curVideoOptions.ImageOptions.IsContrastSupported;
			newImageOptions.IsHueSupported = curVideoOptions.ImageOptions.IsHueSupported;
			newImageOptions.IsSaturationSupported = curVideoOptions.ImageOptions.IsSaturationSupported;
			newImageOptions.IsSharpnessSupported = curVideoOptions.ImageOptions.IsSharpnessSupported;
			newImageOptions.IsExpTargetSupported = curVideoOptions.ImageOptions.IsExpTargetSupported;
			
			// The defaults are pushed to the camera before they are returned to the caller.
			SendImageOptions2Camera(newImageOptions);
			return newImageOptions;
		}

		public override HHERR_CODE SetDateTime(DateTime dt)
		{
			HHERR_CODE ret = HHERR_CODE.HHERR_NOERROR;
			HttpWebRequest req = null;
			// The CGI folder follows the access level: operator for Operator, view for User, and
			// admin for Admin and any other value, including zero.
			string cameraAction = "admin";
			if (securityLevel == UserSecurityLevelType.Operator)
			{
				cameraAction = "operator";
			}
			else if (this.securityLevel == UserSecurityLevelType.User)
			{
				cameraAction = "view";
			}
			try
			{
				req =
					HttpSource.GetWebRequest(
						"http://" + conString.ip + (conString.port > 0 && conString.port != 80 ? ":" + conString.port.ToString() : "") + "/cgi-bin/" + cameraAction + "/param?action=update" + GetDeviceTimeSettingsRequest(dt),
						conString, true, true);
				// The request is started asynchronously and the method returns HHERR_NOERROR at
				// once, so an error in the reply is only published by DateTimeSetCallback. If the
				// request cannot be started, it is aborted, the error is published and
				// HHERR_SOCKETCONNECT is returned.
				req.BeginGetResponse(new AsyncCallback(DateTimeSetCallback), req);
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				if (req != null)
				{
					req.Abort();
				}
				ExceptionManager.Publish(new CameraParamsSetException(conString, "DateTime", ex));
				ret = HHERR_CODE.HHERR_SOCKETCONNECT;
			}
			return ret;
		}

		private string GetDeviceTimeSettingsRequest(DateTime dt)
		{
			// The date is formatted with the invariant culture as yyyy-MM-dd. The time uses the
			// current culture, where ':' stands for that culture's time separator.
			return String.Format("&General.Time.ServerDate={0}&General.Time.ServerTime={1}",
				                     dt.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo),
				                     dt.ToString("HH:mm:ss"));
		}

		/// <summary>
		/// Runs when the asynchronous update completes. Errors are published, not thrown, and the
		/// request is aborted in every case to release it.
		/// </summary>
		private void DateTimeSetCallback(IAsyncResult asynchronousResult)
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
			catch (Exception exp)
			{
				ExceptionManager.Publish(new CameraParamsSetException(conString, "DateTime", exp));
			}
			finally
			{
				if (request != null)
				{
					request.Abort();
				}
			}
		}

		public override HHERR_CODE RebootCam(TimeSpan rebootInterval)
		{
			HHERR_CODE ret = HHERR_CODE.HHERR_NOERROR;
			if (ret == HHERR_CODE.HHERR_NOERROR)
			{
				HttpWebRequest req = null;
				try
				{
					// base.RebootCam runs before the reboot request is sent. The URL is built from
					// OldConString while conString supplies the request settings. The reply is
					// read while CameraResponse is constructed and is not inspected. Any failure,
					// including one from the base call, becomes CameraRebootException.
					base.RebootCam(rebootInterval);
					req =
						HttpSource.GetWebRequest(
							"http://" + OldConString.ip + (OldConString.port > 0 && OldConString.port != 80 ? ":" + OldConString.port.ToString() : "") + "/cgi-bin/admin/reboot",
							conString, true, true);
					CameraResponse response =
						new CameraResponse(req, null, 0, true);
				}
				catch (Exception exp)
				{
					throw new CameraRebootException(conString, exp);
				}
				finally
				{
					if (req != null)
					{
						req.Abort();
					}
				}
			}
			return ret;
		}

		protected override void RebootTimeFinished(object sender, ElapsedEventArgs e)
		{
			try
			{
				// Stops the timer, then restarts it every 1500 ms while the camera stays
				// unreachable and the call count has not passed maxNumberOfCallsRebootTimerMethod.
				// The count rises before the check, so with a maximum of 3 the first three calls
				// may retry and the fourth hands over to base in any case.
				// RebootTimeFinishedTimerElapsedCount counts handlers running at once and is
				// decremented in finally.
				System.Timers.Timer timer = sender as System.Timers.Timer;
				timer.Stop();
				Interlocked.Increment(ref RebootTimeFinishedTimerElapsedCount);
				numberOfCallsRebootTimerMethod++;
				if (numberOfCallsRebootTimerMethod <= maxNumberOfCallsRebootTimerMethod && !isAccessibleCamera())
				{
					timer.Interval = 1500;
					timer.Start();
				}
				else
				{
					numberOfCallsRebootTimerMethod = 0;
					base.RebootTimeFinished(sender, e);
				}
			}
			finally
			{
				Interlocked.Decrement(ref RebootTimeFinishedTimerElapsedCount);
			}
		}
	}
}
