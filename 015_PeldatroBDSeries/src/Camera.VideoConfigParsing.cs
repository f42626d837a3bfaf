/*
 * Turns one camera configuration response, a map from dotted parameter names to values, into a
 * filled BDSeriesVideoOptions, and updates some of the camera's own fields along the way.
 * ExtractVideoConfig first refreshes the available profiles, then reads TV system, firmware,
 * per-codec resolutions, bitrates, image, exposure and audio settings in a fixed order, because
 * later choices depend on earlier ones. One example is the video format, which may be switched
 * while resolutions are read; that format then decides the resolution, rate control and frame rate
 * kept. Required settings that are missing are collected into a comma-separated list and raised as
 * one exception at the end, after every other setting has been copied. is4070x is a model check.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Web;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using DirectShowLib;
using log4net;
using Peldatro.WebSourceView;
using Peldatro.SDP;
using Peldatro.RTSP;
using VideoSource;
using System.Xml.Serialization;
using Peldatro.Camera;

namespace Peldatro.BDSeries
{
    public partial class Camera: BaseCamera, IJointUseElementProvider, ISerializable
    {
        /// <summary>
        /// Each setting is copied only when its key is present, so a value whose key is absent
        /// keeps whatever videoOptions held before. A parse or cast failure on any value ends the
        /// method at once through the outer catch. Missing required settings are raised only after
        /// the whole body has run.
        /// </summary>
        void ExtractVideoConfig(CameraResponse response, BDSeriesVideoOptions videoOptions)
        {
            // Collects the names of missing or unusable required settings, joined by commas; e.g.
            // missing resolution and white balance gives "Resolution,WhiteBalance".
            string errorMessage = "";
            try
            {
                // A failed profile refresh is published and ignored, so parsing goes on;
                // AvailableProfiles, read near the end for portrait support, then holds whatever
                // it held before.
                try
                {
                    RefreshAvailableProfiles();
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(new GetProfileConfigException(conString, ex));
                }

                // Reset first so a response without the detected-type key leaves the default TV
                // system, not one left from an earlier call.
                videoOptions.TVSystem = default(TVSystem);
                if (response.BodyLines.ContainsKey(detectedTypeKey))
                {
                    var tvStr = (string)response.BodyLines[detectedTypeKey];
                    // The NSX and NSZ branches exclude each other, but the NSQ check below runs on
                    // its own. The NSZ value is stored only on the camera, not in videoOptions.
                    if (IsNSX)
                    {
                        TVSystem_NSX tvsNSX = TVSystem_NSX.None;
                        // Enum.TryParse ignores case and writes the enum's zero value into the out
                        // variable when parsing fails, so the None set just above does not survive
                        // a failed parse.
                        Enum.TryParse(tvStr, true, out tvsNSX);
                        videoOptions.TVSystem_NSX = tvsNSX;
                        this.tVSystem_NSX = tvsNSX;
                    }
                    else if (CamModel == BD4690RV || CamModel == BD4690RVZ || CamModel == BD3590Z30)
                    {
                        TVSystem_NSZ tvsNSZ = TVSystem_NSZ.None;
                        Enum.TryParse(tvStr, true, out tvsNSZ);
                        this.tVSystem_NSZ = tvsNSZ;
                    }
                    if (IsNSQ)
                    {
                        TVSystem_NSQ tvsNSQ = TVSystem_NSQ.None;
                        Enum.TryParse(tvStr, true, out tvsNSQ);
                        videoOptions.TVSystem_NSQ = tvsNSQ;
                        this.tvSystem_NSQ = tvsNSQ;
                    }
                    // Every model also gets the generic TV system; it is parsed before resolutions
                    // because resolution names are looked up against it.
                    videoOptions.TVSystem = ParseTVSystem(tvStr);
                }

                if (configurationOptions != null)
                {
                    var tvIndex = configurationOptions.TvSystemIndex;
                    // Only indexes 2 and 3 set the flag; nothing in this method sets it back to
                    // false.
                    if (tvIndex == 2 || tvIndex == 3)
                    {
                        videoOptions.IsBD137Support3m = true;
                    }
                }

                videoOptions.CamModel = CamModel;

                if (response.BodyLines.ContainsKey("root.properties.firmware.version"))
                {
                    videoOptions.FwVersion = (string)response.BodyLines["root.properties.firmware.version"];
                    // The build number is appended only under a version; e.g. version "1.2.3" with
                    // build "45" gives "1.2.3 (45)". A build value that is not an integer throws
                    // and ends the whole extraction.
                    if (response.BodyLines.ContainsKey("root.properties.firmware.buildnumber"))
                    {
                        videoOptions.FwVersion += " (" + Convert.ToInt32(response.BodyLines["root.properties.firmware.buildnumber"]).ToString() + ")";
                    }
                }
                // Resolutions are handled only when both the current resolution and the format
                // list are present. Otherwise the per-codec representations and the chosen format
                // stay untouched, and the resolution check below may fail.
                if (response.BodyLines.ContainsKey("root.image.i0.appearance.resolution") && response.BodyLines.ContainsKey("root.properties.image.format"))
                {
                    videoOptions.ResolutionParam = new CameraSettingParam((string)response.BodyLines["root.image.i0.appearance.resolution"], (string)response.BodyLines["root.properties.image.format"]);
                    if (videoOptions.ResolutionParam != null)
                    {
                        string resStr;

                        resStr = videoOptions.ResolutionParam[StreamFormat.H264];
                        // An empty string for a codec means no resolution for it, and its
                        // representation keeps its previous value.
                        if (resStr.Length > 0)
                        {
                            VideoResolution resolution = VideoResolution.GetResolutionByName(resStr, videoOptions.TVSystem);
                            if (resolution != null)
                            {
                                videoOptions.ResolutionRepresentation_H264 = resolution.Representation;
                            }
                            else
                            {
                                // An H.264 name that cannot be resolved marks H.264 undefined. If
                                // H.264 was the current format, it moves to MPEG4, which the next
                                // block may move again.
                                videoOptions.ResolutionRepresentation_H264 = VideoResolution.UndefinedRepresentation;
                                if (videoOptions.VideoFormat == StreamFormat.H264)
                                {
                                    videoOptions.VideoFormat = StreamFormat.MPEG4;
                                }
                            }
                        }

                        resStr = videoOptions.ResolutionParam[StreamFormat.MPEG4];
                        if (resStr.Length > 0)
                        {
                            VideoResolution resolution = VideoResolution.GetResolutionByName(resStr, videoOptions.TVSystem);
                            if (resolution != null)
                            {
                                videoOptions.ResolutionRepresentation_MPEG4 = resolution.Representation;
                            }
                            else
                            {
                                videoOptions.ResolutionRepresentation_MPEG4 = VideoResolution.UndefinedRepresentation;
                            }
                        }

                        // Runs after both H.264 and MPEG4 are known, so a stream left on MPEG4
                        // without a usable resolution goes to H.264 if that is defined, else to
                        // MJPEG. Example: both names unresolvable with format H264 gives H264,
                        // then MPEG4, then MJPEG.
                        if (videoOptions.ResolutionRepresentation_MPEG4 == VideoResolution.UndefinedRepresentation
                            && videoOptions.VideoFormat == StreamFormat.MPEG4)
                        {
                            if (videoOptions.ResolutionRepresentation_H264 != VideoResolution.UndefinedRepresentation)
                                videoOptions.VideoFormat = StreamFormat.H264;
                            else
                                videoOptions.VideoFormat = StreamFormat.MJPEG;
                        }

                        resStr = videoOptions.ResolutionParam[StreamFormat.MJPEG];
                        if (resStr.Length > 0)
                        {
                            VideoResolution resolution = VideoResolution.GetResolutionByName(resStr, videoOptions.TVSystem);
                            if (resolution != null)
                            {
                                videoOptions.ResolutionRepresentation_MJPEG = resolution.Representation;
                            }
                            else
                            {
                                // An unresolvable MJPEG name does not mark MJPEG undefined. It
                                // moves the format to H.264 or MPEG4 when one of those is defined,
                                // whatever the current format was, and leaves it unchanged when
                                // neither is.
                                if (videoOptions.ResolutionRepresentation_H264 != VideoResolution.UndefinedRepresentation)
                                    videoOptions.VideoFormat = StreamFormat.H264;
                                else if (videoOptions.ResolutionRepresentation_MPEG4 != VideoResolution.UndefinedRepresentation)
                                    videoOptions.VideoFormat = StreamFormat.MPEG4;
                            }
                        }

                        resStr = videoOptions.ResolutionParam[StreamFormat.h264_2];
                        if (resStr.Length > 0)
                        {
                            // The second H.264 stream's representation is set only when its name
                            // resolves; an unknown name leaves the old value.
                            VideoResolution resolution = VideoResolution.GetResolutionByName(resStr, videoOptions.TVSystem);
                            if (resolution != null)
                            {
                                videoOptions.ResolutionRepresentation_H264_2 = resolution.Representation;
                            }
                        }
                    }

                    // The final format, after the fallbacks above, decides which per-codec
                    // representation becomes the active one; any other format leaves it unchanged.
                    if (videoOptions.VideoFormat == StreamFormat.H264)
                    {
                        videoOptions.ResolutionRepresentation = videoOptions.ResolutionRepresentation_H264;
                    }
                    else if (videoOptions.VideoFormat == StreamFormat.h264_2)
                    {
                        videoOptions.ResolutionRepresentation = videoOptions.ResolutionRepresentation_H264_2;
                    }
                    else if (videoOptions.VideoFormat == StreamFormat.MPEG4)
                    {
                        videoOptions.ResolutionRepresentation = videoOptions.ResolutionRepresentation_MPEG4;
                    }
                    else if (videoOptions.VideoFormat == StreamFormat.MJPEG)
                    {
                        videoOptions.ResolutionRepresentation = videoOptions.ResolutionRepresentation_MJPEG;
                    }

                }
                // Checked even when the resolution keys were absent, so a missing resolution is
                // reported here.
                if (videoOptions.ResolutionWidth == 0 || videoOptions.ResolutionHeight == 0)
                {
                    errorMessage = (errorMessage.Length == 0 ? "" : errorMessage + ",") + "Resolution";
                }

                if (response.BodyLines.ContainsKey("root.properties.image.resolution"))
                {
                    videoOptions.PossibleResolution = response.BodyLines["root.properties.image.resolution"].ToString();
                }

                // Convert.ToUInt32 throws on negative or non-numeric text, which aborts extraction
                // rather than skipping the value.
                if (response.BodyLines.ContainsKey("root.image.i0.appearance.h264bitrate"))
                {
                    videoOptions.Bitrate_H264 = Convert.ToUInt32(response.BodyLines["root.image.i0.appearance.h264bitrate"]);
                }

                if (response.BodyLines.ContainsKey("root.image.i0.appearance.mpeg4bitrate"))
                {
                    videoOptions.Bitrate_MPEG4 = Convert.ToUInt32(response.BodyLines["root.image.i0.appearance.mpeg4bitrate"]);
                }
                // Rate control is read only for the active codec, so it stays unchanged while
                // MJPEG or the second H.264 stream is active.
                if (videoOptions.VideoFormat == StreamFormat.H264)
                {
                    if (response.BodyLines.ContainsKey("root.image.i0.ratecontrol.h264mode"))
                    {
                        videoOptions.RateControl = (string)response.BodyLines["root.image.i0.ratecontrol.h264mode"];
                    }
                }
                else if (videoOptions.VideoFormat == StreamFormat.MPEG4)
                {
                    if (response.BodyLines.ContainsKey("root.image.i0.ratecontrol.mpeg4mode"))
                    {
                        videoOptions.RateControl = (string)response.BodyLines["root.image.i0.ratecontrol.mpeg4mode"];
                    }
                }
                if (response.BodyLines.ContainsKey("root.image.i0.appearance.h264compression"))
                {
                    videoOptions.H264Compression = Convert.ToByte(response.BodyLines["root.image.i0.appearance.h264compression"]);
                }

                if (response.BodyLines.ContainsKey("root.image.i0.appearance.mpeg4compression"))
                {
                    videoOptions.Mpeg4Compression = Convert.ToByte(response.BodyLines["root.image.i0.appearance.mpeg4compression"]);
                }

                // MJPEG compression, Q factor and white balance are required; each one missing is
                // added to the error list, but parsing goes on.
                if (response.BodyLines.ContainsKey("root.image.i0.appearance.compression"))
                {
                    videoOptions.CompressionLevel = Convert.ToUInt16(response.BodyLines["root.image.i0.appearance.compression"]);
                }
                else
                {
                    errorMessage = (errorMessage.Length == 0 ? "" : errorMessage + ",") + "CompressionLevel (mjpeg)";
                }

                if (response.BodyLines.ContainsKey("root.image.i0.appearance.mjpegqfactor"))
                {
                    videoOptions.MjpegQFactor = Convert.ToByte(response.BodyLines["root.image.i0.appearance.mjpegqfactor"]);
                }
                else
                {
                    errorMessage = (errorMessage.Length == 0 ? "" : errorMessage + ",") + "Qfactor (mjpeg)";
                }

                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.whitebalance"))
                {
                    videoOptions.WhiteBalance = (string)response.BodyLines["root.imagesource.i0.sensor.whitebalance"];
                }
                else
                {
                    errorMessage = (errorMessage.Length == 0 ? "" : errorMessage + ",") + "WhiteBalance";
                }

                // Models whose value contains BD3070 skip the red and blue gains entirely, so
                // their absence is not an error for them.
                if (!CamModel.Contains(BD3070))
                {
                    if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.whitebalance.rgain"))
                    {
                        // Gains must fit a byte, 0 to 255; larger or non-numeric values throw.
                        videoOptions.WBRedGain = Convert.ToByte((string)response.BodyLines["root.imagesource.i0.sensor.whitebalance.rgain"]);
                    }
                    else
                    {
                        errorMessage = (errorMessage.Length == 0 ? "" : errorMessage + ",") + "RedGain";
                    }

                    if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.whitebalance.bgain"))
                    {
                        videoOptions.WBBlueGain = Convert.ToByte((string)response.BodyLines["root.imagesource.i0.sensor.whitebalance.bgain"]);
                    }
                    else
                    {
                        errorMessage = (errorMessage.Length == 0 ? "" : errorMessage + ",") + "BlueGain";
                    }
                }

                // For these two models rotation is marked unsupported, and flip, inverse and
                // freeze are not read at all.
                if (this.CamModel.Contains(BD65_5) || this.CamModel.Contains(BD75_5))
                {
                    videoOptions.Rotation = "unsupported";
                }
                else
                {
                    if (response.BodyLines.ContainsKey("root.image.i0.appearance.rotation"))
                    {
                        videoOptions.Rotation = (string)response.BodyLines["root.image.i0.appearance.rotation"];
                    }
                    else
                    {
                        videoOptions.Rotation = "unsupported";
                    }
                    if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.flip"))
                    {
                        videoOptions.Flip = (string)response.BodyLines["root.imagesource.i0.sensor.flip"];
                    }
                    if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.inverse"))
                    {
                        // Only the exact text "on" turns the setting on; any other value,
                        // including "On" or "1", turns it off.
                        if ((string)response.BodyLines["root.imagesource.i0.sensor.inverse"] == "on")
                        {
                            videoOptions.Inverse = true;
                        }
                        else
                        {
                            videoOptions.Inverse = false;
                        }
                    }
                    if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.freeze"))
                    {
                        if ((string)response.BodyLines["root.imagesource.i0.sensor.freeze"] == "on")
                        {
                            videoOptions.Freeze = true;
                        }
                        else
                        {
                            videoOptions.Freeze = false;
                        }
                    }
                }
                if (response.BodyLines.ContainsKey("root.frameskip.mjpeg"))
                {
                    // The leading "0" lets an empty value parse as 0, and "3" becomes "03", which
                    // is 3. A negative value such as "-1" becomes "0-1" and throws.
                    videoOptions.FrameSkip_MJPEG = Convert.ToInt32("0" + response.BodyLines["root.frameskip.mjpeg"]);
                }

                if (response.BodyLines.ContainsKey("root.frameskip.h264"))
                {
                    videoOptions.FrameSkip_H264 = Convert.ToInt32("0" + response.BodyLines["root.frameskip.h264"]);
                }

                if (response.BodyLines.ContainsKey("root.frameskip.mpeg4"))
                {
                    videoOptions.FrameSkip_MPEG4 = Convert.ToInt32("0" + response.BodyLines["root.frameskip.mpeg4"]);
                }

                if (response.BodyLines.ContainsKey("root.framerate.mjpeg"))
                {
                    // Parsed with the en-US culture so a value like "12.5" reads the same whatever
                    // the machine's regional settings.
                    videoOptions.FrameRate_mjpeg = (float)Convert.ToDouble(response.BodyLines["root.framerate.mjpeg"], new System.Globalization.CultureInfo("en-US"));
                }

                if (response.BodyLines.ContainsKey("root.framerate.h264"))
                {
                    videoOptions.FrameRate_h264_1 = (float)Convert.ToDouble(response.BodyLines["root.framerate.h264"], new System.Globalization.CultureInfo("en-US"));
                }

                if (response.BodyLines.ContainsKey("root.framerate.h264_2"))
                {
                    videoOptions.FrameRate_h264_2 = (float)Convert.ToDouble(response.BodyLines["root.framerate.h264_2"], new System.Globalization.CultureInfo("en-US"));
                }

                // Frame rate is derived only when the options report a positive maximum.
                // Otherwise, or when the second H.264 stream is active, FrameRate keeps its
                // previous value.
                if (videoOptions.MaxFrameRate > 0)
                {
                    if (videoOptions.VideoFormat == StreamFormat.H264)
                    {
                        // A reported H.264 rate of exactly 0 means none was given, so the rate is
                        // derived from the skip count instead; the MJPEG branch works the same
                        // way.
                        if (videoOptions.FrameRate_h264_1 == 0)
                            videoOptions.FrameRate = videoOptions.GetFrameRateBySkipFrame(videoOptions.FrameSkip_H264, this.CamModel);
                        else
                            videoOptions.FrameRate = videoOptions.FrameRate_h264_1;
                    }
                    else if (videoOptions.VideoFormat == StreamFormat.MPEG4)
                    {
                        // MPEG4 has no direct frame rate key here, so its rate always comes from
                        // the skip count.
                        videoOptions.FrameRate = videoOptions.GetFrameRateBySkipFrame(videoOptions.FrameSkip_MPEG4, this.CamModel);
                    }
                    else if (videoOptions.VideoFormat == StreamFormat.MJPEG)
                    {
                        if (videoOptions.FrameRate_mjpeg == 0)
                            videoOptions.FrameRate = videoOptions.GetFrameRateBySkipFrame(videoOptions.FrameSkip_MJPEG, this.CamModel);
                        else
                            videoOptions.FrameRate = videoOptions.FrameRate_mjpeg;
                    }
                }
                // A zero rate, whether derived, reported or left from before, counts as a missing
                // required setting.
                if (videoOptions.FrameRate == 0)
                {
                    errorMessage = (errorMessage.Length == 0 ? "" : errorMessage + ",") + "Framerate";
                }


                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.exposure"))
                {
                    videoOptions.Exposure = (string)response.BodyLines["root.imagesource.i0.sensor.exposure"];
                }
                else
                {
                    errorMessage = (errorMessage.Length == 0 ? "" : errorMessage + ",") + "Exposure";
                }

                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.exposure.minshutterspeed"))
                {
                    videoOptions.MinShutterSpeed = ExtractMinShutterSpeed.Extract(response.BodyLines["root.imagesource.i0.sensor.exposure.minshutterspeed"].ToString());
                }

                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.exposure.maxshuttergain"))
                {
                    // An empty gain value is skipped instead of being passed to Convert.ToInt32,
                    // which would throw on it.
                    string maxShutterGain = response.BodyLines["root.imagesource.i0.sensor.exposure.maxshuttergain"].ToString();
                    if (maxShutterGain != string.Empty)
                    {
                        videoOptions.MaxShutterGain = Convert.ToInt32(maxShutterGain);
                    }
                }

                // NSX models use a different key family, manual.* with "gain", than other models,
                // manualpreset.* with "agcgain"; both fill the same three option fields.
                if (this.IsNSX)
                {
                    if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.exposure.manual.shutter"))
                    {
                        videoOptions.ManualPresetShutter = Convert.ToInt32(response.BodyLines["root.imagesource.i0.sensor.exposure.manual.shutter"]);
                    }
                    if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.exposure.manual.gain"))
                    {
                        videoOptions.ManualPresetAGCGain = Convert.ToInt32(response.BodyLines["root.imagesource.i0.sensor.exposure.manual.gain"]);
                    }
                    if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.exposure.manual.iris"))
                    {
                        videoOptions.ManualPresetIris = Convert.ToInt32(response.BodyLines["root.imagesource.i0.sensor.exposure.manual.iris"]);
                    }
                }
                else
                {
                    if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.exposure.manualpreset.shutter"))
                    {
                        videoOptions.ManualPresetShutter = Convert.ToInt32(response.BodyLines["root.imagesource.i0.sensor.exposure.manualpreset.shutter"]);
                    }
                    if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.exposure.manualpreset.agcgain"))
                    {
                        videoOptions.ManualPresetAGCGain = Convert.ToInt32(response.BodyLines["root.imagesource.i0.sensor.exposure.manualpreset.agcgain"]);
                    }
                    if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.exposure.manualpreset.iris"))
                    {
                        videoOptions.ManualPresetIris = Convert.ToInt32(response.BodyLines["root.imagesource.i0.sensor.exposure.manualpreset.iris"]);
                    }
                }

                if (response.BodyLines.ContainsKey("root.audio.duplexmode"))
                {
                    videoOptions.AudioMode = (string)response.BodyLines["root.audio.duplexmode"];
                }

                if (response.BodyLines.ContainsKey("root.audiosource.a0.bitrate"))
                {
                    string resStr = response.BodyLines["root.audiosource.a0.bitrate"].ToString();
                    // The audio value holds both codec and bitrate. The G.711 variants get a fixed
                    // 64000 and carry no number.
                    if (resStr == "ulaw")
                    {
                        videoOptions.AudioFormat = StreamFormat.PCMU;
                        videoOptions.AudioBitrate = 64000;
                    }
                    else if (resStr == "alaw")
                    {
                        videoOptions.AudioFormat = StreamFormat.PCMA;
                        videoOptions.AudioBitrate = 64000;
                    }
                    else if (resStr.Contains("L16"))
                    {
                        // Matching uses Contains, not equality, and L16 is tested before aac. The
                        // bitrate is the text from the fifth character on, so a value shorter than
                        // four characters, or one with exactly four, throws.
                        videoOptions.AudioFormat = StreamFormat.pcm;
                        videoOptions.AudioBitrate = Convert.ToUInt32(resStr.Substring(4));
                    }
                    else if (resStr.Contains("aac"))
                    {
                        videoOptions.AudioFormat = StreamFormat.AAC;
                        videoOptions.AudioBitrate = Convert.ToUInt32(resStr.Substring(4));
                    }
                    else
                    {
                        // Any value not matched above is taken as G.726, and the whole string must
                        // be a decimal bitrate or parsing fails.
                        videoOptions.AudioFormat = StreamFormat.G726;
                        videoOptions.AudioBitrate = Convert.ToUInt32(resStr);
                    }
                }
                // Gives this model PCMU when the response set no audio format and none was set
                // before.
                if (this.CamModel == BD4330DM && videoOptions.AudioFormat == StreamFormat.None)
                {
                    videoOptions.AudioFormat = StreamFormat.PCMU;
                }

                if (this.IsAudioSupported)
                {
                    // The list is rebuilt on every call. Without the Clear, codecs from earlier
                    // calls would pile up.
                    videoOptions.AvailibleAudioCodecs.Clear();
                    if (response.BodyLines.ContainsKey("root.properties.audio.format"))
                    {
                        // Split does not trim, so codec names keep any spaces that sit around the
                        // commas in the response.
                        string[] audioCodecs = response.BodyLines["root.properties.audio.format"].ToString().Split(',');
                        videoOptions.AvailibleAudioCodecs.AddRange(audioCodecs);
                    }
                    else
                    {
                        // Without a reported format list, the two G.7xx codecs are assumed.
                        videoOptions.AvailibleAudioCodecs.AddRange(new string[] { "g711", "g726" });
                    }

                    if (this.IsFirmwareSeries_bw20140910NSA 
                        || videoOptions.AudioFormat == StreamFormat.pcm 
                        || this.IsFirmwareSeries_bw20151029NSP 
                        || CamModel == BD3670FL
                        || IsBD13xx
                        || CamModel == BD4690RV
                        || IsFirmwareSeries_bw20150915NSQ
                        || CamModel == BD4690RVZ
                        || CamModel == BD3670M
                        || CamModel == BD3590Z30)
                    {
                        // PCM is added for these firmware series and models, or when PCM is
                        // already the active format. The Contains check keeps it from being listed
                        // twice when the camera already reported it.
                        if (!videoOptions.AvailibleAudioCodecs.Contains("pcm"))
                            videoOptions.AvailibleAudioCodecs.Add("pcm");
                    }

                    if (CamModel == BD4690RV 
                        || CamModel == BD4690RVZ
                        || CamModel == BD3670M 
                        || CamModel == BD3590Z30
                        || IsFirmwareSeries_bw20141225NSZ
                        || IsFirmwareSeries_bw20150915NSQ
                        || IsFirmwareSeries_bw20151029NSP)
                    {
                        // AAC is appended for these models and firmware series whether or not the
                        // camera already listed it.
                        videoOptions.AvailibleAudioCodecs.Add("aac");
                    }
                }

                // Empty gain strings are skipped, since Convert.ToByte would throw on them; values
                // must lie in 0 to 255.
                if (response.BodyLines.ContainsKey("root.audiosource.a0.outputgain") && (string)response.BodyLines["root.audiosource.a0.outputgain"] != "")
                {
                    videoOptions.AudioOutputGain = Convert.ToByte((string)response.BodyLines["root.audiosource.a0.outputgain"]);
                }
                if (response.BodyLines.ContainsKey("root.audiosource.a0.inputgain") && (string)response.BodyLines["root.audiosource.a0.inputgain"] != "")
                {
                    videoOptions.AudioInputGain = Convert.ToByte((string)response.BodyLines["root.audiosource.a0.inputgain"]);
                }

                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.wdr"))
                {
                    videoOptions.FunctionWDR = (string)response.BodyLines["root.imagesource.i0.sensor.wdr"];
                }
                if (response.BodyLines.ContainsKey("root.network.http.mjpegport"))
                {
                    // The port must fit an unsigned 16-bit value, 0 to 65535.
                    videoOptions.MjpegHttpPort = Convert.ToUInt16((string)response.BodyLines["root.network.http.mjpegport"]);
                }
                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.noisereduction"))
                {
                    videoOptions.NoiseReduction = (string)response.BodyLines["root.imagesource.i0.sensor.noisereduction"];
                }
                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.3dnr"))
                {
                    videoOptions.ThreeDNR = (string)response.BodyLines["root.imagesource.i0.sensor.3dnr"];
                }
                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.2dnr"))
                {
                    if ((string)response.BodyLines["root.imagesource.i0.sensor.2dnr"] == "on")
                    {
                        videoOptions.TwoDNR = true;
                    }
                    else
                    {
                        videoOptions.TwoDNR = false;
                    }
                }
                if (response.BodyLines.ContainsKey("root.ir.mode"))
                {
                    videoOptions.FunctionIR = (string)response.BodyLines["root.ir.mode"];
                }
                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.icr"))
                {
                    videoOptions.FunctionICR = (string)response.BodyLines["root.imagesource.i0.sensor.icr"];
                }
                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.digitalzoom"))
                {
                    // "on" maps to 1 and "off" to 0. A numeric level is shifted down by one, so
                    // "4" becomes 3 and "1" becomes 0, the same as "off".
                    if ((string)response.BodyLines["root.imagesource.i0.sensor.digitalzoom"] == "on")
                    {
                        videoOptions.DigiZoom = 1;
                    }
                    else if ((string)response.BodyLines["root.imagesource.i0.sensor.digitalzoom"] == "off")
                    {
                        videoOptions.DigiZoom = 0;
                    }
                    else
                    {
                        videoOptions.DigiZoom = (byte)(Convert.ToByte((string)response.BodyLines["root.imagesource.i0.sensor.digitalzoom"]) - 1);
                    }
                }
                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.autocalibration"))
                {
                    if ((string)response.BodyLines["root.imagesource.i0.sensor.autocalibration"] == "on")
                    {
                        videoOptions.AutoCalibration = true;
                    }
                    else
                    {
                        videoOptions.AutoCalibration = false;
                    }
                }
                if (response.BodyLines.ContainsKey("root.imagesource.i0.appearance.deinterlace"))
                {
                    videoOptions.Deinterlace = Convert.ToByte((string)response.BodyLines["root.imagesource.i0.appearance.deinterlace"]);
                }
                
                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.backlight"))
                {
                    // Backlight compensation is on only for the exact text "on".
                    videoOptions.BLC = ((string)response.BodyLines["root.imagesource.i0.sensor.backlight"] == "on");
                }

                string portraitResp = "root.image.i0.appearance.portrait";
                if (response.BodyLines.ContainsKey(portraitResp))
                {
                    string resStr = response.BodyLines[portraitResp].ToString();
                    // Portrait "1" also forces rotation to "unsupported", overriding the rotation
                    // read earlier. Any value other than "1" or "0" marks portrait unsupported.
                    if (resStr == "1")
                    {
                        videoOptions.PortraitMode = PortraitModeState.On;
                        videoOptions.Rotation = "unsupported";
                    }
                    else if (resStr == "0")
                    {
                        videoOptions.PortraitMode = PortraitModeState.Off;
                    }
                    else
                    {
                        videoOptions.PortraitMode = PortraitModeState.Unsupported;
                    }
                }

                // The profile check runs after the response value and wins over it. It depends on
                // the profiles refreshed at the start, or on older ones if that refresh failed.
                if (!IsPortraitModeSupported(AvailableProfiles))
                {
                    videoOptions.PortraitMode = PortraitModeState.Unsupported;
                }



                string fisheyeCorrectionResp = "root.fisheye.f0.correction";
                if (response.BodyLines.ContainsKey(fisheyeCorrectionResp))
                {
                    string resStr = response.BodyLines[fisheyeCorrectionResp].ToString();
                    // Only "back" and "front" are recognised; any other value leaves the previous
                    // correction unchanged.
                    if (resStr == "back")
                    {
                        videoOptions.FisheyeCorrection = FisheyeCorrection.Back;
                    }
                    else if (resStr == "front")
                    {
                        videoOptions.FisheyeCorrection = FisheyeCorrection.Front;
                    }
                }

                // The overlay is shared camera state, created on first use and kept; only its
                // title is refreshed from the device name on each call.
                if (curTextOverlay == null)
                    curTextOverlay = new TextOverlay();
                curTextOverlay.Title = DeviceName;
            }
            catch (ThreadAbortException)
            {
                // do nothing
            }
            catch (Exception exception)
            {
                // Wraps any parsing or conversion failure so callers see one exception type naming
                // the video configuration. The missing-settings list built so far is dropped.
                throw new CameraParamsReceptionException(_conString, "VideoConfig", exception, "");
            }

            if (errorMessage.Length > 0)
            {
                // Thrown outside the try, so it is not wrapped again by the catch above. It is not
                // reached after a thread abort either, since the runtime raises that exception
                // again at the end of its catch block.
                throw new CameraParamsReceptionException(_conString, errorMessage, "");
            }
        }

        /// <summary>
        /// Tests the model with Contains rather than equality, so any model value that contains
        /// BD4070 counts.
        /// </summary>
        public bool is4070x { get { return _camModel.Contains(BD4070); } }
    }
}
