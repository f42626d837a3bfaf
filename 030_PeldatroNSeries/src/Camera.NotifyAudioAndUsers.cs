/*
 * Reads and writes a camera's e-mail notification settings, user accounts and system firmware
 * details through its CGI parameter and file endpoints. It also creates per-profile copies, starts
 * and stops outgoing and incoming audio, and returns the current video options. Each read builds a
 * URL from the connection string, adding the port only when it is set and not 80. It then parses
 * the response's lower-cased "root.…" keys into an options object. Readers wrap failures in
 * CameraParamsReceptionException. Writers check the security level first, publish any failure and
 * return EXC_ERROR. StartAudio depends on GetVideoConfig returning a copy that it may edit and
 * pass to SetVideoConfig.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using System.Net;

using Peldatro.WebSourceView;
using Peldatro.Player;
using Peldatro.Camera;
using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.NSeries
{
    public partial class Camera : BaseCamera
    {
        /// <summary>
        /// Collects the SMTP notification group and then the subject and message files into one
        /// NotifyConfig. A missing Enabled or recipient key is not fatal at once: the names are
        /// gathered, for example "Enabled,ToAddr", and thrown together after the requests are
        /// released. Missing DHCP, Static or PPPoE keys become null, meaning the camera did not
        /// report them.
        /// </summary>
        private NotifyConfig GetNotifyConfig()
        {
            NotifyConfig notifyConfig = new NotifyConfig();

            HttpWebRequest httprequest = null;
            string unrecognizedParams = "";

            try
            {
                // The finally block only aborts the request held last, because each new request
                // replaces the one before in this variable.
                httprequest = HttpSource.GetWebRequest("http://" + this.conString.ip + ((this.conString.port > 0) && (this.conString.port != 80) ? ":" + this.conString.port : "") + "/cgi-bin/admin/param?action=list&group=IPNotify.SMTPNotify", this.conString, true, true);
                CameraResponse response = new CameraResponse(httprequest, null, 0);

                if (response.BodyLines.ContainsKey("root.ipnotify.smtpnotify.enabled"))
                    if ((string)response.BodyLines["root.ipnotify.smtpnotify.enabled"] == "on")
                        notifyConfig.On = true;
                    else
                        notifyConfig.On = false;
                else
                    unrecognizedParams = "Enabled";

                // These three flags are nullable so SetNotifyConfig can leave out whatever the
                // camera did not report.
                if (response.BodyLines.ContainsKey("root.ipnotify.smtpnotify.dhcp"))
                    if ((string)response.BodyLines["root.ipnotify.smtpnotify.dhcp"] == "on")
                        notifyConfig.DHCP = true;
                    else
                        notifyConfig.DHCP = false;
                else
                    notifyConfig.DHCP = null;

                if (response.BodyLines.ContainsKey("root.ipnotify.smtpnotify.static"))
                    if ((string)response.BodyLines["root.ipnotify.smtpnotify.static"] == "on")
                        notifyConfig.Manual = true;
                    else
                        notifyConfig.Manual = false;
                else
                    notifyConfig.Manual = null;

                // PPPoE uses "yes"/"no", unlike the "on"/"off" of the other flags.
                if (response.BodyLines.ContainsKey("root.ipnotify.smtpnotify.pppoe"))
                    if ((string)response.BodyLines["root.ipnotify.smtpnotify.pppoe"] == "yes")
                        notifyConfig.PPPOE = true;
                    else
                        notifyConfig.PPPOE = false;
                else
                    notifyConfig.PPPOE = null;

                if (response.BodyLines.ContainsKey("root.ipnotify.smtpnotify.rcptaddr"))
                    notifyConfig.ToAddr = (string)response.BodyLines["root.ipnotify.smtpnotify.rcptaddr"];
                else
                    unrecognizedParams = (unrecognizedParams.Length == 0 ? "" : unrecognizedParams + ",") + "ToAddr";

                httprequest = HttpSource.GetWebRequest("http://" + this.conString.ip + ((this.conString.port > 0) && (this.conString.port != 80) ? ":" + this.conString.port : "") + "/cgi-bin/admin/fileread?READ.filePath=/mnt/mtd/ipntfysubject.txt", this.conString, true, true);
                response = new CameraResponse(httprequest, null, 0);

                // The subject file is taken whole, so text of several lines is kept.
                if (response.BodyLines.Keys.Count != 0)
                    notifyConfig.Subject = response.BodyLinesStr.Trim();

                httprequest = HttpSource.GetWebRequest("http://" + this.conString.ip + ((this.conString.port > 0) && (this.conString.port != 80) ? ":" + this.conString.port : "") + "/cgi-bin/admin/fileread?READ.filePath=/mnt/mtd/ipntfymessage.txt", this.conString, true, true);
                response = new CameraResponse(httprequest, null, 0);

                // An empty file response leaves Message at whatever NotifyConfig's constructor
                // set.
                if (response.BodyLines.Keys.Count != 0)
                    notifyConfig.Message = response.BodyLinesStr.Trim();
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // ThreadAbortException is caught separately above so it is not wrapped here.
                throw new CameraParamsReceptionException(this._conString, "NotifyParams", ex);
            }
            finally
            {
                if (httprequest != null)
                    httprequest.Abort();
            }

            // Thrown only after the finally block has run, so the last request has already been
            // aborted.
            if (unrecognizedParams.Length > 0)
                throw new CameraParamsReceptionException(this._conString, unrecognizedParams);

            return notifyConfig;
        }

        /// <summary>
        /// Writes the notification settings with three requests in order: group parameters, subject
        /// file, message file. A failure at any step stops the remaining ones, and the error is
        /// published rather than thrown.
        /// </summary>
        public VideoSource.HHERR_CODE SetNotifyConfig(NotifyConfig options)
        {
            // Any security level below 2047 may not change notification settings.
            if ((long)this.securityLevel < 2047L)
                throw new PermissionRestrictionException(this._conString, this.securityLevel);

            VideoSource.HHERR_CODE d = HHERR_CODE.NOERROR;
            HttpWebRequest httprequest = null;

            try
            {
                // The recipient, subject and message are URL encoded, so text containing '&' or
                // '#' reaches the camera whole.
                httprequest = HttpSource.GetWebRequest("http://" + this.conString.ip + ((this.conString.port > 0) && (this.conString.port != 80) ? ":" + this.conString.port : "") + "/cgi-bin/admin/param?action=update&IPNotify.SMTPNotify.Enabled=" + (options.On ? "on" : "off") + (options.DHCP != null ? "&IPNotify.SMTPNotify.Dhcp=" + ((bool)options.DHCP ? "on" : "off") : "") + (options.Manual != null ? "&IPNotify.SMTPNotify.Static=" + ((bool)options.Manual ? "on" : "off") : "") + (options.PPPOE != null ? "&IPNotify.SMTPNotify.Pppoe=" + ((bool)options.PPPOE ? "yes" : "no") : "") + "&IPNotify.SMTPNotify.RcptAddr=" + EscapeParamValue(options.ToAddr), this.conString, true, true);
                new CameraResponse(httprequest, null, 0);

                // The subject and message go to the same files that GetNotifyConfig reads, so a
                // write followed by a read returns the same text.
                httprequest = HttpSource.GetWebRequest("http://" + this.conString.ip + ((this.conString.port > 0) && (this.conString.port != 80) ? ":" + this.conString.port : "") + "/cgi-bin/admin/filewrite?SAVE.filePath=/mnt/mtd/ipntfysubject.txt&SAVE.fileData=" + EscapeParamValue(options.Subject), this.conString, true, true);
                new CameraResponse(httprequest, null, 0);

                httprequest = HttpSource.GetWebRequest("http://" + this.conString.ip + ((this.conString.port > 0) && (this.conString.port != 80) ? ":" + this.conString.port : "") + "/cgi-bin/admin/filewrite?SAVE.filePath=/mnt/mtd/ipntfymessage.txt&SAVE.fileData=" + EscapeParamValue(options.Message), this.conString, true, true);
                new CameraResponse(httprequest, null, 0);
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(new CameraParamsSetException(this.conString, "NotifyParams", e));
                // The caller sees only the error code; the exception detail goes to
                // ExceptionManager.
                d = HHERR_CODE.EXC_ERROR;
            }
            finally
            {
                if (httprequest != null)
                    httprequest.Abort();
            }

            return d;
        }

        /// <summary>
        /// Returns a clone bound to another channel and the given profile, for example profile 2
        /// becomes ProfileKey "2" with that profile's NProfileInfo. The joint alarm listener is
        /// created once on this instance, from whichever of the motion and sensor listeners exist,
        /// and shared with every copy. If both are null, the copy gets null too.
        /// </summary>
        public override IAMCamera GetCopyForProfile(int profile)
        {
            var iCam = (Camera)Clone();
            iCam.conString.ConnectionChannel++;
            iCam.conString.ProfileKey = profile.ToString();
            iCam.currentProfile = (NProfileInfo)GetProfilesByKey(iCam.conString.ProfileKey);
            if (jointUseAlarmListener == null)
            {
                if (motionAlarmListener != null || sensorAlarmListener != null)
                    jointUseAlarmListener = new JointUseAlarmListener<MotionAlarmListener, SensorAlarmListener>(motionAlarmListener, sensorAlarmListener);
            }
            iCam.jointUseAlarmListener = jointUseAlarmListener;
            return iCam;
        }

        public override int StartOutAudio()
        {
            // Starts talk only when connected and no handler exists yet; otherwise it returns -1
            // without touching the current handler.
            if (status == ConStatus.CONNECTED && talkHandler == null)
            {
                try
                {
                    talkHandler = new TalkHandler(this);
                    talkHandler.OutAudioFormat = curVideoOptions.AudioFormat;
                    isTalkEnabled = true;
                    return 0;
                }
                catch (TalkInitException)
                {
                    // Rethrown unchanged so it is not wrapped a second time by the handler below.
                    throw;
                }
                catch (Exception e)
                {
                    throw new TalkInitException(_conString, e);
                }
            }
            else
                return -1;
        }

        /// <summary>
        /// Returns 0 whether or not talk was running.
        /// </summary>
        public override int StopOutAudio()
        {
            if (talkHandler != null)
            {
                try
                {
                    isTalkEnabled = false;
                    talkHandler.Dispose();
                }
                catch (Exception e)
                {
                    throw new TalkStopException(conString, e);
                }
                finally
                {
                    // Cleared even when Dispose throws, so a later StartOutAudio can create a new
                    // handler.
                    talkHandler = null;
                }
            }

            return 0;
        }

        /// <summary>
        /// Sets the flag, then makes sure audio is on in the camera's video options. Settings are
        /// written back only when something changed. For example, an N13200 reporting gain 10 is
        /// raised to 24 and saved, while one at 30 with audio already on causes no write.
        /// </summary>
        public override int StartAudio()
        {
            isAudioEnabled = true;

            NSeriesVideoOptions opt = GetVideoConfig() as NSeriesVideoOptions;
            bool changeOptions = false;

            if (!opt.AudioOn)
                opt.AudioOn = changeOptions = true;

            // устанавливаем минимальное значение уровня громкости для звука
            // так как встречались случае, когда громкость выставлялась в 0 (нет сигнала)
            if (CamModel == N37210 || CamModel == N13200 || CamModel == N13201)
            {
                if (opt.AudioGain < 24)
                {
                    opt.AudioGain = 24;
                    changeOptions = true;
                }
            }

            if (changeOptions)
                SetVideoConfig(opt);

            return 0;
        }

        /// <summary>
        /// Only clears the flag; the camera's audio setting is left as it is.
        /// </summary>
        public override int StopAudio()
        {
            isAudioEnabled = false;
            return 0;
        }

        /// <summary>
        /// Reads the General.UserID group into a list whose first entry is the admin account, if
        /// the camera reports one. Each account value holds Base64 of "name:password", decoded with
        /// Encoding.Default. Up to nine further users are read, each in one of two key layouts. All
        /// users must share one layout, and a mix throws UnknownSettingsTypeException, which is
        /// then wrapped.
        /// </summary>
        public override List<IAMUserOptions> GetUserConfig()
        {
            List<IAMUserOptions> userList = new List<IAMUserOptions>();
            IAMUserOptions user = null;
            string[] userdata = null;

            HttpWebRequest httprequest = null;

            string unrecognizedParams = "";

            try
            {
                httprequest = HttpSource.GetWebRequest("http://" + this.conString.ip + (this.conString.port > 0 && this.conString.port != 80 ? ":" + this.conString.port : "") + "/cgi-bin/admin/param?action=list&group=General.UserID", conString, true, true);
                CameraResponse response = new CameraResponse(httprequest, null, 0);

                if (response.BodyLines.ContainsKey("root.general.userid.admin"))
                {
                    user = new UserOptions();
                    userdata = Encoding.Default.GetString(Convert.FromBase64String((string)(response.BodyLines["root.general.userid.admin"]))).Split(':');
                    user.username = userdata[0];
                    user.password = userdata[1];
                    // The admin account is always given level 3 and carries no mask.
                    user.level = 3;
                    userList.Add(user);
                }
                else
                {
                    unrecognizedParams = (unrecognizedParams.Length == 0 ? "" : unrecognizedParams + ",") + "Admin";
                }

                // The "prifix" key sets the second layout's name prefix and defaults to "u". Slot
                // i=2 is then looked up as "root.general.userid.u2.user".
                string prefix = "u";
                if (response.BodyLines.ContainsKey("root.general.userid.prifix"))
                    prefix = (string)response.BodyLines["root.general.userid.prifix"];

                OptionsType settingsType = OptionsType.recognized;

                for (int i = 0; i < 9; i++)
                {
                    // The first layout is numbered 1 to 9 and is tried before the prefixed layout,
                    // numbered 0 to 8, for the same index.
                    if (response.BodyLines.ContainsKey("root.general.userid.user" + (i + 1)))
                    {
                        user = new UserOptions();

                        var userparams = ((string)response.BodyLines["root.general.userid.user" + (i + 1)]).Split(',');
                        userdata = Encoding.Default.GetString(Convert.FromBase64String(userparams[0])).Split(':');
                        user.username = userdata[0];
                        user.password = userdata[1];

                        // The value is "Base64,mask"; only these three masks set a level, and any
                        // other mask leaves level unset here.
                        switch (userparams[1])
                        {
                            case "000007ff":
                                user.level = 3;
                                break;
                            case "0000063f":
                                user.level = 1;
                                break;
                            case "0000003f":
                                user.level = 0;
                                break;
                        }

                        // The first user found fixes the layout for the rest; fromTMUKey users are
                        // the ones SetUserConfig writes back.
                        if (settingsType == OptionsType.recognized || settingsType == OptionsType.fromTMUKey)
                        {
                            settingsType = OptionsType.fromTMUKey;
                            user.OptionsType = OptionsType.fromTMUKey;
                        }
                        else
                            throw new UnknownSettingsTypeException();

                        userList.Add(user);
                    }
                    else if (response.BodyLines.ContainsKey("root.general.userid." + prefix + i + ".user"))
                    {
                        user = new UserOptions();

                        var userparams = ((string)response.BodyLines["root.general.userid." + prefix + i + ".user"]).Split(',');
                        userdata = Encoding.Default.GetString(Convert.FromBase64String(userparams[0])).Split(':');
                        user.username = userdata[0];
                        user.password = userdata[1];

                        switch (userparams[1])
                        {
                            case "01000001":
                                user.level = 3;
                                break;
                            case "00010000":
                                user.level = 1;
                                break;
                            case "00000100":
                                user.level = 0;
                                break;
                        }

                        userList.Add(user);

                        if (settingsType == OptionsType.recognized || settingsType == OptionsType.fromMModelKey)
                        {
                            settingsType = OptionsType.fromMModelKey;
                            user.OptionsType = OptionsType.fromMModelKey;
                        }
                        else
                            throw new UnknownSettingsTypeException();
                    }

                }

                // The first entry takes the layout of the users, or fromMModelKey when no user was
                // found. SetUserConfig compares every user against this value.
                userList[0].OptionsType = settingsType == OptionsType.recognized ? OptionsType.fromMModelKey : settingsType;
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(this._conString, "UserParams", ex);
            }
            finally
            {
                if (httprequest != null)
                    httprequest.Abort();
            }

            if (unrecognizedParams.Length > 0)
                throw new CameraParamsReceptionException(this._conString, unrecognizedParams);

            return userList;
        }

        /// <summary>
        /// Expects opt[0] to be the admin and rebuilds one update request from the list. Users at
        /// index 1 onward are written as User1, User2, and so on by list position. This happens
        /// only when their OptionsType is fromTMUKey and equals the admin's.
        /// </summary>
        public override HHERR_CODE SetUserConfig(List<IAMUserOptions> opt)
        {
            if ((long)this.securityLevel < 2047L)
                throw new PermissionRestrictionException(this._conString, this.securityLevel);

            VideoSource.HHERR_CODE d = HHERR_CODE.NOERROR;
            HttpWebRequest httprequest = null;

            try
            {
                string content = "http://" + this.conString.ip + (this.conString.port > 0 && this.conString.port != 80 ? ":" + this.conString.port : "") + "/cgi-bin/admin/param?action=update";
                // Base64 can contain '+', '/' and '=', so it is query-encoded before being placed
                // in the URL.
                content += "&General.UserID.Admin=" + EncodeQueryValue(Convert.ToBase64String(Encoding.Default.GetBytes(opt[0].username + ":" + opt[0].password)));

                for (int i = 0; i < opt.Count - 1; i++)
                {
                    // Users of the prefixed layout, or of another type than the admin, are
                    // skipped. Their slot number is still used up, so the numbering keeps list
                    // positions.
                    if (opt[i + 1].OptionsType == OptionsType.fromTMUKey && opt[i + 1].OptionsType == opt[0].OptionsType)
                    {
                        string level = "";
                        // The reverse of GetUserConfig's mapping; a level other than 0, 1 or 3
                        // leaves the mask empty after the comma.
                        switch (opt[i + 1].level)
                        {
                            case 0:
                                level = "0000003f";
                                break;
                            case 1:
                                level = "0000063f";
                                break;
                            case 3:
                                level = "000007ff";
                                break;
                        }
                        content += "&General.UserID.User" + (i + 1) + "=" + EncodeQueryValue(Convert.ToBase64String(Encoding.Default.GetBytes(opt[i + 1].username + ":" + opt[i + 1].password))) + "," + level;
                    }
                }

                httprequest = HttpSource.GetWebRequest(content, conString, true, true);
                new CameraResponse(httprequest, null, 0);
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(new CameraParamsSetException(this.conString, "UserParams", e));
                d = HHERR_CODE.EXC_ERROR;
            }
            finally
            {
                if (httprequest != null)
                    httprequest.Abort();
            }

            return d;
        }

        /// <summary>
        /// Returns the cached system options when they already hold a firmware version. Otherwise
        /// it fetches the firmware group once and caches the result in sysOptions. Access needs
        /// level 2047 or more, or, on the N37210 group, exactly 2047 or 1599.
        /// </summary>
        public override VideoSource.IAMSysOptions GetSysConfig()
        {
            // A pvm level is first replaced by the level the camera reports, so the checks below
            // use a real value.
            if (this.securityLevel == Peldatro.Camera.UserSecurityLevelType.pvm)
                this.securityLevel = this.GetUserSecurityLevel();
           
            bool IsPvmN37210 = this.IsN37210Group && ((long)this.securityLevel == 2047L ||
                (long)this.securityLevel == 1599L);

            if ((long)this.securityLevel < 2047L && !IsPvmN37210)
                throw new PermissionRestrictionException(this._conString, this.securityLevel);

            HttpWebRequest httprequest = null;
            string userName = "admin";

            if (IsN37210Group)
            {
                // Users allowed through the N37210 exception query under their own CGI path
                // segment instead of "admin".
                if (IsPvmN37210)
                    userName = QueryUserName;
            }

            CameraResponse response = null;

            try
            {
                if (this.sysOptions != null && this.sysOptions.SysVer != "") return this.sysOptions; // У камеры уже есть свои системные настройки

                httprequest = HttpSource.GetWebRequest("http://" + this._conString.ip + (this._conString.port > 0 && this._conString.port != 80 ? ":" + this._conString.port : "") + "/cgi-bin/" + userName + "/param?action=list&group=Properties.Firmware", this._conString, true, true);
                response = new CameraResponse(httprequest, null, NSeriesConstant.RequestLifetime);

                // ExtractSystemConfig fills sysOptions by reference, and that object is what the
                // next call returns from the cache.
                this.ExtractSystemConfig(response, ref this.sysOptions);

                return this.sysOptions;
            }
            catch (System.Threading.ThreadAbortException e1)
            {
                // Rethrown here rather than wrapped, unlike other failures.
                throw e1;
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(this._conString, "SysConfig", ex);
            }
            finally
            {
                if (httprequest != null)
                    httprequest.Abort(response);
            }
        }

        /// <summary>
        /// Sends nothing and always reports success.
        /// </summary>
        public override VideoSource.HHERR_CODE SetSysConfig(VideoSource.IAMSysOptions opt)
        {
            return HHERR_CODE.NOERROR;
        }

        /// <summary>
        /// Makes sure a connection exists, then returns a copy of the current video options, so
        /// callers such as StartAudio can change it freely. It waits up to about 30 seconds,
        /// polling every 100 ms, while connecting or disconnecting. Any other failure except
        /// CameraConnectParamsInvalidException is published, and a copy is still returned.
        /// </summary>
        public override VideoSource.IAMVideoOptions GetVideoConfig()
        {
            try
            {
                switch (status)
                {
                    case ConStatus.CONNECTING:
                    case ConStatus.DISCONNECTING:
                        ConStatus oldStatus = status;
                        DateTime start = DateTime.Now;
                        while (status == oldStatus)
                        {
                            Thread.Sleep(100);
                            if ((DateTime.Now - start).TotalSeconds > 30)
                                break;
                        }
                        // If the status changed during the wait the copy is returned; otherwise a
                        // timeout exception is raised, which the general handler below publishes.
                        if (status != oldStatus)
                            break;
                        else
                            throw new DeviceConnectTimeoutException(conString);
                    case ConStatus.CONNECTED:
                    case ConStatus.RECONNECTING:
                        // Ничего не делаем
                        break;
                    // Any other status, such as disconnected, starts a fresh connection before the
                    // options are copied.
                    default:
                        Connect(conString);
                        break;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // On thread abort the caller receives null instead of options.
                return null;
            }
            catch (CameraConnectParamsInvalidException)
            {
                throw;
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(new GetVideoConfigConnectException(conString, e));
            }

            return (IAMVideoOptions)curVideoOptions.Clone();
        }

    }

}
