/*
 * Builds the list of SettingsItemDescription entries that describes a device's settings: for each
 * entry it sets a group, a name, an item type, Russian and English paths, limits and the current
 * value read from the device. GetTemplate first checks the security level, then calls the device
 * getters one section after another, and adds items only for sections whose getter returned data.
 * The per-channel getters read the channel from _conString, so the video, image and audio reads
 * move _conString.channel across every channel and then restore it. DeviceType and CamModel decide
 * which sections run, which value lists appear and whether items use their per-channel array
 * types. Any exception raised while building is rethrown as CameraTemplateGettingException, so the
 * caller gets either the whole list or an exception.
 */
using System;
using Peldatro.Camera;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using VideoSource;
using Peldatro.BSeries.CamSettings;
namespace b900Cam
{
    public partial class B900Cam : BSeriesBaseCamera
    {

        /// <summary>
        /// Получить описание интерфейса настроек устройства.
        /// </summary>
        /// <returns>Описание интерфейса настроек устройства.</returns>
        public override List<SettingsItemDescription> GetTemplate()
        {
            // Only security level 2047 may read the template. Any other level throws here, before
            // any request reaches the device.
            if (securityLevel != UserSecurityLevelType.Administrator)
                throw new PermissionRestrictionException(_conString);
            // Items are appended in section order, and that is the order the caller receives them
            // in. A section whose getter returns null adds nothing at all, so the list has no
            // placeholder entries for sections that could not be read.
            List<SettingsItemDescription> template = new List<SettingsItemDescription>();
            // One variable holds whichever item is being built. Each block creates a new
            // description, fills it and adds it, then the next block replaces the variable with a
            // fresh one.
            SettingsItemDescription si = null;
            // Everything from the first device read to the last schedule item runs inside this
            // try. One failing getter, a bad cast or an index outside an array anywhere below ends
            // the whole call in the catch at the end.
            try
            {                
                // The caller's channel is saved here because the per-channel loops below overwrite
                // _conString.channel.
                uint chId=_conString.channel;
                // With more than one channel, the schedule items switch to their array types, and
                // schCount becomes a fixed 4.
                bool multichannel=channelNum>1;
             
                // These three arrays hold one options object per channel. Slot 0 supplies the
                // values for single devices, and the NVR branches walk every slot to fill the
                // per-channel arrays of an item.
                IAMImageOptions[] imageOpt = new IAMImageOptions[channelNum];
                // Device-wide settings such as system, network, lens, mail and serial ports are
                // read once, not per channel. Each read happens while _conString points at the
                // caller's channel again.
                IAMSysOptions sysOpt=null;
                IAMVideoOptions[] videoOpt = new IAMVideoOptions[channelNum];
                IAMNetworkOptions netOpt=null;
                IAMAudioOptions[] audioOpt = new IAMAudioOptions[channelNum];
                LensConfig lensOpt=null;
                // These two items are built as a pair because one BitflowType value sets the
                // selection of both. They are created once for the alternate stream and then again
                // for the main stream.
                SettingsItemDescription si_EncoderMode, si_RateControl;
                // Holds the device's user entries. Only the first few of them are turned into list
                // values in the Users section.
                List<IAMUserOptions> userOpt = null;
                // Starts at the same marker value that the date section tests. It stays at that
                // value unless GetDateTime returns a real timestamp.
                DateTime dt=DateTime.MinValue;
                MailConfig mailOpt=null;
                NTPConfig ntpOpt =null;
                WifiConfig wifiOpt =null;
                PTZProtocolConfig ptzOpt =null;
                FTPConfig ftpOpt =null;
                UpnpConfig upnpOpt =null;
                RTSPConfig rtspOpt=null;
                // Assigned and read only inside the B130 lens branch, so the compiler's
                // definite-assignment rule is met without an initializer.
                HH_DOOM_CONFIG hh_DOOM_CONFIG;
                // The record, timer and snapshot schedules are each filled by their own
                // GetSchedule call. A null result skips that schedule's block of items.
                Peldatro.Camera.CamSchedule[] recordSchedule=null, timerSchedule=null, timerSnapSchedule=null;
                // extSchConf is a field and is replaced on every call. The schedule section reads
                // its arrays, sized by channelNum, after GetSchedule has run.
                extSchConf = new ExtScheduleConfig(channelNum);
                
                
                // Holds the group prefix of the section being built. It is not reset between
                // sections, so an item created without a new assignment inherits the previous
                // section's prefix.
                string group = "";
                // This always blocks the calling thread for 3 seconds before the first device
                // request, so every call to this method takes at least that long.
                Thread.Sleep(3000);
                System.Globalization.CultureInfo ci = Thread.CurrentThread.CurrentCulture;
                System.Globalization.CultureInfo ui = Thread.CurrentThread.CurrentUICulture;
                // The localisation delegate is set on the SettingsItemDescription type itself, so
                // it applies to every item created from here on, not only to this template.
                SettingsItemDescription.GetLocalizedText = delegate(string text)
                {
                    // Each text is used as a resource key in b900Messages.
                    // ResourceManager.GetString returns null when no resource has that key.
                    return b900Messages.ResourceManager.GetString(text);
                };

#region Network

                // The network settings are read first. A null result leaves out the whole
                // Connection group, and the method then goes on to the Wi-Fi section.
                netOpt = GetLanConfig();
                if (netOpt != null)
                {
                    group = "Connection.";
                    // Every Connection item is created with channelNum as its count, although the
                    // values are device-wide and come from one options object.
                    si = new SettingsItemDescription(group, "MAC", SettingsItemTypes.STRING, channelNum);
                    si.ruPath = "Подключение.MAC адрес";
                    si.enPath = "Connection.MAC address";
                    // The MAC shown here comes from the base class's MacAddress, not from netOpt.
                    // ToolsClass.MacAddressToString turns it into text.
                    si.defstrval = ToolsClass.MacAddressToString(base.MacAddress);
                    template.Add(si);

                    si = new SettingsItemDescription(group, "DHCPOn", SettingsItemTypes.BOOLEAN, channelNum);
                    si.ruPath = "Подключение.DHCP вкл/выкл";
                    si.enPath = "Connection.DHCP on/off";
                    // Boolean items carry their current state in Check. String items use
                    // defstrval, integer items defval, and list items selvalIndex.
                    si.Check = netOpt.DHCPOn;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "IP", SettingsItemTypes.STRING, channelNum);
                    si.ruPath = "Подключение.IP адрес";
                    si.enPath = "Connection.IP address";
                    si.defstrval = netOpt.IP;
                    // Address strings in this group are limited to 25 characters. The DDNS strings
                    // further down allow 100.
                    si.maxlen = 25;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "Mask", SettingsItemTypes.STRING, channelNum);
                    si.ruPath = "Подключение.Подсеть";
                    si.enPath = "Connection.Subnet";
                    si.defstrval = netOpt.Subnet;
                    si.maxlen = 25;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "Gateway", SettingsItemTypes.STRING, channelNum);
                    si.defstrval = netOpt.Gateway;
                    si.ruPath = "Подключение.Шлюз";
                    si.enPath = "Connection.Gateway";
                    si.maxlen = 25;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "DNS", SettingsItemTypes.STRING, channelNum);
                    si.defstrval = netOpt.DNS;
                    si.ruPath = "Подключение.Предпочитаемый DNS";
                    si.enPath = "Connection.DNS";
                    si.maxlen = 25;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "DNS2", SettingsItemTypes.STRING, channelNum);
                    si.defstrval = netOpt.DNS2;
                    si.ruPath = "Подключение.Альтернативный DNS";
                    si.enPath = "Connection.Alternative DNS";
                    si.maxlen = 25;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "DataPort", SettingsItemTypes.INT, channelNum);
                    // DataPort is cast explicitly to int here, while the other ports in this group
                    // are assigned as they are.
                    si.defval = (int)netOpt.DataPort;
                    si.ruPath = "Подключение.Порт данных";
                    si.enPath = "Connection.Data port";
                    // 0xffff is 65535, the largest 16-bit port number. The port items in this
                    // method use it as their upper limit.
                    si.maxval = 0xffff;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "WebPort", SettingsItemTypes.INT, channelNum);
                    si.defval = netOpt.WebPort;
                    si.ruPath = "Подключение.Порт веб";
                    si.enPath = "Connection.Web port";
                    si.maxval = 0xffff;
                    template.Add(si);


                    si = new SettingsItemDescription(group, "MulticastAddress", SettingsItemTypes.STRING, channelNum);
                    si.defstrval = netOpt.MulticastIP;
                    si.ruPath = "Подключение.Адрес мультикаста";
                    si.enPath = "Connection.Multicast address";
                    si.maxlen = 25;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "MulticastPort", SettingsItemTypes.INT, channelNum);
                    si.defval = netOpt.MulticastPort;
                    si.ruPath = "Подключение.Порт мультикаста";
                    si.enPath = "Connection.Multicast port";
                    si.maxval = 0xffff;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "PPPOEOn", SettingsItemTypes.BOOLEAN, channelNum);
                    si.Check = netOpt.PPPOEOn;
                    si.ruPath = "Подключение.PPPoE вкл/выкл";
                    si.enPath = "Connection.PPPoE on/off";
                    template.Add(si);

                    si = new SettingsItemDescription(group, "PPPOEIP", SettingsItemTypes.STRING, channelNum);
                    si.defstrval = netOpt.PPPOEIP;
                    si.ruPath = "Подключение.IP-адрес для PPPoE";
                    si.enPath = "Connection.PPPoE IP address";
                    si.maxlen = 25;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "PPPOELogin", SettingsItemTypes.STRING, channelNum);
                    si.defstrval = netOpt.PPPOELogin;
                    si.ruPath = "Подключение.Логин PPPoE";
                    si.enPath = "Connection.PPPoE login";
                    si.maxlen = 25;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "PPPOEPwd", SettingsItemTypes.STRING, channelNum);
                    si.defstrval = netOpt.PPPOEPwd;
                    si.ruPath = "Подключение.Пароль PPPoE";
                    si.enPath = "Connection.PPPoE password";
                    si.maxlen = 25;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "PPPOERetries", SettingsItemTypes.INT, channelNum);
                    // Convert.ToInt32 turns the retry count into the int that defval holds. A
                    // value too large for int would throw OverflowException, which the catch below
                    // wraps.
                    si.defval = Convert.ToInt32(netOpt.PPPOERetries);
                    si.ruPath = "Подключение.Попыток переподключения PPPoE";
                    si.enPath = "Connection.PPPoE retries";
                    // The retry count is limited to 0–32 in the UI, because no minval is set here.
                    si.maxval = 32;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "DDNSOn", SettingsItemTypes.BOOLEAN, channelNum);
                    si.Check = netOpt.DDNSOn;
                    si.ruPath = "Подключение.DDNS вкл/выкл";
                    si.enPath = "Connection.DDNS on/off";                   
                    template.Add(si);


                    si = new SettingsItemDescription(group, "DDNSProvider", SettingsItemTypes.STRING, channelNum);
                    // The DDNS strings (provider, domain, username and password) each allow up to
                    // 100 characters.
                    si.defstrval = netOpt.DDNSProvider;
                    si.ruPath = "Подключение.Адрес провайдера DDNS";
                    si.enPath = "Connection.DDNS provider address";
                    si.maxlen = 100;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "DDNSPort", SettingsItemTypes.INT, channelNum);
                    si.defval = netOpt.DDNSServerPort;
                    si.ruPath = "Подключение.Порт DDNS";
                    si.enPath = "Connection.DDNS port";
                    si.maxval = 0xffff;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "DomainName", SettingsItemTypes.STRING, channelNum);
                    si.defstrval = netOpt.DDNSDomainName;
                    si.ruPath = "Подключение.Домен DDNS";
                    si.enPath = "Connection.DDNS domain";
                    si.maxlen = 100;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "RegName", SettingsItemTypes.STRING, channelNum);
                    si.defstrval = netOpt.DDNSRegname;
                    si.ruPath = "Подключение.Имя пользователя DDNS";
                    si.enPath = "Connection.DDNS username";
                    si.maxlen = 100;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "RegPwd", SettingsItemTypes.STRING, channelNum);
                    si.defstrval = netOpt.DDNSPass;
                    si.ruPath = "Подключение.Пароль для DDNS";
                    si.enPath = "Connection.DDNS password";
                    si.maxlen = 100;
                    template.Add(si);

                    // The DDNS data and web ports are separate from the plain DataPort and WebPort
                    // items and have the same 0–65535 limit.
                    si = new SettingsItemDescription(group, "DDNSDataPort", SettingsItemTypes.INT, channelNum);
                    si.defval = netOpt.DDNSDataPort;
                    si.ruPath = "Подключение.Порт данных для DDNS";
                    si.enPath = "Connection.DDNS data port";
                    si.maxval = 0xffff;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "DDNSWebPort", SettingsItemTypes.INT, channelNum);
                    si.defval = netOpt.DDNSWebPort;
                    si.ruPath = "Подключение.Порт веб для DDNS";
                    si.enPath = "Connection.DDNS web port";
                    si.maxval = 0xffff;
                    template.Add(si);
                }


#endregion Network

#region Wifi

                // A null Wi-Fi configuration skips the whole Wifi group. Devices without wireless
                // settings therefore show no Wi-Fi items.
                wifiOpt = GetWifiConfig();
                if (wifiOpt != null)
                {
                    // Item names in this group carry a WF_ prefix, so they do not clash with the
                    // wired items named DHCPOn, IP, DNS and DNS2 in the Connection group.
                    group = "Wifi.";

                    si = new SettingsItemDescription(group, "WifiOn", SettingsItemTypes.BOOLEAN, channelNum);
                    si.Check = wifiOpt.WifiOn;
                    si.ruPath = "Wifi.Wifi вкл/выкл";
                    si.enPath = "Wifi.Wifi on/off";
                    template.Add(si);

                    si = new SettingsItemDescription(group, "WF_DHCPOn", SettingsItemTypes.BOOLEAN, channelNum);
                    si.Check = wifiOpt.DHCPOn;
                    si.ruPath = "Wifi.Использовать DHCP";
                    si.enPath = "Wifi.Use DHCP";
                    template.Add(si);

                    si = new SettingsItemDescription(group, "WF_IP", SettingsItemTypes.STRING, channelNum);
                    si.defstrval = wifiOpt.IP;
                    si.ruPath = "Wifi.IP";
                    si.enPath = "Wifi.IP";
                    // Wi-Fi strings are limited to 32 characters, unlike the 25 used for the wired
                    // addresses.
                    si.maxlen = 32;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "WF_Subnet", SettingsItemTypes.STRING, channelNum);
                    si.defstrval = wifiOpt.Subnet;
                    si.ruPath = "Wifi.Подсеть";
                    si.enPath = "Wifi.Subnet";
                    si.maxlen = 32;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "WF_Gateway", SettingsItemTypes.STRING, channelNum);
                    si.defstrval = wifiOpt.Gateway;
                    si.ruPath = "Wifi.Шлюз";
                    si.enPath = "Wifi.Gateway";
                    si.maxlen = 32;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "WF_DNS", SettingsItemTypes.STRING, channelNum);
                    si.defstrval = wifiOpt.DNS;
                    si.ruPath = "Wifi.DNS";
                    si.enPath = "Wifi.DNS";
                    si.maxlen = 32;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "WF_DNS2", SettingsItemTypes.STRING, channelNum);
                    si.defstrval = wifiOpt.DNS2;
                    si.ruPath = "Wifi.Дополнительный DNS";
                    si.enPath = "Wifi.Secondary DNS";
                    si.maxlen = 32;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "WF_MAC", SettingsItemTypes.STRING, channelNum);
                    // The Wi-Fi MAC comes from wifiOpt itself, while the wired MAC item reads the
                    // base class's MacAddress.
                    si.defstrval = ToolsClass.MacAddressToString(wifiOpt.MAC);
                    si.ruPath = "Wifi.MAC адрес";
                    si.enPath = "Wifi.MAC address";
                    si.maxlen = 32;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "WF_SSID", SettingsItemTypes.STRING, channelNum);
                    si.defstrval = wifiOpt.SSID;
                    si.ruPath = "Wifi.SSID";
                    si.enPath = "Wifi.SSID";
                    si.maxlen = 32;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "WF_PWD", SettingsItemTypes.STRING, channelNum);
                    si.defstrval = wifiOpt.Pwd;
                    si.ruPath = "Wifi.Пароль";
                    si.enPath = "Wifi.Password";
                    si.maxlen = 32;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "WF_Channel", SettingsItemTypes.INT, channelNum);
                    // The Wi-Fi channel, bitrate and type are plain integers, each limited to
                    // 0–32.
                    si.defval = wifiOpt.Channel;
                    si.ruPath = "Wifi.Номер канала";
                    si.enPath = "Wifi.Channel number";
                    si.maxval = 32;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "WF_Bps", SettingsItemTypes.INT, channelNum);
                    si.defval = wifiOpt.Bps;
                    si.ruPath = "Wifi.Скорость";
                    si.enPath = "Wifi.Bitrate";
                    si.maxval = 32;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "WF_Type", SettingsItemTypes.INT, channelNum);
                    si.defval = wifiOpt.Type;
                    si.ruPath = "Wifi.Тип";
                    si.enPath = "Wifi.Type";
                    si.maxval = 32;
                    template.Add(si);

                }

#endregion Wifi

#region Video


                // The per-channel getters read the channel from _conString, so the loop points
                // _conString at each channel in turn. Slot i of videoOpt then holds channel i's
                // settings.
                for(uint i=0;i<videoOpt.Length;i++)
                {
                    _conString.channel=i;
                    // Each call reads the channel that _conString points at. A getter that returns
                    // null leaves its slot null.
                    videoOpt[i] = GetVideoConfig();
                }
                // Restores the caller's channel. Without this, the later single-channel getters
                // and any later use of this connection would target the last channel in the loop.
                _conString.channel=chId;
                
                // Only channel 0 decides whether the video group is produced. Every single-device
                // item below takes its values from that slot.
                if (videoOpt[0] != null)
                {
                    // The alternate-stream item names also begin with "AlternateStream.", so they
                    // stay distinct from the main-stream names VideoFormat, Resolution and Bitrate
                    // under "Video.".
                    group = "Video.AlternateStream.";
                    // The whole alternate-stream block is skipped for B9xx models. Only the
                    // main-stream items below are produced for them.
                    if (CamModel != B9xx)
                    {
                       
                        // NVRs get the *_ARRAY item types, filled per channel through multiSel,
                        // multiVal, multiCheck or multiStr. Single devices use selvalIndex,
                        // defval, Check or defstrval, taken from channel 0.
                        si = new SettingsItemDescription(group, "AlternateStream.VideoFormat", (DeviceType==Peldatro.Camera.B900DeviceType.NVR)?SettingsItemTypes.LIST_ARRAY:SettingsItemTypes.LIST, this.channelNum);
                        // The two value texts are H264 at index 0 and MJPEG at index 1. The
                        // encoding checks below translate the device's VideoFormat into one of
                        // these positions.
                        si.SetValues(new string[] { "H264", "MJPEG" });

                        if (DeviceType != Peldatro.Camera.B900DeviceType.NVR)
                        {
                            // The value list has only two entries, H264 at 0 and MJPEG at 1. If
                            // the encoding matches none of the three comparisons, the default
                            // selection stays.
                            if (((VideoOptions)videoOpt[0]).AltVideoStreamOpt.EncType == VideoSource.VideoFormat.H264HPpQs)
                                si.selvalIndex = 0;
                            if (((VideoOptions)videoOpt[0]).AltVideoStreamOpt.EncType == VideoSource.VideoFormat.JPEG)
                                si.selvalIndex = 1;
                            if (((VideoOptions)videoOpt[0]).AltVideoStreamOpt.EncType == VideoSource.VideoFormat.MPEG4MPMQs)
                                si.selvalIndex = 2;
                        }
                        else
                        {
                            // NVR branch: each channel's encoding fills its own multiSel slot. A
                            // null channel is skipped and its slot is left unchanged.
                            for (int i = 0; i < videoOpt.Length; i++)
                            {
                                if (videoOpt[i]!=null)
                                {
                                    if (((VideoOptions)videoOpt[i]).AltVideoStreamOpt.EncType == VideoSource.VideoFormat.H264HPpQs)
                                        si.multiSel[i] = 0;
                                    if (((VideoOptions)videoOpt[i]).AltVideoStreamOpt.EncType == VideoSource.VideoFormat.JPEG)
                                        si.multiSel[i] = 1;
                                    if (((VideoOptions)videoOpt[i]).AltVideoStreamOpt.EncType == VideoSource.VideoFormat.MPEG4MPMQs)
                                        si.multiSel[i] = 2;
                                }
                            }
                        }
                        // The Russian and English paths name the same item in the two UI
                        // languages. The first segment matches the group.
                        si.ruPath = "Видео.Альтернативный поток.Формат видео";
                        si.enPath = "Video.AlternateStream.Video format";
                        template.Add(si);


                        // An NVR gets LIST_ARRAY with one selection per channel. Other devices get
                        // a plain LIST with a single selection.
                        si = new SettingsItemDescription(group, "AlternateStream.Resolution", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.LIST_ARRAY : SettingsItemTypes.LIST, this.channelNum);
                        
                        // The resolution list depends on the model. If no branch matches, values
                        // stays null and the item is left out of the template.
                        if (CamModel == B10xx || DeviceType == Peldatro.Camera.B900DeviceType.NVR || CamModel == B107X)
                        {
                            // B10xx, B107X and every NVR share this four-entry list. New models
                            // get a different list below.
                            si.SetValues(new string[] { "704x576", "704x288", "352x288", "176x144" });
                        }
                        else if (IsNewModel)
                        {
                            // Among new models, only B2_920 gets three alternate resolutions.
                            // Every other new model gets the single entry "640x352".
                            if (CamModel != B2_920)
                            {
                                si.SetValues(new string[] { "640x352" });
                            }
                            else
                            {
                                si.SetValues(new string[] { "800x600", "400x288", "192x144" });
                            }
                        }
                        
                        // Selection compares the list text with ResolutionRepresentation, for
                        // example "704x288". A device value that is not in the list leaves the
                        // default index.
                        if (si.values != null)
                        {
                            // The outer loop walks the value list and checks each entry against
                            // the device's current resolution text.
                            for (int i = 0; i < si.values.Length; i++)
                            {
                                if (DeviceType != Peldatro.Camera.B900DeviceType.NVR)
                                {
                                    // For single devices the first matching entry wins and the
                                    // loop stops. For example, an alternate stream at "352x288"
                                    // gives index 2 in the four-entry list.
                                    if (si.values[i] == ((VideoOptions)videoOpt[0]).AltVideoStreamOpt.ResolutionRepresentation)
                                    {
                                        si.selvalIndex = i;
                                        break;
                                    }
                                }
                                else
                                {
                                    // For NVRs there is no break. For each list entry the inner
                                    // loop marks every channel whose resolution matches, so each
                                    // slot ends with the index of its own resolution.
                                    for (int j = 0; j < videoOpt.Length; j++)
                                    {
                                        if (si.values[i] ==
                                             ((VideoOptions)videoOpt[j]).AltVideoStreamOpt.ResolutionRepresentation)
                                            si.multiSel[j] = i;
                                    }
                                }
                            }
                        }
                        si.ruPath = "Видео.Альтернативный поток.Разрешение";
                        si.enPath = "Video.AlternateStream.Resolution";
                        // An item without values is not added, so models outside the branches
                        // above get no alternate resolution setting.
                        if (si.values != null)
                            template.Add(si);


                        // The item type follows the same NVR rule as the lists: INT_ARRAY with
                        // per-channel multiVal for NVRs, plain INT otherwise.
                        si = new SettingsItemDescription(group, "AlternateStream.Bitrate", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.INT_ARRAY : SettingsItemTypes.INT, this.channelNum);
                        // For single devices, the value comes from channel 0 only. The NVR branch
                        // overwrites per-channel slots in multiVal.
                        si.defval = Convert.ToInt32(((VideoOptions)videoOpt[0]).AltVideoStreamOpt.Bitrate);
                        if (DeviceType == Peldatro.Camera.B900DeviceType.NVR)
                        {
                            for (int i = 0; i < videoOpt.Length; i++)
                            {
                                // Each NVR channel's alternate bitrate goes into its own slot. The
                                // defval from channel 0 set above is kept as well.
                                si.multiVal[i]= Convert.ToInt32(((VideoOptions)videoOpt[i]).AltVideoStreamOpt.Bitrate);
                            }
                        }
                        // The bitrate is limited to 32–4096 for both NVRs and single devices.
                        si.minval = 32;
                        si.maxval = 4096;
                        si.ruPath = "Видео.Альтернативный поток.Битрейт";
                        si.enPath = "Video.AlternateStream.Bitrate";
                        template.Add(si);


                        si = new SettingsItemDescription(group, "AlternateStream.FrameRate", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.INT_ARRAY : SettingsItemTypes.INT, this.channelNum);
                        // The frame rate follows the same pattern: defval from channel 0, then
                        // per-channel multiVal for NVRs.
                        si.defval = Convert.ToInt32(((VideoOptions)videoOpt[0]).AltVideoStreamOpt.FrameRate);
                        if (DeviceType == Peldatro.Camera.B900DeviceType.NVR)
                        {
                            for (int i = 0; i < videoOpt.Length; i++)
                            {
                                si.multiVal[i] = Convert.ToInt32(((VideoOptions)videoOpt[i]).AltVideoStreamOpt.FrameRate);
                            }
                        }
                        // The frame rate range is 1–30, the same as for the main stream.
                        si.minval = 1;
                        si.maxval = 30;
                        si.ruPath = "Видео.Альтернативный поток.Частота кадров";
                        si.enPath = "Video.AlternateStream.Frame rate";
                        template.Add(si);


                        si = new SettingsItemDescription(group, "AlternateStream.KeyFrame", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.INT_ARRAY : SettingsItemTypes.INT, this.channelNum);
                        // KeyInterval is the distance between key frames, converted to int the
                        // same way as the bitrate.
                        si.defval = Convert.ToInt32(((VideoOptions)videoOpt[0]).AltVideoStreamOpt.KeyInterval);
                        if (DeviceType == Peldatro.Camera.B900DeviceType.NVR)
                        {
                            for (int i = 0; i < videoOpt.Length; i++)
                            {
                                si.multiVal[i] = Convert.ToInt32(((VideoOptions)videoOpt[i]).AltVideoStreamOpt.KeyInterval);
                            }
                        }
                        si.minval = 1;
                        si.maxval = 100;
                        si.ruPath = "Видео.Альтернативный поток.Интервал между опорными кадрами";
                        si.enPath = "Video.AlternateStream.Primary frame interval";
                        template.Add(si);


                        si = new SettingsItemDescription(group, "AlternateStream.Quality", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.INT_ARRAY : SettingsItemTypes.INT, this.channelNum);
                        // Quality is assigned to defval without Convert.ToInt32, while the NVR
                        // loop below converts each channel's value.
                        si.defval = ((VideoOptions)videoOpt[0]).AltVideoStreamOpt.Quality;
                        if (DeviceType == Peldatro.Camera.B900DeviceType.NVR)
                        {
                            for (int i = 0; i < videoOpt.Length; i++)
                            {
                                si.multiVal[i] = Convert.ToInt32(((VideoOptions)videoOpt[i]).AltVideoStreamOpt.Quality);
                            }
                        }
                        // The alternate stream's quality is always limited to 1–6. The main
                        // stream's range depends on the device.
                        si.minval = 1;
                        si.maxval = 6;
                        si.ruPath = "Видео.Альтернативный поток.Уровень качества";
                        si.enPath = "Video.AlternateStream.Quality";
                        template.Add(si);


                        si_EncoderMode = new SettingsItemDescription(group, "AlternateStream.EncoderMode", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.LIST_ARRAY : SettingsItemTypes.LIST, this.channelNum);

                        // The value texts and the localized names are parallel arrays, so index 0
                        // is Quality in both and index 1 is Speed.
                        si_EncoderMode.SetValues(new string[] { "Quality", "Speed" });
                        si_EncoderMode.SetLocalizedValueNames(new string[] { "Quality", "Speed" });
                        si_EncoderMode.ruPath = "Видео.Альтернативный поток.Режим энкодера";
                        si_EncoderMode.enPath = "Video.AlternateStream.Encoder Mode";


                        // CBR sits at index 0 and VBR at index 1. The BitflowType decoding below
                        // writes these positions.
                        si_RateControl = new SettingsItemDescription(group, "AlternateStream.RateControl", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.LIST_ARRAY : SettingsItemTypes.LIST, this.channelNum);
                        si_RateControl.SetValues(new string[] { "CBR", "VBR" });
                        si_RateControl.ruPath = "Видео.Альтернативный поток.Управление потоком";
                        si_RateControl.enPath = "Video.AlternateStream.Rate control";
                        if (DeviceType != Peldatro.Camera.B900DeviceType.NVR)
                        {

                            // BitflowType packs two choices. The high nibble selects the encoder
                            // mode (0x0_ is Quality, 0x1_ is Speed) and the low bit selects rate
                            // control. For the 0x00 and 0x01 cases, the low bit's meaning is
                            // reversed when IsNewModel is set. For example, 0x01 gives VBR (index
                            // 1) on older models and CBR (index 0) on new ones. Any other value
                            // leaves both lists at their defaults.
                            switch (((VideoOptions)videoOpt[0]).AltVideoStreamOpt.BitflowType)
                            {
                                // Worked example: a BitflowType of 0x00 gives Quality (index 0),
                                // plus CBR on older models or VBR on new ones.
                                case 0x00:
                                    si_EncoderMode.selvalIndex = 0;
                                    if (!IsNewModel)
                                        si_RateControl.selvalIndex = 0;
                                    else
                                        si_RateControl.selvalIndex = 1;
                                    break;
                                case 0x01:
                                    si_EncoderMode.selvalIndex = 0;
                                    if (!IsNewModel)
                                        si_RateControl.selvalIndex = 1;
                                    else
                                        si_RateControl.selvalIndex = 0;
                                    break;
                                // For 0x10 and 0x11 the rate-control choice does not depend on
                                // IsNewModel. For example, 0x11 gives Speed together with VBR.
                                case 0x10:
                                    si_EncoderMode.selvalIndex = 1;
                                    si_RateControl.selvalIndex = 0;
                                    break;
                                case 0x11:
                                    si_EncoderMode.selvalIndex = 1;
                                    si_RateControl.selvalIndex = 1;
                                    break;
                            }
                        }
                        else
                        {
                            // NVR branch: each channel's own BitflowType is decoded the same way
                            // into its multiSel slots of both items.
                            for (int i = 0; i < videoOpt.Length; i++)
                            {
                                switch (((VideoOptions)videoOpt[i]).AltVideoStreamOpt.BitflowType)
                                {
                                    case 0x00:
                                        si_EncoderMode.multiSel[i] = 0;
                                        if (!IsNewModel)
                                            si_RateControl.multiSel[i] = 0;
                                        else
                                            si_RateControl.multiSel[i] = 1;
                                        break;
                                    case 0x01:
                                        si_EncoderMode.multiSel[i] = 0;
                                        if (!IsNewModel)
                                            si_RateControl.multiSel[i] = 1;
                                        else
                                            si_RateControl.multiSel[i] = 0;
                                        break;
                                    case 0x10:
                                        si_EncoderMode.multiSel[i] = 1;
                                        si_RateControl.multiSel[i] = 0;
                                        break;
                                    case 0x11:
                                        si_EncoderMode.multiSel[i] = 1;
                                        si_RateControl.multiSel[i] = 1;
                                        break;
                                }
                            }
                        }
                        // Rate control is always added. The encoder mode item is added only for
                        // CAMERA and NVR device types, so other types never see it.
                        template.Add(si_RateControl);
                        if (DeviceType == Peldatro.Camera.B900DeviceType.CAMERA||DeviceType==Peldatro.Camera.B900DeviceType.NVR)
                            template.Add(si_EncoderMode);

                    }

                    // The main-stream items follow for every device that got past the channel-0
                    // check, including B9xx, which skipped the alternate-stream block above.
                    group = "Video.";
                    si = new SettingsItemDescription(group, "VideoFormat", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.LIST_ARRAY : SettingsItemTypes.LIST, this.channelNum);
                    // The main-stream format list has the same two entries and the same index
                    // mapping as the alternate stream.
                    si.SetValues(new string[] { "H264", "MJPEG" });

                    if (DeviceType != Peldatro.Camera.B900DeviceType.NVR)
                    {
                        // The main-stream values are read through the IAMVideoOptions interface,
                        // so no cast to VideoOptions is needed here.
                        if (((VideoOptions)videoOpt[0]).EncType == VideoSource.VideoFormat.H264HPpQs)
                            si.selvalIndex = 0;
                        if (((VideoOptions)videoOpt[0]).EncType == VideoSource.VideoFormat.JPEG)
                            si.selvalIndex = 1;
                        if (((VideoOptions)videoOpt[0]).EncType == VideoSource.VideoFormat.MPEG4MPMQs)
                            si.selvalIndex = 2;
                    }
                    else
                    {
                        // NVR branch: as with the alternate stream, a null channel is skipped, and
                        // each other channel writes its own multiSel slot.
                        for (int i = 0; i < videoOpt.Length; i++)
                        {
                            if (videoOpt[i] != null)
                            {
                                if (((VideoOptions)videoOpt[i]).EncType == VideoSource.VideoFormat.H264HPpQs)
                                    si.multiSel[i] = 0;
                                if (((VideoOptions)videoOpt[i]).EncType == VideoSource.VideoFormat.JPEG)
                                    si.multiSel[i] = 1;
                                if (((VideoOptions)videoOpt[i]).EncType == VideoSource.VideoFormat.MPEG4MPMQs)
                                    si.multiSel[i] = 2;
                            }
                        }
                    }
                    si.ruPath = "Видео.Формат видео";
                    si.enPath = "Video.Video format";
                    template.Add(si);

                    si = new SettingsItemDescription(group, "Resolution", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.LIST_ARRAY : SettingsItemTypes.LIST, this.channelNum);
                    // The main-stream resolution lists follow the same rule: no matching model
                    // branch means a null values array and no item.
                    if (CamModel == B9xx || CamModel == B10xx || DeviceType == Peldatro.Camera.B900DeviceType.NVR || CamModel == B107X)
                    {
                        // Unlike the alternate stream, B9xx is part of this four-entry list, so
                        // B9xx devices still get a main-stream resolution item.
                        si.SetValues(new string[] { "704x576", "704x288", "352x288", "176x144" });
                    }
                    else if (IsNewModel)
                    {
                        // New models other than B2_920 get only "1280x720". B2_920 gets one of the
                        // three-entry lists below.
                        if (CamModel != B2_920)
                        {
                            si.SetValues(new string[] { "1280x720" });
                        }
                        else
                        {
                            if (CamModel == B2_980F)
                                si.SetValues(new string[] { "1920x1080", "1280x960", "1280x720" });
                            else
                                si.SetValues(new string[] { "1600x1200", "1280x960", "1280x720" });
                        }
                    }
                    // For single devices, the index matches channel 0's ResolutionRepresentation.
                    // For NVRs, each channel's multiSel slot gets the index of its own resolution
                    // text.
                    if (si.values != null)
                    {
                        // There is no break here, so if several entries were equal, the last
                        // matching one would set selvalIndex.
                        for (int i = 0; i < si.values.Length; i++)
                        {
                            // selvalIndex is set from channel 0 for NVRs as well. The NVR loop
                            // just below then fills multiSel for every channel.
                            if (si.values[i] == videoOpt[0].ResolutionRepresentation)
                                si.selvalIndex = i;

                            if (DeviceType == Peldatro.Camera.B900DeviceType.NVR)
                            {
                                for (int j = 0; j < videoOpt.Length; j++)
                                {
                                    // Example: an NVR channel 3 reporting "352x288" gets
                                    // multiSel[3] = 2.
                                    if (si.values[i] == videoOpt[j].ResolutionRepresentation)
                                        si.multiSel[j] = i;
                                }
                            }
                        }
                    }


                    si.ruPath = "Видео.Разрешение";
                    si.enPath = "Video.Resolution";
                    if (si.values != null)
                        template.Add(si);


                    // The main-stream key-frame interval uses the same 1–100 range as the
                    // alternate stream.
                    si = new SettingsItemDescription(group, "KeyFrame", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.INT_ARRAY : SettingsItemTypes.INT, this.channelNum);
                    si.defval = Convert.ToInt32(videoOpt[0].KeyInterval);
                    if (DeviceType == Peldatro.Camera.B900DeviceType.NVR)
                    {
                        for (int i = 0; i < videoOpt.Length; i++)
                        {
                            si.multiVal[i] = Convert.ToInt32(videoOpt[i].KeyInterval);
                        }
                    }
                    si.minval = 1;
                    si.maxval = 100;
                    si.ruPath = "Видео.Интервал между опорными кадрами";
                    si.enPath = "Video.Primary frame interval";
                    template.Add(si);


                    si = new SettingsItemDescription(group, "Bitrate", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.INT_ARRAY : SettingsItemTypes.INT, this.channelNum);
                    // The main-stream bitrate keeps the 32–4096 range of the alternate stream.
                    si.defval = Convert.ToInt32(videoOpt[0].Bitrate);
                    if (DeviceType == Peldatro.Camera.B900DeviceType.NVR)
                    {
                        for (int i = 0; i < videoOpt.Length; i++)
                        {
                            si.multiVal[i] = Convert.ToInt32(videoOpt[i].Bitrate);
                        }
                    }
                    si.minval = 32;
                    si.maxval = 4096;
                    si.ruPath = "Видео.Битрейт";
                    si.enPath = "Video.Bitrate";
                    template.Add(si);


                    si = new SettingsItemDescription(group, "FrameRate", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.INT_ARRAY : SettingsItemTypes.INT, this.channelNum);
                    // The main-stream frame rate: channel 0 fills defval, and NVR channels fill
                    // multiVal.
                    si.defval = Convert.ToInt32(videoOpt[0].FrameRate);

                    if (DeviceType == Peldatro.Camera.B900DeviceType.NVR)
                    {
                        for (int i = 0; i < videoOpt.Length; i++)
                        {
                            si.multiVal[i] = Convert.ToInt32(videoOpt[i].FrameRate);
                        }
                    }
                    si.minval = 1;
                    si.maxval = 30;
                    si.ruPath = "Видео.Частота кадров";
                    si.enPath = "Video.Frame rate";
                    template.Add(si);


                    si = new SettingsItemDescription(group, "Quality", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.INT_ARRAY : SettingsItemTypes.INT, this.channelNum);
                    // Quality comes from channel 0 without conversion. The range set below depends
                    // on the model and the device type.
                    si.defval = videoOpt[0].Quality;
                    if (DeviceType == Peldatro.Camera.B900DeviceType.NVR)
                    {
                        for (int i = 0; i < videoOpt.Length; i++)
                        {
                            si.multiVal[i] = Convert.ToInt32(videoOpt[i].Quality);
                        }
                    }

                        // The quality range depends on the device: 1–30 for B9xx, 1–25 for NVRs,
                        // and 1–6 otherwise.
                        if (CamModel == B9xx)
                    {
                        si.minval = 1;
                        si.maxval = 30;
                    }
                    else if (DeviceType == Peldatro.Camera.B900DeviceType.NVR)
                    {
                        si.minval = 1;
                        si.maxval = 25;
                    }
                    else
                    {
                        si.minval = 1;
                        si.maxval = 6;
                    }
                    si.ruPath = "Видео.Уровень качества";
                    si.enPath = "Video.Quality level";
                    template.Add(si);

                    // A new pair of items for the main stream. The alternate-stream pair is
                    // already in the list by now.
                    si_EncoderMode = new SettingsItemDescription(group, "EncoderMode", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.LIST_ARRAY : SettingsItemTypes.LIST, this.channelNum);
                    si_EncoderMode.SetValues(new string[] { "Quality", "Speed" });
                    si_EncoderMode.SetLocalizedValueNames(new string[] { "Quality", "Speed" });
                    si_EncoderMode.ruPath = "Видео.Режим энкодера";
                    si_EncoderMode.enPath = "Video.Encoder mode";


                    si_RateControl = new SettingsItemDescription(group, "RateControl", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.LIST_ARRAY : SettingsItemTypes.LIST, this.channelNum);
                    si_RateControl.SetValues(new string[] { "CBR", "VBR" });
                    si_RateControl.ruPath = "Видео.Управление потоком";
                    si_RateControl.enPath = "Video.Rate control";
                    // Single devices decode channel 0's BitflowType. NVRs decode each channel in
                    // the loop further down.
                    if (DeviceType != Peldatro.Camera.B900DeviceType.NVR)
                    {

                            // Uses the same BitflowType decoding as the alternate stream: the high
                            // nibble is the encoder mode, and the low bit is rate control,
                            // reversed on new models for 0x00 and 0x01.
                            switch (videoOpt[0].BitflowType)
                            {
                                // Worked example for a new model: 0x00 selects Quality and VBR,
                                // while 0x01 selects Quality and CBR.
                                case 0x00:
                                    si_EncoderMode.selvalIndex = 0;
                                    if (!IsNewModel)
                                        si_RateControl.selvalIndex = 0;
                                    else
                                        si_RateControl.selvalIndex = 1;
                                    break;
                                case 0x01:
                                    si_EncoderMode.selvalIndex = 0;
                                    if (!IsNewModel)
                                        si_RateControl.selvalIndex = 1;
                                    else
                                        si_RateControl.selvalIndex = 0;
                                    break;
                                case 0x10:
                                    si_EncoderMode.selvalIndex = 1;
                                    si_RateControl.selvalIndex = 0;
                                    break;
                                case 0x11:
                                    si_EncoderMode.selvalIndex = 1;
                                    si_RateControl.selvalIndex = 1;
                                    break;
                            }
                    }
                    else
                    {
                        for (int i = 0; i < videoOpt.Length; i++)
                        {
                            // This is the per-channel NVR variant. Each channel's BitflowType
                            // fills its own multiSel slot.
                            switch (videoOpt[i].BitflowType)
                            {
                                case 0x00:
                                    si_EncoderMode.multiSel[i] = 0;
                                    if (!IsNewModel)
                                        si_RateControl.multiSel[i] = 0;
                                    else
                                        si_RateControl.multiSel[i] = 1;
                                    break;
                                case 0x01:
                                    si_EncoderMode.multiSel[i] = 0;
                                    if (!IsNewModel)
                                        si_RateControl.multiSel[i] = 1;
                                    else
                                        si_RateControl.multiSel[i] = 0;
                                    break;
                                case 0x10:
                                    si_EncoderMode.multiSel[i] = 1;
                                    si_RateControl.multiSel[i] = 0;
                                    break;
                                case 0x11:
                                    si_EncoderMode.multiSel[i] = 1;
                                    si_RateControl.multiSel[i] = 1;
                                    break;
                            }
                        }
                    }
                    // As in the alternate stream, rate control is added for every device type, and
                    // encoder mode only for CAMERA and NVR.
                    template.Add(si_RateControl);
                    if (DeviceType == Peldatro.Camera.B900DeviceType.CAMERA||DeviceType==Peldatro.Camera.B900DeviceType.NVR)
                        template.Add(si_EncoderMode);
                }
                #endregion Video

#region Image

                // Uses the same point-and-restore pattern on _conString.channel as the video loop,
                // so imageOpt[i] belongs to channel i.
                for(uint i=0;i<imageOpt.Length;i++)
                {
                    _conString.channel = i;
                    // The image options for each channel are stored in the slot that matches that
                    // channel's number.
                    imageOpt[i] = GetImageOptions();
                }
                _conString.channel = chId;
                
                // This cast to object makes the null test a reference comparison, so any ==
                // operator defined by the options type is not used here.
                if ((object)imageOpt[0] != null)
                {
                    // Brightness, contrast, hue and saturation exist for every device whose
                    // channel 0 image options were read. The model-specific items follow after
                    // them.
                    group = "Image.";
                    // Single devices pass through Scaling from the 0–255 device range to the 0–100
                    // UI range. The NVR branch copies the raw per-channel values unscaled,
                    // although maxval is 100 in both cases.
                    if (DeviceType != Peldatro.Camera.B900DeviceType.NVR)
                    {
                        // The device value and the two range ends, 255 and 100, are passed to
                        // Scaling. Its result becomes defval, and maxval 100 keeps the UI value in
                        // that range.
                        si = new SettingsItemDescription(group, "Brightness", SettingsItemTypes.INT, this.channelNum);
                        si.defval = Scaling(imageOpt[0].Brightness, 255.0f,
                                          100.0f);
                        si.ruPath = "Изображение.Яркость";
                        si.enPath = "Image.Brightness";
                        si.maxval = 100;
                        template.Add(si);


                        si = new SettingsItemDescription(group, "Contrast", SettingsItemTypes.INT, this.channelNum);
                        si.defval = Scaling(imageOpt[0].Contrast, 255.0f, 100.0f);
                        si.ruPath = "Изображение.Контраст";
                        si.enPath = "Image.Contrast";
                        si.maxval = 100;
                        template.Add(si);


                        si = new SettingsItemDescription(group, "Hue", SettingsItemTypes.INT, this.channelNum);
                        si.defval = Scaling(imageOpt[0].Hue, 255.0f,
                                          100.0f);
                        si.ruPath = "Изображение.Тон";
                        si.enPath = "Image.Hue";
                        si.maxval = 100;
                        template.Add(si);


                        si = new SettingsItemDescription(group, "Saturation", SettingsItemTypes.INT, this.channelNum);
                        si.defval = Scaling(imageOpt[0].Saturation, 255.0f,
                                          100.0f);
                        si.ruPath = "Изображение.Насыщенность";
                        si.enPath = "Image.Saturation";
                        si.maxval = 100;
                        template.Add(si);
                    }
                    else
                    {
                        si = new SettingsItemDescription(group, "Brightness", SettingsItemTypes.INT_ARRAY, this.channelNum);
                        // Each channel's raw brightness goes into its own multiVal slot.
                        for (int i = 0; i < imageOpt.Length; i++)
                        {
                           si.multiVal[i]=imageOpt[i].Brightness;
                        }
                        si.ruPath = "Изображение.Яркость";
                        si.enPath = "Image.Brightness";
                        si.maxval = 100;
                        template.Add(si);


                        si = new SettingsItemDescription(group, "Contrast", SettingsItemTypes.INT_ARRAY, this.channelNum);
                        for (int i = 0; i < imageOpt.Length; i++)
                        {
                            si.multiVal[i] = imageOpt[i].Contrast;
                        }
                        si.ruPath = "Изображение.Контраст";
                        si.enPath = "Image.Contrast";
                        si.maxval = 100;
                        template.Add(si);


                        si = new SettingsItemDescription(group, "Hue", SettingsItemTypes.INT_ARRAY, this.channelNum);
                        for (int i = 0; i < imageOpt.Length; i++)
                        {
                            si.multiVal[i] = imageOpt[i].Hue;
                        }
                        si.ruPath = "Изображение.Тон";
                        si.enPath = "Image.Hue";
                        si.maxval = 100;
                        template.Add(si);


                        si = new SettingsItemDescription(group, "Saturation", SettingsItemTypes.INT_ARRAY, this.channelNum);
                        for (int i = 0; i < imageOpt.Length; i++)
                        {
                            si.multiVal[i] = imageOpt[i].Saturation;
                        }
                        si.ruPath = "Изображение.Насыщенность";
                        si.enPath = "Image.Saturation";
                        si.maxval = 100;
                        template.Add(si);
                    }
                    // These items cast imageOpt[0] to b900ImageOptions and are produced only for
                    // B2_970, B2_970F and B2_920.
                    if (CamModel == B2_970 || CamModel == B2_970F || CamModel == B2_920)
                    {
                        // The explicit cast throws InvalidCastException if imageOpt[0] is another
                        // IAMImageOptions type. The catch at the end would then wrap that
                        // exception.
                        si = new SettingsItemDescription(group, "Acutance", SettingsItemTypes.INT, this.channelNum);
                        si.defval = Scaling(((b900ImageOptions)imageOpt[0]).Acutance,
                                255.0f, 100.0f);
                        si.ruPath = "Изображение.Резкость";
                        si.enPath = "Image.Acutance";
                        si.maxval = 100;
                        template.Add(si);


                        si = new SettingsItemDescription(group, "Gamma", SettingsItemTypes.INT, this.channelNum);
                        // Gamma, blue and red go through the same 255-to-100 Scaling as the basic
                        // image values.
                        si.defval = Scaling(((b900ImageOptions)imageOpt[0]).Gamma, 255.0f, 100.0f);
                        si.ruPath = "Изображение.Гамма-коррекция";
                        si.enPath = "Image.Gamma correction";
                        si.maxval = 100;
                        template.Add(si);


                        si = new SettingsItemDescription(group, "Blue", SettingsItemTypes.INT, this.channelNum);
                        si.defval = Scaling(((b900ImageOptions)imageOpt[0]).Blue, 255.0f,
                                          100.0f);
                        si.ruPath = "Изображение.Уровень синего";
                        si.enPath = "Image.Blue level";
                        si.maxval = 100;
                        template.Add(si);


                        si = new SettingsItemDescription(group, "Red", SettingsItemTypes.INT, this.channelNum);
                        si.defval = Scaling(((b900ImageOptions)imageOpt[0]).Red, 255.0f,
                                          100.0f);
                        si.ruPath = "Изображение.Уровень красного";
                        si.enPath = "Image.Red level";
                        si.maxval = 100;
                        template.Add(si);


                        // Flip and mirror are device booleans copied directly into Check.
                        si = new SettingsItemDescription(group, "Flip", SettingsItemTypes.BOOLEAN, channelNum);
                        si.Check = ((b900ImageOptions)imageOpt[0]).Flip;
                        si.ruPath = "Изображение.Переворот";
                        si.enPath = "Image.Flip";
                        template.Add(si);


                        si = new SettingsItemDescription(group, "Mirror", SettingsItemTypes.BOOLEAN, channelNum);
                        si.Check = ((b900ImageOptions)imageOpt[0]).Mirror;
                        si.ruPath = "Изображение.Зеркальное отображение";
                        si.enPath = "Image.Mirrored image";
                        template.Add(si);


                        // This list puts 60Hz first, while the B130 lens list further down puts
                        // 50Hz first. The same index therefore means different frequencies in the
                        // two items.
                        si = new SettingsItemDescription(group, "PowerFrequencyCompensation", SettingsItemTypes.LIST,
                                                           this.channelNum);
                        si.SetValues(new string[] { "60Hz", "50Hz" });
                        si.SetLocalizedValueNames(new string[] { "Freq60", "Freq50" });
                        // PowerFreq is used directly as a list index: 0 shows "60Hz" and 1 shows
                        // "50Hz".
                        si.selvalIndex = ((b900ImageOptions)imageOpt[0]).PowerFreq;
                        si.ruPath = "Изображение.Компенсация частоты сети питания";
                        si.enPath = "Image.Power frequency compensation";
                        template.Add(si);
                    }
                }
                #endregion Image

#region Lens

                // NVRs never request lens settings, so lensOpt stays null for them and the whole
                // lens section is skipped.
                if (DeviceType!=B900DeviceType.NVR)
                {
                    // Only non-NVR devices call the lens getter. If it returns null, the lens
                    // section produces nothing.
                    lensOpt = GetLensControlConfig();
                }
                if (lensOpt != null)
                {
                    // PROCAM devices skip the four basic lens items, but they can still get the
                    // model-specific items below.
                    if (DeviceType != B900DeviceType.PROCAM)
                    {
                        // Lens items use the parameterless constructor and set name, group and
                        // type one by one. No channel count is passed to them.
                        si = new SettingsItemDescription();
                        si.Check = lensOpt.AGC;
                        si.name = "AGC";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Автоматическое управление усилением";
                        si.enPath = "Lens.Auto gain control";
                        si.type = SettingsItemTypes.BOOLEAN;
                        template.Add(si);
                        
                        si = new SettingsItemDescription();
                        si.Check = lensOpt.AWB;
                        si.name = "AWB";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Автоматический баланс белого";
                        si.enPath = "Lens.Auto white balance";
                        si.type = SettingsItemTypes.BOOLEAN;
                        template.Add(si);
                        
                        si = new SettingsItemDescription();
                        si.Check = lensOpt.BLC;
                        si.name = "BLC";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Компенсация встречной засветки";
                        si.enPath = "Lens.Backlight compensation";
                        si.type = SettingsItemTypes.BOOLEAN;
                        template.Add(si);
                        
                        si = new SettingsItemDescription();
                        // This item sets both Check and a list selection from the same
                        // AutoIrisConfig flag, so the two always agree.
                        si.Check = lensOpt.AutoIrisConfig;
                        si.name = "AutoIris";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Автоматическая диафрагма";
                        si.enPath = "Lens.Auto iris";
                        si.SetValues(new string[] { "AI", "EE" });
                        // AutoIrisConfig true selects "AI" (index 0), and false selects "EE"
                        // (index 1).
                        if(lensOpt.AutoIrisConfig)
                        {
                            si.selvalIndex = 0;
                        }
                        else
                        {
                            si.selvalIndex = 1;
                        }
                        // The type is set last. For a LIST item, SetValues has already supplied
                        // the two choices.
                        si.type = SettingsItemTypes.LIST;
                        template.Add(si);
                    }
                    // Exposure and shutter items exist only for B2_970 and B2_970F. The B130
                    // branch reads its values from a separate device structure instead.
                    if ((CamModel == B2_970) || (CamModel == B2_970F))
                    {
                        // Manual exposure and the three shutter flags are device booleans copied
                        // as they are.
                        si = new SettingsItemDescription();
                        si.Check = lensOpt.ME;
                        si.name = "ManualExposition";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Ручная выдержка";
                        si.enPath = "Lens.Manual exposition";
                        si.type = SettingsItemTypes.BOOLEAN;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        si.Check = lensOpt.SlowShutter;
                        si.name = "SlowShutter";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Плавный затвор";
                        si.enPath = "Lens.Slow shutter";
                        si.type = SettingsItemTypes.BOOLEAN;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        si.Check = lensOpt.AutoShutter;
                        si.name = "AutoShutter";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Автоматический затвор";
                        si.enPath = "Lens.Auto shutter";
                        si.type = SettingsItemTypes.BOOLEAN;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        si.Check = lensOpt.ColorConvertion;
                        si.name = "ColorConvertion";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Преобразование цветов";
                        si.enPath = "Lens.Color convertion";
                        si.type = SettingsItemTypes.BOOLEAN;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        // The exposure and shutter speeds are bytes from the device, so they are
                        // limited to 0–255 (0xff) and not scaled.
                        si.defval = lensOpt.MESpeed;
                        si.name = "ManualExpoSpeed";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Скорость ручной выдержки";
                        si.enPath = "Lens.Manual exposition speed";
                        si.maxval = 0xff;
                        si.type = SettingsItemTypes.INT;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        si.defval = lensOpt.SlowShutterSpeed;
                        si.name = "SlowShutterSpeed";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Скорость плавного затвора";
                        si.enPath = "Lens.Slow shutter speed";
                        si.maxval = 0xff;
                        si.type = SettingsItemTypes.INT;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        si.defval = lensOpt.FixedShutterValue;
                        si.name = "FixedShutterValue";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Фиксированный затвор";
                        si.enPath = "Lens.Fixed shutter";
                        si.maxval = 0xff;
                        si.type = SettingsItemTypes.INT;
                        template.Add(si);

                    }
                    else if (CamModel == B130)
                    {
                        // For B130, the lens values come from this structure rather than from
                        // lensOpt, except for the AutoIrisConfig check flag.
                        hh_DOOM_CONFIG = this.GET_HH_DOOM_CONFIG();

                        // For B130 the AutoIris Check still comes from lensOpt, but the list
                        // selection comes from bIrisCtrl, so the two can disagree.
                        si = new SettingsItemDescription();
                        si.Check = lensOpt.AutoIrisConfig;
                        si.name = "AutoIris";
                        si.SetValues(new string[] { "AI", "EE" });

                        // The selection follows bIrisCtrl: a value of 1 selects AI, and any other
                        // value selects EE.
                        if (hh_DOOM_CONFIG.bIrisCtrl == 1)
                        {
                            si.selvalIndex = 0;
                        }
                        else
                        {
                            si.selvalIndex = 1;
                        }
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Автоматическая диафрагма";
                        si.enPath = "Lens.Auto iris";
                        si.type = SettingsItemTypes.LIST;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        // Each non-zero byte flag in the structure counts as on. For example, a
                        // bMirror of 2 still sets Check.
                        si.Check = (hh_DOOM_CONFIG.bMirror != 0);
                        si.name = "Mirror";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Зеркальное отображение";
                        si.enPath = "Lens.Mirrored image";
                        si.type = SettingsItemTypes.BOOLEAN;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        si.Check = (hh_DOOM_CONFIG.bBLC != 0);
                        si.name = "BLC";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Компенсация встречной засветки";
                        si.enPath = "Lens.Backlight compensation";
                        si.type = SettingsItemTypes.BOOLEAN;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        // The AWB check is set for every bAWB value except 1.
                        si.Check = (hh_DOOM_CONFIG.bAWB != 1);
                        si.name = "AWB";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Автоматический баланс белого";
                        si.enPath = "Lens.Auto white balance";
                        si.type = SettingsItemTypes.BOOLEAN;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        // The value texts differ from the localized names in one entry, "High
                        // Speed" against "HighSpeed". The positions are what link the two arrays.
                        si.SetValues(new string[] { "High Speed", "NormalSpeed" });
                        si.SetLocalizedValueNames(new string[] { "HighSpeed", "NormalSpeed" });
                        // bZoomSpeed is used directly as an index: 0 is "High Speed" and 1 is
                        // "NormalSpeed".
                        si.selvalIndex = hh_DOOM_CONFIG.bZoomSpeed;
                        si.name = "ZoomNormalSpeed";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Скорость приближения";
                        si.enPath = "Lens.Zoom speed";
                        si.type = SettingsItemTypes.LIST;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        // ZoomAutoControl is checked from bFocusManl being non-zero.
                        si.Check = (hh_DOOM_CONFIG.bFocusManl != 0);
                        si.name = "ZoomAutoControl";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Автоматическое приближение";
                        si.enPath = "Lens.Auto zoom";
                        si.type = SettingsItemTypes.BOOLEAN;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        si.Check = (hh_DOOM_CONFIG.bWDRMode != 0);
                        si.name = "WDR";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Расширенный динамический диапазон";
                        si.enPath = "Lens.Wide dynamic range";
                        si.type = SettingsItemTypes.BOOLEAN;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        // The B130 red and blue levels are raw 0–255 values, unlike the Image
                        // group's red and blue, which go through Scaling.
                        si.defval = hh_DOOM_CONFIG.nAWBRed;
                        si.name = "AWBRed";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Уровень красного";
                        si.enPath = "Lens.Red level";
                        si.maxval = 0xff;
                        si.type = SettingsItemTypes.INT;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        si.defval = hh_DOOM_CONFIG.nAWBBlue;
                        si.name = "AWBBlue";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Уровень синего";
                        si.enPath = "Lens.Blue level";
                        si.maxval = 0xff;
                        si.type = SettingsItemTypes.INT;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        // The backlight compensation level is likewise passed on unscaled within
                        // 0–255.
                        si.defval = hh_DOOM_CONFIG.nBLCValue;
                        si.name = "BLCValue";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Уровень компенсации встречной засветки";
                        si.enPath = "Lens.Backlight compensation level";
                        si.maxval = 0xff;
                        si.type = SettingsItemTypes.INT;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        si.SetValues(new string[] { "Mode1", "Mode2" });
                        si.SetLocalizedValueNames(new string[] { "Mode1", "Mode2" });
                        si.name = "ImageMode";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Режим изображения";
                        si.enPath = "Lens.Image mode";
                        si.type = SettingsItemTypes.LIST;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        si.SetValues(new string[] { "OUT=>IN", "IN<=OUT" });
                        // bIRCFMode is used directly as an index into the two-entry list.
                        si.selvalIndex = hh_DOOM_CONFIG.bIRCFMode;
                        si.name = "IRcfControl";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Управление ИК";
                        si.enPath = "Lens.IR control";
                        si.type = SettingsItemTypes.LIST;
                        template.Add(si);

                        si = new SettingsItemDescription();
                        si.SetValues(new string[] { "Normal", "850nm", "950nm" });
                        si.SetLocalizedValueNames(new string[] { "Normal", "IR850", "IR950" });
                        si.name = "IRLightMode";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Тип ИК";
                        si.enPath = "Lens.IR type";
                        si.type = SettingsItemTypes.LIST;
                        template.Add(si);


                        si = new SettingsItemDescription();
                        // The shutter list runs from 1/1 to 1/10000 of a second and holds 17
                        // entries, the count the loop below relies on.
                        si.SetValues(new string[] { "1/1", "1/2", "1/4", "1/8", "1/15", "1/30", "1/50",
                            "1/60", "1/100", "1/120", "1/180", "1/250", "1/500", "1/1000",
                            "1/2000", "1/4000", "1/10000" });
                        // The loop bound of 17 must equal the length of the list above. Each entry
                        // is matched on the text after '/', so "1/250" matches an nShutterPriValue
                        // of 250. If nothing matches, the default index is kept.
                        for (int i = 0; i < 17; i++)
                        {
                            string str = si.values[i];
                            // Only the denominator is compared, as text. An nShutterPriValue of 1
                            // matches "1/1" at index 0, and 10000 matches the last entry.
                            if (str.Split('/')[1] == hh_DOOM_CONFIG.nShutterPriValue.ToString())
                            {
                                si.selvalIndex = i;
                                break;
                            }
                        }
                        si.name = "ShutterPriorityValue";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Приоритет затвора";
                        si.enPath = "Lens.Shutter priority";
                        si.type = SettingsItemTypes.LIST;
                        template.Add(si);


                        si = new SettingsItemDescription();
                        si.SetValues(new string[] { "F1.6", "F2.2", "F3.6", "F4.4", "F6.4", "F8.8", "F12", "F17", "F24", "F34" });
                        // The loop bound of 10 must equal the list length. Each label is turned
                        // into a number and multiplied by 10. For example, "F2.2" becomes "2.2",
                        // then "2,2", which parses to 2.2 and gives 22, compared with
                        // nExposurePriValue. Parsing uses the current thread culture, so it relies
                        // on that culture treating ',' as the decimal separator.
                        for (int i = 0; i < 10; i++)
                        {
                            // Remove(0, 1) drops the leading "F". For example, "F12" becomes "12",
                            // which parses to 12 and gives 120 when multiplied by 10. An
                            // nExposurePriValue of 120 therefore selects index 6.
                            if ((Convert.ToDouble(si.values[i].Remove(0, 1).Replace('.', ',')) * 10) ==
                                Convert.ToDouble(hh_DOOM_CONFIG.nExposurePriValue))
                            {
                                si.selvalIndex = i;
                                break;
                            }
                        }
                        si.name = "ExposurePriorityValue";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Приоритет выдержки";
                        si.enPath = "Lens.Exposure Priority";
                        si.type = SettingsItemTypes.LIST;
                        template.Add(si);


                        si = new SettingsItemDescription();
                        // The gain list holds six steps, from 0 to 30 dB in steps of 6.
                        si.SetValues(new string[] { "0dB", "6dB", "12dB", "18dB", "24dB", "30dB" });
                        // The loop bound of 6 must equal the list length. The text before 'd' is
                        // the gain, so "12dB" compares 12 with nAGCPriValue.
                        for (int i = 0; i < 6; i++)
                        {
                            string str = si.values[i];
                            // Split('d') keeps the number before "dB". For example, "0dB" gives 0,
                            // so an nAGCPriValue of 0 selects index 0.
                            if ((Convert.ToInt32(str.Split('d')[0])) == hh_DOOM_CONFIG.nAGCPriValue)
                            {
                                si.selvalIndex = i;
                                break;
                            }
                        }
                        si.name = "AutoGainPriority";
                        si.type = SettingsItemTypes.LIST;
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Приоритет автоматического усиления";
                        si.enPath = "Lens.Auto Gain Priority";
                        template.Add(si);


                        si = new SettingsItemDescription();
                        // Non-PROCAM devices get a third "Outdoor" entry. nVideoHZ is used
                        // directly as the index into whichever list was set.
                        if (DeviceType != Peldatro.Camera.B900DeviceType.PROCAM)
                        {
                            // Here 50Hz comes first, so an nVideoHZ of 0 means 50Hz, and 2 selects
                            // "Outdoor". PROCAM devices have no third entry.
                            si.SetValues(new string[] { "50Hz", "60Hz", "Outdoor" });
                            si.SetLocalizedValueNames(new string[] { "Freq50", "Freq60", "Outdoor" });
                        }
                        else
                        {
                            si.SetValues(new string[] { "50Hz", "60Hz" });
                            si.SetLocalizedValueNames(new string[] { "Freq50", "Freq60" });
                        }
                       
                        // nVideoHZ is used as the index without a range check against the list
                        // that was chosen.
                        si.selvalIndex = hh_DOOM_CONFIG.nVideoHZ;
                        si.name = "PowerFrequencyCompensation";
                        si.group = "Lens.";
                        si.ruPath = "Объектив.Компенсация частоты сети питания";
                        si.enPath = "Lens.Power frequency compensation";
                        si.type = SettingsItemTypes.LIST;
                        template.Add(si);
                    }
                }
#endregion Lens

#region Audio
                // Uses the same point-and-restore pattern, so audioOpt[i] belongs to channel i and
                // later getters see the original channel again.
                for(uint i=0;i<audioOpt.Length;i++)
                {
                    _conString.channel = i;
                    // Audio options are read per channel in the same way as video and image
                    // options.
                    audioOpt[i] = GetAudioConfig();
                }
                _conString.channel = chId;
               
                if ((object)audioOpt[0] != null)
                {
                    group = "Audio.";
                    // On an NVR, AudioOn becomes a BOOLEAN_ARRAY with one check per channel. Other
                    // devices get a single check from channel 0.
                    si = new SettingsItemDescription(group, "AudioOn", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.BOOLEAN_ARRAY : SettingsItemTypes.BOOLEAN, this.channelNum);
                    if (DeviceType != Peldatro.Camera.B900DeviceType.NVR)
                        si.Check = audioOpt[0].AudioOn;
                    else
                    {
                        for (int j = 0; j < audioOpt.Length; j++)
                            si.multiCheck[j] = audioOpt[j].AudioOn;
                    }
                    si.ruPath = "Аудио.Звук вкл/выкл";
                    si.enPath = "Audio.Audio on/off";
                    template.Add(si);


                    // The codec item exists only on new models. The B2_920 list adds AAC as a
                    // fourth entry.
                    if (IsNewModel)
                    {
                        // The codec list is built only for new models. Older models get no codec
                        // item, although the audio section itself still runs.
                        si = new SettingsItemDescription(group, "AudioFormat", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.LIST_ARRAY : SettingsItemTypes.LIST, this.channelNum);
                        si.ruPath = "Аудио.Кодек аудио";
                        si.enPath = "Audio.Audio codec";
                        if (CamModel == B2_920)
                            si.SetValues(new string[] { "G711A", "G711U", "G726", "AAC" });
                        else
                            si.SetValues(new string[] { "G711A", "G711U", "G726" });
                        if (DeviceType == Peldatro.Camera.B900DeviceType.NVR)
                        {
                            // NVR mapping per channel: AAC gives 3, PCMU gives 1 and G726 gives 2.
                            // Any other format falls through to index 0, "G711A".
                            for (int j = 0; j < audioOpt.Length; j++)
                            {
                                if (audioOpt[j].AudioFormat == StreamFormat.AAC)
                                    si.multiSel[j] = 3;
                                else if(audioOpt[j].AudioFormat ==StreamFormat.PCMU)
                                    si.multiSel[j]=1;
                                else if(audioOpt[j].AudioFormat ==StreamFormat.G726)
                                    si.multiSel[j]=2;
                                else
                                    si.multiSel[j]=0;
                            }
                        }
                        else
                        {
                            // Single-device mapping, tested in order. For example, a PCMU stream
                            // gives index 1, and a format matching none of the tests gives 0.
                            if (audioOpt[0].AudioFormat == StreamFormat.AAC)
                                si.selvalIndex = 3;
                            else if (audioOpt[0].AudioFormat == StreamFormat.G726)
                                si.selvalIndex = 2;
                            else if (audioOpt[0].AudioFormat == StreamFormat.PCMU)
                                si.selvalIndex = 1;
                            else if (audioOpt[0].AudioFormat == StreamFormat.AUDIO_SPEEX)
                                si.selvalIndex = 3;
                            else
                                si.selvalIndex = 0;
                        }
                        template.Add(si);

                    }


                    // The sample-rate item lists the supported rates as text. The device's
                    // SamplingFreq is then mapped to an index.
                    si = new SettingsItemDescription(group, "SampleRate", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.LIST_ARRAY : SettingsItemTypes.LIST, this.channelNum);
                    // B9xx and NVR devices offer only 8000. Every other sample rate maps to index
                    // 1 in the mapping below.
                    if (CamModel == B9xx || DeviceType == Peldatro.Camera.B900DeviceType.NVR)
                    {
                        si.SetValues(new string[] { "8000" });
                        si.selvalIndex = 0;
                        // These zeros are overwritten by the NVR loop below, which sets each
                        // channel's slot from that channel's own sampling rate.
                        for (int f = 0; f < audioOpt.Length; f++)
                        {
                            si.multiSel[f] = 0;
                        }
                    }
                    else
                        si.SetValues(new string[] { "8000", "32000" });
                    // An 8000 Hz sampling rate gives index 0, and anything else gives index 1.
                    if (DeviceType != Peldatro.Camera.B900DeviceType.NVR)
                        si.selvalIndex = audioOpt[0].SamplingFreq == 8000 ? 0 : 1;
                    else
                    {
                        for (int j = 0; j < audioOpt.Length; j++)
                        {
                            si.multiSel[j] = audioOpt[j].SamplingFreq == 8000 ? 0 : 1;
                        }
                    }
                    si.ruPath = "Аудио.Частота дискретизации";
                    si.enPath = "Audio.Samplerate";
                    template.Add(si);

                    si = new SettingsItemDescription(group, "Source", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.LIST_ARRAY : SettingsItemTypes.LIST, this.channelNum);
                    // The source list pairs index 0 with the microphone and index 1 with line-in,
                    // in both the values and the localized names.
                    si.SetValues(new string[] { "Microphone", "LineIn" });
                    si.SetLocalizedValueNames(new string[] { "Microphone", "LineIn" });
                    if (DeviceType != Peldatro.Camera.B900DeviceType.NVR)
                    {
                        // Only the microphone and line-in sources are mapped. Any other source
                        // keeps the default selection.
                        switch (audioOpt[0].Source)
                        {
                            case AudioSource.AUDIO_SRC_MIC:
                                si.selvalIndex = 0; break;
                            case AudioSource.AUDIO_SRC_LINEIN:
                                si.selvalIndex = 1; break;
                        }
                    }
                    else
                    {
                        for (int j = 0; j < audioOpt.Length; j++)
                        {
                            switch (audioOpt[j].Source)
                            {
                                case AudioSource.AUDIO_SRC_MIC:
                                    si.multiSel[j] = 0; break;
                                case AudioSource.AUDIO_SRC_LINEIN:
                                    si.multiSel[j] = 1; break;
                            }

                        }
                    }
                    si.ruPath = "Аудио.Источник";
                    si.enPath = "Audio.Source";
                    template.Add(si);
                }
#endregion Audio

#region System

                // System settings are read once. Only the device name is turned into an item.
                sysOpt = GetSysConfig();
                // The camera name item is added only when both the options object and its SysName
                // are present.
                if (sysOpt != null && sysOpt.SysName!=null)
                {
                    group = "System.";
                    si = new SettingsItemDescription(group, "CameraTitle", SettingsItemTypes.STRING, this.channelNum);
                    si.defstrval = sysOpt.SysName;
                    si.maxlen = 32;
                    // SetPaths sets the Russian and English paths in one call, instead of
                    // assigning ruPath and enPath separately as the other items do.
                    si.SetPaths("Системные.Имя камеры", "System.Camera name");
                    template.Add(si);
                }



#endregion System

#region Users

                userOpt =  GetUserConfig();
                if (userOpt != null)
                {
                    group = "Users.";
                    si = new SettingsItemDescription(group, "UserList", SettingsItemTypes.LIST, this.channelNum);
                    // At most 3 users are listed, and fewer if the device returns fewer. Each
                    // value has the form "username:password:level".
                    Int32 maxUserNum = 3;
                    // Worked example: a device that returns 5 users lists 3 of them, one that
                    // returns 2 lists 2, and an empty list gives an empty values array.
                    maxUserNum = System.Math.Min(maxUserNum, userOpt.Count);
                    // The values array is sized exactly to the users that are listed, so every
                    // slot is filled by the loop below.
                    si.values = new string[maxUserNum];
                    for (Int32 i = 0; i < maxUserNum; i++)
                    {
                        si.values[i] = userOpt[i].username + ":" + userOpt[i].password + ":" + userOpt[i].level;
                    }
                    si.ruPath = "Пользователи.Список пользователей";
                    si.enPath = "Users.User list";
                    template.Add(si);
                }

#endregion Users

#region Date
                // A DateTime.MinValue result means no date was read, and the date item is then
                // skipped below.
                dt = GetDateTime();

                // NTP settings are read after the date, but their items are added before the date
                // item.
                ntpOpt = GetNTPConfig();
                if (ntpOpt != null)
                {
                    group = "Time.";

                    // NTP items use this.channelNum as their count, like the other device-wide
                    // items.
                    si = new SettingsItemDescription(group, "NTPEnable", SettingsItemTypes.BOOLEAN, this.channelNum);
                    si.Check = ntpOpt.On;
                    si.ruPath = "Дата и время.NTP вкл/выкл";
                    si.enPath = "Date and time.NTP on/off";
                    template.Add(si);

                    si = new SettingsItemDescription(group, "NTPServer", SettingsItemTypes.STRING, this.channelNum);
                    si.defstrval = ntpOpt.ServerURL;
                    si.maxlen = 32;
                    si.ruPath = "Дата и время.Адрес сервера NTP";
                    si.enPath = "Date and time.NTP server address";
                    template.Add(si);

                    si = new SettingsItemDescription(group, "NTPTimeZone", SettingsItemTypes.LIST, this.channelNum);
                    si.SetValues
                        (new string[]{
                            "GMT -12:00",
                            "GMT -11:00",
                            "GMT -10:00",
                            "GMT -9:00",
                            "GMT -8:00",
                            "GMT -7:00",
                            "GMT -6:00",
                            "GMT -5:00",
                            "GMT -5:00",
                            "GMT -4:00",
                            "GMT -3:30",
                            "GMT -3:00",
                            "GMT -2:00",
                            "GMT -1:00",
                            "GMT",
                            "GMT +1:00",
                            "GMT +1:00",
                            "GMT +1:00",
                            "GMT +1:00",
                            "GMT +2:00",
                            "GMT +2:00",
                            "GMT +3:00",
                            "GMT +3:30",
                            "GMT +4:00",
                            "GMT +4:30",
                            "GMT +5:00",
                            "GMT +5:30",
                            "GMT +6:00",
                            "GMT +7:00",
                            "GMT +8:00",
                            "GMT +9:00",
                            "GMT +9:30",
                            "GMT +10:00",
                            "GMT +11:00",
                            "GMT +12:00"
                        });
                    // TimeZone is a position in this list, not an offset. Repeated labels keep
                    // their own positions, so entries must not be merged or reordered.
                    si.selvalIndex = ntpOpt.TimeZone;
                    // Worked example: a TimeZone of 14 selects "GMT", and 0 selects "GMT -12:00".
                    si.ruPath = "Дата и время.Часовой пояс";
                    si.enPath = "Date and time.Timezone";
                    template.Add(si);
                }

                // The date item is skipped when no real timestamp came back, even if the NTP block
                // above was added.
                if (dt != DateTime.MinValue)
                {
                    // This item uses whatever group the previous section last assigned. It is
                    // "Time." only when the NTP block ran.
                    si = new SettingsItemDescription(group, "DateTime", SettingsItemTypes.STRING, this.channelNum);
                    // The timestamp is rendered with the current thread culture's default format.
                    si.defstrval = dt.ToString();
                    si.ruPath = "Дата и время.Дата и время";
                    si.enPath = "Date and time.Дата и время";
                    template.Add(si);
                }


#endregion Date

#region eMail
                // Mail settings are read once. A null result leaves out the whole Email group.
                mailOpt = GetMailConfig();
                if (mailOpt != null)
                {
                    group = "Email.";
                    #region MailOnMotionDetect
                    si = new SettingsItemDescription(group, "MailOnMotionDetect", SettingsItemTypes.BOOLEAN, this.channelNum);
                    // The MotionMailOpen flag is checked only when it equals 1. The same flag
                    // feeds MailOnDetector below.
                    si.Check = mailOpt.MotionMailOpen == 1;
                    si.ruPath = "Email.Отправлять по детектору движения";
                    si.enPath = "Email.Send on motion detection";
                    template.Add(si);
                    #endregion MailOnMotionDetect
                    #region SnapshotOnMotionDetect
                    // On NVRs the snapshot flag becomes a per-channel BOOLEAN_ARRAY. Single
                    // devices get one BOOLEAN from entry 0.
                    si = new SettingsItemDescription(group, "SnapshotOnMotionDetect", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.BOOLEAN_ARRAY : SettingsItemTypes.BOOLEAN, this.channelNum);
                    if (DeviceType == Peldatro.Camera.B900DeviceType.NVR)
                    {
                        // NVRs get one check per entry of MotionMail. Single devices read only
                        // entry 0.
                        for (int i = 0; i < mailOpt.MotionMail.Length; i++)
                            si.multiCheck[i] = mailOpt.MotionMail[i] == 1;
                    }
                    else
                        si.Check = mailOpt.MotionMail[0] == 1;
                    si.maxlen = 4;
                    si.ruPath = "Email.Отправлять снимок по детектору движения";
                    si.enPath = "Email.Send snapshot on motion detection";
                    template.Add(si);
                    #endregion SnapshotOnMotionDetect
                    #region MailOnDetector
                    si = new SettingsItemDescription(group, "MailOnDetector", SettingsItemTypes.BOOLEAN, this.channelNum);
                    si.Check = mailOpt.MotionMailOpen == 1;
                    si.ruPath = "Email.Отправлять по сенсору";
                    si.enPath = "Email.Send on motion sensor";
                    template.Add(si);
                    #endregion MailOnDetector
                    #region SnapshotOnDetector
                    // Sensor snapshots mirror the motion snapshots, but they read the SensorMail
                    // array instead of MotionMail.
                    si = new SettingsItemDescription(group, "SnapshotOnDetector", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.BOOLEAN_ARRAY : SettingsItemTypes.BOOLEAN, this.channelNum);
                    if (DeviceType == Peldatro.Camera.B900DeviceType.NVR)
                    {
                        // The loop runs over the length of SensorMail, not over channelNum, so the
                        // device array decides how many slots are filled.
                        for (int i = 0; i < mailOpt.SensorMail.Length; i++)
                            si.multiCheck[i] = mailOpt.SensorMail[i] == 1;
                    }
                    else
                        si.Check = mailOpt.SensorMail[0] == 1;
                    si.ruPath = "Email.Отправлять снимок по сенсору";
                    si.enPath = "Email.Send snapshot on sensor";
                    template.Add(si);
                    #endregion SnapshotOnDetector

                    si = new SettingsItemDescription(group, "Sender", SettingsItemTypes.STRING, this.channelNum);
                    // The device strings are stripped of '\0' characters, so padding after the
                    // text does not reach the UI or count toward maxlen.
                    si.defstrval = mailOpt.FromMailAddr.Replace("\0", "");
                    si.ruPath = "Email.Адрес отправителя";
                    si.enPath = "Email.Sender address";
                    si.maxlen = 32;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "Receiver", SettingsItemTypes.STRING, this.channelNum);
                    // The receiver, SMTP server, login, password and subject are stripped of '\0'
                    // the same way as the sender and limited to 32 characters.
                    si.defstrval = mailOpt.ToMailAddr.Replace("\0", "");
                    si.maxlen = 32;
                    si.ruPath = "Email.Адрес получателя";
                    si.enPath = "Email.Receiver address";
                    template.Add(si);

                    si = new SettingsItemDescription(group, "SMTPServer", SettingsItemTypes.STRING, this.channelNum);
                    si.defstrval = mailOpt.SmtpServer.Replace("\0", "");
                    si.ruPath = "Email.Адрес SMTP сервера";
                    si.enPath = "Email.SMTP server address";
                    si.maxlen = 32;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "SMTPLogin", SettingsItemTypes.STRING, this.channelNum);
                    si.defstrval = mailOpt.SmtpUser.Replace("\0", "");
                    si.maxlen = 32;
                    si.ruPath = "Email.Имя пользователя для SMTP сервера";
                    si.enPath = "Email.SMTP server username";
                    template.Add(si);

                    si = new SettingsItemDescription(group, "SMTPPwd", SettingsItemTypes.STRING, this.channelNum);
                    si.defstrval = mailOpt.SmtpPassword.Replace("\0", "");
                    si.ruPath = "Email.Пароль для SMTP сервера";
                    si.enPath = "Email.SMTP server password";
                    si.maxlen = 32;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "MessageSubject", SettingsItemTypes.STRING, this.channelNum);
                    si.defstrval = mailOpt.SubjectMail.Replace("\0", "");
                    si.maxlen = 32;
                    si.ruPath = "Email.Тема письма";
                    si.enPath = "Email.Message subject";
                    template.Add(si);

                    si = new SettingsItemDescription(group, "SMTPPort", SettingsItemTypes.INT, this.channelNum);
                    // The SMTP port starts at 1 (minval 1), while the FTP ports below allow 0.
                    si.defval = mailOpt.SmtpPort;
                    si.ruPath = "Email.SMTP порт";
                    si.enPath = "Email.SMTP port";
                    si.minval = 1;
                    si.maxval = 0xffff;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "SSLOn", SettingsItemTypes.BOOLEAN, this.channelNum);
                    // SSL is shown as on only when ProtocolType equals 1.
                    si.Check = mailOpt.ProtocolType == 1;
                    si.ruPath = "Email.SSL вкл/выкл";
                    si.enPath = "Email.SSL on/off";
                    template.Add(si);

                }


#endregion eMail

#region Title

                // The OSD items reuse the video options read earlier. If channel 0's video options
                // are null, no OSD item is produced.
                if (videoOpt[0] != null)
                {
                    // The OSD items need no new device request. They reuse the video options read
                    // at the start of the video section.
                    group = "OSD.";
                    #region OSDBitrate
                    // Each OSD flag counts as on when it is non-zero. On NVRs each channel gets
                    // its own check.
                    si = new SettingsItemDescription(group, "OSDBitrate", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.BOOLEAN_ARRAY : SettingsItemTypes.BOOLEAN, this.channelNum);
                    if (DeviceType != Peldatro.Camera.B900DeviceType.NVR)
                        si.Check = videoOpt[0].BitrateOSD != 0;
                    else
                    {
                        for (int i = 0; i < videoOpt.Length; i++)
                            si.multiCheck[i] = videoOpt[i].BitrateOSD != 0;
                    }
                    si.ruPath = "OSD.Отображение битрейта";
                    si.enPath = "OSD.Show bitrate";
                    template.Add(si);
                    #endregion OSDBitrate
                    #region OSDDate
                    // The extra braces only form a nested block and do not change any variable's
                    // scope.
                    si = new SettingsItemDescription(group, "OSDDate", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.BOOLEAN_ARRAY : SettingsItemTypes.BOOLEAN, this.channelNum);
                    {
                        if (DeviceType != Peldatro.Camera.B900DeviceType.NVR)
                            si.Check = videoOpt[0].DateOSD != 0;
                        else
                        {
                            for (int i = 0; i < videoOpt.Length; i++)
                                si.multiCheck[i] = videoOpt[i].DateOSD != 0;
                        }
                    }
                    si.ruPath = "OSD.Отображение даты";
                    si.enPath = "OSD.Show date";
                    template.Add(si);
                    #endregion OSDDate
                    #region OSDTime

                    si = new SettingsItemDescription(group, "OSDTime", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.BOOLEAN_ARRAY : SettingsItemTypes.BOOLEAN, this.channelNum);
                    {
                        if (DeviceType != Peldatro.Camera.B900DeviceType.NVR)
                            si.Check = videoOpt[0].TimeOSD != 0;
                        else
                        {
                            for (int i = 0; i < videoOpt.Length; i++)
                                si.multiCheck[i] = videoOpt[i].TimeOSD != 0;
                        }
                    }
                    si.ruPath = "OSD.Отображение времени";
                    si.enPath = "OSD.Show time";
                    template.Add(si);

                    #endregion OSDTime
                    #region OSDTitle
                    si = new SettingsItemDescription(group, "OSDTitle", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.BOOLEAN_ARRAY : SettingsItemTypes.BOOLEAN, this.channelNum);
                    {
                        if (DeviceType != Peldatro.Camera.B900DeviceType.NVR)
                            si.Check = videoOpt[0].TitleOSD != 0;
                        else
                        {
                            for (int i = 0; i < videoOpt.Length; i++)
                                si.multiCheck[i] = videoOpt[i].TitleOSD != 0;
                        }
                    }
                    si.ruPath = "OSD.Отображение примечания";
                    si.enPath = "OSD.Show title";
                    template.Add(si);
                    #endregion OSDTitle
                    #region OSDWeek
                    si = new SettingsItemDescription(group, "OSDWeek", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.BOOLEAN_ARRAY : SettingsItemTypes.BOOLEAN, this.channelNum);
                    {
                        if (DeviceType != Peldatro.Camera.B900DeviceType.NVR)
                            si.Check = videoOpt[0].WeekOSD != 0;
                        else
                        {
                            for (int i = 0; i < videoOpt.Length; i++)
                                si.multiCheck[i] = videoOpt[i].WeekOSD != 0;
                        }
                    }
                    si.ruPath = "OSD.Отображение дня недели";
                    si.enPath = "OSD.Show day of week";
                    template.Add(si);
                    #endregion OSDWeek
                    #region Title
                    // The title is the one OSD item that holds text. NVRs use STRING_ARRAY with
                    // one title per channel in multiStr.
                    si = new SettingsItemDescription(group, "Title", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.STRING_ARRAY : SettingsItemTypes.STRING, this.channelNum);
                    {
                        if (DeviceType != Peldatro.Camera.B900DeviceType.NVR)
                            si.defstrval = videoOpt[0].Title;
                        else
                        {
                            for (int i = 0; i < videoOpt.Length; i++)
                                si.multiStr[i] = videoOpt[i].Title;
                        }
                    }
                    si.ruPath = "OSD.Текст примечания";
                    si.enPath = "OSD.Title text";
                    // Titles may be up to 64 characters, twice the length of most other strings in
                    // this method.
                    si.maxlen = 64;
                    template.Add(si);
                    #endregion Title

                }
#endregion Title

#region COM

                // The serial-port settings come from the PTZ protocol configuration. A null result
                // leaves out the COM group.
                ptzOpt = GetPTZProtocolConfig();
                if (ptzOpt != null)
                {
                    group = "COM.";
                    #region RS485TargetAddr
                    // The target address is limited to 0–255. On NVRs one address is taken from
                    // each entry of DevicesAddresses.
                    si = new SettingsItemDescription(group, "RS485TargetAddr", (DeviceType == Peldatro.Camera.B900DeviceType.NVR) ? SettingsItemTypes.INT_ARRAY : SettingsItemTypes.INT, this.channelNum);
                    if (DeviceType != Peldatro.Camera.B900DeviceType.NVR)
                        si.defval = ptzOpt.DeviceAddress;
                    else
                    {
                        // NVRs get one address per entry of DevicesAddresses, while single devices
                        // use DeviceAddress.
                        for (int i = 0; i < ptzOpt.DevicesAddresses.Length; i++)
                            si.multiVal[i] = ptzOpt.DevicesAddresses[i];
                    }
                    si.ruPath = "COM-порты.Адрес целевого устройства";
                    si.enPath = "COM ports.Target device address";
                    si.maxval = 255;
                    template.Add(si);
                    #endregion RS485TargetAddr
                    #region BaudRate
                    si = new SettingsItemDescription(group, "BaudRate", SettingsItemTypes.LIST, this.channelNum);
                    // Port configuration entry 0 is labelled RS485 and entry 1 RS232. The list
                    // holds only the baud rates the device allows, and the current rate selects
                    // its index. An empty allowed list produces an item with no values.
                    si.values = new string[ptzOpt.PortConfigurationList[0].AllowBaudRate.Count];
                    // The values array is sized from AllowBaudRate before the loop, so the list
                    // shows exactly the rates the device allows, in the device's order.
                    for (int i = 0; i < si.values.Length; i++)
                    {
                        si.values[i] = ptzOpt.PortConfigurationList[0].AllowBaudRate[i].ToString();

                        // There is no break, so the last allowed value equal to the current one is
                        // selected. Worked example: with allowed rates 2400, 4800 and 9600 and a
                        // current rate of 9600, selvalIndex is 2.
                        if (ptzOpt.PortConfigurationList[0].BaudRate == ptzOpt.PortConfigurationList[0].AllowBaudRate[i])
                            si.selvalIndex = i;
                    }
                    si.ruPath = "COM-порты.Скорость порта RS485";
                    si.enPath = "COM ports.RS485 port rate";
                    template.Add(si);


                    // Items for port configuration entry 1 carry a "1" suffix (BaudRate1,
                    // DataBits1, StopBits1, Parity1, FlowControl1). The unsuffixed names belong to
                    // entry 0.
                    si = new SettingsItemDescription(group, "BaudRate1", SettingsItemTypes.LIST, this.channelNum);
                    si.values = new string[ptzOpt.PortConfigurationList[1].AllowBaudRate.Count];
                    for (int i = 0; i < si.values.Length; i++)
                    {
                        si.values[i] = ptzOpt.PortConfigurationList[1].AllowBaudRate[i].ToString();

                        if (ptzOpt.PortConfigurationList[1].BaudRate == ptzOpt.PortConfigurationList[1].AllowBaudRate[i])
                            si.selvalIndex = i;
                    }
                    si.ruPath = "COM-порты.Скорость порта RS232";
                    si.enPath = "COM ports.RS232 port rate";
                    template.Add(si);
                    #endregion BaudRate
                    #region DataBits
                    si = new SettingsItemDescription(group, "DataBits", SettingsItemTypes.LIST, this.channelNum);
                    // Data bits follow the same pattern: the allowed list becomes the values, and
                    // the current DataBit selects its index.
                    si.values = new string[ptzOpt.PortConfigurationList[0].AllowDataBit.Count];
                    for (int i = 0; i < si.values.Length; i++)
                    {
                        si.values[i] = ptzOpt.PortConfigurationList[0].AllowDataBit[i].ToString();

                        if (ptzOpt.PortConfigurationList[0].DataBit == ptzOpt.PortConfigurationList[0].AllowDataBit[i])
                            si.selvalIndex = i;
                    }
                    si.ruPath = "COM-порты.Биты данных для RS485";
                    si.enPath = "COM ports.RS485 data bits";
                    template.Add(si);

                    si = new SettingsItemDescription(group, "DataBits1", SettingsItemTypes.LIST, this.channelNum);
                    si.values = new string[ptzOpt.PortConfigurationList[1].AllowDataBit.Count];
                    for (int i = 0; i < si.values.Length; i++)
                    {
                        si.values[i] = ptzOpt.PortConfigurationList[1].AllowDataBit[i].ToString();

                        if (ptzOpt.PortConfigurationList[1].DataBit == ptzOpt.PortConfigurationList[1].AllowDataBit[i])
                            si.selvalIndex = i;
                    }
                    si.ruPath = "COM-порты.Биты данных для RS232";
                    si.enPath = "COM ports.RS232 data bits";
                    template.Add(si);
                    #endregion DataBits
                    #region StopBits
                    si = new SettingsItemDescription(group, "StopBits", SettingsItemTypes.LIST, this.channelNum);
                    // Stop bits use the same allowed-list pattern. Each value is shown through its
                    // ToString text.
                    si.values = new string[ptzOpt.PortConfigurationList[0].AllowStopBit.Count];
                    for (int i = 0; i < si.values.Length; i++)
                    {
                        si.values[i] = ptzOpt.PortConfigurationList[0].AllowStopBit[i].ToString();

                        if (ptzOpt.PortConfigurationList[0].StopBit == ptzOpt.PortConfigurationList[0].AllowStopBit[i])
                            si.selvalIndex = i;
                    }
                    si.ruPath = "COM-порты.Стоп-бит для RS485";
                    si.enPath = "COM ports.RS485 stop bit";
                    template.Add(si);

                    si = new SettingsItemDescription(group, "StopBits1", SettingsItemTypes.LIST, this.channelNum);
                    si.values = new string[ptzOpt.PortConfigurationList[1].AllowStopBit.Count];
                    for (int i = 0; i < si.values.Length; i++)
                    {
                        si.values[i] = ptzOpt.PortConfigurationList[1].AllowStopBit[i].ToString();

                        if (ptzOpt.PortConfigurationList[1].StopBit == ptzOpt.PortConfigurationList[1].AllowStopBit[i])
                            si.selvalIndex = i;
                    }
                    si.ruPath = "COM-порты.Стоп-бит для RS232";
                    si.enPath = "COM ports.RS232 stop bit";
                    template.Add(si);
                    #endregion StopBits
                    #region Parity
                    si = new SettingsItemDescription(group, "Parity", SettingsItemTypes.LIST, this.channelNum);
                    // Parity reads the AllowCheck list and the current Check value of each port
                    // configuration.
                    si.values = new string[ptzOpt.PortConfigurationList[0].AllowCheck.Count];
                    for (int i = 0; i < si.values.Length; i++)
                    {
                        si.values[i] = ptzOpt.PortConfigurationList[0].AllowCheck[i].ToString();

                        if (ptzOpt.PortConfigurationList[0].Check == ptzOpt.PortConfigurationList[0].AllowCheck[i])
                            si.selvalIndex = i;
                    }
                    si.ruPath = "COM-порты.Четность для RS485";
                    si.enPath = "COM ports.RS485 parity";
                    template.Add(si);

                    si = new SettingsItemDescription(group, "Parity1", SettingsItemTypes.LIST, this.channelNum);
                    si.values = new string[ptzOpt.PortConfigurationList[1].AllowCheck.Count];
                    for (int i = 0; i < si.values.Length; i++)
                    {
                        si.values[i] = ptzOpt.PortConfigurationList[1].AllowCheck[i].ToString();

                        if (ptzOpt.PortConfigurationList[1].Check == ptzOpt.PortConfigurationList[1].AllowCheck[i])
                            si.selvalIndex = i;
                    }
                    si.ruPath = "COM-порты.Четность для RS232";
                    si.enPath = "COM ports.RS232 parity";
                    template.Add(si);
                    #endregion Parity
                    #region FlowControl
                    si = new SettingsItemDescription(group, "FlowControl", SettingsItemTypes.LIST, this.channelNum);
                    // Flow control is the last pair of serial-port items, built the same way for
                    // entries 0 and 1.
                    si.values = new string[ptzOpt.PortConfigurationList[0].AllowFlowControl.Count];
                    for (int i = 0; i < si.values.Length; i++)
                    {
                        si.values[i] = ptzOpt.PortConfigurationList[0].AllowFlowControl[i].ToString();

                        if (ptzOpt.PortConfigurationList[0].FlowCtrl == ptzOpt.PortConfigurationList[0].AllowFlowControl[i])
                            si.selvalIndex = i;
                    }
                    si.ruPath = "COM-порты.Управление потоком RS485";
                    si.enPath = "COM ports.RS485 flow control";
                    template.Add(si);

                    si = new SettingsItemDescription(group, "FlowControl1", SettingsItemTypes.LIST, this.channelNum);
                    si.values = new string[ptzOpt.PortConfigurationList[1].AllowFlowControl.Count];
                    for (int i = 0; i < si.values.Length; i++)
                    {
                        si.values[i] = ptzOpt.PortConfigurationList[1].AllowFlowControl[i].ToString();

                        if (ptzOpt.PortConfigurationList[1].FlowCtrl == ptzOpt.PortConfigurationList[1].AllowFlowControl[i])
                            si.selvalIndex = i;
                    }
                    si.ruPath = "COM-порты.Управление потоком RS232";
                    si.enPath = "COM ports.RS232 flow control";
                    template.Add(si);
                    #endregion FlowControl
                }
#endregion COM

#region FTP
                // FTP settings are never requested from B9xx models, so ftpOpt stays null and the
                // section is skipped.
                if (CamModel != B9xx)
                    ftpOpt = GetFtpConfig();
                // A null FTP configuration, whether from the model check or from the getter, skips
                // every FTP item.
                if (ftpOpt != null)
                {
                    group = "FTP.";
                    #region FTPUrl
                    si = new SettingsItemDescription(group, "FTPUrl", SettingsItemTypes.STRING, this.channelNum);
                    // FTP strings are stripped of '\0' padding, as the mail strings are, and
                    // limited to 32 characters.
                    si.defstrval = ftpOpt.FtpUrl.Replace("\0", "");
                    si.maxlen = 32;
                    si.ruPath = "FTP.Адрес FTP-сервера";
                    si.enPath = "FTP.FTP server address";
                    template.Add(si);
                    #endregion FTPUrl
                    #region FTPPath
                    si = new SettingsItemDescription(group, "FTPPath", SettingsItemTypes.STRING, this.channelNum);
                    si.defstrval = ftpOpt.FtpPath.Replace("\0", "");
                    si.maxlen = 32;
                    si.ruPath = "FTP.Путь к файлу на FTP сервере";
                    si.enPath = "FTP.Path to file on FTP server";
                    template.Add(si);
                    #endregion FTPPath
                    #region FTPUser
                    si = new SettingsItemDescription(group, "FTPUser", SettingsItemTypes.STRING, this.channelNum);
                    si.defstrval = ftpOpt.FtpUser.Replace("\0", "");
                    si.maxlen = 32;
                    si.ruPath = "FTP.Имя пользователя FTP";
                    si.enPath = "FTP.FTP login";
                    template.Add(si);
                    #endregion
                    #region FTPPwd
                    si = new SettingsItemDescription(group, "FTPPwd", SettingsItemTypes.STRING, this.channelNum);
                    si.defstrval = ftpOpt.FtpPsw.Replace("\0", "");
                    si.maxlen = 32;
                    si.ruPath = "FTP.Пароль FTP";
                    si.enPath = "FTP.FTP password";
                    template.Add(si);
                    #endregion FTPPwd
                    #region FTPPort
                    // The FTP ports allow 0 through 65535, because minval is set to 0 here.
                    si = new SettingsItemDescription(group, "FTPPort", SettingsItemTypes.INT, this.channelNum);
                    si.defval = ftpOpt.FtpPort;
                    si.ruPath = "FTP.Порт FTP";
                    si.enPath = "FTP.FTP port";
                    si.minval = 0;
                    si.maxval = 0xffff;
                    template.Add(si);
                    #endregion FTPPort
                    #region FTP2Url
                    // The second FTP server mirrors the first server's five items, with a "2" in
                    // each name.
                    si = new SettingsItemDescription(group, "FTP2Url", SettingsItemTypes.STRING, this.channelNum);
                    si.defstrval = ftpOpt.FtpURL2.Replace("\0", "");
                    si.maxlen = 32;
                    si.ruPath = "FTP.Адрес дополнительного FTP-сервера";
                    si.enPath = "FTP.Additional FTP server address";
                    template.Add(si);
                    #endregion FTP2Url
                    #region FTP2Path
                    si = new SettingsItemDescription(group, "FTP2Path", SettingsItemTypes.STRING, this.channelNum);
                    si.defstrval = ftpOpt.FtpPath2.Replace("\0", "");
                    si.maxlen = 32;
                    si.ruPath = "FTP.Путь к файлу на дополнительном FTP сервере";
                    si.enPath = "FTP.Path to file on additional FTP server";
                    template.Add(si);
                    #endregion
                    #region FTP2User
                    si = new SettingsItemDescription(group, "FTP2User", SettingsItemTypes.STRING, this.channelNum);
                    si.defstrval = ftpOpt.FtpUser2.Replace("\0", "");
                    si.maxlen = 32;
                    si.ruPath = "FTP.Имя пользователя дополнительного FTP-сервера";
                    si.enPath = "FTP.Additional FTP server login";
                    template.Add(si);
                    #endregion
                    #region FTP2Pwd
                    si = new SettingsItemDescription(group, "FTP2Pwd", SettingsItemTypes.STRING, this.channelNum);
                    si.defstrval = ftpOpt.FtpPsw2.Replace("\0", "");
                    si.maxlen = 32;
                    si.ruPath = "FTP.Пароль дополнительного FTP-сервера";
                    si.enPath = "FTP.Additional FTP server password";
                    template.Add(si);
                    #endregion
                    #region FTP2Port
                    si = new SettingsItemDescription(group, "FTP2Port", SettingsItemTypes.INT, this.channelNum);
                    si.defval = ftpOpt.FtpPort2;
                    si.ruPath = "FTP.Порт дополнительного FTP-сервера";
                    si.enPath = "FTP.Additional FTP server port";
                    si.minval = 0;
                    si.maxval = 0xffff;
                    template.Add(si);
                    #endregion FTP2Port
                }
#endregion FTP

#region UPnP

                // UPnP settings are read once. A null result leaves out the UPNP group.
                upnpOpt = GetUpnpConfig();
                if (upnpOpt != null)
                {
                    group = "UPNP.";

                    si = new SettingsItemDescription(group, "UPNPOn", SettingsItemTypes.BOOLEAN, this.channelNum);
                    // Any non-zero UpnpOpen counts as on.
                    si.Check = !(upnpOpt.UpnpOpen == 0);
                    si.ruPath = "UPNP.UPNP вкл/выкл";
                    si.enPath = "UPNP.UPNP on/off";
                    template.Add(si);

                    // The value texts and localized names differ in case ("Wireless" against
                    // "WireLess"). Only the positions link the two arrays.
                    si = new SettingsItemDescription(group, "UPNPInterface", SettingsItemTypes.LIST, this.channelNum);
                    si.SetValues(new string[] { "Wired", "Wireless" });
                    si.SetLocalizedValueNames(new string[] { "Wired", "WireLess" });
                    // UpnpEthNo is used directly as an index: 0 is wired and 1 is wireless.
                    si.selvalIndex = upnpOpt.UpnpEthNo;
                    si.ruPath = "UPNP.Интерфейс для UPNP";
                    si.enPath = "UPNP.UPNP interface";
                    template.Add(si);

                    si = new SettingsItemDescription(group, "UPNPMode", SettingsItemTypes.LIST, this.channelNum);
                    si.SetValues(new string[] { "Appointed", "Auto" });
                    si.SetLocalizedValueNames(new string[] { "Manual", "Auto" });
                    // UpnpMode is used directly as an index: 0 is "Appointed" and 1 is "Auto".
                    si.selvalIndex = upnpOpt.UpnpMode;
                    si.ruPath = "UPNP.Режим UPNP";
                    si.enPath = "UPNP.UPNP mode";
                    template.Add(si);

                    // The UPnP web and data ports allow 1–65535.
                    si = new SettingsItemDescription(group, "UPNPWebPort", SettingsItemTypes.INT, this.channelNum);
                    si.defval = upnpOpt.UpnpPortWeb;
                    si.ruPath = "UPNP.Веб порт для UPNP";
                    si.enPath = "UPNP.UPNP web port";
                    si.minval = 1;
                    si.maxval = 0xffff;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "UPNPDataPort", SettingsItemTypes.INT, this.channelNum);
                    si.defval = upnpOpt.UpnpPortData;
                    si.ruPath = "UPNP.Порт данных для UPNP";
                    si.enPath = "UPNP.UPNP data port";
                    si.minval = 1;
                    si.maxval = 0xffff;
                    template.Add(si);

                    si = new SettingsItemDescription(group, "UPNPHost", SettingsItemTypes.STRING, this.channelNum);
                    // UpnpHost arrives as an integer and is shown as dotted IP text.
                    si.defstrval = VideoSource.ToolsClass.IntToIP(upnpOpt.UpnpHost);
                    si.ruPath = "UPNP.Хост UPNP";
                    si.enPath = "UPNP.UPNP host";
                    si.maxlen = 25;
                    template.Add(si);

                    // The two port status values are passed on as plain integers, with no range
                    // set.
                    si = new SettingsItemDescription(group, "UPNPDataStatus", SettingsItemTypes.INT, this.channelNum);
                    si.defval = upnpOpt.UpnpStatusData;
                    si.ruPath = "UPNP.Статус порта данных UPNP";
                    si.enPath = "UPNP.UPNP data port status";
                    template.Add(si);

                    si = new SettingsItemDescription(group, "UPNPWebStatus", SettingsItemTypes.INT, this.channelNum);
                    si.defval = upnpOpt.UpnpStatusWeb;
                    si.ruPath = "UPNP.Статус веб порта UPNP";
                    si.enPath = "UPNP.UPNP web port status";
                    template.Add(si);
                }
#endregion UPnP

#region RTSP
                // RTSP is requested only from new models. For others, rtspOpt stays null and the
                // section is skipped.
                if(IsNewModel)
                    rtspOpt=GetRTSPConfig();
                // With RTSP settings present, two items are added: the on/off switch and the port.
                if (rtspOpt != null)
                {
                    group = "RTSP.";
                    si = new SettingsItemDescription(group, "RTSP", SettingsItemTypes.BOOLEAN, this.channelNum);
                    si.Check = rtspOpt.RTSPOn;
                    si.ruPath = "RTSP.RTSP вкл/выкл";
                    si.enPath = "RTSP.RTSP on/off";
                    template.Add(si);

                    // The RTSP port allows 0–65535, like the FTP ports.
                    si = new SettingsItemDescription(group, "RTSPPort", SettingsItemTypes.INT, this.channelNum);
                    si.defval = rtspOpt.RTSPPort;
                    si.ruPath = "RTSP.Порт RTSP";
                    si.enPath = "RTSP.RTSP Port";
                    si.minval = 0;
                    si.maxval = 0xffff;
                    template.Add(si);
                
                }
#endregion RTSP

#region Schedule
                // A multichannel device always gets 4 schedule entries, whatever channelNum is. A
                // single-channel device gets channelNum entries.
                uint schCount=multichannel?4u:this.channelNum;
                // Every schedule item below shares this group, whichever device-type branch
                // produces it.
                group="Schedule.";
                // NVRs and cameras take their record schedule from RecordSchedule. Every other
                // device type goes to the else branch, which uses TimerVideoSchedule.
                if (DeviceType == B900DeviceType.NVR||DeviceType==B900DeviceType.CAMERA)
                {
                    // GetSchedule is called before extSchConf is read, so the extended values
                    // below come from what that call produced.
                    recordSchedule = GetSchedule(ScheduleTypes.RecordSchedule);

                    if (recordSchedule != null)
                    {
                        // For multichannel devices the item's count is schCount, so the count is 4
                        // even when the device has more channels.
                        si = new SettingsItemDescription(group, "RecordSchedule", multichannel? SettingsItemTypes.SCHEDULE_ARRAY:SettingsItemTypes.SCHEDULE, schCount);
                        // Multichannel devices hand over the whole schedule array. Otherwise only
                        // the first schedule is exposed.
                        if (multichannel)
                            si.multiVarObj = recordSchedule;
                        else
                            si.varObj = recordSchedule[0];
                        si.ruPath = "Расписание.Расписание записи";
                        si.enPath = "Schedule.Record schedule";
                    
                        template.Add(si);

                        // Overwrite is a single device-wide flag from extSchConf and is shown as
                        // one BOOLEAN even on multichannel devices.
                        si = new SettingsItemDescription(group, "RecordScheduleOverwrite", SettingsItemTypes.BOOLEAN, schCount);
                        si.Check = extSchConf.GenOverwrite;
                        si.ruPath = "Расписание.Записывать поверх старого";
                        si.enPath = "Schedule.Overwrite old records";
                        template.Add(si);

                        si = new SettingsItemDescription(group, "RecordScheduleRecordTime", SettingsItemTypes.LIST, schCount);
                        si.ruPath = "Расписание.Длительность записи";
                        si.enPath = "Schedule.Record length";
                        si.SetValues(new string[] { "1", "5", "10", "15", "20", "25", "30", "60" });
                        // The loop bound of 8 must equal the list length. Record length is matched
                        // as text, so 10 selects "10" at index 2, and a value not in the list
                        // keeps the default.
                        for (int i = 0; i < 8; i++)
                        {
                            // The record length is compared as text. For example, a
                            // GenRecordLength of 60 selects the last entry, index 7.
                            if (si.values[i] == extSchConf.GenRecordLength.ToString())
                            {
                                si.selvalIndex = i;
                                break;
                            }
                        }
                        template.Add(si);
                    
                        // The item count follows the length of KeepRecord rather than schCount.
                        // Single values are used only when schCount is 1.
                        si = new SettingsItemDescription(group, "RecordScheduleKeepTime", multichannel ? SettingsItemTypes.INT_ARRAY : SettingsItemTypes.INT, (uint)extSchConf.KeepRecord.Length);
                        si.ruPath = "Расписание.Время хранения записи";
                        si.enPath = "Schedule.Record keep duration";
                        // schCount is 1 only when channelNum is 1. For example, channelNum 1 gives
                        // a single INT in defval, while channelNum 8 gives INT_ARRAY with one
                        // multiVal slot per KeepRecord entry.
                        if(schCount==1)
                            si.defval = extSchConf.KeepRecord[0];
                        else
                        {
                            for (int i = 0; i < extSchConf.KeepRecord.Length; i++)
                                si.multiVal[i] = extSchConf.KeepRecord[i];
                        }
                        // The keep time is limited to 0–231, and the same limit is used for every
                        // keep-time item in this method.
                        si.maxval = 231;
                        template.Add(si);
                    }
                }
                else
                {
                    // Device types other than NVR and CAMERA take their record schedule from the
                    // timer video schedule. They also get extra storage, mail and FTP options.
                    timerSchedule=GetSchedule(ScheduleTypes.TimerVideoSchedule);
                    // Non-NVR, non-camera devices use the timer video schedule under the same
                    // "RecordSchedule" name that cameras use.
                    if (timerSchedule != null)
                    {
                        si = new SettingsItemDescription(group, "RecordSchedule", multichannel ? SettingsItemTypes.SCHEDULE_ARRAY : SettingsItemTypes.SCHEDULE, schCount);
                        if (multichannel)
                            si.multiVarObj = timerSchedule;
                        else
                            si.varObj = timerSchedule[0];
                        si.ruPath = "Расписание.Расписание записи";
                        si.enPath = "Schedule.Record schedule";

                        template.Add(si);

                        si = new SettingsItemDescription(group, "RecordScheduleOverwrite", SettingsItemTypes.BOOLEAN, schCount);
                        si.Check = extSchConf.GenOverwrite;
                        si.ruPath = "Расписание.Записывать поверх старого";
                        si.enPath = "Schedule.Overwrite old records";
                        template.Add(si);

                        // Disk check and alternate-stream recording are single flags from
                        // extSchConf, shown once whatever the channel count.
                        si = new SettingsItemDescription(group, "TimerScheduleCheckDisk", SettingsItemTypes.BOOLEAN, schCount);
                        si.Check = extSchConf.CheckDisk;
                        si.ruPath = "Расписание.Проверять диск перед записью";
                        si.enPath = "Schedule.Check drive before recording";
                        template.Add(si);

                        si = new SettingsItemDescription(group, "TimerScheduleUseSecondary", SettingsItemTypes.BOOLEAN, schCount);
                        si.Check = extSchConf.SecondChannel;
                        si.ruPath = "Расписание.Записывать альтернативный видеопоток";
                        si.enPath = "Schedule.Record alternate videostream";
                        template.Add(si);

                        si = new SettingsItemDescription(group, "TimerScheduleLocalRecord", multichannel ? SettingsItemTypes.BOOLEAN_ARRAY : SettingsItemTypes.BOOLEAN, schCount);
                        // For multichannel devices, the extSchConf array is assigned by reference
                        // rather than copied element by element.
                        if (multichannel)
                            si.multiCheck = extSchConf.RecordLocalStorage;
                        else
                            si.Check = extSchConf.RecordLocalStorage[0];
                        si.ruPath = "Расписание.Записывать видео на карту памяти";
                        si.enPath = "Schedule.Record video to memory card";
                        template.Add(si);

                        si = new SettingsItemDescription(group, "TimerScheduleMailRecord", multichannel ? SettingsItemTypes.BOOLEAN_ARRAY : SettingsItemTypes.BOOLEAN, schCount);
                        if (multichannel)
                            si.multiCheck = extSchConf.RecordEmail;
                        else
                            si.Check = extSchConf.RecordEmail[0];
                        si.ruPath = "Расписание.Отправлять видео на почту";
                        si.enPath = "Schedule.Send video to mail";
                        template.Add(si);

                        si = new SettingsItemDescription(group, "TimerScheduleFTPRecord", multichannel ? SettingsItemTypes.BOOLEAN_ARRAY : SettingsItemTypes.BOOLEAN, schCount);
                        if (multichannel)
                            si.multiCheck = extSchConf.RecordFTP;
                        else
                            si.Check = extSchConf.RecordFTP[0];
                        si.ruPath = "Расписание.Записывать видео на FTP";
                        si.enPath = "Schedule.Upload video to FTP";
                        template.Add(si);

                        // This keep-time item takes schCount as its count, while the record
                        // keep-time item above takes the length of its array.
                        si = new SettingsItemDescription(group, "TimerScheduleKeepTime", multichannel ? SettingsItemTypes.INT_ARRAY : SettingsItemTypes.INT, schCount);
                        si.ruPath = "Расписание.Время хранения видеозаписи";
                        si.enPath = "Schedule.Video record keep duration";
                        if (schCount == 1)
                            si.defval = extSchConf.KeepTimer[0];
                        else
                        {
                            for (int i = 0; i < extSchConf.KeepTimer.Length; i++)
                                si.multiVal[i] = extSchConf.KeepTimer[i];
                        }
                        si.maxval = 231;
                        template.Add(si);

                        // The record length list is built here too, after the storage items, and
                        // matched in the same way as in the camera branch.
                        si = new SettingsItemDescription(group, "RecordScheduleRecordTime", SettingsItemTypes.LIST, schCount);
                        si.ruPath = "Расписание.Длительность записи";
                        si.enPath = "Schedule.Record length";
                        si.SetValues(new string[] { "1", "5", "10", "15", "20", "25", "30", "60" });
                        for (int i = 0; i < 8; i++)
                        {
                            if (si.values[i] == extSchConf.GenRecordLength.ToString())
                            {
                                si.selvalIndex = i;
                                break;
                            }
                        }
                        template.Add(si);
                    }
                }
                // NVRs also take the timer schedule under "ServerSchedule" names, in addition to
                // the record schedule above.
                if (DeviceType == B900DeviceType.NVR)
                {
                    // NVRs make a second schedule request here. The extended values read below
                    // come from extSchConf as it stands after this call.
                    timerSchedule = GetSchedule(ScheduleTypes.TimerVideoSchedule);
                    if (timerSchedule != null)
                    {
                        // These items repeat the timer-branch items under "ServerSchedule" names,
                        // so an NVR shows both the record and the server schedule.
                        si = new SettingsItemDescription(group, "ServerSchedule", multichannel ? SettingsItemTypes.SCHEDULE_ARRAY : SettingsItemTypes.SCHEDULE, schCount);
                        if (multichannel)
                            si.multiVarObj = timerSchedule;
                        else
                            si.varObj = timerSchedule[0];
                        si.ruPath = "Расписание.Расписание записи";
                        si.enPath = "Schedule.Record schedule";
                        template.Add(si);

                        si = new SettingsItemDescription(group, "ServerScheduleOverwrite", SettingsItemTypes.BOOLEAN, schCount);
                        si.Check = extSchConf.GenOverwrite;
                        si.ruPath = "Расписание.Записывать поверх старого";
                        si.enPath = "Schedule.Overwrite old records";
                        template.Add(si);

                        si = new SettingsItemDescription(group, "ServerScheduleCheckDisk", SettingsItemTypes.BOOLEAN, schCount);
                        si.Check = extSchConf.CheckDisk;
                        si.ruPath = "Расписание.Проверять диск перед записью";
                        si.enPath = "Schedule.Check drive before recording";
                        template.Add(si);

                        si = new SettingsItemDescription(group, "ServerScheduleUseSecondary", SettingsItemTypes.BOOLEAN, schCount);
                        si.Check = extSchConf.SecondChannel;
                        si.ruPath = "Расписание.Записывать альтернативный видеопоток";
                        si.enPath = "Schedule.Record alternate videostream";
                        template.Add(si);

                        si = new SettingsItemDescription(group, "ServerScheduleLocalRecord", multichannel?SettingsItemTypes.BOOLEAN_ARRAY:SettingsItemTypes.BOOLEAN, schCount);
                        if (multichannel)
                            si.multiCheck = extSchConf.RecordLocalStorage;
                        else
                            si.Check = extSchConf.RecordLocalStorage[0];
                        si.ruPath = "Расписание.Записывать видео на карту памяти";
                        si.enPath = "Schedule.Record video to memory card";
                        template.Add(si);

                        si = new SettingsItemDescription(group, "ServerScheduleMailRecord", multichannel? SettingsItemTypes.BOOLEAN_ARRAY:SettingsItemTypes.BOOLEAN, schCount);
                        if(multichannel)
                            si.multiCheck = extSchConf.RecordEmail;
                        else
                            si.Check = extSchConf.RecordEmail[0];
                        si.ruPath = "Расписание.Отправлять видео на почту";
                        si.enPath = "Schedule.Send video to mail";
                        template.Add(si);

                        si = new SettingsItemDescription(group, "ServerScheduleFTPRecord", multichannel ? SettingsItemTypes.BOOLEAN_ARRAY : SettingsItemTypes.BOOLEAN, schCount);
                        if(multichannel)
                            si.multiCheck = extSchConf.RecordFTP;
                        else
                            si.Check = extSchConf.RecordFTP[0];
                        si.ruPath = "Расписание.Записывать видео на FTP";
                        si.enPath = "Schedule.Upload video to FTP";
                        template.Add(si);

                        si = new SettingsItemDescription(group, "ServerScheduleRecordTime", SettingsItemTypes.LIST, schCount);
                        // This item sets defval to the raw record length in addition to the list
                        // selection made by the loop below.
                        si.defval = extSchConf.GenRecordLength;
                        si.ruPath = "Расписание.Длительность записи";
                        si.enPath = "Schedule.Record length";
                        si.SetValues(new string[] { "1", "5", "10", "15", "20", "25", "30", "60" });
                        for (int i = 0; i < 8; i++)
                        {
                            if (si.values[i] == extSchConf.GenRecordLength.ToString())
                            {
                                si.selvalIndex = i;
                                break;
                            }
                        }
                        template.Add(si);

                        // For NVRs the keep-time item reuses the "TimerScheduleKeepTime" name and
                        // takes its count from the length of KeepTimer.
                        si = new SettingsItemDescription(group, "TimerScheduleKeepTime", multichannel ? SettingsItemTypes.INT_ARRAY : SettingsItemTypes.INT, (uint)extSchConf.KeepTimer.Length);
                        si.ruPath = "Расписание.Время хранения видеозаписи";
                        si.enPath = "Schedule.Video record keep duration";
                        if (schCount == 1)
                            si.defval = extSchConf.KeepTimer[0];
                        else
                        {
                            for (int i = 0; i < extSchConf.KeepTimer.Length; i++)
                                si.multiVal[i] = extSchConf.KeepTimer[i];
                        }
                        si.maxval = 231;
                        template.Add(si);
                    }
                }
                // Every device type except CAMERA gets the snapshot schedule.
                if (DeviceType != B900DeviceType.CAMERA)
                {
                    // Snapshot schedules are requested for every device type except CAMERA, NVRs
                    // included.
                    timerSnapSchedule = GetSchedule(ScheduleTypes.TimerSnapSchedule);
                    if (timerSnapSchedule != null)
                    {
                        si = new SettingsItemDescription(group, "ShootSchedule", multichannel ? SettingsItemTypes.SCHEDULE_ARRAY : SettingsItemTypes.SCHEDULE, schCount);
                        if (multichannel)
                            si.multiVarObj = timerSnapSchedule;
                        else
                            si.varObj = timerSnapSchedule[0];
                        si.ruPath = "Расписание.Расписание записи снимков";
                        si.enPath = "Schedule.Shoot record schedule";
                        template.Add(si);

                        si = new SettingsItemDescription(group, "ShootScheduleOverwrite", SettingsItemTypes.BOOLEAN, schCount);
                        // Snapshot overwrite has its own flag, ShootOverwrite, separate from the
                        // record overwrite flag.
                        si.Check = extSchConf.ShootOverwrite;
                        si.ruPath = "Расписание.Перезаписывать старые снимки";
                        si.enPath = "Schedule.Overwrite old shots";
                        template.Add(si);

                        // The count follows the length of KeepShoot. Single-channel devices read
                        // only entry 0.
                        si = new SettingsItemDescription(group, "ShootScheduleKeepTime", multichannel ? SettingsItemTypes.INT_ARRAY : SettingsItemTypes.INT, (uint)extSchConf.KeepShoot.Length);
                        si.ruPath = "Расписание.Длительность хранения снимков";
                        si.enPath = "Schedule.Shot keep duration";
                        if (schCount == 1)
                            si.defval = extSchConf.KeepShoot[0];
                        else
                        {
                            for (int i = 0; i < extSchConf.KeepShoot.Length; i++)
                                si.multiVal[i] = extSchConf.KeepShoot[i];
                        }
                        si.maxval = 231;
                        template.Add(si);


                        // Snapshot storage, mail and FTP flags mirror the record flags but read
                        // the Shoot arrays of extSchConf.
                        si = new SettingsItemDescription(group, "ShootScheduleLocalRecord", multichannel ? SettingsItemTypes.BOOLEAN_ARRAY : SettingsItemTypes.BOOLEAN, schCount);
                        if (multichannel)
                            si.multiCheck = extSchConf.ShootLocalStorage;
                        else
                            si.Check = extSchConf.ShootLocalStorage[0];
                        si.ruPath = "Расписание.Записывать снимки на карту памяти";
                        si.enPath = "Schedule.Record shots on memory card";
                        template.Add(si);

                        si = new SettingsItemDescription(group, "ShootScheduleMailRecord", multichannel ? SettingsItemTypes.BOOLEAN_ARRAY : SettingsItemTypes.BOOLEAN, schCount);
                        if (multichannel)
                            si.multiCheck = extSchConf.ShootEmail;
                        else
                            si.Check = extSchConf.ShootEmail[0];
                        si.ruPath = "Расписание.Отправлять снимки на почту";
                        si.enPath = "Schedule.Send shots to mail";
                        template.Add(si);


                        si = new SettingsItemDescription(group, "ShootScheduleFTPRecord", multichannel ? SettingsItemTypes.BOOLEAN_ARRAY : SettingsItemTypes.BOOLEAN, schCount);
                        if (multichannel)
                            si.multiCheck = extSchConf.ShootFTP;
                        else
                            si.Check = extSchConf.ShootFTP[0];
                        si.ruPath = "Расписание.Загружать снимки на FTP";
                        si.enPath = "Schedule.Upload shots to FTP";
                        template.Add(si);

                        // The interval is stored as a float and shown as an integer in hundredths.
                        // For example, 1.5 becomes 150, and maxval 999999 allows up to 9999.99.
                        si = new SettingsItemDescription(group, "ShootScheduleInterval", multichannel ? SettingsItemTypes.INT_ARRAY : SettingsItemTypes.INT,(uint)extSchConf.ShootInterval.Length);
                        // Convert.ToInt32 on a float rounds to the nearest integer, with halves
                        // going to the even one. For example, 0.125 becomes 12.5 and then 12.
                        if (multichannel)
                        {
                            for (int i = 0; i < extSchConf.ShootInterval.Length; i++)
                                si.multiVal[i] = Convert.ToInt32(extSchConf.ShootInterval[i] * 100f);
                        }
                        else
                            si.defval = Convert.ToInt32(extSchConf.ShootInterval[0] * 100f);

                        si.ruPath = "Расписание.Интервал между снимками";
                        si.enPath = "Schedule.Shot interval";
                        si.maxval = 999999;
                        template.Add(si);
                    }
                }
                #endregion Schedule
            }
            catch (Exception e)
            {
                // Any failure while building the template, including device errors and index
                // errors, is rethrown wrapped with the connection string. Partial results are
                // never returned.
                throw new CameraTemplateGettingException(this.conString, e);
            }
            // Reached only if no exception was thrown. The list then holds every item of every
            // section that returned data.
            return template;
        }                


    }
}
