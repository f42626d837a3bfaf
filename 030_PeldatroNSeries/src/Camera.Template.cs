/*
 * Reads the camera's current configuration section by section and turns it into one ordered list
 * of self-describing setting items for a generic settings editor. GetTemplate checks a cached
 * permission level and calls the section readers, and only then builds items group by group. Each
 * item carries a short name, a group prefix, Russian and English display paths, a type, and one of
 * a default, a check state, a value list with a selected index, or an attached object. Null
 * sections are skipped, and the camera model, subtype and N372xx-group flag decide which sections
 * are read and which items are emitted.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Drawing;
using VideoSource;
using System.Net.Sockets;
using System.IO;
using Peldatro.Camera;
using System.Security.Cryptography;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Globalization;
using System.Resources;

namespace Peldatro.NSeries
{
    /// <summary>
    /// Implementation of camera of N-series for specific implementation of video over IP codec
    /// </summary>
    public partial class Camera : Peldatro.Camera.BaseCamera
    {
        #region Переопределённые методы новой версии

        /// <summary>
        /// Gets template of current camera
        /// </summary>
        /// <returns>List of selfdescribed settings</returns>
        public override List<SettingsItemDescription> GetTemplate()
        {
            // Items are appended in the order the configuration screen lists them, so grouping and
            // sequence here set the on-screen layout.
            List<SettingsItemDescription> tmpl = new List<SettingsItemDescription>();
            // One variable is reused for every item, and each block starts by assigning a new
            // SettingsItemDescription before filling it. The list stores references, so filling sd
            // again without that new would quietly change the item added just before it. Keep the
            // new at the top of every block, including any block added later.
            SettingsItemDescription sd = null;

            // The permission level is read from the device only once and cached in the field;
            // later calls reuse the cached value unless it has been reset to Invalid.
            if (securityLevel == UserSecurityLevelType.Invalid)
            {
                // Once stored, the level is not re-read on later calls for this object, because
                // the check above then sees a value other than Invalid. A level that fails the
                // permission test below therefore makes every later call throw at once, without
                // another round trip to the device, for as long as the field keeps that value.
                securityLevel = GetUserSecurityLevel();
            }

            // Проверяем, разрешается ли запрошенная операция с данным уровнем разрешений
            if ((int)securityLevel != (int)(UserSecurityLevelType.Administrator | UserSecurityLevelType.Operator | UserSecurityLevelType.Watcher))
            {
                // The check requires the level to equal exactly the combined Administrator,
                // Operator and Watcher flags. Any other value, including a single one of those
                // flags, stops the template being built before any configuration is read.
                throw new PermissionRestrictionException(_conString, securityLevel);
            }

            // Any failure while reading or describing settings, other than a thread abort, is
            // rethrown wrapped in CameraTemplateGettingException, so callers see one exception
            // type for the whole template.
            try
            {
                // The optional sections start as null. A section left null is skipped entirely
                // below, so a camera without that feature simply shows no items for it.
                WifiOptions wo = null;
                // The UPnP options stay null when the model check further down skips the read, and
                // the UPnP group is then left out. If the reader itself returns null, the effect
                // is the same, so the group can also be missing on models where the read does run.
                UpnpOptions uo = null;

                // All schedules default to null. Models that do not fetch a schedule get no
                // schedule item for it.
                CamSchedule csFTPAlarmSend = null;
                // Each schedule variable corresponds to one ScheduleTypes value and to one
                // schedule item further down. A variable that is still null when its item would be
                // built produces no item, and nothing else in the method depends on it.
                CamSchedule csFTPAlarmPeriod = null;
                CamSchedule csSMTPAlarmSend = null;
                CamSchedule csSMTPAlarmPeriod = null;
                CamSchedule csAlarmOutSend = null;
                CamSchedule csAlarmOutTimer = null;
                CamSchedule csHTTPEvent = null;
                // The network storage schedules and the memory card and LED schedules declared
                // here are not read together with the first batch. Each is fetched near the end of
                // the method inside its own model check, and until then it stays null.
                CamSchedule csRecordAlarmSend = null;
                CamSchedule csRecordRecordSend = null;
                CamSchedule csMemoryAlarmSend = null;
                CamSchedule csMemoryPeriodAlarmSend = null;
                CamSchedule csLEDAlarmSend = null;

                // The system configuration is read first. The calls after it rely on model and
                // subtype information, so this call must stay ahead of them.
                GetSysConfig();
                // The cast assumes every camera of this series returns N-series video options. Any
                // other type throws InvalidCastException, which the catch below wraps.
                NSeriesVideoOptions vo = (NSeriesVideoOptions)GetVideoConfig();
                // The readers run one after another before the first item is built, some
                // unconditionally and some under a model check. A null result only drops the
                // matching group. An exception from any reader leaves through the outer catch, so
                // the caller gets no partial list even when every other section would have read
                // without trouble.
                IAMNetworkOptions io = GetLanConfig();
                // The image options are read for every model. They are typed as IAMImageOptions
                // here, and the Image group below casts them to NSeriesImageOptions to reach the
                // per-control support flags and the megapixel-only fields.
                IAMImageOptions isp = GetImageOptions();
                // WiFi settings are requested only for the models listed here. For every other
                // model wo stays null and the WiFi group is omitted.
                if (CamModel == "N13100W" || CamModel == N1250 || CamModel == N1251)
                {
                    // This is the only place wo gets a value, so the whole WiFi group further down
                    // depends on the model list in this condition. A model missing from the list
                    // gets no WiFi items, whatever the device itself supports.
                    wo = GetWifiConfig();
                }
                // FTP settings are read for every model, so the FTP group appears whenever the
                // reader returns an object. This includes the N372xx group, which loses only the
                // FTP schedule items.
                FTPConfig fo = GetFTPConfig();
                // UPnP is not queried on N1250, so that model shows no UPnP group.
                if (CamModel != N1250) uo = GetUpnpConfig();
                // The mail, time, RTP, user, OSD and notification readers run for every model.
                // Whether each of their groups appears depends only on whether the reader returns
                // null.
                MailConfig mo = GetMailConfig();
                // Besides this configuration object, the Datetime group makes one more
                // device-facing call of its own, GetAvailableTimeZones, and it does so only while
                // the time group is being built.
                TimeConfig to = GetTimeConfig();
                // The RTP configuration supplies the port range shown for every model, and
                // per-codec ports, TTLs and multicast settings that are listed only for megapixel
                // cameras.
                RTPConfig ro = GetRTPConfig();
                // The user list holds one record per account slot. Further down it is flattened
                // into one "name:password:level" string per slot that has a name or a password,
                // and fully empty slots are dropped.
                List<IAMUserOptions> ul = GetUserConfig();
                // The OSD result is held in the local named no. The OSD group checks it for null
                // like every other section.
                OSDConfig no = GetNOSDConfig();
                // The notification result feeds the IPNotify group near the end. Several of its
                // flags are nullable and are shown as off when missing.
                NotifyConfig nc = GetNotifyConfig();
                // Network storage starts as null, so any model outside the condition below gets no
                // NetStorage group. That group is built near the end of the method, after all the
                // schedule items.
                NetworkStorageConfig ns = null;
                // Network storage is read for megapixel cameras and a few named models. The same
                // condition is repeated further down where the storage schedules are read, and the
                // two must be kept in step.
                if (cameraSubtype == NSeries.CameraSubtype.Megapixel || CamModel == N1251 || CamModel == N1001 || CamModel == N6602)
                {
                    // The object read here feeds only the NetStorage settings. The storage
                    // schedules are read separately much later under an identical condition.
                    // Changing one condition without the other can show storage settings without
                    // their schedules, or schedules without the settings.
                    ns = GetNetworkStorageConfig();
                }
                // The memory card configuration is read for every model. Its fields are nullable
                // or references, and the MemoryCard group later adds an item only for each field
                // the device filled in.
                MemoryCardConfig mc = GetMemoryCardConfig();

                // The N372xx group is not asked for the FTP, SMTP, alarm output or HTTP event
                // schedules. Their variables stay null, so no schedule items appear for these
                // cameras.
                if (!IsN37210Group)//not for N372xx and N372xxS
                {
                    // The schedules are read period before send here, but the Schedule group adds
                    // them send before period. The on-screen order therefore comes from the adding
                    // code and not from this reading order. Each read is independent, and a null
                    // result drops only that one schedule item.
                    csFTPAlarmPeriod = GetSchedule(ScheduleTypes.FTPAlarmPeriod);
                    csFTPAlarmSend = GetSchedule(ScheduleTypes.FTPAlarmSend);
                    csSMTPAlarmPeriod = GetSchedule(ScheduleTypes.SMTPAlarmPeriod);
                    csSMTPAlarmSend = GetSchedule(ScheduleTypes.SMTPAlarmSend);
                    csAlarmOutSend = GetSchedule(ScheduleTypes.AlarmOutSend);
                    csAlarmOutTimer = GetSchedule(ScheduleTypes.AlarmOutTimer);
                    csHTTPEvent = GetSchedule(ScheduleTypes.HTTPEventAlarmSend);
                }

                // The current culture and UI culture are captured here but are not used later in
                // this method.
                CultureInfo cidef = System.Threading.Thread.CurrentThread.CurrentCulture;
                CultureInfo ciUI = System.Threading.Thread.CurrentThread.CurrentUICulture;
                // A shared static delegate is set so every SettingsItemDescription resolves
                // localized value names through the Messages resource manager. Because it is
                // static, it applies to all descriptions in the process, not only to this
                // template.
                SettingsItemDescription.GetLocalizedText = new SettingsItemDescription.GetLocalizedTextDelegate(Messages.ResourceManager.GetString);
                #region Collecting template

                // The whole Connection group depends on the LAN configuration. If that is null,
                // none of its items, including the HTTP port, are added.
                if (io != null)
                {
                    // Every item here gets the group "Connection." and display paths whose first
                    // segment is the section heading and whose second is the item label, for
                    // example "Connection.MAC address". The name field is a separate short key
                    // that need not match the label: the subnet item is named "Mask" while it is
                    // shown as "Subnet".
                    sd = new SettingsItemDescription();
                    // The MAC address is passed through the shared helper so it reaches the screen
                    // as display text rather than raw bytes.
                    sd.defstrval = ToolsClass.MacAddressToString(io.MAC);
                    sd.name = "MAC";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.MAC адрес";
                    sd.enPath = "Connection.MAC address";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // Boolean items put their state in Check and leave the string and number
                    // defaults unset. String items use defstrval, numeric items use defval with
                    // optional minval and maxval, and choice items use values with selvalIndex.
                    // The type set at the end of each block says which of these fields carries the
                    // item's value.
                    sd.Check = io.DHCPOn;
                    sd.name = "DHCPOn";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.Использовать DHCP";
                    sd.enPath = "Connection.Use DHCP";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The IP, subnet, gateway and DNS items are plain strings with no maxlen, so
                    // the template sets no length limit for them. The PPPoE strings further down
                    // are capped at 25.
                    sd.defstrval = io.IP;
                    sd.name = "IP";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.IP адрес";
                    sd.enPath = "Connection.IP address";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = io.Subnet;
                    sd.name = "Mask";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.Подсеть";
                    sd.enPath = "Connection.Subnet";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = io.Gateway;
                    sd.name = "Gateway";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.Шлюз";
                    sd.enPath = "Connection.Gateway";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // Primary and secondary DNS are separate string items named "DNS" and "DNS2".
                    // An empty secondary address reported by the device is passed through as an
                    // empty default rather than being left out.
                    sd.defstrval = io.DNS;
                    sd.name = "DNS";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.Предпочитаемый DNS";
                    sd.enPath = "Connection.DNS";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = io.DNS2;
                    sd.name = "DNS2";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.Альтернативный DNS";
                    sd.enPath = "Connection.Secondary DNS";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // DNS autodetection is a flag separate from DHCP. Both are copied as read, so
                    // the template can show DHCP on with DNS autodetect off, or the reverse,
                    // exactly as the device reports them.
                    sd.Check = io.AutoDNS;
                    sd.name = "AutoDNS";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.Автоопределение DNS";
                    sd.enPath = "Connection.DNS autodetect";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The PPPoE flag and its sub-settings are always emitted together. The PPPoE
                    // address, login, password and DNS fields appear even when PPPOEOn is false.
                    sd.Check = io.PPPOEOn;
                    sd.name = "PPPOEOn";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.Использовать PPPoE";
                    sd.enPath = "Connection.Use PPPoE";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The PPPoE DNS autodetect flag is independent of the LAN DNS autodetect flag
                    // above. Each one is copied from its own property.
                    sd.Check = io.PPPOEAutoDNS;
                    sd.name = "PPPOEAutoDNS";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.Автоопределение DNS для PPPoE";
                    sd.enPath = "Connection.PPPoE DNS autodetect";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = io.PPPOEIP;
                    sd.name = "PPPOEIP";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.IP адрес PPPoE";
                    sd.enPath = "Connection.PPPoE IP address";
                    // PPPoE string fields are limited to 25 characters on the editor side.
                    sd.maxlen = 25;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = io.PPPOELogin;
                    sd.name = "PPPOELogin";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.Имя пользователя PPPoE";
                    sd.enPath = "Connection.PPPoE login";
                    sd.maxlen = 25;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The PPPoE password is copied into defstrval unchanged, the same way as the
                    // ordinary string settings, and has the same 25-character limit as the other
                    // PPPoE strings.
                    sd.defstrval = io.PPPOEPwd;
                    sd.name = "PPPOEPwd";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.Пароль PPPoE";
                    sd.enPath = "Connection.PPPoE password";
                    sd.maxlen = 25;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = io.PPPOEDNS1;
                    sd.name = "PPPOEDNS1";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.DNS для PPPoE";
                    sd.enPath = "Connection.DNS for PPPoE";
                    sd.maxlen = 25;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = io.PPPOEDNS2;
                    sd.name = "PPPOEDNS2";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.Вспомогательный DNS для PPPoE";
                    sd.enPath = "Connection.Secondary DNS for PPPoE";
                    sd.maxlen = 25;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The DDNS on/off flag and the provider, domain, login and password items that
                    // follow are all emitted whether DDNS is on or off.
                    sd.Check = io.DDNSOn;
                    sd.name = "DDNSOn";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.Использовать DDNS";
                    sd.enPath = "Connection.Use DDNS";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // Each stored value holds "display URL,provider key". Only the part after the
                    // comma is compared with the device value, and the user sees only the URL
                    // part.
                    sd.values = new string[3];
                    sd.values[0] = "http://www.dyndns.org,dyndns";
                    sd.values[1] = "http://www.dhs.org,dhs";
                    sd.values[2] = "http://www.tzo.com,tzo";
                    // The display names are given in the same order as values, because the display
                    // name at index i labels values[i]. Adding a provider means extending both
                    // arrays and the loop bound of 3 together.
                    sd.SetValueNames(new string[3] { "http://www.dyndns.org", "http://www.dhs.org", "http://www.tzo.com" });
                    // If the device reports a provider key that is not in this list, selvalIndex
                    // is left as the constructor set it, and no matching entry is selected.
                    for (int i = 0; i < 3; i++)
                    {
                        // Split on ',' assumes every entry contains a comma. An entry without one
                        // would make strs[1] throw IndexOutOfRangeException.
                        string[] strs = sd.values[i].Split(new char[1] { ',' });
                        // Worked example: with DDNSProvider "tzo", entry 2 splits into its display
                        // part and "tzo", the comparison matches, and selvalIndex becomes 2. The
                        // comparison is exact and case-sensitive, so "TZO" matches nothing.
                        if (strs[1] == io.DDNSProvider)
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "DDNSProvider";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.DDNS провайдер";
                    sd.enPath = "Connection.DDNS provider";
                    // The provider, domain, login and password items in the DDNS block share a
                    // maxlen of 100, four times the 25 used for the PPPoE strings.
                    sd.maxlen = 100;
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = io.DDNSDomainName;
                    sd.name = "DomainName";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.Домен DDNS";
                    sd.enPath = "Connection.DDNS domain";
                    sd.maxlen = 100;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The DDNS login is published under the name "RegName" and the password under
                    // "RegPwd". These names, not the property names DDNSRegname and DDNSPass, are
                    // what the items carry.
                    sd.defstrval = io.DDNSRegname;
                    sd.name = "RegName";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.Имя пользователя DDNS";
                    sd.enPath = "Connection.DDNS login";
                    sd.maxlen = 100;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = io.DDNSPass;
                    sd.name = "RegPwd";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.Пароль DDNS";
                    sd.enPath = "Connection.DDNS password";
                    sd.maxlen = 100;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The port goes into defval as an integer. The minval and maxval that follow
                    // bound what the editor accepts, not the value read from the device, so a port
                    // below 1024 reported by the device is still placed in defval as it is.
                    sd.defval = io.WebPort;
                    sd.name = "WebPort";
                    sd.group = "Connection.";
                    sd.ruPath = "Подключение.Порт HTTP";
                    sd.enPath = "Connection.HTTP port";
                    // The HTTP port editor accepts values from 1024 through 65535, so well-known
                    // ports below 1024 cannot be entered here.
                    sd.minval = 1024;
                    sd.maxval = 65535;
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);
                }

                if (vo != null)
                {
                    // Casting a null result from GetVideoConfig yields null, so a device with no
                    // video configuration skips every Video item. That includes the audio, port
                    // and authorization items, which all sit inside this block.
                    sd = new SettingsItemDescription();
                    // The index order H264=0, MJPEG=1, MPEG4=2 is what selvalIndex refers to.
                    // Reordering the values requires changing the three checks below as well.
                    sd.values = new string[3];
                    sd.values[0] = StreamFormat.H264.ToString();
                    sd.values[1] = StreamFormat.MJPEG.ToString();
                    sd.values[2] = StreamFormat.MPEG4.ToString();
                    // These are separate ifs rather than else-if, which makes no difference
                    // because a format can equal only one of them. A format outside these three
                    // leaves selvalIndex at the value the new object had. For example, MPEG4
                    // selects index 2.
                    if (vo.VideoFormat == StreamFormat.H264) sd.selvalIndex = 0;
                    if (vo.VideoFormat == StreamFormat.MJPEG) sd.selvalIndex = 1;
                    if (vo.VideoFormat == StreamFormat.MPEG4) sd.selvalIndex = 2;
                    // "VideoFormat" is the only unsuffixed format item. The per-codec items that
                    // follow add the codec as a suffix, as in "Resolution_H264", with the 3GPP
                    // ones spelled "3GPP".
                    sd.name = "VideoFormat";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Формат видео";
                    sd.enPath = "Video.Video format";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The camera reports its supported resolutions as one comma-separated string.
                    // The list shown is exactly what the device returns, and an empty string
                    // yields a single empty entry. A null string throws and is wrapped by the
                    // catch.
                    sd.values = vo.PossibleResolution.Split(new char[1] { ',' });
                    // The loop does not stop at the first match. If the device string contains
                    // duplicates, the last matching index wins.
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.ResolutionRepresentation)
                            sd.selvalIndex = i;
                    }
                    sd.name = "Resolution";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Разрешение";
                    sd.enPath = "Video.resolution";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // Each codec has its own list and its own current value, so the four per-codec
                    // resolution items can show different selections at the same time. They use
                    // the same split-and-match rule as the general resolution.
                    sd.values = vo.PossibleResolution_H264.Split(new char[1] { ',' });
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.ResolutionRepresentation_H264)
                            sd.selvalIndex = i;
                    }
                    sd.name = "Resolution_H264";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Разрешение H264";
                    sd.enPath = "Video.H264 resolution";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // Worked example: PossibleResolution_MJPEG "1280x720,640x360,640x360" with
                    // current "640x360" matches at index 1 and again at index 2, so selvalIndex
                    // ends at 2.
                    sd.values = vo.PossibleResolution_MJPEG.Split(new char[1] { ',' });
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.ResolutionRepresentation_MJPEG)
                            sd.selvalIndex = i;
                    }
                    sd.name = "Resolution_MJPEG";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Разрешение MJPEG";
                    sd.enPath = "Video.MJPEG resolution";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // If ResolutionRepresentation_MPEG4 is null, no split entry equals it and
                    // nothing is selected, but the item is still added with the full list of
                    // choices.
                    sd.values = vo.PossibleResolution_MPEG4.Split(new char[1] { ',' });
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.ResolutionRepresentation_MPEG4)
                            sd.selvalIndex = i;
                    }
                    sd.name = "Resolution_MPEG4";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Разрешение MPEG4";
                    sd.enPath = "Video.MPEG4 resolution";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The properties use the suffix G3PP, but the item is named "Resolution_3GPP"
                    // and labelled 3GPP. Every 3GPP item below follows the same renaming, so a
                    // search for the item name will not find the property name.
                    sd.values = vo.PossibleResolution_G3PP.Split(new char[1] { ',' });
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.ResolutionRepresentation_G3PP)
                            sd.selvalIndex = i;
                    }
                    sd.name = "Resolution_3GPP";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Разрешение 3GPP";
                    sd.enPath = "Video.3GPP resolution";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    // Key frame interval items exist only on megapixel cameras, and each one only
                    // when the device reports a list for that codec.
                    if (cameraSubtype == NSeries.CameraSubtype.Megapixel)
                    {
                        // A null list skips the item entirely instead of showing an empty choice.
                        // A megapixel camera that reports no H264 key intervals therefore gets no
                        // H264 key interval item at all.
                        if (vo.PossibleKeyInterval_H264 != null)
                        {
                            sd = new SettingsItemDescription();
                            sd.values = vo.PossibleKeyInterval_H264.Split(new char[1] { ',' });
                            // Values and display names are split separately so that relabelling a
                            // display name cannot change the value sent back to the device.
                            sd.valuenames = vo.PossibleKeyInterval_H264.Split(new char[1] { ',' });
                            // A leading "0" in the list means automatic, so only its display name
                            // is replaced. The value stays "0". For example, "0,10,30" is shown as
                            // Auto, 10, 30.
                            if (sd.valuenames[0] == "0")
                                sd.valuenames[0] = Messages.Auto;
                            for (int i = 0; i < sd.values.Length; i++)
                            {
                                // The numeric interval is compared as text, so "030" in the device
                                // list would not match an interval of 30.
                                if (sd.values[i] == vo.KeyInterval_H264.ToString())
                                {
                                    sd.selvalIndex = i;
                                }
                            }
                            sd.name = "KeyInterval_H264";
                            sd.group = "Video.";
                            sd.ruPath = "Видео.Интервал опорных кадров H264";
                            sd.enPath = "Video.H264 key frame interval";
                            sd.type = SettingsItemTypes.TypeOneOfMany;
                            tmpl.Add(sd);
                        }

                        if (vo.PossibleKeyInterval_MPEG4 != null)
                        {
                            sd = new SettingsItemDescription();
                            sd.values = vo.PossibleKeyInterval_MPEG4.Split(new char[1] { ',' });
                            // The MPEG4 list is split twice like the H264 one, so relabelling
                            // valuenames[0] as Auto leaves values[0] as "0". Worked example:
                            // "0,15,30" with KeyInterval_MPEG4 of 0 selects index 0, which is
                            // shown as Auto.
                            sd.valuenames = vo.PossibleKeyInterval_MPEG4.Split(new char[1] { ',' });
                            if (sd.valuenames[0] == "0")
                                sd.valuenames[0] = Messages.Auto;
                            for (int i = 0; i < sd.values.Length; i++)
                            {
                                if (sd.values[i] == vo.KeyInterval_MPEG4.ToString())
                                {
                                    sd.selvalIndex = i;
                                }
                            }
                            sd.name = "KeyInterval_MPEG4";
                            sd.group = "Video.";
                            sd.ruPath = "Видео.Интервал опорных кадров MPEG4";
                            sd.enPath = "Video.MPEG4 key frame interval";
                            sd.type = SettingsItemTypes.TypeOneOfMany;
                            tmpl.Add(sd);
                        }

                        if (vo.PossibleKeyInterval_G3PP != null)
                        {
                            sd = new SettingsItemDescription();
                            // A 3GPP list whose first entry is not "0", such as "10,20", keeps
                            // every display name numeric. An interval of 15 checked against that
                            // list selects nothing.
                            sd.values = vo.PossibleKeyInterval_G3PP.Split(new char[1] { ',' });
                            sd.valuenames = vo.PossibleKeyInterval_G3PP.Split(new char[1] { ',' });
                            if (sd.valuenames[0] == "0")
                                sd.valuenames[0] = Messages.Auto;
                            for (int i = 0; i < sd.values.Length; i++)
                            {
                                if (sd.values[i] == vo.KeyInterval_G3PP.ToString())
                                {
                                    sd.selvalIndex = i;
                                }
                            }
                            sd.name = "KeyInterval_3GPP";
                            sd.group = "Video.";
                            sd.ruPath = "Видео.Интервал опорных кадров 3GPP";
                            sd.enPath = "Video.3GPP key frame interval";
                            sd.type = SettingsItemTypes.TypeOneOfMany;
                            tmpl.Add(sd);
                        }
                    }

                    sd = new SettingsItemDescription();
                    // Frame rate lists come from the device per codec. A rate not in the list
                    // leaves no entry selected.
                    sd.values = vo.PossibleFPS_H264.Split(new char[1] { ',' });
                    // Worked example: PossibleFPS_H264 "30,25,15" with FrameRate_H264 25 gives the
                    // values "30", "25" and "15". The rate renders as "25", which matches at index
                    // 1.
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.FrameRate_H264.ToString())
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "FrameRate_H264";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Частота кадров H264";
                    sd.enPath = "Video.H264 frame rate";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The MJPEG frame rate uses its own device list. The loop keeps going after a
                    // match, so a list containing a repeated rate selects the later copy.
                    sd.values = vo.PossibleFPS_MJPEG.Split(new char[1] { ',' });
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.FrameRate_MJPEG.ToString())
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "FrameRate_MJPEG";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Частота кадров MJPEG";
                    sd.enPath = "Video.MJPEG frame rate";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // With an empty PossibleFPS_MPEG4, Split returns one empty entry that the rate
                    // never equals. The item then shows a single blank choice with nothing
                    // selected.
                    sd.values = vo.PossibleFPS_MPEG4.Split(new char[1] { ',' });
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.FrameRate_MPEG4.ToString())
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "FrameRate_MPEG4";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Частота кадров MPEG4";
                    sd.enPath = "Video.MPEG4 frame rate";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The 3GPP frame rate item is emitted for every subtype. By contrast, the 3GPP
                    // key interval appears only on megapixel cameras.
                    sd.values = vo.PossibleFPS_G3PP.Split(new char[1] { ',' });
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.FrameRate_G3PP.ToString())
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "FrameRate_3GPP";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Частота кадров 3GPP";
                    sd.enPath = "Video.3GPP frame rate";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // A missing maximum frame rate becomes a null default string rather than zero.
                    sd.defstrval = vo.MaxFPS.HasValue ? vo.MaxFPS.Value.ToString() : null;
                    sd.name = "MaxFPS";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Максимальная частота кадров";
                    sd.enPath = "Video.Max frame rate";
                    // The maximum frame rate is passed as a string item, not as a number or a
                    // choice, and it is not linked to the per-codec frame rate lists above.
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    string[] quants, quantsreverse;
                    // The device lists quantizer values in one order, and they are reversed before
                    // display. For example, "1,2,3,4,5" is shown as 5,4,3,2,1, so the first choice
                    // is the opposite end of the scale from what the device lists first.
                    quants = vo.PossibleQuant_H264.Split(new char[1] { ',' });
                    // The reversed copy is built by writing element i to position Length-1-i.
                    // Worked example: quants "10,20,30" gives quantsreverse "30", "20", "10", and
                    // a Quant_H264 of 10 then matches at index 2, not at index 0 where the device
                    // listed it.
                    quantsreverse = new string[quants.Length];
                    for (int i = 0; i < quants.Length; i++)
                        quantsreverse[quants.Length - 1 - i] = quants[i];
                    // The selection loop runs over the reversed list, so selvalIndex points into
                    // the displayed order, not the device order.
                    sd.SetValues(quantsreverse);
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.Quant_H264.ToString())
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "Quant_H264";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Качество H264";
                    sd.enPath = "Video.H264 quality";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The MJPEG list is reversed the same way. A single-entry list such as "5" is
                    // unchanged by the reversal, and a quantizer of 5 selects index 0.
                    quants = vo.PossibleQuant_MJPEG.Split(new char[1] { ',' });
                    quantsreverse = new string[quants.Length];
                    for (int i = 0; i < quants.Length; i++)
                        quantsreverse[quants.Length - 1 - i] = quants[i];
                    sd.SetValues(quantsreverse);
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.Quant_MJPEG.ToString())
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "Quant_MJPEG";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Качество MJPEG";
                    sd.enPath = "Video.MJPEG quality";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // quants and quantsreverse are both reassigned for each codec, so no entries
                    // carry over from the previous codec's list even when the lengths differ.
                    quants = vo.PossibleQuant_MPEG4.Split(new char[1] { ',' });
                    quantsreverse = new string[quants.Length];
                    for (int i = 0; i < quants.Length; i++)
                        quantsreverse[quants.Length - 1 - i] = quants[i];
                    sd.SetValues(quantsreverse);
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.Quant_MPEG4.ToString())
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "Quant_MPEG4";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Качество MPEG4";
                    sd.enPath = "Video.MPEG4 quality";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // For 3GPP the same reversal applies. An empty PossibleQuant_G3PP gives one
                    // empty entry, which the reversal keeps, and nothing is selected.
                    quants = vo.PossibleQuant_G3PP.Split(new char[1] { ',' });
                    quantsreverse = new string[quants.Length];
                    for (int i = 0; i < quants.Length; i++)
                        quantsreverse[quants.Length - 1 - i] = quants[i];
                    sd.SetValues(quantsreverse);
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.Quant_G3PP.ToString())
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "Quant_3GPP";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Качество 3GPP";
                    sd.enPath = "Video.3GPP quality";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // Bitrates are matched as the device's own strings, not as numbers.
                    sd.values = vo.PossibleBitrate_string_H264.Split(new char[1] { ',' });
                    // Worked example: PossibleBitrate_string_H264 "512k,1M,2M" with
                    // Bitrate_string_H264 "1M" selects index 1. Both sides are device strings, so
                    // the match needs the device to spell the current bitrate exactly as it does
                    // in its list.
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.Bitrate_string_H264)
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "Bitrate_H264";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Битрейт H264";
                    sd.enPath = "Video.H264 bitrate";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = vo.PossibleBitrate_string_MJPEG.Split(new char[1] { ',' });
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.Bitrate_string_MJPEG)
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "Bitrate_MJPEG";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Битрейт MJPEG";
                    sd.enPath = "Video.MJPEG bitrate";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The MPEG4 and 3GPP bitrate items follow the same split-and-match rule. A
                    // null current bitrate string matches nothing, and the item keeps its full
                    // list with no selection.
                    sd.values = vo.PossibleBitrate_string_MPEG4.Split(new char[1] { ',' });
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.Bitrate_string_MPEG4)
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "Bitrate_MPEG4";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Битрейт MPEG4";
                    sd.enPath = "Video.MPEG4 bitrate";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = vo.PossibleBitrate_string_G3PP.Split(new char[1] { ',' });
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.Bitrate_string_G3PP)
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "Bitrate_3GPP";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Битрейт 3GPP";
                    sd.enPath = "Video.3GPP bitrate";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // Convert.ToInt32 rounds a fractional value to the nearest even integer and
                    // throws OverflowException outside the Int32 range. That exception is wrapped
                    // by the catch.
                    sd.defval = System.Convert.ToInt32(vo.MaxCompression);
                    // Both compression limits and the current compression level are plain integer
                    // items with no minval or maxval. The template does not bound them, unlike the
                    // ports and the image controls.
                    sd.name = "MaxCompression";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Максимальное сжатие";
                    sd.enPath = "Video.Maximal compression";
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defval = System.Convert.ToInt32(vo.MinCompression);
                    sd.name = "MinCompression";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Минимальное сжатие";
                    sd.enPath = "Video.Minimal compression";
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defval = System.Convert.ToInt32(vo.CompressionLevel);
                    sd.name = "CompressionLevel";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Уровень сжатия";
                    sd.enPath = "Video.Compression level";
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The RTSP on/off flag and the RTSP port are separate items. The port item is
                    // added whether or not RTSP is enabled.
                    sd.Check = vo.RtspEnabled;
                    sd.name = "RTSP";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Использовать RTSP";
                    sd.enPath = "Video.Use RTSP";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The RTSP port default is converted with Convert.ToInt32, so it follows the
                    // same rounding and overflow rules as the compression values. Its lower limit
                    // of 1024 matches the HTTP port.
                    sd.defval = System.Convert.ToInt32(vo.RtspPort);
                    sd.minval = 1024;
                    // The RTSP port upper limit is 65532, below the 65535 used for other ports,
                    // which leaves room above the chosen port.
                    sd.maxval = 65532;
                    sd.name = "RTSPPort";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Порт RTSP";
                    sd.enPath = "Video.RTSP port";
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = vo.BLC;
                    sd.name = "BLC";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Компенсация встречной засветки";
                    sd.enPath = "Video.Backlight compensation";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // Standard cameras are offered only the two G.711 variants. Other subtypes
                    // also get G726 and Off, and G726 is displayed as "AMR". The value list and
                    // the name list must stay the same length and in the same order.
                    if (cameraSubtype == CameraSubtype.Standard)
                    {
                        // These lists are set with SetValues and SetValueNames, which take literal
                        // display text. The rate control and white balance items pass resource
                        // keys to SetLocalizedValueNames instead. Here only the Off label is
                        // localized, through Messages.Off.
                        sd.SetValues(new string[] { StreamFormat.PCMU.ToString(), StreamFormat.PCMA.ToString() });
                        sd.SetValueNames(new string[] { "G.711 u-law", "G.711 a-law" });
                    }
                    else
                    {
                        sd.SetValues(new string[] { StreamFormat.PCMU.ToString(), StreamFormat.PCMA.ToString(), StreamFormat.G726.ToString(), StreamFormat.Off.ToString() });
                        sd.SetValueNames(new string[] { "G.711 u-law", "G.711 a-law", "AMR", Messages.Off });
                    }

                    // If the device format is not among the offered values, for example G726
                    // reported by a Standard camera, no entry is selected.
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        // If AudioFormat is a StreamFormat, the match is by member name, because
                        // both sides are produced by ToString on that enum. For example, PCMA
                        // gives "PCMA" and selects index 1 in either variant.
                        if (sd.values[i] == vo.AudioFormat.ToString())
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    // The audio format item keeps the same name and group for both variants. Only
                    // its value list changes between Standard and other cameras.
                    sd.name = "AudioFormat";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Формат аудио";
                    sd.enPath = "Video.Audio format";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // Audio on/off is a flag separate from AudioFormat. On non-Standard cameras
                    // the format list also has an Off entry, so both items can describe audio as
                    // disabled at the same time.
                    sd.Check = vo.AudioOn;
                    sd.name = "AudioOn";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Аудио вкл/выкл";
                    sd.enPath = "Video.Audio on/off";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The lower-case values are the device tokens, and the capitalized strings are
                    // resource keys for the localized names. Both arrays must stay index-aligned.
                    sd.values = new string[] { "auto", "vbr", "cbr" };
                    // Unlike SetValueNames, this call receives keys such as "VBR" rather than
                    // final text. The delegate assignment before the collection region runs ahead
                    // of every such call in this method.
                    sd.SetLocalizedValueNames(new string[] { "Auto", "VBR", "CBR" });
                    // The match is case-sensitive, so "VBR" from the device would not select
                    // anything.
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.RateControl_H264)
                        {
                            sd.selvalIndex = i;
                            // The loop stops at the first match. Worked example: RateControl_H264
                            // "cbr" matches at index 2. A null rate control matches nothing and
                            // leaves the index the new object had.
                            break;
                        }
                    }
                    sd.name = "RateControl_H264";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Управление потоком H264";
                    sd.enPath = "Video.H264 rate control";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[] { "auto", "vbr", "cbr" };
                    sd.SetLocalizedValueNames(new string[] { "Auto", "VBR", "CBR" });
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.RateControl_MJPEG)
                        {
                            sd.selvalIndex = i;
                            break;
                        }
                    }
                    sd.name = "RateControl_MJPEG";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Управление потоком MJPEG";
                    sd.enPath = "Video.MJPEG rate control";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // Each codec's rate control gets its own fresh value and name arrays, so
                    // editing one codec's list here does not affect the others.
                    sd.values = new string[] { "auto", "vbr", "cbr" };
                    sd.SetLocalizedValueNames(new string[] { "Auto", "VBR", "CBR" });
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.RateControl_MPEG4)
                        {
                            sd.selvalIndex = i;
                            break;
                        }
                    }
                    sd.name = "RateControl_MPEG4";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Управление потоком MPEG4";
                    sd.enPath = "Video.MPEG4 rate control";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[] { "auto", "vbr", "cbr" };
                    sd.SetLocalizedValueNames(new string[] { "Auto", "VBR", "CBR" });
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.RateControl_G3PP)
                        {
                            sd.selvalIndex = i;
                            break;
                        }
                    }
                    sd.name = "RateControl_3GPP";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Управление потоком 3GPP";
                    sd.enPath = "Video.3GPP rate control";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.type = SettingsItemTypes.TypeBool;
                    // The device reports flip and mirror as text. Only the exact string "on"
                    // counts as enabled, and anything else, including null, shows as off.
                    if (vo.Flip == "on") sd.Check = true;
                    else sd.Check = false;
                    sd.name = "Flip";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Переворот";
                    sd.enPath = "Video.Flip";
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.type = SettingsItemTypes.TypeBool;
                    // Mirror follows the same exact-text rule as Flip. A device reporting "On"
                    // with a capital letter therefore shows mirror as off.
                    if (vo.Mirror == "on") sd.Check = true;
                    else sd.Check = false;
                    sd.name = "Mirror";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Отражение";
                    sd.enPath = "Video.Mirror";
                    tmpl.Add(sd);

                    // Unlike the other choice items, this one receives no values or names, only a
                    // selected index copied from LedIrLightingType. The index is not checked
                    // against any range here.
                    sd = new SettingsItemDescription();
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    sd.name = "LedIrLighting";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Режим светодиодной/инфракрасной подсветки";
                    sd.enPath = "Video.Led/IR lighting mode";
                    // The lighting mode is passed as a raw index with no value list, so the
                    // meaning of each index is left to the screen.
                    sd.selvalIndex = vo.LedIrLightingType;
                    tmpl.Add(sd);

                    // The indicator item is shown only when the device reports a value for it.
                    if (vo.LedIndicator.HasValue)
                    {
                        // When LedIndicator has no value, the item is left out entirely rather
                        // than shown as off. This differs from the RTSP authorization flags
                        // further down, which fall back to false.
                        sd = new SettingsItemDescription();
                        sd.type = SettingsItemTypes.TypeBool;
                        sd.name = "LedIndicator";
                        sd.group = "Video.";
                        sd.ruPath = "Видео.Включение/отключение индикации";
                        sd.enPath = "Video.Enabled/disabled indication";
                        sd.Check = vo.LedIndicator.Value;
                        tmpl.Add(sd);
                    }

                    // The audio gain item is offered only on the N372xx group, again as a raw
                    // index.
                    if (IsN37210Group)
                    {
                        // Where the other N372xx rule removes schedule items, this one adds an
                        // item for that group only. The gain is a raw index with no value list, so
                        // its range is not limited here.
                        sd = new SettingsItemDescription();
                        sd.type = SettingsItemTypes.TypeOneOfMany;
                        sd.name = "AudioInputGain";
                        sd.group = "Video.";
                        sd.ruPath = "Видео.Уровень усиления звука";
                        sd.enPath = "Video.Audio input gain";
                        sd.selvalIndex = vo.AudioGain;
                        tmpl.Add(sd);
                    }

                    // A new item is created before the model branch because the branch fills only
                    // values and names. The matching loop, name, group and type after the branch
                    // are shared by both variants.
                    sd = new SettingsItemDescription();

                    // N13100 is not offered the black-and-white white balance mode. All other
                    // models get six choices.
                    if (CamModel == N13100)
                    {
                        sd.SetValues(new string[] { "auto", "fluorescent", "incandescent", "sunny", "cloudy" });
                        sd.SetLocalizedValueNames(new string[] { "Auto", "Fluorescent", "Incandescent", "Sunny", "Cloudy" });
                    }
                    else
                    {
                        sd.SetValues(new string[] { "auto", "fluorescent", "incandescent", "sunny", "cloudy", "blackwhite" });
                        sd.SetLocalizedValueNames(new string[] { "Auto", "Fluorescent", "Incandescent", "Sunny", "Cloudy", "BlackAndWhite" });
                    }


                    // The first five entries are the same in both variants, so a device value such
                    // as "sunny" selects index 3 either way. "blackwhite" matches nothing in the
                    // five-entry variant and leaves the index the new object had.
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.WhiteBalance)
                        {
                            sd.selvalIndex = i;
                            break;
                        }
                    }
                    // The white balance item keeps one name and group for both variants, so a
                    // caller sees the same key with either five or six choices.
                    sd.name = "WhiteBalance";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Баланс белого";
                    sd.enPath = "Video.White balance";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The night mode list is the same for every model. Worked example: NightMode
                    // "off" selects index 2, while a capitalized "Off" matches nothing, as in the
                    // other case-sensitive lists.
                    sd.SetValues(new string[] { "auto", "on", "off" });
                    sd.SetLocalizedValueNames(new string[] { "Auto", "On", "Off" });
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        if (sd.values[i] == vo.NightMode)
                        {
                            sd.selvalIndex = i;
                            break;
                        }
                    }
                    sd.name = "NightMode";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Ночной режим";
                    sd.enPath = "Video.Night mode";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // This overall bitrate is an integer item with no limits, separate from the
                    // per-codec bitrate choice lists above. It is converted with the same
                    // Convert.ToInt32 rounding used for the compression values.
                    sd.defval = System.Convert.ToInt32(vo.Bitrate);
                    sd.name = "Bitrate";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Битрейт";
                    sd.enPath = "Video.Bitrate";
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The streaming ports accept 0 through 65535, a wider range than the 1024
                    // minimum used for the HTTP and RTSP ports, so 0 and low ports can be entered
                    // here.
                    sd.defval = vo.MPEGPort;
                    sd.name = "MPEG4AVPort";
                    // The item names are "MPEG4AVPort" and "MJPEGAVPort", while the properties are
                    // MPEGPort and MJPEGPort, so the keys do not follow the property names.
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Порт для MPEG4";
                    sd.enPath = "Video.MPEG4 port";
                    sd.minval = 0;
                    sd.maxval = 65535;
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defval = vo.MJPEGPort;
                    sd.minval = 0;
                    sd.maxval = 65535;
                    sd.name = "MJPEGAVPort";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Порт для MJPEG";
                    sd.enPath = "Video.MJPEG port";
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The general video authorization flag is copied directly. The per-codec RTSP
                    // flags after it are nullable and default to false when missing.
                    sd.Check = vo.ViewAuth;
                    sd.name = "ViewAuth";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Авторизация для видео";
                    sd.enPath = "Video.Video authorisation";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // A missing RTSP authorization flag is shown as off.
                    sd.Check = vo.ViewAuth_H264.HasValue ? vo.ViewAuth_H264.Value : false;
                    sd.name = "RTSPViewAuth_H264";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Авторизация для H264 по RTSP";
                    sd.enPath = "Video.Authorisation for H264 over RTSP";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = vo.ViewAuth_MPEG4.HasValue ? vo.ViewAuth_MPEG4.Value : false;
                    sd.name = "RTSPViewAuth_MPEG4";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Авторизация для MPEG4 по RTSP";
                    sd.enPath = "Video.Authorisation for MPEG4 over RTSP";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = vo.ViewAuth_MJPEG.HasValue ? vo.ViewAuth_MJPEG.Value : false;
                    sd.name = "RTSPViewAuth_MJPEG";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Авторизация для MJPEG по RTSP";
                    sd.enPath = "Video.Authorisation for MJPEG over RTSP";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = vo.ViewAuth_G3PP.HasValue ? vo.ViewAuth_G3PP.Value : false;
                    sd.name = "RTSPViewAuth_3GPP";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Авторизация для 3GPP по RTSP";
                    sd.enPath = "Video.Authorisation for 3GPP over RTSP";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // This fixed list of eight AMR rates is used for every model. The loop bound
                    // of 8 must match the array length.
                    sd.values = new string[] { "4.75k", "5.15k", "5.9k", "6.7k", "7.4k", "7.95k", "10.2k", "12.2k" };
                    // Worked example: AudioBitrate "7.4k" matches at index 4. The values are fixed
                    // strings, so a device reporting "7.40k" or "7.4K" selects nothing.
                    for (int i = 0; i < 8; i++)
                    {
                        if (sd.values[i] == vo.AudioBitrate)
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "AudioBitrate";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Битрейт аудио";
                    sd.enPath = "Video.Audio bitrate";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The duplex flag is the last Video item. Every item from the format choice
                    // down to here is added only when vo is not null.
                    sd.Check = vo.AudioFullDuplex;
                    sd.name = "AudioFullDuplex";
                    sd.group = "Video.";
                    sd.ruPath = "Видео.Полнодуплексный звук";
                    sd.enPath = "Video.Full duplex audio";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);
                }

                // When the image options are null, the whole Image group is skipped. This includes
                // the mains frequency item, even though that item takes its value from the video
                // options.
                if (isp != null)
                {
                    // Each image control is added only when the image options report support for
                    // it. The cast assumes the image options are of the N-series type.
                    if (((NSeriesImageOptions)isp).IsBrightnessSupported)
                    {
                        // Brightness, saturation and contrast are read from the interface
                        // directly, while sharpness, hue and exposure target are read through the
                        // NSeriesImageOptions cast. All six share the 0 to 99 range and appear
                        // only when their support flag is set.
                        sd = new SettingsItemDescription();
                        sd.defval = isp.Brightness;
                        sd.name = "Brightness";
                        sd.group = "Image.";
                        sd.ruPath = "Изображение.Яркость";
                        sd.enPath = "Image.Brightness";
                        sd.minval = 0;
                        // Image controls are edited on a scale from 0 to 99.
                        sd.maxval = 99;
                        sd.type = SettingsItemTypes.TypeInt;
                        tmpl.Add(sd);
                    }
                    if (((NSeriesImageOptions)isp).IsSaturationSupported)
                    {
                        sd = new SettingsItemDescription();
                        sd.defval = isp.Saturation;
                        sd.name = "Saturation";
                        sd.group = "Image.";
                        sd.ruPath = "Изображение.Насыщенность";
                        sd.enPath = "Image.Saturation";
                        sd.minval = 0;
                        sd.maxval = 99;
                        sd.type = SettingsItemTypes.TypeInt;
                        tmpl.Add(sd);
                    }
                    if (((NSeriesImageOptions)isp).IsContrastSupported)
                    {
                        sd = new SettingsItemDescription();
                        sd.defval = isp.Contrast;
                        sd.name = "Contrast";
                        sd.group = "Image.";
                        sd.ruPath = "Изображение.Контраст";
                        sd.enPath = "Image.Contrast";
                        sd.minval = 0;
                        sd.maxval = 99;
                        sd.type = SettingsItemTypes.TypeInt;
                        tmpl.Add(sd);
                    }
                    if (((NSeriesImageOptions)isp).IsSharpnessSupported)
                    {
                        sd = new SettingsItemDescription();
                        sd.defval = ((NSeriesImageOptions)isp).Sharpness;
                        sd.name = "Sharpness";
                        sd.group = "Image.";
                        sd.ruPath = "Изображение.Резкость";
                        sd.enPath = "Image.Sharpness";
                        sd.minval = 0;
                        sd.maxval = 99;
                        sd.type = SettingsItemTypes.TypeInt;
                        tmpl.Add(sd);
                    }
                    if (((NSeriesImageOptions)isp).IsHueSupported)
                    {
                        sd = new SettingsItemDescription();
                        sd.defval = ((NSeriesImageOptions)isp).Hue;
                        sd.name = "Hue";
                        sd.group = "Image.";
                        sd.ruPath = "Изображение.Тон";
                        sd.enPath = "Image.Hue";
                        sd.minval = 0;
                        sd.maxval = 99;
                        sd.type = SettingsItemTypes.TypeInt;
                        tmpl.Add(sd);
                    }
                    if (((NSeriesImageOptions)isp).IsExpTargetSupported)
                    {
                        sd = new SettingsItemDescription();
                        // The exposure target is another 0 to 99 level. Its item name "ExpTarget"
                        // is distinct from the megapixel "Exposure" item further down, which is a
                        // list of auto and manual modes rather than a level.
                        sd.defval = ((NSeriesImageOptions)isp).ExpTarget;
                        sd.name = "ExpTarget";
                        sd.group = "Image.";
                        sd.ruPath = "Изображение.Экспозиция";
                        sd.enPath = "Image.Exposition";
                        sd.minval = 0;
                        sd.maxval = 99;
                        sd.type = SettingsItemTypes.TypeInt;
                        tmpl.Add(sd);
                    }

                    sd = new SettingsItemDescription();
                    // The values use the device spellings "50Hz" and "60Hz", while "Freq50" and
                    // "Freq60" are resource keys. Both arrays must keep the three positions that
                    // the switch below relies on.
                    sd.SetValues(new string[] { "auto", "50Hz", "60Hz" });
                    sd.SetLocalizedValueNames(new string[] { "Auto", "Freq50", "Freq60" });
                    // Megapixel cameras report the mains frequency as a string matching these
                    // values. Other cameras report a byte where 0 means auto and 50 or 60 means
                    // that frequency. For example, a byte of 60 selects index 2 ("60Hz"). Any
                    // other byte leaves nothing selected.
                    if (cameraSubtype == NSeries.CameraSubtype.Megapixel)
                    {
                        // Megapixel example: Lighting_string "50Hz" matches index 1. The
                        // comparison is exact, so "50hz" selects nothing. Both branches read from
                        // vo, so this Image item also depends on the video options.
                        for (int i = 0; i < 3; i++)
                        {
                            if (vo.Lighting_string == sd.values[i]) sd.selvalIndex = i;
                        }
                    }
                    else
                    {
                        switch (vo.Lighting)
                        {
                            case 0: sd.selvalIndex = 0; break;
                            case 50: sd.selvalIndex = 1; break;
                            case 60: sd.selvalIndex = 2; break;
                        }
                    }
                    // The item name "Lightning" is the key used for this setting and is kept as
                    // written.
                    sd.name = "Lightning";
                    // The "Image." group is used for this item on every subtype, even though its
                    // value comes from vo.
                    sd.group = "Image.";
                    sd.ruPath = "Изображение.Частота освещения";
                    sd.enPath = "Image.Lightning frequency";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    // The slow shutter, gain, exposure and shutter speed items are added only for
                    // megapixel cameras, and only inside the Image group, so they also need the
                    // image options to be non-null.
                    if (cameraSubtype == NSeries.CameraSubtype.Megapixel)
                    {
                        sd = new SettingsItemDescription();
                        sd.Check = ((NSeriesImageOptions)isp).SlowShutter;
                        sd.name = "SlowShutter";
                        sd.group = "Image.";
                        sd.ruPath = "Изображение.Плавный затвор";
                        sd.enPath = "Image.Slow shutter";
                        sd.type = SettingsItemTypes.TypeBool;
                        tmpl.Add(sd);

                        sd = new SettingsItemDescription();
                        sd.values = new string[10];
                        // Gain is offered as the strings "0" through "9", and the stored gain is
                        // used directly as the index. A gain outside 0 to 9 gives an index with no
                        // matching entry.
                        for (int i = 0; i < 10; i++) sd.values[i] = i.ToString();
                        // Worked example: a Gain of 7 selects "7". If Gain is a fractional type,
                        // Convert.ToInt32 rounds halves to even, so 4.5 selects "4".
                        sd.selvalIndex = System.Convert.ToInt32(((NSeriesImageOptions)isp).Gain);
                        sd.name = "Gain";
                        sd.group = "Image.";
                        sd.ruPath = "Изображение.Усиление";
                        sd.enPath = "Image.Gain";
                        sd.type = SettingsItemTypes.TypeOneOfMany;
                        tmpl.Add(sd);

                        sd = new SettingsItemDescription();
                        sd.values = new string[3];
                        sd.values[0] = "auto";
                        sd.values[1] = "autofastshutter";
                        sd.values[2] = "manual";
                        sd.SetLocalizedValueNames(new string[] { "Auto", "AutoFastShutter", "Manual" });
                        // The loop has no break, but the three values differ, so at most one can
                        // match. Example: Exposure "autofastshutter" selects index 1, shown
                        // through the "AutoFastShutter" key.
                        for (int i = 0; i < 3; i++)
                        {
                            if (sd.values[i] == ((NSeriesImageOptions)isp).Exposure)
                            {
                                sd.selvalIndex = i;
                            }
                        }
                        sd.name = "Exposure";
                        sd.group = "Image.";
                        sd.ruPath = "Изображение.Выдержка";
                        sd.enPath = "Image.Exposure";
                        sd.type = SettingsItemTypes.TypeOneOfMany;
                        tmpl.Add(sd);

                        sd = new SettingsItemDescription();
                        // The stored shutter speed is used directly as an index into these six
                        // labels, so index 0 is "1/100" and index 5 is "1/4".
                        sd.values = new string[6] { "1/100", "1/50", "1/25", "1/10", "1/5", "1/4" };
                        // Worked example: a ShutterSpeed of 2 selects "1/25". A value of 6 or
                        // more, or a negative value, gives an index outside the six labels.
                        sd.selvalIndex = System.Convert.ToInt32(((NSeriesImageOptions)isp).ShutterSpeed);
                        sd.name = "ShutterSpeed";
                        sd.group = "Image.";
                        sd.ruPath = "Изображение.Скорость затвора";
                        sd.enPath = "Image.Shutter speed";
                        sd.type = SettingsItemTypes.TypeOneOfMany;
                        tmpl.Add(sd);
                    }
                }

                // The WiFi group is built only for the models for which wo was read. Its string
                // items share a maxlen of 32.
                if (wo != null)
                {
                    sd = new SettingsItemDescription();
                    // WiFi on/off and the WiFi DHCP flag are separate from the LAN flags in the
                    // Connection group and are read from the WiFi options only.
                    sd.Check = wo.WifiOn;
                    sd.name = "WifiOn";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Использовать WiFi";
                    sd.enPath = "WiFi.Use WiFi";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = wo.DHCPOn;
                    sd.name = "WF_DHCPOn";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Использовать DHCP";
                    sd.enPath = "WiFi.Use DHCP";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = wo.DHCPOn;
                    sd.name = "WF_AutoDNS";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Получать DNS по DHCP";
                    sd.enPath = "WiFi.Obtain DNS from DHCP";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The value "Managed" is shown through the "Client" key and "Ad-Hoc" through
                    // "AdHoc", so the displayed text differs from the device spelling.
                    sd.values = new string[2];
                    sd.values[0] = "Ad-Hoc";
                    sd.values[1] = "Managed";
                    sd.SetLocalizedValueNames(new string[] { "AdHoc", "Client" });
                    // ManagedType true selects "Managed" (index 1), and false selects "Ad-Hoc".
                    if (wo.ManagedType) sd.selvalIndex = 1;
                    else sd.selvalIndex = 0;
                    // "WF_Managed" keeps the WF_ prefix that every WiFi item name carries, which
                    // keeps these keys apart from the LAN items with similar labels, such as
                    // "DHCPOn" and "WF_DHCPOn".
                    sd.name = "WF_Managed";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Режим WiFi";
                    sd.enPath = "WiFi.WiFi mode";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The WiFi addressing strings are passed through as read with a limit of 32
                    // characters. The LAN addresses in the Connection group have no maxlen.
                    sd.defstrval = wo.IP;
                    sd.name = "WF_IP";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.IP адрес";
                    sd.enPath = "WiFi.IP address";
                    sd.maxlen = 32;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = wo.Subnet;
                    sd.name = "WF_Subnet";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Маска подсети";
                    sd.enPath = "WiFi.Subnet mask";
                    sd.maxlen = 32;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = wo.Gateway;
                    sd.name = "WF_Gateway";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Шлюз";
                    sd.enPath = "WiFi.Gateway";
                    sd.maxlen = 32;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = wo.DNS;
                    sd.name = "WF_DNS";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.DNS";
                    sd.enPath = "WiFi.DNS";
                    sd.maxlen = 32;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = wo.DNS2;
                    sd.name = "WF_DNS2";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Вспомогательный DNS";
                    sd.enPath = "WiFi.Secondary DNS";
                    sd.maxlen = 32;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The SSID shares the 32-character limit of the other WiFi strings and is
                    // passed through unchanged.
                    sd.defstrval = wo.SSID;
                    sd.name = "WF_SSID";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.SSID";
                    sd.enPath = "WiFi.SSID";
                    sd.maxlen = 32;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The passphrase and the key are separate items: WF_PWDSTR from WpaPhrase and
                    // WF_PWDHEX from WpaKey. Each has the 32-character limit, and both are in the
                    // template at once.
                    sd.defstrval = wo.WpaPhrase;
                    sd.name = "WF_PWDSTR";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.ASCII-пароль";
                    sd.enPath = "WiFi.ASCII password";
                    sd.maxlen = 32;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = wo.WpaKey;
                    sd.name = "WF_PWDHEX";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.HEX-пароль";
                    sd.enPath = "WiFi.HEX password";
                    sd.maxlen = 32;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defval = wo.SelectedAdapter;
                    sd.name = "WF_SelectedAdapter";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Номер адаптера";
                    sd.enPath = "WiFi.Interface number";
                    // Both limits are set to 0 for this item.
                    sd.minval = 0;
                    sd.maxval = 0;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // Worked example: AuthType "WPA2-PSK" matches index 3 and is shown through the
                    // "WPA2" key. The values use the device spellings, hyphens included, so
                    // "WPA2PSK" would select nothing.
                    sd.values = new string[4];
                    sd.values[0] = "Open";
                    sd.values[1] = "SharedKey";
                    sd.values[2] = "WPA-PSK";
                    sd.values[3] = "WPA2-PSK";
                    sd.SetLocalizedValueNames(new string[] { "OpenSystem", "SharedKey", "WPA", "WPA2" });
                    for (int i = 0; i < 4; i++)
                    {
                        if (sd.values[i] == wo.AuthType)
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "WF_AuthType";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Тип шифрования";
                    sd.enPath = "WiFi.Encryption type";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    // Unlike most choice items here, the WPA cipher list sets no display names.
                    // Worked example: WpaEncr "AES" selects index 1, and an unmatched value leaves
                    // the index the new object had.
                    sd.values[0] = "TKIP";
                    sd.values[1] = "AES";
                    for (int i = 0; i < 2; i++)
                    {
                        if (sd.values[i] == wo.WpaEncr)
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "WF_WPAEncr";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Тип шифрования WPA";
                    sd.enPath = "WiFi.WPA encryption type";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    sd.values[0] = "Ascii";
                    sd.values[1] = "Hex";
                    for (int i = 0; i < 2; i++)
                    {
                        // Worked example: WpaMethod "Hex" selects index 1. Like the cipher list,
                        // this item sets no display names, and the match is case-sensitive.
                        if (sd.values[i] == wo.WpaMethod)
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "WF_WPAMethod";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Тип ключа WPA";
                    sd.enPath = "WiFi.WPA key type";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    // WEP encryption comes from a single flag, so only these two states exist. The
                    // flag is independent of AuthType above, so the template can show WEP enabled
                    // alongside any authentication choice.
                    sd.values[0] = "NoSecurity";
                    sd.values[1] = "WEP";
                    sd.SetLocalizedValueNames(new string[] { "Off", "WEP" });
                    if (wo.WepEncr) sd.selvalIndex = 1;
                    else sd.selvalIndex = 0;
                    sd.name = "WF_WEPEncr";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Шифрование WEP";
                    sd.enPath = "WiFi.WEP encryption";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    // WepLong true selects "128bit" (index 1) and false selects "64bit". The
                    // display names come from the "Wep64" and "Wep128" keys.
                    sd.values[0] = "64bit";
                    sd.values[1] = "128bit";
                    sd.SetLocalizedValueNames(new string[] { "Wep64", "Wep128" });
                    if (wo.WepLong) sd.selvalIndex = 1;
                    else sd.selvalIndex = 0;
                    sd.name = "WF_WEPLong";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Длина ключа WEP";
                    sd.enPath = "WiFi.WEP key length";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    sd.values[0] = "Hex";
                    sd.values[1] = "Ascii";
                    // This list puts Hex first, so WepHexMode true selects index 0. This is the
                    // reverse of the Ascii/Hex order used for WPA above.
                    if (wo.WepHexMode) sd.selvalIndex = 0;
                    else sd.selvalIndex = 1;
                    sd.name = "WF_WEPHexMethod";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Тип ключа WEP";
                    sd.enPath = "WiFi.WEP key type";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.type = SettingsItemTypes.TypeInt;
                    sd.name = "WF_WEPActKey";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Номер ключа WEP";
                    sd.enPath = "WiFi.WEP key number";
                    sd.minval = 0;
                    // The active WEP key number ranges from 0 to 3, matching the four keys below.
                    sd.maxval = 3;
                    sd.defval = wo.WepActiveKey;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.type = SettingsItemTypes.TypeInt;
                    sd.name = "WF_WEPKey0";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Ключ WEP #0";
                    sd.enPath = "WiFi.WEP key #0";
                    sd.maxlen = 65;
                    sd.defstrval = wo.WepKey0;

                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.type = SettingsItemTypes.TypeInt;
                    sd.name = "WF_WEPKey1";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Ключ WEP #1";
                    sd.enPath = "WiFi.WEP key #1";
                    sd.maxlen = 65;
                    sd.defstrval = wo.WepKey1;

                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.type = SettingsItemTypes.TypeInt;
                    sd.name = "WF_WEPKey2";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Ключ WEP #2";
                    sd.enPath = "WiFi.WEP key #2";
                    sd.maxlen = 65;
                    sd.defstrval = wo.WepKey2;

                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.type = SettingsItemTypes.TypeInt;
                    sd.name = "WF_WEPKey3";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Ключ WEP #3";
                    sd.enPath = "WiFi.WEP key #3";
                    sd.maxlen = 65;
                    sd.defstrval = wo.WepKey3;

                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.type = SettingsItemTypes.TypeInt;
                    sd.name = "WF_WEPPass";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.Пароль WEP";
                    sd.enPath = "WiFi.WEP password";
                    sd.maxlen = 65;
                    sd.defstrval = wo.WepPass;

                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The WiFi MAC is formatted with ByteToStr and a null second argument, a
                    // different helper from the one used for the LAN MAC in the Connection group.
                    sd.defstrval = ToolsClass.ByteToStr(wo.MAC, null);
                    sd.name = "WF_MAC";
                    sd.group = "WiFi.";
                    sd.ruPath = "WiFi.MAC адрес";
                    sd.enPath = "WiFi.MAC address";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);
                }

                // The FTP group is built whenever the FTP reader returns an object. Its string
                // items share a maxlen of 32.
                if (fo != null)
                {
                    sd = new SettingsItemDescription();
                    // FTP on/off, passive mode, periodic mode and alarm recording are copied
                    // straight from the FTP options. The trigger flags that follow are also copied
                    // as read and do not depend on these four.
                    sd.Check = fo.FTPOn;
                    sd.name = "FTPOn";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Использовать FTP";
                    sd.enPath = "FTP.Use FTP";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = fo.FtpPassive;
                    sd.name = "PassiveFTP";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Пассивный режим FTP";
                    sd.enPath = "FTP.Passive FTP";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = fo.PeriodicEnabled;
                    sd.name = "FTPPeriodicOn";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Периодический режим";
                    sd.enPath = "FTP.Periodic mode";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The FTPSave flag is published under the name "FTPAlarm" and labelled as
                    // recording on alarm, so the item name and the property name differ.
                    sd.Check = fo.FTPSave;
                    sd.name = "FTPAlarm";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Запись по тревоге";
                    sd.enPath = "FTP.Record on alarm";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    if (cameraSubtype == NSeries.CameraSubtype.Megapixel)
                    {
                        // Only the audio trigger is limited to megapixel cameras. The network
                        // loss, motion and sensor triggers after it are added for every model.
                        sd = new SettingsItemDescription();
                        sd.Check = fo.AudioTrigger;
                        sd.name = "FTPAudioTrigger";
                        sd.group = "FTP.";
                        sd.ruPath = "FTP.Запись по звуку";
                        sd.enPath = "FTP.Record on audio";
                        sd.type = SettingsItemTypes.TypeBool;
                        tmpl.Add(sd);
                    }

                    sd = new SettingsItemDescription();
                    sd.Check = fo.LossTrigger;
                    sd.name = "FTPNetworkTrigger";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Запись по потере сети";
                    sd.enPath = "FTP.Record on network loss";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = fo.MotionTrigger;
                    sd.name = "FTPMotionTrigger";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Запись по детекции";
                    sd.enPath = "FTP.Record on detection";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = fo.SensorTrigger;
                    sd.name = "FTPSensorTrigger";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Запись по сенсору";
                    sd.enPath = "FTP.Record on sensor";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The server address, paths and file names share a maxlen of 32. A longer
                    // value read from the device is still placed in defstrval whole.
                    sd.defstrval = fo.FtpUrl;
                    sd.maxlen = 32;
                    sd.name = "FTPUrl";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Адрес FTP сервера";
                    sd.enPath = "FTP.FTP server address";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = fo.FtpPath;
                    sd.maxlen = 32;
                    sd.name = "FTPPath";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Каталог для записи";
                    sd.enPath = "FTP.Recording path";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = fo.FileName;
                    sd.maxlen = 32;
                    sd.name = "FTPFileName";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Имя файла записи";
                    sd.enPath = "FTP.Recording file name";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = fo.PeriodImageName;
                    sd.maxlen = 32;
                    sd.name = "FTPPeriodicFileName";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Имя файла периодической записи";
                    sd.enPath = "FTP.Periodic recording file name";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = fo.PeriodPath;
                    sd.maxlen = 32;
                    sd.name = "FTPPeriodicPath";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Каталог для периодической записи";
                    sd.enPath = "FTP.Periodic recording path";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    // TotalHours is cast to int, which drops the fraction, and seconds are
                    // ignored. Worked example: 90 minutes gives "1:30", and a 45-second interval
                    // gives "0:0".
                    sd = new SettingsItemDescription();
                    // The interval is written as whole hours, a colon, then unpadded minutes. For
                    // example, 1 day 2 hours 5 minutes becomes "26:5", not "26:05".
                    sd.defstrval = ((int)fo.SendInterval.TotalHours).ToString() + ":" + fo.SendInterval.Minutes;
                    sd.maxlen = 32;
                    sd.name = "FTPPeriodicInterval";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Интервал периодической записи";
                    sd.enPath = "FTP.Periodic recording interval";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    sd.values[0] = "date";
                    sd.values[1] = "seq";
                    sd.SetLocalizedValueNames(new string[] { "DateTime", "SequenceNumber" });
                    // A FileSuffix other than "date" or "seq" leaves nothing selected here. The
                    // network storage suffixes further down instead fall back to "seq" for any
                    // value other than "date".
                    for (int i = 0; i < 2; i++)
                    {
                        if (sd.values[i] == fo.FileSuffix)
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "FTPSuffix";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Суффикс записи";
                    sd.enPath = "FTP.Record suffix";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    sd.values[0] = "always";
                    sd.values[1] = "schedule";
                    sd.SetLocalizedValueNames(new string[] { "Always", "Schedule" });
                    // ScheduledPeriod true selects "schedule" (index 1), and false selects
                    // "always".
                    if (fo.ScheduledPeriod)
                        sd.selvalIndex = 1;
                    else
                        sd.selvalIndex = 0;
                    sd.name = "FTPPeriodicSchedule";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Расписание периодической записи";
                    sd.enPath = "FTP.Periodic record schedule";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    sd.values[0] = "date";
                    sd.values[1] = "seq";
                    sd.SetLocalizedValueNames(new string[] { "DateTime", "SequenceNumber" });
                    for (int i = 0; i < 2; i++)
                    {
                        if (sd.values[i] == fo.PeriodSuffix)
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "FTPPeriodicSuffix";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Суффикс периодических записей";
                    sd.enPath = "FTP.Periodic record suffix";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    sd.values[0] = "jpeg";
                    sd.values[1] = "mpeg4";
                    sd.SetLocalizedValueNames(new string[] { "Image", "Video" });
                    // FtpVideo true selects video ("mpeg4", index 1), and false selects still
                    // images ("jpeg").
                    if (fo.FtpVideo) sd.selvalIndex = 1;
                    else sd.selvalIndex = 0;
                    sd.name = "FTPImageMode";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Тип записей";
                    sd.enPath = "FTP.Record type";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    if (cameraSubtype == NSeries.CameraSubtype.Megapixel)
                    {
                        // This item is megapixel-only. Its two values are fixed, so an FtpStream
                        // outside 0 and 1 gives an index with no matching entry.
                        sd = new SettingsItemDescription();
                        sd.values = new string[2];
                        sd.values[0] = "H264";
                        sd.values[1] = "MPEG4";
                        // The FTP stream number is used directly as the index, so 0 means H264 and
                        // 1 means MPEG4.
                        sd.selvalIndex = fo.FtpStream;
                        sd.name = "FTPVideoType";
                        sd.group = "FTP.";
                        sd.ruPath = "FTP.Формат видео";
                        sd.enPath = "FTP.Video format";
                        sd.type = SettingsItemTypes.TypeOneOfMany;
                        tmpl.Add(sd);
                    }

                    sd = new SettingsItemDescription();
                    // The FTP login and password are copied unchanged into defstrval, with the
                    // same 32-character limit as the other FTP strings.
                    sd.defstrval = fo.FtpUser;
                    sd.maxlen = 32;
                    sd.name = "FTPUser";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Имя пользователя FTP";
                    sd.enPath = "FTP.FTP login";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = fo.FtpPsw;
                    sd.maxlen = 32;
                    sd.name = "FTPPwd";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Пароль FTP";
                    sd.enPath = "FTP.FTP password";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    sd.values[0] = "always";
                    sd.values[1] = "schedule";
                    sd.SetLocalizedValueNames(new string[] { "Always", "Schedule" });
                    // ActionPeriod maps the same way as ScheduledPeriod above: true selects
                    // "schedule" (index 1) and false selects "always", using the same two values
                    // and keys.
                    if (fo.ActionPeriod) sd.selvalIndex = 1;
                    else sd.selvalIndex = 0;
                    sd.name = "FTPActionPeriod";
                    sd.group = "FTP.";
                    sd.ruPath = "FTP.Режим отправки по тревоге";
                    sd.enPath = "FTP.Send by alarm mode";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);
                }

                // The UPnP group exists only when uo was read and returned an object. The model
                // that skips the read never gets it.
                if (uo != null)
                {
                    sd = new SettingsItemDescription();
                    // The if/else gives the same result as copying the flag directly: Check ends
                    // up equal to UpnpOpn.
                    if (uo.UpnpOpn) sd.Check = true;
                    else sd.Check = false;
                    sd.name = "UPNPOn";
                    sd.group = "UPNP.";
                    sd.ruPath = "UPnP.Использовать UPnP";
                    sd.enPath = "UPnP.Use UPnP";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    if (uo.UpnpNatOpn) sd.Check = true;
                    else sd.Check = false;
                    sd.name = "UPNPNATOn";
                    sd.group = "UPNP.";
                    sd.ruPath = "UPnP.Проходить NAT";
                    sd.enPath = "UPnP.NAT traversal";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // All three UPnP ports accept 1024 through 65535. Unlike the RTSP port in the
                    // Video group, the UPnP RTSP port may go up to 65535.
                    sd.defval = uo.UpnpHTTP;
                    sd.name = "UPNPHTTPPort";
                    sd.group = "UPNP.";
                    sd.ruPath = "UPnP.Порт HTTP";
                    sd.enPath = "UPnP.HTTP Port";
                    sd.minval = 1024;
                    sd.maxval = 65535;
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defval = uo.UpnpHTTPS;
                    sd.name = "UPNPHTTPSPort";
                    sd.group = "UPNP.";
                    sd.ruPath = "UPnP.Порт HTTPS";
                    sd.enPath = "UPnP.HTTPS Port";
                    sd.minval = 1024;
                    sd.maxval = 65535;
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defval = uo.UpnpRTSP;
                    sd.name = "UPNPRTSPPort";
                    sd.group = "UPNP.";
                    sd.ruPath = "UPnP.Порт RTSP";
                    sd.enPath = "UPnP.RTSP Port";
                    sd.minval = 1024;
                    sd.maxval = 65535;
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);
                }

                // The Mail group is built whenever the mail reader returns an object. Most of its
                // string items use a maxlen of 32, with the message body as the exception.
                if (mo != null)
                {
                    sd = new SettingsItemDescription();
                    if (mo.MailEnabled) sd.Check = true;
                    else sd.Check = false;
                    sd.name = "MailOn";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.E-Mail вкл/выкл";
                    sd.enPath = "E-Mail.E-Mail on/off";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    if (mo.MailOnAlarm) sd.Check = true;
                    else sd.Check = false;
                    sd.name = "MailAlarm";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Отправка по тревоге";
                    sd.enPath = "E-Mail.Send on alarm";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    if (mo.FileAttach) sd.Check = true;
                    else sd.Check = false;
                    sd.name = "MailFileAttach";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Вложение";
                    sd.enPath = "E-Mail.Attachment";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The sender, receiver and server addresses are plain strings. The template
                    // gives them a length limit but no format check.
                    sd.defstrval = mo.FromMailAddr;
                    sd.name = "Sender";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Адрес отправителя";
                    sd.enPath = "E-Mail.Sender address";
                    sd.maxlen = 32;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = mo.ToMailAddr;
                    sd.maxlen = 32;
                    sd.name = "Receiver";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Адрес получателя";
                    sd.enPath = "E-Mail.Receiver address";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = mo.SmtpServer;
                    sd.name = "SMTPServer";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Адрес сервера SMTP";
                    sd.enPath = "E-Mail.SMTP server address";
                    sd.maxlen = 32;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defval = mo.SmtpPort;
                    sd.name = "SMTPPort";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Порт сервера SMTP";
                    sd.enPath = "E-Mail.SMTP server port";
                    // The SMTP port accepts any value from 1 through 65535. Unlike the HTTP and
                    // RTSP ports, ports below 1024 are allowed.
                    sd.minval = 1;
                    sd.maxval = 65535;
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = mo.SmtpUser;
                    sd.maxlen = 32;
                    sd.name = "SMTPLogin";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Имя пользователя SMTP";
                    sd.enPath = "E-Mail.SMTP login";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = mo.SmtpPassword;
                    sd.name = "SMTPPwd";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Пароль SMTP";
                    sd.enPath = "E-Mail.SMTP password";
                    sd.maxlen = 32;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The POP server, login and password are added regardless of AuthMode, so they
                    // appear even when the POP authorization item further down is off.
                    sd.defstrval = mo.Pop3Server;
                    sd.name = "POPServer";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Адрес сервера POP";
                    sd.enPath = "E-Mail.POP server address";
                    sd.maxlen = 32;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = mo.Pop3User;
                    sd.maxlen = 32;
                    sd.name = "POPLogin";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Имя пользователя POP";
                    sd.enPath = "E-Mail.POP login";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = mo.Pop3Password;
                    sd.name = "POPPwd";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Пароль POP";
                    sd.enPath = "E-Mail.POP password";
                    sd.maxlen = 32;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = mo.SubjectMail;
                    sd.maxlen = 32;
                    sd.name = "MessageSubject";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Тема письма";
                    sd.enPath = "E-Mail.Message subject";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = mo.TextMail;
                    // The message body allows up to 1024 characters, far more than the 32 allowed
                    // for the other mail strings.
                    sd.maxlen = 1024;
                    sd.name = "Message";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Текст письма";
                    sd.enPath = "E-Mail.Message text";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    if (mo.SSL) sd.Check = true;
                    else sd.Check = false;
                    sd.name = "SSLOn";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.SSL";
                    sd.enPath = "E-Mail.SSL";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    if (cameraSubtype == NSeries.CameraSubtype.Megapixel)
                    {
                        sd = new SettingsItemDescription();
                        // As in the FTP group, only the audio trigger is limited to megapixel
                        // cameras. Network loss, motion and sensor triggers appear for every
                        // model.
                        sd.Check = mo.AudioTrigger;
                        sd.name = "MailAudioTrigger";
                        sd.group = "Mail.";
                        sd.ruPath = "E-Mail.Отправка почты по звуку";
                        sd.enPath = "E-Mail.Send mail on audio trigger";
                        sd.type = SettingsItemTypes.TypeBool;
                        tmpl.Add(sd);
                    }

                    sd = new SettingsItemDescription();
                    sd.Check = mo.LossTrigger;
                    sd.name = "MailNetworkTrigger";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Отправка почты по потере сети";
                    sd.enPath = "E-Mail.Send mail on network loss";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = mo.MotionTrigger;
                    sd.name = "MailMotionTrigger";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Отправка почты по детекции";
                    sd.enPath = "E-Mail.Send mail on detection";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = mo.SensorTrigger;
                    sd.name = "MailSensorTrigger";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Отправка почты по сенсору";
                    sd.enPath = "E-Mail.Send mail on sensor";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // MailVideo is a plain flag here, whereas the FTP group presents its video
                    // choice as a jpeg/mpeg4 list.
                    sd.Check = mo.MailVideo;
                    sd.name = "MailVideo";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Записывать видео";
                    sd.enPath = "E-Mail.Record video";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = mo.FileName;
                    sd.maxlen = 32;
                    sd.name = "MailFileName";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Имя файла записи";
                    sd.enPath = "E-Mail.Record file name";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2] { "date", "seq" };
                    sd.SetLocalizedValueNames(new string[] { "DateTime", "SequenceNumber" });
                    // Worked example: FileSuffix "seq" selects index 1. Any other value, including
                    // null, leaves nothing selected.
                    for (int i = 0; i < 2; i++)
                    {
                        if (sd.values[i] == mo.FileSuffix)
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "MailSuffix";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Суффикс записи ";
                    sd.enPath = "E-Mail.Record suffix";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    // Worked example covering both authorization items: AuthMode "smtp" gives
                    // MailAuthOn true and MailAuthPOP false, "smtp-pop" gives both true, and
                    // "none" gives both false.
                    sd = new SettingsItemDescription();
                    // Any authorization mode other than exactly "none", including null, shows
                    // authorization as enabled.
                    if (mo.AuthMode == "none") sd.Check = false;
                    else sd.Check = true;
                    sd.name = "MailAuthOn";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Авторизация ";
                    sd.enPath = "E-Mail.Authorisation";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // POP authorization is shown only for the exact mode "smtp-pop".
                    if (mo.AuthMode == "smtp-pop") sd.Check = true;
                    else sd.Check = false;
                    sd.name = "MailAuthPOP";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Авторизация через POP";
                    sd.enPath = "E-Mail.POP authorisation";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    sd.values[0] = "always";
                    sd.values[1] = "schedule";
                    sd.SetLocalizedValueNames(new string[] { "Always", "Schedule" });
                    // The alarm sending mode follows the FTP mapping: ActionPeriod true selects
                    // "schedule" (index 1).
                    if (mo.ActionPeriod) sd.selvalIndex = 1;
                    else sd.selvalIndex = 0;
                    sd.name = "MailActionPeriod";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Режим отправки по тревоге";
                    sd.enPath = "E-Mail.Send by alarm mode";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = mo.PeriodicEnabled;
                    sd.name = "MailPeriodicEnabled";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Отправка периодических записей";
                    sd.enPath = "E-Mail.Send periodic records";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);


                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    sd.values[0] = "date";
                    sd.values[1] = "seq";
                    sd.SetLocalizedValueNames(new string[] { "DateTime", "SequenceNumber" });
                    for (int i = 0; i < 2; i++)
                    {
                        if (sd.values[i] == mo.PeriodicSuffix)
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "MailPeriodicSuffix";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Суффикс периодических записей";
                    sd.enPath = "E-Mail.Periodic records suffix";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // Here the scheduled-period flag is a plain check box. The FTP group presents
                    // its ScheduledPeriod as an always/schedule choice instead.
                    sd.Check = mo.ScheduledPeriod;
                    sd.name = "MailScheduledPeriod";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Использовать периодическое расписание";
                    sd.enPath = "E-Mail.Use periodical schedule";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // This uses the same "hours:minutes" form as the FTP interval, with total
                    // hours and unpadded minutes.
                    sd.defstrval = ((int)mo.SendInterval.TotalHours).ToString() + ":" + mo.SendInterval.Minutes;
                    // Worked example: an interval of exactly 2 hours gives "2:0", and 25 hours 10
                    // minutes gives "25:10".
                    sd.maxlen = 32;
                    sd.name = "MailSendInterval";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Интервал отправки почты";
                    sd.enPath = "E-Mail.Mail sending interval";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = mo.PeriodicImageName;
                    sd.maxlen = 32;
                    sd.name = "MailPeriodicFileName";
                    sd.group = "Mail.";
                    sd.ruPath = "E-Mail.Имя файла периодической записи";
                    sd.enPath = "E-Mail.Periodical recording file name";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);
                }

                // The Datetime group needs the time configuration. All of its items, including the
                // time zone list and its extra device call, are skipped when that read returns
                // null.
                if (to != null)
                {

                    sd = new SettingsItemDescription();
                    // Time from DHCP is a plain flag copied from the configuration and does not
                    // depend on the LAN DHCP flag.
                    sd.Check = to.UseDHCP;
                    sd.name = "DHCPTime";
                    sd.group = "Datetime.";
                    sd.ruPath = "Дата и время.Получать время по DHCP";
                    sd.enPath = "Date and time.Recieve time from DHCP";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The date and time is formatted with the current thread culture, so the text
                    // depends on the machine's regional settings.
                    sd.defstrval = to.Datetime.ToString();
                    sd.name = "DateTime";
                    sd.group = "Datetime.";
                    sd.ruPath = "Дата и время.Дата и время";
                    sd.enPath = "Date and time.Date and time";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The configured NTP server gets the 32-character limit used by the other
                    // address strings.
                    sd.defstrval = to.TimeServer;
                    sd.maxlen = 32;
                    sd.name = "NTPServer";
                    sd.group = "Datetime.";
                    sd.ruPath = "Дата и время.Адрес сервера NTP";
                    sd.enPath = "Date and time.NTP server address";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = to.TempServer;
                    // A maximum length of 0 is set for the current NTP server, which is reported
                    // by the device.
                    sd.maxlen = 0;
                    sd.name = "TempServer";
                    sd.group = "Datetime.";
                    sd.ruPath = "Дата и время.Текущий сервер NTP";
                    sd.enPath = "Date and time.Current NTP server";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[24];
                    // The choices are the strings "1" through "24", so index i stands for i+1
                    // hours.
                    for (int i = 1; i < 25; i++) sd.values[i - 1] = i.ToString();
                    // An interval of 23:59:59 stands for 24 hours and selects the last entry,
                    // "24". Otherwise the hour part is matched, so 06:00:00 selects index 5 ("6").
                    // An hour of 0 matches nothing.
                    if (to.UpdateInterval.Hour == 23 && to.UpdateInterval.Minute == 59 && to.UpdateInterval.Second == 59)
                    {
                        sd.selvalIndex = 23;
                    }
                    else
                    {
                        // Only Hour is compared, so 06:30:00 still selects "6". The loop has no
                        // break, but the 24 values are distinct, so at most one matches.
                        for (int i = 0; i < 24; i++)
                        {
                            if (sd.values[i] == to.UpdateInterval.Hour.ToString())
                            {
                                sd.selvalIndex = i;
                            }
                        }
                    }
                    sd.name = "UpdateInterval";
                    sd.group = "Datetime.";
                    sd.ruPath = "Дата и время.Частота обновления";
                    sd.enPath = "Date and time.Update interval";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[3];
                    // Worked example: DateFormat "dmy" selects index 2, shown through the
                    // "ddmmyyyy" key. The values are the device's three-letter codes.
                    sd.values[0] = "ymd";
                    sd.values[1] = "mdy";
                    sd.values[2] = "dmy";
                    sd.SetLocalizedValueNames(new string[] { "yyyymmdd", "mmddyyyy", "ddmmyyyy" });
                    for (int i = 0; i < 3; i++)
                    {
                        if (sd.values[i] == to.DateFormat)
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "DateFormat";
                    sd.group = "Datetime.";
                    sd.ruPath = "Дата и время.Формат даты";
                    sd.enPath = "Date and time.Date format";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[3];
                    sd.values[0] = "PC";
                    sd.values[1] = "NTP";
                    sd.values[2] = "None";
                    sd.SetLocalizedValueNames(new string[] { "PC", "NTP", "No" });
                    for (int i = 0; i < 2; i++)
                    {
                        if (sd.values[i] == to.SyncSource)
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.name = "SyncSource";
                    sd.group = "Datetime.";
                    sd.ruPath = "Дата и время.Метод синхронизации";
                    sd.enPath = "Date and time.Sync method";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The time zone values come from the device. Display names are the keys
                    // "GMT_0", "GMT_1" and so on by position, so the localized names are correct
                    // only if the resources follow the same order as this list.
                    sd.values = GetAvailableTimeZones();
                    // Example: with twelve zones, the names run from "GMT_0" to "GMT_11". A null
                    // array from GetAvailableTimeZones would throw at Length and be wrapped by the
                    // outer catch.
                    String[] localizednames = new string[sd.values.Length];
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        localizednames[i] = "GMT_" + i;
                    }
                    sd.SetLocalizedValueNames(localizednames);
                    for (int i = 0; i < sd.values.Length; i++)
                    {
                        // The loop stops at the first match, so duplicate zone strings select the
                        // earliest one.
                        if (sd.values[i] == to.TimeZone)
                        {
                            sd.selvalIndex = i;
                            break;
                        }
                    }
                    sd.name = "NTPTimeZone";
                    sd.group = "Datetime.";
                    sd.ruPath = "Дата и время.Часовой пояс для NTP";
                    sd.enPath = "Date and time.NTP time zone";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);
                }

                if (ul != null)
                {
                    sd = new SettingsItemDescription();
                    // The user list is built in two passes. The first counts the slots with a
                    // non-empty name or password, and the second fills an array of exactly that
                    // size. A slot is skipped only when both fields are empty, so an empty list
                    // yields a zero-length array.
                    int userCount = 0;
                    // A null username or password compares unequal to "", so such a slot counts as
                    // present, and concatenation turns the null into an empty segment. Both loops
                    // use the same test, which keeps the count and the fill in step.
                    for (int i = 0; i < ul.Count; i++)
                    {
                        if (!(ul[i].username == "") || !(ul[i].password == ""))
                        {
                            userCount++;
                        }
                    }
                    sd.values = new string[userCount];
                    int userIndex = 0;
                    for (int i = 0; i < ul.Count; i++)
                    {
                        // Worked example: slots ("admin","x"), ("",""), ("guest","") give
                        // userCount 2. The values become "admin:x:" and "guest::", each followed
                        // by the level text, and the empty middle slot is skipped.
                        if (!(ul[i].username == "") || !(ul[i].password == ""))
                        {
                            // Each entry is "username:password:level". A colon inside a name or
                            // password would make the entry ambiguous for any code that splits it
                            // back apart.
                            sd.values[userIndex++] = ul[i].username + ":" + ul[i].password + ":" + ul[i].level.ToString();
                        }
                    }
                    // The item is typed as a choice list, but no selvalIndex is set; the entries
                    // themselves carry the accounts.
                    sd.name = "UserList";
                    sd.group = "Users.";
                    sd.ruPath = "Пользователи.Список пользователей";
                    sd.enPath = "Users.User list";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);
                }

                // The two range items are added for every model. The per-codec entries after them
                // are megapixel-only.
                if (ro != null)
                {
                    sd = new SettingsItemDescription();
                    // The start of the RTP range is limited to 65532, and the end is limited from
                    // 1025 through 65535, so the range always has room for at least one port after
                    // its start.
                    sd.defval = ro.StartPort;
                    sd.name = "StartPort";
                    sd.group = "RTP.";
                    sd.ruPath = "RTP.Начало диапазона портов";
                    sd.enPath = "RTP.Port range beginning";
                    sd.minval = 1024;
                    sd.maxval = 65532;
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defval = ro.EndPort;
                    sd.name = "EndPort";
                    sd.group = "RTP.";
                    sd.ruPath = "RTP.Конец диапазона портов";
                    sd.enPath = "RTP.Port range end";
                    // These limits bound each item on its own; nothing here compares the start
                    // with the end.
                    sd.minval = 1025;
                    sd.maxval = 65535;
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);

                    // Per-codec RTP ports, TTL and multicast settings are listed only for
                    // megapixel cameras.
                    if (cameraSubtype == NSeries.CameraSubtype.Megapixel)
                    {
                        // Each codec gets a video port, an audio port, a TTL, a multicast flag and
                        // a multicast address, in that order. The ports range from 0 to 65535.
                        sd = new SettingsItemDescription();
                        sd.defval = ro.VideoPort_H264;
                        sd.name = "VideoPort_H264";
                        sd.group = "RTP.";
                        sd.ruPath = "RTP.Видео порт для H264";
                        sd.enPath = "RTP.H264 video port";
                        sd.minval = 0;
                        sd.maxval = 65535;
                        sd.type = SettingsItemTypes.TypeInt;
                        tmpl.Add(sd);

                        sd = new SettingsItemDescription();
                        sd.defval = ro.AudioPort_H264;
                        sd.name = "AudioPort_H264";
                        sd.group = "RTP.";
                        sd.ruPath = "RTP.Аудио порт для H264";
                        sd.enPath = "RTP.H264 audio port";
                        sd.minval = 0;
                        sd.maxval = 65535;
                        sd.type = SettingsItemTypes.TypeInt;
                        tmpl.Add(sd);

                        sd = new SettingsItemDescription();
                        sd.defval = ro.TTL_H264;
                        sd.name = "TTL_H264";
                        sd.group = "RTP.";
                        sd.ruPath = "RTP.TTL для H264";
                        sd.enPath = "RTP.TTL for H264 ";
                        sd.minval = 0;
                        // The TTL runs from 0 to 255, the range of the one-byte IP time-to-live
                        // field.
                        sd.maxval = 255;
                        sd.type = SettingsItemTypes.TypeInt;
                        tmpl.Add(sd);

                        sd = new SettingsItemDescription();
                        sd.Check = ro.MulticastOn_H264;
                        sd.name = "MulticastOn_H264";
                        sd.group = "RTP.";
                        sd.ruPath = "RTP.Мультикаст H264 вкл/выкл";
                        sd.enPath = "RTP.H264 multicast on/off";
                        sd.type = SettingsItemTypes.TypeBool;
                        tmpl.Add(sd);

                        sd = new SettingsItemDescription();
                        sd.defstrval = ro.MulticastIP_H264;
                        sd.name = "MulticastIP_H264";
                        sd.group = "RTP.";
                        sd.ruPath = "RTP.IP адрес мультикаста H264";
                        sd.enPath = "RTP.H264 multicast IP address";
                        sd.maxval = 25;
                        sd.type = SettingsItemTypes.TypeString;
                        tmpl.Add(sd);

                        sd = new SettingsItemDescription();
                        sd.defval = ro.VideoPort_MPEG4;
                        sd.name = "VideoPort_MPEG4";
                        sd.group = "RTP.";
                        sd.ruPath = "RTP.Видео порт для MPEG4";
                        sd.enPath = "RTP.MPEG4 video port";
                        sd.minval = 0;
                        sd.maxval = 65535;
                        sd.type = SettingsItemTypes.TypeInt;
                        tmpl.Add(sd);

                        sd = new SettingsItemDescription();
                        sd.defval = ro.AudioPort_MPEG4;
                        sd.name = "AudioPort_MPEG4";
                        sd.group = "RTP.";
                        sd.ruPath = "RTP.Аудио порт для MPEG4";
                        sd.enPath = "RTP.MPEG4 audio port";
                        sd.minval = 0;
                        sd.maxval = 65535;
                        sd.type = SettingsItemTypes.TypeInt;
                        tmpl.Add(sd);

                        sd = new SettingsItemDescription();
                        sd.defval = ro.TTL_MPEG4;
                        sd.name = "TTL_MPEG4";
                        sd.group = "RTP.";
                        sd.ruPath = "RTP.TTL для MPEG4";
                        sd.enPath = "RTP.TTL for MPEG4 ";
                        sd.minval = 0;
                        sd.maxval = 255;
                        sd.type = SettingsItemTypes.TypeInt;
                        tmpl.Add(sd);

                        sd = new SettingsItemDescription();
                        sd.Check = ro.MulticastOn_MPEG4;
                        sd.name = "MulticastOn_MPEG4";
                        sd.group = "RTP.";
                        sd.ruPath = "RTP.Мультикаст MPEG4 вкл/выкл";
                        sd.enPath = "RTP.MPEG4 multicast on/off";
                        sd.type = SettingsItemTypes.TypeBool;
                        tmpl.Add(sd);

                        sd = new SettingsItemDescription();
                        // The multicast address is passed as a string with a 25-character limit,
                        // the same length used for the PPPoE strings.
                        sd.defstrval = ro.MulticastIP_MPEG4;
                        sd.name = "MulticastIP_MPEG4";
                        sd.group = "RTP.";
                        sd.ruPath = "RTP.IP адрес мультикаста MPEG4";
                        sd.enPath = "RTP.MPEG4 multicast IP address";
                        sd.maxlen = 25;
                        sd.type = SettingsItemTypes.TypeString;
                        tmpl.Add(sd);

                        sd = new SettingsItemDescription();
                        sd.defval = ro.VideoPort_MJPEG;
                        sd.name = "VideoPort_MJPEG";
                        sd.group = "RTP.";
                        sd.ruPath = "RTP.Видео порт для MJPEG";
                        sd.enPath = "RTP.MJPEG video port";
                        sd.minval = 0;
                        sd.maxval = 65535;
                        sd.type = SettingsItemTypes.TypeInt;
                        tmpl.Add(sd);

                        sd = new SettingsItemDescription();
                        sd.defval = ro.AudioPort_MJPEG;
                        sd.name = "AudioPort_MJPEG";
                        sd.group = "RTP.";
                        sd.ruPath = "RTP.Аудио порт для MJPEG";
                        sd.enPath = "RTP.MJPEG audio port";
                        sd.minval = 0;
                        sd.maxval = 65535;
                        sd.type = SettingsItemTypes.TypeInt;
                        tmpl.Add(sd);

                        sd = new SettingsItemDescription();
                        sd.defval = ro.TTL_MJPEG;
                        sd.name = "TTL_MJPEG";
                        sd.group = "RTP.";
                        sd.ruPath = "RTP.TTL для MJPEG";
                        sd.enPath = "RTP.TTL for MJPEG ";
                        sd.minval = 0;
                        sd.maxval = 255;
                        sd.type = SettingsItemTypes.TypeInt;
                        tmpl.Add(sd);

                        sd = new SettingsItemDescription();
                        sd.Check = ro.MulticastOn_MJPEG;
                        sd.name = "MulticastOn_MJPEG";
                        sd.group = "RTP.";
                        sd.ruPath = "RTP.Мультикаст MJPEG вкл/выкл";
                        sd.enPath = "RTP.MJPEG multicast on/off";
                        sd.type = SettingsItemTypes.TypeBool;
                        tmpl.Add(sd);

                        sd = new SettingsItemDescription();
                        sd.defstrval = ro.MulticastIP_MJPEG;
                        sd.name = "MulticastIP_MJPEG";
                        sd.group = "RTP.";
                        sd.ruPath = "RTP.IP адрес мультикаста MJPEG";
                        sd.enPath = "RTP.MJPEG multicast IP address";
                        sd.maxlen = 25;
                        sd.type = SettingsItemTypes.TypeString;
                        tmpl.Add(sd);
                    }
                }

                if (no != null)
                {
                    // The OSD group appears whenever the OSD reader returns an object. The title
                    // text item has no length limit set here.
                    sd = new SettingsItemDescription();
                    // If the device does not report an on-screen display flag, it is shown as on.
                    sd.Check = no.OSDOn.HasValue ? no.OSDOn.Value : true;
                    sd.name = "OSDOn";
                    sd.group = "OSD.";
                    sd.ruPath = "OSD.Использовать OSD";
                    sd.enPath = "OSD.Use OSD";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = no.DateOn;
                    sd.name = "OSDDate";
                    sd.group = "OSD.";
                    sd.ruPath = "OSD.Отображать дату";
                    sd.enPath = "OSD.Display date ";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = no.Title;
                    sd.name = "Title";
                    sd.group = "OSD.";
                    sd.ruPath = "OSD.Текст примечания";
                    sd.enPath = "OSD.Title text";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    sd.values[0] = "top";
                    sd.values[1] = "bottom";
                    sd.SetLocalizedValueNames(new string[] { "Top", "Bottom" });
                    // PositionTop true selects "top" (index 0), and false selects "bottom".
                    if (no.PositionTop) sd.selvalIndex = 0;
                    else sd.selvalIndex = 1;
                    sd.name = "OSDPosition";
                    sd.group = "OSD.";
                    sd.ruPath = "OSD.Расположение";
                    sd.enPath = "OSD.Position";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    sd.values[0] = "black";
                    sd.values[1] = "white";
                    sd.SetLocalizedValueNames(new string[] { "Black", "White" });
                    sd.name = "OSDTextColor";
                    sd.group = "OSD.";
                    sd.ruPath = "OSD.Цвет текста";
                    sd.enPath = "OSD.Text color";
                    // Any text colour other than exactly "black" is shown as white.
                    if (no.TColor == "black") sd.selvalIndex = 0;
                    else sd.selvalIndex = 1;
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[3];
                    // Unlike the text colour, the background colour has no fallback: a value other
                    // than the three listed leaves nothing selected. Example: "transparent"
                    // selects index 2.
                    sd.values[0] = "black";
                    sd.values[1] = "white";
                    sd.values[2] = "transparent";
                    sd.SetLocalizedValueNames(new string[] { "Black", "White", "Transparent" });
                    sd.name = "OSDBackColor";
                    sd.group = "OSD.";
                    sd.ruPath = "OSD.Цвет фона";
                    sd.enPath = "OSD.Background color";
                    for (int i = 0; i < 3; i++)
                    {
                        if (sd.values[i] == no.BColor)
                        {
                            sd.selvalIndex = i;
                        }
                    }
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);
                }

                // These are the schedules fetched at the start under the same N372xx condition.
                // Each one is added only if the device returned it.
                if (!IsN37210Group)//not for N37xx and N372xxS
                {
                    // Each schedule item is added only when its read returned an object, so a null
                    // from one schedule read drops only that item. The order below is fixed,
                    // whatever order the reads ran in.
                    if (csFTPAlarmSend != null)
                    {
                        sd = new SettingsItemDescription();
                        // The schedule object itself is handed to the screen through varObj
                        // instead of being flattened into values.
                        sd.varObj = csFTPAlarmSend;
                        sd.name = "FTPAlarmSendSchedule";
                        sd.group = "Schedule.";
                        sd.ruPath = "Расписание.Расписание записи на FTP по тревоге";
                        sd.enPath = "Schedule.FTP alarm recording schedule";
                        sd.type = SettingsItemTypes.TypeCamSchedule;
                        tmpl.Add(sd);
                    }

                    if (csFTPAlarmPeriod != null)
                    {
                        sd = new SettingsItemDescription();
                        sd.varObj = csFTPAlarmPeriod;
                        sd.name = "FTPAlarmPeriodSchedule";
                        sd.group = "Schedule.";
                        sd.ruPath = "Расписание.Расписание периодической записи на FTP";
                        sd.enPath = "Schedule.FTP periodical recording schedule";
                        sd.type = SettingsItemTypes.TypeCamSchedule;
                        tmpl.Add(sd);
                    }

                    if (csSMTPAlarmSend != null)
                    {
                        sd = new SettingsItemDescription();
                        sd.varObj = csSMTPAlarmSend;
                        sd.name = "SMTPAlarmSendSchedule";
                        sd.group = "Schedule.";
                        sd.ruPath = "Расписание.Расписание отправки по SMTP по тревоге";
                        sd.enPath = "Schedule.SMTP alarm sending schedule";
                        sd.type = SettingsItemTypes.TypeCamSchedule;
                        tmpl.Add(sd);
                    }

                    if (csSMTPAlarmPeriod != null)
                    {
                        sd = new SettingsItemDescription();
                        sd.varObj = csSMTPAlarmPeriod;
                        sd.name = "SMTPAlarmPeriodSchedule";
                        sd.group = "Schedule.";
                        sd.ruPath = "Расписание.Расписание периодической отправки по SMTP";
                        sd.enPath = "Schedule.SMTP periodical sending schedule";
                        sd.type = SettingsItemTypes.TypeCamSchedule;
                        tmpl.Add(sd);
                    }

                    if (csAlarmOutSend != null)
                    {
                        sd = new SettingsItemDescription();
                        sd.varObj = csAlarmOutSend;
                        sd.name = "AlarmOutSendSchedule";
                        sd.group = "Schedule.";
                        sd.ruPath = "Расписание.Расписание тревожного выхода";
                        sd.enPath = "Schedule.Alarm out schedule";
                        sd.type = SettingsItemTypes.TypeCamSchedule;
                        tmpl.Add(sd);
                    }

                    if (csAlarmOutTimer != null)
                    {
                        sd = new SettingsItemDescription();
                        sd.varObj = csAlarmOutTimer;
                        sd.name = "AlarmOutTimerSchedule";
                        sd.group = "Schedule.";
                        sd.ruPath = "Расписание.Расписание таймера тревожного выхода";
                        sd.enPath = "Schedule.Alarm out timer schedule";
                        sd.type = SettingsItemTypes.TypeCamSchedule;
                        tmpl.Add(sd);
                    }

                    if (csHTTPEvent != null)
                    {
                        sd = new SettingsItemDescription();
                        sd.varObj = csHTTPEvent;
                        sd.name = "HTTPEventAlarmSendSchedule";
                        sd.group = "Schedule.";
                        sd.ruPath = "Расписание.Расписание HTTP события";
                        sd.enPath = "Schedule.HTTP event schedule";
                        sd.type = SettingsItemTypes.TypeCamSchedule;
                        tmpl.Add(sd);
                    }
                }

                // Network storage schedules are fetched here, late in the method rather than with
                // the other reads, under the same model condition used for the storage
                // configuration.
                if (cameraSubtype == CameraSubtype.Megapixel || CamModel == N1251 || CamModel == N1001 || CamModel == N6602)
                {
                    // These two reads happen only here, after most items have been added. If
                    // either one throws, the items already collected are lost, because the catch
                    // rethrows instead of returning the list.
                    csRecordAlarmSend = GetSchedule(ScheduleTypes.RecordAlarmSend);
                    csRecordRecordSend = GetSchedule(ScheduleTypes.RecordRecordSend);
                    if (csRecordAlarmSend != null)
                    {
                        sd = new SettingsItemDescription();
                        sd.varObj = csRecordAlarmSend;
                        sd.name = "RecordAlarmSendSchedule";
                        sd.group = "Schedule.";
                        sd.ruPath = "Расписание.Расписание записи на сетевой диск по тревоге";
                        sd.enPath = "Schedule.Network storage alarm recording schedule";
                        sd.type = SettingsItemTypes.TypeCamSchedule;
                        tmpl.Add(sd);
                    }
                    if (csRecordRecordSend != null)
                    {
                        sd = new SettingsItemDescription();
                        sd.varObj = csRecordRecordSend;
                        sd.name = "RecordRecordSendSchedule";
                        sd.group = "Schedule.";
                        sd.ruPath = "Расписание.Расписание периодической записи на сетевой диск";
                        sd.enPath = "Schedule.Network storage periodical recording schedule";
                        sd.type = SettingsItemTypes.TypeCamSchedule;
                        tmpl.Add(sd);
                    }
                }

                // Memory card and LED schedules are read only for megapixel cameras outside the
                // N372xx group.
                if (cameraSubtype == CameraSubtype.Megapixel && !IsN37210Group)
                {
                    // Memory card and LED schedules are read only here. The condition excludes the
                    // N372xx group even for megapixel cameras, matching the earlier schedule reads
                    // that also skip that group.
                    csMemoryAlarmSend = GetSchedule(ScheduleTypes.MemoryAlarmSend);
                    csMemoryPeriodAlarmSend = GetSchedule(ScheduleTypes.MemoryPeriodicalSend);
                    csLEDAlarmSend = GetSchedule(ScheduleTypes.LEDAlarmSend);
                    if (csMemoryAlarmSend != null)
                    {
                        sd = new SettingsItemDescription();
                        sd.varObj = csMemoryAlarmSend;
                        sd.name = "MemoryAlarmSendSchedule";
                        sd.group = "Schedule.";
                        sd.ruPath = "Расписание.Расписание записи на карту памяти по тревоге";
                        sd.enPath = "Schedule.Memory card alarm recording schedule";
                        sd.type = SettingsItemTypes.TypeCamSchedule;
                        tmpl.Add(sd);
                    }

                    if (csMemoryPeriodAlarmSend != null)
                    {
                        sd = new SettingsItemDescription();
                        sd.varObj = csMemoryPeriodAlarmSend;
                        sd.name = "MemoryPeriodicalSendSchedule";
                        sd.group = "Schedule.";
                        sd.ruPath = "Расписание.Расписание периодической записи на карту памяти";
                        sd.enPath = "Schedule.Memory card periodical recording schedule";
                        sd.type = SettingsItemTypes.TypeCamSchedule;
                        tmpl.Add(sd);
                    }

                    if (csLEDAlarmSend != null)
                    {
                        sd = new SettingsItemDescription();
                        sd.varObj = csLEDAlarmSend;
                        sd.name = "LEDAlarmSendSchedule";
                        sd.group = "Schedule.";
                        sd.ruPath = "Расписание.Расписание тревоги светодиодов";
                        sd.enPath = "Schedule.LED alarm schedule";
                        sd.type = SettingsItemTypes.TypeCamSchedule;
                        tmpl.Add(sd);
                    }
                }

                // The NetStorage group comes after all the schedule items, so the storage settings
                // follow their schedules in the list. It exists only for models in the read
                // condition near the top.
                if (ns != null)
                {
                    sd = new SettingsItemDescription();
                    // On/off, alarm reaction, video recording and recording are copied directly.
                    // Network loss, sensor and motion triggers are added for every model that has
                    // storage.
                    sd.Check = ns.On;
                    sd.name = "NetStorEnabled";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Использовать сетевой диск";
                    sd.enPath = "Network storage.Use network storage";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = ns.AlarmReact;
                    sd.name = "NetStorAlarm";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Запись по тревоге";
                    sd.enPath = "Network storage.Record on alarm";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = ns.VideoRecord;
                    sd.name = "NetStorVideo";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Запись видео";
                    sd.enPath = "Network storage.Video recording";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = ns.RecordEnabled;
                    sd.name = "NetStorRecord";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Запись";
                    sd.enPath = "Network storage.Recording";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    sd.values[0] = "always";
                    sd.values[1] = "period";
                    sd.SetLocalizedValueNames(new string[] { "Always", "Schedule" });
                    // Periodical true selects "period" (index 1). The displayed name for that
                    // value is the "Schedule" resource.
                    if (ns.Periodical) sd.selvalIndex = 1;
                    else sd.selvalIndex = 0;
                    sd.name = "NetStorPeriodical";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Запись по тревоге периодами";
                    sd.enPath = "Network storage.Periodical alarm recording";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    sd.values[0] = "always";
                    sd.values[1] = "period";
                    sd.SetLocalizedValueNames(new string[] { "Always", "Schedule" });
                    if (ns.RecordPeriodical) sd.selvalIndex = 1;
                    else sd.selvalIndex = 0;
                    sd.name = "NetStorRecordPeriodical";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Запись периодами";
                    sd.enPath = "Network storage.Periodical recording";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    if (cameraSubtype == NSeries.CameraSubtype.Megapixel)
                    {
                        sd = new SettingsItemDescription();
                        // Network storage is also read for the named models in the read condition,
                        // which need not be megapixel, so this inner check keeps the audio trigger
                        // off those models.
                        sd.Check = ns.AlarmAudio;
                        sd.name = "NetStorAudio";
                        sd.group = "NetStorage.";
                        sd.ruPath = "Сетевой диск.Запись по звуку";
                        sd.enPath = "Network storage.Record on audio trigger";
                        sd.type = SettingsItemTypes.TypeBool;
                        tmpl.Add(sd);
                    }

                    sd = new SettingsItemDescription();
                    // The AlarmBuffer flag is published under the name "NetStorLoss" and labelled
                    // as recording on network loss.
                    sd.Check = ns.AlarmBuffer;
                    sd.name = "NetStorLoss";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Запись по потере сети";
                    sd.enPath = "Network storage.Record on network loss";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = ns.AlarmSensor;
                    sd.name = "NetStorSensor";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Запись по сенсору";
                    sd.enPath = "Network storage.Record on sensor";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = ns.AlarmMotion;
                    sd.name = "NetStorMotion";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Запись по детектору";
                    sd.enPath = "Network storage.Record on detector";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    // The names are resource keys: "cifs" is shown through "WindowsNet" and "nfs"
                    // through "UnixNet".
                    sd.values[0] = "cifs";
                    sd.values[1] = "nfs";
                    sd.SetLocalizedValueNames(new string[] { "WindowsNet", "UnixNet" });
                    // Any file system type other than exactly "cifs" is shown as NFS.
                    if (ns.FsType == "cifs") sd.selvalIndex = 0;
                    else sd.selvalIndex = 1;
                    sd.name = "FSType";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Тип сетевой ФС";
                    sd.enPath = "Network storage.Network FS type";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The storage path, login, password and file names carry no maxlen, unlike the
                    // FTP and mail strings, so the template does not limit their length.
                    sd.defstrval = ns.Path;
                    sd.name = "NetStorPath";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Каталог на сетевом диске";
                    sd.enPath = "Network storage.Network storage directory";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = ns.Workgroup;
                    sd.name = "NetStorWorkgroup";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Имя пользователя сетевого диска";
                    sd.enPath = "Network storage.Network storage login";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = ns.Login;
                    sd.name = "NetStorLogin";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Имя пользователя сетевого диска";
                    sd.enPath = "Network storage.Network storage login";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = ns.Password;
                    sd.name = "NetStorPass";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Пароль сетевого диска";
                    sd.enPath = "Network storage.Network storage password";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = ns.AlarmFile;
                    sd.name = "NetStorAlarmFile";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Имя записи по тревоге";
                    sd.enPath = "Network storage.Alarm record name";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    // Example: an AlarmSuffix of null or "seq" selects index 1. Only the exact
                    // "date" selects index 0.
                    sd.values[0] = "date";
                    sd.values[1] = "seq";
                    sd.SetLocalizedValueNames(new string[] { "DateTime", "SequenceNumber" });
                    // Any suffix other than exactly "date" is shown as a sequence number.
                    if (ns.AlarmSuffix == "date") sd.selvalIndex = 0;
                    else sd.selvalIndex = 1;
                    sd.name = "NetStorAlarmSuffix";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Суффикс записи по тревоге";
                    sd.enPath = "Network storage.Alarm record suffix";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = ns.RecordFile;
                    sd.name = "NetStorRecordName";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Имя записи";
                    sd.enPath = "Network storage.Record name";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.values = new string[2];
                    sd.values[0] = "date";
                    sd.values[1] = "seq";
                    sd.SetLocalizedValueNames(new string[] { "DateTime", "SequenceNumber" });
                    if (ns.RecordSuffix == "date") sd.selvalIndex = 0;
                    else sd.selvalIndex = 1;
                    sd.name = "NetStorRecordSuffix";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Суффикс записей";
                    sd.enPath = "Network storage.Record suffix";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The twelve values are generated rather than listed: i = 0 gives "5" and i =
                    // 11 gives "60".
                    sd.values = new string[12];
                    for (int i = 0; i < 12; i++)
                    {
                        // The record length choices are "5" through "60" in steps of 5 (index i
                        // gives (i+1)*5). A record time that is not a multiple of 5 within that
                        // range leaves nothing selected.
                        sd.values[i] = ((i + 1) * 5).ToString();
                        // Example: RecordTime 15 matches "15" at i = 2. The comparison runs while
                        // the array is still being filled, which works because each entry is
                        // written just before it is compared.
                        if (sd.values[i] == ns.RecordTime.ToString())
                        {
                            sd.selvalIndex = i;
                        }
                    }

                    sd.name = "NetStorRecordTime";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Длительность записи";
                    sd.enPath = "Network storage.Record length";
                    sd.type = SettingsItemTypes.TypeOneOfMany;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The total size must be between 1 and 100, and a single record between 1 and
                    // 50. The total size is converted with Convert.ToInt32, which rounds and can
                    // throw on overflow.
                    sd.defval = System.Convert.ToInt32(ns.RecordFullSize);

                    sd.name = "NetStorAllRecordsSize";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Общий размер записей";
                    sd.enPath = "Network storage.Total records size";
                    sd.minval = 1;
                    sd.maxval = 100;
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The record size is a plain integer default. Unlike the total size, it is not
                    // passed through Convert.ToInt32.
                    sd.defval = ns.RecordSize;
                    sd.name = "NetStorRecordSize";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Размер записи";
                    sd.enPath = "Network storage.Record size";
                    sd.minval = 1;
                    sd.maxval = 50;
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The pre-alarm, post-alarm and interval items have no minval or maxval, so
                    // the template places no bounds on them.
                    sd.defval = ns.PreAlarm;
                    sd.name = "NetStorPreAlarm";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Предбуфер записи";
                    sd.enPath = "Network storage.PreAlarm";
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defval = ns.PostAlarm;
                    sd.name = "NetStorPostAlarm";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Постбуфер записи";
                    sd.enPath = "Network storage.PostAlarm";
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defval = ns.Interval;
                    sd.name = "NetStorInterval";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Интервал";
                    sd.enPath = "Network storage.Interval";
                    sd.type = SettingsItemTypes.TypeInt;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // The trigger condition is passed on as free text, with no value list or
                    // length limit.
                    sd.defstrval = ns.TriggerCondition;
                    sd.name = "NetStorTriggerCondition";
                    sd.group = "NetStorage.";
                    sd.ruPath = "Сетевой диск.Условие срабатывания события";
                    sd.enPath = "Network storage.Trigger Condition";
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);
                }

                // The MemoryCard group needs the memory card configuration object, and inside it
                // each field decides whether its own item appears.
                if (mc != null)
                {
                    // Each memory card item appears only when the device reports that field, so
                    // older firmware without a field shows no item for it.
                    if (mc.Enabled.HasValue)
                    {
                        sd = new SettingsItemDescription();
                        sd.Check = mc.Enabled.Value;
                        sd.name = "MemoryCardEnabled";
                        sd.group = "MemoryCard.";
                        sd.ruPath = "Карта памяти. Доступность карты памяти";
                        sd.enPath = "Memory card. MemoryCard Enabled";
                        sd.type = SettingsItemTypes.TypeBool;
                        tmpl.Add(sd);
                    }
                    if (mc.PreAlarm.HasValue)
                    {
                        sd = new SettingsItemDescription();
                        // Pre-alarm and post-alarm sizes are added as integers without limits, and
                        // only when the device reported them.
                        sd.defval = mc.PreAlarm.Value;
                        sd.name = "MemoryCardPreAlarm";
                        sd.group = "MemoryCard.";
                        sd.ruPath = "Карта памяти. Размер буфера предзаписи на карту памяти";
                        sd.enPath = "Memory card. MemoryCard PreAlarm";
                        sd.type = SettingsItemTypes.TypeInt;
                        tmpl.Add(sd);
                    }
                    if (mc.PostAlarm.HasValue)
                    {
                        sd = new SettingsItemDescription();
                        sd.defval = mc.PostAlarm.Value;
                        sd.name = "MemoryCardPostAlarm";
                        sd.group = "MemoryCard.";
                        sd.ruPath = "Карта памяти. Размер буфераа постзаписи на карту памяти";
                        sd.enPath = "Memory card. MemoryCard PostAlarm";
                        sd.type = SettingsItemTypes.TypeInt;
                        tmpl.Add(sd);
                    }
                    // Overwrite is tested against null rather than with HasValue, and whatever it
                    // holds is turned into text for a string item.
                    if (mc.Overwrite != null)
                    {
                        sd = new SettingsItemDescription();
                        // The overwrite status is passed on as text, exactly as Convert.ToString
                        // renders it.
                        sd.defstrval = System.Convert.ToString(mc.Overwrite);
                        sd.name = "MemoryCardOverwrite";
                        sd.group = "MemoryCard.";
                        sd.ruPath = "Карта памяти. Статус перезаписи файлов при заполнении карты памяти";
                        sd.enPath = "Memory card. MemoryCard Overwrite";
                        sd.type = SettingsItemTypes.TypeString;
                        tmpl.Add(sd);
                    }
                }

                // The IPNotify group follows the memory card group and appears whenever the
                // notification reader returns an object.
                if (nc != null)
                {
                    sd = new SettingsItemDescription();
                    // The overall notify flag is copied directly, with no null fallback.
                    sd.Check = nc.On;
                    sd.name = "NotifyOn";
                    sd.group = "IPNotify.";
                    sd.ruPath = "IP-уведомление.Уведомление вкл/выкл";
                    sd.enPath = "IP notification.Notify on/off";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    // Missing notification flags for DHCP, manual and PPPoE changes are shown as
                    // off.
                    sd.Check = nc.DHCP.HasValue ? nc.DHCP.Value : false;
                    sd.name = "NotifyDHCP";
                    sd.group = "IPNotify.";
                    sd.ruPath = "IP-уведомление.Уведомлять о DHCP";
                    sd.enPath = "IP notification.Notify on DHCP";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = nc.Manual.HasValue ? nc.Manual.Value : false;
                    sd.name = "NotifyManual";
                    sd.group = "IPNotify.";
                    sd.ruPath = "IP-уведомление.Уведомлять о ручной смене IP";
                    sd.enPath = "IP notification.Notify on manual IP change";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.Check = nc.PPPOE.HasValue ? nc.PPPOE.Value : false;
                    sd.name = "NotifyPPPoE";
                    sd.group = "IPNotify.";
                    sd.ruPath = "IP-уведомление.Уведомлять о PPPoE";
                    sd.enPath = "IP notification.Notify on PPPoE";
                    sd.type = SettingsItemTypes.TypeBool;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = nc.ToAddr;
                    sd.name = "NotifyToAddr";
                    sd.group = "IPNotify.";
                    sd.ruPath = "IP-уведомление.Адрес получателя";
                    sd.enPath = "IP notification.Receiver address";
                    sd.maxlen = 100;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = nc.Message;
                    sd.name = "NotifyMessage";
                    sd.group = "IPNotify.";
                    sd.ruPath = "IP-уведомление.Текст уведомления";
                    sd.enPath = "IP notification.Notification message";
                    // The notification subject and message allow up to 250 characters, and the
                    // receiver address up to 100.
                    sd.maxlen = 250;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);

                    sd = new SettingsItemDescription();
                    sd.defstrval = nc.Subject;
                    sd.name = "NotifySubject";
                    sd.group = "IPNotify.";
                    sd.ruPath = "IP-уведомление.Тема уведомления";
                    sd.enPath = "IP notification.Notification subject";
                    sd.maxlen = 250;
                    sd.type = SettingsItemTypes.TypeString;
                    tmpl.Add(sd);
                }

                // The camera name is always added, even when every device section above returned
                // null.
                sd = new SettingsItemDescription();
                // DeviceName is a member of this object rather than one of the configurations read
                // above, and the item is placed last in the list under the "System." group.
                sd.defstrval = DeviceName;
                sd.name = "CameraTitle";
                sd.group = "System.";
                sd.ruPath = "Системные.Имя камеры";
                sd.enPath = "Systeme.camera name";
                sd.type = SettingsItemTypes.TypeString;
                tmpl.Add(sd);

                #endregion
            }
            catch (ThreadAbortException) { throw; }
            catch (Exception exc)
            {
                // The original exception is kept as the inner exception, so the cause stays
                // visible through the wrapper.
                throw new CameraTemplateGettingException(conString, exc);
            }

            // The returned list is new on each call and belongs to the caller.
            return tmpl;
        }

        #endregion
    }
}
