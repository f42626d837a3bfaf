// Stand-in for an N-series IP camera: answers, on 127.0.0.1, the
// HTTP CGI /cgi-bin/{admin|operator|view}/param?action=list&group=..|action=update&K=V with
// root.X.Y=value lines (Basic authorization), and serves an RTSP H.264 live stream (OPTIONS,
// DESCRIBE, SETUP over TCP (interleaved) or UDP, PLAY, GET_PARAMETER, TEARDOWN) whatever the path.
// Run: mono NSeriesDevice.exe [httpPort] [rtspPort] [login] [password]; Enter stops it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using StandIns;

namespace NSeriesDevice
{
    public class NSeriesDevice : IDisposable
    {
        private readonly TcpListener http, rtsp;
        private readonly string authorization;

        /// <summary>
        /// The camera's parameters, keyed as the camera lists them (root.General.Brand.ProdNbr).
        /// </summary>
        public readonly Dictionary<string, string> Params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> requests = new List<string>();

        public NSeriesDevice(string login, string password, int httpPort = 0, int rtspPort = 0)
        {
            authorization = "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(login + ":" + password));
            http = new TcpListener(IPAddress.Loopback, httpPort);
            rtsp = new TcpListener(IPAddress.Loopback, rtspPort);
            http.Start();
            rtsp.Start();
            string[] lines =
            {
                "General.Brand.ProdNbr=1000", "General.Brand.ProdFullName=IP camera", "General.UserID.admin=2047",
                "General.Network.eth0.IPAddress=127.0.0.1", "General.Network.eth0.MACAddress=00:11:22:33:44:55",
                "General.Network.eth0.SubnetMask=255.0.0.0", "General.Network.eth0.DefaultRouter=127.0.0.1",
                "General.Network.eth0.DNSServer1=127.0.0.1", "General.Network.eth0.DNSServer2=127.0.0.1",
                "General.Network.eth0.BootProto=none", "General.Network.eth0.DNSAuto=off", "General.Network.RTSP.Enabled=1",
                "General.Network.RTSP.R0.Port=" + RtspPort, "General.System.HTTPViewerPort=" + HttpPort,
                "Layout.DefaultVideoFormat=mjpeg", "Properties.Firmware.Version=1.2.3", "Properties.Firmware.BuildDate=2012-06-28",
                "Properties.Image.Resolution=640x480,320x240", "Image.I0.MJPEG.Resolution=640x480", "Image.I0.MJPEG.FPS=25",
                "Image.I0.MJPEG.RateControl.Mode=vbr", "Image.I0.MJPEG.RateControl.TargetBitrate=1024",
                "Image.I0.MPEG4.Resolution=640x480", "Image.I0.MPEG4.FPS=25", "Image.I0.MPEG4.PCount=25",
                "ImageSource.I0.Sensor.Brightness=50", "ImageSource.I0.Sensor.Contrast=50",
                "Audio.AudioSource.A0.AudioEncoding=off", "Input.NbrOfInputs=0", "Output.NbrOfOutputs=0",
            };
            foreach (string line in lines)
                Params["root." + line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
            DeviceServer.ListenHttp(http, ServeHttp);
            DeviceServer.Listen(rtsp, client => DeviceServer.ServeRtsp(client.GetStream(), "12345678", url => DeviceServer.H264Sdp("live"),
                DeviceServer.SendH264, head => { lock (requests) requests.Add(head); }));
        }

        /// <summary>
        /// The heads of the HTTP and RTSP requests received so far.
        /// </summary>
        public string[] Requests { get { lock (requests) return requests.ToArray(); } }

        public int HttpPort { get { return ((IPEndPoint)http.LocalEndpoint).Port; } }
        public int RtspPort { get { return ((IPEndPoint)rtsp.LocalEndpoint).Port; } }

        public static void Main(string[] args)
        {
            int[] ports = args.Take(2).Select(int.Parse).ToArray();
            using (var device = new NSeriesDevice(args.Length > 2 ? args[2] : "admin", args.Length > 3 ? args[3] : "admin",
                ports.Length > 0 ? ports[0] : 8080, ports.Length > 1 ? ports[1] : 8554))
            {
                Console.WriteLine("N-series camera on http://127.0.0.1:{0}, rtsp://127.0.0.1:{1}", device.HttpPort, device.RtspPort);
                Console.ReadLine();
            }
        }

        private void ServeHttp(NetworkStream stream, string head)
        {
            lock (requests) requests.Add(head);
            string target = head.Split(' ')[1];
            if (!head.Split(new[] { "\r\n" }, StringSplitOptions.None).Any(h => h == "Authorization: " + authorization))
            {
                DeviceServer.Write(stream, Encoding.ASCII.GetBytes("HTTP/1.0 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"camera\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                return;
            }
            var body = new StringBuilder();
            string[] query = target.Contains("?") ? Uri.UnescapeDataString(target.Substring(target.IndexOf('?') + 1)).Split('&') : new string[0];
            if (target.Contains("/param") && query.Contains("action=list"))
            {
                string[] groups = query.Where(q => q.StartsWith("group=")).Select(q => q.Substring(6)).ToArray();
                lock (Params)
                    foreach (var p in Params.Where(p => groups.Length == 0 || groups.Any(g => p.Key.Substring(5).Equals(g, StringComparison.OrdinalIgnoreCase)
                        || p.Key.Substring(5).StartsWith(g + ".", StringComparison.OrdinalIgnoreCase))))
                        body.Append(p.Key + "=" + p.Value + "\r\n");
            }
            else if (target.Contains("/param") && query.Contains("action=update"))
            {
                lock (Params)
                    foreach (string q in query.Where(q => q.Contains("=") && !q.StartsWith("action=")))
                        Params["root." + q.Substring(0, q.IndexOf('='))] = q.Substring(q.IndexOf('=') + 1);
                body.Append("OK\r\n");
            }
            else
                body.Append("OK\r\n");
            DeviceServer.Write(stream, Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body));
        }

        public void Dispose()
        {
            http.Stop();
            rtsp.Stop();
        }
    }
}
