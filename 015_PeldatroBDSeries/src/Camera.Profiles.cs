/*
 * Maps the camera's streams to editable profiles, and writes edited profiles back through its
 * param.cgi interface. RefreshAvailableProfiles lists the image, frame rate, frame skip and rate
 * control groups. It builds one BDProfileInfo for each stream whose resolution slot is not empty,
 * and stores the list together with a cloned baseline under jointUseElementLock. SaveProfileConfig
 * compares the edited list with that baseline through ProfilesText and sends an update only when
 * they differ. It then renews the baseline, tells the joint-use element and asks for a reconnect.
 * Both paths use the profileStreams table, so its names and suffixes must match the camera's
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Peldatro.Camera;
using Peldatro.CameraStream;
using Peldatro.WebSourceView;
using VideoSource;

namespace Peldatro.BDSeries
{
    public partial class Camera : BaseCamera, IJointUseElementProvider, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// The camera's streams in profile order: the format slot of Image.I0.Appearance.Resolution
        /// each takes, the name of its profile and its format name, which is also its RTSP path.
        /// </summary>
        private static readonly Tuple<StreamFormat, string, string>[] profileStreams =
        {
            Tuple.Create(StreamFormat.H264, "H264-1", "h264"),
            Tuple.Create(StreamFormat.h264_2, "H264-2", "h264_2"),
            Tuple.Create(StreamFormat.MPEG4, "MPEG4", "mpeg4"),
            Tuple.Create(StreamFormat.MJPEG, "MJPEG", "mjpeg")
        };

        /// <summary>
        /// The profiles to show and edit; a new list is written to the camera by the next
        /// SetVideoConfig (SaveProfileConfig compares it with availableProfilesOld, the profiles the
        /// camera has).
        /// </summary>
        public override List<ProfileInfo> AvailableProfiles
        {
            // A null list reads as a new empty list each time, so items added to that list are not
            // kept.
            get { return availableProfiles ?? new List<ProfileInfo>(); }
            set
            {
                // The field and the joint parameters change together under the lock, so other
                // holders of the element never see a list that differs from this one.
                lock (jointUseElementLock)
                {
                    availableProfiles = value;
                    if (jointParameters != null)
                    {
                        jointParameters.AvailableProfiles = availableProfiles;
                        jointUseElement.SendMessage(this, BDJointParametersMessage.AvailableProfiles);
                    }
                }
            }
        }

        public override ProfileInfo CurrentProfile
        {
            get { return currentProfile; }
            // A null value or a profile that is not a BDProfileInfo is ignored, and the current
            // profile stays as it was.
            set { SetCurrentProfile(value as BDProfileInfo); }
        }

        private void SetCurrentProfile(BDProfileInfo profile)
        {
            if (profile != null)
                currentProfile = profile;
        }

        /// <summary>
        /// Reads the camera's streams (Image.I0.Appearance, Framerate, Frameskip, Properties.Image)
        /// into one profile a stream and the stream combinations it allows, and takes the profile
        /// of conString.ProfileKey as the current one.
        /// </summary>
        public override void RefreshAvailableProfiles()
        {
            // The port is appended only when it is above zero; otherwise the default HTTP port is
            // used.
            HttpWebRequest request = HttpSource.GetWebRequest("http://" + _conString.ip + (_conString.port > 0 ? ":" + _conString.port : "")
                + "/cgi-bin/admin/param.cgi?action=list&group=Image.I0.Appearance&group=Image.I0.RateControl&group=Framerate&group=Frameskip&group=Properties.Image&group=ImageSource.I0.Video", _conString, true, true);
            try
            {
                var lines = new CameraResponse(request).BodyLines;
                Func<string, string> value = key => lines.ContainsKey(key) ? (string)lines[key] : "";
                var resolutions = new CameraSettingParam(value("root.image.i0.appearance.resolution"), value("root.properties.image.format"));
                TVSystem tvSystem = ParseTVSystem(value(detectedTypeKey));

                // The options object is made anew on each refresh, and its type depends on whether
                // CamModel is in IsBadMultiStreamDescriptions.
                configurationOptions = CamModel.ContainsIn(IsBadMultiStreamDescriptions)
                    ? new DeviceConfigurationOptionsForOldCam(_conString) : new DeviceConfigurationOptions(_conString);

                var profiles = new List<ProfileInfo>();
                // Streams with an empty resolution slot get no profile, so the keys "0", "1", ...
                // count only the streams that are kept.
                foreach (var stream in profileStreams.Where(s => resolutions[s.Item1].Length > 0))
                {
                    string format = stream.Item3;
                    string resolution = resolutions[stream.Item1];
                    var profile = new BDProfileInfo(profiles.Count.ToString())
                    {
                        Name = stream.Item2,
                        Uri = format,
                        VideoFormat = stream.Item1 == StreamFormat.MJPEG ? StreamFormat.MJPEG : stream.Item1 == StreamFormat.MPEG4 ? StreamFormat.MPEG4 : StreamFormat.H264,
                        TVFormat = tvSystem,
                        MinBitrate = 64,
                        MaxBitrate = 8192
                    };
                    profile.IsEnable = resolution != CameraSettingParam.DisableValue;
                    // PAL and an undetected system both get 25.
                    profile.MaxFramerate = tvSystem == TVSystem.NTSC ? 30 : 25;
                    profile.Resolution = profile.IsEnable ? VideoResolution.GetResolutionByName(new ResolutionDescription(resolution).ResolutionName, tvSystem).Representation : VideoResolution.UndefinedRepresentation;
                    // The leading "0" makes a missing value parse as zero: "" gives "0", and "7.5"
                    // gives "07.5", which is 7.5.
                    profile.Framerate = Convert.ToDouble("0" + value("root.framerate." + format), System.Globalization.CultureInfo.InvariantCulture);
                    profile.FrameSkip = Convert.ToInt32("0" + value("root.frameskip." + format));
                    profile.Bitrate = Convert.ToInt32("0" + value("root.image.i0.appearance." + format + "bitrate"));
                    RateControl rateControl;
                    if (Enum.TryParse(value("root.image.i0.ratecontrol." + format + "mode"), true, out rateControl))
                        profile.RateControl = rateControl;
                    profile.MjpegQFactor = Convert.ToByte("0" + value("root.image.i0.appearance.mjpegqfactor"));
                    profiles.Add(profile);
                }

                lock (jointUseElementLock)
                {
                    availableProfiles = profiles;
                    // These clones are the baseline that SaveProfileConfig compares with, so edits
                    // to the shown list leave them unchanged.
                    availableProfilesOld = profiles.Select(p => (ProfileInfo)p.Clone()).ToList();
                }
                // If no profile has the key, the cast gives null and the previous current profile
                // is kept.
                SetCurrentProfile((BDProfileInfo)GetProfilesByKey(_conString.ProfileKey));
            }
            finally
            {
                // The request is aborted even when parsing throws, so its connection is not left
                // open.
                request.Abort();
            }
        }

        /// <summary>
        /// Sends the profiles' streams to the camera (resolution list, frame rates, bitrates, rate
        /// control, MJPEG quality) when they differ from those last read or sent; the stream is
        /// then reconnected.
        /// </summary>
        private void SaveProfileConfig()
        {
            // The field is read once, so a concurrent AvailableProfiles set cannot swap the list
            // during the loop.
            List<ProfileInfo> profiles = availableProfiles;
            // Nothing is sent when no resolution parameter is known yet, or when the compared
            // fields have not changed since the last read or save.
            if (profiles == null || curVideoOptions.ResolutionParam == null || ProfilesText(profiles) == ProfilesText(availableProfilesOld))
                return;

            // A clone is edited so that curVideoOptions keeps its own resolution list.
            var resolutions = (CameraSettingParam)curVideoOptions.ResolutionParam.Clone();
            string query = "";
            foreach (BDProfileInfo profile in profiles.OfType<BDProfileInfo>())
            {
                // First throws when a profile's name is not in profileStreams.
                var stream = profileStreams.First(s => s.Item2 == profile.Name);
                // The suffix is capitalised to match the parameter names: "h264_2" becomes
                // "H264_2" and "mjpeg" becomes "Mjpeg".
                string format = char.ToUpper(stream.Item3[0]) + stream.Item3.Substring(1);
                resolutions[stream.Item1] = profile.IsEnable ? VideoResolution.GetNameByResolution(new VideoResolution(profile.Resolution)) : CameraSettingParam.DisableValue;
                // A disabled stream still writes DisableValue into the resolution list, but none
                // of its other parameters are sent.
                if (!profile.IsEnable)
                    continue;
                query += "&Framerate." + format + "=" + profile.Framerate.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (stream.Item1 == StreamFormat.MJPEG)
                    query += "&Image.I0.Appearance.MjpegQfactor=" + profile.MjpegQFactor;
                else
                    query += "&Image.I0.Appearance." + format + "Bitrate=" + profile.Bitrate + "&Image.I0.RateControl." + format + "Mode=" + profile.RateControl.ToString().ToLower();
            }
            HttpWebRequest request = HttpSource.GetWebRequest("http://" + _conString.ip + (_conString.port > 0 ? ":" + _conString.port : "")
                + "/cgi-bin/admin/param.cgi?action=update&Image.I0.Appearance.Resolution=" + resolutions + query, _conString, true, true);
            try
            {
                // If the camera's reply throws, the baseline below is not renewed, so the next
                // save sends the same changes again.
                new CameraResponse(request);
            }
            finally
            {
                request.Abort();
            }
            lock (jointUseElementLock)
            {
                availableProfilesOld = profiles.Select(p => (ProfileInfo)p.Clone()).ToList();
                if (jointParameters != null)
                {
                    jointParameters.AvailableProfilesOld = availableProfilesOld;
                    jointUseElement.SendMessage(this, BDJointParametersMessage.AvailableProfilesOld);
                }
            }
            // The stream is reconnected so that it picks up the new settings.
            NeedReconnect = true;
        }

        private static string ProfilesText(List<ProfileInfo> profiles)
        {
            // Only these six fields are compared, in list order; a change to Name, Uri or
            // VideoFormat alone is never saved. A null list and an empty list both give "".
            return profiles == null ? "" : string.Join(";", profiles.OfType<BDProfileInfo>().Select(p =>
                string.Join(",", p.IsEnable, p.Resolution, p.Framerate, p.Bitrate, p.RateControl, p.MjpegQFactor)));
        }

        /// <summary>
        /// The video system of ImageSource.I0.Video.DetectedType ("pal", "ntsc_60", ...).
        /// </summary>
        private static TVSystem ParseTVSystem(string detectedType)
        {
            // Matching ignores case and looks only at the prefix, so "ntsc_60" gives NTSC, and
            // null or anything else gives None.
            string type = (detectedType ?? "").ToLower();
            if (type.StartsWith("ntsc"))
                return TVSystem.NTSC;
            if (type.StartsWith("pal"))
                return TVSystem.PAL;
            return TVSystem.None;
        }

        /// <summary>
        /// A frame the fisheye correction has dewarped goes to the subscribers as a camera frame.
        /// </summary>
        private void FrameDecoded(BaseFrame frame)
        {
            OnFrameRecived(this, frame);
        }

        /// <summary>
        /// The sound sent to the camera is offered to the subscribers of CapitureAudioFrameRecived.
        /// </summary>
        private void talkHandler_capturedFramePrepared(object sender, object frameData)
        {
            OnCapitureAudioFrameRecived(this, frameData);
        }

        public override IAMRecorder GetRecorder()
        {
            return new Recorder(this, true, isAudioEnabled);
        }
    }
}
