/*
 * Receives a camera's multipart/x-mixed-replace video over a raw TCP socket, and offers static
 * helpers for sending parameter requests to the camera's web interface. Start connects the socket;
 * the worker loop then sends an HTTP/1.0 GET with Basic authorization and registers the instance
 * in the shared openSources list. It reads the response into a 512 KiB buffer, takes the boundary
 * from the response headers and hands each part between boundaries to a StreamFrame, raising
 * OnNewFrame for complete ones. Frame times are stamped under one lock shared by all instances, so
 * they strictly increase, and a ping timer signals a stop when no successful read is recorded
 * within videoLostTimeout. The static helpers build authorized HttpWebRequests, split over-long
 * query strings into several requests and send raw GET requests over a socket.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Peldatro.DifferentPublishExceptions;
using Peldatro.Camera;
using Peldatro.ApplicationLog;
using Peldatro.ApplicationEnviroment;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.Net;
using Peldatro.CameraStream;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using VideoSource;

namespace Peldatro.WebSourceView
{
    public class HttpSource : WebSource
    {
        /// <summary>
        /// Set by Start and used by WorkerThread; it is closed and set to null both when the worker
        /// ends and on Dispose.
        /// </summary>
        protected Socket streamSocket;

        /// <summary>
        /// Static, so frame timestamps are ordered across every HttpSource in the process, not per
        /// stream.
        /// </summary>
        protected static object timeLock = new object();
        protected static DateTime lastSetPacketTime = DateTime.MinValue;
        /// <summary>
        /// Lower bound that GetWebRequest applies to ServicePointManager.DefaultConnectionLimit. It
        /// is static, so setting DefaultConnectionLimit on any instance changes it for all
        /// instances and for the static helpers.
        /// </summary>
        protected static int defaultConnectionLimit = 24;

        public int DefaultConnectionLimit
        {
            get { return defaultConnectionLimit; }
            set { defaultConnectionLimit = value; }
        }

        /// <summary>
        /// Bytes placed before the boundary text taken from the headers. It is empty here, so the
        /// boundary is matched exactly as the header gives it.
        /// </summary>
        protected string boundaryPrefix = "";

        public HttpSource(string source, ConString connectingParams, StreamInfo streamInfo)
            : base(source, connectingParams, streamInfo)
        {
        }

        public HttpSource()
            : base()
        {
        }


        #region VideoSource.IVideoSource Members

        /// <summary>
        /// The socket is connected before base.Start because the worker sends its request on
        /// streamSocket. A thread abort is swallowed. Any other failure, such as an unparsable IP
        /// or a refused connection, is rethrown as HttpSourceCreateException with the cause as
        /// inner exception.
        /// </summary>
        public override void Start()
        {
            try
            {
                streamSocket = ConnectSocket(this.connectingParams.ip, streamInfo.Port);
                base.Start();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                throw new HttpSourceCreateException(this.connectingParams, e);
            }
        }



        protected override void WorkerThread()
        {
            // seek marks the first unconsumed byte and dataEnd the end of received data; each
            // Receive appends at most bufferReadSize bytes at dataEnd.
            int bufferSize = 512 * 1024;
            byte[] buffer = new byte[bufferSize];
            int bufferReadSize = 1024;
            StreamFrame streamFrame = new StreamFrame(bufferSize, streamInfo);

            int seek = 0, dataEnd = 0, byteCount = 0;

            byte[] boundary = null;
            int boundaryPoint = 0;
            int boundaryLength = 0;

            int findPoint;
            ASCIIEncoding encoder = new ASCIIEncoding();

            string curType = "multipart/x-mixed-replace";

            try
            {
                // The request path is source. Credentials go as login:password, encoded with the
                // system default code page and then Base64, in an Authorization: Basic header, and
                // a blank line ends the request.
                string httpGetParameters =
                    "GET /" + source + " HTTP/1.0\r\n" +
                    "Authorization: Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(connectingParams.login + ":" + connectingParams.password)) +
                    "\r\n\r\n";
                byte[] byteParams = Encoding.ASCII.GetBytes(httpGetParameters);

                streamSocket.Send(byteParams, byteParams.Length, SocketFlags.None);

                // The source is registered in openSources only after the request has been sent, so
                // GetConnectingCount never counts a source whose connect or send failed.
                curState = StreamState.Added;
                lock (openSources)
                    openSources.Add(this);
                OnCameraStreamStateChanged(curState, "");

                // Counters are reset and the ping timer is started just before reading begins, so
                // the video-lost timeout is measured from here.
                streamInfo.InitCounts();
                StartPingTimer();

                // WaitOne with a zero timeout only polls the stop event; the loop blocks only in
                // Receive.
                while (stopEvent.WaitOne(0, true) == false)
                {
                    #region Сдвиг буфера

                    // Before each read, if fewer than bufferReadSize + 1 bytes remain free, the
                    // unconsumed bytes from seek onward are moved to the start. Example: seek
                    // 500000 and dataEnd 523300 give 523300 + 1025 > 524288, so 23301 bytes are
                    // copied and dataEnd becomes 23300.
                    if (dataEnd + bufferReadSize + 1 > bufferSize)
                    {
                        // A full buffer with no boundary yet means no multipart Content-Type
                        // header was accepted, so the stream ends with a header error instead of
                        // shifting.
                        if (boundaryLength == 0)
                        {
                            throw new CameraResponseHeaderException(connectingParams, "Content-Type: " + curType);
                        }

                        Array.Copy(buffer, seek, buffer, 0, dataEnd - seek + 1);
                        dataEnd = dataEnd - seek;
                        seek = 0;
                    }

                    #endregion

                    byteCount = streamSocket.Receive(buffer, dataEnd, bufferReadSize, SocketFlags.None);

                    // A zero-byte read does not end the loop; the thread waits 250 ms and tries
                    // again until it is stopped.
                    if (byteCount == 0)
                    {
                        Thread.Sleep(250);
                        continue;
                    }

                    dataEnd += byteCount;
                    streamInfo.ByteCount += byteCount;

                    #region Заголовки ответа

                    // Any "HTTP" in the unconsumed data is taken as the start of a response header
                    // block, so a later header block can replace the boundary.
                    findPoint = ToolsClass.Find(buffer, encoder.GetBytes("HTTP"), seek, dataEnd);
                    if (findPoint != -1)
                    {
                        // curLength spans from "HTTP" through the blank line that ends the
                        // headers. If that blank line has not arrived yet, Find yields -1 and
                        // curLength becomes 3 minus findPoint, which is below 4, so the loop reads
                        // more.
                        int curLength = ToolsClass.Find(buffer, new byte[] { Convert.ToByte('\r'), Convert.ToByte('\n'), Convert.ToByte('\r'), Convert.ToByte('\n') }, findPoint + 1, dataEnd - findPoint) + 4 - findPoint;

                        if (curLength < 4)
                        {
                            continue;
                        }

                        string headers = Encoding.Default.GetString(buffer, findPoint, curLength);

                        // A response that is not multipart/x-mixed-replace, such as an error page,
                        // is dropped by discarding all buffered data.
                        if (!headers.Contains(curType))
                        {
                            dataEnd = 0;
                            continue;
                        }

                        seek = findPoint + curLength;

                        //grabbing boundary from header
                        findPoint = headers.IndexOf("boundary=", 0);
                        // Takes the text after "boundary=" up to the line's carriage return.
                        // Example: "boundary=abc\r" gives curLength 12; skipping the 9 characters
                        // of "boundary=" leaves "abc", and adding CRLF gives a 5-byte boundary.
                        curLength = headers.IndexOf('\r', findPoint + 1) - findPoint;

                        boundary = encoder.GetBytes(boundaryPrefix + headers.Substring(findPoint + 9, curLength - 9) + '\r' + '\n');
                        boundaryLength = boundary.Length;
                    }

                    #endregion

                    // No parts are read until a boundary is known.
                    if (boundaryLength == 0)
                    {
                        continue;
                    }

                    #region Получение данных

                    //find the next frame beginning
                    boundaryPoint = ToolsClass.Find(buffer, boundary, seek, dataEnd - seek);

                    // Data that starts at the boundary is skipped past it; otherwise, the bytes
                    // before a later boundary form one part.
                    if (boundaryPoint == seek)
                    {
                        seek += boundaryLength;
                    }
                    else
                    {
                        if (boundaryPoint != -1)
                        {
                            // Subtracting 2 drops the CRLF that precedes the boundary, so only the
                            // part's own bytes are parsed.
                            int currentLength = boundaryPoint - seek - 2;

                            if (currentLength > 0)
                            {
                                streamFrame.ParsingBuffer(buffer, seek, currentLength, false);

                                // If the clock has not moved past the last stamped time, the frame
                                // gets that time plus one tick. Example: two frames read at the
                                // same clock value T get T and T plus one tick, even when they
                                // come from different sources.
                                lock (timeLock)
                                {
                                    streamFrame.FrameTime = DateTime.Now;

                                    if (lastSetPacketTime >= streamFrame.FrameTime)
                                    {
                                        lastSetPacketTime = lastSetPacketTime.AddTicks(1);
                                        streamFrame.FrameTime = lastSetPacketTime;
                                    }
                                    else
                                    {
                                        lastSetPacketTime = streamFrame.FrameTime;
                                    }
                                }

                                // Only complete frames are raised through OnNewFrame; incomplete
                                // ones are counted in IncompleteFrameCount and
                                // lostVideoFrameCount.
                                if (streamFrame.IsCompleted)
                                {
                                    OnNewFrame(streamFrame);
                                }
                                else
                                {
                                    streamInfo.IncompleteFrameCount++;
                                    lostVideoFrameCount++;
                                    streamInfo.ByteCount += streamFrame.Length;

                                    lastSuccessReadTime = streamFrame.FrameTime;
                                }

                                // One StreamFrame is reused for every part, so it is cleared after
                                // each one.
                                streamFrame.Clear();
                            }

                            // When no later boundary is found, seek stays put and the partial part
                            // waits in the buffer for more data.
                            seek = boundaryPoint + boundaryLength;
                        }
                    }

                    #endregion
                }
            }
            catch (ThreadAbortException)
            {
                // A thread abort ends the worker without publishing anything; the finally block
                // still closes the socket.
                return;
            }
            catch (CameraResponseHeaderException e)
            {
                // A header error is kept in fatalError rather than published.
                fatalError = e;
            }
            catch (SocketException e)
            {
                try
                {
                    // A timed-out socket becomes RequestStreamTimeoutException and any other
                    // socket error becomes WrapperSocketException; both are thrown only so that
                    // the inner catch publishes them.
                    if (new WrapperSocketException(e).ErrorType == SocketError.TimedOut)
                    {
                        throw new RequestStreamTimeoutException(connectingParams.ip);
                    }

                    throw new WrapperSocketException(e);
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex);
                }
            }
            catch (Exception e)
            {
                // Other failures are published, wrapped in CameraStreamReceivingException with the
                // connection parameters.
                ExceptionManager.Publish(new CameraStreamReceivingException(connectingParams, e));
            }
            finally
            {
                // Runs on every exit from the loop, so the socket is released whether the worker
                // stopped or failed.
                if (streamSocket != null)
                {
                    streamSocket.Close();
                    streamSocket = null;
                }
            }
        }



        /// <summary>
        /// connect to camera server
        /// </summary>
        public Socket ConnectSocket(string server, int port)
        {
            // IPAddress.Parse accepts only a literal address, so a host name throws here instead
            // of being resolved.
            IPEndPoint hostEndPoint = new IPEndPoint(IPAddress.Parse(server), port);

            //Creates the Socket for sending data over TCP
            Socket s = new Socket(hostEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            // Connects to host using IP address and port that was specified 
            s.Connect(hostEndPoint);

            // Makes sure we are the ones connected ...
            if (!s.Connected)
            {
                // If not then close the socket
                s.Close();
                // A socket that is not connected after Connect is closed, and null is returned
                // instead of an exception.
                s = null;
            }

            return s;
        }



        protected override void pingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Timer callbacks run on pool threads, so the application culture is set before the
            // localized message is read.
            Thread.CurrentThread.CurrentCulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;

            System.Timers.Timer pt = sender as System.Timers.Timer;

            // Fires when the time since lastSuccessReadTime exceeds videoLostTimeout milliseconds.
            // The timer is stopped first so it does not fire again, and then the source is
            // signalled to stop. Example: videoLostTimeout 5000 gives a note formatted with "5".
            if (e.SignalTime - lastSuccessReadTime > new TimeSpan(0, 0, 0, 0, videoLostTimeout))
            {
                pt.Stop();

                streamStateChangeNote = String.Format(Messages.VideoLostTimeoutExceed, (videoLostTimeout / 1000d).ToString());

                SignalToStop();
            }
        }

        /// <summary>
        /// Shared by all instances and guarded by locking the list itself. Entries are added by
        /// WorkerThread and removed lazily by GetConnectingCount once stopped.
        /// </summary>
        private static readonly List<HttpSource> openSources = new List<HttpSource>();

        /// <summary>How many HTTP streams of this class are open to the device's address.</summary>
        public static int GetConnectingCount(IAMCamera device)
        {
            lock (openSources)
            {
                // Stopped sources are pruned first, so the count covers only streams that are not
                // stopped, matched on both IP and port.
                openSources.RemoveAll(s => s.curState == StreamState.Stopped);
                return openSources.Count(s => s.connectingParams.ip == device.conString.ip && s.connectingParams.port == device.conString.port);
            }
        }

        /// <summary>
        /// Whether the device's RTSP server is on (General.Network.RTSP.Enabled); isEnable tells
        /// whether the device has that switch at all.
        /// </summary>
        public static bool IsRTSPEnabled(IAMCamera device, out bool isEnable)
        {
            // isEnable is true whenever the camera reports the key at all; the result is true only
            // for the value "1".
            CameraResponse response = new CameraResponse(GetWebRequest(ParamAddress(device.conString) + "list&group=General.Network.RTSP.Enabled", device.conString, true, true), device.conString);
            string value = response["root.general.network.rtsp.enabled"];
            isEnable = value != null;
            return value == "1";
        }

        public static void SetRTSPEnabled(ConString conString, bool on)
        {
            // Nothing is read from the response; the update is carried entirely in the query
            // string.
            new CameraResponse(GetWebRequest(ParamAddress(conString) + "update&General.Network.RTSP.Enabled=" + (on ? "1" : "0"), conString, true, true), conString);
        }

        private static string ParamAddress(ConString conString)
        {
            return "http://" + conString.ip + ((conString.port > 0 && conString.port != 80) ? ":" + conString.port.ToString() : "") + "/cgi-bin/admin/param?action=";
        }

        /// <summary>
        /// Creates a GET request for a camera page. Login and password must both be non-empty or
        /// InvalidAuthorizationParametersException is thrown, even when isBasicAuthorization is
        /// false. A timeout above 0 (ms) replaces the request's default one.
        /// </summary>
        public static HttpWebRequest GetWebRequest(string pageAddress, ConString connectingParams, bool isEmptyWebProxy = true, bool isBasicAuthorization = true, int timeout = 0)
        {
            // A null ConString is passed on to the exception, which then reports both credentials
            // as missing.
            if (connectingParams == null || String.IsNullOrEmpty(connectingParams.login) || String.IsNullOrEmpty(connectingParams.password))
            {
                throw new InvalidAuthorizationParametersException(connectingParams);
            }

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(pageAddress);

            webRequest.ProtocolVersion = HttpVersion.Version11;
            webRequest.Method = "GET";

            if (isEmptyWebProxy)
            {
                // Uses an empty proxy so the request goes straight to the camera.
                webRequest.Proxy = GlobalProxySelection.GetEmptyWebProxy();
            }

            // Raises the process-wide HTTP connection limit to at least defaultConnectionLimit; it
            // is never lowered here.
            if (ServicePointManager.DefaultConnectionLimit < defaultConnectionLimit)
            {
                ServicePointManager.DefaultConnectionLimit = defaultConnectionLimit;
            }

            if (isBasicAuthorization)
            {
                // The header is added directly, so credentials go out with the first request
                // instead of waiting for an authentication challenge.
                webRequest.Headers.Add("Authorization: Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(connectingParams.login + ":" + connectingParams.password)));
            }

            if (timeout > 0)
            {
                webRequest.Timeout = timeout;
            }

            return webRequest;
        }

        /// <summary>
        /// The timeout is the one requestTimeout gives for the camera's address.
        /// </summary>
        public static HttpWebRequest GetWebRequest(string pageAddress, ConString connectingParams, IRequestTimeout requestTimeout, bool isEmptyWebProxy = true, bool isBasicAuthorization = true)
        {
            // If either requestTimeout or connectingParams is null, the timeout is 0, which keeps
            // the request's default.
            return GetWebRequest(pageAddress, connectingParams, isEmptyWebProxy, isBasicAuthorization, (requestTimeout != null && connectingParams != null) ? requestTimeout.GetRequestTimeoutByIP(connectingParams.ip) : 0);
        }


        /// <summary>
        /// Unlike GetWebRequest, this makes no credential check and sets no proxy, protocol, method
        /// or header. The NetworkCredential is used only when the server asks for authentication.
        /// </summary>
        public static HttpWebRequest GetWebRequestUseCredentionals(string pageAddress, ConString connectingParams)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(pageAddress);

            webRequest.Credentials = new NetworkCredential(connectingParams.login, connectingParams.password);

            return webRequest;
        }


        /// <summary>
        /// Builds one request per piece from SplitRequest, each with the default proxy and Basic
        /// authorization settings, so each is subject to the same credential check.
        /// </summary>
        public static HttpWebRequest[] GetWebRequest(string pageAddress, ConString connectingParams, int cutLength)
        {
            List<string> pageAddresses = SplitRequest(pageAddress, cutLength);

            List<HttpWebRequest> requests = new List<HttpWebRequest>();

            for (int i = 0; i < pageAddresses.Count; i++)
            {
                requests.Add(GetWebRequest(pageAddresses[i], connectingParams));
            }

            return requests.ToArray();
        }

        public static HttpWebRequest[] GetWebRequestUseCredentionals(string pageAddress, ConString connectingParams, int curLength)
        {
            List<string> pageAddresses = SplitRequest(pageAddress, curLength);

            List<HttpWebRequest> requests = new List<HttpWebRequest>();

            requests = pageAddresses.Select(r => GetWebRequestUseCredentionals(r, connectingParams)).ToList();

            return requests.ToArray();
        }

        /// <summary>
        /// If page address length if more then cutLength, page address will be cut at cutLength.
        /// </summary>
        /// <param name="pageAddress"></param>
        /// <param name="cutLength"></param>
        /// <returns></returns>
        private static List<string> SplitRequest(string pageAddress, int strLength)
        {
            // Limits below 255 are raised to 255.
            int cutLength = strLength;

            if (cutLength < 255)
            {
                cutLength = 255;
            }

            List<string> pageAddresses = new List<string>();
            string splitPageAddress = "";

            if (pageAddress.Length > cutLength)
            {
                // The first piece, the path with its first parameter, starts every chunk, and
                // later parameters are appended while the chunk stays shorter than cutLength.
                // Example with cutLength 255: a 100-character first piece followed by three
                // 90-character parameters gives three addresses of 191 characters each. A single
                // parameter longer than the limit still produces a chunk above it.
                string[] splitStrs = pageAddress.Split('&');

                splitPageAddress = splitStrs[0];

                for (int i = 1; i < splitStrs.Length; i++)
                {
                    if ((splitPageAddress.Length + 1 + splitStrs[i].Length) < cutLength)
                    {
                        splitPageAddress += "&" + splitStrs[i];
                    }
                    else
                    {
                        pageAddresses.Add(splitPageAddress);
                        splitPageAddress = splitStrs[0] + "&" + splitStrs[i];
                    }
                }

                pageAddresses.Add(splitPageAddress);
            }
            else
            {
                pageAddresses.Add(pageAddress);
            }

            return pageAddresses;
        }

        public static string SendRequestOverSocket(string pageAddress, ConString conString, IRequestTimeout requestTimeout, bool isAnswerRequired = false)
        {
            // Without requestTimeout the timeout is 0; conString.ip is read only when
            // requestTimeout is given.
            return SendRequestOverSocket(pageAddress, conString, isAnswerRequired, (requestTimeout != null) ? requestTimeout.GetRequestTimeoutByIP(conString.ip) : 0);
        }

        /// <summary>
        /// A timeout above 0 (ms) bounds each send and receive on the socket.
        /// </summary>
        public static string SendRequestOverSocket(string pageAddress, ConString conString, bool isAnswerRequired = false, int timeout = 0)
        {
            string respond;

            Socket webSocket = null;

            try
            {
                HttpWebRequest request = null;

                try
                {
                    // GetWebRequest is used only to check the credentials and to supply the path
                    // and Authorization header. The request itself is not sent; its headers are
                    // copied into raw HTTP/1.0 text.
                    request = GetWebRequest(pageAddress, conString);

                    string httpSendRequestedParams =
                        "GET " + request.Address.PathAndQuery + " HTTP/1.0\r\n";

                    foreach (string hKey in request.Headers.AllKeys)
                    {
                        httpSendRequestedParams += hKey + ": " + request.Headers[hKey] + "\r\n";
                    }

                    httpSendRequestedParams += "Host: " + conString.ip + "\r\n";
                    httpSendRequestedParams += "Connection: Keep-Alive\r\n\r\n";

                    webSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // A timeout of 0 makes the socket wait without limit. The socket is IPv4 only
                    // and connects to conString.HttpPort.
                    webSocket.SendTimeout = webSocket.ReceiveTimeout = timeout;
                    webSocket.Connect(new IPEndPoint(IPAddress.Parse(conString.ip), conString.HttpPort));

                    byte[] byteSendRequestedParams = Encoding.ASCII.GetBytes(httpSendRequestedParams);

                    webSocket.Send(byteSendRequestedParams, byteSendRequestedParams.Length, SocketFlags.None);
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    // Failures while building, connecting or sending are wrapped in
                    // CameraParamsSetException, with the query string when the request was
                    // created.
                    throw new CameraParamsSetException(conString, (request != null) ? request.Address.Query : "", e);
                }

                if (isAnswerRequired)
                {
                    try
                    {
                        // Reads at most 10 KiB and stops after any receive that leaves no further
                        // bytes queued, so only what has arrived by then is returned, decoded as
                        // ASCII.
                        byte[] buffer = new byte[10 * 1024];

                        int bytesReceived = 0;

                        while (bytesReceived < buffer.Length)
                        {
                            bytesReceived += webSocket.Receive(buffer, bytesReceived, buffer.Length - bytesReceived, SocketFlags.None);

                            if (webSocket.Available == 0)
                            {
                                break;
                            }
                        }

                        respond = (bytesReceived > 0) ? Encoding.ASCII.GetString(buffer, 0, bytesReceived) : "";
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        throw new ReceiveMessageFromSocketException((IPEndPoint)webSocket.RemoteEndPoint, e);
                    }
                }
                else
                {
                    respond = "";
                }
            }
            finally
            {
                if (webSocket != null)
                {
                    // Closed on every path, including when the wrapping catches throw.
                    webSocket.Close();
                }
            }

            return respond;
        }

        /// <summary>
        /// The base is disposed first; streamSocket is set to null even if Close throws.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (streamSocket != null)
            {
                try
                {
                    streamSocket.Close();
                }
                finally
                {
                    streamSocket = null;
                }
            }
        }

        #endregion
    }
}
