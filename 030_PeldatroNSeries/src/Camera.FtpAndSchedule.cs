/*
 * Reads and writes the camera's FTP upload settings and reads its weekly event schedules, all
 * through the camera's param CGI over HTTP. GetFTPConfig and GetSchedule send list requests, map
 * the returned "root.*" keys onto FTPConfig or CamSchedule, and collect any expected keys that are
 * absent into one exception raised after the request is aborted. SetFTPConfig sends the settings
 * back as four update requests, percent-encoding free-text values through EncodeQueryValue.
 * IsNewModelTypeSchedule and IsNewModelTypeScheduleItem inspect an already fetched response and
 * vote on whether the schedule values are written as time ranges or in the older per-hour form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.WebSourceView;
using Peldatro.Camera;
using System.Globalization;


namespace Peldatro.NSeries
{
	public partial class Camera : BaseCamera
	{
		/// <summary>
		/// Получение настроек cgi-bin/admin/param?action=list&group=FtpClient
		/// </summary>
		/// <returns></returns>
		private FTPConfig GetFTPConfig()
		{
			FTPConfig config = null;
			HttpWebRequest webRequest = null;
			// Holds the names of expected keys that were absent as a comma-separated list; after
			// the request is aborted, a non-empty list is raised as one
			// CameraParamsReceptionException.
			string tmpLostParams = "";
			try
			{
				// For a CD model no request is sent and null is returned, the same result as a
				// camera whose FtpClient group lacks the enabled flag.
				if ( IsCDModel )
					return null;

				webRequest = HttpSource.GetWebRequest("http://" + conString.ip + (conString.port > 0 && conString.port != 80 ? ":" + conString.port.ToString() : "") + "/cgi-bin/admin/param?action=list&group=FtpClient", conString, true, true);
				Peldatro.WebSourceView.CameraResponse camResp = new Peldatro.WebSourceView.CameraResponse(webRequest, null, 0, true);
				// The enabled flag decides whether any config exists: without it the method
				// returns null at once, and the other keys are never checked.
				if ( camResp.BodyLines.ContainsKey("root.ftpclient.enabled") )
				{
					config = new FTPConfig();
					if ( (string)camResp.BodyLines["root.ftpclient.enabled"] == "on" )
						config.FTPOn = true;
					else
						config.FTPOn = false;
				}
				else
					return null;

				// Replace strips every occurrence of "None", so a value the camera reports as
				// "None" becomes an empty string.
				if ( camResp.BodyLines.ContainsKey("root.ftpclient.servername") )
					config.FtpUrl = ((string)camResp.BodyLines["root.ftpclient.servername"]).Replace("None", "");
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpHost";
				// The camera key is read as "usernam" while the missing-key list records it under
				// the name "FtpLogin".
				if ( camResp.BodyLines.ContainsKey("root.ftpclient.usernam") )
					config.FtpUser = ((string)camResp.BodyLines["root.ftpclient.usernam"]).Replace("None", "");
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpLogin";
				if ( camResp.BodyLines.ContainsKey("root.ftpclient.password") )
					config.FtpPsw = ((string)camResp.BodyLines["root.ftpclient.password"]).Replace("None", "");
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpPassword";
				if ( camResp.BodyLines.ContainsKey("root.ftpclient.passive") )
				{
					if ( (string)camResp.BodyLines["root.ftpclient.passive"] == "on" )
						config.FtpPassive = true;
					else
						config.FtpPassive = false;
				}
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpPassive";
				// Only the value "mpeg4" counts as video; any other image type, such as "jpeg",
				// sets FtpVideo to false.
				if ( camResp.BodyLines.ContainsKey("root.ftpclient.imagetype") )
				{
					if ( (string)camResp.BodyLines["root.ftpclient.imagetype"] == "mpeg4" )
						config.FtpVideo = true;
					else
						config.FtpVideo = false;
				}
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpVideo";
				if ( camResp.BodyLines.ContainsKey("root.ftpclient.alarm.enabled") )
				{
					if ( (string)camResp.BodyLines["root.ftpclient.alarm.enabled"] == "on" )
						config.FTPSave = true;
					else
						config.FTPSave = false;
				}
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpAlarmEnabled";

				if ( camResp.BodyLines.ContainsKey("root.ftpclient.alarm.motion") )
				{
					if ( (string)camResp.BodyLines["root.ftpclient.alarm.motion"] == "on" )
						config.MotionTrigger = true;
					else
						config.MotionTrigger = false;
				}
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpAlarmMotion";

				// The audio trigger is read and required only on Megapixel cameras; on other
				// subtypes AudioTrigger keeps its default and is never reported as missing.
				if ( cameraSubtype == CameraSubtype.Megapixel )
				{
					if ( camResp.BodyLines.ContainsKey("root.ftpclient.alarm.audio") )
					{
						if ( (string)camResp.BodyLines["root.ftpclient.alarm.audio"] == "on" )
							config.AudioTrigger = true;
						else
							config.AudioTrigger = false;
					}
					else
						tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpAlarmAudio";
				}

				if ( camResp.BodyLines.ContainsKey("root.ftpclient.alarm.sensorin") )
				{
					if ( (string)camResp.BodyLines["root.ftpclient.alarm.sensorin"] == "on" )
						config.SensorTrigger = true;
					else
						config.SensorTrigger = false;
				}
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpAlarmSensor";
				if ( camResp.BodyLines.ContainsKey("root.ftpclient.alarm.bufferenabled") )
				{
					if ( (string)camResp.BodyLines["root.ftpclient.alarm.bufferenabled"] == "on" )
						config.LossTrigger = true;
					else
						config.LossTrigger = false;
				}
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpAlarmNet";
				if ( camResp.BodyLines.ContainsKey("root.ftpclient.alarm.remotepath") )
					config.FtpPath = ((string)camResp.BodyLines["root.ftpclient.alarm.remotepath"]).Replace("None", "");
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpAlarmRemotePath";
				if ( camResp.BodyLines.ContainsKey("root.ftpclient.alarm.imagename") )
					config.FileName = ((string)camResp.BodyLines["root.ftpclient.alarm.imagename"]).Replace("None", "");
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpAlarmFilename";
				if ( camResp.BodyLines.ContainsKey("root.ftpclient.alarm.suffix") )
					config.FileSuffix = ((string)camResp.BodyLines["root.ftpclient.alarm.suffix"]).Replace("None", "");
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpAlarmSuffix";


				if ( camResp.BodyLines.ContainsKey("root.ftpclient.periodical.enabled") )
				{
					if ( (string)camResp.BodyLines["root.ftpclient.periodical.enabled"] == "on" )
						config.PeriodicEnabled = true;
					else
						config.PeriodicEnabled = false;
				}
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpPeriodicEnabled";
				// The alarm and periodical period keys both compare against "schedule"; any other
				// value, such as "always", maps to false.
				if ( camResp.BodyLines.ContainsKey("root.ftpclient.alarm.period") )
				{
					if ( (string)camResp.BodyLines["root.ftpclient.alarm.period"] == "schedule" )
						config.ActionPeriod = true;
					else
						config.ActionPeriod = false;
				}
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpAlarmActionPeriod";
				if ( camResp.BodyLines.ContainsKey("root.ftpclient.periodical.period") )
				{
					if ( (string)camResp.BodyLines["root.ftpclient.periodical.period"] == "schedule" )
						config.ScheduledPeriod = true;
					else
						config.ScheduledPeriod = false;
				}
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpScheduledPeriod";
				if ( camResp.BodyLines.ContainsKey("root.ftpclient.periodical.suffix") )
					config.PeriodSuffix = ((string)camResp.BodyLines["root.ftpclient.periodical.suffix"]).Replace("None", "");
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpPeriodSuffix";
				if ( camResp.BodyLines.ContainsKey("root.ftpclient.periodical.imagename") )
					config.PeriodImageName = ((string)camResp.BodyLines["root.ftpclient.periodical.imagename"]).Replace("None", "");
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpPeriodicImageName";
				if ( camResp.BodyLines.ContainsKey("root.ftpclient.periodical.remotepath") )
					config.PeriodPath = ((string)camResp.BodyLines["root.ftpclient.periodical.remotepath"]).Replace("None", "");
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpPeriodicPath";

				string sendIntervalStr;
				if ( camResp.BodyLines.ContainsKey("root.ftpclient.periodical.interval") )
				{
					sendIntervalStr = (string)camResp.BodyLines["root.ftpclient.periodical.interval"];
					// The interval is read as six digits HHMMSS: "001530" becomes 0 hours, 15
					// minutes, 30 seconds. A shorter string makes Substring throw, and the catch
					// below wraps that as an FTPParams reception error.
					config.SendInterval = new TimeSpan(Int32.Parse(sendIntervalStr.Substring(0, 2)), Int32.Parse(sendIntervalStr.Substring(2, 2)), Int32.Parse(sendIntervalStr.Substring(4, 2)));
				}
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpSendInterval";

				// Megapixel cameras keep the FTP stream index in a separate ImageSource group, so
				// a second request is sent; it replaces webRequest, and the finally block aborts
				// only this later one.
				if ( cameraSubtype == CameraSubtype.Megapixel )
				{
					webRequest = HttpSource.GetWebRequest("http://" + conString.ip + (conString.port > 0 && conString.port != 80 ? ":" + conString.port.ToString() : "") + "/cgi-bin/admin/param?action=list&group=ImageSource", conString, true, true);
					camResp = new Peldatro.WebSourceView.CameraResponse(webRequest, null, 0, true);
					if ( camResp.BodyLines.ContainsKey("root.imagesource.recordindex") )
						config.FtpStream = Convert.ToInt32((string)camResp.BodyLines["root.imagesource.recordindex"]);
					else
						tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "FtpStreamIndex";
				}
			}
			catch ( System.Threading.ThreadAbortException )
			{
			}
			catch ( Exception e )
			{
				// Any failure while requesting or parsing is rethrown wrapped with the "FTPParams"
				// tag, so callers see one exception type.
				throw new CameraParamsReceptionException(_conString, "FTPParams", e);
			}
			finally
			{
				if ( webRequest != null )
					webRequest.Abort();
			}

			// This runs after the finally block, so every key that was absent is reported
			// together; for example, missing servername and passive keys give
			// "FtpHost,FtpPassive".
			if ( tmpLostParams.Length > 0 )
				throw new CameraParamsReceptionException(_conString, tmpLostParams);

			return config;
		}

		/// <summary>
		/// Установка настроек cgi-bin/admin/param?action=update&FtpClient
		/// </summary>
		/// <param name="options"></param>
		/// <returns></returns>
		public HHERR_CODE SetFTPConfig(FTPConfig options)
		{
			// The permission check runs before the CD-model test and before any request, so a
			// level below 0x7FF always throws instead of returning an error code.
			if ( (long)securityLevel < 0x7FF )
				throw new PermissionRestrictionException(_conString, securityLevel);

			HHERR_CODE res = HHERR_CODE.HH_ERRCODE_OK;
			HttpWebRequest webRequest = null;
			string param;

			try
			{
				if ( IsCDModel )
					return HHERR_CODE.HH_ERRCODE_FAILED;

				// The first of four update requests covers the server, credentials, image type and
				// passive mode; free-text fields go through EncodeQueryValue so characters such as
				// '&' cannot split the query.
				webRequest = HttpSource.GetWebRequest("http://" + conString.ip + (conString.port > 0 && conString.port != 80 ? ":" + conString.port.ToString() : "") +
					"/cgi-bin/admin/param?action=update&FtpClient.Enabled=" + (options.FTPOn ? "on" : "off") +
					"&FtpClient.ServerName=" + EncodeQueryValue(options.FtpUrl) +
					"&FtpClient.UserNam=" + EncodeQueryValue(options.FtpUser) +
					"&FtpClient.Password=" + EncodeQueryValue(options.FtpPsw) +
					"&FtpClient.ImageType=" + (options.FtpVideo ? "mpeg4" : "jpeg") +
					"&FtpClient.Passive=" + (options.FtpPassive ? "on" : "off"),
					conString, true, true);
				// The response is constructed but its contents are not checked, so the result
				// stays OK as long as no exception is thrown.
				Peldatro.WebSourceView.CameraResponse camResp = new Peldatro.WebSourceView.CameraResponse(webRequest, null, 0, true);

				// The alarm request also sends ImageSource.RecordIndex for every camera subtype,
				// although GetFTPConfig reads that value only on Megapixel cameras.
				webRequest = HttpSource.GetWebRequest("http://" + conString.ip + (conString.port > 0 && conString.port != 80 ? ":" + conString.port.ToString() : "") +
					"/cgi-bin/admin/param?action=update&FtpClient.Alarm.Enabled=" + (options.FTPSave ? "on" : "off") +
					"&FtpClient.Alarm.RemotePath=" + EncodeQueryValue(options.FtpPath) +
					"&FtpClient.Alarm.ImageName=" + EncodeQueryValue(options.FileName) +
					"&FtpClient.Alarm.Suffix=" + EncodeQueryValue(options.FileSuffix) +
					"&ImageSource.RecordIndex=" + options.FtpStream,
					conString, true, true);
				camResp = new Peldatro.WebSourceView.CameraResponse(webRequest, null, 0, true);

				// The Audio trigger is appended only for Megapixel cameras, which matches what
				// GetFTPConfig reads back.
				webRequest = HttpSource.GetWebRequest("http://" + conString.ip + (conString.port > 0 && conString.port != 80 ? ":" + conString.port.ToString() : "") +
					"/cgi-bin/admin/param?action=update&FtpClient.Alarm.Motion=" + (options.MotionTrigger ? "on" : "off") +
					"&FtpClient.Alarm.SensorIn=" + (options.SensorTrigger ? "on" : "off") +
					"&FtpClient.Alarm.BufferEnabled=" + (options.LossTrigger ? "on" : "off") +
					"&FtpClient.Alarm.Period=" + (options.ActionPeriod ? "schedule" : "always") +
					(cameraSubtype == CameraSubtype.Megapixel ? "&FtpClient.Alarm.Audio=" + (options.AudioTrigger ? "on" : "off") : ""),
					conString, true, true);
				camResp = new Peldatro.WebSourceView.CameraResponse(webRequest, null, 0, true);

				// Converts the TimeSpan to the six-digit HHMMSS form that GetFTPConfig parses:
				// 00:15:30 prints as "00:15:30" and becomes "001530".
				param = options.SendInterval.ToString();
				// When the text contains a '.', only the part after the first '.' is kept, so a
				// day count such as "1.02:00:00" gives "02:00:00" and then "020000".
				if ( param.Contains(".") )
					param = param.Split('.')[1];
				param = param.Replace(":", "");

				webRequest = HttpSource.GetWebRequest("http://" + conString.ip + (conString.port > 0 && conString.port != 80 ? ":" + conString.port.ToString() : "") +
					"/cgi-bin/admin/param?action=update&FtpClient.Periodical.Enabled=" + (options.PeriodicEnabled ? "on" : "off") +
					"&FtpClient.Periodical.Period=" + (options.ScheduledPeriod ? "schedule" : "always") +
					"&FtpClient.Periodical.Suffix=" + EncodeQueryValue(options.PeriodSuffix) +
					"&FtpClient.Periodical.RemotePath=" + EncodeQueryValue(options.PeriodPath) +
					"&FtpClient.Periodical.Interval=" + param +
					"&FtpClient.Periodical.ImageName=" + EncodeQueryValue(options.PeriodImageName),
					conString, true, true);
				camResp = new Peldatro.WebSourceView.CameraResponse(webRequest, null, 0, true);
			}
			catch ( System.Threading.ThreadAbortException )
			{
			}
			catch ( Exception e )
			{
				// Failures are published and turned into a FAILED code rather than thrown; update
				// requests already sent before the failure are not undone here.
				ExceptionManager.Publish(new CameraParamsSetException(conString, "FTPParams", e));
				res = HHERR_CODE.HH_ERRCODE_FAILED;
			}
			finally
			{
				if ( webRequest != null )
					webRequest.Abort();
			}

			return res;
		}

		private static string EncodeQueryValue(string value)
		{
			// Null becomes an empty value; otherwise reserved characters are percent-encoded, so
			// "a b&c" is sent as "a%20b%26c".
			return value == null ? "" : Uri.EscapeDataString(value);
		}

		#region SubvadProfiles

		/// <summary>
		/// Проверяет, сконфигурирована ли камера для новой модели, в которой
		/// расписание задается через интервалы. Ошибки отдельных элементов публикуются и пропускаются.
		/// </summary>
		/// <returns></returns>
		public bool IsNewModelTypeSchedule(Peldatro.WebSourceView.CameraResponse response)
		{
			// Each type is combined with every day suffix to form keys such as
			// "root.schedule.ftpalarmsend.mon" in IsNewModelTypeScheduleItem.
			var types = new string[] {
				"FTPAlarmSend", "FTPAlarmPeriod", "SMTPAlarmSend", "SMTPAlarmPeriod",
				"AlarmOutSend", "AlarmOutSend", "HTTPEventAlarmSend", "LEDAlarmSend",
				"MemoryAlarmSend", "MemoryPeriodicalSend", "RecordAlarmSend", "RecordRecordSend"};
			var daysOfWeek = new string[] {".Mon", ".Tue", ".Wed", ".Thu", ".Fri", ".Sat", ".Sun"};
			// These counters tally per-key votes: each day key present in the response adds one
			// vote to one side.
			int newModels = 0;
			int oldModels = 0;
			foreach (var type in types)
			{
				foreach (var dayOfWeek in daysOfWeek)
				{
					try
					{
						// A null result means the key is absent from the response and casts no
						// vote.
						bool? isNewModelItem = IsNewModelTypeScheduleItem(response, type, dayOfWeek);
						if (isNewModelItem != null)
						{
                            if (isNewModelItem == true)
                                newModels++;
                            else
                                oldModels++;
						}
					}
					catch (Exception ex)
					{
						// A failure on one key is published and skipped, so one malformed entry
						// does not stop the remaining keys from voting.
						ExceptionManager.Publish(ex);
					}
				}
			}
			// The range format must win strictly: a tie, including the case where no key was
			// found, gives false.
			return newModels > oldModels;
		}

		/// <summary>
		/// Проверяет, что в элементе расписания указан режим по интервалу времени,
        /// а не переключатель с 24 значениями.
		/// </summary>
		/// <param name="type">Тип расписания, как правильно написано в примерах на странице
		/// CGI-запросов FAQ официального сайта</param>
		/// <param name="dayOfWeak">День недели.</param>
		/// <returns></returns>
		public bool? IsNewModelTypeScheduleItem(Peldatro.WebSourceView.CameraResponse response, string type, string dayOfWeak)
        {
            const string cameraParamsSchedulePrefix = "root.schedule.";
            const string cameraParamsNone = "none";
            const string cameraParamsSeparator = ",";
            const string timeSeparatorR = "-";
            const string averageTimeFormat = "HH:mm";
            const string shortTimeFormat = "HHmm";
            try
            {
                // Both parts are lowercased to match the response keys: type "FTPAlarmSend" with
                // ".Mon" gives "root.schedule.ftpalarmsend.mon".
                string key = cameraParamsSchedulePrefix + type.ToLowerInvariant() + dayOfWeak.ToLowerInvariant();
                if (response.BodyLines.ContainsKey(key))                    
                {
                    // The value is split on commas, and each entry votes for the range format or
                    // the older form; entries that fit neither cast no vote.
                    var keyValues = ((string)response.BodyLines[key]).Split(new string[] { cameraParamsSeparator }, StringSplitOptions.None);                    
                    int oldModelValues = 0;
                    int newModelValues = 0;
                    for (int i = 0; i < keyValues.Length; i++)
                    {
                        // The match is exact and case-sensitive, and "none" votes for the range
                        // format.
                        if (keyValues[i] == cameraParamsNone)
                        {
                            newModelValues++;
                        }
                        else if (keyValues[i].IndexOf('-') >= 0) //"06:00-07:59"
                        {
                            // Only the first two pieces of the split are examined, so for
                            // "06:00-07:59" the start is "06:00" and the end is "07:59".
                            var timeValues = keyValues[i].Split(new string[] { timeSeparatorR }, StringSplitOptions.None);
                            // The end may be "24:00", which the HH:mm format cannot parse, so it
                            // is accepted separately; an entry such as "06:00-" has an empty end,
                            // fails, and casts no vote.
                            if (DateTime.TryParseExact(timeValues[0], averageTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var _) &&
                                (timeValues[1] == "24:00" || DateTime.TryParseExact(timeValues[1], averageTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var _)))
                            {
                                newModelValues++;
                            }
                        }
                        else if (i == 0)
                        {
                            // A first entry without a dash votes for the older form only if it is
                            // an integer, for example the leading "1" in "1,0000,0600".
                            if (int.TryParse(keyValues[i], out var _))
                                oldModelValues++;
                        }
                        else
                        {
                            try
                            {
                                // Later entries must be "2400" or a valid HHmm time such as
                                // "0830"; anything else makes ParseExact throw, which the empty
                                // catch swallows, so that entry casts no vote.
                                if (keyValues[i] != "2400")                        
                                    DateTime.ParseExact(keyValues[i], shortTimeFormat, CultureInfo.InvariantCulture);
                                oldModelValues++;
                            }
                            catch
                            {
                            }
                        }
                    }
                    // Example: "1,0000,0600" gives three votes for the older form and returns
                    // false, while "06:00-07:59,none" gives two votes for ranges and returns true.
                    return newModelValues > oldModelValues;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                // Errors are wrapped with the type name, so "FTPAlarmSend" yields the tag
                // "FTPAlarmSendScheduleParams"; IsNewModelTypeSchedule publishes and skips such
                // exceptions.
                throw new CameraParamsReceptionException(_conString, type + "ScheduleParams", e);
            }
            // Reached when the key is absent, and also after a thread abort is caught.
            return null;
        }

        /// <summary>
        /// Выполняет запрос к камере для получения указанного расписания записи, создает и возвращает экземпляр расписания
        /// </summary>
        /// <param name="type">Тип расписания, команды которого необходимо распарсить</param>
        /// <returns></returns>
        public CamSchedule GetSchedule(ScheduleTypes type)
        {
            // Every early return below hands back this object, so callers may receive an empty
            // schedule that has only the mode flags set.
            CamSchedule schedule = new CamSchedule();            
            schedule.NSeriesMode = true;

			// Megapixel cameras are always treated as using the range format; other subtypes take
			// the format from IsScheduleNewFormat.
			if (CameraSubtype == CameraSubtype.Megapixel)
				schedule.NewModel = true;
			else
            {
                try
                {
                    schedule.NewModel = (bool)IsScheduleNewFormat;
                }
                catch (Exception e)
                {
                    // If the format cannot be determined, the exception is published and the
                    // schedule is returned without any request for days.
                    ExceptionManager.Publish(e);
                    return schedule;
                }
            }


			HttpWebRequest webRequest = null;
			string tmpLostParams = "";
			string scheduleGroup = "";
			// Maps the requested type to the camera's schedule group name; AlarmOutSend and
			// AlarmOutTimer read the same group.
			switch ( type )
			{
				case ScheduleTypes.FTPAlarmSend:
					scheduleGroup = "FTPAlarmSend";
					break;
				case ScheduleTypes.FTPAlarmPeriod:
					scheduleGroup = "FTPAlarmPeriod";
					break;
				case ScheduleTypes.SMTPAlarmSend:
					scheduleGroup = "SMTPAlarmSend";
					break;
				case ScheduleTypes.SMTPAlarmPeriod:
					scheduleGroup = "SMTPAlarmPeriod";
					break;
				case ScheduleTypes.AlarmOutSend:
                case ScheduleTypes.AlarmOutTimer:
					scheduleGroup = "AlarmOutSend";
					break;
				case ScheduleTypes.HTTPEventAlarmSend:
					scheduleGroup = "HTTPEventAlarmSend";
					break;
				case ScheduleTypes.LEDAlarmSend:
					scheduleGroup = "LEDAlarmSend";
					break;
				case ScheduleTypes.MemoryAlarmSend:
					scheduleGroup = "MemoryAlarmSend";
					break;
				case ScheduleTypes.MemoryPeriodicalSend:
					scheduleGroup = "MemoryPeriodicalSend";
					break;
				case ScheduleTypes.RecordAlarmSend:
                    // On the N37210 group the record schedule has no fixed name, and it is looked
                    // up through the event configuration instead.
                    if (!IsN37210Group)
                        scheduleGroup = "RecordAlarmSend";
                    else
                    {
                        // Получим имя события и его ID
                        string sourcePrefix = "S";
                        string eventPrefix = "E";
                        int maxEventCount = 5;
                        string actionPrefix = "S";
                        int maxActionCount = 5;

                        int pos = -1;
                        int eventID = -1;

                        // This lookup runs before the try block below, so a failure here
                        // propagates as thrown rather than being wrapped as a ScheduleParams
                        // error.
                        webRequest = HttpSource.GetWebRequest("http://" + conString.ip + (conString.port > 0 && conString.port != 80 ? ":" + conString.port.ToString() : "") + "/cgi-bin/admin/param?action=list&group=Schedule.Prifix&group=Event.Server&group=Event.List", conString, true, true);
                        Peldatro.WebSourceView.CameraResponse camResp = new Peldatro.WebSourceView.CameraResponse(webRequest, null, 0, true);
                        // Each prefix and count keeps its default when the camera does not report
                        // it.
                        if (camResp.BodyLines.ContainsKey("root.schedule.prifix"))
                            sourcePrefix = (string)camResp.BodyLines["root.schedule.prifix"];
                        if (camResp.BodyLines.ContainsKey("root.event.list.prifix"))
                            eventPrefix = (string)camResp.BodyLines["root.event.list.prifix"];
                        if (camResp.BodyLines.ContainsKey("root.event.list.maxcnt"))
                            maxEventCount = Convert.ToInt32(camResp.BodyLines["root.event.list.maxcnt"]);
                        if (camResp.BodyLines.ContainsKey("root.event.server.prifix"))
                            actionPrefix = (string)camResp.BodyLines["root.event.server.prifix"];
                        if (camResp.BodyLines.ContainsKey("root.event.server.maxcnt"))
                            maxActionCount = Convert.ToInt32(camResp.BodyLines["root.event.server.maxcnt"]);
                        // Requires at least one action entry, such as "root.event.server.s0.type"
                        // with the default prefix, whose type is "ns"; otherwise an empty schedule
                        // is returned.
                        for( int i = 0; i < maxActionCount; i++ )
                        {
                            if( camResp.BodyLines.ContainsKey("root.event.server." + actionPrefix.ToLower() + i.ToString() + ".type") &&
                                (string)camResp.BodyLines["root.event.server." + actionPrefix.ToLower() + i.ToString() + ".type"] == "ns" )
                            {
                                pos = i;
                                break;
                            }
                        }
                        if( pos == -1 )
                            return schedule;

                        // The first event that has a schedule key supplies the ID; with default
                        // prefixes, schedule ID 2 yields scheduleGroup "S2" and the query group
                        // "Schedule.S2".
                        for( int i = 0; i < maxEventCount; i++ )
                        {
                            if (camResp.BodyLines.ContainsKey("root.event.list." + eventPrefix.ToLower() + i.ToString() + ".schedule"))
                            {
                                eventID = Convert.ToInt32(camResp.BodyLines["root.event.list." + eventPrefix.ToLower() + i.ToString() + ".schedule"]);
                                break;
                            }
                        }
                        if (eventID == -1)
                            return schedule;

                        // The group name is the schedule prefix followed by the event's schedule
                        // ID.
                        scheduleGroup = sourcePrefix + eventID.ToString();
                    }
					break;
				case ScheduleTypes.RecordRecordSend:
                    // Same lookup as the alarm case, but events come from the Event.Scheduled
                    // group.
                    if (!IsN37210Group)
                        scheduleGroup = "RecordRecordSend";
                    else
                    {
                        string sourcePrefix = "S";
                        string eventPrefix = "S";
                        int maxEventCount = 5;
                        string actionPrefix = "S";
                        int maxActionCount = 5;

                        int pos = -1;
                        int eventID = -1;

                        // This request also runs outside the try block, so its failures are not
                        // wrapped either.
                        webRequest = HttpSource.GetWebRequest("http://" + conString.ip + (conString.port > 0 && conString.port != 80 ? ":" + conString.port.ToString() : "") + "/cgi-bin/admin/param?action=list&group=Schedule.Prifix&group=Event.Server&group=Event.Scheduled", conString, true, true);
                        Peldatro.WebSourceView.CameraResponse camResp = new Peldatro.WebSourceView.CameraResponse(webRequest, null, 0, true);
                        if (camResp.BodyLines.ContainsKey("root.schedule.prifix"))
                            sourcePrefix = (string)camResp.BodyLines["root.schedule.prifix"];
                        // With the default prefix "S", event 0 is read from
                        // "root.event.scheduled.s0.schedule"; a value of 3 there gives the group
                        // "S3".
                        if (camResp.BodyLines.ContainsKey("root.event.scheduled.prifix"))
                            eventPrefix = (string)camResp.BodyLines["root.event.scheduled.prifix"];
                        if (camResp.BodyLines.ContainsKey("root.event.scheduled.maxcnt"))
                            maxEventCount = Convert.ToInt32(camResp.BodyLines["root.event.scheduled.maxcnt"]);
                        if (camResp.BodyLines.ContainsKey("root.event.server.prifix"))
                            actionPrefix = (string)camResp.BodyLines["root.event.server.prifix"];
                        if (camResp.BodyLines.ContainsKey("root.event.server.maxcnt"))
                            maxActionCount = Convert.ToInt32(camResp.BodyLines["root.event.server.maxcnt"]);
                        for (int i = 0; i < maxActionCount; i++)
                        {
                            if (camResp.BodyLines.ContainsKey("root.event.server." + actionPrefix.ToLower() + i.ToString() + ".type") &&
                                (string)camResp.BodyLines["root.event.server." + actionPrefix.ToLower() + i.ToString() + ".type"] == "ns")
                            {
                                pos = i;
                                break;
                            }
                        }
                        if (pos == -1)
                            return schedule;

                        // The first event that has a schedule key supplies the ID; later events
                        // are not examined.
                        for (int i = 0; i < maxEventCount; i++)
                        {
                            if (camResp.BodyLines.ContainsKey("root.event.scheduled." + eventPrefix.ToLower() + i.ToString() + ".schedule"))
                            {
                                eventID = Convert.ToInt32(camResp.BodyLines["root.event.scheduled." + eventPrefix.ToLower() + i.ToString() + ".schedule"]);
                                break;
                            }
                        }
                        if (eventID == -1)
                            return schedule;

                        scheduleGroup = sourcePrefix + eventID.ToString();
                    }
                    break;
			}

			try
			{
				// This request replaces any request made while resolving scheduleGroup, so the finally
				// block aborts only this last one.
				webRequest = HttpSource.GetWebRequest("http://" + conString.ip + (conString.port > 0 && conString.port != 80 ? ":" + conString.port.ToString() : "") + "/cgi-bin/admin/param?action=list&group=Schedule." + scheduleGroup, conString, true, true);
				Peldatro.WebSourceView.CameraResponse camResp = new Peldatro.WebSourceView.CameraResponse(webRequest, null, 0, true);

				// An empty response is treated as no schedule and returned without raising a
				// missing-parameter error.
				if ( camResp.BodyLines.Count == 0 )
					return schedule;

				// Lookups use lowercase keys, so the group is lowercased: "FTPAlarmSend" reads
				// "root.schedule.ftpalarmsend.mon". The last argument is the day index, from 0 for
				// Monday to 6 for Sunday.
				if ( camResp.BodyLines.ContainsKey("root.schedule." + scheduleGroup.ToLowerInvariant() + ".mon") )
					CreateScheduleElement(schedule, schedule.Monday, (string)camResp.BodyLines["root.schedule." + scheduleGroup.ToLowerInvariant() + ".mon"], 0);
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "Monday";
				if ( camResp.BodyLines.ContainsKey("root.schedule." + scheduleGroup.ToLowerInvariant() + ".tue") )
					CreateScheduleElement(schedule, schedule.Tuesday, (string)camResp.BodyLines["root.schedule." + scheduleGroup.ToLowerInvariant() + ".tue"], 1);
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "Tuesday";
				if ( camResp.BodyLines.ContainsKey("root.schedule." + scheduleGroup.ToLowerInvariant() + ".wed") )
					CreateScheduleElement(schedule, schedule.Wednesday, (string)camResp.BodyLines["root.schedule." + scheduleGroup.ToLowerInvariant() + ".wed"], 2);
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "Wednesday";
				if ( camResp.BodyLines.ContainsKey("root.schedule." + scheduleGroup.ToLowerInvariant() + ".thu") )
					CreateScheduleElement(schedule, schedule.Thursday, (string)camResp.BodyLines["root.schedule." + scheduleGroup.ToLowerInvariant() + ".thu"], 3);
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "Thursday";
				if ( camResp.BodyLines.ContainsKey("root.schedule." + scheduleGroup.ToLowerInvariant() + ".fri") )
					CreateScheduleElement(schedule, schedule.Friday, (string)camResp.BodyLines["root.schedule." + scheduleGroup.ToLowerInvariant() + ".fri"], 4);
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "Friday";
				if ( camResp.BodyLines.ContainsKey("root.schedule." + scheduleGroup.ToLowerInvariant() + ".sat") )
					CreateScheduleElement(schedule, schedule.Saturday, (string)camResp.BodyLines["root.schedule." + scheduleGroup.ToLowerInvariant() + ".sat"], 5);
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "Saturday";
				if ( camResp.BodyLines.ContainsKey("root.schedule." + scheduleGroup.ToLowerInvariant() + ".sun") )
					CreateScheduleElement(schedule, schedule.Sunday, (string)camResp.BodyLines["root.schedule." + scheduleGroup.ToLowerInvariant() + ".sun"], 6);
				else
					tmpLostParams += (tmpLostParams.Length == 0 ? "" : ",") + "Sunday";
			}
			catch ( System.Threading.ThreadAbortException )
			{
			}
			catch ( Exception e )
			{
				// Errors are tagged with the resolved group, for example "S3ScheduleParams" on the
				// N37210 path.
				throw new CameraParamsReceptionException(_conString, scheduleGroup + "ScheduleParams", e);
			}
			finally
			{
				if ( webRequest != null )
					webRequest.Abort();
			}

			// Missing days are reported together after the request is aborted, for example
			// "Monday,Sunday"; the days that were present are already filled in but are not
			// returned.
			if ( tmpLostParams.Length > 0 )
				throw new CameraParamsReceptionException(_conString, tmpLostParams);

            return schedule;
		}

		#endregion
	}
}
