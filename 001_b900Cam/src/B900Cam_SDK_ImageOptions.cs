/*
 * Reads, writes, saves and rolls back a camera's picture settings for several device families,
 * converting between a 0..100 percentage scale and each family's raw ranges. GetImageOptions picks
 * a family from model flags and DeviceType, reads the raw SDK structure over the logon handle,
 * caches it in instance fields and sets _curImageOptionsInit. SetImageOptions makes sure that
 * cache exists, lays the new percentages over the cached raw structure and sends it through the
 * SDK, or for some families through an HTTP CGI request built in SendImageOptionsAPI.
 * RollBackImageOptions resends the cached snapshot while the flag is set, and SaveImageOptions
 * only clears the flag. The expected order is therefore Get, one or more Sets, then Save or
 * RollBack.
 */
using Peldatro;
using System;
using VideoSource;
using System.Runtime.InteropServices;
using Peldatro.Camera;
using System.Threading;
using System.Diagnostics;
using Peldatro.BSeries.CamSettings;
using System.Linq;
using System.Windows.Forms;
using System.Net;
using Peldatro.WebSourceView;

namespace b900Cam
{
    public partial class B900Cam : BSeriesBaseCamera
    {
        /// <summary>
        /// Linear rescale from 0..initialMaxLim to 0..finalMaxLim, rounded half away from zero;
        /// e.g. raw 128 on 0..255 gives 128/255*100 = 50.196 -&gt; 50%, and 50% back to 0..255
        /// gives 127.5 -&gt; 128. There is no clamping, so callers must keep value inside
        /// 0..initialMaxLim for the result to fit a byte.
        /// </summary>
        private static byte Scaling(float value, float initialMaxLim, float finalMaxLim)
        {
            return (byte)Math.Round((value / initialMaxLim * finalMaxLim), MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Returns percentages for the current channel by branching on device family; each branch
        /// reads its raw structure and caches it for SetImageOptions and RollBackImageOptions. On
        /// success it sets _curImageOptionsInit, and on any SDK failure it throws
        /// CameraParamsReceptionException.
        /// </summary>
        public override VideoSource.IAMImageOptions GetImageOptions()
        {
            // Holds the status of the most recent SDK call in the chosen branch; the check after
            // the branches uses only that last value.
            HHERR_CODE ret = 0;
            try
            {
                b900ImageOptions iamOpt = new b900ImageOptions();
                // This group reads the VSENSOR input structure, whose sensor fields all use
                // 0..255.
                if (IsNew2Model || IsBx710Series || DeviceType == B900DeviceType.IP_Cam_H264 ||
                    DeviceType == B900DeviceType.IP_Cam_EL_H264 || DeviceType == B900DeviceType.IP_Decoder_H264 ||
                    _camModel == B2250)
                {
                    VIDEO_IN_CFG_S vin = new VIDEO_IN_CFG_S();
                    // Filled through an out parameter; its fields are only used when the call
                    // reports HH_SUCCESS.
                    ret = ExecNetClient.HHNET_GetServerConfig_New(_hLogon, HHCMD_NET.HH_NET_GET_VIDEOIN_VSENSOR, out vin);
                    if (ret == HHERR_CODE.HH_SUCCESS)
                    {

                        //c2314 image settings 0...255
                        iamOpt.Brightness = Scaling(vin.struViSensor.byBrightness, 255, 100);
                        iamOpt.Saturation = Scaling(vin.struViSensor.bySaturation, 255, 100);
                        iamOpt.Acutance = Scaling(vin.struViSensor.bySharpness, 255, 100);

                        // These models expose separate auto-white-balance gains including green;
                        // the other models in the group have only red and blue, so Green stays at
                        // its default.
                        if (DeviceType == B900DeviceType.IP_Cam_EL_H264 || DeviceType == B900DeviceType.IP_Decoder_H264 ||
                            DeviceType == B900DeviceType.IP_Cam_H264 || _camModel == B2250)
                        {
                            iamOpt.Red = Scaling(vin.struViSensor.byAwbRed, 255, 100);
                            iamOpt.Green = Scaling(vin.struViSensor.byAwbGreen, 255, 100);
                            iamOpt.Blue = Scaling(vin.struViSensor.byAwBblue, 255, 100);
                        }
                        else
                        {
                            iamOpt.Red = Scaling(vin.struViSensor.byRed, 255, 100);
                            iamOpt.Blue = Scaling(vin.struViSensor.byBlue, 255, 100);
                        }

                        iamOpt.Contrast = Scaling(vin.struViSensor.byContrast, 255, 100);
                        iamOpt.Gamma = Scaling(vin.struViSensor.byGamma, 255, 100);

                        iamOpt.Hue = Scaling(vin.struViSensor.byHue, 255, 100);

                        // The raw structure is kept so SetImageOptions can change only the mapped
                        // fields and resend the rest exactly as read.
                        _curVIDEO_IN_CFG_S = vin;
                    }

                    // Snapshot taken whether or not the read succeeded; RollBackImageOptions
                    // resends it for the H264, Bx710 and B2250 models.
                    lastImageOptions = (b900ImageOptions)iamOpt.Clone();

                }
                else if (DeviceType == B900DeviceType.IP_Cam_EL || DeviceType == B900DeviceType.COMFORT_IP) //столько вариантов, так как dvs_parammeter и video_config для них одинаковый
                {

                    DVS_Parameter_New dvsParam = new DVS_Parameter_New();
                    ret = ExecNetClient.HHNET_GetServerConfig_New(_hLogon, HHCMD_NET.NET_DVS_PARAMETER_new, out dvsParam);
                    if (ret == HHERR_CODE.HH_SUCCESS)
                    {
                        // Intercom devices store these four values on a plain 0..255 scale; the
                        // other devices use per-field ranges, handled below.
                        if (IsIntercom)
                        {
                            iamOpt.Brightness = Scaling(dvsParam.sysVideo[conString.channel].Brightness, 255, 100);
                            iamOpt.Saturation = Scaling(dvsParam.sysVideo[conString.channel].Saturation, 255, 100);
                            iamOpt.Contrast = Scaling(dvsParam.sysVideo[conString.channel].Contrast, 255, 100);
                            iamOpt.Hue = Scaling(dvsParam.sysVideo[conString.channel].Hue, 255, 100);
                            _curImageOptionsNew = dvsParam.sysVideo[conString.channel];
                        }
                        else
                        {
                            // Raw ranges are brightness 0..255, saturation 0..127, mtClear 0..5,
                            // red/blue 0..15 and gamma 30..80 (offset by 30 before scaling); e.g.
                            // mtClear 3 -> 60%, mtGamma 55 -> (25/50)*100 = 50%.
                            iamOpt.Brightness = (byte)Math.Round(dvsParam.sysVideo[conString.channel].Brightness / 255.0 * 100, 0);
                            iamOpt.Saturation = (byte)Math.Round(dvsParam.sysVideo[conString.channel].Saturation / 127.0 * 100, 0);
                            iamOpt.Acutance = (byte)Math.Round(dvsParam.sysVideo[conString.channel].mtClear / 5.0 * 100, 0);
                            iamOpt.Blue = (byte)Math.Round(dvsParam.sysVideo[conString.channel].mtBlue / 15.0 * 100, 0);
                            iamOpt.Red = (byte)Math.Round(dvsParam.sysVideo[conString.channel].mtRed / 15.0 * 100, 0);
                            iamOpt.Gamma = (byte)Math.Round((dvsParam.sysVideo[conString.channel].mtGamma - 30) / 50.0 * 100, 0);
                            // Cached before the contrast and signal reads, so rollback keeps this
                            // structure even if those steps change the outcome.
                            _curImageOptionsNew = dvsParam.sysVideo[conString.channel];
                            // contrast = 12...19
                            //регулировку в процентах (100%); предельные значения 12 и 19
                            //Contrast = (configValue – 12)/ (7 ) ;
                            //Contrast*= 100
                            iamOpt.Contrast = (byte)Math.Round((double)((dvsParam.sysVideo[conString.channel].Contrast - 12) / 7.0) * 100);
                            if (iamOpt.Contrast > 100) iamOpt.Contrast = 100;
                            if (iamOpt.Contrast < 0) iamOpt.Contrast = 0;
                            object resSignal = null;

                            // A second read on channel + 48 returns the same VIDEO_SIGNAL_CONFIG
                            // type, with the fields reused: Brightness holds the mirror flag, Hue
                            // holds the flip flag and Saturation holds the power frequency. Its
                            // status replaces ret, so a failure here makes the whole method throw.
                            ret = ExecNetClient.HHNET_GetServerConfig(_hLogon, HHCMD_NET.NET_VIDEO_SIGNAL_CONFIG, conString.channel + 48, out resSignal);
                            if (ret == HHERR_CODE.HH_SUCCESS)
                            {
                                VIDEO_SIGNAL_CONFIG videoSignal = (VIDEO_SIGNAL_CONFIG)resSignal;
                                if (videoSignal.Brightness == 1) iamOpt.Mirror = true;
                                else iamOpt.Mirror = false;

                                if (videoSignal.Hue == 1) iamOpt.Flip = true;
                                else iamOpt.Flip = false;

                                iamOpt.PowerFreq = videoSignal.Saturation;

                                // Kept so the mirror, flip and power-frequency values last read
                                // are on hand.
                                curFlipOptions = videoSignal;
                            } 
                        }
                    }
                }
                else if (DeviceType == B900DeviceType.COMFORT_DVR)
                {
                    DVS_Parameter_New dvsParam = new DVS_Parameter_New();
                    ret = ExecNetClient.HHNET_GetServerConfig_New(_hLogon, HHCMD_NET.NET_DVS_PARAMETER_new, out dvsParam);
                    if (ret == HHERR_CODE.HH_SUCCESS)
                    {
                        // The DVR's VIDEO_CONFIG_NEW fields are all treated as 0..255.
                        iamOpt.Brightness = (byte)Math.Round(dvsParam.sysVideo[conString.channel].Brightness / 255.0f * 100, 0);
                        iamOpt.Contrast = (byte)Math.Round(dvsParam.sysVideo[conString.channel].Contrast / 255.0f * 100, 0);
                        iamOpt.Saturation = (byte)Math.Round(dvsParam.sysVideo[conString.channel].Saturation / 255.0f * 100, 0);
                        iamOpt.Hue = (byte)Math.Round(dvsParam.sysVideo[conString.channel].Hue / 255.0f * 100, 0);
                        _curImageOptionsNew = dvsParam.sysVideo[conString.channel];
                    }
                    // This status is overwritten at once by the VIDEO_CONFIG_NEW read below, which
                    // decides the final result.
                    object resSignal = null;

                    ret = ExecNetClient.HHNET_GetServerConfig(_hLogon, HHCMD_NET.NET_VIDEO_SIGNAL_CONFIG, conString.channel + 48, out resSignal);
                    VIDEO_CONFIG_NEW videoConf;
                    // The SDK writes into an unmanaged buffer of the structure's size and takes
                    // the size through a pinned address, so the GC cannot move that integer while
                    // the native call runs.
                    int structSize = Marshal.SizeOf(typeof(VIDEO_CONFIG_NEW));
                    GCHandle pinnedStructSize = GCHandle.Alloc(structSize, GCHandleType.Pinned);
                    IntPtr lp = Marshal.AllocHGlobal(structSize);
                    ret = wrapperNetClient.HHNET_GetServerConfig(_hLogon, (int)HHCMD_NET.NET_VIDEO_CONFIG_new,
                         lp, pinnedStructSize.AddrOfPinnedObject(), IntPtr.Zero);
                    if (ret == HHERR_CODE.HH_SUCCESS)
                    {
                        // The structure is copied out of the buffer before FreeHGlobal, because
                        // the pointer is invalid afterwards.
                        videoConf = (VIDEO_CONFIG_NEW)Marshal.PtrToStructure(lp, typeof(VIDEO_CONFIG_NEW));
                        Marshal.FreeHGlobal(lp);
                        pinnedStructSize.Free();
                        iamOpt.Gamma = (byte)Math.Round(videoConf.mtGamma / 255.0 * 100, 0);
                        iamOpt.Blue = (byte)Math.Round(videoConf.mtBlue / 255.0 * 100, 0);
                        iamOpt.Red = (byte)Math.Round(videoConf.mtRed / 255.0 * 100, 0);
                        iamOpt.Acutance = (byte)Math.Round(videoConf.mtClear / 255.0 * 100, 0);
                    }

                    if (iamOpt.Saturation == 0) iamOpt.Saturation = 51;	//почему то часто возвращается 0
                }
                else
                {
                    //B130 specific GET
                    if (DeviceType == B900DeviceType.IP_AUDIO_STANDALONE)
                    {
                        // The B130 path fills B130ImageOptions instead of b900ImageOptions and
                        // returns right away, skipping the shared status check below.
                        HH_DOOM_CONFIG domConfig = GET_HH_DOOM_CONFIG();
                        b130ImageOpt = new B130ImageOptions();
                        b130ImageOpt.BLC = (byte)Math.Round((double)(domConfig.nBLCValue / 255.0f * 100), 0);
                        b130ImageOpt.Red = (byte)Math.Round((double)(domConfig.nAWBRed / 255.0f * 100), 0);
                        b130ImageOpt.Blue = (byte)Math.Round((double)(domConfig.nAWBBlue / 255.0f * 100), 0);
                        // Convert.ToBoolean maps any nonzero raw flag to true and zero to false.
                        b130ImageOpt.BLCFlag = Convert.ToBoolean(domConfig.bBLC);
                        b130ImageOpt.WDRFlag = Convert.ToBoolean(domConfig.bWDRMode);
                        b130ImageOpt.AWBFlag = Convert.ToBoolean(domConfig.bAWB);

                        // Raw config and the options object are both cached, so SetImageOptions
                        // can edit the config and RollBackImageOptions can resend b130ImageOpt.
                        b130domConfig = domConfig;
                        _curImageOptionsInit = true;
                        // A clone is returned so callers editing the result do not change the
                        // b130ImageOpt snapshot used for rollback.
                        return (IAMImageOptions)b130ImageOpt.Clone();
                    }

                    object res;
                    // Plain channel number here; the mirror/flip data lives on channel + 48.
                    ret = ExecNetClient.HHNET_GetServerConfig(_hLogon, HHCMD_NET.NET_VIDEO_SIGNAL_CONFIG, conString.channel, out res);

                    if (ret == HHERR_CODE.HH_SUCCESS)
                    {
                        VIDEO_SIGNAL_CONFIG s = (VIDEO_SIGNAL_CONFIG)res;

                        // IsB1018 is checked before DeviceType, so a B1018 always uses the
                        // symmetric 0..255 scaling whatever its DeviceType.
                        if (IsB1018)
                        {
                            iamOpt.Brightness = Scaling(s.Brightness, 255F, 100F);
                            iamOpt.Saturation = Scaling(s.Saturation, 255F, 100F);
                            iamOpt.Contrast = Scaling(s.Contrast, 255F, 100F);
                            iamOpt.Hue = Scaling(s.Hue, 255F, 100F);
                        }
                        else if (DeviceType != Peldatro.Camera.B900DeviceType.Cam_page_vhd_old)
                        {
                            // Brightness and hue use 0..255, while contrast and saturation use
                            // 0..127; e.g. raw contrast 64 -> 50.39 -> 50%.
                            iamOpt.Brightness = (byte)Math.Round(s.Brightness / 255.0 * 100, 0);
                            iamOpt.Contrast = (byte)Math.Round((double)(s.Contrast / 127.0 * 100));
                            iamOpt.Hue = (byte)Math.Round(s.Hue / 255.0 * 100, 0);
                            iamOpt.Saturation = (byte)Math.Round((double)(s.Saturation / 127.0 * 100));
                        }
                        else
                        {
                            iamOpt.Brightness = (byte)Math.Round(s.Brightness / 255.0 * 100, 0);
                            // page_vhd contrast is 1..7 and saturation 1..3; e.g. contrast 4 ->
                            // (3/6)*100 = 50%, saturation 2 -> 50%.
                            iamOpt.Contrast = (byte)Math.Round((double)((s.Contrast - 1) / 6.0 * 100), 0);
                            if (iamOpt.Contrast > 100) iamOpt.Contrast = 100;
                            if (iamOpt.Contrast < 0) iamOpt.Contrast = 0;

                            iamOpt.Saturation = (byte)Math.Round((double)((s.Saturation - 1) / 2.0 * 100), 0);
                            if (iamOpt.Saturation > 100) iamOpt.Saturation = 100;
                            if (iamOpt.Saturation < 0) iamOpt.Saturation = 0;

                            //Flip Mirror
                            ret = ExecNetClient.HHNET_GetServerConfig(_hLogon, HHCMD_NET.NET_VIDEO_SIGNAL_CONFIG, conString.channel + 48, out res);

                            if (ret == HHERR_CODE.HH_SUCCESS)
                            {
                                VIDEO_SIGNAL_CONFIG videoSignal = (VIDEO_SIGNAL_CONFIG)res;
                                if (videoSignal.Brightness == 1) iamOpt.Mirror = true;
                                else iamOpt.Mirror = false;
                                if (videoSignal.Hue == 1) iamOpt.Flip = true;
                                else iamOpt.Flip = false;

                                iamOpt.PowerFreq = videoSignal.Saturation;
                            }
                        }

                        // Cached so RollBackImageOptions can rebuild a VIDEO_SIGNAL_CONFIG from
                        // its four values.
                        _curImageOptions = s;

                    }

                }


                // Only a successful last call marks the cache ready; otherwise control falls
                // through to the throw after the try block.
                if (ret == HHERR_CODE.HH_SUCCESS)
                {
                    _curImageOptionsInit = true;
                    return iamOpt;
                }



            }
            catch (ThreadAbortException tae) { throw tae; }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(conString, "ImageOptions", ex);
            }
            if (ret != HHERR_CODE.HH_SUCCESS)
                throw new CameraParamsReceptionException(conString, "ImageOptions HHERR_CODE=" + ret.ToString());
            return null;
        }

        /// <summary>
        /// Метод применяет настройки качества изображения к камере.
        /// При отображении диалога правильно настроить позволяет ф-я GetImageOptions.
        /// Чтобы послать настройки в камеру после настройки, необходимо вызвать эту ф-ю.
        /// Только после вызова этой ф-и, настройки будут приняты
        /// </summary>
        /// <param name="opt">На данный момент, объект типа VideoSource.IAMImageOptions - B900ImageOptions</param>
        public override HHERR_CODE SetImageOptions(IAMImageOptions opt)
        {
            // Converts percentages back to each family's raw range, applies them on the device and
            // throws SDKFunctionCallException when an SDK call fails.
            HHERR_CODE ret = 0;
            //Computer client could work without GetImageOptions/1.03
            if (!_curImageOptionsInit)
            {
                // The SDK branches below start from the cached raw structures, so they must be
                // loaded first; only the side effects of this call are used and its return value
                // is discarded.
                GetImageOptions();
            }

            // f stays null unless opt is a b900ImageOptions; every branch that reads f therefore
            // requires that type.
            b900ImageOptions f = null;
            if (opt is b900ImageOptions)
            {
                f = opt as b900ImageOptions;
            }
            if (IsNew2Model || IsBx710Series || this.DeviceType == B900DeviceType.IP_Cam_H264 ||
                this.DeviceType == B900DeviceType.IP_Cam_EL_H264 || this.DeviceType == B900DeviceType.IP_Decoder_H264 ||
                (_camModel == B2250))
            {
                // Starting from the cached structure keeps sensor fields that have no percentage
                // counterpart as they were read.
                VIDEO_IN_CFG_S vin = _curVIDEO_IN_CFG_S;
                //from percents to 255
                vin.struViSensor.byBrightness = Scaling(f.Brightness, 100, Byte.MaxValue);
                vin.struViSensor.bySaturation = Scaling(f.Saturation, 100, Byte.MaxValue);
                vin.struViSensor.bySharpness = Scaling(f.Acutance, 100, Byte.MaxValue);

                if (this.DeviceType == B900DeviceType.IP_Cam_EL_H264 || this.DeviceType == B900DeviceType.IP_Decoder_H264 ||
                    (_camModel == B2250))
                {
                    vin.struViSensor.byAwbRed = Scaling(f.Red, 100, Byte.MaxValue);
                    vin.struViSensor.byAwbGreen = Scaling(f.Green, 100, Byte.MaxValue);
                    vin.struViSensor.byAwBblue = Scaling(f.Blue, 100, Byte.MaxValue);
                }
                else
                {
                    vin.struViSensor.byRed = Scaling(f.Red, 100, Byte.MaxValue);
                    vin.struViSensor.byBlue = Scaling(f.Blue, 100, Byte.MaxValue);
                }

                // Gamma uses the full 0..255 here, unlike the 30..80 range used by IP_Cam_EL.
                vin.struViSensor.byContrast = Scaling(f.Contrast, 100, 255f);
                vin.struViSensor.byGamma = Scaling(f.Gamma, 100, 255f);

                vin.struViSensor.byHue = Scaling(f.Hue, 100, 255f);

                ///Bx710 сохраняет данные сам, причем с применением мгновенно
                if (IsBx710Series || DeviceType == B900DeviceType.IP_Cam_EL_H264 || DeviceType == B900DeviceType.IP_Decoder_H264
                    || DeviceType == B900DeviceType.IP_Cam_H264 || (_camModel == B2250))
                {
                    // These models are set through the HTTP CGI instead of the SDK structure, so
                    // the vin built above is not sent for them.
                    SendImageOptionsAPI(opt);
                }
                else
                {
                    ret = ExecNetClient.HHNET_SetServerConfig(_hLogon, HHCMD_NET.SET_VIDEOIN_VSENSOR, vin, (int)conString.channel);
                }

                if (ret != HHERR_CODE.HH_SUCCESS)
                {
                    // Frame 0 of a new StackTrace is the current method, so the exception carries
                    // this method's name.
                    string methodname = new StackTrace(0).GetFrame(0).GetMethod().Name;
                    throw new SDKFunctionCallException(methodname, conString.ip, ret.AsString());
                }
            }
            else if (DeviceType == B900DeviceType.IP_Cam_EL || DeviceType == B900DeviceType.COMFORT_IP)
            {
                // Based on the structure cached by GetImageOptions, so fields not touched below
                // are sent back unchanged.
                VIDEO_CONFIG_NEW conf = _curImageOptionsNew;
                //1.30
                if (IsIntercom)
                {
                    // Same symmetric 0..255 mapping as the intercom read, so a read-then-write
                    // round trip keeps the values.
                    conf.Brightness = Scaling(f.Brightness, 100, Byte.MaxValue);
                    conf.Saturation = Scaling(f.Saturation, 100, Byte.MaxValue);
                    conf.Contrast = Scaling(f.Contrast, 100, Byte.MaxValue);
                    conf.Hue = Scaling( f.Hue, 100, Byte.MaxValue);
                    //IntercomBase
                    ret = ExecNetClient.HHNET_SetServerConfig(_hLogon, HHCMD_NET.SET_VIDEO_CONFIG_new, conf, (int)conString.channel);
                    if (ret != HHERR_CODE.HH_SUCCESS)
                    {
                        throw new SDKFunctionCallException("SetImageOptions", conString.ip, ret.ToString());
                    }
                }
                else
                {
                    //Inverted from GetImageOptions
                    conf.Brightness = (byte)Math.Round(opt.Brightness / 100.0 * 253 + 1);//кол-во юнитов = (B macro -> 1:253)
                    // Brightness uses 1..254 and saturation 0..125 here; e.g. brightness 50% ->
                    // 50/100*253+1 = 127.5, which Math.Round rounds to even, giving 128.
                    conf.Saturation = (byte)Math.Round(opt.Saturation / 100.0 * 125, 0);//кол-во юнитов = (r_saturation macro -> 0:125)
                    conf.Contrast = (byte)Math.Round(opt.Contrast / 100.0 * 7 + 12, 0);//кол-во юнитов = контраст (16 - (слайдер на 0) + MAX_RANGE(2^4=16-12=4) = contrast(12...19))
                    //Красный
                    conf.mtRed = (byte)Math.Round(f.Red / 100.0 * 15, 0);//кол-во юнитов = (r_red macro -> 0:15)
                    //Голубой
                    conf.mtBlue = (byte)Math.Round(f.Blue / 100.0 * 15, 0);//кол-во юнитов = (r_blue macro -> 0:15)
                    //Четкость
                    conf.mtClear = (byte)Math.Round(f.Acutance / 100.0 * 5, 0);//кол-во юнитов = (r_clear macro -> 0:5)
                    //Гамма
                    conf.mtGamma = (byte)Math.Round((f.Gamma) / 100.0 * 50 + 30, 0);//кол-во юнитов = (r_gamma macro -> 30:80)
                    //enqueue send data
                    ret = ExecNetClient.HHNET_SetServerConfig(_hLogon, HHCMD_NET.SET_VIDEO_CONFIG_new, conf, (int)conString.channel);
                    // The main video config must succeed before mirror/flip is sent; a failure
                    // throws and skips the second call.
                    if (ret != HHERR_CODE.HH_SUCCESS)
                    {
                        throw new SDKFunctionCallException("SetImageOptions", conString.ip, ret.ToString());
                    }

                    //set Flip Mirror
                    VIDEO_SIGNAL_CONFIG flipMirr = new VIDEO_SIGNAL_CONFIG();
                    if (f.Mirror == true) flipMirr.Brightness = 1;
                    else flipMirr.Brightness = 0;

                    if (f.Flip == true) flipMirr.Hue = 1;
                    else flipMirr.Hue = 0;

                    flipMirr.Saturation = (byte)f.PowerFreq;

                    // ChannelNo becomes its initial value plus 48, and ChannelNum keeps only its
                    // low four bits.
                    flipMirr.ChannelNo = (byte)(flipMirr.ChannelNo + 48);
                    flipMirr.ChannelNum = Convert.ToByte(flipMirr.ChannelNum & 0xF);

                    ret = ExecNetClient.HHNET_SetServerConfig(_hLogon, HHCMD_NET.SET_VIDEO_SIGNAL_CONFIG, flipMirr, (int)conString.channel + 48);
                    if (ret != HHERR_CODE.HH_SUCCESS)
                    {
                        throw new SDKFunctionCallException("SetImageOptions", conString.ip, ret.ToString());
                    }
                }
            }
            else if (DeviceType == B900DeviceType.IP_AUDIO_STANDALONE)
            {
                // The direct cast throws InvalidCastException unless opt is a B130ImageOptions.
                B130ImageOptions newOpt = (B130ImageOptions)opt;
                b130domConfig.bAWB = Convert.ToByte(newOpt.AWBFlag);
                b130domConfig.bBLC = Convert.ToByte(newOpt.BLCFlag);
                b130domConfig.bWDRMode = Convert.ToByte(newOpt.WDRFlag);
                // Percent to 0..255 with Math.Round's default round-half-to-even; e.g. 50% ->
                // 127.5 -> 128.
                b130domConfig.nAWBBlue = (byte)Math.Round(newOpt.Blue / 100.0 * 255, 0);
                b130domConfig.nAWBRed = (byte)Math.Round(newOpt.Red / 100.0 * 255, 0);
                b130domConfig.nBLCValue = (byte)Math.Round(newOpt.BLC / 100.0 * 255, 0);
                SET_HH_DOOM_CONFIG(b130domConfig);
            }
            else
            {
                // Built from scratch, so only the four picture fields are set and any other fields
                // keep their initial values.
                VIDEO_SIGNAL_CONFIG s = new VIDEO_SIGNAL_CONFIG();

                if (IsB1018)
                {
                    // Math.Max keeps each value at least 1, so 0% is sent as 1 rather than 0.
                    s.Brightness = Math.Max(Scaling(opt.Brightness, 100F, 255F), (byte)1);
                    s.Saturation = Math.Max(Scaling(opt.Saturation, 100F, 255F), (byte)1);
                    s.Contrast = Math.Max(Scaling(opt.Contrast, 100F, 255F), (byte)1);
                    s.Hue = Math.Max(Scaling(opt.Hue, 100F, 255F), (byte)1);
                }
                else if (DeviceType != B900DeviceType.Cam_page_vhd_old)
                {
                    // Inverse of the 0..127/0..255 read mapping; e.g. saturation 50% -> 63.5 ->
                    // 64, which reads back as 50.39 -> 50%.
                    s.Saturation = (byte)Math.Round(opt.Saturation / 100f * 127);
                    s.Hue = (byte)Math.Round(opt.Hue / 100.0 * 255, 0);
                    s.Contrast = (byte)Math.Round(opt.Contrast / 100.0 * 127);
                    s.Brightness = (byte)Math.Round(opt.Brightness / 100.0 * 255);
                }
                else //page_vhd
                {
                    s.Brightness = (byte)Math.Round((opt.Brightness / 100.0 * 255), 0);
                    // 0..100% maps to 1..7 for contrast and 1..3 for saturation; e.g. 50% -> 4 and
                    // 2.
                    s.Contrast = (byte)Math.Round((opt.Contrast / 100.0 * 6 + 1), 0);
                    if (s.Contrast > 7) opt.Contrast = 7;
                    if (s.Contrast < 1) opt.Contrast = 1;

                    s.Saturation = (byte)Math.Round((opt.Saturation / 100.0 * 2 + 1), 0);
                    if (s.Saturation > 3) s.Saturation = 3;
                    if (s.Saturation < 1) s.Saturation = 1;

                    VIDEO_SIGNAL_CONFIG video1 = new VIDEO_SIGNAL_CONFIG();

                    if (((b900ImageOptions)opt).Mirror == true) video1.Brightness = 1;
                    else video1.Brightness = 0;
                    if (((b900ImageOptions)opt).Flip == true) video1.Hue = 1;
                    else video1.Hue = 0;

                    video1.Saturation = (byte)((b900ImageOptions)opt).PowerFreq;
                    video1.ChannelNo = (byte)(video1.ChannelNo + 48);
                    video1.ChannelNum = Convert.ToByte(video1.ChannelNum & 0xF);

                    // Mirror/flip goes to channel + 48 first; its status is replaced by the main
                    // call below, so only that call's result decides the exception.
                    ret = ExecNetClient.HHNET_SetServerConfig(_hLogon, HHCMD_NET.SET_VIDEO_SIGNAL_CONFIG, video1, (int)conString.channel + 48);
                }

                ret = ExecNetClient.HHNET_SetServerConfig(_hLogon, HHCMD_NET.SET_VIDEO_SIGNAL_CONFIG, s, (int)conString.channel);

                if (ret != HHERR_CODE.HH_SUCCESS)
                {
                    throw new SDKFunctionCallException("SetImageOptions", conString.ip, ret.ToString());
                }
            }
            return ret;
        }

        /// <summary>
        /// Sends the settings over HTTP as one query string to videoparameter_cgi with action=set,
        /// the stored login and password, and the channel. Each percentage is rescaled to 1..255,
        /// and Hue is sent as Chroma. A non-OK HTTP status, or any other exception except a thread
        /// abort, becomes CameraParamsSetException.
        /// </summary>
        private void SendImageOptionsAPI(IAMImageOptions options)
        {
            try
            {
                b900ImageOptions opts = (b900ImageOptions)options;
                // Scaled values go into a clone, so the caller's options object keeps its
                // percentages.
                b900ImageOptions b = (b900ImageOptions)options.Clone();
                b.Brightness = Math.Max((Byte)1, Scaling(opts.Brightness, 100, Byte.MaxValue));
                b.Saturation = Math.Max((Byte)1, Scaling(opts.Saturation, 100, Byte.MaxValue));
                b.Acutance = Math.Max((Byte)1, Scaling(opts.Acutance, 100, Byte.MaxValue));
                b.Red = Math.Max((Byte)1, Scaling(opts.Red, 100, Byte.MaxValue));
                b.Green = Math.Max((Byte)1, Scaling(opts.Green, 100, Byte.MaxValue));
                b.Blue = Math.Max((Byte)1, Scaling(opts.Blue, 100, Byte.MaxValue));
                b.Contrast = Math.Max((Byte)1, Scaling(opts.Contrast, 100, Byte.MaxValue));
                b.Gamma = Math.Max((Byte)1, Scaling(opts.Gamma, 100, Byte.MaxValue));
                b.Hue = Math.Max((Byte)1, Scaling(opts.Hue, 100, Byte.MaxValue));
                //expected url
                string communicationUrl = "http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}";
                //base address
                String ip = _conString.ip + ":" + _conString.HttpPort;
                string url = String.Format(communicationUrl,
                    ip,
                    "videoparameter_cgi",
                    "set",
                    _conString.login,
                    _conString.password,
                    _conString.channel);
                //set configuration
                string conf = String.Empty;
                //parameters
                string format = "&Brightness={0}";
                // Parameters are appended in a fixed order after the base URL, each starting with
                // an ampersand.
                conf += String.Format(format, b.Brightness);
                format = "&Contrast={0}";
                conf += String.Format(format, b.Contrast);
                format = "&Saturation={0}";
                conf += String.Format(format, b.Saturation);
                format = "&Acutance={0}";
                conf += String.Format(format, b.Acutance);
                format = "&Gamma={0}";
                conf += String.Format(format, b.Gamma);
                format = "&Red={0}";
                conf += String.Format(format, b.Red);
                format = "&Green={0}";
                conf += String.Format(format, b.Green);
                format = "&Blue={0}";
                conf += String.Format(format, b.Blue);
                format = "&Chroma={0}";
                conf += String.Format(format, b.Hue);
                //get request
                if (conf.Length > 0)
                {
                    // The request is sent by constructing CameraResponse, and only its status code
                    // is checked.
                    HttpWebRequest wr = HttpSource.GetWebRequest(url + conf, _conString, true);
                    //response
                    CameraResponse resp = new CameraResponse(wr);
                    if (resp.ResponseCode != HttpStatusCode.OK)
                    {
                        throw new CameraParamsSetException(this.conString, "Saving fail:");
                    }
                }
            }
            catch (ThreadAbortException tae) { throw tae; }
            catch (Exception ex) { throw new CameraParamsSetException(this.conString, "image settings", ex); }
        }

        /// <summary>
        /// SetImageOptions has already applied the values on the device, so saving only forgets the
        /// snapshot; afterwards RollBackImageOptions does nothing, and the next SetImageOptions
        /// reads the device again.
        /// </summary>
        public override HHERR_CODE SaveImageOptions()
        {
            _curImageOptionsInit = false;
            return HHERR_CODE.HH_SUCCESS;
        }

        /// <summary>
        /// Restores the values cached by the last GetImageOptions, but only while
        /// _curImageOptionsInit is set; otherwise it returns success without contacting the device.
        /// </summary>
        public override HHERR_CODE RollBackImageOptions()
        {
            HHERR_CODE res = HHERR_CODE.HH_SUCCESS;

            if (_curImageOptionsInit)
            {
                // Cleared first, so a nested SetImageOptions call re-runs GetImageOptions. The
                // argument still references the old snapshot object, so the snapshot values are
                // what get sent, and a successful re-read sets the flag again.
                _curImageOptionsInit = false;

                VIDEO_SIGNAL_CONFIG s = new VIDEO_SIGNAL_CONFIG();

                // Order matters: these families resend the raw VIDEO_CONFIG_NEW before the
                // model-flag checks below are reached.
                if (this.DeviceType == B900DeviceType.COMFORT_DVR || DeviceType == B900DeviceType.COMFORT_IP
                    || this.DeviceType == B900DeviceType.IP_Cam_EL)
                {
                    return ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.SET_VIDEO_CONFIG_new, _curImageOptionsNew, (int)conString.channel);
                }

                if (this.DeviceType == B900DeviceType.IP_AUDIO_STANDALONE)
                {
                    return SetImageOptions(b130ImageOpt);
                }

                // These models are restored through SetImageOptions, which for this group sends
                // through the HTTP CGI.
                if (IsBx710Series || DeviceType == B900DeviceType.IP_Cam_H264 ||
                    DeviceType == B900DeviceType.IP_Cam_EL_H264 || DeviceType == B900DeviceType.IP_Decoder_H264
                    || (_camModel == B2250))
                {
                    //SET_VIDEOIN_VSENSOR=1005
                    return SetImageOptions(lastImageOptions);
                }

                //For c2314
                if (IsNew2Model)
                {
                    // Checked after the H264/Bx710 group, so only IsNew2Model devices outside that
                    // group resend the raw VSENSOR structure.
                    return ExecNetClient.HHNET_SetServerConfig(_hLogon, HHCMD_NET.SET_VIDEOIN_VSENSOR, _curVIDEO_IN_CFG_S, (int)conString.channel);
                }

                // Only the four picture fields are restored; mirror, flip and power frequency are
                // not resent on this path.
                s.Saturation = _curImageOptions.Saturation;
                s.Hue = _curImageOptions.Hue;
                s.Contrast = _curImageOptions.Contrast;
                s.Brightness = _curImageOptions.Brightness;

                ExecNetClient.HHNET_SetServerConfig(_hLogon, HHCMD_NET.SET_VIDEO_SIGNAL_CONFIG, s, (int)conString.channel);

            }

            return res;
        }

    }
}
