/*
 * Builds the list of setting descriptors that shows a camera's current configuration, after
 * checking the caller's security level with a predicate that accepts only OPERATOR_ADMIN. Each
 * section reads live values from the device and wraps them with a key, a control type, limits, and
 * Russian and English menu paths. Sections run one after another, each inside its own try, so a
 * failing read drops only the rest of that section while items already added stay in the list.
 * Per-channel sections switch the shared _conString.channel to each channel in turn, read, and
 * then set it back to the caller's channel. Capability objects from the Distribute factories
 * decide which items appear and what ranges or choices they offer.
 */
using System;
using System.Collections.Generic;
using Peldatro.DifferentPublishExceptions;
using Peldatro.BSeries.CamSettings;
using Peldatro.Camera;
using videoSource = VideoSource;
using b900Cam.Support;

namespace b900Cam.API
{
    public partial class CameraAPI : BSeriesBaseCamera, IAPITransmittedParameters
    {

        /// <summary>
        /// Иерархическая структура нужна следующяя: 
        /// xxx (.Имя)
        /// -> xxx.Подменю1(xxx.Подменю1)
        /// -> xxx.Подменю1.Раздел2 (xxx.Подменю1.Раздел2)
        /// Разделы не могут называться как подменю и наоборот
        /// </summary>
        public override List<SettingsItemDescription> GetTemplate()
        {

            // The check sits outside the outer try, so whatever it throws for a caller whose level
            // fails the predicate reaches the caller as is and is not wrapped in
            // CameraTemplateGettingException.
            CheckSecurityLevel(sl => sl == UserSecurityLevelType.OPERATOR_ADMIN);

            // This list is the only result. Every section appends to it, and none removes
            // anything, so it can come back partly filled or even empty when every device read
            // fails.
            List<SettingsItemDescription> template = new List<SettingsItemDescription>();


            // Each section below has its own catch that swallows errors. Only failures in the
            // shared setup steps reach this outer try's handler and get wrapped.
            try
            {
                // The delegate is assigned through the type name, so it is shared by every
                // SettingsItemDescription in the process, not just by this template. It is set
                // before any item is created here.
                SettingsItemDescription.GetLocalizedText = Messages.ResourceManager.GetString;

                // The channel saved here is written back to _conString after each per-channel
                // loop, so the connection ends up pointing at the channel it had on entry.
                UInt32 currentChannel = _conString.channel;
                // This flag picks the item kind in every per-channel section. For example,
                // channelNum 4 gives MULTIVAL with multiVal[0..3], while channelNum 1 gives NUM
                // with a single defval taken from index 0.
                bool multichannel = channelNum > 1;
                // One variable is reused for every item. Each Add stores the current object, and
                // the next statement assigns a new instance, so items already added are never
                // changed by later steps.
                SettingsItemDescription sitem=null;
                // The prefix is set once per section and passed as the first constructor argument
                // of every item in that section.
                string prefix;


                #region ----------------------------- System parameters -------------------------

                // If GetSysConfig throws or returns another type, the cast fails here and the
                // camera-name item is left out. The rest of the template is still built.
                try
                {
                    videoSource.SysOptions soptions = (videoSource.SysOptions)GetSysConfig();
                    prefix = "System.";

                    // channelNum is passed even for settings that apply to the whole device. Every
                    // item in the method is created with the same channel count.
                    sitem = new SettingsItemDescription(prefix, "CameraTitle", SettingsItemTypes.TEXTBOX, channelNum);
                    sitem.defstrval = soptions.SysName;
                    // maxlen caps the text length the editor accepts for the name at 32
                    // characters.
                    sitem.maxlen = 32;

                    // Each path is dotted: the first segment is the menu and the last is the
                    // label. This follows the hierarchy in the summary, where a section name must
                    // never match a submenu name.
                    sitem.ruPath = "Системные.Имя камеры";
                    sitem.enPath = "System.Camera name";
                    
                    template.Add(sitem);
                }
                catch { }



                #endregion

                #region ----------------------------- Date and time -------------------------


                try
                {
                    // Reading the clock is a separate try from NTP, so a failing clock read
                    // removes only the DateTime item.
                    DateTime devDateTime = GetDateTime();
                    prefix = "Time."; 
                    sitem = new SettingsItemDescription(prefix, "DateTime", SettingsItemTypes.TEXTBOX, channelNum);
                    // DateTime.ToString() with no format uses the current culture of the process,
                    // so the text shown depends on that culture and not on the device.
                    sitem.defstrval = devDateTime.ToString();

                    sitem.ruPath = "Дата и время.Дата и время";
                    sitem.enPath = "Date and time.Date and time";

                    template.Add(sitem);
                }
                catch { }



                try
                {
                    // The server address and the time zone share this try. If GetNTPConfig throws,
                    // neither item is added.
                    NTPConfig ntpOptions = GetNTPConfig();
                    prefix = "Time."; //Date and time
                    sitem = new SettingsItemDescription(prefix, "NTPServer", SettingsItemTypes.TEXTBOX, channelNum);
                    sitem.defstrval = ntpOptions.ServerURL;
                    // The NTP server address is limited to 32 characters, the same as the camera
                    // name.
                    sitem.maxlen = 32;

                    sitem.ruPath = "Дата и время.Адрес сервера NTP";
                    sitem.enPath = "Date and time.NTP server address";
                    
                    template.Add(sitem);

                    // tz
                    sitem = new SettingsItemDescription(prefix, "NTPTimeZone", SettingsItemTypes.LIST, channelNum);
                    // List positions matter here. Repeated labels such as two "GMT -5:00" entries
                    // still take separate indices, and every later entry keeps its place because
                    // of them.
                    sitem.SetValues(new string[] { "GMT -12:00", "GMT -11:00", "GMT -10:00", "GMT -9:00", 
                                                        "GMT -8:00", "GMT -7:00", "GMT -6:00", "GMT -5:00", 
                                                        "GMT -5:00", "GMT -4:00", "GMT -3:30", "GMT -3:00", 
                                                        "GMT -2:00", "GMT -1:00", "GMT", "GMT +1:00", 
                                                        "GMT +1:00", "GMT +1:00", "GMT +1:00", "GMT +2:00", 
                                                        "GMT +2:00", "GMT +3:00", "GMT +3:30", "GMT +4:00", 
                                                        "GMT +4:30", "GMT +5:00", "GMT +5:30", "GMT +6:00", 
                                                        "GMT +7:00", "GMT +8:00", "GMT +9:00", "GMT +9:30", 
                                                        "GMT +10:00", "GMT +11:00", "GMT +12:00" });
                    // The device's TimeZone value is used directly as the list index. Reordering,
                    // adding or removing any label, including a repeated one, would change which
                    // zone is shown as selected.
                    sitem.selvalIndex = ntpOptions.TimeZone;

                    sitem.ruPath = "Дата и время.Часовой пояс";
                    sitem.enPath = "Date and time.Timezone";

                    template.Add(sitem);
                }
                catch { }


                #endregion

                #region ------------------------------ Connection -------------------------------

                try
                {
                    // All Connection items share one try. An exception part way through, for
                    // example on DataPort.Value, leaves the items already added in the template
                    // and skips the rest of the section.
                    videoSource.NetworkOptions noptions = (videoSource.NetworkOptions)GetNetworkConfig();
                    prefix = "Connection.";
                    //mac
                    sitem = new SettingsItemDescription(prefix, "MAC", SettingsItemTypes.TEXTBOX, channelNum);

                    sitem.ruPath = "Подключение.MAC адрес";
                    sitem.enPath = "Connection.MAC address";

                    // The MAC value from NetworkOptions is turned into text by ToolsClass before
                    // it is shown. The 25-character limit below applies to that text.
                    sitem.defstrval = videoSource.ToolsClass.MacAddressToString(noptions.MAC);
                    sitem.maxlen = 25;

                    template.Add(sitem);
                    //Dhcp on/off
                    sitem = new SettingsItemDescription(prefix, "DHCPOn", SettingsItemTypes.CHECKBOX, channelNum);

                    sitem.ruPath = "Подключение.DHCP вкл/выкл";
                    sitem.enPath = "Connection.DHCP on/off";

                    // Checkbox items carry their state in Check instead of defstrval or defval.
                    sitem.Check = noptions.DHCPOn;
                    template.Add(sitem);
                    //Camera address
                    sitem = new SettingsItemDescription(prefix, "IP", SettingsItemTypes.TEXTBOX, channelNum);

                    sitem.ruPath = "Подключение.IP адрес";
                    sitem.enPath = "Connection.IP address";

                    // IP, subnet, gateway and both DNS entries are plain text boxes limited to 25
                    // characters. No address format is checked here.
                    sitem.defstrval = noptions.IP;
                    sitem.maxlen = 25;

                    template.Add(sitem);
                    //Mask
                    sitem = new SettingsItemDescription(prefix, "Mask", SettingsItemTypes.TEXTBOX, channelNum);

                    sitem.ruPath = "Подключение.Подсеть";
                    sitem.enPath = "Connection.Subnet";

                    sitem.defstrval = noptions.Subnet;
                    sitem.maxlen = 25;

                    template.Add(sitem);
                    //Gateway
                    sitem = new SettingsItemDescription(prefix, "Gateway", SettingsItemTypes.TEXTBOX, channelNum);
                    sitem.defstrval = noptions.Gateway;

                    sitem.ruPath = "Подключение.Шлюз";
                    sitem.enPath = "Connection.Gateway";

                    sitem.maxlen = 25;
                    template.Add(sitem);
                    // Dns
                    sitem = new SettingsItemDescription(prefix, "DNS", SettingsItemTypes.TEXTBOX, channelNum);
                    sitem.defstrval = noptions.DNS;

                    sitem.ruPath = "Подключение.Предпочитаемый DNS";
                    sitem.enPath = "Connection.DNS";

                    sitem.maxlen = 25;
                    template.Add(sitem);
                    // Dns2
                    sitem = new SettingsItemDescription(prefix, "DNS2", SettingsItemTypes.TEXTBOX, channelNum);
                    sitem.defstrval = noptions.DNS2;

                    sitem.ruPath = "Подключение.Альтернативный DNS";
                    sitem.enPath = "Connection.Alternative DNS";

                    sitem.maxlen = 25;
                    template.Add(sitem);
                    // Port
                    sitem = new SettingsItemDescription(prefix, "DataPort", SettingsItemTypes.NUM, channelNum);
                    // DataPort is read through .Value, so a missing value throws
                    // InvalidOperationException. The catch then drops this item and every
                    // Connection item after it.
                    sitem.defval = noptions.DataPort.Value;

                    sitem.ruPath = "Подключение.Порт данных";
                    sitem.enPath = "Connection.Data port";

                    // The data port editor accepts 18 to 65534. The other port items in this
                    // method use different lower bounds.
                    sitem.minval = 18; sitem.maxval = 65534;
                    template.Add(sitem);
                    // HttpPort
                    sitem = new SettingsItemDescription(prefix, "WebPort", SettingsItemTypes.NUM, channelNum);
                    // WebPort is read directly, not through .Value like DataPort.
                    sitem.defval = noptions.WebPort;

                    sitem.ruPath = "Подключение.Порт веб";
                    sitem.enPath = "Connection.Web port";

                    // The web port range starts at 80.
                    sitem.minval = 80; sitem.maxval = 65534;

                    template.Add(sitem);
                    //ddns enable
                    sitem = new SettingsItemDescription(prefix, "DDNSOn", SettingsItemTypes.CHECKBOX, channelNum);
                    // The DDNS items that follow are added whatever the state of this flag. The
                    // checkbox only shows the current state.
                    sitem.Check = noptions.DDNSOn;

                    sitem.ruPath = "Подключение.DDNS вкл/выкл";
                    sitem.enPath = "Connection.DDNS on/off";

                    template.Add(sitem);
                    //DdnsServer
                    sitem = new SettingsItemDescription(prefix, "DDNSProvider", SettingsItemTypes.TEXTBOX, channelNum);
                    sitem.defstrval = noptions.DDNSProvider;

                    sitem.ruPath = "Подключение.Адрес провайдера DDNS";
                    sitem.enPath = "Connection.DDNS provider address";

                    // The DDNS provider, domain, user name and password text boxes all allow up to
                    // 100 characters, more than the 25 used for addresses.
                    sitem.maxlen = 100;
                    template.Add(sitem);
                    // DdnsPort
                    sitem = new SettingsItemDescription(prefix, "DDNSPort", SettingsItemTypes.NUM, channelNum);
                    // The DDNS port uses the same 1 to 65534 range as RTSP.
                    sitem.defval = noptions.DDNSServerPort;

                    sitem.ruPath = "Подключение.Порт DDNS";
                    sitem.enPath = "Connection.DDNS port";

                    sitem.minval = 1; sitem.maxval = 65534;
                    template.Add(sitem);
                    // DdnsDomain
                    sitem = new SettingsItemDescription(prefix, "DomainName", SettingsItemTypes.TEXTBOX, channelNum);
                    sitem.defstrval = noptions.DDNSDomainName;

                    sitem.ruPath = "Подключение.Домен DDNS";
                    sitem.enPath = "Connection.DDNS domain";

                    sitem.maxlen = 100;
                    template.Add(sitem);
                    // DdnsRegname
                    sitem = new SettingsItemDescription(prefix, "RegName", SettingsItemTypes.TEXTBOX, channelNum);
                    sitem.defstrval = noptions.DDNSRegname;

                    sitem.ruPath = "Подключение.Имя пользователя DDNS";
                    sitem.enPath = "Connection.DDNS username";

                    sitem.maxlen = 100;
                    template.Add(sitem);
                    // DdnsRegpwd
                    sitem = new SettingsItemDescription(prefix, "RegPwd", SettingsItemTypes.TEXTBOX, channelNum);
                    // The stored DDNS password is placed in defstrval like any other text value,
                    // so it is part of the returned template.
                    sitem.defstrval = noptions.DDNSPass;

                    sitem.ruPath = "Подключение.Пароль для DDNS";
                    sitem.enPath = "Connection.DDNS password";

                    sitem.maxlen = 100;
                    template.Add(sitem);
                    
                   
                }
                catch { }

                #endregion

                #region ------------------------------ RTSP -------------------------------
                try
                {
                    // The RTSP port has its own try, so a failed RTSP read does not affect the
                    // sections around it.
                    RTSPConfig rtspOptions = GetRTSPConfig();
                    prefix = "RTSP.";

                    sitem = new SettingsItemDescription(prefix, "RTSPPort", SettingsItemTypes.NUM, channelNum);
                    sitem.defval = rtspOptions.RTSPPort;

                    sitem.ruPath = "RTSP.Порт RTSP";
                    sitem.enPath = "RTSP.RTSP Port";

                    sitem.minval = 1; sitem.maxval = 65534;
                    template.Add(sitem);

                }
                catch { }

                #endregion

                #region --------------- Video profile --------------------

                try
                {
                    // Exactly two profiles are handled. GetAvaliableProfiles must return at least
                    // two entries for every channel, or indexing profiles[1] throws and the whole
                    // video section is dropped.
                    int profileCount = 2;
                    videoSource.TVSystem tvsystem = GetTVSystem();
                  
                    // The cache is keyed by profile index 0 and 1. Each value is an array with one
                    // slot per channel, filled by the loop below.
                    Dictionary<int, BSeriesVideoOptions []> voCashed = new Dictionary<int, BSeriesVideoOptions[]>();
                    voCashed.Add(0, new BSeriesVideoOptions[channelNum]);
                    voCashed.Add(1, new BSeriesVideoOptions[channelNum]);

                    // The loop changes the shared connection channel so that GetAvaliableProfiles
                    // reads the profiles of channel channelIteration. Later sections rely on it
                    // being restored.
                    for (UInt32 channelIteration = 0; channelIteration < channelNum; channelIteration++)
                    {
                        _conString.channel = channelIteration;

                        List<ProfileInfo> profiles = GetAvaliableProfiles();
                        // The 'as' cast yields null for a profile of another type, and reading
                        // ProfileOptions then throws. The section catch leaves the video items
                        // out.
                        voCashed[0][channelIteration] = (profiles[0] as BSeriesProfile).ProfileOptions;
                        voCashed[1][channelIteration] = (profiles[1] as BSeriesProfile).ProfileOptions;
                    }

                    // The resolution of profile 0 on channel 0 is the only one passed on. It
                    // shapes what the profile-1 standard allows for every channel.
                    videoSource.VideoResolution resolutionRepresentation = voCashed[0][0].Resolution;

                    VideoCodingStandart[] vcs = new VideoCodingStandart[profileCount];

                    // как бы мы не интерпретировали резоолюцию - мы ставим для первого профиля AllowanceZero - что бы можно было проверить независимо (особенно актуально для b18x)
                    vcs[0] = VideoCodingStandart.Distribute(_camModel ,tvsystem, 0, null, FirmwareVersion as BSeriesFirmwareVersion);
                    // Profile 1's standard depends on profile 0's resolution, so the cache must be
                    // filled before both Distribute calls.
                    vcs[1] = VideoCodingStandart.Distribute(_camModel, tvsystem, 1, resolutionRepresentation, FirmwareVersion as BSeriesFirmwareVersion);

                    // The channel is restored only after both standards are built. Everything
                    // after this point works from cached values and makes no more per-channel
                    // reads.
                    _conString.channel = currentChannel;

                    // i runs over profile indices 0 and 1, and (i + 1) gives the one-based number
                    // used in keys and paths.
                    for (int i = 0; i < profileCount; i++)
                    {
                        // For i = 0 the prefix is "Video.Profile1.", and the item key below also
                        // begins with "Profile1.", so the profile number appears in both.
                        prefix = "Video." + "Profile" + (i + 1).ToString() + ".";
                        
                        #region VideoFormat
                        // Each video field is added only when the standard for this profile
                        // reports it as supported. Unsupported fields are simply missing from the
                        // template.
                        if (vcs[i].VideoFormatSupported)
                        {
                            if (multichannel)
                            {
                                // The multi-list item holds one selection index per channel in
                                // multiSel.
                                sitem = new SettingsItemDescription(prefix, "Profile" + (i + 1).ToString() + ".VideoFormat", SettingsItemTypes.MULTLIST, channelNum);
                                // The allowed values come as one ';'-separated string. Splitting
                                // "A;B;C" gives three entries at indices 0, 1 and 2.
                                sitem.values = vcs[i].VideoFormatAvailable.Split(';');

                                // For each channel j the current format's name is looked up by
                                // exact, case-sensitive match. With values ["A","B","C"] and a
                                // current name "B", multiSel[j] becomes 1. If nothing matches,
                                // multiSel[j] is not set here.
                                for (int j = 0; j < voCashed[i].Length; j++)
                                {
                                    for (int x = 0; x < sitem.values.Length; x++)
                                        if (sitem.values[x] == videoSource.NamedEnumExtensions.GetName(voCashed[i][j].VideoFormat))
                                        {
                                            sitem.multiSel[j] = x;
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                // With one channel the match goes into selvalIndex, using the
                                // value cached for channel 0.
                                sitem = new SettingsItemDescription(prefix, "Profile" + (i + 1).ToString() + ".VideoFormat", SettingsItemTypes.LIST, channelNum);
                                sitem.values = vcs[i].VideoFormatAvailable.Split(';');

                                // The search stops at the first equal entry, so if a name appears
                                // twice in the allowed list the lower index wins.
                                for (int x = 0; x < sitem.values.Length; x++)
                                    if (sitem.values[x] == videoSource.NamedEnumExtensions.GetName(voCashed[i][0].VideoFormat))
                                    {
                                        sitem.selvalIndex = x;
                                        break;
                                    }
                            }
                            sitem.ruPath = "Видео.Профиль" + (i + 1).ToString() + ".Формат видео";
                            sitem.enPath = "Video.Profile" + (i + 1).ToString() + ".Video format";
                            template.Add(sitem);
                        }

                        #endregion

                        #region Resolution
                        // Resolution is matched against the cached ResolutionRepresentation string
                        // directly, not through NamedEnumExtensions like format and rate control.
                        if (vcs[i].ResolutionSupported)
                        {
                            if (multichannel)
                            {
                                sitem = new SettingsItemDescription(prefix, "Profile" + (i + 1).ToString() + ".Resolution", SettingsItemTypes.MULTLIST, channelNum);
                                // For profile 2 this list comes from a standard built with channel
                                // 0's profile-1 resolution. Other channels are matched against
                                // that same list.
                                sitem.values = vcs[i].ResolutionAvailable.Split(';');

                                for (int j = 0; j < voCashed[i].Length; j++)
                                {
                                    for (int x = 0; x < sitem.values.Length; x++)
                                        if (sitem.values[x] == voCashed[i][j].ResolutionRepresentation)
                                        {
                                            sitem.multiSel[j] = x;
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                sitem = new SettingsItemDescription(prefix, "Profile" + (i + 1).ToString() + ".Resolution", SettingsItemTypes.LIST, channelNum);
                                sitem.values = vcs[i].ResolutionAvailable.Split(';');
                                for (int x = 0; x < sitem.values.Length; x++)
                                    if (sitem.values[x] == voCashed[i][0].ResolutionRepresentation)
                                    {
                                        sitem.selvalIndex = x;
                                        break;
                                    }
                            }
                            sitem.ruPath = "Видео.Профиль" + (i + 1).ToString() + ".Разрешение";
                            sitem.enPath = "Video.Profile" + (i + 1).ToString() + ".Resolution";
                            template.Add(sitem);
                        }
                        #endregion

                        #region Bitrate
                        // The bitrate limits come from the standard for this profile, so the two
                        // profiles can have different ranges.
                        if (vcs[i].BitrateSupported)
                        {
                            if (multichannel)
                            {
                                sitem = new SettingsItemDescription(prefix, "Profile" + (i + 1).ToString() + ".Bitrate", SettingsItemTypes.MULTIVAL, channelNum);
                                sitem.minval = vcs[i].BitrateMin;
                                sitem.maxval = vcs[i].BitrateMax;
                                // Convert.ToInt32 throws OverflowException for a value outside the
                                // int range. That would end the video section through its catch.
                                for (int j = 0; j < voCashed[i].Length; j++)
                                    sitem.multiVal[j] = Convert.ToInt32(voCashed[i][j].Bitrate);
                            }
                            else
                            {
                                sitem = new SettingsItemDescription(prefix, "Profile" + (i + 1).ToString() + ".Bitrate", SettingsItemTypes.NUM, channelNum);
                                sitem.minval = vcs[i].BitrateMin;
                                sitem.maxval = vcs[i].BitrateMax;
                                // In single-channel mode the current bitrate goes into defval,
                                // bounded for the editor by the minval and maxval set above.
                                sitem.defval = Convert.ToInt32(voCashed[i][0].Bitrate);
                            }
                            sitem.ruPath = "Видео.Профиль" + (i + 1).ToString() + ".Битрейт";
                            sitem.enPath = "Video.Profile" + (i + 1).ToString() + ".Bitrate";
                            template.Add(sitem);
                        }
                        #endregion

                        #region Framerate
                        // Frame rate follows the bitrate pattern: the range comes from the
                        // profile's standard and the current value from the cache.
                        if (vcs[i].FramerateSupported)
                        {
                            if (multichannel)
                            {
                                sitem = new SettingsItemDescription(prefix, "Profile" + (i + 1).ToString() + ".FrameRate", SettingsItemTypes.MULTIVAL, channelNum);
                                sitem.minval = vcs[i].FramerateMin;
                                sitem.maxval = vcs[i].FramerateMax;
                                for (int j = 0; j < voCashed[i].Length; j++)
                                    sitem.multiVal[j] = Convert.ToInt32(voCashed[i][j].FrameRate);
                            }
                            else
                            {
                                sitem = new SettingsItemDescription(prefix, "Profile" + (i + 1).ToString() + ".FrameRate", SettingsItemTypes.NUM, channelNum);
                                sitem.minval = vcs[i].FramerateMin;
                                sitem.maxval = vcs[i].FramerateMax;
                                sitem.defval = Convert.ToInt32(voCashed[i][0].FrameRate);
                            }
                            sitem.ruPath = "Видео.Профиль" + (i + 1).ToString() + ".Частота кадров";
                            sitem.enPath = "Video.Profile" + (i + 1).ToString() + ".Frame rate";
                            template.Add(sitem);
                        }
                        #endregion

                        #region Keyint
                        // Key frame interval uses the same pattern, with its own range from the
                        // standard.
                        if (vcs[i].KeyIntervalSupported)
                        {
                            if (multichannel)
                            {
                                sitem = new SettingsItemDescription(prefix, "Profile" + (i + 1).ToString() + ".KeyInterval", SettingsItemTypes.MULTIVAL, channelNum);
                                sitem.minval = vcs[i].KeyIntervalMin;
                                sitem.maxval = vcs[i].KeyIntervalMax;
                                for (int j = 0; j < voCashed[i].Length; j++)
                                    sitem.multiVal[j] = Convert.ToInt32(voCashed[i][j].KeyInterval);
                            }
                            else
                            {
                                sitem = new SettingsItemDescription(prefix, "Profile" + (i + 1).ToString() + ".KeyInterval", SettingsItemTypes.NUM, channelNum);
                                sitem.minval = vcs[i].KeyIntervalMin;
                                sitem.maxval = vcs[i].KeyIntervalMax;
                                sitem.defval = Convert.ToInt32(voCashed[i][0].KeyInterval);
                            }
                            sitem.ruPath = "Видео.Профиль" + (i + 1).ToString() + ".Интервал между опорными кадрами";
                            sitem.enPath = "Video.Profile" + (i + 1).ToString() + ".Primary frame interval";
                            template.Add(sitem);
                        }
                        #endregion

                        #region Quality
                        // Unlike the other numeric video fields, quality always uses a fixed range
                        // of 0 to 5 instead of limits from the standard.
                        if (vcs[i].QualitySupported)
                        {
                            if (multichannel)
                            {
                                sitem = new SettingsItemDescription(prefix, "Profile" + (i + 1).ToString() + ".Quality", SettingsItemTypes.MULTIVAL, channelNum);
                                sitem.minval = 0;
                                sitem.maxval = 5;
                                for (int j = 0; j < voCashed[i].Length; j++)
                                    sitem.multiVal[j] = Convert.ToInt32(voCashed[i][j].Quality);
                            }
                            else
                            {
                                sitem = new SettingsItemDescription(prefix, "Profile" + (i + 1).ToString() + ".Quality", SettingsItemTypes.NUM, channelNum);
                                sitem.minval = 0;
                                sitem.maxval = 5;
                                sitem.defval = Convert.ToInt32(voCashed[i][0].Quality);
                            }
                            sitem.ruPath = "Видео.Профиль" + (i + 1).ToString() + ".Уровень качества";
                            sitem.enPath = "Video.Profile" + (i + 1).ToString() + ".Quality level";
                            template.Add(sitem);
                        }
                        #endregion

                        #region RateControl
                        // Rate control is matched by enum name, like video format, against the
                        // allowed values of this profile.
                        if (vcs[i].RateControlSupported)
                        {
                            if (multichannel)
                            {
                                sitem = new SettingsItemDescription(prefix, "Profile" + (i + 1).ToString() + ".RateControl", SettingsItemTypes.MULTLIST, channelNum);
                                sitem.values = vcs[i].RateControlAvailable.Split(';');

                                for (int j = 0; j < voCashed[i].Length; j++)
                                {
                                    for (int x = 0; x < sitem.values.Length; x++)
                                        if (sitem.values[x] == videoSource.NamedEnumExtensions.GetName(voCashed[i][j].RateControl))
                                        {
                                            sitem.multiSel[j] = x;
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                sitem = new SettingsItemDescription(prefix, "Profile" + (i + 1).ToString() + ".RateControl", SettingsItemTypes.LIST, channelNum);
                                sitem.values = vcs[i].RateControlAvailable.Split(';');
                                for (int x = 0; x < sitem.values.Length; x++)
                                    if (sitem.values[x] == videoSource.NamedEnumExtensions.GetName(voCashed[i][0].RateControl))
                                    {
                                        sitem.selvalIndex = x;
                                        break;
                                    }
                            }
                            sitem.ruPath = "Видео.Профиль" + (i + 1).ToString() + ".Управление потоком";
                            sitem.enPath = "Video.Profile" + (i + 1).ToString() + ".Rate control";
                            template.Add(sitem);
                        }
                        #endregion

                    }

                }
                catch
                {
                }
                #endregion

                #region --------------- Image options --------------------


                try
                {
                    // The image capability set depends on the camera model and firmware only. It
                    // is the same for all channels.
                    ImageOptionsStandart iconfig = ImageOptionsStandart.Distribute(_camModel, FirmwareVersion as BSeriesFirmwareVersion);
                    // The array gets one image-options entry per channel. If any channel's read or
                    // cast fails, the whole image section is dropped.
                    BSeriesImageOptions [] cashedIOptions = new BSeriesImageOptions[channelNum];
                    for(uint channelIteration = 0; channelIteration < channelNum; channelIteration++)
                    {
                        // The shared channel is switched so that GetImageOptions reads this
                        // channel.
                        _conString.channel = channelIteration;
                        cashedIOptions[channelIteration] = (BSeriesImageOptions)GetImageOptions();
                    }

                    // The channel is restored before any items are built. The rest of the section
                    // uses only the cached array.
                    _conString.channel = currentChannel;

                    

                    // Every image item's key is built under "Image.".
                    prefix = "Image.";
                    //Brightness
                    if (iconfig.BrightnessSupported)
                    {
                        // In all numeric image items, minval is the device minimum but maxval is
                        // maxValueParamImageOptions. The shown range therefore mixes the device's
                        // lower bound with a common upper bound.
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "Brightness", SettingsItemTypes.MULTIVAL, channelNum);

                            sitem.minval = iconfig.BrightnessMin;
                            sitem.maxval = maxValueParamImageOptions;
                            
                            // Each channel's value is passed to Helper.Scaling together with the
                            // device maximum and the common maximum, and the result is converted
                            // to int. So the stored value is on the same scale as maxval, not the
                            // raw device value.
                            for (int j = 0; j < cashedIOptions.Length; j++)
                                sitem.multiVal[j] = Convert.ToInt32(Helper.Scaling(cashedIOptions[j].Brightness, iconfig.BrightnessMax, maxValueParamImageOptions));
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "Brightness", SettingsItemTypes.NUM, channelNum);

                            sitem.minval = iconfig.BrightnessMin;
                            sitem.maxval = maxValueParamImageOptions;
                        
                            // With one channel the scaled value for channel 0 becomes defval.
                            sitem.defval = Convert.ToInt32(Helper.Scaling(cashedIOptions[0].Brightness, iconfig.BrightnessMax, maxValueParamImageOptions));
                        }
                        sitem.ruPath = "Изображениие.Яркость";
                        sitem.enPath = "Image.Brightness";
                        template.Add(sitem);
                    }
                    //Hue
                    if (iconfig.HueSupported)
                    {
                        // Hue uses the same scaling as brightness, with HueMax as the device
                        // maximum.
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "Hue", SettingsItemTypes.MULTIVAL, channelNum);
                            sitem.minval = iconfig.HueMin;
                            sitem.maxval = maxValueParamImageOptions;
                            for (int j = 0; j < cashedIOptions.Length; j++)
                                sitem.multiVal[j] = Convert.ToInt32(Helper.Scaling(cashedIOptions[j].Hue, iconfig.HueMax, maxValueParamImageOptions));
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "Hue", SettingsItemTypes.NUM, channelNum);
                            sitem.minval = iconfig.HueMin;
                            sitem.maxval = maxValueParamImageOptions;
                            sitem.defval = Convert.ToInt32(Helper.Scaling(cashedIOptions[0].Hue, iconfig.HueMax, maxValueParamImageOptions));
                        }
                        sitem.ruPath = "Изображениие.Оттенок";
                        sitem.enPath = "Image.Hue";
                        template.Add(sitem);
                    }
                    //Staturation
                    if (iconfig.SaturationSupported)
                    {
                        // Saturation uses the same pattern as brightness and hue.
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "Saturation", SettingsItemTypes.MULTIVAL, channelNum);
                            sitem.minval = iconfig.SaturationMin;
                            sitem.maxval = maxValueParamImageOptions;
                            for (int j = 0; j < cashedIOptions.Length; j++)
                                sitem.multiVal[j] = Convert.ToInt32(Helper.Scaling(cashedIOptions[j].Saturation, iconfig.SaturationMax, maxValueParamImageOptions));
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "Saturation", SettingsItemTypes.NUM, channelNum);
                            sitem.minval = iconfig.SaturationMin;
                            sitem.maxval = maxValueParamImageOptions;
                            sitem.defval = Convert.ToInt32(Helper.Scaling(cashedIOptions[0].Saturation, iconfig.SaturationMax, maxValueParamImageOptions));
                        }

                        sitem.ruPath = "Изображениие.Насыщенность";
                        sitem.enPath = "Image.Saturation";

                        template.Add(sitem);
                    }
                    //Contrast
                    if (iconfig.ContrastSupported)
                    {
                        // Contrast uses the same pattern, with ContrastMax as the device maximum.
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "Contrast", SettingsItemTypes.MULTIVAL, channelNum);
                            sitem.minval = iconfig.ContrastMin;
                            sitem.maxval = maxValueParamImageOptions;
                            for (int j = 0; j < cashedIOptions.Length; j++)
                                sitem.multiVal[j] = Convert.ToInt32(Helper.Scaling(cashedIOptions[j].Contrast, iconfig.ContrastMax, maxValueParamImageOptions));
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "Contrast", SettingsItemTypes.NUM, channelNum);
                            sitem.minval = iconfig.ContrastMin;
                            sitem.maxval = maxValueParamImageOptions;
                            sitem.defval = Convert.ToInt32(Helper.Scaling(cashedIOptions[0].Contrast, iconfig.ContrastMax, maxValueParamImageOptions));
                        }
                        sitem.ruPath = "Изображениие.Контраст";
                        sitem.enPath = "Image.Contrast";
                        template.Add(sitem);
                    }
                    //Acutance
                    if (iconfig.AcutanceSupported)
                    {
                        // Acutance uses the same pattern.
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "Acutance", SettingsItemTypes.MULTIVAL, channelNum);
                            sitem.minval = iconfig.AcutanceMin;
                            sitem.maxval = maxValueParamImageOptions;
                            for (int j = 0; j < cashedIOptions.Length; j++)
                                sitem.multiVal[j] = Convert.ToInt32(Helper.Scaling(cashedIOptions[j].Acutance, iconfig.AcutanceMax, maxValueParamImageOptions));
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "Acutance", SettingsItemTypes.NUM, channelNum);
                            sitem.minval = iconfig.AcutanceMin;
                            sitem.maxval = maxValueParamImageOptions;
                            sitem.defval = Convert.ToInt32(Helper.Scaling(cashedIOptions[0].Acutance, iconfig.AcutanceMax, maxValueParamImageOptions));
                        }
                        sitem.ruPath = "Изображениие.Резкость";
                        sitem.enPath = "Image.Acutance";
                        template.Add(sitem);
                    }
                    //Gamma
                    if (iconfig.GammaSupported)
                    {
                        // Gamma uses the same pattern, with its own device minimum and maximum.
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "Gamma", SettingsItemTypes.MULTIVAL, channelNum);
                            sitem.minval = iconfig.GammaMin;
                            sitem.maxval = maxValueParamImageOptions;
                            for (int j = 0; j < cashedIOptions.Length; j++)
                                sitem.multiVal[j] = Convert.ToInt32(Helper.Scaling(cashedIOptions[j].Gamma, iconfig.GammaMax, maxValueParamImageOptions));
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "Gamma", SettingsItemTypes.NUM, channelNum);
                            sitem.minval = iconfig.GammaMin;
                            sitem.maxval = maxValueParamImageOptions;
                            sitem.defval = Convert.ToInt32(Helper.Scaling(cashedIOptions[0].Gamma, iconfig.GammaMax, maxValueParamImageOptions));
                        }
                        sitem.ruPath = "Изображениие.Гамма";
                        sitem.enPath = "Image.Gamma";
                        template.Add(sitem);
                    }
                    //WBRed
                    if (iconfig.WBRedSupported)
                    {
                        // The white-balance keys are the short names "Red", "Green" and "Blue",
                        // while the paths call them levels.
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "Red", SettingsItemTypes.MULTIVAL, channelNum);
                            sitem.minval = iconfig.WBRedMin;
                            sitem.maxval = maxValueParamImageOptions;
                            for (int j = 0; j < cashedIOptions.Length; j++)
                                sitem.multiVal[j] = Convert.ToInt32(Helper.Scaling(cashedIOptions[j].WBRed, iconfig.WBRedMax, maxValueParamImageOptions));
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "Red", SettingsItemTypes.NUM, channelNum);
                            sitem.minval = iconfig.WBRedMin;
                            sitem.maxval = maxValueParamImageOptions;
                            sitem.defval = Convert.ToInt32(Helper.Scaling(cashedIOptions[0].WBRed, iconfig.WBRedMax, maxValueParamImageOptions));
                        }
                        sitem.ruPath = "Изображениие.Уровень красного";
                        sitem.enPath = "Image.Red level";
                        template.Add(sitem);
                    }
                    //WBGreen
                    if (iconfig.WBGreenSupported)
                    {
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "Green", SettingsItemTypes.MULTIVAL, channelNum);
                            sitem.minval = iconfig.WBGreenMin;
                            sitem.maxval = maxValueParamImageOptions;
                            for (int j = 0; j < cashedIOptions.Length; j++)
                                sitem.multiVal[j] = Convert.ToInt32(Helper.Scaling(cashedIOptions[j].WBGreen, iconfig.WBGreenMax, maxValueParamImageOptions));
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "Green", SettingsItemTypes.NUM, channelNum);
                            sitem.minval = iconfig.WBGreenMin;
                            sitem.maxval = maxValueParamImageOptions;
                            sitem.defval = Convert.ToInt32(Helper.Scaling(cashedIOptions[0].WBGreen, iconfig.WBGreenMax, maxValueParamImageOptions));
                        }
                        sitem.ruPath = "Изображениие.Уровень зеленого";
                        sitem.enPath = "Image.Green level";
                        template.Add(sitem);
                    }
                    //WBBlue
                    if (iconfig.WBBlueSupported)
                    {
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "Blue", SettingsItemTypes.MULTIVAL, channelNum);
                            sitem.minval = iconfig.WBBlueMin;
                            sitem.maxval = maxValueParamImageOptions;
                            for (int j = 0; j < cashedIOptions.Length; j++)
                                sitem.multiVal[j] = Convert.ToInt32(Helper.Scaling(cashedIOptions[j].WBBlue, iconfig.WBBlueMax, maxValueParamImageOptions));
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "Blue", SettingsItemTypes.NUM, channelNum);
                            sitem.minval = iconfig.WBBlueMin;
                            sitem.maxval = maxValueParamImageOptions;
                            sitem.defval = Convert.ToInt32(Helper.Scaling(cashedIOptions[0].WBBlue, iconfig.WBBlueMax, maxValueParamImageOptions));
                        }
                        sitem.ruPath = "Изображениие.Уровень синего";
                        sitem.enPath = "Image.Blue level";
                        template.Add(sitem);
                    }


                    // Flip and mirror are booleans. They become MULTCHECK with one multiCheck
                    // entry per channel, or a single CHECKBOX when there is only one channel.
                    if (iconfig.FlipSupported)
                    {
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "Flip", SettingsItemTypes.MULTCHECK, channelNum);
                            for (int j = 0; j < cashedIOptions.Length; j++)
                                sitem.multiCheck[j] = cashedIOptions[j].Flip;
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "Flip", SettingsItemTypes.CHECKBOX, channelNum);
                            sitem.Check = cashedIOptions[0].Flip;
                        }

                        sitem.ruPath = "Изображение.Переворот";
                        sitem.enPath = "Image.Flip";

                        template.Add(sitem);
                    }
                    //mirror
                    if (iconfig.MirrorSupported)
                    {
                        // Mirror follows the same boolean pattern as flip.
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "Mirror", SettingsItemTypes.MULTCHECK, channelNum);
                            for (int j = 0; j < cashedIOptions.Length; j++)
                                sitem.multiCheck[j] = cashedIOptions[j].Mirror;
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "Mirror", SettingsItemTypes.CHECKBOX, channelNum);
                            sitem.Check = cashedIOptions[0].Mirror;

                        }

                        sitem.ruPath = "Изображение.Зеркальное отображение";
                        sitem.enPath = "Image.Mirrored image";

                        template.Add(sitem);

                    }


                }

                catch
                {
                }

                #endregion

                #region --------------- Osd options --------------------


                try
                {

                    // The OSD capability set is taken from the camera model only. No firmware
                    // version is passed, unlike the video, image and audio standards.
                    TextOverlayStandart ostate = TextOverlayStandart.Distribute(_camModel, "");
                    videoSource.TextOverlay[] cashedOptions = new videoSource.TextOverlay[channelNum];
                    for (uint channelIteration = 0; channelIteration < channelNum; channelIteration++)
                    {
                        _conString.channel = channelIteration;
                        // A per-channel try keeps one failing channel from removing the whole OSD
                        // section.
                        try
                        {
                            cashedOptions[channelIteration] = (videoSource.TextOverlay)GetOSDConfig();
                        }
                        catch
                        {
                            // A channel whose read fails gets a new, empty TextOverlay, so its
                            // entries show that object's default values.
                            cashedOptions[channelIteration] = new videoSource.TextOverlay();
                        }
                    }

                    // The channel is restored before items are built, as in the other per-channel
                    // sections.
                    _conString.channel = currentChannel;

                    

                    prefix = "OSD.";

                    // Each overlay visibility flag becomes a checkbox item, one per channel in
                    // multichannel mode.
                    if (ostate.IsVisibleBitrateSupported)
                    {
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "OSDBitrate", SettingsItemTypes.MULTCHECK, channelNum);
                            for (int j = 0; j < cashedOptions.Length; j++)
                                sitem.multiCheck[j] = cashedOptions[j].IsVisibleBitrate;
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "OSDBitrate", SettingsItemTypes.CHECKBOX, channelNum);
                            sitem.Check = cashedOptions[0].IsVisibleBitrate;
                        }

                        sitem.ruPath = "OSD.Отображение битрейта";
                        sitem.enPath = "OSD.Show bitrate";

                        template.Add(sitem);
                    }

                    // Date visibility follows the same checkbox pattern.
                    if (ostate.IsVisibleDateSupported)
                    {
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "OSDDate", SettingsItemTypes.MULTCHECK, channelNum);
                            for (int j = 0; j < cashedOptions.Length; j++)
                                sitem.multiCheck[j] = cashedOptions[j].IsVisibleDate;
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "OSDDate", SettingsItemTypes.CHECKBOX, channelNum);
                            sitem.Check = cashedOptions[0].IsVisibleDate;
                        }

                        sitem.ruPath = "OSD.Отображение даты";
                        sitem.enPath = "OSD.Show date";

                        template.Add(sitem);
                    }
              
                    // Time visibility follows the same checkbox pattern.
                    if (ostate.IsVisibleTimeSupported)
                    {
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "OSDTime", SettingsItemTypes.MULTCHECK, channelNum);
                            for (int j = 0; j < cashedOptions.Length; j++)
                                sitem.multiCheck[j] = cashedOptions[j].IsVisibleTime;
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "OSDTime", SettingsItemTypes.CHECKBOX, channelNum);
                            sitem.Check = cashedOptions[0].IsVisibleTime;
                        }

                        sitem.ruPath = "OSD.Отображение времени";
                        sitem.enPath = "OSD.Show time";

                        template.Add(sitem);

                    }
                    // Title visibility follows the same pattern. The title text itself is a
                    // separate item below.
                    if (ostate.IsVisibleTitleSupported)
                    {
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "OSDTitle", SettingsItemTypes.MULTCHECK, channelNum);
                            for (int j = 0; j < cashedOptions.Length; j++)
                                sitem.multiCheck[j] = cashedOptions[j].IsVisibleTitle;
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "OSDTitle", SettingsItemTypes.CHECKBOX, channelNum);
                            sitem.Check = cashedOptions[0].IsVisibleTitle;

                        }

                        sitem.ruPath = "OSD.Отображение примечания";
                        sitem.enPath = "OSD.Show title";

                        template.Add(sitem);

                    }
                    
               
                    // Day-of-week visibility follows the same pattern.
                    if (ostate.IsVisibleWeekSupported)
                    {
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "OSDWeek", SettingsItemTypes.MULTCHECK, channelNum);
                            for (int j = 0; j < cashedOptions.Length; j++)
                                sitem.multiCheck[j] = cashedOptions[j].IsVisibleWeek;
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "OSDWeek", SettingsItemTypes.CHECKBOX, channelNum);
                            sitem.Check = cashedOptions[0].IsVisibleWeek;

                        }

                        sitem.ruPath = "OSD.Отображение дня недели";
                        sitem.enPath = "OSD.Show day of week";

                        template.Add(sitem);

                    }

                    //Sensortitle
                    if (ostate.TitleSupported)
                    {
                        if (multichannel)
                        {
                            // In multichannel mode the overlay title is a MULTTEXT item, with each
                            // channel's text in multiStr[j].
                            sitem = new SettingsItemDescription(prefix, "Title", SettingsItemTypes.MULTTEXT, channelNum);
                            for (int j = 0; j < cashedOptions.Length; j++)
                                sitem.multiStr[j] = cashedOptions[j].Title;
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "Title", SettingsItemTypes.TEXTBOX, channelNum);
                            sitem.defstrval = cashedOptions[0].Title;
                        }

                        // The 64-character limit is set after the branch, so it applies to both
                        // the multi and the single title item.
                        sitem.maxlen = 64;

                        sitem.ruPath = "OSD.Текст примечания";
                        sitem.enPath = "OSD.Title text";

                        template.Add(sitem);
                    }
                    //Sensorcolor
                    if (ostate.ColorSupported)
                    {
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "Color", SettingsItemTypes.MULTLIST, channelNum);
                            // The colour choices come from the OSD standard as a ';'-separated
                            // list.
                            sitem.values = ostate.ColorAvailable.Split(';');
                           
                            // Unlike the other lists, the cached Color value is used directly as
                            // the index, with no name lookup. A stored value of 2 selects the
                            // third entry.
                            for (int j = 0; j < cashedOptions.Length; j++)
                                sitem.multiSel[j] = cashedOptions[j].Color;
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "Color", SettingsItemTypes.LIST, channelNum);
                            sitem.values = ostate.ColorAvailable.Split(';');
                            // In single-channel mode channel 0's Color becomes selvalIndex in the
                            // same direct way.
                            sitem.selvalIndex = cashedOptions[0].Color;
                        }

                        sitem.maxlen = 64;
                        sitem.ruPath = "OSD.Цвет текста";
                        sitem.enPath = "OSD.Color";

                        template.Add(sitem);
                    }

                }

                catch
                {
                }

                #endregion




                #region --------------- Audio options --------------------


                try
                {

                    // Audio capabilities depend on model and firmware. The per-channel values are
                    // read into cashedOptions below.
                    AudioOptionsStandart aoptions = AudioOptionsStandart.Distribute(_camModel, FirmwareVersion as BSeriesFirmwareVersion);
                    BSeriesAudioOptions [] cashedOptions = new BSeriesAudioOptions[channelNum];
                    for (uint channelIteration = 0; channelIteration < channelNum; channelIteration++)
                    {
                        _conString.channel = channelIteration;
                        // A failed read or cast on any channel drops the whole audio section,
                        // unlike OSD, which uses a fallback object for each channel.
                        cashedOptions[channelIteration] = (BSeriesAudioOptions)GetAudioOptions();
                    }

                    // The channel is restored before any audio items are built.
                    _conString.channel = currentChannel;
                    
                    prefix = "Audio.";

                    // AudioOn is a checkbox item, one per channel in multichannel mode.
                    if (aoptions.AudioOnSupported)
                    {
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "AudioOn", SettingsItemTypes.MULTCHECK, channelNum);
                            for (int j = 0; j < cashedOptions.Length; j++)
                                sitem.multiCheck[j] = cashedOptions[j].AudioOn;
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "AudioOn", SettingsItemTypes.CHECKBOX, channelNum);
                            sitem.Check = cashedOptions[0].AudioOn;

                        }

                        sitem.ruPath = "Аудио.Звук вкл/выкл";
                        sitem.enPath = "Аудио.Звук вкл/выкл";

                        template.Add(sitem);

                    }
                    //Format
                    if (aoptions.AudioFormatSupported)
                    {
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "AudioFormat", SettingsItemTypes.MULTLIST, channelNum);
                            sitem.values = aoptions.AudioFormatAvailable.Split(';');
                            // The audio format is matched by enum name, like the video format. A
                            // channel with no matching entry keeps whatever multiSel already held.
                            for (int j = 0; j < cashedOptions.Length; j++)
                            {
                                for (int x = 0; x < sitem.values.Length; x++)
                                    if (sitem.values[x] == videoSource.NamedEnumExtensions.GetName(cashedOptions[j].AudioFormat))
                                    {
                                        sitem.multiSel[j] = x;
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "AudioFormat", SettingsItemTypes.LIST, channelNum);
                            sitem.values = aoptions.AudioFormatAvailable.Split(';');
                            for (int x = 0; x < sitem.values.Length; x++)
                                if (sitem.values[x] == videoSource.NamedEnumExtensions.GetName(cashedOptions[0].AudioFormat))
                                {
                                    sitem.selvalIndex = x;
                                    break;
                                }
                        }
                        sitem.ruPath = "Аудио.Кодек аудио";
                        sitem.enPath = "Audio.Audio codec";

                        template.Add(sitem);
                    }
                    //SampleRate
                    if (aoptions.SamplingFreqSupported)
                    {
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "SampleRate", SettingsItemTypes.MULTLIST, channelNum);
                            sitem.values = aoptions.SamplingFreqAvailable.Split(';');
                            for (int j = 0; j < cashedOptions.Length; j++)
                            {
                                // Sampling frequency is matched by the number's ToString() text,
                                // so an entry is selected only when the list holds the exact
                                // decimal text of that value.
                                for (int x = 0; x < sitem.values.Length; x++)
                                    if (sitem.values[x] == cashedOptions[j].SamplingFreq.ToString())
                                    {
                                        sitem.multiSel[j] = x;
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "SampleRate", SettingsItemTypes.LIST, channelNum);
                            sitem.values = aoptions.SamplingFreqAvailable.Split(';');
                            for (int x = 0; x < sitem.values.Length; x++)
                                if (sitem.values[x] == cashedOptions[0].SamplingFreq.ToString())
                                {
                                    sitem.selvalIndex = x;
                                    break;
                                }
                        }
                        sitem.ruPath = "Аудио.Частота дискретизации";
                        sitem.enPath = "Audio.Samplerate";
                        template.Add(sitem);
                    }
                    // Source is matched by enum name against SourceAvailable.
                    if (aoptions.SourceSupported)
                    {
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "Source", SettingsItemTypes.MULTLIST, channelNum);
                            sitem.values = aoptions.SourceAvailable.Split(';');
                            for (int j = 0; j < cashedOptions.Length; j++)
                            {
                                for (int x = 0; x < sitem.values.Length; x++)
                                    if (sitem.values[x] == videoSource.NamedEnumExtensions.GetName(cashedOptions[j].Source))
                                    {
                                        sitem.multiSel[j] = x;
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "Source", SettingsItemTypes.LIST, channelNum);
                            sitem.values = aoptions.SourceAvailable.Split(';');
                            for (int x = 0; x < sitem.values.Length; x++)
                                if (sitem.values[x] == videoSource.NamedEnumExtensions.GetName(cashedOptions[0].Source))
                                {
                                    sitem.selvalIndex = x;
                                    break;
                                }
                        }
                        sitem.ruPath = "Аудио.Источник";
                        sitem.enPath = "Audio.Source";

                        template.Add(sitem);

                    }
                    // Audio bitrate is matched by its ToString() text, like the sampling
                    // frequency.
                    if (aoptions.AudioBitrateSupported)
                    {
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "AudioBitrate", SettingsItemTypes.MULTLIST, channelNum);
                            sitem.values = aoptions.AudioBitrateAvailable.Split(';');
                            for (int j = 0; j < cashedOptions.Length; j++)
                            {
                                for (int x = 0; x < sitem.values.Length; x++)
                                    if (sitem.values[x] == cashedOptions[j].AudioBitrate.ToString())
                                    {
                                        sitem.multiSel[j] = x;
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "AudioBitrate", SettingsItemTypes.LIST, channelNum);
                            sitem.values = aoptions.AudioBitrateAvailable.Split(';');
                            for (int x = 0; x < sitem.values.Length; x++)
                                if (sitem.values[x] == cashedOptions[0].AudioBitrate.ToString())
                                {
                                    sitem.selvalIndex = x;
                                    break;
                                }
                        }
                        sitem.ruPath = "Аудио.Битрейт";
                        sitem.enPath = "Audio.Bitrate";

                        template.Add(sitem);
                    }
                    // Input volume uses the device's own minimum and maximum with no scaling,
                    // unlike the image options.
                    if (aoptions.AudioInVolumeSupported)
                    {
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "AudioInVolume", SettingsItemTypes.MULTIVAL, channelNum);

                            sitem.minval = aoptions.AudioInVolumeMin;
                            sitem.maxval = aoptions.AudioInVolumeMax;
                            for (int j = 0; j < cashedOptions.Length; j++)
                                sitem.multiVal[j] = Convert.ToInt32(cashedOptions[j].AudioInVolume);
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "AudioInVolume", SettingsItemTypes.NUM, channelNum);

                            sitem.minval = aoptions.AudioInVolumeMin;
                            sitem.maxval = aoptions.AudioInVolumeMax;
                            sitem.defval = Convert.ToInt32(cashedOptions[0].AudioInVolume);

                        }
                        sitem.ruPath = "Аудио.Входное усиление";
                        sitem.enPath = "Audio.In volume";

                        template.Add(sitem);
                    }
                    // Output volume uses the same unscaled pattern as input volume.
                    if (aoptions.AudioOutVolumeSupported)
                    {
                        if (multichannel)
                        {
                            sitem = new SettingsItemDescription(prefix, "AudioOutVolume", SettingsItemTypes.MULTIVAL, channelNum);

                            sitem.minval = aoptions.AudioOutVolumeMin;
                            sitem.maxval = aoptions.AudioOutVolumeMax;
                            for (int j = 0; j < cashedOptions.Length; j++)
                                sitem.multiVal[j] = Convert.ToInt32(cashedOptions[j].AudioOutVolume);
                        }
                        else
                        {
                            sitem = new SettingsItemDescription(prefix, "AudioOutVolume", SettingsItemTypes.NUM, channelNum);

                            sitem.minval = aoptions.AudioOutVolumeMin;
                            sitem.maxval = aoptions.AudioOutVolumeMax;
                            sitem.defval = Convert.ToInt32(cashedOptions[0].AudioOutVolume);
                        }
                        sitem.ruPath = "Аудио.Выходное усиление";
                        sitem.enPath = "Audio.Out volume";

                        template.Add(sitem);
                    }

                }

                catch
                {
                }

                #endregion

                #region --------------- Users options --------------------  
                //UserConfig
                try
                {
                    // The user list is read once, with no channel switching, and the item is still
                    // created with channelNum.
                    List<videoSource.IAMUserOptions> uconfig =  GetUserConfig();
                    prefix = "Users.";
                    sitem = new SettingsItemDescription(prefix, "UserList", SettingsItemTypes.LIST, channelNum);

                    // The array is sized to the user count. With no users the list is empty and no
                    // index is set.
                    sitem.values = new string[uconfig.Count];
                    for (int i = 0; i < uconfig.Count; i++)
                    {
                        // Each entry is the user name, password and level joined by colons, so the
                        // returned list carries the stored passwords in its text.
                        sitem.values[i] = uconfig[i].username + ":" + uconfig[i].password + ":" + uconfig[i].level;
                        // The loop does not stop at the first match, so when several users have
                        // level 1 the last one becomes the selected entry.
                        if (uconfig[i].level == 1)
                            sitem.selvalIndex = i;
                    }
                    sitem.ruPath = "Пользователи.Список пользователей";
                    sitem.enPath = "Users.User list";

                    template.Add(sitem);
                    
                }

                catch
                {
                }

#endregion
            }
            catch (Exception e)
            {
                // The connection string and the original exception are passed on in
                // CameraTemplateGettingException, so callers see a single exception type for
                // failures outside the section handlers.
                throw new CameraTemplateGettingException(_conString, e);
            }

            // The template is returned whenever the outer try did not throw, even if some or all
            // sections were skipped.
            return template;
        }
    }
}
