/*
 * Supplies model-specific factory image defaults and reads and writes the camera's wired and
 * wireless network configuration. SetDefaultImageSet picks a default image set by model family,
 * applies it through SetImageOptions and returns it, and InitDefaultImageOptions fills two of the
 * preset objects it clones. GetLanConfig reads the wired settings into cachedLAN and
 * _curNetworkOptions. GetNetworkConfig uses that cache and the Wi-Fi cache to tell whether the
 * connection address belongs to the Wi-Fi interface, the LAN interface or neither, and stores the
 * answer in ConnMethod. SetNetworkConfig branches on ConnMethod and calls SetLanConfig, which
 * builds the SDK structure from the options, cachedLAN and _curNetworkOptions, writes it, marks
 * the LAN cache stale and reboots the camera.
 */
using System;
using System.Threading;


using Peldatro;
using VideoSource;
using Peldatro.Camera;
using System.Reflection.Emit;
using System.Xml.Serialization;
using System.Net;
using System.Net.Sockets;
using log4net;
using System.Diagnostics.CodeAnalysis;

namespace b900Cam
{
    public partial class  B900Cam : BSeriesBaseCamera
    {

        #region Methods

        /// <summary>
        /// "отмена" произведенных ранее действий - возврат к исходным значениям
        /// </summary>
        /// <returns>ImageOptions</returns>
        public override IAMImageOptions SetDefaultImageSet()
        {
            // opt is the fallback result. B1210-series models return before it is used, the
            // newer-family branch fills it from sensor defaults, and the switch replaces it in
            // every case except B130, which returns its own clone.
            b900ImageOptions opt = new b900ImageOptions();
            // B1210-series models, meaning CamModel is listed in B1210Series, get eleven fixed
            // constructor values and return at once. SetImageOptions is not called, so nothing is
            // written to the camera on this path.
            if (ExtensionMethods.ContainsIn(CamModel, B1210Series))
            {
                return new b900ImageOptions(50, 50, 50, 50, 50, 50, 50, 50, false, false, 0);
                
            }
            else if (IsNew2Model || IsBx710Series || this.DeviceType == B900DeviceType.B710 || DeviceType == B900DeviceType.B712 || IsIntercom || CamModel == B2250)
            {
                
                // Newer families take their defaults from the cached video-input configuration
                // _curVIDEO_IN_CFG_S, so that structure must already hold the camera's sensor
                // data. Each sensor default is passed through Scaling with 255 and 100 before it
                // is stored in opt.
                var c = _curVIDEO_IN_CFG_S;

                opt.Brightness = Scaling(c.struViSensor.byBrightnessDefault, 255, 100);
                opt.Saturation = Scaling(c.struViSensor.bySaturationDefault, 255, 100);
                opt.Acutance = Scaling(c.struViSensor.bySharpnessDefault, 255, 100);
                opt.Contrast = Scaling(c.struViSensor.byContrastDefault, 255, 100);
                // B710 and B712 read their colour defaults from the white-balance (Awb) fields of
                // the sensor structure; the other models in this branch read the plain colour
                // defaults.
                if (this.DeviceType == B900DeviceType.B710 || this.DeviceType == B900DeviceType.B712)
                {
                    opt.Blue = Scaling(c.struViSensor.byAwBblueDefault, 255, 100);
                    opt.Red = Scaling(c.struViSensor.byAwbRedDefault, 255, 100);
                    opt.Green = Scaling(c.struViSensor.byAwbGreenDefault, 255, 100);
                }
                else
                {
                    opt.Blue = Scaling(c.struViSensor.byBlueDefault, 255, 100);
                    opt.Red = Scaling(c.struViSensor.byRedDefault, 255, 100);
                    opt.Green = Scaling(c.struViSensor.byGreenDefault, 255, 100);
                }
                opt.Gamma = Scaling(c.struViSensor.byGammaDefault, 255, 100);
                opt.Hue = Scaling(c.struViSensor.byHueDefault, 255, 100);
                
                  
                
                
                // B1720 drops the sensor-derived values and replaces the whole set with constants.
                // The checks below still run, so a B1720 that also matches one of them gets those
                // overrides on top.
                if (CamModel==B1720)
                {
                    opt = new b900ImageOptions(50, 50, 50, 50, 50, 50, 50, 0, false, false, 0);
                }
                

                // Only one of the following overrides applies. Intercoms replace the whole set.
                // Bx710/B710, B712 and B2250 change only brightness, saturation, contrast, hue,
                // acutance and gamma to fixed sensor values, and keep red, green and blue as read
                // from the sensor.
                if (IsIntercom)
                {
                    opt = new b900ImageOptions(40, 44, 50, 52, 0, 0, 0, 0, false, false, 0);
                  
                }
                else if (IsBx710Series || this.DeviceType == B900DeviceType.B710)
                {
                    // These constants are passed through the same Scaling call as the sensor
                    // defaults above, so they end up on the same scale as the values they replace.
                    opt.Brightness = Scaling(140, 255, 100);
                    opt.Saturation = Scaling(140, 255, 100);
                    opt.Contrast = Scaling(128, 255, 100);
                    opt.Hue = Scaling(129, 255, 100);
                    opt.Acutance = Scaling(160, 255, 100);
                    opt.Gamma = Scaling(128, 255, 100);
                }
                else if (this.DeviceType == B900DeviceType.B712)
                {
                    opt.Brightness = Scaling(128, 255, 100);
                    opt.Saturation = Scaling(150, 255, 100);
                    opt.Contrast = Scaling(128, 255, 100);
                    opt.Hue = Scaling(128, 255, 100);
                    opt.Acutance = Scaling(200, 255, 100);
                    opt.Gamma = Scaling(147, 255, 100);
                }
                else if (CamModel == B2250)
                {

                    opt.Brightness = Scaling(128, 255, 100);
                    opt.Saturation = Scaling(128, 255, 100);
                    opt.Contrast = Scaling(128, 255, 100);
                    opt.Hue = Scaling(128, 255, 100);
                    opt.Acutance = Scaling(64, 255, 100);
                    opt.Gamma = Scaling(120, 255, 100);
                    
                }

                // curFlipOptions holds flip in its Hue field and mirror in its Brightness field. A
                // non-zero value turns the option on and zero turns it off, so the current
                // orientation is carried into the default set rather than reset.
                opt.Flip = curFlipOptions.Hue == 0 ? false : true;
                opt.Mirror = curFlipOptions.Brightness == 0 ? false : true;
                // PowerFreq takes the saturation value just computed; the B211xEX, B2750 and B3520
                // cases below repeat this assignment.
                opt.PowerFreq = opt.Saturation;
                // The set is applied to the camera before it is returned, and the same instance
                // that SetImageOptions received is returned.
                this.SetImageOptions(opt);
                              

                return opt;
            }

            // Older families choose a preset by DeviceType. The four-argument constructor receives
            // brightness, hue, saturation and contrast, in that order, taken from the preset.
            switch (this.DeviceType)
            {
                case B900DeviceType.B1210:
                    opt = new b900ImageOptions(this.DefaultImageSet.Brightness,
                                                    this.DefaultImageSet.Hue,
                                                    this.DefaultImageSet.Saturation,
                                                    this.DefaultImageSet.Contrast);
                    this.SetImageOptions(opt);
                    break;
                // Both server device types share DefaultServerImageSet.
                case B900DeviceType.B1120_B211x:
                case B900DeviceType.B7510_B7512:
                    opt = new b900ImageOptions(this.DefaultServerImageSet.Brightness,
                                                    this.DefaultServerImageSet.Hue,
                                                    this.DefaultServerImageSet.Saturation,
                                                    this.DefaultServerImageSet.Contrast);
                    this.SetImageOptions(opt);
                    break;
                case B900DeviceType.B211xEX:
                    // MegaDefaultImageSet is filled by InitDefaultImageOptions. This case works on
                    // its Clone() and adds the current flip and mirror state and PowerFreq before
                    // applying it.
                    opt = (b900ImageOptions)this.MegaDefaultImageSet.Clone();
                    opt.Flip = curFlipOptions.Hue == 0 ? false : true;
                    opt.Mirror = curFlipOptions.Brightness == 0 ? false : true;
                    opt.PowerFreq = opt.Saturation;
                    this.SetImageOptions(opt);
                    break;
                case B900DeviceType.B2750_B2970_B2770_C024I_C024L:
                    // The B2750/B2970 family uses the four basic values of DefaultB2970ImageSet,
                    // plus the current flip and mirror state.
                    opt = new b900ImageOptions(this.DefaultB2970ImageSet.Brightness,
                                                    this.DefaultB2970ImageSet.Hue,
                                                    this.DefaultB2970ImageSet.Saturation,
                                                    this.DefaultB2970ImageSet.Contrast);
                    opt.Flip = curFlipOptions.Hue == 0 ? false : true;
                    opt.Mirror = curFlipOptions.Brightness == 0 ? false : true;
                    opt.PowerFreq = opt.Saturation;
                    this.SetImageOptions(opt);
                    break;
                case B900DeviceType.B130:
                    // B130 passes one Clone() of its preset to SetImageOptions and returns the
                    // result of a second Clone() call. It skips the shared return at the end and,
                    // unlike its neighbours, adds no flip, mirror or PowerFreq.
                    this.SetImageOptions((IAMImageOptions)this.B130DefaultImageSet.Clone());
                    return (IAMImageOptions)this.B130DefaultImageSet.Clone();
                case B900DeviceType.B3520:
                    // B3520 builds its set from Default3512ImageSet and then adds flip, mirror and
                    // PowerFreq the same way as the B2750 case.
                    opt = new b900ImageOptions(this.Default3512ImageSet.Brightness,
                                                    this.Default3512ImageSet.Hue,
                                                    this.Default3512ImageSet.Saturation,
                                                    this.Default3512ImageSet.Contrast);
                    opt.Flip = curFlipOptions.Hue == 0 ? false : true;
                    opt.Mirror = curFlipOptions.Brightness == 0 ? false : true;
                    opt.PowerFreq = opt.Saturation;
                    this.SetImageOptions(opt);
                     break;
                // Unknown and unlisted device types fall back to DefaultImageSet, the same preset
                // B1210 uses.
                case B900DeviceType.B900DeviceType_Unknown:
                default:
                    opt = new b900ImageOptions(this.DefaultImageSet.Brightness,
                                                    this.DefaultImageSet.Hue,
                                                    this.DefaultImageSet.Saturation,
                                                    this.DefaultImageSet.Contrast);
                    this.SetImageOptions(opt);
                    break;
            }
            
            return opt;
        }

        /// <summary>
        /// Fills the MegaDefaultImageSet and B130DefaultImageSet presets. The B211xEX and B130
        /// cases of SetDefaultImageSet clone these objects, so the values set here are what those
        /// models get back.
        /// </summary>
        private void InitDefaultImageOptions()
        {
            this.MegaDefaultImageSet.Acutance = 100;
            // Math.Round(53.0, 0) is 53, so blue, red and green all become 53.
            this.MegaDefaultImageSet.Blue = (byte)Math.Round(53.0000000, 0);
            this.MegaDefaultImageSet.Red = (byte)Math.Round(53.0000000, 0);
            this.MegaDefaultImageSet.Green = (byte)Math.Round(53.0000000, 0);
            this.MegaDefaultImageSet.Brightness = 27;
            this.MegaDefaultImageSet.Contrast = 0;
            this.MegaDefaultImageSet.Gamma = 20;
            this.MegaDefaultImageSet.Saturation = 72;
           
            // B130 values are given on a 0..255 scale and converted to percent. BLC 10*100/255 =
            // 3.92 rounds to 4, blue 130*100/255 = 50.98 rounds to 51, and red 153*100/255 = 60
            // exactly.
            this.B130DefaultImageSet.BLC = (byte)Math.Round(10.0 * 100 / 255, 0);
            this.B130DefaultImageSet.Blue = (byte)Math.Round(130.0 * 100 / 255, 0);
            this.B130DefaultImageSet.Red = (byte)Math.Round(153.0 * 100 / 255, 0);
            this.B130DefaultImageSet.BLCFlag = false;
            this.B130DefaultImageSet.WDRFlag = false;
            this.B130DefaultImageSet.AWBFlag = false;

        }
        /// <summary>
        /// Получение настроек сети камеры
        /// </summary>
        /// <returns>Параметры (IP-адрес, настройки сетевых серверов) </returns>
        public override IAMNetworkOptions GetNetworkConfig()
        {
            // Only an Admin session gets network settings. Any other level returns null rather
            // than throwing, unlike SetNetworkConfig, which throws for non-admins.
            if (this.securityLevel != UserSecurityLevelType.Admin) return null;
            VideoSource.IAMNetworkOptions opt = null;
            // Each cache is refreshed when it is missing or invalidated. SetLanConfig sets
            // invalidateLAN after a successful write, so the next call here reads the camera
            // again.
            if (cachedLAN == null || invalidateLAN)GetLanConfig();
            if (this.cachedWifi == null || this.invalidateWifi) this.GetWifiConfig();

            var assumedIP = true;
            string cameraIP = "";
            // проверка на IP
            foreach (var ch in this.conString.ip)
            {
                if (!char.IsNumber(ch) && !char.IsPunctuation(ch)) 
                    assumedIP = false;
            } // конец проверки на IP

            if (!assumedIP)
            {
                // A host name is resolved through DNS, and the first returned address serves as
                // the camera IP for the comparisons below.
                var ips = Dns.GetHostAddresses(this.conString.ip);
                cameraIP = ips[0].ToString();

            }
            else
            { 
                cameraIP = this.conString.ip; 
            }

            // The resolved address picks the connection method. Equal to the Wi-Fi IP means WIFI,
            // equal to the LAN IP means LAN, and anything else means the camera is reached through
            // another address, recorded as LAN_IN_WIFI. Wi-Fi is checked first, so if both
            // interfaces report the same IP the result is WIFI.
            if (cameraIP == this.cachedWifi.IP)
            {
                this.ConnMethod = ConnectionMethods.WIFI;
                // Even on Wi-Fi the result starts from a clone of the LAN options. Ports, DDNS,
                // PPPoE and multicast come from the LAN read, and only IP, gateway, subnet and DNS
                // come from the Wi-Fi cache.
                opt =(IAMNetworkOptions)((NetworkOptions)this.cachedLAN).Clone();
                opt.IP = this.cachedWifi.IP; 
                opt.Gateway = this.cachedWifi.Gateway;
                opt.Subnet = this.cachedWifi.Subnet;
                opt.DNS = this.cachedWifi.DNS;

                // NetworkSettings is updated to match. In the Wi-Fi case its MAC also comes from
                // the Wi-Fi cache, while the LAN branches leave MAC as it was.
                networkSettings.conString.ip = this.cachedWifi.IP;
                this.NetworkSettings.Gateway = this.cachedWifi.Gateway;
                this.NetworkSettings.Mask = this.cachedWifi.Subnet;
                this.NetworkSettings.MACAddress = this.cachedWifi.MAC;
                this.NetworkSettings.DNS = this.cachedWifi.DNS;

                // Ports come from the cloned LAN options in every branch; Convert.ToUInt16 throws
                // if a value does not fit an unsigned 16-bit number.
                this.NetworkSettings.Port = Convert.ToUInt16(opt.DataPort);
                this.NetworkSettings.WebPort = Convert.ToUInt16(opt.WebPort);
                this.NetworkSettings.networkFilled = true;

  
            }
            else if (cameraIP == this.cachedLAN.IP)
            {
                this.ConnMethod = ConnectionMethods.LAN;
                opt = (IAMNetworkOptions)((NetworkOptions)this.cachedLAN).Clone();

                networkSettings.conString.ip = this.cachedLAN.IP;               
                this.NetworkSettings.Gateway = opt.Gateway;
                this.NetworkSettings.Mask = opt.Subnet;
                this.NetworkSettings.DNS = opt.DNS;
                this.NetworkSettings.Port = Convert.ToUInt16(opt.DataPort);
                this.NetworkSettings.WebPort = Convert.ToUInt16(opt.WebPort);
                this.NetworkSettings.networkFilled = true; 
            }
            else // это прокси, камера за роутером
            {
                // In this case NetworkSettings records the camera's own LAN address, not the
                // address the connection string actually uses.
                this.ConnMethod = ConnectionMethods.LAN_IN_WIFI;

                opt = (IAMNetworkOptions)((NetworkOptions)this.cachedLAN).Clone();
                networkSettings.conString.ip = this.cachedLAN.IP;
                this.NetworkSettings.Gateway = opt.Gateway;
                this.NetworkSettings.Mask = opt.Subnet;
                this.NetworkSettings.DNS = opt.DNS;
                this.NetworkSettings.Port = Convert.ToUInt16(opt.DataPort);
                this.NetworkSettings.WebPort = Convert.ToUInt16(opt.WebPort);
                this.NetworkSettings.networkFilled = true;
            }



            // opt is null only on the non-admin return above, because each branch assigns it.
            return opt;
        }
        /// <summary>
        /// Установка параметров сети камеры
        /// </summary>
        /// <param name="opt"> Структура, хранящая параметры сети </param>
        /// <returns> Код ошибки </returns>
        public override VideoSource.HHERR_CODE SetNetworkConfig(VideoSource.IAMNetworkOptions opt)
        {
            // Below Admin this throws PermissionRestrictionException instead of returning an error
            // code.
            if (this.securityLevel < UserSecurityLevelType.Admin)
                throw new PermissionRestrictionException(this._conString);

            // ConnMethod decides which interface is written, so an undetermined method is resolved
            // first by reading the current configuration.
            if (this.ConnMethod==ConnectionMethods.UNDEFINED)
            {
                GetNetworkConfig();
            }

            var generalResult = VideoSource.HHERR_CODE.ERR_OK;
            var assumedIP = true;
            string address = "";
            foreach (var ch in this.conString.ip)
            {
                if (!char.IsNumber(ch) && !char.IsPunctuation(ch)) assumedIP = false;
            }

            // Only host names are resolved. For a numeric address, address stays empty, and the
            // LAN_IN_WIFI fallback below reads it only when the address is not numeric.
            if (!assumedIP)
            {
                var ips = Dns.GetHostAddresses(this.conString.ip);
                address = ips[0].ToString();

            }


            // For LAN the full settings are written. When the connection string is numeric,
            // SetLanConfig itself updates conString.ip, so the block after the call deals only
            // with host names.
            if (this.ConnMethod == ConnectionMethods.LAN)
            {
                generalResult = SetLanConfig(opt, true);

                // For a host name with DDNS on, a non-empty domain that differs from the current
                // host becomes the new connection host. An empty domain switches the connection to
                // opt.IP, and a domain equal to the current host leaves it unchanged. With DDNS
                // off, the connection switches to opt.IP.
                if (!assumedIP)
                    if (opt.DDNSOn) 
                        if (opt.DDNSDomainName != this.conString.ip && opt.DDNSDomainName != "")
                        this.conString.ip = opt.DDNSDomainName;
                    else { if (opt.DDNSDomainName == "") this.conString.ip = opt.IP; }
                    else this.conString.ip = opt.IP;
            
            }
            else if (this.ConnMethod == ConnectionMethods.LAN_IN_WIFI)
            {
                // The rules are the same as for LAN, except that the fallback is the address
                // resolved from the current host name rather than opt.IP, since in this mode the
                // camera's LAN IP is not the address the client connects to.
                generalResult = SetLanConfig(opt, true);
                if (!assumedIP)
                    if (opt.DDNSOn)
                        if (opt.DDNSDomainName != this.conString.ip && opt.DDNSDomainName !="")
                            this.conString.ip = opt.DDNSDomainName;
                        else { if (opt.DDNSDomainName == "") this.conString.ip = address; }
                    else this.conString.ip = address;
            } 
            else
            {
                // Over Wi-Fi the new addressing goes to the Wi-Fi interface. wifiOpt takes IP,
                // gateway, DNS and subnet from opt, while SetLanConfig with fullSettings false
                // keeps the cached LAN addressing and writes only ports, DHCP, MAC, DDNS, PPPoE
                // and the other shared fields.
                var wifiOpt = new Peldatro.BSeries.CamSettings.WifiConfig();
                
                wifiOpt.IP = opt.IP;
                wifiOpt.Gateway = opt.Gateway;
                wifiOpt.DNS = opt.DNS;
                wifiOpt.Subnet = opt.Subnet;

                generalResult = SetLanConfig(opt, false);

                // The reconnect event is reset before the reboot so that the wait below does not
                // return on an earlier signal. Any exception from RebootCam is swallowed, and the
                // wait gives up after 90000 ms (90 s) even if no reconnect arrives.
                awaitReconnectEvent.Reset();
                try {  RebootCam(this.RebootInterval); }
                catch { }
                this.awaitReconnectEvent.Wait(90000);

                // generalResult is overwritten here, so the method returns the Wi-Fi write's code,
                // and the SetLanConfig result above is not reported.
                generalResult = SetWifiConfig(wifiOpt, false);

                // For a host name, the connection moves to the DDNS domain when DDNS is on and the
                // domain is non-empty and different from the current host. In every other case it
                // moves to the new Wi-Fi IP.
                if (!assumedIP)
                    if (opt.DDNSOn)
                        if (opt.DDNSDomainName != this.conString.ip && opt.DDNSDomainName != "")
                            this.conString.ip = opt.DDNSDomainName;
                        else this.conString.ip = wifiOpt.IP;
                    else this.conString.ip = wifiOpt.IP;
            
            }

            return generalResult;
        }

        /// <summary>
        /// Получение параметров LAN
        /// </summary>
        /// <returns>Параметры LAN</returns>
        public VideoSource.IAMNetworkOptions GetLanConfig()
        {
            // Non-admin sessions get null without any SDK call.
            if (this.securityLevel != UserSecurityLevelType.Admin) return null;
            bool connectionPerformed = false;
            // If the camera was not connected, this call connects by itself, and the finally block
            // disconnects again, so the caller's connection state is left as it was. A failed
            // Connect throws.
            if (this.status != VideoSource.ConStatus.Connected)
            {
                if (this.Connect() != VideoSource.HHERR_CODE.ERR_OK)
                    throw new CameraParamsReceptionException(this.conString, "NetworkConfig", "");
                else connectionPerformed = true;
            }

            // A zero logon handle means there is no usable session even after connecting.
            if (_hLogon == IntPtr.Zero)
                throw new CameraParamsReceptionException(this.conString, "NetworkConfig", "");
                
            VideoSource.NetworkOptions opt = new VideoSource.NetworkOptions();
            // res starts as an error code, so a failure before any SDK call leaves a non-OK
            // result.
            VideoSource.HHERR_CODE res = VideoSource.HHERR_CODE.HHERR_NET_SOCKET_INNER_ERR;
            
            try
            {
                // Two SDK commands are used. Newer models use HH_CONFIG_NETCFG_NEW into
                // DVS_Parameter_New, and older ones use HHCMD_GET_ALL_PARAMETER for the
                // connection's channel, returned as an object and cast to DVS_Parameter. Both
                // paths map the same sysNet fields into opt.
                if (IsNewModel)
                {
                    Peldatro.BSeries.CamSettings.DVS_Parameter_New curParams;
                    //init structure
                    curParams = new Peldatro.BSeries.CamSettings.DVS_Parameter_New();
                    res = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_GetServerConfig_New(_hLogon, Peldatro.BSeries.CamSettings.HHCMD_NET.HH_CONFIG_NETCFG_NEW, out curParams);
                    //fill inner structures if possible
                    if (res == VideoSource.HHERR_CODE.ERR_OK)
                    {
                        //fill general settings...
                        opt.IP = VideoSource.ToolsClass.IntToIP(curParams.sysNet.IPAddr);
                        opt.Subnet = VideoSource.ToolsClass.IntToIP(curParams.sysNet.SubNetMask);
                        opt.Gateway = VideoSource.ToolsClass.IntToIP(curParams.sysNet.GateWay);
                        opt.DataPort = curParams.sysNet.ComPortNo;
                        opt.WebPort = curParams.sysNet.WebPortNo;
                        opt.MAC = curParams.sysNet.RT8139MAC;
                        opt.DNS = VideoSource.ToolsClass.IntToIP(curParams.sysNet.DNSHostIP);
                        opt.DNS2 = VideoSource.ToolsClass.IntToIP(curParams.sysNet.DdnsIP2);

                        //fill DDNS Settings...
                        opt.DDNSProvider = VideoSource.ToolsClass.ByteToStr(curParams.sysNet.DdnsIP);
                        opt.DDNSRegname = VideoSource.ToolsClass.ByteToStr(curParams.sysNet.DdnsName);
                        opt.DDNSPass = VideoSource.ToolsClass.ByteToStr(curParams.sysNet.DdnsPass);
                        //Multicast
                        opt.MulticastIP = VideoSource.ToolsClass.IntToIP(curParams.sysNet.MultiCastIPAddr);
                        opt.MulticastPort = curParams.sysNet.MultiCastPortNo;
                        opt.DDNSServerPort = curParams.sysNet.DdnsPortNo;
                        //unlisted parameters...
                        opt.DDNSDomainName = VideoSource.ToolsClass.ByteToStr(curParams.sysNet.sysByname);

                        // DdnsOpen is zero for off and non-zero for on. Only the older path below
                        // also keeps the raw value in DDNSSelection, which SetLanConfig writes
                        // back.
                        if (curParams.sysNet.DdnsOpen == 0)
                        {
                            opt.DDNSOn = false;
                        }
                        else
                        {
                            opt.DDNSOn = true;
                        }


                        opt.DDNSDataPort = curParams.sysNet.DdnsMapDataPort;
                        opt.DDNSWebPort = curParams.sysNet.DdnsMapWebPort;
                        //pppoe
                        if (curParams.sysNet.PppoeOpen == 0) { opt.PPPOEOn = false; } else { opt.PPPOEOn = true; }
                        opt.PPPOEIP = VideoSource.ToolsClass.IntToIP(curParams.sysNet.PppoeIPAddr);
                        opt.PPPOERetries = curParams.sysNet.PppoeTimes;
                        opt.PPPOELogin = VideoSource.ToolsClass.ByteToStr(curParams.sysNet.PppoeName);
                        opt.PPPOEPwd = VideoSource.ToolsClass.ByteToStr(curParams.sysNet.PppoePass);


                        // The raw structure is kept so that SetLanConfig can copy fields that
                        // IAMNetworkOptions does not carry, and can use its MAC when the options
                        // have none.
                        _curNetworkOptions = curParams.sysNet;
                    }
                }
                else
                {
                    object curParams = null;
                    res = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_GetServerConfig(_hLogon, Peldatro.BSeries.CamSettings.HHCMD_NET.HHCMD_GET_ALL_PARAMETER, this.conString.channel, out curParams);

                    if (res == VideoSource.HHERR_CODE.ERR_OK)
                    {

                        //fill general settings...
                        Peldatro.BSeries.CamSettings.DVS_Parameter p = (Peldatro.BSeries.CamSettings.DVS_Parameter)curParams;
                        opt.IP = VideoSource.ToolsClass.IntToIP(p.sysNet.IPAddr);
                        opt.Subnet = VideoSource.ToolsClass.IntToIP(p.sysNet.SubNetMask);
                        opt.Gateway = VideoSource.ToolsClass.IntToIP(p.sysNet.GateWay);
                        opt.DataPort = p.sysNet.ComPortNo;
                        opt.WebPort = p.sysNet.WebPortNo;
                        opt.MAC = p.sysNet.RT8139MAC;
                        opt.DNS = VideoSource.ToolsClass.IntToIP(p.sysNet.DNSHostIP);
                        opt.DNS2 = VideoSource.ToolsClass.IntToIP(p.sysNet.DdnsIP2);

                        //fill DDNS Settings...
                        opt.DDNSProvider = VideoSource.ToolsClass.ByteToStr(p.sysNet.DdnsIP);
                        opt.DDNSRegname = VideoSource.ToolsClass.ByteToStr(p.sysNet.DdnsName);
                        opt.DDNSPass = VideoSource.ToolsClass.ByteToStr(p.sysNet.DdnsPass);
                        //Multicast
                        opt.MulticastIP = VideoSource.ToolsClass.IntToIP(p.sysNet.MultiCastIPAddr);
                        opt.MulticastPort = p.sysNet.MultiCastPortNo;
                        opt.DDNSServerPort = p.sysNet.DdnsPortNo;
                        //unlisted parameters...
                        opt.DDNSDomainName = VideoSource.ToolsClass.ByteToStr(p.sysNet.sysByname);

                        if (p.sysNet.DdnsOpen == 0)
                        {
                            opt.DDNSOn = false;
                        }
                        else
                        {
                            opt.DDNSOn = true;
                            // Storing the non-zero DdnsOpen value lets SetLanConfig write the same
                            // provider selection back instead of the default 1.
                            opt.DDNSSelection = (byte)p.sysNet.DdnsOpen;
                        }
                        

                        opt.DDNSDataPort = p.sysNet.DdnsMapDataPort;
                        opt.DDNSWebPort = p.sysNet.DdnsMapWebPort;
                        //pppoe
                        if (p.sysNet.PppoeOpen == 0) { opt.PPPOEOn = false; }else { opt.PPPOEOn = true; }
                        opt.PPPOEIP = VideoSource.ToolsClass.IntToIP(p.sysNet.PppoeIPAddr);
                        opt.PPPOERetries = p.sysNet.PppoeTimes;
                        opt.PPPOELogin = VideoSource.ToolsClass.ByteToStr(p.sysNet.PppoeName);
                        opt.PPPOEPwd = VideoSource.ToolsClass.ByteToStr(p.sysNet.PppoePass);

                        _curNetworkOptions = p.sysNet;
                   }
                }

                // On success the cache is refreshed and invalidateLAN is cleared. The caller gets
                // Clone() of the cached object rather than the cached instance itself.
                if (res == VideoSource.HHERR_CODE.ERR_OK)
                {
                    opt.Protocol = Protocol;
                    this.invalidateLAN = false;
                    this.cachedLAN = opt;
                    return (VideoSource.IAMNetworkOptions)opt.Clone();
                }
            }
            catch (System.Threading.ThreadAbortException tabort)
            {
                // ThreadAbortException is rethrown directly so that the general handler below does
                // not wrap it.
                throw tabort;
            }
            catch (Exception exc)
            {
                // Any other failure, including an invalid cast of the old-model structure, becomes
                // CameraParamsReceptionException for NetworkConfig.
                throw new CameraParamsReceptionException(this.conString, "NetworkConfig", exc, "");
            }
            finally
            {
                // Disconnects only when this call made the connection.
                if (connectionPerformed)
                    Disconnect();
            }

            // A non-OK SDK result reaches this point and is raised as an exception, so an SDK
            // error never comes back as null.
            if (res != VideoSource.HHERR_CODE.ERR_OK)
                throw new CameraParamsReceptionException(this.conString, "NetworkConfig", "");
            else return null;
        }
        /// <summary>
        /// Установка параметров LAN
        /// </summary>
        /// <param name="opt">Параметры LAN</param>
        /// <returns>Целочисленный код ошибки. В случае удачи - VideoSource.HHERR_CODE.ERR_OK</returns>
        /// 
        private VideoSource.HHERR_CODE SetLanConfig(VideoSource.IAMNetworkOptions opt,bool fullSettings)
        {
            // Same connect-and-restore pattern as GetLanConfig, but failures here throw
            // CameraParamsSetException.
            bool connectionPerformed = false;
            if (this.status != VideoSource.ConStatus.Connected)
            {
                if (this.Connect() != VideoSource.HHERR_CODE.ERR_OK)
                    throw new CameraParamsSetException(this.conString, "SysConfig");
                else connectionPerformed = true;
            }
            if (_hLogon == IntPtr.Zero)throw new CameraParamsSetException(this.conString, "SysConfig");

            // ConnMethod and the LAN cache must be known before the structure is built. The
            // address fallbacks below read cachedLAN, and the update block reads ConnMethod.
            // GetNetworkConfig may itself refresh cachedLAN.
            if (this.ConnMethod == ConnectionMethods.UNDEFINED)
                GetNetworkConfig();

            if (cachedLAN == null || invalidateLAN)
                GetLanConfig();

            // The numeric-address check decides below whether conString.ip is replaced after a
            // successful write.
            bool assumedIP = true;
            foreach (var ch in this.conString.ip)
            {
                if (!char.IsNumber(ch) && !char.IsPunctuation(ch)) assumedIP = false;
            }

            try
            {

                /*NetSetting*/
                Peldatro.BSeries.CamSettings.NET_CONFIG p = new Peldatro.BSeries.CamSettings.NET_CONFIG();
                //основные сетевые параметры
                p.ComPortNo = (UInt16)opt.DataPort;
                // Each string is cut to its field length, 17 for passwords and 33 for names, and
                // copied into a new fixed-size array, so an empty string leaves the array all
                // zero. A null string throws, and the catch below turns that into
                // CameraParamsSetException.
                p.DdnsPass = new byte[17];
                byte[] str = VideoSource.ToolsClass.StrToByte(opt.DDNSPass.Substring(0, Math.Min(opt.DDNSPass.Length, 17)));
                Array.Copy(str, p.DdnsPass, str.Length);


                p.DdnsIP = new byte[33];
                str = VideoSource.ToolsClass.StrToByte(opt.DDNSProvider.Substring(0, Math.Min(opt.DDNSProvider.Length, 33)));
                Array.Copy(str, p.DdnsIP, str.Length);


                p.DdnsName = new byte[33];
                str = VideoSource.ToolsClass.StrToByte(opt.DDNSRegname.Substring(0, Math.Min(opt.DDNSRegname.Length, 33)));
                Array.Copy(str, p.DdnsName, str.Length);

                p.PppoeName = new byte[33];
                str = VideoSource.ToolsClass.StrToByte(opt.PPPOELogin.Substring(0, Math.Min(opt.PPPOELogin.Length, 33)));
                Array.Copy(str, p.PppoeName, str.Length);

                p.PppoePass = new byte[17];
                str = VideoSource.ToolsClass.StrToByte(opt.PPPOEPwd.Substring(0, Math.Min(opt.PPPOEPwd.Length, 17)));
                Array.Copy(str, p.PppoePass, str.Length);

                if (fullSettings)
                {
                    if (opt.IP != "" && opt.IP != "..." && opt.IP != "0.0.0.0")
                    { p.IPAddr = VideoSource.ToolsClass.IPtoInt(opt.IP); }
                    else { p.IPAddr = VideoSource.ToolsClass.IPtoInt(cachedLAN.IP); }
                        

                    if (opt.Gateway != "" && opt.Gateway != "..." && opt.Gateway != "0.0.0.0")
                    { p.GateWay = VideoSource.ToolsClass.IPtoInt(opt.Gateway); }
                    else { p.GateWay = VideoSource.ToolsClass.IPtoInt(cachedLAN.Gateway); }

                    //Новые настройки:

                    if (opt.Subnet != "" && opt.Subnet != "..." && opt.Subnet !="0.0.0.0")
                    { p.SubNetMask = VideoSource.ToolsClass.IPtoInt(opt.Subnet); }
                    else { p.SubNetMask = VideoSource.ToolsClass.IPtoInt(cachedLAN.Subnet); }



                    if (opt.DNS != "" && opt.DNS != "...")
                    { p.DNSHostIP = VideoSource.ToolsClass.IPtoInt(opt.DNS); }
                    else { p.DNSHostIP = VideoSource.ToolsClass.IPtoInt(cachedLAN.DNS); }

                }
                else
                {
                    // Without fullSettings the LAN addressing is rewritten unchanged from the
                    // cache; SetNetworkConfig uses this when the new address is meant for the
                    // Wi-Fi interface.
                    p.IPAddr = VideoSource.ToolsClass.IPtoInt(cachedLAN.IP);
                    p.GateWay = VideoSource.ToolsClass.IPtoInt(cachedLAN.Gateway);
                    p.SubNetMask = VideoSource.ToolsClass.IPtoInt(cachedLAN.Subnet);
                    p.DNSHostIP = VideoSource.ToolsClass.IPtoInt(cachedLAN.DNS);
                }
                // DHCP is written as 1 when on and 0 when off.
                if (opt.DHCPOn) p.DHCP = 1;
                else p.DHCP = 0;
                

                
                //mac
                if (opt.MAC != null)
                    p.RT8139MAC = opt.MAC;
                else
                    p.RT8139MAC = _curNetworkOptions.RT8139MAC;

                //The other possible settings
                p.DdnsIP2 = VideoSource.ToolsClass.IPtoInt(opt.DNS2);//alter DNS

                // DNS2, the multicast address and the PPPoE address are converted without the
                // empty or "..." fallback used for the main addresses.
                p.MultiCastIPAddr = VideoSource.ToolsClass.IPtoInt(opt.MulticastIP);



                p.WebPortNo = (ushort)opt.WebPort;
                

                p.DdnsPortNo = (ushort)opt.DDNSServerPort;

                // Convert.ToUInt16 throws when a DDNS port cannot be represented as an unsigned
                // 16-bit number, and the catch below wraps that error.
                p.DdnsMapDataPort = Convert.ToUInt16(opt.DDNSDataPort);
                p.DdnsMapWebPort = Convert.ToUInt16(opt.DDNSWebPort);

                
                // DdnsOpen takes the stored provider selection when one is known and 1 otherwise.
                // For example, DDNSOn with DDNSSelection 0 writes 1, and DDNSOn false writes 0
                // whatever the selection.
                if (opt.DDNSOn)
                { if(opt.DDNSSelection != 0) p.DdnsOpen = opt.DDNSSelection; else p.DdnsOpen = 1; } 
                else p.DdnsOpen = 0;
                

                p.MultiCastPortNo = (UInt16)opt.MulticastPort;

                //0设置(默认)  1检查PPPOE是否启用...
                if (opt.PPPOEOn)p.PppoeOpen = 1;
                else p.PppoeOpen =0;


                p.PppoeIPAddr = VideoSource.ToolsClass.IPtoInt(opt.PPPOEIP);

                //PPPOE 重试次数
                p.PppoeTimes = (byte)opt.PPPOERetries;

                //DDNS域名
                p.sysByname = new byte[33];
                // The DDNS domain name is cut to 33 characters in the same way as the strings
                // above.
                str = VideoSource.ToolsClass.StrToByte(opt.DDNSDomainName.Substring(0, Math.Min(opt.DDNSDomainName.Length, 33)));
                Array.Copy(str, p.sysByname, str.Length);




                //----------------------------------------------
                //автозаполнения
                p.ConnectCenter = _curNetworkOptions.ConnectCenter;
                // ConnectCenter and the fields below are not part of IAMNetworkOptions. They are
                // copied from _curNetworkOptions, the last structure GetLanConfig read, so the
                // write keeps them as the camera reported them.
                p.ConnectCenterPort = _curNetworkOptions.ConnectCenterPort;
                p.ConnectCenterIP = _curNetworkOptions.ConnectCenterIP;
                p.tcpSendInterval = _curNetworkOptions.tcpSendInterval;
                p.udpSendInterval = _curNetworkOptions.udpSendInterval;
                p.CapturePort = _curNetworkOptions.CapturePort;
                p.CaptureMode = _curNetworkOptions.CaptureMode;     
                p.DdnsPortNo2 = _curNetworkOptions.DdnsPortNo2;         //mydomain服务器端口号
                p.domainSetState = _curNetworkOptions.domainSetState;
                p.PacketMTU = _curNetworkOptions.PacketMTU;

                //-------------------------------------------------




                VideoSource.HHERR_CODE res = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_SetServerConfig(this.hLogon, Peldatro.BSeries.CamSettings.HHCMD_NET.HH_CONFIG_NETCFG, p, 0);
                

                // On success the local state is brought in line before the reboot. A non-OK code
                // skips all of this and is returned without an exception.
                if (res == VideoSource.HHERR_CODE.ERR_OK)
                {
                    //Здесь нужно изменить сразу все записи: conString, networkOptions, cachedLan....
                    if (this.ConnMethod == ConnectionMethods.LAN || this.ConnMethod == ConnectionMethods.LAN_IN_WIFI)
                    {
                            // conString.ip changes only for a valid new IP on a direct LAN
                            // connection with a numeric address. Host names are handled by
                            // SetNetworkConfig, and in LAN_IN_WIFI the client keeps the address it
                            // already uses. Ports are updated for both LAN methods.
                            if (opt.IP != "" && opt.IP != "..." && opt.IP != "0.0.0.0") 
                            {
                                if (assumedIP && this.ConnMethod == ConnectionMethods.LAN)
                                {
                                    this.conString.ip = opt.IP;
                                }
                            }
                        this.conString.port = Convert.ToUInt16(opt.DataPort);
                        this.conString.HttpPort = Convert.ToUInt16(opt.WebPort);

                        if (opt.IP != "" && opt.IP != "..." && opt.IP != "0.0.0.0") this.NetworkSettings.conString.ip = opt.IP;
                        if (opt.Subnet != "" && opt.Subnet != "..." && opt.Subnet != "0.0.0.0") this.NetworkSettings.Mask = opt.Subnet;
                        if (opt.Gateway != "" && opt.Gateway != "..." && opt.Gateway != "0.0.0.0") this.NetworkSettings.Gateway = opt.Gateway;
                        if (opt.DNS != "" && opt.DNS != "...") this.NetworkSettings.DNS = opt.DNS;
                        this.NetworkSettings.Port = Convert.ToUInt16(opt.DataPort);
                        this.NetworkSettings.networkFilled = true;
                    
                    }
                    // The web port, multicast and DDNS values are recorded for every connection
                    // method, including Wi-Fi.
                    this.NetworkSettings.WebPort = Convert.ToUInt16(opt.WebPort);
                    
                    
                    this.NetworkSettings.MulticastIP = opt.MulticastIP;
                    this.NetworkSettings.MulticastPort = Convert.ToUInt16(opt.MulticastPort);
                    // Convert.ToBoolean maps any non-zero DdnsOpen, including a provider selection
                    // above 1, to true.
                    this.NetworkSettings.DDNSEnabled = Convert.ToBoolean(p.DdnsOpen);
                    this.NetworkSettings.DDNSDomain = opt.DDNSDomainName;
                    this.NetworkSettings.DDNSProvider = opt.DDNSProvider;
                    this.NetworkSettings.DDNSRegName = opt.DDNSRegname;
                    this.NetworkSettings.DDNSPassword = opt.DDNSPass;
                    this.NetworkSettings.DDNSServerPort = Convert.ToUInt16(opt.DDNSServerPort);

                    // invalidateLAN makes the next GetLanConfig or GetNetworkConfig read the
                    // camera instead of trusting cachedLAN, which still holds the old values.
                    this.invalidateLAN = true;

                    // A successful write is followed by a reboot with RebootInterval. In the Wi-Fi
                    // path of SetNetworkConfig, another reboot follows through RebootCam.
                    this.baseRebootCam(this.RebootInterval);
                }

                return res;
            }
            catch (Exception exc)
            {
                // Any failure inside the block, including SDK and conversion errors, is wrapped as
                // CameraParamsSetException for NetworkConfig.
                throw new CameraParamsSetException(this.conString, "NetworkConfig", exc);
            }
            finally
            {
                // Disconnects only when this call made the connection, whether the write succeeded
                // or threw.
                if (connectionPerformed)
                    Disconnect();
            }
        }

        #endregion

    }
}
