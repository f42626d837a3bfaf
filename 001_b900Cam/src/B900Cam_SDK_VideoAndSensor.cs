/*
 * Reads and writes a camera's video encoding settings and its alarm-sensor settings through the
 * device network client, and runs the two modal dialogs that edit them. Every device call first
 * makes sure a connection exists. It opens one only when none is held, and closes it in finally
 * only if it opened it, so a connection the caller holds stays open. GetVideoConfig picks one of
 * three device layouts, converts the fields into an options object and caches the raw new-layout
 * data. SetVideoConfig takes from that cache the fields the options object does not carry, so a
 * read must come before a new-layout write. ConfigureVideo and ConfigureSensor read the settings,
 * show a form, then write back only the sections the form reports as changed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using VideoSource;
using Peldatro.Camera;
using System.Security.Cryptography;
using System.Threading;
using System.Data;
using System.Xml.Serialization;
using Peldatro.BSeries.CamSettings;
using Peldatro.CameraStream;
using Peldatro.ApplicationEnviroment;

using log4net;
using log4net.Config;
using System.Net.Sockets;

namespace b900Cam
{
    public partial class B900Cam : BSeriesBaseCamera
    {
        /// <summary>
        /// Returns the video options for conString.channel, or throws
        /// CameraParamsReceptionException. A non-OK device code is thrown only after the finally
        /// block has closed any connection this call opened. Every other exception except
        /// ThreadAbortException is wrapped, with the original kept as the inner exception. Three
        /// layouts are handled: the full new config (all channels, not for B1018), the per-channel
        /// B1018 config, and the legacy config.
        /// </summary>
        public override IAMVideoOptions GetVideoConfig()
        {
            // True only when this call opened the connection; the finally block checks it so that
            // a connection the caller already held is not closed.
            bool isConectByMe = false;

            if (status != ConStatus.Connected)
            {
                // A failed connect throws before the try block, so there is nothing to disconnect
                // on this path.
                HHERR_CODE ec = Connect();
                if (ec != HHERR_CODE.HERR_OK)
                {
                    throw new CameraParamsReceptionException(conString, "VideoConfig");
                }

                isConectByMe = true;
            }

            // Even after a successful connect the logon handle must be non-zero, since every
            // device request below passes it.
            if (_hLogon == IntPtr.Zero)
            {
                throw new CameraParamsReceptionException(conString, "VideoConfig");
            }

            // Counts attempts for the busy-retry loop in the full-config branch; the other
            // branches make a single request.
            int try_count = 0;
            // Starts as OK and is overwritten by whichever branch runs; the code after the try
            // block relies on it to tell success from a device error.
            HHERR_CODE rc = HHERR_CODE.HERR_OK;
            try
            {
                IAMVideoOptions vo = new VideoOptions();

                // The full DVS_Parameter_New read is used when the model carries resolution in its
                // video options and is not a B1018. B1018 devices read one channel's config, and
                // all other models use the legacy DVS_Parameter layout.
                if (ResolutionInVideoOptions() && !IsB1018)
                {
                    DVS_Parameter_New oDVSParameter;
                    oDVSParameter = new DVS_Parameter_New();

                    // Up to three requests: try_count is 0, 1 and 2 when compared, so the fourth
                    // comparison ends the loop. Only HERR_DEVICE_BUSY repeats. Any other code,
                    // success or error, stops it at once. If all three replies are busy, rc stays
                    // busy and the method throws after the finally block.
                    while (try_count++ < 3)
                    {
                        rc = ExecNetClient.HHNET_GetServerConfig_New<DVS_Parameter_New>(_hLogon, HHCMD_NET.HHCMD_GET_CONFIG_NEW, out oDVSParameter);

                        if (rc != HHERR_CODE.HERR_DEVICE_BUSY)
                        {
                            break;
                        }
                    }

                    if (rc == HHERR_CODE.HERR_OK)
                    {
                        // sysVideo holds one entry per channel, indexed by the connection's
                        // channel. An index past its end throws and is wrapped as a reception
                        // exception.
                        VIDEO_CONFIG_NEW configVideo = oDVSParameter.sysVideo[conString.channel];
                        // Convert.ToByte and Convert.ToUInt32 throw OverflowException for
                        // out-of-range values, which the general catch turns into
                        // CameraParamsReceptionException.
                        vo.BitflowType = Convert.ToByte(configVideo.stMainVEncCtrl.BitflowType);
                        vo.Bitrate = Convert.ToUInt32(configVideo.stMainVEncCtrl.Bitrate);
                        vo.BitrateOSD = (byte)configVideo.stBitrateOSD.Show;
                        vo.Brightness = configVideo.Brightness;
                        vo.Contrast = configVideo.Contrast;

                        vo.DateOSD = (byte)configVideo.stDateOSD.Show;
                        vo.FrameRate = configVideo.stMainVEncCtrl.FrameRate;
                        vo.Hue = configVideo.Hue;
                        vo.KeyInterval = Convert.ToUInt32(configVideo.stMainVEncCtrl.KeyInterval);
                        vo.Protocol = Convert.ToByte(configVideo.Protocol);
                        // The device's Qulity is zero-based while the options value is one-based.
                        // A device value of 0 becomes 1 here, and SetVideoConfig subtracts 1 again
                        // before sending.
                        vo.Quality = Convert.ToByte(configVideo.stMainVEncCtrl.Qulity + 1);

                        vo.Saturation = configVideo.Saturation;
                        vo.TimeOSD = (byte)configVideo.stTimeOSD.Show;

                        vo.Title = ToolsClass.ByteToStr(configVideo.Title);

                        vo.TitleOSD = (byte)configVideo.stTitleOSD.Show;
                        vo.WeekOSD = (byte)configVideo.stWeekOSD.Show;
                        vo.YTAddr = Convert.ToByte(configVideo.YTAddr);

                        // Main-stream encoder values fill vo itself. Minor-stream encoder values
                        // fill a separate VideoOptions stored in AltVideoStreamOpt, which needs vo
                        // to be the concrete VideoOptions type for the casts.
                        vo.ResolutionWidth = configVideo.stMainVEncCtrl.Width;
                        vo.ResolutionHeight = configVideo.stMainVEncCtrl.Height;
                        
                        ((VideoOptions)vo).EncType = (VideoSource.VideoFormat)configVideo.stMainVEncCtrl.EncType;

                        ((VideoOptions)vo).AltVideoStreamOpt = new VideoOptions();
                        ((VideoOptions)vo).AltVideoStreamOpt.BitflowType = Convert.ToByte(configVideo.stMinVEncCtrl.BitflowType);
                        ((VideoOptions)vo).AltVideoStreamOpt.Bitrate = Convert.ToUInt32(configVideo.stMinVEncCtrl.Bitrate);
                        ((VideoOptions)vo).AltVideoStreamOpt.FrameRate = configVideo.stMinVEncCtrl.FrameRate;
                        ((VideoOptions)vo).AltVideoStreamOpt.KeyInterval = Convert.ToUInt32(configVideo.stMinVEncCtrl.KeyInterval);
                        ((VideoOptions)vo).AltVideoStreamOpt.Quality = Convert.ToByte(configVideo.stMinVEncCtrl.Qulity + 1);
                        ((VideoOptions)vo).AltVideoStreamOpt.ResolutionWidth = configVideo.stMinVEncCtrl.Width;
                        // A minor-stream height of 592 is reported as 600; every other height
                        // passes through unchanged. SetVideoConfig maps 600 back to 592 only for
                        // B907 devices.
                        if (configVideo.stMinVEncCtrl.Height == 592)
                        {
                            ((VideoOptions)vo).AltVideoStreamOpt.ResolutionHeight = 600;
                        }
                        else
                        {
                            ((VideoOptions)vo).AltVideoStreamOpt.ResolutionHeight = configVideo.stMinVEncCtrl.Height;
                        }

                        ((VideoOptions)vo).AltVideoStreamOpt.EncType = (VideoSource.VideoFormat)configVideo.stMinVEncCtrl.EncType;

                        // Caches the whole per-channel array. SetVideoConfig later takes this
                        // channel's entry from it to resend fields the options object does not
                        // carry.
                        this.curNewVideoOptions = oDVSParameter.sysVideo;
                    }
                }
                else if (IsB1018)
                {
                    // B1018 branch: one request for the single channel's config, with no busy
                    // retry.
                    VIDEO_CONFIG_NEW oVideoConfig;
                    oVideoConfig = new VIDEO_CONFIG_NEW();

                    rc = ExecNetClient.HHNET_GetServerConfig_New<VIDEO_CONFIG_NEW>(_hLogon, HHCMD_NET.HHCMD_GET_VIDEOCFG_NEW, conString.channel, out oVideoConfig);

                    if (rc == HHERR_CODE.HERR_OK)
                    {
                        VIDEO_CONFIG_NEW configVideo = oVideoConfig;
                        // Same field mapping as the full-config branch, including the +1 quality
                        // shift and the 592-to-600 minor-stream height mapping.
                        vo.BitflowType = Convert.ToByte(configVideo.stMainVEncCtrl.BitflowType);
                        vo.Bitrate = Convert.ToUInt32(configVideo.stMainVEncCtrl.Bitrate);
                        vo.BitrateOSD = (byte)configVideo.stBitrateOSD.Show;
                        vo.Brightness = configVideo.Brightness;
                        vo.Contrast = configVideo.Contrast;

                        vo.DateOSD = (byte)configVideo.stDateOSD.Show;
                        vo.FrameRate = configVideo.stMainVEncCtrl.FrameRate;
                        vo.Hue = configVideo.Hue;
                        vo.KeyInterval = Convert.ToUInt32(configVideo.stMainVEncCtrl.KeyInterval);
                        vo.Protocol = Convert.ToByte(configVideo.Protocol);
                        vo.Quality = Convert.ToByte(configVideo.stMainVEncCtrl.Qulity + 1);

                        vo.Saturation = configVideo.Saturation;
                        vo.TimeOSD = (byte)configVideo.stTimeOSD.Show;

                        vo.Title = ToolsClass.ByteToStr(configVideo.Title);

                        vo.TitleOSD = (byte)configVideo.stTitleOSD.Show;
                        vo.WeekOSD = (byte)configVideo.stWeekOSD.Show;
                        vo.YTAddr = Convert.ToByte(configVideo.YTAddr);

                        vo.ResolutionWidth = configVideo.stMainVEncCtrl.Width;
                        vo.ResolutionHeight = configVideo.stMainVEncCtrl.Height;

                        ((VideoOptions)vo).EncType = (VideoSource.VideoFormat)configVideo.stMainVEncCtrl.EncType;

                        ((VideoOptions)vo).AltVideoStreamOpt = new VideoOptions();
                        ((VideoOptions)vo).AltVideoStreamOpt.BitflowType = Convert.ToByte(configVideo.stMinVEncCtrl.BitflowType);
                        ((VideoOptions)vo).AltVideoStreamOpt.Bitrate = Convert.ToUInt32(configVideo.stMinVEncCtrl.Bitrate);
                        ((VideoOptions)vo).AltVideoStreamOpt.FrameRate = configVideo.stMinVEncCtrl.FrameRate;
                        ((VideoOptions)vo).AltVideoStreamOpt.KeyInterval = Convert.ToUInt32(configVideo.stMinVEncCtrl.KeyInterval);
                        ((VideoOptions)vo).AltVideoStreamOpt.Quality = Convert.ToByte(configVideo.stMinVEncCtrl.Qulity + 1);
                        ((VideoOptions)vo).AltVideoStreamOpt.ResolutionWidth = configVideo.stMinVEncCtrl.Width;
                        if (configVideo.stMinVEncCtrl.Height == 592)
                        {
                            ((VideoOptions)vo).AltVideoStreamOpt.ResolutionHeight = 600;
                        }
                        else
                        {
                            ((VideoOptions)vo).AltVideoStreamOpt.ResolutionHeight = configVideo.stMinVEncCtrl.Height;
                        }

                        ((VideoOptions)vo).AltVideoStreamOpt.EncType = (VideoSource.VideoFormat)configVideo.stMinVEncCtrl.EncType;

                        // Cached for SetVideoConfig, which reads this field instead of
                        // curNewVideoOptions when IsB1018 is true.
                        this.curNewVideoConfig = oVideoConfig;
                    }
                }
                else
                {
                    // The legacy reply arrives as an object and is cast to DVS_Parameter below. A
                    // reply of another type throws InvalidCastException, which is wrapped as a
                    // reception exception.
                    object sysConfig = null;
                    rc = ExecNetClient.HHNET_GetServerConfig(_hLogon, HHCMD_NET.HHCMD_GET_CONFIG, conString.channel, out sysConfig);

                    if (rc == HHERR_CODE.HERR_OK)
                    {
                        DVS_Parameter sysVideoCfg = (DVS_Parameter)sysConfig;
                        VIDEO_CONFIG configVideo = sysVideoCfg.sysVideo[conString.channel];

                        // The legacy layout stores these values in the same units as the options
                        // object, so they are copied directly with no conversion and no quality
                        // shift.
                        vo.BitflowType = configVideo.BitflowType;
                        vo.Bitrate = configVideo.Bitrate;
                        vo.BitrateOSD = configVideo.BitrateOSD;
                        vo.Brightness = configVideo.Brightness;
                        vo.Contrast = configVideo.Contrast;

                        vo.DateOSD = configVideo.DateOSD;
                        vo.FrameRate = configVideo.FrameRate;
                        vo.Hue = configVideo.Hue;
                        vo.KeyInterval = configVideo.KeyInterval;
                        vo.Protocol = configVideo.Protocol;
                        vo.Quality = configVideo.Qulity;

                        vo.Saturation = configVideo.Saturation;
                        vo.TimeOSD = configVideo.TimeOSD;
                        vo.Title = ToolsClass.ByteToStr(configVideo.Title);

                        vo.TitleOSD = configVideo.TitleOSD;
                        vo.WeekOSD = configVideo.WeekOSD;
                        vo.YTAddr = configVideo.YTAddr;

                        #region VideoSize

                        // The legacy layout has no width or height fields. B504C is fixed at
                        // 352x288 and B9xx derives the size from sysVideoFormat. For any other
                        // model, or any other sysVideoFormat code, no resolution is assigned here.
                        if (CamModel == B504C)
                        {
                            vo.ResolutionWidth = 352;
                            vo.ResolutionHeight = 288;
                        }

                        if (CamModel == B9xx)
                        {
                            // For example, a sysVideoFormat of 1 gives 704x288, and 6 gives
                            // 176x144.
                            switch (sysVideoCfg.sysVideoFormat)
                            {
                                case 0:  //4CIF
                                    vo.ResolutionWidth = 704;
                                    vo.ResolutionHeight = 576;
                                    break;
                                case 1: //2CIF
                                    vo.ResolutionWidth = 704;
                                    vo.ResolutionHeight = 288;
                                    break;
                                case 2: //CIF,D1_P, 720P
                                    vo.ResolutionWidth = 352;
                                    vo.ResolutionHeight = 288;
                                    break;
                                case 6: //QCIF
                                    vo.ResolutionWidth = 176;
                                    vo.ResolutionHeight = 144;
                                    break;
                            }
                        }

                        #endregion
                    }
                }

                // Success returns vo. The finally block still runs first and closes a connection
                // opened by this call.
                if (rc == HHERR_CODE.HERR_OK)
                {
                    return vo;
                }
            }
            catch (ThreadAbortException exc)
            {
                // Rethrown so a thread abort is not wrapped in a reception exception.
                throw exc;
            }
            catch (Exception e)
            {
                // Any other failure, including the casts, array indexing and numeric conversions
                // above, is wrapped with the original as the inner exception.
                throw new CameraParamsReceptionException(conString, "VideoConfig", e);
            }
            finally
            {
                // Runs on the return path and on both throw paths.
                if (isConectByMe)
                {
                    Disconnect();
                }
            }

            // Reached only after a non-OK device code; the code's enum name goes into the message.
            if (rc != HHERR_CODE.HERR_OK)
            {
                throw new CameraParamsReceptionException(conString, "VideoConfig HHERR_CODE=" + rc.ToString());
            }

            return null;
        }

        /// <summary>
        /// Writes vOpt to conString.channel. It returns HERR_OK or throws CameraParamsSetException,
        /// whether the failure was a device code or an exception. It can shorten vOpt.Title in
        /// place to the device's length limit. The settings-changed notification is raised before
        /// the device code is checked.
        /// </summary>
        public override HHERR_CODE SetVideoConfig(IAMVideoOptions vOpt)
        {
            // True only when this call opened the connection, so the finally block leaves a
            // caller-held connection open.
            bool isConectByMe = false;
            if (status != ConStatus.Connected)
            {
                if (Connect() != HHERR_CODE.HERR_OK)
                {
                    throw new CameraParamsSetException(conString, "VideoConfig");
                }

                isConectByMe = true;
            }

            if (_hLogon == IntPtr.Zero)
            {
                throw new CameraParamsSetException(conString, "VideoConfig");
            }

            HHERR_CODE rc = HHERR_CODE.HERR_OK;
            try
            {
                // Unlike the read, this test does not exclude B1018 devices. For them, the
                // preserved fields are taken from curNewVideoConfig instead of the per-channel
                // array.
                if (ResolutionInVideoOptions())
                {
                    VIDEO_CONFIG_NEW configVideo_New = new VIDEO_CONFIG_NEW();

                    configVideo_New.stMainVEncCtrl.BitflowType = vOpt.BitflowType;
                    configVideo_New.stMainVEncCtrl.Bitrate = (int)vOpt.Bitrate;

                    configVideo_New.stBitrateOSD.Show = vOpt.BitrateOSD;
                    configVideo_New.Brightness = vOpt.Brightness;
                    configVideo_New.Contrast = vOpt.Contrast;

                    configVideo_New.stDateOSD.Show = vOpt.DateOSD;
                    configVideo_New.stMainVEncCtrl.FrameRate = vOpt.FrameRate;
                    configVideo_New.Hue = vOpt.Hue;
                    configVideo_New.stMainVEncCtrl.KeyInterval = (int)vOpt.KeyInterval;
                    configVideo_New.Protocol = vOpt.Protocol;
                    // Reverses the +1 applied on read: an options quality of 3 is sent as 2.
                    configVideo_New.stMainVEncCtrl.Qulity = vOpt.Quality - 1;
                    configVideo_New.Saturation = vOpt.Saturation;
                    configVideo_New.stTimeOSD.Show = vOpt.TimeOSD;
                    // 65 bytes. The title is cut to 64 characters below, and bytes past the copied
                    // ones keep the zero value they get when the array is created.
                    configVideo_New.Title = new byte[65];

                    configVideo_New.stMainVEncCtrl.EncType = (int)((VideoOptions)vOpt).EncType;

                    // The stream format recorded for this camera follows the requested main-stream
                    // encoding: H264 and H265 map directly, and any other value maps to MPEG4. It
                    // is set before the device request and stays set whatever that request
                    // returns.
                    if (((VideoOptions)vOpt).EncType == VideoSource.VideoFormat.VIDEO_ENC_H264)
                    {
                        this.streamInfo.VideoFormat = StreamFormat.H264;
                    }
                    else if (((VideoOptions)vOpt).EncType == VideoSource.VideoFormat.VIDEO_ENC_H265)
                    {
                        this.streamInfo.VideoFormat = StreamFormat.H265;
                    }
                    else
                    {
                        this.streamInfo.VideoFormat = StreamFormat.MPEG4;
                    }

                    // The minor-stream values need AltVideoStreamOpt to be non-null; a null there
                    // throws and is wrapped as a set exception.
                    configVideo_New.stMinVEncCtrl.BitflowType = ((VideoOptions)vOpt).AltVideoStreamOpt.BitflowType;
                    configVideo_New.stMinVEncCtrl.Bitrate = (int)((VideoOptions)vOpt).AltVideoStreamOpt.Bitrate;
                    configVideo_New.stMinVEncCtrl.EncType = (int)((VideoOptions)vOpt).AltVideoStreamOpt.EncType;
                    configVideo_New.stMinVEncCtrl.FrameRate = ((VideoOptions)vOpt).AltVideoStreamOpt.FrameRate;
                    // Inverse of the read-side 592-to-600 mapping, applied only on B907. There a
                    // requested height of 600 is sent as 592; other device types send 600
                    // unchanged.
                    if (((VideoOptions)vOpt).AltVideoStreamOpt.ResolutionHeight == 600 && DeviceType == B900DeviceType.B907)
                    {
                        configVideo_New.stMinVEncCtrl.Height = 592;
                    }
                    else
                    {
                        configVideo_New.stMinVEncCtrl.Height = ((VideoOptions)vOpt).AltVideoStreamOpt.ResolutionHeight;
                    }
                    configVideo_New.stMinVEncCtrl.KeyInterval = (int)((VideoOptions)vOpt).AltVideoStreamOpt.KeyInterval;
                    // Same one-based to zero-based quality shift as the main stream.
                    configVideo_New.stMinVEncCtrl.Qulity = ((VideoOptions)vOpt).AltVideoStreamOpt.Quality - 1;
                    configVideo_New.stMinVEncCtrl.Width = ((VideoOptions)vOpt).AltVideoStreamOpt.ResolutionWidth;



                    // The cut writes back into vOpt.Title, so the caller's object keeps the
                    // shortened title. If the converted bytes are longer than the 65-byte buffer,
                    // Array.Copy throws and the catch wraps it.
                    if (vOpt.Title.Length > 64)
                    {
                        vOpt.Title = vOpt.Title.Substring(0, 64);
                    }
                    byte[] szTitle = ToolsClass.StrToByte(vOpt.Title);
                    Array.Copy(szTitle, configVideo_New.Title, szTitle.Length);

                    configVideo_New.stTitleOSD.Show = vOpt.TitleOSD;
                    configVideo_New.stWeekOSD.Show = vOpt.WeekOSD;
                    configVideo_New.YTAddr = vOpt.YTAddr;
                    configVideo_New.stMainVEncCtrl.Width = vOpt.ResolutionWidth;
                    configVideo_New.stMainVEncCtrl.Height = vOpt.ResolutionHeight;

                    // Needs an earlier GetVideoConfig on this instance, because that call fills
                    // curNewVideoConfig (B1018) or curNewVideoOptions; the channel indexes the
                    // array.
                    VIDEO_CONFIG_NEW curgotVideoCfg = IsB1018 ? this.curNewVideoConfig : curNewVideoOptions[conString.channel];

                    // Values the options object does not carry are copied from the last read so
                    // the device receives them unchanged. These are the structure size, colour
                    // matrices, reserved bytes, OSD positions, encoder format and open flags, and
                    // picture settings.
                    configVideo_New.dwSize = curgotVideoCfg.dwSize;

                    configVideo_New.mtBlue = curgotVideoCfg.mtBlue;
                    configVideo_New.mtClear = curgotVideoCfg.mtClear;
                    configVideo_New.mtGamma = curgotVideoCfg.mtGamma;
                    configVideo_New.mtRed = curgotVideoCfg.mtRed;
                    configVideo_New.reseved = curgotVideoCfg.reseved;

                    configVideo_New.stBitrateOSD.X = curgotVideoCfg.stBitrateOSD.X;
                    configVideo_New.stBitrateOSD.Y = curgotVideoCfg.stBitrateOSD.Y;

                    configVideo_New.stDateOSD.X = curgotVideoCfg.stDateOSD.X;
                    configVideo_New.stDateOSD.Y = curgotVideoCfg.stDateOSD.Y;

                    configVideo_New.stMainVEncCtrl.EncFormat = curgotVideoCfg.stMainVEncCtrl.EncFormat;
                    configVideo_New.stMainVEncCtrl.Open = curgotVideoCfg.stMainVEncCtrl.Open;
                    configVideo_New.stMainVEncCtrl.Reserved = curgotVideoCfg.stMainVEncCtrl.Reserved;

                    configVideo_New.stMinVEncCtrl.EncFormat = curgotVideoCfg.stMinVEncCtrl.EncFormat;
                    configVideo_New.stMinVEncCtrl.Open = curgotVideoCfg.stMinVEncCtrl.Open;
                    configVideo_New.stMinVEncCtrl.Reserved = curgotVideoCfg.stMinVEncCtrl.Reserved;

                    configVideo_New.stPictureCfg = curgotVideoCfg.stPictureCfg;

                    configVideo_New.stTimeOSD.X = curgotVideoCfg.stTimeOSD.X;
                    configVideo_New.stTimeOSD.Y = curgotVideoCfg.stTimeOSD.Y;

                    configVideo_New.stTitleOSD.X = curgotVideoCfg.stTitleOSD.X;
                    configVideo_New.stTitleOSD.Y = curgotVideoCfg.stTitleOSD.Y;

                    configVideo_New.stWeekOSD.X = curgotVideoCfg.stWeekOSD.X;
                    configVideo_New.stWeekOSD.Y = curgotVideoCfg.stWeekOSD.Y;

                    rc = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_VIDEOCFG_NEW, configVideo_New, (int)conString.channel);
                }
                else
                {

                    // Legacy layout: fields are copied one to one, with no quality shift and no
                    // resolution fields, and are sent with the legacy video-config command.
                    VIDEO_CONFIG configVideo = new VIDEO_CONFIG();

                    configVideo.BitflowType = vOpt.BitflowType;
                    configVideo.Bitrate = vOpt.Bitrate;

                    configVideo.BitrateOSD = vOpt.BitrateOSD;
                    configVideo.Brightness = vOpt.Brightness;
                    configVideo.Contrast = vOpt.Contrast;

                    configVideo.DateOSD = vOpt.DateOSD;
                    configVideo.FrameRate = vOpt.FrameRate;
                    configVideo.Hue = vOpt.Hue;
                    configVideo.KeyInterval = vOpt.KeyInterval;
                    configVideo.Protocol = vOpt.Protocol;
                    configVideo.Qulity = vOpt.Quality;

                    configVideo.Saturation = vOpt.Saturation;
                    configVideo.TimeOSD = vOpt.TimeOSD;

                    // A 17-byte buffer for a title cut to 16 characters. When each character
                    // converts to one byte, at least the last byte stays zero.
                    configVideo.Title = new byte[17];
                    if (vOpt.Title.Length > 16)
                    {
                        vOpt.Title = vOpt.Title.Substring(0, 16);
                    }
                    byte[] szTitle = ToolsClass.StrToByte(vOpt.Title);
                    Array.Copy(szTitle, configVideo.Title, szTitle.Length);


                    configVideo.TitleOSD = vOpt.TitleOSD;
                    configVideo.WeekOSD = vOpt.WeekOSD;
                    configVideo.YTAddr = vOpt.YTAddr;

                    rc = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_VIDEOCFG, configVideo, (int)conString.channel);
                }

                // Raised after every write that did not throw, including one the device rejected
                // with a non-OK code; the code is checked afterwards.
                SendCameraSettingsChanged(vOpt);

                // The finally block still closes a connection opened here before the code is
                // returned.
                if (rc == HHERR_CODE.HERR_OK)
                {
                    return rc;
                }
            }
            catch (Exception x)
            {
                // Every exception from building or sending the structure is wrapped with the
                // original as the inner exception.
                throw new CameraParamsSetException(conString, "VideoConfig", x);
            }
            finally
            {
                if (isConectByMe)
                {
                    Disconnect();
                }
            }

            // Reached only after a non-OK device code; unlike the read path, the code is not put
            // into the message.
            if (rc != HHERR_CODE.HERR_OK)
            {
                throw new CameraParamsSetException(conString, "VideoConfig");
            }

            return rc;
        }

        /// <summary>
        /// Shows the modal video settings dialog to an administrator and applies what the user
        /// changed. The security level is fetched from the device only while it is still
        /// SEC_UNKNOWN. Any level other than Administrator throws PermissionRestrictionException
        /// before any settings are read.
        /// </summary>
        public override DialogResult ConfigureVideo(IntPtr parent)
        {
            if (securityLevel == UserSecurityLevelType.SEC_UNKNOWN)
            {
                // Stored in securityLevel, so later calls skip the fetch. ConfigureSensor only
                // checks this field and never fetches it.
                securityLevel = GetUserSecurityLevel();
            }

            if (securityLevel != UserSecurityLevelType.Administrator)
            {
                throw new PermissionRestrictionException(_conString);
            }

            DialogResult dr = DialogResult.No;
            try
            {
                // Each of the three reads opens and closes its own connection when none is held. A
                // null from any of them aborts before the form is shown.
                IAMVideoOptions options = GetVideoConfig();
                if (options == null)
                {
                    throw new ConfigureVideoException(conString);
                }

                IAMSysOptions sysOptions = GetSysConfig();
                if (sysOptions == null)
                {
                    throw new ConfigureVideoException(conString);
                }

                IAMAudioOptions aOptions = GetAudioConfig();
                if (aOptions == null)
                {
                    throw new ConfigureVideoException(conString);
                }
                // PTZ preset data is loaded into a new DataSet and stored in PresetConfig before
                // the form is built.
                DataSet presetConfig = new DataSet();
                this.ptzController.GetData(presetConfig, this);
                PresetConfig = presetConfig;
                // The form gets the three option sets plus washer configuration, washer options
                // and preset names from the PTZ controller.
                VideoSetForm vsf = new VideoSetForm(this, options, sysOptions, aOptions, WasherConfiguration, ptzController.GetWasherConfigurationOptions(this), ptzController.GetPresetNameList(this));
                vsf.StartPosition = FormStartPosition.CenterParent;
                // The dialog is parented to the managed control for the given window handle.
                dr = vsf.ShowDialog(Control.FromHandle(parent));

                // Only OK applies anything. Sections are written in the order video, audio,
                // system, each only when the form reports it changed. A failing write throws and
                // skips every later step, including the reboot.
                if (dr == DialogResult.OK)
                {
                    if (vsf.options != null && vsf.VOptChanged)
                    {
                        this.SetVideoConfig(vsf.options);
                    }

                    if (vsf.aoptions != null && vsf.AOptChanged)
                    {
                        SetAudioOptions(vsf.aoptions);
                        // Both audio flags take the new AudioOn value, and only after the audio
                        // write has returned.
                        IsAudioOn = isAudioEnabled = vsf.aoptions.AudioOn;
                    }

                    if (vsf.soptions != null && vsf.SOptChanged)
                    {
                        SetSysConfig(vsf.soptions);
                    }
                    // Washer options are saved on every OK, whether or not they changed.
                    SaveWasherOptions(vsf.WasherOptionsGUI);

                    // The reboot comes last so that it follows all writes; RebootInterval is
                    // passed through unchanged.
                    if (vsf.IsCameraNeedReboot)
                    {
                        this.baseRebootCam(RebootInterval);
                    }
                }
            }
            catch (ConfigureVideoException x)
            {
                // Passed through as is, so the exceptions from the null checks above are not
                // wrapped a second time.
                throw x;
            }
            catch (Exception ex)
            {
                // Everything else, including set exceptions from the writes, becomes a
                // ConfigureVideoException with the original as the inner exception.
                throw new ConfigureVideoException(conString, ex);
            }

            return dr;
        }

        /// <summary>
        /// Publishes string items named under the Video. and System. prefixes through
        /// OnCameraSettingsChanged: resolution, frame rate, encoding, transport, firmware and
        /// camera model. Null options publish nothing.
        /// </summary>
        protected void SendCameraSettingsChanged(IAMVideoOptions options)
        {
            if (options == null)
            {
                return;
            }

            List<SettingsItemDescription> items = new List<SettingsItemDescription>();

            SettingsItemDescription descr = new SettingsItemDescription("Video.", "Resolution", SettingsItemTypes.STRVALUE);
            descr.defstrval = options.ResolutionRepresentation;
            items.Add(descr);

            descr = new SettingsItemDescription("Video.", "FrameRate", SettingsItemTypes.STRVALUE);
            descr.defstrval = options.FrameRate.ToString();
            items.Add(descr);

            descr = new SettingsItemDescription("Video.", "VideoFormat", SettingsItemTypes.STRVALUE);
            // Needs the concrete VideoOptions type; the EncType enum name becomes the item value.
            descr.defstrval = ((VideoOptions)options).EncType.ToString();
            items.Add(descr);

            descr = new SettingsItemDescription("Video.", "Transport", SettingsItemTypes.STRVALUE);
            // The protocol byte is cast to NET_PROTOCOL_TYPE and its name has the prefix removed.
            // A member named NET_PROTOCOL_X is published as X.
            descr.defstrval = ((NET_PROTOCOL_TYPE)options.Protocol).ToString().Replace("NET_PROTOCOL_", "");
            items.Add(descr);

            /*****************  Получаем последние системные настройки  ************************/
            this.GetSysConfig();

            /*****************  Системные настройки  ********************************************/
            descr = new SettingsItemDescription("System.", "FIRMWARE", SettingsItemTypes.STRVALUE);
            // _curSysOptions is read right after the GetSysConfig call, whose return value is
            // discarded.
            descr.defstrval = _curSysOptions.SysVer;
            items.Add(descr);

            descr = new SettingsItemDescription("System.", "CAMMODEL", SettingsItemTypes.STRVALUE);
            descr.defstrval = CamModel;
            items.Add(descr);

            // Sent with this camera as the sender and the six items in the order built.
            this.OnCameraSettingsChanged(this, items);
        }

        /// <summary>
        /// Reads the alarm-sensor settings and wraps them in ChannelSensorConfig. It uses the same
        /// three layouts as the video read, but with no busy retry. In every layout, an
        /// AutoClearTime below 5 is raised to 5: a stored 2 becomes 5, while 10 stays 10.
        /// Connection handling and exception wrapping match GetVideoConfig.
        /// </summary>
        protected ChannelSensorConfig GetSensorConfig()
        {
            bool isConectByMe = false;
            if (status != ConStatus.Connected)
            {
                if (Connect() != HHERR_CODE.HERR_OK)
                {
                    throw new CameraParamsReceptionException(conString, "SensorConfig");
                }
                isConectByMe = true;
            }

            if (hLogon == IntPtr.Zero)
            {
                throw new CameraParamsReceptionException(conString, "SensorConfig");
            }

            HHERR_CODE rc = HHERR_CODE.HERR_OK;
            try
            {
                // Both arrays start with channelNum default entries and are replaced by what the
                // device returns. Only one of them is used below, chosen by IsNewModel.
                SENSOR_CONFIG[] _SensorCfg = new SENSOR_CONFIG[base.channelNum];
                SENSOR_CONFIG_NEW[] _SensorCfgNew = new SENSOR_CONFIG_NEW[base.channelNum];
                bool configRead = false;
                if (IsNewModel && !IsB1018)
                {
                    DVS_Parameter_New dvs_nCfg = new DVS_Parameter_New();
                    rc = ExecNetClient.HHNET_GetServerConfig_New(_hLogon, HHCMD_NET.HHCMD_GET_CONFIG_NEW, out dvs_nCfg);
                    if (rc == HHERR_CODE.HERR_OK)
                    {
                        _SensorCfgNew = dvs_nCfg.sysSensor;
                        for (int i = 0; i < _SensorCfgNew.Length; i++)
                        {
                            _SensorCfgNew[i].stAlarmLink.AutoClearTime = (_SensorCfgNew[i].stAlarmLink.AutoClearTime < 5) ? 5 : _SensorCfgNew[i].stAlarmLink.AutoClearTime;
                        }
                        configRead = true;
                    }
                }
                else if (IsB1018)
                {
                    int channel = 0;
                    // B1018 keeps a one-element array. Index 0 holds the config for
                    // conString.channel, whatever that channel's number is.
                    _SensorCfgNew = new SENSOR_CONFIG_NEW[1];
                    SENSOR_CONFIG_NEW scfg = new SENSOR_CONFIG_NEW();
                    rc = ExecNetClient.HHNET_GetServerConfig_New(_hLogon, HHCMD_NET.HHCMD_GET_SENSORCFG_NEW, conString.channel, out scfg);
                    if (rc == HHERR_CODE.HERR_OK)
                    {
                        _SensorCfgNew[channel] = scfg;
                        _SensorCfgNew[channel].stAlarmLink.AutoClearTime = (_SensorCfgNew[channel].stAlarmLink.AutoClearTime < 5) ? 5 : _SensorCfgNew[channel].stAlarmLink.AutoClearTime;
                    }
                    // Set even when the read failed; the rc check that follows still catches the
                    // failure.
                    configRead = true;
                }
                else
                {
                    object obj = null;
                    rc = ExecNetClient.HHNET_GetServerConfig(_hLogon, HHCMD_NET.HHCMD_GET_CONFIG, conString.channel, out obj);
                    if (rc == HHERR_CODE.HERR_OK)
                    {
                        DVS_Parameter dvs_Cfg = (DVS_Parameter)obj;
                        _SensorCfg = dvs_Cfg.sysSensor;
                        for (int i = 0; i < _SensorCfg.Length; i++)
                        {
                            _SensorCfg[i].AutoClearTime = (_SensorCfg[i].AutoClearTime < 5) ? (short)5 : _SensorCfg[i].AutoClearTime;
                        }
                        configRead = true;
                    }
                }

                if (rc == HHERR_CODE.HERR_OK)
                {
                    ChannelSensorConfig csc = null;

                    if (!configRead)
                    {
                        return null;
                    }

                    // The B1018 branch fills only the new-layout array, and that array is used
                    // only when IsNewModel is true.
                    if (IsNewModel)
                    {
                        csc = new ChannelSensorConfig(_SensorCfgNew);
                    }
                    else
                    {
                        csc = new ChannelSensorConfig(_SensorCfg);
                    }

                    return csc;
                }
            }
            catch (ThreadAbortException exc)
            {
                // Rethrown so a thread abort is not wrapped in a reception exception.
                throw exc;
            }
            catch (Exception e)
            {
                throw new CameraParamsReceptionException(conString, "SensorConfig", e);
            }
            finally
            {
                if (isConectByMe)
                {
                    Disconnect();
                }
            }

            // Reached only after a non-OK device code, once the finally block has closed any
            // connection opened here.
            if (rc != HHERR_CODE.HERR_OK)
            {
                throw new CameraParamsReceptionException(conString, "SensorConfig");
            }

            return null;
        }


        /// <summary>
        /// Shows the sensor dialog and writes back each channel the user changed. It checks
        /// securityLevel without fetching it, so a level still SEC_UNKNOWN is refused like any
        /// non-administrator. Cancelling the dialog returns HERR_OK without writing anything.
        /// </summary>
        public override HHERR_CODE ConfigureSensor(IntPtr parent)
        {
            if (securityLevel != UserSecurityLevelType.Administrator)
            {
                throw new PermissionRestrictionException(_conString);
            }

            HHERR_CODE rc = HHERR_CODE.HERR_OK;
            try
            {
                // A null result is turned into a reception exception in the else branch below.
                ChannelSensorConfig csc = GetSensorConfig();
                if (csc != null)
                {
                    SensorForm sof = new SensorForm();
                    sof.Config = csc;
                    sof.Camera = this;
                    sof.StartPosition = FormStartPosition.CenterParent;
                    DialogResult dr = sof.ShowDialog(Control.FromHandle(parent));
                    if (dr == DialogResult.OK)
                    {
                        // The form's Config replaces the copy that was read. Its
                        // ConfigChangedStatus flags mark which channels to write.
                        csc = sof.Config;

                        /*Устанавливаем сенсоры для каждого канала*/
                        for (uint i = 0; i < csc.ChannelCount; i++)
                        {
                            // Unchanged channels are skipped. IsNewConfig picks the new-layout or
                            // legacy overload, and the loop index is passed as the device channel.
                            if (csc.ConfigChangedStatus[i])
                            {
                                if (csc.IsNewConfig)
                                {
                                    rc = SetSensorConfig(csc.GetChannelConfigNew(i), i);
                                }
                                else
                                {
                                    rc = SetSensorConfig(csc.GetChannelConfig(i), i);
                                }
                            }
                        }
                        // rc holds the code from the last channel written. The SENSOR_CONFIG
                        // overload below already throws on a non-OK code itself.
                        if (rc != HHERR_CODE.HERR_OK)
                        {
                            throw new CameraParamsSetException(conString, "SensorConfig");
                        }
                    }
                    return HHERR_CODE.HERR_OK;
                }
                else
                {
                    throw new CameraParamsReceptionException(conString, "SensorConfig");
                }
            }
            catch (ThreadAbortException x)
            {
                throw x;
            }
            catch (Exception aExc)
            {
                // Reception and set exceptions keep their type; anything else is wrapped as a
                // reception exception, even when it came from a write.
                if (aExc is CameraParamsReceptionException)
                {
                    throw aExc;
                }
                if (aExc is CameraParamsSetException)
                {
                    throw aExc;
                }

                throw new CameraParamsReceptionException(conString, "SensorConfig", aExc);
            }
        }

        /// <summary>
        /// Writes one channel's legacy sensor config and, on success, copies its AutoClearTime into
        /// base.ProgramInputDetectionDelay. It opens and closes a connection like the other
        /// methods. Any non-OK code or exception becomes CameraParamsSetException.
        /// </summary>
        protected HHERR_CODE SetSensorConfig(SENSOR_CONFIG sConfig, uint channel)
        {
            bool isConectByMe = false;
            if (status != ConStatus.Connected)
            {
                if (Connect() != HHERR_CODE.HERR_OK)
                {
                    throw new CameraParamsSetException(conString, "SensorConfig");
                }
                isConectByMe = true;
            }

            if (hLogon == IntPtr.Zero)
            {
                throw new CameraParamsSetException(conString, "SensorConfig");
            }

            HHERR_CODE rc = HHERR_CODE.HERR_OK;
            try
            {
                // The single channel's structure is sent with the legacy set-config command and
                // the channel as an int.
                rc = ExecNetClient.HHNET_SetServerConfig(hLogon, HHCMD_NET.HHCMD_SET_CONFIG, sConfig, (int)channel);
            }
            catch (Exception e)
            {
                throw new CameraParamsSetException(conString, "SensorConfig", e);
            }
            finally
            {
                if (isConectByMe)
                {
                    Disconnect();
                }
            }
            if (rc != HHERR_CODE.HERR_OK)
            {
                throw new CameraParamsSetException(conString, "SensorConfig");
            }

            // Updated only after the device accepted the write, so a rejected write leaves the
            // delay unchanged. The short is cast to ushort: a value of 5 from the read clamp
            // arrives as 5.
            base.ProgramInputDetectionDelay = (ushort)sConfig.AutoClearTime;
            return rc;
        }
    }
}
