/*
 * Pushes changed camera settings to the device over HTTP and decides whether the video stream has
 * to reconnect. SetVideoConfig compares each field of the new BDSeriesVideoOptions with
 * curVideoOptions. It appends only the changed ones as "&key=value" pairs to a single param.cgi
 * update query, and sends some settings as separate CGI requests: manual exposure on IsBD75onNSA,
 * audio on one firmware, TV system and portrait mode. Afterwards the new options are copied into
 * curVideoOptions, and the old StreamInfo is either kept or disposed depending on NeedReconnect.
 * SetVideoParametersOld builds a similar fragment for codec, bitrate, resolution and frame rate
 * settings, reconciling the per-codec resolution representations by model and firmware before
 * serializing ResolutionParam.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Security;
using System.Text;
using System.Threading;
using Peldatro.Camera;
using Peldatro.CameraStream;
using Peldatro.WebSourceView;
using VideoSource;
using ConString = VideoSource.ConString;
using System.Net.NetworkInformation;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Linq;
using System.Net.Sockets;

namespace Peldatro.BDSeries
{
    public partial class Camera : BaseCamera, ISerializable, IJointUseElementProvider
    {
        /// <summary>
        /// Returns NOERROR when it completes normally. Any exception raised inside the main try is
        /// rethrown wrapped in CameraParamsSetException tagged "VideoParams", and that includes the
        /// ProfileConfigSetException thrown near the end. ThreadAbortException has its own catch
        /// and is not wrapped.
        /// </summary>
        public override HHERR_CODE SetVideoConfig(IAMVideoOptions opt)
        {
            // This cast and the two assignments after it sit outside the try, so a wrong options
            // type surfaces as an unwrapped InvalidCastException.
            BDSeriesVideoOptions newVideoOptions = (BDSeriesVideoOptions)opt;
            var res = HHERR_CODE.NOERROR;
            // Format and RTSP flag are stored before any request is sent, so
            // cameraTypeSpecificParameters holds the new values even if a later request fails.
            cameraTypeSpecificParameters.videoFormat = newVideoOptions.VideoFormat;
            cameraTypeSpecificParameters.isRTSPUsed = newVideoOptions.RtspEnabled;

            // Starts as a one-element array whose only entry is null, so the finally loop always
            // has an array to walk; the null check there skips that entry when no param.cgi
            // request was built.
            var reqs = new HttpWebRequest[1];
            // A SaveProfileConfig failure is kept here instead of being thrown, so the remaining
            // settings are still sent; it is raised at the end of the try.
            Exception profileConfigSetEx = null;
            try
            {
                // Becomes true only when a stream-shaping setting changed, and it is the only
                // trigger for SendCameraSettingsChanged below.
                bool isNeedReconnectionChanged = false;
                // Collects "&key=value" pairs; every pair starts with '&' because the whole string
                // is later appended directly after "action=update".
                string strURI = "";
                try
                {
                    SaveProfileConfig();
                }
                catch (Exception ex)
                {
                    profileConfigSetEx = ex;
                }
                // Codec and bitrate share one camera parameter: PCMA sends "alaw", PCMU "ulaw",
                // LPCM "L16_" plus bitrate, AAC "aac_" plus bitrate (bitrate 32 gives "aac_32"),
                // and any other format sends only the bitrate. A change to either field forces a
                // reconnect.
                if (newVideoOptions.AudioFormat != curVideoOptions.AudioFormat || newVideoOptions.AudioBitrate != curVideoOptions.AudioBitrate)
                {
                    strURI += "&AudioSource.A0.BitRate=";
                    if (newVideoOptions.AudioFormat == VideoSource.StreamFormat.PCMA)
                        strURI += (@"alaw");
                    else if (newVideoOptions.AudioFormat == VideoSource.StreamFormat.PCMU)
                        strURI += (@"ulaw");
                    else if (newVideoOptions.AudioFormat == VideoSource.StreamFormat.LPCM)
                        strURI += "L16_" + newVideoOptions.AudioBitrate;
                    else if (newVideoOptions.AudioFormat == VideoSource.StreamFormat.AAC)
                        strURI += "aac_" + newVideoOptions.AudioBitrate;
                    else
                        strURI += newVideoOptions.AudioBitrate.ToString();
                    // NeedReconnect is only ever set to true in this method, so once raised it
                    // stays raised for every later check here.
                    NeedReconnect = true;
                }
                if (newVideoOptions.AudioInputGain != curVideoOptions.AudioInputGain)
                {
                    strURI += @"&AudioSource.A0.InputGain=" + newVideoOptions.AudioInputGain;
                }
                if (newVideoOptions.AudioOutputGain != curVideoOptions.AudioOutputGain)
                {
                    strURI += @"&AudioSource.A0.OutputGain=" + newVideoOptions.AudioOutputGain;
                }

                // When isNeedSpecialRequestForEnableAudio is true, duplex mode is left out of
                // param.cgi and sent through audio.cgi further down instead.
                if (newVideoOptions.AudioMode != curVideoOptions.AudioMode && !this.isNeedSpecialRequestForEnableAudio())
                {
                    strURI += @"&Audio.DuplexMode=" + newVideoOptions.AudioMode;
                }
                // A rotation change is also checked in the reconnect condition below, where only
                // changes involving "clockwise" or "counterclockwise" force a reconnect.
                if (newVideoOptions.Rotation != curVideoOptions.Rotation)
                {
                    strURI += @"&Image.I0.Appearance.Rotation=" + newVideoOptions.Rotation;
                }

                if (newVideoOptions.Exposure != curVideoOptions.Exposure)
                    strURI += @"&ImageSource.I0.Sensor.Exposure=" + newVideoOptions.Exposure;
                // The minimum shutter speed is passed through
                // Camera.ExtractMinShutterSpeed.Convert rather than sent as stored.
                if (newVideoOptions.MinShutterSpeed != curVideoOptions.MinShutterSpeed)
                    strURI += @"&ImageSource.I0.Sensor.Exposure.MinShutterSpeed=" + Camera.ExtractMinShutterSpeed.Convert(newVideoOptions.MinShutterSpeed);

                // On IsBD75onNSA the three manual exposure values go together in one camctrl.cgi
                // request whenever any of them changed. On other cameras each changed value
                // becomes its own param.cgi key, and MaxShutterGain is sent.
                if (IsBD75onNSA)
                {
                    if (newVideoOptions.ManualPresetShutter != curVideoOptions.ManualPresetShutter ||
                        newVideoOptions.ManualPresetAGCGain != curVideoOptions.ManualPresetAGCGain ||
                        newVideoOptions.ManualPresetIris != curVideoOptions.ManualPresetIris)
                    {
                        // Set fills the host and port into the template; unlike the param.cgi URL,
                        // the port is always written here even when it is zero.
                        StringBuilder sb = new StringBuilder("http://{0}:{1}/cgi-bin/camctrl.cgi?aemode=manual".Set(this.conString.ip, this.conString.port));
                        sb.AppendFormat("&aemanual_num={0}", newVideoOptions.ManualPresetShutter);
                        sb.AppendFormat("&aemanual_gain={0}", newVideoOptions.ManualPresetAGCGain);
                        sb.AppendFormat("&aemanual_iris={0}", newVideoOptions.ManualPresetIris);
                        // The response body is read fully and discarded, and any exception from
                        // this request is swallowed, so its outcome affects neither the return
                        // value nor the rest of the settings.
                        var webRequest = WebRequest.Create(sb.ToString());
                        webRequest.Credentials = this.conString.GetCredentials();
                        try
                        {
                            using (StreamReader sr = new StreamReader(webRequest.GetResponse().GetResponseStream()))
                            {

                                var respStr = sr.ReadToEnd();
                            }
                                
                        }
                        catch (Exception e)
                        {
                        }

                    }
                }
                else
                {
                    if (newVideoOptions.MaxShutterGain != curVideoOptions.MaxShutterGain)
                    {
                        strURI += string.Format("&ImageSource.I0.Sensor.Exposure.MaxShutterGain={0}",
                                                newVideoOptions.MaxShutterGain);
                    }

                    // IsNSX cameras use the "Manual" key family with "Gain"; all others use
                    // "ManualPreset" with "AGCGain".
                    if (this.IsNSX)
                    {
                        if (newVideoOptions.ManualPresetShutter != curVideoOptions.ManualPresetShutter)
                        {
                            strURI += string.Format("&ImageSource.I0.Sensor.Exposure.Manual.Shutter={0}",
                                                    newVideoOptions.ManualPresetShutter);
                        }
                        if (newVideoOptions.ManualPresetAGCGain != curVideoOptions.ManualPresetAGCGain)
                        {
                            strURI += string.Format("&ImageSource.I0.Sensor.Exposure.Manual.Gain={0}",
                                                    newVideoOptions.ManualPresetAGCGain);
                        }
                        if (newVideoOptions.ManualPresetIris != curVideoOptions.ManualPresetIris)
                        {
                            strURI += string.Format("&ImageSource.I0.Sensor.Exposure.Manual.Iris={0}",
                                                    newVideoOptions.ManualPresetIris);
                        }
                    }
                    else
                    {
                        if (newVideoOptions.ManualPresetShutter != curVideoOptions.ManualPresetShutter)
                        {
                            strURI += string.Format("&ImageSource.I0.Sensor.Exposure.ManualPreset.Shutter={0}",
                                                    newVideoOptions.ManualPresetShutter);
                        }
                        if (newVideoOptions.ManualPresetAGCGain != curVideoOptions.ManualPresetAGCGain)
                        {
                            strURI += string.Format("&ImageSource.I0.Sensor.Exposure.ManualPreset.AGCGain={0}",
                                                    newVideoOptions.ManualPresetAGCGain);
                        }
                        if (newVideoOptions.ManualPresetIris != curVideoOptions.ManualPresetIris)
                        {
                            strURI += string.Format("&ImageSource.I0.Sensor.Exposure.ManualPreset.Iris={0}",
                                                    newVideoOptions.ManualPresetIris);
                        }
                    }
                }

                if (newVideoOptions.WhiteBalance != curVideoOptions.WhiteBalance)
                    strURI += @"&ImageSource.I0.Sensor.WhiteBalance=" + newVideoOptions.WhiteBalance;

                if (newVideoOptions.FunctionWDR != curVideoOptions.FunctionWDR)
                    strURI += @"&ImageSource.I0.Sensor.Wdr=" + newVideoOptions.FunctionWDR;
                if (newVideoOptions.NoiseReduction != curVideoOptions.NoiseReduction)
                    strURI += @"&ImageSource.I0.Sensor.NoiseReduction=" + newVideoOptions.NoiseReduction;
                if (newVideoOptions.ThreeDNR != curVideoOptions.ThreeDNR)
                    strURI += @"&ImageSource.I0.Sensor.3DNR=" + newVideoOptions.ThreeDNR;
                if (newVideoOptions.FunctionIR != curVideoOptions.FunctionIR)
                    strURI += @"&IR.Mode=" + newVideoOptions.FunctionIR;

                // An empty or null FunctionICR is never sent, so clearing the option leaves the
                // camera's current ICR setting as it is.
                if (!string.IsNullOrEmpty(newVideoOptions.FunctionICR))
                {
                    if (newVideoOptions.FunctionICR != curVideoOptions.FunctionICR)
                        strURI += string.Format("&ImageSource.I0.Sensor.ICR={0}", newVideoOptions.FunctionICR);
                }
                // Boolean options are written as "on"/"off" rather than the .NET True/False text.
                if (newVideoOptions.BLC != curVideoOptions.BLC)
                    strURI += @"&ImageSource.I0.Sensor.Backlight=" + (newVideoOptions.BLC ? "on" : "off");
                if (newVideoOptions.WBBlueGain != curVideoOptions.WBBlueGain)
                    strURI += @"&ImageSource.I0.Sensor.WhiteBalance.Bgain=" + newVideoOptions.WBBlueGain;
                if (newVideoOptions.WBRedGain != curVideoOptions.WBRedGain)
                    strURI += @"&ImageSource.I0.Sensor.WhiteBalance.Rgain=" + newVideoOptions.WBRedGain;

                // On CamModel BD75_5 DigiZoom is a switch: 1 sends "on" and any other value "off".
                // Other models get the stored value plus one, e.g. 0 sends "1" and 3 sends "4".
                if (newVideoOptions.DigiZoom != curVideoOptions.DigiZoom)
                    strURI += @"&ImageSource.I0.Sensor.Digitalzoom=" + (CamModel == BD75_5 ? (newVideoOptions.DigiZoom == 1 ? "on" : "off") : (newVideoOptions.DigiZoom + 1).ToString());

                if (newVideoOptions.Flip != curVideoOptions.Flip)
                    strURI += @"&ImageSource.I0.Sensor.Flip=" + newVideoOptions.Flip;
                if (newVideoOptions.TwoDNR != curVideoOptions.TwoDNR)
                    strURI += @"&ImageSource.I0.Sensor.2DNR=" + (newVideoOptions.TwoDNR ? "on" : "off");
                if (newVideoOptions.Inverse != curVideoOptions.Inverse)
                    strURI += @"&ImageSource.I0.Sensor.Inverse=" + (newVideoOptions.Inverse ? "on" : "off");
                if (newVideoOptions.Freeze != curVideoOptions.Freeze)
                    strURI += @"&ImageSource.I0.Sensor.Freeze=" + (newVideoOptions.Freeze ? "on" : "off");
                if (newVideoOptions.AutoCalibration != curVideoOptions.AutoCalibration)
                    strURI += @"&ImageSource.I0.Sensor.AutoCalibration=" + (newVideoOptions.AutoCalibration ? "on" : "off");
                if (newVideoOptions.MjpegHttpPort != curVideoOptions.MjpegHttpPort)
                    strURI += @"&Network.HTTP.MjpegPort=" + newVideoOptions.MjpegHttpPort;
                if (newVideoOptions.Deinterlace != curVideoOptions.Deinterlace)
                    strURI += @"&Image.I0.Appearance.Deinterlace=" + newVideoOptions.Deinterlace;
                // Nothing is sent to param.cgi when no compared field changed.
                if (strURI.Length > 0)
                {
                    strURI = @"http://" + _conString.ip + (_conString.port > 0 ? ":" + _conString.port : "") + "/cgi-bin/admin/param.cgi?action=update" + strURI;
                    // reqs is replaced by the array this overload returns, so the outer finally
                    // can abort these requests too.
                    reqs = Peldatro.WebSourceView.HttpSource.GetWebRequest(strURI, _conString, 512);
                    try
                    {
                        // The CameraResponse is constructed only for its effect on the requests
                        // and is not kept. The inner finally aborts them right away; the outer
                        // finally aborts them once more.
                        new Peldatro.WebSourceView.CameraResponse(reqs);
                    }
                    finally
                    { foreach (var r in reqs) r.Abort(); }
                }
                // This firmware takes audio settings through audio.cgi with fixed transfer mode,
                // output gain and ulaw bitrate; only the input gain comes from the options. An
                // exception from GetResponse here goes to the outer catch and is wrapped.
                if (isNeedSpecialRequestForEnableAudio() && newVideoOptions.AudioMode != curVideoOptions.AudioMode)
                {
                    strURI = @"http://" + _conString.ip + (_conString.port > 0 ? ":" + _conString.port : "")
                        + string.Format("/cgi-bin/audio.cgi?audio_transfermode=3&audio_inputgain={0}&audio_outputgain=3&audio_bitrate=ulaw&Submit=%D0%A1%D0%BE%D1%85%D1%80%D0%B0%D0%BD%D0%B8%D1%82%D1%8C", newVideoOptions.AudioInputGain);
                    var req = Peldatro.WebSourceView.HttpSource.GetWebRequest(strURI, _conString, true, true);
                    req.GetResponse();
                }
                // The reconnect condition has several triggers. The RTSP flag is compared with the
                // isRTSPUsed field rather than with curVideoOptions. A transport change counts
                // only when the current protocol is not tcp, so tcp to udp does not reconnect but
                // udp to tcp does. A rotation change counts only if either side is "clockwise" or
                // "counterclockwise".
                if (newVideoOptions.ResolutionRepresentation != curVideoOptions.ResolutionRepresentation || newVideoOptions.RtspEnabled != isRTSPUsed || curVideoOptions.VideoFormat != newVideoOptions.VideoFormat
                    || ((newVideoOptions.TransportProtocolType != curVideoOptions.TransportProtocolType) && (curVideoOptions.TransportProtocolType != NET_PROTOCOL_TYPE.tcp)) ||
                    ((curVideoOptions.Rotation != newVideoOptions.Rotation) && (newVideoOptions.Rotation == "clockwise" || newVideoOptions.Rotation == "counterclockwise" || curVideoOptions.Rotation == "clockwise" || curVideoOptions.Rotation == "counterclockwise")))
                {
                    cameraTypeSpecificParameters.videoFormat = newVideoOptions.VideoFormat;
                    // The isRTSPUsed field and cameraTypeSpecificParameters are updated together,
                    // so the next call compares against the value just applied.
                    // transportProtocolType is written only in this branch.
                    cameraTypeSpecificParameters.isRTSPUsed = isRTSPUsed = newVideoOptions.RtspEnabled;
                    cameraTypeSpecificParameters.transportProtocolType = newVideoOptions.TransportProtocolType;
                    NeedReconnect = true;
                    isNeedReconnectionChanged = true;
                }
                // The CGI takes PAL as "1" and every other TV system as "0".
                if (newVideoOptions.TVSystem != curVideoOptions.TVSystem)
                {
                    string value = "";
                    if (newVideoOptions.TVSystem == TVSystem.PAL) value = "1";
                    else value = "0";

                    // Thread.Sleep blocks the calling thread for the full 15000 ms before the TV
                    // system request whenever a reconnect is already pending. Otherwise the TV
                    // system change itself marks the reconnect.
                    if (NeedReconnect)
                    {

                        Thread.Sleep(15000); //sleep to restart device and then set tv system
                    }
                    else
                    {
                        NeedReconnect = true;
                    }
                    var tvsystemReq = Peldatro.WebSourceView.HttpSource.GetWebRequest(@"http://" + _conString.ip + (_conString.port > 0 ? ":" + _conString.port : "") + "/cgi-bin/tvsystem.cgi?tvsystem=" + value, _conString, true, true);
                    try
                    {
                        // A 3000 ms timeout bounds the wait. Only WebException is ignored here, so
                        // other failures still reach the outer catch.
                        tvsystemReq.Timeout = 3000;
                        var resp = tvsystemReq.GetResponse();
                    }
                    catch (WebException wexc)
                    { } // may return no responce because camera restarting

                }


                // PortraitModeState.OLD is never sent. The request is asynchronous and its result
                // is handled in PortraitModeSetCallback, so this method does not wait for it, yet
                // it marks a reconnect immediately.
                if (newVideoOptions.PortraitMode != curVideoOptions.PortraitMode && newVideoOptions.PortraitMode != PortraitModeState.OLD)
                {
                    var req = Peldatro.WebSourceView.HttpSource.GetWebRequest(@"http://" + _conString.ip + (_conString.port > 0 ? ":" + _conString.port : "") + "/cgi-bin/enablerotation.cgi?enablerotate=" + newVideoOptions.PortraitModeStr, _conString, true, true);
                    req.BeginGetResponse(PortraitModeSetCallback, req);
                    NeedReconnect = true;
                }
                // The old StreamInfo is captured before CopyTo overwrites curVideoOptions, so it
                // can be either restored or disposed below.
                var olds = curVideoOptions.StreamInfo;
                // From here curVideoOptions reflects the requested options, including values whose
                // requests failed silently above.
                newVideoOptions.CopyTo(ref curVideoOptions);
                // Listeners get the already-updated curVideoOptions.
                if (isNeedReconnectionChanged)
                    SendCameraSettingsChanged(curVideoOptions);
                // Without a reconnect the existing stream object is kept: the old StreamInfo is
                // put back, its Fps is set from FrameRate and its timer restarted. With a
                // reconnect it is disposed, and curVideoOptions keeps whatever StreamInfo CopyTo
                // produced.
                if (!NeedReconnect)
                {
                    curVideoOptions.StreamInfo = olds;
                    curVideoOptions.StreamInfo.Fps = newVideoOptions.FrameRate;
                    curVideoOptions.StreamInfo.InitTimer();
                }
                else
                { olds.Dispose(); }
                // Raised only after every other setting was applied; the catch below wraps it in
                // CameraParamsSetException, with this exception as the inner one.
                if (profileConfigSetEx != null)
                {
                    throw new ProfileConfigSetException(conString, profileConfigSetEx);
                }

            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                throw new CameraParamsSetException(conString, "VideoParams", ex);
            }
            finally
            {
                // Aborts every non-null request left in reqs, including param.cgi requests the
                // inner finally already aborted.
                foreach (var r in reqs) if (r != null) r.Abort();
            }
            return res;
        }

        /// <summary>
        /// True only when FirmwareVersion equals the FirmwareVersion_BD built from that exact
        /// literal. Any exception while building or comparing gives false, which routes audio
        /// duplex mode through param.cgi.
        /// </summary>
        private bool isNeedSpecialRequestForEnableAudio()
        {
            try
            {
                return FirmwareVersion == new FirmwareVersion_BD("bw20130605NSA");
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a "&amp;key=value" fragment in the same form as strURI, or an empty string when
        /// nothing differs. It also mutates newVideoOptions: ResolutionRepresentation, the
        /// per-codec representations and ResolutionParam entries.
        /// </summary>
        private string SetVideoParametersOld(BDSeriesVideoOptions newVideoOptions)
        {
            var res = string.Empty;

            // Rate control is written only when the format changes, under a key for H264 or MPEG4.
            // MJPEG has no rate control key.
            if (newVideoOptions.VideoFormat != curVideoOptions.VideoFormat)
            {
                if (newVideoOptions.VideoFormat == VideoSource.StreamFormat.H264)
                {
                    res += @"&Image.I0.RateControl.H264Mode=" + newVideoOptions.RateControl;
                }
                else if (newVideoOptions.VideoFormat == VideoSource.StreamFormat.MPEG4)
                {
                    res += @"&Image.I0.RateControl.Mpeg4Mode=" + newVideoOptions.RateControl;
                }
            }

            // Besides the bitrate or compression, each branch copies that codec's representation
            // into ResolutionRepresentation; the resolution check below compares that copy with
            // curVideoOptions.
            if (newVideoOptions.VideoFormat == VideoSource.StreamFormat.H264)
            {
                if (newVideoOptions.Bitrate_H264 != curVideoOptions.Bitrate_H264)
                    res += @"&Image.I0.Appearance.H264Bitrate=" + newVideoOptions.Bitrate_H264;
                newVideoOptions.ResolutionRepresentation = newVideoOptions.ResolutionRepresentation_H264;
            }
            else if (newVideoOptions.VideoFormat == VideoSource.StreamFormat.MJPEG)
            {
                // MJPEG compression is written under two keys with the same value.
                if (newVideoOptions.CompressionLevel != curVideoOptions.CompressionLevel)
                    res += @"&Image.I0.Appearance.MjpegCompression=" + newVideoOptions.CompressionLevel + @"&Image.I0.Appearance.Compression=" + newVideoOptions.CompressionLevel;
                newVideoOptions.ResolutionRepresentation = newVideoOptions.ResolutionRepresentation_MJPEG;
            }
            else if (newVideoOptions.VideoFormat == VideoSource.StreamFormat.MPEG4)
            {
                if (newVideoOptions.Bitrate_MPEG4 != curVideoOptions.Bitrate_MPEG4)
                    res += @"&Image.I0.Appearance.Mpeg4Bitrate=" + newVideoOptions.Bitrate_MPEG4;
                newVideoOptions.ResolutionRepresentation = newVideoOptions.ResolutionRepresentation_MPEG4;
            }

            // set video resolution
            if (newVideoOptions.VideoFormat != curVideoOptions.VideoFormat
                    || newVideoOptions.ResolutionRepresentation != curVideoOptions.ResolutionRepresentation)
            {
                // firmwareVersion is an integer compared against numeric thresholds below.
                var firmwareVersion = newVideoOptions.GetFirmwareDate();
                // On cameras whose ResolutionParam lacks MPEG4, the secondary codecs'
                // representations are set from the chosen resolution, depending on model.
                if (!newVideoOptions.ResolutionParam.IsMPEG4Support)
                {
                    // isBD4130 holds when the model string contains BD4330 or BD4370.
                    bool isBD4130 = _camModel.Contains(BD4330) || _camModel.Contains(BD4370);

                    if (_camModel == BD3370 || _camModel == BD4370 ||
                        CamModel == BD43CW ||
                        _camModel == BD4570 || CamModel.Contains(BD3570) || _camModel == BD2570
                        || _camModel == BD2570DVZ || _camModel == BD2570RVZ || isBD4130
                        || CamModel.Contains(BD133) || CamModel.Contains(BD135))
                    {
                        newVideoOptions.ResolutionRepresentation_MPEG4 = VideoSource.VideoResolution.UndefinedRepresentation;
                        // Each resolution name selects what the other codec gets. For example
                        // "vga" with H264 sets MJPEG to vga, while "vga" with another format sets
                        // H264 to vga; "5m" and "3m" disable MJPEG for any format. Names not
                        // listed leave every representation unchanged.
                        var setingsValue = VideoSource.VideoResolution.GetNameByResolution(newVideoOptions.Resolution);
                        switch (setingsValue)
                        {
                            case "5m":
                            case "3m":
                                newVideoOptions.ResolutionRepresentation_MJPEG = VideoSource.VideoResolution.UndefinedRepresentation;
                                break;
                            case "1080p":
                                {
                                    if (newVideoOptions.VideoFormat == VideoSource.StreamFormat.H264)
                                        newVideoOptions.ResolutionRepresentation_MJPEG = VideoSource.VideoResolution.GetResolutionByName(@"d1").Representation;
                                    else
                                        newVideoOptions.ResolutionRepresentation_H264 = VideoSource.VideoResolution.UndefinedRepresentation;
                                    break;
                                }
                            case "vga":
                                if (newVideoOptions.VideoFormat == VideoSource.StreamFormat.H264)
                                    newVideoOptions.ResolutionRepresentation_MJPEG = VideoSource.VideoResolution.GetResolutionByName(@"vga").Representation;
                                else
                                    newVideoOptions.ResolutionRepresentation_H264 = VideoSource.VideoResolution.GetResolutionByName(@"vga").Representation;
                                break;
                            case "sxga":
                                if (newVideoOptions.VideoFormat == VideoSource.StreamFormat.H264)
                                    newVideoOptions.ResolutionRepresentation_MJPEG = VideoSource.VideoResolution.UndefinedRepresentation;
                                else
                                    newVideoOptions.ResolutionRepresentation_H264 = VideoSource.VideoResolution.UndefinedRepresentation;
                                break;
                            case "720p":
                                if (newVideoOptions.VideoFormat == VideoSource.StreamFormat.H264)
                                    newVideoOptions.ResolutionRepresentation_MJPEG = VideoSource.VideoResolution.GetResolutionByName(@"720p").Representation;
                                else
                                    newVideoOptions.ResolutionRepresentation_H264 = VideoSource.VideoResolution.UndefinedRepresentation;
                                break;
                            case "xga":
                                if (newVideoOptions.VideoFormat == VideoSource.StreamFormat.H264)
                                    newVideoOptions.ResolutionRepresentation_MJPEG = VideoSource.VideoResolution.GetResolutionByName(@"d1").Representation;
                                else
                                    newVideoOptions.ResolutionRepresentation_H264 = VideoSource.VideoResolution.UndefinedRepresentation;
                                break;
                            case "svga":
                                if (newVideoOptions.VideoFormat == VideoSource.StreamFormat.H264)
                                    newVideoOptions.ResolutionRepresentation_MJPEG = VideoSource.VideoResolution.GetResolutionByName(@"d1").Representation;
                                else
                                    newVideoOptions.ResolutionRepresentation_H264 = VideoSource.VideoResolution.UndefinedRepresentation;
                                break;
                            // With H264, MJPEG becomes d1 only for the listed models or IsBD13xx
                            // at firmwareVersion 201110 or later, and otherwise stays as it was.
                            // With another format, H264 is set to 1080p.
                            case "d1":
                                {
                                    if (newVideoOptions.VideoFormat == VideoSource.StreamFormat.H264)
                                    {
                                        if (_camModel == BD4570 || CamModel.Contains(BD3570) || _camModel == BD3370 ||
                                            CamModel == BD43CW || _camModel == BD4370
                                            || _camModel == BD2570 || _camModel == BD2570DVZ || _camModel == BD2570RVZ || isBD4130 ||
                                            ((IsBD13xx && firmwareVersion >= 201110) || isBD4130))
                                            newVideoOptions.ResolutionRepresentation_MJPEG = VideoSource.VideoResolution.GetResolutionByName(@"d1").Representation;
                                    }
                                    else
                                        newVideoOptions.ResolutionRepresentation_H264 = VideoSource.VideoResolution.GetResolutionByName("1080p").Representation;
                                    break;
                                }
                            // With H264, MJPEG follows at cif only for the listed models; with
                            // another format, H264 is set to 720p.
                            case "cif":
                                {
                                    if (newVideoOptions.VideoFormat == VideoSource.StreamFormat.H264)
                                    {
                                        if (_camModel == BD4570 || CamModel.Contains(BD3570) || _camModel == BD3370 ||
                                            CamModel == BD43CW || _camModel == BD4370
                                            || _camModel == BD2570 || _camModel == BD2570DVZ || _camModel == BD2570RVZ || isBD4130)
                                            newVideoOptions.ResolutionRepresentation_MJPEG = VideoSource.VideoResolution.GetResolutionByName(@"cif").Representation;
                                    }
                                    else
                                        newVideoOptions.ResolutionRepresentation_H264 = VideoSource.VideoResolution.GetResolutionByName("720p").Representation;
                                    break;
                                }
                        }
                    }
                    else if (firmwareVersion >= 201012 && CamModel.Contains(BD4070) || this.is4070x)
                    {

                        newVideoOptions.ResolutionRepresentation_MPEG4 = VideoSource.VideoResolution.UndefinedRepresentation;
                        if (VideoSource.VideoResolution.GetNameByResolution(newVideoOptions.Resolution) == "1080p" || VideoSource.VideoResolution.GetNameByResolution(newVideoOptions.Resolution) == "sxga")
                        {
                            if (newVideoOptions.VideoFormat == StreamFormat.H264)
                                newVideoOptions.ResolutionRepresentation_MJPEG = VideoSource.VideoResolution.UndefinedRepresentation;
                            else
                                newVideoOptions.ResolutionRepresentation_H264 = VideoSource.VideoResolution.UndefinedRepresentation;
                        }
                        else if (VideoSource.VideoResolution.GetNameByResolution(newVideoOptions.Resolution) == "720p")
                        {
                            if (newVideoOptions.VideoFormat == StreamFormat.H264)
                                newVideoOptions.ResolutionRepresentation_MJPEG = VideoSource.VideoResolution.GetResolutionByName(@"720p").Representation;
                            else
                                newVideoOptions.ResolutionRepresentation_H264 = VideoSource.VideoResolution.GetResolutionByName(@"720p").Representation;
                        }
                        else if (VideoSource.VideoResolution.GetNameByResolution(newVideoOptions.Resolution) == "d1" ||
                                     VideoSource.VideoResolution.GetNameByResolution(newVideoOptions.Resolution) == "cif" ||
                                     VideoSource.VideoResolution.GetNameByResolution(newVideoOptions.Resolution) == "vga" ||
                                     VideoSource.VideoResolution.GetNameByResolution(newVideoOptions.Resolution) == "qvga")
                        {
                            if (newVideoOptions.VideoFormat == StreamFormat.H264)
                            {
                                newVideoOptions.ResolutionRepresentation_MJPEG = VideoSource.VideoResolution.UndefinedRepresentation;
                                newVideoOptions.ResolutionRepresentation_MPEG4 = VideoSource.VideoResolution.GetNameByResolution(newVideoOptions.Resolution);
                                newVideoOptions.ResolutionRepresentation_H264 = VideoSource.VideoResolution.GetResolutionByName(@"720p").Representation;
                            }
                            else
                                newVideoOptions.ResolutionRepresentation_H264 = VideoSource.VideoResolution.GetResolutionByName(@"720p").Representation;

                        }


                    }
                    else if (this.IsNSX || this.CamModel == BD137P)
                    {

                        if (newVideoOptions.VideoFormat == StreamFormat.H264)
                            newVideoOptions.ResolutionRepresentation_MJPEG = VideoSource.VideoResolution.UndefinedRepresentation;
                        else
                            newVideoOptions.ResolutionRepresentation_H264 = VideoSource.VideoResolution.UndefinedRepresentation;

                    }
                    else if (VideoSource.VideoResolution.GetNameByResolution(newVideoOptions.Resolution) == "1080p")
                    {
                        if (newVideoOptions.VideoFormat == StreamFormat.H264)
                            newVideoOptions.ResolutionRepresentation_MJPEG = VideoSource.VideoResolution.UndefinedRepresentation;
                        else
                            newVideoOptions.ResolutionRepresentation_H264 = VideoSource.VideoResolution.UndefinedRepresentation;
                    }
                    else if (VideoSource.VideoResolution.GetNameByResolution(curVideoOptions.Resolution) == "1080p")
                    {
                        if (newVideoOptions.VideoFormat == StreamFormat.H264)
                            newVideoOptions.ResolutionRepresentation_MJPEG = newVideoOptions.ResolutionRepresentation_H264;
                        else
                            newVideoOptions.ResolutionRepresentation_H264 = VideoSource.VideoResolution.GetResolutionByName(@"720p").Representation;
                    }

                }
                else
                {
                    // On cameras with MPEG4 support, only BD3070 leaving "quadvga" is adjusted.
                    // The inactive MPEG4 or H264 stream is disabled, and the remaining secondary
                    // stream copies the active codec's representation.
                    if (_camModel == BD3070 &&
                    VideoSource.VideoResolution.GetNameByResolution(curVideoOptions.Resolution) == "quadvga")
                    {

                        if (newVideoOptions.VideoFormat == StreamFormat.H264)
                        {
                            newVideoOptions.ResolutionRepresentation_MPEG4 = VideoSource.VideoResolution.UndefinedRepresentation;
                            newVideoOptions.ResolutionRepresentation_MJPEG = newVideoOptions.ResolutionRepresentation_H264;
                        }
                        else if (newVideoOptions.VideoFormat == StreamFormat.MJPEG)
                        {
                            newVideoOptions.ResolutionRepresentation_MPEG4 = VideoSource.VideoResolution.UndefinedRepresentation;
                            newVideoOptions.ResolutionRepresentation_H264 = newVideoOptions.ResolutionRepresentation_MJPEG;
                        }
                        else
                        { //mpeg4                                                   
                            newVideoOptions.ResolutionRepresentation_H264 = VideoSource.VideoResolution.UndefinedRepresentation;
                            newVideoOptions.ResolutionRepresentation_MJPEG = newVideoOptions.ResolutionRepresentation_MPEG4;
                        }
                    }

                }


                // Converts representations into ResolutionParam entries: UndefinedRepresentation
                // becomes DisableValue, anything else its resolution name. If H264 is supported
                // and the format is not MPEG4, the next block overwrites the H264 entry set here.
                // For example, MJPEG active with both codecs supported ends with H264 taken from
                // its own representation.
                if (newVideoOptions.VideoFormat != StreamFormat.H264 &&
                    newVideoOptions.ResolutionParam.IsMPEG4Support &&
                    newVideoOptions.ResolutionRepresentation_MPEG4 != VideoResolution.UndefinedRepresentation)
                {
                    newVideoOptions.ResolutionParam[StreamFormat.MPEG4] = VideoResolution.GetNameByResolution(new VideoResolution(newVideoOptions.ResolutionRepresentation_MPEG4));
                    newVideoOptions.ResolutionParam[StreamFormat.H264] = CameraSettingParam.DisableValue;
                }
                if (newVideoOptions.VideoFormat != StreamFormat.MPEG4 && newVideoOptions.ResolutionParam.IsH264Support)
                {
                    if (newVideoOptions.ResolutionRepresentation_MPEG4 != VideoResolution.UndefinedRepresentation)
                        newVideoOptions.ResolutionParam[StreamFormat.MPEG4] = VideoResolution.GetNameByResolution(new VideoResolution(newVideoOptions.ResolutionRepresentation_MPEG4));
                    else
                    {
                        // An undefined MPEG4 representation disables the THEORA entry as well.
                        newVideoOptions.ResolutionParam[StreamFormat.MPEG4] = CameraSettingParam.DisableValue;
                        newVideoOptions.ResolutionParam[StreamFormat.THEORA] = CameraSettingParam.DisableValue;
                    }
                    if (newVideoOptions.ResolutionRepresentation_H264 == VideoResolution.UndefinedRepresentation)
                        newVideoOptions.ResolutionParam[StreamFormat.H264] = CameraSettingParam.DisableValue;
                    else
                        newVideoOptions.ResolutionParam[StreamFormat.H264] = VideoResolution.GetNameByResolution(new VideoResolution(newVideoOptions.ResolutionRepresentation_H264));
                }
                // The MJPEG entry is set on every pass through this block, whatever the active
                // format.
                if (newVideoOptions.ResolutionRepresentation_MJPEG == VideoResolution.UndefinedRepresentation)
                    newVideoOptions.ResolutionParam[StreamFormat.MJPEG] = CameraSettingParam.DisableValue;
                else
                    newVideoOptions.ResolutionParam[StreamFormat.MJPEG] = VideoResolution.GetNameByResolution(new VideoResolution(newVideoOptions.ResolutionRepresentation_MJPEG));
                string strSettingsValue = "";

                // Above 30 fps on IsNSX or IsNSZ, the value is rebuilt as a comma list with the
                // frame rate appended to each entry except "disable"; empty entries are dropped.
                // For example, on IsNSZ the values "1080p","disable","" give "1080p60,disable",
                // where IsNSZ always appends 60 and IsNSX appends MaxFrameRate.
                if ((IsNSX || IsNSZ)
                    && newVideoOptions.MaxFrameRate > 30)
                {
                    var values = newVideoOptions.ResolutionParam.Values;
                    for (int iValues = 0; iValues < values.Length; ++iValues)
                    {
                        if (IsNSZ)
                            strSettingsValue += values[iValues].IsNotNullOrEmpty() ? "," + values[iValues] + (values[iValues] != "disable" ? (60).ToString() : "") : string.Empty;
                        else
                            strSettingsValue += values[iValues].IsNotNullOrEmpty() ? "," + values[iValues] + (values[iValues] != "disable" ? (newVideoOptions.MaxFrameRate).AsString() : "") : string.Empty;

                    }
                    // Drops the leading comma that the first appended entry brought.
                    if (strSettingsValue.Length > 0)
                        strSettingsValue = strSettingsValue.Substring(1);

                }
                else
                {
                    // At 30 fps or less, or on other models, ResolutionParam's own ToString
                    // supplies the value.
                    strSettingsValue = newVideoOptions.ResolutionParam.ToString();
                }

                res += @"&Image.I0.Appearance.Resolution=" + strSettingsValue;
            }

            // Frame skip values are compared for all three codecs, whichever format is active.
            if (newVideoOptions.FrameSkip_H264 != curVideoOptions.FrameSkip_H264)
                res += @"&Frameskip.H264=" + newVideoOptions.FrameSkip_H264;
            if (newVideoOptions.FrameSkip_MPEG4 != curVideoOptions.FrameSkip_MPEG4)
                res += @"&Frameskip.Mpeg4=" + newVideoOptions.FrameSkip_MPEG4;
            if (newVideoOptions.FrameSkip_MJPEG != curVideoOptions.FrameSkip_MJPEG)
                res += @"&Frameskip.Mjpeg=" + newVideoOptions.FrameSkip_MJPEG;
            // Replacing ',' with '.' keeps the value in dot form when the current culture uses a
            // comma decimal separator, so 12.5 is sent as "12.5" and not "12,5".
            if (newVideoOptions.FrameRate_h264_1 != curVideoOptions.FrameRate_h264_1)
                res += @"&Framerate.H264=" + newVideoOptions.FrameRate_h264_1.ToString().Replace(',', '.');

            if (newVideoOptions.FrameRate_mjpeg != curVideoOptions.FrameRate_mjpeg)
                res += @"&Framerate.Mjpeg=" + newVideoOptions.FrameRate_mjpeg.ToString().Replace(',', '.');

            if (newVideoOptions.MjpegQFactor != curVideoOptions.MjpegQFactor)
                res += @"&Image.I0.Appearance.MjpegQfactor=" + newVideoOptions.MjpegQFactor.ToString();

            if (newVideoOptions.H264Compression != curVideoOptions.H264Compression)
                res += @"&Image.I0.Appearance.H264Compression=" + newVideoOptions.H264Compression.ToString();
            if (newVideoOptions.Mpeg4Compression != curVideoOptions.Mpeg4Compression)
                res += @"&Image.I0.Appearance.Mpeg4Compression=" + newVideoOptions.Mpeg4Compression.ToString();

            // The caller appends this fragment after "action=update"; every pair starts with '&'
            // for that reason.
            return res;
        }
    }
}
