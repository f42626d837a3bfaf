/*
 * Reads and writes a camera's on-screen display settings and reads its network storage settings
 * through the camera's HTTP param CGI. Each reader sends a list request and gets the reply as a
 * key-to-value map in CameraResponse.BodyLines. It copies the values it finds into a config object
 * and collects the names of absent values into a comma-separated string. That string is thrown in
 * a CameraParamsReceptionException once parsing ends. The OSD code accepts both the per-channel i0
 * keys and the flat keys. The storage reader tries the Event group first and falls back to the
 * NetworkStorage and AlarmBuffer groups when that reply is empty.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.Camera;
using Peldatro.WebSourceView;
using VideoSource;

namespace Peldatro.NSeries
{
	public partial class Camera : Peldatro.Camera.BaseCamera
	{
		#region OSD

		/// <summary>
		/// Fetches the Image parameter group and fills an OSDConfig. For each setting it prefers
		/// the root.image.i0.osd.* key and falls back to root.image.osd.*, so both key layouts
		/// parse the same way. Returns only when every setting except OSDOn was found.
		/// </summary>
		public OSDConfig GetNOSDConfig()
		{
			var osdConfig = new OSDConfig();
			HttpWebRequest request = null;
			// Collects the names of settings found under neither key, joined by ", ", and is
			// checked only after the request is released.
			string unrecievedParams = "";
			try
			{
				request = HttpSource.GetWebRequest(
					"http://" + conString.ip + (conString.port > 0 && conString.port != 80 ? ":" + conString.port : "") +
					"/cgi-bin/admin/param?action=list&group=Image", conString, true, true);

				// Building the response sends the request and parses the body into BodyLines,
				// which the lookups below read.
				var response = new CameraResponse(request, null, 0, true);

				if (response.BodyLines.ContainsKey("root.image.i0.osd.enabled"))
				{
					// The comparison is exact and case-sensitive, so any value other than "on"
					// (including "On" or an empty string) gives false.
					if ((string)response.BodyLines["root.image.i0.osd.enabled"] == "on")
						osdConfig.OSDOn = true;
					else
						osdConfig.OSDOn = false;
				}
				else if (response.BodyLines.ContainsKey("root.image.osd.enabled"))
				{
					if ((string)response.BodyLines["root.image.osd.enabled"] == "on")
						osdConfig.OSDOn = true;
					else
						osdConfig.OSDOn = false;
				}
				else
				{
					// An absent enabled key is not treated as missing. OSDOn stays null, and
					// SetNOSDConfig then leaves the Enabled parameter out of its update.
					osdConfig.OSDOn = null;
				}
				if (response.BodyLines.ContainsKey("root.image.i0.osd.date"))
				{
					if ((string)response.BodyLines["root.image.i0.osd.date"] == "on")
						osdConfig.DateOn = true;
					else
						osdConfig.DateOn = false;
				}
				else if (response.BodyLines.ContainsKey("root.image.osd.date"))
				{
					if ((string)response.BodyLines["root.image.osd.date"] == "on")
						osdConfig.DateOn = true;
					else
						osdConfig.DateOn = false;
				}
				else
				{
					unrecievedParams += (unrecievedParams.Length > 0 ? ", " : "") + "DateOn";
				}

				// Only the exact value "top" counts as top; any other value means bottom.
				if (response.BodyLines.ContainsKey("root.image.i0.osd.position"))
				{
					if ((string)response.BodyLines["root.image.i0.osd.position"] == "top")
						osdConfig.PositionTop = true;
					else
						osdConfig.PositionTop = false;
				}
				else if (response.BodyLines.ContainsKey("root.image.osd.position"))
				{
					if ((string)response.BodyLines["root.image.osd.position"] == "top")
						osdConfig.PositionTop = true;
					else
						osdConfig.PositionTop = false;
				}
				else
				{
					unrecievedParams += (unrecievedParams.Length > 0 ? ", " : "") + "Position";
				}

				// Colours are kept as the raw strings the camera sent, with no parsing or
				// validation.
				if (response.BodyLines.ContainsKey("root.image.i0.osd.textcolor"))
					osdConfig.TColor = (string)response.BodyLines["root.image.i0.osd.textcolor"];
				else if (response.BodyLines.ContainsKey("root.image.osd.textcolor"))
					osdConfig.TColor = (string)response.BodyLines["root.image.osd.textcolor"];
				else
				{
					unrecievedParams += (unrecievedParams.Length > 0 ? ", " : "") + "TextColor";
				}

				if (response.BodyLines.ContainsKey("root.image.i0.osd.bkcolor"))
					osdConfig.BColor = (string)response.BodyLines["root.image.i0.osd.bkcolor"];
				else if (response.BodyLines.ContainsKey("root.image.osd.bkcolor"))
					osdConfig.BColor = (string)response.BodyLines["root.image.osd.bkcolor"];
				else
				{
					unrecievedParams += (unrecievedParams.Length > 0 ? ", " : "") + "BackColor";
				}

				if (response.BodyLines.ContainsKey("root.image.i0.osd.alias"))
					osdConfig.Title = (string)response.BodyLines["root.image.i0.osd.alias"];
				else if (response.BodyLines.ContainsKey("root.image.osd.alias"))
					osdConfig.Title = (string)response.BodyLines["root.image.osd.alias"];
				else
				{
					unrecievedParams += (unrecievedParams.Length > 0 ? ", " : "") + "Title";
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				// Wraps any failure of the request or of parsing under the name "OSDParams". The
				// empty ThreadAbortException handler above keeps an abort from being wrapped here,
				// and the runtime re-raises the abort when that handler ends.
				throw new CameraParamsReceptionException(_conString, "OSDParams", ex, "");
			}
			finally
			{
				// Aborting in finally releases the connection on success and on failure alike.
				if (request != null)
					request.Abort();
			}

			// This check runs after the try block, so the missing-settings exception is not
			// re-wrapped by the catch above. For example, if textcolor and alias were absent, the
			// message names "TextColor, Title".
			if (unrecievedParams.Length > 0)
			{
				throw new CameraParamsReceptionException(_conString, unrecievedParams, "");
			}

			return osdConfig;
		}

		/// <summary>
		/// Writes an OSDConfig back to the camera with a single update request. A failed request is
		/// not thrown: it is published through ExceptionManager and reported as an error code,
		/// while NO_ERROR means the request completed.
		/// </summary>
		private HHERR_CODE SetNOSDConfig(OSDConfig options)
		{
			// The permission check runs before any network traffic. Any security level below 2047
			// throws at once.
			if ((long)this.securityLevel < 2047)
				throw new PermissionRestrictionException(_conString, this.securityLevel);

			HHERR_CODE rezult = HHERR_CODE.NO_ERROR;
			HttpWebRequest request = null;
			try
			{
				// The Modern subtype uses the per-channel Image.I0.OSD. names; every other subtype
				// uses the flat Image.OSD. names. The same prefix is repeated before each
				// parameter.
				string subTypeStr = cameraSubtype == Peldatro.NSeries.CameraSubtype.Modern ? "&Image.I0.OSD." : "&Image.OSD.";
				// For example, a Modern camera with Title "Cam" and OSDOn null gives
				// "...action=update&Image.I0.OSD.Alias=Cam&Image.I0.OSD.TextColor=...&Image.I0.OSD.Date=on&Image.I0.OSD.Position=top".
				// The Enabled parameter appears only when OSDOn has a value.
				request = HttpSource.GetWebRequest(
					"http://" + conString.ip + (conString.port > 0 && conString.port != 80 ? ":" + conString.port : "") +
					"/cgi-bin/admin/param?action=update" + subTypeStr + "Alias=" + options.Title + subTypeStr + "TextColor="
					+ options.TColor + subTypeStr + "BkColor=" + options.BColor + subTypeStr + "Date="
					+ (options.DateOn ? "on" : "off") + (options.OSDOn.HasValue ? subTypeStr + "Enabled=" + (options.OSDOn.Value ? "on" : "off") : "") + subTypeStr + "Position="
					+ (options.PositionTop ? "top" : "bottom"), conString, true, true);

                // The response is built only to carry out the request. Its body is not inspected,
                // so success means only that no exception was raised.
                var response = new CameraResponse(request, null, 0, true);
            }
            catch (ThreadAbortException)
            {
            }
			catch (Exception ex)
			{
                ExceptionManager.Publish(new CameraParamsSetException(conString, "OSDParams", ex));
				// Every exception, whatever its cause, is mapped to this single error code.
				rezult = HHERR_CODE.CAC_PASSWORD_INCORRECT_OR_NOT_ENOUGHT_PERMISSIONS_ERR;
			}
			finally
			{
				// Aborting in finally releases the connection whether the update succeeded or
				// failed.
				if (request != null)
					request.Abort();
			}
			return rezult;
		}

		#endregion

		#region NetworkStorage

		/// <summary>
		/// Reads the network storage settings using one of two parameter layouts. The Event group
		/// is tried first. If its reply has no lines, the NetworkStorage and AlarmBuffer groups are
		/// requested together. The parser that matches the reply fills the config and records which
		/// layout was used in RequestType.
		/// </summary>
		public NetworkStorageConfig GetNetworkStorageConfig()
		{
			var storageConfig = new NetworkStorageConfig();
			HttpWebRequest request = null;
			try
			{
				request = HttpSource.GetWebRequest(
					"http://" + conString.ip + (conString.port > 0 && conString.port != 80 ? ":" + conString.port : "") +
					"/cgi-bin/admin/param?action=list&group=Event", conString, true, true);
				var response = new CameraResponse(request, null, 0, true);
				// A non-empty Event reply decides the layout. The second request is sent only when
				// that reply had no lines at all.
				if (response.BodyLines.Count > 0)
				{
					storageConfig = ParseNetworkStorageEventParams(response);
				}
				else
				{
					request = HttpSource.GetWebRequest(
						"http://" + conString.ip + (conString.port > 0 && conString.port != 80 ? ":" + conString.port : "") +
						"/cgi-bin/admin/param?action=list&group=NetworkStorage&group=AlarmBuffer", conString, true, true);
					response = new CameraResponse(request, null, 0, true);
					if (response.BodyLines.Count > 0)
					{
						storageConfig = ParseNetworkStorageParams(response);
					}
					else
					{
						// Neither layout returned any data. The exception passes through the catch
						// below unchanged.
						throw new CameraParamsReceptionException(_conString, "NetworkStorageParams", "");
					}
				}
			}
			catch (Exception ex)
			{
				// The request is aborted only on this failure path, since there is no finally
				// block here.
				if (request != null)
					request.Abort();

				// Aborts and the parsers' own missing-settings exceptions are re-thrown as they
				// are, so the list of missing names reaches the caller. Any other error, such as a
				// conversion failure during parsing, is wrapped as NetworkStorageParams.
				if (ex is ThreadAbortException || ex is CameraParamsReceptionException)
					throw;

				throw new CameraParamsReceptionException(_conString, "NetworkStorageParams", ex, "");
			}
			return storageConfig;
		}

		/// <summary>
		/// Parses the event-style layout. It first reads the key prefixes and scans the keys for
		/// event numbers and scheduled entries. It then finds the first server slot whose type is
		/// "ns". Only when such a server exists does it read the server, media, scheduled and event
		/// settings.
		/// </summary>
		private NetworkStorageConfig ParseNetworkStorageEventParams(CameraResponse response)
		{
			var storageConfig = new NetworkStorageConfig();
			string unrecievedParams = "";
			storageConfig.RequestType = "event";
			string paramKey = "root.event.server.maxcnt";
			// This is the number of server slots to scan, 5 when the camera does not report
			// maxcnt.
			int maxEventCount = 5;
			if (response.BodyLines.ContainsKey(paramKey))
				maxEventCount = Convert.ToInt32(response.BodyLines[paramKey]);
			// Each prefix has a default letter and is lowercased wherever a key is built. For
			// example, the default server prefix "S" gives keys such as root.event.server.s0.type.
			paramKey = "root.event.server.prifix";
			storageConfig.ServerPrifix = "S";
			if (response.BodyLines.ContainsKey(paramKey))
				storageConfig.ServerPrifix = (string)response.BodyLines[paramKey];
			storageConfig.MediaPrefix = "M";
			paramKey = "root.event.media.prifix";
			if (response.BodyLines.ContainsKey(paramKey))
				storageConfig.MediaPrefix = (string)response.BodyLines[paramKey];
			storageConfig.EventPrefix = "E";
			paramKey = "root.event.list.prifix";
			if (response.BodyLines.ContainsKey(paramKey))
				storageConfig.EventPrefix = (string)response.BodyLines[paramKey];
			storageConfig.SchedulePrifix = "S";
			paramKey = "root.event.scheduled.prifix";
			if (response.BodyLines.ContainsKey(paramKey))
				storageConfig.SchedulePrifix = (string)response.BodyLines[paramKey];
			storageConfig.IsEventServerExist = false;
			storageConfig.IsScheduledExist = false;

			// With the default prefix "E", a key such as "root.event.list.e3.name" adds 3 to
			// EventsNumber, and repeated numbers are skipped. The pattern allows one digit before
			// ".name", so a key such as "e12.name" is not counted.
			var regexNumAlarmEvent = new Regex("^root.event.list." + storageConfig.EventPrefix.ToLower() + "(?<number>\\d{1})\\.name", RegexOptions.IgnoreCase | RegexOptions.Compiled);
			Match matchNumAlarmEvent;
			int eventNumber;
			foreach (string key in response.BodyLines.Keys)
			{
				matchNumAlarmEvent = regexNumAlarmEvent.Match(key);
				if (matchNumAlarmEvent.Success)
				{
					eventNumber = Convert.ToInt32(matchNumAlarmEvent.Groups["number"].Value);
					if (!storageConfig.EventsNumber.Contains(eventNumber))
						storageConfig.EventsNumber.Add(eventNumber);
				}
				else if (!storageConfig.IsScheduledExist && key.IndexOf("root.event.scheduled." + storageConfig.SchedulePrifix.ToLower()) >= 0)
				{
					// Any key containing root.event.scheduled. plus the lowercased schedule prefix
					// marks scheduled entries as present. Once set, the flag is not checked again.
					storageConfig.IsScheduledExist = true;
				}
			}
			storageConfig.On = false;

			storageConfig.ServerNumber = 0;
			// The first slot whose type is exactly "ns" is chosen. For example, if s0 has type
			// "email" and s1 has type "ns", ServerNumber becomes 1. When no slot matches, On stays
			// false and ServerNumber stays 0.
			for (int i = 0; i < maxEventCount; i++)
			{
				paramKey = "root.event.server." + storageConfig.ServerPrifix.ToLower() + i + ".type";
				if (response.BodyLines.ContainsKey(paramKey) && (string)response.BodyLines[paramKey] == "ns")
				{
					storageConfig.IsEventServerExist = true;
					storageConfig.On = true;
					storageConfig.ServerNumber = i;
					break;
				}
			}
			storageConfig.IsEventServerExist = storageConfig.On;
			// When no "ns" server was found, none of the settings below are read, nothing is
			// reported as missing, and the other fields keep whatever NetworkStorageConfig sets on
			// creation.
			if (storageConfig.On)
			{
				paramKey = "root.event.server." + (storageConfig.ServerPrifix).ToLower() + storageConfig.ServerNumber + ".protocol";
				if (response.BodyLines.ContainsKey(paramKey))
					storageConfig.FsType = (string)response.BodyLines[paramKey];
				else
					unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "FSType";

				paramKey = "root.event.server." + (storageConfig.ServerPrifix).ToLower() + storageConfig.ServerNumber + ".location";
				if (response.BodyLines.ContainsKey(paramKey))
					storageConfig.Path = (string)response.BodyLines[paramKey];
				else
					unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "Path";

				paramKey = "root.event.server." + (storageConfig.ServerPrifix).ToLower() + storageConfig.ServerNumber + ".workgroup";
				if (response.BodyLines.ContainsKey(paramKey))
					storageConfig.Workgroup = (string)response.BodyLines[paramKey];
				else
					unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "Workgroup";

				paramKey = "root.event.server." + (storageConfig.ServerPrifix).ToLower() + storageConfig.ServerNumber + ".username";
				if (response.BodyLines.ContainsKey(paramKey))
					storageConfig.Login = (string)response.BodyLines[paramKey];
				else
					unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "Login";

				paramKey = "root.event.server." + (storageConfig.ServerPrifix).ToLower() + storageConfig.ServerNumber + ".password";
				if (response.BodyLines.ContainsKey(paramKey))
					storageConfig.Password = (string)response.BodyLines[paramKey];
				else
					unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "Password";


				// The media and scheduled entries are looked up with the same index as the chosen
				// server. With server s1, the media key is root.event.media.m1.type.
				paramKey = "root.event.media." + storageConfig.MediaPrefix.ToLower() + storageConfig.ServerNumber + ".type";
				if (response.BodyLines.ContainsKey(paramKey))
				{
					if ((string)response.BodyLines[paramKey] == "video")
						storageConfig.VideoRecord = true;
					else
						storageConfig.VideoRecord = false;
				}
				else
					unrecievedParams = "VideoRecord";

				// The scheduled and event-list settings below use fixed defaults when absent and
				// are never reported as missing.
				paramKey = "root.event.scheduled." + storageConfig.SchedulePrifix.ToLower() + storageConfig.ServerNumber + ".enabled";
				if (response.BodyLines.ContainsKey(paramKey))
				{
					if ((string)response.BodyLines[paramKey] == "on")
						storageConfig.RecordEnabled = true;
					else
						storageConfig.RecordEnabled = false;
				}
				else
					storageConfig.RecordEnabled = true;

				paramKey = "root.event.media." + storageConfig.MediaPrefix.ToLower() + storageConfig.ServerNumber + ".imagename";
				if (response.BodyLines.ContainsKey(paramKey))
				{
					// Recording and alarm files share this single image name in this layout.
					storageConfig.RecordFile = (string)response.BodyLines[paramKey];
					storageConfig.AlarmFile = storageConfig.RecordFile;
				}
				else
					unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "RecordFile, AlarmFile";

				paramKey = "root.event.media." + storageConfig.MediaPrefix.ToLower() + storageConfig.ServerNumber + ".suffix";
				if (response.BodyLines.ContainsKey(paramKey))
					storageConfig.AlarmSuffix = (string)response.BodyLines[paramKey];
				else
					unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "AlarmSuffix";

				paramKey = "root.event.media." + storageConfig.MediaPrefix.ToLower() + storageConfig.ServerNumber + ".prealarm";
				if (response.BodyLines.ContainsKey(paramKey))
					storageConfig.PreAlarm = Convert.ToInt32(response.BodyLines[paramKey]);
				else
					unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "PreAlarm";

				paramKey = "root.event.media." + storageConfig.MediaPrefix.ToLower() + storageConfig.ServerNumber + ".postalarm";
				if (response.BodyLines.ContainsKey(paramKey))
					storageConfig.PostAlarm = Convert.ToInt32(response.BodyLines[paramKey]);
				else
					unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "PostAlarm";

				paramKey = "root.event.scheduled." + storageConfig.SchedulePrifix.ToLower() + storageConfig.ServerNumber + ".suffix";
				if (response.BodyLines.ContainsKey(paramKey))
					storageConfig.RecordSuffix = (string)response.BodyLines[paramKey];
				else
					storageConfig.RecordSuffix = "date";

				paramKey = "root.event.scheduled." + storageConfig.SchedulePrifix.ToLower() + storageConfig.ServerNumber + ".filesize";
				// Convert.ToByte accepts only 0 to 255. A larger or non-numeric value throws, and
				// GetNetworkStorageConfig then wraps the error.
				if (response.BodyLines.ContainsKey(paramKey))
					storageConfig.RecordSize = Convert.ToByte((string)response.BodyLines[paramKey]);
				else
					storageConfig.RecordSize = 2;

				paramKey = "root.event.scheduled." + storageConfig.SchedulePrifix.ToLower() + storageConfig.ServerNumber + ".cyclicsize";
				if (response.BodyLines.ContainsKey(paramKey))
					storageConfig.RecordFullSize = Convert.ToUInt32((string)response.BodyLines[paramKey]);
				else
					storageConfig.RecordFullSize = 1024000;

				paramKey = "root.event.scheduled." + storageConfig.SchedulePrifix.ToLower() + storageConfig.ServerNumber + ".period";
				if (response.BodyLines.ContainsKey(paramKey))
				{
					if ((string)response.BodyLines[paramKey] == "period")
						storageConfig.RecordPeriodical = true;
					else
						storageConfig.RecordPeriodical = false;
				}
				else
					storageConfig.RecordPeriodical = true;

				paramKey = "root.event.scheduled." + storageConfig.SchedulePrifix.ToLower() + storageConfig.ServerNumber + ".schedule";
				if (response.BodyLines.ContainsKey(paramKey))
					storageConfig.ScheduleNumberRecord = Convert.ToInt32(response.BodyLines[paramKey]);
				else
					storageConfig.ScheduleNumberRecord = -1;

				// Event-list settings always come from entry 0, whatever the chosen server index
				// is.
				paramKey = "root.event.list." + storageConfig.EventPrefix.ToLower() + "0.schedule";
				if (response.BodyLines.ContainsKey(paramKey))
					storageConfig.ScheduleNumberAlarm = Convert.ToInt32(response.BodyLines[paramKey]);
				else
					storageConfig.ScheduleNumberAlarm = -1;

				paramKey = "root.event.list." + storageConfig.EventPrefix.ToLower() + "0.enabled";
				if (response.BodyLines.ContainsKey(paramKey))
				{
					if ((string)response.BodyLines[paramKey] == "on")
						storageConfig.AlarmReact = true;
					else
						storageConfig.AlarmReact = false;
				}
				else
					storageConfig.AlarmReact = true;

				paramKey = "root.event.list." + storageConfig.EventPrefix.ToLower() + "0.trigger.type";
				if (response.BodyLines.ContainsKey(paramKey))
				{
					// Only the exact, capitalised value "Motion" sets AlarmMotion.
					if ((string)response.BodyLines[paramKey] == "Motion")
						storageConfig.AlarmMotion = true;
					else
						storageConfig.AlarmMotion = false;
				}
				else
					storageConfig.AlarmMotion = true;

				paramKey = "root.event.list." + storageConfig.EventPrefix.ToLower() + "0.period";
				if (response.BodyLines.ContainsKey(paramKey))
				{
					// In this group the value "schedule" means periodical, while the scheduled
					// group above tests for "period".
					if ((string)response.BodyLines[paramKey] == "schedule")
						storageConfig.Periodical = true;
					else
						storageConfig.Periodical = false;
				}
				else
					storageConfig.Periodical = true;

				paramKey = "root.event.list." + storageConfig.EventPrefix.ToLower() + "0.interval";
				if (response.BodyLines.ContainsKey(paramKey))
					storageConfig.Interval = Convert.ToInt32(response.BodyLines[paramKey]);
				else
					storageConfig.Interval = 0;

				paramKey = "root.event.list." + storageConfig.EventPrefix.ToLower() + "0.trigger.condition";
				if (response.BodyLines.ContainsKey(paramKey))
					storageConfig.TriggerCondition = (string)response.BodyLines[paramKey];
				else
					storageConfig.TriggerCondition = "x";
			}

			// The names collected here come only from the server and media keys, since every other
			// setting has a default.
			if (unrecievedParams.Length > 0)
			{
				throw new CameraParamsReceptionException(_conString, unrecievedParams, "");
			}
			return storageConfig;
		}

		/// <summary>
		/// Parses the flat NetworkStorage layout together with the pre-alarm and post-alarm times
		/// from AlarmBuffer. No setting has a default here: each absent key adds its name to the
		/// missing list, and the method throws at the end if any name was collected.
		/// </summary>
		private NetworkStorageConfig ParseNetworkStorageParams(CameraResponse response)
		{
			var storageConfig = new NetworkStorageConfig();
			string unrecievedParams = "";
			storageConfig.RequestType = "networkstorage";
			if (response.BodyLines.ContainsKey("root.networkstorage.enabled"))
			{
				if ((string)response.BodyLines["root.networkstorage.enabled"] == "on")
					storageConfig.On = true;
				else
					storageConfig.On = false;
			}
			else
				unrecievedParams = "Enabled";

			if (response.BodyLines.ContainsKey("root.networkstorage.imagetype"))
			{
				// Only "mpeg4" counts as video recording; any other image type gives false.
				if ((string)response.BodyLines["root.networkstorage.imagetype"] == "mpeg4")
					storageConfig.VideoRecord = true;
				else
					storageConfig.VideoRecord = false;
			}
			else
				unrecievedParams = "VideoRecord";

			if (response.BodyLines.ContainsKey("root.networkstorage.workgroup"))
				storageConfig.Workgroup = (string)response.BodyLines["root.networkstorage.workgroup"];
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "Workgroup";

			if (response.BodyLines.ContainsKey("root.networkstorage.type"))
				storageConfig.FsType = (string)response.BodyLines["root.networkstorage.type"];
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "FSType";

			if (response.BodyLines.ContainsKey("root.networkstorage.location"))
				storageConfig.Path = (string)response.BodyLines["root.networkstorage.location"];
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "Path";

			if (response.BodyLines.ContainsKey("root.networkstorage.username"))
				storageConfig.Login = (string)response.BodyLines["root.networkstorage.username"];
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "Login";

			if (response.BodyLines.ContainsKey("root.networkstorage.password"))
				storageConfig.Password = (string)response.BodyLines["root.networkstorage.password"];
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "Password";

			if (response.BodyLines.ContainsKey("root.networkstorage.alarm.enabled"))
			{
				if ((string)response.BodyLines["root.networkstorage.alarm.enabled"] == "on")
					storageConfig.AlarmReact = true;
				else
					storageConfig.AlarmReact = false;
			}
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "AlarmReaction";

			if (response.BodyLines.ContainsKey("root.networkstorage.alarm.filename"))
				storageConfig.AlarmFile = (string)response.BodyLines["root.networkstorage.alarm.filename"];
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "AlarmFile";

			if (response.BodyLines.ContainsKey("root.networkstorage.alarm.suffix"))
				storageConfig.AlarmSuffix = (string)response.BodyLines["root.networkstorage.alarm.suffix"];
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "AlarmSuffix";

			if (response.BodyLines.ContainsKey("root.networkstorage.alarm.motion"))
			{
				if ((string)response.BodyLines["root.networkstorage.alarm.motion"] == "on")
					storageConfig.AlarmMotion = true;
				else
					storageConfig.AlarmMotion = false;
			}
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "MotionAlarm";

			// The audio alarm key is read, and reported missing, only for the Megapixel subtype.
			// On other subtypes AlarmAudio is left as it was on creation.
			if (cameraSubtype == Peldatro.NSeries.CameraSubtype.Megapixel)
			{
				if (response.BodyLines.ContainsKey("root.networkstorage.alarm.audio"))
				{
					if ((string)response.BodyLines["root.networkstorage.alarm.audio"] == "on")
						storageConfig.AlarmAudio = true;
					else
						storageConfig.AlarmAudio = false;
				}
				else
					unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "AudioAlarm";
			}

			if (response.BodyLines.ContainsKey("root.networkstorage.alarm.sensorin"))
			{
				if ((string)response.BodyLines["root.networkstorage.alarm.sensorin"] == "on")
					storageConfig.AlarmSensor = true;
				else
					storageConfig.AlarmSensor = false;
			}
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "SensorAlarm";

			if (response.BodyLines.ContainsKey("root.networkstorage.alarm.bufferenabled"))
			{
				if ((string)response.BodyLines["root.networkstorage.alarm.bufferenabled"] == "on")
					storageConfig.AlarmBuffer = true;
				else
					storageConfig.AlarmBuffer = false;
			}
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "NetAlarm";

			// The record time must fit in a byte (0 to 255), or the conversion throws.
			if (response.BodyLines.ContainsKey("root.networkstorage.alarm.recordtime"))
				storageConfig.RecordTime = Convert.ToByte((string)response.BodyLines["root.networkstorage.alarm.recordtime"]);
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "RecordTime";

			if (response.BodyLines.ContainsKey("root.networkstorage.alarm.period"))
			{
				// In this layout both period flags test for the value "period".
				if ((string)response.BodyLines["root.networkstorage.alarm.period"] == "period")
					storageConfig.Periodical = true;
				else
					storageConfig.Periodical = false;
			}
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "Periodical";

			if (response.BodyLines.ContainsKey("root.networkstorage.record.enabled"))
			{
				if ((string)response.BodyLines["root.networkstorage.record.enabled"] == "on")
					storageConfig.RecordEnabled = true;
				else
					storageConfig.RecordEnabled = false;
			}
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "RecordEnabled";

			if (response.BodyLines.ContainsKey("root.networkstorage.record.suffix"))
				storageConfig.RecordSuffix = (string)response.BodyLines["root.networkstorage.record.suffix"];
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "RecordSuffix";

			if (response.BodyLines.ContainsKey("root.networkstorage.record.filename"))
				storageConfig.RecordFile = (string)response.BodyLines["root.networkstorage.record.filename"];
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "RecordFile";

			if (response.BodyLines.ContainsKey("root.networkstorage.record.filesize"))
				storageConfig.RecordSize = Convert.ToByte((string)response.BodyLines["root.networkstorage.record.filesize"]);
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "RecordFileSize";

			if (response.BodyLines.ContainsKey("root.networkstorage.record.cyclicsize"))
				storageConfig.RecordFullSize = Convert.ToUInt32((string)response.BodyLines["root.networkstorage.record.cyclicsize"]);
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "RecordFullSize";

			if (response.BodyLines.ContainsKey("root.networkstorage.record.period"))
			{
				if ((string)response.BodyLines["root.networkstorage.record.period"] == "period")
					storageConfig.RecordPeriodical = true;
				else
					storageConfig.RecordPeriodical = false;
			}
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "RecordPeriod";

			// The pre-alarm and post-alarm times come from the AlarmBuffer group, which was
			// requested together with NetworkStorage.
			if (response.BodyLines.ContainsKey("root.alarmbuffer.recordtime.prealarm"))
				storageConfig.PreAlarm = Convert.ToInt32((string)response.BodyLines["root.alarmbuffer.recordtime.prealarm"]);
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "PreAlarm";

			if (response.BodyLines.ContainsKey("root.alarmbuffer.recordtime.postalarm"))
				storageConfig.PostAlarm = Convert.ToInt32((string)response.BodyLines["root.alarmbuffer.recordtime.postalarm"]);
			else
				unrecievedParams += (unrecievedParams.Length == 0 ? "" : ",") + "PostAlarm";

			// Settings that were found are discarded when this exception is thrown. The caller
			// receives only the names of the missing ones.
			if (unrecievedParams.Length > 0)
			{
				throw new CameraParamsReceptionException(_conString, unrecievedParams, "");
			}
			return storageConfig;
		}

		#endregion
	}
}
