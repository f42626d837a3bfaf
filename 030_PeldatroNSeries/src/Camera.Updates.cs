/*
 * Reads a camera response whose BodyLines map dotted parameter keys, such as root.image.i0.fps, to
 * values, and copies audio, bitrate, rate control, resolution, frame rate, quality and key
 * interval settings into the given NSeriesVideoOptions and partly into the field curVideoOptions.
 * In the key names, i0, i1, i2 and i3 stand for the H264, MPEG4, MJPEG and G3PP streams. Fallback
 * keys, fixed lists for each camera subtype or model group, and per-profile lists when
 * IsN37210Group holds fill in what the response lacks. The VideoFormat already held in
 * curVideoOptions picks which per-codec value becomes the general RateControl,
 * ResolutionRepresentation and FrameRate. RefreshAvailableProfiles runs first, with the same
 * lines, before any profile data is read. A missing resolution or frame rate is only reported, by
 * a CameraParamsReceptionException, after every other field has been filled.
 */
using System;
using System.Threading;

using Peldatro.Camera;
using Peldatro.WebSourceView;
using VideoSource;
using log4net;

namespace Peldatro.NSeries
{
    public partial class Camera : BaseCamera
    {
        /// <summary>
        /// extracts video parameters from camera response
        /// </summary>
        /// <param name="response">from NSeriesCamera</param>
        /// <param name="videoOptions"></param>
        private void ExtractVideoConfig(CameraResponse response, NSeriesVideoOptions videoOptions)
        {
            // exceptionSource gathers the names of the setting groups found missing, joined by
            // commas, and is checked only at the very end. profileIndex keeps 0 unless the current
            // profile key parses as an integer.
            string exceptionSource = ""; int profileIndex = 0;

            // profiles
            try
            {
                // Any exception in this first block is swallowed by the empty catch below. If the
                // refresh or the parse throws, profileIndex stays 0 and ProfileNames may be left
                // cleared or only partly filled, yet the method goes on with the rest of the
                // response.
                RefreshAvailableProfiles(response.BodyLines);

                // profile name
                int.TryParse(CurrentProfile.ProfileKey, out profileIndex);
                // ProfileNames is cleared before it is refilled, so repeated calls don't pile up
                // duplicate names. Names are added in the order AvailableProfiles yields them.
                videoOptions.ProfileNames.Clear();
                foreach (ProfileInfo item in AvailableProfiles)
                    videoOptions.ProfileNames.Add(item.Name);
            }
            catch
            {
            }

            int cameraResolutionIndex = CurrentProfile.ViewAreaIndex;

            // audio
            try
            {
                // CodecName
                if (response.BodyLines.ContainsKey("root.audio.audiosource.a0.audioencoding"))
                {
                    // The encoding text is lower-cased and then tested by substring, and the first
                    // match wins. "G711 A-law" becomes "g711 a-law", which matches "a-law" before
                    // the "g711" test, so it gives PCMA rather than PCMU. An unrecognized value
                    // leaves AudioFormat unchanged. When the key is absent, a format of NoneAudio
                    // is turned into PCMU. The audio on/off flag below falls back to this format
                    // when its own key is missing.
                    string audioEncoding = ((string)response.BodyLines["root.audio.audiosource.a0.audioencoding"]).ToLower();
                    // These checks write to curVideoOptions, the field, and not to the
                    // videoOptions parameter, so the result is visible through the class even if
                    // another options object was passed in.
                    if (audioEncoding.Contains("u-law"))
                        curVideoOptions.AudioFormat = StreamFormat.PCMU;
                    else if (audioEncoding.Contains("a-law"))
                        curVideoOptions.AudioFormat = StreamFormat.PCMA;
                    else if (audioEncoding.Contains("amr"))
                        curVideoOptions.AudioFormat = StreamFormat.Amr;
                    else if (audioEncoding.Contains("off"))
                        curVideoOptions.AudioFormat = StreamFormat.NoneAudio;
                    else if (audioEncoding.Contains("g711"))
                        curVideoOptions.AudioFormat = StreamFormat.PCMU;
                }
                else if (curVideoOptions.AudioFormat == StreamFormat.NoneAudio)
                    curVideoOptions.AudioFormat = StreamFormat.PCMU;

                // on/off
                if (response.BodyLines.ContainsKey("root.streamprofile.i0.audio.enabled"))
                    curVideoOptions.AudioOn = ((string)response.BodyLines["root.streamprofile.i0.audio.enabled"]) == "on" ? true : false;
                else
                    curVideoOptions.AudioOn = curVideoOptions.AudioFormat != StreamFormat.NoneAudio;
                // bitrate
                if (response.BodyLines.ContainsKey("root.audio.audiosource.a0.audiocodecbitrate"))
                    videoOptions.AudioBitrate = ((string)response.BodyLines["root.audio.audiosource.a0.audiocodecbitrate"]);
                // For the N37210 group, the aac bitrate key, when present, overwrites the generic
                // audio bitrate read just above. The input gain is parsed with Convert.ToInt32. A
                // non-numeric gain throws FormatException, which the outer catch wraps as a
                // "VideoConfig" reception failure.
                if (IsN37210Group)
                {
                    // bitrate
                    if (response.BodyLines.ContainsKey("root.audio.audiosource.a0.aac.audiocodecbitrate"))
                        videoOptions.AudioBitrate = ((string)response.BodyLines["root.audio.audiosource.a0.aac.audiocodecbitrate"]);
                    // gain
                    if (response.BodyLines.ContainsKey("root.audio.audiosource.a0.audioinputgain"))
                        videoOptions.AudioGain = Convert.ToInt32(response.BodyLines["root.audio.audiosource.a0.audioinputgain"].ToString());
                }

                //duplex
                if (response.BodyLines.ContainsKey("root.audio.audiosource.a0.audiomode"))
                    videoOptions.AudioFullDuplex = ((string)response.BodyLines["root.audio.audiosource.a0.audiomode"]) == "full";
                
                #region Video configuration

                // Possible bitrates

                if (response.BodyLines.ContainsKey("root.image.i0.h264.quality.bitrateformat"))
                    videoOptions.PossibleBitrate_string_H264 = ((string)response.BodyLines["root.image.i0.h264.quality.bitrateformat"]);
                // Bitrate format lists are taken per stream index: i1 fills the MPEG4 list and i3
                // fills the G3PP list, both from their mpeg4 quality keys.
                if (response.BodyLines.ContainsKey("root.image.i1.mpeg4.quality.bitrateformat"))
                    videoOptions.PossibleBitrate_string_MPEG4 = ((string)response.BodyLines["root.image.i1.mpeg4.quality.bitrateformat"]);
                if (response.BodyLines.ContainsKey("root.image.i3.mpeg4.quality.bitrateformat"))
                    videoOptions.PossibleBitrate_string_G3PP = ((string)response.BodyLines["root.image.i3.mpeg4.quality.bitrateformat"]);
                // For the Standard subtype, a fixed list overwrites both the MJPEG and the MPEG4
                // bitrate lists, whatever the response said for MPEG4 just above.
                if (cameraSubtype == CameraSubtype.Standard)
                    videoOptions.PossibleBitrate_string_MJPEG = videoOptions.PossibleBitrate_string_MPEG4 = "64,128,256,512,768,1024,1536,2048,3072,4096,6144,10000";
                // For the N37210 group, one camera-wide bitrate format replaces all four codec
                // lists. Because this runs last, it wins over both the per-stream keys and the
                // Standard list.
                if (IsN37210Group && response.BodyLines.ContainsKey("root.image.bitrateformat"))
                {
                    string bitrate_format = (string)response.BodyLines["root.image.bitrateformat"];
                    videoOptions.PossibleBitrate_string_H264 = bitrate_format;
                    videoOptions.PossibleBitrate_string_MPEG4 = bitrate_format;
                    videoOptions.PossibleBitrate_string_G3PP = bitrate_format;
                    videoOptions.PossibleBitrate_string_MJPEG = bitrate_format;
                }

                // Bitrates

                if (response.BodyLines.ContainsKey("root.image.i0.h264.quality.bitrate"))
                    videoOptions.Bitrate_string_H264 = ((string)response.BodyLines["root.image.i0.h264.quality.bitrate"]);
                // For MPEG4, the i1 quality bitrate is preferred. The i0 mpeg4 ratecontrol target
                // bitrate is used only when the i1 key is absent.
                if (response.BodyLines.ContainsKey("root.image.i1.mpeg4.quality.bitrate"))
                    videoOptions.Bitrate_string_MPEG4 = ((string)response.BodyLines["root.image.i1.mpeg4.quality.bitrate"]);
                else
                    if (response.BodyLines.ContainsKey("root.image.i0.mpeg4.ratecontrol.targetbitrate"))
                        videoOptions.Bitrate_string_MPEG4 = ((string)response.BodyLines["root.image.i0.mpeg4.ratecontrol.targetbitrate"]);

                // The MJPEG and G3PP bitrate strings have a single source key each, so when the
                // key is missing the previous value stays.
                if (response.BodyLines.ContainsKey("root.image.i0.mjpeg.ratecontrol.targetbitrate"))
                    videoOptions.Bitrate_string_MJPEG = ((string)response.BodyLines["root.image.i0.mjpeg.ratecontrol.targetbitrate"]);

                if (response.BodyLines.ContainsKey("root.image.i3.mpeg4.quality.bitrate"))
                    videoOptions.Bitrate_string_G3PP = ((string)response.BodyLines["root.image.i3.mpeg4.quality.bitrate"]);

                // The numeric Bitrate is set only when the current format is MPEG4 or MJPEG and
                // the matching target key exists. For H264 and G3PP it keeps its previous value.
                // Convert.ToUInt16 throws on text that isn't a number or on values above 65535,
                // and the outer catch then wraps that failure.
                if (curVideoOptions.VideoFormat == StreamFormat.MPEG4 && response.BodyLines.ContainsKey("root.image.i0.mpeg4.ratecontrol.targetbitrate"))
                    videoOptions.Bitrate = Convert.ToUInt16(response.BodyLines["root.image.i0.mpeg4.ratecontrol.targetbitrate"]);
                else if (curVideoOptions.VideoFormat == StreamFormat.MJPEG && response.BodyLines.ContainsKey("root.image.i0.mjpeg.ratecontrol.targetbitrate"))
                    videoOptions.Bitrate = Convert.ToUInt16(response.BodyLines["root.image.i0.mjpeg.ratecontrol.targetbitrate"]);

                // For the N37210 group, all four per-profile bitrate lists are cleared and then
                // filled in step from the same per-profile key, so each index in every list
                // matches the same profile in AvaliableKeys.
                if (IsN37210Group)
                {
                    videoOptions.Bitrate_string_H264_Profiles.Clear();
                    videoOptions.Bitrate_string_MPEG4_Profiles.Clear();
                    videoOptions.Bitrate_string_G3PP_Profiles.Clear();
                    videoOptions.Bitrate_string_MJPEG_Profiles.Clear();
                    // The loop stops at the first profile whose key is missing, so the lists cover
                    // only the leading profiles in a row. With keys 0, 1 and 2 and only i0 and i1
                    // present, each list gets two entries and profile 2 has none.
                    foreach (string curProfile in AvaliableKeys)
                    {
                        string profileName = "root.streamprofile.i{0}.video.quality.bitrate".Set(curProfile);
                        if (!response.BodyLines.ContainsKey(profileName))
                            break;
                        string bitrate = (string)response.BodyLines[profileName];
                        videoOptions.Bitrate_string_H264_Profiles.Add(bitrate);
                        videoOptions.Bitrate_string_MPEG4_Profiles.Add(bitrate);
                        videoOptions.Bitrate_string_G3PP_Profiles.Add(bitrate);
                        videoOptions.Bitrate_string_MJPEG_Profiles.Add(bitrate);
                    }
                }

                // rates
                if (response.BodyLines.ContainsKey("root.image.i0.h264.quality.mode"))
                    videoOptions.RateControl_H264 = (string)response.BodyLines["root.image.i0.h264.quality.mode"];
                
                // The i0 ratecontrol mode is preferred over the per-stream quality mode, for both
                // MPEG4 and MJPEG.
                if (response.BodyLines.ContainsKey("root.image.i0.mpeg4.ratecontrol.mode"))
                    videoOptions.RateControl_MPEG4 = (string)response.BodyLines["root.image.i0.mpeg4.ratecontrol.mode"];
                else if (response.BodyLines.ContainsKey("root.image.i1.mpeg4.quality.mode"))
                    videoOptions.RateControl_MPEG4 = (string)response.BodyLines["root.image.i1.mpeg4.quality.mode"];
                if (response.BodyLines.ContainsKey("root.image.i0.mjpeg.ratecontrol.mode"))
                    videoOptions.RateControl_MJPEG = (string)response.BodyLines["root.image.i0.mjpeg.ratecontrol.mode"];
                else if (response.BodyLines.ContainsKey("root.image.i2.mjpeg.quality.mode"))
                    videoOptions.RateControl_MJPEG = (string)response.BodyLines["root.image.i2.mjpeg.quality.mode"];

                // The G3PP rate control has one source key, so it keeps its previous value when
                // the key is absent.
                if (response.BodyLines.ContainsKey("root.image.i3.mpeg.ratecontrol.mode"))
                    videoOptions.RateControl_G3PP = (string)response.BodyLines["root.image.i3.mpeg.ratecontrol.mode"];

                // The general RateControl mirrors the codec-specific value for the current
                // VideoFormat. For any other format it is left as it was.
                if (curVideoOptions.VideoFormat == StreamFormat.H264)
                    videoOptions.RateControl = videoOptions.RateControl_H264;
                else if (curVideoOptions.VideoFormat == StreamFormat.MPEG4)
                    videoOptions.RateControl = videoOptions.RateControl_MPEG4;
                else if (curVideoOptions.VideoFormat == StreamFormat.MJPEG)
                    videoOptions.RateControl = videoOptions.RateControl_MJPEG;
                else if (curVideoOptions.VideoFormat == StreamFormat.G3PP)
                    videoOptions.RateControl = videoOptions.RateControl_G3PP;

                // Five per-profile rate-control lists, including the general RateControl_Profiles,
                // are rebuilt in step from the same per-profile mode key. As with bitrates, the
                // loop stops at the first profile without the key.
                if (IsN37210Group)
                {
                    videoOptions.RateControl_Profiles.Clear();
                    videoOptions.RateControl_H264_Profiles.Clear();
                    videoOptions.RateControl_MPEG4_Profiles.Clear();
                    videoOptions.RateControl_G3PP_Profiles.Clear();
                    videoOptions.RateControl_MJPEG_Profiles.Clear();
                    foreach (string curProfile in AvaliableKeys)
                    {
                        string profileName = "root.streamprofile.i{0}.video.quality.mode".Set(curProfile);
                        if (!response.BodyLines.ContainsKey(profileName))
                            break;
                        string bitrate = (string)response.BodyLines[profileName];
                        videoOptions.RateControl_Profiles.Add(bitrate);
                        videoOptions.RateControl_H264_Profiles.Add(bitrate);
                        videoOptions.RateControl_MPEG4_Profiles.Add(bitrate);
                        videoOptions.RateControl_G3PP_Profiles.Add(bitrate);
                        videoOptions.RateControl_MJPEG_Profiles.Add(bitrate);
                    }
                }

                // compression
                if (response.BodyLines.ContainsKey("root.image.i0.appearance.compression"))
                    videoOptions.CompressionLevel = Convert.ToUInt16(response.BodyLines["root.image.i0.appearance.compression"]);

                // rtsp
                if (cameraSubtype == CameraSubtype.Megapixel)
                    videoOptions.RtspEnabled = true;
                else if (response.BodyLines.ContainsKey("root.general.network.rtsp.enabled"))
                {
                    // Only the integer 1 enables RTSP, and any other integer disables it. A value
                    // that isn't an integer string makes Convert.ToInt32 throw, which surfaces as
                    // a "VideoConfig" reception failure. For the Megapixel subtype this key isn't
                    // read at all, because RTSP is always marked enabled.
                    if (Convert.ToInt32(response.BodyLines["root.general.network.rtsp.enabled"]) == 1)
                        videoOptions.RtspEnabled = true;
                    else
                        videoOptions.RtspEnabled = false;
                }

                //minpqueue
                if (response.BodyLines.ContainsKey("root.image.i0.mpeg4.ratecontrol.mincompression"))
                    videoOptions.MinCompression = Convert.ToUInt32(response.BodyLines["root.image.i0.mpeg4.ratecontrol.mincompression"]);
                // maximum
                if (response.BodyLines.ContainsKey("root.image.i0.mpeg4.ratecontrol.maxcompression"))
                    videoOptions.MaxCompression = Convert.ToUInt32(response.BodyLines["root.image.i0.mpeg4.ratecontrol.maxcompression"]);
                // whitebalance
                if (response.BodyLines.ContainsKey("root.image.i0.appearance.whitebalance"))
                    videoOptions.WhiteBalance = (string)response.BodyLines["root.image.i0.appearance.whitebalance"];
                else if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.whitebalance"))
                    videoOptions.WhiteBalance = (string)response.BodyLines["root.imagesource.i0.sensor.whitebalance"];
                // nightMode
                if (response.BodyLines.ContainsKey("root.image.i0.appearance.nightmode"))
                    videoOptions.NightMode = (string)response.BodyLines["root.image.i0.appearance.nightmode"];
                else if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.nightmode"))
                    videoOptions.NightMode = (string)response.BodyLines["root.imagesource.i0.sensor.nightmode"];
                // lighting
                if (response.BodyLines.ContainsKey("root.image.i0.appearance.lighting"))
                    videoOptions.Lighting = Convert.ToByte(response.BodyLines["root.image.i0.appearance.lighting"]);
                else if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.lighting"))
                    videoOptions.Lighting_string = (string)response.BodyLines["root.imagesource.i0.sensor.lighting"];
                else if (IsN37210Group && response.BodyLines.ContainsKey("root.imagesource.i0.sensor.powerfrequency"))
                    videoOptions.Lighting_string = (string)response.BodyLines["root.imagesource.i0.sensor.powerfrequency"];
                // LedIrLightingType
                if (response.BodyLines.ContainsKey("root.imagesource.i0.ir.type") && NSeriesVideoOptions.LedIrLightingTypes.ContainsKey((string)response.BodyLines["root.imagesource.i0.ir.type"]))
                    videoOptions.LedIrLightingType = NSeriesVideoOptions.LedIrLightingTypes[(string)response.BodyLines["root.imagesource.i0.ir.type"]];
                else
                    videoOptions.LedIrLightingType = -1;
                // flip
                // mirror
                if (response.BodyLines.ContainsKey("root.image.i0.appearance.flip"))
                    videoOptions.Flip = (string)response.BodyLines["root.image.i0.appearance.flip"];
                else if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.flip"))
                    videoOptions.Flip = (string)response.BodyLines["root.imagesource.i0.sensor.flip"];
                // Flip and mirror, like white balance and night mode above, prefer the image
                // appearance key and fall back to the imagesource sensor key. When neither key
                // exists the old value stays.
                if (response.BodyLines.ContainsKey("root.image.i0.appearance.mirror"))
                    videoOptions.Mirror = (string)response.BodyLines["root.image.i0.appearance.mirror"];
                else if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.mirror"))
                    videoOptions.Mirror = (string)response.BodyLines["root.imagesource.i0.sensor.mirror"];

                // Resolution

                if (response.BodyLines.ContainsKey("root.properties.image.resolution"))
                    videoOptions.PossibleResolution = (string)response.BodyLines["root.properties.image.resolution"];

                // The per-codec lists of possible resolutions come from the i0 to i3 resolution
                // format keys. Each keeps its earlier value when its key is absent.
                if (response.BodyLines.ContainsKey("root.image.i0.resolutionformat"))
                    videoOptions.PossibleResolution_H264 = (string)response.BodyLines["root.image.i0.resolutionformat"];
                if (response.BodyLines.ContainsKey("root.image.i1.resolutionformat"))
                    videoOptions.PossibleResolution_MPEG4 = (string)response.BodyLines["root.image.i1.resolutionformat"];
                if (response.BodyLines.ContainsKey("root.image.i2.resolutionformat"))
                    videoOptions.PossibleResolution_MJPEG = (string)response.BodyLines["root.image.i2.resolutionformat"];
                if (response.BodyLines.ContainsKey("root.image.i3.resolutionformat"))
                    videoOptions.PossibleResolution_G3PP = (string)response.BodyLines["root.image.i3.resolutionformat"];
                // For the Standard subtype, the MPEG4 and MJPEG lists are replaced by the general
                // resolution list read from the properties key.
                if (cameraSubtype == CameraSubtype.Standard)
                    videoOptions.PossibleResolution_MPEG4 = videoOptions.PossibleResolution_MJPEG = videoOptions.PossibleResolution;

                // For the N35110 group, fixed lists are used only when the general list came back
                // empty. The general list is then set from the current format. The G3PP list isn't
                // set here, so a G3PP format takes whatever PossibleResolution_G3PP already held.
                if (IsN35110Group && videoOptions.PossibleResolution.Length == 0)
                {
                    videoOptions.PossibleResolution_H264 = "320x240,640x480,1280x720,1280x1024";
                    videoOptions.PossibleResolution_MPEG4 = "1280x1024";
                    videoOptions.PossibleResolution_MJPEG = "320x240,640x480,1280x720,1280x1024";
                    if (curVideoOptions.VideoFormat == StreamFormat.H264)
                        videoOptions.PossibleResolution = videoOptions.PossibleResolution_H264;
                    else if (curVideoOptions.VideoFormat == StreamFormat.MPEG4)
                        videoOptions.PossibleResolution = videoOptions.PossibleResolution_MPEG4;
                    else if (curVideoOptions.VideoFormat == StreamFormat.MJPEG)
                        videoOptions.PossibleResolution = videoOptions.PossibleResolution_MJPEG;
                    else if (curVideoOptions.VideoFormat == StreamFormat.G3PP)
                        videoOptions.PossibleResolution = videoOptions.PossibleResolution_G3PP;
                }

                // For the N37210 group, each profile gets a copy of the camera-wide resolution
                // format list, trimmed for the model, rather than a per-profile list. The
                // per-profile key only decides whether the loop goes on.
                if (IsN37210Group)
                {
                    videoOptions.PossibleResolution_Profiles.Clear();
                    videoOptions.PossibleResolution_H264_Profiles.Clear();
                    videoOptions.PossibleResolution_MJPEG_Profiles.Clear();
                    videoOptions.PossibleResolution_MPEG4_Profiles.Clear();
                    videoOptions.PossibleResolution_G3PP_Profiles.Clear();
                    foreach (string curProfile in AvaliableKeys)
                    {
                        string profileName = "root.streamprofile.i{0}.video.resolution".Set(curProfile);
                        // If the camera-wide list key is missing, the loop breaks on its first
                        // pass, so all five lists stay empty.
                        if (!response.BodyLines.ContainsKey("root.properties.image.resolutionformat.list") || !response.BodyLines.ContainsKey(profileName))
                            break;
                        string resolution = (string)response.BodyLines["root.properties.image.resolutionformat.list"];
                        // Replace removes only an exact substring. If the list doesn't contain
                        // ",640x480,320x240" in that order, with the leading comma, nothing is
                        // removed.
                        if (CamModel == N37210)
                            resolution = resolution.Replace(",640x480,320x240", "");
                        // For N630, the three trailing entries are reduced to ",320x240". For
                        // example, "1280x720,640x480,320x240,160x120" becomes "1280x720,320x240".
                        if (CamModel == N630)
                            resolution = resolution.Replace(",640x480,320x240,160x120", ",320x240");
                        // For N500 and N520, profiles other than the default one lose the two
                        // largest entries in all lists.
                        if (CamModel == N500 || CamModel == N520)
                            if (curProfile != ProfileInfo.DefaultProfileKey)
                                resolution = resolution.Replace("1920x1080,1280x720,", "");
                        // The profile lists are added in this order because the MPEG4 list is
                        // added last, after a second trim.
                        videoOptions.PossibleResolution_Profiles.Add(resolution);
                        videoOptions.PossibleResolution_H264_Profiles.Add(resolution);
                        videoOptions.PossibleResolution_MJPEG_Profiles.Add(resolution);
                        videoOptions.PossibleResolution_G3PP_Profiles.Add(resolution);
                        // For N500 and N520, the MPEG4 list always loses the two largest entries,
                        // even for the default profile. For example, "1920x1080,1280x720,640x480"
                        // is kept whole for the default profile's H264, MJPEG and G3PP lists, but
                        // becomes "640x480" for its MPEG4 list.
                        if (CamModel == N500 || CamModel == N520)
                            resolution = resolution.Replace("1920x1080,1280x720,", "");
                        videoOptions.PossibleResolution_MPEG4_Profiles.Add(resolution);
                    }
                }

                // The current resolution of each stream is read as text. MPEG4 and MJPEG fall back
                // to the i0 codec-specific keys when their own stream key is missing.
                if (response.BodyLines.ContainsKey("root.image.i0.resolution"))
                    videoOptions.ResolutionRepresentation_H264 = ((string)response.BodyLines["root.image.i0.resolution"]);
                if (response.BodyLines.ContainsKey("root.image.i1.resolution"))
                    videoOptions.ResolutionRepresentation_MPEG4 = ((string)response.BodyLines["root.image.i1.resolution"]);
                else if (response.BodyLines.ContainsKey("root.image.i0.mpeg4.resolution"))
                    videoOptions.ResolutionRepresentation_MPEG4 = ((string)response.BodyLines["root.image.i0.mpeg4.resolution"]);
                if (response.BodyLines.ContainsKey("root.image.i2.resolution"))
                    videoOptions.ResolutionRepresentation_MJPEG = ((string)response.BodyLines["root.image.i2.resolution"]);
                else if (response.BodyLines.ContainsKey("root.image.i0.mjpeg.resolution"))
                    videoOptions.ResolutionRepresentation_MJPEG = ((string)response.BodyLines["root.image.i0.mjpeg.resolution"]);
                if (response.BodyLines.ContainsKey("root.image.i3.resolution"))
                    videoOptions.ResolutionRepresentation_G3PP = ((string)response.BodyLines["root.image.i3.resolution"]);

                // The general ResolutionRepresentation follows the current VideoFormat, the same
                // way RateControl does.
                if (curVideoOptions.VideoFormat == StreamFormat.H264)
                    videoOptions.ResolutionRepresentation = videoOptions.ResolutionRepresentation_H264;
                else if (curVideoOptions.VideoFormat == StreamFormat.MPEG4)
                    videoOptions.ResolutionRepresentation = videoOptions.ResolutionRepresentation_MPEG4;
                else if (curVideoOptions.VideoFormat == StreamFormat.MJPEG)
                    videoOptions.ResolutionRepresentation = videoOptions.ResolutionRepresentation_MJPEG;
                else if (curVideoOptions.VideoFormat == StreamFormat.G3PP)
                    videoOptions.ResolutionRepresentation = videoOptions.ResolutionRepresentation_G3PP;
                // When the width or height reads as zero after the representation is set,
                // "Resolution" is appended to exceptionSource. Starting from "", it becomes
                // "Resolution", and a later frame-rate failure would make it
                // "Resolution,FrameRate". The method still fills every remaining field before it
                // throws at the end.
                if (videoOptions.ResolutionWidth == 0 || videoOptions.ResolutionHeight == 0)
                    exceptionSource = (exceptionSource.Length == 0 ? "" : exceptionSource + ",") + "Resolution";

                // For the N37210 group, the current per-profile resolutions are stored twice: as
                // VideoResolution objects in Resolution_Profiles and as raw strings in the four
                // codec lists, with the same index order.
                if (IsN37210Group)
                {
                    videoOptions.Resolution_Profiles.Clear();
                    videoOptions.ResolutionRepresentation_H264_Profiles.Clear();
                    videoOptions.ResolutionRepresentation_MPEG4_Profiles.Clear();
                    videoOptions.ResolutionRepresentation_G3PP_Profiles.Clear();
                    videoOptions.ResolutionRepresentation_MJPEG_Profiles.Clear();
                    foreach (string curProfile in AvaliableKeys)
                    {
                        string profileName = "root.streamprofile.i{0}.video.resolution".Set(curProfile);
                        if (!response.BodyLines.ContainsKey(profileName))
                            break;
                        string resolution = (string)response.BodyLines[profileName];
                        // The VideoResolution constructor is handed the raw response text, so any
                        // parsing failure it raises ends up in the outer catch.
                        videoOptions.Resolution_Profiles.Add(new VideoSource.VideoResolution(resolution));
                        videoOptions.ResolutionRepresentation_H264_Profiles.Add(resolution);
                        videoOptions.ResolutionRepresentation_MPEG4_Profiles.Add(resolution);
                        videoOptions.ResolutionRepresentation_G3PP_Profiles.Add(resolution);
                        videoOptions.ResolutionRepresentation_MJPEG_Profiles.Add(resolution);
                    }
                }

                // FPS

                //maxfps
                if (response.BodyLines.ContainsKey("root.image.i0.mpeg4.ratecontrol.maxfps"))
                    videoOptions.MaxFPS = Convert.ToUInt32(((string)response.BodyLines["root.image.i0.mpeg4.ratecontrol.maxfps"]));

                //fps format
                if (response.BodyLines.ContainsKey("root.image.i0.fpsformat"))
                {
                    // The i0 fps format fills only the H264 list. The other streams read their own
                    // indexed keys below.
                    string fpsFormat = ((string)response.BodyLines["root.image.i0.fpsformat"]);
                    videoOptions.PossibleFPS_H264 = fpsFormat;
                }
                if (response.BodyLines.ContainsKey("root.image.i1.fpsformat"))
                    videoOptions.PossibleFPS_MPEG4 = (string)response.BodyLines["root.image.i1.fpsformat"];
                if (response.BodyLines.ContainsKey("root.image.i2.fpsformat"))
                    videoOptions.PossibleFPS_MJPEG = (string)response.BodyLines["root.image.i2.fpsformat"];
                if (response.BodyLines.ContainsKey("root.image.i3.fpsformat"))
                    videoOptions.PossibleFPS_G3PP = (string)response.BodyLines["root.image.i3.fpsformat"];
                // For the Standard subtype, fixed lists replace the MPEG4 and MJPEG frame-rate
                // options. The models N1000, N6602 and N6603 get an MJPEG list that stops at 15.
                if (cameraSubtype == CameraSubtype.Standard)
                {
                    videoOptions.PossibleFPS_MPEG4 = "1,2,3,4,5,7,10,15,20,25,30";
                    switch (CamModel)
                    {
                        case N1000:
                        case N6602:
                        case N6603:
                            videoOptions.PossibleFPS_MJPEG = "1,2,3,4,5,7,10,15";
                            break;
                        default:
                            videoOptions.PossibleFPS_MJPEG = "1,2,3,4,5,7,10,15,20,25,30";
                            break;
                    }
                }

                // These group overrides run after the Standard lists, so for a camera matched by a
                // group the group lists win. N35110 sets all four codecs to fixed, separate lists.
                if (IsN35110Group)
                {
                    videoOptions.PossibleFPS_H264 = "2,3,4,5,7,10,15";
                    videoOptions.PossibleFPS_MPEG4 = "15";
                    videoOptions.PossibleFPS_MJPEG = "1,2,3,4,5,7,10,15";
                    videoOptions.PossibleFPS_G3PP = "5,10";
                }

                // For the N37210 group, one fixed list is used for all four codecs, replacing
                // anything read from the response above.
                if (IsN37210Group)
                {
                    string fps = "1,2,3,4,5,7,10,15,20,25,30";
                    videoOptions.PossibleFPS_H264 = fps;
                    videoOptions.PossibleFPS_G3PP = fps;
                    videoOptions.PossibleFPS_MJPEG = fps;
                    videoOptions.PossibleFPS_MPEG4 = fps;
                }

                // frameRateReceived starts true and drops to false when an expected fps key is
                // missing. A missing H264 or G3PP rate counts only for the Megapixel subtype,
                // while a missing MPEG4 or MJPEG rate always counts. For example, a Standard
                // camera lacking only i0.fps stays true.
                bool frameRateReceived = true;
                //rate
                if (response.BodyLines.ContainsKey("root.image.i0.fps"))
                    videoOptions.FrameRate_H264 = Convert.ToInt32(response.BodyLines["root.image.i0.fps"]);
                else if (cameraSubtype == CameraSubtype.Megapixel)
                    frameRateReceived = false;

                // MPEG4 and MJPEG each try their stream key and then the i0 codec key. Only when
                // both are absent is the frame rate marked as not received.
                if (response.BodyLines.ContainsKey("root.image.i1.fps"))
                    videoOptions.FrameRate_MPEG4 = Convert.ToInt32(response.BodyLines["root.image.i1.fps"]);
                else if (response.BodyLines.ContainsKey("root.image.i0.mpeg4.fps"))
                    videoOptions.FrameRate_MPEG4 = Convert.ToInt32(response.BodyLines["root.image.i0.mpeg4.fps"]);
                else
                    frameRateReceived = false;

                if (response.BodyLines.ContainsKey("root.image.i2.fps"))
                    videoOptions.FrameRate_MJPEG = Convert.ToInt32(response.BodyLines["root.image.i2.fps"]);
                else if (response.BodyLines.ContainsKey("root.image.i0.mjpeg.fps"))
                    videoOptions.FrameRate_MJPEG = Convert.ToInt32(response.BodyLines["root.image.i0.mjpeg.fps"]);
                else
                    frameRateReceived = false;

                if (response.BodyLines.ContainsKey("root.image.i3.fps"))
                    videoOptions.FrameRate_G3PP = Convert.ToInt32(response.BodyLines["root.image.i3.fps"]);
                else if (cameraSubtype == CameraSubtype.Megapixel)
                    frameRateReceived = false;
                // The switch has no default, so for any other format FrameRate keeps its previous
                // value.
                switch (curVideoOptions.VideoFormat)
                {
                    case StreamFormat.H264:
                        videoOptions.FrameRate = videoOptions.FrameRate_H264;
                        break;
                    case StreamFormat.MPEG4:
                        videoOptions.FrameRate = videoOptions.FrameRate_MPEG4;
                        break;
                    case StreamFormat.MJPEG:
                        videoOptions.FrameRate = videoOptions.FrameRate_MJPEG;
                        break;
                    case StreamFormat.G3PP:
                        videoOptions.FrameRate = videoOptions.FrameRate_G3PP;
                        break;
                }

                // For the N37210 group, finding the fps key for at least one profile resets
                // frameRateReceived to true. This clears failures recorded above for the
                // single-stream keys. When no profile key exists, the earlier result stands.
                if (IsN37210Group)
                {
                    videoOptions.FrameRate_H264_Profiles.Clear();
                    videoOptions.FrameRate_MJPEG_Profiles.Clear();
                    videoOptions.FrameRate_MPEG4_Profiles.Clear();
                    videoOptions.FrameRate_G3PP_Profiles.Clear();
                    foreach (string curProfile in AvaliableKeys)
                    {
                        string profileName = "root.streamprofile.i{0}.video.fps".Set(curProfile);
                        if (!response.BodyLines.ContainsKey(profileName))
                            break;
                        // A per-profile fps that isn't numeric makes Convert.ToInt32 throw, and
                        // the whole call fails as a "VideoConfig" reception error.
                        int fps = Convert.ToInt32(response.BodyLines[profileName]);
                        videoOptions.FrameRate_H264_Profiles.Add(fps);
                        videoOptions.FrameRate_MJPEG_Profiles.Add(fps);
                        videoOptions.FrameRate_MPEG4_Profiles.Add(fps);
                        videoOptions.FrameRate_G3PP_Profiles.Add(fps);
                        frameRateReceived = true;
                    }
                }
                
                // The missing frame rate is reported only when the security level is Operator. At
                // other levels, a missing rate is ignored and the method can finish without an
                // exception.
                if (!frameRateReceived && securityLevel == UserSecurityLevelType.Operator)
                    exceptionSource = (exceptionSource.Length == 0 ? "" : exceptionSource + ",") + "FrameRate";
                // StreamInfo.Fps is copied from curVideoOptions.FrameRate, the field, not from the
                // videoOptions.FrameRate set just above. The two match only when both refer to the
                // same options object.
                curVideoOptions.StreamInfo.Fps = curVideoOptions.FrameRate;

                //qual
                if (response.BodyLines.ContainsKey("root.image.i0.h264.quality.qformat"))
                    videoOptions.PossibleQuant_H264 = (string)response.BodyLines["root.image.i0.h264.quality.qformat"];
                // The possible quality lists and current quant values are read per stream index,
                // each keeping its old value when its key is absent.
                if (response.BodyLines.ContainsKey("root.image.i1.mpeg4.quality.qformat"))
                    videoOptions.PossibleQuant_MPEG4 = (string)response.BodyLines["root.image.i1.mpeg4.quality.qformat"];
                if (response.BodyLines.ContainsKey("root.image.i2.mjpeg.quality.qformat"))
                    videoOptions.PossibleQuant_MJPEG = (string)response.BodyLines["root.image.i2.mjpeg.quality.qformat"];
                if (response.BodyLines.ContainsKey("root.image.i3.mjpeg.quality.qformat"))
                    videoOptions.PossibleQuant_G3PP = (string)response.BodyLines["root.image.i3.mjpeg.quality.qformat"];
                if (response.BodyLines.ContainsKey("root.image.i0.h264.quality.quant"))
                    videoOptions.Quant_H264 = Convert.ToInt32(response.BodyLines["root.image.i0.h264.quality.quant"]);
                if (response.BodyLines.ContainsKey("root.image.i1.mpeg4.quality.quant"))
                    videoOptions.Quant_MPEG4 = Convert.ToInt32(response.BodyLines["root.image.i1.mpeg4.quality.quant"]);
                if (response.BodyLines.ContainsKey("root.image.i2.mjpeg.quality.quant"))
                    videoOptions.Quant_MJPEG = Convert.ToInt32(response.BodyLines["root.image.i2.mjpeg.quality.quant"]);
                if (response.BodyLines.ContainsKey("root.image.i3.mjpeg.quality.quant"))
                    videoOptions.Quant_G3PP = Convert.ToInt32(response.BodyLines["root.image.i3.mjpeg.quality.quant"]);
                // For the N37210 group, per-profile quant values fill the H264, MJPEG and MPEG4
                // lists. No G3PP list is built. The fixed possible-quant lists set afterwards
                // replace any lists read from the response above.
                if (IsN37210Group)
                {
                    videoOptions.Quant_H264_Profiles.Clear();
                    videoOptions.Quant_MJPEG_Profiles.Clear();
                    videoOptions.Quant_MPEG4_Profiles.Clear();
                    foreach (string curProfile in AvaliableKeys)
                    {
                        string profileName = "root.streamprofile.i{0}.video.quality.quant".Set(curProfile);
                        if (!response.BodyLines.ContainsKey(profileName))
                            break;
                        int qual = Convert.ToInt32(response.BodyLines[profileName]);
                        videoOptions.Quant_H264_Profiles.Add(qual);
                        videoOptions.Quant_MJPEG_Profiles.Add(qual);
                        videoOptions.Quant_MPEG4_Profiles.Add(qual);
                    }
                    videoOptions.PossibleQuant_H264 = "41,46,50,55,68";
                    videoOptions.PossibleQuant_MJPEG = "25,35,50,70,90";
                    videoOptions.PossibleQuant_MPEG4 = "30,37,47,63,83";
                }

                //keyint
                if (CameraSubtype == CameraSubtype.Standard && response.BodyLines.ContainsKey("root.image.i0.mpeg4.pcount"))
                    videoOptions.KeyInterval = Convert.ToUInt32((string)response.BodyLines["root.image.i0.mpeg4.pcount"]);
                // Key intervals per stream come from the ipinterval value keys. The general
                // KeyInterval is read only for the Standard subtype, from the mpeg4 pcount key.
                // Convert.ToUInt32 throws on negative or non-numeric text.
                if (response.BodyLines.ContainsKey("root.image.i3.mpeg4.ipinterval.value"))
                    videoOptions.KeyInterval_G3PP = Convert.ToUInt32((string)response.BodyLines["root.image.i3.mpeg4.ipinterval.value"]);
                if (response.BodyLines.ContainsKey("root.image.i1.mpeg4.ipinterval.value"))
                    videoOptions.KeyInterval_MPEG4 = Convert.ToUInt32((string)response.BodyLines["root.image.i1.mpeg4.ipinterval.value"]);
                if (response.BodyLines.ContainsKey("root.image.i0.h264.ipinterval.value"))
                    videoOptions.KeyInterval_H264 = Convert.ToUInt32((string)response.BodyLines["root.image.i0.h264.ipinterval.value"]);

                //possible keyint
                if (response.BodyLines.ContainsKey("root.image.i3.mpeg4.ipinterval.mode"))
                    videoOptions.PossibleKeyInterval_G3PP = (string)response.BodyLines["root.image.i3.mpeg4.ipinterval.mode"];
                // The ipinterval mode strings are stored as the possible key-interval settings per
                // stream, unparsed.
                if (response.BodyLines.ContainsKey("root.image.i1.mpeg4.ipinterval.mode"))
                    videoOptions.PossibleKeyInterval_MPEG4 = (string)response.BodyLines["root.image.i1.mpeg4.ipinterval.mode"];
                if (response.BodyLines.ContainsKey("root.image.i0.h264.ipinterval.mode"))
                    videoOptions.PossibleKeyInterval_H264 = (string)response.BodyLines["root.image.i0.h264.ipinterval.mode"];

                //rtsp auth
                if (response.BodyLines.ContainsKey("root.general.network.rtsp.r0.protviewer"))
                    videoOptions.ViewAuth_H264 = (((string)response.BodyLines["root.general.network.rtsp.r0.protviewer"]) == "password") ? true : false;
                // Each RTSP viewer flag is true only for the exact lowercase value "password". Any
                // other value sets it false, and a missing key leaves it unchanged.
                if (response.BodyLines.ContainsKey("root.general.network.rtsp.r1.protviewer"))
                    videoOptions.ViewAuth_MPEG4 = (((string)response.BodyLines["root.general.network.rtsp.r1.protviewer"]) == "password") ? true : false;
                if (response.BodyLines.ContainsKey("root.general.network.rtsp.r2.protviewer"))
                    videoOptions.ViewAuth_MJPEG = (((string)response.BodyLines["root.general.network.rtsp.r2.protviewer"]) == "password") ? true : false;
                if (response.BodyLines.ContainsKey("root.general.network.rtsp.r3.protviewer"))
                    videoOptions.ViewAuth_G3PP = (((string)response.BodyLines["root.general.network.rtsp.r3.protviewer"]) == "password") ? true : false;
                // backlight compensation
                if (response.BodyLines.ContainsKey("root.imagesource.i0.sensor.backlightcompensate"))
                    videoOptions.BLC = ((string)response.BodyLines["root.imagesource.i0.sensor.backlightcompensate"]) == "on" ? true : false;

                //boa auth for View
                if (response.BodyLines.ContainsKey("root.general.system.boaprotviewer"))
                    videoOptions.ViewAuth = (((string)response.BodyLines["root.general.system.boaprotviewer"]) == "password") ? true : false;

                // Text Overlay Title
                if (curTextOverlay == null)
                    curTextOverlay = new VideoSource.TextOverlay();
                // The text overlay is created on first use and then keeps that instance. Its title
                // is always set to DeviceName, whatever the camera reported.
                curTextOverlay.Title = DeviceName;
                #endregion // Video configuration
            }
            catch(ThreadAbortException ex)
            {
                // A thread abort is caught apart from other failures so that it propagates as
                // itself instead of being wrapped in a CameraParamsReceptionException like the
                // catch below.
                throw ex;
            }
            catch(Exception ex)
            {
                // Any other failure in the video block is wrapped with the connection string and
                // the "VideoConfig" label. In that case ProfileIndex below is never assigned, and
                // videoOptions keeps whatever fields were filled before the failure.
                throw new CameraParamsReceptionException(_conString, "VideoConfig", ex);
            }
            // ProfileIndex is set only when the main block finished without throwing. It holds the
            // parsed current profile key, or 0 when that key isn't numeric or the profile block
            // failed.
            videoOptions.ProfileIndex = profileIndex;
            // Missing resolution or frame rate throws here, after all the fields and ProfileIndex
            // were written. Callers that catch this exception therefore still see a fully updated
            // videoOptions.
            if (exceptionSource.Length > 0)
                throw new CameraParamsReceptionException(_conString, exceptionSource);
        }
    }
}
