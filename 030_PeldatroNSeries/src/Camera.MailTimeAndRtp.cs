using System;
using System.Xml.Serialization;
using System.IO.Ports;
using System.Net;
using System.Threading;
using System.Web;
using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Windows.Forms;
using Peldatro.Player;
using System.Web.Script.Serialization;
using Peldatro.Camera;
using Peldatro.UPnP;
using Peldatro.WebSourceView;
using Peldatro.DifferentPublishExceptions;
using Peldatro.AudioVideoFormats;
using Peldatro.FFmpegWrapper;
using System.Web.Security;
using System.Linq;
using System.Globalization;

namespace Peldatro.NSeries  

{   
    #region Camera

    public partial class Camera : Peldatro.Camera.BaseCamera
    {

        #region Mail server config methods

        /// <summary>
        /// Sends the mail settings as seven requests in a fixed order. Four parameter updates cover
        /// the server, the sender and credentials, alarm mail with its triggers, and periodic mail;
        /// then come the two text files. Each request stands on its own, so a failure part way
        /// leaves the earlier groups applied on the camera.
        /// </summary>
        private HHERR_CODE SetMailConfig(MailConfig options)
        {
            // This check is outside the try, so a permission failure reaches the caller as an
            // exception and is not published or turned into an error code.
            if ((DeviceSecurityLevel)securityLevel < DeviceSecurityLevel.SL_ADVANCED_AND_AUTENTIFICATION)
            {
                throw new Peldatro.Camera.PermissionRestrictionException(_conString, securityLevel);
            }
            // Ending with HHERR_NOERROR means every request in the try completed without an
            // exception.
            HHERR_CODE result = HHERR_CODE.HHERR_NOERROR;

            HttpWebRequest cmdRequest = null;
            try
            {
                // CD models return an error code before any request is made, so cmdRequest is
                // still null when the finally runs.
                if (IsCDModel)
                {
                    return HHERR_CODE.HHERR_EXCEPTION;
                }
                // The port is added only when it is set and is not 80, which is the default for
                // http.
                cmdRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest("http://" + _conString.ip + ((_conString.port > 0 && _conString.port != 80) ? ":" + _conString.port.ToString() : "") + "/cgi-bin/admin/param?action=update&SMTP.Enabled=" + (options.MailEnabled ? "on" : "off") + "&SMTP.ServerName=" + EscapeParamValue(options.SmtpServer) + "&SMTP.ServerPort=" + options.SmtpPort.ToString() + "&SMTP.ServerSSL=" + (options.SSL ? "on" : "off") + "&SMTP.RcptToAddr1=" + EscapeParamValue(options.ToMailAddr), _conString);
                // No reply field is checked. Only an exception while building the CameraResponse
                // makes the method fail.
                CameraResponse mailParams = new CameraResponse(cmdRequest, null);

                // The second group holds the sender address, subject, message text, authentication
                // mode and POP3 server name.
                cmdRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest("http://" + _conString.ip + ((_conString.port > 0 && _conString.port != 80) ? ":" + _conString.port.ToString() : "") + "/cgi-bin/admin/param?action=update&SMTP.AdminAddr=" + EscapeParamValue(options.FromMailAddr) + "&SMTP.Subject=" + EscapeParamValue(options.SubjectMail) + "&SMTP.Message=" + EscapeParamValue(options.TextMail) + "&SMTP.Authentication.AuthenMode=" + EscapeParamValue(options.AuthMode) + "&SMTP.Authentication.AthPopServerName=" + EscapeParamValue(options.Pop3Server), _conString);
                mailParams = new CameraResponse(cmdRequest, null);

                // The credentials depend on AuthMode. "smtp-pop" uses the POP3 pair, "smtp" uses
                // the SMTP pair, and any other mode sends the literal "none" for both user and
                // password.
                string encPass = (options.AuthMode == "smtp-pop") ? options.Pop3Password : (options.AuthMode == "smtp") ? options.SmtpPassword : "none";
                string encUser = (options.AuthMode == "smtp-pop") ? options.Pop3User : (options.AuthMode == "smtp") ? options.SmtpUser : "none";

                // The third group holds the chosen user and password and the alarm mail settings.
                // ActionPeriod true sends "schedule", and false sends "always".
                cmdRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest("http://" + _conString.ip + ((_conString.port > 0 && _conString.port != 80) ? ":" + _conString.port.ToString() : "") + "/cgi-bin/admin/param?action=update&SMTP.Authentication.AthUserNam=" + EscapeParamValue(encUser)
                                                                    + "&SMTP.Authentication.AthPassword=" + EscapeParamValue(encPass)
                                                                    + "&SMTP.Alarm.Period=" + (options.ActionPeriod ? "schedule" : "always")
                                                                    + "&SMTP.Alarm.Enabled=" + (options.MailOnAlarm ? "on" : "off")
                                                                    + "&SMTP.Alarm.FileAttach=" + (options.FileAttach ? "on" : "off")
                                                                    + "&SMTP.Alarm.ImageName=" + EscapeParamValue(options.FileName), _conString);
                mailParams = new CameraResponse(cmdRequest, null);

                // The fourth group holds the attachment suffix, the four alarm triggers and the
                // image type, which is "mpeg4" when MailVideo is set and "jpeg" otherwise.
                cmdRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest("http://" + _conString.ip + ((_conString.port > 0 && _conString.port != 80) ? ":" + _conString.port.ToString() : "") + "/cgi-bin/admin/param?action=update&SMTP.Alarm.Suffix=" + EscapeParamValue(options.FileSuffix)
                                                                    + "&SMTP.Alarm.Motion=" + (options.MotionTrigger ? "on" : "off")
                                                                    + "&SMTP.Alarm.Audio=" + (options.AudioTrigger ? "on" : "off")
                                                                    + "&SMTP.Alarm.SensorIn=" + (options.SensorTrigger ? "on" : "off")
                                                                    + "&SMTP.Alarm.BufferEnabled=" + (options.LossTrigger ? "on" : "off")
                                                                    + "&SMTP.ImageType=" + (options.MailVideo ? "mpeg4" : "jpeg")
                                                                    , _conString);
                mailParams = new CameraResponse(cmdRequest, null);

                // The interval's string form is reduced to digits for SMTP.Periodical.Interval.
                // Any part before a '.' (the day count in a "d.hh:mm:ss" form) is dropped, and
                // colons are removed. For example "1.02:30:00" becomes "023000", and "00:05:00"
                // becomes "000500".
                String str_val = options.SendInterval.ToString();
                if (str_val.Contains("."))
                {
                    str_val = str_val.Split('.')[1];
                }
                str_val = str_val.Replace(":", "");

                // The fifth group is periodic mail. ScheduledPeriod picks "schedule" or "always"
                // as for alarms, and the reduced interval is sent as it is, without escaping.
                cmdRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest("http://" + _conString.ip + ((_conString.port > 0 && _conString.port != 80) ? ":" + _conString.port.ToString() : "") + "/cgi-bin/admin/param?action=update&SMTP.Periodical.ImageName=" + EscapeParamValue(options.PeriodicImageName)
                                                                    + "&SMTP.Periodical.Enabled=" + (options.PeriodicEnabled ? "on" : "off")
                                                                    + "&SMTP.Periodical.Period=" + (options.ScheduledPeriod ? "schedule" : "always")
                                                                    + "&SMTP.Periodical.Suffix=" + EscapeParamValue(options.PeriodicSuffix)
                                                                    + "&SMTP.Periodical.Interval=" + str_val
                                                                    , _conString);
                mailParams = new CameraResponse(cmdRequest, null);

                // Subject and message text are also written as files on the camera after the
                // parameter updates, so the parameters and the files carry the same text.
                cmdRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest("http://" + _conString.ip + ((_conString.port > 0 && _conString.port != 80) ? ":" + _conString.port.ToString() : "") + "/cgi-bin/admin/filewrite?" + "SAVE.filePath=/mnt/mtd/subject.txt&SAVE.fileData=" + EscapeParamValue(options.SubjectMail), _conString);
                // This write uses filewrite instead of param, with the file path and its text as
                // the two query values. The text is escaped in the same way as the parameters.
                mailParams = new CameraResponse(cmdRequest, null);

                cmdRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest("http://" + _conString.ip + ((_conString.port > 0 && _conString.port != 80) ? ":" + _conString.port.ToString() : "") + "/cgi-bin/admin/filewrite?" + "SAVE.filePath=/mnt/mtd/message.txt&SAVE.fileData=" + EscapeParamValue(options.TextMail), _conString);
                mailParams = new CameraResponse(cmdRequest, null);

            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception exc)
            {
                // Errors are published and reported as HHERR_EXCEPTION instead of being thrown, so
                // callers must check the returned code.
                ExceptionManager.Publish(new Peldatro.Camera.CameraParamsSetException(conString, "MailParams", exc));
                result = HHERR_CODE.HHERR_EXCEPTION;
            }
            finally
            {
                /*
                * Закрываем открытые соединения
                * */
                if (cmdRequest != null)
                {
                    cmdRequest.Abort();
                }
            }
            // The empty ThreadAbortException catch does not swallow the abort, because the runtime
            // raises it again when that catch ends. This return is therefore reached only after a
            // normal end or after the general catch.
            return result;
        }

        /// <summary>
        /// Null and empty values both become "", so the parameter is sent with an empty value.
        /// Other values are percent-encoded, so '&amp;', '=' and spaces cannot split the query
        /// string.
        /// </summary>
        private static string EscapeParamValue(string value)
        {
            // For example, "a&b c" is sent as "a%26b%20c".
            return string.IsNullOrEmpty(value) ? "" : Uri.EscapeDataString(value);
        }

        #endregion

        #region Time config operation

        /// <summary>
        /// Reads the whole General.Time group in one request and fills TimeConfig field by field. A
        /// value that is present but cannot be parsed makes the method throw at once, wrapped as
        /// "TimeParams". Fields whose keys are absent are collected instead and reported together
        /// at the end, so one call names every missing key.
        /// </summary>
        public TimeConfig GetTimeConfig()
        {
            TimeConfig result = new TimeConfig();
            HttpWebRequest cmdRequest = null;
            // Holds the comma-separated names of the fields whose keys were not found; an empty
            // string means none.
            string exString = "";
            try
            {
                cmdRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest("http://" + _conString.ip + ((_conString.port > 0 && _conString.port != 80) ? ":" + _conString.port.ToString() : "") + "/cgi-bin/admin/param?action=list&group=General.Time", _conString);
                CameraResponse mailParams = new CameraResponse(cmdRequest, null);

                // Firmware differs in the key it reports: one kind reports ObtainFromDHCP as
                // "yes"/"no", another reports NTP.DHCP as "on"/"off". SetTimeConfig picks which
                // key to write by IsN37210Group.
                if (mailParams.BodyLines.ContainsKey("root.general.time.obtainfromdhcp"))
                {
                    // The comparison is exact and case-sensitive: only "yes" turns DHCP on, and
                    // any other text, "Yes" included, turns it off.
                    if (((string)mailParams.BodyLines["root.general.time.obtainfromdhcp"]) == "yes")
                    {
                        result.UseDHCP = true;
                    }
                    else
                    {
                        result.UseDHCP = false;
                    }
                }
                else if (mailParams.BodyLines.ContainsKey("root.general.time.ntp.dhcp"))
                {
                    // Here only the exact text "on" means that DHCP is used.
                    if (((string)mailParams.BodyLines["root.general.time.ntp.dhcp"]) == "on")
                    {
                        result.UseDHCP = true;
                    }
                    else
                    {
                        result.UseDHCP = false;
                    }
                }
                else
                {
                    // Missing keys do not stop the read. Their field names are collected as a
                    // comma-separated list, for example "UseDHCP,TimeZone", and thrown together
                    // after the connection is closed.
                    exString = "UseDHCP";
                }

                if (mailParams.BodyLines.ContainsKey("root.general.time.dateformat"))
                {
                    // The letters are kept as sent, and the date parsing below builds its pattern
                    // from this value.
                    result.DateFormat = (string)mailParams.BodyLines["root.general.time.dateformat"];
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "DateFormat";
                }

                // The date and the time come as two keys and are parsed as one string, so both
                // keys must be present.
                if (mailParams.BodyLines.ContainsKey("root.general.time.serverdate") && mailParams.BodyLines.ContainsKey("root.general.time.servertime"))
                {
                    // DateFormat letters become .NET date patterns, then the leading dash is cut
                    // off. For example "ymd" becomes "-yyyy-MM-dd", then "yyyy-MM-dd"; "dmy"
                    // becomes "dd-MM-yyyy".
                    string format = result.DateFormat.Replace("y", "-yyyy").Replace("m", "-MM").Replace("d", "-dd").Substring(1);
                    // The same provider is used for both parse attempts so that the date and time
                    // separators do not depend on the local culture.
                    IFormatProvider ifp = new CultureInfo("en-GB", true);
                    bool parsed = false;
                    Exception exc = null;
                    try
                    {
                        // For DateFormat "dmy" the pattern is "dd-MM-yyyy HH:mm:ss". The dashes
                        // are literal, so the camera's date must use dashes, and the hours are
                        // read in 24-hour form.
                        result.Datetime = DateTime.ParseExact((string)mailParams.BodyLines["root.general.time.serverdate"] + " " + ((string)mailParams.BodyLines["root.general.time.servertime"]), format + " HH:mm:ss", ifp);
                        parsed = true;
                    }
                    catch (Exception ex)
                    {
                        exc = ex;
                    }
                    // If the camera's own date format fails, the date is parsed again as ISO
                    // "yyyy-MM-dd". Only when both attempts fail is the last parse error rethrown,
                    // and the outer catch wraps it in CameraParamsReceptionException.
                    if (!parsed)
                    {
                        try
                        {
                            result.Datetime = DateTime.ParseExact((string)mailParams.BodyLines["root.general.time.serverdate"] + " " + ((string)mailParams.BodyLines["root.general.time.servertime"]), "yyyy-MM-dd HH:mm:ss", ifp);
                            parsed = true;
                        }
                        catch (Exception ex1)
                        {
                            exc = ex1;
                        }
                    }
                    if (!parsed && exc != null)
                    {
                        throw exc;
                    }
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "Datetime";
                }

                // SyncSource, TimeZone and both NTP server names are copied as the camera sent
                // them, with no check of their content.
                if (mailParams.BodyLines.ContainsKey("root.general.time.syncsource"))
                {
                    result.SyncSource = (string)mailParams.BodyLines["root.general.time.syncsource"];
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "SyncSource";
                }

                if (mailParams.BodyLines.ContainsKey("root.general.time.timezone"))
                {
                    result.TimeZone = (string)mailParams.BodyLines["root.general.time.timezone"];
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "TimeZone";
                }

                if (mailParams.BodyLines.ContainsKey("root.general.time.ntp.server"))
                {
                    result.TimeServer = (string)mailParams.BodyLines["root.general.time.ntp.server"]; 
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "TimeServer";
                }

                if (mailParams.BodyLines.ContainsKey("root.general.time.ntp.volatileserver"))
                {
                    result.TempServer = (string)mailParams.BodyLines["root.general.time.ntp.volatileserver"];
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "TempServer";
                }

                if (mailParams.BodyLines.ContainsKey("root.general.time.ntp.update"))
                {
                    // Only the text before the first ':' is looked at, to catch the hour "24".
                    string[] vals = ((string)mailParams.BodyLines["root.general.time.ntp.update"]).Split(':');
                    if (vals.Length > 0)
                    {
                        // The camera reports a daily update as hour "24", which DateTime cannot
                        // hold, so it is stored as 23:59:59. SetTimeConfig turns exactly 23:59:59
                        // back into "24:00:00", so the two methods must keep this sentinel in
                        // step.
                        if (vals[0] == "24")
                        {
                            result.UpdateInterval = new DateTime(1, 1, 1, 23, 59, 59);
                        }
                        else
                        {
                            // Convert.ToDateTime parses with the current culture. A time-only
                            // string gets today's date, so only the time part of UpdateInterval is
                            // meaningful.
                            result.UpdateInterval = System.Convert.ToDateTime((string)mailParams.BodyLines["root.general.time.ntp.update"]);
                        }
                    }
                    else
                    {
                        result.UpdateInterval = new DateTime(1, 1, 1, 1, 0, 0);
                    }
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "UpdateInterval";
                }
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (Exception exc)
            {
                // A parse error on a present value, including the one rethrown above, ends the
                // read here. The missing-field list built so far is then not reported.
                throw new CameraParamsReceptionException(_conString, "TimeParams", exc);
            }
            finally
            {
                /*
                * Закрываем открытые соединения
                * */
                if (cmdRequest != null)
                {
                    cmdRequest.Abort();
                }
            }
            // This is reached only after the finally block, so the request is always aborted
            // before the missing-field exception leaves.
            if (exString.Length > 0)
            {
                // For example, a camera that sends neither DateFormat nor the server date and time
                // gets a message built from "DateFormat,Datetime".
                throw new CameraParamsReceptionException(_conString, exString);
            }
            // The result is returned only when every required key was found and every value
            // parsed.
            return result;
        }

        /// <summary>
        /// Writes the whole time configuration in one update request. The permission check comes
        /// before the try, so a caller without the advanced level gets
        /// PermissionRestrictionException and not an error code.
        /// </summary>
        private HHERR_CODE SetTimeConfig(TimeConfig options)
        {
            if ((DeviceSecurityLevel)securityLevel < (DeviceSecurityLevel.SL_ADVANCED_AND_AUTENTIFICATION))
            {
                throw new Peldatro.Camera.PermissionRestrictionException(_conString, securityLevel);
            }

            HHERR_CODE result = HHERR_CODE.HHERR_NOERROR;

            HttpWebRequest cmdRequest = null;
            try
            {
                string updateTime;

                DateTime d = new DateTime(1, 1, 1, 1, 0, 0);
                updateTime = d.ToShortTimeString();
                // This is the reverse of the 23:59:59 sentinel written by GetTimeConfig. Any other
                // time is sent as 24-hour "HH:mm:ss".
                if (options.UpdateInterval.Hour == 23 &&
                            options.UpdateInterval.Minute == 59 &&
                            options.UpdateInterval.Second == 59)
                {
                    updateTime = "24:00:00";
                }
                else
                {
                    // For example, 06:30 goes as "06:30:00" and 18:00 goes as "18:00:00"; the date
                    // part of UpdateInterval is ignored.
                    updateTime = options.UpdateInterval.ToString("HH:mm:ss");
                }
                // The text from GetDeviceTimeSettingsRequest for options.Datetime is placed
                // straight after action=update. IsN37210Group picks the DHCP key: NTP.DHCP with
                // "on"/"off" when it is set, and ObtainFromDHCP with "yes"/"no" otherwise.
                // TempServer, which GetTimeConfig reads, is not sent.
                cmdRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest("http://" + _conString.ip + ((_conString.port > 0 && _conString.port != 80) ? ":" + _conString.port.ToString() : "") + "/cgi-bin/admin/param?action=update" +
                                                                    GetDeviceTimeSettingsRequest(options.Datetime) +
                                                                    ((!IsN37210Group) ? "&General.Time.ObtainFromDHCP=" + (options.UseDHCP ? "yes" : "no") : "&General.Time.NTP.DHCP=" + (options.UseDHCP ? "on" : "off")) +
                                                                    "&General.Time.DateFormat=" + EscapeParamValue(options.DateFormat) +
                                                                    "&General.Time.SyncSource=" + EscapeParamValue(options.SyncSource) +
                                                                    "&General.Time.TimeZone=" + EscapeParamValue(options.TimeZone) +
                                                                    "&General.Time.NTP.Server=" + EscapeParamValue(options.TimeServer) +
                                                                    "&General.Time.NTP.Update=" + updateTime, _conString);
                CameraResponse mailParams = new CameraResponse(cmdRequest, null);

            }
            catch (System.Threading.ThreadAbortException)
            { }
            catch (Exception exc)
            {
                // Errors are published and returned as HHERR_EXCEPTION. The whole time
                // configuration goes in one request, so it is applied completely or not at all, as
                // far as the client can tell.
                ExceptionManager.Publish(new Peldatro.Camera.CameraParamsSetException(conString, "TimeParams", exc));
                result = HHERR_CODE.HHERR_EXCEPTION;
            }
            finally
            {
                /*
                * Закрываем открытые соединения
                * */
                if (cmdRequest != null)
                {
                    cmdRequest.Abort();
                }
            }
            return result;
        }

        #endregion

        #region RTP config operation

        /// <summary>
        /// Reads the General.Network.RTP group in one request into RTPConfig. It takes the shared
        /// port range, then the multicast switch, address, video and audio ports and TTL of streams
        /// r0, r1 and r2, stored in the _H264, _MPEG4 and _MJPEG fields. Missing keys of the range,
        /// r0 and r1 are collected and thrown together after the request is aborted, as in
        /// GetTimeConfig.
        /// </summary>
        private RTPConfig GetRTPConfig()
        {
            RTPConfig result = new RTPConfig();
            HttpWebRequest cmdRequest = null;
            string exString = "";
            try
            {
                cmdRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest("http://" + _conString.ip + ((_conString.port > 0 && _conString.port != 80) ? ":" + _conString.port.ToString() : "") + "/cgi-bin/admin/param?action=list&group=General.Network.RTP", _conString);
                CameraResponse rtpParams = new CameraResponse(cmdRequest, null);

                // Some firmware keeps the port range under stream r0 instead of at the RTP root,
                // so the root key is tried first.
                if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.startport"))
                {
                    // Convert.ToUInt16 throws on text that is not numeric or is outside 0..65535.
                    // The outer catch turns that into CameraParamsReceptionException for
                    // "RTPParams".
                    result.StartPort = System.Convert.ToUInt16((string)rtpParams.BodyLines["root.general.network.rtp.startport"]);
                }
                else if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.r0.startport"))
                {
                    // The r0 key is used only when the root key is absent, so when both are
                    // present the root value wins.
                    result.StartPort = System.Convert.ToUInt16((string)rtpParams.BodyLines["root.general.network.rtp.r0.startport"]);
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "StartPort";
                }

                if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.endport"))
                {
                    // The end port falls back to r0 in the same way as the start port.
                    result.EndPort = System.Convert.ToUInt16((string)rtpParams.BodyLines["root.general.network.rtp.endport"]);
                }
                else if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.r0.endport"))
                {
                    result.EndPort = System.Convert.ToUInt16((string)rtpParams.BodyLines["root.general.network.rtp.r0.endport"]);
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "EndPort";
                }

                // Streams r0 and r1 are required and are reported as missing under the same names
                // ("MulticastOn", "VideoPort" and so on). The list can therefore repeat a name
                // without showing which stream it came from.
                if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.r0.multicast"))
                {
                    // Only the exact text "yes" or "1" counts as on. Any other value reads as
                    // off.
                    if (((string)rtpParams.BodyLines["root.general.network.rtp.r0.multicast"]) == "yes" || ((string)rtpParams.BodyLines["root.general.network.rtp.r0.multicast"]) == "1")
                    {
                        result.MulticastOn_H264 = true;
                    }
                    else
                    {
                        result.MulticastOn_H264 = false;
                    }
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "MulticastOn";
                }

                if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.r0.ipaddress"))
                {
                    // The multicast address is kept as text, with no check that it is an address.
                    result.MulticastIP_H264 = (string)rtpParams.BodyLines["root.general.network.rtp.r0.ipaddress"];
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "MulticastIP";
                }

                if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.r0.videoport"))
                {
                    result.VideoPort_H264 = System.Convert.ToUInt16((string)rtpParams.BodyLines["root.general.network.rtp.r0.videoport"]);
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "VideoPort";
                }

                if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.r0.audioport"))
                {
                    result.AudioPort_H264 = System.Convert.ToUInt16((string)rtpParams.BodyLines["root.general.network.rtp.r0.audioport"]);
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "AudioPort";
                }

                if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.r0.ttl"))
                {
                    // TTL values use the same 16-bit conversion as the ports, so they fail in the
                    // same cases.
                    result.TTL_H264 = System.Convert.ToUInt16((string)rtpParams.BodyLines["root.general.network.rtp.r0.ttl"]);
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "TTL";
                }

                if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.r1.multicast"))
                {
                    // Stream r1 fills the MPEG4 fields, and its keys are required like those of
                    // r0.
                    if (((string)rtpParams.BodyLines["root.general.network.rtp.r1.multicast"]) == "yes" || ((string)rtpParams.BodyLines["root.general.network.rtp.r1.multicast"]) == "1")
                    {
                        result.MulticastOn_MPEG4 = true;
                    }
                    else
                    {
                        result.MulticastOn_MPEG4 = false;
                    }
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "MulticastOn";
                }

                if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.r1.ipaddress"))
                {
                    result.MulticastIP_MPEG4 = (string)rtpParams.BodyLines["root.general.network.rtp.r1.ipaddress"];
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "MulticastIP";
                }

                if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.r1.videoport"))
                {
                    result.VideoPort_MPEG4 = System.Convert.ToUInt16((string)rtpParams.BodyLines["root.general.network.rtp.r1.videoport"]);
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "VideoPort";
                }

                if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.r1.audioport"))
                {
                    result.AudioPort_MPEG4 = System.Convert.ToUInt16((string)rtpParams.BodyLines["root.general.network.rtp.r1.audioport"]);
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "AudioPort";
                }

                if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.r1.ttl"))
                {
                    result.TTL_MPEG4 = System.Convert.ToUInt16((string)rtpParams.BodyLines["root.general.network.rtp.r1.ttl"]);
                }
                else
                {
                    exString += (exString.Length == 0) ? "" : ",";
                    exString += "TTL";
                }

                // The r2 keys are optional. When they are absent the MJPEG fields keep their
                // defaults and nothing is added to the missing-field list.
                if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.r2.multicast"))
                {
                    if (((string)rtpParams.BodyLines["root.general.network.rtp.r2.multicast"]) == "yes" || ((string)rtpParams.BodyLines["root.general.network.rtp.r2.multicast"]) == "1")
                    {
                        result.MulticastOn_MJPEG = true;
                    }
                    else
                    {
                        result.MulticastOn_MJPEG = false;
                    }
                }

                if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.r2.ipaddress"))
                {
                    result.MulticastIP_MJPEG = (string)rtpParams.BodyLines["root.general.network.rtp.r2.ipaddress"];
                }
                if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.r2.videoport"))
                {
                    result.VideoPort_MJPEG = System.Convert.ToUInt16((string)rtpParams.BodyLines["root.general.network.rtp.r2.videoport"]);
                }
                if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.r2.audioport"))
                {
                    result.AudioPort_MJPEG = System.Convert.ToUInt16((string)rtpParams.BodyLines["root.general.network.rtp.r2.audioport"]);
                }
                if (rtpParams.BodyLines.ContainsKey("root.general.network.rtp.r2.ttl"))
                {
                    // An r2 value that is present but not numeric still throws, even though the r2
                    // keys are optional.
                    result.TTL_MJPEG = System.Convert.ToUInt16((string)rtpParams.BodyLines["root.general.network.rtp.r2.ttl"]);
                }
            }
            catch (System.Threading.ThreadAbortException)
            { }
            catch (Exception exc)
            {
                // Read failures are thrown, while SetRTPConfig publishes its failures and returns
                // an error code.
                throw new CameraParamsReceptionException(_conString, "RTPParams", exc);
            }
            finally
            {
                /*
                * Закрываем открытые соединения
                * */
                if (cmdRequest != null)
                {
                    cmdRequest.Abort();
                }
            }
            if (exString.Length > 0)
            {
                // For example, a reply without any r1 key gives
                // "MulticastOn,MulticastIP,VideoPort,AudioPort,TTL" here, even when r0 was
                // complete.
                throw new CameraParamsReceptionException(_conString, exString);
            }
            // The result is returned only when the range, r0 and r1 were all found and every
            // number converted.
            return result;
        }

        /// <summary>
        /// Writes the RTP settings: one request for the port range, then one request per stream for
        /// megapixel cameras. The permission check is outside the try, so it throws instead of
        /// returning an error code.
        /// </summary>
        private HHERR_CODE SetRTPConfig(RTPConfig options)
        {
            if ((DeviceSecurityLevel)securityLevel < DeviceSecurityLevel.SL_ADVANCED_AND_AUTENTIFICATION)
            {
                throw new Peldatro.Camera.PermissionRestrictionException(_conString, securityLevel);
            }
            HHERR_CODE result = HHERR_CODE.HHERR_NOERROR;

            HttpWebRequest cmdRequest = null;
            try
            {
                // Both ports go under the root RTP keys as plain decimal numbers.
                cmdRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest("http://" + _conString.ip + ((_conString.port > 0 && _conString.port != 80) ? ":" + _conString.port.ToString() : "") + "/cgi-bin/admin/param?action=update&General.Network.RTP.StartPort=" + options.StartPort.ToString() + "&General.Network.RTP.EndPort=" + options.EndPort.ToString(), _conString);
                CameraResponse rtpParams = new CameraResponse(cmdRequest, null);

                // The port range is always written, but the per-stream settings are written only
                // for megapixel cameras.
                if (cameraSubtype == CameraSubtype.Megapixel)
                {
                    // Each stream goes in its own request: R0 from the _H264 fields, R1 from
                    // _MPEG4 and R2 from _MJPEG. Multicast is sent as "1" or "0", which
                    // GetRTPConfig reads back as on and off.
                    cmdRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest("http://" + _conString.ip + ((_conString.port > 0 && _conString.port != 80) ? ":" + _conString.port.ToString() : "") +
                        "/cgi-bin/admin/param?action=update&General.Network.RTP.R0.VideoPort=" + options.VideoPort_H264.ToString() +
                        "&General.Network.RTP.R0.AudioPort=" + options.AudioPort_H264.ToString() +
                        "&General.Network.RTP.R0.TTL=" + options.TTL_H264.ToString() +
                        "&General.Network.RTP.R0.IPAddress=" + EscapeParamValue(options.MulticastIP_H264) +
                        "&General.Network.RTP.R0.Multicast=" + (options.MulticastOn_H264 ? "1" : "0"), _conString);
                    rtpParams = new CameraResponse(cmdRequest, null);

                    // A failure in this request leaves the range and R0 already written and R2
                    // untouched.
                    cmdRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest("http://" + _conString.ip + ((_conString.port > 0 && _conString.port != 80) ? ":" + _conString.port.ToString() : "") +
                        "/cgi-bin/admin/param?action=update&General.Network.RTP.R1.VideoPort=" + options.VideoPort_MPEG4.ToString() +
                        "&General.Network.RTP.R1.AudioPort=" + options.AudioPort_MPEG4.ToString() +
                        "&General.Network.RTP.R1.TTL=" + options.TTL_MPEG4.ToString() +
                        "&General.Network.RTP.R1.IPAddress=" + EscapeParamValue(options.MulticastIP_MPEG4) +
                        "&General.Network.RTP.R1.Multicast=" + (options.MulticastOn_MPEG4 ? "1" : "0"), _conString);
                    rtpParams = new CameraResponse(cmdRequest, null);

                    cmdRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest("http://" + _conString.ip + ((_conString.port > 0 && _conString.port != 80) ? ":" + _conString.port.ToString() : "") +
                        "/cgi-bin/admin/param?action=update&General.Network.RTP.R2.VideoPort=" + options.VideoPort_MJPEG.ToString() +
                        "&General.Network.RTP.R2.AudioPort=" + options.AudioPort_MJPEG.ToString() +
                        "&General.Network.RTP.R2.TTL=" + options.TTL_MJPEG.ToString() +
                        "&General.Network.RTP.R2.IPAddress=" + EscapeParamValue(options.MulticastIP_MJPEG) +
                        "&General.Network.RTP.R2.Multicast=" + (options.MulticastOn_MJPEG ? "1" : "0"), _conString);
                    rtpParams = new CameraResponse(cmdRequest, null);
                }
            }
            catch (System.Threading.ThreadAbortException)
            { }
            catch (Exception exc)
            {
                // Requests sent before the failure are not rolled back, so the port range may
                // already be updated.
                ExceptionManager.Publish(new Peldatro.Camera.CameraParamsSetException(conString, "RTPParams", exc));
                result = HHERR_CODE.HHERR_EXCEPTION;
            }
            finally
            {
                /*
                * Закрываем открытые соединения
                * */
                if (cmdRequest != null)
                {
                    cmdRequest.Abort();
                }
            }
            // HHERR_NOERROR is also returned for a camera that is not megapixel, after only the
            // range was sent.
            return result;
        }

        #endregion

    }
    #endregion
}
