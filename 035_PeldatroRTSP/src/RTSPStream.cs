/*
 * Runs one RTSP client session against a camera and turns its RTP into frames. The constructor
 * opens the TCP control connection, sends OPTIONS and DESCRIBE, parses the SDP into video and
 * audio media, and sends SETUP for each. Start sends PLAY and hands the socket or UDP ports to RTP
 * participants, whose callbacks OnRtpData and OnRtcpData feed the receivers and frame builders.
 * Until interleaved reading begins, SendRequest reads replies itself; after that the participant
 * owns the socket and replies come back as events. Completed frames go into locked queues and
 * events, readers hand them back for reuse, and Dispose sends TEARDOWN.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.SDP;
using VideoSource;

namespace Peldatro.RTSP
{
    /// <summary>
    /// RTSP client session (RFC 2326) of one camera stream. The constructor connects and runs
    /// OPTIONS, DESCRIBE and SETUP; Start sends PLAY. RTP arrives interleaved on the RTSP
    /// connection (TCP) or on UDP ports; it is gathered into frames queued for the reader.
    /// </summary>
    public class RTSPStream : IDisposable
    {
        public delegate void RtpFrameReceiveDelegate(object sender, RtpFrameReceiveEventArgs args);

        /// <summary>
        /// Raised for each frame dropped when the video frame queue overflows and is cleared.
        /// </summary>
        public delegate void QueueClearedHandler(RTPFrame removedFrame);

        public class RtpFrameReceiveEventArgs : EventArgs
        {
            public RTPFrame Frame { get; private set; }

            public RtpFrameReceiveEventArgs(RTPFrame frame)
            {
                Frame = frame;
            }
        }

        /// <summary>
        /// Counts gathered between StartStatisticAccumulation and StopStatisticAccumulation.
        /// </summary>
        public class StreamStatistic
        {
            public int PacketCount { get; internal set; }
            public int LostPacketCount { get; internal set; }
            public int IntraVideoFrameCount { get; private set; }

            /// <summary>
            /// Counts one intra frame per call.
            /// </summary>
            public void FixedIntraVideoFrame(uint sequenceNumber)
            {
                IntraVideoFrameCount++;
            }
        }

        /// <summary>
        /// An RTSP reply: status code, headers (names lower-case) and body.
        /// </summary>
        private class Response
        {
            public int Code;
            public string Text;
            /// <summary>
            /// Keys are lower-cased by ReadResponse, so look them up as "content-base", "session"
            /// and so on. A repeated header keeps its last value.
            /// </summary>
            public Dictionary<string, string> Headers = new Dictionary<string, string>();
            public string Body = "";
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(RTSPStream));
        /// <summary>
        /// Pulls the CSeq number out of a reply that arrived interleaved, so the reply can be
        /// matched to the pending GET_PARAMETER.
        /// </summary>
        private static readonly Regex cseqTemplate = new Regex(@"CSeq:\s*(\d+)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Applied to both receive and send on the control socket, so a silent server fails a
        /// blocking reply read after 10 seconds.
        /// </summary>
        private const int responseTimeout = 10000;
        /// <summary>
        /// Over this many queued frames, the whole video queue is dropped; it also caps how many
        /// spare video frames are kept for reuse.
        /// </summary>
        private const int videoFrameQueueLimit = 100;
        private const int audioFrameQueueLimit = 100;

        private readonly ConString connParams;
        private readonly string url;
        private readonly bool isTcp;
        private readonly SemaphoreSlim audioIncomeSemaphore;
        /// <summary>
        /// Our own SSRC, written as the sender of the receiver reports built in FormReports.
        /// </summary>
        private readonly uint ownSSRC = (uint)new Random().Next();
        private Socket rtspSocket;
        private int cseq;
        private string session;
        private string authenticate;
        private string contentBase;
        /// <summary>
        /// False while SendRequest still reads each reply itself. StartReceive sets it for TCP, and
        /// from then on requests return null without waiting.
        /// </summary>
        private bool isInterleavedReading;
        /// <summary>
        /// CSeq of the latest GET_PARAMETER; -1 until one is sent.
        /// </summary>
        private int getParameterCSeq = -1;

        private VideoMedia videoMedia;
        private AudioMedia audioMedia;
        private int videoPayloadType = -1;
        private int audioPayloadType = -1;
        private RtpParticipant videoParticipant;
        private RtpParticipant audioParticipant;
        /// <summary>
        /// The video clock is fixed at 90 kHz. The audio receiver is made in the constructor from
        /// the SDP clock rate.
        /// </summary>
        private readonly RtpReceiver videoReceiver = new RtpReceiver(90000);
        private RtpReceiver audioReceiver;
        private readonly RatioTimeStampStatistic ratioStatistic = new RatioTimeStampStatistic();

        private readonly Queue<RTPFrame> videoFrames = new Queue<RTPFrame>();
        private readonly Queue<RTPFrame> audioFrames = new Queue<RTPFrame>();
        /// <summary>
        /// Spare frames returned by readers, popped before a new frame object is created, so the
        /// steady state allocates nothing per frame.
        /// </summary>
        private readonly Stack<RTPFrame> freeVideoFrames = new Stack<RTPFrame>();
        private readonly Stack<RTPFrame> freeAudioFrames = new Stack<RTPFrame>();
        private RTPFrame currentVideoFrame;
        /// <summary>
        /// Last video sequence number seen, masked to 16 bits; null until the first video packet,
        /// so the first packet never counts as a gap.
        /// </summary>
        private uint? lastVideoSequence;

        private bool rtcpSendEnabled;
        private int rtcpSendInterval = 5000;
        private int getParameterSendInterval;
        private Timer getParameterTimer;
        private bool isStatisticAccumulation;
        private StreamStatistic statistic = new StreamStatistic();
        private bool isDisposed;

        public event RtpFrameReceiveDelegate RtpFrameReceive;
        public event QueueClearedHandler QueueCleared;
        public event GetParameterSendDelegate GetParameterSend;
        public event GetParameterReceiveDelegate GetParameterReceive;

        #region Properties
        public IPEndPoint RtspSessionLocalEndPoint
        {
            get { return rtspSocket == null ? null : (IPEndPoint)rtspSocket.LocalEndPoint; }
        }

        public bool RTCPSendEnabled
        {
            get { return rtcpSendEnabled; }
            set
            {
                rtcpSendEnabled = value;
                // Pushes the new state to the participants at once, not only at the next Start.
                UpdateRtcpSendInterval();
            }
        }

        public int RTCPSendInterval
        {
            get { return rtcpSendInterval; }
            set
            {
                rtcpSendInterval = value;
                // Values under 1000 ms are raised to 1000 when applied; see
                // UpdateRtcpSendInterval.
                UpdateRtcpSendInterval();
            }
        }

        /// <summary>
        /// Milliseconds between GET_PARAMETER requests while playing; 0 sends none.
        /// </summary>
        public int GetParameterSendInterval
        {
            get { return getParameterSendInterval; }
            set
            {
                getParameterSendInterval = value;
                // The timer exists only after Start. A value set earlier is stored and applied
                // when Start assigns the property again. Zero or negative stops the timer.
                if (getParameterTimer != null)
                    getParameterTimer.Change(value > 0 ? value : Timeout.Infinite, value > 0 ? value : Timeout.Infinite);
            }
        }

        /// <summary>
        /// Body of the GET_PARAMETER requests.
        /// </summary>
        public string GetParameterSendData { get; set; }

        public StreamFormat VideoFormat
        {
            get { return videoMedia != null ? videoMedia.Format : StreamFormat.None; }
        }

        public StreamFormat AudioFormat
        {
            get { return audioMedia != null ? audioMedia.Format : StreamFormat.None; }
        }

        public VideoResolution Resolution
        {
            get { return videoMedia != null ? videoMedia.Resolution : null; }
        }

        public int VideoFrameRate
        {
            get { return videoMedia != null ? videoMedia.FrameRate : 0; }
        }

        /// <summary>
        /// Bits per second, from the b= line.
        /// </summary>
        public int VideoBitrate
        {
            // Bandwidth is taken as kilobits: 2048 gives 2048000.
            get { return videoMedia != null ? videoMedia.Bandwidth * 1000 : 0; }
        }

        public int AudioBitrate
        {
            get { return audioMedia != null ? audioMedia.Bitrate : 0; }
        }

        public int AudioSamplesPerSec
        {
            get { return audioMedia != null ? audioMedia.SamplesPerSec : 0; }
        }

        public int AudioChannels
        {
            get { return audioMedia != null ? audioMedia.Channels : 0; }
        }

        public byte[] VideoCodecExtraData
        {
            get { return videoMedia != null ? videoMedia.ExtraData : null; }
        }

        public byte[] AudioCodecExtraData
        {
            get { return audioMedia != null ? audioMedia.Config : null; }
        }

        public byte[] Sps_Nal_Unit_Content
        {
            get { return videoMedia != null ? videoMedia.Sps_Nal_Unit_Content : null; }
        }

        public byte[] Pps_Nal_Unit_Content
        {
            get { return videoMedia != null ? videoMedia.Pps_Nal_Unit_Content : null; }
        }

        public byte[] Sprop_Sps_Content
        {
            get { return videoMedia != null ? videoMedia.Sprop_Sps_Content : null; }
        }

        public byte[] Sprop_Pps_Content
        {
            get { return videoMedia != null ? videoMedia.Sprop_Pps_Content : null; }
        }

        public int VideoPayloadType
        {
            get { return videoPayloadType; }
        }

        public int AudioPayloadType
        {
            get { return audioPayloadType; }
        }

        /// <summary>
        /// Port of the video media in the session description.
        /// </summary>
        public int VideoPort
        {
            // GetPort gives 0 when there is no video media or its port does not parse.
            get { return GetPort(videoMedia); }
        }

        /// <summary>
        /// Port of the audio media in the session description.
        /// </summary>
        public int AudioPort
        {
            get { return GetPort(audioMedia); }
        }

        public int VideoFrameQueueLength
        {
            get { return videoFrames.Count; }
        }

        public int AudioFrameQueueLength
        {
            get { return audioFrames.Count; }
        }

        public StreamStatistic Statistic
        {
            get { return statistic; }
        }
        #endregion

        /// <param name="source">Path of the stream on the server (e.g. "av0_0"), or a full rtsp:// URL</param>
        /// <param name="audioIncomeSemaphore">Released once for each audio frame queued</param>
        /// <exception cref="RTSPSessionOpeningException" />
        public RTSPStream(ConString connParams, int rtspPort, string source, NET_PROTOCOL_TYPE transportProtocolType, SemaphoreSlim audioIncomeSemaphore)
        {
            this.connParams = connParams;
            this.audioIncomeSemaphore = audioIncomeSemaphore;
            isTcp = transportProtocolType == NET_PROTOCOL_TYPE.TCP;
            url = source.StartsWith("rtsp://", StringComparison.OrdinalIgnoreCase)
                ? source : "rtsp://" + connParams.ip + ":" + rtspPort + "/" + source.TrimStart('/');

            try
            {
                rtspSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Reply reads in SendRequest block on this socket, so this timeout bounds how long
                // the session opening can hang.
                rtspSocket.ReceiveTimeout = rtspSocket.SendTimeout = responseTimeout;
                rtspSocket.Connect(connParams.ip, rtspPort);

                SendRequest("OPTIONS", url, "");
                Response describe = SendRequest("DESCRIBE", url, "Accept: application/sdp\r\n");
                // Track and PLAY URLs are built on Content-Base, else Content-Location. When both
                // are missing, contentBase ends up null and the request URL is used.
                if (!describe.Headers.TryGetValue("content-base", out contentBase))
                    describe.Headers.TryGetValue("content-location", out contentBase);

                SDPMessage sdp = new SDPMessage();
                sdp.Parse(describe.Body);
                SDPMedia video = sdp.FindMedia("video");
                SDPMedia audio = sdp.FindMedia("audio");
                if (video == null && audio == null)
                    throw new ServerAnswerNotContainRequiredDataException("SDP media");

                // Each media gets two interleaved channels, RTP then RTCP: video takes 0-1 and
                // audio 2-3, or audio takes 0-1 when there is no video.
                int channel = 0;
                if (video != null)
                {
                    videoMedia = new VideoMedia(video);
                    videoPayloadType = Convert.ToInt32(videoMedia.PayloadType);
                    videoParticipant = Setup(video, channel);
                    channel += 2;
                }
                if (audio != null)
                {
                    audioMedia = new AudioMedia(audio);
                    audioPayloadType = Convert.ToInt32(audioMedia.PayloadType);
                    // A missing clock rate falls back to 8000 Hz.
                    audioReceiver = new RtpReceiver(audioMedia.ClockRate > 0 ? audioMedia.ClockRate : 8000);
                    // Audio of an unknown format gets no SETUP. Clearing audioMedia also makes
                    // OnRtpData ignore its packets and the audio properties report none.
                    if (audioMedia.Format == StreamFormat.Unknown)
                        audioMedia = null;
                    else
                        audioParticipant = Setup(audio, channel);
                }
            }
            catch (Exception ex)
            {
                // Dispose closes the socket and any participants already made, so a failed opening
                // leaves nothing open behind the wrapped exception.
                Dispose();
                throw new RTSPSessionOpeningException(ex);
            }
        }

        #region Control
        /// <summary>
        /// Starts receiving and playing: from playClockBegin to playClockEnd (the clock= range)
        /// when given, else from now; playScale other than 0 sets the speed.
        /// </summary>
        public void Start(string playClockBegin = "", string playClockEnd = "", decimal playScale = 0)
        {
            // Over TCP, PLAY must be answered while SendRequest still reads the socket itself;
            // only then does the participant take over reading. Over UDP the ports are read first,
            // so packets sent right after PLAY are not missed.
            if (isTcp)
            {
                Play(playClockBegin, playClockEnd, playScale);
                StartReceive();
            }
            else
            {
                StartReceive();
                Play(playClockBegin, playClockEnd, playScale);
            }
            // The timer is created stopped. Assigning the property arms it with the stored
            // interval.
            getParameterTimer = new Timer(x => SendGetParameter());
            GetParameterSendInterval = getParameterSendInterval;
        }

        public void Play(string playClockBegin = "", string playClockEnd = "", decimal playScale = 0)
        {
            // Without a begin time the play runs from now (npt=0-). Otherwise it is an absolute
            // clock= range, with an empty end meaning open-ended.
            string headers = string.IsNullOrEmpty(playClockBegin)
                ? "Range: npt=0-\r\n" : "Range: clock=" + playClockBegin + "-" + playClockEnd + "\r\n";
            if (playScale != 0)
                headers += "Scale: " + playScale.ToString(CultureInfo.InvariantCulture) + "\r\n";
            SendRequest("PLAY", contentBase ?? url, headers);
        }

        public void Pause()
        {
            SendRequest("PAUSE", contentBase ?? url, "");
        }

        public void Resume()
        {
            SendRequest("PLAY", contentBase ?? url, "");
        }

        /// <summary>
        /// Replaces the counters with a fresh object, so a reference taken earlier from Statistic
        /// keeps the old totals.
        /// </summary>
        public void StartStatisticAccumulation()
        {
            statistic = new StreamStatistic();
            isStatisticAccumulation = true;
        }

        public void StopStatisticAccumulation()
        {
            isStatisticAccumulation = false;
        }
        #endregion

        #region Frames
        /// <summary>
        /// The oldest complete video frame, or null; hand it back with FreeRTPVideoFrame.
        /// </summary>
        public RTPFrame GetNextVideoFrame()
        {
            lock (videoFrames)
                return videoFrames.Count > 0 ? videoFrames.Dequeue() : null;
        }

        public void FreeRTPVideoFrame(RTPFrame frame)
        {
            // Only frames under the limit are kept for reuse; the rest are left to the garbage
            // collector.
            LogFrameErrors(frame);
            lock (videoFrames)
                if (freeVideoFrames.Count < videoFrameQueueLimit)
                    freeVideoFrames.Push(frame);
        }

        /// <summary>
        /// Takes the oldest audio frame: its data into content, its time, RTP timestamp and
        /// timestamp ratio; returns the data length, 0 when no frame is queued.
        /// </summary>
        public int GetCompleteAudioFrame(ref byte[] content, ref DateTime frameTime, ref uint timestamp, ref float? ratioTimestamp)
        {
            // The frame is dequeued under the lock, but its content is copied outside it, so the
            // receive thread can keep queuing audio meanwhile.
            RTPFrame frame;
            lock (audioFrames)
            {
                if (audioFrames.Count == 0)
                    return 0;
                frame = audioFrames.Dequeue();
            }
            int length = frame.GetFrameContent(ref content);
            // Falls back to the arrival time of the last packet when the receiver could not map
            // the RTP timestamp to a time.
            frameTime = frame.FrameTime != DateTime.MinValue ? frame.FrameTime : frame.LastPacketTime;
            timestamp = frame.Timestamp;
            ratioTimestamp = frame.RatioTimestamp;
            LogFrameErrors(frame);
            lock (audioFrames)
                freeAudioFrames.Push(frame);
            return length;
        }
        #endregion

        #region RTSP requests
        /// <summary>
        /// Sends a request. Before interleaved reading starts, waits for the reply (answering one
        /// 401 with credentials) and fails on a status other than 200; after it, the reply comes
        /// through the RTP participant and null is returned.
        /// </summary>
        private Response SendRequest(string method, string uri, string headers, string body = null)
        {
            lock (rtspSocket)
            {
                for (int attempt = 0; ; attempt++)
                {
                    // Every send, including the retry after a 401, takes a new CSeq.
                    int requestCSeq = ++cseq;
                    StringBuilder request = new StringBuilder();
                    request.AppendFormat("{0} {1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: Peldatro\r\n", method, uri, requestCSeq);
                    if (session != null)
                        request.Append("Session: " + session + "\r\n");
                    if (authenticate != null)
                        request.Append("Authorization: " + GetAuthorization(method, uri) + "\r\n");
                    request.Append(headers);
                    if (!string.IsNullOrEmpty(body))
                        request.Append("Content-Type: text/parameters\r\nContent-Length: " + Encoding.ASCII.GetByteCount(body) + "\r\n");
                    request.Append("\r\n").Append(body);

                    // The sent text goes to GetParameterSend before the send. The CSeq is
                    // remembered so an interleaved reply can be matched in OnRtspMessageReceive.
                    if (method == "GET_PARAMETER")
                    {
                        getParameterCSeq = requestCSeq;
                        GetParameterSendDelegate sendHandler = GetParameterSend;
                        if (sendHandler != null)
                            sendHandler(this, new GetParameterSendEventArgs(request.ToString()));
                    }
                    try
                    {
                        rtspSocket.Send(Encoding.ASCII.GetBytes(request.ToString()));
                    }
                    catch (Exception ex)
                    {
                        throw new RTSPCommandSendException(method, url, ex);
                    }
                    // Interleaved mode: the participant reads this socket, so the reply arrives
                    // through OnRtspMessageReceive and is not waited for here.
                    if (isInterleavedReading)
                        return null;

                    Response response = ReadResponse();
                    // Only the first 401 is retried, and only with a login set. If the challenge
                    // header is missing, TryGetValue clears authenticate and the 401 falls through
                    // to the throw below.
                    if (response.Code == 401 && attempt == 0 && !string.IsNullOrEmpty(connParams.login)
                        && response.Headers.TryGetValue("www-authenticate", out authenticate))
                        continue;
                    if (response.Code != 200)
                        throw new RtspServerResponseCodeNotOKException(response.Text);
                    if (method == "GET_PARAMETER")
                        OnGetParameterReceive(response.Text);
                    return response;
                }
            }
        }

        /// <summary>
        /// Reads one reply byte by byte up to the empty line, then its body, so nothing after it
        /// (interleaved RTP) is taken from the socket.
        /// </summary>
        private Response ReadResponse()
        {
            List<byte> head = new List<byte>();
            byte[] one = new byte[1];
            // Stops right after the first CRLFCRLF, so no byte past the reply head is consumed.
            while (head.Count < 4 || head[head.Count - 4] != '\r' || head[head.Count - 3] != '\n' || head[head.Count - 2] != '\r' || head[head.Count - 1] != '\n')
            {
                // A zero-byte read means the server closed the connection.
                if (rtspSocket.Receive(one) == 0)
                    throw new ServerAnswerNotContainRequiredDataException("RTSP reply");
                head.Add(one[0]);
            }

            Response response = new Response();
            response.Text = Encoding.ASCII.GetString(head.ToArray());
            string[] lines = response.Text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] status = lines[0].Split(' ');
            if (status.Length < 2 || !status[0].StartsWith("RTSP/") || !int.TryParse(status[1], out response.Code))
                throw new ServerAnswerNotContainRequiredDataException("RTSP status line");
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0)
                    response.Headers[lines[i].Substring(0, colon).Trim().ToLower()] = lines[i].Substring(colon + 1).Trim();
            }

            string contentLength;
            if (response.Headers.TryGetValue("content-length", out contentLength))
            {
                // Loops because one Receive can return less than asked.
                byte[] body = new byte[Convert.ToInt32(contentLength)];
                int read = 0;
                while (read < body.Length)
                {
                    int count = rtspSocket.Receive(body, read, body.Length - read, SocketFlags.None);
                    if (count == 0)
                        throw new ServerAnswerNotContainRequiredDataException("RTSP reply body");
                    read += count;
                }
                response.Body = Encoding.UTF8.GetString(body);
            }
            return response;
        }

        /// <summary>
        /// Basic or Digest (RFC 2617, without qop) credentials for the challenge received.
        /// </summary>
        private string GetAuthorization(string method, string uri)
        {
            // Any challenge that is not Digest is answered with Basic: base64 of "login:password".
            if (!authenticate.StartsWith("Digest", StringComparison.OrdinalIgnoreCase))
                return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(connParams.login + ":" + connParams.password));

            string realm = Regex.Match(authenticate, "realm=\"([^\"]*)\"").Groups[1].Value;
            string nonce = Regex.Match(authenticate, "nonce=\"([^\"]*)\"").Groups[1].Value;
            // Digest without qop: response = MD5(HA1 ":" nonce ":" HA2), where HA1 is
            // MD5(login:realm:password) and HA2 is MD5(method:uri), all as lower-case hex.
            string ha1 = Md5(connParams.login + ":" + realm + ":" + connParams.password);
            string ha2 = Md5(method + ":" + uri);
            return string.Format("Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", response=\"{4}\"",
                connParams.login, realm, nonce, uri, Md5(ha1 + ":" + nonce + ":" + ha2));
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }

        /// <summary>
        /// SETUP of one media: interleaved channels channel and channel + 1 on the RTSP
        /// connection, or a pair of UDP ports.
        /// </summary>
        private RtpParticipant Setup(SDPMedia media, int channel)
        {
            string trackUrl = GetTrackUrl(media);
            if (isTcp)
            {
                // Every SETUP reply must carry a session id; ReadSession throws otherwise and
                // stores it for later requests.
                ReadSession(SendRequest("SETUP", trackUrl, string.Format("Transport: RTP/AVP/TCP;unicast;interleaved={0}-{1}\r\n", channel, channel + 1)));
                // Over TCP all media share one connection, so audio reuses the video participant,
                // which reads both channel pairs.
                if (videoParticipant != null)
                    return videoParticipant;
                RtpTcpParticipant participant = new RtpTcpParticipant(rtspSocket, 0);
                participant.RtspMessageReceive += OnRtspMessageReceive;
                participant.RTCPTimer += FormReports;
                return participant;
            }

            // Each call binds port 0, takes the port the OS gave and releases it, so the two ports
            // are not necessarily adjacent and are only bound again by the participant.
            int rtpPort = GetFreeUdpPort(), rtcpPort = GetFreeUdpPort();
            Response response = SendRequest("SETUP", trackUrl, string.Format("Transport: RTP/AVP;unicast;client_port={0}-{1}\r\n", rtpPort, rtcpPort));
            ReadSession(response);
            string transport;
            // Accepts "server_port=6970-6971" or just "server_port=6970"; in the second case the
            // RTCP port becomes 6971.
            Match serverPort = Regex.Match(response.Headers.TryGetValue("transport", out transport) ? transport : "", @"server_port=(\d+)(-(\d+))?");
            if (!serverPort.Success)
                throw new ServerAnswerNotContainRequiredDataException("server_port");
            // The media is expected from the same host as the control connection.
            IPAddress server = ((IPEndPoint)rtspSocket.RemoteEndPoint).Address;
            int serverRtpPort = Convert.ToInt32(serverPort.Groups[1].Value);
            int serverRtcpPort = serverPort.Groups[3].Success ? Convert.ToInt32(serverPort.Groups[3].Value) : serverRtpPort + 1;
            RtpUdpParticipant udpParticipant = new RtpUdpParticipant(new IPEndPoint(IPAddress.Any, rtpPort), new IPEndPoint(server, serverRtpPort),
                new IPEndPoint(IPAddress.Any, rtcpPort), new IPEndPoint(server, serverRtcpPort), 0);
            udpParticipant.RTCPTimer += FormReports;
            return udpParticipant;
        }

        private void ReadSession(Response response)
        {
            string value;
            if (!response.Headers.TryGetValue("session", out value))
                throw new RTSPSessionIdReceivingException();
            // Drops parameters such as ";timeout=60", keeping only the id sent back in the Session
            // header.
            session = value.Split(';')[0].Trim();
        }

        private string GetTrackUrl(SDPMedia media)
        {
            string baseUrl = contentBase ?? url;
            SDPAttribute control = media.FindAttribute("control");
            // With no control attribute or "*", the media is set up on the base URL itself.
            if (control == null || control.Value == "*")
                return baseUrl;
            if (control.Value.StartsWith("rtsp://", StringComparison.OrdinalIgnoreCase))
                return control.Value;
            return baseUrl.TrimEnd('/') + "/" + control.Value;
        }

        private static int GetFreeUdpPort()
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.Bind(new IPEndPoint(IPAddress.Any, 0));
                return ((IPEndPoint)socket.LocalEndPoint).Port;
            }
        }

        private static int GetPort(Media media)
        {
            try
            {
                return media != null ? media.Port : 0;
            }
            catch (FormatException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Runs on a timer thread. isDisposed stops sends after Dispose, and errors are published,
        /// since nothing up the stack would catch them.
        /// </summary>
        private void SendGetParameter()
        {
            try
            {
                if (!isDisposed)
                    SendRequest("GET_PARAMETER", contentBase ?? url, "", GetParameterSendData);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        private void OnGetParameterReceive(string responseText)
        {
            GetParameterReceiveDelegate handler = GetParameterReceive;
            if (handler != null)
                handler(this, new GetParameterReceiveEventArgs(responseText));
        }

        /// <summary>
        /// Replies that came interleaved with the media.
        /// </summary>
        private void OnRtspMessageReceive(object sender, RtpTcpParticipant.RtspMessageReceiveEventArgs args)
        {
            Match m = cseqTemplate.Match(args.MessageText);
            // Only the reply to the latest GET_PARAMETER is raised; other interleaved replies,
            // such as the one to PLAY or TEARDOWN, are ignored.
            if (m.Success && Convert.ToInt32(m.Groups[1].Value) == getParameterCSeq)
                OnGetParameterReceive(args.MessageText);
        }
        #endregion

        #region RTP and RTCP
        private void StartReceive()
        {
            UpdateRtcpSendInterval();
            if (videoParticipant != null)
                videoParticipant.StartReceive(OnRtpData, OnRtcpData);
            // Over TCP audio and video share one participant, and starting it twice is skipped.
            if (audioParticipant != null && audioParticipant != videoParticipant)
                audioParticipant.StartReceive(OnRtpData, OnRtcpData);
            // Set only after reading has started, so requests before this point still read their
            // own replies.
            isInterleavedReading = isTcp;
        }

        private void UpdateRtcpSendInterval()
        {
            // 0 turns reports off. When enabled, the interval is at least 1000 ms: 500 gives 1000
            // and 5000 stays 5000.
            int interval = rtcpSendEnabled ? Math.Max(rtcpSendInterval, 1000) : 0;
            if (videoParticipant != null)
                videoParticipant.RTCPSendInterval = interval;
            if (audioParticipant != null)
                audioParticipant.RTCPSendInterval = interval;
        }

        private List<RTCPCompoundPacket> FormReports(RtpParticipant participant)
        {
            List<RTCPCompoundPacket> packets = new List<RTCPCompoundPacket>();
            string cname = "Peldatro@" + RtspSessionLocalEndPoint.Address;
            // A report is made only once the receiver holds a nonzero SSRC. Over TCP the shared
            // participant gets both video and audio reports in one list.
            if (participant == videoParticipant && videoReceiver.SSRC != 0)
                packets.Add(RTCPCompoundPacket.CreateReceiverReport(ownSSRC, videoReceiver, cname));
            if (participant == audioParticipant && audioReceiver != null && audioReceiver.SSRC != 0)
                packets.Add(RTCPCompoundPacket.CreateReceiverReport(ownSSRC, audioReceiver, cname));
            return packets;
        }

        private uint OnRtcpData(byte[] buffer, int start, int length)
        {
            RTCPCompoundPacket packet = RTCPCompoundPacket.Parse(buffer, start, length);
            // Sender reports are routed to the receiver whose SSRC matches; others are parsed but
            // not applied.
            if (packet.SenderSSRC == videoReceiver.SSRC)
                videoReceiver.Update(packet);
            else if (audioReceiver != null && packet.SenderSSRC == audioReceiver.SSRC)
                audioReceiver.Update(packet);
            return packet.SenderSSRC;
        }

        /// <returns>SSRC of the packet</returns>
        private uint OnRtpData(byte[] buffer, int start, int length)
        {
            RTPPacket packet = new RTPPacket(buffer, start, length);
            // Every RTP packet is counted, including payload types that match neither media.
            if (isStatisticAccumulation)
                statistic.PacketCount++;
            // Media are told apart only by payload type, not by channel or port.
            if (videoMedia != null && packet.PayloadType == videoPayloadType)
                OnVideoPacket(packet);
            else if (audioMedia != null && packet.PayloadType == audioPayloadType)
                OnAudioPacket(packet);
            return packet.SSRC;
        }

        /// <summary>
        /// Adds the packet to the frame of its timestamp; the marker packet closes the frame, and
        /// so does a packet of the next timestamp. A gap in sequence numbers marks the frame lost.
        /// </summary>
        private void OnVideoPacket(RTPPacket packet)
        {
            List<RTPFrame> completed = new List<RTPFrame>();
            List<RTPFrame> removed = new List<RTPFrame>();
            lock (videoFrames)
            {
                videoReceiver.Update(packet);
                // Lost count wraps at 16 bits. After 65535, packet 2 is a gap: (2 - 65535 - 1) &
                // 0xFFFF gives 2 lost, packets 0 and 1.
                uint sequence = packet.SequenceNumber & 0xFFFF;
                bool isGap = lastVideoSequence.HasValue && sequence != ((lastVideoSequence.Value + 1) & 0xFFFF);
                if (isGap && isStatisticAccumulation)
                    statistic.LostPacketCount += (int)((sequence - lastVideoSequence.Value - 1) & 0xFFFF);
                lastVideoSequence = sequence;

                // A new timestamp closes the open frame without a marker, so a lost marker packet
                // still ends that frame.
                if (currentVideoFrame != null && currentVideoFrame.Timestamp != packet.Timestamp)
                    completed.Add(CompleteVideoFrame(false));
                if (currentVideoFrame == null)
                {
                    currentVideoFrame = freeVideoFrames.Count > 0 ? freeVideoFrames.Pop() : CreateVideoFrame();
                    currentVideoFrame.Reset(packet.Timestamp);
                }
                // The gap marks the frame that receives the packet after it, which may be a new
                // one.
                if (isGap)
                    currentVideoFrame.SetLost();
                currentVideoFrame.AddPacket(packet);
                if (packet.Marker)
                    completed.Add(CompleteVideoFrame(true));

                // At 101 queued frames the whole queue is dropped rather than just the oldest, so
                // the reader starts again from fresh frames.
                if (videoFrames.Count > videoFrameQueueLimit)
                    while (videoFrames.Count > 0)
                        removed.Add(videoFrames.Dequeue());
            }

            // Events are raised after the lock is released, so a blocking handler does not hold
            // the lock that GetNextVideoFrame and FreeRTPVideoFrame need.
            foreach (RTPFrame frame in completed)
                OnRtpFrameReceive(frame);
            foreach (RTPFrame frame in removed)
            {
                QueueClearedHandler handler = QueueCleared;
                if (handler != null)
                    handler(frame);
                // Dropped frames go back to the spare stack after QueueCleared has seen them.
                FreeRTPVideoFrame(frame);
            }
        }

        /// <summary>
        /// Called only under the videoFrames lock. The same frame object is queued and returned for
        /// the event.
        /// </summary>
        private RTPFrame CompleteVideoFrame(bool isMarkerFound)
        {
            RTPFrame frame = currentVideoFrame;
            currentVideoFrame = null;
            frame.Close(isMarkerFound);
            frame.FrameTime = videoReceiver.GetTime(frame.Timestamp);
            // The smoothed timestamp ratio is set only once the receiver has a ratio; otherwise
            // the frame keeps whatever it held.
            if (videoReceiver.Ratio.HasValue)
                frame.RatioTimestamp = ratioStatistic.UpdateRatioTimeStamp(videoReceiver.Ratio.Value);
            videoFrames.Enqueue(frame);
            return frame;
        }

        /// <summary>
        /// Each audio packet is one frame.
        /// </summary>
        private void OnAudioPacket(RTPPacket packet)
        {
            RTPFrame frame;
            lock (audioFrames)
            {
                audioReceiver.Update(packet);
                frame = freeAudioFrames.Count > 0 ? freeAudioFrames.Pop() : CreateAudioFrame();
                frame.Reset(packet.Timestamp);
                frame.AddPacket(packet);
                frame.Close(true);
                frame.FrameTime = audioReceiver.GetTime(packet.Timestamp);
                frame.RatioTimestamp = audioReceiver.Ratio;
                audioFrames.Enqueue(frame);
                // On overflow only the oldest audio frame is dropped, straight into the spare
                // stack, with no QueueCleared event.
                if (audioFrames.Count > audioFrameQueueLimit)
                    freeAudioFrames.Push(audioFrames.Dequeue());
            }
            // One release per queued frame. A full or disposed semaphore is ignored, so audio
            // keeps queuing even when no one waits.
            try
            {
                if (audioIncomeSemaphore != null)
                    audioIncomeSemaphore.Release();
            }
            catch (SemaphoreFullException) { }
            catch (ObjectDisposedException) { }
            OnRtpFrameReceive(frame);
        }

        private RTPFrame CreateVideoFrame()
        {
            // The frame type follows the SDP video format; H.264 frames get the SPS and PPS, and
            // other formats get a plain RTPFrame.
            switch (VideoFormat)
            {
                case StreamFormat.H264:
                    return new RTPFrame_H264(connParams, Sps_Nal_Unit_Content, Pps_Nal_Unit_Content);
                case StreamFormat.H265:
                    return new RTPFrame_H265(connParams, videoMedia.Sprop_Max_Don_Diff);
                case StreamFormat.MJPEG:
                    return new RTPFrame_JPEG(connParams);
                default:
                    return new RTPFrame(connParams);
            }
        }

        private RTPFrame CreateAudioFrame()
        {
            switch (AudioFormat)
            {
                case StreamFormat.AMR:
                    return new RTPFrame_AMR(connParams, audioMedia.SpecificParameters);
                case StreamFormat.AAC:
                    return new RTPFrame_AAC(connParams);
                case StreamFormat.RtpData:
                // RtpData audio is handled the same as G.726, with the SDP bitrate.
                case StreamFormat.G726:
                    return new RTPFrame_G726(connParams, AudioBitrate);
                default:
                    return new RTPFrame(connParams);
            }
        }

        private void OnRtpFrameReceive(RTPFrame frame)
        {
            RtpFrameReceiveDelegate handler = RtpFrameReceive;
            if (handler == null)
                return;
            try
            {
                handler(this, new RtpFrameReceiveEventArgs(frame));
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new OnRtpFrameReceiveEventException(ex));
            }
        }

        private static void LogFrameErrors(RTPFrame frame)
        {
            // Frame errors are only logged at debug level, never thrown.
            if (log.IsDebugEnabled)
                foreach (Exception error in frame.Errors)
                    log.Debug(error.Message);
        }
        #endregion

        public void Dispose()
        {
            // A second call returns at once, so the constructor's failure path and a later caller
            // can both call it.
            if (isDisposed)
                return;
            isDisposed = true;
            if (getParameterTimer != null)
                getParameterTimer.Dispose();
            // No report follows the TEARDOWN; the participants stop before the socket under their reader closes: the reader
            // ends at the next packet, the reply or the server's close.
            RTCPSendEnabled = false;
            if (rtspSocket != null && session != null)
            {
                try
                {
                    // Makes TEARDOWN return right after sending, without waiting for a reply the
                    // participants may be reading.
                    isInterleavedReading = true;
                    SendRequest("TEARDOWN", contentBase ?? url, "");
                }
                catch { }
            }
            // A shared TCP participant is disposed once, through the video check below.
            if (audioParticipant != null && audioParticipant != videoParticipant)
                audioParticipant.Dispose();
            if (videoParticipant != null)
                videoParticipant.Dispose();
            if (rtspSocket != null)
                rtspSocket.Close();
            // Queued frames are dropped without returning them for reuse.
            lock (videoFrames)
                videoFrames.Clear();
            lock (audioFrames)
                audioFrames.Clear();
        }
    }
}
