/*
 * Discovers N-series cameras and builds and runs their live video stream, stream profiles and PTZ
 * and memory card reads. SearchAllCam keeps the callback, filters and one UPnP finder in static
 * fields, and Camera_CameraAdded reads them for each device found, so only one search is active at
 * a time. The profile and megapixel-settings code turns the camera's parameter listing into stream
 * formats, an RTSP port and per-stream paths, all looked up as lower-case "root." keys.
 * GetVideoStream opens an RTSP or HTTP source from those values and writes the stream's real
 * properties back into curVideoOptions. CloseVideoStream and Disconnect both tear the source down
 * through CameraSourceDisconnect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.Camera;
using Peldatro.CameraStream;
using Peldatro.Player;
using Peldatro.UPnP;
using Peldatro.WebSourceView;
using VideoSource;

namespace Peldatro.NSeries
{
    /// <summary>
    /// Model lists, search, stream profiles and the live video source of the N-series camera.
    /// </summary>
    public partial class Camera : BaseCamera
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Camera));

        /// <summary>
        /// Reboot timer handlers in progress (a debug counter, as the sources' ping counters).
        /// </summary>
        public static int RebootTimeFinishedTimerElapsedCount;

        private string genMLog(string message)
        {
            // Prefixes a log message with the camera's IP in square brackets, so lines from
            // several cameras can be told apart.
            return "[" + _conString.ip + "] " + message;
        }

        /// <summary>
        /// The fourth number K of the firmware version X.Y.Z.K (its leading digits).
        /// </summary>
        private int GetFWVer3Num()
        {
            string k = sysOptions.SysVer.Split('.')[3];
            int j = 0;
            while (j < k.Length && char.IsDigit(k[j])) j++;
            return int.Parse(k.Substring(0, j));
        }

        #region Models
        private static readonly string[] N1000Group = { N1000, N1001, N1000v2, N1003 };
        private static readonly string[] N1250Group = { N1250, N1251, N1250v2, N1253 };
        private static readonly string[] N6603Group = { N6602, N6603 };
        private static readonly string[] N13100Group = { N13100, "N13100W" };
        private static readonly string[] N13102Group = { N13102, N13103 };
        private static readonly string[] N35110Group = { N35110 };
        private static readonly string[] N37210Group = { "N37210", "N13200", "N13201" };
        /// <summary>
        /// No N-series model is a ZenroRel device.
        /// </summary>
        private static readonly string[] ZenrorelGroup = { };

        /// <summary>
        /// Marketing names (as GetMarketingModel gives them) of every model this driver serves.
        /// </summary>
        private static readonly List<string> _CamModelList = new List<string>
        {
            "N100", "N120", "N300", "N320", "N500", "N520", "N600", "N630",
            N1000, N1001, N1000v2, N1250, N1251, N1250v2, N13100, "N13100W", N13102, N13103,
            "N13200", "N13201", N35110, "N37210", "N5010", "N61xx", "N63xx", N6601, N6602, N6603,
            "N7000", "N71xx", "N73xx", "CD100", "CD120", "CD121", "CD600"
        };
        #endregion

        #region Search
        private static FindCam searchAllCam_CallbackFindCamera;
        private static object searchAllCam_Param;
        private static IPAddress[] searchAllCam_IpList;
        private static bool searchAllCam_CheckN300Mac;
        private static CameraFinderNew searchAllCam_Finder;

        /// <summary>
        /// Searches N-series cameras by UPnP. Each camera of a known model (and, with ipList, at one
        /// of those addresses) is passed to FindCamera; endFindEvent is called when the search time
        /// is up. With isNewNseriesSearch an N300 is taken only if its serial number is a MAC.
        /// </summary>
        public static void SearchAllCam(uint oneSearchTimeOut, FindCam FindCamera, object param, Action endFindEvent, IPAddress[] ipList = null, bool isNewNseriesSearch = true)
        {
            if (endFindEvent == null)
                throw new ArgumentNullException("endFindEvent");

            // These statics are shared by every search. A new call replaces the callback and
            // filters that an earlier search's CameraAdded handler would read.
            searchAllCam_CallbackFindCamera = FindCamera;
            searchAllCam_Param = param;
            searchAllCam_IpList = ipList;
            searchAllCam_CheckN300Mac = isNewNseriesSearch;
            try
            {
                // Only one finder is kept. Disposing the previous one stops it from reporting
                // cameras into the callback just set for this search.
                if (searchAllCam_Finder != null)
                    searchAllCam_Finder.Dispose();
                searchAllCam_Finder = new CameraFinderNew();
                // The handler is attached before AsyncFind starts, so no camera found early is
                // missed.
                searchAllCam_Finder.CameraAdded += Camera_CameraAdded;
                searchAllCam_Finder.AsyncFind(CamModelList, false, oneSearchTimeOut, endFindEvent);
            }
            catch (Exception ex)
            {
                // Any failure while creating or starting the finder reaches the caller wrapped, so
                // callers catch only this one exception type.
                throw new GetAvailableCamerasListException(ex);
            }
        }

        private static void Camera_CameraAdded(UPnPCameraInfo addedCamera)
        {
            // Copied to a local so that a later SearchAllCam replacing the callback cannot change
            // which delegate is checked and then called.
            FindCam lFindCamera = searchAllCam_CallbackFindCamera;
            if (lFindCamera == null)
                return;
            try
            {
                // A null or empty address list means no filter. Otherwise the camera's reported
                // address must equal one of the listed addresses in its string form, exactly.
                if (searchAllCam_IpList != null && searchAllCam_IpList.Length > 0 &&
                    !searchAllCam_IpList.Any(ip => ip.ToString() == addedCamera.IPAddress))
                    return;
                Camera camera = new Camera(addedCamera);
                // Constructing the Camera gives the model name it is compared by. List.Contains
                // uses exact, case-sensitive string equality.
                if (!CamModelList.Contains(camera.CamModel))
                    return;
                // With the check on, an N300 is dropped unless its serial number is exactly twelve
                // characters long, the length of a MAC written as hex digits without separators. A
                // null serial number is always dropped.
                if (searchAllCam_CheckN300Mac && camera.CamModel == N300 &&
                    (addedCamera.SerialNumber == null || addedCamera.SerialNumber.Length != 12))
                    return;
                lFindCamera(camera, searchAllCam_Param);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                // Runs on the finder's callback, so a failing camera or callback is published
                // rather than thrown, and the search goes on with the next camera.
                ExceptionManager.Publish(ex);
            }
        }
        #endregion

        #region Profiles
        /// <summary>
        /// Stream I0 carries H264, I1 MPEG4, I2 MJPEG and I3 3GPP unless the camera names the codec.
        /// </summary>
        private static StreamFormat StreamFormatOf(IDictionary bodyLines, string key)
        {
            // Stays empty when neither codec key is listed, and then none of the Contains tests
            // match and the switch on the stream index decides.
            string codec = "";
            // The image group's codec wins over the stream profile's codec when both are listed.
            // The value is cast to string, so it must be stored as one.
            if (bodyLines.Contains("root.image.i" + key + ".codec"))
                codec = ((string)bodyLines["root.image.i" + key + ".codec"]).ToLower();
            else if (bodyLines.Contains("root.streamprofile.i" + key + ".video.codec"))
                codec = ((string)bodyLines["root.streamprofile.i" + key + ".video.codec"]).ToLower();
            // The order of the tests matters: a codec of "H.264" lowercases to "h.264" and is H264
            // before any other test runs. For key "2" with no codec listed, the result is MJPEG.
            // For key "0", or any key other than 1 to 3, it is H264.
            if (codec.Contains("264")) return StreamFormat.H264;
            if (codec.Contains("jpeg") || codec.Contains("jpg")) return StreamFormat.MJPEG;
            if (codec.Contains("mpeg4")) return StreamFormat.MPEG4;
            switch (key)
            {
                case "1": return StreamFormat.MPEG4;
                case "2": return StreamFormat.MJPEG;
                case "3": return StreamFormat.G3PP;
                default: return StreamFormat.H264;
            }
        }

        /// <summary>
        /// One profile for each stream (Image.I{n} or StreamProfile.I{n}) the listing holds; the
        /// RTSP path is the stream's UMEDIA name. A camera listing no stream has the one profile "0";
        /// a camera that is not megapixel streams its one video format.
        /// </summary>
        private List<ProfileInfo> GetAvaliableProfiles(IDictionary bodyLines)
        {
            List<ProfileInfo> profiles = new List<ProfileInfo>();
            foreach (string key in AvaliableKeys)
            {
                string imagePrefix = "root.image.i" + key + ".", profilePrefix = "root.streamprofile.i" + key + ".";
                // The trailing dot in each prefix keeps stream 1 from matching keys of stream 10.
                // The first key always yields a profile, even with nothing listed, so the result
                // is never empty. Later keys are skipped unless some listing key belongs to them.
                if (profiles.Count > 0 && !bodyLines.Keys.Cast<string>().Any(k => k.StartsWith(imagePrefix) || k.StartsWith(profilePrefix)))
                    continue;
                NProfileInfo profile = new NProfileInfo(key);
                // A non-megapixel camera gives every profile the one stored format when it is set.
                // Otherwise each stream's own codec decides through StreamFormatOf.
                profile.VideoFormat = cameraSubtype != CameraSubtype.Megapixel && curVideoOptions != null && curVideoOptions.VideoFormat != StreamFormat.NONE
                    ? curVideoOptions.VideoFormat : StreamFormatOf(bodyLines, key);
                // Keys must be decimal digits, or Convert.ToInt32 throws.
                profile.ViewAreaIndex = Convert.ToInt32(key);
                profile.Name = bodyLines.Contains(profilePrefix + "name") ? (string)bodyLines[profilePrefix + "name"] : "Profile " + key;
                // Without a listed UMEDIA name the path follows the format: H264 gives video.h264,
                // MJPEG gives video.mjpg, and MPEG4 or 3GPP both give video.3gp.
                if (bodyLines.Contains(imagePrefix + "umedia"))
                    profile.Uri = (string)bodyLines[imagePrefix + "umedia"];
                else
                    profile.Uri = profile.VideoFormat == StreamFormat.H264 ? "video.h264" : profile.VideoFormat == StreamFormat.MJPEG ? "video.mjpg" : "video.3gp";
                profiles.Add(profile);
            }
            return profiles;
        }

        /// <summary>
        /// Settings of a megapixel camera: all image, stream and RTSP groups in one listing. The
        /// video format is the stored one, else the codec of the current profile's stream.
        /// </summary>
        private CameraResponse GetMegaPixelSetting()
        {
            string paramsSearchString = "&group=General.System&group=General.Network.RTSP&group=General.Network.eth0&group=General.Network.Wireless&group=Image&group=ImageSource&group=StreamProfile&group=Properties&group=Layout&group=General.UserID&group=General.Brand&group=Motion&group=Audio";
            // One request lists all groups at once, so every value read below comes from this
            // single response.
            CameraResponse cameraResponse = GetParamsResponse(paramsSearchString, 0);

            // A format set in the camera-type parameters overrides whatever the camera reports.
            // Otherwise the current profile's key, or the default key when none is set, picks the
            // stream whose codec is used.
            if (cameraTypeSpecificParameters != null && cameraTypeSpecificParameters.videoFormat != StreamFormat.NONE)
                curVideoOptions.VideoFormat = cameraTypeSpecificParameters.videoFormat;
            else
                curVideoOptions.VideoFormat = StreamFormatOf(cameraResponse.BodyLines, string.IsNullOrEmpty(_conString.ProfileKey) ? ProfileInfo.DefaultProfileKey : _conString.ProfileKey);

            // The r0 port is preferred over the flat RTSP port key. If neither is listed, RtspPort
            // keeps its earlier value, and the zero check below decides.
            if (cameraResponse.BodyLines.ContainsKey("root.general.network.rtsp.r0.port"))
                curVideoOptions.RtspPort = Convert.ToInt32(cameraResponse.BodyLines["root.general.network.rtsp.r0.port"]);
            else if (cameraResponse.BodyLines.ContainsKey("root.general.network.rtsp.port"))
                curVideoOptions.RtspPort = Convert.ToInt32(cameraResponse.BodyLines["root.general.network.rtsp.port"]);
            // A zero port means no usable RTSP port is known, so reading settings fails here
            // instead of when the stream is opened later.
            if (curVideoOptions.RtspPort == 0)
                throw new CameraParamsReceptionException(_conString, "RTSP.Port", "");
            // Port mirrors the RTSP port here because megapixel streaming defaults to RTSP below.
            curVideoOptions.Port = curVideoOptions.RtspPort;

            // With no camera-type parameters, RTSP is used.
            isRTSPUsed = cameraTypeSpecificParameters != null ? cameraTypeSpecificParameters.isRTSPUsed : true;
            return cameraResponse;
        }

        private CameraResponse GetResponse(HttpWebRequest request, bool isAuthUsed)
        {
            // Creates a CameraResponse for one request with authentication as asked. The null and
            // 0 arguments are passed through as given.
            return new CameraResponse(request, null, 0, isAuthUsed);
        }

        private CameraResponse GetResponse(HttpWebRequest[] requests, bool isAuthUsed)
        {
            return new CameraResponse(requests);
        }
        #endregion

        #region Video stream
        /// <summary>
        /// Opens the live stream: RTSP on the RTSP port, or else HTTP on the viewer port, at the
        /// current profile's path. The stream's own format, resolution and rate replace the stored
        /// ones.
        /// </summary>
        public override HHERR_CODE GetVideoStream()
        {
            HHERR_CODE err = HHERR_CODE.OPERATION_COMPLETED;
            // Waits up to ten seconds for the stream lock. The finally block releases it only if
            // it was actually taken.
            bool lockWasTaken = Monitor.TryEnter(videoStreamLockObject, 10000);
            try
            {
                // A running source is kept as is, so repeated calls do not open a second stream.
                if (cameraSource != null)
                    return err;

                isSourceDisconnected = false;
                // With no current profile the path is empty, and the source opens at the stream
                // root.
                string path = CurrentProfile != null ? CurrentProfile.Uri : "";
                if (isRTSPUsed)
                {
                    cameraSource = new RTSPSource(path, _conString, curVideoOptions.StreamInfo, this);
                    // Only the RTSP branch switches Port. The HTTP branch leaves Port on the
                    // viewer port.
                    curVideoOptions.Port = curVideoOptions.RtspPort;
                }
                else
                {
                    cameraSource = new HttpSource(path, _conString, curVideoOptions.StreamInfo);
                }

                // The values the source negotiated replace the stored ones, so the player and the
                // settings report describe the stream as received. An unknown format leaves the
                // stored format alone.
                if (cameraSource.StreamInfo.VideoFormat != StreamFormat.FORMAT_UNKNOWN)
                    curVideoOptions.VideoFormat = cameraSource.StreamInfo.VideoFormat;
                if (cameraSource.StreamInfo.Resolution != null && cameraSource.StreamInfo.Resolution != curVideoOptions.StreamInfo.Resolution)
                    curVideoOptions.StreamInfo.Resolution = (VideoResolution)cameraSource.StreamInfo.Resolution.Clone();
                // Only an RTSP source reports a frame rate, and zero means none was reported, so
                // the stored rate stays.
                if (cameraSource is RTSPSource && ((RTSPSource)cameraSource).VideoFrameRate != 0)
                    curVideoOptions.StreamInfo.Fps = ((RTSPSource)cameraSource).VideoFrameRate;
                SendCameraSettingsChanged(curVideoOptions);

                // Handlers are attached before Start so the first frames and state changes are not
                // lost. InitTimer resets the stream's timing just before frames begin.
                cameraSource.NewFrame += new CameraEventHandler(NewFrameReceived);
                cameraSource.CameraStreamStateChanged += new CameraStreamStateChangedHandler(cameraSource_CameraStreamStateChanged);
                curVideoOptions.StreamInfo.InitTimer();
                cameraSource.Start();

                VideoStreamState = StreamState.Started;
                isReconnecting = false;
                status = ConStatus.Connected;
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception exc)
            {
                status = ConStatus.StreamingError;
                // A half-built source is disposed and cleared, so the next call builds a new one
                // instead of returning early on the stale instance.
                if (cameraSource != null)
                {
                    cameraSource.Dispose();
                    cameraSource = null;
                }
                throw new CameraStreamReceivingException(conString, exc);
            }
            finally
            {
                if (lockWasTaken)
                    Monitor.Exit(videoStreamLockObject);
            }
            return err;
        }

        private void CameraSourceDisconnect()
        {
            // Shares a lock with other disconnect paths so two threads cannot dispose the same
            // source. The flag is set even when no source exists.
            lock (cameraSourceDiscLockObj)
            {
                isSourceDisconnected = true;
                if (cameraSource != null)
                {
                    // Handlers are removed before stopping, so no frames or state changes reach
                    // this camera while the source shuts down. Removal with a new delegate works
                    // because delegates compare by target and method.
                    cameraSource.CameraStreamStateChanged -= new CameraStreamStateChangedHandler(cameraSource_CameraStreamStateChanged);
                    cameraSource.NewFrame -= new CameraEventHandler(NewFrameReceived);
                    cameraSource.SignalToStop();
                    cameraSource.Dispose();
                    cameraSource = null;
                    VideoStreamState = StreamState.Stoped;
                }
            }
        }

        public override void CloseVideoStream()
        {
            base.CloseVideoStream();
            // The base class closes its part first, and only then is the source released.
            CameraSourceDisconnect();
        }

        public override HHERR_CODE Disconnect()
        {
            try
            {
                base.Disconnect();
                // Resetting this flag makes the next ptzCtrl read query the camera's PTZ group
                // again.
                isPTZRequired = false;
                // Talk and audio are stopped before the video source is torn down. Any failure is
                // published, and the camera is still marked not connected and the call still
                // reports completion.
                if (isTalkEnabled) StopOutAudio();
                if (isAudioEnabled) StopAudio();
                CameraSourceDisconnect();
                alarmDisconnect();
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                ExceptionManager.Publish(new CamDisconnectException(_conString, exc));
            }
            status = ConStatus.NotConnected;
            return HHERR_CODE.OPERATION_COMPLETED;
        }

        private void NewFrameReceived(object sender, StreamFrame frame)
        {
            // Audio frames are dropped unless listening or talking is on. Video frames always
            // pass.
            if (frame.IsAudio && !isAudioEnabled && !isTalkEnabled)
                return;
            try
            {
                // Runs on the source's thread, so subscriber errors are published here and do not
                // stop the stream.
                OnFrameRecived(this, frame);
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                ExceptionManager.Publish(new EventProcessingException("NewFrameReceived", _conString, exc));
            }
        }

        protected override void SendCameraSettingsChanged(params object[] values)
        {
            if (values == null || values.Length == 0)
                return;
            // The first value must be an NSeriesVideoOptions, or the cast throws
            // InvalidCastException. Any further values are ignored.
            NSeriesVideoOptions opt = (NSeriesVideoOptions)values[0];
            List<SettingsItemDescription> settingValues = new List<SettingsItemDescription>();

            SettingsItemDescription newValue = new SettingsItemDescription("Video.", "Resolution", SettingsItemTypes.Enumerated);
            newValue.defstrval = opt.ResolutionRepresentation;
            settingValues.Add(newValue);

            newValue = new SettingsItemDescription("Video.", "FrameRate", SettingsItemTypes.Enumerated);
            newValue.defstrval = opt.FrameRate.ToString();
            settingValues.Add(newValue);

            newValue = new SettingsItemDescription("Video.", "VideoFormat", SettingsItemTypes.Enumerated);
            newValue.defstrval = opt.VideoFormat.ToString();
            settingValues.Add(newValue);

            newValue = new SettingsItemDescription("Video.", "Transport", SettingsItemTypes.Enumerated);
            // Combines the transport and the protocol name without its prefix. For example, with
            // RTSP on and a protocol value named NET_PROTOCOL_TCP, this shows "RTSP (TCP)".
            newValue.defstrval = (isRTSPUsed ? "RTSP" : "HTTP") + " (" + opt.TransportProtocolType.ToString().Replace("NET_PROTOCOL_", "") + ")";
            settingValues.Add(newValue);

            newValue = new SettingsItemDescription("System.", "FIRMWARE", SettingsItemTypes.Enumerated);
            // Before the system options are read, the firmware shows as an empty string.
            newValue.defstrval = sysOptions != null ? sysOptions.SysVer : "";
            settingValues.Add(newValue);

            newValue = new SettingsItemDescription("System.", "CAMMODEL", SettingsItemTypes.Enumerated);
            newValue.defstrval = CamModel;
            settingValues.Add(newValue);

            OnCameraSettingsChanged(this, settingValues);
        }

        public override IAMPlayer GetVideoPlayer()
        {
            try
            {
                // The player gets audio if either listening or talking is on.
                return new GroundPlayer(_conString, curVideoOptions.StreamInfo, curTextOverlay, curVideoOptions,
                    IsAudioOn || IsTalkOn, SpecialParams.IsImageCropEnabled, false, true, true);
            }
            catch (ThreadAbortException) { return null; }
            catch (Exception exc) { throw new VideoPlayerInitException(_conString, exc); }
        }

        public override IAMRecorder GetRecorder()
        {
            return new Recorder(this, true, isAudioEnabled);
        }

        /// <summary>
        /// The PTZ group is read once per connection; a camera listing PTZ keys gets a controller.
        /// </summary>
        public override IAMPTZ ptzCtrl
        {
            get
            {
                // The flag is set in finally, so a failed query is not retried on every read. It
                // stays set until Disconnect clears it, and until then the getter returns the
                // cached controller, which may be null.
                if (!isPTZRequired)
                {
                    HttpWebRequest request = null;
                    try
                    {
                        request = HttpSource.GetWebRequest("http://" + _conString.Host + "/cgi-bin/operator/param?action=list&group=PTZ", _conString, true, true);
                        CameraResponse response = new CameraResponse(request, null, 0, true);
                        // A controller is made only when at least one PTZ key is listed. Otherwise
                        // the property returns whatever controller was already held.
                        if (response.BodyLines.Keys.Cast<string>().Any(k => k.StartsWith("root.ptz.")))
                            _ptzCtrl = new PTZ(this, response);
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception exc)
                    {
                        ExceptionManager.Publish(new CameraParamsReceptionException(_conString, "PTZ", exc));
                    }
                    finally
                    {
                        // Aborting the request releases its connection whether or not the read
                        // succeeded.
                        if (request != null)
                            request.Abort();
                        isPTZRequired = true;
                    }
                }
                return _ptzCtrl;
            }
        }
        #endregion

        #region Memory card
        /// <summary>
        /// Reads the MemoryCard group; a value the camera does not list stays null.
        /// </summary>
        private MemoryCardConfig GetMemoryCardConfig()
        {
            MemoryCardConfig config = new MemoryCardConfig();
            HttpWebRequest request = null;
            try
            {
                request = HttpSource.GetWebRequest("http://" + _conString.Host + "/cgi-bin/admin/param?action=list&group=MemoryCard", _conString, true, true);
                CameraResponse response = new CameraResponse(request, null, NSeriesConstant.RequestLifetime, true);
                // Enabled is true only for exactly "on", case-sensitive. Any other listed value
                // gives false.
                if (response.BodyLines.ContainsKey("root.memorycard.enabled"))
                    config.Enabled = (string)response.BodyLines["root.memorycard.enabled"] == "on";
                if (response.BodyLines.ContainsKey("root.memorycard.prealarm"))
                    config.PreAlarm = Convert.ToInt32(response.BodyLines["root.memorycard.prealarm"]);
                if (response.BodyLines.ContainsKey("root.memorycard.postalarm"))
                    config.PostAlarm = Convert.ToInt32(response.BodyLines["root.memorycard.postalarm"]);
                if (response.BodyLines.ContainsKey("root.memorycard.overwrite"))
                    config.Overwrite = (string)response.BodyLines["root.memorycard.overwrite"];
            }
            catch (ThreadAbortException) { }
            catch (Exception exc)
            {
                // A parse error in the alarm times, or a failed request, reaches the caller as a
                // parameter-reception error naming the MemoryCard group.
                throw new CameraParamsReceptionException(_conString, "MemoryCard", exc);
            }
            finally
            {
                // The request is aborted on every path, so the connection is freed even when
                // reading throws.
                if (request != null)
                    request.Abort();
            }
            return config;
        }
        #endregion
    }
}
