/*
 * Turns an RTSP session into the frame stream that the WebSource base class expects. The
 * constructor opens an RTSPStream, finding the RTSP port over HTTP when it is not configured, and
 * copies whatever format data the stream already knows into streamInfo. WorkerThread polls the
 * stream for video frames at an adaptive interval, works out each frame's type, puts SPS/PPS in
 * front of intra frames and passes accepted frames to OnNewFrame. Audio goes through a second
 * thread, started once an audio format is known, which wakes on a semaphore handed to the stream.
 * Both threads share lastDeletedTimeStamp, guarded by an AutoResetEvent: after a queue clear or a
 * bad frame, frames are dropped until the next intra frame, and then a zero-length Dropped marker
 * is emitted. A ping timer disposes the stream and signals stop when no frame has been read within
 * the video-lost timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Timers;
using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.Camera;
using Peldatro.CameraStream;
using Peldatro.RTSP;
using Peldatro.ApplicationEnviroment;
using Peldatro.FFmpegWrapper;
using Peldatro.AudioVideoFormats.H265;
using RtpFrameReceiveDelegate = Peldatro.RTSP.RTSPStream.RtpFrameReceiveDelegate;
using QueueClearedHandler = Peldatro.RTSP.RTSPStream.QueueClearedHandler;

namespace Peldatro.WebSourceView
{
    /// <summary>
    /// The public constructor opens the RTSP session at once; Start then begins playback, and Stop
    /// or Dispose tear down the stream and the audio thread. The parameterless constructor opens
    /// nothing, so the stream-backed members stay in their null-stream state.
    /// </summary>
    public class RTSPSource : WebSource
    {
        /// <summary>
        /// Main logger for connection, drop and timeout messages.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Separate named logger used only for the per-frame accept messages, so that very frequent
        /// output can be switched on without raising the level of the main logger.
        /// </summary>
        private static readonly ILog log_frame = LogManager.GetLogger("Peldatro.WebSourceView.RTSPSource_frame");

        /// <summary>
        /// Signature of FrameHeaderExtensionArrival, raised on the worker thread with the RTP frame
        /// whose header extension was present.
        /// </summary>
        public delegate void RTPFrameEventHandler(object sender, RTPFrame frame);

        /// <summary>
        /// Кол-во запущеных процессов записи состояния потока
        /// </summary>
        public static int OnCameraStreamStateChangedThreadCount = 0;
        /// <summary>
        /// Кол-во запущеных процессов проверки получения видеокадров
        /// </summary>
        public static int PingTimerElapsedCount = 0;

        /// <summary>
        /// Backing field of FrameHeaderExtensionArrival; WorkerThread invokes it only for complete,
        /// accepted frames whose HeaderExtensionLength is not -1.
        /// </summary>
        private RTPFrameEventHandler frameHeaderExtensionArrivalHandler;
        /// <summary>
        /// Used as a mutex around lastDeletedTimeStamp and the drop counters, not as a signal. It
        /// starts signalled, so the first WaitOne succeeds, and every successful WaitOne must be
        /// followed by Set. The queue-cleared handler waits on it with no timeout, while the worker
        /// thread only tries it with a zero timeout, so the worker never blocks here.
        /// </summary>
        private AutoResetEvent isIntraFrameReceivedSyncEvent = new AutoResetEvent(true);
        /// <summary>
        /// RTP timestamp of the most recently discarded video frame. Non-zero means a resync is
        /// pending: video frames other than newer intra frames are dropped, and so is all audio. It
        /// goes back to zero after the Dropped marker has been emitted.
        /// </summary>
        private uint lastDeletedTimeStamp;

        /// <summary>
        /// Тип потока RTSP
        /// </summary>
        protected RTSPStream rtspStream;
        /// <summary>
        /// The RTCP and GET_PARAMETER settings are kept here so OpenStream can apply them to a new
        /// stream; their setters also push changes to a stream that is already open.
        /// </summary>
        protected bool rtcpSendEnabled;
        protected int rtcpSendInterval;
        protected int getParameterSendInterval;
        protected string getParameterSendData = "";
        private GetParameterSendDelegate getParameterSendHandler;
        private GetParameterReceiveDelegate getParameterReceiveHandler;
        private RTSPStream.RtpFrameReceiveDelegate rtpFrameReceiveHandler;
        /// <summary>
        /// Created in OpenStream with an initial count of 0 and handed to the RTSPStream. The audio
        /// thread waits on it once before each GetCompleteAudioFrame call, and disposes it and sets
        /// it to null when it exits.
        /// </summary>
        private SemaphoreSlim audioIncomeSemaphore;
        /// <summary>
        /// Created lazily by WorkerThread the first time the stream reports an audio format; being
        /// non-null afterwards prevents a second start. Dispose joins or aborts it.
        /// </summary>
        private Thread audioWorkerThread;
        /// <summary>
        /// Maximum semaphore count. Dispose also compares against it so that waking the audio
        /// thread never releases past the limit, which would make SemaphoreSlim.Release throw.
        /// </summary>
        private int audioIncomeSemaphoreMaxCount = 1000;
        /// <summary>
        /// Target milliseconds between polls after a frame is accepted, minus the time spent
        /// processing it. It is set from the frame rate at worker start and shrunk by repeated
        /// queue clears.
        /// </summary>
        private int interVideoFrameSpacing;
        /// <summary>
        /// Poll interval used when no frame was available: one sixth of the spacing, at least 1 ms.
        /// </summary>
        private int interVideoFrameSpacingMin;  
        /// <summary>
        /// Counts queue-clear events while the spacing is above 2 ms; on every sixth event the
        /// spacing is shrunk and the count resets.
        /// </summary>
        private int queueClearedCount;
        /// <summary>
        /// Remembered so that a stream opened later by OpenStream starts accumulating statistics
        /// too.
        /// </summary>
        private bool isRtspStatisticAccumulation;
        /// <summary>
        /// Becomes true only after the NotConnected state callback has run on the thread pool.
        /// Until then every video and audio frame is dropped. It is volatile because it is written
        /// by the pool thread and read by both worker threads.
        /// </summary>
        private volatile bool isStreamStartedMessageSended;

        /// <summary>
        /// The lazily parsed H.265 parameter sets. Each has a failure flag, so that a payload that
        /// fails to parse is attempted only once and reported only once.
        /// </summary>
        private H265PicParameterSet _h265PicParameterSet;
        private bool ish265PicParameterSetFailure;
        private H265SeqParameterSet _h265SeqParameterSet;
        private bool ish265SeqParameterSetFailure;
        /// <summary>
        /// Number of video frames whose type could not be determined. It is logged as one warning
        /// when the next typed frame arrives, and again in Dispose, and then cleared.
        /// </summary>
        private int unknownTypeVideoFramesTotal;

        /// <summary>
        /// Время ожидания отсутствия кадров от потока, после которого цикл извлечения кадров останавливается
        /// </summary>
        protected int videoLostTimeoutBeforePause;

        /// <summary>
        /// Событие возникает во время чтения ответа при получении заголовка LastFrame/TimeStampRange
        /// </summary>
        public event RTPFrameEventHandler FrameHeaderExtensionArrival
        {
            // Lock-free subscribe: the current delegate is read, a combined delegate is built, and
            // CompareExchange installs it only if the field still holds the value that was read.
            // If another thread changed the field in between, the loop retries with the newer
            // value, so no concurrent subscription is lost.
            add
            {
                RTPFrameEventHandler revised;
                RTPFrameEventHandler handler = frameHeaderExtensionArrivalHandler;

                do
                {
                    revised = handler;
                    handler = System.Threading.Interlocked.CompareExchange<RTPFrameEventHandler
                        >(ref frameHeaderExtensionArrivalHandler, (RTPFrameEventHandler)Delegate.Combine(revised, value), revised);
                }
                while (handler != revised);
            }
            // Same compare-and-swap loop as add, using Delegate.Remove; removing a handler that is
            // not subscribed leaves the field unchanged and the loop ends after one pass.
            remove
            {
                RTPFrameEventHandler revised;
                RTPFrameEventHandler handler = frameHeaderExtensionArrivalHandler;

                do
                {
                    revised = handler;
                    handler = System.Threading.Interlocked.CompareExchange<RTPFrameEventHandler
                        >(ref frameHeaderExtensionArrivalHandler, (RTPFrameEventHandler)Delegate.Remove(revised, value), revised);
                }
                while (handler != revised);
            }
        }

        /// <summary>
        /// Local endpoint of the RTSP control session, or null while no stream is open.
        /// </summary>
        public IPEndPoint RtspSessionLocalEndPoint
        {
            get
            {
                if (rtspStream == null)
                    return null;

                return rtspStream.RtspSessionLocalEndPoint;
            }
        }

        /// <summary>
        /// Имя параметра в HTTP ответе устройства, содержащего номер RTSP порта (по умолчанию RtspPort)
        /// Может быть переопределено в дочерних классах
        /// Пустое значение отключает процедуру авто детектирования RTSP порта  
        /// </summary>
        protected virtual string RtspPortParamName
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// URL строка для определения RTSP порта (если не равна "" и RtspPortParamName != "")
        /// </summary>
        protected virtual string RtspPortRequestString
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Включить отправку RTCP пакетов
        /// </summary>
        public bool RTCPSendEnabled
        {
            get
            {
                return rtcpSendEnabled;
            }
            // Stores the value for later streams and forwards it to the current one, if any.
            set
            {
                rtcpSendEnabled = value;

                if (rtspStream != null)
                    rtspStream.RTCPSendEnabled = rtcpSendEnabled;
            }
        }

        /// <summary>
        /// Интервал отправки RTCP пакетов
        /// </summary>
        public int RTCPSendInterval
        {
            get
            {
                return rtcpSendInterval;
            }
            // Same store-and-forward pattern as RTCPSendEnabled.
            set
            {
                rtcpSendInterval = value;

                if (rtspStream != null)
                    rtspStream.RTCPSendInterval = rtcpSendInterval;
            }
        }

        public int GetParameterSendInterval
        {
            get { return getParameterSendInterval; }
            // Same store-and-forward pattern; OpenStream also copies this field to a newly created
            // stream.
            set
            {
                getParameterSendInterval = value; 

                if (rtspStream != null)
                    rtspStream.GetParameterSendInterval = getParameterSendInterval;
            }
        }

        public string GetParameterSendData
        {
            get { return getParameterSendData; }
            // Same store-and-forward pattern as GetParameterSendInterval.
            set
            {
                getParameterSendData = value; 

                if (rtspStream != null)
                    rtspStream.GetParameterSendData = getParameterSendData;
            }
        }

        /// <summary>
        /// Событие, возникющие при отправке сообщения GET_PARAMETER
        /// Доступно для чтения не ранее события RTSPSource StreamStartedResult
        /// </summary>
        public event GetParameterSendDelegate GetParameterSend
        {
            // Same compare-and-swap subscription loop as FrameHeaderExtensionArrival.
            add
            {
                GetParameterSendDelegate revised;
                GetParameterSendDelegate handler = getParameterSendHandler;

                do
                {
                    revised = handler;
                    handler = System.Threading.Interlocked.CompareExchange<GetParameterSendDelegate
                        >(ref getParameterSendHandler, (GetParameterSendDelegate)Delegate.Combine(revised, value), revised);
                }
                while (handler != revised);
            }
            remove
            {
                GetParameterSendDelegate revised;
                GetParameterSendDelegate handler = getParameterSendHandler;

                do
                {
                    revised = handler;
                    handler = System.Threading.Interlocked.CompareExchange<GetParameterSendDelegate
                        >(ref getParameterSendHandler, (GetParameterSendDelegate)Delegate.Remove(revised, value), revised);
                }
                while (handler != revised);
            }
        }

        /// <summary>
        /// Событие, возникющие при получении ответа на сообщения GET_PARAMETER
        /// Доступно для чтения не ранее события RTSPSource StreamStartedResult
        /// </summary>
        public event GetParameterReceiveDelegate GetParameterReceive
        {
            // Same compare-and-swap subscription loop as FrameHeaderExtensionArrival.
            add
            {
                GetParameterReceiveDelegate revised;
                GetParameterReceiveDelegate handler = getParameterReceiveHandler;

                do
                {
                    revised = handler;
                    handler = System.Threading.Interlocked.CompareExchange<GetParameterReceiveDelegate
                        >(ref getParameterReceiveHandler, (GetParameterReceiveDelegate)Delegate.Combine(revised, value), revised);
                }
                while (handler != revised);
            }
            remove
            {
                GetParameterReceiveDelegate revised;
                GetParameterReceiveDelegate handler = getParameterReceiveHandler;

                do
                {
                    revised = handler;
                    handler = System.Threading.Interlocked.CompareExchange<GetParameterReceiveDelegate
                        >(ref getParameterReceiveHandler, (GetParameterReceiveDelegate)Delegate.Remove(revised, value), revised);
                }
                while (handler != revised);
            }
        }

        /// <summary>
        /// Событие, возникющие при получении RTP пакета
        /// Доступно для чтения не ранее события RTSPSource StreamStartedResult
        /// </summary>
        public event RtpFrameReceiveDelegate RtpFrameReceive
        {
            // Same compare-and-swap subscription loop; handlers added here are called by
            // rtspStream_RtpFrameReceive for every frame the stream reports.
            add
            {
                RtpFrameReceiveDelegate revised;
                RtpFrameReceiveDelegate handler = rtpFrameReceiveHandler;

                do
                {
                    revised = handler;
                    handler = System.Threading.Interlocked.CompareExchange<RtpFrameReceiveDelegate
                        >(ref rtpFrameReceiveHandler, (RtpFrameReceiveDelegate)Delegate.Combine(revised, value), revised);
                }
                while (handler != revised);
            }
            remove
            {
                RtpFrameReceiveDelegate revised;
                RtpFrameReceiveDelegate handler = rtpFrameReceiveHandler;

                do
                {
                    revised = handler;
                    handler = System.Threading.Interlocked.CompareExchange<RtpFrameReceiveDelegate
                        >(ref rtpFrameReceiveHandler, (RtpFrameReceiveDelegate)Delegate.Remove(revised, value), revised);
                }
                while (handler != revised);
            }
        }

        /// <summary>
        /// The stream-backed properties below return a neutral value while rtspStream is null, that
        /// is before opening or after Stop or the ping timeout has released it: 0 for counts and
        /// rates, -1 for payload types, null for references.
        /// </summary>
        public override int VideoFrameRate
        {
            get
            {
                if (rtspStream == null)
                    return 0;
                else
                    return rtspStream.VideoFrameRate;
            }
        }

        public override int AudioBitrate
        {
            get
            {
                if (rtspStream == null)
                    return 0;
                else
                    return rtspStream.AudioBitrate;
            }
        }

        public override int VideoFrameQueueLength
        {
            get
            {
                if (rtspStream == null)
                    return 0;
                else
                    return rtspStream.VideoFrameQueueLength;
            }
        }

        public override int AudioFrameQueueLength
        {
            get
            {
                if (rtspStream == null)
                    return 0;
                else
                    return rtspStream.AudioFrameQueueLength;
            }
        }

        /// <summary>
        /// -1 rather than 0 marks no stream, since 0 can be a real RTP payload type.
        /// </summary>
        public int VideoPayloadType
        {
            get
            {
                if (rtspStream == null)
                    return -1;
                else
                    return rtspStream.VideoPayloadType;
            }
        }

        public int AudioPayloadType
        {
            get
            {
                if (rtspStream == null)
                    return -1;
                else
                    return rtspStream.AudioPayloadType;
            }
        }

        public int VideoPort
        {
            get
            {
                if (rtspStream == null)
                    return 0;
                else
                    return rtspStream.VideoPort;
            }
        }

        public int AudioPort
        {
            get
            {
                if (rtspStream == null)
                    return 0;
                else
                    return rtspStream.AudioPort;
            }
        }

        /// <summary>
        /// Live value from the stream; OpenStream copies it into streamInfo only when both
        /// dimensions are positive.
        /// </summary>
        public override VideoSource.VideoResolution Resolution
        {
            get
            {
                if (rtspStream == null)
                    return null;
                else
                    return rtspStream.Resolution;
            }
        }

        public RTSPStream.StreamStatistic RtspStreamStatistic
        {
            get
            {
                if (rtspStream == null)
                    return null;
                else
                    return rtspStream.Statistic;
            }
        }

        /// <summary>
        /// Parses the PPS from the SDP sprop content on first use and caches the result. It is
        /// retried on later calls only while the stream or its content is missing; after a parse
        /// failure the flag stops further attempts and the getter keeps returning null.
        /// ThreadAbortException is rethrown so that an abort is not recorded as a parse failure.
        /// </summary>
        protected H265PicParameterSet h265PicParameterSet
        {
            get
            {
                if (_h265PicParameterSet == null && ish265PicParameterSetFailure == false && rtspStream != null && rtspStream.Sprop_Pps_Content != null)
                {
                    try
                    {
                        _h265PicParameterSet = new H265PicParameterSet(rtspStream.Sprop_Pps_Content);
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        ish265PicParameterSetFailure = true;
                        ExceptionManager.Publish(new VideoExtraDataGetException("PPS", connectingParams, e));
                    }
                }
                return _h265PicParameterSet;
            }
        }

        /// <summary>
        /// Same lazy parse-once logic as h265PicParameterSet, for the SPS. SetVideoResolution takes
        /// the H.265 picture size from it.
        /// </summary>
        protected H265SeqParameterSet h265SeqParameterSet
        {
            get
            {
                if (_h265SeqParameterSet == null && ish265SeqParameterSetFailure == false && rtspStream != null && rtspStream.Sprop_Sps_Content != null)
                {
                    try
                    {
                        _h265SeqParameterSet = new H265SeqParameterSet(rtspStream.Sprop_Sps_Content);
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        ish265SeqParameterSetFailure = true;
                        ExceptionManager.Publish(new VideoExtraDataGetException("SPS", connectingParams, e));
                    }
                }
                return _h265SeqParameterSet;
            }
        }

        /// <summary>
        /// Opens the stream straight away; if opening throws, Dispose releases what was created so
        /// far before the exception reaches the caller.
        /// </summary>
        public RTSPSource(string endAddress, VideoSource.ConString connectingParams, CameraStream.StreamInfo streamInfo)
            : base(endAddress, connectingParams, streamInfo)
        {
            try
            {
                OpenStream();
            }
            catch (Exception)
            {
                Dispose();
                throw;
            }
        }

        public RTSPSource()
            : base()
        {
        }

        /// <summary>
        /// Инициализация потока со стороны источника (камеры)
        /// </summary>
        protected virtual void OpenStream()
        {
            // 0 means no port is configured and one must be discovered.
            int rtspPort = streamInfo.RtspPort;

            try
            {
                //если RTSP порт не задан в StreamInfo, то пытаемся определить его
                if (rtspPort == 0)
                {
                    // Discovery runs only when a derived class overrides both the request path and
                    // the parameter name; the base versions return "", so discovery is off by
                    // default.
                    if (RtspPortRequestString != "" && RtspPortParamName != "")
                    {
                        HttpWebRequest req = null;
                        try
                        {
                            // The camera is asked over HTTP at its IP plus the request path. The
                            // response body lines are keyed by lowercased parameter name, hence
                            // the ToLower on lookup.
                            req = HttpSource.GetWebRequest("http://" + connectingParams.ip + RtspPortRequestString, connectingParams, true, true);
                            CameraResponse resp = new CameraResponse(req, null, 0, true);

                            if (resp.BodyLines.ContainsKey(RtspPortParamName.ToLower()))
                            {
                                // A non-numeric value makes Convert.ToInt32 throw, and the catch
                                // below reports it as a failure to obtain the RTSP port.
                                rtspPort = Convert.ToInt32(resp.BodyLines[RtspPortParamName.ToLower()]);
                            }
                            else
                                throw new CameraParamsReceptionException(connectingParams, RtspPortParamName, "");

                        }
                        catch (ThreadAbortException) { }
                        catch (Exception e)
                        {
                            throw new CameraParamsReceptionException(connectingParams, "RTSP port", e, "");
                        }
                        finally
                        {
                            // The request is aborted on every path so its connection is released
                            // whether or not parsing succeeded.
                            if (req != null)
                                req.Abort();
                        }
                    }

                    // Covers both a failed lookup and a reply of 0: the stream is never created
                    // with port 0.
                    if (rtspPort == 0)
                        throw new CameraParamsReceptionException(connectingParams, "RTSP port", "");
                }

                // The semaphore must exist before the stream because the stream receives it in its
                // constructor.
                audioIncomeSemaphore = new SemaphoreSlim(0, audioIncomeSemaphoreMaxCount);
                rtspStream = new RTSPStream(connectingParams, rtspPort, source, streamInfo.TransportProtocolType, audioIncomeSemaphore);
                rtspStream.RTCPSendEnabled = rtcpSendEnabled;
                rtspStream.RTCPSendInterval = rtcpSendInterval;
                // Every handler attached here is detached again in Stop; the ping timeout path
                // detaches only QueueCleared before disposing.
                rtspStream.RtpFrameReceive += new RtpFrameReceiveDelegate(rtspStream_RtpFrameReceive);
                rtspStream.QueueCleared += new QueueClearedHandler(rtspStream_QueueCleared);
                rtspStream.GetParameterSendData = getParameterSendData;
                rtspStream.GetParameterSendInterval = getParameterSendInterval;
                rtspStream.GetParameterSend += new GetParameterSendDelegate(rtspSession_GetParameterSend);
                rtspStream.GetParameterReceive += new GetParameterReceiveDelegate(rtspSession_GetParameterReceive);
                // Honours a StartRtspStatisticAccumulation call made before the stream existed.
                if (isRtspStatisticAccumulation)
                    rtspStream.StartStatisticAccumulation();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                // Any creation failure is wrapped with the connection parameters so the caller
                // sees one exception type.
                throw new RtspSourceCreateException(connectingParams, e);
            }

            // Makes sure no caller is left with a source that has no stream.
            if (rtspStream == null)
            {
                throw new RtspSourceCreateException(connectingParams);
            }

            //если в первом пакете был получен SPS, то заполняем данные о формате потока
            if (rtspStream.VideoFormat != VideoSource.StreamFormat.None)
            {
                streamInfo.VideoFormat = rtspStream.VideoFormat;
            }
            // Each value is copied only if the stream actually found it (non-None, positive or
            // non-null), so values already in streamInfo are not overwritten with unknowns.
            if (rtspStream.AudioFormat != VideoSource.StreamFormat.None)
            {
                streamInfo.AudioFormat = rtspStream.AudioFormat;
            }
            if (rtspStream.Resolution != null && rtspStream.Resolution.Width > 0 && rtspStream.Resolution.Height > 0)
            {
                // A clone gives streamInfo its own resolution object rather than sharing the
                // stream's.
                streamInfo.Resolution = (VideoSource.VideoResolution)rtspStream.Resolution.Clone();
            }
            if (rtspStream.AudioBitrate > 0)
            {
                streamInfo.AudioBitrate = (uint)rtspStream.AudioBitrate;
            }
            if (rtspStream.AudioSamplesPerSec > 0)
            {
                streamInfo.AudioSamplesPerSec = rtspStream.AudioSamplesPerSec;
            }
            if (rtspStream.AudioChannels > 0)
            {
                streamInfo.AudioChannels = rtspStream.AudioChannels;
            }
            if (rtspStream.AudioCodecExtraData != null)
            {
                streamInfo.AudioCodecExtraData = rtspStream.AudioCodecExtraData;
            }
            if (rtspStream.VideoCodecExtraData != null)
            {
                streamInfo.VideoCodecExtraData = rtspStream.VideoCodecExtraData;
            }
            // A bitrate of 0 means unknown and leaves the configured value in place.
            if (rtspStream.VideoBitrate != 0)
            {
                streamInfo.VideoBitrate = (uint)rtspStream.VideoBitrate;
            }
        }

        /// <summary>
        /// Called by the stream with a video frame it removed from its queue. Under the event it
        /// counts the frame as dropped and records its timestamp in lastDeletedTimeStamp, which
        /// starts a resync so that the worker drops frames until a newer intra frame. It waits on
        /// the event with no timeout, so it can be held up while the worker briefly holds the
        /// event.
        /// </summary>
        private void rtspStream_QueueCleared(RTPFrame removedFrame)
        {
            isIntraFrameReceivedSyncEvent.WaitOne();
            dropVideoFrameCount += 1;
            streamInfo.VideoFrameCount += 1;
            streamInfo.ByteCount += removedFrame.TotalPayloadSize;
            lastDeletedTimeStamp = removedFrame.Timestamp;
            isIntraFrameReceivedSyncEvent.Set();

            // Repeated queue clears mean polling is too slow. On every sixth clear the spacing is
            // cut to 70% (not below 2 ms) and the minimum is recomputed, for example 40 ms becomes
            // 28 ms with a minimum of 28/6 = 4 ms.
            if (interVideoFrameSpacing > 2)
            {
                queueClearedCount++;

                if (queueClearedCount > 5)
                {
                    interVideoFrameSpacing = (int)Math.Max(interVideoFrameSpacing * 0.7, 2);
                    interVideoFrameSpacingMin = Math.Max(interVideoFrameSpacing / 6, 1);
                    if (log.IsDebugEnabled)
                        log.Debug(String.Format (Messages.Log_WaitIntervalReset,
                            connectingParams.ip, connectingParams.channel, interVideoFrameSpacing, interVideoFrameSpacingMin));
                    queueClearedCount = 0;
                }
            }

            if (log.IsDebugEnabled)
                log.Debug(String.Format (Messages.Log_IntraFlagReset,
                    connectingParams.ip, connectingParams.channel, rtspStream.VideoFrameQueueLength));
            // A queue clear counts as activity, so the ping timer does not take an overflowing
            // queue for lost video.
            lastSuccessReadTime = DateTime.Now;
        }

        /// <summary>
        /// Plain start: no time range and scale 0.
        /// </summary>
        public override void Start()
        {
            Start("", "", 0);
        }

        /// <summary>
        /// Захватываемые данные:
        /// t1-t2 (обычное воспроизведение от t1 до t2)
        /// t1- (воспроизведение с t1 до конца имеющихся данных)
        /// </summary>
        /// <param name="playClockBegin">Период захватываемого времени t1</param>
        /// <param name="playClockEnd">Период захватываемого времени t2</param>
        /// <param name="playScale">Скорость воспроизведения</param>
        public void Start(string playClockBegin = "", string playClockEnd = "", decimal playScale = 0)
        {
            try
            {
                base.Start();
                if (rtspStream != null)
                    rtspStream.Start(playClockBegin, playClockEnd, playScale);
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                SignalToStop();
                Stop();
                throw new RtspSourceStartException(connectingParams, e);
            }
        }

        /// <summary>
        /// Sends a new play range to the open stream; does nothing if no stream is open.
        /// </summary>
        public void Play(string playClockBegin = "", string playClockEnd = "", decimal playScale = 0)
        {
            if (rtspStream != null)
                rtspStream.Play(playClockBegin, playClockEnd, playScale);
        }

        public override void Pause()
        {
            // The timeout is saved and replaced by -1 for the pause; pingTimer_Elapsed acts only
            // when videoLostTimeout is positive.
            videoLostTimeoutBeforePause = VideoLostTimeout;
            VideoLostTimeout = -1;

            if (rtspStream != null)
                rtspStream.Pause();
        }

        /// <summary>
        /// lastSuccessReadTime is reset before the timeout is restored, so time spent paused is not
        /// counted as time without frames.
        /// </summary>
        public override void Resume()
        {
            if (rtspStream != null)
                rtspStream.Resume();
            lastSuccessReadTime = DateTime.Now;
            VideoLostTimeout = videoLostTimeoutBeforePause;
        }

        public override void Stop()
        {
            if (rtspStream != null)
            { 
                try
                {
                    // Each new delegate equals the one subscribed in OpenStream (same target and
                    // method), so these lines detach the original handlers.
                    rtspStream.RtpFrameReceive -= new RtpFrameReceiveDelegate(rtspStream_RtpFrameReceive);
                    rtspStream.QueueCleared -= new QueueClearedHandler(rtspStream_QueueCleared);
                    rtspStream.GetParameterSend -= new GetParameterSendDelegate(rtspSession_GetParameterSend);
                    rtspStream.GetParameterReceive -= new GetParameterReceiveDelegate(rtspSession_GetParameterReceive);
                    rtspStream.Dispose();
                }
                finally
                {
                    // The field is cleared even if Dispose throws; WorkerThread then idles in its
                    // null-stream branch until the stop event is set.
                    rtspStream = null;
                }
            }
            base.Stop();
        }

        /// <summary>
        /// Захват видеопотока
        /// </summary>
        protected override void WorkerThread()
        {
            // frame is one StreamFrame reused for every video frame, and content is a buffer that
            // GetFrameContent may grow through its ref parameter. addLen -1 means the SPS/PPS
            // prefix has not been built yet.
            StreamFrame frame = null;
            byte[] content = new byte[1];
            byte[] addContent = null;
            int len;
            int addLen = -1;
            DateTime lastTimestampTime = DateTime.MinValue;
            DateTime lastTime = DateTime.MinValue;
            uint lastTimestamp = 0;
            uint lastLowestSequenceNumber = 0;
            float? lastRatioTimestamp = null;
            bool isSeqParameterFound = false;
            bool isSeqParameterFoundInResult = false;
            // Restarted whenever a frame is fetched, so the next sleep can subtract the time spent
            // handling it.
            var sw = new Stopwatch();

            // Starts the video-lost watchdog; the finally block at the end stops it however the
            // loop exits.
            StartPingTimer();

            // The NotConnected notification runs on the thread pool, and
            // isStreamStartedMessageSended becomes true only after it returns. Until then every
            // fetched frame is dropped. The static counter tracks how many of these callbacks are
            // running.
            curState = Camera.StreamState.NotConnected;
            isStreamStartedMessageSended = false;
            ThreadPool.QueueUserWorkItem(new WaitCallback(x =>
            {
                Interlocked.Increment(ref OnCameraStreamStateChangedThreadCount);
                Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                OnCameraStreamStateChanged(curState);
                isStreamStartedMessageSended = true;
                Interlocked.Decrement(ref OnCameraStreamStateChangedThreadCount);
            }
            ));

            // Spacing is 1000 / (fps + 10) ms, or 10 ms when fps is unknown. For 25 fps that is
            // 1000/35 = 28 ms with a minimum of 28/6 = 4 ms; with no fps it is 10 ms and minimum 1
            // ms.
            interVideoFrameSpacing = (int)(1000f / (streamInfo != null && streamInfo.Fps > 0 ? streamInfo.Fps + 10 : 100));
            interVideoFrameSpacingMin = Math.Max(interVideoFrameSpacing / 6, 1);
            if (log.IsDebugEnabled)
                log.Debug(string.Format(Messages.Log_WaitIntervalSet, connectingParams.ip, connectingParams.channel, interVideoFrameSpacing, interVideoFrameSpacingMin));
            // The first poll uses the short interval.
            int waitInterval = interVideoFrameSpacingMin;

            try
            {
                // The stop event is tested without waiting, so the loop only stops between
                // iterations.
                while ((stopEvent != null) && (!stopEvent.WaitOne(0, true)))
                {
                    if (rtspStream == null)
                    {
                        //Stop() может быть вызван извне
                        Thread.Sleep(1);
                        continue;
                    }

                    //запуск потока для захвата аудио
                    if (rtspStream.AudioFormat != VideoSource.StreamFormat.None && audioWorkerThread == null)
                    {
                        // A background thread, so it does not keep the process alive. It is named
                        // after the camera address and source.
                        audioWorkerThread = new Thread(new ThreadStart(AudioWorkerThread))
                        {
                            CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture,
                            CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture,
                            Name = string.Format("получение аудио от {0} {1}", connectingParams.ip, source),
                            IsBackground = true
                        };
                        audioWorkerThread.Start();
                    }

                    RTPFrame rtpFrame;

                    // The prefix is built once per worker run from the SPS and PPS NAL units the
                    // stream holds at this moment; addLen is set to 0 even when neither exists, so
                    // this block does not run again.
                    if (addLen == -1)
                    {
                        //расчет соответствия длины SPS и PPS для выбора правильного типа кадра
                        bool isSpsFirstNalStartCode = false;
                        bool isPpsFirstNalStartCode = false;
                        addLen = 0;
                        if (rtspStream.Sps_Nal_Unit_Content != null && rtspStream.Sps_Nal_Unit_Content.Length > 0)
                        {
                            addLen += rtspStream.Sps_Nal_Unit_Content.Length;
                            // Checks whether the NAL already begins with the start code; if not,
                            // room for one is added. For example, with a 10-byte SPS and a 4-byte
                            // PPS that both lack it, addLen = 14 plus two start-code lengths.
                            isSpsFirstNalStartCode = VideoSource.ToolsClass.Compare(rtspStream.Sps_Nal_Unit_Content, StreamFrame.h264FirstNalStartCode, 0);
                            if (isSpsFirstNalStartCode == false)
                            {
                                addLen += StreamFrame.h264FirstNalStartCode.Length;
                            }
                        }
                        if (rtspStream.Pps_Nal_Unit_Content != null && rtspStream.Pps_Nal_Unit_Content.Length > 0)
                        {
                            addLen += rtspStream.Pps_Nal_Unit_Content.Length;
                            isPpsFirstNalStartCode = VideoSource.ToolsClass.Compare(rtspStream.Pps_Nal_Unit_Content, StreamFrame.h264FirstNalStartCode, 0);
                            if (isPpsFirstNalStartCode == false)
                            {
                                addLen += StreamFrame.h264FirstNalStartCode.Length;
                            }
                        }
                        if (addLen > 0)
                        {
                            // addContent ends up as [start code] SPS [start code] PPS, with each
                            // start code written only where the NAL lacked it.
                            addContent = new byte[addLen];
                            int pos = 0;
                            if (rtspStream.Sps_Nal_Unit_Content != null)
                            {
                                if (isSpsFirstNalStartCode == false)
                                {
                                    Buffer.BlockCopy(StreamFrame.h264FirstNalStartCode, 0, addContent, pos, StreamFrame.h264FirstNalStartCode.Length);
                                    pos += StreamFrame.h264FirstNalStartCode.Length;
                                }
                                Buffer.BlockCopy(rtspStream.Sps_Nal_Unit_Content, 0, addContent, pos, rtspStream.Sps_Nal_Unit_Content.Length);
                                pos += rtspStream.Sps_Nal_Unit_Content.Length;
                            }
                            if (rtspStream != null && rtspStream.Pps_Nal_Unit_Content != null)
                            {
                                if (isPpsFirstNalStartCode == false)
                                {
                                    Buffer.BlockCopy(StreamFrame.h264FirstNalStartCode, 0, addContent, pos, StreamFrame.h264FirstNalStartCode.Length);
                                    pos += StreamFrame.h264FirstNalStartCode.Length;
                                }
                                Buffer.BlockCopy(rtspStream.Pps_Nal_Unit_Content, 0, addContent, pos, rtspStream.Pps_Nal_Unit_Content.Length);
                                pos += rtspStream.Pps_Nal_Unit_Content.Length;
                            }
                        }
                    }

                    // Sleeps the adaptive interval: the minimum after an empty poll, 1 ms while
                    // frames are being dropped, otherwise spacing minus processing time.
                    if (waitInterval > 0)
                    {
                        Thread.Sleep(waitInterval);
                    }
                    // The stop event is checked again after the sleep so a stop requested during
                    // it is not followed by one more fetch.
                    if ((stopEvent == null) || stopEvent.WaitOne(0, true))
                        break;
                    len = 0;
                    rtpFrame = null;

                    if (rtspStream != null)
                    {
                        try
                        {
                            try
                            {
                                // Returns null when no frame is ready; that case switches to the
                                // minimum wait.
                                rtpFrame = rtspStream.GetNextVideoFrame();
                                if (rtpFrame != null)
                                {
                                    sw.Restart();

                                    // Any fetched frame, even an incomplete one, counts as
                                    // activity for the ping timer.
                                    lastSuccessReadTime = DateTime.Now;
                                    if (rtpFrame.IsComplete)
                                    {
                                        // Lost frames are passed on only when isLostFrameAllowed;
                                        // otherwise they go to the rejection branch below.
                                        if (!rtpFrame.IsLost || isLostFrameAllowed)
                                        {
                                            if (rtpFrame.HeaderExtensionLength != -1 && frameHeaderExtensionArrivalHandler != null)
                                            {
                                                frameHeaderExtensionArrivalHandler.Invoke(this, rtpFrame);
                                            }

                                            // Copies the assembled payload into content and
                                            // returns its length; the timestamps and times are
                                            // kept for the StreamFrame built after the finally
                                            // block.
                                            len = rtpFrame.GetFrameContent(ref content);
                                            lastTimestampTime = rtpFrame.LastPacketTime;
                                            lastTimestamp = rtpFrame.Timestamp;
                                            lastLowestSequenceNumber = rtpFrame.LowestSequenceNumber;
                                            lastRatioTimestamp = rtpFrame.RatioTimestamp;
                                            // The frame's own FrameTime is preferred;
                                            // DateTime.MinValue means it is unset, and the arrival
                                            // time of its last packet is used instead.
                                            lastTime = rtpFrame.FrameTime != DateTime.MinValue ? rtpFrame.FrameTime : lastTimestampTime;
                                        }
                                    }

                                    // A rejected frame is counted as lost. Its timestamp starts a
                                    // resync only if the event can be taken without waiting; if
                                    // the queue-cleared handler holds it, the update is skipped
                                    // rather than blocking this thread.
                                    if (!rtpFrame.IsComplete || (rtpFrame.IsLost && !isLostFrameAllowed))
                                    {
                                        lostVideoFrameCount += 1;
                                        streamInfo.VideoFrameCount += 1;
                                        streamInfo.ByteCount += rtpFrame.TotalPayloadSize;
                                        if (isIntraFrameReceivedSyncEvent.WaitOne(0, true))
                                        {
                                            lastDeletedTimeStamp = rtpFrame.Timestamp;
                                            isIntraFrameReceivedSyncEvent.Set();
                                        }
                                        // Clears the reused frame after a rejected RTP frame.
                                        if (frame != null)
                                            frame.Clear();

                                        if (log.IsDebugEnabled)
                                            log.Debug(string.Format(Messages.Log_BadVideoFrame, connectingParams.ip, connectingParams.channel, rtpFrame.Timestamp));
                                    }
                                }
                                else
                                {
                                    //если не получили видеокадр, то переходим к минимальному интервалу ожидания
                                    waitInterval = interVideoFrameSpacingMin;
                                }
                            }
                            catch (ThreadAbortException)
                            {
                                // An abort ends the loop; the finally block below still returns
                                // the RTP frame to the stream.
                                break;
                            }
                            catch (Exception e)
                            {
                                ExceptionManager.Publish(
                                    new ProcessingVideoFrameException(connectingParams, e, DifferentPublishExceptions.PublishVariants.Any));
                                // With len 0 the rest of the iteration skips frame building.
                                len = 0;
                            }
                        }
                        finally
                        {
                            // Every fetched RTP frame goes back to the stream through
                            // FreeRTPVideoFrame, even after an exception. Errors there are
                            // ignored, and the call is skipped if the stream was released
                            // meanwhile.
                            if (rtpFrame != null && rtspStream != null)
                            {
                                try
                                {
                                    rtspStream.FreeRTPVideoFrame(rtpFrame);
                                }
                                catch { }
                            }
                        }
                    }

                    if (len > 0)
                    {
                        try
                        {
                            if (frame == null)
                            {
                                //формирование заголовка кадра
                                frame = new StreamFrame(content, "video", len, lastTimestamp, lastTime);
                                frame.StreamInfo = streamInfo;
                            }
                            else
                            {
                                //переиницилизация заголовка кадра
                                frame.SetDescriptor("video", frame.Length + len, lastTimestamp, lastRatioTimestamp, lastTime);
                                frame.Content = content;
                                frame.Length = len;
                            }

                            // Only H.265 is typed here. For other formats the frame keeps whatever
                            // type StreamFrame gave it, and if that is Unknown the frame is
                            // skipped below.
                            if (frame.Type == FrameType.Unknown)
                                SetVideoFrameType(frame);

                            if (frame.Type == FrameType.Unknown)
                            {
                                //недостаточно данных для однозначного определения типа кадра
                                continue;
                            }
                            else
                            {
                                // The first typed frame after a run of untyped ones logs how many
                                // were skipped, then clears the count.
                                if (unknownTypeVideoFramesTotal > 0)
                                {
                                    log.Warn(String.Format(Messages.Log_UnknownTypeVideoFrame,
                                        connectingParams.ip, unknownTypeVideoFramesTotal));
                                    unknownTypeVideoFramesTotal = 0;
                                }
                            }

                            if (frame.Type == FrameType.IFrame)
                            {
                                if (isRtspStatisticAccumulation && RtspStreamStatistic != null)
                                {
                                    // The intra frame is recorded in the statistics by the lowest
                                    // RTP sequence number of its packets.
                                    RtspStreamStatistic.FixedIntraVideoFrame(lastLowestSequenceNumber);
                                }

                                //присутствие заголовка SPS нужно для кэширования прокси-сервером в  режиме совместимости
                                if (addLen > 0)
                                {
                                    // Only the first intra frame is searched for an SPS, and that
                                    // result decides for every later intra frame whether the
                                    // prefix is added.
                                    if (isSeqParameterFound == false)
                                    {
                                        isSeqParameterFoundInResult = VideoDecoder.ContainsH264SeqParameter(frame.Content);
                                        isSeqParameterFound = true;
                                    }

                                    // Prefixing: the buffer grows to at least Length + addLen, the
                                    // existing bytes are moved right by addLen, and addContent is
                                    // copied to the front. For example, 100 bytes with addLen 20
                                    // in a 100-byte buffer become a 120-byte buffer holding the
                                    // prefix at 0-19 and the old bytes at 20-119.
                                    if (isSeqParameterFoundInResult == false)
                                    {
                                        byte[] newcontent = frame.Content;
                                        int initLen = frame.Length;
                                        if (newcontent.Length < initLen + addLen)
                                            Array.Resize<byte>(ref newcontent, initLen + addLen);
                                        Buffer.BlockCopy(newcontent, 0, newcontent, addLen, newcontent.Length - addLen);
                                        Buffer.BlockCopy(addContent, 0, newcontent, 0, addLen);
                                        frame.Content = newcontent;
                                        frame.Length = initLen + addLen;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while building or typing the frame is published, the frame
                            // is cleared and counted as incomplete, and processing moves on to the
                            // next fetch.
                            ExceptionManager.Publish(new CameraStreamReceivingException(connectingParams, ex));
                            if (frame != null)
                                frame.Clear();
                            streamInfo.IncompleteFrameCount++;
                            continue;
                        }

                        // The resolution is taken from frame content only while streamInfo still
                        // has width 0; SetVideoResolution checks this again itself.
                        if (streamInfo.Resolution.Width == 0)
                        {
                            SetVideoResolution(frame);
                        }

                        // Description frames bypass all drop rules and are always forwarded.
                        if (frame.Type != FrameType.Description)
                        {
                            //начальный кадр потока должен быть опорным 
                            if (isStreamStartedMessageSended == false ||
                                (lastDeletedTimeStamp != 0 && (frame.Type != FrameType.IFrame || frame.TimeStamp < lastDeletedTimeStamp)))
                            {
                                if (log.IsDebugEnabled)
                                    log.Debug(string.Format(Messages.Log_DropVideoFrame,
                                        connectingParams.ip, connectingParams.channel,
                                        isStreamStartedMessageSended == false ?
                                            Messages.StreamStartedMessageSendedFlagNotSet : Messages.IntraFrameReceivedFlagNotSet,
                                        frame.TimeStamp, rtspStream.VideoFrameQueueLength));
                                dropVideoFrameCount += 1;
                                streamInfo.VideoFrameCount += 1;
                                streamInfo.ByteCount += frame.Length;
                                waitInterval = 1;
                            }
                            else
                            {
                                // Ending a resync: under the event, a zero-length Dropped frame
                                // carrying the deleted timestamp goes out before the intra frame,
                                // and the timestamp is cleared, which also lets audio through
                                // again. If the event is busy, the intra frame is still forwarded
                                // and the resync stays pending.
                                if (lastDeletedTimeStamp != 0 && isIntraFrameReceivedSyncEvent.WaitOne(0, true))
                                {
                                    //после опорной фрейма DROPPED FRAMES нулевой длины
                                    OnNewFrame(new StreamFrame(
                                        new byte[0],
                                        0,
                                        FrameType.Dropped,
                                        lastDeletedTimeStamp));

                                    lastDeletedTimeStamp = 0;
                                    isIntraFrameReceivedSyncEvent.Set();
                                    if (log.IsDebugEnabled)
                                        log.Debug(String.Format(Messages.Log_IntraFlagSet,
                                            connectingParams.ip, connectingParams.channel, rtspStream.VideoFrameQueueLength));
                                }

                                OnNewFrame(frame);
                                // The next sleep is spacing minus the time since this frame was
                                // fetched, at least 1 ms; for example, 28 ms spacing and 5 ms of
                                // work give 23 ms.
                                waitInterval = Math.Max(interVideoFrameSpacing - (int)sw.ElapsedMilliseconds, 1);

                                if (log_frame.IsDebugEnabled)
                                    log_frame.Debug(string.Format(Messages.Log_AcceptVideoFrame,
                                        connectingParams.ip, connectingParams.channel, frame.Type, frame.TimeStamp, frame.FrameTime.ToString("HH:mm:ss.fff")));
                            }
                        }
                        else
                        {
                            OnNewFrame(frame);

                            if (log_frame.IsDebugEnabled)
                                log_frame.Debug(string.Format(Messages.Log_AcceptVideoFrame,
                                    connectingParams.ip, connectingParams.channel, frame.Type, frame.TimeStamp));
                        }

                        // The reused frame is cleared after hand-off, ready for the next
                        // iteration.
                        frame.Clear();
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // An abort or any other exception ends the worker thread; other exceptions are
                // published first. The ping timer is stopped in every case.
                return;
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                return;
            }
            finally
            {
                if (pingTimer != null)
                {
                    pingTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Only H.265 frames are typed here, and both parameter sets are required. When either is
        /// missing, or GetFrameType throws, the unknown counter grows and the type stays Unknown,
        /// so WorkerThread skips the frame. An exception is published only for the first failure in
        /// a run, while the counter is still 0.
        /// </summary>
        protected void SetVideoFrameType(StreamFrame frame)
        {
            if (frame.Type == FrameType.Unknown)
            {
                VideoSource.StreamFormat format = streamInfo.VideoFormat;

                switch (format)
                {
                    case VideoSource.StreamFormat.H265:
                        if (h265PicParameterSet == null || h265SeqParameterSet == null)
                        {
                            unknownTypeVideoFramesTotal++;
                            break;
                        }

                        try
                        {
                            frame.Type = H265.GetFrameType(h265PicParameterSet, h265SeqParameterSet, frame.Content, frame.Length);
                        }
                        catch (ThreadAbortException)
                        {
                            throw;
                        }
                        catch (Exception e)
                        {
                            if (unknownTypeVideoFramesTotal == 0)
                                ExceptionManager.Publish(new SetVideoFrameTypeException(connectingParams, e));
                            unknownTypeVideoFramesTotal++;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Fills streamInfo.Resolution once from the first frame that reveals it: MPEG-4 and H.264
        /// parse the frame content, H.265 uses the SPS from the SDP. Errors are ignored, so a later
        /// frame can try again while the width is still 0.
        /// </summary>
        protected void SetVideoResolution(StreamFrame videoFrame)
        {
            if (streamInfo.Resolution.Width == 0)
            {
                try
                {
                    switch (streamInfo.VideoFormat)
                    {
                        case VideoSource.StreamFormat.MPEG4:
                            MPEG4StreamParameter mpeg4StreamParameter = VideoDecoder.GetMPEG4StreamParameters(videoFrame.Content);
                            if (mpeg4StreamParameter != null && mpeg4StreamParameter.Resolution != null)
                                streamInfo.Resolution = (VideoSource.VideoResolution)mpeg4StreamParameter.Resolution.Clone();
                            break;
                        case VideoSource.StreamFormat.H264:
                            H264SeqParameter h264StreamParameter = VideoDecoder.GetH264SeqParameter(videoFrame.Content);
                            if (h264StreamParameter != null && h264StreamParameter.Resolution.Width > 0)
                                streamInfo.Resolution = h264StreamParameter.Resolution;
                            break;
                        case VideoSource.StreamFormat.H265:
                            if (h265SeqParameterSet != null)
                                streamInfo.Resolution = new VideoSource.VideoResolution(h265SeqParameterSet.PicWidth, h265SeqParameterSet.PicHeight);
                            break;
                        case VideoSource.StreamFormat.Default:
                            break;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Runs while the stop event is clear and the stream and semaphore exist. Each pass waits
        /// for the semaphore, fetches one complete audio frame, gives it a presentation time and
        /// either drops or forwards it. Its finally block disposes the semaphore, so it is the
        /// semaphore's last user.
        /// </summary>
        protected void AudioWorkerThread()
        {
            try
            {
                StreamFrame frame = null;
                byte[] content = new byte[1];
                int len;
                DateTime audioTime = DateTime.MinValue;
                uint audioCurrentTimeStamp = 0;
                float? audioRatioTimestamp = null;
                DateTime audioStartTime = DateTime.MinValue;
                long audioStartTimeStamp = 0;

                try
                {
                    while ((stopEvent != null) && (!stopEvent.WaitOne(0, true)))
                    {
                        if (rtspStream == null || audioIncomeSemaphore == null)
                        {
                            //Stop() может быть вызван извне
                            break;
                        }

                        // Waits with no timeout; Dispose releases the semaphore once so this call
                        // returns when the source is shut down.
                        audioIncomeSemaphore.Wait(-1);

                        // The stop event is checked again after waking, so the release made by
                        // Dispose ends the loop instead of fetching a frame.
                        if ((stopEvent == null) || stopEvent.WaitOne(0, true))
                            break;

                        len = 0;

                        // A fetch error is published and the frame skipped; an abort ends the
                        // loop.
                        try
                        {
                            if (rtspStream != null)
                                len = rtspStream.GetCompleteAudioFrame(ref content, ref audioTime, ref audioCurrentTimeStamp, ref audioRatioTimestamp);
                        }
                        catch (ThreadAbortException)
                        {
                            break;
                        }
                        catch (Exception e)
                        {
                            ExceptionManager.Publish(new CameraStreamReceivingException(connectingParams, e));
                            len = 0;
                        }

                        if (len != 0)
                        {
                            try
                            {
                                // The first frame fixes a time base. Later frames get base +
                                // (timestamp - base timestamp) * 1000 / sample rate ms; for
                                // example, 1600 samples at 8000 Hz give 200 ms after the base. A
                                // timestamp of 0 is only logged as a reset and keeps the stream's
                                // time. With an unknown sample rate the stream's time is used.
                                if (audioStartTime == DateTime.MinValue)
                                {
                                    audioStartTime = audioTime;
                                    audioStartTimeStamp = audioCurrentTimeStamp;
                                }
                                else if (audioCurrentTimeStamp > 0 && streamInfo.AudioSamplesPerSec > 0)
                                    audioTime = audioStartTime.AddMilliseconds((audioCurrentTimeStamp - audioStartTimeStamp) * 1000 / streamInfo.AudioSamplesPerSec);
                                else if (audioCurrentTimeStamp == 0)
                                        log.Info(string.Format(Messages.Log_AudioTimestampReset,
                                            connectingParams.ip, connectingParams.channel, audioTime.ToShortDateString() + " " + audioTime.ToLongTimeString()));

                                if (frame == null)
                                {
                                    //формирование заголовка кадра
                                    frame = new StreamFrame(content, "audio", len, audioCurrentTimeStamp, audioTime);
                                    frame.StreamInfo = streamInfo;
                                }
                                else
                                {
                                    //переиницилизация заголовка кадра
                                    frame.SetDescriptor("audio", len, audioCurrentTimeStamp, audioRatioTimestamp, audioTime);
                                    frame.Content = content;
                                    frame.Length = len;
                                }
                                // The encoding comes from streamInfo, which OpenStream filled from
                                // the stream when it was known.
                                frame.EncodingType = streamInfo.AudioFormat;

                            }
                            catch (Exception ex)
                            {
                                ExceptionManager.Publish(new CameraStreamReceivingException(connectingParams, ex));
                                streamInfo.IncompleteFrameCount++;
                                continue;
                            }

                            //начальный кадр потока должен быть опорным
                            if (isStreamStartedMessageSended == false || lastDeletedTimeStamp != 0)
                            {
                                if (log.IsDebugEnabled)
                                    log.Debug(string.Format(Messages.Log_DropAudioFrame,
                                        connectingParams.ip, connectingParams.channel,
                                        isStreamStartedMessageSended == false ?
                                            Messages.StreamStartedMessageSendedFlagNotSet : Messages.IntraFrameReceivedFlagNotSet,
                                        frame.TimeStamp, rtspStream.AudioFrameQueueLength));
                                dropAudioFrameCount += 1;
                                streamInfo.AudioFrameCount += 1;
                                streamInfo.ByteCount += frame.Length;
                            }
                            else if (lastDeletedTimeStamp == 0)
                            {
                                OnNewFrame(frame);

                                if (log_frame.IsDebugEnabled)
                                    log_frame.Debug(string.Format(Messages.Log_AcceptAudioFrame,
                                        connectingParams.ip, connectingParams.channel, frame.TimeStamp));
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex);
                    return;
                }
            }
            finally
            {
                // The semaphore is disposed and set to null only here, once the audio loop has
                // ended; Dispose checks for null before releasing it.
                if (audioIncomeSemaphore != null)
                {
                    audioIncomeSemaphore.Dispose();
                    audioIncomeSemaphore = null;
                }
            }
        }

        /// <summary>
        /// Sets the flag so a stream opened later also accumulates, and starts accumulation on the
        /// current stream.
        /// </summary>
        public void StartRtspStatisticAccumulation()
        {
            isRtspStatisticAccumulation = true;

            if (rtspStream != null)
                rtspStream.StartStatisticAccumulation();
        }

        /// <summary>
        /// Clears the flag and stops accumulation on the current stream, if any.
        /// </summary>
        public void StopRtspStatisticAccumulation()
        {
            isRtspStatisticAccumulation = false;

            if (rtspStream != null)
                rtspStream.StopStatisticAccumulation();
        }

        /// <summary>
        /// Timer callback on a pool thread. elapsed is measured from the last frame read, queue
        /// clear or resume. When a positive timeout is exceeded and the timer is still enabled, the
        /// timer is stopped first so this happens only once. Then the stream is detached and
        /// disposed, ignoring errors, and the field cleared. The note gives the timeout in seconds
        /// (10000 ms shows as 10), and the worker is signalled to stop.
        /// </summary>
        protected override void pingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                // Counts the callbacks currently running; the decrement sits in the finally block
                // so the count stays balanced even when an exception is published.
                Interlocked.Increment(ref PingTimerElapsedCount);

                var elapsed = e.SignalTime - lastSuccessReadTime;

                if (videoLostTimeout > 0 && elapsed > new TimeSpan(0, 0, 0, 0, videoLostTimeout) && pingTimer != null && pingTimer.Enabled)
                {
                    pingTimer.Stop();
                    log.Warn(String.Format(Messages.Log_DeviceAccessElapsed,
                        connectingParams.ip, connectingParams.channel, id, elapsed.ToString("c")));
                    if (rtspStream != null)
                    {
                        try
                        {
                            rtspStream.QueueCleared -= new QueueClearedHandler(rtspStream_QueueCleared);
                            rtspStream.Dispose();
                        }
                        catch { }
                        finally
                        {
                            rtspStream = null;
                        }
                    }
                    streamStateChangeNote = string.Format(Messages.VideoLostTimeoutExceed,
                        (videoLostTimeout / 1000d).ToString());
                    SignalToStop();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                Interlocked.Decrement(ref PingTimerElapsedCount);
            }
        }

        private void rtspStream_RtpFrameReceive(object sender, RTSPStream.RtpFrameReceiveEventArgs args)
        {
            // The handler is read into a local once, so an unsubscribe on another thread cannot
            // leave the field null between the check and the call.
            RTSPStream.RtpFrameReceiveDelegate temp = rtpFrameReceiveHandler;
            if (temp != null)
                temp(sender, args);
        }

        private void rtspSession_GetParameterSend(object sender, GetParameterSendEventArgs args)
        {
            GetParameterSendDelegate temp = getParameterSendHandler;
            if (temp != null)
                temp(sender, args);
        }

        private void rtspSession_GetParameterReceive(object sender, GetParameterReceiveEventArgs args)
        {
            GetParameterReceiveDelegate temp = getParameterReceiveHandler;
            if (temp != null)
                temp(sender, args);
        }

        /// <summary>
        /// Освобождение памяти
        /// </summary>
        public override void Dispose()
        {
            // base.Dispose runs first. The audio thread is then woken by one semaphore release,
            // skipped when the semaphore is already gone or at its maximum count, where Release
            // would throw. A thread that was started is given 2 seconds to join before it is
            // aborted. Any remaining unknown-frame count is logged last.
            base.Dispose();

            if (audioWorkerThread != null)
            {
                if (audioIncomeSemaphore != null && audioIncomeSemaphore.CurrentCount < audioIncomeSemaphoreMaxCount)
                    audioIncomeSemaphore.Release();

                if ((audioWorkerThread.ThreadState & System.Threading.ThreadState.Unstarted) != System.Threading.ThreadState.Unstarted && !audioWorkerThread.Join(2000))
                    audioWorkerThread.Abort();
                audioWorkerThread = null;
            }

            if (unknownTypeVideoFramesTotal > 0)
            {
                log.Warn(String.Format(Messages.Log_UnknownTypeVideoFrame,
                    connectingParams.ip, unknownTypeVideoFramesTotal));
            }
        }
    }
}
