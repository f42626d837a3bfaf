/*
 * Works out which B900-family model a camera is and builds the camera object from discovery data
 * or saved settings, with the per-camera state the rest of the class shares. Three identities are
 * kept in step: the vendor machine type (the DVS_MACHINE_TYPE enum), the B900DeviceType with its
 * firmware version, and the model string held in _camModel. Setting the machine type always
 * recomputes the reboot interval and the model string. For a few ambiguous machine types, and for
 * the unknown sentinel int.MinValue, the public ChineseDeviceType setter asks the camera for its
 * model over HTTP and maps the answer back to a machine type. The constructors feed in the initial
 * machine type and then request fresh SDK logon and channel IDs. The remaining fields hold native
 * handles, events and buffers for talk audio, streaming, image defaults, record search and reboot,
 * which other parts of the class use.
 */
namespace b900Cam
{
    using Peldatro;
    using Microsoft.ApplicationBlocks.ExceptionManagement;
    using Peldatro.Camera;
    using Peldatro.CameraStream;
    using Peldatro.WebSourceView;
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;
    using System.Threading;
    using VideoSource;

    public partial class B900Cam : BSeriesBaseCamera
    {
        #region Two-way sound data

        /// <summary>
        /// Native talk-session handle; it starts as IntPtr.Zero and is marked NonSerialized, so a
        /// deserialized camera never carries over a live handle.
        /// </summary>
        [NonSerialized]
        IntPtr hTalk = IntPtr.Zero;
        /// <summary>
        /// Talk parameter block passed to the SDK talk calls; one instance is kept per camera.
        /// </summary>
        [NonSerialized]
        Peldatro.BSeries.CamSettings.HH_TALK_INFO talkInfo = new Peldatro.BSeries.CamSettings.HH_TALK_INFO();
        [NonSerialized]
        IntPtr hTalkPlayer = IntPtr.Zero;
        [NonSerialized]
        IntPtr m_audioDecoder = IntPtr.Zero;
        /// <summary>
        /// Microphone state flag, on by default; it is serialized, unlike the native handles around
        /// it.
        /// </summary>
        bool turnMicOn = true;
        /// <summary>
        /// Public tuning value for echo cancellation; the code here gives it no unit beyond its
        /// initial value of 1000.
        /// </summary>
        public int AEC_Tail = 1000;
        /// <summary>
        /// Two separate cancellation sources, so the two audio worker loops can be stopped
        /// independently.
        /// </summary>
        [NonSerialized]
        CancellationTokenSource tokenSource = new CancellationTokenSource();
        [NonSerialized]
        CancellationTokenSource tokenSource2 = new CancellationTokenSource();
        /// <summary>
        /// FIFO of audio buffers that wait to be sent to the camera; samples leave in the order
        /// they were queued.
        /// </summary>
        Queue<byte[]> sendSamples = new Queue<byte[]>();
        #region b900 Microphone on / off synchronization
        /// <summary>
        /// AutoResetEvent pairs that hand off mic-off, mic-on and mic-on-cancel requests between
        /// threads; each Set wakes exactly one waiter and then resets.
        /// </summary>
        [NonSerialized]
        AutoResetEvent turnOff_are = new AutoResetEvent(false);
        [NonSerialized]
        AutoResetEvent turnOn_are = new AutoResetEvent(false);
        [NonSerialized]
        AutoResetEvent turnOn_cancel_are = new AutoResetEvent(false);
        /// <summary>
        /// These tokens mark whether the turn-off and turn-on worker threads are still alive, so a
        /// new request can tell whether a worker is running.
        /// </summary>
        [NonSerialized]
        CancellationTokenSource turnOffThreadExistCT = new CancellationTokenSource();
        [NonSerialized]
        CancellationTokenSource turnOnThreadExistCT = new CancellationTokenSource();
        #endregion
        #endregion

        #region Camera parameters

        private List<Peldatro.Camera.B900DeviceType> ControversialDeviceType = new List<Peldatro.Camera.B900DeviceType>()
        {
            Peldatro.Camera.B900DeviceType._1011,
            Peldatro.Camera.B900DeviceType._2490,
            Peldatro.Camera.B900DeviceType._2480,
            Peldatro.Camera.B900DeviceType._1090,
            Peldatro.Camera.B900DeviceType._30_1710
        };

        /// <summary>
        /// Last image options applied or read for this camera; kept so later changes can be
        /// compared against or restored from it.
        /// </summary>
        private b900ImageOptions lastImageOptions = new b900ImageOptions();

        /// <summary>
        /// Backing field for the machine type; int.MinValue is the "unknown" sentinel that
        /// NeedClarifyChineseDeviceType and CalculateChineseDeviceType both recognise.
        /// </summary>
        private VideoSource.DVS_MACHINE_TYPE _chineseDeviceType = (VideoSource.DVS_MACHINE_TYPE)int.MinValue;
        /// <summary>
        /// Guards every public read and write of the machine type, including the HTTP clarification
        /// that the setter may trigger.
        /// </summary>
        protected object chineseDeviceTypeLocker = new object();

        /// <summary>
        /// Return camera model on success
        /// Return an empty string on error.
        /// </summary>
        private string GetCamModelThroughRequest(bool withoutOldModelExceptionPublication, bool isIgnoringError = false)
        {
            // Key of the systeminfo_cgi response line that carries the model name.
            string keyCamModel = "devicemodel";
            HttpWebRequest request = null;
            CameraResponse text = null;
            string result = string.Empty;
            try
            {
                // Hosts with an address starting with 192.168. or 172.16. get a 1000 ms
                // reachability timeout and all others get 5000 ms. The HTTP request below uses
                // five times that, so 5000 ms or 25000 ms.
                int timeoutOfOperation;
                if (this.conString.ip.StartsWith("192.168.") || 
                    (this.conString.ip.StartsWith("172.16.")))
                    timeoutOfOperation = 1000;
                else 
                    timeoutOfOperation = 5000;
                // Checks that the host answers before opening a socket, so an offline camera fails
                // fast with a PingException instead of waiting out the HTTP timeout. Failure
                // returns the empty result.
                if (!ConString.IsHostAccessible(this.conString.ip, timeoutOfOperation))
                {
                    if (!isIgnoringError)
                        ExceptionManager.Publish(new PingException(conString));
                    return result;
                }
                // Then checks that the HTTP port accepts an IPv4 TCP connection. If it does not,
                // an AvailablePortException for the HTTP host is published (unless errors are
                // ignored) and the empty result is returned.
                if (!ConString.IsHostAndPortAccessible(
                    this.conString.ip,
                    this.conString.HttpPort,
                    timeoutOfOperation,
                    AddressFamily.InterNetwork,
                    SocketType.Stream,
                    ProtocolType.Tcp))
                {
                    if (!isIgnoringError)
                        ExceptionManager.Publish(new AvailablePortException(this.conString.HttpHost));
                    return result;
                }

                // Credentials go in the query string of systeminfo_cgi. The response body is
                // parsed into key/value lines by CameraResponse.
                request = HttpSource.GetWebRequest(
                    string.Format(@"http://{0}/cgi-bin/systeminfo_cgi?user={1}&pwd={2}", conString.HttpHost, conString.login, conString.password), conString, true);

                // For example, a host on 192.168.x.x gets 1000 ms for ping and port checks and
                // 5000 ms for this request.
                request.Timeout = timeoutOfOperation * 5;
                // CameraResponse performs the request; an error reply surfaces as
                // CameraErrorResponseException, which the first catch handles.
                text = new CameraResponse(request);
                // A response without a devicemodel line leaves result empty, so callers treat it
                // like a failed request.
                if (text.BodyLines.Contains(keyCamModel))
                {
                    result = text.BodyLines[keyCamModel].ToString();
                }
            }
            catch (CameraErrorResponseException unableConnectHttp)
            {
                // An HTTP protocol error or timeout can mean the camera is a model without this
                // CGI. When the caller asked for that case to go unpublished, it is silently
                // treated as "no model".
                bool isOldModel = false;
                // Only GetChineseDeviceTypeThroughRequest calls this, and it passes true exactly
                // when the machine type still needs clarifying.
                if (withoutOldModelExceptionPublication == true)
                {
                    if (unableConnectHttp.InnerException != null)
                    {
                        if (unableConnectHttp.InnerException is WebException)
                        {
                            var webStatus = ((WebException)unableConnectHttp.InnerException).Status;
                            // Only ProtocolError and Timeout count as the old-model case; any
                            // other web status, or an inner exception that is not a WebException,
                            // is still published.
                            switch (webStatus)
                            {
                                case WebExceptionStatus.ProtocolError:
                                case WebExceptionStatus.Timeout:
                                    isOldModel = true;
                                    break;
                            }
                        }
                    }
                }
                // isIgnoringError suppresses every publication in this method, whichever branch
                // fails.
                if (!isOldModel && !isIgnoringError)
                    ExceptionManager.Publish(new GetCamModelException(conString, unableConnectHttp));
            }
            catch (Exception e)
            {
                // Any other failure, such as a parse error, is published as GetCamModelException
                // unless errors are ignored; result stays empty either way.
                if (!isIgnoringError)
                    ExceptionManager.Publish(new GetCamModelException(conString, e));
            }
            finally
            {
                request.Abort(text);
            }
            return result;
        }


        /// <summary>
        /// Unlocked accessor used by the constructors and by the locked public property. The setter
        /// is the single place where the reboot interval and the model string are recomputed from
        /// the machine type.
        /// </summary>
        private VideoSource.DVS_MACHINE_TYPE chineseDeviceType
        {
            get
            {
                return _chineseDeviceType;
            }
            set
            {
                // Assigning the current value again is a no-op, so no recomputation happens and
                // the model string stays as it is.
                if (_chineseDeviceType != value)
                {
                    // Any integer that is not defined in the enum is stored as the int.MinValue
                    // sentinel, so later switches only ever see known members or "unknown".
                    if (!Enum.IsDefined(typeof(VideoSource.DVS_MACHINE_TYPE), value))
                        _chineseDeviceType = (VideoSource.DVS_MACHINE_TYPE)int.MinValue;
                    else
                        _chineseDeviceType = value;
                    // Both derived values are recomputed in this order from the stored value.
                    // CalculateCamModel reads ChineseDeviceType through the locked getter, which
                    // is safe here because a monitor lock is re-entrant on the same thread.
                    _rebootInterval = SetRebootInterval(_chineseDeviceType);
                    _camModel = CalculateCamModel();
                }
            }
        }

        /// <summary>
        /// Thread-safe machine-type property. Writing it may block other readers for the length of
        /// an HTTP request, because clarification runs inside the lock.
        /// </summary>
        public VideoSource.DVS_MACHINE_TYPE ChineseDeviceType
        {
            get
            {
                VideoSource.DVS_MACHINE_TYPE result;
                // Reads go through the lock so that a reader never sees the value halfway through
                // a clarify step.
                lock (chineseDeviceTypeLocker)
                    result = chineseDeviceType;
                return result;
            }
            set
            {
                // Setting and clarifying happen under one lock, so no other thread sees the
                // ambiguous value between the two steps.
                lock (chineseDeviceTypeLocker)
                {
                    chineseDeviceType = value;
                    // For example, setting NT66F470 first stores it, then asks the camera for its
                    // model. If the camera reports B1720's model string, the value stays NT66F470
                    // because B1720 has no case in CamModelToChineseDeviceType.
                    ClarifyChineseDeviceTypeIfNeed();
                }
            }

        }



        /// <summary>
        /// Replaces an ambiguous or unknown machine type with one derived from the camera's
        /// reported model. If the model is unrecognised, the value falls back unchanged and the
        /// setter's equality check makes that a no-op.
        /// </summary>
        private void ClarifyChineseDeviceTypeIfNeed()
        {
            if (NeedClarifyChineseDeviceType(chineseDeviceType))
                chineseDeviceType = GetChineseDeviceTypeThroughRequest(chineseDeviceType);
        }

        /// <summary>
        /// Three machine types are shared by several models, and the sentinel means nothing is
        /// known yet. Only these trigger a network query.
        /// </summary>
        private bool NeedClarifyChineseDeviceType(VideoSource.DVS_MACHINE_TYPE chineseDeviceType)
        {
            switch (chineseDeviceType)
            {
                case VideoSource.DVS_MACHINE_TYPE.NT66F470:
                case VideoSource.DVS_MACHINE_TYPE.NT68F470:
                case VideoSource.DVS_MACHINE_TYPE.NT17F470:
                    return true;
                default:
                    // Any other defined type is treated as already specific, so no request is
                    // made.
                    return (int)chineseDeviceType == int.MinValue;
            }
        }

        /// <summary>
        /// defaultValue is returned when the model cannot be obtained or is not in the map. That
        /// keeps a failed request from changing the stored type.
        /// </summary>
        private VideoSource.DVS_MACHINE_TYPE GetChineseDeviceTypeThroughRequest(VideoSource.DVS_MACHINE_TYPE defaultValue)
        {
            // Passing NeedClarify's result suppresses publication of protocol-error and timeout
            // failures for ambiguous types; errors are never fully ignored here because
            // isIgnoringError is false.
            string model = GetCamModelThroughRequest(NeedClarifyChineseDeviceType(defaultValue), false);
            return CamModelToChineseDeviceType(model, defaultValue);
        }

        /// <summary>
        /// Builds the model string in two stages. A specific machine type maps directly to one
        /// model. Otherwise the B900DeviceType, the firmware version, the machine type and the
        /// channel count together pick the model. An empty string means the model could not be
        /// determined.
        /// </summary>
        private string CalculateCamModel()
        {
            string result;
            // This outer switch covers the machine types that identify a model on their own; every
            // other value, including the sentinel, falls to the DeviceType-based default branch.
            switch (ChineseDeviceType)
            {
                case VideoSource.DVS_MACHINE_TYPE.NT14B900:
                    {
                        result = B1710;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.BRTSERVER:
                    {
                        result = B2250;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.NT100MP:
                    {
                        result = B2710;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.NT40B900TN:
                    {
                        result = B2720;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.BRTINTERCOM:
                    {
                        result = DS03M;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.NT30B900MV:
                    {
                        result = B1710DM;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.NT10F450F:
                    {
                        result = B2710R;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.NT10B900CA:
                    {
                        result = B2710DM;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.NT283R:
                    {
                        result = B1710DR;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.NT883DB:
                    {
                        result = B2710DR;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.NT296MP:
                    {
                        result = B553;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.BRTMODEL6:
                    {
                        result = B8520;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.NT30B900RV:
                    {
                        result = B1210R;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.NT30B900DV:
                    {
                        result = B1210DM;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.NT31B900RV:
                    {
                        result = B1710RV;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.NT31B900RVF:
                    {
                        result = B2720RV;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.NT27SF470F:
                    {
                        result = B2720RVZ;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.NT37B900DMMV:
                    {
                        result = B2720DV;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.NT27B900F:
                    {
                        result = B2720DVZ;
                        break;
                    }
                case VideoSource.DVS_MACHINE_TYPE.NT31B900DV:
                    {
                        result = B1710DV;
                        break;
                    }
                default:
                    // Fallback for machine types that are not specific: the hardware family in
                    // DeviceType narrows the choice, with firmware or machine type as the
                    // tie-breaker.
                    switch (DeviceType)
                    {
                        case Peldatro.Camera.B900DeviceType._1010:
                            // An existing DS03M model is kept rather than overwritten with the
                            // generic B9xx, so a model set earlier survives recomputation.
                            if (_camModel == DS03M)
                                result = DS03M;
                            else
                                result = B9xx;
                            break;
                        case Peldatro.Camera.B900DeviceType._1011:
                            // Certain exact firmware versions mark the B107X variant within this
                            // device type; any other comparable version gives the generic B10xx.
                            try
                            {
                                if (FirmwareVersion == new b900FirmwareVersion("2.3.0.9.0.0") ||
                                    FirmwareVersion == new b900FirmwareVersion("2.3.1.2.0.6") ||
                                    FirmwareVersion == new b900FirmwareVersion("2.3.1.0.0.5"))
                                {
                                    result = B107X;
                                }
                                else
                                {
                                    result = B10xx;
                                }
                            }
                            catch (FirmwareIsNotComparableException incompatibleException)
                            {
                                // If the firmware cannot be compared, the error is published and
                                // the generic model is chosen, so the method still returns a
                                // usable value. The same pattern repeats for _2490 and _2480.
                                ExceptionManager.Publish(new GetCamModelException(conString));
                                result = B10xx;
                            }
                            break;
                        case Peldatro.Camera.B900DeviceType._2481:
                            result = B2_980F;
                            break;
                        case Peldatro.Camera.B900DeviceType._2490:
                            try
                            {
                                if (FirmwareVersion == new b900FirmwareVersion("2.3.1.2.0.8"))
                                {
                                    result = B1720;
                                }
                                else
                                {
                                    result = B2_920;
                                }
                            }
                            catch (FirmwareIsNotComparableException incompatibleException)
                            {
                                ExceptionManager.Publish(new GetCamModelException(conString));
                                result = B2_920;
                            }
                            break;
                        case Peldatro.Camera.B900DeviceType._1085:
                            // Within _1085 the machine type decides the model; an unlisted machine
                            // type gives an empty result.
                            if (ChineseDeviceType == VideoSource.DVS_MACHINE_TYPE.BRTIPSDK)
                                result = B501C;
                            else if (ChineseDeviceType == VideoSource.DVS_MACHINE_TYPE.BRT1103HD)
                                result = B502H;
                            else if (ChineseDeviceType == VideoSource.DVS_MACHINE_TYPE.NT22101)
                                result = B504C;
                            else
                                result = string.Empty;
                            break;
                        case Peldatro.Camera.B900DeviceType._1090:
                            // The channel count splits one machine type into two models. For
                            // example, BRT1200H with 8 channels gives B1018, and with 4 channels
                            // gives B1011. The channel test must come first, because the plain
                            // BRT1200H test would otherwise catch both.
                            if (ChineseDeviceType == VideoSource.DVS_MACHINE_TYPE.BRT1200H && ChannelNum > 5)
                                result = B1018;
                            else if (ChineseDeviceType == VideoSource.DVS_MACHINE_TYPE.BRT1200H)
                                result = B1011;
                            else if (ChineseDeviceType == VideoSource.DVS_MACHINE_TYPE.BRT1200HD)
                                result = B1012;
                            else if (ChineseDeviceType == VideoSource.DVS_MACHINE_TYPE.NT321309)
                                result = B1014;
                            else
                                result = string.Empty;
                            break;
                        case Peldatro.Camera.B900DeviceType._130:
                            result = B130;
                            break;
                        case Peldatro.Camera.B900DeviceType._2480:
                            try
                            {
                                if (FirmwareVersion == new b900FirmwareVersion("2.3.1.2.0.6") ||
                                    FirmwareVersion == new b900FirmwareVersion("2.3.1.2.0.160"))
                                {
                                    result = B2_970F;
                                }
                                else
                                {
                                    result = B2_970;
                                }
                            }
                            catch (FirmwareIsNotComparableException incompatibleException)
                            {
                                ExceptionManager.Publish(new GetCamModelException(conString));
                                result = B2_970;
                            }
                            break;
                        case Peldatro.Camera.B900DeviceType._30_1710:
                            // Determined by chineseDeviceType
                            if (((int)ChineseDeviceType).ContainsIn(new int[] { 
                                (int)VideoSource.DVS_MACHINE_TYPE.NT31B900RV}))
                            {
                                result = B1710RV;
                            }
                            else if (((int)ChineseDeviceType).ContainsIn(new int[] { 
                                (int)VideoSource.DVS_MACHINE_TYPE.NT31B900DV}))
                            {
                                result = B1710DV;
                            }
                            else if (((int)ChineseDeviceType).ContainsIn(new int[] { 
                                (int)VideoSource.DVS_MACHINE_TYPE.NT30B900MV}))
                            {
                                result = B1710DM;
                            }
                            else if (((int)ChineseDeviceType).ContainsIn(new int[] { 
                                (int)VideoSource.DVS_MACHINE_TYPE.NT14B900}))
                            {
                                result = B1710;
                            }
                            else
                            {
                                result = string.Empty;
                            }
                            break;
                        default:
                            {
                                //Cannot determine
                                result = string.Empty;
                                break;
                            }
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Reverse of CalculateCamModel: turns the stored model string back into a machine type.
        /// Several models share one type; for example, B107X and B10xx both become NT64. B2_980F,
        /// B1720 and B2_920 become NT66F470, which NeedClarifyChineseDeviceType treats as
        /// ambiguous. So going from model to type and back does not always return the same model.
        /// </summary>
        private VideoSource.DVS_MACHINE_TYPE CalculateChineseDeviceType()
        {
            switch (_camModel)
            {
                case B1210R:
                    return VideoSource.DVS_MACHINE_TYPE.NT30B900RV;
                case B1210DM:
                    return VideoSource.DVS_MACHINE_TYPE.NT30B900DV;
                case B1710:
                    return VideoSource.DVS_MACHINE_TYPE.NT14B900;
                case B1710DM:
                    return VideoSource.DVS_MACHINE_TYPE.NT30B900MV;
                case B1710DR:
                    return VideoSource.DVS_MACHINE_TYPE.NT283R;
                case B1710DV:
                    return VideoSource.DVS_MACHINE_TYPE.NT31B900DV;
                case B1710RV:
                    return VideoSource.DVS_MACHINE_TYPE.NT31B900RV;
                case B2250:
                    return VideoSource.DVS_MACHINE_TYPE.BRTSERVER;
                case B2710:
                    return VideoSource.DVS_MACHINE_TYPE.NT100MP;
                case B2710R:
                    return VideoSource.DVS_MACHINE_TYPE.NT10F450F;
                case B2710DM:
                    return VideoSource.DVS_MACHINE_TYPE.NT10B900CA;
                case B2710DR:
                    return VideoSource.DVS_MACHINE_TYPE.NT883DB;
                case B2720:
                    return VideoSource.DVS_MACHINE_TYPE.NT40B900TN;
                case B2720RV:
                    return VideoSource.DVS_MACHINE_TYPE.NT31B900RVF;
                case B2720RVZ:
                    return VideoSource.DVS_MACHINE_TYPE.NT27SF470F;
                case B2720DV:
                    return VideoSource.DVS_MACHINE_TYPE.NT37B900DMMV;
                case B2720DVZ:
                    return VideoSource.DVS_MACHINE_TYPE.NT27B900F;
                case B553:
                    return VideoSource.DVS_MACHINE_TYPE.NT296MP;
                case B8520:
                    return VideoSource.DVS_MACHINE_TYPE.BRTMODEL6;
                case DS03M:
                // Besides the DS03M constant, the literal intercom names are also accepted, so
                // model strings written in either form map to the intercom type.
                case "DS03M":
                case "DS03MP":
                    return VideoSource.DVS_MACHINE_TYPE.BRTINTERCOM;
                case B107X:
                case B10xx:
                    return VideoSource.DVS_MACHINE_TYPE.NT64;
                case B2_980F:
                case B1720:
                case B2_920:
                    return VideoSource.DVS_MACHINE_TYPE.NT66F470;
                case B501C:
                    return VideoSource.DVS_MACHINE_TYPE.BRTIPSDK;
                case B502H:
                    return VideoSource.DVS_MACHINE_TYPE.BRT1103HD;
                case B504C:
                    return VideoSource.DVS_MACHINE_TYPE.NT22101;
                case B1018:
                case B1011:
                    return VideoSource.DVS_MACHINE_TYPE.BRT1200H;
                case B1012:
                    return VideoSource.DVS_MACHINE_TYPE.BRT1200HD;
                case B1014:
                    return VideoSource.DVS_MACHINE_TYPE.NT321309;
                case B130:
                    return VideoSource.DVS_MACHINE_TYPE.NT68F470;
                case B2_970F:
                case B2_970:
                    return VideoSource.DVS_MACHINE_TYPE.NT67F470;
                // Models with no case here, such as B9xx or an empty model, produce the unknown
                // sentinel.
                default:
                    return (VideoSource.DVS_MACHINE_TYPE)int.MinValue;
            }
        }

        /// <summary>
        /// Get DvsType by _camModel
        /// </summary>
        /// <param name="defaultValue">Specify the Chinese type if you cannot get it</param>
        private VideoSource.DVS_MACHINE_TYPE CamModelToChineseDeviceType(string model, VideoSource.DVS_MACHINE_TYPE defaultValue)
        {
            // Maps a model string reported by the camera to a machine type. It covers only models
            // whose machine type is unique, so the ambiguous families return defaultValue.
            string keyModel = model;
            switch (keyModel)
            {
                case B1710:
                    {
                        return VideoSource.DVS_MACHINE_TYPE.NT14B900;
                    }
                case B2250:
                    {
                        return VideoSource.DVS_MACHINE_TYPE.BRTSERVER;
                    }
                case B2720:
                    {
                        return VideoSource.DVS_MACHINE_TYPE.NT40B900TN;
                    }
                case DS03M:
                case "DS03M":
                case "DS03MP":
                    {
                        return VideoSource.DVS_MACHINE_TYPE.BRTINTERCOM;
                    }
                case B1710DM:
                    {
                        return VideoSource.DVS_MACHINE_TYPE.NT30B900MV;
                    }
                case B2710R:
                    {
                        return VideoSource.DVS_MACHINE_TYPE.NT10F450F;
                    }
                case B2710DM:
                    {
                        return VideoSource.DVS_MACHINE_TYPE.NT10B900CA;
                    }
                case B1710DR:
                    {
                        return VideoSource.DVS_MACHINE_TYPE.NT283R;
                    }
                case B2710DR:
                    {
                        return VideoSource.DVS_MACHINE_TYPE.NT883DB;
                    }
                case B553:
                    {
                        return VideoSource.DVS_MACHINE_TYPE.NT296MP;
                    }
                case B8520:
                    {
                        return VideoSource.DVS_MACHINE_TYPE.BRTMODEL6;
                    }
                case B1210R:
                    {
                        return VideoSource.DVS_MACHINE_TYPE.NT30B900RV;
                    }
                case B1210DM:
                    {
                        return VideoSource.DVS_MACHINE_TYPE.NT30B900DV;
                    }
                case B1710RV:
                    {
                        return VideoSource.DVS_MACHINE_TYPE.NT31B900RV;
                    }
                case B2720RV:
                    {
                        return VideoSource.DVS_MACHINE_TYPE.NT31B900RVF;
                    }
                case B2720RVZ:
                    {
                        return VideoSource.DVS_MACHINE_TYPE.NT27SF470F;
                    }
                case B2720DV:
                    {
                        return VideoSource.DVS_MACHINE_TYPE.NT37B900DMMV;
                    }
                case B2720DVZ:
                    {
                        return VideoSource.DVS_MACHINE_TYPE.NT27B900F;
                    }
                case B1710DV:
                    return VideoSource.DVS_MACHINE_TYPE.NT31B900DV;
                // An unrecognised or empty model returns the caller's default, so a failed lookup
                // leaves the type that was already known.
                default:
                    return defaultValue;
            }
        }

        /// <summary>
        /// On multi-channel devices each channel gets its own name through a -ch suffix;
        /// single-channel devices keep the name as given.
        /// </summary>
        public override string DeviceName
        {
            get
            {
                return base.DeviceName;
            }

            set
            {
                // A channelNum of 0 or 1 stores the name unchanged.
                if (channelNum <= 1)
                    base.DeviceName = value;
                else
                {
                    // The suffix uses the channel from the connection string. For example, channel
                    // 3 gives "-ch3".
                    string chString = @"-ch" + this.conString.channel;
                    // The suffix is appended only if the name does not already end with it. "Gate"
                    // on channel 3 becomes "Gate-ch3", and "Gate-ch3" stays as it is, so setting
                    // the name repeatedly does not stack suffixes.
                    base.DeviceName = value + ((value.Length > chString.Length && value.Substring(value.Length - chString.Length, chString.Length) == chString) ? "" : chString);
                }
            }
        }

        /// <summary>
        /// Series name shown for the camera. An explicitly set value always wins; otherwise it is
        /// derived from the intercom machine type or from DeviceType.
        /// </summary>
        public string DeviceSeries
        {
            get
            {
                // Any series assigned earlier, for example by a constructor for the B1710 machine
                // types, takes priority over the derived value.
                if (_deviceSeries != string.Empty)
                {
                    return _deviceSeries;
                }
                else
                {
                    // The intercom check comes before the DeviceType switch, so an intercom is
                    // reported as such whatever its DeviceType is.
                    if ((int)ChineseDeviceType == (int)VideoSource.DVS_MACHINE_TYPE.BRTINTERCOM)
                        return Intercom;

                    // Device types that share a family map to one series name; for example, _2490,
                    // _2480 and _2481 all report the B2 900 series.
                    switch (DeviceType)
                    {

                        case Peldatro.Camera.B900DeviceType._2490:
                        case Peldatro.Camera.B900DeviceType._2480:
                        case Peldatro.Camera.B900DeviceType._2481:
                            return b900Messages.B2_900_Series;
                        case Peldatro.Camera.B900DeviceType._1011:
                            return b900Messages.B1000_SeriesName;
                        case Peldatro.Camera.B900DeviceType._1090:
                            return b900Messages.B101x_Server;
                        case Peldatro.Camera.B900DeviceType._130:
                            return b900Messages.B130_SeriesName;
                        case Peldatro.Camera.B900DeviceType._1010:
                        case Peldatro.Camera.B900DeviceType._1085:
                            return b900Messages.B900_SeriesName;
                        // Device types without a series name fall back to the model string.
                        default:
                            return CamModel;
                    }
                }
            }
            set
            {
                lock (_deviceSeries)
                {
                    _deviceSeries = value;
                }
            }
        }

        /// <summary>
        /// Method form of the DeviceSeries setter, for callers that need a method rather than a
        /// property assignment.
        /// </summary>
        public void SetDeviceSeries(string deviceSeries)
        {
            DeviceSeries = deviceSeries;
        }

        /// <summary>
        /// Records the time of the user's last PTZ action and, when configured, delays the
        /// resumption of a tour after that action.
        /// </summary>
        public override DateTime UserPTZLastTimeAction
        {
            get
            {
                return base.UserPTZLastTimeAction;
            }
            set
            {
                // The timestamp is stored first; the timer restart below only runs when all three
                // conditions hold.
                base.UserPTZLastTimeAction = value;
                // Restarting requires a PTZ event action, a positive PauseIfTourStoped, and a
                // TourStarted value other than -1.
                if (ActionOnPTZEvent != null)
                    if (ActionOnPTZEvent.PauseIfTourStoped > 0)
                        if (this.TourStarted != -1)
                        {
                            PTZ_Timer.Stop();
                            // PauseIfTourStoped is given in seconds and multiplied by 1000 for the
                            // timer. For example, 30 gives 30000 ms. The Stop/Start pair restarts
                            // the countdown from now on every user action.
                            PTZ_Timer.Interval = ActionOnPTZEvent.PauseIfTourStoped * 1000;
                            PTZ_Timer.Start();
                        }
            }
        }



        #endregion
        #region Camera state methods -- FPS
        public override int FPS
        {
            get
            {
                // Takes the frame rate measured from the stream and truncates it to an integer.
                return (int)streamInfo.RealVideoFps10;
            }
        }

        /// <summary>
        /// Only two formats are ever reported: H.264, or MPEG4 for everything else. That includes
        /// the MJPEG value the constructor assigns.
        /// </summary>
        protected override VideoSource.StreamFormat VideoFormat
        {
            get
            {
                // H.264 where the stream's frames (ChStreamCallback) or the video settings name it
                return streamInfo.VideoFormat == VideoSource.StreamFormat.H264 ? VideoSource.StreamFormat.H264 : VideoSource.StreamFormat.MPEG4;
            }
        }
        #endregion






        /// <summary>
        /// Base constructor. It sets up PTZ control, the camera type, the supported features and
        /// the default image options, then requests SDK IDs. The discovery constructor chains to
        /// it.
        /// </summary>
        public B900Cam()
        {
            _ptzCtrl = new PTZ(this);
            _type = CamType.B900;
            this.networkSettings.CameraSeries = CamType.B900;
            this.isSensorSupport = true;
            this.isMotionDetectorSupport = true;
            // Evaluates the NetClientStartup singleton so it exists before GetID is called below;
            // the GetType result itself is discarded.
            NetClientStartup.instance.GetType();
            _connectedStatus = false;
            // Default image options must be in place before any image settings are read or
            // written.
            InitDefaultImageOptions();
            // MJPEG is the initial format until the stream reports otherwise; VideoFormat reports
            // it as MPEG4.
            this.streamInfo.VideoFormat = VideoSource.StreamFormat.MJPEG;
            // At this point the machine type is still the sentinel, so the reboot interval is the
            // one for an unknown type until a real type is assigned.
            _rebootInterval = SetRebootInterval(chineseDeviceType);
            // Every instance gets its own logon and channel IDs from the SDK startup object.
            CreateSDKChannelId();
        }



        /// <summary>
        /// Builds a camera for one channel from a discovered device. It copies the addresses and
        /// ports into both conString and NetworkSettings, then sets the machine type, which derives
        /// the model string.
        /// </summary>
        public B900Cam(DeviceInfo camInfo, uint channel)
            : this()
        {
            // The data port and the web port from discovery become the SDK port and the HTTP port
            // respectively.
            this.conString.ip = camInfo.IPAddress;
            this.conString.port = (ushort)camInfo.DataPort;
            this.conString.HttpPort = (ushort)camInfo.WebPort;
            this.conString.channel = channel;
            // The channel count is set before the name and the machine type, so the -ch suffix
            // logic and CalculateCamModel's channel test both see it.
            this.ChannelNum = (ushort)camInfo.ChannelTotal;
            // Uses the DeviceName setter, so on a multi-channel device the name gets the -ch
            // suffix for this channel.
            DeviceName = camInfo.Name;
            this.MacAddress = camInfo.MacAddress;
            // These three machine types are given the B1710 series name explicitly, so the
            // DeviceSeries getter returns it instead of deriving a value.
            if (((int)camInfo.DvsType).ContainsIn(new int[] { 
                (int)VideoSource.DVS_MACHINE_TYPE.NT31B900DV,
                (int)VideoSource.DVS_MACHINE_TYPE.NT30B900MV,
                (int)VideoSource.DVS_MACHINE_TYPE.NT31B900RV}))
            {
                DeviceSeries = B1710SeriesName;
            }
            else if (((int)camInfo.DvsType).ContainsIn(new int[] { 
                (int)VideoSource.DVS_MACHINE_TYPE.BIO_CERTIFICATEINFO}))
            {
                // BIO_CERTIFICATEINFO is rewritten to BRT1200H in the caller's DeviceInfo before
                // it is stored, so the model lookup treats it as that server type.
                camInfo.DvsType = VideoSource.DVS_MACHINE_TYPE.BRT1200H;
            }
            // Goes through the private setter: an undefined type becomes the sentinel, and the
            // reboot interval and model are recomputed. No HTTP clarification runs here, because
            // only the public setter clarifies.
            chineseDeviceType = camInfo.DvsType;

            this.NetworkSettings.conString.ip = camInfo.IPAddress;
            this.NetworkSettings.conString.channel = channel;
            this.NetworkSettings.conString.HttpPort = (ushort)camInfo.WebPort;
            this.NetworkSettings.conString.port = (ushort)camInfo.DataPort;
            this.NetworkSettings.Mask = camInfo.Mask;
            this.NetworkSettings.WebPort = (ushort)camInfo.WebPort;
            this.NetworkSettings.Gateway = camInfo.Gateway;
            this.NetworkSettings.DNS = camInfo.DNS;
            this.NetworkSettings.Port = (ushort)camInfo.DataPort;
            this.NetworkSettings.CameraName = camInfo.Name;
            this.NetworkSettings.MACAddress = camInfo.MacAddress;
            this.NetworkSettings.MulticastIP = camInfo.MulticastIPAddress;
            this.NetworkSettings.MulticastPort = (ushort)camInfo.MulticastPort;

            // The device ID from discovery becomes the camera ID.
            this.CamID = camInfo.DeviceID;
            // Requests another pair of SDK IDs, replacing the ones set by the chained constructor.
            CreateSDKChannelId();
        }






        /// <summary>
        /// Rebuilds a camera from saved connection data and network settings. It does not chain to
        /// the parameterless constructor, so only field initialisers and the assignments here run.
        /// </summary>
        public B900Cam(VideoSource.ConString conString, uint channelNum, VideoSource.DVS_MACHINE_TYPE deviceType, Peldatro.Camera.CameraNetworkSettings networkSettings, int deviceID)
        {
            // The given connection string object is stored as it is and becomes this camera's
            // connection data.
            this.conString = conString;
            this.channelNum = channelNum;
            // The name comes from the saved settings and still passes through the DeviceName
            // suffix rule.
            DeviceName = networkSettings.CameraName;
            // The same B1710 series and BIO_CERTIFICATEINFO handling as the discovery constructor,
            // applied to the deviceType parameter.
            if (((int)deviceType).ContainsIn(new int[] { 
                (int)VideoSource.DVS_MACHINE_TYPE.NT31B900DV,
                (int)VideoSource.DVS_MACHINE_TYPE.NT30B900MV,
                (int)VideoSource.DVS_MACHINE_TYPE.NT31B900RV }))
            {
                DeviceSeries = B1710SeriesName;
            }
            else if (((int)deviceType).ContainsIn(new int[]{ 
                (int)VideoSource.DVS_MACHINE_TYPE.BIO_CERTIFICATEINFO }))
            {
                // The rewrite is local to this constructor; the caller's value is not changed.
                deviceType = VideoSource.DVS_MACHINE_TYPE.BRT1200H;
            }
            else if (((int)deviceType).ContainsIn(new int[]{ 
                (int)VideoSource.DVS_MACHINE_TYPE.BRTINTERCOM}))
            {
                chineseDeviceType = deviceType;
            }
            // The private setter recomputes the reboot interval and the model for the final type.
            chineseDeviceType = deviceType;
            this.MacAddress = networkSettings.MACAddress;
            // The whole settings object is taken over as this camera's network settings.
            this.NetworkSettings = networkSettings;
            // The model stored in the settings overwrites the one computed just above, so a saved
            // model wins over the derived one.
            _camModel = this.NetworkSettings.CameraModel;
            this.CamID = deviceID;
            // Fresh SDK IDs are requested for the restored instance.
            CreateSDKChannelId();
        }
 
        /// <summary>
        /// Gives the instance two separate IDs, one for the logon and one for the opened channel.
        /// </summary>
        private void CreateSDKChannelId()
        {
            logonId = NetClientStartup.GetID();
            openChannelId = NetClientStartup.GetID();
        }

        #region B900Cam fields

        /// <summary>
        /// Native logon and channel handles; IntPtr.Zero means not logged on or not open. They are
        /// NonSerialized because handles are meaningless after deserialization.
        /// </summary>
        [NonSerialized]
        IntPtr _hLogon = IntPtr.Zero;
        [NonSerialized]
        IntPtr _hOpenChannel = IntPtr.Zero;
        #endregion
        #region Connect-Disconnect
        [NonSerialized]
        System.Runtime.InteropServices.GCHandle GCchStreamCallBack = new System.Runtime.InteropServices.GCHandle();  // expected global (class-level) to prevent Garbage Collection
        /// <summary>
        /// Starts signalled, so the first connect attempt passes at once and later attempts wait
        /// until it is set again.
        /// </summary>
        [NonSerialized]
        AutoResetEvent connectEvent = new AutoResetEvent(true);

        /// <summary>
        /// After deserialization, NonSerialized fields are null. This restores the connect event in
        /// the signalled state so that connecting still works.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void RestoreConnectEvent(System.Runtime.Serialization.StreamingContext context)
        {
            connectEvent = new AutoResetEvent(true);
        }
        #endregion
        #region DeviceInformation
        /// <summary>
        /// Resolution starts at 0 by 0 until the camera reports one.
        /// </summary>
        [NonSerialized]
        private VideoResolution camResolution = new VideoResolution(0, 0);
        #endregion
        #region Video Streaming
        /// <summary>
        /// Starts signalled, so the first video-stream request does not wait.
        /// </summary>
        [NonSerialized]
        AutoResetEvent getVideoStreamEvent = new AutoResetEvent(true);
        /// <summary>
        /// Shared stream state that the FPS, VideoFormat and StreamInfo properties read.
        /// </summary>
        [NonSerialized]
        private Peldatro.CameraStream.StreamInfo streamInfo = new Peldatro.CameraStream.StreamInfo();
        #endregion
        #region ImageOptions
        /// <summary>
        /// Preset image option sets for the different model families; the values are used as they
        /// are.
        /// </summary>
        [NonSerialized]
        VideoSource.ImageOptions DefaultImageSet = new ImageOptions(50, 0, 55, 74);
        [NonSerialized]
        VideoSource.ImageOptions Default3512ImageSet = new ImageOptions(67, 50, 70, 42);
        [NonSerialized]
        VideoSource.ImageOptions DefaultServerImageSet = new ImageOptions(50, 50, 51, 59);
        [NonSerialized]
        VideoSource.ImageOptions DefaultB2970ImageSet = new ImageOptions(58, 0, 66, 57);
        [NonSerialized]
        VideoSource.ImageOptions DefaultB1720ImageSet = new b900ImageOptions(51, 51, 51, 51, 51, 51, 51, 0, true, true, 50);
        /// <summary>
        /// Image option holders for megapixel and B130 models, created with their own defaults.
        /// </summary>
        [NonSerialized]
        b900ImageOptions MegaDefaultImageSet = new b900ImageOptions();
        [NonSerialized]
        B130ImageOptions B130DefaultImageSet = new B130ImageOptions();
        /// <summary>
        /// Marks which of the two video streams is in use; the main stream is selected by default.
        /// </summary>
        private bool isMainVideoStreamUsed = true;
        [NonSerialized]
        B130ImageOptions b130ImageOpt = new B130ImageOptions();
        #endregion
        #region GetCamTitle
        /// <summary>
        /// Holds model-specific parameters, including the title that CameraTitle returns.
        /// </summary>
        private CameraTypeSpecificParameters cameraSpecificParam = new CameraTypeSpecificParameters();
        /// <summary>
        /// Marks whether the title is drawn by the camera hardware; on by default.
        /// </summary>
        bool isHardwareTitleUsing = true;
        #endregion

        #region Records search
        /// <summary>
        /// State for searching recorded files. The found file names collect here, and the time
        /// fields start at DateTime.MinValue until a search sets them.
        /// </summary>
        private List<string> foundFiles = new List<string>();
        private string fileFilter = "";
        private int fileType = 2;
        private int newType = 2;
        private DateTime startTime = DateTime.MinValue;
        private DateTime curTime = DateTime.MinValue;
        private DateTime fileTime = DateTime.MinValue;
        private List<string> singleStreamFiles = new List<string>();
        /// <summary>
        /// Parses timestamps of the form "month day, year hour:minutes:seconds": one- or two-digit
        /// fields, a comma after the day and a four-digit year. The named groups let callers read
        /// each part by name.
        /// </summary>
        private static Regex datetimeTemplate = new Regex(@"^(?<month>\d{1,2})\s(?<day>\d{1,2})\,\s(?<year>\d{4})\s*(?<hour>\d{1,2}):(?<minutes>\d{1,2}):(?<seconds>\d{1,2})*", RegexOptions.Compiled);
        #endregion

        #region Reboot
        /// <summary>
        /// Holds the stream state from before a reboot, so it can be compared or restored
        /// afterwards; it starts as Stopped.
        /// </summary>
        private StreamState videoStreamStateBeforeReboot = StreamState.Stopped;
        private int maxNumberOfCallsRebootTimerMethod = 15;
        #endregion

        #region Additional

        /// <summary>
        /// Returns an empty title when no model-specific parameters are set.
        /// </summary>
        public override string CameraTitle
        {
            get
            {
                if (cameraSpecificParam != null)
                    return cameraSpecificParam.Title;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Exposes the same stream info object that this class updates, not a copy.
        /// </summary>
        public override Peldatro.CameraStream.StreamInfo StreamInfo
        {
            get
            {
                return streamInfo;
            }
        }




        #endregion
    }
}
