/*
 * Reads and writes a network camera's video encoding, image and lens settings through the SDK's
 * HHNET get and set calls, choosing the wire structure and the value scale from the model flags
 * (IsNewModel, IsNew2Model) and the model string. Most operations follow one pattern: LogOn
 * returns a flag, the SDK calls run against hLogon and the connection's channel, and the finally
 * block calls LogOff only when that flag is true. Callers see image values on a percent-style
 * scale, which each branch converts to and from the device's raw range. GetImageOptions stores the
 * channel flag byte in imageOptionsChannelNum, and GetLensControlConfig calls it first and then
 * decodes that field, so the two depend on call order. SDK errors become SDKFunctionCallException,
 * which is wrapped in CameraParamsSetException or CameraParamsReceptionException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldatro.Camera;
using Peldatro.BSeries.CamSettings;
using VideoSource;
using System.Security.Permissions;
using System.Threading;
using Peldatro.BSeries.PlayerSDK;
using b900Cam.Support;

namespace b900Cam.SDK
{
    public partial class CameraSDK : BSeriesBaseCamera
                           , ISDKTransmittedParameters 

    {

        #region set Camera's control parameters

        /// <summary>
        /// set camera's all parameters
        /// </summary>
        /// <param name="opt">the camera's video profiles, each profile's options are BSeriesVideoOptions</param>
        /// <returns>control result of the setting</returns>
        public HHERR_CODE SetVideoConfigAll(List<ProfileInfo> opt)
        {
            // A null or empty list is rejected before the security check and before any network
            // access.
            if (opt == null || opt.Count == 0)
            {
                throw new ArgumentNullException();
            }
            // The predicate passes only for the Administrator level. It is checked before the
            // channel guard, so a lower-level user is refused even on a channel that could not be
            // changed anyway.
            CheckSecurityLevel( (UserSecurityLevelType sl) => sl == UserSecurityLevelType.Administrator );
            // For channels 4 and above this returns HHERR_FAILD without contacting the camera and
            // without throwing, so callers must check the return code.
            if (_conString.channel >= 4) // only first 4 channel can be changeable
                return HHERR_CODE.HHERR_FAILD;

            // Holds LogOn's result. The finally block logs off only when it is true, and a true
            // value also suppresses the reboot wait further down.
            bool isNeedDisconnect = false;
            HHERR_CODE retCode = 0;
            try
            {
                isNeedDisconnect = LogOn();

                // Becomes true only when the resolution actually changes and the camera accepts
                // the write. The new-model path compares the main stream's width and height, and
                // the old path compares the system video format byte.
                bool isNeedReboot = false;
                if (IsNewModel)
                {
                    // The channel's current encoder settings are fetched and then edited, so any
                    // field not assigned below keeps the value the camera reported.
                    DVS_Parameter_New xParam = getDVSParameterNew();
                    VIDEO_CONFIG_NEW vParam = xParam.sysVideo[_conString.channel];

                    // Profile key "0" writes the main stream and every other key writes the sub
                    // stream. If several non-zero profiles are passed, the last one in the list
                    // wins.
                    foreach (BSeriesProfile opItem in opt)
                    {
                        BSeriesVideoOptions op = opItem.ProfileOptions;
                        if (opItem.ProfileKey == "0")
                        {
                            // The reboot decision must be taken before Width and Height are
                            // overwritten a few lines down. After those assignments the comparison
                            // would always find equal values.
                            isNeedReboot = ((vParam.stMainVEncCtrl.Width != op.ResolutionWidth) ||
                                            (vParam.stMainVEncCtrl.Height != op.ResolutionHeight));
                            vParam.stMainVEncCtrl.BitflowType = (int)op.RateControl;
                            vParam.stMainVEncCtrl.Bitrate = (int)op.Bitrate;
                            vParam.stMainVEncCtrl.FrameRate = op.FrameRate;
                            vParam.stMainVEncCtrl.KeyInterval = (int)op.KeyInterval;
                            vParam.stMainVEncCtrl.Qulity = op.Quality;
                            vParam.stMainVEncCtrl.Width = op.ResolutionWidth;
                            vParam.stMainVEncCtrl.Height = op.ResolutionHeight;
                            // ToVideoFormat converts the option's format into the SDK's encoder
                            // type, which is stored as an int.
                            vParam.stMainVEncCtrl.EncType = (int)op.VideoFormat.ToVideoFormat();
                        }
                        else
                        {
                            vParam.stMinVEncCtrl.BitflowType = (int)op.RateControl;
                            vParam.stMinVEncCtrl.Bitrate = (int)op.Bitrate;
                            vParam.stMinVEncCtrl.FrameRate = op.FrameRate;
                            vParam.stMinVEncCtrl.KeyInterval = (int)op.KeyInterval;
                            vParam.stMinVEncCtrl.Qulity = op.Quality;
                            vParam.stMinVEncCtrl.Width = op.ResolutionWidth;
                            vParam.stMinVEncCtrl.Height = op.ResolutionHeight;
                            // On B900Megapixel models a requested sub-stream height of 600 is sent
                            // as 592, so an 800x600 request goes out as 800x592. Other heights,
                            // and other models, pass through unchanged.
                            if(op.ResolutionHeight == 600 && _camModel.ContainsIn(BCamModels.B900Megapixel))
                                vParam.stMinVEncCtrl.Height = 592;

                            vParam.stMinVEncCtrl.EncType = (int)op.VideoFormat.ToVideoFormat();
                        }
                    }
                    // Both streams are written in one call after the loop. If the camera rejects
                    // that write, isNeedReboot is cleared.
                    retCode = setVideoConfigNew(vParam);
                    isNeedReboot = isNeedReboot && retCode == HHERR_CODE.HHERR_NOERROR;
                }
                else
                {
                    BSeriesVideoOptions op = ((BSeriesProfile)opt[0]).ProfileOptions;//hack. sdk version works only with first profile
                    // The old-model path edits the channel's VIDEO_CONFIG and also reads the
                    // system-wide sysVideoFormat byte, because resolution lives there rather than
                    // in the channel config.
                    DVS_Parameter xParam = getDVSParameter();
                    VIDEO_CONFIG vParam = xParam.sysVideo[_conString.channel];
                    // The low part holds 0 for VAR and 1 for any other rate control, and
                    // BitflowType is added times 16. For example, VAR with BitflowType 2 gives 0 +
                    // 32 = 32, and a non-VAR mode with BitflowType 1 gives 1 + 16 = 17. A
                    // BitflowType of 16 or more overflows Convert.ToByte, and that error is
                    // wrapped as CameraParamsSetException.
                    vParam.BitflowType = Convert.ToByte((int)((op.RateControl == RateControl.VAR) ? 0 : 1) + ((int)op.BitflowType) * 16);
                    vParam.Bitrate = op.Bitrate;
                    vParam.FrameRate = op.FrameRate;
                    vParam.KeyInterval = op.KeyInterval;
                    // The device's quality scale is offset by one from the option, so an option
                    // value of 0 is written as 1.
                    vParam.Qulity = (byte)(op.Quality + 1);
                    // The old format byte is kept so the code can tell after the write whether the
                    // resolution changed and a system config update and reboot are needed.
                    byte oldResolVal = xParam.sysVideoFormat;
                    // Only model "B-9xx" maps the resolution text onto a VIDEO_RESOLUTION code.
                    // Both heights listed for a width give the same code, so "704x576" and
                    // "704x480" both become _4CIF. A string that matches no case leaves the byte
                    // unchanged, so no reboot follows.
                    if (CamModel == "B-9xx")
                    {
                        switch (op.ResolutionRepresentation)
                        {
                            case "704x576":
                            case "704x480":
                                xParam.sysVideoFormat = (byte)VIDEO_RESOLUTION._4CIF;
                                break;
                            case "704x288":
                            case "704x240":
                                xParam.sysVideoFormat = (byte)VIDEO_RESOLUTION._2CIF;
                                break;
                            case "352x288":
                            case "352x240":
                                xParam.sysVideoFormat = (byte)VIDEO_RESOLUTION._CIF;
                                break;
                            case "176x144":
                            case "176x120":
                                xParam.sysVideoFormat = (byte)VIDEO_RESOLUTION._QCIF;
                                break;
                        }
                    }

                    // The channel write goes first. The system config is written only when that
                    // write succeeds and the format byte differs from the saved one.
                    retCode = setVideoConfig(vParam);
                    if (retCode == HHERR_CODE.HHERR_NOERROR && oldResolVal != xParam.sysVideoFormat)
                    {
                        // A read-modify-write of the system options, which changes only
                        // SysVideoFormat and keeps the other system fields as the camera reported
                        // them.
                        IAMSysOptions sysparam = GetSysConfig();
                        sysparam.SysVideoFormat = xParam.sysVideoFormat;
                        SetSysConfig(sysparam);
                        isNeedReboot = (retCode == HHERR_CODE.HHERR_NOERROR);
                    }
                }

                if (retCode == HHERR_CODE.HHERR_NOERROR)
                {
                    // Listeners get the options of the profile whose key matches this connection's
                    // ProfileKey. If no passed profile matches, no event is sent, but the call
                    // still returns success.
                    BSeriesProfile currentProfile = (BSeriesProfile)opt.Find(x => x.ProfileKey == _conString.ProfileKey);
                    if (currentProfile != null)
                    {
                        SendCameraSettingsChanged(currentProfile.ProfileOptions);
                    }

                    // The reboot wait runs only for a connection that was already online and that
                    // this call did not log on. _needReboot is raised just for the duration of
                    // DisconnectAndStartWaitingForAvialability and cleared after it returns.
                    if (status == ConStatus.OnLine && !isNeedDisconnect)
                    {
                        if (isNeedReboot)
                        {
                            _needReboot = true;
                            DisconnectAndStartWaitingForAvialability(RebootInterval, ConnectInterval);
                            _needReboot = false;
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // A thread abort is reported as HHERR_FAILD instead of being wrapped like other
                // errors.
                retCode = HHERR_CODE.HHERR_FAILD;
            }
            catch (Exception r)
            {
                // The wrapped exception is tagged "SetVideoCoding", not with this method's name,
                // which matters when searching logs.
                throw new CameraParamsSetException(_conString, "SetVideoCoding", r);
            }
            finally
            {
                // Only a session opened by this call is closed, so a session the caller already
                // held stays open.
                if (isNeedDisconnect)
                {
                    LogOff();
                }
            }
            return retCode;
        }

        #endregion 

        #region Camera's ImageOptions

        /// <summary>
        /// get camera's image options
        /// </summary>
        /// <returns>CameraImageOptions</returns>
        public override IAMImageOptions GetImageOptions()
        {
            // There are three read paths. IsNew2Model reads the sensor structure, model "B130"
            // reads the dome config from user data, and all other models read VIDEO_SIGNAL_CONFIG.
            // The first two return before this method's own LogOn.
            try
            {
                HHERR_CODE retCode = HHERR_CODE.HHERR_NOERROR;
                if (IsNew2Model)
                {
                    BSeriesImageOptions opt = new BSeriesImageOptions();
                    // Distribute chooses the raw maxima and the supported flags from the model and
                    // the firmware version. The same lookup is done in SendImageOptions2Camera so
                    // that reads and writes use matching scales.
                    ImageOptionsStandart imageOptionsStandart = ImageOptionsStandart.Distribute(_camModel, this.FirmwareVersion as BSeriesFirmwareVersion);
                    VIDEO_IN_SENSOR_S imgOpt = getImageOptionsNew();
                    // Each raw sensor byte is rescaled from the device maximum given by
                    // imageOptionsStandart to maxValueParamImageOptions. The write path calls
                    // Scaling with these two maxima swapped.
                    opt.Brightness = Helper.Scaling(imgOpt.byBrightness, imageOptionsStandart.BrightnessMax, maxValueParamImageOptions);
                    opt.Saturation = Helper.Scaling(imgOpt.bySaturation, imageOptionsStandart.SaturationMax, maxValueParamImageOptions);
                    opt.Acutance = Helper.Scaling(imgOpt.bySharpness, imageOptionsStandart.AcutanceMax, maxValueParamImageOptions);
                    opt.WBRed = Helper.Scaling(imgOpt.byRed, imageOptionsStandart.WBRedMax, maxValueParamImageOptions);
                    opt.WBBlue = Helper.Scaling(imgOpt.byBlue, imageOptionsStandart.WBBlueMax, maxValueParamImageOptions);
                    opt.Contrast = Helper.Scaling(imgOpt.byContrast, imageOptionsStandart.ContrastMax, maxValueParamImageOptions);
                    opt.Gamma = Helper.Scaling(imgOpt.byGamma, imageOptionsStandart.GammaMax, maxValueParamImageOptions);
                    opt.Hue = Helper.Scaling(imgOpt.byHue, imageOptionsStandart.HueMax, maxValueParamImageOptions);

                    return opt;
                }
                else if (_camModel == "B130")
                {
                    B130ImageOptions opt = new B130ImageOptions();
                    HH_DOOM_CONFIG doomConfig = GET_HH_DOOM_CONFIG();
                    // B130 raw values run from 0 to 255 and are returned as percentages. For
                    // example, a raw 153 gives 153 / 255 * 100 = 60.
                    opt.BLC =       (byte)Math.Round((float)((float)doomConfig.nBLCValue / 255.0f * 100.0), 0);
                    opt.Red =       (byte)Math.Round((float)((float)doomConfig.nAWBRed / 255.0f * 100.0), 0);
                    opt.Blue =      (byte)Math.Round((float)((float)doomConfig.nAWBBlue / 255.0f * 100.0), 0);
                    // Convert.ToBoolean on a numeric byte yields true for any non-zero value.
                    opt.BLCFlag = Convert.ToBoolean(doomConfig.bBLC);
                    opt.WDRFlag = Convert.ToBoolean(doomConfig.bWDRMode);
                    opt.AWBFlag = Convert.ToBoolean(doomConfig.bAWB);

                    return opt;
                }
                
                bool isNeedDisconnect = LogOn();

                BSeriesImageOptions opts = new BSeriesImageOptions();
                object bufPointer = null;
                try
                {
                    // The signal config is read for the connection's own channel. A non-success
                    // code throws and ends up wrapped as CameraParamsReceptionException.
                    retCode = ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HHCMD_GET_VIDEO_SIGNAL_CONFIG, _conString.channel, out bufPointer);

                    if( retCode != HHERR_CODE.HHERR_NOERROR )
                    {
                        throw new SDKFunctionCallException("HHNET_GetServerConfig(" + "HHCMD_GET_VIDEO_SIGNAL_CONFIG" + ")", _conString.ip, retCode.ToString());
                    }

                    // The SDK returns a boxed object, and this cast must match the command's reply
                    // type.
                    VIDEO_SIGNAL_CONFIG imgopt = (VIDEO_SIGNAL_CONFIG)(bufPointer);

                    if (_camModel != "B2.970")
                    {
                        // On these models Brightness and Hue are raw 0..255, while Contrast and
                        // Saturation are raw 0..127. For example, a Contrast of 64 gives 64 / 127
                        // * 100 = 50.39, which rounds to 50.
                        opts.Brightness = (byte)Math.Round((float)((float)imgopt.Brightness / 255.0f * 100.0f), 0);
                        opts.Contrast = (byte)Math.Round(((float)imgopt.Contrast / 127.0f) * 100.0f);
                        opts.Hue = (byte)Math.Round((float)((float)imgopt.Hue / 255.0f * 100.0f), 0);
                        opts.Saturation = (byte)Math.Round(((float)imgopt.Saturation / 127.0f) * 100.0f);
                    }
                    else
                    {
                        opts.Brightness = (byte)Math.Round((float)((float)imgopt.Brightness / 255.0f * 100.0f), 0);
                        // On B2.970, Contrast is raw 1..7 and is mapped linearly onto 0..100. A
                        // raw 4 gives (4 - 1) / 6 * 100 = 50, and a raw 7 gives 100. Results above
                        // 100 are capped at 100.
                        opts.Contrast = (byte)Math.Round((float)((((float)imgopt.Contrast - 1) / 6.0f) * 100.0f), 0);
                        if (opts.Contrast > 100)
                        {
                            opts.Contrast = 100;
                        }
                        if(opts.Contrast < 0) 
                        {
                            opts.Contrast = 0;
                        }
                        // Saturation is raw 1..3 on B2.970, so a raw 2 gives (2 - 1) / 2 * 100 =
                        // 50.
                        opts.Saturation = (byte)Math.Round((float)(((float)imgopt.Saturation - 1) / 2.0f * 100.0f), 0);
                        if (opts.Saturation > 100)
                        {
                            opts.Saturation = 100;
                        }
                        if (opts.Saturation < 0)
                        {
                            opts.Saturation = 0;
                        }

                        // A second read uses the same command with channel + 48. In its reply,
                        // Brightness == 1 means Mirror and Hue == 1 means Flip. If this read
                        // fails, no exception is thrown and Mirror and Flip keep their defaults.
                        object bufPointer2 = null;
                        retCode = ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HHCMD_GET_VIDEO_SIGNAL_CONFIG, _conString.channel + 48, out bufPointer2);
                        if (retCode == HHERR_CODE.HHERR_NOERROR)
                        {
                            VIDEO_SIGNAL_CONFIG imgoptAdditional = (VIDEO_SIGNAL_CONFIG)(bufPointer2);
                            opts.Mirror = imgoptAdditional.Brightness == 1 ? true : false;
                            opts.Flip = imgoptAdditional.Hue == 1 ? true : false;
                        }
                    }
                    // This value is stored for GetLensControlConfig, which decodes its upper four
                    // bits as lens flags.
                    imageOptionsChannelNum = imgopt.ChannelNum;
                }
                finally
                {
                    if (isNeedDisconnect)
                    {
                        LogOff();
                    }
                }
                return opts;
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                // The wrapped exception keeps the original as its inner exception and names this
                // operation.
                throw new CameraParamsReceptionException(_conString, "GetImageOptions", e);
            }
            // This is reached only after a thread abort and returns an options object with default
            // values.
            return new BSeriesImageOptions();
        }

        /// <summary>
        /// get camera's default image options
        /// </summary>
        /// <returns>CameraImageOptions</returns>
        public override IAMImageOptions GetDefaultImageOptions()
        {
            try
            {
                // Three groups of models take the base class defaults: IsNew2Model; "B-9xx" and
                // "B2.970"; and B1000Server and "B-10xx". They are checked in that order.
                if (IsNew2Model)
                {
                    return base.GetDefaultImageOptions();
                }
                if (_camModel == "B-9xx" || _camModel == "B2.970")
                {
                    return base.GetDefaultImageOptions();
                }

                if (_camModel.ContainsIn(BCamModels.B1000Server) ||
                    _camModel == "B-10xx")
                {
                    return base.GetDefaultImageOptions();
                }
                
                if (_camModel.ContainsIn(BCamModels.B900Server))
                {
                    // B900Server gets four fixed constructor arguments. What each position means
                    // is defined by BSeriesImageOptions.
                    return new BSeriesImageOptions(50, 50, 51, 59);
                }
                if (_camModel == "B130")
                {
                    // The B130 defaults are raw device values turned into percentages: 10 / 255 *
                    // 100 = 3.92 gives 4, 130 / 255 * 100 = 50.98 gives 51, and 153 / 255 * 100 =
                    // 60. All three flags are off.
                    return new B130ImageOptions(){BLC  = (byte)Math.Round((float)(10.0f / 255.0f * 100.0f), 0),
                        Blue = (byte)Math.Round((float)(130.0f / 255.0f * 100.0f), 0),
                        Red  = (byte)Math.Round((float)(153.0f / 255.0f * 100.0f), 0),
                        BLCFlag = false,
                        WDRFlag = false,
                        AWBFlag = false
                    };
                }

                //model == unknown
                if (_camModel == "unknown")
                {
                    // This matches only the literal model string "unknown".
                    return new BSeriesImageOptions(50, 0, 55, 74);
                }

            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                throw new CameraParamsReceptionException(_conString, "GetDefaultImageOptions", e);
            }
            // Any model not matched above, and a thread abort, falls through to a parameterless
            // BSeriesImageOptions.
            return new BSeriesImageOptions();
        }

        /// <summary>
        /// Set camera's image options
        /// </summary>
        /// <param name="value">CameraImageOptions. For setter value from input options</param>
        /// <returns>result code of the setting.</returns>
        protected override HHERR_CODE SendImageOptions2Camera(IAMImageOptions value)
        {
            bool isNeedDisconnect = false;
            HHERR_CODE retCode = 0;

            try
            {
                // The session is opened before the branch, so every model path here shares one
                // LogOn and one LogOff.
                isNeedDisconnect = LogOn();

                if (IsNew2Model)
                {
                    // The value must be a BSeriesImageOptions here. Any other concrete type fails
                    // the cast, and the error is wrapped as CameraParamsSetException. The current
                    // sensor values are read first, so fields the standard marks unsupported go
                    // back unchanged.
                    BSeriesImageOptions opt = (BSeriesImageOptions)value;
                    ImageOptionsStandart imageOptionsStandart = ImageOptionsStandart.Distribute(_camModel, this.FirmwareVersion as BSeriesFirmwareVersion);
                    VIDEO_IN_SENSOR_S s_opt = getImageOptionsNew();
                    // Each field is converted from maxValueParamImageOptions to the device
                    // maximum, and only when the standard marks it supported. Gamma, Acutance and
                    // WBGreen can therefore be skipped independently.
                    if (imageOptionsStandart.BrightnessSupported)
                    {
                        s_opt.byBrightness = Helper.Scaling(opt.Brightness, maxValueParamImageOptions, imageOptionsStandart.BrightnessMax);
                    }
                    if (imageOptionsStandart.ContrastSupported)
                    {
                        s_opt.byContrast = Helper.Scaling(opt.Contrast, maxValueParamImageOptions, imageOptionsStandart.ContrastMax);
                    }
                    if (imageOptionsStandart.SaturationSupported)
                    {
                        s_opt.bySaturation = Helper.Scaling(opt.Saturation, maxValueParamImageOptions, imageOptionsStandart.SaturationMax);
                    }
                    if (imageOptionsStandart.AcutanceSupported)
                    {
                        s_opt.bySharpness = Helper.Scaling(opt.Acutance, maxValueParamImageOptions, imageOptionsStandart.AcutanceMax);
                    }
                    if (imageOptionsStandart.HueSupported)
                    {
                        s_opt.byHue = Helper.Scaling(opt.Hue, maxValueParamImageOptions, imageOptionsStandart.HueMax);
                    }
                    if (imageOptionsStandart.GammaSupported)
                    {
                        s_opt.byGamma = Helper.Scaling(opt.Gamma, maxValueParamImageOptions, imageOptionsStandart.GammaMax);
                    }
                    if (imageOptionsStandart.WBRedSupported)
                    {
                        s_opt.byRed = Helper.Scaling(opt.WBRed, maxValueParamImageOptions, imageOptionsStandart.WBRedMax);
                    }
                    if (imageOptionsStandart.WBBlueSupported)
                    {
                        s_opt.byBlue = Helper.Scaling(opt.WBBlue, maxValueParamImageOptions, imageOptionsStandart.WBBlueMax);
                    }
                    if (imageOptionsStandart.WBGreenSupported)
                    {
                        s_opt.byGreen = Helper.Scaling(opt.WBGreen, maxValueParamImageOptions, imageOptionsStandart.WBGreenMax);
                    }
                    retCode = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.NETCMD_SET_VI_SENSOR, s_opt,
                           (int)_conString.channel, true);
                    if (retCode != HHERR_CODE.HHERR_NOERROR)
                    {
                        throw new SDKFunctionCallException("HHNET_SetServerConfig(" + "NETCMD_SET_VI_SENSOR" + ")", _conString.ip, retCode.ToString());
                    }
                    
                }
                else if (_camModel.ContainsIn(new string[] { "B130" }))
                {
                    // The B130 path is a read-modify-write of the dome config. Percentages map
                    // back onto 0..255, so 60 becomes 60 / 100 * 255 = 153, which GetImageOptions
                    // reads back as 60.
                    B130ImageOptions opt = (B130ImageOptions)value;
                    HH_DOOM_CONFIG doomConfig = GET_HH_DOOM_CONFIG();
                    doomConfig.bAWB    = Convert.ToByte(opt.AWBFlag);
                    doomConfig.bBLC    = Convert.ToByte(opt.BLCFlag);
                    doomConfig.bWDRMode= Convert.ToByte(opt.WDRFlag);
                    doomConfig.nAWBBlue= (byte)Math.Round((float)((float)opt.Blue / 100.0f * 255.0f), 0);
                    doomConfig.nAWBRed = (byte)Math.Round((float)((float)opt.Red / 100.0f * 255.0f), 0);
                    doomConfig.nBLCValue = (byte)Math.Round((float)((float)opt.BLC / 100.0f * 255.0f), 0);
                    SET_HH_DOOM_CONFIG(doomConfig);
                }
                else
                {
                    // This structure starts fresh instead of from the camera's current values, so
                    // any field not set below is sent with its default.
                    VIDEO_SIGNAL_CONFIG imageOpt = new VIDEO_SIGNAL_CONFIG();
                    if (_camModel != "B2.970")
                    {
                        // These are the inverses of the reads in GetImageOptions. A Saturation of
                        // 50 gives 63.5, which Math.Round's default round-to-even turns into 64,
                        // and that reads back as 64 / 127 * 100 = 50.39, or 50.
                        imageOpt.Saturation = (byte)Math.Round((float)((float)value.Saturation / 100.0f * 127.0f));
                        imageOpt.Hue = (byte)Math.Round((float)((float)value.Hue / 100.0f * 255.0f), 0);
                        imageOpt.Contrast = (byte)Math.Round((float)((float)value.Contrast / 100.0f * 127.0f));
                        imageOpt.Brightness = (byte)Math.Round((float)((float)value.Brightness / 100.0f * 255.0f));
                    }
                    else
                    {
                        imageOpt.Brightness = (byte)Math.Round((float)((float)value.Brightness / 100.0f * 255.0f), 0);
                        // For B2.970, Contrast goes from percent to raw 1..7: 50 gives 0.5 * 6 + 1
                        // = 4.
                        imageOpt.Contrast = (byte)Math.Round((float)(((float)value.Contrast / 100.0f) * 6.0f + 1.0f), 0);
                        if (imageOpt.Contrast > 7)
                        {
                            value.Contrast = 7;
                        }
                        if (imageOpt.Contrast < 1)
                        {
                            value.Contrast = 1;
                        }
                        // Saturation goes from percent to raw 1..3, so 50 gives 2. The result is
                        // then clamped to 1..3.
                        imageOpt.Saturation = (byte)Math.Round((float)((float)value.Saturation / 100.0f * 2.0f + 1.0f), 0);
                        if (imageOpt.Saturation > 3)
                        {
                            imageOpt.Saturation = 3;
                        }
                        if (imageOpt.Saturation < 1)
                        {
                            imageOpt.Saturation = 1;
                        }


                        
                        // This record mirrors the extra read at channel + 48 in GetImageOptions,
                        // with Brightness carrying Mirror as 1 or 0 and Hue carrying Flip as 1 or
                        // 0.
                        VIDEO_SIGNAL_CONFIG imageOpt2 = new VIDEO_SIGNAL_CONFIG();

                        if ( ((BSeriesImageOptions)value).Mirror == true )  
                        {
                            imageOpt2.Brightness = 1;  
                        }
                        else
                        {
                            imageOpt2.Brightness = 0;  
                        }
                        if ( ((BSeriesImageOptions)value).Flip == true ) 
                        {
                            imageOpt2.Hue = 1;  
                        }
                        else
                        {
                            imageOpt2.Hue = 0;  
                        }
                        // Saturation here is copied as the caller's percentage, without
                        // conversion.
                        imageOpt2.Saturation = ((BSeriesImageOptions)value).Saturation;  
                        // Both fields are adjusted on a freshly constructed structure: ChannelNo
                        // is raised by 48 from its initial value, and ChannelNum keeps only its
                        // low four bits.
                        imageOpt2.ChannelNo = (byte)(imageOpt2.ChannelNo + 48);
                        imageOpt2.ChannelNum = Convert.ToByte(imageOpt2.ChannelNum & 0x0F);

                       
                        // The mirror/flip record is written before the main record. Its result
                        // code is replaced by the main write's, so only the main write decides
                        // whether an exception is thrown.
                        retCode = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_VIDEO_SIGNAL_CONFIG, 
                            imageOpt2, (int)_conString.channel + 48, true);
                    }
                    retCode = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_VIDEO_SIGNAL_CONFIG, 
                        imageOpt, (int)_conString.channel, true);                                     
                    if (retCode != HHERR_CODE.HHERR_NOERROR)
                    {
                        throw new SDKFunctionCallException("HHNET_SetServerConfig(" + "HHCMD_SET_VIDEO_SIGNAL_CONFIG" + ")", _conString.ip, retCode.ToString());
                    }                    
                }
               
            }
            catch (ThreadAbortException)
            {
                // A thread abort comes back as HHERR_FAILD rather than as an exception.
                retCode = HHERR_CODE.HHERR_FAILD;
            }
            catch (Exception e)
            {
                throw new CameraParamsSetException(_conString, "SendImageOptions2Camera", e);
            }
            finally
            {
                // Only a session opened by this call is closed here.
                if (isNeedDisconnect)
                {
                    LogOff();
                }
            }
            return retCode;
        }




        #endregion
        
        #region Lens Control Config


        public LensConfig GetLensControlConfig()
        {
            // IsNew2Model cameras and "B130" have no lens config on this path and get null back,
            // so callers must handle null.
            if (IsNew2Model || _camModel == "B130")
            {
                return null;
            }
            bool isNeedDisconnect = false;
            // The config is created before the try block, so after a thread abort the caller gets
            // an object whose fields are still at their defaults.
            LensConfig config = new LensConfig();
            try
            {
                isNeedDisconnect = LogOn();

                HHERR_CODE retCode = HHERR_CODE.HHERR_NOERROR;
                // GetImageOptions is called only for its side effect of refreshing
                // imageOptionsChannelNum, and its result is discarded. Because IsNew2Model and
                // "B130" have already returned, it takes the VIDEO_SIGNAL_CONFIG path.
                GetImageOptions();
                // The upper nibble holds four flags: 0x80 AWB, 0x40 AGC, 0x20 BLC and 0x10 auto
                // iris. For example, ChannelNum 0xA3 masks to 0xA0, which gives AWB and BLC true
                // and AGC and auto iris false.
                int channelNumber = imageOptionsChannelNum & 0xF0;

                config.AWB = Convert.ToBoolean(channelNumber & 0x80);
                config.AGC = Convert.ToBoolean(channelNumber & 0x40);
                config.BLC = Convert.ToBoolean(channelNumber & 0x20);
                config.AutoIrisConfig = Convert.ToBoolean(channelNumber & 0x10);
                if (_camModel == "B-10xx")
                {
                    // IsAGCSupport is set only for "B-10xx". Other models keep LensConfig's
                    // default.
                    config.IsAGCSupport = true;
                }

                // B2970Megapixel models read three more records at channel + 0x40, + 0x50 and +
                // 0x80. Each reuses VIDEO_SIGNAL_CONFIG, with Brightness as a flag and Hue as a
                // value, and the last one also uses Saturation as a flag. Any failed read throws.
                if (_camModel.ContainsIn(BCamModels.B2970Megapixel))
                {
                    object bufPointer = null;
                    retCode = ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HHCMD_GET_VIDEO_SIGNAL_CONFIG, 0x40 + _conString.channel
                                , out bufPointer);
                    if (retCode != HHERR_CODE.HHERR_NOERROR)
                    {
                        throw new SDKFunctionCallException("HHNET_GetServerConfig(" + "HHCMD_GET_VIDEO_SIGNAL_CONFIG, 0x40" + ")", _conString.ip, retCode.ToString());
                    }
                    VIDEO_SIGNAL_CONFIG imgopt = (VIDEO_SIGNAL_CONFIG)(bufPointer);
                    config.ME = Convert.ToBoolean(imgopt.Brightness);
                    // MESpeed and FixedShutterValue are returned raw. SlowShutterSpeed, by
                    // contrast, is converted to a percentage.
                    config.MESpeed = (int)imgopt.Hue;
                    retCode = ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HHCMD_GET_VIDEO_SIGNAL_CONFIG, 0x50 + _conString.channel
                                , out bufPointer);
                    if (retCode != HHERR_CODE.HHERR_NOERROR)
                    {
                        throw new SDKFunctionCallException("HHNET_GetServerConfig(" + "HHCMD_GET_VIDEO_SIGNAL_CONFIG, 0x50" + ")", _conString.ip, retCode.ToString());
                    }
                    imgopt = (VIDEO_SIGNAL_CONFIG)(bufPointer);
                    config.SlowShutter = Convert.ToBoolean(imgopt.Brightness);
                    // A raw 128 gives 128 / 255 * 100 = 50.2, which rounds to 50.
                    // SetLensControlConfig applies the inverse.
                    config.SlowShutterSpeed = (int)Math.Round((float)((float)imgopt.Hue / 255.0f * 100.0f), 0);
                    retCode = ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HHCMD_GET_VIDEO_SIGNAL_CONFIG, 0x80 + _conString.channel
                                , out bufPointer);
                    if (retCode != HHERR_CODE.HHERR_NOERROR)
                    {
                        throw new SDKFunctionCallException("HHNET_GetServerConfig(" + "HHCMD_GET_VIDEO_SIGNAL_CONFIG, 0x80" + ")", _conString.ip, retCode.ToString());
                    }
                    imgopt = (VIDEO_SIGNAL_CONFIG)(bufPointer);
                    config.AutoShutter = Convert.ToBoolean(imgopt.Brightness);
                    config.FixedShutterValue = (int)imgopt.Hue;
                    config.ColorConvertion = Convert.ToBoolean(imgopt.Saturation);
                }                                         

            }
            catch(ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                throw new CameraParamsReceptionException(_conString, "GetLensControlConfig", e);
            }
            finally
            {
                if (isNeedDisconnect)
                {
                    LogOff();
                }
            }
            return config;
        }


        public HHERR_CODE SetLensControlConfig(LensConfig value)
        {
            if(value == null)
            {
                throw new ArgumentNullException("value");
            }
            // The same administrator-only check as SetVideoConfigAll. It runs before the model
            // check, so a lower-level user is refused even on models where the call would do
            // nothing.
            CheckSecurityLevel((UserSecurityLevelType sl) => sl == UserSecurityLevelType.Administrator);
            HHERR_CODE retCode = HHERR_CODE.HHERR_NOERROR;

            // For IsNew2Model and "B130" nothing is written, and the call reports success.
            if (IsNew2Model || _camModel == "B130")
            {
                return retCode;
            }
            bool isNeedDisconnect = false;

            try
            {
                isNeedDisconnect = LogOn();

                // One TW2824_CTRL is reused for four writes, in the order AWB, AGC, BLC, auto
                // iris. Only Data and nReserved[0] change between them, and nReserved[0] holds a
                // different fixed value for each setting.
                TW2824_CTRL tw = new TW2824_CTRL();
                tw.Page = 0;
                tw.RegNo = 0;
                tw.nReserved = new uint[8];

                tw.nReserved[1] = 0;



                // Convert.ToByte on a bool gives 1 for true and 0 for false.
                tw.Data = Convert.ToByte(value.AWB);
                
                tw.nReserved[0] = 833;
                retCode = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_TW2824,
                    tw, (int)_conString.channel, true);

                // Each write is checked before the next one. A failure throws at once, so settings
                // already written stay applied on the camera while the rest are skipped.
                if (retCode != HHERR_CODE.HHERR_NOERROR)
                {
                    throw new SDKFunctionCallException("HHNET_SetServerConfig(" + "HHCMD_NET.HHCMD_SET_TW2824" + ")", _conString.ip, retCode.ToString());
                }

                tw.Data = Convert.ToByte(value.AGC);
                tw.nReserved[0] = 834;
                retCode = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_TW2824,
                    tw, (int)_conString.channel, true);

                if (retCode != HHERR_CODE.HHERR_NOERROR)
                {
                    throw new SDKFunctionCallException("HHNET_SetServerConfig(" + "HHCMD_NET.HHCMD_SET_TW2824" + ")", _conString.ip, retCode.ToString());
                }

                tw.Data = Convert.ToByte(value.BLC);
                tw.nReserved[0] = 835;
                retCode = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_TW2824,
                    tw, (int)_conString.channel, true);

                if (retCode != HHERR_CODE.HHERR_NOERROR)
                {
                    throw new SDKFunctionCallException("HHNET_SetServerConfig(" + "HHCMD_NET.HHCMD_SET_TW2824" + ")", _conString.ip, retCode.ToString());
                }

                tw.Data = Convert.ToByte(value.AutoIrisConfig);
                tw.nReserved[0] = 836;
                retCode = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_TW2824,
                    tw, (int)_conString.channel, true);

                if (retCode != HHERR_CODE.HHERR_NOERROR)
                {
                    throw new SDKFunctionCallException("HHNET_SetServerConfig(" + "HHCMD_NET.HHCMD_SET_TW2824" + ")", _conString.ip, retCode.ToString());
                }

                // A value of -1 in MESpeed, SlowShutterSpeed or FixedShutterValue skips that whole
                // record, flag included. opt is shared by the three writes, so a field set for an
                // earlier write is sent again unless overwritten. Saturation is set only before
                // the last write.
                if (_camModel.ContainsIn(BCamModels.B2970Megapixel))
                {
                    VIDEO_SIGNAL_CONFIG opt = new VIDEO_SIGNAL_CONFIG();
                    if (value.MESpeed != -1)
                    {
                        opt.Brightness = Convert.ToByte(value.ME);
                        // MESpeed is sent as a raw byte, matching how GetLensControlConfig returns
                        // it.
                        opt.Hue = (byte)(value.MESpeed);
                        retCode = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_VIDEO_SIGNAL_CONFIG,
                            opt, 0x40 + (int)_conString.channel, true);                                     
                        if (retCode != HHERR_CODE.HHERR_NOERROR)
                        {
                            throw new SDKFunctionCallException("HHNET_SetServerConfig(" + "HHCMD_SET_VIDEO_SIGNAL_CONFIG, 0x40" + ")", _conString.ip, retCode.ToString());
                        }
                    }
                    if (value.SlowShutterSpeed != -1)
                    {
                        opt.Brightness = Convert.ToByte(value.SlowShutter);
                        // The value is a percent of 255, as GetLensControlConfig returns it, and
                        // is mapped back onto 0..255 here.
                        opt.Hue = (byte)Math.Round((float)((float)value.SlowShutterSpeed / 100.0f * 255.0f), 0);
                        retCode = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_VIDEO_SIGNAL_CONFIG,
                            opt, 0x50 + (int)_conString.channel, true);
                        if (retCode != HHERR_CODE.HHERR_NOERROR)
                        {
                            throw new SDKFunctionCallException("HHNET_SetServerConfig(" + "HHCMD_SET_VIDEO_SIGNAL_CONFIG, 0x50" + ")", _conString.ip, retCode.ToString());
                        }
                    }
                    if (value.FixedShutterValue != -1)
                    {
                        opt.Brightness = Convert.ToByte(value.AutoShutter);
                        // FixedShutterValue is raw, just like MESpeed.
                        opt.Hue = (byte)(value.FixedShutterValue);
                        opt.Saturation = Convert.ToByte(value.ColorConvertion);
                        retCode = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_VIDEO_SIGNAL_CONFIG,
                            opt, 0x80 + (int)_conString.channel, true);
                        if (retCode != HHERR_CODE.HHERR_NOERROR)
                        {
                            throw new SDKFunctionCallException("HHNET_SetServerConfig(" + "HHCMD_SET_VIDEO_SIGNAL_CONFIG, 0x80" + ")", _conString.ip, retCode.ToString());
                        }
                    }
                }

            }

            catch (Exception e)
            {
                // Every exception in this method, SDK failures included, is wrapped as
                // CameraParamsSetException tagged SetLensControlConfig.
                throw new CameraParamsSetException(_conString, "SetLensControlConfig", e);
            }
            finally
            {
                if (isNeedDisconnect)
                {
                    LogOff();
                }
            }
            return retCode;
        }

        /// <summary>
        /// Steps the lens with a single TW2824 write, sending Data 1 for plus and 0 for minus.
        /// Unlike the other setters, there is no administrator or model check, and an SDK failure
        /// comes back as the return code rather than as an exception.
        /// </summary>
        public HHERR_CODE LensPlusMinus(bool plus)
        {            
            bool isNeedDisconnect = false;
            HHERR_CODE retCode = HHERR_CODE.HHERR_NOERROR; 

            try
            {
                isNeedDisconnect = LogOn();

                TW2824_CTRL tw = new TW2824_CTRL();
                tw.Page = 0;
                tw.RegNo = 0;
                tw.nReserved = new uint[8];
                // A fixed selector value, different from the four used in SetLensControlConfig,
                // picks the lens-step action.
                tw.nReserved[0] = 837;
                tw.Data = Convert.ToByte(plus);
                retCode = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_TW2824,
                tw, (int)_conString.channel, true);                                     

            }
            catch (ThreadAbortException)
            {
                // A thread abort is reported as HHERR_FAILD.
                retCode = HHERR_CODE.HHERR_FAILD;
            }
            catch (Exception e)
            {
                throw new CameraParamsSetException(_conString, "LensPlusMinus", e);
            }
            finally
            {
                if (isNeedDisconnect)
                {
                    LogOff();
                }
                
            }
            return retCode;
        }


        /// <summary>
        /// Reads the B130 dome config from the user data block at fixed index 0x81, which does not
        /// depend on the connection's channel, and converts the bytes with ToolsClass.ByteToStruct.
        /// Other models, and a thread abort, get a default-constructed HH_DOOM_CONFIG with no
        /// network access. GetImageOptions and SendImageOptions2Camera both rely on it, and
        /// SendImageOptions2Camera then edits the result and writes it back through
        /// SET_HH_DOOM_CONFIG.
        /// </summary>
        private HH_DOOM_CONFIG GET_HH_DOOM_CONFIG()
        {
            HH_DOOM_CONFIG result = new HH_DOOM_CONFIG();
            if(_camModel != "B130")
            {
                return result;
            }

            bool isNeedDisconnect = false;
            try
            {
                isNeedDisconnect = LogOn();
                
                object bufPointer = null;
                HHERR_CODE retCode = ExecNetClient.HHNET_GetServerConfig(hLogon, HHCMD_NET.HHCMD_GET_USERDATA
                    , 0x81, out bufPointer);
                if (retCode != HHERR_CODE.HHERR_NOERROR)
                {
                    throw new SDKFunctionCallException("HHNET_GetServerConfig(" + "HHCMD_GET_USERDATA" + ")", _conString.ip, retCode.ToString());
                }
                USERDATA_CONFIG userData = (USERDATA_CONFIG)bufPointer;
                // The userData bytes must match the HH_DOOM_CONFIG layout for ByteToStruct to
                // produce correct fields.
                result = (HH_DOOM_CONFIG)(ToolsClass.ByteToStruct(userData.userData, typeof(HH_DOOM_CONFIG)));                        
            }
            catch (ThreadAbortException)
            {}
            catch (Exception e)
            {
                throw new CameraParamsReceptionException(_conString, "GET_HH_DOOM_CONFIG", e);
            }
            finally
            {
                // Logs off only when this helper opened the session, so a caller's existing
                // session stays open.
                if (isNeedDisconnect)
                {
                    LogOff();
                }
                
            }
            return result;
        }
        #endregion
    }
}
