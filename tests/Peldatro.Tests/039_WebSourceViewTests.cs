/*
 * Runs the camera HTTP layer against real loopback sockets. LoopbackCamera and Reply give each
 * test a small server with a scripted answer. Cam and Request build the ConString and the
 * HttpWebRequest that HttpSource.GetWebRequest makes from it. CameraResponse sends the request,
 * parses the body into key lines, serves repeats from a cache, and turns error statuses and failed
 * connections into CameraErrorResponseException. Later tests drive HttpSource as a stream source
 * and record frames to an AVI through a BSSeries camera, using IndexOf to find payload bytes in
 * the written file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Peldatro.Camera;
using Peldatro.CameraStream;
using Peldatro.WebSourceView;
using StandIns;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    public class WebSourceViewTests
    {
        /// <summary>
        /// An HTTP server on 127.0.0.1: each request gets the reply reply(requestText) and the
        /// connection is closed. Counts the requests.
        /// </summary>
        private sealed class LoopbackCamera : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free port; Port reads the chosen one back once the
            /// listener has started.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            public int Requests;
            public string LastRequest = "";

            public LoopbackCamera(Func<string, string> reply)
            {
                listener.Start();
                // The handler gets the request text and the stream to answer on; Requests goes
                // through Interlocked because the handler may run on a thread other than the
                // test's.
                DeviceServer.ListenHttp(listener, (stream, request) =>
                {
                    Interlocked.Increment(ref Requests);
                    LastRequest = request;
                    DeviceServer.Write(stream, Encoding.ASCII.GetBytes(reply(request)));
                });
            }

            public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

            public void Dispose() { listener.Stop(); }
        }

        private static string Reply(string status, string body, string headers = "")
        {
            // Content-Length is the body's char count, which matches its byte count because the
            // reply is sent as ASCII; each extra header must end in CRLF, since it goes straight
            // before Content-Length.
            return "HTTP/1.0 " + status + "\r\nContent-Type: text/plain\r\n" + headers + "Content-Length: " + body.Length + "\r\n\r\n" + body;
        }

        private static ConString Cam(int port)
        {
            // port and HttpPort both point at the same loopback server.
            return new ConString { ip = "127.0.0.1", port = (ushort)port, HttpPort = (ushort)port, login = "admin", password = "pw" };
        }

        private static HttpWebRequest Request(ConString cs, string path)
        {
            // Requests built here carry Basic credentials from cs, which the first test reads back
            // from the raw request.
            return HttpSource.GetWebRequest("http://" + cs.HttpHost + path, cs, true, true);
        }

        [Fact]
        public void CgiReplyOfKeyValueLinesIsReadWithBasicAuthorization()
        {
            using (var cam = new LoopbackCamera(r => Reply("200 OK", "softwareversion=V2.1.3\r\nDeviceModel=BS1114\r\nchannelnum=4\r\n")))
            {
                ConString cs = Cam(cam.Port);
                var response = new CameraResponse(Request(cs, "/cgi-bin/systeminfo_cgi?user=admin&pwd=pw"));

                Assert.Equal(HttpStatusCode.OK, response.ResponseCode);
                // Keys are lower-cased (DeviceModel becomes devicemodel), the indexer reads the
                // same table, and BodyLinesStr keeps the raw text.
                Assert.Equal("BS1114", response.BodyLines["devicemodel"]);
                Assert.Equal("4", response["channelnum"]);
                Assert.Contains("softwareversion=V2.1.3", response.BodyLinesStr);
                // The query goes out unchanged on an HTTP/1.1 request line, and the Basic header
                // is the base64 of login:password.
                Assert.Contains("GET /cgi-bin/systeminfo_cgi?user=admin&pwd=pw HTTP/1.1", cam.LastRequest);
                Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:pw")), cam.LastRequest);
            }
        }

        [Fact]
        public void ParamListReplyKeysAreLowerCasedAndPlainLinesAreKeysThemselves()
        {
            string body = "root.Brand.ProdShortName=NV103\r\nroot.Network.RTSP.Port=554\r\nroot.Brand.WebURL=www.peldatro.ru\r\nAdmin:secret:1\r\nPermission denied\r\n";
            using (var cam = new LoopbackCamera(r => Reply("200 OK", body)))
            {
                ConString cs = Cam(cam.Port);
                var response = new CameraResponse(Request(cs, "/cgi-bin/admin/param.cgi?action=list&group=Brand"), null, 0, true);

                Assert.Equal("NV103", response.BodyLines["root.brand.prodshortname"]);
                Assert.Equal("554", response["root.network.rtsp.port"]);
                Assert.Equal("www.peldatro.ru", response["root.brand.weburl"]);
                // Lines without '=' become keys as they stand, with their case kept, so all five
                // lines are counted.
                Assert.True(response.BodyLines.ContainsKey("Admin:secret:1"));
                Assert.True(response.BodyLines.ContainsKey("Permission denied"));
                Assert.Equal(5, response.BodyLines.Count);
            }
        }

        [Fact]
        public void UnauthorizedIsReturnedWithItsChallengeOnlyWhenNoAuthorizationWasSent()
        {
            string challenge = "WWW-Authenticate: Digest realm=\"nvr\", nonce=\"abc\"\r\n";
            using (var cam = new LoopbackCamera(r => Reply("401 Unauthorized", "Authentication Error: Access denied, authentication error", challenge)))
            {
                ConString cs = Cam(cam.Port);

                // With the last flags false, no authorization is sent, and the 401 comes back as a
                // normal response carrying its challenge header.
                var response = new CameraResponse(HttpSource.GetWebRequest("http://" + cs.HttpHost + "/auth/login", cs, true, false), null, 0, false);
                Assert.Equal(HttpStatusCode.Unauthorized, response.ResponseCode);
                Assert.StartsWith("Digest realm=\"nvr\"", response.ResponseHeaders["WWW-Authenticate"]);

                // The same 401 on a request that did carry credentials throws
                // CameraUnauthorizedResponseException; it is a CameraErrorResponseException whose
                // message holds the status line and the body.
                var e = Assert.Throws<CameraUnauthorizedResponseException>(() => new CameraResponse(Request(cs, "/cgi-bin/admin/privacy.cgi"), null, 0, true));
                Assert.IsAssignableFrom<CameraErrorResponseException>(e);
                Assert.Contains("401 Unauthorized", e.Message);
                Assert.Contains("Authentication Error: Access denied, authentication error", e.Message);
            }
        }

        [Fact]
        public void ErrorStatusAndUnreachableCameraThrowCameraErrorResponseWithTheWebException()
        {
            using (var cam = new LoopbackCamera(r => Reply("404 Not Found", "no such cgi")))
            {
                ConString cs = Cam(cam.Port);
                var e = Assert.Throws<CameraErrorResponseException>(() => new CameraResponse(Request(cs, "/cgi-bin/systeminfo_cgi")));
                // The 404 is wrapped with its WebException as the inner exception (status
                // ProtocolError), and the message names the camera host.
                Assert.Equal(WebExceptionStatus.ProtocolError, ((WebException)e.InnerException).Status);
                Assert.Contains("127.0.0.1", e.Message);
            }

            // Starting and stopping a listener gives a port that nothing listens on, so the
            // connection itself fails, and that WebException is wrapped the same way.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var down = Assert.Throws<CameraErrorResponseException>(() => new CameraResponse(Request(Cam(closedPort), "/cgi-bin/systeminfo_cgi")));
            Assert.IsType<WebException>(down.InnerException);
        }

        [Fact]
        public void RepliesWithinTheRequestLifetimeComeFromTheCache()
        {
            using (var cam = new LoopbackCamera(r => Reply("200 OK", "root.General.Brand.ProdNbr=N3011\r\n")))
            {
                ConString cs = Cam(cam.Port);
                string path = "/cgi-bin/admin/param?action=list&group=General.Brand";

                // Both responses use cs, a lifetime of 30 and the same URL, so the second is
                // answered from the cache and the server sees only one request.
                var first = new CameraResponse(Request(cs, path), cs, 30, true);
                // Removing the key from the first response's table does not take it from the
                // cached answer, as the check on second shows.
                first.BodyLines.Remove("root.general.brand.prodnbr");
                var second = new CameraResponse(Request(cs, path), cs, 30, true);

                Assert.False(first.IsCashed);
                Assert.True(second.IsCashed);
                Assert.Equal("N3011", second["root.general.brand.prodnbr"]);
                Assert.Equal(1, cam.Requests);
            }
        }

        [Fact]
        public void RequestWithoutPasswordIsRefused()
        {
            var cs = new ConString { ip = "127.0.0.1", login = "admin", password = "" };
            // GetWebRequest itself refuses the empty password, so no server is needed.
            var e = Assert.Throws<InvalidAuthorizationParametersException>(() => HttpSource.GetWebRequest("http://127.0.0.1/cgi-bin/x", cs, true, true));
            Assert.Contains("password", e.Message);
        }

        [Fact]
        public void MjpegStreamIsCutIntoJpegFrames()
        {
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4, 0xFF, 0xD9 };
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string request = null;
            // A hand-written server that reads the request head and sends a multipart header with
            // boundary myboundary. It then sends 50 parts of the 10-byte image, one every 100 ms,
            // each with its Content-Length and a trailing CRLF.
            var server = new Thread(() =>
            {
                // Any exception, such as a write failing once the source disconnects or the
                // listener stops, simply ends the thread.
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream s = client.GetStream();
                        request = DeviceServer.ReadHead(s);
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=myboundary\r\n\r\n");
                        s.Write(head, 0, head.Length);
                        for (int i = 0; i < 50; i++)
                        {
                            byte[] part = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
                            s.Write(part, 0, part.Length);
                            s.Write(jpeg, 0, jpeg.Length);
                            s.Write(new byte[] { 13, 10 }, 0, 2);
                            Thread.Sleep(100);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true };
            // As a background thread, it cannot keep the process alive while AcceptTcpClient is
            // still waiting.
            server.Start();

            ConString cs = Cam(((IPEndPoint)listener.LocalEndpoint).Port);
            var info = new StreamInfo { Port = ((IPEndPoint)listener.LocalEndpoint).Port };
            StreamFrame got = null;
            var arrived = new ManualResetEvent(false);
            var source = new HttpSource("video.mjpg", cs, info);
            // Only the first frame is kept, cloned so the checks below use a copy of it.
            source.NewFrame += (sender, frame) => { if (got == null) { got = (StreamFrame)frame.Clone(); arrived.Set(); } };
            try
            {
                source.Start();
                Assert.True(arrived.WaitOne(10000));
                // The stream request uses HTTP/1.0, unlike the HTTP/1.1 CGI requests above.
                Assert.StartsWith("GET /video.mjpg HTTP/1.0", request);
                Assert.True(got.IsVideo);
                // Only the first 10 bytes of Content are compared with the image.
                Assert.Equal(jpeg, got.Content.Take(jpeg.Length));
            }
            finally
            {
                source.SignalToStop();
                listener.Stop();
                source.Dispose();
            }
        }

        [Fact]
        public void VideoLostTimeoutOfZeroTurnsTheRunningAlarmOff()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var asked = new ManualResetEvent(false);
            // This server reads the request and then sends nothing for 5 s, so no frame arrives
            // and only the video-lost timeout can act.
            DeviceServer.Listen(listener, client => { DeviceServer.ReadHead(client.GetStream()); asked.Set(); Thread.Sleep(5000); });
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var source = new HttpSource("video.mjpg", Cam(port), new StreamInfo { Port = port }) { VideoLostTimeout = 500 };
            try
            {
                source.Start();
                Assert.True(asked.WaitOne(10000));
                Thread.Sleep(100);
                // The timeout is set to 0 while the 500 ms wait is still running; a second later
                // the stream must be in StreamState.Added.
                source.VideoLostTimeout = 0;
                Thread.Sleep(1000);
                Assert.Equal(StreamState.Added, source.StreamState);
            }
            finally
            {
                source.SignalToStop();
                listener.Stop();
                source.Dispose();
            }
        }

        [Fact]
        public void RecordedAviStartsAtTheFirstKeyFrame()
        {
            string file = Path.Combine(Path.GetTempPath(), "039_rec_" + Guid.NewGuid().ToString("N") + ".avi");
            using (var device = new BSSeriesDevice.Device())
            {
                // The camera connects to the HTTP port of a BSSeriesDevice.Device with login and
                // password admin and profile "0".
                var camera = new Peldatro.BSSeries.Camera(null);
                camera.conString = new ConString { ip = "127.0.0.1", port = (ushort)device.HttpPort, HttpPort = (ushort)device.HttpPort, login = "admin", password = "admin", ProfileKey = "0" };
                try
                {
                    camera.Connect(camera.conString);
                    var recorder = new Peldatro.BSSeries.Recorder(camera);
                    WrittenFile target = recorder.OpenFile(file, ContainerFormat.Avi);
                    DateTime t = DateTime.Now;
                    recorder.WriteFrame(target, new StreamFrame(new byte[] { 0xA1, 0xB2, 0xC3, 0xD4 }, 4, FrameType.P_Frame, t));
                    recorder.WriteFrame(target, new StreamFrame(new byte[] { 0xA4, 0xB5, 0xC6, 0xD7 }, 4, FrameType.IFrame, t.AddMilliseconds(40)));
                    recorder.WriteFrame(target, new StreamFrame(new byte[] { 0xA7, 0xB8, 0xC9, 0xDA }, 4, FrameType.P_Frame, t.AddMilliseconds(80)));
                    recorder.CloseFile(target);

                    // The leading P frame is dropped, so only two video frames are written.
                    Assert.Equal(2, recorder.VideoFramesTotal);
                    byte[] avi = File.ReadAllBytes(file);
                    // A RIFF file starts with "RIFF" and a 4-byte size, followed by the form type
                    // "AVI " at offset 8.
                    Assert.Equal("RIFF", Encoding.ASCII.GetString(avi, 0, 4));
                    Assert.Equal("AVI ", Encoding.ASCII.GetString(avi, 8, 4));
                    Assert.Equal(-1, IndexOf(avi, new byte[] { 0xA1, 0xB2, 0xC3, 0xD4 }));
                    Assert.True(IndexOf(avi, new byte[] { 0xA4, 0xB5, 0xC6, 0xD7 }) < IndexOf(avi, new byte[] { 0xA7, 0xB8, 0xC9, 0xDA }));
                }
                finally
                {
                    camera.Disconnect();
                    File.Delete(file);
                }
            }
        }

        private static int IndexOf(byte[] data, byte[] pattern)
        {
            // The loop stops where the pattern would run past the end; it returns the first
            // matching offset or −1, and 0 for an empty pattern.
            for (int i = 0; i + pattern.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
