/*
 * Builds the settings template for the connected camera as one list of typed items, each with a
 * key, labels, limits, allowed values and the current selection. For each group it reads the
 * current values from the camera and asks the model and firmware tables which fields exist and
 * what their bounds are. Groups run in a fixed order inside one outer try, and each has its own
 * catch, so a failed read leaves out only that group. Per-channel groups point the shared
 * connection at each channel in turn and then set it back to the saved channel.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Globalization;
using VideoSource;
using b900Cam.Support;
#endregion
using Peldatro.BSeries.CamSettings;
using Peldatro.BSeries.Interface;
using Peldatro.Camera;

namespace b900Cam.SDK
{
    #region Соединение с камерой
    /// <summary>
    /// Интерфейс для передачи параметров
    /// </summary>
    public interface ISDKTransmittedParameters : ITransmittedParameters
    {
    }
    #endregion

    /// <summary>
    /// Класс камеры b900Cam версии для CameraSDK
    /// </summary>
    public partial class CameraSDK : BSeriesBaseCamera, ISDKTransmittedParameters
    {
        #region Представление
        /// <summary>
        /// Возвращает шаблон настроек камеры
        /// </summary>
        public override List<SettingsItemDescription> GetTemplate()
        {
            // The security check runs before the try block, so a rejection reaches the caller as
            // its own exception and is not wrapped in CameraTemplateGettingException.
            CheckSecurityLevel(sl => sl == UserSecurityLevelType.Administrator);
            // Items are added in a fixed order: system, time, connection, Wi-Fi, RTSP, video
            // profiles, lens, image, OSD, audio, users, e-mail, FTP, UPnP, serial ports,
            // schedules. A section that fails adds nothing after the failing point, and the
            // sections after it are still built.
            List<SettingsItemDescription> descriptions = new List<SettingsItemDescription>();
            // When the outer catch throws, the caller gets only the wrapped exception and none of
            // the items gathered so far. The list is handed back only by the return at the end,
            // after every group has run.
            try
            {
                // This delegate is static, so setting it here affects every
                // SettingsItemDescription in the process, not only the items built by this call.
                SettingsItemDescription.GetLocalizedText = Messages.ResourceManager.GetString;
                // The current channel is saved here because the per-channel loops below overwrite
                // _conString.channel. Each loop restores it from this value when it finishes.
                uint cameraId = _conString.channel;
                // With more than one channel, the Multiple* and Var* item types are used, with one
                // entry per channel in multiSel, multiVal, multiCheck or multiStr. With a single
                // channel, the plain single-value types are used.
                bool multipleMode = channelNum > 1u;

                #region System
                // Each section has its own empty catch, so if the camera fails to answer one
                // request, only that group of settings is left out of the template.
                try
                {
                    // Each group keeps its prefix, ending in a dot, in a local path string and
                    // passes it with every key to the item constructor. The ruPath and enPath
                    // labels use the same dot-separated form: group name before the dot, field
                    // name after it.
                    string path = "System.";
                    // The cast assumes GetSysConfig returns SysOptions. Any other type throws, and
                    // the System section is dropped.
                    SysOptions srcSettings = (SysOptions)GetSysConfig();
                    // The camera name is a free-text item capped at 32 characters, with the
                    // current SysName as its starting text. channelNum is passed to this
                    // constructor as to every other one in the method, even though this item holds
                    // a single value.
                    SettingsItemDescription item = new SettingsItemDescription(
                        path,
                        "CameraTitle",
                        SettingsItemTypes.String,
                        channelNum)
                                               {
                                                   defstrval = srcSettings.SysName,
                                                   maxlen = 32,
                                                   ruPath = "Системные.Имя камеры",
                                                   enPath = "System.Camera name"
                                               };
                    descriptions.Add(item);
                }
                catch { }
                #endregion

                #region Time
                // The clock read has its own try, separate from the NTP block below. A camera that
                // fails GetDateTime still gets its NTP items, and the reverse also holds.
                try
                {
                    // DateTime.ToString uses the current thread culture, so the text sent to the
                    // screen depends on the machine's regional settings.
                    DateTime dtime = GetDateTime();
                    string path = "Time.";
                    // The date and time are passed on as text with no maxlen set. The string item
                    // therefore takes whatever length limit SettingsItemDescription starts with.
                    SettingsItemDescription item = new SettingsItemDescription(
                        path,
                        "DateTime",
                        SettingsItemTypes.String,
                        channelNum)
                                               {
                                                   defstrval = dtime.ToString(),
                                                   ruPath = "Дата и время.Дата и время",
                                                   enPath = "Date and time.Date and time"
                                               };
                    descriptions.Add(item);
                }
                catch { }

                // Both NTP items come from the one GetNTPConfig call. If that call throws, neither
                // the server address nor the time zone is added.
                try
                {
                    NTPConfig ntpSettings = GetNTPConfig();
                    string path = "Time.";
                    // The NTP server address is capped at 32 characters and taken from ServerURL
                    // exactly as the camera returns it.
                    SettingsItemDescription item = new SettingsItemDescription(
                        path,
                        "NTPServer",
                        SettingsItemTypes.String,
                        channelNum)
                    {
                        defstrval = ntpSettings.ServerURL,
                        maxlen = 32,
                        ruPath = "Дата и время.Адрес сервера NTP",
                        enPath = "Date and time.NTP server address"
                    };
                    descriptions.Add(item);
                    
                    // The time zone is stored on the camera as an index, not as a label.
                    item = new SettingsItemDescription(
                        path,
                        "NTPTimeZone",
                        SettingsItemTypes.vals,
                        channelNum)
                               {
                                   ruPath = "Дата и время.Часовой пояс",
                                   enPath = "Date and time.Timezone"
                               };
                    // The list has repeated labels, such as "GMT -5:00" twice and "GMT +1:00" four
                    // times. Positions must not be merged or reordered, because the camera's
                    // TimeZone value is used as a position in this list.
                    item.SetValues(
                        "GMT -12:00", "GMT -11:00", "GMT -10:00", "GMT -9:00",
                        "GMT -8:00", "GMT -7:00", "GMT -6:00", "GMT -5:00",
                        "GMT -5:00", "GMT -4:00", "GMT -3:30", "GMT -3:00",
                        "GMT -2:00", "GMT -1:00", "GMT", "GMT +1:00",
                        "GMT +1:00", "GMT +1:00", "GMT +1:00", "GMT +2:00",
                        "GMT +2:00", "GMT +3:00", "GMT +3:30", "GMT +4:00",
                        "GMT +4:30", "GMT +5:00", "GMT +5:30", "GMT +6:00",
                        "GMT +7:00", "GMT +8:00", "GMT +9:00", "GMT +9:30",
                        "GMT +10:00", "GMT +11:00", "GMT +12:00"
                    );
                    // TimeZone is used directly as the selected position. Example: 14 selects
                    // "GMT".
                    item.selvalIndex = ntpSettings.TimeZone;
                    // Example: a TimeZone of 21 selects "GMT +3:00". Positions 19 and 20 both read
                    // "GMT +2:00", so two different camera values show the same label.
                    descriptions.Add(item);
                }
                catch { }
                #endregion

                #region Connection
                try
                {
                    // All Connection items come from a single GetLanConfig call, so one failure
                    // drops the whole group, including the DDNS entries.
                    NetworkOptions netSettings = (NetworkOptions)GetLanConfig();
                    string path = "Connection.";
                    // The MAC comes from the same LAN read and is turned into text by
                    // ToolsClass.MacAddressToString before it becomes the default string. It
                    // shares the 25-character cap of the address fields that follow.
                    SettingsItemDescription item = new SettingsItemDescription(
                        path,
                        "MAC",
                        SettingsItemTypes.String,
                        channelNum)
                    {
                        ruPath = "Подключение.MAC адрес",
                        enPath = "Connection.MAC address",
                        defstrval = ToolsClass.MacAddressToString(netSettings.MAC),
                        maxlen = 25
                    };
                    descriptions.Add(item);

                    // DHCPOn becomes a plain check item. The IP, mask, gateway and DNS items below
                    // are added whatever its value, so the fixed address fields appear next to the
                    // DHCP switch even when DHCP is on.
                    item = new SettingsItemDescription(
                        path,
                        "DHCPOn",
                        SettingsItemTypes.Check,
                        channelNum)
                               {
                                   ruPath = "Подключение.DHCP вкл/выкл",
                                   enPath = "Connection.DHCP on/off",
                                   Check = netSettings.DHCPOn
                               };
                    descriptions.Add(item);
                    // The IP address is passed on as the camera's own string. No format check is
                    // made here; the only limit is the 25-character cap shared by the address
                    // strings in this group.
                    item = new SettingsItemDescription(
                        path,
                        "IP",
                        SettingsItemTypes.String,
                        channelNum)
                               {
                                   ruPath = "Подключение.IP адрес",
                                   enPath = "Connection.IP address",
                                   defstrval = netSettings.IP,
                                   maxlen = 25
                               };
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "Mask",
                        SettingsItemTypes.String,
                        channelNum)
                               {
                                   ruPath = "Подключение.Подсеть",
                                   enPath = "Connection.Subnet",
                                   defstrval = netSettings.Subnet,
                                   maxlen = 25
                               };
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "Gateway",
                        SettingsItemTypes.String,
                        channelNum)
                               {
                                   defstrval = netSettings.Gateway,
                                   ruPath = "Подключение.Шлюз",
                                   enPath = "Connection.Gateway",
                                   maxlen = 25
                               };
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "DNS",
                        SettingsItemTypes.String,
                        channelNum)
                               {
                                   defstrval = netSettings.DNS,
                                   ruPath = "Подключение.Предпочитаемый DNS",
                                   enPath = "Connection.DNS",
                                   maxlen = 25
                               };
                    descriptions.Add(item);
                    // The second DNS entry is built like the others, except that its fields are
                    // set one by one after the constructor rather than in an object initializer.
                    // Both forms leave the item in the same state.
                    item = new SettingsItemDescription(
                        path,
                        "DNS2",
                        SettingsItemTypes.String,
                        channelNum);
                    item.defstrval = netSettings.DNS2;
                    item.ruPath = "Подключение.Альтернативный DNS";
                    item.enPath = "Connection.Alternative DNS";
                    item.maxlen = 25;
                    descriptions.Add(item);
                    // The data port default is read through DataPort.Value. Its range is 18 to
                    // 65534, while the web port below starts at 80 and has the same upper end.
                    item = new SettingsItemDescription(
                        path,
                        "DataPort",
                        SettingsItemTypes.Number,
                        channelNum)
                               {
                                   defval = netSettings.DataPort.Value,
                                   ruPath = "Подключение.Порт данных",
                                   enPath = "Connection.Data port",
                                   minval = 18,
                                   maxval = 65534
                               };
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "WebPort",
                        SettingsItemTypes.Number,
                        channelNum)
                               {
                                   defval = netSettings.WebPort,
                                   ruPath = "Подключение.Порт веб",
                                   enPath = "Connection.Web port",
                                   minval = 80,
                                   maxval = 65534
                               };
                    descriptions.Add(item);
                    // The DDNS switch and the provider, port, domain, user name and password items
                    // are added whatever DDNSOn holds, so all six appear whenever the LAN read
                    // succeeds.
                    item = new SettingsItemDescription(
                        path,
                        "DDNSOn",
                        SettingsItemTypes.Check,
                        channelNum)
                               {
                                   Check = netSettings.DDNSOn,
                                   ruPath = "Подключение.DDNS вкл/выкл",
                                   enPath = "Connection.DDNS on/off"
                               };
                    descriptions.Add(item);
                    // The DDNS text fields allow up to 100 characters, four times the 25 allowed
                    // for the address strings in this group.
                    item = new SettingsItemDescription(
                        path,
                        "DDNSProvider",
                        SettingsItemTypes.String,
                        channelNum)
                               {
                                   defstrval = netSettings.DDNSProvider,
                                   ruPath = "Подключение.Адрес провайдера DDNS",
                                   enPath = "Connection.DDNS provider address",
                                   maxlen = 100
                               };
                    descriptions.Add(item);
                    // The DDNS server port may start at 1, lower than the data and web port
                    // minimums, and ends at 65534 like them.
                    item = new SettingsItemDescription(
                        path,
                        "DDNSPort",
                        SettingsItemTypes.Number,
                        channelNum)
                               {
                                   defval = netSettings.DDNSServerPort,
                                   ruPath = "Подключение.Порт DDNS",
                                   enPath = "Connection.DDNS port",
                                   minval = 1,
                                   maxval = 65534
                               };
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "DomainName",
                        SettingsItemTypes.String,
                        channelNum)
                               {
                                   defstrval = netSettings.DDNSDomainName,
                                   ruPath = "Подключение.Домен DDNS",
                                   enPath = "Connection.DDNS domain",
                                   maxlen = 100
                               };
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "RegName",
                        SettingsItemTypes.String,
                        channelNum)
                               {
                                   defstrval = netSettings.DDNSRegname,
                                   ruPath = "Подключение.Имя пользователя DDNS",
                                   enPath = "Connection.DDNS username",
                                   maxlen = 100
                               };
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "RegPwd",
                        SettingsItemTypes.String,
                        channelNum)
                               {
                                   defstrval = netSettings.DDNSPass,
                                   ruPath = "Подключение.Пароль для DDNS",
                                   enPath = "Connection.DDNS password",
                                   maxlen = 100
                               };
                    descriptions.Add(item);
                }
                catch { }
                #endregion

                #region WIFI
                try
                {
					// Wi-Fi settings come back as a base type and are cast to
					// NetworkSettings.WiFiSettings. Any other type drops the whole Wi-Fi section.
					NetworkSettings.WiFiSettings wifiSettings = (NetworkSettings.WiFiSettings)this.GetWiFiSettings();
					// Every Wi-Fi key except WifiOn starts with WF_, while the wired group above
					// uses bare names such as IP and DNS under its own Connection prefix.
					string path = "Wifi.";
					// Enabled becomes the overall Wi-Fi switch. None of the items below depend on
					// it, so the address, SSID and password items are listed even when Wi-Fi is
					// off.
					SettingsItemDescription item = new SettingsItemDescription(
						path,
						"WifiOn",
						SettingsItemTypes.Check,
						channelNum)
					{
						Check = wifiSettings.Enabled,
						ruPath = "Wifi.Wifi вкл/выкл",
						enPath = "Wifi.Wifi on/off"
					};
					descriptions.Add(item);

					// DHCPOn is nullable. When the camera does not report it, the WF_DHCPOn item
					// is left out rather than shown with a made-up value.
					if (wifiSettings.DHCPOn != null)
					{
						// The explicit cast is safe here because of the null check above.
						item = new SettingsItemDescription(
							path,
							"WF_DHCPOn",
							SettingsItemTypes.Check,
							channelNum)
						{
							Check = (bool)wifiSettings.DHCPOn,
							ruPath = "Wifi.Использовать DHCP",
							enPath = "Wifi.Use DHCP"
						};
						descriptions.Add(item);

					}

					// The Wi-Fi address strings use the same 25-character cap as their wired
					// counterparts and are shown exactly as the camera returned them.
					item = new SettingsItemDescription(
                        path,
                        "WF_IP",
                        SettingsItemTypes.String,
                        channelNum)
                               {
                                   defstrval = wifiSettings.IPAddress,
                                   ruPath = "Wifi.IP",
                                   enPath = "Wifi.IP",
                                   maxlen = 25
                               };
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "WF_Subnet",
                        SettingsItemTypes.String,
                        channelNum)
                               {
                                   defstrval = wifiSettings.SubnetMask,
                                   ruPath = "Wifi.Подсеть",
                                   enPath = "Wifi.Subnet",
                                   maxlen = 25
                               };
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "WF_Gateway",
                        SettingsItemTypes.String,
                        channelNum)
                               {
                                   defstrval = wifiSettings.Gateway,
                                   ruPath = "Wifi.Шлюз",
                                   enPath = "Wifi.Gateway",
                                   maxlen = 25
                               };
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "WF_DNS",
                        SettingsItemTypes.String,
                        channelNum)
                               {
                                   defstrval = wifiSettings.DNS1,
                                   ruPath = "Wifi.DNS",
                                   enPath = "Wifi.DNS",
                                   maxlen = 25
                               };
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "WF_DNS2",
                        SettingsItemTypes.String,
                        channelNum
                        )
                               {
                                   defstrval = wifiSettings.DNS2,
                                   ruPath = "Wifi.Дополнительный DNS",
                                   enPath = "Wifi.Secondary DNS",
                                   maxlen = 25
                               };
                    descriptions.Add(item);
                    // The wireless MAC goes through the same converter as the wired MAC in the
                    // Connection group, so both appear in the same text form.
                    item = new SettingsItemDescription(
                        path,
                        "WF_MAC",
                        SettingsItemTypes.String,
                        channelNum)
                               {
                                   defstrval = ToolsClass.MacAddressToString(wifiSettings.MacAddress),
                                   ruPath = "Wifi.MAC адрес",
                                   enPath = "Wifi.MAC address",
                                   maxlen = 25
                               };
                    descriptions.Add(item);
                    // The SSID and the password below are both capped at 32 characters, shorter
                    // than the 100 allowed for the DDNS fields.
                    item = new SettingsItemDescription(
                        path,
                        "WF_SSID",
                        SettingsItemTypes.String,
                        channelNum)
                               {
                                   defstrval = wifiSettings.SSID,
                                   ruPath = "Wifi.SSID",
                                   enPath = "Wifi.SSID",
                                   maxlen = 32
                               };
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "WF_PWD",
                        SettingsItemTypes.String,
                        channelNum)
                               {
                                   defstrval = wifiSettings.Password,
                                   ruPath = "Wifi.Пароль",
                                   enPath = "Wifi.Password",
                                   maxlen = 32
                               };
					descriptions.Add(item);

					// The channel number is also optional. The item is only added when the camera
					// reports one.
					if (wifiSettings.Channel != null)
					{
						// Only maxval is set here, so the lower bound is whatever
						// SettingsItemDescription uses by default.
						item = new SettingsItemDescription(
							path,
							"WF_Channel",
							SettingsItemTypes.Number,
							channelNum) 
						{
							defval = wifiSettings.Channel.Value,
							ruPath = "Wifi.Номер канала",
							enPath = "Wifi.Channel number",
							maxval = 32
						};
						descriptions.Add(item);
					}
				}
				catch { }
                #endregion

                #region RTSP
                try
                {
                    // The RTSP configuration is only requested from new models. Older models get
                    // null and the section is skipped without contacting the camera.
                    RTSPConfig rtspSettings = IsNewModel ? GetRTSPConfig() : null;
                    if (rtspSettings != null)
                    {
                        // The RTSP group has only two items, the on/off switch and the port. Both
                        // are added whenever a configuration came back.
                        string path = "RTSP.";
                        SettingsItemDescription item = new SettingsItemDescription(
                            path,
                            "RTSP",
                            SettingsItemTypes.Check,
                            channelNum)
                        {
                            Check = rtspSettings.RTSPOn,
                            ruPath = "RTSP.RTSP вкл/выкл",
                            enPath = "RTSP.RTSP on/off"
                        };
                        descriptions.Add(item);
                        // The RTSP port accepts 0 to ushort.MaxValue, which is 65535. This is
                        // wider than the Connection ports, which stop at 65534.
                        item = new SettingsItemDescription(
                            path,
                            "RTSPPort",
                            SettingsItemTypes.Number,
                            channelNum)
                                   {
                                       defval = rtspSettings.RTSPPort,
                                       ruPath = "RTSP.Порт RTSP",
                                       enPath = "RTSP.RTSP Port",
                                       minval = 0,
                                       maxval = ushort.MaxValue
                                   };
                        descriptions.Add(item);
                    }
                }
                catch { }
                #endregion

                #region Profiles and main video
                try
                {
                    // New models have two video profiles and older ones have one. Every array and
                    // dictionary below is sized from this count.
                    int profilesCount = IsNewModel ? 2 : 1;
                    // If the system config cannot be read, tvSystem keeps the enum's default
                    // value, and the profile standards below are still built from it rather than
                    // dropping the video section.
                    TVSystem tvSystem = default(TVSystem);
                    // The System group's SysOptions was local to its own try block, so the system
                    // config is requested from the camera a second time here, only to learn the TV
                    // system.
                    try
                    {
                        SysOptions sysSettings = (SysOptions)GetSysConfig();
                        tvSystem = sysSettings.SysStandart;
                    }
                    catch { }
                    // profilesStandarts is indexed by profile number: 0 for the first profile and,
                    // on new models, 1 for the second.
                    VideoCodingStandart[] profilesStandarts = new VideoCodingStandart[profilesCount];
                    // Each profile gets its own capability set: which fields are supported, the
                    // allowed value lists and the minimum and maximum values. These come from the
                    // model, the TV system, the profile number and the firmware version.
                    for (uint propfile = 0; propfile < profilesCount; propfile++)
                    {
                        // The firmware version is passed with an as cast, so a FirmwareVersion of
                        // another type reaches Distribute as null instead of throwing. The fourth
                        // argument is always null in this call.
                        profilesStandarts[propfile] = VideoCodingStandart.Distribute(
                            _camModel,
                            tvSystem,
                            propfile,
                            null,
                            FirmwareVersion as BSeriesFirmwareVersion
                            );
                    }

                    // Layout: srcProfilesOptions[profile][channel]. Every profile has one slot per
                    // channel, filled by the loop below.
                    Dictionary<int, BSeriesVideoOptions[]> srcProfilesOptions = new Dictionary<int,BSeriesVideoOptions[]>();
                    for (int i = 0; i < profilesCount; i++)
                    {
                        // Each profile gets a fresh array of channelNum slots. All slots stay null
                        // until the read loop below fills them.
                        srcProfilesOptions.Add(i, new BSeriesVideoOptions[channelNum]);
                    }
                    // The channel on the connection is switched before each read, because
                    // GetAvaliableProfiles reads whichever channel _conString currently points to.
                    for (uint cid = 0; cid < channelNum; cid++)
                    {
                        _conString.channel = cid;
                        // One call returns every profile of the current channel, and the inner
                        // loop spreads them over the per-profile arrays. The reads go channel by
                        // channel, while the storage is arranged by profile. Example: with two
                        // channels and two profiles, srcProfilesOptions[1][0] holds profile 2 of
                        // channel 0.
                        var ps = GetAvaliableProfiles();
                        // profileNo is both the position in the returned list and the dictionary
                        // key, so the camera's first profile always lands under key 0.
                        for (int profileNo = 0; profileNo < profilesCount; profileNo++)
                        {
                            // This assumes the camera returns at least profilesCount profiles, and
                            // that each one is a BSeriesProfile. If not, the cast or the index
                            // throws and the whole video section is dropped.
                            srcProfilesOptions[profileNo][cid] = ((BSeriesProfile)ps[profileNo]).ProfileOptions;
                        }
                    }
                    // The saved channel is put back so that later requests go to the channel the
                    // caller selected.
                    _conString.channel = cameraId;

                    // Each profile is turned into items on its own and in order, so every Profile1
                    // item is added before any Profile2 item.
                    for (int profileid = 0; profileid < profilesCount; profileid++)
                    {
                        // Profile keys are numbered from 1. Example: profileid 0 gives "Profile1."
                        // and the long path "Video.Profile1.".
                        string path = "Profile" + (profileid + 1) + ".";
                        string longPath = "Video." + path;
                        // A field is listed only when the profile's standard marks it as
                        // supported. An unsupported field adds no item at all, so the set of keys
                        // differs between models and profiles.
                        if (profilesStandarts[profileid].VideoFormatSupported)
                        {
                            SettingsItemDescription item;
                            if (multipleMode)
                            {
                                // In multi-channel mode the key is relative
                                // ("Profile1.VideoFormat") under the long path "Video.Profile1.".
                                // The same scheme is used for every profile field below.
                                item = new SettingsItemDescription(
                                    longPath,
                                    path + "VideoFormat",
                                    SettingsItemTypes.MultipleVals,
                                    channelNum);
                                // Allowed values are stored as one string separated by ';'. The
                                // list index becomes the value the screen selects.
                                item.values = profilesStandarts[profileid].VideoFormatAvailable.Split(';');
                                // The outer loop runs over channels and the inner one over the
                                // allowed labels. Example: if the list splits into three labels
                                // and channel 1 reports a format whose name equals the second
                                // label, multiSel[1] becomes 1.
                                for (int i = 0; i < srcProfilesOptions[profileid].Length; i++)
                                {
                                    for (int j = 0; j < item.values.Length; j++)
                                    {
                                        // The match is by exact text of the format name. A channel
                                        // whose format is not in the allowed list keeps the
                                        // default entry in multiSel.
                                        if (item.values[j] == (srcProfilesOptions[profileid][i].VideoFormat.GetName()))
                                        {
                                            // The break stops at the first match, so if a label
                                            // appears twice in the allowed list, the earlier
                                            // position is the one selected.
                                            item.multiSel[i] = j;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The single-channel form builds the same allowed list but stores
                                // a single selection in selvalIndex instead of one per channel.
                                item = new SettingsItemDescription(
                                    longPath,
                                    path + "VideoFormat",
                                    SettingsItemTypes.vals,
                                    channelNum);
                                item.values = profilesStandarts[profileid].VideoFormatAvailable.Split(';');
                                // Only channel 0's format is compared. The labels are tried in
                                // order and the search stops at the first equal name.
                                for (int j = 0; j < item.values.Length; j++)
                                {
                                    // Single-channel mode reads channel 0 only. If no label
                                    // matches, selvalIndex keeps its default.
                                    if (item.values[j] == (srcProfilesOptions[profileid][0].VideoFormat.GetName()))
                                    {
                                        item.selvalIndex = j;
                                        break;
                                    }
                                }
                            }
                            // The labels repeat the profile number used in the key, so Profile1
                            // and Profile2 items get distinct Russian and English paths.
                            item.ruPath = "Видео.Профиль" + (profileid + 1) + ".Формат видео";
                            item.enPath = "Video.Profile" + (profileid + 1) + ".Video format";
                            descriptions.Add(item);
                        }

                        // Resolution follows the video format pattern, except that the camera
                        // value compared is ResolutionRepresentation, which is already text,
                        // rather than the result of GetName.
                        if (profilesStandarts[profileid].ResolutionSupported)
                        {
                            SettingsItemDescription item;
                            if (multipleMode)
                            {
                                item = new SettingsItemDescription(
                                    longPath,
                                    path + "Resolution",
                                    SettingsItemTypes.MultipleVals,
                                    channelNum);
                                item.values = profilesStandarts[profileid].ResolutionAvailable.Split(';');
                                for (int i = 0; i < srcProfilesOptions[profileid].Length; i++)
                                {
                                    for (int j = 0; j < item.values.Length; j++)
                                    {
                                        // The resolution is matched by its text form, which must
                                        // be spelled exactly as in ResolutionAvailable.
                                        if (item.values[j] == (srcProfilesOptions[profileid][i].ResolutionRepresentation))
                                        {
                                            item.multiSel[i] = j;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                item = new SettingsItemDescription(
                                    longPath,
                                    path + "Resolution",
                                    SettingsItemTypes.vals,
                                    channelNum);
                                item.values = profilesStandarts[profileid].ResolutionAvailable.Split(';');
                                for (int j = 0; j < item.values.Length; j++)
                                {
                                    if (item.values[j] == (srcProfilesOptions[profileid][0].ResolutionRepresentation))
                                    {
                                        item.selvalIndex = j;
                                        break;
                                    }
                                }
                            }
                            item.ruPath = "Видео.Профиль" + (profileid + 1) + ".Разрешение";
                            item.enPath = "Video.Profile" + (profileid + 1) + ".Resolution";
                            descriptions.Add(item);
                        }

                        // Bitrate, frame rate and key interval are numeric items with bounds and
                        // no allowed list. Multi-channel mode uses VarList with one value per
                        // channel; single-channel mode uses Number with one default.
                        if (profilesStandarts[profileid].BitrateSupported)
                        {
                            SettingsItemDescription item;
                            if (multipleMode)
                            {
                                // In multi-channel mode one pair of bounds covers every channel's
                                // bitrate, because the profile standard is the same for all
                                // channels of this camera.
                                item = new SettingsItemDescription(
                                    longPath,
                                    path + "Bitrate",
                                    SettingsItemTypes.VarList,
                                    channelNum);
                                // Bitrate limits come from the profile standard, not from the
                                // camera, so they follow the model and firmware.
                                item.minval = profilesStandarts[profileid].BitrateMin;
                                item.maxval = profilesStandarts[profileid].BitrateMax;
                                for (int i = 0; i < srcProfilesOptions[profileid].Length; i++)
                                {
                                    // Convert.ToInt32 throws OverflowException for values outside
                                    // the int range. That exception would drop the rest of the
                                    // video section.
                                    item.multiVal[i] = Convert.ToInt32(srcProfilesOptions[profileid][i].Bitrate);
                                }
                            }
                            else
                            {
                                // The single-channel item takes the same bounds from the profile
                                // standard and uses channel 0's bitrate as its default.
                                item = new SettingsItemDescription(
                                    longPath,
                                    path + "Bitrate",
                                    SettingsItemTypes.Number,
                                    channelNum);
                                item.minval = profilesStandarts[profileid].BitrateMin;
                                item.maxval = profilesStandarts[profileid].BitrateMax;
                                // Convert.ToInt32 range-checks integer inputs and rounds
                                // floating-point inputs to the nearest whole number, with halves
                                // going to the even neighbour; for example, 2.5 becomes 2.
                                item.defval = Convert.ToInt32(srcProfilesOptions[profileid][0].Bitrate);
                            }
                            item.ruPath = "Видео.Профиль" + (profileid + 1) + ".Битрейт";
                            item.enPath = "Video.Profile" + (profileid + 1) + ".Bitrate";
                            descriptions.Add(item);
                        }

                        // Frame rate uses the same pattern as bitrate, with FramerateMin and
                        // FramerateMax from the profile standard as its bounds.
                        if (profilesStandarts[profileid].FramerateSupported)
                        {
                            SettingsItemDescription item;
                            if (multipleMode)
                            {
                                item = new SettingsItemDescription(
                                    longPath,
                                    path + "FrameRate",
                                    SettingsItemTypes.VarList,
                                    channelNum);
                                // Frame rate limits also come from the profile standard.
                                item.minval = profilesStandarts[profileid].FramerateMin;
                                item.maxval = profilesStandarts[profileid].FramerateMax;
                                for (int i = 0; i < srcProfilesOptions[profileid].Length; i++)
                                {
                                    // Each channel's frame rate fills the multiVal slot with the
                                    // same index, so multiVal follows the channel order of
                                    // srcProfilesOptions.
                                    item.multiVal[i] = Convert.ToInt32(srcProfilesOptions[profileid][i].FrameRate);
                                }
                            }
                            else
                            {
                                item = new SettingsItemDescription(
                                    longPath,
                                    path + "FrameRate",
                                    SettingsItemTypes.Number,
                                    channelNum);
                                item.minval = profilesStandarts[profileid].FramerateMin;
                                item.maxval = profilesStandarts[profileid].FramerateMax;
                                item.defval = Convert.ToInt32(srcProfilesOptions[profileid][0].FrameRate);
                            }
                            item.ruPath = "Видео.Профиль" + (profileid + 1) + ".Частота кадров";
                            item.enPath = "Video.Profile" + (profileid + 1) + ".Frame rate";
                            descriptions.Add(item);
                        }

                        if (profilesStandarts[profileid].KeyIntervalSupported)
                        {
                            SettingsItemDescription item;
                            if (multipleMode)
                            {
                                item = new SettingsItemDescription(
                                    longPath,
                                    path + "KeyInterval",
                                    SettingsItemTypes.VarList,
                                    channelNum);
                                // Key interval is the spacing between key frames, bounded by the
                                // profile standard.
                                item.minval = profilesStandarts[profileid].KeyIntervalMin;
                                item.maxval = profilesStandarts[profileid].KeyIntervalMax;
                                // The loop bound is the length of the profile's per-channel array,
                                // which is channelNum, so every multiVal slot gets a value.
                                for (int i = 0; i < srcProfilesOptions[profileid].Length; i++)
                                {
                                    item.multiVal[i] = Convert.ToInt32(srcProfilesOptions[profileid][i].KeyInterval);
                                }
                            }
                            else
                            {
                                item = new SettingsItemDescription(
                                    longPath,
                                    path + "KeyInterval",
                                    SettingsItemTypes.Number,
                                    channelNum);
                                item.minval = profilesStandarts[profileid].KeyIntervalMin;
                                item.maxval = profilesStandarts[profileid].KeyIntervalMax;
                                item.defval = Convert.ToInt32(srcProfilesOptions[profileid][0].KeyInterval);
                            }
                            item.ruPath = "Видео.Профиль" + (profileid + 1) + ".Интервал между опорными кадрами";
                            item.enPath = "Video.Profile" + (profileid + 1) + ".Primary frame interval";
                            descriptions.Add(item);
                        }

                        // Quality is numeric too, but its bounds do not come from the profile
                        // standard. Only QualitySupported decides whether it is listed.
                        if (profilesStandarts[profileid].QualitySupported)
                        {
                            SettingsItemDescription item;
                            if (multipleMode)
                            {
                                item = new SettingsItemDescription(
                                    longPath,
                                    path + "Quality",
                                    SettingsItemTypes.VarList,
                                    channelNum);
                                // Quality always uses the fixed range 0 to 5, whatever the model.
                                item.minval = 0;
                                item.maxval = 5;
                                for (int i = 0; i < srcProfilesOptions[profileid].Length; i++)
                                {
                                    item.multiVal[i] = Convert.ToInt32(srcProfilesOptions[profileid][i].Quality);
                                }
                            }
                            else
                            {
                                // The single-channel quality item uses the same fixed 0 to 5
                                // bounds. The camera value becomes defval without being compared
                                // with those bounds.
                                item = new SettingsItemDescription(
                                    longPath,
                                    path + "Quality",
                                    SettingsItemTypes.Number,
                                    channelNum);
                                item.minval = 0;
                                item.maxval = 5;
                                item.defval = Convert.ToInt32(srcProfilesOptions[profileid][0].Quality);
                            }
                            item.ruPath = "Видео.Профиль" + (profileid + 1) + ".Уровень качества";
                            item.enPath = "Video.Profile" + (profileid + 1) + ".Quality level";
                            descriptions.Add(item);
                        }

                        // Rate control uses the list pattern of the video format. The allowed
                        // names come from RateControlAvailable, and the camera's setting is found
                        // through RateControl.GetName.
                        if (profilesStandarts[profileid].RateControlSupported)
                        {
                            SettingsItemDescription item;
                            if (multipleMode)
                            {
                                item = new SettingsItemDescription(
                                    longPath,
                                    path + "RateControl",
                                    SettingsItemTypes.MultipleVals,
                                    channelNum);
                                // Rate control, like video format, is matched by name against the
                                // ';' list.
                                item.values = profilesStandarts[profileid].RateControlAvailable.Split(';');
                                for (int i = 0; i < srcProfilesOptions[profileid].Length; i++)
                                {
                                    for (int j = 0; j < item.values.Length; j++)
                                    {
                                        if (item.values[j] == (srcProfilesOptions[profileid][i].RateControl.GetName()))
                                        {
                                            item.multiSel[i] = j;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                item = new SettingsItemDescription(
                                    longPath,
                                    path + "RateControl",
                                    SettingsItemTypes.vals,
                                    channelNum);
                                item.values = profilesStandarts[profileid].RateControlAvailable.Split(';');
                                for (int j = 0; j < item.values.Length; j++)
                                {
                                    if (item.values[j] == (srcProfilesOptions[profileid][0].RateControl.GetName()))
                                    {
                                        item.selvalIndex = j;
                                        break;
                                    }
                                }
                            }
                            item.ruPath = "Видео.Профиль" + (profileid + 1) + ".Управление потоком";
                            item.enPath = "Video.Profile" + (profileid + 1) + ".Rate control";
                            descriptions.Add(item);
                        }

                        // Encoder mode is only offered on older models, and it is added once per
                        // profile.
                        if (!IsNewModel)
                        {
                            // The encoder mode item depends on no Supported flag from the profile
                            // standard; the model test above is its only condition.
                            SettingsItemDescription item;
                            if (multipleMode)
                            {
                                item = new SettingsItemDescription(
                                    longPath,
                                    path + "EncoderMode",
                                    SettingsItemTypes.MultipleVals,
                                    channelNum);
                                // BitflowType is used directly as a position in this two-item
                                // list: 0 is "Quality" and 1 is "Speed".
                                item.SetValues("Quality", "Speed");
                                for (int i = 0; i < srcProfilesOptions[profileid].Length; i++)
                                {
                                    // BitflowType is copied into multiSel without a match against
                                    // the list. Example: a BitflowType of 1 selects "Speed" for
                                    // that channel.
                                    item.multiSel[i] = srcProfilesOptions[profileid][i].BitflowType;
                                }
                            }
                            else
                            {
                                item = new SettingsItemDescription(
                                    longPath,
                                    path + "EncoderMode",
                                    SettingsItemTypes.vals,
                                    channelNum);
                                item.SetValues("Quality", "Speed");
                                // The loop body does not depend on j, so after the loop
                                // selvalIndex simply equals BitflowType.
                                for (int j = 0; j < item.values.Length; j++)
                                {
                                    item.selvalIndex =
                                        srcProfilesOptions[profileid][0].BitflowType;
                                }
                            }
                            // These labels have no profile number, so with two profiles the same
                            // label text would appear twice.
                            item.ruPath = "Видео.Режим энкодера";
                            // The key still carries the profile prefix, such as
                            // Profile2.EncoderMode, so the keys stay distinct for each profile.
                            item.enPath = "Video.Encoder mode";
                            descriptions.Add(item);
                        }

                    }
                }
                catch { _conString.channel = cameraId; }
                #endregion

                #region Lens
                try
                {
                    // The lens configuration is not requested for the B1000 server model. For it,
                    // lensSettings is null and the Lens section is skipped.
                    LensConfig lensSettings = !_camModel.ContainsIn(BCamModels.B1000Server) ? GetLensControlConfig() : null;
                    // lensSettings is null either for the server model or when
                    // GetLensControlConfig itself returns null. In both cases the whole lens group
                    // is skipped without an error.
                    if (lensSettings != null)
                    {
                        string path = "Lens.";
                        // Generic lens switches are only shown for models other than B130. B130
                        // gets its own set further down.
                        if (!_camModel.ContainsIn("B130"))
                        {
                            // The generic block reads automatic gain, white balance and backlight
                            // compensation as plain check items, straight from the LensConfig
                            // flags.
                            SettingsItemDescription item = new SettingsItemDescription(
                             path,
                             "RTSP",
                             SettingsItemTypes.Check,
                             channelNum)
                            {
                                Check = lensSettings.AGC,
                                ruPath = "Объектив.Автоматическое управление усилением",
                                enPath = "Lens.Auto gain control"
                            };
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "AWB",
                                SettingsItemTypes.Check,
                                channelNum)
                                        {
                                            Check = lensSettings.AWB,
                                            ruPath = "Объектив.Автоматический баланс белого",
                                            enPath = "Lens.Auto white balance"
                                        };
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "BLC",
                                SettingsItemTypes.Check,
                                channelNum)
                                        {
                                            Check = lensSettings.BLC,
                                            ruPath = "Объектив.Компенсация встречной засветки",
                                            enPath = "Lens.Backlight compensation"
                                        };
                            descriptions.Add(item);
                            // The auto-iris item is a two-choice list. Check is also filled in,
                            // but the choice shown comes from selvalIndex.
                            item = new SettingsItemDescription(
                                path,
                                "AutoIris",
                                SettingsItemTypes.vals,
                                channelNum)
                                       {
                                           Check = lensSettings.AutoIrisConfig,
                                           ruPath = "Объектив.Автоматическая диафрагма",
                                           enPath = "Lens.Auto iris"
                                       };
                            item.SetValues("AI", "EE");
                            // A true AutoIrisConfig gives index 0 ("AI") and false gives index 1
                            // ("EE"). Example: !true is false, and Convert.ToByte(false) is 0.
                            item.selvalIndex = Convert.ToByte(!lensSettings.AutoIrisConfig);
                            descriptions.Add(item);
                        }

                        // Shutter and exposure fields are only shown for the two B2.970 variants,
                        // and the exact model string must match.
                        if (CamModel == "B2.970" || CamModel == "B2.970F")
                        {
                            // The B2.970 branch reads four more flags and three numbers from the
                            // same LensConfig, so no extra camera request is made for these
                            // models.
                            SettingsItemDescription item = new SettingsItemDescription(
                              path,
                              "ManualExposition",
                              SettingsItemTypes.Check,
                              channelNum)
                            {
                                Check = lensSettings.ME,
                                ruPath = "Объектив.Ручная выдержка",
                                enPath = "Lens.Manual exposition"
                            };
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "SlowShutter",
                                SettingsItemTypes.Check,
                                channelNum)
                                        {
                                            Check = lensSettings.SlowShutter,
                                            ruPath = "Объектив.Плавный затвор",
                                            enPath = "Lens.Slow shutter"
                                        };
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "AutoShutter",
                                SettingsItemTypes.Check,
                                channelNum)
                                        {
                                            Check = lensSettings.AutoShutter,
                                            ruPath = "Объектив.Автоматический затвор",
                                            enPath = "Lens.Auto shutter"
                                        };
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "ColorConvertion",
                                SettingsItemTypes.Check,
                                channelNum)
                                        {
                                            Check = lensSettings.ColorConvertion,
                                            ruPath = "Объектив.Преобразование цветов",
                                            enPath = "Lens.Color convertion"
                                        };
                            descriptions.Add(item);
                            // The manual exposure speed, slow shutter speed and fixed shutter
                            // value all use the range 0 to 255, which fits one byte.
                            item = new SettingsItemDescription(
                                path,
                                "ManualExpoSpeed",
                                SettingsItemTypes.Number,
                                channelNum)
                            {
                                maxval = 255,
                                defval = lensSettings.MESpeed,
                                ruPath = "Объектив.Скорость ручной выдержки",
                                enPath = "Lens.Manual exposition speed"
                            };
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "SlowShutterSpeed",
                                SettingsItemTypes.Number,
                                channelNum)
                                        {
                                            maxval = 255,
                                            defval = lensSettings.SlowShutterSpeed,
                                            ruPath = "Объектив.Скорость плавного затвора",
                                            enPath = "Lens.Slow shutter speed"
                                        };
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "FixedShutterValue",
                                SettingsItemTypes.Number,
                                channelNum)
                                        {
                                            maxval = 255,
                                            defval = lensSettings.FixedShutterValue,
                                            ruPath = "Объектив.Фиксированный затвор",
                                            enPath = "Lens.Fixed shutter"
                                        };
                            descriptions.Add(item);
                        }
                        else if (CamModel == "B130")
                        {
                            // The B130 reads its own configuration structure. Its fields are
                            // mostly numeric flags that are turned into booleans or list positions
                            // below.
                            HH_DOOM_CONFIG B130Config = GET_HH_DOOM_CONFIG();
                            // For the B130 the auto iris choice comes from bIrisCtrl in the
                            // HH_DOOM_CONFIG, while Check is still copied from LensConfig. If
                            // GET_HH_DOOM_CONFIG throws, the catch drops the whole lens group,
                            // because nothing was added for the B130 before that call.
                            SettingsItemDescription item = new SettingsItemDescription(
                                path,
                                "AutoIris",
                                SettingsItemTypes.vals,
                                channelNum)
                                       {
                                           Check = lensSettings.AutoIrisConfig,
                                           ruPath = "Объектив.Автоматическая диафрагма",
                                           enPath = "Lens.Auto iris"
                                       };
                            item.SetValues("AI", "EE");
                            // A bIrisCtrl of 1 selects "AI" (index 0), and any other value selects
                            // "EE" (index 1).
                            item.selvalIndex = (B130Config.bIrisCtrl == 1) ? 0 : 1;
                            descriptions.Add(item);
                            // Convert.ToBoolean on a number gives true for any non-zero value.
                            item = new SettingsItemDescription(
                                path,
                                "Mirror",
                                SettingsItemTypes.Check,
                                channelNum)
                            {
                                Check = Convert.ToBoolean(B130Config.bMirror),
                                ruPath = "Объектив.Зеркальное отображение",
                                enPath = "Lens.Mirrored image"
                            };
                            descriptions.Add(item);
                            // Backlight compensation for the B130 is a check item on bBLC: any
                            // non-zero value shows as on and 0 as off.
                            item = new SettingsItemDescription(
                               path,
                               "BLC",
                               SettingsItemTypes.Check,
                               channelNum)
                                           {
                                               Check = Convert.ToBoolean(B130Config.bBLC),
                                               ruPath = "Объектив.Компенсация встречной засветки",
                                               enPath = "Lens.Backlight compensation"
                                           };
                            descriptions.Add(item);
                            // Auto white balance is shown as the opposite of bAWB, so bAWB 0
                            // appears as enabled.
                            item = new SettingsItemDescription(
                                path,
                                "AWB",
                                SettingsItemTypes.Check,
                                channelNum)
                                       {
											Check = !Convert.ToBoolean(B130Config.bAWB),
											ruPath = "Объектив.Автоматический баланс белого",
                                           enPath = "Lens.Auto white balance"
                                       };
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                               path,
                               "ZoomNormalSpeed",
                               SettingsItemTypes.vals,
                               channelNum);
                            // SetValues holds the values as stored, and SetLocalizedValueNames
                            // holds resource keys for the display text. The two lists must stay in
                            // the same order.
                            item.SetValues("High Speed", "NormalSpeed");
                            // The stored value "High Speed" contains a space, while its resource
                            // key "HighSpeed" does not. Each value is paired with its key by
                            // position only.
                            item.SetLocalizedValueNames("HighSpeed", "NormalSpeed");
                            // bZoomSpeed is used directly as a list position: 0 is "High Speed"
                            // and 1 is "NormalSpeed".
                            item.selvalIndex = B130Config.bZoomSpeed;
                            item.ruPath = "Объектив.Скорость приближения";
                            item.enPath = "Lens.Zoom speed";
                            descriptions.Add(item);
                            // This check item shows bFocusManl through Convert.ToBoolean, so any
                            // non-zero value appears as on.
                            item = new SettingsItemDescription(
                                path,
                                "ZoomAutoControl",
                                SettingsItemTypes.Check,
                                channelNum)
                            {
								Check = Convert.ToBoolean(B130Config.bFocusManl),
								ruPath = "Объектив.Автоматическое приближение",
                                enPath = "Lens.Auto zoom"
                            };
                            descriptions.Add(item);
                            // Wide dynamic range shows as on for any non-zero bWDRMode.
                            item = new SettingsItemDescription(
                                path,
                                "WDR",
                                SettingsItemTypes.Check,
                                channelNum)
                            {
                                Check = Convert.ToBoolean(B130Config.bWDRMode),
                                ruPath = "Объектив.Расширенный динамический диапазон",
                                enPath = "Lens.Wide dynamic range"
                            };
                            descriptions.Add(item);
                            // The red and blue levels and the backlight level are raw
                            // HH_DOOM_CONFIG values with an upper bound of 255. Unlike the Image
                            // group, they are not passed through Helper.Scaling.
                            item = new SettingsItemDescription(
                                path,
                                "AWBRed",
                                SettingsItemTypes.Number,
                                channelNum)
                            {
                                maxval = 255,
                                defval = B130Config.nAWBRed,
                                ruPath = "Объектив.Уровень красного",
                                enPath = "Lens.Red level"
                            };
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "AWBBlue",
                                SettingsItemTypes.Number,
                                channelNum)
                            {
                                maxval = 255,
                                defval = B130Config.nAWBBlue,
                                ruPath = "Объектив.Уровень синего",
                                enPath = "Lens.Blue level"
                            };
                            descriptions.Add(item);
                            // BLCValue is the numeric level that goes with the BLC check above. It
                            // has its own key and is read from nBLCValue.
                            item = new SettingsItemDescription(
                                path,
                                "BLCValue",
                                SettingsItemTypes.Number,
                                channelNum)
                            {
                                maxval = 255,
                                defval = B130Config.nBLCValue,
                                ruPath = "Объектив.Уровень компенсации встречной засветки",
                                enPath = "Lens.Backlight compensation level"
                            };
                            descriptions.Add(item);
                            // No selvalIndex is set for image mode, so it shows the default
                            // position.
                            item = new SettingsItemDescription(
                                path,
                                "ImageMode",
                                SettingsItemTypes.vals,
                                channelNum);
                            item.SetValues("Mode1", "Mode2");
                            // Here the stored values and the resource keys are the same strings,
                            // Mode1 and Mode2.
                            item.SetLocalizedValueNames("Mode1", "Mode2");
                            item.ruPath = "Объектив.Режим изображения";
                            item.enPath = "Lens.Image mode";
                            descriptions.Add(item);
                            // The IR cut filter list has two entries and, unlike the lists around
                            // it, gets no localized value names.
                            item = new SettingsItemDescription(
                                path,
                                "IRcfControl",
                                SettingsItemTypes.vals,
                                channelNum);
                            item.SetValues("OUT=>IN", "IN<=OUT");
                            // bIRCFMode is used directly as a position in the two-entry list.
                            item.selvalIndex = B130Config.bIRCFMode;
                            item.ruPath = "Объектив.Управление ИК";
                            item.enPath = "Lens.IR control";
                            descriptions.Add(item);
							item = new SettingsItemDescription(
								path,
								"IRLightMode",
								SettingsItemTypes.vals,
								channelNum);
							item.SetValues("Normal", "850nm", "950nm");
							// bIRLight is used as a position: 0 is Normal, 1 is 850nm and 2 is
							// 950nm.
							item.selvalIndex = B130Config.bIRLight;
							// The values 850nm and 950nm are paired by position with the resource
							// keys IR850 and IR950; Normal uses the same text for both its value
							// and its key.
							item.SetLocalizedValueNames("Normal", "IR850", "IR950");
							item.ruPath = "Объектив.Тип ИК";
							item.enPath = "Lens.IR type";
							descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "ShutterPriorityValue",
                                SettingsItemTypes.vals,
                                channelNum);
                            // The shutter choices are given as fractions. The camera stores only
                            // the denominator.
                            item.SetValues("1/1", "1/2", "1/4", "1/8", "1/15", "1/30", "1/50", "1/60", "1/100",
                                "1/120", "1/180", "1/250", "1/500", "1/1000", "1/2000", "1/4000", "1/10000");
                            // The loop limit of 17 must match the number of values above. Adding
                            // or removing a value without changing it either misses entries or
                            // throws.
                            for (int i = 0; i < 17; i++)
                            {
                                // The text after '/' is compared with the camera value. Example:
                                // "1/250" splits into "1" and "250", which matches an
                                // nShutterPriValue of 250.
                                string[] pr = item.values[i].Split('/');
                                // If no entry's denominator matches, the loop ends without setting
                                // selvalIndex, and the default stays. "1/1" splits into "1" and
                                // "1", so a camera value of 1 selects the first entry.
                                if (pr[1] == B130Config.nShutterPriValue.ToString())
                                {
                                    item.selvalIndex = i;
                                    break;
                                }
                            }
                            item.ruPath = "Объектив.Приоритет затвора";
                            item.enPath = "Lens.Shutter priority";
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "ExposurePriorityValue",
                                SettingsItemTypes.vals,
                                channelNum);
                            // F-numbers are stored by the camera as ten times the value.
                            item.SetValues("F1.6", "F2.2", "F3.6", "F4.4", "F6.4", "F8.8", "F12", "F17", "F24", "F34");
                            // The loop limit of 10 must match the number of F-number values.
                            for (int i = 0; i < 10; i++)
                            {
                                // The leading 'F' is removed and the rest is parsed with the
                                // invariant culture, so the decimal point works under any locale.
                                // Example: "F12" becomes 12, times 10 is 120, which is compared
                                // with nExposurePriValue.
                                if ((Convert.ToDouble(item.values[i].Remove(0, 1), CultureInfo.InvariantCulture) * 10) == Convert.ToDouble(B130Config.nExposurePriValue))
                                {
                                    item.selvalIndex = i;
                                    break;
                                }
                            }
                            item.ruPath = "Объектив.Приоритет выдержки";
                            item.enPath = "Lens.Exposure Priority";
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "AutoGainPriority",
                                SettingsItemTypes.vals,
                                channelNum);
                            // Gain is stored in whole dB.
                            item.SetValues("0dB", "6dB", "12dB", "18dB", "24dB", "30dB");
                            // The loop limit of 6 must match the number of gain values.
                            for (int i = 0; i < 6; i++)
                            {
                                // Splitting on 'd' keeps the number in front of "dB". Example:
                                // "18dB" gives "18", which matches an nAGCPriValue of 18.
                                string[] pr = item.values[i].Split('d');
                                // Example: "0dB" splits on 'd' into "0" and "B", and
                                // Convert.ToInt32 parses "0". Every entry starts with plain
                                // digits, so the parse always succeeds. If no gain matches,
                                // selvalIndex keeps its default.
                                if (Convert.ToInt32(pr[0]) == B130Config.nAGCPriValue)
                                {
                                    item.selvalIndex = i;
                                    break;
                                }
                            }
                            item.ruPath = "Объектив.Приоритет автоматического усиления";
                            item.enPath = "Lens.Auto Gain Priority";
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "PowerFrequencyCompensation",
                                SettingsItemTypes.vals,
                                channelNum);
                            item.SetValues("50Hz", "60Hz");
                            // The labels 50Hz and 60Hz are the stored values; Freq50 and Freq60
                            // are the resource keys for their display text.
                            item.SetLocalizedValueNames("Freq50", "Freq60");
                            // nVideoHZ is used as a position: 0 is 50Hz and 1 is 60Hz.
                            item.selvalIndex = B130Config.nVideoHZ;
                            item.ruPath = "Объектив.Компенсация частоты сети питания";
                            item.enPath = "Lens.Power frequency compensation";
                            descriptions.Add(item);
                        }
                    }
                }
                catch { }
                #endregion

                #region Image Options
                try
                {
                    // The image capabilities depend only on the model and firmware. One set
                    // applies to every channel.
                    ImageOptionsStandart srcStandarts = ImageOptionsStandart.Distribute(
                        _camModel,
                        FirmwareVersion as BSeriesFirmwareVersion);
                    // srcSettings is indexed by channel number. Every slot is filled before any
                    // item is built, so a failed read on a later channel also throws away the
                    // reads already made.
                    BSeriesImageOptions[] srcSettings = new BSeriesImageOptions[channelNum];
                    // Image options are read per channel, switching the connection channel for
                    // each request.
                    for (uint cid = 0; cid < channelNum; cid++)
                    {
                        _conString.channel = cid;
                        // The cast assumes BSeriesImageOptions. A mismatch on any channel drops
                        // the whole Image section.
                        srcSettings[cid] = (BSeriesImageOptions)GetImageOptions();
                    }
                    // The saved channel is restored so that later sections read the selected
                    // channel.
                    _conString.channel = cameraId;
                    // All image items share the Image prefix with no numbered sub-prefix, because
                    // one standard covers every channel.
                    string path = "Image.";
                    if (srcStandarts.BrightnessSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "Brightness",
                               SettingsItemTypes.VarList,
                               channelNum);
                            item.minval = srcStandarts.BrightnessMin;
                            // The maximum shown is the shared maxValueParamImageOptions, not the
                            // device maximum. The raw value is passed through Helper.Scaling with
                            // the device maximum and this shared maximum, so that every model uses
                            // the same slider range.
                            item.maxval = maxValueParamImageOptions;
                            // multiVal is filled in channel order from srcSettings, so entry i
                            // always belongs to channel i.
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                // The same conversion is used for hue, saturation, contrast,
                                // acutance, gamma and the white balance levels below. Only the
                                // field name and the device maximum change.
                                item.multiVal[i] = Convert.ToInt32(Helper.Scaling(srcSettings[i].Brightness,
                                    srcStandarts.BrightnessMax, maxValueParamImageOptions));
                            }
                        }
                        else
                        {
                            // Single-channel mode uses channel 0's brightness, after scaling, as
                            // the default of a Number item with the same bounds.
                            item = new SettingsItemDescription(
                                path,
                                "Brightness",
                                SettingsItemTypes.Number,
                                channelNum);
                            // The minimum is taken from the device standard as is, while the
                            // maximum is the shared bound.
                            item.minval = srcStandarts.BrightnessMin;
                            item.maxval = maxValueParamImageOptions;
                            item.defval = Convert.ToInt32(Helper.Scaling(srcSettings[0].Brightness,
                                srcStandarts.BrightnessMax, maxValueParamImageOptions));
                        }
                        item.ruPath = "Изображениие.Яркость";
                        item.enPath = "Image.Brightness";
                        descriptions.Add(item);
                    }
                    // Hue, saturation, contrast, acutance and gamma each appear only when the
                    // image standard marks them as supported. Each takes its own minimum and
                    // device maximum from that standard.
                    if (srcStandarts.HueSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "Hue",
                               SettingsItemTypes.VarList,
                               channelNum);
                            item.minval = srcStandarts.HueMin;
                            item.maxval = maxValueParamImageOptions;
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiVal[i] = Convert.ToInt32(Helper.Scaling(srcSettings[i].Hue,
                                    srcStandarts.HueMax, maxValueParamImageOptions));
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "Hue",
                                SettingsItemTypes.Number,
                                channelNum);
                            item.minval = srcStandarts.HueMin;
                            item.maxval = maxValueParamImageOptions;
                            item.defval = Convert.ToInt32(Helper.Scaling(srcSettings[0].Hue,
                                srcStandarts.HueMax, maxValueParamImageOptions));
                        }
                        item.ruPath = "Изображениие.Оттенок";
                        item.enPath = "Image.Hue";
                        descriptions.Add(item);
                    }
                    if (srcStandarts.SaturationSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "Saturation",
                               SettingsItemTypes.VarList,
                               channelNum);
                            item.minval = srcStandarts.SaturationMin;
                            item.maxval = maxValueParamImageOptions;
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiVal[i] = Convert.ToInt32(Helper.Scaling(srcSettings[i].Saturation,
                                    srcStandarts.SaturationMax, maxValueParamImageOptions));
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "Saturation",
                                SettingsItemTypes.Number,
                                channelNum);
                            item.minval = srcStandarts.SaturationMin;
                            item.maxval = maxValueParamImageOptions;
                            item.defval = Convert.ToInt32(Helper.Scaling(srcSettings[0].Saturation,
                                srcStandarts.SaturationMax, maxValueParamImageOptions));
                        }
                        item.ruPath = "Изображениие.Насыщенность";
                        item.enPath = "Image.Saturation";
                        descriptions.Add(item);
                    }
                    if (srcStandarts.ContrastSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "Contrast",
                               SettingsItemTypes.VarList,
                               channelNum);
                            item.minval = srcStandarts.ContrastMin;
                            item.maxval = maxValueParamImageOptions;
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiVal[i] = Convert.ToInt32(Helper.Scaling(srcSettings[i].Contrast,
                                    srcStandarts.ContrastMax, maxValueParamImageOptions));
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "Contrast",
                                SettingsItemTypes.Number,
                                channelNum);
                            item.minval = srcStandarts.ContrastMin;
                            item.maxval = maxValueParamImageOptions;
                            item.defval = Convert.ToInt32(Helper.Scaling(srcSettings[0].Contrast,
                                srcStandarts.ContrastMax, maxValueParamImageOptions));
                        }
                        item.ruPath = "Изображениие.Контраст";
                        item.enPath = "Image.Contrast";
                        descriptions.Add(item);
                    }
                    if (srcStandarts.AcutanceSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "Acutance",
                               SettingsItemTypes.VarList,
                               channelNum);
                            item.minval = srcStandarts.AcutanceMin;
                            item.maxval = maxValueParamImageOptions;
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiVal[i] = Convert.ToInt32(Helper.Scaling(srcSettings[i].Acutance,
                                    srcStandarts.AcutanceMax, maxValueParamImageOptions));
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "Acutance",
                                SettingsItemTypes.Number,
                                channelNum);
                            item.minval = srcStandarts.AcutanceMin;
                            item.maxval = maxValueParamImageOptions;
                            item.defval = Convert.ToInt32(Helper.Scaling(srcSettings[0].Acutance,
                                srcStandarts.AcutanceMax, maxValueParamImageOptions));
                        }
                        item.ruPath = "Изображениие.Резкость";
                        item.enPath = "Image.Acutance";
                        descriptions.Add(item);
                    }
                    if (srcStandarts.GammaSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "Gamma",
                               SettingsItemTypes.VarList,
                               channelNum);
                            item.minval = srcStandarts.GammaMin;
                            item.maxval = maxValueParamImageOptions;
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiVal[i] = Convert.ToInt32(Helper.Scaling(srcSettings[i].Gamma,
                                    srcStandarts.GammaMax, maxValueParamImageOptions));
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "Gamma",
                                SettingsItemTypes.Number,
                                channelNum);
                            item.minval = srcStandarts.GammaMin;
                            item.maxval = maxValueParamImageOptions;
                            item.defval = Convert.ToInt32(Helper.Scaling(srcSettings[0].Gamma,
                                srcStandarts.GammaMax, maxValueParamImageOptions));
                        }
                        item.ruPath = "Изображениие.Гамма";
                        item.enPath = "Image.Gamma";
                        descriptions.Add(item);
                    }
                    // The white balance items use the short keys Red, Green and Blue under the
                    // Image prefix. Each has its own Supported flag, so a model can list any
                    // subset of the three.
                    if (srcStandarts.WBRedSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "Red",
                               SettingsItemTypes.VarList,
                               channelNum);
                            item.minval = srcStandarts.WBRedMin;
                            item.maxval = maxValueParamImageOptions;
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiVal[i] = Convert.ToInt32(Helper.Scaling(srcSettings[i].WBRed,
                                    srcStandarts.WBRedMax, maxValueParamImageOptions));
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "Red",
                                SettingsItemTypes.Number,
                                channelNum);
                            item.minval = srcStandarts.WBRedMin;
                            item.maxval = maxValueParamImageOptions;
                            item.defval = Convert.ToInt32(Helper.Scaling(srcSettings[0].WBRed,
                                srcStandarts.WBRedMax, maxValueParamImageOptions));
                        }
                        item.ruPath = "Изображениие.Уровень красного";
                        item.enPath = "Image.Red level";
                        descriptions.Add(item);
                    }
                    if (srcStandarts.WBGreenSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "Green",
                               SettingsItemTypes.VarList,
                               channelNum);
                            item.minval = srcStandarts.WBGreenMin;
                            item.maxval = maxValueParamImageOptions;
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiVal[i] = Convert.ToInt32(Helper.Scaling(srcSettings[i].WBGreen,
                                    srcStandarts.WBGreenMax, maxValueParamImageOptions));
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "Green",
                                SettingsItemTypes.Number,
                                channelNum);
                            item.minval = srcStandarts.WBGreenMin;
                            item.maxval = maxValueParamImageOptions;
                            item.defval = Convert.ToInt32(Helper.Scaling(srcSettings[0].WBGreen,
                                srcStandarts.WBGreenMax, maxValueParamImageOptions));
                        }
                        item.ruPath = "Изображениие.Уровень зеленого";
                        item.enPath = "Image.Green level";
                        descriptions.Add(item);
                    }
                    if (srcStandarts.WBBlueSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "Blue",
                               SettingsItemTypes.VarList,
                               channelNum);
                            item.minval = srcStandarts.WBBlueMin;
                            item.maxval = maxValueParamImageOptions;
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiVal[i] = Convert.ToInt32(Helper.Scaling(srcSettings[i].WBBlue,
                                    srcStandarts.WBBlueMax, maxValueParamImageOptions));
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "Blue",
                                SettingsItemTypes.Number,
                                channelNum);
                            item.minval = srcStandarts.WBBlueMin;
                            item.maxval = maxValueParamImageOptions;
                            item.defval = Convert.ToInt32(Helper.Scaling(srcSettings[0].WBBlue,
                                srcStandarts.WBBlueMax, maxValueParamImageOptions));
                        }
                        item.ruPath = "Изображениие.Уровень синего";
                        item.enPath = "Image.Blue level";
                        descriptions.Add(item);
                    }
                    // Flip and Mirror are plain booleans, so they need no scaling.
                    if (srcStandarts.FlipSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            // MultipleChecks keeps one flag per channel in multiCheck, filled in
                            // channel order from srcSettings.
                            item = new SettingsItemDescription(
                               path,
                               "Flip",
                               SettingsItemTypes.MultipleChecks,
                               channelNum);
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiCheck[i] = srcSettings[i].Flip;
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "Flip",
                                SettingsItemTypes.Check,
                                channelNum);
                            item.Check = srcSettings[0].Flip;
                        }
                        item.ruPath = "Изображение.Переворот";
                        item.enPath = "Image.Flip";
                        descriptions.Add(item);
                    }
                    if (srcStandarts.MirrorSupported)
                    {
                        // Mirror follows the Flip pattern, with its own Supported flag and the
                        // Mirror field of each channel.
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "Mirror",
                               SettingsItemTypes.MultipleChecks,
                               channelNum);
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiCheck[i] = srcSettings[i].Mirror;
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "Mirror",
                                SettingsItemTypes.Check,
                                channelNum);
                            item.Check = srcSettings[0].Mirror;
                        }
                        item.ruPath = "Изображение.Зеркальное отображение";
                        item.enPath = "Image.Mirrored image";
                        descriptions.Add(item);
                    }
                }
                catch { _conString.channel = cameraId; }
                #endregion

                #region OSD
                try
                {
                    // The text overlay capabilities are chosen by model only, with an empty
                    // version string.
                    TextOverlayStandart srcStandarts = TextOverlayStandart.Distribute(
                        _camModel, "");
                    // Each failed read is replaced by a new object, so no slot is null when the
                    // items are built.
                    TextOverlay[] srcSettings = new TextOverlay[channelNum];
                    for (uint cid = 0; cid < channelNum; cid++)
                    {
                        _conString.channel = cid;
                        // An overlay read that fails is handled per channel. That channel falls
                        // back to a default TextOverlay, so one bad channel does not remove the
                        // OSD section for the others.
                        try
                        {
                            srcSettings[cid] = (TextOverlay)GetOSDConfig();
                        }
                        catch
                        {
                            srcSettings[cid] = new TextOverlay();
                        }
                    }
                    // The saved channel is restored after the per-channel reads.
                    _conString.channel = cameraId;
                    string path = "OSD.";
                    // Each visibility flag becomes a check item, or a per-channel list of checks
                    // in multi-channel mode. A channel that fell back to a new TextOverlay
                    // contributes whatever values that object starts with.
                    if (srcStandarts.IsVisibleBitrateSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "OSDBitrate",
                               SettingsItemTypes.MultipleChecks,
                               channelNum);
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiCheck[i] = srcSettings[i].IsVisibleBitrate;
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "OSDBitrate",
                                SettingsItemTypes.Check,
                                channelNum);
                            item.Check = srcSettings[0].IsVisibleBitrate;
                        }
                        item.ruPath = "OSD.Отображение битрейта";
                        item.enPath = "OSD.Show bitrate";
                        descriptions.Add(item);
                    }
                    // Date, time, title and weekday visibility follow the same pattern as the
                    // bitrate flag, each guarded by its own Supported flag from the overlay
                    // standard.
                    if (srcStandarts.IsVisibleDateSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "OSDDate",
                               SettingsItemTypes.MultipleChecks,
                               channelNum);
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiCheck[i] = srcSettings[i].IsVisibleDate;
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "OSDDate",
                                SettingsItemTypes.Check,
                                channelNum);
                            item.Check = srcSettings[0].IsVisibleDate;
                        }
                        item.ruPath = "OSD.Отображение даты";
                        item.enPath = "OSD.Show date";
                        descriptions.Add(item);
                    }
                    if (srcStandarts.IsVisibleTimeSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "OSDTime",
                               SettingsItemTypes.MultipleChecks,
                               channelNum);
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiCheck[i] = srcSettings[i].IsVisibleTime;
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "OSDTime",
                                SettingsItemTypes.Check,
                                channelNum);
                            item.Check = srcSettings[0].IsVisibleTime;
                        }
                        item.ruPath = "OSD.Отображение времени";
                        item.enPath = "OSD.Show time";
                        descriptions.Add(item);
                    }
                    if (srcStandarts.IsVisibleTitleSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "OSDTitle",
                               SettingsItemTypes.MultipleChecks,
                               channelNum);
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiCheck[i] = srcSettings[i].IsVisibleTitle;
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "OSDTitle",
                                SettingsItemTypes.Check,
                                channelNum);
                            item.Check = srcSettings[0].IsVisibleTitle;
                        }
                        item.ruPath = "OSD.Отображение примечания";
                        item.enPath = "OSD.Show title";
                        descriptions.Add(item);
                    }
                    if (srcStandarts.IsVisibleWeekSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "OSDWeek",
                               SettingsItemTypes.MultipleChecks,
                               channelNum);
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiCheck[i] = srcSettings[i].IsVisibleWeek;
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "OSDWeek",
                                SettingsItemTypes.Check,
                                channelNum);
                            item.Check = srcSettings[0].IsVisibleWeek;
                        }
                        item.ruPath = "OSD.Отображение дня недели";
                        item.enPath = "OSD.Show day of week";
                        descriptions.Add(item);
                    }
                    // The title is a string item. In multi-channel mode, multiStr holds one title
                    // per channel in channel order.
                    if (srcStandarts.TitleSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "Title",
                               SettingsItemTypes.MultipleStrings,
                               channelNum);
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiStr[i] = srcSettings[i].Title;
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "Title",
                                SettingsItemTypes.String,
                                channelNum);
                            item.defstrval = srcSettings[0].Title;
                        }
                        // Titles are limited to 64 characters, in both single and multi-channel
                        // form.
                        item.maxlen = 64;
                        item.ruPath = "OSD.Текст примечания";
                        item.enPath = "OSD.Title text";
                        descriptions.Add(item);
                    }
                    if (srcStandarts.ColorSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "Color",
                               SettingsItemTypes.MultipleVals,
                               channelNum);
                            // Color is stored as a position in ColorAvailable, not as a name. The
                            // camera value is used directly as the index.
                            item.values = srcStandarts.ColorAvailable.Split(';');
                            // The value is copied without a lookup, so it is the list position
                            // itself. Example: a Color of 2 on a channel selects the third name in
                            // ColorAvailable for that channel.
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiSel[i] = srcSettings[i].Color;
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "Color",
                                SettingsItemTypes.vals,
                                channelNum);
                            item.values = srcStandarts.ColorAvailable.Split(';');
                            item.selvalIndex = srcSettings[0].Color;
                        }
                        item.maxlen = 64;
                        item.ruPath = "OSD.Цвет текста";
                        item.enPath = "OSD.Color";
                        descriptions.Add(item);
                    }
                }
                catch { }
                #endregion

                #region Audio Options
                try
                {
                    // The audio capabilities depend on the model and firmware.
                    AudioOptionsStandart srcStandarts = AudioOptionsStandart.Distribute(_camModel,
                        FirmwareVersion as BSeriesFirmwareVersion);
                    // srcSettings is indexed by channel number and filled completely before any
                    // audio item is built.
                    BSeriesAudioOptions[] srcSettings = new BSeriesAudioOptions[channelNum];
                    // Audio options are read per channel. Unlike the OSD section, a failure on any
                    // channel drops the whole Audio section.
                    for (uint cid = 0; cid < channelNum; cid++)
                    {
                        _conString.channel = cid;
                        srcSettings[cid] = (BSeriesAudioOptions)GetAudioOptions();
                    }
                    // The channel is set back before any item is built. If a read throws, the
                    // catch below sets it back as well.
                    _conString.channel = cameraId;
                    string path = "Audio.";
                    // Audio on/off is a check item, or one check per channel in multi-channel
                    // mode, taken from AudioOn.
                    if (srcStandarts.AudioOnSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "AudioOn",
                               SettingsItemTypes.MultipleChecks,
                               channelNum);
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiCheck[i] = srcSettings[i].AudioOn;
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "AudioOn",
                                SettingsItemTypes.Check,
                                channelNum);
                            item.Check = srcSettings[0].AudioOn;
                        }
                        item.ruPath = "Аудио.Звук вкл/выкл";
                        item.enPath = "Аудио.Звук вкл/выкл";
                        descriptions.Add(item);
                    }
                    // The audio format list is split from AudioFormatAvailable and matched through
                    // GetName, as the video format is. The break makes the first match win.
                    if (srcStandarts.AudioFormatSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "AudioFormat",
                               SettingsItemTypes.MultipleVals,
                               channelNum);
                            item.values = srcStandarts.AudioFormatAvailable.Split(';');
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                for (int j = 0; j < item.values.Length; j++)
                                {
                                    // The audio format is matched by name. If no name matches, the
                                    // channel keeps the default entry.
                                    if (srcSettings[i].AudioFormat.GetName() == item.values[j])
                                    {
                                        item.multiSel[i] = j;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "AudioFormat",
                                SettingsItemTypes.vals,
                                channelNum);
                            item.values = srcStandarts.AudioFormatAvailable.Split(';');
                            for (int j = 0; j < item.values.Length; j++)
                            {
                                if (item.values[j] == (srcSettings[0].AudioFormat.GetName()))
                                {
                                    item.selvalIndex = j;
                                    break;
                                }
                            }
                        }
                        item.ruPath = "Аудио.Кодек аудио";
                        item.enPath = "Audio.Audio codec";
                        descriptions.Add(item);
                    }
                    // The sample rate is a list item like the format, but the camera value is
                    // turned into text with ToString rather than GetName before the comparison.
                    if (srcStandarts.SamplingFreqSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "SampleRate",
                               SettingsItemTypes.MultipleVals,
                               channelNum);
                            item.values = srcStandarts.SamplingFreqAvailable.Split(';');
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                for (int j = 0; j < item.values.Length; j++)
                                {
                                    // The sampling rate is matched by its decimal text, so the
                                    // values in SamplingFreqAvailable must be written the same way
                                    // ToString writes them.
                                    if (item.values[j] == (srcSettings[i].SamplingFreq.ToString()))
                                    {
                                        item.multiSel[i] = j;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "SampleRate",
                                SettingsItemTypes.vals,
                                channelNum);
                            item.values = srcStandarts.SamplingFreqAvailable.Split(';');
                            for (int j = 0; j < item.values.Length; j++)
                            {
                                if (item.values[j] == (srcSettings[0].SamplingFreq.ToString()))
                                {
                                    item.selvalIndex = j;
                                    break;
                                }
                            }
                        }
                        item.ruPath = "Аудио.Частота дискретизации";
                        item.enPath = "Audio.Samplerate";
                        descriptions.Add(item);
                    }
                    // The audio source is matched through GetName against the entries of
                    // SourceAvailable, the same way as the format.
                    if (srcStandarts.SourceSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "Source",
                               SettingsItemTypes.MultipleVals,
                               channelNum);
                            item.values = srcStandarts.SourceAvailable.Split(';');
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                for (int j = 0; j < item.values.Length; j++)
                                {
                                    if (srcSettings[i].Source.GetName() == item.values[j])
                                    {
                                        item.multiSel[i] = j;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "Source",
                                SettingsItemTypes.vals,
                                channelNum);
                            item.values = srcStandarts.SourceAvailable.Split(';');
                            for (int j = 0; j < item.values.Length; j++)
                            {
                                if (item.values[j] == (srcSettings[0].Source.GetName()))
                                {
                                    item.selvalIndex = j;
                                    break;
                                }
                            }
                        }
                        item.ruPath = "Аудио.Источник";
                        item.enPath = "Audio.Source";
                        descriptions.Add(item);
                    }
                    // Audio bitrate is offered as a list from AudioBitrateAvailable, not as a
                    // number with bounds, and the camera value is found by its ToString text.
                    if (srcStandarts.AudioBitrateSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "AudioBitrate",
                               SettingsItemTypes.MultipleVals,
                               channelNum);
                            item.values = srcStandarts.AudioBitrateAvailable.Split(';');
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                for (int j = 0; j < item.values.Length; j++)
                                {
                                    // The audio bitrate is also compared as text.
                                    if (srcSettings[i].AudioBitrate.ToString() == item.values[j])
                                    {
                                        item.multiSel[i] = j;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "AudioBitrate",
                                SettingsItemTypes.vals,
                                channelNum);
                            item.values = srcStandarts.AudioBitrateAvailable.Split(';');
                            for (int j = 0; j < item.values.Length; j++)
                            {
                                if (item.values[j] == srcSettings[0].AudioBitrate.ToString())
                                {
                                    item.selvalIndex = j;
                                    break;
                                }
                            }
                        }
                        item.ruPath = "Аудио.Битрейт";
                        item.enPath = "Audio.Bitrate";
                        descriptions.Add(item);
                    }
                    if (srcStandarts.AudioInVolumeSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "AudioInVolume",
                               SettingsItemTypes.VarList,
                               channelNum);
                            // The volume limits come from the audio standard, and the raw values
                            // are not scaled.
                            item.minval = srcStandarts.AudioInVolumeMin;
                            item.maxval = srcStandarts.AudioInVolumeMax;
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiVal[i] = Convert.ToInt32(srcSettings[i].AudioInVolume);
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "AudioInVolume",
                                SettingsItemTypes.Number,
                                channelNum);
                            item.minval = srcStandarts.AudioInVolumeMin;
                            item.maxval = srcStandarts.AudioInVolumeMax;
                            item.defval = Convert.ToInt32(srcSettings[0].AudioInVolume);
                        }
                        item.ruPath = "Аудио.Входное усиление";
                        item.enPath = "Audio.In volume";
                        descriptions.Add(item);
                    }
                    // Output volume repeats the input volume pattern, with its own bounds from the
                    // audio standard.
                    if (srcStandarts.AudioOutVolumeSupported)
                    {
                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                               path,
                               "AudioOutVolume",
                               SettingsItemTypes.VarList,
                               channelNum);
                            item.minval = srcStandarts.AudioOutVolumeMin;
                            item.maxval = srcStandarts.AudioOutVolumeMax;
                            for (int i = 0; i < srcSettings.Length; i++)
                            {
                                item.multiVal[i] = Convert.ToInt32(srcSettings[i].AudioOutVolume);
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "AudioOutVolume",
                                SettingsItemTypes.Number,
                                channelNum);
                            item.minval = srcStandarts.AudioOutVolumeMin;
                            item.maxval = srcStandarts.AudioOutVolumeMax;
                            item.defval = Convert.ToInt32(srcSettings[0].AudioOutVolume);
                        }
                        item.ruPath = "Аудио.Выходное усиление";
                        item.enPath = "Audio.Out volume";
                        descriptions.Add(item);
                    }
                }
                catch { _conString.channel = cameraId; }
                #endregion

                #region Users
                try
                {
                    // Users are listed on a single entry, not one entry per user.
                    List<IAMUserOptions> userConfigs = GetUserConfig();
                    string path = "Users.";
                    // All users go into one vals item whose entries are the packed user strings,
                    // and the selection marks a user with level 1.
                    SettingsItemDescription item = new SettingsItemDescription(
                        path,
                        "UserList",
                        SettingsItemTypes.vals,
                        channelNum);
                    // With no users, the value list is empty and nothing is selected.
                    item.values = new string[userConfigs.Count];
                    // Example: u1 with password p1 and level 2, followed by u2 with p2 and level
                    // 1, give the entries "u1:p1:2" and "u2:p2:1", and selvalIndex becomes 1.
                    for (int i = 0; i < userConfigs.Count; i++)
                    {
                        // Each entry packs the name, password and level into one string separated
                        // by ':'. A name or password that contains ':' cannot be split back apart
                        // reliably.
                        item.values[i] = userConfigs[i].username + ":" + userConfigs[i].password + ":" + userConfigs[i].level;
                        // If several users have level 1, the last one in the list ends up
                        // selected.
                        if (userConfigs[i].level == 1)
                        {
                            item.selvalIndex = i;
                        }
                    }
                    item.ruPath = "Пользователи.Список пользователей";
                    item.enPath = "Users.User list";
                    descriptions.Add(item);
                }
                catch { }
                #endregion

                #region Email
                try
                {
                    // Every e-mail item comes from this single GetMailConfig call, so if it
                    // throws, none of them is added.
                    MailConfig mailSettings = GetMailConfig();
                    string path = "Email.";

                    // Any non-zero MotionMailOpen shows this switch as on.
                    SettingsItemDescription item = new SettingsItemDescription(
                        path,
                        "MailOnMotionDetect",
                        SettingsItemTypes.Check,
                        channelNum)
                    {
                        Check = Convert.ToBoolean(mailSettings.MotionMailOpen),
                        ruPath = "Email.Отправлять по детектору движения",
                        enPath = "Email.Send on motion detection"
                    };
                    descriptions.Add(item);
                    // The snapshot flag is kept per channel: multi-channel mode builds a list of
                    // checks from MotionMail, and single-channel mode builds one check.
                    if (multipleMode)
                    {
                        item = new SettingsItemDescription(
                            path,
                            "SnapshotOnMotionDetect",
                            SettingsItemTypes.MultipleChecks,
                            channelNum);
                        // The loop follows the length of MotionMail, not channelNum. If the camera
                        // returns more entries than there are channels, multiCheck may be indexed
                        // past its end, and the rest of the e-mail section is dropped.
                        for (int i = 0; i < mailSettings.MotionMail.Length; i++)
                        {
                            // Each MotionMail entry becomes a check through Convert.ToBoolean, so
                            // any non-zero entry is on.
                            item.multiCheck[i] = Convert.ToBoolean(mailSettings.MotionMail[i]);
                        }
                    }
                    else
                    {
                        item = new SettingsItemDescription(
                            path,
                            "SnapshotOnMotionDetect",
                            SettingsItemTypes.Check,
                            channelNum);
                        // Single-channel mode reads the first entry, which assumes MotionMail is
                        // not empty.
                        item.Check = Convert.ToBoolean(mailSettings.MotionMail[0]);
                    }
                    // maxlen has no effect on a check item here. It is kept as set.
                    item.maxlen = 4;
                    item.ruPath = "Email.Отправлять снимок по детектору движения";
                    item.enPath = "Email.Send snapshot on motion detection";
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "MailOnDetector",
                        SettingsItemTypes.Check,
                        channelNum);
                    item.Check = Convert.ToBoolean(mailSettings.MotionMailOpen);
                    item.ruPath = "Email.Отправлять по сенсору";
                    item.enPath = "Email.Send on motion sensor";
                    descriptions.Add(item);
                    // The sensor snapshot flags repeat the motion snapshot pattern, using
                    // SensorMail.
                    if (multipleMode)
                    {
                        item = new SettingsItemDescription(
                            path,
                            "SnapshotOnDetector",
                            SettingsItemTypes.MultipleChecks,
                            channelNum);
                        for (int i = 0; i < mailSettings.SensorMail.Length; i++)
                        {
                            item.multiCheck[i] = Convert.ToBoolean(mailSettings.SensorMail[i]);
                        }
                    }
                    else
                    {
                        item = new SettingsItemDescription(
                            path,
                            "SnapshotOnDetector",
                            SettingsItemTypes.Check,
                            channelNum);
                        // Single-channel mode reads only the first SensorMail entry.
                        item.Check = Convert.ToBoolean(mailSettings.SensorMail[0]);
                    }
                    item.ruPath = "Email.Отправлять снимок по сенсору";
                    item.enPath = "Email.Send snapshot on sensor";
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "Sender",
                        SettingsItemTypes.String,
                        channelNum);
                    // The mail strings come from fixed-size buffers padded with NUL characters.
                    // Removing the NULs keeps the padding out of the text and out of the length
                    // count.
                    item.defstrval = mailSettings.FromMailAddr.Replace("\0", "");
                    item.ruPath = "Email.Адрес отправителя";
                    item.enPath = "Email.Sender address";
                    item.maxlen = 32;
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "Receiver",
                        SettingsItemTypes.String,
                        channelNum);
                    // Replace removes every NUL, not only those at the end: "ab\0\0" becomes "ab",
                    // and "a\0b" becomes "ab" as well.
                    item.defstrval = mailSettings.ToMailAddr.Replace("\0", "");
                    item.maxlen = 32;
                    item.ruPath = "Email.Адрес получателя";
                    item.enPath = "Email.Receiver address";
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "SMTPServer",
                        SettingsItemTypes.String,
                        channelNum);
                    item.defstrval = mailSettings.SmtpServer.Replace("\0", "");
                    item.ruPath = "Email.Адрес SMTP сервера";
                    item.enPath = "Email.SMTP server address";
                    item.maxlen = 32;
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "SMTPLogin",
                        SettingsItemTypes.String,
                        channelNum);
                    item.defstrval = mailSettings.SmtpUser.Replace("\0", "");
                    item.maxlen = 32;
                    item.ruPath = "Email.Имя пользователя для SMTP сервера";
                    item.enPath = "Email.SMTP server username";
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "SMTPPwd",
                        SettingsItemTypes.String,
                        channelNum);
                    item.defstrval = mailSettings.SmtpPassword.Replace("\0", "");
                    item.ruPath = "Email.Пароль для SMTP сервера";
                    item.enPath = "Email.SMTP server password";
                    item.maxlen = 32;
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "MessageSubject",
                        SettingsItemTypes.String,
                        channelNum);
                    item.defstrval = mailSettings.SubjectMail.Replace("\0", "");
                    item.maxlen = 32;
                    item.ruPath = "Email.Тема письма";
                    item.enPath = "Email.Message subject";
                    descriptions.Add(item);
                    // The SMTP port runs from 1 to ushort.MaxValue, which is 65535.
                    item = new SettingsItemDescription(
                        path,
                        "SMTPPort",
                        SettingsItemTypes.Number,
                        channelNum);
                    item.defval = mailSettings.SmtpPort;
                    item.ruPath = "Email.SMTP порт";
                    item.enPath = "Email.SMTP port";
                    item.minval = 1;
                    item.maxval = ushort.MaxValue;
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "SSLOn",
                        SettingsItemTypes.Check,
                        channelNum);
                    // ProtocolType is read as a flag: 0 means SSL is off and any other value means
                    // on.
                    item.Check = Convert.ToBoolean(mailSettings.ProtocolType);
                    item.ruPath = "Email.SSL вкл/выкл";
                    item.enPath = "Email.SSL on/off";
                    descriptions.Add(item);
                }
                catch { }
                #endregion

                #region FTP Settings
                try
                {
                    // The FTP configuration is not requested for the "B-9xx" model, and that
                    // comparison is an exact string match.
                    FTPConfig ftpSettings = (_camModel != "B-9xx") ? GetFtpConfig() : null;
                    if (ftpSettings != null)
                    {
                        // FTP items are added only when a configuration came back. A null from
                        // GetFtpConfig skips them as quietly as the B-9xx model test does.
                        string path = "FTP.";
                        SettingsItemDescription item = new SettingsItemDescription(
                            path,
                            "FTPUrl",
                            SettingsItemTypes.String,
                            channelNum);
                        // FTP strings are padded with NULs the same way as the mail fields.
                        item.defstrval = ftpSettings.FtpUrl.Replace("\0", "");
                        item.maxlen = 32;
                        item.ruPath = "FTP.Адрес FTP-сервера";
                        item.enPath = "FTP.FTP server address";
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                            path,
                            "FTPPath",
                            SettingsItemTypes.String,
                            channelNum);
                        item.defstrval = ftpSettings.FtpPath.Replace("\0", "");
                        item.maxlen = 32;
                        item.ruPath = "FTP.Путь к файлу на FTP сервере";
                        item.enPath = "FTP.Path to file on FTP server";
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                            path,
                            "FTPUser",
                            SettingsItemTypes.String,
                            channelNum);
                        item.defstrval = ftpSettings.FtpUser.Replace("\0", "");
                        item.maxlen = 32;
                        item.ruPath = "FTP.Имя пользователя FTP";
                        item.enPath = "FTP.FTP login";
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                            path,
                            "FTPPwd",
                            SettingsItemTypes.String,
                            channelNum);
                        item.defstrval = ftpSettings.FtpPsw.Replace("\0", "");
                        item.maxlen = 32;
                        item.ruPath = "FTP.Пароль FTP";
                        item.enPath = "FTP.FTP password";
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                            path,
                            "FTPPort",
                            SettingsItemTypes.Number,
                            channelNum);
                        item.defval = ftpSettings.FtpPort;
                        item.ruPath = "FTP.Порт FTP";
                        item.enPath = "FTP.FTP port";
                        // The FTP ports allow 0, while the SMTP and UPnP ports start at 1.
                        item.minval = 0;
                        item.maxval = ushort.MaxValue;
                        descriptions.Add(item);
                        // The second FTP server repeats the address, path, login, password and
                        // port items under FTP2 keys, with the same limits as the first.
                        item = new SettingsItemDescription(
                            path,
                            "FTP2Url",
                            SettingsItemTypes.String,
                            channelNum);
                        item.defstrval = ftpSettings.FtpURL2.Replace("\0", "");
                        item.maxlen = 32;
                        item.ruPath = "FTP.Адрес дополнительного FTP-сервера";
                        item.enPath = "FTP.Additional FTP server address";
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                            path,
                            "FTP2Path",
                            SettingsItemTypes.String,
                            channelNum);
                        item.defstrval = ftpSettings.FtpPath2.Replace("\0", "");
                        item.maxlen = 32;
                        item.ruPath = "FTP.Путь к файлу на дополнительном FTP сервере";
                        item.enPath = "FTP.Path to file on additional FTP server";
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                            path,
                            "FTP2User",
                            SettingsItemTypes.String,
                            channelNum);
                        item.defstrval = ftpSettings.FtpUser2.Replace("\0", "");
                        item.maxlen = 32;
                        item.ruPath = "FTP.Имя пользователя дополнительного FTP-сервера";
                        item.enPath = "FTP.Additional FTP server login";
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                            path,
                            "FTP2Pwd",
                            SettingsItemTypes.String,
                            channelNum);
                        item.defstrval = ftpSettings.FtpPsw2.Replace("\0", "");
                        item.maxlen = 32;
                        item.ruPath = "FTP.Пароль дополнительного FTP-сервера";
                        item.enPath = "FTP.Additional FTP server password";
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                            path,
                            "FTP2Port",
                            SettingsItemTypes.Number,
                            channelNum);
                        item.defval = ftpSettings.FtpPort2;
                        item.ruPath = "FTP.Порт дополнительного FTP-сервера";
                        item.enPath = "FTP.Additional FTP server port";
                        item.minval = 0;
                        item.maxval = ushort.MaxValue;
                        descriptions.Add(item);
                    }
                }
                catch { }
                #endregion

                #region UPNP Settings
                try
                {
                    // UPnP has no per-channel values. Every item is a single value.
                    UpnpConfig upnpSettings = GetUpnpConfig();
                    string path = "UPNP.";
                    SettingsItemDescription item = new SettingsItemDescription(
                        path,
                        "UPNPOn",
                        SettingsItemTypes.Check,
                        channelNum);
                    // Any non-zero UpnpOpen shows the UPnP switch as on.
                    item.Check = Convert.ToBoolean(upnpSettings.UpnpOpen);
                    item.ruPath = "UPNP.UPNP вкл/выкл";
                    item.enPath = "UPNP.UPNP on/off";
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "UPNPInterface",
                        SettingsItemTypes.vals,
                        channelNum);
                    item.SetValues("Wired", "Wireless");
                    item.SetLocalizedValueNames("Wired", "WireLess");
                    // UpnpEthNo is used as a position: 0 is Wired and 1 is Wireless.
                    item.selvalIndex = upnpSettings.UpnpEthNo;
                    item.ruPath = "UPNP.Интерфейс для UPNP";
                    item.enPath = "UPNP.UPNP interface";
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "UPNPMode",
                        SettingsItemTypes.vals,
                        channelNum);
                    item.SetValues("Appointed", "Auto");
                    item.SetLocalizedValueNames("Manual", "Auto");
                    // UpnpMode is used as a position: 0 is "Appointed", shown as Manual, and 1 is
                    // "Auto".
                    item.selvalIndex = upnpSettings.UpnpMode;
                    item.ruPath = "UPNP.Режим UPNP";
                    item.enPath = "UPNP.UPNP mode";
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "UPNPWebPort",
                        SettingsItemTypes.Number,
                        channelNum);
                    // Both UPnP ports run from 1 to 65535, like the SMTP port.
                    item.defval = upnpSettings.UpnpPortWeb;
                    item.ruPath = "UPNP.Веб порт для UPNP";
                    item.enPath = "UPNP.UPNP web port";
                    item.minval = 1;
                    item.maxval = ushort.MaxValue;
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "UPNPDataPort",
                        SettingsItemTypes.Number,
                        channelNum);
                    item.defval = upnpSettings.UpnpPortData;
                    item.ruPath = "UPNP.Порт данных для UPNP";
                    item.enPath = "UPNP.UPNP data port";
                    item.minval = 1;
                    item.maxval = ushort.MaxValue;
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "UPNPHost",
                        SettingsItemTypes.String,
                        channelNum);
                    // The host is stored as a packed integer and turned into dotted text for
                    // display.
                    item.defstrval = ToolsClass.IntToIP(upnpSettings.UpnpHost);
                    item.ruPath = "UPNP.Хост UPNP";
                    item.enPath = "UPNP.UPNP host";
                    item.maxlen = 25;
                    descriptions.Add(item);
                    // The port statuses are shown as plain numbers with no range set.
                    item = new SettingsItemDescription(
                        path,
                        "UPNPDataStatus",
                        SettingsItemTypes.Number,
                        channelNum);
                    item.defval = upnpSettings.UpnpStatusData;
                    item.ruPath = "UPNP.Статус порта данных UPNP";
                    item.enPath = "UPNP.UPNP data port status";
                    descriptions.Add(item);
                    item = new SettingsItemDescription(
                        path,
                        "UPNPWebStatus",
                        SettingsItemTypes.Number,
                        channelNum);
                    item.defval = upnpSettings.UpnpStatusWeb;
                    item.ruPath = "UPNP.Статус веб порта UPNP";
                    item.enPath = "UPNP.UPNP web port status";
                    descriptions.Add(item);
                }
                catch { }
                #endregion

                #region PTZ Protocol
                try
                {
                    // A null result leaves out every COM item without an error, and an exception
                    // does the same through the catch.
                    PTZProtocolConfig serialProtocolConfig = GetPTZProtocolConfig();
                    // Serial port settings are only listed when the camera returns a
                    // configuration.
                    if (serialProtocolConfig != null)
                    {
                        string path = "COM.";

                        SettingsItemDescription item;
                        if (multipleMode)
                        {
                            item = new SettingsItemDescription(
                                path,
                                "RS485TargetAddr",
                                SettingsItemTypes.VarList,
                                channelNum);
                            // The multi-channel form follows the length of DevicesAddresses, which
                            // is expected to be no more than channelNum.
                            for (int i = 0; i < serialProtocolConfig.DevicesAddresses.Length; i++)
                            {
                                item.multiVal[i] = serialProtocolConfig.DevicesAddresses[i];
                            }
                        }
                        else
                        {
                            item = new SettingsItemDescription(
                                path,
                                "RS485TargetAddr",
                                SettingsItemTypes.Number,
                                channelNum);
                            // The single-channel form uses DeviceAddress, a separate field from
                            // the DevicesAddresses array used in multi-channel mode.
                            item.defval = serialProtocolConfig.DeviceAddress;
                        }
                        item.ruPath = "COM-порты.Адрес целевого устройства";
                        item.enPath = "COM ports.Target device address";
                        // Device addresses are limited to 0 to 255, which fits one byte.
                        item.maxval = 255;
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                            path,
                            "BaudRate",
                            SettingsItemTypes.vals,
                            channelNum);
                        // Port entry 0 is labelled RS485 and entry 1 RS232. Both must exist, or
                        // the rest of the section is dropped.
                        item.values = new string[serialProtocolConfig.PortConfigurationList[0].AllowBaudRate.Count];
                        for (int i = 0; i < item.values.Length; i++)
                        {
                            // Example: with allowed rates 2400, 4800 and 9600 and a current
                            // BaudRate of 9600, the values become "2400", "4800" and "9600", and
                            // selvalIndex ends at 2.
                            item.values[i] = serialProtocolConfig.PortConfigurationList[0].AllowBaudRate[i].ToString();
                            // The list has no break, so if a value appears twice, the last match
                            // is selected. If nothing matches, selvalIndex keeps its default.
                            if (serialProtocolConfig.PortConfigurationList[0].BaudRate == serialProtocolConfig.PortConfigurationList[0].AllowBaudRate[i])
                            {
                                item.selvalIndex = i;
                            }
                        }
                        item.ruPath = "COM-порты.Скорость порта RS485";
                        item.enPath = "COM ports.RS485 port rate";
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                            path,
                            "BaudRate1",
                            SettingsItemTypes.vals,
                            channelNum);
                        // The RS232 rate list is built the same way from port entry 1. The RS485
                        // item uses the key BaudRate, and the RS232 one adds the suffix 1.
                        item.values = new string[serialProtocolConfig.PortConfigurationList[1].AllowBaudRate.Count];
                        for (int i = 0; i < item.values.Length; i++)
                        {
                            item.values[i] = serialProtocolConfig.PortConfigurationList[1].AllowBaudRate[i].ToString();
                            if (serialProtocolConfig.PortConfigurationList[1].BaudRate == serialProtocolConfig.PortConfigurationList[1].AllowBaudRate[i])
                            {
                                item.selvalIndex = i;
                            }
                        }
                        item.ruPath = "COM-порты.Скорость порта RS232";
                        item.enPath = "COM ports.RS232 port rate";
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                           path,
                           "DataBits",
                           SettingsItemTypes.vals,
                           channelNum);
                        // Data bits, stop bits, parity and flow control follow the baud rate
                        // pattern: the port entry's allowed values become text, and the current
                        // value picks the position.
                        item.values = new string[serialProtocolConfig.PortConfigurationList[0].AllowDataBit.Count];
                        for (int i = 0; i < item.values.Length; i++)
                        {
                            item.values[i] = serialProtocolConfig.PortConfigurationList[0].AllowDataBit[i].ToString();
                            if (serialProtocolConfig.PortConfigurationList[0].DataBit == serialProtocolConfig.PortConfigurationList[0].AllowDataBit[i])
                            {
                                item.selvalIndex = i;
                            }
                        }
                        item.ruPath = "COM-порты.Биты данных для RS485";
                        item.enPath = "COM ports.RS485 data bits";
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                           path,
                           "DataBits1",
                           SettingsItemTypes.vals,
                           channelNum);
                        item.values = new string[serialProtocolConfig.PortConfigurationList[1].AllowDataBit.Count];
                        for (int i = 0; i < item.values.Length; i++)
                        {
                            item.values[i] = serialProtocolConfig.PortConfigurationList[1].AllowDataBit[i].ToString();
                            if (serialProtocolConfig.PortConfigurationList[1].DataBit == serialProtocolConfig.PortConfigurationList[1].AllowDataBit[i])
                            {
                                item.selvalIndex = i;
                            }
                        }
                        item.ruPath = "COM-порты.Биты данных для RS232";
                        item.enPath = "COM ports.RS232 data bits";
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                          path,
                          "StopBits",
                          SettingsItemTypes.vals,
                          channelNum);
                        item.values = new string[serialProtocolConfig.PortConfigurationList[0].AllowStopBit.Count];
                        for (int i = 0; i < item.values.Length; i++)
                        {
                            item.values[i] = serialProtocolConfig.PortConfigurationList[0].AllowStopBit[i].ToString();
                            if (serialProtocolConfig.PortConfigurationList[0].StopBit == serialProtocolConfig.PortConfigurationList[0].AllowStopBit[i])
                            {
                                item.selvalIndex = i;
                            }
                        }
                        item.ruPath = "COM-порты.Стоп-бит для RS485";
                        item.enPath = "COM ports.RS485 stop bit";
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                          path,
                          "StopBits1",
                          SettingsItemTypes.vals,
                          channelNum);
                        item.values = new string[serialProtocolConfig.PortConfigurationList[1].AllowStopBit.Count];
                        for (int i = 0; i < item.values.Length; i++)
                        {
                            item.values[i] = serialProtocolConfig.PortConfigurationList[1].AllowStopBit[i].ToString();
                            if (serialProtocolConfig.PortConfigurationList[1].StopBit == serialProtocolConfig.PortConfigurationList[1].AllowStopBit[i])
                            {
                                item.selvalIndex = i;
                            }
                        }
                        item.ruPath = "COM-порты.Стоп-бит для RS232";
                        item.enPath = "COM ports.RS232 stop bit";
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                          path,
                          "Parity",
                          SettingsItemTypes.vals,
                          channelNum);
                        // Parity takes its allowed values from AllowCheck and its current value
                        // from Check.
                        item.values = new string[serialProtocolConfig.PortConfigurationList[0].AllowCheck.Count];
                        for (int i = 0; i < item.values.Length; i++)
                        {
                            item.values[i] = serialProtocolConfig.PortConfigurationList[0].AllowCheck[i].ToString();
                            if (serialProtocolConfig.PortConfigurationList[0].Check == serialProtocolConfig.PortConfigurationList[0].AllowCheck[i])
                            {
                                item.selvalIndex = i;
                            }
                        }
                        item.ruPath = "COM-порты.Четность для RS485";
                        item.enPath = "COM ports.RS485 parity";
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                          path,
                          "Parity1",
                          SettingsItemTypes.vals,
                          channelNum);
                        item.values = new string[serialProtocolConfig.PortConfigurationList[1].AllowCheck.Count];
                        for (int i = 0; i < item.values.Length; i++)
                        {
                            item.values[i] = serialProtocolConfig.PortConfigurationList[1].AllowCheck[i].ToString();
                            if (serialProtocolConfig.PortConfigurationList[1].Check == serialProtocolConfig.PortConfigurationList[1].AllowCheck[i])
                            {
                                item.selvalIndex = i;
                            }
                        }
                        item.ruPath = "COM-порты.Четность для RS232";
                        item.enPath = "COM ports.RS232 parity";
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                          path,
                          "FlowControl",
                          SettingsItemTypes.vals,
                          channelNum);
                        item.values = new string[serialProtocolConfig.PortConfigurationList[0].AllowFlowControl.Count];
                        for (int i = 0; i < item.values.Length; i++)
                        {
                            item.values[i] = serialProtocolConfig.PortConfigurationList[0].AllowFlowControl[i].ToString();
                            if (serialProtocolConfig.PortConfigurationList[0].FlowCtrl == serialProtocolConfig.PortConfigurationList[0].AllowFlowControl[i])
                            {
                                item.selvalIndex = i;
                            }
                        }
                        item.ruPath = "COM-порты.Управление потоком RS485";
                        item.enPath = "COM ports.RS485 flow control";
                        descriptions.Add(item);
                        item = new SettingsItemDescription(
                          path,
                          "FlowControl1",
                          SettingsItemTypes.vals,
                          channelNum);
                        item.values = new string[serialProtocolConfig.PortConfigurationList[1].AllowFlowControl.Count];
                        for (int i = 0; i < item.values.Length; i++)
                        {
                            item.values[i] = serialProtocolConfig.PortConfigurationList[1].AllowFlowControl[i].ToString();
                            if (serialProtocolConfig.PortConfigurationList[1].FlowCtrl == serialProtocolConfig.PortConfigurationList[1].AllowFlowControl[i])
                            {
                                item.selvalIndex = i;
                            }
                        }
                        item.ruPath = "COM-порты.Управление потоком RS232";
                        item.enPath = "COM ports.RS232 flow control";
                        descriptions.Add(item);
                    }
                }
                catch { }
                #endregion

                #region Schedule
                try
                {
                    // recordsch is assigned and read only inside the first branch below; the other
                    // two arrays start as null.
                    CamSchedule[] recordsch;
                    CamSchedule[] timerRecordsch = null;
                    CamSchedule[] timeShootsch = null;
                    // extSchConf is a field that is replaced on every call, so its flags reflect
                    // the current template request.
                    extSchConf = new ExtScheduleConfig(channelNum);
                    string path = "Schedule.";
                    // The server model and the "B-9xx" model use the record schedule. All other
                    // models use the timer video schedule under the same "RecordSchedule" key.
                    if (_camModel.ContainsIn(BCamModels.B1000Server) || _camModel.ContainsIn("B-9xx"))
                    {
                        // A null array from GetSchedule skips every record item without an error.
                        recordsch = GetSchedule(ScheduleTypes.RecordSchedule);
                        if (recordsch != null)
                        {
                            // VarGrid carries the whole schedule array in multiVarObj, while
                            // VarGridID carries one schedule in varObj.
                            SettingsItemDescription item = new SettingsItemDescription(
                                path,
                                "RecordSchedule",
                                multipleMode ? SettingsItemTypes.VarGrid : SettingsItemTypes.VarGridID,
                                channelNum);
                            if (multipleMode)
                            {
                                item.multiVarObj = recordsch;
                            }
                            else
                            {
                                // Single-channel mode uses the first schedule, which assumes the
                                // array is not empty.
                                item.varObj = recordsch[0];
                            }
                            item.ruPath = "Расписание.Расписание записи";
                            item.enPath = "Schedule.Record schedule";
                            descriptions.Add(item);
                            // The overwrite, length and keep items read extSchConf after
                            // GetSchedule has returned, so they show its state at that point.
                            // GenOverwrite is one flag shared by all channels.
                            item = new SettingsItemDescription(
                                path,
                                "RecordScheduleOverwrite",
                                SettingsItemTypes.Check,
                                channelNum)
                                       {
                                           Check = extSchConf.GenOverwrite,
                                           ruPath = "Расписание.Записывать поверх старого",
                                           enPath = "Schedule.Overwrite old records"
                                       };
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "RecordScheduleRecordTime",
                                SettingsItemTypes.vals,
                                channelNum);
                            item.ruPath = "Расписание.Длительность записи";
                            item.enPath = "Schedule.Record length";
                            // Record lengths are offered as a fixed list, and the stored length is
                            // matched by its text. Example: a length of 15 selects index 3.
                            item.SetValues("1", "5", "10", "15", "20", "25", "30", "60");
                            for (int i = 0; i < item.values.Length; i++)
                            {
                                if (item.values[i] == extSchConf.GenRecordLength.ToString())
                                {
                                    item.selvalIndex = i;
                                    break;
                                }
                            }
                            descriptions.Add(item);
                            // The channel count comes from KeepRecord.Length. extSchConf was
                            // created with channelNum entries just above, so the count equals
                            // channelNum.
                            item = new SettingsItemDescription(
                                path,
                                "RecordScheduleKeepTime",
                                multipleMode ? SettingsItemTypes.VarList : SettingsItemTypes.Number,
                                (uint)extSchConf.KeepRecord.Length);
                            item.ruPath = "Расписание.Время хранения записи";
                            item.enPath = "Schedule.Record keep duration";
                            // channelNum == 1 picks the same branch as a false multipleMode for
                            // any count of 1 or more. With 0 channels the Number type is chosen
                            // and the loop below runs zero times.
                            if (channelNum == 1u)
                            {
                                item.defval = extSchConf.KeepRecord[0];
                            }
                            else
                            {
                                for (int i = 0; i < extSchConf.KeepRecord.Length; i++)
                                {
                                    item.multiVal[i] = extSchConf.KeepRecord[i];
                                }
                            }
                            // Keep durations are limited to 0 to 231.
                            item.maxval = 231;
                            descriptions.Add(item);
                        }

                    }
                    else
                    {
                        // All other models read the timer video schedule, and a null result skips
                        // the whole group.
                        timerRecordsch = GetSchedule(ScheduleTypes.TimerVideoSchedule);
                        if (timerRecordsch != null)
                        {
                            SettingsItemDescription item = new SettingsItemDescription(
                                path,
                                "RecordSchedule",
                                multipleMode ? SettingsItemTypes.VarGrid : SettingsItemTypes.VarGridID,
                                channelNum);
                            if (multipleMode)
                            {
                                item.multiVarObj = timerRecordsch;
                            }
                            else
                            {
                                item.varObj = timerRecordsch[0];
                            }
                            item.ruPath = "Расписание.Расписание записи";
                            item.enPath = "Schedule.Record schedule";
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "RecordScheduleOverwrite",
                                SettingsItemTypes.Check,
                                channelNum)
                                       {
                                           Check = extSchConf.GenOverwrite,
                                           ruPath = "Расписание.Записывать поверх старого",
                                           enPath = "Schedule.Overwrite old records"
                                       };
                            descriptions.Add(item);
                            // CheckDisk and SecondChannel are single bools in ExtScheduleConfig,
                            // so they stay single check items even in multi-channel mode.
                            item = new SettingsItemDescription(
                                path,
                                "TimerScheduleCheckDisk",
                                SettingsItemTypes.Check,
                                channelNum)
                                       {
                                           Check = extSchConf.CheckDisk,
                                           ruPath = "Расписание.Проверять диск перед записью",
                                           enPath = "Schedule.Check drive before recording"
                                       };
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "TimerScheduleUseSecondary",
                                SettingsItemTypes.Check,
                                channelNum)
                                       {
                                           Check = extSchConf.SecondChannel,
                                           ruPath = "Расписание.Записывать альтернативный видеопоток",
                                           enPath = "Schedule.Record alternate videostream"
                                       };
                            descriptions.Add(item);
                            // In multi-channel mode multiCheck is set to the extSchConf array
                            // itself, not a copy. The item and extSchConf then share one bool
                            // array, and a change made through either one shows in both.
                            item = new SettingsItemDescription(
                                path,
                                "TimerScheduleLocalRecord",
                                multipleMode ? SettingsItemTypes.MultipleChecks : SettingsItemTypes.Check,
                                channelNum);
                            if (multipleMode)
                            {
                                item.multiCheck = extSchConf.RecordLocalStorage;
                            }
                            else
                            {
                                item.Check = extSchConf.RecordLocalStorage[0];
                            }
                            item.ruPath = "Расписание.Записывать видео на карту памяти";
                            item.enPath = "Schedule.Record video to memory card";
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "TimerScheduleMailRecord",
                                multipleMode ? SettingsItemTypes.MultipleChecks : SettingsItemTypes.Check,
                                channelNum);
                            if (multipleMode)
                            {
                                item.multiCheck = extSchConf.RecordEmail;
                            }
                            else
                            {
                                item.Check = extSchConf.RecordEmail[0];
                            }
                            item.ruPath = "Расписание.Отправлять видео на почту";
                            item.enPath = "Schedule.Send video to mail";
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "TimerScheduleFTPRecord",
                                multipleMode ? SettingsItemTypes.MultipleChecks : SettingsItemTypes.Check,
                                channelNum);
                            if (multipleMode)
                            {
                                item.multiCheck = extSchConf.RecordFTP;
                            }
                            else
                            {
                                item.Check = extSchConf.RecordFTP[0];
                            }
                            item.ruPath = "Расписание.Записывать видео на FTP";
                            item.enPath = "Schedule.Upload video to FTP";
                            descriptions.Add(item);
                            // This keep-time item is sized with channelNum, while the record
                            // branch sizes its keep-time item from KeepRecord.Length. Both are
                            // equal because extSchConf was created with channelNum.
                            item = new SettingsItemDescription(
                                path,
                                "TimerScheduleKeepTime",
                                multipleMode ? SettingsItemTypes.VarList : SettingsItemTypes.Number,
                                    channelNum);
                            item.ruPath = "Расписание.Время хранения видеозаписи";
                            item.enPath = "Schedule.Video record keep duration";
                            if (channelNum == 1u)
                            {
                                item.defval = extSchConf.KeepTimer[0];
                            }
                            else
                            {
                                for (int i = 0; i < extSchConf.KeepTimer.Length; i++)
                                {
                                    item.multiVal[i] = extSchConf.KeepTimer[i];
                                }
                            }
                            item.maxval = 231;
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "RecordScheduleRecordTime",
                                SettingsItemTypes.vals,
                                channelNum);
                            item.ruPath = "Расписание.Длительность записи";
                            item.enPath = "Schedule.Record length";
                            // Example: a GenRecordLength of 0 matches none of the eight values, so
                            // selvalIndex keeps its default; a length of 60 selects index 7.
                            item.SetValues("1", "5", "10", "15", "20", "25", "30", "60");
                            // The loop limit of 8 must match the number of record length values.
                            for (int i = 0; i < 8; i++)
                            {
                                if (item.values[i] == extSchConf.GenRecordLength.ToString())
                                {
                                    item.selvalIndex = i;
                                    break;
                                }
                            }
                            descriptions.Add(item);
                        }
                    }
                    // The server model also gets a second timer schedule group under the
                    // "ServerSchedule" keys, after the record schedule above.
                    if (_camModel.ContainsIn(BCamModels.B1000Server))
                    {
                        // For the server model timerRecordsch is still null here, because the
                        // server took the record branch above. This call reads the timer video
                        // schedule into it for the ServerSchedule group.
                        timerRecordsch = GetSchedule(ScheduleTypes.TimerVideoSchedule);
                        if (timerRecordsch != null)
                        {
                            // The ServerSchedule item reuses the Russian and English labels of the
                            // record schedule item added above.
                            SettingsItemDescription item = new SettingsItemDescription(
                                path,
                                "ServerSchedule",
                                multipleMode ? SettingsItemTypes.VarGrid : SettingsItemTypes.VarGridID,
                                channelNum);
                            if (multipleMode)
                            {
                                item.multiVarObj = timerRecordsch;
                            }
                            else
                            {
                                item.varObj = timerRecordsch[0];
                            }
                            item.ruPath = "Расписание.Расписание записи";
                            item.enPath = "Schedule.Record schedule";
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "ServerScheduleOverwrite",
                                SettingsItemTypes.Check,
                                channelNum)
                                       {
                                           Check = extSchConf.GenOverwrite,
                                           ruPath = "Расписание.Записывать поверх старого",
                                           enPath = "Schedule.Overwrite old records"
                                       };
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "ServerScheduleCheckDisk",
                                SettingsItemTypes.Check,
                                channelNum)
                                       {
                                           Check = extSchConf.CheckDisk,
                                           ruPath = "Расписание.Проверять диск перед записью",
                                           enPath = "Schedule.Check drive before recording"
                                       };
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "ServerScheduleUseSecondary",
                                SettingsItemTypes.Check,
                                channelNum)
                                       {
                                           Check = extSchConf.SecondChannel,
                                           ruPath = "Расписание.Записывать альтернативный видеопоток",
                                           enPath = "Schedule.Record alternate videostream"
                                       };
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "ServerScheduleLocalRecord",
                                multipleMode ? SettingsItemTypes.MultipleChecks : SettingsItemTypes.Check,
                                channelNum);
                            if (multipleMode)
                            {
                                // As in the timer branch, multiCheck is the extSchConf array
                                // itself rather than a copy.
                                item.multiCheck = extSchConf.RecordLocalStorage;
                            }
                            else
                            {
                                item.Check = extSchConf.RecordLocalStorage[0];
                            }
                            item.ruPath = "Расписание.Записывать видео на карту памяти";
                            item.enPath = "Schedule.Record video to memory card";
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "ServerScheduleMailRecord",
                                multipleMode ? SettingsItemTypes.MultipleChecks : SettingsItemTypes.Check,
                                channelNum);
                            if (multipleMode)
                            {
                                item.multiCheck = extSchConf.RecordEmail;
                            }
                            else
                            {
                                item.Check = extSchConf.RecordEmail[0];
                            }
                            item.ruPath = "Расписание.Отправлять видео на почту";
                            item.enPath = "Schedule.Send video to mail";
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "ServerScheduleFTPRecord",
                                multipleMode ? SettingsItemTypes.MultipleChecks : SettingsItemTypes.Check,
                                channelNum);
                            if (multipleMode)
                            {
                                item.multiCheck = extSchConf.RecordFTP;
                            }
                            else
                            {
                                item.Check = extSchConf.RecordFTP[0];
                            }
                            item.ruPath = "Расписание.Записывать видео на FTP";
                            item.enPath = "Schedule.Upload video to FTP";
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "ServerScheduleRecordTime",
                                SettingsItemTypes.vals,
                                channelNum);
                            // defval is set as well as selvalIndex, and the list position below is
                            // what chooses the shown value.
                            item.defval = extSchConf.GenRecordLength;
                            item.ruPath = "Расписание.Длительность записи";
                            item.enPath = "Schedule.Record length";
                            item.SetValues("1", "5", "10", "15", "20", "25", "30", "60");
                            for (int i = 0; i < 8; i++)
                            {
                                if (item.values[i] == extSchConf.GenRecordLength.ToString())
                                {
                                    item.selvalIndex = i;
                                    break;
                                }
                            }
                            descriptions.Add(item);
                            // This item reuses the TimerScheduleKeepTime key from the timer
                            // branch, but the two are never added in one call, since the server
                            // model always takes the record branch. Its count comes from
                            // KeepTimer.Length.
                            item = new SettingsItemDescription(
                                path,
                                 "TimerScheduleKeepTime",
                                 multipleMode ? SettingsItemTypes.VarList : SettingsItemTypes.Number,
                                 (uint)extSchConf.KeepTimer.Length);
                            item.ruPath = "Расписание.Время хранения видеозаписи";
                            item.enPath = "Schedule.Video record keep duration";
                            if (channelNum == 1u)
                            {
                                item.defval = extSchConf.KeepTimer[0];
                            }
                            else
                            {
                                for (int i = 0; i < extSchConf.KeepTimer.Length; i++)
                                {
                                    item.multiVal[i] = extSchConf.KeepTimer[i];
                                }
                            }
                            item.maxval = 231;
                            descriptions.Add(item);
                        }
                    }
                    // Snapshot schedules are requested for every model except "B-9xx".
                    if (this.CamModel != "B-9xx")
                    {
                        // The snapshot schedule is read into timeShootsch, and a null result skips
                        // all snapshot items.
                        timeShootsch = GetSchedule(ScheduleTypes.TimerSnapSchedule);
                        if (timeShootsch != null)
                        {
                            // Snapshot items read the Shoot and KeepShoot fields of extSchConf,
                            // which are separate from the record fields used above.
                            SettingsItemDescription item = new SettingsItemDescription(
                                path,
                                "ShootSchedule",
                                multipleMode ? SettingsItemTypes.VarGrid : SettingsItemTypes.VarGridID,
                                channelNum);
                            if (multipleMode)
                            {
                                item.multiVarObj = timeShootsch;
                            }
                            else
                            {
                                item.varObj = timeShootsch[0];
                            }
                            item.ruPath = "Расписание.Расписание записи снимков";
                            item.enPath = "Schedule.Shoot record schedule";
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "ShootScheduleOverwrite",
                                SettingsItemTypes.Check,
                                channelNum)
                                       {
                                           Check = extSchConf.ShootOverwrite,
                                           ruPath = "Расписание.Перезаписывать старые снимки",
                                           enPath = "Schedule.Overwrite old shots"
                                       };
                            descriptions.Add(item);
                            // The count comes from KeepShoot.Length, and the upper bound is the
                            // same 231 used for the other keep durations.
                            item = new SettingsItemDescription(
                                path,
                                "ShootScheduleKeepTime",
                                multipleMode ? SettingsItemTypes.VarList : SettingsItemTypes.Number,
                                (uint)extSchConf.KeepShoot.Length);
                            item.ruPath = "Расписание.Длительность хранения снимков";
                            item.enPath = "Schedule.Shot keep duration";
                            if (channelNum == 1u)
                            {
                                item.defval = extSchConf.KeepShoot[0];
                            }
                            else
                            {
                                for (int i = 0; i < extSchConf.KeepShoot.Length; i++)
                                {
                                    item.multiVal[i] = extSchConf.KeepShoot[i];
                                }
                            }
                            item.maxval = 231;
                            descriptions.Add(item);
                            // In multi-channel mode the three snapshot destination items share the
                            // extSchConf arrays directly, as the record destinations do.
                            item = new SettingsItemDescription(
                                path,
                                "ShootScheduleLocalRecord",
                                multipleMode ? SettingsItemTypes.MultipleChecks : SettingsItemTypes.Check,
                                channelNum);
                            if (multipleMode)
                            {
                                item.multiCheck = extSchConf.ShootLocalStorage;
                            }
                            else
                            {
                                item.Check = extSchConf.ShootLocalStorage[0];
                            }
                            item.ruPath = "Расписание.Записывать снимки на карту памяти";
                            item.enPath = "Schedule.Record shots on memory card";
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "ShootScheduleMailRecord",
                                multipleMode ? SettingsItemTypes.MultipleChecks : SettingsItemTypes.Check,
                                channelNum);
                            if (multipleMode)
                            {
                                item.multiCheck = extSchConf.ShootEmail;
                            }
                            else
                            {
                                item.Check = extSchConf.ShootEmail[0];
                            }
                            item.ruPath = "Расписание.Отправлять снимки на почту";
                            item.enPath = "Schedule.Send shots to mail";
                            descriptions.Add(item);
                            item = new SettingsItemDescription(
                                path,
                                "ShootScheduleFTPRecord",
                                multipleMode ? SettingsItemTypes.MultipleChecks : SettingsItemTypes.Check,
                                channelNum);
                            if (multipleMode)
                            {
                                item.multiCheck = extSchConf.ShootFTP;
                            }
                            else
                            {
                                item.Check = extSchConf.ShootFTP[0];
                            }
                            item.ruPath = "Расписание.Загружать снимки на FTP";
                            item.enPath = "Schedule.Upload shots to FTP";
                            descriptions.Add(item);
                            // The channel count comes from the ShootInterval length.
                            item = new SettingsItemDescription(
                                path,
                                "ShootScheduleInterval",
                                multipleMode ? SettingsItemTypes.VarList : SettingsItemTypes.Number,
                                (uint)extSchConf.ShootInterval.Length);
                            if (multipleMode)
                            {
                                for (int i = 0; i < extSchConf.ShootInterval.Length; i++)
                                {
                                    // The interval is stored as a float and shown times 100 as an
                                    // integer. Example: 0.5 gives 50, and 2.25 gives 225.
                                    item.multiVal[i] = Convert.ToInt32(extSchConf.ShootInterval[i] * 100f);
                                }
                            }
                            else
                            {
                                // Convert.ToInt32 on a float rounds to the nearest whole number,
                                // with halves going to even. Example: 0.125 times 100 is 12.5,
                                // which becomes 12.
                                item.defval = Convert.ToInt32(extSchConf.ShootInterval[0] * 100f);
                            }
                            item.ruPath = "Расписание.Интервал между снимками";
                            item.enPath = "Schedule.Shot interval";
                            // The upper bound of 999999 allows intervals up to 9999.99 in the
                            // camera's own unit.
                            item.maxval = 999999;
                            descriptions.Add(item);
                        }
                    }
                }
                catch { }
                #endregion

            }
            catch (Exception e)
            {
                // Only failures outside the sections reach here, such as setting up the resource
                // lookup. They are wrapped together with the connection string.
                throw new CameraTemplateGettingException(_conString, e);
            }

            // The list comes back in group order and may lack any group whose read failed. If
            // every group failed, it is empty.
            return descriptions;
        }
        #endregion
    }//Class end
}//Namespace end
