/*
 * Builds and sends camera parameter updates for N-series video settings. SetVideoConfig picks a
 * parameter-string builder by camera subtype, adds RTSP viewer-authentication changes, and posts
 * everything as one update request to the camera's admin param CGI. Each builder compares the
 * requested options field by field against curVideoOptions, the record of the last applied
 * settings, and emits only the keys that differ. Builders may also raise NeedReconnect or
 * NeedReboot, which SetVideoConfig reads afterwards. curVideoOptions is overwritten only after the
 * request is sent, so builders must run before that copy. ExtractSystemConfig separately copies
 * firmware version and build date out of a parsed camera response.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using System.Threading;
using Peldatro.WebSourceView;
using Peldatro.CameraStream;
using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.Camera;
using System.Text;
using System.Collections.Generic;

namespace Peldatro.NSeries
{
	public partial class Camera : BaseCamera
	{
		/// <summary>
		/// Returns HHERR_NOERROR on success and HHERR_ARGUMENT_INVALID when any step inside the try
		/// throws, whatever the cause.
		/// </summary>
		public override HHERR_CODE SetVideoConfig(IAMVideoOptions opt)
		{
			// This cast sits outside the try, so an opt that is not NSeriesVideoOptions throws to
			// the caller instead of being published.
			NSeriesVideoOptions options = (NSeriesVideoOptions)opt;
			HHERR_CODE result = HHERR_CODE.HHERR_NOERROR;
			// audioSwitched is set by any audio format change; nowAudioEncoding only when audio
			// and video formats both change in the same call. Both feed the reboot decision at the
			// end.
			bool nowAudioEncoding = false, audioSwitched = false;
			// Declared outside the try so the finally block can abort every request, whether
			// sending succeeded or threw.
			HttpWebRequest[] reqs = null;

			try
			{                
				bool shouldReconnect = false;
				string params_str = "";

				// Only the N61_63_Normal subtype uses the normal builder; every other subtype goes
				// to the megapixel builder.
				if (this.cameraSubtype == CameraSubtype.N61_63_Normal)
				{
					params_str = VideoParamsStringNormal(options);
				}
				else
				{
					params_str = VideoParamsStringMegapixel(options);
				}				

				#region Authentication
				// A key is emitted only when the current value is known and differs. A null
				// requested value compares unequal to a known current one and maps to "anonymous".
				// R0 to R3 follow H264, MPEG4, MJPEG and 3GPP in that order.
				if (curVideoOptions.ViewAuth_H264.HasValue && options.ViewAuth_H264 != curVideoOptions.ViewAuth_H264)
				{
					params_str += "&General.Network.RTSP.R0.ProtViewer=" + ((options.ViewAuth_H264.HasValue && options.ViewAuth_H264.Value) ? "password" : "anonymous");
				}

				if (curVideoOptions.ViewAuth_MPEG4.HasValue && options.ViewAuth_MPEG4 != curVideoOptions.ViewAuth_MPEG4)
				{
					params_str += "&General.Network.RTSP.R1.ProtViewer=" + ((options.ViewAuth_MPEG4.HasValue && options.ViewAuth_MPEG4.Value) ? "password" : "anonymous");
				}

				if (curVideoOptions.ViewAuth_MJPEG.HasValue && options.ViewAuth_MJPEG != curVideoOptions.ViewAuth_MJPEG)
				{
					params_str += "&General.Network.RTSP.R2.ProtViewer=" + ((options.ViewAuth_MJPEG.HasValue && options.ViewAuth_MJPEG.Value) ? "password" : "anonymous");
				}

				if (curVideoOptions.ViewAuth_G3PP.HasValue && options.ViewAuth_G3PP != curVideoOptions.ViewAuth_G3PP)
				{
					params_str += "&General.Network.RTSP.R3.ProtViewer=" + ((options.ViewAuth_G3PP.HasValue && options.ViewAuth_G3PP.Value) ? "password" : "anonymous");
				}
				#endregion


				// When nothing changed, no request is sent, but the reconnect and reboot checks
				// below still run. Every key starts with "&", so the string can follow
				// action=update directly.
				if (params_str.Length > 0)
				{
					string port_suffix = (conString.port > 0 && conString.port != 80) ? ":" + conString.port : "";
					string CameraSendURI = "http://{0}{1}/cgi-bin/admin/param?action=update{2}";
					string request_url = string.Format(CameraSendURI, conString.ip, port_suffix, params_str);
					reqs = Peldatro.WebSourceView.HttpSource.GetWebRequest(request_url, conString, 256);
					GetResponse(reqs, true);
					//For the N37_210 group and N13_102 group cameras we still need to delay for a while to continue working
					int delay = 0;
					// N37210 and N13102 cameras wait 1000 ms and N35110 cameras wait 3000 ms.
					// Other groups continue at once.
					if (IsN37210Group || IsN13102Group)
					{
						delay = 1000;
					}
					else if (IsN35110Group)
					{
						delay = 3000;
					}
					if (delay != 0)
					{
						// The sleep blocks the calling thread, so a wait cursor is shown for its
						// duration and the previous cursor is then restored.
						var cur = Cursor.Current;
						Cursor.Current = Cursors.WaitCursor;
						System.Threading.Thread.Sleep(delay);
						Cursor.Current = cur;
					}
				}

				// some settings need to Reconnect
				if ((options.ResolutionRepresentation != curVideoOptions.ResolutionRepresentation) ||
					(options.RtspEnabled != this.isRTSPUsed) ||
					(options.VideoFormat != curVideoOptions.VideoFormat) ||
					(options.TransportProtocolType != curVideoOptions.TransportProtocolType && curVideoOptions.TransportProtocolType != NET_PROTOCOL_TYPE.NET_PROTOCOL_TCP_UDP))
				{
					// Reached when resolution, RTSP on/off, video format or transport protocol
					// changed. A transport change is ignored when the current transport is
					// TCP_UDP. The parameters object is created lazily so the next connection sees
					// the new format, RTSP flag and transport.
					if (this.cameraTypeSpecificParameters == null)
					{
						this.cameraTypeSpecificParameters = new CameraTypeSpecificParameters();
					}
					this.cameraTypeSpecificParameters.videoFormat = options.VideoFormat;
					this.isRTSPUsed = this.cameraTypeSpecificParameters.isRTSPUsed = options.RtspEnabled;
					this.cameraTypeSpecificParameters.transportProtocolType = options.TransportProtocolType;
					shouldReconnect = true;

					// shouldReconnect is local and only drives the settings-changed notification.
					// NeedReconnect is the shared flag, which builders may already have set.
					NeedReconnect = true;
				}

				// some settings need only to reinit stream info
				if (this.IsN6603Group && curVideoOptions.FrameRate != options.FrameRate)
				{
					// On the N6603 group a frame-rate change alone also forces a reconnect.
					shouldReconnect = true;
					
					NeedReconnect = true;
				}

				// "video codec" and "audio encoding" should related to each other
				if (curVideoOptions.AudioFormat != options.AudioFormat && curVideoOptions.VideoFormat != options.VideoFormat)
				{
					nowAudioEncoding = true;
				}

				if (options.AudioFormat != curVideoOptions.AudioFormat)
				{
					audioSwitched = true;
					// The talk handler, when present, is switched to the new outgoing audio format
					// before any reconnect.
					if (this.talkHandler != null)
					{
						this.talkHandler.OutAudioFormat = options.AudioFormat;
					}
					shouldReconnect = true;
					NeedReconnect = true;
				}

				// StreamInfo and ProfileIndex are saved before CopyTo so they can be restored
				// afterwards. ProfileIndex is always put back; StreamInfo only when no reconnect
				// is needed.
				StreamInfo save = curVideoOptions.StreamInfo;
				int saveProfileIndex = curVideoOptions.ProfileIndex;

				// From here curVideoOptions holds the requested values, so any builder comparison
				// must already be done.
				options.CopyTo(ref curVideoOptions);

				curVideoOptions.ProfileIndex = saveProfileIndex;

				if (shouldReconnect)
				{
					// The notification fires only for changes detected in this method, not when
					// NeedReconnect was set only by a builder.
					SendCameraSettingsChanged(curVideoOptions);
				}

				// Without a reconnect, the old stream info is reattached with the new frame rate
				// and its timer is restarted. Otherwise it is disposed, since it is not
				// reattached.
				if (!NeedReconnect)
				{
					curVideoOptions.StreamInfo = save;

					curVideoOptions.StreamInfo.Fps = options.FrameRate;
					curVideoOptions.StreamInfo.InitTimer();
				}
				else
				{
					save.Dispose();
				}

				// The camera reboots with a 10-second TimeSpan if a builder set NeedReboot, if an
				// N13100 camera switched audio format, or if an N35110 camera changed audio and
				// video format together.
				if (NeedReboot ||
					((IsN13100Group) && (audioSwitched)) ||
					(IsN35110Group && nowAudioEncoding))
				{
					this.RebootCam(new TimeSpan(0, 0, 10));
				}
			}
			catch (ThreadAbortException)
			{ }
			catch (Exception exc)
			{
				// Failures are wrapped with the connection and the "VideoParams" label before
				// publishing.
				ExceptionManager.Publish(new CameraParamsSetException(this.conString, "VideoParams", exc));
				result = HHERR_CODE.HHERR_ARGUMENT_INVALID;
			}
			finally
			{
				if (reqs != null)
				{
					foreach (HttpWebRequest rq in reqs)
					{
						rq.Abort();
					}
				}
			}

			return result;
		}

		/// <summary>
		/// sysOptions is passed by ref so a null one can be replaced by a new instance. Only keys
		/// present in the response are copied; missing keys leave existing values untouched.
		/// </summary>
		private void ExtractSystemConfig(CameraResponse response, ref SysOptions sysOptions)
		{
			if (sysOptions == null)
			{
				sysOptions = new SysOptions();
			}

			if (response.BodyLines.ContainsKey("root.properties.firmware.version"))
			{
				sysOptions.SysVer = (string)response.BodyLines["root.properties.firmware.version"];
			}

			if (response.BodyLines.ContainsKey("root.properties.firmware.builddate"))
			{
				sysOptions.SysBuildDate = (string)response.BodyLines["root.properties.firmware.builddate"];
			}
		}

		/// <summary>
		/// For keys tied to one codec, the generic fields (Bitrate, RateControl, FrameRate,
		/// KeyInterval, ResolutionRepresentation) are compared when that codec is the selected
		/// VideoFormat; otherwise the codec-suffixed fields are. For example, with MJPEG selected,
		/// MPEG4 FPS comes from FrameRate_MPEG4 and MJPEG FPS from FrameRate.
		/// </summary>
		private string VideoParamsStringNormal(NSeriesVideoOptions options)
		{
			string strRet = "";
			if (options.MaxCompression != curVideoOptions.MaxCompression)
			{
				strRet += "&Image.I0.MPEG4.RateControl.MaxCompression=" + options.MaxCompression;
			}

			if (options.MinCompression != curVideoOptions.MinCompression)
			{
				strRet += "&Image.I0.MPEG4.RateControl.MinCompression=" + options.MinCompression;
			}

			if (options.VideoFormat == StreamFormat.MPEG4)
			{
				if (options.Bitrate != curVideoOptions.Bitrate)
				{
					strRet += "&Image.I0.MPEG4.RateControl.TargetBitrate=" + options.Bitrate;
				}
			}
			else if (options.Bitrate_string_MPEG4 != curVideoOptions.Bitrate_string_MPEG4)
			{
				strRet += "&Image.I0.MPEG4.RateControl.TargetBitrate=" + options.Bitrate_string_MPEG4;
			}

			if (options.VideoFormat == StreamFormat.MPEG4)
			{
				if (options.RateControl != curVideoOptions.RateControl)
				{
					// The generic rate-control value is lowercased; the codec-suffixed value is
					// sent as stored.
					strRet += "&Image.I0.MPEG4.RateControl.Mode=" + options.RateControl.ToLower();
				}
			}
			else if (options.RateControl_MPEG4 != curVideoOptions.RateControl_MPEG4)
			{
				strRet += "&Image.I0.MPEG4.RateControl.Mode=" + options.RateControl_MPEG4;
			}

			if (options.VideoFormat == StreamFormat.MPEG4)
			{
				if (options.FrameRate != curVideoOptions.FrameRate)
				{
					strRet += "&Image.I0.MPEG4.FPS=" + options.FrameRate;
				}
			}
			else if (options.FrameRate_MPEG4 != curVideoOptions.FrameRate_MPEG4)
			{
				strRet += "&Image.I0.MPEG4.FPS=" + options.FrameRate_MPEG4;
			}

			if (options.VideoFormat == StreamFormat.MPEG4)
			{
				if (options.KeyInterval != curVideoOptions.KeyInterval)
				{
					strRet += "&Image.I0.MPEG4.PCount=" + options.KeyInterval;
				}
			}
			else if (options.KeyInterval_MPEG4 != curVideoOptions.KeyInterval_MPEG4)
			{
				strRet += "&Image.I0.MPEG4.PCount=" + options.KeyInterval_MPEG4;
			}

			if (options.VideoFormat == StreamFormat.MPEG4)
			{
				if (options.ResolutionRepresentation != curVideoOptions.ResolutionRepresentation)
				{
					strRet += "&Image.I0.MPEG4.Resolution=" + options.ResolutionRepresentation;

					// An MPEG4 resolution change disconnects immediately, while the string is
					// still being built and before the request is sent. An MJPEG resolution change
					// below does not.
					this.Disconnect();
					NeedReconnect = true;
				}
			}
			else if (options.ResolutionRepresentation_MPEG4 != curVideoOptions.ResolutionRepresentation_MPEG4)
			{
				strRet += "&Image.I0.MPEG4.Resolution=" + options.ResolutionRepresentation_MPEG4;

				this.Disconnect();
				NeedReconnect = true;
			}

			if (options.CompressionLevel != curVideoOptions.CompressionLevel)
			{
				strRet += "&Image.I0.Appearance.Compression=" + options.CompressionLevel;
			}

			if (options.VideoFormat == StreamFormat.MJPEG)
			{
				if (options.Bitrate != curVideoOptions.Bitrate)
				{
					strRet += "&Image.I0.MJPEG.RateControl.TargetBitrate=" + options.Bitrate;
				}
			}
			else if (options.Bitrate_string_MJPEG != curVideoOptions.Bitrate_string_MJPEG)
			{
				strRet += "&Image.I0.MJPEG.RateControl.TargetBitrate=" + options.Bitrate_string_MJPEG;
			}

			if (options.VideoFormat == StreamFormat.MJPEG)
			{
				if (options.RateControl != curVideoOptions.RateControl)
				{
					strRet += "&Image.I0.MJPEG.RateControl.Mode=" + options.RateControl.ToLower();
				}
			}
			else if (options.RateControl_MJPEG != curVideoOptions.RateControl_MJPEG)
			{
				strRet += "&Image.I0.MJPEG.RateControl.Mode=" + options.RateControl_MJPEG;
			}

			if (options.VideoFormat == StreamFormat.MJPEG)
			{
				if (options.FrameRate != curVideoOptions.FrameRate)
				{
					strRet += "&Image.I0.MJPEG.FPS=" + options.FrameRate;
				}
			}
			else if (options.FrameRate_MJPEG != curVideoOptions.FrameRate_MJPEG)
			{
				strRet += "&Image.I0.MJPEG.FPS=" + options.FrameRate_MJPEG;
			}

			if (options.VideoFormat == StreamFormat.MJPEG)
			{
				if (options.ResolutionRepresentation != curVideoOptions.ResolutionRepresentation)
				{
					strRet += "&Image.I0.MJPEG.Resolution=" + options.ResolutionRepresentation;
				}
			}
			else if (options.ResolutionRepresentation_MJPEG != curVideoOptions.ResolutionRepresentation_MJPEG)
			{
				strRet += "&Image.I0.MJPEG.Resolution=" + options.ResolutionRepresentation_MJPEG;
			}

			if (options.Flip != curVideoOptions.Flip)
			{
				strRet += "&Image.I0.Appearance.Flip=" + options.Flip;
			}

			if (options.Mirror != curVideoOptions.Mirror)
			{
				strRet += "&Image.I0.Appearance.Mirror=" + options.Mirror;
			}

			if (options.NightMode != curVideoOptions.NightMode)
			{
				strRet += "&Image.I0.Appearance.NightMode=" + options.NightMode;
			}

			if (options.Lighting != curVideoOptions.Lighting)
			{
				strRet += "&Image.I0.Appearance.Lighting=" + options.Lighting;
			}

			if (options.WhiteBalance != curVideoOptions.WhiteBalance)
			{
				strRet += "&Image.I0.Appearance.WhiteBalance=" + options.WhiteBalance;
			}

			if (options.RtspPort != curVideoOptions.RtspPort)
			{
				strRet += "&General.Network.RTSP.Port=" + options.RtspPort;
			}

			if (options.RtspEnabled != curVideoOptions.RtspEnabled)
			{
				// The camera takes RTSP enabled as "1" or "0".
				strRet += "&General.Network.RTSP.Enabled=" + (options.RtspEnabled ? "1" : "0");
			}
        
            if (options.AudioOn != curVideoOptions.AudioOn)
            {
                // Turning audio on selects g711 encoding; turning it off sends "Off".
                strRet += "&Audio.AudioSource.A0.AudioEncoding=" + (options.AudioOn ? "g711" : "Off");
			}

			// The IR type is sent only when the current type is known (not -1), the new value lies
			// between 0 and the largest value in LedIrLightingTypes, and it differs. The name
			// whose value matches is sent; if no entry has that value, nothing is appended.
			if (curVideoOptions.LedIrLightingType != -1 && options.LedIrLightingType > -1 && options.LedIrLightingType <= NSeriesVideoOptions.LedIrLightingTypes.Values.Max() &&
				curVideoOptions.LedIrLightingType != options.LedIrLightingType)
			{
				foreach (KeyValuePair<string, int> kvp in NSeriesVideoOptions.LedIrLightingTypes)
				{
					if (kvp.Value == options.LedIrLightingType)
					{
						strRet += "&ImageSource.I0.IR.Type=" + kvp.Key;
						break;
					}
				}
			}

			// A null MaxFPS means the key is never sent.
			if (options.MaxFPS != null)
			{
				if (options.MaxFPS != curVideoOptions.MaxFPS)
				{
					strRet += "&Image.I0.MPEG4.RateControl.MaxFPS=" + options.MaxFPS.Value;
				}
			}

			return strRet;
		}

		/// <summary>
		/// Walks the profiles present in both option sets, stopping at the shorter list. Each pass
		/// sets ProfileIndex on both objects before reading. The finally block restores both
		/// indexes even if reading throws. Audio, sensor and LED keys follow once, after the loop.
		/// </summary>
		public string VideoParamsStringN37210Group(NSeriesVideoOptions changed)
		{
			StringBuilder sb = new StringBuilder();
			NSeriesVideoOptions cur = curVideoOptions;

			int current = changed.ProfileIndex;
			int savedProfileIndex = cur.ProfileIndex;
			try
			{
				for (int i = 0; i < changed.ProfileNames.Count; i++)
				{
					if (i >= cur.ProfileNames.Count)
					{
						break;
					}
					changed.ProfileIndex = i;
					cur.ProfileIndex = i;

					// A codec change is written for each profile in turn.
					if (cur.VideoFormat != changed.VideoFormat)
					{
						sb.AppendFormat("&StreamProfile.I{0}.Video.Codec={1}", i, changed.VideoFormat);
						NeedReconnect = true;
					}

					// Each setting checks the generic field first, then H264, MJPEG, MPEG4 and
					// 3GPP. The first difference wins, so at most one value per key is emitted for
					// a profile.
					string resolution = null;
					{
						if (cur.ResolutionRepresentation != changed.ResolutionRepresentation)
						{
							resolution = changed.ResolutionRepresentation;
						}
						else if (cur.ResolutionRepresentation_H264 != changed.ResolutionRepresentation_H264)
						{
							resolution = changed.ResolutionRepresentation_H264;
						}
						else if (cur.ResolutionRepresentation_MJPEG != changed.ResolutionRepresentation_MJPEG)
						{
							resolution = changed.ResolutionRepresentation_MJPEG;
						}
						else if (cur.ResolutionRepresentation_MPEG4 != changed.ResolutionRepresentation_MPEG4)
						{
							resolution = changed.ResolutionRepresentation_MPEG4;
						}
						else if (cur.ResolutionRepresentation_G3PP != changed.ResolutionRepresentation_G3PP)
						{
							resolution = changed.ResolutionRepresentation_G3PP;
						}
					}
					if (resolution != null)
					{
						sb.AppendFormat("&StreamProfile.I{0}.Video.Resolution={1}", i, resolution);
						NeedReconnect = true;
					}

					// float.MinValue marks "unchanged", as int.MinValue does for quant below.
					float fps = float.MinValue;
					if (cur.FrameRate != changed.FrameRate)
					{
						fps = changed.FrameRate;
					}
					else if (cur.FrameRate_H264 != changed.FrameRate_H264)
					{
						fps = changed.FrameRate_H264;
					}
					else if (cur.FrameRate_MJPEG != changed.FrameRate_MJPEG)
					{
						fps = changed.FrameRate_MJPEG;
					}
					else if (cur.FrameRate_MPEG4 != changed.FrameRate_MPEG4)
					{
						fps = changed.FrameRate_MPEG4;
					}
					else if (cur.FrameRate_G3PP != changed.FrameRate_G3PP)
					{
						fps = changed.FrameRate_G3PP;
					}
					if (fps != float.MinValue)
					{
						sb.AppendFormat("&StreamProfile.I{0}.Video.FPS={1}", i, fps);
					}

					string type = null;
					if (cur.RateControl != changed.RateControl)
					{
						type = changed.RateControl;
					}
					else if (cur.RateControl_H264 != changed.RateControl_H264)
					{
						type = changed.RateControl_H264;
					}
					else if (cur.RateControl_MJPEG != changed.RateControl_MJPEG)
					{
						type = changed.RateControl_MJPEG;
					}
					else if (cur.RateControl_MPEG4 != changed.RateControl_MPEG4)
					{
						type = changed.RateControl_MPEG4;
					}
					else if (cur.RateControl_G3PP != changed.RateControl_G3PP)
					{
						type = changed.RateControl_G3PP;
					}
					if (type != null)
					{
						sb.AppendFormat("&StreamProfile.I{0}.Video.Quality.Mode={1}", i, type);
						NeedReconnect = true;
					}

					string bitrate = null;
					if (cur.Bitrate != changed.Bitrate)
					{
						bitrate = changed.Bitrate.ToString();
					}
					else if (cur.Bitrate_string_H264 != changed.Bitrate_string_H264)
					{
						bitrate = changed.Bitrate_string_H264;
					}
					else if (cur.Bitrate_string_MJPEG != changed.Bitrate_string_MJPEG)
					{
						bitrate = changed.Bitrate_string_MJPEG;
					}
					else if (cur.Bitrate_string_MPEG4 != changed.Bitrate_string_MPEG4)
					{
						bitrate = changed.Bitrate_string_MPEG4;
					}
					else if (cur.Bitrate_string_G3PP != changed.Bitrate_string_G3PP)
					{
						bitrate = changed.Bitrate_string_G3PP;
					}
					if (bitrate != null)
					{
						// Bitrates are normalised to the camera's unit form. A value with "k"
						// after its first character is kept, with "K" lowercased. An integer of
						// 1024 or more becomes megabits with one decimal: 2048 gives "2.0M" and
						// 1536 gives "1.5M". A smaller integer gets "k": 512 gives "512k".
						// Anything else passes through unchanged.
						int iBitrateValue = 0;
						if (bitrate.IndexOf("k", 0, StringComparison.InvariantCultureIgnoreCase) > 0)
						{
							//was already a string of the format "123k", do nothing
							bitrate = bitrate.Replace("K", "k");
						}
						else if (Int32.TryParse(bitrate, out iBitrateValue)) //was an integer value?
						{
							if (iBitrateValue >= 1024)
							{ //convert to Mbits
								bitrate = Math.Round((double)iBitrateValue / 1024, 1).ToString("F1") + "M";
							}
							else
							{ //convert to kbits
								bitrate = iBitrateValue.ToString() + "k";
							}
						}
						// ToString("F1") follows the current culture, so a comma decimal such as
						// "1,5M" is turned into "1.5M".
						bitrate = bitrate.Replace(",", ".");
						sb.AppendFormat("&StreamProfile.I{0}.Video.Quality.BitRate={1}", i, bitrate);
						NeedReconnect = true;
					}

					int quant = int.MinValue;
					if (cur.Quant_H264 != changed.Quant_H264)
					{
						quant = changed.Quant_H264;
					}
					else if (cur.Quant_MJPEG != changed.Quant_MJPEG)
					{
						quant = changed.Quant_MJPEG;
					}
					else if (cur.Quant_MPEG4 != changed.Quant_MPEG4)
					{
						quant = changed.Quant_MPEG4;
					}
					if (quant != int.MinValue)
					{
						sb.AppendFormat("&StreamProfile.I{0}.Video.Quality.Quant={1}", i, quant);
					}
				}
			}
			finally
			{
				cur.ProfileIndex = savedProfileIndex;
				changed.ProfileIndex = current;
			}

			if (cur.AudioFormat != changed.AudioFormat)
			{
				// Only PCMU, PCMA and AMR produce an encoding key; any other format appends
				// nothing but still sets NeedReboot.
				switch (changed.AudioFormat)
				{					
					case StreamFormat.PCMU:
						sb.AppendFormat("&Audio.AudioSource.A0.AudioEncoding={0}", "g.711_u-law");
						break;
					case StreamFormat.PCMA:
						sb.AppendFormat("&Audio.AudioSource.A0.AudioEncoding={0}", "g.711_a-law");
						break;
					case StreamFormat.TEL_AUDIO_TYPE_AMR:
						sb.AppendFormat("&Audio.AudioSource.A0.AudioEncoding={0}", "AMR");
						break;
				}
				NeedReboot = true;
			}

			if (cur.AudioGain != changed.AudioGain)
			{
				sb.AppendFormat("&Audio.AudioSource.A0.AudioInputGain={0}", changed.AudioGain);
			}

			if (cur.AudioOn != changed.AudioOn)
			{
				// Audio is enabled or disabled only on profile I0.
				sb.AppendFormat("&StreamProfile.I0.Audio.Enabled={0}", changed.AudioOn ? "on" : "off");
				NeedReboot = true;
			}

			// This strips "Hz" on the caller's object before comparing, so "50Hz" is both compared
			// and sent as "50".
			changed.Lighting_string = changed.Lighting_string.Replace("Hz", "");
			if (changed.Lighting_string != curVideoOptions.Lighting_string)
			{
				sb.AppendFormat("&ImageSource.I0.Sensor.PowerFrequency={0}", changed.Lighting_string);
			}

			if (changed.Flip != curVideoOptions.Flip)
			{
				sb.AppendFormat("&ImageSource.I0.Sensor.Flip={0}", changed.Flip);
			}

			if (changed.Mirror != curVideoOptions.Mirror)
			{
				sb.AppendFormat("&ImageSource.I0.Sensor.Mirror={0}", changed.Mirror);
			}

			if (changed.WhiteBalance != curVideoOptions.WhiteBalance)
			{
				sb.AppendFormat("&ImageSource.I0.Sensor.WhiteBalance={0}", changed.WhiteBalance);
			}

			if (changed.BLC != curVideoOptions.BLC)
			{
				sb.AppendFormat("&ImageSource.I0.Sensor.BackLightCompensate={0}", changed.BLC ? "on" : "off");
			}

			// The LED key is sent only when the current LED state is known and differs, as "yes"
			// or "no".
			if (curVideoOptions.LedIndicator != null && curVideoOptions.LedIndicator != changed.LedIndicator)
			{
				sb.AppendFormat(string.Format("&General.LedIndicator.Enabled={0}", (changed.LedIndicator.Value) ? "yes" : "no"));
			}

			return sb.ToString();
		}

	}
}
