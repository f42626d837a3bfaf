/*
 * Reads and writes a camera's settings through HTTP query strings sent to its CGI endpoints: event
 * inputs and actions, firmware and host name, the recording schedule and the on-screen text
 * overlay. Each method builds a URL from the ip and port in the connection string, gets a request
 * from HttpSource.GetWebRequest, constructs a CameraResponse from it, and reads values from
 * BodyLines under lowercase dotted keys. Shared state is the cached sysOptions,
 * NetworkSettings.CameraName, DeviceName and curVideoOptions. Setters wrap failures in
 * CameraParamsSetException and getters wrap them in CameraParamsReceptionException, except
 * SetSchedule, which publishes the failure and returns 1.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

using Peldatro.Camera;
using Peldatro.WebSourceView;
using DirectShowLib;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace Peldatro.BDSeries
{
	#region Camera
	public partial class Camera : BaseCamera, IJointUseElementProvider, ISerializable
	{
		#region Methods

		/// <summary>
		/// Pushes event settings in two update requests, and the second is sent only after the
		/// first response has been built. Each boolean becomes "yes" or "no", and each HighInput
		/// flag becomes "open" or "closed".
		/// </summary>
		public HHERR_CODE SetEventConfig(EventIOptions options)
		{
			HttpWebRequest request = null;
			try
			{
				string uri = "http://" + this._conString.ip + (this._conString.port > 0 ? ":" + this._conString.port.ToString() : "") + "/cgi-bin/admin/param.cgi?action=update" +
				"&Input.I0.Trig=" + (options.HighInput ? "open" : "closed") +
				"&Event.E0.Enabled=" + (options.InputOn ? "yes" : "no") +
				"&Event.E0.Actions.A0.Enabled=" + (options.InputOutTrigger ? "yes" : "no") +
				"&Event.E0.Actions.A6.Enabled=" + (options.InputRecording ? "yes" : "no") +
				"&Event.E0.FileName=" + options.InputFile +
				"&Event.E0.Suffix=" + options.InputSuffix.ToString() +
				"&Event.E0.MaxSequenceNumber=" + options.InputMaxNubmer.ToString();
				// Models other than BD75_5 use event E1 for motion. BD75_5 instead gets trigger
				// levels for inputs I1 to I3 and events E3 to E5 for inputs 2 to 4.
				if(CamModel != BD75_5)
				{
				uri +=				
				"&Event.E1.Enabled=" + (options.MotionOn ? "yes" : "no") +
				"&Event.E1.Actions.A0.Enabled=" + (options.MotionOutTrigger ? "yes" : "no") +
				"&Event.E1.Actions.A6.Enabled=" + (options.MotionRecording ? "yes" : "no") +
				"&Event.E1.FileName=" + options.MotionFile +
				"&Event.E1.Suffix=" + options.MotionSuffix.ToString() +
				"&Event.E1.MaxSequenceNumber=" + options.MotionMaxNubmer.ToString();
				}
				else
				{
				uri +=
				"&Input.I1.Trig=" + (options.HighInput2 ? "open" : "closed") +
				"&Input.I2.Trig=" + (options.HighInput3 ? "open" : "closed") +
				"&Input.I3.Trig=" + (options.HighInput4 ? "open" : "closed") +
				"&Event.E3.Enabled=" + (options.InputOn2 ? "yes" : "no") +
				"&Event.E3.Actions.A0.Enabled=" + (options.InputOutTrigger2 ? "yes" : "no") +
				"&Event.E3.Actions.A6.Enabled=" + (options.InputRecording2 ? "yes" : "no") +
				"&Event.E3.FileName=" + options.InputFile2 +
				"&Event.E3.Suffix=" + options.InputSuffix2.ToString() +
				"&Event.E3.MaxSequenceNumber=" + options.InputMaxNubmer2.ToString() +
				"&Event.E4.Enabled=" + (options.InputOn3 ? "yes" : "no") +
				"&Event.E4.Actions.A0.Enabled=" + (options.InputOutTrigger3 ? "yes" : "no") +
				"&Event.E4.Actions.A6.Enabled=" + (options.InputRecording3 ? "yes" : "no") +
				"&Event.E4.FileName=" + options.InputFile3 +
				"&Event.E4.Suffix=" + options.InputSuffix3.ToString() +
				"&Event.E4.MaxSequenceNumber=" + options.InputMaxNubmer3.ToString() +
				"&Event.E5.Enabled=" + (options.InputOn4 ? "yes" : "no") +
				"&Event.E5.Actions.A0.Enabled=" + (options.InputOutTrigger4 ? "yes" : "no") +
				"&Event.E5.Actions.A6.Enabled=" + (options.InputRecording4 ? "yes" : "no") +
				"&Event.E5.FileName=" + options.InputFile4 +
				"&Event.E5.Suffix=" + options.InputSuffix4.ToString() +
				"&Event.E5.MaxSequenceNumber=" + options.InputMaxNubmer4.ToString();
				}
				// The CameraResponse is built only for its side effect, and the object is
				// discarded.
				request = HttpSource.GetWebRequest(uri, _conString);
				new CameraResponse(request);
				// In this branch uri is reassigned, so the second request carries only the
				// pre-time and best-effort interval for E0 and E1.
				if(CamModel != BD75_5)
				{
				uri = "http://" + this._conString.ip + (this._conString.port > 0 ? ":" + this._conString.port.ToString() : "") + "/cgi-bin/admin/param.cgi?action=update" +
				"&Event.E0.Actions.A6.PreTime=" + options.InputRecordPreTime.ToString() +
				"&Event.E0.Actions.A6.BestEffortInterval=" + options.InputRecordFrameInterval.ToString();
				uri +=					
				"&Event.E1.Actions.A6.PreTime=" + options.MotionRecordPreTime.ToString() +
				"&Event.E1.Actions.A6.BestEffortInterval=" + options.MotionRecordFrameInterval.ToString();
				request = HttpSource.GetWebRequest(uri, _conString);
				new CameraResponse(request);
				}
				else
				{
					// Here uri is appended to rather than reset, so the second request resends
					// every parameter of the first one and adds the PTZ action A5 for events E0
					// and E3 to E5.
					uri +=
					"&Event.E0.Actions.A5.Enabled=" + (options.InputPTZEnabled ? "yes" : "no") +
					"&Event.E0.Actions.A5.Function=" + options.InputPTZFunction.ToString() +
					"&Event.E0.Actions.A5.FunctionLine=" + options.InputPTZLine.ToString() +
					"&Event.E0.Actions.A5.DwellTime=" + options.InputPTZTime.ToString() +
					"&Event.E3.Actions.A5.Enabled=" + (options.InputPTZEnabled2 ? "yes" : "no") +
					"&Event.E3.Actions.A5.Function=" + options.InputPTZFunction2.ToString() +
					"&Event.E3.Actions.A5.FunctionLine=" + options.InputPTZLine2.ToString() +	
					"&Event.E3.Actions.A5.DwellTime=" + options.InputPTZTime2.ToString() +					
					"&Event.E4.Actions.A5.Enabled=" + (options.InputPTZEnabled3 ? "yes" : "no") +
					"&Event.E4.Actions.A5.Function=" + options.InputPTZFunction3.ToString() +
					"&Event.E4.Actions.A5.FunctionLine=" + options.InputPTZLine3.ToString() +	
					"&Event.E4.Actions.A5.DwellTime=" + options.InputPTZTime3.ToString() +
					"&Event.E5.Actions.A5.Enabled=" + (options.InputPTZEnabled4 ? "yes" : "no") +
					"&Event.E5.Actions.A5.Function=" + options.InputPTZFunction4.ToString() +
					"&Event.E5.Actions.A5.FunctionLine=" + options.InputPTZLine4.ToString() +
					"&Event.E5.Actions.A5.DwellTime=" + options.InputPTZTime4.ToString();
					request = HttpSource.GetWebRequest(uri, _conString);
					new CameraResponse(request);
				}
			}
			catch (System.Threading.ThreadAbortException) { }
			catch (Exception ex)
			{
				// Any failure in either request surfaces as one CameraParamsSetException tagged
				// "SetEventConfig". A failure in the second request leaves the first request's
				// changes already applied.
				throw new CameraParamsSetException(this.conString, "SetEventConfig", ex);
			}
			finally
			{
				// The request is aborted after success or failure alike. Only the last request
				// object is held here, because the first one is overwritten once the second is
				// created.
				if (request != null) request.Abort();
			}
			return 0;
		}

		/// <summary>
		/// Returns cached system options once a firmware version is known. Otherwise it queries the
		/// host name and firmware groups in a single request.
		/// </summary>
		public override IAMSysOptions GetSysConfig()
		{
			HttpWebRequest request = null;
			try
			{
				// An empty SysVer counts as not loaded, so the camera is asked again.
				if (this.sysOptions != null && this.sysOptions.SysVer != "")
					return this.sysOptions;
				request = HttpSource.GetWebRequest("http://" + this._conString.ip + (this._conString.port > 0 ? ":" + this._conString.port.ToString() : "") +
					"/cgi-bin/admin/param.cgi?action=list&group=Network.HostName&group=Properties.Firmware", this._conString);
				CameraResponse response = new CameraResponse(request);
				string param = "root.properties.firmware.version";
				if (response.BodyLines.ContainsKey(param))
				{
					// A new SysOptions is created only when the firmware version key is present.
					// For example, version "5.20" with build number "3" gives SysVer "5.20 build
					// 3".
					this.sysOptions = new SysOptions();
					this.sysOptions.SysVer = (string)response.BodyLines[param];
					param = "root.properties.firmware.buildnumber";
					if(response.BodyLines.ContainsKey(param))
					{
						this.sysOptions.SysVer += String.Format(" build {0}", response.BodyLines[param]);
					}
				}
				// This step and the CameraName assignment need sysOptions to exist. On a first
				// call whose response lacks the version key, they fail and end in the
				// CameraParamsReceptionException below.
				param = "root.network.hostname";
				if (response.BodyLines.ContainsKey(param))
					this.sysOptions.SysName = (string)response.BodyLines[param];

				this.NetworkSettings.CameraName = this.sysOptions.SysName;
			}
			catch (System.Threading.ThreadAbortException)
			{
				// A thread abort yields null rather than an exception, so callers must expect
				// null.
				return null;
			}
			catch (Exception ex)
			{
				// The request is aborted only on failure, because this method has no finally
				// block.
				if (request != null)
				{
					request.Abort();
				}
				throw new CameraParamsReceptionException(this._conString, "SysConfig", ex);
			}

			return this.sysOptions;
		}

		/// <summary>
		/// Renames the camera through date.cgi, not through param.cgi. The return value is always
		/// 0, and failures are thrown.
		/// </summary>
		public override HHERR_CODE SetSysConfig(IAMSysOptions options)
		{
			HttpWebRequest request = null;

			try
			{
				// Only spaces are converted, so "Lobby Cam 2" is sent as "Lobby+Cam+2" and other
				// characters go in unchanged.
				request = HttpSource.GetWebRequest("http://" + this._conString.ip + (this._conString.port > 0 ? ":" + this._conString.port.ToString() : "")
					+ "/cgi-bin/date.cgi?system_hostname=" + options.SysName.Replace(' ', '+'), this._conString);
				new CameraResponse(request);
				// The local names change only after the response has been built, so a failed
				// request leaves them as they were.
				this.NetworkSettings.CameraName = options.SysName;
				this.DeviceName = options.SysName;
			}
			catch (System.Threading.ThreadAbortException) { }
			catch (Exception ex)
			{
				throw new CameraParamsSetException(this.conString, "Network.HostName", ex);
			}
			finally
			{
				if (request != null) request.Abort();
			}
			return 0;
		}
		
		/// <summary>
		/// Reads recording profile R0 into a CamSchedule. The names of missing keys are collected
		/// and reported together after the request ends.
		/// </summary>
		private CamSchedule GetSchedule()
		{
			var cs = new CamSchedule();
			HttpWebRequest request = null;
			var strError = "";
			try
			{
				request = HttpSource.GetWebRequest("http://" + this.conString.ip + (this.conString.port > 0 &&
				    this.conString.port != 80 ? ":" + this.conString.port.ToString() : "") + "/cgi-bin/admin/param.cgi?action=list&group=Recording.R0", this.conString);
				var response = new CameraResponse(request);
				if (response.BodyLines.Contains("root.recording.r0.enabled"))
				{
					// Any value other than "yes" means disabled.
					cs.Enabled = (string) response.BodyLines["root.recording.r0.enabled"] == "yes" ? true : false;
				}
				else
					strError += (strError.Length == 0 ? "" : ", ") + "ScheduleEnabled";

				// A default DateTime is midnight on day 1, so both values hold offsets. timeFinish
				// holds the duration, not an end time; for example "26:30" becomes day 2 at 02:30.
				// Convert.ToByte rejects parts above 255 and non-numeric parts, and the catch
				// wraps that error.
				var timeStart = new DateTime();
				var timeFinish = new DateTime();
				if (response.BodyLines.Contains("root.recording.r0.starttime") && response.BodyLines.Contains("root.recording.r0.duration"))
				{
					string[] buf;
					buf = ((string) response.BodyLines["root.recording.r0.starttime"]).Split(':');
					var h = Convert.ToByte(buf[0]);
					var m = Convert.ToByte(buf[1]);
					timeStart = timeStart.AddHours(h);
					timeStart = timeStart.AddMinutes(m);

					buf = ((string) response.BodyLines["root.recording.r0.duration"]).Split(':');
					h = Convert.ToByte(buf[0]);
					m = Convert.ToByte(buf[1]);
					timeFinish = timeFinish.AddHours(h);
					timeFinish = timeFinish.AddMinutes(m);
				}
				else
					strError += (strError.Length == 0 ? "" : ", ") + "ScheduleInterval";

				int days;
				if (response.BodyLines.Contains("root.recording.r0.weekdays"))
				{
					// Weekdays is a seven-digit string with Sunday first. Parsing it as an integer
					// drops leading zeros, so "0111110" becomes 111110, which the place-value
					// checks below still decode correctly.
					days = Convert.ToInt32(response.BodyLines["root.recording.r0.weekdays"]);
					// Start and duration are kept only when all seven days are set. In every other
					// case they are parsed and then dropped.
					if (days == 1111111)
						cs.Everyday.Add(new ScheduleElement(timeStart, timeFinish, true));

					// Each step tests one decimal place and subtracts it when the digit is 1.
					// Integer division already floors the value. Trace for 111110: Sunday gives 0,
					// so it is off; Monday gives 1, leaving 11110; Tuesday, Wednesday, Thursday
					// and Friday each give 1, leaving 0; Saturday is off.
					if (Math.Floor((double)(days/1000000)) == 1)
					{
						cs.Sunday.Add(new ScheduleElement(DateTime.MinValue, DateTime.MinValue, true));
						days -= 1000000;
					}
					else
						cs.Sunday.Add(new ScheduleElement(DateTime.MinValue, DateTime.MinValue, false));

					if (Math.Floor((double)(days/100000)) == 1)
					{
						cs.Monday.Add(new ScheduleElement(DateTime.MinValue, DateTime.MinValue, true));
						days -= 100000;
					}
					else
						cs.Monday.Add(new ScheduleElement(DateTime.MinValue, DateTime.MinValue, false));

					if (Math.Floor((double)(days/10000)) == 1)
					{
						cs.Tuesday.Add(new ScheduleElement(DateTime.MinValue, DateTime.MinValue, true));
						days -= 10000;
					}
					else
						cs.Tuesday.Add(new ScheduleElement(DateTime.MinValue, DateTime.MinValue, false));

					if (Math.Floor((double)(days/1000)) == 1)
					{
						cs.Wednesday.Add(new ScheduleElement(DateTime.MinValue, DateTime.MinValue, true));
						days -= 1000;
					}
					else
						cs.Wednesday.Add(new ScheduleElement(DateTime.MinValue, DateTime.MinValue, false));

					if (Math.Floor((double)(days/100)) == 1)
					{
						cs.Thursday.Add(new ScheduleElement(DateTime.MinValue, DateTime.MinValue, true));
						days -= 100;
					}
					else
						cs.Thursday.Add(new ScheduleElement(DateTime.MinValue, DateTime.MinValue, false));

					if (Math.Floor((double)(days/10)) == 1)
					{
						cs.Friday.Add(new ScheduleElement(DateTime.MinValue, DateTime.MinValue, true));
						days -= 10;
					}
					else
						cs.Friday.Add(new ScheduleElement(DateTime.MinValue, DateTime.MinValue, false));

					// After the subtractions only the Saturday digit remains.
					if (days == 1)
						cs.Saturday.Add(new ScheduleElement(DateTime.MinValue, DateTime.MinValue, true));
					else
						cs.Saturday.Add(new ScheduleElement(DateTime.MinValue, DateTime.MinValue, false));
				}
				else
					strError += (strError.Length == 0 ? "" : ", ") + "ScheduleDays";
			}
			catch (System.Threading.ThreadAbortException) { }
			catch (Exception ex)
			{
				throw new CameraParamsReceptionException(this._conString, "ScheduleParams", ex);
			}
			finally
			{
				if (request != null)
				{
					request.Abort();
				}
			}
			// This check also runs after a swallowed thread abort. A response missing two groups
			// raises a single exception such as "ScheduleInterval, ScheduleDays".
			if (strError.Length > 0)
				throw new CameraParamsReceptionException(this._conString, strError);
			return cs;
		}

		/// <summary>
		/// Writes recording profile R0 and returns 0 on success or 1 on failure instead of
		/// throwing, except for the permission check.
		/// </summary>
		private HHERR_CODE SetSchedule(CamSchedule schedule)
		{
			// The permission check runs before any request is built.
			if (this.securityLevel < UserSecurityLevelType.FullAccessRights)
				throw new PermissionRestrictionException(this._conString, this.securityLevel);
			HHERR_CODE result = 0;
			HttpWebRequest request = null;
			var requestUrl = "";
			try
			{
				requestUrl = requestUrl + ("http://" + this.conString.ip + (this.conString.port > 0 && this.conString.port != 80 ? ":" + this.conString.port.ToString() : "")) +
						   "/cgi-bin/admin/param.cgi?action=update";
				requestUrl += "&Recording.R0.Enabled=" + (schedule.Enabled ? "yes" : "no");
				// Builds seven '0' or '1' characters, Sunday first, in the same order GetSchedule
				// decodes. Only the first element of each day list is consulted, and an empty list
				// counts as '0'.
				var time = (schedule.Sunday.Count > 0
								? schedule.Sunday[0].Active ? "1" : "0"
								: "0") +
						   (schedule.Monday.Count > 0
								? schedule.Monday[0].Active ? "1" : "0"
								: "0") +
						   (schedule.Tuesday.Count > 0
								? schedule.Tuesday[0].Active ? "1" : "0"
								: "0") +
						   (schedule.Wednesday.Count > 0
								? schedule.Wednesday[0].Active ? "1" : "0"
								: "0") +
						   (schedule.Thursday.Count > 0
								? schedule.Thursday[0].Active ? "1" : "0"
								: "0") +
						   (schedule.Friday.Count > 0
								? schedule.Friday[0].Active ? "1" : "0"
								: "0") +
						   (schedule.Saturday.Count > 0
								? schedule.Saturday[0].Active ? "1" : "0"
								: "0");
				requestUrl += "&Recording.R0.Weekdays=" + time;

				// Without an Everyday entry, only the Enabled and Weekdays settings are sent.
				if (schedule.Everyday.Count > 0)
				{
					requestUrl += "&Recording.R0.Starttime=" + schedule.Everyday[0].Start.ToString("HH:mm");
					// The duration is taken from Finish as an end clock, with Day 2 meaning the
					// next day. For example, Start 22:45 and Finish day 2 06:15 give hours 24 + 6
					// − 22 = 8 and minutes 15 − 45 = −30. The borrow below turns that into 7:30.
					var hours = (schedule.Everyday[0].Finish.Day - 1)*24 + schedule.Everyday[0].Finish.Hour -
								schedule.Everyday[0].Start.Hour;
					var minutes = schedule.Everyday[0].Finish.Minute - schedule.Everyday[0].Start.Minute;
					if (minutes < 0)
					{
						hours--;
						minutes += 60;
					}
					// Minutes are padded to two digits through the "mm" format, so 5 becomes "05".
					// Hours are not padded.
					var durationTime = new DateTime();
					durationTime = durationTime.AddMinutes(minutes);
					requestUrl += "&Recording.R0.Duration=" + hours.ToString() + ":" + durationTime.ToString("mm");
				}

				request = HttpSource.GetWebRequest(requestUrl, this.conString);
				new CameraResponse(request);
			}
			catch (System.Threading.ThreadAbortException) { }
			catch (Exception ex)
			{
				// The error is published rather than thrown, so the caller sees only the returned
				// code.
				ExceptionManager.Publish(new CameraParamsSetException(this.conString, "ScheduleParams", ex));
				result = (HHERR_CODE)1;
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
		/// Reads the text overlay of image I0. Any key missing from the response leaves that field
		/// at the OSDOptions default.
		/// </summary>
		public OSDOptions GetNOSDConfig()
		{
			var osdo = new OSDOptions();
			HttpWebRequest request = null;
			try
			{
				request = HttpSource.GetWebRequest("http://" + this._conString.ip + (this._conString.port > 0 ? ":" + this._conString.port.ToString() : "") +
					"/cgi-bin/admin/param.cgi?action=list&group=Image.I0.Text", this._conString);
				var response = new CameraResponse(request);
				if (response.BodyLines.ContainsKey("root.image.i0.text.dateenabled"))
				{
					// Any value other than "yes" turns the flag off.
					if ((string)response.BodyLines["root.image.i0.text.dateenabled"] == "yes")
						osdo.DateOn = true;
					else
						osdo.DateOn = false;
				}
				if (response.BodyLines.ContainsKey("root.image.i0.text.clockenabled"))
				{
					if ((string)response.BodyLines["root.image.i0.text.clockenabled"] == "yes")
						osdo.ClockOn = true;
					else
						osdo.ClockOn = false;
				}
				if (response.BodyLines.ContainsKey("root.image.i0.text.textenabled"))
				{
					if ((string)response.BodyLines["root.image.i0.text.textenabled"] == "yes")
						osdo.TextOn = true;
					else
						osdo.TextOn = false;
				}
				if (response.BodyLines.ContainsKey("root.image.i0.text.string"))
					osdo.Text = (string)response.BodyLines["root.image.i0.text.string"];
				if (response.BodyLines.ContainsKey("root.image.i0.text.color"))
					osdo.Color = (string)response.BodyLines["root.image.i0.text.color"];
				if (response.BodyLines.ContainsKey("root.image.i0.text.bgcolor"))
					osdo.BGColor = (string)response.BodyLines["root.image.i0.text.bgcolor"];
			}
			catch (System.Threading.ThreadAbortException ex)
			{
				// Unlike the other methods, a thread abort is rethrown here and reaches the
				// caller.
				throw ex;
			}
			catch (Exception ex)
			{
				throw new CameraParamsReceptionException(this._conString, "OSDConfig", ex);
			}
			finally
			{
				if (request != null)
				{
					request.Abort();
				}
			}
			return osdo;
		}

		/// <summary>
		/// Writes every overlay field in one update request. Colors and text are inserted into the
		/// query exactly as given.
		/// </summary>
		public HHERR_CODE SetNOSDConfig(OSDOptions options)
		{
			HttpWebRequest request = null;
			try
			{
				request = HttpSource.GetWebRequest("http://" + this._conString.ip + (this._conString.port > 0 ? ":" + this._conString.port.ToString() : "") + "/cgi-bin/admin/param.cgi?action=update" +
					"&Image.I0.Text.Color=" + options.Color +
					"&Image.I0.Text.BGColor=" + options.BGColor +
					"&Image.I0.Text.String=" + options.Text + 
					"&Image.I0.Text.DateEnabled=" + (options.DateOn ? "yes" : "no")+ 
					"&Image.I0.Text.ClockEnabled=" + (options.ClockOn ? "yes" : "no")+
					"&Image.I0.Text.TextEnabled=" + (options.TextOn ? "yes" : "no"), this._conString);
				new CameraResponse(request);
			}
			catch (System.Threading.ThreadAbortException) { }
			catch (Exception ex)
			{
				throw new CameraParamsSetException(this.conString, "SetOSDConfig", ex);
			}
			finally
			{
				if (request != null) request.Abort();
			}
			return 0;
		}

		/// <summary>
		/// No request reaches the camera. The method returns what Clone gives back, not the
		/// curVideoOptions field itself.
		/// </summary>
		public override IAMVideoOptions GetVideoConfig()
		{
			return (IAMVideoOptions)this.curVideoOptions.Clone();
		}

		#endregion
	}
	#endregion
}
