// Stand-in for an N-series IP camera: answers, on 127.0.0.1, the
// HTTP CGI /cgi-bin/{admin|operator|view}/param?action=list&group=..|action=update&K=V with
// root.X.Y=value lines (Basic authorization as the admin kept in General.UserID.Admin, Base64 of
// name:password, so a new admin password is the one it logs on with), keeps the sound POSTed to
// /cgi-bin/{view|operator}/transmit, and serves an RTSP H.264 live stream (OPTIONS,
// DESCRIBE, SETUP over TCP (interleaved) or UDP, PLAY, GET_PARAMETER, TEARDOWN) whatever the path.
// Run: mono NSeriesDevice.exe [httpPort] [rtspPort] [login] [password]; Enter stops it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using StandIns;

namespace NSeriesDevice
{
    public class NSeriesDevice : IDisposable
    {
        private readonly TcpListener http, rtsp;

        /// <summary>
        /// The camera's parameters, keyed as the camera lists them (root.General.Brand.ProdNbr).
        /// </summary>
        public readonly Dictionary<string, string> Params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> requests = new List<string>();
        private readonly MemoryStream talk = new MemoryStream();

        public NSeriesDevice(string login, string password, int httpPort = 0, int rtspPort = 0)
        {
            http = new TcpListener(IPAddress.Loopback, httpPort);
            rtsp = new TcpListener(IPAddress.Loopback, rtspPort);
            http.Start();
            rtsp.Start();
            IEnumerable<string> lines = new[]
            {
                "General.Brand.ProdNbr=1000", "General.Brand.ProdFullName=IP camera",
                "General.UserID.Admin=" + Convert.ToBase64String(Encoding.Default.GetBytes(login + ":" + password)),
                "General.UserID.User1=" + Convert.ToBase64String(Encoding.Default.GetBytes("operator:operator")) + ",0000063f",
                "General.Network.eth0.IPAddress=127.0.0.1", "General.Network.eth0.MACAddress=00:11:22:33:44:55",
                "General.Network.eth0.SubnetMask=255.0.0.0", "General.Network.eth0.DefaultRouter=127.0.0.1",
                "General.Network.eth0.DNSServer1=127.0.0.1", "General.Network.eth0.DNSServer2=127.0.0.1",
                "General.Network.eth0.BootProto=none", "General.Network.eth0.DNSAuto=off", "General.Network.RTSP.Enabled=1",
                "General.Network.RTSP.R0.Port=" + RtspPort, "General.System.HTTPViewerPort=" + HttpPort,
                "General.Network.UPnP.Enabled=yes", "General.Network.UPnP.NATTraversal.Enabled=no",
                "General.Network.UPnP.NATTraversal.HTTPPort=" + HttpPort, "General.Network.UPnP.NATTraversal.HTTPSPort=443",
                "General.Network.UPnP.NATTraversal.RTSPPort=" + RtspPort,
                "Layout.DefaultVideoFormat=mjpeg", "Properties.Firmware.Version=1.2.3", "Properties.Firmware.BuildDate=2012-06-28",
                "Properties.Image.Resolution=640x480,320x240", "Image.I0.MJPEG.Resolution=640x480", "Image.I0.MJPEG.FPS=15",
                "Image.I0.MJPEG.RateControl.Mode=vbr", "Image.I0.MJPEG.RateControl.TargetBitrate=1024",
                "Image.I0.MPEG4.Resolution=640x480", "Image.I0.MPEG4.FPS=25", "Image.I0.MPEG4.PCount=25",
                "Image.I0.Appearance.Compression=25", "Image.I0.Appearance.NightMode=auto",
                "ImageSource.I0.Sensor.Brightness=50", "ImageSource.I0.Sensor.Contrast=50",
                "Audio.AudioSource.A0.AudioEncoding=off", "Input.NbrOfInputs=0", "Output.NbrOfOutputs=0",
                "General.Time.ObtainFromDHCP=no", "General.Time.DateFormat=ymd", "General.Time.ServerDate=2012-06-28",
                "General.Time.ServerTime=12:00:00", "General.Time.SyncSource=NTP", "General.Time.TimeZone=GMT", "General.Time.NTP.Server=",
                "General.Time.NTP.VolatileServer=", "General.Time.NTP.Update=01:00:00", "General.Network.RTP.StartPort=50000",
                "General.Network.RTP.EndPort=50999", "IPNotify.SMTPNotify.Enabled=off", "IPNotify.SMTPNotify.DHCP=off",
                "IPNotify.SMTPNotify.Static=off", "IPNotify.SMTPNotify.PPPoE=no", "IPNotify.SMTPNotify.RcptAddr=",
                "MemoryCard.Enabled=off", "MemoryCard.Overwrite=off", "MemoryCard.PreAlarm=0", "MemoryCard.PostAlarm=0",
                "Image.I0.OSD.Enabled=off", "Image.I0.OSD.Date=off", "Image.I0.OSD.Position=top", "Image.I0.OSD.TextColor=white",
                "Image.I0.OSD.BkColor=black", "Image.I0.OSD.Alias=IP camera",
            }.Concat(new[] { "R0", "R1", "R2" }.SelectMany(r => new[] { "IPAddress=0.0.0.0", "Multicast=no", "VideoPort=0", "AudioPort=0", "TTL=15" }
                .Select(k => "General.Network.RTP." + r + "." + k)));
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

        /// <summary>
        /// The sound received on transmit so far, as the driver encoded it.
        /// </summary>
        public byte[] Talk { get { lock (talk) return talk.ToArray(); } }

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
            string admin;
            lock (Params)
                admin = Params["root.General.UserID.Admin"];
            // The Authorization line is matched whole and with exact case, one space and nothing
            // around it. HTTP header names are case-insensitive and allow spaces after the colon,
            // so a request writing authorization: Basic or Authorization:  Basic is refused with
            // 401 here, where an HTTP server would read its credentials.
            if (!head.Split(new[] { "\r\n" }, StringSplitOptions.None).Any(h => h == "Authorization: Basic " + admin))
            {
                DeviceServer.Write(stream, Encoding.ASCII.GetBytes("HTTP/1.0 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"camera\"\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                return;
            }
            var body = new StringBuilder();
            // The whole query is unescaped before it is split on & and =, so an escaped & or =
            // inside a value (%26, %3D) splits that pair, and + stays a plus. Standard form
            // decoding splits first and then decodes each name and value, with + read as a space.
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
            else if (target.EndsWith("/transmit"))
            {
                // one part of the multipart body a POST: its header line, the sound, the boundary after it
                var length = Regex.Match(head, @"Content-Length:\s*(\d+)", RegexOptions.IgnoreCase);
                byte[] part = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                for (int read = 0, n; read < part.Length && (n = stream.Read(part, read, part.Length - read)) > 0; read += n) { }
                string text = Encoding.GetEncoding(28591).GetString(part);
                int start = text.IndexOf("Content-Type:", StringComparison.OrdinalIgnoreCase), end = text.LastIndexOf("\r\n--");
                start = start < 0 ? 0 : text.IndexOf("\r\n", start) + 2;
                lock (talk)
                    talk.Write(part, start, (end < start ? part.Length : end) - start);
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
