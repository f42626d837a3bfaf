/*
 * Reads and writes a camera's video encoding, image and network settings as HTTP CGI queries
 * against its HttpHost. Each setter builds one query string and appends only the parameters whose
 * flags from VideoCodingStandart or ImageOptionsStandart say this model supports. It sends the
 * query through HttpSource.GetWebRequest and treats a non-OK status, or "Request failed" in the
 * body, as failure. Getters read named key/value lines from CameraResponse into option objects,
 * and a field whose key is absent keeps its old value. A "Device is rebooting" reply can lead to
 * DisconnectAndStartWaitingForAvialability, which is steered by the shared status and _needReboot
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Net;
using System.Threading;
using b900Cam.Support;
using Peldatro.Camera;
using Peldatro.CommonFunctions;
using Peldatro.MotionDetection;
using Peldatro.WebSourceView;
using log4net;
using VideoSource;
using Helper = Peldatro.CommonFunctions.Helper;

namespace b900Cam.ZenroRel
{
    public partial class CameraZenroRelSlim : BSeriesBaseCamera, Peldatro.ICheckDisposable, IDisposable
    {
        /// <summary>
        /// Pushes one profile's encoding options to the camera in a single videocoding_cgi set
        /// request. On success it stores a copy in the current profile, raises a settings-changed
        /// notice and may wait for a reboot. It returns HHERR_CANCELED on thread abort and wraps
        /// any other failure in CameraParamsSetException.
        /// </summary>
        public override HHERR_CODE SetVideoConfig(IAMVideoOptions value)
        {
            if (value == null)
                throw new ArgumentNullException();

            // This check, the null check and the cast below run before the try block, so their
            // exceptions reach the caller unwrapped.
            CheckSecurityLevel(sl => sl == UserSecurityLevelType.All);

            // Throws InvalidCastException if the caller passes an IAMVideoOptions that is not a
            // BSeriesVideoOptions.
            var opt = (BSeriesVideoOptions)value;

            HttpWebRequest request = null;
            CameraResponse response = null;

            var result = HHERR_CODE.HHERR_NOERROR;

            try
            {
                // The camera's parameter suffix is ProfileKey plus one, so ProfileKey "0" produces
                // names such as EncType1 and Resolution1. A non-numeric key throws here and is
                // wrapped by the catch below.
                var profileIndex = (Convert.ToInt32(_conString.ProfileKey) + 1).ToString();

                var httpMessage = String.Format("http://{0}/cgi-bin/{1}?action={2}&channel={3}",
                    _conString.HttpHost, "videocoding_cgi", "set", _conString.channel);

                var tvSystem = GetTVSystem();
                // The support flags depend on the model, the TV system and the profile key, so the
                // same options can yield different query strings on different profiles.
                var imageOptionsSupported = VideoCodingStandart.Distribute(_camModel, tvSystem,
                    Convert.ToUInt32(_conString.ProfileKey));

                // Only MJPEG and H264 add an EncType parameter. Any other format sends nothing for
                // it and leaves the camera's setting as it was.
                if (imageOptionsSupported.VideoFormatSupported)
                    switch (opt.VideoFormat)
                    {
                        case StreamFormat.MJPEG:
                            httpMessage += String.Format("&EncType{0}={1}", profileIndex, "MJPEG");
                            break;
                        case StreamFormat.H264:
                            httpMessage += String.Format("&EncType{0}={1}", profileIndex, "H.264");
                            break;
                    }

                // The camera expects '*' between the dimensions, so "1280x720" is sent as
                // Resolution1=1280*720.
                if (imageOptionsSupported.ResolutionSupported)
                    httpMessage += String.Format("&Resolution{0}={1}", profileIndex,
                        opt.ResolutionRepresentation.Replace('x', '*'));

                // As with the format, only CBR and VBR produce a BitflowType parameter, and other
                // values are omitted.
                if (imageOptionsSupported.RateControlSupported)
                    switch (opt.RateControl)
                    {
                        case RateControl.CBR:
                            httpMessage += String.Format("&BitflowType{0}={1}", profileIndex, "CBR");
                            break;
                        case RateControl.VBR:
                            httpMessage += String.Format("&BitflowType{0}={1}", profileIndex, "VBR");
                            break;
                    }

                if (imageOptionsSupported.KeyIntervalSupported)
                    httpMessage += String.Format("&KeyInterval{0}={1}", profileIndex, opt.KeyInterval);

                if (imageOptionsSupported.BitrateSupported)
                    httpMessage += String.Format("&NormalBitrate{0}={1}", profileIndex, opt.Bitrate);

                if (imageOptionsSupported.FramerateSupported)
                    httpMessage += String.Format("&FrameRate{0}={1}", profileIndex, opt.FrameRate);

                // The camera's quality scale is one higher than Quality, so Quality 3 is sent as
                // ImageQuality1=4 for ProfileKey "0".
                if (imageOptionsSupported.QualitySupported)
                    httpMessage += String.Format("&ImageQuality{0}={1}", profileIndex, opt.Quality + 1);

                request = HttpSource.GetWebRequest(httpMessage, _conString, (IRequestTimeout)NetworkTimeouts, true, true);
                response = new CameraResponse(request, null, 0, true);

                // A 200 reply can still report failure in its body, so the text is also searched
                // for "Request failed". Either case throws, which aborts the request and wraps the
                // error below.
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    throw new RequestFailedException(httpMessage);

                // The local profile is updated only after the camera has accepted the change, so a
                // failed request leaves the stored options untouched.
                if (currentProfile != null)
                {
                    var bsProfile = (BSeriesProfile)currentProfile;

                    bsProfile.ProfileOptions = (BSeriesVideoOptions)opt.Clone();
                }

                SendCameraSettingsChanged(opt);


                // The reply text is checked for a restart notice even though the settings were
                // already accepted and the change was already announced.
                var otherCharacteristicsCameraIsRebooted = response.BodyLinesStr.IndexOf("Device is rebooting") >= 0;

                // The reconnect cycle runs only when the instance is set to wait for reboots, the
                // reply mentions the reboot, and the camera is currently Connected or
                // OnlyVisibility.
                if (IsWaitCompleteRebootDevice)
                    if (otherCharacteristicsCameraIsRebooted)
                        if (status.ContainsIn(ConStatus.Connected, ConStatus.OnlyVisibility))
                        {
                            // _needReboot is true only for the duration of the disconnect call, so
                            // code that runs inside it can tell that a reboot is under way.
                            _needReboot = true;
                            DisconnectAndStartWaitingForAvialability(RebootInterval, ConnectInterval);
                            _needReboot = false;
                        }
            }
            catch (ThreadAbortException exc)
            {
                result = HHERR_CODE.HHERR_CANCELED;
            }
            catch (Exception exc)
            {
                // Any request that was already created is aborted together with whatever response
                // object exists, which may still be null, before the error is wrapped.
                if (request != null)
                    request.Abort(response);
                throw new CameraParamsSetException(_conString, "SetVideoConfig", exc);
            }

            return result;
        }

        /// <summary>
        /// Sends the encoding options of several profiles in one videocoding_cgi set request, with
        /// each profile's parameters carrying its own suffix. For keys "0" and "1" the query holds,
        /// for example, &amp;EncType1=H.264&amp;...&amp;EncType2=MJPEG. An empty list still sends a
        /// request with only action and channel.
        /// </summary>
        protected HHERR_CODE SetVideoConfigAll(List<ProfileInfo> value)
        {
            if (value == null)
                throw new ArgumentNullException("opt");

            CheckSecurityLevel(sl => sl == UserSecurityLevelType.All);

            HttpWebRequest request = null;
            CameraResponse response = null;

            var result = HHERR_CODE.HHERR_NOERROR;

            try
            {
                var httpMessage = String.Format("http://{0}/cgi-bin/{1}?action={2}&channel={3}",
                    _conString.HttpHost, "videocoding_cgi", "set", _conString.channel);

                // The TV system is read once and shared by every profile in the loop.
                var tvSystem = GetTVSystem();

                // The foreach casts each element to BSeriesProfile, so any other ProfileInfo type
                // throws InvalidCastException and ends up wrapped in CameraParamsSetException.
                foreach (BSeriesProfile profile in value)
                {
                    var profileIndex = (Convert.ToInt32(profile.ProfileKey) + 1).ToString();
                    var opt = profile.ProfileOptions;
                    // Support flags are looked up per profile key, so one profile may send a
                    // parameter that another profile in the same request leaves out.
                    var imageOptionsSupported = VideoCodingStandart.Distribute(_camModel, tvSystem,
                        Convert.ToUInt32(profile.ProfileKey));

                    if (imageOptionsSupported.VideoFormatSupported)
                        switch (opt.VideoFormat)
                        {
                            case StreamFormat.MJPEG:
                                httpMessage += String.Format("&EncType{0}={1}", profileIndex, "MJPEG");
                                break;

                            case StreamFormat.H264:
                                httpMessage += String.Format("&EncType{0}={1}", profileIndex, "H.264");
                                break;
                        }

                    if (imageOptionsSupported.ResolutionSupported)
                        httpMessage += String.Format("&Resolution{0}={1}", profileIndex,
                            opt.ResolutionRepresentation.Replace('x', '*'));

                    if (imageOptionsSupported.RateControlSupported)
                        switch (opt.RateControl)
                        {
                            case RateControl.CBR:
                                httpMessage += String.Format("&BitflowType{0}={1}", profileIndex, "CBR");
                                break;
                            case RateControl.VBR:
                                httpMessage += String.Format("&BitflowType{0}={1}", profileIndex, "VBR");
                                break;
                        }

                    if (imageOptionsSupported.KeyIntervalSupported)
                        httpMessage += String.Format("&KeyInterval{0}={1}", profileIndex, opt.KeyInterval);

                    if (imageOptionsSupported.BitrateSupported)
                        httpMessage += String.Format("&NormalBitrate{0}={1}", profileIndex, opt.Bitrate);

                    if (imageOptionsSupported.FramerateSupported)
                        httpMessage += String.Format("&FrameRate{0}={1}", profileIndex, opt.FrameRate);

                    if (imageOptionsSupported.QualitySupported)
                        httpMessage += String.Format("&ImageQuality{0}={1}", profileIndex, opt.Quality + 1);
                }

                request = HttpSource.GetWebRequest(httpMessage, _conString, (IRequestTimeout)NetworkTimeouts, true, true);
                response = new CameraResponse(request, null, 0, true);

                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    throw new RequestFailedException(httpMessage);

                // The available profiles are refreshed from the list that was just sent, and only
                // after the camera has accepted it.
                UpdateProfileOptionsInAvailableProfiles(value);

                // Only the current profile's options are announced, and only when there is a
                // current profile. They are read from currentProfile itself rather than from the
                // list that was sent.
                if (currentProfile != null)
                    SendCameraSettingsChanged(((BSeriesProfile)currentProfile).ProfileOptions);

                // This is the same reboot handling as in SetVideoConfig, applied once for the
                // whole batch.
                var otherCharacteristicsCameraIsRebooted = response.BodyLinesStr.IndexOf("Device is rebooting") >= 0;
                if (IsWaitCompleteRebootDevice)
                    if (otherCharacteristicsCameraIsRebooted)
                        if (status.ContainsIn(ConStatus.Connected, ConStatus.OnlyVisibility))
                        {
                            _needReboot = true;
                            DisconnectAndStartWaitingForAvialability(RebootInterval, ConnectInterval);
                            _needReboot = false;
                        }
            }
            catch (ThreadAbortException)
            {
                result = HHERR_CODE.HHERR_CANCELED;
            }
            catch (Exception exc)
            {
                if (request != null)
                    request.Abort(response);
                throw new CameraParamsSetException(_conString, "SetVideoConfigAll", exc);
            }

            return result;
        }

        /// <summary>
        /// Copies options from the sent profiles into availableProfiles by matching ProfileKey. For
        /// each available profile, the first matching entry with non-null options is cloned into
        /// it. An entry with null options is passed over and the search goes on. Nothing happens if
        /// either list is null.
        /// </summary>
        private void UpdateProfileOptionsInAvailableProfiles(List<ProfileInfo> value)
        {
            if (availableProfiles == null || value == null)
                return;

            foreach (BSeriesProfile availableProfile in availableProfiles)
            {
                foreach (BSeriesProfile bsProfile in value)
                {
                    if (availableProfile.ProfileKey == bsProfile.ProfileKey)
                    {
                        if (bsProfile.ProfileOptions != null)
                        {
                            availableProfile.ProfileOptions = (BSeriesVideoOptions)bsProfile.ProfileOptions.Clone();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one BSeriesImageOptions from two separate camera reads. Base values come from
        /// videoparameter_cgi and power-frequency and IR lamp values from videoother_cgi, both
        /// filled into the same object. A failure in either read is wrapped again here as
        /// CameraParamsReceptionException.
        /// </summary>
        public override IAMImageOptions GetImageOptions()
        {
            var result = new BSeriesImageOptions();

            try
            {
                result = (BSeriesImageOptions)GetImageBaseOptions(result);
                result = GetImageOtherOptions(result);
            }
            catch (ThreadAbortException exc)
            {
            }
            catch (Exception exc)
            {
                throw new CameraParamsReceptionException(_conString, "GetImageOptions", exc);
            }

            return result;
        }

        /// <summary>
        /// Reads brightness, contrast, saturation, acutance, chroma and gamma from
        /// videoparameter_cgi. It passes each through Helper.Scaling with the camera's maximum for
        /// that value and maxValueParamImageOptions. If value is null a new object is created, and
        /// the filled object is returned.
        /// </summary>
        public BSeriesImageOptions GetImageBaseOptions(BSeriesImageOptions value = null)
        {
            HttpWebRequest request = null;
            CameraResponse response = null;

            if (value == null)
                value = new BSeriesImageOptions();

            try
            {
                var httpMessage = String.Format("http://{0}/cgi-bin/{1}?action={2}&channel={3}",
                    _conString.HttpHost, "videoparameter_cgi", "get", _conString.channel);

                request = HttpSource.GetWebRequest(httpMessage, _conString, (IRequestTimeout)NetworkTimeouts, true, true);
                response = new CameraResponse(request, null, 0, true);

                // This exception is thrown inside the try, so the catch below aborts the request
                // and wraps it a second time.
                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    throw new CameraParamsReceptionException(_conString, "Getting fail", "");

                var strKey = "";
                var byteValue = (byte)0;
                // The `as` cast yields null when FirmwareVersion is not a BSeriesFirmwareVersion,
                // and that null is passed on to Distribute.
                var imageOptionsSupported = ImageOptionsStandart.Distribute(CamModel,
                    FirmwareVersion as BSeriesFirmwareVersion);

                strKey = "brightness";
                if (response.BodyLines.Contains(strKey))
                {
                    // Convert.ToByte throws for text that is not a number or lies outside 0–255,
                    // and that exception becomes a CameraParamsReceptionException.
                    byteValue = Convert.ToByte(response.BodyLines[strKey].ToString());
                    // Reading scales from the camera's range to maxValueParamImageOptions. The
                    // Send methods pass the same two bounds in the opposite order to go back.
                    value.Brightness = Helper.Scaling(byteValue, imageOptionsSupported.BrightnessMax,
                        maxValueParamImageOptions);
                }

                strKey = "contrast";
                if (response.BodyLines.Contains(strKey))
                {
                    byteValue = Convert.ToByte(response.BodyLines[strKey].ToString());
                    value.Contrast = Helper.Scaling(byteValue, imageOptionsSupported.ContrastMax,
                        maxValueParamImageOptions);
                }

                strKey = "saturation";
                if (response.BodyLines.Contains(strKey))
                {
                    byteValue = Convert.ToByte(response.BodyLines[strKey].ToString());
                    value.Saturation = Helper.Scaling(byteValue, imageOptionsSupported.SaturationMax,
                        maxValueParamImageOptions);
                }

                strKey = "acutance";
                if (response.BodyLines.Contains(strKey))
                {
                    byteValue = Convert.ToByte(response.BodyLines[strKey].ToString());
                    value.Acutance = Helper.Scaling(byteValue, imageOptionsSupported.AcutanceMax,
                        maxValueParamImageOptions);
                }

                // The camera reports hue under the key "chroma", so that line fills Hue.
                strKey = "chroma";
                if (response.BodyLines.Contains(strKey))
                {
                    byteValue = Convert.ToByte(response.BodyLines[strKey].ToString());
                    value.Hue = Helper.Scaling(byteValue, imageOptionsSupported.HueMax, maxValueParamImageOptions);
                }

                strKey = "gamma";
                if (response.BodyLines.Contains(strKey))
                {
                    byteValue = Convert.ToByte(response.BodyLines[strKey].ToString());
                    value.Gamma = Helper.Scaling(byteValue, imageOptionsSupported.GammaMax, maxValueParamImageOptions);
                }
            }
            catch (ThreadAbortException exc)
            {
            }
            catch (Exception exc)
            {
                if (request != null)
                    request.Abort(response);
                throw new CameraParamsReceptionException(_conString, "GetImageBaseOptions", exc);
            }

            return value;
        }

        /// <summary>
        /// Reads the power frequency and IR lamp mode from videoother_cgi into value, creating it
        /// if it is null. Matching is case-insensitive because each text is lowercased first. Any
        /// text other than the listed ones throws NotImplementedException, which is wrapped as
        /// CameraParamsReceptionException.
        /// </summary>
        public BSeriesImageOptions GetImageOtherOptions(BSeriesImageOptions value = null)
        {
            HttpWebRequest request = null;
            CameraResponse response = null;

            if (value == null)
                value = new BSeriesImageOptions();

            try
            {
                var httpMessage = String.Format("http://{0}/cgi-bin/{1}?action={2}&channel={3}",
                    _conString.HttpHost, "videoother_cgi", "get", _conString.channel);

                request = HttpSource.GetWebRequest(httpMessage, _conString, (IRequestTimeout)NetworkTimeouts, true, true);
                response = new CameraResponse(request, null, 0, true);

                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    throw new RequestFailedException(httpMessage);

                var strKey = "";

                strKey = "powerfrequency";
                if (response.BodyLines.Contains(strKey))
                {
                    var stringValue = response.BodyLines[strKey].ToString();
                    switch (stringValue.ToLower())
                    {
                        case "auto":
                            value.PowerFreq = PowerFrequency.Auto;
                            break;
                        case "50hz":
                            value.PowerFreq = PowerFrequency.v50HZ;
                            break;
                        case "60hz":
                            value.PowerFreq = PowerFrequency.v60HZ;
                            break;
                        default:
                            throw new NotImplementedException(String.Format("ImageOptions.PowerFrequency = {0}", stringValue));
                    }
                }

                // IR lamp modes are stored as the numbers 0 high, 1 low and 2 off.
                // SendImageOtherOptions2Camera maps the same numbers back to text.
                strKey = "irlamptype";
                if (response.BodyLines.Contains(strKey))
                {
                    var stringValue = response.BodyLines[strKey].ToString();
                    switch (stringValue.ToLower())
                    {
                        case "high":
                            value.IrLightingType = 0;
                            break;
                        case "low":
                            value.IrLightingType = 1;
                            break;
                        case "off":
                            value.IrLightingType = 2;
                            break;
                        default:
                            throw new NotImplementedException(String.Format("ImageOptions.IrLightingType = {0}", stringValue));
                    }
                }
            }
            catch (ThreadAbortException exc)
            {
            }
            catch (Exception exc)
            {
                if (request != null)
                    request.Abort(response);
                throw new CameraParamsReceptionException(_conString, "GetImageOtherOptions", exc);
            }

            return value;
        }

        /// <summary>
        /// Writes image options in two requests, base values first and then power frequency and IR
        /// lamp. A non-success result from the first request returns at once, so the second is not
        /// sent. Exceptions from either request are wrapped again as CameraParamsSetException.
        /// </summary>
        protected override HHERR_CODE SendImageOptions2Camera(IAMImageOptions value)
        {
            var result = HHERR_CODE.HHERR_NOERROR;
            try
            {
                var opt = (BSeriesImageOptions)value;

                result = SendImageBaseOptions2Camera(opt);
                if (result != HHERR_CODE.HHERR_NOERROR)
                    return result;

                result = SendImageOtherOptions2Camera(opt);
                if (result != HHERR_CODE.HHERR_NOERROR)
                    return result;
            }
            catch (ThreadAbortException exc)
            {
                result = HHERR_CODE.HHERR_CANCELED;
            }
            catch (Exception exc)
            {
                throw new CameraParamsSetException(_conString, "SendImageOptions2Camera", exc);
            }
            return result;
        }

        /// <summary>
        /// Sends the scaled base image values to videoparameter_cgi. A rejected reply returns
        /// HHERR_CANCELED rather than throwing, which lets SendImageOptions2Camera stop before the
        /// second request.
        /// </summary>
        protected HHERR_CODE SendImageBaseOptions2Camera(IAMImageOptions value)
        {
            HttpWebRequest request = null;
            CameraResponse response = null;
            var result = HHERR_CODE.HHERR_NOERROR;

            try
            {
                var opt = (BSeriesImageOptions)value;

                var httpMessage = String.Format("http://{0}/cgi-bin/{1}?action={2}&channel={3}",
                    _conString.HttpHost, "videoparameter_cgi", "set", _conString.channel);

                var imageOptionsSupported = ImageOptionsStandart.Distribute(_camModel,
                    FirmwareVersion as BSeriesFirmwareVersion);

                // Each value is converted from the maxValueParamImageOptions range to this
                // camera's own maximum before it goes into the query.
                if (imageOptionsSupported.BrightnessSupported)
                    httpMessage += String.Format("&Brightness={0}", Helper.Scaling(opt.Brightness,
                        maxValueParamImageOptions, imageOptionsSupported.BrightnessMax));

                if (imageOptionsSupported.ContrastSupported)
                    httpMessage += String.Format("&Contrast={0}", Helper.Scaling(opt.Contrast,
                        maxValueParamImageOptions, imageOptionsSupported.ContrastMax));

                if (imageOptionsSupported.SaturationSupported)
                    httpMessage += String.Format("&Saturation={0}", Helper.Scaling(opt.Saturation,
                        maxValueParamImageOptions, imageOptionsSupported.SaturationMax));

                if (imageOptionsSupported.AcutanceSupported)
                    httpMessage += String.Format("&Acutance={0}", Helper.Scaling(opt.Acutance,
                        maxValueParamImageOptions, imageOptionsSupported.AcutanceMax));

                // Hue is sent under the camera's name Chroma, the same key that
                // GetImageBaseOptions reads it from.
                if (imageOptionsSupported.HueSupported)
                    httpMessage += String.Format("&Chroma={0}", Helper.Scaling(opt.Hue,
                        maxValueParamImageOptions, imageOptionsSupported.HueMax));

                if (imageOptionsSupported.GammaSupported)
                    httpMessage += String.Format("&Gamma={0}", Helper.Scaling(opt.Gamma,
                        maxValueParamImageOptions, imageOptionsSupported.GammaMax));

                // The white-balance red, blue and green values are written here when supported,
                // but GetImageBaseOptions does not read them back.
                if (imageOptionsSupported.WBRedSupported)
                    httpMessage += String.Format("&Red={0}", Helper.Scaling(opt.WBRed,
                        maxValueParamImageOptions, imageOptionsSupported.WBRedMax));

                if (imageOptionsSupported.WBBlueSupported)
                    httpMessage += String.Format("&Blue={0}", Helper.Scaling(opt.WBBlue,
                        maxValueParamImageOptions, imageOptionsSupported.WBBlueMax));

                if (imageOptionsSupported.WBGreenSupported)
                    httpMessage += String.Format("&Green={0}", Helper.Scaling(opt.WBGreen,
                        maxValueParamImageOptions, imageOptionsSupported.WBGreenMax));

                request = HttpSource.GetWebRequest(httpMessage, _conString, (IRequestTimeout)NetworkTimeouts, true, true);
                response = new CameraResponse(request, null, 0, true);

                if (response.ResponseCode != HttpStatusCode.OK ||
                    response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    result = HHERR_CODE.HHERR_CANCELED;
            }
            catch (ThreadAbortException exc)
            {
                result = HHERR_CODE.HHERR_CANCELED;
            }
            catch (Exception exc)
            {
                if (request != null)
                    request.Abort(response);
                throw new CameraParamsSetException(_conString, "SendImageBaseOptions2Camera", exc);
            }
            return result;
        }

        /// <summary>
        /// Sends power frequency and IR lamp mode to videoother_cgi. Unlike the base request, a
        /// rejected reply throws and ends up as CameraParamsSetException.
        /// </summary>
        protected HHERR_CODE SendImageOtherOptions2Camera(IAMImageOptions value)
        {
            HttpWebRequest request = null;
            CameraResponse response = null;
            var result = HHERR_CODE.HHERR_NOERROR;

            try
            {
                var opt = (BSeriesImageOptions)value;

                var httpMessage = String.Format("http://{0}/cgi-bin/{1}?action={2}&channel={3}",
                    _conString.HttpHost, "videoother_cgi", "set", _conString.channel);

                var imageOptionsSupported = ImageOptionsStandart.Distribute(_camModel,
                    FirmwareVersion as BSeriesFirmwareVersion);

                var strHelper = "";

                // PowerFrequency is sent only when the model supports it. Any enum value outside
                // the three listed throws before a request is made.
                if (imageOptionsSupported.PowerFreqSupported)
                {
                    switch (opt.PowerFreq)
                    {
                        case PowerFrequency.Auto:
                            strHelper = "auto";
                            break;
                        case PowerFrequency.v50HZ:
                            // The text is written in upper case here, and GetImageOtherOptions
                            // still reads it back because it lowercases before matching.
                            strHelper = "50HZ";
                            break;
                        case PowerFrequency.v60HZ:
                            strHelper = "60HZ";
                            break;
                        default:
                            throw new NotImplementedException(String.Format("ImageOptions.PowerFrequency = {0}", opt.PowerFreq));
                    }

                    httpMessage += String.Format("&PowerFrequency={0}", strHelper);
                }

                strHelper = "";

                // Unlike PowerFrequency, the IR lamp mode has no support flag and is always added.
                // Any value other than 0, 1 or 2 throws before a request is made.
                switch (opt.IrLightingType)
                {
                    case 0:
                        strHelper = "high";
                        break;
                    case 1:
                        strHelper = "low";
                        break;
                    case 2:
                        strHelper = "off";
                        break;
                    default:
                        throw new NotImplementedException(String.Format("ImageOptions.IrLightingType = {0}", opt.IrLightingType));
                }

                httpMessage += String.Format("&IRLamptype={0}", strHelper);

                request = HttpSource.GetWebRequest(httpMessage, _conString, (IRequestTimeout)NetworkTimeouts, true, true);
                response = new CameraResponse(request, null, 0, true);

                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    throw new RequestFailedException(httpMessage);
            }
            catch (ThreadAbortException exc)
            {
                result = HHERR_CODE.HHERR_CANCELED;
            }
            catch (Exception exc)
            {
                if (request != null)
                    request.Abort(response);
                throw new CameraParamsSetException(_conString, "SendImageOtherOptions2Camera", exc);
            }
            return result;
        }

        #region IPCamera members

        /// <summary>
        /// Forwards every argument unchanged to GetImageAPI and returns its result.
        /// </summary>
        public override Int32 GetImage(ref Byte[] imageData, ImageFormat imageFormat = null,
                                       VideoResolution resolution = null, Int32 timeout = -1)
        {
            return GetImageAPI(ref imageData, imageFormat, resolution, timeout);
        }

        #endregion

        #region CameraNetworkSupport members

        /// <summary>
        /// Collects the network and DDNS settings into one NetworkOptions, then adds the protocol
        /// and the default DHCP flag. The default DHCP flag is false for models that
        /// BCamModels.IsIntercom reports as intercoms.
        /// </summary>
        public override IAMNetworkOptions GetNetworkConfig()
        {
            var result = new NetworkOptions();

            try
            {
                GetNetworkParameters(ref result);
                GetDDNSParameters(ref result);

                result.Protocol = Protocol;
                result.DefaultDHCPOn = !BCamModels.IsIntercom(CamModel);

                // If the camera reports an IP that differs from the one in the connection string,
                // the connection method switches to DefaultHttpBroadcast.
                if (result.IP != _conString.ip)
                    _connectionMethod = ConnectionMethods.DefaultHttpBroadcast;
            }
            catch (ThreadAbortException exc)
            {
            }
            catch (Exception exc)
            {
                throw new CameraParamsReceptionException(_conString, "GetNetworkConfig", exc);
            }

            return result;
        }

        /// <summary>
        /// Fills addresses, ports, DHCP state, MAC and IP from network_cgi into the caller's
        /// object. A key missing from the reply leaves its field as it was.
        /// </summary>
        private void GetNetworkParameters(ref NetworkOptions value)
        {
            HttpWebRequest request = null;
            CameraResponse response = null;

            try
            {
                var httpMessage = String.Format("http://{0}/cgi-bin/{1}?action={2}",
                    _conString.HttpHost, "network_cgi", "get");

                request = HttpSource.GetWebRequest(httpMessage, _conString, (IRequestTimeout)NetworkTimeouts, true, true);
                response = new CameraResponse(request, null, 0, true);

                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    throw new CameraParamsReceptionException(_conString, "Getting fail", "");

                var strKey = "";

                strKey = "subnetmask";
                if (response.BodyLines.Contains(strKey))
                    value.Subnet = response.BodyLines[strKey].ToString();

                strKey = "defaultrouter";
                if (response.BodyLines.Contains(strKey))
                    value.Gateway = response.BodyLines[strKey].ToString();

                strKey = "dnsserver1";
                if (response.BodyLines.Contains(strKey))
                    value.DNS = response.BodyLines[strKey].ToString();

                strKey = "dnsserver2";
                if (response.BodyLines.Contains(strKey))
                    value.DNS2 = response.BodyLines[strKey].ToString();

                // Both "port" and "webport" fill WebPort. "webport" is read second, so it wins
                // when both are present. SetNetworkParameters picks one of the two names by model
                // when writing.
                strKey = "port";
                if (response.BodyLines.Contains(strKey))
                    value.WebPort = Convert.ToInt32(response.BodyLines[strKey]);

                strKey = "webport";
                if (response.BodyLines.Contains(strKey))
                    value.WebPort = Convert.ToInt32(response.BodyLines[strKey]);

                strKey = "dataport";
                if (response.BodyLines.Contains(strKey))
                    value.DataPort = Convert.ToInt32(response.BodyLines[strKey]);

                // Only the exact text "dhcp" counts as DHCP on, and any other boot protocol reads
                // as off.
                strKey = "bootproto";
                if (response.BodyLines.Contains(strKey))
                    value.DHCPOn = (response.BodyLines[strKey].ToString() == "dhcp");

                strKey = "macaddress";
                if (response.BodyLines.Contains(strKey))
                    value.MAC = response.BodyLines[strKey].ToString().StringToMacAddress();

                strKey = "ipaddress";
                if (response.BodyLines.Contains(strKey))
                    value.IP = response.BodyLines[strKey].ToString();
            }
            catch (ThreadAbortException exc)
            {
            }
            catch (Exception exc)
            {
                if (request != null)
                    request.Abort(response);
                throw new CameraParamsReceptionException(_conString, "GetNetworkParameters", exc);
            }
        }

        /// <summary>
        /// Reads DDNS settings from ddns_cgi into the caller's object. A ServerPort value that is
        /// not a number throws and is wrapped as CameraParamsReceptionException.
        /// </summary>
        private void GetDDNSParameters(ref NetworkOptions value)
        {
            HttpWebRequest request = null;
            CameraResponse response = null;

            try
            {
                var httpMessage = String.Format("http://{0}/cgi-bin/{1}?action={2}",
                    _conString.HttpHost, "ddns_cgi", "get");

                request = HttpSource.GetWebRequest(httpMessage, _conString, (IRequestTimeout)NetworkTimeouts, true, true);
                response = new CameraResponse(request, null, 0, true);

                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    throw new CameraParamsReceptionException(_conString, "Getting fail", "");

                var strKey = "";

                strKey = "provider";
                if (response.BodyLines.Contains(strKey))
                    value.DDNSProvider = response.BodyLines[strKey].ToString();

                // DDNS counts as on exactly when a provider is set. If the reply has no "provider"
                // key, this depends on whatever DDNSProvider the object already held.
                value.DDNSOn = (value.DDNSProvider.IsNotNullOrEmpty());

                strKey = "ddnsname";
                if (response.BodyLines.Contains(strKey))
                    value.DDNSRegname = response.BodyLines[strKey].ToString();

                strKey = "ddnspass";
                if (response.BodyLines.Contains(strKey))
                    value.DDNSPass = response.BodyLines[strKey].ToString();

                strKey = "domain";
                if (response.BodyLines.Contains(strKey))
                    value.DDNSDomainName = response.BodyLines[strKey].ToString();

                strKey = "serverport";
                if (response.BodyLines.Contains(strKey))
                    value.DDNSServerPort = Convert.ToInt32(response.BodyLines[strKey].ToString());
            }
            catch (ThreadAbortException exc)
            {
            }
            catch (Exception exc)
            {
                if (request != null)
                    request.Abort(response);
                throw new CameraParamsReceptionException(_conString, "GetDDNSParameters", exc);
            }
        }

        /// <summary>
        /// Writes DDNS settings first and network settings second, then stores a copy of the
        /// options and announces the change. _needReboot can be set by SetNetworkParameters, and it
        /// is checked only after both writes. When it is set and the camera is Connected or
        /// OnlyVisibility, the camera is disconnected and the code waits for it to come back.
        /// </summary>
        public override void SetNetworkConfig(IAMNetworkOptions value)
        {
            if (value == null)
                throw new ArgumentNullException();

            CheckSecurityLevel(sl => sl == UserSecurityLevelType.All);

            try
            {
                // The cast is inside the try here, so passing the wrong options type ends up as
                // CameraParamsSetException.
                var opt = (NetworkOptions)value;

                SetDdnsParameters(opt);
                SetNetworkParameters(opt);

                UpdateParams(opt.Clone());
                SendCameraSettingsChanged(opt);

                if (status == ConStatus.Connected || status == ConStatus.OnlyVisibility)
                    if (_needReboot)
                    {
                        DisconnectAndStartWaitingForAvialability(RebootInterval, ConnectInterval);
                        // The flag is cleared only after the reconnect cycle has been started. If
                        // the status check fails, it stays set.
                        _needReboot = false;
                    }
            }
            catch (ThreadAbortException exc)
            {
            }
            catch (Exception exc)
            {
                throw new CameraParamsSetException(_conString, "SetNetworkConfig", exc);
            }
        }

        /// <summary>
        /// Sends IP, mask, gateway, both DNS servers, the web port, an optional data port, the boot
        /// protocol and the MAC in one network_cgi set request. The values are inserted into the
        /// query as they are.
        /// </summary>
        private void SetNetworkParameters(NetworkOptions value)
        {
            HttpWebRequest request = null;
            CameraResponse response = null;

            try
            {
                var httpMessage = String.Format("http://{0}/cgi-bin/{1}?action={2}",
                    _conString.HttpHost, "network_cgi", "set");


                httpMessage += String.Format("&IPAddress={0}", value.IP);
                httpMessage += String.Format("&SubnetMask={0}", value.Subnet);
                httpMessage += String.Format("&DefaultRouter={0}", value.Gateway);
                httpMessage += String.Format("&DNSServer1={0}", value.DNS);
                httpMessage += String.Format("&DNSServer2={0}", value.DNS2);
                // Model "DS05M(P)" takes the web port under the name Port and every other model
                // under WebPort, matching the two keys read in GetNetworkParameters.
                if (CamModel == "DS05M(P)")
                    httpMessage += String.Format("&Port={0}", value.WebPort);
                else
                    httpMessage += String.Format("&WebPort={0}", value.WebPort);

                // DataPort is nullable. When it has no value the parameter is omitted and the
                // camera keeps its current data port.
                if (value.DataPort.HasValue)
                    httpMessage += String.Format("&DataPort={0}", value.DataPort.Value);
                // DHCP on is sent as "dhcp" and off as "none", the only value GetNetworkParameters
                // reads as on being "dhcp".
                httpMessage += String.Format("&BootProto={0}", (value.DHCPOn ? "dhcp" : "none"));
                httpMessage += String.Format("&MACAddress={0}", value.MAC.MacAddressToString());

                request = HttpSource.GetWebRequest(httpMessage, _conString, (IRequestTimeout)NetworkTimeouts, true, true);
                response = new CameraResponse(request, null, 0, true);

                if (response.ResponseCode != HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed") >= 0)
                    throw new RequestFailedException(httpMessage);

                // The reply is then checked for the restart notice.
                // The reconnect itself is left to SetNetworkConfig.
                if (status == ConStatus.Connected && response.BodyLinesStr.IndexOf("Device is rebooting") >= 0)
                    _needReboot = true;
            }
            catch (ThreadAbortException exc)
            {
            }
            catch (Exception exc)
            {
                // The request is aborted with any response received, and the error is wrapped as
                // CameraParamsSetException, which SetNetworkConfig then wraps again.
                if (request != null)
                    request.Abort(response);
                throw new CameraParamsSetException(_conString, "SetNetworkParameters", exc);
            }
        }

        #endregion
    }
}
