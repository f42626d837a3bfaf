/*
 * Reads the camera's configuration blocks and turns them into one flat list of setting
 * descriptions for a settings editor. GetTemplate first checks the user's access level, then
 * performs every device read, then builds the sections in a fixed order: connection, video, image,
 * FTP, mail, time, users, RTP, OSD, UPnP, events, schedule and system. Every item gets a name, a
 * group, two display paths and a type, plus the fields that type uses for its current value.
 * CamModel and the IsNSX and IsBD13xx flags decide which items appear and what their choices and
 * ranges are. Any exception is rethrown as CameraTemplateGettingException, so no partial list
 * reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.MotionDetection;

namespace Peldatro.BDSeries
{
    public partial class Camera : Peldatro.Camera.BaseCamera
    {
        #region Properties
        #endregion Properties
        #region Functions
        /// <summary>
        /// Builds the editable settings list for this camera. Every device read happens first, then
        /// one item is added per setting, grouped by section, with choices and ranges that depend
        /// on the model.
        /// </summary>
        public override  List<Peldatro.Camera.SettingsItemDescription> GetTemplate()
        {
            // Unknown means the level has not been read yet. It is fetched once and kept in the field
            // for later calls.
            if (securityLevel == Peldatro.Camera.UserSecurityLevelType.Unknown)
                securityLevel = GetUserSecurityLevel();

            // Only the full access level (2047) may open the template. Any other level throws before any device
            // read, so no settings are fetched for restricted users.
            if (securityLevel != Peldatro.Camera.UserSecurityLevelType.FullAccessRights)
                throw new Peldatro.Camera.PermissionRestrictionException(_conString, securityLevel);

            // The result list. Items are appended in the order the sections below run, and nothing
            // is removed or reordered after an Add. The editor therefore receives the items
            // grouped by section, and within a section in the order they are written here.
            List<Peldatro.Camera.SettingsItemDescription> lSettings = new List<Peldatro.Camera.SettingsItemDescription>();
            // One working variable serves every item. Each item block first assigns a fresh
            // SettingsItemDescription to it, so a range, selection or text set for one item never
            // carries over to the next. Without one of those new calls, two list entries would be
            // the same object, and the second item's fields would overwrite the first.
            Peldatro.Camera.SettingsItemDescription sitd = null;

            try
            {
                // All option blocks are read before any item is built. A failure in any read lands
                // in the catch below and is rethrown as a template error, so callers never get a
                // partial list.
                VideoSource.IAMImageOptions pimageOptions = GetImageOptions();
                // The result of this read is not kept. It still runs inside the try, so if it
                // throws, the template fails like any other read. Any state it sets on this camera
                // object is in place before the items below are built.
                GetSysConfig();
                // The video block comes back through the IAMVideoOptions interface, but the video
                // section reads it through an as-cast to BDSeriesVideoOptions on every access. If
                // the object is of another type, the cast yields null, the first property read
                // throws, and the build ends in the catch at the bottom.
                VideoSource.IAMVideoOptions pvideoOptions = GetVideoConfig();
                // The network block feeds the Connection section. A null result skips that whole
                // section instead of failing the template, so a camera that returns no network
                // data still gets the other sections.
                VideoSource.IAMNetworkOptions pnetworkOptions = GetNetworkConfig();
                // The FTP, mail, time and RTP blocks each feed one section, and each of those
                // sections is skipped as a whole when its block is null.
                FtpOptions pftpOptions = GetFTPConfig();
                MailOptions pmailOptions = GetMailConfig();
                TimeOptions ptimeOptions = GetTimeConfig();
                RTPOptions prtpOptions = GetRTPConfig();
                // The user block is a list with one entry per account record. It becomes a single
                // list item in the Users section, not one item per account.
                List<VideoSource.IAMUserOptions> puserOptions = GetUserConfig();
                // Unlike the other blocks, the OSD block is used below without a null test. A null
                // result here makes the first OSD property access throw, and the whole template
                // then fails through the catch instead of just skipping OSD.
                OSDOptions posdOptions = GetNOSDConfig();
                // The event block drives the Events section. Depending on the model, either the
                // motion-detection items or the items for alarm inputs 2 to 4 are built from it.
                EventIOptions peventOptions = GetEventConfig();
                UPNPOptions pupnpOptions = null;
                // For models whose name contains "BD75", UPnP is not read. The null value then
                // causes the whole UPnP group to be skipped further down.
                if(!CamModel.Contains("BD75"))
                    pupnpOptions=GetUPNPConfig();
                Peldatro.Camera.CamSchedule schedule=null;
                // BD75_5 gets no schedule. The null value skips the Schedule item.
                if(CamModel != BD75_5)
                     schedule = GetSchedule();
                // The localizer must be assigned before the first SetLocalizedValueNames call,
                // because those calls resolve the display names through it.
                Peldatro.Camera.SettingsItemDescription.GetLocalizedText = Messages.ResourceManager.GetString;

                //-----------NETWORK-----------
                if (pnetworkOptions != null)
                {
                    // A cbox item carries its state in Check only. The value fields the other
                    // types use (defval, defstrval, values and selvalIndex) keep whatever a new
                    // instance starts with.
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.Check = pnetworkOptions.DHCPOn;
                    // name is the item's key string and group the section prefix with a trailing
                    // dot. ruPath and enPath give the same section and label in Russian and
                    // English, in the form section.label, as in "Connection.DHCP on/off".
                    sitd.name = "DHCPOn";
                    sitd.group = "Connection.";
                    sitd.ruPath = "Подключение.DHCP вкл/выкл";
                    sitd.enPath = "Connection.DHCP on/off";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // A stringE item carries its text in defstrval. This one sets no maxlen, so
                    // its limit is whatever a new item holds, while the DDNS and PPPoE text fields
                    // below set an explicit 100.
                    sitd.defstrval = pnetworkOptions.IP;
                    sitd.name = "IP";
                    sitd.group = "Connection.";
                    sitd.ruPath = "Подключение.IP адрес";
                    sitd.enPath = "Connection.IP address";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pnetworkOptions.Subnet;
                    sitd.name = "Mask";
                    sitd.group = "Connection.";
                    sitd.ruPath = "Подключение.Маска подсети";
                    sitd.enPath = "Connection.Subnet";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pnetworkOptions.Gateway;
                    sitd.name = "Gateway";
                    sitd.group = "Connection.";
                    sitd.ruPath = "Подключение.Шлюз";
                    sitd.enPath = "Connection.Gateway";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pnetworkOptions.DNS;
                    sitd.name = "DNS";
                    sitd.group = "Connection.";
                    sitd.ruPath = "Подключение.Предпочитаемый DNS";
                    sitd.enPath = "Connection.Primary DNS";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // DNS2 holds the secondary server address. Both DNS fields are text items with
                    // no length limit set here, like the IP, mask and gateway fields.
                    sitd.defstrval = pnetworkOptions.DNS2;
                    sitd.name = "DNS2";
                    sitd.group = "Connection.";
                    sitd.ruPath = "Подключение.Альтернативный DNS";
                    sitd.enPath = "Connection.Secondary DNS";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // DDNSOn only reports whether dynamic DNS is switched on. The provider, domain
                    // and credential items that follow are added whatever its value, so they
                    // appear even when DDNS is off.
                    sitd.Check = pnetworkOptions.DDNSOn;
                    sitd.name = "DDNSOn";
                    sitd.group = "Connection.";
                    sitd.ruPath = "Подключение.DDNS вкл/выкл";
                    sitd.enPath = "Connection.DDNS on/off";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                    lSettings.Add(sitd);

                    // The list starts at index 0. If the device reports a provider that matches
                    // neither entry, the first provider is shown as selected.
                    int i = 0;
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The two provider strings are both the stored values and the text compared
                    // with DDNSProvider. They must match the device's spelling exactly, including
                    // case and the text in parentheses, to be selected.
                    sitd.values = new string[2];
                    sitd.values[0] = "DynDNS.org(Dynamic)";
                    sitd.values[1] = "DynDNS.org(Custom)";
                    // The localization keys pair with values by position: "DDNSDynamic" names
                    // values[0] and "DDNSCustom" names values[1]. The key array is given in the
                    // same length and order as values.
                    sitd.SetLocalizedValueNames(new string[] { "DDNSDynamic", "DDNSCustom" });
                    sitd.selvalIndex = 0;
                    // The loop has no break, but the two entries differ, so at most one can match.
                    // For example, a reported "DynDNS.org(Custom)" sets index 1, and any other
                    // text keeps the 0 set just above.
                    for (i = 0; i < 2; i++)
                    {
                        if (sitd.values[i] == pnetworkOptions.DDNSProvider)
                            sitd.selvalIndex = i;
                    }
                    sitd.name = "DDNSProvider";
                    sitd.group = "Connection.";
                    sitd.ruPath = "Подключение.DDNS провайдер";
                    sitd.enPath = "Connection.DDNS provider";
                    sitd.maxlen = 100;
                    // A list item keeps its choices in values and its current choice in
                    // selvalIndex. The same pattern is used by every list item in this method.
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The DDNS domain, user name and password are text items limited to 100
                    // characters each, the same limit as the provider list above.
                    sitd.defstrval = pnetworkOptions.DDNSDomainName;
                    sitd.name = "DomainName";
                    sitd.group = "Connection.";
                    sitd.ruPath = "Подключение.Домен DDNS";
                    sitd.enPath = "Connection.DDNS domain";
                    sitd.maxlen = 100;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pnetworkOptions.DDNSRegname;
                    sitd.name = "RegName";
                    sitd.group = "Connection.";
                    sitd.ruPath = "Подключение.Имя пользователя DDNS";
                    sitd.enPath = "Connection.DDNS user name";
                    sitd.maxlen = 100;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The DDNS password is placed in defstrval as plain text, in the same way as
                    // the PPPoE, FTP and SMTP passwords further down.
                    sitd.defstrval = pnetworkOptions.DDNSPass;
                    sitd.name = "RegPwd";
                    sitd.group = "Connection.";
                    sitd.ruPath = "Подключение.Пароль DDNS";
                    sitd.enPath = "Connection.DDNS password";
                    sitd.maxlen = 100;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // A digit item carries its current number in defval and its allowed range in
                    // minval and maxval. The HTTP port accepts 1 to 65535, every non-zero TCP port
                    // number.
                    sitd.defval = pnetworkOptions.WebPort;
                    sitd.name = "WebPort";
                    sitd.group = "Connection.";
                    sitd.ruPath = "Подключение.Порт HTTP";
                    sitd.enPath = "Connection.HTTP порт";
                    sitd.minval = 1;
                    sitd.maxval = 65535;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The PPPoE login and password follow the same 100-character text pattern as
                    // the DDNS fields.
                    sitd.defstrval = pnetworkOptions.PPPOELogin;
                    sitd.name = "PPPOELogin";
                    sitd.group = "Connection.";
                    sitd.ruPath = "Подключение.Логин PPPoE";
                    sitd.enPath = "Connection.PPPoE login";
                    sitd.maxlen = 100;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pnetworkOptions.PPPOEPwd;
                    sitd.name = "PPPOEPwd";
                    sitd.group = "Connection.";
                    sitd.ruPath = "Подключение.Пароль PPPoE";
                    sitd.enPath = "Connection.PPPoE password";
                    sitd.maxlen = 100;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pnetworkOptions.PPPOEIP;
                    sitd.name = "PPPOEIP";
                    sitd.group = "Connection.";
                    sitd.ruPath = "Подключение.IP-адрес PPPoE";
                    sitd.enPath = "Connection.PPPoE IP address";
                    sitd.maxlen = 0;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);
                }

                //-----------VIDEO-----------
                if (pvideoOptions != null)
                {
                    // Every later lookup indexes this dictionary by "h264.1" and "mjpeg". A
                    // missing key throws, and that surfaces as a template error.
                    Dictionary<string, string[]> availibledResolutions = new Dictionary<string, string[]>();
                    // Set when the structured parser cannot supply usable resolution lists. After
                    // the try, it switches the code to the text-record parser, which rebuilds the
                    // dictionary from scratch.
                    bool tryOldParserMethod = false;
                    try
                    {
                        // Both parser classes implement this interface and take the connection
                        // string, so the rest of the block does not depend on which one was built.
                        IAMDeviceConfigurationOptions pDevConfig;
                       // Models in the listed group need a different parser for their multi-stream
                       // descriptions. Both parsers are used through the same interface.
                       if(CamModel.ContainsIn(IsBadMultiStreamDescriptions))
                        {
                            pDevConfig = new DeviceConfigurationOptionsForOldCam(conString);
                        }
                        else
                        {
                            pDevConfig = new DeviceConfigurationOptions(conString);
                        }
                            if (pDevConfig != null)
                            {
                                // The TV system read from the video options is passed into both
                                // lookups, so a PAL camera and an NTSC camera can get different
                                // resolution lists for the same stream type.
                                VideoSource.TVSystem tVSystem = (pvideoOptions as BDSeriesVideoOptions).TVSystem;
                                // Each lookup returns the resolutions for one single-stream type.
                                // Only these two keys are ever added on this path; no "mpeg4"
                                // entry is produced here.
                                availibledResolutions.Add("h264.1", pDevConfig.GetAvailableRecolutionsForStreamType(StreamType.SingleH264, tVSystem));
                                availibledResolutions.Add("mjpeg", pDevConfig.GetAvailableRecolutionsForStreamType(StreamType.SingleMjpeg, tVSystem));
                            }
                            // An empty list for either stream type counts as a failed parse. It
                            // sends control to the per-device fallback, so the user is never shown
                            // an empty resolution list.
                            if (pDevConfig == null || availibledResolutions["mjpeg"].Count() == 0 || availibledResolutions["h264.1"].Count() == 0
                                || (CamModel == BD3070 && !availibledResolutions.ContainsKey("mpeg4")))
                            {
                                // For BD3070 this assignment is always reached. The structured
                                // path above adds only "h264.1" and "mjpeg", so the absent "mpeg4"
                                // key forces the fallback, and that model's MPEG4 list always
                                // comes from the text records.
                                tryOldParserMethod = true;
                            }

                    }
                    catch (Exception)
                    {
                        // Any exception in the structured parser also falls back to the older
                        // resolution parser instead of aborting the template.
                        tryOldParserMethod = true;
                    }

                    // On the fallback path the text records are the only source of resolutions. An
                    // exception here is not caught locally; it ends the whole template through the
                    // outer catch.
                    if (tryOldParserMethod)
                    {
                        // The dictionary is cleared before refilling. Add throws on a duplicate
                        // key, and the first parser may already have added "h264.1".
                        availibledResolutions.Clear();
                        // The record is enumerated as key/value pairs whose values are
                        // comma-separated resolution strings. Its keys become the dictionary keys
                        // unchanged.
                        var record = (pvideoOptions as BDSeriesVideoOptions).GetAvailibleResolution();
                        foreach (var item in record)
                        {
                            // Each value is a comma-separated resolution list. For example,
                            // "1280x720,640x480" becomes two entries. The keys come from the
                            // device and must include "h264.1" and "mjpeg".
                            availibledResolutions.Add(item.Key, item.Value.Split(new char[] { ',' }));
                        }
                    }

                    // A fresh item is created before the model test, so the BD2070 branch can fill
                    // values directly on it.
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // If a BD2070 does not report "1080p" among its possible resolutions,
                    // 1920x1080 is appended as the last choice. For example, 3 reported entries
                    // become 4, and the new one is at index 3.
                    if (CamModel.Contains(BD2070))
                    {
                        // The test looks for "1080p" in PossibleResolution, while the appended
                        // choice is written as "1920x1080", the same form as the other list
                        // entries.
                        if (!(pvideoOptions as BDSeriesVideoOptions).PossibleResolution.Contains("1080p"))
                        {

                            string[] vals = availibledResolutions["h264.1"];
                            sitd.values = new string[vals.Length + 1];
                            // Array.Copy fills a new, larger array, so the array stored in the
                            // dictionary stays unchanged. In the other branches values is the
                            // dictionary's own array, shared by reference.
                            Array.Copy(vals, sitd.values, vals.Length);
                            sitd.values[sitd.values.Length - 1] = "1920x1080";
                        }
                        else
                            sitd.values = availibledResolutions["h264.1"];
                    }
                    else
                        sitd.values = availibledResolutions["h264.1"];


                    // If the current resolution is not in the list, index 0 stays selected. The
                    // break keeps the first match.
                    sitd.selvalIndex = 0;
                    for (int i = 0; i < sitd.values.Length; i++)
                    {
                        // The comparison is exact string equality against
                        // ResolutionRepresentation_H264. A value that differs only in case or
                        // spacing, such as "1280X720" against "1280x720", selects nothing and
                        // keeps index 0.
                        if (sitd.values[i] == (pvideoOptions as BDSeriesVideoOptions).ResolutionRepresentation_H264)
                        {
                            sitd.selvalIndex = i;
                            break;
                        }
                    }

                    sitd.name = "Resolution_H264";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.Разрешение H264";
                    sitd.enPath = "Video.H264 resolution";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    // The MJPEG item repeats the H264 construction with the "mjpeg" list,
                    // including the BD2070 rule that appends "1920x1080" when "1080p" is not
                    // reported.
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    if (CamModel.Contains(BD2070))
                    {
                        if (!(pvideoOptions as BDSeriesVideoOptions).PossibleResolution.Contains("1080p"))
                        {

                            string[] vals = availibledResolutions["mjpeg"];
                            sitd.values = new string[vals.Length + 1];
                            Array.Copy(vals, sitd.values, vals.Length);
                            sitd.values[sitd.values.Length - 1] = "1920x1080";
                        }
                        else
                            sitd.values = availibledResolutions["mjpeg"];
                    }
                    else
                        sitd.values = availibledResolutions["mjpeg"];

                    // The same rule applies as for H264: the first match wins, and if nothing
                    // matches, the first entry is selected.
                    sitd.selvalIndex = 0;
                    for (int i = 0; i < sitd.values.Length; i++)
                    {
                        // The current MJPEG resolution is compared as exact text, in the same way
                        // as the H264 one.
                        if (sitd.values[i] == (pvideoOptions as BDSeriesVideoOptions).ResolutionRepresentation_MJPEG)
                        {
                            sitd.selvalIndex = i;
                            break;
                        }
                    }
                    sitd.name = "Resolution_MJPEG";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.Разрешение MJPEG";
                    sitd.enPath = "Video.MJPEG resolution";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    if (CamModel==BD3070)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // The "mpeg4" key is read only for BD3070, so only that model's resolution
                        // record needs to contain it.
                        sitd.values = availibledResolutions["mpeg4"];
                        // selvalIndex is not reset to 0 before this search. An unmatched MPEG4
                        // resolution therefore keeps the value a new item starts with.
                        for (int i = 0; i < sitd.values.Length; i++)
                        {
                            if (sitd.values[i] == (pvideoOptions as BDSeriesVideoOptions).ResolutionRepresentation_MPEG4)
                            {
                                sitd.selvalIndex = i;
                                break;
                            }
                        }
                        sitd.name = "Resolution_MPEG4";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Разрешение MPEG4";
                        sitd.enPath = "Video.MPEG4 resolution";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                    }

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // Bitrate_H264 is turned into an int for defval. The editor range is 64 to
                    // 8000, the same as for the MPEG4 bitrate further down.
                    sitd.defval = Convert.ToInt32((pvideoOptions as BDSeriesVideoOptions).Bitrate_H264);
                    sitd.minval = 64;
                    sitd.maxval = 8000;
                    sitd.name = "Bitrate_H264";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.Битрейт H264";
                    sitd.enPath = "Video.H264 bitrate";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The RTSP port range starts at 554 instead of 1, so a port below 554 lies
                    // outside this item's allowed range.
                    sitd.defval = (pvideoOptions as BDSeriesVideoOptions).RtspPort;
                    sitd.minval = 554;
                    sitd.maxval = 65536;
                    sitd.name = "RTSPPort";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.RTSP-порт";
                    sitd.enPath = "Video.RTSP port";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The MJPEG HTTP port starts at 1024, the same lower limit as the RTP ports
                    // further down.
                    sitd.defval = (pvideoOptions as BDSeriesVideoOptions).MjpegHttpPort;
                    sitd.minval = 1024;
                    sitd.maxval = 65536;
                    sitd.name = "MjpegHttpPort";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.HTTP-порт для MJPEG";
                    sitd.enPath = "Video.HTTP port for MJPEG";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The device value is used directly as the index into "0", "1" and "2". A
                    // level of 2 therefore selects the third entry.
                    sitd.selvalIndex = Convert.ToInt32((pvideoOptions as BDSeriesVideoOptions).CompressionLevel);
                    // The three level strings double as indexes. Nothing here limits
                    // CompressionLevel, so whatever number it converts to is stored in selvalIndex
                    // as is.
                    sitd.values = new string[3];
                    sitd.values[0] = "0";
                    sitd.values[1] = "1";
                    sitd.values[2] = "2";
                    sitd.name = "CompressionLevel";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.Сжатие";
                    sitd.enPath = "Video.Compression";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    if (CamModel== BD3070)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // Only BD3070 gets an MPEG4 bitrate item, and it uses the same 64 to 8000
                        // range as H264.
                        sitd.defval = Convert.ToInt32((pvideoOptions as BDSeriesVideoOptions).Bitrate_MPEG4);
                        sitd.minval = 64;
                        sitd.maxval = 8000;
                        sitd.name = "Bitrate_MPEG4";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Битрейт MPEG4";
                        sitd.enPath = "Video.MPEG4 bitrate";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);
                    }

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.values = new string[6];
                    // The first four entries are numeric bitrates kept as text. The last two name
                    // companded formats instead of rates, and are reached only through the 64000
                    // case below.
                    sitd.values[0] = "16000";
                    sitd.values[1] = "24000";
                    sitd.values[2] = "32000";
                    sitd.values[3] = "40000";
                    sitd.values[4] = "u-law";
                    sitd.values[5] = "a-law";
                    // An audio bitrate of 64000 stands for the two companded codecs, not a numeric
                    // rate. The audio format then decides between index 4 (u-law) and index 5
                    // (a-law).
                    if ((pvideoOptions as BDSeriesVideoOptions).AudioBitrate == 64000)
                    {
                        if ((pvideoOptions as BDSeriesVideoOptions).AudioFormat == VideoSource.StreamFormat.PCMA)
                            sitd.selvalIndex = 5;
                        else
                            sitd.selvalIndex = 4;

                    }
                    else
                    {
                        // Other bitrates are matched as text against the first four numeric
                        // entries only. An unmatched rate leaves the item's default selection.
                        for (int i = 0; i < 4; i++)
                        {
                            // AudioBitrate is turned into text for the comparison. For example, a
                            // rate of 32000 becomes "32000" and selects index 2, while a rate such
                            // as 48000 matches nothing.
                            if (sitd.values[i] == (pvideoOptions as BDSeriesVideoOptions).AudioBitrate.ToString())
                                sitd.selvalIndex = i;
                        }
                    }
                    sitd.name = "AudioBitrate";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.Битрейт аудио";
                    sitd.enPath = "Video.Audio bitrate";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // BD4070D offers just "disable" and "get". The current mode is matched against
                    // the model-specific list, so the same mode string can land on a different
                    // index than on other models.
                    if (CamModel == BD4070D)
                    {
                        sitd.values = new string[2];
                        sitd.values[0] = "disable";
                        sitd.values[1] = "get";
                        // The BD4070D keys pair with its two values by position: "Disable" names
                        // "disable" and "SimplexListen" names "get".
                        sitd.SetLocalizedValueNames(new string[2] { "Disable", "SimplexListen" });
                    }
                    else
                    {
                        sitd.values = new string[5];
                        sitd.values[0] = "disable";
                        sitd.values[1] = "half";
                        sitd.values[2] = "full";
                        sitd.values[3] = "post";
                        sitd.values[4] = "get";
                        // On the other models the five keys line up with "disable", "half",
                        // "full", "post" and "get", in that order.
                        sitd.SetLocalizedValueNames(new string[5] { "Disable", "HalfDuplex", "FullDuplex", "SimplexTalk", "SimplexListen" });
                    }
                    for (int i = 0; i < sitd.values.Length; i++)
                    {
                        // The first exact match ends the search. For example, "post" selects index
                        // 3 on the five-mode list; on BD4070D it matches nothing and the new
                        // item's starting selection stays.
                        if (sitd.values[i] == (pvideoOptions as BDSeriesVideoOptions).AudioMode)
                        {
                            sitd.selvalIndex = i;
                            break;
                        }
                    }
                    sitd.name = "AudioMode";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.Режим аудио";
                    sitd.enPath = "Video.Audio mode";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.values = new string[7];
                    // Gain levels 0 to 6 are stored as strings. Each level doubles as its own
                    // index.
                    for (int i = 0; i < 7; i++)
                    {
                        sitd.values[i] = i.ToString();
                        // The int gain is compared with the loop index directly. A gain outside 0
                        // to 6 matches no index and leaves the new item's starting selection.
                        if (i == (pvideoOptions as BDSeriesVideoOptions).AudioInputGain)
                            sitd.selvalIndex = i;
                    }
                    sitd.name = "AudioInputGain";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.Усиление аудиовхода";
                    sitd.enPath = "Video.Audio Input Gain";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.values = new string[7];
                    // The output gain follows the same 0 to 6 rule as the input gain.
                    for (int i = 0; i < 7; i++)
                    {
                        sitd.values[i] = i.ToString();
                        if (i == (pvideoOptions as BDSeriesVideoOptions).AudioOutputGain)
                            sitd.selvalIndex = i;
                    }
                    sitd.name = "AudioOutputGain";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.Усиление аудиовыхода";
                    sitd.enPath = "Video.Audio Output Gain";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // If the device reports its available frame rates, they are listed directly.
                    // Otherwise four rates are derived from frame-skip steps 0 to 3.
                    float[] aviableFPS = (pvideoOptions as BDSeriesVideoOptions).GetAvailibleFPS();
                    // count decides which path builds the list. An empty array from the device
                    // means the four derived rates are used, and count is raised to 4 for that
                    // path.
                    int count = aviableFPS.Length;
                    if (count == 0)
                    {
                        count = 4;
                        sitd.values = new string[count];
                        for (int i = 0; i < count; i++)
                        {
                            // The rate for each skip step comes from GetFrameRateBySkipFrame,
                            // which also takes CamModel, so the same step can give different rates
                            // on different models.
                            sitd.values[i] = (pvideoOptions as BDSeriesVideoOptions).GetFrameRateBySkipFrame(i, CamModel).ToString();
                        }
                        // In the fallback, the skip value itself is the index. A skip of 2 selects
                        // the third derived rate.
                        sitd.selvalIndex = (pvideoOptions as BDSeriesVideoOptions).FrameSkip_H264;
                    }
                    else
                    {
                        sitd.values = new string[count];
                        for (int i = 0; i < count; i++)
                        {
                            // float.ToString follows the current culture, so a rate of 7.5 is
                            // written as "7,5" where the comma is the decimal separator. The
                            // stored strings depend on the culture of the process building the
                            // template.
                            sitd.values[i] = aviableFPS[i].ToString();
                            // Float equality is used against the device's own list. Because a
                            // later equal entry overrides an earlier one, the last match wins.
                            if ((pvideoOptions as BDSeriesVideoOptions).FrameRate_h264_1 == aviableFPS[i])
                            {
                                sitd.selvalIndex = i;
                            }
                        }
                    }
                    // The item is named Frameskip_H264 on both paths, although on the device-list
                    // path the selection comes from FrameRate_h264_1, not from a skip value.
                    sitd.name = "Frameskip_H264";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.Частота кадров H264";
                    sitd.enPath = "Video.H264 frame rate";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.values = new string[4];
                    for (int i = 0; i < 4; i++)
                    {
                        // The MJPEG list is always derived from skip steps 0 to 3, even when the
                        // device reports its own H264 frame rates.
                        sitd.values[i] = (pvideoOptions as BDSeriesVideoOptions).GetFrameRateBySkipFrame(i, CamModel).ToString();
                    }
                    // The MJPEG frame skip (0 to 3) is used directly as an index into the four
                    // derived rates.
                    sitd.selvalIndex = (pvideoOptions as BDSeriesVideoOptions).FrameSkip_MJPEG;
                    sitd.name = "Frameskip_MJPEG";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.Частота кадров MJPEG";
                    sitd.enPath = "Video.MJPEG frame rate";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    if (CamModel == BD3070)
                    {
                        // BD3070 gets a third frame-rate item for MPEG4, built from the same four
                        // skip steps through the same model-dependent helper.
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.values = new string[4];
                        for (int i = 0; i < 4; i++)
                        {
                            sitd.values[i] = (pvideoOptions as BDSeriesVideoOptions).GetFrameRateBySkipFrame(i, CamModel).ToString();
                        }
                        // MPEG4 follows the same skip-to-index rule as MJPEG.
                        sitd.selvalIndex = (pvideoOptions as BDSeriesVideoOptions).FrameSkip_MPEG4;
                        sitd.name = "Frameskip_MPEG4";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Частота кадров MPEG4";
                        sitd.enPath = "Video.MPEG4 frame rate";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                    }

                    // The format list depends on the model: three entries on BD3070 and two
                    // elsewhere. The selection comes from VideoFormat through direct tests, not
                    // from string matching.
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    if (CamModel==BD3070)
                    {
                        sitd.values = new string[3];
                        sitd.values[0] = "H264";
                        sitd.values[1] = "MPEG4";
                        sitd.values[2] = "MJPEG";
                        // On BD3070, any format other than h264 or mpeg4 falls through to MJPEG at
                        // index 2.
                        if ((pvideoOptions as BDSeriesVideoOptions).VideoFormat == VideoSource.StreamFormat.H264)
                            sitd.selvalIndex = 0;
                        else if ((pvideoOptions as BDSeriesVideoOptions).VideoFormat == VideoSource.StreamFormat.MPEG4)
                            sitd.selvalIndex = 1;
                        else
                            sitd.selvalIndex = 2;
                    }
                    else
                    {
                        sitd.values = new string[2];
                        sitd.values[0] = "H264";
                        sitd.values[1] = "MJPEG";
                        // On the two-format models, anything other than h264 selects MJPEG at
                        // index 1.
                        if ((pvideoOptions as BDSeriesVideoOptions).VideoFormat == VideoSource.StreamFormat.H264)
                            sitd.selvalIndex = 0;
                        else
                            sitd.selvalIndex = 1;
                    }
                    sitd.name = "VideoFormat";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.Формат видео";
                    sitd.enPath = "Video.Video format";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);
                    // Rotation is offered only to the listed families. Some tests match a model by
                    // substring and others by exact name, so variants of a family name are
                    // included only where Contains is used.
                    if (CamModel.Contains(BD3070) || CamModel.Contains(BD4070) ||
                        CamModel.Contains(BD2070) || CamModel.Contains(BD3370) ||
                        CamModel.Contains(BD4370) || CamModel.Contains(BD3570) ||
                        CamModel.Contains(BD4570) || CamModel.Contains(BD2570) ||
                        CamModel == BD2570DVZ || CamModel == BD2570RVZ || CamModel==BD3570RC || IsBD13xx)
                    {
                        // The device's Rotation text is compared with these exact strings. Any
                        // other text selects nothing and leaves the new item's starting selection.
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.values = new string[4];
                        sitd.values[0] = "0";
                        sitd.values[1] = "flip";
                        sitd.values[2] = "mirror";
                        sitd.values[3] = "rotate";
                        sitd.SetLocalizedValueNames(new string[4] { "No", "FlipVideo", "MirrorVideo", "RotateVideo" }); ;
                        // "0" stands for no rotation. An unmatched device value leaves the default
                        // selection.
                        for (int i = 0; i < 4; i++)
                        {
                            // The loop has no break, but the four values differ, so at most one
                            // entry matches.
                            if (sitd.values[i] == (pvideoOptions as BDSeriesVideoOptions).Rotation)
                            {
                                sitd.selvalIndex = i;
                            }
                        }
                        sitd.name = "Rotation";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Поворот";
                        sitd.enPath = "Video.Rotation";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                    }
                    if (CamModel.Contains(BD3070))
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // On BD3070, shutter steps are plain numbers: 0 to 30 under PAL (31
                        // entries) and 0 to 25 otherwise (26 entries). Each number equals its
                        // index.
                        if ((pvideoOptions as BDSeriesVideoOptions).TVSystem == VideoSource.TVSystem.PAL)
                        {
                            sitd.values = new string[31];
                        }
                        else
                        {
                            sitd.values = new string[26];
                        }
                        for (int i = 0; i < sitd.values.Length; i++)
                        {
                            sitd.values[i] = i.ToString();
                        }
                        for (int i = 0; i < sitd.values.Length; i++)
                        {
                            // MinShutterSpeed is compared through its text form. A value of 12
                            // matches "12" at index 12; a value beyond the last entry (over 30
                            // under PAL, over 25 otherwise) selects nothing.
                            if (sitd.values[i] == (pvideoOptions as BDSeriesVideoOptions).MinShutterSpeed.ToString())
                            {
                                sitd.selvalIndex = i;
                            }
                        }
                        sitd.name = "MinShutterSpeed";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Минимальная скорость затвора";
                        sitd.enPath = "Video.Minimal shutter speed";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                    }
                    if (CamModel.Contains(BD4070))
                    {
                        // BD4070 uses six fixed fractions. Only the last two depend on the TV
                        // system: 1/15 and 1/30 under PAL, 1/12 and 1/25 otherwise.
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.values = new string[6];
                        if ((pvideoOptions as BDSeriesVideoOptions).TVSystem == VideoSource.TVSystem.PAL)
                        {
                            sitd.values[0] = "1/1";
                            sitd.values[1] = "1/2";
                            sitd.values[2] = "1/4";
                            sitd.values[3] = "1/8";
                            sitd.values[4] = "1/15";
                            sitd.values[5] = "1/30";
                        }
                        else
                        {
                            sitd.values[0] = "1/1";
                            sitd.values[1] = "1/2";
                            sitd.values[2] = "1/4";
                            sitd.values[3] = "1/8";
                            sitd.values[4] = "1/12";
                            sitd.values[5] = "1/25";
                        }
                        for (int i = 0; i < sitd.values.Length; i++)
                        {
                            // Only the denominator after "/" is compared with the device value.
                            // For example, "1/15" matches a MinShutterSpeed of 15.
                            if (sitd.values[i].Split(new char[] { '/' })[1] == ((pvideoOptions as BDSeriesVideoOptions).MinShutterSpeed).ToString())
                            {
                                sitd.selvalIndex = i;
                            }
                        }
                        sitd.name = "MinShutterSpeed";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Минимальная скорость затвора";
                        sitd.enPath = "Video.Minimal shutter speed";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                    }
                    if (CamModel.Contains(BD2070) || CamModel.Contains(BD3370))
                    {
                        // BD2070 gets four entries and BD3370 six. The array length is fixed first
                        // and filled afterwards, so the later fill must match the length chosen
                        // here.
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        if (CamModel.Contains(BD2070))
                        {
                            sitd.values = new string[4];
                        }
                        else
                        {
                            sitd.values = new string[6];
                        }
                        // Both TV-system branches write the same four fractions, so the TV system
                        // does not change the first four entries of this list.
                        if ((pvideoOptions as BDSeriesVideoOptions).TVSystem == VideoSource.TVSystem.PAL)
                        {
                            sitd.values[0] = "1/1";
                            sitd.values[1] = "1/2";
                            sitd.values[2] = "1/3";
                            sitd.values[3] = "1/6";
                        }
                        else
                        {
                            sitd.values[0] = "1/1";
                            sitd.values[1] = "1/2";
                            sitd.values[2] = "1/3";
                            sitd.values[3] = "1/6";
                        }
                        // BD3370 fills the two extra slots with 1/12 and 1/25 under either TV
                        // system, giving six entries in total.
                        if (CamModel.Contains(BD3370))
                        {
                            if ((pvideoOptions as BDSeriesVideoOptions).TVSystem == VideoSource.TVSystem.PAL)
                            {
                                sitd.values[4] = "1/12";
                                sitd.values[5] = "1/25";
                            }
                            else
                            {
                                sitd.values[4] = "1/12";
                                sitd.values[5] = "1/25";
                            }
                        }
                        for (int i = 0; i < sitd.values.Length; i++)
                        {
                            // Here too only the denominator is compared. For example, a value of 6
                            // selects "1/6".
                            if (sitd.values[i].Split(new char[] { '/' })[1] == ((pvideoOptions as BDSeriesVideoOptions).MinShutterSpeed).ToString())
                            {
                                sitd.selvalIndex = i;
                            }
                        }
                        sitd.name = "MinShutterSpeed";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Минимальная скорость затвора";
                        sitd.enPath = "Video.Minimal shutter speed";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                    }
                    if (CamModel.Contains(BD3570) || CamModel.Contains(BD4570) ||
                        CamModel.Contains(BD2570) ||CamModel == BD2570DVZ || CamModel == BD2570RVZ || CamModel==BD3570RC)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // For these models, values hold the numbers sent to the device and
                        // valuenames hold the fractions shown to the user. Both arrays must stay
                        // the same length and order.
                        if ((pvideoOptions as BDSeriesVideoOptions).TVSystem == VideoSource.TVSystem.PAL)
                        {
                            // Under PAL the stored numbers fall from 30 to 1 while the shown
                            // fractions go from 1/1 to 1/30. Index 0 therefore pairs the stored
                            // "30" with the shown "1/1".
                            sitd.values = new string[6];
                            sitd.values[0] = "30";
                            sitd.values[1] = "15";
                            sitd.values[2] = "8";
                            sitd.values[3] = "4";
                            sitd.values[4] = "2";
                            sitd.values[5] = "1";

                            // valuenames is written directly instead of through
                            // SetLocalizedValueNames, so these fractions are not looked up through
                            // the localizer.
                            sitd.valuenames = new string[6];
                            sitd.valuenames[0] = "1/1";
                            sitd.valuenames[1] = "1/2";
                            sitd.valuenames[2] = "1/4";
                            sitd.valuenames[3] = "1/8";
                            sitd.valuenames[4] = "1/15";
                            sitd.valuenames[5] = "1/30";
                        }
                        else
                        {
                            // The NTSC table is one entry shorter: five stored numbers from 25
                            // down to 1, paired with fractions from 1/1.5 to 1/25.
                            sitd.values = new string[5];
                            sitd.values[0] = "25";
                            sitd.values[1] = "12";
                            sitd.values[2] = "6";
                            sitd.values[3] = "3";
                            sitd.values[4] = "1";

                            sitd.valuenames = new string[5];
                            sitd.valuenames[0] = "1/1.5";
                            sitd.valuenames[1] = "1/3";
                            sitd.valuenames[2] = "1/6";
                            sitd.valuenames[3] = "1/12";
                            sitd.valuenames[4] = "1/25";

                        }
                        for (int i = 0; i < sitd.values.Length; i++)
                        {
                            // Matching uses the shown fraction's denominator, not the stored
                            // value. Under PAL, a MinShutterSpeed of 8 matches "1/8" at index 3,
                            // where the stored value is "4". The NTSC entry "1/1.5" can only match
                            // the text "1.5".
                            if (sitd.valuenames[i].Split(new char[] { '/' })[1] == ((pvideoOptions as BDSeriesVideoOptions).MinShutterSpeed.ToString()))
                            {
                                sitd.selvalIndex = i;
                            }
                        }
                        sitd.name = "MinShutterSpeed";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Минимальная скорость затвора";
                        sitd.enPath = "Video.Minimal shutter speed";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                    }
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // Name and path are set before the model branches, so each branch only
                    // supplies the choices.
                    sitd.name = "WhiteBalance";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.Баланс белого";
                    sitd.enPath = "Video.White balance";
                    // BD3070 is tested first and by exact name, so it gets its four-mode list
                    // before any of the family tests below, which match by substring.
                    if (CamModel==BD3070)
                    {
                        sitd.values = new string[4];
                        sitd.values[0] = "auto";
                        sitd.values[1] = "fixed_indoor";
                        sitd.values[2] = "fixed_outdoor";
                        sitd.values[3] = "manual";
                        sitd.SetLocalizedValueNames(new string[4] { "Auto", "Indoor", "Outdoor", "Manual" });

                    }
                    else if (CamModel.Contains(BD2070) || CamModel.Contains(BD3370) ||
                        CamModel.Contains(BD3570) || CamModel.Contains(BD4570) || CamModel.Contains(BD2570) || CamModel == BD2570DVZ ||
                        CamModel == BD2570RVZ || CamModel == BD3570RC)
                    {
                        // These families share auto, ATW and manual. ATW sits at index 1 here but
                        // at index 2 on BD4070, so the index for a given mode is not the same
                        // across models.
                        sitd.values = new string[3];
                        sitd.values[0] = "auto";
                        sitd.values[1] = "ATW";
                        sitd.values[2] = "manual";
                        sitd.SetLocalizedValueNames(new string[3] { "Auto", "ATW", "Manual" });

                    }
                    else if (CamModel == BD75_5)
                    {
                        // BD75_5 lists five modes, with ATW last at index 4 and the two fixed
                        // modes in between.
                        sitd.values = new string[5];
                        sitd.values[0] = "auto";
                        sitd.values[1] = "fixed_indoor";
                        sitd.values[2] = "fixed_outdoor";
                        sitd.values[3] = "manual";
                        sitd.values[4] = "ATW";
                        sitd.SetLocalizedValueNames(new string[5] { "Auto", "Indoor", "Outdoor", "Manual","ATW" });
                    }
                    else if (CamModel==BD4070)
                    {
                        sitd.values = new string[3];
                        sitd.values[0] = "auto";
                        sitd.values[1] = "manual";
                        sitd.values[2] = "ATW";
                        sitd.SetLocalizedValueNames(new string[3] { "Auto", "Manual", "ATW" });
                    }
                    else
                    {
                        // Any model not matched above falls back to auto and manual only. A device
                        // reporting ATW on such a model selects nothing, since "ATW" contains
                        // neither string.
                        sitd.values = new string[2];
                        sitd.values[0] = "auto";
                        sitd.values[1] = "manual";
                        sitd.SetLocalizedValueNames(new string[2] { "Auto", "Manual" });
                    }

                    for (int i = 0; i < sitd.values.Length; i++)
                    {
                        // The device string is tested with Contains, so a value carrying extra
                        // text still selects its mode. For example, "manual40" selects "manual".
                        // If several entries are contained in it, the later one wins.
                        if ((pvideoOptions as BDSeriesVideoOptions).WhiteBalance.Contains(sitd.values[i]))
                        {
                            sitd.selvalIndex = i;
                        }
                    }
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    if (CamModel==BD3070)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // This item exists only on BD3070, where the white balance string can
                        // carry a manual level after the mode name.
                        sitd.name = "WhiteBalanceManual";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Ручной баланс белого";
                        sitd.enPath = "Video.Manual white balance";
                        sitd.minval = 0;
                        sitd.maxval = 63;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        // If the device reports a bare "manual" with no digits, Substring(6)
                        // yields an empty string, Convert.ToInt32 throws on it, and the whole
                        // template fails.
                        if ((pvideoOptions as BDSeriesVideoOptions).WhiteBalance.Contains("manual"))
                        {
                            // The first six characters ("manual") are dropped to get the manual
                            // level. For example, "manual40" gives 40, within the 0 to 63 range.
                            // If the device reports a non-manual mode, the default value is left
                            // as is.
                            sitd.defval = Convert.ToInt32((pvideoOptions as BDSeriesVideoOptions).WhiteBalance.Substring(6));
                        }
                        lSettings.Add(sitd);
                    }

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.name = "Exposure";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.Выдержка";

                    sitd.enPath = "Video.Exposure";
                    // Exposure choices depend on the model. The current mode is found below by
                    // substring match, the same way as for white balance.
                    if (CamModel==BD3070)
                    {
                        sitd.values = new string[5];
                        sitd.values[0] = "auto";
                        sitd.values[1] = "autoiris";
                        sitd.values[2] = "fixedshutter";
                        sitd.values[3] = "flickerless";
                        sitd.values[4] = "manual";
                        sitd.SetLocalizedValueNames(new string[5] { "Auto", "AutoIris", "FixedShutter", "Flickerless", "Manual" });
                    }
                    else if (CamModel == BD75_5)
                    {
                        sitd.values = new string[3];
                        sitd.values[0] = "auto";
                        sitd.values[1] = "shutterpriority";
                        sitd.values[2] = "fixedshutter";
                        sitd.SetLocalizedValueNames(new string[3] { "Auto", "ShutterPriority", "FixedShutter" }); 
                    }
                    else if (CamModel.Contains(BD4070D))
                    {
                        sitd.values = new string[2];
                        sitd.values[0] = "auto";
                        sitd.values[1] = "fixedshutter";
                        sitd.SetLocalizedValueNames(new string[2] { "Auto", "FixedShutter" });
                    }
                    else
                    {
                        sitd.values = new string[3];
                        sitd.values[0] = "auto";
                        sitd.values[1] = "autoiris";
                        sitd.values[2] = "fixedshutter";
                        sitd.SetLocalizedValueNames(new string[3] { "Auto", "AutoIris", "FixedShutter" });
                    }
                    for (int i = 0; i < sitd.values.Length; i++)
                    {
                        // "auto" is a substring of "autoiris", so a device value of "autoiris"
                        // matches index 0 and then index 1, and the later match wins. A value such
                        // as "fixedshutter1250" selects "fixedshutter" the same way.
                        if ((pvideoOptions as BDSeriesVideoOptions).Exposure.Contains(sitd.values[i]))
                        {
                            sitd.selvalIndex = i;
                        }
                    }
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);
                    if (CamModel== BD3070)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // Exposure must be longer than six characters here. A bare "manual" has
                        // six, so Substring(7) throws ArgumentOutOfRangeException and the template
                        // fails.
                        if ((pvideoOptions as BDSeriesVideoOptions).Exposure.Contains("manual"))
                        {
                            // Seven characters are skipped: "manual" plus one separator. The rest
                            // must parse as an integer in 0 to 255. If the mode is not manual, 0
                            // is shown.
                            sitd.defval = Convert.ToInt32((pvideoOptions as BDSeriesVideoOptions).Exposure.Substring(7));
                        }
                        else
                        {
                            sitd.defval = 0;
                        }
                        sitd.minval = 0;
                        sitd.maxval = 255;
                        sitd.name = "ManualExposure";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Ручная выдержка";
                        sitd.enPath = "Video.Manual exposure";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);
                    }
                    if (CamModel == BD75_5)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // A bare "shutterpriority" is fifteen characters, so Substring(16) throws
                        // on it. The value needs a separator and digits after the mode name.
                        if ((pvideoOptions as BDSeriesVideoOptions).Exposure.Contains("shutterpriority"))
                        {
                            // Sixteen characters are skipped: "shutterpriority" plus one
                            // separator. The rest is the priority step in 6 to 21. If the mode is
                            // not shutter priority, the step defaults to 6, the lowest allowed.
                            sitd.defval = Convert.ToInt32((pvideoOptions as BDSeriesVideoOptions).Exposure.Substring(16));
                        }
                        else
                        {
                            sitd.defval =6;
                        }
                        // With a minimum of 6, the fallback default of 6 set above always lies
                        // inside the allowed range.
                        sitd.minval = 6;
                        sitd.maxval = 21;
                        sitd.name = "ShutterPriority";;
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Приоритет затвора";
                        sitd.enPath = "Video.Shutter priority";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd); 
                    }

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // Name and paths are set once before the model branches. Each branch then
                    // supplies the values, optional display names and the selection.
                    sitd.name = "FixedShutter";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.Фиксированный затвор";
                    sitd.enPath = "Video.Fixed shutter";
                    // On BD3070, fixed-shutter values are ascending integers from 1 to 15000. They
                    // are compared as numbers to find the entry for the current setting.
                    if (CamModel==BD3070)
                    {
                        // The twenty BD3070 steps run from 1 to 15000 in ascending order, which
                        // the nearest-match search below depends on.
                        sitd.values = new string[20];
                        sitd.values[0] = "1";
                        sitd.values[1] = "3";
                        sitd.values[2] = "5";
                        sitd.values[3] = "10";
                        sitd.values[4] = "14";
                        sitd.values[5] = "20";
                        sitd.values[6] = "28";
                        sitd.values[7] = "40";
                        sitd.values[8] = "56";
                        sitd.values[9] = "83";
                        sitd.values[10] = "100";
                        sitd.values[11] = "111";
                        sitd.values[12] = "167";
                        sitd.values[13] = "333";
                        sitd.values[14] = "667";
                        sitd.values[15] = "1250";
                        sitd.values[16] = "2500";
                        sitd.values[17] = "5000";
                        sitd.values[18] = "10000";
                        sitd.values[19] = "15000";

                        if ((pvideoOptions as BDSeriesVideoOptions).Exposure.Contains("fixedshutter"))
                        {
                            // Thirteen characters are skipped: "fixedshutter" plus one separator.
                            // The remainder must be an integer, or Convert throws and the whole
                            // template fails.
                            int val = Convert.ToInt32((pvideoOptions as BDSeriesVideoOptions).Exposure.Substring(13));
                            // The loop looks for the nearest entry. An exact text match stops at
                            // once; otherwise each adjacent pair brackets the value, the closer
                            // entry is kept, and the search ends at the first pair whose upper
                            // entry reaches the value.
                            for (int i = 0; i < 20; i++)
                            {
                                if (val.ToString() == sitd.values[i])
                                {
                                    sitd.selvalIndex = i;
                                    break;
                                }
                                else if (i != 19)
                                {
                                    // Both neighbours are parsed from the list text, which works
                                    // here because every BD3070 entry is made of digits only.
                                    int firstVal = Convert.ToInt32(sitd.values[i]);
                                    int secondVal = Convert.ToInt32(sitd.values[i + 1]);

                                    // Ties go to the higher entry. For example, a value of 12 lies
                                    // between 10 and 14; 14 - 12 = 2 is not greater than 12 - 10 =
                                    // 2, so index 4 ("14") is chosen. A value of 90 gives 10 > 7
                                    // and keeps index 9 ("83").
                                    if (secondVal - val > val - firstVal)
                                        sitd.selvalIndex = i;
                                    else
                                        sitd.selvalIndex = i + 1;
                                    // The search stops at the first pair whose upper entry is at
                                    // least the value. A value above 15000 never stops early: the
                                    // last pair sets index 19 and the final pass does nothing. A
                                    // value below 1 stops at the first pair with index 0.
                                    if (val <= secondVal)
                                        break;

                                }



                            }
                        }
                        else
                        {
                            // When the exposure mode is not fixed shutter, the last entry (15000)
                            // is preselected.
                            sitd.selvalIndex = 19;
                        }
                    }
                    else if ( CamModel == BD75_5)
                    {
                        // On BD75_5, steps 0 to 21 are stored as strings. The value parsed from
                        // the exposure string is matched as text.
                        sitd.values = new string[22];
                        for (int i = 0; i < sitd.values.Length; i++)
                        {
                            sitd.values[i] = i.ToString();
                        }
                        if ((pvideoOptions as BDSeriesVideoOptions).Exposure.Contains("fixedshutter"))
                        {
                            // The remainder is compared as text, so it must match without leading
                            // zeros or spaces. For example, "5" selects index 5, but "05" selects
                            // nothing and leaves the new item's starting selection.
                            string val = (pvideoOptions as BDSeriesVideoOptions).Exposure.Substring(13);
                            for (int i = 0; i < sitd.values.Length; i++)
                                if (sitd.values[i] == val)
                                    sitd.selvalIndex = i;
                        }
                        else
                        {
                            // When the exposure is not fixed shutter, step 21 (the last one) is
                            // preselected.
                            sitd.selvalIndex = 21;
                        }
                    }
                    else if (CamModel.Contains(BD3370) || CamModel.Contains(BD3570) ||
                        CamModel.Contains(BD4570) || CamModel.Contains(BD2570) || CamModel == BD2570DVZ || CamModel == BD2570RVZ ||
                        CamModel == BD3570RC)
                    {
                        // This branch and the BD2070 branch list the device numbers in descending
                        // order, unlike the ascending lists used by BD3070 and by the final
                        // branch.
                        if ((pvideoOptions as BDSeriesVideoOptions).TVSystem == VideoSource.TVSystem.PAL)
                        {
                            // The stored values and the shown fractions are parallel arrays of 18
                            // entries each. Index n in one describes index n in the other.
                            sitd.SetValues(new string[18] { "5000", "2500", "1250", "667", "333", "167", "111", "100", "83", "56", "40", "28", "20", "14", "10", "5", "3", "1" });
                            sitd.SetValueNames(new string[18] { "1/3", "1/5", "1/10", "1/14", "1/20", "1/28", "1/40", "1/56", "1/83", "1/100", "1/111", "1/167", "1/333", "1/667", "1/1250", "1/2500", "1/5000", "1/10000" });


                        }
                        else
                        {
                            // The NTSC table also has 18 entries, but its numbers and fractions
                            // differ from PAL from the second entry on. A stored value such as
                            // "3333" exists only under NTSC.
                            sitd.SetValues(new string[18] { "5000", "3333", "1666", "833", "400", "200", "133", "100", "83", "66", "46", "33", "23", "16", "8", "4", "2", "1" });
                            sitd.SetValueNames(new string[18] { "1/1.5", "1/3", "1/6", "1/12", "1/25", "1/50", "1/75", "1/100", "1/120", "1/150", "1/215", "1/300", "1/425", "1/600", "1/1250", "1/2500", "1/3500", "1/10000" });

                        }
                       
                        if ((pvideoOptions as BDSeriesVideoOptions).Exposure.Contains("fixedshutter"))
                        {
                            // Twelve characters are skipped here, so the remainder starts right
                            // after "fixedshutter". It must equal one of the stored values exactly
                            // to be selected.
                            var shouldBeSelectedVal = (pvideoOptions as BDSeriesVideoOptions).Exposure.Substring(12);
                            for (int i = 0; i < sitd.values.Length; i++)
                                if (sitd.values[i] == shouldBeSelectedVal)
                                    sitd.selvalIndex = i;
                        }
                        else
                        {
                            // When the exposure is not fixed shutter, index 9 is preselected. That
                            // is "56" (shown "1/100") under PAL, and "66" (shown "1/150")
                            // otherwise.
                            sitd.selvalIndex = 9;
                        }
                    }
                    else if (CamModel.Contains(BD2070))
                    {

                        if ((pvideoOptions as BDSeriesVideoOptions).TVSystem == VideoSource.TVSystem.PAL)
                        {
                            // BD2070 lists 19 entries: the 18-entry scale used by the other models
                            // plus a leading "10000" shown as "1/1".
                            sitd.SetValues(new string[19] { "10000", "5000", "2500", "1250", "667", "333", "167", "111", "100", "83", "56", "40", "28", "20", "14", "10", "5", "3", "1" });
                            sitd.SetValueNames(new string[19] { "1/1", "1/3", "1/5", "1/10", "1/14", "1/20", "1/28", "1/40", "1/56", "1/83", "1/100", "1/111", "1/167", "1/333", "1/667", "1/1250", "1/2500", "1/5000", "1/10000" });
                        }
                        else
                        {
                            // Under NTSC the BD2070 values are the 18 NTSC numbers with "10000" in
                            // front, but the second name is "1/2", where the other models show
                            // "1/1.5" for "5000".
                            sitd.SetValues(new string[19] { "10000", "5000", "3333", "1666", "833", "400", "200", "133", "100", "83", "66", "46", "33", "23", "16", "8", "4", "2", "1" });
                            sitd.SetValueNames(new string[19] { "1/1", "1/2", "1/3", "1/6", "1/12", "1/25", "1/50", "1/75", "1/100", "1/120", "1/150", "1/215", "1/300", "1/425", "1/600", "1/1250", "1/2500", "1/3500", "1/10000" });

                        }
                        if ((pvideoOptions as BDSeriesVideoOptions).Exposure.Contains("fixedshutter"))
                        {
                            var shouldBeSelectedVal = (pvideoOptions as BDSeriesVideoOptions).Exposure.Substring(12);
                            for (int i = 0; i < sitd.values.Length; i++)
                                if (sitd.values[i] == shouldBeSelectedVal)
                                    sitd.selvalIndex = i;
                        }
                        else
                        {
                            // When the exposure is not fixed shutter, index 9 is preselected,
                            // which is "83" in both tables.
                            sitd.selvalIndex = 9;
                        }
                    }
                    else
                    {
                        // Models not named above get plain ascending values with no separate
                        // display names.
                        if ((pvideoOptions as BDSeriesVideoOptions).TVSystem == VideoSource.TVSystem.PAL)
                        {
                            // The PAL list holds the same steps as the BD3070 list, without the
                            // final 15000, in the same ascending order.
                            sitd.values = new string[19];
                            sitd.values[0] = "1";
                            sitd.values[1] = "3";
                            sitd.values[2] = "5";
                            sitd.values[3] = "10";
                            sitd.values[4] = "14";
                            sitd.values[5] = "20";
                            sitd.values[6] = "28";
                            sitd.values[7] = "40";
                            sitd.values[8] = "56";
                            sitd.values[9] = "83";
                            sitd.values[10] = "100";
                            sitd.values[11] = "111";
                            sitd.values[12] = "167";
                            sitd.values[13] = "333";
                            sitd.values[14] = "667";
                            sitd.values[15] = "1250";
                            sitd.values[16] = "2500";
                            sitd.values[17] = "5000";
                            sitd.values[18] = "10000";
                        }
                        else
                        {
                            // The NTSC list holds the NTSC numbers from the tables above plus
                            // 10000, in ascending order and with no display names.
                            sitd.values = new string[19];
                            sitd.values[0] = "1";
                            sitd.values[1] = "2";
                            sitd.values[2] = "4";
                            sitd.values[3] = "8";
                            sitd.values[4] = "16";
                            sitd.values[5] = "23";
                            sitd.values[6] = "33";
                            sitd.values[7] = "46";
                            sitd.values[8] = "66";
                            sitd.values[9] = "83";
                            sitd.values[10] = "100";
                            sitd.values[11] = "133";
                            sitd.values[12] = "200";
                            sitd.values[13] = "400";
                            sitd.values[14] = "833";
                            sitd.values[15] = "1666";
                            sitd.values[16] = "3333";
                            sitd.values[17] = "5000";
                            sitd.values[18] = "10000";
                        }
                        if ((pvideoOptions as BDSeriesVideoOptions).Exposure.Contains("fixedshutter"))
                        {
                            var shouldBeSelectedVal = (pvideoOptions as BDSeriesVideoOptions).Exposure.Substring(12);
                            for (int i = 0; i < sitd.values.Length; i++)
                                if (sitd.values[i] == shouldBeSelectedVal)
                                    sitd.selvalIndex = i;
                        }
                        else
                        {
                            // When the exposure is not fixed shutter, the last entry ("10000") is
                            // preselected.
                            sitd.selvalIndex = 18;
                        }
                    }
                    // Every exposure branch ends here, so the single item gets its list type and
                    // is added once, whatever the model.
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    if (CamModel==BD3070)
                    {
                        // The three BD3070 levels are matched as exact text. The loop has no
                        // break, but the entries differ, so at most one matches.
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.values = new string[3];
                        sitd.values[0] = "off";
                        sitd.values[1] = "low";
                        sitd.values[2] = "high";
                        sitd.SetLocalizedValueNames(new string[3] { "No", "Weak", "Strong" });
                        for (int i = 0; i < 3; i++)
                        {
                            if (sitd.values[i] == (pvideoOptions as BDSeriesVideoOptions).NoiseReduction)
                            {
                                sitd.selvalIndex = i;
                            }
                        }
                        sitd.name = "NoiseReduction";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Шумоподавление";
                        sitd.enPath = "Video.Noise reduction";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                    }
                    else if (CamModel == BD3370 || CamModel == BD4370 ||
                        CamModel == BD3570 || CamModel == BD4570 || CamModel == BD2570 || CamModel == BD2570DVZ || CamModel == BD2570RVZ ||
                        CamModel==BD3570RC)
                    {

                        // This branch compares model names for equality. A longer name that merely
                        // contains one of these names gets no noise reduction item, unlike the
                        // Contains tests used for these families elsewhere.
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.values = new string[8];
                        sitd.values[0] = "off";
                        sitd.values[1] = "low";
                        sitd.values[2] = "middle";
                        sitd.values[3] = "high";
                        sitd.values[4] = "spq";
                        sitd.values[5] = "spq,3dnrlow";
                        sitd.values[6] = "spq,3dnrmiddle";
                        sitd.values[7] = "spq,3dnrhigh";
                        sitd.SetLocalizedValueNames(new string[8] { "No", "Weak", "Middle", "Strong", "SPQ", "SPQLow", "SPQMiddle", "SPQHigh" });
                        // On the eight-level models the first exact match ends the search.
                        // Combined values such as "spq,3dnrlow" must match in full.
                        for (int i = 0; i < 8; i++)
                        {
                            if (sitd.values[i] == (pvideoOptions as BDSeriesVideoOptions).NoiseReduction)
                            {
                                sitd.selvalIndex = i;
                                break;
                            }
                        }
                        sitd.name = "NoiseReduction";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Шумоподавление";
                        sitd.enPath = "Video.Noise reduction";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                    }
                    else if (CamModel == BD75_5)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // The device reports 3D noise reduction as text. Only "on" ticks the box.
                        if ((pvideoOptions as BDSeriesVideoOptions).ThreeDNR == "on")
                            sitd.Check = true;
                        else
                            sitd.Check = false;
                        sitd.name = "3DNR";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.3D шумоподавление";
                        sitd.enPath = "Video.3D noise reduction";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);
                    }
                    // Backlight compensation is offered on every model except the BD2070 family.
                    if (!CamModel.Contains(BD2070))
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // BLC is a plain boolean from the device and goes straight into Check.
                        sitd.Check = (pvideoOptions as BDSeriesVideoOptions).BLC;
                        sitd.name = "BLC";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Компенсация встречной засветки";
                        sitd.enPath = "Video.Backlight compensation";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);
                    }

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // BD2070 has six IR modes, including the light-sensor and light on/off
                    // settings. The shown keys "On" and "Off" pair with the stored "manualon" and
                    // "manualoff".
                    if (CamModel.Contains(BD2070))
                    {
                        sitd.values = new string[6];
                        sitd.values[0] = "auto";
                        sitd.values[1] = "manualon";
                        sitd.values[2] = "manualoff";
                        sitd.values[3] = "lightsensor";
                        sitd.values[4] = "lighton";
                        sitd.values[5] = "lightoff";
                        sitd.SetLocalizedValueNames(new string[6] { "Auto", "On", "Off", "Lightsensor", "Lighton", "Lightoff" });
                        for (int i = 0; i < sitd.values.Length; i++)
                        {
                            // Exact equality is used. The loop has no break, but the six entries
                            // differ, so only one can set the index.
                            if (sitd.values[i] == (pvideoOptions as BDSeriesVideoOptions).FunctionIR)
                            {
                                sitd.selvalIndex = i;
                            }
                        }

                    }
                    else if (CamModel.Contains(BD3570) || CamModel.Contains(BD4570) ||
                        CamModel.Contains(BD2570) || CamModel == BD2570DVZ || CamModel == BD2570RVZ || CamModel == BD3570RC)
                    {
                        sitd.values = new string[4];
                        sitd.values[0] = "auto";
                        sitd.values[1] = "on";
                        sitd.values[2] = "off";
                        sitd.values[3] = "smart";
                        sitd.SetLocalizedValueNames(new string[4] { "Auto", "On", "Off", "Smart" });
                        // On these models, all four IR modes are compared, including "smart".
                        for (int i = 0; i < sitd.values.Length; i++)
                        {
                            if (sitd.values[i] == (pvideoOptions as BDSeriesVideoOptions).FunctionIR)
                            {
                                sitd.selvalIndex = i;
                            }
                        }

                    }
                    else
                    {
                        // All other models get the three-mode list. A device reporting "smart" or
                        // a light mode on such a model selects nothing.
                        sitd.values = new string[3];
                        sitd.values[0] = "auto";
                        sitd.values[1] = "manualon";
                        sitd.values[2] = "manualoff";
                        sitd.SetLocalizedValueNames(new string[3] { "Auto", "On", "Off" });
                        for (int i = 0; i < 3; i++)
                        {
                            if (sitd.values[i] == (pvideoOptions as BDSeriesVideoOptions).FunctionIR)
                            {
                                sitd.selvalIndex = i;
                            }
                        }
                    }
                    // The IR item keeps one name and path whichever list was built, so the key
                    // stays "IR" while the stored value strings depend on the model.
                    sitd.name = "IR";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.ИК";
                    sitd.enPath = "Video.IR";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    if (CamModel == BD75_5)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.values = new string[3];
                        // Unlike most lists here, the stored values are descriptive phrases with
                        // spaces, and the selection below comes from a number, not from text
                        // matching.
                        sitd.values[0] = "3D Deinterlacing";
                        sitd.values[1] = "Intra-Field Deinterlacing";
                        sitd.values[2] = "Inter-Field Deinterlacing";
                        sitd.SetLocalizedValueNames(new string[3] { "D3Deinterlace", "IntraDeinterlace", "InterDeinterlace" });
                        // The deinterlace value is used directly as the index into the three
                        // modes.
                        sitd.selvalIndex = (pvideoOptions as BDSeriesVideoOptions).Deinterlace;
                        sitd.name = "Deinterlace";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Деинтерлейсинг";
                        sitd.enPath = "Video.Deinterlacing";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // Freeze, 2DNR, Inversion and AutoCalibration are plain booleans from the
                        // device, added as check boxes on BD75_5 only.
                        sitd.Check = (pvideoOptions as BDSeriesVideoOptions).Freeze;
                        sitd.name = "Freeze";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Заморозка";
                        sitd.enPath = "Video.Freeze";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.Check = (pvideoOptions as BDSeriesVideoOptions).TwoDNR;
                        sitd.name = "2DNR";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.2D шумоподавление";
                        sitd.enPath = "Video.2D noise reduction";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.Check = (pvideoOptions as BDSeriesVideoOptions).Inverse;
                        sitd.name = "Inversion";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Инверсия";
                        sitd.enPath = "Video.Inversion";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.Check = (pvideoOptions as BDSeriesVideoOptions).AutoCalibration;
                        sitd.name = "AutoCalibration";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Автокалибровка";
                        sitd.enPath = "Video.AutoCalibration";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.values = new string[3];
                        sitd.values[0] = "off";
                        sitd.values[1] = "ME";
                        sitd.values[2] = "image";
                        sitd.SetLocalizedValueNames(new string[3] { "Off", "ME", "Image" });
                        // An unmatched flip value leaves the default selection.
                        for (int i = 0; i < 3; i++)
                        {
                            // Flip is matched as exact text, so "me" in lower case would not
                            // select "ME".
                            if (sitd.values[i] == (pvideoOptions as BDSeriesVideoOptions).Flip)
                            {
                                sitd.selvalIndex = i;
                            }
                        }
                        sitd.name = "Flip";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Переворот";
                        sitd.enPath = "Video.Flip";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                    }
                    if (CamModel!=BD3070)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // Red and blue gains are added for every model except BD3070, which
                        // instead gets the WhiteBalanceManual level.
                        sitd.defval = (pvideoOptions as BDSeriesVideoOptions).WBRedGain;
                        sitd.name = "WBRedGain";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Усиление красного";
                        sitd.enPath = "Video.Red gain";
                        // NSX models, BD75_5 and BD3170 take colour gains from 0 to 255. The
                        // remaining non-BD3070 models take 0 to 127.
                        if ((IsNSX || CamModel == BD75_5 || CamModel == BD3170))
                        {
                            sitd.minval = 0;
                            sitd.maxval = 255;
                        }
                        else
                        {
                            sitd.minval = 0;
                            sitd.maxval = 127;
                        }
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // The blue gain uses the same model rule and the same ranges as the red
                        // gain.
                        sitd.defval = (pvideoOptions as BDSeriesVideoOptions).WBBlueGain;
                        sitd.name = "WBBlueGain";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Усиление синего";
                        sitd.enPath = "Video.Blue gain";
                        if ((IsNSX || CamModel == BD75_5 ||CamModel == BD3170))
                        {
                            sitd.minval = 0;
                            sitd.maxval = 255;
                        }
                        else
                        {
                            sitd.minval = 0;
                            sitd.maxval = 127;
                        }
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);
                    }

                    if (CamModel != BD4070 && CamModel != BD4070D)
                    {
                        // BD4070 and BD4070D, compared by exact name, get no digital zoom item at
                        // all.
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // The digital zoom value is an index, not a zoom factor. On the numeric
                        // lists, index 0 is "1" and index 15 is "16".
                        sitd.selvalIndex = (pvideoOptions as BDSeriesVideoOptions).DigiZoom;
                        sitd.name = "DigitalZoom";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Цифровой зум";
                        sitd.enPath = "Video.Digital zoom";
                        // BD75_5 treats digital zoom as off/on, so the index is 0 or 1.
                        if (CamModel == BD75_5)
                        {
                            sitd.values = new string[2];
                            sitd.values[0] = "off";
                            sitd.values[1] = "on";
                            sitd.SetLocalizedValueNames(new string[2] { "Off", "On" });
                        }
                        else if (CamModel ==BD3070)
                        {
                            // BD3070 has sixteen steps, the longest list. The same DigiZoom index
                            // on a shorter list names a different step or falls outside it.
                            sitd.values = new string[16];
                            for (int i = 0; i < 16; i++)
                            {
                                sitd.values[i] = (i + 1).ToString();
                            }
                        }
                        else if (CamModel == BD3370 || CamModel == BD3570 || CamModel == BD4570 || CamModel == BD2570 || CamModel==BD2570DVZ || CamModel==BD2570RVZ || CamModel==BD3570RC)
                        {
                            // These families, matched by exact name, have eight steps from "1" to
                            // "8".
                            sitd.values = new string[8];
                            for (int i = 0; i < 8; i++)
                            {
                                sitd.values[i] = (i + 1).ToString();
                            }

                        }
                        else
                        {
                            // Any other model gets twelve steps from "1" to "12".
                            sitd.values = new string[12];
                            for (int i = 0; i < 12; i++)
                            {
                                sitd.values[i] = (i + 1).ToString();
                            }
                        }
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                    }
                    if (CamModel==BD3070)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // Mpeg4Compression is used directly as an index into the six entries "0"
                        // to "5".
                        sitd.selvalIndex = (pvideoOptions as BDSeriesVideoOptions).Mpeg4Compression;
                        sitd.name = "Compression_MPEG4";
                        sitd.group = "Video.";
                        sitd.ruPath = "Видео.Компрессия MPEG4";
                        sitd.enPath = "Video.MPEG4 compression";
                        sitd.values = new string[6];
                        for (int i = 0; i < 6; i++)
                        {
                            sitd.values[i] = i.ToString();
                        }
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                    }

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The H264 compression value is used as an index. The list holds "0" to n-1:
                    // six entries on BD3070, three on BD75_5 and five elsewhere.
                    sitd.selvalIndex = (pvideoOptions as BDSeriesVideoOptions).H264Compression;
                    sitd.name = "Compression_H264";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.Компрессия H264";
                    sitd.enPath = "Video.H264 compression";
                    if (CamModel==BD3070)
                    {
                        sitd.values = new string[6];
                    }
                    else if (CamModel == BD75_5)
                    {
                        sitd.values = new string[3];
                    }
                    else if (CamModel == BD4070 || CamModel == BD4070D)
                    {
                        // BD4070 and BD4070D get five levels, the same count as the final branch.
                        sitd.values = new string[5];
                    }
                    else
                    {
                        sitd.values = new string[5];
                    }
                    // Each entry's text equals its index, so a compression of 4 selects "4".
                    for (int i = 0; i < sitd.values.Length; i++)
                    {
                        sitd.values[i] = i.ToString();
                    }
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The MJPEG quality factor is limited to 1 to 70.
                    sitd.defval = (pvideoOptions as BDSeriesVideoOptions).MjpegQFactor;
                    sitd.name = "MjpegQfactor";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.Фактор качества MJPEG";
                    sitd.enPath = "Video.MJPEG quality factor";
                    sitd.minval = 1;
                    sitd.maxval = 70;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defval = (pvideoOptions as BDSeriesVideoOptions).Contrast;
                    // The name carries the "Video." prefix, which keeps it distinct from the image
                    // "Contrast" item.
                    sitd.name = "Video.Contrast";
                    sitd.group = "Video.";
                    sitd.ruPath = "Видео.Видеоконтраст";
                    sitd.enPath = "Video.Videocontrast";
                    sitd.minval = 0;
                    sitd.maxval = 255;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    // An empty WDR string means the camera has no WDR function, so the item is
                    // left out. Any other value than "on" shows the box unticked.
                    if ((pvideoOptions as BDSeriesVideoOptions).FunctionWDR != "")
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.Check = ((pvideoOptions as BDSeriesVideoOptions).FunctionWDR == "on");
                        sitd.name = "WDR";
                        sitd.group = "Video.";
                        sitd.ruPath = "WDR";
                        sitd.enPath = "WDR";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);
                    }

                   
                }

                //-----------IMAGE-----------
                if (pimageOptions != null)
                {
                    // Each image item is added only if the device reports that it supports it, so
                    // the set of image items varies by camera.
                    if ((pimageOptions as BDSeriesImageOptions).IsBrightnessSupported)
                    {
                        // The image block is read through an as-cast to BDSeriesImageOptions on
                        // each access, like the video block. A supported flag of false leaves that
                        // item out of the list entirely.
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = (pimageOptions as BDSeriesImageOptions).Brightness;
                        sitd.name = "Brightness";
                        sitd.group = "Image.";
                        sitd.ruPath = "Изображение.Яркость";
                        sitd.enPath = "Image.Brightness";
                        // NSX models cap brightness at 175, and BD3070 at 63. All others use 0 to
                        // 255.
                        if (IsNSX)
                        {
                            sitd.minval = 0;
                            sitd.maxval = 175;
                        }
                        else if (CamModel == BD3070)
                        {
                            sitd.minval = 0;
                            sitd.maxval = 63;
                        }
                        else
                        {
                            sitd.minval = 0;
                            sitd.maxval = 255;
                        }
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);
                    }

                    if ((pimageOptions as BDSeriesImageOptions).IsContrastSupported)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // NSX models allow contrast up to 250 and every other model up to 255;
                        // unlike brightness, there is no separate BD3070 range here.
                        sitd.defval = (pimageOptions as BDSeriesImageOptions).Contrast;
                        sitd.name = "Contrast";
                        sitd.group = "Image.";
                        sitd.ruPath = "Изображение.Контраст";
                        sitd.enPath = "Image.Contrast";
                        if (IsNSX)
                        {
                            sitd.minval = 0;
                            sitd.maxval = 250;
                        }
                        else
                        {
                            sitd.minval = 0;
                            sitd.maxval = 255;
                        }
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);
                    }

                    if ((pimageOptions as BDSeriesImageOptions).IsHueSupported)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // Hue follows the same pattern: 0 to 120 on NSX models, otherwise 0 to
                        // 255.
                        sitd.defval = (pimageOptions as BDSeriesImageOptions).Hue;
                        sitd.name = "Hue";
                        sitd.group = "Image.";
                        sitd.ruPath = "Изображение.Тон";
                        sitd.enPath = "Image.Hue";
                        if (IsNSX)
                        {
                            sitd.minval = 0;
                            sitd.maxval = 120;
                        }
                        else
                        {
                            sitd.minval = 0;
                            sitd.maxval = 255;
                        }
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);
                    }

                    if ((pimageOptions as BDSeriesImageOptions).IsSharpnessSupported)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = (pimageOptions as BDSeriesImageOptions).Sharpness;
                        sitd.name = "Sharpness";
                        sitd.group = "Image.";
                        sitd.ruPath = "Изображение.Резкость";
                        sitd.enPath = "Image.Sharpness";
                        // Sharpness ranges differ by model: 0 to 250 on NSX, 0 to 255 on BD3070
                        // and BD3370, 1 to 15 on BD75_5, and 0 to 15 otherwise.
                        if (IsNSX)
                        {
                            sitd.minval = 0;
                            sitd.maxval = 250;
                        }
                        else if (CamModel == BD3070 || CamModel == BD3370)
                        {
                            sitd.minval = 0;
                            sitd.maxval = 255;
                        }
                        else if (CamModel == BD75_5)
                        {
                            sitd.minval = 1;
                            sitd.maxval = 15;
                        }
                        else
                        {
                            sitd.minval = 0;
                            sitd.maxval = 15;
                        }
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);
                    }

                    if ((pimageOptions as BDSeriesImageOptions).IsColorLevelSupported)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // The device value ColorLevel is listed under the name "Saturation". NSX
                        // models allow 0 to 250, others 0 to 255.
                        sitd.defval = (pimageOptions as BDSeriesImageOptions).ColorLevel;
                        sitd.name = "Saturation";
                        sitd.group = "Image.";
                        sitd.ruPath = "Изображение.Насыщенность";
                        sitd.enPath = "Image.Saturation";
                        if (IsNSX)
                        {
                            sitd.minval = 0;
                            sitd.maxval = 250;
                        }
                        else
                        {
                            sitd.minval = 0;
                            sitd.maxval = 255;
                        }
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);
                    }

                    if ((pimageOptions as BDSeriesImageOptions).IsExpcompSupported)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = (pimageOptions as BDSeriesImageOptions).Expcomp;
                        sitd.name = "Expcomp";
                        sitd.group = "Image.";
                        sitd.ruPath = "Изображение.Экспокоррекция";
                        sitd.enPath = "Image.Expcomp";
                        // Exposure compensation is limited to 1 to 15 on every model that supports
                        // it.
                        sitd.minval = 1;
                        sitd.maxval = 15;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);
                    }
                }

                //-----------FTP-----------
                if (pftpOptions != null)
                {
                    // The FTP items have no model-specific ranges. Only the alarm sources differ:
                    // BD75_5 swaps the detector items for inputs 2 to 4.
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.Check = pftpOptions.FTPPassive;
                    sitd.name = "PassiveFTP";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Пассивный режим основного сервера";
                    sitd.enPath = "FTP.Primary server passive mode";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // InputAlarm is the upload switch for alarm input 1, added for every model.
                    sitd.Check = pftpOptions.InputAlarm;
                    sitd.name = "FTPInput";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Загрузка записи по 1му входу";
                    sitd.enPath = "FTP.1st input alarm record upload";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                    lSettings.Add(sitd);

                    // BD75_5 has no motion-alarm upload. It exposes alarm inputs 2 to 4 instead,
                    // so the item names differ between the two branches.
                    if (CamModel != BD75_5)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.Check = pftpOptions.MotionAlarm;
                        sitd.name = "FTPMotion";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Загрузка записи по детектору";
                        sitd.enPath = "FTP.Detection alarm record upload";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);
                    }
                    else
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.Check = pftpOptions.InputAlarm2;
                        sitd.name = "FTPInput2";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Загрузка записи по 2му входу";
                        sitd.enPath = "FTP.2nd input alarm record upload";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.Check = pftpOptions.InputAlarm3;
                        sitd.name = "FTPInput3";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Загрузка записи по 3му входу";
                        sitd.enPath = "FTP.3rd input alarm record upload";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.Check = pftpOptions.InputAlarm4;
                        sitd.name = "FTPInput4";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Загрузка записи по 4му входу";
                        sitd.enPath = "FTP.4th input alarm record upload";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);
                    }
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // FTP text fields are limited to 32 characters, shorter than the 100 used in
                    // the Connection section.
                    sitd.defstrval = pftpOptions.FTPAddress;
                    sitd.maxlen = 32;
                    sitd.name = "FTPUrl";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Адрес основного сервера";
                    sitd.enPath = "FTP.Secondary server path";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pftpOptions.FTPPath;
                    sitd.maxlen = 32;
                    sitd.name = "FTPPath";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Каталог на основного сервере";
                    sitd.enPath = "FTP.Primary server path";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pftpOptions.FTPLogin;
                    sitd.maxlen = 32;
                    sitd.name = "FTPUser";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Имя пользователя основного сервера";
                    sitd.enPath = "FTP.Primary server login";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pftpOptions.FTPPassword;
                    sitd.maxlen = 32;
                    sitd.name = "FTPPwd";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Пароль основного сервера";
                    sitd.enPath = "FTP.Primary server password";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // FTP ports accept 0 to 65535, so 0 is allowed here, unlike the HTTP and SMTP
                    // ports, which start at 1.
                    sitd.defval = pftpOptions.FTPPort;
                    sitd.minval = 0;
                    sitd.maxval = 65535;
                    sitd.name = "FTPPort";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Порт основного сервера";
                    sitd.enPath = "FTP.Primary server port";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);
                    //second server
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The secondary server repeats the primary server's items with a "2" suffix on
                    // the item names and device fields.
                    sitd.defstrval = pftpOptions.FTPAddress2;
                    sitd.maxlen = 32;
                    sitd.name = "FTPUrl2";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Адрес вспомогательного сервера";
                    sitd.enPath = "FTP.Secondary server path";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pftpOptions.FTPPath2;
                    sitd.maxlen = 32;
                    sitd.name = "FTPPath2";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Каталог на вспомогательном сервере";
                    sitd.enPath = "FTP.Secondary server path";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pftpOptions.FTPLogin2;
                    sitd.maxlen = 32;
                    sitd.name = "FTPUser2";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Имя пользователя вспомогательного сервера";
                    sitd.enPath = "FTP.Secondary server login";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pftpOptions.FTPPassword2;
                    sitd.maxlen = 32;
                    sitd.name = "FTPPwd2";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Пароль вспомогательного сервера";
                    sitd.enPath = "FTP.Secondary server password";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defval = pftpOptions.FTPPort2;
                    sitd.minval = 0;
                    sitd.maxval = 65535;
                    sitd.name = "FTPPort2";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Порт вспомогательного сервера";
                    sitd.enPath = "FTP.Secondary server port";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.Check = pftpOptions.FTPPassive2;
                    sitd.name = "PassiveFTP2";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Пассивный режим вспомогательного сервера";
                    sitd.enPath = "FTP.Secondary server passive mode";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                    lSettings.Add(sitd);

                    // No selection is taken from the device for this list, so it shows its default
                    // index.
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.values = new string[2];
                    sitd.values[0] = "Primary server";
                    sitd.values[1] = "Secondary server";
                    sitd.SetLocalizedValueNames(new string[2] { "Primary", "Secondary" });
                    sitd.name = "InputServer";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Сервер для загрузки записей по 1му входу";
                    sitd.enPath = "FTP.1st input alarm record upload server";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);
                    if (CamModel != BD75_5)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.values = new string[2];
                        sitd.values[0] = "Primary server";
                        sitd.values[1] = "Secondary server";
                        sitd.SetLocalizedValueNames(new string[2] { "Primary", "Secondary" });
                        // MotionServer is stored as a zero-based index: 0 is the primary server
                        // and 1 the secondary.
                        sitd.selvalIndex = pftpOptions.MotionServer;
                        sitd.name = "MotionServer";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Сервер для загрузки записей по детектору";
                        sitd.enPath = "FTP.Detection alarm record upload server";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                    }
                    else
                    {

                        // On BD75_5, InputServer2 and InputServer3 take no selection from the
                        // device and keep the new item's starting index, while InputServer4 below
                        // reads its device value.
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.values = new string[2];
                        sitd.values[0] = "Primary server";
                        sitd.values[1] = "Secondary server";
                        sitd.SetLocalizedValueNames(new string[2] { "Primary", "Secondary" });
                        sitd.name = "InputServer2";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Сервер для загрузки записей по 2му входу";
                        sitd.enPath = "FTP.2nd input alarm record upload server";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.values = new string[2];
                        sitd.values[0] = "Primary server";
                        sitd.values[1] = "Secondary server";
                        sitd.SetLocalizedValueNames(new string[2] { "Primary", "Secondary" });
                        sitd.name = "InputServer3";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Сервер для загрузки записей по 3му входу";
                        sitd.enPath = "FTP.3rd input alarm record upload server";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.values = new string[2];
                        sitd.values[0] = "Primary server";
                        sitd.values[1] = "Secondary server";
                        sitd.SetLocalizedValueNames(new string[2] { "Primary", "Secondary" });
                        // InputServer4 is read as a zero-based index into the two servers.
                        sitd.selvalIndex = pftpOptions.InputServer4;
                        sitd.name = "InputServer4";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Сервер для загрузки записей по 4му входу";
                        sitd.enPath = "FTP.4th input alarm record upload server";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                    }
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The best-effort items for input 1 are added for every model. The detector
                    // block or the blocks for inputs 2 to 4 follow, by model.
                    sitd.Check = pftpOptions.InputBestEffort;
                    sitd.name = "FTPInputBestEffort";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Использовать лучшую запись по тревоге по 1му входу";
                    sitd.enPath = "FTP.1rd input recording best effort";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // Pre- and post-alarm durations are limited to 1 to 20. The effort interval is
                    // limited to 0 to 15, and the effort duration to 0 to 99999.
                    sitd.defval = pftpOptions.InputPreFrame;
                    sitd.name = "FTPInputPreFrame";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Длительность записи перед тревогой по 1му входу";
                    sitd.enPath = "FTP.1st input recording duration before alarm";
                    sitd.minval = 1;
                    sitd.maxval = 20;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The post-alarm duration uses the same 1 to 20 range as the pre-alarm
                    // duration.
                    sitd.defval = pftpOptions.InputPostFrame;
                    sitd.name = "FTPInputPostFrame";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Длительность записи после тревоги по 1му входу";
                    sitd.enPath = "FTP.1st input recording duration after alarm";
                    sitd.minval = 1;
                    sitd.maxval = 20;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The effort duration allows up to 99999, while the interval that follows is
                    // capped at 15.
                    sitd.defval = pftpOptions.InputEffortDuration;
                    sitd.name = "FTPInputEffortDuration";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Длительность попыткок записи по 1му входу";
                    sitd.enPath = "FTP.1st input snap effort duration";
                    sitd.minval = 0;
                    sitd.maxval = 99999;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defval = pftpOptions.InputEffortInterval;
                    sitd.name = "FTPInputEffortInterval";
                    sitd.group = "FTP.";
                    sitd.ruPath = "FTP.Интервал между попытками записи по 1му входу";
                    sitd.enPath = "FTP.1st input snap effort interval";
                    sitd.minval = 0;
                    sitd.maxval = 15;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    if (CamModel != BD75_5)
                    {
                        // The detector-triggered upload items repeat the four-item pattern of
                        // input 1, reading the Motion fields instead.
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.Check = pftpOptions.MotionBestEffort;
                        sitd.name = "FTPMotionBestEffort";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Использовать лучшую запись по тревоге по детектору";
                        sitd.enPath = "FTP.Detection recording best effort";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pftpOptions.MotionPreFrame;
                        sitd.name = "FTPMotionPreFrame";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Длительность записи перед тревогой по детектору";
                        sitd.enPath = "FTP.Detection recording duration before alarm";
                        sitd.minval = 1;
                        sitd.maxval = 20;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pftpOptions.MotionPostFrame;
                        sitd.name = "FTPMotionPostFrame";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Длительность записи после тревоги по детектору";
                        sitd.enPath = "FTP.Detection recording duration after alarm";
                        sitd.minval = 1;
                        sitd.maxval = 20;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pftpOptions.MotionEffortDuration;
                        sitd.name = "FTPMotionEffortDuration";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Длительность попыткок записи по детектору";
                        sitd.enPath = "FTP.Detection snap effort duration";
                        sitd.minval = 0;
                        sitd.maxval = 99999;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pftpOptions.MotionEffortInterval;
                        sitd.name = "FTPMotionEffortInterval";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Интервал между попытками записи по детектору";
                        sitd.enPath = "FTP.Detection snap effort interval";
                        sitd.minval = 0;
                        sitd.maxval = 15;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);
                    }
                    else
                    {
                        // On BD75_5 the same four-item block is repeated for inputs 2, 3 and 4, in
                        // place of the detector block.
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.Check = pftpOptions.InputBestEffort2;
                        sitd.name = "FTPInputBestEffort2";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Использовать лучшую запись по тревоге по 2му входу";
                        sitd.enPath = "FTP.2nd input recording best effort";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pftpOptions.InputPreFrame2;
                        sitd.name = "FTPInputPreFrame2";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Длительность записи перед тревогой по 2му входу";
                        sitd.enPath = "FTP.2nd input recording duration before alarm";
                        sitd.minval = 1;
                        sitd.maxval = 20;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pftpOptions.InputPostFrame2;
                        sitd.name = "FTPInputPostFrame2";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Длительность записи после тревоги по 2му входу";
                        sitd.enPath = "FTP.2nd input recording duration after alarm";
                        sitd.minval = 1;
                        sitd.maxval = 20;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pftpOptions.InputEffortDuration2;
                        sitd.name = "FTPInputEffortDuration2";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Длительность попыткок записи по 2му входу";
                        sitd.enPath = "FTP.2nd input snap effort duration";
                        sitd.minval = 0;
                        sitd.maxval = 99999;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pftpOptions.InputEffortInterval2;
                        sitd.name = "FTPInputEffortInterval2";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Интервал между попытками записи по 2му входу";
                        sitd.enPath = "FTP.2nd input snap effort interval";
                        sitd.minval = 0;
                        sitd.maxval = 15;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // Input 3 repeats the same four items with a "3" suffix on names and
                        // device fields.
                        sitd.Check = pftpOptions.InputBestEffort3;
                        sitd.name = "FTPInputBestEffort3";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Использовать лучшую запись по тревоге по 3му входу";
                        sitd.enPath = "FTP.3rd input recording best effort";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pftpOptions.InputPreFrame3;
                        sitd.name = "FTPInputPreFrame3";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Длительность записи перед тревогой по 3му входу";
                        sitd.enPath = "FTP.3rd input recording duration before alarm";
                        sitd.minval = 1;
                        sitd.maxval = 20;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pftpOptions.InputPostFrame3;
                        sitd.name = "FTPInputPostFrame3";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Длительность записи после тревоги по 3му входу";
                        sitd.enPath = "FTP.3rd input recording duration after alarm";
                        sitd.minval = 1;
                        sitd.maxval = 20;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pftpOptions.InputEffortDuration3;
                        sitd.name = "FTPInputEffortDuration3";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Длительность попыткок записи по 3му входу";
                        sitd.enPath = "FTP.3rd input snap effort duration";
                        sitd.minval = 0;
                        sitd.maxval = 99999;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pftpOptions.InputEffortInterval3;
                        sitd.name = "FTPInputEffortInterval3";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Интервал между попытками записи по 3му входу";
                        sitd.enPath = "FTP.3rd input snap effort interval";
                        sitd.minval = 0;
                        sitd.maxval = 15;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // Input 4 repeats the same four items with a "4" suffix on names and
                        // device fields.
                        sitd.Check = pftpOptions.InputBestEffort4;
                        sitd.name = "FTPInputBestEffort4";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Использовать лучшую запись по тревоге по 4му входу";
                        sitd.enPath = "FTP.4th input recording best effort";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pftpOptions.InputPreFrame4;
                        sitd.name = "FTPInputPreFrame4";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Длительность записи перед тревогой по 4му входу";
                        sitd.enPath = "FTP.4th input recording duration before alarm";
                        sitd.minval = 1;
                        sitd.maxval = 20;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pftpOptions.InputPostFrame4;
                        sitd.name = "FTPInputPostFrame4";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Длительность записи после тревоги по 4му входу";
                        sitd.enPath = "FTP.4th input recording duration after alarm";
                        sitd.minval = 1;
                        sitd.maxval = 20;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pftpOptions.InputEffortDuration4;
                        sitd.name = "FTPInputEffortDuration4";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Длительность попыткок записи по 4му входу";
                        sitd.enPath = "FTP.4th input snap effort duration";
                        sitd.minval = 0;
                        sitd.maxval = 99999;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pftpOptions.InputEffortInterval4;
                        sitd.name = "FTPInputEffortInterval4";
                        sitd.group = "FTP.";
                        sitd.ruPath = "FTP.Интервал между попытками записи по 4му входу";
                        sitd.enPath = "FTP.4th input snap effort interval";
                        sitd.minval = 0;
                        sitd.maxval = 15;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);
                    }
                }

                //-----------MAIL-----------
                if (pmailOptions != null)
                {
                    // Mail text fields are limited to 32 characters, the same as the FTP text
                    // fields.
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pmailOptions.FromMailAddress;
                    sitd.name = "Sender";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Адрес отправителя";
                    sitd.enPath = "E-Mail.Sender address";
                    sitd.maxlen = 32;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pmailOptions.ToMailAddress;
                    sitd.maxlen = 32;
                    sitd.name = "Receiver";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Адрес основного получателя";
                    sitd.enPath = "E-Mail.Primary receiver address";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pmailOptions.MailServer;
                    sitd.name = "SMTPServer";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Адрес основного сервера";
                    sitd.enPath = "E-Mail.Primary server address";
                    sitd.maxlen = 32;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // SMTP ports must be 1 to 65535.
                    sitd.defval = pmailOptions.MailPort;
                    sitd.name = "SMTPPort";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Порт основного сервера";
                    sitd.enPath = "E-Mail.Primary server port";
                    sitd.minval = 1;
                    sitd.maxval = 65535;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pmailOptions.MailLogin;
                    sitd.maxlen = 32;
                    sitd.name = "SMTPLogin";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Имя пользователя основного сервера";
                    sitd.enPath = "E-Mail.Primary server login";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pmailOptions.MailPwd;
                    sitd.name = "SMTPPwd";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Пароль основного сервера";
                    sitd.enPath = "E-Mail.Primary server password";
                    sitd.maxlen = 32;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);


                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The secondary recipient and server repeat the primary items with a "2"
                    // suffix.
                    sitd.defstrval = pmailOptions.ToMailAddress2;
                    sitd.maxlen = 32;
                    sitd.name = "Receiver2";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Адрес вспомогательного получателя";
                    sitd.enPath = "E-Mail.Secondary receiver address";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pmailOptions.MailServer2;
                    sitd.name = "SMTPServer2";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Адрес вспомогательного сервера";
                    sitd.enPath = "E-Mail.Secondary server address";
                    sitd.maxlen = 32;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defval = pmailOptions.MailPort2;
                    sitd.name = "SMTPPort2";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Порт вспомогательного сервера";
                    sitd.enPath = "E-Mail.Secondary server port";
                    sitd.minval = 1;
                    sitd.maxval = 65535;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pmailOptions.MailLogin2;
                    sitd.maxlen = 32;
                    sitd.name = "SMTPLogin2";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Имя пользователя вспомогательного сервера";
                    sitd.enPath = "E-Mail.Secondary server login";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = pmailOptions.MailPwd2;
                    sitd.name = "SMTPPwd2";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Пароль вспомогательного сервера";
                    sitd.enPath = "E-Mail.Secondary server password";
                    sitd.maxlen = 32;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);



                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // MailInput switches mail sending for alarm input 1 and is added for every
                    // model.
                    sitd.Check = pmailOptions.InputAlarm;
                    sitd.name = "MailInput";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Отправка почты по 1му входу";
                    sitd.enPath = "E-Mail.1st input alarm mail send";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                    lSettings.Add(sitd);

                    if (CamModel != BD75_5)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // Other models get a detector mail switch here; BD75_5 gets switches for
                        // inputs 2 to 4 in its place.
                        sitd.Check = pmailOptions.MotionAlarm;
                        sitd.name = "MailMotion";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Отправка почты по детектору";
                        sitd.enPath = "E-Mail.Detection alarm mail send";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);
                    }
                    else
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.Check = pmailOptions.InputAlarm2;
                        sitd.name = "MailInput2";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Отправка почты по 2му входу";
                        sitd.enPath = "E-Mail.2nd input alarm mail send";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.Check = pmailOptions.InputAlarm3;
                        sitd.name = "MailInput3";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Отправка почты по 3му входу";
                        sitd.enPath = "E-Mail.3rd input alarm mail send";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.Check = pmailOptions.InputAlarm4;
                        sitd.name = "MailInput4";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Отправка почты по 4му входу";
                        sitd.enPath = "E-Mail.4th input alarm mail send";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);
                    }


                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.values = new string[2];
                    sitd.values[0] = "Primary server";
                    sitd.values[1] = "Secondary server";
                    sitd.SetLocalizedValueNames(new string[2] { "Primary", "Secondary" });
                    // Mail server numbers are stored one-based, so one is subtracted. A value of 2
                    // selects index 1 ("Secondary server"). A value of 0 would give index -1.
                    sitd.selvalIndex = pmailOptions.FirstInputServer - 1;
                    sitd.name = "FirstInputServer";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Основной сервер для отправки почты по 1му входу";
                    sitd.enPath = "E-Mail.1st input alarm primary mail server";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.values = new string[2];
                    sitd.values[0] = "Primary server";
                    sitd.values[1] = "Secondary server";
                    sitd.SetLocalizedValueNames(new string[2] { "Primary", "Secondary" });
                    // The second server for input 1 uses the same minus-one conversion as the
                    // first. A stored 1 selects "Primary server" at index 0.
                    sitd.selvalIndex = pmailOptions.SecondInputServer - 1;
                    sitd.name = "SecondInputServer";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Вспомогательный сервер для отправки почты по 1му входу";
                    sitd.enPath = "E-Mail.1st input alarm secondary mail server";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    if (CamModel != BD75_5)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.values = new string[2];
                        sitd.values[0] = "Primary server";
                        sitd.values[1] = "Secondary server";
                        sitd.SetLocalizedValueNames(new string[2] { "Primary", "Secondary" });
                        // The detector mail servers use the same one-based conversion.
                        sitd.selvalIndex = pmailOptions.FirstMotionServer - 1;
                        sitd.name = "FirstMotionServer";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Основной сервер для отправки почты по детекции";
                        sitd.enPath = "E-Mail.Detector alarm primary mail server";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.values = new string[2];
                        sitd.values[0] = "Primary server";
                        sitd.values[1] = "Secondary server";
                        sitd.SetLocalizedValueNames(new string[2] { "Primary", "Secondary" });
                        sitd.selvalIndex = pmailOptions.SecondMotionServer - 1;
                        sitd.name = "SecondMotionServer";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Вспомогательный сервер для отправки почты по детекции";
                        sitd.enPath = "E-Mail.Detector alarm secondary mail server";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                    }
                    else
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.values = new string[2];
                        sitd.values[0] = "Primary server";
                        sitd.values[1] = "Secondary server";
                        sitd.SetLocalizedValueNames(new string[2] { "Primary", "Secondary" });
                        // Inputs 2 to 4 on BD75_5 use the same one-based conversion.
                        sitd.selvalIndex = pmailOptions.FirstInputServer2 - 1;
                        sitd.name = "FirstInputServer2";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Сервер для отправки почты по 2му входу";
                        sitd.enPath = "E-Mail.2nd input alarm mail server";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.values = new string[2];
                        sitd.values[0] = "Primary server";
                        sitd.values[1] = "Secondary server";
                        sitd.SetLocalizedValueNames(new string[2] { "Primary", "Secondary" });
                        sitd.selvalIndex = pmailOptions.FirstInputServer3 - 1;
                        sitd.name = "FirstInputServer3";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Сервер для отправки почты по 3му входу";
                        sitd.enPath = "E-Mail.3rd input alarm mail server";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.values = new string[2];
                        sitd.values[0] = "Primary server";
                        sitd.values[1] = "Secondary server";
                        sitd.SetLocalizedValueNames(new string[2] { "Primary", "Secondary" });
                        sitd.selvalIndex = pmailOptions.FirstInputServer4 - 1;
                        sitd.name = "FirstInputServer4";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Сервер для отправки почты по 4му входу";
                        sitd.enPath = "E-Mail.4th input alarm mail server";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                        lSettings.Add(sitd);
                    }
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The mail best-effort and duration items mirror the FTP ones with the same
                    // ranges: 1 to 20 for pre- and post-alarm, 0 to 99999 for effort duration and
                    // 0 to 15 for effort interval.
                    sitd.Check = pmailOptions.InputBestEffort;
                    sitd.name = "MailInputBestEffort";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Использовать лучшую запись по тревоге по 1му входу";
                    sitd.enPath = "E-Mail.1st input recording best effort";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defval = pmailOptions.InputPreFrame;
                    sitd.name = "MailInputPreFrame";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Длительность записи перед тревогой по 1му входу";
                    sitd.enPath = "E-Mail.1st input recording duration before alarm";
                    sitd.minval = 1;
                    sitd.maxval = 20;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defval = pmailOptions.InputPostFrame;
                    sitd.name = "MailInputPostFrame";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Длительность записи после тревоги по 1му входу";
                    sitd.enPath = "E-Mail.1st input recording duration after alarm";
                    sitd.minval = 1;
                    sitd.maxval = 20;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defval = pmailOptions.InputEffortDuration;
                    sitd.name = "MailInputEffortDuration";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Длительность попыткок записи по 1му входу";
                    sitd.enPath = "E-Mail.1st input snap effort duration";
                    sitd.minval = 0;
                    sitd.maxval = 99999;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defval = pmailOptions.InputEffortInterval;
                    sitd.name = "MailInputEffortInterval";
                    sitd.group = "Mail.";
                    sitd.ruPath = "E-Mail.Интервал между попытками записи по 1му входу";
                    sitd.enPath = "E-Mail.1st input snap effort interval";
                    sitd.minval = 0;
                    sitd.maxval = 15;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    if (CamModel != BD75_5)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // The detector mail items follow the same pattern as input 1, reading the
                        // Motion fields.
                        sitd.Check = pmailOptions.MotionBestEffort;
                        sitd.name = "MailMotionBestEffort";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Использовать лучшую запись по тревоге по детектору";
                        sitd.enPath = "E-Mail.Detection recording best effort";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pmailOptions.MotionPreFrame;
                        sitd.name = "MailMotionPreFrame";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Длительность записи перед тревогой по детектору";
                        sitd.enPath = "E-Mail.Detection recording duration before alarm";
                        sitd.minval = 1;
                        sitd.maxval = 20;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pmailOptions.MotionPostFrame;
                        sitd.name = "MailMotionPostFrame";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Длительность записи после тревоги по детектору";
                        sitd.enPath = "E-Mail.Detection recording duration after alarm";
                        sitd.minval = 1;
                        sitd.maxval = 20;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pmailOptions.MotionEffortDuration;
                        sitd.name = "MailMotionEffortDuration";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Длительность попыткок записи по детектору";
                        sitd.enPath = "E-Mail.Detection snap effort duration";
                        sitd.minval = 0;
                        sitd.maxval = 99999;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pmailOptions.MotionEffortInterval;
                        sitd.name = "MailMotionEffortInterval";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Интервал между попытками записи по детектору";
                        sitd.enPath = "E-Mail.Detection snap effort interval";
                        sitd.minval = 0;
                        sitd.maxval = 15;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);
                    }
                    else
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // On BD75_5, inputs 2 to 4 each get the same five items, with the input
                        // number as a suffix on names and device fields.
                        sitd.Check = pmailOptions.InputBestEffort2;
                        sitd.name = "MailInputBestEffort2";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Использовать лучшую запись по тревоге по 2му входу";
                        sitd.enPath = "E-Mail.2nd input recording best effort";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pmailOptions.InputPreFrame2;
                        sitd.name = "MailInputPreFrame2";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Длительность записи перед тревогой по 4му входу";
                        sitd.enPath = "E-Mail.2nd input recording duration before alarm";
                        sitd.minval = 1;
                        sitd.maxval = 20;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pmailOptions.InputPostFrame2;
                        sitd.name = "MailInputPostFrame2";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Длительность записи после тревоги по 4му входу";
                        sitd.enPath = "E-Mail.2nd input recording duration after alarm";
                        sitd.minval = 1;
                        sitd.maxval = 20;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pmailOptions.InputEffortDuration2;
                        sitd.name = "MailInputEffortDuration2";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Длительность попыткок записи по 4му входу";
                        sitd.enPath = "E-Mail.2nd input snap effort duration";
                        sitd.minval = 0;
                        sitd.maxval = 99999;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pmailOptions.InputEffortInterval2;
                        sitd.name = "MailInputEffortInterval2";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Интервал между попытками записи по 2му входу";
                        sitd.enPath = "E-Mail.2nd input snap effort interval";
                        sitd.minval = 0;
                        sitd.maxval = 15;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.Check = pmailOptions.InputBestEffort3;
                        sitd.name = "MailInputBestEffort3";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Использовать лучшую запись по тревоге по 3му входу";
                        sitd.enPath = "E-Mail.3rd input recording best effort";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pmailOptions.InputPreFrame3;
                        sitd.name = "MailInputPreFrame3";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Длительность записи перед тревогой по 3му входу";
                        sitd.enPath = "E-Mail.3rd input recording duration before alarm";
                        sitd.minval = 1;
                        sitd.maxval = 20;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pmailOptions.InputPostFrame3;
                        sitd.name = "MailInputPostFrame3";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Длительность записи после тревоги по 3му входу";
                        sitd.enPath = "E-Mail.3rd input recording duration after alarm";
                        sitd.minval = 1;
                        sitd.maxval = 20;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pmailOptions.InputEffortDuration3;
                        sitd.name = "MailInputEffortDuration3";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Длительность попыткок записи по 3му входу";
                        sitd.enPath = "E-Mail.3rd input snap effort duration";
                        sitd.minval = 0;
                        sitd.maxval = 99999;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pmailOptions.InputEffortInterval3;
                        sitd.name = "MailInputEffortInterval3";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Интервал между попытками записи по 3му входу";
                        sitd.enPath = "E-Mail.3rd input snap effort interval";
                        sitd.minval = 0;
                        sitd.maxval = 15;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.Check = pmailOptions.InputBestEffort4;
                        sitd.name = "MailInputBestEffort4";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Использовать лучшую запись по тревоге по 4му входу";
                        sitd.enPath = "E-Mail.4th input recording best effort";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pmailOptions.InputPreFrame4;
                        sitd.name = "MailInputPreFrame4";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Длительность записи перед тревогой по 4му входу";
                        sitd.enPath = "E-Mail.4th input recording duration before alarm";
                        sitd.minval = 1;
                        sitd.maxval = 20;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pmailOptions.InputPostFrame4;
                        sitd.name = "MailInputPostFrame4";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Длительность записи после тревоги по 4му входу";
                        sitd.enPath = "E-Mail.4th input recording duration after alarm";
                        sitd.minval = 1;
                        sitd.maxval = 20;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pmailOptions.InputEffortDuration4;
                        sitd.name = "MailInputEffortDuration4";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Длительность попыткок записи по 4му входу";
                        sitd.enPath = "E-Mail.4th input snap effort duration";
                        sitd.minval = 0;
                        sitd.maxval = 99999;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.defval = pmailOptions.InputEffortInterval4;
                        sitd.name = "MailInputEffortInterval4";
                        sitd.group = "Mail.";
                        sitd.ruPath = "E-Mail.Интервал между попытками записи по 4му входу";
                        sitd.enPath = "E-Mail.4th input snap effort interval";
                        sitd.minval = 0;
                        sitd.maxval = 15;
                        sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                        lSettings.Add(sitd);
                    }
                }
                //-----------TIME-----------
                if (ptimeOptions != null)
                {
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The date part follows the current culture's short date format, and the time
                    // part is the TimeSpan text. For example, 14:05:30 gives "14:05:30".
                    sitd.defstrval = ptimeOptions.SysTime.ToShortDateString() + " " + ptimeOptions.SysTime.TimeOfDay.ToString();
                    sitd.name = "DateTime";
                    sitd.group = "Time.";
                    sitd.ruPath = "Дата и время.Дата и время";
                    sitd.enPath = "Date and time.Date and time";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The NTP server name is limited to 32 characters.
                    sitd.defstrval = ptimeOptions.NTPServer;
                    sitd.maxlen = 32;
                    sitd.name = "NTPServer";
                    sitd.group = "Time.";
                    sitd.ruPath = "Дата и время.Адрес сервера NTP";
                    sitd.enPath = "Date and time.NTP server address";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The three interval strings must match the device's UpdateInterval exactly,
                    // including case.
                    sitd.values = new string[3];
                    sitd.values[0] = "hour";
                    sitd.values[1] = "day";
                    sitd.values[2] = "week";
                    sitd.SetLocalizedValueNames(new string[3] { "Hour", "Day", "Week" });
                    for (int i = 0; i < 3; i++)
                    {
                        // An unmatched interval leaves the default selection.
                        if (sitd.values[i] == ptimeOptions.UpdateInterval)
                        {
                            sitd.selvalIndex = i;
                        }
                    }
                    sitd.name = "UpdateInterval";
                    sitd.group = "Time.";
                    sitd.ruPath = "Дата и время.Частота обновления";
                    sitd.enPath = "Date and time.Update interval";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.values = new string[3];
                    sitd.values[0] = "PC";
                    sitd.values[1] = "NTP";
                    sitd.values[2] = "None";
                    sitd.SetLocalizedValueNames(new string[3] { "PC", "NTP", "No" });
                    // SyncSource is matched against "PC", "NTP" and "None"; an unmatched source
                    // keeps the new item's starting selection. The shown key for "None" is "No".
                    for (int i = 0; i < 3; i++)
                    {
                        if (sitd.values[i] == ptimeOptions.SyncSource)
                        {
                            sitd.selvalIndex = i;
                        }
                    }
                    sitd.name = "SyncSource";
                    sitd.group = "Time.";
                    sitd.ruPath = "Дата и время.Метод синхронизации";
                    sitd.enPath = "Date and time.Sync method";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The 33 zone strings use comma decimals such as "GMT+3,5". Entry 13, "GMT
                    // -01:00", sits between "GMT-1" and "GMT" and is written in a different form
                    // from its neighbours.
                    sitd.values = new string[33];
                    sitd.values[0] = "GMT-12";
                    sitd.values[1] = "GMT-11";
                    sitd.values[2] = "GMT-10";
                    sitd.values[3] = "GMT-9";
                    sitd.values[4] = "GMT-8";
                    sitd.values[5] = "GMT-7";
                    sitd.values[6] = "GMT-6";
                    sitd.values[7] = "GMT-5";
                    sitd.values[8] = "GMT-4";
                    sitd.values[9] = "GMT-3,5";
                    sitd.values[10] = "GMT-3";
                    sitd.values[11] = "GMT-2";
                    sitd.values[12] = "GMT-1";
                    sitd.values[13] = "GMT -01:00";
                    sitd.values[14] = "GMT";
                    sitd.values[15] = "GMT+1";
                    sitd.values[16] = "GMT+2";
                    sitd.values[17] = "GMT+3";
                    sitd.values[18] = "GMT+3,5";
                    sitd.values[19] = "GMT+4";
                    sitd.values[20] = "GMT+4,5";
                    sitd.values[21] = "GMT+5";
                    sitd.values[22] = "GMT+5,5";
                    sitd.values[23] = "GMT+5,75";
                    sitd.values[24] = "GMT+6,5";
                    sitd.values[25] = "GMT+7";
                    sitd.values[26] = "GMT+8";
                    sitd.values[27] = "GMT+9";
                    sitd.values[28] = "GMT+9,5";
                    sitd.values[29] = "GMT+10";
                    sitd.values[30] = "GMT+11";
                    sitd.values[31] = "GMT+12";
                    sitd.values[32] = "GMT+13";
                    // The device zone string must match an entry exactly, including the comma
                    // decimal form. For example, "GMT+5,5" selects index 22.
                    for (int i = 0; i < 33; i++)
                    {
                        // The loop has no break, but the entries differ, so only one can set the
                        // index.
                        if (sitd.values[i] == ptimeOptions.TimeZone)
                        {
                            sitd.selvalIndex = i;
                        }
                    }
                    sitd.name = "NTPTimeZone";
                    sitd.group = "Time.";
                    sitd.ruPath = "Дата и время.Часовой пояс для NTP";
                    sitd.enPath = "Date and time.NTP time zone";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);
                }

                //-----------USERS-----------
                if (puserOptions != null)
                {
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // There is one slot per user record. Records whose name and password are both
                    // empty stay null. All others become "name:password:level".
                    sitd.values = new string[puserOptions.Count];
                    for (int i = 0; i < puserOptions.Count; i++)
                    {
                        // A record is kept if either name or password is non-empty. For example,
                        // name "op", an empty password and a level that prints as 2 give "op::2".
                        // A colon inside a name or password adds extra fields to the joined
                        // string.
                        if ((puserOptions[i].username != "" || puserOptions[i].password != ""))
                            sitd.values[i] = puserOptions[i].username + ":" + puserOptions[i].password + ":" + puserOptions[i].level.ToString();
                    }
                    // The whole account list travels as one list item. The null slots for empty
                    // records are kept, so values can have gaps between accounts.
                    sitd.name = "UserList";
                    sitd.group = "Users.";
                    sitd.ruPath = "Пользователи.Список пользователей";
                    sitd.enPath = "User.User list";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                    lSettings.Add(sitd);
                }

                //-----------RTP-----------
                if (prtpOptions != null)
                {
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // All RTP ports accept 1024 to 65535, the same lower limit as the MJPEG HTTP
                    // port.
                    sitd.defval = prtpOptions.AudioPort;
                    sitd.name = "AudioPort";
                    sitd.group = "RTP.";
                    sitd.ruPath = "RTP.Порт аудио";
                    sitd.enPath = "RTP.Audio port";
                    sitd.minval = 1024;
                    sitd.maxval = 65535;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defval = prtpOptions.H264Port;
                    sitd.name = "H264Port";
                    sitd.group = "RTP.";
                    sitd.ruPath = "RTP.Порт H264";
                    sitd.enPath = "RTP.H264 Port";
                    sitd.minval = 1024;
                    sitd.maxval = 65535;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);
                    
                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defval = prtpOptions.H264Port2;
                    sitd.name = "H264Port2";
                    sitd.group = "RTP.";
                    sitd.ruPath = "RTP.Порт H264#2";
                    sitd.enPath = "RTP.H264 Port#2";
                    sitd.minval = 1024;
                    sitd.maxval = 65535;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defval = prtpOptions.MpegPort;
                    sitd.name = "MPEGPort";
                    sitd.group = "RTP.";
                    sitd.ruPath = "RTP.Порт MPEG";
                    sitd.enPath = "RTP.MPEG Port";
                    sitd.minval = 1024;
                    sitd.maxval = 65535;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defval = prtpOptions.MjpegPort;
                    sitd.name = "MJPEGPort";
                    sitd.group = "RTP.";
                    sitd.ruPath = "RTP.Порт MJPEG";
                    sitd.enPath = "RTP.MJPEG Port";
                    sitd.minval = 1024;
                    sitd.maxval = 65535;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // TTL is limited to 1 to 255, the range of an IP time-to-live value.
                    sitd.defval = prtpOptions.TTL;
                    sitd.name = "TTL";
                    sitd.group = "RTP.";
                    sitd.ruPath = "RTP.TTL";
                    sitd.enPath = "RTP.TTL";
                    sitd.minval = 1;
                    sitd.maxval = 255;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The RTP addresses are text items limited to 25 characters.
                    sitd.defstrval = prtpOptions.AudioIP;
                    sitd.name = "AudioIP";
                    sitd.group = "RTP.";
                    sitd.ruPath = "RTP.IP аудио";
                    sitd.enPath = "RTP.Audio IP";
                    sitd.maxlen = 25;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    sitd.defstrval = prtpOptions.VideoIP;
                    sitd.name = "VideoIP";
                    sitd.group = "RTP.";
                    sitd.ruPath = "RTP.IP видео";
                    sitd.enPath = "RTP.Video IP";
                    sitd.maxlen = 25;
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);
                }
                {
                    //-----------OSD-----------
                    {
                        // Only BD3070 offers OSD background and text colours. Both lists use the
                        // same four colours.
                        if (CamModel == BD3070)
                        {
                            // The two colour lists are built separately with identical values, so
                            // the background and text selections are independent.
                            sitd = new Peldatro.Camera.SettingsItemDescription();
                            sitd.values = new string[4];
                            sitd.values[0] = "black";
                            sitd.values[1] = "white";
                            sitd.values[2] = "red";
                            sitd.values[3] = "transparent";
                            sitd.SetLocalizedValueNames(new string[4] { "Black", "White", "Red", "Transparent" });
                            for (int i = 0; i < 4; i++)
                            {
                                // BGColor is matched as exact text; an unmatched colour keeps the
                                // new item's starting selection.
                                if (sitd.values[i] == posdOptions.BGColor)
                                {
                                    sitd.selvalIndex = i;
                                }
                            }
                            sitd.name = "OSDBackColor";
                            sitd.group = "OSD.";
                            sitd.ruPath = "OSD.Цвет фона";
                            sitd.enPath = "OSD.Background color";
                            sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                            lSettings.Add(sitd);

                            sitd = new Peldatro.Camera.SettingsItemDescription();
                            sitd.values = new string[4];
                            sitd.values[0] = "black";
                            sitd.values[1] = "white";
                            sitd.values[2] = "red";
                            sitd.values[3] = "transparent";
                            sitd.SetLocalizedValueNames(new string[4] { "Black", "White", "Red", "Transparent" });
                            for (int i = 0; i < 4; i++)
                            {
                                // The text colour is read from Color with the same matching rule
                                // as the background.
                                if (sitd.values[i] == posdOptions.Color)
                                {
                                    sitd.selvalIndex = i;
                                }
                            }
                            sitd.name = "OSDTextColor";
                            sitd.group = "OSD.";
                            sitd.ruPath = "OSD.Цвет текста";
                            sitd.enPath = "OSD.Text color";
                            sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                            lSettings.Add(sitd);
                        }


                        // The date, time and title switches and the title text are added for every
                        // model.
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // DateOn, ClockOn and TextOn map straight onto check boxes.
                        sitd.Check = posdOptions.DateOn;
                        sitd.name = "OSDDate";
                        sitd.group = "OSD.";
                        sitd.ruPath = "OSD.Дата вкл/выкл";
                        sitd.enPath = "OSD.Date on/off";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.Check = posdOptions.ClockOn;
                        sitd.name = "OSDTime";
                        sitd.group = "OSD.";
                        sitd.ruPath = "OSD.Время вкл/выкл";
                        sitd.enPath = "OSD.Time on/off";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        sitd.Check = posdOptions.TextOn;
                        sitd.name = "OSDTitle";
                        sitd.group = "OSD.";
                        sitd.ruPath = "OSD.Примечание вкл/выкл";
                        sitd.enPath = "OSD.Title on/off";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                        lSettings.Add(sitd);

                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // The title text sets no maxlen, so its limit is whatever a new item
                        // holds.
                        sitd.defstrval = posdOptions.Text;
                        sitd.name = "Title";
                        sitd.group = "OSD.";
                        sitd.ruPath = "OSD.Текст примечания";
                        sitd.enPath = "OSD.Title text";
                        sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                        lSettings.Add(sitd);
                        #region upnp
                        // UPnP is present only when it was read above, which excludes models whose
                        // name contains "BD75".
                        if (pupnpOptions != null)
                        {
                            sitd = new Peldatro.Camera.SettingsItemDescription();
                            // The UPnP items use the group "UPNP." while their paths start with
                            // "UPnP.".
                            sitd.Check = pupnpOptions.UPNPOn;
                            sitd.name = "UPNPOn";
                            sitd.group = "UPNP.";
                            sitd.ruPath = "UPnP.UPnP вкл/выкл";
                            sitd.enPath = "UPnP.UPnP on/off";
                            sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                            lSettings.Add(sitd);

                            sitd = new Peldatro.Camera.SettingsItemDescription();
                            sitd.Check = pupnpOptions.NATTraversal;
                            sitd.name = "UPNPNATOn";
                            sitd.group = "UPNP.";
                            sitd.ruPath = "UPnP.Прохождение NAT используя UPnP, вкл/выкл";
                            sitd.enPath = "UPnP.UPnP NAT traversal on/off";
                            sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                            lSettings.Add(sitd);

                            sitd = new Peldatro.Camera.SettingsItemDescription();
                            // The UPnP friendly name is limited to 100 characters.
                            sitd.defstrval = pupnpOptions.FriendlyName;
                            sitd.name = "UPNPName";
                            sitd.group = "UPNP.";
                            sitd.ruPath = "UPnP.Имя UPnP";
                            sitd.enPath = "UPnP.UPnP name";
                            sitd.maxlen = 100;
                            sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                            lSettings.Add(sitd);
                        #endregion
                        }
                        //-----------EVENT-----------
                        if (peventOptions != null)
                        {
                            sitd = new Peldatro.Camera.SettingsItemDescription();
                            // HighInput is the level setting for input 1 and is added for every
                            // model; BD75_5 adds inputs 2 to 4 right after it.
                            sitd.Check = peventOptions.HighInput;
                            sitd.name = "HighInput";
                            sitd.group = "Events.";
                            sitd.ruPath = "Действия при событиях.Уровень 1го входа";
                            sitd.enPath = "Event-triggered actions.1st input level";
                            sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                            lSettings.Add(sitd);


                            if (CamModel == BD75_5)
                            {
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.Check = peventOptions.HighInput2;
                                sitd.name = "HighInput2";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Уровень 2го входа";
                                sitd.enPath = "Event-triggered actions.2nd input level";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                lSettings.Add(sitd);

                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.Check = peventOptions.HighInput3;
                                sitd.name = "HighInput3";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Уровень 3го входа";
                                sitd.enPath = "Event-triggered actions.3rd input level";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                lSettings.Add(sitd);

                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.Check = peventOptions.HighInput4;
                                sitd.name = "HighInput4";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Уровень 4го входа";
                                sitd.enPath = "Event-triggered actions.4th input level";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                lSettings.Add(sitd);

                            }
                            sitd = new Peldatro.Camera.SettingsItemDescription();
                            // The output level item follows the input levels for every model.
                            sitd.Check = peventOptions.HighOutput;
                            sitd.name = "HighOutput";
                            sitd.group = "Events.";
                            sitd.ruPath = "Действия при событиях.Уровень выхода";
                            sitd.enPath = "Event-triggered actions.Output level";
                            sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                            lSettings.Add(sitd);

                            sitd = new Peldatro.Camera.SettingsItemDescription();
                            // The items from here to the frame interval describe alarm input 1 and
                            // are added for every model.
                            sitd.Check = peventOptions.InputOn;
                            sitd.name = "InputEventEnabled";
                            sitd.group = "Events.";
                            sitd.ruPath = "Действия при событиях.Тревожный вход 1 вкл/выкл";
                            sitd.enPath = "Event-triggered actions.1th alarm input on/off";
                            sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                            lSettings.Add(sitd);

                            sitd = new Peldatro.Camera.SettingsItemDescription();
                            sitd.Check = peventOptions.InputOutTrigger;
                            sitd.name = "InputEventOutTrigger";
                            sitd.group = "Events.";
                            sitd.ruPath = "Действия при событиях.Активация тревожного выхода по 1му входу вкл/выкл";
                            sitd.enPath = "Event-triggered actions.1st input alarm output triggering on/off";
                            sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                            lSettings.Add(sitd);

                            sitd = new Peldatro.Camera.SettingsItemDescription();
                            sitd.Check = peventOptions.InputRecording;
                            sitd.name = "InputEventRecording";
                            sitd.group = "Events.";
                            sitd.ruPath = "Действия при событиях.Запись по 1му входу вкл/выкл";
                            sitd.enPath = "Event-triggered actions.1st input recording on/off";
                            sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                            lSettings.Add(sitd);

                            sitd = new Peldatro.Camera.SettingsItemDescription();
                            // The record file name is text with no maxlen set here.
                            sitd.defstrval = peventOptions.InputFile;
                            sitd.name = "InputEventFileName";
                            sitd.group = "Events.";
                            sitd.ruPath = "Действия при событиях.Имя файла записи по 1му входу";
                            sitd.enPath = "Event-triggered actions.1st input record file name";
                            sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                            lSettings.Add(sitd);

                            sitd = new Peldatro.Camera.SettingsItemDescription();
                            // The maximum file number is converted to int and limited to 0 to
                            // 9999999.
                            sitd.defval = Convert.ToInt32(peventOptions.InputMaxNubmer);
                            sitd.name = "InputEventMaxFileNumber";
                            sitd.group = "Events.";
                            sitd.ruPath = "Действия при событиях.Максимальный номер файла записи по 1му входу";
                            sitd.enPath = "Event-triggered actions.1st input record file maximum number";
                            sitd.minval = 0;
                            sitd.maxval = 9999999;
                            sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                            lSettings.Add(sitd);

                            // The four suffix modes are chosen by index from InputSuffix, not by
                            // text.
                            sitd = new Peldatro.Camera.SettingsItemDescription();
                            sitd.values = new string[4];
                            sitd.values[0] = "Date/Time suffix";
                            sitd.values[1] = "Sequence without limit";
                            sitd.values[2] = "Sequence till max number";
                            sitd.values[3] = "Overwrite";
                            sitd.SetLocalizedValueNames(new string[4] { "DateTime", "SequenceNoLimit", "SequenceToMax", "Overwrite" });
                            for (int i = 0; i < 4; i++)
                            {
                                // The suffix mode is an index 0 to 3. Values outside that range
                                // leave the default selection.
                                if (i == peventOptions.InputSuffix)
                                {
                                    sitd.selvalIndex = i;
                                }
                            }
                            sitd.name = "InputEventFileSuffix";
                            sitd.group = "Events.";
                            sitd.ruPath = "Действия при событиях.Суффикс имени файла записи по 1му входу";
                            sitd.enPath = "Event-triggered actions.1st input record file suffix";
                            sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                            lSettings.Add(sitd);

                            sitd = new Peldatro.Camera.SettingsItemDescription();
                            // Pre-record time is limited to 1 to 3.
                            sitd.defval = Convert.ToInt32(peventOptions.InputRecordPreTime);
                            sitd.name = "InputRecordPreTime";
                            sitd.group = "Events.";
                            sitd.ruPath = "Действия при событиях.Длительность пре-съемки по 1му входу";
                            sitd.enPath = "Event-triggered actions.1st input snap pre-record duration";
                            sitd.minval = 1;
                            sitd.maxval = 3;
                            sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                            lSettings.Add(sitd);

                            sitd = new Peldatro.Camera.SettingsItemDescription();
                            // InputRecordFrameInterval goes into defval without Convert.ToInt32,
                            // unlike the pre-record time above, and accepts 0 to 99999.
                            sitd.defval = peventOptions.InputRecordFrameInterval;
                            sitd.name = "InputRecordFrameInterval";
                            sitd.group = "Events.";
                            sitd.ruPath = "Действия при событиях.Длительность съемки по 1му входу";
                            sitd.enPath = "Event-triggered actions.1st input snap record duration";
                            sitd.minval = 0;
                            sitd.maxval = 99999;
                            sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                            lSettings.Add(sitd);
                            // Only BD75_5 has PTZ actions tied to alarm inputs.
                            if (CamModel == BD75_5)
                            {
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                // InputPTZEnabled switches PTZ actions for alarm input 1.
                                sitd.Check = peventOptions.InputPTZEnabled;
                                sitd.name = "InputPTZEnabled";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.PTZ по 1му входу вкл/выкл";
                                sitd.enPath = "Event-triggered actions.1st input PTZ on/off";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                lSettings.Add(sitd);

                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                // The PTZ function is stored one-based, from 1 (preset) to 4
                                // (cruise). A stored 0 is mapped to the first entry instead of -1.
                                sitd.selvalIndex = peventOptions.InputPTZFunction - 1;
                                if (sitd.selvalIndex == -1)
                                    sitd.selvalIndex = 0;
                                // The values are filled after selvalIndex is set. The order does
                                // not matter, because the index is a plain number here, not a
                                // lookup into values.
                                sitd.values = new string[4];
                                sitd.values[0] = "preset";
                                sitd.values[1] = "sequence";
                                sitd.values[2] = "autopan";
                                sitd.values[3] = "cruise";
                                sitd.SetLocalizedValueNames(new string[4] { "Preset", "Sequence", "AutoPan", "Cruise" });
                                sitd.name = "InputPTZFunction";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Действие PTZ по 1му входу";
                                sitd.enPath = "Event-triggered actions.1st input PTZ action";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                                lSettings.Add(sitd);

                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                // The PTZ line is limited to 0 to 255, and the action time to 0 to
                                // 127.
                                sitd.defval = Convert.ToInt32(peventOptions.InputPTZLine);
                                sitd.name = "InputPTZLine";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Линия действия PTZ по 1му входу";
                                sitd.enPath = "Event-triggered actions.1st input PTZ line duration";
                                sitd.minval = 0;
                                sitd.maxval = 255;
                                sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                lSettings.Add(sitd);

                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                // The PTZ time is converted to int and limited to 0 to 127.
                                sitd.defval = Convert.ToInt32(peventOptions.InputPTZTime);
                                sitd.name = "InputPTZTime";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Длительность действия PTZ по 1му входу";
                                sitd.enPath = "Event-triggered actions.1st input PTZ action duration";
                                sitd.minval = 0;
                                sitd.maxval = 127;
                                sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                lSettings.Add(sitd);
                            }
                            // Models other than BD75_5 get the motion-detection event block.
                            // BD75_5 gets alarm inputs 2 to 4 instead.
                            if (CamModel != BD75_5)
                            {
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                // The motion block mirrors the input 1 block: three switches, a
                                // file name, a maximum file number, a suffix mode and two timings.
                                sitd.Check = peventOptions.MotionOn;
                                sitd.name = "MotionEventEnabled";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Тревога по детектору вкл/выкл";
                                sitd.enPath = "Event-triggered actions.Motion alarm on/off";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                lSettings.Add(sitd);

                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.Check = peventOptions.MotionOutTrigger;
                                sitd.name = "MotionEventOutTrigger";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Включение тревожного выхода по детектору";
                                sitd.enPath = "Event-triggered actions.Alarm output activation on detection";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                lSettings.Add(sitd);

                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.Check = peventOptions.MotionRecording;
                                sitd.name = "MotionEventRecording";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Включение записи по детектору";
                                sitd.enPath = "Event-triggered actions.Recording on detection";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                lSettings.Add(sitd);

                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.defstrval = peventOptions.MotionFile;
                                sitd.name = "MotionEventFileName";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Имя файла записи по детектору";
                                sitd.enPath = "Event-triggered actions.Detector recording file name";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                                lSettings.Add(sitd);

                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                // The motion maximum file number uses the same 0 to 9999999 range
                                // as the input one.
                                sitd.defval = Convert.ToInt32(peventOptions.MotionMaxNubmer);
                                sitd.name = "MotionEventMaxFileNumber";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Максимальный номер файла записи по детектору";
                                sitd.enPath = "Event-triggered actions.Detection record file maximum number";
                                sitd.minval = 0;
                                sitd.maxval = 9999999;
                                sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                lSettings.Add(sitd);

                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.values = new string[4];
                                sitd.values[0] = "Date/Time suffix";
                                sitd.values[1] = "Sequence without limit";
                                sitd.values[2] = "Sequence till max number";
                                sitd.values[3] = "Overwrite";
                                sitd.SetLocalizedValueNames(new string[4] { "DateTime", "SequenceNoLimit", "SequenceToMax", "Overwrite" });
                                for (int i = 0; i < 4; i++)
                                {
                                    // MotionSuffix is compared with each index; a value outside 0
                                    // to 3 selects nothing.
                                    if (i == peventOptions.MotionSuffix)
                                    {
                                        sitd.selvalIndex = i;
                                    }
                                }
                                sitd.name = "MotionEventFileSuffix";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Суффикс имени файла записи по детектору";
                                sitd.enPath = "Event-triggered actions.Detection record file suffix";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                                lSettings.Add(sitd);

                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                // The motion pre-record time is limited to 1 to 3, like the input
                                // one.
                                sitd.defval = Convert.ToInt32(peventOptions.MotionRecordPreTime);
                                sitd.name = "MotionRecordPreTime";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Длительность пре-съемки по детектору";
                                sitd.enPath = "Event-triggered actions.Detector snap pre-record duration";
                                sitd.minval = 1;
                                sitd.maxval = 3;
                                sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                lSettings.Add(sitd);

                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.defval = peventOptions.MotionRecordFrameInterval;
                                sitd.name = "MotionRecordFrameInterval";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Длительность съемки по детектору";
                                sitd.enPath = "Event-triggered actions.Detector snap record duration";
                                sitd.minval = 0;
                                sitd.maxval = 99999;
                                sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                lSettings.Add(sitd);
                            }
                            else
                            {
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                // This branch runs only for BD75_5 and repeats the input 1 block
                                // for inputs 2, 3 and 4 in turn.
                                sitd.Check = peventOptions.InputOn2;
                                sitd.name = "InputEventEnabled2";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Тревожный вход 2 вкл/выкл";
                                sitd.enPath = "Event-triggered actions.2nd alarm input on/off";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.Check = peventOptions.InputOutTrigger2;
                                sitd.name = "InputEventOutTrigger2";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Активация тревожного выхода по 2му входу вкл/выкл";
                                sitd.enPath = "Event-triggered actions.2nd input alarm output triggering on/off";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.Check = peventOptions.InputRecording2;
                                sitd.name = "InputEventRecording2";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Запись по 2му входу вкл/выкл";
                                sitd.enPath = "Event-triggered actions.2nd input recording on/off";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.defstrval = peventOptions.InputFile2;
                                sitd.name = "InputEventFileName2";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Имя файла записи по 2му входу";
                                sitd.enPath = "Event-triggered actions.2nd input record file name";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.defval = Convert.ToInt32(peventOptions.InputMaxNubmer2);
                                sitd.name = "InputEventMaxFileNumber2";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Максимальный номер файла записи по 2му входу";
                                sitd.enPath = "Event-triggered actions.2nd input record file maximum number";
                                sitd.minval = 0;
                                sitd.maxval = 9999999;
                                sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.values = new string[4];
                                sitd.values[0] = "Date/Time suffix";
                                sitd.values[1] = "Sequence without limit";
                                sitd.values[2] = "Sequence till max number";
                                sitd.values[3] = "Overwrite";
                                sitd.SetLocalizedValueNames(new string[4] { "DateTime", "SequenceNoLimit", "SequenceToMax", "Overwrite" });
                                for (int i = 0; i < 4; i++)
                                {
                                    if (i == peventOptions.InputSuffix2)
                                    {
                                        sitd.selvalIndex = i;
                                    }
                                }
                                sitd.name = "InputEventFileSuffix2";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Суффикс имени файла записи по 2му входу";
                                sitd.enPath = "Event-triggered actions.2nd input record file suffix";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.defval = Convert.ToInt32(peventOptions.InputRecordPreTime2);
                                sitd.name = "InputRecordPreTime2";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Длительность пре-съемки по 2му входу";
                                sitd.enPath = "Event-triggered actions.2nd input snap pre-record duration";
                                sitd.minval = 1;
                                sitd.maxval = 3;
                                sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.defval = peventOptions.InputRecordFrameInterval2;
                                sitd.name = "InputRecordFrameInterval2";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Длительность съемки по 2му входу";
                                sitd.enPath = "Event-triggered actions.2nd input snap record duration";
                                sitd.minval = 0;
                                sitd.maxval = 99999;
                                sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                lSettings.Add(sitd);
                                // Inside this branch CamModel is already BD75_5, so this test
                                // always passes and the PTZ items for input 2 are always added.
                                if (CamModel == BD75_5)
                                {
                                    sitd = new Peldatro.Camera.SettingsItemDescription();
                                    sitd.Check = peventOptions.InputPTZEnabled2;
                                    sitd.name = "InputPTZEnabled2";
                                    sitd.group = "Events.";
                                    sitd.ruPath = "Действия при событиях.PTZ по 2му входу вкл/выкл";
                                    sitd.enPath = "Event-triggered actions.2nd input PTZ on/off";
                                    sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                    lSettings.Add(sitd);

                                    sitd = new Peldatro.Camera.SettingsItemDescription();
                                    // The same one-based-to-index rule applies to input 2, with 0
                                    // clamped to the first entry.
                                    sitd.selvalIndex = peventOptions.InputPTZFunction2 - 1;
                                    if (sitd.selvalIndex == -1)
                                        sitd.selvalIndex = 0;
                                    sitd.values = new string[4];
                                    sitd.values[0] = "preset";
                                    sitd.values[1] = "sequence";
                                    sitd.values[2] = "autopan";
                                    sitd.values[3] = "cruise";
                                    sitd.SetLocalizedValueNames(new string[4] { "Preset", "Sequence", "AutoPan", "Cruise" });
                                    sitd.name = "InputPTZFunction2";
                                    sitd.group = "Events.";
                                    sitd.ruPath = "Действия при событиях.Действие PTZ по 2му входу";
                                    sitd.enPath = "Event-triggered actions.2nd input PTZ action";
                                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                                    lSettings.Add(sitd);

                                    sitd = new Peldatro.Camera.SettingsItemDescription();
                                    sitd.defval = Convert.ToInt32(peventOptions.InputPTZLine2);
                                    sitd.name = "InputPTZLine2";
                                    sitd.group = "Events.";
                                    sitd.ruPath = "Действия при событиях.Линия действия PTZ по 2му входу";
                                    sitd.enPath = "Event-triggered actions.2nd input PTZ line duration";
                                    sitd.minval = 0;
                                    sitd.maxval = 255;
                                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                    lSettings.Add(sitd);

                                    sitd = new Peldatro.Camera.SettingsItemDescription();
                                    sitd.defval = Convert.ToInt32(peventOptions.InputPTZTime2);
                                    sitd.name = "InputPTZTime2";
                                    sitd.group = "Events.";
                                    sitd.ruPath = "Действия при событиях.Длительность действия PTZ по 2му входу";
                                    sitd.enPath = "Event-triggered actions.2nd input PTZ action duration";
                                    sitd.minval = 0;
                                    sitd.maxval = 127;
                                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                    lSettings.Add(sitd);
                                }
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                // Input 3 repeats the input 2 items with a "3" suffix.
                                sitd.Check = peventOptions.InputOn3;
                                sitd.name = "InputEventEnabled3";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Тревожный вход 3 вкл/выкл";
                                sitd.enPath = "Event-triggered actions.3rd alarm input on/off";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.Check = peventOptions.InputOutTrigger3;
                                sitd.name = "InputEventOutTrigger3";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Активация тревожного выхода по 3му входу вкл/выкл";
                                sitd.enPath = "Event-triggered actions.3rd input alarm output triggering on/off";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.Check = peventOptions.InputRecording3;
                                sitd.name = "InputEventRecording3";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Запись по 3му входу вкл/выкл";
                                sitd.enPath = "Event-triggered actions.3rd input recording on/off";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.defstrval = peventOptions.InputFile3;
                                sitd.name = "InputEventFileName3";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Имя файла записи по 3му входу";
                                sitd.enPath = "Event-triggered actions.3rd input record file name";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.defval = Convert.ToInt32(peventOptions.InputMaxNubmer3);
                                sitd.name = "InputEventMaxFileNumber3";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Максимальный номер файла записи по 3му входу";
                                sitd.enPath = "Event-triggered actions.3rd input record file maximum number";
                                sitd.minval = 0;
                                sitd.maxval = 9999999;
                                sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.values = new string[4];
                                sitd.values[0] = "Date/Time suffix";
                                sitd.values[1] = "Sequence without limit";
                                sitd.values[2] = "Sequence till max number";
                                sitd.values[3] = "Overwrite";
                                sitd.SetLocalizedValueNames(new string[4] { "DateTime", "SequenceNoLimit", "SequenceToMax", "Overwrite" });
                                for (int i = 0; i < 4; i++)
                                {
                                    if (i == peventOptions.InputSuffix3)
                                    {
                                        sitd.selvalIndex = i;
                                    }
                                }
                                sitd.name = "InputEventFileSuffix3";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Суффикс имени файла записи по 3му входу";
                                sitd.enPath = "Event-triggered actions.3rd input record file suffix";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.defval = Convert.ToInt32(peventOptions.InputRecordPreTime3);
                                sitd.name = "InputRecordPreTime3";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Длительность пре-съемки по 3му входу";
                                sitd.enPath = "Event-triggered actions.3rd input snap pre-record duration";
                                sitd.minval = 1;
                                sitd.maxval = 3;
                                sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.defval = peventOptions.InputRecordFrameInterval3;
                                sitd.name = "InputRecordFrameInterval3";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Длительность съемки по 3му входу";
                                sitd.enPath = "Event-triggered actions.3rd input snap record duration";
                                sitd.minval = 0;
                                sitd.maxval = 99999;
                                sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                lSettings.Add(sitd);
                                // As for input 2, this test always passes inside the BD75_5
                                // branch, so input 3 always gets its PTZ items.
                                if (CamModel == BD75_5)
                                {
                                    sitd = new Peldatro.Camera.SettingsItemDescription();
                                    sitd.Check = peventOptions.InputPTZEnabled3;
                                    sitd.name = "InputPTZEnabled3";
                                    sitd.group = "Events.";
                                    sitd.ruPath = "Действия при событиях.PTZ по 3му входу вкл/выкл";
                                    sitd.enPath = "Event-triggered actions.3rd input PTZ on/off";
                                    sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                    lSettings.Add(sitd);

                                    sitd = new Peldatro.Camera.SettingsItemDescription();
                                    // The same one-based-to-index rule applies to input 3.
                                    sitd.selvalIndex = peventOptions.InputPTZFunction3 - 1;
                                    if (sitd.selvalIndex == -1)
                                        sitd.selvalIndex = 0;
                                    sitd.values = new string[4];
                                    sitd.values[0] = "preset";
                                    sitd.values[1] = "sequence";
                                    sitd.values[2] = "autopan";
                                    sitd.values[3] = "cruise";
                                    sitd.SetLocalizedValueNames(new string[4] { "Preset", "Sequence", "AutoPan", "Cruise" });
                                    sitd.name = "InputPTZFunction3";
                                    sitd.group = "Events.";
                                    sitd.ruPath = "Действия при событиях.Действие PTZ по 3му входу";
                                    sitd.enPath = "Event-triggered actions.3rd input PTZ action";
                                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                                    lSettings.Add(sitd);

                                    sitd = new Peldatro.Camera.SettingsItemDescription();
                                    sitd.defval = Convert.ToInt32(peventOptions.InputPTZLine3);
                                    sitd.name = "InputPTZLine3";
                                    sitd.group = "Events.";
                                    sitd.ruPath = "Действия при событиях.Линия действия PTZ по 3му входу";
                                    sitd.enPath = "Event-triggered actions.3rd input PTZ line duration";
                                    sitd.minval = 0;
                                    sitd.maxval = 255;
                                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                    lSettings.Add(sitd);

                                    sitd = new Peldatro.Camera.SettingsItemDescription();
                                    sitd.defval = Convert.ToInt32(peventOptions.InputPTZTime3);
                                    sitd.name = "InputPTZTime3";
                                    sitd.group = "Events.";
                                    sitd.ruPath = "Действия при событиях.Длительность действия PTZ по 3му входу";
                                    sitd.enPath = "Event-triggered actions.3rd input PTZ action duration";
                                    sitd.minval = 0;
                                    sitd.maxval = 127;
                                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                    lSettings.Add(sitd);
                                }
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                // Input 4 repeats the same items with a "4" suffix.
                                sitd.Check = peventOptions.InputOn4;
                                sitd.name = "InputEventEnabled4";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Тревожный вход 4 вкл/выкл";
                                sitd.enPath = "Event-triggered actions.4th alarm input on/off";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.Check = peventOptions.InputOutTrigger4;
                                sitd.name = "InputEventOutTrigger4";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Активация тревожного выхода по 4му входу вкл/выкл";
                                sitd.enPath = "Event-triggered actions.4th input alarm output triggering on/off";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.Check = peventOptions.InputRecording4;
                                sitd.name = "InputEventRecording4";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Запись по 4му входу вкл/выкл";
                                sitd.enPath = "Event-triggered actions.4th input recording on/off";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.defstrval = peventOptions.InputFile4;
                                sitd.name = "InputEventFileName4";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Имя файла записи по 4му входу";
                                sitd.enPath = "Event-triggered actions.4th input record file name";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.defval = Convert.ToInt32(peventOptions.InputMaxNubmer4);
                                sitd.name = "InputEventMaxFileNumber4";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Максимальный номер файла записи по 4му входу";
                                sitd.enPath = "Event-triggered actions.4th input record file maximum number";
                                sitd.minval = 0;
                                sitd.maxval = 9999999;
                                sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.values = new string[4];
                                sitd.values[0] = "Date/Time suffix";
                                sitd.values[1] = "Sequence without limit";
                                sitd.values[2] = "Sequence till max number";
                                sitd.values[3] = "Overwrite";
                                sitd.SetLocalizedValueNames(new string[4] { "DateTime", "SequenceNoLimit", "SequenceToMax", "Overwrite" });
                                for (int i = 0; i < 4; i++)
                                {
                                    if (i == peventOptions.InputSuffix4)
                                    {
                                        sitd.selvalIndex = i;
                                    }
                                }
                                sitd.name = "InputEventFileSuffix4";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Суффикс имени файла записи по 4му входу";
                                sitd.enPath = "Event-triggered actions.4th input record file suffix";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.defval = Convert.ToInt32(peventOptions.InputRecordPreTime4);
                                sitd.name = "InputRecordPreTime4";
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Длительность пре-съемки по 4му входу";
                                sitd.enPath = "Event-triggered actions.4th input snap pre-record duration";
                                sitd.minval = 1;
                                sitd.maxval = 3;
                                sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                lSettings.Add(sitd);
                                sitd = new Peldatro.Camera.SettingsItemDescription();
                                sitd.defval = peventOptions.InputRecordFrameInterval4;
                                sitd.name = "InputRecordFrameInterval4";
                                // minval and maxval are set before group here; the order of field
                                // assignments does not change the item.
                                sitd.minval = 0;
                                sitd.maxval = 99999;
                                sitd.group = "Events.";
                                sitd.ruPath = "Действия при событиях.Длительность съемки по 4му входу";
                                sitd.enPath = "Event-triggered actions.4th input snap record duration";
                                sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                lSettings.Add(sitd);
                                // This test also always passes here, so input 4 always gets its
                                // PTZ items.
                                if (CamModel == BD75_5)
                                {
                                    sitd = new Peldatro.Camera.SettingsItemDescription();
                                    sitd.Check = peventOptions.InputPTZEnabled4;
                                    sitd.name = "InputPTZEnabled4";
                                    sitd.group = "Events.";
                                    sitd.ruPath = "Действия при событиях.PTZ по 4му входу вкл/выкл";
                                    sitd.enPath = "Event-triggered actions.4th input PTZ on/off";
                                    sitd.type = Peldatro.Camera.SettingsItemTypes.cbox;
                                    lSettings.Add(sitd);

                                    sitd = new Peldatro.Camera.SettingsItemDescription();
                                    // The same one-based-to-index rule applies to input 4.
                                    sitd.selvalIndex = peventOptions.InputPTZFunction4 - 1;
                                    if (sitd.selvalIndex == -1)
                                        sitd.selvalIndex = 0;
                                    sitd.values = new string[4];
                                    sitd.values[0] = "preset";
                                    sitd.values[1] = "sequence";
                                    sitd.values[2] = "autopan";
                                    sitd.values[3] = "cruise";
                                    sitd.SetLocalizedValueNames(new string[4] { "Preset", "Sequence", "AutoPan", "Cruise" });
                                    sitd.name = "InputPTZFunction4";
                                    sitd.group = "Events.";
                                    sitd.ruPath = "Действия при событиях.Действие PTZ по 4му входу";
                                    sitd.enPath = "Event-triggered actions.4th input PTZ action";
                                    sitd.type = Peldatro.Camera.SettingsItemTypes.list;
                                    lSettings.Add(sitd);

                                    sitd = new Peldatro.Camera.SettingsItemDescription();
                                    // The PTZ line and time for input 4 use the same 0 to 255 and
                                    // 0 to 127 ranges as the other inputs.
                                    sitd.defval = Convert.ToInt32(peventOptions.InputPTZLine4);
                                    sitd.name = "InputPTZLine4";
                                    sitd.group = "Events.";
                                    sitd.ruPath = "Действия при событиях.Линия действия PTZ по 4му входу";
                                    sitd.enPath = "Event-triggered actions.4th input PTZ line duration";
                                    sitd.minval = 0;
                                    sitd.maxval = 255;
                                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                    lSettings.Add(sitd);

                                    sitd = new Peldatro.Camera.SettingsItemDescription();
                                    sitd.defval = Convert.ToInt32(peventOptions.InputPTZTime4);
                                    sitd.name = "InputPTZTime4";
                                    sitd.group = "Events.";
                                    sitd.ruPath = "Действия при событиях.Длительность действия PTZ по 4му входу";
                                    sitd.enPath = "Event-triggered actions.4th input PTZ action duration";
                                    sitd.minval = 0;
                                    sitd.maxval = 127;
                                    sitd.type = Peldatro.Camera.SettingsItemTypes.digit;
                                    lSettings.Add(sitd);
                                }
                            }
                        }
                    }
                    //-----------SCHEDULE-----------
                    if (schedule != null)
                    {
                        sitd = new Peldatro.Camera.SettingsItemDescription();
                        // The schedule object itself is handed over as the item's value instead of
                        // a string or number.
                        sitd.varObj = schedule;
                        sitd.name = "Schedule";
                        sitd.group = "Schedule.";
                        sitd.ruPath = "Расписание.Расписание записи";
                        sitd.enPath = "Schedule.Recording schedule";
                        // The schedule type pairs with varObj; values, defval and defstrval are
                        // not set for this item.
                        sitd.type = Peldatro.Camera.SettingsItemTypes.schedule;
                        lSettings.Add(sitd);
                    }

                    //-----------SYSTEM-----------

                    sitd = new Peldatro.Camera.SettingsItemDescription();
                    // The camera name item is always added, whatever the model.
                    sitd.defstrval = DeviceName;
                    // DeviceName comes from this camera object, not from any of the blocks read
                    // above, so this item is added even when every other section was skipped.
                    sitd.name = "CameraTitle";
                    sitd.group = "System.";
                    sitd.ruPath = "Системные.Имя камеры";
                    sitd.enPath = "Systeme.Camera name";
                    sitd.type = Peldatro.Camera.SettingsItemTypes.stringE;
                    lSettings.Add(sitd);
                }

            }
            catch (Exception ex)
            {
                // Any failure while reading or building is wrapped with the connection string, so
                // the caller receives either the full list or this exception.
                throw new Peldatro.Camera.CameraTemplateGettingException(conString, ex);
            }
            // The list order follows the section order above, and within each section the order in
            // which items were added.
            return lSettings;
        }
        #endregion
    }
}
